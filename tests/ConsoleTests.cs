using System.IO;
using System.Linq;
using System.Threading;
using GameKnight;
using GameKnight.GameBoy;
using Xunit;

public class ConsoleTests
{
    // An interrupt handler that counts in high RAM: LD HL,Counter; INC (HL); RETI.
    private static byte[] Counter(byte[] Image, int Vector, int Counter)
    {
        // Counter is the low byte of a high RAM address, because FFh is always the high byte.
        TestROM.Place(Image, Vector, 0x21, (byte)Counter, 0xFF, 0x34, 0xD9);
        return Image;
    }

    [Fact]
    public void VideoBlankInterruptWakesHaltAfterEIAndNotAfterDI()
    {
        // XOR A; LD (FF0Fh),A; LD A,1; LD (FFFFh),A; EI; then HALT; JR -3, or DI; JR -2
        var Enabled = TestROM.Start(Counter(TestROM.Make(new byte[] { 0xAF, 0xE0, 0x0F, 0x3E, 0x01, 0xE0, 0xFF, 0xFB, 0x76, 0x18, 0xFD }), 0x40, 0x85));
        // DI directly after EI means no interrupt is taken, so the count stays 0.
        var Disabled = TestROM.Start(Counter(TestROM.Make(new byte[] { 0xAF, 0xE0, 0x0F, 0x3E, 0x01, 0xE0, 0xFF, 0xFB, 0xF3, 0x18, 0xFE }), 0x40, 0x85));
        TestROM.Run(Enabled, 3 * TestROM.Frame);
        TestROM.Run(Disabled, 3 * TestROM.Frame);
        Assert.Equal(3, Enabled.Memory.ReadU8(0xFF85));
        Assert.Equal(0, Disabled.Memory.ReadU8(0xFF85));
    }

    [Fact]
    public void ProcessorRunsBothOpcodeTables()
    {
        var Image = TestROM.Make(new byte[]
        {
            0x3E, 0x3C, 0xCB, 0x37, 0xE0, 0x80, // SWAP A
            0x06, 0x81, 0xCB, 0x00, 0x78, 0xE0, 0x81, // RLC B
            0x3E, 0x00, 0xCE, 0x00, 0xE0, 0x82, // ADC A,0 with the carry of RLC
            0x3E, 0x0F, 0xCB, 0xFF, 0xCB, 0x87, 0xE0, 0x83, // SET 7,A; RES 0,A
            0x3E, 0x45, 0xC6, 0x38, 0x27, 0xE0, 0x84, // ADD A,38h; DAA
            0x01, 0x34, 0x12, 0xC5, 0xD1, 0x7A, 0xE0, 0x85, // PUSH BC; POP DE; LD A,D
            0x3E, 0x10, 0xD6, 0x20, 0x30, 0x02, 0x3E, 0x77, 0xE0, 0x86, // SUB 20h; JR NC skips LD A,77h unless it borrowed
            0xCD, 0x00, 0x02, 0xE0, 0x87, // CALL 0200h
            0x31, 0xFF, 0xC0, 0xE8, 0x01, 0xF5, 0xC1, 0x79, 0xE0, 0x88, // LD SP,C0FFh; ADD SP,1: carries from bits 3 and 7; PUSH AF; POP BC; LD A,C
            0x31, 0x10, 0xC1, 0xF8, 0xFF, 0xF5, 0xC1, 0x79, 0xE0, 0x89, // LD SP,C110h; LD HL,SP-1: carries from bit 7 only
            0x37, 0x3F, 0xF5, 0xC1, 0x79, 0xE0, 0x8A, // SCF; CCF: clears carry and half carry
            0x18, 0xFE
        });
        TestROM.Place(Image, 0x200, 0x3E, 0x99, 0xC9); // LD A,99h; RET
        var Console = TestROM.Start(Image);
        TestROM.Run(Console, TestROM.Frame);
        // The expected values work out as follows. SWAP 3Ch gives C3h. RLC 81h gives 03h and sets
        // carry, so ADC gives 01h. 0Fh with bit 7 set and bit 0 cleared gives 8Eh. 45h + 38h after
        // DAA gives 83h. 10h - 20h borrows, so 77h is loaded. The last three bytes are the flags
        // F: 30h, 10h and 00h.
        Assert.Equal(new byte[] { 0xC3, 0x03, 0x01, 0x8E, 0x83, 0x12, 0x77, 0x99, 0x30, 0x10, 0x00 }, Enumerable.Range(0xFF80, 11).Select(Console.Memory.ReadU8).ToArray());
    }

