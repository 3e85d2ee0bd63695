#region Header
// The main form for the 'Signals' application.
#endregion

using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Common;
using Common.Helpers;
using Common.Widgets;
using RenviRen;
using Signals_Basic.Forms;
using RenviRen.Serialization;
using Signals_Basic.MultiPlayer;

namespace Signals_Basic
{
	using System.Collections.Generic;
	using Common.Debug;
	using Common.Multiplayer;
	using Common.Multiplayer.Forms;
	using Common.Network;
	using RenviRen.Simulation;
	using RenviRen.UI.TileDrawing.Controls;
	using RenviRen.Vehicles;
	using RenviRen.VectorUI;

	public partial class Main : Form
	{
		#region Global Constant's and Variables.

		/// <summary>
		/// Win32 message numbers, written in decimal: 528 is 0x0210, WM_PARENTNOTIFY, which Windows
		/// sends to a parent window when a mouse button is pressed over one of its child windows,
		/// or when a child window is created or destroyed.
		/// </summary>
		private const int WM_PARENTNOTIFY = 528;
		/// <summary>
		/// 33 is 0x0021, WM_MOUSEACTIVATE, which Windows sends when the user presses a mouse button
		/// over a window that is not active. The reply tells Windows whether to activate the window
		/// and whether to keep or discard the click.
		/// </summary>
		private const int WM_MOUSEACTIVATE = 33;
		/// <summary>
		/// 513 is 0x0201, WM_LBUTTONDOWN, the press of the left mouse button over a window's client
		/// area.
		/// </summary>
		private const int WM_LBUTTONDOWN = 513;
		/// <summary>
		/// These values are passed as the logonType and logonProvider arguments of LogonUser below.
		/// 2 is the interactive logon type, and 0 lets Windows pick its default logon provider.
		/// </summary>
		private const int LOGON_TYPE_INTERACTIVE = 2;
		private const int LOGON_TYPE_PROVIDER_DEFAULT = 0;
		/// <summary>
		/// The spaces on both sides are part of the value, so any text built around this constant
		/// gets that spacing from the constant and does not need to add its own.
		/// </summary>
		private const string CURRENCY = " DM ";
		/// <summary>
		/// As a public const, this value is copied into every assembly that uses it when that
		/// assembly is compiled. Changing it therefore needs those assemblies rebuilt, or they keep
		/// using the old file name.
		/// </summary>
		public const string BAN_FILE_NAME = "banned.txt";
		/// <summary>
		/// A fixed string held as a private constant. Any value derived from it changes if the
		/// string changes, so values made with an earlier string will no longer match.
		/// </summary>
		private const string MULTIPLAYER_HASHSALT = "MULTIPLAYER-HASH-SALT-PLACEHOLDER";

		/// <summary>
		/// Container for the components the designer creates. Dispose releases it, so anything
		/// added to it is freed together with the form. It stays null if nothing was ever added.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// The menu items, separators and status labels from here on are created and wired up by
		/// the designer code of this partial class. Their names are designer defaults, so a field's
		/// name does not always match the text it shows.
		/// </summary>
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
		/// Timer here is System.Windows.Forms.Timer, because neither System.Threading nor
		/// System.Timers is imported. Its Tick event arrives through the message loop on the UI
		/// thread, so handlers can touch controls directly. It cannot fire while that thread is
		/// busy.
		/// </summary>
		private Timer blinkTimer;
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
		private Timer saveBlinkTimer;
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
		private Timer peepeeTimer;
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
		private ToolStripMenuItem routeStuffToolStripMenuItem;
		private ToolStripMenuItem switchBMPDumpToolStripMenuItem;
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
		private ToolStripMenuItem bridgeEventsToolStripMenuItem;
		private ToolStripMenuItem bridgeGroupsToolStripMenuItem;
		private ToolStripMenuItem bridgesToolStripMenuItem;
		private ToolStripMenuItem spurToolStripMenuItem;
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
		private ToolStripMenuItem tilePanelTestToolStripMenuItem;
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

		/// <summary>
		/// Starts false and is internal, so other classes in this assembly can set it.
		/// </summary>
		internal bool newerVersionAvailable = false;
		/// <summary>
		/// Created by the field initializer, which runs before the constructor body. It therefore
		/// exists before any constructor code runs.
		/// </summary>
		Common.Helpers.GetVersion version = new Common.Helpers.GetVersion();

		UpdateAvailable ae;
		/// <summary>
		/// Starts false, and is internal so other code in this assembly can set it.
		/// </summary>
		internal bool PerformUpdate = false;

		/// <summary>
		/// A plain public field with no checks, so any code holding the form can set it. It starts
		/// false until something assigns it.
		/// </summary>
		public bool keyValidated = false;
		/// <summary>
		/// Not initialized here, so it starts false like every bool field.
		/// </summary>
		public bool IsCertifiedMultiPlayer;
		/// <summary>
		/// Null until assigned, so code that reads it must allow for a null value.
		/// </summary>
		public RegistrationData regData;

