/*
 * Keeps the state of a dispatcher radio panel: two train-ID and channel displays, annunciators,
 * function buttons and a digit keypad. It turns local presses, remote multiplayer commands and
 * comm-system events into comm-system calls and panel redraws. Most state setters store the value
 * and redraw their panel element unless the test display is up, and many also push a full snapshot
 * to multiplayer. Press and Release change a button's lamp and run the same handlers that remote
 * commands reach. The constructor subscribes to events and Disconnect removes them, while the
 * simulation tick drives blinking, test timeouts and clearing of the status text.
 */
using System;
using System.Collections.Generic;
using RenviRen.Comm;
using RenviRen.Vehicles;
using RenviRen.Simulation;
using Common.Helpers;
using static RenviRen.Serialization.SimLoadSave;
using Common.Multiplayer.MPTypes;

namespace RenviRen.UI.HengeloComm
{
	/// <summary>
	/// The left display pair mirrors the head of the incoming call queue, and the right pair holds
	/// the active call or the one being dialled. An empty train ID together with channel -1 means
	/// that side is blank.
	/// </summary>
	public class HglCommModel
	{
		/// <summary>
		/// Seconds the full panel test display stays up. It is compared against the simulation
		/// timer in timer_OnTick, so pausing or speeding the simulation stretches or shortens it.
		/// </summary>
		double TEST_DURATION = 3;
		/// <summary>
		/// Milliseconds between blink phase swaps. Each swap schedules the next one at the timer's
		/// now plus this value, so one full on/off cycle takes 400 ms.
		/// </summary>
		double ALARM_BLINK_PERIOD = 200;
		/// <summary>
		/// Upper bound on the recent-train list. AddRecent removes the last entry once the count
		/// goes above it, so the list holds at most ten IDs.
		/// </summary>
		int MAX_RECENT_TRAINS = 10;
		/// <summary>
		/// Simulation time at which the running test ends. The tick clears Testing or
		/// TestingTrainID once the comm timer passes it. MinValue only matters while both test
		/// flags are false, so it never ends a test early.
		/// </summary>
		DateTime TimeTestComplete = DateTime.MinValue;
		/// <summary>
		/// Next simulation time a blink phase may flip. Starting at MinValue lets the first tick
		/// that meets a blink condition flip at once.
		/// </summary>
		DateTime TimeToSwapAlarm = DateTime.MinValue;
		/// <summary>
		/// Index of the entry GetNextRecentTrainID returns next. AddRecent resets it to 0, so
		/// recall starts again from the newest ID.
		/// </summary>
		int CurrentRecentTrainID = -1;
		/// <summary>
		/// Wall-clock time after which the status text is cleared. MaxValue means no message is
		/// pending, so the tick never clears anything.
		/// </summary>
		DateTime TimeToKillTitleText = DateTime.MaxValue;
        private HglCommPanel panel = null;
		/// <summary>
		/// Taken from the panel's simulation in the constructor and set to null by Disconnect.
		/// Every handler and setter that sends to multiplayer dereferences it, so the model is
		/// meant for use only between construction and Disconnect.
		/// </summary>
		RenviRen.Comm.CommSystem commSystem;
		/// <summary>
		/// A value of -1 means no channel is chosen. KeyPadPressed, TrainRecallPressed and the call
		/// buttons act only when ChannelRight is 0 or more.
		/// </summary>
		int channelLeft = -1;
		int channelRight = -1;
		/// <summary>
		/// Backing fields of Testing and TestingTrainID. Load writes them directly, and the
		/// properties react only when the value actually changes.
		/// </summary>
		bool testing = false;
		bool testingTrainID = false;
		/// <summary>
		/// Created lazily by RecentTrains. Load may replace it with the saved list, and if that
		/// list is null the getter creates a fresh empty one on first use.
		/// </summary>
		List<string> recentTrains = null;
		/// <summary>
		/// Current blink phase, shared by both blink branches of timer_OnTick.
		/// currentConversationChanged forces it to true when an alarm broadcast starts, so the
		/// phase the tick draws first is predictable.
		/// </summary>
		bool blink = false;
		/// <summary>
		/// When true, the tick blinks the right display even without an unhandled call. It is set
		/// while dialling, during a train-ID test and during an alarm broadcast. It is also part of
		/// the blink flag sent to multiplayer.
		/// </summary>
		bool WorkLCDsBlink = false;
        /// <summary>
        /// Sets every property to its idle value before subscribing. Each setter redraws on the
        /// panel and may call UpdateMultiPlayer, so both the panel and commSystem must be valid
        /// before the first setter runs.
        /// </summary>
        internal HglCommModel(HglCommPanel userInterface)
		{
			// Must come first: setters such as WaitingCalls call UpdateMultiPlayer, and that
			// method reads commSystem.simulation.
			commSystem = userInterface.simulation.commSystem;
			// Panel has to be assigned before the setters below, because each of them draws on it.
			Panel = userInterface;
			WaitingCalls = false;
			Defect = false;
			UIT_Button = ButtonState.Normal;
			Phone_Button = ButtonState.Normal;
			A_Button = ButtonState.Normal;
			Pad_TR = ButtonState.Normal;
			Pad_TFN = ButtonState.Normal;
			KAN_Button = ButtonState.Normal;
			MCN_Button = ButtonState.Normal;
			OV_Button = ButtonState.Normal;
			Door_Button = ButtonState.Normal;
			ALG_Button = ButtonState.Normal;
			HC_Button = ButtonState.Normal;
			Pad_0 = ButtonState.Normal;
			Pad_1 = ButtonState.Normal;
			Pad_2 = ButtonState.Normal;
			Pad_3 = ButtonState.Normal;
			Pad_4 = ButtonState.Normal;
			Pad_5 = ButtonState.Normal;
			Pad_6 = ButtonState.Normal;
			Pad_7 = ButtonState.Normal;
			Pad_8 = ButtonState.Normal;
			Pad_9 = ButtonState.Normal;
			UIT_Button = ButtonState.Normal;
			MCN_Button = ButtonState.Normal;
			Phone_Button = ButtonState.Normal;
			A_Button = ButtonState.Normal;
			KAN_Button = ButtonState.Normal;
			ALG_Button = ButtonState.Normal;
			HC_Button = ButtonState.Normal;
			Alarm_Button = ButtonState.Normal;
			Door_Button = ButtonState.Normal;
			BlankButton = ButtonState.Normal;
			OV_Button = ButtonState.Normal;
			Test_Button = ButtonState.Normal;
			TrainIDLeft = "";
			TrainIDRight = "";
			ChannelLeft = -1;
			ChannelRight = -1;

			// Each subscription here has a matching removal in Disconnect. Keep the two lists in
			// step, or a disconnected model keeps receiving events.
			commSystem.incomingCallsChanged += new IncomingCallsChanged(commSystem_incomingCallsChanged);
			commSystem.currentConversationChanged += new CurrentConversationChanged(commSystem_currentConversationChanged);
			commSystem.simulation.timer.OnTick += new SimTimerTick(timer_OnTick);
			commSystem.onCallPickedUp += new CallPickedUp(commSystem_onCallPickedUp);
			commSystem.simulation.Multiplayer.onTelerailCommandReceived += new Common.Multiplayer.TelerailCommandReceived(Multiplayer_onTelerailCommandReceived);
		}
		/// <summary>
		/// Removing a freshly created delegate works because delegate equality compares target and
		/// method. Any exception while unsubscribing is caught and ignored. If that happens before
		/// the last statement, commSystem keeps its reference.
		/// </summary>
		public void Disconnect()
		{
			try
			{
				commSystem.incomingCallsChanged -= new IncomingCallsChanged(commSystem_incomingCallsChanged);
				commSystem.currentConversationChanged -= new CurrentConversationChanged(commSystem_currentConversationChanged);
				commSystem.onCallPickedUp -= new CallPickedUp(commSystem_onCallPickedUp);
				commSystem.simulation.timer.OnTick -= new SimTimerTick(timer_OnTick);
				commSystem.simulation.Multiplayer.onTelerailCommandReceived -= new Common.Multiplayer.TelerailCommandReceived(Multiplayer_onTelerailCommandReceived);
				commSystem = null;
			}
			catch
			{
			}
		}
		public HglCommPanel Panel
		{
            get { return panel; }
			set { panel = value; }
		}
		private CommSystem CommSystem
		{
			get { return commSystem; }
		}
		/// <summary>
		/// Applies a press received from another multiplayer participant by running the same
		/// handler a local Press would, without changing the lamp state of that button. Elements
		/// with no case here, such as TFN, DOOR and OV, are ignored. Unlike Press, no extra
		/// snapshot follows the MCN, ALG, HC or ALARM handlers.
		/// </summary>
		private void Multiplayer_onTelerailCommandReceived(CommSystemCommand command)
		{
			switch (command.Pressed)
			{
				case CommElements.KeyPadA:
					A_KeyPressed();
					break;
				case CommElements.KeyPadALG:
					ALG_ButtonPressed();
					break;
				case CommElements.KeyPadAlarm:
					Alarm_ButtonPressed();
					break;
				case CommElements.KeyPadHC:
					HC_ButtonPressed();
					break;
				case CommElements.Pad_KAN:
					KAN_KeyPressed();
					break;
				case CommElements.KeyPadMCN:
					MCN_ButtonPressed();
					break;
				case CommElements.Pad_0:
					KeyPadPressed(0);
					break;
				case CommElements.Pad_1:
					KeyPadPressed(1);
					break;
				case CommElements.Pad_2:
					KeyPadPressed(2);
					break;
				case CommElements.Pad_3:
					KeyPadPressed(3);
					break;
				case CommElements.Pad_4:
					KeyPadPressed(4);
					break;
				case CommElements.Pad_5:
					KeyPadPressed(5);
					break;
				case CommElements.Pad_6:
					KeyPadPressed(6);
					break;
				case CommElements.Pad_7:
					KeyPadPressed(7);
					break;
				case CommElements.Pad_8:
					KeyPadPressed(8);
					break;
				case CommElements.Pad_9:
					KeyPadPressed(9);
					break;
				case CommElements.KeyPadPhone:
					PhoneKeyPressed();
					break;
				case CommElements.Pad_TR:
					TrainRecallPressed();
					break;
				case CommElements.KeyPadTestButton:
					Test_KeyPressed();
					break;
				case CommElements.KeyPadUIT:
					UIT_ButtonPressed();
					break;
			}
		}
		/// <summary>
		/// Runs on every simulation tick. The test flags are cleared first so that the blink
		/// branches below see Testing as false and can draw again on the same tick.
		/// </summary>
		private void timer_OnTick(object sender, EventArgs e)
		{
			// Uses wall-clock time, while the test and blink checks below use the comm system's
			// timer. The message therefore disappears after real seconds regardless of simulation
			// speed.
			if (DateTime.Now > TimeToKillTitleText)
			{
				ClearWindowText();
			}
			// Setting Testing to false runs Test(false), which redraws the whole panel from the
			// stored state that the setters kept while drawing was suppressed.
			if (Testing && TimeTestComplete < CommSystem.Timer.Now)
			{
				Testing = false;
			}
			// Ending a train-ID test re-evaluates WorkLCDsBlink in the TestingTrainID setter.
			// Blinking stops only if the called train's driver would pick up.
			if (TestingTrainID && TimeTestComplete < CommSystem.Timer.Now)
			{
				TestingTrainID = false;
			}
			// If we're in the middle of the alarm conversation, just blink the alarm lights
			if (CommSystem.CallInProgress && CommSystem.CurrentConversation.IsAlarmCall && TimeToSwapAlarm < CommSystem.Timer.Now)
			{
				// During an alarm call only the right train ID alternates, between the
				// six-character marker and blank; the channel and the left display stay as they
				// are. The phase still flips while the test display is up, but nothing is drawn.
				blink = !blink;
				if (!Testing)
				{
					if (blink)
					{
						Panel.DrawRightTrainID("AAAAAA");
					}
					else
					{
						Panel.DrawRightTrainID("");
					}
				}

				// Set this so we can swap out again soon
				TimeToSwapAlarm = CommSystem.Timer.Now.AddMilliseconds(ALARM_BLINK_PERIOD);
			}
			else
			{
				// Blink the right/top the train ID and the channel
				if (WorkLCDsBlink || (CommSystem.CallInProgress && !CommSystem.CurrentConversation.Handled) ||
					(CommSystem.Incoming.Count > 0 && CommSystem.Incoming.Peek().IsIncomingAlarmCall))
				{
					// Blinking applies while dialling or testing (WorkLCDsBlink), while the active
					// call is not yet handled, or while the head of the incoming queue is an
					// incoming alarm. Example: with a swap due at 1000 ms, the first tick after
					// that draws one phase, flips it and sets the next swap to tick time plus 200
					// ms.
					if (TimeToSwapAlarm < CommSystem.Timer.Now)
					{
						if (!Testing)
						{
							// The phase is read before it flips. A true phase draws blank and a
							// false phase draws the stored ID and channel, so consecutive swaps
							// alternate between them.
							if (blink)
							{
								Panel.DrawRightTrainID("");
								Panel.DrawRightChannel(-1);
							}
							else
							{
								Panel.DrawRightTrainID(TrainIDRight);
								Panel.DrawRightChannel(ChannelRight);
							}
							// Only a ringing incoming alarm makes the left ID and the ALARM lamp
							// blink. The lamp is drawn directly, so Alarm_Button's stored state
							// stays unchanged.
							if (CommSystem.IsIncomingAlarmRinging)
							{
								if (blink)
								{
									Panel.DrawLeftTrainID("");
									Panel.DrawButtons("ALARM", ButtonState.Normal);
								}
								else
								{
									Panel.DrawLeftTrainID(TrainIDLeft);
									Panel.DrawButtons("ALARM", ButtonState.Lit);
								}
							}
						}
						// The phase flips and the next swap is scheduled even while the test
						// display is up, so blinking carries on in step once the test ends.
						blink = !blink;
						TimeToSwapAlarm = CommSystem.Timer.Now.AddMilliseconds(ALARM_BLINK_PERIOD);
					}
				}
			}
		}

