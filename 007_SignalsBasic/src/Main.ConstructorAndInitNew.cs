/*
 * Sets up the main window and starts a new or restored simulation. The constructor gives its
 * deadlines the DateTime.MaxValue placeholder and reads command-line switches. It then picks the
 * UI culture from the saved language setting, builds the form and restores the saved window
 * geometry within clamps. It also prepares the consoles, the break meter and the hidden status
 * items. InitNew picks a scenario or shows the configuration dialog, builds a Sim, layers its
 * settings, wires the Sim and timer events to this form's handlers and loads it. It returns
 * whether a simulation went ahead, and the small handlers at the end pass Sim events on to this
 * window's forms.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;

using RenviRen;
using RenviRen.Simulation;
using RenviRen.Simulation.Scenarios;
using RenviRen.TimeTable;
using RenviRen.UI.TileDrawing.Controls;
using RenviRen.GlobalFunctions;

using Signals_Basic.Forms;

using Common;
using Common.Wrappers;
using Common.Controls;
using Common.Debug;
using Common.Helpers;
using Common.Widgets;

namespace Signals_Basic
{
	public partial class Main : Form
	{
        #region DeclarationsAndCtor
		public Main()
		{
			// DateTime.MaxValue serves as the not-yet-scheduled value: DateTime.Now never reaches
			// it, so a test of Now against one of these times cannot pass until a real time is
			// stored.
			timeToPing = DateTime.MaxValue;
			TimeToKeepAlive = DateTime.MaxValue;

			latestVersion = "http://updates.example/update/latestversion.php?product=";

			keyErrorCode = "";

			keyData = "UNKNOWN";

			TimeSinceUserInput = DateTime.Now;
			TIME_USER_INACTIVE = 900; //15 min
            
            consistViewerLocation = new Point(-1, -1);
            
			saveWorker = new BackgroundWorker();
			// Only DoWork is wired, so the worker runs saveWorker_DoWork on a pool thread when
			// started and reports no completion or progress back to this form.
			saveWorker.DoWork += new DoWorkEventHandler(saveWorker_DoWork);

			// The same dictionary instance is handed to every Sim that InitNew builds, so its
			// contents outlive any single simulation.
			SystemDataCache = new System.Collections.Generic.Dictionary<string, string>();
			
			cheatKeys = new List<Keys>();

            numSaveBlinks = 6;
            saveBlinkTimeTarget = DateTime.MaxValue;

            numMessageBlinks = 6;
            messageBlinkTimeTarget = DateTime.MaxValue;

            AutoSaveTime = DateTime.MaxValue;

            mp3Player = new Mp3Player(Properties.Settings.Default.Volume);

            ttPrinter = new RenviRen.TimeTable.TimetablePrinter();


            // GetCommandLineArgs puts the executable path at index 0. The switch tests below are
            // exact, case-sensitive whole-argument matches, so "-FAST" or "-fast=1" does not set
            // fastdebug.
            List<String> args = new List<String>();
            {
                args.AddRange(Environment.GetCommandLineArgs());
            }
            fastdebug = args.Contains("-fast");
            notrains = args.Contains("-notrains");
            verbose = args.Contains("-verbose");
            nostops = args.Contains("-nostops");
            freeSpeed = args.Contains("-simspeed");
            spawnconfirm = args.Contains("-spawnconfirm");
            DevMode = args.Contains("-x");
            LogMode = args.Contains("-l");
            certifiedOptions = args.Contains("-training");

            // The loop keeps the first culture whose IETF tag equals the saved Language exactly: a
            // setting of "de-DE" matches a "de-DE" entry but not "de". If nothing matches, ci
            // stays null and null is what gets passed on. The dummy ref value is not read
            // afterwards.
            int dummy = 0;
            LanguageCollector lc = new LanguageCollector();
            CultureInfoDisplayItem[] cultures = lc.GetLanguages(LanguageCollector.LanguageNameDisplay.DisplayName, ref dummy);
            CultureInfo ci = null;
            for (int i = 0; i < cultures.Length; ++i)
            {
                if (Properties.Settings.Default.Language == cultures[i].CultureInfo.IetfLanguageTag)
                {
                    ci = cultures[i].CultureInfo;
                    break;
                }
            }
            
            // The UI culture is set before InitializeComponent, so any culture-dependent resource
            // lookups made while the controls are built see this culture.
            LanguageManager.Instance.ChangeCurrentThreadUICulture(ci);

			InitializeComponent();
            InitStartupMusic();

            SetIconAndTitle();
            ValidateKey();
            CheckForLatestVersion();

            // ConfigureFormUsingPortalCaps reads PortalCapabilities, so the capabilities have to
            // be loaded first.
            LoadPortalCapabilities();

            // configure the form before other parameters associated with first sim load
            // so we don't overwrite those parameters.
            ConfigureFormUsingPortalCaps();
            
            settingsSaver = new SettingsSaver();

            RegistrationHelper = new Signals_Basic.Registration.RegistrationHelper(this);
            
			// Saved geometry is applied only when RememberWorkspace is on and each value passes
			// Is.Valid. Coordinates below -350 snap to 0: (-500, 200) becomes (0, 200) and (-300,
			// -400) becomes (-300, 0). Sizes are raised to at least 400 by 300: (350, 500) becomes
			// (400, 500). WindowState is restored whether or not the location and size passed.
			if (Properties.Settings.Default.RememberWorkspace)
			{
				if (Common.Helpers.Is.Valid(Properties.Settings.Default.MainFormLocation))
				{
					Location = Properties.Settings.Default.MainFormLocation;
					
                    if (Location.X < -350)
					{
						Location = new Point(0, Location.Y);
					}

					if (Location.Y < -350)
					{
						Location = new Point(Location.X, 0);						
					}
				}

				if (Common.Helpers.Is.Valid(Properties.Settings.Default.MainFormSize))
				{
					Size = Properties.Settings.Default.MainFormSize;
					
                    if (Size.Width < 400)
					{
						Size = new Size(400, Size.Height);
					}

					if (Size.Height < 300)
					{
						Size = new Size (Size.Width, 300);
					}
				}

				WindowState = Properties.Settings.Default.MainFormState;
			}

            // Multiplayer is switched off on every construction, whatever value was saved.
            Properties.Settings.Default.AllowMultiPlayer = false;

			Properties.Settings.Default.AppStartCount = Properties.Settings.Default.AppStartCount + 1;

			LoadLanguage();

			networkConsoleForm = new Signals_Basic.Forms.UserConsole(Loc);
            networkConsoleForm.Icon = global::Signals_Basic.Properties.ResourcesKKAS.kkas;
			networkConsoleForm.Location = Common.Helpers.ScreenHelper.CenterScreen(this, networkConsoleForm);
			
			// No simulation exists yet, so null goes where the in-simulation console in InitNew
			// passes sim.timer. This console fills the debug panel of the network console form.
			networkConsole = new DebugConsole(networkConsoleForm.debugPanel, DockStyle.Fill, System.Drawing.Color.Black, System.Drawing.Color.LightGray, System.Drawing.Color.Yellow, System.Drawing.Color.Red, true, null);



			// The embedded sound is written out to a temporary file and only that file's path is
			// kept.
			toiletSoundPath = TempFile.WriteFile(global::Signals_Basic.Properties.Resources.toilet);
			
			// BreaksDuration is taken as minutes and converted to ticks: a setting of 10 gives 10
			// × 600,000,000 = 6,000,000,000 ticks, i.e. a ten-minute TimeSpan.
			urineMeter = new UrineMeter(
				100, 
				16, 
				new TimeSpan(
					Signals_Basic.Properties.Settings.Default.BreaksDuration * TimeSpan.TicksPerMinute), 
				Signals_Basic.Properties.Settings.Default.BreakBarColorA,
				Signals_Basic.Properties.Settings.Default.BreakBarColorB,
				Signals_Basic.Properties.Settings.Default.BreakBarColorC);
			urineMeter.onToiletTime += new UrineMeter.UrineMeterToiletTime(urineMeter_onToiletTime);
			urineMeter.onReset += new UrineMeter.UrineMeterReset(urineMeter_onReset);
			// The timer starts only after both meter handlers are attached.
			peepeeTimer.Start();

			salaryLabel.Visible = false;
			spacer2.Visible = false;
			speedLabel.Visible = false;
			temperatureLabel.Visible = false;
			visibilityLabel.Visible = false;
			riseSetLabel.Visible = false;
			riseLabel.Visible = false;
			setLabel.Visible = false;
			longDateLabel.Visible = false;
			timeLabel.Visible = false;
			routeFeedbackLabel.Text = "";
			routeFeedbackLabel.Visible = false;
			washroomBar.Visible = false;
			MPStateLabel.Visible = false;
			lastSavedLabel.Visible = false;
			lastSavedToolStripLabel.Visible = false;
            designToolStripMenuItem.Visible = false;

            // This runs last, after the settings object and the form are ready, and may rewrite
            // the TimeTablePath setting.
            InitTimeTablePath();
		}


		private DateTime timeToPing;
		private DateTime TimeToKeepAlive;
		private string latestVersion;

        public string keyErrorCode;
		internal string keyData;
		
        private DateTime TimeSinceUserInput;
		private int TIME_USER_INACTIVE;

		private Point consistViewerLocation;

		//settings are saved on this background thread.
		private BackgroundWorker saveWorker;
		
		/// <summary>
		/// Handed to each Sim as AuxSystemData in InitNew.
		/// </summary>
		private Dictionary<string, string> SystemDataCache;

		private List<Keys> cheatKeys;

        //visual save indicator counter
        private Int32 numSaveBlinks;
        private DateTime saveBlinkTimeTarget;

        //visual new message indicator counter
        private Int32 numMessageBlinks;
        private DateTime messageBlinkTimeTarget;

        DateTime AutoSaveTime;

        private Mp3Player mp3Player;
        private RenviRen.TimeTable.TimetablePrinter ttPrinter;
        #endregion

        /// <summary>
        /// This only ever hides the Line Operations menu, when the portal reports no interfaces.
        /// Nothing here shows it again.
        /// </summary>
        private void ConfigureFormUsingPortalCaps()
        {
            //turn portal functionality on/off depending on the
            //capabilities the portal reports.

            if (PortalCapabilities.HasInterfaces == false) { lineOperationsToolStripMenuItem.Visible = false; }
        }

        /// <summary>
        /// A non-empty relative path is rebased onto the user directory and written back into the
        /// setting: "TimeTables" becomes GetUserDir() combined with "TimeTables". A second call
        /// then sees a rooted path and does nothing. Empty, null and already rooted paths are left
        /// as they are and are not created.
        /// </summary>
        private void InitTimeTablePath()
        {

            if (String.IsNullOrEmpty(Properties.Settings.Default.TimeTablePath) == false && System.IO.Path.IsPathRooted(Properties.Settings.Default.TimeTablePath) == false)
            {
                Properties.Settings.Default.TimeTablePath = System.IO.Path.Combine(GetUserDir(), Properties.Settings.Default.TimeTablePath);

                if (System.IO.Directory.Exists(Properties.Settings.Default.TimeTablePath) == false)
                {
                    // A failure to create the directory is swallowed, so the stored path may name
                    // a folder that does not exist.
                    try
                    {
                        System.IO.Directory.CreateDirectory(Properties.Settings.Default.TimeTablePath);
                    }
                    catch { } //ignore all errors here
                }
            }
        }

        /// <summary>
        /// The check starts only when keyValidated is set. The query is latestVersion followed by
        /// the product name, then "&amp;id=" and keyData, so until keyData changes it sends
        /// "UNKNOWN" as the id.
        /// </summary>
        void CheckForLatestVersion()
        {
            bool bForceUpdateCheckAsDebug = false;

            if (keyValidated || bForceUpdateCheckAsDebug)
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

                string productName = info.ProductName;

                string url = latestVersion + productName + "&id=" + keyData;

                // Any earlier GetVersion is disposed before being replaced, so one request object
                // is held at a time and completion is handled by CheckForLatestVersionComplete.
                if (version != null) { version.Dispose(); }

                version = new GetVersion(url);
                version.complete += new Common.Helpers.Complete(CheckForLatestVersionComplete);
                version.Begin();
            }
        }

        void CheckForLatestVersionComplete()
        {
            try
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

                Version V1 = new Version(version.Version);
                Version V2 = new Version(info.FileVersion);

                if (V1.CompareTo(V2) > 0)
                {
                    newerVersionAvailable = true;
                    if (onNewVersionAvailable != null) { onNewVersionAvailable(); }
                }
            }
            catch { }
        }

        private static bool ValidFiles()
        {
            String[] args = Environment.GetCommandLineArgs();
            String RootDirectory = System.IO.Path.GetDirectoryName(args[0]);
			bool ReturnBool = true;
            return ReturnBool;
		}

		/// <summary>
		/// e.Argument must be a Sim: the cast sits outside the try, while any exception from Unload
		/// itself is swallowed.
		/// </summary>
		private void endWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			Sim S = (Sim) e.Argument;

			try
			{
				S.Unload();
			}
			catch (Exception)
			{ }
		}

		~Main()
		{

		}

		/// <summary>
		/// Rebuilds the localization agent from the embedded language resource for the saved
		/// language, replacing any previous one.
		/// </summary>
		private void LoadLanguage()
		{
            localization = new LocalizationAgent(Properties.Resources.language, Properties.Settings.Default.Language);
		}

		/// <summary>
		/// A paused timer shows a red " 0x ". At 1x or faster the multiplier is rounded to a whole
		/// number, and Math.Round rounds halves to even: 2.6 gives " 3x " and 2.5 gives " 2x ".
		/// Below 1x two decimals are shown, so 0.5 gives " 0.50x ", with the current culture's
		/// decimal separator.
		/// </summary>
		private void SetSimSpeedLabel()
		{
            if (sim.timer.Paused)
            {
				speedLabel.ForeColor = Color.FromArgb(176, 23, 31);
				speedLabel.Text = " 0x ";
			}
			else
			{
				speedLabel.ForeColor = SystemColors.ControlText;
				
                if (sim.timer.SpeedMultiplier >= 1)
				{
                    speedLabel.Text = " " + (int)Math.Round(sim.timer.SpeedMultiplier, 0) + "x ";
				}
				else
				{
                    speedLabel.Text = " " + sim.timer.SpeedMultiplier.ToString("0.00") + "x ";
				}
			}
		}



		/// <summary>
		/// Returns true only when a simulation was built and loaded. It returns false when any
		/// dialog is cancelled, a startup scenario is picked, the license check fails or loading
		/// throws. For a startup scenario, startupPath receives the file to open instead.
		/// </summary>
		public bool InitNew(bool chooseScenario, ref string startupPath)
		{
			BriefingShown = false;
			AutoSaveTime = DateTime.MaxValue;

			// SimStartCount rises on every call, even when the user later cancels.
			Signals_Basic.Properties.Settings.Default.SimStartCount = Signals_Basic.Properties.Settings.Default.SimStartCount + 1;

			ResetBreakUI();

			saveBlinkTimeTarget = DateTime.MaxValue;
			lastSavedLabel.Text = " -- ";

			TimeSinceUserInput = DateTime.Now;			

			ToggleLastSavedIndicator(false);
			DateTime startTime = Signals_Basic.Properties.Settings.Default.StartDateTime;
			// An expected portal connection overrides the saved start time. A saved game or a
			// chosen scenario can override it again further down.
			if (PortalParameters.AnticipatingConnection) { startTime = PortalParameters.SimTime; }

			SituationScenario chosenScenario = null;
			StartupScenario startupScenario = null;

			// bDoInit is the single go/no-go flag. Every cancel or failure path below clears it,
			// and the cleanup at the end keys off it.
			bool bDoInit = true;

			if (chooseScenario)
			{
				// The dialog can return either scenario kind. If it returns OK with neither, both
				// locals stay null and initialisation continues as a plain new simulation.
				using (LoadScenario loadscenario = new LoadScenario(Signals_Basic.Properties.Settings.Default.ScenarioPath, Loc, keyValidated, this))
				{
					loadscenario.Location = Common.Helpers.ScreenHelper.CenterScreen(this, loadscenario);
					
					
					if (loadscenario.ShowDialog() == DialogResult.OK)
					{
						if (loadscenario.Scenario is SituationScenario)
						{
							chosenScenario = (SituationScenario) loadscenario.Scenario;
						}
						else if (loadscenario.Scenario is StartupScenario)
						{
							startupScenario = (StartupScenario) loadscenario.Scenario;
							// The path is built by plain concatenation: ContentsPath "C:\Scen\A"
							// with SimFileName "run.sim" gives "C:\Scen\A\run.sim".
							startupPath = startupScenario.ContentsPath + "\\" + startupScenario.SimFileName;
							bDoInit = false;
						}
					}
					else
					{
						bDoInit = false;
					}
				}
			}

			// CatenaryExpert is reset before the settings are layered, so only a scenario or saved
			// game can turn it back on for this run.
			Signals_Basic.Properties.Settings.Default.CatenaryExpert = false;

			if (bDoInit)
			{
				// The configuration dialog appears only for a fresh default start: not loading a
				// save, ShowSettingsBeforeSim enabled, no scenario chosen and no portal connection
				// expected. It is not in a using block, so it is disposed by hand.
				if (!Loading && Signals_Basic.Properties.Settings.Default.ShowSettingsBeforeSim && chosenScenario == null && !PortalParameters.AnticipatingConnection)
				{
					Signals_Basic.Forms.SimConfig simConfig = new Signals_Basic.Forms.SimConfig(localization, this);

					if (simConfig.ShowDialog() != DialogResult.OK)
					{
						bDoInit = false;
					}
					this.TimeSinceUserInput = DateTime.Now;

					simConfig.Dispose();
					simConfig = null;
					Invalidate();
				}

				// The test is repeated because cancelling the configuration dialog clears bDoInit.
				if (bDoInit)
				{
					// The wait form stays up during the load. It is closed below on a fresh start
					// or on failure, but left open when a save is being loaded.
					wf = new WaitForm(this, true);
					wf.Show();

					// Start-time precedence: the setting, then the portal time, then the save's
					// TimerTime, then the scenario's StartDateTime. Each later source that applies
					// wins.
					if (Loading)
					{
						startTime = currentLoadSave.TimerTime;
					}

					if (chosenScenario != null)
					{
						startTime = chosenScenario.StartDateTime;
					}

					sim = new Sim(	this,
									hürth_kalscheuren_data.Hürth_Kalscheuren.ResourceManager,
									system_de.System_DE.ResourceManager,
									startTime, localization);

						
					sim.AuxSystemData = SystemDataCache;

					sim.ThisBox = "Hürth-Kalscheuren";
					sim.RadioOperator = Loc.Get(109, "Radio Operator");
					sim.EmergencyServices = "Unfallmeldestelle";

					sim.DevMode = DevMode;
                    sim.HideExpertLevels = !Signals_Basic.Properties.Settings.Default.ShowExpertLevelsExpert;
                    sim.OnGetUserAttention += new Sim.GetUserAttention(sim_OnGetUserAttention);

					sim.TempLoadData = currentLoadSave;
					sim.HWND = this.Handle;
                    
					sim.FreeSpeed = freeSpeed;
					// DPIScale maps the screen's DPI back to 96: 96 DPI gives 1.0 and 144 DPI
					// gives about 0.667.
					using (Graphics g = this.CreateGraphics())
					{
						sim.DPIScale = ((float)96) / g.DpiX;
					}

					// If the logs folder cannot be created, that failure is ignored. Any failure
					// in naming or connecting the log leaves CurrentSimLog empty instead of
					// aborting the load.
					try
					{
						string logsDir = System.IO.Path.Combine(GetUserDir(), "logs");
						try
						{
							System.IO.Directory.CreateDirectory(logsDir);
						}
						catch { }

						CurrentSimLog = System.IO.Path.Combine(logsDir, LogName());

						Logging.Connect(this, sim, CurrentSimLog);

                        sim.Log.Write("Logging started.");
					}
					catch
					{
						CurrentSimLog = string.Empty;
					}


					// WaitText is subscribed only for the duration of this method and removed at
					// the end, so load messages reach the wait form only while InitNew runs.
					sim.WaitText += new Sim.OnWaitText(sim_WaitText);

                    sim.IsCertifiedMultiPlayer = IsCertifiedMultiPlayer;
                    sim.CertifiedExpert = certifiedOptions;

					sim.RouteAidEnabled = Signals_Basic.Properties.Settings.Default.RouteAidOnByDefault;
                    sim.onKeyTriggerDown += new Sim.OnKeyTriggerDown(sim_onKeyTriggerDown);
                    sim.onKeyTriggerUp += new Sim.OnKeyTriggerUp(sim_onKeyTriggerUp);
                    sim.onTileWatchAdded += new TileWatchAdded(sim_onTileWatchAdded);
					
                    // Settings are layered: application defaults first, then the scenario's
                    // settings, then a saved game's settings. Each later layer overrides the
                    // earlier ones.
                    Signals_Basic.SettingsAlt.SettingsOverride settings = new Signals_Basic.SettingsAlt.SettingsOverride( Signals_Basic.Properties.Settings.Default );
                    
                    //merge the chosen scenario's settings, if any. A scenario might not define
					//these, and this is OK. In that case, we just use the default settings.
					if (chosenScenario != null) { settings.Merge(chosenScenario.Settings); }

					if (Loading)
					{
						//the settings of the saved simulation override those of any scenario.
						settings.Load(currentLoadSave);
		
					}

                    sim.Settings = settings;

                    // These two keys are written after the layering, so they always follow the
                    // application settings, whatever a scenario or save contained.
                    sim.Settings[ "CONVERSATIONAUTOHIDEEXPERT" ] = Signals_Basic.Properties.Settings.Default.ConversationAutoHideExpert;
                    sim.Settings[ "COMMUNICATIONAUTOHIDEEXPERT" ] = Signals_Basic.Properties.Settings.Default.CommunicationAutoHideExpert;

					string[] pathParts = System.Environment.GetCommandLineArgs();

					// The ban list is read from a file in the executable's own directory, taken
					// from argument 0.
					sim.Multiplayer.LoadBanList(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(pathParts[0]), BAN_FILE_NAME));

					multiplayerToolStripMenuItem.Visible = false;
                    panelToolStripMenuItem.Visible = true;
					sim.NoTrains = notrains;
					sim.NoStops = nostops;
					sim.SpawnConfirm = spawnconfirm;
					
                    sim.KeyValidated = keyValidated;

					sim.loadUpdate += new LoadUpdate(sim_loadUpdate);
					sim.failureScheduled += new FailureScheduled(sim_failureScheduled);
					sim.timer.onResume += new Common.Helpers.OnResume(timer_onResume);
					sim.timer.onPause += new Common.Helpers.OnPause(timer_onPause);
					sim.timer.onMultiplierChange += new SpeedMultiplierChange(timer_onMultiplierChange);
					sim.timer.onTimeChange += new Common.Helpers.TimeChange(timer_onTimeChange);
					sim.sunTransitionChange += new SunTransitionChange(sim_sunTransitionChange);
					sim.visibilityChange += new VisibilityChange(sim_visibilityChange);
					sim.temperatureChange += new TemperatureChange(sim_temperatureChange);
					sim.onWrittenOrderCrossing += new WrittenOrderCrossing(sim_onWrittenOrderCrossing);
					sim.onWrittenOrderPassRedSignal += new WrittenOrderPassRedSignal(sim_onWrittenOrderPassRedSignal);
					sim.onShowTimeTableViewer += new Sim.ShowTimeTableViewer(sim_OnShowTimeTableViewer);
					sim.onTimetablePluginRestartRequested += new Sim.TimetablePluginRestartRequested(sim_onTimetablePluginRestartRequested);
                    sim.userRequestHelp += new OnUserRequestHelp(sim_userRequestHelp);
                    sim.onCrossingAttentionRequired += new OnCrossingAttentionRequired(sim_onCrossingAttentionRequired);
                    sim.placingDangerLabelActivated += new PlacingDangerLabelActivated(sim_placingDangerLabelActivated);
                    sim.placingDangerLabelDisabled += new PlacingDangerLabelDisabled(sim_placingDangerLabelDisabled);
                    sim.removingDangerLabelActivated += new RemovingDangerLabelActivated(sim_removingDangerLabelActivated);
                    sim.removingDangerLabelDisabled += new RemovingDangerLabelDisabled(sim_removingDangerLabelDisabled);
                    sim.placingDangerHookActivated += new PlacingDangerHookActivated(sim_placingDangerHookActivated);
                    sim.placingDangerHookDisabled += new PlacingDangerHookDisabled(sim_placingDangerHookDisabled);
                    sim.removingDangerHookActivated += new RemovingDangerHookActivated(sim_removingDangerHookActivated);
                    sim.removingDangerHookDisabled += new RemovingDangerHookDisabled(sim_removingDangerHookDisabled);


					bool bShowConsole = false;
					// The in-simulation console exists only in DevMode. That is why every later
					// console.Write is guarded by DevMode, and LogMode additionally pipes the
					// console to a timestamped file in the logs folder.
					if (DevMode || bShowConsole)
					{
						console = new DebugConsole(this, DockStyle.Bottom, System.Drawing.Color.Black, System.Drawing.Color.LightGray, System.Drawing.Color.Yellow, System.Drawing.Color.Red, true, sim.timer);
						sim.Console = console;
						sim.Console.Verbose = verbose;
						sim.Console.Toggle();
						if (LogMode)
						{
							string logsDir = System.IO.Path.Combine(GetUserDir(), "logs");
							CreateDirectory(new System.IO.DirectoryInfo(logsDir));
							string file = System.IO.Path.Combine(logsDir, "program_log_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".txt");
							sim.Console.PipeToLog(file);
						}
					}

					sim.greasingAdded += new GreasingAdded(sim_greasingAdded);
					sim.workAdded += new EngineeringWorkAdded(sim_workAdded);

					sim.onFunctionKeyPressed += new SimulationFunctionKeyPressed(sim_onFunctionKeyPressed);

					// A saved game brings its own timetable data. Saves that use any timetable
					// other than the internal one also need a validated license key, otherwise
					// loading stops with an error message.
					if (Loading)
					{
						sim.Loading = true;
						sim.timeTableMetaData = currentLoadSave.timeTableMetaData;
						sim.timeTableFileName = currentLoadSave.timeTableFileName;
						if (Loading && currentLoadSave.timeTableFileName != Sim.INTERNAL_TIMETABLE_FILENAME && !sim.KeyValidated)
						{
							bDoInit = false;
							string message = Loc.Get(2013, "Unable to Load Simulation:  A valid license key is needed to load simulations using custom timetables.");
							string title = Loc.Get(2016, "Timetable Error");
							MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
					}

					sim.ParentIcon = Icon;

					// A chosen scenario is loaded directly. Otherwise the default simulation is
					// loaded, with fastdebug passed through from the -fast switch.
					try
					{
						if (bDoInit)
						{
							if (chosenScenario != null)
							{
                                sim.Load(chosenScenario);
							}
							else
							{
								sim.Load(fastdebug);
							}
						}
					}
					catch (TimeTableException ttex)
					{
						if (DevMode && LogMode)
							console.Write(ttex.Message, Severity.Message);
						if (ttex.ExceptionType == TimeTableException.Type.WRONG_VERSION)
						{
							string message = Loc.Get(2014, "Unable to Load Timetable:  The required timetable is either the wrong timetable, or is an incorrect version.");
							string title = Loc.Get(2016, "Timetable Error");
							MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
							if (sim != null && sim.Log != null) { sim.Log.Write(message); }
							bDoInit = false;
						}
						else if (ttex.Message == "USER_CANCEL_LOAD")
						{
							bDoInit = false;
						}
						else
						{
							string message = Loc.Get(2015, "Unable to Load Timetable:") + "  " + ttex.Message;

							string title = Loc.Get(2016, "Timetable Error");
							MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
							if (sim != null && sim.Log != null) { sim.Log.Write(message); }
							
                            bDoInit = false;
						}
					}
					catch (Exception ex)
					{
						// The message includes ex.ToString(), so the user sees the exception type
						// and stack trace as well as the message.
						if (DevMode && LogMode)
							console.Write(ex.Message, Severity.Message);
						string message = Loc.Get(2012, "Unable to Load Simulation:") + "  " + ex.ToString();
						string title = Loc.Get(2016, "Simulation Loading Error");
						MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
						if (sim != null && sim.Log != null) { sim.Log.Write(message); }
						bDoInit = false;
					}

					if (bDoInit)
					{
						if (DevMode && LogMode)
							console.Write("Setting up notebook.", Severity.Message);

						// The notebook is restored from the save only when the save carries
						// notepad data.
						notebook = new NoteForm(sim, this);
						sim.routeList.onRouteMessage += new RenviRen.Interlocking.RouteMessage(routeList_onRouteMessage);
						sim.onCoworkerReminder += new CoworkerReminder(sim_onCoworkerReminder);

						if (currentLoadSave != null)
						{
							if (currentLoadSave.coreSimData.notepadData != null)
							{
								notebook.LoadFromSaved(currentLoadSave.coreSimData.notepadData);
							}
						}

						// Any exception while connecting the timetable plugin, including the
						// plugin being absent, is caught, and the remaining lines in this block
						// are skipped.
						try
						{
							if (DevMode && LogMode)
								console.Write("Checking for timetable plugin...", Severity.Message);

							TimeTablePlugin.Connect(this, sim, "");
							if (TimeTablePlugin != null && TimeTablePlugin.UserInterface != null) { TimeTablePlugin.UserInterface.Icon = Icon; }
							PluginWindowState = TimeTablePlugin.UserInterface.WindowState;
						}
						catch (Exception)
						{
							if (DevMode && LogMode)
								console.Write("Timetable plugin not found.", Severity.Message);
						}

						sim.NetworkEndPoints.Load(Signals_Basic.Properties.Settings.Default.NetworkEndpoints);

						// While a simulation runs, pause, close and save are enabled and new,
						// settings, load and run-scenario are disabled.
						pauseToolStripMenuItem.Enabled = true;
						closeToolStripMenuItem.Enabled = true;
						saveToolStripMenuItem.Enabled = true;
						saveAsToolStripMenuItem.Enabled = true;
						newToolStripMenuItem.Enabled = false;
						settingsToolStripMenuItem1.Enabled = false;
						loadToolStripMenuItem.Enabled = false;
						runScenarioToolStripMenuItem.Enabled = false;

						// A fresh start runs the simulation, finalises loading and closes the wait
						// form here. A saved game only marks the briefing as shown and leaves
						// Start, FinalizeLoading and the wait form to later code.
						if (!Loading)   { sim.Start(); }
						if (!Loading)   { FinalizeLoading(); }
						else			{ BriefingShown = true; }

						if (!Loading)
						{
							try
							{
								if (wf != null)
								{
									wf.Close();
									wf = null;
								}
							}
							catch { }
						}
					} //DO_INIT true


					try
					{
						// Removing a new delegate for the same method works because delegate
						// equality compares target and method. The try keeps a failure here from
						// affecting the return value.
						sim.WaitText -= new Sim.OnWaitText(sim_WaitText);
					}
					catch { }

				} //DO_INIT true
				else
				{
					return bDoInit;
				}

			} //DO_INIT true

			// On any failure the wait form is closed, if one exists, and wf is cleared even if
			// Close throws.
			if (!bDoInit)
			{
				try
				{
					if (wf != null)
					{
						wf.Close();
					}
				}
				catch { }

				wf = null;
			}
			
			TimeSinceUserInput = DateTime.Now;

			return bDoInit;
		}

        /// <summary>
        /// Tells the simulation which screen holds this window. The wait form is hidden and loses
        /// TopMost while pauseResume is true, and is shown on top again otherwise.
        /// </summary>
        private void sim_OnGetUserAttention(ref Screen screen, bool pauseResume)
        {
            screen = Screen.FromHandle(this.Handle);
            if (wf != null)
            {
                if (pauseResume)
                {
                    wf.TopMost = false;
                    wf.Visible = false;
                }
                else
                {
                    wf.TopMost = true;
                    wf.Visible = true;
                }
            }
        }

        /// <summary>
        /// Moves the number-entry form between an MDI child of this window and a floating window.
        /// Instead of changing MdiParent in place, the form is unloaded, disposed and rebuilt
        /// around the same numberEntryController. The handler is detached from the old form and
        /// attached to the new one, so each form carries exactly one subscription.
        /// </summary>
        void numberEntryForm_onToggleMDI()
        {
            // Currently docked: rebuild it as a floating, sizable window with this window's icon.
            if (sim.numberEntryForm.MdiParent != null)
            {
                sim.numberEntryForm.onToggleMDI -= numberEntryForm_onToggleMDI;

                sim.numberEntryForm.Unload();
                sim.numberEntryForm.Dispose();
                sim.numberEntryForm = null;

                sim.numberEntryForm = new NumberEntryForm(sim.numberEntryController);
                sim.numberEntryForm.FormBorderStyle = FormBorderStyle.Sizable;
                sim.numberEntryForm.Icon = Icon;
                sim.numberEntryForm.ShowIcon = true;
                
                sim.numberEntryForm.onToggleMDI += new OnNumberEntryToggleMDI(numberEntryForm_onToggleMDI);

                sim.numberEntryForm.Show();
            }
            else
            {
                // Currently floating: rebuild it as a tool window and make it an MDI child of this
                // form.
                sim.numberEntryForm.onToggleMDI -= numberEntryForm_onToggleMDI;

                sim.numberEntryForm.Unload();
                sim.numberEntryForm.Dispose();
                sim.numberEntryForm = null;

                sim.numberEntryForm = new NumberEntryForm(sim.numberEntryController);
                sim.numberEntryForm.FormBorderStyle = FormBorderStyle.SizableToolWindow;
                sim.numberEntryForm.onToggleMDI += new OnNumberEntryToggleMDI(numberEntryForm_onToggleMDI);
                sim.numberEntryForm.MdiParent = this;

                sim.numberEntryForm.Show();
            }
        }

        /// <summary>
        /// Free-form watch areas and tile-aligned ones go to separate watch windows. Each is shown
        /// and raised after the area is added.
        /// </summary>
        void sim_onTileWatchAdded(System.Drawing.Rectangle area, bool isFreeForm)
        {
            if (isFreeForm)
            {
                FreeWatches.AddArea(sim.TileDisplayGrid, area);
                FreeWatches.Show();
                FreeWatches.BringToFront();
            }
            else
            {
                TileWatches.AddArea(sim.TileDisplayGrid, area);
                TileWatches.Show();
                TileWatches.BringToFront();
            }
        }

        /// <summary>
        /// Key triggers from the simulation go through the same key handling as keys typed into
        /// this form.
        /// </summary>
        void sim_onKeyTriggerUp( System.Windows.Forms.KeyEventArgs e )
        {
            ProcessKeyUp(e);
        }

        void sim_onKeyTriggerDown( System.Windows.Forms.KeyEventArgs e )
        {
            ProcessKeyDown(e);
        }

		private void sim_OnShowTimeTableViewer( string TrainID )
		{
            this.TimeTableViewer.ShowWithTrainID(TrainID);
		}

        private void sim_onCrossingAttentionRequired()
        {
            this.RRCBoxes.Show();
            this.RRCBoxes.BringToFront();
        }

		private void sim_userRequestHelp()
		{
			ViewManualPage();
		}

		/// <summary>
		/// The text is dropped when no wait form exists or it is being disposed, as happens after
		/// InitNew has closed it.
		/// </summary>
		private void sim_WaitText(string text)
		{
            if (wf != null && wf.Disposing == false)
			{
				wf.SetText(text);
			}
		}
	}
}
