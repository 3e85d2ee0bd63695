/*
 * Runs scripted radio conversations between the signaller and neighbouring control points and
 * drivers, as state machines advanced by the `State` value. Each `F_` method switches on `State`.
 * Each case may wait on `Delay`, float message text, fill `macros` (TRAIN, TRACK, TIME,
 * DESTINATION and others) used by that text, and request buttons. The number passed with each
 * button is a case label of the same switch, the state that choice leads to. Cases that finish
 * report a `CommResult` through `SendResult` and end the conversation. The neighbour dialog also
 * reads and changes the automatic block and track flags reached from
 * `simulation.SpawnTrackForCallingOut`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Platforms;
using RenviRen.TimeTable;
using RenviRen.Vehicles;
using Common.Helpers;
using RenviRen.Simulation;


namespace RenviRen.Comm
{
    /// <summary>
    /// Implements a Communications conversation between signaller and operatotrs, dispatchers and 
    /// line control stations.
    /// </summary>
    public partial class CommConversation
    {
        /// <summary>
        /// Drives the signaller's call to the neighbour. Every pass rebuilds its local context from
        /// `simulation.SpawnTrackForCallingOut` before switching: the track, its automatic block,
        /// the upper-cased neighbour name and the next section in spawn direction. Later states
        /// read those values afresh each time instead of storing them on the conversation.
        /// </summary>
        private void F_DispatcherCallsNeighbour()
        {
            // `section` stays null when no spawn track is set, or when the track has no next
            // section in its spawn direction. Case 15 uses that null to choose between judging
            // neighbour tracks by their own sections or by their automatic blocks.
            Section section = null;
            Track trackForCalling = simulation.SpawnTrackForCallingOut;
            AutomaticBlock automaticBlock = simulation.SpawnTrackForCallingOut.AutomaticBlock;
            string neighbourName = simulation.NeighbourName(simulation.SpawnTrackForCallingOut.Description).ToUpper();
            Track fromTrackOutOfYard = simulation.SpawnTrackForCallingOut;
            if (simulation.SpawnTrackForCallingOut != null)
                section = trackForCalling.NextSection(simulation.SpawnTrackForCallingOut.SpawnDirection);

            // Three groups of states are reached through buttons. States 1–21 are traffic,
            // cessation, approval and wrong-line requests. States 22–101 are red-cap written
            // orders. States 1000 and up handle sending and receiving trains with a change of
            // direction.
            switch (State)
            {
                case -1:
                    // The -1 cleanup only acts on failure. The time banner is shown only if the
                    // call had been answered, and the result is always Indeterminate.
                    if (!Success)
                    {
                        if (Answered)
                            commSystem.FloatMsg("     ***** " + simulation.Loc.Get(GameText.Number.Time) + " *****", this);
                        commSystem.EndOutGoingConversation(this);
                        SendResult(CommResult.Indeterminate);
                    }
                    break;
                case 1:
                    // Opening state. The first branch handles a neighbour reached by exactly one
                    // track, where the block can hold a single pending send or receive. The second
                    // branch handles several tracks.
                    if (Delay(3000, 1000))
                    {
                        commSystem.FloatBit(thisName, "IntroductionNeighbour", this);
                        List<Track> tracksByNeightbourName = simulation.NeighbourTracks(neighbourName);
                        if (tracksByNeightbourName.Count == 1)
                        {
                            if (automaticBlock != null)
                            {
                                // A train already promised to the neighbour leaves only the option
                                // to cancel that conditional acceptance (state 1200). No new send
                                // or receive is offered.
                                if (!string.IsNullOrEmpty(automaticBlock.TrainToSendToNeighbour))
                                {
                                    macros["TRAIN"] = automaticBlock.TrainToSendToNeighbour;
                                    commSystem.RequestButton("DispatcherConditionalAcceptance_Cancel", 1200, this);
                                }
                                else
                                {
                                    // If the block is not fully occupied and its last visited
                                    // train is the one expected from the neighbour, that train has
                                    // already come through. The expectation is cleared so that the
                                    // checks below see the block as free.
                                    if (!automaticBlock.IsFullBlockOccupied && automaticBlock.LastVisitedTrain == automaticBlock.TrainToReceiveFromNeighbour)
                                        automaticBlock.TrainToReceiveFromNeighbour = string.Empty;

                                    // With nothing expected, the dispatcher may ask to send a
                                    // train with a direction change (state 1000, special kind 1).
                                    // Otherwise only a conditional acceptance against the expected
                                    // train is offered (state 1100, kind 2).
                                    if (string.IsNullOrEmpty(automaticBlock.TrainToReceiveFromNeighbour))
                                        commSystem.RequestSpecialButton("DispatcherRequestsTrainSendWithDirChange", 1000, this, 1);
                                    else
                                        commSystem.RequestSpecialButton("DispatcherConditionalAcceptance", 1100, this, 2);
                                }
                            }
                            // Both branches offer the traffic-change menu (15), re-offers of
                            // refused trains, per-track send and cancel options, and a cancel
                            // button leading to Abort (12).
                            commSystem.RequestButton("DispatcherRequestsTrafficChange", 15, this);
                            List<Track> tracksByNeighbourInfo = simulation.NeighbourTracks(simulation.NeighbourName(simulation.SpawnTrackForCallingOut.Description));
                            AcceptPrevRefusedTrains(tracksByNeighbourInfo);
                            GenerateNeighbourAcceptance(fromTrackOutOfYard, tracksByNeighbourInfo);
                            commSystem.RequestCancelButton(12, this);
                        }
                        else
                        {
                            commSystem.RequestButton("DispatcherRequestsTrafficChange", 15, this);
                            List<Track> tracksByNeighbourInfo = simulation.NeighbourTracks(simulation.NeighbourName(simulation.SpawnTrackForCallingOut.Description));
                            AcceptPrevRefusedTrains(tracksByNeighbourInfo);
                            GenerateNeighbourAcceptance(fromTrackOutOfYard, tracksByNeighbourInfo);

                            if (automaticBlock != null)
                            {
                                // With several tracks, the direction-change request is offered
                                // only while the block's direction flag already matches the spawn
                                // track's direction.
                                if (automaticBlock.DirectionFlag == simulation.SpawnTrackForCallingOut.SpawnDirection)
                                    commSystem.RequestSpecialButton("DispatcherRequestsTrainSendWithDirChange", 1000, this, 1);
                            }
                            commSystem.RequestCancelButton(12, this);
                        }
                    }
                    break;
                // Each following pair of states shows the neighbour's reply after a delay. A
                // confirm button then leads to a terminal state that sends one result: 2→6 Ack,
                // 4→8 AllowAlternative, 5→9 Proceed, 10→11 Cancel, 13→14 Ack.
                case 2:     // On agreed change of direction
                    if (Delay(3000, 1000))
                    {
                        commSystem.FloatBit(thisName, "NeighbourAllowsDirectionChange", this);
                        commSystem.RequestButton("ConfirmMessage", 6, this);
                        break;
                    }
                    break;
                case 3:
                    if (Delay(3000, 1000))
                    {
                        // if the opposite line has a train on that track, we want a message of the form:
                        // "Dispatcher, Neighbour Yard - track 2, there are XX West inbound on the opposite line. 
                        // End acceptance of inbound on track 2"
                        Direction direction = Direction.Right;
                        // Any spawn direction other than Left, Neutral included, is treated as
                        // Right before conversion to a vehicle direction.
                        if (SelectedTrack.SpawnDirection == Direction.Left)
                            direction = Direction.Left;

                        Section section1 = SelectedTrack.Section(Consist.Sig2Veh(direction));
                        List<Consist> trainsHeadedForDispatcher = simulation.TrainsHeadedForDispatcher(SelectedTrack, Consist.Sig2Veh(direction));
                        macros["TRACK"] = SelectedTrack.FriendlyName;
                        // When the adjacent section exists and trains are already heading toward
                        // the dispatcher, their IDs are read back (for example "12 - 34") and no
                        // block or section is changed.
                        if (section1 != null && trainsHeadedForDispatcher.Count > 0)
                        {
                            if (macros.ContainsKey("TRAIN"))
                                macros["TRAIN"] = ConvertTrainListToConversationMacro(trainsHeadedForDispatcher);
                            else
                                macros.Add("TRAIN", ConvertTrainListToConversationMacro(trainsHeadedForDispatcher));

                            commSystem.FloatBit(thisName, "NeighbourRepeatsCessationofTrainsWithTrainNumbers", this);
                            commSystem.RequestButton("NeighbourRepeatsCessationofTrainsWithTrainNumbersConfirm", 7, this);
                        }
                        else
                        {
                            // check if the wrongline fron der selektierte track has an AHS. If so, acceptance of trains must be started, too.
                            if (section1 != null)
                            {
                                // A free section still pointing in the spawn direction is set to
                                // Neutral and spawning is disabled on the track. An occupied
                                // section, or one pointing the other way, is left as it is.
                                if (!section1.IsSectionOccupied && section1.DirectionFlag == SelectedTrack.SpawnDirection)
                                {
                                    section1.DirectionFlag = Direction.Neutral;
                                    selectedTrack.SpawningDisabled = true;
                                }
                            }
                            else if (automaticBlock != null)
                            {
                                // Used only when there is no adjacent section. The block must have
                                // tracks and point in the spawn direction.
                                if (automaticBlock.Tracks.Count > 0 && automaticBlock.DirectionFlag == SelectedTrack.SpawnDirection)
                                {
                                    bool fullBlockOccupied = automaticBlock.IsFullBlockOccupied;
                                    // A copy is reversed so that tracks[0] is the spawn-point end.
                                    // Revoking walks the copy from that end.
                                    List<Track> tracks = new List<Track>(automaticBlock.Tracks);
                                    if (tracks[0].TrackType != Track.Type.SpawnPoint)
                                        tracks.Reverse();
                                    // If neither end of the block is a spawn point, nothing is
                                    // revoked, though the cessation reply is still shown.
                                    if (tracks[0].TrackType == Track.Type.SpawnPoint)
                                    {
                                        // Walking [S, B, A] from spawn point S with B occupied
                                        // revokes S only. The loop stops at the first occupied
                                        // track, so tracks beyond a train keep their state.
                                        foreach (Track t in tracks)
                                        {
                                            if (t.Occupied) break;
                                            t.RevokeIndividually();
                                        }
                                    }
                                }
                            }
                            commSystem.FloatBit(thisName, "NeighbourRepeatsCessationofTrains", this);
                            commSystem.RequestButton("ConfirmMessage", 7, this);
                        }
                    }
                    break;
                case 4:
                    // Resumption reply for the track chosen in case 15. This path never clears
                    // `SpawningDisabled`.
                    if (Delay(3000, 1000))
                    {
                        macros["TRACK"] = SelectedTrack.FriendlyName;
                        commSystem.FloatBit(thisName, "NeighbourRepeatsResumptionofTrains", this);
                        commSystem.RequestButton("ConfirmMessage", 8, this);
                    }
                    break;
                case 5:
                    if (Delay(3000, 1000))
                    {
                        // `SelectedTrain` must be set before this state, or reading `ID` fails.
                        macros["TRAIN"] = SelectedTrain.ID;
                        commSystem.FloatBit(thisName, "NeighbourAllowsToSendTrainWrongLine", this);
                        commSystem.RequestButton("ConfirmMessage", 9, this);
                    }
                    break;
                case 6:
                    SendResult(CommResult.Ack);
                    commSystem.EndOutGoingConversation(this);
                    break;
                case 7:
                    SendResult(CommResult.Allow);
                    commSystem.EndOutGoingConversation(this);
                    break;
                case 8:
                    SendResult(CommResult.AllowAlternative);
                    commSystem.EndOutGoingConversation(this);
                    break;
                case 9:
                    SendResult(CommResult.Proceed);
                    commSystem.EndOutGoingConversation(this);
                    break;
                case 10:
                    if (Delay(3000, 1000))
                    {
                        commSystem.FloatBit(thisName, "NeighbourCancelsToSendTrainWrongLine", this);
                        commSystem.RequestButton("ConfirmMessage", 11, this);
                    }
                    break;
                case 11:
                    SendResult(CommResult.Cancel);
                    commSystem.EndOutGoingConversation(this);
                    break;
                case 12:
                    SendResult(CommResult.Abort);
                    commSystem.EndOutGoingConversation(this);
                    break;
                case 13:
                    if (Delay(3000, 1000))
                    {
                        // The wrong-line reservation is cleared as soon as the neighbour's
                        // confirmation shows, before the confirm button is pressed.
                        SelectedTrack.WrongLineReserved = null;
                        commSystem.FloatBit(thisName, "NeighbourConfirmWrongLineTrainArrived", this);
                        commSystem.RequestButton("ConfirmMessage", 14, this);
                    }
                    break;
                case 14: SendResult(CommResult.Ack);
                    commSystem.EndOutGoingConversation(this);
                    break;
                case 15:
                    // Builds the traffic menu with one button per neighbour track. `list` is one
                    // array rewritten for each button, holding the TRACK macro name and that
                    // track's name.
                    if (Delay(3000, 1000))
                    {
                        commSystem.FloatBit(thisName, "DispatcherRequestsTrafficChangeResponse", this);
                        List<Track> tracksByNeighbourInfo = simulation.NeighbourTracks(simulation.NeighbourName(simulation.SpawnTrackForCallingOut.Description));
                        string[] list = new string[] { "TRACK", string.Empty };
                        foreach (Track t in tracksByNeighbourInfo)
                        {
                            list[0] = "TRACK";
                            list[1] = t.FriendlyName;

                            // Tracks that can still spawn get a take-back or cessation request
                            // (both lead to state 3). Tracks with spawning disabled get a
                            // resumption request (state 4).
                            if (!t.SpawningDisabled)
                            {
                                if (section != null)
                                {
                                    Section sectionPrevious = t.NextSection(t.SpawnDirection);
                                    // A free section still set toward the track's spawn direction
                                    // means the route can be taken back. An occupied section, or
                                    // one pointing the other way, needs a cessation of trains
                                    // instead.
                                    if (!sectionPrevious.IsSectionOccupied && sectionPrevious.DirectionFlag == t.SpawnDirection)
                                        commSystem.RequestMacroButton("DispatcherRequestsTakeBackOfSetRoute", list, 3, this, t);
                                    else
                                        commSystem.RequestMacroButton("DispatcherRequestsCessationofTrains", list, 3, this, t);
                                }
                                else
                                {
                                    AutomaticBlock automaticBlockPrevious = t.AutomaticBlock;
                                    // A track without an automatic block gets no take-back or
                                    // cessation button in this branch.
                                    if (automaticBlockPrevious != null)
                                    {
                                        if (!automaticBlockPrevious.IsFullBlockOccupied && automaticBlockPrevious.DirectionFlag == t.SpawnDirection)
                                            commSystem.RequestMacroButton("DispatcherRequestsTakeBackOfSetRoute", list, 3, this, t);
                                        else
                                            commSystem.RequestMacroButton("DispatcherRequestsCessationofTrains", list, 3, this, t);
                                    }
                                }
                            }
                            else
                            {
                                commSystem.RequestMacroButton("DispatcherRequestsResumingofTrains", list, 4, this, t);
                            }
                        }
                        // Only trains can be allowed or disallowed if the tunnel contains only two tracks per direction (through tracks)
                        bool isTrainFlowAbleTunnel = true;
                        // With exactly one neighbour track, the approval buttons below are left
                        // out.
                        if (tracksByNeighbourInfo.Count == 1)
                        {
                            isTrainFlowAbleTunnel = false;
                        }
                        if (isTrainFlowAbleTunnel)
                        {
                            foreach (Track track in tracksByNeighbourInfo)
                            {
                                list[0] = "TRACK";
                                list[1] = track.FriendlyName;
                                // Show only trains when not a WL entry
                                if (!track.IsWrongLineNeighbour)
                                {
                                    // The button offered is the toggle of the track's current
                                    // `SpawnRequestRequired` flag. The flag itself changes only in
                                    // states 18 and 19, after the neighbour's reply is confirmed.
                                    if (!track.SpawnRequestRequired)
                                        commSystem.RequestMacroButton("DispatcherRequiresApprovalofTrains", list, 16, this, track);
                                    else
                                        commSystem.RequestMacroButton("DispatcherCancelsApprovalofTrains", list, 17, this, track);
                                }
                            }
                        }
                        commSystem.RequestCancelButton(12, this);
                        break;
                    }
                    break;
                case 16:
                    if (Delay(3000, 1000))
                    {
                        macros["TRACK"] = SelectedTrack.FriendlyName;
                        commSystem.FloatBit(thisName, "NeighbourRepeatsApprovalofTrains", this);
                        commSystem.RequestButton("ConfirmMessage", 18, this);
                        break;
                    }
                    break;
                case 17:
                    if (Delay(3000, 1000))
                    {
                        macros["TRACK"] = SelectedTrack.FriendlyName;
                        commSystem.FloatBit(thisName, "NeighbourRepeatsCancellationApprovalofTrains", this);
                        commSystem.RequestButton("ConfirmMessage", 19, this);
                        break;
                    }
                    break;
                case 18:
                    SelectedTrack.SpawnRequestRequired = true;
                    SendResult(CommResult.Ack);
                    commSystem.EndOutGoingConversation(this);
                    break;
                case 19:
                    SelectedTrack.SpawnRequestRequired = false;
                    SendResult(CommResult.Ack);
                    commSystem.EndOutGoingConversation(this);
                    break;
                case 20:
                    if (Delay(3000, 1000))
                    {
                        commSystem.FloatBit(thisName, "DispatcherAcceptsPreviouslyDeniedTrainResponse", this);
                        commSystem.RequestButton("ConfirmMessage", 21, this);
                        break;
                    }
                    break;
                case 21:
                    // Re-authorises the refused timetable entry picked in
                    // `AcceptPrevRefusedTrains`. The block also records the entry's train as the
                    // one expected from the neighbour, which state 1 later checks.
                    SelectedTimeTableItem.Authorized = true;
                    SelectedTimeTableItem.Refused = false;
                    if (automaticBlock != null)
                        automaticBlock.TrainToReceiveFromNeighbour = SelectedTimeTableItem.Train_ID;
                    SendResult(CommResult.Ack);
                    commSystem.EndOutGoingConversation(this);
                    break;
                case 22:
                    // One button per red-cap destination, each carrying its destination to state
                    // 23. Cancelling here goes to state 6, which ends the call with Ack.
                    foreach (string destination in CalledRedCap.Destinations)
                        commSystem.RequestMacroButton("DispatcherCallsRedCapIssueWrittenOrderForDestination", new[] { "DESTINATION", destination }, 23, this, destination);
                    commSystem.RequestCancelButton(6, this);
                    break;
                case 23:
                    if (Delay(300, 100))
                    {
                        // Uses a shorter delay than other states. The two numbers passed are case
                        // labels of this switch: 24 and 22.
                        simulation.TriggerCrossingWO(this, 24, 22, MultiPlayerID);
                    }
                    break;
                case 24:
                    if (Delay(3000, 1000))
                    {
                        // From here the dispatcher can issue another order (22), cancel one (100)
                        // or finish (50).
                        if (!macros.ContainsKey("DESTINATION"))
                            macros.Add("DESTINATION", SelectedDestination);
                        else
                            macros["DESTINATION"] = SelectedDestination;
                        commSystem.FloatBit(thisName, "DispatcherCallsRedCapConfirmForDestination", this);
                        commSystem.RequestButton("DispatcherCallsRedCapAdditionalOrder", 22, this);
                        commSystem.RequestButton("DispatcherCallsRedCapMoreCancel", 100, this);
                        commSystem.RequestButton("DispatcherCallsRedCapComplete", 50, this);
                    }
                    break;
                case 50:
                    // Unlike the terminal states 6–21, which call `EndOutGoingConversation`, this
                    // finish calls `EndConversation`.
                    SendResult(CommResult.Ack);
                    commSystem.EndConversation(this);
                    break;
                case 100:
                    if (Delay(3000, 1000))
                    {
                        commSystem.FloatBit(thisName, "DispatcherCallsRedCapCancelWhich", this);
                        // With no destinations, only the question is floated and no button is
                        // requested in this state.
                        if (CalledRedCap.Destinations.Count > 0)
                        {
                            foreach (string destination in CalledRedCap.Destinations)
                                commSystem.RequestMacroButton("DispatcherCallsRedCapCancelSpecify", new[] { "DESTINATION", destination }, 101, this, destination);
                        }
                    }
                    break;
                case 101:
                    if (Delay(3000, 1000))
                    {
                        // The destination is cleared before the confirmation shows, then the same
                        // three follow-up choices as state 24 are offered.
                        CalledRedCap.Clear(SelectedDestination);
                        if (!macros.ContainsKey("DESTINATION"))
                            macros.Add("DESTINATION", SelectedDestination);
                        else
                            macros["DESTINATION"] = SelectedDestination;
                        commSystem.FloatBit(thisName, "DispatcherCallsRedCapCancelSpecifyConfirm", this);
                        commSystem.RequestButton("DispatcherCallsRedCapMoreOrders", 22, this);
                        commSystem.RequestButton("DispatcherCallsRedCapMoreCancel", 100, this);
                        commSystem.RequestButton("DispatcherCallsRedCapComplete", 50, this);
                    }
                    break;
                case 1000:
                    // select the train of the conversation.
                    SelectedTrain = simulation.consistList.WithTrainID(SelectedOperatorDestination);
                    if (SelectedTrain == null)
                    {
                        State = 1001;
                        break;
                    }
                    if (SelectedTrain.EndNX.ToUpper() != neighbourName.ToUpper())
                    {
                        State = 1001;
                        break;
                    }
                    // check of the neighbour sending can be accepted
                    bool canBeAccepted = true;
                    bool shortNotice = false;
                    DateTime departureTime = simulation.timer.Now;
                    PlatformItemList platformStops = SelectedTrain.PlatformStops;
                    // Departure time is the last platform stop's departure when it has one.
                    // Otherwise it is the current time, so the wait is zero.
                    if (platformStops.Count > 0)
                        if (platformStops[platformStops.Count - 1].HasDepartureTime)
                            departureTime = platformStops[platformStops.Count - 1].Depart;

                    TimeSpan timeUntilDeparture = departureTime - simulation.timer.Now;
                    // For example, a departure at 12:30 checked at 12:15 gives 15 minutes. That is
                    // over 10, so `shortNotice` becomes true and state 1005 denies. A departure at
                    // 12:20 gives 5 minutes, so state 1002 accepts and states the time.
                    if (timeUntilDeparture.TotalMinutes > 10)
                        shortNotice = true;

                    // A block that already has a train to receive or to send denies the request
                    // (1003), whatever the timing.
                    if (!string.IsNullOrEmpty(automaticBlock.TrainToReceiveFromNeighbour) ||
                        !string.IsNullOrEmpty(automaticBlock.TrainToSendToNeighbour))
                        canBeAccepted = false;

                    if (canBeAccepted)
                    {
                        if (shortNotice)
                        {
                            State = 1005;
                        }
                        else
                        {
                            macros["TIME"] = DateHelper.FormatTime(departureTime);
                            State = 1002;
                        }
                    }
                    else
                    {
                        State = 1003;
                    }
                    break;
                case 1001:
                    if (Delay(3000, 1000))
                    {
                        commSystem.FloatBit(thisName, "DispatcherRequestsTrainSendWithDirChange_BadTrain", this);
                        // "EatIt" forces the direction change anyway at a salary penalty (1004).
                        // "Sorry" simply ends (50).
                        commSystem.RequestButton("DispatcherRequestsTrainSendWithDirChange_BadTrain_EatIt", 1004, this);
                        commSystem.RequestButton("DispatcherRequestsTrainSendWithDirChange_BadTrain_Sorry", 50, this);
                    }
                    break;
                case 1002:
                    if (Delay(3000, 1000))
                    {
                        commSystem.FloatBit(thisName, "DispatcherRequestsTrainSendWithDirChange_Accept", this);
                        commSystem.RequestButton("DispatcherRequestsTrainSendWithDirChange_Accept2", 10020, this);
                    }
                    break;
                case 1003:
                    if (Delay(3000, 1000))
                    {
                        commSystem.FloatBit(thisName, "DispatcherRequestsTrainSendWithDirChange_Deny", this);
                        commSystem.RequestButton("DispatcherRequestsTrainSendWithDirChange_DenyComplete", 50, this);
                    }
                    break;
                case 1004:
                    // Moves straight to state 50 with no delay or message. The block's direction
                    // change is still set up, and the rude-dispatcher salary value is applied
                    // once.
                    automaticBlock.DelaySetDirTowardsNeighbour();
                    simulation.salary.Update(RenviRen.GamePlay.Salary.SalaryValues.DispatcherWasVeryRude);
                    State = 50;
                    break;
                case 1005:
                    if (Delay(3000, 1000))
                    {
                        commSystem.FloatBit(thisName, "DispatcherRequestsTrainSendWithDirChange_Deny", this);
                        commSystem.RequestButton("DispatcherRequestsTrainSendWithDirChange_DenyComplete", 50, this);
                    }
                    break;
                case 1100:
                    // Expects the IN and OUT macros to hold train IDs already. A missing IN train
                    // goes to state 1102. A missing OUT train, or one bound elsewhere, goes to
                    // 1101. A block already sending goes to 1104. Otherwise 1103 accepts.
                    Consist inConsist = simulation.consistList.WithTrainID(macros["IN"]);
                    Consist outConsist = simulation.consistList.WithTrainID(macros["OUT"]);
                    if (inConsist == null)
                    {
                        State = 1102;
                    }
                    else
                    {
                        if (outConsist == null)
                        {
                            State = 1101;
                        }
                        else
                        {
                            // As in state 1000, both sides are upper-cased, so the match ignores
                            // case.
                            if (outConsist.EndNX.ToUpper() != neighbourName)
                            {
                                State = 1101;
                            }
                            else
                            {
                                // can we receive this train?
                                bool canBeReceived = true;
                                if (!string.IsNullOrEmpty(automaticBlock.TrainToSendToNeighbour))
                                    canBeReceived = false;

                                if (canBeReceived)
                                {
                                    State = 1103;
                                }
                                else
                                {
                                    State = 1104;
                                }
                            }
                        }
                    }
                    break;
                case 1101:
                    if (Delay(3000, 1000))
                    {
                        commSystem.FloatBit(thisName, "DispatcherConditionalAcceptance_BadTrain", this);
                        // Forcing the acceptance (1105) is offered only while the block expects no
                        // train in either direction.
                        if (string.IsNullOrEmpty(automaticBlock.TrainToReceiveFromNeighbour)
                            && string.IsNullOrEmpty(automaticBlock.TrainToSendToNeighbour))
                            commSystem.RequestButton("DispatcherConditionalAcceptance_BadTrain_EatIt", 1105, this);
                        commSystem.RequestButton("DispatcherConditionalAcceptance_BadTrain_Sorry", 50, this);
                    }
                    break;
                case 1102:
                    if (Delay(3000, 1000))
                    {
                        commSystem.FloatBit(thisName, "DispatcherConditionalAcceptance_BadReceiveTrain", this);
                        commSystem.RequestButton("DispatcherConditionalAcceptance_BadReceiveTrain_Complete", 50, this);
                    }
                    break;
                case 1103:
                    if (Delay(3000, 1000))
                    {
                        commSystem.FloatBit(thisName, "DispatcherConditionalAcceptance_Accept", this);
                        commSystem.RequestButton("DispatcherConditionalAcceptance_AcceptComplete", 1106, this);
                    }
                    break;
                case 1104:
                    if (Delay(3000, 1000))
                    {
                        commSystem.FloatBit(thisName, "DispatcherConditionalAcceptance_Deny", this);
                        commSystem.RequestButton("DispatcherConditionalAcceptance_Deny_Complete", 50, this);
                    }
                    break;
                case 1105:
                    // Same check as in state 1. If the expected train has already passed, the IN
                    // train becomes the block's train to send. Otherwise the neighbour is prepared
                    // with the OUT and IN trains.
                    if (!automaticBlock.IsFullBlockOccupied && automaticBlock.LastVisitedTrain == automaticBlock.TrainToReceiveFromNeighbour)
                    {
                        automaticBlock.TrainToReceiveFromNeighbour = string.Empty;
                        automaticBlock.TrainToSendToNeighbour = macros["IN"];
                    }
                    else
                    {
                        automaticBlock.PrepareNeighbourToReceive(macros["OUT"], macros["IN"]);
                    }
                    // The block update and the pay reduction happen once, then the conversation
                    // ends.
                    simulation.salary.Update(RenviRen.GamePlay.Salary.SalaryValues.DispatcherWasVeryRude);
                    State = 50;
                    break;
                case 1106:
                    // The block update runs in the same step as the acknowledgement, then the
                    // state moves straight to 50 without a further button.
                    if (Delay(2000, 1000))
                    {
                        commSystem.FloatBit(thisName, "NeighbourAcknowledge", this);
                        if (!automaticBlock.IsFullBlockOccupied && automaticBlock.LastVisitedTrain == automaticBlock.TrainToReceiveFromNeighbour)
                        {
                            automaticBlock.TrainToReceiveFromNeighbour = string.Empty;
                            automaticBlock.TrainToSendToNeighbour = macros["IN"];
                        }
                        else
                        {
                            automaticBlock.PrepareNeighbourToReceive(macros["OUT"], macros["IN"]);
                        }
                        State = 50;
                    }
                    break;
                case 1200:
                    if (Delay(3000, 1000))
                    {
                        commSystem.FloatBit(thisName, "DispatcherConditionalAcceptance_CancelConfirm", this);
                        commSystem.RequestButton("DispatcherConditionalAcceptance_CancelComplete", 50, this);
                        // The block's conditional acceptance is cancelled when the confirmation is
                        // shown, not when the closing button is pressed.
                        automaticBlock.CancelConditionalAcceptance();
                    }
                    break;
                case 1400:
                    if (Delay(3000, 1000))
                    {
                        macros["TRACK"] = selectedTrack.FriendlyName;
                        // Denied if a train is already being set on the track, if the track is
                        // occupied, or if nothing can spawn into its first block. Only an allowed
                        // request records `SelectedTrain` as the train being set.
                        if (!string.IsNullOrEmpty(SelectedTrack.TrainBeingSetToNeighbour) || SelectedTrack.Occupied ||
                            !Track.CanSpawnIntoFirstBlock(SelectedTrack, simulation.network))
                        {
                            commSystem.FloatBit(thisName, "DispatcherRequestsSendTrainOnTrack_Deny", this);
                        }
                        else
                        {
                            commSystem.FloatBit(thisName, "DispatcherRequestsSendTrainOnTrack_Allow", this);
                            SelectedTrack.TrainBeingSetToNeighbour = SelectedTrain.ID;
                        }
                        commSystem.RequestButton("DispatcherRequestsSendTrainOnTrack_Complete", 50, this);
                    }
                    break;
                case 1500:
                    if (Delay(3000, 1000))
                    {
                        commSystem.FloatBit(thisName, "DispatcherConditionalAcceptance_CancelConfirm", this);
                        commSystem.RequestButton("DispatcherConditionalAcceptance_CancelComplete", 50, this);
                        // Clears the train offered on this track, so `GenerateNeighbourAcceptance`
                        // can offer trains for the track again.
                        SelectedTrack.TrainBeingSetToNeighbour = string.Empty;
                    }
                    break;
                case 10020:
                    if (Delay(3000, 1000))
                    {
                        commSystem.FloatBit(thisName, "DispatcherRequestsTrainSendWithDirChange_AcceptComplete", this);
                        commSystem.RequestButton("DispatcherRequestsTrainSendWithDirChange_AcceptComplete2", 50, this);
                        // Runs together with the acceptance text. The block turns toward the
                        // neighbour and records the selected train as its train to send, which
                        // blocks later requests in states 1000 and 1100.
                        automaticBlock.DelaySetDirTowardsNeighbour();
                        automaticBlock.TrainToSendToNeighbour = SelectedTrain.ID;
                    }
                    break;
            }
        }

        /// <summary>
        /// Offers a "previously denied train" button for each refused timetable entry whose entry
        /// track is one of the neighbour's tracks and is unoccupied. Each button carries the
        /// `TimeTableItem` to state 20.
        /// </summary>
        private void AcceptPrevRefusedTrains(List<Track> neighboursTracks)
        {
            // if a train was previously refused, but is now at the gate of a network, the neighbour should be pinged with the message
            // that a previously refused train is now approaching the neighbours network
            string[] list = new string[] {"TRAIN", string.Empty};
            // Entries whose entry point names no known track are skipped.
            foreach (TimeTableItem tableItem in simulation.schedule.Table)
            {
                if (tableItem.Refused)
                {
                    // check if the train is at one of the neighbour's entry tracks
                    Track entryPoint = simulation.TrackByDescription(tableItem.EntryPoint);
                    if (entryPoint != null)
                    {
                        // find out if the train is at his track
                        if (neighboursTracks.Contains(entryPoint))
                        {
                            if (!entryPoint.Occupied)
                            {
                                list[0] = "TRAIN";
                                list[1] = tableItem.Train_ID;
                                // AUTHORIZEDTRK is overwritten for each matching entry, so after
                                // the loop it holds the track of the last match only.
                                if (macros.ContainsKey("AUTHORIZEDTRK"))
                                    macros["AUTHORIZEDTRK"] = entryPoint.FriendlyName;
                                else
                                    macros.Add("AUTHORIZEDTRK", entryPoint.FriendlyName);

                                commSystem.RequestMacroButton("DispatcherAcceptsPreviouslyDeniedTrain", list, 20, this, tableItem);                                
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Offers trains to send on each neighbour track, only when the spawn track exists and has
        /// `NeighbourMustAcceptTrains` set. A track already sending gets only a cancel button
        /// (1500). A free track gets one offer (1400) per eligible train.
        /// </summary>
        private void GenerateNeighbourAcceptance(Track spawnTrackToNeighbour, List<Track> neighboursTracks)
        {
            if (spawnTrackToNeighbour != null)
            {
                if (spawnTrackToNeighbour.NeighbourMustAcceptTrains)
                {
                    // Trains already being set on any neighbour track are gathered first. This
                    // keeps the same train from being offered on a second track.
                    List<string> sendingTrains = new List<string>();
                    foreach (Track track in neighboursTracks)
                    {
                        if (!string.IsNullOrEmpty(track.TrainBeingSetToNeighbour))
                        {
                            sendingTrains.Add(track.TrainBeingSetToNeighbour);
                        }
                    }
                    // we must first find the train for a track....
                    foreach (Track track in neighboursTracks)
                    {
                        if (string.IsNullOrEmpty(track.TrainBeingSetToNeighbour))
                        {
                            // Trains leave toward the neighbour against the track's spawn
                            // direction. That direction picks the track's left or right
                            // destination used to filter offerable trains.
                            Vehicles.Direction neighbourDir = Consist.Opposite(Consist.Sig2Veh(track.SpawnDirection));
                            string headedDestination = "";
                            if (neighbourDir == Vehicles.Direction.Left)
                                headedDestination = track.HeadedTowardsLeft;
                            else
                                headedDestination = track.HeadedTowardsRight;

                            List<Consist> offerable =
                                simulation.consistList.GetOfferableTrainsGoing(neighbourDir, headedDestination);
                            foreach (Consist con in offerable)
                            {
                                if (!sendingTrains.Contains(con.ID))
                                {
                                    string[] list = new string[] {"TRAIN", con.ID};
                                    // TRACK is overwritten for each offer, so after the loop it
                                    // names the last track offered. The button payload carries
                                    // both the consist and the track.
                                    macros["TRACK"] = track.FriendlyName;
                                    object[] send = new object[] {con, track};
                                    commSystem.RequestMacroButton("DispatcherRequestsSendTrainOnTrack", list, 1400, this,
                                        send);
                                }
                            }
                        }
                        else
                        {
                            commSystem.RequestMacroButton("DispatcherConditionalAcceptance_Cancel", new[] { "TRAIN", track.TrainBeingSetToNeighbour }, 1500, this, track);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Joins train IDs with " - ". For example, [12, 34, 56] gives "12 - 34 - 56", a single
        /// train gives just its ID, and an empty list gives an empty string.
        /// </summary>
        private string ConvertTrainListToConversationMacro(List<Consist> trainsHeadedForDispatcher)
        {
            StringBuilder sb = new StringBuilder();
            for (int index = 0; index < trainsHeadedForDispatcher.Count; index++)
            {
                sb.Append(trainsHeadedForDispatcher[index].ID);
                if (index < trainsHeadedForDispatcher.Count - 1)
                    sb.Append(" - ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Drives a driver's report that a signal shows the wrong direction. The dispatcher answers
        /// either that the direction is wrong (3, ending with Proceed) or that the signal is wrong
        /// (4, ending with Wait).
        /// </summary>
        private void F_TrainStoppedAtSignalWrongDirection()
        {
            switch (State)
            {
                case -1:
                    if (!Success)
                    {
                        if (Answered)
                            commSystem.FloatMsg("     ***** " + simulation.Loc.Get(GameText.Number.Time) + " *****", this);

                        // Here the result is sent before the conversation ends, the reverse of the
                        // order in `F_DispatcherCallsNeighbour`.
                        SendResult(CommResult.Indeterminate);
                        commSystem.EndConversation(this);
                    }
                    break;
                case 1:
                    commSystem.RequestButton("Introduction", 2, this);
                    break;
                case 2:
                    if (Delay(3000, 1000))
                    {
                        commSystem.FloatBit(thisName, "DriverCallsSignalShowsWrongDirection", this);
                        commSystem.RequestButton("DispatcherResponseWrongDirection", 3, this);
                        commSystem.RequestButton("DispatcherResponseSignalWrongDirection", 4, this);
                    }
                    break;
                case 3:
                    if (Delay(3000, 1000))
                    {
                        commSystem.FloatBit(thisName, "DriverResponseToWrongDirection", this);
                        commSystem.RequestButton("ConfirmMessage", 5, this);
                    }
                    break;
                case 4:
                    if (Delay(3000, 1000))
                    {
                        commSystem.FloatBit(thisName, "DriverResponseToWrongDirectionSignal", this);
                        commSystem.RequestButton("ConfirmMessage", 6, this);
                    }
                    break;
                case 5:
                    SendResult(CommResult.Proceed);
                    commSystem.EndConversation(this);
                    break;
                case 6:
                    SendResult(CommResult.Wait);
                    commSystem.EndConversation(this);
                    break;
            }
        }

        /// <summary>
        /// Drives the neighbour's notice of an arriving extra train: an introduction, the notice,
        /// then a confirmation. It ends with Ack.
        /// </summary>
        private void F_NeighbourNotifiesArrivingExtraTrain()
        {
            switch (State)
            {
                case -1:
                    // On failure this state only sends Indeterminate. It does not end the
                    // conversation.
                    if (!Success)
                    {
                        if (Answered)
                            commSystem.FloatMsg("     ***** " + simulation.Loc.Get(GameText.Number.Time) + " *****", this);

                        SendResult(CommResult.Indeterminate);
                    }
                    break;
                case 1:
                    commSystem.RequestButton("Introduction", 2, this);
                    break;
                case 2:
                    if (Delay(3000, 1000))
                    {
                        commSystem.FloatBit(thisName, "NeighbourNotifiesArrivingExtra", this);
                        commSystem.RequestButton("ConfirmationNeighbourNotifiesArrivingExtra", 3, this);
                    }
                    break;
                case 3:
                    if (Delay(3000, 1000))
                    {
                        // The neighbour's closing confirmation, the Ack and the end of the
                        // conversation all happen in the single delayed step. No button is
                        // requested.
                        commSystem.FloatBit(thisName, "NeighbourConfirmMessage", this);
                        SendResult(CommResult.Ack);
                        commSystem.EndConversation(this);
                    }
                    break;
            }
        }

        /// <summary>
        /// Same three-step flow as `F_NeighbourNotifiesArrivingExtraTrain`, with the FAC-train
        /// message texts.
        /// </summary>
        private void F_NeighbourNotifiesArrivingFACTrain()
        {
            switch (State)
            {
                case -1:
                    if (!Success)
                    {
                        if (Answered)
                            commSystem.FloatMsg("     ***** " + simulation.Loc.Get(GameText.Number.Time) + " *****", this);

                        SendResult(CommResult.Indeterminate);
                    }
                    break;
                case 1:
                    commSystem.RequestButton("Introduction", 2, this);
                    break;
                case 2:
                    if (Delay(3000, 1000))
                    {
                        commSystem.FloatBit(thisName, "NeighbourNotifiesArrivingFAC", this);
                        commSystem.RequestButton("ConfirmationNeighbourNotifiesArrivingFAC", 3, this);
                    }
                    break;
                case 3:
                    if (Delay(3000, 1000))
                    {
                        // As for the extra train, the last delayed step floats the confirmation,
                        // sends Ack and ends the conversation with no button.
                        commSystem.FloatBit(thisName, "NeighbourConfirmMessage", this);
                        SendResult(CommResult.Ack);
                        commSystem.EndConversation(this);
                    }
                    break;
            }
        }
    }
}
