/*
 * Turns one element of the vector XML into geometry that is already scaled and moved to the
 * graphic's origin, and draws that geometry or text with GDI+. Parse picks the fields to fill by
 * element name, reading values through Attr, Num and Numbers, and reads path data through
 * ParsePath and ReadNumber. At draw time View maps those graphic units to pixels, and Draw or
 * DrawText renders the result. Bounds, Union, DeclaredSize and Extent give the rectangles used to
 * size a canvas and to skip groups outside the region drawn. ParseColor and IsShown read the
 * colour and visibility values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Xml;

namespace Common.VectorUI
{
    /// <summary>
    /// Maps graphic units to pixels: pixel = (p + ZoomPoint) * scale + CanvasHalf. With the zoom
    /// point and the canvas half size left at zero this is a plain scale.
    /// </summary>
    internal struct View
    {
        /// <summary>
        /// Zoom is added before scaling, so it is in graphic units; the half sizes are added after,
        /// so they are in pixels. Example: Zoom (-100,-50), Scale 2, halves 400 and 300 map the
        /// point (100,50) to (400,300), the canvas centre.
        /// </summary>
        internal PointF Zoom;
        internal float HalfWidth, HalfHeight, Scale;

        internal View(PointF zoom, float halfWidth, float halfHeight, float scale)
        {
            Zoom = zoom; HalfWidth = halfWidth; HalfHeight = halfHeight; Scale = scale;
        }

        internal PointF Map(PointF p)
        {
            return new PointF((p.X + Zoom.X) * Scale + HalfWidth, (p.Y + Zoom.Y) * Scale + HalfHeight);
        }

        internal PointF Unmap(PointF p)
        {
            // Undoes Map step by step in reverse order, so it expects a nonzero Scale; at zero the
            // float division gives infinities or NaN.
            return new PointF((p.X - HalfWidth) / Scale - Zoom.X, (p.Y - HalfHeight) / Scale - Zoom.Y);
        }

        internal RectangleF Map(RectangleF r)
        {
            // Only the corner takes the offset; width and height are lengths, so they are only
            // scaled.
            PointF p = Map(r.Location);
            return new RectangleF(p.X, p.Y, r.Width * Scale, r.Height * Scale);
        }

        internal RectangleF Unmap(RectangleF r)
        {
            PointF p = Unmap(r.Location);
            return new RectangleF(p.X, p.Y, r.Width / Scale, r.Height / Scale);
        }
    }

    /// <summary>
    /// One drawable item of the vector XML (rect, polygon, polyline, line, path, circle, ellipse
    /// or text), with its points already scaled and moved to the graphic's origin. Shared by the
    /// elements of Common.VectorUI and Common.svgops.
    /// </summary>
    [Serializable]
    internal sealed class Shape
    {
        /// <summary>
        /// The element's local name, which decides the fields that hold the geometry: Figures and
        /// Closed for rect, polygon, polyline, line and path; Oval for circle and ellipse; Origin,
        /// Value and the font fields for text.
        /// </summary>
        internal string Kind;
        /// <summary>
        /// Figures and Closed run in parallel, with Closed[i] telling whether figure i is closed;
        /// within this class only Add appends, and it appends to both together.
        /// </summary>
        internal List<PointF[]> Figures = new List<PointF[]>();
        internal List<bool> Closed = new List<bool>();
        internal RectangleF Oval;
        internal PointF Origin;
        internal string Value = string.Empty;
        internal float FontSize = 12f;
        internal string FontFamily;
        internal bool Bold;
        internal string Anchor = "start";

        internal bool IsText { get { return Kind == "text"; } }

        internal PointF[] Points
        {
            get
            {
                // Joins every figure's points into one array, dropping the breaks between figures;
                // Bounds uses it only for the box.
                var all = new List<PointF>();
                foreach (PointF[] f in Figures) all.AddRange(f);
                return all.ToArray();
            }
        }

        /// <summary>
        /// The bounds of the geometry. A text's width is estimated at 0.6 of its size a letter,
        /// since no Graphics is at hand while loading.
        /// </summary>
        internal RectangleF Bounds
        {
            get
            {
                if (Kind == "circle" || Kind == "ellipse") return Oval;
                if (IsText)
                {
                    // Example: "ABCD" at size 10 is taken as 10 * 0.6 * 4 = 24 wide, and a middle
                    // anchor starts it 12 left of the origin. The top is 8 above the origin, since
                    // the origin is the baseline and 0.8 of the size is counted as above it.
                    float w = FontSize * 0.6f * Value.Length;
                    float x = Anchor == "middle" ? Origin.X - w / 2 : Anchor == "end" ? Origin.X - w : Origin.X;
                    return new RectangleF(x, Origin.Y - FontSize * 0.8f, w, FontSize);
                }
                return Common.Helpers.BoundingBox.Bounds(Points);
            }
        }

        internal static RectangleF Union(RectangleF a, RectangleF b)
        {
            // A level or upright line has no height or width but counts.
            if (a == RectangleF.Empty) return b;
            if (b == RectangleF.Empty) return a;
            // Both Empty checks are needed because RectangleF.Union counts an Empty rectangle's
            // corner at (0,0): Empty with (10,10,5,5) would give (0,0,15,15).
            return RectangleF.Union(a, b);
        }

        /// <summary>The width and height the document root declares times scale; Empty when it declares none.</summary>
        internal static Size DeclaredSize(XmlElement root, float scale)
        {
            // Num drops only a "px" suffix, so any other unit fails to parse, reads as 0 and gives
            // Size.Empty. Example: width 800 and height 600 at scale 1.5 give 1200 by 900.
            float w = Num(root.GetAttribute("width")), h = Num(root.GetAttribute("height"));
            return w > 0 && h > 0 ? Size.Ceiling(new SizeF(w * scale, h * scale)) : Size.Empty;
        }

        /// <summary>
        /// From (0,0) to the declared size or else to the far corner of the parts, so that a bitmap
        /// of this size at scale 1 takes the whole picture.
        /// </summary>
        internal static Rectangle Extent(Size declared, List<RectangleF> parts)
        {
            if (!declared.IsEmpty) return new Rectangle(Point.Empty, declared);
            // Starting from 0 keeps (0,0) as the near corner, so parts at negative coordinates
            // fall outside and an empty list gives a 0 by 0 rectangle. Example: a far right edge
            // of 30.2 gives a width of 31.
            float right = 0, bottom = 0;
            foreach (RectangleF r in parts)
            {
                right = System.Math.Max(right, r.Right);
                bottom = System.Math.Max(bottom, r.Bottom);
            }
            return new Rectangle(0, 0, (int)System.Math.Ceiling(right), (int)System.Math.Ceiling(bottom));
        }

        /// <summary>Draws the geometry (not text) with the given fill and stroke.</summary>
        internal void Draw(Graphics g, View v, Color fill, Color stroke, float strokeWidth)
        {
            // Ovals draw straight from their mapped rectangle; the pen width is scaled to pixels
            // here with no lower limit.
            if (Kind == "circle" || Kind == "ellipse")
            {
                RectangleF r = v.Map(Oval);
                if (!fill.IsEmpty) using (var b = new SolidBrush(fill)) g.FillEllipse(b, r);
                if (!stroke.IsEmpty) using (var p = new Pen(stroke, strokeWidth * v.Scale)) g.DrawEllipse(p, r);
                return;
            }
            using (var path = new GraphicsPath())
            {
                for (int i = 0; i < Figures.Count; i++)
                {
                    // Each figure is mapped to pixels before it is tested, and a figure with fewer
                    // than two points is skipped, as it has no line to draw.
                    PointF[] pts = Array.ConvertAll(Figures[i], v.Map);
                    if (pts.Length < 2) continue;
                    // StartFigure keeps each figure apart, so a path with several moves gets no
                    // joining line between them, and CloseFigure joins only this figure's end to
                    // its start.
                    path.StartFigure();
                    path.AddLines(pts);
                    if (Closed[i]) path.CloseFigure();
                }
                // A line element is never filled, even when it has a fill colour; GDI+ fills open
                // figures of polylines and paths as if they were closed.
                if (!fill.IsEmpty && Kind != "line") using (var b = new SolidBrush(fill)) g.FillPath(b, path);
                // The pen is kept at least 0.1 pixel wide, so thin strokes still show when zoomed
                // far out.
                if (!stroke.IsEmpty) using (var p = new Pen(stroke, System.Math.Max(strokeWidth * v.Scale, 0.1f))) g.DrawPath(p, path);
            }
        }

        /// <summary>Draws a text at its origin (the baseline point, as in SVG).</summary>
        internal void DrawText(Graphics g, View v, string text, Color color, FontFamily family, PointF nudge)
        {
            // The font height in pixels; text under half a pixel high, empty text or an Empty
            // colour draws nothing.
            float px = FontSize * v.Scale;
            if (string.IsNullOrEmpty(text) || px < 0.5f || color.IsEmpty) return;
            // A family passed in belongs to the caller and is not disposed; only the one made here
            // from FontFamily is disposed, and a using on null does nothing.
            FontFamily own = family == null ? FamilyOf(FontFamily) : null;
            FontFamily ff = family ?? own;
            using (own)
            using (var font = new Font(ff, px, Bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel))
            using (var brush = new SolidBrush(color))
            {
                var style = font.Style;
                // DrawString puts the top of the text cell at y, so subtracting the ascent puts
                // the baseline at the origin. Example: ascent 1854 of an em height of 2048 at 20
                // pixels gives about 18.1 pixels.
                float ascent = px * ff.GetCellAscent(style) / ff.GetEmHeight(style);
                PointF o = v.Map(Origin);
                // Measured with the same GenericTypographic format that DrawString uses, so a
                // middle or end anchor matches the drawn width; the nudge is added after
                // anchoring, in pixels.
                float w = g.MeasureString(text, font, PointF.Empty, StringFormat.GenericTypographic).Width;
                float x = Anchor == "middle" ? o.X - w / 2 : Anchor == "end" ? o.X - w : o.X;
                g.DrawString(text, font, brush, x + nudge.X, o.Y - ascent + nudge.Y, StringFormat.GenericTypographic);
            }
        }

        internal static FontFamily FamilyOf(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                // Only the first name of a comma-separated list is tried, without quotes:
                // "'Arial', sans-serif" tries Arial. A family name that cannot be found throws
                // ArgumentException, and the generic sans-serif family is used instead.
                try { return new FontFamily(name.Split(',')[0].Trim().Trim('\'', '"')); }
                catch (ArgumentException) { }
            }
            return new FontFamily(System.Drawing.Text.GenericFontFamilies.SansSerif);
        }

        #region Loading

        /// <summary>
        /// Reads one XML element into a shape, or returns null when it is not a drawable element.
        /// Coordinates are multiplied by scale and moved by origin.
        /// </summary>
        internal static Shape Parse(XmlElement e, float scale, PointF origin, float textScale)
        {
            // n scales a length without moving it, as radii need; pt scales a position and then
            // moves it by origin.
            Func<string, float> n = a => Num(Attr(e, a)) * scale;
            Func<float, float, PointF> pt = (x, y) => new PointF(x * scale + origin.X, y * scale + origin.Y);
            var s = new Shape { Kind = e.LocalName };
            switch (s.Kind)
            {
                case "rect":
                    {
                        // The raw values go through pt, which scales them; the rectangle becomes
                        // one closed figure, clockwise from its top-left corner.
                        float x = Num(Attr(e, "x")), y = Num(Attr(e, "y")), w = Num(Attr(e, "width")), h = Num(Attr(e, "height"));
                        s.Add(true, pt(x, y), pt(x + w, y), pt(x + w, y + h), pt(x, y + h));
                        break;
                    }
                case "polygon":
                case "polyline":
                    {
                        float[] v = Numbers(Attr(e, "points"));
                        var pts = new List<PointF>();
                        // Values are taken in pairs, so an odd last number is ignored.
                        for (int i = 0; i + 1 < v.Length; i += 2) pts.Add(pt(v[i], v[i + 1]));
                        s.Add(s.Kind == "polygon", pts.ToArray());
                        break;
                    }
                case "line":
                    s.Add(false, pt(Num(Attr(e, "x1")), Num(Attr(e, "y1"))), pt(Num(Attr(e, "x2")), Num(Attr(e, "y2"))));
                    break;
                case "path":
                    s.ParsePath(Attr(e, "d"), pt);
                    break;
                case "circle":
                case "ellipse":
                    {
                        PointF c = pt(Num(Attr(e, "cx")), Num(Attr(e, "cy")));
                        // A circle's single r gives both radii.
                        float rx = s.Kind == "circle" ? n("r") : n("rx"), ry = s.Kind == "circle" ? n("r") : n("ry");
                        s.Oval = new RectangleF(c.X - rx, c.Y - ry, rx * 2, ry * 2);
                        break;
                    }
                case "text":
                    s.Origin = pt(Num(Attr(e, "x")), Num(Attr(e, "y")));
                    s.Value = e.InnerText.Trim();
                    // A missing font-size counts as 12 before scaling. Example: font-size "10px"
                    // with scale 2 and textScale 1.5 gives 30.
                    s.FontSize = (Attr(e, "font-size") == null ? 12f : Num(Attr(e, "font-size"))) * scale * textScale;
                    s.FontFamily = Attr(e, "font-family");
                    // Only the exact value "bold" counts, so a numeric weight such as 700 draws
                    // regular.
                    s.Bold = Attr(e, "font-weight") == "bold";
                    s.Anchor = Attr(e, "text-anchor") ?? "start";
                    break;
                default:
                    // Any other element name gives null, so callers can skip it.
                    return null;
            }
            return s;
        }

        private void Add(bool closed, params PointF[] points)
        {
            Figures.Add(points);
            Closed.Add(closed);
        }

        /// <summary>Path data with the straight commands M, L, H, V and Z, absolute or relative.</summary>
        private void ParsePath(string d, Func<float, float, PointF> pt)
        {
            // A missing d leaves the shape with no figures.
            if (d == null) return;
            var fig = new List<PointF>();
            float cx = 0, cy = 0, sx = 0, sy = 0;
            char cmd = 'M';
            int i = 0;
            // Stores the points gathered so far as an open figure, if there are any, and starts
            // the next one empty.
            Action flush = () => { if (fig.Count > 0) Add(false, fig.ToArray()); fig.Clear(); };
            while (i < d.Length)
            {
                char c = d[i];
                // e and E are not taken as commands, so an exponent letter is never read as one.
                if (char.IsLetter(c) && c != 'e' && c != 'E')
                {
                    cmd = c; i++;
                    if (cmd == 'Z' || cmd == 'z')
                    {
                        // Z stores the figure as closed and moves the current point back to where
                        // the subpath began.
                        if (fig.Count > 0) { Add(true, fig.ToArray()); fig.Clear(); }
                        cx = sx; cy = sy;
                    }
                    continue;
                }
                if (char.IsWhiteSpace(c) || c == ',') { i++; continue; }
                // A lower-case command reads its numbers relative to the current point.
                bool rel = char.IsLower(cmd);
                float a = ReadNumber(d, ref i);
                switch (char.ToUpperInvariant(cmd))
                {
                    case 'M':
                    case 'L':
                        {
                            float b = ReadNumber(d, ref i);
                            // Example: "m 10 10 20 0" moves to (10,10), and because the command
                            // then becomes l, the next pair draws a line to (30,10).
                            cx = rel ? cx + a : a; cy = rel ? cy + b : b;
                            if (char.ToUpperInvariant(cmd) == 'M')
                            {
                                // A move ends the previous figure, which is stored open, before it
                                // sets the new start point.
                                flush(); sx = cx; sy = cy;
                                cmd = rel ? 'l' : 'L';
                            }
                            break;
                        }
                    case 'H': cx = rel ? cx + a : a; break;
                    case 'V': cy = rel ? cy + a : a; break;
                    // Any other command, such as a curve, reads its numbers one by one and drops
                    // them, adding no points.
                    default: continue;
                }
                // H and V keep the other coordinate, so they add a point level with or upright
                // from the last one.
                fig.Add(pt(cx, cy));
            }
            // The last figure is stored open unless a Z has already closed it.
            flush();
        }

        private static float ReadNumber(string s, ref int i)
        {
            while (i < s.Length && (char.IsWhiteSpace(s[i]) || s[i] == ',')) i++;
            int start = i;
            // A sign is read only at the start or right after an exponent letter, so "10-5" reads
            // as 10 and then -5.
            if (i < s.Length && (s[i] == '-' || s[i] == '+')) i++;
            while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.' || s[i] == 'e' || s[i] == 'E'
                || ((s[i] == '-' || s[i] == '+') && (s[i - 1] == 'e' || s[i - 1] == 'E')))) i++;
            return Num(s.Substring(start, i - start));
        }

        internal static float Num(string s)
        {
            float f;
            if (s == null) return 0f;
            s = s.Trim();
            // A trailing "px" is dropped, and the invariant culture makes the decimal point always
            // a dot; text that does not parse gives 0.
            if (s.EndsWith("px")) s = s.Substring(0, s.Length - 2);
            return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f;
        }

        internal static float[] Numbers(string s)
        {
            if (s == null) return new float[0];
            // Splitting on commas and white space alike turns "1,2 3,4" into four numbers.
            string[] parts = s.Split(new[] { ' ', ',', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            return Array.ConvertAll(parts, Num);
        }

        /// <summary>
        /// An attribute, or the same property in the element's style attribute ("fill:#ff0000;...").
        /// </summary>
        internal static string Attr(XmlElement e, string name)
        {
            // An attribute of its own wins over the style attribute. Example: with style "fill:
            // red; stroke:none", the name stroke gives "none"; a name found in neither gives null.
            if (e.HasAttribute(name)) return e.GetAttribute(name);
            string style = e.GetAttribute("style");
            foreach (string decl in style.Split(';'))
            {
                int colon = decl.IndexOf(':');
                // A colon at the start is skipped, so a declaration with no property name is never
                // matched.
                if (colon > 0 && decl.Substring(0, colon).Trim() == name) return decl.Substring(colon + 1).Trim();
            }
            return null;
        }

        /// <summary>
        /// "#rgb", "#rrggbb", "#aarrggbb", "rgb(r,g,b)" or a colour name; "none" gives Color.Empty.
        /// A missing value gives the fallback.
        /// </summary>
        internal static Color ParseColor(string s, Color fallback)
        {
            if (s == null) return fallback;
            s = s.Trim();
            // An empty value gives Color.Empty, not the fallback; only null gives the fallback.
            if (s.Length == 0 || s == "none" || s == "transparent") return Color.Empty;
            if (s[0] == '#')
            {
                string h = s.Substring(1);
                // Three digits are doubled: "#f80" becomes "ff8800".
                if (h.Length == 3) h = new string(new[] { h[0], h[0], h[1], h[1], h[2], h[2] });
                int v;
                // Example: "ff0000" reads with an alpha byte of 0, so FromArgb(255, ...) makes it
                // opaque; eight digits keep their own alpha, as 80 in "80ff0000". Any length other
                // than eight is made opaque, and text that does not parse as hex gives the
                // fallback.
                if (int.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v))
                    return h.Length == 8 ? Color.FromArgb(v) : Color.FromArgb(255, Color.FromArgb(v));
                return fallback;
            }
            if (s.StartsWith("rgb("))
            {
                float[] c = Numbers(s.Substring(4).TrimEnd(')'));
                // The components are cut to whole numbers, and any count other than three gives
                // the fallback.
                if (c.Length == 3) return Color.FromArgb((int)c[0], (int)c[1], (int)c[2]);
                return fallback;
            }
            Color named = Color.FromName(s);
            // An unknown name gives a colour that is not a known colour, so the fallback is
            // returned.
            return named.IsKnownColor ? named : fallback;
        }

        /// <summary>
        /// False where the element says visibility="hidden" or display="none".
        /// </summary>
        internal static bool IsShown(XmlElement e)
        {
            // Attr gives null for a value that is missing, so an element with neither property is
            // shown.
            return Attr(e, "visibility") != "hidden" && Attr(e, "display") != "none";
        }

        #endregion
    }
}
