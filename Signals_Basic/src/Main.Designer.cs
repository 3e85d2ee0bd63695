namespace Signals_Basic
{
    partial class Main
    {
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
            this.designMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.routesMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.itemLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.simulationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.runScenarioToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pauseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.settingsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem19 = new System.Windows.Forms.ToolStripSeparator();
            this.quitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.navigationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.magnetsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem25 = new System.Windows.Forms.ToolStripSeparator();
            this.easyClickingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem23 = new System.Windows.Forms.ToolStripSeparator();
            this.autoSizePanelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.manageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.telerailToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.communicationsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.conversationsToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem16 = new System.Windows.Forms.ToolStripSeparator();
            this.neighbouringDispatchersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.processPlanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.movementOrdersToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.catenaryControlsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.platformAnnouncementsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.rRCrossingsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem17 = new System.Windows.Forms.ToolStripSeparator();
            this.commToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.genericPanelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groupButtonsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem24 = new System.Windows.Forms.ToolStripSeparator();
            this.upcomingTrainsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.trainDescriptorOverviewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timetablePluginToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timetableViewerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.plannedEngineeringWorksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.catenaryOverviewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bridgeScheduleToolStripItem = new System.Windows.Forms.ToolStripMenuItem();
            this.crossingOverviewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem11 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.notebookToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.magnifierToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tileWatchesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.freeformTileObserverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem13 = new System.Windows.Forms.ToolStripSeparator();
            this.cTAUnitsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.speedometersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.chooseTrainToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem20 = new System.Windows.Forms.ToolStripSeparator();
            this.resetWindowsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.fillMultipleMonitorsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.multiplayerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.beginToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.endToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripSeparator();
            this.statusToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem8 = new System.Windows.Forms.ToolStripSeparator();
            this.chatToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.designToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.routesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.flankingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.checkRoutesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.routeStuffToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem18 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem21 = new System.Windows.Forms.ToolStripMenuItem();
            this.allToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem22 = new System.Windows.Forms.ToolStripMenuItem();
            this.rightToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this.viewDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.simulationToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.routesToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.switchesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.startButtonsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.switchkeysToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tracksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.blocksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.automaticBlocksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.announcementButtonsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.catenaryGroupsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.catenarySUPERGroupsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.spurToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stacksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.networkStacksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.commSystemToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rRCrossingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mFBSignalsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.freeShuntingRegionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bridgesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bridgeGroupsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bridgeEventsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.neighboursMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.logicalGroupsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.consoleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.conversationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.trainWaitingAtSignalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.neighbourRequestAltTrackToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.neighbourNotifiesOfDelayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.neighbouToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.neighbourRequestsDirChangeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.greaserRequestsSwitchThrownToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.requestStartOfPossessionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyEndOfPossessionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.requestStartOfCatenaryEarthingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyEndOfCatenaryEarthingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.trackProfilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripMenuItem();
            this.severeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.warningToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.acceptableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.yardPowerFailureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.yardPowerResumeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.commSystemTestsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.runBasicTestToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.callRedCapToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.moreStuffToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bridgeOverviewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bridgeScheduleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.darkTerritoryUIToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.manualRouteSettingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timeJumpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.minuteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.minutesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.hourToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.hoursToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.hoursToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.hoursToolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.sDLTestToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tilePanelTestToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groupButtonsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toggleObserverMDIToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem9 = new System.Windows.Forms.ToolStripSeparator();
            this.diagnosticsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.languageTranslationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.conversationTranslationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.prespawnLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem10 = new System.Windows.Forms.ToolStripSeparator();
            this.steamWhistleTestToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timetableDiagnosticsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.analyzeConflictsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem12 = new System.Windows.Forms.ToolStripSeparator();
            this.prototypeVectorLayoutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.prototypeSpeecGaugeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bridgeTestingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.breakToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.repairToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rRCrossingTestingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.closeToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.freeShuntingTestingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rRCrossingViewerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.platformAnnouncementsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem15 = new System.Windows.Forms.ToolStripMenuItem();
            this.platformScrollTestToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.greasingClipboardHelperToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.writtenOrderTestToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rRCrossingIncidentTestsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.supervisorOnSiteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.supervisorCompleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.codeAnalysisToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.printOutAllTypesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.trainPrintoutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.switchBMPDumpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.switchesToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.endbuttonsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.manualToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.splitter2 = new System.Windows.Forms.ToolStripSeparator();
            this.checkForUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enterLicenseKeyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.viewNetworkLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewSimLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem14 = new System.Windows.Forms.ToolStripSeparator();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.volumeLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.MPStateLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.washroomBar = new System.Windows.Forms.ToolStripStatusLabel();
            this.lastSavedToolStripLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.lastSavedLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.speedLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.timeLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.longDateLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.riseSetLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.riseLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.setLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.visibilityLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.temperatureLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.spacer2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.salaryLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.routeFeedbackLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.spacer = new System.Windows.Forms.ToolStripStatusLabel();
            this.blinkTimer = new System.Windows.Forms.Timer(this.components);
            this.saveBlinkTimer = new System.Windows.Forms.Timer(this.components);
            this.peepeeTimer = new System.Windows.Forms.Timer(this.components);
            this.menuStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // designMenu
            // 
            this.designMenu.AccessibleDescription = null;
            this.designMenu.AccessibleName = null;
            resources.ApplyResources(this.designMenu, "designMenu");
            this.designMenu.BackgroundImage = null;
            this.designMenu.Name = "designMenu";
            this.designMenu.ShortcutKeyDisplayString = null;
            // 
            // routesMenu
            // 
            this.routesMenu.AccessibleDescription = null;
            this.routesMenu.AccessibleName = null;
            resources.ApplyResources(this.routesMenu, "routesMenu");
            this.routesMenu.BackgroundImage = null;
            this.routesMenu.Name = "routesMenu";
            this.routesMenu.ShortcutKeyDisplayString = null;
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.AccessibleDescription = null;
            this.editToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.editToolStripMenuItem, "editToolStripMenuItem");
            this.editToolStripMenuItem.BackgroundImage = null;
            this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.settingsToolStripMenuItem});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.AccessibleDescription = null;
            this.settingsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.settingsToolStripMenuItem, "settingsToolStripMenuItem");
            this.settingsToolStripMenuItem.BackgroundImage = null;
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.settingsToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // itemLabel
            // 
            this.itemLabel.AccessibleDescription = null;
            this.itemLabel.AccessibleName = null;
            resources.ApplyResources(this.itemLabel, "itemLabel");
            this.itemLabel.BackColor = System.Drawing.Color.Transparent;
            this.itemLabel.BackgroundImage = null;
            this.itemLabel.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
            this.itemLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
            this.itemLabel.MergeIndex = 1;
            this.itemLabel.Name = "itemLabel";
            // 
            // menuStrip1
            // 
            this.menuStrip1.AccessibleDescription = null;
            this.menuStrip1.AccessibleName = null;
            resources.ApplyResources(this.menuStrip1, "menuStrip1");
            this.menuStrip1.BackColor = System.Drawing.SystemColors.Control;
            this.menuStrip1.BackgroundImage = null;
            this.menuStrip1.Font = null;
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.simulationToolStripMenuItem,
            this.panelToolStripMenuItem,
            this.manageToolStripMenuItem,
            this.viewToolStripMenuItem,
            this.multiplayerToolStripMenuItem,
            this.designToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.menuStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.menuStrip1_ItemClicked);
            // 
            // simulationToolStripMenuItem
            // 
            this.simulationToolStripMenuItem.AccessibleDescription = null;
            this.simulationToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.simulationToolStripMenuItem, "simulationToolStripMenuItem");
            this.simulationToolStripMenuItem.BackgroundImage = null;
            this.simulationToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripMenuItem,
            this.loadToolStripMenuItem,
            this.runScenarioToolStripMenuItem,
            this.saveToolStripMenuItem,
            this.saveAsToolStripMenuItem,
            this.pauseToolStripMenuItem,
            this.closeToolStripMenuItem,
            this.toolStripMenuItem4,
            this.settingsToolStripMenuItem1,
            this.toolStripMenuItem19,
            this.quitToolStripMenuItem});
            this.simulationToolStripMenuItem.Name = "simulationToolStripMenuItem";
            this.simulationToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.simulationToolStripMenuItem.DropDownOpening += new System.EventHandler(this.simulationToolStripMenuItem_DropDownOpening);
            // 
            // newToolStripMenuItem
            // 
            this.newToolStripMenuItem.AccessibleDescription = null;
            this.newToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.newToolStripMenuItem, "newToolStripMenuItem");
            this.newToolStripMenuItem.BackgroundImage = null;
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            this.newToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.newToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
            // 
            // loadToolStripMenuItem
            // 
            this.loadToolStripMenuItem.AccessibleDescription = null;
            this.loadToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.loadToolStripMenuItem, "loadToolStripMenuItem");
            this.loadToolStripMenuItem.BackgroundImage = null;
            this.loadToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.folder_page1;
            this.loadToolStripMenuItem.Name = "loadToolStripMenuItem";
            this.loadToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.loadToolStripMenuItem.Click += new System.EventHandler(this.loadToolStripMenuItem_Click);
            // 
            // runScenarioToolStripMenuItem
            // 
            this.runScenarioToolStripMenuItem.AccessibleDescription = null;
            this.runScenarioToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.runScenarioToolStripMenuItem, "runScenarioToolStripMenuItem");
            this.runScenarioToolStripMenuItem.BackgroundImage = null;
            this.runScenarioToolStripMenuItem.Name = "runScenarioToolStripMenuItem";
            this.runScenarioToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.runScenarioToolStripMenuItem.Click += new System.EventHandler(this.runScenarioToolStripMenuItem_Click);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.AccessibleDescription = null;
            this.saveToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.saveToolStripMenuItem, "saveToolStripMenuItem");
            this.saveToolStripMenuItem.BackgroundImage = null;
            this.saveToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.disk;
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // saveAsToolStripMenuItem
            // 
            this.saveAsToolStripMenuItem.AccessibleDescription = null;
            this.saveAsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.saveAsToolStripMenuItem, "saveAsToolStripMenuItem");
            this.saveAsToolStripMenuItem.BackgroundImage = null;
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            this.saveAsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
            // 
            // pauseToolStripMenuItem
            // 
            this.pauseToolStripMenuItem.AccessibleDescription = null;
            this.pauseToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.pauseToolStripMenuItem, "pauseToolStripMenuItem");
            this.pauseToolStripMenuItem.BackgroundImage = null;
            this.pauseToolStripMenuItem.Name = "pauseToolStripMenuItem";
            this.pauseToolStripMenuItem.Click += new System.EventHandler(this.pauseToolStripMenuItem_Click);
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.AccessibleDescription = null;
            this.closeToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.closeToolStripMenuItem, "closeToolStripMenuItem");
            this.closeToolStripMenuItem.BackgroundImage = null;
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.AccessibleDescription = null;
            this.toolStripMenuItem4.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem4, "toolStripMenuItem4");
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            // 
            // settingsToolStripMenuItem1
            // 
            this.settingsToolStripMenuItem1.AccessibleDescription = null;
            this.settingsToolStripMenuItem1.AccessibleName = null;
            resources.ApplyResources(this.settingsToolStripMenuItem1, "settingsToolStripMenuItem1");
            this.settingsToolStripMenuItem1.BackgroundImage = null;
            this.settingsToolStripMenuItem1.Image = global::Signals_Basic.Properties.Resources.cog;
            this.settingsToolStripMenuItem1.Name = "settingsToolStripMenuItem1";
            this.settingsToolStripMenuItem1.ShortcutKeyDisplayString = null;
            this.settingsToolStripMenuItem1.Click += new System.EventHandler(this.settingsToolStripMenuItem1_Click_1);
            // 
            // toolStripMenuItem19
            // 
            this.toolStripMenuItem19.AccessibleDescription = null;
            this.toolStripMenuItem19.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem19, "toolStripMenuItem19");
            this.toolStripMenuItem19.Name = "toolStripMenuItem19";
            // 
            // quitToolStripMenuItem
            // 
            this.quitToolStripMenuItem.AccessibleDescription = null;
            this.quitToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.quitToolStripMenuItem, "quitToolStripMenuItem");
            this.quitToolStripMenuItem.BackgroundImage = null;
            this.quitToolStripMenuItem.Name = "quitToolStripMenuItem";
            this.quitToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.quitToolStripMenuItem.Click += new System.EventHandler(this.quitToolStripMenuItem_Click);
            // 
            // panelToolStripMenuItem
            // 
            this.panelToolStripMenuItem.AccessibleDescription = null;
            this.panelToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.panelToolStripMenuItem, "panelToolStripMenuItem");
            this.panelToolStripMenuItem.BackgroundImage = null;
            this.panelToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.navigationToolStripMenuItem,
            this.magnetsToolStripMenuItem,
            this.toolStripMenuItem25,
            this.easyClickingToolStripMenuItem,
            this.panToolStripMenuItem,
            this.toolStripMenuItem23,
            this.autoSizePanelToolStripMenuItem});
            this.panelToolStripMenuItem.Name = "panelToolStripMenuItem";
            this.panelToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.panelToolStripMenuItem.DropDownOpening += new System.EventHandler(this.panelToolStripMenuItem_DropDownOpening);
            // 
            // navigationToolStripMenuItem
            // 
            this.navigationToolStripMenuItem.AccessibleDescription = null;
            this.navigationToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.navigationToolStripMenuItem, "navigationToolStripMenuItem");
            this.navigationToolStripMenuItem.BackgroundImage = null;
            this.navigationToolStripMenuItem.Name = "navigationToolStripMenuItem";
            this.navigationToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.navigationToolStripMenuItem.Click += new System.EventHandler(this.panelNavigationToolStripMenuItem_Click);
            // 
            // magnetsToolStripMenuItem
            // 
            this.magnetsToolStripMenuItem.AccessibleDescription = null;
            this.magnetsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.magnetsToolStripMenuItem, "magnetsToolStripMenuItem");
            this.magnetsToolStripMenuItem.BackgroundImage = null;
            this.magnetsToolStripMenuItem.Name = "magnetsToolStripMenuItem";
            this.magnetsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.magnetsToolStripMenuItem.Click += new System.EventHandler(this.panelMagnetsToolStripMenuItem_Click);
            // 
            // toolStripMenuItem25
            // 
            this.toolStripMenuItem25.AccessibleDescription = null;
            this.toolStripMenuItem25.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem25, "toolStripMenuItem25");
            this.toolStripMenuItem25.Name = "toolStripMenuItem25";
            // 
            // easyClickingToolStripMenuItem
            // 
            this.easyClickingToolStripMenuItem.AccessibleDescription = null;
            this.easyClickingToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.easyClickingToolStripMenuItem, "easyClickingToolStripMenuItem");
            this.easyClickingToolStripMenuItem.BackgroundImage = null;
            this.easyClickingToolStripMenuItem.Name = "easyClickingToolStripMenuItem";
            this.easyClickingToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.easyClickingToolStripMenuItem.Click += new System.EventHandler(this.panelEasyMode_Click);
            // 
            // panToolStripMenuItem
            // 
            this.panToolStripMenuItem.AccessibleDescription = null;
            this.panToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.panToolStripMenuItem, "panToolStripMenuItem");
            this.panToolStripMenuItem.BackgroundImage = null;
            this.panToolStripMenuItem.Name = "panToolStripMenuItem";
            this.panToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.panToolStripMenuItem.Click += new System.EventHandler(this.panToolStripMenuItem_Click);
            // 
            // toolStripMenuItem23
            // 
            this.toolStripMenuItem23.AccessibleDescription = null;
            this.toolStripMenuItem23.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem23, "toolStripMenuItem23");
            this.toolStripMenuItem23.Name = "toolStripMenuItem23";
            // 
            // autoSizePanelToolStripMenuItem
            // 
            this.autoSizePanelToolStripMenuItem.AccessibleDescription = null;
            this.autoSizePanelToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.autoSizePanelToolStripMenuItem, "autoSizePanelToolStripMenuItem");
            this.autoSizePanelToolStripMenuItem.BackgroundImage = null;
            this.autoSizePanelToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.arrow_out1;
            this.autoSizePanelToolStripMenuItem.Name = "autoSizePanelToolStripMenuItem";
            this.autoSizePanelToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.autoSizePanelToolStripMenuItem.Click += new System.EventHandler(this.autoSizePanelToolStripMenuItem_Click);
            // 
            // manageToolStripMenuItem
            // 
            this.manageToolStripMenuItem.AccessibleDescription = null;
            this.manageToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.manageToolStripMenuItem, "manageToolStripMenuItem");
            this.manageToolStripMenuItem.BackgroundImage = null;
            this.manageToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.telerailToolStripMenuItem,
            this.communicationsToolStripMenuItem1,
            this.conversationsToolStripMenuItem2,
            this.toolStripMenuItem16,
            this.neighbouringDispatchersToolStripMenuItem,
            this.processPlanToolStripMenuItem,
            this.movementOrdersToolStripMenuItem1,
            this.catenaryControlsToolStripMenuItem1,
            this.platformAnnouncementsToolStripMenuItem1,
            this.rRCrossingsToolStripMenuItem1,
            this.toolStripMenuItem17,
            this.commToolStripMenuItem});
            this.manageToolStripMenuItem.Name = "manageToolStripMenuItem";
            this.manageToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.manageToolStripMenuItem.DropDownOpening += new System.EventHandler(this.manageToolStripMenuItem_DropDownOpening);
            // 
            // telerailToolStripMenuItem
            // 
            this.telerailToolStripMenuItem.AccessibleDescription = null;
            this.telerailToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.telerailToolStripMenuItem, "telerailToolStripMenuItem");
            this.telerailToolStripMenuItem.BackgroundImage = null;
            this.telerailToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.telephone;
            this.telerailToolStripMenuItem.Name = "telerailToolStripMenuItem";
            this.telerailToolStripMenuItem.Click += new System.EventHandler(this.telerailToolStripMenuItem_Click);
            // 
            // communicationsToolStripMenuItem1
            // 
            this.communicationsToolStripMenuItem1.AccessibleDescription = null;
            this.communicationsToolStripMenuItem1.AccessibleName = null;
            resources.ApplyResources(this.communicationsToolStripMenuItem1, "communicationsToolStripMenuItem1");
            this.communicationsToolStripMenuItem1.BackgroundImage = null;
            this.communicationsToolStripMenuItem1.Name = "communicationsToolStripMenuItem1";
            this.communicationsToolStripMenuItem1.Click += new System.EventHandler(this.communicationsToolStripMenuItem1_Click);
            // 
            // conversationsToolStripMenuItem2
            // 
            this.conversationsToolStripMenuItem2.AccessibleDescription = null;
            this.conversationsToolStripMenuItem2.AccessibleName = null;
            resources.ApplyResources(this.conversationsToolStripMenuItem2, "conversationsToolStripMenuItem2");
            this.conversationsToolStripMenuItem2.BackgroundImage = null;
            this.conversationsToolStripMenuItem2.Name = "conversationsToolStripMenuItem2";
            this.conversationsToolStripMenuItem2.Tag = "";
            this.conversationsToolStripMenuItem2.Click += new System.EventHandler(this.conversationsToolStripMenuItem2_Click);
            // 
            // toolStripMenuItem16
            // 
            this.toolStripMenuItem16.AccessibleDescription = null;
            this.toolStripMenuItem16.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem16, "toolStripMenuItem16");
            this.toolStripMenuItem16.Name = "toolStripMenuItem16";
            // 
            // neighbouringDispatchersToolStripMenuItem
            // 
            this.neighbouringDispatchersToolStripMenuItem.AccessibleDescription = null;
            this.neighbouringDispatchersToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.neighbouringDispatchersToolStripMenuItem, "neighbouringDispatchersToolStripMenuItem");
            this.neighbouringDispatchersToolStripMenuItem.BackgroundImage = null;
            this.neighbouringDispatchersToolStripMenuItem.Name = "neighbouringDispatchersToolStripMenuItem";
            this.neighbouringDispatchersToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.neighbouringDispatchersToolStripMenuItem.Click += new System.EventHandler(this.neighbouringDispatchersToolStripMenuItem_Click);
            // 
            // processPlanToolStripMenuItem
            // 
            this.processPlanToolStripMenuItem.AccessibleDescription = null;
            this.processPlanToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.processPlanToolStripMenuItem, "processPlanToolStripMenuItem");
            this.processPlanToolStripMenuItem.BackgroundImage = null;
            this.processPlanToolStripMenuItem.Name = "processPlanToolStripMenuItem";
            this.processPlanToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.processPlanToolStripMenuItem.Click += new System.EventHandler(this.processPlanToolStripMenuItem_Click);
            // 
            // movementOrdersToolStripMenuItem1
            // 
            this.movementOrdersToolStripMenuItem1.AccessibleDescription = null;
            this.movementOrdersToolStripMenuItem1.AccessibleName = null;
            resources.ApplyResources(this.movementOrdersToolStripMenuItem1, "movementOrdersToolStripMenuItem1");
            this.movementOrdersToolStripMenuItem1.BackgroundImage = null;
            this.movementOrdersToolStripMenuItem1.Image = global::Signals_Basic.Properties.Resources.page_white_text;
            this.movementOrdersToolStripMenuItem1.Name = "movementOrdersToolStripMenuItem1";
            this.movementOrdersToolStripMenuItem1.Click += new System.EventHandler(this.movementOrdersToolStripMenuItem1_Click);
            // 
            // catenaryControlsToolStripMenuItem1
            // 
            this.catenaryControlsToolStripMenuItem1.AccessibleDescription = null;
            this.catenaryControlsToolStripMenuItem1.AccessibleName = null;
            resources.ApplyResources(this.catenaryControlsToolStripMenuItem1, "catenaryControlsToolStripMenuItem1");
            this.catenaryControlsToolStripMenuItem1.BackgroundImage = null;
            this.catenaryControlsToolStripMenuItem1.Name = "catenaryControlsToolStripMenuItem1";
            this.catenaryControlsToolStripMenuItem1.ShortcutKeyDisplayString = null;
            this.catenaryControlsToolStripMenuItem1.Click += new System.EventHandler(this.catenaryControlsToolStripMenuItem1_Click);
            // 
            // platformAnnouncementsToolStripMenuItem1
            // 
            this.platformAnnouncementsToolStripMenuItem1.AccessibleDescription = null;
            this.platformAnnouncementsToolStripMenuItem1.AccessibleName = null;
            resources.ApplyResources(this.platformAnnouncementsToolStripMenuItem1, "platformAnnouncementsToolStripMenuItem1");
            this.platformAnnouncementsToolStripMenuItem1.BackgroundImage = null;
            this.platformAnnouncementsToolStripMenuItem1.Image = global::Signals_Basic.Properties.Resources.cards;
            this.platformAnnouncementsToolStripMenuItem1.Name = "platformAnnouncementsToolStripMenuItem1";
            this.platformAnnouncementsToolStripMenuItem1.Click += new System.EventHandler(this.platformAnnouncementsToolStripMenuItem1_Click);
            // 
            // rRCrossingsToolStripMenuItem1
            // 
            this.rRCrossingsToolStripMenuItem1.AccessibleDescription = null;
            this.rRCrossingsToolStripMenuItem1.AccessibleName = null;
            resources.ApplyResources(this.rRCrossingsToolStripMenuItem1, "rRCrossingsToolStripMenuItem1");
            this.rRCrossingsToolStripMenuItem1.BackgroundImage = null;
            this.rRCrossingsToolStripMenuItem1.Name = "rRCrossingsToolStripMenuItem1";
            this.rRCrossingsToolStripMenuItem1.Click += new System.EventHandler(this.rRCrossingsToolStripMenuItem1_Click);
            // 
            // toolStripMenuItem17
            // 
            this.toolStripMenuItem17.AccessibleDescription = null;
            this.toolStripMenuItem17.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem17, "toolStripMenuItem17");
            this.toolStripMenuItem17.Name = "toolStripMenuItem17";
            // 
            // commToolStripMenuItem
            // 
            this.commToolStripMenuItem.AccessibleDescription = null;
            this.commToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.commToolStripMenuItem, "commToolStripMenuItem");
            this.commToolStripMenuItem.BackgroundImage = null;
            this.commToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.wrench;
            this.commToolStripMenuItem.Name = "commToolStripMenuItem";
            this.commToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.commToolStripMenuItem.Click += new System.EventHandler(this.commToolStripMenuItem_Click);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.AccessibleDescription = null;
            this.viewToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.viewToolStripMenuItem, "viewToolStripMenuItem");
            this.viewToolStripMenuItem.BackgroundImage = null;
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.genericPanelToolStripMenuItem,
            this.groupButtonsToolStripMenuItem1,
            this.toolStripMenuItem24,
            this.upcomingTrainsToolStripMenuItem1,
            this.trainDescriptorOverviewToolStripMenuItem,
            this.timetablePluginToolStripMenuItem,
            this.timetableViewerToolStripMenuItem,
            this.toolStripMenuItem3,
            this.plannedEngineeringWorksToolStripMenuItem,
            this.catenaryOverviewToolStripMenuItem,
            this.bridgeScheduleToolStripItem,
            this.crossingOverviewToolStripMenuItem,
            this.toolStripMenuItem11,
            this.toolStripMenuItem2,
            this.notebookToolStripMenuItem,
            this.magnifierToolStripMenuItem,
            this.tileWatchesToolStripMenuItem,
            this.freeformTileObserverToolStripMenuItem,
            this.toolStripMenuItem13,
            this.cTAUnitsToolStripMenuItem,
            this.speedometersToolStripMenuItem,
            this.timeToolStripMenuItem,
            this.toolStripMenuItem20,
            this.resetWindowsToolStripMenuItem1,
            this.fillMultipleMonitorsToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.viewToolStripMenuItem.DropDownOpening += new System.EventHandler(this.viewToolStripMenuItem_DropDownOpening);
            // 
            // genericPanelToolStripMenuItem
            // 
            this.genericPanelToolStripMenuItem.AccessibleDescription = null;
            this.genericPanelToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.genericPanelToolStripMenuItem, "genericPanelToolStripMenuItem");
            this.genericPanelToolStripMenuItem.BackgroundImage = null;
            this.genericPanelToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.generic_panel;
            this.genericPanelToolStripMenuItem.Name = "genericPanelToolStripMenuItem";
            this.genericPanelToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.genericPanelToolStripMenuItem.Click += new System.EventHandler(this.genericPanelToolStripMenuItem_Click);
            // 
            // groupButtonsToolStripMenuItem1
            // 
            this.groupButtonsToolStripMenuItem1.AccessibleDescription = null;
            this.groupButtonsToolStripMenuItem1.AccessibleName = null;
            resources.ApplyResources(this.groupButtonsToolStripMenuItem1, "groupButtonsToolStripMenuItem1");
            this.groupButtonsToolStripMenuItem1.BackgroundImage = null;
            this.groupButtonsToolStripMenuItem1.Image = global::Signals_Basic.Properties.Resources.group_button_icon;
            this.groupButtonsToolStripMenuItem1.Name = "groupButtonsToolStripMenuItem1";
            this.groupButtonsToolStripMenuItem1.Click += new System.EventHandler(this.groupButtonsToolStripMenuItem1_Click);
            // 
            // toolStripMenuItem24
            // 
            this.toolStripMenuItem24.AccessibleDescription = null;
            this.toolStripMenuItem24.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem24, "toolStripMenuItem24");
            this.toolStripMenuItem24.Name = "toolStripMenuItem24";
            // 
            // upcomingTrainsToolStripMenuItem1
            // 
            this.upcomingTrainsToolStripMenuItem1.AccessibleDescription = null;
            this.upcomingTrainsToolStripMenuItem1.AccessibleName = null;
            resources.ApplyResources(this.upcomingTrainsToolStripMenuItem1, "upcomingTrainsToolStripMenuItem1");
            this.upcomingTrainsToolStripMenuItem1.BackgroundImage = null;
            this.upcomingTrainsToolStripMenuItem1.Name = "upcomingTrainsToolStripMenuItem1";
            this.upcomingTrainsToolStripMenuItem1.Click += new System.EventHandler(this.upcomingTrainsToolStripMenuItem1_Click);
            // 
            // trainDescriptorOverviewToolStripMenuItem
            // 
            this.trainDescriptorOverviewToolStripMenuItem.AccessibleDescription = null;
            this.trainDescriptorOverviewToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.trainDescriptorOverviewToolStripMenuItem, "trainDescriptorOverviewToolStripMenuItem");
            this.trainDescriptorOverviewToolStripMenuItem.BackgroundImage = null;
            this.trainDescriptorOverviewToolStripMenuItem.Name = "trainDescriptorOverviewToolStripMenuItem";
            this.trainDescriptorOverviewToolStripMenuItem.Click += new System.EventHandler(this.trainDescriptorOverviewToolStripMenuItem_Click);
            // 
            // timetablePluginToolStripMenuItem
            // 
            this.timetablePluginToolStripMenuItem.AccessibleDescription = null;
            this.timetablePluginToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.timetablePluginToolStripMenuItem, "timetablePluginToolStripMenuItem");
            this.timetablePluginToolStripMenuItem.BackgroundImage = null;
            this.timetablePluginToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.timetablevis;
            this.timetablePluginToolStripMenuItem.Name = "timetablePluginToolStripMenuItem";
            this.timetablePluginToolStripMenuItem.Click += new System.EventHandler(this.timetablePluginToolStripMenuItem_Click);
            // 
            // timetableViewerToolStripMenuItem
            // 
            this.timetableViewerToolStripMenuItem.AccessibleDescription = null;
            this.timetableViewerToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.timetableViewerToolStripMenuItem, "timetableViewerToolStripMenuItem");
            this.timetableViewerToolStripMenuItem.BackgroundImage = null;
            this.timetableViewerToolStripMenuItem.Name = "timetableViewerToolStripMenuItem";
            this.timetableViewerToolStripMenuItem.Click += new System.EventHandler(this.timetableViewerToolStripMenuItem_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.AccessibleDescription = null;
            this.toolStripMenuItem3.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem3, "toolStripMenuItem3");
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            // 
            // plannedEngineeringWorksToolStripMenuItem
            // 
            this.plannedEngineeringWorksToolStripMenuItem.AccessibleDescription = null;
            this.plannedEngineeringWorksToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.plannedEngineeringWorksToolStripMenuItem, "plannedEngineeringWorksToolStripMenuItem");
            this.plannedEngineeringWorksToolStripMenuItem.BackgroundImage = null;
            this.plannedEngineeringWorksToolStripMenuItem.Name = "plannedEngineeringWorksToolStripMenuItem";
            this.plannedEngineeringWorksToolStripMenuItem.Click += new System.EventHandler(this.plannedEngineeringWorksToolStripMenuItem_Click);
            // 
            // catenaryOverviewToolStripMenuItem
            // 
            this.catenaryOverviewToolStripMenuItem.AccessibleDescription = null;
            this.catenaryOverviewToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.catenaryOverviewToolStripMenuItem, "catenaryOverviewToolStripMenuItem");
            this.catenaryOverviewToolStripMenuItem.BackgroundImage = null;
            this.catenaryOverviewToolStripMenuItem.Name = "catenaryOverviewToolStripMenuItem";
            this.catenaryOverviewToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.catenaryOverviewToolStripMenuItem.Click += new System.EventHandler(this.catenaryOverviewToolStripMenuItem_Click);
            // 
            // bridgeScheduleToolStripItem
            // 
            this.bridgeScheduleToolStripItem.AccessibleDescription = null;
            this.bridgeScheduleToolStripItem.AccessibleName = null;
            resources.ApplyResources(this.bridgeScheduleToolStripItem, "bridgeScheduleToolStripItem");
            this.bridgeScheduleToolStripItem.BackgroundImage = null;
            this.bridgeScheduleToolStripItem.Image = global::Signals_Basic.Properties.Resources.bridge_open;
            this.bridgeScheduleToolStripItem.Name = "bridgeScheduleToolStripItem";
            this.bridgeScheduleToolStripItem.ShortcutKeyDisplayString = null;
            this.bridgeScheduleToolStripItem.Click += new System.EventHandler(this.bridgeScheduleToolStripItem_Click);
            // 
            // crossingOverviewToolStripMenuItem
            // 
            this.crossingOverviewToolStripMenuItem.AccessibleDescription = null;
            this.crossingOverviewToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.crossingOverviewToolStripMenuItem, "crossingOverviewToolStripMenuItem");
            this.crossingOverviewToolStripMenuItem.BackgroundImage = null;
            this.crossingOverviewToolStripMenuItem.Name = "crossingOverviewToolStripMenuItem";
            this.crossingOverviewToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.crossingOverviewToolStripMenuItem.Click += new System.EventHandler(this.crossingOverviewToolStripMenuItem_Click);
            // 
            // toolStripMenuItem11
            // 
            this.toolStripMenuItem11.AccessibleDescription = null;
            this.toolStripMenuItem11.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem11, "toolStripMenuItem11");
            this.toolStripMenuItem11.Name = "toolStripMenuItem11";
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.AccessibleDescription = null;
            this.toolStripMenuItem2.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
            this.toolStripMenuItem2.BackgroundImage = null;
            this.toolStripMenuItem2.Image = global::Signals_Basic.Properties.Resources.money;
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.ShortcutKeyDisplayString = null;
            this.toolStripMenuItem2.Click += new System.EventHandler(this.toolStripMenuItem2_Click);
            // 
            // notebookToolStripMenuItem
            // 
            this.notebookToolStripMenuItem.AccessibleDescription = null;
            this.notebookToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.notebookToolStripMenuItem, "notebookToolStripMenuItem");
            this.notebookToolStripMenuItem.BackgroundImage = null;
            this.notebookToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.book_open;
            this.notebookToolStripMenuItem.Name = "notebookToolStripMenuItem";
            this.notebookToolStripMenuItem.Click += new System.EventHandler(this.notebookToolStripMenuItem_Click);
            // 
            // magnifierToolStripMenuItem
            // 
            this.magnifierToolStripMenuItem.AccessibleDescription = null;
            this.magnifierToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.magnifierToolStripMenuItem, "magnifierToolStripMenuItem");
            this.magnifierToolStripMenuItem.BackgroundImage = null;
            this.magnifierToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.magnifier;
            this.magnifierToolStripMenuItem.Name = "magnifierToolStripMenuItem";
            this.magnifierToolStripMenuItem.Click += new System.EventHandler(this.magnifierToolStripMenuItem_Click);
            // 
            // tileWatchesToolStripMenuItem
            // 
            this.tileWatchesToolStripMenuItem.AccessibleDescription = null;
            this.tileWatchesToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.tileWatchesToolStripMenuItem, "tileWatchesToolStripMenuItem");
            this.tileWatchesToolStripMenuItem.BackgroundImage = null;
            this.tileWatchesToolStripMenuItem.Name = "tileWatchesToolStripMenuItem";
            this.tileWatchesToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.tileWatchesToolStripMenuItem.Click += new System.EventHandler(this.tileWatchesToolStripMenuItem_Click);
            // 
            // freeformTileObserverToolStripMenuItem
            // 
            this.freeformTileObserverToolStripMenuItem.AccessibleDescription = null;
            this.freeformTileObserverToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.freeformTileObserverToolStripMenuItem, "freeformTileObserverToolStripMenuItem");
            this.freeformTileObserverToolStripMenuItem.BackgroundImage = null;
            this.freeformTileObserverToolStripMenuItem.Name = "freeformTileObserverToolStripMenuItem";
            this.freeformTileObserverToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.freeformTileObserverToolStripMenuItem.Click += new System.EventHandler(this.freeformTileObserverToolStripMenuItem_Click);
            // 
            // toolStripMenuItem13
            // 
            this.toolStripMenuItem13.AccessibleDescription = null;
            this.toolStripMenuItem13.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem13, "toolStripMenuItem13");
            this.toolStripMenuItem13.Name = "toolStripMenuItem13";
            // 
            // cTAUnitsToolStripMenuItem
            // 
            this.cTAUnitsToolStripMenuItem.AccessibleDescription = null;
            this.cTAUnitsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.cTAUnitsToolStripMenuItem, "cTAUnitsToolStripMenuItem");
            this.cTAUnitsToolStripMenuItem.BackgroundImage = null;
            this.cTAUnitsToolStripMenuItem.Name = "cTAUnitsToolStripMenuItem";
            this.cTAUnitsToolStripMenuItem.Click += new System.EventHandler(this.cTAUnitsToolStripMenuItem_Click);
            // 
            // speedometersToolStripMenuItem
            // 
            this.speedometersToolStripMenuItem.AccessibleDescription = null;
            this.speedometersToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.speedometersToolStripMenuItem, "speedometersToolStripMenuItem");
            this.speedometersToolStripMenuItem.BackgroundImage = null;
            this.speedometersToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.chooseTrainToolStripMenuItem});
            this.speedometersToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.speedoicon;
            this.speedometersToolStripMenuItem.Name = "speedometersToolStripMenuItem";
            this.speedometersToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.speedometersToolStripMenuItem.DropDownOpening += new System.EventHandler(this.speedometersToolStripMenuItem_DropDownOpening);
            this.speedometersToolStripMenuItem.Click += new System.EventHandler(this.speedometersToolStripMenuItem_Click);
            // 
            // chooseTrainToolStripMenuItem
            // 
            this.chooseTrainToolStripMenuItem.AccessibleDescription = null;
            this.chooseTrainToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.chooseTrainToolStripMenuItem, "chooseTrainToolStripMenuItem");
            this.chooseTrainToolStripMenuItem.BackgroundImage = null;
            this.chooseTrainToolStripMenuItem.Name = "chooseTrainToolStripMenuItem";
            this.chooseTrainToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.chooseTrainToolStripMenuItem.DropDownOpening += new System.EventHandler(this.chooseTrainToolStripMenuItem_DropDownOpening);
            this.chooseTrainToolStripMenuItem.Click += new System.EventHandler(this.chooseTrainToolStripMenuItem_Click);
            // 
            // timeToolStripMenuItem
            // 
            this.timeToolStripMenuItem.AccessibleDescription = null;
            this.timeToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.timeToolStripMenuItem, "timeToolStripMenuItem");
            this.timeToolStripMenuItem.BackgroundImage = null;
            this.timeToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.time;
            this.timeToolStripMenuItem.Name = "timeToolStripMenuItem";
            this.timeToolStripMenuItem.Click += new System.EventHandler(this.timeToolStripMenuItem_Click);
            // 
            // toolStripMenuItem20
            // 
            this.toolStripMenuItem20.AccessibleDescription = null;
            this.toolStripMenuItem20.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem20, "toolStripMenuItem20");
            this.toolStripMenuItem20.Name = "toolStripMenuItem20";
            // 
            // resetWindowsToolStripMenuItem1
            // 
            this.resetWindowsToolStripMenuItem1.AccessibleDescription = null;
            this.resetWindowsToolStripMenuItem1.AccessibleName = null;
            resources.ApplyResources(this.resetWindowsToolStripMenuItem1, "resetWindowsToolStripMenuItem1");
            this.resetWindowsToolStripMenuItem1.BackgroundImage = null;
            this.resetWindowsToolStripMenuItem1.Name = "resetWindowsToolStripMenuItem1";
            this.resetWindowsToolStripMenuItem1.ShortcutKeyDisplayString = null;
            this.resetWindowsToolStripMenuItem1.Click += new System.EventHandler(this.resetWindowsToolStripMenuItem1_Click);
            // 
            // fillMultipleMonitorsToolStripMenuItem
            // 
            this.fillMultipleMonitorsToolStripMenuItem.AccessibleDescription = null;
            this.fillMultipleMonitorsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.fillMultipleMonitorsToolStripMenuItem, "fillMultipleMonitorsToolStripMenuItem");
            this.fillMultipleMonitorsToolStripMenuItem.BackgroundImage = null;
            this.fillMultipleMonitorsToolStripMenuItem.Name = "fillMultipleMonitorsToolStripMenuItem";
            this.fillMultipleMonitorsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.fillMultipleMonitorsToolStripMenuItem.Click += new System.EventHandler(this.fillMultipleMonitorsToolStripMenuItem_Click);
            // 
            // multiplayerToolStripMenuItem
            // 
            this.multiplayerToolStripMenuItem.AccessibleDescription = null;
            this.multiplayerToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.multiplayerToolStripMenuItem, "multiplayerToolStripMenuItem");
            this.multiplayerToolStripMenuItem.BackgroundImage = null;
            this.multiplayerToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.beginToolStripMenuItem,
            this.endToolStripMenuItem,
            this.toolStripMenuItem7,
            this.statusToolStripMenuItem,
            this.toolStripMenuItem8,
            this.chatToolStripMenuItem});
            this.multiplayerToolStripMenuItem.Name = "multiplayerToolStripMenuItem";
            this.multiplayerToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.multiplayerToolStripMenuItem.DropDownOpening += new System.EventHandler(this.multiplayerToolStripMenuItem_DropDownOpening);
            // 
            // beginToolStripMenuItem
            // 
            this.beginToolStripMenuItem.AccessibleDescription = null;
            this.beginToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.beginToolStripMenuItem, "beginToolStripMenuItem");
            this.beginToolStripMenuItem.BackgroundImage = null;
            this.beginToolStripMenuItem.Name = "beginToolStripMenuItem";
            this.beginToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.beginToolStripMenuItem.Click += new System.EventHandler(this.beginToolStripMenuItem_Click);
            // 
            // endToolStripMenuItem
            // 
            this.endToolStripMenuItem.AccessibleDescription = null;
            this.endToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.endToolStripMenuItem, "endToolStripMenuItem");
            this.endToolStripMenuItem.BackgroundImage = null;
            this.endToolStripMenuItem.Name = "endToolStripMenuItem";
            this.endToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.endToolStripMenuItem.Click += new System.EventHandler(this.endToolStripMenuItem_Click);
            // 
            // toolStripMenuItem7
            // 
            this.toolStripMenuItem7.AccessibleDescription = null;
            this.toolStripMenuItem7.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem7, "toolStripMenuItem7");
            this.toolStripMenuItem7.Name = "toolStripMenuItem7";
            // 
            // statusToolStripMenuItem
            // 
            this.statusToolStripMenuItem.AccessibleDescription = null;
            this.statusToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.statusToolStripMenuItem, "statusToolStripMenuItem");
            this.statusToolStripMenuItem.BackgroundImage = null;
            this.statusToolStripMenuItem.Name = "statusToolStripMenuItem";
            this.statusToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.statusToolStripMenuItem.Click += new System.EventHandler(this.statusToolStripMenuItem_Click);
            // 
            // toolStripMenuItem8
            // 
            this.toolStripMenuItem8.AccessibleDescription = null;
            this.toolStripMenuItem8.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem8, "toolStripMenuItem8");
            this.toolStripMenuItem8.Name = "toolStripMenuItem8";
            // 
            // chatToolStripMenuItem
            // 
            this.chatToolStripMenuItem.AccessibleDescription = null;
            this.chatToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.chatToolStripMenuItem, "chatToolStripMenuItem");
            this.chatToolStripMenuItem.BackgroundImage = null;
            this.chatToolStripMenuItem.Name = "chatToolStripMenuItem";
            this.chatToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.chatToolStripMenuItem.Click += new System.EventHandler(this.chatToolStripMenuItem_Click);
            // 
            // designToolStripMenuItem
            // 
            this.designToolStripMenuItem.AccessibleDescription = null;
            this.designToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.designToolStripMenuItem, "designToolStripMenuItem");
            this.designToolStripMenuItem.BackgroundImage = null;
            this.designToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.routesToolStripMenuItem,
            this.flankingToolStripMenuItem,
            this.checkRoutesToolStripMenuItem,
            this.routeStuffToolStripMenuItem,
            this.toolStripMenuItem18,
            this.toolStripMenuItem21,
            this.toolStripMenuItem5,
            this.viewDataToolStripMenuItem,
            this.consoleToolStripMenuItem,
            this.conversationsToolStripMenuItem,
            this.trackProfilesToolStripMenuItem,
            this.toolStripMenuItem6,
            this.yardPowerFailureToolStripMenuItem,
            this.yardPowerResumeToolStripMenuItem,
            this.commSystemTestsToolStripMenuItem,
            this.moreStuffToolStripMenuItem,
            this.toolStripMenuItem9,
            this.diagnosticsToolStripMenuItem,
            this.prespawnLogToolStripMenuItem,
            this.toolStripMenuItem10,
            this.steamWhistleTestToolStripMenuItem,
            this.timetableDiagnosticsToolStripMenuItem,
            this.toolStripMenuItem12,
            this.prototypeVectorLayoutToolStripMenuItem,
            this.prototypeSpeecGaugeToolStripMenuItem,
            this.bridgeTestingToolStripMenuItem,
            this.rRCrossingTestingToolStripMenuItem,
            this.freeShuntingTestingToolStripMenuItem,
            this.rRCrossingViewerToolStripMenuItem,
            this.platformAnnouncementsToolStripMenuItem,
            this.platformScrollTestToolStripMenuItem,
            this.greasingClipboardHelperToolStripMenuItem,
            this.writtenOrderTestToolStripMenuItem,
            this.rRCrossingIncidentTestsToolStripMenuItem,
            this.codeAnalysisToolStripMenuItem,
            this.trainPrintoutToolStripMenuItem,
            this.switchBMPDumpToolStripMenuItem});
            this.designToolStripMenuItem.Name = "designToolStripMenuItem";
            this.designToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // routesToolStripMenuItem
            // 
            this.routesToolStripMenuItem.AccessibleDescription = null;
            this.routesToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.routesToolStripMenuItem, "routesToolStripMenuItem");
            this.routesToolStripMenuItem.BackgroundImage = null;
            this.routesToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.arrow_switch;
            this.routesToolStripMenuItem.Name = "routesToolStripMenuItem";
            this.routesToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.routesToolStripMenuItem.Click += new System.EventHandler(this.routesToolStripMenuItem_Click);
            // 
            // flankingToolStripMenuItem
            // 
            this.flankingToolStripMenuItem.AccessibleDescription = null;
            this.flankingToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.flankingToolStripMenuItem, "flankingToolStripMenuItem");
            this.flankingToolStripMenuItem.BackgroundImage = null;
            this.flankingToolStripMenuItem.Name = "flankingToolStripMenuItem";
            this.flankingToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.flankingToolStripMenuItem.Click += new System.EventHandler(this.flankingToolStripMenuItem_Click);
            // 
            // checkRoutesToolStripMenuItem
            // 
            this.checkRoutesToolStripMenuItem.AccessibleDescription = null;
            this.checkRoutesToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.checkRoutesToolStripMenuItem, "checkRoutesToolStripMenuItem");
            this.checkRoutesToolStripMenuItem.BackgroundImage = null;
            this.checkRoutesToolStripMenuItem.Name = "checkRoutesToolStripMenuItem";
            this.checkRoutesToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.checkRoutesToolStripMenuItem.Click += new System.EventHandler(this.checkRoutesToolStripMenuItem_Click);
            // 
            // routeStuffToolStripMenuItem
            // 
            this.routeStuffToolStripMenuItem.AccessibleDescription = null;
            this.routeStuffToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.routeStuffToolStripMenuItem, "routeStuffToolStripMenuItem");
            this.routeStuffToolStripMenuItem.BackgroundImage = null;
            this.routeStuffToolStripMenuItem.Name = "routeStuffToolStripMenuItem";
            this.routeStuffToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.routeStuffToolStripMenuItem.Click += new System.EventHandler(this.routeStuffToolStripMenuItem_Click);
            // 
            // toolStripMenuItem18
            // 
            this.toolStripMenuItem18.AccessibleDescription = null;
            this.toolStripMenuItem18.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem18, "toolStripMenuItem18");
            this.toolStripMenuItem18.BackgroundImage = null;
            this.toolStripMenuItem18.Name = "toolStripMenuItem18";
            this.toolStripMenuItem18.ShortcutKeyDisplayString = null;
            this.toolStripMenuItem18.Click += new System.EventHandler(this.toolStripMenuItem18_Click);
            // 
            // toolStripMenuItem21
            // 
            this.toolStripMenuItem21.AccessibleDescription = null;
            this.toolStripMenuItem21.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem21, "toolStripMenuItem21");
            this.toolStripMenuItem21.BackgroundImage = null;
            this.toolStripMenuItem21.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.allToolStripMenuItem,
            this.toolStripMenuItem22,
            this.rightToolStripMenuItem});
            this.toolStripMenuItem21.Name = "toolStripMenuItem21";
            this.toolStripMenuItem21.ShortcutKeyDisplayString = null;
            this.toolStripMenuItem21.Click += new System.EventHandler(this.toolStripMenuItem21_Click);
            // 
            // allToolStripMenuItem
            // 
            this.allToolStripMenuItem.AccessibleDescription = null;
            this.allToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.allToolStripMenuItem, "allToolStripMenuItem");
            this.allToolStripMenuItem.BackgroundImage = null;
            this.allToolStripMenuItem.Name = "allToolStripMenuItem";
            this.allToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.allToolStripMenuItem.Click += new System.EventHandler(this.allToolStripMenuItem_Click);
            // 
            // toolStripMenuItem22
            // 
            this.toolStripMenuItem22.AccessibleDescription = null;
            this.toolStripMenuItem22.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem22, "toolStripMenuItem22");
            this.toolStripMenuItem22.BackgroundImage = null;
            this.toolStripMenuItem22.Name = "toolStripMenuItem22";
            this.toolStripMenuItem22.ShortcutKeyDisplayString = null;
            this.toolStripMenuItem22.Click += new System.EventHandler(this.toolStripMenuItem22_Click);
            // 
            // rightToolStripMenuItem
            // 
            this.rightToolStripMenuItem.AccessibleDescription = null;
            this.rightToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.rightToolStripMenuItem, "rightToolStripMenuItem");
            this.rightToolStripMenuItem.BackgroundImage = null;
            this.rightToolStripMenuItem.Name = "rightToolStripMenuItem";
            this.rightToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.rightToolStripMenuItem.Click += new System.EventHandler(this.rightToolStripMenuItem_Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.AccessibleDescription = null;
            this.toolStripMenuItem5.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem5, "toolStripMenuItem5");
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            // 
            // viewDataToolStripMenuItem
            // 
            this.viewDataToolStripMenuItem.AccessibleDescription = null;
            this.viewDataToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.viewDataToolStripMenuItem, "viewDataToolStripMenuItem");
            this.viewDataToolStripMenuItem.BackgroundImage = null;
            this.viewDataToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.simulationToolStripMenuItem1,
            this.routesToolStripMenuItem1,
            this.switchesToolStripMenuItem,
            this.startButtonsToolStripMenuItem,
            this.switchkeysToolStripMenuItem,
            this.tracksToolStripMenuItem,
            this.blocksToolStripMenuItem,
            this.automaticBlocksToolStripMenuItem,
            this.announcementButtonsToolStripMenuItem,
            this.catenaryGroupsToolStripMenuItem,
            this.catenarySUPERGroupsToolStripMenuItem,
            this.spurToolStripMenuItem,
            this.stacksToolStripMenuItem,
            this.networkStacksToolStripMenuItem,
            this.commSystemToolStripMenuItem,
            this.rRCrossingsToolStripMenuItem,
            this.mFBSignalsToolStripMenuItem,
            this.freeShuntingRegionsToolStripMenuItem,
            this.bridgesToolStripMenuItem,
            this.bridgeGroupsToolStripMenuItem,
            this.bridgeEventsToolStripMenuItem,
            this.neighboursMenuItem,
            this.logicalGroupsToolStripMenuItem});
            this.viewDataToolStripMenuItem.Name = "viewDataToolStripMenuItem";
            this.viewDataToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // simulationToolStripMenuItem1
            // 
            this.simulationToolStripMenuItem1.AccessibleDescription = null;
            this.simulationToolStripMenuItem1.AccessibleName = null;
            resources.ApplyResources(this.simulationToolStripMenuItem1, "simulationToolStripMenuItem1");
            this.simulationToolStripMenuItem1.BackgroundImage = null;
            this.simulationToolStripMenuItem1.Name = "simulationToolStripMenuItem1";
            this.simulationToolStripMenuItem1.ShortcutKeyDisplayString = null;
            this.simulationToolStripMenuItem1.Click += new System.EventHandler(this.simulationToolStripMenuItem1_Click);
            // 
            // routesToolStripMenuItem1
            // 
            this.routesToolStripMenuItem1.AccessibleDescription = null;
            this.routesToolStripMenuItem1.AccessibleName = null;
            resources.ApplyResources(this.routesToolStripMenuItem1, "routesToolStripMenuItem1");
            this.routesToolStripMenuItem1.BackgroundImage = null;
            this.routesToolStripMenuItem1.Name = "routesToolStripMenuItem1";
            this.routesToolStripMenuItem1.ShortcutKeyDisplayString = null;
            this.routesToolStripMenuItem1.Click += new System.EventHandler(this.routesToolStripMenuItem1_Click);
            // 
            // switchesToolStripMenuItem
            // 
            this.switchesToolStripMenuItem.AccessibleDescription = null;
            this.switchesToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.switchesToolStripMenuItem, "switchesToolStripMenuItem");
            this.switchesToolStripMenuItem.BackgroundImage = null;
            this.switchesToolStripMenuItem.Name = "switchesToolStripMenuItem";
            this.switchesToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.switchesToolStripMenuItem.Click += new System.EventHandler(this.switchesToolStripMenuItem_Click);
            // 
            // startButtonsToolStripMenuItem
            // 
            this.startButtonsToolStripMenuItem.AccessibleDescription = null;
            this.startButtonsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.startButtonsToolStripMenuItem, "startButtonsToolStripMenuItem");
            this.startButtonsToolStripMenuItem.BackgroundImage = null;
            this.startButtonsToolStripMenuItem.Name = "startButtonsToolStripMenuItem";
            this.startButtonsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.startButtonsToolStripMenuItem.Click += new System.EventHandler(this.startButtonsToolStripMenuItem_Click);
            // 
            // switchkeysToolStripMenuItem
            // 
            this.switchkeysToolStripMenuItem.AccessibleDescription = null;
            this.switchkeysToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.switchkeysToolStripMenuItem, "switchkeysToolStripMenuItem");
            this.switchkeysToolStripMenuItem.BackgroundImage = null;
            this.switchkeysToolStripMenuItem.Name = "switchkeysToolStripMenuItem";
            this.switchkeysToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.switchkeysToolStripMenuItem.Click += new System.EventHandler(this.switchkeysToolStripMenuItem_Click);
            // 
            // tracksToolStripMenuItem
            // 
            this.tracksToolStripMenuItem.AccessibleDescription = null;
            this.tracksToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.tracksToolStripMenuItem, "tracksToolStripMenuItem");
            this.tracksToolStripMenuItem.BackgroundImage = null;
            this.tracksToolStripMenuItem.Name = "tracksToolStripMenuItem";
            this.tracksToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.tracksToolStripMenuItem.Click += new System.EventHandler(this.tracksToolStripMenuItem_Click);
            // 
            // blocksToolStripMenuItem
            // 
            this.blocksToolStripMenuItem.AccessibleDescription = null;
            this.blocksToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.blocksToolStripMenuItem, "blocksToolStripMenuItem");
            this.blocksToolStripMenuItem.BackgroundImage = null;
            this.blocksToolStripMenuItem.Name = "blocksToolStripMenuItem";
            this.blocksToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.blocksToolStripMenuItem.Click += new System.EventHandler(this.blocksToolStripMenuItem_Click);
            // 
            // automaticBlocksToolStripMenuItem
            // 
            this.automaticBlocksToolStripMenuItem.AccessibleDescription = null;
            this.automaticBlocksToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.automaticBlocksToolStripMenuItem, "automaticBlocksToolStripMenuItem");
            this.automaticBlocksToolStripMenuItem.BackgroundImage = null;
            this.automaticBlocksToolStripMenuItem.Name = "automaticBlocksToolStripMenuItem";
            this.automaticBlocksToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.automaticBlocksToolStripMenuItem.Click += new System.EventHandler(this.automaticBlocksToolStripMenuItem_Click);
            // 
            // announcementButtonsToolStripMenuItem
            // 
            this.announcementButtonsToolStripMenuItem.AccessibleDescription = null;
            this.announcementButtonsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.announcementButtonsToolStripMenuItem, "announcementButtonsToolStripMenuItem");
            this.announcementButtonsToolStripMenuItem.BackgroundImage = null;
            this.announcementButtonsToolStripMenuItem.Name = "announcementButtonsToolStripMenuItem";
            this.announcementButtonsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.announcementButtonsToolStripMenuItem.Click += new System.EventHandler(this.announcementButtonsToolStripMenuItem_Click);
            // 
            // catenaryGroupsToolStripMenuItem
            // 
            this.catenaryGroupsToolStripMenuItem.AccessibleDescription = null;
            this.catenaryGroupsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.catenaryGroupsToolStripMenuItem, "catenaryGroupsToolStripMenuItem");
            this.catenaryGroupsToolStripMenuItem.BackgroundImage = null;
            this.catenaryGroupsToolStripMenuItem.Name = "catenaryGroupsToolStripMenuItem";
            this.catenaryGroupsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.catenaryGroupsToolStripMenuItem.Click += new System.EventHandler(this.catenaryGroupsToolStripMenuItem_Click);
            // 
            // catenarySUPERGroupsToolStripMenuItem
            // 
            this.catenarySUPERGroupsToolStripMenuItem.AccessibleDescription = null;
            this.catenarySUPERGroupsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.catenarySUPERGroupsToolStripMenuItem, "catenarySUPERGroupsToolStripMenuItem");
            this.catenarySUPERGroupsToolStripMenuItem.BackgroundImage = null;
            this.catenarySUPERGroupsToolStripMenuItem.Name = "catenarySUPERGroupsToolStripMenuItem";
            this.catenarySUPERGroupsToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // spurToolStripMenuItem
            // 
            this.spurToolStripMenuItem.AccessibleDescription = null;
            this.spurToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.spurToolStripMenuItem, "spurToolStripMenuItem");
            this.spurToolStripMenuItem.BackgroundImage = null;
            this.spurToolStripMenuItem.Name = "spurToolStripMenuItem";
            this.spurToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.spurToolStripMenuItem.Click += new System.EventHandler(this.spurToolStripMenuItem_Click);
            // 
            // stacksToolStripMenuItem
            // 
            this.stacksToolStripMenuItem.AccessibleDescription = null;
            this.stacksToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.stacksToolStripMenuItem, "stacksToolStripMenuItem");
            this.stacksToolStripMenuItem.BackgroundImage = null;
            this.stacksToolStripMenuItem.Name = "stacksToolStripMenuItem";
            this.stacksToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.stacksToolStripMenuItem.Click += new System.EventHandler(this.stacksToolStripMenuItem_Click);
            // 
            // networkStacksToolStripMenuItem
            // 
            this.networkStacksToolStripMenuItem.AccessibleDescription = null;
            this.networkStacksToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.networkStacksToolStripMenuItem, "networkStacksToolStripMenuItem");
            this.networkStacksToolStripMenuItem.BackgroundImage = null;
            this.networkStacksToolStripMenuItem.Name = "networkStacksToolStripMenuItem";
            this.networkStacksToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.networkStacksToolStripMenuItem.Click += new System.EventHandler(this.networkStacksToolStripMenuItem_Click);
            // 
            // commSystemToolStripMenuItem
            // 
            this.commSystemToolStripMenuItem.AccessibleDescription = null;
            this.commSystemToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.commSystemToolStripMenuItem, "commSystemToolStripMenuItem");
            this.commSystemToolStripMenuItem.BackgroundImage = null;
            this.commSystemToolStripMenuItem.Name = "commSystemToolStripMenuItem";
            this.commSystemToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.commSystemToolStripMenuItem.Click += new System.EventHandler(this.commSystemToolStripMenuItem_Click);
            // 
            // rRCrossingsToolStripMenuItem
            // 
            this.rRCrossingsToolStripMenuItem.AccessibleDescription = null;
            this.rRCrossingsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.rRCrossingsToolStripMenuItem, "rRCrossingsToolStripMenuItem");
            this.rRCrossingsToolStripMenuItem.BackgroundImage = null;
            this.rRCrossingsToolStripMenuItem.Name = "rRCrossingsToolStripMenuItem";
            this.rRCrossingsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.rRCrossingsToolStripMenuItem.Click += new System.EventHandler(this.rRCrossingsToolStripMenuItem_Click);
            // 
            // mFBSignalsToolStripMenuItem
            // 
            this.mFBSignalsToolStripMenuItem.AccessibleDescription = null;
            this.mFBSignalsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.mFBSignalsToolStripMenuItem, "mFBSignalsToolStripMenuItem");
            this.mFBSignalsToolStripMenuItem.BackgroundImage = null;
            this.mFBSignalsToolStripMenuItem.Name = "mFBSignalsToolStripMenuItem";
            this.mFBSignalsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.mFBSignalsToolStripMenuItem.Click += new System.EventHandler(this.mFBSignalsToolStripMenuItem_Click);
            // 
            // freeShuntingRegionsToolStripMenuItem
            // 
            this.freeShuntingRegionsToolStripMenuItem.AccessibleDescription = null;
            this.freeShuntingRegionsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.freeShuntingRegionsToolStripMenuItem, "freeShuntingRegionsToolStripMenuItem");
            this.freeShuntingRegionsToolStripMenuItem.BackgroundImage = null;
            this.freeShuntingRegionsToolStripMenuItem.Name = "freeShuntingRegionsToolStripMenuItem";
            this.freeShuntingRegionsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.freeShuntingRegionsToolStripMenuItem.Click += new System.EventHandler(this.freeShuntingRegionsToolStripMenuItem_Click);
            // 
            // bridgesToolStripMenuItem
            // 
            this.bridgesToolStripMenuItem.AccessibleDescription = null;
            this.bridgesToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.bridgesToolStripMenuItem, "bridgesToolStripMenuItem");
            this.bridgesToolStripMenuItem.BackgroundImage = null;
            this.bridgesToolStripMenuItem.Name = "bridgesToolStripMenuItem";
            this.bridgesToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.bridgesToolStripMenuItem.Click += new System.EventHandler(this.bridgesToolStripMenuItem_Click);
            // 
            // bridgeGroupsToolStripMenuItem
            // 
            this.bridgeGroupsToolStripMenuItem.AccessibleDescription = null;
            this.bridgeGroupsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.bridgeGroupsToolStripMenuItem, "bridgeGroupsToolStripMenuItem");
            this.bridgeGroupsToolStripMenuItem.BackgroundImage = null;
            this.bridgeGroupsToolStripMenuItem.Name = "bridgeGroupsToolStripMenuItem";
            this.bridgeGroupsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.bridgeGroupsToolStripMenuItem.Click += new System.EventHandler(this.bridgeGroupsToolStripMenuItem_Click);
            // 
            // bridgeEventsToolStripMenuItem
            // 
            this.bridgeEventsToolStripMenuItem.AccessibleDescription = null;
            this.bridgeEventsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.bridgeEventsToolStripMenuItem, "bridgeEventsToolStripMenuItem");
            this.bridgeEventsToolStripMenuItem.BackgroundImage = null;
            this.bridgeEventsToolStripMenuItem.Name = "bridgeEventsToolStripMenuItem";
            this.bridgeEventsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.bridgeEventsToolStripMenuItem.Click += new System.EventHandler(this.bridgeEventsToolStripMenuItem_Click);
            // 
            // neighboursMenuItem
            // 
            this.neighboursMenuItem.AccessibleDescription = null;
            this.neighboursMenuItem.AccessibleName = null;
            resources.ApplyResources(this.neighboursMenuItem, "neighboursMenuItem");
            this.neighboursMenuItem.BackgroundImage = null;
            this.neighboursMenuItem.Name = "neighboursMenuItem";
            this.neighboursMenuItem.ShortcutKeyDisplayString = null;
            this.neighboursMenuItem.Click += new System.EventHandler(this.neighboursMenuItem_Click);
            // 
            // logicalGroupsToolStripMenuItem
            // 
            this.logicalGroupsToolStripMenuItem.AccessibleDescription = null;
            this.logicalGroupsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.logicalGroupsToolStripMenuItem, "logicalGroupsToolStripMenuItem");
            this.logicalGroupsToolStripMenuItem.BackgroundImage = null;
            this.logicalGroupsToolStripMenuItem.Name = "logicalGroupsToolStripMenuItem";
            this.logicalGroupsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.logicalGroupsToolStripMenuItem.Click += new System.EventHandler(this.logicalGroupsToolStripMenuItem_Click);
            // 
            // consoleToolStripMenuItem
            // 
            this.consoleToolStripMenuItem.AccessibleDescription = null;
            this.consoleToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.consoleToolStripMenuItem, "consoleToolStripMenuItem");
            this.consoleToolStripMenuItem.BackgroundImage = null;
            this.consoleToolStripMenuItem.Name = "consoleToolStripMenuItem";
            this.consoleToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.consoleToolStripMenuItem.Click += new System.EventHandler(this.consoleToolStripMenuItem_Click);
            // 
            // conversationsToolStripMenuItem
            // 
            this.conversationsToolStripMenuItem.AccessibleDescription = null;
            this.conversationsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.conversationsToolStripMenuItem, "conversationsToolStripMenuItem");
            this.conversationsToolStripMenuItem.BackgroundImage = null;
            this.conversationsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.trainWaitingAtSignalToolStripMenuItem,
            this.neighbourRequestAltTrackToolStripMenuItem,
            this.neighbourNotifiesOfDelayToolStripMenuItem,
            this.neighbouToolStripMenuItem,
            this.neighbourRequestsDirChangeToolStripMenuItem,
            this.greaserRequestsSwitchThrownToolStripMenuItem,
            this.requestStartOfPossessionToolStripMenuItem,
            this.notifyEndOfPossessionToolStripMenuItem,
            this.requestStartOfCatenaryEarthingToolStripMenuItem,
            this.notifyEndOfCatenaryEarthingToolStripMenuItem});
            this.conversationsToolStripMenuItem.Name = "conversationsToolStripMenuItem";
            this.conversationsToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // trainWaitingAtSignalToolStripMenuItem
            // 
            this.trainWaitingAtSignalToolStripMenuItem.AccessibleDescription = null;
            this.trainWaitingAtSignalToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.trainWaitingAtSignalToolStripMenuItem, "trainWaitingAtSignalToolStripMenuItem");
            this.trainWaitingAtSignalToolStripMenuItem.BackgroundImage = null;
            this.trainWaitingAtSignalToolStripMenuItem.Name = "trainWaitingAtSignalToolStripMenuItem";
            this.trainWaitingAtSignalToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.trainWaitingAtSignalToolStripMenuItem.Click += new System.EventHandler(this.trainWaitingAtSignalToolStripMenuItem_Click);
            // 
            // neighbourRequestAltTrackToolStripMenuItem
            // 
            this.neighbourRequestAltTrackToolStripMenuItem.AccessibleDescription = null;
            this.neighbourRequestAltTrackToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.neighbourRequestAltTrackToolStripMenuItem, "neighbourRequestAltTrackToolStripMenuItem");
            this.neighbourRequestAltTrackToolStripMenuItem.BackgroundImage = null;
            this.neighbourRequestAltTrackToolStripMenuItem.Name = "neighbourRequestAltTrackToolStripMenuItem";
            this.neighbourRequestAltTrackToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.neighbourRequestAltTrackToolStripMenuItem.Click += new System.EventHandler(this.neighbourRequestAltTrackToolStripMenuItem_Click);
            // 
            // neighbourNotifiesOfDelayToolStripMenuItem
            // 
            this.neighbourNotifiesOfDelayToolStripMenuItem.AccessibleDescription = null;
            this.neighbourNotifiesOfDelayToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.neighbourNotifiesOfDelayToolStripMenuItem, "neighbourNotifiesOfDelayToolStripMenuItem");
            this.neighbourNotifiesOfDelayToolStripMenuItem.BackgroundImage = null;
            this.neighbourNotifiesOfDelayToolStripMenuItem.Name = "neighbourNotifiesOfDelayToolStripMenuItem";
            this.neighbourNotifiesOfDelayToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.neighbourNotifiesOfDelayToolStripMenuItem.Click += new System.EventHandler(this.neighbourNotifiesOfDelayToolStripMenuItem_Click);
            // 
            // neighbouToolStripMenuItem
            // 
            this.neighbouToolStripMenuItem.AccessibleDescription = null;
            this.neighbouToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.neighbouToolStripMenuItem, "neighbouToolStripMenuItem");
            this.neighbouToolStripMenuItem.BackgroundImage = null;
            this.neighbouToolStripMenuItem.Name = "neighbouToolStripMenuItem";
            this.neighbouToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.neighbouToolStripMenuItem.Click += new System.EventHandler(this.neighbouToolStripMenuItem_Click);
            // 
            // neighbourRequestsDirChangeToolStripMenuItem
            // 
            this.neighbourRequestsDirChangeToolStripMenuItem.AccessibleDescription = null;
            this.neighbourRequestsDirChangeToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.neighbourRequestsDirChangeToolStripMenuItem, "neighbourRequestsDirChangeToolStripMenuItem");
            this.neighbourRequestsDirChangeToolStripMenuItem.BackgroundImage = null;
            this.neighbourRequestsDirChangeToolStripMenuItem.Name = "neighbourRequestsDirChangeToolStripMenuItem";
            this.neighbourRequestsDirChangeToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.neighbourRequestsDirChangeToolStripMenuItem.Click += new System.EventHandler(this.neighbourRequestsDirChangeToolStripMenuItem_Click);
            // 
            // greaserRequestsSwitchThrownToolStripMenuItem
            // 
            this.greaserRequestsSwitchThrownToolStripMenuItem.AccessibleDescription = null;
            this.greaserRequestsSwitchThrownToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.greaserRequestsSwitchThrownToolStripMenuItem, "greaserRequestsSwitchThrownToolStripMenuItem");
            this.greaserRequestsSwitchThrownToolStripMenuItem.BackgroundImage = null;
            this.greaserRequestsSwitchThrownToolStripMenuItem.Name = "greaserRequestsSwitchThrownToolStripMenuItem";
            this.greaserRequestsSwitchThrownToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // requestStartOfPossessionToolStripMenuItem
            // 
            this.requestStartOfPossessionToolStripMenuItem.AccessibleDescription = null;
            this.requestStartOfPossessionToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.requestStartOfPossessionToolStripMenuItem, "requestStartOfPossessionToolStripMenuItem");
            this.requestStartOfPossessionToolStripMenuItem.BackgroundImage = null;
            this.requestStartOfPossessionToolStripMenuItem.Name = "requestStartOfPossessionToolStripMenuItem";
            this.requestStartOfPossessionToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // notifyEndOfPossessionToolStripMenuItem
            // 
            this.notifyEndOfPossessionToolStripMenuItem.AccessibleDescription = null;
            this.notifyEndOfPossessionToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.notifyEndOfPossessionToolStripMenuItem, "notifyEndOfPossessionToolStripMenuItem");
            this.notifyEndOfPossessionToolStripMenuItem.BackgroundImage = null;
            this.notifyEndOfPossessionToolStripMenuItem.Name = "notifyEndOfPossessionToolStripMenuItem";
            this.notifyEndOfPossessionToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // requestStartOfCatenaryEarthingToolStripMenuItem
            // 
            this.requestStartOfCatenaryEarthingToolStripMenuItem.AccessibleDescription = null;
            this.requestStartOfCatenaryEarthingToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.requestStartOfCatenaryEarthingToolStripMenuItem, "requestStartOfCatenaryEarthingToolStripMenuItem");
            this.requestStartOfCatenaryEarthingToolStripMenuItem.BackgroundImage = null;
            this.requestStartOfCatenaryEarthingToolStripMenuItem.Name = "requestStartOfCatenaryEarthingToolStripMenuItem";
            this.requestStartOfCatenaryEarthingToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // notifyEndOfCatenaryEarthingToolStripMenuItem
            // 
            this.notifyEndOfCatenaryEarthingToolStripMenuItem.AccessibleDescription = null;
            this.notifyEndOfCatenaryEarthingToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.notifyEndOfCatenaryEarthingToolStripMenuItem, "notifyEndOfCatenaryEarthingToolStripMenuItem");
            this.notifyEndOfCatenaryEarthingToolStripMenuItem.BackgroundImage = null;
            this.notifyEndOfCatenaryEarthingToolStripMenuItem.Name = "notifyEndOfCatenaryEarthingToolStripMenuItem";
            this.notifyEndOfCatenaryEarthingToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // trackProfilesToolStripMenuItem
            // 
            this.trackProfilesToolStripMenuItem.AccessibleDescription = null;
            this.trackProfilesToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.trackProfilesToolStripMenuItem, "trackProfilesToolStripMenuItem");
            this.trackProfilesToolStripMenuItem.BackgroundImage = null;
            this.trackProfilesToolStripMenuItem.Name = "trackProfilesToolStripMenuItem";
            this.trackProfilesToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.trackProfilesToolStripMenuItem.Click += new System.EventHandler(this.trackProfilesToolStripMenuItem_Click);
            // 
            // toolStripMenuItem6
            // 
            this.toolStripMenuItem6.AccessibleDescription = null;
            this.toolStripMenuItem6.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem6, "toolStripMenuItem6");
            this.toolStripMenuItem6.BackgroundImage = null;
            this.toolStripMenuItem6.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.severeToolStripMenuItem,
            this.warningToolStripMenuItem,
            this.acceptableToolStripMenuItem});
            this.toolStripMenuItem6.Name = "toolStripMenuItem6";
            this.toolStripMenuItem6.ShortcutKeyDisplayString = null;
            // 
            // severeToolStripMenuItem
            // 
            this.severeToolStripMenuItem.AccessibleDescription = null;
            this.severeToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.severeToolStripMenuItem, "severeToolStripMenuItem");
            this.severeToolStripMenuItem.BackgroundImage = null;
            this.severeToolStripMenuItem.Name = "severeToolStripMenuItem";
            this.severeToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // warningToolStripMenuItem
            // 
            this.warningToolStripMenuItem.AccessibleDescription = null;
            this.warningToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.warningToolStripMenuItem, "warningToolStripMenuItem");
            this.warningToolStripMenuItem.BackgroundImage = null;
            this.warningToolStripMenuItem.Name = "warningToolStripMenuItem";
            this.warningToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // acceptableToolStripMenuItem
            // 
            this.acceptableToolStripMenuItem.AccessibleDescription = null;
            this.acceptableToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.acceptableToolStripMenuItem, "acceptableToolStripMenuItem");
            this.acceptableToolStripMenuItem.BackgroundImage = null;
            this.acceptableToolStripMenuItem.Name = "acceptableToolStripMenuItem";
            this.acceptableToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // yardPowerFailureToolStripMenuItem
            // 
            this.yardPowerFailureToolStripMenuItem.AccessibleDescription = null;
            this.yardPowerFailureToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.yardPowerFailureToolStripMenuItem, "yardPowerFailureToolStripMenuItem");
            this.yardPowerFailureToolStripMenuItem.BackgroundImage = null;
            this.yardPowerFailureToolStripMenuItem.Name = "yardPowerFailureToolStripMenuItem";
            this.yardPowerFailureToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.yardPowerFailureToolStripMenuItem.Click += new System.EventHandler(this.yardPowerFailureToolStripMenuItem_Click);
            // 
            // yardPowerResumeToolStripMenuItem
            // 
            this.yardPowerResumeToolStripMenuItem.AccessibleDescription = null;
            this.yardPowerResumeToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.yardPowerResumeToolStripMenuItem, "yardPowerResumeToolStripMenuItem");
            this.yardPowerResumeToolStripMenuItem.BackgroundImage = null;
            this.yardPowerResumeToolStripMenuItem.Name = "yardPowerResumeToolStripMenuItem";
            this.yardPowerResumeToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.yardPowerResumeToolStripMenuItem.Click += new System.EventHandler(this.yardPowerResumeToolStripMenuItem_Click);
            // 
            // commSystemTestsToolStripMenuItem
            // 
            this.commSystemTestsToolStripMenuItem.AccessibleDescription = null;
            this.commSystemTestsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.commSystemTestsToolStripMenuItem, "commSystemTestsToolStripMenuItem");
            this.commSystemTestsToolStripMenuItem.BackgroundImage = null;
            this.commSystemTestsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.runBasicTestToolStripMenuItem,
            this.callRedCapToolStripMenuItem});
            this.commSystemTestsToolStripMenuItem.Name = "commSystemTestsToolStripMenuItem";
            this.commSystemTestsToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // runBasicTestToolStripMenuItem
            // 
            this.runBasicTestToolStripMenuItem.AccessibleDescription = null;
            this.runBasicTestToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.runBasicTestToolStripMenuItem, "runBasicTestToolStripMenuItem");
            this.runBasicTestToolStripMenuItem.BackgroundImage = null;
            this.runBasicTestToolStripMenuItem.Name = "runBasicTestToolStripMenuItem";
            this.runBasicTestToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.runBasicTestToolStripMenuItem.Click += new System.EventHandler(this.runBasicTestToolStripMenuItem_Click);
            // 
            // callRedCapToolStripMenuItem
            // 
            this.callRedCapToolStripMenuItem.AccessibleDescription = null;
            this.callRedCapToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.callRedCapToolStripMenuItem, "callRedCapToolStripMenuItem");
            this.callRedCapToolStripMenuItem.BackgroundImage = null;
            this.callRedCapToolStripMenuItem.Name = "callRedCapToolStripMenuItem";
            this.callRedCapToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.callRedCapToolStripMenuItem.Click += new System.EventHandler(this.callRedCapToolStripMenuItem_Click);
            // 
            // moreStuffToolStripMenuItem
            // 
            this.moreStuffToolStripMenuItem.AccessibleDescription = null;
            this.moreStuffToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.moreStuffToolStripMenuItem, "moreStuffToolStripMenuItem");
            this.moreStuffToolStripMenuItem.BackgroundImage = null;
            this.moreStuffToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.bridgeOverviewToolStripMenuItem,
            this.bridgeScheduleToolStripMenuItem,
            this.darkTerritoryUIToolStripMenuItem,
            this.manualRouteSettingToolStripMenuItem,
            this.timeJumpToolStripMenuItem,
            this.sDLTestToolStripMenuItem,
            this.tilePanelTestToolStripMenuItem,
            this.groupButtonsToolStripMenuItem,
            this.toggleObserverMDIToolStripMenuItem});
            this.moreStuffToolStripMenuItem.Name = "moreStuffToolStripMenuItem";
            this.moreStuffToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // bridgeOverviewToolStripMenuItem
            // 
            this.bridgeOverviewToolStripMenuItem.AccessibleDescription = null;
            this.bridgeOverviewToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.bridgeOverviewToolStripMenuItem, "bridgeOverviewToolStripMenuItem");
            this.bridgeOverviewToolStripMenuItem.BackgroundImage = null;
            this.bridgeOverviewToolStripMenuItem.Name = "bridgeOverviewToolStripMenuItem";
            this.bridgeOverviewToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.bridgeOverviewToolStripMenuItem.Click += new System.EventHandler(this.bridgeOverviewToolStripMenuItem_Click);
            // 
            // bridgeScheduleToolStripMenuItem
            // 
            this.bridgeScheduleToolStripMenuItem.AccessibleDescription = null;
            this.bridgeScheduleToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.bridgeScheduleToolStripMenuItem, "bridgeScheduleToolStripMenuItem");
            this.bridgeScheduleToolStripMenuItem.BackgroundImage = null;
            this.bridgeScheduleToolStripMenuItem.Name = "bridgeScheduleToolStripMenuItem";
            this.bridgeScheduleToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.bridgeScheduleToolStripMenuItem.Click += new System.EventHandler(this.bridgeScheduleToolStripMenuItem_Click);
            // 
            // darkTerritoryUIToolStripMenuItem
            // 
            this.darkTerritoryUIToolStripMenuItem.AccessibleDescription = null;
            this.darkTerritoryUIToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.darkTerritoryUIToolStripMenuItem, "darkTerritoryUIToolStripMenuItem");
            this.darkTerritoryUIToolStripMenuItem.BackgroundImage = null;
            this.darkTerritoryUIToolStripMenuItem.Name = "darkTerritoryUIToolStripMenuItem";
            this.darkTerritoryUIToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.darkTerritoryUIToolStripMenuItem.Click += new System.EventHandler(this.darkTerritoryUIToolStripMenuItem_Click);
            // 
            // manualRouteSettingToolStripMenuItem
            // 
            this.manualRouteSettingToolStripMenuItem.AccessibleDescription = null;
            this.manualRouteSettingToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.manualRouteSettingToolStripMenuItem, "manualRouteSettingToolStripMenuItem");
            this.manualRouteSettingToolStripMenuItem.BackgroundImage = null;
            this.manualRouteSettingToolStripMenuItem.Name = "manualRouteSettingToolStripMenuItem";
            this.manualRouteSettingToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.manualRouteSettingToolStripMenuItem.Click += new System.EventHandler(this.manualRouteSettingToolStripMenuItem_Click);
            // 
            // timeJumpToolStripMenuItem
            // 
            this.timeJumpToolStripMenuItem.AccessibleDescription = null;
            this.timeJumpToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.timeJumpToolStripMenuItem, "timeJumpToolStripMenuItem");
            this.timeJumpToolStripMenuItem.BackgroundImage = null;
            this.timeJumpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.minuteToolStripMenuItem,
            this.minutesToolStripMenuItem,
            this.hourToolStripMenuItem,
            this.hoursToolStripMenuItem,
            this.hoursToolStripMenuItem1,
            this.hoursToolStripMenuItem3});
            this.timeJumpToolStripMenuItem.Name = "timeJumpToolStripMenuItem";
            this.timeJumpToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // minuteToolStripMenuItem
            // 
            this.minuteToolStripMenuItem.AccessibleDescription = null;
            this.minuteToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.minuteToolStripMenuItem, "minuteToolStripMenuItem");
            this.minuteToolStripMenuItem.BackgroundImage = null;
            this.minuteToolStripMenuItem.Name = "minuteToolStripMenuItem";
            this.minuteToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.minuteToolStripMenuItem.Click += new System.EventHandler(this.minuteToolStripMenuItem_Click);
            // 
            // minutesToolStripMenuItem
            // 
            this.minutesToolStripMenuItem.AccessibleDescription = null;
            this.minutesToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.minutesToolStripMenuItem, "minutesToolStripMenuItem");
            this.minutesToolStripMenuItem.BackgroundImage = null;
            this.minutesToolStripMenuItem.Name = "minutesToolStripMenuItem";
            this.minutesToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.minutesToolStripMenuItem.Click += new System.EventHandler(this.minutesToolStripMenuItem_Click);
            // 
            // hourToolStripMenuItem
            // 
            this.hourToolStripMenuItem.AccessibleDescription = null;
            this.hourToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.hourToolStripMenuItem, "hourToolStripMenuItem");
            this.hourToolStripMenuItem.BackgroundImage = null;
            this.hourToolStripMenuItem.Name = "hourToolStripMenuItem";
            this.hourToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.hourToolStripMenuItem.Click += new System.EventHandler(this.hourToolStripMenuItem_Click);
            // 
            // hoursToolStripMenuItem
            // 
            this.hoursToolStripMenuItem.AccessibleDescription = null;
            this.hoursToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.hoursToolStripMenuItem, "hoursToolStripMenuItem");
            this.hoursToolStripMenuItem.BackgroundImage = null;
            this.hoursToolStripMenuItem.Name = "hoursToolStripMenuItem";
            this.hoursToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.hoursToolStripMenuItem.Click += new System.EventHandler(this.hoursToolStripMenuItem_Click);
            // 
            // hoursToolStripMenuItem1
            // 
            this.hoursToolStripMenuItem1.AccessibleDescription = null;
            this.hoursToolStripMenuItem1.AccessibleName = null;
            resources.ApplyResources(this.hoursToolStripMenuItem1, "hoursToolStripMenuItem1");
            this.hoursToolStripMenuItem1.BackgroundImage = null;
            this.hoursToolStripMenuItem1.Name = "hoursToolStripMenuItem1";
            this.hoursToolStripMenuItem1.ShortcutKeyDisplayString = null;
            this.hoursToolStripMenuItem1.Click += new System.EventHandler(this.hoursToolStripMenuItem1_Click);
            // 
            // hoursToolStripMenuItem3
            // 
            this.hoursToolStripMenuItem3.AccessibleDescription = null;
            this.hoursToolStripMenuItem3.AccessibleName = null;
            resources.ApplyResources(this.hoursToolStripMenuItem3, "hoursToolStripMenuItem3");
            this.hoursToolStripMenuItem3.BackgroundImage = null;
            this.hoursToolStripMenuItem3.Name = "hoursToolStripMenuItem3";
            this.hoursToolStripMenuItem3.ShortcutKeyDisplayString = null;
            this.hoursToolStripMenuItem3.Click += new System.EventHandler(this.hoursToolStripMenuItem3_Click);
            // 
            // sDLTestToolStripMenuItem
            // 
            this.sDLTestToolStripMenuItem.AccessibleDescription = null;
            this.sDLTestToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.sDLTestToolStripMenuItem, "sDLTestToolStripMenuItem");
            this.sDLTestToolStripMenuItem.BackgroundImage = null;
            this.sDLTestToolStripMenuItem.Name = "sDLTestToolStripMenuItem";
            this.sDLTestToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.sDLTestToolStripMenuItem.Click += new System.EventHandler(this.sDLTestToolStripMenuItem_Click);
            // 
            // tilePanelTestToolStripMenuItem
            // 
            this.tilePanelTestToolStripMenuItem.AccessibleDescription = null;
            this.tilePanelTestToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.tilePanelTestToolStripMenuItem, "tilePanelTestToolStripMenuItem");
            this.tilePanelTestToolStripMenuItem.BackgroundImage = null;
            this.tilePanelTestToolStripMenuItem.Name = "tilePanelTestToolStripMenuItem";
            this.tilePanelTestToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.tilePanelTestToolStripMenuItem.Click += new System.EventHandler(this.tilePanelTestToolStripMenuItem_Click);
            // 
            // groupButtonsToolStripMenuItem
            // 
            this.groupButtonsToolStripMenuItem.AccessibleDescription = null;
            this.groupButtonsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.groupButtonsToolStripMenuItem, "groupButtonsToolStripMenuItem");
            this.groupButtonsToolStripMenuItem.BackgroundImage = null;
            this.groupButtonsToolStripMenuItem.Name = "groupButtonsToolStripMenuItem";
            this.groupButtonsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.groupButtonsToolStripMenuItem.Click += new System.EventHandler(this.groupButtonsToolStripMenuItem_Click);
            // 
            // toggleObserverMDIToolStripMenuItem
            // 
            this.toggleObserverMDIToolStripMenuItem.AccessibleDescription = null;
            this.toggleObserverMDIToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.toggleObserverMDIToolStripMenuItem, "toggleObserverMDIToolStripMenuItem");
            this.toggleObserverMDIToolStripMenuItem.BackgroundImage = null;
            this.toggleObserverMDIToolStripMenuItem.Name = "toggleObserverMDIToolStripMenuItem";
            this.toggleObserverMDIToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.toggleObserverMDIToolStripMenuItem.Click += new System.EventHandler(this.toggleObserverMDIToolStripMenuItem_Click);
            // 
            // toolStripMenuItem9
            // 
            this.toolStripMenuItem9.AccessibleDescription = null;
            this.toolStripMenuItem9.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem9, "toolStripMenuItem9");
            this.toolStripMenuItem9.Name = "toolStripMenuItem9";
            // 
            // diagnosticsToolStripMenuItem
            // 
            this.diagnosticsToolStripMenuItem.AccessibleDescription = null;
            this.diagnosticsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.diagnosticsToolStripMenuItem, "diagnosticsToolStripMenuItem");
            this.diagnosticsToolStripMenuItem.BackgroundImage = null;
            this.diagnosticsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.languageTranslationsToolStripMenuItem,
            this.conversationTranslationsToolStripMenuItem});
            this.diagnosticsToolStripMenuItem.Name = "diagnosticsToolStripMenuItem";
            this.diagnosticsToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // languageTranslationsToolStripMenuItem
            // 
            this.languageTranslationsToolStripMenuItem.AccessibleDescription = null;
            this.languageTranslationsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.languageTranslationsToolStripMenuItem, "languageTranslationsToolStripMenuItem");
            this.languageTranslationsToolStripMenuItem.BackgroundImage = null;
            this.languageTranslationsToolStripMenuItem.Name = "languageTranslationsToolStripMenuItem";
            this.languageTranslationsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.languageTranslationsToolStripMenuItem.Click += new System.EventHandler(this.languageTranslationsToolStripMenuItem_Click);
            // 
            // conversationTranslationsToolStripMenuItem
            // 
            this.conversationTranslationsToolStripMenuItem.AccessibleDescription = null;
            this.conversationTranslationsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.conversationTranslationsToolStripMenuItem, "conversationTranslationsToolStripMenuItem");
            this.conversationTranslationsToolStripMenuItem.BackgroundImage = null;
            this.conversationTranslationsToolStripMenuItem.Name = "conversationTranslationsToolStripMenuItem";
            this.conversationTranslationsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.conversationTranslationsToolStripMenuItem.Click += new System.EventHandler(this.conversationTranslationsToolStripMenuItem_Click);
            // 
            // prespawnLogToolStripMenuItem
            // 
            this.prespawnLogToolStripMenuItem.AccessibleDescription = null;
            this.prespawnLogToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.prespawnLogToolStripMenuItem, "prespawnLogToolStripMenuItem");
            this.prespawnLogToolStripMenuItem.BackgroundImage = null;
            this.prespawnLogToolStripMenuItem.Name = "prespawnLogToolStripMenuItem";
            this.prespawnLogToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.prespawnLogToolStripMenuItem.Click += new System.EventHandler(this.prespawnLogToolStripMenuItem_Click);
            // 
            // toolStripMenuItem10
            // 
            this.toolStripMenuItem10.AccessibleDescription = null;
            this.toolStripMenuItem10.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem10, "toolStripMenuItem10");
            this.toolStripMenuItem10.Name = "toolStripMenuItem10";
            // 
            // steamWhistleTestToolStripMenuItem
            // 
            this.steamWhistleTestToolStripMenuItem.AccessibleDescription = null;
            this.steamWhistleTestToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.steamWhistleTestToolStripMenuItem, "steamWhistleTestToolStripMenuItem");
            this.steamWhistleTestToolStripMenuItem.BackgroundImage = null;
            this.steamWhistleTestToolStripMenuItem.Name = "steamWhistleTestToolStripMenuItem";
            this.steamWhistleTestToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.steamWhistleTestToolStripMenuItem.Click += new System.EventHandler(this.steamWhistleTestToolStripMenuItem_Click);
            // 
            // timetableDiagnosticsToolStripMenuItem
            // 
            this.timetableDiagnosticsToolStripMenuItem.AccessibleDescription = null;
            this.timetableDiagnosticsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.timetableDiagnosticsToolStripMenuItem, "timetableDiagnosticsToolStripMenuItem");
            this.timetableDiagnosticsToolStripMenuItem.BackgroundImage = null;
            this.timetableDiagnosticsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.analyzeConflictsToolStripMenuItem});
            this.timetableDiagnosticsToolStripMenuItem.Name = "timetableDiagnosticsToolStripMenuItem";
            this.timetableDiagnosticsToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // analyzeConflictsToolStripMenuItem
            // 
            this.analyzeConflictsToolStripMenuItem.AccessibleDescription = null;
            this.analyzeConflictsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.analyzeConflictsToolStripMenuItem, "analyzeConflictsToolStripMenuItem");
            this.analyzeConflictsToolStripMenuItem.BackgroundImage = null;
            this.analyzeConflictsToolStripMenuItem.Name = "analyzeConflictsToolStripMenuItem";
            this.analyzeConflictsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.analyzeConflictsToolStripMenuItem.Click += new System.EventHandler(this.analyzeConflictsToolStripMenuItem_Click);
            // 
            // toolStripMenuItem12
            // 
            this.toolStripMenuItem12.AccessibleDescription = null;
            this.toolStripMenuItem12.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem12, "toolStripMenuItem12");
            this.toolStripMenuItem12.Name = "toolStripMenuItem12";
            // 
            // prototypeVectorLayoutToolStripMenuItem
            // 
            this.prototypeVectorLayoutToolStripMenuItem.AccessibleDescription = null;
            this.prototypeVectorLayoutToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.prototypeVectorLayoutToolStripMenuItem, "prototypeVectorLayoutToolStripMenuItem");
            this.prototypeVectorLayoutToolStripMenuItem.BackgroundImage = null;
            this.prototypeVectorLayoutToolStripMenuItem.Name = "prototypeVectorLayoutToolStripMenuItem";
            this.prototypeVectorLayoutToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.prototypeVectorLayoutToolStripMenuItem.Click += new System.EventHandler(this.prototypeVectorLayoutToolStripMenuItem_Click);
            // 
            // prototypeSpeecGaugeToolStripMenuItem
            // 
            this.prototypeSpeecGaugeToolStripMenuItem.AccessibleDescription = null;
            this.prototypeSpeecGaugeToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.prototypeSpeecGaugeToolStripMenuItem, "prototypeSpeecGaugeToolStripMenuItem");
            this.prototypeSpeecGaugeToolStripMenuItem.BackgroundImage = null;
            this.prototypeSpeecGaugeToolStripMenuItem.Name = "prototypeSpeecGaugeToolStripMenuItem";
            this.prototypeSpeecGaugeToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.prototypeSpeecGaugeToolStripMenuItem.Click += new System.EventHandler(this.prototypeSpeecGaugeToolStripMenuItem_Click);
            // 
            // bridgeTestingToolStripMenuItem
            // 
            this.bridgeTestingToolStripMenuItem.AccessibleDescription = null;
            this.bridgeTestingToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.bridgeTestingToolStripMenuItem, "bridgeTestingToolStripMenuItem");
            this.bridgeTestingToolStripMenuItem.BackgroundImage = null;
            this.bridgeTestingToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.closeToolStripMenuItem1,
            this.breakToolStripMenuItem,
            this.repairToolStripMenuItem});
            this.bridgeTestingToolStripMenuItem.Name = "bridgeTestingToolStripMenuItem";
            this.bridgeTestingToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.AccessibleDescription = null;
            this.openToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.openToolStripMenuItem, "openToolStripMenuItem");
            this.openToolStripMenuItem.BackgroundImage = null;
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // closeToolStripMenuItem1
            // 
            this.closeToolStripMenuItem1.AccessibleDescription = null;
            this.closeToolStripMenuItem1.AccessibleName = null;
            resources.ApplyResources(this.closeToolStripMenuItem1, "closeToolStripMenuItem1");
            this.closeToolStripMenuItem1.BackgroundImage = null;
            this.closeToolStripMenuItem1.Name = "closeToolStripMenuItem1";
            this.closeToolStripMenuItem1.ShortcutKeyDisplayString = null;
            this.closeToolStripMenuItem1.Click += new System.EventHandler(this.closeToolStripMenuItem1_Click);
            // 
            // breakToolStripMenuItem
            // 
            this.breakToolStripMenuItem.AccessibleDescription = null;
            this.breakToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.breakToolStripMenuItem, "breakToolStripMenuItem");
            this.breakToolStripMenuItem.BackgroundImage = null;
            this.breakToolStripMenuItem.Name = "breakToolStripMenuItem";
            this.breakToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.breakToolStripMenuItem.Click += new System.EventHandler(this.breakToolStripMenuItem_Click);
            // 
            // repairToolStripMenuItem
            // 
            this.repairToolStripMenuItem.AccessibleDescription = null;
            this.repairToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.repairToolStripMenuItem, "repairToolStripMenuItem");
            this.repairToolStripMenuItem.BackgroundImage = null;
            this.repairToolStripMenuItem.Name = "repairToolStripMenuItem";
            this.repairToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.repairToolStripMenuItem.Click += new System.EventHandler(this.repairToolStripMenuItem_Click);
            // 
            // rRCrossingTestingToolStripMenuItem
            // 
            this.rRCrossingTestingToolStripMenuItem.AccessibleDescription = null;
            this.rRCrossingTestingToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.rRCrossingTestingToolStripMenuItem, "rRCrossingTestingToolStripMenuItem");
            this.rRCrossingTestingToolStripMenuItem.BackgroundImage = null;
            this.rRCrossingTestingToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem1,
            this.closeToolStripMenuItem2});
            this.rRCrossingTestingToolStripMenuItem.Name = "rRCrossingTestingToolStripMenuItem";
            this.rRCrossingTestingToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // openToolStripMenuItem1
            // 
            this.openToolStripMenuItem1.AccessibleDescription = null;
            this.openToolStripMenuItem1.AccessibleName = null;
            resources.ApplyResources(this.openToolStripMenuItem1, "openToolStripMenuItem1");
            this.openToolStripMenuItem1.BackgroundImage = null;
            this.openToolStripMenuItem1.Name = "openToolStripMenuItem1";
            this.openToolStripMenuItem1.ShortcutKeyDisplayString = null;
            this.openToolStripMenuItem1.Click += new System.EventHandler(this.openToolStripMenuItem1_Click);
            // 
            // closeToolStripMenuItem2
            // 
            this.closeToolStripMenuItem2.AccessibleDescription = null;
            this.closeToolStripMenuItem2.AccessibleName = null;
            resources.ApplyResources(this.closeToolStripMenuItem2, "closeToolStripMenuItem2");
            this.closeToolStripMenuItem2.BackgroundImage = null;
            this.closeToolStripMenuItem2.Name = "closeToolStripMenuItem2";
            this.closeToolStripMenuItem2.ShortcutKeyDisplayString = null;
            this.closeToolStripMenuItem2.Click += new System.EventHandler(this.closeToolStripMenuItem2_Click);
            // 
            // freeShuntingTestingToolStripMenuItem
            // 
            this.freeShuntingTestingToolStripMenuItem.AccessibleDescription = null;
            this.freeShuntingTestingToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.freeShuntingTestingToolStripMenuItem, "freeShuntingTestingToolStripMenuItem");
            this.freeShuntingTestingToolStripMenuItem.BackgroundImage = null;
            this.freeShuntingTestingToolStripMenuItem.Name = "freeShuntingTestingToolStripMenuItem";
            this.freeShuntingTestingToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.freeShuntingTestingToolStripMenuItem.Click += new System.EventHandler(this.freeShuntingTestingToolStripMenuItem_Click);
            // 
            // rRCrossingViewerToolStripMenuItem
            // 
            this.rRCrossingViewerToolStripMenuItem.AccessibleDescription = null;
            this.rRCrossingViewerToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.rRCrossingViewerToolStripMenuItem, "rRCrossingViewerToolStripMenuItem");
            this.rRCrossingViewerToolStripMenuItem.BackgroundImage = null;
            this.rRCrossingViewerToolStripMenuItem.Name = "rRCrossingViewerToolStripMenuItem";
            this.rRCrossingViewerToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.rRCrossingViewerToolStripMenuItem.Click += new System.EventHandler(this.rRCrossingViewerToolStripMenuItem_Click);
            // 
            // platformAnnouncementsToolStripMenuItem
            // 
            this.platformAnnouncementsToolStripMenuItem.AccessibleDescription = null;
            this.platformAnnouncementsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.platformAnnouncementsToolStripMenuItem, "platformAnnouncementsToolStripMenuItem");
            this.platformAnnouncementsToolStripMenuItem.BackgroundImage = null;
            this.platformAnnouncementsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem15});
            this.platformAnnouncementsToolStripMenuItem.Name = "platformAnnouncementsToolStripMenuItem";
            this.platformAnnouncementsToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // toolStripMenuItem15
            // 
            this.toolStripMenuItem15.AccessibleDescription = null;
            this.toolStripMenuItem15.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem15, "toolStripMenuItem15");
            this.toolStripMenuItem15.BackgroundImage = null;
            this.toolStripMenuItem15.Name = "toolStripMenuItem15";
            this.toolStripMenuItem15.ShortcutKeyDisplayString = null;
            this.toolStripMenuItem15.Click += new System.EventHandler(this.toolStripMenuItem15_Click);
            // 
            // platformScrollTestToolStripMenuItem
            // 
            this.platformScrollTestToolStripMenuItem.AccessibleDescription = null;
            this.platformScrollTestToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.platformScrollTestToolStripMenuItem, "platformScrollTestToolStripMenuItem");
            this.platformScrollTestToolStripMenuItem.BackgroundImage = null;
            this.platformScrollTestToolStripMenuItem.Name = "platformScrollTestToolStripMenuItem";
            this.platformScrollTestToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.platformScrollTestToolStripMenuItem.Click += new System.EventHandler(this.platformScrollTestToolStripMenuItem_Click);
            // 
            // greasingClipboardHelperToolStripMenuItem
            // 
            this.greasingClipboardHelperToolStripMenuItem.AccessibleDescription = null;
            this.greasingClipboardHelperToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.greasingClipboardHelperToolStripMenuItem, "greasingClipboardHelperToolStripMenuItem");
            this.greasingClipboardHelperToolStripMenuItem.BackgroundImage = null;
            this.greasingClipboardHelperToolStripMenuItem.Name = "greasingClipboardHelperToolStripMenuItem";
            this.greasingClipboardHelperToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.greasingClipboardHelperToolStripMenuItem.Click += new System.EventHandler(this.greasingClipboardHelperToolStripMenuItem_Click);
            // 
            // writtenOrderTestToolStripMenuItem
            // 
            this.writtenOrderTestToolStripMenuItem.AccessibleDescription = null;
            this.writtenOrderTestToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.writtenOrderTestToolStripMenuItem, "writtenOrderTestToolStripMenuItem");
            this.writtenOrderTestToolStripMenuItem.BackgroundImage = null;
            this.writtenOrderTestToolStripMenuItem.Name = "writtenOrderTestToolStripMenuItem";
            this.writtenOrderTestToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.writtenOrderTestToolStripMenuItem.Click += new System.EventHandler(this.writtenOrderTestToolStripMenuItem_Click);
            // 
            // rRCrossingIncidentTestsToolStripMenuItem
            // 
            this.rRCrossingIncidentTestsToolStripMenuItem.AccessibleDescription = null;
            this.rRCrossingIncidentTestsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.rRCrossingIncidentTestsToolStripMenuItem, "rRCrossingIncidentTestsToolStripMenuItem");
            this.rRCrossingIncidentTestsToolStripMenuItem.BackgroundImage = null;
            this.rRCrossingIncidentTestsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.supervisorOnSiteToolStripMenuItem,
            this.supervisorCompleteToolStripMenuItem});
            this.rRCrossingIncidentTestsToolStripMenuItem.Name = "rRCrossingIncidentTestsToolStripMenuItem";
            this.rRCrossingIncidentTestsToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // supervisorOnSiteToolStripMenuItem
            // 
            this.supervisorOnSiteToolStripMenuItem.AccessibleDescription = null;
            this.supervisorOnSiteToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.supervisorOnSiteToolStripMenuItem, "supervisorOnSiteToolStripMenuItem");
            this.supervisorOnSiteToolStripMenuItem.BackgroundImage = null;
            this.supervisorOnSiteToolStripMenuItem.Name = "supervisorOnSiteToolStripMenuItem";
            this.supervisorOnSiteToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.supervisorOnSiteToolStripMenuItem.Click += new System.EventHandler(this.supervisorOnSiteToolStripMenuItem_Click);
            // 
            // supervisorCompleteToolStripMenuItem
            // 
            this.supervisorCompleteToolStripMenuItem.AccessibleDescription = null;
            this.supervisorCompleteToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.supervisorCompleteToolStripMenuItem, "supervisorCompleteToolStripMenuItem");
            this.supervisorCompleteToolStripMenuItem.BackgroundImage = null;
            this.supervisorCompleteToolStripMenuItem.Name = "supervisorCompleteToolStripMenuItem";
            this.supervisorCompleteToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.supervisorCompleteToolStripMenuItem.Click += new System.EventHandler(this.supervisorCompleteToolStripMenuItem_Click);
            // 
            // codeAnalysisToolStripMenuItem
            // 
            this.codeAnalysisToolStripMenuItem.AccessibleDescription = null;
            this.codeAnalysisToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.codeAnalysisToolStripMenuItem, "codeAnalysisToolStripMenuItem");
            this.codeAnalysisToolStripMenuItem.BackgroundImage = null;
            this.codeAnalysisToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.printOutAllTypesToolStripMenuItem});
            this.codeAnalysisToolStripMenuItem.Name = "codeAnalysisToolStripMenuItem";
            this.codeAnalysisToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // printOutAllTypesToolStripMenuItem
            // 
            this.printOutAllTypesToolStripMenuItem.AccessibleDescription = null;
            this.printOutAllTypesToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.printOutAllTypesToolStripMenuItem, "printOutAllTypesToolStripMenuItem");
            this.printOutAllTypesToolStripMenuItem.BackgroundImage = null;
            this.printOutAllTypesToolStripMenuItem.Name = "printOutAllTypesToolStripMenuItem";
            this.printOutAllTypesToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.printOutAllTypesToolStripMenuItem.Click += new System.EventHandler(this.printOutAllTypesToolStripMenuItem_Click);
            // 
            // trainPrintoutToolStripMenuItem
            // 
            this.trainPrintoutToolStripMenuItem.AccessibleDescription = null;
            this.trainPrintoutToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.trainPrintoutToolStripMenuItem, "trainPrintoutToolStripMenuItem");
            this.trainPrintoutToolStripMenuItem.BackgroundImage = null;
            this.trainPrintoutToolStripMenuItem.Name = "trainPrintoutToolStripMenuItem";
            this.trainPrintoutToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.trainPrintoutToolStripMenuItem.Click += new System.EventHandler(this.trainPrintoutToolStripMenuItem_Click);
            // 
            // switchBMPDumpToolStripMenuItem
            // 
            this.switchBMPDumpToolStripMenuItem.AccessibleDescription = null;
            this.switchBMPDumpToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.switchBMPDumpToolStripMenuItem, "switchBMPDumpToolStripMenuItem");
            this.switchBMPDumpToolStripMenuItem.BackgroundImage = null;
            this.switchBMPDumpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.switchesToolStripMenuItem1,
            this.endbuttonsToolStripMenuItem});
            this.switchBMPDumpToolStripMenuItem.Name = "switchBMPDumpToolStripMenuItem";
            this.switchBMPDumpToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.switchBMPDumpToolStripMenuItem.Click += new System.EventHandler(this.switchBMPDumpToolStripMenuItem_Click);
            // 
            // switchesToolStripMenuItem1
            // 
            this.switchesToolStripMenuItem1.AccessibleDescription = null;
            this.switchesToolStripMenuItem1.AccessibleName = null;
            resources.ApplyResources(this.switchesToolStripMenuItem1, "switchesToolStripMenuItem1");
            this.switchesToolStripMenuItem1.BackgroundImage = null;
            this.switchesToolStripMenuItem1.Name = "switchesToolStripMenuItem1";
            this.switchesToolStripMenuItem1.ShortcutKeyDisplayString = null;
            this.switchesToolStripMenuItem1.Click += new System.EventHandler(this.switchesToolStripMenuItem1_Click);
            // 
            // endbuttonsToolStripMenuItem
            // 
            this.endbuttonsToolStripMenuItem.AccessibleDescription = null;
            this.endbuttonsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.endbuttonsToolStripMenuItem, "endbuttonsToolStripMenuItem");
            this.endbuttonsToolStripMenuItem.BackgroundImage = null;
            this.endbuttonsToolStripMenuItem.Name = "endbuttonsToolStripMenuItem";
            this.endbuttonsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.endbuttonsToolStripMenuItem.Click += new System.EventHandler(this.endbuttonsToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.AccessibleDescription = null;
            this.helpToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.helpToolStripMenuItem, "helpToolStripMenuItem");
            this.helpToolStripMenuItem.BackgroundImage = null;
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.manualToolStripMenuItem,
            this.splitter2,
            this.checkForUpdatesToolStripMenuItem,
            this.enterLicenseKeyToolStripMenuItem,
            this.toolStripMenuItem1,
            this.viewNetworkLogToolStripMenuItem,
            this.viewSimLogToolStripMenuItem,
            this.toolStripMenuItem14,
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.helpToolStripMenuItem.DropDownOpening += new System.EventHandler(this.helpToolStripMenuItem_DropDownOpening);
            // 
            // manualToolStripMenuItem
            // 
            this.manualToolStripMenuItem.AccessibleDescription = null;
            this.manualToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.manualToolStripMenuItem, "manualToolStripMenuItem");
            this.manualToolStripMenuItem.BackgroundImage = null;
            this.manualToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.book;
            this.manualToolStripMenuItem.Name = "manualToolStripMenuItem";
            this.manualToolStripMenuItem.Click += new System.EventHandler(this.manualToolStripMenuItem_Click);
            // 
            // splitter2
            // 
            this.splitter2.AccessibleDescription = null;
            this.splitter2.AccessibleName = null;
            resources.ApplyResources(this.splitter2, "splitter2");
            this.splitter2.Name = "splitter2";
            // 
            // checkForUpdatesToolStripMenuItem
            // 
            this.checkForUpdatesToolStripMenuItem.AccessibleDescription = null;
            this.checkForUpdatesToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.checkForUpdatesToolStripMenuItem, "checkForUpdatesToolStripMenuItem");
            this.checkForUpdatesToolStripMenuItem.BackgroundImage = null;
            this.checkForUpdatesToolStripMenuItem.Name = "checkForUpdatesToolStripMenuItem";
            this.checkForUpdatesToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.checkForUpdatesToolStripMenuItem.Click += new System.EventHandler(this.checkForUpdatesToolStripMenuItem_Click);
            // 
            // enterLicenseKeyToolStripMenuItem
            // 
            this.enterLicenseKeyToolStripMenuItem.AccessibleDescription = null;
            this.enterLicenseKeyToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.enterLicenseKeyToolStripMenuItem, "enterLicenseKeyToolStripMenuItem");
            this.enterLicenseKeyToolStripMenuItem.BackgroundImage = null;
            this.enterLicenseKeyToolStripMenuItem.Name = "enterLicenseKeyToolStripMenuItem";
            this.enterLicenseKeyToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.enterLicenseKeyToolStripMenuItem.Click += new System.EventHandler(this.enterLicenseKeyToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.AccessibleDescription = null;
            this.toolStripMenuItem1.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            // 
            // viewNetworkLogToolStripMenuItem
            // 
            this.viewNetworkLogToolStripMenuItem.AccessibleDescription = null;
            this.viewNetworkLogToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.viewNetworkLogToolStripMenuItem, "viewNetworkLogToolStripMenuItem");
            this.viewNetworkLogToolStripMenuItem.BackgroundImage = null;
            this.viewNetworkLogToolStripMenuItem.Name = "viewNetworkLogToolStripMenuItem";
            this.viewNetworkLogToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.viewNetworkLogToolStripMenuItem.Click += new System.EventHandler(this.viewNetworkLogToolStripMenuItem_Click);
            // 
            // viewSimLogToolStripMenuItem
            // 
            this.viewSimLogToolStripMenuItem.AccessibleDescription = null;
            this.viewSimLogToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.viewSimLogToolStripMenuItem, "viewSimLogToolStripMenuItem");
            this.viewSimLogToolStripMenuItem.BackgroundImage = null;
            this.viewSimLogToolStripMenuItem.Name = "viewSimLogToolStripMenuItem";
            this.viewSimLogToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.viewSimLogToolStripMenuItem.Click += new System.EventHandler(this.viewSimLogToolStripMenuItem_Click);
            // 
            // toolStripMenuItem14
            // 
            this.toolStripMenuItem14.AccessibleDescription = null;
            this.toolStripMenuItem14.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem14, "toolStripMenuItem14");
            this.toolStripMenuItem14.Name = "toolStripMenuItem14";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.AccessibleDescription = null;
            this.aboutToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.aboutToolStripMenuItem, "aboutToolStripMenuItem");
            this.aboutToolStripMenuItem.BackgroundImage = null;
            this.aboutToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.information;
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.AccessibleDescription = null;
            this.statusStrip1.AccessibleName = null;
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.BackgroundImage = null;
            this.statusStrip1.Font = null;
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.volumeLabel,
            this.MPStateLabel,
            this.washroomBar,
            this.lastSavedToolStripLabel,
            this.lastSavedLabel,
            this.speedLabel,
            this.timeLabel,
            this.longDateLabel,
            this.riseSetLabel,
            this.riseLabel,
            this.setLabel,
            this.visibilityLabel,
            this.temperatureLabel,
            this.spacer2,
            this.salaryLabel,
            this.routeFeedbackLabel,
            this.spacer});
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.DoubleClick += new System.EventHandler(this.statusStrip_DoubleClick_1);
            // 
            // volumeLabel
            // 
            this.volumeLabel.AccessibleDescription = null;
            this.volumeLabel.AccessibleName = null;
            resources.ApplyResources(this.volumeLabel, "volumeLabel");
            this.volumeLabel.BackColor = System.Drawing.SystemColors.Control;
            this.volumeLabel.BackgroundImage = null;
            this.volumeLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.volumeLabel.Image = global::Signals_Basic.Properties.Resources.sound;
            this.volumeLabel.Margin = new System.Windows.Forms.Padding(5, 3, 8, 2);
            this.volumeLabel.Name = "volumeLabel";
            this.volumeLabel.Click += new System.EventHandler(this.volumeLabel_Click);
            // 
            // MPStateLabel
            // 
            this.MPStateLabel.AccessibleDescription = null;
            this.MPStateLabel.AccessibleName = null;
            resources.ApplyResources(this.MPStateLabel, "MPStateLabel");
            this.MPStateLabel.BackColor = System.Drawing.SystemColors.Control;
            this.MPStateLabel.BackgroundImage = null;
            this.MPStateLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.MPStateLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.MPStateLabel.Image = global::Signals_Basic.Properties.Resources.mp_icon_connected;
            this.MPStateLabel.Margin = new System.Windows.Forms.Padding(0, 3, 2, 2);
            this.MPStateLabel.Name = "MPStateLabel";
            this.MPStateLabel.Click += new System.EventHandler(this.MPStateLabel_Click);
            // 
            // washroomBar
            // 
            this.washroomBar.AccessibleDescription = null;
            this.washroomBar.AccessibleName = null;
            resources.ApplyResources(this.washroomBar, "washroomBar");
            this.washroomBar.BackColor = System.Drawing.SystemColors.Control;
            this.washroomBar.BackgroundImage = null;
            this.washroomBar.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.washroomBar.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.washroomBar.Margin = new System.Windows.Forms.Padding(0, 3, -4, 2);
            this.washroomBar.Name = "washroomBar";
            this.washroomBar.Click += new System.EventHandler(this.washroomBar_Click);
            // 
            // lastSavedToolStripLabel
            // 
            this.lastSavedToolStripLabel.AccessibleDescription = null;
            this.lastSavedToolStripLabel.AccessibleName = null;
            resources.ApplyResources(this.lastSavedToolStripLabel, "lastSavedToolStripLabel");
            this.lastSavedToolStripLabel.BackColor = System.Drawing.SystemColors.Control;
            this.lastSavedToolStripLabel.BackgroundImage = null;
            this.lastSavedToolStripLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.lastSavedToolStripLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.lastSavedToolStripLabel.Margin = new System.Windows.Forms.Padding(3, 3, 0, 2);
            this.lastSavedToolStripLabel.Name = "lastSavedToolStripLabel";
            this.lastSavedToolStripLabel.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
            // 
            // lastSavedLabel
            // 
            this.lastSavedLabel.AccessibleDescription = null;
            this.lastSavedLabel.AccessibleName = null;
            resources.ApplyResources(this.lastSavedLabel, "lastSavedLabel");
            this.lastSavedLabel.BackColor = System.Drawing.SystemColors.Control;
            this.lastSavedLabel.BackgroundImage = null;
            this.lastSavedLabel.Margin = new System.Windows.Forms.Padding(-6, 3, 3, 2);
            this.lastSavedLabel.Name = "lastSavedLabel";
            // 
            // speedLabel
            // 
            this.speedLabel.AccessibleDescription = null;
            this.speedLabel.AccessibleName = null;
            resources.ApplyResources(this.speedLabel, "speedLabel");
            this.speedLabel.BackColor = System.Drawing.Color.Transparent;
            this.speedLabel.BackgroundImage = null;
            this.speedLabel.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right)));
            this.speedLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.speedLabel.Name = "speedLabel";
            // 
            // timeLabel
            // 
            this.timeLabel.AccessibleDescription = null;
            this.timeLabel.AccessibleName = null;
            resources.ApplyResources(this.timeLabel, "timeLabel");
            this.timeLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(30)))), ((int)(((byte)(30)))), ((int)(((byte)(30)))));
            this.timeLabel.BackgroundImage = null;
            this.timeLabel.ForeColor = System.Drawing.Color.Coral;
            this.timeLabel.Name = "timeLabel";
            this.timeLabel.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            // 
            // longDateLabel
            // 
            this.longDateLabel.AccessibleDescription = null;
            this.longDateLabel.AccessibleName = null;
            resources.ApplyResources(this.longDateLabel, "longDateLabel");
            this.longDateLabel.BackColor = System.Drawing.Color.Transparent;
            this.longDateLabel.BackgroundImage = null;
            this.longDateLabel.Margin = new System.Windows.Forms.Padding(8, 3, 0, 2);
            this.longDateLabel.Name = "longDateLabel";
            // 
            // riseSetLabel
            // 
            this.riseSetLabel.AccessibleDescription = null;
            this.riseSetLabel.AccessibleName = null;
            resources.ApplyResources(this.riseSetLabel, "riseSetLabel");
            this.riseSetLabel.BackColor = System.Drawing.Color.Transparent;
            this.riseSetLabel.BackgroundImage = null;
            this.riseSetLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.riseSetLabel.Image = global::Signals_Basic.Properties.Resources.weather_sun;
            this.riseSetLabel.Margin = new System.Windows.Forms.Padding(12, 3, 0, 2);
            this.riseSetLabel.Name = "riseSetLabel";
            this.riseSetLabel.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            // 
            // riseLabel
            // 
            this.riseLabel.AccessibleDescription = null;
            this.riseLabel.AccessibleName = null;
            resources.ApplyResources(this.riseLabel, "riseLabel");
            this.riseLabel.BackColor = System.Drawing.Color.Transparent;
            this.riseLabel.BackgroundImage = null;
            this.riseLabel.Image = global::Signals_Basic.Properties.Resources.small_arrow_up;
            this.riseLabel.Margin = new System.Windows.Forms.Padding(2, 3, 0, 2);
            this.riseLabel.Name = "riseLabel";
            // 
            // setLabel
            // 
            this.setLabel.AccessibleDescription = null;
            this.setLabel.AccessibleName = null;
            resources.ApplyResources(this.setLabel, "setLabel");
            this.setLabel.BackColor = System.Drawing.Color.Transparent;
            this.setLabel.BackgroundImage = null;
            this.setLabel.Image = global::Signals_Basic.Properties.Resources.small_arrow_down;
            this.setLabel.Name = "setLabel";
            this.setLabel.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
            // 
            // visibilityLabel
            // 
            this.visibilityLabel.AccessibleDescription = null;
            this.visibilityLabel.AccessibleName = null;
            resources.ApplyResources(this.visibilityLabel, "visibilityLabel");
            this.visibilityLabel.BackColor = System.Drawing.Color.Transparent;
            this.visibilityLabel.BackgroundImage = null;
            this.visibilityLabel.Image = global::Signals_Basic.Properties.Resources.eye;
            this.visibilityLabel.Margin = new System.Windows.Forms.Padding(5, 3, 5, 2);
            this.visibilityLabel.Name = "visibilityLabel";
            // 
            // temperatureLabel
            // 
            this.temperatureLabel.AccessibleDescription = null;
            this.temperatureLabel.AccessibleName = null;
            resources.ApplyResources(this.temperatureLabel, "temperatureLabel");
            this.temperatureLabel.BackColor = System.Drawing.Color.Transparent;
            this.temperatureLabel.BackgroundImage = null;
            this.temperatureLabel.Name = "temperatureLabel";
            // 
            // spacer2
            // 
            this.spacer2.AccessibleDescription = null;
            this.spacer2.AccessibleName = null;
            resources.ApplyResources(this.spacer2, "spacer2");
            this.spacer2.BackColor = System.Drawing.Color.Transparent;
            this.spacer2.BackgroundImage = null;
            this.spacer2.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.spacer2.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.spacer2.Name = "spacer2";
            // 
            // salaryLabel
            // 
            this.salaryLabel.AccessibleDescription = null;
            this.salaryLabel.AccessibleName = null;
            resources.ApplyResources(this.salaryLabel, "salaryLabel");
            this.salaryLabel.BackColor = System.Drawing.Color.Transparent;
            this.salaryLabel.BackgroundImage = null;
            this.salaryLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.salaryLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.salaryLabel.Image = global::Signals_Basic.Properties.Resources.money;
            this.salaryLabel.Margin = new System.Windows.Forms.Padding(10, 3, 5, 2);
            this.salaryLabel.Name = "salaryLabel";
            this.salaryLabel.Click += new System.EventHandler(this.salaryLabel_Click);
            // 
            // routeFeedbackLabel
            // 
            this.routeFeedbackLabel.AccessibleDescription = null;
            this.routeFeedbackLabel.AccessibleName = null;
            resources.ApplyResources(this.routeFeedbackLabel, "routeFeedbackLabel");
            this.routeFeedbackLabel.BackColor = System.Drawing.SystemColors.Control;
            this.routeFeedbackLabel.BackgroundImage = null;
            this.routeFeedbackLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.routeFeedbackLabel.Margin = new System.Windows.Forms.Padding(0, 3, 3, 2);
            this.routeFeedbackLabel.Name = "routeFeedbackLabel";
            // 
            // spacer
            // 
            this.spacer.AccessibleDescription = null;
            this.spacer.AccessibleName = null;
            resources.ApplyResources(this.spacer, "spacer");
            this.spacer.BackColor = System.Drawing.Color.Transparent;
            this.spacer.BackgroundImage = null;
            this.spacer.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.spacer.Margin = new System.Windows.Forms.Padding(0);
            this.spacer.Name = "spacer";
            this.spacer.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.spacer.Spring = true;
            // 
            // blinkTimer
            // 
            this.blinkTimer.Enabled = true;
            this.blinkTimer.Interval = 200;
            this.blinkTimer.Tick += new System.EventHandler(this.blinkTimer_Tick);
            // 
            // saveBlinkTimer
            // 
            this.saveBlinkTimer.Enabled = true;
            this.saveBlinkTimer.Interval = 80;
            this.saveBlinkTimer.Tick += new System.EventHandler(this.saveBlinkTimer_Tick);
            // 
            // peepeeTimer
            // 
            this.peepeeTimer.Enabled = true;
            this.peepeeTimer.Interval = 15000;
            this.peepeeTimer.Tick += new System.EventHandler(this.peepeeTimer_Tick);
            // 
            // Main
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.BackgroundImage = null;
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.DoubleBuffered = true;
            this.Font = null;
            this.Icon = null;
            this.IsMdiContainer = true;
            this.KeyPreview = true;
            this.Name = "Main";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.Main_Load);
            this.Shown += new System.EventHandler(this.Main_Shown);
            this.Activated += new System.EventHandler(this.Main_Activated);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Main_FormClosed);
            this.MdiChildActivate += new System.EventHandler(this.Main_MdiChildActivate);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Main_KeyUp);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Main_FormClosing);
            this.Resize += new System.EventHandler(this.Main_Resize);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Main_KeyDown);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
