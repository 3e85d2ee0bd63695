/*
 * Runs the host side of multiplayer for the main form and adds portal and window-layout helpers.
 * Simulation, timer, sound and chat events are relayed to connected clients through
 * NetworkManagerServer. Remote clicks are replayed into the simulation. Joining clients are vetted
 * in the confirm-handshake handler and then sent initial data in the handshake-done handler.
 * DisconnectMultiplayer removes every subscription before it disposes and nulls the server,
 * because several relay handlers use the server without a null check. The serverCentral calls
 * (user counts, keep-alive, kill) run only while PortForwardProblem is false.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Signals_Basic.Forms;
using Common.Network.Simplification;
using Common.Network;
using Common.Network.Packets;
using Common.Network.EventArgs;
using Network = System.Net;
using Signals_Basic.Portals;
using Signals_Basic.Portals.IO;
using Common.Multiplayer;
using Signals_Basic.MultiPlayer;
using RenviRen.UI.TileDrawing;
using System.Drawing;
using Common.Multiplayer.MPTypes;
using Common.VectorUI;
using Common.Debug;
using Common.Controls;
using Common.Helpers;
using RenviRen.Simulation;
using Signals_Basic.Forms.HGL;
using Signals_Basic.Forms.DataWindows;

namespace Signals_Basic
{
	partial class Main : Form
	{
		#region Multi-player

		/// <summary>
		/// Detaches all multiplayer handlers and shuts the server down.
		/// </summary>
		private IAsyncResult DisconnectMultiplayer()
		{
			// Stays null when there is no serverCentral or a port-forward problem exists, so
			// callers must accept a null result.
			IAsyncResult killResult = null;

			// The timer handlers are detached first so that no keep-alive or minute broadcast runs
			// while the server is being torn down.
			sim.timer.onNewMinute -= timer_onNewMinute;
			sim.timer.OnTick -= timer_OnTick;
			sim.IsRunningCertifiedServer = false;
			sim.IsRunningServer = false;
			// With MaxValue, the check `TimeToKeepAlive < DateTime.Now` in timer_OnTick can never
			// pass, so no further keep-alive is sent.
			TimeToKeepAlive = DateTime.MaxValue;

			if (serverCentral != null && PortForwardProblem == false)
				killResult = serverCentral.Kill();

			if (mpStatusForm != null)
			{
				mpStatusForm.Dispose();
				mpStatusForm = null;
			}

			// Every handler attached to the server and the simulation is removed here. Handlers
			// such as Multiplayer_onCollarUpdate call NetworkManagerServer without a null check,
			// so they must be gone before the field is set to null below.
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
			NetworkManagerServer.TileUICommand -= NetworkManagerServer_TileUICommand;
			NetworkManagerServer.PlaceDescriptor -= NetworkManagerServer_PlaceDescriptor;
			NetworkManagerServer.MagnetUpdate -= NetworkManagerServer_MagnetUpdate;
			NetworkManagerServer.ZNP801Update -= NetworkManagerServer_ZNP801Update;
			NetworkManagerServer.NumberEntryUpdate -= NetworkManagerServer_NumberEntryUpdate;

			sim.Multiplayer.onCommunicationDataUpdate -= Multiplayer_onCommunicationDataUpdate;
			sim.Multiplayer.onPanelDataUpdate -= Multiplayer_onPanelDataUpdate;
			sim.Multiplayer.onSuperPanelDataUpdate -= Multiplayer_onSuperPanelDataUpdate;
			sim.Multiplayer.onCurrentTrainsUpdate -= Multiplayer_onCurrentTrainsUpdate;
			sim.Multiplayer.onEngineeringUpdate -= Multiplayer_onEngineeringUpdate;
			sim.Multiplayer.onUpcomingTrainsUpdate -= Multiplayer_onUpcomingTrainsUpdate;
			sim.Multiplayer.onGroupButtonUpdate -= Multiplayer_onGroupButtonUpdate;
			sim.Multiplayer.onBlinkUpdate -= Multiplayer_onBlinkUpdate;
			sim.Multiplayer.onDescriptorUpdate -= Multiplayer_onDescriptorUpdate;
			sim.Multiplayer.onTelerailUpdate -= Multiplayer_onTelerailUpdate;
			sim.Multiplayer.onConvoButtonsReadyToSend -= Multiplayer_onConvoButtonsReadyToSend;
			sim.Multiplayer.onLocationPanelStateReadyToSend -= Multiplayer_onLocationPanelStateReadyToSend;
			sim.Multiplayer.onRequestTrainChoices -= Multiplayer_onRequestTrainChoices;
			sim.Multiplayer.onDispatcherItemsUpdate -= Multiplayer_onDispatcherItemsUpdate;
			sim.Multiplayer.onKnownTrainIDChange -= Multiplayer_onKnownTrainIDChange;
			sim.onMultiPlayerChat -= sim_onMultiPlayerChat;
			sim.Multiplayer.onVectorTrainIDChange -= Multiplayer_onVectorTrainIDChange;
			sim.Multiplayer.onVectorBlockIDChange -= Multiplayer_onVectorBlockIDChange;
			sim.Multiplayer.onVectorTileChange -= Multiplayer_onVectorTileChange;
			sim.Multiplayer.onRequestDataToSend -= Multiplayer_onRequestDataToSend;
			sim.Multiplayer.onMultiTileChange -= Multiplayer_onMultiTileChange;
			sim.Multiplayer.onMagnetUpdate -= Multiplayer_onMagnetUpdate;
			sim.Multiplayer.onCollarUpdate -= Multiplayer_onCollarUpdate;
			sim.Multiplayer.onBulkUpdate -= Multiplayer_onBulkUpdate;
			sim.Multiplayer.onZNP801Changed -= Multiplayer_onZNP801Changed;
			sim.Multiplayer.onUpdateRRCrossing -= Multiplayer_onUpdateRRCrossing;
			sim.Multiplayer.onUpdateSignal -= Multiplayer_onUpdateSignal;
			sim.Multiplayer.onUpdateSwitch -= Multiplayer_onUpdateSwitch;
			sim.Multiplayer.onUpdateTrack -= Multiplayer_onUpdateTrack;
			sim.Multiplayer.onUpdateDistantSignal -= Multiplayer_onUpdateDistantSignal;
			sim.consistList.onConsistPlatformVisit -= consistList_onConsistPlatformVisit;
			sim.consistList.onConsistStopOrStart -= consistList_onConsistStopOrStart;
			sim.consistList.onMovementOrdersChange -= consistList_onMovementOrdersChange;
			chatWindow.onSendMessage -= chatWindow_onSendMessage;
			sim.soundManager.onUpdate -= soundManager_onUpdate;

			// Connections are closed before the manager is disposed. Nulling the field afterwards
			// lets the null-checking handlers skip sending.
			NetworkManagerServer.CloseAll();
			chatWindow.Dispose();
			NetworkServerStateMonitor.Disconnect();
			MPStateLabel.Visible = false;
			NetworkManagerServer.Dispose();
			NetworkManagerServer = null;

			return killResult;
		}

		private void NetworkManagerServer_OnClientDisconnected(object sender, ClientDisconnectedEventArgs e)
		{
			// Logged for every disconnect, including clients that never completed a handshake with
			// a name.
			networkConsole.Write(e.Address + " has left multiplayer.", Severity.Message);

			// Update the number of connected clients
			string user = e.ClientName;

			// Only named clients decrement the serverCentral user count, and only while the
			// port-forward setup is usable.
			if (serverCentral != null && null != user && !string.IsNullOrEmpty(user) &&
				PortForwardProblem == false)
			{
				serverCentral.DecrementUserCount();
			}

			//Skip rest if no user
			if (user == null || string.IsNullOrEmpty(user))
			{
				return;
			}

			//Elaborate on leaving user
			string text0 = Loc.Get(4101U);
			// The localized text is a format string that takes the user name as argument 0.
			string text = string.Format(text0, user);
			// The departure notice goes to the remaining clients with an empty sender name and is
			// mirrored in the local chat window.
			NetworkManagerServer.SendToAll(new MessagePacket("", text));
			
			chatWindow.AddText("", text);
			// The window pops up only when the MPChatPopUp setting allows it. It flashes three
			// times whenever its send box lacks focus.
			if (!chatWindow.Visible && Properties.Settings.Default.MPChatPopUp)
				FlashWindow.ShowNoActivate(chatWindow);

			if (!chatWindow.sendBox.Focused)
				FlashWindow.Flash(chatWindow, 3);
		}

		/// <summary>
		/// Nothing happens on a raw connect; counting and announcing wait until the handshake is
		/// done.
		/// </summary>
		private void NetworkManagerServer_OnClientConnected(object sender, ClientConnectedEventArgs e)
		{
		}

		/// <summary>
		/// Handler for when panel updates are required to be updated to all connected clients.
		/// </summary>
		private void Multiplayer_onPanelDataUpdate(Common.Multiplayer.MPTypes.PanelUpdate data)
		{
			// The null check lets a late panel event pass harmlessly after the server has been
			// cleared.
			if (this.NetworkManagerServer != null)
			{
				this.NetworkManagerServer.SendToAll(new PanelUpdatePacket(data));
			}
		}
		/// <summary>
		/// Handler for when super panel updates are required to be updated to all connected clients.
		/// </summary>
		private void Multiplayer_onSuperPanelDataUpdate(Common.Multiplayer.MPTypes.PanelUpdate[] dataarray)
		{
			if (this.networkManagerServer != null)
			{
				// The whole array goes out as one packet instead of one packet per panel.
				this.networkManagerServer.SendToAll(new SuperPanelUpdatePacket(dataarray));
			}
		}
		/// <summary>
		/// Handler for when communication updates are required to be updated to all connected clients.
		/// </summary>
		private void Multiplayer_onCommunicationDataUpdate(Common.Multiplayer.MPTypes.Communication data)
		{
			if (NetworkManagerServer != null)
			{
				NetworkManagerServer.SendToAll(new CommunicationPacket(data));
			}
		}

		/// <summary>
		/// Handler for when a collar is placed on or removed from a button.
		/// </summary>
		private void Multiplayer_onCollarUpdate(string button, Common.TileTypes.CollarKind kind)
		{
			// No null check here; this relies on DisconnectMultiplayer detaching the handler
			// before the server is cleared.
			NetworkManagerServer.SendToAll(new CollarPacket(button, kind));
		}

		/// <summary>
		/// Handler for when several tiles change at once.
		/// </summary>
		private void Multiplayer_onMultiTileChange(byte[] data)
		{
			// The already packed byte data is forwarded unchanged to every client.
			NetworkManagerServer.SendToAll(new MultiTileUpdatePacket(data));
		}

		/// <summary>
		/// Handler for when a tile change is detected.
		/// </summary>
		private void Multiplayer_onVectorTileChange(int X, int Y, byte[] data)
		{
			// Sends one tile's coordinates and its serialized graphic to all clients.
			NetworkManagerServer.SendToAll(new TileUpdatePacket(X, Y, data));
		}
		/// <summary>
		/// Handler for the request of multiplayer data by an external class.
		/// </summary>
		private void Multiplayer_onRequestDataToSend(List<Point> tiles, Dictionary<Point, VectorGraphic> data)
		{
			// Fills the caller's dictionary rather than returning one. Entries are keyed by the
			// tile's own Location, and a repeated point overwrites its entry, so tiles
			// [(3,4),(3,4)] yield one entry. Points outside the grid throw on the array access.
			Tile t;
			foreach (Point tile in tiles)
			{
				t = sim.TileDisplayGrid.Tiles[tile.X, tile.Y];
				data[t.Location] = t.Graphic;
			}
		}

		private void sim_onMultiPlayerChat(string text)
		{
			// Messages raised by the simulation go out with an empty sender name, like system
			// notices.
			NetworkManagerServer.SendToAll(new MessagePacket("", text));
			chatWindow.AddText("", text);
		}

		#region Server side input events

		private void timer_OnTick(object sender, EventArgs e)
		{
			// The first tick after TimeToKeepAlive has passed sends a keep-alive and schedules the
			// next one 120 seconds later. For example, a keep-alive at 12:00:00 sets the next one
			// for 12:02:00.
			if (serverCentral != null && PortForwardProblem == false &&
				TimeToKeepAlive < DateTime.Now)
			{
				serverCentral.KeepAlive();
				TimeToKeepAlive = DateTime.Now.AddSeconds(120);
			}
		}

		/// <summary>
		/// Triggered when a full minute is reached in the simulation
		/// </summary>
		/// <remarks>Send the updated time to connected clients.</remarks>
		private void timer_onNewMinute(object sender)
		{
			// Once per simulated minute, clients receive the time, speed multiplier and paused
			// state so their clocks stay in step.
			if (NetworkManagerServer != null)
				NetworkManagerServer.SendToAll(new SimTimePacket(sim.timer.Now, sim.timer.SpeedMultiplier, sim.timer.Paused));
		}

		private void NetworkManagerServer_OnIncomingMessage(object sender, MessageEventArgs e)
		{
			// With MPChatting off, incoming messages are dropped entirely: they are neither
			// relayed nor shown locally.
			if (Properties.Settings.Default.MPChatting)
			{
				NetworkManagerServer.SendToAll(new MessagePacket(e.User, e.Message));
				chatWindow.AddText(e.User, e.Message);

				if (!chatWindow.Visible && Properties.Settings.Default.MPChatPopUp)
					FlashWindow.ShowNoActivate(chatWindow);

				if (!chatWindow.sendBox.Focused)
					FlashWindow.Flash(chatWindow, 3);
			}
		}

		private void Multiplayer_onGroupButtonUpdate(GroupButtonUpdate data)
		{
			NetworkManagerServer.SendToAll(new GroupButtonUpdatePacket(data));
		}
		#endregion

		#region Chat

		private void chatWindow_onSendMessage(string text)
		{
			// The local text is always shown in the chat window but is only sent over the network
			// when MPChatting is on.
			string username = Properties.Settings.Default.MPUsername;
			//Send chat text over the network
			if (Properties.Settings.Default.MPChatting)
				NetworkManagerServer.SendToAll(new MessagePacket(username, text));

			//Update chat window with local text
			chatWindow.AddText(username, text);


			if (Properties.Settings.Default.MPChatting)
			{
			// Unlike the incoming-message path, this pop-up does not consult MPChatPopUp.
			if (!chatWindow.Visible)
				FlashWindow.ShowNoActivate(chatWindow);

			if (!chatWindow.sendBox.Focused)
				FlashWindow.Flash(chatWindow, 3);
			}
		}

		#endregion

		private void Multiplayer_onUpcomingTrainsUpdate(List<Common.Multiplayer.MPTypes.TrainUpcoming> data)
		{
			// Each upcoming-train list update is sent whole to all clients.
			if (NetworkManagerServer != null)
				NetworkManagerServer.SendToAll(new TrainsUpcomingPacket(data));
		}

		private void Multiplayer_onEngineeringUpdate(List<Common.Multiplayer.MPTypes.Engineering> data)
		{
			if (NetworkManagerServer != null)
				NetworkManagerServer.SendToAll(new EngineeringWorksPacket(data));
		}

		private void Multiplayer_onCurrentTrainsUpdate(List<Common.Multiplayer.MPTypes.TrainCurrent> data)
		{
			if (NetworkManagerServer != null)
				NetworkManagerServer.SendToAll(new TrainsCurrentPacket(data));
		}

		/// <summary>
		/// Sound events are mirrored so clients can play the same sound with the same pan and
		/// volume.
		/// </summary>
		private void soundManager_onUpdate(Common.Wrappers.SoundManager sender, string name, Common.Wrappers.SoundManager.SoundUpdateEventType type, double pan, double volume)
		{
			if (NetworkManagerServer != null)
				NetworkManagerServer.SendToAll(new SoundUpdatePacket(name, type, pan, volume));
		}

		/// <summary>
		/// Handles incoming mouse up and mouse down events.
		/// </summary>
		/// <remarks>
		/// Passes these events to TriggerMouseUp and TriggerMouseDown.
		/// </remarks>
		private void NetworkManagerServer_OnHitPointEvent(object sender, HitPointEventArgs e)
		{
			// Preserve current shift & ctrl states
			bool loc_shift = sim.SHIFT;
			// The local modifier states are saved so the remote client's Shift and Ctrl apply to
			// this one click only; they are restored at the end.
			bool loc_ctrl = sim.CTRL;
			sim.SHIFT = e.Shift;
			sim.CTRL = e.Control;
			// A Click becomes a mouse-down in the simulation. Every other direction becomes a
			// mouse-up.
			switch (e.Direction)
			{
				case HitPointPacket.ButtonDirection.Click:

					// All four danger modes are cleared and only the requested one is set, so
					// exactly one mode is active during the replayed click. Example: if the local
					// user is placing a label and the remote client requests PlaceDangerHook, only
					// PlacingDangerHook is true during the click, and PlacingDangerLabel is true
					// again afterwards.
					if (e.LabelInfo != HitPointPacket.DangerLabels.None)
					{
						//store props
						bool wasPlacingDangerLabel = sim.PlacingDangerLabel;
						bool wasRemovingDangerLabel = sim.RemovingDangerLabel;

						bool wasPlacingDangerHook = sim.PlacingDangerHook;
						bool wasRemovingDangerHook = sim.RemovingDangerHook;


						// Make sure the whole gang ain't there
						sim.PlacingDangerLabel = false;
						sim.RemovingDangerLabel = false;
						sim.PlacingDangerHook = false;
						sim.RemovingDangerHook = false;

						switch (e.LabelInfo)
						{
							case HitPointPacket.DangerLabels.PlaceDangerHook:
								sim.PlacingDangerHook = true;
								break;
							case HitPointPacket.DangerLabels.RemoveDangerHook:
								sim.RemovingDangerHook = true;
								break;
							case HitPointPacket.DangerLabels.PlaceDangerLabel:
								sim.PlacingDangerLabel = true;
								break;
							case HitPointPacket.DangerLabels.RemoveDangerLabel:
								sim.RemovingDangerLabel = true;
								break;
						}
						// 1 - only need clicks, second bool = skipChecks
						sim.TriggerMouseDown(this, new MouseEventArgs(e.Buttons, 1, e.X, e.Y, 0), true);
						//retrieve props
						sim.PlacingDangerLabel = wasPlacingDangerLabel;
						sim.RemovingDangerLabel = wasRemovingDangerLabel;
						sim.PlacingDangerHook = wasPlacingDangerHook;
						sim.RemovingDangerHook = wasRemovingDangerHook;
					}
					else
						// 1 - only need clicks
						sim.TriggerMouseDown(this, new MouseEventArgs(e.Buttons, 1, e.X, e.Y, 0), true);
					break;

				default:
					// 1 - only need clicks
					sim.TriggerMouseUp(this, new MouseEventArgs(e.Buttons, 1, e.X, e.Y, 0), true);
					break;
			}
			// Restore shift & ctrl states
			sim.SHIFT = loc_shift;
			// Restored on both switch paths; an exception thrown inside TriggerMouse* would skip
			// this restore.
			sim.CTRL = loc_ctrl;
		}

		/// <summary>
		/// Writes a network log message to the network console.
		/// </summary>
		private void NetworkManagerServer_LogMessage(object sender, LogEventArgs e)
		{
			networkConsole.Write(e.Message, Severity.Message);
		}

		#region Important stuff, really

		/// <summary>
		/// Handles a client handshake.
		/// </summary>
		/// <remarks>
		/// This method sends out the tile, button and train information required,
		/// as well as the time.
		/// </remarks>
		private void NetworkManagerServer_OnHandshakeDone(object sender, HandshakeDoneEventArgs e)
		{
			// Data is sent only while both the server and the simulation exist.
			if (NetworkManagerServer != null && sim != null)
			{
				networkConsole.Write((e.Address + " has joined multiplayer."), Severity.Message);

				// Update the number of connected clients
				if (serverCentral != null && PortForwardProblem == false)
					serverCentral.IncrementUserCount();

				// Only Driver and Dispatcher clients receive initial data. Other client types are
				// still pinged and announced.
				switch (e.ClientType)
				{
					case ClientTypes.Driver:

						#region TilePanel
						// Send a list tiles to the client
						sim.TileDisplayGrid.ComputeMultiplayerData();

						MPTileGrid tileGrid = new MPTileGrid(
							null,
							sim.TileDisplayGrid.MultiplayerButtons,
							sim.TileDisplayGrid.MultiplayerTracks,
							sim.TileDisplayGrid.MultiplayerSwitches,
							sim.TileDisplayGrid.MultiplayerSignals,
							sim.TileDisplayGrid.MultiplayerDistantSignals,
							sim.TileDisplayGrid.MultiplayerRRCrossings
						);
						#endregion

						// Send the full tile grid (buttons, rails, points, train data, & indications)
						NetworkManagerServer.SendTo(e.Client,
							new SetupDataPacketDE(
							tileGrid,
							sim.Multiplayer.GetNonEmptyVectorTrainIDs(),
							sim.PanelMagnets.PackageMagnets(),
							sim.Multiplayer.Engineering,
							sim.Multiplayer.CurrentTrains,
							sim.Multiplayer.UpcomingTrains,
							sim.GetCPZState(),
							sim.groupButtonController.GetState(),
							sim.Multiplayer.KnownTrainIDs,
							sim.timer.Now,
							sim.timer.Paused,
							(float)sim.timer.SpeedMultiplier));

						// The display state is sent only when this simulation has that controller.
						if (null != sim.znp801Controller)
							NetworkManagerServer.SendTo(e.Client, new ZNP801Packet(sim.znp801Controller.EntireDisplayString, sim.znp801Controller.IsBlinking));

						//Send vector ids to client
						NetworkManagerServer.SendTo(e.Client, sim.Multiplayer.GetCurrentVectorBlockIDs());
						break;

					case ClientTypes.Dispatcher:
						// Dispatcher clients only need the simulation clock at join time.
						NetworkManagerServer.SendTo(e.Client, new SimTimePacket(sim.timer.Now, sim.timer.SpeedMultiplier, sim.timer.Paused));
						break;
				}


				// Ping the client ASAP so it has a valid ping response
				this.timeToPing = DateTime.Now.AddSeconds(5);

				// Announce the client's user-name
				string username = e.Username;
				// Clients without a user name join silently; there is no chat notice.
				if (!string.IsNullOrEmpty(username))
				{
					string text = string.Format(Loc.Get(4100U), username);
					this.NetworkManagerServer.SendToAll(new MessagePacket("", text));
					chatWindow.AddText("", text);
					if (!chatWindow.Visible && Properties.Settings.Default.MPChatPopUp)
						FlashWindow.ShowNoActivate(chatWindow);
					if (!chatWindow.Focused)
						FlashWindow.Flash(chatWindow, 3);
				}
			}
		}
		#endregion

		/// <summary>
		/// Handle client handshakes (authenticate passwords).
		/// </summary>
		private void NetworkManagerServer_OnConfirmHandshake(object sender, ConfirmHandshakeEventArgs e)
		{
			// The checks run in order and each failure overwrites the reason. A client with a
			// wrong password who is also banned is therefore rejected as Banned. An empty
			// MPPassword setting means no password is required.
			bool handShakeConfirm = true;
			ConfirmHandshakeEventArgs.RejectReason rejectionReason = ConfirmHandshakeEventArgs.RejectReason.Unknown;
			if (!string.IsNullOrEmpty(Properties.Settings.Default.MPPassword) && Properties.Settings.Default.MPPassword != e.Password)
			{
				handShakeConfirm = false;
				rejectionReason = ConfirmHandshakeEventArgs.RejectReason.WrongPassword;
				networkConsole.Write("Rejected " + e.Username + ":" + e.Address + ". Reason: incorrect password.", Severity.Error);
			}

			if (sim.Multiplayer.BannedUsers.ContainsAddress(e.Address))
			{
				handShakeConfirm = false;
				rejectionReason = ConfirmHandshakeEventArgs.RejectReason.Banned;
				networkConsole.Write("Rejected " + e.Username + ":" + e.Address + ". Reason: user is banned.", Severity.Error);
			}

			// Validate client version string
			Version clientVersion = null;
			try
			{
				clientVersion = new Version(e.ClientVersion);
				// Any version with major number 0 is refused; for example "0.9" is rejected and
				// "1.0" passes.
				if (clientVersion.Major < 1)
				{
					handShakeConfirm = false;
					rejectionReason = ConfirmHandshakeEventArgs.RejectReason.WrongVersion;
				}
			}
			catch
			{
				// An unparsable or null version string is rejected while keeping whatever reason
				// was set earlier, which is Unknown if nothing else failed.
				handShakeConfirm = false;
			}

			// Process handshake
			if (handShakeConfirm)
				e.Accept();
			else
				e.Reject(rejectionReason);
		}
		#endregion
	}

	partial class Main : Form
	{
		#region Portals

		internal PortalCapability PortalCapabilities
		{
			// Stays null until LoadPortalCapabilities has run.
			get { return portalCapabilities; }
		}

		internal PortalParameters PortalParameters
		{
			get
			{
				// Created lazily with default values on first access.
				if (portalParameters == null)
					portalParameters = new PortalParameters();
				return portalParameters;
			}
		}

		private void LoadPortalCapabilities()
		{
			// If there is no resource manager or the lookup throws, the empty string is passed on
			// to PortalCapability.
			string xml = string.Empty;
			System.Resources.ResourceManager resource = GetResourceManager();
			if (resource != null)
			{
				try
				{
					xml = ((string)(resource.GetString("portals")));
				}
				catch (Exception)
				{
				}
			}
			portalCapabilities = new PortalCapability(xml);
		}

		private bool ShowPortal()
		{
			bool portalStarted = true;

			using (PortalStartupActionChoiceForm form = new PortalStartupActionChoiceForm())
			{
				form.Location = ScreenHelper.CenterScreen(this, form);

				DialogResult result = form.ShowDialog();
				// Yes opens the join dialog and OK opens the start-new dialog. Cancel or closing
				// the dialog counts as not started.
				switch (result)
				{
					case DialogResult.Yes:
						if (!ShowJoinExistingPortalForm())
							portalStarted = false;
						break;
					case DialogResult.OK:
						if (!ShowStartNewPortalForm())
							portalStarted = false;
						break;
					default:
						portalStarted = false;
						break;
				}
			}

			return portalStarted;
		}

		private bool ShowStartNewPortalForm()
		{
			bool portalStarted = false;

			using (PortalConfigForm form = new PortalConfigForm())
			{
				form.Location = ScreenHelper.CenterScreen(this, form);

				// Returns true only if the dialog is confirmed and the portal actually starts.
				if (form.Dialog(PortalConfigForm.ConfigType.Initiate))
				{
					if (PortalStartNew(form.PortalProperties.LocalServerCode))
					{
						portalStarted = true;
					}
				}
			}
			return portalStarted;
		}

		private bool ShowJoinExistingPortalForm()
		{
			bool portalStarted = false;
			PortalManager = new PortalManager(this);
			using (PortalConfigForm form = new PortalConfigForm())
			{
				form.Location = ScreenHelper.CenterScreen(this, form);

				if (form.Dialog(PortalConfigForm.ConfigType.Join))
				{
					// Only the first target server code entered in the dialog is used for joining.
					if (PortalJoinExisting(form.PortalProperties.LocalServerCode, form.PortalProperties.TargetServerCodes[0]))
					{
						portalStarted = true;
					}
				}
			}
			return portalStarted;
		}

		private bool PortalStartNew(string localServerCode)
		{
			bool portalStarted = false;

			PortalManager = new PortalManager(this);

			Network.IPAddress localIPAddress = null;
			ushort localCode = 0;
			// Only the numeric code parsed from the connect number is used to start the
			// PortalManager; the parsed address is not used.
			if (ConnectNumber.TryParseShort(localServerCode, out localIPAddress, out localCode))
			{
				string errorMessage = string.Empty;
				if (PortalManager.Start(localCode))
				{
					// The portal counts as started only after both the PortalManager and a new
					// simulation have been set up.
					if (InitNew(false, out errorMessage))
					{
						portalStarted = true;
					}
				}
			}
			return portalStarted;
		}

		private bool PortalJoinExisting(string localServerCode, string targetServerCode)
		{
			bool portalStarted = false;

			PortalManager = new PortalManager(this);

			Network.IPAddress localIPAddress = null;
			Network.IPAddress targetIPAddress = null;
			ushort localCode = 0;
			ushort targetCode = 0;

			// Both codes must parse before anything starts. The local code opens the listener and
			// the target address and code are used to connect.
			if (ConnectNumber.TryParseShort(localServerCode, out localIPAddress, out localCode) &&
				ConnectNumber.TryParseShort(targetServerCode, out targetIPAddress, out targetCode))
			{
				string errorMessage = string.Empty;
				if (PortalManager.Start(localCode))
				{
					// Reports success once BeginConnect accepts the connection request.
					if (PortalManager.BeginConnect(targetIPAddress.ToString(), targetCode))
					{
						portalStarted = true;
					}
				}
			}
			return portalStarted;
		}

		private void EndLineOperations()
		{
			// Requires a PortalManager to exist, so it assumes a portal was started or joined
			// first.
			PortalManager.End();
		}
		#endregion

		#region Sim Setup

		/// <summary>
		/// Stacks the tile panel at the origin, with the location form below it and the trans form
		/// below that, all left-aligned. Example: a tile panel 400 high puts the location form's
		/// top at 400; if that form is 200 high, the trans form's top is 600. All remaining visible
		/// MDI children are then cascaded.
		/// </summary>
		private void OrganizeWindowsSafeModeGermanLayout()
		{
			if (sim != null)
			{
				List<Control> importantControls = new List<Control>();
				importantControls.Add(sim.tilePanel);
				importantControls.Add(sim.hglLocationForm);
				importantControls.Add(sim.transForm);

				Control previous = sim.tilePanel;
				previous.Location = new Point(0, 0);

				sim.hglLocationForm.Visible = true;
				AlignLeft(sim.hglLocationForm, previous.Left);
				AlignTop(sim.hglLocationForm, previous.Bottom);
				previous = sim.hglLocationForm;

				sim.transForm.Visible = true;
				AlignLeft(sim.transForm, previous.Left);
				AlignTop(sim.transForm, previous.Bottom);
				previous = sim.transForm;

				CascadeNonImportantMDIChildren(importantControls);
			}
		}

		private void CascadeNonImportantMDIChildren(List<Control> importantControls)
		{
			int posLeft = 0;
			// Each cascaded child sits one tool-caption height plus 4 pixels below the previous
			// one. With an 18-pixel caption, the tops are 22, 44, 66 and so on.
			int posTop = SystemInformation.ToolWindowCaptionHeight + 4;

			List<Form> children = new List<Form>(MdiChildren);
			// Sorted widest first, so the narrower windows are placed later.
			children.Sort(SortMDIChildren);

			foreach (Form child in children)
			{
				// The stacked forms and hidden children keep their positions.
				if (importantControls.Contains(child))
					continue;
				if (!child.Visible)
					continue;

				child.Location = new Point(posLeft, posTop);
				// posLeft stays 0 here, so every child is brought to front in turn and the
				// narrowest one ends up on top.
				if (posLeft == 0)
					child.BringToFront();
				posLeft += 0;
				posTop += SystemInformation.ToolWindowCaptionHeight + 4;


			}
		}

		private int SortMDIChildren(Form A, Form B)
		{
			// Comparing B to A gives a descending sort by width.
			return B.Width.CompareTo(A.Width);
		}

		private void AlignLeft(Control control, int value)
		{
			control.Location = new Point(value, control.Location.Y);
		}
		private void AlignTop(Control control, int value)
		{
			control.Location = new Point(control.Location.X, value);
		}
		#endregion

		private bool HasMultipleMonitors
		{
			// True only when more than one screen is attached.
			get { return Screen.AllScreens.Length > 1; }
		}
	}
}
