using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Shape = Common.VectorUI.Shape;
using View = Common.VectorUI.View;

namespace Common.svgops.Elements
{
    /// <summary>
    /// A &lt;g&gt; of an SVG graphic. DrawColor, TextColor, LineWidth and FontFamily, where set,
    /// restyle everything in the group; TextOverrideBackColor and Hover style its override texts.
    /// </summary>
    public class Group
    {
        public string ID { get; set; }
        public bool Visible { get; set; }
        public object Tag { get; set; }
        public List<Group> SubGroups { get; private set; }
        public List<Element> Elements { get; private set; }

        public Color DrawColor { get; set; }
        public Color TextColor { get; set; }
        public float LineWidth { get; set; }
        public FontFamily FontFamily { get; set; }
        public Color TextOverrideBackColor { get; set; }
        /// <summary>Frames the group's override texts, as under the mouse.</summary>
        public bool Hover { get; set; }

        public Group(string id)
        {
            ID = id ?? string.Empty;
            Visible = true;
            SubGroups = new List<Group>();
            Elements = new List<Element>();
        }

        internal static Group Load(XmlElement xml, float scale)
        {
            var group = new Group(xml.GetAttribute("id"));
            group.Visible = Shape.IsShown(xml);
            foreach (XmlNode node in xml.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child == null) continue;
                if (child.LocalName == "g")
                {
                    group.SubGroups.Add(Load(child, scale));
                }
                else
                {
                    Element e = Element.Create(child, scale);
                    if (e != null) group.Elements.Add(e);
                }
            }
            return group;
        }

        /// <summary>The union of the bounds of its elements and subgroups, in graphic units.</summary>
        public RectangleF Bounds
        {
            get
            {
                RectangleF r = RectangleF.Empty;
                foreach (Element e in Elements) r = Shape.Union(r, e.bounds);
                foreach (Group g in SubGroups) r = Shape.Union(r, g.Bounds);
                return r;
            }
        }

        internal void Draw(Graphics g, View v, Style style, SVGraphic owner)
        {
            if (!Visible) return;
            if (!DrawColor.IsEmpty) style.DrawColor = DrawColor;
            if (!TextColor.IsEmpty) style.TextColor = TextColor;
            if (LineWidth > 0) style.LineWidth = LineWidth;
            if (FontFamily != null) style.Family = FontFamily;
            foreach (Element e in Elements) e.Draw(g, v, style, owner, this);
            foreach (Group sub in SubGroups) sub.Draw(g, v, style, owner);
        }

        /// <summary>Orders groups by ID, the numbers in IDs by value ("A_2" before "A_10").</summary>
        public static IComparer<Group> Comparer
        {
            get { return Comparer<Group>.Create((a, b) => Common.VectorUI.Group.NaturalCompare(a.ID, b.ID)); }
        }
    }
}