		/// <summary>
		/// For a picked-up call that is not a location call and has a frequency, copies its ID and
		/// channel to the right display. Location calls and calls without a frequency leave the
		/// display unchanged.
		/// </summary>
		void commSystem_onCallPickedUp()
		{
			// This is a dynamic call being answered
			if (CommSystem.CallInProgress && !CommSystem.CurrentConversation.IsLocationCall && CommSystem.CurrentConversation.Frequency != null)
			{
				TrainIDRight = CommSystem.CurrentConversation.ID;
				ChannelRight = CommSystem.CurrentConversation.Frequency.Value;
				UpdateMultiPlayer();
			}
		}

		void commSystem_incomingCallsChanged()
		{
			// The storing annunciator shows only when more than one call is queued, because the
			// head of the queue is already on the left display. For example, two queued calls give
			// true and one gives false.
			WaitingCalls = CommSystem.Incoming.Count > 1;
			if (CommSystem.Incoming.Count > 0)
			{
				// The queued call's own ID is overwritten with a fixed marker. The left display
				// and any later reader of that call's ID then see the marker rather than the
				// caller's ID.
				if (CommSystem.Incoming.Peek().UsingPortoPhone)
				{
					CommSystem.Incoming.Peek().ID = "PPPPPP";
				}
				TrainIDLeft = CommSystem.Incoming.Peek().ID;
				ChannelLeft = CommSystem.Incoming.Peek().Frequency.Value;
			}
			else
			{
				TrainIDLeft = "";
				ChannelLeft = -1;
			}
			// Lets the form re-evaluate whether it should hide, now that the queue has changed.
			commSystem.simulation.hglCommForm.RecheckAutoHideConditions();
		}

