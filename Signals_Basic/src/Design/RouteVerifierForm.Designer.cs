namespace Signals_Basic.Design {
	partial class RouteVerifierForm {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.signalListBox = new System.Windows.Forms.ListBox();
			this.label1 = new System.Windows.Forms.Label();
			this.routeListBox = new System.Windows.Forms.ListBox();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// signalListBox
			// 
			this.signalListBox.FormattingEnabled = true;
			this.signalListBox.Location = new System.Drawing.Point(12, 25);
			this.signalListBox.Name = "signalListBox";
			this.signalListBox.Size = new System.Drawing.Size(73, 251);
			this.signalListBox.TabIndex = 0;
			this.signalListBox.SelectedIndexChanged += new System.EventHandler(this.signalListBox_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(36, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "Signal";
			// 
			// routeListBox
			// 
			this.routeListBox.FormattingEnabled = true;
			this.routeListBox.Location = new System.Drawing.Point(105, 25);
			this.routeListBox.Name = "routeListBox";
			this.routeListBox.Size = new System.Drawing.Size(124, 251);
			this.routeListBox.TabIndex = 2;
			this.routeListBox.SelectedIndexChanged += new System.EventHandler(this.routeListBox_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(102, 9);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(91, 13);
			this.label2.TabIndex = 3;
			this.label2.Text = "Routes For Signal";
			// 
			// RouteVerifierForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(250, 294);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.routeListBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.signalListBox);
			this.Name = "RouteVerifierForm";
			this.Text = "RouteVerifierForm";
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.ListBox signalListBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListBox routeListBox;
		private System.Windows.Forms.Label label2;
	}
}
