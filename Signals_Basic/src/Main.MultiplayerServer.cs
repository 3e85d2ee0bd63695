/*
 * Runs the server side of multiplayer from the main form. Simulation events from sim.Multiplayer,
 * sim.consistList, the sim timer and the sound manager are turned into packets and broadcast to
 * every client, or sent to one client. Incoming client events (clicks, button presses, written
 * order results, train choices, timetable searches, chat) are replayed into the simulation as if
 * done locally, tagged with the client's username where the call accepts one.
 * NetworkManagerServer, serverCentral, PortForwardProblem, TimeToKeepAlive and chatWindow are
 * shared by all handlers. DisconnectMultiplayer unsubscribes every handler before it disposes the
 * server and sets it to null.
 */
using Common.Controls;
using Common.Debug;
using Common.Multiplayer.MPTypes;
using Common.Network;
using Common.Network.EventArgs;
using Common.Network.Packets;
using Common.VectorUI;
using Common.Wrappers;
using RenviRen.GamePlay.WrittenOrders;
using RenviRen.UI.TileDrawing;
using RenviRen.Vehicles;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
namespace Signals_Basic
{
	public partial class Main : Form
	{
		#region Multiplayer Server Code

		/// <summary>
		/// Replies to a timetable search with the train's info, sent only to the asking client. The
		/// client is then recorded against the train ID, so consistList_onConsistPlatformVisit can
		/// push fresh info to it later.
		/// </summary>
		private void NetworkManagerServer_OnIncomingTimeTableSearch(object sender, TimeTableSearchEventArgs e)
		{
			// Ignores searches that arrive while the server is inactive or no simulation is
			// loaded.
			if (NetworkManagerServer != null && NetworkManagerServer.IsActive && sim != null)
			{
				NetworkManagerServer.SendTo(e.Client, sim.GetMultiPlayerTrainInfo(e.TrainID));
				sim.Multiplayer.SetRecent(e.TrainID, e.Client);
			}
		}

		/// <summary>
		/// On each platform visit, resends the train's info to every client recorded for that train
		/// by a timetable search.
		/// </summary>
		private void consistList_onConsistPlatformVisit(Consist consist)
		{
			if (sim != null && NetworkManagerServer != null && NetworkManagerServer.IsActive)
			{
				// RemoveRecent runs on every visit before the lookup, so ContainsRecent sees the
				// list only after that call.
				sim.Multiplayer.RemoveRecent();
				List<NetworkManagerConnection> clients;
				if (sim.Multiplayer.ContainsRecent(consist.ID, out clients))
				{
					foreach (NetworkManagerConnection cl in clients)
					{
						// Clients stay in the recent list after they drop, so disconnected ones
						// are skipped instead of sent to.
						if (cl.IsConnected)
						{
							NetworkManagerServer.SendTo(cl, sim.GetMultiPlayerTrainInfo(consist.ID));
						}
					}
				}
			}
		}

