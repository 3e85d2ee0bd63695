/*
 * Tears down a running simulation, saves the workspace, and handles the File menu commands and the
 * helpers that store and read simulation snapshots. End writes window layout, visibility and
 * exported tile and preset data into application settings. It then unhooks Main's handlers from
 * sim and its timer, disconnects, hides and closes the tool windows, and unloads sim. Finally it
 * waits a bounded time for a multiplayer disconnect and a background save, drops sim and saves the
 * settings. Saving pauses the sim timer, fills a SimLoadSave through sim.Save and hands it to
 * saveWorker; the file format is a binary-formatted object inside a one-entry zip stream.
 */
using System;
using System.Windows.Forms;
using RenviRen.Simulation;
using RenviRen.Serialization;
using Signals_Basic.Forms;

namespace Signals_Basic
{
    public partial class Main : Form
    {
        /// <summary>
        /// The work runs in a fixed order: record settings while the windows still exist, detach
        /// tool windows and events, close and hide windows, unload sim, then wait on the
        /// multiplayer disconnect and saveWorker. Settings.Default.Save runs last so everything
        /// written above is persisted together. Calling it with sim null skips all sim teardown but
        /// still closes the wait form and saves settings.
        /// </summary>
        private void End()
        {
            // The wait form is kept in the wf field so later steps can change its text and the
            // final block can close it after the waits finish.
            wf = new WaitForm(this, false);
            wf.Show();

            // Stays null when there is no sim or no multiplayer server, which makes the wait for
            // the server further down skip entirely.
            IAsyncResult DisconnectResult = null;
            if (sim != null)
            {
                panelToolStripMenuItem.Visible = false;
                multiplayerToolStripMenuItem.Visible = false;

                // Removing a freshly created delegate works because C# delegate removal matches on
                // target object and method, not on instance.
                sim.onCoworkerReminder -= new CoworkerReminder(sim_onCoworkerReminder);
                sim.temperatureChange -= new TemperatureChange(sim_temperatureChange);
                sim.onFunctionKeyPressed -= new SimulationFunctionKeyPressed(sim_onFunctionKeyPressed);
                // Tile lists are exported before the watch windows are closed and their fields
                // nulled further down.
                if (tileWatches != null)
                {
                    Properties.Settings.Default.PanelObserverTiles = tileWatches.ExportTiles();
                }
                if (freeWatches != null)
                {
                    Properties.Settings.Default.PanelFreeObserverTiles = freeWatches.ExportTiles();
                }
                // The disconnect is started asynchronously here so the rest of teardown runs while
                // the server stops; its IAsyncResult is checked near the end of End.
                if (NetworkManagerServer != null && sim != null)
                {
                    DisconnectResult = DisconnectMultiplayer();
                }
                if (sim.ZoomPresetManager != null)
                {
                    // Presets are stored per UI language: "nl" and "de" each have their own
                    // setting, and any other language goes to the EN setting. For example, a
                    // language of "DE" lowercases to "de" and is written to PanelViewPresetsDE.
                    if (Loc.Language.ToLower() == "nl") Properties.Settings.Default.PanelViewPresetsNL = sim.ZoomPresetManager.Export();
                    else if (Loc.Language.ToLower() == "de") Properties.Settings.Default.PanelViewPresetsDE = sim.ZoomPresetManager.Export();
                    else Properties.Settings.Default.PanelViewPresetsEN = sim.ZoomPresetManager.Export();
                }
                // The whole block sits in a catch-all, so an exception while reading one window
                // stops the remaining settings from being written but does not stop teardown.
                if (Properties.Settings.Default.RememberWorkspace)
                {
                    try
                    {
                        // save location comm form
                        Properties.Settings.Default.LocationCommLocation = sim.hglLocationForm.Location;

                        // save time form
                        Properties.Settings.Default.TimeFormLocation = sim.timePanel.Location;

                        // save "full info window"
                        Properties.Settings.Default.TransFormSize = sim.transForm.Size;
                        Properties.Settings.Default.TransFormLocation = sim.transForm.Location;
                        // Only the splitter position is stored; the other sizes come from the
                        // window bounds above.
                        Properties.Settings.Default.TransFormSplitter = sim.transForm.splitContainer1.SplitterDistance;

                        // Each check tests the backing field but reads through the property; a
                        // window that was never created is recorded as not visible.
                        if (catenarySwitchesForm != null) Properties.Settings.Default.CatenarySwitchVisible = CatenarySwitchesForm.Visible;
                        else Properties.Settings.Default.CatenarySwitchVisible = false;

                        if (notebook != null) Properties.Settings.Default.NotebookVisible = this.NoteBook.Visible;
                        else Properties.Settings.Default.NotebookVisible = false;

                        if (futureWorks != null) Properties.Settings.Default.EngineeringWorksVisible = this.FutureWorks.Visible;
                        else Properties.Settings.Default.EngineeringWorksVisible = false;

                        if (neighbourDispatchers != null) Properties.Settings.Default.NeighbourDispatchersVisible = this.NeighbourDispatchers.Visible;
                        else Properties.Settings.Default.NeighbourDispatchersVisible = false;

                        if (genericPanel != null) Properties.Settings.Default.GenericPanelVisible = GenericPanel.Visible;
                        else Properties.Settings.Default.GenericPanelVisible = false;

                        if (this.cheatWindow != null) Properties.Settings.Default.UpcomingTrainsVisible = this.CheatWindow.Visible;
                        else Properties.Settings.Default.UpcomingTrainsVisible = false;

                        if (tileWatches != null)
                        {
                            Properties.Settings.Default.PanelObserverVisible = TileWatches.Visible;
                            Properties.Settings.Default.PanelObserverSize = TileWatches.Size;
                            Properties.Settings.Default.PanelObserverLocation = TileWatches.Location;
                            // Records whether the observer was docked inside an MDI parent, so its
                            // layout mode can be stored alongside its bounds.
                            Properties.Settings.Default.PanelObserverMDI = TileWatches.MdiParent == null ? false : true;
                        }
                        else Properties.Settings.Default.PanelObserverVisible = false;

                        if (freeWatches != null)
                        {
                            Properties.Settings.Default.PanelFreeObserverVisible = FreeWatches.Visible;
                            Properties.Settings.Default.PanelFreeObserverSize = FreeWatches.Size;
                            Properties.Settings.Default.PanelFreeObserverLocation = FreeWatches.Location;
                            Properties.Settings.Default.PanelFreeObserverMDI = FreeWatches.MdiParent == null ? false : true;
                        }
                        else Properties.Settings.Default.PanelFreeObserverVisible = false;

                        if (zoomPresetWindow != null)
                        {
                            Properties.Settings.Default.PanelPresetFormVisible = zoomPresetWindow.Visible;
                            Properties.Settings.Default.PanelPresetFormSize = zoomPresetWindow.Size;
                            Properties.Settings.Default.PanelPresetFormLocation = zoomPresetWindow.Location;
                        }
                        else Properties.Settings.Default.PanelPresetFormVisible = false;

                        if (salaryViewer != null) Properties.Settings.Default.SalaryViewerVisible = this.SalaryViewer.Visible;
                        else Properties.Settings.Default.SalaryViewerVisible = false;

                        if (descriptorOverview != null) Properties.Settings.Default.TrainDescriptorVisible = this.descriptorOverview.Visible;
                        else Properties.Settings.Default.TrainDescriptorVisible = false;

                        if (movementOrders != null) Properties.Settings.Default.MovementOrdersVisible = this.MovementOrders.Visible;
                        else Properties.Settings.Default.MovementOrdersVisible = false;

                        // Unlike its neighbours there is no else here, so when this window was
                        // never created the previously stored CatenaryOverviewVisible value is
                        // left as it was.
                        if (this.catenaryOverviewForm != null)
                            Properties.Settings.Default.CatenaryOverviewVisible = this.CatenaryOverviewForm.Visible;

                        if (punchCardWindow != null)
                            Properties.Settings.Default.PunchCardWindowVisible = PunchCardWindow.Visible;
                        else
                            Properties.Settings.Default.PunchCardWindowVisible = false;

                        if (ctaForm != null)
                            Properties.Settings.Default.CTAWindowVisible = CTAForm.Visible;
                        else
                            Properties.Settings.Default.CTAWindowVisible = false;

                        if (techForm != null)
                            Properties.Settings.Default.TechnicianTalkVisible = this.TechForm.Visible;
                        else
                            Properties.Settings.Default.TechnicianTalkVisible = false;
                    }
                    catch { }
                }

                // Teardown of windows and sim is in one catch-all block: an exception skips every
                // remaining step inside it, but the field reset after the block still runs.
                try
                {
                    // Disconnect comm events
                    sim.commSystem.OnSendToNotebook -= new RenviRen.Comm.OnSendItemToNotebook(hglCommForm_OnSendToNotebook);
                    // Each open tool window is told to Disconnect before DisconnectSim and
                    // sim.Unload run, while sim is still loaded.
                    if (catenaryOverviewForm != null) catenaryOverviewForm.Disconnect();
                    if (catenarySwitchesForm != null) catenarySwitchesForm.Disconnect();
                    if (neighbourDispatchers != null) neighbourDispatchers.Disconnect();
                    if (genericPanel != null) genericPanel.Disconnect();
                    if (cheatWindow != null) cheatWindow.Disconnect();
                    if (movementOrders != null) movementOrders.Disconnect();
                    if (notebook != null) notebook.Disconnect();
                    if (descriptorOverview != null) descriptorOverview.Disconnect();
                    if (futureWorks != null) futureWorks.Disconnect();
                    if (salaryViewer != null) salaryViewer.Disconnect();
                    if (punchCardWindow != null) punchCardWindow.Disconnect();
                    if (ctaForm != null) ctaForm.Disconnect();
                    if (techForm != null) techForm.Disconnect();

                    // The plugin UI is closed, disposed and disconnected, and the field is cleared
                    // so a later session starts without the old plugin.
                    if (TimeTablePlugin != null && TimeTablePlugin.UserInterface != null)
                    {
                        TimeTablePlugin.UserInterface.Close();
                        TimeTablePlugin.UserInterface.Dispose();
                        this.timeTablePlugin.Disconnect();
                        this.timeTablePlugin = null;
                    }

                    // Removes the handlers Main attached to sim and sim.timer; it needs sim and
                    // sim.timer to be non-null.
                    DisconnectSim();

                    // consistViewer and magnifierForm are not passed to CloseForm here;
                    // consistViewer is only closed in the later Close pass.
                    CloseForm(catenarySwitchesForm);
                    CloseForm(notebook);
                    CloseForm(neighbourDispatchers);
                    CloseForm(cheatWindow);
                    CloseForm(genericPanel);
                    CloseForm(futureWorks);
                    CloseForm(zoomPresetWindow);
                    CloseForm(salaryViewer);
                    CloseForm(movementOrders);
                    CloseForm(catenaryOverviewForm);
                    CloseForm(descriptorOverview);
                    CloseForm(punchCardWindow);
                    CloseForm(ctaForm);
                    CloseForm(techForm);
                    CloseForm(this.timeTableViewer);
                    CloseForm(this.freeWatches);
                    CloseForm(this.tileWatches);

                    // The dictionary values are copied into an array first, so the loop does not
                    // enumerate the dictionary itself while each speedometer is closed and
                    // disposed; the dictionary is emptied afterwards.
                    Speedometer[] toDelete = new Speedometer[ActiveSpeedometers.Count];
                    ActiveSpeedometers.Values.CopyTo(toDelete, 0);
                    foreach (Speedometer speedo in toDelete)
                    {
                        speedo.Close();
                        speedo.Dispose();
                    }
                    ActiveSpeedometers.Clear();

                    // clean up sim
                    sim.hglLocationForm.Hide();
                    // These panels belong to sim itself rather than to Main's tool-window fields.
                    sim.timePanel.Hide();
                    sim.tilePanel.Hide();
                    sim.groupButtonForm.Hide();

                    if (notebook != null) notebook.Hide();
                    if (salaryViewer != null) SalaryViewer.Hide();
                    if (futureWorks != null) futureWorks.Hide();
                    if (neighbourDispatchers != null) neighbourDispatchers.Hide();
                    if (genericPanel != null) genericPanel.Hide();
                    if (cheatWindow != null) cheatWindow.Hide();
                    if (tileWatches != null) tileWatches.Hide();
                    if (freeWatches != null) freeWatches.Hide();
                    if (zoomPresetWindow != null) zoomPresetWindow.Hide();
                    if (movementOrders != null) movementOrders.Hide();
                    if (catenarySwitchesForm != null) catenarySwitchesForm.Hide();
                    if (catenaryOverviewForm != null) catenaryOverviewForm.Hide();
                    if (descriptorOverview != null) descriptorOverview.Hide();
                    if (punchCardWindow != null) punchCardWindow.Hide();
                    if (ctaForm != null) ctaForm.Hide();
                    if (techForm != null) techForm.Hide();

                    // Pausing, closing transForm and unloading the location form are guarded
                    // separately, so one failure does not skip the next step.
                    try
                    {
                        sim.timer.Pause();
                    }
                    catch
                    { }

                    try
                    {
                        sim.transForm.Close();
                    }
                    catch { }

                    try
                    {
                        sim.hglLocationForm.Unload();
                    }
                    catch { }

                    // Updates the wait form before the slow unload so the user sees what is
                    // running.
                    wf.SetText(Loc.Get(7101, "Mopping Up Simulation..."));
                    try
                    {
                        // The null check and the catch mean an unload failure still lets the menu
                        // and status bar reset below run.
                        if (sim != null) sim.Unload();
                    }
                    catch (Exception) { }

                    // The menu returns to the no-simulation state: pause, close, save, save as and
                    // settings off; new, load and run scenario on.
                    pauseToolStripMenuItem.Enabled = false;
                    closeToolStripMenuItem.Enabled = false;
                    saveToolStripMenuItem.Enabled = false;
                    saveAsToolStripMenuItem.Enabled = false;
                    this.newToolStripMenuItem.Enabled = true;
                    this.settingsToolStripMenuItem1.Enabled = false;
                    this.loadToolStripMenuItem.Enabled = true;
                    this.runScenarioToolStripMenuItem.Enabled = true;

                    // Reset form items
                    salaryLabel.Visible = false;
                    speedLabel.Visible = false;
                    spacer2.Visible = false;
                    temperatureLabel.Visible = false;
                    visibilityLabel.Visible = false;
                    riseSetLabel.Visible = false;
                    riseLabel.Visible = false;
                    setLabel.Visible = false;
                    longDateLabel.Visible = false;
                    timeLabel.Visible = false;
                    // The route feedback text is cleared as well as hidden, so old text cannot
                    // reappear when the label is shown again.
                    routeFeedbackLabel.Text = "";
                    routeFeedbackLabel.Visible = false;
                    lastSavedLabel.Visible = false;
                    lastSavedToolStripLabel.Visible = false;
                    washroomBar.Visible = false;
                    MPStateLabel.Visible = false;

                    // Third pass over the tool windows, after CloseForm and Hide; every call is
                    // null-checked against the fields, which are still set at this point.
                    if (notebook != null) notebook.Close();
                    if (salaryViewer != null) salaryViewer.Close();
                    if (futureWorks != null) futureWorks.Close();
                    if (neighbourDispatchers != null) neighbourDispatchers.Close();
                    if (genericPanel != null) genericPanel.Close();
                    if (cheatWindow != null) cheatWindow.Close();
                    if (tileWatches != null) tileWatches.Close();
                    if (freeWatches != null) freeWatches.Close();
                    if (zoomPresetWindow != null) zoomPresetWindow.Close();
                    if (movementOrders != null) movementOrders.Close();
                    if (catenarySwitchesForm != null) catenarySwitchesForm.Close();
                    if (catenaryOverviewForm != null) catenaryOverviewForm.Close();
                    if (descriptorOverview != null) descriptorOverview.Close();
                    if (consistViewer != null) consistViewer.Close();
                    if (punchCardWindow != null) punchCardWindow.Close();
                    if (ctaForm != null) ctaForm.Close();
                    if (techForm != null) techForm.Close();
                    if (timeTableViewer != null) this.timeTableViewer.Close();

                }
                catch { }
                // fallback, just to be sure ;)
                genericPanel = null;
                // These resets sit outside the try block, so they happen even if teardown threw;
                // later null checks then treat these windows as never opened.
                notebook = null;
                salaryViewer = null;
                futureWorks = null;
                cheatWindow = null;
                catenarySwitchesForm = null;
                neighbourDispatchers = null;
                movementOrders = null;
                magnifierForm = null;
                consistViewer = null;
                catenaryOverviewForm = null;
                descriptorOverview = null;
                zoomPresetWindow = null;
                tileWatches = null;
                freeWatches = null;
                punchCardWindow = null;
                ctaForm = null;
                timeTableViewer = null;

            }
            // Reset whether or not a simulation was running.
            BriefingShown = false;
            try
            {
                // The catch-all also covers the case where sim is null at this point, since
                // sim.Console is read without a check.
                if (logging != null) Logging.Disconnect();
                if (sim.Console != null)
                    sim.Console.Cleanup();
            }
            catch { }
            // Waits only if a disconnect was started and has not finished, for at most 3000 ms;
            // both outcomes just clear the text, so a timeout simply lets teardown continue.
            if (DisconnectResult != null && !DisconnectResult.IsCompleted)
            {
                wf.SetText(Loc.Get(7100, "Stopping MultiPlayer Server..."));
                if (DisconnectResult.AsyncWaitHandle.WaitOne(3000, true))
                {
                    wf.ClearText();
                }
                else
                {
                    wf.ClearText();
                }
            }

            {
                {
                    // Wait for the saving to complete, if it is still saving
                    if (saveWorker.IsBusy)
                    {
                        // Polls the save worker at most 100 times with a 100 ms sleep each: ix
                        // runs 1 to 100 with a sleep, and at 101 the loop breaks, so the wait is
                        // bounded at about 10 seconds.
                        int ix = 0;
                        while (saveWorker.IsBusy)
                        {
                            ix++;
                            if (ix > 100) break;
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                    // The wait form is closed only after both waits, so it stays visible while the
                    // server stops and the save finishes.
                    wf.Close();
                    // The load-progress handler is removed last, after the unload above.
                    if (sim != null)
                        sim.loadUpdate -= new LoadUpdate(sim_loadUpdate);
                    // Each of sim's own forms is closed in its own try, so one failure does not
                    // keep the rest open.
                    try
                    {
                        sim.panel.Close();
                    }
                    catch
                    { }
                    try
                    {
                        sim.groupButtonForm.Close();
                    }
                    catch
                    { }
                    try
                    {
                        sim.tilePanel.Close();
                    }
                    catch
                    { }
                    try
                    {
                        sim.transForm.Close();
                    }
                    catch
                    { }
                    try
                    {
                        sim.hglLocationForm.Close();
                    }
                    catch
                    { }
                    // After this point sim-dependent menu items are already disabled, so their
                    // handlers are not reached with a null sim from the menu.
                    sim = null;
                    // The status-bar image is disposed here; the bar was hidden above.
                    if (this.washroomBar.Image != null) this.washroomBar.Image.Dispose();
                    // MinValue marks that nothing has been saved; the setter's blink check does
                    // not fire for it.
                    LastSaved = DateTime.MinValue;
                    Properties.Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// Unsubscribes each handler Main added to sim and sim.timer. It is called from End after
        /// the tool windows are disconnected and before sim.Unload, and it throws if sim or
        /// sim.timer is null.
        /// </summary>
        private void DisconnectSim()
        {
            sim.failureScheduled -= new FailureScheduled(sim_failureScheduled);
            sim.timer.onResume -= new Common.Helpers.OnResume(timer_onResume);
            sim.timer.onPause -= new Common.Helpers.OnPause(timer_onPause);
            sim.timer.onMultiplierChange -= new Common.Helpers.SpeedMultiplierChange(timer_onMultiplierChange);
            sim.timer.onTimeChange -= new Common.Helpers.TimeChange(timer_onTimeChange);
            sim.sunTransitionChange -= new SunTransitionChange(sim_sunTransitionChange);
            sim.visibilityChange -= new VisibilityChange(sim_visibilityChange);
            sim.onWrittenOrderCrossing -= new WrittenOrderCrossing(sim_onWrittenOrderCrossing);
            sim.onShowTimeTableViewer -= new Sim.ShowTimeTableViewer(sim_OnShowTimeTableViewer);
            sim.onTimetablePluginRestartRequested -= new Sim.TimetablePluginRestartRequested(sim_onTimetablePluginRestartRequested);
            sim.userRequestHelp -= new OnUserRequestHelp(sim_userRequestHelp);
            sim.onCrossingAttentionRequired -= new OnCrossingAttentionRequired(sim_onCrossingAttentionRequired);
            sim.placingDangerLabelActivated -= new PlacingDangerLabelActivated(sim_placingDangerLabelActivated);
            sim.placingDangerLabelDisabled -= new PlacingDangerLabelDisabled(sim_placingDangerLabelDisabled);
            sim.removingDangerLabelActivated -= new RemovingDangerLabelActivated(sim_removingDangerLabelActivated);
            sim.removingDangerLabelDisabled -= new RemovingDangerLabelDisabled(sim_removingDangerLabelDisabled);
            sim.onKeyTriggerDown -= new Sim.OnKeyTriggerDown(sim_onKeyTriggerDown);
            sim.onKeyTriggerUp -= new Sim.OnKeyTriggerUp(sim_onKeyTriggerUp);
            sim.greasingAdded -= new GreasingAdded(sim_greasingAdded);
            sim.workAdded -= new EngineeringWorkAdded(sim_workAdded);
        }

        /// <summary>
        /// Restarts the timetable plugin only when its UI exists. It closes the UI, disconnects,
        /// reconnects with Main, the current sim and an empty string, then shows the new UI with
        /// Main's icon and brings it to the front. It also records the UI's window state in
        /// PluginWindowState.
        /// </summary>
        private void sim_onTimetablePluginRestartRequested()
        {
            if (this.TimeTablePlugin != null && this.TimeTablePlugin.UserInterface != null)
            {
                this.TimeTablePlugin.UserInterface.Close();
                this.timeTablePlugin.Disconnect();
                TimeTablePlugin.Connect(this, sim, "");
                TimeTablePlugin.UserInterface.Icon = Icon;
                TimeTablePlugin.UserInterface.Show();
                TimeTablePlugin.UserInterface.BringToFront();
                this.PluginWindowState = TimeTablePlugin.UserInterface.WindowState;
            }
        }

        /// <summary>
        /// Toggles on the timer's Paused flag but goes through sim.Start and sim.Pause rather than
        /// the timer. It needs a non-null sim, and End disables this menu item when it drops sim.
        /// </summary>
        private void pauseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim.timer.Paused)
                sim.Start();
            else
                sim.Pause();
        }

        /// <summary>
        /// When InitNew returns false the start screen is shown instead.
        /// </summary>
        private void newToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string Message = "";
            if (!InitNew(false, ref Message))
            {
                ShowStartScreen();
            }
        }

        /// <summary>
        /// Shows the demo notice first, then the start screen, which is where loading is chosen.
        /// </summary>
        private void loadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            NotifyUserDemoVersion();
            ShowStartScreen();
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool cancel = false;
            SaveSimulation(ref cancel);
        }

        /// <summary>
        /// Clears the stored save path before calling the same routine as Save; with no sim the
        /// command does nothing.
        /// </summary>
        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                sim.SavePath = "";
                bool cancel = false;
                SaveSimulation(ref cancel);
            }
        }

