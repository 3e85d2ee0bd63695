/*
 * Builds a small fixed dialog with a text box and a colour button, both filled with the magnet's
 * current values. The colour is held only as the button's back colour, which the colour picker
 * updates and SelectedColor reads back.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RenviRen.UI.TileDrawing.Controls
{
    /// <summary>
    /// Edits the text and the colour of a free-text magnet. OK closes it with DialogResult.OK;
    /// FreeText and SelectedColor then hold the new values (the old ones until changed).
    /// </summary>
    public class MagnetTextEditForm : Form
    {
        private readonly TextBox textBox = new TextBox();
        private readonly Button colorButton = new Button();

        public MagnetTextEditForm(string text, Color color)
        {
            StartPosition = FormStartPosition.Manual;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            ClientSize = new Size(220, 62);

            // A null text shows as an empty box, so FreeText then returns an empty string, not
            // null.
            textBox.Text = text ?? string.Empty;
            textBox.SetBounds(4, 4, 150, 20);
            colorButton.SetBounds(158, 3, 58, 22);
            colorButton.BackColor = color;
            colorButton.Click += delegate
            {
                using (ColorDialog dialog = new ColorDialog())
                {
                    // The picker opens on the current colour; only OK in it changes the colour,
                    // and cancelling keeps the previous one.
                    dialog.Color = colorButton.BackColor;
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        colorButton.BackColor = dialog.Color;
                }
            };

            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            ok.SetBounds(82, 32, 64, 24);
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            cancel.SetBounds(152, 32, 64, 24);

            Controls.AddRange(new Control[] { textBox, colorButton, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Both values are read live from the controls, so they hold any edits even after Cancel;
        /// callers should check DialogResult first.
        /// </summary>
        public string FreeText
        {
            get { return textBox.Text; }
        }

        public Color SelectedColor
        {
            get { return colorButton.BackColor; }
        }
    }
}
