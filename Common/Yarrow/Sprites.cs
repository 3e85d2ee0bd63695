using System;
using System.Drawing;

namespace Yarrow
{
    /// <summary>A frame being composed for the screen: a bitmap and the Graphics drawing on it.</summary>
    public class DrawingFrame : IDisposable
    {
        public Graphics Graphics { get; private set; }

        public DrawingFrame(Bitmap bitmap)
        {
            Graphics = Graphics.FromImage(bitmap);
        }

        public void Dispose()
        {
            Graphics.Dispose();
        }
    }

    /// <summary>
    /// A picture of a sprite bundle: the bundle file it comes from (BundleRelativeName), its place
    /// in that bundle (BundleOffset) and its icon.
    /// </summary>
    public class UpdatableSprite
    {
        public string BundleRelativeName { get; private set; }
        public int BundleOffset { get; private set; }
        public Bitmap Icon { get; private set; }

        public UpdatableSprite(string bundleRelativeName, int bundleOffset, Bitmap icon)
        {
            BundleRelativeName = bundleRelativeName;
            BundleOffset = bundleOffset;
            Icon = icon;
        }

        public Rectangle IconRectangle
        {
            get { return new Rectangle(Point.Empty, Icon.Size); }
        }

        /// <summary>
        /// Draws the source part of the icon at location, in a view whose top-left corner is at
        /// viewLocation.
        /// </summary>
        public void DrawToFrame(DrawingFrame frame, PointF location, PointF viewLocation, Rectangle source)
        {
            var dest = new RectangleF(location.X - viewLocation.X, location.Y - viewLocation.Y, source.Width, source.Height);
            frame.Graphics.DrawImage(Icon, dest, source, GraphicsUnit.Pixel);
        }
    }

    /// <summary>The tile of the sprite panel that a placed item belongs to.</summary>
    [Serializable]
    public class YarrowTile
    {
    }
}
