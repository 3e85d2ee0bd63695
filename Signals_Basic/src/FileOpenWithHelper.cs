using System;
using System.Diagnostics;
using System.IO;

namespace Signals_Basic
{
    /// <summary>
    /// Finds the program that opens web pages on this machine.
    /// </summary>
    internal static class FileOpenWithHelper
    {
        /// <summary>
        /// The path of the default browser: on Windows the command registered for http, elsewhere
        /// xdg-open found on the PATH; empty when none is found.
        /// </summary>
        public static string GetDefaultBrowser()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"http\shell\open\command"))
                {
                    string command = key == null ? null : key.GetValue(null) as string;
                    if (string.IsNullOrEmpty(command))
                    {
                        return "";
                    }
                    // The command reads like "C:\path\browser.exe" -osint -url "%1".
                    command = command.Trim();
                    if (command.StartsWith("\""))
                    {
                        return command.Substring(1, command.IndexOf('"', 1) - 1);
                    }
                    int space = command.IndexOf(' ');
                    return space < 0 ? command : command.Substring(0, space);
                }
            }
            string path = Environment.GetEnvironmentVariable("PATH") ?? "";
            foreach (string dir in path.Split(Path.PathSeparator))
            {
                string candidate = Path.Combine(dir, "xdg-open");
                if (File.Exists(candidate))
                {
                    return candidate;
                }
            }
            return "";
        }

        /// <summary>
        /// The name the program gives itself, else its file name.
        /// </summary>
        public static string AppName(string path)
        {
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(path);
            return string.IsNullOrEmpty(info.FileDescription) ? Path.GetFileNameWithoutExtension(path) : info.FileDescription;
        }
    }
}
