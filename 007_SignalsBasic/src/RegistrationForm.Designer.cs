using System;

namespace Signals_Basic
{
	partial class RegistrationForm
	{
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RegistrationForm));
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.registerButton = new System.Windows.Forms.Button();
            this.notNowButton = new System.Windows.Forms.Button();
            this.alreadyRegisteredButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.newslettersCheck = new System.Windows.Forms.CheckBox();
            this.label9 = new System.Windows.Forms.Label();
            this.regKeyBox = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.emailBox = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.lNameBox = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.fNameBox = new System.Windows.Forms.TextBox();
            this.splittr = new System.Windows.Forms.Label();
            this.flowLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AccessibleDescription = null;
            this.flowLayoutPanel1.AccessibleName = null;
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.BackgroundImage = null;
            this.flowLayoutPanel1.Controls.Add(this.registerButton);
            this.flowLayoutPanel1.Controls.Add(this.notNowButton);
            this.flowLayoutPanel1.Controls.Add(this.alreadyRegisteredButton);
            this.flowLayoutPanel1.Font = null;
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // registerButton
            // 
            this.registerButton.AccessibleDescription = null;
            this.registerButton.AccessibleName = null;
            resources.ApplyResources(this.registerButton, "registerButton");
            this.registerButton.BackgroundImage = null;
            this.registerButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.registerButton.Name = "registerButton";
            this.registerButton.UseVisualStyleBackColor = true;
            this.registerButton.Click += new System.EventHandler(this.registerButton_Click);
            // 
            // notNowButton
            // 
            this.notNowButton.AccessibleDescription = null;
            this.notNowButton.AccessibleName = null;
            resources.ApplyResources(this.notNowButton, "notNowButton");
            this.notNowButton.BackgroundImage = null;
            this.notNowButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.notNowButton.Name = "notNowButton";
            this.notNowButton.UseVisualStyleBackColor = true;
            // 
            // alreadyRegisteredButton
            // 
            this.alreadyRegisteredButton.AccessibleDescription = null;
            this.alreadyRegisteredButton.AccessibleName = null;
            resources.ApplyResources(this.alreadyRegisteredButton, "alreadyRegisteredButton");
            this.alreadyRegisteredButton.BackgroundImage = null;
            this.alreadyRegisteredButton.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.alreadyRegisteredButton.Name = "alreadyRegisteredButton";
            this.alreadyRegisteredButton.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label1.Name = "label1";
            // 
            // panel1
            // 
            this.panel1.AccessibleDescription = null;
            this.panel1.AccessibleName = null;
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BackgroundImage = null;
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Font = null;
            this.panel1.Name = "panel1";
            // 
            // label5
            // 
            this.label5.AccessibleDescription = null;
            this.label5.AccessibleName = null;
            resources.ApplyResources(this.label5, "label5");
            this.label5.Font = null;
            this.label5.Name = "label5";
            this.label5.Click += new System.EventHandler(this.label5_Click);
            // 
            // label4
            // 
            this.label4.AccessibleDescription = null;
            this.label4.AccessibleName = null;
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label3
            // 
            this.label3.AccessibleDescription = null;
            this.label3.AccessibleName = null;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Font = null;
            this.label3.Name = "label3";
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // panel2
            // 
            this.panel2.AccessibleDescription = null;
            this.panel2.AccessibleName = null;
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.BackgroundImage = null;
            this.panel2.Controls.Add(this.newslettersCheck);
            this.panel2.Controls.Add(this.label9);
            this.panel2.Controls.Add(this.regKeyBox);
            this.panel2.Controls.Add(this.label8);
            this.panel2.Controls.Add(this.emailBox);
            this.panel2.Controls.Add(this.label7);
            this.panel2.Controls.Add(this.lNameBox);
            this.panel2.Controls.Add(this.label6);
            this.panel2.Controls.Add(this.fNameBox);
            this.panel2.Font = null;
            this.panel2.Name = "panel2";
            // 
            // newslettersCheck
            // 
            this.newslettersCheck.AccessibleDescription = null;
            this.newslettersCheck.AccessibleName = null;
            resources.ApplyResources(this.newslettersCheck, "newslettersCheck");
            this.newslettersCheck.BackgroundImage = null;
            this.newslettersCheck.Font = null;
            this.newslettersCheck.Name = "newslettersCheck";
            this.newslettersCheck.UseVisualStyleBackColor = true;
            // 
            // label9
            // 
            this.label9.AccessibleDescription = null;
            this.label9.AccessibleName = null;
            resources.ApplyResources(this.label9, "label9");
            this.label9.Font = null;
            this.label9.Name = "label9";
            // 
            // regKeyBox
            // 
            this.regKeyBox.AccessibleDescription = null;
            this.regKeyBox.AccessibleName = null;
            resources.ApplyResources(this.regKeyBox, "regKeyBox");
            this.regKeyBox.BackgroundImage = null;
            this.regKeyBox.Name = "regKeyBox";
            this.regKeyBox.TextChanged += new System.EventHandler(this.regKeyBox_TextChanged);
            this.regKeyBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.regKeyBox_KeyPress);
            // 
            // label8
            // 
            this.label8.AccessibleDescription = null;
            this.label8.AccessibleName = null;
            resources.ApplyResources(this.label8, "label8");
            this.label8.Font = null;
            this.label8.Name = "label8";
            // 
            // emailBox
            // 
            this.emailBox.AccessibleDescription = null;
            this.emailBox.AccessibleName = null;
            resources.ApplyResources(this.emailBox, "emailBox");
            this.emailBox.BackgroundImage = null;
            this.emailBox.Font = null;
            this.emailBox.Name = "emailBox";
            this.emailBox.TextChanged += new System.EventHandler(this.emailBox_TextChanged);
            // 
            // label7
            // 
            this.label7.AccessibleDescription = null;
            this.label7.AccessibleName = null;
            resources.ApplyResources(this.label7, "label7");
            this.label7.Font = null;
            this.label7.Name = "label7";
            // 
            // lNameBox
            // 
            this.lNameBox.AccessibleDescription = null;
            this.lNameBox.AccessibleName = null;
            resources.ApplyResources(this.lNameBox, "lNameBox");
            this.lNameBox.BackgroundImage = null;
            this.lNameBox.Font = null;
            this.lNameBox.Name = "lNameBox";
            this.lNameBox.TextChanged += new System.EventHandler(this.lNameBox_TextChanged);
            // 
            // label6
            // 
            this.label6.AccessibleDescription = null;
            this.label6.AccessibleName = null;
            resources.ApplyResources(this.label6, "label6");
            this.label6.Font = null;
            this.label6.Name = "label6";
            // 
            // fNameBox
            // 
            this.fNameBox.AccessibleDescription = null;
            this.fNameBox.AccessibleName = null;
            resources.ApplyResources(this.fNameBox, "fNameBox");
            this.fNameBox.BackgroundImage = null;
            this.fNameBox.Font = null;
            this.fNameBox.Name = "fNameBox";
            this.fNameBox.TextChanged += new System.EventHandler(this.fNameBox_TextChanged);
            // 
            // splittr
            // 
            this.splittr.AccessibleDescription = null;
            this.splittr.AccessibleName = null;
            resources.ApplyResources(this.splittr, "splittr");
            this.splittr.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splittr.Font = null;
            this.splittr.Name = "splittr";
            // 
            // RegistrationForm
            // 
            this.AcceptButton = this.registerButton;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.BackgroundImage = null;
            this.CancelButton = this.notNowButton;
            this.ControlBox = false;
            this.Controls.Add(this.splittr);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.DoubleBuffered = true;
            this.Icon = null;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RegistrationForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.RegistrationForm_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.RegistrationForm_FormClosing);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.Button registerButton;
		private System.Windows.Forms.Button notNowButton;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TextBox emailBox;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TextBox lNameBox;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox fNameBox;
		private System.Windows.Forms.TextBox regKeyBox;
		private System.Windows.Forms.CheckBox newslettersCheck;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Button alreadyRegisteredButton;
        private System.Windows.Forms.Label splittr;
	}
}
