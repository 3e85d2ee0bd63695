using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Common.svgops.CSS;
using Common.svgops.Elements;
using Shape = Common.VectorUI.Shape;
using View = Common.VectorUI.View;

namespace Common.svgops
{
    /// <summary>
    /// A picture in the vector XML format of Common.VectorUI.VectorGraphic (see there), drawn
    /// by Render with the same view: pixel = (p + ZoomPoint) * scale + CanvasHalf. Its elements
    /// can show override texts, styled by the TextOverride properties and its events.
    /// </summary>
    public class SVGraphic
    {
        private readonly Size declaredSize;

        public List<Group> Groups { get; private set; }
        public PointF ZoomPoint { get; set; }
        public float CanvasHalfWidth { get; set; }
        public float CanvasHalfHeight { get; set; }
        /// <summary>The colour a whole render starts from; Empty leaves the target as it is.</summary>
        public Color BackColor { get; set; }

        public FontFamily TextOverrideFamily { get; set; }
        public Color TextOverrideBackColor { get; set; }
        /// <summary>Corner radius of the override text boxes, in graphic units.</summary>
        public float TextOverrideRadius { get; set; }
        /// <summary>Height of the override text as a fraction of its box's height.</summary>
        public float TextOverrideFontSize { get; set; }

        public event OnDrawTextOverride onDrawTextOverride;
        public event OnBeforeDrawTextOverride onBeforeDrawTextOverride;
        public event OnBeforeDrawTextOverrideText onBeforeDrawTextOverrideText;

        /// <summary>Loads the document, its coordinates times scale.</summary>
        public SVGraphic(XmlDocument document, float scale)
        {
            Groups = new List<Group>();
            TextOverrideFontSize = 0.7f;
            XmlElement root = document.DocumentElement;
            foreach (XmlNode node in root.ChildNodes)
            {
                XmlElement e = node as XmlElement;
                if (e != null && e.LocalName == "g")
                {
                    Groups.Add(Group.Load(e, scale));
                }
            }
            declaredSize = Shape.DeclaredSize(root, scale);
        }

        /// <summary>
        /// From (0,0) to the size the document declares or else to the far corner of what it
        /// holds, so that a bitmap of this size at scale 1 takes the whole picture.
        /// </summary>
        public Rectangle Bounds
        {
            get { return Shape.Extent(declaredSize, Groups.ConvertAll(g => g.Bounds)); }
        }

        internal View ViewAt(float scale)
        {
            return new View(ZoomPoint, CanvasHalfWidth, CanvasHalfHeight, scale);
        }

        internal void RaiseBeforeDrawTextOverride(Group grp, Graphics g, RectangleF bounds)
        {
            if (onBeforeDrawTextOverride != null) onBeforeDrawTextOverride(grp, g, bounds);
        }

        internal void RaiseBeforeDrawTextOverrideText(Group grp, Graphics g, RectangleF box, RectangleF text, SVGDrawEventArgs args)
        {
            if (onBeforeDrawTextOverrideText != null) onBeforeDrawTextOverrideText(grp, g, box, text, args);
        }

        internal void RaiseDrawTextOverride(Group grp, Graphics g, RectangleF bounds)
        {
            if (onDrawTextOverride != null) onDrawTextOverride(grp, g, bounds);
        }
    }

    public static class Math
    {
        /// <summary>The graphic point under a canvas pixel at the scale.</summary>
        public static PointF InverseScale(SVGraphic graphic, PointF point, float scale)
        {
            return graphic.ViewAt(scale).Unmap(point);
        }
    }

    public static class Render
    {
        /// <summary>Draws the visible groups at the scale, in list order, over BackColor.</summary>
        public static void ToGraphics(SVGraphic graphic, Graphics g, float scale)
        {
            if (!graphic.BackColor.IsEmpty) g.Clear(graphic.BackColor);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            View v = graphic.ViewAt(scale);
            foreach (Group group in graphic.Groups.ToArray())
            {
                group.Draw(g, v, new Style(), graphic);
            }
        }

        /// <summary>
        /// A new bitmap the size of the canvas (twice its half size) or, with none set, of the
        /// graphic at the scale, with the graphic drawn on it.
        /// </summary>
        public static Bitmap ToBitmap(SVGraphic graphic, float scale)
        {
            return ToBitmap(graphic, null, scale);
        }

        /// <summary>Draws the graphic as the whole picture of bitmap (a new one when null) and returns it.</summary>
        public static Bitmap ToBitmap(SVGraphic graphic, Bitmap bitmap, float scale)
        {
            if (bitmap == null)
            {
                Size size = graphic.CanvasHalfWidth > 0 && graphic.CanvasHalfHeight > 0
                    ? Size.Ceiling(new SizeF(graphic.CanvasHalfWidth * 2, graphic.CanvasHalfHeight * 2))
                    : Size.Ceiling(new SizeF(graphic.Bounds.Width * scale, graphic.Bounds.Height * scale));
                bitmap = new Bitmap(System.Math.Max(size.Width, 1), System.Math.Max(size.Height, 1));
            }
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // The bitmap holds this picture alone, so what an earlier render left goes.
                g.Clear(Color.Transparent);
                ToGraphics(graphic, g, scale);
            }
            return bitmap;
        }
    }
}
