/*
 * Shows the frozen screenshot across the whole screen, lets the user pick a rectangle of it, and
 * hands that rectangle to Program.ScreenshotSave on Enter. The shared clip field holds the
 * selection in screen pixels. Mouse handlers set its corner and size, and key handlers move or
 * resize it. Each change goes through correctClip or correctClipSize to stay inside screenClip,
 * then Invalidate repaints. During a drag clip may hold a negative width or height, and invertClip
 * turns it back into a positive rectangle on mouse release.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace DevrantScreenshot
{
	public class MainForm : Form
	{
        /// <summary>
        /// Half-transparent black that dims everything outside the selection while one is active.
        /// </summary>
        SolidBrush transparent = new SolidBrush(Color.FromArgb(128, 0, 0, 0));
        /// <summary>
        /// Half-transparent white laid over the whole screen when no selection is active.
        /// </summary>
        SolidBrush shotBrush = new SolidBrush(Color.FromArgb(128, 255, 255, 255));
        SizeF fontSize;
        Font font = new Font("Arial", 32, FontStyle.Regular, GraphicsUnit.Pixel);
        Font clipFont = new Font("Arial", 24, FontStyle.Regular, GraphicsUnit.Pixel);

        const string title = "press enter to save";

        /// <summary>
        /// clip is the current selection; screenClip is the full bitmap bounds, also used as the
        /// value clip falls back to when a selection is discarded.
        /// </summary>
        Rectangle clip, screenClip;

        /// <summary>
        /// Pixels moved or resized per arrow key press: 5 while Shift is held, and back to 1 on any
        /// key release.
        /// </summary>
        int speed = 1;

        /// <summary>
        /// startClipping is set while a drag defines the size, moveClipping records that the mouse
        /// moved during it, and clipping marks that a selection exists; shift and ctrl mirror the
        /// modifier keys of the last key event.
        /// </summary>
        bool startClipping, moveClipping, clipping, shift, ctrl;

        // Startup
        public MainForm() {
            InitializeComponent();

            // Program.Main fills Program.screenClip before the form is created, so the selection
            // starts as the whole screen.
            screenClip = Program.screenClip;
            clip = screenClip;
        }
        void MainFormLoad(object sender, EventArgs e) {
            // Bring the borderless topmost window forward so it receives the key presses.
            Activate();
            BringToFront();
        }

        // Paint
        void MainFormPaint(object sender, PaintEventArgs e) {
            fontSize = e.Graphics.MeasureString(title, font);

            // Width and height are shown as absolute values because they can be negative in the
            // middle of a drag.
            var clipText = clip.X.ToString() + ", " + clip.Y.ToString() + ": " + Math.Abs(clip.Width).ToString() + ", " + Math.Abs(clip.Height).ToString();
            var clipSize = e.Graphics.MeasureString(clipText, clipFont);

            var clipPos = new Point();
            // Centre the label just above the selection when there is room; otherwise centre it on
            // the screen 70 pixels from the top, e.g. a selection at Y 20 with a 28-pixel label.
            if(clip.Y > (int)clipSize.Height)
                clipPos = new Point(clip.X + clip.Width/2 - (int)clipSize.Width/2, clip.Y - (int)clipSize.Height);
            else
                clipPos = new Point(screenClip.Width/2 - (int)clipSize.Width/2, 70);

            e.Graphics.DrawImage(Program.shot, 0, 0);

            // While selecting, dim all but the selection and draw the label in white over the
            // dimmed part; ResetClip restores full drawing afterwards.
            if (startClipping || clipping) { 
                e.Graphics.ExcludeClip(clip);
                e.Graphics.FillRectangle(transparent, new Rectangle(0, 0, Program.shot.Width, Program.shot.Height));
                e.Graphics.DrawString(clipText, clipFont, Brushes.White, clipPos);
                e.Graphics.ResetClip();
            }
            else
                e.Graphics.FillRectangle(shotBrush, screenClip);


            // Draw the label again in black, limited to the selection, so the part overlapping the
            // bright selection stays readable.
            e.Graphics.SetClip(clip);
            e.Graphics.DrawString(clipText, clipFont, Brushes.Black, clipPos);
            e.Graphics.ResetClip();
            
        }

        // Events
        void MainFormKeyUp(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Escape)
                this.Close();

            // Enter saves the current selection, then closes.
            if (e.KeyCode == Keys.Return) {
                Program.ScreenshotSave(clip);
                this.Close();
            }

            // Any key release drops the modifier state and returns the step to 1 pixel.
            shift = false;
            ctrl = false;
            speed = 1;
        }
        void MainFormKeyDown(object sender, KeyEventArgs e) {
            // Assignment, not comparison: it stores e.Shift and raises the step to 5 when Shift is
            // down.
            if (shift = e.Shift) speed = 5;
            ctrl = e.Control;

            // Arrow keys are ignored during a mouse drag; with Ctrl they resize from the fixed
            // top-left corner instead of moving, down to one pixel.
            if (startClipping == false) {
                if (ctrl == false) switch (e.KeyCode) {
                    case Keys.Left:
                        // Move by speed pixels; correctClip then pushes the rectangle back inside
                        // the screen without resizing it.
                        clip.X -= speed;
                        correctClip();
                        this.Invalidate();
                        break;
                    case Keys.Right:
                        clip.X += speed;
                        correctClip();
                        this.Invalidate();
                        break;
                    case Keys.Up:
                        clip.Y -= speed;
                        correctClip();
                        this.Invalidate();
                        break;
                    case Keys.Down:
                        clip.Y += speed;
                        correctClip();
                        this.Invalidate();
                        break;
                }
                else switch (e.KeyCode) {
                    case Keys.Left:
                        // Shrinking stops at 1 pixel so the rectangle never becomes empty or
                        // negative.
                        clip.Width = Math.Max(1, clip.Width - speed);
                        correctClipSize();
                        this.Invalidate();
                        break;
                    case Keys.Right:
                        clip.Width += speed;
                        correctClipSize();
                        this.Invalidate();
                        break;
                    case Keys.Up:
                        clip.Height = Math.Max(1, clip.Height - speed);
                        correctClipSize();
                        this.Invalidate();
                        break;
                    case Keys.Down:
                        clip.Height += speed;
                        correctClipSize();
                        this.Invalidate();
                        break;
                }
            }
        }
        void MainFormMouseDown(object sender, MouseEventArgs e) {
            // Left press anchors a new selection at the cursor; its size comes from the following
            // mouse moves.
            if (e.Button == MouseButtons.Left) {
                startClipping = true;
                clipping = true;
                clip.X = e.X;
                clip.Y = e.Y;
            }
            if (e.Button == MouseButtons.Right) {
                // Right press without Ctrl moves the selection's top-left corner to the cursor and
                // keeps its size; with Ctrl it keeps the corner and lets the drag resize.
                if (ctrl == false) {
                    clip.X = e.X;
                    clip.Y = e.Y;
                    correctClip();
                } else { 
                    startClipping = true;
                    clipping = true;
                }
                Invalidate();
            }
        }
        void MainFormMouseUp(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                // A left click without movement discards the selection and falls back to the whole
                // screen.
                if (moveClipping == false) { 
                    clip = screenClip;
                    clipping = false;
                }
                // A drag that ends with no width or no height also clears the selection.
                if (clip.Width == 0 || clip.Height == 0) {
                    clip = screenClip;
                    clipping = false;
                }
                startClipping = false;
                moveClipping = false;
                // Turn a leftward or upward drag into a positive rectangle before it is painted or
                // saved.
                invertClip();
                this.Invalidate();
            }
            if (e.Button == MouseButtons.Right) {
                // Unlike the left button, a right release keeps the selection even when the mouse
                // did not move.
                if (clip.Width == 0 || clip.Height == 0) {
                    clip = screenClip;
                    clipping = false;
                }
                startClipping = false;
                moveClipping = false;
                invertClip();
                this.Invalidate();
            }

        }
        void MainFormMouseMove(object sender, MouseEventArgs e) {
            if (startClipping) {
                // Width and height are cursor offsets from the anchor and go negative when
                // dragging left or up.
                clip.Width = e.X - clip.X;
                // Shift forces a square: height takes the width's magnitude with the sign of the
                // vertical drag, e.g. anchor (100,100) and cursor (150,80) give width 50, height
                // -50.
                clip.Height = shift ? Math.Sign(e.Y - clip.Y)*Math.Abs(clip.Width) : e.Y - clip.Y;
                moveClipping = true;
                correctClipSize();

                this.Invalidate();
            }
        }

        // Other functions
        void invertClip() {
            // Move the anchor to the far edge: X 100 with width -30 becomes X 70 with width 30.
            if (clip.Width < 0) { 
                clip.Width = Math.Abs(clip.Width);
                clip.X = clip.Left - clip.Width;
            }
            if (clip.Height < 0) {
                clip.Height = Math.Abs(clip.Height);
                clip.Y = clip.Top - clip.Height;
            }

        }

        void correctClip() {
            // Clamp the position only; e.g. screen width 1920, width 200 and X 1750 give 1950 >
            // 1919, so X becomes 1720.
            if (clip.X < 0) clip.X = 0;
            if (clip.Y < 0) clip.Y = 0;
            if (clip.X + clip.Width > screenClip.Width - 1)
                clip.X = screenClip.Width - clip.Width;
            if (clip.Y + clip.Height > screenClip.Height - 1)
                clip.Y = screenClip.Height - clip.Height;
        }
        
        void correctClipSize() {
            // A negative extent may reach no further than the left or top edge: X 40 with width
            // -60 becomes width -40.
            if (clip.Width < 0 && clip.X - Math.Abs(clip.Width) < 0)
                clip.Width = -clip.X;
            if (clip.Height < 0 && clip.Y - Math.Abs(clip.Height) < 0)
                clip.Height = -clip.Y;
            // A positive extent is cut at the right or bottom edge of the screen.
            if (clip.X + clip.Width > screenClip.Width)
                clip.Width = screenClip.Width - clip.X;
            if (clip.Y + clip.Height > screenClip.Height)
                clip.Height = screenClip.Height - clip.Y;
        }

        // Generated Code
        protected override void Dispose(bool disposing)
        {
            // The designer container is released only on explicit disposal, before Form releases
            // its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Generated Code
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Maximized, borderless, topmost and double-buffered, so the screenshot covers the screen
        /// and repaints without flicker during drags.
        /// </summary>
        void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(310, 304);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "MainForm";
            this.TopMost = true;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new EventHandler(MainFormLoad);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.MainFormPaint);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainFormKeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MainFormKeyUp);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MainFormMouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MainFormMouseUp);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MainFormMouseMove);
            this.ResumeLayout(false);

        }
        
        #endregion
    }
	
}
