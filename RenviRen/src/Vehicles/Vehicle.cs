/*
 * Drives a consist through target orders, keeps its platform and reversal markers, and works out
 * each tick which tracks lie ahead of it. Update is the per-tick entry point. It builds or
 * refreshes the routing path, hands over delayed orders and decides from timeouts, driver, power,
 * departure times and pending calls whether physics runs. It then rebuilds the Ahead queues and
 * the network IDs ahead, derives a signal profile and calls DoUpdate. CheckAndDoTargetOrder
 * records a problem and a due time, and DoTargetOrderCalls later turns them into a driver call.
 * The direction converters link the vehicle and signal direction enums for route and network
 * lookups.
 */
namespace RenviRen.Vehicles {
    using System;
    using System.Collections.Generic;
    using RenviRen.Interlocking;
    using RenviRen.Infrastructure;
    using RenviRen.Infrastructure.Platforms;
    using RenviRen.Interlocking.RouteSearching;
    using RenviRen.Drivers;
    using RenviRen.MovementOrders;
    using RenviRen.Pathing;
    using RenviRen.Prespawning;
    using static RenviRen.Serialization.SimLoadSave;
    using RenviRen.Simulation;
    using RenviRen.UI.Buttons;
    using RenviRen.Vehicles.SignalProfiles;

    /// <summary>
    /// Why a movement marker was placed. LoadMarkers casts the stored integer to this type (0 is
    /// Platform, 1 is Reversal), and the two Clear methods filter markers by it.
    /// </summary>
    public enum MovementMarkerReason {
        Platform = 0,
        Reversal,
    }

    public partial class Consist {

        /// <summary>
        /// Replaces the markers list with one rebuilt from saved data. currentOrders must already
        /// be loaded, because each marker's order is looked up in it by Guid; if nothing matches,
        /// the marker's order stays null.
        /// </summary>
        private void LoadMarkers(List<MovementMarkerData> list) {
            markers = new List<MovementMarker>();
            foreach (var data in list) {
                var marker = new MovementMarker();
                marker.distance = data.distance;
                TurnaroundOrder order = null;
                // Linear search that takes the first order whose Guid matches. The cast throws
                // InvalidCastException if the matching order is not a TurnaroundOrder.
                foreach (var index in currentOrders) {
                    if (index.Guid == data.order) {
                        order = (TurnaroundOrder) index;
                        break;
                    }
                }
                marker.order = order;

                // List.Find returns null when no platform has the saved Guid, so a marker can have
                // no platform.
                marker.platform = simulation.platforms.Find(platform => data.platform == platform.Guid);
                marker.reason = (MovementMarkerReason)data.reason;
                marker.track = simulation.TrackByDescription(data.track);
                markers.Add(marker);
            }
        }

        /// <summary>
        /// Due time for the next complaint call. DateTime.MaxValue means nothing is scheduled:
        /// CheckAndDoTargetOrder schedules only when the value is MaxValue and resets it to
        /// MaxValue when no problem remains.
        /// </summary>
        private DateTime TimeToCallComplainVirtualRouteProblem {
            get => timeToCallComplainVirtualRouteProblem;
            set => timeToCallComplainVirtualRouteProblem = value;
        }

        /// <summary>
        /// Most recent target-order problem found by CheckAndDoTargetOrder, read by
        /// DoTargetOrderCalls to pick which call the driver makes.
        /// </summary>
        private TargetOrderInfo.TargetOrderProblem VirtualRouteProblem {
            get => virtualRouteProblem;
            set => virtualRouteProblem = value;
        }

        /// <summary>
        /// Fires only when the due time has passed, a problem is recorded and no driver
        /// communication is in progress. Each branch compares the same value with a different
        /// member, so at most one call is made per tick. The time and the problem are not cleared
        /// here.
        /// </summary>
        private void DoTargetOrderCalls() {
            if (TimeToCallComplainVirtualRouteProblem < simulation.timer.Now && VirtualRouteProblem != TargetOrderInfo.TargetOrderProblem.None &&
                !DriverCommunication) {
                if (VirtualRouteProblem == TargetOrderInfo.TargetOrderProblem.RequestTurnaroundAccess) {
                    DriverCallsToRequestTurnAroundAccess();
                }
                // Matches CheckAndDoTargetOrder, which records RequestExit only outside a
                // supervised area.
                if (VirtualRouteProblem == TargetOrderInfo.TargetOrderProblem.RequestExit && !TargetInfo.IsSupervisedArea) {
                    DriverCallsforExitingStack();
                }
                if (VirtualRouteProblem == TargetOrderInfo.TargetOrderProblem.CouplePartnerNotArrived) {
                    DriverCallsToComplainCouplePartnerNotArrived();
                }
                if (VirtualRouteProblem == TargetOrderInfo.TargetOrderProblem.DriverConfused) {
                    DriverCallsToComplainVirtualSignalConfused();
                }
                if (VirtualRouteProblem == TargetOrderInfo.TargetOrderProblem.TargetObstructed) {
                    DriverCallsToComplainTargetObstructed();
                }
                if (VirtualRouteProblem == TargetOrderInfo.TargetOrderProblem.TargetOccupied) {
                    DriverCallsToComplainTargetOccupied();
                }
            }
        }

