using System;
using System.Collections.Generic;
using System.Globalization;
using Common.Parsing;

namespace Common.Helpers
{
    /// <summary>
    /// The texts of the user interface by number, in the chosen language. The language table is
    /// comma-separated: a header "id,en,nl,de" (any languages, in any order), then one row per
    /// text: 2003,"English text","Dutch text","German text". A text missing in the chosen language
    /// comes from the fallback the caller passes, else from the English column.
    /// </summary>
    public class LocalizationAgent
    {
        private const string DefaultLanguage = "en";
        private readonly Dictionary<string, Dictionary<uint, string>> columns =
            new Dictionary<string, Dictionary<uint, string>>(StringComparer.OrdinalIgnoreCase);

        public LocalizationAgent(string languageTable, string language)
        {
            Language = string.IsNullOrEmpty(language) ? DefaultLanguage : language;
            List<List<string>> rows = Parser.ParseCommaSeparatedResource(languageTable);
            if (rows.Count == 0) return;
            List<string> header = rows[0];
            for (int r = 1; r < rows.Count; r++)
            {
                uint id = uint.Parse(rows[r][0].Trim(), CultureInfo.InvariantCulture);
                for (int c = 1; c < rows[r].Count && c < header.Count; c++)
                {
                    string text = Unquote(rows[r][c]);
                    if (text.Length == 0) continue;
                    Dictionary<uint, string> texts;
                    if (!columns.TryGetValue(header[c].Trim(), out texts))
                    {
                        texts = new Dictionary<uint, string>();
                        columns.Add(header[c].Trim(), texts);
                    }
                    texts[id] = text;
                }
            }
        }

        /// <summary>The language code the texts are given in, e.g. "en", "nl", "de".</summary>
        public string Language { get; private set; }

        public string Get(uint id)
        {
            return Get(id, (string)null);
        }

        public string Get(uint id, string fallback)
        {
            string text;
            if (TryGet(Language, id, out text)) return text;
            if (fallback != null) return fallback;
            if (TryGet(DefaultLanguage, id, out text)) return text;
            return "#" + id.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The text with its macros (see StringHelper.Macro) filled in.</summary>
        public string Get(uint id, Dictionary<string, string> macros)
        {
            return StringHelper.MacroReplace(Get(id), macros);
        }

        private bool TryGet(string language, uint id, out string text)
        {
            Dictionary<uint, string> texts;
            text = null;
            return columns.TryGetValue(language, out texts) && texts.TryGetValue(id, out text);
        }

        /// <summary>"say ""hi""" gives: say "hi".</summary>
        private static string Unquote(string field)
        {
            field = field.Trim();
            if (field.Length >= 2 && field[0] == '"' && field[field.Length - 1] == '"')
            {
                field = field.Substring(1, field.Length - 2).Replace("\"\"", "\"");
            }
            return field;
        }
    }
}
