/*
 * Maps the processor's 16-bit address space onto cartridge ROM and RAM, the MBC3 clock bytes,
 * video memory, banked work RAM, sprite entries and console registers. Writes below 8000h never
 * reach the ROM: WriteController turns them into the bank numbers, mode and enable flag that
 * ROMAddress and RAMAddress read on later accesses. Save and Load handle a tag, version 0, the
 * banking state, clock bytes, work RAM, cartridge RAM when present and 160 sprite bytes in the
 * same order, so a stream must be loaded by a mapper with the same RAM layout.
 */
using System.IO;

namespace GameKnight.GameBoy
{
    public class Mapper : IMemory, ISerializable
    {
        public enum Controllers
        {
            None,
            MBC1,
            MBC2,
            MBC3,
            MBC5
        }

        /// <summary>
        /// May be null; VideoAddress then uses video bank 0 and WorkAddress uses work bank 1.
        /// </summary>
        private readonly Register.BNK BNK = null;
        private readonly IConsole Console = null;
        private readonly Controllers Controller = Controllers.None;
        /// <summary>
        /// MBC1 banking mode, 0 or 1, written at 6000h-7FFFh.
        /// </summary>
        private int Mode = 0;
        private readonly Bank RAM = null;
        private int RAMBank = 0;
        private bool RAMEnabled = false;
        private readonly Bank ROM = null;
        /// <summary>
        /// Starts at 1; MBC1, MBC2 and MBC3 turn a written 0 into 1, while MBC5 can select bank 0.
        /// </summary>
        private int ROMBank = 1;
        /// <summary>
        /// Indexed by RAMBank itself while an MBC3 has a RAM bank of 8 or more, even when RAM is
        /// disabled.
        /// </summary>
        private readonly Bank RTC = new Bank(8);
        private readonly ISprite[] SpriteArray = null;
        private readonly Bank WorkRAM = new Bank(0x8000);

        public Mapper(IConsole Console, Controllers Controller, Bank ROM, int RAMSize)
        {
            this.Console = Console;
            this.Controller = Controller;
            this.ROM = ROM;
            if (RAMSize != 0)
            {
                RAM = new Bank(RAMSize);
            }
            // With no controller there is no enable register, so RAM starts enabled and stays so.
            RAMEnabled = Controller == Controllers.None;
            BNK = Console.GetRegister<Register.BNK>();
            SpriteArray = Console.VideoMemory.GetSprites();
        }

        // The MBC1 uses its RAM bank register for the upper ROM bits, and in mode 1 also for ROM bank 0 and RAM.

        private int RAMAddress(int Address)
        {
            // For example, MBC1 in mode 1 with RAMBank 2 maps A005h to offset 4005h; in mode 0 the
            // same address maps to 0005h.
            return (((Controller != Controllers.MBC1) || (Mode != 0) ? RAMBank : 0) << 13) | (Address & 0x1FFF);
        }

        private int ROMAddress(int Address)
        {
            if (Address < 0x4000)
            {
                // Only MBC1 in mode 1 banks this area: RAMBank 1 moves it to bank 20h, at offset
                // 80000h.
                return (((Controller == Controllers.MBC1) && (Mode != 0) ? RAMBank << 5 : 0) << 14) | Address;
            }
            // MBC1 joins the two registers, so RAMBank 1 and ROMBank 1 select bank 21h at offset
            // 84000h; other controllers use ROMBank alone.
            return (((Controller == Controllers.MBC1) ? (RAMBank << 5) | ROMBank : ROMBank) << 14) | (Address & 0x3FFF);
        }

        private int VideoAddress(int Address)
        {
            // Each video bank adds 2000h while keeping the 8000h base, so bank 1 turns 8000h into
            // A000h.
            return Address + ((BNK != null ? BNK.VideoBank : 0) << 13);
        }

