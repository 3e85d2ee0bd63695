using System;
using System.Collections.Generic;
using System.Globalization;

namespace Common.Serialization
{
    /// <summary>
    /// Lists of numbers kept in one setting string, separated by commas.
    /// </summary>
    public static class CommonConversions
    {
        public static string SerializeInt(IEnumerable<int> values)
        {
            List<string> parts = new List<string>();
            foreach (int v in values)
            {
                parts.Add(v.ToString(CultureInfo.InvariantCulture));
            }
            return string.Join(",", parts.ToArray());
        }

        /// <summary>
        /// The numbers of a string written by SerializeInt; none for an empty string.
        /// </summary>
        public static int[] DeserializeInt(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new int[0];
            }
            string[] parts = text.Split(',');
            int[] values = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                values[i] = int.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
            }
            return values;
        }
    }
}
