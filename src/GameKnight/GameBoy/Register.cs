/*
 * Implements the console's memory-mapped I/O registers as byte indexers. Each register class
 * decodes writes into derived state (palette colours, timer ticks, transfer addresses) and may
 * raise bits in Console.InterruptMask. Registers that span several addresses pick a field from the
 * low address bits: BCP and BNK use 1 bit, TMR uses 2, and HDMA and LCD use 3. Some constructors
 * look up sibling registers through GetRegister<T>, so they depend on the order Console creates
 * them in.
 */
namespace GameKnight.GameBoy
{
    using System;

    /// <summary>
    /// Plain one-byte storage that ignores the address. Subclasses override the setter to add
    /// behaviour and usually keep this getter.
    /// </summary>
    public class Register : IRegister
    {
        protected byte Value = 0;

        public Register()
        {
        }

        public Register(byte Value)
        {
            this.Value = Value;
        }

        /// <summary>
        /// The address is ignored here, so one instance shared by several addresses would return
        /// the same byte for each.
        /// </summary>
        public virtual byte this[int Address]
        {
            get { return Value; }
            set { Value = value; }
        }

        // DMA

        public class DMA : Register
        {
            private readonly IConsole Console = null;

            public DMA(IConsole Console)
            {
                this.Console = Console;
            }

            /// <summary>
            /// Only the setter is overridden, so reads return the last written byte. Writing n
            /// copies 160 bytes from n·0x100 onward to 0xfe00–0xfe9f; for example, 0xc1 copies
            /// 0xc100–0xc19f.
            /// </summary>
            public override byte this[int Address]
            {
                set
                {
                    Value = value;
                    Address = value << 8;
                    for (int i = 0; i < 160; i++, Address++)
                    {
                        Console.Memory.WriteU8(0xfe00 | i, Console.Memory.ReadU8(Address));
                    }
                }
            }
        }

        // IE

        public sealed class IE : IRegister
        {
            /// <summary>
            /// The IF instance is looked up once at construction, so IF must already be registered.
            /// </summary>
            private readonly IF IF = null;
            public byte Value = 0;

            public IE(IConsole Console)
            {
                IF = Console.GetRegister<IF>();
            }

            public byte this[int Address]
            {
                get { return Value; }
                set
                {
                    Value = value;
                    // Writing IE also clears IF.Value bits that the new mask disables.
                    // Console.InterruptMask is not changed.
                    IF.Value &= value;
                }
            }
        }

        // IF

        public sealed class IF : IRegister
        {
            /// <summary>
            /// Reads and writes go through Console.InterruptMask, so bits raised elsewhere with |=
            /// show up here. Value only keeps a copy of the last byte written.
            /// </summary>
            private readonly IConsole Console = null;
            public byte Value = 1;

            public IF(IConsole Console)
            {
                this.Console = Console;
            }

            public byte this[int Address]
            {
                // The top three bits always read as 1, for example mask 0x04 reads 0xe4.
                get { return (byte)(Console.InterruptMask | 0xe0); }
                set { Console.InterruptMask = (Value = value); }
            }
        }

        // BGP

        public class BGP : Register, IPalette
        {
            public uint[] ColorArray
            {
                get { return ColorArrayProperty; }
            }

            public int Entries
            {
                get { return ColorArray.Length; }
            }

            private readonly uint[] ColorArrayProperty = new uint[4];
            /// <summary>
            /// Shade per 2-bit code, from 0 (white) to 3 (black), as 0xRRGGBB.
            /// </summary>
            private uint[] GreyscaleTable = new uint[] { 0xffffff, 0xaaaaaa, 0x666666, 0x000000 };

            public BGP()
                :
                base(0xfc)
            {
            }

            /// <summary>
            /// Bits 2i and 2i+1 pick entry i. For example, 0xe4 gives entries 0–3 shades 0, 1, 2,
            /// 3. The base constructor stores its byte without running this setter, so ColorArray
            /// stays zero until the first write.
            /// </summary>
            public override byte this[int Address]
            {
                set
                {
                    Value = value;
                    int index = 0;
                    while (index < ColorArray.Length)
                    {
                        ColorArray[index] = GreyscaleTable[(value >> (index << 1)) & 3];
                        index++;
                    }
                }
            }
        }

        // OBP0

