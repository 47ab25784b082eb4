/*
 * Defines the memory-mapped I/O registers as byte indexers. Writes are decoded into internal
 * state, and interrupts are raised by OR-ing flag bits into the console's InterruptMask. Several
 * classes serve more than one address and choose the sub-register from the low bits of the address
 * passed to the indexer. Some look up sibling registers through GetRegister<T> in their
 * constructors, which ties them to the console's creation order. Palette classes also turn written
 * bytes into 32-bit colour entries that the video code can read.
 */
using System;

using Keys = System.Windows.Forms.Keys;

namespace GameKnight.GameBoy
{
  public class Register : IRegister
  {
    protected byte Value = 0x00;

    public Register() { }

    public Register(byte Value)
    {
      this.Value = Value;
    }

    /// <summary>
    /// The plain register ignores the address and simply stores and returns one byte.
    /// </summary>
    public virtual byte this[int Address] { get { return Value; } set { Value = value; } }

    public class DMA : Register
    {
      private readonly IConsole Console = null;

      public DMA(IConsole Console) { this.Console = Console; }

      /// <summary>
      /// Stores the written byte, then copies 160 bytes from page value&lt;&lt;8 into 0xFE00
      /// onward. For example, writing 0xC1 copies 0xC100–0xC19F to 0xFE00–0xFE9F. The Address
      /// parameter is reused as the source pointer.
      /// </summary>
      public override byte this[int Address] { set { Value = value; Address = value << 8; for (int i = 0; i < 160; i++, Address++) Console.Memory.WriteU8(0xFE00 | i, Console.Memory.ReadU8(Address)); } }
    }

    public sealed class IE : IRegister
    {
      private readonly IF IF = null;

      public byte Value = 0x00;

      public IE(IConsole Console)
      {
        IF = Console.GetRegister<IF>();
      }

      /// <summary>
      /// Writing also clears IF.Value bits that are not enabled. For example, IF.Value 0x05
      /// combined with a write of 0x01 leaves 0x01.
      /// </summary>
      public byte this[int Address] { get { return Value; } set { Value = value; IF.Value &= value; } }
    }

    public sealed class IF : IRegister
    {
      private readonly IConsole Console = null;

      public byte Value = 0x01;

      public IF(IConsole Console)
      {
        this.Console = Console;
      }

      /// <summary>
      /// Reads report the console's live InterruptMask with bits 5–7 forced on, not the Value
      /// field. Writes set both.
      /// </summary>
      public byte this[int Address] { get { return (byte)(Console.InterruptMask | 0xE0); } set { Value = value; Console.InterruptMask = value; } }
    }

    public class BGP : Register, IPalette
    {
      public uint[] ColorArray { get { return ColorArrayProperty; } }

      public int Entries { get { return ColorArray.Length; } }

      private readonly uint[] ColorArrayProperty = new uint[4];

      private uint[] GreyscaleTable = new uint[] { 0x00FFFFFF, 0x00AAAAAA, 0x00666666, 0x00000000 };

      public BGP() : base(0xFC) { }

      /// <summary>
      /// Colour i comes from bits 2i and 2i+1 of the byte, used as an index into GreyscaleTable.
      /// For example, 0xE4 maps colours 0–3 to table entries 0–3. The constructor stores the byte
      /// directly, so ColorArray stays zero until the first write.
      /// </summary>
      public override byte this[int Address] { set { Value = value; for (int i = 0; i < ColorArray.Length; i++) ColorArray[i] = GreyscaleTable[(Value >> (i << 1)) & 3]; } }
    }

    /// <summary>
    /// Sets Value directly without running the setter, so ColorArray is not filled until the first
    /// write.
    /// </summary>
    public class OBP0 : BGP
    {
      public OBP0() { Value = 0xFF; }
    }

    /// <summary>
    /// Behaves exactly like OBP0, giving the second object palette its own instance.
    /// </summary>
    public class OBP1 : OBP0
    {
      public OBP1() { }
    }

    public class P1 : Register, IController
    {
      public Button[] ButtonArray
      {
        get { return ButtonArrayProperty; }
        private set { ButtonArrayProperty = value; }
      }

      public IConsole Console
      {
        get { return ConsoleProperty; }
        private set { ConsoleProperty = value; }
      }

      public bool Enabled { get { return true; } set { } }

      public string Name { get { return "Player 1"; } }

      private Button[] ButtonArrayProperty = null;

