using System.Collections.Generic;
using System.IO;

namespace Common.Multiplayer
{
    /// <summary>
    /// Banned players, by user name and address; stored one "name;address" line each.
    /// </summary>
    public class BanList
    {
        private readonly List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();

        public void Add(string username, string address)
        {
            if (!ContainsAddress(address))
                entries.Add(new KeyValuePair<string, string>(username ?? "", address));
        }

        public bool ContainsAddress(string address)
        {
            return entries.Exists(e => e.Value == address);
        }

        /// <summary>
        /// Reads the list from the file; a missing file leaves it empty.
        /// </summary>
        public void Load(string path)
        {
            entries.Clear();
            if (!File.Exists(path))
                return;
            foreach (string line in File.ReadAllLines(path))
            {
                int split = line.LastIndexOf(';');
                if (split >= 0)
                    Add(line.Substring(0, split), line.Substring(split + 1).Trim());
            }
        }

        public void Save(string path)
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> e in entries)
                lines.Add(e.Key + ";" + e.Value);
            File.WriteAllLines(path, lines.ToArray());
        }
    }
}