        public class OBP0 : Register.BGP
        {
            /// <summary>
            /// Runs after the BGP constructor sets 0xfc and replaces it with 0xff. OBP1 inherits
            /// this start value.
            /// </summary>
            public OBP0()
            {
                Value = 0xff;
            }
        }

        // OBP1

        public class OBP1 : Register.OBP0
        {
        }

        // P1

        public sealed class P1 : Register, IController
        {
            public IConsole Console
            {
                get { return ConsoleProperty; }
                private set { ConsoleProperty = value; }
            }

            public IControl[] ControlArray
            {
                get { return ControlArrayProperty; }
                private set { ControlArrayProperty = value; }
            }

            public bool Enabled
            {
                get { return true; }
                set { }
            }

            public string Name
            {
                get { return "Player 1"; }
            }

            private IConsole ConsoleProperty = null;
            private IControl[] ControlArrayProperty = null;
            /// <summary>
            /// Pressed buttons as set bits: index 0 holds A, B, Select and Start, index 1 holds the
            /// directions.
            /// </summary>
            private readonly byte[] DataArray = new byte[2];

            public P1(IConsole Console)
            {
                this.Console = Console;
                // In each mask the high nibble is the DataArray group and the low nibble is the
                // bit within it.
                ControlArray = new IControl[]
                {
                    new Button(this, 0x01, "Button A"),
                    new Button(this, 0x02, "Button B"),
                    new Button(this, 0x04, "Select"),
                    new Button(this, 0x08, "Start"),
                    new Button(this, 0x11, "Right"),
                    new Button(this, 0x12, "Left"),
                    new Button(this, 0x14, "Up"),
                    new Button(this, 0x18, "Down")
                };
            }

            /// <summary>
            /// Only a select value of exactly 0x10 or 0x20 returns key state, from group 0 or 1.
            /// The bits are inverted so pressed keys read 0. For example, 0x20 with Left held gives
            /// 0x20 | 0x0d = 0x2d. Any other select value reads with the low nibble 0x0f.
            /// </summary>
            public override byte this[int Address]
            {
                get
                {
                    if ((Value != 0x10) && (Value != 0x20))
                    {
                        return (byte)(Value | 0x0f);
                    }
                    return (byte)(Value | (~DataArray[(Value >> 4) - 1] & 0x0f));
                }
                // Writes change only bits 4–5, so the key nibble cannot be written.
                set { Value = (byte)((Value & ~0x30) | (value & 0x30)); }
            }

            /// <summary>
            /// An interrupt is raised only on a release-to-press change. Holding or repeating a
            /// press does not raise it again, whatever P1 currently selects.
            /// </summary>
            public void SetStatus(IControl Control, bool Pressed)
            {
                int Group = ((Button)Control).Mask >> 4;
                int Bit = ((Button)Control).Mask & 0x0f;
                if (Pressed)
                {
                    if ((DataArray[Group] & Bit) == 0)
                    {
                        Console.InterruptMask |= Interrupts.ButtonHighToLow;
                    }
                    DataArray[Group] = (byte)(DataArray[Group] | Bit);
                    return;
                }
                DataArray[Group] = (byte)(DataArray[Group] & ~Bit);
            }
        }

        // KEY1

        public class KEY1 : Register
        {
            public int Speed
            {
                // Bit 7 gives 1 for normal speed and 2 for double.
                get { return (Value >> 7) + 1; }
            }

            public KEY1()
                :
                base(0x00)
            {
            }

            public override byte this[int Address]
            {
                // Writes keep the current speed bit and take only bit 0, the switch request.
                set { Value = (byte)((Value & 0x80) | (value & 1)); }
            }

            /// <summary>
            /// Toggles speed and clears the request only when bit 0 is set. For example, 0x01
            /// becomes 0x80 and 0x81 becomes 0x00.
            /// </summary>
            public void SpeedSwitch()
            {
                if ((Value & 1) != 0)
                {
                    Value = (byte)((Value ^ 0x80) & 0x80);
                }
            }
        }

        // BCP

        public class BCP : IRegister, IPalette
        {
            public uint[] ColorArray
            {
                get { return ColorArrayProperty; }
            }

            public int Entries
            {
                get { return ColorArray.Length; }
            }

            /// <summary>
            /// Index bit 0 picks the high byte of the selected 15-bit colour, and bits 1–5 pick one
            /// of 32 colours.
            /// </summary>
            private bool HighByte
            {
                get { return ((DataArray[0] & 1) != 0); }
            }

