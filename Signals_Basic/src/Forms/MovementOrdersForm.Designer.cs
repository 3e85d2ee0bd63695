namespace Signals_Basic.Forms
{
    partial class MovementOrdersForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MovementOrdersForm));
            this.superSplitter1 = new Common.Widgets.SuperSplitter();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.textinfoLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.orderList = new Common.Widgets.SuperListView();
            this.editOrdersColumn = new System.Windows.Forms.ColumnHeader();
            this.trainColumn = new System.Windows.Forms.ColumnHeader();
            this.currentOrderColumn = new System.Windows.Forms.ColumnHeader();
            this.preparedOrderColumn = new System.Windows.Forms.ColumnHeader();
            this.viewConsistContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.viewConsistToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewTimeTableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.staffToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showhideUnstaffedTrainsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.showHideAdditionalInfo = new System.Windows.Forms.ToolStripMenuItem();
            this.splitContainer1 = new Common.Widgets.SuperSplitter();
            this.panel2 = new System.Windows.Forms.Panel();
            this.cancelEditingButton = new System.Windows.Forms.Button();
            this.doneEditingButton = new System.Windows.Forms.Button();
            this.orderSentence = new System.Windows.Forms.FlowLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.reorder_down = new System.Windows.Forms.Button();
            this.reorder_up = new System.Windows.Forms.Button();
            this.supervisorButton = new System.Windows.Forms.Button();
            this.editOrderTabs = new System.Windows.Forms.TabControl();
            this.currentOrdersTab = new System.Windows.Forms.TabPage();
            this.currentList = new Common.Widgets.SuperListView();
            this.currentSelectedColumn = new System.Windows.Forms.ColumnHeader();
            this.phraseColumn = new System.Windows.Forms.ColumnHeader();
            this.preparedOrdersTab = new System.Windows.Forms.TabPage();
            this.preparedList = new Common.Widgets.SuperListView();
            this.preparedSelectedColumn = new System.Windows.Forms.ColumnHeader();
            this.preparedPhraseColumn = new System.Windows.Forms.ColumnHeader();
            this.preparedListContext = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.deleteAllPreparedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteButton = new System.Windows.Forms.Button();
            this.addButton = new System.Windows.Forms.Button();
            this.editButton = new System.Windows.Forms.Button();
            this.chooseOrderType = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.renumberToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.plainRenumberToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.renumberAssignToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.turnaroundToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.moveToToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.signalsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pullUpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stopShortToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stopAheadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.changeDriverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.changePassengersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.callDispatcherToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.coupleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.uncoupleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.freeShuntingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.spotCarsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.spotCarsAtToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stableCarsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.takeSwitchLockToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.takeSpurToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.cancelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.superSplitter1.Panel1.SuspendLayout();
            this.superSplitter1.Panel2.SuspendLayout();
            this.superSplitter1.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.viewConsistContextMenu.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.editOrderTabs.SuspendLayout();
            this.currentOrdersTab.SuspendLayout();
            this.preparedOrdersTab.SuspendLayout();
            this.preparedListContext.SuspendLayout();
            this.chooseOrderType.SuspendLayout();
            this.SuspendLayout();
            // 
            // superSplitter1
            // 
            resources.ApplyResources(this.superSplitter1, "superSplitter1");
            this.superSplitter1.ControlBorders = Common.Widgets.SuperSplitter.Borders.None;
            this.superSplitter1.Name = "superSplitter1";
            // 
            // superSplitter1.Panel1
            // 
            resources.ApplyResources(this.superSplitter1.Panel1, "superSplitter1.Panel1");
            this.superSplitter1.Panel1.Controls.Add(this.statusStrip);
            this.superSplitter1.Panel1.Controls.Add(this.orderList);
            // 
            // superSplitter1.Panel2
            // 
            resources.ApplyResources(this.superSplitter1.Panel2, "superSplitter1.Panel2");
            this.superSplitter1.Panel2.Controls.Add(this.splitContainer1);
            // 
            // statusStrip
            // 
            resources.ApplyResources(this.statusStrip, "statusStrip");
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.textinfoLabel});
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.SizingGrip = false;
            // 
            // textinfoLabel
            // 
            resources.ApplyResources(this.textinfoLabel, "textinfoLabel");
            this.textinfoLabel.Name = "textinfoLabel";
            // 
            // orderList
            // 
            resources.ApplyResources(this.orderList, "orderList");
            this.orderList.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.orderList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.editOrdersColumn,
            this.trainColumn,
            this.currentOrderColumn,
            this.preparedOrderColumn});
            this.orderList.ContextMenuStrip = this.viewConsistContextMenu;
            this.orderList.FullRowSelect = true;
            this.orderList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.orderList.HideSelection = false;
            this.orderList.MultiSelect = false;
            this.orderList.Name = "orderList";
            this.orderList.OwnerDraw = true;
            this.orderList.ShowGroups = false;
            this.orderList.UseCompatibleStateImageBehavior = false;
            this.orderList.View = System.Windows.Forms.View.Details;
            this.orderList.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.orderList_DrawColumnHeader);
            this.orderList.Resize += new System.EventHandler(this.orderList_Resize);
            this.orderList.EnabledChanged += new System.EventHandler(this.orderList_EnabledChanged);
            this.orderList.SelectedIndexChanged += new System.EventHandler(this.orderList_SelectedIndexChanged);
            this.orderList.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.orderList_DrawSubItem);
            // 
            // editOrdersColumn
            // 
            resources.ApplyResources(this.editOrdersColumn, "editOrdersColumn");
            // 
            // trainColumn
            // 
            resources.ApplyResources(this.trainColumn, "trainColumn");
            // 
            // currentOrderColumn
            // 
            resources.ApplyResources(this.currentOrderColumn, "currentOrderColumn");
            // 
            // preparedOrderColumn
            // 
            resources.ApplyResources(this.preparedOrderColumn, "preparedOrderColumn");
            // 
            // viewConsistContextMenu
            // 
            resources.ApplyResources(this.viewConsistContextMenu, "viewConsistContextMenu");
            this.viewConsistContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.viewConsistToolStripMenuItem,
            this.viewTimeTableToolStripMenuItem,
            this.staffToolStripMenuItem,
            this.showhideUnstaffedTrainsToolStripMenuItem,
            this.toolStripMenuItem3,
            this.showHideAdditionalInfo});
            this.viewConsistContextMenu.Name = "viewConsistContextMenu";
            this.viewConsistContextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.viewConsistContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.viewConsistContextMenu_Opening);
            // 
            // viewConsistToolStripMenuItem
            // 
            resources.ApplyResources(this.viewConsistToolStripMenuItem, "viewConsistToolStripMenuItem");
            this.viewConsistToolStripMenuItem.Name = "viewConsistToolStripMenuItem";
            this.viewConsistToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.viewConsistToolStripMenuItem.Click += new System.EventHandler(this.viewConsistToolStripMenuItem_Click);
            // 
            // viewTimeTableToolStripMenuItem
            // 
            resources.ApplyResources(this.viewTimeTableToolStripMenuItem, "viewTimeTableToolStripMenuItem");
            this.viewTimeTableToolStripMenuItem.Name = "viewTimeTableToolStripMenuItem";
            this.viewTimeTableToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.viewTimeTableToolStripMenuItem.Click += new System.EventHandler(this.viewTimeTableToolStripMenuItem_Click);
            // 
            // staffToolStripMenuItem
            // 
            resources.ApplyResources(this.staffToolStripMenuItem, "staffToolStripMenuItem");
            this.staffToolStripMenuItem.Name = "staffToolStripMenuItem";
            this.staffToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.staffToolStripMenuItem.Click += new System.EventHandler(this.staffToolStripMenuItem_Click);
            // 
            // showhideUnstaffedTrainsToolStripMenuItem
            // 
            resources.ApplyResources(this.showhideUnstaffedTrainsToolStripMenuItem, "showhideUnstaffedTrainsToolStripMenuItem");
            this.showhideUnstaffedTrainsToolStripMenuItem.Name = "showhideUnstaffedTrainsToolStripMenuItem";
            this.showhideUnstaffedTrainsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.showhideUnstaffedTrainsToolStripMenuItem.Click += new System.EventHandler(this.showhideUnstaffedTrainsToolStripMenuItem_Click);
            // 
            // toolStripMenuItem3
            // 
            resources.ApplyResources(this.toolStripMenuItem3, "toolStripMenuItem3");
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            // 
            // showHideAdditionalInfo
            // 
            resources.ApplyResources(this.showHideAdditionalInfo, "showHideAdditionalInfo");
            this.showHideAdditionalInfo.Name = "showHideAdditionalInfo";
            this.showHideAdditionalInfo.ShortcutKeyDisplayString = null;
            this.showHideAdditionalInfo.Click += new System.EventHandler(this.showHideAdditionalInfo_Click);
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.ControlBorders = Common.Widgets.SuperSplitter.Borders.None;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            resources.ApplyResources(this.splitContainer1.Panel1, "splitContainer1.Panel1");
            this.splitContainer1.Panel1.Controls.Add(this.panel2);
            // 
            // splitContainer1.Panel2
            // 
            resources.ApplyResources(this.splitContainer1.Panel2, "splitContainer1.Panel2");
            this.splitContainer1.Panel2.BackColor = System.Drawing.SystemColors.ControlLight;
            this.splitContainer1.Panel2.Controls.Add(this.panel1);
            this.splitContainer1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.splitContainer1_MouseDown);
            this.splitContainer1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.splitContainer1_MouseUp);
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.BackColor = System.Drawing.SystemColors.ControlLight;
            this.panel2.Controls.Add(this.cancelEditingButton);
            this.panel2.Controls.Add(this.doneEditingButton);
            this.panel2.Controls.Add(this.orderSentence);
            this.panel2.MinimumSize = new System.Drawing.Size(373, 84);
            this.panel2.Name = "panel2";
            // 
            // cancelEditingButton
            // 
            resources.ApplyResources(this.cancelEditingButton, "cancelEditingButton");
            this.cancelEditingButton.Image = global::Signals_Basic.Properties.Resources.cross;
            this.cancelEditingButton.Name = "cancelEditingButton";
            this.cancelEditingButton.UseVisualStyleBackColor = true;
            this.cancelEditingButton.Click += new System.EventHandler(this.cancelEditingButton_Click);
            // 
            // doneEditingButton
            // 
            resources.ApplyResources(this.doneEditingButton, "doneEditingButton");
            this.doneEditingButton.Image = global::Signals_Basic.Properties.Resources.accept;
            this.doneEditingButton.Name = "doneEditingButton";
            this.doneEditingButton.UseVisualStyleBackColor = true;
            this.doneEditingButton.Click += new System.EventHandler(this.doneEditingButton_Click);
            // 
            // orderSentence
            // 
            resources.ApplyResources(this.orderSentence, "orderSentence");
            this.orderSentence.Name = "orderSentence";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLight;
            this.panel1.Controls.Add(this.reorder_down);
            this.panel1.Controls.Add(this.reorder_up);
            this.panel1.Controls.Add(this.supervisorButton);
            this.panel1.Controls.Add(this.editOrderTabs);
            this.panel1.Controls.Add(this.deleteButton);
            this.panel1.Controls.Add(this.addButton);
            this.panel1.Controls.Add(this.editButton);
            this.panel1.Name = "panel1";
            // 
            // reorder_down
            // 
            resources.ApplyResources(this.reorder_down, "reorder_down");
            this.reorder_down.Image = global::Signals_Basic.Properties.Resources.down_arrow_;
            this.reorder_down.Name = "reorder_down";
            this.reorder_down.UseVisualStyleBackColor = true;
            this.reorder_down.Click += new System.EventHandler(this.reorder_down_Click);
            // 
            // reorder_up
            // 
            resources.ApplyResources(this.reorder_up, "reorder_up");
            this.reorder_up.Image = global::Signals_Basic.Properties.Resources.up_arrow;
            this.reorder_up.Name = "reorder_up";
            this.reorder_up.UseVisualStyleBackColor = true;
            this.reorder_up.Click += new System.EventHandler(this.reorder_up_Click);
            // 
            // supervisorButton
            // 
            resources.ApplyResources(this.supervisorButton, "supervisorButton");
            this.supervisorButton.Image = global::Signals_Basic.Properties.Resources.person;
            this.supervisorButton.Name = "supervisorButton";
            this.supervisorButton.UseVisualStyleBackColor = true;
            this.supervisorButton.Click += new System.EventHandler(this.supervisorButton_Click);
            // 
            // editOrderTabs
            // 
            resources.ApplyResources(this.editOrderTabs, "editOrderTabs");
            this.editOrderTabs.Controls.Add(this.currentOrdersTab);
            this.editOrderTabs.Controls.Add(this.preparedOrdersTab);
            this.editOrderTabs.Name = "editOrderTabs";
            this.editOrderTabs.SelectedIndex = 0;
            this.editOrderTabs.SelectedIndexChanged += new System.EventHandler(this.editOrderTabs_SelectedIndexChanged);
            // 
            // currentOrdersTab
            // 
            resources.ApplyResources(this.currentOrdersTab, "currentOrdersTab");
            this.currentOrdersTab.Controls.Add(this.currentList);
            this.currentOrdersTab.Name = "currentOrdersTab";
            this.currentOrdersTab.UseVisualStyleBackColor = true;
            // 
            // currentList
            // 
            resources.ApplyResources(this.currentList, "currentList");
            this.currentList.BackColor = System.Drawing.SystemColors.Window;
            this.currentList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.currentSelectedColumn,
            this.phraseColumn});
            this.currentList.FullRowSelect = true;
            this.currentList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.currentList.HideSelection = false;
            this.currentList.MultiSelect = false;
            this.currentList.Name = "currentList";
            this.currentList.OwnerDraw = true;
            this.currentList.Scrollable = false;
            this.currentList.UseCompatibleStateImageBehavior = false;
            this.currentList.View = System.Windows.Forms.View.Details;
            this.currentList.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.currentList_DrawColumnHeader);
            this.currentList.Resize += new System.EventHandler(this.currentList_Resize);
            this.currentList.SelectedIndexChanged += new System.EventHandler(this.currentList_SelectedIndexChanged);
            this.currentList.DoubleClick += new System.EventHandler(this.currentList_DoubleClick);
            this.currentList.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.currentList_DrawSubItem);
            // 
            // currentSelectedColumn
            // 
            resources.ApplyResources(this.currentSelectedColumn, "currentSelectedColumn");
            // 
            // phraseColumn
            // 
            resources.ApplyResources(this.phraseColumn, "phraseColumn");
            // 
            // preparedOrdersTab
            // 
            resources.ApplyResources(this.preparedOrdersTab, "preparedOrdersTab");
            this.preparedOrdersTab.Controls.Add(this.preparedList);
            this.preparedOrdersTab.Name = "preparedOrdersTab";
            this.preparedOrdersTab.UseVisualStyleBackColor = true;
            // 
            // preparedList
            // 
            resources.ApplyResources(this.preparedList, "preparedList");
            this.preparedList.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(245)))), ((int)(((byte)(187)))));
            this.preparedList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.preparedSelectedColumn,
            this.preparedPhraseColumn});
            this.preparedList.ContextMenuStrip = this.preparedListContext;
            this.preparedList.FullRowSelect = true;
            this.preparedList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.preparedList.HideSelection = false;
            this.preparedList.MultiSelect = false;
            this.preparedList.Name = "preparedList";
            this.preparedList.OwnerDraw = true;
            this.preparedList.Scrollable = false;
            this.preparedList.UseCompatibleStateImageBehavior = false;
            this.preparedList.View = System.Windows.Forms.View.Details;
            this.preparedList.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.preparedList_DrawColumnHeader);
            this.preparedList.Resize += new System.EventHandler(this.preparedList_Resize);
            this.preparedList.SelectedIndexChanged += new System.EventHandler(this.preparedList_SelectedIndexChanged);
            this.preparedList.DoubleClick += new System.EventHandler(this.preparedList_DoubleClick);
            this.preparedList.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.preparedList_DrawSubItem);
            // 
            // preparedSelectedColumn
            // 
            resources.ApplyResources(this.preparedSelectedColumn, "preparedSelectedColumn");
            // 
            // preparedPhraseColumn
            // 
            resources.ApplyResources(this.preparedPhraseColumn, "preparedPhraseColumn");
            // 
            // preparedListContext
            // 
            resources.ApplyResources(this.preparedListContext, "preparedListContext");
            this.preparedListContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.deleteAllPreparedToolStripMenuItem});
            this.preparedListContext.Name = "preparedListContext";
            this.preparedListContext.Opening += new System.ComponentModel.CancelEventHandler(this.preparedListContext_Opening);
            // 
            // deleteAllPreparedToolStripMenuItem
            // 
            resources.ApplyResources(this.deleteAllPreparedToolStripMenuItem, "deleteAllPreparedToolStripMenuItem");
            this.deleteAllPreparedToolStripMenuItem.Name = "deleteAllPreparedToolStripMenuItem";
            this.deleteAllPreparedToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.deleteAllPreparedToolStripMenuItem.Click += new System.EventHandler(this.deleteAllPreparedToolStripMenuItem_Click);
            // 
            // deleteButton
            // 
            resources.ApplyResources(this.deleteButton, "deleteButton");
            this.deleteButton.Image = global::Signals_Basic.Properties.Resources.delete;
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // addButton
            // 
            resources.ApplyResources(this.addButton, "addButton");
            this.addButton.Image = global::Signals_Basic.Properties.Resources.add;
            this.addButton.Name = "addButton";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.addButton_Click);
            // 
            // editButton
            // 
            resources.ApplyResources(this.editButton, "editButton");
            this.editButton.Image = global::Signals_Basic.Properties.Resources.pencil;
            this.editButton.Name = "editButton";
            this.editButton.UseVisualStyleBackColor = true;
            this.editButton.Click += new System.EventHandler(this.editButton_Click);
            // 
            // chooseOrderType
            // 
            resources.ApplyResources(this.chooseOrderType, "chooseOrderType");
            this.chooseOrderType.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.renumberToolStripMenuItem,
            this.turnaroundToolStripMenuItem,
            this.moveToToolStripMenuItem,
            this.signalsToolStripMenuItem,
            this.changeDriverToolStripMenuItem,
            this.changePassengersToolStripMenuItem,
            this.callDispatcherToolStripMenuItem,
            this.coupleToolStripMenuItem,
            this.uncoupleToolStripMenuItem,
            this.freeShuntingToolStripMenuItem,
            this.takeSwitchLockToolStripMenuItem,
            this.takeSpurToolStripMenuItem,
            this.toolStripMenuItem1,
            this.cancelToolStripMenuItem});
            this.chooseOrderType.Name = "chooseOrderType";
            this.chooseOrderType.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.chooseOrderType.Opening += new System.ComponentModel.CancelEventHandler(this.chooseOrderType_Opening);
            // 
            // renumberToolStripMenuItem
            // 
            resources.ApplyResources(this.renumberToolStripMenuItem, "renumberToolStripMenuItem");
            this.renumberToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.plainRenumberToolStripMenuItem,
            this.renumberAssignToolStripMenuItem});
            this.renumberToolStripMenuItem.Name = "renumberToolStripMenuItem";
            this.renumberToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.renumberToolStripMenuItem.Click += new System.EventHandler(this.renumberToolStripMenuItem_Click);
            // 
            // plainRenumberToolStripMenuItem
            // 
            resources.ApplyResources(this.plainRenumberToolStripMenuItem, "plainRenumberToolStripMenuItem");
            this.plainRenumberToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.number;
            this.plainRenumberToolStripMenuItem.Name = "plainRenumberToolStripMenuItem";
            this.plainRenumberToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.plainRenumberToolStripMenuItem.Click += new System.EventHandler(this.plainRenumberToolStripMenuItem_Click);
            // 
            // renumberAssignToolStripMenuItem
            // 
            resources.ApplyResources(this.renumberAssignToolStripMenuItem, "renumberAssignToolStripMenuItem");
            this.renumberAssignToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.number_arrow;
            this.renumberAssignToolStripMenuItem.Name = "renumberAssignToolStripMenuItem";
            this.renumberAssignToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.renumberAssignToolStripMenuItem.Click += new System.EventHandler(this.renumberAssignToolStripMenuItem_Click);
            // 
            // turnaroundToolStripMenuItem
            // 
            resources.ApplyResources(this.turnaroundToolStripMenuItem, "turnaroundToolStripMenuItem");
            this.turnaroundToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.arrow_redo;
            this.turnaroundToolStripMenuItem.Name = "turnaroundToolStripMenuItem";
            this.turnaroundToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.turnaroundToolStripMenuItem.Click += new System.EventHandler(this.turnaroundToolStripMenuItem_Click);
            // 
            // moveToToolStripMenuItem
            // 
            resources.ApplyResources(this.moveToToolStripMenuItem, "moveToToolStripMenuItem");
            this.moveToToolStripMenuItem.Name = "moveToToolStripMenuItem";
            this.moveToToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.moveToToolStripMenuItem.Click += new System.EventHandler(this.moveToToolStripMenuItem_Click);
            // 
            // signalsToolStripMenuItem
            // 
            resources.ApplyResources(this.signalsToolStripMenuItem, "signalsToolStripMenuItem");
            this.signalsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.pullUpToolStripMenuItem,
            this.stopShortToolStripMenuItem,
            this.stopAheadToolStripMenuItem});
            this.signalsToolStripMenuItem.Name = "signalsToolStripMenuItem";
            this.signalsToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // pullUpToolStripMenuItem
            // 
            resources.ApplyResources(this.pullUpToolStripMenuItem, "pullUpToolStripMenuItem");
            this.pullUpToolStripMenuItem.Name = "pullUpToolStripMenuItem";
            this.pullUpToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.pullUpToolStripMenuItem.Click += new System.EventHandler(this.pullUpToolStripMenuItem_Click);
            // 
            // stopShortToolStripMenuItem
            // 
            resources.ApplyResources(this.stopShortToolStripMenuItem, "stopShortToolStripMenuItem");
            this.stopShortToolStripMenuItem.Name = "stopShortToolStripMenuItem";
            this.stopShortToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.stopShortToolStripMenuItem.Click += new System.EventHandler(this.stopShortToolStripMenuItem_Click);
            // 
            // stopAheadToolStripMenuItem
            // 
            resources.ApplyResources(this.stopAheadToolStripMenuItem, "stopAheadToolStripMenuItem");
            this.stopAheadToolStripMenuItem.Name = "stopAheadToolStripMenuItem";
            this.stopAheadToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.stopAheadToolStripMenuItem.Click += new System.EventHandler(this.stopAheadToolStripMenuItem_Click);
            // 
            // changeDriverToolStripMenuItem
            // 
            resources.ApplyResources(this.changeDriverToolStripMenuItem, "changeDriverToolStripMenuItem");
            this.changeDriverToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.peopleIcon;
            this.changeDriverToolStripMenuItem.Name = "changeDriverToolStripMenuItem";
            this.changeDriverToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.changeDriverToolStripMenuItem.Click += new System.EventHandler(this.changeDriverToolStripMenuItem_Click);
            // 
            // changePassengersToolStripMenuItem
            // 
            resources.ApplyResources(this.changePassengersToolStripMenuItem, "changePassengersToolStripMenuItem");
            this.changePassengersToolStripMenuItem.Name = "changePassengersToolStripMenuItem";
            this.changePassengersToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.changePassengersToolStripMenuItem.Click += new System.EventHandler(this.changePassengersToolStripMenuItem_Click);
            // 
            // callDispatcherToolStripMenuItem
            // 
            resources.ApplyResources(this.callDispatcherToolStripMenuItem, "callDispatcherToolStripMenuItem");
            this.callDispatcherToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.telephone;
            this.callDispatcherToolStripMenuItem.Name = "callDispatcherToolStripMenuItem";
            this.callDispatcherToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.callDispatcherToolStripMenuItem.Click += new System.EventHandler(this.callDispatcherToolStripMenuItem_Click);
            // 
            // coupleToolStripMenuItem
            // 
            resources.ApplyResources(this.coupleToolStripMenuItem, "coupleToolStripMenuItem");
            this.coupleToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.link;
            this.coupleToolStripMenuItem.Name = "coupleToolStripMenuItem";
            this.coupleToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.coupleToolStripMenuItem.Click += new System.EventHandler(this.coupleToolStripMenuItem_Click);
            // 
            // uncoupleToolStripMenuItem
            // 
            resources.ApplyResources(this.uncoupleToolStripMenuItem, "uncoupleToolStripMenuItem");
            this.uncoupleToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.link_break;
            this.uncoupleToolStripMenuItem.Name = "uncoupleToolStripMenuItem";
            this.uncoupleToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.uncoupleToolStripMenuItem.Click += new System.EventHandler(this.uncoupleToolStripMenuItem_Click);
            // 
            // freeShuntingToolStripMenuItem
            // 
            resources.ApplyResources(this.freeShuntingToolStripMenuItem, "freeShuntingToolStripMenuItem");
            this.freeShuntingToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.spotCarsToolStripMenuItem,
            this.spotCarsAtToolStripMenuItem,
            this.stableCarsToolStripMenuItem});
            this.freeShuntingToolStripMenuItem.Name = "freeShuntingToolStripMenuItem";
            this.freeShuntingToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.freeShuntingToolStripMenuItem.Click += new System.EventHandler(this.freeShuntingToolStripMenuItem_Click);
            // 
            // spotCarsToolStripMenuItem
            // 
            resources.ApplyResources(this.spotCarsToolStripMenuItem, "spotCarsToolStripMenuItem");
            this.spotCarsToolStripMenuItem.Name = "spotCarsToolStripMenuItem";
            this.spotCarsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.spotCarsToolStripMenuItem.Click += new System.EventHandler(this.spotCarsToolStripMenuItem_Click);
            // 
            // spotCarsAtToolStripMenuItem
            // 
            resources.ApplyResources(this.spotCarsAtToolStripMenuItem, "spotCarsAtToolStripMenuItem");
            this.spotCarsAtToolStripMenuItem.Name = "spotCarsAtToolStripMenuItem";
            this.spotCarsAtToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.spotCarsAtToolStripMenuItem.Click += new System.EventHandler(this.spotCarsAtToolStripMenuItem_Click);
            // 
            // stableCarsToolStripMenuItem
            // 
            resources.ApplyResources(this.stableCarsToolStripMenuItem, "stableCarsToolStripMenuItem");
            this.stableCarsToolStripMenuItem.Name = "stableCarsToolStripMenuItem";
            this.stableCarsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.stableCarsToolStripMenuItem.Click += new System.EventHandler(this.stableCarsToolStripMenuItem_Click);
            // 
            // takeSwitchLockToolStripMenuItem
            // 
            resources.ApplyResources(this.takeSwitchLockToolStripMenuItem, "takeSwitchLockToolStripMenuItem");
            this.takeSwitchLockToolStripMenuItem.Name = "takeSwitchLockToolStripMenuItem";
            this.takeSwitchLockToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.takeSwitchLockToolStripMenuItem.Click += new System.EventHandler(this.takeSwitchLockToolStripMenuItem_Click);
            // 
            // takeSpurToolStripMenuItem
            // 
            resources.ApplyResources(this.takeSpurToolStripMenuItem, "takeSpurToolStripMenuItem");
            this.takeSpurToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.take_spur;
            this.takeSpurToolStripMenuItem.Name = "takeSpurToolStripMenuItem";
            this.takeSpurToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.takeSpurToolStripMenuItem.Click += new System.EventHandler(this.takeSpurToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            // 
            // cancelToolStripMenuItem
            // 
            resources.ApplyResources(this.cancelToolStripMenuItem, "cancelToolStripMenuItem");
            this.cancelToolStripMenuItem.Name = "cancelToolStripMenuItem";
            this.cancelToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // MovementOrdersForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.superSplitter1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MovementOrdersForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new System.EventHandler(this.MovementOrdersForm_Load);
            this.ResizeBegin += new System.EventHandler(this.MovementOrdersForm_ResizeBegin);
            this.Shown += new System.EventHandler(this.MovementOrdersForm_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MovementOrdersForm_FormClosing);
            this.Resize += new System.EventHandler(this.MovementOrdersForm_Resize);
            this.ResizeEnd += new System.EventHandler(this.MovementOrdersForm_ResizeEnd);
            this.superSplitter1.Panel1.ResumeLayout(false);
            this.superSplitter1.Panel1.PerformLayout();
            this.superSplitter1.Panel2.ResumeLayout(false);
            this.superSplitter1.ResumeLayout(false);
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.viewConsistContextMenu.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.editOrderTabs.ResumeLayout(false);
            this.currentOrdersTab.ResumeLayout(false);
            this.preparedOrdersTab.ResumeLayout(false);
            this.preparedListContext.ResumeLayout(false);
            this.chooseOrderType.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private Common.Widgets.SuperSplitter superSplitter1;
        private System.Windows.Forms.ToolStripStatusLabel textinfoLabel;
        private Common.Widgets.SuperSplitter splitContainer1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ContextMenuStrip chooseOrderType;
        private System.Windows.Forms.ToolStripMenuItem turnaroundToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem moveToToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem signalsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pullUpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem stopShortToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem stopAheadToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem changeDriverToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem changePassengersToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem callDispatcherToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem coupleToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem uncoupleToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem takeSwitchLockToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem takeSpurToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem cancelToolStripMenuItem;
        private Common.Widgets.SuperListView orderList;
        private System.Windows.Forms.ColumnHeader editOrdersColumn;
        private System.Windows.Forms.ColumnHeader trainColumn;
        private System.Windows.Forms.ColumnHeader currentOrderColumn;
        private System.Windows.Forms.ColumnHeader preparedOrderColumn;
        private System.Windows.Forms.Button cancelEditingButton;
        private System.Windows.Forms.Button doneEditingButton;
        private System.Windows.Forms.FlowLayoutPanel orderSentence;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button reorder_down;
        private System.Windows.Forms.Button reorder_up;
        private System.Windows.Forms.Button supervisorButton;
        private System.Windows.Forms.TabControl editOrderTabs;
        private System.Windows.Forms.TabPage currentOrdersTab;
        private Common.Widgets.SuperListView currentList;
        private System.Windows.Forms.ColumnHeader currentSelectedColumn;
        private System.Windows.Forms.ColumnHeader phraseColumn;
        private System.Windows.Forms.TabPage preparedOrdersTab;
        private Common.Widgets.SuperListView preparedList;
        private System.Windows.Forms.ColumnHeader preparedSelectedColumn;
        private System.Windows.Forms.ColumnHeader preparedPhraseColumn;
        private System.Windows.Forms.Button deleteButton;
        private System.Windows.Forms.Button addButton;
        private System.Windows.Forms.Button editButton;
        private System.Windows.Forms.ContextMenuStrip preparedListContext;
        private System.Windows.Forms.ToolStripMenuItem deleteAllPreparedToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem freeShuntingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem spotCarsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem spotCarsAtToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem stableCarsToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip viewConsistContextMenu;
        private System.Windows.Forms.ToolStripMenuItem viewConsistToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewTimeTableToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showhideUnstaffedTrainsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem showHideAdditionalInfo;
        private System.Windows.Forms.ToolStripMenuItem renumberToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem plainRenumberToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem renumberAssignToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem staffToolStripMenuItem;
    }
}
