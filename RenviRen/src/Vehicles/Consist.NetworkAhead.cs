/*
 * Works out what lies ahead of a consist on the route network and pushes derived data to the
 * infrastructure: ordered queues of network items, per-track arrival estimates for automatic
 * dispatching, a platform stop marker, and level crossing notices and closure state.
 * ComputeNetworkAheadWithOptions walks item by item from a start item, following live switch
 * positions, until a blocking stop signal or the end of the network, and locks lowered crossings
 * on the way. ComputeAIDispatcherInfo adds up distance and ETA from the current track through
 * Ahead using GetETA, and hands each track's figures to SetRouteHelperData. NotifyRRCrossingsV2
 * extends the tracks ahead by a set route, sends each crossing an ETA, then marks crossings under
 * the train and releases those it has passed.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;

using RenviRen.Interlocking;
using RenviRen.Interlocking.RouteSearching;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Platforms;

#endregion

namespace RenviRen.Vehicles
{
    public partial class Consist
    {
        /// <summary>
        /// Turns a queue of tracks into network item ids, keeping the order of the tracks and
        /// putting each id in only once; an empty track queue gives an empty result.
        /// </summary>
        private NetworkQueue ComputeNetworkFromV2(ConsistQueue queue, RenviRen.Direction dir)
        {
            NetworkQueue networkQueue = new NetworkQueue();

            var network = simulation.routeList.network;
            var items2 = new List<List<string>>();
            if (queue.Count > 0)
            {
                for (int i = 0; i < queue.Count; i++)
                {
                    List<string> networkItems = new List<string>();
                    var track = queue[i];

                    // A track is known to the network under its Description with a "T" prefix.
                    string currItem = "T" + track.Description;
                    if (network.Exists(currItem))
                    {
                        // Items tied to the track on the side it is entered from are fetched
                        // against the travel direction, so they are reversed to read in travel
                        // order before the track itself; items on the far side follow it. For
                        // example, opposite-side items [a, b] and forward items [c] give b, a,
                        // Ttrack, c.
                        List<string> addItems = network.GetAdditionalItems(currItem, Opposite(dir));
                        addItems.Reverse();

                        networkItems.AddRange(addItems);
                        networkItems.Add(currItem);
                        networkItems.AddRange(network.GetAdditionalItems(currItem, dir));
                    }
                    else
                    {
                        // A track missing from the network is represented by its switch, but only
                        // when it has exactly one; with none or several it adds nothing.
                        if (track.switches != null && track.switches.Count == 1)
                        {
                            networkItems.Add("W" + track.switches[0]);
                        }
                    }
                    items2.Add(networkItems);
                }
            }

            // Flattening goes through Contains, so an item shared by neighbouring tracks keeps the
            // position of its first occurrence.
            foreach (var networkItems in items2)
            {
                foreach (var id in networkItems)
                {
                    if (!networkQueue.Contains(id))
                    {
                        networkQueue.Enqueue(id);
                    }
                }
            }
            return networkQueue;
        }

        /// <summary>
        /// Estimates, for the current track and then for each track in Ahead, how far its end is
        /// and how many seconds until the consist gets there, including planned station dwell, and
        /// writes these into each track's RouteHelper. The ETA is cumulative, so every dwell added
        /// also delays all later tracks.
        /// </summary>
        private void ComputeAIDispatcherInfo()
        {
            bool trainStopsAtStation = false;
            PlatformItem pi = null;
            double minSpeed = Double.MaxValue;
            double routeDistance = DistanceInFront;
            // The first estimate covers only the distance left in front of the consist on its
            // current track, not that track's full length.
            double eta = GetETA(On.Last, DistanceInFront, MaxTechAllowed);
            DateTime currentTime = simulation.timer.Now.AddSeconds(eta);

            // If the consist is on a platform where the timetable has an arrive-and-depart stop,
            // the wait until the scheduled departure is added, measured from the estimated time at
            // the track end; a departure already past adds nothing.
            if (On.Last.HasPlatform) // on platform
            {
                if (StopsAtThisStation(On.Last.Platform.Station, ref pi) &&
                    (pi.StopType == Infrastructure.Platforms.PlatformItem.PlatformStopType.ArriveDepart))
                {
                    TimeSpan difference = pi.Depart - currentTime;
                    if (difference.TotalSeconds > 0)
                    {
                        eta += difference.TotalSeconds;
                        trainStopsAtStation = true;
                    }
                }
            }

            // Recomputed so that the parked check below compares against a clock time that already
            // includes any platform wait.
            currentTime = simulation.timer.Now.AddSeconds(eta);

            // A stationary consist with a departure time still in the future waits until then;
            // only the part beyond the already estimated time is added.
            if (Speed == 0 && StationDepartTime > simulation.timer.Now) //if parked before station
            {
                TimeSpan difference = StationDepartTime - currentTime;
                if (difference.TotalSeconds > 0)
                {
                    eta += difference.TotalSeconds;
                }
            }

            // The current track gets its own speed as the minimum; minSpeed for the tracks ahead
            // starts fresh and does not include it.
            SetRouteHelperData(routeDistance, eta, On.Last.MaxSpeed, trainStopsAtStation, On.Last, On.Last.UI_Train_ID);
            // Each step adds the track's full length and traversal time, so routeDistance and eta
            // refer to the far end of that track. Example: a 200 m track at min(72, 100) km/h = 20
            // m/s adds 10 s.
            for (int i = 0; i < Ahead.Count; i++)
            {
                var trk = Ahead[i];
                if (trk.MaxSpeed < minSpeed)
                {
                    minSpeed = trk.MaxSpeed;
                }

                routeDistance = routeDistance + trk.Length;
                eta += GetETA(trk, trk.Length, MaxTechAllowed);
                currentTime = simulation.timer.Now.AddSeconds(eta);


                // Once a timetabled stop with an arrival time is found, trainStopsAtStation stays
                // true for every later track. Dwell is added only when a departure time exists and
                // lies after the estimated arrival.
                if (trk.HasPlatform)
                {
                    if (StopsAtThisStation(trk.Platform.Station, ref pi))
                    {
                        if (pi.HasArrivalTime)
                        {
                            trainStopsAtStation = true;
                            if (pi.HasDepartureTime && pi.Depart > currentTime)
                            {
                                TimeSpan difference = pi.Depart - currentTime;
                                eta += difference.TotalSeconds;
                            }
                        }
                    }
                }

                SetRouteHelperData(routeDistance, eta, minSpeed, trainStopsAtStation, trk, On.Last.UI_Train_ID);
            }
        }

        /// <summary>
        /// Fills a track's RouteHelper with this consist's data only when TrainID is still empty,
        /// so the first consist to write claims it and later calls, this consist's included, leave
        /// it unchanged.
        /// </summary>
        private void SetRouteHelperData(double currentDistance, double eta, double minTrackSpeed, bool willStop, Track t, string UITrainID)
        {
            var RouteHelper = t.RouteHelper;
            if (RouteHelper.TrainID == string.Empty)
            {
                RouteHelper.TrainID = ID;

                // With no UI train id the consist's current steering id is used; otherwise the id
                // is looked up from the UI id and also stored back on the consist, so later calls
                // and the auto route request below use it.
                if (string.IsNullOrEmpty(UITrainID))
                {
                    RouteHelper.SteeringID = SteeringID;
                }
                else
                {
                    RouteHelper.SteeringID = Steering.GetSteeringID(UITrainID);
                    SteeringID = RouteHelper.SteeringID;
                }
                RouteHelper.TrainGuid = Guid;
                RouteHelper.Priority = PathPriority;
                RouteHelper.CurrentSpeed = Speed;
                RouteHelper.MaxSpeed = MaxTechAllowed;
                RouteHelper.MinSpeedBeforeSignal = minTrackSpeed;
                RouteHelper.TrainPath = RoutingPath;
                RouteHelper.Distance = currentDistance;
                RouteHelper.Direction = Veh2Sig(CurrentDirection);
                RouteHelper.TrainLength = Length;
                RouteHelper.WillStopAtPlatform = willStop;
                RouteHelper.ETA = eta;
                RouteHelper.HeadedTowards = HeadedTowards;
                // When the consist is expected within the minimum dwell time, the track's signal
                // facing the travel direction is asked for an automatic route, if that signal
                // exists and has auto mode on.
                int TheMinimumStationDwellingTime = MINSTATIONDWELLINGTIMEAT100;
                if (RouteHelper.ETA < TheMinimumStationDwellingTime)
                {
                    if (CurrentDirection == Direction.Right)
                    {
                        if (t.RightSignal != null)
                        {
                            if (t.RightSignal.AutoModeActivated)
                            {
                                t.RightSignal.AttemptAutoRoute(SteeringID);
                            }
                        }
                    }
                    else
                    {
                        if (t.LeftSignal != null)
                        {
                            if (t.LeftSignal.AutoModeActivated)
                            {
                                t.LeftSignal.AttemptAutoRoute(SteeringID);
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Returns seconds to cover length metres at the lower of the consist's top speed and the
        /// track limit, both in km/h and divided by 3.6 to get m/s. Example: 500 m at min(80, 60) =
        /// 60 km/h is 16.67 m/s, about 30 s.
        /// </summary>
        private double GetETA(Track t, double length, double MaxTechAllowed)
        {
            double trSpeed = Math.Min(MaxTechAllowed, t.MaxSpeed) / 3.6;
            // A zero speed would divide by zero, so 40 km/h is used instead; 100 m then takes 9 s.
            if (trSpeed == 0)
            {
                trSpeed = 40.0 / 3.6;
            }
            double eta = length / trSpeed;
            return eta;
        }

        /// <summary>
        /// Default walk that ends at the first stop signal facing the travel direction unless it is
        /// automatic permissive.
        /// </summary>
        private NetworkQueue ComputeNetworkAhead(string currentItem)
        {
            return ComputeNetworkAheadWithOptions(currentItem, false);
        }

        /// <summary>
        /// Walks the network from currentItem in the consist's signal direction and returns the
        /// items passed, in order. The start item is included only when it is a stop signal facing
        /// the travel direction. Lowered crossings on tracks passed are route-locked as a side
        /// effect.
        /// </summary>
        private NetworkQueue ComputeNetworkAheadWithOptions(string currentItem, bool LookBeyondSignalsForCrossings)
        {
            var networkQ = new NetworkQueue();
            bool intSet = false;
            var network = simulation.routeList.network;
            var dir = Veh2Sig(CurrentDirection);
            // intSet ends the walk; setting it here means the queue holds only the starting stop
            // signal.
            if (network.IsSignal(currentItem))
            {
                var rni = network.Get(currentItem);
                Signal s = rni.SimObject as Signal;
                if (s.SignalDirection == dir && s.IsStop)
                {
                    networkQ.Enqueue(currentItem);
                    // A start signal equal to FirstSignalWO never ends the walk at once, so the
                    // walk continues past it.
                    if (FirstSignalWO != s.Description)
                    {
                        // In default mode any start stop signal that is not automatic permissive
                        // ends the walk.
                        if (LookBeyondSignalsForCrossings == false)
                        {
                            if (s.IsAutomaticPermissive == false)
                            {
                                intSet = true;
                            }
                        }
                        else
                        {
                            // With LookBeyondSignalsForCrossings, the walk ends only if the signal
                            // has no attached route, has no usable first track route or is not
                            // enabled to proceed, and is not automatic permissive.
                            if (s.AttachedRoute == null)
                            {
                                if (s.FirstTrack == null
                                        || s.FirstTrack.route == null
                                        || s.EnabledForProceed == false)
                                {
                                    if (s.IsAutomaticPermissive == false)
                                    {
                                        intSet = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The first step out of a switch follows its physical position; a switch moving toward
            // a position counts as already in it, and any other state counts as Normal.
            string nextItem = string.Empty;
            if (network.IsSwitch(currentItem))
            {
                var swItem = network.Get(currentItem) as RouteNetworkSwitchItem;
                var sw = swItem.SimObject as Switch;
                Switch.State st = Switch.State.Normal;
                switch (sw.SwitchStateRealLife)
                {
                    case Switch.State.Normal:
                    case Switch.State.GoingToNormal:
                        st = Switch.State.Normal;
                        break;
                    case Switch.State.Reverse:
                    case Switch.State.GoingToReverse:
                        st = Switch.State.Reverse;
                        break;
                    default:
                        st = Switch.State.Normal;
                        break;
                }
                nextItem = network.SwitchNext(currentItem, dir, st);
            }
            else
            {
                nextItem = network.Next(currentItem, dir);
            }
            try
            {
                // Each pass enqueues the item before looking at it, so a blocking signal is the
                // last entry of the queue. An empty next item, meaning the network ends, also
                // stops the walk.
                while (intSet == false)
                {
                    if (nextItem == string.Empty)
                    {
                        intSet = true;
                    }
                    else
                    {
                        networkQ.Enqueue(nextItem);
                        if (network.IsSwitch(nextItem))
                        {
                            var swItem = network.Get(nextItem) as RouteNetworkSwitchItem;
                            var sw = swItem.SimObject as Switch;
                            // Same mapping of moving states as for the start item, except that
                            // states other than the four listed are passed on unchanged.
                            var st = sw.SwitchStateRealLife;
                            switch (st)
                            {
                                case Switch.State.Normal:
                                case Switch.State.GoingToNormal:
                                    st = Switch.State.Normal;
                                    break;
                                case Switch.State.Reverse:
                                case Switch.State.GoingToReverse:
                                    st = Switch.State.Reverse;
                                    break;
                            }
                            nextItem = network.SwitchNext(nextItem, dir, st);
                        }
                        else if (network.IsSignal(nextItem))
                        {
                            // Only stop signals facing the travel direction can end the walk;
                            // signals facing the other way or showing proceed are passed.
                            var rni = network.Get(nextItem);
                            Signal x = rni.SimObject as Signal;
                            if (x.SignalDirection == dir)
                            {
                                if (x.IsStop)
                                {
                                    // Default mode stops at any such signal that is not automatic
                                    // permissive. The look-beyond mode passes it when a route is
                                    // attached, when its first track has a route and it is enabled
                                    // to proceed, or when it is automatic permissive.
                                    if (LookBeyondSignalsForCrossings == false && x.IsAutomaticPermissive == false)
                                    {
                                        intSet = true;
                                        nextItem = string.Empty;
                                    }
                                    else
                                    {
                                        if (x.AttachedRoute != null)
                                        {
                                            nextItem = network.Next(nextItem, dir);
                                        }
                                        else
                                        {
                                            if (x.FirstTrack != null
                                                    && x.FirstTrack.route != null
                                                    && x.EnabledForProceed)
                                            {
                                                nextItem = network.Next(nextItem, dir);
                                            }
                                            else
                                            {
                                                if (x.IsAutomaticPermissive)
                                                {
                                                    nextItem = network.Next(nextItem, dir);
                                                }
                                                else
                                                {
                                                    intSet = true;
                                                    nextItem = string.Empty;
                                                }
                                            }
                                        }


                                    }
                                }
                                else
                                {
                                    nextItem = network.Next(nextItem, dir);
                                }
                            }
                            else
                            {
                                nextItem = network.Next(nextItem, dir);
                            }
                        }
                        else
                        {
                            // On a track object, every crossing that is down and not yet
                            // route-locked is locked, so crossings inside the walked stretch stay
                            // closed.
                            if (network.IsTrack(nextItem))
                            {
                                var rni = network.Get(nextItem);
                                Track t = rni.SimObject as Track;
                                if (t != null)
                                {
                                    foreach (var crossing in t.Crossings)
                                    {
                                        if (crossing.IsDown)
                                        {
                                            if (crossing.RouteLocked == false)
                                            {
                                                crossing.RouteLocked = true;
                                            }
                                        }
                                    }
                                }
                            }
                            nextItem = network.Next(nextItem, dir);
                        }
                    }
                }
            }
            catch
            {
            }
            // Any exception raised during the walk ends it, and the items gathered up to that
            // point are returned.
            return networkQ;
        }

        /// <summary>
        /// True only when the first StopTracks entry is for this exact track; later entries are not
        /// checked.
        /// </summary>
        private bool StopButtonPressedFor(Track track)
        {
            bool Answer = false;
            if (StopTracks.Count > 0)
            {
                if (StopTracks[0].track == track)
                {
                    Answer = true;
                }
            }
            return Answer;
        }

        /// <summary>
        /// Places a stop marker on the platform track at the head of platformQueue, from the
        /// platform's preferred stop side and the travel direction. The queue must not be empty and
        /// its first track must have a Platform.
        /// </summary>
        private void ComputeSingleTrackPlatformMarker(ConsistQueue platformQueue)
        {
            Track t = platformQueue.Peek();
            int d1 = t.Platform.DistanceSignalLeft;
            int d2 = t.Platform.DistanceSignalRight;
            // d1 and d2 are cut from the track length to leave the stretch where a stop is
            // possible. Example: a 300 m track with d1 = 20 and d2 = 30 leaves 250 m.
            int lengthStop = t.Length - (d1 + d2); //length where we can stop
            // Each preferred stop value is checked in its own if, so a value other than Right,
            // Middle or Left places no marker.
            if (t.Platform.PreferredStop == Infrastructure.Platforms.PreferredPlatformStop.Right)
            {
                if (CurrentDirection == Direction.Right)//Since direction is right, driver is in left cabina, looking to right
                {
                    AddPlatformMarker(t, (lengthStop) + (d1), t.Platform);
                }
                else
                {


                    // A consist that fits with a 10 m margin gets its marker at Length + d2 + 10;
                    // a longer one gets lengthStop + d2 - 10. With the numbers above and a 100 m
                    // consist: 140, or else 270.
                    if ((this.Length + 10) <= lengthStop)
                    {
                        AddPlatformMarker(t, (this.Length + d2 + 10), t.Platform);
                    }
                    else
                    {
                        AddPlatformMarker(t, lengthStop + d2 - 10, t.Platform);
                    }
                }
            }
            // Middle centres the consist in the usable stretch less 10 m. Integer division
            // truncates odd remainders.
            if (t.Platform.PreferredStop == Infrastructure.Platforms.PreferredPlatformStop.Middle)
            {
                if (CurrentDirection == Direction.Left)
                {
                    if ((this.Length + 10) <= lengthStop)
                    {

                        // Example: lengthStop 250, Length 100, d2 30: (240 - 100) / 2 + 100 + 30 =
                        // 200.
                        int position = ((lengthStop - 10) - this.Length) / 2 + this.Length + d2;
                        AddPlatformMarker(t, position, t.Platform);
                    }
                    else
                    {
                        AddPlatformMarker(t, lengthStop + d2 - 10, t.Platform);
                    }
                }
                else
                {


                    if ((this.Length + 10) <= lengthStop)
                    {
                        int position = ((lengthStop - 10) - this.Length) / 2 + this.Length + d1;
                        AddPlatformMarker(t, position, t.Platform);
                    }
                    else
                    {
                        AddPlatformMarker(t, lengthStop + d2 - 10, t.Platform);
                    }
                }
            }
            // Mirror image of the Right case, with d1 and d2 swapped.
            if (t.Platform.PreferredStop == Infrastructure.Platforms.PreferredPlatformStop.Left)
            {
                if (CurrentDirection == Direction.Left)
                {
                    AddPlatformMarker(t, (lengthStop) + (d2), t.Platform);
                }
                else
                {


                    if ((this.Length + 10) <= lengthStop)
                    {
                        AddPlatformMarker(t, (this.Length + d1 + 10), t.Platform);
                    }
                    else
                    {
                        AddPlatformMarker(t, lengthStop + d1 - 10, t.Platform);
                    }
                }
            }
        }

        /// <summary>
        /// Tells level crossings ahead how soon this consist will reach them, then updates the
        /// crossings on the tracks the consist occupies: those it is on are closed and marked
        /// occupied, and those it has left behind drop its closure request.
        /// </summary>
        private void NotifyRRCrossingsV2(ConsistQueue TracksAhead)
        {
            // The scan starts on the current track so that its crossings are included.
            ConsistQueue queue = new ConsistQueue();
            queue.Enqueue(On.Last);
            queue.Enqueue(TracksAhead);

            for (int i = 0; i < queue.Count; i++)
            {
                var t = queue[i];
                Signal startingSignal = t.Signal(CurrentDirection);
                // While the consist is held on its first stop track and the hold time has not run
                // out, the scan is cut back to the current track, so no crossing further ahead is
                // notified. The check is made against the current track, whichever track t is.
                if (t.IsBlockSection)
                {
                    if (StopTracks.Count > 0)
                    {
                        if (On.Last == StopTracks[0].track)
                        {
                            var timeDiff = simulation.timer.Now - On.Last.OccupationTime;
                            if (timeDiff.TotalSeconds < StopTracks[0].time)
                            {
                                queue = new ConsistQueue();
                                queue.Enqueue(On.Last);
                                break;
                            }
                        }
                    }
                }
                if (startingSignal != null)
                {
                    // A route is added only from the first signal that has a set route without a
                    // pressed stop button, has not shown proceed and is at stop.
                    bool ExpertSetting = (bool)simulation.Settings["ROUTESETXINGCLOSEEXPERT"];
                    if (startingSignal.AttachedRoute != null
                           && startingSignal.AttachedRoute.HasStopButtonPressed == false
                           && startingSignal.WasProceed == false
                           && startingSignal.IsStop)
                    {
                        bool AddAdditionalTracks = true;
                        // Without the expert setting, an occupied route whose signal is not turned
                        // down is not added, and the scan goes on to the next track.
                        if (ExpertSetting == false)
                        {
                            if (startingSignal.AttachedRoute.Occupied && startingSignal.TurnedDown == false)
                            {
                                AddAdditionalTracks = false;
                            }
                        }
                        if (AddAdditionalTracks)
                        {
                            // Only the route's track items are appended, and the scan ends right
                            // after, so at most one route extends the queue.
                            for (int j = 0; j < startingSignal.AttachedRoute.Items.Length; j++)
                            {
                                if (startingSignal.AttachedRoute.Items[j].AsObject as Track != null)
                                {
                                    queue.Enqueue(startingSignal.AttachedRoute.Items[j].AsTrack);
                                }
                            }
                            break;
                        }
                    }
                }
            }

            // prevETA holds the seconds to reach the start of track i. The current track
            // contributes only DistanceInFront, later tracks their full length.
            double currETA = 0;
            double prevETA = 0;
            double accumDistance = DistanceInFront;
            double distTrack = 0;
            double routeTrackETA = 0;
            for (int i = 0; i < queue.Count; i++)
            {
                var t = queue[i];
                if (t.Crossings.Count > 0)
                {
                    for (int ji = 0; ji < t.Crossings.Count; ji++)
                    {
                        var rr = t.Crossings[ji];
                        // distTrack is the crossing's distance from the entry end of the track,
                        // taken as track length minus its distance from the far side.
                        distTrack = t.Length - rr.Distance(Opposite(CurrentDirection));

                        // On the current track the part already behind the front is removed.
                        // Example: track 400, crossing 100 from the far side gives 300; with
                        // DistanceInFront 150 it becomes 300 - 250 = 50 m, which at 36 km/h (10
                        // m/s) is 5 s.
                        if (i == 0)
                        {
                            distTrack -= (t.Length - DistanceInFront);
                        }

                        routeTrackETA = distTrack / (t.MaxSpeed / 3.6);
                        currETA = prevETA + routeTrackETA;

                        // A crossing already passed on the current track gives a negative distance
                        // and ETA and is not notified.
                        if (currETA >= 0)
                        {
                            rr.NotifyApproachingTrainV2(currETA, Guid);
                        }
                    }
                }

                if (i == 0)
                {
                    prevETA += accumDistance / (t.MaxSpeed / 3.6);
                }
                else
                {
                    accumDistance += t.Length;
                    prevETA += t.Length / (t.MaxSpeed / 3.6);
                }
            }
            // Second pass over the tracks under the consist decides which crossings it is on and
            // which it has cleared.
            for (int i = 0; i < On.Count;i++)
            {
                Track t = On[i];
                if (t.Crossings.Count > 0)
                {
                    for (int ji = 0; ji < t.Crossings.Count; ji++)
                    {
                        var rr = t.Crossings[ji];
                        distTrack = t.Length - rr.Distance(Opposite(CurrentDirection));
                        bool IsTrainAtCrossing = false;
                        // Front clearance uses the consist's Distance and Length on the track.
                        double distanceToCrossingFromFrontOfTrain = (distTrack - this.Distance) - this.Length;

                        // When On has a single track it equals both On.First and On.Last, and only
                        // this branch runs.
                        if (t == On.First)
                        {
                            // A crossing more than 25 m short of Distance counts as cleared: this
                            // consist's request is removed, and when no requests remain a
                            // route-locked crossing is unlocked and its route close request
                            // cleared.
                            if (distTrack < (this.Distance - 25))
                            {
                                if (rr.TrainsThatRequestedClosure.Contains(Guid))
                                {
                                    rr.TrainsThatRequestedClosure.Remove(Guid);
                                    if (rr.RouteLocked && rr.TrainsThatRequestedClosure.Count == 0)
                                    {
                                        rr.RouteLocked = false;
                                        rr.CloseAndLockRequestByRoute = false;
                                    }
                                }
                            }
                            else if (distanceToCrossingFromFrontOfTrain < 10)
                            {
                                IsTrainAtCrossing = true;
                            }
                        }
                        else if (t == On.Last)
                        {
                            if (distTrack <= DistanceOnThisTrack)
                            {
                                IsTrainAtCrossing = true;
                            }
                        }
                        else
                        {
                            IsTrainAtCrossing = true;
                        }

                        // A crossing that allows it is asked to close, and every crossing reached
                        // is marked occupied whether or not it closes.
                        if (IsTrainAtCrossing == true)
                        {
                            if (rr.DontCloseAutomatically == false)
                            {
                                rr.ShouldBeClosed = true;
                            }
                            rr.OccupiedByTrain = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// First track in Ahead, or null when nothing lies ahead.
        /// </summary>
        public Track NextAheadTrack
        {
            get
            {
                if (Ahead.Count > 0)
                {
                    return Ahead.First;
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
