/*
 * Runs one simulation step for a consist. It orders a turnaround at a buffer or shunt limit, finds
 * the run of platform tracks where the consist should stop, places a platform stop marker on it,
 * and copies timetable departure data onto the tracks near that marker. It then updates what the
 * driver perceives: the look-ahead obstacle and the next signal or block section with its speed.
 * When the consist occupies at least one track, it also advances the position and runs the timed
 * driver actions: calls, spur exit, free shunting, movement orders, despawn and pending
 * turnarounds. Timed actions share DateTime fields in which DateTime.MaxValue means "not
 * scheduled", and each step clears and rebuilds the platform markers.
 */
using System;
using RenviRen.GamePlay;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Platforms;
using RenviRen.Interlocking;
using RenviRen.MovementOrders.FreeShunting;

namespace RenviRen.Vehicles {
	public partial class Consist {
	
		/// <summary>
		/// The stages run in a fixed order on every call: turnaround detection, platform stop
		/// placement, timetable sync, perception of the next signal or section, then movement and
		/// timed actions. The last group runs only while On holds at least one track.
		/// </summary>
		private void DoUpdate() {


			// A shunt move turns around when its head track (On.Last) ends at a buffer or shunt
			// limit. Other moves turn around only at a buffer, and only once the head track is the
			// last track of FullTraversal. Both cases are skipped when a turnaround already occurs
			// on that track.
			if (IsShuntMovement) {
				if (!TurnAroundOccursOn(On.Last) && (IsBuffer(On.Last, CurrentDirection) || IsShuntLimit(On.Last, CurrentDirection))) {
					DriverMakesTurnAroundOrder(On.Last);
				}
			} else {
				var full = FullTraversal();
				if (full.Count > 0 && On.Last == full.Last && !TurnAroundOccursOn(full.Last) && IsBuffer(On.Last, CurrentDirection)) {
					DriverMakesTurnAroundOrder(full.Last);
				}
			}

			
		
			// KittsList holds the occupied tracks followed by the tracks ahead. The loops below
			// walk it from its highest index down.
			ConsistQueue KittsList = new ConsistQueue();
			KittsList.Enqueue(On);
			KittsList.Enqueue(Ahead);

			

			ConsistQueue PlatformTrackStops = new ConsistQueue();
			Track currentPlatformTrack = null;
			string StationPlatformNumber = string.Empty;
			Platform TrackConsistPlatform = null;

			// Filled by reference in StopsAtThisStation and read again by the timetable sync, so
			// it keeps the value from the last call that reached StopsAtThisStation.
			PlatformItem timeTableStop = null; //stop will be used for current platform traversal

			// platform stop discovery (either timetable stop or fictitious stop)
			ClearPlatformMarkers();
			// The first pass only sets two flags. One records whether any track is the next
			// unvisited timetable stop at a platform the consist stops at. The other records
			// whether such a stop has a marker fitting this direction and length, or belongs to a
			// platform flagged IsTimeTableStop.
			var hasAtLeastATimeTabledStop = false;
			var hasATimetableStopWithMarker = false;
			for (int j = KittsList.Count - 1; j >= 0; j--) {
				currentPlatformTrack = KittsList[j];
				if (IsValidStop(currentPlatformTrack) && StopsAtThisStation(currentPlatformTrack.Platform.Station, ref timeTableStop) && StopsAtPlatform(currentPlatformTrack.Platform) && IsNextUnvisited(timeTableStop)) {
					hasAtLeastATimeTabledStop = true;
					PlatformStopMarkerItem marker;
					if (currentPlatformTrack.PlatformStopMarkers.TryFindItem(out marker, CurrentDirection, Length)) {
						hasATimetableStopWithMarker = true;
					}
					if (currentPlatformTrack.Platform.IsTimeTableStop) {
						hasATimetableStopWithMarker = true;
					}
				}
			}
			// The second pass gathers one contiguous run of tracks sharing a platform number. If
			// there is no timetabled stop, or none with a marker, any platform at the station
			// qualifies; otherwise only platforms accepted by StopsAtPlatform do.
			for (int j = KittsList.Count - 1; j >= 0; j--) {
				currentPlatformTrack = KittsList[j];
				if (IsValidStop(currentPlatformTrack) && StopsAtThisStation(currentPlatformTrack.Platform.Station, ref timeTableStop) && IsNextUnvisited(timeTableStop)) {
					if (!hasAtLeastATimeTabledStop || !hasATimetableStopWithMarker || StopsAtPlatform(currentPlatformTrack.Platform)) {
						// The first qualifying track fixes the platform number, and a later track
						// with another number ends the run.
						if (StationPlatformNumber == string.Empty) {
							StationPlatformNumber = currentPlatformTrack.Platform.Number;
						}
						if (currentPlatformTrack.Platform.Number != StationPlatformNumber) {
							break;
						}
						// The neighbour found through Opposite(Veh2Sig(CurrentDirection)) decides
						// whether the run continues. No neighbour ends the run after keeping this
						// track. A neighbour without a platform, or with another platform number,
						// also ends it. Only a neighbour with the same number lets the loop go on.
						var trackAhead = simulation.network.NextTrack(currentPlatformTrack, Opposite(Veh2Sig(CurrentDirection)));
						if (trackAhead == null) {
							PlatformTrackStops.Enqueue(currentPlatformTrack);
							TrackConsistPlatform = currentPlatformTrack.Platform;
							break;
						} else {
							if (!trackAhead.HasPlatform) {
								// The track is kept only if its type is the default value or
								// Block.
								if (currentPlatformTrack.TrackType == default(Track.Type) || currentPlatformTrack.TrackType == Track.Type.Block) {
									PlatformTrackStops.Enqueue(currentPlatformTrack);
									TrackConsistPlatform = currentPlatformTrack.Platform;
								}
								break;
							} else if (trackAhead.Platform.Number != StationPlatformNumber) {
								// With a different platform beyond, only a default-type track is
								// kept before the run ends.
								if (currentPlatformTrack.TrackType != default(Track.Type)) {
									break;
								}
								PlatformTrackStops.Enqueue(currentPlatformTrack);
								TrackConsistPlatform = currentPlatformTrack.Platform;
								break;
							} else {
								PlatformTrackStops.Enqueue(currentPlatformTrack);
								TrackConsistPlatform = currentPlatformTrack.Platform;
							}
						}
					}
				}
			}
			if (PlatformTrackStops.Count > 0) {
				// Tracks were gathered from the highest KittsList index down. Reverse puts them
				// back in KittsList order, so First and Last below follow that order.
				PlatformTrackStops.Reverse();
			}
			// PlatformCache keeps one run per platform. A new run replaces the cached one if it is
			// longer, or if it is shorter and ends on a different last track; an equal-length run
			// never replaces it. For example, if three tracks ending at T are cached and two
			// tracks ending at T are seen now, the cache stays and the three-track run is used.
			if (PlatformTrackStops.Count > 0 && TrackConsistPlatform != null) {
				if (PlatformCache.ContainsKey(TrackConsistPlatform)) {
					var cacheList = PlatformCache[TrackConsistPlatform];
					if (PlatformTrackStops.Count > cacheList.Count) {
						PlatformCache[TrackConsistPlatform] = PlatformTrackStops;
					} else if (PlatformTrackStops.Count < cacheList.Count) {
						if (PlatformTrackStops.Last != cacheList.Last) {
							PlatformCache[TrackConsistPlatform] = PlatformTrackStops;
						}
					}
				} else {
					PlatformCache.Add(TrackConsistPlatform, PlatformTrackStops);
				}
				PlatformTrackStops = PlatformCache[TrackConsistPlatform];
			}


			var found = false;
			// The first track in the run with a stop marker fitting this direction and length
			// receives the marker at that marker's StopPoint, and the search ends there.
			for (int k = 0; k < PlatformTrackStops.Count; k++) {
				var track = PlatformTrackStops[k];
				PlatformStopMarkerItem stopMarker = null;
				if (track.PlatformStopMarkers.TryFindItem(out stopMarker, CurrentDirection, Length)) {
					AddPlatformMarker(track, stopMarker.StopPoint, TrackConsistPlatform);
					found = true;
					break;
				}
			}
			if (!found) {
				// With no such marker, a one-track run is handled by
				// ComputeSingleTrackPlatformMarker, and a longer run is positioned from the
				// platform signal distances and PreferredStop. An empty run gets no marker.
				if (PlatformTrackStops.Count == 1) {
					ComputeSingleTrackPlatformMarker(PlatformTrackStops);
				} else if(PlatformTrackStops.Count > 1) {
					
					// possible issue with automatic turnouts, need to purge the double switch that lies before the train
					for (int k = 0; k < PlatformTrackStops.Count; k++) {
						// For each Interior track that has a switch whose SwitchStateRealLife is
						// Reverse, one track is dequeued from the front of the run. The inner
						// break limits this to one removal per such track.
						var track = PlatformTrackStops[k];
						if (track.TrackType == Track.Type.Interior) {
							foreach (var trackSwitch in track.switches) {
								if (trackSwitch.SwitchStateRealLife == Switch.State.Reverse) {
									PlatformTrackStops.Dequeue();
									break;
								}
							}
						}
					}

					
					// Each distance comes from the platform at one end of the run. Moving Left
					// takes the left distance from Last and the right distance from First; any
					// other direction swaps the ends.
					var distanceLeft = 0;
					var distanceRight = 0;
					if (CurrentDirection == Direction.Left) {
						distanceLeft = PlatformTrackStops.Last.Platform.DistanceSignalLeft;
						distanceRight = PlatformTrackStops.First.Platform.DistanceSignalRight;
					} else {
						distanceLeft = PlatformTrackStops.First.Platform.DistanceSignalLeft;
						distanceRight = PlatformTrackStops.Last.Platform.DistanceSignalRight;
					}

					// The usable stopping length is the run length minus both signal distances,
					// e.g. 300 - 20 - 30 = 250.
					var platformStopLength = (int) Math.Round(PlatformTrackStops.Length - distanceLeft - distanceRight);

					// Three independent blocks test PreferredStop. A value other than Right, Left
					// or Middle places no marker.
					var StopsAt = TrackConsistPlatform.PreferredStop;
					if (StopsAt == PreferredPlatformStop.Right) {
						if (CurrentDirection == Direction.Right) {
							// When moving toward the preferred end, the marker goes on the last
							// track, 10 short of distanceRight from its end: a 120-long track with
							// distanceRight 30 gives 80.
							AddPlatformMarker(PlatformTrackStops.Last, PlatformTrackStops.Last.Length - distanceRight - 10, TrackConsistPlatform);
						} else {
							// Otherwise the consist is placed against the preferred end only if
							// Length + 10 fits. The loop sums the lengths of the tracks before the
							// chosen one to get trackEndDistance. Example with tracks of 100 and
							// 150, the second chosen, distanceRight 30 and Length 120:
							// trackEndDistance is 250, and the position is 150 - (250 - 10 - 30 -
							// 120) = 60.
							if (Length + 10 <= platformStopLength) {
								var track = PlatformTrackStops.TrackOfDistance(distanceRight, Length + 10);
								if (track != null) {
									var length = 0;
									var trackEndDistance = 0;
									for (int i = 0; i < PlatformTrackStops.Count; i++) {
										if (PlatformTrackStops[i] == track) {
											trackEndDistance = track.Length + length;
											break;
										}
										length += PlatformTrackStops[i].Length;
									}
									var position = (int)Math.Floor(track.Length - (trackEndDistance - 10.0 - distanceRight - Length));
									AddPlatformMarker(track, position, TrackConsistPlatform);
								}
							} else {
								// When the consist does not fit, the marker goes on the last
								// track, 10 plus this direction's signal distance back from its
								// end.
								var distance = 0;
								if (CurrentDirection == Direction.Left) {
									distance = distanceLeft;
								} else {
									distance = distanceRight;
								}
								AddPlatformMarker(PlatformTrackStops.Last, PlatformTrackStops.Last.Length - 10 - distance, TrackConsistPlatform);
							}
						}
					}
					// Mirrors the Right case using distanceLeft. In the no-fit case the offset
					// uses distanceRight.
					if (StopsAt == PreferredPlatformStop.Left) {
						if (CurrentDirection == Direction.Left) {
							AddPlatformMarker(PlatformTrackStops.Last, PlatformTrackStops.Last.Length - distanceLeft - 10, TrackConsistPlatform);
						} else {
							if (Length + 10 <= platformStopLength) {
								var track = PlatformTrackStops.TrackOfDistance(distanceLeft, Length + 10);
								if (track != null) {
									var length = 0;
									var trackEndDistance = 0;
									for (int i = 0; i < PlatformTrackStops.Count; i++) {
										if (PlatformTrackStops[i] == track) {
											trackEndDistance = track.Length + length;
											break;
										}
										length += PlatformTrackStops[i].Length;
									}
									var position = (int)Math.Floor(track.Length - (trackEndDistance - 10.0 - distanceLeft - Length));
									AddPlatformMarker(track, position, TrackConsistPlatform);
								}
							} else {
								AddPlatformMarker(PlatformTrackStops.Last, PlatformTrackStops.Last.Length - 10 - distanceRight, TrackConsistPlatform);
							}
						}
					}
					// Middle centres the consist: closestPossibleCenter = (platformStopLength - 10
					// - Length) / 2, using integer division. With 250, Length 120 and
					// distanceRight 30, that gives 60 and a trackEndDistance of 210. On the second
					// of tracks 100 and 150, the position is 150 - (250 - 60 - 120 - 30) = 110.
					if (StopsAt == PreferredPlatformStop.Middle) {
						if (CurrentDirection == Direction.Left) {
							var closestPossibleCenter = (platformStopLength - 10 - Length) / 2;
							var trackEndDistance = closestPossibleCenter + distanceRight + Length;
							var track = PlatformTrackStops.TrackOfDistance(0, trackEndDistance);
							if (track != null) {
								var length = 0;
								var trackEndDistanceAccumulative = 0;
								for (int i = 0; i < PlatformTrackStops.Count; i++) {
									if (PlatformTrackStops[i] == track) {
										trackEndDistanceAccumulative = track.Length + length;
										break;
									}
									length += PlatformTrackStops[i].Length;
								}
								var position = (int)Math.Floor((double)(track.Length - (trackEndDistanceAccumulative - closestPossibleCenter - Length - distanceRight)));
								AddPlatformMarker(track, position, TrackConsistPlatform);
							}
						} else {
							var closestPossibleCenter = (platformStopLength - 10 - Length) / 2;
							var trackEndDistance = closestPossibleCenter + distanceLeft + Length;
							var track = PlatformTrackStops.TrackOfDistance(0, trackEndDistance);
							if (track != null) {
								var length = 0;
								var trackEndDistanceAccumulative = 0;
								for (int i = 0; i < PlatformTrackStops.Count; i++) {
									if (PlatformTrackStops[i] == track) {
										trackEndDistanceAccumulative = track.Length + length;
										break;
									}
									length += PlatformTrackStops[i].Length;
								}
								var position = (int)Math.Floor((double)(track.Length - (trackEndDistanceAccumulative - closestPossibleCenter - Length - distanceLeft)));
								AddPlatformMarker(track, position, TrackConsistPlatform);
							}
						}
					}
				}
			}

			// sync platform markers from timetable to current station
			if (!(bool) simulation.Settings["CTAEXPERT"] && timeTableStop != null && currentPlatformTrack != null && !currentPlatformTrack.CanOverridePID) {
				// currentPlatformTrack is the last track the second loop examined. A found marker
				// is recognised by its non-null platform.
				var marker = markers.Find(m => m.reason == MovementMarkerReason.Platform && m.platform == currentPlatformTrack.Platform);
				if (marker.platform != null) {
					// A copy of the run is trimmed from the back until its last track is the
					// marker's track. It is then trimmed from the front until its total length is
					// no more than marker.distance + Length. Each remaining track whose
					// PlatformTime time of day differs from the stop's departure takes the
					// departure time, card ID and train type.
					var KittsListAgain = new ConsistQueue();
					KittsListAgain.Enqueue(PlatformTrackStops);
					while (marker.track != KittsListAgain.Last && KittsListAgain.Count > 0) {
						KittsListAgain.DequeueLastIn();
					}
					while (KittsListAgain.Length > marker.distance + Length) {
						KittsListAgain.Dequeue();
					}
					for (int i = 0; i < KittsListAgain.Count; i++) {
						var track = KittsListAgain[i];
						if (track.PlatformTime.TimeOfDay != timeTableStop.Depart.TimeOfDay) {
							track.PlatformTime = timeTableStop.Depart;
							track.TargetPlatformCode = timeTableStop.CardID;
							track.CurrentPlatformCode = timeTableStop.CardID;
							track.TargetTrainType = timeTableStop.TrainType;
							track.CurrentPlatformTrainType = timeTableStop.TrainType;
						}
					}
				}
			}



			// The special pull-forward is issued only while stationary, when none is already in
			// progress and TurnAroundFittingError reports a problem.
			if (!SpecialPullForwardTurnAround && TurnAroundFittingError() && Speed == 0) {
				InstructSpecialPullForward();
			}

			PreComputeTurnAround(false);
			
            // The target distance is computed only when look-ahead finds an obstacle, and a Signal
            // obstacle is also shown to the driver first.
            var obstacle = ComputeLookAhead();
            DriverSeesConsist(profile);
			DriverSeesGLock(profile);
			if (obstacle.obj != null) {
				if (obstacle.obj is Signal) {
					DriverSeesSignal((Signal)obstacle.obj);
				}
				DriverCalculatesTargetDistance(obstacle);
			}

			// RESET THE CONSIST,s CurrentSignal BACK TO THE NEXT SIGNAL OK SPEED THAT THE CONSIST SEES 

			var nextSignalAheadDistance = 0.0;
			NextSignalAheadOfTrain(ref nextSignalAheadDistance);

			var apparentSignalDistance = 0.0;
			// The returned object and distance from this call drive the perception below, and the
			// distance is shown with one decimal and "m".
			var myNextSignalInfo = NextSignalAheadOfTrain(ref apparentSignalDistance);
			ObservedSignalDistanceIncVisibility = apparentSignalDistance.ToString("0.0") + "m";
			CurrentDistancePerceived = apparentSignalDistance;
			// The perceived signal is refreshed in three cases: it is a different signal;
			// CurrentSignalSpeed exceeds what the signal now allows (TargetSpeed / 3.6 in m/s, or
			// 0 when not proceed); or the consist is closer than the lesser of VisibleAt and the
			// head track's visibility. Otherwise the earlier reading stands. For example, a
			// TargetSpeed of 72 becomes 20 m/s and is shown as 72 km/h.
			if (myNextSignalInfo != null) {
				if (myNextSignalInfo is Signal) {
					var aSignal = myNextSignalInfo as Signal;
					if (aSignal != CurrentSignalPerceived) {
						CurrentSignalPerceived = aSignal;
						var CurrentSignalSpeedLimit = CurrentSignalPerceived.TargetSpeed / 3.6;
						StopIfGoingWrongWay(ref CurrentSignalSpeedLimit);
						CurrentTargetSpeedPerceived = CurrentSignalPerceived.IsProceed ? CurrentSignalSpeedLimit : 0;
						ObservedSignalIncVisibility = aSignal.Description + " showing " + (CurrentTargetSpeedPerceived * 3.6).ToString("0.#") + " km/h";
					} else if (CurrentSignalSpeed > (CurrentSignalPerceived.IsProceed ? CurrentSignalPerceived.TargetSpeed / 3.6 : 0)) {
						CurrentSignalPerceived = aSignal;
						var CurrentSignalSpeedLimit = CurrentSignalPerceived.TargetSpeed / 3.6;
						StopIfGoingWrongWay(ref CurrentSignalSpeedLimit);
						CurrentTargetSpeedPerceived = CurrentSignalPerceived.IsProceed ? CurrentSignalSpeedLimit : 0;
						ObservedSignalIncVisibility = aSignal.Description + " showing " + (CurrentTargetSpeedPerceived * 3.6).ToString("0.#") + " km/h";
					} else if (apparentSignalDistance < Math.Min(CurrentSignalPerceived.VisibleAt, On.Last.VisibilityGroup.Visibility)) {
						CurrentSignalPerceived = aSignal;
						var CurrentSignalSpeedLimit = CurrentSignalPerceived.TargetSpeed / 3.6;
						StopIfGoingWrongWay(ref CurrentSignalSpeedLimit);
						CurrentTargetSpeedPerceived = CurrentSignalPerceived.IsProceed ? CurrentSignalSpeedLimit : 0;
						ObservedSignalIncVisibility = aSignal.Description + " showing " + (CurrentTargetSpeedPerceived * 3.6).ToString("0.#") + " km/h";
					}
				} else {
					ObservedSignalIncVisibility = "-- none -- ";
				}

				// For a Track, the section is its BlockSection when IsBlockSection holds, and
				// otherwise sectionLeft or sectionRight for the direction. An occupied next track
				// in that section means 0; otherwise section.MaxSpeed applies. The same three
				// refresh rules as for signals apply, using only the head track's visibility.
				if (myNextSignalInfo is Track) {
					var track = myNextSignalInfo as Track;
					Section section;

					// get current block section
					if (CurrentDirection == Direction.Left) {
						if (!track.IsBlockSection) {
							section = track.sectionLeft;
						} else {
							section = track.BlockSection;
						}
					} else {
						if (!track.IsBlockSection) {
							section = track.sectionRight;
						} else {
							section = track.BlockSection;
						}
					}

					// get next track in block section

					var nextTrack = section.NextTrack(track, CurrentDirection);
					
					if (track != CurrentSectionPerceived) {
						CurrentSectionPerceived = track;
						ObservedBlockSectionIncVisibility = track.Description + " block signal showing " + (nextTrack.Occupied ? "0" : section.MaxSpeed.ToString()) + " km/h";
						CurrentTargetSpeedPerceived = nextTrack.Occupied ? 0 : section.MaxSpeed / 3.6;
					} else if (CurrentSignalSpeed > (nextTrack.Occupied ? 0 : section.MaxSpeed / 3.6)) {
						CurrentSectionPerceived = track;
						ObservedBlockSectionIncVisibility = track.Description + " block signal showing " + (nextTrack.Occupied ? "0" : section.MaxSpeed.ToString()) + " km/h";
						CurrentTargetSpeedPerceived = nextTrack.Occupied ? 0 : section.MaxSpeed / 3.6;
					} else if (apparentSignalDistance < On.Last.VisibilityGroup.Visibility) {
						CurrentSectionPerceived = track;
						ObservedBlockSectionIncVisibility = track.Description + " block signal showing " + (nextTrack.Occupied ? "0" : section.MaxSpeed.ToString()) + " km/h";
						CurrentTargetSpeedPerceived = nextTrack.Occupied ? 0 : section.MaxSpeed / 3.6;
					}
				} else {
					ObservedBlockSectionIncVisibility = "-- none -- ";
				}
			}



			//// UPDATE
			if (On.Count > 0) {

				// BaseInterval is read as milliseconds, so 200 becomes a 0.2 s step for the
				// Distance update.
				Interval = simulation.timer.BaseInterval / 1000.0;

                ComputeSpeed();

				// The wrong-exit call is scheduled 30 to 60 seconds ahead, only while unscheduled.
				// The next block places the call once that time passes, and
				// CallingAboutSignalWrongExit then stops both blocks.
				if (!DriverCommunication && Speed == 0 && !TrainContinuesInWrongDirection && NextSignalLeadsToWrongExit() && !CallingAboutSignalWrongExit) {
					if (TimeToCallAboutBeingStoppedforWrongSignalDirection == DateTime.MaxValue) {
						TimeToCallAboutBeingStoppedforWrongSignalDirection = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(30, 60));
					}
				}
				if (!DriverCommunication && Speed == 0 && !TrainContinuesInWrongDirection && NextSignalLeadsToWrongExit() && !CallingAboutSignalWrongExit) {
					if (TimeToCallAboutBeingStoppedforWrongSignalDirection < simulation.timer.Now) {
						CallingAboutSignalWrongExit = true;
						CallInForWrongDirectionAtSignal();
					}
				}
			

				// Spur exit only proceeds while stopped on a spur access track close to its end.
				// NotExitingSpur becomes WaitingForExitPermission and a request time is set.
				// WaitingForExitClear becomes ProceedExit once the retry time passes with no route
				// on the exit signal and BlockOK; a failed block retries 0.5 to 2 minutes later.
				// ProceedExit keeps calling TrySetRoute while those conditions hold.
				if (Speed == 0 && On.Last.IsSpurAccessTrack && DistanceInFront < DEPARTUREDELAY_NON_PASSENGERS) {
					if (SpurState == Spur.State.NotExitingSpur) {
						SpurState = Spur.State.WaitingForExitPermission;
					}
					if (SpurState == Spur.State.WaitingForExitPermission && TimeToRequestSpurExit == DateTime.MaxValue && !DriverCommunication) {
						TimeToRequestSpurExit = simulation.FutureMinutes(0.2, 1);
					}
					if (SpurState == Spur.State.WaitingForExitClear && On.Last.Spur.ExitSignal.AttachedRoute == null && On.Last.Spur.BlockOK && TimeToTryExitSpur < simulation.timer.Now) {
						TimeToTryExitSpur = DateTime.MaxValue;
						SpurState = Spur.State.ProceedExit;
					} else if (SpurState == Spur.State.WaitingForExitClear && On.Last.Spur.ExitSignal.AttachedRoute == null && !On.Last.Spur.BlockOK && TimeToTryExitSpur < simulation.timer.Now) {
						TimeToTryExitSpur = simulation.FutureMinutes(0.5, 2);
					}
					if (SpurState == Spur.State.ProceedExit && On.Last.Spur.ExitSignal.AttachedRoute == null && On.Last.Spur.BlockOK) {
						On.Last.Spur.TrySetRoute();
					}
				}

				// A free-shunt request is scheduled only when neither free-shunt time is set and
				// the current order is a valid free-shunt order.
				if (Speed == 0 && TimeToCallRequestFreeShunt == DateTime.MaxValue && TimeToTryTakeFreeShunt == DateTime.MaxValue && !DriverCommunication && CurrentFreeShuntOrder == null && CurrentOrderIsValidFreeShuntOrder()) {
					TimeToCallRequestFreeShunt = simulation.FutureMinutes(0.2, 0.5);
				}
				// After the retry time passes, the region named by the first order is taken
				// directly if takeable. Failing that, a takeable dependent region replaces the
				// variable and is taken. Otherwise a complaint is made if more than five minutes
				// have passed since TimeFreeShuntingWasAllowed, or a retry is scheduled 0.5 to 1
				// minute later.
				if (Speed == 0 && TimeToTryTakeFreeShunt < simulation.timer.Now && !DriverCommunication && CurrentFreeShuntOrder == null && CurrentOrders.Count > 0) {
					var inOrders = CurrentOrders.First.Value as FreeShuntOrder;
					if (inOrders != null) {
						var freeShuntingRegion = simulation.GetFreeShuntingRegionByName(inOrders.FreeShuntRegion);
						if (freeShuntingRegion != null) {
							if (freeShuntingRegion.IsTakeable) {
								DoFreeShuntOrder(freeShuntingRegion);
							} else if(freeShuntingRegion.HasTakeableDependentRegion(out freeShuntingRegion)) {
								freeShuntingRegion.Take();
							} else {
								var result = simulation.timer.Now - TimeFreeShuntingWasAllowed;
								if (result.TotalMinutes > 5) {
									CallDispatcherComplainFreeShuntProblem(inOrders);
								} else {
									TimeToTryTakeFreeShunt = simulation.FutureMinutes(0.5, 1);
								}
							}
						}
					}
				}


			


				// if we aren't going anywhere, we're able to call
                if (Speed > 0) {
                    // CommCycle is cleared on every step the consist moves.
                    CommCycle = false;
                }


				// perform movement
				Distance += Speed * Interval;
				// The consist moves on once the front track's Length is less than Distance plus
				// length.
				var track1 = On.Peek();
				if (track1.Length < Distance + length) {
					// reached the point before the previous track in the network ahead of us
					MoveTrainToNextTrack();
				}


				// The virtual-route complaint is scheduled once, 1 to 2 minutes ahead, and records
				// RequestExit as the problem.
				if (TimeToCallComplainVirtualRouteProblem == DateTime.MaxValue && IAmStoppedAtAVirtualSignal && IAmStoppedInUnMannedStackAndMustCall) {
					VirtualRouteProblem = TargetOrderInfo.TargetOrderProblem.RequestExit;
					TimeToCallComplainVirtualRouteProblem = simulation.FutureMinutes(1, 2);
				}
				




                //// MOVEMENT ORDERS (IF In Network) 
				if (Speed == 0) {
					// Movement orders run only while stopped, but the target order is checked on
					// every step. IsAtPlatformStop is cleared after that check.
					DoMovementOrders();
				} 	
                CheckAndDoTargetOrder();
				IsAtPlatformStop = false;

				if (Speed == 0 && !DriverCommunication) {
					ComputeTimeToCallAboutBeingStopped();
					ComputeTimeToCallAboutBeingStoppedAtVirtualSignal();
				}
				
				// This block runs on every step while IsAtDespawn holds. It marks the consist
				// ready to die and records its ID on On.First. It pays salary for a
				// correct-direction exit, reports unexpected wrong-line running, registers a GLock
				// entry, and complains if a different train was expected by the neighbour before
				// clearing that field.
				if (IsAtDespawn) {
					ReadyToDie = true;
					On.First.LastDespawnedTrainID = ID;
					if (On.Last.IsHeadedCorrectDirection(CurrentDirection, HeadedTowards)) {
						simulation.salary.Update(Salary.SalaryValues.TrainExitingRightTrack);
					}
                    if (On.First.IsWrongLine && !On.First.WrongLineWorkingIsActive) {
                        NeighbourCallsAboutUnexpectedWronglineTrain();
                    }

                    if (ExecutingGLockExit && !String.IsNullOrEmpty(ExecutingGLockExitNewID)) {
						simulation.RegisterNewGlockEntry(ExecutingGLockExitNewID, On.First);
					}
					
					if (On.First.NeighbourMustAcceptTrains) {
						if (On.First.TrainBeingSetToNeighbour != ID) {
							simulation.NeighbourComplainsBadTrainExit(On.First.Description, ID);
						}
						
						On.First.TrainBeingSetToNeighbour = String.Empty;
					}

				}


				// The flag is cleared before TurnAround runs, so a pending turnaround happens
				// once.
				if (Speed == 0 && TurnAroundWhenStopped) {
					TurnAroundWhenStopped = false;
					TurnAround();
				}
				
			}
	
		}

