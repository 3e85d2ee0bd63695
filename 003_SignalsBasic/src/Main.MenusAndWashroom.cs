/*
 * Part of the main window that connects menus, status-bar labels and window messages to the
 * running simulation held in sim. Most handlers check whether sim exists. If it does, they show
 * and raise a tool window, found by a lookup-or-create property or taken from sim. If not, they
 * show the localized message 60 with caption 62. A forms timer fills urineMeter while the
 * simulation runs, and ToiletTime turns a full meter or a click into either a paused-sim prompt or
 * a modal break timer, then resets the meter. The file also enables the multiplayer menu items to
 * match the server state, lays out the main tool windows, prompts before admin-only tasks and
 * releases resources in Main_FormClosed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

using Signals_Basic.Forms;
using Common.Helpers;
using System.Security.Principal;
using System.Media;
using Common.Wrappers;
using RenviRen.Vehicles;

namespace Signals_Basic
{
    public partial class Main : Form
    {
        #region Fields (23) 

        /// <summary>
        /// Win32 message sent to a parent window when a child window is created, destroyed or
        /// clicked. WndProc uses it together with WM_MOUSEACTIVATE to detect user interaction.
        /// </summary>
        private const int WM_PARENTNOTIFY = 0x210;
        /// <summary>
        /// Win32 message sent when an inactive window is clicked with the mouse.
        /// </summary>
        private const int WM_MOUSEACTIVATE = 0x21;
        private ToolStripMenuItem speedometersToolStripMenuItem;
        private ToolStripMenuItem chooseTrainToolStripMenuItem;
        private ToolStripMenuItem beginToolStripMenuItem;
        private ToolStripMenuItem endToolStripMenuItem;
        private ToolStripMenuItem statusToolStripMenuItem;
        private ToolStripMenuItem chatToolStripMenuItem;
        private ToolStripStatusLabel washroomBar;
        /// <summary>
        /// Drives the washroom meter: each tick adds one Interval of elapsed time to urineMeter.
        /// ToiletTime stops and restarts it.
        /// </summary>
        private System.Windows.Forms.Timer peepeeTimer;
        private ToolStripMenuItem timetablePluginToolStripMenuItem;
        private GetVersion version;
        public bool IsCertifiedMultiPlayer;

        public LocalizationAgent localization;
        private Signals_Basic.Forms.UserConsole networkConsoleForm;
        RenviRen.Simulation.Sim sim;
        public Common.Widgets.UrineMeter urineMeter;
        /// <summary>
        /// File path played by mp3Player when a paused-sim break is confirmed. Main_FormClosed
        /// deletes this file.
        /// </summary>
        private string toiletSoundPath;
        private Mp3Player coworkerSounds;
        /// <summary>
        /// Open speedometer windows keyed by the consist they display. Read through
        /// ActiveSpeedometers, which creates the dictionary on first use.
        /// </summary>
        private Dictionary<Consist, Speedometer> activeSpeedometers;
        private Common.Multiplayer.Forms.ChatWindow chatWindow;
        private Common.Network.NetworkManagerServer networkManagerServer;
        private MultiPlayerStatusForm mpStatusForm;
        private Common.Multiplayer.ServerCentral serverCentral;

        private Mp3Player mp3Player;
        #endregion Fields 

        #region Properties (2) 
        public LocalizationAgent Loc
        {
            get { return localization; }
        }
        public string CurrentSimLog
        { get; set; }
        public PluginLoader TimeTablePlugin
        { get; set; }
        #endregion Properties 

        /// <summary>
        /// Launches Update.exe from the folder of the running executable, passing "silent resume".
        /// Any failure, such as a missing executable or an empty argument list, is swallowed, so
        /// the caller gets no indication whether the updater started.
        /// </summary>
        internal static void InitiateUpdateSequence()
        {
            // Element 0 of the command-line arguments is the path of the program itself, so its
            // directory is where Update.exe is looked for.
            String[] approot = System.Environment.GetCommandLineArgs();
            string startPath = "";
            try
            {
                startPath = System.IO.Path.GetDirectoryName(approot[0]);
                Process process = new Process();
                process.StartInfo.FileName = System.IO.Path.Combine(startPath, "Update.exe");
                process.StartInfo.Arguments = "silent resume";
                process.Start();
            }
            catch
            {
            }
        }

        #region MainForms

        /// <summary>
        /// Each window property below follows the same rule: return the already open instance after
        /// restoring it from minimized and raising it, or else construct a new one bound to sim
        /// without showing it.
        /// </summary>
        public Signals_Basic.Forms.CrossingOverview CrossingWindow
        {
            get
            {
                // Application.OpenForms only lists forms that have been shown. Callers therefore
                // run Show() on the first access and then BringToFront() on a second access, which
                // finds the now open form instead of creating another.
                Signals_Basic.Forms.CrossingOverview window = Application.OpenForms.OfType<Signals_Basic.Forms.CrossingOverview>().FirstOrDefault<Signals_Basic.Forms.CrossingOverview>();
                if (window != null)
                {
                    if (window.WindowState == FormWindowState.Minimized)
                        window.WindowState = FormWindowState.Normal;
                    window.BringToFront();
                    return window;
                }

                // The new window is not shown here; the caller's Show() adds it to OpenForms.
                Signals_Basic.Forms.CrossingOverview newWindow = new Signals_Basic.Forms.CrossingOverview(sim);
                return newWindow;
            }
        }
        /// <summary>
        /// Same lookup-or-create pattern, for the platform-announcement form.
        /// </summary>
        public Signals_Basic.Forms.PCAnnounceForm PunchCardWindow
        {
            get
            {
                Signals_Basic.Forms.PCAnnounceForm window = Application.OpenForms.OfType<Signals_Basic.Forms.PCAnnounceForm>().FirstOrDefault<Signals_Basic.Forms.PCAnnounceForm>();
                if (window != null)
                {
                    if (window.WindowState == FormWindowState.Minimized)
                        window.WindowState = FormWindowState.Normal;
                    window.BringToFront();
                    return window;
                }

                Signals_Basic.Forms.PCAnnounceForm newWindow = new Signals_Basic.Forms.PCAnnounceForm(sim);
                return newWindow;
            }
        }
        /// <summary>
        /// Same lookup-or-create pattern. Callers only reach it when the CTA window setting is
        /// enabled.
        /// </summary>
        public Signals_Basic.Forms.CTAForm CTAForm
        {
            get
            {
                Signals_Basic.Forms.CTAForm window = Application.OpenForms.OfType<Signals_Basic.Forms.CTAForm>().FirstOrDefault<Signals_Basic.Forms.CTAForm>();
                if (window != null)
                {
                    if (window.WindowState == FormWindowState.Minimized)
                        window.WindowState = FormWindowState.Normal;
                    window.BringToFront();
                    return window;
                }

                Signals_Basic.Forms.CTAForm newWindow = new Signals_Basic.Forms.CTAForm(sim);
                return newWindow;
            }
        }
        /// <summary>
        /// Same lookup-or-create pattern, for the movement-orders form.
        /// </summary>
        public Signals_Basic.Forms.MovementOrdersForm MovementOrders
        {
            get
            {
                Signals_Basic.Forms.MovementOrdersForm window = Application.OpenForms.OfType<Signals_Basic.Forms.MovementOrdersForm>().FirstOrDefault<Signals_Basic.Forms.MovementOrdersForm>();
                if (window != null)
                {
                    if (window.WindowState == FormWindowState.Minimized)
                        window.WindowState = FormWindowState.Normal;
                    window.BringToFront();
                    return window;
                }

                Signals_Basic.Forms.MovementOrdersForm newWindow = new Signals_Basic.Forms.MovementOrdersForm(sim);
                return newWindow;
            }
        }
        /// <summary>
        /// Same lookup-or-create pattern. Callers only reach it when the catenary expert setting in
        /// sim.Settings is true.
        /// </summary>
        public CatenarySwitchesForm CatenarySwitchesForm
        {
            get
            {
                CatenarySwitchesForm window = Application.OpenForms.OfType<CatenarySwitchesForm>().FirstOrDefault<CatenarySwitchesForm>();
                if (window != null)
                {
                    if (window.WindowState == FormWindowState.Minimized)
                        window.WindowState = FormWindowState.Normal;
                    window.BringToFront();
                    return window;
                }

                CatenarySwitchesForm newWindow = new CatenarySwitchesForm(sim);
                return newWindow;
            }
        }
        /// <summary>
        /// Same lookup-or-create pattern, for the crossing-controls form.
        /// </summary>
        public Signals_Basic.Forms.RRCrossingControls RRCBoxes
        {
            get
            {
                Signals_Basic.Forms.RRCrossingControls window = Application.OpenForms.OfType<Signals_Basic.Forms.RRCrossingControls>().FirstOrDefault<Signals_Basic.Forms.RRCrossingControls>();
                if (window != null)
                {
                    if (window.WindowState == FormWindowState.Minimized)
                        window.WindowState = FormWindowState.Normal;
                    window.BringToFront();
                    return window;
                }

                Signals_Basic.Forms.RRCrossingControls newWindow = new Signals_Basic.Forms.RRCrossingControls(sim);
                return newWindow;
            }
        }
        /// <summary>
        /// Same lookup-or-create pattern, for the technician communication form.
        /// </summary>
        public Signals_Basic.Forms.TechnicianCommForm TechForm
        {
            get
            {
                Signals_Basic.Forms.TechnicianCommForm window = Application.OpenForms.OfType<Signals_Basic.Forms.TechnicianCommForm>().FirstOrDefault<Signals_Basic.Forms.TechnicianCommForm>();
                if (window != null)
                {
                    if (window.WindowState == FormWindowState.Minimized)
                        window.WindowState = FormWindowState.Normal;
                    window.BringToFront();
                    return window;
                }

                Signals_Basic.Forms.TechnicianCommForm newWindow = new Signals_Basic.Forms.TechnicianCommForm(sim);
                return newWindow;
            }
        }
        #endregion MainForms
        #region Timetables

        /// <summary>
        /// The getter uses the lookup-or-create pattern. The setter does not store the assigned
        /// form: any non-null value only raises an open viewer, or creates and shows a fresh one.
        /// </summary>
        public Signals_Basic.Forms.TimeTableViewerForm TimeTableViewer
        {
            get
            {
                Signals_Basic.Forms.TimeTableViewerForm window = Application.OpenForms.OfType<Signals_Basic.Forms.TimeTableViewerForm>().FirstOrDefault<Signals_Basic.Forms.TimeTableViewerForm>();
                if (window != null)
                {
                    if (window.WindowState == FormWindowState.Minimized)
                        window.WindowState = FormWindowState.Normal;
                    window.BringToFront();
                    return window;
                }

                Signals_Basic.Forms.TimeTableViewerForm newWindow = new Signals_Basic.Forms.TimeTableViewerForm(sim);
                return newWindow;
            }
            set
            {
                // Assigning null does nothing.
                if (value == null)
                    return;
                Signals_Basic.Forms.TimeTableViewerForm window = Application.OpenForms.OfType<Signals_Basic.Forms.TimeTableViewerForm>().FirstOrDefault<Signals_Basic.Forms.TimeTableViewerForm>();
                if (window != null)
                {
                    window.BringToFront();
                    return;
                }
                Signals_Basic.Forms.TimeTableViewerForm newWindow = new Signals_Basic.Forms.TimeTableViewerForm(sim);
                newWindow.Show();
            }
        }
        
        #endregion Timetables
        private void rRCrossingViewerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Creates a separate crossing viewer on every click, without checking for one already
            // open.
            Signals_Basic.Forms.RRCrossingViewer viewer = new Signals_Basic.Forms.RRCrossingViewer(sim);
            viewer.Show();
        }

        private void checkForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            BeginOpUpdate();
        }

        private void toolStripMenuItem15_Click(object sender, EventArgs e)
        {
            // Triggers a platform announcement with the fixed code "001".
            sim.PlatformAnnounce("001");
        }

        /// <summary>
        /// The LinkDemand requires callers linking to this override to hold unmanaged-code
        /// permission, as is customary for WndProc overrides.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(
            System.Security.Permissions.SecurityAction.LinkDemand,
            Flags=System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m)
        {
            // Before any simulation exists there is nothing to resume, so messages pass straight
            // through.
            if (sim != null)
            {
                // A mouse activation or a parent notification from a child window counts as user
                // activity and triggers ResumeFromSelfPause. The message is still passed to
                // base.WndProc afterwards, so normal activation is unchanged.
                if (m.Msg == WM_MOUSEACTIVATE || m.Msg == WM_PARENTNOTIFY)
                {
                    ResumeFromSelfPause();
                }
            }
            
            base.WndProc(ref m);
        }
        private void viewNetworkLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The console form is only shown if it was created elsewhere; a null field makes the
            // menu item do nothing.
            if (networkConsoleForm != null)
            {
                networkConsoleForm.Show();
            }
        }

        private void punchCardReaderToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void commToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                // TechForm is read twice: the first read creates and shows the form, the second
                // finds it in OpenForms and raises it.
                TechForm.Show();
                TechForm.BringToFront();
                return;
            }

            MessageBox.Show(localization.Get(60),
                localization.Get(62),
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);

        }

        private void platformAnnouncementsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                PunchCardWindow.Show();
                PunchCardWindow.BringToFront();
                return;
            }
            MessageBox.Show(localization.Get(60),
                localization.Get(62),
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);

        }

        private void rRCrossingsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                RRCBoxes.Show();
                RRCBoxes.BringToFront();
                return;
            }
            MessageBox.Show(localization.Get(60),
                localization.Get(62),
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);

        }

        private void catenaryControlsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                // The cast assumes the CATENARYEXPERT entry holds a boolean. If the expert option
                // is off, the user gets a localized explanation instead of the window.
                if ((bool)sim.Settings["CATENARYEXPERT"])
                {
                    this.CatenarySwitchesForm.Show();
                    this.CatenarySwitchesForm.BringToFront();
                    return;
                }
                else
                {
                    MessageBox.Show(localization.Get(2002, "Catenary Connectors are only available if the Expert Option is activated."), "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
            }
            MessageBox.Show(localization.Get(60),
                localization.Get(62),
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);

        }

        private void conversationsToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                // transForm is owned by sim and is shown directly rather than through a lookup
                // property.
                sim.transForm.Show();
                sim.transForm.BringToFront();
                return;
            }
            MessageBox.Show(localization.Get(60),
                localization.Get(62),
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        private void communicationsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                // Uses the location form owned by sim, shown and raised like the other tool
                // windows.
                sim.hglLocationForm.Show();
                sim.hglLocationForm.BringToFront();
                return;
            }
            MessageBox.Show(localization.Get(60),
                localization.Get(62),
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);

        }

        private void movementOrdersToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                MovementOrders.Show();
                MovementOrders.BringToFront();
                return;
            }
            MessageBox.Show(localization.Get(60),
                localization.Get(62),
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);

        }

        #region Speedometers

        /// <summary>
        /// Lazily creates the dictionary, so the getter never returns null.
        /// </summary>
        public Dictionary<Consist, Speedometer> ActiveSpeedometers 
        {
            get 
            {
                if (activeSpeedometers == null)
                {
                    activeSpeedometers = new Dictionary<Consist, Speedometer>();
                }

                return activeSpeedometers;
            }
        }

        private void speedometersToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Keeps ActiveSpeedometers in step with open windows: when a speedometer closes, its entry
        /// is disposed and removed. A later request for the same train then creates a fresh window.
        /// </summary>
        void speedo_FormClosed(object sender, FormClosedEventArgs e)
        {
            Speedometer speedo = sender as Speedometer;
            
            if (speedo != null)
            {
                // The lookup uses the consist the speedometer reports, which must be the same key
                // used when it was added in chooseTrainToolStripMenuItem_Click.
                if (ActiveSpeedometers.ContainsKey(speedo.ShownTrain))
                {
                    Consist consist = speedo.ShownTrain;
                    ActiveSpeedometers[consist].Dispose();

                    ActiveSpeedometers.Remove(consist);
                }
            }
        }

        private void chooseTrainToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Rebuilds the submenu each time it opens. The cleared list gets the fixed "choose train"
        /// item back first, then one item per open speedometer, titled with that window's caption.
        /// </summary>
        private void speedometersToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            speedometersToolStripMenuItem.DropDownItems.Clear();

            speedometersToolStripMenuItem.DropDownItems.Add(chooseTrainToolStripMenuItem);

            foreach (Speedometer speedo in ActiveSpeedometers.Values)
            {
                ToolStripMenuItem tsmi = new ToolStripMenuItem(speedo.Text);
                tsmi.Click += new EventHandler(item_Click);
                // The Tag carries the speedometer window so item_Click can find it without a
                // lookup.
                tsmi.Tag = speedo;
                speedometersToolStripMenuItem.DropDownItems.Add(tsmi);
            }
        }


        /// <summary>
        /// Raises the speedometer stored in the clicked item's Tag. Clicks from items without a
        /// speedometer tag are ignored.
        /// </summary>
        void item_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
            if (tsmi != null)
            {
                if (tsmi.Tag is Speedometer)
                {
                    Speedometer Item = tsmi.Tag as Speedometer;
                    if (Item != null)
                    {
                        Item.Show();
                        Item.BringToFront();
                    }
                }
                
            }
        }
        /// <summary>
        /// Lets the user pick a consist from a snapshot of sim.consistList. Each train gets at most
        /// one speedometer: a second choice of the same train raises the existing window instead of
        /// creating a duplicate.
        /// </summary>
        private void chooseTrainToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                using (TrainSelectorForm selector = new TrainSelectorForm(sim.consistList.ToArray()))
                {
                    if(selector.ShowDialog() == DialogResult.OK)
                    {
                        if (!ActiveSpeedometers.ContainsKey(selector.SelectedTrain))
                        {
                            Speedometer speedo = new Speedometer(sim, selector.SelectedTrain);
                            // The speedometer becomes an MDI child of this window, so it is also
                            // subject to CascadeNonImportantMDIChildren.
                            speedo.MdiParent = this;
                            // Hooks the close handler so the dictionary entry is removed when the
                            // window closes.
                            speedo.FormClosed += new FormClosedEventHandler(speedo_FormClosed);
                            speedo.Show();
                            ActiveSpeedometers.Add(selector.SelectedTrain, speedo);
                        }
                        else
                        {
                            ActiveSpeedometers[selector.SelectedTrain].Show();
                            ActiveSpeedometers[selector.SelectedTrain].BringToFront();
                        }
                        
                    }
                }
                return;
            }
            MessageBox.Show(localization.Get(60),
                localization.Get(62),
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        #endregion Speedometers

        private void crossingOverviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                // The cast assumes the CROSSINGWINDOWEXPERT entry holds a boolean.
                if ((bool)sim.Settings["CROSSINGWINDOWEXPERT"])
                {
                    CrossingWindow.Show();
                    CrossingWindow.BringToFront();
                    return;
                }
                else
                {
                    MessageBox.Show(localization.Get(2025, "RR Crossing information is only available if the Expert Option is activated."), "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
            }
            MessageBox.Show(localization.Get(60),
                localization.Get(62),
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        private void cTAUnitsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                // Unlike the catenary and crossing items, this gate reads the application setting
                // CTAWindowEnabled rather than sim.Settings.
                if (Properties.Settings.Default.CTAWindowEnabled)
                {
                    CTAForm.Show();
                    CTAForm.BringToFront();
                    return;
                }
                else
                {
                    MessageBox.Show(localization.Get(2042, "CTA Units are only available if the Expert Option is activated."), "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
            }
            MessageBox.Show(localization.Get(60),
                localization.Get(62),
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        /// <summary>
        /// Releases resources on shutdown. File deletion and disposal of version are wrapped so a
        /// missing path or a disposal error cannot stop the remaining cleanup.
        /// </summary>
        private void Main_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (networkConsoleForm != null)
            {
                if (!networkConsoleForm.IsDisposed)
                {
                    networkConsoleForm.Dispose();
                }
            }

            try
            {
                // A null or missing path either throws or does nothing, and any exception is
                // swallowed.
                File.Delete(toiletSoundPath);
            }
            catch { }

            if (version != null)
            {
                try
                {
                    version.Dispose();
                }
                catch { }
            }

            mp3Player.Dispose();

            if (coworkerSounds != null)
            {
                coworkerSounds.Dispose();
            }

            if (serverCentral != null)
            {
                serverCentral.Dispose();
            }
        }

        /// <summary>
        /// Sets the four multiplayer items from the current state. Without a simulation all are
        /// disabled. With an active server only Begin is disabled. Otherwise only Begin is enabled.
        /// </summary>
        private void multiplayerToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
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
            // Both a server object and a simulation are required before disconnecting.
            if (NetworkManagerServer != null && sim != null)
            {
                DisconnectMultiplayer();
            }
        }

        private void chatToolStripMenuItem_Click(object sender, EventArgs e)
        {
            chatWindow.Show();
            chatWindow.BringToFront();
        }

        /// <summary>
        /// Only runs when breaks are enabled. Time is added while the simulation runs, or while a
        /// break is in progress even though the sim is paused. Example: an Interval of 1000 ms
        /// gives 1000 × 10,000 = 10,000,000 ticks, which is one second added per tick.
        /// </summary>
        private void peepeeTimer_Tick(object sender, EventArgs e)
        {
            if (sim != null && Properties.Settings.Default.BreaksEnable)
            {
                if (!sim.timer.Paused || UserIsOnABreak)
                {
                    urineMeter.Add(new TimeSpan(peepeeTimer.Interval * TimeSpan.TicksPerMillisecond));
                    // The previous bitmap is disposed before it is replaced, so each tick does not
                    // leave an undisposed image behind.
                    if (washroomBar.Image != null)
                        washroomBar.Image.Dispose();
                    washroomBar.Image = urineMeter.GetImage();
                }
            }
        }

        /// <summary>
        /// Redraws the washroom bar after the meter is reset, but only while a simulation exists.
        /// </summary>
        private void urineMeter_onReset()
        {
            if (sim != null)
            {
                if (washroomBar.Image != null)
                    washroomBar.Image.Dispose();
                washroomBar.Image = urineMeter.GetImage();
                washroomBar.Invalidate();
            }
        }

        /// <summary>
        /// Refreshes the bar to show the current meter level, then starts the break flow.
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
            ToiletTime();
        }
        /// <summary>
        /// True while a break is being handled. peepeeTimer_Tick reads it to keep counting even
        /// though the simulation is paused.
        /// </summary>
        bool UserIsOnABreak { get; set; }

        /// <summary>
        /// Two break styles, chosen by BreaksPauseSim. Either pause the sim and wait for a message
        /// box, or keep the sim running at normal speed behind a modal break timer. Nothing happens
        /// when no sim exists or the sim timer is already paused, which also prevents a second
        /// break from starting during the first.
        /// </summary>
        private void ToiletTime()
        {
            if (sim != null && !sim.timer.Paused)
            {
                if (Properties.Settings.Default.BreaksPauseSim)
                {
                    sim.Pause();
                    UserIsOnABreak = true;

                    // A forms timer keeps firing while this modal box is open. Because
                    // UserIsOnABreak is set, the tick handler keeps adding time to the meter until
                    // it is reset.
                    DialogResult result = MessageBox.Show(Loc.Get(2026), "", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    if (result == DialogResult.OK)
                    {
                        if (Properties.Settings.Default.BreaksPlaySound)
                        {
                            try
                            {
                                mp3Player.Play(toiletSoundPath);
                            }
                            catch { }
                        }
                        // The meter is only reset when the box returns OK. Any other result leaves
                        // the accumulated level in place.
                        urineMeter.Reset();
                    }
                    UserIsOnABreak = false;
                    // The flag is cleared before the sim timer is restarted, so once the sim runs
                    // again the tick handler only counts running time.
                    sim.timer.Start();
                }
                else
                {
                    UserIsOnABreak = true;
                    // Stops meter accumulation during the break. The sim keeps running, forced to
                    // real-time speed.
                    peepeeTimer.Stop();
                    sim.timer.SpeedMultiplier = 1d;

                    // BreaksLength is in minutes. Example: 5 gives 5 × 60 × 10,000,000 =
                    // 3,000,000,000 ticks, which is five minutes.
                    long BreakLengthTicks = (long)(Properties.Settings.Default.BreaksLength * 60d * TimeSpan.TicksPerSecond);
                    using (BreakTimerForm breakForm = new BreakTimerForm(new TimeSpan(BreakLengthTicks), urineMeter.IsFull))
                    {
                        // Centres the break form on the screen that holds this window. Example:
                        // screen height 1080 and form height 200 give |200 − 1080| / 2 = 440, plus
                        // the working-area top.
                        Screen scrn = Screen.FromRectangle(this.Bounds);
                        breakForm.Top = ((Math.Abs(breakForm.Height - scrn.Bounds.Height) / 2) + scrn.WorkingArea.Top);
                        breakForm.Left =((Math.Abs(breakForm.Width - scrn.Bounds.Width) / 2) + scrn.WorkingArea.Left);
                        breakForm.TopMost = true;
                        // Cancel and Abort both record an accident and reset the meter, and Abort
                        // also shows the toilet-paper dialog. OK only resets the meter. Any other
                        // result leaves the meter unchanged.
                        switch (breakForm.ShowDialog())
                        {
                            case DialogResult.Cancel:
                                sim.DispatcherHasBathroomAccident();
                                urineMeter.Reset();
                                break;
                            case DialogResult.OK:
                                urineMeter.Reset();
                                break;
                            case DialogResult.Abort:
                                sim.DispatcherHasBathroomAccident();
                                urineMeter.Reset();

                                using (ToiletPaperForm tpForm = new ToiletPaperForm())
                                {
                                    tpForm.ShowDialog();
                                }
                                break;
                            default:
                                break;
                        }

                        // Accumulation resumes after every outcome, including the default branch.
                        peepeeTimer.Start();
                        UserIsOnABreak = false;
                    }
                }
            }
        }

        private void callRedCapToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Calls the red-cap entry with this fixed key only if sim has one registered under it.
            if(sim != null && sim.RedCaps.Exists("Hengelo"))
            {
                sim.RedCaps["Hengelo"].Call();
            }
        }

        #region Network Stuff (For Multi Player)
        private Common.Network.NetworkManagerServer NetworkManagerServer
        {
            get { return this.networkManagerServer; }
            set { this.networkManagerServer = value; }
        }

        /// <summary>
        /// Opens the server settings dialog pre-filled from saved settings and centred on the
        /// screen showing this window. On OK it persists every value and then starts multiplayer
        /// through InitMultiplayer.
        /// </summary>
        private void beginToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                using (MPServerForm MPserveform = new MPServerForm(Properties.Settings.Default.MPUsername,
                    Properties.Settings.Default.MPServername,
                    (ushort)Properties.Settings.Default.MPPort,
                    Properties.Settings.Default.MPPassword,
                    Properties.Settings.Default.MPMaxClients,
                    Properties.Settings.Default.MPCompression,
                    Properties.Settings.Default.MPChatting,
                    Properties.Settings.Default.MPChatPopUp,
                    IsCertifiedMultiPlayer))
                {
                    Screen scrn = Screen.FromControl(this);
                    MPserveform.Location = new Point((scrn.Bounds.Width - MPserveform.Width) / 2 + scrn.Bounds.X, (scrn.Bounds.Height - MPserveform.Height) / 2 + scrn.Bounds.Y);
                    
                    if (MPserveform.ShowDialog() == DialogResult.OK)
                    {
                        Properties.Settings.Default.MPUsername = MPserveform.Username;
                        Properties.Settings.Default.MPPort = MPserveform.Port;
                        Properties.Settings.Default.MPPassword = MPserveform.Password;
                        Properties.Settings.Default.MPMaxClients = MPserveform.MaxClients;
                        Properties.Settings.Default.MPCompression = MPserveform.Compression;
                        Properties.Settings.Default.MPChatting = MPserveform.Chatting;
                        Properties.Settings.Default.MPChatPopUp = MPserveform.ChattingPopUp;
                        Properties.Settings.Default.MPServerCode = MPserveform.ServerCode;
                        Properties.Settings.Default.MPServername = MPserveform.ServerName;
                        Properties.Settings.Default.MPPublishToCentralServer = MPserveform.PublishToCentral;
                        // The certified flag is only stored as true when the server is also
                        // published to the central server. A certified but unpublished server
                        // saves false.
                        if (MPserveform.PublishToCentral && MPserveform.RunAsCertified)
                        {
                            Properties.Settings.Default.MPRunAsCertified = true;
                        }
                        else
                        {
                            Properties.Settings.Default.MPRunAsCertified = false;
                        }
                        // Settings are saved before InitMultiplayer, so the stored values are
                        // already on disk when startup begins.
                        Properties.Settings.Default.Save();
                        InitMultiplayer();
                    } 
                }
            }
            else
            {
                MessageBox.Show(localization.Get(60),
                localization.Get(62),
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
            }
        }

        private void statusToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowMultiPlayerStatus();
        }

        private MultiPlayerStatusForm MPStatusForm
        {
            get { return mpStatusForm; }
        }

        /// <summary>
        /// Status is only shown when a simulation, a server object and a status form all exist.
        /// Otherwise the generic "not available" message appears.
        /// </summary>
        private void ShowMultiPlayerStatus()
        {
            if (sim != null && NetworkManagerServer != null && MPStatusForm != null)
            {
                MPStatusForm.Show();
                MPStatusForm.BringToFront();
            }
            else
            {
                MessageBox.Show(localization.Get(60),
                localization.Get(62),
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
            }
        }
        #endregion Network Stuff
        #region Custom Salary Functions
        private void MPStateLabel_Click(object sender, EventArgs e)
        {
            ShowMultiPlayerStatus();
        }

        private void salaryLabel_Click(object sender, EventArgs e)
        {
            ShowSalaryWindow();
        }
        #endregion Custom Salary Functions

        /// <summary>
        /// Non-administrators get a localized Yes/No warning and may still continue. Administrators
        /// go straight to key entry.
        /// </summary>
        private void enterLicenseKeyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool userIsAdmin;

            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            userIsAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);

            if (!userIsAdmin)
            {
                DialogResult result = MessageBox.Show(Loc.Get(2052) + "\r\n\r\n" + Loc.Get(2053), Loc.Get(2054), MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                if (result == DialogResult.Yes)
                {
                    BeginKeyInsertion();
                }
                else
                {
                    return;
                }
            }
            else
            {
                BeginKeyInsertion();
            }
            
        }

        private void BeginKeyInsertion()
        {
            using (InsertLicenseKeyForm form = new InsertLicenseKeyForm(this))
            {
                // ScreenHelper.CenterScreen supplies the dialog position relative to this window.
                form.Location = ScreenHelper.CenterScreen(this, form);
                form.ShowDialog();
            }
        }

        private void settingsToolStripMenuItem1_Click_1(object sender, EventArgs e)
        {
            ShowSettings(false);
        }

        /// <summary>
        /// The speedometer menu is visible only in training mode and is hidden otherwise. The
        /// timetable plugin item is made visible once the plugin has a user interface, and this
        /// handler never hides it again.
        /// </summary>
        private void viewToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            bool show = false;
            if(sim != null)
            {
                if(sim.TrainingMode)
                {
                    show = true;
                }
            }

            
                if (sim != null)
                {
                    if (TimeTablePlugin != null && TimeTablePlugin.UserInterface != null)
                    {
                        timetablePluginToolStripMenuItem.Visible = true;
                    }
                }

                
            speedometersToolStripMenuItem.Visible = show;
        }

        private void timeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                sim.timePanel.Show();
                sim.timePanel.BringToFront();
                return;
            }
            MessageBox.Show(localization.Get(60),
                localization.Get(62),
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        private void timetablePluginToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if(sim != null)
            {
                if(TimeTablePlugin != null)
                {
                    if (TimeTablePlugin.UserInterface != null)
                    {
                        TimeTablePlugin.UserInterface.Show();
                        TimeTablePlugin.UserInterface.BringToFront();
                    }
                }
            }
        }

        /// <summary>
        /// The per-user folder lives under Documents, then Beldanor, then the product name. A
        /// failure to create it is ignored and the path is returned anyway.
        /// </summary>
        public static string GetUserDir()
        {
            // The first Combine joins the Personal folder and the fixed vendor folder name. The
            // second appends the product name.
            string beldanorPath = System.IO.Path.Combine(System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Beldanor"), Application.ProductName);
            try
            {
                if (!System.IO.Directory.Exists(beldanorPath)) Directory.CreateDirectory(beldanorPath);
            }
            catch { }
            return beldanorPath;
        }

        private void resetWindowsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            OrganizeWindowsSafeMode();
        }

        private void telerailToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                sim.hglCommForm.Show();
                sim.hglCommForm.BringToFront();
                return;
            }
            MessageBox.Show(localization.Get(60),
                localization.Get(62),
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);

        }
        FormWindowState PluginWindowState { get; set; }
        /// <summary>
        /// When the main window is minimized, a timetable plugin window that is not an MDI child is
        /// minimized too. MDI children minimize with their parent. Its previous state is recorded
        /// in PluginWindowState first.
        /// </summary>
        private void Main_Resize(object sender, EventArgs e)
        {
            if (this.WindowState == FormWindowState.Minimized && TimeTablePlugin != null && TimeTablePlugin.UserInterface != null)
            {
                if (!TimeTablePlugin.UserInterface.IsMdiChild)
                {
                    PluginWindowState = TimeTablePlugin.UserInterface.WindowState;
                    TimeTablePlugin.UserInterface.WindowState = FormWindowState.Minimized;
                }
            }
        }

        private void Main_MdiChildActivate(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Shows the timetable viewer: the first read of TimeTableViewer creates and shows it, the
        /// second finds the open instance and raises it.
        /// </summary>
        private void timetableViewerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if(sim != null)
            {
                TimeTableViewer.Show();
                TimeTableViewer.BringToFront();
            }
            else
            {
                MessageBox.Show(Loc.Get(2003, "This menu item is available when the simulation is running."), "", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Opens a copy of the current sim log in a temp .txt file, so the viewer gets a snapshot
        /// rather than the live log. If the copy fails, for example because CurrentSimLog is null
        /// or missing, nothing is opened and no message appears.
        /// </summary>
        private void viewSimLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // GetRandomFileName returns an 8.3 name, so dropping the last three characters keeps
            // the dot. Example: "k2j4h1xq.b7r" becomes "k2j4h1xq." and then "k2j4h1xq.txt".
            string TempName = Path.GetRandomFileName();
            TempName = TempName.Remove(TempName.Length - 3);
            TempName += "txt";
            string fullname = Path.Combine(Path.GetTempPath(),TempName);
            bool b_file = false;
            try
            {
                File.Copy(CurrentSimLog, fullname);
                b_file = true;
            }
            catch(Exception)
            {
            }
            if(b_file)
            {
                using (Process P = new Process())
                {
                    // The process target is a document path, so it opens with whatever program the
                    // system associates with .txt when shell execution is used.
                    P.StartInfo.FileName = fullname;
                    P.Start();
                }
            }
        }
        /// <summary>
        /// Shows the Windows account name of the current process in a message box.
        /// </summary>
        private void ShowCurrentUser()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            MessageBox.Show(string.Format("You are working with Username : {0}", identity.Name), "Logon Information",
                MessageBoxButtons.OK, MessageBoxIcon.Information);

        }

        private void trainPrintoutToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens the update dialog. As with licence entry, a non-administrator must confirm the
        /// localized warning before the dialog appears.
        /// </summary>
        internal void BeginOpUpdate()
        {
            bool userIsAdmin;

            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            userIsAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);

            if (!userIsAdmin)
            {
                DialogResult result = MessageBox.Show(Loc.Get(2052) + "\r\n\r\n" + Loc.Get(2053), Loc.Get(2054), MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                if (result == DialogResult.Yes)
                {
                    using (OpUpdates form = new OpUpdates(this))
                    {
                        form.ShowDialog();
                    }
                }
                else
                {
                    return;
                }
            }
            else
            {
                using (OpUpdates form = new OpUpdates(this))
                {
                    form.ShowDialog();
                }
            }
        }
        /// <summary>
        /// Lays out the main sim windows as tiles from the top-left corner, then cascades every
        /// other visible MDI child. Example: panel 800 × 300, visible time panel 200 wide and comm
        /// form 250 wide, location form 180 high. Time panel goes to (0,300), comm form to
        /// (200,300), location form to (450,300), and the transcript form to (0,480).
        /// </summary>
        public void OrganizeWindowsSafeMode()
        {
            #region sidebyside
            if(sim != null)
            {
                // These windows are placed by the tiling steps below and are excluded from the
                // cascade.
                List<Control> importantControls = new List<Control> {
                    sim.panel,
                    sim.timePanel,
                    sim.hglCommForm,
                    sim.hglLocationForm,
                    sim.transForm,
                };

                sim.panel.Location = new Point(0, 0);
                Control previous = sim.panel;

                // A hidden time panel is left where it is, and the comm form takes its slot under
                // the panel.
                if (sim.timePanel.Visible)
                {
                    AlignLeft(sim.timePanel, previous.Left);
                    AlignTop(sim.timePanel, previous.Bottom);
                    previous = sim.timePanel;

                    AlignLeft(sim.hglCommForm, previous.Right);
                    AlignTop(sim.hglCommForm, previous.Top);
                    previous = sim.hglCommForm;
                }
                else
                {
                    // The comm form, location form and transcript form are made visible, so this
                    // layout always shows them.
                    sim.hglCommForm.Visible = true;
                    AlignLeft(sim.hglCommForm, previous.Left);
                    AlignTop(sim.hglCommForm, previous.Bottom);
                    previous = sim.hglCommForm;
                }

                sim.hglLocationForm.Visible = true;
                AlignLeft(sim.hglLocationForm, previous.Right);
                AlignTop(sim.hglLocationForm, previous.Top);
                previous = sim.hglLocationForm;

                sim.transForm.Visible = true;
                // The transcript form starts a new row at the left edge, below the location form.
                AlignLeft(sim.transForm, 0);
                AlignTop(sim.transForm, previous.Bottom);
                previous = sim.hglLocationForm;

                CascadeNonImportantMDIChildren(importantControls);
            }
            #endregion sidebyside
        }

        /// <summary>
        /// Stacks the remaining visible MDI children at x = 0, widest first, each one caption
        /// height plus 4 pixels lower. Example: a caption height of 18 puts them at y = 22, 44, 66.
        /// BringToFront in that order leaves the narrowest child on top.
        /// </summary>
        private void CascadeNonImportantMDIChildren(List<Control> importantControls)
        {
            int x = 0;
            int y = SystemInformation.ToolWindowCaptionHeight + 4;
            
            // Copies MdiChildren into a list so it can be sorted without changing the form's own
            // collection.
            List<Form> formsList = new List<Form>(MdiChildren);
            formsList.Sort(this.SortMDIChildren);

            foreach (Form child in formsList)
            {
                // Contains compares by reference here, so only the exact window instances listed
                // in importantControls are skipped.
                if (!importantControls.Contains(child) && child.Visible)
                {
                    child.Location = new Point(x, y);
                    child.BringToFront();
                    
                    x += 0;
                    y += SystemInformation.ToolWindowCaptionHeight + 4;
                }
            }
        }

        /// <summary>
        /// Comparing B to A sorts in descending width. Example: widths 300 and 500 give
        /// 500.CompareTo(300) &gt; 0, so the 500-wide form comes first.
        /// </summary>
        private int SortMDIChildren(Form A, Form B)
        {
            return B.Width.CompareTo(A.Width);
        }

        /// <summary>
        /// Replaces only the X coordinate and keeps the current Y.
        /// </summary>
        private void AlignLeft(Control control, int value)
        {
            control.Location = new Point(value, control.Location.Y);
        }

        /// <summary>
        /// Replaces only the Y coordinate and keeps the current X.
        /// </summary>
        private void AlignTop(Control control, int value)
        {
            control.Location = new Point(control.Location.X, value);
        }
        private void platformScrollTestToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void greasingClipboardHelperToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RenviRen.Simulation.Sim S = sim;
        }

        private void writtenOrderTestToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void supervisorOnSiteToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void supervisorCompleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void printOutAllTypesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            
        }

        private void runBasicTestToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void checkRoutesToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }
    }
}
