/*
 * Schedules and places the radio calls a consist makes to the dispatcher: ready for shunting,
 * stopped at a signal or virtual signal, too long for a platform, no catenary power, asking to
 * leave a spur, free shunting begin, problem and completion, and level crossing crash follow-ups.
 * Each call follows one pattern: set DriverCommunication, build a CommConversation whose macros
 * fill the message text, attach a result handler and call from a transceiver to the dispatcher.
 * The handler clears DriverCommunication and sets the next due time or a state from the result, so
 * Indeterminate mostly gives a short retry and Deny a long back-off. DateTime.MaxValue in a
 * due-time field means no call is pending, and the Compute methods arm or clear these times from
 * speed, signals, orders and the occupied track.
 */
using System;
using System.Collections.Generic;
using RenviRen.Comm;
using RenviRen.Infrastructure;
using RenviRen.Drivers;

namespace RenviRen.Vehicles
{
    public partial class Consist
    {
        /// <summary>
        /// Setting a time keeps a shunt call from landing inside or before a TimeOut; reading
        /// returns the stored value unchanged. CheckIfCallIsNecessaryForShunting treats any stored
        /// value other than MaxValue as a call already planned.
        /// </summary>
        public DateTime TimeToCallForShunting
        {
            set
            {
                if (value != DateTime.MaxValue)
                {
                    // TimeOut has already expired. A requested time earlier than that expired
                    // TimeOut restarts TimeOut from the requested time plus a random number of
                    // seconds drawn with bound 15, and puts the call after it with a further
                    // random offset drawn with bound 30, so the call follows the new TimeOut.
                    if (TimeOut < simulation.timer.Now)
                    {
                        if (value < TimeOut)
                        {
                            // Example: TimeOut expired at 09:59:00 and 09:58:00 is requested; with
                            // draws of 10 and 20 the new TimeOut is 09:58:10 and the call time
                            // 09:58:30.
                            TimeOut = value.AddSeconds(simulation.RandomProvider.Next(15));
                            timeToCallForShunting = TimeOut.AddSeconds(simulation.RandomProvider.Next(30));
                        }
                        else
                        {
                            // A requested time at or after the expired TimeOut is kept as given.
                            timeToCallForShunting = value;
                        }
                    }
                    else
                    {
                        // TimeOut is still running. This test looks at the previously stored call
                        // time, not the incoming value: if the old time fell before TimeOut, the
                        // call moves to TimeOut plus a bound-30 random number of seconds and the
                        // requested value is dropped; otherwise the requested value is stored.
                        if (timeToCallForShunting < TimeOut)
                        {
                            timeToCallForShunting = TimeOut.AddSeconds(simulation.RandomProvider.Next(30));
                        }
                        else
                        {
                            timeToCallForShunting = value;
                        }
                    }
                }
                else
                {
                    // MaxValue skips all TimeOut handling and means no shunt call is pending.
                    timeToCallForShunting = value;
                }
            }
            get
            {
                return timeToCallForShunting;
            }
        }

