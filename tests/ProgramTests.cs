/*
 * Starts the program on a ROM that sets the background palette and then loops forever, shows its
 * window, and redraws the window into a bitmap until the centre pixel turns light grey or ten
 * seconds pass.
 */
using System.Drawing;
using System.Windows.Forms;
using GameKnight.GameBoy;
using Xunit;

public class ProgramTests
{
    [Fact]
    public void StartLoadsAROMAndAFrameReachesTheWindow()
    {
        // BGP = 01h: the whole background light grey
        var Image = TestROM.Make(new byte[] { 0x3E, 0x01, 0xE0, 0x47, 0x18, 0xFE });
        using (var Program = new GameKnight.Program(new Cartridge(Image)))
        using (var Bitmap = new Bitmap(480, 432))
        {
            Program.Show();
            var Grey = Color.FromArgb(0xAA, 0xAA, 0xAA).ToArgb();
            var Center = Color.White;
            for (var Stopwatch = System.Diagnostics.Stopwatch.StartNew(); (Center.ToArgb() != Grey) && (Stopwatch.ElapsedMilliseconds < 10000);)
            {
                Application.DoEvents();
                Program.DrawToBitmap(Bitmap, new Rectangle(0, 0, 480, 432));
                // The bitmap is 480 by 432, three times the 160 by 144 screen, so 240, 216 is its
                // centre.
                Center = Bitmap.GetPixel(240, 216);
            }
            Assert.Equal(Grey, Center.ToArgb());
        }
    }
}
