/*
 * Runs the scripted exchanges of a CommConversation as a set of state machines, one private method
 * per conversation kind, each switching on the shared State field. State 0 does nothing, state 1
 * usually opens the exchange, and -1 reports failure; most later states are reached through
 * buttons offered via commSystem, each tied to the state number passed with it, while a few steps
 * set State directly. Delay calls gate the replies, so a step does no work until Delay returns
 * true. The network stack handlers share SelectedTrain, SelectedTrack, the access track and the
 * macros table, which they use to pick and register an arrival track and to fill names into the
 * floated messages. Other handlers hold or release trains and enable or disable tracks on an AI
 * dispatcher, or turn an operator call into a train call.
 */
using System.Linq;

using Common.Helpers;

using RenviRen.GamePlay;
using RenviRen.Infrastructure;
using RenviRen.Interlocking;
using RenviRen.MovementOrders;
using RenviRen.Simulation;
using RenviRen.TimeTable;
using RenviRen.Vehicles;

namespace RenviRen.Comm {
    public partial class CommConversation {
        #region Event Handling
        /// <summary>
        /// Handles a train reaching a network stack without being announced. The dispatcher either
        /// lies, which costs salary and then goes on to the track search, or admits a mistake and
        /// goes straight to it. The search result decides whether the train is allowed or denied.
        /// </summary>
        private void F_NetworkStackComplainUnannounced() {
            switch(State) {
                case 0: // Do Nothing
                    break;

                // Only the Introduction button is offered here; pressing it leads to state 2,
                // where the complaint is made.
                case 1: // Call Intro Button
                    commSystem.RequestButton("Introduction", 2, this);
                    break;

                case 2: // Complain
                    // Both answers end in the track search, but the liar answer passes through
                    // state 3 first so the salary penalty is applied once before the search runs.
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, "NetworkStack_Unannounced_Initial", this);
                        commSystem.RequestButton("NetworkStack_Unannounced_ResponseLiar", 3, this);
                        commSystem.RequestButton("NetworkStack_Unannounced_ResponseMistake", 4, this);
                    }
                    break;

                case 3: // Lied
                    // The penalty is applied and State is set to 4 in the same step, so the search
                    // runs on the next call without any further button.
                    simulation.salary.Update(Salary.SalaryValues.DispatcherWasVeryRude);
                    State = 4;
                    break;

                case 4: // Locate location/track, register arrival
                    // The search prefers a track named by the train's current order, then the
                    // timetable entry, and only falls back to the train's own properties when the
                    // stack expects no such train.
                    NetworkStack S = CalledStack;

                    // Is there a requested entry?
                    Track Requested = null;
                    // CurrentOrders is read through First.Value, so the count check keeps an empty
                    // order list from reaching First; only a TargetOrder at the head is used, any
                    // other order leaves Requested null.
                    if(SelectedTrain.CurrentOrders.Count > 0
                        && SelectedTrain.CurrentOrders.First.Value is TargetOrder) {
                        var CurrentOrder = SelectedTrain.CurrentOrders.First.Value as TargetOrder;
                        Requested =
                            CurrentOrder.GetFirstTarget(S);
                    }

                    // Is there a time entry?
                    TimeTableItem TimeTableItem;
                    int TimeOffset = 0;
                    bool IncompatibleCatenary = false;
                    // When the stack has a timetable entry for this train, the search is driven by
                    // that entry's train ID and time offset, but only after the catenary check
                    // passes.
                    if(S.ExpectsTrain(SelectedTrain.ID, out TimeTableItem, out TimeOffset)) {
                        // First - Match Catenary
                        bool NeedCatenary;
                        // NeedCatenary is filled by MeetsCatenaryReqs and passed on to
                        // FindBestTrack, so the chosen track matches the timetabled catenary
                        // requirement.
                        bool MeetsCatenary = S.MeetsCatenaryReqs(TimeTableItem, out NeedCatenary);
                        if(MeetsCatenary) {
                            // Search
                            SelectedTrack = S.FindBestTrack(TimeTableItem.Train_ID, TimeOffset,
                                NeedCatenary, Requested, out selectedAccessTrack);
                        } else {
                            // A catenary mismatch skips the search entirely and is remembered here
                            // so that state 6 can give the specific refusal instead of the general
                            // one.
                            IncompatibleCatenary = true;
                        }
                    } else {
                        // Search
                        SelectedTrack = S.FindBestTrack(
                            SelectedTrain.ID, SelectedTrain.Length,
                            SelectedTrain.Vehicles.IsElectricTrain, null, out selectedAccessTrack);
                    }

                    // Register
                    if(SelectedTrack != null)
                        S.RegisterArrivingTrain(SelectedTrain, SelectedTrack);

                    // Respond, or complain about incompatibility
                    State = IncompatibleCatenary ? 6 : 5;

