/*
 * Moves a consist along its track queues and keeps its written-order and target-order state.
 * MoveTrainToNextTrack first takes tracks from `ahead` into `On` as the front passes track ends.
 * For each one it applies signal and section speeds, makes stack reservations, keeps the
 * route-network queues in step and checks switches, then recomputes the authorised target distance
 * and speed. A second loop releases the tracks the rear has left into `Behind`. The written-order
 * signal and crossing lists are created on first use and consumed from index 0. AntsNest retries a
 * route from a virtual signal on every clock tick, and TargetOrderInfo answers track and stack
 * questions from the first current order.
 */
using System;
using System.Collections.Generic;
using Common.Helpers;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Crossings;
using RenviRen.Interlocking;
using RenviRen.Interlocking.RouteSearching;
using RenviRen.MovementOrders;
using RenviRen.Serialization;
using RenviRen.Simulation;
using RenviRen.UI.Buttons;
using RenviRen.Vehicles.SignalProfiles;

namespace RenviRen.Vehicles
{
	public partial class Consist
	{
		/// <summary>
		/// The first loop runs while Distance - on.Length + Length is positive and takes one track
		/// from `ahead` per pass. For example, on.Length 300, Length 120 and Distance 190 give 10,
		/// so another track is entered. The second loop then drops tracks from the rear while
		/// Distance exceeds the length of the first track in `On`.
		/// </summary>
		private void MoveTrainToNextTrack()
		{
			// If the head of `ahead` is null, nothing is dequeued and the condition never changes,
			// so this counter ends the loop after 1000 passes.
			int limit = 1000; //don't freak out on a big, bad track list 
			while (Distance - on.Length + this.Length > 0) //that means will be on the next track.
			{
				// An empty `ahead` queue leaves nowhere further to go, so the front stays on the
				// last occupied track.
				if (ahead.Count <= 0)
				{
					break;
				}
				limit--;
				if (limit <= 0)
				{
					break;
				}
				Track nextTrack = ahead.Peek();

				// Only a track not already in `On` is entered. A track already occupied is just
				// dropped from `ahead` in the else branch below.
				if (nextTrack != null && !On.Contains(nextTrack))
				{

					// Fills a new queue from `Ahead` before `ahead` is dequeued below; this queue
					// later feeds the SignalProfile used for the target distance.
					ConsistQueue tempAhead = new ConsistQueue();
					tempAhead.Enqueue(this.Ahead);

					// The signal at the end of the last occupied track, in the direction of
					// travel, is the one the front passes on entering the next track.
					Signal nextSignal = on.Last.Signal(CurrentDirection);
					if (nextSignal != null)
					{
						// Signal speeds are in km/h and dividing by 3.6 gives m/s, so 60 km/h
						// becomes about 16.7 m/s.
						AuthorizedCurrentSpeed = nextSignal.TargetSpeed / 3.6;
						PassSignal(nextSignal);

						if (nextSignal.IsProceed)
						{
							// A turned-down proceed aspect caps the signal speed at PROPELLIMIT
							// and makes the train run on sight.
							if (nextSignal.SignalAspect == Signal.VisualAspect.TurnedDownProceed)
							{
								CurrentSignalSpeed = PROPELLIMIT;
								RunningOnSight = true;
							}
							else
							{
								CurrentSignalSpeed = nextSignal.TargetSpeed / 3.6; //convert kph to m/s
								// An engineering train entering a track that has a section in this
								// direction runs on sight, even on a normal proceed.
								if (IsEngineeringTrain && nextTrack.Section(CurrentDirection) != null)
								{
									RunningOnSight = true;
								}
								else
								{
									RunningOnSight = false;
								}
							}
							// Scans every track item in the signal's route. Each one with a
							// multiple-stop list for this direction replaces StopTracks, so the
							// last such track in the route wins.
							if (nextSignal.AttachedRoute != null)
							{
								for (int i = 0; i < nextSignal.AttachedRoute.ItemsArray.Count; i++)
								{
									RouteItem routeItem = nextSignal.AttachedRoute.ItemsArray[i];

									if (routeItem.AsObject is Track)
									{
										if (CurrentDirection == Direction.Left)
										{
											if (routeItem.AsTrack.MultipleStopThruLeft != null)
											{
												StopTracks.Clear();
												StopTracks.AddRange(routeItem.AsTrack.MultipleStopThruLeft.StopTracks);
											}
										}
										else
										{
											if (routeItem.AsTrack.MultipleStopThruRight != null)
											{
												StopTracks.Clear();
												StopTracks.AddRange(routeItem.AsTrack.MultipleStopThruRight.StopTracks);
											}
										}
									}
								}
							}
						}

						// Clears the last track's next link in the current direction once its
						// signal has been handled.
						on.Last.SetNext(null, CurrentDirection);
					}

					// These assignments overwrite the signal speed set above, in order: first the
					// section's maximum, then the profile speed for the next track if it exceeds
					// the profile's first entry.
					Section nextSection = nextTrack.Section(CurrentDirection);
					if (nextSection != null)
					{
						CurrentSignalSpeed = nextSection.MaxSpeed / 3.6;
					}
					if (this.profile.Track(ahead.Peek()) > this.profile[0].Speed)
					{
						CurrentSignalSpeed = this.profile.Track(ahead.Peek()) / 3.6;
					}

					var trackPriorToEnteringStack = nextTrack; //just to be clear
					var stack = trackPriorToEnteringStack.Stack(Veh2Sig(CurrentDirection));
					// When the next track leads into a stack and this train has no allocated track
					// there yet, it must reserve one now. Electric trains need a track with
					// catenary; other trains take any free track.
					if (stack != null) //when heading for a stack (also called spawntrack stack)
					{
						//first make a reservation if this is the first train to accept for the stack
						var reservedTrack = stack.AllocatedTrack(this);

						if (reservedTrack == null)
						{
							bool isReserved = false;
							if (stack.CanAcceptTrain) //otherwise stop and wait
							{
								if (this.Vehicles.IsElectricTrain && stack.HasCatenaryTrackAvailable)
								{
									var freetrack = stack.GetTrack(true);
									stack[freetrack].GetReservation(this);
									isReserved = true;
								}
								if (!this.Vehicles.IsElectricTrain && stack.HasTrackAvailable)
								{
									var freetrack = stack.GetTrack(false);
									stack[freetrack].GetReservation(this);
									isReserved = true;
								}
							}

							// If no reservation was made, because the stack cannot accept a train
							// or has no suitable track, the simulation ends with a severe message.
							if (!isReserved)
							{
								var msg = Loc.Get(83, "You have sent train TRAIN to STACK but have not obtained the proper authorization.  You are FIRED!");
								msg = StringHelper.MacroReplace(msg, StringHelper.Macro("STACK", stack.Spawn.FriendlyName,
																						"TRAIN", this.ID));
								simulation.EndSevere(Loc.Get(19, "Oh No!"), Loc.Get(14, "Grrr!"), msg);
							}
							else
							{
								// The stack's access link on the side opposite the spawn direction
								// is pointed at the allocated track. For a stack that is not
								// unmanned, the allocated track's link on that same side is
								// cleared.
								if (stack.Spawn.SpawnDirection == RenviRen.Direction.Left)
								{
									stack.Access.Right = stack.AllocatedTrack(this);
									if (stack.PersonnelType != SpawnStack.ManagerType.Unmanned)
									{
										stack.AllocatedTrack(this).Right = null;
									}
								}
								else
								{
									stack.Access.Left = stack.AllocatedTrack(this);
									if (stack.PersonnelType != SpawnStack.ManagerType.Unmanned)
									{
										stack.AllocatedTrack(this).Left = null;
									}
								}
								stack.ExpectingTrain = true;
							}
						}
					}

					//bonus fine for blocking a stack track
					if (nextTrack.IsStack && nextTrack.Reserved != this)
					{
						// Entering a stack track reserved for another train is penalised here only
						// when an electric train enters a track without catenary.
						if (Vehicles.IsElectricTrain && nextTrack.HasCatenary != true)
						{
							var msg = Loc.Get(83, "You have sent an unauthorised train to STACK.  You are FIRED!");
							msg = StringHelper.MacroReplace(msg, StringHelper.Macro("STACK", nextTrack.MemberOfStack.Spawn.FriendlyName,
																					"TRAIN", this.ID));
							simulation.EndSevere(Loc.Get(19, "Oh No!"), Loc.Get(14, "Grrr!"), msg);
						}
					}

					//pop off reservations
					if (StopTracks.Count > 0 && On.Last == this.StopTracks[0].track)
					{
						// The head stop track is dropped once the last occupied track, before this
						// entry, is that stop track.
						StopTracks.RemoveAt(0);
					}

					// The track is occupied and observers notified before it moves from `ahead` to
					// `On`; the AI dispatcher area and the movement operator are then updated with
					// the new front track.
					var trackBeingOccupied = ahead.Peek();
					trackBeingOccupied.Occupy();
					trackBeingOccupied.NotifyOccupation(this);

					On.Enqueue(ahead.Dequeue());
					SetAIDispatcherArea();
					this.MovOp.OccupyTrack(On.Last);

					RouteNetwork network = simulation.routeList.network;
					// Route-network item names for tracks are the description prefixed with T, the
					// same form SetAIDispatcherArea uses.
					string trackNetworkItem = "T" + trackBeingOccupied.Description;

					// For a track that is a network item, the next ahead-network item moves to
					// OnNetwork, or the track's own name if AheadNetwork is empty. Then up to five
					// more items follow while they are signals or end buttons, or while the
					// track's name still appears further on in AheadNetwork.
					if (network.Exists(trackNetworkItem))
					{
						if (AheadNetwork.Count > 0)
						{
							OnNetwork.Enqueue(AheadNetwork.Dequeue()); // and the item dequeued from the ahead network
						}
						else
						{
							OnNetwork.Enqueue(trackNetworkItem);
						}
						//maintain a couple of items in the tail end of the network in case a comparison is needed
						for (int i = 0; i < 5; i++)
						{
							var nextItem = AheadNetwork.Peek(0);

							if (!network.IsSignal(nextItem) && !network.IsEndButton(nextItem) && !AheadNetwork.Contains(trackNetworkItem))
							{
								break;
							}

							OnNetwork.Enqueue(AheadNetwork.Dequeue()); 
						} 
					}
					else if (trackBeingOccupied.linksToSwitches != null)
					{
						// For a track that is not a network item but links to switches, up to ten
						// ahead-network items are walked. Linked switches, signals and end buttons
						// move to OnNetwork and items starting with X are discarded. The walk
						// stops at a track, at a switch not linked to this track, or at an empty
						// item.
						var linkedCollection = new List<String>(trackBeingOccupied.linksToSwitches);

						for (int i = 0; i < 10; i++)
						{
							string nextItem = AheadNetwork.Peek(0);
							if (nextItem == String.Empty)
							{
								break;
							}
							if (network.IsSwitch(nextItem))
							{
								if (network.IsCrossing(nextItem) == false)
								{
									Switch obj = ((RouteNetworkSwitchItem)network.Get(nextItem)).SimObject as Switch;
									// facing point
									if (network.IsFacing(nextItem, Veh2Sig(CurrentDirection)))
									{
										// A facing point lying neither normal nor reverse derails
										// the train.
										if (obj.SwitchStateRealLife != Switch.State.Normal && obj.SwitchStateRealLife != Switch.State.Reverse)
										{
											this.Derailed = true;
										}
									}
									else
									{
										//is trailed
										var enteredDirection = network.GetSwitchPosition(OnNetwork.Last, nextItem, Veh2Sig(CurrentDirection));
										// A trailed point whose lie differs from the leg the train
										// came from, as reported by GetSwitchPosition with R or N,
										// is forced out of correspondence and marked trailed.
										if (enteredDirection == "R" && obj.SwitchStateRealLife != Switch.State.Reverse)
										{
											obj.SwitchStateRealLife = Switch.State.OutOfCorrespondence;
											obj.IsTrailed = true;
										}
										else if (enteredDirection == "N" && obj.SwitchStateRealLife != Switch.State.Normal)
										{
											obj.SwitchStateRealLife = Switch.State.OutOfCorrespondence;
											obj.IsTrailed = true;
										}
									}
								}
								// Removes the first character of the network item name before
								// comparing it with the track's linked switch names.
								if (linkedCollection.Contains(nextItem.Substring(1)) == false)
								{
									break;
								}
								OnNetwork.Enqueue(AheadNetwork.Dequeue()); // and the item dequeued from the ahead network
							}
							else if (network.IsEndButton(nextItem))
							{
								OnNetwork.Enqueue(AheadNetwork.Dequeue());
							}
							else if (network.IsTrack(nextItem))
							{
								break;
							}
							else if (network.IsSignal(nextItem))
							{
								OnNetwork.Enqueue(AheadNetwork.Dequeue());
							}
							else if (nextItem.StartsWith("X"))
							{
								AheadNetwork.Dequeue();
							}
						}
					}

					//signal distances

					double profileDistance = 0;
					Signal nextS = null;
					// Walks the profile built from the snapshot taken before entry, adding up
					// distances until a signal that governs this movement is found.
					SignalProfile sigProfile = new SignalProfile(this, tempAhead);
					foreach (var item in sigProfile.ToArray())
					{
						profileDistance += item.DistanceToNextSignal;
						var signal = item.SignalObject;

						if (signal != null)
						{
							//Train_Operation
							if (IsTrainMovement)
							{
								// For a train movement, the first enabled main signal counts, less
								// the distance already run on this track. A shunt signal at stop
								// also counts, but takes the profile's own stop-signal distance.
								// Other signals are passed over and their distances keep adding
								// up.
								if (signal.isMainSignal && signal.IsDisabled == false)
								{
									nextS = signal;
									profileDistance -= this.DistanceOnThisTrack;
									break;
								}
								else if (signal.isShuntSignal && signal.IsStop)
								{
									nextS = signal;
									profileDistance = sigProfile.DistanceToStopSignal;
									break;
								}
							}
							//Shunting_Operation
							else if (IsShuntMovement)
							{
								// For a shunting movement, the first signal of any kind is the
								// target.
								nextS = signal;
								profileDistance -= this.DistanceOnThisTrack;
								break;
							}
						}
					}
					// With no target signal, authority is unlimited in distance and the target
					// speed comes from LowestUnderTrainMS.
					if (nextS == null)
					{
						AuthorizedTargetDistance = double.MaxValue;
						AuthorizedTargetSpeed = LowestUnderTrainMS();
					}
					else
					{
						// For example, a 40 km/h signal 400 m ahead gives a target distance of 400
						// and a target speed of about 11.1 m/s.
						AuthorizedTargetDistance = profileDistance;
						AuthorizedTargetSpeed = nextS.TargetSpeed / 3.6;
					}
				}
				else if (nextTrack != null)
				{
					//this train has likely joined and is already occupying a paused train already
					ahead.Dequeue();
				}
			}

			// Releases tracks from the rear while Distance exceeds the length of the first
			// occupied track.
			while (Distance > on.Peek().Length)
			{
				Track oldTrack = On.Peek();
				oldTrack.Deoccupy();
				oldTrack.NotifyDeoccupation(this);

				foreach (RRCrossing crossing in oldTrack.Crossings)
				{
					// Removes this train's closure request from each crossing on the released
					// track. When the last request goes, a route-locked crossing is unlocked and
					// its route close request cleared.
					if (crossing.TrainsThatRequestedClosure.Contains(this.Guid))
					{
						crossing.TrainsThatRequestedClosure.Remove(this.Guid);
						if (crossing.RouteLocked && crossing.TrainsThatRequestedClosure.Count == 0)
						{
							crossing.RouteLocked = false;
							crossing.CloseAndLockRequestByRoute = false;
						}
					}
				}

				// delete back semaphore
				if (oldTrack.IsReserved)
				{
					var stack = oldTrack.Stack(Veh2Sig(CurrentDirection));

					// Falls back to the track's own spawn stack when no stack lies in the
					// direction of travel.
					if (stack == null && oldTrack.IsStack)
					{
						stack = oldTrack.SpawnTrackStack;
					}

					// If the front track holds a different, non-null reservation, the released
					// track's link in the direction of travel is pointed at the stack track
					// allocated to the released track's reservation. Otherwise the reservation is
					// cleared.
					if (On.Last.Reserved != oldTrack.Reserved && On.Last.Reserved != null)
					{
						if (CurrentDirection == Direction.Right)
						{
							oldTrack.Right = stack.AllocatedTrack(oldTrack.Reserved);
						}
						else
						{
							oldTrack.Left = stack.AllocatedTrack(oldTrack.Reserved);
						}
					}
					else
					{
						oldTrack.Reserved = null;
					}
					//
					// FREE SHUNTING
					//
					if (ExecutingGLockExit && stack != null)
					{
						// On a lock exit, the lock recorded in RecentGLock is returned and its
						// track links cleared. This happens only when it is the stack's switch
						// lock and no new lock ID is set.
						var myGLock = simulation.GetGLockByID(RecentGLock);
						if (stack.HasSwitchLock && stack.SwitchLock == myGLock)
						{
							if( string.IsNullOrEmpty(ExecutingGLockExitNewID) )
							{
								myGLock.Return();
								myGLock.Track.Left = null;
								myGLock.Track.Right = null;
							}
						}
					}
					if (ExecutingGLockEntry)
					{
						// On a lock entry, the named lock is returned once the train clears a
						// track whose stack, looked up against the direction of travel, holds that
						// lock; the entry flag is cleared at the same time.
						if (string.IsNullOrEmpty(ExecutingGLockEntryGLockID) == false)
						{
							if (oldTrack.HasStack)
							{
								SpawnStack someStack = oldTrack.Stack(Opposite(Veh2Sig(CurrentDirection)));
								var myGLock = simulation.GetGLockByID(ExecutingGLockEntryGLockID);
								if( myGLock != null && someStack != null )
								{
									if (someStack.SwitchLock == myGLock)
									{
										ExecutingGLockEntry = false;
										myGLock.Return();
										myGLock.Track.Left = null;
										myGLock.Track.Right = null;
									}
								}
							}
						}
					}
				}

				if (oldTrack.IsSpur)
				{
					// Leaving a spur's access track while heading opposite the spur's spawn
					// direction resets the spur and sets its latch section's direction flag to
					// neutral.
					if (oldTrack.Spur.AccessTrack == oldTrack && Veh2Sig(CurrentDirection) == Opposite(oldTrack.Spur.SpawnTrack.SpawnDirection))
					{
						oldTrack.Spur.Reset();
						oldTrack.Spur.LatchTrack.BlockSection.DirectionFlag = RenviRen.Direction.Neutral;
					}
				}

				if (oldTrack.RouteCount == 0)
				{
					// A released track with no routes loses its direction.
					oldTrack.direction = RenviRen.Direction.Neutral;
				}

				//detect train passing the stack access that is restricted
				if (oldTrack.HasStack)
				{
					// A restricted stack access that the train leaves is set to the direction of
					// travel instead of neutral.
					if (CurrentDirection == Direction.Left)
					{
						var stack = oldTrack.Stack(RenviRen.Direction.Right);
						if (stack != null && oldTrack == stack.Access && stack.RestrictIncoming)
						{
							oldTrack.direction = RenviRen.Direction.Left;
						}
					}
					else
					{
						var stack = oldTrack.Stack(RenviRen.Direction.Left);
						if (stack != null && oldTrack == stack.Access && stack.RestrictIncoming)
						{
							oldTrack.direction = RenviRen.Direction.Right;
						}
					}
				}

				//fix up so glitch where the use steps over a signal provides degraded signalling
				if (this.speed > 0)
				{
					// Moves Distance onto the next track, so 130 m on a 100 m track leaves 30 m.
					// This happens only while speed is positive.
					Distance -= on.Peek().Length;
				}

				// The last occupied track is never dequeued. Earlier ones move to Behind after
				// their OnNetwork items are trimmed.
				if (On.Count > 1)
				{
					Track dequeueTrack = On.Dequeue();
					CleanOnNetwork(dequeueTrack);
					Behind.Enqueue(dequeueTrack);
				}
			}
		}

