/*
 * Checks two things. First, an SVG-backed graphic loads its groups, and an element's text override
 * is laid out by a first render before it can be hit-tested. Second, the compositing operations
 * keep only changed pixels and darken a colour by a factor.
 */
using System.Drawing;
using System.Xml;
using Common.svgops;
using Common.svgops.Elements;
using Compositing;
using Xunit;

namespace Signals.Tests
{
    public class SvgAndCompositingTests
    {
        [Fact]
        public void TextOverrideIsDrawnAndThenTakesHits()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<svg width='60' height='60'><g id='DESCRIPTORS'><g id='TRACK_1'><rect x='10' y='10' width='40' height='20'/></g>" +
                        "<g id='TIME'><text x='0' y='50'>00:00</text></g></g></svg>");
            var graphic = new SVGraphic(doc, 1f);
            Group track = graphic.Groups[0].SubGroups[0];
            track.Elements[0].AllowsTextOverride = true;
            track.Elements[0].TextOverride = "1234";
            ((Text)graphic.Groups[0].SubGroups[1].Elements[0]).Value = "12:34";

            // Text bounds are not known until the element has been drawn once, so the render below
            // must come before TestHit.
            Assert.False(track.Elements[0].HasComputedTextBounds);
            using (Bitmap bmp = Render.ToBitmap(graphic, null, 1f))
            {
                Assert.Equal(new Size(60, 60), bmp.Size);
            }
            Assert.True(track.Elements[0].HasComputedTextBounds);
            // (20, 20) lies inside the rect spanning 10..50 by 10..30; (5, 5) lies outside it.
            Assert.True(track.Elements[0].TestHit(new PointF(20, 20)));
            Assert.False(track.Elements[0].TestHit(new PointF(5, 5)));
        }

        [Fact]
        public void DifferenceKeepsOnlyChangedPixels()
        {
            using (var background = new Bitmap(4, 4))
            using (var panel = new Bitmap(4, 4))
            {
                Operations.Rectangle(background, new Rectangle(0, 0, 4, 4), 0xFF000000);
                Operations.StraightCopy(background, new Rectangle(0, 0, 4, 4), panel, new Rectangle(0, 0, 4, 4));
                panel.SetPixel(1, 2, Color.Red);
                using (Bitmap diff = Operations.Difference(background, panel))
                {
                    Assert.Equal(Color.Red.ToArgb(), diff.GetPixel(1, 2).ToArgb());
                    // Unchanged pixels come out fully transparent.
                    Assert.Equal(0, diff.GetPixel(0, 0).A);
                }
            }
            // Each colour channel is multiplied by 0.75: 200 becomes 150, 100 becomes 75, 0 stays
            // 0, and alpha stays 255.
            Assert.Equal(Color.FromArgb(255, 150, 75, 0), Operations.Darken(Color.FromArgb(200, 100, 0), 0.75));
        }
    }
}
