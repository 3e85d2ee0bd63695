using System;
using System.Drawing;
using System.Windows.Forms;

namespace Signals_Basic
{
    /// <summary>
    /// Shown once on the first start: the player picks the language of the program, which is
    /// stored in the settings before the start screen opens.
    /// </summary>
    public class FirstStartForm : Form
    {
        /// <summary>
        /// CODES and NAMES are parallel arrays: the index selected in the combo box is the index of
        /// the code to store.
        /// </summary>
        private static readonly string[] CODES = { "en", "de", "nl" };
        private static readonly string[] NAMES = { "English", "Deutsch", "Nederlands" };

        private readonly ComboBox languageBox = new ComboBox();

        public FirstStartForm(Main parent)
        {
            Text = Application.ProductName;
            Icon = parent.Icon;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(300, 100);

            Label label = new Label();
            label.Text = "Language:";
            label.Location = new Point(12, 15);
            label.AutoSize = true;
            Controls.Add(label);

            // DropDownList allows no typed text, so once an index is set below, SelectedIndex
            // always points into CODES.
            languageBox.DropDownStyle = ComboBoxStyle.DropDownList;
            languageBox.Items.AddRange(NAMES);
            languageBox.Location = new Point(100, 12);
            languageBox.Width = 180;
            // A stored code that is not in CODES, or no code at all, falls back to index 0,
            // English.
            int current = Array.IndexOf(CODES, Properties.Settings.Default.Language);
            languageBox.SelectedIndex = current < 0 ? 0 : current;
            Controls.Add(languageBox);

            Button ok = new Button();
            ok.Text = "OK";
            ok.Location = new Point(205, 60);
            ok.DialogResult = DialogResult.OK;
            // The code is written only when OK is clicked. Closing the window any other way leaves
            // the setting unchanged.
            ok.Click += delegate (object sender, EventArgs e)
            {
                Properties.Settings.Default.Language = CODES[languageBox.SelectedIndex];
            };
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
