/*
 * Models the emulated console's I/O register page and joins it to the cartridge, timer, memory,
 * processor and video components. Each address 0xff00–0xffff maps to a register object. Several
 * addresses share one object, which tells them apart by the low bits of the address it is given.
 * Save writes every slot in address order, and Load replays the bytes in that same order through
 * each register's indexer. Load depends on that order because writing some registers has side
 * effects. Update advances the timer, then video, then the processor by the same elapsed time.
 */
namespace GameKnight.GameBoy
{
    using System;
    using System.IO;

    public class Console : IConsole, ISerializable
    {
        public ICartridge Cartridge
        {
            get { return CartridgeProperty; }
            private set { CartridgeProperty = value; }
        }

        /// <summary>
        /// Builds a new one-element array on each call, so changes to the returned array are not
        /// kept.
        /// </summary>
        public IController[] ControllerArray
        {
            get
            {
                return new IController[]
                {
                    P1
                };
            }
        }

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
        /// Save-state order is this console first, then processor, memory and video memory. The
        /// casts throw InvalidCastException if one of those components does not implement
        /// ISerializable.
        /// </summary>
        public ISerializable[] SerializationArray
        {
            get
            {
                return new ISerializable[]
                {
                    this,
                    (ISerializable)Processor,
                    (ISerializable)Memory,
                    (ISerializable)VideoMemory
                };
            }
        }

        public ITimer Timer
        {
            get { return TimerProperty; }
            private set { TimerProperty = value; }
        }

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
        private Register.IF IF = null;
        private int InterruptMaskProperty = 1;
        private IMemory MemoryProperty = null;
        private Register.P1 P1 = null;
        private IProcessor ProcessorProperty = null;
        /// <summary>
        /// One slot per I/O address 0xff00–0xffff, indexed by the low byte. After CreateRegisters
        /// no slot is null, so Save and Load can index every entry.
        /// </summary>
        private readonly IRegister[] RegisterArray = new IRegister[0x100];
        private ITimer TimerProperty = null;
        private Register.TMR TMR = null;
        private IVideoMemory VideoMemoryProperty = null;
        private IVideoProcessor VideoProcessorProperty = null;

        /// <summary>
        /// Cartridge and Timer are stored before anything else, so objects that read Console.Timer
        /// or the cartridge later find them set.
        /// </summary>
        public Console(Cartridge Cartridge, ITimer Timer)
        {
            this.Cartridge = Cartridge;
            this.Timer = Timer;
            CreateRegisters(Cartridge.ColorGameBoy);
            VideoMemory = new VideoMemory(this);
            Memory = Cartridge.GetMapper(this);
            Processor = new Processor(this);
            VideoProcessor = new VideoProcessor(this);
        }

        /// <summary>
        /// Needs at least 0x150 bytes, then compares the 32-bit little-endian value at offset 0x104
        /// with a fixed constant. It moves the stream position, so callers must reposition before
        /// reading again.
        /// </summary>
        public static bool CheckROM(BinaryReader BinaryReader)
        {
            if (BinaryReader.BaseStream.Length >= 0x150)
            {
                BinaryReader.BaseStream.Position = 0x104;
                return (BinaryReader.ReadUInt32() == 0x6666edce);
            }
            return false;
        }

