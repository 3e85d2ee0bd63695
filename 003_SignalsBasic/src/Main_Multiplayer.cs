/*
 * Hosts the multiplayer server from the main form. It starts a listening server, can register it
 * with a central server and run a port check, and relays simulation state to clients.
 * InitMultiplayer hooks server, simulation, consist-list, chat, sound and timer events to
 * handlers. DisconnectMultiplayer unhooks them, closes sockets and nulls NetworkManagerServer so
 * initialisation can run again. Outbound handlers wrap simulation events in packets for all
 * clients or for one socket, and inbound handlers apply client commands to the simulation. Clients
 * that search a train's timetable are remembered, and later changes to that train are pushed only
 * to them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Common.Network;
using RenviRen;
using Common.Network.Packets;
using Common.Network.EventArgs;
using Common.Crypto;
using RenviRen.TrackBits;
using Common.Multiplayer;
using Common.Multiplayer.Forms;
using RenviRen.GamePlay.WrittenOrders;
using Common.Multiplayer.MPTypes;
using System.IO;
using Common.Network.Sockets;
using RenviRen.Vehicles;
using System.Drawing;
using Signals_Basic.MultiPlayer;
using Common.Helpers;
using RenviRen.Simulation;
using Common.Controls;
namespace Signals_Basic
{
    public partial class Main : System.Windows.Forms.Form
    {
        /// <summary>
        /// Builds and starts the server once. The null check on NetworkManagerServer makes further
        /// calls do nothing until DisconnectMultiplayer clears it. Server settings and all client
        /// handlers are in place before Listen opens the port, and the port check is queried only
        /// after that. Precondition: sim and its Multiplayer, consistList, timer and soundManager
        /// must already exist.
        /// </summary>
        private void InitMultiplayer()
        {
            if (NetworkManagerServer == null)
            {
                NetworkManagerServer = new NetworkManagerServer();
                // The state monitor is given the three status icons for waiting, connected and
                // error. Its onStateChanged event, hooked below, hands the current icon to the
                // status label.
                NetworkServerStateMonitor = new StateMonitor(NetworkManagerServer,
                    Properties.Resources.mp_icon_waiting,
                    Properties.Resources.mp_icon_connected,
                    Properties.Resources.mp_icon_error);

                // Element 0 of the command-line arguments is the program's own path, so the ban
                // list file is looked up in the executable's folder rather than the working
                // directory.
                string banFile = System.IO.Path.Combine(Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]), BAN_FILE_NAME);
                // The status form receives the server, the simulation's multiplayer state, the ban
                // file path and the saved server code and password. It is centered over this form
                // but not shown here.
                mpStatusForm = new Forms.MultiPlayerStatusForm(NetworkManagerServer, sim.Multiplayer, banFile, Loc,
                    Properties.Settings.Default.MPServerCode, Properties.Settings.Default.MPPassword);

                mpStatusForm.Location = ScreenHelper.CenterScreen(this, mpStatusForm);
                NetworkServerStateMonitor.onStateChanged += new StateMonitor.StateChanged(NetworkServerStateMonitor_onStateChanged);

                // Port, client limit and identification strings must be set before Listen further
                // down.
                NetworkManagerServer.MaxClients = Properties.Settings.Default.MPMaxClients;
                NetworkManagerServer.AppName = "PostTHengelo";
                NetworkManagerServer.Version = "1.0.4.85";
                NetworkManagerServer.Port = Properties.Settings.Default.MPPort;

                #region Central Server
                // DisconnectMultiplayer only kills the central-server client and leaves it in the
                // field. It is unhooked and disposed here so a restart does not leave two
                // subscriptions to its notifications.
                if (serverCentral != null)
                {
                    serverCentral.notifyUncertified -= new ServerCentral.OnNotifyUncertified(serverCentral_notifyUncertified);
                    serverCentral.notifyRating -= new ServerCentral.OnNotifyRating(serverCentral_notifyRating);
                    serverCentral.Dispose();
                    serverCentral = null;
                }

                // The flag is reset on each start. portcheck_PortCheckResult sets it on failure,
                // which stops keep-alives in timer_OnTick and the Kill call in
                // DisconnectMultiplayer.
                PortForwardProblem = false;

                // The old port checker is unhooked and disposed. It is only replaced below when
                // publishing is on, so with publishing off the field stays null and no check
                // is run further down.
                if (portcheck != null)
                {
                    portcheck.PortCheckResult -= new PortCheck.OnPortCheckResult(portcheck_PortCheckResult);
                    portcheck.Dispose();
                    portcheck = null;
                }

                // When publishing, the central server is told whether a password is required
                // (MPPassword non-empty), the client limit and the lower-cased UI language.
                if (Properties.Settings.Default.MPPublishToCentralServer)
                {
                    serverCentral = new ServerCentral(Properties.Settings.Default.MPServerCode,
                                                      Properties.Settings.Default.MPUsername,
                                                      Properties.Settings.Default.MPServername,
                                                      NetworkManagerServer.AppName,
                                                      !String.IsNullOrEmpty(Properties.Settings.Default.MPPassword),
                                                      Properties.Settings.Default.MPMaxClients,
                                                      Properties.Settings.Default.MPCentralServerURL,
                                                      Loc.Language.ToLowerInvariant());

                    serverCentral.notifyUncertified += new ServerCentral.OnNotifyUncertified(serverCentral_notifyUncertified);
                    serverCentral.notifyRating += new ServerCentral.OnNotifyRating(serverCentral_notifyRating);

                    // The port checker uses the central server's base URL with the portcheck page
                    // appended, and identifies itself by the server code.
                    portcheck = new PortCheck(Properties.Settings.Default.MPCentralServerURL + "/portcheck.php" , Properties.Settings.Default.MPServerCode);
                    portcheck.PortCheckResult += new PortCheck.OnPortCheckResult(portcheck_PortCheckResult);

                    // Certified login is tried only when MPRunAsCertified, IsCertifiedMultiPlayer
                    // and keyValidated are all true; otherwise the plain Connect() overload is
                    // used.
                    if (Properties.Settings.Default.MPRunAsCertified && IsCertifiedMultiPlayer && keyValidated)
                    {
                        //Look if we need to enter a password
                        Forms.PasswordForm pf = new Forms.PasswordForm();
                        pf.Location = ScreenHelper.CenterScreen(this, pf);
                        // On OK the typed password is hashed with MULTIPLAYER_HASHSALT and sent
                        // with regData.guid, so the plain text is not passed on. Cancelling falls
                        // back to the plain Connect() and shows a localized notice.
                        if (pf.ShowDialog() == DialogResult.OK)
                        {
                            //connect with a password
                            serverCentral.Connect(regData.guid, SHA1Hasher.Hash(MULTIPLAYER_HASHSALT, pf.password.Text));
                        }
                        else
                        {
                            //connect without password
                            serverCentral.Connect();
                            MessageBox.Show(Loc.Get(2029), "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                    }
                    else
                    {
                        //connect without password
                        serverCentral.Connect();
                    }
                    // Sets the first keep-alive deadline two minutes after connecting.
                    // timer_OnTick sends KeepAlive on the first tick past it, so connecting at t=0
                    // s gives a keep-alive on the first tick after t=120 s.
                    TimeToKeepAlive = DateTime.Now.AddSeconds(120);
                }
                #endregion

                // These are the inbound client events; DisconnectMultiplayer removes the same
                // thirteen handlers one for one.
                NetworkManagerServer.OnConfirmIncomingHandshake += new NetworkManagerServer.ConfirmIncomingHandshake(NetworkManagerServer_OnConfirmHandshake);
                NetworkManagerServer.OnIncomingConvoButtonClicked += new NetworkManagerServer.IncomingConvoButtonClicked(NetworkManagerServer_OnIncomingConvoButtonClicked);
                NetworkManagerServer.OnIncomingHandshakeDone += new NetworkManagerServer.IncomingHandshakeDone(NetworkManagerServer_OnHandshakeDone);
                NetworkManagerServer.OnLogMessage += new NetworkManager.LogMessage(NetworkManagerServer_LogMessage);
                NetworkManagerServer.OnIncomingHitPoint += new NetworkManagerServer.IncomingHitPoint(NetworkManagerServer_OnHitPointEvent);
                NetworkManagerServer.OnIncomingMessage += new NetworkManagerServer.IncomingMessage(NetworkManagerServer_OnIncomingMessage);
                NetworkManagerServer.OnIncomingTelerailCommand += new NetworkManagerServer.IncomingTelerailCommand(NetworkManagerServer_OnIncomingTelerailCommand);
                NetworkManagerServer.OnIncomingCommSystemLocationCommand += new NetworkManagerServer.IncomingCommSystemLocationCommand(NetworkManagerServer_OnIncomingCommSystemLocationCommand);
                NetworkManagerServer.OnClientConnected += new NetworkManagerServer.ClientConnected(NetworkManagerServer_OnClientConnected);
                NetworkManagerServer.OnClientDisconnected += new NetworkManagerServer.ClientDisconnected(NetworkManagerServer_OnClientDisconnected);
                NetworkManagerServer.OnIncomingWrittenOrderResult += new NetworkManagerServer.IncomingWrittenOrderResult(NetworkManagerServer_OnIncomingWrittenOrderResult);
                NetworkManagerServer.OnIncomingTrainChoice += new NetworkManagerServer.IncomingTrainChoice(NetworkManagerServer_OnIncomingTrainChoice);
                NetworkManagerServer.OnIncomingTimeTableSearch += new NetworkManagerServer.IncomingTimeTableSearch(NetworkManagerServer_OnIncomingTimeTableSearch);
                // Listen starts accepting clients. ForceUpdate then refreshes the status icon at
                // once instead of waiting for the next state change.
                NetworkManagerServer.Listen();
                NetworkServerStateMonitor.ForceUpdate();

                // These hook the simulation's multiplayer updates and chat to handlers in this
                // form. DisconnectMultiplayer removes all fifteen subscriptions again.
                sim.Multiplayer.onCommunicationDataUpdate += new CommunicationDataUpdate(Multiplayer_onCommunicationDataUpdate);
                sim.Multiplayer.onPanelDataUpdate += new PanelDataUpdate(Multiplayer_onPanelDataUpdate);
                sim.Multiplayer.onSuperPanelDataUpdate += new SuperPanelDataUpdate(Multiplayer_onSuperPanelDataUpdate);
                sim.Multiplayer.onCurrentTrainsUpdate += new CurrentTrainsUpdate(Multiplayer_onCurrentTrainsUpdate);
                sim.Multiplayer.onEngineeringUpdate += new EngineeringUpdate(Multiplayer_onEngineeringUpdate);
                sim.Multiplayer.onUpcomingTrainsUpdate += new UpcomingTrainsUpdate(Multiplayer_onUpcomingTrainsUpdate);
                sim.Multiplayer.onBlinkUpdate += new BlinkUpdate(Multiplayer_onBlinkUpdate);
                sim.Multiplayer.onDescriptorUpdate += new DescriptorUpdate(Multiplayer_onDescriptorUpdate);
                sim.Multiplayer.onTelerailUpdate += new TelerailUpdate(Multiplayer_onTelerailUpdate);
                sim.Multiplayer.onConvoButtonsReadyToSend += new ConvoButtonsReadyToSend(Multiplayer_onConvoButtonsReadyToSend);
                sim.Multiplayer.onLocationPanelStateReadyToSend += new LocationPanelStateReadyToSend(Multiplayer_onLocationPanelStateReadyToSend);
                sim.Multiplayer.onRequestTrainChoices += new RequestTrainChoices(Multiplayer_onRequestTrainChoices);
                sim.Multiplayer.onDispatcherItemsUpdate += new DispatcherUpdate(Multiplayer_onDispatcherItemsUpdate);
                sim.Multiplayer.onKnownTrainIDChange += new KnownTrainIDChange(Multiplayer_onKnownTrainIDChange);
                sim.onMultiPlayerChat += new Sim.OnMultiPlayerChat(sim_onMultiPlayerChat);

                // Consist events drive the targeted train-info pushes to clients that recently
                // searched for that train.
                sim.consistList.onConsistPlatformVisit += new OnConsistPlatformVisit(consistList_onConsistPlatformVisit);
                sim.consistList.onConsistStopOrStart += new OnConsistStopOrStart(consistList_onConsistStopOrStart);
                sim.consistList.onMovementOrdersChange += new OnMovementOrdersChange(consistList_onMovementOrdersChange);
                // Marks the simulation as hosting; DisconnectMultiplayer clears this flag and the
                // certified flag.
                sim.IsRunningServer = true;

                // The checker is null when publishing is off, so the external port check runs only
                // for published servers, and only after Listen.
                if (portcheck != null)
                {
                    portcheck.Query();
                }

                // The chat window starts hidden. CreateControl gives it a window handle before it
                // is first shown, so incoming text can be added right away.
                chatWindow = new ChatWindow(Properties.Resources.hengelo_icon);
                chatWindow.onSendMessage += new ChatWindow.OnSendMessge(chatWindow_onSendMessage);
                if (!chatWindow.IsHandleCreated)
                    chatWindow.CreateControl();
                // Sound, minute and tick hooks are attached last, so the minute broadcast and
                // keep-alive checks start only once the server is fully set up.
                sim.soundManager.onUpdate += new Common.Wrappers.SoundUpdateEvent(soundManager_onUpdate);
                sim.timer.onNewMinute += new OnNewMinute(timer_onNewMinute);
                sim.timer.OnTick += new SimTimerTick(timer_OnTick);
            }
        }

        /// <summary>
        /// Pushes fresh train info to each client that searched this train, once its movement
        /// orders change. RemoveRecent runs before the lookup so ContainsRecent sees current
        /// entries. Disconnected sockets are skipped, and nothing is sent while the server is
        /// inactive.
        /// </summary>
        void consistList_onMovementOrdersChange(Consist train)
        {
            if (sim != null && NetworkManagerServer != null && NetworkManagerServer.IsActive)
            {
                sim.Multiplayer.RemoveRecent();   //these sockets could have expired results
                List<J2xSocket> limitedSockets;
                if (sim.Multiplayer.ContainsRecent(train.ID, out limitedSockets))
                {
                    foreach (J2xSocket socket in limitedSockets)
                    {
                        if (socket.IsConnected)
                            NetworkManagerServer.SendTo(socket, sim.GetMultiPlayerTrainInfo(train.ID));
                    }
                }
            }
        }

        /// <summary>
        /// Does the same targeted push as consistList_onMovementOrdersChange when the consist stops
        /// or starts. Only sockets listed for this consist ID that are still connected receive
        /// GetMultiPlayerTrainInfo.
        /// </summary>
        void consistList_onConsistStopOrStart(Consist consist)
        {
            if (sim != null && NetworkManagerServer != null && NetworkManagerServer.IsActive)
            {
                sim.Multiplayer.RemoveRecent();   //these sockets could have expired results
                List<J2xSocket> limitedSockets;
                if (sim.Multiplayer.ContainsRecent(consist.ID, out limitedSockets))
                {
                    foreach (J2xSocket socket in limitedSockets)
                    {
                        if (socket.IsConnected)
                            NetworkManagerServer.SendTo(socket, sim.GetMultiPlayerTrainInfo(consist.ID));
                    }
                }
            }
        }

        /// <summary>
        /// Broadcasts changes to the known train-ID list. The action and the IDs, copied into an
        /// array, go in one packet to every client.
        /// </summary>
        void Multiplayer_onKnownTrainIDChange(Common.Network.Packets.TrainIDListUpdatePacket.TrainIDListAction action, List<string> ids)
        {
            if (NetworkManagerServer != null && NetworkManagerServer.IsActive && sim != null)
            {
                NetworkManagerServer.SendToAll(new Common.Network.Packets.TrainIDListUpdatePacket(action, ids.ToArray()));
            }
        }

        /// <summary>
        /// Answers a client's timetable search directly with the train's info, then records the
        /// client under that train ID via SetRecent. That entry is what lets the consist handlers
        /// push later updates to this client.
        /// </summary>
        void NetworkManagerServer_OnIncomingTimeTableSearch(object sender, TimeTableSearchEventArgs e)
        {
            if (NetworkManagerServer != null && NetworkManagerServer.IsActive && sim != null)
            {
                NetworkManagerServer.SendTo(e.Client, sim.GetMultiPlayerTrainInfo(e.TrainID));
                sim.Multiplayer.SetRecent(e.TrainID, e.Client);
            }
        }

        /// <summary>
        /// Does the same targeted push when a consist visits a platform, so a client following the
        /// train receives the updated info.
        /// </summary>
        void consistList_onConsistPlatformVisit(Consist consist)
        {
            if (sim != null && NetworkManagerServer != null && NetworkManagerServer.IsActive)
            {
                sim.Multiplayer.RemoveRecent();   //these sockets could have expired results
                List<J2xSocket> limitedSockets;
                if (sim.Multiplayer.ContainsRecent(consist.ID, out limitedSockets))
                {
                    foreach (J2xSocket socket in limitedSockets)
                    {
                        if (socket.IsConnected)
                            NetworkManagerServer.SendTo(socket, sim.GetMultiPlayerTrainInfo(consist.ID));
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on a failed check while the server is still active. It sets PortForwardProblem
        /// and kills the central registration, which stops keep-alives and makes
        /// DisconnectMultiplayer skip a second Kill. The local server keeps listening, and the
        /// message names the configured port.
        /// </summary>
        void portcheck_PortCheckResult(bool success, string details)
        {
            if (!success && NetworkManagerServer != null && NetworkManagerServer.IsActive)
            {
                PortForwardProblem = true;
                if (serverCentral != null)
                {
                    serverCentral.Kill();
                }
                string box1 = String.Format(Loc.Get(2031), NetworkManagerServer.Port);
                string box2 = Loc.Get(2032);

                MessageBox.Show(box1 + "\r\n\r\n" + box2, Loc.Get(2033), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// The message is shown only when certified mode was requested; otherwise an uncertified
        /// answer is silent.
        /// </summary>
        void serverCentral_notifyUncertified()
        {
            if (Properties.Settings.Default.MPRunAsCertified)
            {
                MessageBox.Show(Loc.Get(2049, "Either you supplied an incorrect password, or your certified credentials do not exist.  The multiplayer server has started normally."),
                    Loc.Get(2050, "Running Uncertified Server"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// A rating notification updates the status form's figures and sets
        /// IsRunningCertifiedServer, which DisconnectMultiplayer resets.
        /// </summary>
        void serverCentral_notifyRating(int rating, int logins, int upVotes, int downVotes)
        {
            if (mpStatusForm != null)
            {
                this.MPStatusForm.SetRating(rating, logins, upVotes, downVotes);
            }
            if (sim != null)
            {
                sim.IsRunningCertifiedServer = true;
            }
        }

        /// <summary>
        /// Guards on Disposing rather than IsActive. The items array is copied into a new list for
        /// the packet, along with the index and properties.
        /// </summary>
        void Multiplayer_onDispatcherItemsUpdate(int index, DispatcherItem[] items, DispatcherProperties props)
        {
            if (NetworkManagerServer != null && !NetworkManagerServer.Disposing)
            {
                NetworkManagerServer.SendToAll(new Common.Network.Packets.DispatcherItemsPacket(index, new List<DispatcherItem>(items), props));
            }
        }

        /// <summary>
        /// The label owns its image. The previous bitmap is disposed before the new one is
        /// assigned, so a bitmap passed in here must not be used elsewhere later.
        /// </summary>
        void NetworkServerStateMonitor_onStateChanged(Bitmap currentImage)
        {
            if (MPStateLabel.Image != null)
            {
                MPStateLabel.Image.Dispose();
            }
            MPStateLabel.Image = currentImage;
            MPStateLabel.Visible = true;
        }

        /// <summary>
        /// Looks the chosen train up by GUID. A choice for a train that is not found or has
        /// terminated is dropped.
        /// </summary>
        private void NetworkManagerServer_OnIncomingTrainChoice(object sender, TrainChosenEventArgs e)
        {
            Consist train = sim.consistList.WithID(e.Guid);
            if (train != null && !train.Terminated)
            {
                sim.hglLocationForm.HandleMultiplayerTrainChoice(e.ButtonID, train);
            }
        }

        /// <summary>
        /// Sends the choice list only to the named user. IsClientConnected fills socket by ref, and
        /// when it returns false nothing is sent.
        /// </summary>
        private void Multiplayer_onRequestTrainChoices(string username, string buttonID, List<TrainChoice> trains)
        {
            J2xSocket socket = null;
            if (NetworkManagerServer != null && NetworkManagerServer.IsClientConnected(username, ref socket))
            {
                NetworkManagerServer.SendTo(socket, new Common.Network.Packets.TrainChoicesPacket(buttonID, trains));
            }
        }

        /// <summary>
        /// Applies a client's written-order answer to the current conversation, and drops it when
        /// none is open. With crossings listed, the state is stored and the converted crossings go
        /// onto WOCrossings (IssueToTrain) or into CalledRedCap under the destination. With no
        /// crossings, only the state is set.
        /// </summary>
        void NetworkManagerServer_OnIncomingWrittenOrderResult(object sender, WrittenOrderResultEventArgs e)
        {
            if (sim.commSystem.CurrentConversation != null)
            {
                if (e.Data.Crossings.Count > 0)
                {
                    sim.commSystem.CurrentConversation.State = e.Data.Result;
                    if (e.Data.IssueToTrain)
                    {
                        sim.commSystem.CurrentConversation.WOCrossings.AddRange(ConvertToRRCGroup(e.Data.Crossings));
                    }
                    else
                    {
                        sim.commSystem.CurrentConversation.CalledRedCap.Add(e.Data.Destination, ConvertToRRCGroup(e.Data.Crossings));
                    }
                }
                else
                {
                    sim.commSystem.CurrentConversation.State = e.Data.Result;
                }
            }
        }

        /// <summary>
        /// Maps each network display unit to a written-order group by resolving its group ID
        /// through sim.CrossingGroupByID and keeping its display name. Input order is kept, and an
        /// empty list yields an empty list.
        /// </summary>
        private IEnumerable<RRCrossingWrittenOrder.RRCGroupWO> ConvertToRRCGroup(List<MPCrossingWO.DisplayUnit> list)
        {
            List<RRCrossingWrittenOrder.RRCGroupWO> retList = new List<RRCrossingWrittenOrder.RRCGroupWO>();
            foreach (MPCrossingWO.DisplayUnit dis in list)
            {
                retList.Add(new RRCrossingWrittenOrder.RRCGroupWO(sim.CrossingGroupByID(dis.group), dis.displayName));
            }
            return retList;
        }

        /// <summary>
        /// Broadcasts location-panel state to all clients whenever the simulation has it ready.
        /// </summary>
        void Multiplayer_onLocationPanelStateReadyToSend(CommSystemLocationUpdate data)
        {
            if (NetworkManagerServer != null)
            {
                NetworkManagerServer.SendToAll(new Common.Network.Packets.CommSystemLocationUpdatePacket(data));
            }
        }

        /// <summary>
        /// Replays a client's location-panel command on the host's form, passing true and the
        /// client's username to Press.
        /// </summary>
        void NetworkManagerServer_OnIncomingCommSystemLocationCommand(object sender, CommSystemLocationCommandEventArgs e)
        {
            sim.hglLocationForm.Press(e.Command, true, e.Username);
        }

        /// <summary>
        /// Clicks the conversation button on the host's form on behalf of the named client.
        /// </summary>
        void NetworkManagerServer_OnIncomingConvoButtonClicked(object sender, ConvoButtonClickedEventArgs e)
        {
            sim.transForm.ClickButton(e.ID, e.Username);
        }

        /// <summary>
        /// Sends the current conversation buttons to every client.
        /// </summary>
        void Multiplayer_onConvoButtonsReadyToSend(ConvoUpdate data)
        {
            if (NetworkManagerServer != null)
            {
                NetworkManagerServer.SendToAll(new Common.Network.Packets.ConvoButtonsPacket(data));
            }
        }

        /// <summary>
        /// Hands client telerail commands straight to the simulation's multiplayer layer.
        /// </summary>
        void NetworkManagerServer_OnIncomingTelerailCommand(object sender, TelerailCommandEventArgs e)
        {
            sim.Multiplayer.TelerailCommand(e.Command);
        }

        /// <summary>
        /// Sends only the descriptor's index, ID and value, not the whole object.
        /// </summary>
        void Multiplayer_onDescriptorUpdate(TrainDescriptors data)
        {
            if (NetworkManagerServer != null)
            {
                NetworkManagerServer.SendToAll(new DescriptorPacket(data.index, data.ID, data.value));
            }
        }

        void Multiplayer_onTelerailUpdate(CommSystemUpdate data)
        {
            if (NetworkManagerServer != null)
            {
                NetworkManagerServer.SendToAll(new Common.Network.Packets.TelerailPacket(data));
            }
        }

        /// <summary>
        /// Add sends both panel states A and B, Remove sends only the id, and any other change
        /// value is treated as an update that sends state A alone.
        /// </summary>
        void Multiplayer_onBlinkUpdate(Blinking data, BlinkChange change)
        {
            if (NetworkManagerServer != null)
            {
                if (change == BlinkChange.Add)
                {
                    NetworkManagerServer.SendToAll(new BlinkingUpdatePacket(data.id, new PanelUpdate(data.A, data.location, data.treeName, true), new PanelUpdate(data.B, data.location, data.treeName, true)));
                }
                else if (change == BlinkChange.Remove)
                {
                    NetworkManagerServer.SendToAll(new BlinkingUpdatePacket(data.id));
                }
                else //update
                {
                    NetworkManagerServer.SendToAll(new BlinkingUpdatePacket(data.id, new PanelUpdate(data.A, data.location, data.treeName, true)));
                }
            }
        }

        /// <summary>
        /// Tears down what InitMultiplayer built. Timers and flags go first, then every event
        /// handler, then sockets, chat window and monitor, and the server last. InitMultiplayer
        /// must have run, since NetworkManagerServer, chatWindow and sim are used without null
        /// checks. Returns the central server's Kill result for the caller to wait on, or null when
        /// there is no central client or it was killed after a failed port check.
        /// </summary>
        IAsyncResult DisconnectMultiplayer()
        {
            IAsyncResult result = null;

            sim.timer.onNewMinute -= new OnNewMinute(timer_onNewMinute);
            sim.timer.OnTick -= new SimTimerTick(timer_OnTick);
            sim.IsRunningCertifiedServer = false;
            sim.IsRunningServer = false;
            // MaxValue keeps the keep-alive test in timer_OnTick false until InitMultiplayer sets
            // a new deadline.
            TimeToKeepAlive = DateTime.MaxValue;
            // After a port failure the central client was already killed in
            // portcheck_PortCheckResult, so it is not killed twice. The field itself is kept, and
            // InitMultiplayer disposes it on the next start.
            if (serverCentral != null && !PortForwardProblem)
            {
                result = serverCentral.Kill();
            }

            if (mpStatusForm != null)
            {
                mpStatusForm.Dispose();
                mpStatusForm = null;
            }

            NetworkManagerServer.OnConfirmIncomingHandshake -= new NetworkManagerServer.ConfirmIncomingHandshake(NetworkManagerServer_OnConfirmHandshake);
            NetworkManagerServer.OnIncomingHandshakeDone -= new NetworkManagerServer.IncomingHandshakeDone(NetworkManagerServer_OnHandshakeDone);
            NetworkManagerServer.OnLogMessage -= new NetworkManager.LogMessage(NetworkManagerServer_LogMessage);
            NetworkManagerServer.OnIncomingHitPoint -= new NetworkManagerServer.IncomingHitPoint(NetworkManagerServer_OnHitPointEvent);
            NetworkManagerServer.OnIncomingConvoButtonClicked -= new NetworkManagerServer.IncomingConvoButtonClicked(NetworkManagerServer_OnIncomingConvoButtonClicked);
            NetworkManagerServer.OnClientConnected -= new NetworkManagerServer.ClientConnected(NetworkManagerServer_OnClientConnected);
            NetworkManagerServer.OnClientDisconnected -= new NetworkManagerServer.ClientDisconnected(NetworkManagerServer_OnClientDisconnected);
            NetworkManagerServer.OnIncomingMessage -= new NetworkManagerServer.IncomingMessage(NetworkManagerServer_OnIncomingMessage);
            NetworkManagerServer.OnIncomingTelerailCommand -= new NetworkManagerServer.IncomingTelerailCommand(NetworkManagerServer_OnIncomingTelerailCommand);
            NetworkManagerServer.OnIncomingCommSystemLocationCommand -= new NetworkManagerServer.IncomingCommSystemLocationCommand(NetworkManagerServer_OnIncomingCommSystemLocationCommand);
            NetworkManagerServer.OnIncomingWrittenOrderResult -= new NetworkManagerServer.IncomingWrittenOrderResult(NetworkManagerServer_OnIncomingWrittenOrderResult);
            NetworkManagerServer.OnIncomingTrainChoice -= new NetworkManagerServer.IncomingTrainChoice(NetworkManagerServer_OnIncomingTrainChoice);
            NetworkManagerServer.OnIncomingTimeTableSearch -= new NetworkManagerServer.IncomingTimeTableSearch(NetworkManagerServer_OnIncomingTimeTableSearch);

            sim.Multiplayer.onCommunicationDataUpdate -= new CommunicationDataUpdate(Multiplayer_onCommunicationDataUpdate);
            sim.Multiplayer.onPanelDataUpdate -= new PanelDataUpdate(Multiplayer_onPanelDataUpdate);
            sim.Multiplayer.onSuperPanelDataUpdate -= new SuperPanelDataUpdate(Multiplayer_onSuperPanelDataUpdate);
            sim.Multiplayer.onCurrentTrainsUpdate -= new CurrentTrainsUpdate(Multiplayer_onCurrentTrainsUpdate);
            sim.Multiplayer.onEngineeringUpdate -= new EngineeringUpdate(Multiplayer_onEngineeringUpdate);
            sim.Multiplayer.onUpcomingTrainsUpdate -= new UpcomingTrainsUpdate(Multiplayer_onUpcomingTrainsUpdate);
            sim.Multiplayer.onBlinkUpdate -= new BlinkUpdate(Multiplayer_onBlinkUpdate);
            sim.Multiplayer.onDescriptorUpdate -= new DescriptorUpdate(Multiplayer_onDescriptorUpdate);
            sim.Multiplayer.onTelerailUpdate -= new TelerailUpdate(Multiplayer_onTelerailUpdate);
            sim.Multiplayer.onConvoButtonsReadyToSend -= new ConvoButtonsReadyToSend(Multiplayer_onConvoButtonsReadyToSend);
            sim.Multiplayer.onLocationPanelStateReadyToSend -= new LocationPanelStateReadyToSend(Multiplayer_onLocationPanelStateReadyToSend);
            sim.Multiplayer.onRequestTrainChoices -= new RequestTrainChoices(Multiplayer_onRequestTrainChoices);
            sim.Multiplayer.onDispatcherItemsUpdate -= new DispatcherUpdate(Multiplayer_onDispatcherItemsUpdate);
            sim.Multiplayer.onKnownTrainIDChange -= new KnownTrainIDChange(Multiplayer_onKnownTrainIDChange);
            sim.onMultiPlayerChat -= new Sim.OnMultiPlayerChat(sim_onMultiPlayerChat);

            sim.consistList.onConsistPlatformVisit -= new OnConsistPlatformVisit(consistList_onConsistPlatformVisit);
            sim.consistList.onConsistStopOrStart -= new OnConsistStopOrStart(consistList_onConsistStopOrStart);
            sim.consistList.onMovementOrdersChange -= new OnMovementOrdersChange(consistList_onMovementOrdersChange);
            chatWindow.onSendMessage -= new ChatWindow.OnSendMessge(chatWindow_onSendMessage);
            sim.soundManager.onUpdate -= new Common.Wrappers.SoundUpdateEvent(soundManager_onUpdate);

            // CloseAll runs after the handlers are removed, so disconnects from closing clients
            // call no handler in this form. The chat window disposed next is recreated by the next
            // InitMultiplayer.
            NetworkManagerServer.CloseAll();
            chatWindow.Dispose();
            NetworkServerStateMonitor.Disconnect();
            MPStateLabel.Visible = false;

            // Setting the field to null re-arms the guard at the top of InitMultiplayer.
            NetworkManagerServer.Dispose();
            NetworkManagerServer = null;

            return result;
        }

        /// <summary>
        /// Chat raised by the simulation goes to all clients with an empty user name and is echoed
        /// in the host's window. Unlike player chat, it is not gated by MPChatting.
        /// </summary>
        void sim_onMultiPlayerChat(string text)
        {
            NetworkManagerServer.SendToAll(new MessagePacket("", text));
            chatWindow.AddText("", text);
        }

        /// <summary>
        /// Runs on every sim tick but acts only once the deadline has passed, then sets the next
        /// one 120 seconds ahead. With the deadline at t=120 s and a tick at t=121 s, KeepAlive is
        /// sent and the next deadline is t=241 s.
        /// </summary>
        void timer_OnTick(object sender, EventArgs e)
        {
            if (serverCentral != null && !PortForwardProblem && TimeToKeepAlive < DateTime.Now)
            {
                serverCentral.KeepAlive();
                TimeToKeepAlive = DateTime.Now.AddSeconds(120);
            }
        }

        /// <summary>
        /// Once per simulated minute, every client gets the sim clock, the speed multiplier and the
        /// paused flag.
        /// </summary>
        void timer_onNewMinute(object sender)
        {
            if (NetworkManagerServer != null)
            {
                NetworkManagerServer.SendToAll(new Common.Network.Packets.SimTimePacket(sim.timer.Now, sim.timer.SpeedMultiplier, sim.timer.Paused));
            }
        }

        /// <summary>
        /// Message receiverd from a client.
        /// </summary>
        private void NetworkManagerServer_OnIncomingMessage(object sender, MessageEventArgs e)
        {
            // With chatting disabled, client messages are neither relayed nor shown. Otherwise the
            // message goes to every client and appears locally. The window pops up without focus
            // if hidden and pop-ups are on, and flashes three times if the send box lacks focus.
            if (Properties.Settings.Default.MPChatting)
            {
                NetworkManagerServer.SendToAll(new MessagePacket(e.User, e.Message));
                chatWindow.AddText(e.User, e.Message);
                if (!chatWindow.Visible && Properties.Settings.Default.MPChatPopUp)
                {
                    FlashWindow.ShowNoActivate(chatWindow);
                }
                if (!chatWindow.sendBox.Focused)
                {
                    FlashWindow.Flash(chatWindow, 3);
                }
            }
        }

        /// <summary>
        /// called when you enter text into the chat window.
        /// </summary>
        void chatWindow_onSendMessage(string text)
        {
            // The host's own line is always shown locally but sent to clients only with chatting
            // enabled. In that case a hidden window is shown without activation regardless of
            // MPChatPopUp, and it flashes when the send box lacks focus.
            string username = Properties.Settings.Default.MPUsername;
            if (Properties.Settings.Default.MPChatting)
            {
                NetworkManagerServer.SendToAll(new MessagePacket(username, text));
            }
            chatWindow.AddText(username, text);
            if (Properties.Settings.Default.MPChatting)
            {
                if (!chatWindow.Visible)
                {
                    FlashWindow.ShowNoActivate(chatWindow);
                }
                if (!chatWindow.sendBox.Focused)
                {
                    FlashWindow.Flash(chatWindow, 3);
                }
            }
        }

        /// <summary>
        /// When we get a multiplayer event to update upcoming trains, we send it to our clients.
        /// </summary>
        void Multiplayer_onUpcomingTrainsUpdate(List<TrainUpcoming> data)
        {
            if (NetworkManagerServer != null)
            {
                NetworkManagerServer.SendToAll(new Common.Network.Packets.TrainsUpcomingPacket(data));
            }
        }

        /// <summary>
        /// Broadcasts the engineering works list to all clients each time the simulation raises
        /// this update.
        /// </summary>
        void Multiplayer_onEngineeringUpdate(List<Engineering> data)
        {
            if (NetworkManagerServer != null)
            {
                NetworkManagerServer.SendToAll(new Common.Network.Packets.EngineeringWorksPacket(data));
            }
        }
    }
}
