namespace Signals_Basic.Forms
{
    partial class TechnicianCommControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TechnicianCommControl));
            this.techAwayLabel = new System.Windows.Forms.Label();
            this.introductionLabel = new System.Windows.Forms.Label();
            this.techAway = new System.Windows.Forms.PictureBox();
            this.techPresent = new System.Windows.Forms.PictureBox();
            this.proceedButton = new System.Windows.Forms.Button();
            this.proceedCancelPanel = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.preInstructionPanel = new Common.Widgets.BorderPanel();
            this.instructionBox = new System.Windows.Forms.TextBox();
            this.panelPostInstruction = new Common.Widgets.BorderPanel();
            this.pleaseWaitInstructions = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.techAway)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.techPresent)).BeginInit();
            this.proceedCancelPanel.SuspendLayout();
            this.preInstructionPanel.SuspendLayout();
            this.panelPostInstruction.SuspendLayout();
            this.SuspendLayout();
            // 
            // techAwayLabel
            // 
            this.techAwayLabel.AccessibleDescription = null;
            this.techAwayLabel.AccessibleName = null;
            resources.ApplyResources(this.techAwayLabel, "techAwayLabel");
            this.techAwayLabel.AutoEllipsis = true;
            this.techAwayLabel.BackColor = System.Drawing.Color.Transparent;
            this.techAwayLabel.Name = "techAwayLabel";
            // 
            // introductionLabel
            // 
            this.introductionLabel.AccessibleDescription = null;
            this.introductionLabel.AccessibleName = null;
            resources.ApplyResources(this.introductionLabel, "introductionLabel");
            this.introductionLabel.AutoEllipsis = true;
            this.introductionLabel.BackColor = System.Drawing.Color.Transparent;
            this.introductionLabel.Name = "introductionLabel";
            // 
            // techAway
            // 
            this.techAway.AccessibleDescription = null;
            this.techAway.AccessibleName = null;
            resources.ApplyResources(this.techAway, "techAway");
            this.techAway.BackColor = System.Drawing.Color.Transparent;
            this.techAway.BackgroundImage = null;
            this.techAway.Font = null;
            this.techAway.Image = global::Signals_Basic.Properties.Resources.technician_is_gone;
            this.techAway.ImageLocation = null;
            this.techAway.Name = "techAway";
            this.techAway.TabStop = false;
            // 
            // techPresent
            // 
            this.techPresent.AccessibleDescription = null;
            this.techPresent.AccessibleName = null;
            resources.ApplyResources(this.techPresent, "techPresent");
            this.techPresent.BackColor = System.Drawing.Color.Transparent;
            this.techPresent.BackgroundImage = null;
            this.techPresent.Font = null;
            this.techPresent.Image = global::Signals_Basic.Properties.Resources.technician1;
            this.techPresent.ImageLocation = null;
            this.techPresent.Name = "techPresent";
            this.techPresent.TabStop = false;
            // 
            // proceedButton
            // 
            this.proceedButton.AccessibleDescription = null;
            this.proceedButton.AccessibleName = null;
            resources.ApplyResources(this.proceedButton, "proceedButton");
            this.proceedButton.BackgroundImage = null;
            this.proceedButton.Name = "proceedButton";
            this.proceedButton.UseVisualStyleBackColor = true;
            this.proceedButton.Click += new System.EventHandler(this.proceedButton_Click);
            // 
            // proceedCancelPanel
            // 
            this.proceedCancelPanel.AccessibleDescription = null;
            this.proceedCancelPanel.AccessibleName = null;
            resources.ApplyResources(this.proceedCancelPanel, "proceedCancelPanel");
            this.proceedCancelPanel.BackColor = System.Drawing.Color.Transparent;
            this.proceedCancelPanel.BackgroundImage = null;
            this.proceedCancelPanel.Controls.Add(this.proceedButton);
            this.proceedCancelPanel.Font = null;
            this.proceedCancelPanel.Name = "proceedCancelPanel";
            this.proceedCancelPanel.Resize += new System.EventHandler(this.proceedCancelPanel_Resize);
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.AutoEllipsis = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Name = "label1";
            // 
            // preInstructionPanel
            // 
            this.preInstructionPanel.AccessibleDescription = null;
            this.preInstructionPanel.AccessibleName = null;
            resources.ApplyResources(this.preInstructionPanel, "preInstructionPanel");
            this.preInstructionPanel.BackColor = System.Drawing.Color.FromArgb(255, 255, 90);
            this.preInstructionPanel.BackgroundImage = null;
            this.preInstructionPanel.BorderColor = System.Drawing.SystemColors.ControlDarkDark;
            this.preInstructionPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.preInstructionPanel.BorderWidth = 1;
            this.preInstructionPanel.Controls.Add(this.instructionBox);
            this.preInstructionPanel.Font = null;
            this.preInstructionPanel.Name = "preInstructionPanel";
            // 
            // instructionBox
            // 
            this.instructionBox.AccessibleDescription = null;
            this.instructionBox.AccessibleName = null;
            resources.ApplyResources(this.instructionBox, "instructionBox");
            this.instructionBox.BackColor = System.Drawing.Color.FromArgb(255, 255, 90);
            this.instructionBox.BackgroundImage = null;
            this.instructionBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.instructionBox.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.instructionBox.Name = "instructionBox";
            this.instructionBox.ReadOnly = true;
            this.instructionBox.TabStop = false;
            // 
            // panelPostInstruction
            // 
            this.panelPostInstruction.AccessibleDescription = null;
            this.panelPostInstruction.AccessibleName = null;
            resources.ApplyResources(this.panelPostInstruction, "panelPostInstruction");
            this.panelPostInstruction.BackColor = System.Drawing.Color.FromArgb(255, 255, 90);
            this.panelPostInstruction.BackgroundImage = null;
            this.panelPostInstruction.BorderColor = System.Drawing.SystemColors.ControlDarkDark;
            this.panelPostInstruction.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelPostInstruction.BorderWidth = 1;
            this.panelPostInstruction.Controls.Add(this.pleaseWaitInstructions);
            this.panelPostInstruction.Font = null;
            this.panelPostInstruction.Name = "panelPostInstruction";
            // 
            // pleaseWaitInstructions
            // 
            this.pleaseWaitInstructions.AccessibleDescription = null;
            this.pleaseWaitInstructions.AccessibleName = null;
            resources.ApplyResources(this.pleaseWaitInstructions, "pleaseWaitInstructions");
            this.pleaseWaitInstructions.BackColor = System.Drawing.Color.FromArgb(255, 255, 90);
            this.pleaseWaitInstructions.BackgroundImage = null;
            this.pleaseWaitInstructions.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.pleaseWaitInstructions.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.pleaseWaitInstructions.Name = "pleaseWaitInstructions";
            this.pleaseWaitInstructions.ReadOnly = true;
            this.pleaseWaitInstructions.TabStop = false;
            // 
            // TechnicianCommControl
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.BackgroundImage = null;
            this.Controls.Add(this.proceedCancelPanel);
            this.Controls.Add(this.preInstructionPanel);
            this.Controls.Add(this.panelPostInstruction);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.techPresent);
            this.Controls.Add(this.techAway);
            this.Controls.Add(this.introductionLabel);
            this.Controls.Add(this.techAwayLabel);
            this.DoubleBuffered = true;
            this.Font = null;
            this.Name = "TechnicianCommControl";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.TechnicianCommControl_Paint);
            this.Resize += new System.EventHandler(this.TechnicianCommControl_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.techAway)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.techPresent)).EndInit();
            this.proceedCancelPanel.ResumeLayout(false);
            this.preInstructionPanel.ResumeLayout(false);
            this.preInstructionPanel.PerformLayout();
            this.panelPostInstruction.ResumeLayout(false);
            this.panelPostInstruction.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox pleaseWaitInstructions;
        private Common.Widgets.BorderPanel panelPostInstruction;
        private System.Windows.Forms.Label techAwayLabel;
        private System.Windows.Forms.Label introductionLabel;
        private System.Windows.Forms.PictureBox techAway;
        private System.Windows.Forms.PictureBox techPresent;
        private System.Windows.Forms.TextBox instructionBox;
        private Common.Widgets.BorderPanel preInstructionPanel;
        private System.Windows.Forms.Button proceedButton;
        private System.Windows.Forms.Panel proceedCancelPanel;
        private System.Windows.Forms.Label label1;


    }
}
