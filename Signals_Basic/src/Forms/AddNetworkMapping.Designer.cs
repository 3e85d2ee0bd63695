namespace Signals_Basic.Forms
{
	partial class AddNetworkMapping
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
			this.imgSrcList = new System.Windows.Forms.ListBox();
			this.networkList = new System.Windows.Forms.ListView();
			this.aliasColumn = new System.Windows.Forms.ColumnHeader();
			this.ipColumn = new System.Windows.Forms.ColumnHeader();
			this.portColumn = new System.Windows.Forms.ColumnHeader();
			this.OKButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// imgSrcList
			// 
			this.imgSrcList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)));
			this.imgSrcList.FormattingEnabled = true;
			this.imgSrcList.Location = new System.Drawing.Point(12, 12);
			this.imgSrcList.Name = "imgSrcList";
			this.imgSrcList.Size = new System.Drawing.Size(77, 108);
			this.imgSrcList.TabIndex = 0;
			this.imgSrcList.SelectedIndexChanged += new System.EventHandler(this.imgSrcList_SelectedIndexChanged);
			// 
			// networkList
			// 
			this.networkList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.networkList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
						this.aliasColumn,
						this.ipColumn,
						this.portColumn});
			this.networkList.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.networkList.FullRowSelect = true;
			this.networkList.HideSelection = false;
			this.networkList.Location = new System.Drawing.Point(103, 12);
			this.networkList.Name = "networkList";
			this.networkList.Size = new System.Drawing.Size(396, 108);
			this.networkList.TabIndex = 2;
			this.networkList.UseCompatibleStateImageBehavior = false;
			this.networkList.View = System.Windows.Forms.View.Details;
			this.networkList.SelectedIndexChanged += new System.EventHandler(this.networkList_SelectedIndexChanged);
			// 
			// aliasColumn
			// 
			this.aliasColumn.Text = "Alias";
			this.aliasColumn.Width = 200;
			// 
			// ipColumn
			// 
			this.ipColumn.Text = "IP Address";
			this.ipColumn.Width = 100;
			// 
			// portColumn
			// 
			this.portColumn.Text = "Port";
			this.portColumn.Width = 90;
			// 
			// OKButton
			// 
			this.OKButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKButton.Enabled = false;
			this.OKButton.Location = new System.Drawing.Point(424, 128);
			this.OKButton.Name = "OKButton";
			this.OKButton.Size = new System.Drawing.Size(75, 23);
			this.OKButton.TabIndex = 3;
			this.OKButton.Text = "OK";
			this.OKButton.UseVisualStyleBackColor = true;
			this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(343, 128);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 4;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// AddNetworkMapping
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(511, 163);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.OKButton);
			this.Controls.Add(this.networkList);
			this.Controls.Add(this.imgSrcList);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddNetworkMapping";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Bind to";
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.ListBox imgSrcList;
		private System.Windows.Forms.ListView networkList;
		private System.Windows.Forms.ColumnHeader aliasColumn;
		private System.Windows.Forms.ColumnHeader ipColumn;
		private System.Windows.Forms.ColumnHeader portColumn;
		private System.Windows.Forms.Button OKButton;
		private System.Windows.Forms.Button cancelButton;
	}
}
