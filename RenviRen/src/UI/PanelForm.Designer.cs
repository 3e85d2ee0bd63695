namespace RenviRen.UI
{
    partial class PanelForm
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

        private void InitializeComponent()
        {
            this.scrollableControl = new System.Windows.Forms.ScrollableControl();
            this.container = new System.Windows.Forms.Panel();
            this.canvas = new System.Windows.Forms.PictureBox();
            this.haloBox = new System.Windows.Forms.PictureBox();
            this.scrollableControl.SuspendLayout();
            this.container.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.haloBox)).BeginInit();
            this.SuspendLayout();
            // 
            // scrollableControl
            // 
            this.scrollableControl.Controls.Add(this.container);
            this.scrollableControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scrollableControl.Location = new System.Drawing.Point(0, 0);
            this.scrollableControl.Name = "scrollableControl";
            this.scrollableControl.Size = new System.Drawing.Size(868, 540);
            this.scrollableControl.TabIndex = 101;
            this.scrollableControl.Text = "scrollableControl";
            // 
            // container
            // 
            this.container.Controls.Add(this.canvas);
            this.container.Controls.Add(this.haloBox);
            this.container.Dock = System.Windows.Forms.DockStyle.Fill;
            this.container.Location = new System.Drawing.Point(0, 0);
            this.container.Name = "container";
            this.container.Size = new System.Drawing.Size(868, 540);
            this.container.TabIndex = 102;
            // 
            // canvas
            // 
            this.canvas.BackColor = System.Drawing.Color.Black;
            this.canvas.Location = new System.Drawing.Point(13, 23);
            this.canvas.Name = "canvas";
            this.canvas.Size = new System.Drawing.Size(530, 362);
            this.canvas.TabIndex = 100;
            this.canvas.TabStop = false;
            // 
            // haloBox
            // 
            this.haloBox.BackColor = System.Drawing.Color.Black;
            this.haloBox.Location = new System.Drawing.Point(182, 112);
            this.haloBox.Name = "haloBox";
            this.haloBox.Size = new System.Drawing.Size(530, 362);
            this.haloBox.TabIndex = 101;
            this.haloBox.TabStop = false;
            // 
            // PanelForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(868, 540);
            this.ControlBox = false;
            this.Controls.Add(this.scrollableControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.Name = "PanelForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Panel";
            this.scrollableControl.ResumeLayout(false);
            this.container.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.haloBox)).EndInit();
            this.ResumeLayout(false);
        }

        public System.Windows.Forms.PictureBox canvas;
        internal System.Windows.Forms.ScrollableControl scrollableControl;
        public System.Windows.Forms.PictureBox haloBox;
        private System.Windows.Forms.Panel container;
    }
}
