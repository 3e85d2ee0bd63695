using System;
using System.Windows.Forms;

namespace Common.Widgets
{
    /// <summary>
    /// An auto-scrolling, double-buffered container.
    /// </summary>
    public class ScrollableControlEx : ScrollableControl
    {
        public ScrollableControlEx()
        {
            AutoScroll = true;
            DoubleBuffered = true;
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // Takes the focus so the mouse wheel scrolls the content under the pointer.
            if (CanFocus && !ContainsFocus)
            {
                Focus();
            }
        }
    }
}
