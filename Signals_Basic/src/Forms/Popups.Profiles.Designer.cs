namespace Signals_Basic.Forms {
    partial class Profiles {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.consists = new System.Windows.Forms.ComboBox();
            this.canvas = new System.Windows.Forms.PictureBox();
            this.vertUpDown = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.horzUpDown = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.vertUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.horzUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // consists
            // 
            this.consists.FormattingEnabled = true;
            this.consists.Location = new System.Drawing.Point(12, 12);
            this.consists.Name = "consists";
            this.consists.Size = new System.Drawing.Size(417, 21);
            this.consists.TabIndex = 0;
            this.consists.SelectedValueChanged += new System.EventHandler(this.consists_SelectedValueChanged);
            // 
            // canvas
            // 
            this.canvas.BackColor = System.Drawing.Color.White;
            this.canvas.Location = new System.Drawing.Point(12, 126);
            this.canvas.Name = "canvas";
            this.canvas.Size = new System.Drawing.Size(551, 334);
            this.canvas.TabIndex = 1;
            this.canvas.TabStop = false;
            // 
            // vertUpDown
            // 
            this.vertUpDown.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.vertUpDown.Location = new System.Drawing.Point(12, 77);
            this.vertUpDown.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.vertUpDown.Name = "vertUpDown";
            this.vertUpDown.Size = new System.Drawing.Size(120, 20);
            this.vertUpDown.TabIndex = 2;
            this.vertUpDown.ValueChanged += new System.EventHandler(this.vertUpDown_ValueChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 61);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Vertical Scale";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(150, 61);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(84, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Horizontal Scale";
            // 
            // horzUpDown
            // 
            this.horzUpDown.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.horzUpDown.Location = new System.Drawing.Point(150, 77);
            this.horzUpDown.Maximum = new decimal(new int[] {
            100000000,
            0,
            0,
            0});
            this.horzUpDown.Name = "horzUpDown";
            this.horzUpDown.Size = new System.Drawing.Size(120, 20);
            this.horzUpDown.TabIndex = 4;
            this.horzUpDown.ValueChanged += new System.EventHandler(this.horzUpDown_ValueChanged);
            // 
            // Profiles
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(575, 472);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.horzUpDown);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.vertUpDown);
            this.Controls.Add(this.canvas);
            this.Controls.Add(this.consists);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MinimizeBox = false;
            this.Name = "Profiles";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Profiles";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.vertUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.horzUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ComboBox consists;
        private System.Windows.Forms.PictureBox canvas;
        private System.Windows.Forms.NumericUpDown vertUpDown;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown horzUpDown;
    }
}
