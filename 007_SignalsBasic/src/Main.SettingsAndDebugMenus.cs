/*
 * Menu, settings and debug commands for the main simulator window. Many handlers first check that
 * a simulation (`sim`) is loaded. If so, they show and raise a window held by the form or the
 * simulation; if not, they show a localized message. The drop-down opening handlers reset item
 * visibility from the current simulation state each time a menu opens. Break handling stops or
 * slows the simulation, runs a break dialog and resets the urine meter. Debug handlers do one of
 * three things: wrap simulation collections in DebugViewer windows, jump the simulation clock, or
 * export data to the clipboard or to files.
 */
namespace Signals_Basic
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Drawing.Printing;
    using System.Resources;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using System.Text;
    using System.Windows.Forms;
    using Common;
    using Common.SDLDrawing;
    using Common.UI;
    using Common.UI.Timetable;
    using RenviRen;
    using RenviRen.Interlocking;
    using RenviRen.Interlocking.RouteSearching;
    using RenviRen.Simulation;
    using RenviRen.Signalling;
    using RenviRen.Track;
    using Signals_Basic.Design;
    using Signals_Basic.Forms;
    using Signals_Basic.Properties;
    using SevenByFiveDisplay = Common.UI.SevenByFiveDisplay;

    public partial class Main : Form
    {

        /// <summary>
        /// Starts a user break, but only while a simulation exists and its timer is running. The
        /// BreaksPauseSim setting picks between two modes. In the first, the simulation is paused
        /// behind a plain message box. In the second, the simulation keeps running at normal speed
        /// while a timed break dialog decides what happens to the dispatcher.
        /// </summary>
        private void ToiletTime()
        {
            if (this.sim != null && !this.sim.timer.Paused)
            {
                if (Signals_Basic.Properties.Settings.Default.BreaksPauseSim)
                {
                    // Pause comes before the message box, so no simulation time passes while the
                    // message is on screen. UserIsOnABreak marks the break for as long as the box
                    // stays open.
                    this.sim.Pause();
                    this.UserIsOnABreak = true;
                    if (MessageBox.Show(Loc.Get(2026u), "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk) == DialogResult.OK)
                    {
                        if (Signals_Basic.Properties.Settings.Default.BreaksPlaySound)
                        {
                            // A failure to play the sound is swallowed, so the meter reset and the
                            // timer restart below still happen.
                            try
                            {
                                this.mp3Player.Play(this.toiletSoundPath);
                            }
                            catch
                            {
                            }
                        }
                        this.urineMeter.Reset();
                    }
                    this.UserIsOnABreak = false;
                    // The clock is restarted with timer.Start rather than through sim, which
                    // mirrors the sim.Pause call above.
                    this.sim.timer.Start();
                }
                else
                {
                    this.UserIsOnABreak = true;
                    // The urine timer is stopped for the length of the dialog and started again
                    // after it closes, so the meter cannot fire another break while this one is
                    // shown.
                    this.peepeeTimer.Stop();
                    // The simulation is set to real-time speed for the break. The multiplier is
                    // not put back in this method.
                    this.sim.timer.SpeedMultiplier = 1.0;
                    // BreaksLength is in minutes: 600,000,000 ticks of 100 ns make 60 seconds. For
                    // example, 5 gives 3,000,000,000 ticks, which is 5 minutes. The cast to long
                    // drops any fraction of a tick.
                    long ticks = (long)(Signals_Basic.Properties.Settings.Default.BreaksLength * 600000000.0);
                    TimeSpan breakLength = new TimeSpan(ticks);
                    using (BreakTimerForm btf = new BreakTimerForm(breakLength, this.urineMeter.IsFull))
                    {
                        Screen formScreen = Screen.FromRectangle(this.Bounds);
                        // Centres the dialog vertically on the monitor that holds the main window.
                        // For example, a 1080-pixel screen and a 400-pixel form give (1080 - 400)
                        // / 2 = 340, which is then offset by the working area's top. Math.Abs
                        // keeps the offset positive even when the form is taller than the screen.
                        btf.Top = Math.Abs(btf.Height - formScreen.Bounds.Height) / 2 + formScreen.WorkingArea.Top;
                        btf.Left = Math.Abs(btf.Width - formScreen.Bounds.Width) / 2 + formScreen.WorkingArea.Left;
                        btf.TopMost = true;
                        // Cancel and Abort both count as an accident, and Abort also shows the
                        // toilet paper form. OK only resets the meter. Any other result leaves the
                        // meter unchanged.
                        switch (btf.ShowDialog())
                        {
                            case DialogResult.Cancel:
                                {
                                    this.sim.DispatcherHasBathroomAccident();
                                    this.urineMeter.Reset();
                                    break;
                                }
                            case DialogResult.OK:
                                {
                                    this.urineMeter.Reset();
                                    break;
                                }
                            case DialogResult.Abort:
                                {
                                    this.sim.DispatcherHasBathroomAccident();
                                    this.urineMeter.Reset();
                                    using (ToiletPaperForm tpf = new ToiletPaperForm())
                                    {
                                        tpf.ShowDialog();
                                    }
                                    break;
                                }
                        }
                    }
                    // Runs after any dialog result, so the urine timer always resumes and the
                    // break flag is cleared.
                    this.peepeeTimer.Start();
                    this.UserIsOnABreak = false;
                }
            }
        }


        private void callRedCapToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // Exists is checked first so the indexer is only used for a red cap that is
            // registered.
            if (this.sim != null && this.sim.RedCaps.Exists("Hengelo"))
                this.sim.RedCaps["Hengelo"].Call();
        }

        private void MPStateLabel_Click(object sender, EventArgs e)
        {
            ShowMultiPlayerStatus();
        }

        private void salaryLabel_Click(object sender, EventArgs e)
        {
            ShowSalaryWindow();
        }

        /// <summary>
        /// Asks non-administrators whether to go on before opening the key form. Administrators go
        /// straight to it.
        /// </summary>
        private void enterLicenseKeyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);

            if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                // Answering No cancels key entry. Only Yes reaches BeginKeyInsertion.
                if (MessageBox.Show(
                    Loc.Get(2052u) + "\r\n\r\n"
                    + Loc.Get(2053u),
                    Loc.Get(2054u),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Asterisk) == DialogResult.Yes)
                {
                    BeginKeyInsertion();
                }
            }
            else
            {
                BeginKeyInsertion();
            }
        }

        private void BeginKeyInsertion()
        {
            // The form is shown modally and disposed when it closes, because of the using block.
            using (InsertLicenseKeyForm keyForm = new InsertLicenseKeyForm(this))
            {
                keyForm.Location = Common.Helpers.ScreenHelper.CenterScreen(this, keyForm);
                keyForm.ShowDialog();
            }
        }

        private void settingsToolStripMenuItem1_Click_1(object sender, EventArgs e)
        {
            ShowSettings(false);
        }

        /// <summary>
        /// Runs each time the View menu opens, so visibility follows the current simulation and
        /// plugin state.
        /// </summary>
        private void viewToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            bool visible = false;

            this.magnifierToolStripMenuItem.Visible = false;
            this.genericPanelToolStripMenuItem.Visible = false;
            this.bridgeScheduleToolStripItem.Visible = false;
            this.trainDescriptorOverviewToolStripMenuItem.Visible = false;
            if (this.sim != null && this.sim.TrainingMode)
            {
                // Speedometers are offered only in training mode. Without a simulation they stay
                // hidden.
                visible = true;
            }
            // This only ever sets the timetable plugin item to visible. Nothing in this handler
            // hides it again.
            if (this.sim != null && TimeTablePlugin != null && TimeTablePlugin.UserInterface != null)
            {
                this.timetablePluginToolStripMenuItem.Visible = true;
            }
            this.speedometersToolStripMenuItem.Visible = visible;
            
            if (this.sim != null && this.sim.Neighbours != null && this.sim.Neighbours.Count > 0)
            {
                neighbouringDispatchersToolStripMenuItem.Visible = true;
            }
            else
            {
                neighbouringDispatchersToolStripMenuItem.Visible = false;
            }
            
            if (this.sim == null)
            {
                catenaryOverviewToolStripMenuItem.Visible = false;
            }
            else
            {
                // The catenary overview needs more than one catenary group. With a single group it
                // stays hidden.
                if (this.sim.catenaryGroups.Count > 1)
                {
                    catenaryOverviewToolStripMenuItem.Visible = true;
                }
                else
                {
                    catenaryOverviewToolStripMenuItem.Visible = false;
                }
            }

            // These items are hidden every time the menu opens, whatever the simulation state.
            this.cTAUnitsToolStripMenuItem.Visible = false;
            this.numberEntryToolStripMenuItem.Visible = false;
            this.platformsToolStripMenuItem.Visible = false;
            this.darkTerritoryToolStripMenuItem.Visible = false;
            this.printedTimetableToolStripMenuItem.Visible = false;
        }

        private void timeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Shows the time panel if a simulation is loaded; otherwise shows the localized
            // message and returns. Calling Show and then BringToFront also raises a panel that is
            // already open behind other windows.
            if (this.sim == null) { MessageBox.Show(localization.Get(60u), localization.Get(62u), MessageBoxButtons.OK, MessageBoxIcon.Asterisk); return; }
            this.sim.timePanel.Show();
            this.sim.timePanel.BringToFront();
        }

        private void timetablePluginToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.sim != null && TimeTablePlugin != null && TimeTablePlugin.UserInterface != null)
            {
                TimeTablePlugin.UserInterface.Show();
                TimeTablePlugin.UserInterface.BringToFront();
            }
        }

        public static string GetUserDir()
        {
            // The user folder is Documents\Beldanor\<product name>. A failure to create it is
            // ignored and the path is still returned, so callers must cope with a folder that does
            // not exist.
            string localFolder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Beldanor"),
                Application.ProductName);
            try
            {
                if (!Directory.Exists(localFolder)) Directory.CreateDirectory(localFolder);
            }
            catch
            {
            }
            return localFolder;
        }

        private void resetWindowsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            OrganizeWindowsSafeModeGermanLayout();
        }

        private void telerailToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        FormWindowState PluginWindowState
        {
            get;
            set;
        }

        /// <summary>
        /// When the main window is minimized, a timetable plugin window that is a separate
        /// top-level window is minimized as well. The plugin's previous state is saved in
        /// PluginWindowState. MDI children are skipped because they already minimize with their
        /// parent.
        /// </summary>
        private void Main_Resize(object sender, EventArgs e)
        {
            if (this.WindowState == FormWindowState.Minimized)
            {
                if (TimeTablePlugin != null && TimeTablePlugin.UserInterface != null && !TimeTablePlugin.UserInterface.IsMdiChild)
                {
                    this.PluginWindowState = TimeTablePlugin.UserInterface.WindowState;
                    TimeTablePlugin.UserInterface.WindowState = FormWindowState.Minimized;
                }
            }
        }

        private void Main_MdiChildActivate(object sender, EventArgs e)
        {

        }

        private void timetableViewerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.sim != null)
            {
                TimeTableViewer.Show();
                TimeTableViewer.BringToFront();
            }
            else
            {
                MessageBox.Show(
                    Loc.Get(2003u, "This menu item is available when the simulation is running."),
                    "",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Copies the current simulation log to a temporary .txt file and opens the copy with the
        /// program Windows associates with that extension.
        /// </summary>
        private void viewSimLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string tempFile = System.IO.Path.GetRandomFileName();
            // GetRandomFileName returns an 8.3 name; removing the last three characters keeps the
            // dot and swaps the extension for "txt". For example, "abcdefgh.ijk" becomes
            // "abcdefgh.txt".
            tempFile = tempFile.Remove(tempFile.Length - 3) + "txt";
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), tempFile);
            bool copied = false;
            try
            {
                // The log is copied rather than opened directly, so the viewer gets a snapshot of
                // it. If the copy fails, nothing is opened.
                File.Copy(this.CurrentSimLog, path);
                copied = true;
            }
            catch (Exception)
            {
            }
            if (copied)
            {
                using (Process txtViewer = new Process())
                {
                    txtViewer.StartInfo.FileName = path;
                    // Start uses the file path itself as the program to run, so Windows opens the
                    // file with the associated viewer.
                    txtViewer.Start();
                }
            }
        }

        void ShowCurrentUser()
        {
            MessageBox.Show(
                string.Format("You are working with Username : {0}", WindowsIdentity.GetCurrent().Name),
                "Logon Information",
                MessageBoxButtons.OK,
                MessageBoxIcon.Asterisk);
        }


        /// <summary>
        /// Opens the update dialog modally. It uses the same administrator check as license key
        /// entry: non-administrators must first answer Yes.
        /// </summary>
        internal void BeginOpUpdate()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);

            if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                if (MessageBox.Show(
                    Loc.Get(2052u) + "\r\n\r\n"
                    + Loc.Get(2053u),
                    Loc.Get(2054u),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Asterisk) == DialogResult.Yes)
                {
                    using (OpUpdates opu = new OpUpdates(this))
                    {
                        opu.ShowDialog();
                    }
                }
            }
            else
            {
                using (OpUpdates opu = new OpUpdates(this))
                {
                    opu.ShowDialog();
                }
            }
        }

        private void routeStuffToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.sim != null)
            {
                // Each click opens another non-modal verifier window; earlier windows are not
                // reused.
                RouteVerifierForm rvf = new RouteVerifierForm(this.sim);
                rvf.Show();
            }
        }

        private void switchBMPDumpToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void bridgeOverviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            BridgeOverview ov = new BridgeOverview(this, this.sim);
            ov.Show();
        }

        private void bridgeScheduleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            BridgeScheduleWindow ov = new BridgeScheduleWindow(this, this.sim);
            ov.Show();
        }

        private void aToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Setting MdiParent makes the test window a child inside the main form.
            Debugging.TestWindowA wind = new Debugging.TestWindowA();
            wind.MdiParent = this;
            wind.Show();
        }

        private void bToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Debugging.TestWindowB wind = new Debugging.TestWindowB();
            wind.MdiParent = this;
            wind.Show();
        }

        private void mFBSignalsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Each DebugViewer handler passes a snapshot array of one simulation collection
            // together with a caption.
            Forms.DebugViewer dvw = new Forms.DebugViewer(this.sim.FootBridgeSignals.ToArray(), "Mid foot bridge signals");
            dvw.Show();
        }

        private void freeShuntingRegionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Forms.DebugViewer dvw = new Forms.DebugViewer(this.sim.FreeShuntRegions.ToArray(), "Free Shunting Regions");
            dvw.Show();
        }

        /// <summary>
        /// Rebuilds the route network from data\networkfile.txt in the folder of the executable. It
        /// then generates routes for signal "170" and writes the route log to a timestamped file in
        /// that same folder.
        /// </summary>
        private void toolStripMenuItem18_Click(object sender, EventArgs e)
        {
            // Element 0 of the command-line arguments is the program path, so this yields the
            // program's folder.
            string network = System.IO.Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]);
            StringBuilder sb = new StringBuilder();

            RouteNetwork rn = new RouteNetwork(this.sim,
                File.ReadAllText(Path.Combine(network, "data\\networkfile.txt")), ref sb);
            rn.GenerateRoutesForSignal("170");

            // "hh" is the hour on a 12-hour clock.
            string fileName = Path.Combine(network, "NetworkLog_" +
                DateTime.Now.ToString("yyyyMMdd-hhmmss") + ".txt");
            File.WriteAllText(fileName, rn.log.ToString());

        }

        private void switchesToolStripMenuItem1_Click(object sender, EventArgs e)
        {

        }

        private void endbuttonsToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void toolStripMenuItem21_Click(object sender, EventArgs e)
        {

        }

        private void allToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void toolStripMenuItem22_Click(object sender, EventArgs e)
        {

        }

        private void rightToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs each time the Manage menu opens. It hides several fixed items and shows items only
        /// when the simulation has data for them.
        /// </summary>
        private void manageToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            this.rRCrossingsToolStripMenuItem1.Visible = false;

            if (this.sim != null && this.sim.Neighbours != null && this.sim.Neighbours.Count > 0)
            {
                neighbouringDispatchersToolStripMenuItem.Visible = true;
            }
            else
            {
                neighbouringDispatchersToolStripMenuItem.Visible = false;
            }

            this.processPlanToolStripMenuItem.Visible = false;
            this.telerailToolStripMenuItem.Visible = false;
            this.commToolStripMenuItem.Visible = false;
            this.toolStripMenuItem17.Visible = false;
            
            if (this.sim == null)
            {
                catenaryControlsToolStripMenuItem1.Visible = false;
            }
            else
            {
                // Catenary controls need at least one entry in the catenary system. The View
                // menu's catenary overview instead needs more than one catenary group.
                if (this.sim.catenarySystem.Count > 0)
                {
                    catenaryControlsToolStripMenuItem1.Visible = true;
                }
                else
                {
                    catenaryControlsToolStripMenuItem1.Visible = false;
                }
            }
            // This item is made visible even without a simulation; its click handler shows the
            // message in that case.
            this.zNP801ToolStripMenuItem.Visible = true;
        }

        private void bridgeScheduleToolStripItem_Click(object sender, EventArgs e)
        {

        }

        private void bridgeEventsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Forms.DebugViewer dvw = new Forms.DebugViewer(this.sim.BridgeSchedule.BridgeEvents.ToArray(), "Bridge Events");
            dvw.Show();
        }

        private void bridgeGroupsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Forms.DebugViewer dvw = new Forms.DebugViewer(this.sim.Bridges.ToArray(), "Bridge Groups");
            dvw.Show();
        }

        private void bridgesToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void spurToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Forms.DebugViewer dvw = new Forms.DebugViewer(this.sim.spurs.ToArray(), "Spurs");
            dvw.Show();
        }

        private void networkStacksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Forms.DebugViewer dvw = new Forms.DebugViewer(this.sim.NetworkStacks.ToArray(), "Network Stacks");
            dvw.Show();

        }

        private void darkTerritoryUIToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void neighboursMenuItem_Click(object sender, EventArgs e)
        {
            Forms.DebugViewer dvw = new Forms.DebugViewer(this.sim.Neighbours.ToArray(), "Neighbours");
            dvw.Show();
        }

        private void neighbouringDispatchersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.sim != null)
            {
                NeighbourDispatchers.Show();
                NeighbourDispatchers.BringToFront();
            }
            else
            {
                MessageBox.Show(localization.Get(60u),
                    localization.Get(62u),
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void processPlanToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ProcessPlan.ProcessPlanForm processes = new ProcessPlan.ProcessPlanForm(this.sim);
            processes.Show();
        }

        private void manualRouteSettingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Forms.ManualRouteForm mnr = new Forms.ManualRouteForm(this.sim);
            mnr.Show();
        }

        /// <summary>
        /// Each time-skip handler moves the simulation clock forward by a fixed amount from its
        /// current time. For example, at 10:00 the hour item syncs to 11:00 and the 23-hour item
        /// syncs to 09:00 the next day.
        /// </summary>
        private void minuteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.sim.timer.Sync(this.sim.timer.Now.AddMinutes(1.0));
        }

        private void minutesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.sim.timer.Sync(this.sim.timer.Now.AddMinutes(10.0));
        }

        private void hourToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.sim.timer.Sync(this.sim.timer.Now.AddMinutes(60.0));
        }

        private void hoursToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.sim.timer.Sync(this.sim.timer.Now.AddHours(6.0));
        }

        private void hoursToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            this.sim.timer.Sync(this.sim.timer.Now.AddHours(12.0));
        }

        private void hoursToolStripMenuItem3_Click(object sender, EventArgs e)
        {
            this.sim.timer.Sync(this.sim.timer.Now.AddHours(23.0));
        }

        private void logicalGroupsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The logical groups are copied out of the dictionary's values into a list, because
            // DebugViewer takes an array. The order is the dictionary's enumeration order.
            List<LogicalGroup> groups = new List<LogicalGroup>();
            foreach (LogicalGroup grp in this.sim.logicalGroups.Values)
                groups.Add(grp);

            Forms.DebugViewer dvw = new Forms.DebugViewer(groups.ToArray(), "Logical Groups");
            dvw.Show();
        }

        private void genericPanelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.sim != null)
            {
                this.GenericPanel.Show();
                this.GenericPanel.BringToFront();
            }
            else
            {
                MessageBox.Show(localization.Get(60u),
                    localization.Get(62u),
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void sDLTestToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SDLTest sdlt = new SDLTest();
            sdlt.TopMost = true;
            sdlt.Show();
        }

        private void consolePanelTestToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Common.UI.ConsoleScreenWindow cw = new Common.UI.ConsoleScreenWindow();
            cw.Show();
        }

        private void groupButtonsToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void groupButtonsToolStripMenuItem1_Click(object sender, EventArgs e)
        {

            if (this.sim != null)
            {
                sim.groupButtonForm.Show();
                sim.groupButtonForm.BringToFront();
            }
            else
            {
                MessageBox.Show(localization.Get(60u),
                    localization.Get(62u),
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void automaticBlocksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DebugViewer dvw = new DebugViewer(this.sim.AutomaticBlocks.ToArray(), "Automatic Blocks");
            dvw.Show();
        }

        private void panelNavigationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.sim != null)
            {
                this.ZoomPresetWindow.Show();
                this.ZoomPresetWindow.BringToFront();
            }
            else
            {
                MessageBox.Show(localization.Get(60u),
                    localization.Get(62u),
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void panelMagnetsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.sim != null)
            {
                // The simulation toggles the magnet manager, so each click switches it between
                // shown and hidden.
                this.sim.TogglePanelMagnetManager();       
            }
            else
            {
                MessageBox.Show(localization.Get(60u),
                    localization.Get(62u),
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Widening runs after the window has been spread over the monitors, so the panel width is
        /// worked out from the new client area.
        /// </summary>
        private void fillMultipleMonitorsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TryFillMultipleMonitors();
            AutosizeTilePanelWidth();
        }

        /// <summary>
        /// Toggles easy clicking in the settings and applies it to the panel at once. IsHitExpert
        /// is the inverse of easy mode.
        /// </summary>
        private void panelEasyMode_Click(object sender, EventArgs e)
        {
            Signals_Basic.Properties.Settings.Default.PanelEasyClickMode = !Signals_Basic.Properties.Settings.Default.PanelEasyClickMode;
            if (this.sim != null && this.sim.tilePanel != null)
            {
                this.sim.TileDisplayGrid.IsHitExpert = !Signals_Basic.Properties.Settings.Default.PanelEasyClickMode;
            }
        }

        /// <summary>
        /// The click handlers toggle settings without changing the checkmarks, so the checkmarks
        /// are refreshed from the settings each time this menu opens.
        /// </summary>
        private void panelToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            this.easyClickingToolStripMenuItem.Checked = Signals_Basic.Properties.Settings.Default.PanelEasyClickMode;
            this.panToolStripMenuItem.Checked = Signals_Basic.Properties.Settings.Default.PanelPanWithCTRL;
        }

        /// <summary>
        /// Toggles whether panning needs CTRL and applies the new value to the panel right away.
        /// </summary>
        private void panToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Signals_Basic.Properties.Settings.Default.PanelPanWithCTRL = !Signals_Basic.Properties.Settings.Default.PanelPanWithCTRL;
            if (this.sim != null && this.sim.tilePanel != null)
            {
                this.sim.TileDisplayGrid.PanningRequiresCTRL = Signals_Basic.Properties.Settings.Default.PanelPanWithCTRL;
            }
        }

        private void autoSizePanelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AutosizeTilePanelWidth();
        }

        /// <summary>
        /// Widens the tile panel until its right edge sits one vertical scroll bar width short of
        /// the form's client edge. For example, a client right edge of 1600, a panel right edge of
        /// 1200 and a 17-pixel scroll bar add 383 pixels. A gap narrower than the scroll bar makes
        /// the change negative.
        /// </summary>
        private void AutosizeTilePanelWidth()
        {
            if (this.sim != null && this.sim.tilePanel != null)
            {
                Rectangle panelBounds = this.sim.tilePanel.Bounds;
                if (panelBounds.Right < this.ClientRectangle.Right)
                {
                    this.sim.tilePanel.Width +=
                        (this.ClientRectangle.Right - this.sim.tilePanel.Bounds.Right) - SystemInformation.VerticalScrollBarWidth;
                }
            }
        }

        /// <summary>
        /// Sets the tile panel to 470 pixels high, but only when its parent is taller than 800
        /// pixels. Otherwise the height stays as it is.
        /// </summary>
        private void AutosizeTilePanelHeight()
        {
            if (this.sim.tilePanel.Parent.Bounds.Height > 800)
            {
                this.sim.tilePanel.Height = 470;
            }
        }

        private void toggleObserverMDIToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ToggleObserverMDI();
        }

        private void numberEntryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.sim != null)
            {
                this.sim.numberEntryForm.Show();
                this.sim.numberEntryForm.BringToFront();
            }
            else
            {
                MessageBox.Show(localization.Get(60u),
                    localization.Get(62u),
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void x5TestToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (Bitmap bmp = new Bitmap(300, 300))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    SevenByFiveDisplay.Render('0', g, new PointF(0, 0), 1, Color.Red);
                }
            }
        }

        private void routeAnalysisToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.sim != null)
            {
                this.sim.DebugAnalyzeRoutes();
            }
            else
            {
                MessageBox.Show("Start simulation first!");
            }
        }

        /// <summary>
        /// If a simulation exists but has no form for this item, the click does nothing and shows
        /// no message.
        /// </summary>
        private void zNP801ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.sim != null)
            {
                if (this.sim.zpn801Form != null)
                {
                    this.sim.zpn801Form.Show();
                    this.sim.zpn801Form.BringToFront();
                }
            }
            else
            {
                MessageBox.Show(localization.Get(60u),
                localization.Get(62u),
                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void getPluginTileDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void tileDataToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void distantSignalsToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Each export handler packages one kind of panel data for a scenario as a string and
        /// places it on the clipboard. Nothing is written to disk.
        /// </summary>
        private void magnetsToXMLMenuItem_Click(object sender, EventArgs e)
        {
            if (this.sim != null)
            {
                string magXML = this.sim.PanelMagnets.PackageMagnetsForScenario();
                Clipboard.SetText(magXML);
            }
        }

        private void collarsToXMLMenuItem_Click(object sender, EventArgs e)
        {
            if (this.sim != null && this.sim.TileDisplayGrid != null)
            {
                string magXML = this.sim.TileDisplayGrid.PackageCollarsForScenario();
                Clipboard.SetText(magXML);
            }
        }

        private void lockedItemsToXMLMenuItem_Click(object sender, EventArgs e)
        {
            if (this.sim != null && this.sim.TileDisplayGrid != null)
            {
                string magXML = this.sim.TileDisplayGrid.PackageLockedItemsForScenario();
                Clipboard.SetText(magXML);
            }
        }

        private void trackDescXMLToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.sim != null && this.sim.TileDisplayGrid != null)
            {
                string magXML = this.sim.PackageTrackDescriptorsForScenario();
                Clipboard.SetText(magXML);
            }
        }

        internal static Icon GetIcon()
        {
            Icon img = ResourcesKKAS.kkas;
            return img;
        }

        internal static Image GetAboutImage()
        {
            Image img = ResourcesKKAS.KKASAbout;
            return img;
        }

        internal static Image GetStartImage()
        {
            Image img = ResourcesKKAS.startscreen_kkas;
            return img;
        }

        /// <summary>
        /// Returns null.
        /// </summary>
        internal static System.Resources.ResourceManager GetResourceManager()
        {
            ResourceManager mgr = null;

            return mgr;
        }

        private void endLineOperationsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EndLineOperations();
        }

        private void zNP801ToolStripMenuItem1_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Draws a test timetable sheet covering one hour from midnight. It holds ten trains at
        /// random minutes from 0 to 58, because Random.Next(59) never returns 59.
        /// </summary>
        private void printedTimetableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DateTime startTime = new DateTime(1, 1, 1, 0, 0, 0);
            DateTime timeTableEndTime = startTime.AddMinutes(60);

            List<TimetableSheetItem> items = new List<TimetableSheetItem>();

            Random r = new Random();
            for (int i = 0; i < 10; i++)
            {
                items.Add(new TimetableSheetItem(startTime.AddMinutes(r.Next(59)), string.Format("Train{0}", i)));
            }

            TimetableSheet sheet = new TimetableSheet(items);
            sheet.ShowPlatforms = true;

            int page1Width = 300;
            int page1Height = 1200;

            // The bitmap is two pixels larger than the page, and drawing starts at (1, 1), which
            // leaves a one-pixel margin on every side.
            using (Bitmap bmp = new Bitmap(page1Width + 2, page1Height + 2))
            {
                using (Graphics g = System.Drawing.Graphics.FromImage(bmp))
                {
                    sheet.DrawToGraphics(g, new RectangleF(1f, 1f, page1Width, page1Height), startTime, timeTableEndTime);
                }
                // The relative path saves the image in the current working directory.
                bmp.Save("testtimetablesheet.png");
            }
        }

        /// <summary>
        /// Writes the simulation's data dump next to the executable. The file name carries a
        /// 24-hour timestamp and the product version, and FileMode.Create overwrites a file that
        /// has the same name.
        /// </summary>
        private void dumpSimDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.sim != null)
            {
                string fileName = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),
                    String.Format("SimData_{0}_{1}.txt",
                    DateTime.Now.ToString("yyyyMMdd_HHmmss"), Application.ProductVersion));

                using (FileStream fs = new FileStream(fileName, FileMode.Create))
                {
                    this.sim.DumpSimData(fs);
                }
            }
        }

        /// <summary>
        /// Asks for the sort order first and then for the printer; cancelling either dialog prints
        /// nothing. Each entry in the schedule's reference list is one page, numbered from 0.
        /// </summary>
        private void printTimetablesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.sim != null)
            {
                using (PrintDialog printDialog = new PrintDialog())
                {
                    printDialog.UseEXDialog = true;
                    printDialog.AllowSomePages = false;
                    printDialog.AllowSelection = false;
                    printDialog.AllowPrintToFile = true;

                    printDialog.PrinterSettings.FromPage = 0;
                    // Page numbers run from 0 to reference.Count - 1, so each schedule reference
                    // is one page. With an empty schedule, ToPage and MaximumPage stay at 0.
                    printDialog.PrinterSettings.ToPage = Math.Max(0, this.sim.schedule.reference.Count - 1);
                    printDialog.PrinterSettings.MinimumPage = 0;
                    printDialog.PrinterSettings.MaximumPage = Math.Max(0, this.sim.schedule.reference.Count - 1);
                    printDialog.PrinterSettings.PrintRange = PrintRange.AllPages;
                    PrintTimetablesForm ptf = new PrintTimetablesForm();
                    if (ptf.ShowDialog() == DialogResult.OK)
                    {
                        // A checked sortByNumber box gives "ByTrainID"; otherwise "BySortingTime"
                        // is used.
                        string sortOrder = "ByTrainID";
                        if (ptf.sortByNumber.Checked)
                        {
                            sortOrder = "ByTrainID";
                        }
                        else
                        {
                            sortOrder = "BySortingTime";
                        }

                        if (printDialog.ShowDialog() == DialogResult.OK)
                        {
                            // The language code is passed in upper case, together with the
                            // schedule references and the chosen sort order.
                            ttPrinter.BeginPrint(printDialog.PrinterSettings, Loc.Language.ToUpper(), this.sim.schedule.reference,  this.sim, sortOrder);
                        }
                    }
                }
            }
        }

        private void CheckBetaValidity()
        {
        }
    }
}
