/*
 * Sets up a simulation session for the main window and holds the handlers that turn simulation
 * events back into window changes. InitNew drives the start: an optional scenario picker, an
 * optional settings dialog, a wait form, building the Sim, logging, layered settings, event
 * subscriptions, Load, plugin connection and menu state. One okayToContinue flag carries any
 * cancel or failure through every stage, and the wait form is closed before a failed start
 * returns. The handlers below show written-order dialogs or send network requests, route and
 * coworker messages, cursor changes and status text. Smaller helpers resolve the timetable folder,
 * run an asynchronous version check, name the log file and show the briefing before the clock
 * starts.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Common.Helpers;
using RenviRen;
using RenviRen.Simulation;
using RenviRen.Simulation.Scenarios;
using RenviRen.UI;
using RenviRen.Serialization;
using Common;
using RenviRen.GamePlay;
using RenviRen.GamePlay.WrittenOrders;
using RenviRen.TimeTable;
using RenviRen.UI.TileDrawing.Controls;
using RenviRen.Interlocking;
using RenviRen.Vehicles;
using RenviRen.Comm;
using Common.Wrappers;
using Signals_Basic.Forms;
using Signals_Basic.Properties;
using System.IO;
using System.Reflection;

namespace Signals_Basic
{
	public partial class Main : Form
	{
        #region Methods

        /// <summary>
        /// Makes a relative timetable path from settings absolute by rooting it under the user
        /// directory, then tries to create that folder. Empty paths and paths that are already
        /// rooted are left alone, and a rooted path is never checked for existence. Example: a
        /// setting of "tt" becomes Path.Combine(GetUserDir(), "tt").
        /// </summary>
        void InitTimeTablePath()
        {
            if (!string.IsNullOrEmpty(Signals_Basic.Properties.Settings.Default.TimeTablePath))
            {
                if (!Path.IsPathRooted(Signals_Basic.Properties.Settings.Default.TimeTablePath))
                {
                    // The setting is overwritten in memory with the absolute path, so a second
                    // call sees a rooted path and changes nothing.
                    Signals_Basic.Properties.Settings.Default.TimeTablePath = Path.Combine(GetUserDir(), Signals_Basic.Properties.Settings.Default.TimeTablePath);
                    if (!Directory.Exists(Signals_Basic.Properties.Settings.Default.TimeTablePath))
                    {
                        // A failure to create the folder is swallowed, and the setting keeps the
                        // absolute path even if the folder could not be made.
                        try
                        {
                            Directory.CreateDirectory(Signals_Basic.Properties.Settings.Default.TimeTablePath);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Starts an asynchronous version lookup, but only when a key has been validated, because
        /// debugMode is a local that is always false here. The request address is latestVersion,
        /// then the product name from the executable's version info, then "&amp;id=" and keyData.
        /// </summary>
        void CheckForLatestVersion()
        {
            bool debugMode = false;

            //only do this for our key holders 
            if (keyValidated || debugMode)
            {
                System.Diagnostics.FileVersionInfo myversionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                string productName = myversionInfo.ProductName;
                
                string url = this.latestVersion + productName + "&id=" + this.keyData;
                
                // An earlier GetVersion request is disposed before it is replaced, so only one
                // lookup and one completion subscription are alive at a time.
                if (version != null)
                {
                    version.Dispose();
                }
                version = new GetVersion(url);
                // The completion handler is attached before Begin is called, so it is in place
                // whenever the request finishes.
                version.complete += new Complete(CheckForLatestVersionComplete);
                version.Begin();
            }
        }

        void CheckForLatestVersionComplete()
        {
            // Any failure here, such as a null or unparsable version string, is swallowed and
            // leaves newerVersionAvailable as it was.
            try
            {
                System.Diagnostics.FileVersionInfo myversionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                Version webVersion;
                Version appVersion;

                webVersion = new Version(version.Version);
                appVersion = new Version(myversionInfo.FileVersion);

                if (webVersion.CompareTo(appVersion) > 0)
                {
                    this.newerVersionAvailable = true;
                    if (ae != null)
                    {
                        ae.Invoke();
                    }
                }
            }
            catch
            {

            }
        }

        private static bool ValidFiles()
        {
            string[] args = System.Environment.GetCommandLineArgs();
            string currentPath = Path.GetDirectoryName(args[0]);

            bool passedValidation = true;

            return passedValidation;
        }
       
        /// <summary>
        /// Background worker body that unloads the Sim passed as the worker argument. An exception
        /// from Unload is discarded, so the worker always finishes normally.
        /// </summary>
        private void endWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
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

		private void LoadLanguage()
		{
  			// Builds the localization agent from the embedded language resource and the language
  			// stored in settings, replacing any earlier agent.
  			localization = new LocalizationAgent(Resources.language, Settings.Default.Language);
		}

		/// <summary>
		/// Shows the simulation speed in the status bar. A paused timer shows " 0x " in red. A
		/// multiplier of 1 or more is rounded to a whole number, and Math.Round rounds halves to
		/// even by default, so 2.6 shows " 3x " and 2.5 shows " 2x ". A multiplier below 1 keeps
		/// two decimals, so 0.5 shows " 0.50x ".
		/// </summary>
		private void SetSimSpeedLabel()
		{
			if (sim.timer.Paused)
			{
				speedLabel.ForeColor = Color.FromArgb(176,23,31);
				speedLabel.Text = " 0x ";
			}
			else
			{
				speedLabel.ForeColor = SystemColors.ControlText ;
				 
				if (sim.timer.SpeedMultiplier >= 1)
				{
					speedLabel.Text = " " + ((int)Math.Round(sim.timer.SpeedMultiplier, 0)).ToString() + "x ";
				}	
				else
				{
					speedLabel.Text = " " + sim.timer.SpeedMultiplier.ToString("0.00") + "x ";
				}
				
			}
		}
		
		/// <summary>
		/// Starts a new or restored simulation and returns true only when it is running.
		/// chooseScenario shows the scenario picker first, and the Loading flag together with
		/// currentLoadSave selects the restore path. If a startup scenario is picked, startupPath
		/// is filled with its sim file and false is returned without building a Sim. Every cancel
		/// or error sets okayToContinue to false, and that flag gates each later stage.
		/// </summary>
		public bool InitNew(bool chooseScenario, ref string startupPath)
		{
            // The start counter goes up on every call, before any dialog, so cancelled starts are
            // counted too.
            Properties.Settings.Default.SimStartCount++;

            ResetBreakUI();
            // Both the save-blink and autosave deadlines are pushed to DateTime.MaxValue, so
            // neither deadline is reached until something sets it again.
            saveBlinkTimeTarget = DateTime.MaxValue;
            lastSavedLabel.Text = " -- ";
            AutoSaveTime = DateTime.MaxValue;

            // The user-input timestamp is reset here, after the settings dialog and again before
            // returning, so time spent in dialogs does not count as idle time.
            this.TimeSinceUserInput = DateTime.Now;
            
            ToggleLastSavedIndicator(false);

            DateTime dt = Properties.Settings.Default.StartDateTime;

            dt = new DateTime(1974, 11, 15, 8, 05, 24, 0);

            Properties.Settings.Default.StartDateTime = dt;

            SituationScenario simSituation = null;

            StartupScenario simScenario = null;

            bool okayToContinue = true;

            if (chooseScenario)
            {
                // The picker gets the scenario folder, the localization, the key state and this
                // form. The using block disposes the picker once the chosen scenario has been
                // read.
                using (LoadScenario l = new LoadScenario(Properties.Settings.Default.ScenarioPath, this.Loc, this.keyValidated, this))
                {
                    l.Location = ScreenHelper.CenterScreen(this, l);
                    if (l.ShowDialog() == DialogResult.OK)
                    {
                        // A situation scenario is kept and loaded into this session below. A
                        // startup scenario only supplies a file path, and this session goes no
                        // further.
                        if (l.Scenario is SituationScenario)
                        {
                            simSituation = (SituationScenario)l.Scenario;
                        }
                        else if (l.Scenario is StartupScenario)
                        {
                            simScenario = (StartupScenario)l.Scenario;
                            startupPath = simScenario.ContentsPath + Path.DirectorySeparatorChar + simScenario.SimFileName;
                            okayToContinue = false;
                        }
                    }
                    else
                    {
                        // Cancelling the picker ends the start before any Sim is built.
                        okayToContinue = false;
                    }
                }
            }


            if (okayToContinue)
            {
                // The settings dialog appears only for a fresh start with no situation scenario
                // and only when ShowSettingsBeforeSim is on. OK takes its chosen date into dt, and
                // cancel stops the start.
                if (!Loading && Properties.Settings.Default.ShowSettingsBeforeSim && simSituation == null)
                {
                    using (SimConfig sc = new SimConfig(localization, this))
                    {
                        if (sc.ShowDialog() == DialogResult.OK)
                        {
                            dt = sc.SelectedDateTime;
                        }
                        else
                        {
                            okayToContinue = false;
                        }
                    }
                    this.TimeSinceUserInput = DateTime.Now;
                    this.Invalidate();
                }

                if (okayToContinue)
                {
                    // The wait form is shown before the slow part. sim_WaitText writes progress
                    // text into it for as long as WaitText stays subscribed.
                    wf = new Forms.WaitForm(this, true);
                    wf.Show();

                    if (this.Loading)
                    {
                        dt = this.currentLoadSave.TimerTime;
                    }

                    if (simSituation != null)
                    {
                        dt = simSituation.StartDateTime;

                    }

                    dt = new DateTime(1974, 11, 15, 8, 05, 24, 0);

                    // The Sim is built from this form, the two embedded station resource managers,
                    // the start time and the localization. The properties set after it must be in
                    // place before Load is called further down.
                    sim = new Sim(this, hengelo_data.Hengelo.ResourceManager, hengelo_data.NX_Hengelo.ResourceManager, dt, this.localization);
                    sim.AuxSystemData = SystemDataCache;
                    sim.ThisBox = "Hengelo";
                    sim.RadioOperator = "Radio Operator";
                    
                    // The save data is handed over so the Sim can restore from it during Load. It
                    // is null-free only when loading.
                    sim.TempLoadData = currentLoadSave;

                    sim.HWND = this.Handle;

                    sim.FreeSpeed = freeSpeed;
                
                    using (Graphics gfx = this.CreateGraphics())
                    {
                        // DPIScale is 96 divided by the screen's horizontal DPI. At 144 DPI (150%)
                        // it is about 0.667, and at 96 DPI it is 1.
                        sim.DPIScale = 96f / gfx.DpiX;
                    }

                    try
                    {
                        // The log goes into a "logs" folder under the user directory, and the file
                        // name comes from LogName. A failure to create the folder is ignored. If
                        // Connect or the first write throws, CurrentSimLog is set to empty, which
                        // marks the session as having no log.
                        string logDir = Path.Combine(GetUserDir(), "logs");
                        try
                        {
                            Directory.CreateDirectory(logDir);
                        }
                        catch {
                        }
                        this.CurrentSimLog= Path.Combine(logDir, LogName());
                        this.Logging.Connect(this, sim, this.CurrentSimLog);

                        
                        sim.Log.Write("Logging started.");
                    }
                    catch
                    {
                        this.CurrentSimLog = string.Empty;
                    }

                    // WaitText is subscribed only for the setup and removed again further down, so
                    // later progress text does not reach a closed wait form.
                    sim.WaitText += new Sim.OnWaitText(sim_WaitText);

                    sim.IsCertifiedMultiPlayer = this.IsCertifiedMultiPlayer;
                    sim.CertifiedExpert = this.certifiedOptions;

                    sim.RouteAidEnabled = Properties.Settings.Default.RouteAidOnByDefault;

                    sim.onKeyTriggerDown += new Sim.OnKeyTriggerDown(sim_onKeyTriggerDown);

                    sim.onKeyTriggerUp += new Sim.OnKeyTriggerUp(sim_onKeyTriggerUp);

                    sim.onTileWatchAdded += new TileWatchAdded(sim_onTileWatchAdded);

                    // With -verbose the debug console docks below, hidden until the status bar is double-clicked.
                    if (verbose)
                    {
                        sim.Console = new Common.Debug.DebugConsole(this, DockStyle.Bottom, Color.Black, Color.LightGray, Color.Yellow, Color.Red, true, null);
                        sim.Console.Toggle();
                    }

                    // Settings are layered in this order: the user defaults are wrapped first,
                    // then the situation scenario's settings are merged in, then the save file's
                    // values are loaded. The result becomes the Sim's settings.
                    SettingsAlt.SettingsOverride so = new SettingsAlt.SettingsOverride(Settings.Default);

                    if (simSituation != null)
                    {
                        so.Merge(simSituation.Settings);
                    }

                    if (this.Loading)
                    {

                        so.Load(this.currentLoadSave);

                    }

                    sim.Settings = so;

                    string[] args = System.Environment.GetCommandLineArgs();
                   
                    // The ban list is read from a fixed-name file next to the executable, because
                    // args[0] is the program path. The multiplayer menu is hidden and the panel
                    // menu is shown.
                    sim.Multiplayer.LoadBanList(Path.Combine(Path.GetDirectoryName(args[0]), BAN_FILE_NAME));
                    this.multiplayerToolStripMenuItem.Visible = false;
                    this.panelToolStripMenuItem.Visible = true;


                    sim.NoTrains = this.notrains;
                    sim.NoStops = this.nostops;
                    sim.SpawnConfirm = this.spawnconfirm;
                    sim.KeyValidated = this.keyValidated;
                    sim.loadUpdate += new LoadUpdate(sim_loadUpdate);
                    sim.failureScheduled += new FailureScheduled(sim_failureScheduled);
                    sim.timer.onResume += new OnResume(timer_onResume);
                    sim.timer.onPause += new OnPause(timer_onPause);
                    sim.timer.onMultiplierChange += new SpeedMultiplierChange(timer_onMultiplierChange);
                    sim.timer.onTimeChange += new TimeChange(timer_onTimeChange);

                    sim.sunTransitionChange += new RenviRen.Simulation.SunTransitionChange(sim_sunTransitionChange);
                    sim.visibilityChange += new VisibilityChange(sim_visibilityChange);
                    sim.temperatureChange += new TemperatureChange(sim_temperatureChange);
                    sim.onWrittenOrderCrossing +=new WrittenOrderCrossing(sim_onWrittenOrderCrossing);
                    sim.onWrittenOrderPassRedSignal += new WrittenOrderPassRedSignal(sim_onWrittenOrderPassRedSignal);
                    sim.onShowTimeTableViewer += sim_OnShowTimeTableViewer;
                    sim.onTimetablePluginRestartRequested += sim_onTimetablePluginRestartRequested;

                    sim.userRequestHelp += sim_userRequestHelp;
                    sim.onCrossingAttentionRequired += sim_onCrossingAttentionRequired;
                    sim.placingDangerLabelActivated += sim_placingDangerLabelActivated;
                    sim.placingDangerLabelDisabled += sim_placingDangerLabelDisabled;
                    sim.removingDangerLabelActivated += sim_removingDangerLabelActivated;
                    sim.removingDangerLabelDisabled += sim_removingDangerLabelDisabled;
                    sim.placingDangerHookActivated += sim_placingDangerHookActivated;
                    sim.placingDangerHookDisabled += sim_placingDangerHookDisabled;
                    sim.removingDangerHookActivated += sim_removingDangerHookActivated;
                    sim.removingDangerHookDisabled += sim_removingDangerHookDisabled;

                    sim.greasingAdded += sim_greasingAdded;
                    sim.workAdded += sim_workAdded;

                    sim.onFunctionKeyPressed += sim_onFunctionKeyPressed;

                    // When restoring, the Sim gets the save file's timetable metadata and file
                    // name. A save that uses any timetable other than the internal one needs a
                    // validated key. Without one, an error is shown and the start stops before
                    // Load.
                    if (Loading)
                    {

                        sim.Loading = true;
                        sim.timeTableMetaData = this.currentLoadSave.timeTableMetaData;
                        sim.timeTableFileName = this.currentLoadSave.timeTableFileName;

                        if (Loading && this.currentLoadSave.timeTableFileName != Sim.INTERNAL_TIMETABLE_FILENAME && !sim.KeyValidated)
                        {
                            okayToContinue = false;
                            string message = Loc.Get(2013u, "Unable to Load Simulation:  A valid license key is needed to load simulations using custom timetables.");
                            string caption = Loc.Get(2016u, "Timetable Error");
                            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);

                        }

                    }

                    try
                    {
                        // Load takes the situation scenario if one was chosen. Otherwise it loads
                        // the default content, passing the fastdebug flag.
                        if (okayToContinue)
                        {
                            if (simSituation != null)
                            {
                                sim.Load(simSituation);
                            }
                            else
                            {
                                sim.Load(fastdebug);
                            }
                        }
                    }
                    catch (TimeTableException ex)
                    {
                        // A timetable metadata error means the timetable is the wrong one or has
                        // an incorrect version. The user is shown a message, the message is logged
                        // if a log exists, and the start is aborted.
                        if (ex.ExceptionType == TimeTableException.Type.MetaTableError)
                        {
                            string message = Loc.Get(2014u, "Unable to Load Timetable:  The required timetable is either the wrong timetable, or is an incorrect version.");
                            string caption = Loc.Get(2016u, "Timetable Error");
                            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);

                            if (sim != null && sim.Log != null)
                            {
                                sim.Log.Write(message);
                            }

                            okayToContinue = false;
                        }
                        else if (ex.Message == "USER_CANCEL_LOAD")
                        {
                            // A user cancel during loading is signalled by this exact exception
                            // message. It ends the start quietly, with no dialog and no log entry.
                            okayToContinue = false;
                        }
                        else
                        {
                            // Any other timetable error shows and logs the exception's own message
                            // after a localized prefix, then aborts.
                            string message = Loc.Get(2015u, "Unable to Load Timetable:") + "  " +  ex.Message;
                            string caption = Loc.Get(2016u, "Timetable Error");
                            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);

                            if (sim != null && sim.Log != null)
                            {
                                sim.Log.Write(message);
                            }

                            okayToContinue = false;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Exceptions that are not timetable errors show ex.ToString(), so the
                        // dialog includes the exception type and stack trace.
                        string message = Loc.Get(2012u, "Unable to Load Simulation:") + "  " + ex.ToString();
                        string caption = Loc.Get(2016u, "Simulation Loading Error");
                        MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);

                        if (sim != null && sim.Log != null)
                        {
                            sim.Log.Write(message);
                        }

                        okayToContinue = false;
                    }

                    if (okayToContinue)
                    {
    
                        // The notebook and the route and coworker subscriptions are set up only
                        // after Load has succeeded.
                        notebook = new NoteForm(sim, this);

                        sim.routeList.onRouteMessage += new RenviRen.Interlocking.RouteMessage(routeList_onRouteMessage);
                        this.sim.onCoworkerReminder += new CoworkerReminder(sim_onCoworkerReminder);

                        // Any exception while connecting the timetable plugin or reading its
                        // window state is swallowed, so the session still starts without it.
                        try
                        {
                            this.TimeTablePlugin.Connect(this, sim, "");
                            if (this.TimeTablePlugin != null && this.TimeTablePlugin.UserInterface != null)
                            {
                                this.TimeTablePlugin.UserInterface.Icon = this.Icon; //lets share the same icon
                            }
                            
                            PluginWindowState = this.TimeTablePlugin.UserInterface.WindowState;
                        }
                        catch (Exception)
                        {
                        }


                        // The network endpoints saved in settings are loaded into the Sim.
                        sim.NetworkEndPoints.Load(Properties.Settings.Default.NetworkEndpoints);

                        // Session actions are enabled, and the commands that would start another
                        // session are disabled.
                        pauseToolStripMenuItem.Enabled = true;
                        closeToolStripMenuItem.Enabled = true;
                        saveToolStripMenuItem.Enabled = true;
                        saveAsToolStripMenuItem.Enabled = true;
                        newToolStripMenuItem.Enabled = false;
                        settingsToolStripMenuItem1.Enabled = false;
                        loadToolStripMenuItem.Enabled = false;
                        runScenarioToolStripMenuItem.Enabled = false;
                        // On a fresh start the Sim is started, FinalizeLoading runs and the wait
                        // form is closed. On a restore none of this runs here: BriefingShown is
                        // set and the wait form is left open.
                        if (!Loading)
                        {
                            sim.Start();
                        }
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

                    // The wait-text handler is removed whether or not loading succeeded.
                    sim.WaitText -= new Sim.OnWaitText(sim_WaitText);
                }
                else
                {
                    // This point is reached only when the settings dialog was cancelled. No wait
                    // form exists yet, so the method returns directly.
                    return okayToContinue;
                }

            }

            // On failure the wait form is closed if there is one, any error from Close is ignored,
            // and the field is cleared so later wait text goes nowhere.
            if (!okayToContinue)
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

            this.TimeSinceUserInput = DateTime.Now;
			return okayToContinue;
		}


        /// <summary>
        /// A free-form area goes to the FreeWatches window and any other area to the TileWatches
        /// window. The window that gets the area is shown and brought to the front.
        /// </summary>
        void sim_onTileWatchAdded(Rectangle area, bool isFreeForm)
        {
            if (isFreeForm)
            {
                FreeWatches.AddArea(this.sim.TileDisplayGrid, area);
                this.FreeWatches.Show();
                this.FreeWatches.BringToFront();
            }
            else
            {
                TileWatches.AddArea(this.sim.TileDisplayGrid, area);
                this.TileWatches.Show();
                this.TileWatches.BringToFront();
            }
            
        }

        /// <summary>
        /// Key events raised inside the simulation are routed through this form's own key handling.
        /// </summary>
        void sim_onKeyTriggerUp(KeyEventArgs e)
        {
            this.ProcessKeyUp(e);
        }

        void sim_onKeyTriggerDown(KeyEventArgs e)
        {
            this.ProcessKeyDown(e);
        }

        void sim_OnShowTimeTableViewer(string TrainID)
        {
            TimeTableViewer.ShowWithTrainID(TrainID);
        }

        void sim_onCrossingAttentionRequired()
        {
        }

        void sim_userRequestHelp()
        {
            ViewManualPage();
        }

        /// <summary>
        /// Wait text is written only while the wait form exists and is not being disposed. After it
        /// is closed the field is null and text is dropped.
        /// </summary>
        void sim_WaitText(string text)
        {
            if (wf != null)
            {
                if (!wf.Disposing)
                {
                    wf.SetText(text);
                }
            }

        }

        /// <summary>
        /// F12 (fKey 12) toggles the timetable viewer, and every other key is ignored. When
        /// opening, the viewer shows the last called train, and LastCalledTrainID is cleared so the
        /// next opening does not reuse it.
        /// </summary>
        private void sim_onFunctionKeyPressed(int fKey)
        {
            if (fKey == 12)
            {
                if (TimeTableViewer.Visible)
                {
                    TimeTableViewer.Hide();
                }
                else
                {
                    TimeTableViewer.ShowWithTrainID(sim.LastCalledTrainID);
                    sim.LastCalledTrainID = string.Empty;
                    TimeTableViewer.Show();
                    TimeTableViewer.BringToFront();
                }
            }
        }

        /// <summary>
        /// Handles a crossing written order. A conversation with a CalledTrain is a train order,
        /// and one without is a red-cap order for the selected destination. If the multiplayer ID
        /// matches a connected client, a request packet is sent and the conversation state is not
        /// changed here. Otherwise a local dialog runs: OK sets successState and stores the
        /// crossings, and cancel sets failState.
        /// </summary>
        void sim_onWrittenOrderCrossing(CommConversation conversation, int successState, int failState, string multiPlayerID)
        {
            
            if (sim != null)
            {
                bool isTrain = false;

                if (conversation.CalledTrain != null)
                {
                    isTrain = true;
                }

                // Left is only a default. It is always replaced by the train's current direction
                // or by the direction of the selected destination.
                RenviRen.Vehicles.Direction dir =  RenviRen.Vehicles.Direction.Left ;

                if (isTrain)
                {
                    dir = conversation.CalledTrain.CurrentDirection;
                }
                else
                {
                    dir = conversation.CalledRedCap.Direction(conversation.SelectedDestination);
                }

                // The connection is filled by IsClientConnected only when every earlier condition
                // holds. The conditions are checked left to right, so an inactive server or an
                // empty ID never looks the client up.
                Common.Network.NetworkManagerConnection connection = null;

                if (this.NetworkManagerServer != null && NetworkManagerServer.IsActive && !string.IsNullOrEmpty(multiPlayerID) && this.NetworkManagerServer.IsClientConnected(multiPlayerID, out connection))
                {
                    //we need to issue a request to the other client
                    if (isTrain)
                    {
                        // Train request: the packet carries the train ID with an empty
                        // destination. The direction is converted by its numeric value through
                        // byte into the multiplayer enum.
                        NetworkManagerServer.SendTo(connection,
                            new Common.Network.Packets.WrittenOrderRequestPacket(conversation.CalledTrain.ID,
                                                                                string.Empty,
                                                                                this.sim.ThisBox,
                                                                                string.Empty,
                                                                                this.sim.timer.Now,
                                                                                (Common.Multiplayer.MPTypes.Direction)(byte)dir,
                                                                                isTrain,
                                                                                successState,
                                                                                failState));
                    }
                    else
                    {
                        // Red-cap request: the train ID is empty and the packet carries the
                        // selected destination instead.
                        NetworkManagerServer.SendTo(connection,
                            new Common.Network.Packets.WrittenOrderRequestPacket(string.Empty,
                                                                                string.Empty,
                                                                                this.sim.ThisBox,
                                                                                conversation.SelectedDestination,
                                                                                this.sim.timer.Now,
                                                                                (Common.Multiplayer.MPTypes.Direction)(byte)dir,
                                                                                isTrain,
                                                                                successState,
                                                                                failState));
                    }
                }
                else
                {

                    // The dialog uses the modern look unless the classic crossing setting is on.
                    Signals_Basic.Forms.WrittenOrderWindow.VisualType vt = Signals_Basic.Forms.WrittenOrderWindow.VisualType.Modern;

                    if (Properties.Settings.Default.UseClassicCrossingWO)
                    {
                        vt = Signals_Basic.Forms.WrittenOrderWindow.VisualType.Classic;
                    }

                    using (Signals_Basic.Forms.WrittenOrderWindow wow = new Signals_Basic.Forms.WrittenOrderWindow(sim, dir, vt))
                    {
                        RRCrossingWrittenOrder order;

                        if (isTrain)
                        {
                            order = new RRCrossingWrittenOrder(conversation.CalledTrain.ID,
                                                                "",
                                                                this.sim.ThisBox,
                                                                sim.timer.Now);
                        }
                        else
                        {
                            order = new RRCrossingWrittenOrder(new RRCrossingWrittenOrder("",
                                                                                        "",
                                                                                        this.sim.ThisBox,
                                                                                        sim.timer.Now));
                        }




                        // The order goes to the dialog, and its Crossings are read back only after
                        // OK.
                        wow.Order = order;

                        if (wow.ShowDialog() == DialogResult.OK)
                        {
                            conversation.State = successState;
                            if (isTrain)
                            {
                                // For a train the crossings are appended to the conversation's
                                // list. For a red cap they are stored under the selected
                                // destination.
                                conversation.WOCrossings.AddRange(order.Crossings);
                            }
                            else
                            {
                                conversation.CalledRedCap.Add(conversation.SelectedDestination, order.Crossings);
                            }

                        }
                        else
                        {
                            conversation.State = failState;

                        }
                    }
                }
           }
        }

        /// <summary>
        /// Handles a written order to pass red signals. The order is built with random names. OK
        /// sets successState, adds the Description of each non-null selected signal to the train's
        /// WOSignals, and joins those descriptions into conversation.Tag; two signals "S1" and "S2"
        /// give "S1, S2". Cancel sets failState.
        /// </summary>
        void sim_onWrittenOrderPassRedSignal(CommConversation conversation, int successState, int failState, string multiPlayerID)
        {
            if (this.sim != null)
            {

                RenviRen.GamePlay.WrittenOrders.WrittenOrderGermany woGermany = new WrittenOrderGermany(WrittenOrderGermany.OrderType.PassRedSignals,
                                                                                                                    conversation.CalledTrain.ID,
                                                                                                                    this.sim.timer.Now,
                                                                                                                    this.sim.ThisBox,
                                                                                                                    sim.RandomName.First + " " + sim.RandomName.Last,
                                                                                                                    sim.RandomName.First + " " + sim.RandomName.Last);

                using (Signals_Basic.Forms.WrittenOrderWindowGermany wow = new Signals_Basic.Forms.WrittenOrderWindowGermany(woGermany, this.sim))
                {
                    
                    wow.Location = ScreenHelper.CenterScreen(this, wow);
                    if (wow.ShowDialog() == DialogResult.OK)
                    {
                        conversation.State = successState;
                        string sigs = "";
                        foreach (Signal s in wow.Order.SignalsToPassAtRed)
                        {
                            if (s != null)
                            {
                                conversation.CalledTrain.WOSignals.Add(s.Description);
                                if (sigs.Length > 0)
                                {
                                    sigs += ", ";
                                }
                                sigs += s.Description;
                            }
                        }
                        conversation.Tag = sigs;
                    }
                    else
                    {
                        conversation.State = failState;
                    }

                }
           }

        }

        /// <summary>
        /// Shows a route message in the feedback label with the default system colors. The report
        /// type is not used.
        /// </summary>
        void routeList_onRouteMessage(string message, RenviRen.Interlocking.UIReportType type)
        {
            routeFeedbackLabel.Text = message;
            routeFeedbackLabel.ForeColor = SystemColors.ControlText;
            routeFeedbackLabel.BackColor = SystemColors.Control;
        }

        /// <summary>
        /// Shows the reminder text and sets the blink deadline to now, so the blink is due straight
        /// away, then plays the sound if it can.
        /// </summary>
        void sim_onCoworkerReminder(string text, string soundPath)
        {
            //start the blink for the label tab
            routeFeedbackLabel.Text = text;
            messageBlinkTimeTarget = DateTime.Now;

            //play sound
            TryPlaySound(soundPath);
            
        }

        /// <summary>
        /// The player is created on first use with the volume setting current at that moment, and
        /// is reused after that.
        /// </summary>
        private Mp3Player CoworkerSounds
        {
            get
            {
                if (coworkerSounds == null)
                {
                    coworkerSounds = new Mp3Player(Properties.Settings.Default.Volume);
                }

                return coworkerSounds;
            }
        }
        
        /// <summary>
        /// A sound file that does not exist is ignored. If the player is still busy, the new sound
        /// is dropped rather than queued.
        /// </summary>
        private void TryPlaySound(string soundPath)
        {
            if (File.Exists(soundPath))
            {
                if (!CoworkerSounds.IsBusy)
                {
                    CoworkerSounds.Play(soundPath);
                }
            }
        }

        /// <summary>
        /// Names the log after the current local time to the minute, so a session started at 14:07
        /// gets a name ending in "1407.txt". Two sessions started in the same minute get the same
        /// name.
        /// </summary>
        private static string LogName()
        {
            return DateTime.Now.ToString("yyyyMMddHHmm") + ".txt";
        }

        /// <summary>
        /// Pauses the Sim, fills the briefing with notes, date, sun times, visibility and
        /// temperature, and shows it modally. The briefing is centred on the working area of the
        /// screen holding this form. After it closes, the notebook is shown and the Sim is started.
        /// </summary>
        private void BriefPlayer()
        {
            this.sim.Pause();
            using (BriefingForm b = new BriefingForm(this))
            {
                b.SetText(ComputeBriefing());
                b.SetDateTime(ComputeLongDate());
                b.SetSpecialDate(this.SpecialDateString());
                b.SetSunRise(DateHelper.FormatTime(sim.SunRiseTime));
                b.SetSunSet(DateHelper.FormatTime(sim.SunSetTime));
                b.SetVisibility(visibilityLabel.Text);
                b.SetTemperature(sim.CurrentTemperature.ToString("0.0") + " °C");
                Screen thisscreen = Screen.FromHandle(this.Handle);
                int w, h;
                w = thisscreen.WorkingArea.Width;
                h = thisscreen.WorkingArea.Height;

                // Example: a working-area width of 1920 and a briefing width of 800 give a left
                // edge of 560 plus the area's left. Math.Abs keeps the offset non-negative when
                // the form is larger than the area.
                b.Left = (Math.Abs(w - b.Width) / 2) + thisscreen.WorkingArea.Left;
                b.Top = (Math.Abs(h - b.Height) / 2) + thisscreen.WorkingArea.Top;
                b.ShowDialog();
                this.BriefingShown = true;
            }
            this.NoteBook.Show();
            sim.Start();

        }

        /// <summary>
        /// Puts the notebook notes into the briefing with the last note first. When there are no
        /// notes it uses a localized greeting, a blank line and a localized no-notes line.
        /// </summary>
        private string ComputeBriefing()
        {
            string[] notes = NoteBook.GetNotes();
            StringBuilder sb = new StringBuilder();

            if (notes.Length > 0)
            {
                for (int i = notes.Length - 1; i >= 0; i--)
                {
                    sb.AppendLine(notes[i]);
                }
            }
            else
            {
                sb.AppendLine(Loc.Get(87u, "Good Day!"));
                sb.AppendLine();
                sb.AppendLine(Loc.Get(88u, "I don't have any special scheduling notes for you."));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Leaving danger-label removal puts the catenary form back to the default cursor, and the
        /// watch windows too when a tile panel exists.
        /// </summary>
        void sim_removingDangerLabelDisabled()
        {
            this.CatenarySwitchesForm.Cursor = Cursors.Default;

            if (sim.tilePanel != null)
            {
                this.TileWatches.Cursor = Cursors.Default;
                this.FreeWatches.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// While a danger label is being removed, the catenary form and the watch windows copy the
        /// panel cursors. Each copy happens only when its panel exists.
        /// </summary>
        void sim_removingDangerLabelActivated()
        {
            if (sim.panel != null)
            {
                this.CatenarySwitchesForm.Cursor = sim.panel.Cursor;
            }

            if (sim.tilePanel != null)
            {
                this.TileWatches.Cursor = sim.tilePanel.Cursor;
                this.FreeWatches.Cursor = sim.tilePanel.Cursor;
            }

        }

        /// <summary>
        /// Leaving danger-label placing puts the catenary form back to the default cursor, and the
        /// watch windows too when a tile panel exists.
        /// </summary>
        void sim_placingDangerLabelDisabled()
        {
            this.CatenarySwitchesForm.Cursor = Cursors.Default;

            if (sim.tilePanel != null)
            {
                this.TileWatches.Cursor = Cursors.Default;
                this.FreeWatches.Cursor = Cursors.Default;
            }

        }

        /// <summary>
        /// While a danger label is being placed, the catenary form and the watch windows copy the
        /// panel cursors, each only when its panel exists.
        /// </summary>
        void sim_placingDangerLabelActivated()
        {
            if (sim.panel != null)
            {
                this.CatenarySwitchesForm.Cursor = sim.panel.Cursor;
            }

            if (sim.tilePanel != null)
            {
                this.TileWatches.Cursor = sim.tilePanel.Cursor;
                this.FreeWatches.Cursor = sim.tilePanel.Cursor;
            }

        }

        /// <summary>
        /// The danger-hook handlers change only the two watch windows and leave the catenary form
        /// alone. Disabled restores the default cursor.
        /// </summary>
        void sim_removingDangerHookDisabled()
        {
            if (sim.tilePanel != null)
            {
                this.TileWatches.Cursor = Cursors.Default;
                this.FreeWatches.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// While a danger hook is being removed, the watch windows copy the tile panel's cursor.
        /// </summary>
        void sim_removingDangerHookActivated()
        {
            if (sim.tilePanel != null)
            {
                this.TileWatches.Cursor = sim.tilePanel.Cursor;
                this.FreeWatches.Cursor = sim.tilePanel.Cursor;
            }
        }

        /// <summary>
        /// Leaving danger-hook placing restores the default cursor on the watch windows.
        /// </summary>
        void sim_placingDangerHookDisabled()
        {
            if (sim.tilePanel != null)
            {
                this.TileWatches.Cursor = Cursors.Default;
                this.FreeWatches.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// While a danger hook is being placed, the watch windows copy the tile panel's cursor.
        /// </summary>
        void sim_placingDangerHookActivated()
        {
            if (sim.tilePanel != null)
            {
                this.TileWatches.Cursor = sim.tilePanel.Cursor;
                this.FreeWatches.Cursor = sim.tilePanel.Cursor;
            }
        }

        /// <summary>
        /// Each of these three environment handlers only refreshes its status text from the Sim's
        /// current values.
        /// </summary>
        void sim_visibilityChange()
        {
            UpdateVisibilityText();
        }

        void sim_temperatureChange()
        {
            UpdateTemperatureText();
        }

        /// <summary>
        /// A change in sun transition refreshes the date and time text.
        /// </summary>
        void sim_sunTransitionChange()
        {
            UpdateDateTimeText();
        }

        #endregion Methods
    }
}