        /// <summary>
        /// Creation order matters. GetRegister&lt;T&gt; only finds registers already placed, so IF
        /// must exist before IE (whose constructor looks up IF), IE before LCD, and LCD before
        /// HDMA.
        /// </summary>
        private void CreateRegisters(bool ColorGameBoy)
        {
            RegisterArray[0x00] = P1 = new Register.P1(this);
            RegisterArray[0x04] = TMR = new Register.TMR(this);
            RegisterArray[0x05] = RegisterArray[0x04];
            RegisterArray[0x06] = RegisterArray[0x04];
            RegisterArray[0x07] = RegisterArray[0x04];
            RegisterArray[0x0f] = IF = new Register.IF(this);
            // Slot 0xff holds IE, the last register Save writes and Load replays.
            RegisterArray[0xff] = new Register.IE(this);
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
            RegisterArray[0x4a] = new Register.WIN();
            RegisterArray[0x4b] = RegisterArray[0x4a];
            // CGB
            if (ColorGameBoy)
            {
                RegisterArray[0x4d] = new Register.KEY1();
                RegisterArray[0x4f] = new Register.BNK();
                RegisterArray[0x70] = RegisterArray[0x4f];
                RegisterArray[0x51] = new Register.HDMA(this);
                RegisterArray[0x52] = RegisterArray[0x51];
                RegisterArray[0x53] = RegisterArray[0x51];
                RegisterArray[0x54] = RegisterArray[0x51];
                RegisterArray[0x55] = RegisterArray[0x51];
                RegisterArray[0x68] = new Register.BCP();
                RegisterArray[0x69] = RegisterArray[0x68];
                RegisterArray[0x6a] = new Register.OCP();
                RegisterArray[0x6b] = RegisterArray[0x6a];
            }
            // Unclaimed addresses get a plain one-byte Register, so reads and writes anywhere in
            // 0xff00–0xffff never hit null.
            for (int i = 0; i < RegisterArray.Length; i++)
            {
                if (RegisterArray[i] == null)
                {
                    RegisterArray[i] = new Register();
                }
            }
        }

        /// <summary>
        /// Only the low byte selects the slot. For example, 0xff41 gives index 0x41, the shared LCD
        /// object. Addresses below 0xff00 return null.
        /// </summary>
        public IRegister GetRegister(int Address)
        {
            if (Address >= 0xff00)
            {
                return RegisterArray[Address & 0xff];
            }
            return null;
        }

        /// <summary>
        /// Scans from index 0 and returns the first match, so a base type finds the lowest slot.
        /// GetRegister&lt;SCR&gt;() returns the 0x42 SCR before WIN at 0x4a, and
        /// GetRegister&lt;BCP&gt;() returns BCP before OCP. Returns null when nothing matches yet.
        /// </summary>
        public T GetRegister<T>() where T : IRegister
        {
            int index = 0;
            while (index < RegisterArray.Length)
            {
                if (RegisterArray[index] is T)
                {
                    return (T) RegisterArray[index];
                }
                index++;
            }
            return default(T);
        }

        /// <summary>
        /// Replays one byte per slot through the registers' normal setters, so side effects run
        /// during loading. For example, the byte for 0x46 starts a 160-byte DMA copy, and the byte
        /// for 0x04 resets the divider baseline.
        /// </summary>
        public bool Load(BinaryReader BinaryReader)
        {
            if (BinaryReader.ReadString() != "GameBoy")
            {
                return false;
            }
            if (BinaryReader.ReadInt32() != 0)
            {
                return false;
            }
            byte Flags = 0;
            for (int i = 0; i < RegisterArray.Length; i++)
            {
                // The HDMA length byte is restored directly, so loading a save does not start a
                // new transfer.
                if ((i == 0x55) && (RegisterArray[i] is Register.HDMA))
                {
                    ((Register.HDMA)RegisterArray[i]).Restore(BinaryReader.ReadByte());
                    continue;
                }
                // Passing the slot index as the address makes a shared register store the byte
                // into the field for that address.
                RegisterArray[i][i] = BinaryReader.ReadByte();
                if (i == 0x0f)
                {
                    Flags = IF.Value;
                }
            }
            // The writes after IF may have requested interrupts that were not pending when saved
            IF[0x0f] = Flags;
            return true;
        }

        public bool Save(BinaryWriter BinaryWriter)
        {
            BinaryWriter.Write("GameBoy");
            BinaryWriter.Write(0);
            for (int i = 0; i < RegisterArray.Length; i++)
            {
                // Reads go through the getters, so some reads have side effects. Reading 0x05
                // advances the timer, and IF reads come back with the top three bits forced on.
                BinaryWriter.Write(RegisterArray[i][i]);
            }
            return true;
        }

        /// <summary>
        /// The timer is brought up to date before the video processor and CPU run for this slice.
        /// </summary>
        public void Update(double TimePassed)
        {
            TMR.Update();
            VideoProcessor.Run(TimePassed);
            Processor.Run(TimePassed);
        }
    }
}
