using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using RenviRen.TimeTable;
using RenviRen.Serialization;
using RenviRen.Interlocking;

namespace RenviRen.Infrastructure
{
    [System.Diagnostics.DebuggerDisplay("{FriendlyName} ({Abbr}) Dir: {DirectionFlag}")]
    public class AutomaticBlock
    {
        private const int MAX_AUTOMATICBLOCK_SIZE = 50;
        private Simulation.Sim simulation = null;
        private Direction directionFlag = Direction.Neutral;
        private System.DateTime timeToSetDirection = DateTime.MinValue;
        private string lastVisitedTrain;
        private string trainToReceiveFromNeighbour;
        private string trainToSendToNeighbour;
        private string trainBeingOfferedToNeighbour;
        private string trainBeingOfferedByNeighbour;
        public ReadOnlyCollection<Track> Tracks { get; private set;}
        public string FriendlyName { get; private set; }
        public string Abbr { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Both events start with an empty handler, so raising them never needs a null check.
        /// </summary>
        public event DirectionFlagChanged onDirectionFlagChanged = new DirectionFlagChanged((a) => { });
        public event OfferedTrainChanged onOfferedTrain = new OfferedTrainChanged((a) => { });
        /// <summary>
        /// Location of the white occupation Light.
        /// </summary>
        public System.Drawing.Point LightLocationOccupation { get; set; }
        /// <summary>
        /// Location of the red left-pointing arrow.
        /// </summary>
        public System.Drawing.Point LightLocationLeft { get; set; }
        /// <summary>
        /// Location of the red right-pointing arrow.
        /// </summary>
        public System.Drawing.Point LightLocationRight { get; set; }
        /// <summary>
        /// Indicates whether a train coming out of this block should stop for passing signal authorization.
        /// </summary>
        public bool CallForAuthorization { get; private set; }
        /// <summary>
        /// Indicates whether the leftmost track should set the block direction to left when occupied, or the
        /// rightmost track should set the block direction to right when occupied. Only the lights lit by the
        /// 'primary' flipper track will appear lit.
        /// </summary>
        public bool IsAutoFlipper { get; private set;}
        /// <summary>
        /// Indicates whether the leftmost or rightmost track should restore the block direction to its
        /// default when it is deoccupied.
        /// </summary>
        public bool IsBackFlipper { get; private set;}

        public bool IsFullBlockOccupied
        {
            get
            {
                bool result = false;
                foreach (Track track in Tracks)
                {
                    if (track.Occupied)
                    {
                        result = true;
                        break;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Indicates whether the automatic block occupancy should be shown as lit.
        /// </summary>
        public bool IsOccLightLit
        {
            get
            {
                bool result = false;
                for (int i = 0; i < Tracks.Count; i++)
                {
                    Track track = Tracks[i];
                    // The end tracks count towards the occupancy light only when they are spawn
                    // points; other end tracks belong to the block but never light it.
                    if (i == 0 || i == this.Tracks.Count - 1)
                    {
                        if (track.TrackType == Infrastructure.Track.Type.SpawnPoint && track.Occupied)
                        {
                            result = true;
                            break;
                        }
                    }
                    else
                    {
                        if (track.Occupied)
                        {
                            result = true;
                            break;
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Gets and sets the permissible train direction in this block.
        /// </summary>
        public Direction DirectionFlag
        {
            get
            {
                return this.directionFlag;
            }
            set
            {
                if (value != directionFlag)
                {
                    directionFlag = value;
                    onDirectionFlagChanged(this);
                }
            }
        }

        /// <summary>
        /// Indicate which direction this automaticblock has been set to, due to either accepting or offering an incoming train.
        /// This state is stored in an individual track in the 'cascade' state and doesn't involve the block as a whole,
        /// but other automatic blocks (specifically those in future timetable locations) may collect and use this information.
        /// </summary>
        public Direction DirectionFlagByCascade
        {
            get
            {
                // The first track with a cascade direction decides; if tracks hold different
                // cascade directions, the later ones are ignored.
                Direction result = Direction.Neutral;
                foreach (Track track in Tracks)
                {
                    if (track.CascadeDirection != Direction.Neutral)
                    {
                        result = track.CascadeDirection;
                        break;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Stores the direction of this automaticblock out of its 'quiet' state, ie with no trains about.
        /// </summary>
        public Direction DefaultDirection { get; private set; }
        
        /// <summary>
        /// Indicates whether any of the tracks in this automaticblock are connected to a spawn point.
        /// </summary>
        public bool IsNeighbourConnected
        {
            get
            {
                bool result = false;
                foreach (Track track in this.Tracks)
                {
                    if (track.TrackType == Track.Type.SpawnPoint)
                    {
                        result = true;
                        break;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Indicates which direction a spawn point connected to one of the tracks in this automaticblock provides trains.
        /// </summary>
        public Direction SpawnDirection
        {
            get
            {
                Direction result = Direction.Neutral;
                foreach (Track track in this.Tracks)
                {
                    if (track.TrackType == Track.Type.SpawnPoint)
                    {
                        result = track.SpawnDirection;
                        break;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Indicates whether any of the tracks in this automaticblock are occupied or have had their direction set.
        /// </summary>
        public bool IsDirectionLocked
        {
            get
            {
                bool result = false;
                foreach (Infrastructure.Track track in Tracks)
                {
                    if ((track.CascadeDirection != Direction.Neutral) || (track.Occupied))
                    {
                        result = true;
                        break;
                    }
                }
                return result;
            }
        }

		/// <summary>
		/// Indicates whether a train could spawn into the first track of this automaticblock
		/// </summary>
		/// <param name="SpawnTrack"></param>
		/// <returns></returns>
		public bool IsSpawningIntoFirstBlockPossible(Infrastructure.Track SpawnTrack)
		{
			bool result = true;
			result = Track.CanSpawnIntoFirstBlock(SpawnTrack, simulation.network);
			return result;
		}

        /// <summary>
        /// Indicates whether this automaticblock is locked in both directions.
        /// </summary>
        public bool BothDirectionsLocked
        {
            get
            {
                bool result = false;
                Direction currentDirection = DirectionFlag;
                foreach (Track track in Tracks)
                {
                    // A cascade that differs from the block's own direction means traffic is held
                    // both ways.
                    if ((track.CascadeDirection != Direction.Neutral) && (track.CascadeDirection != currentDirection))
                    {
                        result = true;
                        break;
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// Indicates the earliest time the automaticblock will attempt to offer a held train.
        /// </summary>
        public DateTime TimeOfNextOffer = DateTime.MinValue;

        /// <summary>
        /// Indicates the earliest time the automaticblock will attempt to accept a previously offered train.
        /// </summary>
        public DateTime TimeOfNextAccept = DateTime.MaxValue;

		public AutomaticBlock(string description, string friendlyName, string abbr, Direction directionFlag, List<Track> tracks, Point occupationLight, Point leftLight, Point rightLight, bool CallForAuth, bool autoFlipper, bool backFlipper, Simulation.Sim simulation)
        {
            this.simulation = simulation;
            FriendlyName = friendlyName;
            Abbr = abbr;
            Description = description;
            DirectionFlag = directionFlag;
            DefaultDirection = directionFlag;
            LightLocationLeft = leftLight;
            LightLocationOccupation = occupationLight;
            LightLocationRight = rightLight;
            CallForAuthorization = CallForAuth;
            IsAutoFlipper = autoFlipper;
            IsBackFlipper = backFlipper;
            // Each track is told its owning block and wired to its events here, so a track shared
            // by two blocks keeps only the last owner.
            Tracks = new ReadOnlyCollection<Track>(tracks);
            foreach (Track track in Tracks)
            {
                track.AutomaticBlock = this;
                track.OnDeoccupy += new OnTrackOccupy(TrackDeoccupy);
                track.OnOccupy += new OnTrackOccupy(t_OnOccupy);
            }
        }

        void t_OnOccupy(object sender, EventArgs e)
        {
            onOfferedTrain(this);
        }

        /// <summary>
        /// Generates the Track list for a new AutomaticBlock (used when loading data at runtime).
        /// </summary>
        /// <param name="simulation">The simulation.</param>
        /// <param name="left">The leftmost Track in this AutomaticBlock.</param>
        /// <param name="right">The rightmost Track in this AutomaticBlock</param>
        /// <returns></returns>
        public static List<Track> ComputeTracks(Simulation.Sim simulation, Track left, Track right)
        {
            List<Track> Tracks = new List<Track>();
            Interlocking.RouteSearching.RouteNetwork network = simulation.network;
            Track currTrack = left;
            bool ListCompleted = false;
            // The walk goes rightwards from left and stops after 50 tracks at most, so a loop or a
            // wrong right end cannot run forever; the Contains check keeps a revisited track out
            // of the list twice.
            for (int i = 0; i < MAX_AUTOMATICBLOCK_SIZE; i++)
            {
                if ((currTrack != null) && (!Tracks.Contains(currTrack)))
                {
                    Tracks.Add(currTrack);
                }
                if (currTrack == right)
                {
                     ListCompleted = true;
                     break;
                }
                else if (currTrack == null)
                {
                    break;
                }
                currTrack = Interlocking.RouteList.GetNextTrack(currTrack, Direction.Right, network);
            }
            // Reaching a null track or hitting the 50-track cap without meeting right throws, so a
            // block is never built from a partial list.
            if (!ListCompleted)
            {
                string message = string.Format("Track {0} unreachable from {1}.", right, left);
                throw new Exception(message);
            }
            return Tracks;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1}) Dir:{2}", FriendlyName, Abbr, DirectionFlag);
        }

        private System.DateTime TimeToSetDirection
        {
            get
            {
                return timeToSetDirection;
            }
            set
            {
                timeToSetDirection = value;
            }
        }

        internal string LastVisitedTrain
        {
            get
            {
                return lastVisitedTrain;
            }
            set
            {
                lastVisitedTrain = value;
                onOfferedTrain(this);
            }
        }
        internal string TrainToReceiveFromNeighbour
        {
            get
            {
                return trainToReceiveFromNeighbour;
            }
            set
            {
                trainToReceiveFromNeighbour = value;
                TriggerRedraw();
            }
        }

        internal string TrainToSendToNeighbour
        {
            get
            {
                return trainToSendToNeighbour;
            }
            set
            {
                trainToSendToNeighbour = value;
            }
        }

        internal string TrainBeingOfferedToNeighbour
        {
            get
            {
                return trainBeingOfferedToNeighbour;
            }
            set
            {
                trainBeingOfferedToNeighbour = value;
                onOfferedTrain(this);
            }
        }

        internal string TrainBeingOfferedByNeighbour
        {
            get
            {
                return trainBeingOfferedByNeighbour;
            }
            set
            {
                trainBeingOfferedByNeighbour = value;
	            onOfferedTrain(this);
            }
        }

        private void TrackDeoccupy(object sender, EventArgs e)
        {
            // The back flipper restores the default direction only when the whole block is clear;
            // a train still on another track keeps the direction it set.
            if (IsBackFlipper)
            {
	            if (!IsFullBlockOccupied)
				{
					if (DirectionFlag != DefaultDirection)
					{
						DirectionFlag = DefaultDirection;
					}
				}
            }
    
            if (!IsFullBlockOccupied)
            {
                // Once the block is empty, held trains are offered again after a random delay of 5
                // to 10 seconds rather than at once.
                TimeOfNextOffer = simulation.FutureSeconds(5.0, 10.0);
	            if (!String.IsNullOrEmpty(TrainToReceiveFromNeighbour))
	            {
		            string conditionTrain = TrainToReceiveFromNeighbour.Substring(1).Trim();
		            // Offers and acceptances may carry a leading marker character, so the number
		            // is compared both with that character stripped and as stored; either match
		            // means the expected train has passed and the pending receive is cleared.
		            if (conditionTrain == LastVisitedTrain)
		            {
			            TrainToReceiveFromNeighbour = String.Empty;
		            }
		            else if (TrainToReceiveFromNeighbour == LastVisitedTrain)
		            {
			            TrainToReceiveFromNeighbour = String.Empty;
		            }
		            // The direction towards the neighbour is only turned once nothing is still
		            // awaited from it, so an outgoing train never gets the block while an incoming
		            // one is due.
		            if (!String.IsNullOrEmpty(TrainToSendToNeighbour) && String.IsNullOrEmpty(TrainToReceiveFromNeighbour))
		            {
		                DelaySetDirTowardsNeighbour();
		            }
	            }
	            else if (!string.IsNullOrEmpty(TrainToSendToNeighbour))
	            {
		            // As with the receive case, the offered number is matched with and without its
		            // first character against the last train seen in this block.
		            string offerTrain = TrainToSendToNeighbour.Substring(1).Trim(); // cuts off the leading character of the offer string
		            if (offerTrain == LastVisitedTrain)
		            {
			            TrainToSendToNeighbour = String.Empty;
		            }
		            else if (TrainToSendToNeighbour == LastVisitedTrain)
		            {
			            TrainToSendToNeighbour = String.Empty;
		            }
	            }
            }

        }

        /// <summary>
        /// Updates the state of the AutomaticBlock, including any spawn points in it.
        /// </summary>
        public void Update()
        {
            // While the set-direction time lies in the future, each update tries to turn the
            // block; if it is still occupied or locked, the deadline is pushed back by another 4
            // to 8 seconds, so the attempt repeats until it succeeds.
            if (simulation.timer.Now < TimeToSetDirection)
            {
                if (CanSetDirTowardsNeighbour)
	            {
                    // The time is cleared before the direction changes, which stops further
                    // attempts; the block then points away from the spawn point, towards the
                    // neighbour.
                    TimeToSetDirection = DateTime.MinValue;
					DirectionFlag = Vehicles.Consist.Opposite(SpawnDirection);
				}
	            else
	            {
		            DelaySetDirTowardsNeighbour();
	            }
			}

            // The default TimeOfNextAccept is DateTime.MaxValue, so no offer is answered until
            // something sets an acceptance time.
            if (simulation.timer.Now > TimeOfNextAccept)
            {
                if (!string.IsNullOrEmpty(TrainBeingOfferedToNeighbour))
                {
					// This assumes the block contains a spawn track; with none, GetSpawnTrack
					// returns null and the Occupied check would throw.
					Track spawnTrack = GetSpawnTrack();
					// The offer is accepted only if the spawn track is free, a train can enter the
					// first block, and no other send, receive or incoming offer is pending; any
					// one of these refuses it.
					if ((!spawnTrack.Occupied)
						&& (Track.CanSpawnIntoFirstBlock(spawnTrack, simulation.network))
						&& (String.IsNullOrEmpty(TrainToSendToNeighbour))
						&& (String.IsNullOrEmpty(TrainToReceiveFromNeighbour))
						&& (String.IsNullOrEmpty(TrainBeingOfferedByNeighbour)))
                    {
                        // Acceptance moves the train from the offered slot to the send slot and
                        // then schedules the direction change towards the neighbour.
                        TrainToSendToNeighbour = TrainBeingOfferedToNeighbour;
                        TrainBeingOfferedToNeighbour = string.Empty;
                        DelaySetDirTowardsNeighbour();
                    }
                    else	//Refusal sequence
                    {
                        // The number is kept before the offer is cleared, because the refusal
                        // notice needs it after the slot is emptied.
                        string trainNumber = TrainBeingOfferedToNeighbour;
                        TrainBeingOfferedToNeighbour = string.Empty;
                        string dummy = "";
						simulation.znp801Controller.AddRefusalNotification(simulation.timer.Now, trainNumber, dummy, this);
                    }
                }
            }
        }

        private Track GetSpawnTrack()
        {
            Track result = null;
            foreach (Track track in this.Tracks)
            {
                if (track.TrackType == Track.Type.SpawnPoint)
                {
                    result = track;
                    break;
                }
            }
            return result;
        }

        public bool CanSetDirTowardsNeighbour
        {
            get
            {
                // Full occupancy is tested first; the later checks are also true whenever any
                // track is occupied, so together they refuse on any occupancy or any cascade
                // direction.
                bool result = true;
                if (IsFullBlockOccupied)
                {
                    result = false;
                }
                else if (BothDirectionsLocked)
                {
                    result = false;
                }
                else if (IsDirectionLocked)
                {
                    result = false;
                }
                return result;
            }
        }

        internal void DelaySetDirTowardsNeighbour()
        {
            TimeToSetDirection = simulation.FutureSeconds(4.0, 8.0);
        }

        internal void PrepareNeighbourToReceive(string train, string conditionTrain)
        {
            TrainToReceiveFromNeighbour = conditionTrain;
            TrainToSendToNeighbour = train;
        }

        internal void CancelConditionalAcceptance()
        {
            TrainToSendToNeighbour = String.Empty;
        }
        public void Save(SimLoadSave saveObj)
        {
            SimLoadSave.AutomaticBlockData data;
            data = new SimLoadSave.AutomaticBlockData();
            
            data.description = this.Description;
            data.Abbr = Abbr;
            data.TrainToReceiveFromNeighbour = TrainToReceiveFromNeighbour;
            data.TrainToSendToNeighbour = TrainToSendToNeighbour;
            data.TimeToSetDirection = TimeToSetDirection;
            data.DirectionFlag = DirectionFlag;
            data.LastVisitedTrain = LastVisitedTrain;
            saveObj.automaticBlockData.Add(data);
        }
        internal void Load(SimLoadSave.AutomaticBlockData data)
        {
            TrainToReceiveFromNeighbour = data.TrainToReceiveFromNeighbour;
            TrainToSendToNeighbour = data.TrainToSendToNeighbour;
            TimeToSetDirection = data.TimeToSetDirection;
            DirectionFlag = data.DirectionFlag;
            LastVisitedTrain = data.LastVisitedTrain;
        }
        
        internal void TriggerRedraw()
        {
	        onOfferedTrain(this);
        }

		/// <summary>
		/// Returns true if the train to receive matches the steering of this train or its Train_ID
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		public bool TrainToReceiveMatches(TimeTableItem t)
		{
			bool result = false;
			// The timetable item matches either in combined steering format or by bare train id,
			// because the receive slot may hold either form.
			string s = Steering.CombineFormat(t.Steering_ID, t.Train_ID);
			if (TrainToReceiveFromNeighbour == s)
			{
				result = true;
			}
			else if (TrainToReceiveFromNeighbour == t.Train_ID)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Manual command of the console set refusal state
		/// </summary>
		public void ResetTrainToReceive()
		{
			// The incoming offer is cleared as well as the expected train, so the refusal also
			// drops an offer that has not yet been accepted.
			TrainToReceiveFromNeighbour = String.Empty;
			TrainBeingOfferedByNeighbour = String.Empty;
		}
    }
}
