/*
 * Sets up a settings dialog that belongs to a Main window. Both constructors build the controls,
 * store the parent and then call InitForm. InitForm sizes the form and centres it on the parent's
 * monitor. It then pins every settings panel to the top-left corner and leaves exactly one of them
 * visible: the language panel when the flag is true, otherwise the simulation panel. Next it drops
 * the update node from the tree when the parent's keyValidated is false, and finally runs each
 * area's Init method in a fixed sequence.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.Windows.Forms;
using Common.Helpers;
using Common.UI;
using Common.Widgets;
using Common.Wrappers;


namespace Signals_Basic.Forms
{
    public partial class EditSettings : Form
    {
        /// <summary>
        /// Reads through parent on every access, so it throws a NullReferenceException until a
        /// constructor has assigned parent.
        /// </summary>
        public LocalizationAgent Loc => parent.Loc;
        const int TOOL_WRAP_LENGTH = 100;

        string tempSoundPath = "";
        SoundManager sounds;
        int currentLanguage = -1;
        int initialLanguage = -1;
        bool MainSizePosChanged = false;
        bool bypassTimetableSettings = true;

        List<EnumeratedSoundDevice> detectedDevices;

        bool loading = false;


        /// <summary>
        /// Assigned in both constructors before InitForm runs. Loc, the centring code and the
        /// update-node check all depend on it.
        /// </summary>
        Main parent;

        bool ByPassDateUpdate;
        Dictionary<string, string> expertOptionInfo;
        ColorProgressBar bar;

        IContainer components = null;
        Panel contentPanel;
        TreeView settingsTree;
        Button cancelButton;
        Button button1;
        Panel simulationPanel;
        Label label1;
        CheckBox simulationShowSettingsCheckBox;
        GroupBox timeTableGroupBox;
        Label label2;
        Button timetableBrowse;
        TextBox timetableLocationBox;
        Panel startTimePanel;
        Label label5;
        NumericUpDown minuteUpDown;
        Label label3;
        NumericUpDown hourUpDown;
        Label label4;
        Panel soundPanel;
        Label label9;
        Panel savingAndLoadingPanel;
        Label label6;
        Button browseSaveLocation;
        TextBox savelocationBox;
        Label label8;
        MonthCalendar dateTimeCalendar;
        Label label10;
        SuperTrackBar volumeBar;
        Label label7;
        ComboBox soundDevices;
        Label label11;
        Label label13;
        CheckBox muteBox;
        Label label12;
        Panel languagePanel;
        Label label19;
        Label label14;
        ComboBox languageCombo;
        Panel occurrencesPanel;
        Label label16;
        Panel irregularitiesPanel;
        Label label24;
        Label label25;
        Label label26;
        SuperTrackBar irregularitiesBar;
        Panel stationDwellingPanel;
        Label label21;
        Label label22;
        Label label23;
        SuperTrackBar stationDwellingBar;
        Panel switchGreasingPanel;
        Label label15;
        Label label17;
        Label label18;
        SuperTrackBar switchGreasingBar;
        Panel engineeringWorksPanel;
        Label label20;
        Label label27;
        Label label28;
        SuperTrackBar engineeringWorksBar;
        Label label41;
        Label label39;
        Label label40;
        Label label42;
        SuperTrackBar chanceDelaysBar;
        Label label35;
        CheckBox timetableAskWhileLoadingSimulation;
        DirectoryEntry directoryEntry1;
        TextBox DXSoundInfo;
        Label label43;
        Button test;
        Panel panel1;
        Label label44;
        Label label45;
        Label label46;
        SuperTrackBar weatherBar;
        Panel panel2;
        Label label47;
        Label label48;
        Label label49;
        SuperTrackBar extraTrainsBar;
        Label label50;
        Button timeTablePathBrowse;
        TextBox timeTablePathBox;
        Panel scenarioPanel;
        Label label30;
        Button scenarioBrowse;
        TextBox scenarioBox;
        Label label31;
        Panel expertOptionsPanel;
        CheckBox catenaryExpertCheck;
        Label label37;
        CheckBox superRouteExpertCheck;
        CheckBox trainWaitingExpertCheck;
        Panel workspacePanel;
        Label label33;
        CheckBox rememberWorkSpaceCheck;
        Button worksSpaceReset;
        PictureBox workspaceResetIcon;
        Label resetNotification;
        CheckBox lessTimetableInfoCheck;
        CheckBox trainStoppedWhileGettingOrdersCheck;
        CheckBox movementOrdersExpertCheck;
        CheckBox doNotConfirmPrepOrderDeleteCheck;
        CheckBox coopExpertCheck;
        CheckBox routeToStackExpertCheck;
        CheckBox CommunicationCompleteExpertCheck;
        CheckBox staffConfirmExpert;
        ScrollableControl scrollableControl1;
        BorderPanel expertScrollPanel;
        FlowLayoutPanel flowLayoutPanel1;
        ToolTip expertToolTip;
        CheckBox stabledTrainsExpert;
        CheckBox preSpawningExpert;
        Label expertInfo;
        Panel delaysPanel;
        CheckBox offerMovingExpertCheck;
        CheckBox turnaroundIgnoreExpertCheck;
        CheckBox communicationsAutoHideExpertCheck;
        CheckBox conversationAutoHideExpertCheck;
        CheckBox wrongLineOfferExpertCheck;
        CheckBox trainLocationExpertCheck;
        CheckBox routeSetAudibleExpert;
        CheckBox routeSetAudibleSemiExpertCheck;
        Label CatenaryOptions;
        Label label34;
        Label label38;
        Label label51;
        Label label52;
        Label label53;
        CheckBox neighbourNotifyDelayExpertCheck;
        CheckBox ringOnceExpertCheck;
        CheckBox cancelRingExpert;
        CheckBox locationStopExpertCheck;
        CheckBox callOnRouteNotAutoResetCheck;
        Panel updatePanel;
        Label label54;
        Label label60;
        CheckBox updateCheckbox;
        CheckBox pauseWhenInactiveExpertCheck;
        GroupBox groupBox2;
        Label label55;
        GroupBox groupBox1;
        Button forgetUpdates;
        Button button2;
        PictureBox forgetBox;
        Label forgetLabel;
        Panel networkPanel;
        Label label59;
        ListView networkList;
        ColumnHeader aliasColumn;
        ColumnHeader ipColumn;
        ColumnHeader portColumn;
        Button editButton;
        Button removeButton;
        Button addButton;
        Label label56;
        CheckBox tnvExpertCheck;
        CheckBox dispatcherScreenExpertCheck;
        CheckBox dispatcherScreenSwapExpertCheck;
        Label label57;
        CheckBox multiPlayerEnableCheck;
        Label label61;
        Label label62;
        NumericUpDown announceThresholdValue;
        Panel breakPanel;
        Label label81;
        PictureBox pictureBox1;
        CheckBox breaksSoundCheck;
        CheckBox breaksEnableCheck;
        Label label63;
        NumericUpDown breaksDurationUpDown;
        Label label64;
        PictureBox pictureBox2;
        CheckBox tnvAutoSwitchExpertCheck;
        Label label65;
        Label label66;
        NumericUpDown breakLengthUpDown;
        RadioButton advancedRadioButton;
        RadioButton normalRadioButton;
        Button colorButtonA;
        Label colorALabel;
        ColorDialog colorDialog;
        GroupBox breakBehaviourGroupBox;
        Button colorButtonC;
        Label colorCLabel;
        Button colorButtonB;
        Label colorBLabel;
        GroupBox breakBarAppearanceGroupBox;
        NumericUpDown numericUpDown1;
        NumericUpDown numericUpDown2;
        Label label67;
        Label label71;
        Label label72;
        Label label73;
        PictureBox gradientPictureBox;
        CheckBox conversationColourExpertCheck;
        Label label29;
        Label label32;
        Label label36;
        Label label68;
        SuperTrackBar delaySeverity;
        Panel panel3;
        Label label69;
        NumericUpDown minCheatWindowTrains;
        CheckBox RouteSetXingCloseExpertCheck;
        Label label70;
        CheckBox bloomExpertCheck;
        FlowLayoutPanel flowLayoutPanel2;
        CheckBox bloomTrackCheck;
        CheckBox bloomSignalButtonCheck;
        CheckBox bloomStopThruCheck;
        CheckBox bloomAnnButtonCheck;
        CheckBox bloomPlatformButtonCheck;
        CheckBox bloomResetButtonCheck;
        CheckBox bloomSwitchOccCheck;
        CheckBox bloomSignalLightCheck;
        CheckBox bloomABSCheck;
        CheckBox bloomGLockCheck;
        CheckBox routeAid;
        Label label74;
        Label label75;
        FlowLayoutPanel flowLayoutPanel3;
        CheckBox soundKillAnnounce;
        Label label76;
        CheckBox soundKillVCVL;
        CheckBox soundKillRRCrossingBuzzer;
        CheckBox soundKillTelerail;
        CheckBox soundKillCPZ;
        Label label77;
        CheckBox rrCrossingAlarmExpert;
        CheckBox rrCrossingCrashExpert;
        Label label78;
        CheckBox ctaExpertCheck;
        CheckBox ctaSoundExpert;
        CheckBox platformAnnounceMirrorExpert;
        CheckBox useClassicWOExpert;
        CheckBox yardMasterExpertCheck;
        Label label58;
        CheckBox ctaWindowEnabledCheck;
        Label label80;
        PictureBox workSpaceResetALLIcon;
        Label resetAllNotification;
        Button workSpaceResetALL;
        CheckBox showBriefingExpert;
        Label label79;
        NumericUpDown autosaveUpDown;
        CheckBox autosaveCheck;
        Label label82;
        Label label86;
        Label label85;
        PictureBox panelPresetResetIcon;
        Label label83;
        Label panelPresetResetLabel;
        Button presetReset;
        Panel panel4;
        Label label84;
        NumericUpDown buttonTimeDelayUpDown;

        /// <summary>
        /// Same as calling the two-argument constructor with WithLanguage false, so the dialog
        /// opens on the simulation panel.
        /// </summary>
        public EditSettings(Main parent)
        {
            // Must come first, because InitForm and InitPanel work on controls that only exist
            // after this call.
            InitializeComponent();
            // Has to be set before InitForm, which reads parent.Handle to pick a screen and
            // parent.keyValidated to prune the tree.
            this.parent = parent;
            InitForm(false);
        }



        /// <summary>
        /// With WithLanguage true, the language panel is the visible one and the simulation panel
        /// starts hidden; with false it matches the one-argument constructor.
        /// </summary>
        public EditSettings(Main parent, bool WithLanguage)
        {
            InitializeComponent();
            this.parent = parent;
            InitForm(WithLanguage);
        }




        private void InitForm(bool showLanguage)
        {
            // The size is fixed here because the centring arithmetic below uses Width and Height,
            // so the dialog is always 800 by 440 whatever size the designer gave it.
            this.Width = 800;
            this.Height = 440;
            
            // place form in centre of main screen
            StartPosition = FormStartPosition.Manual;
            // The screen is taken from the parent's window handle, so on a multi-monitor setup the
            // dialog centres on whichever monitor holds the main window.
            Screen installScreen = Screen.FromHandle(parent.Handle);
            // Example: a working area 1920 wide starting at X 0 gives (1920 - 800) / 2 = 560, so
            // Left is 560; on a monitor whose area starts at 1920 it is 2480. If the area were
            // only 600 wide, (600 - 800) / 2 = -100 and Math.Abs turns it into 100, which shifts
            // the form right of the area's edge instead of left.
            Left=(Math.Abs((installScreen.WorkingArea.Width - this.Width) / 2)) + installScreen.WorkingArea.Left;
            // Same rule vertically: a 1080-high area starting at Y 0 gives (1080 - 440) / 2 = 320.
            // Integer division truncates, so an odd difference loses half a pixel.
            Top=(Math.Abs((installScreen.WorkingArea.Height- this.Height) / 2)) + installScreen.WorkingArea.Top;

            // Visible only when the language panel is not requested. Together with the
            // languagePanel call below, exactly one of these two panels shows when the form opens.
            InitPanel(simulationPanel, !showLanguage);

            // All other panels start hidden; they differ only in being moved to the top-left
            // corner.
            InitPanel(delaysPanel, false);

            InitPanel(occurrencesPanel, false);

            // Mirror of the simulationPanel call, so the flag swaps which of the two panels is
            // shown.
            InitPanel(languagePanel, showLanguage);

            InitPanel(soundPanel, false);

            InitPanel(startTimePanel, false);

            InitPanel(savingAndLoadingPanel, false);

            InitPanel(scenarioPanel, false);

            InitPanel(expertOptionsPanel, false);

            InitPanel(workspacePanel, false);

            InitPanel(updatePanel, false);

            InitPanel(networkPanel, false);

            // The last panel to be stacked. Every panel has now been placed, and only the two
            // flag-controlled ones may be visible.
            InitPanel(breakPanel,false);

            // Without a validated key the user gets no tree entry for updates, although
            // updatePanel is still positioned and InitUpdates still runs below.
            if (!parent.keyValidated)
            {
                // Looks up the node by its Name key, not by its displayed text.
                TreeNode updateNode = settingsTree.Nodes["updateNode"];
                settingsTree.Nodes.Remove(updateNode);
            }

            // The per-area Init calls run only after visibility and tree pruning are settled, in
            // this fixed sequence from simulation to breaks.
            InitSimulationPanel();

            InitSavingAndLoading();

            InitLanguage();

            InitIrregularities();

            InitDelays();

            InitDate();

            InitSound();

            InitScenarios();

            InitExpert();

            InitWorkspace();

            InitUpdates();

            InitNetwork();

            // The final step of InitForm, so the break settings are filled in after every other
            // area has been set up.
            InitBreaks();

        }

        /// <summary>
        /// Static helper that makes no use of instance state. Moving every panel to (0, 0) of its
        /// container makes panels in the same container overlap, so which one is seen depends only
        /// on Visible.
        /// </summary>
        private static void InitPanel(Panel panel, bool visible)
        {
            panel.Visible = visible;
            panel.Left = 0;
            panel.Top = 0;
        }
    }
}