		/// <summary>
		/// Rebuilds the right display and the call lamps from the current conversation.
		/// PhoneKeyPressed also calls it directly to reset the panel when no conversation exists.
		/// </summary>
		void commSystem_currentConversationChanged()
		{
			if (CommSystem.CallInProgress && CommSystem.CurrentConversation.Frequency != null)
			{
				// Cleared first, so that only an alarm broadcast below turns blinking back on for
				// the new conversation.
				WorkLCDsBlink = false;
				if (!CommSystem.CurrentConversation.IsLocationCall)
				{
					Phone_Button = ButtonState.Lit;
				}
				// Right TrainID stuff here
				if (CommSystem.CurrentConversation.IsAlarmCall || CommSystem.CurrentConversation.IsCommonCall)
				{
					// Alarm and common broadcasts both show the marker ID, but only alarm calls
					// blink. With blink set to true, the first swap 200 ms later flips it to false
					// and draws blank, continuing from the marker drawn here.
					if (!CommSystem.CurrentConversation.IsCommonCall)
					{
						WorkLCDsBlink = true;
					}
					TrainIDRight = "AAAAAA";
					if (!Testing)
					{
						Panel.DrawRightTrainID("AAAAAA");
					}
					if (!CommSystem.CurrentConversation.IsCommonCall)
					{
						blink = true;
					}
					TimeToSwapAlarm = CommSystem.Timer.Now.AddMilliseconds(ALARM_BLINK_PERIOD);
				}
				else if (CommSystem.CurrentConversation.UsingPortoPhone)
				{
					TrainIDRight = "PPPPPP";
				}
				else
				{
					if (!CommSystem.CurrentConversation.IsLocationCall)
					{
						// Dialled or answered train IDs are remembered for recall, except empty
						// ones and those starting with 0.
						TrainIDRight = CommSystem.CurrentConversation.ID;
						if (!String.IsNullOrEmpty(TrainIDRight) && !TrainIDRight.StartsWith("0"))
						{
							AddRecent(TrainIDRight);
						}
					}
				}
				// Location calls leave the right channel and the sender and call-type lamps as
				// they were.
				if (!CommSystem.CurrentConversation.IsLocationCall)
				{
					// Right Channel stuff here
					ChannelRight = CommSystem.CurrentConversation.Frequency.Value;

					// The lamp of the workstation that sent the call is lit: MCN for the engineer
					// and HC for the conductor.
					if (CommSystem.CurrentConversation.CommSender == CommConversation.CommSenderReceiver.Engineer)
					{
						MCN_Button = ButtonState.Lit;
					}
					else if (CommSystem.CurrentConversation.CommSender == CommConversation.CommSenderReceiver.Conductor)
					{
						HC_Button = ButtonState.Lit;
					}
					if (CommSystem.CurrentConversation.IsAlarmCall)
					{
						Alarm_Button = ButtonState.Lit;
					}
					if (CommSystem.CurrentConversation.IsCommonCall)
					{
						ALG_Button = ButtonState.Lit;
					}
					// An incoming alarm lights both ALARM and MCN, regardless of which sender lamp
					// was lit above.
					if (CommSystem.CurrentConversation.IsIncomingAlarmCall)
					{
						Alarm_Button = ButtonState.Lit;
						MCN_Button = ButtonState.Lit;
					}

					UpdateMultiPlayer();
				}
			}
			else // No call...turn stuff off
			{
				// The check is bitwise. If the PHONE button is still held, it is set to exactly
				// Pressed, dropping any Lit bit, so the later Release can return it to Normal.
				// Otherwise it goes dark at once.
				if ((Phone_Button & ButtonState.Pressed) != ButtonState.Pressed)
				{
					Phone_Button = ButtonState.Normal;
				}
				else
				{
					Phone_Button = ButtonState.Pressed;
				}

				TrainIDRight = "";
				ChannelRight = -1;
				HC_Button = ButtonState.Normal;
				MCN_Button = ButtonState.Normal;
				Alarm_Button = ButtonState.Normal;
				ALG_Button = ButtonState.Normal;
			}
			// Runs on every path, including the no-call branch, where the setters above have
			// already sent updates of their own.
			UpdateMultiPlayer();
			// Lets the other form re-check its auto-hide rules now that the call state has
			// changed.
			commSystem.simulation.transForm.RecheckAutoHideConditions();
		}
		/// <summary>
		/// Sends a full snapshot rather than a change whenever multiplayer is enabled. Most setters
		/// call it, so one user action can send several snapshots in a row.
		/// </summary>
		public void UpdateMultiPlayer()
		{
			if (commSystem.simulation.Multiplayer.Enabled)
			{
				commSystem.simulation.Multiplayer.SetTelerail(GetTelerailState());
			}
		}
		/// <summary>
		/// Builds the lamp bitmask sent to multiplayer from comm-system state, not from the stored
		/// button fields. Remote panels therefore light lamps from the call itself. Flags only
		/// accumulate with OR. Example: a non-dynamic incoming alarm in progress with ringing off
		/// gives KeyPadAlarm, KeyPadMCN, KeyPadPhone and KeyPadUIT.
		/// </summary>
		private CommElements ComputeState()
		{
			CommElements state = (CommElements)0;
			// Calls for which CallInProgressDynamic is true do not get the incoming-alarm lamps.
			if (CommSystem.CallInProgress && !CommSystem.CallInProgressDynamic)
			{
				if (CommSystem.CurrentConversation.IsIncomingAlarmCall)
				{
					state |= (CommElements.KeyPadAlarm | CommElements.KeyPadMCN | CommElements.KeyPadPhone);
				}
			}

			// This null check is needed because the block runs even when no call is in progress.
			if (CommSystem.CurrentConversation != null)
			{
				if (CommSystem.CurrentConversation.IsAlarmCall)
				{
					state |= (CommElements.KeyPadAlarm | CommElements.KeyPadPhone);
				}
				if (CommSystem.CurrentConversation.IsCommonCall)
				{
					state |= (CommElements.KeyPadALG | CommElements.KeyPadPhone);
				}
			}
			// The UIT lamp is lit when ringing is off. This matches Release, which leaves UIT lit
			// only when RingingActive is false.
			if (!CommSystem.RingingActive)
			{
				state |= CommElements.KeyPadUIT;
			}

			// Outgoing calls - what button to light?
			if (CommSystem.CallInProgress)
			{
				//Is this an outgoing call attempted from the engineering workstation?
				if (CommSystem.CurrentConversation.CommSender == CommConversation.CommSenderReceiver.Engineer || CommSystem.CallAttemptedAndNotAnswered)
				{
					// When CallAttemptedAndNotAnswered is true during a call, this block and the
					// HC block below both pass their sender checks. MCN and HC are then lit
					// together.
					if (!CommSystem.CurrentConversation.IsLocationCall)
					{
						state |= (CommElements.KeyPadMCN | CommElements.KeyPadPhone);
					}
				}
			}

			// Outgoing calls - what button to light?
			if (CommSystem.CallInProgress)
			{
				// Is this an outgoing call attempted from the conductor's workstation?
				if (CommSystem.CurrentConversation.CommSender == CommConversation.CommSenderReceiver.Conductor || CommSystem.CallAttemptedAndNotAnswered)
				{
					if (!CommSystem.CurrentConversation.IsLocationCall)
					{
						state |= (CommElements.KeyPadHC | CommElements.KeyPadPhone);
					}
				}
			}

			// The two annunciator bits mirror the Defect and WaitingCalls properties, which the
			// panel draws as annunciators 0 and 1.
			if (WaitingCalls)
			{
				state |= CommElements.Annunciator_StoringSilenceable;
			}
			if (Defect)
			{
				state |= CommElements.Annunciator_BlowOut;
			}


			return state;
		}

		/// <summary>
		/// The blink flag sent is WorkLCDsBlink or an unhandled active call. Incoming alarm ringing
		/// is sent as its own flag. The channels are narrowed to short, which keeps -1 as -1.
		/// </summary>
		internal CommSystemUpdate GetTelerailState()
		{
			bool blink = WorkLCDsBlink || (CommSystem.CallInProgress && !CommSystem.CurrentConversation.Handled);
			return new CommSystemUpdate((short)ChannelLeft, (short)ChannelRight, TrainIDLeft, TrainIDRight, blink, CommSystem.IsIncomingAlarmRinging, this.ComputeState());
		}


