/*
 * A split container that, when ControlBorders is Horizontal, draws a dark line along the top and
 * bottom edges of its splitter bar after the base painting. Setting the property invalidates the
 * control, so the lines appear or vanish on the next paint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Common.Widgets
{
    /// <summary>
    /// A split container whose splitter bar can be edged with thin lines along its top and bottom
    /// (Horizontal).
    /// </summary>
    public class SuperSplitter : SplitContainer
    {
        public enum Borders
        {
            None,
            Horizontal
        }

        private Borders controlBorders = Borders.None;

        public SuperSplitter()
        {
            DoubleBuffered = true;
        }

        public Borders ControlBorders
        {
            get { return controlBorders; }
            set
            {
                controlBorders = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // SplitterRectangle is given in this control's coordinates. Its Right and Bottom lie
            // one past the bar, hence the -1 that keeps each line on the bar's last column and
            // row.
            Rectangle r = SplitterRectangle;
            if (controlBorders == Borders.Horizontal)
            {
                using (Pen pen = new Pen(SystemColors.ControlDark))
                {
                    e.Graphics.DrawLine(pen, r.Left, r.Top, r.Right - 1, r.Top);
                    e.Graphics.DrawLine(pen, r.Left, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
                }
            }
        }
    }
}
