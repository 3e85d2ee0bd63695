namespace Signals_Basic
{
    partial class About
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(About));
            this.buildInfo = new System.Windows.Forms.PictureBox();
            this.button1 = new System.Windows.Forms.Button();
            this.regInfo = new System.Windows.Forms.PictureBox();
            this.credits1 = new Common.Widgets.Credits();
            ((System.ComponentModel.ISupportInitialize)(this.buildInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.regInfo)).BeginInit();
            this.SuspendLayout();
            // 
            // buildInfo
            // 
            this.buildInfo.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.buildInfo, "buildInfo");
            this.buildInfo.Name = "buildInfo";
            this.buildInfo.TabStop = false;
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.BackColor = System.Drawing.SystemColors.Control;
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // regInfo
            // 
            this.regInfo.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.regInfo, "regInfo");
            this.regInfo.Name = "regInfo";
            this.regInfo.TabStop = false;
            // 
            // credits1
            // 
            this.credits1.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.credits1, "credits1");
            this.credits1.Name = "credits1";
            this.credits1.RTFCreditText = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1033{\\fonttbl{\\f0\\fnil\\fcharset0 Microsoft Sans Serif;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\par\r\n}\r\n";
            // 
            // About
            // 
            this.AcceptButton = this.button1;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(226)))), ((int)(((byte)(226)))), ((int)(((byte)(226)))));
            this.Controls.Add(this.credits1);
            this.Controls.Add(this.regInfo);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.buildInfo);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "About";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.About_Load);
            this.Activated += new System.EventHandler(this.About_Activated);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.About_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.buildInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.regInfo)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PictureBox buildInfo;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.PictureBox regInfo;
        private Common.Widgets.Credits credits1;
    }
}