		/// <summary>
		/// Acts only when the value changes. Entering test mode draws the test pattern. Leaving it
		/// redraws everything from stored state, which catches up on all draws the setters skipped
		/// while testing.
		/// </summary>
		public bool Testing
		{
			get { return testing; }
			set
			{
				if (testing != value)
				{
					testing = value;
					Test(testing);
				}
			}
		}
		/// <summary>
		/// Starting a train-ID test starts blinking. Ending it stops blinking only if a consist
		/// with the right ID exists, the right channel maps to a region, and that driver would pick
		/// up. Otherwise the display keeps blinking like an unanswered attempt.
		/// </summary>
		public bool TestingTrainID
		{
			get { return testingTrainID; }

			set
			{
				if (testingTrainID != value)
				{
					testingTrainID = value;
					if (value)
					{
						WorkLCDsBlink = true;
					}
					else
					{
						// Returns null when ChannelRight has no region, for example -1, and that
						// keeps blinking on.
						CommFrequency frequency = commSystem.GetFrequencyRegion(ChannelRight);
						Consist consist = CommSystem.simulation.consistList.WithTrainID(TrainIDRight);
						if (consist != null && frequency != null && CommConversation.DriverWillPickUpTelerail(consist, frequency))
						{
							WorkLCDsBlink = false;
						}
					}
					UpdateMultiPlayer();
				}
			}
		}
		#region RecentTrains
		/// <summary>
		/// Creates the list on first use, so every caller can index and count it without a null
		/// check.
		/// </summary>
		List<string> RecentTrains
		{
			get
			{
				if (recentTrains == null)
				{
					recentTrains = new List<string>();
				}
				return recentTrains;
			}
		}
		/// <summary>
		/// Moves trainID to the front and keeps the list free of duplicates. Example: [B, A] then
		/// AddRecent(A) gives [A, B], and adding A again leaves it unchanged. AddRecent(C) then
		/// gives [C, A, B]. Removing a single tail entry is enough, because each call adds at most
		/// one.
		/// </summary>
		public void AddRecent(string trainID)
		{
			if (RecentTrains.Count > 0)
			{
				bool contains = RecentTrains.Contains(trainID);
				bool first = (RecentTrains[0] == trainID);
				if (!first && contains != false)
				{
					RecentTrains.Remove(trainID);
					RecentTrains.Insert(0, trainID);
				}
				else if (!contains)
				{
					RecentTrains.Insert(0, trainID);
				}
			}
			else
			{
				RecentTrains.Insert(0, trainID);
			}
			if (RecentTrains.Count > MAX_RECENT_TRAINS)
			{
				RecentTrains.RemoveAt(RecentTrains.Count - 1);
			}
			// Resets recall so the next TR press returns the ID just added.
			CurrentRecentTrainID = 0;
		}
		public bool HasRecentTrainID
		{
			get
			{
				bool ret = false;
				if (RecentTrains.Count > 0)
				{
					ret = true;
				}
				return ret;
			}
		}
		/// <summary>
		/// Returns entries newest first and wraps to index 0 past the end. With an empty list it
		/// returns an empty string. Example: with three IDs and the cursor at 3, the cursor resets
		/// to 0, the newest ID is returned and the cursor moves to 1.
		/// </summary>
		public string GetNextRecentTrainID()
		{
			string ret = "";
			if (this.HasRecentTrainID)
			{
				if (CurrentRecentTrainID > (RecentTrains.Count - 1))
				{
					CurrentRecentTrainID = 0;
				}
				ret = RecentTrains[CurrentRecentTrainID];
				CurrentRecentTrainID++;
			}
			return ret;
		}
		#endregion

		/// <summary>
		/// Drawn as annunciator 0. It always sends to multiplayer, because ComputeState reports it
		/// as a bit.
		/// </summary>
		public bool Defect
		{
			get { return defect; }
			set
			{
				defect = value;
				if (!Testing)
				{
					Panel.DrawAnnunciators(0, value);
				}
				UpdateMultiPlayer();
			}
		}
		/// <summary>
		/// Drawn as annunciator 1 and always sent to multiplayer. It is set true only when more
		/// than one incoming call is queued.
		/// </summary>
		public bool WaitingCalls
		{
			get { return waitingCalls; }
			set
			{
				waitingCalls = value;
				if (!Testing)
				{
					Panel.DrawAnnunciators(1, value);
				}
				UpdateMultiPlayer();
			}
		}
		/// <summary>
		/// The button setters store the state and redraw the button by its panel label unless the
		/// test display is up. Most of them do not send to multiplayer, because ComputeState builds
		/// the remote lamps from comm state.
		/// </summary>
		public ButtonState A_Button
		{
			get { return a_Button; }
			set
			{
				a_Button = value;
				if (!Testing)
				{
					Panel.DrawButtons("A", value);
				}
			}
		}
		public ButtonState Phone_Button
		{
			get { return phoneButton; }
			set
			{
				phoneButton = value;
				if (!Testing)
				{
					Panel.DrawButtons("PHONE", value);
				}
			}
		}
		public ButtonState UIT_Button
		{
			get { return uit_Button; }
			set
			{
				uit_Button = value;
				if (!Testing)
				{
					Panel.DrawButtons("UIT", value);
				}
			}
		}
		/// <summary>
		/// KAN redraws are also skipped during a train-ID test, not only during the panel test.
		/// </summary>
		public ButtonState KAN_Button
		{
			get { return kan_Button; }
			set
			{
				kan_Button = value;
				if (!Testing && !TestingTrainID)
				{
					Panel.DrawButtons("KAN", value);
				}
			}
		}
		public ButtonState MCN_Button
		{
			get { return mcn_Button; }
			set
			{
				mcn_Button = value;
				if (!Testing)
				{
					Panel.DrawButtons("MCN", value);
				}
			}
		}
		public ButtonState ALG_Button
		{
			get { return alg_Button; }
			set
			{
				alg_Button = value;
				if (!Testing)
				{
					Panel.DrawButtons("ALG", value);
				}
			}
		}
		/// <summary>
		/// HC is the only button setter here that also sends a multiplayer snapshot.
		/// </summary>
		public ButtonState HC_Button
		{
			get { return hc_Button; }
			set
			{
				hc_Button = value;
				if (!Testing)
				{
					Panel.DrawButtons("HC", value);
				}
				UpdateMultiPlayer();
			}
		}
		public ButtonState Alarm_Button
		{
			get { return alarm_Button; }
			set
			{
				alarm_Button = value;
				if (!Testing)
				{
					Panel.DrawButtons("ALARM", value);
				}
			}
		}
		public ButtonState Test_Button
		{
			get { return test_Button; }
			set
			{
				test_Button = value;
				if (!Testing)
				{
					Panel.DrawButtons("TEST", value);
				}
			}
		}
		public ButtonState OV_Button
		{
			get { return ov_Button; }
			set
			{
				ov_Button = value;
				if (!Testing)
				{
					Panel.DrawButtons("OV", value);
				}
			}
		}
		public ButtonState Door_Button
		{
			get { return door_Button; }
			set
			{
				door_Button = value;
				if (!Testing)
				{
					Panel.DrawButtons("DOOR", value);
				}
			}
		}
		/// <summary>
		/// Setting -1 blanks the channel on the panel. The value is sent to multiplayer as a short.
		/// </summary>
		public int ChannelLeft
		{
			get { return channelLeft; }
			set
			{
				channelLeft = value;
				if (!Testing)
				{
					Panel.DrawLeftChannel(channelLeft);
				}
				UpdateMultiPlayer();
			}
		}
		/// <summary>
		/// KAN steps this value through NextChannelNumber. Calls, broadcasts and keypad entry all
		/// use it as the working channel.
		/// </summary>
		public int ChannelRight
		{
			get { return channelRight; }
			set
			{
				channelRight = value;
				if (!Testing)
				{
					Panel.DrawRightChannel(channelRight);
				}
				UpdateMultiPlayer();
			}
		}
		public string TrainIDLeft
		{
			get { return trainIDLeft; }
			set
			{
				trainIDLeft = value;
				if (!Testing)
				{
					Panel.DrawLeftTrainID(trainIDLeft);
				}
				UpdateMultiPlayer();
			}
		}
		/// <summary>
		/// The simulation's LastCalledTrainID follows this value only outside the test display.
		/// Keypad entry therefore updates it one digit at a time.
		/// </summary>
		public string TrainIDRight
		{
			get { return trainIDRight; }
			set
			{
				trainIDRight = value;
				if (!Testing)
				{
					Panel.DrawRightTrainID(trainIDRight);
					CommSystem.simulation.LastCalledTrainID = value;
				}
				UpdateMultiPlayer();
			}
		}
		/// <summary>
		/// Keypad digit setters redraw even while the test display is up, unlike the function
		/// buttons.
		/// </summary>
		public ButtonState Pad_0
		{
			get { return pad_0; }
			set
			{
				pad_0 = value;
				Panel.DrawKeyPad("0", value);
			}
		}
		public ButtonState Pad_1
		{
			get { return pad_1; }
			set
			{
				pad_1 = value;
				Panel.DrawKeyPad("1", value);
			}
		}
		public ButtonState Pad_2
		{
			get { return pad_2; }
			set
			{
				pad_2 = value;
				Panel.DrawKeyPad("2", value);
			}
		}
		public ButtonState Pad_3
		{
			get { return pad_3; }
			set
			{
				pad_3 = value;
				Panel.DrawKeyPad("3", value);
			}
		}
		public ButtonState Pad_4
		{
			get { return pad_4; }
			set
			{
				pad_4 = value;
				Panel.DrawKeyPad("4", value);
			}
		}
		public ButtonState Pad_5
		{
			get { return pad_5; }
			set
			{
				pad_5 = value;
				Panel.DrawKeyPad("5", value);
			}
		}
		public ButtonState Pad_6
		{
			get { return pad_6; }
			set
			{
				pad_6 = value;
				Panel.DrawKeyPad("6", value);
			}
		}
		public ButtonState Pad_7
		{
			get { return pad_7; }
			set
			{
				pad_7 = value;
				Panel.DrawKeyPad("7", value);
			}
		}
		public ButtonState Pad_8
		{
			get { return pad_8; }
			set
			{
				pad_8 = value;
				Panel.DrawKeyPad("8", value);
			}
		}
		public ButtonState Pad_9
		{
			get { return pad_9; }
			set
			{
				pad_9 = value;
				Panel.DrawKeyPad("9", value);
			}
		}
		public ButtonState Pad_TR
		{
			get { return pad_TR; }
			set
			{
				pad_TR = value;
				if (!Testing)
				{
					Panel.DrawButtons("TR", value);
				}
			}
		}
		public ButtonState Pad_TFN
		{
			get { return pad_TFN; }
			set
			{
				pad_TFN = value;
				if (!Testing)
				{
					Panel.DrawButtons("TFN", value);
				}
			}
		}
		/// <summary>
		/// The blank button also redraws regardless of the test display.
		/// </summary>
		public ButtonState BlankButton
		{
			get { return blankButton; }
			set
			{
				blankButton = value;
				Panel.DrawButtons("<BLANK>", value);
			}
		}
		public bool Silence
		{
			get { return silence; }
			set { silence = value; }
		}
		bool defect = false;
		bool waitingCalls = false;

