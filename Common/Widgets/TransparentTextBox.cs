using System;
using System.Drawing;
using System.Windows.Forms;

namespace Common.Widgets
{
    /// <summary>
    /// A text box whose background is transparent, so the form's picture shows behind the text.
    /// </summary>
    public class TransparentTextBox : TextBox
    {
        public TransparentTextBox()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
        }
    }
}
