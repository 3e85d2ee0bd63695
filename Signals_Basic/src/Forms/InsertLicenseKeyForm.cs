using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Signals_Basic.Forms
{
    /// <summary>
    /// Lets the player point the program at a licence key file. The file is accepted only when
    /// the program's own ValidateKey accepts it; otherwise the previous key path is put back.
    /// </summary>
    public class InsertLicenseKeyForm : Form
    {
        private readonly Main parent;
        private readonly TextBox pathBox = new TextBox();
        private readonly Label resultLabel = new Label();

        public InsertLicenseKeyForm(Main parent)
        {
            this.parent = parent;
            Text = "Licence key";
            Icon = parent.Icon;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(420, 120);

            pathBox.Location = new Point(12, 14);
            pathBox.Width = 310;
            Controls.Add(pathBox);
            Button browse = new Button();
            browse.Text = "Browse...";
            browse.Location = new Point(332, 12);
            browse.Click += browse_Click;
            Controls.Add(browse);

            resultLabel.Location = new Point(12, 46);
            resultLabel.Size = new Size(396, 32);
            Controls.Add(resultLabel);

            Button apply = new Button();
            apply.Text = "OK";
            apply.Location = new Point(251, 86);
            apply.Click += apply_Click;
            Controls.Add(apply);
            Button close = new Button();
            close.Text = "Close";
            close.Location = new Point(332, 86);
            close.DialogResult = DialogResult.Cancel;
            Controls.Add(close);
            // Enter runs apply_Click and Esc the Close button. apply_Click sets DialogResult only
            // when the key is accepted, so a rejected key keeps the dialog open for another try.
            AcceptButton = apply;
            CancelButton = close;
        }

        private void browse_Click(object sender, EventArgs e)
        {
            using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog())
            {
                dialog.Filter = "Key (*.key)|*.key";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    pathBox.Text = dialog.FileName;
                }
            }
        }

        private void apply_Click(object sender, EventArgs e)
        {
            RegistryKey key = Main.ProductRegistryKey;
            // Without the product registry key or a path nothing is written, and the label keeps
            // its old text.
            if (key == null || string.IsNullOrEmpty(pathBox.Text))
            {
                return;
            }
            // Read before overwriting so a rejected path can be put back; null means no value
            // existed.
            object previous = key.GetValue("keypath");
            key.SetValue("keypath", pathBox.Text);
            // Cleared first, so the check below reflects only this ValidateKey run and not an
            // earlier success.
            parent.keyValidated = false;
            parent.ValidateKey();
            if (parent.keyValidated)
            {
                resultLabel.Text = "The key has been accepted.";
                DialogResult = DialogResult.OK;
                return;
            }
            // Taken before the second ValidateKey, so the message reports this key's error.
            string errorCode = parent.keyErrorCode;
            if (previous != null)
            {
                key.SetValue("keypath", previous);
            }
            else
            {
                // With no earlier value the entry is removed; false keeps a missing value from
                // throwing.
                key.DeleteValue("keypath", false);
            }
            // Runs again so the parent's state matches the restored path.
            parent.ValidateKey();
            resultLabel.Text = "The key was not accepted (" + errorCode + ").";
        }
    }
}
