using System.Drawing;
using System.Windows.Forms;
using Common.Helpers;

namespace Signals_Basic.PlatformAnnounce.PunchCards
{
    /// <summary>
    /// Shows a punch card at full size; a click or a key closes it.
    /// </summary>
    public class CardViewerForm : Form
    {
        public CardViewerForm(Bitmap card, LocalizationAgent loc)
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            KeyPreview = true;
            ClientSize = card.Size;
            PictureBox picture = new PictureBox();
            picture.Image = card;
            picture.SizeMode = PictureBoxSizeMode.AutoSize;
            picture.Click += delegate { Close(); };
            Controls.Add(picture);
            KeyDown += delegate { Close(); };
        }
    }
}
