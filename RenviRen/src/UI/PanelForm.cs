/*
 * Tool window that shows a panel image in a picture box inside a scrollable control, with a second
 * picture box for a separate halo image. Setting Image resizes the canvas and the scroll area and
 * caps the form's size to fit. Callers move the horizontal scroll position by fraction (DoScroll)
 * or by pixel (DoScrollPixel). User scrolling, wheel input and these calls all report through
 * NotifyPosition, which raises onScrollChange only when the position changes. Clicking either
 * picture box moves focus back to the scrollable control.
 */
using System;
using Common.Debug;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RenviRen.UI
{
    public partial class PanelForm : Form
    {
        DebugConsole console;
        public delegate void ScrollChange(int index);
        public event ScrollChange onScrollChange;

        /// <summary>
        /// Starts at Int32.MinValue, which a scroll value can never equal, so the first
        /// NotifyPosition always raises onScrollChange.
        /// </summary>
        int previousScroll = Int32.MinValue;

        public PanelForm(Form parent, DebugConsole console)
        {
            InitializeComponent();
            this.Visible = false;

            this.console = console;

            //Set the canvas position to (0,0)
            canvas.Location = new Point(0, 0);
            // Both boxes are placed at the container's origin, so they cover the same area.
            haloBox.Location = new Point(0, 0);

            scrollableControl.Scroll += new ScrollEventHandler(scrollableControl_Scroll);
            scrollableControl.MouseWheel += new MouseEventHandler(scrollableControl_MouseWheel);
            canvas.MouseDown += new MouseEventHandler(canvas_MouseDown);
            haloBox.MouseDown += new MouseEventHandler(haloBox_MouseDown);
        }

        public Image Image
        {
            get
            {
                return canvas.Image;
            }
            set
            {
                canvas.Image = value;
                // The value must not be null, because its Size is read; the scroll area takes the
                // image size so the whole image can be scrolled into view.
                canvas.Size = value.Size;
                scrollableControl.AutoScrollMinSize = canvas.Size;

                canvas.Invalidate();

                // Caps the form at the image size plus two resize borders, a horizontal scroll bar
                // and a tool-window caption, so it cannot be stretched past the image.
                this.MaximumSize = new Size(canvas.Width + SystemInformation.HorizontalResizeBorderThickness * 2, canvas.Height + SystemInformation.HorizontalResizeBorderThickness * 2 + SystemInformation.HorizontalScrollBarHeight + SystemInformation.ToolWindowCaptionHeight);
            }
        }

        void haloBox_MouseDown(object sender, MouseEventArgs e)
        {
            this.scrollableControl.Focus();
        }

        void canvas_MouseDown(object sender, MouseEventArgs e)
        {
            this.scrollableControl.Focus();
        }

        public Image HaloImage
        {
            get
            {
                return haloBox.Image;
            }
            set
            {
                haloBox.Image = value;
                haloBox.Size = value.Size;
                haloBox.Invalidate();
            }
        }

        public void ForceInvalidate()
        {
            canvas.Invalidate();
            canvas.Update();
        }

        internal void DoScroll(double percent)
        {
            // Maps a fraction to an offset over the scroll range minus the visible width. Example:
            // Minimum 0, Maximum 1000, width 400 and percent 0.5 give (int)(0.5 * 600) = 300,
            // which is then clamped to 0..1000.
            int newValue = (int)(percent * (scrollableControl.HorizontalScroll.Maximum - scrollableControl.HorizontalScroll.Minimum - scrollableControl.Width));
            //Prevent negative scrolling
            newValue = Math.Min(Math.Max(newValue, scrollableControl.HorizontalScroll.Minimum), scrollableControl.HorizontalScroll.Maximum);
            //Set twice so the control actually scrolls
            scrollableControl.HorizontalScroll.Value = newValue;
            scrollableControl.HorizontalScroll.Value = newValue;
            // Reports the new position through the same change check used for user scrolling.
            NotifyPosition();
        }

        internal void DoScrollPixel(int newValue)
        {
            //Prevent negative scrolling
            newValue = Math.Min(Math.Max(newValue, scrollableControl.HorizontalScroll.Minimum), scrollableControl.HorizontalScroll.Maximum);
            //Set twice so the control actually scrolls
            scrollableControl.HorizontalScroll.Value = newValue;
            scrollableControl.HorizontalScroll.Value = newValue;
            NotifyPosition();
        }

        internal void Unload()
        {
            console = null;
            // Removing a freshly created handler works because delegates compare equal when they
            // wrap the same method on the same object. Errors from disposing the canvas are
            // ignored.
            scrollableControl.Scroll -= new ScrollEventHandler(scrollableControl_Scroll);
            if (canvas != null)
            {
                try
                {
                    canvas.Dispose();
                }
                catch { }
            }
        }

        void scrollableControl_Scroll(object sender, ScrollEventArgs e)
        {
            NotifyPosition();
        }

        private void NotifyPosition()
        {
                
            // Raises onScrollChange only when the value differs from the last one reported, so
            // repeated calls at the same position notify once.
            if (previousScroll != scrollableControl.HorizontalScroll.Value)
            {
                //Store the new value
                previousScroll = scrollableControl.HorizontalScroll.Value;

                if (onScrollChange != null)
                    onScrollChange(previousScroll);
            }
        }

        void scrollableControl_MouseWheel(object sender, MouseEventArgs e)
        {
            NotifyPosition();
            this.scrollableControl.Focus();
        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {

        }
    }
}
