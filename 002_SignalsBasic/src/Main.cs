/*
 * Holds the state of the main window form: the simulation, two plugin loaders, multiplayer and
 * network objects, and one reference for each child tool window, together with the menu, status
 * strip and timer controls the form shows. The readonly option flags can be set only while the
 * form is being constructed and cannot change afterwards. Every other field starts at its default
 * value (null, false or zero) until other members of the class assign it. Win32 message
 * identifiers and a LogonUser P/Invoke declaration with its logon constants sit beside the fields,
 * and click handlers are declared for several debug menu items. The symbols defined on the first
 * lines affect conditional compilation in this file only, and they must stay above the using
 * directives because C# rejects a #define that follows any other code.
 */
#define DEBUGTRACE
#define NORMALLOCK

using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;

using RenviRen;
using RenviRen.Helpers;
using RenviRen.Simulation;
using RenviRen.UI;
using RenviRen.UI.TileDrawing.Controls;
using RenviRen.VectorUI;
using RenviRen.AutoBlock;
using RenviRen.Vehicles;

using Signals_Basic.Parsing;
using Signals_Basic.Properties;
using Signals_Basic.Forms;


using Common.Helpers;
using Common.Multiplayer;
using Common.Multiplayer.Data;
using Common.Multiplayer.Forms;
using Common.Network;
using Common.Network.Data;
using Common.Network.Simulation;
using Common.Utilities;
using Common.Debug;
using Common.Multiplayer.Chat;
using Common.Wrappers;
using Common.Widgets;
using Common.Wrappers.Telerail;
using Common.ImportExport;
using Common.Slogos;
using Common.Slogos.Data;
using Common.Multiplayer.ForceSyncCommunication;
using Common.Multiplayer.Commands;
using Signals_Basic.Forms.CoreData;

using Zip;
using ProcessPlan;
using ProcessPlan.Plugins;
using RenviRen.Serialization;
using Common.PluginInterface.Timetables;
using Signals_Basic.MultiPlayer;

using Telogis.GTFormat;
using Telogis.Telerail.RouteProcessing;
using RenviRen.Timetable;
using System.Linq.Expressions;
using Common.PluginInterface;
using Signals_Basic.Forms.TimeTableOverview;
using RenviRen.Multiplayer;

namespace Signals_Basic
{
	public partial class Main : System.Windows.Forms.Form
	{
		/// <summary>
		/// The spaces before and after the letters are part of the value, so any text built around
		/// it already has its separators; trimming the constant would run the neighbouring text
		/// together.
		/// </summary>
		private const string CURRENCY = " DM ";
		/// <summary>
		/// This is a bare file name with no directory, so if it is used as it stands, file APIs
		/// resolve it against the process's current directory and not against the executable's
		/// folder. Because it is a public const, its value is fixed into any other assembly that
		/// uses it when that assembly is built, so a change here reaches such assemblies only after
		/// they are rebuilt.
		/// </summary>
		public const string BAN_FILE_NAME = "banned.txt";