        /// <summary>
        /// Runs only when the current order is a target order, no driver communication is in
        /// progress and CheckTargetOrder passes. If the last occupied track is the current target,
        /// that target is consumed, and the order is removed once none remain. Otherwise it decides
        /// whether a route may be set to the current target or which problem to record, then
        /// schedules the complaint.
        /// </summary>
        private void CheckAndDoTargetOrder() {
            if (TargetInfo.IsCurrentOrderTargetOrder && !DriverCommunication && CheckTargetOrder(TargetInfo.Order)) {
                if (TargetInfo.TrackIs(On.Last, TargetOrderInfo.TrackSequence.Current)) {
                    // we're at target.
                    TargetInfo.Order.TargetTracks.RemoveAt(0);
                    if (TargetInfo.Order.TargetTracks.Count == 0) {
                        // last target - done!
                        CurrentOrders.RemoveFirst();
                        // UpdateOrders runs only after the finished order has left CurrentOrders,
                        // so it sees the next order at the front.
                        UpdateOrders();
                    }
                } else {
                    // yep, we're still working on it
                    var problem = TargetOrderInfo.TargetOrderProblem.None;
                    bool TracksOnTheSameLine;
                    bool CouplingOnSameTrack = false;
                    Signal ControllingSignal;
                    EndButton ControllingEndButton;
                    Track CurrentTarget = TargetInfo.CurrentTarget;
                    bool ICanSetRouteToCurrentTarget = false;
                    // On success this fills ControllingSignal and ControllingEndButton. They are
                    // used below only when ICanSetRouteToCurrentTarget is true, and that flag is
                    // set only inside this branch.
                    if (TargetInfo.ICanGetToNextTrackGoing(CurrentDirection, out TracksOnTheSameLine, out ControllingSignal, out ControllingEndButton)) {
                        if (CurrentTarget.Occupied) {
                            // An occupied target is accepted only when the next order is a couple
                            // and the partner consist is on that track. Every other occupied
                            // target is recorded as TargetOccupied.
                            if (TargetInfo.IsNextOrder(MovementOrder.Kind.Couple) && NextCoupleOrderWillOccurOn(CurrentTarget)) {
                                ICanSetRouteToCurrentTarget = true;
                                CouplingOnSameTrack = true;
                            } else {
                                problem = TargetOrderInfo.TargetOrderProblem.TargetOccupied;
                            }
                        } else {
                            // Three moves into a free target are allowed without authorisation:
                            // stack to access (only if a turnaround is next or more than one
                            // target remains), access to stack, and stack to stack.
                            if ((TargetInfo.IsNextOrder(MovementOrder.Kind.Turnaround) || TargetInfo.TargetTrackRemainingCount > 1) &&
                                TargetInfo.IsAccessTrack(CurrentTarget) && TargetInfo.IsStackTrack(On.Last)) {
                                ICanSetRouteToCurrentTarget = true;
                            } else if (TargetInfo.IsAccessTrack(On.Last) && TargetInfo.IsStackTrack(CurrentTarget)) {
                                ICanSetRouteToCurrentTarget = true;
                            } else if (TargetInfo.IsStackTrack(On.Last) && TargetInfo.IsStackTrack(CurrentTarget)) {
                                ICanSetRouteToCurrentTarget = true;
                            } else {
                                // Any other move into an access track is a request to leave a
                                // stack. It goes ahead only if authorised. Otherwise RequestExit
                                // is recorded, except in a supervised area, where no problem is
                                // recorded and the train simply waits. If the last track is not in
                                // a stack, nothing is done.
                                if (TargetInfo.IsAccessTrack(CurrentTarget)) {
                                    //Exit request
                                    var stack = simulation.GetNetworkStackByTrack(On.Last);
                                    if (stack != null) {
                                        if (TargetInfo.IsCurrentTargetAuthorised) {
                                            ICanSetRouteToCurrentTarget = true;
                                        } else if (!TargetInfo.IsSupervisedArea) {
                                            problem = TargetOrderInfo.TargetOrderProblem.RequestExit;
                                        }
                                    }
                                }
                            }
                        }
                    } else if (TargetInfo.ICanGetToNextTrackGoing(Opposite(CurrentDirection), out TracksOnTheSameLine, out ControllingSignal,
                                   out ControllingEndButton)) {
                        DriverMakesTurnAroundOrder(On.Last);
                    } else {
                        problem = TargetOrderInfo.TargetOrderProblem.DriverConfused;
                    }
                    if (ICanSetRouteToCurrentTarget) {
                        // A route is requested only when the controlling signal has none attached.
                        // An already attached route counts as progress, and no problem is
                        // recorded.
                        if (ControllingSignal.AttachedRoute == null) {
                            // check we can set a route, and set if ok
                            Route autoRoute;
                            RenviRen.Interlocking.Interlocking.RouteCheck Check;
                            // A null result means no route can be set from this signal to the end
                            // button, which is recorded as TargetObstructed.
                            autoRoute = simulation.routeList.FindRouteInactiveSignal(ControllingSignal, ControllingEndButton, out Check);
                            if (autoRoute != null) {
                                if (CouplingOnSameTrack) {
                                    // The aspect is set before the route. TurnedDownActivated
                                    // marks a route into a track where the partner for coupling is
                                    // already standing.
                                    ControllingSignal.SignalAspect = Signal.VisualAspect.TurnedDownActivated;
                                } else {
                                    ControllingSignal.SignalAspect = Signal.VisualAspect.Activated;
                                }

                                RenviRen.Interlocking.Interlocking.SetRoute(simulation, autoRoute);
                            } else {
                                problem = TargetOrderInfo.TargetOrderProblem.TargetObstructed;
                            }
                        }
                    }
                    // A due time is set only when none is pending. While problems persist, the
                    // first deadline stands even if the problem kind changes, though
                    // VirtualRouteProblem follows the latest kind. For example, TargetOccupied
                    // schedules with the bounds (5, 8); if the next tick finds TargetObstructed,
                    // the problem changes but that deadline is kept.
                    if (problem != TargetOrderInfo.TargetOrderProblem.None) {
                        if (TimeToCallComplainVirtualRouteProblem == DateTime.MaxValue) {
                            if (problem == TargetOrderInfo.TargetOrderProblem.TargetObstructed) {
                                TimeToCallComplainVirtualRouteProblem = simulation.FutureMinutes(4, 6);
                            } else if (problem == TargetOrderInfo.TargetOrderProblem.TargetOccupied) {
                                TimeToCallComplainVirtualRouteProblem = simulation.FutureMinutes(5, 8);
                            } else if (problem == TargetOrderInfo.TargetOrderProblem.CouplePartnerNotArrived) {
                                TimeToCallComplainVirtualRouteProblem = simulation.FutureMinutes(4, 6);
                            } else if (problem == TargetOrderInfo.TargetOrderProblem.RequestTurnaroundAccess) {
                                TimeToCallComplainVirtualRouteProblem = simulation.FutureMinutes(0.5, 1);
                            } else if (problem == TargetOrderInfo.TargetOrderProblem.DriverConfused) {
                                TimeToCallComplainVirtualRouteProblem = simulation.FutureMinutes(1, 2);
                            } else if (problem == TargetOrderInfo.TargetOrderProblem.RequestExit) {
                                TimeToCallComplainVirtualRouteProblem = simulation.FutureMinutes(3, 5);
                            }
                        }
                        VirtualRouteProblem = problem;
                    } else {
                        // Once no problem remains, the due time returns to MaxValue, which no
                        // timer value can exceed, so DoTargetOrderCalls stays silent even though
                        // VirtualRouteProblem keeps its old value.
                        TimeToCallComplainVirtualRouteProblem = DateTime.MaxValue;
                    }
                }
            }
        }

