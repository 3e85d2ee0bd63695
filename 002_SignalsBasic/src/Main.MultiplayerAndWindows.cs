/*
 * Runs the host side of a multiplayer session from the main form, along with window-layout helpers
 * and a few accessors. Simulation, timer, sound and chat events are turned into packets and
 * broadcast to clients through NetworkManagerServer.SendToAll. Network events from clients go the
 * other way: they replay mouse input into the sim, post chat, and accept or reject handshakes.
 * DisconnectMultiplayer undoes the event wiring and releases the server, chat window and status
 * form. The handlers share the NetworkManagerServer, serverCentral, chatWindow and TimeToKeepAlive
 * state, which is why several of them check the server for null before sending.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Common;
using Common.Controls;
using Common.Debug;
using Common.Helpers;
using Common.Logging;
using Common.Multiplayer;
using Common.Multiplayer.Forms;
using Common.Multiplayer.MPTypes;
using Common.Network;
using Common.Network.EventArgs;
using Common.Network.Packets;
using Common.RssFeedList;
using Common.Settings;
using Common.TileTypes;
using Common.VectorUI;
using Common.Wrappers;
using Common.Zip;
using ProcessPlan;
using RenviRen;
using RenviRen.Forms;
using RenviRen.Helpers;
using RenviRen.Multiplayer;
using RenviRen.Simulation;
using RenviRen.Tokens;
using RenviRen.UI.TileDrawing.Controls;
using Signals_Basic.Forms;
using Signals_Basic.MultiPlayer;
using Signals_Basic.Tokens;

namespace Signals_Basic
{
	public partial class Main : Form
	{
		/// <summary>
		/// Tears down hosting in a fixed order: it stops the timer hooks and server flags, kills
		/// the central listing, removes every network and simulation subscription, then closes
		/// connections and disposes the server. It returns the IAsyncResult from
		/// serverCentral.Kill, or null when no central listing was active or a port-forward problem
		/// was flagged.
		/// </summary>
		private IAsyncResult DisconnectMultiplayer()
		{
			IAsyncResult updateResult = null;
			sim.timer.onNewMinute -= new OnNewMinute(timer_onNewMinute);
			sim.timer.OnTick -= new SimTimerTick(timer_OnTick);
			sim.IsRunningCertifiedServer = false;
			sim.IsRunningServer = false;
			// MaxValue makes the keep-alive comparison in timer_OnTick false from here on.
			TimeToKeepAlive = DateTime.MaxValue;
			if (serverCentral != null && !PortForwardProblem)
			{
				updateResult = serverCentral.Kill();
			}
			if (mpStatusForm != null)
			{
				mpStatusForm.Dispose();
				mpStatusForm = null;
			}
			// Each -= builds a new delegate for the same method and target, and delegate equality
			// matches that against the one added earlier, so it removes the original subscription.
			NetworkManagerServer.ConfirmClientHandshake -= new EventHandler<ConfirmHandshakeEventArgs>(NetworkManagerServer_OnConfirmHandshake);
			NetworkManagerServer.ClientHandshakeDone -= new EventHandler<HandshakeDoneEventArgs>(NetworkManagerServer_OnHandshakeDone);
			NetworkManagerServer.Log -= new EventHandler<LogEventArgs>(NetworkManagerServer_LogMessage);
			NetworkManagerServer.Hitpoint -= new EventHandler<HitPointEventArgs>(NetworkManagerServer_OnHitPointEvent);
			NetworkManagerServer.ConvoButtonClicked -= new EventHandler<ConvoButtonClickedEventArgs>(NetworkManagerServer_OnIncomingConvoButtonClicked);
			NetworkManagerServer.ClientConnected -= new EventHandler<ClientConnectedEventArgs>(NetworkManagerServer_OnClientConnected);
			NetworkManagerServer.ClientDisconnected -= new EventHandler<ClientDisconnectedEventArgs>(NetworkManagerServer_OnClientDisconnected);
			NetworkManagerServer.Message -= new EventHandler<MessageEventArgs>(NetworkManagerServer_OnIncomingMessage);
			NetworkManagerServer.TelerailCommand -= new EventHandler<TelerailCommandEventArgs>(NetworkManagerServer_OnIncomingTelerailCommand);
			NetworkManagerServer.CommSystemLocationCommand -= new EventHandler<CommSystemLocationCommandEventArgs>(NetworkManagerServer_OnIncomingCommSystemLocationCommand);
			NetworkManagerServer.WrittenOrderResult -= new EventHandler<WrittenOrderResultEventArgs>(NetworkManagerServer_OnIncomingWrittenOrderResult);
			NetworkManagerServer.TrainChosen -= new EventHandler<TrainChosenEventArgs>(NetworkManagerServer_OnIncomingTrainChoice);
			NetworkManagerServer.TimeTableSearch -= new EventHandler<TimeTableSearchEventArgs>(NetworkManagerServer_OnIncomingTimeTableSearch);
			NetworkManagerServer.TileUICommand -= new EventHandler<TileUIEventArgs>(NetworkManagerServer_TileUICommand);
			NetworkManagerServer.PlaceDescriptor -= new EventHandler<ClientPlacesDescriptorEventArgs>(NetworkManagerServer_PlaceDescriptor);
			NetworkManagerServer.MagnetUpdate -= new EventHandler<MagnetEventArgs>(NetworkManagerServer_MagnetUpdate);
			NetworkManagerServer.ZNP801Update -= new EventHandler<ZNP801EventArgs>(NetworkManagerServer_ZNP801Update);
			NetworkManagerServer.NumberEntryUpdate -= new EventHandler<NumberEntryEventArgs>(NetworkManagerServer_NumberEntryUpdate);
			sim.Multiplayer.onCommunicationDataUpdate -= new CommunicationDataUpdate(Multiplayer_onCommunicationDataUpdate);
			sim.Multiplayer.onPanelDataUpdate -= new PanelDataUpdate(Multiplayer_onPanelDataUpdate);
			sim.Multiplayer.onSuperPanelDataUpdate -= new SuperPanelDataUpdate(Multiplayer_onSuperPanelDataUpdate);
			sim.Multiplayer.onCurrentTrainsUpdate -= new CurrentTrainsUpdate(Multiplayer_onCurrentTrainsUpdate);
			sim.Multiplayer.onEngineeringUpdate -= new EngineeringUpdate(Multiplayer_onEngineeringUpdate);
			sim.Multiplayer.onUpcomingTrainsUpdate -= new UpcomingTrainsUpdate(Multiplayer_onUpcomingTrainsUpdate);
			sim.Multiplayer.onGroupButtonUpdate -= new GroupBtnUpdate(Multiplayer_onGroupButtonUpdate);
			sim.Multiplayer.onBlinkUpdate -= new BlinkUpdate(Multiplayer_onBlinkUpdate);
			sim.Multiplayer.onDescriptorUpdate -= new DescriptorUpdate(Multiplayer_onDescriptorUpdate);
			sim.Multiplayer.onTelerailUpdate -= new TelerailUpdate(Multiplayer_onTelerailUpdate);
			sim.Multiplayer.onConvoButtonsReadyToSend -= new ConvoButtonsReadyToSend(Multiplayer_onConvoButtonsReadyToSend);
			sim.Multiplayer.onLocationPanelStateReadyToSend -= new LocationPanelStateReadyToSend(Multiplayer_onLocationPanelStateReadyToSend);
			sim.Multiplayer.onRequestTrainChoices -= new RequestTrainChoices(Multiplayer_onRequestTrainChoices);
			sim.Multiplayer.onDispatcherItemsUpdate -= new DispatcherUpdate(Multiplayer_onDispatcherItemsUpdate);
			sim.Multiplayer.onKnownTrainIDChange -= new KnownTrainIDChange(Multiplayer_onKnownTrainIDChange);
			sim.onMultiPlayerChat -= new Sim.OnMultiPlayerChat(sim_onMultiPlayerChat);
			sim.Multiplayer.onVectorTrainIDChange -= new VectorTrainIDChange(Multiplayer_onVectorTrainIDChange);
			sim.Multiplayer.onVectorBlockIDChange -= new VectorBlockIDChange(Multiplayer_onVectorBlockIDChange);
			sim.Multiplayer.onVectorTileChange -= new VectorTileChange(Multiplayer_onVectorTileChange);
			sim.Multiplayer.onRequestDataToSend -= new OnRequestTileDataToSend(Multiplayer_onRequestDataToSend);
			sim.Multiplayer.onMultiTileChange -= new OnMultiTileUpdate(Multiplayer_onMultiTileChange);
			sim.Multiplayer.onMagnetUpdate -= new OnMagnetUpdate(Multiplayer_onMagnetUpdate);
			sim.Multiplayer.onCollarUpdate -= new OnCollarUpdate(Multiplayer_onCollarUpdate);
			sim.Multiplayer.onBulkUpdate -= new OnBulkUpdate(Multiplayer_onBulkUpdate);
			sim.Multiplayer.onZNP801Changed -= new OnZNP801Changed(Multiplayer_onZNP801Changed);
			sim.Multiplayer.onUpdateRRCrossing -= new OnUpdateRRCrossing(Multiplayer_onUpdateRRCrossing);
			sim.Multiplayer.onUpdateSignal -= new OnUpdateSignal(Multiplayer_onUpdateSignal);
			sim.Multiplayer.onUpdateSwitch -= new OnUpdateSwitch(Multiplayer_onUpdateSwitch);
			sim.Multiplayer.onUpdateTrack -= new OnUpdateTrack(Multiplayer_onUpdateTrack);
			sim.Multiplayer.onUpdateDistantSignal -= new OnUpdateDistantSignal(Multiplayer_onUpdateDistantSignal);
			sim.consistList.onConsistPlatformVisit -= new RenviRen.Vehicles.OnConsistPlatformVisit(consistList_onConsistPlatformVisit);
			sim.consistList.onConsistStopOrStart -= new RenviRen.Vehicles.OnConsistStopOrStart(consistList_onConsistStopOrStart);
			sim.consistList.onMovementOrdersChange -= new RenviRen.Vehicles.OnMovementOrdersChange(consistList_onMovementOrdersChange);
			chatWindow.onSendMessage -= new ChatWindow.OnSendMessge(chatWindow_onSendMessage);
			sim.soundManager.onUpdate -= new SoundUpdateEvent(soundManager_onUpdate);
			// Connections are closed before the server is disposed and set to null; afterwards,
			// handlers that test NetworkManagerServer for null stop sending.
			NetworkManagerServer.CloseAll();
			chatWindow.Dispose(); 
			NetworkServerStateMonitor.Disconnect();
			MPStateLabel.Visible = false;
			NetworkManagerServer.Dispose();
			NetworkManagerServer = null;
			return updateResult;
		}

		void Multiplayer_onCollarUpdate(string button, CollarKind kind)
		{
			NetworkManagerServer.SendToAll(new CollarPacket(button, kind));
		}

		void Multiplayer_onMultiTileChange(byte[] data)
		{
			NetworkManagerServer.SendToAll(new MultiTileUpdatePacket(data));
		}

		/// <summary>
		/// Fills the caller's dictionary rather than returning one, keyed by each tile's own
		/// Location; a point listed twice just overwrites its entry.
		/// </summary>
		void Multiplayer_onRequestDataToSend(List<System.Drawing.Point> tiles, Dictionary<System.Drawing.Point, VectorGraphic> data)
		{
			foreach (Point p in tiles)
			{
				RenviRen.UI.TileDrawing.Tile t = sim.TileDisplayGrid.Tiles[p.X, p.Y];
				data[t.Location] = t.Graphic;
			}
		}

		void Multiplayer_onVectorTileChange(int X, int Y, byte[] data)
		{
			NetworkManagerServer.SendToAll(new TileUpdatePacket(X, Y, data));
		}

		/// <summary>
		/// An empty user name is how this code posts system messages, both on the wire and in the
		/// local chat window.
		/// </summary>
		void sim_onMultiPlayerChat(string text)
		{
			NetworkManagerServer.SendToAll(new MessagePacket("", text));

			chatWindow.AddText("", text);
		}

		/// <summary>
		/// Sends a keep-alive to the central listing at most once every two minutes, on whichever
		/// sim tick first finds the deadline passed.
		/// </summary>
		void timer_OnTick(object sender, EventArgs e)
		{
			if (serverCentral != null && !PortForwardProblem && TimeToKeepAlive < DateTime.Now)
			{
				serverCentral.KeepAlive();
				TimeToKeepAlive = DateTime.Now.AddSeconds(2 * 60);
			}
		}
		/// <summary>
		/// Broadcasts clock time, speed and pause state once per simulated minute so client clocks
		/// are resynchronised.
		/// </summary>
		void timer_onNewMinute(object sender)
		{
			if (NetworkManagerServer != null)
			{
				NetworkManagerServer.SendToAll(new SimTimePacket(this.sim.timer.Now, this.sim.timer.SpeedMultiplier, this.sim.timer.Paused));
			}
		}

		/// <summary>
		/// Acts as a relay: a client's chat line is rebroadcast to all clients and shown locally.
		/// </summary>
		void NetworkManagerServer_OnIncomingMessage(object sender, MessageEventArgs e)
		{
			// With chatting disabled in settings, incoming messages are dropped completely,
			// neither relayed nor shown.
			if (Properties.Settings.Default.MPChatting == true)
			{
				NetworkManagerServer.SendToAll(new MessagePacket(e.User, e.Message));
				chatWindow.AddText(e.User, e.Message);
				if (!chatWindow.Visible && Properties.Settings.Default.MPChatPopUp)
				{
					chatWindow.ShowNoActivate();
				}
				// The window flashes only when the host is not typing in the send box.
				if (!chatWindow.sendBox.Focused)
				{
					chatWindow.Flash(3);
				}
			}
		}

		void Multiplayer_onGroupButtonUpdate(GroupButtonUpdate data)
		{
			NetworkManagerServer.SendToAll(new GroupButtonUpdatePacket(data));
		}

		/// <summary>
		/// Sends the host's own line. The local echo always happens, but broadcasting and the
		/// pop-up and flash behaviour depend on MPChatting.
		/// </summary>
		void chatWindow_onSendMessage(string text)
		{
			string user = Properties.Settings.Default.MPUsername;
			if (Properties.Settings.Default.MPChatting == true)
			{
				NetworkManagerServer.SendToAll(new MessagePacket(user, text));
			}
			chatWindow.AddText(user, text);
			if (Properties.Settings.Default.MPChatting == true)
			{
				// Unlike incoming messages, this path shows the window without checking
				// MPChatPopUp.
				if (!chatWindow.Visible)
				{
					chatWindow.ShowNoActivate();
				}
				if (!chatWindow.sendBox.Focused)
				{
					chatWindow.Flash(3);
				}
			}
		}

		void Multiplayer_onUpcomingTrainsUpdate(List<TrainUpcoming> data)
		{
			if (NetworkManagerServer != null)
			{
				NetworkManagerServer.SendToAll(new TrainsUpcomingPacket(data));
			}
		}

		void Multiplayer_onEngineeringUpdate(List<Engineering> data)
		{
			if (NetworkManagerServer != null)
			{
				NetworkManagerServer.SendToAll(new EngineeringWorksPacket(data));
			}
		}

		void Multiplayer_onCurrentTrainsUpdate(List<TrainCurrent> data)
		{
			if (NetworkManagerServer != null)
			{
				NetworkManagerServer.SendToAll(new TrainsCurrentPacket(data));
			}
		}

		void soundManager_onUpdate(SoundManager sender, string name, SoundManager.SoundUpdateEventType type, double pan, double volume)
		{
			if (NetworkManagerServer != null)
			{
				NetworkManagerServer.SendToAll(new SoundUpdatePacket(name, type, pan, volume));
			}
		}

		/// <summary>
		/// Logs the departure by address. Only clients that reported a non-empty name lower the
		/// central user count and produce a leave notice.
		/// </summary>
		void NetworkManagerServer_OnClientDisconnected(object sender, Common.Network.EventArgs.ClientDisconnectedEventArgs e)
		{
			this.networkConsole.Write(e.Address + " has left multiplayer.", Severity.Info);
			string name = e.ClientName;
			if (this.serverCentral != null && name != null && name != "" && !this.PortForwardProblem)
			{
				serverCentral.DecrementUserCount();
			}

			if (name != null && name != "")
			{
				// Localized format string, filled in with the departing client's name.
				string s = Loc.Get(4101u);
				string message = String.Format(s, name);
				NetworkManagerServer.SendToAll(new MessagePacket("", message));
				chatWindow.AddText("", message);

				if (!chatWindow.Visible && Properties.Settings.Default.MPChatPopUp)
				{
					chatWindow.ShowNoActivate();
				}
				if (!chatWindow.sendBox.Focused)
				{
					chatWindow.Flash(3);
				}
			}
		}

		void NetworkManagerServer_OnClientConnected(object sender, ClientConnectedEventArgs e)
		{
			//a network voice connection is automatic further up, so we can ignore this here right now
		}

		void Multiplayer_onPanelDataUpdate(PanelUpdate data)
		{
			if (NetworkManagerServer != null)
			{
				NetworkManagerServer.SendToAll(new PanelUpdatePacket(data));
			}
		}

		void Multiplayer_onSuperPanelDataUpdate(PanelUpdate[] dataarray)
		{
			if (networkManagerServer != null)
			{
				networkManagerServer.SendToAll(new SuperPanelUpdatePacket(dataarray));
			}
		}

		void Multiplayer_onCommunicationDataUpdate(Communication data)
		{
			if (NetworkManagerServer != null)
			{
				NetworkManagerServer.SendToAll(new CommunicationPacket(data));
			}
		}

		/// <summary>
		/// Replays a remote client's mouse press or release on the host sim. It swaps in the
		/// client's Shift/Ctrl state and any danger-label mode, then restores the host's own values
		/// afterwards, so a remote click leaves the local modifiers and modes as they were.
		/// </summary>
		void NetworkManagerServer_OnHitPointEvent(object sender, HitPointEventArgs e)
		{
			bool oldShift = sim.SHIFT;
			bool oldCtrl = sim.CTRL;
			sim.SHIFT = e.Shift;
			sim.CTRL = e.Control;
			if (e.Direction == HitPointPacket.ButtonDirection.DOWN)
			{
				// NORMAL uses the host's current label flags. Any other value clears all four
				// flags and sets at most one, so the injected click runs in exactly that mode.
				if (e.LabelInfo != HitPointPacket.DangerLabels.NORMAL)
				{
					var oldPlacingDangerLabel = sim.PlacingDangerLabel;
					var oldRemovingDangerLabel = sim.RemovingDangerLabel;
					var oldPlacingDangerHook = sim.PlacingDangerHook;
					var oldRemovingDangerHook = sim.RemovingDangerHook;
					sim.PlacingDangerLabel = false;
					sim.RemovingDangerLabel = false;
					sim.PlacingDangerHook = false;
					sim.RemovingDangerHook = false;
					// A DangerLabels value not listed here leaves all four flags cleared for the
					// click.
					switch (e.LabelInfo)
					{
						case HitPointPacket.DangerLabels.PLACE_HOOK:
							sim.PlacingDangerHook = true;
							break;
						case HitPointPacket.DangerLabels.REMOVE_HOOK:
							sim.RemovingDangerHook = true;
							break;
						case HitPointPacket.DangerLabels.PLACE_LABEL:
							sim.PlacingDangerLabel = true;
							break;
						case HitPointPacket.DangerLabels.REMOVE_LABEL:
							sim.RemovingDangerLabel = true;
							break;
					}
					sim.TriggerMouseDown(this, new MouseEventArgs(e.Buttons, 1, e.X, e.Y, 0), true);
					sim.PlacingDangerLabel = oldPlacingDangerLabel;
					sim.RemovingDangerLabel = oldRemovingDangerLabel;
					sim.PlacingDangerHook = oldPlacingDangerHook;
					sim.RemovingDangerHook = oldRemovingDangerHook;
				}
				else
				{
					sim.TriggerMouseDown(this, new MouseEventArgs(e.Buttons, 1, e.X, e.Y, 0), true);
				}
			}
			else
			{
				// A release restores only the modifiers; the danger-label flags are not touched on
				// the up path.
				sim.TriggerMouseUp(this, new MouseEventArgs(e.Buttons, 1, e.X, e.Y, 0), true);
			}
			sim.SHIFT = oldShift;
			sim.CTRL = oldCtrl;
		}

		void NetworkManagerServer_LogMessage(object sender, LogEventArgs e)
		{
			networkConsole.Write(e.Message, Severity.Info);
		}

		/// <summary>
		/// Runs after a client passes OnConfirmHandshake. It counts the user centrally, sends the
		/// client a starting state that depends on its type, and announces named users in chat.
		/// </summary>
		private void NetworkManagerServer_OnHandshakeDone(object sender, HandshakeDoneEventArgs e)
		{
			if (NetworkManagerServer != null && sim != null)
			{
				networkConsole.Write(e.Address + " has joined multiplayer.", Severity.Info);
				if (serverCentral != null && !PortForwardProblem)
				{
					serverCentral.IncrementUserCount();
				}

				switch (e.ClientType)
				{
					case ClientTypes.TRAIN_DRIVER:
						// Must run before the Multiplayer* collections are read below, since the
						// grid snapshot is built from them.
						sim.TileDisplayGrid.ComputeMultiplayerData();
						MPTileGrid grid = new MPTileGrid(null, sim.TileDisplayGrid.MultiplayerButtons, sim.TileDisplayGrid.MultiplayerTracks, sim.TileDisplayGrid.MultiplayerSwitches, sim.TileDisplayGrid.MultiplayerSignals, sim.TileDisplayGrid.MultiplayerDistantSignals, sim.TileDisplayGrid.MultiplayerRRCrossings);
						// A train driver gets everything it needs to mirror the panel in one
						// packet: tiles, train IDs, magnets, engineering, current and upcoming
						// trains, CPZ and group-button state, known IDs, and the clock.
						NetworkManagerServer.SendTo(e.Client, new SetupDataPacketDE(grid, sim.Multiplayer.GetNonEmptyVectorTrainIDs(), sim.PanelMagnets.PackageMagnets(), sim.Multiplayer.Engineering, sim.Multiplayer.CurrentTrains, sim.Multiplayer.UpcomingTrains, sim.GetCPZState(), sim.groupButtonController.GetState(), sim.Multiplayer.KnownTrainIDs, sim.timer.Now, sim.timer.Paused, (float)sim.timer.SpeedMultiplier));
						if (sim.znp801Controller != null)
							NetworkManagerServer.SendTo(e.Client, new ZNP801Packet(sim.znp801Controller.EntireDisplayString, sim.znp801Controller.IsBlinking));
						// Block IDs are sent as a separate packet after the setup packet.
						NetworkManagerServer.SendTo(e.Client, sim.Multiplayer.GetCurrentVectorBlockIDs());
						break;
					case ClientTypes.DATA_VIEWER:
						// A data viewer needs only the clock; other client types get no initial
						// state.
						NetworkManagerServer.SendTo(e.Client, new SimTimePacket(this.sim.timer.Now, this.sim.timer.SpeedMultiplier, this.sim.timer.Paused));
						break;
					default:
						break;
				}
				// Schedules a ping five seconds after the handshake.
				timeToPing = DateTime.Now.AddSeconds(5);
				if (!string.IsNullOrEmpty(e.Username))
				{
					string message = String.Format(Loc.Get(4100u), e.Username);
					NetworkManagerServer.SendToAll(new MessagePacket("", message));
					chatWindow.AddText("", message);
					if (!chatWindow.Visible && Properties.Settings.Default.MPChatPopUp)
					{
						chatWindow.ShowNoActivate();
					}
					if (!chatWindow.Focused)
					{ chatWindow.Flash(3); }
				}
			}
		}

		/// <summary>
		/// Decides whether to admit a client. Checks run in order and do not short-circuit, so a
		/// later failure overwrites the reject reason. For example, a banned user with a wrong
		/// password is rejected as REASON_BANNED, and a failing version check then overrides even
		/// that.
		/// </summary>
		void NetworkManagerServer_OnConfirmHandshake(object sender, ConfirmHandshakeEventArgs e)
		{
			bool accepted = true;
			ConfirmHandshakeEventArgs.RejectReason rr = ConfirmHandshakeEventArgs.RejectReason.REASON_NONE;
			// An empty configured password admits any password.
			if (!String.IsNullOrEmpty(Properties.Settings.Default.MPPassword) && Properties.Settings.Default.MPPassword != e.Password)
			{
				accepted = false;
				rr = ConfirmHandshakeEventArgs.RejectReason.REASON_PASSWORD;
				networkConsole.Write("Rejected " + e.Username + ":" + e.Address + ". Reason: incorrect password.", Severity.Warn);
			}
			if (sim.Multiplayer.BannedUsers.ContainsAddress(e.Address))
			{
				accepted = false;
				rr = ConfirmHandshakeEventArgs.RejectReason.REASON_BANNED;
				networkConsole.Write("Rejected " + e.Username + ":" + e.Address + ". Reason: user is banned.", Severity.Warn);
			}
			Version clientVersion = null;
			try
			{
				clientVersion = new Version(e.ClientVersion);
				// "0.9" parses with Major 0 and is rejected; "1.0" is accepted.
				if (clientVersion.Major < 1)
				{
					accepted = false;
					rr = ConfirmHandshakeEventArgs.RejectReason.REASON_VERSION;
				}
			}
			catch
			{
				// An unparsable version string rejects the client but leaves rr at whatever
				// earlier checks set, possibly REASON_NONE.
				accepted = false;
			}
			if (accepted)
			{
				e.Accept();
			}
			else
			{
				e.Reject(rr);
			}
		}
		/// <summary>
		/// Stacks the tile panel at the origin, puts the location form directly below it and the
		/// transmission form below that, then cascades all other visible MDI children. The three
		/// stacked controls are excluded from the cascade.
		/// </summary>
		void OrganizeWindowsSafeModeGermanLayout()
		{
			if (sim != null)
			{
				List<Control> importantControls = new List<Control>();
				importantControls.Add(sim.tilePanel);
				importantControls.Add(sim.hglLocationForm);
				importantControls.Add(sim.transForm);

				//align to an edge, align to the bottom of that
				Control lastControl = sim.tilePanel;
				// Each following form aligns to lastControl's left edge and bottom, so moving this
				// one shifts the whole column.
				lastControl.Location = new Point(0, 0);

				sim.hglLocationForm.Visible = true;
				AlignLeft(sim.hglLocationForm, lastControl.Left);
				AlignTop(sim.hglLocationForm, lastControl.Bottom);
				lastControl = sim.hglLocationForm;

				sim.transForm.Visible = true;
				AlignLeft(sim.transForm, lastControl.Left);
				AlignTop(sim.transForm, lastControl.Bottom);
				lastControl = sim.transForm;
				CascadeNonImportantMDIChildren(importantControls);
			}
		}

		/// <summary>
		/// Runs a cascade on all the forms except those in <paramref name="importantControls"/>. 
		/// These controls are then in a column on the left-hand side of the screen, overlapping, but all 100% visible.
		/// </summary>
		/// <param name="importantControls">A list if controls which we don't want to move.</param>
		void CascadeNonImportantMDIChildren(List<Control> importantControls)
		{
			// x is reset to 0 each time, so the cascade only steps downward. With a caption height
			// of 16, forms land at y = 20, 40, 60 and so on.
			int x = 0;
			int y = SystemInformation.ToolWindowCaptionHeight + 4;
			List<Form> forms = new List<Form>(MdiChildren);
			// Widest first. Because each later form is brought to the front, narrower forms sit on
			// top of wider ones, and every stepped caption strip stays visible.
			forms.Sort(SortMDIChildren);
			foreach (Form f in forms)
			{
				// Contains compares by reference, so only the exact instances passed in are
				// skipped; hidden forms are skipped too.
				if (!importantControls.Contains(f) && f.Visible)
				{
					f.Location = new Point(x, y);
					f.BringToFront();
					x = 0;
					y += SystemInformation.ToolWindowCaptionHeight + 4;
				}
			}
		}

		/// <summary>
		/// Comparison for List.Sort that orders by width descending: comparing B to A reverses the
		/// usual ascending order.
		/// </summary>
		int SortMDIChildren(Form A, Form B)
		{
			return B.Width.CompareTo(A.Width);
		}

		/// <summary>
		/// Changes one coordinate and keeps the other, because Location is a struct that must be
		/// replaced whole.
		/// </summary>
		void AlignLeft(Control control, int value)
		{
			control.Location = new Point(value, control.Location.Y);
		}
		void AlignTop(Control control, int value)
		{
			control.Location = new Point(control.Location.X, value);
		}
		private bool HasMultipleMonitors
		{
			get
			{
				return Screen.AllScreens.Length > 0;
			}
		}
		/// <summary>
		/// Grows the form to one rectangle covering every screen's working area, merging screen 0
		/// with each further screen in turn.
		/// </summary>
		void TryFillMultipleMonitors()
		{
			Rectangle currentArea = Screen.AllScreens[0].WorkingArea;
			for (int i = 1; i < Screen.AllScreens.Length; i++)
			{
				currentArea = BoundingBox.Bounds(currentArea, Screen.AllScreens[i].WorkingArea);
			}
			// Leaves the maximized or minimized state first; a WinForms form in those states does
			// not take Location and Size as its displayed bounds.
			this.WindowState = FormWindowState.Normal;
			this.Location = currentArea.Location;
			this.Size = currentArea.Size;
		}

		/// <summary>
		/// Both accessors carry MethodImplOptions.Synchronized, so adding and removing handlers on
		/// the backing delegate ac are serialised by a lock on this instance.
		/// </summary>
		public event UpdateAvailable updateAvailable
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { ac += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { ac -= value; }
		}

		public string RegName()
		{
			return regData.name;
		}
		public string RegEmail()
		{
			return regData.email;
		}
		public LocalizationAgent Loc
		{
			get { return localization; }
		}
		internal static RSSCache RssCache
		{
			get { return rssCache; }
		}

		/// <summary>
		/// Moves the panel observer into or out of MDI mode by closing it and rebuilding it with
		/// the same tiles. The tiles are exported into settings before the window is closed,
		/// disposed and its field cleared, so the same list can be imported into the window shown
		/// afterwards.
		/// </summary>
		public void ToggleObserverMDI()
		{
			// a little cheeky, but save the far-away final location, close it properly
			Signals_Basic.Properties.Settings.Default.PanelObserverTiles = this.TileWatches.ExportTiles();
			this.tileWatches.Close();
			this.tileWatches.Dispose();
			this.tileWatches = null;

			//change location to be sensible MDI location
			Signals_Basic.Properties.Settings.Default.PanelObserverMDI = !Signals_Basic.Properties.Settings.Default.PanelObserverMDI;
			// The saved location is reset to the origin along with the flipped MDI flag, so the
			// reopened window does not reuse a position meant for the other mode.
			Signals_Basic.Properties.Settings.Default.PanelObserverLocation = new Point(0, 0);

			//re-import
			this.TileWatches.Import(sim.TileDisplayGrid, Signals_Basic.Properties.Settings.Default.PanelObserverTiles);
			this.TileWatches.Show();
			this.TileWatches.BringToFront();
		}

		/// <summary>
		/// Works like ToggleObserverMDI, but for the freeform observer and its own settings keys.
		/// </summary>
		public void ToggleFreeformObserverMDI()
		{
			// a little cheeky, but save the far-away final location, close it properly
			Signals_Basic.Properties.Settings.Default.PanelFreeObserverTiles = this.FreeWatches.ExportTiles();
			this.freeWatches.Close();
			this.freeWatches.Dispose();
			this.freeWatches = null;

			//change location to be sensible MDI location
			Signals_Basic.Properties.Settings.Default.PanelFreeObserverMDI = !Signals_Basic.Properties.Settings.Default.PanelFreeObserverMDI;
			Signals_Basic.Properties.Settings.Default.PanelFreeObserverLocation = new Point(0, 0);

			//re-import
			this.FreeWatches.Import(sim.TileDisplayGrid, Signals_Basic.Properties.Settings.Default.PanelFreeObserverTiles);
			this.FreeWatches.Show();
			this.FreeWatches.BringToFront();
		}

		#region startup music for the game

		/// <summary>
		/// Splits a ';'-separated list of dd/MM/yyyy dates and returns true on the first entry
		/// whose day and month match today, whatever its year. For example, 25/12/2000 matches any
		/// 25 December. Entries that do not parse exactly are skipped.
		/// </summary>
		internal static bool StartupMusicLongPlaysToday
		{
			get
			{
				bool b = false;
				string dates = "";
				string[] arrayOfDates = dates.Split(new Char[] { ';' });
				DateTime intermediate;
				foreach (string s in arrayOfDates)
				{
					if (DateTime.TryParseExact(s, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out intermediate))
					{
						if (intermediate.Date.Month == DateTime.Now.Date.Month && intermediate.Date.Day == DateTime.Now.Date.Day)
						{
							b = true;
							break;
						}
					}
				}
				return b;
			}
		}

		internal static string StartupMusicLicense
		{
			get
			{
				string lic = string.Empty;
				if (StartupMusicDefined) { }
				return lic;
			}
		}

		internal static bool StartupMusicDefined
		{
			get
			{
				bool defined = false;
				return defined;
			}
		}

		internal static byte[] StartUpMusicLong
		{
			get
			{
				byte[] sound = null;
				return sound;
			}
		}

		internal static byte[] StartUpMusicShort
		{
			get
			{
				byte[] sound = null;
				return sound;
			}
		}

		#endregion
	}
}