    [Fact]
    public void TimerRegisterCountsTheConsoleTimer()
    {
        // IE = timer; TAC = on, 262144 Hz; EI; HALT; JR -3
        var Console = TestROM.Start(Counter(TestROM.Make(new byte[] { 0xAF, 0xE0, 0x0F, 0x3E, 0x04, 0xE0, 0xFF, 0x3E, 0x05, 0xE0, 0x07, 0xFB, 0x76, 0x18, 0xFD }), 0x50, 0x86));
        TestROM.Run(Console, TestROM.Frame);
        // The console timer counts only time that Console.Timer has measured. Running a frame
        // without Update raises nothing.
        Assert.Equal(0, Console.Memory.ReadU8(0xFF86));
        Thread.Sleep(20);
        Console.Timer.Update();
        TestROM.Run(Console, TestROM.Frame);
        Assert.Equal(1, Console.Memory.ReadU8(0xFF86));
        Console.Memory.WriteU8(0xFF05, 0x80);
        Assert.Equal(0x80, Console.Memory.ReadU8(0xFF05));
        // Stopped time is not counted when the timer starts again
        Console.Memory.WriteU8(0xFF07, 0x01);
        Thread.Sleep(20);
        Console.Timer.Update();
        Console.Memory.WriteU8(0xFF07, 0x05);
        // TIMA keeps 80h because the 20 ms that passed while TAC was stopped is not counted.
        Assert.Equal(0x80, Console.Memory.ReadU8(0xFF05));
    }

    [Fact]
    public void HDMACopiesAtOnceOrSixteenBytesEachHorizontalBlank()
    {
        var Image = TestROM.Make(new byte[]
        {
            0x3E, 0x10, 0xE0, 0x51, 0xAF, 0xE0, 0x52, 0xE0, 0x53, 0xE0, 0x54, // source 1000h, destination 8000h
            0xE0, 0x55, // general purpose: 16 bytes
            0x3E, 0x01, 0xE0, 0x53, 0xAF, 0xE0, 0x54, // destination 8100h
            0x3E, 0x81, 0xE0, 0x55, // horizontal blank: 2 x 16 bytes
            0x18, 0xFE
        }, 0x00, 0x8000, 0x80);
        TestROM.Place(Image, 0x1000, Enumerable.Range(1, 48).Select(Value => (byte)Value).ToArray());
        var Console = TestROM.Start(Image);
        // Eight scan lines of 456 cycles each leave room for both 16-byte horizontal blank blocks.
        TestROM.Run(Console, 8 * 456 * TestROM.Cycle);
        Assert.Equal(Enumerable.Range(1, 16), Enumerable.Range(0x8000, 16).Select(Address => (int)Console.VideoMemory.ReadU8(Address)));
        Assert.Equal(Enumerable.Range(17, 32), Enumerable.Range(0x8100, 32).Select(Address => (int)Console.VideoMemory.ReadU8(Address)));
        // FF55 reads FFh once the transfer has finished.
        Assert.Equal(0xFF, Console.Memory.ReadU8(0xFF55));
    }

    [Fact]
    public void StopSwitchesSpeedWhenKEY1IsPrepared()
    {
        // LD A,1; LD (FF4Dh),A; STOP; STOP: the switch clears the prepare bit, so the second STOP keeps double speed
        var Console = TestROM.Start(TestROM.Make(new byte[] { 0x3E, 0x01, 0xE0, 0x4D, 0x10, 0x10, 0x18, 0xFE }, 0x00, 0x8000, 0x80));
        Assert.Equal(0x00, Console.Memory.ReadU8(0xFF4D));
        TestROM.Run(Console, 456 * TestROM.Cycle);
        // Bit 7 of KEY1 reads set once double speed is on.
        Assert.Equal(0x80, Console.Memory.ReadU8(0xFF4D));
    }

