/*
 * Covers the vector graphic used for tiles. It checks loading root groups and their elements from
 * SVG, lookup by ID, scaled bounds, and appending a tile at an offset with culling by colour code.
 * It also checks the mapping between canvas pixels and graphic points, and drawing only visible
 * elements and selected groups. Every fact builds its graphic from the shared Tile markup or from
 * constructor arguments alone, so none depends on another.
 */
using System.Drawing;
using System.Xml;
using Common.VectorUI;
using Common.VectorUI.Elements;
using Xunit;
using Group = Common.VectorUI.Group;

namespace Signals.Tests
{
    /// <summary>The vector graphic rules the tile panel rests on: loading, lookup, bounds, hits and drawing.</summary>
    public class VectorGraphicTests
    {
        /// <summary>
        /// A 100 by 60 tile: BASE fills it black, TRACKA holds a shown and a hidden line plus a
        /// subgroup, HITEASY holds a clickable rect, and COLORCODE holds two coloured marker rects.
        /// </summary>
        private const string Tile =
            "<svg width='100' height='60'>" +
            "<g id='BASE'><rect id='FRAME' x='0' y='0' width='100' height='60' fill='#000000'/></g>" +
            "<g id='TRACKA'>" +
            "  <polyline id='DEFAULT' points='0,30 50,30' stroke='#ffffff'/>" +
            "  <polyline id='OCCUPIED' points='0,30 50,30' stroke='#ff0000' visibility='hidden'/>" +
            "  <g id='SUB_1'><polygon id='P' points='60,10 70,10 70,20'/></g>" +
            "</g>" +
            "<g id='HITEASY'><rect id='BUTTONTRACK' x='10' y='20' width='20' height='20'/></g>" +
            "<g id='COLORCODE'><rect id='RED' x='80' y='0' width='5' height='5'/><rect id='YELLOW' x='90' y='0' width='5' height='5'/></g>" +
            "</svg>";

        private static XmlDocument Doc(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        [Fact]
        public void LoadsGroupsElementsAndBounds()
        {
            var graphic = new VectorGraphic(Doc(Tile), 2f);

            // Only root groups are listed, in document order; SUB_1 is reached through its parent
            // or the indexer.
            Assert.Equal(new[] { "BASE", "TRACKA", "HITEASY", "COLORCODE" }, graphic.Groups.ConvertAll(g => g.ID));
            Group track = graphic.GetRootGroup("TRACKA");
            Assert.False(track.Elements.Find(e => e.ID == "OCCUPIED").Visible);
            // The indexer finds a nested group by ID and returns the same instance held by its
            // parent.
            Assert.Same(track.SubGroups[0], graphic["SUB_1"]);
            // Lookup by root ID is exact; a prefix of an ID does not match.
            Assert.Null(graphic.GetRootGroup("TRACK"));
            // Coordinates are scaled on loading; a group's bounds take in its subgroups.
            Assert.Equal(RectangleF.FromLTRB(0, 20, 140, 60), track.Bounds);
            // The whole graphic's bounds are the SVG size times the scale 2: 100 by 60 becomes 200
            // by 120.
            Assert.Equal(new Rectangle(0, 0, 200, 120), graphic.Bounds);
        }

        [Fact]
        public void AppendedTileIsMovedAndCulledByColour()
        {
            // An empty graphic whose two arguments are, as the bounds below show, added to the
            // coordinates of anything appended.
            var tile = new VectorGraphic(96f, 61f);
            tile.Append(Doc(Tile), 1f);
            // Only the COLORCODE element whose ID matches the colour name stays; "red" matches RED
            // despite the case, and YELLOW goes.
            tile.CullElements("COLORCODE", "red");
            tile.RemoveGroup("BASE");
            // Hiding keeps the group but marks it invisible, unlike RemoveGroup.
            tile.Hide("HITEASY");

            Assert.Equal(new[] { "RED" }, tile.GetRootGroup("COLORCODE").Elements.ConvertAll(e => e.ID));
            Assert.Null(tile.GetRootGroup("BASE"));
            Assert.False(tile.GetRootGroup("HITEASY").Visible);
            // The rect at (10, 20) is moved by (96, 61) to (106, 81); its 20 by 20 size is
            // unchanged because the append used scale 1.
            Assert.Equal(new RectangleF(106, 81, 20, 20), tile.GetRootGroup("HITEASY").Elements[0].bounds);
        }

        [Fact]
        public void ScaleAndInverseScaleMapTheViewOntoTheCanvas()
        {
            // Zero-size graphic with a zoom point and an 800 by 600 pixel canvas, given as halves.
            var graphic = new VectorGraphic(0f, 0f) { ZoomPoint = new PointF(-500, -300), CanvasHalfWidth = 400, CanvasHalfHeight = 300 };
            var view = new RectangleF(300, 150, 400, 300);

            // The view's corner (300, 150) lands on pixel (0, 0), and its 400 by 300 size doubles
            // to fill the whole 800 by 600 canvas.
            Assert.Equal(new RectangleF(0, 0, 800, 600), Math.Scale(graphic, view, 2f));
            // A click at pixel (420, 340) lands on graphic point (510, 320).
            Assert.Equal(new PointF(510, 320), Math.InverseScale(graphic, new PointF(420, 340), 2f));
        }

        [Fact]
        public void HitTestFindsTheElementUnderAClick()
        {
            var graphic = new VectorGraphic(Doc(Tile), 1f);
            Group hit = graphic.GetRootGroup("HITEASY");
            // The click is turned into graphic coordinates first, because element bounds are held
            // in graphic space.
            PointF click = Math.InverseScale(graphic, new PointF(50, 60), 2f);

            Assert.Equal("BUTTONTRACK", hit.Elements.Find(e => e.bounds.Contains(click)).ID);
            Assert.Null(hit.Elements.Find(e => e.bounds.Contains(Math.InverseScale(graphic, new PointF(90, 60), 2f))));
        }

        [Fact]
        public void DrawsOnlyVisibleElementsAndSelectedGroups()
        {
            // With both flags set, the base is drawn but TRACKA is not, as the zero count and the
            // black pixel show.
            var graphic = new VectorGraphic(Doc(Tile), 1f) { IsGroupSelective = true, BaseOnly = true };
            int afterDraws = 0;
            // Counts how often TRACKA finishes drawing, which shows whether the group was drawn at
            // all.
            graphic.GetRootGroup("TRACKA").OnAfterDrawGroup += (g, gr) => afterDraws++;
            using (var bmp = new Bitmap(100, 60))
            {
                using (Graphics g = Graphics.FromImage(bmp)) Render.ToGraphics(graphic, g, 1f, new RectangleF(0, 0, 100, 60));
                Assert.Equal(0, afterDraws);
                // Pixel (40, 30) lies on the track line; black there means only BASE was drawn.
                Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(40, 30).ToArgb());

                // The same bitmap is drawn over again with every group allowed.
                graphic.BaseOnly = false;
                using (Graphics g = Graphics.FromImage(bmp)) Render.ToGraphics(graphic, g, 1f, new RectangleF(0, 0, 100, 60));
                Assert.Equal(1, afterDraws);
                // The hidden OCCUPIED line is not drawn over the white DEFAULT one.
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(40, 30).ToArgb());
            }
        }
    }
}
