/*
 * Animates a vertical ScrollSheet toward a target section, one step per tick of an attached
 * SimTimer, with each section one control height tall. Each tick computes the remaining pixel
 * distance, reports the current section through onScrollTick when it changes, and moves the sheet
 * by a step that shrinks as the target nears. Configure sets both the target and the sheet; the
 * Timer setter moves the tick subscription.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Common.Helpers;
using Common.UI;

namespace Signals_Basic.PlatformAnnounce
{
    public class PlatformScroller : UserControl
    {
        private ScrollSheet scroll;

        public event OnScrollTick onScrollTick;

        /// <summary>
        /// Section index the sheet scrolls toward; the goal position is Target × control height.
        /// </summary>
        private int target;

        private SimTimer timer;
        public int Target { get { return target; } set { target = value; } }

        private string description = "";
        /// <summary>
        /// Also copied into the sheet's Name.
        /// </summary>
        public string Description { get { return description; } set { description = value; scroll.Name = value; } }


        public void Configure(int index)
        {
            Target = index;
            scroll.Configure(index);
        }

        /// <summary>
        /// Leaves Target unchanged, so the following ticks still move toward the previous Target.
        /// </summary>
        public void ConfigureCurrent(int index)
        {
            scroll.Configure(index);
        }

        public SimTimer Timer
        {
            get
            {
                return timer;
            }
            set
            {
                // Unsubscribes from the old timer first, so ticks from it no longer scroll this
                // control; a null value just drops the subscription.
                if (timer != null)
                {
                    timer.OnTick -= timer_OnTick;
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

        private void RegisterTimer(SimTimer timer)
        {
            if (timer != null)
            {
                timer.OnTick += timer_OnTick;
            }
        }

        private void timer_OnTick(object sender, EventArgs e)
        {
            PerformScroll();
        }

        public PlatformScroller()
        {
            AutoScaleMode = AutoScaleMode.None;

            InitializeComponent();

            scroll = new ScrollSheet();

            scroll.Orientation = Orientation.Vertical;

            Controls.Add(scroll);

            // The sheet is sized once, to the control's size at construction.
            scroll.Size = this.Size;
        }
        ~PlatformScroller()
        {
        }

        private int totalSections = 0;
        public int TotalSections
        {
            get
            {
                return totalSections;
            }
            set
            {
                totalSections = value;
            }
        }

        public Image Image
        {
            get
            {
                return scroll.Image;
            }
            set
            {
                scroll.Image = value;
            }
        }

        /// <summary>
        /// Starts at -1 so that the first tick's index differs from it and raises onScrollTick.
        /// </summary>
        float previousIndex = -1;
        public float PreviousIndex { get { return previousIndex; } set { previousIndex = value; } }

        private void PerformScroll()
        {
            // Remaining distance in pixels: with height 142, Target 2 and Position 200, it is 84,
            // and currentIndex is floor(200/142) = 1.
            int scrollPosition = Target * this.Size.Height - scroll.Position;
            float currentIndex;
            // Floor when moving forward and ceiling when moving back. The reported index stays on
            // the section being left until the sheet reaches the next boundary.
            if (scrollPosition > 0)
                currentIndex = (float)Math.Floor((float)scroll.Position / this.Size.Height);
            else
                currentIndex = (float)Math.Ceiling((float)scroll.Position / this.Size.Height);

            if (PreviousIndex != currentIndex && onScrollTick != null)
                onScrollTick(this, (int)currentIndex);

            PreviousIndex = currentIndex;

            // Step sizes by remaining distance: 20 at 30 or more, 10 below 30, 2 below 8, 1 below
            // 3. No step is taken when it is exactly 0.
            if (scrollPosition > 0)
            {
                if (scrollPosition < 3)
                {
                    scroll.Forward();
                }
                else if (scrollPosition < 8)
                {
                    scroll.Forward(2);
                }
                else if (scrollPosition < 30)
                {
                    scroll.Forward(10);
                }
                else
                {
                    scroll.Forward(20);
                }
            }
            else if (scrollPosition < 0)
            {
                if (scrollPosition > -3)
                {
                    scroll.Reverse();
                }
                else if (scrollPosition > -8)
                {
                    scroll.Reverse(2);
                }
                else if (scrollPosition > -30)
                {
                    scroll.Reverse(10);
                }
                else
                {
                    scroll.Reverse(20);
                }
            }
        }

        #region Code generated by designer
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PlatformScroller
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "PlatformScroller";
            this.Size = new System.Drawing.Size(214, 142);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
