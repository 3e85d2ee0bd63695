namespace Signals_Basic.Forms
{
    partial class MPServerForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MPServerForm));
            this.label4 = new System.Windows.Forms.Label();
            this.serverPasswordBox = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.cancelButton = new System.Windows.Forms.Button();
            this.connectButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.userNameBox = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.copyClipboard = new System.Windows.Forms.Button();
            this.currIPLabel = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.maxPlayersUpDown = new System.Windows.Forms.NumericUpDown();
            this.label9 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.chattingCheck = new System.Windows.Forms.CheckBox();
            this.chatPopUpCheck = new System.Windows.Forms.CheckBox();
            this.serverPortBox = new System.Windows.Forms.TextBox();
            this.serverNameBox = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.codeLabel = new System.Windows.Forms.Label();
            this.copyCode = new System.Windows.Forms.Button();
            this.label15 = new System.Windows.Forms.Label();
            this.tabs = new System.Windows.Forms.TabControl();
            this.centralTab = new System.Windows.Forms.TabPage();
            this.certifiedCheck = new System.Windows.Forms.CheckBox();
            this.proceedLabel = new System.Windows.Forms.Label();
            this.pleaseWaitLabel = new System.Windows.Forms.Label();
            this.feedbackLabel = new System.Windows.Forms.Label();
            this.setupDispatcherCentral = new System.Windows.Forms.Button();
            this.localTab = new System.Windows.Forms.TabPage();
            this.localErrorLabel = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.localCopyButton = new System.Windows.Forms.Button();
            this.localcodeLabel = new System.Windows.Forms.Label();
            this.setupLocalButton = new System.Windows.Forms.Button();
            this.expertTab = new System.Windows.Forms.TabPage();
            this.label11 = new System.Windows.Forms.Label();
            this.greenStartIndicatorPanel = new System.Windows.Forms.Panel();
            this.label12 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.maxPlayersUpDown)).BeginInit();
            this.tabs.SuspendLayout();
            this.centralTab.SuspendLayout();
            this.localTab.SuspendLayout();
            this.expertTab.SuspendLayout();
            this.greenStartIndicatorPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // serverPasswordBox
            // 
            resources.ApplyResources(this.serverPasswordBox, "serverPasswordBox");
            this.serverPasswordBox.Name = "serverPasswordBox";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.label1.Name = "label1";
            this.label1.Click += new System.EventHandler(this.label1_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // connectButton
            // 
            resources.ApplyResources(this.connectButton, "connectButton");
            this.connectButton.Name = "connectButton";
            this.connectButton.UseVisualStyleBackColor = true;
            this.connectButton.Click += new System.EventHandler(this.connectButton_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // userNameBox
            // 
            resources.ApplyResources(this.userNameBox, "userNameBox");
            this.userNameBox.Name = "userNameBox";
            this.userNameBox.TextChanged += new System.EventHandler(this.userNameBox_TextChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.label3.Name = "label3";
            // 
            // copyClipboard
            // 
            resources.ApplyResources(this.copyClipboard, "copyClipboard");
            this.copyClipboard.Name = "copyClipboard";
            this.copyClipboard.UseVisualStyleBackColor = true;
            this.copyClipboard.Click += new System.EventHandler(this.copyClipboard_Click);
            // 
            // currIPLabel
            // 
            resources.ApplyResources(this.currIPLabel, "currIPLabel");
            this.currIPLabel.Name = "currIPLabel";
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // maxPlayersUpDown
            // 
            resources.ApplyResources(this.maxPlayersUpDown, "maxPlayersUpDown");
            this.maxPlayersUpDown.Maximum = new decimal(new int[] {
            16,
            0,
            0,
            0});
            this.maxPlayersUpDown.Name = "maxPlayersUpDown";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.label9.Name = "label9";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.label7.Name = "label7";
            // 
            // chattingCheck
            // 
            resources.ApplyResources(this.chattingCheck, "chattingCheck");
            this.chattingCheck.Name = "chattingCheck";
            this.chattingCheck.UseVisualStyleBackColor = true;
            // 
            // chatPopUpCheck
            // 
            resources.ApplyResources(this.chatPopUpCheck, "chatPopUpCheck");
            this.chatPopUpCheck.Name = "chatPopUpCheck";
            this.chatPopUpCheck.UseVisualStyleBackColor = true;
            // 
            // serverPortBox
            // 
            this.serverPortBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            resources.ApplyResources(this.serverPortBox, "serverPortBox");
            this.serverPortBox.Name = "serverPortBox";
            this.serverPortBox.TextChanged += new System.EventHandler(this.serverPortBox_TextChanged);
            // 
            // serverNameBox
            // 
            resources.ApplyResources(this.serverNameBox, "serverNameBox");
            this.serverNameBox.Name = "serverNameBox";
            this.serverNameBox.TextChanged += new System.EventHandler(this.serverNameBox_TextChanged);
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // codeLabel
            // 
            resources.ApplyResources(this.codeLabel, "codeLabel");
            this.codeLabel.Name = "codeLabel";
            this.codeLabel.TextChanged += new System.EventHandler(this.codeLabel_TextChanged);
            // 
            // copyCode
            // 
            resources.ApplyResources(this.copyCode, "copyCode");
            this.copyCode.Name = "copyCode";
            this.copyCode.UseVisualStyleBackColor = true;
            this.copyCode.Click += new System.EventHandler(this.copyCode_Click);
            // 
            // label15
            // 
            resources.ApplyResources(this.label15, "label15");
            this.label15.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.label15.Name = "label15";
            // 
            // tabs
            // 
            this.tabs.Controls.Add(this.centralTab);
            this.tabs.Controls.Add(this.localTab);
            this.tabs.Controls.Add(this.expertTab);
            resources.ApplyResources(this.tabs, "tabs");
            this.tabs.Name = "tabs";
            this.tabs.SelectedIndex = 0;
            this.tabs.SelectedIndexChanged += new System.EventHandler(this.tabs_SelectedIndexChanged);
            // 
            // centralTab
            // 
            this.centralTab.Controls.Add(this.certifiedCheck);
            this.centralTab.Controls.Add(this.proceedLabel);
            this.centralTab.Controls.Add(this.pleaseWaitLabel);
            this.centralTab.Controls.Add(this.feedbackLabel);
            this.centralTab.Controls.Add(this.setupDispatcherCentral);
            resources.ApplyResources(this.centralTab, "centralTab");
            this.centralTab.Name = "centralTab";
            this.centralTab.UseVisualStyleBackColor = true;
            // 
            // certifiedCheck
            // 
            resources.ApplyResources(this.certifiedCheck, "certifiedCheck");
            this.certifiedCheck.Name = "certifiedCheck";
            this.certifiedCheck.UseVisualStyleBackColor = true;
            // 
            // proceedLabel
            // 
            resources.ApplyResources(this.proceedLabel, "proceedLabel");
            this.proceedLabel.ForeColor = System.Drawing.Color.Green;
            this.proceedLabel.Name = "proceedLabel";
            // 
            // pleaseWaitLabel
            // 
            resources.ApplyResources(this.pleaseWaitLabel, "pleaseWaitLabel");
            this.pleaseWaitLabel.Name = "pleaseWaitLabel";
            // 
            // feedbackLabel
            // 
            resources.ApplyResources(this.feedbackLabel, "feedbackLabel");
            this.feedbackLabel.Name = "feedbackLabel";
            // 
            // setupDispatcherCentral
            // 
            resources.ApplyResources(this.setupDispatcherCentral, "setupDispatcherCentral");
            this.setupDispatcherCentral.Name = "setupDispatcherCentral";
            this.setupDispatcherCentral.UseVisualStyleBackColor = true;
            this.setupDispatcherCentral.Click += new System.EventHandler(this.setupDispatcherCentral_Click);
            // 
            // localTab
            // 
            this.localTab.Controls.Add(this.localErrorLabel);
            this.localTab.Controls.Add(this.label8);
            this.localTab.Controls.Add(this.localCopyButton);
            this.localTab.Controls.Add(this.localcodeLabel);
            this.localTab.Controls.Add(this.setupLocalButton);
            resources.ApplyResources(this.localTab, "localTab");
            this.localTab.Name = "localTab";
            this.localTab.UseVisualStyleBackColor = true;
            // 
            // localErrorLabel
            // 
            resources.ApplyResources(this.localErrorLabel, "localErrorLabel");
            this.localErrorLabel.Name = "localErrorLabel";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.label8.Name = "label8";
            // 
            // localCopyButton
            // 
            resources.ApplyResources(this.localCopyButton, "localCopyButton");
            this.localCopyButton.Name = "localCopyButton";
            this.localCopyButton.UseVisualStyleBackColor = true;
            this.localCopyButton.Click += new System.EventHandler(this.localCopyButton_Click);
            // 
            // localcodeLabel
            // 
            resources.ApplyResources(this.localcodeLabel, "localcodeLabel");
            this.localcodeLabel.Name = "localcodeLabel";
            // 
            // setupLocalButton
            // 
            resources.ApplyResources(this.setupLocalButton, "setupLocalButton");
            this.setupLocalButton.Name = "setupLocalButton";
            this.setupLocalButton.UseVisualStyleBackColor = true;
            this.setupLocalButton.Click += new System.EventHandler(this.setupLocalButton_Click);
            // 
            // expertTab
            // 
            this.expertTab.Controls.Add(this.label11);
            this.expertTab.Controls.Add(this.label15);
            this.expertTab.Controls.Add(this.label5);
            this.expertTab.Controls.Add(this.copyCode);
            this.expertTab.Controls.Add(this.serverPortBox);
            this.expertTab.Controls.Add(this.button1);
            this.expertTab.Controls.Add(this.codeLabel);
            this.expertTab.Controls.Add(this.currIPLabel);
            this.expertTab.Controls.Add(this.copyClipboard);
            resources.ApplyResources(this.expertTab, "expertTab");
            this.expertTab.Name = "expertTab";
            this.expertTab.UseVisualStyleBackColor = true;
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.label11.Name = "label11";
            // 
            // greenStartIndicatorPanel
            // 
            resources.ApplyResources(this.greenStartIndicatorPanel, "greenStartIndicatorPanel");
            this.greenStartIndicatorPanel.BackColor = System.Drawing.Color.Transparent;
            this.greenStartIndicatorPanel.Controls.Add(this.connectButton);
            this.greenStartIndicatorPanel.Name = "greenStartIndicatorPanel";
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.label12.Name = "label12";
            // 
            // MPServerForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label12);
            this.Controls.Add(this.greenStartIndicatorPanel);
            this.Controls.Add(this.serverNameBox);
            this.Controls.Add(this.tabs);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.userNameBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.serverPasswordBox);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.chattingCheck);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.maxPlayersUpDown);
            this.Controls.Add(this.chatPopUpCheck);
            this.Controls.Add(this.label6);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MPServerForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            ((System.ComponentModel.ISupportInitialize)(this.maxPlayersUpDown)).EndInit();
            this.tabs.ResumeLayout(false);
            this.centralTab.ResumeLayout(false);
            this.centralTab.PerformLayout();
            this.localTab.ResumeLayout(false);
            this.localTab.PerformLayout();
            this.expertTab.ResumeLayout(false);
            this.expertTab.PerformLayout();
            this.greenStartIndicatorPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox serverPasswordBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button connectButton;
        
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox userNameBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown maxPlayersUpDown;
        private System.Windows.Forms.Label currIPLabel;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button copyClipboard;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.CheckBox chattingCheck;
        private System.Windows.Forms.CheckBox chatPopUpCheck;
        private System.Windows.Forms.TextBox serverPortBox;
        private System.Windows.Forms.TextBox serverNameBox;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label codeLabel;
        private System.Windows.Forms.Button copyCode;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.TabControl tabs;
        private System.Windows.Forms.TabPage centralTab;
        private System.Windows.Forms.TabPage localTab;
        private System.Windows.Forms.TabPage expertTab;
        private System.Windows.Forms.Label feedbackLabel;
        private System.Windows.Forms.Button setupDispatcherCentral;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Button localCopyButton;
        private System.Windows.Forms.Label localcodeLabel;
        private System.Windows.Forms.Button setupLocalButton;
        private System.Windows.Forms.Panel greenStartIndicatorPanel;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label pleaseWaitLabel;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label localErrorLabel;
        private System.Windows.Forms.Label proceedLabel;
        private System.Windows.Forms.CheckBox certifiedCheck;

        #endregion
    }
}
