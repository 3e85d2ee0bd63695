using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Common.Helpers
{
    /// <summary>
    /// String helpers; most are extension methods so that callers may write either
    /// StringHelper.X(s) or s.X().
    /// </summary>
    public static class StringHelper
    {
        [Flags]
        public enum MetricizeOptions
        {
            None = 0,
            /// <summary>Never scales to the milliard (G) unit; large values stay in M.</summary>
            SuppressYards = 1
        }

        /// <summary>"HENGELO OOST" gives "Hengelo Oost".</summary>
        public static string TitleCase(this string text)
        {
            if (text == null) return null;
            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(text.ToLowerInvariant());
        }

        /// <summary>Builds a macro table from name/value pairs: Macro("TRAIN", id, "STACK", name).</summary>
        public static Dictionary<string, string> Macro(params string[] namesAndValues)
        {
            if (namesAndValues.Length % 2 != 0) throw new ArgumentException("Macros come in name/value pairs.", "namesAndValues");
            Dictionary<string, string> macros = new Dictionary<string, string>();
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                macros[namesAndValues[i]] = namesAndValues[i + 1];
            }
            return macros;
        }

        /// <summary>Replaces every macro name in the text by its value, longest names first.</summary>
        public static string MacroReplace(string text, Dictionary<string, string> macros)
        {
            if (text == null || macros == null) return text;
            List<string> names = new List<string>(macros.Keys);
            names.Sort((a, b) => b.Length.CompareTo(a.Length));
            foreach (string name in names)
            {
                text = text.Replace(name, macros[name] ?? string.Empty);
            }
            return text;
        }

        /// <summary>Splits at semicolons; tokens are trimmed and empty ones left out.</summary>
        public static List<string> TokenizeSemiColon(string text)
        {
            List<string> tokens = new List<string>();
            if (text == null) return tokens;
            foreach (string token in text.Split(';'))
            {
                string t = token.Trim();
                if (t.Length > 0) tokens.Add(t);
            }
            return tokens;
        }

        /// <summary>Breaks the text into lines of at most width characters, at spaces where it can.</summary>
        public static string Wrap(string text, int width)
        {
            if (text == null || width < 1) return text;
            StringBuilder result = new StringBuilder();
            StringBuilder line = new StringBuilder();
            foreach (string word in text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string rest = word;
                while (rest.Length > 0)
                {
                    int room = width - (line.Length == 0 ? 0 : line.Length + 1);
                    if (rest.Length <= room)
                    {
                        if (line.Length > 0) line.Append(' ');
                        line.Append(rest);
                        rest = string.Empty;
                    }
                    else if (line.Length > 0)
                    {
                        result.Append(line).Append('\n');
                        line.Length = 0;
                    }
                    else
                    {
                        result.Append(rest.Substring(0, width)).Append('\n');
                        rest = rest.Substring(width);
                    }
                }
            }
            result.Append(line);
            return result.ToString();
        }

        /// <summary>Joins the lines of a wrapped text again with spaces.</summary>
        public static string Unwrap(string text)
        {
            if (text == null) return null;
            return text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
        }

        /// <summary>Parses "X,Y" (integers).</summary>
        public static bool TryParsePoint(string text, ref Point point)
        {
            if (text == null) return false;
            string[] parts = text.Split(',');
            int x, y;
            if (parts.Length != 2
                || !int.TryParse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out x)
                || !int.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out y))
            {
                return false;
            }
            point = new Point(x, y);
            return true;
        }

        /// <summary>Parses "X,Y,Width,Height" (integers).</summary>
        public static bool ParseRectString(string text, ref Rectangle rect)
        {
            string[] parts = text.Split(',');
            if (parts.Length != 4) return false;
            int[] v = new int[4];
            for (int i = 0; i < 4; i++)
            {
                if (!int.TryParse(parts[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v[i])) return false;
            }
            rect = new Rectangle(v[0], v[1], v[2], v[3]);
            return true;
        }

        /// <summary>True for a non-empty text of digits only.</summary>
        public static bool IsNumeric(this string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            foreach (char c in text)
            {
                if (c < '0' || c > '9') return false;
            }
            return true;
        }

        /// <summary>The digits of the text, in order.</summary>
        public static string StripNonNumeric(string text)
        {
            if (text == null) return null;
            StringBuilder digits = new StringBuilder();
            foreach (char c in text)
            {
                if (c >= '0' && c <= '9') digits.Append(c);
            }
            return digits.ToString();
        }

        /// <summary>Index of the first letter, or the length when there is none ("12a" gives 2).</summary>
        public static int FirstIndexOfAlpha(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (char.IsLetter(text[i])) return i;
            }
            return text.Length;
        }

        /// <summary>5 gives "+5", -5 gives "-5", 0 gives "0".</summary>
        public static string PlusMinus(int value)
        {
            return value > 0 ? "+" + value : value.ToString(CultureInfo.InvariantCulture);
        }

        public static string StripXMLComments(string xml)
        {
            if (xml == null) return null;
            return Regex.Replace(xml, "<!--.*?-->", string.Empty, RegexOptions.Singleline);
        }

        public static bool IsGuid(this string text)
        {
            Guid guid;
            return text != null && Guid.TryParse(text, out guid);
        }

        public static bool IsEmptyGuid(string text)
        {
            Guid guid;
            return text != null && Guid.TryParse(text, out guid) && guid == Guid.Empty;
        }

        /// <summary>Inserts a hyphen after every group of groupSize characters: ("123456", 2) gives "12-34-56".</summary>
        public static string Hyphenate(this string text, int groupSize)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (i > 0 && i % groupSize == 0) result.Append('-');
                result.Append(text[i]);
            }
            return result.ToString();
        }

        public static string DeHyphenate(this string text)
        {
            return text == null ? null : text.Replace("-", string.Empty);
        }

        /// <summary>True for a dotted IPv4 address of four numbers 0-255.</summary>
        public static bool IsValidIP(this string text)
        {
            IPAddress address;
            return text != null && text.Split('.').Length == 4 && IPAddress.TryParse(text, out address)
                && address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork;
        }

        /// <summary>Keeps letters, digits, spaces and _ - . of a user name, trimmed.</summary>
        public static string SanitizeUsername(this string text)
        {
            if (text == null) return string.Empty;
            StringBuilder result = new StringBuilder();
            foreach (char c in text)
            {
                if (char.IsLetterOrDigit(c) || c == ' ' || c == '_' || c == '-' || c == '.') result.Append(c);
            }
            return result.ToString().Trim();
        }

        /// <summary>The text cut to at most maxLength characters, ending in "..." when it was cut.</summary>
        public static string Shorten(string text, int maxLength)
        {
            if (text == null || text.Length <= maxLength) return text;
            return text.Substring(0, Math.Max(0, maxLength - 3)) + "...";
        }

        /// <summary>
        /// A duration with the given unit suffixes, largest units first and zero units left out:
        /// 1 day 2 h 5 s with ("d","h","m","s") gives "1d 2h 5s".
        /// </summary>
        public static string ToFriendlyTime(TimeSpan span, string days, string hours, string minutes, string seconds)
        {
            List<string> parts = new List<string>();
            if (span.Days > 0) parts.Add(span.Days + days);
            if (span.Hours > 0) parts.Add(span.Hours + hours);
            if (span.Minutes > 0) parts.Add(span.Minutes + minutes);
            if (span.Seconds > 0 || parts.Count == 0) parts.Add(span.Seconds + seconds);
            return string.Join(" ", parts);
        }

        /// <summary>A byte count for people: 512 gives "512 B", 1536 gives "1.5 KB", 3145728 gives "3 MB".</summary>
        public static string ToBytes(this long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double v = bytes;
            int unit = 0;
            while (Math.Abs(v) >= 1024 && unit < units.Length - 1)
            {
                v /= 1024;
                unit++;
            }
            return v.ToString(unit == 0 ? "0" : "0.#", CultureInfo.InvariantCulture) + " " + units[unit];
        }

        /// <summary>1234 gives "1.2k", 99000 gives "99k", 2500000 gives "2.5M".</summary>
        public static string Metricize(this int value, MetricizeOptions options = MetricizeOptions.None)
        {
            double v = value;
            string[] units = { "", "k", "M", "G" };
            int unit = 0;
            int maxUnit = (options & MetricizeOptions.SuppressYards) != 0 ? 2 : 3;
            while (Math.Abs(v) >= 1000 && unit < maxUnit)
            {
                v /= 1000;
                unit++;
            }
            string format = unit == 0 || Math.Abs(v) >= 10 ? "0" : "0.#";
            return v.ToString(format, CultureInfo.InvariantCulture) + units[unit];
        }
    }
}
