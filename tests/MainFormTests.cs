/*
 * Drives MainForm through a test subclass that feeds it synthetic mouse, key and paint events,
 * then checks the shot.png it saves against a generated capture. The constructor fills
 * Program.shot with a position-coded 200 by 100 image, sets Program.screenClip, and switches into
 * a fresh temporary directory that Dispose deletes. Save presses Enter and decodes the saved
 * rectangle from the file's first pixel, so each gesture is checked by one rectangle comparison.
 * One test instead runs the built program with --full-screen as its own process and checks the
 * result against a window painted red.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace DevrantScreenshot.Tests
{
    // Program.shot and the working directory are shared by the whole process, so the tests run one at a time.
    public class MainFormTests : IDisposable
    {
        // Each capture pixel encodes its own position (red = x, green = y), so a saved crop tells its rectangle.
        static readonly Rectangle capture = new Rectangle(0, 0, 200, 100);
        /// <summary>
        /// Kept so Dispose can switch back to the runner's starting directory before deleting the
        /// temporary one.
        /// </summary>
        readonly string home = Environment.CurrentDirectory;
        /// <summary>
        /// A random name gives each test an empty folder, and Save's relative path "shot.png"
        /// resolves here.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public MainFormTests() {
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
            Program.shot = new Bitmap(capture.Width, capture.Height);
            for (int x = 0; x < capture.Width; x++)
                for (int y = 0; y < capture.Height; y++)
                    Program.shot.SetPixel(x, y, Color.FromArgb(x, y, 200));
            Program.screenClip = capture;
        }

        public void Dispose() {
            Environment.CurrentDirectory = home;
            // The recursive delete also removes any shot.png; it runs after the directory change
            // so the test is no longer working inside the folder.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Subclassing reaches MainForm's protected On* handlers, so events arrive without showing
        /// a window. Every helper returns this so that gestures chain.
        /// </summary>
        class Overlay : MainForm
        {
            public Overlay Down(MouseButtons button, int x, int y) { OnMouseDown(new MouseEventArgs(button, 1, x, y, 0)); return this; }
            public Overlay MoveTo(MouseButtons button, int x, int y) { OnMouseMove(new MouseEventArgs(button, 0, x, y, 0)); return this; }
            public Overlay Up(MouseButtons button, int x, int y) { OnMouseUp(new MouseEventArgs(button, 1, x, y, 0)); return this; }
            public Overlay Drag(int x1, int y1, int x2, int y2) { return Down(MouseButtons.Left, x1, y1).MoveTo(MouseButtons.Left, x2, y2).Up(MouseButtons.Left, x2, y2); }
            /// <summary>
            /// Sends only KeyDown, so the modifier stays held for the rest of the chain. Both the
            /// key code and the modifier flag are set.
            /// </summary>
            public Overlay Hold(Keys keys) { OnKeyDown(new KeyEventArgs(keys)); return this; }
            public Overlay Press(Keys keys, int times = 1) {
                for (int i = 0; i < times; i++) { OnKeyDown(new KeyEventArgs(keys)); OnKeyUp(new KeyEventArgs(keys)); }
                return this;
            }
            public Bitmap Draw() {
                var canvas = new Bitmap(capture.Width, capture.Height);
                // The clip rectangle is the whole capture, so the full overlay is painted onto the
                // canvas.
                using (var graphics = Graphics.FromImage(canvas)) OnPaint(new PaintEventArgs(graphics, capture));
                return canvas;
            }
        }

        // Presses Enter and reads back the rectangle of the capture that shot.png holds.
        static Rectangle Save(Overlay overlay) {
            overlay.Press(Keys.Return);
            // Disposing the bitmap releases the file, which GDI+ keeps open while the image lives,
            // so a later Save in the same test can write it again.
            using (var saved = new Bitmap("shot.png")) {
                var corner = saved.GetPixel(0, 0);
                // A crop that starts at 10,20 has red 10 and green 20 in its first pixel.
                return new Rectangle(corner.R, corner.G, saved.Width, saved.Height);
            }
        }

        [Fact]
        public void FullScreenSavesWhatIsOnThePrimaryScreen() {
            using (var window = new Form { FormBorderStyle = FormBorderStyle.None, BackColor = Color.Red, StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(0, 0, 100, 100) }) {
                window.Show();
                // About a second of message pumping lets the red window paint before the other
                // process captures the screen.
                for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(50); }
                var start = new ProcessStartInfo(typeof(Program).Assembly.Location, "--full-screen") { UseShellExecute = false, WorkingDirectory = dir };
                using (var process = Process.Start(start)) Assert.True(process.WaitForExit(30000));
            }
            using (var saved = new Bitmap(Path.Combine(dir, "shot.png"))) {
                Assert.Equal(Screen.PrimaryScreen.Bounds.Size, saved.Size);
                // 50,50 lies inside the red 100 by 100 window at the screen's origin.
                Assert.Equal(Color.Red.ToArgb(), saved.GetPixel(50, 50).ToArgb());
            }
        }

        [Fact]
        public void LeftDragSelectsARegion() {
            Assert.Equal(new Rectangle(10, 20, 50, 30), Save(new Overlay().Drag(10, 20, 60, 50)));
            Assert.Equal(new Rectangle(10, 20, 50, 30), Save(new Overlay().Drag(60, 50, 10, 20)));
            // With Shift held, a 50 by 10 drag becomes a 50 by 50 square, taking the larger side.
            Assert.Equal(new Rectangle(10, 20, 50, 50), Save(new Overlay().Hold(Keys.ShiftKey | Keys.Shift).Drag(10, 20, 60, 30)));
            // A click without dragging drops the selection, so Enter saves the whole capture.
            Assert.Equal(capture, Save(new Overlay().Drag(10, 20, 60, 50).Down(MouseButtons.Left, 5, 5).Up(MouseButtons.Left, 5, 5)));
            // Returning to the start point leaves a zero-size selection, which counts as none.
            Assert.Equal(capture, Save(new Overlay().Down(MouseButtons.Left, 10, 20).MoveTo(MouseButtons.Left, 40, 40).MoveTo(MouseButtons.Left, 10, 20).Up(MouseButtons.Left, 10, 20)));
            Assert.Equal(capture, Save(new Overlay().Drag(10, 20, 60, 20)));
        }

        [Fact]
        public void RightButtonMovesOrResizesTheSelection() {
            // The corner goes to the cursor, then back up so the selection stays on screen.
            Assert.Equal(new Rectangle(100, 70, 50, 30), Save(new Overlay().Drag(10, 20, 60, 50).Down(MouseButtons.Right, 100, 90).Up(MouseButtons.Right, 100, 90)));
            // With Control held, the right drag moves the bottom-right corner from 60,50 to 90,60,
            // so the top-left stays put and the size grows to 80 by 40.
            var resized = new Overlay().Drag(10, 20, 60, 50).Hold(Keys.ControlKey | Keys.Control)
                .Down(MouseButtons.Right, 60, 50).MoveTo(MouseButtons.Right, 90, 60).Up(MouseButtons.Right, 90, 60);
            Assert.Equal(new Rectangle(10, 20, 80, 40), Save(resized));
            // Moving the corner up to y 20 leaves zero height, and like a flat left drag this
            // saves the whole capture.
            var flattened = new Overlay().Drag(10, 20, 60, 50).Hold(Keys.ControlKey | Keys.Control)
                .Down(MouseButtons.Right, 60, 50).MoveTo(MouseButtons.Right, 90, 20).Up(MouseButtons.Right, 90, 20);
            Assert.Equal(capture, Save(flattened));
        }

        [Fact]
        public void ArrowKeysMoveOrResizeTheSelection() {
            // Plain arrows move by 1 and Shift arrows by 5, so x goes from 10 to 11 and y from 20
            // to 25.
            Assert.Equal(new Rectangle(11, 25, 50, 30), Save(new Overlay().Drag(10, 20, 60, 50).Press(Keys.Right).Press(Keys.Down | Keys.Shift)));
            // Three Shift-Left steps reach x -5, which is clamped to 0. Twenty Shift-Down steps
            // push y to 120, held back to 70 so the bottom stays at 100.
            Assert.Equal(new Rectangle(0, 70, 50, 30), Save(new Overlay().Drag(10, 20, 60, 50).Press(Keys.Left | Keys.Shift, 3).Press(Keys.Down | Keys.Shift, 20)));
            // Control resizes instead. Width becomes 51, and height 30 plus 100 is cut to 80 at
            // the capture's bottom edge.
            Assert.Equal(new Rectangle(10, 20, 51, 80), Save(new Overlay().Drag(10, 20, 60, 50).Press(Keys.Right | Keys.Control).Press(Keys.Down | Keys.Control | Keys.Shift, 20)));
            // Shrinking stops at 1 by 1 however many steps are pressed.
            Assert.Equal(new Rectangle(10, 20, 1, 1), Save(new Overlay().Drag(10, 20, 60, 50).Press(Keys.Left | Keys.Control, 60).Press(Keys.Up | Keys.Control | Keys.Shift, 10)));
            // Arrow keys pressed during a left drag leave the final selection unchanged.
            var dragging = new Overlay().Down(MouseButtons.Left, 10, 20).MoveTo(MouseButtons.Left, 60, 50).Press(Keys.Right).Press(Keys.Down | Keys.Control);
            Assert.Equal(new Rectangle(10, 20, 50, 30), Save(dragging.Up(MouseButtons.Left, 60, 50)));
        }

        [Fact]
        public void EnterWithoutSelectionSavesAllAndEscapeSavesNothing() {
            // Escape closes without writing any file.
            new Overlay().Press(Keys.Escape);
            Assert.False(File.Exists("shot.png"));
            Assert.Equal(capture, Save(new Overlay()));
        }

        [Fact]
        public void OverlayDimsOutsideTheSelectionAndWashesTheWholeCaptureWithout() {
            using (var drawn = new Overlay().Drag(10, 20, 60, 50).Draw()) {
                // Inside the selection the capture is drawn unchanged.
                Assert.Equal(Program.shot.GetPixel(55, 45), drawn.GetPixel(55, 45));
                var outside = drawn.GetPixel(190, 5);
                // The capture pixel there is 190,5,200, so these ranges mean it is roughly halved
                // toward black.
                Assert.InRange(outside.R, 90, 100);
                Assert.InRange(outside.B, 95, 105);
            }
            using (var drawn = new Overlay().Draw()) {
                var washed = drawn.GetPixel(190, 5);
                // These ranges match about halfway toward white: (190+255)/2 is near 222 and
                // (200+255)/2 is near 227.
                Assert.InRange(washed.R, 218, 227);
                Assert.InRange(washed.B, 223, 232);
            }
        }
    }
}
