/*
 * Builds the driver's view of the line ahead on each call. ComputeLookAhead clears the speed
 * profile and then runs a fixed series of scans over the tracks the train occupies and the tracks
 * ahead: signals, consists, stop orders, platform and reversal markers, block occupation, stacks,
 * speed limits, crossings, stop lights, spurs and switch locks. Each scan adds (distance, target
 * speed, label) entries to profile, and distances are measured forward from the train's head,
 * mostly starting from On.Length - Distance - Length. The signal block also writes
 * DistanceToNextSignal, NextSignalTargetSpeed and OverNextSignalTargetSpeed, and the stop-light
 * flags carry over from one call to the next. The method returns whichever observed object is
 * nearest.
 */
#region

using System;
using RenviRen.GamePlay.FreeShunting;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Crossings;
using RenviRen.Infrastructure.Platforms;
using RenviRen.MovementOrders;
using RenviRen.UI.Buttons;

#endregion

namespace RenviRen.Vehicles {
    public partial class Consist {
        /// <summary>
        /// Returns the nearest of the observed consist, signal, occupied block and movement marker,
        /// along with its distance. When none of them is seen, the result has distance
        /// double.MaxValue and obj null. Every scan below calls profile.Add, so the profile.Clear
        /// call near the top must stay ahead of them all.
        /// </summary>
        public DriverSees ComputeLookAhead() //This should return an object consisting of <distance>, <SignalObserved>, <ConsistObserved>
        {
            // int.MaxValue serves as "no signal found". Any real distance compared against it with
            // <= replaces it in the signal-ahead block.
            double signalDistance = 2147483647; //start off as big.
            // Starting speed for the profile is the lower of the two limits.
            // SpecialReverseTurnAround overrides it below with a fixed 20.
            double track_x_speed = Math.Min(LowestUnderTrainKMH(), Vehicles.MaxTechAllowed);

            if(SpecialReverseTurnAround) {
                track_x_speed = 20;
            }

            profile.Clear(track_x_speed);

            //Objects observed during lookAhead
            var consistObserved = new DriverSees() { distance = -1 };
            var blockObserved = new DriverSees() { distance = -1 };
            var signalObserved = new DriverSees() { distance = -1 };
            var occupationObserved = new DriverSees() { distance = -1 };

            //Look at the signal for which to obey: We need distance to it, and its target value
            double currentVisibility = CurrentVisibility;

            var distanceFromNextTrack = 0.00;
            var platformFound = false;

            // While a switch-lock exit is running, signals are not scanned, so signalObserved
            // keeps -1 and no signal is reported.
            if(!ExecutingGLockExit) {
                SignalLookAheadV2(ref signalObserved, ref currentVisibility);
            }

            // May lower currentVisibility to the distance of a consist ahead. That lowered value
            // is what the block-occupation check further down compares against.
            LookAheadConsist(ref consistObserved, ref currentVisibility, ref distanceFromNextTrack);
            LookAheadStopAhead();
            // chk holds the stop-short distance, or -1 when the first order is not a
            // StopShortOrder. A marker can only become the nearest object if it lies beyond chk.
            var chk = LookAheadStopShort();

            //if - for stations
            distanceFromNextTrack = 0.00;
            // Platform markers: first on the last occupied track, then on the tracks ahead.
            if(on.Count > 0) {
                //When it leases the station
                var tempPlat = FullTraversal();
                var lastTrack = on.Last;
                var markerDistance = 0.00;
                var trackindex = tempPlat.IndexOf(on.Last);

                // extra is the length of occupied track still in front of the head. For example,
                // with On.Length 500, distance 100 and Length 300, extra is 100.
                var extra = (on.Length - distance - Length);

                var foundWaypoint = false;
                // Once the train has stopped at a stop light and has moved onto a track without a
                // platform, both stop-light flags are cleared. This lets the platform search
                // below, and the stop-light scan later, act again.
                if(HasStoppedAtStopLight && !On.Last.HasPlatform) {
                    HasStoppedAtStopLight = false;
                    IsStoppingAtStopLight = false;
                }

                // Platform markers are ignored while the train is stopping for a stop light.
                if(MarkerExists(On.Last.Description, MovementMarkerReason.Platform) && !IsStoppingAtStopLight) {
                    var mm = GetMarker(On.Last, MovementMarkerReason.Platform);
                    if(CurrentDirection == Direction.Right) {
                        // With extra 100, a 400 m track and mm.distance 250, this gives 100 - 150
                        // = -50. A negative value fails the > -1 test later, so such a marker is
                        // never reported.
                        markerDistance = extra - (On.Last.Length - mm.distance);
                    } else {
                        markerDistance = extra - (On.Last.Length - mm.distance);
                    }

                    blockObserved.distance = markerDistance;
                    blockObserved.obj = mm;
                    foundWaypoint = true;
                    platformFound = true;
                }

                //Then tracks in front
                if(!foundWaypoint) {
                    // The scan starts at index On.Count of the merged traversal, one entry past
                    // the index of the last occupied track.
                    trackindex = On.Count;
                    // markerDistance starts at the end of the last occupied track and grows by
                    // each track's length. With 100 m left, one 300 m track without a marker, and
                    // a marker 40 m into the next track, the result is 100 + 300 + 40 = 440.
                    markerDistance = On.Length - Length - Distance;

                    while(tempPlat.Count > trackindex) {
                        var t = tempPlat[trackindex];

                        if(MarkerExists(t.Description, MovementMarkerReason.Platform) && !IsStoppingAtStopLight) {
                            var mm = GetMarker(t, MovementMarkerReason.Platform);

                            if(CurrentDirection == Direction.Right) {
                                markerDistance = markerDistance + mm.distance;
                            } else {
                                markerDistance = markerDistance + mm.distance;
                            }

                            blockObserved.distance = markerDistance;
                            blockObserved.obj = mm;
                            foundWaypoint = true;
                            platformFound = true;
                            break;
                        }

                        trackindex += 1;
                        markerDistance += t.Length;
                    }
                }
            }

            //if - stop aherad
            distanceFromNextTrack = 0.00;
            // Reversal markers are searched only when no platform marker was found or the one
            // found is more than 800 m away. A reversal marker found here overwrites blockObserved
            // whatever its distance.
            if((!platformFound || (platformFound && blockObserved.distance > 800))) {
                distanceFromNextTrack = 0.00;
                if(on.Count > 0) {
                    //When it leases the station
                    var tempPlat = FullTraversal();
                    var lastTrack = on.Last;
                    var markerDistance = 0.00;
                    var trackindex = tempPlat.IndexOf(on.Last);

                    // Same remaining-distance formula as the platform search above.
                    var extra = on.Length - distance - Length;

                    var foundWaypoint2 = false;
                    // A reversal marker on the last occupied track is measured the same way as a
                    // platform marker there.
                    if(MarkerExists(On.Last.Description, MovementMarkerReason.Reversal)) {
                        var mm = GetMarker(On.Last, MovementMarkerReason.Reversal);
                        if(CurrentDirection == Direction.Right) {
                            markerDistance = extra - (On.Last.Length - mm.distance);
                        } else {
                            markerDistance = extra - (On.Last.Length - mm.distance);
                        }

                        blockObserved.distance = markerDistance;
                        blockObserved.obj = mm;
                        foundWaypoint2 = true;
                    }

                    //Then tracks in front
                    if(!foundWaypoint2) {
                        // Same forward scan as the platform search, but matching Reversal markers.
                        trackindex = On.Count;
                        markerDistance = On.Length - Length - Distance;

                        while(tempPlat.Count > trackindex) {
                            var t = tempPlat[trackindex];

                            if(MarkerExists(t.Description, MovementMarkerReason.Reversal)) {
                                var mm = GetMarker(t, MovementMarkerReason.Reversal);

                                if(CurrentDirection == Direction.Right) {
                                    markerDistance = markerDistance + mm.distance;
                                } else {
                                    markerDistance = markerDistance + mm.distance;
                                }

                                // A reversal marker on a track ahead is placed 10 m beyond its own
                                // position; one on the current track gets no such offset.
                                blockObserved.distance = markerDistance + 10;
                                blockObserved.obj = mm;
                                foundWaypoint2 = true;

                                break;
                            }

                            trackindex += 1;
                            markerDistance += t.Length;
                        }
                    }
                }
            }

            //if - looking for blocksections
            distanceFromNextTrack = 0.00;
            // Block occupation, checked only when the end of the current track lies within
            // visibility and there is at least one track ahead.
            if(on.Count > 0) {
                // Distance from the head to the end of the current track.
                distanceFromNextTrack = DistanceInFront;
                if(currentVisibility >= distanceFromNextTrack && ahead.Count > 0) {
                    occupationObserved.distance = distanceFromNextTrack;
                    var tr = ahead.First;
                    // Neither the current track nor the first track ahead is a block section. The
                    // distance is extended to the end of that track, but obj stays null, so
                    // occupationSeen stays false.
                    if(!tr.IsBlockSection && !(On.Last.IsBlockSection)) {
                        occupationObserved.distance += tr.Length;
                    } else {
                        // The block section is taken from the current track if it is one;
                        // otherwise it comes from the first track ahead.
                        var sec = (On.Last.IsBlockSection ? On.Last.BlockSection : tr.BlockSection);
                        // The block ahead is free. If it starts a block section, that section's
                        // MaxSpeed applies from its entry point.
                        if(tr.Occupied == false) {
                            if(tr.IsBlockSection) {
                                profile.Add(occupationObserved.distance, sec.MaxSpeed, tr.Description, tr);
                            }

                            //We were measuring to the end of the last track, so add the length of the first track to get to the end of it. Then we measure in sucessive intervals after that one.
                            occupationObserved.distance += tr.Length;
                        } else {
                            //Set object to track occupying the block
                            occupationObserved.obj = tr;

                            // The block ahead is occupied, so the train must stop at the end of
                            // its current track and the occupying track is kept as the observed
                            // object.
                            profile.Add(occupationObserved.distance, 0, sec.Description, tr);
                        }
                    }
                } //No Ahead tracks, but never on enough tracks. For inside our outside of the sim... Train stuck in middle of block..
                else if(ahead.Count == 0 && IsPreparingToDespawn == false) {
                    profile.Add(On.Length - Distance - Length, 0, "Ahead=>0", null);
                }
            }

            //if - stack
            double stackDistance = -1;
            SpawnStack stack = null;
            // A train waiting on a stack stops at the end of the stack track, which is either the
            // current track or the first track ahead.
            if(WaitingOnStack) {
                if(on.Last.IsStack) {
                    stack = on.Last.MemberOfStack;
                    stackDistance = On.Length - (distance + Length);
                } else if(ahead.Count > 0 && ahead.First.IsStack) {
                    stack = ahead.First.MemberOfStack;
                    stackDistance = On.Length - (distance + Length) + ahead.First.Length;
                }
            } else {
                // When not waiting, standing still on a stack track sets CurrentSignalSpeed to
                // PROPELLIMIT.
                if(On.Last.IsStack && speed == 0) {
                    CurrentSignalSpeed = PROPELLIMIT;
                }
            }

            // Both conditions must hold, because stackDistance stays -1 when neither stack case
            // matched.
            if(stackDistance > -1 && stack != null) {
                profile.Add(stackDistance, 0, stack.FriendlyName);
            }

            //if - max speed
            distanceFromNextTrack = (on.Length - Distance - Length);

            // Speed limits. tmpdist starts at the end of the last occupied track and then advances
            // to the end of each following track.
            double tmpdist = distanceFromNextTrack;
            var localtemp = FullTraversal();
            // The scan starts with the last occupied track, index On.Count - 1.
            for(var i = On.Count - 1; i < localtemp.Count; i++) {
                Track t = localtemp[i];
                // MaxSpeed is in km/h; dividing by 3.6 gives m/s, which is compared with
                // CurrentSignalSpeed. It is converted back when added to the profile.
                var tmax = t.MaxSpeed / 3.6;
                // Only tracks past the last occupied one add their length, so the first limit is
                // placed at the end of the current track.
                if(i > On.IndexOf(On.Last)) {
                    tmpdist += t.Length;
                }

                // The scan stops when the next track begins a block section.
                if(i + 1 < localtemp.Count && localtemp[(i + 1)].IsBlockSection) {
                    break;
                }

                Signal sig = null;
                // Lowers tmax to the smallest limit among the following tracks. The scan ends at
                // the first track carrying a signal for the direction of travel, or a section,
                // after that track's own limit has been counted. For example, with t at 80 km/h
                // followed by 60 km/h and then a signalled 100 km/h track, tmax ends at 60/3.6,
                // about 16.7 m/s.
                for(int k = i + 1; k < localtemp.Count; k++) {
                    Track tt = localtemp[k];
                    if(tt.MaxSpeed / 3.6 < tmax) {
                        tmax = (tt.MaxSpeed / 3.6);
                    }

                    if(CurrentDirection == Direction.Left) {
                        sig = tt.LeftSignal;
                    } else {
                        sig = tt.RightSignal;
                    }

                    if(sig != null) {
                        if(!sig.IsProceed) {
                            break;
                        }
                        break;
                    } else {
                        var sec = tt.Section(CurrentDirection);
                        if(sec != null) {
                            // For a section, the track checked is the one entered first in the
                            // direction of travel: the last track when moving left, the first when
                            // moving right.
                            Track secTrack = null;
                            if(CurrentDirection == Direction.Left) {
                                secTrack = sec.Tracks[sec.Tracks.Count - 1];
                            } else {
                                secTrack = sec.Tracks[0];
                            }
                            if(secTrack.Occupied) {
                                break;
                            }
                            break;
                        }
                    }
                }

                // Only limits at or below the current signal speed are added to the profile.
                if(tmax <= CurrentSignalSpeed) {
                    profile.Add(tmpdist, tmax * 3.6, t.Description);
                }
            }

            //if - update signal ahead
            int tss = 0;

            // Works out the distance and target speed of the next signal from the current track
            // and the first track ahead. The results go to DistanceToNextSignal and
            // NextSignalTargetSpeed.
            if(on.Count > 0) {
                ConsistQueue temp = new ConsistQueue();
                temp.Enqueue(on.Last);
                temp.Enqueue(ahead);

                Track currentTrack = temp[0];
                Track aheadTrack = null;
                if(ahead.Count > 0) {
                    aheadTrack = ahead.First;
                }

                // tlistDistance is the distance to the end of the current track, where the next
                // block boundary or exterior signal is taken to be.
                var tlistDistance = (on.Length - distance - Length);

                if(currentTrack != null && aheadTrack != null) {
                    // In each of the three block-section cases, the boundary at the end of the
                    // current track acts as the signal. An occupied next track gives target 0;
                    // otherwise the target is the next track's MaxSpeed and the over-next speed is
                    // looked up.
                    if(currentTrack.IsBlockSection && aheadTrack.IsBlockSection && tlistDistance <= signalDistance) {
                        signalDistance = tlistDistance;
                        if(aheadTrack.Occupied) {
                            tss = 0;
                            OverNextSignalTargetSpeed = 0;
                        } else {
                            tss = aheadTrack.MaxSpeed;
                            DoTrainControlLookAheadForOverNextSignal(temp, ref overNextSignalTargetSpeed);
                        }
                    } else if(currentTrack.IsBlockSection && !aheadTrack.IsBlockSection) {
                        if(tlistDistance <= signalDistance) {
                            signalDistance = tlistDistance;
                            if(aheadTrack.Occupied) {
                                tss = 0;
                                OverNextSignalTargetSpeed = 0;
                            } else {
                                tss = aheadTrack.MaxSpeed;
                                DoTrainControlLookAheadForOverNextSignal(temp, ref overNextSignalTargetSpeed);
                            }
                        }
                    } else if(aheadTrack.IsBlockSection) {
                        if(tlistDistance <= signalDistance) {
                            signalDistance = tlistDistance;
                            if(aheadTrack.Occupied) {
                                tss = 0;
                                OverNextSignalTargetSpeed = 0;
                            } else {
                                tss = aheadTrack.MaxSpeed;
                                DoTrainControlLookAheadForOverNextSignal(temp, ref overNextSignalTargetSpeed);
                            }
                        }
                    } else {
                        // Neither track is a block section. On an exterior track, a signal on the
                        // current track for the direction of travel is used directly.
                        if(currentTrack.TrackType == Track.Type.Exterior) {
                            var signalPassing = currentTrack.Signal(CurrentDirection);
                            if(signalPassing != null) {
                                if(tlistDistance <= signalDistance) {
                                    signalDistance = tlistDistance;
                                    if(signalPassing.IsProceed) {
                                        // A TurnedDownProceed aspect gives a fixed 30 and clears
                                        // the over-next speed. Any other proceed aspect uses the
                                        // signal's own TargetSpeed.
                                        if(signalPassing.SignalAspect == Signal.VisualAspect.TurnedDownProceed) {
                                            tss = 30;
                                            OverNextSignalTargetSpeed = 0;
                                        } else {
                                            tss = signalPassing.TargetSpeed;
                                            DoTrainControlLookAheadForOverNextSignal(temp, ref overNextSignalTargetSpeed);
                                        }
                                    } else {
                                        // At a signal not showing proceed, a written order naming
                                        // this signal allows 10; otherwise the target is 0.
                                        if(HasSignalWO && FirstSignalWO == signalPassing.Description) {
                                            tss = 10;
                                        } else {
                                            tss = 0;
                                        }

                                        OverNextSignalTargetSpeed = 0;
                                    }
                                }
                            } else {
                                // With no signal on the current exterior track, the first and
                                // over-next signals are found by the helper methods.
                                DoTrainControlLookAheadForFirstSignal(temp, ref signalDistance, ref tss);
                                DoTrainControlLookAheadForOverNextSignal(temp, ref overNextSignalTargetSpeed);
                            }
                        } else if(currentTrack.TrackType == Track.Type.Interior) {
                            DoTrainControlLookAheadForFirstSignal(temp, ref signalDistance, ref tss);
                            DoTrainControlLookAheadForOverNextSignal(temp, ref overNextSignalTargetSpeed);
                        } else if(currentTrack.TrackType == Track.Type.SpawnPoint) {
                            DoTrainControlLookAheadForFirstSignal(temp, ref signalDistance, ref tss);
                            DoTrainControlLookAheadForOverNextSignal(temp, ref overNextSignalTargetSpeed);
                        }
                    }
                } else {
                    if(currentTrack.TrackType == Track.Type.Exterior) {
                        var signalPassing = currentTrack.Signal(CurrentDirection);
                        if(signalPassing != null) {
                            if(tlistDistance <= signalDistance) {
                                signalDistance = tlistDistance;
                                if(signalPassing.IsProceed) {
                                    if(signalPassing.SignalAspect == Signal.VisualAspect.TurnedDownProceed) {
                                        tss = 30;
                                        OverNextSignalTargetSpeed = 0;
                                    } else {
                                        tss = signalPassing.TargetSpeed;
                                        DoTrainControlLookAheadForOverNextSignal(temp, ref overNextSignalTargetSpeed);
                                    }
                                } else {
                                    tss = 0;

                                    if(HasSignalWO && FirstSignalWO == signalPassing.Description) {
                                        tss = 40;
                                    }

                                    OverNextSignalTargetSpeed = 0;
                                }
                            }
                        } else {
                            signalDistance = 2147483647;
                            tss = currentTrack.MaxSpeed;
                            overNextSignalTargetSpeed = currentTrack.MaxSpeed;
                        }
                    } else if(currentTrack.TrackType == Track.Type.SpawnPoint) {
                        signalDistance = 2147483647;
                        tss = currentTrack.MaxSpeed;
                        OverNextSignalTargetSpeed = currentTrack.MaxSpeed;
                    } else {
                        // Any other track type with nothing ahead gives a stop at the end of the
                        // current track.
                        tss = 0;
                        signalDistance = tlistDistance;
                    }
                }
            }

            DistanceToNextSignal = signalDistance;
            NextSignalTargetSpeed = tss;

            // A timed stop applies when the current track is the first stop track and its
            // occupation timer has not run out. The train stops at the end of the track.
            if(IsStopTrack(On.Last) && OccTimerExpired() == false) {
                var tdist = On.Length - Length - Distance;
                profile.Add(tdist, 0, "rrc/block");
            }

            //if - rr crossings
            ConsistQueue ct = StandardTraversal();
            // Crossings. Each crossing on the current and ahead tracks adds its track's MaxSpeed
            // at the crossing's position.
            for(var i = 0; i < ct.Count; i++) {
                var t = ct[i];
                foreach(RRCrossing rc in t.Crossings) {
                    // The start offset On.Last.Length - DistanceInFront places the head on the
                    // current track. The crossing's position is read from the side opposite the
                    // direction of travel.
                    var ds = ct.DistanceTo(On.Last, t, (On.Last.Length - DistanceInFront), rc.Distance(Opposite(CurrentDirection)));
                    profile.Add(ds, t.MaxSpeed, "Xing: " + rc.Description);

                    // A crossing named by the next written order is a stop point while it is more
                    // than 10 m away. Within 10 m the order is carried out instead.
                    if(NextWOCrossingIs(rc)) {
                        if(ds > 10) {
                            profile.Add(ds, 0, "WO: " + rc.Description);
                        } else {
                            ExecuteNextWOCrossing();
                        }
                    } else if(rc.Group.IsCrashPossible && ds < 5 && SpeedKmh > 10 && !IsCrashedAtCrossing) {
                        ComputeCrossingCrash(rc);
                    }
                }
            }

            //if - STOP Light Stop
            if(speed > 0 && !hasStoppedAtStopLight) {
                var tgr = StandardTraversal();
                double dist = double.MaxValue;
                for(var i = 0; i < tgr.Count; i++) {
                    var s = tgr[i];

                    // dist is the distance to the end of track i: DistanceInFront for the current
                    // track, then cumulative track lengths.
                    if(i == 0) {
                        dist = DistanceInFront;
                    } else {
                        dist += s.Length;
                    }

                    if(s.StopLights.Count > 0) {
                        // Reset for each track. Because it starts at double.MaxValue, the first
                        // lit button that matches the direction always sets it.
                        double ssdist = double.MaxValue;
                        foreach(PlatformStopButton b in s.StopLights) {
                            if(b.ValidDirection == Veh2Sig(direction) && b.Lit == true) {
                                //Find the appropriate distance:
                                if(direction == Direction.Left) {
                                    if(ssdist > b.DistanceFromLeft) {
                                        // The button's offset is measured from the end the train
                                        // reaches in its direction of travel, so it is subtracted
                                        // from the distance to that end.
                                        ssdist = dist - b.DistanceFromLeft;
                                    }
                                } else {
                                    if(ssdist > b.DistanceFromRight) {
                                        ssdist = dist - b.DistanceFromRight;
                                    }
                                }

                                // test2 decides whether this train obeys the button.
                                bool test2 = true;
                                // Passenger buttons are ignored by a train that does not call at
                                // this platform's station. The exception is a train with no
                                // platform stops whose next signal is STOP or whose over-next
                                // target is below 25. Non-passenger trains and propelled trains
                                // ignore these buttons in every case.
                                if(b.ValidTypes == PlatformStopButton.TrainTypes.Passenger) {
                                    PlatformItem platform = null;
                                    if(s.HasPlatform && !StopsAtThisStation(s.Platform.Station, ref platform)) {
                                        test2 = false;
                                        if(PlatformStops.Count == 0) {
                                            if(NextSignalIsSTOP() || OverNextSignalTargetSpeed < 25) {
                                                test2 = true;
                                            }
                                        }
                                    }

                                    if(!Vehicles.IsPassengerTrain() || Vehicles.IsPropelled) {
                                        test2 = false;
                                    }
                                } else if(b.ValidTypes == PlatformStopButton.TrainTypes.Freight) {
                                    // Freight buttons are ignored by passenger trains, by trains
                                    // where HasPassengersInTrain(false) is false, and by
                                    // locomotives running alone.
                                    if(Vehicles.IsPassengerTrain() || !HasPassengersInTrain(false) || Vehicles.IsOnlyLocos) {
                                        test2 = false;
                                    }
                                }

                                if(test2) {
                                    profile.Add(ssdist, 0, "stoplight");
                                    if(!IsStoppingAtStopLight) {
                                        IsStoppingAtStopLight = true;
                                    }
                                }
                            }
                        }
                    }
                }
            } else {
                // Once the train is standing after heading for a stop light, it counts as having
                // stopped there. The flags are cleared again when it leaves onto a track without a
                // platform.
                if(IsStoppingAtStopLight && !HasStoppedAtStopLight) {
                    HasStoppedAtStopLight = true;
                }
            }

            //if - spurs
            var tgspur = StandardTraversal();
            double trackDist = 0;

            for(var i = 0; i < tgspur.Count; i++) {
                var t = tgspur[i];

                if(i == 0) {
                    trackDist = DistanceInFront;
                } else {
                    trackDist += t.Length;
                }

                if(SpursFound(trackDist, t)) {
                    break;
                }
            }

            //if - gLock
            var tglock = FullTraversal();
            double tracklockDist = 0;

            for(var i = 0; i < tglock.Count; i++) {
                var t = tglock[i];

                tracklockDist += t.Length;

                if(GlockFound(tracklockDist, t)) {
                    break;
                }
            }

            //if - consist observed
            var tempObs = new DriverSees();
            // The four observations are compared in order: consist, signal, occupation, marker. A
            // strict < means that on equal distances the earlier one is kept.
            var markerSeen = blockObserved.distance > -1;
            var signalSeen = signalObserved.distance > -1;
            var consistSeen = consistObserved.distance > -1;
            // An occupation counts only when an occupying track was recorded, not just when a
            // distance was set.
            var occupationSeen = occupationObserved.distance > -1 && occupationObserved.obj != null;
            double nearestDistance = double.MaxValue;
            object nearestObject = null;

            if(consistSeen) {
                if(consistObserved.distance < nearestDistance) {
                    nearestObject = consistObserved.obj;
                    nearestDistance = consistObserved.distance;
                }

                ObservedConsist = (nearestObject as Consist) + " Distance: " + consistObserved.distance.ToString("N");
            } else {
                ObservedConsist = "-- none --";
            }

            if(signalSeen) {
                if(signalObserved.distance < nearestDistance) {
                    nearestObject = signalObserved.obj;
                    nearestDistance = signalObserved.distance;
                }

                ObservedSignal = (signalObserved.obj as Signal) + " Distance: " + signalObserved.distance.ToString("N");
                signalAhead = (signalObserved.obj as Signal);
            } else {
                ObservedSignal = "-- none --";
                signalAhead = null;
            }

            if(occupationSeen) {
                if(occupationObserved.distance < nearestDistance) {
                    nearestObject = occupationObserved.obj;
                    nearestDistance = occupationObserved.distance;
                }

                ObservedBlockOccupation = (occupationObserved.obj as Track) + " Distance: " + occupationObserved.distance.ToString("N");
            } else {
                ObservedBlockOccupation = "-- none --";
            }

            if(markerSeen) {
                var temp2 = (MovementMarker)blockObserved.obj;
                // A marker counts only if it lies beyond the stop-short point. Only a marker that
                // becomes the nearest object adds its stop to the profile.
                if(blockObserved.distance < nearestDistance && chk < blockObserved.distance) {
                    nearestObject = blockObserved.obj;
                    nearestDistance = blockObserved.distance;
                    profile.Add(nearestDistance, 0, temp2.reason.ToString());
                }

                ObservedMarker = temp2.reason + " Distance: " + blockObserved.distance.ToString("N");
            } else {
                ObservedMarker = "-- none --";
            }

            tempObs.distance = nearestDistance;
            tempObs.obj = nearestObject;
            return tempObs;
        }

