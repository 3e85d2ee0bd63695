namespace Signals_Basic.Forms
{
	partial class RRCrossingViewer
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
			this.crossingChooser = new System.Windows.Forms.ComboBox();
			this.canvas = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.canvas)).BeginInit();
			this.SuspendLayout();
			//
			// crossingChooser
			//
			this.crossingChooser.FormattingEnabled = true;
			this.crossingChooser.Location = new System.Drawing.Point(12, 12);
			this.crossingChooser.Name = "crossingChooser";
			this.crossingChooser.Size = new System.Drawing.Size(240, 21);
			this.crossingChooser.TabIndex = 1;
			this.crossingChooser.SelectedIndexChanged += new System.EventHandler(this.crossingChooser_SelectedIndexChanged);
			//
			// canvas
			//
			this.canvas.Location = new System.Drawing.Point(12, 52);
			this.canvas.Name = "canvas";
			this.canvas.Size = new System.Drawing.Size(240, 148);
			this.canvas.TabIndex = 2;
			this.canvas.TabStop = false;
			//
			// RRCrossingViewer
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(266, 212);
			this.Controls.Add(this.canvas);
			this.Controls.Add(this.crossingChooser);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "RRCrossingViewer";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "RRCrossingViewer";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.RRCrossingViewer_FormClosed);
			((System.ComponentModel.ISupportInitialize)(this.canvas)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.ComboBox crossingChooser;
		private System.Windows.Forms.PictureBox canvas;
	}
}
