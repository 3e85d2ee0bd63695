/*
 * Declares part of the application's main window form as a partial class: Win32 message and logon
 * constants, a native LogonUser binding, and the fields that hold its menu items, status-bar
 * labels, timers, child windows, simulation objects and multiplayer objects. Apart from
 * declarations, the only behaviour here is Dispose, which frees the designer's component container
 * and then hands off to the base Form's own cleanup. Most fields start as null, false or zero and
 * are meant to be assigned later. The readonly option flags can only be set in a constructor.
 */
using System;
using System.Windows.Forms;
using Common.Helpers;
using Common.Logging;
using Common.Network;
using Common.Printing;
using RenviRen.Simulation;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using Common.Zip;
using RenviRen.Helpers;
using RenviRen.Vehicles;
using RenviRen.Component_Controllers;
using RenviRen.Serialization;
using RenviRen.Supporting;
using RenviRen.Physics;
using RenviRen.Constants;
using System.Data.SqlClient;
using Common.Wrappers;
using RenviRen.Event_Handling;
using System.Runtime.InteropServices;
using Common.Widgets;
using Signals_Basic.Forms;
using Common.Debug;
using Common.Multiplayer;
using Common.Multiplayer.Messaging;
using Signals_Basic.MultiPlayer;
using Common.Multiplayer.Client;
using Common.Multiplayer.Forms;
using Common.WarbleCommunities;
using HG.Hengelo.Forms;
using RenviRen.WarbleCommunities;
using HG.Hengelo;
using Common.StateSaver2;
using RenviRen.Layout;
using Signals_Basic.Helpers;
using System.Collections.Generic;
using Signals_Basic.Translations;
using System.Runtime;
using System.Security.Principal;
using RenviRen.Physics.Sound;
using System.Drawing.Drawing2D;
using RenviRen.ConversationControlSystem;

namespace Signals_Basic
{
    #region Declarations
    public partial class Main : Form
    {
        #region Imports for Native Mouse Support
        
        

        /// <summary>
        /// Standard Win32 message identifiers. WM_PARENTNOTIFY (0x210) reaches a parent window when
        /// a child window is created or destroyed or is clicked. WM_MOUSEACTIVATE (0x0021) arrives
        /// when a mouse button is pressed over an inactive window. Both are plain int values so
        /// they can be compared with a message's Msg field.
        /// </summary>
        private const int WM_PARENTNOTIFY = 0x210; 
        private const int WM_MOUSEACTIVATE = 0x0021;
        // logon types
        const int LOGON_TYPE_INTERACTIVE = 2;
        /// <summary>
        /// Matches LOGON32_PROVIDER_DEFAULT, which lets Windows choose the standard logon provider.
        /// </summary>
        const int LOGON_TYPE_PROVIDER_DEFAULT = 0;

        /// <summary>
        /// Binds to the Windows LogonUser function. CharSet.Unicode selects the wide-character
        /// entry point. SetLastError lets a caller read the failure code through
        /// Marshal.GetLastWin32Error when the call returns false. On success accessToken receives a
        /// token handle; the caller owns it and must close it.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool LogonUser(String userName,
            String domain, String passWord, int logonType,
            int logonProvider, ref IntPtr accessToken);

        /// <summary>
        /// Being public const, this file name is copied into any assembly that reads it at compile
        /// time. Changing it means rebuilding those assemblies too.
        /// </summary>
        public const string BAN_FILE_NAME = "banned.txt";

        /// <summary>
        /// A private compile-time constant: only this class can reference it, and its exact
        /// characters are embedded in the compiled assembly. Anything derived from it depends on
        /// the string being left exactly as it is.
        /// </summary>
        private const string MULTIPLAYER_HASHSALT = "A881CBC4-9A28-45B2-98EB-E92213EAA8E1";

        /// <summary>
        /// Starts false, so no newer version is assumed until something sets it. Being internal,
        /// other classes in the same assembly can read and write it.
        /// </summary>
        internal bool newerVersionAvailable = false;
        private Common.Helpers.GetVersion version;
        private UpdateAvailable ab;
        /// <summary>
        /// Starts false and is internal like the flag above it, so any class in this assembly can
        /// request an update by setting it.
        /// </summary>
        internal bool PerformUpdate = false;

        /// <summary>
        /// Container for designer-created components. Dispose releases it together with the form,
        /// and it may be null, which Dispose checks for.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private ToolStripMenuItem designMenu;
        private ToolStripMenuItem routesMenu;
        private ToolStripStatusLabel itemLabel;
        