            private int PaletteIndex
            {
                get { return ((DataArray[0] >> 1) & 0x1f); }
            }
      
            private readonly uint[] ColorArrayProperty = new uint[32];
            /// <summary>
            /// Index 0 is the index register and index 1 is the data port. The data byte always
            /// mirrors the palette byte the index points at.
            /// </summary>
            private readonly byte[] DataArray = new byte[] { 0xc0, 0xc0 };
            private readonly ushort[] PaletteArray = new ushort[32];

            public byte this[int Address]
            {
                get { return DataArray[Address & 1]; }
                set
                {
                    // The index is stored in full, including bits 6–7, before the data byte is
                    // refreshed from it.
                    DataArray[Address & 1] = value;
                    switch (Address & 1)
                    {
                        case 0:
                            if (HighByte)
                            {
                                DataArray[1] = (byte)(PaletteArray[PaletteIndex] >> 8);
                                return;
                            }
                            DataArray[1] = (byte)PaletteArray[PaletteIndex];
                            return;

                        case 1:
                            if (HighByte)
                            {
                                // The high byte keeps only 7 bits, so a stored colour never
                                // exceeds 0x7fff.
                                PaletteArray[PaletteIndex] = (ushort)(((value & 0x7f) << 8) | (PaletteArray[PaletteIndex] & 0xff));
                            }
                            else
                            {
                                PaletteArray[PaletteIndex] = (ushort)((PaletteArray[PaletteIndex] & 0x7f00) | value);
                            }
                            // Spreads the 5-bit red, green and blue fields into the top of each
                            // 0xRRGGBB byte. For example, 0x001f becomes 0xf80000 and 0x7c00
                            // becomes 0x0000f8.
                            ColorArray[PaletteIndex] = ((PaletteArray[PaletteIndex] & 0x001fu) << 19) |
                                                       ((PaletteArray[PaletteIndex] & 0x03e0u) << 6) |
                                                       ((PaletteArray[PaletteIndex] & 0x7c00u) >> 7);
                            // With bit 7 set, each data write advances the 6-bit index and wraps
                            // 0x3f to 0. Bit 6 is dropped, and the data byte is preloaded for the
                            // next entry.
                            if ((DataArray[0] & 0x80) != 0)
                            {
                                int index = ((DataArray[0] & 0x3f) + 1) & 0x3f;
                                DataArray[0] = (byte)((DataArray[0] & 0x80) | index);
                                if ((index & 1) != 0)
                                {
                                    DataArray[1] = (byte)(PaletteArray[index >> 1] >> 8);
                                    return;
                                }
                                DataArray[1] = (byte)PaletteArray[index >> 1];
                            }
                            return;
                    }
                }
            }
        }

        // BNK

        public class BNK : IRegister
        {
            /// <summary>
            /// Shared by 0xff4f and 0xff70. 0x4f has bit 0 set, so it selects the video bank, while
            /// 0x70 selects the work bank.
            /// </summary>
            public int VideoBank
            {
                get { return DataArray[1]; }
            }

            public int WorkBank
            {
                get { return DataArray[0]; }
            }

            private readonly byte[] DataArray = new byte[] { 0x01, 0x00 };

            public byte this[int Address]
            {
                get { return DataArray[Address & 1]; }
                set
                {
                    switch(Address & 1)
                    {
                        case 0:
                            // The work bank stays in 1–7, and writing 0 or 8 stores 1.
                            DataArray[0] = (byte)((value & 0x07) == 0 ? 0x01 : (value & 0x07));
                            break;

                        case 1:
                            DataArray[1] = (byte)(value & 0x01);
                            break;
                    }
                }
            }
        }

        // HDMA

        public class HDMA : IRegister
        {
            public bool Enabled
            {
                get { return EnabledProperty; }
                private set { EnabledProperty = value; }
            }

            private readonly IConsole Console = null;
            private int Count = 0;
            /// <summary>
            /// Index 0 is unused. Indexes 1–4 are source and destination bytes and index 5 is the
            /// length/status byte, where 0xff means idle.
            /// </summary>
            private readonly byte[] DataArray = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0xff };
            private int Destination = 0x8000;
            private bool EnabledProperty = false;
            public bool HaltFlag = false;
            private readonly LCD LCD = null;
            private int Source = 0;