		ButtonState a_Button;
		ButtonState phoneButton;
		ButtonState uit_Button;
		ButtonState kan_Button;
		ButtonState mcn_Button;
		ButtonState alg_Button;
		ButtonState hc_Button;
		ButtonState alarm_Button;
		ButtonState test_Button;
		ButtonState ov_Button;
		ButtonState door_Button;
		string trainIDLeft;
		string trainIDRight;

		ButtonState pad_0;
		ButtonState pad_1;
		ButtonState pad_2;
		ButtonState pad_3;
		ButtonState pad_4;
		ButtonState pad_5;
		ButtonState pad_6;
		ButtonState pad_7;
		ButtonState pad_8;
		ButtonState pad_9;
		ButtonState pad_TR;
		ButtonState pad_TFN;
		ButtonState blankButton;

		bool silence = false;

        /// <summary>
        /// Shows a local press: Normal or Lit becomes Pressed, and a button already Pressed stays
        /// so. It then runs that button's handler. TFN, DOOR, &lt;BLANK&gt; and OV only change
        /// their lamp. MCN, ALG, HC and ALARM send one more multiplayer snapshot after their
        /// handler. Labels not listed do nothing.
        /// </summary>
        internal void Press(string item)
        {
            switch (item)
            {
                case "0":
                    switch (Pad_0)
                    {
                        case ButtonState.Normal:
                            Pad_0 = ButtonState.Pressed;
                            break;
                        case ButtonState.Lit:
                            Pad_0 = ButtonState.Pressed;
                            break;
                    }
                    KeyPadPressed(0);
                    break;
                case "1":
                    switch (Pad_1)
                    {
                        case ButtonState.Normal:
                            Pad_1 = ButtonState.Pressed;
                            break;
                        case ButtonState.Lit:
                            Pad_1 = ButtonState.Pressed;
                            break;
                    }
                    KeyPadPressed(1);
                    break;
                case "2":
                    switch (Pad_2)
                    {
                        case ButtonState.Normal:
                            Pad_2 = ButtonState.Pressed;
                            break;
                        case ButtonState.Lit:
                            Pad_2 = ButtonState.Pressed;
                            break;
                    }
                    KeyPadPressed(2);
                    break;
                case "3":
                    switch (Pad_3)
                    {
                        case ButtonState.Normal:
                            Pad_3 = ButtonState.Pressed;
                            break;
                        case ButtonState.Lit:
                            Pad_3 = ButtonState.Pressed;
                            break;
                    }
                    KeyPadPressed(3);
                    break;
                case "4":
                    switch (Pad_4)
                    {
                        case ButtonState.Normal:
                            Pad_4 = ButtonState.Pressed;
                            break;
                        case ButtonState.Lit:
                            Pad_4 = ButtonState.Pressed;
                            break;
                    }
                    KeyPadPressed(4);
                    break;
                case "5":
                    switch (Pad_5)
                    {
                        case ButtonState.Normal:
                            Pad_5 = ButtonState.Pressed;
                            break;
                        case ButtonState.Lit:
                            Pad_5 = ButtonState.Pressed;
                            break;
                    }
                    KeyPadPressed(5);
                    break;
                case "6":
                    switch (Pad_6)
                    {
                        case ButtonState.Normal:
                            Pad_6 = ButtonState.Pressed;
                            break;
                        case ButtonState.Lit:
                            Pad_6 = ButtonState.Pressed;
                            break;
                    }
                    KeyPadPressed(6);
                    break;
                case "7":
                    switch (Pad_7)
                    {
                        case ButtonState.Normal:
                            Pad_7 = ButtonState.Pressed;
                            break;
                        case ButtonState.Lit:
                            Pad_7 = ButtonState.Pressed;
                            break;
                    }
                    KeyPadPressed(7);
                    break;
                case "8":
                    switch (Pad_8)
                    {
                        case ButtonState.Normal:
                            Pad_8 = ButtonState.Pressed;
                            break;
                        case ButtonState.Lit:
                            Pad_8 = ButtonState.Pressed;
                            break;
                    }
                    KeyPadPressed(8);
                    break;
                case "9":
                    switch (Pad_9)
                    {
                        case ButtonState.Normal:
                            Pad_9 = ButtonState.Pressed;
                            break;
                        case ButtonState.Lit:
                            Pad_9 = ButtonState.Pressed;
                            break;
                    }
                    KeyPadPressed(9);
                    break;
                case "TR":
                    switch (Pad_TR)
                    {
                        case ButtonState.Normal:
                            Pad_TR = ButtonState.Pressed;
                            break;
                        case ButtonState.Lit:
                            Pad_TR = ButtonState.Pressed;
                            break;
                    }
                    TrainRecallPressed();
                    break;
                case "TFN":
                    switch (Pad_TFN)
                    {
                        case ButtonState.Pressed:
                            break;
                        case ButtonState.Normal:
                            Pad_TFN = ButtonState.Pressed;
                            break;
                        case ButtonState.Lit:
                            Pad_TFN = ButtonState.Pressed;
                            break;
                    }
                    break;
                case "PHONE":
                    switch (Phone_Button)
                    {
                        case ButtonState.Normal:
                            Phone_Button = ButtonState.Pressed;
                            break;
                        case ButtonState.Lit:
                            Phone_Button = ButtonState.Pressed;
                            break;
                    }
                    PhoneKeyPressed();
                    break;
                case "A":
                    switch (A_Button)
                    {
                        case ButtonState.Normal:
                            A_Button = ButtonState.Pressed;
                            break;
                        case ButtonState.Lit:
                            A_Button = ButtonState.Pressed;
                            break;
                    }
                    A_KeyPressed();
                    break;
                case "UIT":
                    switch (UIT_Button)
                    {
                        case ButtonState.Normal:
                            UIT_Button = ButtonState.Pressed;
                            break;
                        case ButtonState.Lit:
                            UIT_Button = ButtonState.Pressed;
                            break;
                    }
                    UIT_ButtonPressed();
                    break;
                case "MCN":
                    switch (MCN_Button)
                    {
                        case ButtonState.Normal:
                            MCN_Button = ButtonState.Pressed;
                            break;
                        case ButtonState.Lit:
                            MCN_Button = ButtonState.Pressed;
                            break;
                    }
                    MCN_ButtonPressed();
                    UpdateMultiPlayer();
                    break;
                case "ALG":
                    switch (ALG_Button)
                    {
                        case ButtonState.Normal:
                            ALG_Button = ButtonState.Pressed;
                            break;
                        case ButtonState.Lit:
                            ALG_Button = ButtonState.Pressed;
                            break;
                    }
                    ALG_ButtonPressed();
                    UpdateMultiPlayer();
                    break;
                case "HC":
                    switch (HC_Button)
                    {
                        case ButtonState.Normal:
                            HC_Button = ButtonState.Pressed;
                            break;
                        case ButtonState.Lit:
                            HC_Button = ButtonState.Pressed;
                            break;
                    }
                    HC_ButtonPressed();
                    UpdateMultiPlayer();
                    break;
                case "ALARM":
                    switch (Alarm_Button)
                    {
                        case ButtonState.Normal:
                            Alarm_Button = ButtonState.Pressed;
                            break;
                        case ButtonState.Lit:
                            Alarm_Button = ButtonState.Pressed;
                            break;
                    }
                    Alarm_ButtonPressed();
                    UpdateMultiPlayer();
                    break;
                case "DOOR":
                    switch (Door_Button)
                    {
                        case ButtonState.Pressed:
                            break;
                        case ButtonState.Normal:
                            Door_Button = ButtonState.Pressed;
                            break;
                        case ButtonState.Lit:
                            Door_Button = ButtonState.Pressed;
                            break;
                    }
                    break;
                case "<BLANK>":
                    switch (BlankButton)
                    {
                        case ButtonState.Pressed:
                            break;
                        case ButtonState.Normal:
                            BlankButton = ButtonState.Pressed;
                            break;
                        case ButtonState.Lit:
                            BlankButton = ButtonState.Pressed;
                            break;
                    }
                    break;
                case "OV":
                    switch (OV_Button)
                    {
                        case ButtonState.Pressed:
                            break;
                        case ButtonState.Normal:
                            OV_Button = ButtonState.Pressed;
                            break;
                        case ButtonState.Lit:
                            OV_Button = ButtonState.Pressed;
                            break;
                    }
                    break;
                case "TEST":
                    switch (Test_Button)
                    {
                        case ButtonState.Normal:
                            Test_Button = ButtonState.Pressed;
                            break;
                        case ButtonState.Lit:
                            Test_Button = ButtonState.Pressed;
                            break;
                    }
                    Test_KeyPressed();
                    break;
                case "KAN":
                    switch (KAN_Button)
                    {
                        case ButtonState.Normal:
                            KAN_Button = ButtonState.Pressed;
                            break;
                        case ButtonState.Lit:
                            KAN_Button = ButtonState.Pressed;
                            break;
                    }
                    KAN_KeyPressed();
                    break;
            }
        }

