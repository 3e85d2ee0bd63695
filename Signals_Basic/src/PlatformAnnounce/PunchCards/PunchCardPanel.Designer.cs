namespace Signals_Basic.PlatformAnnounce.PunchCards {
    partial class PunchCardPanel {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.ReadButton = new System.Windows.Forms.PictureBox();
            this.card = new System.Windows.Forms.PictureBox();
            this.canvas = new System.Windows.Forms.PictureBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.ReadButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.card)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).BeginInit();
            this.SuspendLayout();
            // 
            // ReadButton
            // 
            this.ReadButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ReadButton.Image = PCResources.start;
            this.ReadButton.Location = new System.Drawing.Point(432, 277);
            this.ReadButton.Name = "ReadButton";
            this.ReadButton.Size = new System.Drawing.Size(29, 14);
            this.ReadButton.TabIndex = 2;
            this.ReadButton.TabStop = false;
            this.ReadButton.Click += new System.EventHandler(this.ReadButton_Click);
            // 
            // card
            // 
            this.card.Image = PCResources.punchcard;
            this.card.Location = new System.Drawing.Point(456, 293);
            this.card.Name = "card";
            this.card.Size = new System.Drawing.Size(72, 11);
            this.card.TabIndex = 1;
            this.card.TabStop = false;
            // 
            // canvas
            // 
            this.canvas.Image = PCResources.full_panel;
            this.canvas.Location = new System.Drawing.Point(0, 0);
            this.canvas.Name = "canvas";
            this.canvas.Size = new System.Drawing.Size(562, 318);
            this.canvas.TabIndex = 0;
            this.canvas.TabStop = false;
            this.canvas.MouseMove += new System.Windows.Forms.MouseEventHandler(this.canvas_MouseMove);
            this.canvas.MouseDown += new System.Windows.Forms.MouseEventHandler(this.canvas_MouseDown);
            // 
            // toolTip
            // 
            this.toolTip.Popup += new System.Windows.Forms.PopupEventHandler(this.toolTip_Popup);
            // 
            // PunchCardPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ReadButton);
            this.Controls.Add(this.card);
            this.Controls.Add(this.canvas);
            this.Name = "PunchCardPanel";
            this.Size = new System.Drawing.Size(562, 318);
            ((System.ComponentModel.ISupportInitialize)(this.ReadButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.card)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.PictureBox canvas;
        private System.Windows.Forms.PictureBox card;
        private System.Windows.Forms.PictureBox ReadButton;
        private System.Windows.Forms.ToolTip toolTip;
    }
}
