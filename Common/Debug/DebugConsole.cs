using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Common.Debug
{
    /// <summary>
    /// A log view docked into a host control: each Write adds a time-stamped line coloured by its
    /// severity, and optionally appends it to a log file.
    /// </summary>
    public class DebugConsole
    {
        private readonly RichTextBox box;
        private readonly Color textColor;
        private readonly Color warningColor;
        private readonly Color errorColor;
        private readonly string logPath;

        public DebugConsole(Control host, DockStyle dock, Color backColor, Color textColor, Color warningColor, Color errorColor, bool verbose, string logPath)
        {
            this.textColor = textColor;
            this.warningColor = warningColor;
            this.errorColor = errorColor;
            this.logPath = logPath;
            Verbose = verbose;
            box = new RichTextBox();
            box.Dock = dock;
            box.ReadOnly = true;
            box.BackColor = backColor;
            box.ForeColor = textColor;
            box.Font = new Font(FontFamily.GenericMonospace, 8f);
            host.Controls.Add(box);
        }

        /// <summary>When false, Debug and Detail messages are left out.</summary>
        public bool Verbose { get; set; }

        public void Write(string text, Severity severity)
        {
            if (!Verbose && severity <= Severity.DEBUG) return;
            string line = "[" + DateTime.Now.ToString("HH:mm:ss") + "] " + severity + ": " + text;
            if (logPath != null) File.AppendAllText(logPath, line + Environment.NewLine);
            if (box.IsDisposed) return;
            if (box.InvokeRequired)
            {
                box.BeginInvoke(new Action(() => Append(line, severity)));
            }
            else
            {
                Append(line, severity);
            }
        }

        private void Append(string line, Severity severity)
        {
            if (box.IsDisposed) return;
            box.SelectionStart = box.TextLength;
            box.SelectionLength = 0;
            box.SelectionColor = severity >= Severity.SEVERE ? errorColor : severity >= Severity.Issue ? warningColor : textColor;
            box.AppendText(line + Environment.NewLine);
            box.ScrollToCaret();
        }

        /// <summary>Shows the console when it is hidden and hides it when it is shown; its host stays.</summary>
        public void Toggle()
        {
            box.Visible = !box.Visible;
        }

        /// <summary>Clears the lines written so far.</summary>
        public void Cleanup()
        {
            if (!box.IsDisposed) box.Clear();
        }
    }
}
