namespace Signals_Basic.Forms {
	partial class CheatWindow {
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

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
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
			this.editMovementOrdersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showTrainsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showImportantTrainsOnlyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showTrainsInOutsideAreasToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.groupByToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.group_typeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.group_destinationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.group_directionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.group_areaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.arriveDepartToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.group_noneToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.splitter = new System.Windows.Forms.ToolStripSeparator();
			this.spawnNowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.cancelArrivalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.moveTrainToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toggleEmergencyBrakeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.viewSpeedoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.viewTrackProfileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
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
			this.splitContainer2.AccessibleDescription = null;
			this.splitContainer2.AccessibleName = null;
			resources.ApplyResources(this.splitContainer2, "splitContainer2");
			this.splitContainer2.BackColor = System.Drawing.Color.Transparent;
			this.splitContainer2.BackgroundImage = null;
			this.splitContainer2.ControlBorders = Common.Widgets.SuperSplitter.Borders.none;
			this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.splitContainer2.Font = null;
			this.splitContainer2.Name = "splitContainer2";
			// 
			// splitContainer2.Panel1
			// 
			this.splitContainer2.Panel1.AccessibleDescription = null;
			this.splitContainer2.Panel1.AccessibleName = null;
			resources.ApplyResources(this.splitContainer2.Panel1, "splitContainer2.Panel1");
			this.splitContainer2.Panel1.BackgroundImage = null;
			this.splitContainer2.Panel1.Controls.Add(this.listView1);
			this.splitContainer2.Panel1.Font = null;
			// 
			// splitContainer2.Panel2
			// 
			this.splitContainer2.Panel2.AccessibleDescription = null;
			this.splitContainer2.Panel2.AccessibleName = null;
			resources.ApplyResources(this.splitContainer2.Panel2, "splitContainer2.Panel2");
			this.splitContainer2.Panel2.BackColor = System.Drawing.Color.Moccasin;
			this.splitContainer2.Panel2.BackgroundImage = null;
			this.splitContainer2.Panel2.Controls.Add(this.listView2);
			this.splitContainer2.Panel2.Font = null;
			// 
			// listView1
			// 
			this.listView1.AccessibleDescription = null;
			this.listView1.AccessibleName = null;
			resources.ApplyResources(this.listView1, "listView1");
			this.listView1.BackgroundImage = null;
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
			this.trainsContextMenu.AccessibleDescription = null;
			this.trainsContextMenu.AccessibleName = null;
			resources.ApplyResources(this.trainsContextMenu, "trainsContextMenu");
			this.trainsContextMenu.BackgroundImage = null;
			this.trainsContextMenu.Font = null;
			this.trainsContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.viewTimeTableToolStripMenuItem,
			this.viewConsistToolStripMenuItem,
			this.editMovementOrdersToolStripMenuItem,
			this.showTrainsToolStripMenuItem,
			this.showImportantTrainsOnlyToolStripMenuItem,
			this.showTrainsInOutsideAreasToolStripMenuItem,
			this.groupByToolStripMenuItem,
			this.splitter,
			this.spawnNowToolStripMenuItem,
			this.cancelArrivalToolStripMenuItem,
			this.moveTrainToolStripMenuItem,
			this.toggleEmergencyBrakeToolStripMenuItem,
			this.viewSpeedoToolStripMenuItem,
			this.viewTrackProfileToolStripMenuItem});
			this.trainsContextMenu.Name = "trainsContextMenu";
			this.trainsContextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.trainsContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.trainsContextMenu_Opening);
			// 
			// viewTimeTableToolStripMenuItem
			// 
			this.viewTimeTableToolStripMenuItem.AccessibleDescription = null;
			this.viewTimeTableToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.viewTimeTableToolStripMenuItem, "viewTimeTableToolStripMenuItem");
			this.viewTimeTableToolStripMenuItem.BackgroundImage = null;
			this.viewTimeTableToolStripMenuItem.Name = "viewTimeTableToolStripMenuItem";
			this.viewTimeTableToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.viewTimeTableToolStripMenuItem.Click += new System.EventHandler(this.viewTimeTableToolStripMenuItem_Click);
			// 
			// viewConsistToolStripMenuItem
			// 
			this.viewConsistToolStripMenuItem.AccessibleDescription = null;
			this.viewConsistToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.viewConsistToolStripMenuItem, "viewConsistToolStripMenuItem");
			this.viewConsistToolStripMenuItem.BackgroundImage = null;
			this.viewConsistToolStripMenuItem.Name = "viewConsistToolStripMenuItem";
			this.viewConsistToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.viewConsistToolStripMenuItem.Click += new System.EventHandler(this.viewConsistToolStripMenuItem_Click);
			// 
			// editMovementOrdersToolStripMenuItem
			// 
			this.editMovementOrdersToolStripMenuItem.AccessibleDescription = null;
			this.editMovementOrdersToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.editMovementOrdersToolStripMenuItem, "editMovementOrdersToolStripMenuItem");
			this.editMovementOrdersToolStripMenuItem.BackgroundImage = null;
			this.editMovementOrdersToolStripMenuItem.Name = "editMovementOrdersToolStripMenuItem";
			this.editMovementOrdersToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.editMovementOrdersToolStripMenuItem.Click += new System.EventHandler(this.editMovementOrdersToolStripMenuItem_Click);
			// 
			// showTrainsToolStripMenuItem
			// 
			this.showTrainsToolStripMenuItem.AccessibleDescription = null;
			this.showTrainsToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.showTrainsToolStripMenuItem, "showTrainsToolStripMenuItem");
			this.showTrainsToolStripMenuItem.BackgroundImage = null;
			this.showTrainsToolStripMenuItem.Name = "showTrainsToolStripMenuItem";
			this.showTrainsToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.showTrainsToolStripMenuItem.Click += new System.EventHandler(this.showTrainsToolStripMenuItem_Click);
			// 
			// showImportantTrainsOnlyToolStripMenuItem
			// 
			this.showImportantTrainsOnlyToolStripMenuItem.AccessibleDescription = null;
			this.showImportantTrainsOnlyToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.showImportantTrainsOnlyToolStripMenuItem, "showImportantTrainsOnlyToolStripMenuItem");
			this.showImportantTrainsOnlyToolStripMenuItem.BackgroundImage = null;
			this.showImportantTrainsOnlyToolStripMenuItem.Name = "showImportantTrainsOnlyToolStripMenuItem";
			this.showImportantTrainsOnlyToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.showImportantTrainsOnlyToolStripMenuItem.Click += new System.EventHandler(this.showImportantTrainsOnlyToolStripMenuItem_Click);
			// 
			// showTrainsInOutsideAreasToolStripMenuItem
			// 
			this.showTrainsInOutsideAreasToolStripMenuItem.AccessibleDescription = null;
			this.showTrainsInOutsideAreasToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.showTrainsInOutsideAreasToolStripMenuItem, "showTrainsInOutsideAreasToolStripMenuItem");
			this.showTrainsInOutsideAreasToolStripMenuItem.BackgroundImage = null;
			this.showTrainsInOutsideAreasToolStripMenuItem.Name = "showTrainsInOutsideAreasToolStripMenuItem";
			this.showTrainsInOutsideAreasToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.showTrainsInOutsideAreasToolStripMenuItem.Click += new System.EventHandler(this.showTrainsInOutsideAreasToolStripMenuItem_Click);
			// 
			// groupByToolStripMenuItem
			// 
			this.groupByToolStripMenuItem.AccessibleDescription = null;
			this.groupByToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.groupByToolStripMenuItem, "groupByToolStripMenuItem");
			this.groupByToolStripMenuItem.BackgroundImage = null;
			this.groupByToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.group_typeToolStripMenuItem,
			this.group_destinationToolStripMenuItem,
			this.group_directionToolStripMenuItem,
			this.group_areaToolStripMenuItem,
			this.arriveDepartToolStripMenuItem,
			this.toolStripMenuItem1,
			this.group_noneToolStripMenuItem});
			this.groupByToolStripMenuItem.Name = "groupByToolStripMenuItem";
			this.groupByToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.groupByToolStripMenuItem.DropDownOpening += new System.EventHandler(this.groupByToolStripMenuItem_DropDownOpening);
			// 
			// group_typeToolStripMenuItem
			// 
			this.group_typeToolStripMenuItem.AccessibleDescription = null;
			this.group_typeToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.group_typeToolStripMenuItem, "group_typeToolStripMenuItem");
			this.group_typeToolStripMenuItem.BackgroundImage = null;
			this.group_typeToolStripMenuItem.Name = "group_typeToolStripMenuItem";
			this.group_typeToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.group_typeToolStripMenuItem.Click += new System.EventHandler(this.group_typeToolStripMenuItem_Click);
			// 
			// group_destinationToolStripMenuItem
			// 
			this.group_destinationToolStripMenuItem.AccessibleDescription = null;
			this.group_destinationToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.group_destinationToolStripMenuItem, "group_destinationToolStripMenuItem");
			this.group_destinationToolStripMenuItem.BackgroundImage = null;
			this.group_destinationToolStripMenuItem.Name = "group_destinationToolStripMenuItem";
			this.group_destinationToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.group_destinationToolStripMenuItem.Click += new System.EventHandler(this.group_destinationToolStripMenuItem_Click);
			// 
			// group_directionToolStripMenuItem
			// 
			this.group_directionToolStripMenuItem.AccessibleDescription = null;
			this.group_directionToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.group_directionToolStripMenuItem, "group_directionToolStripMenuItem");
			this.group_directionToolStripMenuItem.BackgroundImage = null;
			this.group_directionToolStripMenuItem.Name = "group_directionToolStripMenuItem";
			this.group_directionToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.group_directionToolStripMenuItem.Click += new System.EventHandler(this.group_directionToolStripMenuItem_Click);
			// 
			// group_areaToolStripMenuItem
			// 
			this.group_areaToolStripMenuItem.AccessibleDescription = null;
			this.group_areaToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.group_areaToolStripMenuItem, "group_areaToolStripMenuItem");
			this.group_areaToolStripMenuItem.BackgroundImage = null;
			this.group_areaToolStripMenuItem.Name = "group_areaToolStripMenuItem";
			this.group_areaToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.group_areaToolStripMenuItem.Click += new System.EventHandler(this.group_areaToolStripMenuItem_Click);
			// 
			// arriveDepartToolStripMenuItem
			// 
			this.arriveDepartToolStripMenuItem.AccessibleDescription = null;
			this.arriveDepartToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.arriveDepartToolStripMenuItem, "arriveDepartToolStripMenuItem");
			this.arriveDepartToolStripMenuItem.BackgroundImage = null;
			this.arriveDepartToolStripMenuItem.Name = "arriveDepartToolStripMenuItem";
			this.arriveDepartToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.arriveDepartToolStripMenuItem.Click += new System.EventHandler(this.arriveDepartToolStripMenuItem_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.AccessibleDescription = null;
			this.toolStripMenuItem1.AccessibleName = null;
			resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			// 
			// group_noneToolStripMenuItem
			// 
			this.group_noneToolStripMenuItem.AccessibleDescription = null;
			this.group_noneToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.group_noneToolStripMenuItem, "group_noneToolStripMenuItem");
			this.group_noneToolStripMenuItem.BackgroundImage = null;
			this.group_noneToolStripMenuItem.Name = "group_noneToolStripMenuItem";
			this.group_noneToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.group_noneToolStripMenuItem.Click += new System.EventHandler(this.group_noneToolStripMenuItem_Click);
			// 
			// splitter
			// 
			this.splitter.AccessibleDescription = null;
			this.splitter.AccessibleName = null;
			resources.ApplyResources(this.splitter, "splitter");
			this.splitter.BackColor = System.Drawing.SystemColors.Control;
			this.splitter.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.splitter.Name = "splitter";
			// 
			// spawnNowToolStripMenuItem
			// 
			this.spawnNowToolStripMenuItem.AccessibleDescription = null;
			this.spawnNowToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.spawnNowToolStripMenuItem, "spawnNowToolStripMenuItem");
			this.spawnNowToolStripMenuItem.BackgroundImage = null;
			this.spawnNowToolStripMenuItem.Name = "spawnNowToolStripMenuItem";
			this.spawnNowToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.spawnNowToolStripMenuItem.Click += new System.EventHandler(this.spawnNowToolStripMenuItem_Click);
			// 
			// cancelArrivalToolStripMenuItem
			// 
			this.cancelArrivalToolStripMenuItem.AccessibleDescription = null;
			this.cancelArrivalToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.cancelArrivalToolStripMenuItem, "cancelArrivalToolStripMenuItem");
			this.cancelArrivalToolStripMenuItem.BackgroundImage = null;
			this.cancelArrivalToolStripMenuItem.Name = "cancelArrivalToolStripMenuItem";
			this.cancelArrivalToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.cancelArrivalToolStripMenuItem.Click += new System.EventHandler(this.cancelArrivalToolStripMenuItem_Click);
			// 
			// moveTrainToolStripMenuItem
			// 
			this.moveTrainToolStripMenuItem.AccessibleDescription = null;
			this.moveTrainToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.moveTrainToolStripMenuItem, "moveTrainToolStripMenuItem");
			this.moveTrainToolStripMenuItem.BackgroundImage = null;
			this.moveTrainToolStripMenuItem.Name = "moveTrainToolStripMenuItem";
			this.moveTrainToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.moveTrainToolStripMenuItem.Click += new System.EventHandler(this.moveTrainToolStripMenuItem_Click);
			// 
			// toggleEmergencyBrakeToolStripMenuItem
			// 
			this.toggleEmergencyBrakeToolStripMenuItem.AccessibleDescription = null;
			this.toggleEmergencyBrakeToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.toggleEmergencyBrakeToolStripMenuItem, "toggleEmergencyBrakeToolStripMenuItem");
			this.toggleEmergencyBrakeToolStripMenuItem.BackgroundImage = null;
			this.toggleEmergencyBrakeToolStripMenuItem.Name = "toggleEmergencyBrakeToolStripMenuItem";
			this.toggleEmergencyBrakeToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.toggleEmergencyBrakeToolStripMenuItem.Click += new System.EventHandler(this.toggleEmergencyBrakeToolStripMenuItem_Click);
			// 
			// viewSpeedoToolStripMenuItem
			// 
			this.viewSpeedoToolStripMenuItem.AccessibleDescription = null;
			this.viewSpeedoToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.viewSpeedoToolStripMenuItem, "viewSpeedoToolStripMenuItem");
			this.viewSpeedoToolStripMenuItem.BackgroundImage = null;
			this.viewSpeedoToolStripMenuItem.Name = "viewSpeedoToolStripMenuItem";
			this.viewSpeedoToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.viewSpeedoToolStripMenuItem.Click += new System.EventHandler(this.viewSpeedoToolStripMenuItem_Click);
			// 
			// viewTrackProfileToolStripMenuItem
			// 
			this.viewTrackProfileToolStripMenuItem.AccessibleDescription = null;
			this.viewTrackProfileToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.viewTrackProfileToolStripMenuItem, "viewTrackProfileToolStripMenuItem");
			this.viewTrackProfileToolStripMenuItem.BackgroundImage = null;
			this.viewTrackProfileToolStripMenuItem.Name = "viewTrackProfileToolStripMenuItem";
			this.viewTrackProfileToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.viewTrackProfileToolStripMenuItem.Click += new System.EventHandler(this.viewTrackProfileToolStripMenuItem_Click);
			// 
			// listView2
			// 
			this.listView2.AccessibleDescription = null;
			this.listView2.AccessibleName = null;
			resources.ApplyResources(this.listView2, "listView2");
			this.listView2.BackgroundImage = null;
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
			this.statusStrip1.AccessibleDescription = null;
			this.statusStrip1.AccessibleName = null;
			resources.ApplyResources(this.statusStrip1, "statusStrip1");
			this.statusStrip1.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.statusStrip1.BackgroundImage = null;
			this.statusStrip1.Font = null;
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.trainInfoLabel});
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.SizingGrip = false;
			// 
			// trainInfoLabel
			// 
			this.trainInfoLabel.AccessibleDescription = null;
			this.trainInfoLabel.AccessibleName = null;
			resources.ApplyResources(this.trainInfoLabel, "trainInfoLabel");
			this.trainInfoLabel.BackgroundImage = null;
			this.trainInfoLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.trainInfoLabel.Margin = new System.Windows.Forms.Padding(4, 3, 0, 2);
			this.trainInfoLabel.Name = "trainInfoLabel";
			// 
			// CheatWindow
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.BackgroundImage = null;
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.splitContainer2);
			this.Font = null;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Icon = null;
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
		private Common.Widgets.SuperListView listView1;
		private System.Windows.Forms.ColumnHeader upcomingTime;
		private Common.Widgets.SuperListView listView2;
		private System.Windows.Forms.ColumnHeader currentTrainID;
		private System.Windows.Forms.ColumnHeader upcomingTrainID;
		private System.Windows.Forms.ColumnHeader upcomingFrom;
		private System.Windows.Forms.ColumnHeader upcomingETA;
		private System.Windows.Forms.ColumnHeader currentLocation;
		private System.Windows.Forms.ColumnHeader currentDirection;
		private System.Windows.Forms.ColumnHeader upcomingType;
		private System.Windows.Forms.ColumnHeader currentType;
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
		private System.Windows.Forms.ToolStripMenuItem viewSpeedoToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem viewTrackProfileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showTrainsInOutsideAreasToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem groupByToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem group_typeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem group_destinationToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem group_areaToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem group_noneToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem group_directionToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem editMovementOrdersToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showImportantTrainsOnlyToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem arriveDepartToolStripMenuItem;
	}
}
