/*
 * Hosts a number entry panel whose picture, caption text and context menu are all driven by a
 * NumberEntryController. The constructor subscribes to the controller's view, info text and
 * context events, and Unload must be called to remove those subscriptions. Mouse and key input is
 * forwarded to the controller, and to its simulation when the form has no MDI parent. SetScale
 * resizes the picture and fixes the form's width, leaving only the height resizable, and
 * PercentOpen reports where the current height sits between the controller's minimum and maximum.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RenviRen.UI.TileDrawing.GroupButtons;
using RenviRen.UI.TileDrawing.NumberEntry;

namespace RenviRen.UI.TileDrawing.Controls {
    public class NumberEntryForm : Form {
        private System.ComponentModel.IContainer components;
        private PictureBox pictureBox;
        private ContextMenuStrip numberEntryContext;
        private ToolStripMenuItem halfSizeToolStripMenuItem;
        private ToolStripMenuItem normalSizeToolStripMenuItem;
        private ToolStripMenuItem largeSizeToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem2;
        private ToolStripMenuItem toggleMDIToolStripMenuItem;

        public event OnNumberEntryToggleMDI onToggleMDI
        {
            add
            {
                toggleMDIHandlers += value;
            }
            remove
            {
                toggleMDIHandlers -= value;
            }
        }
        /// <summary>
        /// Starts as an empty lambda so the toggle menu item can invoke it with no null check even
        /// when nobody has subscribed.
        /// </summary>
        private OnNumberEntryToggleMDI toggleMDIHandlers = () => { };

        public NumberEntryController Controller { get; set; }

        /// <summary>
        /// Fraction of the way between closed and fully open; for example MinHeight 100, MaxHeight
        /// 300 and a non-client height of 30 give bounds 130 and 330, so a form height of 230
        /// yields 0.5. Without a controller it returns 0, and since the division is in float, equal
        /// bounds give NaN or infinity rather than an exception.
        /// </summary>
        public float PercentOpen
        {
            get
            {
                var r = 0f;
                if (Controller != null)
                {
                    float maxHeight = Controller.MaxHeight + NonClientHeight;
                    float minHeight = Controller.MinHeight + NonClientHeight;

                    r = (this.Height - minHeight) / (maxHeight - minHeight);
                }
                return r;
            }
        }

        public NumberEntryForm(NumberEntryController controller) {
            // InitializeComponent must run first because SetScale below uses pictureBox.
            InitializeComponent();

            this.Controller = controller;

            this.Controller.onViewChanged += new ViewChanged(this.Controller_onViewChanged);
            this.Controller.onInfoTextChanged += new InfoTextChanged(this.Controller_onInfoTextChanged);
            this.Controller.onShowContext += new ContextRequested(this.Controller_onShowContext);
            SetScale(1f);

            this.Text = " ";
            this.ShowIcon = false;
        }

        private void Controller_onShowContext(Point p) {
            numberEntryContext.Show(pictureBox, p);
        }

        private void Controller_onInfoTextChanged(string text) {
            this.Text = " " + text;
        }

        private void Controller_onViewChanged() {
            this.pictureBox.Invalidate();
        }

        /// <summary>
        /// A user close only hides the form and cancels the close, so the same instance and its
        /// controller subscriptions survive and it can be shown again; closes for any other reason
        /// go ahead.
        /// </summary>
        private void NumberEntryForm_FormClosing(object sender, FormClosingEventArgs e) {
            if (e.CloseReason == CloseReason.UserClosing) {
                this.Hide();
                e.Cancel = true;
            }
        }

        private void pictureBox_MouseDown(object sender, MouseEventArgs e) {
            Controller.MouseDown(e.Location, e.Button);
        }

        private void pictureBox_MouseMove(object sender, MouseEventArgs e) {
            Controller.MouseMove(e.Location);
        }

        private void NumberEntryForm_KeyPress(object sender, KeyPressEventArgs e) {
            Controller.KeyPressed(e);
        }

        /// <summary>
        /// The controller always sees the key; the simulation also gets it only when the form
        /// stands alone.
        /// </summary>
        private void NumberEntryForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
            Controller.KeyDown(e);

            //if we're not in an MDI shell, then also allow them to use this
            if (this.MdiParent == null) {
                Controller.simulation.TriggerKeyDown(e);
            }
        }

        private void halfSizeToolStripMenuItem_Click(object sender, EventArgs e) {
            // Skips the resize when the controller is already at this scale.
            if (Controller.Scale != 0.5f) {
                SetScale(0.5f);
            }
        }

        /// <summary>
        /// Height taken up by border and caption, counted only for the two sizable border styles;
        /// any other style gives 0.
        /// </summary>
        private int NonClientHeight
        {
            get
            {
                var r = 0;

                if (this.FormBorderStyle == FormBorderStyle.Sizable) {
                    r = SystemInformation.BorderSize.Height + SystemInformation.CaptionHeight;
                }
                else if (this.FormBorderStyle == FormBorderStyle.SizableToolWindow) {
                    r = SystemInformation.BorderSize.Height + SystemInformation.ToolWindowCaptionHeight;
                }
                return r;
            }
        }

        /// <summary>
        /// The controller is rescaled first so that View returns the image at the new scale before
        /// the picture box is sized to it.
        /// </summary>
        private void SetScale(float scale) {
            Controller.SetScale(scale);
            pictureBox.Image = Controller.View;
            pictureBox.Size = pictureBox.Image.Size;

            // Anchor is cleared while the client size changes so the picture box is not moved or
            // stretched by that resize.
            pictureBox.Anchor = AnchorStyles.None;
            // The client area is shorter than the image by MinHeight, and the picture box is
            // shifted up by the same amount, so its bottom edge lines up with the client bottom
            // and its top MinHeight rows are hidden.
            ClientSize = new Size(pictureBox.Image.Width, pictureBox.Image.Height - Controller.MinHeight);

            pictureBox.Location = new Point(0, -Controller.MinHeight);
            // Bottom anchoring keeps the picture pinned to the bottom edge, so making the form
            // taller uncovers more of its top.
            pictureBox.Anchor = AnchorStyles.Bottom;

            // Minimum and maximum share one width, which leaves only the height resizable, between
            // the controller's MinHeight and MaxHeight plus the non-client height.
            this.MaximumSize = new Size(10 + pictureBox.Image.Width + System.Windows.Forms.SystemInformation.BorderSize.Width * 2, 
                Controller.MaxHeight + this.NonClientHeight + 11);
            this.MinimumSize = new Size(10 + pictureBox.Image.Width + System.Windows.Forms.SystemInformation.BorderSize.Width * 2, 
                Controller.MinHeight + this.NonClientHeight + 10);
        }

        private void normalSizeToolStripMenuItem_Click(object sender, EventArgs e) {
            if (Controller.Scale != 1f) {
                SetScale(1f);
            }
        }

        private void largeSizeToolStripMenuItem_Click(object sender, EventArgs e) {
            if (Controller.Scale != 1.5f) {
                SetScale(1.5f);
            }
        }

        /// <summary>
        /// Ticks whichever size item matches the current scale each time the menu opens.
        /// </summary>
        private void numberEntryContext_Opening(object sender, System.ComponentModel.CancelEventArgs e) {
            halfSizeToolStripMenuItem.Checked = Controller.Scale.Equals(.5f);
            normalSizeToolStripMenuItem.Checked = Controller.Scale.Equals(1f);
            largeSizeToolStripMenuItem.Checked = Controller.Scale.Equals(1.5f);
        }

        private void toggleMDIToolStripMenuItem_Click(object sender, EventArgs e) {
            toggleMDIHandlers();
        }

        /// <summary>
        /// Removal works with fresh delegate instances because delegates compare equal by target
        /// and method.
        /// </summary>
        public void Unload() {
            Controller.onViewChanged -= new ViewChanged(this.Controller_onViewChanged);
            Controller.onInfoTextChanged -= new InfoTextChanged(this.Controller_onInfoTextChanged);
            Controller.onShowContext -= new ContextRequested(this.Controller_onShowContext);
        }

        /// <summary>
        /// Lets the controller handle command keys when the form is not hosted in an MDI shell;
        /// keys it does not handle are passed on to the base implementation.
        /// </summary>
        /// <param name="keyData"></param>
        /// <returns></returns>
        protected override bool ProcessDialogKey(Keys keyData) {
            bool handled = false;
            bool baseHandled = false;
            // mask off any decor keys
            bool moveShift = (keyData & Keys.Shift) != 0;
            bool moveControl = (keyData & Keys.Control) != 0;
            bool moveAlt = (keyData & Keys.Alt) != 0;

            Keys kc = (keyData & Keys.KeyCode);
            // Command keys reach the controller only when there is no MDI parent.
            if (MdiParent == null && Controller.HandleCommandKey(kc, moveShift, moveControl, moveAlt)) {
                handled = true;
            }

            //if we didn't handle them, pass them on return the value since we should do the same
            if (!handled) {
                baseHandled = base.ProcessDialogKey(keyData);
            }
            return baseHandled;
        }

        /// <summary>
        /// Key releases reach the simulation only when the form stands alone, matching KeyDown.
        /// </summary>
        private void NumberEntryForm_KeyUp(object sender, KeyEventArgs e) {
            if (this.MdiParent == null) {
                Controller.simulation.TriggerKeyUp(e);
            }
        }

        /// <summary>
        /// Leaving and entering the form switches the controller's focus display off and on.
        /// </summary>
        private void NumberEntryForm_Leave(object sender, EventArgs e) {
            Controller.ShowFocus(false);
        }

        private void NumberEntryForm_Enter(object sender, EventArgs e) {
            Controller.ShowFocus(true);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            var style = new System.ComponentModel.ComponentResourceManager(typeof(NumberEntryForm));
            numberEntryContext = new ContextMenuStrip(components);
            halfSizeToolStripMenuItem = new ToolStripMenuItem();
            normalSizeToolStripMenuItem = new ToolStripMenuItem();
            largeSizeToolStripMenuItem = new ToolStripMenuItem();
            toolStripMenuItem2 = new ToolStripSeparator();
            toggleMDIToolStripMenuItem = new ToolStripMenuItem();
            pictureBox = new PictureBox();
            numberEntryContext.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // numberEntryContext
            // 
            numberEntryContext.Items.AddRange(new ToolStripItem[] {
            halfSizeToolStripMenuItem,
            normalSizeToolStripMenuItem,
            largeSizeToolStripMenuItem,
            toolStripMenuItem2,
            toggleMDIToolStripMenuItem});
            numberEntryContext.Name = "numberEntryContext";
            style.ApplyResources(numberEntryContext, "numberEntryContext");
            numberEntryContext.Opening += new System.ComponentModel.CancelEventHandler(numberEntryContext_Opening);
            // 
            // halfSizeToolStripMenuItem
            // 
            halfSizeToolStripMenuItem.Name = "halfSizeToolStripMenuItem";
            style.ApplyResources(halfSizeToolStripMenuItem, "halfSizeToolStripMenuItem");
            halfSizeToolStripMenuItem.Click += new EventHandler(halfSizeToolStripMenuItem_Click);
            // 
            // normalSizeToolStripMenuItem
            // 
            normalSizeToolStripMenuItem.Name = "normalSizeToolStripMenuItem";
            style.ApplyResources(normalSizeToolStripMenuItem, "normalSizeToolStripMenuItem");
            normalSizeToolStripMenuItem.Click += new EventHandler(normalSizeToolStripMenuItem_Click);
            // 
            // largeSizeToolStripMenuItem
            // 
            largeSizeToolStripMenuItem.Name = "largeSizeToolStripMenuItem";
            style.ApplyResources(largeSizeToolStripMenuItem, "largeSizeToolStripMenuItem");
            largeSizeToolStripMenuItem.Click += new EventHandler(largeSizeToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            toolStripMenuItem2.Name = "toolStripMenuItem2";
            style.ApplyResources(toolStripMenuItem2, "toolStripMenuItem2");
            // 
            // toggleMDIToolStripMenuItem
            // 
            toggleMDIToolStripMenuItem.Name = "toggleMDIToolStripMenuItem";
            style.ApplyResources(toggleMDIToolStripMenuItem, "toggleMDIToolStripMenuItem");
            toggleMDIToolStripMenuItem.Click += new EventHandler(toggleMDIToolStripMenuItem_Click);
            // 
            // pictureBox
            // 
            style.ApplyResources(pictureBox, "pictureBox");
            pictureBox.Name = "pictureBox";
            pictureBox.TabStop = false;
            pictureBox.MouseMove += new MouseEventHandler(pictureBox_MouseMove);
            pictureBox.MouseDown += new MouseEventHandler(pictureBox_MouseDown);
            // 
            // NumberEntryForm
            // 
            style.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(pictureBox);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "NumberEntryForm";
            Enter += new EventHandler(NumberEntryForm_Enter);
            Leave += new EventHandler(NumberEntryForm_Leave);
            KeyPress += new KeyPressEventHandler(NumberEntryForm_KeyPress);
            KeyUp += new KeyEventHandler(NumberEntryForm_KeyUp);
            FormClosing += new FormClosingEventHandler(NumberEntryForm_FormClosing);
            KeyDown += new KeyEventHandler(NumberEntryForm_KeyDown);
            numberEntryContext.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(pictureBox)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
