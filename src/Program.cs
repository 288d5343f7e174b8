/*
 * Captures the primary screen into a bitmap at startup. It then either saves the whole capture
 * when started with --full-screen, or opens MainForm so the user can choose a region. The static
 * shot and screenClip fields are shared with MainForm, so they must be set before the form is
 * constructed. ScreenshotSave crops shot to the chosen rectangle and writes it to a file.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Drawing;

namespace DevrantScreenshot
{
    internal sealed class Program
    {
        /// <summary>
        /// The captured screen, read by MainForm for painting and by ScreenshotSave for cropping.
        /// </summary>
        public static Bitmap shot;
        static Bitmap cropped;

        public static Rectangle screenClip;

        [STAThread]
        static void Main(string[] args)
        {
            Screenshot();

            screenClip = new Rectangle(0, 0, shot.Width, shot.Height);

            // The full-screen switch skips the form entirely and saves the whole capture.
            if (args.Length > 0) { 
                if (args[0] == "--full-screen") {
                    ScreenshotSave(screenClip); 
                    return;
                }
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }

        // Functions
        public static void Screenshot() {
            // Only the primary screen is captured; its bounds' origin is copied to the bitmap's
            // 0,0.
            shot = new Bitmap(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
            using (Graphics graphics = Graphics.FromImage(shot)) {
                graphics.CopyFromScreen(Screen.PrimaryScreen.Bounds.X, Screen.PrimaryScreen.Bounds.Y, 0, 0, shot.Size, CopyPixelOperation.SourceCopy);
            }
        }

        public static void ScreenshotSave(Rectangle clippingRect) {
            // Bitmap needs a positive width and height, so clippingRect must not be empty.
            cropped = new Bitmap(clippingRect.Width, clippingRect.Height);
            
            using (var graphic = Graphics.FromImage(cropped)) {
                graphic.DrawImage(shot, new Rectangle(0, 0, cropped.Width, cropped.Height), clippingRect, GraphicsUnit.Pixel);
                // The relative file name resolves against the current working directory, replacing
                // any earlier file of that name there.
                cropped.Save("shot.png");
            }
        }
		
		/// <summary>
		/// Returns the first installed encoder whose format ID matches, or null when none does.
		/// </summary>
		private static ImageCodecInfo GetEncoder(ImageFormat format) {
			foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
				if (codec.FormatID == format.Guid) return codec;
			return null;
		}
    }
}
