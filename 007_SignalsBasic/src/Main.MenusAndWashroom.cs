/*
 * Runs the main window's menu, timer, keyboard and closing logic around a simulation object `sim`,
 * which is null until a scenario is loaded. Most menu handlers show a long-lived tool window when
 * `sim` exists and otherwise show localized message 60 with caption 62. `blinkTimer` raises the
 * severe end feedback, pauses the simulation after user inactivity and pings network clients.
 * `saveBlinkTimer` blinks the save and message indicators and starts autosaves. `peepeeTimer`
 * feeds the washroom meter, and `WndProc` and `ProcessDialogKey` send mouse activity and command
 * keys back into the simulation.
 */
#region Using

using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Security;
using System.Security.Permissions;

using RenviRen;
using RenviRen.Vehicles;

using Common.Network;
using Common.Network.Packets;

using Signals_Basic.Forms;

#endregion

#region Namespace

namespace Signals_Basic
{
    /// <summary>
    /// The main Form
    /// </summary>
    public partial class Main : System.Windows.Forms.Form
    {
        #region Internal Stuff

        internal void ValidateKey()
        {
            // start
            string keyPath = "";
            // With no registry key open, `keyPath` stays empty and the validation block below is
            // skipped.
            if (ProductRegistryKey != null)
                keyPath = (string)ProductRegistryKey.GetValue("keypath");
            // validate
            if (!string.IsNullOrEmpty(keyPath) && File.Exists(keyPath))
            {
                // prepare
                try
                {
                    // validate
                    var keyFile = new FileInfo(keyPath);
                    // A failure in the inner try is recorded in `validKey` rather than thrown, so
                    // parsing still runs on whatever `tmpKeyData` holds.
                    var decryptor = new Common.Crypto.RSADecryptor();
                    string tmpKeyData = "";
                    bool validKey;
                    // `keyData` keeps the raw file text even when decryption fails, because it is
                    // assigned before `GetLicenseFromString` runs.
                    try
                    {
                        keyData = File.ReadAllText(keyFile.FullName, Encoding.UTF8);
                        tmpKeyData = decryptor.GetLicenseFromString(keyData);
                        validKey = true;
                    }
                    catch
                    {
                        // `tmpKeyData` stays empty here.
                        validKey = false;
                    }
                    // pares key
                    var lines = tmpKeyData.Split(new[] { "\r\n" }, StringSplitOptions.None);
                    // If decryption failed, splitting the empty string yields a single element, so
                    // `lines[1]` throws and control lands in the outer catch. Decrypted text with
                    // fewer than five lines ends up there too.
                    regData = new RegistrationData { name = lines[0], email = lines[1], date = lines[3], guid = lines[4] };
                    RegisteredName = regData.name;
                    // `TryParse` writes false to `IsCertifiedMultiPlayer` when a non-empty sixth
                    // line isn't "true" or "false". A missing or empty sixth line leaves the field
                    // untouched.
                    if (lines.Length > 5 && !string.IsNullOrEmpty(lines[5]))
                        bool.TryParse(lines[5], out IsCertifiedMultiPlayer);
                    // validate
                    var a_works = ((regData.guid + ".key") == keyFile.Name);
                    var b_works = (lines[2] == Application.ProductName);
                    var c_works = true;
                    // The result is the same as `a_works && b_works && c_works`.
                    keyValidated = a_works && b_works ? c_works : false;
                    // The checks run in the order a, c, b, then decryption, so when several fail,
                    // the last failing one sets `keyErrorCode`. A decryption failure overrides a
                    // product mismatch, which overrides a file name mismatch.
                    if (!a_works)
                        keyErrorCode = String.Format("{0:X}", 0x5F67B3C0);
                    if (!c_works)
                        keyErrorCode = String.Format("{0:X}", 0x26FC82CA);
                    if (!b_works)
                        keyErrorCode = String.Format("{0:X}", 0x42BC4C83);
                    if (!validKey)
                        keyErrorCode = String.Format("{0:X}", 0x1BC25A5E);
                }
                catch (Exception exc)
                {
                    // Any exception, including too few decrypted lines, sets the same code as a
                    // decryption failure. `keyValidated` is not assigned on this path.
                    keyErrorCode = String.Format("{0:X}", 0x1BC25A5E);
                }
            }
        }

        #endregion

        #region User Interface Events

        private void catenaryControlsToolStripMenuItem_Click(object sender, EventArgs e) {

        }

