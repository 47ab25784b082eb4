using System;
using GameKnight;
using GameKnight.GameBoy;
using Xunit;

public class SmokeTests
{
    [Fact]
    public void Runs()
    {
        var Data = new byte[0x8000];
        Data[0x100] = 0x00; Data[0x101] = 0xC3; Data[0x102] = 0x50; Data[0x103] = 0x01;
        Data[0x104] = 0xCE; Data[0x105] = 0xED; Data[0x106] = 0x66; Data[0x107] = 0x66;
        // LD A,42; LD (C000),A; JR -2
        var Code = new byte[] { 0x3E, 0x42, 0xEA, 0x00, 0xC0, 0x18, 0xFE };
        Array.Copy(Code, 0, Data, 0x150, Code.Length);
        var Timer = new GameKnight.Timer();
        var Console = new GameKnight.GameBoy.Console(new Cartridge(Data), Timer);
        int Frames = 0;
        Console.VideoProcessor.Present += (s, e) => Frames++;
        Console.Update(0.1);
        Assert.Equal(0x42, Console.Memory.ReadU8(0xC000));
        Assert.True(Frames >= 5);
        System.Threading.Thread.Sleep(10);
        Timer.Update();
        Assert.True(Timer.TimePassed > 0.005);
    }
}
