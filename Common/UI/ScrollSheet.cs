using System;
using System.Drawing;
using System.Windows.Forms;

namespace Common.UI
{
    /// <summary>
    /// Shows a window on a long strip image, like a flap or roller board. The strip holds sections
    /// as large as the control, one after the other along Orientation; Position is the offset in
    /// pixels of the window on the strip, moved by Forward and Reverse, or set to a section by
    /// Configure.
    /// </summary>
    public class ScrollSheet : Control
    {
        private Image image;
        private int position;
        private Orientation orientation = Orientation.Horizontal;

        public ScrollSheet()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        }

        public Image Image
        {
            get { return image; }
            set { image = value; Position = position; Invalidate(); }
        }

        public Orientation Orientation
        {
            get { return orientation; }
            set { orientation = value; Invalidate(); }
        }

        private int SectionSize
        {
            get { return orientation == Orientation.Vertical ? Height : Width; }
        }

        private int MaxPosition
        {
            get
            {
                if (image == null)
                {
                    return int.MaxValue;
                }
                int length = orientation == Orientation.Vertical ? image.Height : image.Width;
                return Math.Max(0, length - SectionSize);
            }
        }

        /// <summary>
        /// The offset in pixels, kept between 0 and the end of the strip.
        /// </summary>
        public int Position
        {
            get { return position; }
            set
            {
                position = Math.Max(0, Math.Min(MaxPosition, value));
                Invalidate();
            }
        }

        /// <summary>
        /// Jumps to the start of section index.
        /// </summary>
        public void Configure(int index)
        {
            Position = index * SectionSize;
        }

        public void Forward()
        {
            Forward(1);
        }

        public void Forward(int pixels)
        {
            Position = position + pixels;
        }

        public void Reverse()
        {
            Reverse(1);
        }

        public void Reverse(int pixels)
        {
            Position = position - pixels;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (image == null)
            {
                return;
            }
            // Drawn at its own pixel size, shifted by the position along the strip.
            int x = orientation == Orientation.Vertical ? 0 : -position;
            int y = orientation == Orientation.Vertical ? -position : 0;
            e.Graphics.DrawImage(image, x, y, image.Width, image.Height);
        }
    }
}
