namespace Signals_Basic.Forms
{
	partial class CheatWindow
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CheatWindow));
			this.splitContainer2 = new Common.Widgets.SuperSplitter();
			this.listView1 = new Common.Widgets.SuperListView();
			this.upcomingTime = new System.Windows.Forms.ColumnHeader();
			this.upcomingTrainID = new System.Windows.Forms.ColumnHeader();
			this.upcomingType = new System.Windows.Forms.ColumnHeader();
			this.upcomingFrom = new System.Windows.Forms.ColumnHeader();
			this.upcomingETA = new System.Windows.Forms.ColumnHeader();
			this.upcomingETA2 = new System.Windows.Forms.ColumnHeader();
			this.trainsContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.viewTimeTableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.viewConsistToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showTrainsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.splitter = new System.Windows.Forms.ToolStripSeparator();
			this.spawnNowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.cancelArrivalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.moveTrainToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toggleEmergencyBrakeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.listView2 = new Common.Widgets.SuperListView();
			this.iconColumn = new System.Windows.Forms.ColumnHeader();
			this.currentTrainID = new System.Windows.Forms.ColumnHeader();
			this.currentType = new System.Windows.Forms.ColumnHeader();
			this.currentLocation = new System.Windows.Forms.ColumnHeader();
			this.currentDirection = new System.Windows.Forms.ColumnHeader();
			this.currentDestination = new System.Windows.Forms.ColumnHeader();
			this.currentNextPlatform = new System.Windows.Forms.ColumnHeader();
			this.currentDelay = new System.Windows.Forms.ColumnHeader();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.trainInfoLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.splitContainer2.Panel1.SuspendLayout();
			this.splitContainer2.Panel2.SuspendLayout();
			this.splitContainer2.SuspendLayout();
			this.trainsContextMenu.SuspendLayout();
			this.statusStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer2
			// 
			resources.ApplyResources(this.splitContainer2, "splitContainer2");
			this.splitContainer2.BackColor = System.Drawing.Color.Transparent;
			this.splitContainer2.ControlBorders = Common.Widgets.SuperSplitter.Borders.None;
			this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.splitContainer2.Name = "splitContainer2";
			// 
			// splitContainer2.Panel1
			// 
			this.splitContainer2.Panel1.Controls.Add(this.listView1);
			// 
			// splitContainer2.Panel2
			// 
			this.splitContainer2.Panel2.Controls.Add(this.listView2);
			// 
			// listView1
			// 
			resources.ApplyResources(this.listView1, "listView1");
			this.listView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.upcomingTime,
            this.upcomingTrainID,
            this.upcomingType,
            this.upcomingFrom,
            this.upcomingETA,
            this.upcomingETA2});
			this.listView1.ContextMenuStrip = this.trainsContextMenu;
			this.listView1.FullRowSelect = true;
			this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listView1.HideSelection = false;
			this.listView1.MultiSelect = false;
			this.listView1.Name = "listView1";
			this.listView1.OwnerDraw = true;
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.listView1_DrawColumnHeader);
			this.listView1.Resize += new System.EventHandler(this.listView1_Resize);
			this.listView1.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.listView1_DrawItem);
			this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
			this.listView1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listView1_MouseDown);
			this.listView1.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.listView1_DrawSubItem);
			// 
			// upcomingTime
			// 
			resources.ApplyResources(this.upcomingTime, "upcomingTime");
			// 
			// upcomingTrainID
			// 
			resources.ApplyResources(this.upcomingTrainID, "upcomingTrainID");
			// 
			// upcomingType
			// 
			resources.ApplyResources(this.upcomingType, "upcomingType");
			// 
			// upcomingFrom
			// 
			resources.ApplyResources(this.upcomingFrom, "upcomingFrom");
			// 
			// upcomingETA
			// 
			resources.ApplyResources(this.upcomingETA, "upcomingETA");
			// 
			// upcomingETA2
			// 
			resources.ApplyResources(this.upcomingETA2, "upcomingETA2");
			// 
			// trainsContextMenu
			// 
			this.trainsContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.viewTimeTableToolStripMenuItem,
            this.viewConsistToolStripMenuItem,
            this.showTrainsToolStripMenuItem,
            this.splitter,
            this.spawnNowToolStripMenuItem,
            this.cancelArrivalToolStripMenuItem,
            this.moveTrainToolStripMenuItem,
            this.toggleEmergencyBrakeToolStripMenuItem});
			this.trainsContextMenu.Name = "trainsContextMenu";
			this.trainsContextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			resources.ApplyResources(this.trainsContextMenu, "trainsContextMenu");
			this.trainsContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.trainsContextMenu_Opening);
			// 
			// viewTimeTableToolStripMenuItem
			// 
			this.viewTimeTableToolStripMenuItem.Name = "viewTimeTableToolStripMenuItem";
			resources.ApplyResources(this.viewTimeTableToolStripMenuItem, "viewTimeTableToolStripMenuItem");
			this.viewTimeTableToolStripMenuItem.Click += new System.EventHandler(this.viewTimeTableToolStripMenuItem_Click);
			// 
			// viewConsistToolStripMenuItem
			// 
			this.viewConsistToolStripMenuItem.Name = "viewConsistToolStripMenuItem";
			resources.ApplyResources(this.viewConsistToolStripMenuItem, "viewConsistToolStripMenuItem");
			this.viewConsistToolStripMenuItem.Click += new System.EventHandler(this.viewConsistToolStripMenuItem_Click);
			// 
			// showTrainsToolStripMenuItem
			// 
			this.showTrainsToolStripMenuItem.Name = "showTrainsToolStripMenuItem";
			resources.ApplyResources(this.showTrainsToolStripMenuItem, "showTrainsToolStripMenuItem");
			this.showTrainsToolStripMenuItem.Click += new System.EventHandler(this.showTrainsToolStripMenuItem_Click);
			// 
			// splitter
			// 
			this.splitter.BackColor = System.Drawing.SystemColors.Control;
			this.splitter.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.splitter.Name = "splitter";
			resources.ApplyResources(this.splitter, "splitter");
			// 
			// spawnNowToolStripMenuItem
			// 
			this.spawnNowToolStripMenuItem.Name = "spawnNowToolStripMenuItem";
			resources.ApplyResources(this.spawnNowToolStripMenuItem, "spawnNowToolStripMenuItem");
			this.spawnNowToolStripMenuItem.Click += new System.EventHandler(this.spawnNowToolStripMenuItem_Click);
			// 
			// cancelArrivalToolStripMenuItem
			// 
			this.cancelArrivalToolStripMenuItem.Name = "cancelArrivalToolStripMenuItem";
			resources.ApplyResources(this.cancelArrivalToolStripMenuItem, "cancelArrivalToolStripMenuItem");
			this.cancelArrivalToolStripMenuItem.Click += new System.EventHandler(this.cancelArrivalToolStripMenuItem_Click);
			// 
			// moveTrainToolStripMenuItem
			// 
			this.moveTrainToolStripMenuItem.Name = "moveTrainToolStripMenuItem";
			resources.ApplyResources(this.moveTrainToolStripMenuItem, "moveTrainToolStripMenuItem");
			this.moveTrainToolStripMenuItem.Click += new System.EventHandler(this.moveTrainToolStripMenuItem_Click);
			// 
			// toggleEmergencyBrakeToolStripMenuItem
			// 
			this.toggleEmergencyBrakeToolStripMenuItem.Name = "toggleEmergencyBrakeToolStripMenuItem";
			resources.ApplyResources(this.toggleEmergencyBrakeToolStripMenuItem, "toggleEmergencyBrakeToolStripMenuItem");
			this.toggleEmergencyBrakeToolStripMenuItem.Click += new System.EventHandler(this.toggleEmergencyBrakeToolStripMenuItem_Click);
			// 
			// listView2
			// 
			resources.ApplyResources(this.listView2, "listView2");
			this.listView2.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.listView2.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.iconColumn,
            this.currentTrainID,
            this.currentType,
            this.currentLocation,
            this.currentDirection,
            this.currentDestination,
            this.currentNextPlatform,
            this.currentDelay});
			this.listView2.ContextMenuStrip = this.trainsContextMenu;
			this.listView2.FullRowSelect = true;
			this.listView2.HideSelection = false;
			this.listView2.MultiSelect = false;
			this.listView2.Name = "listView2";
			this.listView2.OwnerDraw = true;
			this.listView2.UseCompatibleStateImageBehavior = false;
			this.listView2.View = System.Windows.Forms.View.Details;
			this.listView2.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.listView2_DrawColumnHeader);
			this.listView2.Resize += new System.EventHandler(this.listView2_Resize);
			this.listView2.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.listView2_DrawItem);
			this.listView2.SelectedIndexChanged += new System.EventHandler(this.listView2_SelectedIndexChanged);
			this.listView2.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView2_ColumnClick);
			this.listView2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listView2_MouseDown);
			this.listView2.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.listView2_DrawSubItem);
			// 
			// iconColumn
			// 
			resources.ApplyResources(this.iconColumn, "iconColumn");
			// 
			// currentTrainID
			// 
			resources.ApplyResources(this.currentTrainID, "currentTrainID");
			// 
			// currentType
			// 
			resources.ApplyResources(this.currentType, "currentType");
			// 
			// currentLocation
			// 
			resources.ApplyResources(this.currentLocation, "currentLocation");
			// 
			// currentDirection
			// 
			resources.ApplyResources(this.currentDirection, "currentDirection");
			// 
			// currentDestination
			// 
			resources.ApplyResources(this.currentDestination, "currentDestination");
			// 
			// currentNextPlatform
			// 
			resources.ApplyResources(this.currentNextPlatform, "currentNextPlatform");
			// 
			// currentDelay
			// 
			resources.ApplyResources(this.currentDelay, "currentDelay");
			// 
			// statusStrip1
			// 
			this.statusStrip1.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.trainInfoLabel});
			resources.ApplyResources(this.statusStrip1, "statusStrip1");
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.SizingGrip = false;
			// 
			// trainInfoLabel
			// 
			this.trainInfoLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			resources.ApplyResources(this.trainInfoLabel, "trainInfoLabel");
			this.trainInfoLabel.Margin = new System.Windows.Forms.Padding(4, 3, 0, 2);
			this.trainInfoLabel.Name = "trainInfoLabel";
			// 
			// CheatWindow
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.splitContainer2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CheatWindow";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.TopMost = true;
			this.ResizeBegin += new System.EventHandler(this.CheatWindow_ResizeBegin);
			this.SizeChanged += new System.EventHandler(this.CheatWindow_SizeChanged);
			this.Shown += new System.EventHandler(this.CheatWindow_Shown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CheatWindow_FormClosing);
			this.ResizeEnd += new System.EventHandler(this.CheatWindow_ResizeEnd);
			this.splitContainer2.Panel1.ResumeLayout(false);
			this.splitContainer2.Panel2.ResumeLayout(false);
			this.splitContainer2.ResumeLayout(false);
			this.trainsContextMenu.ResumeLayout(false);
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private Common.Widgets.SuperSplitter splitContainer2;
		private System.Windows.Forms.ColumnHeader upcomingTime;
		private System.Windows.Forms.ColumnHeader currentTrainID;
		private System.Windows.Forms.ColumnHeader upcomingTrainID;
		private System.Windows.Forms.ColumnHeader upcomingFrom;
		private System.Windows.Forms.ColumnHeader upcomingETA;
		private System.Windows.Forms.ColumnHeader currentLocation;
		private System.Windows.Forms.ColumnHeader currentDirection;
		private System.Windows.Forms.ColumnHeader upcomingType;
		private System.Windows.Forms.ColumnHeader currentType;
		private Common.Widgets.SuperListView listView1;
		private Common.Widgets.SuperListView listView2;
		private System.Windows.Forms.ColumnHeader upcomingETA2;
		private System.Windows.Forms.ColumnHeader currentDestination;
		private System.Windows.Forms.ContextMenuStrip trainsContextMenu;
		private System.Windows.Forms.ToolStripMenuItem viewConsistToolStripMenuItem;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripStatusLabel trainInfoLabel;
		private System.Windows.Forms.ToolStripMenuItem spawnNowToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showTrainsToolStripMenuItem;
		private System.Windows.Forms.ColumnHeader currentNextPlatform;
		private System.Windows.Forms.ColumnHeader currentDelay;
		private System.Windows.Forms.ToolStripMenuItem viewTimeTableToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator splitter;
		private System.Windows.Forms.ToolStripMenuItem moveTrainToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem toggleEmergencyBrakeToolStripMenuItem;
		private System.Windows.Forms.ColumnHeader iconColumn;
		private System.Windows.Forms.ToolStripMenuItem cancelArrivalToolStripMenuItem;
	}
}
