/*
 * Handles the main window's file menu, saving and loading of simulations, closing, and keyboard
 * input. A save captures the running simulation into a SimLoadSave while its timer is paused and
 * hands that object to a background worker; SerializeToFile stores it with BinaryFormatter in one
 * zip entry, and DeserializeFromFile reads the first entry back through a custom binder.
 * LoadExisting picks a path, deserializes it, builds a fresh simulation with InitNew and then
 * calls sim.Load, turning each kind of failure into a localized message. Key down and key up
 * events are copied into boolean flags on sim, and every key down also resets the idle timestamp
 * and ends a self-pause.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using Microsoft.Win32;
using Ionic.Zip;

using Common.Helpers;
using RenviRen.Simulation;
using RenviRen.Serialization;
using Signals_Basic.Forms;
using Signals_Basic.Properties;

namespace Signals_Basic
{
    public partial class Main : Form
    {
        /// <summary>
        /// Acts as both pause and resume: a paused timer is restarted through sim.Start, and a
        /// running one is paused through sim.Pause.
        /// </summary>
        private void pauseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim.timer.Paused)
            {
                sim.Start();
            }
            else
            {
                sim.Pause();
            }
        }

        private void newToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string unused = "";
            // The string passed by reference is never read afterwards; when InitNew reports
            // failure, the start screen is shown so the user still has somewhere to go.
            if (InitNew(false, ref unused) == false)
            {
                ShowStartScreen();
            }
        }

        private void loadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The menu item does not load a file itself; it shows the demo notice and then returns
            // to the start screen, where loading is offered.
            NotifyUserDemoVersion();

            ShowStartScreen();
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool cancel = false;
            SaveSimulation(ref cancel);
        }

        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Without a simulation there is nothing to save, so the item does nothing at all.
            if (sim != null)
            {
                sim.SavePath = "";
                bool cancel = false;
                SaveSimulation(ref cancel);
            }
        }

        /// <summary>
        /// Both save menu items and the closing handler end up here; it shows the demo notice and
        /// hands back cancel as true, and no file is written.
        /// </summary>
        private void SaveSimulation(ref bool cancel)
        {
            NotifyUserDemoVersion();
            cancel = true;   // Cancel the save when running as demo
        }

        /// <summary>
        /// The timer is paused so the simulation does not advance while sim.Save fills the
        /// snapshot. The file itself is written later by saveWorker, so this method returns before
        /// the file exists. Example: a running timer is paused, the snapshot is taken and the timer
        /// is restarted; a timer that was already paused stays paused.
        /// </summary>
        private void SaveSimulation(Sim sim, string filepath)
        {
            // The earlier pause state is kept so the restore step at the end puts back exactly
            // what the user had.
            bool timerPaused = sim.timer.Paused;
            sim.timer.Pause();

            try
            {
                SimLoadSave loadsave = new SimLoadSave();
                sim.Save(loadsave);
                loadsave.fileName = filepath;

                // BackgroundWorker.RunWorkerAsync throws InvalidOperationException when the worker
                // is still busy with an earlier save; that exception lands in the catch block
                // below and is reported as a save error.
                saveWorker.RunWorkerAsync(loadsave);
            }
            catch (Exception exc)
            {
                // exc.ToString is used rather than Message, so the box shows the exception type
                // and stack trace as well.
                string message = Loc.Get(2019u, "Unable to Save Simulation:") + "\r\n\r\n" + exc.ToString();
                string caption = Loc.Get(2018u, "Simulation Saving Error");
                MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }

            // Runs after both success and failure, because the catch block does not return.
            if (!timerPaused)
            {
                sim.timer.Start();
            }
        }

        /// <summary>
        /// Returns an empty string when the dialog is cancelled, so callers have to treat "" as no
        /// file chosen.
        /// </summary>
        private string GetSaveAsPath()
        {
            string filename = "";

            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                // Makes sure Settings.Default.SavePath names a usable folder before it becomes the
                // dialog's starting directory.
                VerifySaveDirectory();

                dialog.InitialDirectory = Settings.Default.SavePath;
                // The suggested name is a local timestamp down to the second, so two saves within
                // the same second suggest the same name and OverwritePrompt asks before replacing.
                dialog.FileName = GetDefaultSaveFileName();

                dialog.AddExtension = true;
                dialog.SupportMultiDottedExtensions = true;
                dialog.ValidateNames = true;
                dialog.OverwritePrompt = true;

                dialog.DefaultExt = "sim";
                // The filter alternates label and pattern separated by bars, giving two entries:
                // saved simulations as *.sim, and all files.
                dialog.Filter = Loc.Get(92u, "Saved Simulations") + "|*.sim| " + Loc.Get(93u, "All Files") + "|*.*";
                dialog.Title = Loc.Get(95u, "Save As");

                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    filename = dialog.FileName;
                }
            }

            return filename;
        }

        private string GetDefaultSaveFileName()
        {
            return DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".sim";
        }

        /// <summary>
        /// An empty or missing SavePath is replaced by a "sim" folder under GetUserDir. A failure
        /// to create it is ignored and the path is still stored, so SavePath may name a folder that
        /// does not exist yet.
        /// </summary>
        private static void VerifySaveDirectory()
        {
            if (string.IsNullOrEmpty(Settings.Default.SavePath) || !Directory.Exists(Settings.Default.SavePath))
            {
                // Create and set directory for saved simulation files
                string path = Path.Combine(GetUserDir(), "sim");
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {
                }
                Settings.Default.SavePath = path;
            }
        }

        /// <summary>
        /// Creates the folder and any missing ancestors by recursing to the root first and creating
        /// on the way back down; a root has a null Parent, which ends the recursion. Example: for
        /// root\a\b\c where only root\a exists, the calls reach root, skip the existing folders,
        /// then create b and finally c.
        /// </summary>
        public static void CreateDirectory(DirectoryInfo dir)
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
        /// The object is written with BinaryFormatter into a single zip entry named "default".
        /// DeserializeFromFile reads whatever entry comes first, whatever its name, so a file must
        /// keep the snapshot as its first entry.
        /// </summary>
        internal static void SerializeToFile(SimLoadSave obj, string filename)
        {
            IFormatter formatter = new BinaryFormatter();

            using (ZipOutputStream s = new ZipOutputStream(filename))
            {
                // PutNextEntry must come before Serialize, or the stream has no entry to write the
                // data into.
                s.PutNextEntry("default");

                formatter.Serialize(s, obj);

                s.Flush();
                s.Close();
            }
        }

        /// <summary>
        /// Writes the same snapshot as plain XML text with no zip wrapper; DeserializeFromFile
        /// expects a zip, so it cannot read files made this way.
        /// </summary>
        internal static void SerializeToXML(SimLoadSave obj, string filename)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SimLoadSave));
            using (TextWriter writer = new StreamWriter(filename))
            {
                serializer.Serialize(writer, obj);
                writer.Close();
            }
        }

        /// <summary>
        /// Reads a file written by SerializeToFile. The SaveGameBinder is asked to resolve each
        /// serialized type name while the object graph is rebuilt.
        /// </summary>
        internal static SimLoadSave DeserializeFromFile(string filename)
        {
            IFormatter formatter = new BinaryFormatter();
            formatter.Binder = new SaveGameBinder();
            SimLoadSave obj = null;

            // FileShare.None makes the open fail with an IOException when another process has the
            // file open; LoadExisting reports that as a file that cannot be opened.
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                using (ZipInputStream s = new ZipInputStream(fs))
                {
                    ZipEntry entry = s.GetNextEntry();
                    // A zip with no entries raises InvalidDataException, which LoadExisting turns
                    // into its "not a valid saved simulation" message.
                    if (entry != null)
                    {
                        obj = (SimLoadSave)formatter.Deserialize(s);
                    }
                    else
                    {
                        throw new InvalidDataException();
                    }

                    s.Close();
                }
            }

            return obj;
        }

        public DateTime LastSaved
        {
            get
            {
                return this.lastSaved;
            }
            set
            {
                this.lastSaved = value;

                if (this.LastSaved == DateTime.Now)
                {
                    this.saveBlinkTimeTarget = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Stores the current time and shows it in the status label in short time format.
        /// </summary>
        private void UpdateLastSaved()
        {
            this.LastSaved = DateTime.Now;

            this.lastSavedLabel.Text = this.LastSaved.ToShortTimeString();
        }

        /// <summary>
        /// Returns true only when the file was deserialized, InitNew succeeded and sim.Load ran
        /// without throwing. An empty path opens a file dialog; cancelling it leaves Loading false,
        /// so the method returns false without touching the current simulation. Loading is cleared
        /// and currentLoadSave set to null on every path, so the snapshot is not kept after
        /// loading.
        /// </summary>
        internal bool LoadExisting(String simFilePath)
        {
            string tmpFilePath = simFilePath;

            // The meter is reset before anything else, so it starts again from its settings colors
            // even when the load later fails.
            ResetBreakUI();

            bool b = true;

            if (String.IsNullOrEmpty(tmpFilePath))
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Title = Loc.Get(94u, "Load");
                dialog.CheckFileExists = true;
                dialog.DefaultExt = "sim";
                // The same fallback as VerifySaveDirectory: a missing save folder is replaced by
                // "sim" under GetUserDir before the dialog opens.
                if (string.IsNullOrEmpty(Settings.Default.SavePath) || !Directory.Exists(Settings.Default.SavePath))
                {
                    // Create and set directory for saved simulation files
                    string userSimPath = Path.Combine(GetUserDir(), "sim");
                    try
                    {
                        Directory.CreateDirectory(userSimPath);
                    }
                    catch
                    {
                    }
                    Settings.Default.SavePath = userSimPath;
                    dialog.InitialDirectory = Settings.Default.SavePath;
                }
                else
                {
                    dialog.InitialDirectory = Settings.Default.SavePath;
                }

                dialog.Filter = Loc.Get(92u, "Saved Simulations") + "|*.sim| " + Loc.Get(93u, "All Files") + "|*.*";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    tmpFilePath = dialog.FileName;
                    // Loading is set only when a file was actually picked; it is the switch for
                    // the whole load block below.
                    Loading = true;
                }
            }
            else
            {
                Loading = true;
            }
            // Lets pending window messages run, so the closed dialog is repainted away before the
            // blocking deserialization starts.
            Application.DoEvents();

            if (Loading)
            {
                bool errorOccurred = false;
                try
                {
                    this.Cursor = Cursors.WaitCursor;

                    currentLoadSave = DeserializeFromFile(tmpFilePath);
                    
                    this.Cursor = Cursors.Arrow;
                }
                catch (System.IO.InvalidDataException)
                {
                    // Reached for a zip with no entries; the wait form is closed first so the
                    // message box is not hidden behind it.
                    if (wf != null)
                    {
                        if (!wf.IsDisposed)
                        {
                            wf.Close();
                        }
                    }
                    errorOccurred = true;
                    string message = Loc.Get(2008u, "Unable to Load Simulation:  File does not appear to be a valid saved simulation");
                    string caption = Loc.Get(2017u, "Simulation Loading Error");
                    System.Windows.Forms.MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
                catch (System.IO.IOException ioExc)
                {
                    // A missing file, a locked file or a read error ends up here, and the system's
                    // message is appended to the localized text.
                    if (wf != null)
                    {
                        if (!wf.IsDisposed)
                        {
                            wf.Close();
                        }
                    }
                    errorOccurred = true;
                    string message = Loc.Get(2009u, "Unable to Load Simulation:  File cannot be opened.  Details:") + "\r\n\r\n" + ioExc.Message;
                    string caption = Loc.Get(2017u, "Simulation Loading Error");
                    System.Windows.Forms.MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
                catch (Exception exc)
                {
                    // Other failures are told apart only by their InnerException, so a version or
                    // data exception thrown directly, without being wrapped, gets the generic
                    // message.
                    if (wf != null)
                    {
                        if (!wf.IsDisposed)
                        {
                            wf.Close();
                        }
                    }
                    errorOccurred = true;
                    if (exc.InnerException is SimLoadSaveIncorrectVersionException)
                    {
                        string message = Loc.Get(2010u, "Unable to Load Simulation:  Saved simulation is from an older version or different signalling panel.");
                        string caption = Loc.Get(2017u, "Simulation Loading Error");
                        System.Windows.Forms.MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }
                    else if (exc.InnerException is SimLoadSaveInvalidDataException)
                    {
                        if (wf != null)
                        {
                            if (!wf.IsDisposed)
                            {
                                wf.Close();
                            }
                        }
                        string message = Loc.Get(2011u, "Unable to Load Simulation:  File is invalid or corrupt.  Details:") + "\r\n\r\n" + exc.Message;
                        string caption = Loc.Get(2017u, "Simulation Loading Error");
                        System.Windows.Forms.MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }
                    else
                    {
                        if (wf != null)
                        {
                            if (!wf.IsDisposed)
                            {
                                wf.Close();
                            }
                        }
                        string message = Loc.Get(2012u, "Unable to Load Simulation:") + "  " + exc.Message;
                        string caption = Loc.Get(2017u, "Simulation Loading Error");
                        System.Windows.Forms.MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }
                }

                // The second stage runs only when deserialization succeeded: InitNew builds a new
                // simulation, and only if that works is the snapshot loaded into it.
                if (!errorOccurred)
                {
                    try
                    {
                        string unused = "";
                        errorOccurred = !InitNew(false, ref unused);
                        if (!errorOccurred)
                        {
                            // The wait-text handler is attached before sim.Load, so messages
                            // raised during loading reach sim_WaitText.
                            sim.WaitText += new RenviRen.Simulation.Sim.OnWaitText(sim_WaitText);
                            sim.Load(currentLoadSave);
                        }
                    }
                    catch (Exception exc)
                    {
                        if (wf != null)
                        {
                            if (!wf.IsDisposed)
                            {
                                wf.Close();
                            }
                        }
                        errorOccurred = true;
                        // The same inner exception check as above, applied to failures raised
                        // while the snapshot is loaded into the new simulation.
                        if (exc.InnerException is SimLoadSaveInvalidDataException)
                        {
                            string message = Loc.Get(2011u, "Unable to Load Simulation:  File is invalid or corrupt.  Details:") + "\r\n\r\n" + exc.Message;
                            string caption = Loc.Get(2017u, "Simulation Loading Error");
                            System.Windows.Forms.MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        }
                        else
                        {
                            string message = Loc.Get(2012u, "Unable to Load Simulation:") + "  " + exc.Message;
                            string caption = Loc.Get(2017u, "Simulation Loading Error");
                            System.Windows.Forms.MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        }
                    }
                }

                // FinalizeLoading runs only after both stages succeeded; after any failure the
                // method just reports false.
                if (!errorOccurred)
                {
                    // everything loaded OK
                    FinalizeLoading();
                }
                else
                {
                    Loading = false;
                    b = false;
                }

                // The wait form is closed and cleared whatever the outcome, and any exception from
                // closing it is ignored.
                try
                {
                    wf.Close();
                    wf = null;
                }
                catch
                {

                }
            }
            else
            {
                b = false;
            }
            Loading = false;
            currentLoadSave = null;
            return b;
        }

        /// <summary>
        /// Resets the meter and reloads its three colors from settings, so a loaded simulation does
        /// not inherit the previous session's meter.
        /// </summary>
        private void ResetBreakUI()
        {
            this.urineMeter.Reset();
            this.urineMeter.ColorA = Settings.Default.BreakBarColorA;
            this.urineMeter.ColorB = Settings.Default.BreakBarColorB;
            this.urineMeter.ColorC = Settings.Default.BreakBarColorC;
        }

        private void flankingToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Clears the flanking flag on the simulation once the flank designer window is gone.
        /// </summary>
        private void flankDesigner_Disposed(object sender, EventArgs e)
        {
            sim.flanking = false;
        }

        /// <summary>
        /// The simulation is paused while the user is asked about saving. QuerySaveBeforeEnd sets
        /// innerCancel and returns whether to save, and e.Cancel is copied from innerCancel after
        /// each step. If closing is cancelled, the timer is restarted only when it was running
        /// before.
        /// </summary>
        private void Main_FormClosing(object sender, FormClosingEventArgs e)
        {
            bool wasPaused = false;
            // Closing starts out as allowed; only the save query or the save step can cancel it.
            e.Cancel = false;

            // this is where we can ask user to save:
            if (sim != null)
            {
                wasPaused = sim.timer.Paused;
                sim.timer.Pause();
            }
            bool flag = saveWorker.IsBusy;
            if (sim != null)
            {
                if (!e.Cancel)
                {
                    bool innerCancel = e.Cancel;
                    bool q = QuerySaveBeforeEnd(ref innerCancel);
                    e.Cancel = innerCancel;
                    if (!innerCancel)
                    {
                        if (q)
                        {
                            SaveSimulation(ref innerCancel);
                            e.Cancel = innerCancel;
                        }
                    }

                    // End runs only when the window is really closing; a cancelled close goes back
                    // to the running simulation.
                    if (!e.Cancel)
                    {
                        // save the current values on exit -- remember the window state
                        End();
                    }
                    else if (!wasPaused)
                    {
                        sim.timer.Start();
                    }
                }
                else if (!wasPaused)
                {
                    sim.timer.Start();
                }
            }

            if (!e.Cancel)
            {
                // A minimized window's Location and Size do not describe its normal bounds, so the
                // workspace is stored only when the window is not minimized.
                if (Settings.Default.RememberWorkspace)
                    if (WindowState != FormWindowState.Minimized)
                    {
                        Settings.Default.MainFormLocation = Location;
                        Settings.Default.MainFormSize = Size;
                        Settings.Default.MainFormState = WindowState;
                    }

                // The startup music file is deleted on exit. A failed delete is ignored, and
                // StopStartUpMusic is still called.
                if (File.Exists(startupMusicFileName))
                {
                    //If music already exists, delete it
                    try
                    {
                        File.Delete(startupMusicFileName);
                        File.Exists(startupMusicFileName);
                    }
                    catch
                    {
                        //Could not delete music
                    }
                    StopStartUpMusic();
                }    
            }

            // Settings are saved even when closing was cancelled, so fallback changes such as a
            // new SavePath are kept.
            Settings.Default.Save();

            if (RegistrationHelper.ShowConfirmRequired)
            {
                RegistrationHelper.ShowConfirm();
            }
        }

        private void spawnToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Each click creates a new, separate spawn window.
            SpawnConsist spawnForm = new SpawnConsist(sim);
            spawnForm.Show();
        }

        private void simulationToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Each debug item opens a new viewer over the ToArray result of one simulation
            // collection; the string becomes the viewer's title.
            Signals_Basic.Forms.DebugViewer viewer = new Signals_Basic.Forms.DebugViewer(sim.consistList.ToArray(), "Consists");
            viewer.Show();
        }

        private void switchesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Signals_Basic.Forms.DebugViewer viewer = new Signals_Basic.Forms.DebugViewer(sim.switches.ToArray(), "Switches");
            viewer.Show();
        }

        private void startButtonsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Signals_Basic.Forms.DebugViewer viewer = new Signals_Basic.Forms.DebugViewer(sim.signals.ToArray(), "Start Buttons");
            viewer.Show();
        }

        private void switchkeysToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Signals_Basic.Forms.DebugViewer viewer = new Signals_Basic.Forms.DebugViewer(sim.switchKeys.ToArray(), "Switch Keys");
            viewer.Show();
        }

        private void tracksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Signals_Basic.Forms.DebugViewer viewer = new Signals_Basic.Forms.DebugViewer(sim.tracks.ToArray(), "Tracks");
            viewer.Show();
        }

        private void blocksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Signals_Basic.Forms.DebugViewer viewer = new Signals_Basic.Forms.DebugViewer(sim.sections.ToArray(), "Blocks");
            viewer.Show();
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

        private void c_OnResult(RenviRen.Comm.CommConversation.CommResult result)
        {
        }

        private void neighbourNotifiesOfDelayToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void neighbouToolStripMenuItem_Click(object sender, EventArgs e)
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
            Signals_Basic.Forms.DebugViewer viewer = new Signals_Basic.Forms.DebugViewer(sim.announcebuttons.ToArray(), "Announcement Buttons");
            viewer.Show();
        }

        private void routesToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Routes are read through AsArray rather than ToArray; otherwise this works like the
            // other debug viewers.
            Signals_Basic.Forms.DebugViewer viewer = new Signals_Basic.Forms.DebugViewer(sim.routeList.AsArray(), "Routes");
            viewer.Show();
        }

        private void trackProfilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Signals_Basic.Forms.Profiles ppf = new Signals_Basic.Forms.Profiles(sim);
            ppf.Show();
        }

        /// <summary>
        /// The notebook is shown and brought to the front only while a simulation exists; otherwise
        /// an information box built from localization strings 60 and 62 is shown.
        /// </summary>
        private void notebookToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                NoteBook.Show();
                NoteBook.BringToFront();
            }
            else
            {
                MessageBox.Show(localization.Get(60u), localization.Get(62u), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Without a simulation only F1 is handled, and it opens the manual. With a simulation the
        /// modifier flags are always updated, but the key flags only while the timer runs. Each
        /// flag becomes true for the pressed key and false for all others, so pressing F2 while F1
        /// is held clears F1. KeyData includes modifier bits, so Shift+F1 does not equal Keys.F1
        /// and leaves every F flag false.
        /// </summary>
        private void ProcessKeyDown(KeyEventArgs e)
        {
            if (sim == null)
            {
                Keys key_nogame = e.KeyData;
                if (key_nogame == Keys.F1)
                {
                    ViewManualPage();
                }
                return;
            }

            Keys key = e.KeyData;
            sim.SHIFT = e.Shift;
            sim.CTRL = e.Control;
            sim.ALT = e.Alt;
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
            // These four flags are updated even while paused, but only when no modifier is held;
            // with Ctrl held they keep their previous values.
            if (!e.Shift && !e.Control && !e.Alt)
            {
                sim.Minus = key == Keys.Subtract;
                sim.P = key == Keys.P;
                sim.F = key == Keys.F;
                sim.Plus = key == Keys.Add;
            }

            // language specific key bindings, e.g. CTRL combinations
            LanguageSpecificKeyBindingActions(key, e.Alt, e.Control, e.Shift);

            // Any key down counts as user input, whether or not it matched one of the flags above.
            ResumeFromSelfPause();
        }

        /// <summary>
        /// Sets TimeSinceUserInput to now; when the program had paused itself, that pause ends and
        /// the timer restarts. A pause chosen by the user is not touched.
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
        /// Unlike key down, releasing a key clears only its own flag, and every other flag keeps
        /// its value. Example: releasing F3 while F3 and Key_1 are set leaves F3 false and Key_1
        /// true. The comparisons use KeyData, which includes held modifiers, so a key released
        /// while Shift is down does not match its plain Keys value.
        /// </summary>
        private void ProcessKeyUp(KeyEventArgs e)
        {
            if (sim == null)
            {
                return;
            }
            Keys key = e.KeyData;
            if (!sim.timer.Paused)
            {
                sim.SHIFT = e.Shift;
                sim.CTRL = e.Control;
                sim.ALT = e.Alt;

                sim.F1 = key != Keys.F1 && sim.F1;
                sim.F2 = key != Keys.F2 && sim.F2;
                sim.F3 = key != Keys.F3 && sim.F3;
                sim.F4 = key != Keys.F4 && sim.F4;
                sim.F5 = key != Keys.F5 && sim.F5;
                sim.F6 = key != Keys.F6 && sim.F6;
                sim.F7 = key != Keys.F7 && sim.F7;
                sim.F8 = key != Keys.F8 && sim.F8;
                sim.F9 = key != Keys.F9 && sim.F9;
                sim.F10 = key != Keys.F10 && sim.F10;
                sim.F11 = key != Keys.F11 && sim.F11;
                sim.F12 = key != Keys.F12 && sim.F12;

                sim.Key_0 = key != Keys.D0 && sim.Key_0;
                sim.Key_1 = key != Keys.D1 && sim.Key_1;
                sim.Key_2 = key != Keys.D2 && sim.Key_2;
                sim.Key_3 = key != Keys.D3 && sim.Key_3;
                sim.Key_4 = key != Keys.D4 && sim.Key_4;
                sim.Key_5 = key != Keys.D5 && sim.Key_5;
                sim.Key_6 = key != Keys.D6 && sim.Key_6;
                sim.Key_7 = key != Keys.D7 && sim.Key_7;
                sim.Key_8 = key != Keys.D8 && sim.Key_8;
                sim.Key_9 = key != Keys.D9 && sim.Key_9;

                sim.Num_0 = key != Keys.NumPad0 && sim.Num_0;
                sim.Num_1 = key != Keys.NumPad1 && sim.Num_1;
                sim.Num_2 = key != Keys.NumPad2 && sim.Num_2;
                sim.Num_3 = key != Keys.NumPad3 && sim.Num_3;
                sim.Num_4 = key != Keys.NumPad4 && sim.Num_4;
                sim.Num_5 = key != Keys.NumPad5 && sim.Num_5;
                sim.Num_6 = key != Keys.NumPad6 && sim.Num_6;
                sim.Num_7 = key != Keys.NumPad7 && sim.Num_7;
                sim.Num_8 = key != Keys.NumPad8 && sim.Num_8;
                sim.Num_9 = key != Keys.NumPad9 && sim.Num_9;

                sim.Multiply = key != Keys.Multiply && sim.Multiply;
                sim.Divide = key != Keys.Divide && sim.Divide;
                sim.Decimal = key != Keys.Decimal && sim.Decimal;

                sim.A = key != Keys.A && sim.A;
                sim.Escape = key != Keys.Escape && sim.Escape;
                sim.Space = key != Keys.Space && sim.Space;
            }

            // These four flags are cleared even while the timer is paused, the same ones key down
            // updates when no modifier is held.
            sim.P = key != Keys.P && sim.P;
            sim.F = key != Keys.F && sim.F;
            
            sim.Minus = key != Keys.Subtract && sim.Minus;
            sim.Plus = key != Keys.Add && sim.Plus;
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
                MessageBox.Show(localization.Get(60u), localization.Get(62u), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void toolStripMenuItem2_Click(object sender, EventArgs e)
        {
            ShowSalaryWindow();
        }

        /// <summary>
        /// Used by the salary menu item; like the other windows it opens only while a simulation
        /// exists.
        /// </summary>
        private void ShowSalaryWindow()
        {
            if (sim != null)
            {
                SalaryViewer.Show();
                SalaryViewer.BringToFront();
            }
            else
            {
                MessageBox.Show(localization.Get(60u), localization.Get(62u), MessageBoxButtons.OK, MessageBoxIcon.Information);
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
                MessageBox.Show(Loc.Get(2003u, "This menu item is available when the simulation is running."), "", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void catenaryGroupsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Signals_Basic.Forms.DebugViewer viewer = new Signals_Basic.Forms.DebugViewer(sim.catenaryGroups.ToArray(), "Catenary Groups");
            viewer.Show();
        }

        private void manualToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ViewManualPage();
        }

        /// <summary>
        /// requestingHelp stops a second request, such as another F1, while the message box from
        /// the first one is still open. The manual is &lt;program
        /// folder&gt;\&lt;language&gt;\index.html and opens in the default browser after the user
        /// confirms the box. If either file is missing an error box is shown instead. Any exception
        /// is swallowed and the guard is reset.
        /// </summary>
        internal void ViewManualPage()
        {
            if (!requestingHelp)
            {
                requestingHelp = true;
                string[] args = Environment.GetCommandLineArgs();
                try
                {
                    string browserPath = FileOpenWithHelper.GetDefaultBrowser();
                    // The first command line argument is used as the executable's path, which
                    // locates the folder that holds the manuals.
                    string appDir = Path.GetDirectoryName(args[0]);
                    Process process = new Process();
                    process.StartInfo.FileName = browserPath;
                    string manualPath = Path.Combine(Path.Combine(appDir, localization.Language), "index.html");
                    // The path is quoted so a folder name with spaces reaches the browser as one
                    // argument.
                    process.StartInfo.Arguments = "\"" + manualPath + "\"";
                    if (File.Exists(manualPath) && File.Exists(browserPath))
                    {
                        process.StartInfo.UseShellExecute = true;
                        process.StartInfo.RedirectStandardOutput = false;
                        string message = Loc.Get(2034u) + "\r\n\r\n" + string.Format(Loc.Get(2035u), FileOpenWithHelper.AppName(browserPath));
                        if (MessageBox.Show(message, Loc.Get(2036u), MessageBoxButtons.OK, MessageBoxIcon.Information) == DialogResult.OK)
                        {
                            process.Start();
                        }
                    }
                    else
                    {
                        process.Dispose();
                        MessageBox.Show(Loc.Get(2038u), Loc.Get(2037u), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }
                }
                catch
                {
                }
                requestingHelp = false;
            }
        }

        /// <summary>
        /// Opens the per-user key named after Application.ProductName, creating it if it is
        /// missing, and returns null if that fails. Each get returns a new RegistryKey, which the
        /// caller then owns.
        /// </summary>
        internal static RegistryKey ProductRegistryKey
        {
            get
            {
                RegistryKey key = null;
                try
                {
                    key = Registry.CurrentUser.CreateSubKey(string.Format("Software\\Beldanor\\{0}", Application.ProductName));
                }
                catch (Exception)
                {
                }
                return key;
            }
        }

        public static string RegisteredName
        {
            get;
            set;
        }
    }
}
