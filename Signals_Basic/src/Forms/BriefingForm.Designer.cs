namespace Signals_Basic.Forms
{
    partial class BriefingForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Label visibilityLabel;
        private System.Windows.Forms.Label riseSetLabel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label dateTime;
        private System.Windows.Forms.Label visibility;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Label rise;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Label set;
        private System.Windows.Forms.Label specialDate;
        private Common.Widgets.TransparentTextBox briefingBox;
        private System.Windows.Forms.Label temperatureLabel;
        private System.Windows.Forms.Label label3;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BriefingForm));
            this.okButton = new System.Windows.Forms.Button();
            this.visibilityLabel = new System.Windows.Forms.Label();
            this.riseSetLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.dateTime = new System.Windows.Forms.Label();
            this.visibility = new System.Windows.Forms.Label();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.rise = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.set = new System.Windows.Forms.Label();
            this.specialDate = new System.Windows.Forms.Label();
            this.temperatureLabel = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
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
            // visibilityLabel
            // 
            this.visibilityLabel.AccessibleDescription = null;
            this.visibilityLabel.AccessibleName = null;
            resources.ApplyResources(this.visibilityLabel, "visibilityLabel");
            this.visibilityLabel.BackColor = System.Drawing.Color.Transparent;
            this.visibilityLabel.ForeColor = System.Drawing.Color.Black;
            this.visibilityLabel.Name = "visibilityLabel";
            // 
            // riseSetLabel
            // 
            this.riseSetLabel.AccessibleDescription = null;
            this.riseSetLabel.AccessibleName = null;
            resources.ApplyResources(this.riseSetLabel, "riseSetLabel");
            this.riseSetLabel.BackColor = System.Drawing.Color.Transparent;
            this.riseSetLabel.ForeColor = System.Drawing.Color.Black;
            this.riseSetLabel.Name = "riseSetLabel";
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Name = "label1";
            // 
            // dateTime
            // 
            this.dateTime.AccessibleDescription = null;
            this.dateTime.AccessibleName = null;
            resources.ApplyResources(this.dateTime, "dateTime");
            this.dateTime.BackColor = System.Drawing.Color.Transparent;
            this.dateTime.ForeColor = System.Drawing.Color.Black;
            this.dateTime.Name = "dateTime";
            // 
            // visibility
            // 
            this.visibility.AccessibleDescription = null;
            this.visibility.AccessibleName = null;
            resources.ApplyResources(this.visibility, "visibility");
            this.visibility.BackColor = System.Drawing.Color.Transparent;
            this.visibility.ForeColor = System.Drawing.Color.Black;
            this.visibility.Name = "visibility";
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AccessibleDescription = null;
            this.flowLayoutPanel1.AccessibleName = null;
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.BackColor = System.Drawing.Color.Transparent;
            this.flowLayoutPanel1.BackgroundImage = null;
            this.flowLayoutPanel1.Controls.Add(this.pictureBox1);
            this.flowLayoutPanel1.Controls.Add(this.rise);
            this.flowLayoutPanel1.Controls.Add(this.pictureBox2);
            this.flowLayoutPanel1.Controls.Add(this.set);
            this.flowLayoutPanel1.Font = null;
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // pictureBox1
            // 
            this.pictureBox1.AccessibleDescription = null;
            this.pictureBox1.AccessibleName = null;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.BackgroundImage = null;
            this.pictureBox1.Font = null;
            this.pictureBox1.Image = global::Signals_Basic.Properties.Resources.small_arrow_up;
            this.pictureBox1.ImageLocation = null;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // rise
            // 
            this.rise.AccessibleDescription = null;
            this.rise.AccessibleName = null;
            resources.ApplyResources(this.rise, "rise");
            this.rise.BackColor = System.Drawing.Color.Transparent;
            this.rise.ForeColor = System.Drawing.Color.Black;
            this.rise.Name = "rise";
            // 
            // pictureBox2
            // 
            this.pictureBox2.AccessibleDescription = null;
            this.pictureBox2.AccessibleName = null;
            resources.ApplyResources(this.pictureBox2, "pictureBox2");
            this.pictureBox2.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox2.BackgroundImage = null;
            this.pictureBox2.Font = null;
            this.pictureBox2.Image = global::Signals_Basic.Properties.Resources.small_arrow_down;
            this.pictureBox2.ImageLocation = null;
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.TabStop = false;
            // 
            // set
            // 
            this.set.AccessibleDescription = null;
            this.set.AccessibleName = null;
            resources.ApplyResources(this.set, "set");
            this.set.BackColor = System.Drawing.Color.Transparent;
            this.set.ForeColor = System.Drawing.Color.Black;
            this.set.Name = "set";
            // 
            // specialDate
            // 
            this.specialDate.AccessibleDescription = null;
            this.specialDate.AccessibleName = null;
            resources.ApplyResources(this.specialDate, "specialDate");
            this.specialDate.BackColor = System.Drawing.Color.Transparent;
            this.specialDate.ForeColor = System.Drawing.Color.Black;
            this.specialDate.Name = "specialDate";
            // 
            // temperatureLabel
            // 
            this.temperatureLabel.AccessibleDescription = null;
            this.temperatureLabel.AccessibleName = null;
            resources.ApplyResources(this.temperatureLabel, "temperatureLabel");
            this.temperatureLabel.BackColor = System.Drawing.Color.Transparent;
            this.temperatureLabel.ForeColor = System.Drawing.Color.Black;
            this.temperatureLabel.Name = "temperatureLabel";
            // 
            // label3
            // 
            this.label3.AccessibleDescription = null;
            this.label3.AccessibleName = null;
            resources.ApplyResources(this.label3, "label3");
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.ForeColor = System.Drawing.Color.Black;
            this.label3.Name = "label3";
            // 
            // BriefingForm
            // 
            this.AcceptButton = this.okButton;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Silver;
            this.BackgroundImage = global::Signals_Basic.Properties.Resources.briefing_bg_lite;
            this.Controls.Add(this.temperatureLabel);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.specialDate);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.visibility);
            this.Controls.Add(this.dateTime);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.riseSetLabel);
            this.Controls.Add(this.visibilityLabel);
            this.Controls.Add(this.okButton);
            this.DoubleBuffered = true;
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BriefingForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Activated += new System.EventHandler(this.BriefingForm_Activated);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        #endregion


    }
}
