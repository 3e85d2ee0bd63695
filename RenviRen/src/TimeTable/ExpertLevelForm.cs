/*
 * Builds a fixed-size dialog that lists each level of a TimetableExpertLevels. It shows the
 * selected level's description under the list and enables OK only while a level is selected. The
 * first level is preselected, so OK starts enabled whenever there are levels; with an empty list
 * OK stays disabled and the dialog can only be cancelled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RenviRen.TimeTable
{
    /// <summary>
    /// Lets the player choose one of the timetable's expert levels before the game starts. OK
    /// returns the chosen level's ID in SelectedLevel; the check box asks not to be shown again.
    /// </summary>
    internal class ExpertLevelForm : Form
    {
        private readonly ListBox levelList;
        private readonly Label descriptionLabel;
        private readonly CheckBox doNotShowAgainBox;

        public ExpertLevelForm(TimetableExpertLevels levels)
        {
            Text = "Expert level";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            // With manual placement the dialog opens at whatever Location the caller sets before
            // showing it.
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(420, 300);

            levelList = new ListBox { Bounds = new Rectangle(10, 10, 400, 120), DisplayMember = "Title" };
            descriptionLabel = new Label { Bounds = new Rectangle(10, 140, 400, 90) };
            doNotShowAgainBox = new CheckBox { Bounds = new Rectangle(10, 235, 250, 24), Text = "Do not show again" };
            Button ok = new Button { Bounds = new Rectangle(250, 265, 75, 26), Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Bounds = new Rectangle(335, 265, 75, 26), Text = "Cancel", DialogResult = DialogResult.Cancel };

            foreach (TimetableExpertLevels.Level level in levels.ToArray())
            {
                levelList.Items.Add(level);
            }
            // The handler is attached before the first level is preselected, so that selection
            // already fills the description and enables OK.
            levelList.SelectedIndexChanged += delegate
            {
                TimetableExpertLevels.Level level = levelList.SelectedItem as TimetableExpertLevels.Level;
                descriptionLabel.Text = level != null ? level.Description : string.Empty;
                ok.Enabled = level != null;
            };
            // OK starts off disabled; selecting index 0 re-enables it through the handler, and
            // with no levels it stays off.
            ok.Enabled = false;
            if (levelList.Items.Count > 0)
            {
                levelList.SelectedIndex = 0;
            }

            Controls.AddRange(new Control[] { levelList, descriptionLabel, doNotShowAgainBox, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public int SelectedLevel
        {
            // This casts the selected item and reads its ID, so it needs a selection; with none it
            // throws. OK is only enabled while a level is selected.
            get { return ((TimetableExpertLevels.Level)levelList.SelectedItem).ID; }
        }

        public bool DoNotShowAgain
        {
            get { return doNotShowAgainBox.Checked; }
        }
    }
}
