using System.Drawing;
using System.Windows.Forms;
using Common.Helpers;

namespace Signals_Basic
{
    /// <summary>
    /// The network console window: its panel hosts the DebugConsole that shows the multiplayer
    /// log. Closing it only hides it, so the log is kept.
    /// </summary>
    public class UserConsole : Form
    {
        public Panel debugPanel;

        public UserConsole(LocalizationAgent loc)
        {
            Text = "Network Console";
            ClientSize = new Size(600, 300);
            debugPanel = new Panel();
            debugPanel.Dock = DockStyle.Fill;
            Controls.Add(debugPanel);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}
