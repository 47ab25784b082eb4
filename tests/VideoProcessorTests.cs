using System.Linq;
using Xunit;

public class VideoProcessorTests
{
    private static uint[] LastFrame(GameKnight.GameBoy.Console Console, double TimePassed, out int Frames)
    {
        uint[] Frame = null;
        var Count = 0;
        // Each presented frame is cloned, so the pixels seen at that moment are kept.
        Console.VideoProcessor.Present += (Sender, Arguments) => { Frame = (uint[])Arguments.ColorArray.Clone(); Count++; };
        TestROM.Run(Console, TimePassed);
        Frames = Count;
        return Frame;
    }

    [Fact]
    public void FramesShowScrolledBackgroundWindowAndSpritesOncePerFrameTime()
    {
        var Image = TestROM.Make(TestROM.Join(TestROM.Copy(0x1000, 0x8000, 48), new byte[]
        {
            0x3E, 0x11, 0xE0, 0x46, // DMA the sprites from 1100h
            0x3E, 0x01, 0xEA, 0x01, 0x98, 0xEA, 0x41, 0x98, // tile 1 in map 0 at row 0 and row 2, column 1
            0x21, 0x00, 0x9C, 0x06, 0x10, 0x22, 0x05, 0x20, 0xFC, // tile 1 in map 1, row 0
            0x3E, 0xE4, 0xE0, 0x47, 0xE0, 0x48, 0x3E, 0x30, 0xE0, 0x49, // BGP, OBP0 = E4h; OBP1 = 30h
            0x3E, 0x02, 0xE0, 0x42, 0x3E, 0x04, 0xE0, 0x43, // SCY = 2, SCX = 4
            0x3E, 0x64, 0xE0, 0x4A, 0x3E, 0x57, 0xE0, 0x4B, // window at 80, 100
            0x3E, 0xF3, 0xE0, 0x40, // LCD, window map 1, window, tiles at 8000h, sprites, background
            0x18, 0xFE
        }));
        TestROM.Place(Image, 0x1010, Enumerable.Repeat(new byte[] { 0xFF, 0x00 }, 8).SelectMany(Pair => Pair).ToArray()); // tile 1: colour 1
        TestROM.Place(Image, 0x1020, Enumerable.Repeat(new byte[] { 0x00, 0xFF }, 8).SelectMany(Pair => Pair).ToArray()); // tile 2: colour 2
        TestROM.Place(Image, 0x1100, 16, 8, 2, 0x00, 16, 16, 2, 0x90); // sprite at 0, 0; sprite at 8, 0 behind the background, with OBP1
        var Console = TestROM.Start(Image);
        int Frames;
        var Frame = LastFrame(Console, 1.001, out Frames);
        // 1.001 s is 4198498 cycles, about 59.79 frames of 70224 cycles, so 59 whole frames are
        // presented.
        Assert.Equal(59, Frames);
        Assert.Equal(59, Console.VideoProcessor.FPS);
        const uint White = 0xFFFFFF, Light = 0xAAAAAA, Dark = 0x666666, Black = 0x000000;
        // Map row 2 column 1 lands on lines 14-21, x 4-11.
        Assert.Equal(new[] { White, Light, Light, White }, new[] { Frame[14 * 160 + 3], Frame[14 * 160 + 4], Frame[21 * 160 + 11], Frame[21 * 160 + 12] });
        Assert.Equal(new[] { White, White }, new[] { Frame[13 * 160 + 4], Frame[22 * 160 + 4] });
        // The first sprite over colours 0 and 1; the second behind colour 1, over colour 0.
        Assert.Equal(new[] { Dark, Dark, Light, Black, Black }, new[] { Frame[0], Frame[4], Frame[8], Frame[12], Frame[6 * 160 + 8] });
        // The window's first row from x 80 on lines 100-107.
        Assert.Equal(new[] { White, Light, Light, White }, new[] { Frame[100 * 160 + 79], Frame[100 * 160 + 80], Frame[107 * 160 + 159], Frame[108 * 160 + 80] });
    }

    [Fact]
    public void ColorGameBoyPaletteAndAttributesReachTheFrame()
    {
        var Console = TestROM.Start(TestROM.Make(new byte[]
        {
            0x3E, 0x80, 0xE0, 0x68, 0x3E, 0x1F, 0xE0, 0x69, 0xAF, 0xE0, 0x69, // palette 0, colour 0: red
            0x3E, 0x88, 0xE0, 0x68, 0xAF, 0xE0, 0x69, 0x3E, 0x7C, 0xE0, 0x69, // palette 1, colour 0: blue
            0x3E, 0x01, 0xE0, 0x4F, 0xEA, 0x00, 0x98, // VBK 1: map 0's first tile takes palette 1
            0x18, 0xFE
        }, 0x00, 0x8000, 0x80));
        int Frames;
        var Frame = LastFrame(Console, 2 * TestROM.Frame, out Frames);
        // The first tile uses palette 1, which is blue. Five-bit 31 scales to F8h in the low byte.
        Assert.Equal(0x0000F8u, Frame[0]);
        // The next tile uses palette 0, which is red, so F8h lands in the high byte.
        Assert.Equal(0xF80000u, Frame[8]);
    }

    [Fact]
    public void FrameIsWhiteWhileTheDisplayIsOff()
    {
        // The background palette is still all black: XOR A; LD (FF40h),A
        var Console = TestROM.Start(TestROM.Make(new byte[] { 0xAF, 0xE0, 0x40, 0x18, 0xFE }));
        int Frames;
        var Frame = LastFrame(Console, 2 * TestROM.Frame, out Frames);
        Assert.All(Frame, Color => Assert.Equal(0xFFFFFFu, Color));
    }

    [Fact]
    public void LCDKeepsLineModeAndInterruptTime()
    {
        var Console = TestROM.Start(TestROM.Make(new byte[] { 0x18, 0xFE }));
        var Memory = Console.Memory;
        Memory.WriteU8(0xFF45, 20);
        Memory.WriteU8(0xFFFF, 0x02);
        Memory.WriteU8(0xFF41, 0x40);
        Memory.WriteU8(0xFF0F, 0x00);
        TestROM.Run(Console, (204 + 10 * 456 + 1) * TestROM.Cycle);
        Assert.Equal(new byte[] { 11, 2 }, new[] { Memory.ReadU8(0xFF44), (byte)(Memory.ReadU8(0xFF41) & 3) });
        TestROM.Run(Console, 80 * TestROM.Cycle);
        Assert.Equal(3, Memory.ReadU8(0xFF41) & 3);
        TestROM.Run(Console, 172 * TestROM.Cycle);
        Assert.Equal(0, Memory.ReadU8(0xFF41) & 3);
        TestROM.Run(Console, 8 * 456 * TestROM.Cycle);
        // With STAT 40h and LYC 20, IF bit 1 stays clear until LY reaches 20.
        Assert.Equal(new byte[] { 19, 0 }, new[] { Memory.ReadU8(0xFF44), (byte)(Memory.ReadU8(0xFF0F) & 3) });
        TestROM.Run(Console, 456 * TestROM.Cycle);
        Assert.Equal(new byte[] { 20, 2 }, new[] { Memory.ReadU8(0xFF44), (byte)(Memory.ReadU8(0xFF0F) & 3) });
        TestROM.Run(Console, 124 * 456 * TestROM.Cycle);
        Assert.Equal(new byte[] { 144, 1, 3 }, new[] { Memory.ReadU8(0xFF44), (byte)(Memory.ReadU8(0xFF41) & 3), (byte)(Memory.ReadU8(0xFF0F) & 3) });
    }
}
