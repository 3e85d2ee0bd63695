namespace Signals_Basic.PlatformAnnounce.PunchCards
{
    partial class PCKeypad
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.numberEntry = new System.Windows.Forms.TextBox();
            this.canvas = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).BeginInit();
            this.SuspendLayout();
            // 
            // numberEntry
            // 
            this.numberEntry.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.numberEntry.Location = new System.Drawing.Point(95, 162);
            this.numberEntry.Name = "numberEntry";
            this.numberEntry.Size = new System.Drawing.Size(74, 21);
            this.numberEntry.TabIndex = 1;
            this.numberEntry.KeyDown += new System.Windows.Forms.KeyEventHandler(this.numberEntry_KeyDown);
            this.numberEntry.Leave += new System.EventHandler(this.numberEntry_Leave);
            this.numberEntry.KeyUp += new System.Windows.Forms.KeyEventHandler(this.numberEntry_KeyUp);
            this.numberEntry.Enter += new System.EventHandler(this.numberEntry_Enter);
            // 
            // canvas
            // 
            this.canvas.Image = global::Signals_Basic.Properties.Resources.keypadbase;
            this.canvas.Location = new System.Drawing.Point(0, 0);
            this.canvas.Name = "canvas";
            this.canvas.Size = new System.Drawing.Size(169, 183);
            this.canvas.TabIndex = 0;
            this.canvas.TabStop = false;
            this.canvas.VisibleChanged += new System.EventHandler(this.canvas_VisibleChanged);
            this.canvas.MouseMove += new System.Windows.Forms.MouseEventHandler(this.canvas_MouseMove);
            this.canvas.MouseDown += new System.Windows.Forms.MouseEventHandler(this.canvas_MouseDown);
            this.canvas.MouseUp += new System.Windows.Forms.MouseEventHandler(this.canvas_MouseUp);
            // 
            // PCKeypad
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.numberEntry);
            this.Controls.Add(this.canvas);
            this.Name = "PCKeypad";
            this.Size = new System.Drawing.Size(169, 183);
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        internal System.Windows.Forms.PictureBox canvas;
        private System.Windows.Forms.TextBox numberEntry;
    }
}