        private int WorkAddress(int Address)
        {
            // Address bit 12 chooses between fixed bank 0 and the switchable bank, which makes
            // E000h-FDFFh echo C000h-DDFFh: C123h and E123h both give 123h, and D000h with
            // WorkBank 3 gives 3000h.
            return (((Address & 0x1000) != 0 ? (BNK != null ? BNK.WorkBank : 1) : 0) << 12) | (Address & 0x0FFF);
        }

        public void Copy(int Source, int Destination, int Count)
        {
            // Copies one byte at a time through the full address map, so banking and registers
            // apply at both ends.
            for (int Index = 0; Index < Count; Index++)
            {
                WriteU8(Destination + Index, ReadU8(Source + Index));
            }
        }

        public bool Load(BinaryReader BinaryReader)
        {
            if (BinaryReader.ReadString() != "Mapper") { return false; }
            // A wrong tag or version returns false before any state is changed.
            if (BinaryReader.ReadInt32() != 0) { return false; }

            Mode = BinaryReader.ReadInt32();
            RAMBank = BinaryReader.ReadInt32();
            RAMEnabled = BinaryReader.ReadBoolean();
            ROMBank = BinaryReader.ReadInt32();
            RTC.Load(BinaryReader);
            WorkRAM.Load(BinaryReader);
            if (RAM != null)
            {
                RAM.Load(BinaryReader);
            }
            for (int Address = 0xFE00; Address < 0xFEA0; Address++)
            {
                WriteU8(Address, BinaryReader.ReadByte());
            }

            return true;
        }

        public sbyte ReadS8(int Address)
        {
            return (sbyte)ReadU8(Address);
        }

        public byte ReadU8(int Address)
        {
            // Addresses wrap at 16 bits, so ReadU16 at FFFFh takes its high byte from 0000h.
            Address &= 0xFFFF;
            // Splits the map into 8 KiB regions: 0-3 are ROM, 4 is video memory and 5 is cartridge
            // RAM, while 6 and 7 fall through to the checks below.
            switch (Address >> 13)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    return ROM[ROMAddress(Address)];
                case 4:
                    return Console.VideoMemory.ReadU8(VideoAddress(Address));
                case 5:
                    if ((Controller == Controllers.MBC3) && (RAMBank >= 8))
                    {
                        return RTC[RAMBank];
                    }
                    if ((RAM == null) || !RAMEnabled)
                    {
                        return 0xFF;
                    }
                    // MBC2 RAM keeps four bits, so the upper nibble reads as set: a stored ABh
                    // reads back as FBh.
                    return (Controller == Controllers.MBC2) ? (byte)(RAM[Address] | 0xF0) : RAM[RAMAddress(Address)];
            }
            if (Address < 0xFE00)
            {
                return WorkRAM[WorkAddress(Address)];
            }
            if (Address < 0xFEA0)
            {
                // Each sprite entry covers four bytes, so FE23h belongs to entry 8.
                return SpriteArray[(Address & 0xFF) >> 2][Address];
            }
            // FEA0h-FEFFh reads FFh, and writes there are ignored.
            if (Address < 0xFF00)
            {
                return 0xFF;
            }
            return Console.GetRegister(Address)[Address];
        }

        public ushort ReadU16(int Address)
        {
            return (ushort)(ReadU8(Address) | (ReadU8(Address + 1) << 8));
        }

        public bool Save(BinaryWriter BinaryWriter)
        {
            BinaryWriter.Write("Mapper");
            BinaryWriter.Write(0);

            BinaryWriter.Write(Mode);
            BinaryWriter.Write(RAMBank);
            BinaryWriter.Write(RAMEnabled);
            BinaryWriter.Write(ROMBank);
            RTC.Save(BinaryWriter);
            WorkRAM.Save(BinaryWriter);
            if (RAM != null)
            {
                RAM.Save(BinaryWriter);
            }
            for (int Address = 0xFE00; Address < 0xFEA0; Address++)
            {
                BinaryWriter.Write(ReadU8(Address));
            }

            return true;
        }

