/*
 * Runs the multiplayer server side of the main form and relays state between the simulation and
 * connected clients. InitMultiplayer builds everything once: the network manager, its state
 * monitor and status form, an optional registration with a central server and a port check, then
 * every network and simulation event subscription, and finally starts listening. Handlers
 * subscribed to the network manager apply client input to the simulation, and some of them re-send
 * it to all clients. Handlers on simulation events turn local changes into packets for every
 * client. A per-train "recent" list, filled by timetable searches, decides which clients get later
 * stop, start, platform and movement-order updates for that train.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security.Permissions;
using System.Timers;
using System.Windows.Forms;
using Common.FatController;
using Common.Helpers;
using Common.Multiplayer.Forms;
using RenviRen.Definitions;
using RenviRen.Definitions.Loaders;
using RenviRen.Definitions.TimeTables;
using RenviRen.GamePlay;
using RenviRen.Signalling;
using RenviRen.Simulation;
using RenviRen.Vehicles;
using RenviRen.tiledisplay;
using RenviRen.Audio;
using System.Media;
using RenviRen.Simulation.Elements;
using Microsoft.Win32;
using Common.Crypto;
using Common.Wrappers;
using RenviRen.GamePlay.WrittenOrders;
using Common.Network.EventArgs;
using RenviRen.Definitions.Dispatcher;
using Common.Multiplayer;
using System.DirectoryServices;
using Signals_Basic.Forms;
using Common.Network;
using System.Collections.Concurrent;
using system_de;
using hürth_kalscheuren_data;
using Common.InputHandler;
using Common.InputHandler.Device;

namespace Signals_Basic
{
    public partial class Main : Form
    {
        /// <summary>
        /// Wires up the whole multiplayer server. The steps run in this order: build objects and
        /// copy settings, tear down and rebuild the central-server link, subscribe network
        /// handlers, Listen, subscribe simulation handlers, set IsRunningServer, query the port
        /// check, then create the chat window and hook the sound and timer events.
        /// </summary>
        private void InitMultiplayer()
        {
            // The whole body sits inside this check, so a repeat call does nothing while a network
            // manager already exists.
            if (NetworkManagerServer == null)
            {
                //Set up the MULTIPLAYER system:
                NetworkManagerServer = new Common.Network.NetworkManagerServer(this);
                // The monitor gets the waiting, connected and error bitmaps and raises
                // onStateChanged with one of them; NetworkServerStateMonitor_onStateChanged puts
                // it on the status label.
                NetworkServerStateMonitor = new Signals_Basic.MultiPlayer.StateMonitor(NetworkManagerServer,
                    Properties.Resources.mp_icon_waiting,
                    Properties.Resources.mp_icon_connected,
                    Properties.Resources.mp_icon_error);
                //Local info included as parameters
                string banFile = Path.Combine(Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]), BAN_FILE_NAME);
                // The status form gets the manager, the simulation's multiplayer object, the ban
                // file path, localisation, and the saved server code and password.
                this.mpStatusForm = new Signals_Basic.Forms.MultiPlayerStatusForm(NetworkManagerServer,
                    sim.Multiplayer,
                    banFile,
                    Loc,
                    Properties.Settings.Default.MPServerCode,
                    Properties.Settings.Default.MPPassword);
                mpStatusForm.Location = ScreenHelper.CenterScreen(this, mpStatusForm);
                // Subscribed here so that the ForceUpdate call after Listen already reaches the
                // label handler.
                NetworkServerStateMonitor.onStateChanged += new Signals_Basic.MultiPlayer.StateMonitor.StateChanged(NetworkServerStateMonitor_onStateChanged);

                //Copy the settings data
                NetworkManagerServer.MaxClients = (uint)Properties.Settings.Default.MPMaxClients;
                MPStatusForm.Icon = Icon;
                // AppName must be set before the central-server block below, because it is passed
                // on to ServerCentral.
                NetworkManagerServer.AppName = "Hürth-Kalscheuren";
                NetworkManagerServer.Version = "1.1.0.35";
                NetworkManagerServer.Port = Properties.Settings.Default.MPPort;

                //Start the network manager
                if (serverCentral != null)
                {
                    //try to kill the previous server
                    serverCentral.notifyUncertified -= serverCentral_notifyUncertified;
                    serverCentral.notifyRating -= serverCentral_notifyRating;
                    serverCentral.Dispose();
                    serverCentral = null;
                }
                // Cleared on every start; only a failed port-check result sets it to true again.
                PortForwardProblem = false;
                // The old port checker is unsubscribed and disposed in the same way as the
                // central-server link.
                if (portcheck != null)
                {
                    portcheck.PortCheckResult -= this.portcheck_PortCheckResult;
                    portcheck.Dispose();
                    portcheck = null;
                }

                // When publishing is off, serverCentral and portcheck stay null, and the later
                // null checks on both depend on that.
                if (Properties.Settings.Default.MPPublishToCentralServer)
                {
                    //connect to the central server
                    serverCentral = new ServerCentral(Properties.Settings.Default.MPServerCode,
                            Properties.Settings.Default.MPUsername,
                            Properties.Settings.Default.MPServername,
                            NetworkManagerServer.AppName,
                            !string.IsNullOrEmpty(Properties.Settings.Default.MPPassword),
                            Properties.Settings.Default.MPMaxClients,
                            Properties.Settings.Default.MPCentralServerURL,
                            this.Loc.Language.ToLowerInvariant());
                    // Subscribed before any Connect call, so notifications raised during or after
                    // connecting have a handler.
                    serverCentral.notifyUncertified += serverCentral_notifyUncertified;
                    serverCentral.notifyRating += serverCentral_notifyRating;

                    //handle the port check
                    portcheck = new PortCheck(Properties.Settings.Default.MPCentralServerURL + "/portcheck.php", Properties.Settings.Default.MPServerCode);
                    portcheck.PortCheckResult += this.portcheck_PortCheckResult;

                    // The certified path needs all three: the setting, IsCertifiedMultiPlayer and
                    // keyValidated. If any is false, a plain Connect is used.
                    if (Properties.Settings.Default.MPRunAsCertified == true && IsCertifiedMultiPlayer && keyValidated)
                    {
                        //ask for the password
                        PasswordForm p = new PasswordForm();
                        p.Location = ScreenHelper.CenterScreen(this, p);
                        // On OK, the certified connect sends regData.guid and a SHA1 hash of the
                        // salt and the typed password. On cancel, it falls back to a normal
                        // connect and shows an informational message.
                        if (p.ShowDialog() == DialogResult.OK)
                        {
                            //try to connect as certified
                            serverCentral.Connect(regData.guid, SHA1Hasher.Hash(MULTIPLAYER_HASHSALT, p.password.Text));
                        }
                        else
                        {
                            //cancelled - connect as regular
                            serverCentral.Connect();
                            MessageBox.Show(Loc.Get(2029u),
                                "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                    }
                    else
                    {
                        //use default connection protocol
                        serverCentral.Connect();
                    }
                    // The keep-alive deadline is set 120 seconds ahead, and only when publishing
                    // to the central server.
                    TimeToKeepAlive = DateTime.Now.AddSeconds(120);
                }

                //add event handlers last so that they are not triggered on start-up
                NetworkManagerServer.ConfirmClientHandshake += NetworkManagerServer_OnConfirmHandshake;
                NetworkManagerServer.ConvoButtonClicked += NetworkManagerServer_OnIncomingConvoButtonClicked;
                NetworkManagerServer.ClientHandshakeDone += NetworkManagerServer_OnHandshakeDone;
                NetworkManagerServer.Log += NetworkManagerServer_LogMessage;
                NetworkManagerServer.Hitpoint += NetworkManagerServer_OnHitPointEvent;
                NetworkManagerServer.Message += NetworkManagerServer_OnIncomingMessage;
                NetworkManagerServer.TelerailCommand += NetworkManagerServer_OnIncomingTelerailCommand;
                NetworkManagerServer.CommSystemLocationCommand += NetworkManagerServer_OnIncomingCommSystemLocationCommand;
                NetworkManagerServer.ClientConnected += NetworkManagerServer_OnClientConnected;
                NetworkManagerServer.ClientDisconnected += NetworkManagerServer_OnClientDisconnected;
                NetworkManagerServer.WrittenOrderResult += NetworkManagerServer_OnIncomingWrittenOrderResult;
                NetworkManagerServer.TrainChosen += NetworkManagerServer_OnIncomingTrainChoice;
                NetworkManagerServer.TimeTableSearch += NetworkManagerServer_OnIncomingTimeTableSearch;
                NetworkManagerServer.TileUICommand += NetworkManagerServer_TileUICommand;
                NetworkManagerServer.PlaceDescriptor += NetworkManagerServer_PlaceDescriptor;
                NetworkManagerServer.MagnetUpdate += NetworkManagerServer_MagnetUpdate;
                NetworkManagerServer.CollarUpdate += NetworkManagerServer_CollarUpdate;
                NetworkManagerServer.ZNP801Update += NetworkManagerServer_ZNP801Update;
                NetworkManagerServer.NumberEntryUpdate += NetworkManagerServer_NumberEntryUpdate;
                // Listen comes after every network event subscription above, so no client message
                // can arrive before its handler is attached.
                NetworkManagerServer.Listen();
                // Forces the monitor to report its current state right away, so the status icon
                // appears without waiting for a change.
                NetworkServerStateMonitor.ForceUpdate();

                //The sim events for the multiplayer server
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
                sim.Multiplayer.onConvoButtonsReadyToSend += new Common.Multiplayer.ConvoButtonsReadyToSend(Multiplayer_onConvoButtonsReadyToSend);
                sim.Multiplayer.onLocationPanelStateReadyToSend += new Common.Multiplayer.LocationPanelStateReadyToSend(Multiplayer_onLocationPanelStateReadyToSend);
                sim.Multiplayer.onRequestTrainChoices += new Common.Multiplayer.RequestTrainChoices(Multiplayer_onRequestTrainChoices);
                sim.Multiplayer.onDispatcherItemsUpdate += Multiplayer_onDispatcherItemsUpdate;
                sim.Multiplayer.onKnownTrainIDChange += Multiplayer_onKnownTrainIDChange;
                sim.Multiplayer.onVectorTrainIDChange += Multiplayer_onVectorTrainIDChange;
                sim.onMultiPlayerChat += new RenviRen.Simulation.Sim.OnMultiPlayerChat(sim_onMultiPlayerChat);
                sim.Multiplayer.onVectorTileChange += Multiplayer_onVectorTileChange;
                sim.Multiplayer.onVectorBlockIDChange += Multiplayer_onVectorBlockIDChange;
                sim.Multiplayer.onRequestDataToSend += Multiplayer_onRequestDataToSend;
                sim.Multiplayer.onMultiTileChange += Multiplayer_onMultiTileChange;
                sim.Multiplayer.onMagnetUpdate += Multiplayer_onMagnetUpdate;
                sim.Multiplayer.onCollarUpdate += Multiplayer_onCollarUpdate;
                sim.Multiplayer.onBulkUpdate += Multiplayer_onBulkUpdate;
                sim.Multiplayer.onZNP801Changed += Multiplayer_onZNP801Changed;
                sim.Multiplayer.onUpdateSignal += Multiplayer_onUpdateSignal;
                sim.Multiplayer.onUpdateSwitch += Multiplayer_onUpdateSwitch;
                sim.Multiplayer.onUpdateTrack += Multiplayer_onUpdateTrack;
                sim.Multiplayer.onUpdateDistantSignal += Multiplayer_onUpdateDistantSignal;
                sim.Multiplayer.onUpdateRRCrossing += Multiplayer_onUpdateRRCrossing;

                // These three consist events drive the per-train recent lists that timetable
                // searches fill in.
                sim.consistList.onConsistPlatformVisit += consistList_onConsistPlatformVisit;
                sim.consistList.onConsistStopOrStart += consistList_onConsistStopOrStart;
                sim.consistList.onMovementOrdersChange += consistList_onMovementOrdersChange;

                // Set only after all network and simulation handlers are in place.
                sim.IsRunningServer = true;
                //Start the port check after everything has been said and done
                if (portcheck != null)
                {
                    // The port check runs last, once the manager is listening. A failed result
                    // stops the central-server registration.
                    portcheck.Query();
                }
                // Chat windows
                chatWindow = new ChatWindow(Properties.ResourcesKKAS.kkas);
                chatWindow.onSendMessage += chatWindow_onSendMessage;
                //I will create the handle now so I can update the chat offline
                if (!chatWindow.IsHandleCreated) chatWindow.CreateControl();

                //Sound Related
                sim.soundManager.onUpdate += new SoundUpdateEvent(soundManager_onUpdate);

                // Minute and tick events from the simulation timer are hooked last.
                sim.timer.onNewMinute += new OnNewMinute(timer_onNewMinute);
                sim.timer.OnTick += new SimTimerTick(timer_OnTick);
            }
        }

        /// <summary>
        /// Passes the client's number-entry commands to the simulation's controller. Nothing is
        /// sent back to clients from this handler.
        /// </summary>
        void NetworkManagerServer_NumberEntryUpdate(object sender, NumberEntryEventArgs e)
        {
            sim.numberEntryController.UpdateFromMP(e.Commands);
        }

        /// <summary>
        /// Passes the client's value to the ZNP801 controller. Nothing is re-sent from this handler
        /// itself.
        /// </summary>
        void NetworkManagerServer_ZNP801Update(object sender, ZNP801EventArgs e)
        {
            sim.znp801Controller.UpdateFromMP(e.Value);
        }

        /// <summary>
        /// Sends the current value and its blink flag to every client.
        /// </summary>
        void Multiplayer_onZNP801Changed(string value, bool blink)
        {
            this.NetworkManagerServer.SendToAll(new Common.Network.Packets.ZNP801Packet(value, blink));
        }

        /// <summary>
        /// Sends tracks, switches, signals, distant signals and crossings in one packet, instead of
        /// one SimObjUpdatePacket per object as the single-object handlers below do.
        /// </summary>
        void Multiplayer_onBulkUpdate(
            List<Common.Multiplayer.MPTypes.MPTrack> tracks,
            List<Common.Multiplayer.MPTypes.MPSwitch> switches,
            List<Common.Multiplayer.MPTypes.MPSignal> signals,
            List<Common.Multiplayer.MPTypes.MPDistantSignal> distSignals,
            List<Common.Multiplayer.MPTypes.MPRRCrossing> crossings)
        {
            this.NetworkManagerServer.SendToAll(new Common.Network.Packets.BulkSimObjPacket(
                tracks, switches, signals, distSignals, crossings));
        }

        /// <summary>
        /// A client's collar change is first re-sent to all clients through SendToAll, and then
        /// applied to the local tile grid.
        /// </summary>
        void NetworkManagerServer_CollarUpdate(object sender, CollarEventArgs e)
        {
            this.NetworkManagerServer.SendToAll(new Common.Network.Packets.CollarPacket(e.Data.Button, e.Data.Kind));
            this.sim.TileDisplayGrid.SyncButton(e.Data.Button, e.Data.Kind);
        }

        /// <summary>
        /// A local magnet change from the simulation goes to every client as one packet.
        /// </summary>
        void Multiplayer_onMagnetUpdate(List<Common.Multiplayer.MPTypes.MPMagnet> magnets)
        {
            this.NetworkManagerServer.SendToAll(new Common.Network.Packets.MagnetPacket(magnets));
        }

        /// <summary>
        /// A client's magnet list is rebroadcast first, then synced into the simulation's panel
        /// magnets against the tile grid.
        /// </summary>
        void NetworkManagerServer_MagnetUpdate(object sender, MagnetEventArgs e)
        {
            this.NetworkManagerServer.SendToAll(new Common.Network.Packets.MagnetPacket(e.Magnets));
            this.sim.PanelMagnets.Sync(e.Magnets, this.sim.TileDisplayGrid);
        }

        /// <summary>
        /// Places a client's train descriptor on the given tile through the group-button form, as
        /// long as a simulation exists.
        /// </summary>
        void NetworkManagerServer_PlaceDescriptor(object sender, ClientPlacesDescriptorEventArgs e)
        {
            if (this.sim != null)
            {
                this.sim.groupButtonForm.SetTrainIDFromMultiplayer(e.Tile, e.Descriptor, this.sim);
            }
        }

        /// <summary>
        /// Each of the five single-object handlers here wraps one changed simulation object in a
        /// SimObjUpdatePacket and sends it to every client.
        /// </summary>
        void Multiplayer_onUpdateRRCrossing(Common.Multiplayer.MPTypes.MPRRCrossing xing)
        {
            this.NetworkManagerServer.SendToAll(new Common.Network.Packets.SimObjUpdatePacket(xing));
        }

        void Multiplayer_onUpdateDistantSignal(Common.Multiplayer.MPTypes.MPDistantSignal dist)
        {
            this.NetworkManagerServer.SendToAll(new Common.Network.Packets.SimObjUpdatePacket(dist));
        }

        void Multiplayer_onUpdateTrack(Common.Multiplayer.MPTypes.MPTrack track)
        {
            this.NetworkManagerServer.SendToAll(new Common.Network.Packets.SimObjUpdatePacket(track));
        }

        void Multiplayer_onUpdateSwitch(Common.Multiplayer.MPTypes.MPSwitch sw)
        {
            this.NetworkManagerServer.SendToAll(new Common.Network.Packets.SimObjUpdatePacket(sw));
        }

        void Multiplayer_onUpdateSignal(Common.Multiplayer.MPTypes.MPSignal signal)
        {
            this.NetworkManagerServer.SendToAll(new Common.Network.Packets.SimObjUpdatePacket(signal));
        }

        /// <summary>
        /// Passes the client's tile and group buttons and five route flags straight to the
        /// group-button controller. No packet is sent from here.
        /// </summary>
        private void NetworkManagerServer_TileUICommand(object sender, TileUIEventArgs e)
        {
            this.sim.groupButtonController.ExecuteMultiplayer(e.TileButtons, e.GroupButtons,
                e.RouteRevokeActivated, e.RouteReleaseActivated, e.AllowedToCatenaryLessTrack, e.ViaRouteActivated, e.OverlapRouteReleaseActivated);
        }

        /// <summary>
        /// Sends the whole current set of block IDs, not just the change. The multiplayer object
        /// builds the packet that SendToAll sends.
        /// </summary>
        private void Multiplayer_onVectorBlockIDChange()
        {
            this.NetworkManagerServer.SendToAll(this.sim.Multiplayer.GetCurrentVectorBlockIDs());
        }

        /// <summary>
        /// Sends the whole current set of train IDs in the same way as the block ID handler.
        /// </summary>
        private void Multiplayer_onVectorTrainIDChange()
        {
            this.NetworkManagerServer.SendToAll(this.sim.Multiplayer.GetCurrentVectorTrainIDs());
        }

        /// <summary>
        /// Runs only while the server is active. RemoveRecent is called before every lookup. Each
        /// still-connected client on the train's recent list then gets freshly built train info,
        /// which is built again for each connection.
        /// </summary>
        void consistList_onMovementOrdersChange(Consist train)
        {
            //inform the recent players about the movement orders change.
            if (this.sim != null && this.NetworkManagerServer != null && this.NetworkManagerServer.IsActive)
            {
                this.sim.Multiplayer.RemoveRecent();
                List<NetworkManagerConnection> list;
                if (this.sim.Multiplayer.ContainsRecent(train.ID, out list))
                {
                    foreach (NetworkManagerConnection conn in list)
                    {
                        if (conn.IsConnected)
                        {
                            this.NetworkManagerServer.SendTo(conn,
                                this.sim.GetMultiPlayerTrainInfo(train.ID));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same recent-list pattern as the movement-order handler, triggered when a consist stops
        /// or starts.
        /// </summary>
        void consistList_onConsistStopOrStart(Consist consist)
        {
            //inform the recent players about the stop or start.
            if (this.sim != null && this.NetworkManagerServer != null && this.NetworkManagerServer.IsActive)
            {
                this.sim.Multiplayer.RemoveRecent();
                List<NetworkManagerConnection> list;
                if (this.sim.Multiplayer.ContainsRecent(consist.ID, out list))
                {
                    foreach (NetworkManagerConnection conn in list)
                    {
                        if (conn.IsConnected)
                        {
                            this.NetworkManagerServer.SendTo(conn,
                                this.sim.GetMultiPlayerTrainInfo(consist.ID));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The action and the changed IDs are copied into an array for the list-update packet sent
        /// to all clients.
        /// </summary>
        void Multiplayer_onKnownTrainIDChange
            (Common.Network.Packets.TrainIDListUpdatePacket.TrainIDListAction action, List<string> ids)
        {
            //whenever known train IDs changes, tell the clients about it.
            if (this.NetworkManagerServer != null && this.NetworkManagerServer.IsActive && this.sim != null)
            {
                this.NetworkManagerServer.SendToAll(
                    new Common.Network.Packets.TrainIDListUpdatePacket(action, ids.ToArray()));
            }
        }

        /// <summary>
        /// Answers only the client that searched, then records that client against the train. For
        /// example, if client A looks up train X, A gets X's info now, and again later whenever X
        /// stops, starts, visits a platform or changes orders while A stays connected.
        /// </summary>
        void NetworkManagerServer_OnIncomingTimeTableSearch(object sender, TimeTableSearchEventArgs e)
        {
            //send multiplayer data about the suggested train
            if (this.NetworkManagerServer != null && this.NetworkManagerServer.IsActive && this.sim != null)
            {
                this.NetworkManagerServer.SendTo(e.Client,
                    this.sim.GetMultiPlayerTrainInfo(e.TrainID));
                //add to the recent list for the train so that movement orders changes can be sent
                this.sim.Multiplayer.SetRecent(e.TrainID, e.Client);
            }
        }

        /// <summary>
        /// Same recent-list pattern again, triggered by a platform visit.
        /// </summary>
        void consistList_onConsistPlatformVisit(Consist consist)
        {
            //inform the recent players about the platform visit.
            if (this.sim != null && this.NetworkManagerServer != null && this.NetworkManagerServer.IsActive)
            {
                this.sim.Multiplayer.RemoveRecent();
                List<NetworkManagerConnection> list;
                if (this.sim.Multiplayer.ContainsRecent(consist.ID, out list))
                {
                    foreach (NetworkManagerConnection conn in list)
                    {
                        if (conn.IsConnected)
                        {
                            this.NetworkManagerServer.SendTo(conn,
                                this.sim.GetMultiPlayerTrainInfo(consist.ID));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A successful check does nothing, and so does a failure while the server is inactive. On
        /// failure, the central-server link is killed but the network manager keeps listening. The
        /// warning text is formatted with the configured port.
        /// </summary>
        void portcheck_PortCheckResult(bool success, string details)
        {
            //if the port check was unsuccessful
            if (!success && this.NetworkManagerServer != null && this.NetworkManagerServer.IsActive)
            {
                PortForwardProblem = true;
                //kill the server
                if (this.serverCentral != null)
                {
                    this.serverCentral.Kill();
                }

                //notify the user
                string warning = string.Format(Loc.Get(2031u),
                    NetworkManagerServer.Port);
                string warningConcern = Loc.Get(2032u);
                MessageBox.Show(warning + "\r\n\r\n" + warningConcern,
                    Loc.Get(2033u), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// The message appears only when the user asked to run certified; otherwise the fallback to
        /// uncertified is silent.
        /// </summary>
        void serverCentral_notifyUncertified()
        {
            if (Signals_Basic.Properties.Settings.Default.MPRunAsCertified == true)
            {
                MessageBox.Show(Loc.Get(2049u,
                    "Either you supplied an incorrect password, or your certified credentials do not exist.  The multiplayer server has started normally."),
                    Loc.Get(2050u, "Running Uncertified Server"),
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Passes the rating figures to the status form, and also marks the simulation as running a
        /// certified server. Nothing here clears that flag again.
        /// </summary>
        void serverCentral_notifyRating(int rating, int logins, int upVotes, int downVotes)
        {
            if (this.mpStatusForm != null)
            {
                this.MPStatusForm.SetRating(rating, logins, upVotes, downVotes);
            }
            if (this.sim != null)
            {
                this.sim.IsRunningCertifiedServer = true;
            }
        }

        /// <summary>
        /// Guarded by Disposing rather than IsActive, unlike the train-related handlers. The item
        /// array is copied into a new list for the packet.
        /// </summary>
        void Multiplayer_onDispatcherItemsUpdate(int index, Common.Multiplayer.MPTypes.DispatcherItem[] items,
            Common.Multiplayer.MPTypes.DispatcherProperties props)
        {
            if (this.NetworkManagerServer != null && !this.NetworkManagerServer.Disposing)
            {
                this.NetworkManagerServer.SendToAll(new Common.Network.Packets.DispatcherItemsPacket(index,
                    new List<Common.Multiplayer.MPTypes.DispatcherItem>(items), props));
            }
        }

        /// <summary>
        /// The label's previous image is disposed before the new one is assigned, and the label is
        /// made visible on the first state change.
        /// </summary>
        void NetworkServerStateMonitor_onStateChanged(Bitmap currentImage)
        {
            //Tray icons
            if (MPStateLabel.Image != null)
                MPStateLabel.Image.Dispose();
            MPStateLabel.Image = currentImage;
            MPStateLabel.Visible = true;
        }

        /// <summary>
        /// The train is looked up by e.Guid. A missing or terminated consist makes the choice get
        /// dropped silently.
        /// </summary>
        void NetworkManagerServer_OnIncomingTrainChoice(object sender, TrainChosenEventArgs e)
        {
            //get the train from the ID
            Consist consist = this.sim.consistList.WithID(e.Guid);
            //try not to edit trains that are terminated.
            if (consist != null && !consist.Terminated)
            {
                this.sim.hglLocationForm.HandleMultiplayerTrainChoice(e.ButtonID, consist);
            }
        }

        /// <summary>
        /// Sends the choices only to the connection whose username matches. If that user is not
        /// connected, nothing is sent.
        /// </summary>
        void Multiplayer_onRequestTrainChoices(string username, string buttonID, List<Common.Multiplayer.MPTypes.TrainChoice> trains)
        {
            //Find a connection that matches the username
            NetworkManagerConnection conn = null;
            if (this.NetworkManagerServer != null && this.NetworkManagerServer.IsClientConnected(username, ref conn))
            {
                this.NetworkManagerServer.SendTo(conn, new Common.Network.Packets.TrainChoicesPacket(buttonID, trains));
            }
        }

        /// <summary>
        /// Ignored when there is no current conversation. Every branch copies the result into the
        /// conversation state. A "SIGNAL" destination also tags the conversation with the train ID
        /// when one is given. For other destinations, crossings are either appended to the
        /// conversation when issued to the train, or added to CalledRedCap under the destination.
        /// </summary>
        void NetworkManagerServer_OnIncomingWrittenOrderResult(object sender, WrittenOrderResultEventArgs e)
        {
            if (this.sim.commSystem.CurrentConversation != null)
            {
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
                    //crossing WO
                    if (e.Data.Crossings.Count > 0)
                    {
                        this.sim.commSystem.CurrentConversation.State = e.Data.Result;
                        if (e.Data.IssueToTrain)
                        {
                            //add to the conversation.
                            this.sim.commSystem.CurrentConversation.WOCrossings.AddRange(
                                ConvertToRRCGroup(e.Data.Crossings));
                        }
                        else
                        {
                            //add to phone.
                            this.sim.commSystem.CurrentConversation.CalledRedCap.Add(e.Data.Destination,
                                ConvertToRRCGroup(e.Data.Crossings));
                        }
                    }
                    else
                    {
                        //no wo
                        this.sim.commSystem.CurrentConversation.State = e.Data.Result;
                    }
                }
            }
        }

        /// <summary>
        /// Each display unit becomes a crossing-group order, with its group ID resolved through
        /// CrossingGroupByID and its display name kept. Order is preserved, and an empty list gives
        /// an empty result.
        /// </summary>
        private IEnumerable<RRCrossingWrittenOrder.RRCGroupWO> ConvertToRRCGroup(List<Common.Multiplayer.MPTypes.MPCrossingWO.DisplayUnit> list)
        {
            List<RRCrossingWrittenOrder.RRCGroupWO> grp = new List<RRCrossingWrittenOrder.RRCGroupWO>();
            foreach (var item in list)
            {
                grp.Add(new RRCrossingWrittenOrder.RRCGroupWO(this.sim.CrossingGroupByID(item.group), item.displayName));
            }
            return grp;
        }

        /// <summary>
        /// Broadcasts the location panel state once a network manager exists.
        /// </summary>
        void Multiplayer_onLocationPanelStateReadyToSend(Common.Multiplayer.MPTypes.CommSystemLocationUpdate data)
        {
            if (this.NetworkManagerServer != null)
            {
                this.NetworkManagerServer.SendToAll(new Common.Network.Packets.CommSystemLocationUpdatePacket(data));
            }
        }

        /// <summary>
        /// Presses the client's command on the location form and passes the username. The second
        /// argument is always true here.
        /// </summary>
        void NetworkManagerServer_OnIncomingCommSystemLocationCommand(object sender, CommSystemLocationCommandEventArgs e)
        {
            this.sim.hglLocationForm.Press(e.Command, true, e.Username);
        }

        /// <summary>
        /// Clicks the conversation button with the given ID on behalf of the named client.
        /// </summary>
        void NetworkManagerServer_OnIncomingConvoButtonClicked(object sender, ConvoButtonClickedEventArgs e)
        {
            this.sim.transForm.ClickButton(e.ID, e.Username);
        }

        /// <summary>
        /// Broadcasts the conversation buttons once a network manager exists.
        /// </summary>
        void Multiplayer_onConvoButtonsReadyToSend(Common.Multiplayer.MPTypes.ConvoUpdate data)
        {
            if (this.NetworkManagerServer != null)
            {
                this.NetworkManagerServer.SendToAll(new Common.Network.Packets.ConvoButtonsPacket(data));
            }
        }


        /// <summary>
        /// Passes the client's telerail command to the simulation's multiplayer object.
        /// </summary>
        void NetworkManagerServer_OnIncomingTelerailCommand(object sender, TelerailCommandEventArgs e)
        {
            this.sim.Multiplayer.TelerailCommand(e.Command);
        }

        /// <summary>
        /// The descriptor's index, ID and value are unpacked into a DescriptorPacket for all
        /// clients.
        /// </summary>
        void Multiplayer_onDescriptorUpdate(Common.Multiplayer.MPTypes.TrainDescriptors data)
        {
            if (this.NetworkManagerServer != null)
            {
                this.NetworkManagerServer.SendToAll(
                    new Common.Network.Packets.DescriptorPacket(
                        data.index, data.ID, data.value));
            }
        }

        /// <summary>
        /// Wraps the comm-system update in a TelerailPacket for all clients.
        /// </summary>
        void Multiplayer_onTelerailUpdate(Common.Multiplayer.MPTypes.CommSystemUpdate data)
        {
            if (this.NetworkManagerServer != null)
            {
                this.NetworkManagerServer.SendToAll(
                    new Common.Network.Packets.TelerailPacket(data));
            }
        }

        /// <summary>
        /// There are three cases. AToB sends both states, A and B, as panel updates with the same
        /// location and tree name. StopBlink sends only the ID. Any other change sends only state
        /// A. For example, an AToB change for a blinking item sends one packet that carries both
        /// states.
        /// </summary>
        void Multiplayer_onBlinkUpdate(Common.Multiplayer.MPTypes.Blinking data,
            Common.Multiplayer.MPTypes.BlinkChange change)
        {
            if (this.NetworkManagerServer != null)
            {
                if (change == Common.Multiplayer.MPTypes.BlinkChange.AToB)
                {
                    this.NetworkManagerServer.SendToAll(
                        new Common.Network.Packets.BlinkingUpdatePacket(data.id,
                        new Common.Multiplayer.MPTypes.PanelUpdate(data.A, data.location, data.treeName, true),
                        new Common.Multiplayer.MPTypes.PanelUpdate(data.B, data.location, data.treeName, true)));
                }
                else if (change == Common.Multiplayer.MPTypes.BlinkChange.StopBlink)
                {
                    this.NetworkManagerServer.SendToAll(
                        new Common.Network.Packets.BlinkingUpdatePacket(data.id));
                }
                else
                {
                    this.NetworkManagerServer.SendToAll(
                        new Common.Network.Packets.BlinkingUpdatePacket(data.id,
                        new Common.Multiplayer.MPTypes.PanelUpdate(data.A, data.location, data.treeName, true)));
                }
            }
        }
    }
}
