/*
 * Models one level crossing at a position on a track, holding its own closure flags while barrier
 * mode, alarms and UI refresh belong to its RRCrossingGroup. Occupy and deoccupy events on the
 * track drive Close and TryOpen through the group. Approaching-train notices set ShouldBeClosed,
 * whose setter delays any clear by a 3-second hysteresis. Static helpers turn distances along a
 * train's traversal into travel times to find crossings whose closing duration covers the arrival.
 * Save and Load copy the state to SimLoadSave.CrossingData, and GetMPState packs it for
 * multiplayer; most setters call Group, so the group must be set first.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using RenviRen.Serialization;
using RenviRen.Simulation;
using RenviRen.Vehicles;

using Common.Multiplayer.MPTypes;

namespace RenviRen.Infrastructure.Crossings
{
	public class RRCrossing
	{
		private Sim simulation;
		private string id;
        private Track track;
		private bool dontCloseAutomatically;
		private bool closeAndLockBackup; //Close and lock, reasons not route based
		private bool closeAndLockRequestByRoute; //Close and lock, route based
		private bool routeLocked; //Locked, route based
		private bool backUpCloseRequested; //Closed, reasons not distance based
		private bool closeRequested; //Closed, reasons distance based
		/// <summary>
		/// Holds train GUIDs without duplicates; within this class only Load clears it.
		/// </summary>
		public List<string> TrainsThatRequestedClosure = new List<string>();
		
        /// <summary>
        /// Position measured from the track's left end, in the same units as Track.Length.
        /// </summary>
        private int distanceFromTrackLeft;
        	
        private bool shouldBeClosed;
        private bool shouldBeClosedForRoute;
        private bool shouldBeClosedForRouteFromDarkTerritory;
        /// <summary>
        /// DateTime.MinValue is always earlier than the simulation clock, so before the first close
        /// any clear is accepted at once.
        /// </summary>
        private DateTime shouldBeClosedHysteresis = DateTime.MinValue;
        //
        // From Schematic
        //
        private bool occupiedByTrain;
        private RRCrossingGroup group;

        //
        // Approaching train
        //
        private Direction approachingTrainDirection;
        private ConsistQueue approachingTrainQueue;
        /// <summary>
        /// Seconds a ShouldBeClosed request holds before a clear can take effect.
        /// </summary>
        private int CLOSED_HYSTERESIS = 3;

        //
        // Departing train
        //
        private Direction departingDirection;
        /// <summary>
        /// double.MinValue is the "no departing train" sentinel, restored whenever the track is
        /// vacated.
        /// </summary>
        private double departingDistance = double.MinValue;

		public string ID {
			get { return id; }
			set { id = value; }
		}

        public string Description {
            get { return group.StreetName; }
        }

        public Track Track {
            get { return track; }
            set { track = value; }
        }

		public bool DontCloseAutomatically {
			get { return dontCloseAutomatically; }
			set { 
                dontCloseAutomatically = value;
                // Needs Group to be set, as do the other setters that refresh the UI.
                Group.UpdateUI();
            }
		}

		public bool CloseAndLockRequestByRoute {
			get { return closeAndLockRequestByRoute; }
			set { closeAndLockRequestByRoute = value; }
		}

		public bool RouteLocked {
			get { return routeLocked; }
			set { 
				// Side effects run only on an actual change. Trace: a close request sets the
				// backup flag; locking clears that backup but keeps closeRequested; a later unlock
				// then finds closeRequested without backup and drops it.
				if (routeLocked != value) {
					routeLocked = value;
					Group.UpdateUI();
					if (CloseRequested && !backUpCloseRequested) {
						CloseRequested = false;
					}
					if (value) {
						if (backUpCloseRequested) {
							backUpCloseRequested = false;
						}
					}
				}
			}
		}

		public bool CloseRequested {
			get { return closeRequested; }
			set { 
				// Setting true also raises the backup flag, while setting false leaves it as it
				// is.
				if (closeRequested != value) {
					closeRequested = value;
					Group.UpdateUI();
					if (closeRequested) {
                        backUpCloseRequested = true;
					}
				}
			}
		}

        public int DistanceFromTrackLeft {
            get { return distanceFromTrackLeft; }
            set { distanceFromTrackLeft = value; }
        }

	    public int DistanceFromTrackRight {
	        get {
	            // Example: a 500-long track with the crossing 120 from the left gives 380; with no
	            // track it reports 0.
	            if (this.Track != null)
	                return this.Track.Length - this.DistanceFromTrackLeft;
	            else
	                return 0;
	        }
	    }

	    public DateTime ShouldBeClosedHysteresis {
            get { return shouldBeClosedHysteresis; }
            set { shouldBeClosedHysteresis = value; }
        }

        public bool ShouldBeClosed {
            get { return shouldBeClosed; }
            set {
                bool old = shouldBeClosed;
                if (value) {
                    // Every true assignment pushes the deadline to now plus 3 s, even when already
                    // closed.
                    ShouldBeClosedHysteresis = simulation.timer.Now.AddSeconds(CLOSED_HYSTERESIS);
                    shouldBeClosed = value;
                    // On interior or indefinite tracks with a cascade reference, closing also
                    // marks the crossing closed for route.
                    if ((track.TrackType == Track.Type.Interior || track.TrackType == Track.Type.Indefinit) &&
                        (!ShouldBeClosedForRoute && track.HasAnyCascadeReference)) {
                        ShouldBeClosedForRoute = true;
                    }
                } else {
                    // A false assignment before the deadline is ignored: set true at 10:00:00, a
                    // false at 10:00:02 does nothing, one at 10:00:04 applies and also clears
                    // OccupiedByTrain and possibly the route flag.
                    if (ShouldBeClosedHysteresis < simulation.timer.Now) {
                        shouldBeClosed = value;
                        if (!value)
                            OccupiedByTrain = false;
                        if (track.TrackType == Track.Type.Interior || track.TrackType == Track.Type.Indefinit) {
                            if(ShouldBeClosedForRoute) {
                                if (!track.HasAnyCascadeReference || track.AutomaticBlock != null)
                                    ShouldBeClosedForRoute = false;
                            }
                        }
                    }
                }
                // The group UI refreshes only when the effective value changed.
                if (old != shouldBeClosed) {
                    Group.UpdateUI();
                }
            }
        }

        public bool ShouldBeClosedForRoute {
            get { return shouldBeClosedForRoute; }
            set { shouldBeClosedForRoute = value; }
        }
        public bool ShouldBeClosedForRouteFromDarkTerritory {
            get { return shouldBeClosedForRouteFromDarkTerritory; }
            set { shouldBeClosedForRouteFromDarkTerritory = value; }
        }

        public bool OccupiedByTrain {
            get { return occupiedByTrain; }
            set {
                bool old = occupiedByTrain;
                occupiedByTrain = value;
                if (old != value) {
                    // Only real changes notify the group about occupation.
                    group.NotifyOccupation();
                }
            }
        }

        ///
        /// Group delegation
        /// 

        internal RRCrossingGroup Group {
            get { return group; }
            set { group = value; }
        }

        /// <summary>
        /// Handlers are stored on the group's event, so they fire for the group as a whole rather
        /// than for this crossing alone.
        /// </summary>
        public event RRCrossingGroupModeChange modeChange {
            add { Group.modeChange += value; }
            remove { Group.modeChange -= value; }
        }

        public RRCrossingGroup.RRCrossingMode Status
        {
            get { return Group.Status; }
        }

        public RRCrossingGroup.RRCrossingAlarm AlarmStatus
        {
            get { return Group.AlarmStatus; }
        }

        public bool IsSafeForRoute
        {
            get { return this.group.IsSafeForRoute; }
        }

        public bool IsDown
        {
            get { return group.IsDown; }
        }

        public bool IsSafeVisually
        {
            get { return this.group.IsSafeVisually; }
        }

	    public Direction ApproachingTrainDirection
	    {
            get { return approachingTrainDirection; }
	        private set { approachingTrainDirection = value; }
	    }
        private ConsistQueue ApproachingTrainQueue
        {
            get { return approachingTrainQueue; }
            set { approachingTrainQueue = value; }
        }

        public double DepartingDistance
        {
            get { return departingDistance; }
            private set { departingDistance = value; }
        }
        public Direction DepartingDirection
        {
            get { return departingDirection; }
            private set { departingDirection = value; }
        }

        public RRCrossing(string id, Sim simulation, Track track, int distanceFromLeft, RRCrossingGroup group)
		{
            this.simulation = simulation;
			this.ID = id;
            this.Track = track;
            this.DistanceFromTrackLeft = distanceFromLeft;
            this.Group = group;

            if (this.Track != null) {
                // These handlers stay attached until Unload removes them.
                this.Track.OnDeoccupy += new OnTrackOccupy(Track_OnDeoccupy);
                this.Track.OnOccupy += new OnTrackOccupy(Track_OnOccupy);
            } else {
                // Construction carries on with a null Track after the message box.
                MessageBox.Show("RRCrossing without a track!! RRCrossing ID# " + id);
            }
		}

        void Track_OnOccupy(object sender, EventArgs e) {
            // Only interior tracks close the crossing as soon as a train enters.
            if (this.Track.TrackType == Track.Type.Interior) {
                Close();
            }
        }

        void Track_OnDeoccupy(object sender, EventArgs e) {
            // Vacating the track resets the departing sentinel and lets the group decide whether
            // to reopen.
            DepartingDistance = double.MinValue;
            this.TryOpen();
        }

        //
        // To be used in the debugger
        //
        public override string ToString()
        {
            return this.id + " {" + this.Description + "}";
        }
        internal void Unload()
        {
            this.Track.OnDeoccupy -= Track_OnDeoccupy;
            this.Track.OnOccupy -= Track_OnOccupy;
        }

        internal void Close()
        {
            Group.Close();
        }

        internal void TryOpen()
        {
            Group.TryOpen();
        }

        internal void NotifyApproachingTrainV2(double timeFromCrossing, string trainGuid)
	    {
            // Closes only when the train arrives sooner than closing time plus secure time: with
            // 20 s and 5 s, a train 22 s away triggers closure and one 30 s away does not.
            if (Group.RealClosingTimeDuration + Group.SecureTime > timeFromCrossing) {
                if (!DontCloseAutomatically) {
                    if (!TrainsThatRequestedClosure.Contains(trainGuid))
                    {
                        TrainsThatRequestedClosure.Add(trainGuid);
                    }
                    ShouldBeClosed = true;
                    // Skipping Close while the group is down or already closing keeps a closing
                    // sequence from being started again.
                    if (!Group.IsDown && Group.Status != RRCrossingGroup.RRCrossingMode.Closing) {
                        Close();    
                    }
                    
                }
	        }
	    }

        public bool TrainInAnnounceDist {
            get { return ComputeProximity(); }
        }

        /// <summary>
        /// Returns true when any occupied track in the approaching queue lies before the point
        /// where a train at the queue's top speed would need the full closing time.
        /// </summary>
        private bool ComputeProximity()
        {
            bool result = false;

            if (ApproachingTrainQueue != null && ApproachingTrainQueue.Count > 0)
            {
                 //Get the max speed of the approaching train
                double speed = 0;
                for (int i = 0; i < ApproachingTrainQueue.Count; i++)
                {
                    Track t = ApproachingTrainQueue[i];
                    if (t.MaxSpeed > speed)
                        speed = t.MaxSpeed;
                }
                // Example: 72 km/h becomes 20 m/s, and with a 25 s closing time the outer point
                // lies 500 m out.
                speed /= 3.6; //Convert to m/s

                double distanceTime = Group.RealClosingTimeDuration * (double)speed; //Point of outer detector in metres

                //Start computing using the spatial query
                double soFar = 0;
                // Starting negative removes the part of the crossing's own track beyond it: length
                // 500, 120 from the left, moving right gives -380.
                if (ApproachingTrainDirection == Direction.Right)
                {
                    soFar = this.DistanceFromTrackLeft - this.Track.Length;
                }
                else
                {
                    soFar = this.DistanceFromTrackRight - this.Track.Length;
                }



                //BEGIN CLOSURE PART (Signal)
                for (int i = 0; i < ApproachingTrainQueue.Count; i++)
                {
                    Track t = ApproachingTrainQueue[i];

                    // Occupancy is tested before the distance check, so the track that crosses the
                    // limit still counts.
                    if (t.Occupied)
                        result = true;

                    soFar += t.Length;
                    //if within distance
                    if (soFar > distanceTime)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Queue tracks are saved by Description; with a null list the record is built but kept
        /// nowhere.
        /// </summary>
        internal void Save(List<SimLoadSave.CrossingData> list)
        {
            SimLoadSave.CrossingData cd = new SimLoadSave.CrossingData();
            cd.ID = this.ID;
            cd.ApproachingTrainDirection = (int)this.approachingTrainDirection;
            cd.DepartingDirection = (int)this.departingDirection;
            cd.DepartingDistance = this.departingDistance;
            cd.OccupiedByTrain = this.OccupiedByTrain;

            cd.shouldBeClosedHysteresis = shouldBeClosedHysteresis;
            cd.shouldBeClosed = shouldBeClosed;
            cd.shouldBeClosedForRoute = shouldBeClosedForRoute;

            cd.CloseRequested = CloseRequested;
            cd.RouteLocked = RouteLocked;
            cd.DontCloseAutomatically = DontCloseAutomatically;
            cd.CloseAndLockRequestByRoute = CloseAndLockRequestByRoute;
            cd.TrainsThatRequestedClosure = new List<string>(TrainsThatRequestedClosure);
            cd.backUpCloseRequested = backUpCloseRequested;

            cd.ApproachingTrainQueue = new List<string>();
            cd.shouldBeClosedForRouteFromDarkTerritory = shouldBeClosedForRouteFromDarkTerritory;
            if (ApproachingTrainQueue != null)
            {
                for (int i = 0; i < ApproachingTrainQueue.Count; i++)
                {
                    cd.ApproachingTrainQueue.Add(ApproachingTrainQueue[i].Description);
                }
            }
            if (list != null)
                list.Add(cd);
        }
        /// <summary>
        /// The closure fields are written directly to bypass the hysteresis setter, while the flags
        /// below go through setters that refresh the UI; backUpCloseRequested is restored after
        /// them so the saved value replaces whatever those setters changed.
        /// </summary>
        internal void Load(SimLoadSave.CrossingData cd)
        {
            this.approachingTrainDirection = (Direction)cd.ApproachingTrainDirection;
            this.departingDirection = (Direction)cd.DepartingDirection;
            this.departingDistance = cd.DepartingDistance;
            this.OccupiedByTrain = cd.OccupiedByTrain;

            this.shouldBeClosedHysteresis = cd.shouldBeClosedHysteresis;
            this.shouldBeClosed = cd.shouldBeClosed;
            this.shouldBeClosedForRoute = cd.shouldBeClosedForRoute;

            this.CloseRequested = cd.CloseRequested;
            this.RouteLocked = cd.RouteLocked;
            this.DontCloseAutomatically = cd.DontCloseAutomatically;
            this.CloseAndLockRequestByRoute = cd.CloseAndLockRequestByRoute;
            this.backUpCloseRequested = cd.backUpCloseRequested;

            TrainsThatRequestedClosure.Clear();
            TrainsThatRequestedClosure.AddRange(cd.TrainsThatRequestedClosure);
            ShouldBeClosedForRouteFromDarkTerritory = cd.shouldBeClosedForRouteFromDarkTerritory;
            // An empty saved queue leaves any existing queue untouched; tracks are looked up again
            // by description.
            if (cd.ApproachingTrainQueue.Count > 0)
            {
                ApproachingTrainQueue = new ConsistQueue();
                foreach (string tn in cd.ApproachingTrainQueue) {
                    ApproachingTrainQueue.Enqueue(simulation.TrackByDescription(tn));
                }
            }
        }
        /// <summary>
        /// Picks the crossing closest to the end a train enters from in that direction, keeping the
        /// first on ties, or null when the track has none.
        /// </summary>
        internal static RRCrossing Nearest(Vehicles.Direction direction, Track track)
        {
            RRCrossing result = null;
            double dist = double.MaxValue;

            foreach (RRCrossing rrc in track.Crossings) {
                if(rrc.Distance(direction) < dist){
                    dist = rrc.Distance(direction);
                    result = rrc;
                }
            }
            return result;
        }

        internal int Distance(Vehicles.Direction direction)
        {
            if (direction == Vehicles.Direction.Right) {
                return this.DistanceFromTrackLeft;
            } else {
                return this.DistanceFromTrackRight;
            }
        }

        /// <summary>
        /// Travel time is summed in seconds as metres times 3.6 over km/h. Example: 200 m ahead at
        /// 72 km/h gives 10 s; a next-track crossing 300 m in at 54 km/h adds 20 s, so 30 s, and a
        /// 35 s closing time adds that crossing.
        /// </summary>
        internal static bool TrainInAnnounceDistance(ConsistQueue queue, Consist train, ref List<RRCrossing> crossingsToClose)
        {
            bool result = false;

            ConsistQueue squeue = train.StandardTraversal();

            //Merge with the train route if it exists
            squeue = ConsistQueue.Merge(squeue, queue);

            if (squeue.Count > 0) {
                //Start computing using the spatial query
                double soFar = train.DistanceInFront * 3.6 / train.On.Last.MaxSpeed;

                // Index 0 is skipped because the starting time already covers the distance in
                // front of the train; only each track's nearest crossing is checked.
                for (int i = 1; i < squeue.Count; i++) {
                    RRCrossing rrc = RRCrossing.Nearest(train.CurrentDirection, squeue[i]);

                    if (rrc != null) {
                        double dist = rrc.Distance(train.CurrentDirection);
                        soFar += (dist * 3.6 / squeue[i].MaxSpeed);


                        if (rrc.Group.RealClosingTimeDuration >= soFar) {
                            result = true;
                            crossingsToClose.Add(rrc);
                        }
                        //Compute the remainder
                        soFar += ((squeue[i].Length - dist) * 3.6 / squeue[i].MaxSpeed);
                    } else {
                        //Add the length of the track
                        soFar += (squeue[i].Length * 3.6 / squeue[i].MaxSpeed);
                    }
                }
            }
            return result;
        }

        internal void CancelApproachingTrain()
        {
            // Flushing keeps the queue object, so Save still writes it, just empty.
            if (ApproachingTrainQueue != null)
                ApproachingTrainQueue.Flush();
        }

        public void UpdateMP()
        {
            simulation.Multiplayer.UpdateSimObj(GetMPState());
        }

        internal MPRRCrossing GetMPState()
        {
            // Reduces the closure list to a flag saying whether any train has requested closure.
            return new MPRRCrossing()
                        {Name = ID,
                        CloseRequested= CloseRequested,
                        DontCloseAutomatically= DontCloseAutomatically,
                        GroupDefective= Group.Defective,
                        GroupIsClosing= Group.IsClosing,
                        GroupKeepClosed= Group.KeepClosed,
                        RouteLocked= RouteLocked,
                        ShouldBeClosed= ShouldBeClosed,
                        CloseAndLockRequestByRoute= CloseAndLockRequestByRoute,
                        TrainsHaveRequestedClosure= (TrainsThatRequestedClosure.Count > 0),
                        };
        }
	}
}