    [Fact]
    public void ControllerSetsWhatP1ReadsAndRaisesTheJoypadInterrupt()
    {
        // IE = joypad; EI; HALT; JR -3
        var Console = TestROM.Start(Counter(TestROM.Make(new byte[] { 0xAF, 0xE0, 0x0F, 0x3E, 0x10, 0xE0, 0xFF, 0xFB, 0x76, 0x18, 0xFD }), 0x60, 0x87));
        var P1 = Console.ControllerArray[0];
        TestROM.Run(Console, TestROM.Frame);
        P1.SetStatus(P1.ControlArray.Single(Control => Control.Name == "Button A"), true);
        // Pressing a control sets IF bit 4 at once, before any code runs.
        Assert.Equal(0x10, Console.Memory.ReadU8(0xFF0F) & 0x10);
        P1.SetStatus(P1.ControlArray.Single(Control => Control.Name == "Down"), true);
        TestROM.Run(Console, TestROM.Frame);
        Assert.Equal(1, Console.Memory.ReadU8(0xFF87));
        Console.Memory.WriteU8(0xFF00, 0x10);
        // A line reads 0 while its control is pressed. 10h selects the buttons, and A clears bit 0
        // to give 1Eh. 20h selects the directions, and Down clears bit 3 to give 27h.
        Assert.Equal(0x1E, Console.Memory.ReadU8(0xFF00));
        Console.Memory.WriteU8(0xFF00, 0x20);
        Assert.Equal(0x27, Console.Memory.ReadU8(0xFF00));
        P1.SetStatus(P1.ControlArray.Single(Control => Control.Name == "Down"), false);
        Assert.Equal(0x2F, Console.Memory.ReadU8(0xFF00));
    }

    [Fact]
    public void LoadingTheSerializationArrayRestoresWhatWasSaved()
    {
        // IE = all (writing IE clears the other bits of IF); RAM on; then count in C000h and A000h, and copy the count to B
        var Console = TestROM.Start(TestROM.Make(new byte[] { 0x3E, 0x1F, 0xE0, 0xFF, 0x3E, 0x0A, 0xEA, 0x00, 0x00, 0x21, 0x00, 0xC0, 0x34, 0x21, 0x00, 0xA0, 0x34, 0xFA, 0x00, 0xC0, 0x47, 0x18, 0xF2 }, 0x03, 0x8000, 0x00, 0x02));
        TestROM.Run(Console, TestROM.Frame);
        var Saved = Save(Console);
        var Count = Console.Memory.ReadU8(0xC000);
        TestROM.Run(Console, TestROM.Frame);
        Assert.NotEqual(Count, Console.Memory.ReadU8(0xC000));
        var BinaryReader = new BinaryReader(new MemoryStream(Saved));
        // Loading walks SerializationArray in the same order that Save wrote it.
        Assert.All(Console.SerializationArray, Serializable => Assert.True(Serializable.Load(BinaryReader)));
        Assert.Equal(Count, Console.Memory.ReadU8(0xC000));
        // After loading, a second save must produce identical bytes.
        Assert.Equal(Saved, Save(Console));
        // A Color Game Boy's idle HDMA stays idle when loaded
        var Color = TestROM.Start(TestROM.Make(new byte[] { 0x18, 0xFE }, 0x00, 0x8000, 0x80));
        var ColorReader = new BinaryReader(new MemoryStream(Save(Color)));
        Assert.All(Color.SerializationArray, Serializable => Assert.True(Serializable.Load(ColorReader)));
        Assert.Equal(0xFF, Color.Memory.ReadU8(0xFF55));
    }

    private static byte[] Save(GameKnight.GameBoy.Console Console)
    {
        var Stream = new MemoryStream();
        var BinaryWriter = new BinaryWriter(Stream);
        foreach (var Serializable in Console.SerializationArray)
        {
            Assert.True(Serializable.Save(BinaryWriter));
        }
        return Stream.ToArray();
    }

    private sealed class Disassembler : Processor
    {
        public Disassembler(IConsole Console) : base(Console)
        {
        }

        public string Text(IMemory Memory, int Address)
        {
            var Value = Memory.ReadU8(Address);
            // A CBh prefix selects the second table, indexed by the byte that follows it.
            return ((Value != 0xCB) ? Opcode.Table[Value] : Opcode.TableCB[Memory.ReadU8(Address + 1)]).ToString(this, Address);
        }
    }

    [Fact]
    public void OpcodeToStringDisassemblesAnInstruction()
    {
        var Console = TestROM.Start(TestROM.Make(new byte[] { 0x3E, 0x42, 0xCB, 0x37, 0xE0, 0x80, 0x20, 0xFA }));
        var Disassembler = new Disassembler(Console);
        // The JP 0150h at 101h comes from the header written by TestROM.Make.
        Assert.Equal("JP 0150h", Disassembler.Text(Console.Memory, 0x101));
        Assert.Equal("LD A, 42h", Disassembler.Text(Console.Memory, 0x150));
        Assert.Equal("SWAP A", Disassembler.Text(Console.Memory, 0x152));
        Assert.Equal("LD (FF00h+80h), A", Disassembler.Text(Console.Memory, 0x154));
        Assert.Equal("JR NZ, 0152h", Disassembler.Text(Console.Memory, 0x156));
    }
}
