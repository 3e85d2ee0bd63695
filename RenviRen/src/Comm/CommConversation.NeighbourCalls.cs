/*
 * Decides whether a called train's driver answers a radio call, and runs the scripted radio
 * conversations with neighbouring dispatchers and train drivers. DriverWillPickUpTelerail combines
 * the train's kind, mode, timetabled departure, last occupied track and the calling frequency into
 * a yes or no. DriverWillPickupLocation applies a shorter set of rules for shunting drivers. Each
 * F_ handler switches on State: it floats dialogue lines with FloatBit and offers replies with
 * RequestButton, whose number is the State handled next. It then reports a CommResult through
 * SendResult before EndConversation. In every handler, a State of -1 without Success reports
 * Indeterminate instead.
 */
using RenviRen.Simulation;
using RenviRen.Vehicles;
using RenviRen.Drivers;

namespace RenviRen.Comm {
	public partial class CommConversation {
		/// <summary>
		/// Starts from true and lets a series of checks set pickup to false; the loco and freight
		/// branches can set it back to true, so a later assignment wins over an earlier one. A null
		/// train returns false at once, and a null frequency always ends in false because that
		/// check runs last.
		/// </summary>
		public static bool DriverWillPickUpTelerail(Consist CalledTrain, CommFrequency Frequency) {
			bool pickup = true;
			if (CalledTrain == null) pickup = false;
			else {
				// Both restore conditions further down also require HasDriver, so a driverless
				// train stays rejected.
				if (!CalledTrain.HasDriver) pickup = false;
				// The restore at the end of the loco and freight branches can set pickup back to
				// true, overriding this SwitchingCab rejection for those trains.
				if (CalledTrain.ConsistMode == Mode.SwitchingCab) pickup = false;
				// Passenger trains compare departure against fixed margins: during a brake test, 5
				// minutes if loco hauled and 2 if not; otherwise 10 minutes with the platform
				// rules below.
				if (CalledTrain.Vehicles.IsPassengerTrain()) {
					// Passenger trains
					if (CalledTrain.ConsistMode == Mode.BrakeTesting) {
						// If undergoing brake test
						if (CalledTrain.Vehicles.IsLocoHauled) {
							// Example: departure 7 minutes from now exceeds the 5-minute window,
							// so the driver does not answer; at 4 minutes pickup is left
							// unchanged.
							if (CalledTrain.StationDepartTime > CalledTrain.simulation.timer.Now.AddMinutes(5)) pickup = false;
						} else {
							// If not loco hauled, only 2 minutes needed
							if (CalledTrain.StationDepartTime > CalledTrain.simulation.timer.Now.AddMinutes(2)) pickup = false;
						}
					} else {
						// Only a departure more than 10 minutes away reaches the checks below; a
						// train departing sooner keeps its current result.
						if (CalledTrain.StationDepartTime > CalledTrain.simulation.timer.Now.AddMinutes(10)) {
							// Past the 10-minute mark, a train whose On.Last has no platform, or
							// which has no PlatformStops, is rejected by the else branch; one at a
							// platform goes on to the station comparison.
							if (CalledTrain.On.Last.HasPlatform && CalledTrain.PlatformStops != null) {
								// Example: departure 15 minutes away at a platform of the station
								// of PlatformStops[0], and 15 exceeds 2, so pickup becomes false.
								// At a platform of any other station this test fails and pickup
								// stays as it was. This block is only reached past 10 minutes, so
								// the 2-minute comparison inside is always true.
								if (CalledTrain.On.Last.Platform.Station == CalledTrain.PlatformStops[0].Platform.Station) {
									// Shorter margin at the first station
									if (CalledTrain.StationDepartTime > CalledTrain.simulation.timer.Now.AddMinutes(2)) pickup = false;
								}
							} else {
								pickup = false;
							}
						}
					}
				} else if (CalledTrain.Vehicles.IsOnlyLocos) {
					//Loco train
					if (CalledTrain.StationDepartTime > CalledTrain.simulation.timer.Now.AddMinutes(60)) {
						// Loco-only trains are rejected when departure is more than 60 minutes
						// away unless the occupation restore below applies.
						pickup = false;
						// TotalMinutes covers the whole elapsed time, and a train without a
						// driver is never restored.
						if (CalledTrain.HasDriver && CalledTrain.On.Last.TimeSinceOccupation.TotalMinutes < 5) pickup = true;
					}
				} else {
					// Freight train
					if (CalledTrain.StationDepartTime > CalledTrain.simulation.timer.Now.AddMinutes(20)) {
						// Freight uses the same rule as loco trains but with a 20-minute window.
						// The occupation check likewise uses the total elapsed minutes.
						pickup = false;
						// Example: freight departing in 30 minutes whose On.Last was occupied 3
						// minutes ago: 30 exceeds 20 and sets false, then 3 is under 5 with a
						// driver and restores true; at 6 minutes it stays false.
						if (CalledTrain.HasDriver && CalledTrain.On.Last.TimeSinceOccupation.TotalMinutes < 5) pickup = true;
					}
				}
				// The terminated and frequency checks come after every branch, so no restore above
				// can override them.
				if (CalledTrain.Terminated) pickup = false;
				// CommFrequency.Any accepts any location; any other frequency must contain the
				// train's On.Last, or the driver does not answer.
				if (Frequency == null) pickup = false;
                else if(Frequency != CommFrequency.Any && !Frequency.Contains(CalledTrain.On.Last)) pickup = false;
            }
			return pickup;
		}

