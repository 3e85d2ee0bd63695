/*
 * Builds the simulator's main window and starts simulation sessions on it. The constructor turns
 * command-line switches into flags, applies the saved UI language, and restores the window bounds
 * from settings. It also starts a version check when a key is validated, and sets up the debug
 * console, the break meter and the status-bar items. InitNew runs one session load: it optionally
 * asks for a scenario and for pre-run settings, then builds a Sim, wires its events to handlers on
 * this form, layers the settings, loads it and connects the timetable plugin. Any step that stops
 * the load makes it return false. The remaining properties create child windows on first use,
 * mostly as MDI children bound to the current sim.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using RenviRen;
using RenviRen.Interlocking;
using RenviRen.Simulation;
using RenviRen.Simulation.Plugin;
using RenviRen.Simulation.Scenarios;
using RenviRen.TimeTable;
using RenviRen.Trains;

using Signals_Basic.SettingsAlt;

using Common;
using Common.Wrappers;
using Common.Debug;
using Common.Helpers;
using Common.RssFeedList;
using Common.RssFeedList.Types;
using Common.Widgets;

using Settings = Signals_Basic.Properties.Settings;

namespace Signals_Basic
{
    public partial class Main : System.Windows.Forms.Form
    {
        /// <summary>
        /// Used to retrieve latest version of application.
        /// </summary>
        string latestVersion = "http://updates.example/update/latestversion.php?product=";

        #region Initialization
        /// <summary>
        /// Raised from CheckForLatestVersionComplete only when the remote version is strictly newer
        /// than this assembly's file version, and only if something has subscribed.
        /// </summary>
        public event UpdateAvailable updateAvailable;

        public Main ()
        {
            // Prepare backgroundworker for saving.
            saveWorker.DoWork += new DoWorkEventHandler(saveWorker_DoWork);

            // Before we do anything, double check for command line parameters.
            List<string> cargs = new List<string>();
            // Element 0 of GetCommandLineArgs is the program path, so only whole, exactly matching
            // tokens count as switches below; for example "-Fast" or "-fast=1" leaves fastdebug
            // false.
            cargs.AddRange(Environment.GetCommandLineArgs());

            fastdebug = cargs.Contains("-fast");
            notrains = cargs.Contains("-notrains");
            verbose = cargs.Contains("-verbose");
            nostops = cargs.Contains("-nostops");
            freeSpeed = cargs.Contains("-simspeed");
            spawnconfirm = cargs.Contains("-spawnconfirm");
            certifiedOptions = cargs.Contains("-training");

            int current;
            LanguageCollector collector = new LanguageCollector();
            // current is required by GetLanguages as an out parameter and is not used afterwards.
            CultureInfoDisplayItem[] languages = collector.GetLanguages(LanguageCollector.LanguageNameDisplay.EnglishTranslation, out current);
            CultureInfo culture = null;

            // Picks the culture whose IETF tag equals the saved Language setting. If no entry
            // matches, culture stays null and is passed as null to ChangeCurrentThreadUICulture.
            for (int i = 0; i < languages.Length; i++)
            {
                if (Settings.Default.Language == languages[i].CultureInfo.IetfLanguageTag)
                {
                    culture = languages[i].CultureInfo;
                    break;
                }
            }
            // The UI culture is changed before InitializeComponent, so that resources loaded while
            // the designer-built controls are created follow the chosen language.
            LanguageManager.Instance.ChangeCurrentThreadUICulture(culture);

            InitializeComponent();

            Icon = Properties.Resources.hengelo_icon;
            // CheckForLatestVersion reads keyValidated and keyData, so in this order the key step
            // runs first and the check sees its outcome.
            ValidateKey();
            CheckForLatestVersion();
            settingsSaver = new SettingsSaver();

            // Position, size and window state are restored only when RememberWorkspace is set;
            // otherwise the designer defaults stay in place.
            if (Settings.Default.RememberWorkspace)
            {
                // load the saved location and size settings
                if (Is.Valid(Settings.Default.MainFormLocation))
                {
                    Location = Settings.Default.MainFormLocation;

                    // Each axis is clamped on its own: a coordinate below -350 is moved to 0. A
                    // saved (-500, 120) becomes (0, 120), while (-200, 120) is kept as it is.
                    if (Location.X < -350)
                    {
                        Location = new System.Drawing.Point(0, Location.Y);
                    }

                    if (Location.Y < -350)
                    {
                        Location = new System.Drawing.Point(Location.X, 0);
                    }

                }
                if (Is.Valid(Settings.Default.MainFormSize))
                {
                    Size = Settings.Default.MainFormSize;

                    // Enforces a minimum size of 400 x 300. A saved 320 x 600 becomes 400 x 600,
                    // and 800 x 250 becomes 800 x 300.
                    if (Size.Width < 400)
                    {
                        Size = new Size(400, Size.Height);
                    }

                    if (Size.Height < 300)
                    {
                        Size = new Size(Size.Width, 300);
                    }

                }
                // load the form's state
                WindowState = Settings.Default.MainFormState;
            }

            // Multiplayer permission is forced off at every start, whatever value was stored, and
            // the start counter goes up by one.
            Settings.Default.AllowMultiPlayer = false;
            Settings.Default.AppStartCount++;

            // LoadLanguage must run before the console form is built, because Loc returns the
            // localization field that LoadLanguage assigns.
            LoadLanguage();

            networkConsoleForm = new Forms.UserConsole(Loc);
            networkConsoleForm.Location = ScreenHelper.CenterScreen(this, networkConsoleForm);
            networkConsole = new DebugConsole(networkConsoleForm.debugPanel, DockStyle.Fill, Color.Black, Color.LightGray, Color.Yellow, Color.Red, true, null);
            // The embedded sound resource is written out to a temporary file, and only its path is
            // kept.
            toiletSoundPath = TempFile.WriteFile(Properties.Resources.toilet);

            // A TimeSpan built from ticks counts 10,000,000 per second, so 600,000,000 ticks is
            // one minute and the duration is BreaksDuration minutes. A setting of 15 gives 15
            // minutes. The product is computed as a long, so large settings do not overflow an
            // int.
            urineMeter = new UrineMeter(100, 16, new TimeSpan(600000000L * Settings.Default.BreaksDuration), Settings.Default.BreakBarColorA, Settings.Default.BreakBarColorB, Settings.Default.BreakBarColorC);
            urineMeter.onToiletTime += new UrineMeter.UrineMeterToiletTime(urineMeter_onToiletTime);
            urineMeter.onReset += new UrineMeter.UrineMeterReset(urineMeter_onReset);

            // The timer is started only after both meter handlers are attached.
            peepeeTimer.Start();

            // These status-bar and menu items start hidden, and the route feedback text starts
            // empty.
            salaryLabel.Visible = false;
            spacer2.Visible = false;
            speedLabel.Visible = false;
            temperatureLabel.Visible = false;
            visibilityLabel.Visible = false;
            riseSetLabel.Visible = false;
            riseLabel.Visible = false;
            setLabel.Visible = false;
            longDateLabel.Visible = false;
            routeFeedbackLabel.Text = "";
            routeFeedbackLabel.Visible = false;
            washroomBar.Visible = false;
            MPStateLabel.Visible = false;
            lastSavedLabel.Visible = false;
            lastSavedToolStripLabel.Visible = false;
            designToolStripMenuItem.Visible = false;

            InitTimeTablePath();
        }

        /// <summary>
        /// Turns a relative TimeTablePath setting into an absolute one under the user directory.
        /// For example, "timetables" becomes GetUserDir() combined with "timetables". An empty or
        /// already rooted path is left unchanged. The setting is overwritten with the rooted
        /// result, so a later call does not combine it a second time. A failure to create the
        /// folder is swallowed, so the setting may name a folder that does not exist.
        /// </summary>
        private void InitTimeTablePath ()
        {
            if (!string.IsNullOrEmpty(Settings.Default.TimeTablePath) && !Path.IsPathRooted(Settings.Default.TimeTablePath))
            {
                Settings.Default.TimeTablePath = Path.Combine(GetUserDir(), Settings.Default.TimeTablePath);

                if (!Directory.Exists(Settings.Default.TimeTablePath))
                {
                    try
                    {
                        Directory.CreateDirectory(Settings.Default.TimeTablePath);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Runs only with a validated key. The query is the base address with the product name and
        /// keyData appended. Any earlier GetVersion is disposed before it is replaced. Begin starts
        /// the request, and its complete event calls CheckForLatestVersionComplete.
        /// </summary>
        private void CheckForLatestVersion ()
        {
            if (keyValidated)
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                string product = info.ProductName;
                string url = latestVersion + product + "&id=" + keyData;

                if (version != null)
                    version.Dispose();
                version = new GetVersion(url);
                version.complete += new Complete(CheckForLatestVersionComplete);
                version.Begin();
            }
        }

        /// <summary>
        /// System.Version compares its parts as numbers, so "1.2.10" counts as newer than "1.2.9",
        /// unlike a string comparison. A null, empty or badly formed version string throws inside
        /// the try and is swallowed, so no update is flagged. The local latestVersion hides the
        /// field of the same name only inside this method.
        /// </summary>
        private void CheckForLatestVersionComplete ()
        {
            try
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                Version latestVersion = new Version(version.Version);
                Version localVersion = new Version(info.FileVersion);

                if (latestVersion.CompareTo(localVersion) > 0)
                {
                    newerVersionAvailable = true;

                    if (updateAvailable != null)
                    {
                        updateAvailable();
                    }
                }
            }
            catch { }
        }

        private static bool ValidFiles ()
        {
            string[] args = Environment.GetCommandLineArgs();
            string dir = Path.GetDirectoryName(args[0]);
            bool ret = true;
            return ret;
        }
        #endregion;

        #region Destructor
        /// <summary>
        /// Unloads the Sim handed over as the worker argument and discards any exception from
        /// Unload. The cast is outside the try, so an argument that is not a Sim throws there.
        /// </summary>
        private void endWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Sim sim = (Sim)e.Argument;
            try
            {
                sim.Unload();
            }
            catch (Exception)
            {
            }
        }
        ~Main()
        {
        }
        #endregion;

        #region Load a new Simulation
        /// <summary>
        /// Builds a new agent from the embedded language resource and the saved Language setting,
        /// and replaces the previous agent, so Loc returns the new one from then on.
        /// </summary>
        void LoadLanguage()
        {
            localization = new LocalizationAgent(Properties.Resources.language, Settings.Default.Language);
        }

        /// <summary>
        /// Initialize simulation.
        /// Load a choosen Simulation.
        /// </summary> 
        public bool InitNew(bool chooseScenario, ref string startupPath)
        {
            // Returns true only when a Sim was created, loaded and connected. The Loading flag and
            // currentLoadSave decide whether this is a fresh session or a restored save.
            // startupPath is written only when the dialog returns a startup scenario.
            ResetUI();

            // MaxValue means "never" for these targets, so no save blink and no autosave can fire
            // until later code sets a real time.
            saveBlinkTimeTarget = DateTime.MaxValue;
            lastSavedLabel.Text = " -- ";
            AutoSaveTime = DateTime.MaxValue;
            TimeSinceUserInput = DateTime.Now;
            ToggleLastSavedIndicator(false);

            // This default start time can be replaced in turn by the settings dialog, a saved
            // game, a situation scenario or the fixed value further down.
            DateTime time = Settings.Default.StartDateTime;

            SituationScenario sitcene = null;
            StartupScenario scene = null;
            // cont records whether loading goes on. Each branch that stops the load sets it to
            // false, and it becomes the return value.
            bool cont = true;
            if (chooseScenario)
            {
                // A situation scenario is loaded in this process. A startup scenario writes its
                // sim file path into startupPath and stops here so the caller can handle that
                // path; for example, ContentsPath "dir" and SimFileName "a.sim" give "dir\a.sim".
                // A cancelled dialog also stops the load.
                using (Forms.LoadScenario dialog = new Forms.LoadScenario(Settings.Default.ScenarioPath, Loc, keyValidated, this))
                {
                    dialog.Location = ScreenHelper.CenterScreen(this, dialog);

                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        if (dialog.Scenario is SituationScenario)
                        {
                            sitcene = (SituationScenario)dialog.Scenario;
                        }
                        else if (dialog.Scenario is StartupScenario)
                        {
                            scene = (StartupScenario)dialog.Scenario;
                            startupPath = scene.ContentsPath + "\\" + scene.SimFileName;
                            cont = false;
                        }
                    }
                    else
                    {
                        cont = false;
                    }
                }
            }
            if (cont)
            {
                // The settings dialog appears only for a fresh session without a situation
                // scenario. Cancelling it stops the load before any wait form exists.
                if (!Loading)
                {
                    if (Settings.Default.ShowSettingsBeforeSim && sitcene == null)
                    {
                        Forms.SimConfig config = new Forms.SimConfig(localization, this);
                        if (config.ShowDialog() == DialogResult.OK)
                            time = config.SelectedDateTime;
                        else
                            cont = false;
                        // Time spent in the dialog counts as user activity, so the inactivity
                        // timestamp is refreshed.
                        TimeSinceUserInput = DateTime.Now;
                        config.Dispose();
                        config = null;

                        Invalidate();
                    }
                }
                if (cont)
                {
                    // On a failed load this wait form is closed at the end of the method. On a
                    // fresh successful load it is closed after FinalizeLoading. On a successful
                    // restore of a saved game it is left open here.
                    wf = new Forms.WaitForm(this, true);
                    wf.Show();

                    // The start time is resolved in order: a saved game's timer time, then a
                    // situation scenario's start time, and then the check against modTime below.
                    if (Loading)
                        time = currentLoadSave.TimerTime;

                    if (sitcene != null)
                        time = sitcene.StartDateTime;

                    // With a chosen scenario, loading stops if its start time is more than 8
                    // minutes away from modTime. A start 10 minutes off sets cont to false, while
                    // 5 minutes off goes on. In that case the Sim below is still created and
                    // wired, but Load is skipped. Without a scenario, the start time is replaced
                    // by this same fixed value.
                    DateTime modTime = new DateTime(2000, 6, 6, 8, 3, 0);
                    if (chooseScenario)
                    {
                        TimeSpan t = modTime - sitcene.StartDateTime;
                        if (Math.Abs(t.TotalMinutes) > 8)
                        {
                            cont = false;
                        }
                    }
                    else
                    {
                        time = new DateTime(2000, 6, 6, 8, 3, 0);
                    }

                    // create sim
                    sim = new Sim(this, hengelo_data.Hengelo.ResourceManager, hengelo_data.NX_Hengelo.ResourceManager,  time, localization);
                    sim.ThisBox = "Hengelo";
                    sim.FreeSpeed = freeSpeed;
                    string logPath = string.Empty;

                    // Logs go into a "logs" folder under the user directory. A failure to create
                    // the folder is ignored. If connecting the logging plugin or writing the first
                    // line fails, CurrentSimLog is cleared so that later code sees no log file.
                    try
                    {
                        logPath = Path.Combine(GetUserDir(), "logs");
                        try
                        {
                            Directory.CreateDirectory(logPath);
                        }
                        catch
                        {
                        }
                        CurrentSimLog = Path.Combine(logPath, LogName());
                        Logging.Connect(this, sim, CurrentSimLog);
                        sim.Log.Write("Logging started.");
                    }
                    catch
                    {
                        CurrentSimLog = string.Empty;
                    }

                    // Progress text from the Sim goes to the wait form while the Sim is being set
                    // up and loaded. The handler is detached again once this block ends.
                    sim.WaitText += new Sim.OnWaitText(sim_WaitText);
                    sim.IsCertifiedMultiPlayer = IsCertifiedMultiPlayer;

                    sim.CertifiedExpert = certifiedOptions;
                    sim.RouteAidEnabled = Settings.Default.RouteAidOnByDefault;
                    sim.onKeyTriggerDown += new Sim.OnKeyTriggerDown(sim_onKeyTriggerDown);
                    sim.onKeyTriggerUp += new Sim.OnKeyTriggerUp(sim_onKeyTriggerUp);

                    // The settings are layered in a fixed order: the user's settings first, then
                    // the situation scenario's settings are merged, then a saved game's values are
                    // loaded. The result is handed to the Sim as a whole.
                    SettingsOverride ret = new SettingsOverride(Settings.Default);

                    if (sitcene != null)
                    {
                        ret.Merge(sitcene.Settings);
                    }

                    if (Loading)
                    {
                        ret.Load(currentLoadSave);
                    }
                    sim.Settings = ret;

                    string[] args = Environment.GetCommandLineArgs();
                    // The ban list is read from a file in the executable's folder, taken from the
                    // directory of element 0 of the command line.
                    sim.Multiplayer.LoadBanList(Path.Combine(Path.GetDirectoryName(args[0]), BAN_FILE_NAME));

                    // The multiplayer menu is shown only while the Sim reports multiplayer as
                    // enabled.
                    if (sim.Multiplayer.Enabled)
                    {
                        multiplayerToolStripMenuItem.Visible = true;
                    }
                    else
                    {
                        multiplayerToolStripMenuItem.Visible = false;
                    }

                    // The command-line flags and the key status read in the constructor are passed
                    // on to the Sim here.
                    sim.NoTrains = notrains;
                    sim.NoStops = nostops;
                    sim.SpawnConfirm = spawnconfirm;
                    sim.KeyValidated = keyValidated;

                    // These handlers are attached before Load is called, so any of these events
                    // raised during Load already reach the form.
                    sim.loadUpdate += new LoadUpdate(sim_loadUpdate);
                    sim.failureScheduled += new FailureScheduled(sim_failureScheduled);
                    sim.timer.onResume += new OnResume(timer_onResume);
                    sim.timer.onPause += new OnPause(timer_onPause);
                    sim.timer.onMultiplierChange += new SpeedMultiplierChange(timer_onMultiplierChange);
                    sim.timer.onTimeChange += new TimeChange(timer_onTimeChange);
                    sim.sunTransitionChange += new SunTransitionChange(sim_sunTransitionChange);
                    sim.visibilityChange += new VisibilityChange(sim_visibilityChange);
                    sim.temperatureChange += new TemperatureChange(sim_temperatureChange);
                    sim.onWrittenOrderCrossing += new WrittenOrderCrossing(sim_onWrittenOrderCrossing);
                    sim.onShowTimeTableViewer += new Sim.ShowTimeTableViewer(sim_OnShowTimeTableViewer);
                    sim.onTimetablePluginRestartRequested += new Sim.TimetablePluginRestartRequested(sim_onTimetablePluginRestartRequested);
                    sim.userRequestHelp += new OnUserRequestHelp(sim_userRequestHelp);
                    sim.onCrossingAttentionRequired += new OnCrossingAttentionRequired(sim_onCrossingAttentionRequired);
                    sim.placingDangerLabelActivated += new PlacingDangerLabelActivated(sim_placingDangerLabelActivated);
                    sim.placingDangerLabelDisabled += new PlacingDangerLabelDisabled(sim_placingDangerLabelDisabled);
                    sim.removingDangerLabelActivated += new RemovingDangerLabelActivated(sim_removingDangerLabelActivated);
                    sim.removingDangerLabelDisabled += new RemovingDangerLabelDisabled(sim_removingDangerLabelDisabled);
                    sim.greasingAdded += new GreasingAdded(sim_greasingAdded);
                    sim.workAdded += new EngineeringWorkAdded(sim_workAdded);
                    sim.onFunctionKeyPressed += new SimulationFunctionKeyPressed(sim_onFunctionKeyPressed);

                    // A restored save carries its timetable metadata and file name into the Sim
                    // before Load.
                    if (Loading)
                    {
                        sim.Loading = true;
                        sim.timeTableMetaData = currentLoadSave.timeTableMetaData;
                        sim.timeTableFileName = currentLoadSave.timeTableFileName;

                        // A save that uses any timetable other than the internal one needs a
                        // validated key. Without one, the load stops with a message box and Load
                        // is never called.
                        if (Loading && (currentLoadSave.timeTableFileName != Sim.INTERNAL_TIMETABLE_FILENAME) && (!sim.KeyValidated))
                        {
                            cont = false;
                            string msg = Loc.Get(2013, "Unable to Load Simulation:  A valid license key is needed to load simulations using custom timetables.");
                            string caption = Loc.Get(2016, "Timetable Error");
                            MessageBox.Show(msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                    }

                    // A situation scenario is loaded directly; otherwise the default load runs,
                    // with the -fast flag passed in.
                    try
                    {
                        if (cont)
                        {
                            if (sitcene != null)
                            {
                                sim.Load(sitcene);
                            }
                            else
                            {
                                sim.Load(fastdebug);
                            }
                        }
                    }
                    catch (TimeTableException textep)
                    {
                        // A timetable failure ends in one of three ways: an invalid timetable
                        // shows a fixed message and logs it; the "USER_CANCEL_LOAD" message stops
                        // quietly with no dialog; any other message is appended to a generic text
                        // that is shown and logged. Each of the three stops the load.
                        if (textep.ExceptionType == TimeTableException.Type.InvalidTimeTable)
                        {
                            string content = Loc.Get(2014, "Unable to Load Timetable:  The required timetable is either the wrong timetable, or is an incorrect version.");
                            string caption = Loc.Get(2016, "Timetable Error");
                            MessageBox.Show(content, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            sim.Log.Write(content);
                            cont = false;
                        }
                        else if (textep.Message == "USER_CANCEL_LOAD")
                        {
                            cont = false;
                        }
                        else
                        {
                            string content = Loc.Get(2015, "Unable to Load Timetable:") + "  " + textep.Message;
                            string caption = Loc.Get(2016, "Timetable Error");
                            MessageBox.Show(content, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            sim.Log.Write(content);
                            cont = false;
                        }
                    }
                    catch (Exception exc)
                    {
                        // exc.ToString() includes the exception type, its message and its stack
                        // trace, so the dialog and the log carry the full details.
                        string content = Loc.Get(2012, "Unable to Load Simulation:") + "  " + exc.ToString();
                        string caption = Loc.Get(2016, "Simulation Loading Error");
                        MessageBox.Show(content, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        sim.Log.Write(content);
                        cont = false;
                    }

                    if (cont)
                    {
                        // After a successful load, the notebook is rebuilt for this Sim and the
                        // route-message and coworker-reminder handlers are attached.
                        notebook = new NoteForm(sim, this);
                        sim.routeList.onRouteMessage += new RouteMessage(routeList_onRouteMessage);
                        sim.onCoworkerReminder += new CoworkerReminder(sim_onCoworkerReminder);

                        try
                        {
                            // Any failure while connecting the timetable plugin is swallowed, so
                            // the session goes on without it. The plugin window state is captured
                            // only if connecting succeeds.
                            TimeTablePlugin.Connect(this, sim, "");

                            if (TimeTablePlugin != null && TimeTablePlugin.UserInterface != null)
                            {
                                TimeTablePlugin.UserInterface.Icon = Icon;
                            }

                            PluginWindowState = TimeTablePlugin.UserInterface.WindowState;
                        }
                        catch (Exception)
                        {
                        }

                        // The menus switch to the "session running" state: pause, close and the
                        // save items are enabled, while new, load, settings and the scenario
                        // runner are disabled.
                        sim.NetworkEndPoints.Load(Settings.Default.NetworkEndpoints);
                        pauseToolStripMenuItem.Enabled = true;
                        closeToolStripMenuItem.Enabled = true;
                        saveToolStripMenuItem.Enabled = true;
                        saveAsToolStripMenuItem.Enabled = true;
                        newToolStripMenuItem.Enabled = false;
                        settingsToolStripMenuItem1.Enabled = false;
                        loadToolStripMenuItem.Enabled = false;
                        runScenarioToolStripMenuItem.Enabled = false;

                        // Only a fresh session is started and finalized here. For a restored save
                        // the Sim is not started in this method, and only BriefingShown is set.
                        if (!Loading)
                            sim.Start();

                        if (!Loading)
                        {
                            FinalizeLoading();
                        }
                        else
                        {
                            BriefingShown = true;
                        }

                        if (!Loading)
                        {
                            try
                            {
                                // Closes the wait form for a fresh session. Errors while closing
                                // are ignored, and the field is cleared only when Close returns
                                // normally.
                                if (wf != null)
                                {
                                    wf.Close();
                                    wf = null;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }

                    // Removing with a new delegate still detaches the handler, because delegate
                    // equality compares the target object and the method.
                    sim.WaitText -= new Sim.OnWaitText(sim_WaitText);
                }
                else
                {
                    // Reached only when the pre-run settings dialog was cancelled. No wait form
                    // was created on this path, so there is nothing to clean up.
                    return cont;
                }
            }
            // Cleanup after a failure: the wait form is closed if it exists, errors are ignored,
            // and the field is cleared in any case.
            if (!cont)
            {
                try
                {
                    if (wf != null)
                    {
                        wf.Close();
                    }
                }
                catch
                {
                }

                wf = null;
            }
            // Any return that reaches this point counts as user activity, whether the load
            // succeeded or not.
            TimeSinceUserInput = DateTime.Now;
            return cont;
        }

        #endregion;

        /// <summary>
        /// Key releases reported by the Sim are routed to the form's own key-up handling.
        /// </summary>
        private void sim_onKeyTriggerUp(KeyEventArgs e)
        {
            ProcessKeyUp(e);
        }

        /// <summary>
        /// Key presses reported by the Sim are routed to the form's own key-down handling.
        /// </summary>
        private void sim_onKeyTriggerDown(KeyEventArgs e)
        {
            ProcessKeyDown(e);
        }

        /// <summary>
        /// The viewer property creates the window on first use, then the viewer is shown with the
        /// given train ID.
        /// </summary>
        private void sim_OnShowTimeTableViewer(string TrainID)
        {
            TimeTableViewer.ShowWithTrainID(TrainID);
        }

        private void sim_onCrossingAttentionRequired()
        {
            // RRCBoxes returns null whenever no sim is set, so this handler depends on sim being
            // set when the event fires.
            RRCBoxes.Show();
            RRCBoxes.BringToFront();
        }

        private void sim_userRequestHelp()
        {
            ViewManualPage();
        }

        /// <summary>
        /// Text is dropped when there is no wait form or when the form is being disposed.
        /// </summary>
        private void sim_WaitText(string text)
        {
            if (wf != null && !wf.Disposing)
            {
                wf.SetText(text);
            }
        }

        #region Public Properties
        /// <summary>
        /// Returns the name held in regData.
        /// </summary>
        public string RegName ()
        {
            return regData.name;
        }

        /// <summary>
        /// Returns the email held in regData.
        /// </summary>
        public string RegEmail ()
        {
            return regData.email;
        }

        /// <summary>
        /// Returns the agent that LoadLanguage last assigned.
        /// </summary>
        public LocalizationAgent Loc
        {
            get
            {
                return localization;
            }
        }
        
        /// <summary>
        /// The backing field is static, so every Main instance reads the same cache.
        /// </summary>
        internal static RSSCache RssCache
        {
            get
            {
                return rssCache;
            }
        }

        #endregion;

        #region Dialogs

        /// <summary>
        /// Holds the path of the current session's log file. It is empty when log setup failed in
        /// InitNew.
        /// </summary>
        public string CurrentSimLog { get; set; }

        /// <summary>
        /// Created on first read. Setting it to null makes the next read create a fresh loader.
        /// </summary>
        public PluginLoader Logging
        {
            get
            {
                if (logging == null)
                {
                    logging = new PluginLoader("simlogging", "LoggingPlugin");
                }
                return logging;
            }
            set
            {
                logging = value;
            }
        }

        /// <summary>
        /// Created on first read, like Logging. InitNew connects it after each successful load.
        /// </summary>
        public PluginLoader TimeTablePlugin
        {
            get
            {
                if (timeTablePlugin == null)
                {
                    timeTablePlugin = new PluginLoader("timetable", "TimeTablePlugin");
                }
                return timeTablePlugin;
            }
            set
            {
                timeTablePlugin = value;
            }
        }


        /// <summary>
        /// Like the other lazy window properties, the form is bound to whatever sim is set at its
        /// first access. A later new sim is not passed to an existing form unless the field is
        /// reset.
        /// </summary>
        public Forms.CatenaryOverview CatenaryOverviewForm
        {
            get
            {
                if (catenaryOverviewForm == null)
                {
                    catenaryOverviewForm = new Forms.CatenaryOverview(sim);
                    catenaryOverviewForm.MdiParent = this;
                }
                return catenaryOverviewForm;
            }
            set
            {
                catenaryOverviewForm = value;
            }
        }

        /// <summary>
        /// Created on first use as an MDI child of this form.
        /// </summary>
        public Forms.MagnifierForm MagnifierForm
        {
            get
            {
                if (magnifierForm == null)
                {
                    magnifierForm = new Forms.MagnifierForm(sim);
                    magnifierForm.MdiParent = this;
                }
                return magnifierForm;
            }
        }
        /// <summary>
        /// Created on first use as an MDI child and given both the sim and this form.
        /// </summary>
        public Forms.CheatWindow CheatWindow
        {
            get
            {
                if (cheatWindow == null)
                {
                    cheatWindow = new Forms.CheatWindow(sim, this);
                    cheatWindow.MdiParent = this;
                }
                return cheatWindow;
            }
        }
        /// <summary>
        /// Created on first use as an MDI child and given this form and the sim.
        /// </summary>
        public Forms.CrossingOverview CrossingWindow
        {
            get
            {
                if (crossingWindow == null)
                {
                    crossingWindow = new Forms.CrossingOverview(this, sim);
                    crossingWindow.MdiParent = this;
                }
                return crossingWindow;
            }
        }
        /// <summary>
        /// Created on first use as an MDI child and given both the sim and this form.
        /// </summary>
        public Forms.PCAnnounceForm PunchCardWindow
        {
            get
            {
                if (punchCardWindow == null)
                {
                    punchCardWindow = new Forms.PCAnnounceForm(sim, this);
                    punchCardWindow.MdiParent = this;
                }
                return punchCardWindow;
            }
        }
        /// <summary>
        /// Created on first use as an MDI child and given both the sim and this form.
        /// </summary>
        public Forms.CTAForm CTAForm
        {
            get
            {
                if (ctaForm == null)
                {
                    ctaForm = new Forms.CTAForm(sim, this);
                    ctaForm.MdiParent = this;
                }
                return ctaForm;
            }
        }
        /// <summary>
        /// Created on first use as an MDI child and given both the sim and this form.
        /// </summary>
        public Forms.MovementOrdersForm MovementOrders
        {
            get
            {
                if (movementOrders == null)
                {
                    movementOrders = new Forms.MovementOrdersForm(sim, this);
                    movementOrders.MdiParent = this;
                }
                return movementOrders;
            }
        }

        /// <summary>
        /// Created on first use as an MDI child and given both the sim and this form.
        /// </summary>
        public CatenarySwitchesForm CatenarySwitchesForm
        {
            get
            {
                if (catenarySwitchesForm == null)
                {
                    catenarySwitchesForm = new CatenarySwitchesForm(sim, this);
                    catenarySwitchesForm.MdiParent = this;
                }
                return catenarySwitchesForm;
            }
        }

        /// <summary>
        /// Returns null while no sim is set. The window title is a fixed English string and does
        /// not go through Loc.
        /// </summary>
        public Forms.PredictTheFuture FutureWorks
        {
            get
            {
                if (futureWorks == null && sim != null)
                {
                    futureWorks = new Forms.PredictTheFuture("Planned Engineering Works", sim);
                    futureWorks.MdiParent = this;
                }
                return futureWorks;
            }
        }
        /// <summary>
        /// Returns null while no sim is set. Unlike the other windows, the notebook is not made an
        /// MDI child.
        /// </summary>
        public NoteForm NoteBook
        {
            get
            {
                if (notebook == null && sim != null)
                {
                    notebook = new NoteForm(sim, this);
                }
                return notebook;
            }
        }
        /// <summary>
        /// Returns null while no sim is set; otherwise it is created once as an MDI child.
        /// </summary>
        public Forms.SalaryViewer SalaryViewer
        {
            get
            {
                if (salaryViewer == null && sim != null)
                {
                    salaryViewer = new Forms.SalaryViewer(sim, this);
                    salaryViewer.MdiParent = this;
                }
                return salaryViewer;
            }
        }
        /// <summary>
        /// Returns null while no sim is set; otherwise it is created once as an MDI child.
        /// </summary>
        public Forms.RRCrossingControls RRCBoxes
        {
            get
            {
                if (rrcBoxes == null && sim != null)
                {
                    rrcBoxes = new Forms.RRCrossingControls(sim);
                    rrcBoxes.MdiParent = this;
                }
                return rrcBoxes;
            }
        }
        /// <summary>
        /// Returns null while no sim is set; otherwise it is created once as an MDI child.
        /// </summary>
        public Forms.TrainDescriptorOverview DescriptorOverview
        {
            get
            {
                if (descriptorOverview == null && sim != null)
                {
                    descriptorOverview = new Forms.TrainDescriptorOverview(sim, this);
                    descriptorOverview.MdiParent = this;
                }
                return descriptorOverview;
            }
        }
        /// <summary>
        /// Returns null while no sim is set; otherwise it is created once as an MDI child.
        /// </summary>
        public Forms.TechnicianCommForm TechForm
        {
            get
            {
                if (techForm == null && sim != null)
                {
                    techForm = new Forms.TechnicianCommForm(sim, this);
                    techForm.MdiParent = this;
                }
                return techForm;
            }
        }
        /// <summary>
        /// (-1, -1) is the starting value before any consist viewer position has been remembered.
        /// </summary>
        private Point consistViewerLocation = new Point(-1, -1);
        public Point ConsistViewerLocation
        {
            get
            {
                return consistViewerLocation;
            }
            set
            {
                consistViewerLocation = value;
            }
        }
        /// <summary>
        /// Each read applies the remembered location again, if Is.Valid accepts it. Setting the
        /// property to null closes and disposes the current viewer instead of just dropping it.
        /// </summary>
        public Forms.ConsistViewerForm ConsistViewer
        {
            get
            {
                if (consistViewer == null)
                {
                    consistViewer = new Forms.ConsistViewerForm(sim);
                    consistViewer.MdiParent = this;
                }
                if (Is.Valid(ConsistViewerLocation))
                {
                    consistViewer.Location = ConsistViewerLocation;
                }
                return consistViewer;
            }
            set
            {
                if (value == null)
                {
                    ResetConsistViewer();
                }
                else
                {
                    consistViewer = value;
                }
            }
        }
        /// <summary>
        /// The location is saved before closing, so the next viewer opens where this one was. If
        /// Close or Dispose throws, the exception is swallowed and the field keeps its old
        /// reference.
        /// </summary>
        private void ResetConsistViewer()
        {
            try
            {
                if (consistViewer != null)
                {
                    ConsistViewerLocation = consistViewer.Location;
                    consistViewer.Close();
                    consistViewer.Dispose();
                    consistViewer = null;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Created on first use as an MDI child. The setter can replace it with another instance or
        /// clear it.
        /// </summary>
        public Forms.TimeTableViewerForm TimeTableViewer
        {
            get
            {
                if (timeTableViewer == null)
                {
                    timeTableViewer = new Forms.TimeTableViewerForm(sim, this);
                    timeTableViewer.MdiParent = this;
                }
                return timeTableViewer;
            }
            set
            {
                timeTableViewer = value;
            }
        }
        private void ResetTimeTableViewer()
        {
            try
            {
                if (consistViewer != null)
                {
                    ConsistViewerLocation = consistViewer.Location;
                    consistViewer.Close();
                    consistViewer.Dispose();
                    consistViewer = null;
                }
            }
            catch
            {
            }
        }
        #endregion;

        #region Methods - Demo Version
        /// <summary>
        /// The notice text is fixed in three languages and is not taken from Loc.
        /// </summary>
        private void NotifyUserDemoVersion()
        {
            string msg = "Niet mogelijk in de demoversie!\r\n\r\n" +
                "Not possible in the demo version!\r\n\r\n" +
                "Nicht möglich in der Demoversion!";
            string caption = "demoversie / demo version / Demoversion";

            MessageBox.Show(msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
        #endregion;

        #region Threaded Methods
        /// <summary>
        /// Runs on the worker's thread. It shows the demo notice, and shows an error box if that
        /// call throws.
        /// </summary>
        private void saveWorker_DoWork(object sender, DoWorkEventArgs e)
        {

            bool saved = false;

            try
            {
                NotifyUserDemoVersion();
            }
            catch (Exception exc)
            {
                string msg = Loc.Get(2019, "Unable to Save Simulation:") + "\r\n\r\n" + exc.ToString();
                string caption = Loc.Get(2018, "Simulation Saving Error");

                MessageBox.Show(msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            if (saved)
            {
                UpdateLastSaved();
                AdvanceAutoSaveTime();
            }
        }

        /// <summary>
        /// The interval is clamped to 1..120 minutes and the clamped value is written back to the
        /// setting. A setting of 0 becomes 1, 200 becomes 120, and 30 schedules the next autosave
        /// 30 minutes from now.
        /// </summary>
        private void AdvanceAutoSaveTime()
        {
            if (Settings.Default.AutosaveInterval < 1)
            {
                Settings.Default.AutosaveInterval = 1;
            }
            else if (Settings.Default.AutosaveInterval > 120)
            {
                Settings.Default.AutosaveInterval = 120;
            }
            AutoSaveTime = DateTime.Now.AddMinutes(Settings.Default.AutosaveInterval);
        }

        #endregion;
        BackgroundWorker saveWorker = new BackgroundWorker();
        List<Keys> cheatKeys = new List<Keys>();
        /// <summary>
        /// Number of blinks for the last-saved indicator.
        /// </summary>
        int numSaveBlinks = 6;
        /// <summary>
        /// MaxValue means that no save blink is pending.
        /// </summary>
        DateTime saveBlinkTimeTarget = DateTime.MaxValue;
        int numMessageBlinks = 6;
        DateTime messageBlinkTimeTarget = DateTime.MaxValue;
        /// <summary>
        /// MaxValue means that no autosave is scheduled until AdvanceAutoSaveTime sets a time.
        /// </summary>
        DateTime AutoSaveTime = DateTime.MaxValue;
        /// <summary>
        /// Field initializers run before the constructor body, so the player takes its volume from
        /// the settings as they stand when the form is created.
        /// </summary>
        Common.Wrappers.Mp3Player mp3Player = new Common.Wrappers.Mp3Player(Properties.Settings.Default.Volume);

        DateTime TimeSinceUserInput = DateTime.Now;
        int TIME_USER_INACTIVE = 900;

        DateTime timeToPing = DateTime.MaxValue;

        DateTime TimeToKeepAlive = DateTime.MaxValue;

        public string keyErrorCode = "";
        /// <summary>
        /// Appended to the version-check query as the id value.
        /// </summary>
        internal string keyData = "UNKNOWN";

        /// <summary>
        /// Static, so it needs no Main instance. It returns true as soon as the first listed
        /// library is not found in the executable's folder, and false when all seven are present.
        /// </summary>
        internal static bool CriticalFilesAreMissing ()
        {
            bool ret = false;

            List<string> files = new List<string>()
            {
                "Common.dll"
                , "Common.Zip.dll"
                , "Microsoft.DirectX.dll"
                , "Microsoft.DirectX.AudioVideoPlayback.dll"
                , "Microsoft.DirectX.DirectSound.dll"
                , "Signalling.dll"
                , "hengelo_data.dll"
            };

            string simDir = Path.GetDirectoryName(Application.ExecutablePath);
            string filePath;
            foreach (string file in files)
            {
                filePath = Path.Combine(simDir, file);
                if (!File.Exists(filePath))
                {
                    ret = true;
                    break;
                }
            }

            return ret;
        }
        #region Winforms
        #endregion;

        #region Wrapper Methods
        #endregion;
    }
}
