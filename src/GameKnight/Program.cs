/*
 * Runs the emulator in a window. Main refuses a missing file or one that CheckROM rejects, then
 * starts the form with a Cartridge built from the whole file. A 10 ms UI timer takes the time
 * elapsed on the console Timer, caps it and feeds it to Console.Update in steps of at most one
 * line. Each Present copies the frame into a bitmap that OnPaint scales threefold, and key presses
 * are matched by name to the controls of the first controller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GameKnight.GameBoy;

namespace GameKnight
{
    public sealed class Program : Form
    {
        /// <summary>
        /// Values must equal a control's Name; keys without an entry are ignored.
        /// </summary>
        private static readonly Dictionary<Keys, string> KeyDictionary = new Dictionary<Keys, string>
        {
            { Keys.NumPad6, "Button A" }, { Keys.NumPad4, "Button B" }, { Keys.Space, "Select" }, { Keys.Enter, "Start" },
            { Keys.D, "Right" }, { Keys.A, "Left" }, { Keys.W, "Up" }, { Keys.S, "Down" }
        };
        // One scan line of the Game Boy, so that the processor sees every LY value, and the most time one tick may catch up.
        private const double LineTime = 456.0 / 4194304.0;
        private const double MaximumTime = 0.1;

        private readonly Bitmap Bitmap = new Bitmap(160, 144, PixelFormat.Format32bppRgb);
        private readonly GameBoy.Console Console = null;
        /// <summary>
        /// An int array so that Marshal.Copy can write it into the bitmap.
        /// </summary>
        private readonly int[] PixelArray = new int[160 * 144];
        private readonly Timer Timer = new Timer();
        /// <summary>
        /// Qualified because the unqualified Timer here is the console's timer type.
        /// </summary>
        private readonly System.Windows.Forms.Timer UpdateTimer = new System.Windows.Forms.Timer();

        public Program(Cartridge Cartridge)
        {
            Console = new GameBoy.Console(Cartridge, Timer);
            Console.VideoProcessor.Present += PresentEvent;
            ClientSize = new Size(160 * 3, 144 * 3);
            DoubleBuffered = true;
            Text = "GameKnight";
            UpdateTimer.Interval = 10;
            UpdateTimer.Tick += UpdateTimerTickEvent;
            UpdateTimer.Start();
        }

        [STAThread]
        public static void Main(string[] ArgumentArray)
        {
            if ((ArgumentArray.Length == 0) || !File.Exists(ArgumentArray[0]))
            {
                MessageBox.Show("Usage: GameKnight.exe game.gb", "GameKnight");
                return;
            }
            using (var BinaryReader = new BinaryReader(File.OpenRead(ArgumentArray[0])))
            {
                // The reader is closed before the file is read again in full.
                if (!GameBoy.Console.CheckROM(BinaryReader))
                {
                    MessageBox.Show(ArgumentArray[0] + " is not a Game Boy ROM.", "GameKnight");
                    return;
                }
            }
            Application.Run(new Program(new Cartridge(File.ReadAllBytes(ArgumentArray[0]))));
        }

        private void SetStatus(Keys Key, bool Pressed)
        {
            string Name;
            if (KeyDictionary.TryGetValue(Key, out Name))
            {
                var Controller = Console.ControllerArray[0];
                foreach (var Control in Controller.ControlArray)
                {
                    // Every control with the matching name is changed.
                    if (Control.Name == Name)
                    {
                        Controller.SetStatus(Control, Pressed);
                    }
                }
            }
        }

        protected override void OnKeyDown(KeyEventArgs Arguments)
        {
            SetStatus(Arguments.KeyCode, true);
        }

        protected override void OnKeyUp(KeyEventArgs Arguments)
        {
            SetStatus(Arguments.KeyCode, false);
        }

        protected override void OnPaint(PaintEventArgs Arguments)
        {
            Arguments.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            // Half offset with nearest-neighbour keeps each pixel a sharp 3x3 block without
            // shifting the edges by half a pixel.
            Arguments.Graphics.PixelOffsetMode = PixelOffsetMode.Half;
            Arguments.Graphics.DrawImage(Bitmap, ClientRectangle);
        }

        private void PresentEvent(object Sender, PresentEventArgs Arguments)
        {
            // BlockCopy counts bytes, 160 x 144 x 4 = 92160, and reinterprets the uint colours as
            // int.
            Buffer.BlockCopy(Arguments.ColorArray, 0, PixelArray, 0, PixelArray.Length * 4);
            var BitmapData = Bitmap.LockBits(new Rectangle(0, 0, 160, 144), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            Marshal.Copy(PixelArray, 0, BitmapData.Scan0, PixelArray.Length);
            Bitmap.UnlockBits(BitmapData);
            Invalidate();
        }

        private void UpdateTimerTickEvent(object Sender, EventArgs Arguments)
        {
            // A 0.5 s gap is capped to 0.1 s, about 919.8 lines of 456 cycles, so Update runs 920
            // times with the last call taking the fraction; a time of zero or less runs nothing.
            for (var TimePassed = Math.Min(Timer.Update(), MaximumTime); TimePassed > 0; TimePassed -= LineTime)
            {
                Console.Update(Math.Min(TimePassed, LineTime));
            }
            Text = "GameKnight - " + Console.VideoProcessor.FPS + " FPS";
        }
    }
}
