using System;
using System.Drawing;
using System.Windows.Forms;

namespace Common.MajorFeedback
{
    /// <summary>
    /// How grave a feedback is; a larger number is less severe.
    /// </summary>
    public enum FeedbackType
    {
        Severe = 0,
        Warning = 1,
        Acceptable = 2,
    }

    /// <summary>
    /// A dialog that tells the player something grave (the end of a game, a warning): the
    /// message beside the icon of its type, and one button, labelled by the caller, that closes it.
    /// </summary>
    public class FeedbackWindow : Form
    {
        public FeedbackWindow(string title, string button, string message, FeedbackType type)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            AutoScaleMode = AutoScaleMode.Font;
            Padding = new Padding(12);

            PictureBox icon = new PictureBox();
            icon.Image = IconOf(type).ToBitmap();
            icon.SizeMode = PictureBoxSizeMode.AutoSize;
            icon.Location = new Point(12, 12);

            Label text = new Label();
            text.Text = message;
            text.AutoSize = true;
            text.MaximumSize = new Size(420, 0);
            text.Location = new Point(icon.Right + 12, 12);

            Button ok = new Button();
            ok.Text = button;
            ok.AutoSize = true;
            ok.DialogResult = DialogResult.OK;

            Controls.Add(icon);
            Controls.Add(text);
            Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = ok;

            Size textSize = text.GetPreferredSize(new Size(420, 0));
            int contentBottom = Math.Max(icon.Bottom, text.Top + textSize.Height);
            int width = Math.Max(text.Left + textSize.Width, 240) + 12;
            ok.Location = new Point(width - ok.GetPreferredSize(Size.Empty).Width - 12, contentBottom + 16);
            ClientSize = new Size(width, ok.Top + ok.GetPreferredSize(Size.Empty).Height + 12);
        }

        private static Icon IconOf(FeedbackType type)
        {
            switch (type)
            {
                case FeedbackType.Severe:
                    return SystemIcons.Error;
                case FeedbackType.Warning:
                    return SystemIcons.Warning;
                default:
                    return SystemIcons.Information;
            }
        }
    }
}