            public HDMA(IConsole Console)
            {
                this.Console = Console;
                LCD = Console.GetRegister<LCD>();
            }

            public byte this[int Address]
            {
                get { return DataArray[Address & 7]; }
                set
                {
                    // Addresses 0xff51–0xff55 give indexes 1–5, and writes to other indexes are
                    // ignored.
                    switch (Address & 7)
                    {
                        case 1:
                            // Source high bytes 0x80–0x9f are replaced by 0.
                            if ((value > 0x7f) && (value < 0xa0))
                            {
                                value = 0;
                            }
                            DataArray[1] = value;
                            Source = (DataArray[1] << 8) | DataArray[2];
                            return;

                        case 2:
                            DataArray[2] = (byte)(value & 0xf0);
                            Source = (DataArray[1] << 8) | DataArray[2];
                            return;

                        case 3:
                            DataArray[3] = (byte)(value & 0x1f);
                            // The destination stays inside 0x8000–0x9ff0 with its low nibble
                            // cleared.
                            Destination = 0x8000 | ((DataArray[3] << 8) | DataArray[4]);
                            return;

                        case 4:
                            DataArray[4] = (byte)(value & 0xf0);
                            Destination = 0x8000 | ((DataArray[3] << 8) | DataArray[4]);
                            return;

                        case 5:
                            // The length is n+1 blocks of 16 bytes, where n is the low 7 bits. For
                            // example, 0x7f gives 0x800 bytes.
                            Count = 0x10 + ((value & 0x7f) << 4);
                            // While a block transfer runs, writing with bit 7 set only changes the
                            // remaining count. Writing with bit 7 clear stops the transfer and
                            // marks the byte 0xff.
                            if (Enabled)
                            {
                                if ((value & 0x80) != 0)
                                {
                                    DataArray[5] = (byte)(value & 0x7f);
                                    break;
                                }
                                DataArray[5] = 0xff;
                                Enabled = false;
                                return;
                            }
                            // Starting a block transfer copies the first block at once if the LCD
                            // is already in mode 0.
                            if ((value & 0x80) != 0)
                            {
                                Enabled = true;
                                DataArray[5] = (byte)(value & 0x7f);
                                if (LCD.ModeFlag == 0)
                                {
                                    Transfer();
                                }
                                return;
                            }
                            // With bit 7 clear the whole length is copied at once and the address
                            // bytes move past its end. DataArray[5] is not changed.
                            HaltFlag = true;
                            Console.Memory.Copy(Source, Destination, Count);
                            Destination += Count;
                            Source += Count;
                            DataArray[1] = (byte)((Source >> 8) & 0xff);
                            DataArray[2] = (byte)(Source & 0xf0);
                            DataArray[3] = (byte)((Destination & 0x1fff) >> 8);
                            DataArray[4] = (byte)(Destination & 0xf0);
                            return;
                    }
                }
            }

            /// <summary>
            /// Copies one 16-byte block and advances both addresses, carrying into the high bytes.
            /// For example, a start value of 0x82 stores 2, then counts 1, 0 and finally 0xff, so
            /// three blocks (Count 0x30) run before it disables itself.
            /// </summary>
            public void Transfer()
            {
                Console.Memory.Copy(Source, Destination, 0x10);
                Destination += 0x10;
                Source += 0x10;
                DataArray[2] = (byte) (DataArray[2] + 0x10);
                if (DataArray[2] == 0)
                {
                    DataArray[1]++;
                }
                DataArray[4] = (byte) (DataArray[4] + 0x10);
                if (DataArray[4] == 0)
                {
                    DataArray[3]++;
                }
                Count -= 0x10;
                DataArray[5]--;
                if (DataArray[5] == 0xff)
                {
                    Enabled = false;
                }
            }

            /// <summary>
            /// Takes the saved length/status byte. A saved 0xff gives a disabled transfer, and any
            /// value with bit 7 clear resumes block mode.
            /// </summary>
            public void Restore(byte Value)
            {
                DataArray[5] = Value;
                Enabled = (Value & 0x80) == 0;
            }
        }

        // LCD

        public class LCD : IRegister
        {
            public bool BackgroundEnabled
            {
                get { return ((DataArray[0] & 0x01) != 0); }
            }