        /// <summary>
        /// Builds and places the ready-for-shunting call from the first signal ahead. The orders
        /// are scanned in sequence to collect the target, the via list, the final train number and
        /// a numeric code passed as the TYPEOFCOMMTEXT macro; with no orders the pending call is
        /// cancelled instead.
        /// </summary>
        public void CallDispatcherReadyForShunting()
        {
            if (CurrentOrders.Count > 0)
            {
                DriverCommunication = true;
                // Re-arms the next call 8 to 12 minutes out through the setter, so a call time
                // stays stored while this conversation runs; the setter may push it past an active
                // TimeOut.
                TimeToCallForShunting = simulation.FutureMinutes(8, 12);

                Signal shuntSignal = FirstSignalAhead();

                // Scan accumulators: finalOrdersTo is the train number after the move (new number,
                // coupling partner or this ID), target the track or place, lastTargetTrack the
                // comma-joined intermediate stops, and shuntingOrder plus thruID form the code.
                string finalOrdersTo = "";
                int thruID = 0;
                string target = "";
                string lastTargetTrack = "";

                bool atThisStation = false;
                // Codes set below: 1 for renumber, timetable assignment, target, passenger change
                // or a first turnaround leg; 2 for a couple; 3 for switch lock, stable or spot
                // cars; 5 for a driver change to driver type None; 6 for a lone turnaround, a
                // chain's closing leg or a couple after an order coded 1. cDOrderNumber counts
                // turnaround and couple legs already handled at this station.
                int shuntingOrder = 0;
                int cDOrderNumber = 0;

                int numberOfOrders = CurrentOrders.Count;
                int ordersCounter = 0;
                // The current station comes from the last occupied track; most cases ignore orders
                // whose station abbreviation differs from it.
                string stationOfLastTrack = simulation.StationOfTrack(On.Last);
                string thisStationAbbr = simulation.GetStationAbbr(stationOfLastTrack);
                string stationAbbr = "";
                string trackDescription = "";
                // The scan stops after the first order that sets atThisStation. Turnarounds at
                // this station, driver changes, targets and passenger changes never set it, so
                // orders after them are still read and can overwrite target and shuntingOrder.
                foreach (MovementOrders.MovementOrder order in CurrentOrders)
                {
                    ordersCounter++;
                    stationAbbr = simulation.GetStationAbbr(order.Station);

                    Infrastructure.Track targetTrack = simulation.TrackByDescription(order.Track);
                    bool orderTrackFound = false;
                    // An unknown track description leaves trackDescription empty; most cases then
                    // fall back to the localized station name.
                    if (targetTrack != null)
                    {
                        trackDescription = targetTrack.FriendlyName;
                        orderTrackFound = true;
                    }
                    else
                    {
                        trackDescription = "";
                    }
                    switch (order.MovementKind)
                    {
                        // A renumber here gives code 1 and the new number as final train number.
                        // If an earlier order already set a target, that target becomes the via
                        // text; shuntingOrder is set to 6 there but overwritten with 1 just after.
                        case MovementOrders.MovementOrder.Kind.Renumber:
                            if (stationAbbr == thisStationAbbr)
                            {
                                if (!string.IsNullOrEmpty(target))
                                {
                                    lastTargetTrack = target;
                                    shuntingOrder = 6;
                                }
                                if (orderTrackFound)
                                {
                                    target = trackDescription;
                                    shuntingOrder = 1;
                                }
                                else
                                {
                                    target = simulation.GetStationName(order.Station,simulation.Loc.Language);
                                    shuntingOrder = 1;
                                }
                                finalOrdersTo = ((MovementOrders.RenumberOrder)order).RenumberID;
                            }
                            // Set even when the renumber is for another station, so the scan ends
                            // at this order either way.
                            atThisStation = true;

                            break;
                        // A turnaround here either stands alone (code 6) or joins a chain of
                        // turnaround and couple legs marked with thruID 100; a turnaround for
                        // another station ends the scan.
                        case MovementOrders.MovementOrder.Kind.Turnaround:
                            if (stationAbbr == thisStationAbbr)
                            {
                                // Lone turnaround order: code 6 and a target, with finalOrdersTo
                                // left as it was.
                                if (numberOfOrders == 1)
                                {
                                    shuntingOrder = 6;
                                    if (orderTrackFound)
                                    {
                                        target = trackDescription;

                                    }
                                    else
                                    {
                                        target = simulation.GetStationName(order.Station, simulation.Loc.Language);
                                    }
                                }
                                else
                                {
                                    // First chain leg: its track becomes the target and the
                                    // station name seeds the via list, so the next leg appends
                                    // this target to it.
                                    if (cDOrderNumber == 0)
                                    {
                                        if (orderTrackFound)
                                        {
                                            target = trackDescription;
                                            lastTargetTrack = simulation.GetStationName(order.Station, simulation.Loc.Language);
                                        }
                                        else
                                        {
                                            target = simulation.GetStationName(order.Station, simulation.Loc.Language);
                                        }
                                    }
                                    else
                                    {
                                        if (string.IsNullOrEmpty(lastTargetTrack))
                                        {
                                            lastTargetTrack = target;
                                            if (orderTrackFound)
                                            {
                                                target = trackDescription;
                                            }
                                            else
                                            {
                                                target = simulation.GetStationName(order.Station, simulation.Loc.Language);
                                            }
                                        }
                                        else if (cDOrderNumber == numberOfOrders)
                                        {
                                            // Taken only when the count of legs already handled
                                            // equals the total order count; the last target is
                                            // appended to the vias and the code becomes 6.
                                            lastTargetTrack = lastTargetTrack + ", " + target;
                                            shuntingOrder = 6;
                                        }
                                        else
                                        {
                                            lastTargetTrack = lastTargetTrack + ", " + target;
                                            if (orderTrackFound)
                                            {
                                                target = trackDescription;
                                            }
                                            else
                                            {
                                                target = simulation.GetStationName(order.Station, simulation.Loc.Language);
                                            }

                                        }
                                    }
                                    // Only a leg that finds code 0 sets code 1 and names this
                                    // train's own ID as the final number.
                                    if (shuntingOrder == 0)
                                    {
                                        shuntingOrder = 1;
                                        finalOrdersTo = this.ID;

                                    }
                                    cDOrderNumber++;
                                    // thruID 100 is added to the code, not substituted for it.
                                    thruID = 100;
                                }
                            }

                            else
                            {
                                atThisStation = true;
                            }
                            break;
                        // Coupling here builds the same chain as a turnaround and then names the
                        // partner as final number. Worked case with two orders, Turnaround(here,
                        // track found) then Couple(here, track found): the turnaround sets target
                        // to its track, vias to the station name, code 1 and thruID 100; the
                        // couple appends that track to the vias, takes its own track as target,
                        // turns code 1 into 6 and sets the partner; the scan stops and the code
                        // text is "106".
                        case MovementOrders.MovementOrder.Kind.Couple:
                            if (stationAbbr == thisStationAbbr)
                            {
                                if (cDOrderNumber == 0)
                                {
                                    if (orderTrackFound)
                                    {
                                        target = trackDescription;
                                        lastTargetTrack = simulation.GetStationName(order.Station, simulation.Loc.Language);
                                    }
                                    else
                                    {
                                        target = simulation.GetStationName(order.Station, simulation.Loc.Language);
                                    }
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(lastTargetTrack))
                                    {
                                        lastTargetTrack = target;
                                        if (orderTrackFound)
                                        {
                                            target = trackDescription;
                                        }
                                        else
                                        {
                                            target = simulation.GetStationName(order.Station, simulation.Loc.Language);
                                        }

                                    }
                                    else if (cDOrderNumber == numberOfOrders)
                                    {
                                        lastTargetTrack = lastTargetTrack + ", " + target;
                                        shuntingOrder = 6;
                                    }
                                    else
                                    {
                                        lastTargetTrack = lastTargetTrack + ", " + target;
                                        if (orderTrackFound)
                                        {
                                            target = trackDescription;
                                        }
                                        else
                                        {
                                            target = simulation.GetStationName(order.Station, simulation.Loc.Language);
                                        }

                                    }
                                    if (shuntingOrder == 1)
                                    {
                                        shuntingOrder = 6;
                                        finalOrdersTo = this.ID;

                                    }
                                    cDOrderNumber++;
                                    thruID = 100;

                                }
                                finalOrdersTo = ((MovementOrders.CoupleOrder)order).ID_Partner;
                                // Code 2 marks a plain coupling unless the chain already closed
                                // with 6.
                                if (shuntingOrder != 6)
                                {
                                    shuntingOrder = 2;
                                }
                            }
                            atThisStation = true;
                            break;
                        // Only a driver change to driver type None at this station counts, giving
                        // code 5; it never ends the scan.
                        case MovementOrders.MovementOrder.Kind.ChangeDriver:
                            if (stationAbbr == thisStationAbbr && ((MovementOrders.ChangeDriverOrder)order).DriverType == Driver.Type.None)
                            {
                                if (orderTrackFound)
                                {
                                    target = trackDescription;

                                }
                                else
                                {
                                    target = simulation.GetStationName(order.Station, simulation.Loc.Language);
                                }
                                shuntingOrder = 5;
                            }
                            break;
                        case MovementOrders.MovementOrder.Kind.TimeTableAssignment:
                            if (stationAbbr == thisStationAbbr)
                            {
                                if (orderTrackFound)
                                {
                                    target = trackDescription;
                                }
                                else
                                {
                                    target = simulation.GetStationName(order.Station, simulation.Loc.Language);
                                }
                                finalOrdersTo = ((MovementOrders.TimeTableAssignmentOrder)order).RenumberID;
                                shuntingOrder = 1;
                            }
                            atThisStation = true;
                            break;
                        // Switch lock, stable and spot orders all use code 3, with the lock ID,
                        // the order's track description (empty when the track was not found) or
                        // the free shunt region as target.
                        case MovementOrders.MovementOrder.Kind.SwitchLock:
                            if (stationAbbr == thisStationAbbr)
                            {
                                target = ((MovementOrders.SwitchLockOrder)order).LockID;
                                shuntingOrder = 3;
                            }
                            atThisStation = true;
                            break;
                        case MovementOrders.MovementOrder.Kind.StableCars:
                            if (stationAbbr == thisStationAbbr)
                            {
                                target = trackDescription;
                                shuntingOrder = 3;
                            }
                            atThisStation = true;
                            break;
                        case MovementOrders.MovementOrder.Kind.SpotCars:
                            if (stationAbbr == thisStationAbbr)
                            {
                                target = ((MovementOrders.FreeShunting.SpotCarsOrder)order).FreeShuntRegion;
                                shuntingOrder = 3;
                            }
                            atThisStation = true;
                            break;
                        // Target and passenger-change orders name track plus station with code 1
                        // and let the scan go on.
                        case MovementOrders.MovementOrder.Kind.Target:
                            if (stationAbbr == thisStationAbbr)
                            {
                                shuntingOrder = 1;
                                if (orderTrackFound)
                                {
                                    target = trackDescription + " " + simulation.GetStationName(order.Station, simulation.Loc.Language);
                                }
                                else

                                {
                                    target = simulation.GetStationName(order.Station, simulation.Loc.Language);
                                }

                            }
                            break;
                        case MovementOrders.MovementOrder.Kind.ChangePassengers:
                            if (stationAbbr == thisStationAbbr)
                            {
                                shuntingOrder = 1;
                                if (orderTrackFound)
                                {
                                    target = trackDescription + " " + simulation.GetStationName(order.Station, simulation.Loc.Language);

                                }
                                else
                                {
                                    target = simulation.GetStationName(order.Station, simulation.Loc.Language);
                                }


                            }

                            break;
                    }

                    // Leaves the loop after the first order that committed to a station, even a
                    // different one.
                    if (atThisStation)
                    {
                        break;
                    }
                }
                // Code plus thruID as text: a chain closing with 6 gives "106", a lone renumber
                // "1", and no matching order "0".
                string typeOfOrders = Convert.ToString(shuntingOrder + thruID);

                // The caller label is Loc.Get(70, "Signal") followed by the signal's description.
                CommConversation conv = new CommConversation(this, CommConversation.ConversationType.TrainCallsInForShunting, ID,
                    Loc.Get(70, "Signal") + " " + shuntSignal.Description, simulation);
                conv.ID = ID;
                //Fill in macros in the conversation
                conv.macros = new Dictionary<string, string>();
                // FINAL, VIAS, TARGET and TYPEOFCOMMTEXT carry the scan results into the message;
                // TRACK is the last occupied track.
                conv.macros.Add("THISBOX", simulation.ThisBox);
                conv.macros.Add("TRAIN", this.ID);
                conv.macros.Add("TRACK", On.Last.FriendlyName);
                conv.macros.Add("FINAL", finalOrdersTo);
                conv.macros.Add("VIAS", lastTargetTrack);
                conv.macros.Add("TARGET", target);
                conv.macros.Add("TYPEOFCOMMTEXT", typeOfOrders);
                conv.OnResult += new CommConversation.CommConversationResult(callDispatcherReadyForShuntingResult);
                // Sent from the signal transceiver, while the other calls here use the track
                // transceiver.
                conv.Call(shuntSignal.Description, CommSystem.Transceivers.Signal, CommSystem.Transceivers.Dispatcher);
            }
            else
            {
                // No orders left: cancel any pending shunt call.
                TimeToCallForShunting = DateTime.MaxValue;

            }
        }

