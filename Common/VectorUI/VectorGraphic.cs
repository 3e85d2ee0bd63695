// The vector XML format (a plain subset of SVG):
//
//   <svg width="800" height="600">                 width/height (optional) give Bounds
//     <g id="ELEMENTS" [color="#RRGGBB"] [visibility="hidden"|display="none"]>
//       <g id="SIGNAL_12"> ... </g>                  subgroups nest to any depth
//       <rect id="DEFAULT" x y width height/>
//       <polygon points="x,y x,y ..."/> <polyline points="..."/> <line x1 y1 x2 y2/>
//       <path d="M x y L x y H x V y Z"/>            straight commands, absolute or relative
//       <circle cx cy r/> <ellipse cx cy rx ry/>
//       <text x y font-size font-family font-weight text-anchor>value</text>
//     </g>
//   </svg>
//
// Every top-level <g> is a root group (Groups); drawables sit in groups, anything else is
// ignored. Each element takes id, fill, stroke and stroke-width as attributes or in a style
// attribute ("fill:#ff0000;stroke:none"); colours are #rgb, #rrggbb, #aarrggbb, rgb(r,g,b), a
// colour name or none. A missing fill is black for closed shapes and text, none for lines; a
// missing stroke is none for closed shapes and black for lines. Callers switch lamps by
// group and element id (ON, OFF, DEFAULT, OCCUPIED, ROUTE, ...), test hits on the groups whose
// id starts with HITEASY or HITEXPERT, and link groups by id prefixes (TRACK_, SIGNAL_, BASE,
// STATIC, DESCRIPTION, ...).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Common.VectorUI.Elements;

namespace Common.VectorUI
{
    /// <summary>
    /// A vector picture loaded from the XML above, drawn by Render at a scale and offset. Its
    /// coordinates are in graphic units; ZoomPoint and the canvas half size place it on a canvas.
    /// </summary>
    [Serializable]
    public class VectorGraphic
    {
        private readonly PointF origin;
        private readonly float textScale = 1f;
        private Size declaredSize;

        public List<Group> Groups { get; private set; }

        /// <summary>The negated centre of the view, in graphic units.</summary>
        public PointF ZoomPoint { get; set; }
        public float CanvasHalfWidth { get; set; }
        public float CanvasHalfHeight { get; set; }

        /// <summary>With IsGroupSelective, draw only the base groups.</summary>
        public bool BaseOnly { get; set; }
        /// <summary>With IsGroupSelective, draw only the base and static groups.</summary>
        public bool StaticOnly { get; set; }
        /// <summary>Lets BaseOnly and StaticOnly choose the groups drawn.</summary>
        public bool IsGroupSelective { get; set; }
        /// <summary>Lets a group's color attribute replace the colours of what it holds.</summary>
        public bool OverrideColor { get; set; }
        /// <summary>Pixels by which texts are moved when drawn.</summary>
        public float TextNudgeX { get; set; }
        public float TextNudgeY { get; set; }

        /// <summary>An empty graphic whose appended content is moved to (x, y).</summary>
        public VectorGraphic(float x, float y)
        {
            origin = new PointF(x, y);
            Groups = new List<Group>();
            OverrideColor = true;
        }

        public VectorGraphic(XmlDocument document, float scale) : this(document, scale, 1f) { }

        /// <summary>Loads the document, its coordinates times scale, its font sizes times textScale.</summary>
        public VectorGraphic(XmlDocument document, float scale, float textScale) : this(0f, 0f)
        {
            this.textScale = textScale;
            Append(document, scale);
            declaredSize = Shape.DeclaredSize(document.DocumentElement, scale);
        }

        /// <summary>Adds the root groups of the document, scaled and moved to this graphic's origin.</summary>
        public void Append(XmlDocument document, float scale)
        {
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                XmlElement e = node as XmlElement;
                if (e != null && e.LocalName == "g")
                {
                    Groups.Add(Group.Load(e, scale, origin, textScale));
                }
            }
        }

        /// <summary>Adds the groups of another graphic; both then hold the same groups.</summary>
        public void Append(VectorGraphic graphic)
        {
            Groups.AddRange(graphic.Groups);
        }