            /// <summary>
            /// True when status bit 6, the compare interrupt enable, is set.
            /// </summary>
            public bool Coincidence
            {
                get { return ((DataArray[1] & 0x40) != 0); }
            }

            public bool CoincidenceFlag
            {
                get { return ((DataArray[1] & 4) != 0); }
                set
                {
                    DataArray[1] = value ? (byte)(DataArray[1] | 4) : (byte)(DataArray[1] & ~4);
                }
            }

            public bool DisplayEnabled
            {
                get { return ((DataArray[0] & 0x80) != 0); }
            }

            /// <summary>
            /// Status bits 3–5 enable STAT for modes 0, 1 and 2.
            /// </summary>
            public int InterruptSelection
            {
                get { return ((DataArray[1] >> 3) & 7); }
            }

            public int Map
            {
                get { return ((DataArray[0] >> 3) & 1); }
            }

            /// <summary>
            /// Raises interrupts only when the display is on. Mode 1 raises VideoBlank. Other modes
            /// raise STAT if their selection bit is set and the coincidence flag is clear, so mode
            /// 0 checks bit 3 and mode 2 checks bit 5. Entering mode 3 re-runs the line compare.
            /// </summary>
            public int ModeFlag
            {
                get { return DataArray[1] & 3; }
                set
                {
                    DataArray[1] = (byte)(DataArray[1] & ~3);
                    DataArray[1] = (byte)(DataArray[1] | (value & 3));
                    if (DisplayEnabled)
                    {
                        if (ModeFlag == 1)
                        {
                            Console.InterruptMask |= Interrupts.VideoBlank;
                        }
                        else if (((InterruptSelection & (1 << ModeFlag)) != 0) && !CoincidenceFlag)
                        {
                            Console.InterruptMask |= Interrupts.STAT;
                        }
                        if (ModeFlag == 3)
                        {
                            CheckScanLineInterrupt();
                        }
                    }
                }
            }

            public int PatternTable
            {
                // Returns 1 when control bit 4 is clear and 0 when it is set.
                get { return ((DataArray[0] & 0x10) == 0 ? 1 : 0); }
            }

            public int ScanLine
            {
                get { return DataArray[4]; }
                // Wraps at 154, so 154 becomes 0. Writes through the indexer bypass this wrap.
                set { DataArray[4] = (byte)(value % 154); }
            }

            public bool SpritesEnabled
            {
                get { return ((DataArray[0] & 2) != 0); }
            }

            public int SpriteHeight
            {
                get { return ((DataArray[0] & 4) == 0 ? 8 : 0x10); }
            }

            public int Window
            {
                get { return ((DataArray[0] >> 6) & 1); }
            }

            public bool WindowEnabled
            {
                get { return ((DataArray[0] & 0x20) != 0); }
            }

            private readonly IConsole Console = null;
            /// <summary>
            /// Indexes 0, 1, 4 and 5 come from 0xff40, 0xff41, 0xff44 and 0xff45. The initial
            /// control 0x91 has the display, pattern table 0 and background enabled.
            /// </summary>
            private byte[] DataArray = new byte[] { 0x91, 0, 0, 0, 0, 0 };
            private readonly IE IE = null;

            public LCD(IConsole Console)
            {
                this.Console = Console;
                IE = Console.GetRegister<IE>();
            }

            /// <summary>
            /// Status always reads with bit 7 set.
            /// </summary>
            public byte this[int Address]
            {
                get
                {
                    switch (Address & 7)
                    {
                        case 1:
                            return (byte)(0x80 | DataArray[1]);
                    }
                    return DataArray[Address & 7];
                }
                set
                {
                    switch(Address & 7)
                    {
                        case 1:
                            // The mode and coincidence bits are read-only to writes. Writing
                            // status while the display is on in mode 0 or 1 raises STAT.
                            DataArray[1] = (byte)((value & 0xf8) | (DataArray[1] & 7));
                            if (DisplayEnabled && (ModeFlag <= 1))
                            {
                                Console.InterruptMask |= Interrupts.STAT;
                            }
                            break;

                        // Changing the compare line re-checks it right away against the current
                        // scanline.
                        case 5:
                            DataArray[5] = value;
                            CheckScanLineInterrupt();
                            break;

                        default:
                            DataArray[Address & 7] = value;
                            break;
                    }
                }
            }

