/*
 * Pairs reminder text with an optional sound file path and a filter key. SoundExists checks the
 * disk at every read, so a file removed later makes it false.
 */
using System.IO;

namespace RenviRen.GamePlay.Coworkers
{
    /// <summary>
    /// This item is a container for the TextMessage and SoundFile path.
    /// </summary>
    public class ReminderItem
    {
        public string FilterString
        { get; set; }
        public string Text
        { get; set; }
        public string SoundPath
        { get; set; }

        public ReminderItem(string filterString, string text, string soundPath)
        {
            this.FilterString = filterString;
            this.Text = text;
            this.SoundPath = soundPath;
        }
        public bool SoundExists
        {
            get
            {
                // An empty path short-circuits to false before the file system is touched.
                return (!string.IsNullOrEmpty(SoundPath)) && File.Exists(SoundPath);
            }
        }
        public override string ToString()
        {
            return Text;
        }
    }
}