        public void WriteU8(int Address, byte Value)
        {
            Address &= 0xFFFF;
            switch (Address >> 13)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    // ROM itself is never written; these addresses program the bank controller.
                    WriteController(Address, Value);
                    return;
                case 4:
                    Console.VideoMemory.WriteU8(VideoAddress(Address), Value);
                    return;
                case 5:
                    // Clock writes bypass RAMEnabled; RAM writes are dropped while RAM is disabled
                    // or absent.
                    if ((Controller == Controllers.MBC3) && (RAMBank >= 8))
                    {
                        RTC[RAMBank] = Value;
                    }
                    else if ((RAM != null) && RAMEnabled)
                    {
                        RAM[RAMAddress(Address)] = Value;
                    }
                    return;
            }
            if (Address < 0xFE00)
            {
                WorkRAM[WorkAddress(Address)] = Value;
            }
            else if (Address < 0xFEA0)
            {
                SpriteArray[(Address & 0xFF) >> 2][Address] = Value;
            }
            else if (Address >= 0xFF00)
            {
                Console.GetRegister(Address)[Address] = Value;
            }
        }

        public void WriteU16(int Address, ushort Value)
        {
            WriteU8(Address, (byte)(Value & 0xFF));
            WriteU8(Address + 1, (byte)(Value >> 8));
        }

        private void WriteController(int Address, byte Value)
        {
            switch (Controller)
            {
                case Controllers.MBC1:
                    switch (Address >> 13)
                    {
                        // Only a low nibble of Ah enables RAM: 3Ah enables it, and 00h disables
                        // it.
                        case 0: RAMEnabled = (Value & 0x0F) == 0x0A; break;
                        // Five bits are kept; 20h has low bits 0 and so selects bank 1.
                        case 1: ROMBank = ((Value & 0x1F) == 0) ? 1 : (Value & 0x1F); break;
                        // These two bits serve ROMAddress and RAMAddress either as the RAM bank or
                        // as ROM bank bits 5 and 6.
                        case 2: RAMBank = Value & 0x03; break;
                        case 3: Mode = Value & 0x01; break;
                    }
                    break;
                case Controllers.MBC2:
                    // With bit 14 clear, bit 8 clear sets the RAM enable and bit 8 set selects the
                    // bank, so 2100h picks a bank while 2000h changes RAMEnabled; writes with bit
                    // 14 set are ignored.
                    if ((Address & 0x4100) == 0x0000)
                    {
                        RAMEnabled = (Value & 0x0F) == 0x0A;
                    }
                    else if ((Address & 0x4100) == 0x0100)
                    {
                        ROMBank = ((Value & 0x0F) == 0) ? 1 : (Value & 0x0F);
                    }
                    break;
                case Controllers.MBC3:
                    switch (Address >> 13)
                    {
                        case 0: RAMEnabled = (Value & 0x0F) == 0x0A; break;
                        case 1: ROMBank = ((Value & 0x7F) == 0) ? 1 : (Value & 0x7F); break;
                        // Values of 8 and up route A000h-BFFFh to the clock bytes.
                        case 2: RAMBank = Value & 0x0F; break;
                    }
                    break;
                case Controllers.MBC5:
                    // MBC5 decodes 4 KiB regions and keeps bank 0 valid: writing 01h at 3000h and
                    // 00h at 2000h selects bank 100h, and writes to 6000h-7FFFh are ignored.
                    switch (Address >> 12)
                    {
                        case 0:
                        case 1: RAMEnabled = (Value & 0x0F) == 0x0A; break;
                        case 2: ROMBank = (ROMBank & 0x100) | Value; break;
                        case 3: ROMBank = (ROMBank & 0xFF) | ((Value & 0x01) << 8); break;
                        case 4:
                        case 5: RAMBank = Value & 0x0F; break;
                    }
                    break;
            }
        }
    }
}
