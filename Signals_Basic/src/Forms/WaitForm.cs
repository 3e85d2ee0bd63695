/*
 * Shows a topmost progress window without a control box, centered on the parent's screen, with a
 * 0–1000 progress bar and a status label. Every update pumps the message queue with
 * Application.DoEvents so the window repaints while the caller's work runs.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Signals_Basic.Forms
{
    public partial class WaitForm : Form
    {
        public WaitForm(IWin32Window parent, bool showTitle)
        {
            InitializeComponent();
            if (!showTitle)
            {
                this.Text = " ";
            }
            ClearText();
            bar.Value = 0;
            StartPosition = FormStartPosition.Manual;
            Screen s = Screen.FromHandle(parent.Handle);
            // Centers within the working area of the parent's screen: a 1920-wide area at Left 0
            // with a 400-wide form gives Left = 760.
            this.Left = (Math.Abs((s.WorkingArea.Width - this.Width)) / 2) + s.WorkingArea.Left;
            this.Top = (Math.Abs((s.WorkingArea.Height - this.Height)) / 2) + s.WorkingArea.Top;
        }
        public void SetPosition(double value)
        {
            // Maps a fraction onto the bar's range and clamps it: with Minimum 0 and Maximum 1000,
            // 0.25 gives 250 and 1.5 gives 1000.
            bar.Value = Math.Min(bar.Maximum, Math.Max(bar.Minimum, (int)(value * (bar.Maximum - bar.Minimum) + bar.Minimum)));
            Application.DoEvents();
        }

        private void WaitForm_Paint(object sender, PaintEventArgs e)
        {
            Rectangle r = new Rectangle(0, 0, Width - 1, Height - 1);
            Brush b = new LinearGradientBrush(r, Color.FromArgb(242, 242, 242), Color.FromArgb(210, 210, 210), LinearGradientMode.Vertical);
            e.Graphics.FillRectangle(b, r);
        }

        public void SetText(string text)
        {
            infoLabel.Text = text;
            this.Invalidate();
            Application.DoEvents();
        }

        public void ClearText()
        {
            infoLabel.Text = string.Empty;
            this.Invalidate();
            Application.DoEvents();
        }
    }
}