        private ToolStripMenuItem editToolStripMenuItem;
        private ToolStripMenuItem settingsToolStripMenuItem;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem designToolStripMenuItem;
        private ToolStripMenuItem routesToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem manualToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripMenuItem simulationToolStripMenuItem;
        private ToolStripMenuItem pauseToolStripMenuItem;
        private ToolStripMenuItem newToolStripMenuItem;
        private ToolStripMenuItem loadToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem4;
        private ToolStripMenuItem closeToolStripMenuItem;
        private ToolStripMenuItem flankingToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem5;
        private ToolStripMenuItem viewDataToolStripMenuItem;
        private ToolStripMenuItem simulationToolStripMenuItem1;
        private ToolStripMenuItem switchesToolStripMenuItem;
        private ToolStripMenuItem startButtonsToolStripMenuItem;
        private ToolStripMenuItem switchkeysToolStripMenuItem;
        private ToolStripMenuItem tracksToolStripMenuItem;
        private ToolStripMenuItem blocksToolStripMenuItem;
        private ToolStripMenuItem consoleToolStripMenuItem;
        private ToolStripMenuItem conversationsToolStripMenuItem;
        private ToolStripMenuItem trainWaitingAtSignalToolStripMenuItem;
        private ToolStripMenuItem neighbourRequestAltTrackToolStripMenuItem;
        private ToolStripMenuItem neighbourNotifiesOfDelayToolStripMenuItem;
        private ToolStripMenuItem neighbouToolStripMenuItem;
        private ToolStripMenuItem neighbourRequestsDirChangeToolStripMenuItem;
        private ToolStripMenuItem announcementButtonsToolStripMenuItem;
        private ToolStripMenuItem routesToolStripMenuItem1;
        private ToolStripMenuItem trackProfilesToolStripMenuItem;
        private ToolStripMenuItem viewToolStripMenuItem;
        private ToolStripMenuItem notebookToolStripMenuItem;
        private ToolStripMenuItem upcomingTrainsToolStripMenuItem1;
        private ToolStripMenuItem toolStripMenuItem2;
        private ToolStripMenuItem toolStripMenuItem6;
        private ToolStripMenuItem severeToolStripMenuItem;
        private ToolStripMenuItem warningToolStripMenuItem;
        private ToolStripMenuItem acceptableToolStripMenuItem;
        private ToolStripMenuItem plannedEngineeringWorksToolStripMenuItem;
        private ToolStripMenuItem greaserRequestsSwitchThrownToolStripMenuItem;
        private ToolStripMenuItem requestStartOfPossessionToolStripMenuItem;
        private ToolStripMenuItem notifyEndOfPossessionToolStripMenuItem;
        private ToolStripMenuItem requestStartOfCatenaryEarthingToolStripMenuItem;
        private ToolStripMenuItem notifyEndOfCatenaryEarthingToolStripMenuItem;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel salaryLabel;
        private ToolStripStatusLabel speedLabel;
        /// <summary>
        /// Fully qualified because System.Threading is also imported and has its own Timer type, so
        /// the short name would be ambiguous. This Timer raises its ticks on the UI thread, so its
        /// handlers can touch controls directly.
        /// </summary>
        private System.Windows.Forms.Timer blinkTimer;
        private ToolStripMenuItem catenaryGroupsToolStripMenuItem;
        private ToolStripMenuItem catenarySUPERGroupsToolStripMenuItem;
        private ToolStripMenuItem magnifierToolStripMenuItem;
        private ToolStripMenuItem stacksToolStripMenuItem;
        private ToolStripMenuItem yardPowerFailureToolStripMenuItem;
        private ToolStripMenuItem yardPowerResumeToolStripMenuItem;
        
