using System;
using GameKnight;
using GameKnight.GameBoy;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Builds ROM images for the tests: a header that Console.CheckROM accepts, "JP 0150h" at the entry point,
// and code at 0x150; and runs a console the way the program does, one scan line at a time.
internal static class TestROM
{
    /// <summary>
    /// The clock runs at 4194304 cycles per second. A frame is 70224 cycles, about 16.74 ms.
    /// </summary>
    public const double Cycle = 1 / 4194304.0;
    public const double Frame = 70224 * Cycle;

    public static byte[] Make(byte[] Code, int Type = 0x00, int Size = 0x8000, int Color = 0x00, int RAMSize = 0x00)
    {
        var Image = new byte[Size];
        // NOP; JP 0150h at the entry point. The bytes from 104h are those that CheckROM compares.
        Place(Image, 0x100, 0x00, 0xC3, 0x50, 0x01, 0xCE, 0xED, 0x66, 0x66);
        Image[0x143] = (byte)Color;
        Image[0x147] = (byte)Type;
        Image[0x149] = (byte)RAMSize;
        Place(Image, 0x150, Code);
        return Image;
    }

    public static void Place(byte[] Image, int Offset, params byte[] Code)
    {
        Array.Copy(Code, 0, Image, Offset, Code.Length);
    }

    // LD HL,Destination; LD DE,Source; LD BC,Count; loop: LD A,(DE); LDI (HL),A; INC DE; DEC BC; LD A,B; OR C; JR NZ,loop
    public static byte[] Copy(int Source, int Destination, int Count)
    {
        // Count must be at least 1. With 0, DEC BC wraps to FFFFh and the loop copies 64 KiB.
        return new byte[] { 0x21, (byte)Destination, (byte)(Destination >> 8), 0x11, (byte)Source, (byte)(Source >> 8), 0x01, (byte)Count, (byte)(Count >> 8), 0x1A, 0x22, 0x13, 0x0B, 0x78, 0xB1, 0x20, 0xF8 };
    }

    public static byte[] Join(params byte[][] CodeArray)
    {
        var Length = 0;
        foreach (var Code in CodeArray)
        {
            Length += Code.Length;
        }
        var Result = new byte[Length];
        Length = 0;
        foreach (var Code in CodeArray)
        {
            Array.Copy(Code, 0, Result, Length, Code.Length);
            Length += Code.Length;
        }
        return Result;
    }

    public static GameKnight.GameBoy.Console Start(byte[] Image)
    {
        return new GameKnight.GameBoy.Console(new Cartridge(Image), new Timer());
    }

    public static void Run(GameKnight.GameBoy.Console Console, double TimePassed)
    {
        // The time is fed one scan line (456 cycles) at a time. The 1e-12 bound stops a
        // floating-point remainder from adding one extra, nearly empty step.
        for (; TimePassed > 1e-12; TimePassed -= 456 * Cycle)
        {
            Console.Update(Math.Min(TimePassed, 456 * Cycle));
        }
    }
}