        //Returns the signal a train can see, and the distance the train is from seeing it, ie 300m, 600m,etc;
        private void SignalLookAhead(ref DriverSees signalObserved, ref double currentVisibility) {
            var foundFirstSignal = false;

            if(on.Count > 0) {
                //What tracks are we taking inot account of running the signal? For now, up to two tracks in the front (Its all that is in the temp list), and all behind
                var temp = FullTraversal(); //But we need to know where the train is positioned on this list:
                var lastTrack = on.Last;
                var distanceLooked = 0.00;
                var index = temp.IndexOf(on.Last);

                //Tells us the distance we've looked since there are tracks between where the train lies and the beginning of 'temp'
                var distanceToTrackEnd = on.Length - distance - Length;

                var signalFound = false;

                //First check if it stands under one...
                var signal = On.Last.Signal(CurrentDirection);
                if(signal != null) //Standing under a signal...
                {
                    signalObserved.obj = signal;
                    signalObserved.distance = distanceToTrackEnd - signal.DistanceFromTrackEnd;
                    signalFound = SignalSeenAndRecorded(ref currentVisibility, ref signalObserved);

                    // While the train is standing, the first signal found sets CurrentSignalSpeed.
                    // foundFirstSignal is passed to LookAheadSignal so the speed is set only once.
                    if(speed == 0 && !foundFirstSignal) {
                        foundFirstSignal = true;
                        var sig = (Signal)signalObserved.obj;
                        if(sig.IsProceed) {
                            CurrentSignalSpeed = sig.TargetSpeed / 3.6; //Initial signal speed is kph. Need it in m/s.
                        } else if(HasSignalWO && FirstSignalWO == sig.Description && sig.StartTrack == On.Last) {
                            CurrentSignalSpeed = 40 / 3.6;
                        } else {
                            CurrentSignalSpeed = 0;
                        }
                    }
                }

                // Scanning starts one entry past the last occupied track, at the end of that
                // track.
                if(!signalFound) {
                    index = On.Count;
                    distanceLooked = On.Length - Length - Distance;

                    LookAheadSignal(ref signalObserved, ref currentVisibility, ref foundFirstSignal, temp, ref distanceLooked, ref index, ref signalFound);
                }
            }
        }

