/*
 * The timer invalidates the form every 20 ms, and each repaint draws colour bars, a
 * half-transparent grid and a circle with a turning hand. The repaint also counts itself: frames,
 * shownRate and rateStart hold the count between paints, and the figure shown changes once per
 * second.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Common.SDLDrawing
{
    /// <summary>
    /// A debug window that tests the drawing surface: it repaints a test pattern (colour bars, a
    /// grid and a moving sweep) on a timer and shows the frames drawn per second.
    /// </summary>
    public class SDLTest : Form
    {
        private readonly Timer timer = new Timer { Interval = 20 };
        private int frames, shownRate;
        private DateTime rateStart = DateTime.Now;

        public SDLTest()
        {
            Text = "Drawing test";
            ClientSize = new Size(480, 320);
            // Double buffering keeps the 20 ms repaints from flickering.
            DoubleBuffered = true;
            timer.Tick += (s, e) => Invalidate();
            timer.Start();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Color[] bars = { Color.White, Color.Yellow, Color.Cyan, Color.Lime, Color.Magenta, Color.Red, Color.Blue, Color.Black };
            // Each bar takes an equal share of the width; at 480 pixels, each of the 8 bars is 60
            // wide.
            float w = ClientSize.Width / (float)bars.Length;
            for (int i = 0; i < bars.Length; i++)
            {
                using (var b = new SolidBrush(bars[i])) g.FillRectangle(b, i * w, 0, w, ClientSize.Height);
            }
            // An alpha of 128 lets the grid show over every bar, whether light or dark.
            using (var pen = new Pen(Color.FromArgb(128, Color.Gray)))
            {
                for (int x = 0; x < ClientSize.Width; x += 20) g.DrawLine(pen, x, 0, x, ClientSize.Height);
                for (int y = 0; y < ClientSize.Height; y += 20) g.DrawLine(pen, 0, y, ClientSize.Width, y);
            }
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // The integer division turns the hand one degree every 10 ms, so a full turn takes 3.6
            // seconds.
            float angle = (Environment.TickCount / 10) % 360;
            var centre = new PointF(ClientSize.Width / 2f, ClientSize.Height / 2f);
            float r = Math.Min(centre.X, centre.Y) * 0.8f;
            using (var pen = new Pen(Color.Black, 3f))
            {
                g.DrawEllipse(pen, centre.X - r, centre.Y - r, 2 * r, 2 * r);
                double a = angle * Math.PI / 180;
                // Screen y grows downward, so a growing angle turns the hand clockwise.
                g.DrawLine(pen, centre, new PointF(centre.X + r * (float)Math.Cos(a), centre.Y + r * (float)Math.Sin(a)));
            }
            frames++;
            // Once a second has passed, the frames counted so far become the shown rate, so the
            // figure lags by up to one second.
            if ((DateTime.Now - rateStart).TotalSeconds >= 1)
            {
                shownRate = frames;
                frames = 0;
                rateStart = DateTime.Now;
            }
            g.DrawString(shownRate + " fps", Font, Brushes.Black, 4, 4);
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is disposed with the form, so it no longer ticks.
            if (disposing) timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
