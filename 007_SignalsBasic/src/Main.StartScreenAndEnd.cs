/*
 * Manages the start and end of a session in the main window: unpacking a password-protected data
 * archive into an in-memory cache, handling the first display of the window, looping the start
 * dialog, opening the settings and About dialogs, and closing a running simulation. Main_Shown
 * handles the first start and registration, then either opens ShowStartScreen or calls InitNew
 * directly. ShowStartScreen calls itself again whenever the chosen action reports failure or after
 * settings are edited, so the start dialog keeps coming back until a session begins or the user
 * exits. Closing goes through closeToolStripMenuItem_Click. It asks QuerySaveBeforeEnd whether to
 * save, then calls End, which saves the window layout into the application settings, detaches
 * handlers through DisconnectSim, closes every tool window and clears the shared fields. Most
 * state lives in fields shared with the rest of this partial class, above all sim and the
 * tool-window references that End sets to null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ProcessPlan;
using SCDataCache;
using Common;
using Common.Configuration;
using Common.Globalization;
using Common.Graphics;
using Common.Helpers;
using Common.InstanceManagement;
using Common.Orx;
using Common.RollingStock;
using Common.Trackside;
using hürth_kalscheuren_data;
using Ionic.Zip;
using SignalInterlocking;
using SignalInterlocking.Helpers;
using SignalInterlocking.Plans;
using RenviRen;
using RenviRen.Comm;
using RenviRen.Comm.Controls;
using RenviRen.CommonData;
using RenviRen.Crossings;
using RenviRen.Environment;
using RenviRen.GameLogic;
using RenviRen.Helpers;
using RenviRen.ObjectGrouping;
using RenviRen.Panel;
using RenviRen.Panel.FreeblocksBase;
using RenviRen.People;
using RenviRen.Plugins;
using RenviRen.Plugins.ETCS;
using RenviRen.Points;
using RenviRen.RemoteDesktop;
using RenviRen.Settings;
using RenviRen.ShuntingDevices;
using RenviRen.Signals;
using RenviRen.Speedometers;
using RenviRen.Trains;
using Signals_Basic.CookieCutter;
using Signals_Basic.Dialogs;
using Signals_Basic.Forms;
using Signals_Basic.Helpers;
using Signals_Basic.Mission;
using Signals_Basic.PluginHelpers;
using Signals_Basic.PortalForms.Dialogs;
using Signals_Basic.PortalForms.ZPN801;
using Signals_Basic.Properties;
using SignalsPortal;
using SignalsPortalWindows;
using SignalsPortalWindows.PostHandler;
using SignalsPortalWindows.PostPortal;
using SignalsPortalWindows.RouteProgressChecklist;
using Signal_Interlocking.Locks;
using Signals_Basic.PluginSales;
using RenviRen.InternetExplorerEditor;
using RenviRen.Panel.GenericPanel;
using RenviRen.Timetables;
using RenviRen.Weather;
using SignalInterlocking.Operations;
using Signals_Basic.Scenario_Pack;
using Signals_Basic.Pick_A_Path;
using dot_NET_10_Control_Forms_Library;
using RenviRen.Timetables.ViewModel;

namespace Signals_Basic
{
    public partial class Main : Form
    {
        /// <summary>
        /// Looks for system_de.dat next to the executable and, when it exists, fills
        /// SystemDataCache with the text of each file inside a nested archive, keyed by the entry's
        /// file name. The outer archive's first entry is extracted to a fresh temp folder and
        /// opened as a second archive with the same password. Each of its files is then extracted,
        /// XOR-transformed byte by byte and decoded as UTF-8. A missing file does nothing; a
        /// failure while unpacking shows the exception text, and the temp folder is removed either
        /// way.
        /// </summary>
        private void CacheSystemData()
        {
            string executablePath = Path.GetDirectoryName(Application.ExecutablePath);
            string filePath = Path.Combine(executablePath, "system_de.dat");

            if (File.Exists(filePath))
            {
                string tempPath = Path.GetTempPath();
                // This one password is set on both the outer archive and the inner data archive
                // below.
                string password = "ARCHIVE_PASSWORD_PLACEHOLDER";

                using (var zip = ZipFile.Read(filePath))
                {
                    zip.Password = password;

                    // Only the first entry of the outer archive is used, because the loop breaks
                    // after one step. If the archive has no entries, outerEntry stays null, the
                    // Extract call below throws inside the try, and the catch reports it.
                    ZipEntry outerEntry = null;
                    foreach (var e in zip.Entries)
                    {
                        outerEntry = e;
                        break;
                    }

                    // GetRandomFileName gives a new subfolder name under the temp path for each
                    // call, and the finally block deletes that folder recursively.
                    string outerPath = Path.Combine(tempPath, Path.GetRandomFileName());
                    try
                    {
                        Directory.CreateDirectory(outerPath);
                        outerEntry.Extract(outerPath);

                        // The code expects the outer entry to extract to a file named data in that
                        // folder, which is itself an archive read with the same password.
                        string dataFilePath = Path.Combine(outerPath, "data");
                        using (var dataZip = new ZipFile(dataFilePath))
                        {
                            dataZip.Password = password;
                            foreach (var e in dataZip.Entries)
                            {
                                // Directory entries have no content to cache, so only file entries
                                // are read.
                                if (e.IsDirectory) continue;

                                // OverwriteSilently lets an entry replace a file of the same name
                                // already in the temp folder instead of failing on it.
                                e.Extract(outerPath, ExtractExistingFileAction.OverwriteSilently);
                                string targetPath = Path.Combine(outerPath, e.FileName);

                                // The extracted file is read back from disk and transformed in
                                // memory; the decoded text is kept only in the cache.
                                using (var fr = new FileStream(targetPath, FileMode.Open))
                                {
                                    var bytes = new byte[fr.Length];
                                    // Reads one byte per step until the end of the stream. The
                                    // index fr.Position is evaluated before ReadByte advances the
                                    // stream, so byte n of the file lands in bytes[n]. Each byte
                                    // is XORed with 147: for example, a stored 150 becomes 150 ^
                                    // 147 = 5, and XORing 5 with 147 again gives back 150.
                                    while (fr.Position < fr.Length)
                                    {
                                        bytes[fr.Position] = (byte)(fr.ReadByte() ^ 147);

                                    }
                                    // The whole buffer is decoded as UTF-8 and stored under the
                                    // entry's name in the archive.
                                    SystemDataCache.Add(e.FileName, System.Text.Encoding.UTF8.GetString(bytes));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure in extraction, in opening the inner archive or in the read
                        // loop ends here. Entries added to SystemDataCache before the failure stay
                        // there.
                        MessageBox.Show("Error unpacking data: \r\n\r\n" + ex.ToString());
                    }
                    finally
                    {
                        // Errors while deleting the temp folder are swallowed, so a failed cleanup
                        // stays silent and doesn't follow the outcome above with a second error.
                        try
                        {
                            Directory.Delete(outerPath, true);
                        }
                        catch
                        {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the main window is first displayed. It handles the first-start dialog,
        /// overwrites the start time setting and runs the registration steps. It then either opens
        /// the start dialog or, with fastdebug set, starts a new session directly.
        /// </summary>
        private void Main_Shown(object sender, EventArgs e)
        {
            bool doFirstTimeCheck = false;
            // The first-start flag is cleared before the dialog opens and saved right after it
            // closes, so the dialog appears only once even if the user just dismisses it.
            // doFirstTimeCheck carries the fact that this was the first run into
            // PromptForRegistration.
            if (Properties.Settings.Default.AppFirstStart)
            {
                doFirstTimeCheck = true;
                Properties.Settings.Default.AppFirstStart = false;
                using (FirstStartForm form = new FirstStartForm(this))
                {
                    form.Location = Common.Helpers.ScreenHelper.CenterScreen(this, form);

                    form.ShowDialog();
                }
                settingsSaver.Save();
                SetIconAndTitle();
            }

            // StartDateTime is overwritten with a fixed value every time the window is shown,
            // replacing whatever was stored before.
            Properties.Settings.Default.StartDateTime = new DateTime(1999, 6, 5, 8, 2 ,5);

            EnableAdvertising();
            RegistrationHelper.PromptForRegistration(doFirstTimeCheck);
            RegistrationHelper.SyncWithServer();

            // With fastdebug set, the start dialog is skipped and a session starts with no
            // scenario file; InitNew's return value is ignored in this path.
            if (!fastdebug)
            {
                ShowStartScreen();
            }
            else
            {
                string scenarioFile = "";
                InitNew(false, ref scenarioFile);
            }
        }

        /// <summary>
        /// Shows the modal start dialog and acts on its Result. The dialog blocks until it is
        /// closed. Any action that reports failure sets result, which reopens the dialog by calling
        /// this method again, so each retry adds one nested call.
        /// </summary>
        private void ShowStartScreen()
        {
            // A start dialog left from an earlier round is closed first. Close errors are ignored,
            // and the field is cleared in finally so a new form always replaces it.
            if (startForm != null)
            {
                try
                {
                    startForm.Close();
                }
                catch
                {

                }
                finally
                {
                    startForm = null;
                }
            }

            // The dialog is kept in the startForm field so that a later call can close it and its
            // Result can be read after ShowDialog returns.
            startForm = new Start(this);
            startForm.StartPosition = FormStartPosition.CenterScreen;
            startForm.ShowDialog();

            // result true means the start dialog should open again. The checks below are separate
            // ifs rather than else-ifs, but only the branch matching Result runs its action.
            bool result = false;

            if (startForm.Result == Start.StartDialogResult.New)
            {
                string scenarioFile = "";
                // InitNew returning false counts as a failure and brings the start dialog back.
                result = !InitNew(false, ref scenarioFile);
            }

            if (startForm.Result == Start.StartDialogResult.Portal)
            {
                // The portal is treated the same way: a false return from ShowPortal reopens the
                // start dialog.
                result = !this.ShowPortal();
            }

            // Loading an existing file here only shows the demo notice, and then always returns to
            // the start dialog.
            if (startForm.Result == Start.StartDialogResult.LoadExisting)
            {
                NotifyUserDemoVersion();
                result = true;
            }

            // InitNew receives true here and may fill scenarioFile by reference. When it does, the
            // result of LoadExisting on that file replaces InitNew's outcome. Example: InitNew
            // returns false but sets a path, and LoadExisting returns true, so result ends false
            // and no retry follows.
            if (startForm.Result == Start.StartDialogResult.StartScenario)
            {
                string scenarioFile = "";
                result = !InitNew(true, ref scenarioFile);
                if (!string.IsNullOrEmpty(scenarioFile))
                {
                    result = !LoadExisting(scenarioFile);
                }
            }

            // Exit disposes the start dialog, starts the update sequence if PerformUpdate is set,
            // and closes the main window. result stays false, so the dialog does not reopen.
            if (startForm.Result == Start.StartDialogResult.Exit)
            {
                this.startForm.Dispose();
                if (this.PerformUpdate)
                {
                    InitiateUpdateSequence();
                }
                Close();
            }

            // After the settings dialog closes, the start dialog is reopened directly. result is
            // still false, so the check below doesn't open it a second time.
            if (startForm.Result == Start.StartDialogResult.EditSettings)
            {
                ShowSettings(false);
                ShowStartScreen();
            }

            if (result)
            {
                ShowStartScreen();
            }
        }

        /// <summary>
        /// Settings can be edited only while sim is null. With a simulation loaded, a localized
        /// message box is shown instead.
        /// </summary>
        private void settingsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if(sim == null)
                ShowSettings(false);
            else
            {
                MessageBox.Show(localization.Get(61U), localization.Get(62U), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Shows the settings dialog modally. The settings field refers to it only while it is
        /// open; afterwards it is disposed and cleared. WithLanguage is passed to the dialog's
        /// constructor unchanged.
        /// </summary>
        internal void ShowSettings(bool WithLanguage)
        {
            this.settings = new EditSettings(this, WithLanguage);
            this.settings.StartPosition = FormStartPosition.CenterScreen;
            this.settings.BringToFront();
            this.settings.ShowDialog();
            this.settings.Dispose();
            this.settings = null;
        }

        private void routesToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The About dialog is modal and is disposed as soon as ShowDialog returns.
        /// </summary>
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            About about = new About(this);
            about.ShowDialog();
            about.Dispose();
        }

        /// <summary>
        /// Ends the running session: asks about saving, saves if the user chose to, then tears down
        /// the simulation and returns to the start dialog. A cancel from the exit dialog or from
        /// SaveSimulation stops the whole sequence and leaves the simulation running.
        /// </summary>
        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool cancel = false;

            bool save = QuerySaveBeforeEnd(ref cancel);

            // save is true only for the SaveAndQuit choice. SaveSimulation can still set cancel,
            // in which case End is skipped.
            if (save && !cancel)
            {
                SaveSimulation(ref cancel);
            }

            if (!cancel)
            {
                End();
                // After End has cleared sim, the demo page is shown and then the start dialog,
                // which blocks until the user picks the next action.
                ShowDemoPage();
                ShowStartScreen();
            }
        }

        /// <summary>
        /// Sets the exit dialog's options from the simulation state and returns true only when the
        /// user chose SaveAndQuit. Cancel sets cancel by reference, and Quit returns false. sim
        /// must be non-null, because sim.Scenario and sim.CanSave are read without a check.
        /// </summary>
        private bool QuerySaveBeforeEnd(ref bool cancel)
        {
            bool savePromptIsActive = false;
            bool hideSave = false;

            bool forceSavePrompt = false;
            bool forceSavePromptIsActive = false;
            if (sim.Scenario != null)
            {
                forceSavePrompt = false;
            }

            // Three cases are covered. A running scenario shows the save option without forcing
            // it. No scenario and nothing to save hides it. A saveable session without a scenario
            // forces it and makes it active. Example: CanSave true and Scenario null give hideSave
            // false, forceSavePrompt true and forceSavePromptIsActive true.
            if (!sim.CanSave && (sim.Scenario == null))
            {
                hideSave = true;
                forceSavePromptIsActive = false;
            }
            else if (sim.CanSave && sim.Scenario == null)
            {
                forceSavePrompt = true;
                forceSavePromptIsActive = true;
            }

            // While the background save worker is busy, the save option is hidden and the forced
            // prompt is made inactive, whatever the cases above decided; forceSavePrompt keeps its
            // value.
            if (saveWorker.IsBusy)
            {
                hideSave = true;
                forceSavePromptIsActive = false;
            }

            using (var exitBox = new ExitConfirmForm(hideSave, forceSavePrompt, forceSavePromptIsActive))
            {
                // TopMost keeps the confirmation above non-topmost windows, and with ShowInTaskbar
                // false it gets no taskbar button of its own.
                exitBox.TopMost = true;
                exitBox.ShowInTaskbar = false;
                exitBox.StartPosition = FormStartPosition.Manual;
                exitBox.Location = Common.Helpers.ScreenHelper.CenterScreen (this,exitBox);

                exitBox.ShowDialog();

                // If the dialog closes with any other Result, savePromptIsActive stays false and
                // cancel is unchanged, which the caller treats like Quit.
                if (exitBox.Result == ExitConfirmForm.ExitConfirmResult.Cancel)
                {
                    cancel = true;
                }
                else if (exitBox.Result == ExitConfirmForm.ExitConfirmResult.SaveAndQuit)
                {
                    savePromptIsActive = true;
                }
                else if (exitBox.Result == ExitConfirmForm.ExitConfirmResult.Quit)
                {
                    savePromptIsActive = false;
                }
            }

            return savePromptIsActive;
        }

        /// <summary>
        /// Closes a form only if it exists and is visible; hidden forms are skipped. This is why
        /// End later closes its tool windows a second time without checking visibility.
        /// </summary>
        private static void CloseForm(Form form)
        {
            if ((form != null) && (form.Visible))
            {
                form.Close();
            }
        }

        /// <summary>
        /// Tears down the current session. When sim is set, it saves window layout and panel data
        /// into the settings, detaches handlers, closes each tool window and clears their fields.
        /// It then waits a bounded time for the multiplayer disconnect and any background save,
        /// closes the simulation's own forms, drops sim and saves the settings. A wait form stays
        /// up during the slower steps and closes before the final form closes.
        /// </summary>
        private void End()
        {
            // The wait form is kept in the shared field wf and shown non-modally, so End keeps
            // running while it is visible.
            wf = new WaitForm(this, false);
            wf.Show();

            IAsyncResult networkDisconnectHandle = null;
            if (sim != null)
            {
                panelToolStripMenuItem.Visible = false;
                multiplayerToolStripMenuItem.Visible = false;
                // Only these three handlers are removed here; the others are removed in
                // DisconnectSim.
                sim.onCoworkerReminder -= sim_onCoworkerReminder;
                sim.temperatureChange  -= sim_temperatureChange;
                sim.onFunctionKeyPressed -= sim_onFunctionKeyPressed;

                // Observer tiles are exported now, while tileWatches and freeWatches still exist;
                // both fields are set to null further down.
                if (tileWatches != null)
                {
                    Properties.Settings.Default.PanelObserverTiles = tileWatches.ExportTiles();
                }

                if (freeWatches != null)
                {
                    Properties.Settings.Default.PanelFreeObserverTiles = freeWatches.ExportTiles();
                }

                // DisconnectMultiplayer is started here but not awaited. The returned handle is
                // checked only after the tool windows are gone, so the disconnect runs alongside
                // the rest of the teardown.
                if ((NetworkManagerServer != null) && (sim != null))
                {
                    networkDisconnectHandle = DisconnectMultiplayer();
                }

                // Zoom presets are stored per interface language, chosen by the lower-cased
                // language code: nl and de have their own settings, and every other code writes
                // PanelViewPresetsEN.
                if (sim.ZoomPresetManager != null)
                {
                    if (Loc.Language.ToLower() == "nl")
                    {
                        Properties.Settings.Default.PanelViewPresetsNL = sim.ZoomPresetManager.Export();
                    }
                    else if (Loc.Language.ToLower() == "de")
                    {
                        Properties.Settings.Default.PanelViewPresetsDE = sim.ZoomPresetManager.Export();
                    }
                    else if (Loc.Language.ToLower() == "fr")
                    {
                        Properties.Settings.Default.PanelViewPresetsEN = sim.ZoomPresetManager.Export();
                    }
                    else
                    {
                        Properties.Settings.Default.PanelViewPresetsEN = sim.ZoomPresetManager.Export();
                    }
                }
                

                // With RememberWorkspace on, the visibility, and for some windows the size and
                // position, of each tool window are copied into the settings; a window whose field
                // is null is recorded as not visible. The whole capture shares one try, so an
                // exception partway leaves the remaining settings with their old values.
                if (Properties.Settings.Default.RememberWorkspace)
                {
                    try
                    {
                        Properties.Settings.Default.LocationCommLocation = sim.hglLocationForm.Location;
                        Properties.Settings.Default.TimeFormLocation = sim.timePanel.Location;
                        Properties.Settings.Default.TransFormSize = sim.transForm.Size;
                        Properties.Settings.Default.TransFormLocation = sim.transForm.Location;
                        Properties.Settings.Default.TransFormSplitter = sim.transForm.splitContainer1.SplitterDistance;
                        if (catenarySwitchesForm != null)
                        {
                            Properties.Settings.Default.CatenarySwitchVisible = CatenarySwitchesForm.Visible;
                        }
                        else
                        {
                            Properties.Settings.Default.CatenarySwitchVisible = false;
                        }
                        if (notebook != null)
                        {
                            Properties.Settings.Default.NotebookVisible = NoteBook.Visible;
                        }
                        else
                        {
                            Properties.Settings.Default.NotebookVisible = false;
                        }
                        if (futureWorks != null)
                        {
                            Properties.Settings.Default.EngineeringWorksVisible = FutureWorks.Visible;
                        }
                        else
                        {
                            Properties.Settings.Default.EngineeringWorksVisible = false;
                        }
                        if (neighbourDispatchers != null)
                        {
                            Properties.Settings.Default.NeighbourDispatchersVisible = NeighbourDispatchers.Visible;
                        }
                        else
                        {
                            Properties.Settings.Default.NeighbourDispatchersVisible = false;
                        }
                        if (genericPanel != null)
                        {
                            Properties.Settings.Default.GenericPanelVisible = GenericPanel.Visible;
                        }
                        else
                        {
                            Properties.Settings.Default.GenericPanelVisible = false;
                        }
                        if (cheatWindow != null)
                        {
                            Properties.Settings.Default.UpcomingTrainsVisible = CheatWindow.Visible;
                        }
                        else
                        {
                            Properties.Settings.Default.UpcomingTrainsVisible = false;
                        }
                        if (tileWatches != null)
                        {
                            Properties.Settings.Default.PanelObserverVisible = TileWatches.Visible;
                            Properties.Settings.Default.PanelObserverSize = TileWatches.Size;
                            Properties.Settings.Default.PanelObserverLocation = TileWatches.Location;
                            // Whether the window is an MDI child is recorded by checking whether
                            // MdiParent is set, alongside its size and position.
                            Properties.Settings.Default.PanelObserverMDI = (TileWatches.MdiParent != null);
                        }
                        else
                        {
                            Properties.Settings.Default.PanelObserverVisible = false;
                        }
                        if (freeWatches != null)
                        {
                            Properties.Settings.Default.PanelFreeObserverVisible = FreeWatches.Visible;
                            Properties.Settings.Default.PanelFreeObserverSize = FreeWatches.Size;
                            Properties.Settings.Default.PanelFreeObserverLocation = FreeWatches.Location;
                            Properties.Settings.Default.PanelFreeObserverMDI = (FreeWatches.MdiParent != null);
                        }
                        else
                        {
                            Properties.Settings.Default.PanelFreeObserverVisible = false;
                        }
                        if (zoomPresetWindow != null)
                        {
                            Properties.Settings.Default.PanelPresetFormVisible = zoomPresetWindow.Visible;
                            Properties.Settings.Default.PanelPresetFormSize = zoomPresetWindow.Size;
                            Properties.Settings.Default.PanelPresetFormLocation = zoomPresetWindow.Location;
                        }
                        else
                        {
                            Properties.Settings.Default.PanelPresetFormVisible = false;
                        }
                        if (crossingWindow != null)
                        {
                            Properties.Settings.Default.CrossingWindowVisible = CrossingWindow.Visible;
                        }
                        else
                        {
                            Properties.Settings.Default.CrossingWindowVisible = false;
                        }
                        if (salaryViewer != null)
                        {
                            Properties.Settings.Default.SalaryViewerVisible = SalaryViewer.Visible;
                        }
                        else
                        {
                            Properties.Settings.Default.SalaryViewerVisible = false;
                        }
                        if (rrcBoxes != null)
                        {
                            Properties.Settings.Default.RRCBoxesVisible = RRCBoxes.Visible;
                        }
                        else
                        {
                            Properties.Settings.Default.RRCBoxesVisible = false;
                        }
                        if (descriptorOverview != null)
                        {
                            Properties.Settings.Default.TrainDescriptorVisible = this.descriptorOverview.Visible;
                        }
                        else
                        {
                            Properties.Settings.Default.TrainDescriptorVisible = false;
                        }
                        if (movementOrders != null)
                        {
                            Properties.Settings.Default.MovementOrdersVisible = MovementOrders.Visible;
                        }
                        else
                        {
                            Properties.Settings.Default.MovementOrdersVisible = false;
                        }
                        if (catenaryOverviewForm != null)
                        {
                            Properties.Settings.Default.CatenaryOverviewVisible = CatenaryOverviewForm.Visible;
                        }
                        if (punchCardWindow != null)
                        {
                            Properties.Settings.Default.PunchCardWindowVisible = PunchCardWindow.Visible;
                        }
                        else
                        {
                            Properties.Settings.Default.PunchCardWindowVisible = false;
                        }
                        if (genericPanel != null)
                        {
                            Properties.Settings.Default.GenericPanelVisible = GenericPanel.Visible;
                            Properties.Settings.Default.GenericPanelSize = GenericPanel.Size;
                            Properties.Settings.Default.GenericPanelMDI = (GenericPanel.MdiParent != null);
                            Properties.Settings.Default.GenericPanelLocation = GenericPanel.Location;
                            Properties.Settings.Default.GenericPanelViewScale = GenericPanel.Scale;
                            // The generic panel also saves its scale and its zoom point, rounded
                            // to integer coordinates by Point.Round.
                            Properties.Settings.Default.GenericPanelViewPosition = Point.Round(genericPanel.ZoomPoint);
                        }
                        else
                        {
                            Properties.Settings.Default.GenericPanelVisible = false;
                        }
                        if (ctaForm != null)
                        {
                            Properties.Settings.Default.CTAWindowVisible = CTAForm.Visible;
                        }
                        else
                        {
                            Properties.Settings.Default.CTAWindowVisible = false;
                        }
                        if (darkTerritoryViewer != null)
                        {
                            Properties.Settings.Default.DarkTerritoryViewerVisible = darkTerritoryViewer.Visible;
                            Properties.Settings.Default.DarkTerritoryViewerLocation = darkTerritoryViewer.Location;
                            Properties.Settings.Default.DarkTerritoryViewerSize = darkTerritoryViewer.Size;
                        }
                        else
                        {
                            Properties.Settings.Default.DarkTerritoryViewerVisible = false;
                        }
                        if (techForm != null)
                        {
                            Properties.Settings.Default.TechnicianTalkVisible = TechForm.Visible;
                        }
                        else
                        {
                            Properties.Settings.Default.TechnicianTalkVisible = false;
                        }
                    }
                    catch
                    {

                    }
                }

                // Teardown of the tool windows runs in one try: disconnect, DisconnectSim, close,
                // hide, pause, unload and close again. An exception at any step skips everything
                // after it in this block, but the field clearing below still runs.
                try
                {
                    
                    sim.commSystem.OnSendToNotebook -= hglCommForm_OnSendToNotebook;
                    if (catenaryOverviewForm != null)
                    {
                        catenaryOverviewForm.Disconnect();
                    }
                    if (catenarySwitchesForm != null)
                    {
                        catenarySwitchesForm.Disconnect();
                    }
                    if (neighbourDispatchers != null)
                    {
                        neighbourDispatchers.Disconnect();
                    }
                    if (genericPanel != null)
                    {
                        genericPanel.Disconnect();
                    }
                    if (cheatWindow != null)
                    {
                        cheatWindow.Disconnect(); 
                    }
                    if (crossingWindow != null)
                    {
                        crossingWindow.Disconnect();
                    }
                    if (movementOrders != null)
                    {
                        movementOrders.Disconnect();
                    }
                    if (notebook != null)
                    {
                        notebook.Disconnect();
                    }
                    if (this.descriptorOverview != null)
                    {
                        this.descriptorOverview.Disconnect();
                    }
                    if (futureWorks != null)
                    {
                        futureWorks.Disconnect();
                    }
                    if (salaryViewer != null)
                    {
                        salaryViewer.Disconnect();
                    }
                    if (punchCardWindow != null)
                    {
                        punchCardWindow.Disconnect();
                    }
                    if (ctaForm != null)
                    {
                        ctaForm.Disconnect();
                    }
                    if (techForm != null)
                    {
                        techForm.Disconnect();
                    }
                    // The timetable plugin's window is closed and disposed before the plugin
                    // disconnects, and timeTablePlugin is cleared afterwards.
                    if ((this.TimeTablePlugin != null) && (this.TimeTablePlugin.UserInterface != null))
                    {
                        this.TimeTablePlugin.UserInterface.Close();
                        this.TimeTablePlugin.UserInterface.Dispose();
                        timeTablePlugin.Disconnect();
                        timeTablePlugin = null;
                    }

                    // DisconnectSim reads sim and sim.timer without checks, which works here
                    // because this block runs only when sim is set.
                    DisconnectSim();


                    // This first pass closes only the tool windows that are currently visible,
                    // through CloseForm.
                    CloseForm(catenarySwitchesForm);
                    CloseForm(this.notebook);
                    CloseForm(this.neighbourDispatchers);
                    CloseForm(this.cheatWindow);
                    CloseForm(genericPanel);
                    CloseForm(futureWorks);
                    CloseForm(zoomPresetWindow);
                    CloseForm(platformViewerForm);
                    CloseForm(salaryViewer);
                    CloseForm(rrcBoxes);
                    CloseForm(movementOrders);
                    CloseForm(catenaryOverviewForm);
                    CloseForm(descriptorOverview);
                    CloseForm(punchCardWindow);
                    CloseForm(ctaForm);
                    CloseForm(techForm);
                    CloseForm(crossingWindow);
                    CloseForm(timeTableViewer);
                    CloseForm(freeWatches);
                    CloseForm(tileWatches);

                    // The speedometers are copied out of ActiveSpeedometers into an array and
                    // closed from that copy, so the loop doesn't enumerate the dictionary while
                    // its forms close. The dictionary is cleared once all of them are closed and
                    // disposed.
                    Speedometer[] speedometers = new Speedometer[ActiveSpeedometers.Count];
                    
                    this.ActiveSpeedometers.Values.CopyTo(speedometers, 0);
                    foreach(Speedometer speedometer in speedometers)
                    {
                        speedometer.Close();
                        speedometer.Dispose();
                    }
                    ActiveSpeedometers.Clear();


                    // The simulation's own forms are only hidden here; they are closed near the
                    // end of End, after the wait form goes away.
                    this.sim.hglLocationForm.Hide();
                    this.sim.timePanel.Hide();
                    this.sim.tilePanel.Hide();
                    this.sim.groupButtonForm.Hide();
                    this.sim.numberEntryForm.Hide();


                    // Hidden tool windows survive the visible-only first pass, so each one is
                    // hidden here and then closed without a visibility check further down.
                    if (this.notebook != null)
                    {
                        this.notebook.Hide();
                    }
                    if (salaryViewer != null)
                    {
                        SalaryViewer.Hide();
                    }
                    if (rrcBoxes != null)
                    {
                        rrcBoxes.Hide();
                    }
                    if (futureWorks != null)
                    {
                        futureWorks.Hide();
                    }
                    if (neighbourDispatchers != null)
                    {
                        neighbourDispatchers.Hide();
                    }
                    if (genericPanel != null)
                    {
                        genericPanel.Hide();
                    }
                    if (cheatWindow != null)
                    {
                        cheatWindow.Hide();
                    }
                    if (tileWatches != null)
                    {
                        tileWatches.Hide();
                    }
                    if (freeWatches != null)
                    {
                        freeWatches.Hide();
                    }
                    if (zoomPresetWindow != null)
                    {
                        zoomPresetWindow.Hide();
                    }
                    if (movementOrders != null)
                    {
                        movementOrders.Hide();
                    }
                    if (crossingWindow != null)
                    {
                        crossingWindow.Hide();
                    }
                    if (catenarySwitchesForm != null)
                    {
                        catenarySwitchesForm.Hide();
                    }
                    if (catenaryOverviewForm != null)
                    {
                        catenaryOverviewForm.Hide();
                    }
                    if (this.descriptorOverview != null)
                    {
                        this.descriptorOverview.Hide();
                    }
                    if (punchCardWindow != null)
                    {
                        punchCardWindow.Hide();
                    }
                    if (ctaForm != null)
                    {
                        ctaForm.Hide();
                    }
                    if (techForm != null)
                    {
                        techForm.Hide();
                    }
                    if (platformViewerForm != null)
                    {
                        platformViewerForm.Hide();
                    }
                    if(darkTerritoryViewer!= null)
                    {
                        darkTerritoryViewer.Hide();
                    }

                    // Pausing the timer, closing transForm and unloading hglLocationForm each have
                    // their own try, so a failure in one doesn't skip the next.
                    try
                    {
                        sim.timer.Pause();
                    }
                    catch
                    {

                    }

                    try
                    {
                        sim.transForm.Close();
                    }
                    catch
                    {

                    }

                    try
                    {
                        sim.hglLocationForm.Unload();
                    }
                    catch
                    {

                    }
                    // Localized text, with a fallback string, is shown in the wait form while
                    // sim.Unload runs.
                    wf.SetText(Loc.Get(7101U, "Mopping Up Simulation..."));
                    try
                    {
                        if(sim!=null)
                        { sim.Unload(); 
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // Menus and status-bar items return to the no-session state: new, load and
                    // run-scenario are enabled, session commands are disabled, and the session
                    // labels are hidden or emptied.
                    pauseToolStripMenuItem.Enabled = false;
                    closeToolStripMenuItem.Enabled = false;
                    saveToolStripMenuItem.Enabled = false;
                    saveAsToolStripMenuItem.Enabled = false;
                    newToolStripMenuItem.Enabled = true;
                    settingsToolStripMenuItem1.Enabled = false;
                    loadToolStripMenuItem.Enabled = true;
                    runScenarioToolStripMenuItem.Enabled = true;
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
                    routeFeedbackLabel.Text = "";
                    routeFeedbackLabel.Visible = false;
                    lastSavedLabel.Visible = false;
                    lastSavedToolStripLabel.Visible = false;
                    washroomBar.Visible = false;
                    MPStateLabel.Visible = false;


                    // This second pass closes each tool window that exists, visible or not,
                    // including consistViewer, which the first pass doesn't touch.
                    if (this.notebook != null)
                    {
                        this.notebook.Close();
                    }
                    if (salaryViewer != null)
                    {
                        salaryViewer.Close();
                    }
                    if (rrcBoxes != null)
                    {
                        rrcBoxes.Close();
                    }
                    if (futureWorks != null)
                    {
                        futureWorks.Close();
                    }
                    if (neighbourDispatchers != null)
                    {
                        neighbourDispatchers.Close();
                    }
                    if (genericPanel != null)
                    {
                        genericPanel.Close();
                    }
                    if (cheatWindow != null)
                    {
                        cheatWindow.Close();
                    }
                    if (tileWatches != null)
                    {
                        tileWatches.Close();
                    }
                    if (freeWatches != null)
                    {
                        freeWatches.Close();
                    }
                    if (zoomPresetWindow != null)
                    {
                        zoomPresetWindow.Close();
                    }
                    if (movementOrders != null)
                    {
                        movementOrders.Close();
                    }
                    if (crossingWindow != null)
                    {
                        crossingWindow.Close();
                    }
                    if (catenarySwitchesForm != null)
                    {
                        catenarySwitchesForm.Close();
                    }
                    if (catenaryOverviewForm != null)
                    {
                        catenaryOverviewForm.Close();
                    }
                    if (descriptorOverview != null)
                    {
                        descriptorOverview.Close();
                    }
                    if (consistViewer != null)
                    {
                        consistViewer.Close();
                    }
                    if (punchCardWindow != null)
                    {
                        punchCardWindow.Close();
                    }
                    if (ctaForm != null)
                    {
                        ctaForm.Close();
                    }
                    if (techForm != null)
                    {
                        techForm.Close();
                    }
                    if (timeTableViewer != null)
                    {
                        timeTableViewer.Close();
                    }
                    if (platformViewerForm != null)
                    {
                        platformViewerForm.Close();
                    }
                    if (darkTerritoryViewer != null)
                    { 
                        darkTerritoryViewer.Close();
                    }



                }
                catch
                {

                }

                // These fields are cleared outside the try, so they are null after End even if the
                // teardown above threw. magnifierForm is only cleared here; End does not close it.
                genericPanel = null;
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
                platformViewerForm = null;
                darkTerritoryViewer = null;
                rrcBoxes = null;
                punchCardWindow = null;
                ctaForm = null;
                crossingWindow = null;
                timeTableViewer = null;
            }

            BriefingShown = false;

            // Logging is disconnected and the console cleaned up inside one try. If sim is already
            // null, reading sim.Console throws and the exception is swallowed.
            try
            {
                if(logging != null)
                {
                    Logging.Disconnect();
                }

                if(sim.Console != null)
                {
                    sim.Console.Cleanup();
                }
            }
            catch
            {

            }

            // Waits at most 3 seconds for the multiplayer disconnect started earlier. Whether it
            // finishes or times out, the wait-form text is cleared and End continues.
            if ((networkDisconnectHandle != null) && (!networkDisconnectHandle.IsCompleted))
            {
                wf.SetText(Loc.Get(7100U, "Stopping MultiPlayer Server..."));
                if (!networkDisconnectHandle.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(3), true))
                {
                    wf.ClearText();
                }
                else
                {
                    wf.ClearText();
                }
            }

            // A running background save gets up to about 10 seconds: 100 sleeps of 100 ms, after
            // which the loop breaks on the 101st check. The sleeps block the calling thread, which
            // is the UI thread when End runs from the close menu handler.
            if (saveWorker.IsBusy)
            {
                int loops = 0;
                while (saveWorker.IsBusy)
                {
                    loops++;
                    if (loops > 100)
                    {
                        break;
                    }
                    Thread.Sleep(TimeSpan.FromMilliseconds(100));
                }
            }
            // The wait form closes before the simulation's own forms below are closed.
            wf.Close();

            // Each form close below checks sim and is wrapped in its own try.
            if (sim != null)
                sim.loadUpdate -= sim_loadUpdate;

            try
            {
                if((sim != null) && (sim.panel !=null))
                {
                    sim.panel.Close();
                }
            }
            catch
            {

            }

            try
            {
                if ((sim != null) && (sim.groupButtonForm != null))
                {
                    sim.groupButtonForm.Close();
                }
            }
            catch
            {

            }

            try
            {
                if ((sim != null) && (sim.zpn801Form != null))
                {
                    sim.zpn801Form.Close();
                }
            }
            catch
            {

            }

            try
            {
                if ((sim != null) && (sim.numberEntryForm != null))
                {
                    sim.numberEntryForm.Close();
                }
            }
            catch
            {

            }

            try
            {
                if ((sim != null) && (sim.tilePanel != null))
                {
                    sim.tilePanel.Close();
                }
            }
            catch
            {

            }

            // transForm and hglLocationForm are closed without a sim check. With sim null, the
            // dereference throws and the empty catch absorbs it.
            try
            {
                sim.transForm.Close();
            }
            catch
            {

            }

            try
            {
                sim.hglLocationForm.Close();
            }
            catch
            {

            }

            // With sim null, settingsToolStripMenuItem1_Click allows the settings dialog again.
            sim = null;

            // The washroom bar's image is disposed; the bar itself was hidden earlier in End when
            // sim was set.
            if (washroomBar.Image != null)
            {
                washroomBar.Image.Dispose();
            }

            // LastSaved is reset, and every setting captured above is written out in this single
            // Save call.
            LastSaved = DateTime.MinValue;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Removes this form's simulation and timer event handlers, so the simulation being
        /// discarded no longer calls into it. sim and sim.timer must be non-null; End calls this
        /// only inside its sim block.
        /// </summary>
        private void DisconnectSim()
        {
            this.sim.failureScheduled -= sim_failureScheduled;
            this.sim.timer.onResume -= timer_onResume;
            this.sim.timer.onPause -= timer_onPause;
            this.sim.timer.onMultiplierChange -= timer_onMultiplierChange;
            this.sim.timer.onTimeChange -= timer_onTimeChange;
            this.sim.sunTransitionChange -= sim_sunTransitionChange;
            this.sim.visibilityChange -= sim_visibilityChange;
            this.sim.onWrittenOrderCrossing -= sim_onWrittenOrderCrossing;
            this.sim.onShowTimeTableViewer -= sim_OnShowTimeTableViewer;
            this.sim.onTimetablePluginRestartRequested -= sim_onTimetablePluginRestartRequested;
            this.sim.userRequestHelp -= sim_userRequestHelp;
            this.sim.onCrossingAttentionRequired -= sim_onCrossingAttentionRequired;
            this.sim.placingDangerLabelActivated -= sim_placingDangerLabelActivated;
            this.sim.placingDangerLabelDisabled -= sim_placingDangerLabelDisabled;
            this.sim.removingDangerLabelActivated -= sim_removingDangerLabelActivated;
            this.sim.removingDangerLabelDisabled-= sim_removingDangerLabelDisabled;
            this.sim.onKeyTriggerDown -= sim_onKeyTriggerDown;
            this.sim.onKeyTriggerUp -= sim_onKeyTriggerUp;
            this.sim.greasingAdded -= sim_greasingAdded;
            this.sim.workAdded -= sim_workAdded;
        }

        /// <summary>
        /// Restarts the timetable plugin's window when the simulation requests it. The current
        /// window is closed, and the plugin is disconnected and connected again to this form and
        /// the current sim with an empty string argument. Its window is then shown in front with
        /// this form's icon. Nothing happens if the plugin or its window is missing.
        /// </summary>
        void sim_onTimetablePluginRestartRequested()
        {
            if ((this.TimeTablePlugin != null) && (this.TimeTablePlugin.UserInterface != null))
            {
                this.TimeTablePlugin.UserInterface.Close();
                timeTablePlugin.Disconnect();

                TimeTablePlugin.Connect(this, this.sim, "");

                TimeTablePlugin.UserInterface.Icon = this.Icon;
                TimeTablePlugin.UserInterface.Show();
                TimeTablePlugin.UserInterface.BringToFront();
                // The window state of the newly shown plugin window is stored in
                // PluginWindowState.
                this.PluginWindowState = TimeTablePlugin.UserInterface.WindowState;
            }
        }
    }
}
