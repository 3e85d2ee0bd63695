using System;
using System.Collections.Generic;

namespace Common.Helpers
{
    /// <summary>The last few texts a user entered, newest first, kept in one setting string.</summary>
    public class RecentText
    {
        private const int MaxItems = 10;
        private const char Separator = '|';

        public RecentText(string serialized)
        {
            Text = new List<string>();
            if (string.IsNullOrEmpty(serialized)) return;
            foreach (string item in serialized.Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!Text.Contains(item) && Text.Count < MaxItems) Text.Add(item);
            }
        }

        public List<string> Text { get; private set; }

        /// <summary>Puts the text first, dropping an older copy and the oldest beyond the limit.</summary>
        public void Add(string text)
        {
            Text.Remove(text);
            Text.Insert(0, text);
            if (Text.Count > MaxItems) Text.RemoveRange(MaxItems, Text.Count - MaxItems);
        }

        public string AsSerialized()
        {
            return string.Join(Separator.ToString(), Text);
        }
    }
}
