/*
 * Part of the Sim class that animates each track's platform code and train-type indicators toward
 * their targets, spawns a timetabled train onto a switch-lock spawn stack, and opens a neighbour's
 * complaint conversation with the dispatcher. It also drives scenario tutorials: queued events
 * start one at a time, in list order, when their begin trigger holds, and active events are
 * retired when their end trigger holds. Starting an event shows its text box and finishing it
 * clears the box. Validation methods check each event's trigger references against the loaded
 * layout before play. The switch-selection property raises its event on every assignment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Crossings;
using RenviRen.TimeTable;
using System.Windows.Forms;
using RenviRen.Vehicles;
using RenviRen.MovementOrders;
using RenviRen.UI.Buttons;
using RenviRen.UI;
using RenviRen.Comm;
using Common;
using Common.Helpers;
using RenviRen.GamePlay.FreeShunting;
using RenviRen.Simulation.Scenarios;
using RenviRen.GamePlay;
using RenviRen.UI.Enhancements;

namespace RenviRen.Simulation
{
    public partial class Sim
    {
        #region High Resolution Timer

        /// <summary>
        /// Only runs when the CTAWINDOWENABLED setting is false. On each tick, every track whose
        /// current value differs from its target moves one unit toward it once its deadline has
        /// passed, so the displayed value scrolls rather than jumping. All delays are divided by
        /// timer.SpeedMultiplier. For example, at a multiplier of 2 a one-second step becomes 500
        /// ms.
        /// </summary>
        private void hiResTimer_Tick(object sender, EventArgs e)
        {
            if (!(bool)Settings["CTAWINDOWENABLED"])
            {
                foreach (Track t in tracks)
                {
                    // When the values are equal, the deadline goes back to DateTime.MaxValue, so a
                    // later target change waits a full initial interval before its first step.
                    if (t.CurrentPlatformCode != t.TargetPlatformCode)
                    {
                        // DateTime.MaxValue marks an idle indicator. The first tick that sees a
                        // mismatch only schedules the first step, 1000 / SpeedMultiplier ms ahead,
                        // and does not step immediately.
                        if (t.CTAScrollOverrideTime == DateTime.MaxValue)
                            t.CTAScrollOverrideTime = DateTime.Now.AddMilliseconds(1000.0 / timer.SpeedMultiplier);

                        if (t.CTAScrollOverrideTime < DateTime.Now)
                        {
                            // The sign of the gap decides the direction, so each step changes the
                            // value by exactly one and it never overshoots the target.
                            if (t.CurrentPlatformCode < t.TargetPlatformCode)
                                t.CurrentPlatformCode += 1;
                            else
                                t.CurrentPlatformCode -= 1;

                            // The distance left after this step picks the next delay, so large
                            // gaps scroll faster. For example, current 2 and target 12 step to 3,
                            // leaving 9 (> 6), so the next step comes after 800 ms at multiplier
                            // 1. A gap of 2 waits 1000 ms.
                            var distBetween = Math.Abs(t.CurrentPlatformCode - t.TargetPlatformCode);
                            
                            if (distBetween > 6)
                                t.CTAScrollOverrideTime = DateTime.Now.AddMilliseconds(800.0 / timer.SpeedMultiplier);
                            else if (distBetween > 3)
                                t.CTAScrollOverrideTime = DateTime.Now.AddMilliseconds(900.0 / timer.SpeedMultiplier);
                            else
                                t.CTAScrollOverrideTime = DateTime.Now.AddMilliseconds(1000.0 / timer.SpeedMultiplier);
                        }
                    }
                    else
                        t.CTAScrollOverrideTime = DateTime.MaxValue;
                    // Same stepping for the train-type indicator. It uses its own deadline field,
                    // so platform code and train type scroll independently on the same tick.
                    if (t.CurrentPlatformTrainType != t.TargetTrainType)
                    {
                        if (t.CTATrainTypeScrollOverrideTime == DateTime.MaxValue)
                            t.CTATrainTypeScrollOverrideTime = DateTime.Now.AddMilliseconds(1000.0 / timer.SpeedMultiplier);

                        if (t.CTATrainTypeScrollOverrideTime < DateTime.Now)
                        {
                            if (t.CurrentPlatformTrainType < t.TargetTrainType)
                                t.CurrentPlatformTrainType += 1;
                            else
                                t.CurrentPlatformTrainType -= 1;

                            var distBetween = Math.Abs(t.CurrentPlatformTrainType - t.TargetTrainType);

                            if (distBetween > 6)
                                t.CTATrainTypeScrollOverrideTime = DateTime.Now.AddMilliseconds(800.0 / timer.SpeedMultiplier);
                            else if (distBetween > 3)
                                t.CTATrainTypeScrollOverrideTime = DateTime.Now.AddMilliseconds(900.0 / timer.SpeedMultiplier);
                            else
                                t.CTATrainTypeScrollOverrideTime = DateTime.Now.AddMilliseconds(1000.0 / timer.SpeedMultiplier);
                        }
                    }
                    else
                        t.CTATrainTypeScrollOverrideTime = DateTime.MaxValue;
                }
            } 
        }

        /// <summary>
        /// Returns false when trainID is not in the schedule's reference list or placement fails.
        /// Otherwise it builds a ScenarioExistingConsist from the timetable item and places the
        /// train at the far end of a track chosen from the spawn track's stack. It then leaves the
        /// train waiting there for its switch lock, and returns true.
        /// </summary>
        private bool SpawnSwitchLockTrain(string trainID, Track track)
        {
            var ret = false;
            var tti = schedule.FindInReference(trainID);
            if (tti != null)
            {
                var scenario = new ScenarioExistingConsist();
                scenario.Unstaffed = false;
                scenario.type = tti.Train_Type;
                // A timetable item without orders gets an empty MovementOrderList, so the placed
                // consist always has an order list.
                scenario.orders = tti.Orders ?? new MovementOrderList();
                scenario.isEngineeringTrain = tti.IsEngineeringTrain;
                scenario.isFACTrain = tti.FAC;
                scenario.TrainInstructions = tti.TrainInstructions;
                scenario.StartNX = tti.Start_NX;
                scenario.EndNX = tti.End_NX;
                scenario.DB_ID = tti.DB_ID;
                scenario.ID = tti.Train_ID;
                // The direction must be set before GetVehicles, which builds the vehicle list for
                // that direction.
                scenario.direction = Consist.Sig2Veh(track.SpawnDirection);

                var vehs = schedule.GetVehicles(tti, scenario.direction);

                // The spawn stack picks the index from whether the vehicle list is electric. That
                // choice decides which stack member the train appears on.
                var i = track.SpawnTrackStack.GetTrack(vehs.IsElectricTrain);
                var spawnTrack = track.SpawnTrackStack[i];
                scenario.tracks = new List<string>();
                scenario.tracks.Add(spawnTrack.Description);
                scenario.consistTemplate = tti.ConsistTemplate;
                scenario.commDestination = tti.HeadedTowards;
                scenario.destination = tti.End_NX;
                scenario.physics = tti.TrainModel;
                scenario.rawUnvisitedPlatformData = tti.RawPlatformDataString;
                // The train starts with all its platform data unvisited and an empty visited
                // string.
                scenario.rawVisitedPlatformData = "";

                // Leaves room for the whole train plus 10 before the track's end. For example, a
                // track of Length 300 and a train of Length 120 give a distance of 170.
                scenario.distance = spawnTrack.Length - vehs.Length - 10;

                // PlaceExistingTrainInLocation can return null. In that case no reservation or
                // lock state is touched and the method returns false.
                var c = schedule.PlaceExistingTrainInLocation(scenario);
                if (c != null)
                {
                    // The steps below need the placed consist, so they run only after placement
                    // succeeds.
                    spawnTrack.GetReservation(c);
                    c.WaitingOnStack = true;
                    // The switch lock comes from the stack that holds the last track the consist
                    // occupies.
                    var glockToTake = c.On.Last.MemberOfStack.SwitchLock;
                    // Points the stack's access at the lock's track in the consist's current
                    // direction, so the train's way out of the stack leads through that lock.
                    c.On.Last.MemberOfStack.Access.SetNext(glockToTake.Track, c.CurrentDirection);
                    c.SetGLockEntryInfo(glockToTake);
                    // The consist waits for a timeout whose length
                    // Consist.GLockDelayInMilliSeconds computes for this consist.
                    c.SetTimeOut(Consist.GLockDelayInMilliSeconds(c));
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Looks up the track by its description and derives a title-cased neighbour name from it.
        /// It then opens a NeighbourComplainsUnannouncedTrain conversation in which the neighbour
        /// calls the dispatcher.
        /// </summary>
        internal void NeighbourComplainsBadTrainExit(string Track, string Train_ID)
        {
            var trk = TrackByDescription(Track);
            // The track's own description is the key passed to NeighbourName.
            var northernNeighbour = trk.Description;
            var neighbourName = StringHelper.TitleCase(NeighbourName(northernNeighbour));
            // The localised "Dispatcher" label is prefixed to the neighbour name, and the result
            // is used for both label arguments of the conversation.
            string direction = Loc.Get(0, "Dispatcher");
            var conv = new CommConversation(this, CommConversation.ConversationType.NeighbourComplainsUnannouncedTrain,
                                            direction + " " + neighbourName,
                                            direction + " " + neighbourName,
                                            this);
            // Supplies the NEIGHBOUR and THISBOX macro values for the conversation. The macro
            // dictionary is created fresh for every call.
            conv.macros = new Dictionary<string, string>();
            conv.macros.Add("NEIGHBOUR", neighbourName);
            conv.macros.Add("THISBOX", ThisBox);
            // The transceivers are passed as Neighbour, then Dispatcher.
            conv.Call(neighbourName, CommSystem.Transceivers.Neighbour, CommSystem.Transceivers.Dispatcher);
        }
        #endregion

        #region Tutorial events and messages
        
        #region Tutorials
        /// <summary>
        /// Created lazily on first access, so callers never see null.
        /// </summary>
        private TutorialInfo SimTutorialInformation
        {
            get { return simTutorialInformation ?? (simTutorialInformation = new TutorialInfo()); }
        }

        /// <summary>
        /// Handles endings before starts. A wait-begin event needs an empty active list, so the
        /// next queued event can start in the same call as the last active one ends. At most one
        /// new event starts per call, always the head of Scenario.TutorialEvents, so events begin
        /// strictly in list order.
        /// </summary>
        private void TryDoNextTutorialEvent()
        {
            // First - see if any we should end now
            if (SimTutorialInformation.CurrEvents.Count > 0)
                foreach (var tEvent in SimTutorialInformation.CurrEvents.ToArray())
                {
                    if (CanExecuteTutorialEvent(tEvent.TriggerInfoEnd))
                    {
                        SimTutorialInformation.CurrEvents.Remove(tEvent);
                        TutorialEventEnd(tEvent);
                    }
                }

            // Now, figure out if there are more events to be started
            if (Scenario.TutorialEvents.Count > 0 &&
                CanExecuteTutorialEvent(Scenario.TutorialEvents[0].TriggerInfoBegin))
            {
                // TutorialEventBegin runs before the event is added to CurrEvents. A relative end
                // trigger is therefore already converted to an absolute time before any end check
                // sees it.
                TutorialEventBegin(Scenario.TutorialEvents[0]);
                SimTutorialInformation.CurrEvents.Add(Scenario.TutorialEvents[0]);
                // The started event moves from the scenario queue to the active list, and the next
                // event becomes the new head.
                Scenario.TutorialEvents.RemoveAt(0);
            }
        }

        /// <summary>
        /// Checks every event and returns false if any one fails. An empty list returns true. After
        /// each failure the user can answer No to stop checking the rest. The result is still
        /// false.
        /// </summary>
        private bool TutorialHasValidEvents(List<TutorialEvent> list)
        {
            bool success = true;
            foreach (var tEvent in list)
            {
                string failureString;
                if (!CheckTutorialData(tEvent, out failureString))
                {
                    success = false;
                    if (MessageBox.Show("Tutorial Error: " + failureString + "\r\n\r\nContinue checking for errors?", "",
                                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                        break;
                }
            }
            return success;
        }

        /// <summary>
        /// Checks an event's begin trigger, then its end trigger. A begin trigger of the wait or
        /// absolute-time kind needs no layout check, and a relative-time begin trigger is rejected.
        /// An end trigger of the wait kind is rejected, and absolute- or relative-time end triggers
        /// pass unchecked. Every other trigger goes to CheckTutorialEvent. error stays "OK" on
        /// success.
        /// </summary>
        public bool CheckTutorialData(TutorialEvent tEvent, out string error)
        {
            error = "OK";
            // The label is at most MAXFAILUREOFFSET characters, but never longer than Length - 1.
            // So a text shorter than that limit loses its last character: a 12-character text
            // yields 11.
            string eventName = tEvent.Text.Substring(0, Math.Min(MAXFAILUREOFFSET, tEvent.Text.Length - 1));
            if (!tEvent.TriggerInfoBegin.IsWaitEvent && !tEvent.TriggerInfoBegin.IsAbsoluteTimeEvent)
            {
                if (tEvent.TriggerInfoBegin.IsRelativeTimeEvent)
                {
                    // Relative times are resolved only for end triggers, in TutorialEventBegin, so
                    // a begin trigger would have no base time.
                    error = String.Format("{0}... cannot have a relative time begin trigger", eventName);
                    return false;
                }
                else if (!CheckTutorialEvent(tEvent.TriggerInfoBegin, eventName, out error))
                {
                    return false;
                }
            }
            // A wait trigger only means "no active events". That condition is checked only when an
            // event is about to begin.
            if (tEvent.TriggerInfoEnd.IsWaitEvent)
            {
                error = String.Format("{0}... cannot have a 'wait' end trigger", eventName);
                return false;
            }
            else if (!tEvent.TriggerInfoEnd.IsAbsoluteTimeEvent)
            {
                if (!tEvent.TriggerInfoEnd.IsRelativeTimeEvent)
                    if (!CheckTutorialEvent(tEvent.TriggerInfoEnd, eventName, out error))
                        return false;
            }
            return true;
        }

        /// <summary>
        /// For each criteria type, the identifier must resolve to an existing layout object. For
        /// most types, the state string must also be one this type understands. The comparisons are
        /// case-sensitive apart from the endbutton name. A criteria type with no case here passes.
        /// Signal states are not validated, because CanExecuteTutorialEvent compares aspects
        /// case-insensitively.
        /// </summary>
        private bool CheckTutorialEvent(TutorialEvent.CriteriaInfo info, string eventName, out string error)
        {
            error = "OK";
            switch (info.type)
            {
                case TutorialEvent.CriteriaType.Signal:
                    if (SignalByName(info.identifier) == null)
                    {
                        error = String.Format("{0}... references signal {1} which does not exist!", eventName,
                                              info.identifier);
                        return false;
                    }
                    break;
                case TutorialEvent.CriteriaType.Endbutton:
                    // Endbuttons are matched by FriendlyName, ignoring case, the same way
                    // CanExecuteTutorialEvent finds them.
                    var eb = endbuttons.Find((eb1) => eb1.FriendlyName.Equals(info.identifier, StringComparison.InvariantCultureIgnoreCase));
                    if (eb == null)
                    {
                        error = String.Format("{0}... references endbutton {1} which does not exist!", eventName,
                                              info.identifier);
                        return false;
                    }
                    break;
                case TutorialEvent.CriteriaType.Switch:
                    var theSwitch = SwitchByName(info.identifier);
                    if (theSwitch == null)
                    {
                        error = String.Format("{0}... references switch {1} which does not exist!", eventName,
                                              info.identifier);
                        return false;
                    }
                    else if (info.state != "CommandedReverse" && info.state != "CommandedNormal" &&
                             info.state != "CommandedNormalLocked" && info.state != "CommandedReverseLocked")
                    {
                        error = String.Format("{0}... references switch {1}  but required state '{2}' is incorrect.",
                                              eventName, info.identifier, info.state);
                        return false;
                    }
                    break;
                case TutorialEvent.CriteriaType.StopThru:
                    StopThru thru = null;
                    // The state names the list to search: "T" for thru buttons, "S" for stop
                    // buttons. Any other value is reported before the lookup.
                    if (info.state == "T")
                        thru = thruButtons.Find((st) => st.ID == info.identifier);
                    else if (info.state == "S")
                        thru = stopButtons.Find((st) => st.ID == info.identifier);
                    else
                    {
                        error = String.Format("{0}... references stop/thru button {1} but required type (S/T) '{2}' is incorrect.", eventName, info.identifier, info.state);
                        return false;
                    }
                    if (thru == null)
                    {
                        error = String.Format("{0}... references stop/thru button {1} which does not exist!", eventName, info.identifier);
                        return false;
                    }
                    break;
                case TutorialEvent.CriteriaType.Sendbutton:
                    SendButton sb = sendbuttons.Find((sendB) => sendB.Name == info.identifier);
                    if (sb == null)
                    {
                        error = String.Format("{0}... references send button {1} which does not exist!", eventName, info.identifier);
                        return false;
                    }
                    break;
                case TutorialEvent.CriteriaType.Platformbutton:
                    PlatformStopButton psb = PlatformStopButtons.Find((platformSB) => platformSB.ID == info.identifier);
                    if (psb == null)
                    {
                        error = String.Format("{0}... references platform button {1} which does not exist!", eventName,
                                              info.identifier);
                        return false;
                    }
                    break;
                case TutorialEvent.CriteriaType.Announcebutton:
                    // Announcement buttons are identified by the description of their track, not
                    // by a name of their own.
                    AnnounceButton ab = announcebuttons.Find((ab1) => ab1.Track.Description == info.identifier);
                    if (ab == null)
                    {
                        error = String.Format("{0}... references announcement button {1} which does not exist!", eventName,
                                              info.identifier);
                        return false;
                    }
                    break;
                case TutorialEvent.CriteriaType.Switchlock:
                    GLock gl = GLocks.Find((gLock) => gLock.ID == info.identifier);
                    if (gl == null)
                    {
                        error = String.Format("{0}... references switch lock {1} which does not exist!", eventName,
                                              info.identifier);
                        return false;
                    }
                    bool foundMatch = false;
                    // The state must spell one of the GLock.LogicalState names exactly.
                    // CanExecuteTutorialEvent compares LogState.ToString() with it.
                    foreach (string gls in Enum.GetNames(typeof (GLock.LogicalState)))
                        if (gls == info.state)
                            foundMatch = true;
                    if (!foundMatch)
                    {
                        error = String.Format("{0}... references switch lock {1} but the required state '{2}' makes no sense.",
                                              eventName, info.identifier, info.state);
                        return false;
                    }
                    break;
                case TutorialEvent.CriteriaType.Track:
                    var track = TrackByDescription(info.identifier);
                    if (track == null)
                    {
                        error = String.Format("{0}... references track {1} which does not exist!", eventName,
                                              info.identifier);
                        return false;
                    }
                    else if (info.state != "true" && info.state != "false")
                    {
                        error = String.Format(
                            "{0}... references track {1} but the required state '{2}' makes no sense: should be either 'true' or 'false'!",
                            eventName, info.identifier, info.state);
                        return false;
                    }
                    break;
                case TutorialEvent.CriteriaType.Section:
                    var section = SectionWithID(info.identifier);
                    if (section == null)
                    {
                        error = String.Format("{0}... references section {1} which does not exist!", eventName,
                                              info.identifier);
                        return false;
                    }
                    foundMatch = false;
                    // The state must be a Direction name, which CanExecuteTutorialEvent compares
                    // with the section's DirectionFlag.
                    foreach (string sds in Enum.GetNames(typeof (Direction)))
                        if (sds == info.state)
                            foundMatch = true;
                    if (!foundMatch)
                    {
                        error = String.Format("{0}... references section {1} but the required state '{2}' makes no sense.",
                                              eventName, info.identifier, info.state);
                        return false;
                    }
                    break;
                case TutorialEvent.CriteriaType.FreeShunt:
                    var fShunt = freeShuntRegions.Find((fShunt1) => fShunt1.Name == info.identifier);
                    if (fShunt == null)
                    {
                        error = String.Format("{0}... references free shunting region {1} which does not exist!",
                                              eventName, info.identifier);
                        return false;
                    }
                    foundMatch = false;
                    foreach (string fss in Enum.GetNames(typeof (FreeShuntingRegion.LogicalState)))
                        if (fss == info.state)
                            foundMatch = true;

                    // Free-shunt regions accept either a LogicalState name or "true"/"false". The
                    // latter are later tested against the region's Locked flag.
                    if (!foundMatch)
                    {
                        if (info.state == "true" || info.state == "false")
                            foundMatch = true;
                        if (!foundMatch)
                        {
                            error = String.Format(
                                "{0}... references free shunting region {1} but the required state '{2}' makes no sense.",
                                eventName, info.identifier, info.state);
                            return false;
                        }
                    }
                    break;
                case TutorialEvent.CriteriaType.RRCrossingGroup:
                    var crossingGroup = CrossingGroupByID(info.identifier);
                    if (crossingGroup == null)
                    {
                        error = String.Format("{0}... references crossing group {1} which does not exist!",
                                              eventName,
                                              info.identifier);
                        return false;
                    }
                    foundMatch = false;
                    // The state must be an RRCrossingMode name, compared later with the group's
                    // Status.
                    foreach (string rrcm in Enum.GetNames(typeof (RRCrossingGroup.RRCrossingMode)))
                        if (rrcm == info.state)
                            foundMatch = true;
                    if (!foundMatch)
                    {
                        error = String.Format("{0}... references crossing group {1} but the required state '{2}' makes no sense.",
                                              eventName, info.identifier, info.state);
                        return false;
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// ret is only ever set to true, so any matching branch makes the trigger hold. A wait
        /// trigger fails outright while any event is active. When none is active it holds, and the
        /// checks below cannot undo that. An absolute-time trigger holds once the simulation clock
        /// reaches EventTime. Otherwise the live state of the named object is compared with
        /// info.state.
        /// </summary>
        private bool CanExecuteTutorialEvent(TutorialEvent.CriteriaInfo info)
        {
            bool ret = false;
            if (info.IsWaitEvent)
                if (SimTutorialInformation.CurrEvents.Count == 0)
                    ret = true;
                else
                    return false;
            if (info.IsAbsoluteTimeEvent && info.EventTime <= timer.Now)
                ret = true;
            else
            {
                switch (info.type)
                {
                    case TutorialEvent.CriteriaType.Signal:
                        var signal = SignalByName(info.identifier);
                        // The aspect's enum name is compared with the state, ignoring case.
                        if (signal != null && (signal.SignalAspect.ToString().Equals(info.state, StringComparison.InvariantCultureIgnoreCase)))
                            ret = true;
                        break;
                    case TutorialEvent.CriteriaType.Endbutton:
                        var eb = endbuttons.Find((eb1) => eb1.FriendlyName.Equals(info.identifier, StringComparison.InvariantCultureIgnoreCase));
                        // Button triggers hold only when the named button is the same object
                        // recorded as the most recently pressed one in SimTutorialInformation.
                        // They stay satisfied while that record is unchanged.
                        if (eb != null && eb == SimTutorialInformation.MostRecentEndButtonPressed)
                            ret = true;
                        break;
                    case TutorialEvent.CriteriaType.Switch:
                        Switch theSwitch = SwitchByName(info.identifier);
                        // The plain Commanded states ignore locking, so a locked switch also
                        // satisfies CommandedNormal or CommandedReverse. The Locked variants
                        // additionally require Locked.
                        if (theSwitch != null)
                            if (info.state == "CommandedReverse" && theSwitch.CommandedState == Switch.State.Reverse)
                                ret = true;
                            else if (info.state == "CommandedNormal" && theSwitch.CommandedState == Switch.State.Normal)
                                ret = true;
                            else if (info.state == "CommandedNormalLocked" && theSwitch.CommandedState == Switch.State.Normal
                                     && theSwitch.Locked)
                                ret = true;
                            else if (info.state == "CommandedReverseLocked" && theSwitch.CommandedState == Switch.State.Reverse
                                     && theSwitch.Locked)
                                ret = true;
                        break;
                    case TutorialEvent.CriteriaType.StopThru:
                        StopThru thru = null;
                        // With a state other than "S" or "T", thru stays null and the trigger
                        // never holds.
                        if (info.state == "T")
                            thru = thruButtons.Find((st) => st.ID == info.identifier);
                        else if (info.state == "S")
                            thru = stopButtons.Find((st) => st.ID == info.identifier);
                        if (thru != null && thru == SimTutorialInformation.MostRecentStopThruButtonPressed)
                            ret = true;
                        break;
                    case TutorialEvent.CriteriaType.Announcebutton:
                        AnnounceButton ab = announcebuttons.Find((ab1) => ab1.Track.Description == info.identifier);
                        if (ab != null && ab == SimTutorialInformation.MostRecentAnnouncementButton)
                            ret = true;
                        break;
                    case TutorialEvent.CriteriaType.Sendbutton:
                        var sendButton = sendbuttons.Find((sendB) => sendB.Name == info.identifier);
                        if (sendButton != null && sendButton == SimTutorialInformation.MostRecentSendButton)
                            ret = true;
                        break;
                    case TutorialEvent.CriteriaType.Platformbutton:
                        var platformButton = PlatformStopButtons.Find((platformSB) => platformSB.ID == info.identifier);
                        if (platformButton != null && platformButton == SimTutorialInformation.MostRecentBlueLight)
                            ret = true;
                        break;
                    case TutorialEvent.CriteriaType.Switchlock:
                        var lck = GLocks.Find((gLock) => gLock.ID == info.identifier);
                        if (lck != null && lck.LogState.ToString() == info.state)
                            ret = true;
                        break;
                    case TutorialEvent.CriteriaType.Track:
                        var track = TrackByDescription(info.identifier);
                        // "true" waits for the track to become occupied and "false" for it to be
                        // clear.
                        if (track != null && track.Occupied && info.state == "true")
                            ret = true;
                        else if (track != null && !track.Occupied && info.state == "false")
                            ret = true;
                        break;
                    case TutorialEvent.CriteriaType.Section:
                        Section section = SectionWithID(info.identifier);
                        if (section != null && section.DirectionFlag.ToString() == info.state)
                            ret = true;
                        break;
                    case TutorialEvent.CriteriaType.FreeShunt:
                        var fShunt = freeShuntRegions.Find((fShunt1) => fShunt1.Name == info.identifier);
                        // The region's State name is tried first. "true" or "false" then match
                        // against its Locked flag.
                        if (fShunt != null)
                            if (fShunt.State.ToString() == info.state)
                                ret = true;
                            else if (info.state == "true" && fShunt.Locked)
                                ret = true;
                            else if (info.state == "false" && !fShunt.Locked)
                                ret = true;
                        break;
                    case TutorialEvent.CriteriaType.RRCrossingGroup:
                        var crossingGroup = CrossingGroupByID(info.identifier);
                        if (crossingGroup != null && crossingGroup.Status.ToString() == info.state)
                            ret = true;
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// A relative end trigger is replaced by an absolute one at the current simulation time
        /// plus its Seconds. This fixes the event's end time at the moment it begins. The text box
        /// is keyed by the event's Guid, placed at TextLocation and aimed at TargetLocation. Its
        /// text is wrapped to NUMBEROFCHARACTERS. The area SetText returns is invalidated so the
        /// halo box repaints. Exceptions are swallowed, and the event still becomes active.
        /// </summary>
        private void TutorialEventBegin(TutorialEvent tEvent)
        {
            if (tEvent.TriggerInfoEnd.IsRelativeTimeEvent)
                tEvent.TriggerInfoEnd = new TutorialEvent.CriteriaInfo(timer.Now.AddSeconds(tEvent.TriggerInfoEnd.Seconds));
            try
            {
                Blooms.CreateTextBox(tEvent.Guid, tEvent.TextLocation, tEvent.TargetLocation);
                panel.haloBox.Invalidate(Blooms.SetText(tEvent.Guid, StringHelper.Wrap(tEvent.Text, NUMBEROFCHARACTERS)));
            }
            catch { }
        }
        
        /// <summary>
        /// Clears the text box with the same Guid used when the event began, then repaints the
        /// returned area. Exceptions are swallowed, so removing the event from the active list is
        /// not undone.
        /// </summary>
        private void TutorialEventEnd(TutorialEvent tEvent)
        {
            try
            {
                panel.haloBox.Invalidate(Blooms.ClearText(tEvent.Guid));
            }
            catch {}
        }
        #endregion
        #endregion

        /// <summary>
        /// Each accessor is marked Synchronized, so adding or removing a handler locks on this Sim
        /// instance. The handlers are stored in jg.
        /// </summary>
        public event CurrentSwitchSelectionChanged onCurrentSwitchSelectionChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                jg += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                jg -= value;
            }
        }

        /// <summary>
        /// The setter stores the value before invoking jg, so handlers that read
        /// CurrentSwitchSelection see the new selection. Every assignment raises the event, even
        /// one that repeats the current value.
        /// </summary>
        public SwitchSelection CurrentSwitchSelection
        {
            get
            {
                return currentSwitchSelection;
            }
            set
            {
                currentSwitchSelection = value;
                jg();
            }
        } 
    }
}