		/// <summary>
		/// Shunt when IsShuntMovement is set, otherwise Train.
		/// </summary>
		public MovementType  CurrentMovementType 
		{
			get
			{
				MovementType current = MovementType.Train;
				if( IsShuntMovement )
					current = MovementType.Shunt;
				return current;
			}	
		}

		/// <summary>
		/// Only when the front track is outside, each track in the network ahead is checked against
		/// every neighbour dispatcher. The inner break leaves only the neighbour loop, so the last
		/// matching track along the queue decides; otherwise the result is null.
		/// </summary>
		internal void SetAIDispatcherArea()
		{
			AIDispatcher theDispatcher = null;
			if (On.Count > 0 && On.Last.IsOutside)
			{
				NetworkQueue netQ = ComputeNetworkAhead("T"+On.Last.Description);
				ConsistQueue q = simulation.routeList.network.ConvertToConsistQueue(netQ);
				for (int i = 0; i < q.Count; i++)
				{
					Track t = q.Peek(i);
					if (t != null)
					{
						foreach (AIDispatcher ai in simulation.Neighbours)
						{
							if (ai.Tracks.Contains(t))
							{
								theDispatcher = ai;
								break;
							}
						}
					}
				}
			}
			if (this.CurrentAIDispatcher != theDispatcher)
			{
				this.CurrentAIDispatcher = theDispatcher;
			}
		}