      private IConsole ConsoleProperty = null;

      private readonly byte[] DataArray = new byte[2];

      public P1(IConsole Console)
      {
        this.Console = Console;
        // The first four buttons form group 0 and the last four form group 1. Within a group, each
        // button's position is its bit number in DataArray.
        ButtonArray = new Button[] { new Button(this, "Button A", Keys.NumPad6), new Button(this, "Button B", Keys.NumPad4), new Button(this, "Select", Keys.Space), new Button(this, "Start", Keys.Enter), new Button(this, "Right", Keys.D), new Button(this, "Left", Keys.A), new Button(this, "Up", Keys.W), new Button(this, "Down", Keys.S) };
      }

      /// <summary>
      /// Only bits 4–5 are writable. A select value of exactly 0x10 reads group 0 and 0x20 reads
      /// group 1, with pressed keys as zero bits. For example, with 0x20 selected and Left and Up
      /// held, DataArray[1] is 0x06 and the read returns 0x29. Any other select value reads as
      /// nothing pressed.
      /// </summary>
      public override byte this[int Address] { get { if ((Value == 0x10) || (Value == 0x20)) return (byte)(Value | (~DataArray[(Value >> 4) - 1] & 15)); else return (byte)(Value | 15); } set { Value = (byte)((Value & 0xCF) | (value & 0x30)); } }

      public void Update(InputDevice InputDevice)
      {
        for (int i = 0; i < 2; i++)
        {
          for (int j = 0; j < (ButtonArray.Length / 2); j++)
          {
            if (InputDevice.Active(ButtonArray[(i * (ButtonArray.Length / 2)) + j].Key))
            {
              // Raises the interrupt only on a key newly pressed since the last poll. A held key
              // does not raise it again.
              if ((DataArray[i] & (1 << j)) == 0) Console.InterruptMask |= Interrupts.ButtonHighToLow;
              DataArray[i] |= (byte)(1 << j);
            }
            else DataArray[i] &= (byte)(~(1 << j));
          }
        }
      }
    }

    public class KEY1 : Register
    {
      /// <summary>
      /// Returns 2 when bit 7 is set and 1 otherwise.
      /// </summary>
      public int Speed { get { return (Value >> 7) + 1; } }

      public KEY1() : base(0x00) { }

      /// <summary>
      /// Only bit 0, the switch request, is writable. The current speed bit is kept.
      /// </summary>
      public override byte this[int Address] { set { Value = (byte)((Value & 0x80) | (value & 1)); } }

      /// <summary>
      /// Acts only when a switch was requested: it flips the speed bit and clears the request. For
      /// example, 0x01 becomes 0x80, so Speed becomes 2.
      /// </summary>
      public void SpeedSwitch() { if ((Value & 1) != 0) Value = (byte)((Value ^ 0x80) & 0x80); }
    }

    public class BCP : IRegister, IPalette
    {
      public uint[] ColorArray { get { return ColorArrayProperty; } }

      public int Entries { get { return ColorArray.Length; } }

      /// <summary>
      /// Reads bit 0 of the index byte, which chooses the high byte of the selected entry.
      /// </summary>
      private bool HighByte { get { return (DataArray[0] & 1) != 0; } }

      /// <summary>
      /// Reads bits 1–5 of the index byte, which select one of 32 colour entries.
      /// </summary>
      private int PaletteIndex { get { return (DataArray[0] >> 1) & 31; } }

      private readonly uint[] ColorArrayProperty = new uint[32];

      private readonly byte[] DataArray = new byte[] { 0xC0, 0xC0 };

      private readonly ushort[] PaletteArray = new ushort[32];

      public BCP() { }