        /// <summary>
        /// Walks the network items on and ahead of the train in order. The first character "S"
        /// marks signal entries.
        /// </summary>
        private void SignalLookAheadV2(ref DriverSees signalObserved, ref double currentVisibility) {
            var network = simulation.network;

            //Train will travel towards the front of the OnNetwork items first
            var tempTrav = new NetworkQueue();

            if(OnNetwork.Count > 0) {
                tempTrav.Enqueue(OnNetwork);
            }

            tempTrav.Enqueue(AheadNetwork);

            var foundFirstSignal = false;
            var signalFound = false;

            for(var i = 0; i < tempTrav.Count; i++) {
                var netID = tempTrav[i];
                var kind = netID.Substring(0, 1);
                if(kind == "S") {
                    var sig = (Signal)network.Get(netID).SimObject;
                    // Only signals facing the direction of travel are considered.
                    if(sig.SignalDirection == Veh2Sig(CurrentDirection)) {
                        signalObserved.obj = sig;
                        signalObserved.distance = DistanceToSignal(sig);

                        signalFound = SignalSeenAndRecorded(ref currentVisibility, ref signalObserved);

                        // A negative distance means the signal's start track ends behind the head,
                        // so it is not accepted and the scan goes on.
                        if(signalObserved.distance < 0) {
                            signalFound = false;
                        }

                        // While standing, the first facing signal sets CurrentSignalSpeed in m/s.
                        // A proceed aspect gives its target, and a written order for that signal
                        // starting on the current track gives 40 km/h. Anything else gives 0.
                        if(speed == 0 && !foundFirstSignal) {
                            foundFirstSignal = true;
                            if(sig.IsProceed) {
                                CurrentSignalSpeed = sig.TargetSpeed / 3.6; //Initial signal speed is kph. Need it in m/s.
                            } else if(HasSignalWO && FirstSignalWO == sig.Description && sig.StartTrack == On.Last) {
                                CurrentSignalSpeed = 40 / 3.6; //Written order speed is kph. Need it in m/s.
                            } else {
                                CurrentSignalSpeed = 0;
                            }
                        }

                        // Stops at the first accepted signal.
                        if(signalFound) {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sums track lengths through the signal's start track, then subtracts Length and Distance
        /// to measure from the head. With tracks of 200 and 300 m, the signal on the second, Length
        /// 150 and Distance 20, the result is 500 - 170 = 330. If the start track is not in the
        /// traversal, the unadjusted total is returned.
        /// </summary>
        private double DistanceToSignal(Signal signal) {
            var dist = 0.00;
            var track = signal.StartTrack;

            var s = FullTraversal();

            for(var j = 0; j < s.Count; j++) {
                dist += s[j].Length;
                if(s[j] == track) {
                    dist = dist - Length - Distance;
                    break;
                }
            }

            return dist;
        }

        /// <summary>
        /// Adds a stop for the first order when it is a StopShortOrder: order.Distance short of the
        /// end of each track the order is valid for. Returns the last such distance, or -1.
        /// </summary>
        private double LookAheadStopShort() {
            //NO ORDERS?!
            double stopShortDist = -1;
            if(CurrentOrders.Count > 0 && CurrentOrders.First.Value is StopShortOrder) {
                var order = (StopShortOrder)CurrentOrders.First.Value;

                var ct = StandardTraversal();

                var dist = 0.00;
                for(var i = 0; i < ct.Count; i++) {
                    var track = ct[i];

                    // Tracks the order does not apply to still advance dist, so later distances
                    // stay measured from the head.
                    if(!StopShortOrderIsValid(order, track)) {
                        if(i == 0) {
                            dist = DistanceInFront;
                        } else {
                            dist += track.Length;
                        }

                        continue;
                    }

                    if(i == 0) {
                        dist = DistanceInFront;
                    } else {
                        dist += track.Length;
                    }

                    // For a valid first track with DistanceInFront 50 and order.Distance 30, the
                    // stop lies at 20.
                    dist = dist - order.Distance;
                    stopShortDist = dist;

                    profile.Add(dist, 0, "StopShort");
                }
            }

            return stopShortDist;
        }

        /// <summary>
        /// For a StopAheadOrder, finds the last track in the behind, on and ahead lists that the
        /// order is valid for. It then places a stop at the point TrackOfDistance locates from that
        /// track using the train's length, measured along the standard traversal.
        /// </summary>
        private void LookAheadStopAhead() {
            //NO ORDERS?!
            if(CurrentOrders.Count > 0 && CurrentOrders.First.Value is StopAheadOrder) {
                var order = CurrentOrders.First.Value;


                var fullTr = new ConsistQueue();
                fullTr.Enqueue(Behind);
                fullTr.Enqueue(On);
                fullTr.Enqueue(Ahead);

                Track commandTrack = null;
                for(int i = 0; i < fullTr.Count; i++) {
                    Track t = fullTr[i];

                    if(StopAheadOrderValid(t)) {
                        commandTrack = t;
                    }
                }

                if(commandTrack != null) {
                    // Drops the leading tracks so the queue starts at the command track.
                    while(fullTr.Count > 0 && fullTr.Peek() != commandTrack) {
                        fullTr.Dequeue();
                    }

                    //Then get the track the distance back from my length
                    var dis = 0.00;
                    var realTrack = fullTr.TrackOfDistance(10, Length, ref dis); //10 is just a random number less than the default length

                    //ON RealTrack... Now look whether thats in my track list. If so, go
                    if(realTrack != null) {
                        var traversal = StandardTraversal();
                        // The stop is added only when that track lies on the current or ahead
                        // tracks.
                        if(traversal.Contains(realTrack)) {
                            //Ok, lets go. Remember, I want this effect to be that there head
                            var trackDistance = 0.00;
                            // Sums whole tracks up to the target, then adds the offset dis within
                            // it.
                            for(int i = 0; i < traversal.Count; i++) {
                                Track t = traversal[i];
                                if(t == realTrack) {
                                    trackDistance += dis;
                                    break;
                                } else {
                                    trackDistance += t.Length;
                                }
                            }

                            //Distance will currently be in traversal to end of my track. Remember my head? 
                            trackDistance -= DistanceOnThisTrack;

                            profile.Add(trackDistance, 0, "StopBehind");

                            // Standing within 5 m of the point completes the order.
                            if(Speed == 0 && trackDistance < 5) {
                                DoStopAheadOrder();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first occupied track, from the last occupied one onward, where Collision
        /// reports boundaries. It records that consist through CollisionDetection and adds a stop
        /// at its distance. Only one consist is handled per call.
        /// </summary>
        private void LookAheadConsist(ref DriverSees consistObserved, ref double currentVisibility, ref double distanceFromNextTrack) {
            distanceFromNextTrack = 0.00;

            if(on.Count > 0) {
                var temp = FullTraversal();
                for(var j = On.Count - 1; j < temp.Count; j++) {
                    if(temp[j].Occupied) {
                        var col = new Collision(temp[j], simulation.consistList.Consists, this);
                        if(col.Boundaries.Count > 0) {
                            CollisionDetection(ref consistObserved, col);
                            break;
                        }
                    }
                }
            }

            //Add the consist profile if there was one
            if(consistObserved.distance > -1) {
                profile.Add(consistObserved.distance, 0, (consistObserved.obj as Consist).ID, consistObserved.obj);
                // With this setting on, a couple order after turnarounds whose partner is the
                // consist just seen causes every order before it to be removed, calling
                // UpdateOrders after each removal.
                if((bool)simulation.Settings["TURNAROUNDIGNOREEXPERT"]) {
                    MovementOrder mo = null;
                    if(CoupleExistsAfterTurnArounds(ref mo)) {
                        if((consistObserved.obj as Consist).ID == ((CoupleOrder)mo).ID_Partner) {
                            while(mo != CurrentOrders.First.Value) {
                                CurrentOrders.RemoveFirst();
                                UpdateOrders();
                            }
                        }
                    }
                }

                // Visibility is capped at the consist's distance for the checks that follow in
                // ComputeLookAhead.
                if(currentVisibility > consistObserved.distance) {
                    currentVisibility = consistObserved.distance;
                }
            }
        }

        /// <summary>
        /// Scans forward from index, counting a track only when its far end lies within visibility.
        /// A signal found there is placed at that track's end. index and distanceLooked advance for
        /// every track, whether or not it is counted.
        /// </summary>
        private void LookAheadSignal(ref DriverSees signalObserved, ref double currentVisibility, ref bool foundFirstSignal, ConsistQueue temp, ref double distanceLooked, ref int index, ref bool signalFound) {
            while(temp.Count > index) {
                var t = temp[index];
                if(t.Length + distanceLooked <= currentVisibility) //So we don't spot it until about close...
                {
                    if(t.Signal(CurrentDirection) != null) {
                        signalObserved.obj = t.Signal(CurrentDirection);
                        signalObserved.distance = distanceLooked + t.Length;

                        signalFound = SignalSeenAndRecorded(ref currentVisibility, ref signalObserved);

                        if(speed == 0 && !foundFirstSignal) {
                            foundFirstSignal = true;
                            var sig = (Signal)signalObserved.obj;
                            if(sig.IsProceed) {
                                CurrentSignalSpeed = sig.TargetSpeed / 3.6; //Initial signal speed is kph. Need it in m/s.
                            } else if(HasSignalWO && FirstSignalWO == sig.Description && sig.StartTrack == On.Last) {
                                CurrentSignalSpeed = 10;
                            } else {
                                CurrentSignalSpeed = 0;
                            }
                        }

                        if(signalFound) {
                            break; //Get outta da loop yo!
                        }
                    }
                }

                index = index + 1;
                distanceLooked = distanceLooked + t.Length;
            }
        }

        /// <summary>
        /// Set by ComputeCrossingCrash. While true, ComputeLookAhead does not evaluate further
        /// crossing crashes.
        /// </summary>
        public bool IsCrashedAtCrossing { get; set; }

        public string MostRecentRRCrossingCrashName { get; set; }

        /// <summary>
        /// Draws q with Next(0, 100) and compares it with the group's probability for the current
        /// time of day. With a probability of 15, any q below 15 causes a crash; WillCrash forces
        /// one. A crash sets the emergency brake, schedules the call time and stores the crossing's
        /// ID.
        /// </summary>
        private void ComputeCrossingCrash(RRCrossing crossing) {
            var i = crossing.Group.CollisionProbability(simulation.timer.Now.TimeOfDay);
            var q = simulation.RandomProvider.Next(0, 100);
            if(q < i || crossing.Group.WillCrash) {
                IsCrashedAtCrossing = true;
                EmergencyBrakeTriggered = true;
                TimeToCallAboutCrossingCrash = simulation.FutureMinutes(0.2, 0.6);
                MostRecentRRCrossingCrashName = crossing.ID;
            }
        }

        /// <summary>
        /// The last occupied track followed by the tracks ahead. Index 0 is the current track,
        /// which the scans using it treat specially through DistanceInFront.
        /// </summary>
        internal ConsistQueue StandardTraversal() {
            //What tracks are we taking inot account of running the signal? For now, up to two tracks in the front (Its all that is in the temp list), and all behind
            var temp = new ConsistQueue();

            //Ensure we add 'on' first
            temp.Enqueue(on.Last);
            temp.Enqueue(ahead);

            return temp;
        }

        /// <summary>
        /// All occupied tracks merged with the tracks ahead. Index On.Count - 1 is taken as the
        /// last occupied track.
        /// </summary>
        internal ConsistQueue FullTraversal() {
            //What tracks are we taking inot account of running the signal? For now, up to two tracks in the front (Its all that is in the temp list), and all behind
            return ConsistQueue.Merge(on, ahead);
        }

        /// <summary>
        /// Applies only when the first order is a switch lock naming a lock on this track.
        /// Travelling against the lock's direction, the stop is at the lock. Otherwise it is Length
        /// + 2 further on, so the whole train passes it. With a head-relative lock position of 100
        /// and Length 60, that puts the stop at 162.
        /// </summary>
        private bool GlockFound(double distance, Track track) {
            var found = false;

            //GLOcks
            if(CurrentOrders.Count > 0) {
                var o = CurrentOrders.First.Value;
                if(o.MovementKind == MovementOrder.Kind.SwitchLock) {
                    var soo = o as SwitchLockOrder;

                    GLock glock;
                    if(track.HasGLock(soo.LockID, out glock)) {
                        if(Veh2Sig(CurrentDirection) == Opposite(glock.Direction)) {
                            distance = distance - Distance - Length - glock.Distance(CurrentDirection);
                            profile.Add(distance, 0, "GLOCK", glock);
                        } else {
                            distance = distance - Distance - Length - glock.Distance(CurrentDirection);
                            distance += Length + 2;
                            profile.Add(distance, 0, "GLOCK", glock);
                        }

                        found = true;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// True, and a stop is added at the given distance, only when the track has a spur for the
        /// direction of travel and the first order is a SpurOrder naming that spur.
        /// </summary>
        private bool SpursFound(double distance, Track track) {
            var found = false;

            //Spurs
            if(track.HasSpurForDirection(CurrentDirection)) {
                var spur = track.SpurForDirection(CurrentDirection);

                if(CurrentOrders.Count > 0) {
                    var o = CurrentOrders.First.Value;
                    if(o.MovementKind == MovementOrder.Kind.Spur) {
                        var os = o as SpurOrder;

                        if(os.Spur == spur.Name) {
                            profile.Add(distance, 0, "SPUR");
                            found = true;
                        }
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// True once the time since the first stop track was occupied reaches that entry's time in
        /// seconds. False when there are no stop tracks.
        /// </summary>
        private bool OccTimerExpired() {
            bool result = false;
            if(StopTracks.Count > 0) {
                if((simulation.timer.Now - StopTracks[0].track.OccupationTime).TotalSeconds >= StopTracks[0].time) {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// True only for a block-section track that is the first entry in StopTracks.
        /// </summary>
        private bool IsStopTrack(Track track) {
            bool result = true;
            if(!track.IsBlockSection) {
                result = false;
            }

            if(StopTracks.Count == 0) {
                result = false;
            } else if(StopTracks[0].track != track) {
                result = false;
            }

            return result;
        }
    }
}