		/// <summary>
		/// Raises the `nd` callback, if set, before telling the movement operator the signal was
		/// passed.
		/// </summary>
		protected void PassSignal(Signal passed)
		{
			if (nd != null)
			{
				nd(this, passed);
			}

			MovOp.PassedSignal(passed);
		}

		/// <summary>
		/// Trims OnNetwork from its head. A track item, or a switch item whose linked track is
		/// still in `On`, ends the trim; other network items are removed. An item not in the
		/// network is left in place and checked again until the fixed pass count runs out.
		/// </summary>
		private void CleanOnNetwork(Track t)
		{
			RouteNetwork rn = simulation.routeList.network;
			for (int i = OnNetwork.Count - 1; i >= 0; i--)
			{
				string item = OnNetwork.Peek(0);

				if (rn.Exists(item))
				{
					if (rn.IsTrack(item))
					{
						Track t2 = rn.Get(item).SimObject as Track;
						if (On.Contains(t2))
							return;
						else
							OnNetwork.Dequeue();
					}
					else if (rn.IsSwitch(item))
					{
						Switch s = ((rn.Get(item)) as RouteNetworkSwitchItem).SimObject as Switch;
						if (On.Contains(s.LinkedTrack))
							return;
						else
							OnNetwork.Dequeue();
					}
					else
					{
						OnNetwork.Dequeue();
					}
				}
			}
		}

