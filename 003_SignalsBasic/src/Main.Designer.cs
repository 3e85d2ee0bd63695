using System.Windows.Forms;

namespace Signals_Basic {
    partial class Main {

        private void InitializeComponent() {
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
            this.manageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.telerailToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.communicationsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.conversationsToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem16 = new System.Windows.Forms.ToolStripSeparator();
            this.movementOrdersToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.catenaryControlsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.platformAnnouncementsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.rRCrossingsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem17 = new System.Windows.Forms.ToolStripSeparator();
            this.commToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.upcomingTrainsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.trainDescriptorOverviewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timetablePluginToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timetableViewerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.plannedEngineeringWorksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.catenaryOverviewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.crossingOverviewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem11 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.notebookToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.magnifierToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem13 = new System.Windows.Forms.ToolStripSeparator();
            this.cTAUnitsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.speedometersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.chooseTrainToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem20 = new System.Windows.Forms.ToolStripSeparator();
            this.resetWindowsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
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
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this.viewDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.simulationToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.routesToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.switchesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.startButtonsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.switchkeysToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tracksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.blocksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.announcementButtonsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.catenaryGroupsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.catenarySUPERGroupsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stacksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.commSystemToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rRCrossingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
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
            this.trainPrintoutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            this.designMenu.Name = "designMenu";
            resources.ApplyResources(this.designMenu, "designMenu");
            this.routesMenu.Name = "routesMenu";
            resources.ApplyResources(this.routesMenu, "routesMenu");
            this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.settingsToolStripMenuItem});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            resources.ApplyResources(this.editToolStripMenuItem, "editToolStripMenuItem");
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            resources.ApplyResources(this.settingsToolStripMenuItem, "settingsToolStripMenuItem");
            this.itemLabel.BackColor = System.Drawing.Color.Transparent;
            this.itemLabel.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right) 
            | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
            this.itemLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
            this.itemLabel.MergeIndex = 1;
            this.itemLabel.Name = "itemLabel";
            resources.ApplyResources(this.itemLabel, "itemLabel");
            this.menuStrip1.BackColor = System.Drawing.SystemColors.Control;
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.simulationToolStripMenuItem,
            this.manageToolStripMenuItem,
            this.viewToolStripMenuItem,
            this.multiplayerToolStripMenuItem,
            this.designToolStripMenuItem,
            this.helpToolStripMenuItem});
            resources.ApplyResources(this.menuStrip1, "menuStrip1");
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.menuStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.menuStrip1_ItemClicked);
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
            resources.ApplyResources(this.simulationToolStripMenuItem, "simulationToolStripMenuItem");
            this.simulationToolStripMenuItem.DropDownOpening += new System.EventHandler(this.simulationToolStripMenuItem_DropDownOpening);
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            resources.ApplyResources(this.newToolStripMenuItem, "newToolStripMenuItem");
            this.newToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
            this.loadToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.folder_page1;
            this.loadToolStripMenuItem.Name = "loadToolStripMenuItem";
            resources.ApplyResources(this.loadToolStripMenuItem, "loadToolStripMenuItem");
            this.loadToolStripMenuItem.Click += new System.EventHandler(this.loadToolStripMenuItem_Click);
            this.runScenarioToolStripMenuItem.Name = "runScenarioToolStripMenuItem";
            resources.ApplyResources(this.runScenarioToolStripMenuItem, "runScenarioToolStripMenuItem");
            this.runScenarioToolStripMenuItem.Click += new System.EventHandler(this.runScenarioToolStripMenuItem_Click);
            resources.ApplyResources(this.saveToolStripMenuItem, "saveToolStripMenuItem");
            this.saveToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.disk;
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            resources.ApplyResources(this.saveAsToolStripMenuItem, "saveAsToolStripMenuItem");
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
            resources.ApplyResources(this.pauseToolStripMenuItem, "pauseToolStripMenuItem");
            this.pauseToolStripMenuItem.Name = "pauseToolStripMenuItem";
            this.pauseToolStripMenuItem.Click += new System.EventHandler(this.pauseToolStripMenuItem_Click);
            resources.ApplyResources(this.closeToolStripMenuItem, "closeToolStripMenuItem");
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            resources.ApplyResources(this.toolStripMenuItem4, "toolStripMenuItem4");
            this.settingsToolStripMenuItem1.Image = global::Signals_Basic.Properties.Resources.cog;
            this.settingsToolStripMenuItem1.Name = "settingsToolStripMenuItem1";
            resources.ApplyResources(this.settingsToolStripMenuItem1, "settingsToolStripMenuItem1");
            this.settingsToolStripMenuItem1.Click += new System.EventHandler(this.settingsToolStripMenuItem1_Click_1);
            this.toolStripMenuItem19.Name = "toolStripMenuItem19";
            resources.ApplyResources(this.toolStripMenuItem19, "toolStripMenuItem19");
            this.quitToolStripMenuItem.Name = "quitToolStripMenuItem";
            resources.ApplyResources(this.quitToolStripMenuItem, "quitToolStripMenuItem");
            this.quitToolStripMenuItem.Click += new System.EventHandler(this.quitToolStripMenuItem_Click);
            this.manageToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.telerailToolStripMenuItem,
            this.communicationsToolStripMenuItem1,
            this.conversationsToolStripMenuItem2,
            this.toolStripMenuItem16,
            this.movementOrdersToolStripMenuItem1,
            this.catenaryControlsToolStripMenuItem1,
            this.platformAnnouncementsToolStripMenuItem1,
            this.rRCrossingsToolStripMenuItem1,
            this.toolStripMenuItem17,
            this.commToolStripMenuItem});
            this.manageToolStripMenuItem.Name = "manageToolStripMenuItem";
            resources.ApplyResources(this.manageToolStripMenuItem, "manageToolStripMenuItem");
            this.telerailToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.telephone;
            this.telerailToolStripMenuItem.Name = "telerailToolStripMenuItem";
            resources.ApplyResources(this.telerailToolStripMenuItem, "telerailToolStripMenuItem");
            this.telerailToolStripMenuItem.Click += new System.EventHandler(this.telerailToolStripMenuItem_Click);
            this.communicationsToolStripMenuItem1.Name = "communicationsToolStripMenuItem1";
            resources.ApplyResources(this.communicationsToolStripMenuItem1, "communicationsToolStripMenuItem1");
            this.communicationsToolStripMenuItem1.Click += new System.EventHandler(this.communicationsToolStripMenuItem1_Click);
            this.conversationsToolStripMenuItem2.Name = "conversationsToolStripMenuItem2";
            resources.ApplyResources(this.conversationsToolStripMenuItem2, "conversationsToolStripMenuItem2");
            this.conversationsToolStripMenuItem2.Tag = "";
            this.conversationsToolStripMenuItem2.Click += new System.EventHandler(this.conversationsToolStripMenuItem2_Click);
            this.toolStripMenuItem16.Name = "toolStripMenuItem16";
            resources.ApplyResources(this.toolStripMenuItem16, "toolStripMenuItem16");
            this.movementOrdersToolStripMenuItem1.Image = global::Signals_Basic.Properties.Resources.page_white_text;
            this.movementOrdersToolStripMenuItem1.Name = "movementOrdersToolStripMenuItem1";
            resources.ApplyResources(this.movementOrdersToolStripMenuItem1, "movementOrdersToolStripMenuItem1");
            this.movementOrdersToolStripMenuItem1.Click += new System.EventHandler(this.movementOrdersToolStripMenuItem1_Click);
            this.catenaryControlsToolStripMenuItem1.Name = "catenaryControlsToolStripMenuItem1";
            resources.ApplyResources(this.catenaryControlsToolStripMenuItem1, "catenaryControlsToolStripMenuItem1");
            this.catenaryControlsToolStripMenuItem1.Click += new System.EventHandler(this.catenaryControlsToolStripMenuItem1_Click);
            this.platformAnnouncementsToolStripMenuItem1.Image = global::Signals_Basic.Properties.Resources.cards;
            this.platformAnnouncementsToolStripMenuItem1.Name = "platformAnnouncementsToolStripMenuItem1";
            resources.ApplyResources(this.platformAnnouncementsToolStripMenuItem1, "platformAnnouncementsToolStripMenuItem1");
            this.platformAnnouncementsToolStripMenuItem1.Click += new System.EventHandler(this.platformAnnouncementsToolStripMenuItem1_Click);
            this.rRCrossingsToolStripMenuItem1.Name = "rRCrossingsToolStripMenuItem1";
            resources.ApplyResources(this.rRCrossingsToolStripMenuItem1, "rRCrossingsToolStripMenuItem1");
            this.rRCrossingsToolStripMenuItem1.Click += new System.EventHandler(this.rRCrossingsToolStripMenuItem1_Click);
            this.toolStripMenuItem17.Name = "toolStripMenuItem17";
            resources.ApplyResources(this.toolStripMenuItem17, "toolStripMenuItem17");
            this.commToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.wrench;
            this.commToolStripMenuItem.Name = "commToolStripMenuItem";
            resources.ApplyResources(this.commToolStripMenuItem, "commToolStripMenuItem");
            this.commToolStripMenuItem.Click += new System.EventHandler(this.commToolStripMenuItem_Click);
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.upcomingTrainsToolStripMenuItem1,
            this.trainDescriptorOverviewToolStripMenuItem,
            this.timetablePluginToolStripMenuItem,
            this.timetableViewerToolStripMenuItem,
            this.toolStripMenuItem3,
            this.plannedEngineeringWorksToolStripMenuItem,
            this.catenaryOverviewToolStripMenuItem,
            this.crossingOverviewToolStripMenuItem,
            this.toolStripMenuItem11,
            this.toolStripMenuItem2,
            this.notebookToolStripMenuItem,
            this.magnifierToolStripMenuItem,
            this.toolStripMenuItem13,
            this.cTAUnitsToolStripMenuItem,
            this.speedometersToolStripMenuItem,
            this.timeToolStripMenuItem,
            this.toolStripMenuItem20,
            this.resetWindowsToolStripMenuItem1});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            resources.ApplyResources(this.viewToolStripMenuItem, "viewToolStripMenuItem");
            this.viewToolStripMenuItem.DropDownOpening += new System.EventHandler(this.viewToolStripMenuItem_DropDownOpening);
            this.upcomingTrainsToolStripMenuItem1.Name = "upcomingTrainsToolStripMenuItem1";
            resources.ApplyResources(this.upcomingTrainsToolStripMenuItem1, "upcomingTrainsToolStripMenuItem1");
            this.upcomingTrainsToolStripMenuItem1.Click += new System.EventHandler(this.upcomingTrainsToolStripMenuItem1_Click);
            this.trainDescriptorOverviewToolStripMenuItem.Name = "trainDescriptorOverviewToolStripMenuItem";
            resources.ApplyResources(this.trainDescriptorOverviewToolStripMenuItem, "trainDescriptorOverviewToolStripMenuItem");
            this.trainDescriptorOverviewToolStripMenuItem.Click += new System.EventHandler(this.trainDescriptorOverviewToolStripMenuItem_Click);
            this.timetablePluginToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.timetablevis;
            this.timetablePluginToolStripMenuItem.Name = "timetablePluginToolStripMenuItem";
            resources.ApplyResources(this.timetablePluginToolStripMenuItem, "timetablePluginToolStripMenuItem");
            this.timetablePluginToolStripMenuItem.Click += new System.EventHandler(this.timetablePluginToolStripMenuItem_Click);
            this.timetableViewerToolStripMenuItem.Name = "timetableViewerToolStripMenuItem";
            resources.ApplyResources(this.timetableViewerToolStripMenuItem, "timetableViewerToolStripMenuItem");
            this.timetableViewerToolStripMenuItem.Click += new System.EventHandler(this.timetableViewerToolStripMenuItem_Click);
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            resources.ApplyResources(this.toolStripMenuItem3, "toolStripMenuItem3");
            this.plannedEngineeringWorksToolStripMenuItem.Name = "plannedEngineeringWorksToolStripMenuItem";
            resources.ApplyResources(this.plannedEngineeringWorksToolStripMenuItem, "plannedEngineeringWorksToolStripMenuItem");
            this.plannedEngineeringWorksToolStripMenuItem.Click += new System.EventHandler(this.plannedEngineeringWorksToolStripMenuItem_Click);
            this.catenaryOverviewToolStripMenuItem.Name = "catenaryOverviewToolStripMenuItem";
            resources.ApplyResources(this.catenaryOverviewToolStripMenuItem, "catenaryOverviewToolStripMenuItem");
            this.catenaryOverviewToolStripMenuItem.Click += new System.EventHandler(this.catenaryOverviewToolStripMenuItem_Click);
            this.crossingOverviewToolStripMenuItem.Name = "crossingOverviewToolStripMenuItem";
            resources.ApplyResources(this.crossingOverviewToolStripMenuItem, "crossingOverviewToolStripMenuItem");
            this.crossingOverviewToolStripMenuItem.Click += new System.EventHandler(this.crossingOverviewToolStripMenuItem_Click);
            this.toolStripMenuItem11.Name = "toolStripMenuItem11";
            resources.ApplyResources(this.toolStripMenuItem11, "toolStripMenuItem11");
            this.toolStripMenuItem2.Image = global::Signals_Basic.Properties.Resources.money;
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
            this.toolStripMenuItem2.Click += new System.EventHandler(this.toolStripMenuItem2_Click);
            this.notebookToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.book_open;
            this.notebookToolStripMenuItem.Name = "notebookToolStripMenuItem";
            resources.ApplyResources(this.notebookToolStripMenuItem, "notebookToolStripMenuItem");
            this.notebookToolStripMenuItem.Click += new System.EventHandler(this.notebookToolStripMenuItem_Click);
            this.magnifierToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.magnifier;
            this.magnifierToolStripMenuItem.Name = "magnifierToolStripMenuItem";
            resources.ApplyResources(this.magnifierToolStripMenuItem, "magnifierToolStripMenuItem");
            this.magnifierToolStripMenuItem.Click += new System.EventHandler(this.magnifierToolStripMenuItem_Click);
            this.toolStripMenuItem13.Name = "toolStripMenuItem13";
            resources.ApplyResources(this.toolStripMenuItem13, "toolStripMenuItem13");
            this.cTAUnitsToolStripMenuItem.Name = "cTAUnitsToolStripMenuItem";
            resources.ApplyResources(this.cTAUnitsToolStripMenuItem, "cTAUnitsToolStripMenuItem");
            this.cTAUnitsToolStripMenuItem.Click += new System.EventHandler(this.cTAUnitsToolStripMenuItem_Click);
            this.speedometersToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.chooseTrainToolStripMenuItem});
            this.speedometersToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.speedoicon;
            this.speedometersToolStripMenuItem.Name = "speedometersToolStripMenuItem";
            resources.ApplyResources(this.speedometersToolStripMenuItem, "speedometersToolStripMenuItem");
            this.speedometersToolStripMenuItem.DropDownOpening += new System.EventHandler(this.speedometersToolStripMenuItem_DropDownOpening);
            this.speedometersToolStripMenuItem.Click += new System.EventHandler(this.speedometersToolStripMenuItem_Click);
            this.chooseTrainToolStripMenuItem.Name = "chooseTrainToolStripMenuItem";
            resources.ApplyResources(this.chooseTrainToolStripMenuItem, "chooseTrainToolStripMenuItem");
            this.chooseTrainToolStripMenuItem.DropDownOpening += new System.EventHandler(this.chooseTrainToolStripMenuItem_DropDownOpening);
            this.chooseTrainToolStripMenuItem.Click += new System.EventHandler(this.chooseTrainToolStripMenuItem_Click);
            this.timeToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.time;
            this.timeToolStripMenuItem.Name = "timeToolStripMenuItem";
            resources.ApplyResources(this.timeToolStripMenuItem, "timeToolStripMenuItem");
            this.timeToolStripMenuItem.Click += new System.EventHandler(this.timeToolStripMenuItem_Click);
            this.toolStripMenuItem20.Name = "toolStripMenuItem20";
            resources.ApplyResources(this.toolStripMenuItem20, "toolStripMenuItem20");
            this.resetWindowsToolStripMenuItem1.Name = "resetWindowsToolStripMenuItem1";
            resources.ApplyResources(this.resetWindowsToolStripMenuItem1, "resetWindowsToolStripMenuItem1");
            this.resetWindowsToolStripMenuItem1.Click += new System.EventHandler(this.resetWindowsToolStripMenuItem1_Click);
            this.multiplayerToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.beginToolStripMenuItem,
            this.endToolStripMenuItem,
            this.toolStripMenuItem7,
            this.statusToolStripMenuItem,
            this.toolStripMenuItem8,
            this.chatToolStripMenuItem});
            this.multiplayerToolStripMenuItem.Name = "multiplayerToolStripMenuItem";
            resources.ApplyResources(this.multiplayerToolStripMenuItem, "multiplayerToolStripMenuItem");
            this.multiplayerToolStripMenuItem.DropDownOpening += new System.EventHandler(this.multiplayerToolStripMenuItem_DropDownOpening);
            this.beginToolStripMenuItem.Name = "beginToolStripMenuItem";
            resources.ApplyResources(this.beginToolStripMenuItem, "beginToolStripMenuItem");
            this.beginToolStripMenuItem.Click += new System.EventHandler(this.beginToolStripMenuItem_Click);
            this.endToolStripMenuItem.Name = "endToolStripMenuItem";
            resources.ApplyResources(this.endToolStripMenuItem, "endToolStripMenuItem");
            this.endToolStripMenuItem.Click += new System.EventHandler(this.endToolStripMenuItem_Click);
            this.toolStripMenuItem7.Name = "toolStripMenuItem7";
            resources.ApplyResources(this.toolStripMenuItem7, "toolStripMenuItem7");
            this.statusToolStripMenuItem.Name = "statusToolStripMenuItem";
            resources.ApplyResources(this.statusToolStripMenuItem, "statusToolStripMenuItem");
            this.statusToolStripMenuItem.Click += new System.EventHandler(this.statusToolStripMenuItem_Click);
            this.toolStripMenuItem8.Name = "toolStripMenuItem8";
            resources.ApplyResources(this.toolStripMenuItem8, "toolStripMenuItem8");
            this.chatToolStripMenuItem.Name = "chatToolStripMenuItem";
            resources.ApplyResources(this.chatToolStripMenuItem, "chatToolStripMenuItem");
            this.chatToolStripMenuItem.Click += new System.EventHandler(this.chatToolStripMenuItem_Click);
            this.designToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.routesToolStripMenuItem,
            this.flankingToolStripMenuItem,
            this.checkRoutesToolStripMenuItem,
            this.toolStripMenuItem5,
            this.viewDataToolStripMenuItem,
            this.consoleToolStripMenuItem,
            this.conversationsToolStripMenuItem,
            this.trackProfilesToolStripMenuItem,
            this.toolStripMenuItem6,
            this.yardPowerFailureToolStripMenuItem,
            this.yardPowerResumeToolStripMenuItem,
            this.commSystemTestsToolStripMenuItem,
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
            this.trainPrintoutToolStripMenuItem});
            this.designToolStripMenuItem.Name = "designToolStripMenuItem";
            resources.ApplyResources(this.designToolStripMenuItem, "designToolStripMenuItem");
            this.routesToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.arrow_switch;
            this.routesToolStripMenuItem.Name = "routesToolStripMenuItem";
            resources.ApplyResources(this.routesToolStripMenuItem, "routesToolStripMenuItem");
            this.routesToolStripMenuItem.Click += new System.EventHandler(this.routesToolStripMenuItem_Click);
            this.flankingToolStripMenuItem.Name = "flankingToolStripMenuItem";
            resources.ApplyResources(this.flankingToolStripMenuItem, "flankingToolStripMenuItem");
            this.flankingToolStripMenuItem.Click += new System.EventHandler(this.flankingToolStripMenuItem_Click);
            this.checkRoutesToolStripMenuItem.Name = "checkRoutesToolStripMenuItem";
            resources.ApplyResources(this.checkRoutesToolStripMenuItem, "checkRoutesToolStripMenuItem");
            this.checkRoutesToolStripMenuItem.Click += new System.EventHandler(this.checkRoutesToolStripMenuItem_Click);
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            resources.ApplyResources(this.toolStripMenuItem5, "toolStripMenuItem5");
            this.viewDataToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.simulationToolStripMenuItem1,
            this.routesToolStripMenuItem1,
            this.switchesToolStripMenuItem,
            this.startButtonsToolStripMenuItem,
            this.switchkeysToolStripMenuItem,
            this.tracksToolStripMenuItem,
            this.blocksToolStripMenuItem,
            this.announcementButtonsToolStripMenuItem,
            this.catenaryGroupsToolStripMenuItem,
            this.catenarySUPERGroupsToolStripMenuItem,
            this.stacksToolStripMenuItem,
            this.commSystemToolStripMenuItem,
            this.rRCrossingsToolStripMenuItem});
            this.viewDataToolStripMenuItem.Name = "viewDataToolStripMenuItem";
            resources.ApplyResources(this.viewDataToolStripMenuItem, "viewDataToolStripMenuItem");
            this.simulationToolStripMenuItem1.Name = "simulationToolStripMenuItem1";
            resources.ApplyResources(this.simulationToolStripMenuItem1, "simulationToolStripMenuItem1");
            this.simulationToolStripMenuItem1.Click += new System.EventHandler(this.simulationToolStripMenuItem1_Click);
            this.routesToolStripMenuItem1.Name = "routesToolStripMenuItem1";
            resources.ApplyResources(this.routesToolStripMenuItem1, "routesToolStripMenuItem1");
            this.routesToolStripMenuItem1.Click += new System.EventHandler(this.routesToolStripMenuItem1_Click);
            this.switchesToolStripMenuItem.Name = "switchesToolStripMenuItem";
            resources.ApplyResources(this.switchesToolStripMenuItem, "switchesToolStripMenuItem");
            this.switchesToolStripMenuItem.Click += new System.EventHandler(this.switchesToolStripMenuItem_Click);
            this.startButtonsToolStripMenuItem.Name = "startButtonsToolStripMenuItem";
            resources.ApplyResources(this.startButtonsToolStripMenuItem, "startButtonsToolStripMenuItem");
            this.startButtonsToolStripMenuItem.Click += new System.EventHandler(this.startButtonsToolStripMenuItem_Click);
            this.switchkeysToolStripMenuItem.Name = "switchkeysToolStripMenuItem";
            resources.ApplyResources(this.switchkeysToolStripMenuItem, "switchkeysToolStripMenuItem");
            this.switchkeysToolStripMenuItem.Click += new System.EventHandler(this.switchkeysToolStripMenuItem_Click);
            this.tracksToolStripMenuItem.Name = "tracksToolStripMenuItem";
            resources.ApplyResources(this.tracksToolStripMenuItem, "tracksToolStripMenuItem");
            this.tracksToolStripMenuItem.Click += new System.EventHandler(this.tracksToolStripMenuItem_Click);
            this.blocksToolStripMenuItem.Name = "blocksToolStripMenuItem";
            resources.ApplyResources(this.blocksToolStripMenuItem, "blocksToolStripMenuItem");
            this.blocksToolStripMenuItem.Click += new System.EventHandler(this.blocksToolStripMenuItem_Click);
            this.announcementButtonsToolStripMenuItem.Name = "announcementButtonsToolStripMenuItem";
            resources.ApplyResources(this.announcementButtonsToolStripMenuItem, "announcementButtonsToolStripMenuItem");
            this.announcementButtonsToolStripMenuItem.Click += new System.EventHandler(this.announcementButtonsToolStripMenuItem_Click);
            this.catenaryGroupsToolStripMenuItem.Name = "catenaryGroupsToolStripMenuItem";
            resources.ApplyResources(this.catenaryGroupsToolStripMenuItem, "catenaryGroupsToolStripMenuItem");
            this.catenaryGroupsToolStripMenuItem.Click += new System.EventHandler(this.catenaryGroupsToolStripMenuItem_Click);
            this.catenarySUPERGroupsToolStripMenuItem.Name = "catenarySUPERGroupsToolStripMenuItem";
            resources.ApplyResources(this.catenarySUPERGroupsToolStripMenuItem, "catenarySUPERGroupsToolStripMenuItem");
            this.stacksToolStripMenuItem.Name = "stacksToolStripMenuItem";
            resources.ApplyResources(this.stacksToolStripMenuItem, "stacksToolStripMenuItem");
            this.stacksToolStripMenuItem.Click += new System.EventHandler(this.stacksToolStripMenuItem_Click);
            this.commSystemToolStripMenuItem.Name = "commSystemToolStripMenuItem";
            resources.ApplyResources(this.commSystemToolStripMenuItem, "commSystemToolStripMenuItem");
            this.commSystemToolStripMenuItem.Click += new System.EventHandler(this.commSystemToolStripMenuItem_Click);
            this.rRCrossingsToolStripMenuItem.Name = "rRCrossingsToolStripMenuItem";
            resources.ApplyResources(this.rRCrossingsToolStripMenuItem, "rRCrossingsToolStripMenuItem");
            this.rRCrossingsToolStripMenuItem.Click += new System.EventHandler(this.rRCrossingsToolStripMenuItem_Click);
            this.consoleToolStripMenuItem.Name = "consoleToolStripMenuItem";
            resources.ApplyResources(this.consoleToolStripMenuItem, "consoleToolStripMenuItem");
            this.consoleToolStripMenuItem.Click += new System.EventHandler(this.consoleToolStripMenuItem_Click);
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
            resources.ApplyResources(this.conversationsToolStripMenuItem, "conversationsToolStripMenuItem");
            this.trainWaitingAtSignalToolStripMenuItem.Name = "trainWaitingAtSignalToolStripMenuItem";
            resources.ApplyResources(this.trainWaitingAtSignalToolStripMenuItem, "trainWaitingAtSignalToolStripMenuItem");
            this.trainWaitingAtSignalToolStripMenuItem.Click += new System.EventHandler(this.trainWaitingAtSignalToolStripMenuItem_Click);
            this.neighbourRequestAltTrackToolStripMenuItem.Name = "neighbourRequestAltTrackToolStripMenuItem";
            resources.ApplyResources(this.neighbourRequestAltTrackToolStripMenuItem, "neighbourRequestAltTrackToolStripMenuItem");
            this.neighbourRequestAltTrackToolStripMenuItem.Click += new System.EventHandler(this.neighbourRequestAltTrackToolStripMenuItem_Click);
            this.neighbourNotifiesOfDelayToolStripMenuItem.Name = "neighbourNotifiesOfDelayToolStripMenuItem";
            resources.ApplyResources(this.neighbourNotifiesOfDelayToolStripMenuItem, "neighbourNotifiesOfDelayToolStripMenuItem");
            this.neighbourNotifiesOfDelayToolStripMenuItem.Click += new System.EventHandler(this.neighbourNotifiesOfDelayToolStripMenuItem_Click);
            this.neighbouToolStripMenuItem.Name = "neighbouToolStripMenuItem";
            resources.ApplyResources(this.neighbouToolStripMenuItem, "neighbouToolStripMenuItem");
            this.neighbouToolStripMenuItem.Click += new System.EventHandler(this.neighbouToolStripMenuItem_Click);
            this.neighbourRequestsDirChangeToolStripMenuItem.Name = "neighbourRequestsDirChangeToolStripMenuItem";
            resources.ApplyResources(this.neighbourRequestsDirChangeToolStripMenuItem, "neighbourRequestsDirChangeToolStripMenuItem");
            this.neighbourRequestsDirChangeToolStripMenuItem.Click += new System.EventHandler(this.neighbourRequestsDirChangeToolStripMenuItem_Click);
            this.greaserRequestsSwitchThrownToolStripMenuItem.Name = "greaserRequestsSwitchThrownToolStripMenuItem";
            resources.ApplyResources(this.greaserRequestsSwitchThrownToolStripMenuItem, "greaserRequestsSwitchThrownToolStripMenuItem");
            this.requestStartOfPossessionToolStripMenuItem.Name = "requestStartOfPossessionToolStripMenuItem";
            resources.ApplyResources(this.requestStartOfPossessionToolStripMenuItem, "requestStartOfPossessionToolStripMenuItem");
            this.notifyEndOfPossessionToolStripMenuItem.Name = "notifyEndOfPossessionToolStripMenuItem";
            resources.ApplyResources(this.notifyEndOfPossessionToolStripMenuItem, "notifyEndOfPossessionToolStripMenuItem");
            this.requestStartOfCatenaryEarthingToolStripMenuItem.Name = "requestStartOfCatenaryEarthingToolStripMenuItem";
            resources.ApplyResources(this.requestStartOfCatenaryEarthingToolStripMenuItem, "requestStartOfCatenaryEarthingToolStripMenuItem");
            this.notifyEndOfCatenaryEarthingToolStripMenuItem.Name = "notifyEndOfCatenaryEarthingToolStripMenuItem";
            resources.ApplyResources(this.notifyEndOfCatenaryEarthingToolStripMenuItem, "notifyEndOfCatenaryEarthingToolStripMenuItem");
            this.trackProfilesToolStripMenuItem.Name = "trackProfilesToolStripMenuItem";
            resources.ApplyResources(this.trackProfilesToolStripMenuItem, "trackProfilesToolStripMenuItem");
            this.trackProfilesToolStripMenuItem.Click += new System.EventHandler(this.trackProfilesToolStripMenuItem_Click);
            this.toolStripMenuItem6.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.severeToolStripMenuItem,
            this.warningToolStripMenuItem,
            this.acceptableToolStripMenuItem});
            this.toolStripMenuItem6.Name = "toolStripMenuItem6";
            resources.ApplyResources(this.toolStripMenuItem6, "toolStripMenuItem6");
            this.severeToolStripMenuItem.Name = "severeToolStripMenuItem";
            resources.ApplyResources(this.severeToolStripMenuItem, "severeToolStripMenuItem");
            this.warningToolStripMenuItem.Name = "warningToolStripMenuItem";
            resources.ApplyResources(this.warningToolStripMenuItem, "warningToolStripMenuItem");
            this.acceptableToolStripMenuItem.Name = "acceptableToolStripMenuItem";
            resources.ApplyResources(this.acceptableToolStripMenuItem, "acceptableToolStripMenuItem");
            this.yardPowerFailureToolStripMenuItem.Name = "yardPowerFailureToolStripMenuItem";
            resources.ApplyResources(this.yardPowerFailureToolStripMenuItem, "yardPowerFailureToolStripMenuItem");
            this.yardPowerFailureToolStripMenuItem.Click += new System.EventHandler(this.yardPowerFailureToolStripMenuItem_Click);
            this.yardPowerResumeToolStripMenuItem.Name = "yardPowerResumeToolStripMenuItem";
            resources.ApplyResources(this.yardPowerResumeToolStripMenuItem, "yardPowerResumeToolStripMenuItem");
            this.yardPowerResumeToolStripMenuItem.Click += new System.EventHandler(this.yardPowerResumeToolStripMenuItem_Click);
            this.commSystemTestsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.runBasicTestToolStripMenuItem,
            this.callRedCapToolStripMenuItem});
            this.commSystemTestsToolStripMenuItem.Name = "commSystemTestsToolStripMenuItem";
            resources.ApplyResources(this.commSystemTestsToolStripMenuItem, "commSystemTestsToolStripMenuItem");
            this.runBasicTestToolStripMenuItem.Name = "runBasicTestToolStripMenuItem";
            resources.ApplyResources(this.runBasicTestToolStripMenuItem, "runBasicTestToolStripMenuItem");
            this.runBasicTestToolStripMenuItem.Click += new System.EventHandler(this.runBasicTestToolStripMenuItem_Click);
            this.callRedCapToolStripMenuItem.Name = "callRedCapToolStripMenuItem";
            resources.ApplyResources(this.callRedCapToolStripMenuItem, "callRedCapToolStripMenuItem");
            this.callRedCapToolStripMenuItem.Click += new System.EventHandler(this.callRedCapToolStripMenuItem_Click);
            this.toolStripMenuItem9.Name = "toolStripMenuItem9";
            resources.ApplyResources(this.toolStripMenuItem9, "toolStripMenuItem9");
            this.diagnosticsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.languageTranslationsToolStripMenuItem,
            this.conversationTranslationsToolStripMenuItem});
            this.diagnosticsToolStripMenuItem.Name = "diagnosticsToolStripMenuItem";
            resources.ApplyResources(this.diagnosticsToolStripMenuItem, "diagnosticsToolStripMenuItem");
            this.languageTranslationsToolStripMenuItem.Name = "languageTranslationsToolStripMenuItem";
            resources.ApplyResources(this.languageTranslationsToolStripMenuItem, "languageTranslationsToolStripMenuItem");
            this.languageTranslationsToolStripMenuItem.Click += new System.EventHandler(this.languageTranslationsToolStripMenuItem_Click);
            this.conversationTranslationsToolStripMenuItem.Name = "conversationTranslationsToolStripMenuItem";
            resources.ApplyResources(this.conversationTranslationsToolStripMenuItem, "conversationTranslationsToolStripMenuItem");
            this.conversationTranslationsToolStripMenuItem.Click += new System.EventHandler(this.conversationTranslationsToolStripMenuItem_Click);
            this.prespawnLogToolStripMenuItem.Name = "prespawnLogToolStripMenuItem";
            resources.ApplyResources(this.prespawnLogToolStripMenuItem, "prespawnLogToolStripMenuItem");
            this.prespawnLogToolStripMenuItem.Click += new System.EventHandler(this.prespawnLogToolStripMenuItem_Click);
            this.toolStripMenuItem10.Name = "toolStripMenuItem10";
            resources.ApplyResources(this.toolStripMenuItem10, "toolStripMenuItem10");
            this.steamWhistleTestToolStripMenuItem.Name = "steamWhistleTestToolStripMenuItem";
            resources.ApplyResources(this.steamWhistleTestToolStripMenuItem, "steamWhistleTestToolStripMenuItem");
            this.steamWhistleTestToolStripMenuItem.Click += new System.EventHandler(this.steamWhistleTestToolStripMenuItem_Click);
            this.timetableDiagnosticsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.analyzeConflictsToolStripMenuItem});
            this.timetableDiagnosticsToolStripMenuItem.Name = "timetableDiagnosticsToolStripMenuItem";
            resources.ApplyResources(this.timetableDiagnosticsToolStripMenuItem, "timetableDiagnosticsToolStripMenuItem");
            this.analyzeConflictsToolStripMenuItem.Name = "analyzeConflictsToolStripMenuItem";
            resources.ApplyResources(this.analyzeConflictsToolStripMenuItem, "analyzeConflictsToolStripMenuItem");
            this.analyzeConflictsToolStripMenuItem.Click += new System.EventHandler(this.analyzeConflictsToolStripMenuItem_Click);
            this.toolStripMenuItem12.Name = "toolStripMenuItem12";
            resources.ApplyResources(this.toolStripMenuItem12, "toolStripMenuItem12");
            this.prototypeVectorLayoutToolStripMenuItem.Name = "prototypeVectorLayoutToolStripMenuItem";
            resources.ApplyResources(this.prototypeVectorLayoutToolStripMenuItem, "prototypeVectorLayoutToolStripMenuItem");
            this.prototypeVectorLayoutToolStripMenuItem.Click += new System.EventHandler(this.prototypeVectorLayoutToolStripMenuItem_Click);
            this.prototypeSpeecGaugeToolStripMenuItem.Name = "prototypeSpeecGaugeToolStripMenuItem";
            resources.ApplyResources(this.prototypeSpeecGaugeToolStripMenuItem, "prototypeSpeecGaugeToolStripMenuItem");
            this.prototypeSpeecGaugeToolStripMenuItem.Click += new System.EventHandler(this.prototypeSpeecGaugeToolStripMenuItem_Click);
            this.bridgeTestingToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.closeToolStripMenuItem1,
            this.breakToolStripMenuItem,
            this.repairToolStripMenuItem});
            this.bridgeTestingToolStripMenuItem.Name = "bridgeTestingToolStripMenuItem";
            resources.ApplyResources(this.bridgeTestingToolStripMenuItem, "bridgeTestingToolStripMenuItem");
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            resources.ApplyResources(this.openToolStripMenuItem, "openToolStripMenuItem");
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            this.closeToolStripMenuItem1.Name = "closeToolStripMenuItem1";
            resources.ApplyResources(this.closeToolStripMenuItem1, "closeToolStripMenuItem1");
            this.closeToolStripMenuItem1.Click += new System.EventHandler(this.closeToolStripMenuItem1_Click);
            this.breakToolStripMenuItem.Name = "breakToolStripMenuItem";
            resources.ApplyResources(this.breakToolStripMenuItem, "breakToolStripMenuItem");
            this.breakToolStripMenuItem.Click += new System.EventHandler(this.breakToolStripMenuItem_Click);
            this.repairToolStripMenuItem.Name = "repairToolStripMenuItem";
            resources.ApplyResources(this.repairToolStripMenuItem, "repairToolStripMenuItem");
            this.repairToolStripMenuItem.Click += new System.EventHandler(this.repairToolStripMenuItem_Click);
            this.rRCrossingTestingToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem1,
            this.closeToolStripMenuItem2});
            this.rRCrossingTestingToolStripMenuItem.Name = "rRCrossingTestingToolStripMenuItem";
            resources.ApplyResources(this.rRCrossingTestingToolStripMenuItem, "rRCrossingTestingToolStripMenuItem");
            this.openToolStripMenuItem1.Name = "openToolStripMenuItem1";
            resources.ApplyResources(this.openToolStripMenuItem1, "openToolStripMenuItem1");
            this.openToolStripMenuItem1.Click += new System.EventHandler(this.openToolStripMenuItem1_Click);
            this.closeToolStripMenuItem2.Name = "closeToolStripMenuItem2";
            resources.ApplyResources(this.closeToolStripMenuItem2, "closeToolStripMenuItem2");
            this.closeToolStripMenuItem2.Click += new System.EventHandler(this.closeToolStripMenuItem2_Click);
            this.freeShuntingTestingToolStripMenuItem.Name = "freeShuntingTestingToolStripMenuItem";
            resources.ApplyResources(this.freeShuntingTestingToolStripMenuItem, "freeShuntingTestingToolStripMenuItem");
            this.freeShuntingTestingToolStripMenuItem.Click += new System.EventHandler(this.freeShuntingTestingToolStripMenuItem_Click);
            this.rRCrossingViewerToolStripMenuItem.Name = "rRCrossingViewerToolStripMenuItem";
            resources.ApplyResources(this.rRCrossingViewerToolStripMenuItem, "rRCrossingViewerToolStripMenuItem");
            this.rRCrossingViewerToolStripMenuItem.Click += new System.EventHandler(this.rRCrossingViewerToolStripMenuItem_Click);
            this.platformAnnouncementsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem15});
            this.platformAnnouncementsToolStripMenuItem.Name = "platformAnnouncementsToolStripMenuItem";
            resources.ApplyResources(this.platformAnnouncementsToolStripMenuItem, "platformAnnouncementsToolStripMenuItem");
            this.toolStripMenuItem15.Name = "toolStripMenuItem15";
            resources.ApplyResources(this.toolStripMenuItem15, "toolStripMenuItem15");
            this.toolStripMenuItem15.Click += new System.EventHandler(this.toolStripMenuItem15_Click);
            this.platformScrollTestToolStripMenuItem.Name = "platformScrollTestToolStripMenuItem";
            resources.ApplyResources(this.platformScrollTestToolStripMenuItem, "platformScrollTestToolStripMenuItem");
            this.platformScrollTestToolStripMenuItem.Click += new System.EventHandler(this.platformScrollTestToolStripMenuItem_Click);
            this.greasingClipboardHelperToolStripMenuItem.Name = "greasingClipboardHelperToolStripMenuItem";
            resources.ApplyResources(this.greasingClipboardHelperToolStripMenuItem, "greasingClipboardHelperToolStripMenuItem");
            this.greasingClipboardHelperToolStripMenuItem.Click += new System.EventHandler(this.greasingClipboardHelperToolStripMenuItem_Click);
            this.writtenOrderTestToolStripMenuItem.Name = "writtenOrderTestToolStripMenuItem";
            resources.ApplyResources(this.writtenOrderTestToolStripMenuItem, "writtenOrderTestToolStripMenuItem");
            this.writtenOrderTestToolStripMenuItem.Click += new System.EventHandler(this.writtenOrderTestToolStripMenuItem_Click);
            this.rRCrossingIncidentTestsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.supervisorOnSiteToolStripMenuItem,
            this.supervisorCompleteToolStripMenuItem});
            this.rRCrossingIncidentTestsToolStripMenuItem.Name = "rRCrossingIncidentTestsToolStripMenuItem";
            resources.ApplyResources(this.rRCrossingIncidentTestsToolStripMenuItem, "rRCrossingIncidentTestsToolStripMenuItem");
            this.supervisorOnSiteToolStripMenuItem.Name = "supervisorOnSiteToolStripMenuItem";
            resources.ApplyResources(this.supervisorOnSiteToolStripMenuItem, "supervisorOnSiteToolStripMenuItem");
            this.supervisorOnSiteToolStripMenuItem.Click += new System.EventHandler(this.supervisorOnSiteToolStripMenuItem_Click);
            this.supervisorCompleteToolStripMenuItem.Name = "supervisorCompleteToolStripMenuItem";
            resources.ApplyResources(this.supervisorCompleteToolStripMenuItem, "supervisorCompleteToolStripMenuItem");
            this.supervisorCompleteToolStripMenuItem.Click += new System.EventHandler(this.supervisorCompleteToolStripMenuItem_Click);
            this.codeAnalysisToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.printOutAllTypesToolStripMenuItem});
            this.codeAnalysisToolStripMenuItem.Name = "codeAnalysisToolStripMenuItem";
            resources.ApplyResources(this.codeAnalysisToolStripMenuItem, "codeAnalysisToolStripMenuItem");
            this.printOutAllTypesToolStripMenuItem.Name = "printOutAllTypesToolStripMenuItem";
            resources.ApplyResources(this.printOutAllTypesToolStripMenuItem, "printOutAllTypesToolStripMenuItem");
            this.printOutAllTypesToolStripMenuItem.Click += new System.EventHandler(this.printOutAllTypesToolStripMenuItem_Click);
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
            resources.ApplyResources(this.helpToolStripMenuItem, "helpToolStripMenuItem");
            this.helpToolStripMenuItem.DropDownOpening += new System.EventHandler(this.helpToolStripMenuItem_DropDownOpening);
            this.manualToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.book;
            this.manualToolStripMenuItem.Name = "manualToolStripMenuItem";
            resources.ApplyResources(this.manualToolStripMenuItem, "manualToolStripMenuItem");
            this.manualToolStripMenuItem.Click += new System.EventHandler(this.manualToolStripMenuItem_Click);
            this.splitter2.Name = "splitter2";
            resources.ApplyResources(this.splitter2, "splitter2");
            this.checkForUpdatesToolStripMenuItem.Name = "checkForUpdatesToolStripMenuItem";
            resources.ApplyResources(this.checkForUpdatesToolStripMenuItem, "checkForUpdatesToolStripMenuItem");
            this.checkForUpdatesToolStripMenuItem.Click += new System.EventHandler(this.checkForUpdatesToolStripMenuItem_Click);
            this.enterLicenseKeyToolStripMenuItem.Name = "enterLicenseKeyToolStripMenuItem";
            resources.ApplyResources(this.enterLicenseKeyToolStripMenuItem, "enterLicenseKeyToolStripMenuItem");
            this.enterLicenseKeyToolStripMenuItem.Click += new System.EventHandler(this.enterLicenseKeyToolStripMenuItem_Click);
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            this.viewNetworkLogToolStripMenuItem.Name = "viewNetworkLogToolStripMenuItem";
            resources.ApplyResources(this.viewNetworkLogToolStripMenuItem, "viewNetworkLogToolStripMenuItem");
            this.viewNetworkLogToolStripMenuItem.Click += new System.EventHandler(this.viewNetworkLogToolStripMenuItem_Click);
            this.viewSimLogToolStripMenuItem.Name = "viewSimLogToolStripMenuItem";
            resources.ApplyResources(this.viewSimLogToolStripMenuItem, "viewSimLogToolStripMenuItem");
            this.viewSimLogToolStripMenuItem.Click += new System.EventHandler(this.viewSimLogToolStripMenuItem_Click);
            this.toolStripMenuItem14.Name = "toolStripMenuItem14";
            resources.ApplyResources(this.toolStripMenuItem14, "toolStripMenuItem14");
            this.aboutToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.information;
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            resources.ApplyResources(this.aboutToolStripMenuItem, "aboutToolStripMenuItem");
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.volumeLabel,
            this.MPStateLabel,
            this.washroomBar,
            this.lastSavedToolStripLabel,
            this.lastSavedLabel,
            this.speedLabel,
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
            this.volumeLabel.BackColor = System.Drawing.SystemColors.Control;
            this.volumeLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            resources.ApplyResources(this.volumeLabel, "volumeLabel");
            this.volumeLabel.Image = global::Signals_Basic.Properties.Resources.sound;
            this.volumeLabel.Margin = new System.Windows.Forms.Padding(5, 3, 8, 2);
            this.volumeLabel.Name = "volumeLabel";
            this.volumeLabel.Click += new System.EventHandler(this.volumeLabel_Click);
            this.MPStateLabel.BackColor = System.Drawing.SystemColors.Control;
            this.MPStateLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.MPStateLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.MPStateLabel.Image = global::Signals_Basic.Properties.Resources.mp_icon_connected;
            resources.ApplyResources(this.MPStateLabel, "MPStateLabel");
            this.MPStateLabel.Margin = new System.Windows.Forms.Padding(0, 3, 2, 2);
            this.MPStateLabel.Name = "MPStateLabel";
            this.MPStateLabel.Click += new System.EventHandler(this.MPStateLabel_Click);
            resources.ApplyResources(this.washroomBar, "washroomBar");
            this.washroomBar.BackColor = System.Drawing.SystemColors.Control;
            this.washroomBar.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.washroomBar.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.washroomBar.Margin = new System.Windows.Forms.Padding(0, 3, -4, 2);
            this.washroomBar.Name = "washroomBar";
            this.washroomBar.Click += new System.EventHandler(this.washroomBar_Click);
            this.lastSavedToolStripLabel.BackColor = System.Drawing.SystemColors.Control;
            this.lastSavedToolStripLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.lastSavedToolStripLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            resources.ApplyResources(this.lastSavedToolStripLabel, "lastSavedToolStripLabel");
            this.lastSavedToolStripLabel.Margin = new System.Windows.Forms.Padding(3, 3, 0, 2);
            this.lastSavedToolStripLabel.Name = "lastSavedToolStripLabel";
            this.lastSavedToolStripLabel.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.lastSavedLabel.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.lastSavedLabel, "lastSavedLabel");
            this.lastSavedLabel.Margin = new System.Windows.Forms.Padding(-6, 3, 3, 2);
            this.lastSavedLabel.Name = "lastSavedLabel";
            resources.ApplyResources(this.speedLabel, "speedLabel");
            this.speedLabel.BackColor = System.Drawing.Color.Transparent;
            this.speedLabel.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right)));
            this.speedLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.speedLabel.Name = "speedLabel";
            this.longDateLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.longDateLabel, "longDateLabel");
            this.longDateLabel.Margin = new System.Windows.Forms.Padding(8, 3, 0, 2);
            this.longDateLabel.Name = "longDateLabel";
            this.riseSetLabel.BackColor = System.Drawing.Color.Transparent;
            this.riseSetLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.riseSetLabel.Image = global::Signals_Basic.Properties.Resources.weather_sun;
            resources.ApplyResources(this.riseSetLabel, "riseSetLabel");
            this.riseSetLabel.Margin = new System.Windows.Forms.Padding(12, 3, 0, 2);
            this.riseSetLabel.Name = "riseSetLabel";
            this.riseSetLabel.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.riseLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.riseLabel, "riseLabel");
            this.riseLabel.Image = global::Signals_Basic.Properties.Resources.small_arrow_up;
            this.riseLabel.Margin = new System.Windows.Forms.Padding(2, 3, 0, 2);
            this.riseLabel.Name = "riseLabel";
            this.setLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.setLabel, "setLabel");
            this.setLabel.Image = global::Signals_Basic.Properties.Resources.small_arrow_down;
            this.setLabel.Name = "setLabel";
            this.setLabel.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
            this.visibilityLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.visibilityLabel, "visibilityLabel");
            this.visibilityLabel.Image = global::Signals_Basic.Properties.Resources.eye;
            this.visibilityLabel.Margin = new System.Windows.Forms.Padding(5, 3, 5, 2);
            this.visibilityLabel.Name = "visibilityLabel";
            this.temperatureLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.temperatureLabel, "temperatureLabel");
            this.temperatureLabel.Name = "temperatureLabel";
            this.spacer2.BackColor = System.Drawing.Color.Transparent;
            this.spacer2.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.spacer2.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.spacer2.Name = "spacer2";
            resources.ApplyResources(this.spacer2, "spacer2");
            this.salaryLabel.BackColor = System.Drawing.Color.Transparent;
            this.salaryLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.salaryLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            resources.ApplyResources(this.salaryLabel, "salaryLabel");
            this.salaryLabel.Image = global::Signals_Basic.Properties.Resources.money;
            this.salaryLabel.Margin = new System.Windows.Forms.Padding(10, 3, 5, 2);
            this.salaryLabel.Name = "salaryLabel";
            this.salaryLabel.Click += new System.EventHandler(this.salaryLabel_Click);
            this.routeFeedbackLabel.BackColor = System.Drawing.SystemColors.Control;
            this.routeFeedbackLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            resources.ApplyResources(this.routeFeedbackLabel, "routeFeedbackLabel");
            this.routeFeedbackLabel.Margin = new System.Windows.Forms.Padding(0, 3, 3, 2);
            this.routeFeedbackLabel.Name = "routeFeedbackLabel";
            resources.ApplyResources(this.spacer, "spacer");
            this.spacer.BackColor = System.Drawing.Color.Transparent;
            this.spacer.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.spacer.Margin = new System.Windows.Forms.Padding(0);
            this.spacer.Name = "spacer";
            this.spacer.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.spacer.Spring = true;
            this.blinkTimer.Enabled = true;
            this.blinkTimer.Interval = 200;
            this.blinkTimer.Tick += new System.EventHandler(this.blinkTimer_Tick);
            this.saveBlinkTimer.Enabled = true;
            this.saveBlinkTimer.Interval = 80;
            this.saveBlinkTimer.Tick += new System.EventHandler(this.saveBlinkTimer_Tick);
            this.peepeeTimer.Enabled = true;
            this.peepeeTimer.Interval = 15000;
            this.peepeeTimer.Tick += new System.EventHandler(this.peepeeTimer_Tick);
            this.trainPrintoutToolStripMenuItem.Name = "trainPrintoutToolStripMenuItem";
            resources.ApplyResources(this.trainPrintoutToolStripMenuItem, "trainPrintoutToolStripMenuItem");
            this.trainPrintoutToolStripMenuItem.Click += new System.EventHandler(this.trainPrintoutToolStripMenuItem_Click);
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.DoubleBuffered = true;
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