      /// <summary>
      /// Bit 0 of the address chooses the index byte (0) or the data byte (1).
      /// </summary>
      public byte this[int Address] { get { return DataArray[Address & 1]; } 
        set
        {
          DataArray[Address & 1] = value;
          switch (Address & 1)
          {
            // A new index reloads the data byte from the stored entry, so a following read returns
            // the selected half.
            case 0: if (HighByte) DataArray[1] = (byte)(PaletteArray[PaletteIndex] >> 8); else DataArray[1] = (byte)(PaletteArray[PaletteIndex]); break;
            // Updates one half of the 15-bit entry, then moves each 5-bit field into the top five
            // bits of a byte of the colour value. For example, entry 0x001F becomes 0x00F80000.
            case 1: if (HighByte) PaletteArray[PaletteIndex] = (ushort)(((value & 0x7F) << 8) | (PaletteArray[PaletteIndex] & 0xFF)); else PaletteArray[PaletteIndex] = (ushort)((PaletteArray[PaletteIndex] & 0x7F00) | value); ColorArray[PaletteIndex] = ((uint)(PaletteArray[PaletteIndex] & 0x1F) << 19) | ((uint)(PaletteArray[PaletteIndex] & 0x3E0) << 6) | ((uint)(PaletteArray[PaletteIndex] & 0x7C00) >> 7);
            // With bit 7 set in the index byte, each data write advances the 6-bit index (63 wraps
            // to 0) and reloads the data byte for the new position.
            if ((DataArray[0] & 0x80) != 0)
            {
              int Index = ((DataArray[0] & 63) + 1) & 63;
              DataArray[0] = (byte)((DataArray[0] & 0x80) | Index);
              if ((Index & 1) != 0) DataArray[1] = (byte)(PaletteArray[(Index >> 1)] >> 8); else DataArray[1] = (byte)(PaletteArray[(Index >> 1)]);
            }
            break;
          }
        }
      }

    }

    public class BNK : IRegister
    {
      /// <summary>
      /// Returns the video bank selected through the odd address (0x4F).
      /// </summary>
      public int VideoBank { get { return DataArray[1]; } }

      /// <summary>
      /// Returns the work bank selected through the even address (0x70).
      /// </summary>
      public int WorkBank { get { return DataArray[0]; } }

      private readonly byte[] DataArray = new byte[] { 0x01, 0x00 };

      public BNK() { }

      public byte this[int Address] { get { return DataArray[Address & 1]; } 
        set
        {
          switch (Address & 1)
          {
            // Keeps three bits, and bank 0 becomes 1. For example, writing 0x08 selects bank 1.
            case 0: DataArray[0] = (byte)(((value & 7) == 0) ? 1 : (value & 7)); break;
            case 1: DataArray[1] = (byte)(value & 1); break;
          }
        }
      }
    }

    public class HDMA : IRegister
    {
      public bool Enabled { get { return EnabledProperty; } private set { EnabledProperty = value; } }

      private readonly IConsole Console = null;

      private int Count = 0;

      private readonly byte[] DataArray = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0xFF };

      private int Destination = 0x8000;

      private bool EnabledProperty = false;

      public bool HaltFlag = false;

      private readonly LCD LCD = null;

      private int Source = 0x0000;

      public HDMA (IConsole Console)
      {
        this.Console = Console;
        LCD = Console.GetRegister<LCD>();
      }

      public byte this[int Address] { get { return DataArray[Address & 7]; } 
        set
        {
          switch (Address & 7)
          {
            // Values 0x80–0x9F are replaced with 0 before being stored as the source high byte.
            case 1: if (value > 0x7F && value < 0xA0) value = 0x00; DataArray[1] = value; Source = (DataArray[1] << 8) | DataArray[2]; break;
            case 2: DataArray[2] = (byte)(value & 0xF0); Source = (DataArray[1] << 8) | DataArray[2]; break;
            // The destination keeps 13 bits and is always placed at 0x8000 or above, and low bytes
            // are aligned to 16.
            case 3: DataArray[3] = (byte)(value & 0x1F); Destination = 0x8000 | ((DataArray[3] << 8) | DataArray[4]); break;
            case 4: DataArray[4] = (byte)(value & 0xF0); Destination = 0x8000 | ((DataArray[3] << 8) | DataArray[4]); break;
            // Length is 16 bytes per block times (n+1), e.g. a write of 0x03 gives 64 bytes.
            case 5:  Count = 16 + ((value & 0x7F) << 4);
              // While a block copy is running, a write with bit 7 clear stops it and marks the
              // register idle with 0xFF.
              if (Enabled)
              {
                if ((value & 0x80) != 0)
                  DataArray[5] = (byte)(value & 0x7F);
                else { DataArray[5] = 0xFF; Enabled = false; }
              }
              else
              {
                if ((value & 0x80) != 0)
                {
                  Enabled = true;
                  DataArray[5] = (byte)(value & 0x7F);
                  // Block mode copies its first block at once only if the LCD is currently in mode
                  // 0.
                  if (LCD.ModeFlag == 0) Transfer();
                }
                else
                {
                  // With bit 7 clear the whole length is copied immediately, and the address bytes
                  // are rewritten to point past the copied data.
                  HaltFlag = true;
                  Console.Memory.Copy(Source, Destination, Count);
                  Destination += Count;
                  Source += Count;
                  DataArray[1] = (byte)((Source >> 8) & 0xFF);
                  DataArray[2] = (byte)(Source & 0xF0);
                  DataArray[3] = (byte)((Destination & 0x1FFF) >> 8);
                  DataArray[4] = (byte)(Destination & 0xF0);
                }
              }
              break;
          }
        }
      }

