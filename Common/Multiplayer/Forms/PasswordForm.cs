/*
 * Builds a small fixed-size dialog with a masked text box and OK and Cancel buttons; the caller
 * shows it, checks which button closed it through the dialog result, and reads the typed text from
 * the public password box.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Common.Multiplayer.Forms
{
    /// <summary>
    /// Asks the host for the password of the certified multiplayer account.
    /// </summary>
    public class PasswordForm : Form
    {
        public TextBox password;

        public PasswordForm()
        {
            Text = "Password";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            // Manual placement leaves the position to the form's Location, so whoever opens the
            // dialog sets where it appears.
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(260, 90);

            Label label = new Label();
            label.Text = "Password:";
            label.Location = new Point(10, 12);
            label.AutoSize = true;

            password = new TextBox();
            password.UseSystemPasswordChar = true;
            password.Location = new Point(10, 32);
            password.Width = 240;

            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.Location = new Point(94, 60);

            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Location = new Point(175, 60);

            Controls.Add(label);
            Controls.Add(password);
            Controls.Add(ok);
            Controls.Add(cancel);
            // Enter presses OK and Escape presses Cancel, and each closes the dialog with its
            // result.
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