        /// <summary>
        /// The body shown only calls NotifyUserDemoVersion and sets cancel to true, so callers see
        /// the save as cancelled; neither menu handler reads cancel afterwards.
        /// </summary>
        private void SaveSimulation(ref bool cancel)
        {
            NotifyUserDemoVersion();
            cancel = true;
        }

        /// <summary>
        /// Returns the chosen path, or an empty string when the dialog is not confirmed with OK. If
        /// the saved folder setting is empty or no longer exists, it falls back to a "sim" folder
        /// under the user directory and stores that folder in settings. A failure to create that
        /// folder is ignored and the dialog still opens.
        /// </summary>
        private string GetSaveAsPath()
        {
            string filepath = "";
            SaveFileDialog saver = new SaveFileDialog();
            if (String.IsNullOrEmpty(Properties.Settings.Default.SavePath) || !System.IO.Directory.Exists(Properties.Settings.Default.SavePath))
            {
                string dir = System.IO.Path.Combine(GetUserDir(), "sim");
                try
                {
                    System.IO.Directory.CreateDirectory(dir);
                }
                catch { }
                Properties.Settings.Default.SavePath = dir;
            }
            saver.InitialDirectory = Properties.Settings.Default.SavePath;
            // The suggested file name is the current time as year, month and day, an underscore,
            // then hour, minute and second, followed by ".sim".
            saver.FileName = DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".sim";
            saver.AddExtension = true;
            saver.SupportMultiDottedExtensions = true;
            saver.ValidateNames = true;
            saver.OverwritePrompt = true;
            saver.DefaultExt = "sim";
            saver.Filter = Loc.Get(92, "Saved Simulations") + "|*.sim| " + Loc.Get(93, "All Files") + "|*.*";
            saver.Title = Loc.Get(95, "Save As");
            if (saver.ShowDialog() == DialogResult.OK)
            {
                filepath = saver.FileName;
            }
            return filepath;
        }

