/*
 * Starts and wires up the multiplayer server side of the main form, then relays traffic in both
 * directions between the simulation and connected clients. InitMultiplayer builds the network
 * server, its state monitor, the status form, the optional central-server registration and port
 * check, and subscribes to events on the network manager, the simulation's Multiplayer object and
 * the consist list. Handlers prefixed NetworkManagerServer_ take client input and apply it to the
 * simulation. Handlers prefixed Multiplayer_ turn simulation changes into packets sent to every
 * client. Train info is pushed only to clients that recently searched for that train, which links
 * the timetable search handler to the consist handlers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Common.Crypto;
using Common.Helpers;
using Common.Http;
using Common.Input;
using Common.Multiplayer;
using Common.Network;
using Common.Network.EventArgs;
using Common.Network.Packets;
using Common.RollingStock;
using Common.Wrappers;
using Helpers;
using Signals_Basic.Forms;
using Signals_Basic.MultiPlayer;
using RenviRen.GamePlay.WrittenOrders;
using RenviRen.Simulation;
using RenviRen.Vehicles;
using MultiState = Signals_Basic.MultiPlayer.StateMonitor;
using Signals_Basic.Properties;

namespace Signals_Basic
{
    public partial class Main
    {
        /// <summary>
        /// All work sits inside the null check on NetworkManagerServer, so a second call does
        /// nothing once a server exists, and no handler gets subscribed twice.
        /// </summary>
        private void InitMultiplayer()
        {
            // If the NetworkManager has not been initialized for this instance
            if (this.NetworkManagerServer == null)
            {
                // Initialize it
                this.NetworkManagerServer = new NetworkManagerServer(this);

                // Wrap up the Network State Monitoring code
                this.NetworkServerStateMonitor = new MultiState(this.NetworkManagerServer,
                    Properties.Resources.mp_icon_waiting,
                    Properties.Resources.mp_icon_connected,
                    Properties.Resources.mp_icon_error);

                // Setup ban file
                string CodePath = Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]);
                // The ban file is looked up next to the executable, taken from the first
                // command-line argument, rather than in the current working directory.
                string BanFilePath = Path.Combine(CodePath, Main.BAN_FILE_NAME);

                // Create MultiPlayerStatusForm
                this.mpStatusForm = new MultiPlayerStatusForm(
                    nm: this.NetworkManagerServer,
                    multiplx: this.sim.Multiplayer,
                    ban: BanFilePath,
                    Loc: this.Loc,
                    code: Properties.Settings.Default.MPServerCode,
                    password: Properties.Settings.Default.MPPassword);
                // The status form is centred over this form before it is first shown.
                this.mpStatusForm.Location = ScreenHelper.CenterScreen(this, this.mpStatusForm);

                // Register for the changes in state
                this.NetworkServerStateMonitor.onStateChanged += this.NetworkServerStateMonitor_onStateChanged;

                // The client limit comes from settings and is cast to uint because the server
                // property takes an unsigned count.
                NetworkManagerServer.MaxClients = (uint)Settings.Default.MPMaxClients;

                // The status form reuses the main window's icon.
                this.mpStatusForm.Icon = this.Icon;

                // Setup NetworkManager properties
                this.NetworkManagerServer.AppName = "GelsenkirchenHbf";
                this.NetworkManagerServer.Version = "1.0.0.20";
                // The listening port comes from settings and is set before Listen is called
                // further down.
                this.NetworkManagerServer.Port = Settings.Default.MPPort;

                // A central-server client left from an earlier start is handled first, so the new
                // one created below is the only one raising events into this form.
                if (this.serverCentral != null)
                {
                    // Its handlers are removed before Dispose, so a late rating or uncertified
                    // notice from the old client cannot reach this form.
                    this.serverCentral.notifyUncertified -= new ServerCentral.OnNotifyUncertified(serverCentral_notifyUncertified);
                    this.serverCentral.notifyRating -= new ServerCentral.OnNotifyRating(serverCentral_notifyRating);
                    this.serverCentral.Dispose();
                    this.serverCentral = null;
                }

                // The port-forward flag is cleared for this start. Only a failed port check,
                // handled in portcheck_PortCheckResult, sets it again.
                this.PortForwardProblem = false;

                // The old port checker is unhooked, disposed and cleared, so the later Query call
                // only runs on a checker made for this start.
                if (this.portcheck != null)
                {
                    this.portcheck.PortCheckResult -= new PortCheck.OnPortCheckResult(portcheck_PortCheckResult);
                    this.portcheck.Dispose();
                    this.portcheck = null;
                }

                // Central-server registration and the port check are both created only when
                // publishing is on. Otherwise portcheck stays null and the Query call after Listen
                // is skipped.
                if (Settings.Default.MPPublishToCentralServer)
                {
                    // The registration gets a flag for whether a password is set, not the password
                    // itself, and gets the UI language in lower case.
                    this.serverCentral = new ServerCentral(Settings.Default.MPServerCode, Settings.Default.MPUsername, Settings.Default.MPServername, NetworkManagerServer.AppName, !string.IsNullOrEmpty(Settings.Default.MPPassword), Settings.Default.MPMaxClients, Settings.Default.MPCentralServerURL, Loc.Language.ToLowerInvariant());
                    this.serverCentral.notifyUncertified += new ServerCentral.OnNotifyUncertified(serverCentral_notifyUncertified);
                    this.serverCentral.notifyRating += new ServerCentral.OnNotifyRating(serverCentral_notifyRating);
                    // The port check endpoint is built by appending a fixed path to the configured
                    // central-server URL.
                    this.portcheck = new PortCheck(Settings.Default.MPCentralServerURL + "/portcheck.php", Settings.Default.MPServerCode);
                    this.portcheck.PortCheckResult += new PortCheck.OnPortCheckResult(portcheck_PortCheckResult);

                    // The certified path needs all three: the setting, certified status and a
                    // validated key. If any of them is false, the server connects uncertified.
                    if (Settings.Default.MPRunAsCertified && IsCertifiedMultiPlayer && keyValidated)
                    {
                        PasswordForm passwordForm = new PasswordForm();
                        passwordForm.Location = ScreenHelper.CenterScreen(this, passwordForm);
                        // Prompt for password
                        if (passwordForm.ShowDialog() == DialogResult.OK)
                        {
                            // A certified connect sends the registration GUID and a salted SHA-1
                            // hash of the typed password, never the plain text.
                            this.serverCentral.Connect(regData.guid, SHA1Hasher.Hash(MULTIPLAYER_HASHSALT, passwordForm.password.Text));
                        }
                        else
                        {
                            // If the password dialog is cancelled, the server still registers, but
                            // uncertified, and the user gets a localized notice.
                            this.serverCentral.Connect();
                            MessageBox.Show(Loc.Get(2029), "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    else
                    {
                        this.serverCentral.Connect();
                    }

                    // The keep-alive deadline is set to 120 seconds from now, so the first
                    // keep-alive is due two minutes after registration.
                    TimeToKeepAlive = DateTime.Now.AddSeconds(120);
                }

                // Register for the various NetworkManager events
                this.NetworkManagerServer.ConfirmClientHandshake += NetworkManagerServer_OnConfirmHandshake;
                this.NetworkManagerServer.ConvoButtonClicked += NetworkManagerServer_OnIncomingConvoButtonClicked;
                this.NetworkManagerServer.ClientHandshakeDone += NetworkManagerServer_OnHandshakeDone;
                this.NetworkManagerServer.Log += NetworkManagerServer_LogMessage;
                this.NetworkManagerServer.Hitpoint += NetworkManagerServer_OnHitPointEvent;
                this.NetworkManagerServer.Message += NetworkManagerServer_OnIncomingMessage;
                this.NetworkManagerServer.TelerailCommand += NetworkManagerServer_OnIncomingTelerailCommand;
                this.NetworkManagerServer.CommSystemLocationCommand += NetworkManagerServer_OnIncomingCommSystemLocationCommand;
                this.NetworkManagerServer.ClientConnected += NetworkManagerServer_OnClientConnected;
                this.NetworkManagerServer.ClientDisconnected += NetworkManagerServer_OnClientDisconnected;
                this.NetworkManagerServer.WrittenOrderResult += NetworkManagerServer_OnIncomingWrittenOrderResult;
                this.NetworkManagerServer.TrainChosen += NetworkManagerServer_OnIncomingTrainChoice;
                this.NetworkManagerServer.TimeTableSearch += NetworkManagerServer_OnIncomingTimeTableSearch;
                this.NetworkManagerServer.TileUICommand += NetworkManagerServer_TileUICommand;
                this.NetworkManagerServer.PlaceDescriptor += NetworkManagerServer_PlaceDescriptor;
                this.NetworkManagerServer.MagnetUpdate += NetworkManagerServer_MagnetUpdate; ;
                this.NetworkManagerServer.CollarUpdate += NetworkManagerServer_CollarUpdate;
                this.NetworkManagerServer.ZNP801Update += NetworkManagerServer_ZNP801Update;
                this.NetworkManagerServer.NumberEntryUpdate += NetworkManagerServer_NumberEntryUpdate;

                // Now that everything is wired up, allow incoming connections
                this.NetworkManagerServer.Listen();

                // Forcing an update right after Listen raises onStateChanged at once, so the
                // status label shows the current icon before any real state change happens.
                NetworkServerStateMonitor.ForceUpdate();

                #region Multiplayer setup

                // Simulation-side events from here down each turn a change into packets for
                // clients. They are hooked after Listen, so clients can already be connected when
                // the first of them fires.
                sim.Multiplayer.onCommunicationDataUpdate += Multiplayer_onCommunicationDataUpdate;
                sim.Multiplayer.onPanelDataUpdate += Multiplayer_onPanelDataUpdate;
                sim.Multiplayer.onSuperPanelDataUpdate += Multiplayer_onSuperPanelDataUpdate;
                sim.Multiplayer.onCurrentTrainsUpdate += Multiplayer_onCurrentTrainsUpdate;
                sim.Multiplayer.onEngineeringUpdate += Multiplayer_onEngineeringUpdate;
                sim.Multiplayer.onUpcomingTrainsUpdate += Multiplayer_onUpcomingTrainsUpdate;
                sim.Multiplayer.onBlinkUpdate += Multiplayer_onBlinkUpdate;
                sim.Multiplayer.onDescriptorUpdate += Multiplayer_onDescriptorUpdate;
                sim.Multiplayer.onTelerailUpdate += Multiplayer_onTelerailUpdate;
                sim.Multiplayer.onGroupButtonUpdate += Multiplayer_onGroupButtonUpdate;
                sim.Multiplayer.onConvoButtonsReadyToSend += Multiplayer_onConvoButtonsReadyToSend;
                sim.Multiplayer.onLocationPanelStateReadyToSend += Multiplayer_onLocationPanelStateReadyToSend;
                sim.Multiplayer.onRequestTrainChoices += Multiplayer_onRequestTrainChoices;
                sim.Multiplayer.onDispatcherItemsUpdate += Multiplayer_onDispatcherItemsUpdate;
                sim.Multiplayer.onKnownTrainIDChange += Multiplayer_onKnownTrainIDChange;
                sim.Multiplayer.onVectorTrainIDChange += Multiplayer_onVectorTrainIDChange;
                // Chat from the simulation is routed through the sim object itself, not through
                // sim.Multiplayer.
                sim.onMultiPlayerChat += sim_onMultiPlayerChat;

                sim.Multiplayer.onVectorTileChange += Multiplayer_onVectorTileChange;
                sim.Multiplayer.onVectorBlockIDChange += Multiplayer_onVectorBlockIDChange;
                sim.Multiplayer.onRequestDataToSend += Multiplayer_onRequestDataToSend;
                sim.Multiplayer.onMultiTileChange += Multiplayer_onMultiTileChange;
                sim.Multiplayer.onMagnetUpdate += Multiplayer_onMagnetUpdate;
                sim.Multiplayer.onCollarUpdate += Multiplayer_onCollarUpdate;
                sim.Multiplayer.onBulkUpdate += Multiplayer_onBulkUpdate;
                sim.Multiplayer.onZNP801Changed += Multiplayer_onZNP801Changed;

                // Single-object changes to signals, switches, tracks, distant signals and
                // crossings each go out as a SimObjUpdatePacket. Bulk changes use onBulkUpdate
                // above.
                sim.Multiplayer.onUpdateSignal += Multiplayer_onUpdateSignal;
                sim.Multiplayer.onUpdateSwitch += Multiplayer_onUpdateSwitch;
                sim.Multiplayer.onUpdateTrack += Multiplayer_onUpdateTrack;
                sim.Multiplayer.onUpdateDistantSignal += Multiplayer_onUpdateDistantSignal;
                sim.Multiplayer.onUpdateRRCrossing += Multiplayer_onUpdateRRCrossing;

                // Consist events are what trigger the targeted train-info pushes to clients that
                // looked a train up.
                sim.consistList.onConsistPlatformVisit += consistList_onConsistPlatformVisit;
                sim.consistList.onConsistStopOrStart += consistList_onConsistStopOrStart;
                sim.consistList.onMovementOrdersChange += consistList_onMovementOrdersChange;

                // This flag tells the simulation it is acting as the server.
                sim.IsRunningServer = true;

                #endregion Multiplayer setup

                // The port check runs only after Listen, so the port is already being listened on
                // when it is queried.
                if (this.portcheck != null)
                {
                    this.portcheck.Query();
                }

                // Create new chat window
                this.chatWindow = new Common.Multiplayer.Forms.ChatWindow(backgroundImage: Signals_Basic.Properties.ResourcesGelsenkirchen.gelsenkirchen);

                // Messages typed in the chat window go to chatWindow_onSendMessage for sending.
                this.chatWindow.onSendMessage += this.chatWindow_onSendMessage;

                // Force the window handle to be created in advance
                // This is to make sure BeginInvoke works from other threads
                if (!this.chatWindow.IsHandleCreated)
                {
                    this.chatWindow.CreateControl();
                }

                // Sound updates and the minute and tick timer events are hooked last, after the
                // chat window exists.
                sim.soundManager.onUpdate += soundManager_onUpdate;
                sim.timer.onNewMinute += timer_onNewMinute;
                sim.timer.OnTick += timer_OnTick;
            }
        }

        /// <summary>
        /// Number-entry commands from a client go straight to the simulation's controller. Nothing
        /// is re-broadcast here.
        /// </summary>
        private void NetworkManagerServer_NumberEntryUpdate(object sender, NumberEntryEventArgs e)
        {
            this.sim.numberEntryController.UpdateFromMP(e.Commands);
        }

        /// <summary>
        /// A client's ZNP801 value is applied to the local controller. Other clients receive it
        /// through Multiplayer_onZNP801Changed if the controller raises that.
        /// </summary>
        private void NetworkManagerServer_ZNP801Update(object sender, ZNP801EventArgs e)
        {
            this.sim.znp801Controller.UpdateFromMP(e.Value);
        }

        /// <summary>
        /// A ZNP801 change in the simulation is broadcast to every client with its blink flag.
        /// </summary>
        private void Multiplayer_onZNP801Changed(string value, bool blink)
        {
            this.NetworkManagerServer.SendToAll(new ZNP801Packet(value, blink));
        }

        /// <summary>
        /// All five object lists travel in one BulkSimObjPacket, not as one update packet per
        /// object.
        /// </summary>
        private void Multiplayer_onBulkUpdate(List<Common.Multiplayer.MPTypes.MPTrack> tracks, List<Common.Multiplayer.MPTypes.MPSwitch> switches, List<Common.Multiplayer.MPTypes.MPSignal> signals, List<Common.Multiplayer.MPTypes.MPDistantSignal> distSignals, List<Common.Multiplayer.MPTypes.MPRRCrossing> crossings)
        {
            this.NetworkManagerServer.SendToAll(new BulkSimObjPacket(tracks, switches, signals, distSignals, crossings));
        }

        /// <summary>
        /// A collar change from a client is first broadcast to all clients and then applied to the
        /// local tile grid, so the server and the clients end up with the same button state.
        /// </summary>
        private void NetworkManagerServer_CollarUpdate(object sender, CollarEventArgs e)
        {
            this.NetworkManagerServer.SendToAll(new CollarPacket(e.Data.Button, e.Data.Kind));
            this.sim.TileDisplayGrid.SyncButton(e.Data.Button, e.Data.Kind);
        }

        /// <summary>
        /// Magnet changes made in the simulation are broadcast as one packet holding the whole
        /// list.
        /// </summary>
        private void Multiplayer_onMagnetUpdate(List<Common.Multiplayer.MPTypes.MPMagnet> magnets)
        {
            this.NetworkManagerServer.SendToAll(new MagnetPacket(magnets));
        }

        /// <summary>
        /// A client's magnet change is broadcast first and then synced into the local panel magnets
        /// against the tile grid. This is the same order as the collar handler.
        /// </summary>
        private void NetworkManagerServer_MagnetUpdate(object sender, MagnetEventArgs e)
        {
            this.NetworkManagerServer.SendToAll(new MagnetPacket(e.Magnets));
            this.sim.PanelMagnets.Sync(e.Magnets, this.sim.TileDisplayGrid);
        }

        /// <summary>
        /// Descriptor placements are ignored while sim is null. Otherwise the tile and descriptor
        /// go to the group button form as a train ID set from multiplayer.
        /// </summary>
        private void NetworkManagerServer_PlaceDescriptor(object sender, ClientPlacesDescriptorEventArgs e)
        {
            if (this.sim != null)
            {
                this.sim.groupButtonForm.SetTrainIDFromMultiplayer(e.Tile, e.Descriptor, this.sim);
            }
        }

        private void Multiplayer_onUpdateRRCrossing(Common.Multiplayer.MPTypes.MPRRCrossing xing)
        {
            this.NetworkManagerServer.SendToAll(new SimObjUpdatePacket(xing));
        }

        private void Multiplayer_onUpdateDistantSignal(Common.Multiplayer.MPTypes.MPDistantSignal dist)
        {
            this.NetworkManagerServer.SendToAll(new SimObjUpdatePacket(dist));
        }

        private void Multiplayer_onUpdateTrack(Common.Multiplayer.MPTypes.MPTrack track)
        {
            this.NetworkManagerServer.SendToAll(new SimObjUpdatePacket(track));
        }

        private void Multiplayer_onUpdateSwitch(Common.Multiplayer.MPTypes.MPSwitch sw)
        {
            this.NetworkManagerServer.SendToAll(new SimObjUpdatePacket(sw));
        }

        private void Multiplayer_onUpdateSignal(Common.Multiplayer.MPTypes.MPSignal signal)
        {
            this.NetworkManagerServer.SendToAll(new SimObjUpdatePacket(signal));
        }

        /// <summary>
        /// Every flag of the client's tile command is passed through, so the route runs with the
        /// same revoke, release, via and overlap options the client chose.
        /// </summary>
        private void NetworkManagerServer_TileUICommand(object sender, TileUIEventArgs e)
        {
            this.sim.groupButtonController.ExecuteMultiplayer(e.TileButtons, e.GroupButtons, e.RouteRevokeActivated, e.RouteReleaseActivated, e.AllowedToCatenaryLessTrack, e.ViaRouteActivated, e.OverlapRouteReleaseActivated);
        }

        /// <summary>
        /// The whole current block-ID vector is resent, not only the changed entry.
        /// </summary>
        private void Multiplayer_onVectorBlockIDChange()
        {
            this.NetworkManagerServer.SendToAll(this.sim.Multiplayer.GetCurrentVectorBlockIDs());
        }

        /// <summary>
        /// Like the block-ID handler, this resends the full current train-ID vector.
        /// </summary>
        private void Multiplayer_onVectorTrainIDChange()
        {
            this.NetworkManagerServer.SendToAll(this.sim.Multiplayer.GetCurrentVectorTrainIDs());
        }

        /// <summary>
        /// Runs only while the server is active. Stale recent entries are pruned first, then fresh
        /// train info goes to each still-connected client that recently searched for this train.
        /// </summary>
        private void consistList_onMovementOrdersChange(Consist train)
        {
            if (sim != null && NetworkManagerServer != null && NetworkManagerServer.IsActive)
            {
                // Pruning comes before the lookup so that expired entries are not used to pick
                // recipients.
                sim.Multiplayer.RemoveRecent();
                List<NetworkManagerConnection> recipients;
                if (sim.Multiplayer.ContainsRecent(train.ID, out recipients))
                {
                    foreach (NetworkManagerConnection conn in recipients)
                    {
                        // A recipient may have dropped since its search, so the connection is
                        // checked before each send.
                        if (conn.IsConnected)
                        {
                            NetworkManagerServer.SendTo(conn, sim.GetMultiPlayerTrainInfo(train.ID));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same prune, look-up and send pattern as the movement-order handler, triggered
        /// when a consist stops or starts.
        /// </summary>
        private void consistList_onConsistStopOrStart(Consist consist)
        {
            if (sim != null && NetworkManagerServer != null && NetworkManagerServer.IsActive)
            {
                sim.Multiplayer.RemoveRecent();
                List<NetworkManagerConnection> recipients;
                if (sim.Multiplayer.ContainsRecent(consist.ID, out recipients))
                {
                    foreach (NetworkManagerConnection conn in recipients)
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
        /// Train-ID list changes are sent only while the server is active and the simulation
        /// exists. The ID list is copied to an array for the packet.
        /// </summary>
        private void Multiplayer_onKnownTrainIDChange(TrainIDListUpdatePacket.TrainIDListAction action, List<string> ids)
        {
            if (this.NetworkManagerServer != null && NetworkManagerServer.IsActive && this.sim != null)
            {
                this.NetworkManagerServer.SendToAll(new TrainIDListUpdatePacket(action, ids.ToArray()));
            }
        }

        /// <summary>
        /// The train info goes only to the client that searched. That client is then recorded as
        /// recent for the train, so the consist handlers push later changes to it.
        /// </summary>
        private void NetworkManagerServer_OnIncomingTimeTableSearch(object sender, TimeTableSearchEventArgs e)
        {
            if (this.NetworkManagerServer != null && NetworkManagerServer.IsActive && this.sim != null)
            {
                this.NetworkManagerServer.SendTo(e.Client, this.sim.GetMultiPlayerTrainInfo(e.TrainID));
                this.sim.Multiplayer.SetRecent(e.TrainID, e.Client);
            }
        }

        /// <summary>
        /// Uses the same prune, look-up and send pattern as the movement-order handler, triggered
        /// by a platform visit.
        /// </summary>
        private void consistList_onConsistPlatformVisit(Consist consist)
        {
            if (sim != null && NetworkManagerServer != null && NetworkManagerServer.IsActive)
            {
                sim.Multiplayer.RemoveRecent();
                List<NetworkManagerConnection> recipients;
                if (sim.Multiplayer.ContainsRecent(consist.ID, out recipients))
                {
                    foreach (NetworkManagerConnection conn in recipients)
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
        /// A failure is acted on only while the server is still active. A result arriving after
        /// shutdown is ignored.
        /// </summary>
        private void portcheck_PortCheckResult(bool success, string details)
        {
            if (!success && this.NetworkManagerServer != null && NetworkManagerServer.IsActive)
            {
                // The flag is set and the central-server client is killed, then a localized error
                // naming the configured port is shown.
                this.PortForwardProblem = true;

                if (this.serverCentral != null)
                {
                    this.serverCentral.Kill();
                }
                string one = string.Format(Loc.Get(2031), this.NetworkManagerServer.Port);
                string two = Loc.Get(2032);
                MessageBox.Show(one + "\r\n\r\n" + two, Loc.Get(2033), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The uncertified notice is shown only if the user asked to run certified. An uncertified
        /// run that was intended stays silent.
        /// </summary>
        private void serverCentral_notifyUncertified()
        {
            if (Settings.Default.MPRunAsCertified)
            {
                MessageBox.Show(Loc.Get(2049, "Either you supplied an incorrect password, or your certified credentials do not exist.  The multiplayer server has started normally."), Loc.Get(2050, "Running Uncertified Server"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Receiving a rating is taken as proof of certified status. The simulation is marked as a
        /// certified server, and the rating counts go to the status form.
        /// </summary>
        private void serverCentral_notifyRating(int rating, int logins, int upVotes, int downVotes)
        {
            if (this.mpStatusForm != null)
                this.MPStatusForm.SetRating(rating, logins, upVotes, downVotes);
            if (this.sim != null)
                this.sim.IsRunningCertifiedServer = true;
        }

        /// <summary>
        /// Nothing is sent once the network manager is disposing. The item array is copied into a
        /// new list for the packet.
        /// </summary>
        private void Multiplayer_onDispatcherItemsUpdate(int index, Common.Multiplayer.MPTypes.DispatcherItem[] items, Common.Multiplayer.MPTypes.DispatcherProperties props)
        {
            if (this.NetworkManagerServer != null && !this.NetworkManagerServer.Disposing)
            {
                this.NetworkManagerServer.SendToAll(new DispatcherItemsPacket(index, new List<Common.Multiplayer.MPTypes.DispatcherItem>(items), props));
            }
        }

        /// <summary>
        /// The previous label image is disposed before the new one is assigned, so each state
        /// change frees the bitmap it replaces.
        /// </summary>
        private void NetworkServerStateMonitor_onStateChanged(Bitmap currentImage)
        {
            if (this.MPStateLabel.Image != null)
            {
                this.MPStateLabel.Image.Dispose();
            }
            this.MPStateLabel.Image = currentImage;
            this.MPStateLabel.Visible = true;
        }

        /// <summary>
        /// The chosen train is looked up by its GUID. Unknown or terminated consists are ignored,
        /// so a stale choice from a client does nothing.
        /// </summary>
        private void NetworkManagerServer_OnIncomingTrainChoice(object sender, TrainChosenEventArgs e)
        {
            Consist con = this.sim.consistList.WithID(e.Guid);
            if (con != null && !con.Terminated)
            {
                this.sim.hglLocationForm.HandleMultiplayerTrainChoice(e.ButtonID, con);
            }
        }

        /// <summary>
        /// The requesting user's connection is looked up by username. If that user is no longer
        /// connected, nothing is sent and the choices are dropped.
        /// </summary>
        private void Multiplayer_onRequestTrainChoices(string username, string buttonID, List<Common.Multiplayer.MPTypes.TrainChoice> trains)
        {
            NetworkManagerConnection info = null;

            if (this.NetworkManagerServer != null && this.NetworkManagerServer.IsClientConnected(username, ref info))
            {
                this.NetworkManagerServer.SendTo(info, new TrainChoicesPacket(buttonID, trains));
            }
        }

        /// <summary>
        /// A written-order result is applied only while a conversation is open. Without one the
        /// result is discarded.
        /// </summary>
        private void NetworkManagerServer_OnIncomingWrittenOrderResult(object sender, WrittenOrderResultEventArgs e)
        {
            if (this.sim.commSystem.CurrentConversation != null)
            {
                // For the SIGNAL destination the result becomes the conversation state. The train
                // ID is stored in Tag only when the result carries a non-empty one.
                if (e.Data.Destination == "SIGNAL")
                {
                    if (!string.IsNullOrEmpty(e.Data.TrainID))
                    {
                        this.sim.commSystem.CurrentConversation.State = e.Data.Result;
                        this.sim.commSystem.CurrentConversation.Tag = e.Data.TrainID;
                    }
                    else
                    {
                        this.sim.commSystem.CurrentConversation.State = e.Data.Result;
                    }
                }
                else
                {
                    // For other destinations, crossings in the result are either added to the
                    // written order when issued to the train, or filed under the destination in
                    // CalledRedCap. With no crossings, only the state is set.
                    if (e.Data.Crossings.Count > 0)
                    {
                        this.sim.commSystem.CurrentConversation.State = e.Data.Result;
                        if (e.Data.IssueToTrain)
                            this.sim.commSystem.CurrentConversation.WOCrossings.AddRange(ConvertToRRCGroup(e.Data.Crossings));
                        else
                            this.sim.commSystem.CurrentConversation.CalledRedCap.Add(e.Data.Destination, ConvertToRRCGroup(e.Data.Crossings));
                    }
                    else
                        this.sim.commSystem.CurrentConversation.State = e.Data.Result;
                }
            }
        }

        /// <summary>
        /// Each display unit becomes a crossing group, resolved by its group ID, paired with its
        /// display name. List order is kept, and an empty list gives an empty result.
        /// </summary>
        private IEnumerable<RRCrossingWrittenOrder.RRCGroupWO> ConvertToRRCGroup(List<Common.Multiplayer.MPTypes.MPCrossingWO.DisplayUnit> list)
        {
            List<RRCrossingWrittenOrder.RRCGroupWO> newList = new List<RRCrossingWrittenOrder.RRCGroupWO>();
            foreach (Common.Multiplayer.MPTypes.MPCrossingWO.DisplayUnit disp in list)
            {
                newList.Add(new RRCrossingWrittenOrder.RRCGroupWO(this.sim.CrossingGroupByID(disp.group), disp.displayName));
            }
            return newList;
        }

        /// <summary>
        /// The location panel state is broadcast to every client whenever the simulation reports it
        /// ready.
        /// </summary>
        private void Multiplayer_onLocationPanelStateReadyToSend(Common.Multiplayer.MPTypes.CommSystemLocationUpdate data)
        {
            if (this.NetworkManagerServer != null)
            {
                this.NetworkManagerServer.SendToAll(new CommSystemLocationUpdatePacket(data));
            }
        }

        /// <summary>
        /// The client's command is pressed on the location form with the flag set to true and the
        /// client's username.
        /// </summary>
        private void NetworkManagerServer_OnIncomingCommSystemLocationCommand(object sender, CommSystemLocationCommandEventArgs e)
        {
            this.sim.hglLocationForm.Press(e.Command, true, e.Username);
        }

        /// <summary>
        /// A conversation button click from a client is replayed on the local form along with the
        /// clicking user's name.
        /// </summary>
        private void NetworkManagerServer_OnIncomingConvoButtonClicked(object sender, ConvoButtonClickedEventArgs e)
        {
            this.sim.transForm.ClickButton(e.ID, e.Username);
        }

        private void Multiplayer_onConvoButtonsReadyToSend(Common.Multiplayer.MPTypes.ConvoUpdate data)
        {
            if (this.NetworkManagerServer != null)
            {
                this.NetworkManagerServer.SendToAll(new ConvoButtonsPacket(data));
            }
        }

        /// <summary>
        /// Telerail commands from clients are handed to the simulation's Multiplayer object to
        /// carry out.
        /// </summary>
        private void NetworkManagerServer_OnIncomingTelerailCommand(object sender, TelerailCommandEventArgs e)
        {
            this.sim.Multiplayer.TelerailCommand(e.Command);
        }

        /// <summary>
        /// Only the index, ID and value of the descriptor are packed into the packet.
        /// </summary>
        private void Multiplayer_onDescriptorUpdate(Common.Multiplayer.MPTypes.TrainDescriptors data)
        {
            if (this.NetworkManagerServer != null)
            {
                this.NetworkManagerServer.SendToAll(new DescriptorPacket(data.index, data.ID, data.value));
            }
        }

        private void Multiplayer_onTelerailUpdate(Common.Multiplayer.MPTypes.CommSystemUpdate data)
        {
            if (this.NetworkManagerServer != null)
            {
                this.NetworkManagerServer.SendToAll(new TelerailPacket(data));
            }
        }

        /// <summary>
        /// A started blink sends both panel states A and B. A stopped blink sends only the ID. Any
        /// other change sends state A alone.
        /// </summary>
        private void Multiplayer_onBlinkUpdate(Common.Multiplayer.MPTypes.Blinking data, Common.Multiplayer.MPTypes.BlinkChange change)
        {
            if (this.NetworkManagerServer != null)
            {
                switch (change)
                {
                    case Common.Multiplayer.MPTypes.BlinkChange.BlinkingStarted:
                        this.NetworkManagerServer.SendToAll(new BlinkingUpdatePacket(data.id, new Common.Multiplayer.MPTypes.PanelUpdate(data.A, data.location, data.treeName, true), new Common.Multiplayer.MPTypes.PanelUpdate(data.B, data.location, data.treeName, true)));
                        break;

                    case Common.Multiplayer.MPTypes.BlinkChange.BlinkingStopped:
                        this.NetworkManagerServer.SendToAll(new BlinkingUpdatePacket(data.id));
                        break;

                    default:
                        this.NetworkManagerServer.SendToAll(new BlinkingUpdatePacket(data.id, new Common.Multiplayer.MPTypes.PanelUpdate(data.A, data.location, data.treeName, true)));
                        break;
                }
            }
        }
    }
}
