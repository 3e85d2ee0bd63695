/*
 * A modal dialog that lists railway line names and returns the chosen one. The first name starts
 * selected. OK, Enter or a double-click on the list confirm the choice, and Cancel or Escape
 * abandon it.
 */
using System.Windows.Forms;

namespace TimeTablePlugin
{
    /// <summary>
    /// Asks which railway line to print; SelectedItem is the chosen line's name.
    /// </summary>
    public class PrintRailwayLineForm : Form
    {
        private readonly ListBox lines = new ListBox();

        public PrintRailwayLineForm(string[] lineNames)
        {
            Text = "Print";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.Manual;
            ClientSize = new System.Drawing.Size(240, 200);

            lines.Items.AddRange(lineNames);
            // With no names, nothing is selected and SelectedItem stays null.
            if (lineNames.Length > 0)
            {
                lines.SelectedIndex = 0;
            }
            lines.SetBounds(8, 8, 224, 150);
            // Setting DialogResult closes the dialog with OK, just as the OK button does.
            lines.DoubleClick += delegate { DialogResult = DialogResult.OK; };

            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(76, 166, 75, 25);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(157, 166, 75, 25);

            Controls.AddRange(new Control[] { lines, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string SelectedItem
        {
            // The cast yields null when nothing is selected.
            get { return lines.SelectedItem as string; }
        }
    }
}