        /// <summary>
        /// Undoes a press only while the button is still exactly Pressed, so a handler that set
        /// another state during the press keeps it. Most buttons return to Normal. UIT, MCN and HC
        /// instead choose Lit or Normal from the comm state.
        /// </summary>
        internal void Release(string item)
        {
            switch (item)
            {
                case "0":
                    if (Pad_0 != ButtonState.Pressed)
                    {
                        break;
                    }
                    Pad_0 = ButtonState.Normal;
                    break;
                case "1":
                    if (Pad_1 != ButtonState.Pressed)
                    {
                        break;
                    }
                    Pad_1 = ButtonState.Normal;
                    break;
                case "2":
                    if (Pad_2 != ButtonState.Pressed)
                    {
                        break;
                    }
                    Pad_2 = ButtonState.Normal;
                    break;
                case "3":
                    if (Pad_3 != ButtonState.Pressed)
                    {
                        break;
                    }
                    Pad_3 = ButtonState.Normal;
                    break;
                case "4":
                    if (Pad_4 != ButtonState.Pressed)
                    {
                        break;
                    }
                    Pad_4 = ButtonState.Normal;
                    break;
                case "5":
                    if (Pad_5 != ButtonState.Pressed)
                    {
                        break;
                    }
                    Pad_5 = ButtonState.Normal;
                    break;
                case "6":
                    if (Pad_6 != ButtonState.Pressed)
                    {
                        break;
                    }
                    Pad_6 = ButtonState.Normal;
                    break;
                case "7":
                    if (Pad_7 != ButtonState.Pressed)
                    {
                        break;
                    }
                    Pad_7 = ButtonState.Normal;
                    break;
                case "8":
                    if (Pad_8 != ButtonState.Pressed)
                    {
                        break;
                    }
                    Pad_8 = ButtonState.Normal;
                    break;
                case "9":
                    if (Pad_9 != ButtonState.Pressed)
                    {
                        break;
                    }
                    Pad_9 = ButtonState.Normal;
                    break;
                case "TR":
                    if (Pad_TR != ButtonState.Pressed)
                    {
                        break;
                    }
                    Pad_TR = ButtonState.Normal;
                    break;
                case "TFN":
                    if (Pad_TFN != ButtonState.Pressed)
                    {
                        break;
                    }
                    Pad_TFN = ButtonState.Normal;
                    break;
                case "PHONE":
                    if (Phone_Button != ButtonState.Pressed)
                    {
                        break;
                    }
                    Phone_Button = ButtonState.Normal;
                    break;
                case "A":
                    if (A_Button != ButtonState.Pressed)
                    {
                        break;
                    }
                    A_Button = ButtonState.Normal;
                    break;
                case "UIT":
                    if (UIT_Button != ButtonState.Pressed)
                    {
                        break;
                    }
                    // UIT stays lit after release only when ringing is off, which matches the UIT
                    // bit in ComputeState.
                    if (CommSystem.RingingActive)
                    {
                        UIT_Button = ButtonState.Normal;
                    }
                    else
                    {
                        UIT_Button = ButtonState.Lit;
                    }
                    break;
                case "MCN":
                    if (MCN_Button != ButtonState.Pressed)
                    {
                        break;
                    }
                    // MCN stays lit after release for an engineer call or a pending attempt,
                    // unless HC is already lit. At most one of the two is left lit by a release.
                    if ((CommSystem.CallInProgress && CommSystem.CurrentConversation.CommSender == CommConversation.CommSenderReceiver.Engineer) ||
                        CommSystem.CallAttemptedAndNotAnswered)
                    {
                        if (HC_Button != ButtonState.Lit)
                        {
                            MCN_Button = ButtonState.Lit;
                        }
                        else
                        {
                            MCN_Button = ButtonState.Normal;
                        }
                    }
                    else
                    {
                        MCN_Button = ButtonState.Normal;
                    }
                    break;
                case "ALG":
                    if (ALG_Button != ButtonState.Pressed)
                    {
                        break;
                    }
                    ALG_Button = ButtonState.Normal;
                    break;
                case "HC":
                    if (HC_Button != ButtonState.Pressed)
                    {
                        break;
                    }
                    // Mirrors the MCN case with the roles swapped. HC stays lit for a conductor
                    // call or a pending attempt, unless MCN is already lit.
                    if ((CommSystem.CallInProgress && CommSystem.CurrentConversation.CommSender == CommConversation.CommSenderReceiver.Conductor) ||
                        CommSystem.CallAttemptedAndNotAnswered)
                    {
                        if (MCN_Button != ButtonState.Lit)
                        {
                            HC_Button = ButtonState.Lit;
                        }
                        else
                        {
                            HC_Button = ButtonState.Normal;
                        }
                    }
                    else
                    {
                        HC_Button = ButtonState.Normal;
                    }
                    break;
                case "ALARM":
                    if (Alarm_Button != ButtonState.Pressed)
                    {
                        break;
                    }
                    Alarm_Button = ButtonState.Normal;
                    break;
                case "DOOR":
                    if (Door_Button != ButtonState.Pressed)
                    {
                        break;
                    }
                    Door_Button = ButtonState.Normal;
                    break;
                case "<BLANK>":
                    if (BlankButton != ButtonState.Pressed)
                    {
                        break;
                    }
                    BlankButton = ButtonState.Normal;
                    break;
                case "OV":
                    if (OV_Button != ButtonState.Pressed)
                    {
                        break;
                    }
                    OV_Button = ButtonState.Normal;
                    break;
                case "TEST":
                    if (Test_Button != ButtonState.Pressed)
                    {
                        break;
                    }
                    Test_Button = ButtonState.Normal;
                    break;
                case "KAN":
                    if (KAN_Button != ButtonState.Pressed)
                    {
                        break;
                    }
                    KAN_Button = ButtonState.Normal;
                    break;
            }
        }


