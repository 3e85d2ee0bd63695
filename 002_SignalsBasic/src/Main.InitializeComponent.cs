/*
 * Builds the maximized MDI main window's menu bar, status bar and three timers, applying localized
 * resources and attaching event handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Media;
using System.Resources;
using System.Threading;

using Common;
using Signalling;

namespace Signals_Basic
{
    public partial class Main : Form
    {
        /// <summary>
        /// Layout stays suspended until every item is configured, then resumes once; the timers
        /// start running immediately.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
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
            this.zNP801ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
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
            this.numberEntryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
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
            this.tileDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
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
            this.groupButtonsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toggleObserverMDIToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.x5TestToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.getPluginTileDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.magnetsToXMLMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.collarsToXMLMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.trackDescXMLToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lockedItemsToXMLMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem26 = new System.Windows.Forms.ToolStripSeparator();
            this.routeAnalysisToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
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
            this.consolePanelTestToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();

            // 
            // designMenu
            // 
            this.designMenu.Name = "designMenu";
            resources.ApplyResources(this.designMenu, "designMenu");
            // 
            // routesMenu
            // 
            this.routesMenu.Name = "routesMenu";
            resources.ApplyResources(this.routesMenu, "routesMenu");

            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.settingsToolStripMenuItem});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            resources.ApplyResources(this.editToolStripMenuItem, "editToolStripMenuItem");

            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            resources.ApplyResources(this.settingsToolStripMenuItem, "settingsToolStripMenuItem");
            // 
            // itemLabel
            // 
            this.itemLabel.BackColor = System.Drawing.Color.Transparent;
            this.itemLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.itemLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
            this.itemLabel.MergeIndex = 1;
            this.itemLabel.Name = "itemLabel";
            resources.ApplyResources(this.itemLabel, "itemLabel");
            // 
            // menuStrip1
            // 
            this.menuStrip1.BackColor = System.Drawing.SystemColors.Control;
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.simulationToolStripMenuItem,
            this.panelToolStripMenuItem,
            this.manageToolStripMenuItem,
            this.viewToolStripMenuItem,
            this.multiplayerToolStripMenuItem,
            this.designToolStripMenuItem,
            this.helpToolStripMenuItem});
            resources.ApplyResources(this.menuStrip1, "menuStrip1");
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.menuStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.menuStrip1_ItemClicked);
            // 
            // simulationToolStripMenuItem
            // 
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
            // 
            // newToolStripMenuItem
            // 
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            resources.ApplyResources(this.newToolStripMenuItem, "newToolStripMenuItem");
            this.newToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
            // 
            // loadToolStripMenuItem
            // 
            this.loadToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.folder_page1;
            this.loadToolStripMenuItem.Name = "loadToolStripMenuItem";
            resources.ApplyResources(this.loadToolStripMenuItem, "loadToolStripMenuItem");
            this.loadToolStripMenuItem.Click += new System.EventHandler(this.loadToolStripMenuItem_Click);
            // 
            // runScenarioToolStripMenuItem
            // 
            this.runScenarioToolStripMenuItem.Name = "runScenarioToolStripMenuItem";
            resources.ApplyResources(this.runScenarioToolStripMenuItem, "runScenarioToolStripMenuItem");
            this.runScenarioToolStripMenuItem.Click += new System.EventHandler(this.runScenarioToolStripMenuItem_Click);
            // 
            // saveToolStripMenuItem
            // 
            resources.ApplyResources(this.saveToolStripMenuItem, "saveToolStripMenuItem");
            this.saveToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.disk;
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // saveAsToolStripMenuItem
            // 
            resources.ApplyResources(this.saveAsToolStripMenuItem, "saveAsToolStripMenuItem");
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
            // 
            // pauseToolStripMenuItem
            // 
            resources.ApplyResources(this.pauseToolStripMenuItem, "pauseToolStripMenuItem");
            this.pauseToolStripMenuItem.Name = "pauseToolStripMenuItem";
            this.pauseToolStripMenuItem.Click += new System.EventHandler(this.pauseToolStripMenuItem_Click);
            // 
            // closeToolStripMenuItem
            // 
            resources.ApplyResources(this.closeToolStripMenuItem, "closeToolStripMenuItem");
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            resources.ApplyResources(this.toolStripMenuItem4, "toolStripMenuItem4");
            // 
            // settingsToolStripMenuItem1
            // 
            this.settingsToolStripMenuItem1.Image = global::Signals_Basic.Properties.Resources.cog;
            this.settingsToolStripMenuItem1.Name = "settingsToolStripMenuItem1";
            resources.ApplyResources(this.settingsToolStripMenuItem1, "settingsToolStripMenuItem1");
            this.settingsToolStripMenuItem1.Click += new System.EventHandler(this.settingsToolStripMenuItem1_Click_1);
            // 
            // toolStripMenuItem19
            // 
            this.toolStripMenuItem19.Name = "toolStripMenuItem19";
            resources.ApplyResources(this.toolStripMenuItem19, "toolStripMenuItem19");
            // 
            // quitToolStripMenuItem
            // 
            this.quitToolStripMenuItem.Name = "quitToolStripMenuItem";
            resources.ApplyResources(this.quitToolStripMenuItem, "quitToolStripMenuItem");
            this.quitToolStripMenuItem.Click += new System.EventHandler(this.quitToolStripMenuItem_Click);
            // 
            // panelToolStripMenuItem
            // 
            this.panelToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.navigationToolStripMenuItem,
            this.magnetsToolStripMenuItem,
            this.toolStripMenuItem25,
            this.easyClickingToolStripMenuItem,
            this.panToolStripMenuItem,
            this.toolStripMenuItem23,
            this.autoSizePanelToolStripMenuItem});
            this.panelToolStripMenuItem.Name = "panelToolStripMenuItem";
            resources.ApplyResources(this.panelToolStripMenuItem, "panelToolStripMenuItem");
            this.panelToolStripMenuItem.DropDownOpening += new System.EventHandler(this.panelToolStripMenuItem_DropDownOpening);
            // 
            // navigationToolStripMenuItem
            // 
            this.navigationToolStripMenuItem.Name = "navigationToolStripMenuItem";
            resources.ApplyResources(this.navigationToolStripMenuItem, "navigationToolStripMenuItem");
            this.navigationToolStripMenuItem.Click += new System.EventHandler(this.panelNavigationToolStripMenuItem_Click);
            // 
            // magnetsToolStripMenuItem
            // 
            this.magnetsToolStripMenuItem.Name = "magnetsToolStripMenuItem";
            resources.ApplyResources(this.magnetsToolStripMenuItem, "magnetsToolStripMenuItem");
            this.magnetsToolStripMenuItem.Click += new System.EventHandler(this.panelMagnetsToolStripMenuItem_Click);
            // 
            // toolStripMenuItem25
            // 
            this.toolStripMenuItem25.Name = "toolStripMenuItem25";
            resources.ApplyResources(this.toolStripMenuItem25, "toolStripMenuItem25");
            // 
            // easyClickingToolStripMenuItem
            // 
            this.easyClickingToolStripMenuItem.Name = "easyClickingToolStripMenuItem";
            resources.ApplyResources(this.easyClickingToolStripMenuItem, "easyClickingToolStripMenuItem");
            this.easyClickingToolStripMenuItem.Click += new System.EventHandler(this.panelEasyMode_Click);
            // 
            // panToolStripMenuItem
            // 
            this.panToolStripMenuItem.Name = "panToolStripMenuItem";
            resources.ApplyResources(this.panToolStripMenuItem, "panToolStripMenuItem");
            this.panToolStripMenuItem.Click += new System.EventHandler(this.panToolStripMenuItem_Click);
            // 
            // toolStripMenuItem23
            // 
            this.toolStripMenuItem23.Name = "toolStripMenuItem23";
            resources.ApplyResources(this.toolStripMenuItem23, "toolStripMenuItem23");
            // 
            // autoSizePanelToolStripMenuItem
            // 
            this.autoSizePanelToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.arrow_out1;
            this.autoSizePanelToolStripMenuItem.Name = "autoSizePanelToolStripMenuItem";
            resources.ApplyResources(this.autoSizePanelToolStripMenuItem, "autoSizePanelToolStripMenuItem");
            this.autoSizePanelToolStripMenuItem.Click += new System.EventHandler(this.autoSizePanelToolStripMenuItem_Click);
            // 
            // manageToolStripMenuItem
            // 
            this.manageToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.telerailToolStripMenuItem,
            this.communicationsToolStripMenuItem1,
            this.conversationsToolStripMenuItem2,
            this.toolStripMenuItem16,
            this.neighbouringDispatchersToolStripMenuItem,
            this.zNP801ToolStripMenuItem,
            this.processPlanToolStripMenuItem,
            this.movementOrdersToolStripMenuItem1,
            this.catenaryControlsToolStripMenuItem1,
            this.platformAnnouncementsToolStripMenuItem1,
            this.rRCrossingsToolStripMenuItem1,
            this.toolStripMenuItem17,
            this.commToolStripMenuItem});
            this.manageToolStripMenuItem.Name = "manageToolStripMenuItem";
            resources.ApplyResources(this.manageToolStripMenuItem, "manageToolStripMenuItem");
            this.manageToolStripMenuItem.DropDownOpening += new System.EventHandler(this.manageToolStripMenuItem_DropDownOpening);
            // 
            // telerailToolStripMenuItem
            // 
            this.telerailToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.telephone;
            this.telerailToolStripMenuItem.Name = "telerailToolStripMenuItem";
            resources.ApplyResources(this.telerailToolStripMenuItem, "telerailToolStripMenuItem");
            this.telerailToolStripMenuItem.Click += new System.EventHandler(this.telerailToolStripMenuItem_Click);
            // 
            // communicationsToolStripMenuItem1
            // 
            this.communicationsToolStripMenuItem1.Name = "communicationsToolStripMenuItem1";
            resources.ApplyResources(this.communicationsToolStripMenuItem1, "communicationsToolStripMenuItem1");
            this.communicationsToolStripMenuItem1.Click += new System.EventHandler(this.communicationsToolStripMenuItem1_Click);
            // 
            // conversationsToolStripMenuItem2
            // 
            this.conversationsToolStripMenuItem2.Name = "conversationsToolStripMenuItem2";
            resources.ApplyResources(this.conversationsToolStripMenuItem2, "conversationsToolStripMenuItem2");
            this.conversationsToolStripMenuItem2.Tag = "";
            this.conversationsToolStripMenuItem2.Click += new System.EventHandler(this.conversationsToolStripMenuItem2_Click);
            // 
            // toolStripMenuItem16
            // 
            this.toolStripMenuItem16.Name = "toolStripMenuItem16";
            resources.ApplyResources(this.toolStripMenuItem16, "toolStripMenuItem16");
            // 
            // neighbouringDispatchersToolStripMenuItem
            // 
            this.neighbouringDispatchersToolStripMenuItem.Name = "neighbouringDispatchersToolStripMenuItem";
            resources.ApplyResources(this.neighbouringDispatchersToolStripMenuItem, "neighbouringDispatchersToolStripMenuItem");
            // 
            // zNP801ToolStripMenuItem
            // 
            this.zNP801ToolStripMenuItem.Name = "zNP801ToolStripMenuItem";
            resources.ApplyResources(this.zNP801ToolStripMenuItem, "zNP801ToolStripMenuItem");
            this.zNP801ToolStripMenuItem.Click += new System.EventHandler(this.zNP801ToolStripMenuItem_Click);
            // 
            // processPlanToolStripMenuItem
            // 
            this.processPlanToolStripMenuItem.Name = "processPlanToolStripMenuItem";
            resources.ApplyResources(this.processPlanToolStripMenuItem, "processPlanToolStripMenuItem");
            this.processPlanToolStripMenuItem.Click += new System.EventHandler(this.processPlanToolStripMenuItem_Click);
            // 
            // movementOrdersToolStripMenuItem1
            // 
            this.movementOrdersToolStripMenuItem1.Image = global::Signals_Basic.Properties.Resources.page_white_text;
            this.movementOrdersToolStripMenuItem1.Name = "movementOrdersToolStripMenuItem1";
            resources.ApplyResources(this.movementOrdersToolStripMenuItem1, "movementOrdersToolStripMenuItem1");
            this.movementOrdersToolStripMenuItem1.Click += new System.EventHandler(this.movementOrdersToolStripMenuItem1_Click);
            // 
            // catenaryControlsToolStripMenuItem1
            // 
            this.catenaryControlsToolStripMenuItem1.Name = "catenaryControlsToolStripMenuItem1";
            resources.ApplyResources(this.catenaryControlsToolStripMenuItem1, "catenaryControlsToolStripMenuItem1");
            this.catenaryControlsToolStripMenuItem1.Click += new System.EventHandler(this.catenaryControlsToolStripMenuItem1_Click);
            // 
            // platformAnnouncementsToolStripMenuItem1
            // 
            this.platformAnnouncementsToolStripMenuItem1.Image = global::Signals_Basic.Properties.Resources.cards;
            this.platformAnnouncementsToolStripMenuItem1.Name = "platformAnnouncementsToolStripMenuItem1";
            resources.ApplyResources(this.platformAnnouncementsToolStripMenuItem1, "platformAnnouncementsToolStripMenuItem1");
            this.platformAnnouncementsToolStripMenuItem1.Click += new System.EventHandler(this.platformAnnouncementsToolStripMenuItem1_Click);
            // 
            // rRCrossingsToolStripMenuItem1
            // 
            this.rRCrossingsToolStripMenuItem1.Name = "rRCrossingsToolStripMenuItem1";
            resources.ApplyResources(this.rRCrossingsToolStripMenuItem1, "rRCrossingsToolStripMenuItem1");
            this.rRCrossingsToolStripMenuItem1.Click += new System.EventHandler(this.rRCrossingsToolStripMenuItem1_Click);
            // 
            // toolStripMenuItem17
            // 
            this.toolStripMenuItem17.Name = "toolStripMenuItem17";
            resources.ApplyResources(this.toolStripMenuItem17, "toolStripMenuItem17");
            // 
            // commToolStripMenuItem
            // 
            this.commToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.wrench;
            this.commToolStripMenuItem.Name = "commToolStripMenuItem";
            resources.ApplyResources(this.commToolStripMenuItem, "commToolStripMenuItem");
            this.commToolStripMenuItem.Click += new System.EventHandler(this.commToolStripMenuItem_Click);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.genericPanelToolStripMenuItem,
            this.groupButtonsToolStripMenuItem1,
            this.numberEntryToolStripMenuItem,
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
            resources.ApplyResources(this.viewToolStripMenuItem, "viewToolStripMenuItem");
            this.viewToolStripMenuItem.DropDownOpening += new System.EventHandler(this.viewToolStripMenuItem_DropDownOpening);
            // 
            // genericPanelToolStripMenuItem
            // 
            this.genericPanelToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.generic_panel;
            this.genericPanelToolStripMenuItem.Name = "genericPanelToolStripMenuItem";
            resources.ApplyResources(this.genericPanelToolStripMenuItem, "genericPanelToolStripMenuItem");
            this.genericPanelToolStripMenuItem.Click += new System.EventHandler(this.genericPanelToolStripMenuItem_Click);
            // 
            // groupButtonsToolStripMenuItem1
            // 
            this.groupButtonsToolStripMenuItem1.Image = global::Signals_Basic.Properties.Resources.group_button_icon;
            this.groupButtonsToolStripMenuItem1.Name = "groupButtonsToolStripMenuItem1";
            resources.ApplyResources(this.groupButtonsToolStripMenuItem1, "groupButtonsToolStripMenuItem1");
            this.groupButtonsToolStripMenuItem1.Click += new System.EventHandler(this.groupButtonsToolStripMenuItem1_Click);
            // 
            // numberEntryToolStripMenuItem
            // 
            this.numberEntryToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.number_entry_icon;
            this.numberEntryToolStripMenuItem.Name = "numberEntryToolStripMenuItem";
            resources.ApplyResources(this.numberEntryToolStripMenuItem, "numberEntryToolStripMenuItem");
            this.numberEntryToolStripMenuItem.Click += new System.EventHandler(this.numberEntryToolStripMenuItem_Click);
            // 
            // toolStripMenuItem24
            // 
            this.toolStripMenuItem24.Name = "toolStripMenuItem24";
            resources.ApplyResources(this.toolStripMenuItem24, "toolStripMenuItem24");
            // 
            // upcomingTrainsToolStripMenuItem1
            // 
            this.upcomingTrainsToolStripMenuItem1.Name = "upcomingTrainsToolStripMenuItem1";
            resources.ApplyResources(this.upcomingTrainsToolStripMenuItem1, "upcomingTrainsToolStripMenuItem1");
            this.upcomingTrainsToolStripMenuItem1.Click += new System.EventHandler(this.upcomingTrainsToolStripMenuItem1_Click);
            // 
            // trainDescriptorOverviewToolStripMenuItem
            // 
            this.trainDescriptorOverviewToolStripMenuItem.Name = "trainDescriptorOverviewToolStripMenuItem";
            resources.ApplyResources(this.trainDescriptorOverviewToolStripMenuItem, "trainDescriptorOverviewToolStripMenuItem");
            this.trainDescriptorOverviewToolStripMenuItem.Click += new System.EventHandler(this.trainDescriptorOverviewToolStripMenuItem_Click);
            // 
            // timetablePluginToolStripMenuItem
            // 
            this.timetablePluginToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.timetablevis;
            this.timetablePluginToolStripMenuItem.Name = "timetablePluginToolStripMenuItem";
            resources.ApplyResources(this.timetablePluginToolStripMenuItem, "timetablePluginToolStripMenuItem");
            this.timetablePluginToolStripMenuItem.Click += new System.EventHandler(this.timetablePluginToolStripMenuItem_Click);
            // 
            // timetableViewerToolStripMenuItem
            // 
            this.timetableViewerToolStripMenuItem.Name = "timetableViewerToolStripMenuItem";
            resources.ApplyResources(this.timetableViewerToolStripMenuItem, "timetableViewerToolStripMenuItem");
            this.timetableViewerToolStripMenuItem.Click += new System.EventHandler(this.timetableViewerToolStripMenuItem_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            resources.ApplyResources(this.toolStripMenuItem3, "toolStripMenuItem3");
            // 
            // plannedEngineeringWorksToolStripMenuItem
            // 
            this.plannedEngineeringWorksToolStripMenuItem.Name = "plannedEngineeringWorksToolStripMenuItem";
            resources.ApplyResources(this.plannedEngineeringWorksToolStripMenuItem, "plannedEngineeringWorksToolStripMenuItem");
            this.plannedEngineeringWorksToolStripMenuItem.Click += new System.EventHandler(this.plannedEngineeringWorksToolStripMenuItem_Click);
            // 
            // catenaryOverviewToolStripMenuItem
            // 
            this.catenaryOverviewToolStripMenuItem.Name = "catenaryOverviewToolStripMenuItem";
            resources.ApplyResources(this.catenaryOverviewToolStripMenuItem, "catenaryOverviewToolStripMenuItem");
            this.catenaryOverviewToolStripMenuItem.Click += new System.EventHandler(this.catenaryOverviewToolStripMenuItem_Click);
            // 
            // bridgeScheduleToolStripItem
            // 
            this.bridgeScheduleToolStripItem.Image = global::Signals_Basic.Properties.Resources.bridge_open;
            this.bridgeScheduleToolStripItem.Name = "bridgeScheduleToolStripItem";
            resources.ApplyResources(this.bridgeScheduleToolStripItem, "bridgeScheduleToolStripItem");
            this.bridgeScheduleToolStripItem.Click += new System.EventHandler(this.bridgeScheduleToolStripItem_Click);
            // 
            // crossingOverviewToolStripMenuItem
            // 
            this.crossingOverviewToolStripMenuItem.Name = "crossingOverviewToolStripMenuItem";
            resources.ApplyResources(this.crossingOverviewToolStripMenuItem, "crossingOverviewToolStripMenuItem");
            this.crossingOverviewToolStripMenuItem.Click += new System.EventHandler(this.crossingOverviewToolStripMenuItem_Click);
            // 
            // toolStripMenuItem11
            // 
            this.toolStripMenuItem11.Name = "toolStripMenuItem11";
            resources.ApplyResources(this.toolStripMenuItem11, "toolStripMenuItem11");
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Image = global::Signals_Basic.Properties.Resources.money;
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
            this.toolStripMenuItem2.Click += new System.EventHandler(this.toolStripMenuItem2_Click);
            // 
            // notebookToolStripMenuItem
            // 
            this.notebookToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.book_open;
            this.notebookToolStripMenuItem.Name = "notebookToolStripMenuItem";
            resources.ApplyResources(this.notebookToolStripMenuItem, "notebookToolStripMenuItem");
            this.notebookToolStripMenuItem.Click += new System.EventHandler(this.notebookToolStripMenuItem_Click);
            // 
            // magnifierToolStripMenuItem
            // 
            this.magnifierToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.magnifier;
            this.magnifierToolStripMenuItem.Name = "magnifierToolStripMenuItem";
            resources.ApplyResources(this.magnifierToolStripMenuItem, "magnifierToolStripMenuItem");
            this.magnifierToolStripMenuItem.Click += new System.EventHandler(this.magnifierToolStripMenuItem_Click);
            // 
            // tileWatchesToolStripMenuItem
            // 
            this.tileWatchesToolStripMenuItem.Name = "tileWatchesToolStripMenuItem";
            resources.ApplyResources(this.tileWatchesToolStripMenuItem, "tileWatchesToolStripMenuItem");
            this.tileWatchesToolStripMenuItem.Click += new System.EventHandler(this.tileWatchesToolStripMenuItem_Click);
            // 
            // freeformTileObserverToolStripMenuItem
            // 
            this.freeformTileObserverToolStripMenuItem.Name = "freeformTileObserverToolStripMenuItem";
            resources.ApplyResources(this.freeformTileObserverToolStripMenuItem, "freeformTileObserverToolStripMenuItem");
            this.freeformTileObserverToolStripMenuItem.Click += new System.EventHandler(this.freeformTileObserverToolStripMenuItem_Click);
            // 
            // toolStripMenuItem13
            // 
            this.toolStripMenuItem13.Name = "toolStripMenuItem13";
            resources.ApplyResources(this.toolStripMenuItem13, "toolStripMenuItem13");
            // 
            // cTAUnitsToolStripMenuItem
            // 
            this.cTAUnitsToolStripMenuItem.Name = "cTAUnitsToolStripMenuItem";
            resources.ApplyResources(this.cTAUnitsToolStripMenuItem, "cTAUnitsToolStripMenuItem");
            this.cTAUnitsToolStripMenuItem.Click += new System.EventHandler(this.cTAUnitsToolStripMenuItem_Click);
            // 
            // speedometersToolStripMenuItem
            // 
            this.speedometersToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.chooseTrainToolStripMenuItem});
            this.speedometersToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.speedoicon;
            this.speedometersToolStripMenuItem.Name = "speedometersToolStripMenuItem";
            resources.ApplyResources(this.speedometersToolStripMenuItem, "speedometersToolStripMenuItem");
            this.speedometersToolStripMenuItem.DropDownOpening += new System.EventHandler(this.speedometersToolStripMenuItem_DropDownOpening);
            this.speedometersToolStripMenuItem.Click += new System.EventHandler(this.speedometersToolStripMenuItem_Click);
            // 
            // chooseTrainToolStripMenuItem
            // 
            this.chooseTrainToolStripMenuItem.Name = "chooseTrainToolStripMenuItem";
            resources.ApplyResources(this.chooseTrainToolStripMenuItem, "chooseTrainToolStripMenuItem");
            this.chooseTrainToolStripMenuItem.DropDownOpening += new System.EventHandler(this.chooseTrainToolStripMenuItem_DropDownOpening);
            this.chooseTrainToolStripMenuItem.Click += new System.EventHandler(this.chooseTrainToolStripMenuItem_Click);
            // 
            // timeToolStripMenuItem
            // 
            this.timeToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.time;
            this.timeToolStripMenuItem.Name = "timeToolStripMenuItem";
            resources.ApplyResources(this.timeToolStripMenuItem, "timeToolStripMenuItem");
            this.timeToolStripMenuItem.Click += new System.EventHandler(this.timeToolStripMenuItem_Click);
            // 
            // toolStripMenuItem20
            // 
            this.toolStripMenuItem20.Name = "toolStripMenuItem20";
            resources.ApplyResources(this.toolStripMenuItem20, "toolStripMenuItem20");
            // 
            // resetWindowsToolStripMenuItem1
            // 
            this.resetWindowsToolStripMenuItem1.Name = "resetWindowsToolStripMenuItem1";
            resources.ApplyResources(this.resetWindowsToolStripMenuItem1, "resetWindowsToolStripMenuItem1");
            this.resetWindowsToolStripMenuItem1.Click += new System.EventHandler(this.resetWindowsToolStripMenuItem1_Click);
            // 
            // fillMultipleMonitorsToolStripMenuItem
            // 
            this.fillMultipleMonitorsToolStripMenuItem.Name = "fillMultipleMonitorsToolStripMenuItem";
            resources.ApplyResources(this.fillMultipleMonitorsToolStripMenuItem, "fillMultipleMonitorsToolStripMenuItem");
            this.fillMultipleMonitorsToolStripMenuItem.Click += new System.EventHandler(this.fillMultipleMonitorsToolStripMenuItem_Click);
            // 
            // multiplayerToolStripMenuItem
            // 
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
            // 
            // beginToolStripMenuItem
            // 
            this.beginToolStripMenuItem.Name = "beginToolStripMenuItem";
            resources.ApplyResources(this.beginToolStripMenuItem, "beginToolStripMenuItem");
            this.beginToolStripMenuItem.Click += new System.EventHandler(this.beginToolStripMenuItem_Click);
            // 
            // endToolStripMenuItem
            // 
            this.endToolStripMenuItem.Name = "endToolStripMenuItem";
            resources.ApplyResources(this.endToolStripMenuItem, "endToolStripMenuItem");
            this.endToolStripMenuItem.Click += new System.EventHandler(this.endToolStripMenuItem_Click);
            // 
            // toolStripMenuItem7
            // 
            this.toolStripMenuItem7.Name = "toolStripMenuItem7";
            resources.ApplyResources(this.toolStripMenuItem7, "toolStripMenuItem7");
            // 
            // statusToolStripMenuItem
            // 
            this.statusToolStripMenuItem.Name = "statusToolStripMenuItem";
            resources.ApplyResources(this.statusToolStripMenuItem, "statusToolStripMenuItem");
            this.statusToolStripMenuItem.Click += new System.EventHandler(this.statusToolStripMenuItem_Click);
            // 
            // toolStripMenuItem8
            // 
            this.toolStripMenuItem8.Name = "toolStripMenuItem8";
            resources.ApplyResources(this.toolStripMenuItem8, "toolStripMenuItem8");
            // 
            // chatToolStripMenuItem
            // 
            this.chatToolStripMenuItem.Name = "chatToolStripMenuItem";
            resources.ApplyResources(this.chatToolStripMenuItem, "chatToolStripMenuItem");
            this.chatToolStripMenuItem.Click += new System.EventHandler(this.chatToolStripMenuItem_Click);
            // 
            // designToolStripMenuItem
            // 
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
            resources.ApplyResources(this.designToolStripMenuItem, "designToolStripMenuItem");
            // 
            // routesToolStripMenuItem
            // 
            this.routesToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.arrow_switch;
            this.routesToolStripMenuItem.Name = "routesToolStripMenuItem";
            resources.ApplyResources(this.routesToolStripMenuItem, "routesToolStripMenuItem");
            this.routesToolStripMenuItem.Click += new System.EventHandler(this.routesToolStripMenuItem_Click);
            // 
            // flankingToolStripMenuItem
            // 
            this.flankingToolStripMenuItem.Name = "flankingToolStripMenuItem";
            resources.ApplyResources(this.flankingToolStripMenuItem, "flankingToolStripMenuItem");
            this.flankingToolStripMenuItem.Click += new System.EventHandler(this.flankingToolStripMenuItem_Click);
            // 
            // checkRoutesToolStripMenuItem
            // 
            this.checkRoutesToolStripMenuItem.Name = "checkRoutesToolStripMenuItem";
            resources.ApplyResources(this.checkRoutesToolStripMenuItem, "checkRoutesToolStripMenuItem");
            this.checkRoutesToolStripMenuItem.Click += new System.EventHandler(this.checkRoutesToolStripMenuItem_Click);
            // 
            // routeStuffToolStripMenuItem
            // 
            this.routeStuffToolStripMenuItem.Name = "routeStuffToolStripMenuItem";
            resources.ApplyResources(this.routeStuffToolStripMenuItem, "routeStuffToolStripMenuItem");
            this.routeStuffToolStripMenuItem.Click += new System.EventHandler(this.routeStuffToolStripMenuItem_Click);
            // 
            // toolStripMenuItem18
            // 
            this.toolStripMenuItem18.Name = "toolStripMenuItem18";
            resources.ApplyResources(this.toolStripMenuItem18, "toolStripMenuItem18");
            this.toolStripMenuItem18.Click += new System.EventHandler(this.toolStripMenuItem18_Click);
            // 
            // toolStripMenuItem21
            // 
            this.toolStripMenuItem21.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.allToolStripMenuItem,
            this.toolStripMenuItem22,
            this.rightToolStripMenuItem});
            this.toolStripMenuItem21.Name = "toolStripMenuItem21";
            resources.ApplyResources(this.toolStripMenuItem21, "toolStripMenuItem21");
            this.toolStripMenuItem21.Click += new System.EventHandler(this.toolStripMenuItem21_Click);
            // 
            // allToolStripMenuItem
            // 
            this.allToolStripMenuItem.Name = "allToolStripMenuItem";
            resources.ApplyResources(this.allToolStripMenuItem, "allToolStripMenuItem");
            this.allToolStripMenuItem.Click += new System.EventHandler(this.allToolStripMenuItem_Click);
            // 
            // toolStripMenuItem22
            // 
            this.toolStripMenuItem22.Name = "toolStripMenuItem22";
            resources.ApplyResources(this.toolStripMenuItem22, "toolStripMenuItem22");
            this.toolStripMenuItem22.Click += new System.EventHandler(this.toolStripMenuItem22_Click);
            // 
            // rightToolStripMenuItem
            // 
            this.rightToolStripMenuItem.Name = "rightToolStripMenuItem";
            resources.ApplyResources(this.rightToolStripMenuItem, "rightToolStripMenuItem");
            this.rightToolStripMenuItem.Click += new System.EventHandler(this.rightToolStripMenuItem_Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            resources.ApplyResources(this.toolStripMenuItem5, "toolStripMenuItem5");
            // 
            // viewDataToolStripMenuItem
            // 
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
            this.logicalGroupsToolStripMenuItem,
            this.tileDataToolStripMenuItem});
            this.viewDataToolStripMenuItem.Name = "viewDataToolStripMenuItem";
            resources.ApplyResources(this.viewDataToolStripMenuItem, "viewDataToolStripMenuItem");
            // 
            // simulationToolStripMenuItem1
            // 
            this.simulationToolStripMenuItem1.Name = "simulationToolStripMenuItem1";
            resources.ApplyResources(this.simulationToolStripMenuItem1, "simulationToolStripMenuItem1");
            this.simulationToolStripMenuItem1.Click += new System.EventHandler(this.simulationToolStripMenuItem1_Click);
            // 
            // routesToolStripMenuItem1
            // 
            this.routesToolStripMenuItem1.Name = "routesToolStripMenuItem1";
            resources.ApplyResources(this.routesToolStripMenuItem1, "routesToolStripMenuItem1");
            this.routesToolStripMenuItem1.Click += new System.EventHandler(this.routesToolStripMenuItem1_Click);
            // 
            // switchesToolStripMenuItem
            // 
            this.switchesToolStripMenuItem.Name = "switchesToolStripMenuItem";
            resources.ApplyResources(this.switchesToolStripMenuItem, "switchesToolStripMenuItem");
            this.switchesToolStripMenuItem.Click += new System.EventHandler(this.switchesToolStripMenuItem_Click);
            // 
            // startButtonsToolStripMenuItem
            // 
            this.startButtonsToolStripMenuItem.Name = "startButtonsToolStripMenuItem";
            resources.ApplyResources(this.startButtonsToolStripMenuItem, "startButtonsToolStripMenuItem");
            this.startButtonsToolStripMenuItem.Click += new System.EventHandler(this.startButtonsToolStripMenuItem_Click);
            // 
            // switchkeysToolStripMenuItem
            // 
            this.switchkeysToolStripMenuItem.Name = "switchkeysToolStripMenuItem";
            resources.ApplyResources(this.switchkeysToolStripMenuItem, "switchkeysToolStripMenuItem");
            this.switchkeysToolStripMenuItem.Click += new System.EventHandler(this.switchkeysToolStripMenuItem_Click);
            // 
            // tracksToolStripMenuItem
            // 
            this.tracksToolStripMenuItem.Name = "tracksToolStripMenuItem";
            resources.ApplyResources(this.tracksToolStripMenuItem, "tracksToolStripMenuItem");
            this.tracksToolStripMenuItem.Click += new System.EventHandler(this.tracksToolStripMenuItem_Click);
            // 
            // blocksToolStripMenuItem
            // 
            this.blocksToolStripMenuItem.Name = "blocksToolStripMenuItem";
            resources.ApplyResources(this.blocksToolStripMenuItem, "blocksToolStripMenuItem");
            this.blocksToolStripMenuItem.Click += new System.EventHandler(this.blocksToolStripMenuItem_Click);
            // 
            // automaticBlocksToolStripMenuItem
            // 
            this.automaticBlocksToolStripMenuItem.Name = "automaticBlocksToolStripMenuItem";
            resources.ApplyResources(this.automaticBlocksToolStripMenuItem, "automaticBlocksToolStripMenuItem");
            this.automaticBlocksToolStripMenuItem.Click += new System.EventHandler(this.automaticBlocksToolStripMenuItem_Click);
            // 
            // announcementButtonsToolStripMenuItem
            // 
            this.announcementButtonsToolStripMenuItem.Name = "announcementButtonsToolStripMenuItem";
            resources.ApplyResources(this.announcementButtonsToolStripMenuItem, "announcementButtonsToolStripMenuItem");
            this.announcementButtonsToolStripMenuItem.Click += new System.EventHandler(this.announcementButtonsToolStripMenuItem_Click);
            // 
            // catenaryGroupsToolStripMenuItem
            // 
            this.catenaryGroupsToolStripMenuItem.Name = "catenaryGroupsToolStripMenuItem";
            resources.ApplyResources(this.catenaryGroupsToolStripMenuItem, "catenaryGroupsToolStripMenuItem");
            this.catenaryGroupsToolStripMenuItem.Click += new System.EventHandler(this.catenaryGroupsToolStripMenuItem_Click);
            // 
            // catenarySUPERGroupsToolStripMenuItem
            // 
            this.catenarySUPERGroupsToolStripMenuItem.Name = "catenarySUPERGroupsToolStripMenuItem";
            resources.ApplyResources(this.catenarySUPERGroupsToolStripMenuItem, "catenarySUPERGroupsToolStripMenuItem");
            // 
            // spurToolStripMenuItem
            // 
            this.spurToolStripMenuItem.Name = "spurToolStripMenuItem";
            resources.ApplyResources(this.spurToolStripMenuItem, "spurToolStripMenuItem");
            this.spurToolStripMenuItem.Click += new System.EventHandler(this.spurToolStripMenuItem_Click);
            // 
            // stacksToolStripMenuItem
            // 
            this.stacksToolStripMenuItem.Name = "stacksToolStripMenuItem";
            resources.ApplyResources(this.stacksToolStripMenuItem, "stacksToolStripMenuItem");
            this.stacksToolStripMenuItem.Click += new System.EventHandler(this.stacksToolStripMenuItem_Click);
            // 
            // networkStacksToolStripMenuItem
            // 
            this.networkStacksToolStripMenuItem.Name = "networkStacksToolStripMenuItem";
            resources.ApplyResources(this.networkStacksToolStripMenuItem, "networkStacksToolStripMenuItem");
            this.networkStacksToolStripMenuItem.Click += new System.EventHandler(this.networkStacksToolStripMenuItem_Click);
            // 
            // commSystemToolStripMenuItem
            // 
            this.commSystemToolStripMenuItem.Name = "commSystemToolStripMenuItem";
            resources.ApplyResources(this.commSystemToolStripMenuItem, "commSystemToolStripMenuItem");
            this.commSystemToolStripMenuItem.Click += new System.EventHandler(this.commSystemToolStripMenuItem_Click);
            // 
            // rRCrossingsToolStripMenuItem
            // 
            this.rRCrossingsToolStripMenuItem.Name = "rRCrossingsToolStripMenuItem";
            resources.ApplyResources(this.rRCrossingsToolStripMenuItem, "rRCrossingsToolStripMenuItem");
            this.rRCrossingsToolStripMenuItem.Click += new System.EventHandler(this.rRCrossingsToolStripMenuItem_Click);
            // 
            // mFBSignalsToolStripMenuItem
            // 
            this.mFBSignalsToolStripMenuItem.Name = "mFBSignalsToolStripMenuItem";
            resources.ApplyResources(this.mFBSignalsToolStripMenuItem, "mFBSignalsToolStripMenuItem");
            this.mFBSignalsToolStripMenuItem.Click += new System.EventHandler(this.mFBSignalsToolStripMenuItem_Click);
            // 
            // freeShuntingRegionsToolStripMenuItem
            // 
            this.freeShuntingRegionsToolStripMenuItem.Name = "freeShuntingRegionsToolStripMenuItem";
            resources.ApplyResources(this.freeShuntingRegionsToolStripMenuItem, "freeShuntingRegionsToolStripMenuItem");
            this.freeShuntingRegionsToolStripMenuItem.Click += new System.EventHandler(this.freeShuntingRegionsToolStripMenuItem_Click);
            // 
            // bridgesToolStripMenuItem
            // 
            this.bridgesToolStripMenuItem.Name = "bridgesToolStripMenuItem";
            resources.ApplyResources(this.bridgesToolStripMenuItem, "bridgesToolStripMenuItem");
            this.bridgesToolStripMenuItem.Click += new System.EventHandler(this.bridgesToolStripMenuItem_Click);
            // 
            // bridgeGroupsToolStripMenuItem
            // 
            this.bridgeGroupsToolStripMenuItem.Name = "bridgeGroupsToolStripMenuItem";
            resources.ApplyResources(this.bridgeGroupsToolStripMenuItem, "bridgeGroupsToolStripMenuItem");
            this.bridgeGroupsToolStripMenuItem.Click += new System.EventHandler(this.bridgeGroupsToolStripMenuItem_Click);
            // 
            // bridgeEventsToolStripMenuItem
            // 
            this.bridgeEventsToolStripMenuItem.Name = "bridgeEventsToolStripMenuItem";
            resources.ApplyResources(this.bridgeEventsToolStripMenuItem, "bridgeEventsToolStripMenuItem");
            this.bridgeEventsToolStripMenuItem.Click += new System.EventHandler(this.bridgeEventsToolStripMenuItem_Click);
            // 
            // neighboursMenuItem
            // 
            this.neighboursMenuItem.Name = "neighboursMenuItem";
            resources.ApplyResources(this.neighboursMenuItem, "neighboursMenuItem");
            this.neighboursMenuItem.Click += new System.EventHandler(this.neighboursMenuItem_Click);
            // 
            // logicalGroupsToolStripMenuItem
            // 
            this.logicalGroupsToolStripMenuItem.Name = "logicalGroupsToolStripMenuItem";
            resources.ApplyResources(this.logicalGroupsToolStripMenuItem, "logicalGroupsToolStripMenuItem");
            this.logicalGroupsToolStripMenuItem.Click += new System.EventHandler(this.logicalGroupsToolStripMenuItem_Click);
            // 
            // tileDataToolStripMenuItem
            // 
            this.tileDataToolStripMenuItem.Name = "tileDataToolStripMenuItem";
            resources.ApplyResources(this.tileDataToolStripMenuItem, "tileDataToolStripMenuItem");
            this.tileDataToolStripMenuItem.Click += new System.EventHandler(this.tileDataToolStripMenuItem_Click);
            // 
            // consoleToolStripMenuItem
            // 
            this.consoleToolStripMenuItem.Name = "consoleToolStripMenuItem";
            resources.ApplyResources(this.consoleToolStripMenuItem, "consoleToolStripMenuItem");
            this.consoleToolStripMenuItem.Click += new System.EventHandler(this.consoleToolStripMenuItem_Click);
            // 
            // conversationsToolStripMenuItem
            // 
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
            // 
            // trainWaitingAtSignalToolStripMenuItem
            // 
            this.trainWaitingAtSignalToolStripMenuItem.Name = "trainWaitingAtSignalToolStripMenuItem";
            resources.ApplyResources(this.trainWaitingAtSignalToolStripMenuItem, "trainWaitingAtSignalToolStripMenuItem");
            this.trainWaitingAtSignalToolStripMenuItem.Click += new System.EventHandler(this.trainWaitingAtSignalToolStripMenuItem_Click);
            // 
            // neighbourRequestAltTrackToolStripMenuItem
            // 
            this.neighbourRequestAltTrackToolStripMenuItem.Name = "neighbourRequestAltTrackToolStripMenuItem";
            resources.ApplyResources(this.neighbourRequestAltTrackToolStripMenuItem, "neighbourRequestAltTrackToolStripMenuItem");
            this.neighbourRequestAltTrackToolStripMenuItem.Click += new System.EventHandler(this.neighbourRequestAltTrackToolStripMenuItem_Click);
            // 
            // neighbourNotifiesOfDelayToolStripMenuItem
            // 
            this.neighbourNotifiesOfDelayToolStripMenuItem.Name = "neighbourNotifiesOfDelayToolStripMenuItem";
            resources.ApplyResources(this.neighbourNotifiesOfDelayToolStripMenuItem, "neighbourNotifiesOfDelayToolStripMenuItem");
            this.neighbourNotifiesOfDelayToolStripMenuItem.Click += new System.EventHandler(this.neighbourNotifiesOfDelayToolStripMenuItem_Click);
            // 
            // neighbouToolStripMenuItem
            // 
            this.neighbouToolStripMenuItem.Name = "neighbouToolStripMenuItem";
            resources.ApplyResources(this.neighbouToolStripMenuItem, "neighbouToolStripMenuItem");
            this.neighbouToolStripMenuItem.Click += new System.EventHandler(this.neighbouToolStripMenuItem_Click);
            // 
            // neighbourRequestsDirChangeToolStripMenuItem
            // 
            this.neighbourRequestsDirChangeToolStripMenuItem.Name = "neighbourRequestsDirChangeToolStripMenuItem";
            resources.ApplyResources(this.neighbourRequestsDirChangeToolStripMenuItem, "neighbourRequestsDirChangeToolStripMenuItem");
            this.neighbourRequestsDirChangeToolStripMenuItem.Click += new System.EventHandler(this.neighbourRequestsDirChangeToolStripMenuItem_Click);
            // 
            // greaserRequestsSwitchThrownToolStripMenuItem
            // 
            this.greaserRequestsSwitchThrownToolStripMenuItem.Name = "greaserRequestsSwitchThrownToolStripMenuItem";
            resources.ApplyResources(this.greaserRequestsSwitchThrownToolStripMenuItem, "greaserRequestsSwitchThrownToolStripMenuItem");
            // 
            // requestStartOfPossessionToolStripMenuItem
            // 
            this.requestStartOfPossessionToolStripMenuItem.Name = "requestStartOfPossessionToolStripMenuItem";
            resources.ApplyResources(this.requestStartOfPossessionToolStripMenuItem, "requestStartOfPossessionToolStripMenuItem");
            // 
            // notifyEndOfPossessionToolStripMenuItem
            // 
            this.notifyEndOfPossessionToolStripMenuItem.Name = "notifyEndOfPossessionToolStripMenuItem";
            resources.ApplyResources(this.notifyEndOfPossessionToolStripMenuItem, "notifyEndOfPossessionToolStripMenuItem");
            // 
            // requestStartOfCatenaryEarthingToolStripMenuItem
            // 
            this.requestStartOfCatenaryEarthingToolStripMenuItem.Name = "requestStartOfCatenaryEarthingToolStripMenuItem";
            resources.ApplyResources(this.requestStartOfCatenaryEarthingToolStripMenuItem, "requestStartOfCatenaryEarthingToolStripMenuItem");
            // 
            // notifyEndOfCatenaryEarthingToolStripMenuItem
            // 
            this.notifyEndOfCatenaryEarthingToolStripMenuItem.Name = "notifyEndOfCatenaryEarthingToolStripMenuItem";
            resources.ApplyResources(this.notifyEndOfCatenaryEarthingToolStripMenuItem, "notifyEndOfCatenaryEarthingToolStripMenuItem");
            // 
            // trackProfilesToolStripMenuItem
            // 
            this.trackProfilesToolStripMenuItem.Name = "trackProfilesToolStripMenuItem";
            resources.ApplyResources(this.trackProfilesToolStripMenuItem, "trackProfilesToolStripMenuItem");
            this.trackProfilesToolStripMenuItem.Click += new System.EventHandler(this.trackProfilesToolStripMenuItem_Click);
            // 
            // toolStripMenuItem6
            // 
            this.toolStripMenuItem6.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.severeToolStripMenuItem,
            this.warningToolStripMenuItem,
            this.acceptableToolStripMenuItem});
            this.toolStripMenuItem6.Name = "toolStripMenuItem6";
            resources.ApplyResources(this.toolStripMenuItem6, "toolStripMenuItem6");
            // 
            // severeToolStripMenuItem
            // 
            this.severeToolStripMenuItem.Name = "severeToolStripMenuItem";
            resources.ApplyResources(this.severeToolStripMenuItem, "severeToolStripMenuItem");
            // 
            // warningToolStripMenuItem
            // 
            this.warningToolStripMenuItem.Name = "warningToolStripMenuItem";
            resources.ApplyResources(this.warningToolStripMenuItem, "warningToolStripMenuItem");
            // 
            // acceptableToolStripMenuItem
            // 
            this.acceptableToolStripMenuItem.Name = "acceptableToolStripMenuItem";
            resources.ApplyResources(this.acceptableToolStripMenuItem, "acceptableToolStripMenuItem");
            // 
            // yardPowerFailureToolStripMenuItem
            // 
            this.yardPowerFailureToolStripMenuItem.Name = "yardPowerFailureToolStripMenuItem";
            resources.ApplyResources(this.yardPowerFailureToolStripMenuItem, "yardPowerFailureToolStripMenuItem");
            this.yardPowerFailureToolStripMenuItem.Click += new System.EventHandler(this.yardPowerFailureToolStripMenuItem_Click);
            // 
            // yardPowerResumeToolStripMenuItem
            // 
            this.yardPowerResumeToolStripMenuItem.Name = "yardPowerResumeToolStripMenuItem";
            resources.ApplyResources(this.yardPowerResumeToolStripMenuItem, "yardPowerResumeToolStripMenuItem");
            this.yardPowerResumeToolStripMenuItem.Click += new System.EventHandler(this.yardPowerResumeToolStripMenuItem_Click);
            // 
            // commSystemTestsToolStripMenuItem
            // 
            this.commSystemTestsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.runBasicTestToolStripMenuItem,
            this.callRedCapToolStripMenuItem});
            this.commSystemTestsToolStripMenuItem.Name = "commSystemTestsToolStripMenuItem";
            resources.ApplyResources(this.commSystemTestsToolStripMenuItem, "commSystemTestsToolStripMenuItem");
            // 
            // runBasicTestToolStripMenuItem
            // 
            this.runBasicTestToolStripMenuItem.Name = "runBasicTestToolStripMenuItem";
            resources.ApplyResources(this.runBasicTestToolStripMenuItem, "runBasicTestToolStripMenuItem");
            this.runBasicTestToolStripMenuItem.Click += new System.EventHandler(this.runBasicTestToolStripMenuItem_Click);
            // 
            // callRedCapToolStripMenuItem
            // 
            this.callRedCapToolStripMenuItem.Name = "callRedCapToolStripMenuItem";
            resources.ApplyResources(this.callRedCapToolStripMenuItem, "callRedCapToolStripMenuItem");
            this.callRedCapToolStripMenuItem.Click += new System.EventHandler(this.callRedCapToolStripMenuItem_Click);
            // 
            // moreStuffToolStripMenuItem
            // 
            this.moreStuffToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.bridgeOverviewToolStripMenuItem,
            this.bridgeScheduleToolStripMenuItem,
            this.darkTerritoryUIToolStripMenuItem,
            this.manualRouteSettingToolStripMenuItem,
            this.timeJumpToolStripMenuItem,
            this.sDLTestToolStripMenuItem,
            this.consolePanelTestToolStripMenuItem,
            this.groupButtonsToolStripMenuItem,
            this.toggleObserverMDIToolStripMenuItem,
            this.x5TestToolStripMenuItem,
            this.getPluginTileDataToolStripMenuItem,
            this.magnetsToXMLMenuItem,
            this.collarsToXMLMenuItem,
            this.trackDescXMLToolStripMenuItem,
            this.lockedItemsToXMLMenuItem,
            this.toolStripMenuItem26,
            this.routeAnalysisToolStripMenuItem});
            this.moreStuffToolStripMenuItem.Name = "moreStuffToolStripMenuItem";
            resources.ApplyResources(this.moreStuffToolStripMenuItem, "moreStuffToolStripMenuItem");
            // 
            // bridgeOverviewToolStripMenuItem
            // 
            this.bridgeOverviewToolStripMenuItem.Name = "bridgeOverviewToolStripMenuItem";
            resources.ApplyResources(this.bridgeOverviewToolStripMenuItem, "bridgeOverviewToolStripMenuItem");
            this.bridgeOverviewToolStripMenuItem.Click += new System.EventHandler(this.bridgeOverviewToolStripMenuItem_Click);
            // 
            // bridgeScheduleToolStripMenuItem
            // 
            this.bridgeScheduleToolStripMenuItem.Name = "bridgeScheduleToolStripMenuItem";
            resources.ApplyResources(this.bridgeScheduleToolStripMenuItem, "bridgeScheduleToolStripMenuItem");
            this.bridgeScheduleToolStripMenuItem.Click += new System.EventHandler(this.bridgeScheduleToolStripMenuItem_Click);
            // 
            // darkTerritoryUIToolStripMenuItem
            // 
            this.darkTerritoryUIToolStripMenuItem.Name = "darkTerritoryUIToolStripMenuItem";
            resources.ApplyResources(this.darkTerritoryUIToolStripMenuItem, "darkTerritoryUIToolStripMenuItem");
            this.darkTerritoryUIToolStripMenuItem.Click += new System.EventHandler(this.darkTerritoryUIToolStripMenuItem_Click);
            // 
            // manualRouteSettingToolStripMenuItem
            // 
            this.manualRouteSettingToolStripMenuItem.Name = "manualRouteSettingToolStripMenuItem";
            resources.ApplyResources(this.manualRouteSettingToolStripMenuItem, "manualRouteSettingToolStripMenuItem");
            this.manualRouteSettingToolStripMenuItem.Click += new System.EventHandler(this.manualRouteSettingToolStripMenuItem_Click);
            // 
            // timeJumpToolStripMenuItem
            // 
            this.timeJumpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.minuteToolStripMenuItem,
            this.minutesToolStripMenuItem,
            this.hourToolStripMenuItem,
            this.hoursToolStripMenuItem,
            this.hoursToolStripMenuItem1,
            this.hoursToolStripMenuItem3});
            this.timeJumpToolStripMenuItem.Name = "timeJumpToolStripMenuItem";
            resources.ApplyResources(this.timeJumpToolStripMenuItem, "timeJumpToolStripMenuItem");
            // 
            // minuteToolStripMenuItem
            // 
            this.minuteToolStripMenuItem.Name = "minuteToolStripMenuItem";
            resources.ApplyResources(this.minuteToolStripMenuItem, "minuteToolStripMenuItem");
            this.minuteToolStripMenuItem.Click += new System.EventHandler(this.minuteToolStripMenuItem_Click);
            // 
            // minutesToolStripMenuItem
            // 
            this.minutesToolStripMenuItem.Name = "minutesToolStripMenuItem";
            resources.ApplyResources(this.minutesToolStripMenuItem, "minutesToolStripMenuItem");
            this.minutesToolStripMenuItem.Click += new System.EventHandler(this.minutesToolStripMenuItem_Click);
            // 
            // hourToolStripMenuItem
            // 
            this.hourToolStripMenuItem.Name = "hourToolStripMenuItem";
            resources.ApplyResources(this.hourToolStripMenuItem, "hourToolStripMenuItem");
            this.hourToolStripMenuItem.Click += new System.EventHandler(this.hourToolStripMenuItem_Click);
            // 
            // hoursToolStripMenuItem
            // 
            this.hoursToolStripMenuItem.Name = "hoursToolStripMenuItem";
            resources.ApplyResources(this.hoursToolStripMenuItem, "hoursToolStripMenuItem");
            this.hoursToolStripMenuItem.Click += new System.EventHandler(this.hoursToolStripMenuItem_Click);
            // 
            // hoursToolStripMenuItem1
            // 
            this.hoursToolStripMenuItem1.Name = "hoursToolStripMenuItem1";
            resources.ApplyResources(this.hoursToolStripMenuItem1, "hoursToolStripMenuItem1");
            this.hoursToolStripMenuItem1.Click += new System.EventHandler(this.hoursToolStripMenuItem1_Click);
            // 
            // hoursToolStripMenuItem3
            // 
            this.hoursToolStripMenuItem3.Name = "hoursToolStripMenuItem3";
            resources.ApplyResources(this.hoursToolStripMenuItem3, "hoursToolStripMenuItem3");
            this.hoursToolStripMenuItem3.Click += new System.EventHandler(this.hoursToolStripMenuItem3_Click);
            // 
            // sDLTestToolStripMenuItem
            // 
            this.sDLTestToolStripMenuItem.Name = "sDLTestToolStripMenuItem";
            resources.ApplyResources(this.sDLTestToolStripMenuItem, "sDLTestToolStripMenuItem");
            this.sDLTestToolStripMenuItem.Click += new System.EventHandler(this.sDLTestToolStripMenuItem_Click);
            // 
            // groupButtonsToolStripMenuItem
            // 
            this.groupButtonsToolStripMenuItem.Name = "groupButtonsToolStripMenuItem";
            resources.ApplyResources(this.groupButtonsToolStripMenuItem, "groupButtonsToolStripMenuItem");
            this.groupButtonsToolStripMenuItem.Click += new System.EventHandler(this.groupButtonsToolStripMenuItem_Click);
            // 
            // toggleObserverMDIToolStripMenuItem
            // 
            this.toggleObserverMDIToolStripMenuItem.Name = "toggleObserverMDIToolStripMenuItem";
            resources.ApplyResources(this.toggleObserverMDIToolStripMenuItem, "toggleObserverMDIToolStripMenuItem");
            this.toggleObserverMDIToolStripMenuItem.Click += new System.EventHandler(this.toggleObserverMDIToolStripMenuItem_Click);
            // 
            // x5TestToolStripMenuItem
            // 
            this.x5TestToolStripMenuItem.Name = "x5TestToolStripMenuItem";
            resources.ApplyResources(this.x5TestToolStripMenuItem, "x5TestToolStripMenuItem");
            this.x5TestToolStripMenuItem.Click += new System.EventHandler(this.x5TestToolStripMenuItem_Click);
            // 
            // getPluginTileDataToolStripMenuItem
            // 
            this.getPluginTileDataToolStripMenuItem.Name = "getPluginTileDataToolStripMenuItem";
            resources.ApplyResources(this.getPluginTileDataToolStripMenuItem, "getPluginTileDataToolStripMenuItem");
            this.getPluginTileDataToolStripMenuItem.Click += new System.EventHandler(this.getPluginTileDataToolStripMenuItem_Click);
            // 
            // magnetsToXMLMenuItem
            // 
            this.magnetsToXMLMenuItem.Name = "magnetsToXMLMenuItem";
            resources.ApplyResources(this.magnetsToXMLMenuItem, "magnetsToXMLMenuItem");
            this.magnetsToXMLMenuItem.Click += new System.EventHandler(this.magnetsToXMLMenuItem_Click);
            // 
            // collarsToXMLMenuItem
            // 
            this.collarsToXMLMenuItem.Name = "collarsToXMLMenuItem";
            resources.ApplyResources(this.collarsToXMLMenuItem, "collarsToXMLMenuItem");
            this.collarsToXMLMenuItem.Click += new System.EventHandler(this.collarsToXMLMenuItem_Click);
            // 
            // trackDescXMLToolStripMenuItem
            // 
            this.trackDescXMLToolStripMenuItem.Name = "trackDescXMLToolStripMenuItem";
            resources.ApplyResources(this.trackDescXMLToolStripMenuItem, "trackDescXMLToolStripMenuItem");
            this.trackDescXMLToolStripMenuItem.Click += new System.EventHandler(this.trackDescXMLToolStripMenuItem_Click);
            // 
            // lockedItemsToXMLMenuItem
            // 
            this.lockedItemsToXMLMenuItem.Name = "lockedItemsToXMLMenuItem";
            resources.ApplyResources(this.lockedItemsToXMLMenuItem, "lockedItemsToXMLMenuItem");
            this.lockedItemsToXMLMenuItem.Click += new System.EventHandler(this.lockedItemsToXMLMenuItem_Click);
            // 
            // toolStripMenuItem26
            // 
            this.toolStripMenuItem26.Name = "toolStripMenuItem26";
            resources.ApplyResources(this.toolStripMenuItem26, "toolStripMenuItem26");
            // 
            // routeAnalysisToolStripMenuItem
            // 
            resources.ApplyResources(this.routeAnalysisToolStripMenuItem, "routeAnalysisToolStripMenuItem");
            this.routeAnalysisToolStripMenuItem.Name = "routeAnalysisToolStripMenuItem";
            this.routeAnalysisToolStripMenuItem.Click += new System.EventHandler(this.routeAnalysisToolStripMenuItem_Click);
            // 
            // toolStripMenuItem9
            // 
            this.toolStripMenuItem9.Name = "toolStripMenuItem9";
            resources.ApplyResources(this.toolStripMenuItem9, "toolStripMenuItem9");
            // 
            // diagnosticsToolStripMenuItem
            // 
            this.diagnosticsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.languageTranslationsToolStripMenuItem,
            this.conversationTranslationsToolStripMenuItem});
            this.diagnosticsToolStripMenuItem.Name = "diagnosticsToolStripMenuItem";
            resources.ApplyResources(this.diagnosticsToolStripMenuItem, "diagnosticsToolStripMenuItem");
            // 
            // languageTranslationsToolStripMenuItem
            // 
            this.languageTranslationsToolStripMenuItem.Name = "languageTranslationsToolStripMenuItem";
            resources.ApplyResources(this.languageTranslationsToolStripMenuItem, "languageTranslationsToolStripMenuItem");
            this.languageTranslationsToolStripMenuItem.Click += new System.EventHandler(this.languageTranslationsToolStripMenuItem_Click);
            // 
            // conversationTranslationsToolStripMenuItem
            // 
            this.conversationTranslationsToolStripMenuItem.Name = "conversationTranslationsToolStripMenuItem";
            resources.ApplyResources(this.conversationTranslationsToolStripMenuItem, "conversationTranslationsToolStripMenuItem");
            this.conversationTranslationsToolStripMenuItem.Click += new System.EventHandler(this.conversationTranslationsToolStripMenuItem_Click);
            // 
            // prespawnLogToolStripMenuItem
            // 
            this.prespawnLogToolStripMenuItem.Name = "prespawnLogToolStripMenuItem";
            resources.ApplyResources(this.prespawnLogToolStripMenuItem, "prespawnLogToolStripMenuItem");
            this.prespawnLogToolStripMenuItem.Click += new System.EventHandler(this.prespawnLogToolStripMenuItem_Click);
            // 
            // toolStripMenuItem10
            // 
            this.toolStripMenuItem10.Name = "toolStripMenuItem10";
            resources.ApplyResources(this.toolStripMenuItem10, "toolStripMenuItem10");
            // 
            // steamWhistleTestToolStripMenuItem
            // 
            this.steamWhistleTestToolStripMenuItem.Name = "steamWhistleTestToolStripMenuItem";
            resources.ApplyResources(this.steamWhistleTestToolStripMenuItem, "steamWhistleTestToolStripMenuItem");
            this.steamWhistleTestToolStripMenuItem.Click += new System.EventHandler(this.steamWhistleTestToolStripMenuItem_Click);
            // 
            // timetableDiagnosticsToolStripMenuItem
            // 
            this.timetableDiagnosticsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.analyzeConflictsToolStripMenuItem});
            this.timetableDiagnosticsToolStripMenuItem.Name = "timetableDiagnosticsToolStripMenuItem";
            resources.ApplyResources(this.timetableDiagnosticsToolStripMenuItem, "timetableDiagnosticsToolStripMenuItem");
            // 
            // analyzeConflictsToolStripMenuItem
            // 
            this.analyzeConflictsToolStripMenuItem.Name = "analyzeConflictsToolStripMenuItem";
            resources.ApplyResources(this.analyzeConflictsToolStripMenuItem, "analyzeConflictsToolStripMenuItem");
            this.analyzeConflictsToolStripMenuItem.Click += new System.EventHandler(this.analyzeConflictsToolStripMenuItem_Click);
            // 
            // toolStripMenuItem12
            // 
            this.toolStripMenuItem12.Name = "toolStripMenuItem12";
            resources.ApplyResources(this.toolStripMenuItem12, "toolStripMenuItem12");
            // 
            // prototypeVectorLayoutToolStripMenuItem
            // 
            this.prototypeVectorLayoutToolStripMenuItem.Name = "prototypeVectorLayoutToolStripMenuItem";
            resources.ApplyResources(this.prototypeVectorLayoutToolStripMenuItem, "prototypeVectorLayoutToolStripMenuItem");
            this.prototypeVectorLayoutToolStripMenuItem.Click += new System.EventHandler(this.prototypeVectorLayoutToolStripMenuItem_Click);
            // 
            // prototypeSpeecGaugeToolStripMenuItem
            // 
            this.prototypeSpeecGaugeToolStripMenuItem.Name = "prototypeSpeecGaugeToolStripMenuItem";
            resources.ApplyResources(this.prototypeSpeecGaugeToolStripMenuItem, "prototypeSpeecGaugeToolStripMenuItem");
            this.prototypeSpeecGaugeToolStripMenuItem.Click += new System.EventHandler(this.prototypeSpeecGaugeToolStripMenuItem_Click);
            // 
            // bridgeTestingToolStripMenuItem
            // 
            this.bridgeTestingToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.closeToolStripMenuItem1,
            this.breakToolStripMenuItem,
            this.repairToolStripMenuItem});
            this.bridgeTestingToolStripMenuItem.Name = "bridgeTestingToolStripMenuItem";
            resources.ApplyResources(this.bridgeTestingToolStripMenuItem, "bridgeTestingToolStripMenuItem");
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            resources.ApplyResources(this.openToolStripMenuItem, "openToolStripMenuItem");
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // closeToolStripMenuItem1
            // 
            this.closeToolStripMenuItem1.Name = "closeToolStripMenuItem1";
            resources.ApplyResources(this.closeToolStripMenuItem1, "closeToolStripMenuItem1");
            this.closeToolStripMenuItem1.Click += new System.EventHandler(this.closeToolStripMenuItem1_Click);
            // 
            // breakToolStripMenuItem
            // 
            this.breakToolStripMenuItem.Name = "breakToolStripMenuItem";
            resources.ApplyResources(this.breakToolStripMenuItem, "breakToolStripMenuItem");
            this.breakToolStripMenuItem.Click += new System.EventHandler(this.breakToolStripMenuItem_Click);
            // 
            // repairToolStripMenuItem
            // 
            this.repairToolStripMenuItem.Name = "repairToolStripMenuItem";
            resources.ApplyResources(this.repairToolStripMenuItem, "repairToolStripMenuItem");
            this.repairToolStripMenuItem.Click += new System.EventHandler(this.repairToolStripMenuItem_Click);
            // 
            // rRCrossingTestingToolStripMenuItem
            // 
            this.rRCrossingTestingToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem1,
            this.closeToolStripMenuItem2});
            this.rRCrossingTestingToolStripMenuItem.Name = "rRCrossingTestingToolStripMenuItem";
            resources.ApplyResources(this.rRCrossingTestingToolStripMenuItem, "rRCrossingTestingToolStripMenuItem");
            // 
            // openToolStripMenuItem1
            // 
            this.openToolStripMenuItem1.Name = "openToolStripMenuItem1";
            resources.ApplyResources(this.openToolStripMenuItem1, "openToolStripMenuItem1");
            this.openToolStripMenuItem1.Click += new System.EventHandler(this.openToolStripMenuItem1_Click);
            // 
            // closeToolStripMenuItem2
            // 
            this.closeToolStripMenuItem2.Name = "closeToolStripMenuItem2";
            resources.ApplyResources(this.closeToolStripMenuItem2, "closeToolStripMenuItem2");
            this.closeToolStripMenuItem2.Click += new System.EventHandler(this.closeToolStripMenuItem2_Click);
            // 
            // freeShuntingTestingToolStripMenuItem
            // 
            this.freeShuntingTestingToolStripMenuItem.Name = "freeShuntingTestingToolStripMenuItem";
            resources.ApplyResources(this.freeShuntingTestingToolStripMenuItem, "freeShuntingTestingToolStripMenuItem");
            this.freeShuntingTestingToolStripMenuItem.Click += new System.EventHandler(this.freeShuntingTestingToolStripMenuItem_Click);
            // 
            // rRCrossingViewerToolStripMenuItem
            // 
            this.rRCrossingViewerToolStripMenuItem.Name = "rRCrossingViewerToolStripMenuItem";
            resources.ApplyResources(this.rRCrossingViewerToolStripMenuItem, "rRCrossingViewerToolStripMenuItem");
            this.rRCrossingViewerToolStripMenuItem.Click += new System.EventHandler(this.rRCrossingViewerToolStripMenuItem_Click);
            // 
            // platformAnnouncementsToolStripMenuItem
            // 
            this.platformAnnouncementsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem15});
            this.platformAnnouncementsToolStripMenuItem.Name = "platformAnnouncementsToolStripMenuItem";
            resources.ApplyResources(this.platformAnnouncementsToolStripMenuItem, "platformAnnouncementsToolStripMenuItem");
            // 
            // toolStripMenuItem15
            // 
            this.toolStripMenuItem15.Name = "toolStripMenuItem15";
            resources.ApplyResources(this.toolStripMenuItem15, "toolStripMenuItem15");
            this.toolStripMenuItem15.Click += new System.EventHandler(this.toolStripMenuItem15_Click);
            // 
            // platformScrollTestToolStripMenuItem
            // 
            this.platformScrollTestToolStripMenuItem.Name = "platformScrollTestToolStripMenuItem";
            resources.ApplyResources(this.platformScrollTestToolStripMenuItem, "platformScrollTestToolStripMenuItem");
            this.platformScrollTestToolStripMenuItem.Click += new System.EventHandler(this.platformScrollTestToolStripMenuItem_Click);
            // 
            // greasingClipboardHelperToolStripMenuItem
            // 
            this.greasingClipboardHelperToolStripMenuItem.Name = "greasingClipboardHelperToolStripMenuItem";
            resources.ApplyResources(this.greasingClipboardHelperToolStripMenuItem, "greasingClipboardHelperToolStripMenuItem");
            this.greasingClipboardHelperToolStripMenuItem.Click += new System.EventHandler(this.greasingClipboardHelperToolStripMenuItem_Click);
            // 
            // writtenOrderTestToolStripMenuItem
            // 
            this.writtenOrderTestToolStripMenuItem.Name = "writtenOrderTestToolStripMenuItem";
            resources.ApplyResources(this.writtenOrderTestToolStripMenuItem, "writtenOrderTestToolStripMenuItem");
            this.writtenOrderTestToolStripMenuItem.Click += new System.EventHandler(this.writtenOrderTestToolStripMenuItem_Click);
            // 
            // rRCrossingIncidentTestsToolStripMenuItem
            // 
            this.rRCrossingIncidentTestsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.supervisorOnSiteToolStripMenuItem,
            this.supervisorCompleteToolStripMenuItem});
            this.rRCrossingIncidentTestsToolStripMenuItem.Name = "rRCrossingIncidentTestsToolStripMenuItem";
            resources.ApplyResources(this.rRCrossingIncidentTestsToolStripMenuItem, "rRCrossingIncidentTestsToolStripMenuItem");
            // 
            // supervisorOnSiteToolStripMenuItem
            // 
            this.supervisorOnSiteToolStripMenuItem.Name = "supervisorOnSiteToolStripMenuItem";
            resources.ApplyResources(this.supervisorOnSiteToolStripMenuItem, "supervisorOnSiteToolStripMenuItem");
            this.supervisorOnSiteToolStripMenuItem.Click += new System.EventHandler(this.supervisorOnSiteToolStripMenuItem_Click);
            // 
            // supervisorCompleteToolStripMenuItem
            // 
            this.supervisorCompleteToolStripMenuItem.Name = "supervisorCompleteToolStripMenuItem";
            resources.ApplyResources(this.supervisorCompleteToolStripMenuItem, "supervisorCompleteToolStripMenuItem");
            this.supervisorCompleteToolStripMenuItem.Click += new System.EventHandler(this.supervisorCompleteToolStripMenuItem_Click);
            // 
            // codeAnalysisToolStripMenuItem
            // 
            this.codeAnalysisToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.printOutAllTypesToolStripMenuItem});
            this.codeAnalysisToolStripMenuItem.Name = "codeAnalysisToolStripMenuItem";
            resources.ApplyResources(this.codeAnalysisToolStripMenuItem, "codeAnalysisToolStripMenuItem");
            // 
            // printOutAllTypesToolStripMenuItem
            // 
            this.printOutAllTypesToolStripMenuItem.Name = "printOutAllTypesToolStripMenuItem";
            resources.ApplyResources(this.printOutAllTypesToolStripMenuItem, "printOutAllTypesToolStripMenuItem");
            this.printOutAllTypesToolStripMenuItem.Click += new System.EventHandler(this.printOutAllTypesToolStripMenuItem_Click);
            // 
            // trainPrintoutToolStripMenuItem
            // 
            this.trainPrintoutToolStripMenuItem.Name = "trainPrintoutToolStripMenuItem";
            resources.ApplyResources(this.trainPrintoutToolStripMenuItem, "trainPrintoutToolStripMenuItem");
            this.trainPrintoutToolStripMenuItem.Click += new System.EventHandler(this.trainPrintoutToolStripMenuItem_Click);
            // 
            // switchBMPDumpToolStripMenuItem
            // 
            this.switchBMPDumpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.switchesToolStripMenuItem1,
            this.endbuttonsToolStripMenuItem});
            this.switchBMPDumpToolStripMenuItem.Name = "switchBMPDumpToolStripMenuItem";
            resources.ApplyResources(this.switchBMPDumpToolStripMenuItem, "switchBMPDumpToolStripMenuItem");
            this.switchBMPDumpToolStripMenuItem.Click += new System.EventHandler(this.switchBMPDumpToolStripMenuItem_Click);
            // 
            // switchesToolStripMenuItem1
            // 
            this.switchesToolStripMenuItem1.Name = "switchesToolStripMenuItem1";
            resources.ApplyResources(this.switchesToolStripMenuItem1, "switchesToolStripMenuItem1");
            this.switchesToolStripMenuItem1.Click += new System.EventHandler(this.switchesToolStripMenuItem1_Click);
            // 
            // endbuttonsToolStripMenuItem
            // 
            this.endbuttonsToolStripMenuItem.Name = "endbuttonsToolStripMenuItem";
            resources.ApplyResources(this.endbuttonsToolStripMenuItem, "endbuttonsToolStripMenuItem");
            this.endbuttonsToolStripMenuItem.Click += new System.EventHandler(this.endbuttonsToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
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
            // 
            // manualToolStripMenuItem
            // 
            this.manualToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.book;
            this.manualToolStripMenuItem.Name = "manualToolStripMenuItem";
            resources.ApplyResources(this.manualToolStripMenuItem, "manualToolStripMenuItem");
            this.manualToolStripMenuItem.Click += new System.EventHandler(this.manualToolStripMenuItem_Click);
            // 
            // splitter2
            // 
            this.splitter2.Name = "splitter2";
            resources.ApplyResources(this.splitter2, "splitter2");
            // 
            // checkForUpdatesToolStripMenuItem
            // 
            this.checkForUpdatesToolStripMenuItem.Name = "checkForUpdatesToolStripMenuItem";
            resources.ApplyResources(this.checkForUpdatesToolStripMenuItem, "checkForUpdatesToolStripMenuItem");
            this.checkForUpdatesToolStripMenuItem.Click += new System.EventHandler(this.checkForUpdatesToolStripMenuItem_Click);
            // 
            // enterLicenseKeyToolStripMenuItem
            // 
            this.enterLicenseKeyToolStripMenuItem.Name = "enterLicenseKeyToolStripMenuItem";
            resources.ApplyResources(this.enterLicenseKeyToolStripMenuItem, "enterLicenseKeyToolStripMenuItem");
            this.enterLicenseKeyToolStripMenuItem.Click += new System.EventHandler(this.enterLicenseKeyToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // viewNetworkLogToolStripMenuItem
            // 
            this.viewNetworkLogToolStripMenuItem.Name = "viewNetworkLogToolStripMenuItem";
            resources.ApplyResources(this.viewNetworkLogToolStripMenuItem, "viewNetworkLogToolStripMenuItem");
            this.viewNetworkLogToolStripMenuItem.Click += new System.EventHandler(this.viewNetworkLogToolStripMenuItem_Click);
            // 
            // viewSimLogToolStripMenuItem
            // 
            this.viewSimLogToolStripMenuItem.Name = "viewSimLogToolStripMenuItem";
            resources.ApplyResources(this.viewSimLogToolStripMenuItem, "viewSimLogToolStripMenuItem");
            this.viewSimLogToolStripMenuItem.Click += new System.EventHandler(this.viewSimLogToolStripMenuItem_Click);
            // 
            // toolStripMenuItem14
            // 
            this.toolStripMenuItem14.Name = "toolStripMenuItem14";
            resources.ApplyResources(this.toolStripMenuItem14, "toolStripMenuItem14");
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.information;
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            resources.ApplyResources(this.aboutToolStripMenuItem, "aboutToolStripMenuItem");
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // statusStrip1
            // 
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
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
            this.volumeLabel.BackColor = System.Drawing.SystemColors.Control;
            this.volumeLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            resources.ApplyResources(this.volumeLabel, "volumeLabel");
            this.volumeLabel.Image = global::Signals_Basic.Properties.Resources.sound;
            this.volumeLabel.Margin = new System.Windows.Forms.Padding(5, 3, 8, 2);
            this.volumeLabel.Name = "volumeLabel";
            this.volumeLabel.Click += new System.EventHandler(this.volumeLabel_Click);
            // 
            // MPStateLabel
            // 
            this.MPStateLabel.BackColor = System.Drawing.SystemColors.Control;
            this.MPStateLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.MPStateLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.MPStateLabel.Image = global::Signals_Basic.Properties.Resources.mp_icon_connected;
            resources.ApplyResources(this.MPStateLabel, "MPStateLabel");
            this.MPStateLabel.Margin = new System.Windows.Forms.Padding(0, 3, 2, 2);
            this.MPStateLabel.Name = "MPStateLabel";
            this.MPStateLabel.Click += new System.EventHandler(this.MPStateLabel_Click);
            // 
            // washroomBar
            // 
            resources.ApplyResources(this.washroomBar, "washroomBar");
            this.washroomBar.BackColor = System.Drawing.SystemColors.Control;
            this.washroomBar.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.washroomBar.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.washroomBar.Margin = new System.Windows.Forms.Padding(0, 3, -4, 2);
            this.washroomBar.Name = "washroomBar";
            this.washroomBar.Click += new System.EventHandler(this.washroomBar_Click);
            // 
            // lastSavedToolStripLabel
            // 
            this.lastSavedToolStripLabel.BackColor = System.Drawing.SystemColors.Control;
            this.lastSavedToolStripLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.lastSavedToolStripLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            resources.ApplyResources(this.lastSavedToolStripLabel, "lastSavedToolStripLabel");
            this.lastSavedToolStripLabel.Margin = new System.Windows.Forms.Padding(3, 3, 0, 2);
            this.lastSavedToolStripLabel.Name = "lastSavedToolStripLabel";
            this.lastSavedToolStripLabel.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
            // 
            // lastSavedLabel
            // 
            this.lastSavedLabel.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.lastSavedLabel, "lastSavedLabel");
            this.lastSavedLabel.Margin = new System.Windows.Forms.Padding(-6, 3, 3, 2);
            this.lastSavedLabel.Name = "lastSavedLabel";
            // 
            // speedLabel
            // 
            resources.ApplyResources(this.speedLabel, "speedLabel");
            this.speedLabel.BackColor = System.Drawing.Color.Transparent;
            this.speedLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.speedLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.speedLabel.Name = "speedLabel";
            // 
            // timeLabel
            // 
            this.timeLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(30)))), ((int)(((byte)(30)))), ((int)(((byte)(30)))));
            this.timeLabel.ForeColor = System.Drawing.Color.Coral;
            this.timeLabel.Name = "timeLabel";
            this.timeLabel.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            resources.ApplyResources(this.timeLabel, "timeLabel");
            // 
            // longDateLabel
            // 
            this.longDateLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.longDateLabel, "longDateLabel");
            this.longDateLabel.Margin = new System.Windows.Forms.Padding(8, 3, 0, 2);
            this.longDateLabel.Name = "longDateLabel";
            // 
            // riseSetLabel
            // 
            this.riseSetLabel.BackColor = System.Drawing.Color.Transparent;
            this.riseSetLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.riseSetLabel.Image = global::Signals_Basic.Properties.Resources.weather_sun;
            resources.ApplyResources(this.riseSetLabel, "riseSetLabel");
            this.riseSetLabel.Margin = new System.Windows.Forms.Padding(12, 3, 0, 2);
            this.riseSetLabel.Name = "riseSetLabel";
            this.riseSetLabel.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            // 
            // riseLabel
            // 
            this.riseLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.riseLabel, "riseLabel");
            this.riseLabel.Image = global::Signals_Basic.Properties.Resources.small_arrow_up;
            this.riseLabel.Margin = new System.Windows.Forms.Padding(2, 3, 0, 2);
            this.riseLabel.Name = "riseLabel";
            // 
            // setLabel
            // 
            this.setLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.setLabel, "setLabel");
            this.setLabel.Image = global::Signals_Basic.Properties.Resources.small_arrow_down;
            this.setLabel.Name = "setLabel";
            this.setLabel.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
            // 
            // visibilityLabel
            // 
            this.visibilityLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.visibilityLabel, "visibilityLabel");
            this.visibilityLabel.Image = global::Signals_Basic.Properties.Resources.eye;
            this.visibilityLabel.Margin = new System.Windows.Forms.Padding(5, 3, 5, 2);
            this.visibilityLabel.Name = "visibilityLabel";
            // 
            // temperatureLabel
            // 
            this.temperatureLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.temperatureLabel, "temperatureLabel");
            this.temperatureLabel.Name = "temperatureLabel";
            // 
            // spacer2
            // 
            this.spacer2.BackColor = System.Drawing.Color.Transparent;
            this.spacer2.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.spacer2.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.spacer2.Name = "spacer2";
            resources.ApplyResources(this.spacer2, "spacer2");
            // 
            // salaryLabel
            // 
            this.salaryLabel.BackColor = System.Drawing.Color.Transparent;
            this.salaryLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.salaryLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            resources.ApplyResources(this.salaryLabel, "salaryLabel");
            this.salaryLabel.Image = global::Signals_Basic.Properties.Resources.money;
            this.salaryLabel.Margin = new System.Windows.Forms.Padding(10, 3, 5, 2);
            this.salaryLabel.Name = "salaryLabel";
            this.salaryLabel.Click += new System.EventHandler(this.salaryLabel_Click);
            // 
            // routeFeedbackLabel
            // 
            this.routeFeedbackLabel.BackColor = System.Drawing.SystemColors.Control;
            this.routeFeedbackLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            resources.ApplyResources(this.routeFeedbackLabel, "routeFeedbackLabel");
            this.routeFeedbackLabel.Margin = new System.Windows.Forms.Padding(0, 3, 3, 2);
            this.routeFeedbackLabel.Name = "routeFeedbackLabel";
            // 
            // spacer
            // 
            resources.ApplyResources(this.spacer, "spacer");
            this.spacer.BackColor = System.Drawing.Color.Transparent;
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
            // consolePanelTestToolStripMenuItem
            // 
            this.consolePanelTestToolStripMenuItem.Name = "consolePanelTestToolStripMenuItem";
            resources.ApplyResources(this.consolePanelTestToolStripMenuItem, "consolePanelTestToolStripMenuItem");
            this.consolePanelTestToolStripMenuItem.Click += new System.EventHandler(this.consolePanelTestToolStripMenuItem_Click);
            // 
            // Main
            // 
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
