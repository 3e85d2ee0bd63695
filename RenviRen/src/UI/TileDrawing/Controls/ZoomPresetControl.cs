/*
 * Displays one ZoomPreset as its index and name and lets the user rename it or overwrite it with
 * the current zoom and center. A private edit state switches the flow panel between a name label
 * when viewing and a text box with an OK button when editing. Every state change goes through
 * ConfigureView, which swaps the panel's controls, resizes this control and toggles the
 * simulation's shortcuts. IsActive changes only the background colour. Clicks on the control or on
 * its name label raise onPresetClick with this control as the argument, and the subscriber decides
 * what happens to the preset.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RenviRen.UI.TileDrawing.Zoom;

namespace RenviRen.UI.TileDrawing.Controls
{
    public partial class ZoomPresetControl : UserControl
    {
        /// <summary>
        /// None is never assigned here. Because it is the default value, setting Viewing in the
        /// constructor counts as a change and runs ConfigureView.
        /// </summary>
        private enum EditState
        {
            None = 0,
            Viewing = 1,
            Editing = 2,
        }

        private ZoomPreset preset;
        private EditState currentState;
        private bool isActive;

        public event OnPresetClick onPresetClick = delegate { };

        public ZoomPreset Preset
        {
            get
            {
                return preset;
            }
        }

        /// <summary>
        /// Setting the same state again does nothing, so ConfigureView runs once for each actual
        /// transition.
        /// </summary>
        private EditState CurrentState
        {
            get
            {
                return currentState;
            }
            set
            {
                if (currentState != value)
                {
                    currentState = value;
                    ConfigureView();
                }
            }
        }

        public bool IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                if (isActive != value)
                {
                    isActive = value;
                    ConfigureActive();
                }
            }
        }

        /// <summary>
        /// preset must be assigned before CurrentState, because the change to Viewing calls
        /// SetPresetText, which reads preset.
        /// </summary>
        public ZoomPresetControl(ZoomPreset preset)
        {
            InitializeComponent();
            this.preset = preset;
            CurrentState = EditState.Viewing;
            this.BackColor = SystemColors.Control;
            this.Margin = new Padding(2);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }

        private void ConfigureActive()
        {
            if (IsActive)
            {
                this.BackColor = Color.LightGreen;
            }
            else
            {
                this.BackColor = SystemColors.Control;
            }
        }

        /// <summary>
        /// The simulation's shortcuts are disabled whenever the text box is shown and enabled again
        /// on each return to Viewing.
        /// </summary>
        private void ConfigureView()
        {
            this.SuspendLayout();
            if (CurrentState == EditState.Editing)
            {
                flowLayoutPanel.Controls.Remove(nameLabel);
                flowLayoutPanel.Controls.Add(textBox);
                flowLayoutPanel.Controls.Add(okButton);
                textBox.Text = preset.Text;
                textBox.SelectionStart = 0;
                textBox.SelectionLength = textBox.Text.Length;
                using (Graphics g = Graphics.FromHwnd(this.Handle))
                {
                    SizeF size = g.MeasureString(nameLabel.Text, textBox.Font);
                    // The label's current text is measured in the text box font and clamped to
                    // 50..150 pixels. For example, a 30-pixel measurement gives 50 and a 200-pixel
                    // one gives 150.
                    textBox.Width = Math.Min(Math.Max(50, (int)Math.Ceiling(size.Width)), 150);
                    // The control width is the text box width plus the number label, the OK button
                    // and the margins; the height stays as it was.
                    this.Size = new Size(textBox.Width + numberLabel.Width + okButton.Width + flowLayoutPanel.Margin.Left + flowLayoutPanel.Margin.Right + okButton.Margin.Left, (int)Math.Ceiling((double)this.Size.Height));
                }
                Preset.Manager.simulation.DisableShortCuts();
            }
            else if (CurrentState == EditState.Viewing)
            {
                flowLayoutPanel.Controls.Remove(textBox);
                flowLayoutPanel.Controls.Remove(okButton);
                flowLayoutPanel.Controls.Add(nameLabel);
                textBox.Text = string.Empty;
                SetPresetText();
                Preset.Manager.simulation.EnableShortCuts();
            }
            this.ResumeLayout();
        }

        /// <summary>
        /// Sizes the control to fit the measured name after numberLabel.Right, plus the panel
        /// margins and 10 pixels of slack.
        /// </summary>
        private void SetPresetText()
        {
            numberLabel.Text = preset.Index.ToString();
            nameLabel.Text = preset.Text;
            using (Graphics g = Graphics.FromHwnd(this.Handle))
            {
                SizeF size = g.MeasureString(nameLabel.Text, nameLabel.Font);
                this.Size = new Size((int)Math.Ceiling(size.Width) + numberLabel.Right + flowLayoutPanel.Margin.Left + flowLayoutPanel.Margin.Right + 10, (int)Math.Ceiling((double)this.Size.Height));
            }
        }

        private void renameToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CurrentState = EditState.Editing;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            Accept();
        }

        /// <summary>
        /// Accepts any text, including an empty string. Returning to Viewing then refreshes the
        /// label and the size from the new Preset.Text.
        /// </summary>
        private void Accept()
        {
            Preset.Text = textBox.Text;
            CurrentState = EditState.Viewing;
        }

        /// <summary>
        /// RequestCurrentValues fills zoom and center through ref parameters; if it leaves them
        /// untouched, the defaults of 1f and an empty point stay. The control then switches to
        /// Editing with the existing name preselected.
        /// </summary>
        private void setAsCurrentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PointF center = PointF.Empty;
            float zoom = 1f;
            Preset.Manager.RequestCurrentValues(ref zoom, ref center);
            Preset.Zoom = zoom;
            Preset.Center = center;
            CurrentState = EditState.Editing;
        }

        private void textBox_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        /// <summary>
        /// Return commits the edit in the same way as the OK button.
        /// </summary>
        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                Accept();
            }
        }

        private void ZoomPresetControl_Click(object sender, EventArgs e)
        {
            DoClick();
        }

        private void nameLabel_Click(object sender, EventArgs e)
        {
            DoClick();
        }

        /// <summary>
        /// The control and its name label both route here, so subscribers get the same sender
        /// either way.
        /// </summary>
        private void DoClick()
        {
            onPresetClick(this);
        }
    }
}
