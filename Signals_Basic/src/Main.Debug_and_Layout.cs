/*
 * Menu handlers on the main form for debug views, simulated-clock jumps, panel layout and panel
 * settings, and starting a multiplayer server. Debug items turn a simulation collection into an
 * array and show it in a DebugViewer. Window items bring a shared form to the front when a
 * simulation is loaded and show a heads-up message otherwise. Starting a server runs from
 * beginToolStripMenuItem_Click, which saves the dialog's choices to the settings and calls
 * InitMultiplayer. InitMultiplayer builds the network server once, can register with a central
 * server, wires network and simulation events and starts listening. The handlers at the end push
 * simulation changes to clients, either to all of them or only to connections tied to one train.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

using Common.Helpers;

using Common.Wrappers;

using Signals_Basic.Forms;

using Signals_Basic.Properties;
using RenviRen.Vehicles;
using RenviRen.Simulation;
using RenviRen.Interlocking.RouteSearching;
using Common.Multiplayer;
using Common.Multiplayer.MPTypes;
using Common.Network;
using Common.Multiplayer.Forms;
using Common.Crypto;

#endregion

namespace Signals_Basic
{
    public partial class Main : System.Windows.Forms.Form
    {
        #region Debug

        private void toolStripMenuItem18_Click(object sender, EventArgs e)
        {
            // li is the folder of the running executable, taken from the first command-line
            // argument; the input network file and the output log are both resolved against it.
            string li = System.IO.Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]);

            StringBuilder log = new StringBuilder();

            // Reads data/networkfile.txt below the executable folder in one go. ReadAllText throws
            // if the file is missing, and nothing here catches it.
            RouteNetwork network = new RouteNetwork(sim, System.IO.File.ReadAllText(Path.Combine(li,"data", "networkfile.txt")), ref log);

            // Route generation runs for the single signal "170" only. Its output is read
            // afterwards from network.log, not from the local builder passed in by ref.
            network.GenerateRoutesForSignal("170");
            // The name is stamped with the wall clock, not the simulated clock; hh is the 12-hour
            // clock, so 14:05:09 is written as 020509.
            string s = System.IO.Path.Combine(li, "NetworkLog_" + DateTime.Now.ToString("yyyyMMdd-hhmmss") + ".txt");
            System.IO.File.WriteAllText(s, network.log.ToString());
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
        /// Runs each time the menu drops down, so item visibility follows the simulation as it is
        /// at that moment rather than when the form was built.
        /// </summary>
        private void manageToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // These items are hidden on every opening, whatever the simulation state.
            rRCrossingsToolStripMenuItem1.Visible = false;

            // The dispatcher item appears only when a simulation is loaded and has at least one
            // neighbour; a null or empty Neighbours list hides it.
            if (sim != null && sim.Neighbours != null && sim.Neighbours.Count > 0)
            {
                neighbouringDispatchersToolStripMenuItem.Visible = true;
            }
            else
            {
                neighbouringDispatchersToolStripMenuItem.Visible = false;
            }
            processPlanToolStripMenuItem.Visible = false;
            telerailToolStripMenuItem.Visible = false;
            commToolStripMenuItem.Visible = false;
            toolStripMenuItem17.Visible = false;




            // The catenary item needs a loaded simulation with at least one catenary entry; with
            // no simulation it is hidden before catenarySystem is read.
            if (sim == null)
            {
                catenaryControlsToolStripMenuItem1.Visible = false;
            }
            else
            {
                if (sim.catenarySystem.Count > 0)
                {
                    catenaryControlsToolStripMenuItem1.Visible = true;
                }
                else
                {
                    catenaryControlsToolStripMenuItem1.Visible = false;
                }
            }
        }



        private void bridgeScheduleToolStripItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Uses sim with no null check, unlike the window items further down, so a simulation must
        /// be loaded before this item is used; the same holds for the other DebugViewer items.
        /// </summary>
        private void bridgeEventsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DebugViewer viewer = new DebugViewer(sim.BridgeSchedule.BridgeEvents.ToArray(), "Bridge Events");
            viewer.Show();
        }

        private void bridgeGroupsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DebugViewer viewer = new DebugViewer(sim.Bridges.ToArray(), "Bridge Groups");
            viewer.Show();
        }

        private void bridgesToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void spurToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DebugViewer viewer = new DebugViewer(sim.spurs.ToArray(), "Spurs");
            viewer.Show();
        }

        private void networkStacksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DebugViewer viewer = new DebugViewer(sim.NetworkStacks.ToArray(), "Network Stacks");
            viewer.Show();
        }

        private void darkTerritoryUIToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void neighboursMenuItem_Click(object sender, EventArgs e)
        {
            DebugViewer viewer = new DebugViewer(sim.Neighbours.ToArray(), "Neighbours");
            viewer.Show();
        }

        /// <summary>
        /// Shows the shared dispatcher window and brings it to the front, or shows the localized
        /// load-a-simulation-first message when no simulation exists.
        /// </summary>
        private void neighbouringDispatchersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                NeighbourDispatchers.Show();
                NeighbourDispatchers.BringToFront();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(localization.Get(LocKey.msgnoSim_LoadSimFirst), localization.Get(LocKey.msgTitleInfo_JustALittleHeadsUp), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void processPlanToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var processPlanForm = new ProcessPlan.ProcessPlanForm(sim);
            processPlanForm.Show();
        }

        private void manualRouteSettingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ManualRouteForm form = new ManualRouteForm(sim);
            form.Show();
        }

        /// <summary>
        /// The clock jump handlers move the simulated clock forward by a fixed amount through Sync.
        /// For example, at 08:15 the one-minute item gives 08:16 and the ten-minute item gives
        /// 08:25.
        /// </summary>
        private void minuteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            sim.timer.Sync(sim.timer.Now.AddMinutes(1));
        }

        private void minutesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            sim.timer.Sync(sim.timer.Now.AddMinutes(10));
        }

        private void hourToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Sixty minutes, so this item moves the clock by exactly one hour; 08:15 becomes
            // 09:15.
            sim.timer.Sync(sim.timer.Now.AddMinutes(60));
        }

        private void hoursToolStripMenuItem_Click(object sender, EventArgs e)
        {
            sim.timer.Sync(sim.timer.Now.AddHours(6));
        }

        private void hoursToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            sim.timer.Sync(sim.timer.Now.AddHours(12));
        }

        private void hoursToolStripMenuItem3_Click(object sender, EventArgs e)
        {
            // Adds 23 hours, so 08:15 becomes 07:15 of the following simulated day.
            sim.timer.Sync(sim.timer.Now.AddHours(23));
        }

        /// <summary>
        /// logicalGroups is keyed, so only its values are copied into a list for the viewer; the
        /// using block disposes the enumerator once the copy is done.
        /// </summary>
        private void logicalGroupsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            List<LogicalGroup> groups = new List<LogicalGroup>();

            using (var enumerator = sim.logicalGroups.Values.GetEnumerator())
                while (enumerator.MoveNext())
                {
                    groups.Add(enumerator.Current);
                }


            var viewer = new DebugViewer(groups.ToArray(), "Logical Groups");
            viewer.Show();
        }

        #endregion

        #region Layout

        /// <summary>
        /// Same pattern as the other window items: the shared panel form is shown and raised only
        /// when a simulation exists.
        /// </summary>
        private void genericPanelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                GenericPanel.Show();
                GenericPanel.BringToFront();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(localization.Get(LocKey.msgnoSim_LoadSimFirst), localization.Get(LocKey.msgTitleInfo_JustALittleHeadsUp), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }


        private void sDLTestToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The test window is made TopMost so it stays above the main form while it is open.
            Common.SDLDrawing.SDLTest sdlTest = new Common.SDLDrawing.SDLTest();
            sdlTest.TopMost = true;
            sdlTest.Show();
        }


        #endregion

        #region Window Test Display Setup

        private void tilePanelTestToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void groupButtonsToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The group button form belongs to the simulation, so it exists only after a simulation is
        /// loaded; the null check guards that access.
        /// </summary>
        private void groupButtonsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                sim.groupButtonForm.Show();
                sim.groupButtonForm.BringToFront();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(localization.Get(LocKey.msgnoSim_LoadSimFirst), localization.Get(LocKey.msgTitleInfo_JustALittleHeadsUp), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }



        private void automaticBlocksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DebugViewer viewer = new DebugViewer(sim.AutomaticBlocks.ToArray(), "Automatic Blocks");
            viewer.Show();
        }
        private void panelNavigationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                ZoomPresetWindow.Show();
                ZoomPresetWindow.BringToFront();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(localization.Get(LocKey.msgnoSim_LoadSimFirst), localization.Get(LocKey.msgTitleInfo_JustALittleHeadsUp), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// The simulation handles showing and hiding the magnet manager itself; this handler only
        /// asks it to toggle.
        /// </summary>
        private void panelMagnetsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                sim.TogglePanelMagnetManager();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(localization.Get(LocKey.msgnoSim_LoadSimFirst), localization.Get(LocKey.msgTitleInfo_JustALittleHeadsUp), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        #endregion

        /// <summary>
        /// Monitors are filled first so that the width autosize is measured against the enlarged
        /// client area.
        /// </summary>
        private void fillMultipleMonitorsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TryFillMultipleMonitors();
            AutosizeTilePanelWidth();
        }

        /// <summary>
        /// Flips the easy-click setting in memory; this handler does not call Save. The live grid
        /// gets the inverse value, so easy mode on means expert hit testing off.
        /// </summary>
        private void panelEasyMode_Click(object sender, EventArgs e)
        {
            Properties.Settings.Default.PanelEasyClickMode = !Properties.Settings.Default.PanelEasyClickMode;
            if (sim != null && sim.tilePanel != null)
            {
                sim.TileDisplayGrid.IsHitExpert = !Properties.Settings.Default.PanelEasyClickMode;
            }
        }

        /// <summary>
        /// Check marks are refreshed from the settings on each opening, so they match values
        /// changed elsewhere.
        /// </summary>
        private void panelToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            easyClickingToolStripMenuItem.Checked   = Properties.Settings.Default.PanelEasyClickMode;
            panToolStripMenuItem.Checked            = Properties.Settings.Default.PanelPanWithCTRL;
        }

        #region Panel settings

        /// <summary>
        /// Flips the CTRL-panning setting and, when a panel exists, passes the new value straight
        /// to the display grid.
        /// </summary>
        private void panToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Properties.Settings.Default.PanelPanWithCTRL = !Properties.Settings.Default.PanelPanWithCTRL;

            if (sim != null && sim.tilePanel != null)
            {
                sim.TileDisplayGrid.PanningRequiresCTRL = Properties.Settings.Default.PanelPanWithCTRL;
            }
        }

        private void autoSizePanelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AutosizeTilePanelWidth();
        }

        /// <summary>
        /// Grows the tile panel so its right edge lands one vertical scroll bar width short of the
        /// form's client edge. With client right 1200, panel right 1000 and a 17-pixel scroll bar
        /// the width grows by 183. It only runs when the panel ends left of the client edge, so it
        /// never shrinks the panel.
        /// </summary>
        private void AutosizeTilePanelWidth()
        {
            if (sim != null && sim.tilePanel != null)
            {
                Rectangle r = sim.tilePanel.Bounds;
                if (r.Right < this.ClientRectangle.Right)
                {
                    sim.tilePanel.Width += this.ClientRectangle.Right - sim.tilePanel.Bounds.Right - System.Windows.Forms.SystemInformation.VerticalScrollBarWidth;
                }
            }
        }

        /// <summary>
        /// Fixed-height rule: when the panel's parent is taller than 800 pixels the panel height is
        /// set to 470; otherwise it is left as is. It dereferences sim and tilePanel without
        /// checks.
        /// </summary>
        private void AutosizeTilePanelHeight()
        {
            if (sim.tilePanel.Parent.Bounds.Height > 800)
            {
                sim.tilePanel.Height = 470;
            }
        }


        private void toggleObserverMDIToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ToggleObserverMDI();
        }

        #endregion

        /// <summary>
        /// Thin wrapper over the networkManagerServer field; InitMultiplayer uses a null value here
        /// to mean that no server has been created yet.
        /// </summary>
        private Common.Network.NetworkManagerServer NetworkManagerServer
        {
            get { return networkManagerServer; }
            set { networkManagerServer = value; }
        }

        /// <summary>
        /// Opens the server settings dialog seeded from the saved multiplayer settings and, on OK,
        /// saves them and starts the server.
        /// </summary>
        private void beginToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                // The port setting is cast to ushort for the dialog, and the dialog is disposed by
                // the using block once it closes.
                using (MPServerForm form = new MPServerForm(Properties.Settings.Default.MPUsername, Properties.Settings.Default.MPServername, (ushort)Properties.Settings.Default.MPPort, Properties.Settings.Default.MPPassword, Properties.Settings.Default.MPMaxClients, Properties.Settings.Default.MPCompression, Properties.Settings.Default.MPChatting, Properties.Settings.Default.MPChatPopUp, IsCertifiedMultiPlayer))
                {
                    Screen screen = Screen.FromControl(this);
                    // Centers the dialog on the screen that holds this form. On a 1920-wide screen
                    // at X 0 with a 400-wide dialog, X becomes (1920 - 400) / 2 + 0 = 760.
                    form.Location = new Point(
                        ((screen.Bounds.Width - form.Width) / 2) + screen.Bounds.X,
                        ((screen.Bounds.Height - form.Height) / 2) + screen.Bounds.Y);
                    if (form.ShowDialog() == DialogResult.OK)
                    {

                        //update the config file
                        Properties.Settings.Default.MPUsername = form.Username;
                        Properties.Settings.Default.MPPort = form.Port;
                        Properties.Settings.Default.MPPassword = form.Password;
                        Properties.Settings.Default.MPMaxClients = form.MaxClients;
                        Properties.Settings.Default.MPCompression = form.Compression;
                        Properties.Settings.Default.MPChatting = form.Chatting;
                        Properties.Settings.Default.MPChatPopUp = form.ChattingPopUp;
                        Properties.Settings.Default.MPServerCode = form.ServerCode;
                        Properties.Settings.Default.MPServername = form.ServerName;
                        Properties.Settings.Default.MPPublishToCentralServer = form.PublishToCentral;

                        // Certified mode is stored as true only when the dialog asks for both
                        // publishing to the central server and certified running; either one alone
                        // stores false.
                        if (form.PublishToCentral && form.RunAsCertified)
                        {
                            Properties.Settings.Default.MPRunAsCertified = true;
                        }
                        else
                        {
                            Properties.Settings.Default.MPRunAsCertified = false;
                        }

                        // The settings are saved before InitMultiplayer, which reads the new
                        // values from Settings.Default. If a server already exists,
                        // InitMultiplayer does nothing, so a second OK only updates the saved
                        // settings.
                        Properties.Settings.Default.Save();
                        this.InitMultiplayer();
                    }
                }
            }
            else
            {
                MessageBox.Show(localization.Get(LocKey.msgnoSim_LoadSimFirst), localization.Get(LocKey.msgTitleInfo_JustALittleHeadsUp), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void statusToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.ShowMultiPlayerStatus();
        }

        private Forms.MultiPlayerStatusForm MPStatusForm
        {
            get { return mpStatusForm; }
        }

        /// <summary>
        /// All three of sim, the server and its status form must exist. Before a server has been
        /// started this shows the load-a-simulation-first message even when a simulation is loaded.
        /// </summary>
        private void ShowMultiPlayerStatus()
        {
            if (sim != null && NetworkManagerServer != null && MPStatusForm != null)
            {
                this.MPStatusForm.Show();
                this.MPStatusForm.BringToFront();
            }
            else
            {
                MessageBox.Show(localization.Get(LocKey.msgnoSim_LoadSimFirst), localization.Get(LocKey.msgTitleInfo_JustALittleHeadsUp), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

        }

        /// <summary>
        /// Builds and starts the server only when none exists, so the event subscriptions below are
        /// attached once per server instance. Steps: create the server, state monitor and status
        /// form; set the server limits; replace any central registration and port check; wire
        /// network events; listen; then hook simulation events that feed outgoing updates.
        /// </summary>
        private void InitMultiplayer()
        {
            if (this.NetworkManagerServer == null)
            {
                this.NetworkManagerServer = new Common.Network.NetworkManagerServer(this);

                // The monitor gets three icons for the waiting, connected and error states; its
                // state-change event is hooked a few lines below.
                NetworkServerStateMonitor = new MultiPlayer.StateMonitor(NetworkManagerServer,
                    Properties.Resources.mp_icon_waiting,
                    Properties.Resources.mp_icon_connected,
                    Properties.Resources.mp_icon_error);
                // The ban file lives next to the executable, under the name in BAN_FILE_NAME, and
                // its path is handed to the status form.
                String BANPath = Path.Combine(Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]), BAN_FILE_NAME);
                mpStatusForm = new MultiPlayerStatusForm(NetworkManagerServer, sim.Multiplayer, BANPath, Loc, Settings.Default.MPServerCode, Settings.Default.MPPassword);
                mpStatusForm.Location = Common.Helpers.ScreenHelper.CenterScreen(this, mpStatusForm);
                NetworkServerStateMonitor.onStateChanged += new MultiPlayer.StateMonitor.StateChanged(this.NetworkServerStateMonitor_onStateChanged);

                

                // Limits and the port are copied from the saved settings onto the server before
                // Listen is called further down.
                NetworkManagerServer.MaxClients = (uint)Properties.Settings.Default.MPMaxClients;
                NetworkManagerServer.AppName = "BraunschweigHbf";
                NetworkManagerServer.Version = "1.0.0.1";
                NetworkManagerServer.Port = Properties.Settings.Default.MPPort;

                // Any earlier central-server link has its two handlers removed before it is
                // disposed, so it cannot raise events into this form after it is replaced.
                if (serverCentral != null)
                {
                    serverCentral.notifyUncertified -= serverCentral_notifyUncertified;
                    serverCentral.notifyRating -= serverCentral_notifyRating;
                    serverCentral.Dispose();
                    serverCentral = null;
                }

                // Cleared for this start; the port check result handler can report a problem
                // afresh.
                this.PortForwardProblem = false;
                // The previous port check is unhooked, disposed and set to null, so the Query
                // call further down only runs on a port check made for this start.
                if (portcheck != null)
                {
                    portcheck.PortCheckResult -= portcheck_PortCheckResult;
                    portcheck.Dispose();
                    portcheck = null;
                }

                // Central registration and the port check exist only when publishing is enabled;
                // otherwise serverCentral and portcheck stay null and the later Query is skipped.
                if (Settings.Default.MPPublishToCentralServer)
                {
                    // Passes whether a password is set as a bool (a non-empty MPPassword gives
                    // true), and the interface language in lower case.
                    serverCentral = new ServerCentral(Settings.Default.MPServerCode, Settings.Default.MPUsername, Settings.Default.MPServername,
                        NetworkManagerServer.AppName, String.IsNullOrEmpty(Settings.Default.MPPassword) == false, Settings.Default.MPMaxClients, Settings.Default.MPCentralServerURL,
                        Loc.Language.ToLowerInvariant());

                    serverCentral.notifyUncertified += new ServerCentral.OnNotifyUncertified(serverCentral_notifyUncertified);
                    serverCentral.notifyRating += new ServerCentral.OnNotifyRating(serverCentral_notifyRating);

                    //port forward check
                    portcheck = new PortCheck(Settings.Default.MPCentralServerURL + "/portcheck.php", Settings.Default.MPServerCode);
                    portcheck.PortCheckResult += new PortCheck.OnPortCheckResult(portcheck_PortCheckResult);

                    // The certified path needs the saved certified flag, IsCertifiedMultiPlayer
                    // and a validated key. The typed password is hashed with MULTIPLAYER_HASHSALT
                    // via SHA1Hasher and sent along with the registration guid.
                    if (Settings.Default.MPRunAsCertified && IsCertifiedMultiPlayer && keyValidated == true)
                    {
                        PasswordForm form1 = new PasswordForm();
                        form1.Location = Common.Helpers.ScreenHelper.CenterScreen(this, form1);
                        if (form1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            serverCentral.Connect(regData.guid, SHA1Hasher.Hash(MULTIPLAYER_HASHSALT, form1.password.Text));
                        }
                        else
                        {
                            // If the password prompt is cancelled, the server still registers, but
                            // through the plain Connect overload, and a localized notice is shown.
                            serverCentral.Connect();
                            MessageBox.Show(Loc.Get(2029u), "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                    }
                    else
                    {
                        serverCentral.Connect();
                    }

                    // Sets the next keep-alive moment 120 seconds from now, using the wall clock.
                    TimeToKeepAlive = DateTime.Now.AddSeconds(120);
                }

                // Incoming client traffic is routed to this form's handlers. They are attached
                // before Listen so the first connecting client is already handled.
                NetworkManagerServer.ConfirmClientHandshake += new EventHandler<Common.Network.EventArgs.ConfirmHandshakeEventArgs>(NetworkManagerServer_OnConfirmHandshake);
                NetworkManagerServer.ConvoButtonClicked += NetworkManagerServer_OnIncomingConvoButtonClicked;
                NetworkManagerServer.ClientHandshakeDone += new EventHandler<Common.Network.EventArgs.HandshakeDoneEventArgs>(NetworkManagerServer_OnHandshakeDone);
                NetworkManagerServer.Log += new EventHandler<LogEventArgs>(NetworkManagerServer_LogMessage);
                NetworkManagerServer.Hitpoint += new EventHandler<Common.Network.EventArgs.HitPointEventArgs>(NetworkManagerServer_OnHitPointEvent);
                NetworkManagerServer.Message += new EventHandler<Common.Network.EventArgs.MessageEventArgs>(NetworkManagerServer_OnIncomingMessage);
                NetworkManagerServer.TelerailCommand += new EventHandler<Common.Network.EventArgs.TelerailCommandEventArgs>(NetworkManagerServer_OnIncomingTelerailCommand);
                NetworkManagerServer.CommSystemLocationCommand += new EventHandler<Common.Network.EventArgs.CommSystemLocationCommandEventArgs>(NetworkManagerServer_OnIncomingCommSystemLocationCommand);
                NetworkManagerServer.ClientConnected += new EventHandler<Common.Network.EventArgs.ClientConnectedEventArgs>(NetworkManagerServer_OnClientConnected);
                NetworkManagerServer.ClientDisconnected += new EventHandler<Common.Network.EventArgs.ClientDisconnectedEventArgs>(NetworkManagerServer_OnClientDisconnected);
                NetworkManagerServer.WrittenOrderResult += NetworkManagerServer_OnIncomingWrittenOrderResult;
                NetworkManagerServer.TrainChosen += NetworkManagerServer_OnIncomingTrainChoice;
                NetworkManagerServer.TimeTableSearch += NetworkManagerServer_OnIncomingTimeTableSearch;
                NetworkManagerServer.TileUICommand += new EventHandler<Common.Network.EventArgs.TileUIEventArgs>(NetworkManagerServer_TileUICommand);
                NetworkManagerServer.PlaceDescriptor += new EventHandler<Common.Network.EventArgs.ClientPlacesDescriptorEventArgs>(NetworkManagerServer_PlaceDescriptor);

                NetworkManagerServer.Listen();
                // Forces the monitor to refresh at once so the status icon reflects the listening
                // state without waiting for a change event.
                NetworkServerStateMonitor.ForceUpdate();

                // Simulation-side events from here on produce outgoing data; each handler turns a
                // change in the simulation into packets for connected clients.
                sim.Multiplayer.onCommunicationDataUpdate += new CommunicationDataUpdate(Multiplayer_onCommunicationDataUpdate);
                sim.Multiplayer.onPanelDataUpdate += new PanelDataUpdate(Multiplayer_onPanelDataUpdate);
                sim.Multiplayer.onSuperPanelDataUpdate += new SuperPanelDataUpdate(Multiplayer_onSuperPanelDataUpdate);
                sim.Multiplayer.onCurrentTrainsUpdate += new CurrentTrainsUpdate(Multiplayer_onCurrentTrainsUpdate);
                sim.Multiplayer.onEngineeringUpdate += new EngineeringUpdate(Multiplayer_onEngineeringUpdate);
                sim.Multiplayer.onUpcomingTrainsUpdate += new UpcomingTrainsUpdate(Multiplayer_onUpcomingTrainsUpdate);
                sim.Multiplayer.onBlinkUpdate += new BlinkUpdate(Multiplayer_onBlinkUpdate);
                sim.Multiplayer.onDescriptorUpdate += new DescriptorUpdate(Multiplayer_onDescriptorUpdate);
                sim.Multiplayer.onTelerailUpdate += new TelerailUpdate(Multiplayer_onTelerailUpdate);
                sim.Multiplayer.onGroupButtonUpdate += new GroupBtnUpdate(Multiplayer_onGroupButtonUpdate);
                sim.Multiplayer.onConvoButtonsReadyToSend += Multiplayer_onConvoButtonsReadyToSend;
                sim.Multiplayer.onLocationPanelStateReadyToSend += Multiplayer_onLocationPanelStateReadyToSend;
                sim.Multiplayer.onRequestTrainChoices += new Common.Multiplayer.RequestTrainChoices(Multiplayer_onRequestTrainChoices);
                sim.Multiplayer.onDispatcherItemsUpdate += Multiplayer_onDispatcherItemsUpdate;
                sim.Multiplayer.onKnownTrainIDChange += new KnownTrainIDChange(Multiplayer_onKnownTrainIDChange);
                sim.Multiplayer.onVectorTrainIDChange += new VectorTrainIDChange(Multiplayer_onVectorTrainIDChange);

                sim.onMultiPlayerChat += new Sim.OnMultiPlayerChat(sim_onMultiPlayerChat);

                sim.Multiplayer.onVectorTileChange += new VectorTileChange(Multiplayer_onVectorTileChange);
                sim.Multiplayer.onRequestDataToSend += new OnRequestTileDataToSend(Multiplayer_onRequestDataToSend);
                sim.Multiplayer.onMultiTileChange += new Common.Multiplayer.OnMultiTileUpdate(Multiplayer_onMultiTileChange);
                sim.Multiplayer.onUpdateSignal += new OnUpdateSignal(Multiplayer_onUpdateSignal);
                sim.Multiplayer.onUpdateSwitch += new OnUpdateSwitch(Multiplayer_onUpdateSwitch);
                sim.Multiplayer.onUpdateTrack += new OnUpdateTrack(Multiplayer_onUpdateTrack);
                sim.Multiplayer.onUpdateDistantSignal += Multiplayer_onUpdateDistantSignal;
                sim.consistList.onConsistPlatformVisit += new OnConsistPlatformVisit(consistList_onConsistPlatformVisit);
                sim.consistList.onConsistStopOrStart += new OnConsistStopOrStart(consistList_onConsistStopOrStart);
                sim.consistList.onMovementOrdersChange += new OnMovementOrdersChange(consistList_onMovementOrdersChange);

                // Marks the simulation as hosting. The port check is queried only after Listen, so
                // the port is already being listened on when it is checked.
                sim.IsRunningServer = true;
                if (portcheck != null)
                {
                    portcheck.Query();
                }

                chatWindow = new ChatWindow(Properties.ResourcesBraunschweig.braunschweig);
                chatWindow.onSendMessage += new ChatWindow.OnSendMessge(chatWindow_onSendMessage);
                // CreateControl forces the chat window's handle to exist before the window is
                // first shown.
                if (!chatWindow.IsHandleCreated)
                {
                    chatWindow.CreateControl();
                }
                // Sound, new-minute and tick events of the simulated clock are hooked last, once
                // the server, chat window and status form exist.
                sim.soundManager.onUpdate += new SoundUpdateEvent(soundManager_onUpdate);
                sim.timer.onNewMinute += new Common.Helpers.OnNewMinute(timer_onNewMinute);
                sim.timer.OnTick += new SimTimerTick(timer_OnTick);
            }
        }

        /// <summary>
        /// A descriptor placed by a client is applied to the group button form of the loaded
        /// simulation; with no simulation the request is dropped.
        /// </summary>
        void NetworkManagerServer_PlaceDescriptor(object sender, Common.Network.EventArgs.ClientPlacesDescriptorEventArgs e)
        {
            if (sim != null)
            {
                sim.groupButtonForm.SetTrainIDFromMultiplayer(e.Tile, e.Descriptor, sim);
            }
        }
        
        /// <summary>
        /// Distant signal, track, switch and signal changes each go to every client as a
        /// SimObjUpdatePacket wrapping the changed object.
        /// </summary>
        void Multiplayer_onUpdateDistantSignal(MPDistantSignal dist)
        {
            NetworkManagerServer.SendToAll(new Common.Network.Packets.SimObjUpdatePacket(dist));
        }

        void Multiplayer_onUpdateTrack(MPTrack track)
        {
            NetworkManagerServer.SendToAll(new Common.Network.Packets.SimObjUpdatePacket(track));
        }

        void Multiplayer_onUpdateSwitch(MPSwitch sw)
        {
            NetworkManagerServer.SendToAll(new Common.Network.Packets.SimObjUpdatePacket(sw));
        }

        void Multiplayer_onUpdateSignal(MPSignal signal)
        {
            
            NetworkManagerServer.SendToAll(new Common.Network.Packets.SimObjUpdatePacket(signal));
        }

        /// <summary>
        /// Tile and group buttons pressed by a client are run through the simulation's group button
        /// controller, the same controller used for local presses.
        /// </summary>
        void NetworkManagerServer_TileUICommand(object sender, Common.Network.EventArgs.TileUIEventArgs e)
        {
            sim.groupButtonController.ExecuteMultiplayer(e.TileButtons, e.GroupButtons);
        }

        /// <summary>
        /// Any vector train ID change sends the full current set from the simulation, not just the
        /// changed entry.
        /// </summary>
        void Multiplayer_onVectorTrainIDChange()
        {
            NetworkManagerServer.SendToAll(sim.Multiplayer.GetCurrentVectorTrainIDs());
        }

        /// <summary>
        /// Sends updated train info only to connections tied to this train. ContainsRecent returns
        /// them through conns; each one still connected gets its own freshly built info packet.
        /// Nothing is sent when no server is active.
        /// </summary>
        void consistList_onMovementOrdersChange(RenviRen.Vehicles.Consist train)
        {
            if (sim != null && NetworkManagerServer != null && NetworkManagerServer.IsActive)
            {
                sim.Multiplayer.RemoveRecent();

                List<NetworkManagerConnection> conns;
                if (sim.Multiplayer.ContainsRecent(train.ID, out conns))
                {
                    foreach (var conn in conns)
                    {
                        if (conn.IsConnected)
                        {
                            NetworkManagerServer.SendTo(conn, sim.GetMultiPlayerTrainInfo(train.ID));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as the movement-order handler, keyed by the stopped or started consist's ID.
        /// </summary>
        void consistList_onConsistStopOrStart(Consist consist)
        {
            if (sim != null && NetworkManagerServer != null && NetworkManagerServer.IsActive)
            {
                sim.Multiplayer.RemoveRecent();

                List<NetworkManagerConnection> conns;
                if (sim.Multiplayer.ContainsRecent(consist.ID, out conns))
                {
                    foreach (var conn in conns)
                    {
                        if (conn.IsConnected)
                        {
                            NetworkManagerServer.SendTo(conn, sim.GetMultiPlayerTrainInfo(consist.ID));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forwards the add or remove action with the ID list copied to an array, to every client,
        /// once the server is active and a simulation exists.
        /// </summary>
        void Multiplayer_onKnownTrainIDChange(Common.Network.Packets.TrainIDListUpdatePacket.TrainIDListAction action, List<string> ids)
        {
            if (NetworkManagerServer != null && NetworkManagerServer.IsActive && sim != null)
            {
                NetworkManagerServer.SendToAll(new Common.Network.Packets.TrainIDListUpdatePacket(action, ids.ToArray()));
            }

        }
    }
}