		/// <summary>
		/// These multiplayer objects are null until assigned. Any code path that can run before
		/// multiplayer is set up has to test them before use.
		/// </summary>
		private Common.Multiplayer.Forms.ChatWindow chatWindow;
		private Signals_Basic.Forms.MultiPlayerStatusForm mpStatusForm;
		private Signals_Basic.MultiPlayer.StateMonitor NetworkServerStateMonitor;
		private Common.Multiplayer.ServerCentral serverCentral;
		private Common.Multiplayer.PortCheck portcheck;
		private bool PortForwardProblem;
		/// <summary>
		/// Being internal, this flag and PerformUpdate can be read and written by any type in the
		/// assembly, not only by Main, so a change to what they mean must be checked against the
		/// whole assembly.
		/// </summary>
		internal bool newerVersionAvailable;
		private Common.Helpers.GetVersion version;
		private UpdateAvailable ac;
		internal bool PerformUpdate;
		public bool keyValidated;
		public Main.RegistrationData regData;
		public Common.Helpers.LocalizationAgent localization;
		internal SettingsSaver settingsSaver;
		public Start startForm;
		private Signals_Basic.Forms.EditSettings settings;
		private Signals_Basic.Forms.WaitForm wf;
		/// <summary>
		/// Both static fields belong to the type and not to a form instance. A player started here
		/// is therefore shared by every Main instance and keeps its reference even after the form
		/// that set it has closed.
		/// </summary>
		private static string startupMusicFileName;
		private static Common.Wrappers.Mp3Player startupPlayer;
		internal Common.Debug.DebugConsole networkConsole;
		private Signals_Basic.Forms.UserConsole networkConsoleForm;
		private RenviRen.Simulation.Sim sim;
		/// <summary>
		/// These are two independent PluginLoader instances, each holding its own loaded plugins,
		/// so loading through one has no effect on what the other holds.
		/// </summary>
		private PluginLoader logging;
		private PluginLoader timeTablePlugin;
		public Common.Widgets.UrineMeter urineMeter;
		private string toiletSoundPath;
		/// <summary>
		/// Being readonly, this flag can be assigned only in a field initializer or a constructor.
		/// With no initializer here, it stays false unless a constructor sets it.
		/// </summary>
		private readonly bool fastdebug;
		/// <summary>
		/// Each child tool window has a single field, so the form keeps at most one reference per
		/// kind of window. A modeless form that was shown with Show and then closed is disposed but
		/// stays non-null here, so code reusing one of these must test IsDisposed before calling
		/// Show on it again.
		/// </summary>
		private Signals_Basic.Forms.CatenaryOverview catenaryOverviewForm;
		private Signals_Basic.Forms.MagnifierForm magnifierForm;
		private Signals_Basic.Forms.NeighbourDispatcherForm neighbourDispatchers;
		private RenviRen.VectorUI.VectorPanel genericPanel;
		private RenviRen.UI.TileDrawing.Controls.TileWatchForm tileWatches;
		private RenviRen.UI.TileDrawing.Controls.TileFreeformWatchForm freeWatches;
		private Signals_Basic.Forms.CheatWindow cheatWindow;
		private RenviRen.UI.TileDrawing.Controls.TilePanelPresetForm zoomPresetWindow;
		private Signals_Basic.Forms.PCAnnounceForm punchCardWindow;
		private Signals_Basic.Forms.CTAForm ctaForm;
		private Signals_Basic.Forms.MovementOrdersForm movementOrders;
		private CatenarySwitchesForm catenarySwitchesForm;
		private Signals_Basic.Forms.PredictTheFuture futureWorks;
		private NoteForm notebook;
		private Signals_Basic.Forms.SalaryViewer salaryViewer;
		private Signals_Basic.Forms.TrainDescriptorOverview descriptorOverview;
		private Signals_Basic.Forms.TechnicianCommForm techForm;
		private Signals_Basic.Forms.ConsistViewerForm consistViewer;
		private Signals_Basic.Forms.TimeTableViewerForm timeTableViewer;
		private Common.Wrappers.Mp3Player coworkerSounds;
		private bool Loading;
		/// <summary>
		/// Until a save assigns it, this holds DateTime.MinValue, the default for the struct. Any
		/// elapsed-time display computed from it before the first save will show a very large span.
		/// </summary>
		private System.DateTime lastSaved;
		private RenviRen.Serialization.SimLoadSave currentLoadSave;
		private bool requestingHelp;
		private bool pauseBlinkToggle;
		/// <summary>
		/// Both counters start at zero. They are plain ints read and written by the blink timers'
		/// handlers, and because WinForms timers fire on the UI thread, they need no locking as
		/// long as only UI-thread code touches them.
		/// </summary>
		private int currentSaveBlinks;
		private int currentMessageBlinks;
		/// <summary>
		/// Lookups are keyed by the Consist object using its Equals and GetHashCode, which mean
		/// reference identity unless Consist overrides them, so at most one speedometer is kept per
		/// key. Add throws on a duplicate key, whereas the indexer replaces the existing entry. The
		/// field is null until a dictionary is assigned to it.
		/// </summary>
		private System.Collections.Generic.Dictionary<RenviRen.Vehicles.Consist, Speedometer> activeSpeedometers;
		/// <summary>
		/// Non-visual components created with this container as their owner, such as timers, are
		/// added to it. Disposing the container disposes each of them, so a timer not registered
		/// here has to be disposed separately.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Menu and status strip controls are ordinary private fields. Renaming or removing one
		/// means updating every statement that creates, wires or reads it, including the event
		/// subscriptions for its Click handler.
		/// </summary>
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
		/// <summary>
		/// The type is fully qualified because both System.Threading and System.Windows.Forms are
		/// imported, which would make a bare Timer ambiguous. This WinForms timer raises Tick on
		/// the UI thread, so its handler may touch controls directly without Invoke.
		/// </summary>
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
		private ToolStripMenuItem saveAsToolStripMenuItem;
		private ToolStripMenuItem saveToolStripMenuItem;
		private ToolStripStatusLabel lastSavedToolStripLabel;
		private ToolStripStatusLabel lastSavedLabel;
		private ToolStripStatusLabel routeFeedbackLabel;
		private ToolStripMenuItem commSystemToolStripMenuItem;
		/// <summary>
		/// This is the same WinForms timer type as blinkTimer. Its Tick events share the UI thread
		/// with it, so the two handlers never run at the same time and can safely share the blink
		/// counters.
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
        private System.Windows.Forms.ToolStripStatusLabel washroomBar;
        /// <summary>
        /// This is also a UI-thread WinForms timer. While it is enabled, its Tick keeps firing at
        /// its Interval until it is stopped or disposed.
        /// </summary>
        private System.Windows.Forms.Timer peepeeTimer;
        private ToolStripMenuItem codeAnalysisToolStripMenuItem;
        private ToolStripMenuItem printOutAllTypesToolStripMenuItem;
        private ToolStripMenuItem commSystemTestsToolStripMenuItem;
        private ToolStripMenuItem runBasicTestToolStripMenuItem;
        private ToolStripMenuItem checkRoutesToolStripMenuItem;
        private ToolStripMenuItem callRedCapToolStripMenuItem;
        private ToolStripStatusLabel MPStateLabel;


