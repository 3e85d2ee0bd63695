using System;
using System.Drawing;
using System.Windows.Forms;

namespace Common.Widgets
{
    /// <summary>
    /// Shows the credit text, given as RTF, read-only and without a border.
    /// </summary>
    public class Credits : UserControl
    {
        private readonly RichTextBox box;

        public Credits()
        {
            box = new RichTextBox();
            box.ReadOnly = true;
            box.BorderStyle = BorderStyle.None;
            box.ScrollBars = RichTextBoxScrollBars.Vertical;
            box.Dock = DockStyle.Fill;
            box.TabStop = false;
            Controls.Add(box);
        }

        public string RTFCreditText
        {
            get { return box.Rtf; }
            set { box.Rtf = value; }
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            // A rich text box can't be transparent; it takes the parent's colour instead.
            Color c = BackColor;
            if (c.A < 255)
            {
                c = Parent != null && Parent.BackColor.A == 255 ? Parent.BackColor : SystemColors.Window;
            }
            box.BackColor = c;
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            OnBackColorChanged(e);
        }
    }
}
