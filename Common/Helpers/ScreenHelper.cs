using System.Drawing;
using System.Windows.Forms;

namespace Common.Helpers
{
    public static class ScreenHelper
    {
        /// <summary>
        /// The location that centres the form over its parent, moved inside the working area of the
        /// parent's screen where it would stick out.
        /// </summary>
        public static Point CenterScreen(Form parent, Form form)
        {
            Rectangle area = Screen.FromControl(parent).WorkingArea;
            int x = parent.Left + (parent.Width - form.Width) / 2;
            int y = parent.Top + (parent.Height - form.Height) / 2;
            x = System.Math.Max(area.Left, System.Math.Min(x, area.Right - form.Width));
            y = System.Math.Max(area.Top, System.Math.Min(y, area.Bottom - form.Height));
            return new Point(x, y);
        }
    }
}
