/*
 * Shows a grey hint in an empty, unfocused text box by drawing over the native control once it has
 * handled WM_PAINT. Text changes and loss of focus invalidate the box, so the hint is drawn again
 * or left off.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Common.Widgets
{
    /// <summary>
    /// A text box that shows a grey hint while it is empty and doesn't have the focus.
    /// </summary>
    public class SuperTextBox : TextBox
    {
        private readonly string hint;

        public SuperTextBox(string hint)
        {
            // A null hint becomes empty, so hint.Length below never meets null.
            this.hint = hint ?? "";
        }

        private const int WM_PAINT = 0x000F;

        protected override void WndProc(ref Message m)
        {
            // The native box paints first; drawing the hint before this call would be painted
            // over.
            base.WndProc(ref m);
            if (m.Msg == WM_PAINT && Text.Length == 0 && !Focused && hint.Length > 0)
            {
                using (Graphics g = CreateGraphics())
                {
                    TextRenderer.DrawText(g, hint, Font, ClientRectangle, SystemColors.GrayText, BackColor,
                        TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
                }
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // The repaint clears the hint at the first typed character and brings it back once the
            // text is emptied.
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }
    }
}
