/*
 * Stores a panel magnet as a sprite identifier plus a location, draws it centred on that location,
 * and tests whether a point falls inside it.
 */
using System;
using System.Drawing;
using RenviRen.Simulation;

namespace RenviRen.UI.TileDrawing.TileItems
{
    using Yarrow;

    [Serializable]
    public partial class PanelMagnet
    {
        Sim sim;
        /// <summary>
        /// Looks the sprite up from sim's catalog by SpriteID on every access instead of holding
        /// the sprite.
        /// </summary>
        public UpdatableSprite Sprite 
        {
            get
            {
                return sim.spriteManager.GetItemFromCatalog(SpriteID, sim,.05f);
            }
        }
        public string SpriteID { get; set; }
        public YarrowTile Tile { get; set; }

        /// <summary>
        /// SpriteID joins the bundle-relative name, with backslashes turned into spaces, and the
        /// bundle offset; the magnet starts at (0, 0).
        /// </summary>
        public PanelMagnet(UpdatableSprite sprite)
        {
            SpriteID = sprite.BundleRelativeName.Replace("\\"," ") + " " + sprite.BundleOffset.ToString();
            Location = new PointF(0, 0);
        }
        public void Draw(DrawingFrame frame, PointF viewLocation)
        {
            // Location is the centre of the sprite: it is drawn from half its size up and left.
            PointF drawLocation = new PointF(Location.X- Sprite.IconRectangle.Width / 2, Location.Y- Sprite.IconRectangle.Height / 2);

            Sprite.DrawToFrame(frame, drawLocation, viewLocation,new Rectangle(0,0,Sprite.IconRectangle.Width,Sprite.IconRectangle.Height));
        }

        /// <summary>
        /// Strict comparisons make a point exactly on an edge count as outside.
        /// </summary>
        public bool Contains(PointF point)
        {
            if (point.X > Bounds.Left && point.X < Bounds.Right)
            {
                if (point.Y > Bounds.Top && point.Y < Bounds.Bottom)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
