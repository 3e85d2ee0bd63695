namespace Signals_Basic.Writtenorders
{
    partial class SignalWOControl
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

        #region Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.canvas = new System.Windows.Forms.PictureBox();
            this.signalBox = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).BeginInit();
            this.SuspendLayout();
            // 
            // canvas
            // 
            this.canvas.Image = global::Signals_Basic.Properties.Resources.writtenorder_signal;
            this.canvas.Location = new System.Drawing.Point(0, 0);
            this.canvas.Name = "canvas";
            this.canvas.Size = new System.Drawing.Size(428, 600);
            this.canvas.TabIndex = 1;
            this.canvas.TabStop = false;
            this.canvas.MouseMove += new System.Windows.Forms.MouseEventHandler(this.canvas_MouseMove);
            // 
            // signalBox
            // 
            this.signalBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.signalBox.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.signalBox.Location = new System.Drawing.Point(113, 141);
            this.signalBox.Name = "signalBox";
            this.signalBox.Size = new System.Drawing.Size(73, 29);
            this.signalBox.TabIndex = 2;
            this.signalBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.signalBox.TextChanged += new System.EventHandler(this.signalBox_TextChanged);
            this.signalBox.MouseEnter += new System.EventHandler(this.signalBox_MouseEnter);
            // 
            // SignalWOControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.signalBox);
            this.Controls.Add(this.canvas);
            this.Name = "SignalWOControl";
            this.Size = new System.Drawing.Size(428, 600);
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox canvas;
        private System.Windows.Forms.TextBox signalBox;
    }
}