		/// <summary>
		/// True only when written-order signals exist and the first signal in the current profile
		/// is the first of them; any other first signal ends the search with false.
		/// </summary>
		public bool HasWrittenOrderForFirstSignal
		{
			get
			{
				bool writtenOrder = false;

				if (HasSignalWO)
				{
					SignalProfileItem[] items = CurrSigProfile.ToArray();
					foreach (var item in items)
					{
						if (item.SignalObject != null)
						{
							if (item.SignalObject.Description == FirstSignalWO)
							{
								writtenOrder = true;
								break;
							}
							else
							{
								break;
							}
						}
					}
				}
				return writtenOrder;
			}
		}

		public List<String> WOSignals
		{
			get
			{
				// Created on first access, so callers never see null.
				if (this.woSignals == null)
				{
					this.woSignals = new List<string>();
				}
				return woSignals;
			}
		}

		public bool HasSignalWO
		{
			get
			{
				return this.WOSignals.Count > 0;
			}
		}

		public string FirstSignalWO
		{
			get
			{
				var value = "";
				// Empty string when there are no written-order signals.
				if (HasSignalWO)
				{
					value = this.WOSignals[0];
				}
				return value;
			}
		}

		public void DumpFirstSignalWO()
		{
			if (HasSignalWO)
			{
				WOSignals.RemoveAt(0);
			}
		}

