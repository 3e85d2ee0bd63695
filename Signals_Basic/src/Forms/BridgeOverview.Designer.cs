namespace Signals_Basic.Forms
{
    partial class BridgeOverview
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BridgeOverview));
            this.images = new System.Windows.Forms.ImageList(this.components);
            this.bridgeList = new Common.Widgets.SuperListView();
            this.imageColumn = new System.Windows.Forms.ColumnHeader();
            this.bridgeDescColumn = new System.Windows.Forms.ColumnHeader();
            this.statusCol = new System.Windows.Forms.ColumnHeader();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.causeDefectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.causeAccidentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.forceAlarmToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.repairToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // images
            // 
            this.images.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("images.ImageStream")));
            this.images.TransparentColor = System.Drawing.Color.Transparent;
            this.images.Images.SetKeyName(0, "crossing_ui_open.png");
            this.images.Images.SetKeyName(1, "crossing_ui_closed.png");
            this.images.Images.SetKeyName(2, "crossing_ui_opening.png");
            this.images.Images.SetKeyName(3, "crossing_ui_closing.png");
            this.images.Images.SetKeyName(4, "crossing_ui_error.png");
            // 
            // bridgeList
            // 
            this.bridgeList.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.bridgeList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.imageColumn,
            this.bridgeDescColumn,
            this.statusCol});
            this.bridgeList.ContextMenuStrip = this.contextMenu;
            resources.ApplyResources(this.bridgeList, "bridgeList");
            this.bridgeList.FullRowSelect = true;
            this.bridgeList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.bridgeList.HideSelection = false;
            this.bridgeList.MultiSelect = false;
            this.bridgeList.Name = "bridgeList";
            this.bridgeList.OwnerDraw = true;
            this.bridgeList.UseCompatibleStateImageBehavior = false;
            this.bridgeList.View = System.Windows.Forms.View.Details;
            this.bridgeList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.bridgeList_ColumnClick);
            // 
            // imageColumn
            // 
            resources.ApplyResources(this.imageColumn, "imageColumn");
            // 
            // bridgeDescColumn
            // 
            resources.ApplyResources(this.bridgeDescColumn, "bridgeDescColumn");
            // 
            // statusCol
            // 
            resources.ApplyResources(this.statusCol, "statusCol");
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.causeDefectToolStripMenuItem,
            this.causeAccidentToolStripMenuItem,
            this.forceAlarmToolStripMenuItem,
            this.repairToolStripMenuItem});
            this.contextMenu.Name = "contextMenu";
            this.contextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            resources.ApplyResources(this.contextMenu, "contextMenu");
            this.contextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenu_Opening);
            // 
            // causeDefectToolStripMenuItem
            // 
            this.causeDefectToolStripMenuItem.Name = "causeDefectToolStripMenuItem";
            resources.ApplyResources(this.causeDefectToolStripMenuItem, "causeDefectToolStripMenuItem");
            // 
            // causeAccidentToolStripMenuItem
            // 
            this.causeAccidentToolStripMenuItem.Name = "causeAccidentToolStripMenuItem";
            resources.ApplyResources(this.causeAccidentToolStripMenuItem, "causeAccidentToolStripMenuItem");
            // 
            // forceAlarmToolStripMenuItem
            // 
            this.forceAlarmToolStripMenuItem.Name = "forceAlarmToolStripMenuItem";
            resources.ApplyResources(this.forceAlarmToolStripMenuItem, "forceAlarmToolStripMenuItem");
            // 
            // repairToolStripMenuItem
            // 
            this.repairToolStripMenuItem.Name = "repairToolStripMenuItem";
            resources.ApplyResources(this.repairToolStripMenuItem, "repairToolStripMenuItem");
            // 
            // BridgeOverview
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.bridgeList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.Name = "BridgeOverview";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BridgeOverview_FormClosing);
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private Common.Widgets.SuperListView bridgeList;
        private System.Windows.Forms.ColumnHeader imageColumn;
        private System.Windows.Forms.ImageList images;
        private System.Windows.Forms.ColumnHeader statusCol;
        private System.Windows.Forms.ColumnHeader bridgeDescColumn;
        private System.Windows.Forms.ContextMenuStrip contextMenu;
        private System.Windows.Forms.ToolStripMenuItem causeDefectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem causeAccidentToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem repairToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem forceAlarmToolStripMenuItem;
    }
}