        /// <summary>
        /// Double-clicking the status strip toggles the simulation console and does nothing before
        /// a simulation is loaded.
        /// </summary>
        private void statusStrip_DoubleClick_1(object sender, EventArgs e)
        {
            // if visible, hide it
            if (sim != null && sim.Console != null)
                sim.Console.Toggle();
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
            // Needs a loaded simulation, because `sim` is dereferenced directly here.
            var sl = sim.spawnStacks;
            var window = new DebugViewer(sl.ToArray(), "Stacks");
            window.Show();
        }

        private void yardPowerFailureToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void yardPowerResumeToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void quitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Closing the form runs the form's close sequence, which includes the resource cleanup
            // in `Main_FormClosed`.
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
        #endregion

        // Show start window on main window activation
        private void Main_Activated(object sender, EventArgs e)
        {
            // Keeps the start and settings windows above the main window whenever it is activated.
            // `settings` is raised second, so it ends on top when both are visible.
            if (startForm != null && startForm.Visible)
                startForm.BringToFront();
            if (settings != null && settings.Visible)
                settings.BringToFront();
        }

        /// <summary>
        /// Tries a new simulation first. If that fails and returns error text, `LoadExisting` gets
        /// the error and the start screen appears only if it also fails. A failure with no error
        /// text goes straight to the start screen.
        /// </summary>
        private void runScenarioToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string error = "";
            // Attempt to load a simulation by asking user, or use default, or show start form
            if(!InitNew(true, ref error))
            {
                if(!string.IsNullOrEmpty(error))
                {
                    if(!LoadExisting(error))
                        ShowStartScreen();
                }
                else
                    ShowStartScreen();
            }
        }

        /// <summary>
        /// Set by `blinkTimer_Tick` when the inactivity pause takes effect. While it is true, each
        /// tick flips the colours of the pause indicator.
        /// </summary>
        public bool IsSelfPaused { get; set; }

        /// <summary>
        /// Shows the Severe Feedback window if it is enabled
        /// Pauses simulation if user is inactive
        /// </summary>
        private void blinkTimer_Tick(object sender, EventArgs e)
        {
            if (sim != null)
            {
                // The timer is stopped first because `ShowDialog` runs its own message loop. Ticks
                // would otherwise keep arriving and open another feedback window on every tick.
                if (sim.SevereEnd.Enabled)
                {
                    // feedback is about to show
                    blinkTimer.Stop();
                    // Show end window
                    var endWin = new FeedbackWindow(sim.SevereEnd.title, sim.SevereEnd.button,
                        sim.SevereEnd.message, FeedbackType.Severe);
                    endWin.TopMost = true;
                    endWin.ShowInTaskbar = false;
                    endWin.StartPosition = FormStartPosition.Manual;
                    var screen = Screen.FromControl(sim.panel);

                    // Centres the window on the screen that holds the simulation panel. For a
                    // screen at Left 0 and Width 1920 with a 400-wide window, Left becomes 0 +
                    // (1920 - 400) / 2 = 760.
                    endWin.Left = screen.Bounds.Left + (screen.Bounds.Width - endWin.Width) / 2;
                    endWin.Top = screen.Bounds.Top + (screen.Bounds.Height - endWin.Height) / 2;

                    endWin.ShowDialog();
                    // The flag is read before `End()` runs, so the feedback's own choice decides
                    // whether the demo page opens.
                    bool showDemoPage = sim.SevereEnd.ShowDemoPage;
                    End();
                    if (showDemoPage)
                        ShowDemoPage();

                    // Restarting here resumes the inactivity check and the pings below once the
                    // ending has been handled.
                    blinkTimer.Start();
                }
                // Pauses once the last input is more than `TIME_USER_INACTIVE` seconds old and the
                // user is not on a break. If that constant were 300 and the last input came at
                // 10:00:00, the pause would start at the first tick from 10:05:00 on.
                if (Properties.Settings.Default.PauseWhenInactiveExpert && TimeSinceUserInput.AddSeconds(TIME_USER_INACTIVE) <= System.DateTime.Now && !UserIsOnABreak)
                    if (!IsSelfPaused && !sim.timer.Paused)
                    {
                        IsSelfPaused = true;
                        sim.timer.Pause();
                        routeFeedbackLabel.Text = Loc.Get(98);
                    }
                // `pauseBlinkToggle` is flipped before it is passed, so the label alternates
                // between red-on-black and black-on-red on each tick.
                if (IsSelfPaused)
                    TogglePauseIndicater(pauseBlinkToggle = !pauseBlinkToggle);

                // Do we need to ping?
                if (sim != null && NetworkManagerServer != null && NetworkManagerServer.ClientCount > 0 && timeToPing < DateTime.Now)
                {
                    // The next ping is scheduled after a random delay from
                    // `RandomProvider.Next(30, 45)`. Pings are sent only while at least one client
                    // is connected.
                    timeToPing = DateTime.Now.AddSeconds(sim.RandomProvider.Next(30, 45));
                    NetworkManagerServer.SendToAll(new PingPacket());
                }
            }
        }

