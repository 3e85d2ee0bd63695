namespace Signals_Basic.Forms
{
    partial class NeighbourDispatcherForm
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NeighbourDispatcherForm));
            this.buttonsPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.dispatcherList = new Common.Widgets.SuperListView();
            this.columnSignal = new System.Windows.Forms.ColumnHeader();
            this.columnTrain = new System.Windows.Forms.ColumnHeader();
            this.columnTarget = new System.Windows.Forms.ColumnHeader();
            this.columnStatus = new System.Windows.Forms.ColumnHeader();
            this.menu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.statusBar = new System.Windows.Forms.StatusStrip();
            this.SuspendLayout();
            // 
            // buttonsPanel
            // 
            this.buttonsPanel.AccessibleDescription = null;
            this.buttonsPanel.AccessibleName = null;
            resources.ApplyResources(this.buttonsPanel, "buttonsPanel");
            this.buttonsPanel.BackColor = System.Drawing.SystemColors.Control;
            this.buttonsPanel.BackgroundImage = null;
            this.buttonsPanel.Name = "buttonsPanel";
            // 
            // dispatcherList
            // 
            this.dispatcherList.AccessibleDescription = null;
            this.dispatcherList.AccessibleName = null;
            resources.ApplyResources(this.dispatcherList, "dispatcherList");
            this.dispatcherList.BackgroundImage = null;
            this.dispatcherList.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dispatcherList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnSignal,
            this.columnTrain,
            this.columnTarget,
            this.columnStatus});
            this.dispatcherList.ContextMenuStrip = this.menu;
            this.dispatcherList.Font = null;
            this.dispatcherList.FullRowSelect = true;
            this.dispatcherList.HideSelection = false;
            this.dispatcherList.MultiSelect = false;
            this.dispatcherList.Name = "dispatcherList";
            this.dispatcherList.OwnerDraw = true;
            this.dispatcherList.ShowGroups = false;
            this.dispatcherList.UseCompatibleStateImageBehavior = false;
            this.dispatcherList.View = System.Windows.Forms.View.Details;
            this.dispatcherList.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.dispatcherList_DrawColumnHeader);
            this.dispatcherList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.dispatcherList_ColumnClick);
            this.dispatcherList.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.dispatcherList_DrawSubItem);
            // 
            // columnSignal
            // 
            resources.ApplyResources(this.columnSignal, "columnSignal");
            // 
            // columnTrain
            // 
            resources.ApplyResources(this.columnTrain, "columnTrain");
            // 
            // columnTarget
            // 
            resources.ApplyResources(this.columnTarget, "columnTarget");
            // 
            // columnStatus
            // 
            resources.ApplyResources(this.columnStatus, "columnStatus");
            // 
            // menu
            // 
            this.menu.AccessibleDescription = null;
            this.menu.AccessibleName = null;
            resources.ApplyResources(this.menu, "menu");
            this.menu.BackgroundImage = null;
            this.menu.Font = null;
            this.menu.Name = "menu";
            this.menu.Opening += new System.ComponentModel.CancelEventHandler(this.menu_Opening);
            // 
            // statusBar
            // 
            this.statusBar.AccessibleDescription = null;
            this.statusBar.AccessibleName = null;
            resources.ApplyResources(this.statusBar, "statusBar");
            this.statusBar.BackgroundImage = null;
            this.statusBar.Font = null;
            this.statusBar.Name = "statusBar";
            // 
            // NeighbourDispatcherForm
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.dispatcherList);
            this.Controls.Add(this.buttonsPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Icon = null;
            this.Name = "NeighbourDispatcherForm";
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
