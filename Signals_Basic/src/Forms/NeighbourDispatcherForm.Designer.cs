namespace Signals_Basic.Forms {
    partial class NeighbourDispatcherForm {
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.buttonsPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.dispatcherList = new Common.Widgets.SuperListView();
            this.columnSignal = new System.Windows.Forms.ColumnHeader();
            this.columnTrain = new System.Windows.Forms.ColumnHeader();
            this.columnTarget = new System.Windows.Forms.ColumnHeader();
            this.columnStatus = new System.Windows.Forms.ColumnHeader();
            this.statusBar = new System.Windows.Forms.StatusStrip();
            this.menu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SuspendLayout();
            // 
            // buttonsPanel
            // 
            this.buttonsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonsPanel.BackColor = System.Drawing.SystemColors.Control;
            this.buttonsPanel.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.buttonsPanel.Location = new System.Drawing.Point(0, 0);
            this.buttonsPanel.Margin = new System.Windows.Forms.Padding(0);
            this.buttonsPanel.Name = "buttonsPanel";
            this.buttonsPanel.Size = new System.Drawing.Size(473, 30);
            this.buttonsPanel.TabIndex = 2;
            // 
            // dispatcherList
            // 
            this.dispatcherList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dispatcherList.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dispatcherList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnSignal,
            this.columnTrain,
            this.columnTarget,
            this.columnStatus});
            this.dispatcherList.ContextMenuStrip = this.menu;
            this.dispatcherList.FullRowSelect = true;
            this.dispatcherList.HideSelection = false;
            this.dispatcherList.Location = new System.Drawing.Point(0, 30);
            this.dispatcherList.Margin = new System.Windows.Forms.Padding(0);
            this.dispatcherList.MultiSelect = false;
            this.dispatcherList.Name = "dispatcherList";
            this.dispatcherList.OwnerDraw = true;
            this.dispatcherList.ShowGroups = false;
            this.dispatcherList.Size = new System.Drawing.Size(473, 104);
            this.dispatcherList.TabIndex = 3;
            this.dispatcherList.UseCompatibleStateImageBehavior = false;
            this.dispatcherList.View = System.Windows.Forms.View.Details;
            this.dispatcherList.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.dispatcherList_DrawColumnHeader);
            this.dispatcherList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.dispatcherList_ColumnClick);
            this.dispatcherList.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.dispatcherList_DrawSubItem);
            // 
            // columnSignal
            // 
            this.columnSignal.Text = "Signal";
            // 
            // columnTrain
            // 
            this.columnTrain.Text = "Train";
            this.columnTrain.Width = 80;
            // 
            // columnTarget
            // 
            this.columnTarget.Text = "To";
            this.columnTarget.Width = 80;
            // 
            // columnStatus
            // 
            this.columnStatus.Text = "Status";
            this.columnStatus.Width = 221;
            // 
            // statusBar
            // 
            this.statusBar.Location = new System.Drawing.Point(0, 134);
            this.statusBar.Name = "statusBar";
            this.statusBar.Size = new System.Drawing.Size(474, 22);
            this.statusBar.TabIndex = 4;
            this.statusBar.Text = "statusStrip1";
            // 
            // menu
            // 
            this.menu.Name = "menu";
            this.menu.Size = new System.Drawing.Size(153, 26);
            this.menu.Opening += new System.ComponentModel.CancelEventHandler(this.menu_Opening);
            // 
            // NeighbourDispatcherForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(474, 156);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.dispatcherList);
            this.Controls.Add(this.buttonsPanel);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "NeighbourDispatcherForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Neighbouring Dispatchers";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NeighbourDispatcherForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private System.Windows.Forms.FlowLayoutPanel buttonsPanel;
        private Common.Widgets.SuperListView dispatcherList;
        private System.Windows.Forms.ColumnHeader columnSignal;
        private System.Windows.Forms.ColumnHeader columnTrain;
        private System.Windows.Forms.ColumnHeader columnTarget;
        private System.Windows.Forms.ColumnHeader columnStatus;
        private System.Windows.Forms.StatusStrip statusBar;
        private System.Windows.Forms.ContextMenuStrip menu;
    }
}
