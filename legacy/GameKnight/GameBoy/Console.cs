/*
 * Models the console's I/O register block and ties it to the cartridge, memory, CPU and video
 * objects. The constructor creates the registers before building the other components, each of
 * which receives this console. A 256-slot table maps each 0xFFxx address to a register object, and
 * one object can cover several adjacent addresses. Update drives one frame step: the timer, then
 * the joypad, then the video processor, then the CPU. Load and Save stream the whole register
 * table as 256 bytes after a name string and a zero version number.
 */
using System;
using System.IO;

namespace GameKnight.GameBoy
{
  public class Console : IConsole, IDisposable, ISerializable
  {
    public ICartridge Cartridge
    {
      get { return CartridgeProperty; }
      private set { CartridgeProperty = value; }
    }

    public ConfigFile ConfigFile
    {
      get { return ConfigFileProperty; }
      private set { ConfigFileProperty = value; }
    }

    /// <summary>
    /// Builds a new one-element array on every call, holding only the joypad register.
    /// </summary>
    public IController[] ControllerArray { get { return new IController[] { P1 }; } }

    /// <summary>
    /// Register classes raise interrupts by OR-ing flag bits into this value, and the IF register
    /// reads and writes it directly.
    /// </summary>
    public int InterruptMask
    {
      get { return InterruptMaskProperty; }
      set { InterruptMaskProperty = value; }
    }

    public IMemory Memory
    {
      get { return MemoryProperty; }
      private set { MemoryProperty = value; }
    }

    public IProcessor Processor
    {
      get { return ProcessorProperty; }
      private set { ProcessorProperty = value; }
    }

    /// <summary>
    /// Builds a new array on each call, with this console first. The casts throw
    /// InvalidCastException if a component does not implement ISerializable.
    /// </summary>
    public ISerializable[] SerializationArray { get { return new ISerializable[] { this, (ISerializable)Processor, (ISerializable)Memory, (ISerializable)VideoMemory }; } }

    public IVideoMemory VideoMemory
    {
      get { return VideoMemoryProperty; }
      private set { VideoMemoryProperty = value; }
    }

    public IVideoProcessor VideoProcessor
    {
      get { return VideoProcessorProperty; }
      private set { VideoProcessorProperty = value; }
    }

    private ICartridge CartridgeProperty = null;

    private ConfigFile ConfigFileProperty = null;

    /// <summary>
    /// Kept so Load can re-apply the saved interrupt byte after every other register has been
    /// restored.
    /// </summary>
    private Register.IF IF = null;

    private readonly InputDevice InputDevice = null;

    private int InterruptMaskProperty = 1;

    private IMemory MemoryProperty = null;

    private Register.P1 P1 = null;

    private IProcessor ProcessorProperty = null;

    /// <summary>
    /// Indexed by the low byte of an 0xFFxx address. After CreateRegisters no slot is null, so
    /// callers index it without null checks.
    /// </summary>
    private readonly IRegister[] RegisterArray = new IRegister[0x100];

    private Register.TMR TMR = null;

    private IVideoMemory VideoMemoryProperty = null;

    private IVideoProcessor VideoProcessorProperty = null;

    /// <summary>
    /// Registers are created before the memory, processor and video objects, so they already exist
    /// when those objects are handed this console.
    /// </summary>
    public Console(Cartridge Cartridge, SlimDX.Direct3D9.Device DrawDevice, InputDevice InputDevice)
    {
      ConfigFile = new ConfigFile(Application.Directory + "GameBoy.ini", true);
      this.InputDevice = InputDevice;
      this.Cartridge = Cartridge;
      CreateRegisters(Cartridge.ColorGameBoy);
      VideoMemory = new VideoMemory(this);
      Memory = Cartridge.GetMapper(this);
      Processor = new Processor(this);
      VideoProcessor = new VideoProcessor(this, DrawDevice);
    }

    /// <summary>
    /// Accepts a stream only if it holds at least 0x150 bytes and the four bytes at offset 0x104,
    /// read as a little-endian UInt32, equal a fixed constant. This moves the stream position, and
    /// the caller must restore it if needed.
    /// </summary>
    public static bool CheckROM(BinaryReader BinaryReader)
    {
      if (BinaryReader.BaseStream.Length >= 0x150)
      {
        BinaryReader.BaseStream.Position = 0x104;
        return BinaryReader.ReadUInt32() == 0x6666EDCE;
      }
      else
        return false;
    }