		/// <summary>
		/// Hangs up a call in progress unless it is a location call. With no conversation at all,
		/// it clears the dialled ID and channel, cancels a pending attempt and reruns the
		/// conversation handler to darken the lamps. A location call in progress, or a conversation
		/// with no call in progress, is left alone.
		/// </summary>
		private void PhoneKeyPressed()
		{
			if (CommSystem.CallInProgress && !CommSystem.CurrentConversation.IsLocationCall)
			{
				EndCurrentCall();
			}
			else if (CommSystem.CurrentConversation == null)
			{
				TrainIDRight = string.Empty;
				ChannelRight = -1;
				WorkLCDsBlink = false;
				UpdateMultiPlayer();
				CommSystem.CallAttemptedAndNotAnswered = false;
				// Called directly so the no-call branch turns off the sender and call-type lamps,
				// which no comm event would do for a cancelled attempt.
				commSystem_currentConversationChanged();
			}
		}
		/// <summary>
		/// Ends the active call. A conversation that has not succeeded is terminated before it is
		/// disengaged from the comm system. It then stops blinking, asks the form to hide quickly
		/// and clears any status message.
		/// </summary>
		internal void EndCurrentCall()
		{
			if (CommSystem.CallInProgress)
			{
				if (!CommSystem.CurrentConversation.Success)
				{
					CommSystem.CurrentConversation.Terminate();
				}
				CommSystem.DisengageConversation();
				WorkLCDsBlink = false;
				commSystem.simulation.hglCommForm.HideQuick = true;
				UpdateMultiPlayer();
				ClearWindowText();
			}
		}
		/// <summary>
		/// When Answer fails while calls are waiting, the message names what blocks the answer: a
		/// dynamic call, or a call still in progress. If the queue is empty, nothing is shown. A
		/// successful answer clears any pending message.
		/// </summary>
		private void A_KeyPressed()
		{
			if (!CommSystem.Answer())
			{
				if (CommSystem.Incoming.Count > 0)
				{
					if (CommSystem.CallInProgressDynamic)
					{
						SetWindowText(CommSystem.simulation.Loc.Get(4200u, "There is a call in the CPZ window - finish it first."));
					}
					else if (CommSystem.CallInProgress)
					{
						SetWindowText(CommSystem.simulation.Loc.Get(4201u, "Finish the call in 'werk' before answering a new call."));
					}
				}
			}
			else
			{
				ClearWindowText();
			}
		}
		/// <summary>
		/// Prefixes the text with a space and schedules it to be cleared ten wall-clock seconds
		/// later by timer_OnTick.
		/// </summary>
		private void SetWindowText(string text)
		{
			panel.Text = " " + text;
			TimeToKillTitleText = DateTime.Now.AddSeconds(10);
		}
		private void ClearWindowText()
		{
			panel.Text = " ";
			TimeToKillTitleText = DateTime.MaxValue;
		}
		/// <summary>
		/// Steps the right channel only when the panel is idle: no call, no train-ID test and no
		/// pending attempt. An outgoing dynamic call blocks the change and shows a message instead.
		/// </summary>
		private void KAN_KeyPressed()
		{
			if (!CommSystem.CallInProgress && !TestingTrainID && !CommSystem.CallAttemptedAndNotAnswered)
			{
				if (!CommSystem.HasOutgoingDynamicCalls)
				{
					ChannelRight = CommSystem.NextChannelNumber(ChannelRight);
				}
				else
				{
					SetWindowText(CommSystem.simulation.Loc.Get(4204u, "There is a call started but not sent in the CPZ system."));
				}
			}
		}
		/// <summary>
		/// Requires a chosen channel and at least one recent ID. Each press while idle replaces the
		/// right ID with the next recent one, cycling through the list.
		/// </summary>
		private void TrainRecallPressed()
		{
			if (HasRecentTrainID && ChannelRight >= 0)
			{
				if (!CommSystem.CallInProgress)
				{
					TrainIDRight = GetNextRecentTrainID();
				}
			}
		}
		/// <summary>
		/// Appends a digit while idle, with a channel chosen and fewer than six characters entered.
		/// Example: ID 12345 plus 6 gives 123456, and further digits are ignored.
		/// </summary>
		private void KeyPadPressed(int number)
		{
			if (!CommSystem.CallInProgress && TrainIDRight.Length < 6)
			{
				if (ChannelRight >= 0)
				{
					TrainIDRight = TrainIDRight + number.ToString();
				}
			}
		}
		/// <summary>
		/// With a channel, a dialled ID and nothing in progress, starts a train-ID test lasting
		/// RandomProvider.Next(4, 8) seconds. Otherwise it starts the panel lamp test for
		/// TEST_DURATION seconds. The end time is set before the flag, because the tick compares
		/// the two.
		/// </summary>
		private void Test_KeyPressed()
		{
			if (!TestingTrainID && !Testing && ChannelRight >= 0 && !string.IsNullOrEmpty(TrainIDRight) && !CommSystem.CallInProgress && !CommSystem.CallAttemptedAndNotAnswered)
			{
				TimeTestComplete = CommSystem.simulation.timer.Now.AddSeconds(commSystem.simulation.RandomProvider.Next(4, 8));
				TestingTrainID = true;
			}
			else if (!Testing)
			{
				TimeTestComplete = CommSystem.simulation.timer.Now.AddSeconds(TEST_DURATION);
				Testing = true;
			}
		}
		/// <summary>
		/// Places no call through the comm system. It only marks an attempt as pending, starts
		/// blinking and records the ID for recall. A second press while the attempt is still
		/// pending shows the finish-first message.
		/// </summary>
		private void HC_ButtonPressed()
		{
			if (!CommSystem.CallInProgress && !Testing && !TestingTrainID)
			{
				if (ChannelRight >= 0 && !string.IsNullOrEmpty(TrainIDRight))
				{
					if (!CommSystem.HasOutgoingDynamicCalls)
					{
						if (!CommSystem.CallAttemptedAndNotAnswered)
						{
							CommSystem.CallAttemptedAndNotAnswered = true;
							WorkLCDsBlink = true;
							if (!string.IsNullOrEmpty(TrainIDRight) && !TrainIDRight.StartsWith("0"))
							{
								AddRecent(TrainIDRight);
							}
							UpdateMultiPlayer();
						}
						else
						{
							SetWindowText(CommSystem.simulation.Loc.Get(4201u, "Finish the call in 'werk' before answering a new call."));
						}
					}
					else
					{
						SetWindowText(CommSystem.simulation.Loc.Get(4204u, "There is a call started but not sent in the CPZ system."));
					}
				}
			}
		}

