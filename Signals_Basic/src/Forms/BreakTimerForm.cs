/*
 * Runs a break countdown dialog and reports the user's choice through DialogResult. The
 * constructor stores the span and the critical flag, then shows the first question with its
 * buttons. Clicking use toilet starts a one-second timer. Each tick takes a second off the span,
 * refreshes the mm:ss label and switches to the in-washroom view, adding the rush button after
 * more than five ticks and the OK button once the span is zero. Every closing button sets
 * AllowClose first, since FormClosing cancels user closes otherwise.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Signals_Basic.Forms
{
    public partial class BreakTimerForm : Form
    {
        TimeSpan currentSpan = TimeSpan.Zero;

        public TimeSpan CurrentSpan
        {
            get { return currentSpan; }
            private set { currentSpan = value; }
        }

        /// <summary>
        /// Set once in the constructor and read only by SetInitialButtons to choose between the wet
        /// pants and hold it options.
        /// </summary>
        private bool Critical { get; set; }

        public BreakTimerForm(TimeSpan span, bool critical)
        {
            InitializeComponent();

            // A Windows Forms timer raises Tick on the UI thread, so its handler can change
            // controls directly; it is not started until use toilet is clicked.
            timer = new Timer();
            timer.Interval = 1000;
            timer.Tick += new EventHandler(timer_Tick);

            CurrentSpan = span;
            Critical = critical;

            SetInitialButtons();
            SetTimeLabel();
        }


        private void SetInitialButtons()
        {
            // Suspending both flow panels batches the visibility changes so each panel lays out
            // once, on resume.
            buttonsPanel.SuspendLayout();
            labelPanel.SuspendLayout();

            if (Critical)
            {
                wetPantsButton.Visible = true;
                useToiletButton.Visible = true;
                okButton.Visible = false;
                holdItButton.Visible = false;
            }
            else
            {
                wetPantsButton.Visible = false;
                useToiletButton.Visible = true;
                okButton.Visible = false;
                holdItButton.Visible = true;
            }

            peeQuestionLabel.Visible = true;
            inWashroomLabel.Visible = false;

            labelPanel.ResumeLayout();
            buttonsPanel.ResumeLayout();
        }

        private void SetFormState()
        {
            buttonsPanel.SuspendLayout();
            labelPanel.SuspendLayout();

            // The zero branch leaves only OK visible. The other branch hides the question buttons
            // and shows the in-washroom label.
            if (CurrentSpan == TimeSpan.Zero)
            {
                peeQuestionLabel.Visible = false;
                inWashroomLabel.Visible = false;
                wetPantsButton.Visible = false;
                useToiletButton.Visible = false;
                rushButton.Visible = false;

                okButton.Visible = true;
                holdItButton.Visible = false;
            }
            else
            {
                // Rush is only ever made visible here, never hidden outside the zero branch, so
                // once shown it stays.
                if (currentWaitTime > 5)
                {
                    rushButton.Visible = true;
                }

                peeQuestionLabel.Visible = false;
                inWashroomLabel.Visible = true;
                wetPantsButton.Visible = false;
                useToiletButton.Visible = false;

                okButton.Visible = false;
                holdItButton.Visible = false;
            }

            labelPanel.ResumeLayout();
            buttonsPanel.ResumeLayout();
        }

        private Timer timer;
        private long currentWaitTime;

        void timer_Tick(object sender, EventArgs e)
        {
            // TicksPerMillisecond times 1000 is one second of ticks, matching the interval.
            CurrentSpan = CurrentSpan.Subtract(new TimeSpan(TimeSpan.TicksPerMillisecond * timer.Interval));

            // A span of whole seconds lands on exactly zero on one tick, showing OK, and is
            // clamped and stopped on the next tick when it goes negative.
            if (CurrentSpan.TotalSeconds < 0)
            {
                CurrentSpan = TimeSpan.Zero;
                timer.Stop();
            }

            // Integer division adds 1 per tick, so the wait count is in whole seconds.
            currentWaitTime += timer.Interval / 1000;
            SetTimeLabel();
            SetFormState();
        }

        private void SetTimeLabel()
        {
            // Minutes and Seconds are components, not totals, so a span of 1:05:30 shows as 05:30.
            label.Text = CurrentSpan.Minutes.ToString("00") + ":" + CurrentSpan.Seconds.ToString("00");
        }

        private void BreakTimerForm_Paint(object sender, PaintEventArgs e)
        {
            Rectangle r = new Rectangle(0, 0, this.Width - 1, this.Height - 1);
            Brush b = new LinearGradientBrush(r, Color.FromArgb(242, 242, 242), Color.FromArgb(210, 210, 210), LinearGradientMode.Vertical);
            e.Graphics.FillRectangle(b, r);
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // AllowClose is set before DialogResult, which closes a modal form at once
            // under Mono, so FormClosing lets the close through.
            AllowClose = true;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void wetPantsButton_Click(object sender, EventArgs e)
        {
            AllowClose = true;
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void BreakTimerForm_Shown(object sender, EventArgs e)
        {
        }

        private void BreakTimerForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The timer is owned by this form and released on close.
            timer.Dispose();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            AllowClose = true;
            DialogResult = DialogResult.No;
            Close();
        }

        private void rushButton_Click(object sender, EventArgs e)
        {
            AllowClose = true;
            DialogResult = DialogResult.Abort;
            Close();
        }

        private void useToiletButton_Click(object sender, EventArgs e)
        {
            // The timer may also be started with a zero span, in which case SetFormState shows OK
            // at once.
            timer.Start();
            SetFormState();
        }

        /// <summary>
        /// This is public, so code that owns the dialog can also set it to let a close through.
        /// </summary>
        public bool AllowClose { get; set; }
        private void BreakTimerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only user-initiated closes are blocked; closes from code or the system still go
            // through.
            if (e.CloseReason == CloseReason.UserClosing && !AllowClose)
                e.Cancel = true;
        }
    }
}