                    break;

                case 5: // Respond

                    // Until the delay returns true the step leaves through this break and is
                    // retried on the next call.
                    if(!Delay(6000, 2000)) {
                        break;
                    }

                    if(SelectedTrack != null) {
                        // The TRACK macro is set before the message floats so the acceptance text
                        // can name the chosen track by its FriendlyName.
                        macros["TRACK"] = SelectedTrack.FriendlyName;

                        commSystem.FloatBit(thisName, "NetworkStack_Unannounced_SolutionAccept", this);
                        commSystem.RequestButton("NetworkStack_Unannounced_SolutionAcceptResponse", 8, this);
                    } else {
                        commSystem.FloatBit(thisName, "NetworkStack_Unannounced_SolutionDeny", this);
                        commSystem.RequestButton("NetworkStack_Unannounced_SolutionDenyResponse", 7, this);
                    }
                    break;
                case 6: // Complain Incompatibility

                    if(!Delay(3000, 1000)) {
                        break;
                    }

                    // The no-catenary refusal shares state 7 with the plain refusal, so both end
                    // with a Deny result.
                    commSystem.FloatBit(thisName, "NetworkStack_Unannounced_SolutionDenyNoCatenary", this);
                    commSystem.RequestButton("NetworkStack_Unannounced_SolutionDenyNoCatenaryResponse", 7, this);

                    break;

                case 7: // Ret Deny
                    // Terminal step: the result is sent before the conversation is ended.
                    SendResult(CommResult.Deny);
                    commSystem.EndConversation(this);
                    break;

                case 8: // Ret Allow
                    SendResult(CommResult.Allow);
                    commSystem.EndConversation(this);
                    break;

                // Failure path: runs only when the conversation did not succeed. The localized
                // string with index 64 is floated between asterisks only if the call was answered,
                // but the Indeterminate result is sent in either case.
                case -1: // Failed
                    if(!Success) {
                        if(Answered)
                            commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);

