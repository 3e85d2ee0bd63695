/*
 * Parse turns a source string into numbered texts, kept in source order in one list that the other
 * methods read, so Parse has to run before TryGetTextIndex or Render return anything.
 * TryGetTextIndex gives the plain lines of one text, with the bold stars removed. Render draws
 * every text, number first, into a new bitmap sized to fit all lines.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace Common.Parsing
{
    /// <summary>
    /// A scroll of numbered texts. A line "[12]" starts text number 12; the lines after it, up to
    /// the next number, are that text. A line starting with "*" is drawn bold (without the star).
    /// </summary>
    public class SimpleRichText
    {
        private readonly float lineHeight;
        /// <summary>
        /// A list of pairs rather than a dictionary, so a repeated number is kept twice:
        /// TryGetTextIndex returns the first one, while Render draws both.
        /// </summary>
        private readonly List<KeyValuePair<int, List<string>>> texts = new List<KeyValuePair<int, List<string>>>();

        public SimpleRichText(float lineHeight)
        {
            this.lineHeight = lineHeight;
        }

        public void Parse(string source)
        {
            // Each Parse replaces what an earlier call read.
            texts.Clear();
            if (source == null) return;
            List<string> current = null;
            foreach (string raw in source.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
            {
                // Trailing spaces or a stray carriage return are dropped, so "[12]  " still counts
                // as a number line.
                string line = raw.TrimEnd();
                int number;
                // For "[12]" the Substring is "12", which parses to 12. "[]" gives an empty
                // string, which fails to parse, so that line is kept as text. "[-3]" parses to -3,
                // because NumberStyles.Integer allows a sign.
                if (line.StartsWith("[") && line.EndsWith("]")
                    && int.TryParse(line.Substring(1, line.Length - 2), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                {
                    current = new List<string>();
                    texts.Add(new KeyValuePair<int, List<string>>(number, current));
                }
                else if (current != null)
                {
                    // Lines before the first number line have no text to join and are dropped.
                    current.Add(line);
                }
            }
        }

        /// <summary>Puts the lines of text number index into lines; false when there is no such text.</summary>
        public bool TryGetTextIndex(int index, ref string[] lines)
        {
            foreach (KeyValuePair<int, List<string>> text in texts)
            {
                if (text.Key == index)
                {
                    // TrimStart removes every leading star, so "**a" comes back as "a"; Render
                    // strips only one star.
                    lines = text.Value.ConvertAll(l => l.TrimStart('*')).ToArray();
                    return true;
                }
            }
            return false;
        }

        /// <summary>Draws the whole scroll, black on white, each text under its number.</summary>
        public Bitmap Render()
        {
            List<KeyValuePair<string, bool>> lines = new List<KeyValuePair<string, bool>>();
            foreach (KeyValuePair<int, List<string>> text in texts)
            {
                // Each text's number is drawn as a bold heading line.
                lines.Add(new KeyValuePair<string, bool>(text.Key.ToString(CultureInfo.InvariantCulture), true));
                foreach (string line in text.Value)
                {
                    bool bold = line.StartsWith("*");
                    lines.Add(new KeyValuePair<string, bool>(bold ? line.Substring(1) : line, bold));
                }
            }
            // The font is sized to 0.7 of the line height; for example, a lineHeight of 20 gives
            // 14-pixel letters.
            using (Font regular = new Font(FontFamily.GenericSansSerif, lineHeight * 0.7f, GraphicsUnit.Pixel))
            using (Font bold = new Font(regular, FontStyle.Bold))
            {
                float width = 1;
                // This 1x1 bitmap only provides a Graphics for measuring, because the real size is
                // not known until every line has been measured.
                using (Bitmap probe = new Bitmap(1, 1))
                using (Graphics measure = Graphics.FromImage(probe))
                {
                    foreach (KeyValuePair<string, bool> line in lines)
                    {
                        width = Math.Max(width, measure.MeasureString(line.Key, line.Value ? bold : regular).Width);
                    }
                }
                // For example, 3 lines at a lineHeight of 20 make the bitmap 60 pixels tall; an
                // empty scroll still gets a height of 1.
                Bitmap result = new Bitmap((int)Math.Ceiling(width), Math.Max(1, (int)Math.Ceiling(lines.Count * lineHeight)));
                using (Graphics g = Graphics.FromImage(result))
                {
                    g.Clear(Color.White);
                    for (int i = 0; i < lines.Count; i++)
                    {
                        g.DrawString(lines[i].Key, lines[i].Value ? bold : regular, Brushes.Black, 0, i * lineHeight);
                    }
                }
                // The caller owns and must dispose the bitmap; the fonts are disposed when this
                // block ends.
                return result;
            }
        }
    }
}