		public LocalizationAgent localization;
		internal SettingsSaver settingsSaver;
		public Start startForm;
		private EditSettings settings;
		private WaitForm wf;
		internal DebugConsole networkConsole;
		private UserConsole networkConsoleForm;

		private Sim sim;
		/// <summary>
		/// Two fields declared on one line. Both start null until they are assigned.
		/// </summary>
		private PluginLoader logging, timeTablePlugin;

		public UrineMeter urineMeter;
		private string toiletSoundPath;

		/// <summary>
		/// Being readonly, it can be set only by a field initializer or a constructor, so its value
		/// is fixed for the life of the form.
		/// </summary>
		readonly bool fastdebug;

		/// <summary>
		/// Each window reference from here to the timetable viewer starts null. Code that uses one
		/// must allow for null, and also for a window the user has already closed, since a form
		/// that was shown without a dialog is disposed when it is closed.
		/// </summary>
		private CatenaryOverview catenaryOverviewForm;
		private MagnifierForm magnifierForm;
		private NeighbourDispatcherForm neighbourDispatchers;

		private VectorPanel genericPanel;
		private TileWatchForm tileWatches;
		private TileFreeformWatchForm freeWatches;

		private CheatWindow cheatWindow;
		private TilePanelPresetForm zoomPresetWindow;
		private PCAnnounceForm punchCardWindow;
		private CTAForm ctaForm;
		private MovementOrdersForm movementOrders;
		private CatenarySwitchesForm catenarySwitchesForm;
		private PredictTheFuture futureWorks;
		private NoteForm notebook;
		private SalaryViewer salaryViewer;
		private TrainDescriptorOverview descriptorOverview;
		private TechnicianCommForm techForm;
		private ConsistViewerForm consistViewer;
		private TimeTableViewerForm timeTableViewer;

		//bools that allow things and stuff
		readonly bool notrains, verbose, spawnconfirm, nostops, certifiedOptions, freeSpeed;

		/// <summary>
		/// Coworker sounds.
		/// </summary>
		private Common.Wrappers.Mp3Player coworkerSounds;

		/// <summary>
		/// A flag to indicate whether the briefing has been shown for this scenario.
		/// </summary>
		public bool BriefingShown;

		/// <summary>
		/// Stops saving in the middle of loading.
		/// </summary>
		bool Loading = false;

		/// <summary>
		/// Stores when the game was last saved.
		/// </summary>
		private DateTime lastSaved = DateTime.Now;
		/// <summary>
		/// Starts null until it is assigned.
		/// </summary>
		private SimLoadSave currentLoadSave;

		/// <summary>
		/// Starts false.
		/// </summary>
		bool requestingHelp;
		/// <summary>
		/// Starts false. A flag like this gives a caller two alternating states to switch between.
		/// </summary>
		bool pauseBlinkToggle = false;
		/// <summary>
		/// Both counters start at zero.
		/// </summary>
		int currentSaveBlinks = 0;
		int currentMessageBlinks = 0;

		/// <summary>
		/// Keyed by Consist object, so lookups use Consist's own Equals and GetHashCode.
		/// Dictionary.Add throws if the same consist is added twice, while the indexer replaces the
		/// existing entry. Looking up a missing consist with the indexer throws
		/// KeyNotFoundException, and TryGetValue does not.
		/// </summary>
		Dictionary<Consist, Speedometer> activeSpeedometers = new Dictionary<Consist, Speedometer>();

		/// <summary>
		/// The networking and multiplayer references all start null. The bool on the last of these
		/// lines starts false.
		/// </summary>
		private ChatWindow chatWindow;
		private NetworkManagerServer networkManagerServer;
		private MultiPlayerStatusForm mpStatusForm;
		private StateMonitor NetworkServerStateMonitor;
		private ServerCentral serverCentral;
		private PortCheck portcheck;
		private bool PortForwardProblem;

		#endregion

		/// <summary>
		/// Binds to the Unicode entry point of the Win32 LogonUser function in advapi32.dll. It
		/// returns true on success and writes a token handle to accessToken. Because SetLastError
		/// is true, the Windows error code after a failed call can be read with
		/// Marshal.GetLastWin32Error. The token is a Windows handle that the caller owns and must
		/// close. The two LOGON_TYPE constants above match its logonType and logonProvider
		/// parameters.
		/// </summary>
		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern bool LogonUser( string userName, string domain, string passWord, int logonType, int logonProvider, ref IntPtr accessToken );

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			// disposing is true when Dispose() is called directly, and false when the call comes
			// from the finalizer. The finalizer path must not touch other managed objects, so
			// components is released only on the direct path. The null check covers a form whose
			// designer never created the container.
			if ( disposing && ( components != null ) )
			{
				// Disposing the container also disposes each component added to it.
				components.Dispose();
			}
			// This runs on both paths, after the form's own components are released, so the base
			// Form can free its window handle and child controls. Leaving it out would leave those
			// resources to the finalizer.
			base.Dispose( disposing );
		}
	}
}