                        SendResult(CommResult.Indeterminate);
                    }
                    break;
            }
        }
        /// <summary>
        /// Outgoing call from the dispatcher to a network stack. The dispatcher can cancel a train
        /// the stack has already accepted, offer a train travelling towards it, or hang up. Every
        /// ending uses EndOutGoingConversation.
        /// </summary>
        private void F_DispatcherCallsNetworkStack() {
            switch(State) {
                case 0: // Do nothing
                    break;
                case 1: // Call Intro Button
                    // The menu is built only once the delay allows it, and every button carries
                    // the consist it refers to, presumably so the later states can read it back as
                    // SelectedTrain.
                    if(Delay(3000, 1000)) {
                        // Respond
                        var S = CalledStack;

                        commSystem.FloatBit(thisName, "IntroductionStack", this);

                        // AcceptedTrains is keyed by train ID; each key is resolved to its Consist
                        // so the cancel button can name it and lead to state 9.
                        foreach(var T in S.AcceptedTrains) {
                            Consist C = simulation.consistList.WithTrainID(T.Key);
                            string[] args = new string[] { "TRAIN", C.ID };
                            commSystem.RequestMacroButton("DispatcherRequestCancelTrain", args, 9, this, C);
                        }

                        // Transfer Offerings
                        var Offerables = simulation.consistList.GetOfferableTrains(
                            Consist.Opposite(S.Direction)
                        );

                        foreach(var Offer in Offerables) {
                            // A train already accepted by the stack gets only the cancel button
                            // above, never a second offer button.
                            if(!S.AcceptedTrains.ContainsKey(Offer.ID)) {
                                string[] args = new string[] { "TRAIN", Offer.ID };
                                commSystem.RequestMacroButton("NetworkStack_OfferToStack", args, 2, this, Offer);
                            }
                        }

                        // Cancel Request
                        commSystem.RequestCancelButton(13, this);
                    }
                    break;

                case 2: // Transfer Function
                    if(Delay(5000, 1000)) {
                        // The TRAIN key is created first if missing, then overwritten with the
                        // offered train's ID so the reply text can name it.
                        if(!macros.ContainsKey("TRAIN")) {
                            macros.Add("TRAIN", "");
                        }
                        macros["TRAIN"] = SelectedTrain.ID;

                        Track Requested = null;
                        var S = CalledStack;
                        // Same track search as in the unannounced case: a TargetOrder at the head
                        // of the orders supplies the requested track, and a timetable entry, if
                        // any, drives the search.
                        if(SelectedTrain.CurrentOrders.Count > 0
                            && SelectedTrain.CurrentOrders.First.Value is TargetOrder) {
                            var CurrentOrder = SelectedTrain.CurrentOrders.First.Value as TargetOrder;
                            Requested =
                                CurrentOrder.GetFirstTarget(S);
                        }

                        TimeTableItem TimeTableItem;
                        int TimeOffset = 0;
                        if(S.ExpectsTrain(SelectedTrain.ID, out TimeTableItem, out TimeOffset)) {
                            // First - Match Catenary
                            bool NeedCatenary;
                            bool MeetsCatenary = S.MeetsCatenaryReqs(TimeTableItem, out NeedCatenary);
                            if(MeetsCatenary) {
                                // Search
                                SelectedTrack = S.FindBestTrack(TimeTableItem.Train_ID, TimeOffset,
                                    NeedCatenary, Requested, out selectedAccessTrack);
                            }else {
                                // Barf
                                commSystem.FloatBit(thisName, "NetworkStack_OfferToStack_DeniedIncompatible", this);
                                commSystem.RequestButton("NetworkStack_OfferToStack_DeniedConfirmIncompatible", 8, this);
                            }
                        } else {
                            // Search
                            SelectedTrack = S.FindBestTrack(
                                SelectedTrain.ID, SelectedTrain.Length,
                                SelectedTrain.Vehicles.IsElectricTrain, null, out selectedAccessTrack);
                        }

                        // The access track name is stored only when one was found, so ACCESS keeps
                        // its earlier value otherwise.
                        if(SelectedAccessTrack != null) {
                            macros["ACCESS"] = SelectedAccessTrack.FriendlyName;
                        }
                        // Registration needs both a track and an access track. Example: a track
                        // found but no access track leaves the train unregistered, and state 3
                        // then floats StackDeny.
                        if((SelectedTrack != null) && (SelectedAccessTrack != null)) {
                            S.RegisterArrivingTrain(SelectedTrain, SelectedTrack);
                        }

                        // State is set directly to 3, so the reply follows on a later call without
                        // a button.
                        State = 3;
                    }
                    break;

                case 3: // Respond
                    if(Delay(1000, 500)) {
                        // Same test as the registration above, so the allowed message is shown
                        // only for a registered train; the allowed message's button leads to 4
                        // (Proceed), the denial's to 8 (Deny).
                        if((SelectedTrack != null) && (SelectedAccessTrack != null)) {
                            commSystem.FloatBit(thisName, "DispatcherRequestSendTrainAllowed", this);
                            commSystem.RequestButton("ConfirmMessage", 4, this);
                        } else {
                            commSystem.FloatBit(thisName, "StackDeny", this);
                            commSystem.RequestButton("DispatcherRequestStackDeniedConfirm", 8, this);
                        }
                    }
                    break;
                case 4: // Transfer success
                    SendResult(CommResult.Proceed);
                    commSystem.EndOutGoingConversation(this);
                    break;
                case 8: // Transfer Fail
                    SendResult(CommResult.Deny);
                    commSystem.EndOutGoingConversation(this);
                    break;

                // Cancelling an accepted train: the train is registered against a null track at
                // the called stack, the stack's acknowledgement is floated, and the conversation
                // ends with Ack.
                case 9:
                    if(Delay(3000, 1000)) {
                        // TRAIN is refreshed from SelectedTrain before the message so the
                        // acknowledgement names the train being cancelled.
                        macros["TRAIN"] = SelectedTrain.ID;
                        CalledStack.RegisterArrivingTrain(SelectedTrain, null);
                        commSystem.FloatBit(thisName, "StackAckCancelTrain", this);
                        SendResult(CommResult.Ack);
                        commSystem.EndOutGoingConversation(this);
                    }
                    break;

                case 13: // Cancel
                    SendResult(CommResult.Abort);
                    commSystem.EndOutGoingConversation(this);
                    break;

                // Failure for an outgoing call: the conversation is ended with
                // EndOutGoingConversation before the Indeterminate result is sent, unlike the
                // incoming handlers, which only send the result.
                case -1: // Failed
                    if(!Success) {
                        if(Answered)
                            commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);

                        commSystem.EndOutGoingConversation(this);
                        SendResult(CommResult.Indeterminate);
                    }
                    break;
            }
        }

        /// <summary>
        /// An AI dispatcher announces an arriving train; the player acknowledges with one button
        /// and the exchange ends with Ack.
        /// </summary>
        private void F_AIDispatcherNotifiesArrivingTrain() {
            switch(State) {
                case 0: // Do nothing
                    break;
                case 1: // Call Intro Button
                    commSystem.RequestButton("Introduction", 2, this);
                    break;
                case 2: // Respond
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, "AIDispatcherNotifiesArrivingTrain_Initial", this);
                        commSystem.RequestButton("AIDispatcherNotifiesArrivingTrain_Repeat", 3, this);
                    }
                    break;
                case 3:
                    // Reached through the Repeat button; the closing message floats and the result
                    // is sent in the same step, with no further delay.
                    commSystem.FloatBit(thisName, "AIDispatcherNotifiesArrivingTrain_Complete", this);
                    SendResult(CommResult.Ack);
                    commSystem.EndConversation(this);
                    break;
                case -1: // Failed
                    if(!Success) {
                        if(Answered)
                            commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);

                        SendResult(CommResult.Indeterminate);
                    }
                    break;
            }
        }
        /// <summary>
        /// An AI dispatcher asks for permission; the two buttons map to Allow (state 3) and Deny
        /// (state 4), each returned after a delayed closing message.
        /// </summary>
        private void F_AIDispatcherRequestsPermission() {
            switch(State) {
                case 0: // Do nothing
                    break;
                case 1: // Call Intro Button
                    commSystem.RequestButton("Introduction", 2, this);
                    break;
                case 2: // Respond
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, "AIDispatcherRequestsPermission_Initial", this);
                        commSystem.RequestButton("AIDispatcherRequestsPermission_Allow", 3, this);
                        commSystem.RequestButton("AIDispatcherRequestsPermission_Deny", 4, this);
                    }
                    break;
                case 3:
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, "AIDispatcherRequestsPermission_AllowResponse", this);
                        SendResult(CommResult.Allow);
                        commSystem.EndConversation(this);
                    }
                    break;
                case 4:
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, "AIDispatcherRequestsPermission_DenyResponse", this);
                        SendResult(CommResult.Deny);
                        commSystem.EndConversation(this);
                    }
                    break;
                case -1: // Failed
                    if(!Success) {
                        if(Answered)
                            commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);

                        SendResult(CommResult.Indeterminate);
                    }
                    break;
            }
        }

        /// <summary>
        /// Outgoing call to an AI dispatcher. After the introduction, one button is offered per
        /// train or track that can be acted on, each carrying the object it refers to; the chosen
        /// action is applied, confirmed, and the exchange finishes in state 4 with Complete.
        /// </summary>
        private void F_DispatcherCallsAIDispatcher() {
            switch(State) {
                case 0: // Do Nothing
                    break;

                case 1: // Intro
                    // The cancel button is offered together with the introduction, so the player
                    // can hang up before any options are listed.
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, "IntroductionAIDispatcher", this);
                        commSystem.RequestButton("Introduction", 2, this);
                        commSystem.RequestCancelButton(4, this);
                    }
                    break;

                case 2: // Available Options
                    // Each list of the called dispatcher gets its own button kind and target
                    // state: continuable trains go to 5, trains that can be held back to 3,
                    // resumable trains to 6 and holdable trains to 7.
                    foreach(Consist solvableConsist in CalledAIDispatcher.ContinuableTrains) {
                        commSystem.RequestMacroButton("AIDispatcherContinue",
                            new string[] { 
                                "TRAIN",
                                solvableConsist.ID
                            },
                            5, this, solvableConsist);
                    }
                    foreach(Consist solvableConsist in CalledAIDispatcher.HoldBackableTrains) {
                        commSystem.RequestMacroButton("AIDispatcherHoldBackTrain",
                            new string[] { 
                                "TRAIN",
                                solvableConsist.ID
                            },
                            3, this, solvableConsist);
                    }
                    foreach(Consist solvableConsist in CalledAIDispatcher.ResumableTrains) {
                        commSystem.RequestMacroButton("AIDispatcherResume",
                            new string[] { 
                                "TRAIN",
                                solvableConsist.ID
                            },
                            6, this, solvableConsist);
                    }
                    foreach(Consist solvableConsist in CalledAIDispatcher.HoldableTrains) {
                        commSystem.RequestMacroButton("AIDispatcherHoldTrain",
                            new string[] { 
                                "TRAIN",
                                solvableConsist.ID
                            },
                            7, this, solvableConsist);
                    }
                    // Tracks go to 8 to be enabled or to 9 to be disabled; the TRACK macro fills
                    // each button with the track's FriendlyName.
                    foreach(Track disabledTrack in CalledAIDispatcher.GetDisabledTracks()) {
                        commSystem.RequestMacroButton("AIDispatcherEnableTrack",
                            new string[] { 
                                "TRACK",
                                disabledTrack.FriendlyName
                            },
                            8, this, disabledTrack);
                    }
                    foreach(Track enabledTrack in CalledAIDispatcher.GetEnabledTracks()) {
                        commSystem.RequestMacroButton("AIDispatcherDisableTrack",
                            new string[] { 
                                "TRACK",
                                enabledTrack.FriendlyName
                            },
                            9, this, enabledTrack);
                    }
                    // A cancel button is always added after the options, so an empty menu still
                    // has a way out through state 4.
                    commSystem.RequestCancelButton(4, this);
                    break;

                case 3:
                    // Hold-back: the message is floated and the finish button offered before the
                    // train is added to the dispatcher's held-back set, all in the same step once
                    // the delay passes.
                    if(Delay(3000, 1000)) {
                        // Confirm
                        SetMacro("TRAIN", SelectedTrain.ID);
                        commSystem.FloatBit(thisName, "AIDispatcherHoldBackTrainResponse", this);
                        commSystem.RequestButton("AIDispatcherHoldBackTrainComplete", 4, this);

                        // Action
                        CalledAIDispatcher.AddHeldBackTrain(SelectedTrain.ID);
                    }
                    break;

                // Every action state ends here through its Complete button, as does the cancel
                // button, so the result is Complete whether or not an action was taken.
                case 4: // Finish
                    SendResult(CommResult.Complete);
                    commSystem.EndConversation(this);
                    break;

                case 5:
                    // Continue removes the train from the held-back set; Resume in state 6 makes
                    // the same call, and Hold in state 7 makes the same call as hold-back, so only
                    // the floated messages tell the pairs apart.
                    if(Delay(3000, 1000)) {
                        // Confirm
                        SetMacro("TRAIN", SelectedTrain.ID);
                        commSystem.FloatBit(thisName, "AIDispatcherContinueResponse", this);
                        commSystem.RequestButton("AIDispatcherContinueComplete", 4, this);

                        // Action
                        CalledAIDispatcher.RemoveHeldBackTrain(SelectedTrain.ID);
                    }
                    break;
                case 6:
                    if(Delay(3000, 1000)) {
                        // Confirm
                        SetMacro("TRAIN", SelectedTrain.ID);
                        commSystem.FloatBit(thisName, "AIDispatcherResumeResponse", this);
                        commSystem.RequestButton("AIDispatcherResumeComplete", 4, this);

                        // Action
                        CalledAIDispatcher.RemoveHeldBackTrain(SelectedTrain.ID);
                    }
                    break;
                case 7:
                    if(Delay(3000, 1000)) {
                        // Confirm
                        SetMacro("TRAIN", SelectedTrain.ID);
                        commSystem.FloatBit(thisName, "AIDispatcherHoldTrainResponse", this);
                        commSystem.RequestButton("AIDispatcherHoldTrainComplete", 4, this);

                        // Action
                        CalledAIDispatcher.AddHeldBackTrain(SelectedTrain.ID);
                    }
                    break;

                case 8:
                    // Track actions read SelectedTrack, which must have been set from the track
                    // object the chosen button carried.
                    if(Delay(3000, 1000)) {
                        // Confirm
                        SetMacro("TRACK", SelectedTrack.FriendlyName);
                        commSystem.FloatBit(thisName, "AIDispatcherEnableTrackResponse", this);
                        commSystem.RequestButton("AIDispatcherEnableTrackComplete", 4, this);

                        // Action
                        CalledAIDispatcher.EnableTrack(SelectedTrack);
                    }
                    break;
                case 9:
                    if(Delay(3000, 1000)) {
                        // Confirm
                        SetMacro("TRACK", SelectedTrack.FriendlyName);
                        commSystem.FloatBit(thisName, "AIDispatcherDisableTrackResponse", this);
                        commSystem.RequestButton("AIDispatcherDisableTrackComplete", 4, this);

                        // Action
                        CalledAIDispatcher.DisableTrack(SelectedTrack);
                    }
                    break;
                case -1: // Fail
                    if(!Success) {
                        if(Answered) {
                            commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);
                        }

                        SendResult(CommResult.Indeterminate);
                    }
                    break;
            }
        }

        /// <summary>
        /// Outgoing call to the operator to reach a train. If a driver can be reached, the
        /// conversation turns itself into a dispatcher-to-train call; otherwise the failure is
        /// reported and it ends with Complete.
        /// </summary>
        private void F_OperatorOutgoing() {
            switch(State) {
                case 0: // Do nowt
                    break;

                case 1: // Call
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, "OperatorInitial", this);
                        // The special button, tied to state 2, is where
                        // SelectedOperatorDestination is expected to come from; the extra argument
                        // 1 is passed through as given.
                        commSystem.RequestSpecialButton("OperatorContactTrain", 2, this, 1);
                        commSystem.RequestCancelButton(4, this);
                    }
                    break;
                case 2:
                    if(Delay(3000, 1000)) {
                        // Go
                        commSystem.FloatBit(thisName, "OperatorContactTrainWait", this);

                        // A destination that matches no train yields null and leads to the
                        // contact-failed state 3.
                        CalledTrain = simulation.consistList.WithTrainID(SelectedOperatorDestination);

                        // Check Validity
                        if(CalledTrain == null) {
                            State = 3;
                        } else {
                            // The driver is tried at the train's location first; only if that
                            // fails is the train-radio route tried, on any frequency. Either
                            // success leads to state 5.
                            bool Picked = DriverWillPickupLocation(CalledTrain);

                            if(!Picked) Picked = DriverWillPickUpTelerail(CalledTrain, CommFrequency.Any);

                            State = Picked ? 5 : 3;
                        }
                    }
                    break;

                case 3:
                    // The failure message waits on a longer Delay than the other replies; its
                    // response button leads to 4, which ends with Complete.
                    if(Delay(6000, 1000)) {
                        commSystem.FloatBit(thisName, "OperatorContactFail", this);
                        commSystem.RequestButton("OperatorContactFailResponse", 4, this);
                    }
                    break;
                case 4:
                    SendResult(CommResult.Complete);
                    commSystem.EndConversation(this);
                    break;

                case 5:
                    // The conversation is reused rather than replaced: its type is switched before
                    // AttachFunction is called, and State is reset to 1 so the exchange resumes
                    // from the first step of the new type.
                    Type = ConversationType.DispatcherCallsTrain;
                    AttachFunction();
                    State = 1;
                    // The TRACK macro takes the FriendlyName of the last entry in CalledTrain.On,
                    // and the conversation ID becomes the train's ID before the call result is
                    // connected.
                    macros["TRACK"] = CalledTrain.On.Last.FriendlyName;
                    ID = CalledTrain.ID;
                    commSystem.ConnectTrainCallResult(this);
                    break;

                // Terminal Events
                case -1: // Failed
                    if(!Success) {
                        if(Answered) {
                            commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);
                        }

                        SendResult(CommResult.Indeterminate);
                    }
                    break;
            }
        }

        /// <summary>
        /// A stack reports that a train's target is obstructed; the player answers, the stack
        /// confirms, and the result is always Ack. The next three handlers follow the same steps
        /// with their own message keys.
        /// </summary>
        private void F_VSignal_TargetObstructed() {
            switch(State) {
                case 0: // Nothing
                    break;

                case 1: // Call Intro Button
                    commSystem.RequestButton("Introduction", 2, this);
                    break;

                case 2: // Complain
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, "NetworkStack_TargetObstructed_Initial", this);
                        commSystem.RequestButton("NetworkStack_TargetObstructed_Response", 3, this);
                    }
                    break;

                case 3: // Respond
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, "NetworkStack_TargetObstructed_Confirm", this);
                        commSystem.RequestButton("ConfirmMessage", 4, this);
                    }
                    break;

                // Despite the step's label, the result sent is Ack.
                case 4: // Ret Deny
                    SendResult(CommResult.Ack);
                    commSystem.EndConversation(this);
                    break;

                case -1: // Fail
                    if(!Success) {
                        if(Answered)
                            commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);

                        SendResult(CommResult.Indeterminate);
                    }
                    break;
            }
        }

        /// <summary>
        /// Same three-step pattern for an occupied target, ending with Ack.
        /// </summary>
        private void F_VSignal_TargetOccupied() {
            switch(State) {
                case 0: // Nothing
                    break;

                case 1: // Call Intro Button
                    commSystem.RequestButton("Introduction", 2, this);
                    break;

                case 2: // Complain
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, "NetworkStack_TargetOccupied_Initial", this);
                        commSystem.RequestButton("NetworkStack_TargetOccupied_Response", 3, this);
                    }
                    break;

                case 3: // Respond
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, "NetworkStack_TargetOccupied_Confirm", this);
                        commSystem.RequestButton("ConfirmMessage", 4, this);
                    }
                    break;

                case 4: // Ret Deny
                    SendResult(CommResult.Ack);
                    commSystem.EndConversation(this);
                    break;

                case -1: // Fail
                    if(!Success) {
                        if(Answered)
                            commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);

                        SendResult(CommResult.Indeterminate);
                    }
                    break;
            }
        }

        /// <summary>
        /// Same pattern for a coupling partner that has not arrived, ending with Ack.
        /// </summary>
        private void F_VSignal_CouplePartnerNotArrived() {
            switch(State) {
                case 0: // Nothing
                    break;

                case 1: // Call Intro Button
                    commSystem.RequestButton("Introduction", 2, this);
                    break;

                case 2: // Complain
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, "NetworkStack_CoupleTargetNotArrived_Initial", this);
                        commSystem.RequestButton("NetworkStack_CoupleTargetNotArrived_Response", 3, this);
                    }
                    break;

                case 3: // Respond
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, "NetworkStack_CoupleTargetNotArrived_Confirm", this);
                        commSystem.RequestButton("ConfirmMessage", 4, this);
                    }
                    break;

                case 4: // Ret Deny
                    SendResult(CommResult.Ack);
                    commSystem.EndConversation(this);
                    break;

                case -1: // Fail
                    if(!Success) {
                        if(Answered)
                            commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);

                        SendResult(CommResult.Indeterminate);
                    }
                    break;
            }
        }

        /// <summary>
        /// Same pattern for a confused driver, ending with Ack.
        /// </summary>
        private void F_VSignal_DriverConfused() {
            switch(State) {
                case 0: // Nothing
                    break;

                case 1: // Call Intro Button
                    commSystem.RequestButton("Introduction", 2, this);
                    break;

                case 2: // Complain
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, "NetworkStack_DriverConfused_Initial", this);
                        commSystem.RequestButton("NetworkStack_DriverConfused_Response", 3, this);
                    }
                    break;

                case 3: // Respond
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, "NetworkStack_DriverConfused_Confirm", this);
                        commSystem.RequestButton("ConfirmMessage", 4, this);
                    }
                    break;

                case 4: // Ret Deny
                    SendResult(CommResult.Ack);
                    commSystem.EndConversation(this);
                    break;

                case -1: // Fail
                    if(!Success) {
                        if(Answered)
                            commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);

                        SendResult(CommResult.Indeterminate);
                    }
                    break;
            }
        }

        /// <summary>
        /// A pedestrian crossing request with three answers: Allow leads to 3, Wait to 4 and Deny
        /// to 5; each floats its reply after a delay and ends with the matching result.
        /// </summary>
        private void F_PedestrianCrossing() {
            switch(State) {
                case 0: // Nothing
                    break;

                case 1: // Call Intro Button
                    commSystem.RequestButton("Introduction", 2, this);

                    break;

                case 2: // Complain
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, "PedestrianCrossing_Initial", this);
                        commSystem.RequestButton("PedestrianCrossing_Allow", 3, this);
                        commSystem.RequestButton("PedestrianCrossing_Wait", 4, this);
                        commSystem.RequestButton("PedestrianCrossing_Deny", 5, this);
                    }
                    break;

                case 3:
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, "PedestrianCrossing_AllowResponse", this);
                        SendResult(CommResult.Allow);
                        commSystem.EndConversation(this);
                    }
                    break;
                case 4:
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, "PedestrianCrossing_WaitResponse", this);
                        SendResult(CommResult.Wait);
                        commSystem.EndConversation(this);
                    }
                    break;
                case 5:
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, "PedestrianCrossing_DenyResponse", this);
                        SendResult(CommResult.Deny);
                        commSystem.EndConversation(this);
                    }
                    break;
                case -1: // Fail
                    if(!Success) {
                        if(Answered)
                            commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);

                        SendResult(CommResult.Indeterminate);
                    }
                    break;
            }
        }

        /// <summary>
        /// Notice that a crossing has finished; one button leads to state 3, which floats the
        /// closing message and ends with Ack.
        /// </summary>
        private void F_PedestrianCrossingComplete() {
            switch(State) {
                case 0: // Nothing
                    break;

                case 1: // Call Intro Button
                    commSystem.RequestButton("Introduction", 2, this);

                    break;

                case 2: // Complain
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, "PedestrianCrossingComplete_Initial", this);
                        commSystem.RequestButton("PedestrianCrossingComplete_Complete", 3, this);
                    }
                    break;

                case 3:
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, "PedestrianCrossing_AllowResponse", this);
                        SendResult(CommResult.Ack);
                        commSystem.EndConversation(this);
                    }
                    break;
                case -1: // Fail
                    if(!Success) {
                        if(Answered)
                            commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);

                        SendResult(CommResult.Indeterminate);
                    }
                    break;
            }
        }

        /// <summary>
        /// A stack asks for turnaround access. Allow and Deny each get a delayed confirmation with
        /// a ConfirmMessage button, leading to 5 (Allow) and 6 (Deny) respectively.
        /// </summary>
        private void F_VSignal_RequestTurnaroundAccess() {
            switch(State) {
                case 0: // Nothing
                    break;

                case 1: // Call Intro Button
                    commSystem.RequestButton("Introduction", 2, this);

                    break;

                case 2: // Request
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, "NetworkStack_RequestTurnaroundAccess_Initial", this);
                        commSystem.RequestButton("NetworkStack_RequestTurnaroundAccess_Allow", 3, this);
                        commSystem.RequestButton("NetworkStack_RequestTurnaroundAccess_Deny", 4, this);
                    }
                    break;

                case 3: // Respond
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, "NetworkStack_RequestTurnaroundAccess_AllowConfirm", this);
                        commSystem.RequestButton("ConfirmMessage", 5, this);
                    }
                    break;

                case 4: // Respond
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, "NetworkStack_RequestTurnaroundAccess_DenyConfirm", this);
                        commSystem.RequestButton("ConfirmMessage", 6, this);
                    }
                    break;

                // The result is sent only after the player confirms, not when the choice is first
                // made.
                case 5:
                    SendResult(CommResult.Allow);
                    commSystem.EndConversation(this);
                    break;

                case 6:
                    SendResult(CommResult.Deny);
                    commSystem.EndConversation(this);
                    break;
                case -1: // Fail
                    if(!Success) {
                        if(Answered)
                            commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);

                        SendResult(CommResult.Indeterminate);
                    }
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Removes Timer_OnTick from the comm timer's tick event. Removing a handler that is not
        /// attached does nothing, and the empty catch swallows any exception, such as the
        /// NullReferenceException from a null commSystem or Timer, so Disconnect can be called more
        /// than once.
        /// </summary>
        internal void Disconnect() {
            try {
                commSystem.Timer.OnTick -= Timer_OnTick;
            } catch { }
        }

        /// <summary>
        /// Picks the message and button keys of the external emergency handlers through EString.
        /// </summary>
        public ExternalEmergency EmergencyType { get; set; }

        /// <summary>
        /// Appends the emergency type's enum name to a key. Example: a value that is not a defined
        /// member, say 7, turns "ExtEmergencyTrainInitial" into "ExtEmergencyTrainInitial_7".
        /// </summary>
        private string EString(string baseString) {
            return baseString + "_" + EmergencyType;
        }

        /// <summary>
        /// A train reports an external emergency; the player answers once and the exchange ends
        /// with Ack. All keys are specialised by EmergencyType.
        /// </summary>
        private void F_ExternalEmergencyTrain() {
            switch(State) {
                case 0: // Nothing
                    break;

                case 1: // Call Intro Button
                    commSystem.RequestButton("Introduction", 2, this);

                    break;

                case 2: // Request
                    if(Delay(3000, 1000)) {
                        // A complaint text is used instead of the initial report when the current
                        // emergency says the dispatcher has already been notified; the response
                        // button is the same either way.
                        if(simulation.CurrentEmergency.DispatcherNotifiedOfEmergency) {
                            commSystem.FloatBit(thisName, EString("ExtEmergencyTrainComplain"), this);
                        } else {
                            commSystem.FloatBit(thisName, EString("ExtEmergencyTrainInitial"), this);
                        }
                        commSystem.RequestButton(EString("ExtEmergencyTrainResponse"), 3, this);
                    }
                    break;

                case 3:
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, EString("ExtEmergencyTrainComplete"), this);
                        SendResult(CommResult.Ack);
                        commSystem.EndConversation(this);
                    }
                    break;
                case -1: // Fail
                    if(!Success) {
                        if(Answered)
                            commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);

                        SendResult(CommResult.Indeterminate);
                    }
                    break;
            }
        }

        /// <summary>
        /// Notice that an external emergency is over; a single button leads to state 3, which ends
        /// with Ack and floats no further message.
        /// </summary>
        private void F_ExternalEmergencyComplete() {
            switch(State) {
                case 0: // Nothing
                    break;

                case 1: // Call Intro Button
                    commSystem.RequestButton("Introduction", 2, this);

                    break;

                case 2: // Request
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, EString("ExtEmergencyCompleteInitial"), this);
                        commSystem.RequestButton(EString("ExtEmergencyCompleteComplete"), 3, this);
                    }
                    break;

                case 3:
                    SendResult(CommResult.Ack);
                    commSystem.EndConversation(this);
                    break;
                case -1: // Fail
                    if(!Success) {
                        if(Answered)
                            commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);

                        SendResult(CommResult.Indeterminate);
                    }
                    break;
            }
        }

        /// <summary>
        /// An external emergency reported to the dispatcher. Unlike the train handlers, state 1
        /// floats the complaint directly without an Introduction button, then a response and
        /// confirmation lead to state 3, which ends with Ack.
        /// </summary>
        private void F_ExternalEmergencyDispatcher() {
            switch(State) {
                case 0: // Nothing
                    break;

                case 1: // Complain
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, EString("ExtEmergencyDispatcherInitial"), this);
                        commSystem.RequestButton(EString("ExtEmergencyDispatcherResponse"), 2, this);
                    }
                    break;

                case 2: // Respond
                    if(Delay(3000, 1000)) {
                        commSystem.FloatBit(thisName, EString("ExtEmergencyDispatcherConfirm"), this);
                        commSystem.RequestButton(EString("ExtEmergencyDispatcherComplete"), 3, this);
                    }
                    break;

                case 3: // Ret Deny
                    SendResult(CommResult.Ack);
                    commSystem.EndConversation(this);
                    break;

                case -1: // Fail
                    if(!Success) {
                        if(Answered)
                            commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64) + " *****", this);

                        SendResult(CommResult.Indeterminate);
                    }
                    break;
            }
        }
    }
}
