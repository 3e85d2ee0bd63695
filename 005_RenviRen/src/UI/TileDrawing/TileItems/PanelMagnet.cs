using System;
using System.Drawing;
using RenviRen.Simulation;

namespace RenviRen.UI.TileDrawing.TileItems
{
    using Yarrow;

    /// <summary>
    /// A note magnet that the operator drags around the panel. Only the sprite identifier and the
    /// location describe it; the sprite itself is looked up again from the catalog on every access.
    /// </summary>
    [Serializable]
    public class PanelMagnet
    {
        Sim sim;
        public PointF Location { get; set; }
        public UpdatableSprite Sprite 
        {
            get
            {
                // Each read goes back to the sprite catalog, so Bounds, Draw and CreateBitmap
                // repeat this lookup several times per call.
                return sim.spriteManager.GetItemFromCatalog(SpriteID, sim,.05f);
            }
        }
        public string SpriteID { get; set; }
        public YarrowTile Tile { get; set; }

        public PanelMagnet(UpdatableSprite sprite)
        {
            // The identifier is the bundle-relative name with backslashes turned into spaces, then
            // a space and the bundle offset. For example, name "a\b" with offset 3 gives "a b 3".
            SpriteID = sprite.BundleRelativeName.Replace("\\"," ") + " " + sprite.BundleOffset.ToString();
            Location = new PointF(0, 0);
        }
        public RectangleF Bounds
        {
            get
            {
                // Location is the centre of the magnet. For a 20 by 10 icon at (100, 50), the
                // bounds run from (90, 45) to (110, 55).
                return new RectangleF(Location.X - Sprite.IconRectangle.Width / 2, Location.Y - Sprite.IconRectangle.Height / 2, Sprite.IconRectangle.Width, Sprite.IconRectangle.Height);
            }
        }
        public void Draw(DrawingFrame frame, PointF viewLocation)
        {
            // This uses the same centre-to-corner offset as Bounds, so the drawn image and the hit
            // area line up.
            PointF drawLocation = new PointF(Location.X- Sprite.IconRectangle.Width / 2, Location.Y- Sprite.IconRectangle.Height / 2);

            Sprite.DrawToFrame(frame, drawLocation, viewLocation,new Rectangle(0,0,Sprite.IconRectangle.Width,Sprite.IconRectangle.Height));
        }

        public bool Contains(PointF point)
        {
            // The comparisons are strict, so a point lying exactly on an edge does not count as
            // inside.
            if (point.X > Bounds.Left && point.X < Bounds.Right)
            {
                if (point.Y > Bounds.Top && point.Y < Bounds.Bottom)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The bitmap gets one extra pixel in each direction so truncation never clips it. At scale
        /// 1.0 a 20 by 10 icon gives a 21 by 11 bitmap.
        /// </summary>
        public Bitmap CreateBitmap(float scale)
        {
            Bitmap bitmap = new Bitmap((int)(scale * Sprite.IconRectangle.Width)+1, (int)(scale * Sprite.IconRectangle.Height)+1);
            Graphics g = Graphics.FromImage(bitmap);

            foreach (SpriteItem item in Sprite.Layers)
            {
                // Layers whose icon is not yet built cause the whole sprite icon to be created. A
                // layer that still has no icon after that is skipped.
                if (item.IconBitmap == null)
                {
                    Sprite.CreateIcon();
                }
                if (item.IconBitmap != null)
                {
                    g.DrawImage(item.IconBitmap, 0, 0, scale * Sprite.IconRectangle.Width, scale * Sprite.IconRectangle.Height);
                }
            }
            return bitmap;
        }
    }
}
