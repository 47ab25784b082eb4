/*
 * xUnit tests that build small ROM images with TestROM, run a console for a frame and check the
 * results in high RAM or through Memory and VideoMemory. They cover the header check, bank
 * switching for MBC1, MBC2, MBC3 and MBC5, cartridge, work and high RAM with DMA, MBC2 and MBC3
 * specifics, refusal of an unknown type, and Color Game Boy banking.
 */
using System;
using System.IO;
using Xunit;

public class CartridgeTests
{
    private static bool Check(byte[] Image)
    {
        return GameKnight.GameBoy.Console.CheckROM(new BinaryReader(new MemoryStream(Image)));
    }

    [Fact]
    public void CheckROMAcceptsTheLogoAndRefusesAShortOrOtherFile()
    {
        var Image = TestROM.Make(new byte[] { 0x18, 0xFE });
        Assert.True(Check(Image));
        Assert.False(Check(new byte[0x14F]));
        // Changing the single byte at 104h is enough to fail the check.
        Image[0x104] = 0x00;
        Assert.False(Check(Image));
    }

    // Each switches to a ROM bank and jumps to 4000h, where only that bank stores 99h in high RAM.
    [Theory]
    [InlineData(0x01, 0x100000, new byte[] { 0x3E, 0x01, 0xEA, 0x00, 0x40, 0xAF, 0xEA, 0x00, 0x20 }, 0x21)] // MBC1: upper bits 1, low bits 0 count as 1
    [InlineData(0x05, 0x40000, new byte[] { 0x3E, 0x05, 0xEA, 0x00, 0x21, 0x3E, 0x07, 0xEA, 0x00, 0x20 }, 0x05)] // MBC2: address bit 8 picks the ROM bank
    [InlineData(0x11, 0x200000, new byte[] { 0x3E, 0xC5, 0xEA, 0x00, 0x20 }, 0x45)] // MBC3: 7 bits
    [InlineData(0x19, 0x800000, new byte[] { 0x3E, 0x01, 0xEA, 0x00, 0x30, 0xAF, 0xEA, 0x00, 0x20 }, 0x100)] // MBC5: bit 8, and bank 0 stays 0
    public void ProcessorRunsCodeOutOfTheBankItSwitchedTo(int Type, int Size, byte[] Switch, int Bank)
    {
        var Image = TestROM.Make(TestROM.Join(Switch, new byte[] { 0xC3, 0x00, 0x40 }), Type, Size);
        // The bank's code sits at Bank << 14, so bank 21h sits at 84000h and Size must exceed that
        // offset; 99h reaches FF80h only if ROMAddress resolved 4000h to that bank.
        TestROM.Place(Image, Bank << 14, 0x3E, 0x99, 0xE0, 0x80, 0x18, 0xFE);
        var Console = TestROM.Start(Image);
        TestROM.Run(Console, TestROM.Frame);
        Assert.Equal(0x99, Console.Memory.ReadU8(0xFF80));
    }

    [Fact]
    public void ProcessorReadsBackCartridgeWorkAndHighRAMAndDMAFillsObjectMemory()
    {
        var Console = TestROM.Start(TestROM.Make(new byte[]
        {
            0x3E, 0x0A, 0xEA, 0x00, 0x00, // LD A,0Ah; LD (0000h),A: RAM on
            0x3E, 0x01, 0xEA, 0x00, 0x60, // banking mode 1
            0x3E, 0x02, 0xEA, 0x00, 0x40, // RAM bank 2
            0x3E, 0x5A, 0xEA, 0x00, 0xA0, // LD (A000h),5Ah
            0x3E, 0x6B, 0xEA, 0x23, 0xC1, // LD (C123h),6Bh
            0x3E, 0x7C, 0xE0, 0x90, // LD (FF90h),7Ch
            0xFA, 0x00, 0xA0, 0xE0, 0x81, // LD A,(A000h); LD (FF81h),A
            0xFA, 0x23, 0xC1, 0xE0, 0x82, // LD A,(C123h); LD (FF82h),A
            0xF0, 0x90, 0xE0, 0x83, // LD A,(FF90h); LD (FF83h),A
            0xFA, 0x23, 0xE1, 0xE0, 0x84, // LD A,(E123h): echo of C123h
            0x3E, 0xC1, 0xE0, 0x46, // DMA from C100h
            0x18, 0xFE
        }, 0x03, 0x8000, 0x00, 0x03));
        TestROM.Run(Console, TestROM.Frame);
        var Memory = Console.Memory;
        Assert.Equal(new byte[] { 0x5A, 0x6B, 0x7C, 0x6B }, new[] { Memory.ReadU8(0xFF81), Memory.ReadU8(0xFF82), Memory.ReadU8(0xFF83), Memory.ReadU8(0xFF84) });
        // DMA from C100h copies C123h to FE23h, which is byte 23h of sprite entry 8.
        Assert.Equal(0x6B, Console.VideoMemory.GetSprites()[0x23 >> 2][0x23]);
        Assert.Equal(0x6B, Memory.ReadU8(0xFE23));
        // Mode 1 let the program map A000h to RAM offset 4000h; switching to bank 0 reads 00h, and
        // switching back to bank 2 brings 5Ah back.
        Memory.WriteU8(0x4000, 0x00);
        Assert.Equal(0x00, Memory.ReadU8(0xA000));
        Memory.WriteU8(0x4000, 0x02);
        Assert.Equal(0x5A, Memory.ReadU8(0xA000));
        // Clearing the RAM enable makes cartridge RAM read FFh.
        Memory.WriteU8(0x0000, 0x00);
        Assert.Equal(0xFF, Memory.ReadU8(0xA000));
    }