        // key management stuff
        const string MULTIPLAYER_HASHSALT = "<MULTIPLAYER_HASH_SALT>";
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
        private ToolStripMenuItem routeStuffToolStripMenuItem;
        private ToolStripMenuItem switchBMPDumpToolStripMenuItem;
        /// <summary>
        /// These are standard Win32 window message identifiers, meant for comparison with
        /// Message.Msg in a WndProc or PreFilterMessage. A parent window receives WM_PARENTNOTIFY
        /// when a child window is clicked, and the low word of wParam carries the triggering
        /// message, such as WM_LBUTTONDOWN (0x201).
        /// </summary>
        private const int WM_PARENTNOTIFY = 0x210;
        /// <summary>
        /// A window is sent this message when the user clicks it while it is inactive. The value
        /// the window returns decides whether it activates and whether the click is passed on.
        /// </summary>
        private const int WM_MOUSEACTIVATE = 0x21;
        private const int WM_LBUTTONDOWN = 0x201;
        /// <summary>
        /// This message is posted to the window that has keyboard focus when a non-system key is
        /// pressed. It reaches the focused child control, not the form, unless the message is
        /// intercepted first.
        /// </summary>
        private const int WM_KEYDOWN = 0x100;

        /// <summary>
        /// These match the Win32 values for an interactive logon and the default logon provider.
        /// They are passed as the logonType and logonProvider arguments of LogonUser below.
        /// </summary>
        private const int LOGON_TYPE_INTERACTIVE = 2;
        private const int LOGON_TYPE_PROVIDER_DEFAULT = 0;

        /// <summary>
        /// CharSet.Unicode binds this declaration to LogonUserW, so strings are marshalled as
        /// UTF-16. SetLastError makes Marshal.GetLastWin32Error return the failure code after a
        /// false result. On success accessToken receives a token handle owned by the caller, who
        /// must release it with CloseHandle, because the runtime will not close it.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "LogonUser", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool LogonUser(String userName, String domain, String passWord, int logonType, int logonProvider, ref IntPtr accessToken);

        private ToolStripMenuItem moreStuffToolStripMenuItem;
        private ToolStripMenuItem bridgeOverviewToolStripMenuItem;
        private ToolStripMenuItem bridgeScheduleToolStripMenuItem;
        private ToolStripMenuItem mFBSignalsToolStripMenuItem;
        private ToolStripMenuItem freeShuntingRegionsToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItem18;
        private ToolStripMenuItem switchesToolStripMenuItem1;
        private ToolStripMenuItem endbuttonsToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItem21;
        private ToolStripMenuItem toolStripMenuItem22;
        private ToolStripMenuItem allToolStripMenuItem;
        private ToolStripMenuItem rightToolStripMenuItem;
        private ToolStripMenuItem bridgeScheduleToolStripItem;