        /// <summary>
        /// Clears the busy flag; an Indeterminate result retries after FutureMilliseconds(1, 2),
        /// but only when CheckIfCallIsNecessaryForShunting agrees, and that check returns false
        /// while a shunt call time is stored.
        /// </summary>
        private void callDispatcherReadyForShuntingResult(CommConversation.CommResult result)
        {
            DriverCommunication = false;
            if (result == CommConversation.CommResult.Indeterminate)
            {
                if (this.CheckIfCallIsNecessaryForShunting())
                {
                    TimeToCallForShunting = simulation.FutureMilliseconds(1, 2);
                }
            }
        }

        /// <summary>
        /// Checks to see if a shunt call is necessary because there is a shunt command for the train at the current location
        /// </summary>
        /// <returns>true if the call is indicated, false if not</returns>
        public bool CheckIfCallIsNecessaryForShunting()
        {
            bool atThisStation = false; // if we come to somewhere in the station area - but not at the point where we are - then there is no point in calling for shunting yet
            bool noShunt = false;
            string stationOfLastTrack = simulation.StationOfTrack(On.Last);
            // Compares against the last track's LocationAbbr directly, while
            // CallDispatcherReadyForShunting uses GetStationAbbr of the track's station.
            string thisStationAbbr = On.Last.LocationAbbr;
            string stationAbbr = "";
            // True when an order before the first stopping order lies at this station. Renumber,
            // turnaround and driver-change orders elsewhere stop the scan; couple, timetable,
            // switch lock, stable and spot orders stop it wherever they are; other kinds are
            // passed over. Examples: Renumber here then Couple elsewhere gives true; Turnaround
            // elsewhere first gives false; an empty list gives false.
            foreach (MovementOrders.MovementOrder order in CurrentOrders)
            {
                stationAbbr = simulation.GetStationAbbr(order.Station);
                switch (order.MovementKind)
                {
                    case MovementOrders.MovementOrder.Kind.Renumber:
                        if (stationAbbr == thisStationAbbr)
                        {
                            atThisStation = true;
                        }
                        else
                        {
                            noShunt = true;
                        }
                        break;
                    case MovementOrders.MovementOrder.Kind.Turnaround:
                        if (stationAbbr == thisStationAbbr)
                        {
                            atThisStation = true;
                        }
                        else
                        {
                            noShunt = true;
                        }
                        break;
                    case MovementOrders.MovementOrder.Kind.Couple:
                        if (stationAbbr == thisStationAbbr)
                        {
                            atThisStation = true;
                        }
                        noShunt = true;
                        break;
                    case MovementOrders.MovementOrder.Kind.ChangeDriver:
                        if (stationAbbr == thisStationAbbr)
                        {
                            atThisStation = true;
                        }
                        else
                        {
                            noShunt = true;
                        }
                        break;
                    case MovementOrders.MovementOrder.Kind.TimeTableAssignment:
                        if (stationAbbr == thisStationAbbr)
                        {
                            atThisStation = true;
                        }
                        noShunt = true;
                        break;
                    case MovementOrders.MovementOrder.Kind.SwitchLock:
                        if (stationAbbr == thisStationAbbr)
                        {
                            atThisStation = true;
                        }
                        noShunt = true;
                        break;
                    case MovementOrders.MovementOrder.Kind.StableCars:
                        if (stationAbbr == thisStationAbbr)
                        {
                            atThisStation = true;
                        }
                        noShunt = true;
                        break;
                    case MovementOrders.MovementOrder.Kind.SpotCars:
                        // Spotting cars counts only when the target track, found by friendly name,
                        // exists and is not the track the train already occupies.
                        if (stationAbbr == thisStationAbbr)
                        {
                            Track getTheTargetTrack = simulation.TrackByFriendly(order.Track);
                            if (getTheTargetTrack != null)
                            {
                                if (getTheTargetTrack != this.On.Last)
                                {
                                    atThisStation = true;
                                }
                            }
                        }
                        noShunt = true;
                        break;
                }

                if (noShunt)
                {
                    break;
                }
            }
            // Any stored shunt call time forces false, so this answers whether a call is needed
            // and not yet planned.
            if (TimeToCallForShunting != DateTime.MaxValue)
            {
                atThisStation = false;
            }
            return atThisStation;
        }