		public void DumpAllSignalWO()
		{
			WOSignals.Clear();
		}

		/// <summary>
		/// The getter shows the first entry or " -- ", and the setter appends rather than replaces.
		/// </summary>
		public string DEBUG_WOSignals
		{
			get
			{
				var value = " -- ";
				if (WOSignals.Count > 0)
				{
					value = WOSignals[0];
				}
				return value;
			}
			set
			{
				WOSignals.Add(value);
			}
		}

		/// <summary>
		/// Crossings order list that has yet to pass over actual crossing.
		/// </summary>
		public List<RRCrossingGroup> WOCrossings
		{
			get
			{
				if (woCrossings == null)
				{
					woCrossings = new List<RRCrossingGroup>();
				}
				return woCrossings;
			}
		}

		/// <summary>
		/// Stages crossing groups until HandOverWOCrossings appends them to WOCrossings and empties
		/// this list.
		/// </summary>
		public List<RRCrossingGroup> WOCrossingsPrepared
		{
			get
			{
				if (woCrossingsPrepared == null)
				{
					woCrossingsPrepared = new List<RRCrossingGroup>();
				}
				return woCrossingsPrepared;
			}
		}

		internal void HandOverWOCrossings()
		{
			WOCrossings.AddRange(WOCrossingsPrepared);
			WOCrossingsPrepared.Clear();
		}

