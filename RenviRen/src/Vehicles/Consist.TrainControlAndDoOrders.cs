/*
 * Works out how a consist reacts to the track ahead and runs its queued movement orders. Two
 * look-ahead routines walk a ConsistQueue of tracks in front of the consist and set target speeds
 * at the first and second signal or block boundary, using signal aspect and track occupancy.
 * DoMovementOrders checks the head of CurrentOrders with CheckOrder, dispatches it to a Do handler
 * that usually removes it, and repeats until a check fails or a handler ends the pass. The
 * renumber and timetable-assignment handlers change the ID between NotifyDeoccupation and
 * NotifyOccupation, so the occupied tracks are released under the old ID and taken again under the
 * new one.
 */
using Common.Helpers;
using RenviRen.Drivers;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Platforms;
using RenviRen.MovementOrders;
using RenviRen.MovementOrders.FreeShunting;
using RenviRen.Pathing;
using RenviRen.Prespawning;
using RenviRen.TimeTable;
using System;

namespace RenviRen.Vehicles
{
	public partial class Consist
	{
		/// <summary>
		/// Seeds the result from the MaxSpeed of the last queued track. It then scans from index 1
		/// and stops at the second signal facing CurrentDirection: that signal's TargetSpeed, 30
		/// for TurnedDownProceed, or 0 when it is not proceed. Before that, the scan also stops at
		/// the first adjacent pair with no signal where either track is a block section: 0 if the
		/// next track is occupied, otherwise its MaxSpeed. Example: signals on tracks 1 and 3, with
		/// track 3 at stop, give 0. If temp is null or empty, the ref value is left unchanged.
		/// </summary>
		private void DoTrainControlLookAheadForOverNextSignal(ConsistQueue temp, ref int overNextSignalTargetSpeed)
		{
			if (temp != null && temp.Count > 0)
			{
				overNextSignalTargetSpeed = temp[temp.Count - 1].MaxSpeed;
			}
			if (temp != null && temp.Count > 1)
			{
				int signalCount = 0;
				// Index 0 is skipped, so a signal on the first queued track is neither counted nor
				// checked.
				for (int i = 1; i < temp.Count; i++)
				{
					Signal signal = temp[i].Signal(CurrentDirection);
					if (signal != null)
					{
						signalCount++;
						if (signalCount == 2)
						{
							if (signal.IsProceed)
							{
								if (signal.SignalAspect == Signal.VisualAspect.TurnedDownProceed)
								{
									overNextSignalTargetSpeed = 30;
								}
								else
								{
									overNextSignalTargetSpeed = signal.TargetSpeed;
								}
							}
							else
							{
								overNextSignalTargetSpeed = 0;
							}
							break;
						}
					}
					else
					{
						// Only pairs inside the queue are tested, so a last track without a signal
						// cannot end the scan as a boundary.
						if (i + 1 < temp.Count)
						{
							Track track = temp[i];
							Track nextTrack = temp[i + 1];
							// These three branches end the scan alike whenever the current or the
							// next track is a block section; only the pair where neither is a
							// block section falls through.
							if (track.IsBlockSection && nextTrack.IsBlockSection)
							{
								if (nextTrack.Occupied)
								{
									overNextSignalTargetSpeed = 0;
									break;
								}
								overNextSignalTargetSpeed = nextTrack.MaxSpeed;
								break;
							}
							else
							{
								if (track.IsBlockSection && !nextTrack.IsBlockSection)
								{
									if (nextTrack.Occupied)
									{
										overNextSignalTargetSpeed = 0;
										break;
									}
									overNextSignalTargetSpeed = nextTrack.MaxSpeed;
									break;
								}
								else
								{
									if (nextTrack.IsBlockSection)
									{
										if (nextTrack.Occupied)
										{
											overNextSignalTargetSpeed = 0;
											break;
										}
										overNextSignalTargetSpeed = nextTrack.MaxSpeed;
										break;
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks temp from index 0 and accepts a signal or block boundary only if its distance is
		/// at most 1.0 beyond the distance already in tempDistanceToSignalOrBlockBoundary. An
		/// accepted point replaces both ref values. Example: a known distance of 200 accepts a
		/// boundary at 200.5 but ignores one at 250. Only a signal ends the loop; a later boundary
		/// must stay within 1.0 of the last accepted distance. A stop signal gives 0 only when
		/// DistanceToNextSignal is under 1500; otherwise it gives the front track's MaxSpeed.
		/// </summary>
		private void DoTrainControlLookAheadForFirstSignal(ConsistQueue temp, ref double tempDistanceToSignalOrBlockBoundary, ref int nextSignalTargetSpeed)
		{
			if (temp != null)
			{
				double distanceFromFront = this.On.Length - this.distance - this.Length;
				for (int i = 0; i < temp.Count; i++)
				{
					Signal signal = temp[i].Signal(CurrentDirection);
					if (signal != null)
					{
						if (distanceFromFront <= tempDistanceToSignalOrBlockBoundary + 1.0)
						{
							tempDistanceToSignalOrBlockBoundary = distanceFromFront;
							if (signal.IsProceed)
							{
								if (signal.SignalAspect == Signal.VisualAspect.TurnedDownProceed)
								{
									nextSignalTargetSpeed = 30;
								}
								else
								{
									nextSignalTargetSpeed = signal.TargetSpeed;
								}
							}
							else
							{
								if (this.DistanceToNextSignal < 1500.0)
								{
									nextSignalTargetSpeed = 0;
								}
								else
								{
									nextSignalTargetSpeed = this.On.Last.MaxSpeed;
								}
							}
							break;
						}
					}
					else
					{
						if (i + 1 < temp.Count)
						{
							Track track = temp[i];
							Track nextTrack = temp[i + 1];
							if (track.IsBlockSection && nextTrack.IsBlockSection)
							{
								if (distanceFromFront <= tempDistanceToSignalOrBlockBoundary + 1.0)
								{
									tempDistanceToSignalOrBlockBoundary = distanceFromFront;
									if (nextTrack.Occupied)
									{
										nextSignalTargetSpeed = 0;
									}
									else
									{
										nextSignalTargetSpeed = nextTrack.MaxSpeed;
									}
								}
							}
							else
							{
								if (track.IsBlockSection && !nextTrack.IsBlockSection)
								{
									if (distanceFromFront <= tempDistanceToSignalOrBlockBoundary + 1.0)
									{
										tempDistanceToSignalOrBlockBoundary = distanceFromFront;
										if (nextTrack.Occupied)
										{
											nextSignalTargetSpeed = 0;
										}
										else
										{
											nextSignalTargetSpeed = nextTrack.MaxSpeed;
										}
									}
								}
								else
								{
									if (nextTrack.IsBlockSection)
									{
										if (distanceFromFront <= tempDistanceToSignalOrBlockBoundary + 1.0)
										{
											tempDistanceToSignalOrBlockBoundary = distanceFromFront;
											if (nextTrack.Occupied)
											{
												nextSignalTargetSpeed = 0;
											}
											else
											{
												nextSignalTargetSpeed = nextTrack.MaxSpeed;
											}
										}
									}
									else
									{
										// When neither track is a block section, this path uses
										// signalAhead and DistanceToNextSignal. It sets the
										// distance without the 1.0 tolerance test.
										if (this.On.Last.AutomaticBlock != null && this.signalAhead != null)
										{
											if (this.DistanceToNextSignal < 1500.0)
											{
												nextSignalTargetSpeed = this.signalAhead.TargetSpeed;
											}
											else
											{
												nextSignalTargetSpeed = this.On.Last.MaxSpeed;
											}
											tempDistanceToSignalOrBlockBoundary = this.DistanceToNextSignal;
										}
									}
								}
							}
						}
						else
						{
							// The last queued track has no successor to pair with, so its section
							// ahead decides instead: 40 if that section's first track is occupied,
							// else the track's own MaxSpeed. The distance is neither tested nor
							// updated here.
							Track lastTrack = temp[i];
							Section section = lastTrack.Section(this.direction);
							if (section != null)
							{
								Track sectionFirstTrack = section.FirstTrack(this.direction);
								if (sectionFirstTrack.Occupied)
								{
									nextSignalTargetSpeed = 40;
								}
								else
								{
									nextSignalTargetSpeed = lastTrack.MaxSpeed;
								}
							}
						}
					}
					// Added after the checks, so the value tested at step i excludes temp[i]'s own
					// length.
					distanceFromFront += temp[i].Length;
				}
			}
		}

		public bool ForcedMoveToSuitablePlace
		{
			get
			{
				return this.forcedMoveToSuitablePlace;
			}
			set
			{
				this.forcedMoveToSuitablePlace = value;
			}
		}

		public Direction ForcedMoveDirection
		{
			get
			{
				return this.forcedMoveDirection;
			}
			set
			{
				this.forcedMoveDirection = value;
			}
		}

		public Direction ForcedMoveDirectionOriginal
		{
			get
			{
				return this.forcedMoveDirectionOriginal;
			}
			set
			{
				this.forcedMoveDirectionOriginal = value;
			}
		}

		/// <summary>
		/// A null-safe count test; the turnaround helpers call it before reading
		/// CurrentOrders.First.
		/// </summary>
		private bool HasMovementOrders()
		{
			bool result = false;
			if (this.CurrentOrders != null && this.CurrentOrders.Count > 0)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// True only when the head order is a turnaround that applies to the front track but fails
		/// CheckTurnAroundOrder. The short-circuit means the cast runs only after the kind test
		/// succeeds.
		/// </summary>
		private bool TurnAroundFittingError()
		{
			bool result = false;
			if (this.HasMovementOrders() && this.CurrentOrders.First.Value.MovementKind == MovementOrder.Kind.Turnaround && this.IsProblemExecutingTurnAroundOrder((TurnaroundOrder)this.CurrentOrders.First.Value))
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Both checks run up front, so CheckTurnAroundOrder is evaluated even when the turnaround
		/// does not apply to the front track.
		/// </summary>
		private bool IsProblemExecutingTurnAroundOrder(TurnaroundOrder order)
		{
			bool result = false;
			bool occursOnFrontTrack = this.TurnAroundOccursOn(this.On.Last);
			bool orderCheckPasses = this.CheckTurnAroundOrder(order);
			if (occursOnFrontTrack && !orderCheckPasses)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Starts as true and can be cleared by either of two tests: a named Track that resolves to
		/// another track, or a track outside the order's Station unless the order is DriverCreated.
		/// Example: no Track name, and the track lies outside Station on an order that is not
		/// driver-created, gives false. With no orders, or a head order that is not a turnaround,
		/// the result is false.
		/// </summary>
		private bool TurnAroundOccursOn(Track track)
		{
			bool result = false;
			if (this.HasMovementOrders())
			{
				if (this.CurrentOrders.First.Value.MovementKind == MovementOrder.Kind.Turnaround)
				{
					bool occurs = true;
					TurnaroundOrder turnaroundOrder = (TurnaroundOrder)this.CurrentOrders.First.Value;
					if (!string.IsNullOrEmpty(turnaroundOrder.Track))
					{
						if (this.simulation.TrackByDescription(turnaroundOrder.Track) != track)
						{
							occurs = false;
						}
					}
					if (!this.simulation.IsMemberOfStation(turnaroundOrder.Station, track))
					{
						if (!turnaroundOrder.DriverCreated)
						{
							occurs = false;
						}
					}
					result = occurs;
				}
			}
			return result;
		}

		/// <summary>
		/// Expects CurrentOrders to be non-null, unlike HasMovementOrders. An order whose check
		/// fails stays at the head and stops the loop. Every kind CheckOrder can accept has a case
		/// here. Renumber, TimeTableAssignment, Turnaround, SpotCars, SpotCarsSpecify, StableCars
		/// and ChangePassengers leave passEnded false, so the next head order runs in the same
		/// call. Renumber may replace CurrentOrders, and the loop then continues on the new list.
		/// </summary>
		private void DoMovementOrders()
		{
			bool passEnded = false;
			while (this.CurrentOrders.Count > 0 && !passEnded)
			{
				if (!this.CheckOrder(this.CurrentOrders.First.Value))
				{
					break;
				}
				switch (this.CurrentOrders.First.Value.MovementKind)
				{
				case MovementOrder.Kind.Spur:
					this.DoSpurOrder();
					passEnded = true;
					break;
				case MovementOrder.Kind.Couple:
					this.DoCoupleOrder();
					passEnded = true;
					break;
				case MovementOrder.Kind.Renumber:
					this.DoRenumberOrder();
					break;
				case MovementOrder.Kind.TimeTableAssignment:
					this.DoTimeTableAssignmentOrder();
					break;
				case MovementOrder.Kind.Turnaround:
					this.DoTurnAroundOrder();
					break;
				case MovementOrder.Kind.Call:
					this.DoCallOrder();
					passEnded = true;
					break;
				case MovementOrder.Kind.Uncouple:
					this.DoUnCoupleOrder();
					passEnded = true;
					break;
				case MovementOrder.Kind.ChangeDriver:
					this.DoChangeDriverOrder();
					passEnded = true;
					break;
				case MovementOrder.Kind.SpotCars:
					this.DoSpotCarsOrder();
					break;
				case MovementOrder.Kind.SpotCarsSpecify:
					this.DoSpotCarsSpecifyOrder();
					break;
				case MovementOrder.Kind.StableCars:
					this.DoStableCarsOrder();
					break;
				case MovementOrder.Kind.PullUp:
					this.DoPullUpOrder();
					passEnded = true;
					break;
				case MovementOrder.Kind.StopShort:
					this.DoStopShortOrder();
					passEnded = true;
					break;
				case MovementOrder.Kind.StopAhead:
					this.DoStopAheadOrder();
                    passEnded = true;
                    break;
				case MovementOrder.Kind.SwitchLock:
					this.DoSwitchLockOrder();
					passEnded = true;
					break;
				case MovementOrder.Kind.ChangePassengers:
					this.DoChangePassengersOrder();
					break;
				}
			}
		}

		/// <summary>
		/// Consumes the head order and refreshes derived state through UpdateOrders.
		/// </summary>
		private void DoChangePassengersOrder()
		{
			MovementOrder value = this.CurrentOrders.First.Value;
			this.CurrentOrders.RemoveFirst();
			this.UpdateOrders();
		}

		/// <summary>
		/// Scans from the head. It returns true and sets mo only when a Couple is reached with
		/// nothing but Turnaround orders before it. Examples: [Turnaround, Couple] gives true with
		/// mo set to that Couple; [Turnaround, Renumber, Couple] gives false with mo untouched; an
		/// empty list, or one with only Turnarounds, gives false.
		/// </summary>
		private bool CoupleExistsAfterTurnArounds(ref MovementOrder mo)
		{
			bool onlyTurnaroundsOrCouples = true;
			bool coupleFound = false;
			foreach (MovementOrder movementOrder in this.CurrentOrders)
			{
				if (movementOrder.MovementKind != MovementOrder.Kind.Turnaround && movementOrder.MovementKind != MovementOrder.Kind.Couple)
				{
					onlyTurnaroundsOrCouples = false;
					break;
				}
				if (movementOrder.MovementKind == MovementOrder.Kind.Couple)
				{
					coupleFound = true;
					mo = movementOrder;
					break;
				}
			}
			bool result;
			if (onlyTurnaroundsOrCouples)
			{
				result = coupleFound;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// The order is removed before the request, so the consist list receives it already
		/// detached from CurrentOrders.
		/// </summary>
		private void DoUnCoupleOrder()
		{
			UncoupleOrder uncoupleOrder = this.CurrentOrders.First.Value as UncoupleOrder;
			this.CurrentOrders.RemoveFirst();
			this.simulation.consistList.RequestUncouple(this, uncoupleOrder);
		}

		/// <summary>
		/// Passes CoupleTarget along with the detached order; the target is taken as already set
		/// when this runs.
		/// </summary>
		private void DoCoupleOrder()
        {
            CoupleOrder coupleOrder = this.CurrentOrders.First.Value as CoupleOrder;
            this.CurrentOrders.RemoveFirst();
            this.simulation.consistList.RequestCouple(this, this.CoupleTarget, coupleOrder);
        }

		/// <summary>
		/// StableCars, SpotCars and SpotCarsSpecify orders all go through RequestFreeShunt after
		/// removal from the queue.
		/// </summary>
		private void DoStableCarsOrder()
		{
			StableCarsOrder stableCarsOrder = this.CurrentOrders.First.Value as StableCarsOrder;
			this.CurrentOrders.RemoveFirst();
			this.simulation.consistList.RequestFreeShunt(this, stableCarsOrder);
		}

		private void DoSpotCarsSpecifyOrder()
		{
			SpotCarsSpecifyOrder spotCarsSpecifyOrder = this.CurrentOrders.First.Value as SpotCarsSpecifyOrder;
			this.CurrentOrders.RemoveFirst();
			this.simulation.consistList.RequestFreeShunt(this, spotCarsSpecifyOrder);
		}

		private void DoSpotCarsOrder()
		{
			SpotCarsOrder spotCarsOrder = this.CurrentOrders.First.Value as SpotCarsOrder;
			this.CurrentOrders.RemoveFirst();
			this.simulation.consistList.RequestFreeShunt(this, spotCarsOrder);
		}

		/// <summary>
		/// The None type clears HasDriver; any other type sets it and places the descriptor. When
		/// the consist gains a driver, meaning the previous type was default or None, a shunting
		/// call may be scheduled. It is set at TimeOut plus RandomProvider.Next(30) seconds.
		/// </summary>
		private void DoChangeDriverOrder()
		{
			ChangeDriverOrder changeDriverOrder = this.CurrentOrders.First.Value as ChangeDriverOrder;
			this.CurrentOrders.RemoveFirst();
			Driver.Type previousDriverType = this.DriverType;
			this.DriverType = changeDriverOrder.DriverType;
			if (this.DriverType != Driver.Type.None)
			{
				this.HasDriver = true;
				if (previousDriverType == default(Driver.Type) || previousDriverType == Driver.Type.None)
				{
					if (this.CheckIfCallIsNecessaryForShunting())
					{
						this.TimeToCallForShunting = this.TimeOut.AddSeconds(this.simulation.RandomProvider.Next(30));
					}
				}
				Consist.TryPlaceDescriptor(this);
			}
			else
			{
				this.HasDriver = false;
			}
			this.UpdateOrders();
		}

		/// <summary>
		/// The order is not removed here, so later passes dispatch it again. DoingCallOrder keeps
		/// CallInForOrder from being repeated.
		/// </summary>
		private void DoCallOrder()
		{
			if (!this.DoingCallOrder)
			{
				this.DoingCallOrder = true;
				this.CallInForOrder();
			}
		}

		/// <summary>
		/// Mirrors the position for the new direction. Example: On.Length 500, Length 100 and
		/// distance 50 give Distance 350. Reversing On and OnNetwork makes On.Last the new front.
		/// Ahead is flushed because it was built for the old direction. The mode depends on
		/// IsLocoHauled, and the timeout is TurnAroundTime scaled by 1000.
		/// </summary>
		internal void TurnAround()
		{
			if (this.CurrentDirection == Direction.Right)
			{
				this.CurrentDirection = Direction.Left;
			}
			else
			{
				this.CurrentDirection = Direction.Right;
			}
			this.Distance = this.On.Length - this.Length - this.distance;
			this.On.Reverse();
			this.OnNetwork.Reverse();
			this.Ahead.Flush();
			this.ClearTurnAroundMarkers();
			if (this.vehicles.IsLocoHauled)
			{
				this.ConsistMode = Mode.ChangingDirection;
			}
			else
			{
				this.ConsistMode = Mode.SwitchingCab;
			}
			this.PlatformCache.Clear();
			this.SetTimeOut(this.vehicles.TurnAroundTime * 1000);
			this.NeedsToExecuteDepartureProcedure = true;
		}

		/// <summary>
		/// Does the same reversal as TurnAround, and also handles stacks and consumes the order.
		/// The order is read before RemoveFirst. With StackTurnAround set, On.Last.MemberOfStack
		/// must be non-null. The access track's signal is read in the new direction. If the access
		/// track is unreserved, its link on the side opposite SpawnDirection's mirror is cleared:
		/// Right when the spawn direction is Left, else Left.
		/// </summary>
		private void DoTurnAroundOrder()
		{
			if (this.CurrentDirection == Direction.Right)
			{
				this.CurrentDirection = Direction.Left;
			}
			else
			{
				this.CurrentDirection = Direction.Right;
			}
			this.Distance = this.On.Length - this.Length - this.distance;
			this.On.Reverse();
			this.OnNetwork.Reverse();
			this.Ahead.Flush();
			TurnaroundOrder turnaroundOrder = (TurnaroundOrder)this.CurrentOrders.First.Value;
			if (turnaroundOrder.StackTurnAround)
			{
				this.WaitingOnStack = true;
				SpawnStack memberOfStack = this.On.Last.MemberOfStack;
				if (memberOfStack.WaitForSignal)
				{
					this.StackWaitForSignal = memberOfStack.Access.Signal(this.CurrentDirection);
				}
				Track access = memberOfStack.Access;
				if (access.Reserved == null)
				{
					if (memberOfStack.Spawn.SpawnDirection == RenviRen.Direction.Left)
					{
						access.Right = null;
					}
					else
					{
						access.Left = null;
					}
				}
			}
			this.CurrentOrders.RemoveFirst();
			this.ClearTurnAroundMarkers();
			if (this.vehicles.IsLocoHauled)
			{
				this.ConsistMode = Mode.ChangingDirection;
			}
			else
			{
				this.ConsistMode = Mode.SwitchingCab;
			}
			this.PlatformCache.Clear();
			this.UpdateOrders();
			this.SetTimeOut(this.vehicles.TurnAroundTime * 1000);
			this.NeedsToExecuteDepartureProcedure = true;
			if (this.SpecialPullForwardTurnAround)
			{
				this.SpecialPullForwardTurnAround = false;
			}
		}

		/// <summary>
		/// Set by DoRenumberOrder to the ID before renumbering. It is compared with the timetable's
		/// non-extra ID and removed from the multiplayer known IDs.
		/// </summary>
		public string PreviousID { get; set; }

		private void DoRenumberOrder()
		{
			bool removeDriverAtEnd = false;
			this.PreviousID = this.ID;
			RenumberOrder renumberOrder = this.CurrentOrders.First.Value as RenumberOrder;
			// Occupation is released under the old ID here and taken again at the end, once the ID
			// and orders are final.
			Consist.NotifyDeoccupation(this);
			this.ID = renumberOrder.RenumberID;
			// The descriptor is updated when the order asks for TNVUpdate or when the TNVEXPERT
			// setting is false.
			if (renumberOrder.TNVUpdate || !(bool)this.simulation.Settings["TNVEXPERT"])
			{
				Consist.UpdateDescriptor(this);
			}
			this.CurrentOrders.RemoveFirst();
			// Read before CurrentOrders may be replaced below. A following ChangeDriver to None is
			// remembered, so the driver is still removed even if that order is discarded.
			if (this.CurrentOrders.Count > 0 && this.CurrentOrders.First.Value.MovementKind == MovementOrder.Kind.ChangeDriver && (this.CurrentOrders.First.Value as ChangeDriverOrder).DriverType == Driver.Type.None)
			{
				removeDriverAtEnd = true;
			}
			string nonExtraID;
			// The timetable lookup uses the non-extra ID and the day of week of the current
			// simulation time.
			bool isExtra = this.simulation.schedule.IsExtra(this.ID, out nonExtraID);
			DateHelper.Day dayOfWeek = DateHelper.GetDayOfWeek(this.simulation.timer.Now);
			TimeTableItem timeTableItem = this.simulation.schedule.FindItem(nonExtraID, dayOfWeek);
			if (timeTableItem != null)
			{
				this.TrainInstructions = timeTableItem.TrainInstructions;
				// Extras get an empty order list. Regular trains take the timetable orders only
				// when DoNotTakeMOOnRenumber is false and PreviousID differs from nonExtraID;
				// otherwise the current orders are kept.
				if (isExtra)
				{
					this.CurrentOrders = new MovementOrderList();
				}
				else
				{
					if (!timeTableItem.DoNotTakeMOOnRenumber && this.PreviousID != nonExtraID)
					{
						if (timeTableItem.Orders != null)
						{
							this.CurrentOrders = new MovementOrderList(timeTableItem.Orders);
						}
						else
						{
							this.CurrentOrders = new MovementOrderList();
						}
					}
				}
				this.PreparedOrders = new MovementOrderList();
				this.Train_Type = timeTableItem.Train_Type;
				this.HeadedTowards = timeTableItem.HeadedTowards;
				this.ExitFullName = timeTableItem.End_NX;
				this.StartNX = timeTableItem.Start_NX;
				this.EndNX = timeTableItem.End_NX;
				this.Origin = timeTableItem.Origin;
				this.Destination = timeTableItem.Destination;
				// Snapshot of the old stops, taken before clearing, for HandoverPlatformStops.
				PlatformItemList previousPlatformItemList = new PlatformItemList(this.PlatformStops.ToArray());
				this.CurrentDelay = 0;
				this.CurrentDelayLocation = string.Empty;
				this.PlatformStops.Clear();
				PlatformItem[] platformStops = timeTableItem.GetPlatformStops();
				// A spawn time already in the past is moved to now, together with ExpectedTime,
				// before reference dates are computed from ExpectedTime.
				if (this.SpawnTime < this.simulation.timer.Now)
				{
					this.ExpectedTime = this.simulation.timer.Now;
					this.SpawnTime = this.ExpectedTime;
				}
				if (isExtra)
				{
					// Extra stops are copied with departure set to now. A stop whose Arrive is
					// DateTime.MaxValue becomes DepartOnly; the others become ArriveDepart.
					foreach (PlatformItem platformItem in platformStops)
					{
						PlatformItem.PlatformStopType stopType = PlatformItem.PlatformStopType.ArriveDepart;
						bool isDepartOnly = platformItem.Arrive == DateTime.MaxValue;
						if (isDepartOnly)
						{
							stopType = PlatformItem.PlatformStopType.DepartOnly;
						}
						this.PlatformStops.Add(new PlatformItem(platformItem.Platform, platformItem.Arrive, this.simulation.timer.Now, stopType, platformItem.CardID, platformItem.TrainType, platformItem.UIInfo));
						this.SyncPlatformStops();
					}
				}
				else
				{
					for (int i = 0; i < platformStops.Length; i++)
					{
						TimeTableItem.ComputeReferenceDate(this.ExpectedTime, platformStops[i]);
					}
					this.PlatformStops.AddRange(platformStops);
					this.SyncPlatformStops();
				}
				if (!isExtra)
				{
					ConsistList.HandoverPlatformStops(this, previousPlatformItemList, renumberOrder.UserCreated);
					ConsistList.DoPlatformChecks(this, this.simulation);
				}
				Consist.AcquirePath(timeTableItem, this);
			}
			else
			{
				// With no timetable item, soft orders stored under the new ID replace
				// CurrentOrders; if none exist, the orders stay as they were.
				if (this.simulation.SoftOrders.ContainsKey(this.ID))
				{
					this.CurrentOrders = new MovementOrderList(this.simulation.SoftOrders[this.ID]);
				}
			}
			this.OriginalSpawnTrack = null;
			this.PlatformStopsHistory.Clear();
			this.RescindWOCrossings();
			this.PreparedOrders = new MovementOrderList();
			if (removeDriverAtEnd)
			{
				this.HasDriver = false;
				this.DriverType = Driver.Type.None;
			}
			Consist.NotifyOccupation(this);
			this.UpdateOrders();
			this.simulation.consist_onStopOrStart(this);
			// Keeps the multiplayer known-ID set in step with the rename.
			if (simulation.Multiplayer.Enabled)
			{
				simulation.Multiplayer.RemoveKnownID(this.PreviousID);
				simulation.Multiplayer.AddKnownID(this.ID);
            }
		}

		/// <summary>
		/// Tells each occupied track in On that this consist has left it; paired with
		/// NotifyOccupation around ID changes.
		/// </summary>
		internal static void NotifyDeoccupation(Consist consist)
		{
			for (int i = 0; i < consist.On.Count; i++)
			{
				consist.On[i].NotifyDeoccupation(consist);
			}
		}

		internal static void NotifyOccupation(Consist consist)
		{
			for (int i = 0; i < consist.On.Count; i++)
			{
				consist.On[i].NotifyOccupation(consist);
			}
		}

		/// <summary>
		/// Does nothing when the item or its Path is null, leaving any earlier path in place.
		/// RoutingPath and DetailedPath are built from the same DetailedPath instance.
		/// </summary>
		internal static void AcquirePath(TimeTableItem item, Consist consist)
		{
			if (item != null && item.Path != null)
			{
				DetailedPath detailedPath = new DetailedPath(item.Path, consist.simulation);
				consist.RoutingPath = new Path(detailedPath);
				consist.DetailedPath = detailedPath;
			}
		}

		/// <summary>
		/// Follows the renumber steps, but builds the stops from a platform template generated at
		/// ReferenceTime. The stops are replaced only if the template exists; history is cleared
		/// and the stops are synced either way. StartNX and EndNX change only when
		/// PlatformStopsActual holds more than one entry.
		/// </summary>
		private void DoTimeTableAssignmentOrder()
		{
			TimeTableAssignmentOrder timeTableAssignmentOrder = this.CurrentOrders.First.Value as TimeTableAssignmentOrder;
			Consist.NotifyDeoccupation(this);
			this.ID = timeTableAssignmentOrder.RenumberID;
			if (timeTableAssignmentOrder.TNVUpdate || !(bool)this.simulation.Settings["TNVEXPERT"])
			{
				Consist.UpdateDescriptor(this);
			}
			this.CurrentOrders.RemoveFirst();
			if (this.simulation.PlatformItemListTemplates.Contains(timeTableAssignmentOrder.TemplateID))
			{
				PlatformItemList platformItemList = this.simulation.PlatformItemListTemplates[timeTableAssignmentOrder.TemplateID].Generate(timeTableAssignmentOrder.ReferenceTime);
				this.PlatformStops.Clear();
				this.PlatformStops.AddRange(platformItemList.ToArray());
			}
			this.PlatformStopsHistory.Clear();
			this.SyncPlatformStops();
			this.Train_Type = this.simulation.PlatformItemListTemplates[timeTableAssignmentOrder.TemplateID].TrainType;
			if (this.PlatformStopsActual.Count > 1)
			{
				this.StartNX = this.PlatformStopsActual[0].Platform.Station;
				this.EndNX = this.PlatformStopsActual[this.PlatformStops.Count - 1].Platform.Station;
			}
			this.HeadedTowards = this.simulation.PlatformItemListTemplates[timeTableAssignmentOrder.TemplateID].HeadedTowards;
			this.OriginalSpawnTrack = null;
			this.RescindWOCrossings();
			this.PreparedOrders = new MovementOrderList();
			Consist.NotifyOccupation(this);
			this.UpdateOrders();
			this.simulation.consist_onStopOrStart(this);
		}

		/// <summary>
		/// Writes the UI train ID only if TrainIDDisplayableOn7Seg accepts it. If the front track's
		/// TrackType is not default, it picks the first default-type, unoccupied track in On.Last
		/// followed by Ahead. If no such track exists, nothing is written. A default-type front
		/// track receives the ID directly.
		/// </summary>
		internal static void UpdateDescriptor(Consist consist)
		{
			bool displayable = true;
			string ui_Train_ID = consist.GetUI_TrainID();
			if (!Consist.TrainIDDisplayableOn7Seg(ui_Train_ID))
			{
				displayable = false;
			}
			if (displayable)
			{
				if (consist.On.Last.TrackType != default(Track.Type))
				{
					ConsistQueue consistQueue = new ConsistQueue();
					consistQueue.Enqueue(consist.On.Last);
					consistQueue.Enqueue(consist.Ahead);
					for (int i = 0; i < consistQueue.Count; i++)
					{
						Track track = consistQueue[i];
						if (track.TrackType == default(Track.Type) && !track.Occupied)
						{
							track.UI_Train_ID = consist.GetUI_TrainID();
							break;
						}
					}
				}
				else
				{
					consist.On.Last.UI_Train_ID = consist.GetUI_TrainID();
				}
			}
		}

		/// <summary>
		/// After removing spaces, only '0' through '9' and 'F' pass. Null becomes empty, which
		/// passes. Examples: "12 34" gives true; "12A" fails on 'A' (65, above 57 and not 70); "-1"
		/// fails on '-' (45, below 48).
		/// </summary>
		private static bool TrainIDDisplayableOn7Seg(string value)
		{
			bool displayable = true;
			if (value == null)
			{
				value = string.Empty;
			}
			value = value.Replace(" ", "");
			foreach (char c in value)
			{
				int charCode = c;
				if (charCode >= 48)
				{
					if (charCode > 57 && charCode != 70)
					{
						displayable = false;
						break;
					}
					continue;
				}
				else
				{
					displayable = false;
					break;
				}
			}
			return displayable;
		}

		/// <summary>
		/// CheckSpurOrder has already confirmed that a matching spur exists on the front track.
		/// Pointing the front track's link in the travel direction at the spur's access track
		/// routes the consist into the spur. TimeToExecuteSpurOrder is then reset to MaxValue, so
		/// CheckSpurOrder fails until a new time is set.
		/// </summary>
		private void DoSpurOrder()
		{
			MovementOrder value = this.CurrentOrders.First.Value;
			this.CurrentOrders.RemoveFirst();
			if (this.CurrentDirection == Direction.Left)
			{
				this.On.Last.Left = this.On.Last.SpurForDirection(this.CurrentDirection).AccessTrack;
			}
			else
			{
				this.On.Last.Right = this.On.Last.SpurForDirection(this.CurrentDirection).AccessTrack;
			}
			this.TimeToExecuteSpurOrder = DateTime.MaxValue;
			this.UpdateOrders();
		}

		private void DoSwitchLockOrder()
		{
			MovementOrder value = this.CurrentOrders.First.Value;
			this.CurrentOrders.RemoveFirst();
			this.UpdateOrders();
		}

		/// <summary>
		/// Consumes the head order and refreshes; as with StopShort and PullUp, the dispatch loop
		/// ends the pass after it.
		/// </summary>
		private void DoStopAheadOrder()
		{
            MovementOrder value = this.CurrentOrders.First.Value;
            this.CurrentOrders.RemoveFirst();
            this.UpdateOrders();
        }

		private void DoStopShortOrder()
		{
            MovementOrder value = this.CurrentOrders.First.Value;
            this.CurrentOrders.RemoveFirst();
            this.UpdateOrders();
        }

		private void DoPullUpOrder()
		{
            MovementOrder value = this.CurrentOrders.First.Value;
            this.CurrentOrders.RemoveFirst();
            this.UpdateOrders();
        }

		/// <summary>
		/// Maps each kind to its checker. A kind without a case leaves the result false, so such an
		/// order blocks DoMovementOrders. PullUp and StopShort are tested against the front track
		/// and the current direction.
		/// </summary>
		private bool CheckOrder(MovementOrder order)
		{
			bool result = false;
			switch (order.MovementKind)
			{
			case MovementOrder.Kind.Couple:
				result = this.CheckCoupleOrder(order as CoupleOrder);
				break;
			case MovementOrder.Kind.Renumber:
				result = this.CheckRenumberOrder(order as RenumberOrder);
				break;
			case MovementOrder.Kind.TimeTableAssignment:
				result = this.CheckTimeTableAssignmentOrder(order as TimeTableAssignmentOrder);
				break;
			case MovementOrder.Kind.Turnaround:
				result = this.CheckTurnAroundOrder(order as TurnaroundOrder);
				break;
			case MovementOrder.Kind.Call:
				result = this.CheckCallOrder(order as CallOrder);
				break;
			case MovementOrder.Kind.Uncouple:
				result = this.CheckUnCoupleOrder(order as UncoupleOrder);
				break;
			case MovementOrder.Kind.ChangeDriver:
				result = this.CheckChangeDriver(order as ChangeDriverOrder);
				break;
			case MovementOrder.Kind.SpotCars:
				result = this.CheckSpotCarsOrder(order as SpotCarsOrder);
				break;
			case MovementOrder.Kind.SpotCarsSpecify:
				result = this.CheckSpotCarsSpecifyOrder(order as SpotCarsSpecifyOrder);
				break;
			case MovementOrder.Kind.StableCars:
				result = this.CheckStableCarsOrder(order as StableCarsOrder);
				break;
			case MovementOrder.Kind.PullUp:
				result = this.CheckPullUpOrder(order as PullUpOrder, this.On.Last, this.CurrentDirection);
				break;
			case MovementOrder.Kind.StopShort:
				result = this.CheckStopShortOrder(order as StopShortOrder, this.On.Last, this.CurrentDirection);
				break;
			case MovementOrder.Kind.SwitchLock:
				result = this.CheckSwitchLockOrder(order as SwitchLockOrder);
				break;
			case MovementOrder.Kind.Spur:
				result = this.CheckSpurOrder(order as SpurOrder);
				break;
			case MovementOrder.Kind.ChangePassengers:
				result = this.CheckChangePassengersOrder(order as ChangePassengers);
				break;
			}
			return result;
		}

		public DateTime TimeToExecuteSpurOrder
		{
			get
			{
				return this.timeToExecuteSpurOrder;
			}
			set
			{
				this.timeToExecuteSpurOrder = value;
			}
		}

		/// <summary>
		/// True only when the head order is a Spur whose name matches the spur on the front track
		/// in CurrentDirection. The consist must also have no positive speed, and DistanceInFront
		/// must not exceed DEPARTUREDELAY_NON_PASSENGERS. An empty order list gives false.
		/// </summary>
		private bool IsStoppedAtCorrectSpur
		{
			get
			{
				bool result = true;
				if (this.CurrentOrders.Count > 0)
				{
					if (this.CurrentOrders.First.Value.MovementKind != MovementOrder.Kind.Spur)
					{
						result = false;
					}
					else
					{
						Spur spur = this.On.Last.SpurForDirection(this.CurrentDirection);
						if (spur == null)
						{
							result = false;
						}
						else
						{
							if (spur.Name != (this.CurrentOrders.First.Value as SpurOrder).Spur)
							{
								result = false;
							}
						}
					}
				}
				else
				{
					result = false;
				}
				if (this.Speed > 0.0)
				{
					result = false;
				}
				if (this.DistanceInFront > Consist.DEPARTUREDELAY_NON_PASSENGERS)
				{
					result = false;
				}
				return result;
			}
		}

		/// <summary>
		/// Also requires the scheduled execution time to be no later than now, so MaxValue blocks
		/// the order.
		/// </summary>
		private bool CheckSpurOrder(SpurOrder spurOrder)
		{
			bool result = true;
			if (!this.IsStoppedAtCorrectSpur)
			{
				result = false;
			}
			if (this.TimeToExecuteSpurOrder > this.simulation.timer.Now)
			{
				result = false;
			}
			return result;
		}

		private bool CheckSwitchLockOrder(SwitchLockOrder order)
		{
			bool result = true;
			if (!string.IsNullOrEmpty(order.Track))
			{
				if (order.Track != this.On.Last.Description)
				{
					result = false;
				}
			}
			else
			{
				result = false;
			}
			result = false;
			return result;
		}

		/// <summary>
		/// A named Track must equal the front track's description; without one, the track must
		/// belong to Station. In both cases a signal must face the given direction. Example: Track
		/// empty, track in Station, no signal gives false.
		/// </summary>
		private bool CheckStopShortOrder(StopShortOrder stopShortOrder, Track track, Direction direction)
		{
			bool result = true;
			if (!string.IsNullOrEmpty(stopShortOrder.Track))
			{
				if (stopShortOrder.Track != track.Description)
				{
					result = false;
				}
				else
				{
					if (!this.SignalExists(track, direction))
					{
						result = false;
					}
				}
			}
			else
			{
				if (!this.simulation.IsMemberOfStation(stopShortOrder.Station, track))
				{
					result = false;
				}
				else
				{
					if (!this.SignalExists(track, direction))
					{
						result = false;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Applies the StopShort rules and also checks that the facing signal's description matches
		/// order.Signal when one is given. Signal(direction) is non-null at that point because
		/// SignalExists passed.
		/// </summary>
		private bool CheckPullUpOrder(PullUpOrder order, Track track, Direction direction)
		{
			bool result = true;
			if (!string.IsNullOrEmpty(order.Track))
			{
				if (order.Track != track.Description)
				{
					result = false;
				}
				else
				{
					if (!this.SignalExists(track, direction))
					{
						result = false;
					}
					else
					{
						if (!string.IsNullOrEmpty(order.Signal) && track.Signal(direction).Description != order.Signal)
						{
							result = false;
						}
					}
				}
			}
			else
			{
				if (!this.simulation.IsMemberOfStation(order.Station, track))
				{
					result = false;
				}
				else
				{
					if (!this.SignalExists(track, direction))
					{
						result = false;
					}
					else
					{
						if (!string.IsNullOrEmpty(order.Signal) && track.Signal(direction).Description != order.Signal)
						{
							result = false;
						}
					}
				}
			}
			return result;
		}

		private bool SignalExists(Track track, Direction direction)
		{
			bool result = false;
			if (track.Signal(direction) != null)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Lets callers test a StopShort order against any track, using the consist's current
		/// direction.
		/// </summary>
		private bool StopShortOrderIsValid(StopShortOrder order, Track track)
		{
			return this.CheckStopShortOrder(order, track, this.CurrentDirection);
		}
	}
}