        /// <summary>
        /// Works out if the next CO order's partner will occur on the provided track
        /// </summary>
        private bool NextCoupleOrderWillOccurOn(Track target) {
            // Assumes the couple order is the second entry in CurrentOrders, which the caller's
            // IsNextOrder(Couple) check is meant to ensure. The 'as' cast gives null for any other
            // order kind.
            var next = false;
            var order = CurrentOrders.First.Next.Value as CoupleOrder;
            var partnerID = order.ID_Partner;

            // lets see if any partner is already on the target
            var targetTrains = simulation.consistList.GetTrainsOccupyingTrack(target);
            foreach (var consist in targetTrains) {
                if (consist.ID == partnerID) {
                    next = true;
                    break;
                }
            }
            return next;
        }

        /// <summary>
        /// Returns true if the target is in the same stack
        /// </summary>
        private bool CheckTargetOrder(TargetOrder order) {
            // Validity also needs a stationary consist with a driver. For the station, the
            // occupied tracks are checked first. Failing that, a consist on a stack's access track
            // is accepted if the stack's first track belongs to the order's station.
            var valid = true;
            // first, lets see if this order is for this stack
            if (!simulation.IsMemberOfStation(order.Station, On)) {
                NetworkStack.AccessTrack access = null;
                var stack = simulation.StackByAccessTrack(On.Last, out access);
                // A null stack or a stack with no tracks makes the order invalid, because there is
                // no track to test against the station.
                if (stack != null && stack.Tracks.Count > 0) {
                    // we're on the access, lets see if the order's station is on the spawn.
                    if (!simulation.IsMemberOfStation(order.Station, (Track)stack.Tracks[0])) {
                        valid = false;
                    }
                } else {
                    valid = false;
                }
            }
            // always starts stopped - no quick bursts.
            if (Speed != 0) {
                valid = false;
            }
            // driver needed
            if (!HasDriver) {
                valid = false;
            }
            return valid;
        }

        /// <summary>
        /// Created on first access and cached, so every caller shares one TargetOrderInfo for this
        /// consist.
        /// </summary>
        internal TargetOrderInfo TargetInfo => targetOrderInfo ?? (targetOrderInfo = new TargetOrderInfo(this));