      public void Transfer()
      {
        // Copies one 16-byte block, advances both low address bytes with carry into the high
        // bytes, and counts down. When the remaining count wraps from 0 to 255, the copy ends.
        Console.Memory.Copy(Source, Destination, 16); Destination += 16; Source += 16; DataArray[2] += 16; if (DataArray[2] == 0x00) DataArray[1]++; DataArray[4] += 16; if (DataArray[4] == 0x00) DataArray[3]++; Count -= 16; DataArray[5]--; if (DataArray[5] == 255) Enabled = false;
      }

      /// <summary>
      /// Sets the remaining count without copying anything. A value with bit 7 clear means a block
      /// copy is in progress.
      /// </summary>
      public void Restore(byte Value) { DataArray[5] = Value; Enabled = (Value & 0x80) == 0; }
    }

    public class LCD : IRegister
    {
      public bool BackgroundEnabled { get { return (DataArray[0] & 1) != 0; } }

      public bool Coincidence { get { return (DataArray[1] & 0x40) != 0; } }

      public bool CoincidenceFlag { get { return (DataArray[1] & 4) != 0; } set { DataArray[1] = (value) ? (byte)(DataArray[1] | 4) : (byte)(DataArray[1] & ~4); } }

      public bool DisplayEnabled { get { return (DataArray[0] & 0x80) != 0; } }

      public int InterruptSelection { get { return (DataArray[1] >> 3) & 7; } }

      public int Map { get { return (DataArray[0] >> 3) & 1; } }

      /// <summary>
      /// Mode 1 always raises the blank interrupt. Modes 0 and 2 raise STAT when their selection
      /// bit (status bits 3 and 4) is set and the coincidence flag is clear. Mode 3 shifts past the
      /// 3-bit selection, so it only rechecks coincidence.
      /// </summary>
      public int ModeFlag { get { return DataArray[1] & 3; } 
        set
        {
          DataArray[1] &= 0xFC; DataArray[1] |= (byte)(value & 3);
          if (DisplayEnabled)
          {
            if (ModeFlag == 1)
            {
              Console.InterruptMask |= Interrupts.VideoBlank;
            }
            else if (((InterruptSelection & (1 << ModeFlag)) != 0) && !CoincidenceFlag)
              Console.InterruptMask |= Interrupts.STAT;
            if (ModeFlag == 3) CheckScanLineInterrupt();
          }
        } 
      }

      public int PatternTable { get { return ((DataArray[0] & 0x10) != 0) ? 0 : 1; } }

      /// <summary>
      /// Wraps at 154, so writing 154 stores 0.
      /// </summary>
      public int ScanLine { get { return DataArray[4]; } set { DataArray[4] = (byte)(value % 154); } }

      public bool SpritesEnabled { get { return (DataArray[0] & 2) != 0; } }

      public int SpriteHeight { get { return ((DataArray[0] & 4) == 0) ? 8 : 16; } }

      public int Window { get { return (DataArray[0] >> 6) & 1; } }

      public bool WindowEnabled { get { return (DataArray[0] & 0x20) != 0; } }

      private readonly IConsole Console = null;

      /// <summary>
      /// The low three address bits index this array: 0 is control, 1 is status, 4 is the current
      /// line and 5 is the compare line.
      /// </summary>
      private byte[] DataArray = new byte[] { 0x91, 0x00, 0x00, 0x00, 0x00, 0x00 };

      private readonly IE IE = null;

      public LCD(IConsole Console)
      {
        this.Console = Console;
        IE = Console.GetRegister<IE>();
      }

