namespace Signals_Basic.Forms
{
	partial class MultiPlayerStatusForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ListView peerList;
		private System.Windows.Forms.Button kickButton;
		private System.Windows.Forms.Button banButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Label uptime;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ColumnHeader playerColumn;
		private System.Windows.Forms.ColumnHeader addressColumn;
		private System.Windows.Forms.Label receivedValue;
		private System.Windows.Forms.Label sentValue;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.ColumnHeader pingColumn;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label codeLabel;
		private System.Windows.Forms.Button copyCodeButton;
		private System.Windows.Forms.Button copyPasswordButton;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.CheckBox topMostCheck;
		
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

		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultiPlayerStatusForm));
            this.peerList = new System.Windows.Forms.ListView();
            this.playerColumn = new System.Windows.Forms.ColumnHeader();
            this.addressColumn = new System.Windows.Forms.ColumnHeader();
            this.pingColumn = new System.Windows.Forms.ColumnHeader();
            this.kickButton = new System.Windows.Forms.Button();
            this.banButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.uptime = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.receivedValue = new System.Windows.Forms.Label();
            this.sentValue = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.codeLabel = new System.Windows.Forms.Label();
            this.copyCodeButton = new System.Windows.Forms.Button();
            this.copyPasswordButton = new System.Windows.Forms.Button();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.topMostCheck = new System.Windows.Forms.CheckBox();
            this.certLabel = new System.Windows.Forms.Label();
            this.ratingBox = new System.Windows.Forms.PictureBox();
            this.certPanel = new System.Windows.Forms.Panel();
            this.certInfoPanel = new System.Windows.Forms.Panel();
            this.loginLabel = new System.Windows.Forms.Label();
            this.downLabel = new System.Windows.Forms.Label();
            this.upLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.ratingBox)).BeginInit();
            this.certPanel.SuspendLayout();
            this.certInfoPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // peerList
            // 
            this.peerList.AccessibleDescription = null;
            this.peerList.AccessibleName = null;
            resources.ApplyResources(this.peerList, "peerList");
            this.peerList.BackgroundImage = null;
            this.peerList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.playerColumn,
            this.addressColumn,
            this.pingColumn});
            this.peerList.FullRowSelect = true;
            this.peerList.HideSelection = false;
            this.peerList.MultiSelect = false;
            this.peerList.Name = "peerList";
            this.peerList.UseCompatibleStateImageBehavior = false;
            this.peerList.View = System.Windows.Forms.View.Details;
            this.peerList.SelectedIndexChanged += new System.EventHandler(this.peerList_SelectedIndexChanged);
            // 
            // playerColumn
            // 
            resources.ApplyResources(this.playerColumn, "playerColumn");
            // 
            // addressColumn
            // 
            resources.ApplyResources(this.addressColumn, "addressColumn");
            // 
            // pingColumn
            // 
            resources.ApplyResources(this.pingColumn, "pingColumn");
            // 
            // kickButton
            // 
            this.kickButton.AccessibleDescription = null;
            this.kickButton.AccessibleName = null;
            resources.ApplyResources(this.kickButton, "kickButton");
            this.kickButton.BackgroundImage = null;
            this.kickButton.Name = "kickButton";
            this.kickButton.UseVisualStyleBackColor = true;
            this.kickButton.Click += new System.EventHandler(this.kickButton_Click);
            // 
            // banButton
            // 
            this.banButton.AccessibleDescription = null;
            this.banButton.AccessibleName = null;
            resources.ApplyResources(this.banButton, "banButton");
            this.banButton.BackgroundImage = null;
            this.banButton.Name = "banButton";
            this.banButton.UseVisualStyleBackColor = true;
            this.banButton.Click += new System.EventHandler(this.banButton_Click);
            // 
            // okButton
            // 
            this.okButton.AccessibleDescription = null;
            this.okButton.AccessibleName = null;
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.BackgroundImage = null;
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // uptime
            // 
            this.uptime.AccessibleDescription = null;
            this.uptime.AccessibleName = null;
            resources.ApplyResources(this.uptime, "uptime");
            this.uptime.Name = "uptime";
            // 
            // label6
            // 
            this.label6.AccessibleDescription = null;
            this.label6.AccessibleName = null;
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // receivedValue
            // 
            this.receivedValue.AccessibleDescription = null;
            this.receivedValue.AccessibleName = null;
            resources.ApplyResources(this.receivedValue, "receivedValue");
            this.receivedValue.Name = "receivedValue";
            // 
            // sentValue
            // 
            this.sentValue.AccessibleDescription = null;
            this.sentValue.AccessibleName = null;
            resources.ApplyResources(this.sentValue, "sentValue");
            this.sentValue.Name = "sentValue";
            // 
            // label9
            // 
            this.label9.AccessibleDescription = null;
            this.label9.AccessibleName = null;
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // label10
            // 
            this.label10.AccessibleDescription = null;
            this.label10.AccessibleName = null;
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // codeLabel
            // 
            this.codeLabel.AccessibleDescription = null;
            this.codeLabel.AccessibleName = null;
            resources.ApplyResources(this.codeLabel, "codeLabel");
            this.codeLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.codeLabel.Name = "codeLabel";
            // 
            // copyCodeButton
            // 
            this.copyCodeButton.AccessibleDescription = null;
            this.copyCodeButton.AccessibleName = null;
            resources.ApplyResources(this.copyCodeButton, "copyCodeButton");
            this.copyCodeButton.BackgroundImage = null;
            this.copyCodeButton.Name = "copyCodeButton";
            this.copyCodeButton.UseVisualStyleBackColor = true;
            this.copyCodeButton.Click += new System.EventHandler(this.copyCodeButton_Click);
            // 
            // copyPasswordButton
            // 
            this.copyPasswordButton.AccessibleDescription = null;
            this.copyPasswordButton.AccessibleName = null;
            resources.ApplyResources(this.copyPasswordButton, "copyPasswordButton");
            this.copyPasswordButton.BackgroundImage = null;
            this.copyPasswordButton.Name = "copyPasswordButton";
            this.copyPasswordButton.UseVisualStyleBackColor = true;
            this.copyPasswordButton.Click += new System.EventHandler(this.copyPasswordButton_Click);
            // 
            // passwordLabel
            // 
            this.passwordLabel.AccessibleDescription = null;
            this.passwordLabel.AccessibleName = null;
            resources.ApplyResources(this.passwordLabel, "passwordLabel");
            this.passwordLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.passwordLabel.Name = "passwordLabel";
            // 
            // topMostCheck
            // 
            this.topMostCheck.AccessibleDescription = null;
            this.topMostCheck.AccessibleName = null;
            resources.ApplyResources(this.topMostCheck, "topMostCheck");
            this.topMostCheck.BackgroundImage = null;
            this.topMostCheck.Name = "topMostCheck";
            this.topMostCheck.UseVisualStyleBackColor = true;
            this.topMostCheck.CheckedChanged += new System.EventHandler(this.topMostCheck_CheckedChanged);
            // 
            // certLabel
            // 
            this.certLabel.AccessibleDescription = null;
            this.certLabel.AccessibleName = null;
            resources.ApplyResources(this.certLabel, "certLabel");
            this.certLabel.Name = "certLabel";
            // 
            // ratingBox
            // 
            this.ratingBox.AccessibleDescription = null;
            this.ratingBox.AccessibleName = null;
            resources.ApplyResources(this.ratingBox, "ratingBox");
            this.ratingBox.BackColor = System.Drawing.Color.Transparent;
            this.ratingBox.BackgroundImage = null;
            this.ratingBox.Font = null;
            this.ratingBox.ImageLocation = null;
            this.ratingBox.Name = "ratingBox";
            this.ratingBox.TabStop = false;
            // 
            // certPanel
            // 
            this.certPanel.AccessibleDescription = null;
            this.certPanel.AccessibleName = null;
            resources.ApplyResources(this.certPanel, "certPanel");
            this.certPanel.BackgroundImage = global::Signals_Basic.Properties.Resources.stars_base;
            this.certPanel.Controls.Add(this.ratingBox);
            this.certPanel.Font = null;
            this.certPanel.Name = "certPanel";
            // 
            // certInfoPanel
            // 
            this.certInfoPanel.AccessibleDescription = null;
            this.certInfoPanel.AccessibleName = null;
            resources.ApplyResources(this.certInfoPanel, "certInfoPanel");
            this.certInfoPanel.BackgroundImage = global::Signals_Basic.Properties.Resources.certinfo;
            this.certInfoPanel.Controls.Add(this.loginLabel);
            this.certInfoPanel.Controls.Add(this.downLabel);
            this.certInfoPanel.Controls.Add(this.upLabel);
            this.certInfoPanel.Font = null;
            this.certInfoPanel.Name = "certInfoPanel";
            // 
            // loginLabel
            // 
            this.loginLabel.AccessibleDescription = null;
            this.loginLabel.AccessibleName = null;
            resources.ApplyResources(this.loginLabel, "loginLabel");
            this.loginLabel.AutoEllipsis = true;
            this.loginLabel.BackColor = System.Drawing.Color.Transparent;
            this.loginLabel.ForeColor = System.Drawing.Color.Gainsboro;
            this.loginLabel.Name = "loginLabel";
            // 
            // downLabel
            // 
            this.downLabel.AccessibleDescription = null;
            this.downLabel.AccessibleName = null;
            resources.ApplyResources(this.downLabel, "downLabel");
            this.downLabel.AutoEllipsis = true;
            this.downLabel.BackColor = System.Drawing.Color.Transparent;
            this.downLabel.ForeColor = System.Drawing.Color.Gainsboro;
            this.downLabel.Name = "downLabel";
            // 
            // upLabel
            // 
            this.upLabel.AccessibleDescription = null;
            this.upLabel.AccessibleName = null;
            resources.ApplyResources(this.upLabel, "upLabel");
            this.upLabel.AutoEllipsis = true;
            this.upLabel.BackColor = System.Drawing.Color.Transparent;
            this.upLabel.ForeColor = System.Drawing.Color.Gainsboro;
            this.upLabel.Name = "upLabel";
            // 
            // MultiPlayerStatusForm
            // 
            this.AcceptButton = this.okButton;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.certInfoPanel);
            this.Controls.Add(this.certPanel);
            this.Controls.Add(this.certLabel);
            this.Controls.Add(this.topMostCheck);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.copyPasswordButton);
            this.Controls.Add(this.copyCodeButton);
            this.Controls.Add(this.codeLabel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.receivedValue);
            this.Controls.Add(this.sentValue);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.uptime);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.banButton);
            this.Controls.Add(this.kickButton);
            this.Controls.Add(this.peerList);
            this.DoubleBuffered = true;
            this.Font = null;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MultiPlayerStatusForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MultiPlayerStatusForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.ratingBox)).EndInit();
            this.certPanel.ResumeLayout(false);
            this.certInfoPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

		}

        private System.Windows.Forms.Label certLabel;
        private System.Windows.Forms.PictureBox ratingBox;
        private System.Windows.Forms.Panel certPanel;
        private System.Windows.Forms.Panel certInfoPanel;
        private System.Windows.Forms.Label loginLabel;
        private System.Windows.Forms.Label downLabel;
        private System.Windows.Forms.Label upLabel;
	}
}
