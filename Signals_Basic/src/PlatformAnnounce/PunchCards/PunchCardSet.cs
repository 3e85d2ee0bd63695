/*
 * Designer setup creating the 256x210 canvas and wiring its mouse events.
 */
using System.Windows.Forms;

namespace Signals_Basic.PlatformAnnounce.PunchCards
{
    public partial class PunchCardSet : UserControl
    {
        private void InitializeComponent()
        {
            this.canvas = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).BeginInit();
            this.SuspendLayout();
            // 
            // canvas
            // 
            this.canvas.BackColor = System.Drawing.Color.White;
            this.canvas.Image = global::Signals_Basic.PlatformAnnounce.PCResources.blank;
            this.canvas.Location = new System.Drawing.Point(0, 0);
            this.canvas.Margin = new System.Windows.Forms.Padding(0);
            this.canvas.Name = "canvas";
            this.canvas.Size = new System.Drawing.Size(256, 210);
            this.canvas.TabIndex = 0;
            this.canvas.TabStop = false;
            this.canvas.MouseLeave += new System.EventHandler(this.canvas_MouseLeave);
            this.canvas.MouseMove += new System.Windows.Forms.MouseEventHandler(this.canvas_MouseMove);
            this.canvas.MouseDown += new System.Windows.Forms.MouseEventHandler(this.canvas_MouseDown);
            this.canvas.MouseHover += new System.EventHandler(this.canvas_MouseHover);
            // 
            // PunchCardSet
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.canvas);
            this.Name = "PunchCardSet";
            this.Size = new System.Drawing.Size(256, 210);
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