        /// <summary>
        /// This public field can be written by any code holding a Main reference. Its value is a
        /// plain flag with no checks attached to setting it.
        /// </summary>
        public bool IsCertifiedMultiPlayer;
        private ToolStripMenuItem bridgeEventsToolStripMenuItem;
        private ToolStripMenuItem bridgeGroupsToolStripMenuItem;
        private ToolStripMenuItem bridgesToolStripMenuItem;
        private ToolStripMenuItem spurToolStripMenuItem;

        /// <summary>
        /// These option flags are readonly, so they can only be assigned in a constructor. Each one
        /// stays false unless construction sets it, and none of them can be changed while the form
        /// is running.
        /// </summary>
        private readonly bool notrains;
        private readonly bool verbose;
        private readonly bool spawnconfirm;
        private readonly bool nostops;
        private readonly bool certifiedOptions;
        private readonly bool freeSpeed;

        /// <summary>
        /// This is public and mutable. Reading it as a once-only marker only works if every writer
        /// sets it to true and never back to false.
        /// </summary>
        public bool BriefingShown;
        private ToolStripMenuItem networkStacksToolStripMenuItem;
        private ToolStripMenuItem darkTerritoryUIToolStripMenuItem;
        private ToolStripMenuItem neighboursMenuItem;
        private ToolStripMenuItem processPlanToolStripMenuItem;
        private ToolStripMenuItem manualRouteSettingToolStripMenuItem;
        private ToolStripMenuItem timeJumpToolStripMenuItem;
        private ToolStripMenuItem minuteToolStripMenuItem;
        private ToolStripMenuItem minutesToolStripMenuItem;
        private ToolStripMenuItem hourToolStripMenuItem;
        private ToolStripMenuItem hoursToolStripMenuItem;
        private ToolStripMenuItem hoursToolStripMenuItem1;
        private ToolStripMenuItem hoursToolStripMenuItem3;
        private ToolStripMenuItem logicalGroupsToolStripMenuItem;
        private ToolStripMenuItem genericPanelToolStripMenuItem;
        private ToolStripMenuItem sDLTestToolStripMenuItem;
        private ToolStripMenuItem groupButtonsToolStripMenuItem;
        private ToolStripStatusLabel timeLabel;
        private ToolStripMenuItem groupButtonsToolStripMenuItem1;
        private ToolStripMenuItem automaticBlocksToolStripMenuItem;
        private ToolStripMenuItem neighbouringDispatchersToolStripMenuItem;
        private ToolStripMenuItem fillMultipleMonitorsToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem24;
        private ToolStripMenuItem panelToolStripMenuItem;
        private ToolStripMenuItem navigationToolStripMenuItem;
        private ToolStripMenuItem magnetsToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem25;
        private ToolStripMenuItem easyClickingToolStripMenuItem;
        private ToolStripMenuItem panToolStripMenuItem;
        private ToolStripMenuItem tileWatchesToolStripMenuItem;
        private ToolStripMenuItem freeformTileObserverToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem23;
        private ToolStripMenuItem autoSizePanelToolStripMenuItem;
        private ToolStripMenuItem toggleObserverMDIToolStripMenuItem;
        private ToolStripMenuItem numberEntryToolStripMenuItem;
        private ToolStripMenuItem x5TestToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem26;
        private ToolStripMenuItem routeAnalysisToolStripMenuItem;
        private ToolStripMenuItem zNP801ToolStripMenuItem;
        private ToolStripMenuItem getPluginTileDataToolStripMenuItem;
        private ToolStripMenuItem tileDataToolStripMenuItem;
        private ToolStripMenuItem collarsToXMLMenuItem;
        private ToolStripMenuItem magnetsToXMLMenuItem;
        private ToolStripMenuItem lockedItemsToXMLMenuItem;
        private ToolStripMenuItem trackDescXMLToolStripMenuItem;
        private ToolStripMenuItem consolePanelTestToolStripMenuItem;

        private void platformScrollTestToolStripMenuItem_Click(object sender, EventArgs e)
        {
            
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

        private void runBasicTestToolStripMenuItem_Click(object sender, EventArgs e)
        {
            
        }

        private void checkRoutesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            
        }

		#region Server Networking

		/// <summary>
		/// A #region only groups code for the editor and has no effect on compilation. This field
		/// has no initializer, so it is null until assigned, and any server-side use must first
		/// check that it has been created.
		/// </summary>
		private Common.Network.NetworkManagerServer networkManagerServer;

		#endregion
	}
}