        /// <summary>
        /// Opens a page for the current `Loc.Language` through the shell. `UseShellExecute` lets a
        /// web address act as the file name and open in the default handler.
        /// </summary>
        private void ShowDemoPage()
        {
            string baseUrl = String.Format("http://signals.example/huerthkalscheuren/{0}/",
                Loc.Language);
            Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = baseUrl;
            startInfo.UseShellExecute = true;
            startInfo.RedirectStandardOutput = false;
            startInfo.Arguments = "";
            process.StartInfo = startInfo;
            process.Start();
        }

        /// <summary>
        /// Shows the Catenary window
        /// </summary>
        private void catenaryOverviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Shows the long-lived catenary overview window and brings it forward when a
            // simulation is loaded; otherwise it shows localized message 60 with caption 62.
            // Several handlers below follow the same pattern with other windows.
            if (sim != null)
            {
                CatenaryOverviewForm.Show();
                CatenaryOverviewForm.BringToFront();
            }
            else
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void prespawnLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var debugWindow = new GenericTextWindow();
            debugWindow.Text = "Prespawn Log";
            // Needs a loaded simulation: it reads the schedule's prespawn debug text from `sim`
            // directly.
            debugWindow.mainText.Text = sim.schedule.prespawnDebug.ToString();
            debugWindow.Show();
        }

        private void steamWhistleTestToolStripMenuItem_Click(object sender, EventArgs e) {
        }

        private void timer_onTimeChange(object sender, Common.Helpers.TimeChangeEventArgs e)
        {
            // Called by the simulation clock whenever its time changes, so the date and time text
            // follows simulated time.
            UpdateDateTimeText();
        }

        private void communicationsToolStripMenuItem_Click(object sender, EventArgs e) {

        }

        private void conversationsToolStripMenuItem1_Click(object sender, EventArgs e) {

        }

        private void analyzeConflictsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var debugWindow = new GenericTextWindow();
            debugWindow.Text = "Timetable Conflict Analysis";
            // Needs a loaded simulation. The conflict analysis runs once, when the menu item is
            // clicked, and the window shows that text.
            debugWindow.mainText.Text = sim.schedule.AnalyzeConflicts();
            debugWindow.Show();
        }

        private void menuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {

        }

        #region Volume
        private void volumeLabel_Click(object sender, EventArgs e)
        {
            EditVolume();
        }

        /// <summary>
        /// Opens the volume dialog as a modal window, stores its value in the settings and passes
        /// it to the running simulation's sound outputs. Any exception is swallowed, which can
        /// leave the setting changed but the sound outputs not updated.
        /// </summary>
        private void EditVolume()
        {
            try
            {
                using (Forms.Volume vol = new Forms.Volume(Properties.Settings.Default.Volume))
                {
                    int borderX = SystemInformation.VerticalResizeBorderThickness;
                    int borderY = SystemInformation.CaptionHeight;
                    int borderA = SystemInformation.HorizontalResizeBorderThickness;
                    // Places the dialog at the left edge, inside the resize border, with its
                    // bottom at the status strip's top edge in screen coordinates. The caption
                    // height and border widths turn client offsets into window offsets.
                    vol.Location = new Point(Left + borderX + 1, Top + borderY + statusStrip1.Top - vol.ClientSize.Height + borderA - 1);
                    vol.ShowDialog();
                    // `vol.Vol` is stored whatever the dialog result is.
                    Properties.Settings.Default.Volume = vol.Vol;
                    settingsSaver.Save();
                }
                // Without a simulation, only the stored setting changes. It is passed on to the
                // sound outputs the next time this method runs with a simulation loaded.
                if (sim != null)
                {
                    sim.soundManager.Volume = Properties.Settings.Default.Volume;
                    mp3Player.Volume        = Properties.Settings.Default.Volume;
                    CoworkerSounds.Volume   = Properties.Settings.Default.Volume;
                }
            }
            catch (System.Exception) { }
        }
        #endregion

        private void simulationToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            if (sim != null)
            {
                // Save commands are enabled only when the simulation allows saving and the
                // background save worker is idle, so two saves never overlap. With no simulation,
                // the items keep their previous state.
                if (sim.CanSave && !saveWorker.IsBusy)
                {
                    saveAsToolStripMenuItem.Enabled = true;
                    saveToolStripMenuItem.Enabled   = true;
                }
                else
                {
                    saveAsToolStripMenuItem.Enabled = false;
                    saveToolStripMenuItem.Enabled   = false;
                }
            }
        }

        private void commSystemToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Needs a loaded simulation, because `sim.commSystem` is read directly.
            DebugViewer debugWindow = new DebugViewer(sim.commSystem, "Comm System");
            debugWindow.Show();
        }

        /// <summary>
        /// While this is true, the inactivity pause is skipped and the washroom meter keeps filling
        /// even if the simulation is paused.
        /// </summary>
        private bool UserIsOnABreak { get; set; }

        /// <summary>
        /// Drives two independent blink sequences. Each is armed by setting its time target to now
        /// or earlier and advances one 200 ms step per due tick. After `numSaveBlinks` steps, for
        /// example 6 steps taking 1.2 s, the target becomes `DateTime.MaxValue`, which parks the
        /// sequence until it is armed again.
        /// </summary>
        private void saveBlinkTimer_Tick(object sender, EventArgs e)
        {
            if (sim != null)
            {
                // save indicator
                if (saveBlinkTimeTarget < DateTime.Now)
                {
                    if (currentSaveBlinks < numSaveBlinks)
                    {
                        currentSaveBlinks++;
                        saveBlinkTimeTarget = DateTime.Now.AddMilliseconds(200);
                        // Odd step counts show normal colours and even counts show inverted ones,
                        // so the sequence starts with a normal frame and ends inverted before the
                        // final reset.
                        ToggleLastSavedIndicator((currentSaveBlinks % 2) == 0);
                    }
                    else
                    {
                        currentSaveBlinks = 0;
                        saveBlinkTimeTarget = DateTime.MaxValue;
                        ToggleLastSavedIndicator(false);
                    }
                }
                // message indicator
                if (messageBlinkTimeTarget < DateTime.Now)
                {
                    if (currentMessageBlinks < numMessageBlinks)
                    {
                        currentMessageBlinks++;
                        messageBlinkTimeTarget = DateTime.Now.AddMilliseconds(200);
                        ToggleMessageIndicator((currentMessageBlinks % 2) == 0);
                    }
                    else
                    {
                        currentMessageBlinks = 0;
                        messageBlinkTimeTarget = DateTime.MaxValue;
                        ToggleMessageIndicator(false);
                    }
                }
                // Autosave
                if (Properties.Settings.Default.Autosave && AutoSaveTime < DateTime.Now && sim.CanSave && !saveWorker.IsBusy)
                {
                    bool withDialog = false;
                    SaveSimulation(ref withDialog);
                }
            }
        }

        private void ToggleLastSavedIndicator(bool indicateOn)
        {
            if (indicateOn)
            {
                // The on state inverts the system text and control colours, and the second label
                // copies them so both always match.
                lastSavedToolStripLabel.ForeColor   = Compositing.Operations.Inverted(System.Drawing.SystemColors.ControlText);
                lastSavedToolStripLabel.BackColor   = Compositing.Operations.Inverted(System.Drawing.SystemColors.Control);
                lastSavedLabel.ForeColor            = lastSavedToolStripLabel.ForeColor;
                lastSavedLabel.BackColor            = lastSavedToolStripLabel.BackColor;
            }
            else
            {
                lastSavedToolStripLabel.ForeColor   = System.Drawing.SystemColors.ControlText;
                lastSavedToolStripLabel.BackColor   = System.Drawing.SystemColors.Control;
                lastSavedLabel.ForeColor            = lastSavedToolStripLabel.ForeColor;
                lastSavedLabel.BackColor            = lastSavedToolStripLabel.BackColor;
            }
        }

        /// <summary>
        /// Swaps yellow and black on the route feedback label. `TogglePauseIndicater` writes the
        /// same label in red, so a message blink and a pause blink overwrite each other on each
        /// tick.
        /// </summary>
        private void ToggleMessageIndicator(bool indicateOn)
        {
            if (indicateOn)
            {
                routeFeedbackLabel.ForeColor = System.Drawing.Color.Yellow;
                routeFeedbackLabel.BackColor = System.Drawing.Color.Black;
            }
            else
            {
                routeFeedbackLabel.ForeColor = System.Drawing.Color.Black;
                routeFeedbackLabel.BackColor = System.Drawing.Color.Yellow;
            }
        }

        private void TogglePauseIndicater(bool indicateOn)
        {
            if (indicateOn)
            {
                routeFeedbackLabel.ForeColor    = System.Drawing.Color.Red;
                routeFeedbackLabel.BackColor    = System.Drawing.Color.Black;
            }
            else
            {
                routeFeedbackLabel.ForeColor    = System.Drawing.Color.Black;
                routeFeedbackLabel.BackColor    = System.Drawing.Color.Red;
            }
        }

        private void prototypeVectorLayoutToolStripMenuItem_Click(object sender, EventArgs e) {

        }

        /// <summary>
        /// Rebuilds the Help menu each time it opens. The About text puts the product name from the
        /// executable's version info into the PROGRAMNAME macro of string 97. The license entry is
        /// always hidden, so the separator hides whenever the key is not validated. The log item
        /// appears only if the current log file exists.
        /// </summary>
        private void helpToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            #region Text
            var info = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var productName = info.ProductName;
            aboutToolStripMenuItem.Text = Loc.Get(97, Common.Helpers.StringHelper.Macro("PROGRAMNAME", productName));
            #endregion
            #region Visibilities/Availability
            enterLicenseKeyToolStripMenuItem.Visible = false;
            checkForUpdatesToolStripMenuItem.Visible = keyValidated;
            if (!checkForUpdatesToolStripMenuItem.Visible && !enterLicenseKeyToolStripMenuItem.Visible)
                splitter2.Visible = false;
            if (!string.IsNullOrEmpty(CurrentSimLog) && File.Exists(CurrentSimLog))
                viewSimLogToolStripMenuItem.Visible = true;
            else
                viewSimLogToolStripMenuItem.Visible = false;
            #endregion
        }

        /// <summary>
        /// Validates whether there is a valid file at path and whether
        /// it has at least a given size.
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <param name="size">The size to check in bytes.</param>
        /// <returns><c>true</c> if the file exists and its size
        /// is at least the given size.</returns>
        static bool FileItegrity(string path, Int64 size)
        {
            // A null or malformed path throws from the `FileInfo` constructor, which sits outside
            // the try. Only errors while reading `Exists` or `Length` fall back to false.
            var fi = new FileInfo(path);
            var retVal = false;
            try
            {
                // With `size` 0, any existing file passes, including an empty one.
                if (fi.Exists && fi.Length >= size) 
                    retVal = true;
            }
            catch { }
            return retVal;
        }

        private void prototypeSpeecGaugeToolStripMenuItem_Click(object sender, EventArgs e) {

        }


        private void openToolStripMenuItem_Click(object sender, EventArgs e) {

        }

        private void closeToolStripMenuItem1_Click(object sender, EventArgs e) {

        }

        private void breakToolStripMenuItem_Click(object sender, EventArgs e) {

        }

        private void repairToolStripMenuItem_Click(object sender, EventArgs e) {

        }

        private void openToolStripMenuItem1_Click(object sender, EventArgs e) {

        }

        private void closeToolStripMenuItem2_Click(object sender, EventArgs e) {

        }

        private void crossingControlsToolStripMenuItem_Click(object sender, EventArgs e) {

        }

        private void trainDescriptorOverviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                // Same pattern as the catenary overview, using the train descriptor window.
                DescriptorOverview.Show();
                DescriptorOverview.BringToFront();
            }
            else
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void rRCrossingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Needs a loaded simulation, because `sim.crossings` is read directly.
            var crossings = sim.crossings;
            var crossingsWindow = new DebugViewer(crossings.ToArray(), "RR Crossings");
            crossingsWindow.Show();
        }

        private void freeShuntingTestingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The test window receives the current `sim`, which may still be null if no scenario
            // is loaded.
            Design.FreeShuntTest fst = new Design.FreeShuntTest(sim);
            fst.Show();
        }

        internal static void InitiateUpdateSequence()
        {
            // The first command-line argument is taken as the executable path, so Update.exe is
            // expected in the same directory.
            var arguments = Environment.GetCommandLineArgs();
            try
            {
                string dir = Path.GetDirectoryName(arguments[0]);
                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = Path.Combine(dir, "Update.exe");
                // Starts the updater with the arguments "silent resume" and returns at once
                // without waiting for it. Launch failures are ignored.
                startInfo.Arguments = "silent resume";
                process.StartInfo = startInfo;
                process.Start();
            }
            catch { }
        }

        private void rRCrossingViewerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Forms.RRCrossingViewer rrcv = new Forms.RRCrossingViewer(sim);
            rrcv.Show();
        }

        private void checkForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Reached only while the menu item is visible, which
            // `helpToolStripMenuItem_DropDownOpening` allows only for a validated key.
            BeginOpUpdate();
        }

        #region Announce
        private void toolStripMenuItem15_Click(object sender, EventArgs e) {
            // Needs a loaded simulation. It asks for the announcement with identifier "001".
            sim.PlatformAnnounce("001");
        }
        #endregion

        #region Self-Pausing & Input Activity on Form
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m)
        {
            #region Pause Watch
            if (sim != null)
            {
                // A mouse activation, or a parent notification from a child window, counts as user
                // activity and ends a self pause while a simulation is loaded.
                if (m.Msg == WM_MOUSEACTIVATE || m.Msg == WM_PARENTNOTIFY)
                    ResumeFromSelfPause();
            }
            #endregion
            // The message always goes on to the base handler, so window behaviour is unchanged.
            base.WndProc(ref m);
        }
        #endregion

        #region Keyboard Input
        /// <summary>
        /// Arrow keys are always offered to the simulation, and other keys only with Ctrl or Alt
        /// held. For example, Ctrl+S goes to the simulation as S with control set, while a plain S
        /// goes to the base handler. When the simulation takes a key, the base is not called and
        /// false is returned.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            bool returnValue    = false;
            // get flags
            var shiftPressed    = (keyData & Keys.Shift) != 0;
            var ctrlPressed     = (keyData & Keys.Control) != 0;
            var altPressed      = (keyData & Keys.Alt) != 0;

            // isolate keycode
            Keys keyCode        = keyData & Keys.KeyCode;
            // filtered out?
            bool pharseKey = false;

            switch (keyCode)
            {
                // Process the Up, Down keys
                case Keys.Up:
                case Keys.Down:
                // Process the Left, Right keys
                case Keys.Left:
                case Keys.Right:
                    if (HandleCommandKey(keyCode, shiftPressed, ctrlPressed, altPressed))
                        pharseKey = true;
                    break;
                default:
                    // If we have CTRL or ALT pressed, look for function keys
                    if(ctrlPressed || altPressed)
                        if (HandleCommandKey(keyCode, shiftPressed, ctrlPressed, altPressed))
                            pharseKey = true;
                    break;
            }
            if (!pharseKey)
                returnValue = base.ProcessDialogKey(keyData);
            return returnValue;
        }

        private bool HandleCommandKey(Keys key, bool shift, bool control, bool alt)
        {
            #region Pause Watch
            bool returnValue = false;
            // Returns false when no simulation is loaded, so every key then falls through to
            // normal dialog key handling.
            if (sim != null)
                if (sim.HandleCommandKey(key, shift, control, alt))
                    returnValue = true;
            #endregion
            return returnValue;
        }
        #endregion

        private void viewNetworkLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The network console is shown only if it has already been created.
            if (networkConsoleForm != null)
                networkConsoleForm.Show();
        }

        private void punchCardReaderToolStripMenuItem_Click(object sender, EventArgs e) {

        }

        private void commToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if(sim != null)
            {
                // Same pattern as the catenary overview, using the technician window.
                TechForm.Show();
                TechForm.BringToFront();
            }
            else
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void platformAnnouncementsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                // Same pattern as the catenary overview, using the punch card window.
                PunchCardWindow.Show();
                PunchCardWindow.BringToFront();
            }
            else
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void rRCrossingsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                // Same pattern as the catenary overview, using the crossing boxes window.
                RRCBoxes.Show();
                RRCBoxes.BringToFront();
            }
            else
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void catenaryControlsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                // `sim.Settings["CATENARYEXPERT"]` is unboxed, so it must hold a bool. When it is
                // false, localized string 2002 is shown instead, with its English text as the
                // fallback.
                if ((bool)sim.Settings["CATENARYEXPERT"])
                {
                    CatenarySwitchesForm.Show();
                    CatenarySwitchesForm.BringToFront();
                    
                }
                else
	            {
                    MessageBox.Show(localization.Get(2002, "Catenary Connectors are only available if the Expert Option is activated."), "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
	            }
            }
            else
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void conversationsToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                // These windows belong to the simulation object rather than to this form.
                sim.transForm.Show();
                sim.transForm.BringToFront();
            }
            else
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void communicationsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                sim.hglLocationForm.Show();
                sim.hglLocationForm.BringToFront();
            }
            else
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void movementOrdersToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                // Same pattern as the catenary overview, using the movement orders window.
                MovementOrders.Show();
                MovementOrders.BringToFront();
            }
            else
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        #region Speed Showing
        /// <summary>
        /// Created on first access, it holds one speedometer window per consist, so a train never
        /// gets two windows at once.
        /// </summary>
        public Dictionary<Consist, Speedometer> ActiveSpeedometers
        {
            get
            {
                if(activeSpeedometers == null)
                    activeSpeedometers = new Dictionary<Consist,Speedometer>();
                return activeSpeedometers;
            }
        }

        private void speedometersToolStripMenuItem_Click(object sender, EventArgs e) {

        }

        /// <summary>
        /// Removing the entry on close means that choosing the same train again builds a fresh
        /// speedometer rather than reusing a closed form.
        /// </summary>
        private void speedo_FormClosed(object sender, FormClosedEventArgs e)
        {
            var possiblySpeedo = sender as Speedometer;
            if (possiblySpeedo != null)
                if (ActiveSpeedometers.ContainsKey(possiblySpeedo.ShownTrain))
                {
                    var train = possiblySpeedo.ShownTrain;
                    ActiveSpeedometers[train].Dispose();
                    ActiveSpeedometers.Remove(train);
                }
        }

        private void chooseTrainToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
        }

        private void speedometersToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // Rebuilt on every opening: the choose-train item goes back first, followed by one
            // item per open speedometer, each titled with the window's text and tagged with the
            // form it raises.
            speedometersToolStripMenuItem.DropDownItems.Clear();
            speedometersToolStripMenuItem.DropDownItems.Add(chooseTrainToolStripMenuItem);
            foreach (var item in ActiveSpeedometers.Values)
            {
                var tsi_spd = new ToolStripMenuItem(item.Text);
                tsi_spd.Click += new EventHandler(item_Click);
                tsi_spd.Tag = item;
                speedometersToolStripMenuItem.DropDownItems.Add(tsi_spd);
            }
        }

        private void item_Click(object sender, EventArgs e)
        {
            var possibleItem = sender as ToolStripMenuItem;
            if (possibleItem != null)
            {
                // Only items whose tag is a speedometer react, so the choose-train item is ignored
                // here.
                if (possibleItem.Tag is Speedometer)
                {
                    var tag = possibleItem.Tag as Speedometer;
                    if (tag != null)
                    {
                        tag.Show();
                        tag.BringToFront();
                    }
                }
            }
        }

        private void chooseTrainToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                // The selector gets the simulation's current consists. A train already in the
                // registry has its window shown again instead of getting a new one.
                var tsf = new Forms.TrainSelectorForm(sim.consistList.ToArray());
                if (tsf.ShowDialog() == DialogResult.OK)
                {
                    if (!ActiveSpeedometers.ContainsKey(tsf.SelectedTrain))
                    {
                        var speedo = new Speedometer(sim, tsf.SelectedTrain);
                        // Each new speedometer is an MDI child of this form, and the `FormClosed`
                        // hook keeps the registry in step with its open windows.
                        speedo.MdiParent = this;
                        speedo.FormClosed += new FormClosedEventHandler(speedo_FormClosed);
                        speedo.Show();
                        ActiveSpeedometers.Add(tsf.SelectedTrain, speedo);
                    }
                    else
                    {
                        ActiveSpeedometers[tsf.SelectedTrain].Show();
                        ActiveSpeedometers[tsf.SelectedTrain].BringToFront();
                    }
                }
                // The selector is disposed whatever the dialog result was.
                tsf.Dispose();
            }
            else
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
        #endregion

        private void crossingOverviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                // The window opens when CROSSINGWINDOWEXPERT is true. When it is false, the
                // message is shown instead.
                if ((bool)sim.Settings["CROSSINGWINDOWEXPERT"])
                {
                    CrossingWindow.Show();
                    CrossingWindow.BringToFront();
                }
                else
                {
                    MessageBox.Show(localization.Get(2025, "RR Crossing information is only available if the Expert Option is activated."),
                           "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            else
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void cTAUnitsToolStripMenuItem_Click(object sender, EventArgs e) {
            if (sim != null)
            {
                // Unlike the other expert windows, this one depends on the application setting
                // `CTAWindowEnabled`, not on `sim.Settings`.
                if (Properties.Settings.Default.CTAWindowEnabled)
                {
                    CTAForm.Show();
                    CTAForm.BringToFront();
                }
                else
                {
                    MessageBox.Show(localization.Get(2042, "CTA Units are only available if the Expert Option is activated."),
                        "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            else
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        #region Multiplayer
        /// <summary>
        /// Disposes the network console, deletes the temporary toilet sound file and releases
        /// version, audio and server resources, ignoring failures where wrapped in try.
        /// </summary>
        private void Main_FormClosed(object sender, FormClosedEventArgs e)
        {
            // dispose console
            if (networkConsoleForm != null && !networkConsoleForm.IsDisposed)
                networkConsoleForm.Dispose();
            #region Clear Toilet Sound
            try {
                File.Delete(toiletSoundPath);
            } catch {}
            #endregion
            #region Clean Up
            if (version != null) {
                try{ version.Dispose(); } catch {}
            }
            mp3Player.Dispose();
            if(coworkerSounds != null)
                coworkerSounds.Dispose();
            if(serverCentral != null)
                serverCentral.Dispose();
            #endregion
            #region Ads
            // The promotion dialog then runs when available. OK opens the ad's web address, and
            // the ad code is updated afterwards.
            if (PromotionAvailable)
            {
                using (PromoForm promoForm = new PromoForm())
                {
                    promoForm.AdText = AdvertisingManager.CurrentAdText;
                    promoForm.Image = AdvertisingManager.CurrentAdImage;
                    promoForm.Location = Common.Helpers.ScreenHelper.CenterScreen( this, promoForm );
                    if(promoForm.ShowDialog() == DialogResult.OK)
                        OpenWebPage(AdvertisingManager.CurrentAdURL);
                    AdvertisingManager.UpdateAdCode();
                }
            }
            // The advertising manager is disposed last, after the promo dialog has read its
            // current text, image and address.
            AdvertisingManager.Dispose();
            #endregion
        }

        private void multiplayerToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // With the server active, Begin is disabled and End, Status and Chat are enabled.
            // Without it, only Begin is enabled. With no simulation, all four are disabled.
            if (sim != null)
            {
                if (NetworkManagerServer != null && NetworkManagerServer.IsActive)
                {
                    beginToolStripMenuItem.Enabled = false;
                    endToolStripMenuItem.Enabled = true;
                    statusToolStripMenuItem.Enabled = true;
                    chatToolStripMenuItem.Enabled = true;
                }
                else
                {
                    beginToolStripMenuItem.Enabled = true;
                    endToolStripMenuItem.Enabled = false;
                    statusToolStripMenuItem.Enabled = false;
                    chatToolStripMenuItem.Enabled = false;
                }
            }
            else
            {
                beginToolStripMenuItem.Enabled = false;
                endToolStripMenuItem.Enabled = false;
                statusToolStripMenuItem.Enabled = false;
                chatToolStripMenuItem.Enabled = false;
            }
        }
        private void endToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Disconnecting requires both a server and a loaded simulation.
            if (NetworkManagerServer != null && sim != null)
                DisconnectMultiplayer();
        }

        private void chatToolStripMenuItem_Click(object sender, EventArgs e)
        {
            chatWindow.Show();
            chatWindow.BringToFront();
        }
        #endregion

        #region Urine Meter
        private void peepeeTimer_Tick(object sender, EventArgs e)
        {
            // Fills the washroom meter only when breaks are enabled and the simulation is running
            // or the user is on a break.
            if (sim != null && Properties.Settings.Default.BreaksEnable)
            {
                var paused = sim.timer.Paused;
                if (!paused || UserIsOnABreak)
                {
                    // `Interval` is in milliseconds and `TimeSpan` ticks are 100 ns, hence the
                    // factor 10000. An interval of 1000 ms adds 10,000,000 ticks, which is one
                    // second.
                    urineMeter.Add(new TimeSpan(peepeeTimer.Interval * 10000L));
                    // The old bitmap is disposed before it is replaced so its GDI resources are
                    // released on each tick.
                    if (washroomBar.Image != null)
                        washroomBar.Image.Dispose();
                    washroomBar.Image = urineMeter.GetImage();
                }
            }
        }

        private void urineMeter_onReset()
        {
            // After a reset, the bar image is refreshed only when a simulation is loaded.
            if (sim != null)
            {
                if (washroomBar.Image != null)
                    washroomBar.Image.Dispose();
                washroomBar.Image = urineMeter.GetImage();
                washroomBar.Invalidate();
            }
        }

        /// <summary>
        /// The bar is redrawn before `ToiletTime` runs so it shows the full meter while the break
        /// is handled.
        /// </summary>
        private void urineMeter_onToiletTime()
        {
            if (washroomBar.Image != null)
                washroomBar.Image.Dispose();
            washroomBar.Image = urineMeter.GetImage();
            washroomBar.Invalidate();
            ToiletTime();
        }

        private void washroomBar_Click(object sender, EventArgs e)
        {
            // Clicking the bar starts `ToiletTime` directly, whatever the meter's current level.
            ToiletTime();
        }
        #endregion

    }
}
#endregion
