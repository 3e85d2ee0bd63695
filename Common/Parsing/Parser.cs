using System.Collections.Generic;
using System.Text;

namespace Common.Parsing
{
    public static class Parser
    {
        /// <summary>
        /// Splits a comma-separated resource into rows of fields, one row per non-blank line.
        /// A comma inside double quotes does not split; the quotes stay in the field (callers trim
        /// them with Trim('"')), and fields are otherwise returned as written.
        /// </summary>
        public static List<List<string>> ParseCommaSeparatedResource(string resource)
        {
            List<List<string>> rows = new List<List<string>>();
            if (resource == null) return rows;
            foreach (string line in resource.Split(new[] { "\r\n", "\n", "\r" }, System.StringSplitOptions.None))
            {
                if (line.Trim().Length == 0) continue;
                List<string> fields = new List<string>();
                StringBuilder field = new StringBuilder();
                bool quoted = false;
                foreach (char c in line)
                {
                    if (c == '"') quoted = !quoted;
                    if (c == ',' && !quoted)
                    {
                        fields.Add(field.ToString());
                        field.Length = 0;
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                fields.Add(field.ToString());
                rows.Add(fields);
            }
            return rows;
        }
    }
}
