/*
 * Shows a block of text in an always-on-top window: one read-only, multiline, unwrapped text box
 * with only a vertical scroll bar and no border fills the whole client area.
 */
using System.Windows.Forms;

namespace Signals_Basic.Forms
{
	public class GenericTextWindow : Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Internal so code elsewhere in the assembly can fill in the text; this form never sets
		/// any text itself.
		/// </summary>
		internal TextBox mainText;

		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainText = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// mainText
			// 
			this.mainText.BackColor = System.Drawing.Color.White;
			this.mainText.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.mainText.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mainText.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mainText.HideSelection = false;
			this.mainText.Location = new System.Drawing.Point(0, 0);
			this.mainText.MaxLength = 2000000000;
			this.mainText.Multiline = true;
			this.mainText.Name = "mainText";
			this.mainText.ReadOnly = true;
			this.mainText.ScrollBars = ScrollBars.Vertical;
			this.mainText.Size = new System.Drawing.Size(449, 327);
			this.mainText.TabIndex = 0;
			this.mainText.WordWrap = false;
			// 
			// GenericTextWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(449, 327);
			this.Controls.Add(this.mainText);
			this.DoubleBuffered = true;
			this.Name = "GenericTextWindow";
			this.ShowIcon = false;
			this.Text = "GenericTextWindow";
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		public GenericTextWindow()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
	}
}
