using System;
using System.Drawing;
using System.Xml;
using Common.VectorUI;

namespace Common.VectorUI.Elements
{
    /// <summary>
    /// A drawable item of a vector group: a line, path, circle, ellipse or text, and the base of
    /// Polygon, Rect and Polyline. Its ID and Visible flag let callers switch the lamps of a group
    /// on and off; bounds is in graphic units and serves hit-testing.
    /// </summary>
    [Serializable]
    public class Element
    {
        public string ID { get; set; }
        public bool Visible { get; set; }
        public Color Fill { get; set; }
        public Color Stroke { get; set; }
        /// <summary>The colour of a text element's letters.</summary>
        public Color Color { get; set; }
        public float StrokeWidth { get; set; }
        public RectangleF bounds;

        internal Shape Shape;

        internal Element(Shape shape)
        {
            Shape = shape;
            ID = string.Empty;
            Visible = true;
            StrokeWidth = 1f;
            bounds = shape.Bounds;
        }

        internal static Element Create(XmlElement xml, float scale, PointF origin, float textScale)
        {
            Shape shape = Shape.Parse(xml, scale, origin, textScale);
            if (shape == null) return null;
            Element e;
            switch (shape.Kind)
            {
                case "polygon": e = new Polygon(shape); break;
                case "rect": e = new Rect(shape); break;
                case "polyline": e = new Polyline(shape); break;
                default: e = new Element(shape); break;
            }
            e.ID = xml.GetAttribute("id");
            e.Visible = Shape.IsShown(xml);
            bool open = shape.Kind == "polyline" || shape.Kind == "line";
            e.Fill = Shape.ParseColor(Shape.Attr(xml, "fill"), open ? Color.Empty : Color.Black);
            e.Stroke = Shape.ParseColor(Shape.Attr(xml, "stroke"), open ? Color.Black : Color.Empty);
            e.Color = e.Fill;
            string width = Shape.Attr(xml, "stroke-width");
            if (width != null) e.StrokeWidth = Shape.Num(width) * scale;
            return e;
        }

        /// <summary>
        /// Draws the element; a non-empty override colour replaces its own fill, stroke and text
        /// colour where they are set.
        /// </summary>
        internal void Draw(Graphics g, View v, Color over, VectorGraphic owner)
        {
            if (!Visible) return;
            Func<Color, Color> pick = c => c.IsEmpty || over.IsEmpty ? c : over;
            if (Shape.IsText)
            {
                Shape.DrawText(g, v, Shape.Value, pick(Color), null, new PointF(owner.TextNudgeX, owner.TextNudgeY));
            }
            else
            {
                Shape.Draw(g, v, pick(Fill), pick(Stroke), StrokeWidth);
            }
        }
    }

    /// <summary>A closed outline.</summary>
    [Serializable]
    public class Polygon : Element
    {
        internal Polygon(Shape shape) : base(shape) { }
        public PointF[] Points { get { return Shape.Points; } }
    }

    /// <summary>A rectangle; Points holds its four corners.</summary>
    [Serializable]
    public class Rect : Element
    {
        internal Rect(Shape shape) : base(shape) { }
        public PointF[] Points { get { return Shape.Points; } }
    }

    /// <summary>An open line through its points.</summary>
    [Serializable]
    public class Polyline : Element
    {
        internal Polyline(Shape shape) : base(shape) { }
        public PointF[] Points { get { return Shape.Points; } }
    }

    public delegate void BeforeDrawGroup(Group sender, Graphics g);
    public delegate void AfterDrawGroup(Group sender, Graphics g);
}