        /// <summary>
        /// Recurses up to the root first and then creates each missing level on the way back down.
        /// For example, a path ending in a\b\c visits the root, then a, b and c, creating only
        /// those whose Exists is false.
        /// </summary>
        public static void CreateDirectory(System.IO.DirectoryInfo dir)
        {
            if (dir.Parent != null)
            {
                CreateDirectory(dir.Parent);
            }
            if (!dir.Exists)
            {
                dir.Create();
            }
        }

        /// <summary>
        /// Writes one zip entry named "default" holding the BinaryFormatter output.
        /// DeserializeFromFile reads only the first entry, so the two must stay in step.
        /// </summary>
        internal static void SerializeToFile(SimLoadSave obj, string filename)
        {
            System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            using (Ionic.Zip.ZipOutputStream s = new Ionic.Zip.ZipOutputStream(filename))
            {
                s.PutNextEntry("default");
                formatter.Serialize(s, obj);
                s.Flush();
                s.Close();
            }
        }

        /// <summary>
        /// XML variant written as a plain text file with no zip wrapper; DeserializeFromFile cannot
        /// read this format.
        /// </summary>
        internal static void SerializeToXML(SimLoadSave obj, string filename)
        {
            System.Xml.Serialization.XmlSerializer formatter = new System.Xml.Serialization.XmlSerializer(typeof(SimLoadSave));
            using (System.IO.TextWriter s = new System.IO.StreamWriter(filename))
            {
                formatter.Serialize(s, obj);
                s.Close();
            }
        }