    /// <summary>
    /// Order matters here: IE looks up IF, LCD looks up IE, and HDMA looks up LCD through
    /// GetRegister&lt;T&gt;, so each must be constructed after the one it depends on. Reused
    /// instances serve address ranges, and the register picks the sub-register from the low address
    /// bits.
    /// </summary>
    private void CreateRegisters(bool ColorGameBoy)
    {
      RegisterArray[0x00] = P1 = new Register.P1(this);
      RegisterArray[0x04] = TMR = new Register.TMR(this);
      RegisterArray[0x05] = RegisterArray[0x04];
      RegisterArray[0x06] = RegisterArray[0x04];
      RegisterArray[0x07] = RegisterArray[0x04];
      RegisterArray[0x0F] = IF = new Register.IF(this);
      RegisterArray[0xFF] = new Register.IE(this);
      RegisterArray[0x40] = new Register.LCD(this);
      RegisterArray[0x41] = RegisterArray[0x40];
      RegisterArray[0x44] = RegisterArray[0x40];
      RegisterArray[0x45] = RegisterArray[0x40];
      RegisterArray[0x42] = new Register.SCR();
      RegisterArray[0x43] = RegisterArray[0x42];
      RegisterArray[0x46] = new Register.DMA(this);
      RegisterArray[0x47] = new Register.BGP();
      RegisterArray[0x48] = new Register.OBP0();
      RegisterArray[0x49] = new Register.OBP1();
      RegisterArray[0x4A] = new Register.WIN();
      RegisterArray[0x4B] = RegisterArray[0x4A];
      if (ColorGameBoy)
      {
        RegisterArray[0x4D] = new Register.KEY1();
        RegisterArray[0x4F] = new Register.BNK();
        RegisterArray[0x70] = RegisterArray[0x4F];
        RegisterArray[0x51] = new Register.HDMA(this);
        RegisterArray[0x52] = RegisterArray[0x51];
        RegisterArray[0x53] = RegisterArray[0x51];
        RegisterArray[0x54] = RegisterArray[0x51];
        RegisterArray[0x55] = RegisterArray[0x51];
        RegisterArray[0x68] = new Register.BCP();
        RegisterArray[0x69] = RegisterArray[0x68];
        RegisterArray[0x6A] = new Register.OCP();
        RegisterArray[0x6B] = RegisterArray[0x6A];
      }
      // Unused addresses get a plain byte-holding Register, so reads and writes to them store and
      // return the last value.
      for (int i = 0; i < RegisterArray.Length; i++)
        if (RegisterArray[i] == null)
          RegisterArray[i] = new Register();
    }

    public void Dispose()
    {
      Processor.Dispose();
      VideoProcessor.Dispose();
    }

    /// <summary>
    /// Returns null below 0xFF00. Otherwise only the low byte selects the slot, e.g. 0xFF41 gives
    /// slot 0x41, the shared LCD register.
    /// </summary>
    public IRegister GetRegister(int Address)
    {
      if (Address < 0xFF00) return null;
      else return RegisterArray[Address & 0xFF];
    }

    /// <summary>
    /// Scans in address order and returns the first match, so base types such as BGP, SCR and BCP
    /// win over subclasses registered at higher addresses. Returns null when nothing matches.
    /// </summary>
    public T GetRegister<T>() where T : IRegister
    {
      for (int i = 0; i < RegisterArray.Length; i++) if (RegisterArray[i] is T) return (T)RegisterArray[i];
      return default(T);
    }

    /// <summary>
    /// Fails without reading further if the header string or version differs. Each slot receives
    /// the byte through its indexer with its own address, so shared registers get every
    /// sub-register restored.
    /// </summary>
    public bool Load(BinaryReader BinaryReader)
    {
      if (BinaryReader.ReadString() != "GameBoy") return false;
      if (BinaryReader.ReadInt32() != 0x00) return false;
      byte Flags = 0;
      for (int i = 0; i < RegisterArray.Length; i++)
      {
        // HDMA's control byte goes through Restore rather than the setter, so loading never starts
        // a copy.
        if ((i == 0x55) && (RegisterArray[i] is Register.HDMA)) ((Register.HDMA)RegisterArray[i]).Restore(BinaryReader.ReadByte());
        else RegisterArray[i][i] = BinaryReader.ReadByte();
        // Later writes, such as IE masking IF.Value or LCD status writes raising STAT, change
        // interrupt state, so the IF byte is captured here.
        if (i == 0x0F) Flags = IF.Value;
      }
      IF[0x0F] = Flags;
      return true;
    }

    /// <summary>
    /// Writes the header, then an Int32 zero (four bytes), then each slot's getter value. Reading
    /// some getters has side effects, such as the timer counter slot running TMR.Update.
    /// </summary>
    public bool Save(BinaryWriter BinaryWriter)
    {
      BinaryWriter.Write("GameBoy");
      BinaryWriter.Write(0x00);
      for (int i = 0; i < RegisterArray.Length; i++)
        BinaryWriter.Write(RegisterArray[i][i]);
      return true;
    }

    /// <summary>
    /// The timer and joypad are polled once per call. The video processor and CPU then each run for
    /// the same elapsed time.
    /// </summary>
    public void Update(double TimePassed)
    {
      TMR.Update();
      P1.Update(InputDevice);
      VideoProcessor.Run(TimePassed);
      Processor.Run(TimePassed);
    }
  }
}
