/*
 * Declares one part of the main window form, Main, as a WinForms Form. Its fields hold state for a
 * simulation run: the sim, multiplayer server and chat, portals, registration, settings, debug
 * consoles, plugins and a large set of optional child windows, all starting as null or false. The
 * designer-style fields below name the menu items, status labels and timers. Win32 message and
 * logon constants sit beside a P/Invoke declaration of LogonUser. The one handler with a body
 * reads the simulation's announcement consoles and writes each one's rendered text as four PNG
 * page images.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Common.Debug;
using Common.Helpers;
using Common.Multiplayer;
using Common.Network.Advertising;
using Common.Wrappers;
using Signals_Basic.Forms;
using Signals_Basic.MultiPlayer;
using Signals_Basic.Registration;
using RenviRen.GamePlay.AnnounceSystems;
using RenviRen.Simulation;
using RenviRen.UI.TileDrawing.Controls;
using RenviRen.Vehicles;

namespace Signals_Basic
{
    public partial class Main : Form
    {
        /// <summary>
        /// Private const, so only Main can read it and its value is fixed when this class is
        /// compiled.
        /// </summary>
        private const string MULTIPLAYER_HASHSALT = "MULTIPLAYER_HASHSALT_PLACEHOLDER";

        /// <summary>
        /// These values match the standard Win32 message numbers: WM_PARENTNOTIFY 0x210,
        /// WM_MOUSEACTIVATE 0x21, WM_LBUTTONDOWN 0x201 and WM_KEYDOWN 0x100. They are fixed by the
        /// Windows API and must not be changed.
        /// </summary>
        private const int WM_PARENTNOTIFY = 528;
        private const int WM_MOUSEACTIVATE = 33;
        private const int WM_LBUTTONDOWN = 513;
        private const int WM_KEYDOWN = 256;

        /// <summary>
        /// These match the Win32 LOGON32_LOGON_INTERACTIVE (2) and LOGON32_PROVIDER_DEFAULT (0)
        /// values taken by the logonType and logonProvider arguments of the LogonUser import
        /// declared below.
        /// </summary>
        private const int LOGON_TYPE_INTERACTIVE = 2;
        private const int LOGON_TYPE_PROVIDER_DEFAULT = 0;

        /// <summary>
        /// The value has a space on each side, so it can be joined straight between an amount and
        /// the text after it with no extra spacing.
        /// </summary>
        private const string CURRENCY = " DM ";

        /// <summary>
        /// A bare file name with no folder, so opening it by this name alone resolves against the
        /// process's current working directory. As a public const, its value is copied into any
        /// other assembly that reads it when that assembly is compiled.
        /// </summary>
        public const string BAN_FILE_NAME = "banned.txt";

        /// <summary>
        /// The multiplayer-related references below start as null. Code that reads them has to
        /// allow for the case where no multiplayer session or window has been created yet.
        /// </summary>
        private Common.Multiplayer.Forms.ChatWindow chatWindow = null;

        private Common.Network.NetworkManagerServer networkManagerServer = null;

        private Signals_Basic.Forms.MultiPlayerStatusForm mpStatusForm = null;
        private Signals_Basic.MultiPlayer.StateMonitor NetworkServerStateMonitor = null;
        private ServerCentral serverCentral = null;

        /// <summary>
        /// PortForwardProblem starts as false and is a separate field from portcheck, so the last
        /// result can be kept even when the checker object is not inspected.
        /// </summary>
        private Common.Multiplayer.PortCheck portcheck;
        private bool PortForwardProblem = false;

        /// <summary>
        /// This field has no access modifier, so in C# it defaults to private, the same as the
        /// explicitly private fields around it.
        /// </summary>
        Signals_Basic.Portals.PortalCapability portalCapabilities = null;

        private Signals_Basic.Portals.PortalParameters portalParameters = null;
        private Signals_Basic.Portals.IO.PortalManager PortalManager = null;

        /// <summary>
        /// Internal rather than private, so other classes in this assembly can read or set the
        /// update flags directly.
        /// </summary>
        internal bool newerVersionAvailable = false;
        private Common.Helpers.GetVersion version = null;
        private UpdateAvailable ae = null;

        internal bool PerformUpdate = false;


        /// <summary>
        /// Indicates whether the Start Routine completed the key validation process successfully.
        /// </summary>
        public bool keyValidated = false;

        /// <summary>
        /// Indictated whether certification is required for this route/release.
        /// </summary>
        public bool RegistrationEnforced;

        /// <summary>
        /// Indicates whether the key file is valid and can successfully start multiplayer.
        /// </summary>
        public bool IsCertifiedMultiPlayer;

        /// <summary>
        /// The public fields are null or false until set, because the non-initialized bools default
        /// to false in C#.
        /// </summary>
        public RegistrationData regData = null;

        private AdManager AdvertisingManager = null;

        //  I18n
        public LocalizationAgent localization = new LocalizationAgent();


        /// <summary>
        /// Like the other internal fields, this is visible to every class in this assembly, not
        /// only to Main.
        /// </summary>
        internal SettingsSaver settingsSaver = null;

        /// <summary>
        /// Public, so code outside Main can reach the start form once it is assigned. It is null
        /// until then.
        /// </summary>
        public Start startForm = null;
        private Signals_Basic.Forms.EditSettings settings = null;

        private Signals_Basic.Forms.WaitForm wf;
        /// <summary>
        /// Static, so the startup music file name and its player are shared by every Main instance
        /// rather than held per window.
        /// </summary>
        private static string startupMusicFileName;
        private static Mp3Player startupPlayer;

        /// <summary>
        /// The general console is public. The network console is internal and starts as null, so it
        /// exists only once something assigns it.
        /// </summary>
        public DebugConsole console;
        internal DebugConsole networkConsole = null;

        private Signals_Basic.Forms.UserConsole networkConsoleForm = null;

        /// <summary>
        /// The simulation reference is null when no simulation is loaded. Handlers such as the
        /// platform scroll export below check it before they use it.
        /// </summary>
        internal Sim sim = null;

        /// <summary>
        /// The field has no access modifier, so it is private. Both plugin loaders start as null.
        /// </summary>
        PluginLoader logging = null;
        PluginLoader timeTablePlugin = null;

        public Common.Widgets.UrineMeter urineMeter;

        /// <summary>
        /// Holds a path string and starts as null, so a sound path has to be assigned before
        /// anything can play from it.
        /// </summary>
        private string toiletSoundPath = null;

        /// <summary>
        /// Readonly and set to false, so in C# only a field initializer or a constructor of this
        /// class can give it another value.
        /// </summary>
        private readonly bool fastdebug = false;

        /// <summary>
        /// Each optional window field starts as null. A null value means that window has not been
        /// created for this Main instance.
        /// </summary>
        private CatenaryOverview catenaryOverviewForm = null;
        private Signals_Basic.Forms.MagnifierForm magnifierForm = null;
        private Signals_Basic.Forms.NeighbourDispatcherForm neighbourDispatchers = null;
        private RenviRen.VectorUI.VectorPanel genericPanel = null;
        private TileWatchForm tileWatches = null;
        private TileFreeformWatchForm freeWatches = null;
        private Signals_Basic.Forms.PlatformViewerForm platformViewerForm = null;
        private Signals_Basic.Forms.CheatWindow cheatWindow = null;
        private Signals_Basic.Forms.DarkTerritoryViewer darkTerritoryViewer = null;

        private TilePanelPresetForm zoomPresetWindow = null;

        private Signals_Basic.Forms.CrossingOverview crossingWindow = null;
        private Signals_Basic.Forms.PCAnnounceForm punchCardWindow = null;
        private Signals_Basic.Forms.CTAForm ctaForm = null;
        private Signals_Basic.Forms.MovementOrdersForm movementOrders = null;
        private CatenarySwitchesForm catenarySwitchesForm = null;
        private Signals_Basic.Forms.PredictTheFuture futureWorks = null;

        private NoteForm notebook = null;

        private Signals_Basic.Forms.SalaryViewer salaryViewer = null;
        private Signals_Basic.Forms.RRCrossingControls rrcBoxes = null;
        private Signals_Basic.Forms.TrainDescriptorOverview descriptorOverview = null;
        private Signals_Basic.Forms.TechnicianCommForm techForm = null;
        private Signals_Basic.Forms.ConsistViewerForm consistViewer = null;
        private Signals_Basic.Forms.TimeTableViewerForm timeTableViewer = null;

        /// <summary>
        /// Startup switches, all readonly and false by default. Only a constructor of Main can set
        /// them, and they cannot change after construction.
        /// </summary>
        private readonly bool notrains = false;
        private readonly bool verbose = false;
        private readonly bool spawnconfirm = false;
        private readonly bool nostops = false;
        private readonly bool certifiedOptions = false;

        private readonly bool DevMode = false;
        private readonly bool LogMode = false;

        private readonly bool freeSpeed = false;

        /// <summary>
        /// Starts as null, so a player has to be assigned before any sound can play through it.
        /// </summary>
        private Mp3Player coworkerSounds = null;

        /// <summary>
        /// Public and starting as false. Any code holding the form can read or set it.
        /// </summary>
        public bool BriefingShown = false;

        private bool PromotionAvailable = false;

        private RegistrationHelper RegistrationHelper;

        /// <summary>
        /// Private by default, and false until something marks a load in progress.
        /// </summary>
        bool Loading = false;

        #region Simulation - Loading and Saving

        /// <summary>
        /// A DateTime field left uninitialized holds DateTime.MinValue until a save time is
        /// assigned, so anything that shows or compares it before the first save sees that minimum
        /// date.
        /// </summary>
        DateTime lastSaved;

        /// <summary>
        /// Starts as false. Like the other private fields, it is reset only when a new Main
        /// instance is created.
        /// </summary>
        private bool requestingHelp = false;

        /// <summary>
        /// The current load/save object is null until a simulation has been loaded or saved through
        /// it.
        /// </summary>
        private RenviRen.Serialization.SimLoadSave currentLoadSave = null;

        #endregion

        /// <summary>
        /// Blink state: the toggle flips between on and off, and the two counters begin at 0. They
        /// are plain fields, so their values last between timer ticks for the life of the form.
        /// </summary>
        bool pauseBlinkToggle = false;
        int currentSaveBlinks = 0;
        int currentMessageBlinks = 0;


        /// <summary>
        /// Keyed by consist, so a dictionary allows at most one speedometer per consist, and adding
        /// a second one for the same consist throws. It is created empty, so it is never null.
        /// </summary>
        private Dictionary<Consist, Speedometer> activeSpeedometers = new Dictionary<Consist, Speedometer>();

        /// <summary>
        /// The components container and the menu, status and timer fields below follow the WinForms
        /// designer layout. Their instances are created and wired to handlers outside the fields
        /// shown here.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStripMenuItem designMenu;
        private System.Windows.Forms.ToolStripMenuItem routesMenu;
        private System.Windows.Forms.ToolStripStatusLabel itemLabel;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem settingsToolStripMenuItem;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem designToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem routesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem manualToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem simulationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pauseToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem loadToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem flankingToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;
        private System.Windows.Forms.ToolStripMenuItem viewDataToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem simulationToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem switchesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem startButtonsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem switchkeysToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tracksToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem blocksToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem consoleToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem conversationsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem trainWaitingAtSignalToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem neighbourRequestAltTrackToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem neighbourNotifiesOfDelayToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem neighbouToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem neighbourRequestsDirChangeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem announcementButtonsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem routesToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem trackProfilesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem notebookToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem upcomingTrainsToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem6;
        private System.Windows.Forms.ToolStripMenuItem severeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem warningToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem acceptableToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem plannedEngineeringWorksToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem greaserRequestsSwitchThrownToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem requestStartOfPossessionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem notifyEndOfPossessionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem requestStartOfCatenaryEarthingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem notifyEndOfCatenaryEarthingToolStripMenuItem;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel salaryLabel;
        private System.Windows.Forms.ToolStripStatusLabel speedLabel;
        private System.Windows.Forms.Timer blinkTimer;
        private System.Windows.Forms.ToolStripMenuItem catenaryGroupsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem catenarySUPERGroupsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem magnifierToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem stacksToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem yardPowerFailureToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem yardPowerResumeToolStripMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel riseSetLabel;
        private System.Windows.Forms.ToolStripStatusLabel visibilityLabel;
        private System.Windows.Forms.ToolStripStatusLabel riseLabel;
        private System.Windows.Forms.ToolStripStatusLabel setLabel;
        private System.Windows.Forms.ToolStripStatusLabel longDateLabel;
        private System.Windows.Forms.ToolStripMenuItem quitToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem9;
        private System.Windows.Forms.ToolStripMenuItem diagnosticsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem languageTranslationsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem conversationTranslationsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem runScenarioToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem catenaryOverviewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem prespawnLogToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem10;
        private System.Windows.Forms.ToolStripMenuItem steamWhistleTestToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem11;
        private System.Windows.Forms.ToolStripMenuItem timetableDiagnosticsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem analyzeConflictsToolStripMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel spacer;
        private System.Windows.Forms.ToolStripStatusLabel spacer2;
        private System.Windows.Forms.ToolStripStatusLabel volumeLabel;
        private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel lastSavedToolStripLabel;
        private System.Windows.Forms.ToolStripStatusLabel lastSavedLabel;
        private System.Windows.Forms.ToolStripStatusLabel routeFeedbackLabel;
        private System.Windows.Forms.ToolStripMenuItem commSystemToolStripMenuItem;
        private System.Windows.Forms.Timer saveBlinkTimer;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem12;
        private System.Windows.Forms.ToolStripMenuItem prototypeVectorLayoutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem prototypeSpeecGaugeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bridgeTestingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem breakToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem repairToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rRCrossingTestingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem timeToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem13;
        private System.Windows.Forms.ToolStripMenuItem trainDescriptorOverviewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rRCrossingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem freeShuntingTestingToolStripMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel temperatureLabel;
        private System.Windows.Forms.ToolStripMenuItem rRCrossingViewerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem checkForUpdatesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem platformAnnouncementsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem15;
        private System.Windows.Forms.ToolStripMenuItem viewNetworkLogToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem14;
        private System.Windows.Forms.ToolStripMenuItem manageToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem communicationsToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem conversationsToolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem movementOrdersToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem commToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem16;
        private System.Windows.Forms.ToolStripMenuItem catenaryControlsToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem rRCrossingsToolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem17;
        private System.Windows.Forms.ToolStripMenuItem platformAnnouncementsToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem speedometersToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem chooseTrainToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem crossingOverviewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem greasingClipboardHelperToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cTAUnitsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem writtenOrderTestToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem multiplayerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem beginToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem endToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem7;
        private System.Windows.Forms.ToolStripMenuItem statusToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem8;
        private System.Windows.Forms.ToolStripMenuItem chatToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rRCrossingIncidentTestsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem supervisorOnSiteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem supervisorCompleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel washroomBar;
        private System.Windows.Forms.Timer peepeeTimer;
        private System.Windows.Forms.ToolStripMenuItem codeAnalysisToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem printOutAllTypesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem commSystemTestsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem runBasicTestToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem checkRoutesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem callRedCapToolStripMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel MPStateLabel;
        private System.Windows.Forms.ToolStripSeparator splitter2;
        private System.Windows.Forms.ToolStripMenuItem enterLicenseKeyToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem settingsToolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem19;
        private System.Windows.Forms.ToolStripMenuItem timetablePluginToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem20;
        private System.Windows.Forms.ToolStripMenuItem resetWindowsToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem telerailToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem timetableViewerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewSimLogToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem routeStuffToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem switchBMPDumpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem moreStuffToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bridgeOverviewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bridgeScheduleToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mFBSignalsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem freeShuntingRegionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem18;
        private System.Windows.Forms.ToolStripMenuItem switchesToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem endbuttonsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem21;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem22;
        private System.Windows.Forms.ToolStripMenuItem allToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rightToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bridgeScheduleToolStripItem;
        private System.Windows.Forms.ToolStripMenuItem bridgeEventsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bridgeGroupsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bridgesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem spurToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem networkStacksToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem darkTerritoryUIToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem neighboursMenuItem;
        private System.Windows.Forms.ToolStripMenuItem processPlanToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem manualRouteSettingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem timeJumpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem minuteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem minutesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem hourToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem hoursToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem hoursToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem hoursToolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem logicalGroupsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem genericPanelToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sDLTestToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem groupButtonsToolStripMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel timeLabel;
        private System.Windows.Forms.ToolStripMenuItem groupButtonsToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem automaticBlocksToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem neighbouringDispatchersToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fillMultipleMonitorsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem24;
        private System.Windows.Forms.ToolStripMenuItem panelToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem navigationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem magnetsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem25;
        private System.Windows.Forms.ToolStripMenuItem easyClickingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem panToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tileWatchesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem freeformTileObserverToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem23;
        private System.Windows.Forms.ToolStripMenuItem autoSizePanelToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toggleObserverMDIToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem numberEntryToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem x5TestToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem26;
        private System.Windows.Forms.ToolStripMenuItem routeAnalysisToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zNP801ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem getPluginTileDataToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tileDataToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem collarsToXMLMenuItem;
        private System.Windows.Forms.ToolStripMenuItem magnetsToXMLMenuItem;
        private System.Windows.Forms.ToolStripMenuItem lockedItemsToXMLMenuItem;
        private System.Windows.Forms.ToolStripMenuItem trackDescXMLToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem consolePanelTestToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem moreDataToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem distantSignalsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem lineOperationsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem endLineOperationsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem27;
        private System.Windows.Forms.ToolStripMenuItem statusToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem chatToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem zNP801ToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem printedTimetableToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem devToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dumpSimDataToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem trainPrintoutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem printTimetablesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem platformScrollTestToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dumpTrackAnalysisToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem platformsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem darkTerritoryToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pathCPUTimingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pathCacheDumpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem catenaryClipboardHelperToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem catenaryDiagnosticsToolStripMenuItem;

        /// <summary>
        /// P/Invoke into the Win32 LogonUser function in advapi32.dll. CharSet.Unicode binds the
        /// wide-character LogonUserW entry, and SetLastError lets callers read the failure code
        /// through Marshal.GetLastWin32Error when it returns false. On success the token comes back
        /// through accessToken.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "LogonUser", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool LogonUser(string userName, string domain, string passWord, int logonType, int logonProvider, ref IntPtr accessToken);

        /// <summary>
        /// Exports each announcement console's printable text as four PNG pages. Each page holds 25
        /// of 100 equal-height strips in a 5 by 5 grid.
        /// </summary>
        private void platformScrollTestToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // When no simulation is loaded the click does nothing and no files are written.
            if (sim != null)
            {
                // Goes through every console in the simulation's dictionary. An empty dictionary
                // writes no files.
                foreach (KeyValuePair<string, PlatformAnnounceSystem> announcer in sim.AnnouncementConsoles)
                {
                    // The full rendered text is disposed after all four of its pages have been cut
                    // from it.
                    using (Bitmap fullText = announcer.Value.Text.RenderForPrinting())
                    {
                        // Treats the render as 100 strips, each as wide as the image and Height /
                        // 100 pixels tall. The integer division drops the remainder: a height of
                        // 2050 gives 20-pixel strips, so the bottom 50 pixels are never copied. A
                        // render under 100 pixels tall gives a strip height of 0, and the page
                        // Bitmap constructor then throws ArgumentException.
                        Size lineSize = new Size(fullText.Width, fullText.Height / 100);

                        // Four pages of 25 strips each cover all 100 strips.
                        for (int page = 0; page < 4; page++)
                        {
                            // Each page is five strips wide and five strips tall. With 600 by 20
                            // strips, a page is 3000 by 100 pixels.
                            Bitmap pageImage = new Bitmap(5 * lineSize.Width, 5 * lineSize.Height);

                            // The Graphics object is disposed before the page is saved, so all
                            // drawing on the page is finished by the time it is written to disk.
                            using (Graphics graphics = Graphics.FromImage(pageImage))
                            {
                                // Page p takes strips p*25 through p*25+24. Page 2, for example,
                                // covers strips 50 to 74.
                                for (int line = page * 25; line < (page + 1) * 25; line++)
                                {
                                    // The source strip is cut from the full render at a vertical
                                    // offset of line times the strip height, with its x position
                                    // at 0.
                                    Rectangle source = new Rectangle(new Point(0, line * lineSize.Height), lineSize);
                                    Rectangle destination = new Rectangle(new Point(line % 25 / 5 * lineSize.Width, line % 5 * lineSize.Height), lineSize);

                                    // The source and destination rectangles are the same size, so
                                    // each strip is copied pixel for pixel with no scaling.
                                    graphics.DrawImage(fullText, destination, source, GraphicsUnit.Pixel);
                                }
                            }

                            // Writes scroll_<console name>_<page>.png as a relative path in the
                            // process's current directory. Running the export again with the same
                            // console names overwrites the earlier files.
                            pageImage.Save("scroll_" + announcer.Value.Name + "_" + page + ".png");
                        }
                    }
                }
            }
        }

        private void greasingClipboardHelperToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void writtenOrderTestToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void supervisorOnSiteToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void supervisorCompleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void printOutAllTypesToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }


        #region Basic Tests

        #region Stage 2 Test

        private void runBasicTestToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        #endregion


        private void checkRoutesToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        #endregion
    }
}