        /// <summary>
        /// Follows the network from the track for up to five steps in the given direction. Returns
        /// true if "BUFFER" is reached, and stops at the first switch, so a buffer beyond a switch
        /// does not count.
        /// </summary>
        private bool IsBuffer(Track track, Direction direction) {
            var result = false;
            // Track elements in the route network are identified by "T" followed by the track
            // description.
            var buffID = "T" + track.Description;
            for (var i = 0; i < 5; i++) {
                buffID = simulation.routeList.network.Next(buffID, Veh2Sig(direction));
                if (buffID == "BUFFER") {
                    result = true;
                    break;
                }
                if (simulation.routeList.network.IsSwitch(buffID)) {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Follows the network for up to five steps and returns true at the first ID starting with
        /// "XYL" when moving left or "XYR" otherwise. Unlike IsBuffer, it does not stop at
        /// switches.
        /// </summary>
        private bool IsShuntLimit(Track track, Direction direction) {
            var result = false;
            var buffID = "T" + track.Description;
            for (var i = 0; i < 5; i++) {
                buffID = simulation.routeList.network.Next(buffID, Veh2Sig(direction));
                if (direction == Direction.Left) {
                    if (buffID.StartsWith("XYL")) {
                        result = true;
                        break;
                    }
                }
                else {
                    if (buffID.StartsWith("XYR")) {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        [Obsolete("To be replaced with network exquivalent")]
        private bool IsBuffer(Track track, Track next) {
            var result = true;
            if (track.TrackType == Track.Type.SpawnPoint) {
                result = false;
            }
            if (track.Signal(CurrentDirection) != null) {
                result = false;
            }
            if (DriverType == Driver.Type.Shunt) {
                var section = track.NextSection(Veh2Sig(CurrentDirection));
                if (section == null && next != null) {
                    result = false;
                }
            } else if (track.Section(CurrentDirection) != null || track.IsBlockSection) {
                result = false;
            }
            if (track.Stack(Veh2Sig(CurrentDirection)) != null) {
                result = false;
            }
            foreach (var bridgeSignal in simulation.FootBridgeSignals) {
                if (On.Last == bridgeSignal.FirstTrack && Veh2Sig(CurrentDirection) == bridgeSignal.ControllingSignal.SignalDirection) {
                    result = false;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Removes only Reversal markers; Platform markers remain for IsAtPlatform.
        /// </summary>
        private void ClearTurnAroundMarkers() {
            markers.RemoveAll(marker => marker.reason == MovementMarkerReason.Reversal);
        }

        /// <summary>
        /// Removes only Platform markers; Reversal markers are kept.
        /// </summary>
        private void ClearPlatformMarkers() {
            markers.RemoveAll(marker => marker.reason == MovementMarkerReason.Platform);
        }

        /// <summary>
        /// True only when both arguments are Left or both are Right. The second parameter hides the
        /// CurrentDirection property inside this method.
        /// </summary>
        private bool DirectionEquals(RenviRen.Direction direction, Direction CurrentDirection) {
            return ((direction == RenviRen.Direction.Left && CurrentDirection == Direction.Left) || (direction == RenviRen.Direction.Right
                && CurrentDirection == Direction.Right));
        }

        /// <summary>
        /// Neutral has no vehicle equivalent and throws. The final branch covers any other enum
        /// value.
        /// </summary>
        public static Direction Sig2Veh(RenviRen.Direction direction) {
            if (direction == RenviRen.Direction.Left) {
                return Direction.Left;
            } else if (direction == RenviRen.Direction.Right) {
                return Direction.Right;
            } else if (direction == RenviRen.Direction.Neutral) {
                throw new Exception("Cannot convert Neutral signal direction to vehicle direction.");
            } else {
                // to supress warnings
                return Direction.Left;
            }
        }

        /// <summary>
        /// Any value other than Left or Right maps to Left.
        /// </summary>
        public static RenviRen.Direction Veh2Sig(Direction direction) {
            if (direction == Direction.Left) {
                return RenviRen.Direction.Left;
            } else if (direction == Direction.Right) {
                return RenviRen.Direction.Right;
            } else {
                return RenviRen.Direction.Left;
            }
        }

        /// <summary>
        /// Returns the first unvisited stop at the named station that has an arrival time. A stop
        /// with only a departure time counts only as the first entry, and only when the consist has
        /// no spawn track. item is assigned only when true is returned, so otherwise the caller's
        /// value is unchanged.
        /// </summary>
        private bool StopsAtThisStation(string stationName, ref PlatformItem item) {
            var stop = false;
            for (var i = 0; i < PlatformStopsActual.Count; i++) {
                var itme = PlatformStopsActual[i];
                if (itme.HasArrivalTime) {
                    if (itme.Platform.Station == stationName) {
                        if (!itme.Visited) {
                            item = itme;
                            stop = true;
                            break;
                        }
                    }
                } else if (itme.HasDepartureTime && SpawnTrack == null && i == 0) {
                    if (itme.Platform.Station == stationName) {
                        if (!itme.Visited) {
                            item = itme;
                            stop = true;
                            break;
                        }
                    }
                }
            }
            return stop;
        }

        /// <summary>
        /// Compares how far the train's front is from the end of the last occupied track with how
        /// far the platform marker is from that end. For example, on a track of length 200, a train
        /// of length 100 at Distance 48 gives 52, and a marker at 150 gives 50; the difference is
        /// 2, which is below 5, so the train is at the platform.
        /// </summary>
        private bool IsAtPlatform() {
            var val = false;
            if (On.Last.HasPlatform) {
                foreach (var marker in markers) {
                    if (marker.reason == MovementMarkerReason.Platform) {
                        if (marker.track == On.Last) {
                            if (on.Last.Platform == marker.platform) {
                                var trainHead = on.Last.Length - Length - Distance; // Train dist from track end
                                var platHead = on.Last.Length - marker.distance; // Platform dist from track end
                                // The tolerance is strict and applies either side, so a difference
                                // of exactly 5 does not count.
                                if (Math.Abs(trainHead - platHead) < 5) {
                                    val = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return val;
        }

        public SignalProfile CurrSigProfile {
            get => currSigProfile;
            set => currSigProfile = value;
        }

        /// <summary>
        /// Returns "True" if the train is ready to die
        /// </summary>
        public bool Update(DateTime currentSimTime) {
            // Seeds LastUpdate on the first call so it never holds DateTime.MinValue after the
            // first tick.
            if (LastUpdate == DateTime.MinValue) {
                LastUpdate = currentSimTime;
            }
            // The detailed path is built with the timer paused without notification, then
            // restarted, and the routing path is rebuilt from it. If there is no routing path, one
            // is computed from the platform stops; it stays null when there are none.
            if (HasRoutingPath && !HasDetailedPath) {
                simulation.timer.PauseNoNotify();
                DetailedPath = new DetailedPath(RoutingPath, simulation);
                simulation.timer.Start();
                RoutingPath = new Path(DetailedPath);
            } else if (!HasRoutingPath) {
                RoutingPath = ComputePathFromPlatformStops(PlatformStops, CurrentDirection, SpawnTrack, simulation);
            }

            // Delayed orders are handed over once due and a driver is present. When the expert
            // setting is on, this also needs Speed below 1.
            if (TimeToTransferPreparedOrders < simulation.timer.Now && HasDriver) {
                if ((bool)simulation.Settings["TRAINMUSTBESTOPPEDTOGETORDERSEXPERT"]) {
                    if (Speed < 1) {
                        TransferDelayedOrders();
                    }
                } else {
                    TransferDelayedOrders();
                }
            }
            // Later assignments override earlier ones. ForcedMoveToSuitablePlace lifts only the
            // timeout hold, and the ready-for-departure block can turn physics back on when a
            // train is seen ahead before the first signal.
            bool DoThePhysics = true;
            bool DoTheSignalling = true;
            if (TimeOut > currentSimTime) {
                DoThePhysics = false;
                WaitingReason = WaitState.JustBusy;
                if (ForcedMoveToSuitablePlace) {
                    DoThePhysics = true;
                }
            }
            if (!HasDriver) {
                DoThePhysics = false;
            }
            // A consist with no power in any vehicle does not run physics.
            if (Vehicles.FindAllPowerInTrain() == 0) {
                DoThePhysics = false;
            }
            bool JustDoneAChangeDriverOrder = false;
            //now see if we need to do any things
            if (CurrentOrders.Count > 0) { // don't do it if we're out of orders
                // CheckOrder's result also stops the departure-time hold below for this tick.
                // Movement orders run straight away only when the first order is a
                // ChangeDriverOrder.
                JustDoneAChangeDriverOrder = CheckOrder(CurrentOrders.First.Value);
                if (JustDoneAChangeDriverOrder) {
                    if (CurrentOrders.First.Value is ChangeDriverOrder) {
                        DoMovementOrders();
                    }
                }
            }
            if (Speed == 0) {
                if (Vehicles.IsPassengerTrain()) {
                    // A passenger train stopped with a future departure time, and whose first
                    // occupied track is a real platform, waits unless a driver change just
                    // happened.
                    if (StationDepartTime > currentSimTime && On.First.IsRealPlatform && !JustDoneAChangeDriverOrder) {
                        WaitingReason = WaitState.WaitingOnDepartureTime;
                        DoThePhysics = false;
                    }
                    // The due time is set to MaxValue before the call, so the initial emergency
                    // call is made once. It also waits while driver communication is in progress
                    // or emergency services have already been called.
                    if (TimeToCallInitialExternalEmergency < simulation.timer.Now && !DriverCommunication && !simulation.CurrentEmergency.EMSCalled) {
                        TimeToCallInitialExternalEmergency = DateTime.MaxValue;
                        CallDispatcherForExternalEmergency();
                    }
                    if (TimeToCallCompleteExternalEmergency < simulation.timer.Now) {
                        // This is set to the maximum time, so this call does not fire again on the
                        // next tick.
                        TimeToCallCompleteExternalEmergency = DateTime.MaxValue; // Stops this being called again.
                        CallForExternalEmergencyComplete();
                    }
                }
                else {
                    // A departure time more than two hours ahead is replaced with 10 seconds from
                    // now, and this tick does not hold the train. For example, at 10:00 a
                    // departure of 13:00 becomes 10:00:10.
                    if (StationDepartTime > currentSimTime) {
                        if (StationDepartTime > currentSimTime.AddHours(2)) {
                            StationDepartTime = currentSimTime.AddSeconds(10); //Fix for errorenous timings
                        } else {
                            if (JustDoneAChangeDriverOrder) { }
                            else {
                                DoThePhysics = false;
                                WaitingReason = WaitState.WaitingOnDepartureTime;
                            }
                        }
                    }
                }
                if (TimetoCallAboutUnableToSetupGLock < currentSimTime && !DriverCommunication) {
                    CallInForGLockPullAhead();
                }
            }
            if (Speed == 0) {
                // The shunting call fires only while stationary. Moving clears its due time, so a
                // stop later needs a fresh schedule.
                if (TimeToCallForShunting < currentSimTime && !DriverCommunication) {
                    CallDispatcherReadyForShunting();
                }
            } else {
                if (TimeToCallForShunting != DateTime.MaxValue) {
                    TimeToCallForShunting = DateTime.MaxValue;
                }
            }

            // Once ready-for-departure is due and not approved, physics stops. If no train is seen
            // ahead before the first signal, either a shunting call is scheduled up to 20 seconds
            // ahead (only if none is pending) or the dispatcher is called. A train seen ahead
            // turns physics back on. While driver communication is in progress, physics stays off.
            if (TimeToCallReadyForDeparture < currentSimTime && !DepartureApprovedAfterMO) {
                DoThePhysics = false;
                if (!DriverCommunication) {
                    if (!ISeeATrainAheadBeforeFirstSignal) {
                        if (CheckIfCallIsNecessaryForShunting()) {
                            if (TimeToCallForShunting == DateTime.MaxValue) {
                                TimeToCallForShunting = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(20));
                            }
                        }
                        else {
                            CallDispatcherReadyForDeparture();
                        }
                    } else {
                        DoThePhysics = true;
                    }
                }
            }
            if (DoThePhysics) {
                // The whistle plays only when stationary with physics on. The due time is reset
                // only for a steam locomotive at the front, even when there is no signal or the
                // box is 3000 or more away, so the whistle is tried once.
                if (TimeToBlowTrainWhistle < simulation.timer.Now && Speed == 0) {
                    if (vehicles.First.IsSteamLoco) {
                        var signal = On.Last.Signal(CurrentDirection);
                        if (signal != null) {
                            // trains need to be closer than a certain distance
                            if (signal.DistanceFromSignalBox < 3000) {
                                simulation.soundManager.Play2D("steamwhistle", simulation.SignalSoundLocation(signal));
                            }
                        }
                        TimeToBlowTrainWhistle = DateTime.MaxValue;
                    }
                }
            }

            if (DoTheSignalling) {
                // Ahead stops at the first occupied track: allow latches on it, while AheadAlt
                // takes every track. For example, with tracks A, B and C beyond the front and B
                // occupied, Ahead gets only A and AheadAlt gets A, B, C and the section end.
                Ahead.Flush();

                ConsistQueue AheadAlt = new ConsistQueue();
                var TrainheadTrack = On.Last;
                var currSec = TrainheadTrack.Section(this.CurrentDirection);
                var allow = false;
                // Without a section in this direction, a block section is used. A direct
                // neighbouring track in the direction of travel is taken on its own; otherwise the
                // block's tracks beyond the front's index are walked, followed by the block's end
                // track.
                if (currSec == null) {
                    if (TrainheadTrack.IsBlockSection) {
                        var currInd = TrainheadTrack.BlockSection.Tracks.IndexOf(TrainheadTrack);
                        var currSec1 = TrainheadTrack.BlockSection;
                        var done = false;
                        if (CurrentDirection == Direction.Right) {
                            if (On.Last.Right != null) {
                                Ahead.Enqueue(On.Last.Right);
                                AheadAlt.Enqueue(On.Last.Right);
                                done = true;
                            }
                            if (!done) {
                                for (var i = currInd + 1; i < currSec1.Tracks.Count; i++) {
                                    if (!currSec1.Tracks[i].Occupied && !allow) {
                                        Ahead.Enqueue(currSec1.Tracks[i]);
                                    } else {
                                        allow = true;
                                    }
                                    AheadAlt.Enqueue(currSec1.Tracks[i]);
                                }
                                if (!allow) {
                                    if (!currSec1.Right.Occupied) {
                                        Ahead.Enqueue(currSec1.Right);
                                    }
                                }
                                AheadAlt.Enqueue(currSec1.Right);
                            }
                        } else {
                            if (On.Last.Left != null) {
                                Ahead.Enqueue(On.Last.Left);
                                AheadAlt.Enqueue(On.Last.Left);
                                done = true;
                            }
                            if (!done) {
                                for (var i = currInd - 1; i >= 0; i--) {
                                    if (!currSec1.Tracks[i].Occupied && !allow) {
                                        Ahead.Enqueue(currSec1.Tracks[i]);
                                    } else {
                                        allow = true;
                                    }
                                    AheadAlt.Enqueue(currSec1.Tracks[i]);
                                }
                                if (!allow) {
                                    if (!currSec1.Left.Occupied) {
                                        Ahead.Enqueue(currSec1.Left);
                                    }
                                }
                                AheadAlt.Enqueue(currSec1.Left);
                            }
                        }
                    }
                } else {
                    // With a section, its tracks are walked from the end where the consist enters
                    // (index 0 going right, the last index going left), followed by the section's
                    // end track.
                    if (CurrentDirection == Direction.Right) {
                        for (var i = 0; i < currSec.Tracks.Count; i++) {
                            if (!currSec.Tracks[i].Occupied && !allow) {
                                Ahead.Enqueue(currSec.Tracks[i]);
                            } else {
                                allow = true;
                            }
                            AheadAlt.Enqueue(currSec.Tracks[i]);
                        }
                        if (!currSec.Right.Occupied && !allow) {
                            Ahead.Enqueue(currSec.Right);
                        }
                    } else {
                        for (var i = currSec.Tracks.Count - 1; i >= 0; i--) {
                            if (!currSec.Tracks[i].Occupied && !allow) {
                                Ahead.Enqueue(currSec.Tracks[i]);
                            } else {
                                allow = true;
                            }
                            AheadAlt.Enqueue(currSec.Tracks[i]);
                        }
                        if (!allow) {
                            if (!currSec.Left.Occupied) {
                                Ahead.Enqueue(currSec.Left);
                            }
                        }
                        AheadAlt.Enqueue(currSec.Left);
                    }
                }
                // The extension below starts from the furthest track found so far, or from the
                // last occupied track when Ahead is empty.
                if (Ahead.Count > 0) {
                    TrainheadTrack = Ahead.Last;
                } else {
                    TrainheadTrack = On.Last;
                }
                // Unless waiting on a stack, Ahead is extended track by track until a track has a
                // stop signal facing the consist or there is no next track. During a G-lock exit,
                // stop signals are passed.
                if (!WaitingOnStack) {
                    bool done1 = false;
                    while (TrainheadTrack.HasNext(CurrentDirection) && !done1) {
                        if (TrainheadTrack.Signal(CurrentDirection) != null) {
                            if (TrainheadTrack.Signal(CurrentDirection).IsStop) {
                                if (!ExecutingGLockExit) {
                                    done1 = true;
                                }
                            }
                        }
                        if (!done1) {
                            TrainheadTrack = TrainheadTrack.Next(CurrentDirection);
                            Ahead.Enqueue(TrainheadTrack);
                            AheadAlt.Enqueue(TrainheadTrack);
                        }
                    }
                }
                // A spur links its spawn and access tracks. Facing the spawn direction on the
                // spawn track adds the access track, and facing the opposite way on the access
                // track adds the spawn track.
                if (On.Last.IsSpur) {
                    var dir = Veh2Sig(CurrentDirection);
                    var dir2 = On.Last.Spur.SpawnTrack.SpawnDirection;
                    if (On.Last.IsSpurSpawnTrack) {
                        if (dir == dir2) {
                            Ahead.Enqueue(On.Last.Spur.AccessTrack);
                            AheadAlt.Enqueue(On.Last.Spur.AccessTrack);
                        }
                    }
                    if (On.Last.IsSpurAccessTrack) {
                        if (dir == Opposite(dir2)) {
                            Ahead.Enqueue(On.Last.Spur.SpawnTrack);
                            AheadAlt.Enqueue(On.Last.Spur.SpawnTrack);
                        }
                    }
                }
                // At a mid-footbridge signal that must be passed, the first track after it is
                // added.
                if (INeedToPassASignalForMidFootBridgeSignal) {
                    var la = On.Last.Signal(CurrentDirection);
                    Ahead.Enqueue(simulation.MFBSignalIndex[la].FirstTrack);
                    AheadAlt.Enqueue(simulation.MFBSignalIndex[la].FirstTrack);
                }
                string first = "";
                // From here Ahead and AheadAlt are refilled from network IDs, replacing the queues
                // assembled above. OnNetwork is seeded from the occupied tracks when empty. The
                // walk starts at its last element, or else at the first ahead element, or else at
                // "".
                if (OnNetwork.Count == 0) {
                    OnNetwork.Enqueue(ComputeNetworkFromV2(On, Veh2Sig(CurrentDirection)));
                }
                if (OnNetwork.Count > 0) {
                    first = OnNetwork.Last;
                } else if (AheadNetwork.Count > 0) {
                    first = AheadNetwork.First;
                }
                var networkAhead = ComputeNetworkAhead(first);
                AheadNetwork.Flush();
                AheadNetwork.Enqueue(networkAhead);
                var tracks = simulation.routeList.network.ConvertToConsistQueue(networkAhead);
                var go = true;
                // Leading tracks that the consist already occupies are dropped, stopping at the
                // first one it does not occupy.
                while (On.Count > 0 && tracks.Count > 0 && go) {
                    if (On.Contains(tracks.First)) {
                        tracks.Dequeue();
                    } else {
                        go = false;
                    }
                }
                Ahead.Flush();
                Ahead.Enqueue(tracks);
                AheadAlt.Flush();
                AheadAlt.Enqueue(tracks);

                ComputeAIDispatcherInfo();
                // While waiting on a stack, the next two tracks are added. If there is no next
                // track, the stack's access track is added.
                if (WaitingOnStack) {
                    Track next = TrainheadTrack.GetNext(CurrentDirection, this);
                    if (next != null) {
                        Ahead.Enqueue(next);
                        AheadAlt.Enqueue(next);
                        Ahead.Enqueue(next.Next(CurrentDirection));
                        AheadAlt.Enqueue(next.Next(CurrentDirection));
                    } else {
                        if (On.Last.MemberOfStack != null) {
                            Ahead.Enqueue(On.Last.MemberOfStack.Access);
                            AheadAlt.Enqueue(On.Last.MemberOfStack.Access);
                        }
                    }
                }
                // At a spawn point while waiting, the stack track allocated to this consist is
                // appended to AheadNetwork in the spawn direction, and Ahead is rebuilt from it.
                if (WaitingOnStack && On.Last.TrackType == Track.Type.SpawnPoint) {
                    if (On.Last.SpawnDirection == RenviRen.Direction.Right) {
                        var stackR = On.Last.Stack(RenviRen.Direction.Right);
                        AheadNetwork.Enqueue("T" + stackR.AllocatedTrack(this).Description);
                    } else {
                        var stackL = On.Last.Stack(RenviRen.Direction.Left);
                        AheadNetwork.Enqueue("T" + stackL.AllocatedTrack(this).Description);
                    }
                    Ahead.Flush();
                    Ahead.Enqueue(simulation.routeList.network.ConvertToConsistQueue(AheadNetwork));
                }
                // Finds the first stop signal in the network ahead that faces the consist,
                // skipping the signal named by FirstSignalWO when HasSignalWO is set. i1 becomes
                // the index of that signal's start track in Ahead, and stays -1 when none is
                // found, which leaves Ahead uncut.
                int i1 = -1;
                NetworkQueue nq = new NetworkQueue();
                if (OnNetwork.Count > 0) {
                    nq.Enqueue(OnNetwork.Last);
                }
                nq.Enqueue(AheadNetwork);
                for (int i = 0; i < nq.Count; i++) {
                    // A network ID whose first character is "S" is treated as a signal and its sim
                    // object is cast to Signal.
                    var firstChar = nq[i].Substring(0, 1);
                    if (firstChar.StartsWith("S")) {
                        var sig = simulation.network.Get(nq[i]).SimObject as Signal;
                        if (sig.SignalDirection == Veh2Sig(CurrentDirection)) {
                            if (sig.IsStop) {
                                if (!HasSignalWO || sig.Description != FirstSignalWO) {
                                    if (Ahead.Contains(sig.StartTrack)) {
                                        i1 = Ahead.IndexOf(sig.StartTrack);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // Ahead is cut at the stop signal's start track, and i1 + 1 is passed so that
                // track is kept. For example, with the start track at index 1, SubLength(tmp, 0,
                // 2) is used.
                if (i1 < Ahead.Count && i1 >= 0) {
                    ConsistQueue tmpQueue = new ConsistQueue();
                    tmpQueue.Enqueue(Ahead);
                    Ahead.Flush();
                    Ahead.Enqueue(ConsistQueue.SubLength(tmpQueue, 0, i1 + 1));
                }
                // A mid-footbridge signal showing stop leaves nothing ahead.
                if (ISeeAMidfootBridgeShowingStop) {
                    Ahead.Flush();
                }
                // The signal profile uses the last occupied track plus AheadAlt, which was
                // refilled from the network and is not cut at the stop signal.
                ConsistQueue cqTmp = new ConsistQueue();
                cqTmp.Enqueue(On.Last);
                cqTmp.Enqueue(AheadAlt);
                CurrSigProfile = new SignalProfile(this, cqTmp);
                // A second network walk, with its option set, gives the track queue for crossing
                // notifications, with occupied leading tracks removed in the same way as for
                // Ahead.
                NetworkQueue nq1 = ComputeNetworkAheadWithOptions(first, true);
                ConsistQueue cq1 = simulation.routeList.network.ConvertToConsistQueue(nq1);
                // build RR for AI
                var go1 = true;
                while (On.Count > 0 && cq1.Count > 0 && go1) {
                    if (On.Contains(cq1.First)) {
                        cq1.Dequeue();
                    } else {
                        go1 = false;
                    }
                }

                NotifyRRCrossingsV2(cq1);
            }
            // Physics runs last, after the signalling view is updated. LastUpdate is stored
            // whether or not physics ran.
            if (DoThePhysics) {
                DoUpdate();
            }
            LastUpdate = currentSimTime;
            return ReadyToDie;
        }

        /// <summary>
        /// Returns null when there are no platform stops. Otherwise the path starts with the spawn
        /// track (flag false) and adds each stop's qualifying platform tracks (flag true), then is
        /// rebuilt through a DetailedPath.
        /// </summary>
        public static Path ComputePathFromPlatformStops(PlatformItemList PlatformStops, Direction Direction, Track SpawnTrack, Sim simulation) {
            Path myPath = null;
            if (PlatformStops.Count > 0) {
                Path newPath = new Path("new", Direction, 0);
                if (SpawnTrack != null) {
                    PathItem spawnPathItem = new PathItem(newPath, SpawnTrack, false);
                    newPath.Add(spawnPathItem);
                }
                foreach (var pitem in PlatformStops) {
                    foreach (Track t in pitem.Platform.ConstituentTracks) {
                        // && binds tighter than ||, so an Interior track needs a platform, while
                        // Platform and Block tracks are always included.
                        if (t.TrackType == Track.Type.Platform || t.TrackType == Track.Type.Block || t.TrackType == Track.Type.Interior && t.HasPlatform) {
                            var pathItem = new PathItem(newPath, t, true);
                            newPath.Add(pathItem);
                        }
                    }
                }
                myPath = new Path(new DetailedPath(newPath, simulation));
            }
            return myPath;
        }

        //This function returns the idealised section ahead of the train for an inifinite 
        //amount of time
        private NetworkQueue ComputeNetworkFrom(ConsistQueue queue, RenviRen.Direction dir) {
            // An empty queue yields an empty NetworkQueue.
            NetworkQueue nq = new NetworkQueue();
            RouteNetwork rn = simulation.routeList.network;
            if (queue.Count > 0) {

                bool DONE = false;
                // The network ID is "T" followed by the first track's string form.
                var idx = "T" + queue.First;
                var idx2 = Opposite(dir);
                //Points may cause the first track not to be in the network.  In which case
                // we only get an unambiguous answer at the switch.
                if (!rn.Exists(idx)) {
                    // A single-track queue on exactly one switch starts from the switch's "W" ID.
                    // Any other missing case is resolved through FindNetworkFromTracks using the
                    // consist's current direction.
                    if (queue.Count == 1 && queue.First != null && queue.First.switches != null && queue.First.switches.Count == 1) {
                        Switch q = queue.First.switches[0];
                        idx = "W" + q.Description;
                        nq.Enqueue(idx);
                    } else {
                        nq.Enqueue(rn.FindNetworkFromTracks(queue, Veh2Sig(CurrentDirection)));
                    }
                } else {
                    // Starts at the extent of the first element in the opposite direction, then
                    // walks forward. The walk continues through signals, end buttons, exemptions
                    // and tracks the queue contains. It stops at a track not in the queue or at
                    // any other element type, and that stopping element is not enqueued. Empty IDs
                    // are skipped.
                    idx = rn.Extent(idx, idx2);
                    while (!DONE) {
                        if (idx != string.Empty) {
                            nq.Enqueue(idx);
                        }
                        idx = rn.Next(idx, dir);
                        if (rn.IsSignal(idx) || rn.IsEndButton(idx) || rn.IsTrack(idx) || rn.IsExemption(idx)) {
                            //Tracks need to be on network consists..
                            if (rn.IsTrack(idx)) {
                                var t = rn.Get(idx).SimObject as Track;
                                if (!queue.Contains(t)) {
                                    DONE = true;
                                }
                            }
                        } else {
                            DONE = true;
                        }
                    }
                }
            }
            return nq;
        }
    }
}
