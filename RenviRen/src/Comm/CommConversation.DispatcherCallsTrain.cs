/*
 * Runs the dispatcher's side of a radio call to a train, as two state machines keyed on State: one
 * for a call to a train on the line and one for a train held at a signal. Each pass through a case
 * either floats a line of dialogue and offers buttons, or applies an outcome to CalledTrain and
 * ends the call. The number passed with each button is the case that handles that choice, so the
 * call moves through the switch one button at a time. Most reply cases wait on Delay and do
 * nothing until it returns true, so the same case is run again on later passes. Every finished
 * path reports a CommResult through SendResult and hands the conversation back with
 * EndOutGoingConversation.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Common.Helpers;
using RenviRen;
using RenviRen.Infrastructure;
using RenviRen.Vehicles;
using RenviRen.Simulation;
using RenviRen.Interlocking;
using RenviRen.MovementOrders;

namespace RenviRen.Comm
{
    public partial class CommConversation
    {
        /// <summary>
        /// Conversation with a called train. State 0 is free talk and does nothing. State 1 builds
        /// the opening menu from the train's live condition. States 2–34 handle the general
        /// dialogue, 100–104 handle shunt driving instructions, and -1 handles a failed call.
        /// </summary>
        private void F_DispatcherCallsTrain()
        {
            // 0 free talk
        switch (State)
        {
            // 1 . Introduction
            case 1:
                // Until Delay returns true this case only breaks, so the introduction and the
                // whole menu are built once, after the delay, rather than on every pass.
                if (Delay(3000, 1000))
                {
                    commSystem.FloatBit(thisName, "IntroductionTrainAtTrack", this);

                    // Takes the signal at the train's last occupied track, facing its current
                    // direction; it can be null, which the test below covers.
                    Signal sd = CalledTrain.On.Last.Signal(CalledTrain.CurrentDirection);
                    // The train reports the signal only when it is standing still at a real
                    // signal; virtual signals are skipped.
                    if (sd != null && CalledTrain.Speed == 0 && !sd.IsVirtual)
                    {
                        SetMacro("CURRSIG", sd.Description);
                        commSystem.FloatBit(thisName, "TrainReportsCurrentSignal", this);
                    }

                    // The "give instruction" and "information request" entries are offered on
                    // every call; the entries below depend on the train's state.
                    commSystem.RequestButton("DispatcherBeginGiveInstruction", 25, this);

                    commSystem.RequestButton("InformationRequest", 18, this);



                    // The two alarm buttons exclude each other: a train already in an alarm state
                    // or in an independent stop is offered resume (12), and any other train is
                    // offered an independent stop (13).
                    if (CalledTrain.CurrentAlarmState != AlarmState.Normal || CalledTrain.IndependentAlarmStop)
                        commSystem.RequestButton("DispatcherTriggersResumeNormal", 12, this);
                    else
                        commSystem.RequestButton("DispatcherTriggersIndependentStop", 13, this);

                    // The special turnaround (case 2, then 3) is offered only to a train that is
                    // standing and for which IsSuitableForStopping is false.
                    if (!CalledTrain.IsSuitableForStopping() && CalledTrain.Speed == 0)
                        commSystem.RequestButton("InstructTrainToPerformSpecialTurnaround", 2, this);

                    // Handing over orders needs at least one prepared order. Discarding orders
                    // (34) is offered only when nothing is prepared but orders are already
                    // current, so the two buttons never appear together.
                    if (CalledTrain != null && CalledTrain.PreparedOrders.Count > 0)
                        commSystem.RequestButton("DispatcherGivesOrders", 6, this);
                    if (CalledTrain != null && CalledTrain.PreparedOrders.Count == 0 && CalledTrain.CurrentOrders.Count > 0)
                        commSystem.RequestButton("DispatcherInstructsDiscardOrders", 34, this);

                    // A crossing written order is offered only when the simulation has at least
                    // one crossing; a null list counts as none.
                    if (simulation.crossings != null && simulation.crossings.Count > 0)
                        commSystem.RequestButton("DispatcherIssuesCrossingWO", 8, this);

                    // A red signal written order is offered only to a stopped train.
                    if (CalledTrain.Speed == 0) commSystem.RequestButton("DispatcherIssuesRedSignalWO", 26, this);

                    // Permission to leave a spur needs two things: the train is waiting for exit
                    // permission or has been refused, and its last track is a spur access track
                    // whose spur reports BlockOK.
                    if (CalledTrain.SpurState == Infrastructure.Spur.State.ExitDenied || CalledTrain.SpurState == Infrastructure.Spur.State.WaitingForExitPermission)
                    {
                        Track t = CalledTrain.On.Last;
                        if (t.IsSpurAccessTrack && t.Spur.BlockOK)
                            commSystem.RequestButton("TrainAllowsTrainExitSpur", 16, this);
                    }

                    if (CalledTrain != null)
                    {
                        // Each candidate track for wrong-line running in the train's direction
                        // becomes its own button, labelled with the neighbour name made from the
                        // track description.
                        List<Track> tracksForWrongLine = simulation.GetPossibleWrongLineTracks(CalledTrain.CurrentDirection);
                        bool wrongLineOfferExpert = (bool)simulation.Settings["WRONGLINEOFFEREXPERT"];
                        foreach (Track t in tracksForWrongLine)
                        {
                            string[] li = { "NEIGHBOUR", StringHelper.TitleCase(simulation.NeighbourName(t.Description)) };
                            // In expert mode every candidate is offered, even tracks not reserved
                            // for this train; case 24 checks the reservation later. Otherwise a
                            // track is offered only when WrongLineReserved equals this train's ID.
                            // For example, with expert mode off and tracks reserved for trains A
                            // and B, a call to A shows a single button.
                            if ((!wrongLineOfferExpert && t.WrongLineReserved == CalledTrain.ID) || (wrongLineOfferExpert))
                                commSystem.RequestMacroButton("IssueWrittenOrder", li, 23, this, t);
                        }
                    }


                    // The shunt driving choices are chosen in order. A backing-up train is offered
                    // a cancel (100). Otherwise a stopped train is offered a turnaround (102),
                    // plus 103 and 104 when it runs as a train movement. Otherwise a shunt
                    // movement below 40 km/h is offered a stop (101).
                    if (CalledTrain.IsBackingUp)
                    {
                        commSystem.RequestButton("DispatcherCancelsTrainBackup_Initial", 100, this);
                    }
                    else if (CalledTrain.Speed == 0)
                    {
                        commSystem.RequestButton("DispatcherInstructsDriverToTurnAroundMoveToNext_Initial", 102, this);
                        if (CalledTrain.IsTrainMovement)
                        {
                            commSystem.RequestButton("DispatcherInstructsDriverShuntMovement_Initial", 103, this);
                            commSystem.RequestButton("DispatcherInstructsDriverTurnaroundContinue10KMH_Initial", 104, this);
                        }
                    }
                    else if (CalledTrain.SpeedKmh < 40 && CalledTrain.IsShuntMovement)
                    {
                        commSystem.RequestButton("DispatcherInstructsDriverToStop_Initial", 101, this);
                    }

                    // Cancel leads to case 5, which aborts the call.
                    commSystem.RequestCancelButton(5, this);

                    // Inside the Delay block this break leaves the switch, so the outer break
                    // after the block is reached only while the delay is still running.
                    break;
                }
                break;
            // Driver confirms the special turnaround; confirming leads to case 7, which ends the
            // call as acknowledged.
            case 2:
                if (Delay(3000, 1000))
                {
                    commSystem.FloatBit(thisName, "InstructTrainToPerformSpecialTurnaroundConfirm", this);
                    commSystem.RequestButton("ConfirmMessage", 7, this);
                }
                break;
            // Runs with no delay. If CheckTurnAroundToOrigin fails, the simulation ends with a
            // severe message. On success, the queue it returns is reversed and set as the train's
            // Behind queue before InstructSpecialTurnAround. Proceed is sent in both cases.
            case 3:
                ConsistQueue newQueue = null;
                if (!CalledTrain.CheckTurnAroundToOrigin(out newQueue))
                    simulation.EndSevere(simulation.Loc.Get(19u, "Oh No!"), simulation.Loc.Get(17u, "OK"), simulation.Loc.Get(91u));
                else
                {
                    newQueue.Reverse();
                    CalledTrain.Behind = newQueue;
                    CalledTrain.InstructSpecialTurnAround();
                }
                // Every terminal case pairs SendResult with EndOutGoingConversation, so the caller
                // gets a result and the conversation is released.
                SendResult(CommResult.Proceed);
                commSystem.EndOutGoingConversation(this);
                break;
            case 5:
                SendResult(CommResult.Abort);
                commSystem.EndOutGoingConversation(this);
                break;

            case 6:
                if (Delay(3000, 1000))
                {
                    commSystem.FloatBit(thisName, "DispatcherReceivesOrdersTrainAtSignal", this);
                    commSystem.RequestButton("ConfirmMessage", 7, this);
                }
                break;
            case 7:
                SendResult(CommResult.Ack);
                commSystem.EndOutGoingConversation(this);
                break;
            // TriggerCrossingWO is given two follow-up states: 10 when the driver accepts the
            // order and 11 when the dispatcher aborts it. This short delay only spaces out the
            // trigger.
            case 8:
                if (Delay(300, 100))
                {
                    simulation.TriggerCrossingWO(this, 10, 11, MultiPlayerID);
                }
                break;
            case 9:
                SendResult(CommResult.WOCrossing);
                commSystem.EndOutGoingConversation(this);
                break;
            // Driver accepts the crossing order; confirming leads to case 9, which reports
            // WOCrossing.
            case 10:
                if (Delay(3000, 1000))
                {
                    commSystem.FloatBit(thisName, "TrainAcceptsCrossingWO", this);
                    commSystem.RequestButton("ConfirmMessage", 9, this);
                }
                break;
            case 11:
                commSystem.FloatBit(thisName, "DispatcherAbortsWO", this);
                SendResult(CommResult.Abort);
                commSystem.EndOutGoingConversation(this);
                break;
            // Cases 12 and 13 are the replies to the alarm buttons. They lead to 14 (Resume) and
            // 15 (Wait).
            case 12:
                if (Delay(3000, 1000))
                {
                    commSystem.FloatBit(thisName, "DispatcherTrainConfirmsResumeNormal", this);
                    commSystem.RequestButton("ConfirmMessage", 14, this);
                }
                break;
            case 13:
                if (Delay(3000, 1000))
                {
                    commSystem.FloatBit(thisName, "DispatcherTrainConfirmsIndependentStop", this);
                    commSystem.RequestButton("ConfirmMessage", 15, this);
                }
                break;
            case 14:
                SendResult(CommResult.Resume);
                commSystem.EndOutGoingConversation(this);
                break;
            case 15:
                SendResult(CommResult.Wait);
                commSystem.EndOutGoingConversation(this);
                break;

            // Driver confirms leaving the spur; case 17 then reports SpurProceedExit.
            case 16:
                if (Delay(3000, 1000))
                {
                    commSystem.FloatBit(thisName, "TrainAllowsTrainExitSpurConfirm", this);
                    commSystem.RequestButton("ConfirmMessage", 17, this);
                }
                break;
            case 17:
                SendResult(CommResult.SpurProceedExit);
                commSystem.EndOutGoingConversation(this);
                break;


            // A sub-menu for the information request: the wait-state question leads to 20 and the
            // length question to 19.
            case 18:
                if (Delay(3000, 1000))
                {
                    commSystem.FloatBit(thisName, "InformationRequestResponse", this);
                    commSystem.RequestButton("InformationRequestAboutWaitState", 20, this);
                    commSystem.RequestButton("DispatcherAsksForLength", 19, this);
                }
                break;
            // The reply depends on the vehicle set. A passenger train gives length and car count,
            // a loco-hauled train gives length and tonnage, and any other train gives length only.
            // Each value is put into the macro table before its text is floated.
            case 19:
                if (Delay(3000, 1000))
                {
                    // Uses Add rather than the indexer, unlike case 20.
                    macros.Add("LENGTH", CalledTrain.Length.ToString());
                    if (CalledTrain.Vehicles.IsPassengerTrain())
                    {
                        macros.Add("CARS", CalledTrain.Vehicles.CarCount.ToString());
                        commSystem.FloatBit(thisName, "TrainSetRespondsWithLength", this);
                    }
                    else if (CalledTrain.Vehicles.IsLocoHauled)
                    {
                        macros.Add("TONS", CalledTrain.Vehicles.Weight.ToString());
                        commSystem.FloatBit(thisName, "FreightTrainRespondsWithLength", this);
                    }
                    else
                    {
                        commSystem.FloatBit(thisName, "TrainRespondsWithLength", this);
                    }
                    commSystem.RequestButton("ConfirmMessage", 7, this);
                }
                break;
            // The SIGNAL macro is updated in place or created, so the reply always names the
            // current signal ahead. When there is no signal ahead it is set to an empty string,
            // which replaces any earlier description.
            case 20:
                if (Delay(3000, 1000))
                {
                    if (CalledTrain.signalAhead != null)
                    {
                        if (macros.ContainsKey("SIGNAL"))
                            macros["SIGNAL"] = CalledTrain.signalAhead.Description;
                        else
                            macros.Add("SIGNAL", CalledTrain.signalAhead.Description);
                    }
                    else
                    {
                        if (macros.ContainsKey("SIGNAL"))
                            macros["SIGNAL"] = "";
                        else
                            macros.Add("SIGNAL", "");
                    }
                    // Each WaitingReason maps to its own reply text.
                    switch (CalledTrain.WaitingReason)
                    {
                        case WaitState.None:
                            commSystem.FloatBit(thisName, "InformationRequestAnswerNone", this);
                            break;
                        case WaitState.Signal:
                            commSystem.FloatBit(thisName, "InformationRequestAnswerWaitingOnSignal", this);
                            break;
                        case WaitState.NoPower:
                            commSystem.FloatBit(thisName, "InformationRequestAnswerWaitingOnNoPower", this);
                            break;
                        case WaitState.NoTraction:
                            commSystem.FloatBit(thisName, "InformationRequestAnswerWaitingOnNoTraction", this);
                            break;
                        case WaitState.CanNotMoveAtPlatform:
                            commSystem.FloatBit(thisName, "InformationRequestAnswerWaitingOnCanNotMoveAtPlatform", this);
                            break;
                        case WaitState.AnotherTrainInTheWay:
                            commSystem.FloatBit(thisName, "InformationRequestAnswerWaitingOnAnotherTrainInTheWay", this);
                            break;
                        case WaitState.AboutToDepart:
                            commSystem.FloatBit(thisName, "InformationRequestAnswerWaitingOnAboutToDepart", this);
                            break;
                        case WaitState.Incident:
                            commSystem.FloatBit(thisName, "InformationRequestAnswerWaitingOnIncident", this);
                            break;
                        case WaitState.BrakeDefect:
                            commSystem.FloatBit(thisName, "InformationRequestAnswerWaitingOnBrakeDefect", this);
                            break;
                        case WaitState.ReleasingBrakes:
                            commSystem.FloatBit(thisName, "InformationRequestAnswerWaitingOnReleasingBrakes", this);
                            break;
                        case WaitState.BrakeTest:
                            commSystem.FloatBit(thisName, "InformationRequestAnswerWaitingOnBrakeTest", this);
                            break;
                        case WaitState.WrongDirection:
                            commSystem.FloatBit(thisName, "InformationRequestAnswerWaitingOnWrongDirection", this);
                            break;
                        case WaitState.CrashedOnRRCrossing:
                            commSystem.FloatBit(thisName, "InformationRequestAnswerWaitingOnCrashedOnRRCrossing", this);
                            break;
                        case WaitState.LongPlatformStop:
                            commSystem.FloatBit(thisName, "InformationRequestAnswerWaitingOnLongPlatformStop", this);
                            break;
                        case WaitState.WaitingOnDepartureTime:
                            commSystem.FloatBit(thisName, "InformationRequestAnswerWaitingOnDepartureTime", this);
                            break;
                        // JustBusy is answered in two ways: when the current emergency belongs to
                        // this train (matched by Guid), the driver gives the emergency reply;
                        // otherwise the plain busy reply.
                        case WaitState.JustBusy:
                            if (simulation.CurrentEmergency.TrainGuid == CalledTrain.Guid)
                                commSystem.FloatBit(thisName, "InformationRequestAnswerWaitingOnCMK", this);
                            else
                                commSystem.FloatBit(thisName, "InformationRequestAnswerWaitingOnJustBusy", this);
                            break;
                    }

                    // Only a train waiting for its departure time is also offered an
                    // early-departure request (21); all other replies offer just the confirm.
                    if (CalledTrain.WaitingReason == WaitState.WaitingOnDepartureTime)
                    {
                        commSystem.RequestButton("ConfirmMessage", 7, this);
                        commSystem.RequestButton("InformationRequestForEarlyDeparture", 21, this);
                    }
                    else
                    {
                        commSystem.RequestButton("ConfirmMessage", 7, this);
                    }
                }
                break;
            // A passenger train refuses the first request and offers a follow-up (22). Any other
            // train agrees at once: its departure time is cleared to DateTime.MinValue and it is
            // flagged to run its departure procedure.
            case 21:
                if (Delay(3000, 1000))
                {
                    if (CalledTrain.Vehicles.IsPassengerTrain())
                    {
                        commSystem.FloatBit(thisName, "InformationRequestForEarlyDepartureResponseRefusal", this);
                        commSystem.RequestButton("InformationRequestForEarlyDepartureGoForIt", 22, this);
                        commSystem.RequestButton("ConfirmMessage", 7, this);
                    }
                    else
                    {
                        commSystem.FloatBit(thisName, "InformationRequestForEarlyDepartureResponse", this);
                        commSystem.RequestButton("ConfirmMessage", 7, this);
                        CalledTrain.StationDepartTime = DateTime.MinValue;
                        CalledTrain.NeedsToExecuteDepartureProcedure = true;
                    }
                    
                }
                break;
            // The follow-up request also clears the departure time and sets the departure flag. It
            // sets TimeOut as well, through FutureMinutes(0.3, 1.5).
            case 22:
                if (Delay(3000, 1000))
                {
                    commSystem.FloatBit(thisName, "InformationRequestForEarlyDepartureGoForItResponse", this);
                    commSystem.RequestButton("ConfirmMessage", 7, this);
                    CalledTrain.StationDepartTime = DateTime.MinValue;
                    CalledTrain.NeedsToExecuteDepartureProcedure = true;
                    CalledTrain.TimeOut = CalledTrain.simulation.FutureMinutes(0.3, 1.5);
                }
                break;

            // SelectedTrack is the track attached to the wrong-line button chosen in state 1. The
            // NEIGHBOUR macro is rebuilt from that track, because each button carried its own
            // name.
            case 23:
                if (Delay(3000, 1000))
                {
                    macros["NEIGHBOUR"] = StringHelper.TitleCase(simulation.NeighbourName(SelectedTrack.Description));
                    commSystem.FloatBit(thisName, "DriverConfirmIssueWrittenOrder", this);
                    commSystem.RequestButton("ConfirmMessage", 24, this);
                }
                break;
            // Runs with no delay. The target track is set in both modes. In expert mode the
            // reservation is checked here: a track not reserved for this train's ID ends the
            // simulation with a severe message. Outside expert mode only reserved tracks were
            // offered, so no check is needed.
            case 24:
                if ((bool)simulation.Settings["WRONGLINEOFFEREXPERT"])
                {
                    CalledTrain.WrongLineTargetTrack = SelectedTrack;
                    if (SelectedTrack.WrongLineReserved != CalledTrain.ID)
                        simulation.EndSevere(simulation.Loc.Get(90u, "Dangerous!"), simulation.Loc.Get(14u, "Grrr!"), simulation.Loc.Get(89u, StringHelper.Macro("TRAIN", CalledTrain.ID)));
                }
                else CalledTrain.WrongLineTargetTrack = SelectedTrack;

                SendResult(CommResult.Allow);
                commSystem.EndOutGoingConversation(this);
                break;

            // The instruction sub-menu. Runs as soon as it is entered, with no delay.
            case 25:
                // Virtual-signal options appear only when the train meets the V-signal
                // requirements and its last track belongs to a driver-managed network stack.
                // StackByTrack returns that stack and fills the two out parameters.
                if (CalledTrain.MeetsRequirementsForVSignalMovement)
                {
                    NetworkStack.AccessTrack at = null;
                    NetworkStack.StackTrack nt = null;
                    NetworkStack ns = simulation.StackByTrack(CalledTrain.On.Last, out at, out nt);
                    if (ns != null && ns.DriverManaged)
                    {
                        Signal sig = CalledTrain.On.Last.Signal(CalledTrain.CurrentDirection);
                        SetMacro("FROM", sig.StartTrack.FriendlyName);
                        // When the signal at the train already shows proceed or is activated and
                        // has an attached route, the only option is to cancel that movement toward
                        // the route's last track (30). Otherwise each virtual route from the
                        // signal becomes a button (31) that carries the route's last track.
                        if ((sig.IsProceed || sig.IsActivated) && sig.AttachedRoute != null)
                        {
                            SetMacro("TO", sig.AttachedRoute.LastTrack.FriendlyName);
                            string[] li = { "TO", sig.AttachedRoute.LastTrack.FriendlyName };
                            commSystem.RequestMacroButton("DispatcherBeginGiveInstruction_CancelMovement", li, 30, this, sig.AttachedRoute.LastTrack);
                        }
                        else
                        {
                            List<Route> routes = simulation.routeList.FindVirtualRoutes(sig);
                            foreach (Route r in routes)
                            {
                                string[] li = { "TO", r.LastTrack.FriendlyName };
                                commSystem.RequestMacroButton("DispatcherBeginGiveInstruction_VirtualSignal", li, 31, this, r.LastTrack);
                            }
                        }
                    }
                }
                // A stopped train is also offered to pull forward to ImmediateNextSignal (32).
                // When there is no next signal it gets a generic move-forward instruction (33).
                if (CalledTrain.Speed == 0)
                {
                    Signal sig = CalledTrain.ImmediateNextSignal;
                    if (sig != null)
                    {
                        commSystem.RequestMacroButton("DispatcherBeginGiveInstruction_PullForwardSignal", new string[] { "SIGNAL", sig.Description }, 32, this, sig);
                    }
                    else
                    {
                        commSystem.RequestButton("DispatcherBeginGiveInstruction_MoveForwardSignal", 33, this);
                    }
                }
                commSystem.RequestCancelButton(5, this);
                break;

            // TriggerRedSignalWO is given 27 for the driver accepting and 28 for the
            // dispatcher-side outcome.
            case 26:
                if (Delay(300,  100))
                {
                    simulation.TriggerRedSignalWO(this, 27, 28, MultiPlayerID);
                }
                break;
            case 27:
                if (Delay(3000, 1000))
                {
                    // The chosen signal is read from Tag as a string. If Tag holds anything else,
                    // as yields null and the SIGNAL macro gets that null.
                    string chosen = Tag as string;
                    SetMacro("SIGNAL", chosen);
                    commSystem.FloatBit(thisName, "TrainAcceptsRedSignalWO", this);
                    commSystem.RequestButton("TrainAcceptsRedSignalWO_Response", 29, this);
                }
                break;
                // Ends with Complete, after floating the dispatcher's red signal message.
                case 28:
                commSystem.FloatBit(thisName, "DispatcherRedSignalWO", this);
                SendResult(CommResult.Complete);
                commSystem.EndOutGoingConversation(this);
                break;
                
                // Shared end for the instruction and shunt branches: each of their confirm buttons
                // leads here and reports Complete.
                case 29:
                    SendResult(CommResult.Complete);
                    commSystem.EndOutGoingConversation(this);
                    break;

            // The reply names the route end carried on the chosen button (SelectedTrack), not the
            // macro set in case 25.
            case 30:
                if (Delay(3000, 1000))
                {
                    SetMacro("TO", SelectedTrack.FriendlyName);
                    commSystem.FloatBit(thisName, "DispatcherBeginGiveInstruction_CancelMovementResponse", this);
                    commSystem.RequestButton("DispatcherBeginGiveInstruction_CancelMovementComplete", 29, this);
                }
                break;

            case 31:
                if (Delay(3000, 1000))
                {
                    SetMacro("TO", SelectedTrack.FriendlyName);
                    commSystem.FloatBit(thisName, "DispatcherBeginGiveInstruction_VirtualSignalResponse", this);
                    commSystem.RequestButton("DispatcherBeginGiveInstruction_VirtualSignalComplete", 29, this);
                }
                break;

            case 32:
                if (Delay(3000, 1000))
                {
                    commSystem.FloatBit(thisName, "DispatcherBeginGiveInstruction_PullForwardSignalResponse", this);
                    commSystem.RequestButton("DispatcherBeginGiveInstruction_PullForwardSignalComplete", 29, this);
                }
                break;

            case 33:
                if (Delay(3000, 1000))
                {
                    commSystem.FloatBit(thisName, "DispatcherBeginGiveInstruction_MoveForwardSignalResponse", this);
                    commSystem.RequestButton("DispatcherBeginGiveInstruction_MoveForwardSignalComplete", 29, this);
                }
                break;

            // The current orders are replaced with an empty MovementOrderList and then
            // UpdateOrders is called, so the train acts on the empty list.
            case 34:
                if (Delay(3000, 1000))
                {
                    commSystem.FloatBit(thisName, "DispatcherInstructsDiscardOrders_Response", this);
                    commSystem.RequestButton("ConfirmMessage", 29, this);
                    CalledTrain.CurrentOrders = new MovementOrderList();
                    CalledTrain.UpdateOrders();
                }
                break;

                // Shunt Driving Movement
            case 100:
                if (Delay(3000, 1000))
                {
                    commSystem.FloatBit(thisName, "DispatcherCancelsTrainBackup_Response", this);
                    commSystem.RequestButton("DispatcherCancelsTrainBackup_Confirm", 29, this);
                    CalledTrain.IsBackingUp = false;
                }
                break;

            // Asks the train to stop as soon as possible by setting IsRequestedToStopASAP.
            case 101:
                if (Delay(3000, 1000))
                {
                    commSystem.FloatBit(thisName, "DispatcherInstructsDriverToStop_Response", this);
                    commSystem.RequestButton("DispatcherInstructsDriverToStop_Confirm", 29, this);
                    CalledTrain.IsRequestedToStopASAP = true;
                }
                break;


            // Turns the train around, then makes the driver move on to the next signal.
            case 102:
                if (Delay(3000, 1000))
                {
                    commSystem.FloatBit(thisName, "DispatcherInstructsDriverToTurnAroundMoveToNext_Response", this);
                    commSystem.RequestButton("DispatcherInstructsDriverToTurnAroundMoveToNext_Confirm", 29, this);
                    CalledTrain.TurnAround();
                    CalledTrain.ForceDriverToMoveToSignal = true;
                }
                break;

            // Switches the train from a train movement to a shunt movement.
            case 103:
                if (Delay(3000, 1000))
                {
                    commSystem.FloatBit(thisName, "DispatcherInstructsDriverShuntMovement_Response", this);
                    commSystem.RequestButton("DispatcherInstructsDriverShuntMovement_Confirm", 29, this);
                    CalledTrain.IsTrainMovement = false;
                }
                break;

            // Clears any backing up, then turns the train around.
            case 104:
                if (Delay(3000, 1000))
                {
                    commSystem.FloatBit(thisName, "DispatcherInstructsDriverTurnaroundContinue10KMH_Response", this);
                    commSystem.RequestButton("DispatcherInstructsDriverTurnaroundContinue10KMH_Confirm", 29, this);
                    CalledTrain.IsBackingUp = false;
                    CalledTrain.TurnAround();
                }
                break;

            // State -1 acts only when Success is false. The "*****" banner is shown only when the
            // call had been answered. The call is then ended and Indeterminate is reported.
            case -1:
                if (Success == false)
                {
                    if (Answered)
                        commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64u) + " *****", this);
                    commSystem.EndOutGoingConversation(this);
                    SendResult(CommResult.Indeterminate);
                }
                break;
            case 0:
                break;
                
            default:
                break;
        }
        }

        /// <summary>
        /// Conversation with a train held at a signal. It uses the same case pattern as the call
        /// above but with its own state numbers: 1 is the menu, 2–5 handle orders and cancel, 6–7
        /// handle wrong-line running, and -1 is failure.
        /// </summary>
        private void F_DispatcherCallsSignal()
        {
            switch (State)
            {
                case 1:
                    if (Delay(3000, 1000))
                    {
                        commSystem.FloatBit(thisName, "IntroductionTrainAtSignal", this);
                        
                        // With no prepared orders the dispatcher can only cancel (2). With
                        // prepared orders the dispatcher hands them over (3, then 4).
                        if (CalledTrain.PreparedOrders.Count == 0) commSystem.RequestButton("DispatcherCancelsTrainAtSignal", 2, this);
                        else commSystem.RequestButton("DispatcherGivesOrdersTrainAtSignal", 3, this);
                       
                        if (CalledTrain != null)
                        {
                            // Same wrong-line offer as in the train call, but the buttons lead to
                            // 6 instead of 23.
                            List<Track> tracksForWrongLine = simulation.GetPossibleWrongLineTracks(CalledTrain.CurrentDirection);
                            bool wrongLineOfferExpert = (bool)simulation.Settings["WRONGLINEOFFEREXPERT"];
                            foreach (Track t in tracksForWrongLine)
                            {
                                string[] li = { "NEIGHBOUR", StringHelper.TitleCase(simulation.NeighbourName(t.Description)) };
                                if ((!wrongLineOfferExpert && t.WrongLineReserved == CalledTrain.ID) || (wrongLineOfferExpert))
                                    commSystem.RequestMacroButton("IssueWrittenOrder", li, 6, this, t);
                            }
                        }

                        commSystem.RequestCancelButton(5, this);
                    }
                    break;
                // Runs with no delay and reports Cancel to the caller.
                case 2:
                    SendResult(CommResult.Cancel);
                    commSystem.EndOutGoingConversation(this);
                    break;

                case 3:
                    if (Delay(3000, 1000))
                    {
                        commSystem.FloatBit(thisName, "DispatcherReceivesOrdersTrainAtSignal", this);
                        commSystem.RequestButton("ConfirmMessage", 4, this);
                    }
                    break;

                // Orders are submitted only after the driver confirms receiving them; then the
                // call reports Proceed.
                case 4:
                    CalledTrain.SubmitOrders();
                    SendResult(CommResult.Proceed);
                    commSystem.EndOutGoingConversation(this);
                    break;
                case 5:
                    SendResult(CommResult.Abort);
                    commSystem.EndOutGoingConversation(this);
                    break;
                // NEIGHBOUR is rebuilt from the track on the chosen button, as in case 23 of the
                // train call.
                case 6:
                    if (Delay(3000, 1000))
                    {
                        macros["NEIGHBOUR"] = StringHelper.TitleCase(simulation.NeighbourName(SelectedTrack.Description));
                        commSystem.FloatBit(thisName, "DriverConfirmIssueWrittenOrder", this);
                        commSystem.RequestButton("ConfirmMessage", 7, this);
                    }
                    break;
                // Same as case 24 of the train call. The target is set in both modes, and in
                // expert mode a track not reserved for this train's ID ends the simulation.
                case 7:
                    if ((bool)simulation.Settings["WRONGLINEOFFEREXPERT"])
                    {
                        CalledTrain.WrongLineTargetTrack = SelectedTrack;
                        if (SelectedTrack.WrongLineReserved != CalledTrain.ID)
                            simulation.EndSevere(simulation.Loc.Get(90u, "Dangerous!"), simulation.Loc.Get(14u, "Grrr!"), simulation.Loc.Get(89u, StringHelper.Macro("TRAIN", CalledTrain.ID)));
                    }
                    else CalledTrain.WrongLineTargetTrack = SelectedTrack;

                    SendResult(CommResult.Allow);
                    commSystem.EndOutGoingConversation(this);
                    break;

                // Same failure handling as state -1 of the train call: the banner only when
                // answered, then end, then Indeterminate.
                case -1:
                    if (Success == false)
                    {
                        if (Answered)
                            commSystem.FloatMsg("     ***** " + simulation.Loc.Get(64u) + " *****", this);
                        commSystem.EndOutGoingConversation(this);
                        SendResult(CommResult.Indeterminate);
                    }
                    break;
                case 0:
                    break;
                default:
                    break;
            }
        }
    }
}