            private void CheckScanLineInterrupt()
            {
                CoincidenceFlag = DataArray[4] == DataArray[5];
                // STAT is raised only when the display is on, the lines match, bit 6 is set and IE
                // also enables STAT.
                if (DisplayEnabled && CoincidenceFlag && (Coincidence && ((IE.Value & Interrupts.STAT) != 0)))
                {
                    Console.InterruptMask |= Interrupts.STAT;
                }
            }
        }

        // OCP

        public class OCP : BCP
        {
        }

        // SCR

        public class SCR : IRegister
        {
            public virtual byte X
            {
                get { return DataArray[1]; }
            }

            public byte Y
            {
                get { return DataArray[0]; }
            }

            /// <summary>
            /// Index 0 is Y (0xff42 and 0xff4a) and index 1 is X (0xff43 and 0xff4b).
            /// </summary>
            protected readonly byte[] DataArray = new byte[2];

            public byte this[int Address]
            {
                get { return DataArray[Address & 1]; }
                set { DataArray[Address & 1] = value; }
            }
        }

        // TMR

        public class TMR : IRegister
        {
            /// <summary>
            /// Counter ticks per unit of Timer.TimePassed, chosen by the low two control bits.
            /// </summary>
            private static readonly double[] CycleArray = new double[]
            {
                4096d,
                262144d,
                65536d,
                16384d
            };

            private bool Active
            {
                get { return ((DataArray[3] & 4) != 0); }
            }

            private readonly IConsole Console = null;
            private double Count = 0d;
            private double Cycles = CycleArray[0];
            /// <summary>
            /// Indexes 0–3 hold divider, counter, modulo and control (0xff04–0xff07).
            /// </summary>
            private readonly byte[] DataArray = new byte[4];
            private double LastTimePassed = 0d;
            private double LastCount = 0d;
            private int Ticks = 0;

            public TMR(IConsole Console)
            {
                this.Console = Console;
            }

            public byte this[int Address]
            {
                get
                {
                    switch (Address & 3)
                    {
                        case 0:
                            // The divider is computed on read from time since the last reset at
                            // 0x4000 per unit. The cast to byte wraps the count.
                            DataArray[0] = (byte)((Console.Timer.TimePassed -
                                                   LastTimePassed)*0x4000d);
                            break;

                        case 1:
                            Update();
                            return DataArray[1];

                        case 3:
                            return (byte)(0xf8 | DataArray[3]);
                    }
                    return DataArray[Address & 3];
                }
                set
                {
                    switch (Address & 3)
                    {
                        case 0:
                            DataArray[0] = 0;
                            LastTimePassed = Console.Timer.TimePassed;
                            return;

                        case 1:
                            Ticks = value;
                            break;

                        case 2:
                            Cycles = CycleArray[value & 3];
                            break;

                        case 3:
                            Update();
                            // Catches up at the old rate first, then rebases LastCount at the new
                            // rate so time already counted is not counted again.
                            LastCount = CycleArray[value & 3]*Console.Timer.TimePassed;
                            break;
                    }
                    DataArray[Address & 3] = value;
                }
            }

            /// <summary>
            /// Counts whole ticks elapsed at the current rate since LastCount. Part-tick gaps leave
            /// LastCount unchanged so they build up, and DataArray[1] mirrors Ticks even when the
            /// timer is stopped.
            /// </summary>
            public void Update()
            {
                if (Active)
                {
                    Count = CycleArray[DataArray[3] & 3]*Console.Timer.TimePassed;
                    if (((int)(Count - LastCount)) > 0)
                    {
                        Ticks = Ticks + ((int)(Count - LastCount));
                        LastCount = Count;
                        // On overflow the counter restarts from the modulo plus the carry. For
                        // example, modulo 0xf0 with Ticks 0xfe + 3 = 0x101 gives 0xf1 and raises
                        // TimerOverflow.
                        if (Ticks >= 0x100)
                        {
                            Ticks = DataArray[2] + (Ticks & 0xff);
                            Console.InterruptMask |= Interrupts.TimerOverflow;
                        }
                    }
                }
                DataArray[1] = (byte)Ticks;
            }
        }

        // WIN

        public class WIN : SCR
        {
            /// <summary>
            /// X is stored plus 7 and wraps as a byte, so a raw 3 reads as 252.
            /// </summary>
            public override byte X
            {
                get { return (byte)(DataArray[1] - 7); }
            }
        }
    }
}
