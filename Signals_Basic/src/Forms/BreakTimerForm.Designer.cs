namespace Signals_Basic.Forms
{
    partial class BreakTimerForm
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BreakTimerForm));
            this.buttonsPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.okButton = new System.Windows.Forms.Button();
            this.wetPantsButton = new System.Windows.Forms.Button();
            this.holdItButton = new System.Windows.Forms.Button();
            this.rushButton = new System.Windows.Forms.Button();
            this.useToiletButton = new System.Windows.Forms.Button();
            this.label = new System.Windows.Forms.Label();
            this.peeQuestionLabel = new System.Windows.Forms.Label();
            this.labelPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.inWashroomLabel = new System.Windows.Forms.Label();
            this.buttonsPanel.SuspendLayout();
            this.labelPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonsPanel
            // 
            this.buttonsPanel.AccessibleDescription = null;
            this.buttonsPanel.AccessibleName = null;
            resources.ApplyResources(this.buttonsPanel, "buttonsPanel");
            this.buttonsPanel.BackColor = System.Drawing.Color.Transparent;
            this.buttonsPanel.BackgroundImage = null;
            this.buttonsPanel.Controls.Add(this.okButton);
            this.buttonsPanel.Controls.Add(this.wetPantsButton);
            this.buttonsPanel.Controls.Add(this.holdItButton);
            this.buttonsPanel.Controls.Add(this.rushButton);
            this.buttonsPanel.Controls.Add(this.useToiletButton);
            this.buttonsPanel.Font = null;
            this.buttonsPanel.Name = "buttonsPanel";
            // 
            // okButton
            // 
            this.okButton.AccessibleDescription = null;
            this.okButton.AccessibleName = null;
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.BackgroundImage = null;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // wetPantsButton
            // 
            this.wetPantsButton.AccessibleDescription = null;
            this.wetPantsButton.AccessibleName = null;
            resources.ApplyResources(this.wetPantsButton, "wetPantsButton");
            this.wetPantsButton.BackgroundImage = null;
            this.wetPantsButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.wetPantsButton.Name = "wetPantsButton";
            this.wetPantsButton.UseVisualStyleBackColor = true;
            this.wetPantsButton.Click += new System.EventHandler(this.wetPantsButton_Click);
            // 
            // holdItButton
            // 
            this.holdItButton.AccessibleDescription = null;
            this.holdItButton.AccessibleName = null;
            resources.ApplyResources(this.holdItButton, "holdItButton");
            this.holdItButton.BackgroundImage = null;
            this.holdItButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.holdItButton.Name = "holdItButton";
            this.holdItButton.UseVisualStyleBackColor = true;
            this.holdItButton.Click += new System.EventHandler(this.button1_Click);
            // 
            // rushButton
            // 
            this.rushButton.AccessibleDescription = null;
            this.rushButton.AccessibleName = null;
            resources.ApplyResources(this.rushButton, "rushButton");
            this.rushButton.BackgroundImage = null;
            this.rushButton.Name = "rushButton";
            this.rushButton.UseVisualStyleBackColor = true;
            this.rushButton.Click += new System.EventHandler(this.rushButton_Click);
            // 
            // useToiletButton
            // 
            this.useToiletButton.AccessibleDescription = null;
            this.useToiletButton.AccessibleName = null;
            resources.ApplyResources(this.useToiletButton, "useToiletButton");
            this.useToiletButton.BackgroundImage = null;
            this.useToiletButton.Name = "useToiletButton";
            this.useToiletButton.UseVisualStyleBackColor = true;
            this.useToiletButton.Click += new System.EventHandler(this.useToiletButton_Click);
            // 
            // label
            // 
            this.label.AccessibleDescription = null;
            this.label.AccessibleName = null;
            resources.ApplyResources(this.label, "label");
            this.label.BackColor = System.Drawing.Color.Transparent;
            this.label.ForeColor = System.Drawing.Color.Gray;
            this.label.Name = "label";
            // 
            // peeQuestionLabel
            // 
            this.peeQuestionLabel.AccessibleDescription = null;
            this.peeQuestionLabel.AccessibleName = null;
            resources.ApplyResources(this.peeQuestionLabel, "peeQuestionLabel");
            this.peeQuestionLabel.BackColor = System.Drawing.Color.Transparent;
            this.peeQuestionLabel.ForeColor = System.Drawing.Color.DimGray;
            this.peeQuestionLabel.Name = "peeQuestionLabel";
            // 
            // labelPanel
            // 
            this.labelPanel.AccessibleDescription = null;
            this.labelPanel.AccessibleName = null;
            resources.ApplyResources(this.labelPanel, "labelPanel");
            this.labelPanel.BackColor = System.Drawing.Color.Transparent;
            this.labelPanel.BackgroundImage = null;
            this.labelPanel.Controls.Add(this.inWashroomLabel);
            this.labelPanel.Controls.Add(this.peeQuestionLabel);
            this.labelPanel.Font = null;
            this.labelPanel.Name = "labelPanel";
            // 
            // inWashroomLabel
            // 
            this.inWashroomLabel.AccessibleDescription = null;
            this.inWashroomLabel.AccessibleName = null;
            resources.ApplyResources(this.inWashroomLabel, "inWashroomLabel");
            this.inWashroomLabel.BackColor = System.Drawing.Color.Transparent;
            this.inWashroomLabel.ForeColor = System.Drawing.Color.DimGray;
            this.inWashroomLabel.Name = "inWashroomLabel";
            // 
            // BreakTimerForm
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.ControlBox = false;
            this.Controls.Add(this.labelPanel);
            this.Controls.Add(this.label);
            this.Controls.Add(this.buttonsPanel);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = null;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BreakTimerForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.BreakTimerForm_Paint);
            this.Shown += new System.EventHandler(this.BreakTimerForm_Shown);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.BreakTimerForm_FormClosed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BreakTimerForm_FormClosing);
            this.buttonsPanel.ResumeLayout(false);
            this.labelPanel.ResumeLayout(false);
            this.labelPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.FlowLayoutPanel buttonsPanel;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button wetPantsButton;
        private System.Windows.Forms.Label label;
        private System.Windows.Forms.Label peeQuestionLabel;
        private System.Windows.Forms.Button holdItButton;
        private System.Windows.Forms.FlowLayoutPanel labelPanel;
        private System.Windows.Forms.Label inWashroomLabel;
        private System.Windows.Forms.Button useToiletButton;
        private System.Windows.Forms.Button rushButton;
    }
}
