using System;
using System.Drawing;
using System.Windows.Forms;

namespace Signals_Basic
{
    /// <summary>
    /// Asks before quitting: save and quit (when saving is possible), quit, or stay.
    /// </summary>
    public class ExitConfirmForm : Form
    {
        public enum ExitConfirmResult
        {
            DontQuit,
            SaveAndQuit,
            Quit
        }

        /// <summary>
        /// Closing the window any other way than by a button keeps the program running.
        /// </summary>
        public ExitConfirmResult Result { get; private set; } = ExitConfirmResult.DontQuit;

        public ExitConfirmForm(bool isSaving, bool isSolo, bool isSavingOrInScenario)
        {
            Text = Application.ProductName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(360, 110);

            Label question = new Label();
            question.Location = new Point(12, 12);
            question.Size = new Size(336, 40);
            // A save still running, or a session that cannot be saved, leaves only quit or stay.
            question.Text = isSaving ? "The simulation cannot be saved now. Quit anyway?" : "Do you want to quit?";
            Controls.Add(question);

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 40;
            Controls.Add(buttons);

            buttons.Controls.Add(MakeButton("Cancel", ExitConfirmResult.DontQuit));
            buttons.Controls.Add(MakeButton("Quit", ExitConfirmResult.Quit));
            if (isSolo && isSavingOrInScenario && !isSaving)
            {
                buttons.Controls.Add(MakeButton("Save and quit", ExitConfirmResult.SaveAndQuit));
            }
        }

        private Button MakeButton(string text, ExitConfirmResult result)
        {
            Button b = new Button();
            b.Text = text;
            b.AutoSize = true;
            b.Click += delegate (object sender, EventArgs e)
            {
                Result = result;
                Close();
            };
            return b;
        }
    }
}
