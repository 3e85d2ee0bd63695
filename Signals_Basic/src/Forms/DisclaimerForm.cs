using System.Drawing;
using System.Windows.Forms;

namespace Signals_Basic.Forms
{
    /// <summary>
    /// Asked before multiplayer is switched on: OK only when the player accepts the terms.
    /// </summary>
    public class DisclaimerForm : Form
    {
        public DisclaimerForm()
        {
            Text = "Multiplayer";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(380, 150);
            Label label = new Label();
            label.Text = "Multiplayer connects this program with other computers over the network. " +
                "You are responsible for the connections you open and the data you share. Do you accept?";
            label.Location = new Point(12, 12);
            label.Size = new Size(356, 80);
            Controls.Add(label);
            Button accept = new Button();
            accept.Text = "Accept";
            accept.Location = new Point(212, 112);
            // A button with a DialogResult closes the modal form with that result when clicked, so
            // no click handler is needed.
            accept.DialogResult = DialogResult.OK;
            Button decline = new Button();
            decline.Text = "Decline";
            decline.Location = new Point(293, 112);
            decline.DialogResult = DialogResult.Cancel;
            Controls.Add(accept);
            Controls.Add(decline);
            // Enter gives OK and Esc gives Cancel. Closing the window from its title bar also
            // returns Cancel, so only the Accept button yields OK.
            AcceptButton = accept;
            CancelButton = decline;
        }
    }
}