		internal void RescindWOCrossings()
		{
			WOCrossings.Clear();
		}

		private void ExecuteNextWOCrossing()
		{
			// WOCrossings is consumed in order: NextWOCrossingIs compares the head with the
			// crossing's group, and this method removes the head.
			if (WOCrossings.Count > 0)
			{
				WOCrossings.RemoveAt(0);
			}
		}

		private bool NextWOCrossingIs(RRCrossing crossing)
		{
			bool value = false;
			if (WOCrossings.Count > 0)
			{
				if (WOCrossings[0] == crossing.Group)
				{
					value = true;
				}
			}
			return value;
		}

		/// <summary>
		/// Its constructor subscribes to the simulation clock, so every time change retries setting
		/// a route from a virtual signal at the train's front to Target.
		/// </summary>
		public class AntsNest
		{
			public AntsNest(Sim simulation, Consist parent)
			{
				this.Simulation = simulation;
				Parent = parent;
				simulation.timer.onTimeChange += new TimeChange(timer_onTimeChange);
			}

			private Sim Simulation { get; set; }
			private Consist Parent { get; set; }

			public bool DriverManaged { get; private set; }
			public EndButton Target { get; set; }

			/// <summary>
			/// The signal at the end of the front track in the direction of travel, returned only
			/// if it is virtual; otherwise, or with `On` empty, null.
			/// </summary>
			public Signal VirtualSignal
			{
				get
				{
					Signal signal = null;
				 
					if (Parent.On.Count > 0)
					{
						Signal sig = Parent.On.Last.Signal(Parent.CurrentDirection);
						if (sig != null)
						{
							if (sig.IsVirtual)
							{
								signal = sig;
							}
						}
					}
					return signal;
				}
			}

			void timer_onTimeChange(object sender, TimeChangeEventArgs e)
			{
				TrySetRoute();
			}

			/// <summary>
			/// A route is tried only when a target and a virtual signal exist, no train is seen
			/// ahead before the first signal, and the signal is neither proceed nor activated. The
			/// signal is marked Activated before the search and set back to Normal if no route is
			/// found, so the next tick tries again.
			/// </summary>
			void TrySetRoute()
			{
				if (Target != null)
				{
					if (VirtualSignal != null)
					{
						if (Parent.ISeeATrainAheadBeforeFirstSignal == false)
						{
							if (VirtualSignal.IsProceed == false)
							{
								if (VirtualSignal.IsActivated == false)
								{
									VirtualSignal.SignalAspect = Signal.VisualAspect.Activated;
									Interlocking.Interlocking.RouteCheck Errormsg;

									var route = Simulation.routeList.FindRoute(VirtualSignal, Target, out Errormsg);

									if (route != null)
									{
										
										Interlocking.Interlocking.SetRoute(Simulation, route);
									}
									else
									{
										VirtualSignal.SignalAspect = Signal.VisualAspect.Normal;
									}
								}
							}
						}
					}
				}
			}