		/// <summary>
		/// Reacts only when the port check fails while the server is active. PortForwardProblem
		/// then suppresses keep-alives and user count changes, and it stops DisconnectMultiplayer
		/// from calling Kill a second time, because serverCentral is killed here.
		/// </summary>
		private void portcheck_PortCheckResult(bool success, string details)
		{
			if (!success && NetworkManagerServer != null && NetworkManagerServer.IsActive)
			{
				PortForwardProblem = true;
				if (serverCentral != null)
					serverCentral.Kill();
				
				// The port number fills the localized format, and the message is that line, a
				// blank line, then the description.
				string labelText = String.Format(Loc.Get(2031), NetworkManagerServer.Port);
				string description = Loc.Get(2032);
				string message = labelText + "\r\n\r\n" + description;
				MessageBox.Show(message, Loc.Get(2033), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// The warning shows only if the settings asked for a certified run. Otherwise the
		/// uncertified fallback happens silently.
		/// </summary>
		private void serverCentral_notifyUncertified()
		{
			if (Signals_Basic.Properties.Settings.Default.MPRunAsCertified)
			{
				MessageBox.Show(Loc.Get(2049, "Either you supplied an incorrect password, or your certified credentials do not exist.  The multiplayer server has started normally."), Loc.Get(2050, "Running Uncertified Server"), MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// A rating report is taken as confirmation of a certified server, so
		/// IsRunningCertifiedServer is set here. The status form is updated only when one is open.
		/// </summary>
		private void serverCentral_notifyRating(int rating, int logins, int upVotes, int downVotes)
		{
			if (mpStatusForm != null)
			{
				MPStatusForm.SetRating(rating, logins, upVotes, downVotes);
			}
			if (sim != null)
			{
				sim.IsRunningCertifiedServer = true;
			}
		}

		/// <summary>
		/// Broadcasts dispatcher items with the array copied into a new list. The check is on
		/// Disposing, not IsActive.
		/// </summary>
		private void Multiplayer_onDispatcherItemsUpdate(int index, DispatcherItem[] items, DispatcherProperties props)
		{
			if (NetworkManagerServer != null && !NetworkManagerServer.Disposing)
			{
				NetworkManagerServer.SendToAll(new DispatcherItemsPacket(index, new List<DispatcherItem>(items), props));
			}
		}

		/// <summary>
		/// The previous status image is disposed before the new one replaces it. As a result,
		/// currentImage must not be disposed or reused by the caller, because the next state change
		/// disposes it.
		/// </summary>
		private void NetworkServerStateMonitor_onStateChanged(Bitmap currentImage)
		{
			if (MPStateLabel.Image != null)
			{
				MPStateLabel.Image.Dispose();
			}
			MPStateLabel.Image = currentImage;
			MPStateLabel.Visible = true;
		}

		/// <summary>
		/// Applies a client's pick from a list sent by Multiplayer_onRequestTrainChoices under the
		/// same button ID. Unknown or terminated trains are ignored.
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
		/// Sends the choices only to the named user. If that user is not connected, nothing is
		/// sent.
		/// </summary>
		private void Multiplayer_onRequestTrainChoices(string username, string buttonID, List<TrainChoice> trains)
		{
			NetworkManagerConnection client = null;
			if (NetworkManagerServer != null && NetworkManagerServer.IsClientConnected(username, out client))
			{
				NetworkManagerServer.SendTo(client, new TrainChoicesPacket(buttonID, trains));
			}

		}

		/// <summary>
		/// Applies a client's written order reply to the current conversation; the reply is dropped
		/// when no conversation is open. Every branch sets State to the result, and the branches
		/// differ only in the extra data stored.
		/// </summary>
		private void NetworkManagerServer_OnIncomingWrittenOrderResult(object sender, WrittenOrderResultEventArgs e)
		{
			if (sim.commSystem.CurrentConversation != null)
			{
				// For the SIGNAL destination, the train ID is also kept in Tag when one is
				// supplied.
				if (e.Data.Destination == "SIGNAL")
				{
					if (!String.IsNullOrEmpty(e.Data.TrainID))
					{
						sim.commSystem.CurrentConversation.State = e.Data.Result;
						sim.commSystem.CurrentConversation.Tag = e.Data.TrainID;
					}
					else
					{
						sim.commSystem.CurrentConversation.State = e.Data.Result;
					}
				}
				else if (e.Data.Crossings.Count > 0)
				{
					// With crossings listed, the groups go to WOCrossings when the order is issued
					// to the train. Otherwise they are stored under the destination in
					// CalledRedCap.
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
		/// Builds one group per display unit, in the same order, looking each up with
		/// sim.CrossingGroupByID and keeping its display name. An empty list yields an empty list.
		/// </summary>
		private IEnumerable<RRCrossingWrittenOrder.RRCGroupWO> ConvertToRRCGroup(List<MPCrossingWO.DisplayUnit> list)
		{
			List<RRCrossingWrittenOrder.RRCGroupWO> groups = new List<RRCrossingWrittenOrder.RRCGroupWO>();
			foreach (var item in list)
			{
				groups.Add(new RRCrossingWrittenOrder.RRCGroupWO(sim.CrossingGroupByID(item.group), item.displayName));
			}
			return groups;
		}

		private void Multiplayer_onLocationPanelStateReadyToSend(CommSystemLocationUpdate data)
		{
			if (NetworkManagerServer != null)
			{
				NetworkManagerServer.SendToAll(new CommSystemLocationUpdatePacket(data));
			}

		}
		/// <summary>
		/// Replays the client's location panel command as a press, passing the client's username
		/// along.
		/// </summary>
		private void NetworkManagerServer_OnIncomingCommSystemLocationCommand(object sender, CommSystemLocationCommandEventArgs e)
		{
			sim.hglLocationForm.Press(e.Command, true, e.Username);
		}

		/// <summary>
		/// Clicks the same conversation button on the host, attributed to the client's username.
		/// </summary>
		private void NetworkManagerServer_OnIncomingConvoButtonClicked(object sender, ConvoButtonClickedEventArgs e)
		{
			sim.transForm.ClickButton(e.ID, e.Username);
		}

		private void Multiplayer_onConvoButtonsReadyToSend(ConvoUpdate data)
		{
			if (NetworkManagerServer != null)
			{
				NetworkManagerServer.SendToAll(new ConvoButtonsPacket(data));
			}
		}


		/// <summary>
		/// Passes the raw command straight to sim.Multiplayer.
		/// </summary>
		private void NetworkManagerServer_OnIncomingTelerailCommand(object sender, TelerailCommandEventArgs e)
		{
			sim.Multiplayer.TelerailCommand(e.Command);
		}

		/// <summary>
		/// The packet carries only the descriptor's index, ID and value.
		/// </summary>
		private void Multiplayer_onDescriptorUpdate(TrainDescriptors data)
		{
			if (NetworkManagerServer != null)
			{
				NetworkManagerServer.SendToAll(new DescriptorPacket(data.index, data.ID, data.value));
			}
		}

		private void Multiplayer_onTelerailUpdate(CommSystemUpdate data)
		{
			//create our packet
			if (NetworkManagerServer != null)
			{
				NetworkManagerServer.SendToAll(new TelerailPacket(data));
			}
		}

		/// <summary>
		/// New sends both the A and B states under the blink id. Remove sends the id alone, and any
		/// other change sends only the A state.
		/// </summary>
		private void Multiplayer_onBlinkUpdate(Blinking data, BlinkChange change)
		{
			if (NetworkManagerServer != null)
			{
				if (change == BlinkChange.New)
				{
					PanelUpdate update1 = new PanelUpdate(data.A, data.location, data.treeName, true);
					PanelUpdate update2 = new PanelUpdate(data.B, data.location, data.treeName, true);
					NetworkManagerServer.SendToAll(new BlinkingUpdatePacket(data.id, update1, update2));
				}
				else if (change == BlinkChange.Remove)
				{
					NetworkManagerServer.SendToAll(new BlinkingUpdatePacket(data.id));
				}
				else
				{
					PanelUpdate update2 = new PanelUpdate(data.A, data.location, data.treeName, true);
					NetworkManagerServer.SendToAll(new BlinkingUpdatePacket(data.id, update2));
				}
			}
		}

		/// <summary>
		/// Stops the server in a fixed order. It returns the result of serverCentral.Kill, or null
		/// when there is no serverCentral or when the port check already killed it.
		/// </summary>
		private IAsyncResult DisconnectMultiplayer()
		{
			IAsyncResult result = null;

			// Timer handlers go first, so no time packet or keep-alive is attempted during
			// teardown.
			sim.timer.onNewMinute -= timer_onNewMinute;
			sim.timer.OnTick -= timer_OnTick;
			sim.IsRunningCertifiedServer = false;
			sim.IsRunningServer = false;
			// MaxValue makes the keep-alive test in timer_OnTick false until it is reset.
			TimeToKeepAlive = DateTime.MaxValue;
			if (serverCentral != null && !PortForwardProblem)
			{
				result = serverCentral.Kill();
			}
			if (mpStatusForm != null)
			{
				mpStatusForm.Dispose();
				mpStatusForm = null;
			}

			// Network handlers are removed before CloseAll and before chatWindow is disposed.
			// Handlers such as OnClientDisconnected and OnIncomingMessage write to chatWindow.
			NetworkManagerServer.ConfirmClientHandshake -= NetworkManagerServer_OnConfirmHandshake;
			NetworkManagerServer.ClientHandshakeDone -= NetworkManagerServer_OnHandshakeDone;
			NetworkManagerServer.Log -= NetworkManagerServer_LogMessage;
			NetworkManagerServer.Hitpoint -= NetworkManagerServer_OnHitPointEvent;
			NetworkManagerServer.ConvoButtonClicked -= NetworkManagerServer_OnIncomingConvoButtonClicked;
			NetworkManagerServer.ClientConnected -= NetworkManagerServer_OnClientConnected;
			NetworkManagerServer.ClientDisconnected -= NetworkManagerServer_OnClientDisconnected;
			NetworkManagerServer.Message -= NetworkManagerServer_OnIncomingMessage;
			NetworkManagerServer.TelerailCommand -= NetworkManagerServer_OnIncomingTelerailCommand;
			NetworkManagerServer.CommSystemLocationCommand -= NetworkManagerServer_OnIncomingCommSystemLocationCommand;
			NetworkManagerServer.WrittenOrderResult -= NetworkManagerServer_OnIncomingWrittenOrderResult;
			NetworkManagerServer.TrainChosen -= NetworkManagerServer_OnIncomingTrainChoice;
			NetworkManagerServer.TimeTableSearch -= NetworkManagerServer_OnIncomingTimeTableSearch;
			NetworkManagerServer.TileUICommand -=  NetworkManagerServer_TileUICommand;
			NetworkManagerServer.PlaceDescriptor -=  NetworkManagerServer_PlaceDescriptor;

			// Simulation-side handlers are removed so the sim stops calling methods that use
			// NetworkManagerServer. Several of them, such as onMultiTileChange and
			// onVectorTileChange, do not check it for null.
			sim.Multiplayer.onCommunicationDataUpdate -= Multiplayer_onCommunicationDataUpdate;
			sim.Multiplayer.onPanelDataUpdate -= this.Multiplayer_onPanelDataUpdate;
			sim.Multiplayer.onSuperPanelDataUpdate -= this.Multiplayer_onSuperPanelDataUpdate;
			sim.Multiplayer.onCurrentTrainsUpdate -= this.Multiplayer_onCurrentTrainsUpdate;
			sim.Multiplayer.onEngineeringUpdate -= this.Multiplayer_onEngineeringUpdate;
			sim.Multiplayer.onUpcomingTrainsUpdate -= this.Multiplayer_onUpcomingTrainsUpdate;
			sim.Multiplayer.onGroupButtonUpdate -= this.Multiplayer_onGroupButtonUpdate;
			sim.Multiplayer.onBlinkUpdate -= this.Multiplayer_onBlinkUpdate;
			sim.Multiplayer.onDescriptorUpdate -= this.Multiplayer_onDescriptorUpdate;
			sim.Multiplayer.onTelerailUpdate -= this.Multiplayer_onTelerailUpdate;
			sim.Multiplayer.onConvoButtonsReadyToSend -= this.Multiplayer_onConvoButtonsReadyToSend;
			sim.Multiplayer.onLocationPanelStateReadyToSend -= this.Multiplayer_onLocationPanelStateReadyToSend;
			sim.Multiplayer.onRequestTrainChoices -= this.Multiplayer_onRequestTrainChoices;
			sim.Multiplayer.onDispatcherItemsUpdate -= this.Multiplayer_onDispatcherItemsUpdate;
			sim.Multiplayer.onKnownTrainIDChange -= this.Multiplayer_onKnownTrainIDChange;
			sim.onMultiPlayerChat -= this.sim_onMultiPlayerChat;
			sim.Multiplayer.onVectorTrainIDChange -= this.Multiplayer_onVectorTrainIDChange;
			sim.Multiplayer.onVectorTileChange -= this.Multiplayer_onVectorTileChange;
			sim.Multiplayer.onRequestDataToSend -= this.Multiplayer_onRequestDataToSend;
			sim.Multiplayer.onMultiTileChange -= this.Multiplayer_onMultiTileChange;
			sim.Multiplayer.onUpdateSignal -= this.Multiplayer_onUpdateSignal;
			sim.Multiplayer.onUpdateSwitch -= this.Multiplayer_onUpdateSwitch;
			sim.Multiplayer.onUpdateTrack -= this.Multiplayer_onUpdateTrack;
			sim.Multiplayer.onUpdateDistantSignal -= this.Multiplayer_onUpdateDistantSignal;
			sim.consistList.onConsistPlatformVisit -= this.consistList_onConsistPlatformVisit;
			sim.consistList.onConsistStopOrStart -= this.consistList_onConsistStopOrStart;
			sim.consistList.onMovementOrdersChange -= this.consistList_onMovementOrdersChange;
			chatWindow.onSendMessage -= this.chatWindow_onSendMessage;
			sim.soundManager.onUpdate -= this.soundManager_onUpdate;

			// Connections are closed first, then the chat window, state monitor and label are shut
			// down. Last, the server is disposed and set to null, which the null checks in the
			// other handlers test.
			NetworkManagerServer.CloseAll();
			chatWindow.Dispose();
			NetworkServerStateMonitor.Disconnect();
			MPStateLabel.Visible = false;

			NetworkManagerServer.Dispose();
			NetworkManagerServer = null;

			return result;
		}

		/// <summary>
		/// Has no null check, so it depends on being unsubscribed in DisconnectMultiplayer before
		/// the server is set to null.
		/// </summary>
		private void Multiplayer_onMultiTileChange(byte[] data)
		{
			//send the vector info to all connected networked clients
			NetworkManagerServer.SendToAll(new MultiTileUpdatePacket(data));
		}

		/// <summary>
		/// Fills the caller's dictionary with the current graphic of each requested grid point,
		/// keyed by the tile's own Location. Existing entries are overwritten, and each point must
		/// index inside sim.TileDisplayGrid.Tiles.
		/// </summary>
		private void Multiplayer_onRequestDataToSend(List<Point> tiles, Dictionary<Point, VectorGraphic> data)
		{
			foreach (Point p in tiles)
			{
				Tile t = sim.TileDisplayGrid.Tiles[p.X, p.Y];
				data[t.Location] = t.Graphic;
			}
		}

		private void Multiplayer_onVectorTileChange(int X, int Y, byte[] data)
		{
			//send the vector info to all connected networked clients
			NetworkManagerServer.SendToAll(new TileUpdatePacket(X, Y, data));
		}

		/// <summary>
		/// Simulation-generated chat goes out with an empty user name and is echoed into the host's
		/// chat window.
		/// </summary>
		void sim_onMultiPlayerChat(string text)
		{
			NetworkManagerServer.SendToAll(new MessagePacket("", text));
			chatWindow.AddText("", text);
		}

		/// <summary>
		/// Sends a keep-alive at most once every 120 wall-clock seconds, not simulation time. For
		/// example, after a keep-alive at 12:00:00, the next one happens on the first tick after
		/// 12:02:00.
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
		/// Broadcasts the sim clock, speed and pause state once per simulated minute, so clients
		/// stay in step.
		/// </summary>
		void timer_onNewMinute(object sender)
		{
			if (NetworkManagerServer != null)
			{
				NetworkManagerServer.SendToAll(new SimTimePacket(sim.timer.Now, sim.timer.SpeedMultiplier, sim.timer.Paused));
			}
		}

		/// <summary>
		/// Relays a client's message to everyone, the sender included, only when chatting is
		/// enabled. With chatting off, the message is not even shown on the host.
		/// </summary>
		private void NetworkManagerServer_OnIncomingMessage(object sender, MessageEventArgs e)
		{
			if (Signals_Basic.Properties.Settings.Default.MPChatting)
			{
				NetworkManagerServer.SendToAll(new MessagePacket(e.User, e.Message));
				chatWindow.AddText(e.User, e.Message);
				// The window pops up only if pop-up is enabled, and it flashes three times
				// whenever the host is not typing.
				if (chatWindow.Visible == false && Signals_Basic.Properties.Settings.Default.MPChatPopUp)
				{
					FlashWindow.ShowNoActivate(chatWindow);
				}
				if (chatWindow.sendBox.Focused == false)
				{
					FlashWindow.Flash(chatWindow, 3);
				}
			}
		}

		private void Multiplayer_onGroupButtonUpdate(GroupButtonUpdate data)
		{
			NetworkManagerServer.SendToAll(new GroupButtonUpdatePacket(data));
		}

		/// <summary>
		/// The host's own message is always shown locally, but it is sent only when chatting is
		/// enabled. The pop-up here does not check MPChatPopUp.
		/// </summary>
		void chatWindow_onSendMessage(string text)
		{
			string username = Signals_Basic.Properties.Settings.Default.MPUsername;

			//send the text update to everone connected
			if (Signals_Basic.Properties.Settings.Default.MPChatting)
			{
				NetworkManagerServer.SendToAll(new MessagePacket(username, text));
			}

			//add this text to our own control as well
			chatWindow.AddText(username, text);
			if (Signals_Basic.Properties.Settings.Default.MPChatting)
			{
				if (chatWindow.Visible == false)
				{
					FlashWindow.ShowNoActivate(chatWindow);
				}
				if (chatWindow.sendBox.Focused == false)
				{
					FlashWindow.Flash(chatWindow, 3);
				}
			}
		}

		private void Multiplayer_onUpcomingTrainsUpdate(List<TrainUpcoming> data)
		{
			if (NetworkManagerServer != null)
			{
				NetworkManagerServer.SendToAll(new TrainsUpcomingPacket(data));
			}
		}

		private void Multiplayer_onEngineeringUpdate(List<Engineering> data)
		{
			if (NetworkManagerServer != null)
			{
				NetworkManagerServer.SendToAll(new EngineeringWorksPacket(data));
			}
		}
        
		private void Multiplayer_onCurrentTrainsUpdate(List<TrainCurrent> data)
		{
			if (NetworkManagerServer != null)
			{
				NetworkManagerServer.SendToAll(new TrainsCurrentPacket(data));
			}
		}

		/// <summary>
		/// Mirrors each sound event to clients with its pan and volume, so they can play it
		/// themselves.
		/// </summary>
		private void soundManager_onUpdate(SoundManager sender, string name, SoundManager.SoundUpdateEventType type, double pan, double volume)
		{
			if (NetworkManagerServer != null)
			{
				NetworkManagerServer.SendToAll(new SoundUpdatePacket(name, type, pan, volume));
			}
		}

		/// <summary>
		/// The user count is decremented and the exit message posted only for clients that had a
		/// name.
		/// </summary>
		private void NetworkManagerServer_OnClientDisconnected(object sender, ClientDisconnectedEventArgs e)
		{
			networkConsole.Write(e.Address + " has left multiplayer.", Severity.Debug);

			string name = e.ClientName;
			if (serverCentral != null && !String.IsNullOrEmpty(name) && !PortForwardProblem)
			{
				serverCentral.DecrementUserCount();
			}

			if (!String.IsNullOrEmpty(name))
			{
				String exitMessageFormat = Loc.Get(4101);
				string exitMessage = String.Format(exitMessageFormat, name);

				NetworkManagerServer.SendToAll(new MessagePacket("", exitMessage));
				chatWindow.AddText("", exitMessage);
				if (chatWindow.Visible == false && Signals_Basic.Properties.Settings.Default.MPChatPopUp)
				{
					FlashWindow.ShowNoActivate(chatWindow);
				}
				if (chatWindow.sendBox.Focused == false)
				{
					FlashWindow.Flash(chatWindow, 3);
				}
			}
		}

		private void NetworkManagerServer_OnClientConnected(object sender, ClientConnectedEventArgs e)
		{
		}

		private void Multiplayer_onPanelDataUpdate(PanelUpdate data)
		{
			if (NetworkManagerServer != null)
			{
				NetworkManagerServer.SendToAll(new PanelUpdatePacket(data));
			}
		}

		private void Multiplayer_onSuperPanelDataUpdate(PanelUpdate[] dataarray)
		{
			if (networkManagerServer != null)
			{
				networkManagerServer.SendToAll(new SuperPanelUpdatePacket(dataarray));
			}
		}

		private void Multiplayer_onCommunicationDataUpdate(Communication data)
		{
			if (NetworkManagerServer != null)
			{
				NetworkManagerServer.SendToAll(new CommunicationPacket(data));
			}
		}

		/// <summary>
		/// Replays a client's click at its X and Y through the sim's mouse handlers with the
		/// client's Shift and Control state. The host's SHIFT and CTRL are saved and restored
		/// afterwards, so the host's modifier state is unchanged.
		/// </summary>
		private void NetworkManagerServer_OnHitPointEvent(object sender, HitPointEventArgs e)
		{
			bool oldShift = sim.SHIFT;
			bool oldCTRL = sim.CTRL;

			sim.SHIFT = e.Shift;
			sim.CTRL = e.Control;
			if (e.Direction == HitPointPacket.ButtonDirection.Down)
			{
				// All four danger flags are saved and cleared, and exactly the one matching
				// LabelInfo is set for this click. They are restored afterwards. For example,
				// PlaceHook makes PlacingDangerHook the only true flag during the mouse down, and
				// an unmatched value leaves all four false.
				if (e.LabelInfo != HitPointPacket.DangerLabels.None)
				{
					//placing/removing danger label                                
					bool dL = sim.PlacingDangerLabel;
					bool rL = sim.RemovingDangerLabel;
					bool pH = sim.PlacingDangerHook;
					bool rH = sim.RemovingDangerHook;

					sim.PlacingDangerLabel = false;
					sim.RemovingDangerLabel = false;
					sim.PlacingDangerHook = false;
					sim.RemovingDangerHook = false;

					switch (e.LabelInfo)
					{
						case HitPointPacket.DangerLabels.PlaceHook:
							sim.PlacingDangerHook = true; break;
						case HitPointPacket.DangerLabels.RemoveHook:
							sim.RemovingDangerHook = true; break;
						case HitPointPacket.DangerLabels.PlaceLabel:
							sim.PlacingDangerLabel = true; break;
						case HitPointPacket.DangerLabels.RemoveLabel:
							sim.RemovingDangerLabel = true; break;
					}

					// The click count is 1 and the wheel delta 0; only the button and position
					// come from the client.
					sim.TriggerMouseDown(this, new MouseEventArgs(e.Buttons, 1, e.X, e.Y, 0), true);

					sim.PlacingDangerLabel = dL;
					sim.RemovingDangerLabel = rL;
					sim.PlacingDangerHook = pH;
					sim.RemovingDangerHook = rH;
				}
				else
				{
					sim.TriggerMouseDown(this, new MouseEventArgs(e.Buttons, 1, e.X, e.Y, 0), true);
				}

			}
			else
			{
				// A button-up skips the danger-label handling and is replayed directly.
				sim.TriggerMouseUp(this, new MouseEventArgs(e.Buttons, 1, e.X, e.Y, 0), true);
			}

			sim.SHIFT = oldShift;
			sim.CTRL = oldCTRL;
		}

		private void NetworkManagerServer_LogMessage(object sender, LogEventArgs e)
		{
			networkConsole.Write(e.Message, Severity.Debug);
		}

		/// <summary>
		/// After a handshake, a signaller gets a full setup snapshot and a game engine gets only
		/// the sim time. Any other client type gets neither, though the user count and join message
		/// still apply.
		/// </summary>
		private void NetworkManagerServer_OnHandshakeDone(object sender, HandshakeDoneEventArgs e)
		{
			if (NetworkManagerServer != null && sim != null)
			{
				networkConsole.Write(e.Address + " has joined multiplayer.", Severity.Debug);
				if (serverCentral != null && !PortForwardProblem)
				{
					serverCentral.IncrementUserCount();
				}
				switch (e.ClientType)
				{
					case ClientTypes.Signaller:
						// ComputeMultiplayerData must run first, because the compressed data and
						// the button, track, switch and signal lists are read straight afterwards
						// to build the snapshot.
						sim.TileDisplayGrid.ComputeMultiplayerData();
						MPTileGrid packed = new MPTileGrid(sim.TileDisplayGrid.CompressedMultiplayerData,
							sim.TileDisplayGrid.MultiplayerButtons, sim.TileDisplayGrid.MultiplayerTracks,
							sim.TileDisplayGrid.MultiplayerSwitches, sim.TileDisplayGrid.MultiplayerSignals,
							sim.TileDisplayGrid.MultiplayerDistantSignals);
						NetworkManagerServer.SendTo(e.Client, new SetupDataPacketDE(packed, sim.Multiplayer.GetNonEmptyVectorTrainIDs(),
								sim.Multiplayer.Engineering, sim.Multiplayer.CurrentTrains, sim.Multiplayer.UpcomingTrains,
								sim.GetCPZState(), sim.groupButtonController.GetState(), sim.Multiplayer.KnownTrainIDs,
								sim.timer.Now, sim.timer.Paused, (float)sim.timer.SpeedMultiplier));
						break;
					case ClientTypes.GameEngine:
						NetworkManagerServer.SendTo(e.Client, new SimTimePacket(sim.timer.Now, sim.timer.SpeedMultiplier, sim.timer.Paused));
						break;
				}

				// Sets the next ping five seconds after this join.
				timeToPing = DateTime.Now.AddSeconds(5);
				// A join message is broadcast and shown locally only when the client supplied a
				// username.
				if (!String.IsNullOrEmpty(e.Username))
				{
					string enteringMessageFormat = Loc.Get(4100);
					string enteringMessage = String.Format(enteringMessageFormat, e.Username);

					NetworkManagerServer.SendToAll(new MessagePacket("", enteringMessage));
					chatWindow.AddText("", enteringMessage);

					if (chatWindow.Visible == false && Signals_Basic.Properties.Settings.Default.MPChatPopUp)
					{
						FlashWindow.ShowNoActivate(chatWindow);
					}
					if (chatWindow.Focused == false)
					{
						FlashWindow.Flash(chatWindow, 3);
					}
				}
			}
		}
		#endregion
	}
}