        private ToolStripStatusLabel riseSetLabel;
        private ToolStripStatusLabel visibilityLabel;
        private ToolStripStatusLabel riseLabel;
        private ToolStripStatusLabel setLabel;
        private ToolStripStatusLabel longDateLabel;
        private ToolStripMenuItem quitToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem9;
        private ToolStripMenuItem diagnosticsToolStripMenuItem;
        private ToolStripMenuItem languageTranslationsToolStripMenuItem;
        private ToolStripMenuItem conversationTranslationsToolStripMenuItem;
        private ToolStripMenuItem runScenarioToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem3;
        private ToolStripMenuItem catenaryOverviewToolStripMenuItem;
        private ToolStripMenuItem prespawnLogToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem10;
        private ToolStripMenuItem steamWhistleTestToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem11;
        private ToolStripMenuItem timetableDiagnosticsToolStripMenuItem;
        private ToolStripMenuItem analyzeConflictsToolStripMenuItem;
        private ToolStripStatusLabel spacer;
        private ToolStripStatusLabel spacer2;
        private ToolStripStatusLabel volumeLabel;
        private ToolStripMenuItem saveAsToolStripMenuItem;
        private ToolStripMenuItem saveToolStripMenuItem;
        private ToolStripStatusLabel lastSavedToolStripLabel;
        private ToolStripStatusLabel lastSavedLabel;
        private ToolStripStatusLabel routeFeedbackLabel;
        private ToolStripMenuItem commSystemToolStripMenuItem;
        /// <summary>
        /// Another UI-thread Timer, qualified for the same ambiguity reason as blinkTimer.
        /// </summary>
        private System.Windows.Forms.Timer saveBlinkTimer;
        private ToolStripSeparator toolStripMenuItem12;
        private ToolStripMenuItem prototypeVectorLayoutToolStripMenuItem;
        private ToolStripMenuItem prototypeSpeecGaugeToolStripMenuItem;
        private ToolStripMenuItem bridgeTestingToolStripMenuItem;
        private ToolStripMenuItem openToolStripMenuItem;
        private ToolStripMenuItem closeToolStripMenuItem1;
        private ToolStripMenuItem breakToolStripMenuItem;
        private ToolStripMenuItem repairToolStripMenuItem;
        private ToolStripMenuItem rRCrossingTestingToolStripMenuItem;
        private ToolStripMenuItem openToolStripMenuItem1;
        private ToolStripMenuItem closeToolStripMenuItem2;
        private ToolStripMenuItem timeToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem13;
        private ToolStripMenuItem trainDescriptorOverviewToolStripMenuItem;
        private ToolStripMenuItem rRCrossingsToolStripMenuItem;
        private ToolStripMenuItem freeShuntingTestingToolStripMenuItem;
        private ToolStripStatusLabel temperatureLabel;
        private ToolStripMenuItem rRCrossingViewerToolStripMenuItem;
        private ToolStripMenuItem checkForUpdatesToolStripMenuItem;
        private ToolStripMenuItem platformAnnouncementsToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItem15;
        private ToolStripMenuItem viewNetworkLogToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem14;
        
        private ToolStripMenuItem manageToolStripMenuItem;
        private ToolStripMenuItem communicationsToolStripMenuItem1;
        private ToolStripMenuItem conversationsToolStripMenuItem2;
        private ToolStripMenuItem movementOrdersToolStripMenuItem1;
        private ToolStripMenuItem commToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem16;
        private ToolStripMenuItem catenaryControlsToolStripMenuItem1;
        private ToolStripMenuItem rRCrossingsToolStripMenuItem1;
        private ToolStripSeparator toolStripMenuItem17;
        private ToolStripMenuItem platformAnnouncementsToolStripMenuItem1;
        private ToolStripMenuItem speedometersToolStripMenuItem;
        private ToolStripMenuItem chooseTrainToolStripMenuItem;
        private ToolStripMenuItem crossingOverviewToolStripMenuItem;
        private ToolStripMenuItem platformScrollTestToolStripMenuItem;
        private ToolStripMenuItem greasingClipboardHelperToolStripMenuItem;
        private ToolStripMenuItem cTAUnitsToolStripMenuItem;
        private ToolStripMenuItem writtenOrderTestToolStripMenuItem;
        private ToolStripMenuItem multiplayerToolStripMenuItem;
        private ToolStripMenuItem beginToolStripMenuItem;
        private ToolStripMenuItem endToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem7;
        private ToolStripMenuItem statusToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem8;
        private ToolStripMenuItem chatToolStripMenuItem;
        private ToolStripMenuItem rRCrossingIncidentTestsToolStripMenuItem;
        private ToolStripMenuItem supervisorOnSiteToolStripMenuItem;
        private ToolStripMenuItem supervisorCompleteToolStripMenuItem;
        private ToolStripStatusLabel washroomBar;
        /// <summary>
        /// A third UI-thread Timer, qualified the same way.
        /// </summary>
        private System.Windows.Forms.Timer peepeeTimer;
        private ToolStripMenuItem codeAnalysisToolStripMenuItem;
        private ToolStripMenuItem printOutAllTypesToolStripMenuItem;
        private ToolStripMenuItem commSystemTestsToolStripMenuItem;
        private ToolStripMenuItem runBasicTestToolStripMenuItem;
        private ToolStripMenuItem checkRoutesToolStripMenuItem;
        private ToolStripMenuItem callRedCapToolStripMenuItem;
        private ToolStripStatusLabel MPStateLabel;
        private ToolStripSeparator splitter2;
        private ToolStripMenuItem enterLicenseKeyToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem settingsToolStripMenuItem1;
        private ToolStripSeparator toolStripMenuItem19;
        private ToolStripMenuItem timetablePluginToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem20;
        private ToolStripMenuItem resetWindowsToolStripMenuItem1;
        private ToolStripMenuItem telerailToolStripMenuItem;
        private ToolStripMenuItem timetableViewerToolStripMenuItem;
        private ToolStripMenuItem viewSimLogToolStripMenuItem;
        private ToolStripMenuItem trainPrintoutToolStripMenuItem;


