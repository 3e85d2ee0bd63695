/*
 * Loads a saved simulation from a path or a file dialog, builds a fresh simulation through InitNew
 * and hands it the deserialized state, reporting each kind of failure in a message box. Keyboard
 * events are turned into per-key flags on sim that the simulation reads, and key input also feeds
 * the inactivity timer that blinkTimer_Tick uses to self-pause. The same tick handler shows
 * severe-end feedback, blinks the pause indicator and pings network clients. The rest opens debug
 * viewers and tool windows, closes the form with an optional save, opens the local manual, and
 * reads a license key file named in the registry.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using RenviRen.Serialization;
using RenviRen.Simulation;
using RenviRen.Comm;
using Common.Helpers;
using Common.Network;
using Common.Network.Packets;

namespace Signals_Basic
{
    public partial class Main : Form
    {

        internal bool LoadExisting(string simFilePath)
        {
            var retVal = true;

            //who knows what the last break was like...or even IF there was one...
            ResetBreakUI();

            // A null or empty path means the user picks the file; a caller passing a path skips
            // the dialog.
            if (String.IsNullOrEmpty(simFilePath))
            {
                var defDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                var dlg = new OpenFileDialog();
                dlg.Title = Loc.Get(94, "Load");
                dlg.CheckFileExists = true;
                dlg.DefaultExt = "sim";

                // Falls back to a "sim" folder under GetUserDir() when no save path is stored or
                // the stored folder has since been deleted.
                if (String.IsNullOrEmpty(Properties.Settings.Default.SavePath) ||
                    !Directory.Exists(Properties.Settings.Default.SavePath))
                {
                    var savePath = Path.Combine(GetUserDir(), "sim");
                    try
                    {
                        // If creation fails the path is still stored and used as the dialog's
                        // start folder; the dialog copes with a folder that does not exist.
                        Directory.CreateDirectory(savePath);
                    }
                    catch
                    {
                        //just ignore
                    }
                    // The new path is kept in settings so the next load starts there;
                    // Main_FormClosing writes the settings to disk.
                    Properties.Settings.Default.SavePath = savePath;
                    dlg.InitialDirectory = Properties.Settings.Default.SavePath;
                }
                else
                {
                    dlg.InitialDirectory = Properties.Settings.Default.SavePath;
                }
                dlg.Filter = Loc.Get(92, "Saved Simulations") + "|*.sim| " + Loc.Get(93, "All Files") + "|*.*";

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    simFilePath = dlg.FileName;
                    Loading = true;
                }
            }
            else
            {
                Loading = true;
            }
            if (Loading)
            {
                var isError = false;

                // Deserialization runs before InitNew, so a bad file is rejected before the
                // current simulation is replaced.
                try
                {
                    currentLoadSave = DeserializeFromFile(simFilePath);
                }
                catch (InvalidDataException)
                {
                    // Each failure branch closes wf before showing its message box, but only if wf
                    // exists and is not yet disposed.
                    if (wf != null && !wf.IsDisposed)
                    {
                        wf.Close();
                    }
                    isError = true;
                    var msg = Loc.Get(2008, "Unable to Load Simulation:  File does not appear to be a valid saved simulation");
                    var caption = Loc.Get(2017, "Simulation Loading Error");
                    MessageBox.Show(msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (IOException ex)
                {
                    if (wf != null && !wf.IsDisposed)
                    {
                        wf.Close();
                    }
                    isError = true;
                    var msg = Loc.Get(2009, "Unable to Load Simulation:  File cannot be opened.  Details:") + "\r\n\r\n" + ex.Message;
                    var caption = Loc.Get(2017, "Simulation Loading Error");
                    MessageBox.Show(msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception ex)
                {
                    if (wf != null && !wf.IsDisposed)
                    {
                        wf.Close();
                    }
                    isError = true;
                    // Errors other than InvalidDataException and IOException are told apart by
                    // their inner exception. A version mismatch and invalid data get specific
                    // messages; anything else shows the exception message.
                    if (ex.InnerException is SimLoadSaveIncorrectVersionException)
                    {
                        var msg = Loc.Get(2010, "Unable to Load Simulation:  Saved simulation is from an older version or different signalling panel.");
                        var caption = Loc.Get(2017, "Simulation Loading Error");
                        MessageBox.Show(msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else if (ex.InnerException is SimLoadSaveInvalidDataException)
                    {
                        if (wf != null && !wf.IsDisposed)
                        {
                            wf.Close();
                        }
                        var msg = Loc.Get(2011, "Unable to Load Simulation:  File is invalid or corrupt.  Details:") + "\r\n\r\n" + ex.Message;
                        var caption = Loc.Get(2017, "Simulation Loading Error");
                        MessageBox.Show(msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        if (wf != null && !wf.IsDisposed)
                        {
                            wf.Close();
                        }
                        var msg = Loc.Get(2012, "Unable to Load Simulation:") + "  " + ex.Message;
                        var caption = Loc.Get(2017, "Simulation Loading Error");
                        MessageBox.Show(msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                // Only a file that deserialized without error goes on to reinitialise the
                // simulation.
                if (!isError)
                {
                    try
                    {
                        // InitNew takes this by ref and may write a path back, but the value is
                        // not used in this call.
                        var argDir = "";
                        //give a chance to cancel and try again
                        isError = !(InitNew(false, ref argDir));

                        //at this point, init should be complete...so load the sim...
                        if (!isError)
                        {
                            // The WaitText handler is attached before Load so that text raised
                            // during loading reaches sim_WaitText.
                            sim.WaitText += new Sim.OnWaitText(sim_WaitText);
                            sim.Load(currentLoadSave);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (wf != null && !wf.IsDisposed)
                        {
                            wf.Close();
                        }
                        isError = true;
                        if (ex.InnerException is SimLoadSaveInvalidDataException)
                        {
                            var msg = Loc.Get(2011, "Unable to Load Simulation:  File is invalid or corrupt.  Details:") + "\r\n\r\n" + ex.Message;
                            var caption = Loc.Get(2017, "Simulation Loading Error");
                            MessageBox.Show(msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            var msg = Loc.Get(2012, "Unable to Load Simulation:") + "  " + ex.Message;
                            // The full exception text, stack included, goes to the debug output
                            // only; the user sees just the message.
                            Debug.WriteLine(Loc.Get(2012, "Unable to Load Simulation:") + "  \r\n\r\n" + ex.ToString());
                            var caption = Loc.Get(2017, "Simulation Loading Error");
                            MessageBox.Show(msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }

                // FinalizeLoading runs only after deserialization, InitNew and sim.Load have all
                // succeeded.
                if (!isError)
                {
                    FinalizeLoading();
                }
                else
                {
                    Loading = false;
                    retVal = false;

                }

                //Close the "Wait" form
                try
                {
                    // If wf is already null this throws, and the empty catch absorbs it; wf ends
                    // null either way.
                    wf.Close();
                    wf = null;
                }
                catch
                {
                    //nothing
                }
            }
            else
            {
                retVal = false;
            }

            // Reached whether the load succeeded, failed or was cancelled.
            Loading = false;
            return retVal;
        }

        /// <summary>
        /// Runs before every load so the meter begins empty and any colours changed in settings
        /// take effect.
        /// </summary>
        private void ResetBreakUI()
        {
            urineMeter.Reset();
            //Propagate break-related settings
            urineMeter.ColorA = Properties.Settings.Default.BreakBarColorA;
            urineMeter.ColorB = Properties.Settings.Default.BreakBarColorB;
            urineMeter.ColorC = Properties.Settings.Default.BreakBarColorC;
        }

        private void flankingToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void flankDesigner_Disposed(object sender, EventArgs e)
        {
            // Clears the sim flag when the flank designer form is disposed, however it was closed.
            sim.flanking = false;
        }

        /// <summary>
        /// Pauses the simulation while the save question is shown. If closing is cancelled, the
        /// timer is restarted only when it was running before, so a user pause survives.
        /// </summary>
        private void Main_FormClosing(object sender, FormClosingEventArgs e)
        {
            var paused = false;
            // The close proceeds unless the save question or the save itself cancels it.
            e.Cancel = false; //default

            if (sim != null)
            {
                // Captured before Pause() so the earlier state can be restored if the close is
                // cancelled.
                paused = sim.timer.Paused;
                sim.timer.Pause();
            }

            var workerBusy = saveWorker.IsBusy;
            if (sim != null)
            {
                if (
                    !e.Cancel)
                {
                    var cancel = e.Cancel;
                    // QuerySaveBeforeEnd reports both whether to save and, through cancel, whether
                    // to abandon closing; SaveSimulation can cancel the close as well.
                    var doSave = QuerySaveBeforeEnd(ref cancel);
                    e.Cancel = cancel;
                    if (
                        !cancel)
                    {
                        if (doSave)
                        {
                            SaveSimulation(ref cancel);
                            e.Cancel = cancel;
                        }
                    }
                    if (!e.Cancel)
                    {
                        // End() runs only when the form is really closing.
                        End();
                    }
                    else
                    {
                        if (
                            !paused)
                        {
                            sim.timer.Start();
                        }
                    }
                }
                else
                {
                    if (
                        !paused)
                    {
                        sim.timer.Start();
                    }
                }
            }

            // Window bounds are remembered only when not minimized; a minimized form reports a
            // location and size that would be wrong to restore.
            if (!e.Cancel && Properties.Settings.Default.RememberWorkspace &&
                WindowState != FormWindowState.Minimized)
            {
                Properties.Settings.Default.MainFormLocation = Location;
                Properties.Settings.Default.MainFormSize = Size;
                Properties.Settings.Default.MainFormState = WindowState;
            }
            // Called on every close attempt, including cancelled ones and those where no workspace
            // is remembered.
            Properties.Settings.Default.Save();

        }

        private void spawnToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var consistSpawner = new SpawnConsist(sim);
            consistSpawner.Show();
        }

        private void simulationToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Each debug viewer receives an array of one sim collection and a title. These
            // handlers read sim without a null check, so they need a running simulation.
            var catalog = new Forms.DebugViewer(sim.consistList.ToArray(), "Consists");
            catalog.Show();
        }

        private void switchesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var catalog = new Forms.DebugViewer(sim.switches.ToArray(), "Switches");
            catalog.Show();
        }

        private void startButtonsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var catalog = new Forms.DebugViewer(sim.signals.ToArray(), "Start Buttons");
            catalog.Show();
        }

        private void switchkeysToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var catalog = new Forms.DebugViewer(sim.switchKeys.ToArray(), "Switch Keys");
            catalog.Show();
        }

        private void tracksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var catalog = new Forms.DebugViewer(sim.tracks.ToArray(), "Tracks");
            catalog.Show();
        }

        private void blocksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var catalog = new Forms.DebugViewer(sim.sections.ToArray(), "Blocks");
            catalog.Show();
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

        private void c_OnResult(CommConversation.CommResult result)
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
            var catalog = new Forms.DebugViewer(sim.announcebuttons.ToArray(), "Announcement Buttons");
            catalog.Show();
        }

        private void routesToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            var catalog = new Forms.DebugViewer(sim.routeList.AsArray(), "Routes");
            catalog.Show();
        }

        private void trackProfilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var prof = new Forms.Profiles(sim);
            prof.Show();
        }

        private void notebookToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Tool windows such as NoteBook are existing form instances that are shown and raised;
            // with no simulation, an information box is shown instead.
            if (sim != null)
            {
                NoteBook.Show();
                NoteBook.BringToFront();
            }
            else
            {
                MessageBox.Show(localization.Get(LocKey.msgnoSim_LoadSimFirst), localization.Get(LocKey.msgTitleInfo_JustALittleHeadsUp), MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }

        }


        /// <summary>
        /// Sets a flag on sim for each key it watches. A flag is true only when KeyData equals that
        /// key exactly, so modifiers block the match: Shift+F1 arrives as F1|Shift, which is not
        /// Keys.F1, so F1 stays false.
        /// </summary>
        private void ProcessKeyDown(KeyEventArgs e)
        {

            if (sim != null)
            {
                // The modifiers are set on every key down, paused or not; ProcessKeyUp updates
                // them only while running.
                var keyData = e.KeyData;
                sim.SHIFT = e.Shift;
                sim.CTRL = e.Control;
                sim.ALT = e.Alt;
                // While paused, the function, digit, numpad and other keys in this block keep
                // their previous flags. When running, a new key down sets its own flag and clears
                // all the others in the block, so one key is held at a time.
                if (!sim.timer.Paused)
                {
                    sim.F1 = keyData == Keys.F1;
                    sim.F2 = keyData == Keys.F2;
                    sim.F3 = keyData == Keys.F3;
                    sim.F4 = keyData == Keys.F4;
                    sim.F5 = keyData == Keys.F5;
                    sim.F6 = keyData == Keys.F6;
                    sim.F7 = keyData == Keys.F7;
                    sim.F8 = keyData == Keys.F8;
                    sim.F9 = keyData == Keys.F9;
                    sim.F10 = keyData == Keys.F10;
                    sim.F11 = keyData == Keys.F11;
                    sim.F12 = keyData == Keys.F12;
                    sim.Key_0 = keyData == Keys.D0;
                    sim.Key_1 = keyData == Keys.D1;
                    sim.Key_2 = keyData == Keys.D2;
                    sim.Key_3 = keyData == Keys.D3;
                    sim.Key_4 = keyData == Keys.D4;
                    sim.Key_5 = keyData == Keys.D5;
                    sim.Key_6 = keyData == Keys.D6;
                    sim.Key_7 = keyData == Keys.D7;
                    sim.Key_8 = keyData == Keys.D8;
                    sim.Key_9 = keyData == Keys.D9;
                    sim.Num_0 = keyData == Keys.NumPad0;
                    sim.Num_1 = keyData == Keys.NumPad1;
                    sim.Num_2 = keyData == Keys.NumPad2;
                    sim.Num_3 = keyData == Keys.NumPad3;
                    sim.Num_4 = keyData == Keys.NumPad4;
                    sim.Num_5 = keyData == Keys.NumPad5;
                    sim.Num_6 = keyData == Keys.NumPad6;
                    sim.Num_7 = keyData == Keys.NumPad7;
                    sim.Num_8 = keyData == Keys.NumPad8;
                    sim.Num_9 = keyData == Keys.NumPad9;
                    sim.Multiply = keyData == Keys.Multiply;
                    sim.Divide = keyData == Keys.Divide;
                    sim.Decimal = keyData == Keys.Decimal;
                    sim.A = keyData == Keys.A;
                    sim.Escape = keyData == Keys.Escape;
                    sim.Space = keyData == Keys.Space;
                }
                // Subtract, P, F and Add are handled even while paused, unlike the block above.
                sim.Minus = keyData == Keys.Subtract;
                sim.P = keyData == Keys.P;
                sim.F = keyData == Keys.F;
                sim.Plus = keyData == Keys.Add;
                LanguageSpecificKeyBindingActions(keyData);
                // Any key down counts as user input, resetting the inactivity clock and ending a
                // self-pause.
                ResumeFromSelfPause();
            }
            else
            {
                var keyData = e.KeyData;
                // With no simulation loaded, only F1 does anything: it opens the manual.
                if (keyData == Keys.F1)
                {
                    ViewManualPage();
                }
            }

        }


        /// <summary>
        /// blinkTimer_Tick compares TimeSinceUserInput against TIME_USER_INACTIVE to decide when to
        /// self-pause. Only a self-pause is undone here; a pause the user made is left alone.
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
        /// Clears only the flag of the released key and keeps the rest. Releasing F1 while F2 is
        /// set gives F1 = false and F2 = true &amp;&amp; F2 = true.
        /// </summary>
        private void ProcessKeyUp(KeyEventArgs e)
        {
            if (sim != null)
            {
                var keyData = e.KeyData;
                // While paused, the modifiers and the flags in this block stay as they were until
                // a key up arrives while running.
                if (!sim.timer.Paused)
                {
                    sim.SHIFT = e.Shift;
                    sim.CTRL = e.Control;
                    sim.ALT = e.Alt;
                    // As on key down, the match is exact: releasing F1 with Shift still held
                    // arrives as F1|Shift, so the F1 flag is not cleared.
                    sim.F1 = keyData != Keys.F1 && sim.F1;
                    sim.F2 = keyData != Keys.F2 && sim.F2;
                    sim.F3 = keyData != Keys.F3 && sim.F3;
                    sim.F4 = keyData != Keys.F4 && sim.F4;
                    sim.F5 = keyData != Keys.F5 && sim.F5;
                    sim.F6 = keyData != Keys.F6 && sim.F6;
                    sim.F7 = keyData != Keys.F7 && sim.F7;
                    sim.F8 = keyData != Keys.F8 && sim.F8;
                    sim.F9 = keyData != Keys.F9 && sim.F9;
                    sim.F10 = keyData != Keys.F10 && sim.F10;
                    sim.F11 = keyData != Keys.F11 && sim.F11;
                    sim.F12 = keyData != Keys.F12 && sim.F12;
                    sim.Key_0 = keyData != Keys.D0 && sim.Key_0;
                    sim.Key_1 = keyData != Keys.D1 && sim.Key_1;
                    sim.Key_2 = keyData != Keys.D2 && sim.Key_2;
                    sim.Key_3 = keyData != Keys.D3 && sim.Key_3;
                    sim.Key_4 = keyData != Keys.D4 && sim.Key_4;
                    sim.Key_5 = keyData != Keys.D5 && sim.Key_5;
                    sim.Key_6 = keyData != Keys.D6 && sim.Key_6;
                    sim.Key_7 = keyData != Keys.D7 && sim.Key_7;
                    sim.Key_8 = keyData != Keys.D8 && sim.Key_8;
                    sim.Key_9 = keyData != Keys.D9 && sim.Key_9;
                    sim.Num_0 = keyData != Keys.NumPad0 && sim.Num_0;
                    sim.Num_1 = keyData != Keys.NumPad1 && sim.Num_1;
                    sim.Num_2 = keyData != Keys.NumPad2 && sim.Num_2;
                    sim.Num_3 = keyData != Keys.NumPad3 && sim.Num_3;
                    sim.Num_4 = keyData != Keys.NumPad4 && sim.Num_4;
                    sim.Num_5 = keyData != Keys.NumPad5 && sim.Num_5;
                    sim.Num_6 = keyData != Keys.NumPad6 && sim.Num_6;
                    sim.Num_7 = keyData != Keys.NumPad7 && sim.Num_7;
                    sim.Num_8 = keyData != Keys.NumPad8 && sim.Num_8;
                    sim.Num_9 = keyData != Keys.NumPad9 && sim.Num_9;
                    sim.Multiply = keyData != Keys.Multiply && sim.Multiply;
                    sim.Divide = keyData != Keys.Divide && sim.Divide;
                    sim.Decimal = keyData != Keys.Decimal && sim.Decimal;
                    sim.A = keyData != Keys.A && sim.A;
                    sim.Escape = keyData != Keys.Escape && sim.Escape;
                    sim.Space = keyData != Keys.Space && sim.Space;
                }
                // These four are cleared even while paused, matching the keys ProcessKeyDown sets
                // while paused.
                sim.P = keyData != Keys.P && sim.P;
                sim.F = keyData != Keys.F && sim.F;
                sim.Minus = keyData != Keys.Subtract && sim.Minus;
                sim.Plus = keyData != Keys.Add && sim.Plus;
            }

        }

        private void Main_KeyUp(object sender, KeyEventArgs e)
        {
            ProcessKeyUp(e);
        }

        private void Main_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessKeyDown(e);
        }

        private void upcomingTrainsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                CheatWindow.Show();
                CheatWindow.BringToFront();
            }
            else
            {
                MessageBox.Show(localization.Get(LocKey.msgnoSim_LoadSimFirst), localization.Get(LocKey.msgTitleInfo_JustALittleHeadsUp), MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
            }
        }



        private void toolStripMenuItem2_Click(object sender, EventArgs e)
        {
            ShowSalaryWindow();
        }

        private void ShowSalaryWindow()
        {
            if (sim != null)
            {
                SalaryViewer.Show();
                SalaryViewer.BringToFront();
            }
            else
            {
                MessageBox.Show(localization.Get(LocKey.msgnoSim_LoadSimFirst), localization.Get(LocKey.msgTitleInfo_JustALittleHeadsUp), MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
            }
        }

        private void plannedEngineeringWorksToolStripMenuItem_Click(object sender, EventArgs e)
        {

            if (sim != null)
            {
                FutureWorks.Show();
                FutureWorks.BringToFront();
            }
            else
            {
                // This message text comes directly from Loc.Get, unlike the localization.Get
                // messages of the other tool windows.
                MessageBox.Show(Loc.Get(2003,"This menu item is available when the simulation is running."), "", MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }

        }

        private void catenaryGroupsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var catalog = new Forms.DebugViewer(sim.catenaryGroups.ToArray(), "Catenary Groups");
            catalog.Show();
        }



        private void manualToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ViewManualPage();
        }

        /// <summary>
        /// Opens index.html from a folder named after the current language, beside the executable,
        /// in the default browser. A message box is shown first, and the browser starts only after
        /// it is dismissed with OK.
        /// </summary>
        internal void ViewManualPage()
        {
            if (!requestingHelp)
            {
                requestingHelp = true;
                var args = Environment.GetCommandLineArgs();
                try
                {
                    var browserPath = FileOpenWithHelper.GetDefaultBrowser();
                    // args[0] is the executable path, so the help folder is found next to the
                    // program rather than in the working directory.
                    var curDir = Path.GetDirectoryName(args[0]);
                    var helpPageStart = new Process();
                    helpPageStart.StartInfo.FileName = browserPath;
                    var path = Path.Combine(Path.Combine(curDir, localization.Language), "index.html");
                    // The path is quoted so that folders with spaces reach the browser as one
                    // argument.
                    helpPageStart.StartInfo.Arguments = "\"" + path + "\"";
                    // The browser is started only when both the help page and the browser
                    // executable exist; otherwise an error box is shown.
                    if (File.Exists(path) && File.Exists(browserPath))
                    {
                        helpPageStart.StartInfo.UseShellExecute = true;
                        helpPageStart.StartInfo.RedirectStandardOutput = false;
                        var message = Loc.Get(2034) +
                                      "\r\n\r\n" +
                                      string.Format(Loc.Get(2035), FileOpenWithHelper.AppName(browserPath));
                        if (MessageBox.Show(message, Loc.Get(2036), MessageBoxButtons.OK, MessageBoxIcon.Information) ==
                            DialogResult.OK)
                        {
                            helpPageStart.Start();
                        }
                    }
                    else
                    {
                        // The Process object was never started, so it is disposed here rather than
                        // left for the collector.
                        helpPageStart.Dispose();
                        MessageBox.Show(Loc.Get(2038), Loc.Get(2037), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch
                {
                    //nothing
                }
                // Reached after any exception too, since the empty catch absorbs it.
                requestingHelp = false;
            }
        }

        /// <summary>
        /// Each read opens the per-user product key, creating it if absent, and returns null if
        /// that fails. Every access returns a new key object.
        /// </summary>
        internal static Microsoft.Win32.RegistryKey ProductRegistryKey
        {
            get
            {
                Microsoft.Win32.RegistryKey productRegistryKey = null;
                try
                {
                    productRegistryKey =
                        Microsoft.Win32.Registry.CurrentUser.CreateSubKey(string.Format(@"Software\Beldanor\{0}",
                            Application.ProductName));
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.ToString());
                }
                return productRegistryKey;
            }
        }
        public static string RegisteredName { get; set; }

        /// <summary>
        /// Reads the license file whose path is stored under "keypath", decrypts it and fills
        /// regData. Sets keyValidated, and keyErrorCode for the first failing check found. With no
        /// path stored, or a missing file, nothing is changed.
        /// </summary>
        internal void ValidateKey()
        {
            var productRegistryKey = "";

            if (ProductRegistryKey != null)
            {
                productRegistryKey = (string)ProductRegistryKey.GetValue("keypath");
            }
            if (
                !string.IsNullOrEmpty(
                    productRegistryKey) &&
                File.Exists(productRegistryKey))
            {
                try
                {
                    //find the installed key file.
                    var keyfile = new FileInfo(productRegistryKey);
                    var rsaDec = new Common.Crypto.RSADecryptor();
                    var decrypted = "";
                    var keyReadPrivilege = false;
                    try
                    {
                        // keyData is stored on the form as raw file text, before decryption.
                        keyData = File.ReadAllText(keyfile.FullName, Encoding.UTF8);

                        decrypted = rsaDec.GetLicenseFromString(keyData);
                        keyReadPrivilege = true;
                    }
                    catch
                    {
                        keyReadPrivilege = false;
                    }


                    // Expected line layout: 0 name, 1 email, 2 product name, 3 date, 4 guid, 5 an
                    // optional multiplayer flag. If reading failed, decrypted is "" and splits to
                    // one element, so lines[1] throws and the outer catch records the read error
                    // code.
                    var lines =
                        decrypted.Split(
                            new[] { "\r\n" }, StringSplitOptions.None);

                    regData = new RegistrationData();
                    regData.name = lines[0];
                    regData.email = lines[1];
                    regData.date = lines[3];
                    regData.guid = lines[4];
                    RegisteredName = regData.name;
                    if (lines.Length > 5 && !string.IsNullOrEmpty(lines[5]))
                    {
                        bool.TryParse(lines[5], out IsCertifiedMultiPlayer);
                    }

                    // The key file must be named after its own guid: guid "abc" requires a file
                    // named "abc.key". The comparison is case-sensitive.
                    var guidOk = (regData.guid + ".key") == keyfile.Name;

                    // The product line must equal Application.ProductName exactly.
                    var isBrsGo = lines[2] == Application.ProductName;

                    var isAppInfoOk = true;

                    keyValidated = guidOk && isBrsGo && isAppInfoOk;

                    // Later checks overwrite earlier ones, so the code left behind follows the
                    // priority read failure, product, app info, guid. With a wrong guid and a
                    // wrong product, the product code wins. Each code is formatted as uppercase
                    // hexadecimal by {0:X}.
                    if (!guidOk)
                    {
                        keyErrorCode = string.Format("{0:X}", 1600631744);
                    }
                    if (!isAppInfoOk)
                    {
                        keyErrorCode = string.Format("{0:X}", 654082762);
                    }
                    if (!isBrsGo)
                    {
                        keyErrorCode = string.Format("{0:X}", 1119636611);
                    }
                    if (!keyReadPrivilege)
                    {
                        keyErrorCode = string.Format("{0:X}", 465721950);
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.ToString());
                    // Any exception after the file was found, including short line arrays, records
                    // the same code as a read failure.
                    keyErrorCode = string.Format("{0:X}", 465721950);
                }
            }
        }






        private void catenaryControlsToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void statusStrip_DoubleClick_1(object sender, EventArgs e)
        {
            // Double-clicking the status strip toggles the console, but only when a simulation
            // with a console exists.
            if (sim != null && sim.Console != null)
            {
                sim.Console.Toggle();
            }
        }

        private void movementOrdersToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void magnifierToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void talkToTechnicianToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void stacksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var catalog = new Forms.DebugViewer(sim.spawnStacks.ToArray(), "Stacks");
            catalog.Show();
        }

        private void yardPowerFailureToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void yardPowerResumeToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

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
        /// Keeps the start form and the settings form, when visible, above the main form whenever
        /// it is activated.
        /// </summary>
        private void Main_Activated(object sender, EventArgs e)
        {
            if (startForm != null && startForm.Visible)
            {
                startForm.BringToFront();
            }
            if (settings != null && settings.Visible)
            {
                settings.BringToFront();
            }
        }

        /// <summary>
        /// If InitNew fails but returns a path through initPath, that path is loaded as a saved
        /// simulation. The start screen is shown if there is no path or that load fails too.
        /// </summary>
        private void runScenarioToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var initPath = "";
            var initError = !InitNew(true, ref initPath);
            if (initError)
            {
                //reset to the start screen...
                if (!string.IsNullOrEmpty(initPath))
                {
                    var loadError = !LoadExisting(initPath);
                    if (loadError)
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
        /// Runs only with a simulation loaded. In order: show a pending severe end, self-pause
        /// after inactivity, blink the pause indicator, and ping network clients when their time is
        /// due.
        /// </summary>
        private void blinkTimer_Tick(object sender, EventArgs e)
        {
            if (sim != null)
            {
                if (sim.SevereEnd.Enabled)
                {
                    blinkTimer.Stop();
                    var feedback = new Common.MajorFeedback.FeedbackWindow(sim.SevereEnd.title, sim.SevereEnd.button, sim.SevereEnd.message, Common.MajorFeedback.FeedbackType.Severe);
                    feedback.TopMost = true;
                    feedback.ShowInTaskbar = false;
                    feedback.StartPosition = FormStartPosition.Manual;
                    // Centres the feedback on the screen that holds the panel, or the tile panel
                    // when sim.panel is null.
                    var contextWindow = (Form)sim.panel;

                    if (sim.panel == null)
                    {
                        contextWindow = sim.tilePanel;
                    }

                    var primary = Screen.FromControl(contextWindow);
                    feedback.Left = primary.Bounds.Left + ((primary.Bounds.Width - feedback.Width) / 2);
                    feedback.Top = primary.Bounds.Top + ((primary.Bounds.Height - feedback.Height) / 2);
                    feedback.ShowDialog();
                    // ShowDemoPage is read before End() is called, and the demo page opens after
                    // the simulation has ended.
                    var demoPage = sim.SevereEnd.ShowDemoPage;
                    End();
                    if (demoPage)
                    {
                        ShowDemoPage();
                    }
                    blinkTimer.Start();
                    if (demoPage)
                    {
                        ShowStartScreen();
                    }
                }
                // Self-pause needs the setting on, TIME_USER_INACTIVE seconds since the last key
                // down, no break in progress, and a running timer. A paused timer is never
                // self-paused again.
                if (Properties.Settings.Default.PauseWhenInactiveExpert
                     && (TimeSinceUserInput.AddSeconds(TIME_USER_INACTIVE) <= DateTime.Now)
                     && !UserIsOnABreak && !IsSelfPaused && !sim.timer.Paused)
                {
                    IsSelfPaused = true;
                    sim.timer.Pause();
                    routeFeedbackLabel.Text = Loc.Get(98);
                }
                // Each tick flips pauseBlinkToggle, so the pause indicator alternates while
                // self-paused.
                if(IsSelfPaused) {
                    TogglePauseIndicater(pauseBlinkToggle = !pauseBlinkToggle);
                }

                if (sim != null && NetworkManagerServer != null && NetworkManagerServer.ClientCount > 0 && timeToPing < DateTime.Now)
                {
                    // The next ping time is drawn from sim.RandomProvider with Next(30,45), which
                    // spreads pings to connected clients over that many seconds.
                    timeToPing = DateTime.Now.AddSeconds(sim.RandomProvider.Next(30,45));
                    NetworkManagerServer.SendToAll(new PingPacket());
                }
            }
        }

        private void ShowDemoPage()
        {
            var browser = new Process();
            // The current language code becomes part of the demo page address.
            var chosenUrl = string.Format("http://vendor.example/demo/{0}/", Loc.Language);
            // The page goes to the browser as its argument, as the manual page does: Mono opens
            // no web address handed to it as the file name.
            browser.StartInfo.FileName = FileOpenWithHelper.GetDefaultBrowser();
            browser.StartInfo.UseShellExecute = true;
            browser.StartInfo.RedirectStandardOutput = false;
            browser.StartInfo.Arguments = chosenUrl;
            browser.Start();
        }

        private void catenaryOverviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                CatenaryOverviewForm.Show();
                CatenaryOverviewForm.BringToFront();
            }
            else
            {
                MessageBox.Show(localization.Get(LocKey.msgnoSim_LoadSimFirst), localization.Get(LocKey.msgTitleInfo_JustALittleHeadsUp), MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
            }
        }

        private void prespawnLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The log text is read once when the window opens and is not refreshed afterwards.
            new Forms.GenericTextWindow()
            {
                Text = "Prespawn Log",
                mainText = { Text = sim.schedule.prespawnDebug.ToString() }
            }.Show();
        }

        private void steamWhistleTestToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Refreshes the date and time text each time the simulation timer raises a time change.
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

        private void analyzeConflictsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The conflict analysis runs once, when the window opens, and its result is shown as
            // plain text.
            new Forms.GenericTextWindow()
            {
                Text = "Timetable Conflict Analysis",
                mainText = { Text = sim.schedule.AnalyzeConflicts() }
            }.Show();
        }

        private void menuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
          
        }



        private void volumeLabel_Click(object sender, EventArgs e)
        {
            // Clicking the volume label opens the volume editor through EditVolume.
            EditVolume();
        }
    }
}