			/// <summary>
			/// DriverManaged turns false when a non-virtual signal is passed, and OccupyTrack turns
			/// it true when a track is occupied with a virtual signal ahead.
			/// </summary>
			internal void PassedSignal(Signal signal)
			{
				if (signal.IsVirtual == false)
				{
					DriverManaged = false;
				}
			}


			internal void OccupyTrack(Track track)
			{
				if(VirtualSignal != null)
				{
					DriverManaged = true;
				}
			}

			#region Persistence

			public void Load(SimLoadSave.AntsNestData data)
			{

				DriverManaged = data.DriverManaged;
				// An empty saved target leaves Target unchanged; otherwise it is found by end
				// button name.
				if (string.IsNullOrEmpty(data.Target) == false)
				{
					Target = this.Simulation.EndButtonByName(data.Target);
				}
			}


			public SimLoadSave.AntsNestData Serialize()
			{
				var data = new SimLoadSave.AntsNestData();

				data.DriverManaged = DriverManaged;
				if (Target != null)
				{
					// Stores Target's FriendlyName, which Load passes to EndButtonByName.
					data.Target = Target.FriendlyName;
				}
				return data;
			}

			#endregion
		}

		/// <summary>
		/// Reads the consist's orders and occupied tracks on each access rather than caching them,
		/// so its answers follow changes to CurrentOrders.
		/// </summary>
		internal class TargetOrderInfo
		{
			private Consist train;

			private ConsistQueue On
			{
				get
				{
					return train.On;
				}
			}

			private Sim simulation
			{
				get
				{
					return train.simulation;
				}
			}

			public TargetOrderInfo(Consist train)
			{
				this.train = train;
			}

			#region Stack Info

			/// <summary>
			/// The stack that is departed from automatically once the train is ok to proceed past it.
			/// </summary>
			public NetworkStack Stack
			{
				get
				{
					NetworkStack stack = null;

					// The network stack holding the current target track, or null without a
					// target.
					if (CurrentTarget != null)
					{
						stack = simulation.GetNetworkStackByTrack(CurrentTarget);
					}

					return stack;
				}
			}

			public bool IsSupervisedArea
			{
				get
				{
					bool value = false;

					if (Stack != null)
					{
						if (Stack.PersonnelType == NetworkStack.ManagerType.Supervisor)
						{
							value = true;
						}
					}
					return value;
				}
			}

			#endregion

			#region Order Info

			public bool IsCurrentOrderTargetOrder
			{
				get
				{
					bool value = !(Order == null);
					return value;
				}
			}

			/// <summary>
			/// Checks the kind of the second order, the one queued after the current order.
			/// </summary>
			public bool IsNextOrder(MovementOrder.Kind kind)
			{
				bool value = false;

				if (train.CurrentOrders.Count > 1)
				{
					if (train.CurrentOrders.AsList[1].MovementKind == kind)
					{
						value = true;
					}
				}

				return value;
			}

			public string NextOrderCouplePartner
			{
				get
				{
					// Empty when there are fewer than two orders or the first is not a couple
					// order; null when the second order is not a CoupleOrder.
					string value = string.Empty;

					if (train.CurrentOrders.Count > 1)
					{
						if (train.CurrentOrders.First.Value.MovementKind == MovementOrder.Kind.Couple)
						{
							var partnerOrder = train.CurrentOrders.AsList[1] as CoupleOrder;
							value = partnerOrder != null ? partnerOrder.ID_Partner : null;
						}
					}

					return value;
				}
			}

			#endregion

			#region Track Info

			#region Current Track

			/// <summary>
			/// Returns the first track of the order that is not occupied
			/// </summary>
			internal Track CurrentTarget
			{
				get
				{
					// Looks up the first target track by its stored description.
					Track target = null;
					if (Order != null)
					{
						if (Order.TargetTracks.Count > 0)
						{
							target = simulation.TrackByDescription(Order.TargetTracks[0]);
						}
					}

					return target;
				}
			}

			internal TargetOrder Order
			{
				get
				{
					// Null unless the first current order is a TargetOrder.
					TargetOrder to = null;
					if (train.CurrentOrders.Count > 0)
					{
						if (train.CurrentOrders.First.Value is TargetOrder)
						{
							to = train.CurrentOrders.First.Value as TargetOrder;
						}
					}
					return to;
				}
			}

			int RemainingTracks
			{
				get
				{
					int count = 0;

					if (IsCurrentOrderTargetOrder)
					{
						count = Order.TargetTracks.Count;
					}
					return count;
				}
			}

			public enum TrackSequence
			{
				Current,
				Next,
				Any,
				Last
			}

