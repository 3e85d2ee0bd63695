using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Common.UI
{
    /// <summary>
    /// Draws a progress bar whose colour runs from ColorA (empty) through ColorB (half) to ColorC
    /// (full). Image returns a new bitmap of the bar filled to Percent; the caller owns it.
    /// </summary>
    public class ColorProgressBar
    {
        private readonly int width;
        private readonly int height;
        private double percent;

        public ColorProgressBar(int width, int height, Color colorA, Color colorB, Color colorC)
        {
            this.width = Math.Max(1, width);
            this.height = Math.Max(1, height);
            ColorA = colorA;
            ColorB = colorB;
            ColorC = colorC;
        }

        public Color ColorA { get; set; }
        public Color ColorB { get; set; }
        public Color ColorC { get; set; }

        /// <summary>
        /// The filled part, 0 to 100; values outside are clipped.
        /// </summary>
        public double Percent
        {
            get { return percent; }
            set { percent = Math.Max(0, Math.Min(100, value)); }
        }

        public Bitmap Image
        {
            get
            {
                Bitmap bmp = new Bitmap(width, height);
                int filled = (int)Math.Round(width * percent / 100.0);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.Transparent);
                    if (filled > 0)
                    {
                        Rectangle full = new Rectangle(0, 0, width, height);
                        using (LinearGradientBrush brush = new LinearGradientBrush(full, ColorA, ColorC, LinearGradientMode.Horizontal))
                        {
                            ColorBlend blend = new ColorBlend(3);
                            blend.Colors = new Color[] { ColorA, ColorB, ColorC };
                            blend.Positions = new float[] { 0f, 0.5f, 1f };
                            brush.InterpolationColors = blend;
                            g.FillRectangle(brush, new Rectangle(0, 0, filled, height));
                        }
                    }
                }
                return bmp;
            }
        }
    }
}
