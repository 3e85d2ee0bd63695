/*
 * A user control that scrolls a vertical ScrollSheet toward a target section, moving one step on
 * each tick of an attached SimTimer. On every tick, PerformScroll compares the target offset
 * (Target times the control's height) with the sheet's current Position. It raises onScrollTick
 * when the section index under the sheet changes, then moves the sheet by a step that grows with
 * the remaining distance. Nothing moves until Timer is assigned. Configure sets both the target
 * and the sheet, while ConfigureCurrent sets only the sheet.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace Signals_Basic.PlatformAnnounce
{
    public partial class PlatformScroller : UserControl
    {
        private Common.UI.ScrollSheet scroll;
        /// <summary>
        /// Raised from PerformScroll with the newly reached section index, only when that index
        /// differs from the one last seen.
        /// </summary>
        public event OnScrollTick onScrollTick;
        private int target;
        private string description = "";
        private Common.Helpers.SimTimer timer;
        private int totalSections;
        private float previousIndex;

        public int Target
        {
            get { return target; }
            set { target = value; }
        }

        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                // The text is also copied onto the inner sheet's Name.
                scroll.Name = value;
            }
        }

        public void Configure(int index)
        {
            Target = index;
            scroll.Configure(index);
        }

        /// <summary>
        /// Unlike Configure, Target is left unchanged, so later ticks still scroll toward the old
        /// target.
        /// </summary>
        public void ConfigureCurrent(int index)
        {
            scroll.Configure(index);
        }

        public Common.Helpers.SimTimer Timer
        {
            get { return timer;}
            set 
            {
                // The handler is removed from the old timer before replacing it, so this control
                // is not driven by two timers at once; assigning null only detaches, because
                // RegisterTimer skips null.
                if (timer != null)
                {
                    timer.OnTick -= new Common.Helpers.SimTimerTick(timer_OnTick);
                    timer = value;
                    RegisterTimer(timer);
                }
                else
                {
                    timer = value;
                    RegisterTimer(timer);
                }

            }
        }

        private void RegisterTimer(Common.Helpers.SimTimer timer)
        {
            if (timer != null)
                timer.OnTick += new Common.Helpers.SimTimerTick(timer_OnTick);
        }

        private void timer_OnTick(object sender, EventArgs e)
        {
            PerformScroll();
        }

        public PlatformScroller()
        {
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            InitializeComponent();

            // The sheet is built after InitializeComponent, so the size it copies is the designer
            // size of 214 by 142, taken once here.
            scroll = new Common.UI.ScrollSheet();
            scroll.Orientation = System.Windows.Forms.Orientation.Vertical;
            Controls.Add(scroll);
            scroll.Size = this.Size;
        }

        ~PlatformScroller()
        {
        }

        public int TotalSections
        {
            get { return totalSections; }
            set { totalSections = value; }
        }

        public Image Image
        {
            get { return scroll.Image; }
            set { scroll.Image = value; }
        }

        public float PreviousIndex
        {
            get { return previousIndex; }
            set { previousIndex = value; }
        }

        private void PerformScroll()
        {
            // Example: Target 3 with height 142 gives an offset of 426; at Position 400, diff is
            // 26.
            int diff = (this.Target * this.Size.Height) - scroll.Position;
            // Floor is used when moving forward and ceiling otherwise: Position 400 / 142 = 2.82
            // gives index 2 going forward and 3 going back.
            float index = diff > 0 ? (float)Math.Floor((float)scroll.Position / (float)this.Size.Height) :
                (float)Math.Ceiling((float)scroll.Position / (float)this.Size.Height);

            //raise the tick for index change, mostly platform numbers.
            if (PreviousIndex != index && onScrollTick != null)
            {
                onScrollTick(this, (int)index);
            }
            // This is updated on every tick, so the event fires once per change and not on each
            // tick.
            PreviousIndex = index;

            // A larger step argument is used the further the sheet is from its target; diff 26
            // falls below 30 and calls Forward(10), while 30 or more calls Forward(20).
            if (diff > 0)
            {
                if (diff < 3)
                {
                    scroll.Forward();
                }
                else if (diff < 8)
                {
                    scroll.Forward(2);
                }
                else if (diff < 30)
                {
                    scroll.Forward(10);
                }
                else
                {
                    scroll.Forward(20);
                }
            }
            else if (diff < 0)
            {
                // These bands mirror the forward ones: diff -26 calls Reverse(10), and -30 or
                // below calls Reverse(20).
                if (diff > -3)
                {
                    scroll.Reverse();
                }
                else if (diff > -8)
                {
                    scroll.Reverse(2);
                }
                else if (diff > -30)
                {
                    scroll.Reverse(10);
                }
                else
                {
                    scroll.Reverse(20);
                }
            }
        }
    }

}
