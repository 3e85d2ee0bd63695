using System.Drawing;
using System.Windows.Forms;

namespace Signals_Basic.Forms
{
    /// <summary>
    /// A small slider window for the sound volume, 0 to 100; it closes when it loses focus.
    /// </summary>
    public class Volume : Form
    {
        private readonly TrackBar bar = new TrackBar();

        public Volume(int volume)
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            ClientSize = new Size(200, 45);
            bar.Minimum = 0;
            bar.Maximum = 100;
            bar.TickFrequency = 10;
            bar.Value = System.Math.Max(0, System.Math.Min(100, volume));
            bar.Dock = DockStyle.Fill;
            Controls.Add(bar);
            Deactivate += delegate { Close(); };
        }

        public int Vol
        {
            get { return bar.Value; }
        }
    }
}
