/*
 * Draws a border inside the panel's client area after the base painting. Setting BorderColor or
 * BorderWidth invalidates the panel, so the next paint uses the new value, and a resize repaints
 * the whole panel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Common.Widgets
{
    /// <summary>
    /// A panel with a border of BorderColor, BorderWidth pixels wide, drawn inside its edges.
    /// </summary>
    public class BorderPanel : Panel
    {
        private Color borderColor = SystemColors.ControlDark;
        private int borderWidth = 1;

        public BorderPanel()
        {
            DoubleBuffered = true;
            // Without a full repaint on resize, the old right and bottom border lines would stay
            // on screen after the panel grows or shrinks.
            ResizeRedraw = true;
        }

        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; Invalidate(); }
        }

        public int BorderWidth
        {
            get { return borderWidth; }
            set { borderWidth = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // A width of zero or less draws no border at all.
            if (borderWidth <= 0)
            {
                return;
            }
            using (Pen pen = new Pen(borderColor, borderWidth))
            {
                // With Inset alignment a wide pen grows inward, so the whole stroke stays inside
                // the panel.
                pen.Alignment = System.Drawing.Drawing2D.PenAlignment.Inset;
                // The last pixel is one less than the size, so a 100-wide panel ends its border at
                // x = 99.
                e.Graphics.DrawRectangle(pen, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
            }
        }
    }
}