    [Fact]
    public void MBC2RAMKeepsFourBitsMBC3ClockRegistersReadBackAndOtherTypesAreRefused()
    {
        var MBC2 = TestROM.Start(TestROM.Make(new byte[] { 0x18, 0xFE }, 0x06)).Memory;
        MBC2.WriteU8(0x0000, 0x0A);
        // The write lands at RAM offset 1FFh; the read sets the upper nibble, turning ABh into
        // FBh.
        MBC2.WriteU8(0xA1FF, 0xAB);
        Assert.Equal(0xFB, MBC2.ReadU8(0xA1FF));
        var MBC3 = TestROM.Start(TestROM.Make(new byte[] { 0x18, 0xFE }, 0x10, 0x8000, 0x00, 0x03)).Memory;
        MBC3.WriteU8(0x0000, 0x0A);
        // RAM bank 8 routes A000h to the clock bytes, so bank 0 does not see 3Bh, and switching
        // back reads it again.
        MBC3.WriteU8(0x4000, 0x08);
        MBC3.WriteU8(0xA000, 0x3B);
        MBC3.WriteU8(0x4000, 0x00);
        Assert.Equal(0x00, MBC3.ReadU8(0xA000));
        MBC3.WriteU8(0x4000, 0x08);
        Assert.Equal(0x3B, MBC3.ReadU8(0xA000));
        // FCh is not in GetMapper's switch, so starting the console throws.
        Assert.Throws<NotSupportedException>(() => TestROM.Start(TestROM.Make(new byte[] { 0x18, 0xFE }, 0xFC)));
    }

    [Fact]
    public void ColorGameBoyBanksWorkRAMAndVideoMemory()
    {
        var Console = TestROM.Start(TestROM.Make(new byte[]
        {
            0x3E, 0x02, 0xE0, 0x70, 0x3E, 0x22, 0xEA, 0x00, 0xD0, // SVBK 2; LD (D000h),22h
            0x3E, 0x03, 0xE0, 0x70, 0x3E, 0x33, 0xEA, 0x00, 0xD0, // SVBK 3; LD (D000h),33h
            0x3E, 0x01, 0xE0, 0x4F, 0x3E, 0x77, 0xEA, 0x00, 0x80, // VBK 1; LD (8000h),77h
            0x18, 0xFE
        }, 0x00, 0x8000, 0x80));
        TestROM.Run(Console, TestROM.Frame);
        var Memory = Console.Memory;
        // D000h and its echo F000h both resolve to work bank 3, at offset 3000h.
        Assert.Equal(0x33, Memory.ReadU8(0xD000));
        Assert.Equal(0x33, Memory.ReadU8(0xF000));
        // The same bank register written from outside brings back bank 2's 22h.
        Memory.WriteU8(0xFF70, 0x02);
        Assert.Equal(0x22, Memory.ReadU8(0xD000));
        // Video bank 1 turned the program's 8000h into VideoMemory address A000h, leaving 8000h
        // untouched.
        Assert.Equal(0x77, Console.VideoMemory.ReadU8(0xA000));
        Assert.Equal(0x00, Console.VideoMemory.ReadU8(0x8000));
    }
}
