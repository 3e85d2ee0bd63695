namespace Signals_Basic
{
    /// <summary>
    /// Writes the user settings to disk.
    /// </summary>
    internal class SettingsSaver
    {
        public void Save()
        {
            Properties.Settings.Default.Save();
        }
    }
}
