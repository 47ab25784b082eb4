using System.Collections.Generic;
using System.Drawing;

namespace GameKnight.GameBoy
{
    public class VideoProcessor : IVideoProcessor
    {
        public int FPS
        {
            get { return FPSProperty; }
            private set { FPSProperty = value; }
        }

        public event PresentEventHandler Present = null;

        public Size ScreenSize
        {
            get { return ScreenSizeProperty; }
        }

        // The cycles each mode lasts, by mode flag: H-Blank, one line of V-Blank, OAM search, transfer.
        private static readonly int[] CycleArray = new int[] { 204, 456, 80, 172 };
        private static readonly Size ScreenSizeProperty = new Size(160, 144);

        /// <summary>
        /// The same array goes to every Present call, so handlers must copy it before the next line
        /// is drawn.
        /// </summary>
        private readonly uint[] ColorArray = new uint[160 * 144];
        /// <summary>
        /// Leftover cycles carry over between Run calls.
        /// </summary>
        private double Cycles = 0;
        private int FPSProperty = 0;
        private int Frames = 0;
        private double FrameTime = 0;
        private readonly Register.HDMA HDMA = null;
        private readonly Register.LCD LCD = null;
        /// <summary>
        /// A zero top byte marks background colour 0, which sprites of priority 1 may still cover;
        /// SpriteLineArray uses FF000000h for no sprite pixel.
        /// </summary>
        private readonly uint[] LineArray = new uint[160];
        private readonly Register.SCR SCR = null;
        private readonly uint[] SpriteLineArray = new uint[160];
        private readonly IVideoMemory VideoMemory = null;
        private readonly Register.WIN WIN = null;
        /// <summary>
        /// The window's own line counter: it advances only on lines where the window is drawn and
        /// resets when a frame starts.
        /// </summary>
        private int WindowLine = 0;

        public VideoProcessor(IConsole Console)
        {
            VideoMemory = Console.VideoMemory;
            HDMA = Console.GetRegister<Register.HDMA>();
            LCD = Console.GetRegister<Register.LCD>();
            SCR = Console.GetRegister<Register.SCR>();
            WIN = Console.GetRegister<Register.WIN>();
        }

        private void DrawLine(int Line)
        {
            for (int X = 0; X < LineArray.Length; X++)
            {
                LineArray[X] = 0x00FFFFFF;
                SpriteLineArray[X] = 0xFF000000;
            }
            if (LCD.DisplayEnabled)
            {
                if (LCD.BackgroundEnabled)
                {
                    // Y wraps at 256; with SCR.X 13, drawing starts at tile column 1, shifted 5
                    // pixels to the left.
                    DrawMap(VideoMemory.GetMaps()[LCD.Map], (Line + SCR.Y) & 0xFF, -(SCR.X & 7), SCR.X >> 3);
                }
                // The window starts at pixel WIN.X and tile column 0.
                if (LCD.WindowEnabled && (WIN.Y <= Line) && (WIN.X < 160))
                {
                    DrawMap(VideoMemory.GetMaps()[LCD.Window], WindowLine++, WIN.X, 0);
                }
                if (LCD.SpritesEnabled)
                {
                    DrawSprites(Line);
                }
            }
            // A sprite pixel of priority 1 stays behind background colours 1-3.
            for (int X = 0; X < LineArray.Length; X++)
            {
                if ((SpriteLineArray[X] != 0xFF000000) && (((SpriteLineArray[X] >> 24) == 0) || ((LineArray[X] >> 24) == 0)))
                {
                    LineArray[X] = SpriteLineArray[X];
                }
                // The top byte only carries priority, so it is stripped from the output.
                ColorArray[(Line * 160) + X] = LineArray[X] & 0x00FFFFFF;
            }
        }

        private void DrawMap(IMap Map, int Y, int X, int Column)
        {
            // A partly scrolled line spans up to 21 tiles; the column wraps at 32, and the row
            // adds 32 for every eight pixel lines.
            for (int Index = 0; Index < 21; Index++)
            {
                Map.DrawTile(((Y >> 3) << 5) | ((Column + Index) & 31), X + (Index << 3), Y & 7, VideoMemory.GetPatternTables(), LineArray);
            }
        }

        private void DrawSprites(int Line)
        {
            var SpriteList = new List<ISprite>();
            foreach (var Sprite in VideoMemory.GetSprites())
            {
                // Only the first ten matching sprites in GetSprites order are kept.
                if ((Sprite.Y <= Line) && (Line < Sprite.Y + Sprite.Height) && (SpriteList.Count < 10))
                {
                    SpriteList.Add(Sprite);
                }
            }
            // The lower X, then the lower address, is in front: draw it last.
            SpriteList.Sort((First, Second) => (First.X != Second.X) ? Second.X - First.X : Second.Address - First.Address);
            foreach (var Sprite in SpriteList)
            {
                Sprite.Draw(Line, SpriteLineArray);
            }
        }

        public void Run(double TimePassed)
        {
            Cycles += 4194304.0 * TimePassed;
            // One large TimePassed can run several mode changes, each subtracting the length of
            // the mode it leaves.
            while (Cycles >= CycleArray[LCD.ModeFlag])
            {
                Cycles -= CycleArray[LCD.ModeFlag];
                switch (LCD.ModeFlag)
                {
                    case 2:
                        LCD.ModeFlag = 3;
                        // The line is drawn as transfer begins, before ScanLine moves on.
                        DrawLine(LCD.ScanLine);
                        break;
                    case 3:
                        LCD.ModeFlag = 0;
                        // An enabled HDMA transfers once per H-Blank.
                        if ((HDMA != null) && HDMA.Enabled)
                        {
                            HDMA.Transfer();
                        }
                        break;
                    case 0:
                        LCD.ScanLine++;
                        if (LCD.ScanLine < 144)
                        {
                            LCD.ModeFlag = 2;
                            break;
                        }
                        LCD.ModeFlag = 1;
                        Frames++;
                        if (Present != null)
                        {
                            Present(this, new PresentEventArgs(ColorArray));
                        }
                        break;
                    case 1:
                        LCD.ScanLine++;
                        // V-Blank lasts until incrementing ScanLine yields 0, which also restarts
                        // the window counter.
                        if (LCD.ScanLine == 0)
                        {
                            WindowLine = 0;
                            LCD.ModeFlag = 2;
                        }
                        break;
                }
            }

            FrameTime += TimePassed;
            // FPS is the frame count of the last full second, and the excess time is kept.
            if (FrameTime >= 1)
            {
                FPS = Frames;
                Frames = 0;
                FrameTime -= 1;
            }
        }
    }
}
