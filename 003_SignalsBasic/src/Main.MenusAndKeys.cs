/*
 * Connects the main window's menus, keyboard and timers to the running simulation held in `sim`.
 * Key presses are copied into boolean flags on `sim`. Each key-down also refreshes
 * `TimeSinceUserInput`, and `blinkTimer` compares that time against an inactivity limit to pause
 * the simulation on its own. Many menu items open a debug viewer over one of the simulation's
 * collections, or bring a single tool window to the front, but only once a simulation exists.
 * `ValidateKey` reads a license file named in the registry and sets `keyValidated`, which the Help
 * menu uses to decide what to show. `saveBlinkTimer` steps the save and message indicator blinks
 * and starts autosaves.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Net.Mime;
using System.Text;
using System.Windows.Forms;
using Common.Crypto;
using Common.Helpers;
using Common.Network;
using Common.Network.Packets;
using Signals_Basic.Design;
using Signals_Basic.Forms;
using RenviRen;
using RenviRen.Comm;
using hengelo;
using Microsoft.Win32;
using CarClassDB = hengelo.CarClass;
using DescriptorDB = hengelo.Descriptor;
using DescriptorSegmentDB = hengelo.DescriptorSegment;
using DestinationDB = hengelo.Destination;
using PuncDirDB = hengelo.PuncDir;
using PunctualityDB = hengelo.Punctuality;
using SpeedModelDB = hengelo.SpeedModel;
using SpeedSegmentDB = hengelo.SpeedSegment;
using TimingEntryDB = hengelo.TimingEntry;
using TrainClassDB = hengelo.TrainClass;
using ColorRGB = Common.ColorRGB;

namespace Signals_Basic
{
    public partial class Main : Form
    {
        /// <summary>
        /// Debug viewers take a snapshot array of the chosen collection, so items added to the
        /// simulation later do not appear in a window that is already open. A new viewer is created
        /// on every click, so clicking twice gives two windows.
        /// </summary>
        private void switchesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var debugViewer = new DebugViewer(sim.switches.ToArray(), "Switches");
            debugViewer.Show();
        }

        private void startButtonsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var debugViewer = new DebugViewer(sim.signals.ToArray(), "Start Buttons");
            debugViewer.Show();
        }

        private void switchkeysToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var debugViewer = new DebugViewer(sim.switchKeys.ToArray(), "Switch Keys");
            debugViewer.Show();
        }

        private void tracksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var debugViewer = new DebugViewer(sim.tracks.ToArray(), "Tracks");
            debugViewer.Show();
        }

        private void blocksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var debugViewer = new DebugViewer(sim.sections.ToArray(), "Blocks");
            debugViewer.Show();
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
            var debugViewer = new DebugViewer(sim.announcebuttons.ToArray(), "Announcement Buttons");
            debugViewer.Show();
        }

        /// <summary>
        /// Routes are handed over through `routeList.AsArray()` rather than `ToArray()`; otherwise
        /// this works like the other debug viewers.
        /// </summary>
        private void routesToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            var debugViewer = new DebugViewer(sim.routeList.AsArray(), "Routes");
            debugViewer.Show();
        }

        /// <summary>
        /// Opens a new profile window bound to the current simulation object each time the item is
        /// clicked.
        /// </summary>
        private void trackProfilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var profiles = new Profiles(sim);
            profiles.Show();
        }

        /// <summary>
        /// Shows the single notebook window and raises it above other windows; a second click
        /// reuses the same window instead of creating a new one.
        /// </summary>
        private void notebookToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                NoteBook.Show();
                NoteBook.BringToFront();
                return;
            }

            // Without a simulation, shows localized string 60 as the text and string 62 as the
            // caption. Several other menu handlers in this class use the same pair.
            MessageBox.Show(localization.Get(60u), localization.Get(62u), MessageBoxButtons.OK,
                MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Mirrors the key that went down into `sim`'s flags. With no simulation loaded, only F1 is
        /// acted on, and it opens the manual.
        /// </summary>
        private void ProcessKeyDown(KeyEventArgs e)
        {
            if (sim != null)
            {
                // `KeyData` combines the key code with the modifier flags. Holding Shift while
                // pressing F1 therefore gives `Keys.F1 | Keys.Shift`, which does not equal
                // `Keys.F1`, so every comparison below is false for a modified key.
                var keyData = e.KeyData;
                // While the simulation timer is paused, only the four keys handled after this
                // block are tracked. The rest keep whatever values they had when the pause began.
                if (!sim.timer.Paused)
                {
                    // Modifier flags come straight from the event, so they show the modifier state
                    // at the moment of this key-down.
                    sim.SHIFT = e.Shift;
                    sim.CTRL = e.Control;
                    sim.ALT = e.Alt;
                    // Each flag is set from an equality test, so a key-down sets the pressed key's
                    // flag to true and every other listed key's flag to false. At most one of
                    // these flags is true after any key-down.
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
                // These four flags are updated even while paused, so the simulation can still see
                // these keys while its timer is stopped.
                sim.Minus = keyData == Keys.Subtract;
                sim.P = keyData == Keys.P;
                sim.F = keyData == Keys.F;
                sim.Plus = keyData == Keys.Add;
                // The language-specific bindings run after the flags are set, so they see this
                // key's flags already in place.
                LanguageSpecificKeyBindingActions(keyData);
                // Any key-down counts as user input. It refreshes the inactivity timestamp and
                // ends an automatic pause if one is active.
                ResumeFromSelfPause();
            }
            else
            {
                var keyData = e.KeyData;
                if (keyData == Keys.F1)
                {
                    ViewManualPage();
                }
            }
        }

        /// <summary>
        /// Ends the automatic pause that `blinkTimer_Tick` starts on inactivity. A pause the user
        /// started is left alone, because only `IsSelfPaused` triggers a restart.
        /// </summary>
        private void ResumeFromSelfPause()
        {
            // Refreshed on every call, so the inactivity countdown in `blinkTimer_Tick` starts
            // again from now.
            TimeSinceUserInput = DateTime.Now;
            if (IsSelfPaused)
            {
                IsSelfPaused = false;
                sim.timer.Start();
            }
        }

        /// <summary>
        /// Clears only the flag of the released key and keeps the rest. Unlike key-down, the `key
        /// != X &amp;&amp; flag` form leaves other keys' flags unchanged. For example, releasing D3
        /// while F2 is still flagged keeps `F2` true.
        /// </summary>
        private void ProcessKeyUp(KeyEventArgs e)
        {
            if (sim != null)
            {
                var keyData = e.KeyData;
                if (!sim.timer.Paused)
                {
                    // Modifiers are re-read on release, so letting go of Shift clears `SHIFT` even
                    // though no other flag changes.
                    sim.SHIFT = e.Shift;
                    sim.CTRL = e.Control;
                    sim.ALT = e.Alt;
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
                // As on key-down, these four flags are released even while the timer is paused. A
                // key released during a pause still clears.
                sim.P = keyData != Keys.P && sim.P;
                sim.F = keyData != Keys.F && sim.F;
                sim.Minus = keyData != Keys.Subtract && sim.Minus;
                sim.Plus = (keyData != Keys.Add) && sim.Plus;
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

        /// <summary>
        /// Opens the single upcoming-trains window held in `CheatWindow`, or shows the
        /// no-simulation message.
        /// </summary>
        private void upcomingTrainsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                CheatWindow.Show();
                CheatWindow.BringToFront();
                return;
            }

            MessageBox.Show(localization.Get(60u), localization.Get(62u), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void toolStripMenuItem2_Click(object sender, EventArgs e)
        {
            ShowSalaryWindow();
        }

        /// <summary>
        /// The salary window is reused between calls. It is raised to the front only when a
        /// simulation exists.
        /// </summary>
        private void ShowSalaryWindow()
        {
            if (sim != null)
            {
                SalaryViewer.Show();
                SalaryViewer.BringToFront();
                return;
            }

            MessageBox.Show(localization.Get(60u), localization.Get(62u), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Like the other single-window items, but the no-simulation message comes from `Loc` with
        /// a fallback English text and an empty caption.
        /// </summary>
        private void plannedEngineeringWorksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                FutureWorks.Show();
                FutureWorks.BringToFront();
                return;
            }

            MessageBox.Show(Loc.Get(2003u, "This menu item is available when the simulation is running."), "",
                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void catenaryGroupsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var debugViewer = new DebugViewer(sim.catenaryGroups.ToArray(), "Catenary Groups");
            debugViewer.Show();
        }

        private void manualToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ViewManualPage();
        }

        /// <summary>
        /// Opens the localized HTML manual in the default browser after a confirmation box.
        /// `requestingHelp` prevents a second request, from F1 or the menu, while one is already in
        /// progress.
        /// </summary>
        internal void ViewManualPage()
        {
            if (!requestingHelp)
            {
                requestingHelp = true;
                // Element 0 of the command-line arguments is the program path, so the manual is
                // looked up next to the executable.
                var commandLineArgs = Environment.GetCommandLineArgs();
                try
                {
                    var browser = FileOpenWithHelper.GetDefaultBrowser();
                    var exeDirectory = Path.GetDirectoryName(commandLineArgs[0]);
                    var proc = new Process();
                    proc.StartInfo.FileName = browser;
                    // The manual path is built as executable folder, then language folder, then
                    // `index.html`. With language "en", for example, the file is `<exe
                    // folder>\en\index.html`.
                    var manualPage = Path.Combine(Path.Combine(exeDirectory, localization.Language), "index.html");
                    // The path is wrapped in quotes so a folder name containing spaces reaches the
                    // browser as a single argument.
                    proc.StartInfo.Arguments = "\"" + manualPage + "\"";
                    // The browser is started only if both the manual file and the browser
                    // executable exist on disk. Otherwise a localized error box is shown instead.
                    if (File.Exists(manualPage) && File.Exists(browser))
                    {
                        proc.StartInfo.UseShellExecute = true;
                        proc.StartInfo.RedirectStandardOutput = false;
                        var message = Loc.Get(2034u) + "\r\n\r\n" +
                                      string.Format(Loc.Get(2035u), FileOpenWithHelper.AppName(browser));
                        // The confirmation box names the browser through
                        // `FileOpenWithHelper.AppName`, and the browser is launched only when the
                        // box returns OK.
                        if (MessageBox.Show(message, Loc.Get(2036u), MessageBoxButtons.OK,
                                MessageBoxIcon.Asterisk) == DialogResult.OK)
                        {
                            proc.Start();
                        }
                    }
                    else
                    {
                        // Releases the unused `Process` object on the failure path before the
                        // error box is shown.
                        proc.Dispose();
                        MessageBox.Show(Loc.Get(2038u), Loc.Get(2037u), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
                catch
                {
                }

                // The flag is reset after the try block, whether the browser started, the files
                // were missing, or an exception was swallowed, so help can be requested again.
                requestingHelp = false;
            }
        }

        /// <summary>
        /// Each read calls `CreateSubKey`, which opens the product's key under the current user or
        /// creates it if absent, and returns a new `RegistryKey` handle. If registry access throws,
        /// the property returns null.
        /// </summary>
        internal static RegistryKey ProductRegistryKey
        {
            get
            {
                RegistryKey key = null;
                try
                {
                    // The subkey path ends with `Application.ProductName`, so each product name
                    // gets its own registry key.
                    key = Registry.CurrentUser.CreateSubKey(string.Format("Software\\Beldanor\\{0}",
                        Application.ProductName));
                }
                catch (Exception)
                {
                }

                return key;
            }
        }

        /// <summary>
        /// Loads the license file whose path is stored under the registry value "keypath", then
        /// fills `regData` and `IsCertifiedMultiPlayer` and sets `keyValidated`. On failure it sets
        /// `keyErrorCode`. If no path is stored or the file does not exist, nothing is changed.
        /// </summary>
        internal void ValidateKey()
        {
            var keyPath = "";
            // `GetValue` returns null when "keypath" is absent. The cast then yields null, and the
            // `IsNullOrEmpty` check below treats that the same as an empty path.
            if (ProductRegistryKey != null)
            {
                keyPath = (string)ProductRegistryKey.GetValue("keypath");
            }

            if (!string.IsNullOrEmpty(keyPath) && File.Exists(keyPath))
            {
                try
                {
                    var keyFile = new FileInfo(keyPath);
                    var decryptor = new RSADecryptor();
                    var license = "";
                    bool decrypted;
                    try
                    {
                        // The raw file text is kept in `keyData` before decryption, so it is
                        // stored even if decryption then fails.
                        keyData = File.ReadAllText(keyFile.FullName, Encoding.UTF8);
                        license = decryptor.GetLicenseFromString(keyData);
                        decrypted = true;
                    }
                    catch
                    {
                        // When decryption throws, `license` stays empty. Splitting "" gives a
                        // single element, so `lines[1]` below throws and the outer catch sets the
                        // decryption error code.
                        decrypted = false;
                    }

                    var lines = license.Split(new[] {"\r\n"}, StringSplitOptions.None);
                    regData = default(RegistrationData);
                    regData.name = lines[0];
                    regData.email = lines[1];
                    regData.date = lines[3];
                    regData.guid = lines[4];
                    // The sixth line is optional. When it is missing or empty,
                    // `IsCertifiedMultiPlayer` keeps its previous value.
                    if (lines.Length > 5 && !string.IsNullOrEmpty(lines[5]))
                    {
                        // If the text is not "true" or "false", ignoring case, `TryParse` writes
                        // false into the field.
                        bool.TryParse(lines[5], out IsCertifiedMultiPlayer);
                    }

                    // The key file must be named after the guid inside it. A guid of "abc" only
                    // matches a file named "abc.key", so a renamed file fails this check.
                    var guidMatches = regData.guid + ".key" == keyFile.Name;
                    var productMatches = lines[2] == Application.ProductName;
                    // Both checks must pass. A key issued for a different product name is rejected
                    // even when the file name matches.
                    keyValidated = guidMatches && productMatches;
                    // The error checks run in order and each one overwrites the code set before
                    // it. When several fail, decryption failure wins over product mismatch, and
                    // product mismatch wins over guid mismatch.
                    if (!guidMatches)
                    {
                        keyErrorCode = string.Format("{0:X}", 1600631744);
                    }

                    if (!productMatches)
                    {
                        keyErrorCode = string.Format("{0:X}", 1119636611);
                    }

                    if (!decrypted)
                    {
                        keyErrorCode = string.Format("{0:X}", 465721950);
                    }
                }
                catch (Exception)
                {
                    // Any other exception, including an index error from a license with too few
                    // lines, is reported with the same code as a decryption failure.
                    keyErrorCode = string.Format("{0:X}", 465721950);
                }
            }
        }

        private void catenaryControlsToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Double-clicking the status strip shows or hides the simulation console, provided both
        /// the simulation and its console exist.
        /// </summary>
        private void statusStrip_DoubleClick_1(object sender, EventArgs e)
        {
            if (sim != null && sim.Console != null)
            {
                sim.Console.Toggle();
            }
        }

        private void movementOrdersToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Like the other single-window items, the magnifier window is shown and raised only while
        /// a simulation exists.
        /// </summary>
        private void magnifierToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                MagnifierForm.Show();
                MagnifierForm.BringToFront();
                return;
            }

            MessageBox.Show(localization.Get(60u), localization.Get(62u), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void talkToTechnicianToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Lists the simulation's `spawnStacks` collection in a debug viewer.
        /// </summary>
        private void stacksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var debugViewer = new DebugViewer(sim.spawnStacks.ToArray(), "Stacks");
            debugViewer.Show();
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
        /// Whenever the main window gains focus, any visible start form or settings form is put
        /// back above it. Settings is raised second, so it ends up on top when both are visible.
        /// </summary>
        private void Main_Activated(object sender, EventArgs e)
        {
            if (startForm != null)
            {
                if (startForm.Visible)
                {
                    startForm.BringToFront();
                }
            }

            if (settings != null)
            {
                if (settings.Visible)
                {
                    settings.BringToFront();
                }
            }
        }

        /// <summary>
        /// First tries to start a new scenario through `InitNew`. If that fails but returns a
        /// message, the message is handed to `LoadExisting`, and the start screen is shown when
        /// that also fails. A failure with no message goes straight to the start screen.
        /// </summary>
        private void runScenarioToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var sMessage = "";
            if (!InitNew(true, ref sMessage))
            {
                if (!string.IsNullOrEmpty(sMessage))
                {
                    if (!LoadExisting(sMessage))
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

        /// <summary>
        /// True only while the inactivity auto-pause in `blinkTimer_Tick` holds the timer.
        /// `ResumeFromSelfPause` clears it on the next key press.
        /// </summary>
        public bool IsSelfPaused { get; set; }

        /// <summary>
        /// Per-tick housekeeping: the severe-end dialog, the inactivity auto-pause, blinking the
        /// pause indicator, and network pings.
        /// </summary>
        private void blinkTimer_Tick(object sender, EventArgs e)
        {
            if (sim != null)
            {
                // A severe end stops this timer before the modal dialog opens. `ShowDialog` keeps
                // processing messages, so without the stop further ticks would arrive while the
                // dialog is still open.
                if (sim.SevereEnd.Enabled)
                {
                    blinkTimer.Stop();
                    var feedbackWindow = new FeedbackWindow(sim.SevereEnd.title, sim.SevereEnd.button,
                        sim.SevereEnd.message,
                        FeedbackType.Severe) {TopMost = true, ShowInTaskbar = false, StartPosition = FormStartPosition.Manual};
                    // The dialog is centered on whichever screen holds the simulation panel. On a
                    // screen 1920 pixels wide starting at 0, a 400-pixel-wide dialog gets Left = 0
                    // + (1920 - 400) / 2 = 760.
                    var screen = Screen.FromControl(sim.panel);
                    feedbackWindow.Left = screen.Bounds.Left + ((screen.Bounds.Width - feedbackWindow.Width) / 2);
                    feedbackWindow.Top = screen.Bounds.Top + ((screen.Bounds.Height - feedbackWindow.Height) / 2);
                    feedbackWindow.ShowDialog();
                    // `ShowDemoPage` is read before `End()` runs, so the decision does not depend
                    // on what `End()` does to the simulation.
                    var showDemoPage = sim.SevereEnd.ShowDemoPage;
                    End();
                    if (showDemoPage)
                    {
                        ShowDemoPage();
                    }

                    // The timer is restarted after the end sequence so later ticks resume.
                    blinkTimer.Start();
                }

                //if we are in expert mode, autopause when the user is inactive
                if (Properties.Settings.Default.PauseWhenInactiveExpert &&
                    TimeSinceUserInput.AddSeconds(TIME_USER_INACTIVE) <= DateTime.Now
                    && !UserIsOnABreak && !IsSelfPaused && !sim.timer.Paused)
                {
                    // The flag is set together with the pause, so `ResumeFromSelfPause` knows this
                    // pause was automatic and may lift it. The `!IsSelfPaused` and
                    // `!sim.timer.Paused` conditions stop a second auto-pause from stacking on an
                    // existing pause.
                    IsSelfPaused = true;
                    sim.timer.Pause();
                    routeFeedbackLabel.Text = Loc.Get(98u);
                }

                if (IsSelfPaused)
                {
                    // Flips the pause indicator's colors once per tick, which makes the label
                    // blink at the timer's interval.
                    TogglePauseIndicater(pauseBlinkToggle = !pauseBlinkToggle);
                }

                //Send ping if needed.
                if (sim != null && NetworkManagerServer != null && NetworkManagerServer.ClientCount > 0)
                {
                    // `timeToPing` holds the earliest time for the next ping. After each ping it
                    // is pushed 30 to 45 seconds ahead, chosen by the simulation's random
                    // provider, and pings are sent only while at least one client is connected.
                    if (timeToPing < DateTime.Now)
                    {
                        timeToPing = DateTime.Now.AddSeconds(sim.RandomProvider.Next(30, 45));
                        NetworkManagerServer.SendToAll(new PingPacket());
                    }
                }
            }
        }

        /// <summary>
        /// Opens a language-specific demo web page through the shell, which hands the address to
        /// the system's default handler.
        /// </summary>
        private void ShowDemoPage()
        {
            var proc = new Process
            {
                StartInfo =
                    {
                        FileName = string.Format("http://demo-pages.example/demo/{0}/", Loc.Language),
                        UseShellExecute = true,
                        RedirectStandardOutput = false,
                        Arguments = ""
                    }
            };
            proc.Start();
        }

        private void catenaryOverviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                CatenaryOverviewForm.Show();
                CatenaryOverviewForm.BringToFront();
                return;
            }

            MessageBox.Show(localization.Get(60u), localization.Get(62u), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Shows the text accumulated in the schedule's `prespawnDebug` in a new plain text window.
        /// </summary>
        private void prespawnLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var debugWindow = new GenericTextWindow();
            debugWindow.Text = "Prespawn Log";
            debugWindow.mainText.Text = sim.schedule.prespawnDebug.ToString();
            debugWindow.Show();
        }

        private void steamWhistleTestToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void timer_onTimeChange(object sender, TimeChangeEventArgs e)
        {
        }

        private void communicationsToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void conversationsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs `schedule.AnalyzeConflicts` once, when the item is clicked, and shows the returned
        /// text. The window does not refresh afterwards.
        /// </summary>
        private void analyzeConflictsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var debugWindow = new GenericTextWindow();
            debugWindow.Text = "Timetable Conflict Analysis";
            debugWindow.mainText.Text = sim.schedule.AnalyzeConflicts();
            debugWindow.Show();
        }

        private void menuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
        }

        private void volumeLabel_Click(object sender, EventArgs e)
        {
            EditVolume();
        }

        /// <summary>
        /// Opens the volume dialog, saves the chosen volume to settings, and applies it to the
        /// audio outputs. Any exception is swallowed, so a failure leaves the volume as it was.
        /// </summary>
        private void EditVolume()
        {
            try
            {
                // System border and caption sizes are used to place the dialog relative to the
                // window's client area, just inside the left border.
                var bSize = SystemInformation.VerticalResizeBorderThickness;
                var tSize = SystemInformation.CaptionHeight;
                var rSize = SystemInformation.HorizontalResizeBorderThickness;
                using (var volume = new Volume(Properties.Settings.Default.Volume))
                {
                    // The dialog's bottom edge is lined up with the top of the status strip. Y is
                    // the window top plus caption height plus the strip's top, minus the dialog's
                    // client height, then adjusted by one border width and one pixel.
                    volume.Location = new Point(Left + bSize + 1,
                        (Top + tSize + statusStrip1.Top - volume.ClientSize.Height + rSize) - 1);
                    volume.ShowDialog();
                    // The value is read after the modal dialog closes and saved right away, so it
                    // persists even when no simulation is running.
                    Properties.Settings.Default.Volume = volume.Vol;
                    settingsSaver.Save();
                }

                // The volume is applied to the sound manager, the mp3 player and the coworker
                // sounds only while a simulation exists; otherwise only the stored setting
                // changes.
                if (sim != null)
                {
                    sim.soundManager.Volume = Properties.Settings.Default.Volume;
                    mp3Player.Volume = Properties.Settings.Default.Volume;
                    CoworkerSounds.Volume = Properties.Settings.Default.Volume;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each time the Simulation menu opens, Save and Save As are enabled only if the simulation
        /// allows saving and no save is running in the background. With no simulation loaded, both
        /// keep their previous state.
        /// </summary>
        private void simulationToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            //enable or disable save items

            if (sim != null)
            {
                if (sim.CanSave && !saveWorker.IsBusy)
                {
                    saveAsToolStripMenuItem.Enabled = true;
                    saveToolStripMenuItem.Enabled = true;
                }
                else
                {
                    saveAsToolStripMenuItem.Enabled = false;
                    saveToolStripMenuItem.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Passes the comm system object itself to the debug viewer, not an array snapshot.
        /// </summary>
        private void commSystemToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var debugViewer = new DebugViewer(sim.commSystem, "Comm System");
            debugViewer.Show();
        }

        /// <summary>
        /// Runs two independent blink sequences and the autosave check. Each sequence is dormant
        /// while its target time is `DateTime.MaxValue`, and it starts once that target is set to a
        /// time that has already passed.
        /// </summary>
        private void saveBlinkTimer_Tick(object sender, EventArgs e)
        {
            if (sim != null)
            {
                //manage last saved indicator
                if (saveBlinkTimeTarget < DateTime.Now)
                {
                    // Each step advances the counter and schedules the next step 200 ms later.
                    // Since this only runs on a tick, a step actually happens on the first tick at
                    // or after that time.
                    if (currentSaveBlinks < numSaveBlinks)
                    {
                        currentSaveBlinks++;
                        saveBlinkTimeTarget = DateTime.Now.AddMilliseconds(200);
                        // The indicator is on for even counts. With `numSaveBlinks` = 4, the steps
                        // go off, on, off, on, and the fifth expiry takes the reset branch.
                        ToggleLastSavedIndicator(currentSaveBlinks % 2 == 0);
                    }
                    else
                    {
                        // The reset puts the counter back to zero, parks the target at `MaxValue`
                        // so nothing happens until the next trigger, and leaves the indicator off.
                        currentSaveBlinks = 0;
                        saveBlinkTimeTarget = DateTime.MaxValue;
                        ToggleLastSavedIndicator(false);
                    }
                }

                //manage message blink indicator
                if (messageBlinkTimeTarget < DateTime.Now)
                {
                    if (currentMessageBlinks < numMessageBlinks)
                    {
                        currentMessageBlinks++;
                        messageBlinkTimeTarget = DateTime.Now.AddMilliseconds(200);
                        ToggleMessageIndicator(currentMessageBlinks % 2 == 0);
                    }
                    else
                    {
                        currentMessageBlinks = 0;
                        messageBlinkTimeTarget = DateTime.MaxValue;
                        ToggleMessageIndicator(false);
                    }
                }

                bool userInitiated;
                //manage autosave time
                if (Properties.Settings.Default.Autosave && AutoSaveTime < DateTime.Now
                                                         && sim.CanSave && !saveWorker.IsBusy)
                {
                    // Autosave passes false by reference, marking the save as not started by the
                    // user. It runs only when autosave is enabled, its time has passed, saving is
                    // allowed and no save is already running.
                    userInitiated = false;
                    SaveSimulation(ref userInitiated);
                }
            }
        }

        /// <summary>
        /// On shows the last-saved labels in inverted system colors; off restores the normal
        /// control colors. Both labels are always given the same pair.
        /// </summary>
        private void ToggleLastSavedIndicator(bool indicateOn)
        {
            if (indicateOn)
            {
                lastSavedToolStripLabel.ForeColor = Compositing.Operations.Inverted(SystemColors.ControlText);
                lastSavedToolStripLabel.BackColor = Compositing.Operations.Inverted(SystemColors.Control);
                lastSavedLabel.ForeColor = lastSavedToolStripLabel.ForeColor;
                lastSavedLabel.BackColor = lastSavedToolStripLabel.BackColor;
            }
            else
            {
                lastSavedToolStripLabel.ForeColor = SystemColors.ControlText;
                lastSavedToolStripLabel.BackColor = SystemColors.Control;
                lastSavedLabel.ForeColor = lastSavedToolStripLabel.ForeColor;
                lastSavedLabel.BackColor = lastSavedToolStripLabel.BackColor;
            }
        }

        /// <summary>
        /// The message label alternates between yellow on black and black on yellow.
        /// </summary>
        private void ToggleMessageIndicator(bool indicateOn)
        {
            if (indicateOn)
            {
                routeFeedbackLabel.ForeColor = Color.Yellow;
                routeFeedbackLabel.BackColor = Color.Black;
            }
            else
            {
                routeFeedbackLabel.ForeColor = Color.Black;
                routeFeedbackLabel.BackColor = Color.Yellow;
            }
        }

        /// <summary>
        /// The pause indicator uses the same label as message feedback, alternating red on black
        /// with black on red. `blinkTimer_Tick` drives the alternation.
        /// </summary>
        private void TogglePauseIndicater(bool indicateOn)
        {
            if (indicateOn)
            {
                routeFeedbackLabel.ForeColor = Color.Red;
                routeFeedbackLabel.BackColor = Color.Black;
            }
            else
            {
                routeFeedbackLabel.ForeColor = Color.Black;
                routeFeedbackLabel.BackColor = Color.Red;
            }
        }

        /// <summary>
        /// Opens a new vector panel bound to the current simulation; without a simulation the click
        /// does nothing.
        /// </summary>
        private void prototypeVectorLayoutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                var vp = new RenviRen.VectorUI.VectorPanel(sim);
                vp.Show();
            }
        }

        /// <summary>
        /// Rebuilds the Help menu each time it opens, so it shows the current product name, license
        /// state and log file state.
        /// </summary>
        private void helpToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // The product name is read from the running assembly's version resource and inserted
            // into the About text through the PROGRAMNAME macro.
            var appName = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductName;
            aboutToolStripMenuItem.Text = Loc.Get(97u,
                StringHelper.Macro("PROGRAMNAME", appName));

            // The license-entry item is always hidden here, so the visibility of Check for Updates
            // alone decides the separator below.
            enterLicenseKeyToolStripMenuItem.Visible = false;

            // Check for Updates is shown only when `ValidateKey` has accepted a license.
            checkForUpdatesToolStripMenuItem.Visible = keyValidated;

            // The separator is hidden when both items above it are hidden. This method never sets
            // it visible again.
            if (!checkForUpdatesToolStripMenuItem.Visible && !enterLicenseKeyToolStripMenuItem.Visible)
            {
                splitter2.Visible = false;
            }

            // View Sim Log appears only if a log path is set and the file exists at the moment the
            // menu opens.
            if (!string.IsNullOrEmpty(CurrentSimLog) && File.Exists(CurrentSimLog))
            {
                viewSimLogToolStripMenuItem.Visible = true;
            }
            else
            {
                viewSimLogToolStripMenuItem.Visible = false;
            }
        }

        /// <summary>
        /// Returns true only if the file exists and is at least `size` bytes long. A missing file,
        /// a shorter file, or an exception while checking all give false.
        /// </summary>
        private static bool FileItegrity(string path, long size)
        {
            var fi = new FileInfo(path);
            var retValue = false;
            try
            {
                if (fi.Exists)
                {
                    if (fi.Length >= size)
                    {
                        retValue = true;
                    }
                }
            }
            catch
            {
            }

            return retValue;
        }

        private void prototypeSpeecGaugeToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void closeToolStripMenuItem1_Click(object sender, EventArgs e)
        {
        }

        private void breakToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void repairToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void openToolStripMenuItem1_Click(object sender, EventArgs e)
        {
        }

        private void closeToolStripMenuItem2_Click(object sender, EventArgs e)
        {
        }

        private void crossingControlsToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Like the other single-window items, the train descriptor overview window is shown and
        /// raised only while a simulation exists.
        /// </summary>
        private void trainDescriptorOverviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                DescriptorOverview.Show();
                DescriptorOverview.BringToFront();
                return;
            }

            MessageBox.Show(localization.Get(60u), localization.Get(62u), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Lists the simulation's crossings in a debug viewer.
        /// </summary>
        private void rRCrossingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var debugViewer = new DebugViewer(sim.crossings.ToArray(), "RR Crossings");
            debugViewer.Show();
        }

        /// <summary>
        /// Opens a new free-shunting test window bound to the current simulation each time the item
        /// is clicked.
        /// </summary>
        private void freeShuntingTestingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var fsMain = new FreeShuntTest(sim);
            fsMain.Show();
        }
    }
}
