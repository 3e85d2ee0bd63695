using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Common.VectorUI.Elements;

namespace Common.VectorUI
{
    /// <summary>
    /// A &lt;g&gt; of the vector XML: its elements and subgroups, found by ID. Visible hides the
    /// group with everything in it; Tag and Layer are free for the caller. The draw events fire
    /// around the drawing of a visible group.
    /// </summary>
    [Serializable]
    public class Group
    {
        public string ID { get; set; }
        public bool Visible { get; set; }
        public object Tag { get; set; }
        public int Layer { get; set; }
        /// <summary>Which label handler the caller connected ("L" or "T").</summary>
        public string EventConnected { get; set; }
        /// <summary>The hash of the panel button linked to the group.</summary>
        public string BtnHash { get; set; }
        /// <summary>When set, the group is drawn even when it lies outside the region drawn.</summary>
        public bool IntersectOverride { get; set; }
        public List<Group> SubGroups { get; private set; }
        public List<Element> Elements { get; private set; }

        /// <summary>The group's color attribute; used when the graphic's OverrideColor is on.</summary>
        internal Color Color;

        [field: NonSerialized]
        public event BeforeDrawGroup OnBeforeDrawGroup;
        [field: NonSerialized]
        public event AfterDrawGroup OnAfterDrawGroup;

        private RectangleF? bounds;

        public Group(string id)
        {
            ID = id ?? string.Empty;
            Visible = true;
            SubGroups = new List<Group>();
            Elements = new List<Element>();
        }

        internal static Group Load(XmlElement xml, float scale, PointF origin, float textScale)
        {
            var group = new Group(xml.GetAttribute("id"));
            group.Visible = Shape.IsShown(xml);
            group.Color = Shape.ParseColor(Shape.Attr(xml, "color"), Color.Empty);
            foreach (XmlNode node in xml.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child == null) continue;
                if (child.LocalName == "g")
                {
                    group.SubGroups.Add(Load(child, scale, origin, textScale));
                }
                else
                {
                    Element e = Element.Create(child, scale, origin, textScale);
                    if (e != null) group.Elements.Add(e);
                }
            }
            return group;
        }

        /// <summary>
        /// The union of the bounds of all its elements and subgroups, shown or hidden, in graphic
        /// units; Empty for an empty group. Kept once computed until the group changes.
        /// </summary>
        public RectangleF Bounds
        {
            get
            {
                if (bounds == null)
                {
                    RectangleF r = RectangleF.Empty;
                    foreach (Element e in Elements) r = Shape.Union(r, e.bounds);
                    foreach (Group g in SubGroups) r = Shape.Union(r, g.Bounds);
                    bounds = r;
                }
                return bounds.Value;
            }
        }

        public RectangleF BoundsF { get { return Bounds; } }

        /// <summary>Base groups hold the tile's unchanging background and are drawn first.</summary>
        public bool IsBase { get { return ID.StartsWith("BASE"); } }

        internal bool IsStatic { get { return ID.StartsWith("STATIC"); } }

        internal void Invalidate()
        {
            bounds = null;
        }

        /// <summary>
        /// Adds a text whose top-left corner is at position (graphic units), fontSize high.
        /// </summary>
        public void AddText(VectorGraphic graphic, string text, PointF position, float fontSize, Color color)
        {
            var shape = new Shape { Kind = "text", Value = text ?? string.Empty, FontSize = fontSize };
            using (FontFamily ff = Shape.FamilyOf(null))
            {
                shape.Origin = new PointF(position.X, position.Y + fontSize * ff.GetCellAscent(FontStyle.Regular) / ff.GetEmHeight(FontStyle.Regular));
            }
            Elements.Add(new Element(shape) { Fill = color, Color = color });
            Invalidate();
        }

        internal void Draw(Graphics g, View v, RectangleF region, Color over, VectorGraphic owner)
        {
            if (!Visible) return;
            if (!IntersectOverride && !Bounds.IsEmpty && !Bounds.IntersectsWith(region)) return;
            if (owner.OverrideColor && !Color.IsEmpty) over = Color;
            if (OnBeforeDrawGroup != null) OnBeforeDrawGroup(this, g);
            foreach (Element e in Elements) e.Draw(g, v, over, owner);
            foreach (Group sub in SubGroups) sub.Draw(g, v, region, over, owner);
            if (OnAfterDrawGroup != null) OnAfterDrawGroup(this, g);
        }

        /// <summary>Orders groups by ID, the numbers in IDs by value ("A_2" before "A_10").</summary>
        public static IComparer<Group> Comparer
        {
            get { return Comparer<Group>.Create((a, b) => NaturalCompare(a.ID, b.ID)); }
        }

        internal static int NaturalCompare(string a, string b)
        {
            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
                {
                    int si = i, sj = j;
                    while (i < a.Length && char.IsDigit(a[i])) i++;
                    while (j < b.Length && char.IsDigit(b[j])) j++;
                    string na = a.Substring(si, i - si).TrimStart('0'), nb = b.Substring(sj, j - sj).TrimStart('0');
                    if (na.Length != nb.Length) return na.Length.CompareTo(nb.Length);
                    int c = string.CompareOrdinal(na, nb);
                    if (c != 0) return c;
                }
                else
                {
                    if (a[i] != b[j]) return a[i].CompareTo(b[j]);
                    i++; j++;
                }
            }
            return (a.Length - i).CompareTo(b.Length - j);
        }
    }
}
