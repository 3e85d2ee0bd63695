using System;
using System.Drawing;

namespace System.Windows.Forms
{
    /// <summary>
    /// The picture box the panels are drawn on: double-buffered and not selectable, so redrawing
    /// the panel image many times a second doesn't flicker or take the focus.
    /// </summary>
    public class CanvasBox : PictureBox
    {
        public CanvasBox()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.Selectable, false);
        }
    }
}
