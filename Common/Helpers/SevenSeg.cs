using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Xml;

namespace Common.Helpers
{
    /// <summary>
    /// Draws characters as seven-segment digits. The shape comes from XML:
    /// &lt;SevenSeg width="W" color="#RRGGBB" [offColor="#RRGGBB"]&gt; with one
    /// &lt;Segment id="a".."g" points="x,y x,y ..."/&gt; polygon per segment (a top, b top right,
    /// c bottom right, d bottom, e bottom left, f top left, g middle). The offset moves the
    /// polygons so that the glyph's top left lies at the origin; width is the advance per character.
    /// </summary>
    public class SevenSeg
    {
        private static readonly Dictionary<char, string> Lit = new Dictionary<char, string>
        {
            { '0', "abcdef" }, { '1', "bc" }, { '2', "abdeg" }, { '3', "abcdg" }, { '4', "bcfg" },
            { '5', "acdfg" }, { '6', "acdefg" }, { '7', "abc" }, { '8', "abcdefg" }, { '9', "abcdfg" },
            { 'A', "abcefg" }, { 'B', "cdefg" }, { 'C', "adef" }, { 'D', "bcdeg" }, { 'E', "adefg" },
            { 'F', "aefg" }, { 'H', "bcefg" }, { 'L', "def" }, { 'P', "abefg" }, { 'U', "bcdef" }, { '-', "g" }
        };

        private readonly Dictionary<char, PointF[]> segments = new Dictionary<char, PointF[]>();
        private readonly float width;
        private readonly Color color;
        private readonly Color offColor;

        public SevenSeg(string xml, PointF offset)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            XmlElement root = document.DocumentElement;
            width = float.Parse(root.GetAttribute("width"), CultureInfo.InvariantCulture);
            color = ColorTranslator.FromHtml(root.GetAttribute("color"));
            offColor = root.HasAttribute("offColor") ? ColorTranslator.FromHtml(root.GetAttribute("offColor")) : Color.Empty;
            foreach (XmlElement segment in root.GetElementsByTagName("Segment"))
            {
                List<PointF> points = new List<PointF>();
                foreach (string pair in segment.GetAttribute("points").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] xy = pair.Split(',');
                    points.Add(new PointF(float.Parse(xy[0], CultureInfo.InvariantCulture) + offset.X,
                                          float.Parse(xy[1], CultureInfo.InvariantCulture) + offset.Y));
                }
                segments[segment.GetAttribute("id")[0]] = points.ToArray();
            }
        }

        /// <summary>Draws the text from location, each character width * scale further right.</summary>
        public void Render(Graphics g, string text, PointF location, float scale)
        {
            using (SolidBrush on = new SolidBrush(color))
            using (SolidBrush off = new SolidBrush(offColor))
            {
                for (int i = 0; i < text.Length; i++)
                {
                    string lit;
                    if (!Lit.TryGetValue(char.ToUpperInvariant(text[i]), out lit)) lit = string.Empty;
                    foreach (KeyValuePair<char, PointF[]> segment in segments)
                    {
                        bool isLit = lit.IndexOf(segment.Key) >= 0;
                        if (!isLit && offColor.IsEmpty) continue;
                        PointF[] points = new PointF[segment.Value.Length];
                        for (int p = 0; p < points.Length; p++)
                        {
                            points[p] = new PointF(location.X + (i * width + segment.Value[p].X) * scale, location.Y + segment.Value[p].Y * scale);
                        }
                        g.FillPolygon(isLit ? on : off, points);
                    }
                }
            }
        }
    }
}