        #region calls about being stopped

        /// <summary>
        /// Arms a call for a train standing on a stack or access track with no target and no real
        /// signal ahead. Every condition is tested before deciding, and a missing signal ahead does
        /// not block the call.
        /// </summary>
        private void ComputeTimeToCallAboutBeingStoppedAtVirtualSignal()
        {
            bool CanCallAboutBeingStopped = true;
            if (this.Speed > 0)
            {
                CanCallAboutBeingStopped = false;      // The train is moving.
            }
            if (TimeOut > simulation.timer.Now)
            {
                CanCallAboutBeingStopped = false;      // The train is in a timeout (shouldn't be calling, maybe the call priorities are wrong?)
            }
            if (!TargetInfo.IsStackTrack(On.Last) && !TargetInfo.IsAccessTrack(On.Last))
            {
                CanCallAboutBeingStopped = false;      // The train is not on a storage track OR on an access track OR going to get there momentarily..
            }
            if (TargetInfo.CurrentTarget != null)
            {
                CanCallAboutBeingStopped = false;      // The train has a destination directive and should be moving to it..
            }
            Signal firstSignalAhead = FirstSignalAheadV2(CurrentDirection);
            if (firstSignalAhead != null)
            {
                if (firstSignalAhead.IsVirtual == false)
                {
                    CanCallAboutBeingStopped = false;      // The train has a real signal ahead to honor ..
                }
            }
            // We don't allow back-to back calls wothout the requesting condition going away ..
            if (CanCallAboutBeingStopped)
            {
                // An already armed time is kept, so re-evaluating while the train waits does not
                // keep pushing the call out.
                if (TimeToCallAboutBeingStoppedAtVirtualSignal != DateTime.MaxValue)
                {
                    return;
                }
            }
            if (CanCallAboutBeingStopped)
            {
                // TRAINWAITINGEXPERT shortens the wait to 3–5 minutes from 5–8; the setting has to
                // be stored as a bool because it is unboxed with a cast.
                if ((bool)simulation.Settings["TRAINWAITINGEXPERT"])
                {
                    TimeToCallAboutBeingStoppedAtVirtualSignal = RandomFutureMinutes(3, 5);
                }
                else
                {
                    TimeToCallAboutBeingStoppedAtVirtualSignal = RandomFutureMinutes(5, 8);
                }
            }
            else
            {
                // Any failed condition clears the armed time, so the next qualifying stop starts a
                // fresh wait.
                TimeToCallAboutBeingStoppedAtVirtualSignal = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Decides whether a train standing at a STOP signal should later call the dispatcher, and
        /// when. Blocking conditions are collected first; a due shunt call or pending couple,
        /// uncouple or turnaround orders can then veto the call before the wait length is chosen by
        /// train type, platform and expert setting.
        /// </summary>
        private void ComputeTimeToCallAboutBeingStopped()
        {
            bool CanCallAboutBeingStopped = true;
            if (this.Speed > 0)
            {
                CanCallAboutBeingStopped = false;      // The train is moving.
            }
            if (!NextSignalIsSTOP())
            {
                CanCallAboutBeingStopped = false;      // There is no STOP signal ahead.
            }
            // An existing wait blocks re-arming, so TimeToCallAboutBeingStopped is not restarted
            // while the train keeps standing; the final branch clears it only once the signal
            // ahead is no longer STOP.
            if (WaitingToCallAboutBeingStopped)
            {
                CanCallAboutBeingStopped = false;      // The train is already waiting ..
            }
            if (WaitingOnStack)
            {
                CanCallAboutBeingStopped = false;      // The train is already waiting on a stack because it has to wait for empty track ahead ..
            }
            if (StationDepartTime > simulation.timer.Now)
            {
                CanCallAboutBeingStopped = false;      // The train is waiting before making the call because it is in a station until later than now ..
            }
            // Any pending ready-for-departure call time blocks this one.
            if (TimeToCallReadyForDeparture < DateTime.MaxValue)
            {
                CanCallAboutBeingStopped = false;       // The train is still waiting for the dispatcher to tell it when it can depart..
            }
            if (TimeOut > simulation.timer.Now)
            {
                CanCallAboutBeingStopped = false;       // The train is in a timeout (shouldn't be calling, maybe the call priorities are wrong?)
            }
            // On a stack or access track the call is allowed only with a real signal ahead.
            if (TargetInfo.IsStackTrack(On.Last) || TargetInfo.IsAccessTrack(On.Last))
            {
                Signal firstSignalAhead = FirstSignalAheadV2(CurrentDirection);
                if (firstSignalAhead == null || firstSignalAhead.IsVirtual)
                {
                    CanCallAboutBeingStopped = false;       // The train is inside a storage track with no real signal ahead - don't call .. WE never call inside a storage track area!!
                }
            }
            if (CanCallAboutBeingStopped)
            {
                //Do not call ir train is a at a "stop" - if within a station platform area and a station shunt call is scheduled
                if (CheckIfCallIsNecessaryForShunting())
                {
                    // A shunt call is needed here, so no stop call.
                    CanCallAboutBeingStopped = false;
                    if (this.TimeToCallForShunting != DateTime.MaxValue)
                    {
                        TimeToCallForShunting = simulation.FutureMilliseconds(2, 5);
                    }
                }
                else if (CurrentOrders.Has(MovementOrders.MovementOrder.Kind.Couple) || CurrentOrders.Has(MovementOrders.MovementOrder.Kind.Uncouple) ||
                    CurrentOrders.Has(MovementOrders.MovementOrder.Kind.Turnaround))
                {
                    // With a couple, uncouple or turnaround order pending, the stop call survives
                    // only on a block section, on a spawn point, or where a next section exists in
                    // the opposite direction.
                    bool savedByOppositeDirection = false;
                    {
                        Section probeOppositeDirSection = On.Last.NextSection(Veh2Sig(Opposite(CurrentDirection)));
                        if (probeOppositeDirSection != null)
                            savedByOppositeDirection = true;
                    }

                    if (!On.Last.IsBlockSection && On.Last.TrackType != Track.Type.SpawnPoint && !savedByOppositeDirection)
                    {
                        CanCallAboutBeingStopped = false;
                    }
                }
            }
            if (CanCallAboutBeingStopped)
            {
                // Spur access tracks never get a stop call.
                if (this.On.Last.IsSpurAccessTrack)
                    CanCallAboutBeingStopped = false;
            }
            if (CanCallAboutBeingStopped)
            {
                // Arming records the wait and the stop time; when the first vehicle is a steam
                // locomotive a whistle time is also set from RandomProvider.Next(600, 900) seconds
                // ahead.
                WaitingToCallAboutBeingStopped = true;
                TimeAtWhichTrainStopped = simulation.timer.Now;
                if (vehicles.First.IsSteamLoco)
                {
                    TimeToBlowTrainWhistle = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(600, 900));
                }
                // Wait in minutes, expert versus normal: passenger train at a platform 2–4 or 4–8,
                // passenger train elsewhere 5–8 or 7–10, other train at a platform 15–20 or 20–30,
                // other train elsewhere 10–14 or 15–20.
                if (this.Vehicles.IsPassengerTrain())
                {
                    if (this.On.Last.HasPlatform)
                    {
                        if ((bool)simulation.Settings["TRAINWAITINGEXPERT"])
                        {
                            TimeToCallAboutBeingStopped = RandomFutureMinutes(2, 4);
                        }
                        else
                        {
                            TimeToCallAboutBeingStopped = RandomFutureMinutes(4, 8);
                        }
                    }
                    else
                    {
                        if ((bool)simulation.Settings["TRAINWAITINGEXPERT"])
                        {
                            TimeToCallAboutBeingStopped = RandomFutureMinutes(5, 8);
                        }
                        else
                        {
                            TimeToCallAboutBeingStopped = RandomFutureMinutes(7, 10);
                        }
                    }
                }
                else
                {
                    if (this.On.Last.HasPlatform)
                    {
                        if ((bool)simulation.Settings["TRAINWAITINGEXPERT"])
                        {
                            TimeToCallAboutBeingStopped = RandomFutureMinutes(15, 20);
                        }
                        else
                        {
                            TimeToCallAboutBeingStopped = RandomFutureMinutes(20, 30);
                        }
                    }
                    else
                    {
                        if ((bool)simulation.Settings["TRAINWAITINGEXPERT"])
                        {
                            TimeToCallAboutBeingStopped = RandomFutureMinutes(10, 14);
                        }
                        else
                        {
                            TimeToCallAboutBeingStopped = RandomFutureMinutes(15, 20);
                        }
                    }
                }
                // The call never falls before the station departure time; an earlier time becomes
                // departure plus RandomProvider.Next(3, 5) minutes.
                if (TimeToCallAboutBeingStopped < StationDepartTime)
                {
                    TimeToCallAboutBeingStopped = StationDepartTime.AddMinutes(simulation.RandomProvider.Next(3, 5));
                }
            }
            else if (!NextSignalIsSTOP())
            {
                // The wait is reset only once the signal ahead has cleared; other blocks leave an
                // armed wait in place.
                WaitingToCallAboutBeingStopped = false;
                TimeToCallAboutBeingStopped = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Reports that the train is too long for the platform track, passing its length in the
        /// LENGTH macro.
        /// </summary>
        private void CallinForDoesNotFitAtPlatform()
        {
            DriverCommunication = true;
            CommConversation conv = new CommConversation(this, CommConversation.ConversationType.TrainCallsInDoesNotFitAtPlatform, ID, Loc.Get(0, "Dispatcher") + " " + simulation.ThisBox, simulation);
            conv.ID = ID;
            //Fill in macros in the conversation
            conv.macros = new Dictionary<string, string>();
            conv.macros.Add("TRAIN", this.ID);
            conv.macros.Add("THISBOX", simulation.ThisBox);
            conv.macros.Add("TRACK", On.Last.FriendlyName);
            conv.macros.Add("LENGTH", this.Length.ToString());
            conv.OnResult += new CommConversation.CommConversationResult(callinforDoesNotFitAtPlatformResult);
            conv.Call(On.Last.Description, CommSystem.Transceivers.Track, CommSystem.Transceivers.Dispatcher);
        }

        private void callinforDoesNotFitAtPlatformResult(CommConversation.CommResult result)
        {
            DriverCommunication = false;
            if (result == CommConversation.CommResult.Ack)
            {
                // Only an acknowledged call sets CalledAboutShortPlatform; other results leave it
                // unchanged.
                CalledAboutShortPlatform = true;
            }
        }

        /// <summary>
        /// Complains from the current track that there is no catenary power.
        /// </summary>
        private void CallinForNoCatenaryPower()
        {
            DriverCommunication = true;
            CommConversation conv = new CommConversation(this, CommConversation.ConversationType.TrainComplainsAboutNoCatenaryPower, ID, Loc.Get(0, "Dispatcher") + " " + simulation.ThisBox, simulation);
            conv.ID = ID;
            //Fill in macros in the conversation
            conv.macros = new Dictionary<string, string>();
            conv.macros.Add("TRAIN", this.ID);
            conv.macros.Add("THISBOX", simulation.ThisBox);
            conv.macros.Add("TRACK", On.Last.FriendlyName);
            conv.OnResult += new CommConversation.CommConversationResult(callinforNoCatenaryResult);
            conv.Call(On.Last.Description, CommSystem.Transceivers.Track, CommSystem.Transceivers.Dispatcher);
        }


        private void callinforNoCatenaryResult(CommConversation.CommResult result)
        {
            DriverCommunication = false;
            // Indeterminate retries in 5 minutes and Ack waits 30 minutes before complaining
            // again; other results keep the current time.
            if (result == CommConversation.CommResult.Indeterminate)
            {
                TimeToCallAboutNocatenaryPower = simulation.timer.Now.AddMinutes(5);
            }
            if (result == CommConversation.CommResult.Ack)
            {
                TimeToCallAboutNocatenaryPower = simulation.timer.Now.AddMinutes(30);
            }
        }


        #endregion

        #region spur calls

        /// <summary>
        /// Plain accessors for the spur timing fields; c_OnResultTrainRequestsExitSpur sets both.
        /// </summary>
        public DateTime TimeToRequestSpurExit
        {
            get { return timeToRequestSpurExit; }
            set { timeToRequestSpurExit = value; }
        }

        public DateTime TimeToTryExitSpur
        {
            get { return timeToTryExitSpur; }
            set { timeToTryExitSpur = value; }
        }

        /// <summary>
        /// Asks to leave a spur; the reply arrives through the sender-and-tag event, though only
        /// the result is used.
        /// </summary>
        private void CallDispatcherForSpurExit()
        {
            DriverCommunication = true;
            CommConversation conv = new CommConversation(this, CommConversation.ConversationType.TrainRequestsExitSpur, ID, "SPUR", simulation);
            conv.ID = ID;
            //Fill in macros in the conversation
            conv.macros = new Dictionary<string, string>();
            conv.macros.Add("THISBOX", simulation.ThisBox);
            conv.macros.Add("TRAIN", this.ID);
            conv.macros.Add("TRACK", On.Last.FriendlyName);
            conv.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(c_OnResultTrainRequestsExitSpur);
            conv.Call(On.Last.Description, CommSystem.Transceivers.Track, CommSystem.Transceivers.Dispatcher);
        }

        /// <summary>
        /// Maps the reply onto SpurState: Proceed lets the train exit, Wait retries the exit in
        /// 0.5–2 minutes, Deny backs the request off 14–16 minutes, and Indeterminate repeats the
        /// request after 0.1–0.5 minutes, that is 6–30 seconds. Other results change only the busy
        /// flag.
        /// </summary>
        private void c_OnResultTrainRequestsExitSpur(CommConversation conversation, CommConversation.CommResult result, object tag)
        {
            if (result == CommConversation.CommResult.Proceed)
            {
                this.SpurState = Infrastructure.Spur.State.ProceedExit;
            }
            else if (result == CommConversation.CommResult.Wait)
            {
                this.SpurState = Infrastructure.Spur.State.WaitingForExitClear;
                this.TimeToTryExitSpur = simulation.FutureMinutes(0.5, 2f);
            }
            else if (result == CommConversation.CommResult.Deny)
            {
                this.SpurState = Infrastructure.Spur.State.ExitDenied;   // Dispatcher will reset this state..
                this.TimeToRequestSpurExit = simulation.FutureMinutes(14f, 16f);
            }
            else if (result == CommConversation.CommResult.Indeterminate)
            {
                this.TimeToRequestSpurExit = simulation.FutureMinutes(0.1, 0.5);     // Try again in a few seconds
            }
            DriverCommunication = false;
        }


        /// <summary>
        /// The time that this consist asked for permission to shunt onto the free shunt region
        /// </summary>
        public DateTime TimeToCallRequestFreeShunt
        {
            get { return timeToCallRequestFreeShunt; }
            set { timeToCallRequestFreeShunt = value; }
        }

        /// <summary>
        /// The time that we will next try to take a free shunt switch
        /// </summary>
        public DateTime TimeToTryTakeFreeShunt
        {
            get { return timeToTryTakeFreeShunt; }
            set { timeToTryTakeFreeShunt = value; }
        }

        /// <summary>
        /// Time that free shunting activities were first allowed
        /// </summary>
        public DateTime TimeFreeShuntingWasAllowed
        {
            get { return timeFreeShuntingWasAllowed; }
            set { timeFreeShuntingWasAllowed = value; }
        }

        /// <summary>
        /// Asks to begin free shunting; the message names the order's sequence within its region.
        /// </summary>
        private void CallDispatcherForFreeShunting(MovementOrders.FreeShunting.FreeShuntOrder order)
        {
            DriverCommunication = true;
            CommConversation conv = new CommConversation(this, CommConversation.ConversationType.FreeShuntRequestBegin, ID, "", simulation);
            conv.ID = ID;

            // Lookup chain: region by name, then the order's sequence in it, then that sequence's
            // name in Loc.Language.
            string freeShuntingName = simulation.GetFreeShuntingRegionByName(order.FreeShuntRegion).GetSequence(order.Sequence).GetName(Loc.Language);

            conv.macros = new Dictionary<string, string>();
            conv.macros.Add("THISBOX", simulation.ThisBox);
            conv.macros.Add("TRAIN", this.ID);
            conv.macros.Add("FREESHUNT", freeShuntingName);
            conv.macros.Add("TRACK", On.Last.FriendlyName);
            conv.OnResult += new CommConversation.CommConversationResult(beginFreeShuntResult);
            conv.Call(On.Last.Description, CommSystem.Transceivers.Track, CommSystem.Transceivers.Dispatcher);
        }

        /// <summary>
        /// Backing field for CurrentFreeShuntOrder, whose setter is private to this class.
        /// </summary>
        private MovementOrders.FreeShunting.FreeShuntOrder currentFreeShuntOrder;
        public MovementOrders.FreeShunting.FreeShuntOrder CurrentFreeShuntOrder
        {
            get { return currentFreeShuntOrder; }
            private set { currentFreeShuntOrder = value; }
        }

        /// <summary>
        /// Proceed records the start time and schedules the first attempt to take the region in
        /// 0.5–1 minute; Deny and Indeterminate reschedule the request by 14–16 minutes or
        /// 0.25–0.75 minutes (15–45 seconds). Ack and other results set no time.
        /// </summary>
        private void beginFreeShuntResult(CommConversation.CommResult result)
        {
            DriverCommunication = false;
            if (result == CommConversation.CommResult.Proceed)
            {
                TimeFreeShuntingWasAllowed = simulation.timer.Now;
                TimeToTryTakeFreeShunt = simulation.FutureMinutes(0.5, 1);    // Try again in a few seconds
            }
            if (result == CommConversation.CommResult.Deny)                    // The FST is currently denying requests for free shunt region..
            {
                TimeToCallRequestFreeShunt = simulation.FutureMinutes(14, 16); // Try again in 14 to 16 minutes ..
            }
            if (result == CommConversation.CommResult.Indeterminate)
            {
                TimeToCallRequestFreeShunt = simulation.FutureMinutes(0.25, 0.75);       // Try again in a few seconds
            }
        }

        /// <summary>
        /// Call the dispatcher about a problem in the middle of free shunting
        /// </summary>
        /// <param name="order">Free shunting order issued</param>
        private void CallDispatcherComplainFreeShuntProblem(MovementOrders.FreeShunting.FreeShuntOrder order)
        {
            DriverCommunication = true;
            CommConversation conv = new CommConversation(this, CommConversation.ConversationType.FreeShuntComplain, ID, "", simulation);
            conv.ID = ID;

            string freeShuntingName = simulation.GetFreeShuntingRegionByName(order.FreeShuntRegion).GetSequence(order.Sequence).GetName(Loc.Language);

            conv.macros = new Dictionary<string, string>();
            conv.macros.Add("THISBOX", simulation.ThisBox);
            conv.macros.Add("TRAIN", this.ID);
            conv.macros.Add("FREESHUNT", freeShuntingName);
            conv.OnResult += new CommConversation.CommConversationResult(freeShuntComplain);
            conv.Call(On.Last.Description, CommSystem.Transceivers.Track, CommSystem.Transceivers.Dispatcher);
        }

        /// <summary>
        /// Ack restarts the free shunting clock at the current time.
        /// </summary>
        private void freeShuntComplain(CommConversation.CommResult result)
        {
            if (result == CommConversation.CommResult.Ack)
            {
                TimeFreeShuntingWasAllowed = simulation.timer.Now;
            }
            if (result == CommConversation.CommResult.Indeterminate)
            {
                // Indeterminate backdates the clock by 4 minutes 30 seconds, so at 10:00:00 it
                // stores 09:55:30 and any span measured from it is that much longer.
                TimeFreeShuntingWasAllowed = simulation.timer.Now.Subtract(new TimeSpan(0, 4, 30));    // Try again in a few seconds
            }
            DriverCommunication = false;
        }

        private GamePlay.FreeShunting.OnFreeShuntRegionUnlock onUnlock;

        /// <summary>
        /// When a free shunt region unlocks, a consist whose first order is a free shunt order for
        /// that region and that has a request pending moves the request to 0.8–1.2 minutes ahead.
        /// This can pull a 14–16 minute Deny back-off forward, or push a sooner request slightly
        /// later.
        /// </summary>
        private void region_onUnlock(RenviRen.GamePlay.FreeShunting.FreeShuntingRegion region)
        {
            if (CurrentOrders.Count > 0)
            {
                if (CurrentOrders.First.Value is MovementOrders.FreeShunting.FreeShuntOrder)
                {
                    RenviRen.GamePlay.FreeShunting.FreeShuntingRegion freeShuntRegion = simulation.GetFreeShuntingRegionByName((CurrentOrders.First.Value as MovementOrders.FreeShunting.FreeShuntOrder).FreeShuntRegion);
                    if (freeShuntRegion != null)
                    {
                        if (region == freeShuntRegion)
                        {
                            if (TimeToCallRequestFreeShunt < DateTime.MaxValue)
                            {
                                TimeToCallRequestFreeShunt = simulation.FutureMinutes(0.8, 1.2);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports that free shunting is finished; track and region travel in Tag so a retry
        /// repeats the same call. The call goes out from the given track rather than the occupied
        /// one.
        /// </summary>
        internal void CallFreeShuntComplete(string track, string region)
        {
            DriverCommunication = true;
            CommConversation conv = new CommConversation(this, CommConversation.ConversationType.FreeShuntComplete, ID, "", simulation);
            conv.ID = ID;
            conv.macros = new Dictionary<string, string>();
            conv.macros.Add("THISBOX", simulation.ThisBox);
            conv.macros.Add("TRAIN", this.ID);
            conv.macros.Add("FREESHUNT", region);
            conv.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(freeShunt_Complete);
            conv.Tag = new string[] { track, region };
            conv.Call(track, CommSystem.Transceivers.Track, CommSystem.Transceivers.Dispatcher);
        }

        /// <summary>
        /// Ack ends free shunting through FreeShuntComplete; if the consist is then no longer found
        /// by Guid in the consist list it is unloaded and marked Terminated. Indeterminate calls
        /// again at once with the tagged track and region, which sets the busy flag again.
        /// </summary>
        private void freeShunt_Complete(CommConversation conversation, CommConversation.CommResult result, object tag)
        {
            DriverCommunication = false;
            if (result == CommConversation.CommResult.Ack)
            {
                this.FreeShuntComplete();
                if (simulation.consistList.WithID(this.Guid) == null)
                {
                    this.Unload();
                    this.Terminated = true;
                }
            }
            if (result == CommConversation.CommResult.Indeterminate)
            {
                string[] strings = (string[])tag;
                this.CallFreeShuntComplete(strings[0], strings[1]);
            }
        }

        /// <summary>
        /// The train continues after having executed a full free shunting sequence
        /// </summary>
        private void FreeShuntComplete()
        {
            // Invokes ne with this consist only when ne is set.
            if (ne != null)
            {
                ne(this);
            }
        }

        /// <summary>
        /// Finds the crossing whose ID matches MostRecentRRCrossingCrashName; with no match the
        /// LOCATION macro gets the placeholder " --- ".
        /// </summary>
        private string GetCrashedCrossingLocation()
        {
            string theLocation = " --- ";
            RenviRen.Infrastructure.Crossings.RRCrossing crashedCrossing = simulation.crossings.Find(xing => xing.ID == MostRecentRRCrossingCrashName);
            if (crashedCrossing != null)
            {
                theLocation = crashedCrossing.Description;
            }
            return theLocation;
        }

        private DateTime TimeToCallAboutSupervisorArrival
        {
            get { return timeToCallAboutSupervisorArrival; }
            set { timeToCallAboutSupervisorArrival = value; }
        }

        private DateTime TimeToCallAboutSupervisorCompletion
        {
            get { return timeToCallAboutSupervisorCompletion; }
            set { timeToCallAboutSupervisorCompletion = value; }
        }

        /// <summary>
        /// First call about a crossing crash, naming the crossing's location.
        /// </summary>
        private void CallInForCrossingCrash()
        {
            DriverCommunication = true;
            CommConversation conv2 = new CommConversation(this, CommConversation.ConversationType.RRCrossingIncidentInitialCall, ID, "", simulation);
            conv2.ID = ID;
            string theLocation = GetCrashedCrossingLocation();
            conv2.macros = new Dictionary<string, string>();
            conv2.macros.Add("THISBOX", simulation.ThisBox);
            conv2.macros.Add("TRAIN", this.ID);
            conv2.macros.Add("LOCATION", theLocation);
            conv2.OnResult += new CommConversation.CommConversationResult(crossingCrashResult);
            conv2.Call(On.Last.Description, CommSystem.Transceivers.Track, CommSystem.Transceivers.Dispatcher);
        }

        private void crossingCrashResult(CommConversation.CommResult result)
        {
            DriverCommunication = false;
            if (result == CommConversation.CommResult.Ack)
            {
                TimeToCallAboutCrossingCrash = DateTime.MaxValue;
                // Ack stops the crash call and schedules the supervisor's arrival by simulated
                // hour of day. The strict comparisons give 30–40 minutes for hours 8–9 and 16–18,
                // 20–40 for hours 23 and 0–4, and 30–45 for every other hour, including 7, 10, 15,
                // 19 and 22. Example: at 17:30 the hour is 17, so 30–40 minutes; at 22:15 it is
                // 22, so 30–45.
                int currentHour = simulation.timer.Now.TimeOfDay.Hours;
                if ((currentHour > 7 && currentHour < 10) || (currentHour > 15 && currentHour < 19))
                {
                    TimeToCallAboutSupervisorArrival = simulation.FutureMinutes(30, 40);
                }
                else if (currentHour > 22 || currentHour < 5)
                {
                    TimeToCallAboutSupervisorArrival = simulation.FutureMinutes(20, 40);

                }
                else
                {
                    TimeToCallAboutSupervisorArrival = simulation.FutureMinutes(30, 45);
                }
            }
            if (result == CommConversation.CommResult.Indeterminate)
            {
                // Indeterminate retries after FutureMilliseconds(3000, 8000), 3 to 8 seconds.
                TimeToCallAboutCrossingCrash = simulation.FutureMilliseconds(3000, 8000);
            }
        }

        /// <summary>
        /// Reports the supervisor on site, with the same macros as the first crash call.
        /// </summary>
        private void CallInForSupervisorArrival()
        {
            DriverCommunication = true;
            CommConversation conv2 = new CommConversation(this, CommConversation.ConversationType.RRCrossingIncidentSupervisorOnSite, ID, "", simulation);
            string theLocation = GetCrashedCrossingLocation();
            conv2.macros = new Dictionary<string, string>();
            conv2.macros.Add("THISBOX", simulation.ThisBox);
            conv2.macros.Add("TRAIN", this.ID);
            conv2.macros.Add("LOCATION", theLocation);
            conv2.OnResult += new CommConversation.CommConversationResult(supervisorArriveResult);
            conv2.Call(On.Last.Description, CommSystem.Transceivers.Track, CommSystem.Transceivers.Dispatcher);
        }

        /// <summary>
        /// Ack schedules the completion call 20–40 minutes later; Indeterminate retries the arrival
        /// call in 1–2 minutes.
        /// </summary>
        private void supervisorArriveResult(CommConversation.CommResult result)
        {
            DriverCommunication = false;
            if (result == CommConversation.CommResult.Ack)
            {
                TimeToCallAboutSupervisorCompletion = simulation.FutureMinutes(20, 40);
            }
            if (result == CommConversation.CommResult.Indeterminate)
            {
                TimeToCallAboutSupervisorArrival = simulation.FutureMinutes(1, 2);
            }
        }

        #endregion
    }
}
