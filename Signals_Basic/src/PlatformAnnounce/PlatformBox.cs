/*
 * A horizontal scroller driven by its own Windows Forms timer. On each tick, the ScrollSheet moves
 * one step toward Target times the control's width. Speed sets the tick rate in ticks per second,
 * and Start and Pause turn the timer on and off.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Signals_Basic.PlatformAnnounce
{
    public partial class PlatformBox : UserControl
    {
        private const int DEFAULT_SPEED = 20; // number of sections per second
        private Timer timer;
        private Common.UI.ScrollSheet number;
        private int target;
        private int speed;
        private int totalSections;

        public PlatformBox()
        {
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            InitializeComponent();

            // The timer must exist before Speed is assigned, because the Speed setter writes
            // timer.Interval.
            timer = new Timer();
            timer.Tick += new EventHandler(timer_Tick);
            this.Speed = DEFAULT_SPEED;

            number = new Common.UI.ScrollSheet();
            Controls.Add(number);
            number.Size = this.Size;
        }

        ~PlatformBox()
        {
        }

        /// <summary>
        /// Disposes the timer and swallows any exception it throws.
        /// </summary>
        public void Unload()
        {
            try
            {
                timer.Dispose();
            }
            catch
            {
            }
        }

        private void timer_OnTick(object sender, EventArgs e)
        {
            PerformScroll();
        }

        public int Target
        {
            get { return target; }
            set { target = value; }
        }

        public int Speed
        {
            get { return speed; }
            set 
            { 
                speed = value;
                // The interval in milliseconds is rounded up: a speed of 20 gives 1000 / 20 = 50,
                // and a speed of 30 gives 33.3, which becomes 34.
                timer.Interval = (int)Math.Ceiling((double)1000 / this.Speed);
            }
        }

        public int TotalSections
        {
            get { return totalSections; }
            set { totalSections = value; }
        }

        public Image Image
        {
            get { return number.Image; }
            set { number.Image = value; }
        }

        /// <summary>
        /// This is true whenever the timer is stopped, including before Start is first called.
        /// </summary>
        public bool Paused
        {
            get { return !timer.Enabled; }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            PerformScroll();
        }

        private void PerformScroll()
        {
            // Whatever the distance, only one Forward or Reverse call is made per tick, so a
            // larger gap takes proportionally more ticks.
            int diff = (this.Target * this.Size.Width) - number.Position;

            if (diff > 0)
            {
                number.Forward();
            }
            else if (diff < 0)
            {
                number.Reverse();
            }
        }

        internal void Start()
        {
            timer.Start();
        }

        internal void Pause()
        {
            timer.Stop();
        }

        internal void Configure(int p)
        {
            number.Configure(p);
        }
    }
}