      /// <summary>
      /// Status reads with bit 7 forced on.
      /// </summary>
      public byte this[int Address] { get { switch (Address & 7) { case 1: return (byte)(0x80 | DataArray[1]); } return DataArray[Address & 7]; }
        set
        {
          switch (Address & 7)
          {
            // Status bits 0–2 cannot be written. A write while the display is on in mode 0 or 1
            // raises STAT.
            case 1: DataArray[1] = (byte)((value & 0xF8) | (DataArray[1] & 7)); if (DisplayEnabled && (ModeFlag <= 1)) Console.InterruptMask |= Interrupts.STAT; break;
            case 5: DataArray[5] = value; CheckScanLineInterrupt(); break;
            default: DataArray[Address & 7] = value; break;
          }
        }
      }

      /// <summary>
      /// Sets the flag when the current line equals the compare line. It raises STAT only if the
      /// display is on, status bit 6 is set and IE enables STAT.
      /// </summary>
      private void CheckScanLineInterrupt()
      {
        CoincidenceFlag = (DataArray[4] == DataArray[5]);
        if (DisplayEnabled && CoincidenceFlag)
        {
          if (Coincidence && ((IE.Value & Interrupts.STAT) != 0))
            Console.InterruptMask |= Interrupts.STAT;
        }
      }
    }

    /// <summary>
    /// Shares BCP's palette logic with a separate instance for object colours.
    /// </summary>
    public class OCP : BCP
    {
      public OCP() { }
    }

    public class SCR : IRegister
    {
      public virtual byte X { get { return DataArray[1]; } }

      public byte Y { get { return DataArray[0]; } }

      protected readonly byte[] DataArray = new byte[2];

      public SCR() { }

      /// <summary>
      /// Address bit 0 picks Y (even address) or X (odd address).
      /// </summary>
      public byte this[int Address] { get { return DataArray[Address & 1]; } set { DataArray[Address & 1] = value; } }
    }

    public class TMR : IRegister
    {
      private bool Active { get { return (DataArray[3] & 4) != 0; } }

      private readonly IConsole Console = null;

      private double Count = 0;

      private double Cycles = CycleArray[0];

      private readonly byte[] DataArray = new byte[4];

      private double LastTimePassed = 0;

      private double LastCount = 0;

      private int Ticks = 0;

      private static readonly double[] CycleArray = new double[] { 4096, 262144, 65536, 16384 };

      public TMR(IConsole Console) { this.Console = Console; }

      /// <summary>
      /// Addresses map to divider (0), counter (1), modulo (2) and control (3). The divider is
      /// 16384 times the TimePassed elapsed since its last reset, truncated to a byte. Reading the
      /// counter brings it up to date first.
      /// </summary>
      public byte this[int Address] { get {  switch (Address & 3) { case 0: DataArray[0] = (byte)(16384.0 * (Application.TimePassed - LastTimePassed)); return DataArray[0]; case 1: Update(); break; case 3: return (byte)(0xF8 | DataArray[3]); } return DataArray[Address & 3]; }
        // A divider write resets it and returns without storing the value. A control write first
        // advances the counter at the old rate, then rebases LastCount so the new rate does not
        // count past time.
        set  { switch (Address & 3) { case 0: DataArray[0] = 0; LastTimePassed = Application.TimePassed; return; case 1: Ticks = value; break; case 2: Cycles = CycleArray[value & 3]; break; case 3: Update(); LastCount = CycleArray[value & 3] * Application.TimePassed; break; } DataArray[Address & 3] = value; } }

      public void Update()
      {
        if (Active)
        {
          // Control bits 0–1 index CycleArray, e.g. 1 gives 262144 per unit of TimePassed.
          Count = CycleArray[DataArray[3] & 3] * Application.TimePassed;
          // LastCount only moves once a whole tick has passed, so fractional progress carries into
          // later calls.
          if ((int)(Count - LastCount) > 0)
          {
            Ticks += (int)(Count - LastCount); LastCount = Count;
            if (Ticks >= 256)
            {
              // On overflow the counter reloads from the modulo and keeps the excess. For example,
              // 250 plus 10 ticks with modulo 0x80 gives 132.
              Ticks = DataArray[2] + (Ticks & 255);
              Console.InterruptMask |= Interrupts.TimerOverflow;
            }
          }
        }
        DataArray[1] = (byte)Ticks;
      }
    }

    public class WIN : SCR
    {
      /// <summary>
      /// Reports the stored X minus 7, wrapping within a byte, so a raw 3 reads as 252.
      /// </summary>
      public override byte X { get { return (byte)(DataArray[1] - 7); } }

      public WIN() { }
    }
  }
}