        /// <summary>
        /// Public flags that start false, so licence validation and certified multiplayer are both
        /// off until code explicitly sets them.
        /// </summary>
        public bool keyValidated = false;
        public bool IsCertifiedMultiPlayer = false;
        public RegistrationData regData;
        public LocalizationAgent localization;
        /// <summary>
        /// Internal, so it is reachable only from within this assembly, unlike the public fields
        /// around it.
        /// </summary>
        internal SettingsSaver settingsSaver;
        
        public Start startForm;
        private EditSettings settings;
        private WaitForm wf;

        internal DebugConsole networkConsole;
        private UserConsole networkConsoleForm;

        private Sim sim;
        private PluginLoader logging;
        private PluginLoader timeTablePlugin;

        public UrineMeter urineMeter;
        private string toiletSoundPath;

        #region Forms
        /// <summary>
        /// Readonly, so it can only be assigned here or in a constructor. It keeps that value for
        /// the form's whole lifetime and defaults to false.
        /// </summary>
        private readonly bool fastdebug;
        private CatenaryOverview catenaryOverviewForm;
        private MagnifierForm magnifierForm;
        private CheatWindow cheatWindow;
        private CrossingOverview crossingWindow;
        private PCAnnounceForm punchCardWindow;
        private CTAForm ctaForm;
        private MovementOrdersForm movementOrders;
        private CatenarySwitchesForm catenarySwitchesForm;
        private PredictTheFuture futureWorks;
        private NoteForm notebook;
        private SalaryViewer salaryViewer;
        private RRCrossingControls rrcBoxes;
        private TrainDescriptorOverview descriptorOverview;
        private TechnicianCommForm techForm;
        private ConsistViewerForm consistViewer;
        private TimeTableViewerForm timeTableViewer;

        #endregion

        /// <summary>
        /// These option flags are readonly, like fastdebug. Each is false unless a constructor
        /// assigns it, and none can change once the form is built.
        /// </summary>
        private readonly bool notrains;
        private readonly bool verbose;
        private readonly bool spawnconfirm;
        private readonly bool nostops;
        /// <summary>
        /// Public and mutable, unlike the readonly flags around it, so code outside this class can
        /// mark the briefing as shown.
        /// </summary>
        public bool BriefingShown = false;
        private readonly bool certifiedOptions;
        private readonly bool freeSpeed;

        /// <summary>
        /// Plain mutable flag that defaults to false.
        /// </summary>
        private bool Loading;
        private Mp3Player coworkerSounds;

        /// <summary>
        /// Holds DateTime.MinValue until first assigned, so code using it before any save sees that
        /// minimum date, not a real time.
        /// </summary>
        private DateTime lastSaved;

        #endregion

        /// <summary>
        /// Null until a load or save object is assigned, so any use must check for null first.
        /// </summary>
        private SimLoadSave currentLoadSave = null;

        private bool requestingHelp = false;

        /// <summary>
        /// Starts false; a toggle like this flips on each timer tick to drive a blinking indicator.
        /// </summary>
        private bool pauseBlinkToggle = false;

        /// <summary>
        /// Both counters start at zero; being ints, they only count ticks and hold no timing of
        /// their own.
        /// </summary>
        private int currentSaveBlinks;
        private int currentMessageBlinks;

        #region Speedometer/Train dictionary stuff

        /// <summary>
        /// Starts null, so the dictionary must be created before any Add or lookup, otherwise a
        /// NullReferenceException follows. It maps each Consist to at most one Speedometer, with
        /// keys compared by Consist's own equality.
        /// </summary>
        Dictionary<Consist, Speedometer> activeSpeedometers = null;

        #endregion

        #region MP Chat Window Stuff

        /// <summary>
        /// Null until a chat window is created, so callers must check it before use.
        /// </summary>
        private ChatWindow chatWindow = null;

        #endregion

        #region MULTIPLAYER

        private NetworkManagerServer networkManagerServer;

        private MultiPlayerStatusForm mpStatusForm = null;

        /// <summary>
        /// Null until multiplayer server state is monitored.
        /// </summary>
        private StateMonitor NetworkServerStateMonitor = null;

        /// <summary>
        /// Null until assigned, like the other multiplayer objects here.
        /// </summary>
        private ServerCentral serverCentral = null;

        /// <summary>
        /// Checks our port
        /// </summary>
        private PortCheck portcheck;

        /// <summary>
        /// Defaults to false, so no port-forward problem is assumed until one is recorded.
        /// </summary>
        private bool PortForwardProblem = false;

        #endregion

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // disposing is true when called through Dispose() and false when called from a
            // finalizer. Managed components are released only in the true case, and only when the
            // designer created a container, which is why components is checked for null.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Runs on every path, whether or not the components were released, so the base Form's
            // own resources such as its window handle are freed either way.
            base.Dispose(disposing);
        }

        #endregion

    }
    #endregion
}
