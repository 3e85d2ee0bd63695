/*
 * Works out which tracks a block signal protects by walking the route network from the signal's
 * own entry in its facing direction. The walk stops at the next signal facing the same way, or at
 * a despawn point. The list is built lazily on the first read of BlockSignalTracks, which then
 * subscribes to occupation, cascade and level-crossing events on those tracks. Every such event
 * reruns UpdateState. UpdateState drops the aspect to Normal when the block is obstructed, and
 * clears it to Proceed once the start track's cascade matches the signal direction.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using Common.Debug;
using Common.Helpers;
using RenviRen.UI;
using RenviRen.Interlocking;
using RenviRen.Interlocking.RouteSearching;
using RenviRen.Infrastructure.Crossings;


namespace RenviRen.Infrastructure
{
    public class BlockSignal : Signal
    {
        private List<Track> blockSignalTracks;
        /// <summary>
        /// The first read builds the list, sets FirstTrack and subscribes to the tracks' events.
        /// Later reads return the stored list even when it is empty. Assigning through the setter
        /// neither subscribes nor updates FirstTrack.
        /// </summary>
        public List<Track> BlockSignalTracks
        {
            get
            {
                if (blockSignalTracks == null)
                {
                    blockSignalTracks = FindBlockTracks();
                    if (blockSignalTracks.Count > 0)
                    {
                        FirstTrack = blockSignalTracks[0];
                    }
                    SubscribeToEvents();
                }
                return blockSignalTracks;
            }
            set
            {
                blockSignalTracks = value;
            }
        }

        public BlockSignal(
            int number, //signal number
            System.Drawing.Point location, //location of the signal on the SimView
            SignalType type, //type of the signal
            string description, //track description of the home signal
            int visibleAt, //minimal distance at which signal is visible in simulator
            Direction signaldirection, //direction in which traffic handled (the signal is facing)
            ResourceManager rm, // Needed for GUI text, inc tooltips
            XMLTree soundTree,
            int maxSpeed)
            : base(number, location, type, false, false, false, description, DangerLabel.OrientationType.AnyVert, visibleAt,
                false, rm, soundTree, maxSpeed, 0, 1000, 120, 120, false, false)
        {
        }

        public List<Track> FindBlockTracks()
        {
            List<Track> result = new List<Track>();
            try
            {
                // The signal's network entry is keyed as "S" plus its description. If there is no
                // such entry, the block is left with no tracks.
                RouteNetworkItem bsignal = simulation.routeList.network.Get("S" + this.Description);
                if (bsignal == null)
                {
                    return result;
                }
                List<Track> tmp = new List<Track>();
                // Counts the network steps taken. Once the count passes 25, an exception ends the
                // walk; it is caught below, so the signal gets an empty block.
                int ne = 0;
                string next = simulation.routeList.network.Next(bsignal.Code, this.SignalDirection);
                string nextType;
                Track t;
                Signal s;
                while (next != String.Empty)
                {
                    ne++;
                    if (ne > 25)
                    {
                        throw new Exception("Could not find next signal after automatic signal (" + Description + ")");
                    }
                    // The first character of the code selects the handling. S codes are signals, T
                    // codes are tracks and W codes are switches; E codes are stepped over.
                    // Anything else is accepted only if it is exactly DESPAWN.
                    nextType = next.Substring(0, 1);
                    switch (nextType)
                    {
                        case "S":
                            s = simulation.SignalByName(next.Substring(1));
                            if (s == null)
                            {
                                throw new Exception("Signal '" + next + "' not found after automatic signal (" + Description + ")");
                            }
                            // A signal facing against this one does not end the block; the walk
                            // steps past it.
                            if (s.SignalDirection != this.SignalDirection)
                            {
		                        next = simulation.routeList.network.Next(next, this.SignalDirection);
		                        continue;
                            }

                            // A signal facing the same way ends the block. Its first track is also
                            // included when that track is between 200 and 400 long and has no
                            // signal in this direction. For example, a length of 250 is added, but
                            // 400 is not.
                            if((s.FirstTrack != null) && (s.FirstTrack.Length >= 200) && (s.FirstTrack.Length < 400))
							{
								if (s.FirstTrack.Signal(this.SignalDirection) == null)
								{
									tmp.Add(s.FirstTrack);
								}
							}
                            // Collected tracks move into result only here or at DESPAWN. Any
                            // exception thrown earlier in the walk therefore leaves result empty.
                            result.AddRange(tmp);
                            next = string.Empty;
                            break;

                    case "E":
                            next = simulation.routeList.network.Next(next, this.SignalDirection);
                            continue;

                        case "T":
                            t = simulation.TrackByDescription(next.Substring(1));
                            if (t == null)
                            {
                                throw new Exception("Track '" + next + "' not found after automatic signal (" + Description + ")");
                            }
                            tmp.Add(t);
                            next = simulation.routeList.network.Next(next, this.SignalDirection);
                            continue;

                        case "W":
                            throw new Exception("Switch '" + next + "' encountered after automatic signal (" + Description + ")");

                        default:
                            // A despawn point closes the block with the tracks gathered so far,
                            // just as a same-direction signal does.
                            if (next == "DESPAWN")
                            {
                                result.AddRange(tmp);
                                next = string.Empty;
                            }
                            else
                            {
                                throw new Exception("I would not expect to find '" + next + "' after an automatic signal (" + Description + ")");
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // A configuration error leaves the block empty; it is reported on the debug console.
                if (simulation.Console != null)
                {
                    simulation.Console.Write(e.Message, Severity.SEVERE);
                }
            }

            // FirstTrack is set from the computed list, so calling this method directly also
            // updates it.
            if (result.Count > 0)
            {
                this.FirstTrack = result[0];
            }
		    
            return result;
        }

        public void SubscribeToEvents()
        {
            if (blockSignalTracks != null)
            {
                foreach (Track t in BlockSignalTracks)
                {
                    // Occupation, cascade and crossing-group mode changes on every block track all
                    // lead to the same UpdateState evaluation.
                    t.OnDeoccupy += new OnTrackOccupy(BlockTrackDeoccupy);
                    t.OnOccupy += new OnTrackOccupy(BlockTrackOccupy);
                    t.onCascadeChange += new OnCascadeChange(BlockTrackCascadeChange);
                    if (t.Crossings.Count > 0)
                    {
                        foreach (RRCrossing c in t.Crossings)
                        {
                            c.Group.modeChange += new RRCrossingGroupModeChange(BlockCrossingChange);
                        }
                    }
                }
	            // The start track's cascade is watched as well, because clearing the signal
	            // depends on its cascade direction.
	            if (StartTrack != null)
	            {
		            StartTrack.onCascadeChange += new OnCascadeChange(BlockTrackCascadeChange);
	            }
	            // Evaluates once straight after subscribing, so the aspect matches the current
	            // track state without waiting for an event.
	            UpdateState();
            }
        }

        void BlockCrossingChange(RRCrossingGroup crossingGroup)
        {
            UpdateState();
        }

        void BlockTrackCascadeChange(Track track, CascadeEventArgs args)
        {
            UpdateState();
        }

        void BlockTrackOccupy(object sender, EventArgs e)
        {
            UpdateState();
        }

        void BlockTrackDeoccupy(object sender, EventArgs e)
        {
            UpdateState();
        }

        /// <summary>
        /// Checks if there are any train on the way and sets the BlockSignal's state
        /// accordingly
        /// </summary>
        private void UpdateState()
        {
            // Any one of the four conditions is enough to hold the signal at Normal.
            bool needsToStop = false;
            if (AnyTracksOccupied)
            {
                needsToStop = true;
            }
            if (AnyCrossingProblems)
            {
                needsToStop = true;
            }
            if (AnyCascadeInOppositeDirection)
            {
                needsToStop = true;
            }
			if (this.ManualLocked)
			{
				needsToStop = true;
			}
            if (needsToStop)
            {
                // The aspect is dropped and the train number moved only when the signal currently
                // shows proceed. A signal already at stop is left unchanged here.
                if (IsProceed)
                {
                    SignalAspect = VisualAspect.Normal;
					if (StartTrack != null)
					{
						PullTrainNumber();

						PushTrainNumber(BlockSignalTracks[BlockSignalTracks.Count - 1]);	//default position of train number is last track in block

						// Searches backwards from the last block track for a main signal facing
						// the same way. If one is found and the start track's block is cascaded in
						// this direction, the start track's train number moves to that signal's
						// track.
						for (int i = BlockSignalTracks.Count - 1; i >= 0; i-- )	//search for a main signal in approach
						{
							Track NextTrack = BlockSignalTracks[i];
							Signal nextSignal = NextTrack.Signal(SignalDirection);
							if ((nextSignal != null) && (nextSignal.isMainSignal))
							{
								//"approach control" rule, the train number belongs to the first block after the first main signal
								if (this.SignalDirection == StartTrack.AutomaticBlock.DirectionFlagByCascade
									&& !string.IsNullOrEmpty(StartTrack.UI_Train_ID))
								{
									NextTrack.UI_Train_ID = StartTrack.UI_Train_ID;	//move the train number
									StartTrack.UI_Train_ID = string.Empty;
								}
								break;
							}
						}
                        // Special case for spawnblocks
                        if ((!string.IsNullOrEmpty(StartTrack.UI_Train_ID)) && (this.SignalDirection == StartTrack.AutomaticBlock.DirectionFlagByCascade))
                        {
                            this.BlockSignalTracks[BlockSignalTracks.Count - 1].UI_Train_ID = StartTrack.UI_Train_ID;
                            StartTrack.UI_Train_ID = string.Empty;
                        }
                    }
                }
            }
            else
            {
                if (IsStop)
                {
                    bool allowProceed = true;

                    // Clearing requires the start track to be cascaded in the signal's own
                    // direction. For example, a right-facing signal whose start track is Neutral
                    // stays at stop.
                    if (StartTrack.CascadeDirection != SignalDirection)
                        allowProceed = false;

                    if (allowProceed)
                        SignalAspect = VisualAspect.Proceed;
                }
            }
            // The tile panel is refreshed after every evaluation, whether or not the aspect
            // changed.
            UpdateTilePanel();
        }

        /// <summary>
        /// Neutral cascades are ignored; only a track cascaded the other way counts against the
        /// signal.
        /// </summary>
        private bool AnyCascadeInOppositeDirection
        {
            get
            {
                bool result = false;
                foreach (Track blockTrack in BlockSignalTracks)
                {
                    if (blockTrack.CascadeDirection != Direction.Neutral &&
                        blockTrack.CascadeDirection != SignalDirection)
                    {
                        result = true;
                        break;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Builds a route one track at a time, so each crossing is checked against the tracks added
        /// up to and including its own. A crossing that does not close automatically is always a
        /// problem. A failed check on an unlocked crossing while the signal is at stop sets a flag,
        /// and the full route is then rechecked with true.
        /// </summary>
        private bool AnyCrossingProblems
        {
            get
            {
                bool result = false;
                bool foundRouteLockedCrossing = false;
                Route CrossingRoute = new Route();
                CrossingRoute.StartSignal = this;
                foreach (Track blockTrack in BlockSignalTracks)
                {
                    CrossingRoute.AddTrack(blockTrack);
                    foreach (RRCrossing crossing in blockTrack.Crossings)
                    {
                        if (crossing.DontCloseAutomatically)
                        {
                            result = true;
                        }

                        if (!crossing.RouteLocked)
                        {
                            if (!Interlocking.Interlocking.CrossingsOKForRoute(CrossingRoute, simulation, false))
                            {
                                if (this.IsStop)
                                {
                                    foundRouteLockedCrossing = true;
                                }
                            }
                        }
                    }
                }

                if (foundRouteLockedCrossing)
                {
                    if (!Interlocking.Interlocking.CrossingsOKForRoute(CrossingRoute, simulation, true))
                    {
                        result = true;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// True when any of the block's tracks are occupied
        /// </summary>
        private bool AnyTracksOccupied
        {
            // Scanning stops at the first occupied track. If that track has no cascade and
            // automatic permissive signals on both sides, reading this property cascades it both
            // left and right. A manual lock on any track scanned before that point also returns
            // true.
            get
            {
                bool result = false;
                foreach (Track blockTrack in BlockSignalTracks)
                {
                    if (blockTrack.Occupied)
                    {
						result = true;
						if ((blockTrack.CascadeDirection == Direction.Neutral) && (blockTrack.LeftSignal != null) && blockTrack.LeftSignal.IsAutomaticPermissive
						  && (blockTrack.RightSignal != null) && blockTrack.RightSignal.IsAutomaticPermissive)
						{
							Interlocking.Interlocking.CascadeForBlock(blockTrack.simulation, blockTrack, Direction.Left);
							Interlocking.Interlocking.CascadeForBlock(blockTrack.simulation, blockTrack, Direction.Right);
						}
						break;
                    }
					if (blockTrack.ManualLock)
					{
						result = true;
					}
                }
                return result;
            }
        }

    }
}
