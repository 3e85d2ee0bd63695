/*
 * Implements the main window's handlers for loading a saved simulation, closing the window,
 * keyboard input, help and debug menus, the licence key check and a periodic timer. LoadExisting
 * picks or takes a .sim path, deserializes it into currentLoadSave, builds a simulation with
 * InitNew and hands it the data through sim.Load. Key handlers copy keyboard state into flags on
 * sim, which the simulation reads. blinkTimer_Tick polls sim for a severe end, pauses after user
 * inactivity and pings network clients. ValidateKey reads a key file named in the registry and
 * fills regData, keyValidated and keyErrorCode.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Data;
using RenviRen;
using RenviRen.Simulation;
using RenviRen.Serialization;
using System.Diagnostics;
using Common;
using Common.Zip;
using Common.Network;
using Common.Widgets;
using Common.Helpers;
using Common.Crypto;
using Microsoft.Win32;

namespace Signals_Basic
{
    public partial class Main : System.Windows.Forms.Form
    #region Shared Variables
    {
        /// <summary>
        /// Loads a saved simulation and returns true only when deserializing, InitNew, sim.Load and
        /// FinalizeLoading all succeed. A null or empty path makes it ask the user with a file
        /// dialog. Any other path is loaded directly. Every failure is reported to the user with a
        /// localized message box rather than thrown, and Loading is set back to false before
        /// returning.
        /// </summary>
        internal bool LoadExisting(string simFilePath)
        {
            // Resets the break meter before anything else, so a failed or cancelled load still
            // leaves the meter cleared and recoloured.
            ResetBreakUI();

            bool successfulLoad = true;
            // With no path given, the user chooses one. If the dialog is cancelled, Loading is
            // left untouched here and the method falls through to return false.
            if (String.IsNullOrEmpty(simFilePath))
            {
                string personalPath1 = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                OpenFileDialog loadDialog = new OpenFileDialog();
                loadDialog.Title = Loc.Get(94, "Load");
                loadDialog.CheckFileExists = true;
                loadDialog.DefaultExt = "sim";

                // An empty or deleted SavePath is replaced by a "sim" folder under GetUserDir().
                // The new value goes into the settings object at once and is written to disk by
                // the Settings.Save() call in Main_FormClosing.
                if (String.IsNullOrEmpty(Properties.Settings.Default.SavePath) || Directory.Exists(Properties.Settings.Default.SavePath) == false)
                {
                    string directory = Path.Combine(GetUserDir(), "sim");
                    // Errors creating the folder are ignored. The dialog then simply opens at a
                    // path that may not exist.
                    try { Directory.CreateDirectory(directory); } catch { }
                    Properties.Settings.Default.SavePath = directory;
                    loadDialog.InitialDirectory = Properties.Settings.Default.SavePath;
                }
                else
                {
                    loadDialog.InitialDirectory = Properties.Settings.Default.SavePath;
                }

                // The filter string holds two pairs, saved simulations (*.sim) and all files
                // (*.*). Its labels come from localization with English fallbacks.
                loadDialog.Filter = Loc.Get(92, "Saved Simulations") + "|*.sim| " + Loc.Get(93, "All Files") + "|*.*";
                if (loadDialog.ShowDialog() == DialogResult.OK)
                {
                    simFilePath = loadDialog.FileName;
                    this.Loading = true;
                }
            }
            else
            {
                // A caller-supplied path is trusted to be a file. Opening failures surface from
                // DeserializeFromFile and are caught below.
                this.Loading = true;
            }


            // Set by any step that fails. Once true, the later stages are skipped and the method
            // returns false.
            bool failed = false;
            if (Loading)
                try
                {
                    // The first stage only turns the file into a load/save object. No simulation
                    // exists yet at this point.
                    currentLoadSave = DeserializeFromFile(simFilePath);
                }
                catch (InvalidDataException)
                {
                    // Each failure branch closes the wait form wf first, when it is open, so the
                    // message box is not hidden behind it.
                    if (wf != null && !wf.IsDisposed)
                        wf.Close();
                    failed = true;
                    string basestr = Loc.Get(2008, "Unable to Load Simulation:  File does not appear to be a valid saved simulation");
                    string errorMessage = basestr;
                    string errorTitle = Loc.Get(2017, "Simulation Loading Error");
                    MessageBox.Show(errorMessage, errorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (IOException ioe)
                {
                    if (wf != null && !wf.IsDisposed)
                        wf.Close();
                    failed = true;
                    string errorMessage = Loc.Get(2009, "Unable to Load Simulation:  File cannot be opened.  Details:") + "\r\n\r\n" + ioe.Message;

                    string errorTitle = Loc.Get(2017, "Simulation Loading Error");
                    MessageBox.Show(errorMessage, errorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception ex)
                {
                    if (wf != null && !wf.IsDisposed)
                        wf.Close();
                    failed = true;
                    
                    // For other exceptions, the inner exception decides the message. A version
                    // mismatch and invalid data each get their own text. Anything else shows the
                    // outer exception's message.
                    if (ex.InnerException is SimLoadSaveIncorrectVersionException)
                    {
                        string basestr = Loc.Get(2010, "Unable to Load Simulation:  Saved simulation is from an older version or different signalling panel.");
                        string errorMessage = basestr;
                        string errorTitle = Loc.Get(2017, "Simulation Loading Error");
                        MessageBox.Show(errorMessage, errorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else if (ex.InnerException is SimLoadSaveInvalidDataException)
                    {
                        if (wf != null && !wf.IsDisposed)
                            wf.Close();
                        string errorMessage = Loc.Get(2011, "Unable to Load Simulation:  File is invalid or corrupt.  Details:") + "\r\n\r\n" + ex.Message;

                        string errorTitle = Loc.Get(2017, "Simulation Loading Error");
                        MessageBox.Show(errorMessage, errorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        if (wf != null && !wf.IsDisposed)
                            wf.Close();
                        string errorMessage = Loc.Get(2012, "Unable to Load Simulation:") + "  " + ex.Message;

                        string errorTitle = Loc.Get(2017, "Simulation Loading Error");
                        MessageBox.Show(errorMessage, errorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

            if (Loading)
            {
                try
                {
                    // The second stage runs only if deserialization worked. InitNew(false, ...)
                    // builds a fresh simulation, and if it reports failure, sim.Load is never
                    // called.
                    if (failed == false)
                    {
                        string scenario = "";
                        failed = !InitNew(false, ref scenario);

                        if (failed == false)
                        {
                            // WaitText is hooked before Load so that progress text raised during
                            // loading reaches sim_WaitText.
                            sim.WaitText += new RenviRen.Simulation.Sim.OnWaitText(sim_WaitText);
                            sim.Load(currentLoadSave);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (wf != null && !wf.IsDisposed)
                        wf.Close();
                    failed = true;
                    // Errors from InitNew or sim.Load get the same invalid-data and generic
                    // messages as the first stage. The version-mismatch case is not checked here.
                    if (ex.InnerException is SimLoadSaveInvalidDataException)
                    {
                        string errorMessage = Loc.Get(2011, "Unable to Load Simulation:  File is invalid or corrupt.  Details:") + "\r\n\r\n" + ex.Message;

                        string errorTitle = Loc.Get(2017, "Simulation Loading Error");
                        MessageBox.Show(errorMessage, errorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        string errorMessage = Loc.Get(2012, "Unable to Load Simulation:") + "  " + ex.Message;

                        string errorTitle = Loc.Get(2017, "Simulation Loading Error");
                        MessageBox.Show(errorMessage, errorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

                // FinalizeLoading runs only after both stages succeeded. On failure, the Loading
                // flag is cleared here and the result is set to false.
                if (failed == false)
                {
                    this.FinalizeLoading();
                }
                else
                {
                    this.Loading = false;
                    successfulLoad = false;
                }

                // Closing wf sits inside try/catch because wf may already be null or closed by a
                // failure branch above. The resulting exception is swallowed.
                try
                {
                    wf.Close();
                    wf = null;
                }
                catch { }
            }
            else
            {
                successfulLoad = false;
            }

            this.Loading = false;

            return successfulLoad;
        }

        /// <summary>
        /// Clears the break meter and applies the three bar colours stored in settings, so colour
        /// changes made in settings take effect on each load.
        /// </summary>
        private void ResetBreakUI()
        {
            urineMeter.Reset();
            urineMeter.ColorA = Properties.Settings.Default.BreakBarColorA;
            urineMeter.ColorB = Properties.Settings.Default.BreakBarColorB;
            urineMeter.ColorC = Properties.Settings.Default.BreakBarColorC;
        }

        #endregion

        private void flankingToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// When the flank designer window is disposed, the simulation's flanking mode is switched
        /// off.
        /// </summary>
        private void flankDesigner_Disposed(object sender, EventArgs e)
        {
            sim.flanking = false;
        }

        /// <summary>
        /// Pauses the simulation while the user decides whether to save. Closing goes ahead only if
        /// neither the save prompt nor the save itself cancels it. If closing is cancelled, the
        /// timer restarts only when it was running before. Settings are saved on every call,
        /// cancelled or not.
        /// </summary>
        private void Main_FormClosing(object sender, FormClosingEventArgs e)
        {

            // record and pause
            bool wasPaused = false;
            // Starts from not-cancelled, so the e.Cancel checks below only see what
            // QuerySaveBeforeEnd and SaveSimulation decide.
            e.Cancel = false;
            if (sim != null)
            {
                // The paused state is recorded before pausing, so a simulation the user had
                // already paused stays paused if the close is cancelled.
                wasPaused = sim.timer.Paused;
                sim.timer.Pause();
            }

            if (sim != null)
            {

                if (!e.Cancel)
                {
                    bool cancelled = e.Cancel;
                    // QuerySaveBeforeEnd reports through its ref parameter whether the user
                    // cancelled, and through its return value whether to save.
                    bool save = QuerySaveBeforeEnd(ref cancelled);
                    bool cancelBasedOnSimSave = cancelled;

                    e.Cancel = cancelBasedOnSimSave;
                    if (cancelled == false)
                    {

                        if (save)
                        {
                            // Saving can still cancel the close, for example if the user backs out
                            // of the save itself. Its result replaces e.Cancel.
                            SaveSimulation(ref cancelled);
                            e.Cancel = cancelled;
                        }

                    }


                    // end sim and routes if still good
                    if (!e.Cancel == true)
                    {
                        End();
                    }
                    else
                    {
                        // continue as normal if cancelled
                        if (!wasPaused) sim.timer.Start();
                    }
                }
                else
                {
                    // continue as normal if cancelled
                    if (!wasPaused) sim.timer.Start();
                }

            }

            if (e.Cancel == false)
            {
                // Window location, size and state are stored only when the workspace is remembered
                // and the window is not minimized. This way a minimized position is never restored
                // on the next start.
                if (Properties.Settings.Default.RememberWorkspace && this.WindowState != FormWindowState.Minimized)
                {
                    Properties.Settings.Default.MainFormLocation = this.Location;
                    Properties.Settings.Default.MainFormSize = this.Size;
                    Properties.Settings.Default.MainFormState = this.WindowState;
                }

                // The startup music file is deleted on exit. Delete errors are ignored, and the
                // music is stopped in either case.
                if (File.Exists(startupMusicFileName))
                {
                    try
                    {
                        File.Delete(startupMusicFileName);
                        File.Exists(startupMusicFileName);
                    }
                    catch
                    {


                    }
                    StopStartUpMusic();
                }
            }

            Properties.Settings.Default.Save();

        }

        /// <summary>
        /// Opens a non-modal window for spawning a consist into the running simulation.
        /// </summary>
        private void spawnToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SpawnConsist spawn = new SpawnConsist(sim);
            spawn.Show();
        }

        /// <summary>
        /// Each debug menu item shows the current contents of one simulation collection in a
        /// DebugViewer with a fixed English title. These handlers use sim directly.
        /// </summary>
        private void simulationToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            Forms.DebugViewer sv = new Forms.DebugViewer(sim.consistList.ToArray(), "Consists");
            sv.Show();
        }

        private void switchesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Forms.DebugViewer sv = new Forms.DebugViewer(sim.switches.ToArray(), "Switches");
            sv.Show();
        }

        private void startButtonsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Forms.DebugViewer sv = new Forms.DebugViewer(sim.signals.ToArray(), "Start Buttons");
            sv.Show();
        }

        private void switchkeysToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Forms.DebugViewer sv = new Forms.DebugViewer(sim.switchKeys.ToArray(), "Switch Keys");
            sv.Show();
        }

        private void tracksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Forms.DebugViewer sv = new Forms.DebugViewer(sim.tracks.ToArray(), "Tracks");
            sv.Show();
        }

        private void blocksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Forms.DebugViewer sv = new Forms.DebugViewer(sim.sections.ToArray(), "Blocks");
            sv.Show();
        }

        private void consoleToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void trainWaitingAtSignalToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void neighbourRequestAltTrackToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void neighbourNotifiesOfDelayToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void neighbouToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void c_OnResult(RenviRen.Comm.CommConversation.CommResult result)
        {

        }

        private void upcomingTrainsToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void neighbourRequestsDirChangeToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void announcementButtonsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Forms.DebugViewer sv = new Forms.DebugViewer(sim.announcebuttons.ToArray(), "Announcement Buttons");
            sv.Show();
        }

        private void routesToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Routes come from routeList.AsArray() rather than ToArray().
            Forms.DebugViewer sv = new Forms.DebugViewer(sim.routeList.AsArray(), "Routes");
            sv.Show();
        }

        private void trackProfilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Forms.Profiles profiles = new Forms.Profiles(sim);
            profiles.Show();
        }

        /// <summary>
        /// The notebook, upcoming trains, salary and catenary overview windows are shown only while
        /// a simulation exists. Otherwise localized messages 60 and 62 are shown.
        /// </summary>
        private void notebookToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                this.NoteBook.Show();
                this.NoteBook.BringToFront();
            }
            else MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Copies the pressed key into the simulation's key flags. KeyData includes modifiers, so
        /// Shift+F1 arrives as F1|Shift. That does not equal Keys.F1, which leaves every F flag
        /// false while the SHIFT flag is true. Each key-down sets all listed flags, so only the key
        /// just pressed ends up true.
        /// </summary>
        private void ProcessKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            Keys key;
            if (sim != null)
            {
                key = e.KeyData;
                sim.SHIFT = e.Shift;
                sim.CTRL = e.Control;
                sim.ALT = e.Alt;

                // While the simulation timer is paused, only the modifiers, P, F, Minus and Plus
                // are updated. The other keys keep whatever value they had.
                if (!sim.timer.Paused)
                {
                    sim.F1 = key == Keys.F1;
                    sim.F2 = key == Keys.F2;
                    sim.F3 = key == Keys.F3;
                    sim.F4 = key == Keys.F4;
                    sim.F5 = key == Keys.F5;
                    sim.F6 = key == Keys.F6;
                    sim.F7 = key == Keys.F7;
                    sim.F8 = key == Keys.F8;
                    sim.F9 = key == Keys.F9;
                    sim.F10 = key == Keys.F10;
                    sim.F11 = key == Keys.F11;
                    sim.F12 = key == Keys.F12;

                    sim.Key_0 = key == Keys.D0;
                    sim.Key_1 = key == Keys.D1;
                    sim.Key_2 = key == Keys.D2;
                    sim.Key_3 = key == Keys.D3;
                    sim.Key_4 = key == Keys.D4;
                    sim.Key_5 = key == Keys.D5;
                    sim.Key_6 = key == Keys.D6;
                    sim.Key_7 = key == Keys.D7;
                    sim.Key_8 = key == Keys.D8;
                    sim.Key_9 = key == Keys.D9;

                    sim.Num_0 = key == Keys.NumPad0;
                    sim.Num_1 = key == Keys.NumPad1;
                    sim.Num_2 = key == Keys.NumPad2;
                    sim.Num_3 = key == Keys.NumPad3;
                    sim.Num_4 = key == Keys.NumPad4;
                    sim.Num_5 = key == Keys.NumPad5;
                    sim.Num_6 = key == Keys.NumPad6;
                    sim.Num_7 = key == Keys.NumPad7;
                    sim.Num_8 = key == Keys.NumPad8;
                    sim.Num_9 = key == Keys.NumPad9;

                    sim.Multiply = key == Keys.Multiply;
                    sim.Divide = key == Keys.Divide;
                    sim.Decimal = key == Keys.Decimal;

                    sim.A = key == Keys.A;
                        sim.Escape = key == Keys.Escape;
                    sim.Space = key == Keys.Space;
                }

                    sim.P = key == Keys.P;
                sim.F = key == Keys.F;
                sim.Minus = key == Keys.Subtract;
                sim.Plus = key == Keys.Add;

                // LanguageSpecificKeyBindingActions receives the same full KeyData value.
                LanguageSpecificKeyBindingActions(key);

                // Any key press while a simulation exists counts as user input and ends a
                // self-pause.
                ResumeFromSelfPause();
            }
            else
            {
                // Without a simulation, only F1 is handled, and it opens the manual.
                Keys key2 = e.KeyData;

                if (key2 == Keys.F1)
                    ViewManualPage();
            }
        }

        /// <summary>
        /// Refreshes the inactivity timestamp that blinkTimer_Tick compares against. If the timer
        /// had paused the simulation for inactivity, this clears the flag and restarts the timer. A
        /// pause the user made is left alone.
        /// </summary>
        private void ResumeFromSelfPause()
        {
            TimeSinceUserInput = DateTime.Now;
            if (IsSelfPaused)
            {
                IsSelfPaused = false;
                sim.timer.Start();
            }
        }

        /// <summary>
        /// Unlike key-down, a release clears only the flag of the released key and keeps the
        /// others. For example, if A is held and Space is released, A stays true. As on key-down, a
        /// key combined with a modifier matches no flag.
        /// </summary>
        private void ProcessKeyUp(System.Windows.Forms.KeyEventArgs e)
        {
            Keys key;
            if (sim != null)
            {
                key = e.KeyData;

                // While paused, modifier flags are not refreshed on release, and only P, F, Minus
                // and Plus are cleared.
                if (!sim.timer.Paused)
                {
                    sim.SHIFT = e.Shift;
                    sim.CTRL = e.Control;
                    sim.ALT = e.Alt;
                    sim.F1 = (key == Keys.F1 ? false : sim.F1);
                    sim.F2 = (key == Keys.F2 ? false : sim.F2);
                    sim.F3 = (key == Keys.F3 ? false : sim.F3);
                    sim.F4 = (key == Keys.F4 ? false : sim.F4);
                    sim.F5 = (key == Keys.F5 ? false : sim.F5);
                    sim.F6 = (key == Keys.F6 ? false : sim.F6);
                    sim.F7 = (key == Keys.F7 ? false : sim.F7);
                    sim.F8 = (key == Keys.F8 ? false : sim.F8);
                    sim.F9 = (key == Keys.F9 ? false : sim.F9);
                    sim.F10 = (key == Keys.F10 ? false : sim.F10);
                    sim.F11 = (key == Keys.F11 ? false : sim.F11);
                    sim.F12 = (key == Keys.F12 ? false : sim.F12);

                    sim.Key_0 = (key == Keys.D0 ? false : sim.Key_0);
                    sim.Key_1 = (key == Keys.D1 ? false : sim.Key_1);
                    sim.Key_2 = (key == Keys.D2 ? false : sim.Key_2);
                    sim.Key_3 = (key == Keys.D3 ? false : sim.Key_3);
                    sim.Key_4 = (key == Keys.D4 ? false : sim.Key_4);
                    sim.Key_5 = (key == Keys.D5 ? false : sim.Key_5);
                    sim.Key_6 = (key == Keys.D6 ? false : sim.Key_6);
                    sim.Key_7 = (key == Keys.D7 ? false : sim.Key_7);
                    sim.Key_8 = (key == Keys.D8 ? false : sim.Key_8);
                    sim.Key_9 = (key == Keys.D9 ? false : sim.Key_9);

                    sim.Num_0 = (key == Keys.NumPad0 ? false : sim.Num_0);
                    sim.Num_1 = (key == Keys.NumPad1 ? false : sim.Num_1);
                    sim.Num_2 = (key == Keys.NumPad2 ? false : sim.Num_2);
                    sim.Num_3 = (key == Keys.NumPad3 ? false : sim.Num_3);
                    sim.Num_4 = (key == Keys.NumPad4 ? false : sim.Num_4);
                    sim.Num_5 = (key == Keys.NumPad5 ? false : sim.Num_5);
                    sim.Num_6 = (key == Keys.NumPad6 ? false : sim.Num_6);
                    sim.Num_7 = (key == Keys.NumPad7 ? false : sim.Num_7);
                    sim.Num_8 = (key == Keys.NumPad8 ? false : sim.Num_8);
                    sim.Num_9 = (key == Keys.NumPad9 ? false : sim.Num_9);

                    sim.Multiply = (key == Keys.Multiply ? false : sim.Multiply);
                    sim.Divide = (key == Keys.Divide ? false : sim.Divide);
                    sim.Decimal = (key == Keys.Decimal ? false : sim.Decimal);

                    sim.A = (key == Keys.A ? false : sim.A);
                    sim.Escape = (key == Keys.Escape ? false : sim.Escape);
                    sim.Space = (key == Keys.Space ? false : sim.Space);
                }

                    sim.P = (key == Keys.P ? false : sim.P);
                sim.F = (key == Keys.F ? false : sim.F);
                sim.Minus = (key == Keys.Subtract ? false : sim.Minus);
                sim.Plus = (key == Keys.Add ? false : sim.Plus);

            }
        }

        /// <summary>
        /// Both key events are routed through the shared processing methods.
        /// </summary>
        private void Main_KeyUp(object sender, KeyEventArgs e)
        {
            this.ProcessKeyUp(e);
        }

        private void Main_KeyDown(object sender, KeyEventArgs e)
        {
            this.ProcessKeyDown(e);
        }

        private void upcomingTrainsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                this.CheatWindow.Show();
                this.CheatWindow.BringToFront();
            }
            else MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Shows the salary window.
        /// </summary>
        private void toolStripMenuItem2_Click(object sender, EventArgs e)
        {
            ShowSalaryWindow();
        }

        private void ShowSalaryWindow()
        {
            if (sim != null)
            {
                this.SalaryViewer.Show();
                this.SalaryViewer.BringToFront();
            }
            else MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Unlike the similar menu handlers, this one uses a Loc.Get text with an English fallback
        /// and an empty title.
        /// </summary>
        private void plannedEngineeringWorksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                this.FutureWorks.Show();
                this.FutureWorks.BringToFront();
            }
            else MessageBox.Show(Loc.Get(2003, "This menu item is available when the simulation is running."), "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void catenaryGroupsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Forms.DebugViewer sv = new Forms.DebugViewer(sim.catenaryGroups.ToArray(), "Catenary Groups");
            sv.Show();
        }

        private void manualToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.ViewManualPage();
        }

        /// <summary>
        /// Opens the localized HTML manual in the default browser. The path is built from the
        /// executable's folder, the current language folder and index.html. The requestingHelp flag
        /// ignores a second request while the first is still running, such as a repeated F1. Every
        /// exception is swallowed, and the flag is reset afterwards.
        /// </summary>
        internal void ViewManualPage()
        {
            if (!requestingHelp)
            {
                requestingHelp = true;

                // Element 0 of the command-line arguments is the executable path, whose folder is
                // the base of the help path.
                string[] executableFileNames = Environment.GetCommandLineArgs();

                try
                {
                    string defaultWebBrowser = Common.Helpers.FileOpenWithHelper.GetDefaultBrowser();

                    string startupFilePath = Path.GetDirectoryName(executableFileNames[0]);
                    Process exe = new Process();
                    exe.StartInfo.FileName = defaultWebBrowser;

                    string helpFile = Path.Combine(Path.Combine(startupFilePath, localization.Language), "index.html");
                    exe.StartInfo.Arguments = "\"" + helpFile + "\"";


                    // The browser starts only when both the help file and the browser executable
                    // exist. The information box comes first, and only its OK result launches the
                    // browser.
                    if (File.Exists(helpFile) && File.Exists(defaultWebBrowser))
                    {
                        exe.StartInfo.UseShellExecute = true;
                        exe.StartInfo.RedirectStandardOutput = false;

                        // Adding "" to each Loc.Get result turns a null text into an empty string
                        // before it is concatenated or formatted.
                        string message = Loc.Get(2034) + "" + "\r\n\r\n" + String.Format(Loc.Get(2035) + "", FileOpenWithHelper.AppName(defaultWebBrowser));

                        if (MessageBox.Show(message, Loc.Get(2036) + "", MessageBoxButtons.OK, MessageBoxIcon.Information) == DialogResult.OK)
                            exe.Start();
                    }
                    else
                    {
                        // If either file is missing, the unused Process is disposed and a
                        // localized error is shown instead.
                        exe.Dispose();
                        MessageBox.Show(Loc.Get(2038) + "", Loc.Get(2037) + "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch { }

                requestingHelp = false;
            }
        }

        /// <summary>
        /// Opens, or creates, a per-user registry key named after the application's product name.
        /// Each access creates a new RegistryKey object. Any failure gives null instead of an
        /// exception.
        /// </summary>
        internal static Microsoft.Win32.RegistryKey ProductRegistryKey
        {
            get
            {
                RegistryKey productHolder = null;

                try
                {
                    productHolder = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(String.Format(@"Software\Beldanor\{0}", Application.ProductName));
                }
                catch (Exception) { }

                return productHolder;
            }
        }

        #region register

        /// <summary>
        /// Set from the first line of the decrypted licence when ValidateKey reads it.
        /// </summary>
        public static string RegisteredName { get; set; }

        internal void ValidateKey()
        {
            string keyPath = "";

            if (ProductRegistryKey != null)
            {
                keyPath = (string)ProductRegistryKey.GetValue("keypath");
            }

            if (!String.IsNullOrEmpty(keyPath) && File.Exists(keyPath))
            {
                try
                {

                    FileInfo fileInfo = new FileInfo(keyPath);

                    RSADecryptor rsaDecryption = new RSADecryptor();


                    string licenseString = "";

                    bool readSuccessfully;
                    try
                    {
                        // If reading or decrypting fails, readSuccessfully is false and
                        // licenseString stays empty. Indexing its lines then throws, and the outer
                        // catch sets the read-failure error code.
                        keyData = File.ReadAllText(fileInfo.FullName, Encoding.UTF8);
                        licenseString = rsaDecryption.GetLicenseFromString(keyData);
                        readSuccessfully = true;
                    }
                    catch { readSuccessfully = false; }

                    string[] stringData = { "\r\n" };

                    string[] keys = licenseString.Split(stringData, StringSplitOptions.None);
                    regData = new RegistrationData();
                    regData.name = keys[0]; RegisteredName = regData.name;
                    regData.email = keys[1];
                    regData.date = keys[3];
                    regData.guid = keys[4];
                    // The sixth line is optional. When it is present and not a valid boolean,
                    // TryParse leaves IsCertifiedMultiPlayer false.
                    if (keys.Length > 5 && !string.IsNullOrEmpty(keys[5]))
                    {
                        Boolean.TryParse(keys[5], out IsCertifiedMultiPlayer);
                    }
                    // For example, a licence whose guid line is "abc" must sit in a file named
                    // exactly "abc.key", and its third line must match the product name.
                    keyValidated = regData.guid + ".key" != fileInfo.Name || keys[2] != Application.ProductName ? false : true;

                    // Error codes are written as hexadecimal strings. The checks run in order, so
                    // a later failing check overwrites an earlier one's code, and a read failure
                    // wins over both.
                    if (regData.guid + ".key" != fileInfo.Name) keyErrorCode = String.Format("{0:X}", 1600631744);
                    if (keys[2] != Application.ProductName) keyErrorCode = String.Format("{0:X}", 1119636611);
                    if (!readSuccessfully) keyErrorCode = String.Format("{0:X}", 465721950);
                }
                catch (Exception) { keyErrorCode = String.Format("{0:X}", 465721950); }
            }
        }

        #endregion

        private void catenaryControlsToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Double-clicking the status strip shows or hides the simulation console, when one exists.
        /// </summary>
        private void statusStrip_DoubleClick_1(object sender, EventArgs e)
        {
            if (sim != null && sim.Console != null)
                sim.Console.Toggle();
        }

        private void movementOrdersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            return;
        }

        private void magnifierToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void talkToTechnicianToolStripMenuItem_Click(object sender, EventArgs e)
        {
            return;
        }

        private void stacksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Forms.DebugViewer sv = new Forms.DebugViewer(sim.spawnStacks.ToArray(), "Stacks");
            sv.Show();
        }

        private void yardPowerFailureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            return;
        }

        private void yardPowerResumeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            return;
        }

        /// <summary>
        /// Goes through Close(), so the save prompt in Main_FormClosing still applies.
        /// </summary>
        private void quitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void languageTranslationsToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void conversationTranslationsToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private static string RunConversationDiagnostic()
        {
            return "";
        }

        private static string RunLanguageDiagnostic()
        {
            return "";
        }

        /// <summary>
        /// When the main window is activated, the start form and settings window are raised above
        /// it while they are visible, so they are not hidden behind it.
        /// </summary>
        private void Main_Activated(object sender, EventArgs e)
	{
        if (startForm != null && startForm.Visible)
            startForm.BringToFront();
        if (settings != null && settings.Visible)
            settings.BringToFront();
    }

        /// <summary>
        /// InitNew(true, ...) may not start a new simulation but fill scenario with a path instead.
        /// In that case the path is loaded as a saved simulation. If there is no path, or the load
        /// fails, the start screen is shown again.
        /// </summary>
        private void runScenarioToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string scenario = "";
            if (!InitNew(true, ref scenario))
            {
                if (!String.IsNullOrEmpty(scenario))
                {
                    if (!LoadExisting(scenario))
                    {
                        ShowStartScreen();
                    }
                }
                else
                {
                    ShowStartScreen();
                }
            }
        }

        public bool IsSelfPaused { get; set; }

        /// <summary>
        /// Runs on each tick while a simulation exists and handles three jobs: a pending severe
        /// end, the inactivity pause with its blinking indicator, and pings to network clients.
        /// </summary>
        private void blinkTimer_Tick(object sender, EventArgs e)
        {
            if (sim != null)
            {
                if (sim.SevereEnd.Enabled)
                {
                    // The timer is stopped while the modal feedback window is open, so further
                    // ticks do not run into this block again. It is started again after End().
                    blinkTimer.Stop();
                    Forms.FeedbackWindow fb2 = new Forms.FeedbackWindow(sim.SevereEnd.title, sim.SevereEnd.button, sim.SevereEnd.message, Forms.FeedbackType.Severe);
                    fb2.TopMost = true;
                    fb2.ShowInTaskbar = false;
                    fb2.StartPosition = FormStartPosition.Manual;
                    Screen s = Screen.FromControl(sim.panel);
                    // The window is centred on the screen that holds the simulation panel. For a
                    // 1920-pixel-wide screen at left 0 and a 600-pixel window, Left = 0 + (1920 -
                    // 600) / 2 = 660.
                    fb2.Left = s.Bounds.Left + ((s.Bounds.Width - fb2.Width) / 2);
                    fb2.Top = s.Bounds.Top + ((s.Bounds.Height - fb2.Height) / 2);
                    fb2.ShowDialog();
                    // ShowDemoPage is read before End() runs, and the demo page opens after the
                    // simulation has ended.
                    bool showit = sim.SevereEnd.ShowDemoPage;
                    End();
                    if (showit)
                        ShowDemoPage();
                    blinkTimer.Start();
                }

                // Self-pause needs the expert setting on and TIME_USER_INACTIVE seconds without
                // input. It also needs the user not on a break and the timer not already paused.
                // Because of the last condition, a user's own pause is never turned into a
                // self-pause.
                if (Signals_Basic.Properties.Settings.Default.PauseWhenInactiveExpert && TimeSinceUserInput.AddSeconds(TIME_USER_INACTIVE) <= DateTime.Now && !UserIsOnABreak && !IsSelfPaused && !sim.timer.Paused)
                {
                    IsSelfPaused = true;
                    sim.timer.Pause();
                    routeFeedbackLabel.Text = Loc.Get(98);
                }

                if (IsSelfPaused)
                {
                    // While self-paused, the indicator flips on every tick, which makes it blink
                    // at the timer's interval.
                    TogglePauseIndicater(pauseBlinkToggle = !pauseBlinkToggle);
                }

                if (sim != null && NetworkManagerServer != null)
                {
                    // Pings are sent only when clients are connected. The next ping is scheduled
                    // after a delay from RandomProvider.Next(30, 45) seconds.
                    if (NetworkManagerServer.ClientCount > 0 && timeToPing < DateTime.Now)
                    {
                        timeToPing = DateTime.Now.AddSeconds(sim.RandomProvider.Next(30, 45));
                        NetworkManagerServer.SendToAll(new Common.Network.Packets.PingPacket());
                    }
                }
            }
        }

        /// <summary>
        /// Opens the localized demo web page through the shell with no arguments. It is only called
        /// from the severe-end path above.
        /// </summary>
        private void ShowDemoPage()
        {
            Process exe = new Process();
            exe.StartInfo.FileName = string.Format("http://demo-site.example/station/{0}/", Loc.Language);
            exe.StartInfo.UseShellExecute = true;
            exe.StartInfo.RedirectStandardOutput = false;

            exe.StartInfo.Arguments = "";
            exe.Start();
        }

        private void catenaryOverviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                this.CatenaryOverviewForm.Show();
                this.CatenaryOverviewForm.BringToFront();
            }
            else MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Shows the schedule's prespawn debug text as it stands at the time of the click, in a
        /// plain text window.
        /// </summary>
        private void prespawnLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Forms.GenericTextWindow log = new Forms.GenericTextWindow();
            log.Text = "Prespawn Log";
            log.mainText.Text = sim.schedule.prespawnDebug.ToString();
            log.Show();
        }

        private void steamWhistleTestToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Refreshes the date and time display whenever the simulation clock reports a change.
        /// </summary>
        private void timer_onTimeChange(object sender, TimeChangeEventArgs e)
        {
            UpdateDateTimeText();
        }

        private void communicationsToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void conversationsToolStripMenuItem1_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs the schedule's conflict analysis and shows its text result in a plain text window.
        /// </summary>
        private void analyzeConflictsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Forms.GenericTextWindow log = new Forms.GenericTextWindow();
            log.Text = "Timetable Conflict Analysis";
            log.mainText.Text = sim.schedule.AnalyzeConflicts();
            log.Show();
        }

        private void menuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
        }
    }
}
