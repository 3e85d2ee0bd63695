/*
 * Turns what lies ahead of a consist into driving decisions: it reads signals, sections, foot
 * bridge and stack states, platform and turnaround markers and other consists ahead, and converts
 * them into target speeds, stop distances and yes/no states exposed as properties. Several lookups
 * walk FullTraversal starting at the head track's index in On, in CurrentDirection, so they share
 * one notion of what is ahead. The markers list is shared state: AddPlatformMarker and
 * PreComputeTurnAround add to it, and RemoveMarker takes entries out. SignalSeenAndRecorded fills
 * the profile, and TrackClearUntil reads it after ComputeLookAhead. DistanceToNextSignal sets
 * HasPassedSignal, which reads NextSignalTargetSpeed to set the yellow flag; the rest covers
 * removal from the simulation, spawn speed and random defects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Common.Debug;
using RenviRen.GamePlay;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Platforms;
using RenviRen.Interlocking;
using RenviRen.MovementOrders;
using RenviRen.Prespawning;



namespace RenviRen.Vehicles
{
    public partial class Consist
    {
        #region properties

        /// <summary>The current targetspeed that next signal is on.</summary>
        ///  <value>The target speed.</value>
        [Description("")]
        [Category("Train Control System")]
        public int NextSignalTargetSpeed
        {
            get
            {
                return nextSignalTargetSpeed; 
            }
            set
            {
                // PreviousNextSignalTargetSpeed moves only when the new value differs from the
                // last distinct value kept in backValueOfnextSignalTargetSpeed, or when it still
                // holds -1. Example: stored 60, then set 40, gives previous 60 and current 40.
                // Setting 40 again leaves previous at 60. While previous is -1, even a repeated
                // value copies the current speed into it.
                if (value != this.backValueOfnextSignalTargetSpeed || PreviousNextSignalTargetSpeed == -1)
                {
                    this.PreviousNextSignalTargetSpeed = this.nextSignalTargetSpeed;
                    this.backValueOfnextSignalTargetSpeed = value;
                }
                this.nextSignalTargetSpeed = value;
            }
        }

        #endregion
        
        #region methods

        /// <summary>
        /// Returns false when a consist appears in the look-ahead profile before the given signal,
        /// and true otherwise.
        /// </summary>
        private bool TrackClearUntil(Signal signal)
        {
            // The scan below reads only profile, so the look-ahead is computed first.
            ComputeLookAhead();

            bool retn = true;
            for (int i = 0; i < profile.Count; i++)
            {
                // In each entry the signal test comes before the consist test, so reaching the
                // target signal ends the scan with true even if later entries hold trains. If the
                // signal never appears, the whole profile is scanned and any consist in it gives
                // false.
                if (profile[i].Observed != null && profile[i].Observed is Signal)
                {
                    if ((profile[i].Observed as Signal) == signal)
                    {
                        break;
                    }
                }

                if (profile[i].Observed != null && profile[i].Observed is Consist)
                {
                    retn = false;
                    break;
                }
            }
            return retn;

        }

        

        /// <summary>
        /// Converts the minute bounds to seconds before drawing, so the offset has one-second
        /// resolution. Example: min 2 and max 5 draw between 120 and 300 seconds from
        /// RandomProvider.Next, added to the simulation clock.
        /// </summary>
        private DateTime RandomFutureMinutes(int min, int max)
        {
            return simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(min*60, max*60));
        }
        /// <summary>
        /// Same as the minute variant, but the bounds are used as seconds directly.
        /// </summary>
        private DateTime RandomFutureSeconds(int min, int max)
        {
            return simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(min, max));
        }



        /// <summary>The train learns whether the train is heading the wrong way or not.</summary>
        /// <param name="targetSpeed">The target speed.</param>
        private void StopIfGoingWrongWay(ref double targetSpeed)
        {
            // This only lowers targetSpeed, never raises it. Every nested condition must hold: the
            // train is not set to continue in the wrong direction, both train and perceived signal
            // carry a HeadedTowards value, the train's value is not the literal "***", the signal
            // reports a wrong direction, and no turnaround is expected ahead.
            if (!TrainContinuesInWrongDirection && !string.IsNullOrEmpty(HeadedTowards))
            {
                if (CurrentSignalPerceived.HeadedTowards != null && CurrentSignalPerceived.HeadedTowards != string.Empty)
                {
                    if (HeadedTowards != "***")
                    {
                        if (!CurrentSignalPerceived.IsHeadedCorrectDirection(HeadedTowards))
                        {
                            // TrainLikelyDoesTurnaroundAhead can add a turnaround marker as a side
                            // effect (see PreComputeTurnAround), so this check is not a pure
                            // query.
                            if (!TrainLikelyDoesTurnaroundAhead())
                            {
                                // Writing through the ref parameter sets the caller's target speed
                                // to zero, and WaitingReason records why the train waits.
                                targetSpeed = 0;
                                WaitingReason = WaitState.WrongDirection;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds or refreshes the stop marker for a platform. Three guards return before any marker
        /// or turnaround change: stops disabled in the simulation, a Call order in CurrentOrders,
        /// or a front SignalOrder aimed at this platform.
        /// </summary>
        private void AddPlatformMarker(Infrastructure.Track markerTrack, int distance, Platform platform)
        {

            if (simulation.NoStops == true) return;
            if (CurrentOrders.Has(MovementOrder.Kind.Call)) return;
            // HasSignalOrderFor is true when the front order is a SignalOrder whose track or
            // station belongs to this platform; in that case no platform marker is placed.
            if (HasSignalOrderFor(platform)) return;

            // The marker starts from default, so fields not set here, such as order, keep their
            // default values.
            MovementMarker m = default(MovementMarker);
            m.track = markerTrack;
            m.distance = distance;
            m.platform = platform;
            m.reason = MovementMarkerReason.Platform;


            // MarkerExists(Platform) matches a marker with this platform whatever its reason,
            // while the refresh loop below only considers Platform-reason markers.
            if (MarkerExists(m.platform) == false)
            {
                markers.Add(m);
            }
            else
            {
                int existingIndex = -1;
                for (int i = 0; i < markers.Count; i++)
                {
                    MovementMarker mk = markers[i];
                    if (mk.reason == MovementMarkerReason.Platform)
                    {
                        if (mk.platform == platform)
                        {
                            // A marker is replaced only when its position changed, with distance
                            // compared after an int cast. If several matching markers differ, the
                            // last index found is the one replaced.
                            if ((int)mk.distance != distance || mk.track != markerTrack)
                            {

                                existingIndex = i;
                            }
                            // otherwise ignore this update... nothing has changed.

                        }
                    }
                }
                if (existingIndex >= 0 && existingIndex < markers.Count)
                {
                    // The refreshed marker is removed and appended, so it moves to the end of
                    // markers instead of keeping its slot.
                    markers.RemoveAt(existingIndex);
                    markers.Add(m);
                }
            }
            //See if we do not have a turnaround at this station too.
            ClearTurnAroundMarkers();
        }

        /// <summary>
        /// Starts from true, and each failed check turns it false. No orders, or a front order that
        /// is not a SignalOrder, give false. An order track that cannot be resolved falls back to
        /// comparing stations, and a resolved track must be one of the platform's
        /// ConstituentTracks.
        /// </summary>
        private bool HasSignalOrderFor(Platform platform)
        {
            bool retn = true;

            if (CurrentOrders.Count == 0)
            {
                retn = false;
            }
            else
            {

                // Only the front order is inspected; a SignalOrder further down the list does not
                // count.
                SignalOrder sigOrder = CurrentOrders.First.Value as SignalOrder;

                if (sigOrder == null)
                {
                    retn = false;
                }
                else
                {
                    
                    // When TrackByDescription yields null for the order's track text, the station
                    // comparison below decides.
                    Infrastructure.Track sigOrderTrack = simulation.TrackByDescription(sigOrder.Track);

                    if (sigOrderTrack == null)
                    {
                        //If we are going to a specific station, ignore... otherwise we will stop short.
                        if (sigOrder.Station != platform.Station)
                        {
                            retn = false;
                        }
                    }
                    else
                    {
                        if (!platform.ConstituentTracks.Contains(sigOrderTrack))
                        {
                            retn = false;
                        }
                    }
                }
            }
            return retn;
        }
        /// <summary>
        /// Adds a Reversal marker unless a marker already holds the same order reference. An
        /// existing marker is never moved, so a later call for the same order with another distance
        /// or track has no effect.
        /// </summary>
        private void AddTurnAroundMarker(Infrastructure.Track markerTrack, int distance, TurnaroundOrder order)
        {
            MovementMarker m = default(MovementMarker);
            m.track = markerTrack;
            m.distance = distance;
            m.order = order;
            m.reason = MovementMarkerReason.Reversal;

            if (MarkerExists(m.order) == false)
            {
                markers.Add(m);
            }

        }
        /// <summary>
        /// Compares platform by reference across markers of every reason. A null platform matches
        /// markers whose platform field kept its default, such as Reversal markers built by
        /// AddTurnAroundMarker.
        /// </summary>
        private bool MarkerExists(Platform platform)
        {
            bool retn = false;
            foreach (MovementMarker m in (markers))
            {
                if (platform == m.platform)
                {
                    retn = true;
                    break;
                }

            }
            return retn;
        }

        /// <summary>
        /// Compares order by reference across markers of every reason. A null order matches markers
        /// whose order field kept its default, such as platform markers built by AddPlatformMarker.
        /// </summary>
        private bool MarkerExists(TurnaroundOrder order)
        {
            bool retn = false;
            foreach (MovementMarker m in (markers))
            {
                if (order == m.order)
                {
                    retn = true;
                    break;
                }

            }
            return retn;
        }

        /// <summary>
        /// True only for an unvisited entry. A visited entry for the same platform does not end the
        /// scan, so a later unvisited entry still counts. Example: entries [A visited, A unvisited]
        /// give true for A.
        /// </summary>
        private bool StopsAtPlatform(Platform platform)
        {
            bool retn = false;
            for (int i = 0; i < PlatformStops.Count; i++)
            {
                if (PlatformStops[i].Platform == platform)
                {
                    if (!PlatformStops[i].Visited)
                    {
                        retn = true;
                        break;
                    }
                }
            }
            return retn;
        }

        /// <summary>
        /// Counts any entry for the platform, visited or not.
        /// </summary>
        private bool StopsAtPlatformIgnoreVisited(Platform platform)
        {
            bool retn = false;
            for (int i = 0; i < PlatformStops.Count; i++)
            {
                if (PlatformStops[i].Platform == platform)
                {
                    retn = true;
                    break;
                }
            }
            return retn;
        }

         

        /// <summary>
        /// Tells us whether the next signal is red / at a virtual signal.
        /// </summary>
        /// <returns></returns>
        private bool NextSignalIsSTOP()
        {
            // Where we are perceiving our consist, and where the signals are...

            // Our track
            Infrastructure.Track mytrack;

            //Return value
            bool retn = false;


            // Walks the traversal from the head track outward and decides at the first track that
            // has a section, is the perceived section, or carries a signal in the current
            // direction. Tracks with none of these are skipped. If the walk ends without such a
            // track, the result is false.
            ConsistQueue full = FullTraversal();
            // The head track's index within On is used as the start index into the traversal, the
            // same starting point CollisionDetection and PreComputeTurnAround use.
            for (int i = On.IndexOf(On.Last); i < full.Count; i++)
            {
                mytrack = full[i];



                //Signal
                Signal sig = mytrack.Signal(CurrentDirection);
                
                //section
                Section sect = mytrack.Section(CurrentDirection);
                // A track without a directional section can still be a block section, and its
                // BlockSection is then used instead.
                if (sect == null && mytrack.IsBlockSection)
                {
                    sect = mytrack.BlockSection;
                }
                
                if (sect != null)
                {
                    // For a section, the answer is whether the track after mytrack within that
                    // section in the current direction is occupied, not the state of any signal.
                    retn = sect.NextTrack(mytrack, CurrentDirection).Occupied == true;


                    break;
                }
                else
                {
                    
                    // When this track is the section the driver currently perceives, the perceived
                    // target speed decides, and zero means stop.
                    if (CurrentSectionPerceived == mytrack)
                    {
                        retn = (CurrentTargetSpeedPerceived == 0);
                        break;
                    }
                    else
                    {
                        // Whether or not this is the perceived signal, the result is its IsStop
                        // value and the walk ends.
                        if (sig != null)
                        {
                            if (CurrentSignalPerceived == sig)
                            {
                                retn = sig.IsStop;
                                break;

                            }
                            else
                            {
                                retn = sig.IsStop;
                                break;
                            }
                            
                        }
                    }
                    
                    
                }
            }
            
            
            return retn;
        }

        /// <summary>
        /// Looks only at the signal at the end of the head track. A true result needs a destination
        /// on the signal, a train value other than "***", a signal that can show its destination
        /// and shows proceed, no expected turnaround, and IsHeadedCorrectDirection returning false.
        /// A signal not showing proceed therefore never counts as a wrong exit here.
        /// </summary>
        private bool NextSignalLeadsToWrongExit()
        {
            bool retn = false;

            Signal sig = On.Last.Signal(CurrentDirection);

            if (sig != null)
            {
                if (!string.IsNullOrEmpty(sig.HeadedTowards))
                {
                    if (HeadedTowards != "***")
                    {
                        if (sig.CanSeeHeadedTowards && sig.IsProceed)
                        {
                            if (!TrainLikelyDoesTurnaroundAhead())
                            {
                                retn = (!sig.IsHeadedCorrectDirection(HeadedTowards));
                            }
                        }
                    }
                }
            }
            return retn;
        }

        /// <summary>
        /// Passes computeAdd true, which skips most marker changes. A named turnaround track too
        /// short for the train still gets a marker at its end.
        /// </summary>
        private bool TrainLikelyDoesTurnaroundAhead()
        {
            return PreComputeTurnAround(true);
        }

        /// <summary>
        /// Returns true when the front order is a turnaround whose place is found ahead. With
        /// computeAdd false it also places the reversal marker, or clears turnaround markers when
        /// the front order is not a turnaround or there are no orders. During a special
        /// pull-forward turnaround it returns false and changes nothing.
        /// </summary>
        private bool PreComputeTurnAround(bool computeAdd)
        {
            bool retn = false;
            ConsistQueue q = this.FullTraversal();
            // A margin of 10 length units is added to the train length in every space check below.
            double extraDist = 10;
            if (this.CurrentOrders.Count > 0)
            {
                if (this.CurrentOrders.First.Value.MovementKind == MovementOrder.Kind.Turnaround)
                {
                    TurnaroundOrder order = this.CurrentOrders.First.Value as TurnaroundOrder;
                    if (!this.SpecialPullForwardTurnAround)
                    {

                        Infrastructure.Track track = null;
                        // An empty Track text leaves track null, which sends the search into the
                        // station branch below.
                        if (!string.IsNullOrEmpty(order.Track))
                        {
                            track = simulation.TrackByDescription(order.Track);
                        }



                        if (track != null)
                        {
                            //Station trackings are good enough...saves having to find indiviudual tracks.
                            int index = this.on.IndexOf(this.on.Last);
                            // The scan starts at the head track, so a named track behind the head
                            // is not found and the result stays false.
                            for (int i = index; i < q.Count; i++)
                            {
                                Infrastructure.Track t = q[i];
                                if (t == track)
                                {
                                    // The track is too short when Length + 10 exceeds its length,
                                    // so an exact fit still counts as fitting. Example: train 200
                                    // and track 205 give 210 > 205, so the marker goes at the
                                    // track end. This branch adds the marker whatever computeAdd
                                    // says.
                                    if (this.Length + extraDist > t.Length)
                                    {
                                        this.AddTurnAroundMarker(t, t.Length, order);
                                    }
                                    else
                                    {
                                        if (!computeAdd)
                                        {
                                            // When the train fits, MoveToEnd puts the marker at
                                            // the track length; otherwise it goes at distance
                                            // Length + 10 on the track.
                                            if (order.MoveToEnd)
                                            {

                                                this.AddTurnAroundMarker(t, t.Length, order);
                                            }
                                            else
                                            {
                                                this.AddTurnAroundMarker(t, (int)(this.Length + extraDist), order);
                                            }
                                        }
                                    }
                                    // Finding the named track gives true whether or not a marker
                                    // was added.
                                    retn = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            //Do the magic of finding where there is enough space in the platforms at the station.
                            int index = this.on.IndexOf(this.on.Last);
                            Infrastructure.Track first = null;
                            Infrastructure.Track last = null;
                            Infrastructure.Track t;
                            double totalSpace = 0;
                            bool found = false;
                            for (int i = index; i < q.Count; i++)
                            {
                                t = q[i];
                                first = t;
                                totalSpace = t.Length;
                                if (this.simulation.IsMemberOfStation(order.Station, t))
                                {

                                    // Hidden tracks of the station are skipped as starting points,
                                    // but the extension loop below can still include them.
                                    if (t.IsHiddenMOTrack(order.Station))
                                    {
                                        continue;
                                    }

                                    last = t;
                                    // The run extends only while space is still short and the next
                                    // track belongs to the station; a non-member ends it.
                                    for (int j = i + 1; this.Length + extraDist > totalSpace && j < q.Count; j++)
                                    {
                                        if (!this.simulation.IsMemberOfStation(order.Station, q[j]))
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            totalSpace += q[j].Length;
                                            last = q[j];
                                        }
                                    }
                                    // Space must strictly exceed Length + 10, and the run must end
                                    // on an exterior track or on an interior track that is a real
                                    // platform.
                                    if (this.Length + extraDist < totalSpace)
                                    {
                                        if (last.TrackType == Infrastructure.Track.Type.Exterior || (last.TrackType == Infrastructure.Track.Type.Interior && last.IsRealPlatform))
                                        {
                                            found = true;
                                            break;
                                        }
                                    }

                                }

                            }

                            if (found && first != null && last != null)
                            {
                                if (!computeAdd)
                                {
                                    // The marker distance on the last track is its length minus
                                    // the surplus space. Example: train 150 and a run of 100 and
                                    // 120 give totalSpace 220 and a surplus of 220 − 160 = 60, so
                                    // the marker sits at 60 on the second track, 160 from the
                                    // run's start.
                                    this.AddTurnAroundMarker(last, (int)(last.Length - (totalSpace - this.Length - extraDist)), order);
                                }
                                retn = true;
                            }
                        }
                    }
                }
                else
                {
                    // A front order of another kind clears turnaround markers, but only in the
                    // adding mode.
                    if (!computeAdd)
                    {
                        this.ClearTurnAroundMarkers();
                    }
                }
            }
            else
            {
                if (!computeAdd)
                {
                    this.ClearTurnAroundMarkers();
                }
            }

            return retn;
        }
        #endregion
        /// <summary>
        /// Returns the first Signal, or a Track acting as a section boundary, ahead of the train,
        /// and reports through Distance how far away it is. The parameter Distance shadows the
        /// consist's Distance field, which is why this.Distance is written out below.
        /// </summary>
        private object NextSignalAheadOfTrain(ref double Distance)
        {
            Distance = 0;
            Infrastructure.Track track = this.on.Last;
            //Just in case the train is farther along than it itell knows (it should be at 0 ideally)
            object sig = null;
            this.GetSignalOrSection(ref sig, track);
            // Starts from the remaining length ahead of the head on the head track, the quantity
            // CollisionDetection also uses. Each ahead track's length is added after it is
            // checked, so a hit is measured to the far end of the track carrying it. Example:
            // remainder 50 and ahead tracks of 300 and 400 with the signal on the second give 750.
            // With no hit, null is returned and Distance covers every ahead track.
            Distance = (this.On.Length - this.Distance - this.Length);
            for (int i = 0; sig == null && i < this.ahead.Count; i++)
            {
                track = this.ahead.Peek(i);
                this.GetSignalOrSection(ref sig, track);
                Distance += track.Length;
            }
            return sig;
        }
        /// <summary>
        /// Finds info about the next signal in table
        /// </summary>
        /// <param name="sig">Object to be modified by the function</param>
        /// <param name="track">Track that we are looking at to get the signal from.</param>
        private void GetSignalOrSection(ref object sig, Infrastructure.Track track)
        {

            // A signal in the travel direction wins over a section boundary. A track counts as a
            // boundary if it is a block section or has a section on that side. Any direction other
            // than Right uses the left-side fields. With neither, sig is left as passed in, so
            // callers start with null to detect a miss.
            if (this.CurrentDirection == Direction.Right)
            {
                if (track.RightSignal != null)
                {
                    sig = track.RightSignal;
                    return;
                }
                else
                {
                    if (track.IsBlockSection || track.sectionRight != null)
                    {
                        sig = track;
                        return;
                    }
                }
            }
            else
            {
                if (track.LeftSignal != null)
                {
                    sig = track.LeftSignal;
                    return;
                }
                else
                {
                    if (track.IsBlockSection || track.sectionLeft != null)
                    {
                        sig = track;
                        return;
                    }
                }
            }

        }
        
        /// <summary>
        /// Only Platform markers are handled; any other reason leaves the list untouched. Markers
        /// are matched by track description, so every Platform marker on that track is removed in
        /// one call.
        /// </summary>
        private void RemoveMarker(string ID, string track, MovementMarkerReason reason)
        {
            int i = 0;
            if (reason == MovementMarkerReason.Platform)
            {
                // i advances only when nothing is removed, because RemoveAt shifts the next marker
                // into slot i.
                while (i < this.markers.Count)
                {
                    MovementMarker mark = this.markers[i];
                    if (mark.track.Description == track)
                    {
                        if (reason == mark.reason)
                        {
                            // Visits are recorded per station, not per platform. For each removed
                            // marker, at most one stop is marked: the first unvisited stop at the
                            // marker's station.
                            foreach (PlatformItem item in this.PlatformStopsActual)
                            {
                                if (item.Platform.Station == mark.platform.Station)
                                {
                                    if (item.Visited == false)
                                    {
                                        DateTime now = this.simulation.timer.Now;
                                        PlatformItem.RecordVisited(this, item);
                                        // On time requires an ArriveDepart stop reached before
                                        // both arrival plus two minutes and departure plus two
                                        // minutes, so the earlier limit decides. Example: with
                                        // departure three minutes after arrival, the marker must
                                        // be removed before arrival plus two minutes.
                                        if (item.StopType == PlatformItem.PlatformStopType.ArriveDepart && now < item.Depart.AddMinutes(2) && now < item.Arrive.AddMinutes(2))
                                        {
                                            this.simulation.salary.Update(Salary.SalaryValues.TrainStopsOnTime);
                                        }
                                        break;
                                    }
                                }
                            }
                            this.markers.RemoveAt(i);
                        }
                        else
                        {
                            i++;
                        }
                    }
                    else
                    {
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the train to be in waiting mode for the
        /// given amount of time.
        /// </summary>
        /// <param name="timeOutMilliseconds">The time out milliseconds.</param>
        public void SetTimeOut(int timeOutMilliseconds)
        {
            // Stores an absolute deadline on the simulation clock rather than a duration. Calling
            // again replaces the earlier deadline.
            this.TimeOut = this.simulation.timer.Now.AddMilliseconds(timeOutMilliseconds);
        }
        /// <summary>Gets a <see cref="MovementMarker" /> from the train's list of markers.</summary>
        /// <param name="lookedAt">The track that we believe might be holding the marker</param>
        /// <param name="movementMarkerReason">The reason for the marker</param>
        private MovementMarker GetMarker(Infrastructure.Track lookedAt, MovementMarkerReason movementMarkerReason)
        {
            // Returns the first marker matching both reason and track. With no match, it returns a
            // marker whose fields all hold defaults, so callers can test its track for null.
            MovementMarker ret = new MovementMarker();
            for (int i = 0; i < this.markers.Count; i++)
            {
                if (this.markers[i].reason == movementMarkerReason && this.markers[i].track == lookedAt)
                {
                    ret = this.markers[i];
                    break;
                }
            }
            return ret;
        }
        /// <summary>
        /// Matches by the track's Description string rather than by track reference, unlike
        /// GetMarker.
        /// </summary>
        private bool MarkerExists(string track, MovementMarkerReason reason)
        {
            bool retn = false;
            for (int i = 0; i < this.markers.Count; i++)
            {
                if (this.markers[i].track.Description == track && reason == this.markers[i].reason)
                {
                    retn = true;
                }
                if (retn)
                {
                    break;
                }
            }
            return retn;
        }
        /// <summary>
        /// double.MaxValue means this object puts no limit on the target distance. A signal limits
        /// only when it shows none of the three proceed aspects, or points the wrong way with no
        /// turnaround expected. Consists, movement markers and tracks (section boundaries) always
        /// limit at their distance.
        /// </summary>
        private double DriverCalculatesTargetDistance(DriverSees objAhead)
        {
            double distance = double.MaxValue;

            Signal sig;
            if (objAhead.obj is Signal)
            {
                sig = objAhead.obj as Signal;
                if (sig.SignalAspect != Signal.VisualAspect.TurnedDownProceed)
                {
                    if (sig.SignalAspect != Signal.VisualAspect.Proceed)
                    {
                        if (sig.SignalAspect != Signal.VisualAspect.TurnedUpProceed)
                        {
                            //There is a signal ahead and it is not green.
                            distance = objAhead.distance;
                        }
                    }
                }
                // This check runs even for a proceed aspect, so a green signal towards the wrong
                // destination still yields its distance.
                if (sig.HeadedTowards != null && sig.HeadedTowards != String.Empty)
                {
                    //Stop on the signal.
                    if (!sig.IsHeadedCorrectDirection(this.HeadedTowards))
                    {
                        if (!TrainLikelyDoesTurnaroundAhead())
                        {
                            distance = objAhead.distance;
                        }
                        
                    }
                }
            }
            if (objAhead.obj is Consist)
            {
                distance = objAhead.distance;
            }
            if (objAhead.obj is MovementMarker)
            {
                distance = objAhead.distance;
            }
            if (objAhead.obj is Infrastructure.Track)
            {
                distance = objAhead.distance;
            }
            
            
            return distance;
        }

        /// <summary>
        /// String represenation of a train
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Includes the Guid, so two consists with the same ID print differently.
            return "{ " + this.Guid + " : " + this.ID + " }";
        }

        #region Crash hub


        private void CollisionDetection(ref DriverSees ds, Collision collisionReport)
        {
            // start is the head's position measured from the beginning of the head track: the
            // track length minus the remainder ahead of the head. Example: track 200 with
            // remainder 50 gives start 150.
            double start = this.On.Last.Length - (this.On.Length - this.Distance - this.Length);
            double min = double.MaxValue;
            Consist train = null;



            double currDistance;
            bool part;

            // Each boundary is measured from the beginning of the head track along the traversal,
            // then start is subtracted, and the nearest boundary ahead wins.
            foreach (CollisionItem item in collisionReport.Boundaries)
            {
                currDistance = 0;

                part = false;
                if (this.CurrentDirection == Direction.Right)
                {
                    ConsistQueue full = this.FullTraversal();
                    currDistance = 0;
                    //Calculate a distance to the consist...
                    for (int i = this.On.Count - 1; i < full.Count; i++)
                    {
                        if (full[i] != item.track)
                        {
                            currDistance += (int)full[i].Length;
                        }
                        else
                        {
                            currDistance += item.p.X;
                            // part flags a boundary on the head track lying at or behind the
                            // consist's Distance when the head track is also the rear track. Such
                            // a boundary is skipped.
                            if (i == On.Count - 1 && currDistance <= Distance && On.First == item.track)
                            {
                                part = true;

                            }
                            break;
                        }
                    }
                }
                else
                {
                    ConsistQueue full = this.FullTraversal();
                    currDistance = 0;
                    //Calculate a distance to the consist...
                    for (int i = this.On.Count - 1; i < full.Count; i++)
                    {
                        if (full[i] != item.track)
                        {
                            currDistance += full[i].Length;
                        }
                        else
                        {
                            // Travelling left measures from the other end of the track, hence the
                            // track length minus p.Y.
                            currDistance += item.track.Length - item.p.Y;
                            if (i == On.Count - 1 && currDistance <= Distance && On.First == item.track)
                            {
                                part = true;

                            }
                            break;
                        }
                    }
                }
                if (currDistance - start < min && !part)
                {
                    min = currDistance - start;
                    // Distances below 0.1, including negative ones behind the head, are raised to
                    // 0.1, so a boundary is never reported at zero or less.
                    if (min < 0.1)
                    {
                        min = 0.1;
                    }

                    train = item.consist;
                }
            }
            // ds changes only when some boundary was accepted; otherwise the caller's previous
            // object and distance stand.
            if (train != null)
            {
                ds.distance = min;
                ds.obj = train;
            }
        }
        #endregion

        /// <summary>
        /// Use this function to record that a signal is seen.
        /// 1) Record Speed at the signal to local objects.
        /// 2) update variable current visibility.
        /// </summary>
        /// <param name="currentVisibility">Current visibility.</param>
        /// <param name="signalObserved">Signal observed.</param>
        private bool SignalSeenAndRecorded(ref double currentVisibility, ref DriverSees signalObserved)
        {
            bool retn = false;
            Signal sig = signalObserved.obj as Signal;

            // Target speed by aspect: TurnedDownProceed fixes 30, and other proceed aspects use
            // the signal's TargetSpeed. A non-proceed signal gives 10 only when HasSignalWO is
            // set, it matches FirstSignalWO and it starts at the head track; otherwise it gives 0.
            int targetSpeed = 0;

      
            if (sig.IsProceed)
            {
                //Go by speed setting
                if (sig.SignalAspect == Signal.VisualAspect.TurnedDownProceed)
                {
                    targetSpeed = 30;
                }
                else
                {
                    targetSpeed = sig.TargetSpeed;
                }


                
            }
            else
            {
                if (HasSignalWO && FirstSignalWO == sig.Description && sig.StartTrack == this.On.Last)
                {
                    targetSpeed = 10;
                }
                else
                {
                    targetSpeed = 0;
                }
            }

            bool stopThere = false;
            // stopThere marks a signal pointing to a different destination with no turnaround
            // expected. A train value of "***" skips this test.
            if (!string.IsNullOrEmpty(sig.HeadedTowards) && HeadedTowards != "***")
            {
                if (!sig.IsHeadedCorrectDirection(this.HeadedTowards))
                {
                    if (!TrainLikelyDoesTurnaroundAhead())
                    {
                        stopThere = true;
                    }
                    else
                    {
                        stopThere = false;
                    }
                }
            }
            // A stop forces speed 0, pulls currentVisibility in to the signal's distance if that
            // is nearer, and returns true. Example: visibility 800 and a signal at 350 give
            // visibility 350. A wrong-direction signal alone does not stop the train when
            // TrainContinuesInWrongDirection is set.
            if (targetSpeed == 0 || (stopThere && !this.TrainContinuesInWrongDirection))
            {

                if (currentVisibility > signalObserved.distance)
                {
                    currentVisibility = signalObserved.distance;
                }
                targetSpeed = 0;

                retn = true;
            }
            // The signal goes into the profile on every call, stop or not, with the speed computed
            // above.
            this.profile.Add(signalObserved.distance, targetSpeed, sig.Description, sig);


            return retn;
        }

        /// <summary>
        /// This gets the distance from the train's position
        /// to the first inside station track.
        /// </summary>
        public int DistanceToInsideArea
        {
            get
            {
                // Adds the lengths of the leading outside tracks of the routing path and stops at
                // the first inside one. A path that is entirely outside returns its full length,
                // and no path returns 0.
                int distance = 0;
                if (this.CurrentRoutingPath != null)
                {
                    foreach (PathItem i in this.CurrentRoutingPath)
                    {
                        if (i.track.IsOutside)
                        {
                            distance = distance + i.track.Length;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                return distance;
            }
        }

        /// <summary>
        /// This gets whether or not the train is headed towards an
        /// inside area.
        /// </summary>
        public bool IsHeadedForInsideArea
        {
            get
            {
                // True if any path item is inside, anywhere on the path, not only the next one.
                bool retn = false;
                if (this.CurrentRoutingPath != null)
                {
                    foreach (PathItem i in this.CurrentRoutingPath)
                    {
                        if (i.track.IsOutside == false)
                        {
                            retn = true;
                        }
                    }
                }
                return retn;
            }
        }

        /// <summary>
        /// Tells us whether we can clear a virtual signal.
        /// </summary>
        [Category("Train Control System")]
        [Description("True when the train is stopped at a virtual signal and is able to move forward.")]
        public bool MeetsRequirementsForVSignalMovement
        {
            get
            {
                // Needs a signal at the end of the head track and a standstill. Non-electric
                // trains qualify at once. An electric train needs at least one virtual route from
                // that signal with catenary on every track, so an empty route list gives false.
                bool retn = false;
                Signal sig = On.Last.Signal(CurrentDirection);
                if (sig != null)
                {
                    if (this.Speed == 0)
                    {
                        List<Route> checkListVirtual = simulation.routeList.FindVirtualRoutes(sig);
                        if (this.Vehicles.IsElectricTrain)
                        {
                            foreach (Route r in checkListVirtual)
                            {
                                //Make sure there is electric power...
                                bool found = r.Tracks.Exists(delegate(Infrastructure.Track t) { return t.HasCatenary == false; });
                                if (found == false)
                                {
                                    retn = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            retn = true;
                        }
                    }
                }
                return retn;
            }
        }
        /// <summary>
        /// how far away is my next signal.
        /// </summary>
        /// <value></value>
        [Description("")]
        [Category("Train Control System")]
        public double DistanceToNextSignal
        {
            get
            {
                return distanceToNextSignal;

            }
            set
            {
                //re-set the hasPassedSignal value.
                if (value > distanceToNextSignal)
                {
                                
                        this.HasPassedSignal = true;
                                
                }
                else
                {
                    this.HasPassedSignal = false;
                }

                distanceToNextSignal = value;
            }
        }

        /// <summary>
        /// has passed Signal
        /// </summary>
        /// <value></value>
        [Category("Train Control System")]
        [Description("")]
        public bool HasPassedSignal
        {
            get { return hasPassedSignal; }
            set
            {
                hasPassedSignal = value;
                // The yellow flag is recomputed only when passing is set true, from
                // NextSignalTargetSpeed as it stands at that moment; below 40 counts as yellow.
                // Setting false leaves the flag unchanged.
                if (value == true)
                {
                    if (NextSignalTargetSpeed < 40)
                    {
                        MyLastSignalWasAYellowSignal = true;
                    }
                    else
                    {
                        MyLastSignalWasAYellowSignal = false;
                    }
                }
            }

        }


        /// <summary>
        /// Gets the previous  next signal target speed.
        /// </summary>
        /// <value>The previous  next signal target speed.</value>
        [Category("Train Control System")]
        [Description("")]
        public int PreviousNextSignalTargetSpeed
        {
            get
            {
                return previousNextSignalTargetSpeed;
            }
            set
            {
                // The NextSignalTargetSpeed setter writes this value, and treats -1 here as a
                // reason to record even an unchanged speed.
                previousNextSignalTargetSpeed = value;
            }
        }
        /// <summary>
        /// Gets the over next signal target speed.
        /// </summary>
        /// <value>The over next signal target speed.</value>
        [Category("Train Control System")]
        [Description("")]
        public int OverNextSignalTargetSpeed
        {
            get { return overNextSignalTargetSpeed; }
            set { overNextSignalTargetSpeed = value; }
        }
        /// <summary>
        /// tells us if we see a yellow aspect signal, if we see 2 red signals.
        /// </summary>
        /// <value></value>
        [Description("")]
        [Category("Train Control System")]
        public bool ISeeAYellowSignal
        {
            get
            {
                return this.currSigProfile.IsFirstSignalYellow;

            }
        }


        /// <summary>
        /// I See A Yellow On Yellow Signal.
        /// </summary>
        /// <value></value>
        [Category("Train Control System")]
        [Description("")]
        public bool ISeeAYellowOnYellowSignal
        {
            get
            {
                bool retn = false;

                // A missing signal profile gives false.
                if (currSigProfile != null)
                {
                    retn = currSigProfile.IsFirstAndSecondSignalYellow;
                }
                return retn;
            }
        }

        /// <summary>
        /// We see a signal showing Stop.
        /// </summary>
        /// <value></value>
        [Description("")]
        [Category("Train Control System")]
        public bool ISeeASignalShowingStop
        {
            get
            {
                bool retn = false;

                if (currSigProfile != null)
                {
                    retn = currSigProfile.IsFirstSignalRed;
                }
                return retn;
            }
        }

        /// <summary>
        /// We expect a signal that should be showing stop.
        /// </summary>
        /// <value></value>
        [Description("")]
        [Category("Train Control System")]
        public bool IExpectASignalShowingStop
        {
            get
            {
                return this.currSigProfile.IsFirstSignalExpectToStop;
            }
        }

        /// <summary>
        /// We need to stop short in order to obey a stop short order.
        /// </summary>
        /// <value></value>
        [Description("")]
        [Category("Train Control System")]
        public bool IHaveAStopShortToExecute
        {
            get
            {
                // Starts true. It becomes false when there are no orders, the front order is not a
                // StopShortOrder, the train is moving, or no track from the head onward matches
                // the order.
                bool retn = true;

                if (CurrentOrders.Count > 0)
                {
                    if (CurrentOrders.First.Value is StopShortOrder)
                    {
                        StopShortOrder stop = CurrentOrders.First.Value as StopShortOrder;

                        //Look to see if we are moving.
                        if (Speed > 0)
                        {
                            retn = false; // Already moving.
                        }
                        else
                        {
                            //Look forwards and on...
                            ConsistQueue q = new ConsistQueue();
                            // The head track is checked first, then the tracks ahead, so a
                            // stop-short target on the current track is also found.
                            q.Enqueue(this.On.Last);
                            q.Enqueue(Ahead);

                            for (int i = 0; i < q.Count; i++)
                            {
                                if (CheckStopShortOrder(stop, q[i], CurrentDirection))
                                {
                                    break;
                                }
                                else
                                {
                                    //Not it.
                                    if (i == q.Count - 1)
                                    {
                                        // Only a miss on the final track sets false; a match at
                                        // any index breaks out with true.
                                        retn = false;
                                    }
                                }
                            }
                        }





                    }
                    else
                    {
                        retn = false;
                    }
                }
                else
                {
                    retn = false;
                }

                return retn;
            }
        }

        /// <summary>
        /// We need to pull up to a signal.
        /// </summary>
        /// <value></value>
        [Category("Train Control System")]
        [Description("")]
        public bool INeedPullUpToSignal
        {
            get
            {
                bool retn = false;

                if (CurrentOrders.Count > 0)
                {
                    if (CurrentOrders.First.Value is PullUpOrder)
                    {
                        PullUpOrder pullUp = CurrentOrders.First.Value as PullUpOrder;

                        // Unlike the stop-short check, speed is not considered, and
                        // CheckPullUpOrder is called on every track even after a match.
                        ConsistQueue q = new ConsistQueue();
                        q.Enqueue(this.On.Last);
                        q.Enqueue(Ahead);

                        for (int i = 0; i < q.Count; i++)
                        {
                            if (CheckPullUpOrder(pullUp, q[i], CurrentDirection))
                            {
                                retn = true;
                            }
                        }


                    }
                }


                return retn;
            }
        }

        /// <summary>
        /// True when a train is looking at a signal with a midfootbridge signal beyond, and the mfb signal is allowing us to pass.
        /// </summary>
        /// <value></value>
        [Category("Train Control System")]
        [Description("True when a train is looking at a signal with a midfootbridge signal beyond, and the mfb signal is allowing us to pass.")]
        public bool INeedToPassASignalForMidFootBridgeSignal
        {
            get
            {
                bool retn = false;

                if (On.Count > 0)
                {
                    Signal signal = On.Last.Signal(CurrentDirection);
                    if (signal != null)
                    {
                        // ContainsKey is checked before indexing, so a signal without a
                        // mid-footbridge entry gives false instead of a failed lookup.
                        if (
                            signal.SignalAspect == Signal.VisualAspect.TurnedUpProceed &&
                            simulation.MFBSignalIndex.ContainsKey(signal) && simulation.MFBSignalIndex[signal].Lit
                            )
                        {
                            retn = true;
                        }
                    }
                }
                return retn;
            }
        }
        /// <summary>
        /// True when a train is looking at a MFB Signal showing 'stop'.
        /// </summary>
        /// <value></value>
        [Category("Train Control System")]
        [Description("True when a train is looking at a MFB Signal showing 'stop'.")]
        public bool ISeeAMidfootBridgeShowingStop
        {
            get
            {
                bool lit = false;

                if (On.Count > 0)
                {
                    // Foot bridge signals are matched by their first track being the head track;
                    // direction is not checked.
                    foreach (MidfootbridgeSignal mfb in simulation.FootBridgeSignals)
                    {
                        if (mfb.FirstTrack == On.Last && mfb.Lit == true)
                        {
                            lit = true;
                            break;
                        }
                    }
                }

                return lit;
            }
        }
        /// <summary>
        /// True when a train is able to proceed past a mid foot bridge signal
        /// </summary>
        /// <value></value>
        [Category("Train Control System")]
        [Description("True when a train is able to proceed past a mid foot bridge signal")]
        public bool IAmProceedingPastMidFootBridgeSignal
        {
            get
            {
                bool proceed = false;
                if (On.Count > 0)
                {

                    foreach (MidfootbridgeSignal mfb in simulation.FootBridgeSignals)
                    {
                        if (mfb.FirstTrack == On.Last)
                        {

                            // Proceeding needs the controlling signal at TurnedDownProceed and the
                            // foot bridge signal unlit, the opposite of the lit case above.
                            if (mfb.ControllingSignal.SignalAspect == Signal.VisualAspect.TurnedDownProceed && mfb.Lit == false)
                            {
                                proceed = true;
                                break;
                            }
                        }
                    }
                }


                return proceed;
            }
        }
        /// <summary>
        /// True when the driver is stopped and has a virtual signal at the end of the track.
        /// </summary>
        /// <value></value>
        [Category("Train Control System")]
        [Description("True when the driver is stopped and has a virtual signal at the end of the track.")]
        public bool IAmStoppedAtAVirtualSignal
        {
            get
            {
                bool retn = false;
                if (On.Count > 0)
                {
                    if (Speed == 0)
                    {
                        Signal sig = On.Last.Signal(CurrentDirection);
                        if (sig != null)
                        {
                            // Needs a standstill and a signal at the end of the head track that is
                            // virtual and not showing proceed.
                            if (sig.IsVirtual)
                            {
                                if (!sig.IsProceed)
                                {
                                    retn = true;
                                }
                            }
                        }
                    }
                }
                return retn;
            }
        }
        /// <summary>
        /// True when the driver is anywhere on a stack track that happens to be unmanaged.
        /// </summary>
        /// <value></value>
        [Category("Train Control System")]
        [Description("True when the driver is anywhere on a stack track that happens to be unmanaged.")]
        public bool IAmStoppedAtDriverManagedStack
        {
            get
            {
                bool retn = false;
                if (On.Count > 0)
                {
                    // Speed is not checked here; being on a driver-managed stack track is enough.
                    if (On.Last.MemberOfNetworkStack != null)
                    {
                        if (On.Last.MemberOfNetworkStack.DriverManaged)
                        {
                            retn = true;
                        }
                    }
                }
                return retn;
            }
        }
        /// <summary>
        /// True when the driver is anywhere on a stack track that happens to be unmanned.
        /// </summary>
        /// <value></value>
        [Category("Train Control System")]
        [Description("True when the driver is anywhere on a stack track that happens to be unmanned.")]
        public bool IAmStoppedInUnMannedStackAndMustCall
        {
            get
            {
                bool retn = false;
                if (On.Count > 0)
                {
                    if (Speed == 0)
                    {
                        if (On.Last.MemberOfNetworkStack != null)
                        {
                            if (On.Last.MemberOfNetworkStack.PersonnelType == NetworkStack.ManagerType.Unmanned)
                            {
                                // GetStackTrack maps the head track to its stack entry. The result
                                // needs that entry's signal without an attached route and no
                                // target order.
                                NetworkStack.StackTrack track = On.Last.MemberOfNetworkStack.GetStackTrack(On.Last);
                                if (track != null && track.Signal.AttachedRoute == null)
                                {
                                    if (TargetInfo.Order == null)
                                    {
                                        retn = true;

                                    }
                                }

                            }
                        }
                    }
                }
                return retn;
            }
        }
        /// <summary>
        /// True when the driver is stopped at the entrance signal TO a stack that is 'DriverManaged' and 'Unmanned'.
        /// </summary>
        /// <value></value>
        [Category("Train Control System")]
        [Description("True when the driver is stopped at the entrance signal TO a stack that is 'DriverManaged' and 'Unmanned'.")]
        public bool IAmStoppedAtEntryToStackAndMustSetRoute
        {
            get
            {
                bool retn = false;
                if (On.Count > 0)
                {
                    if (Speed == 0)
                    {
                        NetworkStack.AccessTrack trackTemp;
                        // StackByAccessTrack also returns the access track through trackTemp,
                        // whose signal is then checked for an attached route.
                        NetworkStack stack = simulation.StackByAccessTrack(On.Last, out trackTemp);
                        if (stack != null)
                        {
                            // The stack must face the opposite of the train's direction, be driver
                            // managed and unmanned, and its access signal must have no route set.
                            if ((stack.Direction == Opposite(CurrentDirection)) && stack.DriverManaged)
                            {
                                if ((stack.PersonnelType == NetworkStack.ManagerType.Unmanned) && (trackTemp.Signal.AttachedRoute == null))
                                {
                                    retn = true;
                                }
                            }
                        }
                    }
                }
                return retn;
            }
        }
        /// <summary>
        /// True if my last signal was a yello signal, hence now I am stopping.
        /// </summary>
        /// <value></value>
        [Category("Train Control System")]
        [Description("")]
        public bool MyLastSignalWasAYellowSignal
        {
            get { return myLastSignalWasAYellowSignal; }
            set { myLastSignalWasAYellowSignal = value; }
        }
        
        /// <summary>Gets or sets the current alarm state.</summary>
        /// <value>The current alarm state.</value>
        public AlarmState CurrentAlarmState
        {
            get { return currentAlarmState; }
            set { currentAlarmState = value; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether an [independent alarm stop].
        /// </summary>
        /// <value><c>true</c> if [independant alarm stop]; otherwise, <c>false</c>.</value>
        public bool IndependentAlarmStop
        {
            get { return independentAlarmStop; }
            set { independentAlarmStop = value; }
        }

        #region event handling (for game based situations)

        /// <summary>
        /// Removes this train from the simulation, frees all tracks occupied by it and unloads it.
        /// </summary>
        internal void Kill()
        {
            // The simulation is told first; then tracks are freed from the rear (First) until On
            // is empty.
            if (this.simulation != null)
            {
                this.simulation.TrainRemovedFromSimulation(this);
            }
            while (this.On.Count > 0)
            {
                this.On.First.Deoccupy();
                this.On.Dequeue();
            }
            // Any exception from Unload is swallowed, so Terminated is still set.
            try
            {
                this.Unload();
            }
            catch
            {
            }
            this.Terminated = true;
        }
        /// <summary>Removes a train from the simulation, clearing its tracks, but does not otherwise remove it from memory or disk.</summary>
        internal void KillTemporarily()
        {
            // Frees tracks the same way as Kill but hands the consist to Despawn. It neither
            // unloads the consist nor sets Terminated.
            while (this.On.Count > 0)
            {
                this.On.First.Deoccupy();
                this.On.Dequeue();
            }
            this.simulation.Despawn(this);
        }

        public bool DEBUG_Kill
        {
            get
            {
                return this.Terminated;
            }
            set
            {
                // Setting true runs Kill, which sets Terminated again; setting false only clears
                // the flag and restores nothing.
                this.Terminated = value;
                if (this.Terminated)
                {
                    this.Kill();
                }
            }
        }
        #endregion
        #region physical actions

        /// <summary>
        /// Sets the initial speed of a spawned train.
        /// </summary>
        internal void SetSpeed()
        {
            // Speeds are km/h divided by 3.6 to give m/s. There are three cases: a spawn track
            // with a section in the current direction, one with an automatic block, or neither.
            if (this.SpawnTrack.Section(this.CurrentDirection) != null)
            {
                // A free first track in the section allows the lower of the train's limit and the
                // track's limit.
                if (!this.SpawnTrack.Section(this.CurrentDirection).FirstTrack(this.CurrentDirection).Occupied)
                {
                    //m/s
                    this.Speed = Math.Min(this.MaxTechAllowed / 3.6d, this.SpawnTrack.MaxSpeed / 3.6d);
                    return;
                }
                // With that track occupied, speed is also capped by the braking speed
                // sqrt(2·BrakeDecel·(SpawnTrack.Length − Length)) and by 11.11 m/s. Example: decel
                // 0.5, track 500 and train 100 give sqrt(400) = 20, so the 11.11 cap applies. A
                // train longer than the track gets 0 through Math.Max.
                this.Speed = Math.Min(Math.Min(Math.Min(this.MaxTechAllowed / 3.6d, this.SpawnTrack.MaxSpeed / 3.6d), Math.Sqrt(Math.Max(0d, 2 * this.BrakeDecel * (SpawnTrack.Length - Length)))), 11.111111111111111d);
                return;
            }
            else
            {
                if (this.SpawnTrack.AutomaticBlock != null)
                {
                    // This branch looks up the signal by SpawnDirection, while the first case uses
                    // CurrentDirection.
                    Signal signal = this.SpawnTrack.Signal(this.SpawnTrack.SpawnDirection);
                    if (signal != null)
                    {
                        // With a signal, the braking cap applies and the signal's target speed
                        // takes the place of the fixed 11.11 cap.
                        this.Speed = Math.Min(Math.Min(Math.Min(this.MaxTechAllowed / 3.6d, this.SpawnTrack.MaxSpeed / 3.6d), Math.Sqrt(Math.Max(0d, 2 * this.BrakeDecel * (SpawnTrack.Length - Length)))), signal.TargetSpeed / 3.6d);
                        return;
                    }
                    this.Speed = Math.Min(this.MaxTechAllowed / 3.6d, this.SpawnTrack.MaxSpeed / 3.6d);
                    return;
                }
                else
                {
                    // With no section and no automatic block, speed is a fixed 2.78 m/s, which is
                    // 10 divided by 3.6.
                    this.Speed = 2.7777777777777777d;
                    return;
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the time full power returns.
        /// </summary>
        /// <value>The time full power returns.</value>
        public DateTime TimeFullPowerReturns
        {
            get { return timeFullPowerReturns; }
            set { timeFullPowerReturns = value; }
        }
        /// <summary>
        /// Triggers the full power loss.
        /// </summary>
        internal void TriggerFullPowerLoss()
        {
            // Full and partial loss exclude each other: each trigger sets its own flag and clears
            // the other.
            FullPowerLoss = true;
            PartialPowerLoss = false;
            Random r = new Random();
            // Next(300) yields 0 to 299, so power returns 60 to 359 seconds later on the
            // simulation clock. A fresh Random is drawn from, not simulation.RandomProvider.
            TimeFullPowerReturns = simulation.timer.Now.AddSeconds(60 + r.Next(300));
            // NoTraction is set only for full loss; partial loss leaves WaitingReason unchanged.
            WaitingReason = WaitState.NoTraction;
            if (this.simulation.Console != null)
            {
                this.simulation.Console.Write("Train " + ID + " has suffered a full power loss due to defect.", Severity.Warning);
            }
        }
		/// <summary>
		/// Triggers the partial power loss.
		/// </summary>
        internal void TriggerPartialPowerLoss()
        {
            PartialPowerLoss = true;
            FullPowerLoss = false;
            Random r = new Random();
            // The return delay is 300 to 2099 seconds, longer than for a full loss.
            TimeFullPowerReturns = simulation.timer.Now.AddSeconds(300 + r.Next(1800));
            if (this.simulation.Console != null)
            {
                this.simulation.Console.Write("Train " + ID + " has suffered a partial power loss due to defect.", Severity.Warning);
            }
        }

		/// <summary>
		/// Triggers the defective emergency brake.
		/// </summary>
        internal void TriggerDefectiveEmergencyBrake()
        {
            // The defect flag, the brake trigger and the waiting reason are set together, and a
            // warning goes to the console only when one exists.
            DefectiveEmergencyBrake = true;
            EmergencyBrakeTriggered = true;
            WaitingReason = WaitState.BrakeDefect;
            if (this.simulation.Console != null)
            {
                this.simulation.Console.Write("Train " + ID + " has suffered an emergency brake application due to defect.", Severity.Warning);
            }
        }
		/// <summary>
		/// Instructs a special pull forward followed by a turn around.
		/// </summary>
        internal void InstructSpecialPullForward()
        {
            // Scans the whole traversal from its first entry, not from the head track, for signals
            // facing the opposite direction. The loop does not break, so the last such signal is
            // kept. With none found, neither field changes. While the flag is set,
            // PreComputeTurnAround returns false.
            ConsistQueue q = FullTraversal();

            for (int i = 0; i < q.Count; i++)
            {
                Signal sig = q[i].Signal(Opposite(CurrentDirection));
                if (sig != null)
                {
                    this .SpecialPullForwardTurnAroundSignal = sig;
                    this.SpecialPullForwardTurnAround = true;

                }
            }
        }
    }
}
