/*
 * Turns simulation events into short text records and republishes each one, stamped with the
 * simulation clock, through onLogEvent. The constructor only stores the Sim. Connect then walks
 * the simulation's signals, tracks, switches, routes, spawn stacks, end buttons, announce buttons
 * and switch keys and subscribes a handler to each, and it also subscribes to the consist list,
 * the radio system and the salary. Each handler builds a record from a category letter, an action
 * code, a space and the item's identity, then hands it to OnLogEvent. Unload unsubscribes the same
 * set and drops the Sim reference, after which no records are raised.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using RenviRen.Serialization;
using RenviRen.Simulation;
using RenviRen.Infrastructure;
using RenviRen.Vehicles;
using RenviRen.UI.Buttons;
using RenviRen.GamePlay;
using RenviRen.Prespawning;
using RenviRen.Comm;
using RenviRen.TimeTable;
using RenviRen.Interlocking;

namespace RenviRen.Plugins
{
	/// <summary>
	/// Keeps a log of various actions taken by the user.
	/// </summary>
	public class Log
	{
		/// <summary>
		/// Raised once per record with the simulation time and the record text; nothing is raised
		/// while there are no subscribers.
		/// </summary>
		public event LogEvent onLogEvent;

		// A lot of these codes are used as both outputs and triggered commands, so we have minimised the different words required.
		private const string DELIMETER = " ";
		/// <summary>
		/// LSB and RSB wrap free-text values such as signal, stack and track names or radio
		/// channels, so a reader can tell where a name ends; the track, switch, switch-key,
		/// announce and route handlers append their text without brackets.
		/// </summary>
		private const string LSB = "[";
		private const string RSB = "]";
		/// <summary>
		/// Prefix for text passed to Write, so Write("hello") produces "~ hello".
		/// </summary>
		private const string GENERIC_TEXT = "~";
		/// <summary>
		/// Category letters start a record and are joined with no space to the action code declared
		/// beneath them; for example, SWITCH then SWITCH_NORMAL gives "WN". The same action letter
		/// means different things in different categories ("R" is reverse for switches but revoked
		/// for routes), so an action code can only be read together with its category letter.
		/// </summary>
		private const string SWITCH = "W";
		private const string SWITCH_NORMAL = "N";
		private const string SWITCH_REVERSE = "R";
		private const string SWITCH_INCR = "I";
		private const string SWITCH_DECR = "D";
		private const string TRACK = "T";
		private const string TRACK_ROUTE_INCR = "I";
		private const string TRACK_ROUTE_DECR = "D";
		private const string TRACK_OCC = "O";
		private const string TRACK_DEOCC = "P";
		private const string TRACK_DIR_LEFT = "L";
		private const string TRACK_DIR_RIGHT = "R";
		private const string TRACK_DIR_NEUTRAL = "N";
		/// <summary>
		/// Cascade codes are two letters, so a cascade record starts with three letters, such as
		/// "TFL" for a cascade from the left, which keeps it apart from the direction record "TL".
		/// </summary>
		private const string TRACK_CRFL = "FL";
		private const string TRACK_CRTL = "TL";
		private const string TRACK_CRFR = "FR";
		private const string TRACK_CRTR = "TR";
		/// <summary>
		/// Routes use R both as the category and as the revoked action, giving "RR" for a revoked
		/// route and "RC" or "RS" for a route that is called or set.
		/// </summary>
		private const string ROUTE = "R";
		private const string ROUTE_CALLED = "C";
		private const string ROUTE_SET = "S";
		private const string ROUTE_REVOKED = "R";
		private const string SALARY = "F";
		private const string SALARY_INCR = "I";
		private const string SALARY_DECR = "D";
		private const string COMM = "M";
		private const string COMM_RX = "I";
		private const string COMM_TX = "O";
		private const string COMM_COMPLETE = "C";
		private const string COMM_INTERRUPT = "X";
		/// <summary>
		/// Switch-key codes describe the key position: the reverse handler logs U and the normal
		/// handler logs D.
		/// </summary>
		private const string SWITCHKEY = "K";
		private const string SWITCHKEY_UP = "U";
		private const string SWITCHKEY_NEUTRAL = "N";
		private const string SWITCHKEY_DOWN = "D";
		private const string SWITCHKEY_DANGER_APPLY = "A";
		private const string SWITCHKEY_DANGER_REMOVE = "R";
		private const string ENDBUTTON = "E";
		private const string ENDBUTTON_PRESS = "P";
		private const string ENDBUTTON_APPLY_LABEL = "A";
		private const string ENDBUTTON_REMOVE_LABEL = "R";
		private const string ENDBUTTON_APPLY_HOOK = "H";
		private const string ENDBUTTON_REMOVE_HOOK = "U";
		private const string ANNOUNCE = "A";
		private const string ANNOUNCE_ANNOUNCING = "A";
		private const string ANNOUNCE_ACKNOWLEDGED = "K";
		private const string ANNOUNCE_NORMAL = "N";
		private const string CONSIST = "C";
		private const string CONSIST_MODE_CHANGE = "M";
		private const string CONSIST_DEPART_TIME_SET = "S";
		private const string CONSIST_DEPART_PROCEDURE_INITIATED = "D";
		private const string STACK = "X";
		private const string STACK_TRACK_RESERVED = "A";
		private const string STACK_TRACK_RELEASED = "R";
		/// <summary>
		/// Signal action letters come from VisualAspectToMnemonic; the fleeted and run-on-sight
		/// variants have separate letters for the activated form (U, D) and the proceed form (F,
		/// Z).
		/// </summary>
		private const string SIGNAL = "S";
		private const string SIGNAL_ACTIVATED = "A";
		private const string SIGNAL_ACTIVATED_FLEETED = "U";
		private const string SIGNAL_ACTIVATED_RUNONSIGHT = "D";
		private const string SIGNAL_NORMAL = "N";
		private const string SIGNAL_PROCEED = "P";
		private const string SIGNAL_PROCEED_FLEETED = "F";
		private const string SIGNAL_PROCEED_RUNONSIGHT = "Z";
		
		/// <summary>
		/// Creates a new log.
		/// </summary>
		public Log(Sim simulation)
		{
			// Only the reference is kept. Nothing is subscribed until Connect is called, so events
			// raised before then produce no records.
			this.simulation = simulation;
		}

		/// <summary>
		/// Disconnect from the simulation.
		/// </summary>
		public void Unload()
		{
			// Disconnect reads the simulation's collections, so it must run before the reference
			// is cleared. Afterwards OnLogEvent drops every record because simulation is null.
			Disconnect();
			simulation = null;
		}

		/// <summary>
		/// Disconnect all events from the simulation.
		/// </summary>
		private void Disconnect()
		{
			// The track, signal, switch, stack, endbutton and announce-button loops assume their
			// collections are not null; only the route, pay, switch-key and radio helpers check.
			DisconnectSwitchKeys();
			DisconnectCommunication();
			DisconnectSwitches();
			DisconnectSignals();
			DisconnectTracks();
			DisconnectRoutes();
			DisconnectSalary();
			DisconnectEndbuttons();
			DisconnectAnnouncementButtons();
			DisconnectConsists();
			DisconnectStacks();
		}

		/// <summary>
		/// Connect to simulation events.
		/// </summary>
		internal void Connect()
		{
			// Switch keys and radio messages are hooked here along with the other handlers.
			ConnectSwitchKeys();
			ConnectCommunication();
			// Calling Connect again without a Disconnect in between adds a second copy of every
			// handler, so each event would then be logged twice.
			ConnectSwitches();
			ConnectSignals();
			ConnectTracks();
			ConnectRoutes();
			ConnectSalary();
			ConnectEndbuttons();
			ConnectAnnouncementButtons();
			ConnectConsists();
			ConnectStacks();
		}

		/// <summary>
		/// Write to the log.
		/// </summary>
		public void Write(string text)
		{
			// Free text skips the category codes but still goes through OnLogEvent, so it is
			// timestamped the same way and dropped under the same conditions.
			StringBuilder sb = new StringBuilder();
			sb.Append(GENERIC_TEXT);
			sb.Append(DELIMETER);
			sb.Append(text);
			OnLogEvent(sb.ToString());
		}


		#region Signal Events


		private void ConnectSignals()
		{
			// Only signals already in simulation.signals at this moment are hooked; a signal added
			// later raises no log record. The other per-item Connect loops behave the same way.
			foreach (Signal s in simulation.signals)
			{
				s.onLogAspectChange += new LogAspectChange(signal_onLogAspectChange);
			}
		}

		private void DisconnectSignals()
		{
			foreach (Signal s in simulation.signals)
			{
				// A new delegate built from the same instance method compares equal to the one
				// added in ConnectSignals, so -= removes that subscription; every Disconnect
				// helper relies on this equality. If a handler was added twice, one removal takes
				// away only one copy.
				s.onLogAspectChange -= new LogAspectChange(signal_onLogAspectChange);
			}
		}

		private void signal_onLogAspectChange(Signal signal, Signal.VisualAspect aspect)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(SIGNAL);	// signal
			// The aspect letter follows the category letter with no space; for example, a signal
			// turned up to proceed gives "SF [description]".
			sb.Append(VisualAspectToMnemonic(aspect));
			sb.Append(DELIMETER);
			
			sb.Append(LSB);
			sb.Append(signal.Description);
			sb.Append(RSB);

			this.OnLogEvent(sb.ToString());
		}

		private string VisualAspectToMnemonic(Signal.VisualAspect aspect)
		{
			// Aspects not named in this switch fall through to N; for example, TurnedDownActivated
			// maps to D and is logged as "SD [description]".
			switch (aspect)
			{
				case RenviRen.Signal.VisualAspect.Activated:
					return SIGNAL_ACTIVATED;
				case RenviRen.Signal.VisualAspect.Proceed:
					return SIGNAL_PROCEED;
				case RenviRen.Signal.VisualAspect.TurnedDownActivated:
					return SIGNAL_ACTIVATED_RUNONSIGHT;
				case RenviRen.Signal.VisualAspect.TurnedDownProceed:
					return SIGNAL_PROCEED_RUNONSIGHT;
				case RenviRen.Signal.VisualAspect.TurnedUpProceed:
					return SIGNAL_PROCEED_FLEETED;
				case RenviRen.Signal.VisualAspect.TurnedUpActivated:
					return SIGNAL_ACTIVATED_FLEETED;
				default:
					return SIGNAL_NORMAL;
			}
		}

		#endregion


		#region Stack Events

		/// <summary>
		/// Connect to Stack events.
		/// </summary>
		private void ConnectStacks()
		{
			// Both stack events are subscribed for each stack; each record names the stack and the
			// track it reserved or released.
			foreach (SpawnStack s in simulation.spawnStacks)
			{
				s.onStackTrackReleased += new RenviRen.Infrastructure.StackTrackReleased(stackTrackReleased);
				s.onStackTrackReserved += new RenviRen.Infrastructure.StackTrackReserved(stackTrackReserved);
			}
		}

		/// <summary>
		/// Disconnect Stacktrack events.
		/// </summary>
		private void DisconnectStacks()
		{
			foreach (SpawnStack s in simulation.spawnStacks)
			{
				s.onStackTrackReleased -= new RenviRen.Infrastructure.StackTrackReleased(stackTrackReleased);
				s.onStackTrackReserved -= new RenviRen.Infrastructure.StackTrackReserved(stackTrackReserved);
			}
		}

		/// <summary>
		/// Respond to track reserved
		/// </summary>
		/// <param name="stack"></param>
		/// <param name="track"></param>
		private void stackTrackReserved(SpawnStack stack, Track track)
		{
			StringBuilder sb = new StringBuilder();
			// Produces "XA [stack name] [track description]" with both names bracketed;
			// stackTrackReleased uses the same layout with XR.
			sb.Append(STACK);
			sb.Append(STACK_TRACK_RESERVED);
			sb.Append(DELIMETER);
			sb.Append(LSB);
			sb.Append(stack.Name);
			sb.Append(RSB);
			sb.Append(DELIMETER);
			sb.Append(LSB);
			sb.Append(track.Description);
			sb.Append(RSB);
			this.OnLogEvent(sb.ToString());
		}

		/// <summary>
		/// Respond to track released
		/// </summary>
		/// <param name="stack"></param>
		/// <param name="track"></param>
		private void stackTrackReleased(SpawnStack stack, Track track)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(STACK);
			sb.Append(STACK_TRACK_RELEASED);
			sb.Append(DELIMETER);
			sb.Append(LSB);
			sb.Append(stack.Name);
			sb.Append(RSB);
			sb.Append(DELIMETER);
			sb.Append(LSB);
			sb.Append(track.Description);
			sb.Append(RSB);
			this.OnLogEvent(sb.ToString());
		}

		#endregion


		#region Consist Events

		/// <summary>
		/// Connect to consist events.
		/// </summary>
		private void ConnectConsists()
		{
			// These events are subscribed once on the consist list rather than per consist, and
			// each handler receives only the train ID, not a consist object.
			simulation.consistList.onConsistModeChange += new OnConsistModeChange(onConsistModeChange);
			simulation.consistList.onConsistSetStationDepart += new OnConsistSetStationDepart(onConsistSetStationDepart);
			simulation.consistList.onConsistDepartStarted += new OnConsistDepartStarted(onConsistDepartStarted);
		}

		/// <summary>
		/// Disconnect from consist events.
		/// </summary>
		private void DisconnectConsists()
		{
			simulation.consistList.onConsistModeChange -= new OnConsistModeChange(onConsistModeChange);
			simulation.consistList.onConsistSetStationDepart -= new OnConsistSetStationDepart(onConsistSetStationDepart);
			simulation.consistList.onConsistDepartStarted -= new OnConsistDepartStarted(onConsistDepartStarted);
		}

		/// <summary>
		/// Respond to consist depart started
		/// </summary>
		/// <param name="trainID"></param>
		private void onConsistDepartStarted(string trainID)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(CONSIST);
			sb.Append(CONSIST_DEPART_PROCEDURE_INITIATED);
			sb.Append(DELIMETER);
			sb.Append(LSB);
			sb.Append(trainID);
			sb.Append(RSB);
			this.OnLogEvent(sb.ToString());
		}

		/// <summary>
		/// Respond to the consist performing a station stop.
		/// </summary>
		/// <param name="trainID"></param>
		/// <param name="stationDepartTime"></param>
		private void onConsistSetStationDepart(string trainID, DateTime stationDepartTime)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(CONSIST);
			// Produces "CS [trainID] 13:05:00" and writes only the time of day, so the date part
			// of stationDepartTime is not logged. The ':' in a custom format string is replaced by
			// the current culture's time separator.
			sb.Append(CONSIST_DEPART_TIME_SET);
			sb.Append(DELIMETER);
			sb.Append(LSB);
			sb.Append(trainID);
			sb.Append(RSB);
			sb.Append(DELIMETER);
			// "HH" is a 24-hour clock, so 13:05:00 and 01:05:00 are logged distinctly.
			sb.Append(stationDepartTime.ToString("HH:mm:ss"));
			this.OnLogEvent(sb.ToString());
		}

		/// <summary>
		/// Respond to consist mode change
		/// </summary>
		private void onConsistModeChange(string trainID, Mode consistMode)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(CONSIST);
			sb.Append(CONSIST_MODE_CHANGE);
			sb.Append( DELIMETER );
			sb.Append(LSB);
			sb.Append(trainID);
			sb.Append(RSB);
			sb.Append(DELIMETER);
			// The numeric value of the mode is written first and then its name, as in "CM
			// [trainID] 2 " followed by the member name. For a value with no named member,
			// Enum.ToString returns the number, so the number appears twice.
			sb.Append( ((int)consistMode).ToString());
			sb.Append(DELIMETER);
			sb.Append(consistMode.ToString());
			this.OnLogEvent(sb.ToString());
		}

		#endregion


		#region Announcement Events

		/// <summary>
		/// Connect to announcement events.
		/// </summary>
		private void ConnectAnnouncementButtons()
		{
			foreach (AnnounceButton a in simulation.announcebuttons)
			{
				// Every announce button shares one handler, which gets the button back from
				// sender.
				a.onStateChange += new AnnounceButton.OnAnnounceButtonStateChange(annnouncement_onStateChange);
			}
		}

		/// <summary>
		/// Disconnect to announcement events.
		/// </summary>
		private void DisconnectAnnouncementButtons()
		{
			foreach (AnnounceButton a in simulation.announcebuttons)
			{
				a.onStateChange -= new AnnounceButton.OnAnnounceButtonStateChange(annnouncement_onStateChange);
			}
		}

		/// <summary>
		/// Respond to the new state being requested.
		/// </summary>
		private void annnouncement_onStateChange(object sender, EventArgs e)
		{
			// Relies on sender being the AnnounceButton that raised the event; btn.State and
			// btn.Track are read from it afterwards.
			AnnounceButton btn = sender as AnnounceButton;
			
			string state = "";
			// Only Announce and Lit have their own codes, and every other state logs N. The state
			// is read from the button after the event fires, not from the event arguments.
			if (btn.State == AnnounceButton.AnnounceButtonState.Announce) state = ANNOUNCE_ANNOUNCING;
			else if (btn.State == AnnounceButton.AnnounceButtonState.Lit) state = ANNOUNCE_ACKNOWLEDGED;
			else state = ANNOUNCE_NORMAL;

			StringBuilder sb = new StringBuilder();
			sb.Append(ANNOUNCE);
			sb.Append(state);
			sb.Append(DELIMETER);
			// The track description is appended without brackets, so a lit button logs "AK
			// description".
			sb.Append(btn.Track.Description);

			this.OnLogEvent(sb.ToString());
		}

		#endregion


		#region Endbutton Events


		/// <summary>
		/// Connect to endbutton events.
		/// </summary>
		private void ConnectEndbuttons()
		{
			foreach (EndButton e in simulation.endbuttons)
			{
				// Each end button gets two handlers: one for presses and one for label or hook
				// changes.
				e.onPress += new OnEndButtonPress(enbuttonOnPress);
				e.onWarningChangeInfo += new OnEndButtonWarningChangeInfo(endbuttonWarningChange);
			}
		}
		
		/// <summary>
		/// Disconnect from endbutton events.
		/// </summary>
		private void DisconnectEndbuttons()
		{
			foreach (EndButton e in simulation.endbuttons)
			{
				e.onPress -= new OnEndButtonPress(enbuttonOnPress);
				e.onWarningChangeInfo -= new OnEndButtonWarningChangeInfo(endbuttonWarningChange);
			}
		}

		/// <summary>
		/// An endbutton has changed the configuration of its label/hook.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="change"></param>
		private void endbuttonWarningChange(object sender, EndButton.LabelChangeType change)
		{
			string type = "";
			// A change type not listed in this switch leaves type empty, so the record reads "E 3"
			// for button 3.
			switch (change)
			{
				case EndButton.LabelChangeType.HookAdded:
					type = ENDBUTTON_APPLY_HOOK;
					break;
				case EndButton.LabelChangeType.HookRemoved:
					type = ENDBUTTON_REMOVE_HOOK;
					break;
				case EndButton.LabelChangeType.LabelAdded:
					type = ENDBUTTON_APPLY_LABEL;
					break;
				case EndButton.LabelChangeType.LabelRemoved:
					type = ENDBUTTON_REMOVE_LABEL;
					break;
			}
			StringBuilder sb = new StringBuilder();
			sb.Append(ENDBUTTON);
			sb.Append(type);
			sb.Append(DELIMETER);
			// End buttons are identified by number; for example, a hook added to button 3 logs "EH
			// 3". The sender must be an EndButton.
			sb.Append((sender as EndButton).Number.ToString());
			this.OnLogEvent(sb.ToString());
		}

		/// <summary>
		/// An endbutton has been pressed.
		/// </summary>
		private void enbuttonOnPress(object sender, EventArgs e)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(ENDBUTTON);
			sb.Append(ENDBUTTON_PRESS);
			sb.Append(DELIMETER);
			// A press on button 3 logs "EP 3".
			sb.Append((sender as EndButton).Number.ToString());
			this.OnLogEvent(sb.ToString());
		}


		#endregion


		#region Switch Key Events


		/// <summary>
		/// Connect to Switch Key events.
		/// </summary>
		private void ConnectSwitchKeys()
		{
			// A null switchKeys collection is skipped here and in DisconnectSwitchKeys, so no
			// switch-key records are produced.
			if(simulation.switchKeys!=null)
			{
				foreach(SwitchKey key in simulation.switchKeys)
				{
					// Each key gets five handlers, and each one writes K, the position or danger
					// code, a space and the key description.
					key.onSwitchKeyDangerApply += new SwitchKeyDangerApply(switchKeyDangerApply);
					key.onSwitchKeyDangerRemove += new SwitchKeyDangerRemove(switchKeyDangerRemove);
					key.onSwitchKeyNeutral += new SwitchKeyNeutral(switchKeyNeutral);
					key.onSwitchKeyNormal += new SwitchKeyNormal(switchKeyNormal);
					key.onSwitchKeyReverse += new SwitchKeyReverse(switchKeyReverse);
				}
			}
		}

		/// <summary>
		/// Diconnect from SwitchKey events.
		/// </summary>
		private void DisconnectSwitchKeys()
		{
			if (simulation.switchKeys != null)
			{
				foreach (SwitchKey key in simulation.switchKeys)
				{
					key.onSwitchKeyDangerApply -= new SwitchKeyDangerApply(switchKeyDangerApply);
					key.onSwitchKeyDangerRemove -= new SwitchKeyDangerRemove(switchKeyDangerRemove);
					key.onSwitchKeyNeutral -= new SwitchKeyNeutral(switchKeyNeutral);
					key.onSwitchKeyNormal -= new SwitchKeyNormal(switchKeyNormal);
					key.onSwitchKeyReverse -= new SwitchKeyReverse(switchKeyReverse);
				}
			}
		}

		/// <summary>
		/// SwitchKey is now in reverse state.
		/// </summary>
		/// <param name="sender"></param>
		private void switchKeyReverse(SwitchKey sender)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(SWITCHKEY);
			// The reverse event is logged as up (U), and switchKeyNormal logs it as down (D).
			sb.Append(SWITCHKEY_UP);
			sb.Append(DELIMETER);
			sb.Append( sender.Description );
			this.OnLogEvent(sb.ToString());
		}

		/// <summary>
		/// SwitchKey now in normal state.
		/// </summary>
		/// <param name="sender"></param>
		private void switchKeyNormal(SwitchKey sender)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(SWITCHKEY);
			sb.Append(SWITCHKEY_DOWN);
			sb.Append(DELIMETER);
			sb.Append(sender.Description);
			this.OnLogEvent(sb.ToString());
		}

		/// <summary>
		/// SwitchKey now in neutral state.
		/// </summary>
		/// <param name="sender"></param>
		private void switchKeyNeutral(SwitchKey sender)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(SWITCHKEY);
			sb.Append(SWITCHKEY_NEUTRAL);
			sb.Append(DELIMETER);
			sb.Append(sender.Description);
			this.OnLogEvent(sb.ToString());
		}

		/// <summary>
		/// SwitchKey had a danger removal applied.
		/// </summary>
		/// <param name="sender"></param>
		private void switchKeyDangerRemove(SwitchKey sender)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(SWITCHKEY);
			sb.Append(SWITCHKEY_DANGER_REMOVE);
			sb.Append(DELIMETER);
			sb.Append(sender.Description);
			this.OnLogEvent(sb.ToString());
		}

		/// <summary>
		/// SwitchKey had danger applied.
		/// </summary>
		/// <param name="sender"></param>
		private void switchKeyDangerApply(SwitchKey sender)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(SWITCHKEY);
			sb.Append(SWITCHKEY_DANGER_APPLY);
			sb.Append(DELIMETER);
			sb.Append(sender.Description);
			this.OnLogEvent(sb.ToString());
		}


		#endregion


		#region Communication Events


		/// <summary>
		/// Connect to CommunicationSystem
		/// </summary>
		private void ConnectCommunication()
		{
			// All radio traffic comes from the single commSystem, so four subscriptions cover
			// every conversation; the conversation object passed to each handler is never written
			// to the log.
			simulation.commSystem.onCommunicationOutgoingMessage += new CommunicationOutgoingMessage(commSystem_onCommunicationOutgoingMessage);
			simulation.commSystem.onCommunicationIncomingMessage += new CommunicationIncomingMessage(commSystem_onCommunicationIncomingMessage);
			simulation.commSystem.onCommunicationComplete += new CommunicationComplete(commSystem_onCommunicationComplete);
			simulation.commSystem.onCommunicationInterrupted += new CommunicationInterrupted(commSystem_onCommunicationInterrupted);
		}
		
		/// <summary>
		/// Disconnect from Communication System.
		/// </summary>
		private void DisconnectCommunication()
		{
			if (simulation != null && simulation.commSystem != null)
			{
				simulation.commSystem.onCommunicationOutgoingMessage -= new CommunicationOutgoingMessage(commSystem_onCommunicationOutgoingMessage);
				simulation.commSystem.onCommunicationIncomingMessage -= new CommunicationIncomingMessage(commSystem_onCommunicationIncomingMessage);
				simulation.commSystem.onCommunicationComplete -= new CommunicationComplete(commSystem_onCommunicationComplete);
				simulation.commSystem.onCommunicationInterrupted -= new CommunicationInterrupted(commSystem_onCommunicationInterrupted);
			}
		}

		/// <summary>
		/// Communication Conversation was interrupted.
		/// </summary>
		/// <param name="conversation"></param>
		private void commSystem_onCommunicationInterrupted(CommConversation conversation)
		{
			StringBuilder sb = new StringBuilder();
			// Only the code MX and the delimiter are logged; nothing identifies the channel or
			// conversation. Completion logs "MC" alone.
			sb.Append(COMM);
			sb.Append(COMM_INTERRUPT);
			sb.Append(DELIMETER);
			this.OnLogEvent(sb.ToString());
		}

		/// <summary>
		/// Communication conversation was completed.
		/// </summary>
		/// <param name="conversation"></param>
		private void commSystem_onCommunicationComplete(CommConversation conversation)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(COMM);
			sb.Append(COMM_COMPLETE);
			this.OnLogEvent(sb.ToString());
		}

		/// <summary>
		/// Communication incoming message.
		/// </summary>
		/// <param name="conversation"></param>
		/// <param name="channel"></param>
		/// <param name="sender"></param>
		/// <param name="text"></param>
		private void commSystem_onCommunicationIncomingMessage(CommConversation conversation, string channel, string sender, string text)
		{
			// The incoming layout is "MI [channel] [sender] text". The message text is last and
			// unbracketed, so it may contain spaces without blurring the earlier fields.
			StringBuilder sb = new StringBuilder();
			sb.Append(COMM);
			sb.Append(COMM_RX);
			sb.Append(DELIMETER);
			sb.Append(LSB);
			sb.Append(channel);
			sb.Append(RSB);
			sb.Append(DELIMETER);
			sb.Append(LSB);
			sb.Append(sender);
			sb.Append(RSB);
			sb.Append(DELIMETER);
			sb.Append(text);
			this.OnLogEvent(sb.ToString());
		}

		/// <summary>
		/// Communication outgoing message.
		/// </summary>
		/// <param name="conversation"></param>
		/// <param name="channel"></param>
		/// <param name="sender"></param>
		/// <param name="text"></param>
		private void commSystem_onCommunicationOutgoingMessage(CommConversation conversation, string channel, string sender, string text)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(COMM);
			// Outgoing messages use the incoming layout with MO in place of MI.
			sb.Append(COMM_TX);
			sb.Append(DELIMETER);
			sb.Append(LSB);
			sb.Append(channel);
			sb.Append(RSB);
			sb.Append(DELIMETER);
			sb.Append(LSB);
			sb.Append(sender);
			sb.Append(RSB);
			sb.Append(DELIMETER);
			sb.Append(text);
			this.OnLogEvent(sb.ToString());
		}
		#endregion


		#region Salary Events


		/// <summary>
		/// Connect from salary events.
		/// </summary>
		private void ConnectSalary()
		{
			// A method-group conversion creates the delegate here, and DisconnectSalary removes an
			// equal one the same way.
			simulation.salary.onSalaryLog += salaryLog;
		}

		/// <summary>
		/// Disconnect from salary events.
		/// </summary>
		private void DisconnectSalary()
		{
			if (simulation != null && simulation.salary != null)
			{
				simulation.salary.onSalaryLog -= salaryLog;
			}
		}

		/// <summary>
		/// Salary log events.
		/// </summary>
		/// <param name="reason"></param>
		/// <param name="delta"></param>
		private void salaryLog(string reason, int delta)
		{
			StringBuilder sb = new StringBuilder();
			// Trace: delta -50 gives "FD -50 reason", delta 25 gives "FI +25 reason", and zero
			// counts as an increase, giving "FI +0 reason". The sign is written explicitly and the
			// magnitude comes from Math.Abs, which throws OverflowException for int.MinValue.
			string sign = (delta >= 0 ? "+" : "-");
			sb.Append(SALARY);
			sb.Append(delta >= 0 ? SALARY_INCR : SALARY_DECR);
			sb.Append(DELIMETER);
			sb.Append(sign);
			sb.Append(System.Math.Abs(delta).ToString());
			sb.Append(DELIMETER);
			sb.Append(reason);
			this.OnLogEvent(sb.ToString());
		}


		#endregion


		#region Route Events

		/// <summary>
		/// Connect Route events.
		/// </summary>
		private void ConnectRoutes()
		{
			// Each route gets three handlers, and the text of every route record comes from
			// Route.ToString.
			foreach (Route r in simulation.routeList)
			{
				r.onRouteCalled += new RouteCalled(routeCalled);
				r.onRouteSet += new RouteSet(routeSet);
				r.onRouteRevoked += new RouteRevoked(routeRevoked);
			}
		}

		/// <summary>
		/// Disconnect Route events.
		/// </summary>
		private void DisconnectRoutes()
		{
			if (simulation != null && simulation.routeList != null)
			{
				foreach (Route r in simulation.routeList)
				{
					r.onRouteCalled -= new RouteCalled(routeCalled);
					r.onRouteSet -= new RouteSet(routeSet);
					r.onRouteRevoked -= new RouteRevoked(routeRevoked);
				}
			}
		}

		/// <summary>
		/// Respond to Route being Revoked.
		/// </summary>
		/// <param name="route"></param>
		private void routeRevoked(Route route)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(ROUTE);
			sb.Append(ROUTE_REVOKED);
			sb.Append(DELIMETER);
			// The record is "RR " followed by whatever Route.ToString returns; routeSet and
			// routeCalled differ only in the action letter.
			sb.Append(route.ToString());
			this.OnLogEvent(sb.ToString());
		}

		/// <summary>
		/// Respond to Route being set.
		/// </summary>
		/// <param name="route"></param>
		private void routeSet(Route route)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(ROUTE);
			sb.Append(ROUTE_SET);
			sb.Append(DELIMETER);
			sb.Append(route.ToString());
			this.OnLogEvent(sb.ToString());
		}

		/// <summary>
		/// Respond to Route being called.
		/// </summary>
		/// <param name="route"></param>
		private void routeCalled(Route route)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(ROUTE);
			sb.Append(ROUTE_CALLED);
			sb.Append(DELIMETER);
			sb.Append(route.ToString());
			this.OnLogEvent(sb.ToString());
		}



		#endregion
		
		#region Track Events


		/// <summary>
		/// Connect Track events.
		/// </summary>
		private void ConnectTracks()
		{
			// Occupy and deoccupy share the OnTrackOccupy delegate type but go to separate
			// handlers, which is what distinguishes O from P.
			foreach (Track t in simulation.tracks)
			{
				t.OnDeoccupy += new OnTrackOccupy(trackDeoccupy);
				t.OnOccupy += new OnTrackOccupy(trackOccupy);
				t.onTrackDirChange += new OnTrackDirChange(trackDirChange);
				t.onCascadeChange += new OnCascadeChange(trackCascadeChange);
			}
		}

		/// <summary>
		/// Disconnect Track events.
		/// </summary>
		private void DisconnectTracks()
		{
			foreach (Track t in simulation.tracks)
			{
				t.OnDeoccupy -= new OnTrackOccupy(trackDeoccupy);
				t.OnOccupy -= new OnTrackOccupy(trackOccupy);
				t.onTrackDirChange -= new OnTrackDirChange(trackDirChange);
				t.onCascadeChange -= new OnCascadeChange(trackCascadeChange);
			}
		}

		/// <summary>
		/// Respond to track direction change.
		/// </summary>
		private void trackDirChange(Track t)
		{
			StringBuilder sb = new StringBuilder();
			// Neutral is the starting value, so any direction other than Left or Right logs N; for
			// example, Left gives "TL description".
			string newdir = TRACK_DIR_NEUTRAL;
			if(t.direction == Direction.Left)
			{
				newdir = TRACK_DIR_LEFT;
			}
			else if(t.direction == Direction.Right)
			{
				newdir = TRACK_DIR_RIGHT;
			}
			sb.Append(TRACK);
			sb.Append(newdir);
			sb.Append(DELIMETER);
			sb.Append(t.Description);
			this.OnLogEvent(sb.ToString());
		}

		/// <summary>
		/// Respond to track occupy.
		/// </summary>
		private void trackOccupy(object sender, EventArgs e)
		{
			StringBuilder sb = new StringBuilder();
			// sender is cast to Track. An occupation logs "TO description" and trackDeoccupy logs
			// "TP description".
			Track t = sender as Track;
			sb.Append(TRACK);
			sb.Append(TRACK_OCC);
			sb.Append(DELIMETER);
			sb.Append(t.Description);
			this.OnLogEvent(sb.ToString());
		}

		/// <summary>
		/// Respond to track deoccupy.
		/// </summary>
		private void trackDeoccupy(object sender, EventArgs e)
		{
			StringBuilder sb = new StringBuilder();
			Track t = sender as Track;
			sb.Append(TRACK);
			sb.Append(TRACK_DEOCC);
			sb.Append(DELIMETER);
			sb.Append(t.Description);
			this.OnLogEvent(sb.ToString());
		}

		/// <summary>
		/// Respond to a cascade event.
		/// </summary>
		/// <param name="track"></param>
		/// <param name="args"></param>
		private void trackCascadeChange(Track track, CascadeEventArgs args)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(TRACK);
			// A cascade type not listed in this switch appends no code, which leaves "T
			// description".
			switch(args.Type)
			{
				case CascadeEventArgs.CascadeChangeType.FromLeft:
					sb.Append(TRACK_CRFL);
					break;
				case CascadeEventArgs.CascadeChangeType.FromRight:
					sb.Append(TRACK_CRFR);
					break;
				case CascadeEventArgs.CascadeChangeType.ToLeft:
					sb.Append(TRACK_CRTL);
					break;
				case CascadeEventArgs.CascadeChangeType.ToRight:
					sb.Append(TRACK_CRTR);
					break;
			}
			sb.Append(DELIMETER);
			sb.Append(track.Description);
			this.OnLogEvent(sb.ToString());
		}
		#endregion
		
		#region Switch Events


		/// <summary>
		/// Connect Switch events.
		/// </summary>
		private void ConnectSwitches()
		{
			foreach (Switch s in simulation.switches)
			{
				// Each switch gets three handlers: one for a change of commanded position and one
				// each for its route count going up or down.
				s.commandedStateChange += new SwitchStateChange(switchChange);
				s.onSwitchRouteDecr += new SwitchRouteDecr(switchRouteDecr);
				s.onSwitchRouteIncr += new SwitchRouteIncr(switchRouteIncr);
			}
		}

		/// <summary>
		/// Disconnect Switch events.
		/// </summary>
		private void DisconnectSwitches()
		{
			foreach (Switch s in simulation.switches)
			{
				s.commandedStateChange -= new SwitchStateChange(switchChange);
				s.onSwitchRouteDecr -= new SwitchRouteDecr(switchRouteDecr);
				s.onSwitchRouteIncr -= new SwitchRouteIncr(switchRouteIncr);
			}
		}

		/// <summary>
		/// Respond to switch route incr.
		/// </summary>
		/// <param name="sender"></param>
		private void switchRouteIncr(object sender)
		{
			StringBuilder sb = new StringBuilder();
			// switchRouteIncr logs "WI description" and switchRouteDecr logs "WD description"; the
			// sender must be a Switch.
			Switch s = sender as Switch;
			sb.Append(SWITCH);
			sb.Append(SWITCH_INCR);
			sb.Append(DELIMETER);
			sb.Append(s.Description);
			this.OnLogEvent(sb.ToString());
		}

		/// <summary>
		/// Respond to switch route decr.
		/// </summary>
		/// <param name="sender"></param>
		private void switchRouteDecr(object sender)
		{
			StringBuilder sb = new StringBuilder();
			Switch s = sender as Switch;
			sb.Append(SWITCH);
			sb.Append(SWITCH_DECR);
			sb.Append(DELIMETER);
			sb.Append(s.Description);
			this.OnLogEvent(sb.ToString());
		}

		/// <summary>
		/// Respond to switch change.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void switchChange(object sender, SwitchStateChangeArgs e)
		{
			StringBuilder sb = new StringBuilder();
			Switch s = sender as Switch;
			string state = "";
			// The position is read from the switch's CommandedState, not from the event arguments.
			// A state other than Normal or Reverse leaves the letter empty and logs "W
			// description".
			switch (s.CommandedState)
			{
				case Switch.State.Normal:
					state = SWITCH_NORMAL;
					break;
				case Switch.State.Reverse:
					state = SWITCH_REVERSE;
					break;
			}
			sb.Append(SWITCH);
			sb.Append(state);
			sb.Append(DELIMETER);
			sb.Append(s.Description);
			this.OnLogEvent(sb.ToString());
		}


		#endregion


		#region Events


		/// <summary>
		/// Fire the log event.
		/// </summary>
		private void OnLogEvent(string logText)
		{
			// Records are dropped without error when nothing is subscribed, after Unload has
			// cleared simulation, or while the simulation has no timer; otherwise each record is
			// stamped with simulation.timer.Now.
			if (this.onLogEvent != null && simulation != null && simulation.timer != null)
			{
				this.onLogEvent(simulation.timer.Now, logText);
			}
		}

		#endregion


		/// <summary>
		/// The source of every collection that Connect and Disconnect walk and of the clock that
		/// OnLogEvent stamps records with; it is null after Unload.
		/// </summary>
		private Sim simulation;

	}
}