		/// <summary>
		/// Returns true only when the first unvisited timetable stop exists and shares stop's
		/// platform. stop must be non-null whenever such a next stop exists, because its Platform
		/// is read.
		/// </summary>
		private bool IsNextUnvisited(PlatformItem stop) {
			var answer = false;
			//a preferred check for most platform stops
			var next = FindFirstUnvisitedTimeTableStop();
			if (next != null && next.Platform == stop.Platform) {
				answer = true;
			}
			return answer;
		}

		/// <summary>
		/// True when the next AheadNetwork entry is "DESPAWN", at any distance.
		/// </summary>
		public bool IsPreparingToDespawn { get {
			var result = false;
			if (AheadNetwork.Count > 0 && AheadNetwork.First == "DESPAWN") {
				result = true;
			}
			return result;
		} }
		
		/// <summary>
		/// Adds to the despawn test the condition that DistanceInFront is below 50.
		/// </summary>
		public bool IsAtDespawn { get {
			var result = false;
			if (DistanceInFront < 50 && AheadNetwork.Count > 0 && AheadNetwork.First == "DESPAWN") {
				result = true;
			}
			return result;
		} }

		/// <summary>
		/// True whenever CurrentAIDispatcher is set.
		/// </summary>
		public bool IsInAIDispatcherArea { get {
			return CurrentAIDispatcher != null;
		} }

		public AIDispatcher CurrentAIDispatcher { get; set; }

	}
}
