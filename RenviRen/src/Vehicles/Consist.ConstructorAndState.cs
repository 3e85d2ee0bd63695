/*
 * Builds a consist, runs its per-tick driver-call scheduling, and holds its position and
 * signalling state. The constructor attaches the consist to the simulation timer, to the
 * stop/start notification and to every free-shunt region's unlock, and creates empty track queues.
 * Setting SpawnTrack and then ConsistRoute fills the On and Ahead queues from the spawn track's
 * section, stack or spur, or from a signal's route. On each tick, pending DateTime deadlines are
 * compared with the simulation clock, where MaxValue means "not scheduled". A passed deadline is
 * turned into a driver call or a switch-lock take. Lookahead helpers walk On.Last and then Ahead
 * to find the next signal or section speed and its distance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Platforms;
using RenviRen.MovementOrders;
using Common.Helpers;
using RenviRen.Interlocking;



namespace RenviRen.Vehicles
{
    public partial class Consist
    {
        string startNX = "";
        string endNX = "";
        string origin = "";
        string destination = "";
        bool hasDriver = true;
        /// <summary>
        /// Deadline for moving PreparedOrders into CurrentOrders; TransferDelayedOrders resets the
        /// matching property to MaxValue after the move.
        /// </summary>
        DateTime timeToTransferPreparedOrders = DateTime.MaxValue;
        PlatformItemList platformStopsHistory = new PlatformItemList();
        PlatformItemList platformStopsActual = new PlatformItemList();
        double CurrentTargetSpeedPerceived = -1;
        DateTime timeToCallReadyForDeparture = DateTime.MaxValue;
        bool departureApprovedAfterMO = true;
        DateTime timeToBlowTrainWhistle = DateTime.MaxValue;
        DateTime timeToCallAboutCrossingCrash = DateTime.MaxValue;
        DateTime timeToCallAboutBeingStoppedforWrongSignalDirection = DateTime.MaxValue;
        DateTime timeToCallAboutNocatenaryPower = DateTime.MaxValue;
        DateTime failureTime = DateTime.MaxValue;

        DateTime TimeTargetTrainCallsInForPower = DateTime.MaxValue;
        public DateTime timeToCallRequestEntryToNetworkStack = DateTime.MaxValue;
        DateTime timetoCallAboutUnableToSetupGLock = DateTime.MaxValue;
        DateTime timetoCallRequestGLock = DateTime.MaxValue;
        DateTime timeToTakeGLock = DateTime.MaxValue;
        DateTime timeToCallAboutBeingRepaired = DateTime.MaxValue;

        DateTime timeToCallInitialExternalEmergency = DateTime.MaxValue;
        DateTime timeToCallCompleteExternalEmergency = DateTime.MaxValue;
        DateTime timeToTriggerExternalEmergency = DateTime.MaxValue;
        /// <summary>
        /// Tuning values for external emergencies, kept next to the three emergency deadlines
        /// above.
        /// </summary>
        float EXTERNAL_EVENT_CHANCE = 0.05F;
        double EXTERNAL_EVENT_MINTIME = 0.2;
        double EXTERNAL_EVENT_MAXTIME = 4;
        DateTime timeToExecuteSpurOrder = DateTime.MaxValue;

        /// <summary>
        /// These two start at MinValue, so any comparison with the current time finds them already
        /// passed, unlike the MaxValue deadlines above, which never pass.
        /// </summary>
        DateTime timeBrakesWillBeReleased=DateTime.MinValue;
        DateTime departureProcedureDelay = DateTime.MinValue;

        //------------------- attributes ---------------------
        public int spawnOnce = 1;
        DateTime stationDepartTime = DateTime.MinValue;

        string observedSignalIncVisibility = "";
        string steeringID = "";

        int previousNextSignalTargetSpeed = -1;

        DateTime timeFullPowerReturns = DateTime.MinValue;

        string shuntRadioType = string.Empty;

        Common.Helpers.DateTimeEvent.DateTimeEventSync EventSync = new Common.Helpers.DateTimeEvent.DateTimeEventSync(true);
        public DateTime timeToCallForShunting = DateTime.MaxValue;
        DateTime timeToRequestSpurExit = DateTime.MaxValue;
        DateTime timeToTryExitSpur = DateTime.MaxValue;
        DateTime timeToCallRequestFreeShunt = DateTime.MaxValue;
        DateTime timeToTryTakeFreeShunt = DateTime.MaxValue;
        DateTime timeFreeShuntingWasAllowed = DateTime.MaxValue;
        DateTime timeToCallAboutSupervisorArrival = DateTime.MaxValue;
        DateTime timeToCallAboutSupervisorCompletion = DateTime.MaxValue;
        DateTime timeToCallComplainVirtualRouteProblem = DateTime.MaxValue;
        /// <summary>
        /// Registers the consist with the simulation before any track is known: it subscribes to
        /// stop/start and timer ticks, records the spawn in the schedule and hooks each free-shunt
        /// region's unlock. SpawnTrack and ConsistRoute are not set here, so they must be assigned
        /// afterwards to fill the queues created below.
        /// </summary>
        public Consist(Simulation.Sim simulation, string ID, Direction spawnDirection, bool IsEngineeringTrain, string HeadedTowards, bool FAC)
        {
            this.simulation = simulation;
            this.SpawnTime = simulation.timer.Now;
            // na is raised by the Speed setter only when speed crosses zero, and the simulation
            // handler receives this consist.
            this.na+=new ConsistStopStartChange(simulation.consist_onStopOrStart);
            this.Guid =System.Guid.NewGuid().ToString();

            // Until MaxTechAllowed is raised, LowestUnderTrainKMH returns 0, since Math.Min(any
            // track speed, 0) is 0.
            this.MaxTechAllowed = 0;
            this.ID = ID;
            this.spawnDirection = spawnDirection;
            // Writes the field directly rather than through CurrentDirection, so
            // Vehicles.ReferenceDirection is not touched here.
            this.direction = spawnDirection;
            this.IsEngineeringTrain = IsEngineeringTrain;
            this.FAC = FAC;
            headedTowards = HeadedTowards;

            // Setting the release time to now means no brake release is pending at spawn.
            this.TimeBrakesWillBeReleased = simulation.timer.Now;
           
            // All queues start empty; FindStartSignal (through SpawnTrack) and ConsistRoute only
            // append to them.
            markers = new List<MovementMarker>();
            behind = new Vehicles.ConsistQueue();
            on = new Vehicles.ConsistQueue();
            ahead = new Vehicles.ConsistQueue();
            onNetwork = new NetworkQueue();
            aheadNetwork = new NetworkQueue();
            profile = new TrackProfile();

            // From here on timer_OnTick runs on every simulation tick for this consist.
            simulation.timer.OnTick += new SimTimerTick(timer_OnTick);
            this.TimeToCallAboutBeingStopped = DateTime.MaxValue;
            this.TimeToCallAboutBeingStoppedAtVirtualSignal = DateTime.MaxValue;
            simulation.schedule.RecordSpawnedTrain(ID, simulation.timer.Now);
            // A null destination is replaced by "***", so later reads of HeadedTowards get a
            // non-null string.
            if (this.HeadedTowards == null) { this.HeadedTowards = "***"; }

            foreach (var r in simulation.FreeShuntRegions)
            {
                r.onUnlock += new GamePlay.FreeShunting.OnFreeShuntRegionUnlock(region_onUnlock);
            }
            // Created last, after every field and subscription above is in place, and given this
            // consist.
            this.MovOp = new AntsNest(simulation, this);
        }
        
        public AntsNest MovOp { get; private set; }
        /// <summary>
        /// Does nothing once the consist is terminated, while it occupies no track, while the
        /// driver is already in a call, or when it has no driver. Most checks follow one pattern: a
        /// deadline earlier than Now is reset to MaxValue before its call is made, so the call
        /// fires once per scheduling.
        /// </summary>
        void timer_OnTick(object sender, EventArgs e)
        {
            if (!Terminated)
            {
                if (On.Count > 0 && !DriverCommunication && HasDriver)
                {
                    // Order-related calls are processed on every eligible tick, before any of the
                    // deadline checks below.
                    DoTargetOrderCalls();
                    if (TimeTargetTrainPower < simulation.timer.Now)
                    {
                        TimeTargetTrainPower = DateTime.MaxValue;
                        this.CallInForPowerAfterReturn();
                    }
                    // The stopped-long-time call is held back while the current emergency belongs
                    // to this train, matched by Guid; the deadline stays passed and fires once
                    // that emergency is no longer this train's.
                    if (this.TimeToCallAboutBeingStopped < simulation.timer.Now && simulation.CurrentEmergency.TrainGuid != Guid)
                    {
                        this.TimeToCallAboutBeingStopped = DateTime.MaxValue;
                        this.CallInForStoppedLongTime();
                    }
                    if (this.TimeToCallAboutBeingStoppedAtVirtualSignal < simulation.timer.Now)
                    {
                        this.TimeToCallAboutBeingStoppedAtVirtualSignal = DateTime.MaxValue;
                        this.DriverCallsWaitingAtVirtualSignal();
                    }
                    if (this.TimeToRequestSpurExit < simulation.timer.Now)
                    {
                        this.TimeToRequestSpurExit = DateTime.MaxValue;
                        this.CallDispatcherForSpurExit();
                    }

                    // The free-shunt request needs a standing train and a valid free-shunt order
                    // first; if either is missing the deadline is kept and retried on the next
                    // tick.
                    if (this.TimeToCallRequestFreeShunt < simulation.timer.Now && this.Speed == 0 && CurrentOrderIsValidFreeShuntOrder())
                    {
                        this.TimeToCallRequestFreeShunt = DateTime.MaxValue;
                        this.CallDispatcherForFreeShunting(this.CurrentOrders.First.Value as MovementOrders.FreeShunting.FreeShuntOrder);
                    }

                 

                    // Asks for the switch lock once the deadline has passed and the train is
                    // standing; the first current order is cast with "as", giving null if it is
                    // not a SwitchLockOrder.
                    if (TimetoCallRequestGLock < simulation.timer.Now && Speed==0)
                    {
                        CallDispatcherForSwitchLock(this.CurrentOrders.First.Value as SwitchLockOrder);
                    }

                    // Taking the lock reserves one stack track and the stack access for this
                    // consist, then, if a track is allocated, takes the lock and relinks tracks.
                    // Going away from the stack's spawn side, the line then runs lock track,
                    // access, allocated track, spawn. If a condition fails, TimeToTakeGLock is not
                    // reset and the attempt repeats on the next tick.
                    if (this.TimeToTakeGLock < simulation.timer.Now)
                    {
                        if (CurrentGLock != null && CurrentGLock.IsTakeable && CurrentGLock.IsStack && CanReserve(CurrentGLock.Stack))
                        {
                            // GetTrack picks an index for an electric or non-electric train; that
                            // track and Access are both reserved before AllocatedTrack is asked.
                            int ti = CurrentGLock.Stack.GetTrack(Vehicles.IsElectricTrain);
                            CurrentGLock.Stack[ti].Reserved = this;
                            CurrentGLock.Stack.Access.Reserved = this;

                            // If no track comes back allocated, the reservations made above stay
                            // and nothing more happens this tick.
                            var alloctek = CurrentGLock.Stack.AllocatedTrack(this);
                            if (alloctek != null)
                            {

                                CurrentGLock.Take();
                                // The links are made on the Right side when the stack spawns Left,
                                // and on the Left side otherwise.
                                if (CurrentGLock.Stack.Spawn.SpawnDirection == RenviRen.Direction.Left)
                                {
                                    CurrentGLock.Stack.Access.Right = CurrentGLock.Stack.AllocatedTrack(this);
                                    CurrentGLock.Stack.AllocatedTrack(this).Right = CurrentGLock.Stack.Spawn;
                                    CurrentGLock.Track.Right = CurrentGLock.Stack.Access;
                                }
                                else
                                {
                                    CurrentGLock.Stack.Access.Left = CurrentGLock.Stack.AllocatedTrack(this);
                                    CurrentGLock.Stack.AllocatedTrack(this).Left = CurrentGLock.Stack.Spawn;
                                    CurrentGLock.Track.Left = CurrentGLock.Stack.Access;

                                }

                                // Ahead is flushed so that tracks queued before the relinking are
                                // dropped.
                                CurrentGLock.Stack.ExpectingTrain = true;
                                this.Ahead.Flush();

                                ExecutingGLockExit = true;
                                // A new ID is carried over only for a BecomeTrain order with a
                                // non-empty NewID.
                                var o = this.CurrentOrders.First.Value as SwitchLockOrder;
                                if (o != null &&
                                    o.OrderAction == SwitchLockOrder.Action.BecomeTrain &&
                                    !string.IsNullOrEmpty(o.NewID))
                                {
                                    ExecutingGLockExitNewID = o.NewID;
                                }
                                // Both lock deadlines are cleared and the lock order is removed
                                // before UpdateOrders, so UpdateOrders works from the next order.
                                this.TimeToTakeGLock = DateTime.MaxValue;
                                this.TimetoCallRequestGLock = DateTime.MaxValue;
                                this.CurrentOrders.RemoveFirst();
                                UpdateOrders();
                            }

                        }


                    }


                    // If the deadline has passed but the consist is not stopped in an unmanned
                    // stack that must call, the deadline is kept and checked again each tick.
                    if (TimeToCallComplainVirtualRouteProblem < simulation.timer.Now)
                    {
                        if (IAmStoppedInUnMannedStackAndMustCall)
                        {
                            if (!DriverCommunication)
                            {
                                TimeToCallComplainVirtualRouteProblem = DateTime.MaxValue;
                                DriverCallsforExitingStack();
                            }


                        }
                    }
                    // Reset before the call so the stack-entry request is made once per
                    // scheduling.
                    if (this.TimeToCallRequestEntryToNetworkStack < simulation.timer.Now)
                    {
                        this.TimeToCallRequestEntryToNetworkStack = DateTime.MaxValue;

                        
                        DriverCallsforEnteringStack();
                    }
                }
            }
        }
        /// <summary>
        /// Returns true only when the stack's access track is unreserved, the stack can accept a
        /// train, and it has a free track of the right kind: catenary track for an electric train,
        /// any track otherwise. For example, an electric train at a stack with free tracks but none
        /// with catenary gets false.
        /// </summary>
        bool CanReserve(SpawnStack stack)
        {
            bool ret = false;
            if (!stack.Access.IsReserved)
            {
                if (Vehicles.IsElectricTrain)
                {
                    if (stack.HasCatenaryTrackAvailable && stack.CanAcceptTrain) ret= true;
                }
                else
                {
                    if (stack.HasTrackAvailable && stack.CanAcceptTrain) ret = true;
                }
            }
            return ret;
        }

        public bool IsAllowedToDepartEarly { get; set; }

        /// <summary>
        /// A new value notifies the consist list and cancels the pending stopped-too-long call and
        /// whistle; writing the same value again does nothing, so those deadlines survive.
        /// </summary>
        public DateTime StationDepartTime
        {
            get { return stationDepartTime; }
            set
            {
                if (stationDepartTime != value)
                {
                    stationDepartTime = value;
                    simulation.consistList.StationDepartSet(this);
                    this.TimeToCallAboutBeingStopped = DateTime.MaxValue;
                    this.TimeToBlowTrainWhistle = DateTime.MaxValue;
                }
            }
        }





        [Category("Driver Perception")]
        [Description("The nearest signal observed by the driver, if any. INCLUDES Visibility Considerations.")]
        public string ObservedSignalIncVisibility { get { return observedSignalIncVisibility; } set { observedSignalIncVisibility = value; } }
        [Category("Driver Perception")]
        [Description("The nearest block signal observed by the driver, if any. INCLUDES Visibility Considerations.")]
        public string ObservedBlockSectionIncVisibility { get { return observedBlockSectionIncVisibility; } set { observedBlockSectionIncVisibility = value; } }
        [Category("Driver Perception")]
        [Description("The nearest signal/blocksignal distance observed by the driver, if any. INCLUDES Visibility Considerations.")]
        public string ObservedSignalDistanceIncVisibility { get { return observedSignalDistanceIncVisibility; } set { observedSignalDistanceIncVisibility = value; } }

        [Category("Driver")]
        [Description("The nearest signal observed by the driver, if any.")]
        public string ObservedSignal { get { return observedSignal; } set { observedSignal = value; } }
        [Category("Driver")]
        [Description("The nearest consist observed by the driver, if any.")]
        public string ObservedConsist { get { return observedConsist; } set { observedConsist = value; } }
        [Category("Driver")]
        [Description("The nearest marker observed by the driver, if any.")]
        public string ObservedMarker { get { return observedMarker; } set { observedMarker = value; } }
        [Category("Driver")]
        [Description("The nearest occupied block ahead observed by the driver, if any.")]
        public string ObservedBlockOccupation { get { return observedBlockOccupation; } set { observedBlockOccupation = value; } }

        [Category("Physics")]
        [Description("Tracks ahead of the train.")]
        public ConsistQueue Ahead { get{ return ahead; } }
        [Category("Physics")]
        [Description("Network ahead of the train. ")]
        public NetworkQueue AheadNetwork { get { return aheadNetwork; } }

        [Category("Physics")]
        [Description("Tracks behind the train.")]
        public ConsistQueue Behind { get { return behind; } set { behind = value; } }
        [Category("Physics")]
        [Description("Tracks under the train.")]
        public ConsistQueue On { get { return on; } set { on = value; } }
        [Category("Physics")]
        [Description("Network under the train.")]
        public NetworkQueue OnNetwork { get { return onNetwork; } set { onNetwork = value; } }
        /// <summary>
        /// The front is the first track in Ahead; with Ahead empty this is null.
        /// </summary>
        [Category("Physics")]
        [Description("Location of the front of the train.")]
        public Infrastructure.Track Head { get { if (ahead.Count > 0) return ahead.Peek(0); else { return null; } } }
        /// <summary>
        /// Converts m/s to km/h, e.g. 25 m/s gives 90 km/h.
        /// </summary>
        [Category("Train Control System")]
        [Description("Speed of the train, in km/h.")]
        public double SpeedKmh { get { return speed * 3.6; } }
        /// <summary>
        /// The setter raises na only when speed crosses zero: 10 to 0 or 0 to 5 raises it, 10 to 5
        /// or 0 to 0 does not. The field is updated before the event, so handlers read the new
        /// Speed.
        /// </summary>
        [Category("Physics")]
        [Description("Speed of the train, in m/s.")]
        public double Speed
        {
            get { return speed; }
            set
            {
                if (speed > 0 && value == 0)
                {
                    speed = value;
                    if (na != null) { na(this); }
                }
                if (speed == 0 && value > 0)
                {
                    speed = value;
                    if (na != null) { na(this); }
                }
                speed = value;
            }
        }
        [Category("Basic Properties")]
        [Description("Identification string of the consist.")]
        public string ID { get { return id; } set { id = value; } }

        public string SteeringID { get { return steeringID; } set { steeringID = value; } }

        [Category("Physics")]
        [Description("Acceleration of the train, in m/s².")]
        public double Acceleration { get { return acceleration; } set { acceleration = value; } }
        /// <summary>
        /// Leaving Braking for Coasting or Stopped becomes ReleasingBrakes and sets
        /// TimeBrakesWillBeReleased Physics.TimeReleaseBrakes seconds ahead; other target modes are
        /// applied as given. The simulation and the consist list are notified only when the stored
        /// mode actually changes.
        /// </summary>
        [Category("Physics")]
        [Description("Controls whether the consist is motoring or braking.")]
        public Mode ConsistMode
        {
            get { return mode; }
            set
            {
                if (mode == Mode.Braking && value != Mode.Braking)
                {
                    if (value == Mode.Coasting || value == Mode.Braking || value == Mode.Stopped)
                    {
                        value = Mode.ReleasingBrakes;
                        TimeBrakesWillBeReleased = simulation.timer.Now.AddSeconds(Physics.TimeReleaseBrakes);
                    }
                }

                if (mode != value)
                {
                    mode = value;
                    simulation.TrainMoved(this);
                    simulation.consistList.ModeChange(this);
                }
            }
        }

        [Category("Basic Properties")]
        [Description("Length of the train, in metres.")]
        public int Length { get { return length; } set { length = value; } }

        /// <summary>
        /// Storing the spawn track runs FindStartSignal at once, so SpawnDirection must already be
        /// set (the constructor does this) and the value must be non-null, because FindStartSignal
        /// reads it. The network queue then receives "T" plus the track description.
        /// </summary>
        [Category("Physics")]
        [Description("Track from where consist was spawned.")]
        public Infrastructure.Track SpawnTrack
        {
            set
            {
                spawnTrack = value;
                FindStartSignal(SpawnDirection);
                if (SpawnTrack != null)
                {
                    OnNetwork.Enqueue("T" + SpawnTrack.Description);
                }

            }
            get { return spawnTrack; }
        }

        [Category("Physics")]
        [Description("Direction of travel when spawned.")]
        public Direction SpawnDirection { get { return spawnDirection; } set { spawnDirection = value; } }
        [Category("Physics")]
        [Description("Distance travelled on the current track.")]
        public double Distance { get { return distance; } set { distance = value; } }
        [Category("Physics")]
        [Description("DateTime of when object was last moved or updated.")]
        public DateTime LastUpdate { get { return lastUpdate; } internal set { lastUpdate = value; } }
        [Category("Physics")]
        [Description("The length of time between updates, in seconds.")]
        public double Interval { get { return interval; } set { interval = value; } }

        /// <summary>
        /// Assigning a route appends to Ahead without clearing it: the spawn track enters On the
        /// first time only (spawnOnce), then each route item that is a Track, in order. After those
        /// come any automatic block section's tracks in its travel direction and then its far-end
        /// track. Setting null just stores null and leaves the queues unchanged.
        /// </summary>
        [Category("Physics")]
        [Description("The consist's current attachedRoute.")]
        public RenviRen.Interlocking.Route ConsistRoute
        {
            get { return route; }
            set
            {
                route = value;
                if (route != null)
                {
                    if (this.spawnOnce != 0)
                    {
                        this.on.Enqueue(this.SpawnTrack);
                    }
                    spawnOnce = 0;
                    foreach (RouteItem r in route.Items)
                    {
                        if (r.AsObject is RenviRen.Infrastructure.Track)
                        {
                            this.Ahead.Enqueue(r.AsTrack);
                        }
                    }
                    if (route.AutomaticBlockSection != null)
                    {
                        if (route.AutomaticBlockSection.DirectionFlag == RenviRen.Direction.Right)
                        {
                            for (int t = 0; t < route.AutomaticBlockSection.Count; t++)
                            {
                                this.Ahead.Enqueue(route.AutomaticBlockSection.Tracks[t]);
                            }
                            this.Ahead.Enqueue(route.AutomaticBlockSection.Right);
                        }
                        // A Left section is walked backwards: tracks [A, B, C] are added as C, B,
                        // A, then its Left track.
                        if (route.AutomaticBlockSection.DirectionFlag == RenviRen.Direction.Left)
                        {
                            for (int x = route.AutomaticBlockSection.Count - 1; x >= 0; x--)
                            {
                                this.Ahead.Enqueue(route.AutomaticBlockSection.Tracks[x]);
                            }
                            this.Ahead.Enqueue(route.AutomaticBlockSection.Left);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the seconds component of lastUpdate, 0 to 59.
        /// </summary>
        [Category("Physics")]
        [Description("Last Update time, Second portion.")]
        public int LastUpdatedSec { get { return lastUpdate.Second; } }

        [Category("Physics")]
        [Description("Last Update time, Millisecond portion.")]
        public int LastUpdatedMilliSec { get { return lastUpdate.Millisecond; } }

        [Category("Physics")]
        [Description("Permitted Speed of the train.")]
        public double Permitted { get { return permitted; } set { permitted = value; } }

        [Category("Physics")]
        [Description("Cruise control speed of the train.")]
        public double DriverPermitted { get { return driverPermitted; } set { driverPermitted = value; } }


        /// <summary>
        /// Returns 0 when no Physics is attached, as does MaxBrakeDecel.
        /// </summary>
        [Category("Physics")]
        [Description("Brake deceleration of the train, in m/s².")]
        public double BrakeDecel { get { if (Physics != null) { return Physics.NormalDeceleration; } return 0; } }

        [Category("Physics")]
        [Description("maximum brake deceleration of the train, in m/s².")]
        public double MaxBrakeDecel { get { if (Physics != null) { return Physics.MaxDeceleration; } return 0; } }


        /// <summary>
        /// Shows -1 when no signal or section is found along On.Last and Ahead.
        /// </summary>
        [Category("Signalling")]
        [Description("Target speed of the next signal, in km/h.")]
        public string SignalSpeedAhead { get { double x = 0; return (NextSignalSpeed(ref x)).ToString(); } }

        [Category("Signalling")]
        [Description("Distance to next signal, in m.")]
        public string SignalDistanceAhead { get { double x = 0; NextSignalSpeed(ref x); return x.ToString(); } }

        [Category("Signalling")]
        [Description("Lowest track speed, in km/h.")]
        public string LowestTrackSpeedUnderTrain { get { return LowestUnderTrainKMH().ToString(); } }

        /// <summary>
        /// The setter also copies the direction to Vehicles.ReferenceDirection when Vehicles
        /// exists.
        /// </summary>
        public Direction CurrentDirection{ get{return direction;} set { direction = value; if (Vehicles != null) Vehicles.ReferenceDirection = direction; } }

        /// <summary>
        /// At spawn, returns at once if the spawn track has a signal facing the direction of
        /// travel, leaving the queues to a later route. Otherwise the first available source fills
        /// Ahead: the next section (its tracks in travel order, then its far-end track, skipping
        /// any already in Behind or On), then a spawn stack (allocated track, then access), then a
        /// spur's access track. The stack is looked up by the track's own SpawnDirection, not by
        /// the argument.
        /// </summary>
        void FindStartSignal(Direction direction)
        {
            if (direction == Direction.Right)
            {
                if (SpawnTrack.RightSignal != null) return;

                else if (SpawnTrack.sectionRight != null)
                {
                    if (SpawnTrack.sectionRight != null)
                    {
                        if (this.spawnOnce != 0)
                        {
                            this.on.Enqueue(this.SpawnTrack);
                        }
                        spawnOnce = 0;
                        for (int t = 0; t < SpawnTrack.sectionRight.Tracks.Count; t++)
                        {
                            if (!this.behind.Contains(SpawnTrack.sectionRight.Tracks[t])
                                && !this.on.Contains(SpawnTrack.sectionRight.Tracks[t]))
                            {
                                this.ahead.Enqueue(SpawnTrack.sectionRight.Tracks[t]);
                            }
                        }
                        if (!this.behind.Contains(SpawnTrack.sectionRight.Right) && !this.on.Contains(SpawnTrack.sectionRight.Right))
                        {
                            this.ahead.Enqueue(SpawnTrack.sectionRight.Right);
                        }
                    }
                }
                else if (SpawnTrack.Stack(SpawnTrack.SpawnDirection) != null)
                {
                    if (this.spawnOnce != 0)
                    {
                        this.on.Enqueue(this.SpawnTrack);
                    }
                    spawnOnce = 0;
                    var s = SpawnTrack.Stack(SpawnTrack.SpawnDirection);
                    var tek = s.AllocatedTrack(this);
                    this.Ahead.Enqueue(tek);
                    this.Ahead.Enqueue(s.Access);
                }
                else
                {
                    // This last branch enqueues the spawn track without checking spawnOnce.
                    On.Enqueue(SpawnTrack);
                    spawnOnce = 0;
                    if (SpawnTrack.Spur != null)
                    {
                        Ahead.Enqueue(SpawnTrack.Spur.AccessTrack);
                    }
                }
            }
            else
            {
                if (SpawnTrack.LeftSignal != null) return;
                else if (SpawnTrack.sectionLeft != null)
                {
                    if (this.spawnOnce != 0)
                    {
                        this.on.Enqueue(this.SpawnTrack);
                    }
                    spawnOnce = 0;
                    // Leftward travel reads the section backwards, so a section of [A, B, C] is
                    // queued C, B, A.
                    for (int t = SpawnTrack.sectionLeft.Tracks.Count - 1; t >= 0; t--)
                    {
                        if (!this.behind.Contains(SpawnTrack.sectionLeft.Tracks[t])
                            && !this.on.Contains(SpawnTrack.sectionLeft.Tracks[t]))
                        {
                            this.ahead.Enqueue(SpawnTrack.sectionLeft.Tracks[t]);
                        }
                    }
                    if (!this.behind.Contains(SpawnTrack.sectionLeft.Left) && !this.on.Contains(SpawnTrack.sectionLeft.Left))
                    {
                        this.ahead.Enqueue(SpawnTrack.sectionLeft.Left);
                    }
                }
                else if (SpawnTrack.Stack(SpawnTrack.SpawnDirection) != null)
                {
                    if (this.spawnOnce != 0)
                    {
                        this.on.Enqueue(this.SpawnTrack);
                    }
                    spawnOnce = 0;
                    var s = SpawnTrack.Stack(SpawnTrack.SpawnDirection);
                    var tek = s.AllocatedTrack(this);
                    this.Ahead.Enqueue(tek);
                    this.Ahead.Enqueue(s.Access);
                }
                else
                {
                    On.Enqueue(SpawnTrack);
                    spawnOnce = 0;
                    if (SpawnTrack.Spur != null)
                    {
                        Ahead.Enqueue(SpawnTrack.Spur.AccessTrack);
                    }
                }
            }
        }




        /// <summary>
        /// Only a proceed signal with an attached route changes anything; assigning ConsistRoute
        /// appends that route's tracks to Ahead.
        /// </summary>
        void DriverSeesSignal(Signal signal)
        {
            if (signal.IsProceed && signal.AttachedRoute != null)
            {
                ConsistRoute = signal.AttachedRoute;
            }
        }

        /// <summary>
        /// Makes the first consist in the profile the coupling target when it is within 1 m and
        /// both trains are standing, e.g. 0.8 m qualifies but 1.5 m does not. If none qualifies,
        /// CoupleTarget is left unchanged.
        /// </summary>
        void DriverSeesConsist(TrackProfile profile)
        {
            for (int t = 0; t < profile.Count; t++)
            {
                ProfileItem pos = profile[t];
                if (pos.Observed is Consist)
                {
                    Consist consist = (Consist)pos.Observed;
                    bool ready = true;
                    if (consist.Speed > 0) ready = false;
                    if (this.Speed > 0) ready = false;
                    if (pos.Distance > 1) ready = false;
                    if (ready)
                    {
                        CoupleTarget = consist;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Scans the profile in order for the first stop signal (speed 0), then beyond it for this
        /// consist's current GLock. A match also needs a standing train and the signal's start
        /// track to be the last track in On. On the first match the unable-to-set-up call is
        /// scheduled through FutureMinutes(2, 3), and the distance is rounded into
        /// CurrentGLockLength, e.g. 152.6 gives 153. An existing schedule is kept; if the lock is
        /// not found the call is cancelled.
        /// </summary>
        void DriverSeesGLock(TrackProfile profile)
        {
            
            bool stopFound = false;
            bool lockFound = false;
            Signal startSignal = null;
            for (int t = 0; t < profile.Count; t++)
            {
                if (!stopFound)
                {
                    if (profile[t].Observed is Signal && profile[t].Speed == 0)
                    {
                        startSignal = (Signal)profile[t].Observed;
                        stopFound = true;
                    }
                }
                else
                {
                    if(profile[t].Observed is RenviRen.GamePlay.FreeShunting.GLock
                        && this.CurrentGLock == profile[t].Observed && this.Speed==0
                        && startSignal.StartTrack== this.On.Last)
                    
                    {
                        if (this.TimetoCallAboutUnableToSetupGLock == DateTime.MaxValue)
                        {
                            this.TimetoCallAboutUnableToSetupGLock = simulation.FutureMinutes(2, 3);
                            this.CurrentGLockLength = (int)Math.Round(profile[t].Distance);
                        }
                        lockFound = true;
                        break;
                    }
                }

            }
            if (!lockFound)
            {
                this.TimetoCallAboutUnableToSetupGLock = DateTime.MaxValue;
               

            }

        }

     

        /// <summary>
        /// A signal always ends the search: its target speed if proceeding, 0 if not.
        /// </summary>
        void CheckForSignal(Signal signal, ref int speed, ref bool found)
        {
            if (signal.IsProceed)
            {
                speed = signal.TargetSpeed;
            }
            else
            { speed = 0; }
            found = true;
        }

        /// <summary>
        /// A null section leaves found false, so the caller moves on to the next track.
        /// </summary>
        void CheckForSection(Section section, ref int speed, ref bool found)
        {
            if (section != null)
            {
                speed = section.MaxSpeed;
                found = true;
            }
        }

        /// <summary>
        /// Checks the facing signal on one track, falling back to the facing section when there is
        /// none; visibility is the signal's VisibleAt, or 2000 for a section. The full track length
        /// is always added to the distance, including the track where the search ends.
        /// </summary>
        void CheckSignalsAndSections(RenviRen.Infrastructure.Track track, ref int speed, ref bool found, ref double distanceToSignal, ref double tempSignalVisibility)
        {
            if (CurrentDirection == Direction.Right)
            {
                if (track.RightSignal != null)
                {
                    CheckForSignal(track.RightSignal, ref speed, ref found);
                    tempSignalVisibility = track.RightSignal.VisibleAt;
                }
                else { CheckForSection(track.sectionRight, ref speed, ref found); tempSignalVisibility = 2000; }
            }
            else
            {
                if (track.LeftSignal != null)
                {
                    CheckForSignal(track.LeftSignal, ref speed, ref found);
                    tempSignalVisibility = track.LeftSignal.VisibleAt;
                }
                else { CheckForSection(track.sectionLeft, ref speed, ref found); tempSignalVisibility = 2000; }
            }
            distanceToSignal += track.Length;
        }

        /// <summary>
        /// Same as the overload above, without recording visibility.
        /// </summary>
        void CheckSignalsAndSections(RenviRen.Infrastructure.Track track, ref int speed, ref bool found, ref double distanceToSignal)
        {
            if (CurrentDirection == Direction.Right)
            {
                if (track.RightSignal != null)
                {
                    CheckForSignal(track.RightSignal, ref speed, ref found);
                }
                else { CheckForSection(track.sectionRight, ref speed, ref found); }
            }
            else
            {
                if (track.LeftSignal != null)
                {
                    CheckForSignal(track.LeftSignal, ref speed, ref found);
                }
                else { CheckForSection(track.sectionLeft, ref speed, ref found); }
            }
            distanceToSignal += track.Length;
        }
        /// <summary>
        /// Walks from the last track in On through Ahead until a signal or section gives a speed,
        /// returning -1 if none does. The summed lengths are then reduced by On.Last.Length minus
        /// (On.Length minus (Distance + Length)). For example, On.Last 300 m, On 500 m, Distance
        /// 100 m and Length 200 m remove 300 − 200 = 100 m.
        /// </summary>
        int NextSignalSpeed(ref double tempTargetDistance, ref double tempSignalVisibility)
        {
            tempTargetDistance = 0;
            bool found = false;
            int speed = -1;
            RenviRen.Infrastructure.Track track = this.on.Last;
            CheckSignalsAndSections(track, ref speed, ref found, ref tempTargetDistance, ref tempSignalVisibility);
            for (int t = 0; !found && this.ahead.Count > t; t++)
            {
                track = this.ahead.Peek(t);
                CheckSignalsAndSections(track, ref speed, ref found, ref tempTargetDistance, ref tempSignalVisibility);
            }
            tempTargetDistance -= (this.On.Last.Length - (this.On.Length - (this.Distance + this.Length)));
            return speed;
        }
        /// <summary>
        /// Same search without visibility; SignalSpeedAhead and SignalDistanceAhead use this
        /// overload.
        /// </summary>
        int NextSignalSpeed(ref double distanceToSignal)
        {
            distanceToSignal = 0;
            bool found = false;
            int speed = -1;
            RenviRen.Infrastructure.Track track = this.on.Last;
            CheckSignalsAndSections(track, ref speed, ref found, ref distanceToSignal);
            for (int t = 0; !found && this.ahead.Count > t; t++)
            {
                track = this.ahead.Peek(t);
                CheckSignalsAndSections(track, ref speed, ref found, ref distanceToSignal);
            }
            distanceToSignal -= (this.On.Last.Length - (this.On.Length - (this.Distance + this.Length)));
            return speed;
        }

        /// <summary>
        /// Lowest MaxSpeed of the tracks in On, capped by MaxTechAllowed: tracks at 80 and 60 with
        /// a cap of 100 give 60. With On empty the result is MaxTechAllowed cast to int.
        /// </summary>
        int LowestUnderTrainKMH()
        {
            RenviRen.Infrastructure.Track track;
            int tempLowest = int.MaxValue;
            for (int t = 0; t < this.On.Count; t++)
            {
                track = this.On.Peek(t);
                if (track.MaxSpeed < tempLowest) { tempLowest = track.MaxSpeed; }
            }
            tempLowest = Math.Min(tempLowest, (int)MaxTechAllowed);
            return tempLowest;
        }
        /// <summary>
        /// Same minimum, converted to m/s, so 60 km/h gives about 16.67.
        /// </summary>
        double LowestUnderTrainMS()
        {
            RenviRen.Infrastructure.Track track;
            double tempLowest = double.MaxValue;
            for (int t = 0; t < this.On.Count; t++)
            {
                track = this.On.Peek(t);
                if (track.MaxSpeed < tempLowest) { tempLowest = track.MaxSpeed; }
            }
            tempLowest =Math.Min(tempLowest, MaxTechAllowed);
            return tempLowest / 3.6;
        }

        #region " Operations "

        /// <summary>
        /// Replaces the current orders with the prepared list and gives PreparedOrders a fresh
        /// list, so the two never share one list. The deadline is cleared before UpdateOrders runs
        /// on the new orders.
        /// </summary>
        public void TransferDelayedOrders()
        {
            this.CurrentOrders = this.PreparedOrders;
            this.PreparedOrders = new MovementOrderList();
            this.TimeToTransferPreparedOrders = DateTime.MaxValue;


            UpdateOrders();

        }

        /// <summary>
        /// Builds a turnaround for the given track, with -1 and "----" for its other arguments,
        /// marked as driver-created. It is a stack turnaround when the track belongs to a stack,
        /// otherwise a move to the end. It is put first so it runs before existing orders, and is
        /// returned to the caller.
        /// </summary>
        MovementOrders.TurnaroundOrder DriverMakesTurnAroundOrder(Infrastructure.Track track)
        {
            MovementOrders.TurnaroundOrder order = new RenviRen.MovementOrders.TurnaroundOrder(-1, -1, this.ID, track.Description, "----", -1);
            order.DriverCreated = true;
            if (track.MemberOfStack != null) { order.StackTurnAround = true; }
            else { order.MoveToEnd = true; }
            this.CurrentOrders.AddFirst(order);
            return order;
        }

        #endregion
        /// <summary>
        /// False when the track has no platform, or when a passenger train meets a timetable-only
        /// stop; true otherwise.
        /// </summary>
        bool IsValidStop(Infrastructure.Track currentPlatformTrack)
        {
            bool okStop = true;

            if (!currentPlatformTrack.HasPlatform) { okStop = false; }
            else if (Vehicles.IsPassengerTrain() && currentPlatformTrack.IsTimeTableStopOnly) { okStop = false; }

            return okStop;
        }



    }
}