        /// <summary>
        /// From (0,0) to the size the document declares or else to the far corner of what it
        /// holds, so that a bitmap of this size at scale 1 takes the whole picture.
        /// </summary>
        public Rectangle Bounds
        {
            get { return Shape.Extent(declaredSize, Groups.ConvertAll(g => g.Bounds)); }
        }

        /// <summary>The top-level group with this ID, or null.</summary>
        public Group GetRootGroup(string id)
        {
            return Groups.Find(g => g.ID == id);
        }

        /// <summary>The first group with this ID at any depth, or null.</summary>
        public Group this[string id]
        {
            get { return Find(Groups, id); }
        }

        private static Group Find(List<Group> groups, string id)
        {
            foreach (Group g in groups)
            {
                if (g.ID == id) return g;
                Group found = Find(g.SubGroups, id);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>Removes the top-level groups whose ID starts with id.</summary>
        public void RemoveGroup(string id)
        {
            Groups.RemoveAll(g => g.ID.StartsWith(id));
        }

        /// <summary>Hides the top-level groups whose ID starts with id; they still take hits.</summary>
        public void Hide(string id)
        {
            foreach (Group g in Groups)
            {
                if (g.ID.StartsWith(id)) g.Visible = false;
            }
        }

        /// <summary>
        /// In the top-level groups whose ID starts with id, drops the elements and subgroups whose
        /// ID does not start with keep (e.g. the colour variants of a lamp other than the layer's).
        /// </summary>
        public void CullElements(string id, string keep)
        {
            foreach (Group g in Groups)
            {
                if (!g.ID.StartsWith(id)) continue;
                g.Elements.RemoveAll(e => !e.ID.StartsWith(keep, StringComparison.OrdinalIgnoreCase));
                g.SubGroups.RemoveAll(s => !s.ID.StartsWith(keep, StringComparison.OrdinalIgnoreCase));
                g.Invalidate();
            }
        }

        /// <summary>Moves the button groups (IDs holding BUTTON) to the end, drawn last.</summary>
        public void SinkButtons()
        {
            var buttons = Groups.FindAll(g => g.ID.Contains("BUTTON"));
            Groups.RemoveAll(g => g.ID.Contains("BUTTON"));
            Groups.AddRange(buttons);
        }

        /// <summary>Moves the base and then the static groups to the front, drawn first.</summary>
        public void RaiseBaseStatic()
        {
            var front = Groups.FindAll(g => g.IsBase);
            front.AddRange(Groups.FindAll(g => g.IsStatic && !g.IsBase));
            Groups.RemoveAll(front.Contains);
            Groups.InsertRange(0, front);
        }

        /// <summary>Computes the bounds of every group once, so that drawing needs no geometry walk.</summary>
        public void PreComputeBase()
        {
            foreach (Group g in Groups)
            {
                var unused = g.Bounds;
            }
        }

        /// <summary>Whether the group is drawn under BaseOnly and StaticOnly.</summary>
        internal bool IsSelected(Group g)
        {
            if (!IsGroupSelective) return true;
            if (BaseOnly) return g.IsBase;
            if (StaticOnly) return g.IsBase || g.IsStatic;
            return true;
        }

        internal View ViewAt(float scale)
        {
            return new View(ZoomPoint, CanvasHalfWidth, CanvasHalfHeight, scale);
        }
    }

    /// <summary>Converts between graphic units and canvas pixels at a scale.</summary>
    public static class Math
    {
        public static RectangleF Scale(VectorGraphic graphic, RectangleF rect, float scale)
        {
            return graphic.ViewAt(scale).Map(rect);
        }

        public static PointF InverseScale(VectorGraphic graphic, PointF point, float scale)
        {
            return graphic.ViewAt(scale).Unmap(point);
        }

        public static RectangleF InverseScale(VectorGraphic graphic, RectangleF rect, float scale)
        {
            return graphic.ViewAt(scale).Unmap(rect);
        }
    }

    public static class Render
    {
        /// <summary>
        /// Draws the visible groups that meet region (graphic units) at the scale, in list order.
        /// </summary>
        public static void ToGraphics(VectorGraphic graphic, Graphics g, float scale, RectangleF region)
        {
            View v = graphic.ViewAt(scale);
            foreach (Group group in graphic.Groups.ToArray())
            {
                if (graphic.IsSelected(group))
                {
                    group.Draw(g, v, region, Color.Empty, graphic);
                }
            }
        }
    }
}