			/// <summary>
			/// Compares by description: Current is index 0, Next index 1, Last the final entry and
			/// Any every entry. With targets A, B, C, track B matches Next and Any only.
			/// </summary>
			public bool TrackIs(Track track, TrackSequence seq)
			{
				bool value = false;

				if (IsCurrentOrderTargetOrder)
				{
					switch (seq)
					{
						case TrackSequence.Current:
							if (RemainingTracks >= 1)
							{
								if (Order.TargetTracks[0] == track.Description)
								{
									value = true;
								}
							}
							break;
						case TrackSequence.Next:
							if (RemainingTracks >= 2)
							{
								if (Order.TargetTracks[1] == track.Description)
								{
									value = true;
								}
							}
							break;
						case TrackSequence.Any:
							if (Order.TargetTracks.Contains(track.Description))
							{
								value = true;
							}
							break;
						case TrackSequence.Last:
							if (RemainingTracks >= 1)
							{
								if (Order.TargetTracks[Order.TargetTracks.Count - 1] == track.Description)
								{
									value = true;
								}
							}
							break;
						default:
							break;
					}
				}
				return value;
			}


			#endregion Current Track
			#region Access To Track

			/// <summary>
			/// Checks from the front track when keeping direction, or from the rear track, setting
			/// requiresTurnAround, when reversing. Only a virtual signal there counts. The first of
			/// its routes ending at the target fixes startSignal, and the end button is found from
			/// the target in that direction.
			/// </summary>
			internal bool ICanGetToNextTrackGoing(Direction direction, out bool requiresTurnAround, out Signal startSignal, out EndButton endButton)
			{
				bool value = false;

				requiresTurnAround = false;
				startSignal = null;
				endButton = null;
				 
				if (On.Count > 0)
				{
					if (Order != null)
					{
						if (Order.TargetTracks.Count > 0)
						{
							Track target = train.simulation.TrackByDescription(Order.TargetTracks[0]);

							Track onTrackToCheckFrom = null;
							if (direction == train.CurrentDirection)
							{
								onTrackToCheckFrom = On.Last;
							}
							else
							{
								onTrackToCheckFrom = On.First;
								requiresTurnAround = true;
							}

							Signal signal = onTrackToCheckFrom.Signal(direction);

							if (signal != null)
							{
								if (signal.IsVirtual)
								{
									RouteList rl = simulation.routeList;
									var routes = rl.FindMatchingRoutes(signal);

									foreach (var route in routes)
									{
										if (route.LastTrack == target)
										{
											value = true;
											startSignal = signal;
											var endName = simulation.routeList.network.GetFindFirstEndButton("T" + target, Consist.Veh2Sig(direction));
											endButton = simulation.EndButtonByName(endName);
											break;
										}
									}
								}
							}
						}
					}
				}
				return value;
			}

			#endregion Access To Track
			#region Track Content

			internal int TargetTrackRemainingCount
			{
				get
				{
					int value = 0;

					if (IsCurrentOrderTargetOrder)
					{
						value = Order.TargetTracks.Count;
					}
					return value;
				}
			}

			#endregion Train Content
			#region Stack Content

			internal bool IsAccessTrack(Track track)
			{
				bool value = false;

				// True if any network stack lists the track among its access tracks for accepting
				// trains.
				foreach (var stack in simulation.NetworkStacks)
				{
					if (stack.AccessTracksByPriority(NetworkStack.StackAction.Accept).Contains(track))
					{
						value = true;
						break;
					}
				}
				return value;
			}

			internal bool IsStackTrack(Track track)
			{
				bool value = false;

				// True if any network stack holds the track as one of its stack tracks.
				foreach (var stack in simulation.NetworkStacks)
				{
					if (stack.GetStackTrack(track) != null)
					{
						value = true;
						break;
					}
				}

				return value;
			}

			#endregion
			#region Temporary Authorisation

			public string AuthorisedTargetTrack { get; set; }

			/// <summary>
			/// Stores the current target's description. IsCurrentTargetAuthorised stays true only
			/// while the current target has that description, so moving to another target revokes
			/// it.
			/// </summary>
			internal void AuthoriseCurrentTarget()
			{
				if (CurrentTarget != null)
				{
					this.AuthorisedTargetTrack = CurrentTarget.Description;
				}
			}

			public bool IsCurrentTargetAuthorised
			{
				get
				{
					bool value = false;

					if (CurrentTarget != null)
					{
						if (CurrentTarget.Description == this.AuthorisedTargetTrack)
						{
							value = true;
						}
					}
					return value;
				}
			}

			#endregion

			#endregion

			#region Train Problems

			internal enum TargetOrderProblem
			{
				/// <summary>
				/// None is zero, so a default value means no problem.
				/// </summary>
				None = 0,
				TargetOccupied,
				TargetObstructed,
				CouplePartnerNotArrived,
				RequestTurnaroundAccess,
				DriverConfused,
				RequestExit
			}

			#endregion
		}

		internal delegate bool CustomFindSignal(RouteNetworkItem rni);
	}
}
