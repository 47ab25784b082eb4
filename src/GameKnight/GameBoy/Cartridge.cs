/*
 * Wraps a ROM image and turns its header into a memory map. The constructor pads the image, and
 * GetMapper reads the cartridge type at 147h and the RAM size code at 149h to build a Mapper for
 * one of five controller kinds. Any other type throws NotSupportedException.
 */
using System;

namespace GameKnight.GameBoy
{
    public class Cartridge : ICartridge
    {
        public bool ColorGameBoy
        {
            // Bit 7 of header byte 143h alone decides the Color Game Boy flag.
            get { return (ROM[0x143] & 0x80) != 0; }
        }

        private static readonly int[] RAMSizeArray = new int[] { 0, 0x800, 0x2000, 0x8000, 0x20000, 0x10000 };
        private readonly Bank ROM = null;

        public Cartridge(byte[] DataArray)
        {
            // Rounds the size up to a power of two no smaller than 8000h; for example, a
            // 9000h-byte image gets a 10000h array whose tail stays zero.
            var Size = 0x8000;
            while (Size < DataArray.Length)
            {
                Size <<= 1;
            }
            var ROMArray = new byte[Size];
            Array.Copy(DataArray, ROMArray, DataArray.Length);
            ROM = new Bank(ROMArray);
        }

        public IMemory GetMapper(IConsole Console)
        {
            // RAM size codes beyond the table give 0, so no RAM bank is created.
            var RAMSize = (ROM[0x149] < RAMSizeArray.Length) ? RAMSizeArray[ROM[0x149]] : 0;

            switch (ROM[0x147])
            {
                case 0x00:
                case 0x08:
                case 0x09:
                    return new Mapper(Console, Mapper.Controllers.None, ROM, RAMSize);
                case 0x01:
                case 0x02:
                case 0x03:
                    return new Mapper(Console, Mapper.Controllers.MBC1, ROM, RAMSize);
                case 0x05:
                case 0x06:
                    // MBC2 ignores the header RAM size and always gets 200h bytes.
                    return new Mapper(Console, Mapper.Controllers.MBC2, ROM, 0x200);
                case 0x0F:
                case 0x10:
                case 0x11:
                case 0x12:
                case 0x13:
                    return new Mapper(Console, Mapper.Controllers.MBC3, ROM, RAMSize);
                case 0x19:
                case 0x1A:
                case 0x1B:
                case 0x1C:
                case 0x1D:
                case 0x1E:
                    return new Mapper(Console, Mapper.Controllers.MBC5, ROM, RAMSize);
            }
            throw new NotSupportedException(string.Format("Cartridge type {0:X2}h is not supported.", ROM[0x147]));
        }
    }
}
