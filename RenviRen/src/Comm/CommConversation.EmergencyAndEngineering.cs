/*
 * Runs scripted radio conversations between the dispatcher and drivers, workers, engineering
 * managers and stacks, one private handler per conversation type. Each handler is a state machine
 * on State. Every call acts only on the current step. A step either offers reply buttons, each
 * carrying the State it leads to, or floats the caller's next line once Delay allows and then
 * offers the next replies. Final steps call SendResult with the outcome and end the conversation
 * through the shared static commSystem. When State is -1 and Success is unset, the handler reports
 * Indeterminate. CanSpawnHelper and the properties at the end support the stack conversation and
 * its callers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RenviRen.Simulation;
using RenviRen.Vehicles;
using RenviRen.Infrastructure;
using RenviRen.Interlocking;
namespace RenviRen.Comm
{
	public partial class CommConversation
	{
		/// <summary>
		/// Driver reports an incident at a possession. The "not my fault" reply leads straight to
		/// state 6 (AllowAlternative). The "my fault" reply leads straight to state 5 (Allow), so
		/// neither choice floats the driver's state-4 line.
		/// </summary>
		private void F_TrainEmergencyCallOfDriver()
		{
			switch (this.State)
			{
			// The opening step has no Delay. It only offers the Introduction reply, which moves
			// the conversation to state 2.
			case 1:
				CommConversation.commSystem.RequestButton("Introduction", 2, this);
				return;
			case 2:
				// Delay(3000, 1000) gates the caller's answer. While it returns false, the case
				// returns without changing State and runs again on a later call, so the caller's
				// line appears some time after the dispatcher's reply.
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				// FloatBit shows the text stored under this key, spoken by thisName. The next
				// RequestButton then offers the dispatcher's reply, which moves the conversation
				// on to state 3.
				CommConversation.commSystem.FloatBit(this.thisName, "DriverIncidentAtPossession", this);
				CommConversation.commSystem.RequestButton("DispatcherResponseAfterIncidentAtPossession", 3, this);
				return;
			case 3:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "DriverIncidentAtPossessionWantToContinue", this);
				// Two replies are offered here, and whichever the dispatcher picks sets the next
				// State: 6 for "not my fault" or 5 for "my fault".
				CommConversation.commSystem.RequestButton("DispatcherResponseAfterIncidentNotMyFault", 6, this);
				CommConversation.commSystem.RequestButton("DispatcherResponseAfterIncidentMyFault", 5, this);
				return;
			case 4:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				// Driver says the train continues. The dispatcher confirms, which moves the
				// conversation to state 5.
				CommConversation.commSystem.FloatBit(this.thisName, "DriverIncidentAtPossessionContinues", this);
				CommConversation.commSystem.RequestButton("ConfirmMessage", 5, this);
				return;
			case 5:
				// The final steps report the outcome to whoever waits on this conversation and
				// then close it through commSystem.
				this.SendResult(CommConversation.CommResult.Allow);
				CommConversation.commSystem.EndConversation(this);
				return;
			case 6:
				this.SendResult(CommConversation.CommResult.AllowAlternative);
				CommConversation.commSystem.EndConversation(this);
				return;
			}
			// Any State outside the cases above, other than -1, does nothing. State -1 marks a
			// finished conversation, and if Success was never set the outcome stays Indeterminate.
			if (this.State != -1)
			{
				return;
			}
			if (!this.Success)
			{
				if (this.Answered)
				{
					// Only a conversation that was answered floats this banner, built from a
					// localized string fetched by a fixed index.
					CommConversation.commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64u) + " *****", this);
				}
				this.SendResult(CommConversation.CommResult.Indeterminate);
			}
		}

		/// <summary>
		/// Same driver incident as above, with earthing texts. Here "my fault" goes through state 4
		/// and a confirmation before ending with Ack, while "not my fault" ends at once with
		/// AllowAlternative.
		/// </summary>
		private void F_TrainEmergencyCallOfDriverAfterEarthingIndicent()
		{
			switch (this.State)
			{
			case 1:
				CommConversation.commSystem.RequestButton("Introduction", 2, this);
				return;
			case 2:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "DriverIncidentAtPossessionEarth", this);
				CommConversation.commSystem.RequestButton("DispatcherResponseAfterIncidentAtPossessionEarth", 3, this);
				return;
			case 3:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "DriverIncidentAtPossessionWantToContinueEarth", this);
				CommConversation.commSystem.RequestButton("DispatcherResponseAfterIncidentNotMyFaultEarth", 6, this);
				// Unlike the non-earthing handler, "my fault" leads to state 4, so the driver's
				// continuation line is floated before the result.
				CommConversation.commSystem.RequestButton("DispatcherResponseAfterIncidentMyFaultEarth", 4, this);
				return;
			case 4:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "DriverIncidentAtPossessionContinuesEarth", this);
				CommConversation.commSystem.RequestButton("ConfirmMessage", 5, this);
				return;
			case 5:
				// This handler reports Ack where the non-earthing handler reports Allow.
				this.SendResult(CommConversation.CommResult.Ack);
				CommConversation.commSystem.EndConversation(this);
				return;
			case 6:
				this.SendResult(CommConversation.CommResult.AllowAlternative);
				CommConversation.commSystem.EndConversation(this);
				return;
			}
			if (this.State != -1)
			{
				return;
			}
			if (!this.Success)
			{
				if (this.Answered)
				{
					CommConversation.commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64u) + " *****", this);
				}
				this.SendResult(CommConversation.CommResult.Indeterminate);
			}
		}

		/// <summary>
		/// Driver reports having run off the catenary. The branch layout matches the earthing
		/// handler: "not my fault" gives AllowAlternative, and "my fault" goes through the driver's
		/// reply and a confirmation to Ack.
		/// </summary>
		private void F_TrainEmergencyCallOfDriverAfterLeavingCatenary()
		{
			switch (this.State)
			{
			case 1:
				CommConversation.commSystem.RequestButton("Introduction", 2, this);
				return;
			case 2:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "DriverReportsLeavingCatenary", this);
				CommConversation.commSystem.RequestButton("DispatcherAcknowledgeTrainLeftCatenary", 3, this);
				return;
			case 3:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "DriverStandingLeftCatenary", this);
				CommConversation.commSystem.RequestButton("DispatcherResponseNOTMyFault", 6, this);
				// State 6 ends at once, while state 4 first floats the driver's reply and waits
				// for ConfirmMessage.
				CommConversation.commSystem.RequestButton("DispatcherResponseMyFault", 4, this);
				return;
			case 4:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "DriverResponseCatenaryLeft", this);
				CommConversation.commSystem.RequestButton("ConfirmMessage", 5, this);
				return;
			case 5:
				this.SendResult(CommConversation.CommResult.Ack);
				CommConversation.commSystem.EndConversation(this);
				return;
			case 6:
				this.SendResult(CommConversation.CommResult.AllowAlternative);
				CommConversation.commSystem.EndConversation(this);
				return;
			}
			if (this.State != -1)
			{
				return;
			}
			if (!this.Success)
			{
				if (this.Answered)
				{
					CommConversation.commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64u) + " *****", this);
				}
				this.SendResult(CommConversation.CommResult.Indeterminate);
			}
		}

		/// <summary>
		/// Worker asks for a switch to be thrown under grease texts. Three replies are offered:
		/// acknowledge (3), wait (4) or stop (5).
		/// </summary>
		private void F_WorkerRequestsSwitchThrown()
		{
			switch (this.State)
			{
			case 1:
				CommConversation.commSystem.RequestButton("Introduction", 2, this);
				return;
			case 2:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "GreaseRequest", this);
				CommConversation.commSystem.RequestButton("DispatcherGreaseRequestAcknowledge", 3, this);
				CommConversation.commSystem.RequestButton("DispatcherGreaseRequestWait", 4, this);
				CommConversation.commSystem.RequestButton("DispatcherGreaseRequestStop", 5, this);
				return;
			case 3:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "GreaseRequestConfirm", this);
				// Cases 3 and 4 float the same confirmation and both end with Ack, so
				// "acknowledge" and "wait" give the same outcome.
				this.SendResult(CommConversation.CommResult.Ack);
				CommConversation.commSystem.EndConversation(this);
				return;
			case 4:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "GreaseRequestConfirm", this);
				this.SendResult(CommConversation.CommResult.Ack);
				CommConversation.commSystem.EndConversation(this);
				return;
			case 5:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "GreaseRequestConfirmStop", this);
				// Only the "stop" reply ends with Deny, after the worker's stop line.
				this.SendResult(CommConversation.CommResult.Deny);
				CommConversation.commSystem.EndConversation(this);
				return;
			}
			if (this.State != -1)
			{
				return;
			}
			if (!this.Success)
			{
				if (this.Answered)
				{
					CommConversation.commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64u) + " *****", this);
				}
				this.SendResult(CommConversation.CommResult.Indeterminate);
			}
		}

		/// <summary>
		/// Possession request. Allowing goes 3 → 4 and reports Allow. Denying goes 5 → 6 and
		/// reports Deny. Both paths float the manager's reply and need a ConfirmMessage press
		/// before ending.
		/// </summary>
		private void F_EngineeringManagerRequestsTrackPossession()
		{
			switch (this.State)
			{
			case 1:
				CommConversation.commSystem.RequestButton("Introduction", 2, this);
				return;
			case 2:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "WorkerRequestPossession", this);
				CommConversation.commSystem.RequestButton("DispatcherResponseToRequestPossessionAllowed", 3, this);
				CommConversation.commSystem.RequestButton("DispatcherResponseToRequestPossessionDenial", 5, this);
				return;
			case 3:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "WorkerRequestPossessionAcceptance", this);
				CommConversation.commSystem.RequestButton("ConfirmMessage", 4, this);
				return;
			case 4:
				this.SendResult(CommConversation.CommResult.Allow);
				CommConversation.commSystem.EndConversation(this);
				return;
			case 5:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "WorkerRequestPossessionContactAgain", this);
				CommConversation.commSystem.RequestButton("ConfirmMessage", 6, this);
				return;
			case 6:
				this.SendResult(CommConversation.CommResult.Deny);
				CommConversation.commSystem.EndConversation(this);
				return;
			}
			if (this.State != -1)
			{
				return;
			}
			if (!this.Success)
			{
				if (this.Answered)
				{
					CommConversation.commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64u) + " *****", this);
				}
				this.SendResult(CommConversation.CommResult.Indeterminate);
			}
		}

		/// <summary>
		/// Ending a possession is a single linear path, Introduction → 2 → 3 → 4, and it always
		/// ends with Ack unless the conversation stops early.
		/// </summary>
		private void F_EngineeringManagerEndsTrackPossession()
		{
			switch (this.State)
			{
			case 1:
				CommConversation.commSystem.RequestButton("Introduction", 2, this);
				return;
			case 2:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "WorkerEndsPossession", this);
				CommConversation.commSystem.RequestButton("DispatcherEndsPossession", 3, this);
				return;
			case 3:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "WorkerEndsPossessionFinish", this);
				CommConversation.commSystem.RequestButton("ConfirmMessage", 4, this);
				return;
			case 4:
				this.SendResult(CommConversation.CommResult.Ack);
				CommConversation.commSystem.EndConversation(this);
				return;
			}
			if (this.State != -1)
			{
				return;
			}
			if (!this.Success)
			{
				if (this.Answered)
				{
					CommConversation.commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64u) + " *****", this);
				}
				this.SendResult(CommConversation.CommResult.Indeterminate);
			}
		}

		/// <summary>
		/// Earthing request for a catenary group. It has the same shape as the possession request:
		/// allowed 3 → 4 gives Allow, and denied 5 → 6 gives Deny.
		/// </summary>
		private void F_EngineeringManagerRequestsCatenaryEarthing()
		{
			switch (this.State)
			{
			case 1:
				CommConversation.commSystem.RequestButton("Introduction", 2, this);
				return;
			case 2:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "WorkerRequestingEarthingOfGroup", this);
				CommConversation.commSystem.RequestButton("DispatcherResponseToEarthingAllowed", 3, this);
				CommConversation.commSystem.RequestButton("DispatcherResponseToEarthingDenial", 5, this);
				return;
			case 3:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "WorkerRequestingEarthingOfGroupAcceptance", this);
				CommConversation.commSystem.RequestButton("ConfirmMessage", 4, this);
				return;
			case 4:
				this.SendResult(CommConversation.CommResult.Allow);
				CommConversation.commSystem.EndConversation(this);
				return;
			case 5:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "WorkerRequestingEarthingOfGroupWillContactAgain", this);
				CommConversation.commSystem.RequestButton("ConfirmMessage", 6, this);
				return;
			case 6:
				this.SendResult(CommConversation.CommResult.Deny);
				CommConversation.commSystem.EndConversation(this);
				return;
			}
			if (this.State != -1)
			{
				return;
			}
			if (!this.Success)
			{
				if (this.Answered)
				{
					CommConversation.commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64u) + " *****", this);
				}
				this.SendResult(CommConversation.CommResult.Indeterminate);
			}
		}

		/// <summary>
		/// Ending an earthing is a linear path to Ack.
		/// </summary>
		private void F_EngineeringManagerEndsCatenaryEarthing()
		{
			switch (this.State)
			{
			case 1:
				CommConversation.commSystem.RequestButton("Introduction", 2, this);
				return;
			case 2:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "WorkerEndsEarthing", this);
				CommConversation.commSystem.RequestButton("DispatcherEndsEarthing", 3, this);
				return;
			case 3:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "WorkerEndsEarthingFinish", this);
				CommConversation.commSystem.RequestButton("ConfirmMessage", 4, this);
				return;
			case 4:
				// In this handler EndConversation runs before SendResult, the opposite order from
				// the other handlers.
				CommConversation.commSystem.EndConversation(this);
				this.SendResult(CommConversation.CommResult.Ack);
				return;
			}
			if (this.State != -1)
			{
				return;
			}
			if (!this.Success)
			{
				if (this.Answered)
				{
					CommConversation.commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64u) + " *****", this);
				}
				this.SendResult(CommConversation.CommResult.Indeterminate);
			}
		}

		/// <summary>
		/// Manager complains about the catenary. Admitting fault floats a closing line and, after
		/// confirmation, gives Ack. Denying fault jumps to state 5 and ends with Cancel without any
		/// further line from the manager.
		/// </summary>
		private void F_EngineeringManagerComplains()
		{
			switch (this.State)
			{
			case 1:
				CommConversation.commSystem.RequestButton("Introduction", 2, this);
				return;
			case 2:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "WorkerCatenaryComplains", this);
				CommConversation.commSystem.RequestButton("DispatcherWorkerCatenaryComplains_AtFault", 3, this);
				CommConversation.commSystem.RequestButton("DispatcherWorkerCatenaryComplains_NotAtFault", 5, this);
				return;
			case 3:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "WorkerEndsComplaintNicely", this);
				CommConversation.commSystem.RequestButton("ConfirmMessage", 4, this);
				return;
			case 4:
				this.SendResult(CommConversation.CommResult.Ack);
				CommConversation.commSystem.EndConversation(this);
				return;
			case 5:
				this.SendResult(CommConversation.CommResult.Cancel);
				CommConversation.commSystem.EndConversation(this);
				return;
			}
			if (this.State != -1)
			{
				return;
			}
			if (!this.Success)
			{
				if (this.Answered)
				{
					CommConversation.commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64u) + " *****", this);
				}
				this.SendResult(CommConversation.CommResult.Indeterminate);
			}
		}

		/// <summary>
		/// Driver reports power is back. "Continue" goes 3 → 4 and reports Allow. "Must wait" goes
		/// 5 → 6 and reports Deny.
		/// </summary>
		private void F_TrainCallsInAsThereIsPowerAgain()
		{
			switch (this.State)
			{
			case 1:
				CommConversation.commSystem.RequestButton("Introduction", 2, this);
				return;
			case 2:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "DriverWantsToContinueAsThereIsPowerAgain", this);
				CommConversation.commSystem.RequestButton("DispatcherAcknowledgesPowerAgain", 3, this);
				CommConversation.commSystem.RequestButton("DispatcherAcknowledgesPowerButMustWait", 5, this);
				return;
			case 3:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "DriverPowerContinues", this);
				CommConversation.commSystem.RequestButton("ConfirmMessage", 4, this);
				return;
			case 4:
				this.SendResult(CommConversation.CommResult.Allow);
				CommConversation.commSystem.EndConversation(this);
				return;
			case 5:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "DriverPowerWillWait", this);
				CommConversation.commSystem.RequestButton("ConfirmMessage", 6, this);
				return;
			case 6:
				this.SendResult(CommConversation.CommResult.Deny);
				CommConversation.commSystem.EndConversation(this);
				return;
			}
			if (this.State != -1)
			{
				return;
			}
			if (!this.Success)
			{
				if (this.Answered)
				{
					CommConversation.commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64u) + " *****", this);
				}
				this.SendResult(CommConversation.CommResult.Indeterminate);
			}
		}

		/// <summary>
		/// Driver reports the train went the wrong way. The path is linear and ends with Ack.
		/// </summary>
		private void F_TrainSendInWrongDirection()
		{
			switch (this.State)
			{
			case 1:
				CommConversation.commSystem.RequestButton("Introduction", 2, this);
				return;
			case 2:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "DriverCallsWentWrongDirection", this);
				CommConversation.commSystem.RequestButton("DispatcherResponseWrongDirection", 3, this);
				return;
			case 3:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "DriverResponseToWrongDirection", this);
				CommConversation.commSystem.RequestButton("ConfirmMessage", 4, this);
				return;
			case 4:
				this.SendResult(CommConversation.CommResult.Ack);
				CommConversation.commSystem.EndConversation(this);
				return;
			}
			if (this.State != -1)
			{
				return;
			}
			if (!this.Success)
			{
				if (this.Answered)
				{
					CommConversation.commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64u) + " *****", this);
				}
				this.SendResult(CommConversation.CommResult.Indeterminate);
			}
		}

		/// <summary>
		/// Dispatcher-initiated call to a stack. State 1 builds a menu from the stack's current
		/// situation. The branches then request that spawning stops or resumes (2, 3), offer a
		/// train into the stack (6), cancel the accepted train (9), accept a train offered by the
		/// stack (10), abort (13) or request a helper (14, 17). Each branch ends through
		/// EndOutGoingConversation with its own result.
		/// </summary>
		[System.Obsolete("To Be Replaced with DispatcherCallsNetworkStack")]
		private void F_DispatcherCallsStack()
		{
			switch (this.State)
			{
			// This is the dispatcher's own outgoing call, so there is no Introduction button. The
			// stack's introduction floats after the Delay, and the whole menu is offered in the
			// same pass.
			case 1:
			{
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "IntroductionStack", this);
				// The offer toggles against the current setting. While spawning is enabled the
				// dispatcher can ask for no trains (state 2, result Wait), and while it is
				// disabled the dispatcher can ask for trains again (state 3, result Proceed).
				if (!this.Stack.Spawn.SpawningDisabled)
				{
					CommConversation.commSystem.RequestButton("DispatcherRequestStackNoTrains", 2, this);
				}
				else
				{
					CommConversation.commSystem.RequestButton("DispatcherRequestStackSendTrains", 3, this);
				}
				RenviRen.Vehicles.Consist acceptedTrain = this.Stack.GetAcceptedTrain();
				// Trains to send into the stack are offered only when its access is not reserved,
				// it has no accepted train and it is not expecting one, so at most one inbound
				// train is arranged at a time.
				if (this.Stack.Access.Reserved == null && acceptedTrain == null && !this.stack.ExpectingTrain)
				{
					// OfferableTrainDirection is converted with Consist.Sig2Veh before the lookup.
					// The candidates are kept in AltTrains.
					this.AltTrains = this.simulation.consistList.GetOfferableTrainsGoing(Consist.Sig2Veh(this.OfferableTrainDirection), this.OfferableTrainHeadedTowards);
					foreach (RenviRen.Vehicles.Consist current in this.AltTrains)
					{
						if (acceptedTrain != current)
						{
							// The array pairs a macro name with its value, here TRAIN and the
							// consist ID. Each button also carries its consist, and states 6 and
							// 10 then act on SelectedTrain.
							string[] array = new string[]
							{
								"TRAIN",
								current.ID
							};
							CommConversation.commSystem.RequestMacroButton("DispatcherRequestSendTrain", array, 6, this, current);
						}
					}
				}
				// An accepted train can only be cancelled, and it leads to state 9.
				if (acceptedTrain != null)
				{
					string[] array2 = new string[]
					{
						"TRAIN",
						acceptedTrain.ID
					};
					CommConversation.commSystem.RequestMacroButton("DispatcherRequestCancelTrain", array2, 9, this, acceptedTrain);
				}
				// One offer button is added per waiting train, all leading to state 10 with their
				// own consist.
				List<RenviRen.Vehicles.Consist> waitingTrains = this.Stack.GetWaitingTrains();
				for (int j = 0; j < waitingTrains.Count; j++)
				{
					string[] array3 = new string[]
					{
						"TRAIN",
						waitingTrains[j].ID
					};
					CommConversation.commSystem.RequestMacroButton("DispatcherRequestStackOffer", array3, 10, this, waitingTrains[j]);
				}
				// The cancel button is always offered and ends the call with Abort.
				CommConversation.commSystem.RequestCancelButton(13, this);
				// The helper option appears only when the stack lists at least one helper.
				// Checked-out helpers are filtered later, in state 14.
				if (this.Stack.Helpers.Count > 0)
				{
					CommConversation.commSystem.RequestButton("DispatcherAsksForHelper", 14, this);
				}
				return;
			}
			case 2:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "DispatcherRequestStackNoTrainsResponse", this);
				CommConversation.commSystem.RequestButton("ConfirmMessage", 4, this);
				return;
			case 3:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "DispatcherRequestStackSendTrainsResponse", this);
				CommConversation.commSystem.RequestButton("ConfirmMessage", 5, this);
				return;
			case 4:
				this.SendResult(CommConversation.CommResult.Wait);
				CommConversation.commSystem.EndOutGoingConversation(this);
				return;
			case 5:
				this.SendResult(CommConversation.CommResult.Proceed);
				CommConversation.commSystem.EndOutGoingConversation(this);
				return;
			// Decides whether the stack takes SelectedTrain. Acceptance reserves a track and the
			// access at once, before the dispatcher's confirmation, and leads to 7 (Allow). Every
			// refusal leads to 8 (Deny).
			case 6:
			{
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				// If the access is already reserved, the request is refused without looking at
				// tracks or traction.
				if (!this.Stack.Access.IsReserved)
				{
					// An electric train needs a catenary track. For example, an electric train at
					// a stack with catenary whose catenary tracks are all taken gets the ordinary
					// denial, and the same train at a stack without catenary gets the incompatible
					// denial.
					if (this.SelectedTrain.Vehicles.IsElectricTrain)
					{
						if (this.Stack.HasCatenaryTrackAvailable && this.Stack.CanAcceptTrain)
						{
							int catenaryTrack = this.Stack.GetTrack(true);
							// Both the chosen track and the access are reserved for the same
							// consist. That later blocks further offers in state 1 and further
							// acceptances here.
							this.Stack[catenaryTrack].Reserved = this.SelectedTrain;
							this.Stack.Access.Reserved = this.SelectedTrain;
							// TRAIN is set before each FloatBit, so the floated text has the
							// selected train's ID available.
							this.macros["TRAIN"] = this.SelectedTrain.ID;
							CommConversation.commSystem.FloatBit(this.thisName, "DispatcherRequestSendTrainAllowed", this);
							CommConversation.commSystem.RequestButton("ConfirmMessage", 7, this);
							return;
						}
						if (this.Stack.HasCatenary)
						{
							this.macros["TRAIN"] = this.SelectedTrain.ID;
							CommConversation.commSystem.FloatBit(this.thisName, "DispatcherRequestSendTrainDenied", this);
							CommConversation.commSystem.RequestButton("DispatcherRequestStackDeniedConfirm", 8, this);
							return;
						}
						// This point is reached only when the stack has no catenary at all, so the
						// electric train cannot be placed there.
						this.macros["TRAIN"] = this.SelectedTrain.ID;
						CommConversation.commSystem.FloatBit(this.thisName, "DispatcherRequestSendTrainDeniedIncompatible", this);
						CommConversation.commSystem.RequestButton("DispatcherRequestStackDeniedConfirmIncompatible", 8, this);
						return;
					}
					// Non-electric trains need any free track, GetTrack(false), together with
					// CanAcceptTrain.
					if (this.Stack.HasTrackAvailable && this.Stack.CanAcceptTrain)
					{
						int track = this.Stack.GetTrack(false);
						this.Stack[track].Reserved = this.SelectedTrain;
						this.Stack.Access.Reserved = this.SelectedTrain;
						this.macros["TRAIN"] = this.SelectedTrain.ID;
						CommConversation.commSystem.FloatBit(this.thisName, "DispatcherRequestSendTrainAllowed", this);
						CommConversation.commSystem.RequestButton("ConfirmMessage", 7, this);
						return;
					}
					this.macros["TRAIN"] = this.SelectedTrain.ID;
					CommConversation.commSystem.FloatBit(this.thisName, "DispatcherRequestSendTrainDenied", this);
					CommConversation.commSystem.RequestButton("DispatcherRequestStackDeniedConfirm", 8, this);
					return;
				}
				else
				{
					// Refusal because the access is reserved uses the same text and confirmation
					// as a refusal for lack of space.
					this.macros["TRAIN"] = this.SelectedTrain.ID;
					CommConversation.commSystem.FloatBit(this.thisName, "DispatcherRequestSendTrainDenied", this);
					CommConversation.commSystem.RequestButton("DispatcherRequestStackDeniedConfirm", 8, this);
				}
				return;
			}
			case 7:
				this.SendResult(CommConversation.CommResult.Allow);
				CommConversation.commSystem.EndOutGoingConversation(this);
				return;
			case 8:
				this.SendResult(CommConversation.CommResult.Deny);
				CommConversation.commSystem.EndOutGoingConversation(this);
				return;
			// The stack acknowledges the cancellation and the call ends with Ack. No reservation
			// is changed in this step.
			case 9:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "StackAckCancelTrain", this);
				this.SendResult(CommConversation.CommResult.Ack);
				CommConversation.commSystem.EndOutGoingConversation(this);
				return;
			// The stack's readiness, CanOfferTrain, decides between Offer (via 11) and NoOffer
			// (via 12).
			case 10:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				this.macros["TRAIN"] = this.SelectedTrain.ID;
				if (this.Stack.CanOfferTrain)
				{
					CommConversation.commSystem.FloatBit(this.thisName, "StackAllowsSendingTrain", this);
					CommConversation.commSystem.RequestButton("ConfirmMessage", 11, this);
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "StackDeniesSendingTrain", this);
				CommConversation.commSystem.RequestButton("DispatcherRequestStackDeniedConfirm", 12, this);
				return;
			case 11:
				this.SendResult(CommConversation.CommResult.Offer);
				CommConversation.commSystem.EndOutGoingConversation(this);
				return;
			case 12:
				this.SendResult(CommConversation.CommResult.NoOffer);
				CommConversation.commSystem.EndOutGoingConversation(this);
				return;
			// Chosen from the always-present cancel button in state 1.
			case 13:
				this.SendResult(CommConversation.CommResult.Abort);
				CommConversation.commSystem.EndOutGoingConversation(this);
				return;
			// Lists the helpers that are not checked out, each as a button leading to state 17
			// with that helper. If all are checked out, only the question is floated and no button
			// is offered.
			case 14:
			{
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "StackAsksWhichHelperTrain", this);
				foreach (StackHelper current2 in this.Stack.Helpers)
				{
					if (!current2.checkedOut)
					{
						string[] array4 = new string[]
						{
							"HELPER",
							current2.SpareTrainDescription
						};
						CommConversation.commSystem.RequestMacroButton("DispatcherRequestHelperTrain", array4, 17, this, current2);
					}
				}
				return;
			}
			case 15:
				this.SendResult(CommConversation.CommResult.HelperRefused);
				CommConversation.commSystem.EndOutGoingConversation(this);
				return;
			// HelperSent is reported and the call ended before SpawnHelper places the helper at
			// this stack.
			case 16:
				this.SendResult(CommConversation.CommResult.HelperSent);
				CommConversation.commSystem.EndOutGoingConversation(this);
				this.simulation.schedule.SpawnHelper(this.SelectedHelper, this.Stack);
				return;
			// State 17 has no Delay, so the stack's answer appears as soon as a helper is picked.
			case 17:
			{
				this.macros["HELPER"] = this.SelectedHelper.SpareTrainDescription;
				bool flag = this.simulation.DetermineAvailability(this.SelectedHelper);
				// Both conditions must hold: the simulation must report the helper available, and
				// the stack must have room for the helper's traction type, looked up from its
				// consist template.
				if (flag && this.CanSpawnHelper(this.simulation.consistTemplates[this.SelectedHelper.ConsistTemplate].IsElectricTrain))
				{
					CommConversation.commSystem.FloatBit(this.thisName, "StackAllowsHelperTrain", this);
					CommConversation.commSystem.RequestButton("ConfirmMessage", 16, this);
					return;
				}
				// On refusal the only reply is to try again later, which ends with HelperRefused.
				CommConversation.commSystem.FloatBit(this.thisName, "StackDeniesHelperTrain", this);
				CommConversation.commSystem.RequestButton("DispatcherWillReattemptLater", 15, this);
				return;
			}
			}
			if (this.State != -1)
			{
				return;
			}
			if (!this.Success)
			{
				if (this.Answered)
				{
					CommConversation.commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64u) + " *****", this);
				}
				// Unlike the other handlers, the unfinished stack call is also closed here with
				// EndOutGoingConversation before Indeterminate is reported.
				CommConversation.commSystem.EndOutGoingConversation(this);
				this.SendResult(CommConversation.CommResult.Indeterminate);
			}
		}

		/// <summary>
		/// Driver reports no catenary power. Acknowledging it leads to state 3, which ends with
		/// Ack.
		/// </summary>
		private void F_TrainComplainsAboutNoCatenaryPower()
		{
			switch (this.State)
			{
			case 1:
				CommConversation.commSystem.RequestButton("Introduction", 2, this);
				return;
			case 2:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "DriverNotifiesNoPower", this);
				CommConversation.commSystem.RequestButton("DispatcherAcknowledgeNoPower", 3, this);
				return;
			case 3:
				// The Ack and the end of the conversation happen on the first pass through state 3
				// whether or not Delay has elapsed. The closing line floats only if Delay already
				// returns true on that pass.
				if (this.Delay(3000, 1000))
				{
					CommConversation.commSystem.FloatBit(this.thisName, "DriverConfirmsNoPower", this);
				}
				this.SendResult(CommConversation.CommResult.Ack);
				CommConversation.commSystem.EndConversation(this);
				return;
			}
			if (this.State != -1)
			{
				return;
			}
			if (!this.Success)
			{
				if (this.Answered)
				{
					CommConversation.commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64u) + " *****", this);
				}
				this.SendResult(CommConversation.CommResult.Indeterminate);
			}
		}

		/// <summary>
		/// Driver calls in to shunt. The text key depends on the TYPEOFCOMMTEXT macro, and state 3
		/// ends with Ack the same way as in the no-power handler.
		/// </summary>
		private void F_TrainCallsInForShunting()
		{
			switch (this.State)
			{
			case 1:
				CommConversation.commSystem.RequestButton("Introduction", 2, this);
				return;
			case 2:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				// The key is built by suffixing the macro value. For example, a TYPEOFCOMMTEXT of
				// "2" floats the text stored under "ShuntRequestType2".
				string text = "ShuntRequestType";
				text += this.macros["TYPEOFCOMMTEXT"];
				CommConversation.commSystem.FloatBit(this.thisName, text, this);
				CommConversation.commSystem.RequestButton("ShuntRequestConfirm", 3, this);
				return;
			case 3:
				if (this.Delay(3000, 1000))
				{
					CommConversation.commSystem.FloatBit(this.thisName, "ShuntRequestConfirmEnd", this);
				}
				this.SendResult(CommConversation.CommResult.Ack);
				CommConversation.commSystem.EndConversation(this);
				return;
			}
			if (this.State != -1)
			{
				return;
			}
			if (!this.Success)
			{
				if (this.Answered)
				{
					CommConversation.commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64u) + " *****", this);
				}
				this.SendResult(CommConversation.CommResult.Indeterminate);
			}
		}

		/// <summary>
		/// Driver reports the train does not fit the platform. There are two dispatcher
		/// confirmations, then an Ack.
		/// </summary>
		private void F_TrainCallsInForDoesNotFitAtPlatform()
		{
			switch (this.State)
			{
			case 1:
				CommConversation.commSystem.RequestButton("Introduction", 2, this);
				return;
			case 2:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "InformAboutPlatformTooShort", this);
				CommConversation.commSystem.RequestButton("InformAboutPlatformTooShortConfirm", 3, this);
				return;
			case 3:
				if (!this.Delay(3000, 1000))
				{
					return;
				}
				CommConversation.commSystem.FloatBit(this.thisName, "InformAboutPlatformTooShortNext", this);
				CommConversation.commSystem.RequestButton("InformAboutPlatformTooShortConfirmOut", 4, this);
				return;
			case 4:
				// As in the other handlers with this pattern, the result is sent on the first pass
				// through state 4. The final line appears only if Delay has already elapsed.
				if (this.Delay(3000, 1000))
				{
					CommConversation.commSystem.FloatBit(this.thisName, "InformAboutPlatformTooShortConfirmedOut", this);
				}
				this.SendResult(CommConversation.CommResult.Ack);
				CommConversation.commSystem.EndConversation(this);
				return;
			}
			if (this.State != -1)
			{
				return;
			}
			if (!this.Success)
			{
				if (this.Answered)
				{
					CommConversation.commSystem.FloatMsg("     ***** " + this.simulation.Loc.Get(64u) + " *****", this);
				}
				this.SendResult(CommConversation.CommResult.Indeterminate);
			}
		}

		/// <summary>
		/// Returns true only when the stack has a free track of the needed kind, its spawn point is
		/// not occupied and spawning is not disabled. For example, an electric helper with a free
		/// catenary track but an occupied spawn gives false.
		/// </summary>
		private bool CanSpawnHelper(bool isElectric)
		{
			bool result = true;
			if (isElectric)
			{
				if (!this.Stack.HasCatenaryTrackAvailable)
				{
					result = false;
				}
			}
			else if (!this.Stack.HasTrackAvailable)
			{
				result = false;
			}
			// These checks apply to both traction types and can only clear the result, never set
			// it again.
			if (this.Stack.Spawn.Occupied)
			{
				result = false;
			}
			if (this.Stack.Spawn.SpawningDisabled)
			{
				result = false;
			}
			return result;
		}

		public RenviRen.Vehicles.Consist CalledTrain
		{
			get
			{
				return this.calledTrain;
			}
			set
			{
				this.calledTrain = value;
			}
		}

		/// <summary>
		/// Recomputed on every read by looking up the network stack whose name is stored in Tag.
		/// The cast means Tag must hold a string or null.
		/// </summary>
		public RenviRen.Infrastructure.NetworkStack CalledStack
		{
			get
			{
				return this.simulation.NetworkStackStackWithName((string)this.Tag);
			}
		}

		public RenviRen.Interlocking.AIDispatcher CalledAIDispatcher
		{
			get
			{
				return this.calledAIDispatcher;
			}
			set
			{
				this.calledAIDispatcher = value;
			}
		}
	}
}