        /// <summary>
        /// Opens the file for exclusive read and deserializes the first zip entry through
        /// SaveGameBinder. A file with no entry throws InvalidDataException, and a cast failure
        /// propagates as InvalidCastException.
        /// </summary>
        internal static SimLoadSave DeserializeFromFile(string filename)
        {
            System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            formatter.Binder = new SaveGameBinder();
            SimLoadSave result = null;
            using (System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None))
            using (Ionic.Zip.ZipInputStream s = new Ionic.Zip.ZipInputStream(fs))
            {
                Ionic.Zip.ZipEntry e = s.GetNextEntry();
                if (e != null)
                {
                    result = (SimLoadSave)formatter.Deserialize(s);
                }
                else throw new System.IO.InvalidDataException("");
                s.Close();
            }
            return result;
        }

        /// <summary>
        /// Pauses the timer while sim.Save copies state into a SimLoadSave on the calling thread,
        /// then passes the data, with its file name set, to saveWorker. RunWorkerAsync throws if
        /// the worker is still busy, and that is caught and shown like any other save error. The
        /// timer is restarted only if it was running before, whether or not the save started.
        /// </summary>
        private void SaveSimulation(Sim sim, string filepath)
        {
            bool wasPaused = sim.timer.Paused;
            sim.timer.Pause();
            try
            {
                SimLoadSave saveData = new SimLoadSave();
                sim.Save(saveData);
                saveData.fileName = filepath;
                saveWorker.RunWorkerAsync(saveData);
            }
            catch (Exception ex)
            {
                string message = Loc.Get(LocKey.header_UnableToSaveSim, "Unable to Save Simulation:") + "\r\n\r\n" + ex.ToString();
                string caption = Loc.Get(LocKey.header_SimSavingError, "Simulation Saving Error");
                MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            if (!wasPaused)
                sim.timer.Start();
        }

        /// <summary>
        /// The setter compares the stored value with a fresh DateTime.Now read, and
        /// saveBlinkTimeTarget is set only on an exact match; the MinValue written in End never
        /// matches.
        /// </summary>
        public DateTime LastSaved
        {
            get
            {
                return lastSaved;
            }
            set
            {
                lastSaved = value;
                if (LastSaved == DateTime.Now)
                {
                    saveBlinkTimeTarget = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Stamps the current time and shows it on the status label as a short time string.
        /// </summary>
        private void UpdateLastSaved()
        {
            LastSaved = DateTime.Now;
            lastSavedLabel.Text = LastSaved.ToShortTimeString();
        }
    }
}