		/// <summary>
		/// Applies the location pickup rules to this conversation's CalledTrain.
		/// </summary>
		private bool DriverWillPickupLocationComm() {
			return DriverWillPickupLocation(CalledTrain);
		}

		/// <summary>
		/// Returns true only when the train is non-null, has a driver, is not terminated, has
		/// propelled vehicles and a Shunt driver type. Each failing check sets false, and none sets
		/// it back.
		/// </summary>
		private static bool DriverWillPickupLocation(Consist CalledTrain) {
			bool pickup = true;
			if (CalledTrain == null) pickup = false;
			else {
				if (!CalledTrain.HasDriver) pickup = false;
				if (CalledTrain.Terminated) pickup = false;
				if (!CalledTrain.Vehicles.IsPropelled) pickup = false;
				if (CalledTrain.DriverType != Driver.Type.Shunt) pickup = false;
			}
			return pickup;
		}

		/// <summary>
		/// The neighbour's complaint gets one reply button, and the confirmation ends the exchange
		/// with Ack. Unlike most handlers here, failure is checked after the switch rather than as
		/// case -1.
		/// </summary>
		private void F_NeighbourComplainsTrainArrivingWrongLine() {
			switch (State) {
				case 1:
					commSystem.RequestButton("Introduction", 2, this);
					break;
				case 2:
					// The dialogue line and next button are only issued once Delay(3000, 1000)
					// returns true; otherwise this case does nothing on this pass.
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "NeighbourWrongLineError", this);
						commSystem.RequestButton("NeighbourWrongLineAcknowledge", 3, this);
					}
					break;
				case 3:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "NeighbourWrongLineErrorConfirm", this);
					}
					SendResult(CommResult.Ack);
					commSystem.EndConversation(this);
					// Moving to state 4, which no case handles, keeps the ack and end from being
					// repeated on later passes.
					state = 4;
					break;
			}

			// The localized notice is only floated when the call had been Answered; Indeterminate
			// is reported either way.
			if(State == -1 && !Success) {
				if(Answered) commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);
				SendResult(CommResult.Indeterminate);
				return;
			}
		}

		/// <summary>
		/// Follows the wrong-line complaint's flow, but the ack and end happen only inside the
		/// Delay guard, and failure is handled as case -1.
		/// </summary>
		private void F_NeighbourComplainsUnannouncedTrain() {
			switch (State) {
				case 1:
					commSystem.RequestButton("Introduction", 2, this);
					break;
				case 2:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "NeighbourComplainsBadTrain_Initial", this);
						commSystem.RequestButton("NeighbourComplainsBadTrain_Sorry", 3, this);
					}
					break;
				case 3:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "NeighbourComplainsBadTrain_Complete", this);
						SendResult(CommResult.Ack);
						commSystem.EndConversation(this);
					}
					break;
				// With Success set, case -1 just breaks and sends nothing further.
				case -1:
					if (!Success) {
						if (Answered) commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);
						SendResult(CommResult.Indeterminate);
						return;
					}
					break;
			}
		}

		/// <summary>
		/// A stack-side delay notice, parked in state 4 after the ack like the wrong-line
		/// complaint, with StackConfirmMessage as the closing line.
		/// </summary>
		private void F_StackNotifiesDelay() {
			switch (State) {
				case 1:
					commSystem.RequestButton("Introduction", 2, this);
					break;
				case 2:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "StackNotifiesDelay", this);
						commSystem.RequestButton("ConfirmationStackNotifiesDelay", 3, this);
					}
					break;
				case 3:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "StackConfirmMessage", this);
					}
					SendResult(CommResult.Ack);
					commSystem.EndConversation(this);
					state = 4;
					break;
			}

			if(State == -1 && !Success) {
				if(Answered) commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);
				SendResult(CommResult.Indeterminate);
				return;
			}
		}

		/// <summary>
		/// Notice of a train arriving on the wrong line; Ack and the end of the call wait for the
		/// Delay guard together with the confirmation line.
		/// </summary>
		private void F_NeighbourNotifiesArrivingWrongLine() {
			switch (State) {
				case 1:
					commSystem.RequestButton("Introduction", 2, this);
					break;
				case 2:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "NeighbourAnnouncesArrivingWrongLine", this);
						commSystem.RequestButton("DispatcherConfirmArrivingWrongLine", 3, this);
					}
					break;
				case 3:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "NeighbourConfirmMessage", this);
						SendResult(CommResult.Ack);
						commSystem.EndConversation(this);
					}
					break;
				case -1:
					if (!Success) {
						if (Answered) commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);
						SendResult(CommResult.Indeterminate);
						return;
					}
					break;
			}
		}

		/// <summary>
		/// A neighbour delay notice closing with NeighbourConfirmMessage; like the stack variant,
		/// it moves to state 4 after the ack.
		/// </summary>
		private void F_NeighbourNotifiesDelay() {
			switch (State) {
				case 1:
					commSystem.RequestButton("Introduction", 2, this);
					break;
				case 2:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "NeighbourNotifiesDelay", this);
						commSystem.RequestButton("ConfirmationNeighbourNotifiesDelay", 3, this);
					}
					break;
				case 3:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "NeighbourConfirmMessage", this);
					}
					SendResult(CommResult.Ack);
					commSystem.EndConversation(this);
					state = 4;
					break;
			}

			if(State == -1 && !Success) {
				if(Answered) commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);
				SendResult(CommResult.Indeterminate);
				return;
			}
		}

		/// <summary>
		/// Uses the NoPrev dialogue keys of the stack delay notice; its closing steps match
		/// F_StackNotifiesDelay.
		/// </summary>
		private void F_StackNotifiesDelayNoPrev() {
			switch (State) {
				case 1:
					commSystem.RequestButton("Introduction", 2, this);
					break;
				case 2:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "StackNotifiesDelayNoPrev", this);
						commSystem.RequestButton("ConfirmationStackNotifiesDelayNoPrev", 3, this);
					}
					break;
				case 3:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "StackConfirmMessage", this);
					}
					SendResult(CommResult.Ack);
					commSystem.EndConversation(this);
					state = 4;
					break;
			}

			if(State == -1 && !Success) {
				if(Answered) commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);
				SendResult(CommResult.Indeterminate);
				return;
			}
		}

		/// <summary>
		/// Offers two replies: 3 grants and 4 denies. A grant needs one more confirmation into
		/// state 5 before Allow is sent, while a denial sends Deny right after its response. Delays
		/// here use 2000 as the first argument where the others use 3000.
		/// </summary>
		private void F_NeighbourCallsForSpawnAuthorization() {
			switch (State) {
				case 1:
					commSystem.RequestButton("Introduction", 2, this);
					break;
				case 2:
					if (Delay(2000, 1000)) {
						commSystem.FloatBit(thisName, "NeighbourRequestsSpawningAuthorization", this);
						commSystem.RequestButton("DispatcherGivesSpawningAuthorization", 3, this);
						commSystem.RequestButton("DispatcherDeniesSpawningAuthorization", 4, this);
					}
					break;
				case 3:
					if (Delay(2000, 1000)) {
						commSystem.FloatBit(thisName, "DispatcherGivesSpawningAuthorizationResponse", this);
						// This confirmation reuses a dialogue key from the direction-change flow;
						// pressing it leads to case 5.
						commSystem.RequestButton("DispatcherRequestsTrainSendWithDirChange_AcceptComplete2", 5, this);
					}
					break;
				case 4:
					if (Delay(2000, 1000)) {
						commSystem.FloatBit(thisName, "DispatcherDeniesSpawningAuthorizationResponse", this);
						SendResult(CommResult.Deny);
						commSystem.EndConversation(this);
					}
					break;
				case 5:
					// State 5 has no Delay, so Allow is sent on the first pass.
					SendResult(CommResult.Allow);
					commSystem.EndConversation(this);
					break;
				case -1:
					if (!Success) {
						if (Answered) commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);
						SendResult(CommResult.Indeterminate);
						return;
					}
					break;
			}
		}

		/// <summary>
		/// OK leads to state 3 and reports Ack, while WAIT leads to state 4 and reports Wait, so
		/// the caller tells the two answers apart by CommResult.
		/// </summary>
		private void F_TrainCallsInForGLockPullAhead() {
			switch (State) {
				case 1:
					commSystem.RequestButton("Introduction", 2, this);
					break;
				case 2:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "DriverRequestGLockPullUpInitial", this);
						commSystem.RequestButton("DriverRequestGLockPullUpOK", 3, this);
						commSystem.RequestButton("DriverRequestGLockPullUpWAIT", 4, this);
					}
					break;
				case 3:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "DriverRequestGLockPullUpOKResponse", this);
						SendResult(CommResult.Ack);
						commSystem.EndConversation(this);
					}
					break;
				case 4:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "DriverRequestGLockPullUpWAITResponse", this);
						SendResult(CommResult.Wait);
						commSystem.EndConversation(this);
					}
					break;
				case -1:
					if (!Success) {
						if (Answered) commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);
						SendResult(CommResult.Indeterminate);
						return;
					}
					break;
			}
		}

		/// <summary>
		/// Splits OK and WAIT as in the pull-ahead request, with the plain G-lock dialogue keys.
		/// </summary>
		private void F_TrainCallsInForGLock() {
			switch (State) {
				case 1:
					commSystem.RequestButton("Introduction", 2, this);
					break;
				case 2:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "DriverRequestGLockInitial", this);
						commSystem.RequestButton("DriverRequestGLockOK", 3, this);
						commSystem.RequestButton("DriverRequestGLockWAIT", 4, this);
					}
					break;
				case 3:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "DriverRequestGLockOKResponse", this);
						SendResult(CommResult.Ack);
						commSystem.EndConversation(this);
					}
					break;
				case 4:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "DriverRequestGLockWAITResponse", this);
						SendResult(CommResult.Wait);
						commSystem.EndConversation(this);
					}
					break;
				case -1:
					if (!Success) {
						if (Answered) commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);
						SendResult(CommResult.Indeterminate);
						return;
					}
					break;
			}
		}
		/// <summary>
		/// If any macro of commSystem.CurrentConversation has the value "true", the request uses
		/// the annoyed wording. The same test in case 4 turns a refusal into Cancel instead of
		/// Deny.
		/// </summary>
		private void F_NeighbourCallsForSpawnAuthorizationCrossingFirst() {
			switch (State) {
				case 1:
					commSystem.RequestButton("Introduction", 2, this);
					break;
				case 2:
					if (Delay(3000, 1000)) {
						if (commSystem.CurrentConversation.macros.ContainsValue("true")) commSystem.FloatBit(thisName, "NeighbourRequestsSpawningAuthorizationCrossingFirstAnnoyed", this);
						else commSystem.FloatBit(thisName, "NeighbourRequestsSpawningAuthorizationCrossingFirst", this);
						commSystem.RequestButton("DispatcherGivesSpawningAuthorizationCrossingFirst", 3, this);
						commSystem.RequestButton("DispatcherDeniesSpawningAuthorizationCrossingFirst", 4, this);
					}
					break;
				case 3:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "DispatcherGivesSpawningAuthorizationResponseCrossingFirst", this);
						// A grant sends Allow whatever the macros hold.
						SendResult(CommResult.Allow);
						commSystem.EndConversation(this);
					}
					break;
				case 4:
					if (Delay(3000, 1000)) {
						// Example: with some macro set to "true", refusing floats the annoyed
						// response and sends Cancel; with none, refusing sends Deny.
						if (commSystem.CurrentConversation.macros.ContainsValue("true")) {
							commSystem.FloatBit(thisName, "DispatcherDeniesSpawningAuthorizationResponseCrossingFirstAnnoyed", this);
							SendResult(CommResult.Cancel);
						}
						else {
							commSystem.FloatBit(thisName, "DispatcherGivesSpawningAuthorizationResponseCrossingFirst", this);
							SendResult(CommResult.Deny);
						}
						commSystem.EndConversation(this);
					}
					break;
				case -1:
					if (!Success) {
						if (Answered) commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);
						SendResult(CommResult.Indeterminate);
						return;
					}
					break;
			}
		}

		/// <summary>
		/// The NoPrev form of the neighbour delay notice; it ends like F_NeighbourNotifiesDelay,
		/// including the move to state 4.
		/// </summary>
		private void F_NeighbourNotifiesDelayNoPrev() {
			switch (State) {
				case 1:
					commSystem.RequestButton("Introduction", 2, this);
					break;
				case 2:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "NeighbourNotifiesDelayNoPrev", this);
						commSystem.RequestButton("ConfirmationNeighbourNotifiesDelayNoPrev", 3, this);
					}
					break;
				case 3:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "NeighbourConfirmMessage", this);
					}
					SendResult(CommResult.Ack);
					commSystem.EndConversation(this);
					state = 4;
					break;
			}

			if (State == -1 && !Success) {
				if (Answered) commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);
				SendResult(CommResult.Indeterminate);
				return;
			}
		}

		/// <summary>
		/// State 3 floats the confirmation, sends Ack and ends on its first pass with no Delay.
		/// </summary>
		private void F_StackNotifiesInPreparation() {
			switch (State) {
				case 1:
					commSystem.RequestButton("Introduction", 2, this);
					break;
				case 2:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "StackNotifiesInPrep", this);
						commSystem.RequestButton("ConfirmationStackNotifiesInPrep", 3, this);
					}
					break;
				case 3:
					commSystem.FloatBit(thisName, "StackConfirmMessage", this);
					SendResult(CommResult.Ack);
					commSystem.EndConversation(this);
					break;
			}

			if(State == -1 && !Success) {
				if (Answered) commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);
				SendResult(CommResult.Indeterminate);
				return;
			}
		}

		/// <summary>
		/// Like the in-preparation notice, state 3 closes with Ack without waiting on Delay.
		/// </summary>
		private void F_NeighbourNotifiesArrivingDelayedTrain() {
			switch (State) {
				case 1:
					commSystem.RequestButton("Introduction", 2, this);
					break;
				case 2:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "NeighbourNotifiesArrivingDelayed", this);
						commSystem.RequestButton("ConfirmationNeighbourNotifiesArrivingDelayed", 3, this);
					}
					break;
				case 3:
					commSystem.FloatBit(thisName, "NeighbourConfirmMessage", this);
					SendResult(CommResult.Ack);
					commSystem.EndConversation(this);
					break;
			}

			if (State == -1 && !Success) {
				if (Answered) commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);
				SendResult(CommResult.Indeterminate);
				return;
			}
		}

		/// <summary>
		/// An arrival notice whose state 3 floats the neighbour's confirmation and ends with Ack on
		/// the first pass.
		/// </summary>
		private void F_NeighbourNotifiesArrivingTrain() {
			switch (State) {
				case 1:
					commSystem.RequestButton("Introduction", 2, this);
					break;
				case 2:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "NeighbourNotifiesArrivingDelayed", this);
						commSystem.RequestButton("ConfirmationNeighbourNotifiesArrivingDelayed", 3, this);
					}
					break;
				case 3:
					commSystem.FloatBit(thisName, "NeighbourConfirmMessage", this);
					SendResult(CommResult.Ack);
					commSystem.EndConversation(this);
					break;
			}

			if (State == -1 && !Success) {
				if (Answered) commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);
				SendResult(CommResult.Indeterminate);
				return;
			}
		}

		/// <summary>
		/// Acceptance leads to state 4 and refusal to state 3; both then offer ConfirmMessage into
		/// state 5. decisionResult remembers which branch ran so case 5 can pick the result.
		/// </summary>
		private void F_NeighbourRequestsAltTrack() {
			switch (State) {
				case 1:
					commSystem.RequestButton("Introduction", 2, this);
					break;
				case 2:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "NeighbourRequestSendTrainOnTrack", this);
						commSystem.RequestButton("AcceptanceRequestSendTrainOnTrack", 4, this);
						commSystem.RequestButton("RefusalRequestSendTrainOnTrack", 3, this);
					}
					break;
				case 3:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "AcknowledgementRefusalRequestSendTrainOnTrack", this);
						commSystem.RequestButton("ConfirmMessage", 5, this);
                        decisionResult = 3;
					}
					break;
				case 4:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "ConfirmationRequestSendTrainOnTrack", this);
						commSystem.RequestButton("ConfirmMessage", 5, this);
                        decisionResult = 4;
                    }
					break;
				case 5:
                    // Example: a refusal set decisionResult to 3, 3 is not 4, so Deny is sent; an
                    // acceptance set 4 and Allow is sent.
                    SendResult(decisionResult == 4 ? CommResult.Allow : CommResult.Deny);
					commSystem.EndConversation(this);
					break;
				case -1:
					if (!Success) {
						if (Answered) commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);
						SendResult(CommResult.Indeterminate);
						return;
					}
					break;
			}
		}

		/// <summary>
		/// After the driver's stop report, the dispatcher may hand over orders. The order path
		/// through states 5 and 6 ends with Allow, and the plain confirmation through state 4 ends
		/// with Ack.
		/// </summary>
		private void F_TrainWaitingAtSignal() {
			switch (State) {
				case 1:
					commSystem.RequestButton("Introduction", 2, this);
					break;
				case 2:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "WaitingAtSignalXTime", this);
						commSystem.RequestButton("ConfirmTrainStopped", 3, this);
					}
					break;
				case 3:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "WillWaitAtSignal", this);
						// The orders button is only offered when CalledTrain is non-null and has
						// at least one prepared order; otherwise ConfirmMessage is the only reply.
						if(CalledTrain != null) {
							if (CalledTrain.PreparedOrders.Count > 0) {
								commSystem.RequestButton("DispatcherGivesOrdersTrainAtSignal2", 5, this);
							}
						}
						commSystem.RequestButton("ConfirmMessage", 4, this);
					}
					break;
				case 4:
					// There is no Delay, so Ack is sent on the first pass through state 4.
					SendResult(CommResult.Ack);
					commSystem.EndConversation(this);
					break;
				case 5:
					if(Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "DispatcherReceivesOrdersTrainAtSignal", this);
						commSystem.RequestButton("ConfirmMessage", 6, this);
					}
					break;
				case 6:
					SendResult(CommResult.Allow);
					commSystem.EndConversation(this);
					break;
				case -1:
					if (!Success) {
						if (Answered) commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);
						SendResult(CommResult.Indeterminate);
						return;
					}
					break;
			}
		}

		/// <summary>
		/// Reuses the ready-for-departure dialogue keys and closes with ShuntRequestConfirmEnd and
		/// Ack once the Delay guard passes.
		/// </summary>
		private void F_TrainWaitingAtVirtualSignal() {
			switch (State) {
				case 1:
					commSystem.RequestButton("Introduction", 2, this);
					break;
				case 2:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "TrainAnnouncesReady", this);
						commSystem.RequestButton("TrainAnnouncesReadyAcknowledge", 3, this);
					}
					break;
				case 3:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "ShuntRequestConfirmEnd", this);
						SendResult(CommResult.Ack);
						commSystem.EndConversation(this);
					}
					break;
				case -1:
					if (!Success) {
						if (Answered) commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);
						SendResult(CommResult.Indeterminate);
						return;
					}
					break;
			}
		}

		/// <summary>
		/// Three replies: refuse (3), accept (4), and refuse until another train has passed (5).
		/// Accepting sends Allow, and the later-train refusal sends Deny.
		/// </summary>
		private void F_NeighbourRequestsDirChange() {
			switch (State) {
				case 1:
					commSystem.RequestButton("Introduction", 2, this);
					break;
				case 2:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "NeighbourRequestDirectionChange", this);
						commSystem.RequestButton("DispatcherRefusesDirectionChange", 3, this);
						commSystem.RequestButton("DispatcherAcceptsDirectionChange", 4, this);
						commSystem.RequestButton("DispatcherRefusesDirectionChangeAfterOtherTrain", 5, this);
					}
					break;
				case 3:
					if (Delay(3000, 1000)) {
						// A refusal with an empty ALTERNATIVE macro jumps straight to state 6,
						// which sends Deny. Otherwise the neighbour asks for the alternative
						// track: refusing leads to 6 (Deny) and accepting to 7 (AllowAlternative).
						if (macros["ALTERNATIVE"] == string.Empty) {
							// State is set directly here instead of through a button, so case 6
							// runs on a later pass without any reply from the dispatcher.
							State = 6;
						}
						else {
							commSystem.FloatBit(thisName, "NeighbourRequestAltTrackAfterDirectionChangeRefusal", this);
							commSystem.RequestButton("RefusalRequestSendTrainOnTrack", 6, this);
							commSystem.RequestButton("AcceptanceRequestSendTrainOnTrack", 7, this);
						}
					}
					break;
				case 4:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "ConfirmationRequestSendTrainOnTrack", this);
						SendResult(CommResult.Allow);
						commSystem.EndConversation(this);
					}
					break;
				case 5:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "NeighbourAcknowledge", this);
						SendResult(CommResult.Deny);
						commSystem.EndConversation(this);
					}
					break;
				// States 6 and 7 have no Delay and end on their first pass.
				case 6:
					commSystem.FloatBit(thisName, "AcknowledgementRefusalRequestSendTrainOnTrack", this);
					SendResult(CommResult.Deny);
					commSystem.EndConversation(this);
					break;
				case 7:
					commSystem.FloatBit(thisName, "ConfirmationRequestSendTrainOnTrack", this);
					SendResult(CommResult.AllowAlternative);
					commSystem.EndConversation(this);
					break;
				case -1:
					if (!Success) {
						if (Answered) commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);
						SendResult(CommResult.Indeterminate);
						return;
					}
					break;
			}
		}

		/// <summary>
		/// The dispatcher repeats the single-line arrival notice in state 3, and the neighbour's
		/// acknowledgement ends the call with Ack once Delay allows.
		/// </summary>
		private void F_NeighbourNotifiesSingleLineArrival() {
			switch (State) {
				case 1:
					commSystem.RequestButton("Introduction", 2, this);
					break;
				case 2:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "NeighbourNotifiesArrivingFromSingleLine", this);
						commSystem.RequestButton("DispatcherRepeatNeighbourNotifiesArrivingFromSingleLine", 3, this);
					}
					break;
				case 3:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "NeighbourAcknowledge", this);
						SendResult(CommResult.Ack);
						commSystem.EndConversation(this);
					}
					break;
				case -1:
					if (!Success) {
						if (Answered) commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);
						SendResult(CommResult.Indeterminate);
						return;
					}
					break;
			}
		}
		
		/// <summary>
		/// The acknowledge button leads to state 3, which sends Ack and ends without floating a
		/// reply or waiting on Delay.
		/// </summary>
		private void F_TrainAnnouncesReadyForDeparture() {
			switch (State) {
				case 1:
					commSystem.RequestButton("Introduction", 2, this);
					break;
				case 2:
					if (Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "TrainAnnouncesReady", this);
						commSystem.RequestButton("TrainAnnouncesReadyAcknowledge", 3, this);
					}
					break;
				case 3:
					SendResult(CommResult.Ack);
					commSystem.EndConversation(this);
					break;
				case -1:
					if (!Success) {
						if (Answered) commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);
						SendResult(CommResult.Indeterminate);
						return;
					}
					break;
			}
		}

		private void F_TrainCallOfDriverBrakeDefectRepaired() {
			switch (State) {
				case 1:
					commSystem.RequestButton("Introduction", 2, this);
					break;
				case 2:
					if(Delay(3000, 1000)) {
						// An Interior track or a block section under SelectedTrain's On.Last
						// selects the AtTrack wording; any other track selects AtSignal. Both
						// paths continue to state 3.
						if(SelectedTrain.On.Last.TrackType == Infrastructure.Track.Type.Interior || SelectedTrain.On.Last.IsBlockSection) {
							commSystem.FloatBit(thisName, "DriverNotifiesRepairedTrainAtTrack", this);
							commSystem.RequestButton("DispatcherAcknowledgesRepairedTrainAtTrack", 3, this);
						}
						else {
							commSystem.FloatBit(thisName, "DriverNotifiesRepairedTrainAtSignal", this);
							commSystem.RequestButton("DispatcherAcknowledgesRepairedTrainAtSignal", 3, this);
						}
					}
					break;
				case 3:
					if(Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "DriverIsHappyAgain", this);
						commSystem.RequestButton("ConfirmMessage", 4, this);
					}
					break;
				case 4:
					// Ack is sent on the first pass after the final confirmation.
					SendResult(CommResult.Ack);
					commSystem.EndConversation(this);
					break;
			}
			
			if(State == -1 && !Success) {
				if (Answered) commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);
				SendResult(CommResult.Indeterminate);
				return;
			}
		}
		
		/// <summary>
		/// After the failure report, quick-fix replies lead through states 3 and 5 to Ack, and
		/// slow-fix replies through states 4 and 6 to AllowAlternative, so the caller tells the two
		/// choices apart by CommResult.
		/// </summary>
		private void F_TrainCallOfDriverBrakeDefect() {
			switch (State) {
				case 1:
					commSystem.RequestButton("Introduction", 2, this);
					break;
				case 2:
					if(Delay(3000, 1000)) {
						// Chooses the wording the same way as the repaired-brake call, from
						// SelectedTrain's On.Last track type or block section.
						if(SelectedTrain.On.Last.TrackType == Infrastructure.Track.Type.Interior || SelectedTrain.On.Last.IsBlockSection) {
							commSystem.FloatBit(thisName, "DriverNotifiesFailureAtTrack", this);
							commSystem.RequestButton("DispatcherAcknowledgesFailureFixQuickAtTrack", 3, this);
							commSystem.RequestButton("DispatcherAcknowledgesFailureFixSlowAtTrack", 4, this);
						}
						else {
							commSystem.FloatBit(thisName, "DriverNotifiesFailureAtSignal", this);
							commSystem.RequestButton("DispatcherAcknowledgesFailureFixQuickAtSignal", 3, this);
							commSystem.RequestButton("DispatcherAcknowledgesFailureFixSlowAtSignal", 4, this);
						}
					}
					break;
				case 3:
					if(Delay(3000, 1000)) {
						commSystem.FloatBit(thisName, "DriverNotifiesFailure2", this);
						commSystem.RequestButton("ConfirmMessage", 5, this);
					}
					break;
				case 4:
					// State 4 floats no dialogue line before offering the confirmation.
					if(Delay(3000, 1000)) {
						commSystem.RequestButton("ConfirmMessage", 6, this);
					}
					break;
				case 5:
					SendResult(CommResult.Ack);
					commSystem.EndConversation(this);
					break;
				case 6:
					SendResult(CommResult.AllowAlternative);
					commSystem.EndConversation(this);
					break;
			}
			
			// As in the repaired-brake handler, failure is checked after the switch.
			if(State == -1 && !Success) {
				if (Answered) commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);
				SendResult(CommResult.Indeterminate);
				return;
			}
		}
	}
}