		/// <summary>
		/// Calls the consist that has this ID on the right channel. If no consist matches, it marks
		/// an unanswered attempt, so the display blinks just as it does for a real call.
		/// </summary>
		private void MCN_ButtonPressed()
		{
			if (!CommSystem.CallInProgress && !Testing && !TestingTrainID)
			{
				if (ChannelRight >= 0 && !string.IsNullOrEmpty(TrainIDRight))
				{
					if (!CommSystem.HasOutgoingDynamicCalls)
					{
						WorkLCDsBlink = true;
						Consist consist = CommSystem.simulation.GetTrainWithID(TrainIDRight);
						if (consist != null)
						{
							CommSystem.CallTrain(consist, null, true, ChannelRight);
						}
						else
						{
							CommSystem.CallAttemptedAndNotAnswered = true;
						}
						if (!string.IsNullOrEmpty(TrainIDRight) && !TrainIDRight.StartsWith("0"))
						{
							AddRecent(TrainIDRight);
						}
						UpdateMultiPlayer();
					}
					else
					{
						SetWindowText(CommSystem.simulation.Loc.Get(4204u, "There is a call started but not sent in the CPZ system."));
					}
				}
			}
		}
		/// <summary>
		/// Toggles ringing in the comm system. The UIT lamp follows on release through
		/// RingingActive.
		/// </summary>
		private void UIT_ButtonPressed()
		{
			CommSystem.ToggleRinging();
			UpdateMultiPlayer();
		}
		/// <summary>
		/// When idle, it cancels any pending attempt and broadcasts an alarm. During an alarm call
		/// it hangs up. During any other call it hangs up through PhoneKeyPressed and then
		/// broadcasts on ChannelRight.
		/// </summary>
		private void Alarm_ButtonPressed()
		{
			if (!CommSystem.CallInProgress)
			{
				if (CommSystem.CallAttemptedAndNotAnswered)
				{
					CommSystem.CallAttemptedAndNotAnswered = false;
				}
				BeginAlarmConversation();
			}
			else if (CommSystem.CurrentConversation.IsAlarmCall)
			{
				PhoneKeyPressed();
			}
			else
			{
				PhoneKeyPressed();
				BeginAlarmConversation();
			}
		}
		/// <summary>
		/// Copies the current conversation's ID and channel to the right display and lights MCN and
		/// ALARM. It requires a current conversation that has a frequency.
		/// </summary>
		private void AnswerIncomingAlarmConversation()
		{
			TrainIDRight = CommSystem.CurrentConversation.ID;
			ChannelRight = CommSystem.CurrentConversation.Frequency.Value;
			MCN_Button = ButtonState.Lit;
			Alarm_Button = ButtonState.Lit;
			UpdateMultiPlayer();
		}
		/// <summary>
		/// When idle, it starts a common broadcast unless an outgoing dynamic call or a pending
		/// attempt blocks it. During a common call it hangs up. During any other call it does
		/// nothing.
		/// </summary>
		private void ALG_ButtonPressed()
		{
			if (!CommSystem.CallInProgress)
			{
				if (!CommSystem.HasOutgoingDynamicCalls)
				{
					if (!CommSystem.CallAttemptedAndNotAnswered)
					{
						BeginCommonConversation();
					}
					else
					{
						SetWindowText(CommSystem.simulation.Loc.Get(4201u, "Finish the call in 'werk' before answering a new call."));
					}
				}
				else
				{
					SetWindowText(CommSystem.simulation.Loc.Get(4204u, "There is a call started but not sent in the CPZ system."));
				}
			}
			else if (CommSystem.CurrentConversation.IsCommonCall)
			{
				PhoneKeyPressed();
			}
		}
		/// <summary>
		/// Marks the region's tracks as sending before the broadcast, and commonConversationResult
		/// resets them on acknowledgement. If the channel has no region, the marking is skipped but
		/// the broadcast still goes out.
		/// </summary>
		private void BeginCommonConversation()
		{
			CommFrequency frequency = commSystem.GetFrequencyRegion(ChannelRight);
			if (frequency != null)
			{
				commSystem.simulation.SetGroupState(frequency.Tracks, VisibilityGroup.GroupState.SendingAlarm);
			}
			// The model passes itself as the conversation's owner. The THISBOX macro gives the
			// conversation the simulation's own box name.
			CommConversation conversation = new CommConversation(this, RenviRen.Comm.CommConversation.ConversationType.DispatcherBroadcastCommon, "Sender", "Channel", CommSystem.simulation);
			conversation.macros = new Dictionary<string, string>();
			conversation.macros.Add("THISBOX", CommSystem.simulation.ThisBox);
			conversation.OnResult += new RenviRen.Comm.CommConversation.CommConversationResult(commonConversationResult);
			CommSystem.Broadcast(ChannelRight, CommSystem.Transceivers.Dispatcher, conversation);
		}
		/// <summary>
		/// On acknowledgement, it resets the region's tracks to default and sets every consist
		/// whose last track lies in that region to normal alarm state. It reads ChannelRight when
		/// the result arrives, not when the broadcast was sent.
		/// </summary>
		void commonConversationResult(CommConversation.CommResult result)
		{
			if (result == CommConversation.CommResult.Ack)
			{
				CommFrequency frequency = commSystem.GetFrequencyRegion(ChannelRight);
				if (frequency != null)
				{
					commSystem.simulation.SetGroupState(frequency.Tracks, VisibilityGroup.GroupState.Default);
					foreach (Consist c in commSystem.simulation.consistList.ToArray())
					{
						if (frequency.Tracks.Contains(c.On.Last))
						{
							c.CurrentAlarmState = AlarmState.Normal;
						}
					}
				}
			}
		}
		/// <summary>
		/// Broadcasts first and marks the tracks afterwards, the reverse of the common broadcast.
		/// alarmConversationResult moves the tracks from sending to sent on acknowledgement.
		/// </summary>
		private void BeginAlarmConversation()
		{
			CommConversation conversation = new CommConversation(this, RenviRen.Comm.CommConversation.ConversationType.DispatcherBroadcastAlarm, "Sender", "Channel", CommSystem.simulation);
			conversation.macros = new Dictionary<string, string>();
			conversation.macros.Add("THISBOX", CommSystem.simulation.ThisBox);
			conversation.OnResult += new RenviRen.Comm.CommConversation.CommConversationResult(alarmConversationResult);
			CommSystem.Broadcast(ChannelRight, CommSystem.Transceivers.Dispatcher, conversation);
			CommFrequency frequency = commSystem.GetFrequencyRegion(ChannelRight);
			if (frequency != null)
			{
				commSystem.simulation.SetGroupState(frequency.Tracks, VisibilityGroup.GroupState.SendingAlarm);
			}
		}
		/// <summary>
		/// Only an acknowledgement changes the tracks. Any other result leaves them in the sending
		/// state.
		/// </summary>
		void alarmConversationResult(CommConversation.CommResult result)
		{
			if (result == CommConversation.CommResult.Ack)
			{
				CommFrequency frequency = commSystem.GetFrequencyRegion(ChannelRight);
				if (frequency != null)
				{
					commSystem.simulation.SetGroupState(frequency.Tracks, VisibilityGroup.GroupState.SentAlarm);
				}
			}
		}
		/// <summary>
		/// Entering the test draws the test pattern. Leaving it redraws every display, annunciator
		/// and button from the stored state, since setters skipped drawing while Testing was true.
		/// </summary>
		private void Test(bool test)
		{
			if (test)
			{
				Panel.DrawTest();
			}
			else
			{
				Panel.DrawTestComplete(ChannelLeft, ChannelRight, TrainIDLeft, TrainIDRight, Defect, WaitingCalls, false, Phone_Button, A_Button,
					KAN_Button, OV_Button, BlankButton, Test_Button, MCN_Button, Alarm_Button,
					HC_Button, UIT_Button, ALG_Button, Door_Button, Pad_TR, Pad_TFN);
			}
		}
		/// <summary>
		/// Copies the backing fields directly rather than through the properties. The blink phase,
		/// the status-text timer, the panel and commSystem are not saved.
		/// </summary>
		internal void Save(ref HglCommModelData data)
		{
			data.defect = this.defect;
			data.waitingCalls = this.waitingCalls;
			data.a_Button = this.a_Button;
			data.phoneButton = this.phoneButton;
			data.uit_Button = this.uit_Button;
			data.kan_Button = this.kan_Button;
			data.mcn_Button = this.mcn_Button;
			data.alg_Button = this.alg_Button;
			data.hc_Button = this.hc_Button;
			data.alarm_Button = this.alarm_Button;
			data.test_Button = this.test_Button;
			data.ov_Button = this.ov_Button;
			data.door_Button = this.door_Button;
			data.channelLeft = this.channelLeft;
			data.channelRight = this.channelRight;
			data.trainIDLeft = this.trainIDLeft;
			data.trainIDRight = this.trainIDRight;
			data.pad_0 = this.pad_0;
			data.pad_1 = this.pad_1;
			data.pad_2 = this.pad_2;
			data.pad_3 = this.pad_3;
			data.pad_4 = this.pad_4;
			data.pad_5 = this.pad_5;
			data.pad_6 = this.pad_6;
			data.pad_7 = this.pad_7;
			data.pad_8 = this.pad_8;
			data.pad_9 = this.pad_9;
			data.pad_TR = this.pad_TR;
			data.pad_TFN = this.pad_TFN;
			data.blankButton = this.blankButton;
			data.silence = this.silence;
			data.TimeTestComplete = this.TimeTestComplete;
			data.TimeToSwapAlarm = this.TimeToSwapAlarm;
			data.testing = this.testing;
			data.testingTrainID = this.testingTrainID;
			data.recentTrains = this.recentTrains;
			data.CurrentRecentTrainID = this.CurrentRecentTrainID;
			data.WorkLCDsBlink = this.WorkLCDsBlink;
		}
		/// <summary>
		/// Writes fields directly, so no setter redraws or sends to multiplayer during the load.
		/// testing is restored without calling Test, and the tick ends a restored test against the
		/// restored TimeTestComplete.
		/// </summary>
		internal void Load(ref HglCommModelData data)
		{
			this.defect = data.defect;
			this.waitingCalls = data.waitingCalls;
			this.a_Button = data.a_Button;
			this.phoneButton = data.phoneButton;
			this.uit_Button = data.uit_Button;
			this.kan_Button = data.kan_Button;
			this.mcn_Button = data.mcn_Button;
			this.alg_Button = data.alg_Button;
			this.hc_Button = data.hc_Button;
			this.alarm_Button = data.alarm_Button;
			this.test_Button = data.test_Button;
			this.ov_Button = data.ov_Button;
			this.door_Button = data.door_Button;
			this.channelLeft = data.channelLeft;
			this.channelRight = data.channelRight;
			this.trainIDLeft = data.trainIDLeft;
			this.trainIDRight = data.trainIDRight;
			this.pad_0 = data.pad_0;
			this.pad_1 = data.pad_1;
			this.pad_2 = data.pad_2;
			this.pad_3 = data.pad_3;
			this.pad_4 = data.pad_4;
			this.pad_5 = data.pad_5;
			this.pad_6 = data.pad_6;
			this.pad_7 = data.pad_7;
			this.pad_8 = data.pad_8;
			this.pad_9 = data.pad_9;
			this.pad_TR = data.pad_TR;
			this.pad_TFN = data.pad_TFN;
			this.blankButton = data.blankButton;
			this.silence = data.silence;
			this.TimeTestComplete = data.TimeTestComplete;
			this.TimeToSwapAlarm = data.TimeToSwapAlarm;
			this.testing = data.testing;
			this.testingTrainID = data.testingTrainID;
			this.recentTrains = data.recentTrains;
			this.CurrentRecentTrainID = data.CurrentRecentTrainID;
			this.WorkLCDsBlink = data.WorkLCDsBlink;


			// A single full redraw shows everything that was loaded, because the direct field
			// writes above drew nothing.
			Panel.DrawTestComplete(ChannelLeft, ChannelRight, TrainIDLeft, TrainIDRight, Defect, WaitingCalls, false, Phone_Button, A_Button,
					KAN_Button, OV_Button, BlankButton, Test_Button, MCN_Button, Alarm_Button,
					HC_Button, UIT_Button, ALG_Button, Door_Button, Pad_TR, Pad_TFN);
		}
	}
}
