/*
 * Checks that Timer.Update returns seconds since that timer's own last update and zero while
 * paused, and that Pointer<ushort> reaches console memory through its delegates, indexing and
 * stepping by two-byte elements.
 */
using Thread = System.Threading.Thread;
using GameKnight;
using Xunit;

public class TimerAndPointerTests
{
    [Fact]
    public void TimerCountsTimePassedExceptWhilePaused()
    {
        var Timer = new Timer();
        var Other = new Timer();
        Thread.Sleep(20);
        var TimePassed = Timer.Update();
        // The 20 ms sleep is checked loosely, to allow for scheduler delay.
        Assert.InRange(TimePassed, 0.015, 5);
        Assert.Equal(TimePassed, Timer.TimePassed);
        // Each timer counts from its own last update, and pausing one leaves the other running
        Assert.InRange(Other.Update(), 0.015, 5);
        Timer.Pause();
        Thread.Sleep(50);
        Assert.Equal(0, Timer.Update());
        Assert.InRange(Other.Update(), 0.045, 5);
        Timer.Resume();
        // Paused time is not counted, so right after Resume less than 40 ms shows.
        Assert.InRange(Timer.Update(), 0, 0.04);
        Timer.Reset();
        Assert.Equal(0, Timer.TimePassed);
    }

    [Fact]
    public void PointerReadsAndWritesThroughItsDelegatesAndSteps()
    {
        var Memory = TestROM.Start(TestROM.Make(new byte[] { 0x18, 0xFE })).Memory;
        var Pointer = new Pointer<ushort>(Memory.ReadU16, Memory.WriteU16, 0xC000);
        Pointer.Value = 0x1234;
        // Index 1 is two bytes on, at C002h; the assert below shows the bytes stored low byte
        // first.
        Pointer[1] = 0x5678;
        Assert.Equal(new byte[] { 0x34, 0x12, 0x78, 0x56 }, new[] { Memory.ReadU8(0xC000), Memory.ReadU8(0xC001), Memory.ReadU8(0xC002), Memory.ReadU8(0xC003) });
        var Old = Pointer++;
        Assert.Equal(0x1234, Old.Value);
        Assert.Equal(0x5678, Pointer.Value);
        // Adding -1 moves back one element to C000h and leaves Pointer unchanged.
        var Back = Pointer + -1;
        Assert.Equal(0x5678, Pointer.Value);
        Assert.Equal(0x1234, Back.Value);
        Assert.Equal(0x5678, Back[1]);
    }
}
