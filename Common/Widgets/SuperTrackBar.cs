using System;
using System.Windows.Forms;

namespace Common.Widgets
{
    /// <summary>
    /// A track bar that the mouse wheel doesn't move, so scrolling a settings page over it
    /// doesn't change a setting by accident.
    /// </summary>
    public class SuperTrackBar : TrackBar
    {
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            HandledMouseEventArgs h = e as HandledMouseEventArgs;
            if (h != null)
            {
                h.Handled = true;
            }
        }
    }
}
