/*
 * Holds the consist state that the rest of the simulation reads and sets, mostly plain fields
 * behind properties, plus a few getters and setters with side effects to know before changing
 * them. Several timestamps use DateTime.MaxValue as "not scheduled", and the TimeOut and
 * TimeBrakesWillBeReleased setters only accept later times. UI location strings are built from the
 * occupied tracks and those ahead, and reading them refreshes LastUILocation. Departure times
 * combine the platform stop list with the simulation clock, while the physics, orders-lock and
 * departure-procedure setters push changes on to other parts of the consist or to the consist
 * list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RenviRen.Infrastructure;
using Common.Helpers;
using RenviRen.Drivers;
using RenviRen.MovementOrders;
using RenviRen.GamePlay.FreeShunting;
using RenviRen.TimeTable;
using RenviRen.Infrastructure.Platforms;
using RenviRen.Pathing;
using RenviRen.Prespawning;
using static RenviRen.UI.Buttons.StopThru;
namespace RenviRen.Vehicles
{
	public partial class Consist
	{
        /// <summary>
        /// True as soon as any track in On is marked IsOutside; an empty On yields false.
        /// </summary>
        public bool IsInOutsideArea
        {
            get
            {
                bool returnvalue = false;
                for (int p = 0; p < On.Count; p++)
                {
                    if (On[p].IsOutside)
                    {
                        returnvalue = true;
                        break;
                    }
                }
                return returnvalue;
            }
        }
		/// <summary>
		/// Setting true also sets CoupledPlatformStop, but setting false leaves CoupledPlatformStop
		/// as it was, so that flag must be cleared separately.
		/// </summary>
		public bool IsAtPlatformStop
		{
			get
			{
				return isAtPlatformStop;
			}
			set
			{
				isAtPlatformStop = value;
				if (isAtPlatformStop)
				{
                    CoupledPlatformStop = true;
				}
			}
		}
        bool coupledPlatformStop = false;
        public bool CoupledPlatformStop
        {
            get
            {
                return coupledPlatformStop;
            }
            set
            {
                coupledPlatformStop = value;
            }
        }
        /// <summary>
        /// Works out when the consist should leave the given platform. Passenger trains take the
        /// booked Depart of ArriveDepart or DepartOnly stops and the current time for other stop
        /// types. An exact platform match wins; failing that, the last stop at the same station is
        /// used. Other trains settle on the first stop at the same station and may have their wait
        /// timeout armed. A null platform or a list with no matching stop returns the current time.
        /// </summary>
        public DateTime GetDepartureTime(Platform platform)
        {
            // MaxValue marks "nothing found yet" and is replaced by the current time at the end.
            DateTime datetime = DateTime.MaxValue;
            if (platform != null)
            {
                for (int l = 0; l < this.PlatformStops.Count; l++)
                {
                    PlatformItem platformItem = this.PlatformStops[l];
                    // Runs for every stop before it is compared, so each item's reference date is
                    // derived from ExpectedTime even when the loop later skips that item.
                    TimeTableItem.ComputeReferenceDate(this.ExpectedTime, platformItem);
                    if (this.Vehicles.IsPassengerTrain())
                    {
                        // A stop at the same station but maybe on another platform sets the value
                        // provisionally; a later same-station stop can overwrite it, and an exact
                        // match below settles it.
                        if (platform.Station == platformItem.Platform.Station)
                        {
                            if (platformItem.StopType == PlatformItem.PlatformStopType.ArriveDepart || platformItem.StopType == PlatformItem.PlatformStopType.DepartOnly)
                            {
                                datetime = platformItem.Depart;
                            }
                            else
                            {
                                // Stops of any other type than ArriveDepart or DepartOnly give the
                                // current time instead of a booked departure.
                                datetime = this.simulation.timer.Now;
                            }
                        }
                        // Only the exact platform object ends the search for passenger trains; a
                        // match by station alone keeps looking.
                        if (!object.ReferenceEquals(platformItem.Platform, platform))
                        {
                            continue;
                        }
                        if (platformItem.StopType == PlatformItem.PlatformStopType.ArriveDepart || platformItem.StopType == PlatformItem.PlatformStopType.DepartOnly)
                        {
                            datetime = platformItem.Depart;
                            break;
                        }
                        else
                        {
                            datetime = this.simulation.timer.Now;
                            break;
                        }
                    }
                    else
                    {
                        DateTime now = this.simulation.timer.Now;
                        // Combines today's date with the booked time of day, so a stop booked on
                        // another day still maps to today. Example: arrival 10:00, departure
                        // 10:15, a dwell of 15 minutes, so the result stays today at 10:15.
                        if (platform.Station == platformItem.Platform.Station) datetime = now.Date + platformItem.Depart.TimeOfDay;
                        if (platform.Station == platformItem.Platform.Station)
                        {
                            if (platformItem.StopType == PlatformItem.PlatformStopType.ArriveDepart)
                            {
                                TimeSpan dwellTime = platformItem.Depart - platformItem.Arrive;
                                // Dwells of ten minutes or less give the current time instead.
                                // With arrival 10:00 and departure 10:05 the result is now, and
                                // the wait timeout is armed.
                                if (dwellTime.TotalMinutes <= 10)
                                {
                                    datetime = this.simulation.timer.Now;
                                    // A new 45000 timeout is armed only when the previous one has
                                    // already lapsed, so repeated calls while waiting do not keep
                                    // pushing it out.
                                    if (this.TimeOut < this.simulation.timer.Now)
                                    {
                                        this.SetTimeOut(45000);
                                    }
                                }
                            }
                            else if (platformItem.StopType == PlatformItem.PlatformStopType.DepartOnly)
                            {
                                // DepartOnly stops at the station do not wait for the booked time
                                // here; they get the current time and an armed timeout.
                                datetime = this.simulation.timer.Now;
                                if (this.TimeOut < this.simulation.timer.Now)
                                {
                                    this.SetTimeOut(45000);
                                }
                            }
                            else
                            {
                                // Any other stop type gets the same treatment as DepartOnly.
                                datetime = this.simulation.timer.Now;
                                if (this.TimeOut < this.simulation.timer.Now)
                                {
                                    this.SetTimeOut(45000);
                                }
                            }
                        }
                        // For non-passenger trains the first stop at the same station decides,
                        // even on another platform, because the station block above has already
                        // set the result; stops at other stations are skipped.
                        if (!object.ReferenceEquals(platformItem.Platform, platform))
                        {
                            if (platform.Station == platformItem.Platform.Station)
                            {
                                break;
                            }
                            continue;
                        }
                        // Applies the same-station rules again for the exact platform before
                        // leaving the loop; the outcome equals what the station block already set.
                        if (platformItem.StopType == PlatformItem.PlatformStopType.ArriveDepart)
                        {
                            TimeSpan dwellTimeAtPlatform = platformItem.Depart - platformItem.Arrive;
                            if (dwellTimeAtPlatform.TotalMinutes <= 10)
                            {
                                datetime = this.simulation.timer.Now;
                                if (this.TimeOut < this.simulation.timer.Now)
                                {
                                    this.SetTimeOut(45000);
                                }
                            }
                            break;
                        }
                        else if (platformItem.StopType == PlatformItem.PlatformStopType.DepartOnly)
                        {
                            datetime = this.simulation.timer.Now;
                            if (this.TimeOut < this.simulation.timer.Now)
                            {
                                this.SetTimeOut(45000);
                            }
                            break;
                        }
                        else
                        {
                            datetime = this.simulation.timer.Now;
                            if (this.TimeOut < this.simulation.timer.Now)
                            {
                                this.SetTimeOut(45000);
                            }
                            break;
                        }
                    }
                }
            }
            if (datetime == DateTime.MaxValue)
            {
                datetime = this.simulation.timer.Now;
            }
            return datetime;
        }
        public WaitState WaitingReason { get; set; }
        
        /// <summary>
        /// Created on first access, so callers never see null; entries are keyed by platform
        /// object.
        /// </summary>
        Dictionary<Platform, ConsistQueue> PlatformCache
        {
            get
            {
                if (this.platformCache == null)
                {
                    this.platformCache = new Dictionary<Platform, ConsistQueue>();
                }
                return this.platformCache;
            }
        }
        /// <summary>
        /// The getter always reports false, and any assignment, true or false, triggers the
        /// defective emergency brake.
        /// </summary>
        public bool Debug_TriggerBrakeDefect
        {
            get
            {
                return false;
            }
            set
            {
                this.TriggerDefectiveEmergencyBrake();
            }
        }
        public string StartNX
        {
            get
            {
                return this.startNX;
            }
            set
            {
                this.startNX = value;
            }
        }
        public string EndNX
        {
            get
            {
                return this.endNX;
            }
            set
            {
                this.endNX = value;
            }
        }
        public string Origin
        {
            get
            {
                return this.origin;
            }
            set
            {
                this.origin = value;
            }
        }
        public string Destination
        {
            get
            {
                return this.destination;
            }
            set
            {
                this.destination = value;
            }
        }
        public bool Terminated
        {
            get
            {
                return this.terminated;
            }
            set
            {
                this.terminated = value;
            }
        }
        public DateTime SpawnTime
        {
            get
            {
                return this.spawnTime;
            }
            set
            {
                this.spawnTime = value;
            }
        }
        public int MinutesDelayed
        {
            get
            {
                return this.minutesDelayed;
            }
            set
            {
                this.minutesDelayed = value;
            }
        }
        /// <summary>
        /// Goes through UILocation, so reading it can also update LastUILocation.
        /// </summary>
        public string NameAndLocation
        {
            get
            {
                return this.ID + "  ( " + this.UILocation + " )";
            }
        }
        bool commCycle = false;
        public bool CommCycle
        {
            get
            {
                return this.commCycle;
            }
            set
            {
                this.commCycle = value;
            }
        }
        Track wrongLineTargetTrack;
        public Track WrongLineTargetTrack
        {
            get
            {
                return this.wrongLineTargetTrack;
            }
            set
            {
                this.wrongLineTargetTrack = value;
            }
        }
        /// <summary>
        /// Gaining a driver queues the departure procedure. Losing one sets the stopped-call and
        /// whistle times to MaxValue, so neither is scheduled, and turns driver communication off.
        /// </summary>
        public bool HasDriver
        {
            get
            {
                return this.hasDriver;
            }
            set
            {
                this.hasDriver = value;
                if (this.hasDriver)
                {
                    this.NeedsToExecuteDepartureProcedure = true;
                    return;
                }

                this.TimeToCallAboutBeingStopped = DateTime.MaxValue;
                this.TimeToBlowTrainWhistle = DateTime.MaxValue;
                this.DriverCommunication = false;
                return;


            }
        }
        /// <summary>
        /// onDriverChanged fires only on an actual change and only after the field holds the new
        /// type, so handlers read the new value.
        /// </summary>
        public Driver.Type DriverType
        {
            get
            {
                return this.driverType;
            }
            set
            {
                Driver.Type type = this.driverType;
                this.driverType = value;
                if (type != this.driverType && this.onDriverChanged != null)
                {
                    this.onDriverChanged(this);
                }
            }
        }
        public bool IsTrainMovement
        {
            get
            {
                return this.isTrainMovement;
            }
            set
            {
                this.isTrainMovement = value;
            }
        }
        /// <summary>
        /// Always the opposite of IsTrainMovement; it has no field of its own.
        /// </summary>
        public bool IsShuntMovement
        {
            get
            {
                return !this.isTrainMovement;
            }
        }
        public bool IsBackingUp
        {
            get
            {
                return this.isBackingUp;
            }
            set
            {
                this.isBackingUp = value;
            }
        }
        public bool TurnAroundWhenStopped
        {
            get
            {
                return this.turnAroundWhenStopped;
            }
            set
            {
                this.turnAroundWhenStopped = value;
            }
        }
        public bool IsRequestedToStopASAP
        {
            get
            {
                return this.isRequestedToStopASAP;
            }
            set
            {
                this.isRequestedToStopASAP = value;
            }
        }
        public bool ForceDriverToMoveToSignal
        {
            get
            {
                return this.forceDriverToMoveToSignal;
            }
            set
            {
                this.forceDriverToMoveToSignal = value;
            }
        }
        /// <summary>
        /// Both Has properties only check the matching path property for null.
        /// </summary>
        public bool HasRoutingPath
        {
            get
            {
                return this.RoutingPath != null;
            }
        }
        public bool HasDetailedPath
        {
            get
            {
                return this.DetailedPath != null;
            }
        }
        public DetailedPath DetailedPath
        {
            get
            {
                return this.detailedPath;
            }
            set
            {
                this.detailedPath = value;
            }
        }
        public Path RoutingPath
        {
            get
            {
                return this.routingPath;
            }
            set
            {
                this.routingPath = value;
            }
        }
        public Path CurrentRoutingPath
        {
            get
            {
                return this.currentRoutingPath;
            }
            set
            {
                this.currentRoutingPath = value;
            }
        }
         public int Unit
        {
            get
            {
                return this.unit;
            }
            set
            {
                this.unit = value;
            }
        }


        /// <summary>
        /// Writable only from inside the class.
        /// </summary>
        public Signal CallingOnFromSignal
        {
            get
            {
                return this.callingOnFromSignal;
            }
            private set
            {
                this.callingOnFromSignal = value;
            }
        }
        public Spur.State SpurState
        {
            get
            {
                return this.spurState;
            }
            set
            {
                this.spurState = value;
            }
        }
        public bool IsStoppingAtStopLight
        {
            get
            {
                return this.isStoppingAtStopLight;
            }
            set
            {
                this.isStoppingAtStopLight = value;
            }
        }
        public bool HasStoppedAtStopLight
        {
            get
            {
                return this.hasStoppedAtStopLight;
            }
            set
            {
                this.hasStoppedAtStopLight = value;
            }
        }
        /// <summary>
        /// The value must not be null, because its Length is read at once. Physics is recomputed
        /// only when Physics is already set, and the Physics setter makes the mirror check, so
        /// whichever of the two is assigned second triggers the computation. Afterwards the list
        /// takes the consist's current direction as its reference and raises the pantographs.
        /// </summary>
        public RollingStockList Vehicles
        {
            get
            {
                return this.vehicles;
            }
            set
            {
                this.vehicles = value;
                this.Length = this.vehicles.Length;
                this.MaxTechAllowed = this.vehicles.MaxTechAllowed;
                if (this.Physics != null)
                {
                    this.ComputePhysicsProperties();
                }
                this.Vehicles.ReferenceDirection = this.CurrentDirection;
                this.Vehicles.RaisePantoGraphs();
            
            }
        }
        public string LastUILocation
        {
            get
            {
                return this.lastUILocation;
            }
            set
            {
                this.lastUILocation = value;
            }
        }
        /// <summary>
        /// Produces "ID - location". The raw name of the last occupied track is used when the
        /// TRAINLOCATIONEXPERT setting is on or UILocation is empty; otherwise UILocation is used.
        /// The built string is also kept in extendedUIName.
        /// </summary>
        public string ExtendedUIName
        {
            get {

                StringBuilder builder = new StringBuilder();
                builder.Append(this.ID);
                builder.Append(" - ");
                if ((bool)simulation.Settings["TRAINLOCATIONEXPERT"] || String.IsNullOrEmpty(this.UILocation))
                {
                    builder.Append(this.On.Last.FriendlyName);
                }
                else
                {
                    builder.Append(this.UILocation);
                   
                }


                extendedUIName = builder.ToString();

                return extendedUIName; 
            
            
            }
        
        }
        /// <summary>
        /// Picks a label in this order: the last occupied track if it is not Interior; else the
        /// first Station track in On, prefixed "&lt; "; else the first non-Interior track ahead,
        /// prefixed "&gt; "; else the last occupied track's name. Example: with the last track
        /// Interior and a Station track "Platform 2" in On, the result is "&lt; Platform 2".
        /// </summary>
        public string UILocation
        {
            get
            {
                string result = "";
                if (this.On.Count > 0)
                {
                    if (this.On.Last.TrackType != Track.Type.Interior)
                    {
                        result = this.On.Last.FriendlyName;
                        this.LastUILocation = result;
                    }
                    else
                    {
                        for (int b = 0; b < this.On.Count; b++)
                        {
                            if (this.On[b].TrackType == Track.Type.Station)
                            {
                                result = "< " + this.On[b].FriendlyName;
                                this.LastUILocation = result;
                                break;
                            }
                        }
                    }
                }
                // Consulted only when the occupied tracks gave no label, and only the first
                // non-Interior track ahead counts.
                if (String.IsNullOrEmpty(result) && this.Ahead.Count > 0)
                {
                    for (int c = 0; c < this.Ahead.Count; c++)
                    {
                        if (this.Ahead[c].TrackType != Track.Type.Interior)
                        {
                            result = "> " + this.Ahead[c].FriendlyName;
                            this.LastUILocation = result;
                            break;
                        }
                    }
                }
                // This fallback is not stored in LastUILocation, so that property keeps the last
                // labelled place.
                if (result == "")
                {
                    result = this.On.Last.FriendlyName;
                }
                return result;
            }
        }


        private void ComputePhysicsProperties()
		{
			VehiclePhysics modifiedPhysics = new VehiclePhysics(this.Physics);
			Consist.ModifyPhysics(modifiedPhysics, this.Vehicles);
		}
		/// <summary>
		/// Scales acceleration by installed power per unit of weight. MaxAcceleration is only
		/// reduced: power 3000 and weight 4000 give a ratio of 0.75 and cut it to three quarters,
		/// while a ratio of 1.5 leaves it alone. AccelerationCorner is multiplied by any ratio, so
		/// it grows when the ratio exceeds 1. The division is done in double, so a zero weight
		/// gives infinity, or NaN when power is also zero, instead of an exception.
		/// </summary>
		public static void ModifyPhysics(VehiclePhysics Physics, RollingStockList Vehicles)
		{
			double powerRatio = (double)Vehicles.FindAllPowerInTrain() / Vehicles.Weight;
			if (powerRatio < 1.0)
			{
				Physics.MaxAcceleration *= powerRatio;
			}
			Physics.AccelerationCorner *= powerRatio;
		}
		
		public string Guid
		{
			get
			{
				return this.guid;
			}
			set
			{
				this.guid = value;
			}
		}
		/// <summary>
		/// Null is turned into an empty string on read, so callers always get a non-null string.
		/// </summary>
		public string TrainInstructions
		{
			get
			{
				if (this.trainInstructions == null)
				{
					this.trainInstructions = "";
				}
				return this.trainInstructions;
			}
			set
			{
				this.trainInstructions = value;
			}
		}
		/// <summary>
		/// Replacing the orders always cancels a pending special pull-forward turnaround.
		/// </summary>
		public MovementOrderList CurrentOrders
		{
			get
			{
				return this.currentOrders;
			}
			set
			{
				this.currentOrders = value;
				if (this.SpecialPullForwardTurnAround)
				{
					this.SpecialPullForwardTurnAround = false;
				}
			}
		}
		public MovementOrderList PreparedOrders
		{
			get
			{
				return this.preparedOrders;
			}
			set
			{
				this.preparedOrders = value;
			}
		}
        /// <summary>
        /// Any time before MaxValue locks the orders until the transfer; setting MaxValue unlocks
        /// them.
        /// </summary>
        public DateTime TimeToTransferPreparedOrders
        {
            get
            {
                return this.timeToTransferPreparedOrders;
            }
            set
            {
                this.timeToTransferPreparedOrders = value;
                if (this.timeToTransferPreparedOrders < DateTime.MaxValue)
                {
                    this.OrdersLocked = true;
                    return;
                }
                this.OrdersLocked = false;
            }
        }
        /// <summary>
        /// UpdateOrders runs only when the lock state actually changes, so setting the same value
        /// twice does nothing.
        /// </summary>
        public bool OrdersLocked
        {
            get
            {
                return this.ordersLocked;
            }
            internal set
            {
                if (this.ordersLocked != value)
                {
                    this.ordersLocked = value;
                    this.UpdateOrders();
                }
            }
        }

        public string RecentGLock { get; set; }
		/// <summary>
		/// Looks only at the first current order, so CurrentOrders must not be null. When that
		/// order is a switch lock order, the lock is fetched by ID and the ID is stored in
		/// RecentGLock; this getter never clears RecentGLock.
		/// </summary>
		public GLock CurrentGLock
		{
			get
			{
				GLock result = null;
				if (this.CurrentOrders.Count > 0)
				{
					SwitchLockOrder switchLockOrder = this.CurrentOrders.First.Value as SwitchLockOrder;
					if (switchLockOrder != null)
					{
						result = this.simulation.GetGLockByID(switchLockOrder.LockID);
                        this.RecentGLock = switchLockOrder.LockID;
					}
				}
				return result;
			}
		}
		/// <summary>
		/// Rounds the stored length up to a coarser step: values below 10 become 10, values up to
		/// 50 go to the next multiple of 5, and larger values go to the next multiple of 10.
		/// Examples: 3 gives 10, 23 gives 25, 50 stays 50, 51 gives 60.
		/// </summary>
		private int CurrentGLockLength
		{
			get
			{
				double lockLength = this.currentGLockLength;
				if (lockLength < 10.0)
				{
					lockLength = 10.0;
				}
				else if (lockLength <= 50.0)
				{
					lockLength = (int)Math.Ceiling(lockLength / 5.0) * 5;
				}
				else
				{
					lockLength = (int)Math.Ceiling(lockLength / 10.0) * 10;
				}
				return (int)lockLength;
			}
			set
			{
				this.currentGLockLength = value;
			}
		}
		public Consist CoupleTarget
		{
			get
			{
				return this.coupleTarget;
			}
			set
			{
				this.coupleTarget = value;
			}
		}
		public string Train_Type
		{
			get
			{
				return this.train_type;
			}
			set
			{
				this.train_type = value;
			}
		}
		public string ExitFullName
		{
			get
			{
				return this.exitFullName;
			}
			set
			{
				this.exitFullName = value;
			}
		}
        /// <summary>
        /// Shows " -- " when no unvisited arrival remains. Otherwise it shows station, stop info
        /// and arrival time in parentheses, switching to angle brackets once the clock has reached
        /// that arrival time.
        /// </summary>
        public string NextStop
        {
            get
            {
                string result = " -- ";
                PlatformItem platformItem = this.FindFirstUnvisitedArrival();
                if (platformItem != null)
                {
                    result = platformItem.Platform.Station + " " + platformItem.UIInfo + " (" + DateHelper.FormatTime(platformItem.Arrive) + ")";
                    if (this.simulation.timer.Now >= platformItem.Arrive)
                    {
                        result = platformItem.Platform.Station + " " + platformItem.UIInfo + " <" + DateHelper.FormatTime(platformItem.Arrive) + ">";
                    }
                }
                return result;
            }
        }
		/// <summary>
		/// Replaces PlatformStopsActual with a copy of each stop of PlatformStops, so the actual
		/// times recorded there leave the booked ones alone.
		/// </summary>
		internal void SyncPlatformStops()
		{
			this.PlatformStopsActual.Clear();
			this.PlatformStopsActual.AddRange(this.PlatformStops.ConvertAll(item => new PlatformItem(item)));
		}
		/// <summary>
		/// Merges the Visited flags of the booked and actual lists index by index: a stop marked
		/// visited in either list becomes visited in both, and no flag is cleared. When the two
		/// lists differ in length, the actual list is rebuilt first so the indexes line up.
		/// </summary>
		internal void SyncPlatformStopsVisited()
		{
			if (this.PlatformStopsActual.Count != this.PlatformStops.Count)
			{
				this.SyncPlatformStops();
			}
			// Loops over the booked count, which after the resync above both lists share.
			for (int i = 0; i < this.PlatformStops.Count; i++)
			{
				PlatformItem platformItem = this.PlatformStopsActual[i];
				PlatformItem platformItem2 = this.PlatformStops[i];
				if (platformItem.Visited)
				{
					platformItem2.Visited = true;
				}
				else if (platformItem2.Visited)
				{
					platformItem.Visited = true;
				}
			}
		}
		/// <summary>
		/// Created on first access, so it is never null, whereas PlatformStopsHistory and
		/// PlatformStopsActual return their fields as they are.
		/// </summary>
		public PlatformItemList PlatformStops
		{
			get
			{
				PlatformItemList result;
				if ((result = this.platformStops) == null)
				{
					result = (this.platformStops = new PlatformItemList());
				}
				return result;
			}
		}
		
		public PlatformItemList PlatformStopsHistory
		{
			get
			{
				return this.platformStopsHistory;
			}
		}
		public PlatformItemList PlatformStopsActual
		{
			get
			{
				return this.platformStopsActual;
			}
		}

        /// <summary>
        /// Created on first access, so callers can add to it without a null check.
        /// </summary>
        public List<Package> StopTracks
        {
            get
            {
                if (this.stopTracks == null)
                {
                    this.stopTracks = new List<Package>();
                }
                return this.stopTracks;
            }
        }

        /// <summary>
        /// A positive stored delay is reported one lower, so a stored 3 reads as 2 and a stored 1
        /// as 0; zero and negative values pass through unchanged.
        /// </summary>
        public int CurrentDelay
        {
            get
            {
                if (this.currentDelay > 0)
                {
                    return this.currentDelay - 1;
                }
                return this.currentDelay;
            }
            set
            {
                this.currentDelay = value;
            }
        }
        public string CurrentDelayLocation
        {
            get
            {
                return this.currentDelayLocation;
            }
            set
            {
                this.currentDelayLocation = value;
            }
        }
        /// <summary>
        /// Built from the adjusted CurrentDelay: positive delays get a plus sign ("+2"), negative
        /// ones keep their minus sign ("-4"), and zero shows "0".
        /// </summary>
        public string CurrentDelayString
        {
            get
            {
                string result = "0";
                if (this.CurrentDelay > 0)
                {
                    result = "+" + this.CurrentDelay;
                }
                else if (this.CurrentDelay < 0)
                {
                    result = this.CurrentDelay.ToString();
                }
                return result;
            }
        }
		internal void SetCurrentSignalPerceived(Signal currentSignalPerceived)
		{
			this.CurrentSignalPerceived = currentSignalPerceived;
		}
		public event ConsistStopStartChange onStopOrStart;
		/// <summary>
		/// True when any one of the three defect flags is set.
		/// </summary>
		public bool TrainHasDefect
		{
			get
			{
				return this.PartialPowerLoss || this.FullPowerLoss || this.DefectiveEmergencyBrake;
			}
		}
		public bool PartialPowerLoss
		{
			get
			{
				return this.partialPowerLoss;
			}
			set
			{
				this.partialPowerLoss = value;
			}
		}
		public bool FullPowerLoss
		{
			get
			{
				return this.fullPowerLoss;
			}
			set
			{
				this.fullPowerLoss = value;
			}
		}
		public bool DefectiveEmergencyBrake
		{
			get
			{
				return this.defectiveEmergencyBrake;
			}
			set
			{
                this.defectiveEmergencyBrake = value;
            }
		}
		public event OnOrdersChange onOrdersChange;
		public event DriverChanged onDriverChanged;

		public event ConsistPassedSignal onPassedSignal;
		/// <summary>
		/// Derived physics are recomputed only when Vehicles is already set; the Vehicles setter
		/// makes the matching check.
		/// </summary>
		public VehiclePhysics Physics
		{
			get
			{
				return this.physics;
			}
			set
			{
				this.physics = value;
				if (this.Vehicles != null)
				{
					this.ComputePhysicsProperties();
				}
			}
		}
		public DateTime ExpectedTime
		{
			get
			{
				return this.expectedTime;
			}
			set
			{
				this.expectedTime = value;
			}
		}
		public bool WaitingToCallAboutBeingStopped
		{
			get
			{
				return this.waitingToCallAboutBeingStopped;
			}
			set
			{
				this.waitingToCallAboutBeingStopped = value;
			}
		}
		public DateTime TimeToCallAboutBeingStopped
		{
			get
			{
				return this.timeToCallAboutBeingStopped;
			}
			set
			{
				this.timeToCallAboutBeingStopped = value;
			}
		}

        public DateTime TimeToCallAboutBeingStoppedAtVirtualSignal { get; set; }
		public DateTime TimeToCallReadyForDeparture
		{
			get
			{
				return this.timeToCallReadyForDeparture;
			}
			set
			{
				this.timeToCallReadyForDeparture = value;
			}
		}
		public bool DepartureApprovedAfterMO
		{
			get
			{
				return this.departureApprovedAfterMO;
			}
			set
			{
				this.departureApprovedAfterMO = value;
			}
		}
		public DateTime TimeAtWhichTrainStopped
		{
			get
			{
				return this.timeAtWhichTrainStopped;
			}
			set
			{
				this.timeAtWhichTrainStopped = value;
			}
		}
		public DateTime TimeToBlowTrainWhistle
		{
			get
			{
				return this.timeToBlowTrainWhistle;
			}
			set
			{
				this.timeToBlowTrainWhistle = value;
			}
		}

		public DateTime TimeToCallAboutCrossingCrash
		{
			get
			{
				return this.timeToCallAboutCrossingCrash;
			}
			set
			{
				this.timeToCallAboutCrossingCrash = value;
			}
		}
		/// <summary>
		/// Clearing the flag schedules the brake release at the current time plus the physics
		/// release time plus a random 10 to 19 seconds, so Physics must be set at that point.
		/// Example: a release time of 30 and a random 12 give now plus 42 seconds, unless
		/// TimeBrakesWillBeReleased already holds a later time. Setting true changes nothing else.
		/// </summary>
		public bool EmergencyBrakeTriggered
		{
			get
			{
				return this.emergencyBrakeTriggered;
			}
			set
			{
				this.emergencyBrakeTriggered = value;
				if (!this.emergencyBrakeTriggered)
				{
                    this.TimeBrakesWillBeReleased = this.simulation.timer.Now.AddSeconds(this.Physics.TimeReleaseEmergencyBrake + this.simulation.RandomProvider.Next(10, 20));
				}
			}
		}
		public DateTime TimeToCallAboutBeingStoppedforWrongSignalDirection
		{
			get
			{
				return this.timeToCallAboutBeingStoppedforWrongSignalDirection;
			}
			set
			{
				this.timeToCallAboutBeingStoppedforWrongSignalDirection = value;
			}
		}
		public DateTime TimeToCallAboutNocatenaryPower
		{
			get
			{
				return this.timeToCallAboutNocatenaryPower;
			}
			set
			{
				this.timeToCallAboutNocatenaryPower = value;
			}
		}
        public bool DidRunInToPossession
        {
            get
            {
                return this.didRunInToPossession;
            }
            set
            {
                this.didRunInToPossession = value;
            }
        }

        public bool DidRunAwayFromCatenary
        {
            get
            {
                return this.didRunAwayFromCatenary;
            }
            set
            {
                this.didRunAwayFromCatenary = value;
            }
        }
        public bool DidRunInToEarthedCatenary
        {
            get
            {
                return this.didRunInToEarthedCatenary;
            }
            set
            {
                this.didRunInToEarthedCatenary = value;
            }
        }

        public bool Derailed { get; set; }
        public bool IsEngineeringTrain
        {
            get
            {
                return this.isEngineeringTrain;
            }
            set
            {
                this.isEngineeringTrain = value;
            }
        }
        public bool WasInOverspeedSituation
        {
            get
            {
                return this.wasInOverspeedSituation;
            }
            set
            {
                this.wasInOverspeedSituation = value;
            }
        }
        public bool MayProceedOutOfPossession
        {
            get
            {
                return this.mayProceedOutOfPossession;
            }
            set
            {
                this.mayProceedOutOfPossession = value;
            }
        }

        bool trainIsSendInWrongDirection = false;
        public bool TrainIsSendInWrongDirection
        {
            get
            {
                return this.trainIsSendInWrongDirection;
            }
            set
            {
                this.trainIsSendInWrongDirection = value;
            }
        }

        bool trainContinuesInWrongDirection = false;
        public bool TrainContinuesInWrongDirection
        {
            get
            {
                return this.trainContinuesInWrongDirection;
            }
            set
            {
                this.trainContinuesInWrongDirection = value;
            }
        }

        bool callingAboutSignalWrongExit = false;
        public bool CallingAboutSignalWrongExit
        {
            get
            {
                return this.callingAboutSignalWrongExit;
            }
            set
            {
                this.callingAboutSignalWrongExit = value;
            }
        }
		/// <summary>
		/// Another name for TimeTargetTrainCallsInForPower; both read and write the same value.
		/// </summary>
		public DateTime TimeTargetTrainPower
		{
			get
			{
				return this.TimeTargetTrainCallsInForPower;
			}
			set
			{
				this.TimeTargetTrainCallsInForPower = value;
			}
		}
		public DateTime TimeToCallRequestEntryToNetworkStack
		{
			get
			{
				return this.timeToCallRequestEntryToNetworkStack;
			}
			set
			{
				this.timeToCallRequestEntryToNetworkStack = value;
			}
		}
		public DateTime TimetoCallAboutUnableToSetupGLock
		{
			get
			{
				return this.timetoCallAboutUnableToSetupGLock;
			}
			set
			{
				this.timetoCallAboutUnableToSetupGLock = value;
			}
		}
		public DateTime TimetoCallRequestGLock
		{
			get
			{
				return this.timetoCallRequestGLock;
			}
			set
			{
				this.timetoCallRequestGLock = value;
			}
		}
		public DateTime TimeToTakeGLock
		{
			get
			{
				return this.timeToTakeGLock;
			}
			set
			{
				this.timeToTakeGLock = value;
			}
		}
		public DateTime TimeToCallAboutBeingRepaired
		{
			get
			{
				return this.timeToCallAboutBeingRepaired;
			}
			set
			{
				this.timeToCallAboutBeingRepaired = value;
			}
		}
		public DateTime TimeToCallInitialExternalEmergency
		{
			get
			{
				return this.timeToCallInitialExternalEmergency;
			}
			set
			{
				this.timeToCallInitialExternalEmergency = value;
			}
		}
		public DateTime TimeToCallCompleteExternalEmergency
		{
			get
			{
				return this.timeToCallCompleteExternalEmergency;
			}
			set
			{
				this.timeToCallCompleteExternalEmergency = value;
			}
		}
		public DateTime TimeToTriggerExternalEmergency
		{
			get
			{
				return this.timeToTriggerExternalEmergency;
			}
			set
			{
				this.timeToTriggerExternalEmergency = value;
			}
		}
		public string HeadedTowards
		{
			get
			{
				return this.headedTowards;
			}
			set
			{
				this.headedTowards = value;
			}
		}
		/// <summary>
		/// Accepts only a later time and ignores an earlier one, so the release cannot be brought
		/// forward through this setter.
		/// </summary>
		public DateTime TimeBrakesWillBeReleased
		{
			get
			{
				return this.timeBrakesWillBeReleased;
			}
			set
			{
				if (value > this.timeBrakesWillBeReleased)
				{
					this.timeBrakesWillBeReleased = value;
				}
			}
		}
		public bool WasStanding
		{
			get
			{
				return this.wasStanding;
			}
			set
			{
				this.wasStanding = value;
			}
		}
		
		/// <summary>
		/// Any value after MinValue puts the consist in Departing mode, even when the value is
		/// unchanged, but the consist list is notified only when the value actually differs.
		/// Setting MinValue leaves the mode as it is.
		/// </summary>
		public DateTime DepartureProcedureDelay
		{
			get
			{
				return this.departureProcedureDelay;
			}
			set
			{
				if (value > DateTime.MinValue)
				{
					this.ConsistMode = Mode.Departing;
				}
				if (this.departureProcedureDelay != value)
				{
					this.departureProcedureDelay = value;
					this.simulation.consistList.DepartureProcedureStarted(this);
				}
			}
		}
		public bool NeedsToExecuteDepartureProcedure
		{
			get
			{
				return this.needsToExecuteDepartureProcedure;
			}
			set
			{
				this.needsToExecuteDepartureProcedure = value;
			}
		}
        /// <summary>
        /// Reading has a side effect: a remembered stack signal that now shows proceed is dropped.
        /// Otherwise the consist counts as waiting while the flag is set or the remembered signal
        /// shows stop. Setting false arms a random timeout of 30000 to 119999 and does not clear
        /// the remembered signal.
        /// </summary>
        public bool WaitingOnStack
        {
            get
            {
                if (this.StackWaitForSignal != null)
                {
                    if (this.StackWaitForSignal.IsProceed)
                    {
                        this.StackWaitForSignal = null;
                    }
                }
                if (this.StackWaitForSignal != null)
                {
                    return this.waitingOnStack || this.StackWaitForSignal.IsStop;
                }
                return this.waitingOnStack;
            }
            set
            {
                this.waitingOnStack = value;
                if (!this.waitingOnStack)
                {
                    this.SetTimeOut(this.simulation.RandomProvider.Next(30000, 120000));
                }
            }
        }
        public Signal StackWaitForSignal
        {
            get
            {
                return this.stackWaitForSignal;
            }
            set
            {
                this.stackWaitForSignal = value;
            }
        }
		public bool DriverCommunication
		{
			get
			{
				return this.driverCommunication;
			}
			set
			{
				this.driverCommunication = value;
			}
		}

        public bool CalledAboutShortPlatform { get; set; }

        bool runningOnSight = false;
        /// <summary>True when the driver is running on sight.</summary>
        [System.ComponentModel.Description("True when the driver is running on sight."), System.ComponentModel.Category("Driver")]
        public bool RunningOnSight
        {
            get
            {
                return this.runningOnSight;
            }
            set
            {
                this.runningOnSight = value;
            }
        }
		public TrackProfile Profile
		{
			get
			{
				return this.profile;
			}
		}
		public Signal SpecialPullForwardTurnAroundSignal
		{
			get
			{
				return this.specialPullForwardTurnAroundSignal;
			}
			set
			{
				this.specialPullForwardTurnAroundSignal = value;
			}
		}
		public bool SpecialPullForwardTurnAround
		{
			get
			{
				return this.specialPullForwardTurnAround;
			}
			set
			{
				this.specialPullForwardTurnAround = value;
			}
		}
		public double MaxTechAllowed
		{
			get
			{
				return this.maxTechAllowed;
			}
			set
			{
				this.maxTechAllowed = value;
			}
		}
        public double CurrentSignalSpeed
        {
            get
            {
                return this.currentSignalSpeed;
            }
            set
            {
                this.currentSignalSpeed = value;
            }
        }
        /// <summary>
        /// Average visibility plus a random offset from -50 to 49, halved when the simulation hour
        /// is before 8, so each read can return a different value.
        /// </summary>
        public double CurrentVisibility
        {
            get
            {
                double baseV = averageVisibility;
                Random random = new Random();
                baseV += random.Next(-50, 50);
                DateTime now = this.simulation.timer.Now;
                if (now.Hour < 8 && this.simulation.timer.Now.Hour < 20)
                {
                    baseV *= 0.5;
                }
                return baseV;
            }
        }
        /// <summary>
        /// Resets spawnOnce, as the uncoupling and placing variants below also do; the three differ
        /// only in access level.
        /// </summary>
        public void ConfigureForCoupling()
        {
            this.spawnOnce = 0;
        }
        internal void ConfigureForUncoupling()
        {
            this.spawnOnce = 0;
        }
        internal void ConfigureForPlacing()
        {
            this.spawnOnce = 0;
        }

        /// <summary>
        /// Unlike the TimeOut setter, this assigns unconditionally, so it can move the timeout
        /// earlier.
        /// </summary>
        private void ResetTimeOut(DateTime value)
        {
            this.timeOut = value;
        }

        /// <summary>
        /// Accepts only a later time; an earlier value is dropped.
        /// </summary>
        public DateTime TimeOut
        {
            get
            {
                return this.timeOut;
            }
            set
            {
                if (value > this.timeOut)
                {
                    this.timeOut = value;
                }
            }
        }


        public bool ReadyToDie
        {
            get
            {
                return this.readyToDie;
            }
            set
            {
                this.readyToDie = value;
            }
        }
        public bool FAC
        {
            get
            {
                return this.fac;
            }
            set
            {
                this.fac = value;
            }
        }

        private double acceleration
        {
            get
            {
                return this._acceleration;
            }
            set
            {
                this._acceleration = value;
            }
        }
        public Track OriginalSpawnTrack { get; set; }
			}
}
