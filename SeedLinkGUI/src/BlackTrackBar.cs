/*
 * Draws a TrackBar as a flat black track with a round black thumb, and turns left-button presses
 * and drags into values. OnPaint and UpdateValueFromMouse use the same geometry: the thumb
 * diameter is capped at 16 px, and the thumb's travel is inset by its radius on each side. That
 * shared geometry is what keeps the drawn thumb under the cursor, so changing it in one method
 * needs the same change in the other. Each value change calls Invalidate so the custom painting
 * reruns.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SeedLinkGUI
{
    public class BlackTrackBar : TrackBar
    {
        public BlackTrackBar()
        {
            // UserPaint sends drawing to OnPaint instead of the native control, and double
            // buffering together with AllPaintingInWmPaint keeps repaints from flickering.
            SetStyle(
                ControlStyles.UserPaint |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            // Clear background (transparent or color)
            if (BackColor != Color.Transparent)
            {
                g.Clear(BackColor);
            }
            else if (Parent != null)
            {
                // Use parent background for transparency
                g.Clear(Parent.BackColor);
            }

            int width = this.Width;
            int height = this.Height;

            // Make thumb slightly taller than track
            int thumbDiameter = Math.Min(height, 16);
            // For example, a height of 30 gives a diameter of 16 and a radius of 8.
            int thumbRadius = thumbDiameter / 2;

            // Track rectangle (centered vertically, thin)
            int trackThickness = 4;
            Rectangle trackRect = new Rectangle(
                thumbRadius,
                (height - trackThickness) / 2,
                width - 2 * thumbRadius,
                trackThickness);

            // Fill the track with black (flat)
            using (SolidBrush blackBrush = new SolidBrush(Color.Black))
            {
                g.FillRectangle(blackBrush, trackRect);
            }

            // Calculate thumb position
            double percent = (double)(Value - Minimum) / (Maximum - Minimum);
            // With width 200, radius 8, a range of 0..100 and Value 50, percent is 0.5 and thumbX
            // = 8 + round(0.5 * 184) = 100.
            int thumbX = thumbRadius + (int)Math.Round(percent * (width - 2 * thumbRadius));

            // Position thumb centered on the track
            Rectangle thumbRect = new Rectangle(
                thumbX - thumbRadius,
                (height - thumbDiameter) / 2,  // <-- center thumb vertically relative to track
                thumbDiameter,
                thumbDiameter);

            using (SolidBrush blackBrush = new SolidBrush(Color.Black))
            {
                g.FillEllipse(blackBrush, thumbRect);
            }
        }

        protected override void OnValueChanged(EventArgs e)
        {
            base.OnValueChanged(e);
            // Native drawing is off, so a repaint has to be requested here.
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
                UpdateValueFromMouse(e.X);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Move events with no left button held leave the value alone.
            if (e.Button == MouseButtons.Left)
                UpdateValueFromMouse(e.X);
        }

        private void UpdateValueFromMouse(int x)
        {
            int width = this.Width;
            int thumbDiameter = Math.Min(this.Height, 16);
            int thumbRadius = thumbDiameter / 2;

            int minX = thumbRadius;
            int maxX = width - thumbRadius;

            // Clamps x into [radius, width - radius], so clicks in either margin pin the value to
            // an end; x = 100 at width 200 gives (100 - 8) / 184 = 0.5.
            double percent = (double)(Math.Max(minX, Math.Min(x, maxX)) - minX) / (width - 2 * thumbRadius);
            // Rounds to the nearest integer step, so 0.5 of 0..100 becomes 50.
            int newValue = Minimum + (int)Math.Round(percent * (Maximum - Minimum));
            if (newValue != Value)
                Value = newValue;
        }
    }
}
