/*
 * Decides whether the order at the head of a consist's order list can be carried out now, and
 * applies the driving rules that cap or cut its speed. Each Check method tests one order kind
 * against where the train stands (the track named by On.Last, or a given track, and station
 * membership through simulation.IsMemberOfStation), its speed and its communication state. Every
 * Check method runs all of its tests before returning a single bool. CheckForOperationalRules
 * reads visibility, distance to the next signal and train type, picks one signal-related branch,
 * then adds platform, shunt, stop-request, signal-perception and alarm rules in a fixed order.
 * Orders move from PreparedOrders into CurrentOrders through SubmitOrders, and the constructor
 * rebuilds a consist from saved data and hooks it into the timer and the free-shunting regions.
 */
using System;
using System.Collections.Generic;
using RenviRen.Simulation;
using RenviRen.Serialization;
using Direction = RenviRen.Direction;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Platforms;
using Common.Helpers;
using RenviRen.MovementOrders;
using RenviRen.Drivers;
using RenviRen.GamePlay.FreeShunting;
using RenviRen.MovementOrders.FreeShunting;
namespace RenviRen.Vehicles
{
    /// <summary>
    /// Consist class represents a Train, this class is important. please take care!
    /// </summary>
    public partial class Consist
    {
        #region private methods

        /// <summary>
        /// can this "driver" see a valid stop ahead order. Misleading naming but whatever!
        /// </summary>
        /// <param name="track"></param>
        /// <returns></returns>
        private bool StopAheadOrderValid(Track track)
        {
            // The result is true only when the head of CurrentOrders is a StopAheadOrder that
            // passes CheckStopAheadOrder for the given track; an empty list or any other head
            // order gives false.
            bool validOrder = true;
            if (CurrentOrders.Count > 0 && CurrentOrders.First.Value is StopAheadOrder)
            {
                StopAheadOrder o = CurrentOrders.First.Value as StopAheadOrder;
                //station and track check
                if (false == CheckStopAheadOrder(track, o))
                {
                    validOrder = false;
                }
            }
            else
            {
                validOrder = false;
            }
            return validOrder;
        }

        /// <summary>
        /// Checks the passed track rather than On, so it can judge a track the train has not
        /// reached yet. Any failing test makes the result false: a non-empty Track must equal
        /// track.Description, the track must belong to the order's Station, and the track must
        /// carry a signal facing Opposite(CurrentDirection).
        /// </summary>
        private bool CheckStopAheadOrder(Track track, StopAheadOrder stopAheadOrder)
        {
            bool true_ = true;
            if (!string.IsNullOrEmpty(stopAheadOrder.Track))
            {
                if (stopAheadOrder.Track != track.Description)
                {
                    true_ = false;
                }
            }

            if (!simulation.IsMemberOfStation(stopAheadOrder.Station, track))
            {
                true_ = false;
            }

            if (track.Signal(Opposite(CurrentDirection)) == null)
            {
                true_ = false;
            }
            return true_;
        }

        /// <summary>
        /// can we see the PullUp Order for Execution
        /// </summary>
        /// <param name="pullUpOrder"></param>
        /// <returns></returns>
        private bool CheckPullUpOrder(PullUpOrder pullUpOrder)
        {
            // Only location is tested: a non-empty Track must match the description of On.Last,
            // and On must belong to the order's Station. Speed and communication state are not
            // checked here, unlike the change-driver and change-passengers checks.
            bool where = true;
            //station and track check
            if (!string.IsNullOrEmpty(pullUpOrder.Track))
            {
                if (pullUpOrder.Track != On.Last.Description)
                {
                    where = false;
                }
            }

            if (!simulation.IsMemberOfStation(pullUpOrder.Station, On))
            {
                where = false;
            }

            return where;
        }

        private bool CheckChangeDriver(ChangeDriverOrder changeDriverOrder)
        {
            // Passes only when track and station match, the preparation time has been reached and
            // the train is standing still; all tests run and any one failing gives false.
            bool correctOrder = true;

            //station and track check
            if (!string.IsNullOrEmpty(changeDriverOrder.Track))
            {
                if (changeDriverOrder.Track != On.Last.Description)
                {
                    correctOrder = false;
                }
            }

            //must be at a platform
            if (!simulation.IsMemberOfStation(changeDriverOrder.Station, On))
            {
                correctOrder = false;
            }


            // PrepTime is normalised before the comparison, and both adjustments are written back
            // into the order, so later calls see the corrected value.
            DateTime prep = changeDriverOrder.PrepTime;

            //it's old style
            if (prep.Date < simulation.timer.Now.AddYears(-10))
            {
                // A PrepTime dated more than ten years before the simulation clock keeps only its
                // time of day and is moved onto the date of SpawnTime.
                prep = SpawnTime.Date + changeDriverOrder.PrepTime.TimeOfDay;
                changeDriverOrder.PrepTime = prep;
            }
            // Example: a consist spawned on day D at 22:00 with a PrepTime of 00:15 on D; at 22:30
            // the difference is 22h15m, over two hours, so PrepTime becomes 00:15 on D+1 and the
            // order stays blocked until after midnight. A PrepTime of exactly 00:00 is never
            // moved.
            TimeSpan datetime = simulation.timer.Now - prep;

            //midnight crossover
            if (datetime.TotalHours > 2)
            {
                if (prep.Hour != 0 || prep.Minute != 0)
                {
                    prep = prep.AddDays(1);
                    changeDriverOrder.PrepTime = prep;
                }
            }
            //check the time.
            if (simulation.timer.Now < prep)
            {
                correctOrder = false;
            }

            //train must be stopped!
            if (Speed > 0)
            {
                // Any speed above zero blocks the driver change, even when every other test
                // passed.
                correctOrder = false;
            }


            return correctOrder;
        }

        /// <summary>
        /// The spot-cars, spot-cars-specify and stable-cars checks return false for every order, so
        /// these order kinds never pass at this point.
        /// </summary>
        private bool CheckSpotCarsOrder(SpotCarsOrder order)
        {
            return false;
        }
        private bool CheckSpotCarsSpecifyOrder(SpotCarsSpecifyOrder order)
        {
            return false;
        }
        private bool CheckStableCarsOrder(StableCarsOrder order)
        {
            return false;
        }

        /// <summary>
        /// Check if uncouple order
        /// </summary>
        /// <param name="uncoupleOrder"></param>
        /// <returns></returns>
        private bool CheckUnCoupleOrder(UncoupleOrder uncoupleOrder)
        {
            // Besides track and station, the train needs at least two cars. A standing train that
            // is not suitable for stopping where it is fails unless the LOCATIONSTOPEXPERT setting
            // is true; a moving train skips that location test. A null or empty Track skips the
            // track test.
            bool okay = true;
            //station and track check
            if (null != uncoupleOrder.Track)
            {
                if (uncoupleOrder.Track.Length > 0)
                {
                    if (uncoupleOrder.Track != On.Last.Description)
                    {
                        okay = false;
                    }
                }
            }

            if (!simulation.IsMemberOfStation(uncoupleOrder.Station, On))
            {
                okay = false;
            }
            if (Speed == 0)
            {
                if (IsSuitableForStopping() == false)
                {
                    // The setting is unboxed with a direct cast, so it must be stored as a bool.
                    if (false == (bool)simulation.Settings["LOCATIONSTOPEXPERT"])
                    {
                        okay = false;
                    }
                }

            }
            if (Vehicles.CarCount < 2)
            {
                okay = false;
            }
            return okay;
        }



        private bool CheckCoupleOrder(CoupleOrder couple)
        {
            // Requires a CoupleTarget whose ID equals the order's ID_Partner and whose couplers
            // match this consist's, plus the track and station tests; with no CoupleTarget the
            // order fails at once.
            bool okay = true;
            if (CoupleTarget == null)
            {
                okay = false;
            }
            else
            {
                Consist first, second;
                // CouplersMatch takes the pair in a fixed order: when moving Left the target is
                // passed first and this consist second, otherwise this consist comes first.
                if (CurrentDirection == Direction.Left)
                {
                    first = CoupleTarget;
                    second = this;
                }
                else
                {
                    first = this;
                    second = CoupleTarget;
                }


                if (false == simulation.consistList.CouplersMatch(first, second))
                {
                    okay = false;
                }
                if (couple.ID_Partner != CoupleTarget.ID)
                {
                    okay = false;
                }

                //station and track check
                if (null != couple.Track)
                {
                    if (couple.Track.Length > 0)
                    {
                        if (couple.Track != On.Last.Description)
                        {
                            okay = false;
                        }
                    }
                }

                if (simulation.IsMemberOfStation(couple.Station, On) == false)
                {
                    if (On.Last.HasPlatform != true)
                    {
                        okay = false;
                    }
                    else if (simulation.IsMemberOfStation(couple.Station, On) == false)
                    {
                        okay = false;
                    }
                }
            }
            return okay;

        }


        /// <summary>
        /// can we run call order
        /// </summary>
        /// <param name="callOrder"></param>
        /// <returns></returns>
        private bool CheckCallOrder(CallOrder callOrder)
        {
            // A call order is refused while DoingCallOrder is set, so a second call cannot start
            // during one in progress; track and station are tested as for the other orders.
            bool okay = true;
            //station and track check
            if (!string.IsNullOrEmpty(callOrder.Track))
            {
                if (callOrder.Track != On.Last.Description)
                {
                    okay = false;
                }
            }

            if (!simulation.IsMemberOfStation(callOrder.Station, On))
            {
                okay = false;
            }

            if (DoingCallOrder)
            {
                okay = false;
            }


            return okay;
        }

        private bool CheckTurnAroundOrder(TurnaroundOrder turnAround)
        {
            // Unlike the other checks, a named Track only has to be one of the tracks in On,
            // looked up with simulation.TrackByDescription, not specifically On.Last.
            bool okay = true;

            if (!string.IsNullOrEmpty(turnAround.Track))
            {
                if (!On.Contains(simulation.TrackByDescription(turnAround.Track)))
                {
                    okay = false;
                }
            }

            // The station test is skipped while SpecialPullForwardTurnAround is set or when the
            // order was created by the driver.
            if (!SpecialPullForwardTurnAround)
            {
                if (!turnAround.DriverCreated)
                {
                    if (!simulation.IsMemberOfStation(turnAround.Station, On))
                    {
                        okay = false;
                    }
                }
            }

            // For orders not created by the driver, a turn around is refused when On.First is an
            // Interior track without a platform.
            if (!turnAround.DriverCreated) //engineering move allowance based on driver's discretion. driver only!
            {
                if (On.First.TrackType == Track.Type.Interior && On.First.HasPlatform == false)
                {
                    okay = false;
                }
            }



            return okay;
        }

        /// <summary>
        /// can we run the change Passengers Order
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        private bool CheckChangePassengersOrder(ChangePassengers order)
        {
            // Same track and station tests as the other platform orders, plus the train must be
            // stopped.
            bool okay = true;

            //station and track check
            if (!string.IsNullOrEmpty(order.Track))
            {
                if (order.Track != On.Last.Description)
                {
                    okay = false;
                }
            }

            //must be at a platform
            if (!simulation.IsMemberOfStation(order.Station, On))
            {
                okay = false;
            }

            //train must be stopped!
            if (Speed > 0)
            {
                okay = false;
            }

            return okay;
        }

        private bool CheckRenumberOrder(RenumberOrder renumber)
        {
            // Besides track and station, renumbering is refused while DriverCommunication is set
            // or while the simulation's current conversation has this consist as its calling
            // train.
            bool okay = true;

            //station and track check
            if (!string.IsNullOrEmpty(renumber.Track))
            {
                if (renumber.Track != On.Last.Description)
                {
                    okay = false;
                }
            }

            //must be at a platform
            if (!simulation.IsMemberOfStation(renumber.Station, On))
            {
                okay = false;
            }

            if (DriverCommunication)
            {
                okay = false;
            }

            // The null tests come first, and && stops at the first false, so the comparison with
            // this never reads a missing conversation or caller.
            if (simulation.commSystem.CurrentConversation != null && simulation.commSystem.CurrentConversation.CallingTrain != null && simulation.commSystem.CurrentConversation.CallingTrain == this)
            {
                okay = false;
            }

            return okay;
        }


        private bool CheckTimeTableAssignmentOrder(TimeTableAssignmentOrder order)
        {
            // Same conditions as CheckRenumberOrder: location, no DriverCommunication and no open
            // conversation with this consist as caller.
            bool okay = true;

            //station and track check
            if (!string.IsNullOrEmpty(order.Track))
            {
                if (order.Track != On.Last.Description)
                {
                    okay = false;
                }
            }

            //must be at a platform
            if (!simulation.IsMemberOfStation(order.Station, On))
            {
                okay = false;
            }

            if (DriverCommunication)
            {
                okay = false;
            }

            if (simulation.commSystem.CurrentConversation != null && simulation.commSystem.CurrentConversation.CallingTrain != null && simulation.commSystem.CurrentConversation.CallingTrain == this)
            {
                okay = false;
            }

            return okay;
        }

        /// <summary>
        /// checks if free shunt order
        /// </summary>
        /// <returns></returns>
        private bool CurrentOrderIsValidFreeShuntOrder()
        {
            // True only when the head order is a FreeShuntOrder whose Track equals the description
            // of On.Last; an empty list or another order kind gives false. Here Track is compared
            // even when empty, unlike the other checks.
            bool res = true;
            if (CurrentOrders.Count == 0)
            {
                res = false;
            }
            else
            {
                if (CurrentOrders.First.Value is FreeShuntOrder)
                {
                    FreeShuntOrder fso = CurrentOrders.First.Value as FreeShuntOrder;
                    if (fso.Track != On.Last.Description)
                    {
                        res = false;
                    }
                }
                else
                {
                    res = false;
                }
            }
            return res;
        }

        /// <summary>
        /// run the free shunt order.
        /// </summary>
        /// <param name="region"></param>
        private void DoFreeShuntOrder(FreeShuntingRegion region)
        {
            // Runs only when no free shunt order is in progress and a region is given, so once
            // CurrentFreeShuntOrder is set further calls do nothing. The direct cast needs the
            // head of CurrentOrders to be a FreeShuntOrder, which is what
            // CurrentOrderIsValidFreeShuntOrder tests.
            if (CurrentFreeShuntOrder == null && region != null) //waiting for free shunt move first... LOGIC
            {
                CurrentFreeShuntOrder = (FreeShuntOrder)CurrentOrders.First.Value;
                // The order leaves CurrentOrders before UpdateOrders, so the update sees the
                // shortened list; the region is then taken, its sequence is chosen by the order's
                // Sequence and run, and this consist is stored in it.
                CurrentOrders.RemoveFirst();
                UpdateOrders();
                region.Take();
                region.CurrentSequence = region.GetSequence(CurrentFreeShuntOrder.Sequence);
                region.CurrentSequence.Run();
                region.StoreTrain(this);
            }
        }

        /// <summary>
        /// accept orders to carry out. internal for loading perpose
        /// </summary>
        internal void SubmitOrders()
        {
            // While orders are locked the prepared orders are not swapped in;
            // TransferDelayedOrders is called instead.
            if (OrdersLocked)
            {
                TransferDelayedOrders();
            }
            else
            {
                // CurrentOrders takes over the prepared list itself and PreparedOrders gets a new
                // empty list, so orders prepared afterwards do not change the ones being carried
                // out.
                CurrentOrders = PreparedOrders;
                PreparedOrders = new MovementOrderList();
                UpdateOrders();
            }

        }

        /// <summary>
        /// update the train's orders
        /// </summary>
        public void UpdateOrders()
        {
            // Does nothing when nb is null; otherwise passes this consist to nb.
            if (nb != null)
            {
                nb(this);
            }
        }
        #endregion

        #region public methods

        /// <summary>
        /// instruct a special turn around
        /// </summary>
        public bool SpecialReverseTurnAround
        {
            // Plain wrapper over specialReverseTurnAround with no checks on the value.
            get
            {
                return specialReverseTurnAround;
            }
            set
            {
                specialReverseTurnAround = value;
            }
        }




        /// <summary>
        /// instruct a special turn around
        /// </summary>
        internal void InstructSpecialTurnAround()
        {
            // Sets the flag, pushes a turn-around order with empty Track and Station onto the
            // front of CurrentOrders and carries it out at once. The empty Track means
            // CheckTurnAroundOrder skips its track test.
            SpecialReverseTurnAround = true;
            //we try to execute a turn around order on the spot!
            CurrentOrders.AddFirst(new TurnaroundOrder(-1, -1, ID, "", "", -1));
            DoTurnAroundOrder();
        }

        internal bool CheckTurnAroundToOrigin(out ConsistQueue newBehindQueue)
        {
            // Walks from On.First along cascaded tracks in direction
            // Veh2Sig(Opposite(CurrentDirection)), then adds the last track reached and its
            // neighbour, if any. Scanning those in order, an occupied track other than On.First
            // gives false at once, the first track with a signal facing Opposite(CurrentDirection)
            // gives true, and reaching the end with neither gives false.
            bool true_ = true;
            bool returnBool = false;
            ConsistQueue test = new ConsistQueue();
            Track end = this.On.First;

            for (RenviRen.Direction earlier = Veh2Sig(Opposite(CurrentDirection)); end.HasCascadeFrom(earlier); end = end.CascadeFrom(earlier))
            {
                test.Enqueue(end);
            }
            test.Enqueue(end);
            if (end.Next(Opposite(CurrentDirection)) != null)
            {
                test.Enqueue(end.Next(Opposite(CurrentDirection)));
            }

            // newBehindQueue is filled from the walked tracks and then has its head removed; it is
            // set even when the method returns false.
            newBehindQueue = new ConsistQueue();
            newBehindQueue.Enqueue(test);
            newBehindQueue.Dequeue();

            for (int t = 0; t < test.Count; t++)
            {
                Track tt = test[t];
                // On each track occupation is tested before the signal, so an occupied track that
                // holds the signal still gives false.
                if (tt.Occupied && tt != On.First)
                {
                    true_ = false;
                    break;
                }
                if (tt.Signal(Opposite(CurrentDirection)) != null)
                {
                    returnBool = true;
                    break;
                }
            }
            if (true_ == false)
            {
                return false;
            }

            return returnBool;
        }

        private void DoSimpleTurnAroundOrder()
        {
            // Flips the direction, re-measures the offset from the other end of the occupied
            // tracks, reverses On and flushes Ahead.
            if (CurrentDirection == Direction.Left)
            {
                CurrentDirection = Direction.Right;
            }
            else
            {
                CurrentDirection = Direction.Left;
            }
            // Example: On is 500 m long, the train is 200 m and distance is 50, so the new
            // Distance is 500 - 200 - 50 = 250.
            double dist = On.Length - this.Length - this.distance;
            this.Distance = dist;
            On.Reverse();
            Ahead.Flush();
        }
        #endregion

        /// <summary>
        /// True only when the two tracks point at each other on opposite sides (A.Left is B and
        /// B.Right is A, or the mirror); a one-way link or a null track gives false.
        /// </summary>
        private bool IsConnectedTrack(Track A, Track B)
        {
            if (A == null || B == null)
            {
                return false;
            }
            if (A.Left == B && B.Right == A)
            {
                return true;
            }
            if (A.Right == B && B.Left == A)
            {
                return true;
            }
            return false;
        }

        private void CheckForOperationalRules()
        {
            // Exactly one of the first chain of branches is applied: held at platform or signal,
            // running on sight, expecting a stop, or one of the yellow-signal cases. The later
            // regions then run in turn whichever branch was chosen, with the alarm rules last.
            // Viz, plt and distances are read once at entry.
            double Viz = On.First.VisibilityGroup.Visibility;
            bool plt = On.First.IsRealPlatform;
            double distances = DistanceToNextSignal;

            // Clears the forced move once the distance to the next signal drops below
            // DEPARTUREDELAY_NON_PASSENGERS.
            if (DistanceToNextSignal < DEPARTUREDELAY_NON_PASSENGERS && ForceDriverToMoveToSignal)
            {
                ForceDriverToMoveToSignal = false;
            }

            #region Code that checks on if a driver should move at all from a platform


            //If this train has not completely exited the platform, check whether it may move on.
            if (On.Last.BelongsToStack == false && Speed == 0 && (ISeeATrainAheadBeforeFirstSignal || NextSignalTargetSpeed == 0))
            {
                // Applies when the rear track is not in a stack, the train is standing, and either
                // a train is seen before the first signal or the next signal's target speed is
                // zero. Unless a stop-short, pull-up, GLock exit, forced move or mid-footbridge
                // signal pass is pending, CheckOpsExtraForGermany may zero acceleration and the
                // wait is set to platform or signal.
                if (IHaveAStopShortToExecute == false && INeedPullUpToSignal == false && ExecutingGLockExit == false && ForceDriverToMoveToSignal == false && INeedToPassASignalForMidFootBridgeSignal == false)
                {
                    CheckOpsExtraForGermany();

                    if (On.Last.HasPlatform)
                    {
                        WaitingReason = WaitState.CanNotMoveAtPlatform;
                    }
                    else
                    {
                        WaitingReason = WaitState.Signal;
                    }
                }
                // A train seen ahead overrides either waiting reason, even when a pending move
                // skipped the block above.
                if (ISeeATrainAheadBeforeFirstSignal)
                {
                    WaitingReason = WaitState.AnotherTrainInTheWay;
                }
            }
            #endregion

            #region Running On Sight Operations
            else if (RunningOnSight)
            {

                // Running on sight caps acceleration by distance to the next signal: under 100 m
                // at DEPARTUREDELAY_NON_PASSENGERS, under 200 m at 20 km/h, otherwise at 30 km/h.
                if (distances < 100)
                {
                    DoNotAccelerateIfSpeedKmhIsHigherThan(DEPARTUREDELAY_NON_PASSENGERS);
                }
                else if (distances < 200)
                {
                    DoNotAccelerateIfSpeedKmhIsHigherThan(20);
                }
                else
                {
                    DoNotAccelerateIfSpeedKmhIsHigherThan(30);
                }


                // Above 40 km/h the speed is set straight to 40 km/h, converted with the factor
                // 3.6 because speed is not held in km/h.
                if (SpeedKmh > 40)
                {
                    speed = (40D / 3.6);
                }
                // Visibility bands pick caps by train type, and the block after them adds more
                // calls on the same train. Example: Viz 150 on heavy freight calls
                // DoNotAccelerateIfSpeedKmhIsHigherThan(DEPARTUREDELAY_NON_PASSENGERS) and
                // LimitSpeedTo(20) here, then DoNotAccelerateIfSpeedKmhIsHigherThan(25) and
                // LimitSpeedTo(15) below.
                if (Viz < 100)
                {
                    if (vehicles.IsHeavyFreight || vehicles.IsPropelled)
                    {
                        DoNotAccelerateIfSpeedKmhIsHigherThan(10);
                    }
                    else if (vehicles.IsTrainSet)
                    {
                        DoNotAccelerateIfSpeedKmhIsHigherThan(20);
                    }
                    else if (vehicles.IsLocoHauled)
                    {
                        DoNotAccelerateIfSpeedKmhIsHigherThan(DEPARTUREDELAY_NON_PASSENGERS);
                    }
                    else
                    {
                        DoNotAccelerateIfSpeedKmhIsHigherThan(20);
                    }
                    if (vehicles.IsPassengerTrain())
                    {
                        LimitSpeedTo(22);
                    }
                    else if (vehicles.IsHeavyFreight)
                    {
                        LimitSpeedTo(12);
                    }
                    else
                    {
                        LimitSpeedTo(17);
                    }
                }
                else if (Viz < 200)
                {
                    if (vehicles.IsHeavyFreight || vehicles.IsPropelled)
                    {
                        DoNotAccelerateIfSpeedKmhIsHigherThan(DEPARTUREDELAY_NON_PASSENGERS);
                    }
                    else
                    {
                        DoNotAccelerateIfSpeedKmhIsHigherThan(20);
                    }
                    if (vehicles.IsHeavyFreight)
                    {
                        LimitSpeedTo(20);
                    }
                    else
                    {
                        LimitSpeedTo(22);
                    }
                }
                else if (Viz < 400)
                {
                    if (vehicles.IsHeavyFreight)
                    {
                        DoNotAccelerateIfSpeedKmhIsHigherThan(20);
                        LimitSpeedTo(25);
                    }
                    else
                    {
                        DoNotAccelerateIfSpeedKmhIsHigherThan(35);
                        LimitSpeedTo(37);
                    }

                }
                else
                {
                    DoNotAccelerateIfSpeedKmhIsHigherThan(29);
                    LimitSpeedTo(32);
                }

                if (Viz < 400)
                {
                    DoNotAccelerateIfSpeedKmhIsHigherThan(25);
                    if (Viz >= 100)
                    {
                        if (Viz < 200)
                        {
                            if (vehicles.IsHeavyFreight)
                            {
                                LimitSpeedTo(15);
                            }
                        }
                        else
                        {
                            LimitSpeedTo(25);
                        }
                    }
                }
                else
                {
                    LimitSpeedTo(32);
                }





            }
            #endregion

            #region Code that checks if driver should go faster or slow down due to next signal.

            else if (IExpectASignalShowingStop)
            {
                // Beyond 1500 m from the next signal nothing in this branch is applied.
                bool lonew = false;
                if (DistanceToNextSignal > 1500)
                {
                    lonew = true;
                }
                //performance
                if (lonew == false)
                {
                    // Example: Viz 80, an ordinary train 150 m from the signal at 25 km/h.
                    // Acceleration is capped at 15 km/h; not being over 30, a passenger train at a
                    // real platform gets LimitSpeedTo(30), otherwise 150 m is not under 100, so
                    // LimitSpeedTo(20).
                    if (Viz < 100)
                    {
                        if (vehicles.IsHeavyFreight || vehicles.IsPropelled)
                        {
                            if (distances < 100)
                            {
                                DoNotAccelerateIfSpeedKmhIsHigherThan(6);
                            }
                            else
                            {
                                DoNotAccelerateIfSpeedKmhIsHigherThan(10);
                            }

                            // Heavy or propelled trains above 15 km/h brake at full force towards
                            // 25; slower ones are limited to 12 or 15 km/h depending on distance.
                            if (SpeedKmh > 15)
                            {
                                ReduceSpeedFullForceToAtLeast(25);
                            }
                            else if (distances < 200)
                            {
                                LimitSpeedTo(12);
                            }
                            else
                            {
                                LimitSpeedTo(15);
                            }

                        }
                        else
                        {
                            if (distances < 200)
                            {
                                DoNotAccelerateIfSpeedKmhIsHigherThan(15);
                            }
                            else
                            {
                                DoNotAccelerateIfSpeedKmhIsHigherThan(30);
                            }

                            if (SpeedKmh > 30)
                            {
                                ReduceSpeedFullForceToAtLeast(30);
                            }
                            else if (vehicles.IsPassengerTrain() && plt == true)
                            {
                                LimitSpeedTo(30);
                            }
                            else if (distances < 100)
                            {
                                LimitSpeedTo(10);
                            }
                            else
                            {
                                LimitSpeedTo(20);
                            }
                        }
                    }
                    else if (Viz < 200)
                    {

                        if (vehicles.IsHeavyFreight)
                        {
                            if (distances < 200)
                            {
                                DoNotAccelerateIfSpeedKmhIsHigherThan(10);
                            }
                            else
                            {
                                DoNotAccelerateIfSpeedKmhIsHigherThan(20);
                            }


                            if (SpeedKmh > 40)
                            {
                                ReduceSpeedFullForceToAtLeast(30);
                            }
                            else
                            {
                                LimitSpeedTo(25);
                            }

                        }
                        else
                        {
                            if (Viz < 150)
                            {
                                DoNotAccelerateIfSpeedKmhIsHigherThan(15);
                            }
                            else
                            {
                                DoNotAccelerateIfSpeedKmhIsHigherThan(35);
                            }

                            if (SpeedKmh > 40)
                            {
                                ReduceSpeedFullForceToAtLeast(45);
                            }
                            else
                            {
                                LimitSpeedTo(37);
                            }
                        }
                    }
                    else if (Viz < 400)
                    {

                        // Above 100 km/h full-force braking comes first and the type-based caps
                        // are skipped.
                        if (SpeedKmh > 100)
                        {
                            ReduceSpeedFullForceToAtLeast(100);
                        }
                        else if (vehicles.IsHeavyFreight)
                        {
                            DoNotAccelerateIfSpeedKmhIsHigherThan(30);
                            ReduceSpeedFullForceToAtLeast(40);
                        }
                        else
                        {
                            DoNotAccelerateIfSpeedKmhIsHigherThan(40);

                            LimitSpeedTo(35);
                        }

                    }
                    else
                    {
                        // With visibility of 400 m or more only the distance to the signal sets
                        // the caps; LimitSpeedTo(42) applies only from 200 m out.
                        if (distances < 100)
                        {
                            DoNotAccelerateIfSpeedKmhIsHigherThan(15);
                        }
                        else if (distances < 200)
                        {
                            DoNotAccelerateIfSpeedKmhIsHigherThan(30);
                        }
                        else
                        {
                            DoNotAccelerateIfSpeedKmhIsHigherThan(40);
                            LimitSpeedTo(42);
                        }

                    }
                }
            }
            #endregion
            #region Code that checks if driver should do anything if it sees a yellow signal
            else if (ISeeAYellowSignal && MyLastSignalWasAYellowSignal) //stop too_red.
            {
                // Applies when both the current and the last signal seen are yellow, and only
                // within 1500 m of the next one. Visibility under 400 m uses full-force braking
                // towards 42, otherwise a limit of 42.
                if (DistanceToNextSignal < 1500)
                {
                    DoNotAccelerateIfSpeedKmhIsHigherThan(40);
                    if (Viz < 400)
                    {

                        ReduceSpeedFullForceToAtLeast(42);

                    }
                    else
                    {
                        LimitSpeedTo(42);
                    }
                }
            }
            //maintain speed:
            else if (MyLastSignalWasAYellowSignal && SpeedKmh > NextSignalTargetSpeed)
            {
                //too fast above signal
                if (SpeedKmh > 30)
                {
                    // Reached only when the last signal was yellow and speed exceeds the next
                    // signal's target; at 30 km/h or below nothing changes.
                    DoNotAccelerateIfSpeedKmhIsHigherThan(NextSignalTargetSpeed);
                }
            }


            //if we are in 60 and we have a red
            else if (MyLastSignalWasAYellowSignal && NextSignalTargetSpeed > 40)
            {
                //faz 2: maintain speed until visible:
                if (distances > Viz)
                {
                    //slow immediatly
                    if (SpeedKmh > 40)
                    {
                        // When the signal lies farther than visibility reaches, trains above 40
                        // km/h are limited to 42 and slower ones may not accelerate past 40. The
                        // same rule is applied again using signalAhead.VisibleAt when a signal
                        // ahead is known.
                        LimitSpeedTo(42);
                    }
                    else
                    {
                        DoNotAccelerateIfSpeedKmhIsHigherThan(40);
                    }
                }

                //faz 3: signal cone visible
                if (signalAhead != null)
                {
                    if (distances > signalAhead.VisibleAt)
                    {
                        if (SpeedKmh > 40)
                        {
                            LimitSpeedTo(42);
                        }
                        else
                        {
                            DoNotAccelerateIfSpeedKmhIsHigherThan(40);
                        }
                    }
                }

            }

            //i don't see anything speed restricting, but i have passed a yellow signal.
            else if (SpeedKmh > 40)
            {
                // Fallback for any train above 40 km/h that matched no earlier branch: it may not
                // accelerate past the next signal's target speed.
                DoNotAccelerateIfSpeedKmhIsHigherThan(NextSignalTargetSpeed);
            }
            #endregion

            #region ISeeRedSignalsOperations (on station)



            // Runs after the branch chain for standing passenger trains. cq lists On.Last first
            // and then the tracks in Ahead, and the loop below starts at index 1, so it reads only
            // the tracks ahead.
            if (vehicles.IsPassengerTrain() && Speed == 0)
            {
                ConsistQueue cq = new ConsistQueue();
                cq.Enqueue(On.Last);
                cq.Enqueue(Ahead);

                if (ISeeASignalShowingStop && On.Last.IsRealPlatform)
                {
                    // At a real platform facing a stop signal, acceleration is held at zero unless
                    // the location is unsuitable for stopping or a stop-short, a pull-up or a
                    // written order for the first signal is pending.
                    if (IsSuitableForStopping() && IHaveAStopShortToExecute == false && INeedPullUpToSignal == false && HasWrittenOrderForFirstSignal == false)
                    {
                        acceleration = 0;

                    }


                }
                else if (ISeeAYellowSignal && ISeeAYellowOnYellowSignal == false)
                {
                    // giveGo ends as the outcome of the interior tracks in order: one of the same
                    // platform sets it, and another interior track longer than the train clears
                    // it. Example: ahead tracks [same-platform interior, 300 m plain interior]
                    // with a 200 m train end with false.
                    bool giveGo = false;
                    if (On.Last.IsRealPlatform)
                    {
                        Platform plat = On.Last.Platform;
                        for (int i = 1; i < cq.Count; i++)
                        {
                            Track t = cq[i];
                            if (t.IsRealPlatform && t.Platform == plat && t.TrackType == Track.Type.Interior)
                            {
                                giveGo = true;
                            }
                            else if (t.TrackType == Track.Type.Interior)
                            {
                                if (this.Length < t.Length)
                                {
                                    giveGo = false;
                                }
                            }
                        }
                    }

                    // When giveGo holds and no stop-short or pull-up is pending, the train is held
                    // and the wait is put down to the platform.
                    if (giveGo && IHaveAStopShortToExecute == false && INeedPullUpToSignal == false)
                    {
                        acceleration = 0; //dura stop
                        WaitingReason = WaitState.CanNotMoveAtPlatform;
                    }
                }

            }
            #endregion

            #region Shunt Driver Operations ///// object (40 max) /////

            // These caps run after every branch above: 40 km/h for shunt drivers, 25 for shunt
            // movements and 10 when backing up.
            if (driverType == Driver.Type.Shunt) //no 60 for shunt drivers.
            {
                DoNotAccelerateIfSpeedKmhIsHigherThan(40);
            }
            #endregion

            #region Shunt Move Operations (In case of shunt move assigned)
            if (IsShuntMovement)
            {
                DoNotAccelerateIfSpeedKmhIsHigherThan(25);
            }

            if (IsBackingUp)
            {
                DoNotAccelerateIfSpeedKmhIsHigherThan(10);
            }
            #endregion

            #region Stop request rules

            if (IsRequestedToStopASAP)
            {
                // A stop request first limits speed to DEPARTUREDELAY_NON_PASSENGERS. Where
                // stopping is suitable it tightens to 2 km/h and sets Speed to zero once below 2.1
                // km/h, so the last bit of motion is removed.
                LimitSpeedTo(DEPARTUREDELAY_NON_PASSENGERS);
                if (IsSuitableForStopping())
                {
                    LimitSpeedTo(2);
                    if (SpeedKmh < 2.1)
                    {
                        Speed = 0;
                    }
                }
            }

            #endregion

            #region CheckSignal

            //we hit a signal!
            if (CurrentSignalPerceived != null)
            {
                // A proceeding main signal turns the move into a train movement once within 30 m
                // of the next signal. A proceeding shunt signal turns it into a shunt movement
                // within 30 m when moving, or at once when standing.
                if (CurrentSignalPerceived.isMainSignal && CurrentSignalPerceived.isProceedForTrain)
                {
                    if (IsTrainMovement == false && DistanceToNextSignal < 30)
                    {
                        IsTrainMovement = true;
                    }
                }
                else if (CurrentSignalPerceived.isShuntSignal && CurrentSignalPerceived.isProceedForShunt)
                {
                    if (SpeedKmh > 0)
                    {
                        if (IsTrainMovement == true && DistanceToNextSignal < 30)
                        {
                            IsTrainMovement = false;
                        }
                    }
                    else
                    {
                        if (IsTrainMovement == true)
                        {
                            IsTrainMovement = false;
                        }
                    }
                }
            }
            #endregion


            // At a spawn point, a move that is not yet a train movement is decided by the rear
            // track's MaxSpeed: above 40 makes it a train movement, otherwise it stays a shunt
            // movement.
            if (On.Last.TrackType == Track.Type.SpawnPoint && IsTrainMovement == false)
            {
                if (On.Last.MaxSpeed > 40)
                {
                    IsTrainMovement = true;

                }
                else
                {
                    IsTrainMovement = false;
                }
            }

            #region Alarm Stop

            // Alarm rules run last in the method. AlarmToStop or IndependentAlarmStop brakes at
            // full force to zero and then holds acceleration at zero; AlarmReceived brakes towards
            // 30 km/h above that speed and otherwise caps acceleration at 20.
            if (CurrentAlarmState == AlarmState.AlarmToStop || IndependentAlarmStop)
            {
                if (SpeedKmh > 0)
                {
                    ReduceSpeedFullForceToAtLeast(0);
                }
                else
                {
                    acceleration = 0;
                }
            }
            else if (CurrentAlarmState == AlarmState.AlarmReceived)
            {
                if (SpeedKmh > 30)
                {
                    ReduceSpeedFullForceToAtLeast(30);
                }
                else
                {
                    DoNotAccelerateIfSpeedKmhIsHigherThan(20);
                }
            }
            else if (CurrentAlarmState == AlarmState.CanProceedAfterAlarm)
            {
                // The alarm returns to Normal only once the visibility group of On.Last reports
                // state None.
                if (On.Last.VisibilityGroup.State == VisibilityGroup.GroupState.None)
                {
                    CurrentAlarmState = AlarmState.Normal;
                }
            }

            #endregion
        }

        private void CheckOpsExtraForGermany()
        {
            // Finds the next signal from On.Last in CurrentDirection; the out argument replaces
            // the initial meterat value. A signal not showing proceed, or a proceed signal with a
            // train seen before it, zeroes acceleration; with no signal found nothing changes.
            double meterat = int.MaxValue;
            Signal sig = Interlocking.RouteList.FindNextSignal(On.Last, CurrentDirection, out meterat);
            if (sig != null)
            {
                if (sig.IsProceed)
                {
                    if (ISeeATrainAheadBeforeFirstSignal)
                    {
                        acceleration = 0;
                    }
                }
                else
                {
                    acceleration = 0;
                }


            }

        }

        /// <summary>
        /// constructor for consist.
        /// </summary>
        /// <param name="simu"></param>
        /// <param name="data"></param>
        internal Consist(Sim simu, SimLoadSave.ConsistData data)
        {
            // simulation is assigned first because AntsNest and the event subscriptions below use
            // it.
            simulation = simu;

            MovOp = new AntsNest(simulation, this);
            na += simulation.consist_onStopOrStart;

            Guid = data.guid;
            MaxTechAllowed = data.maxTechAllowed;
            ID = data.id;
            spawnDirection = (Direction)data.spawnDirection;
            direction = (Direction)data.direction;
            IsEngineeringTrain = data.isEngineeringTrain;
            FAC = data.fac;
            headedTowards = data.headedTowards;
            timeBrakesWillBeReleased = data.brakesAreNotReleasedBeforeTime;
            markers = new List<MovementMarker>();

            // The track queues, network queues and profile are created before Load(data) is
            // called.
            behind = new ConsistQueue();
            on = new ConsistQueue();
            ahead = new ConsistQueue();
            onNetwork = new NetworkQueue();
            aheadNetwork = new NetworkQueue();
            profile = new TrackProfile();

            // The consist subscribes to the simulation timer here, so it receives ticks from the
            // moment it is constructed.
            simulation.timer.OnTick += new SimTimerTick(timer_OnTick);

            TimeToCallAboutBeingStopped = data.timeToCallAboutBeingStopped;
            TimeToCallAboutBeingStoppedAtVirtualSignal = data.TimeToCallAboutBeingStoppedAtVirtualSignal;
            // A saved MinValue is replaced with MaxValue, so that time is never reached.
            if (TimeToCallAboutBeingStoppedAtVirtualSignal == DateTime.MinValue)
            {
                TimeToCallAboutBeingStoppedAtVirtualSignal = DateTime.MaxValue;
            }

            Load(data);

            //Events
            foreach (FreeShuntingRegion region in simulation.FreeShuntRegions)
            {
                // Each free-shunting region present in the simulation at construction gets
                // region_onUnlock attached; regions added later are not covered by this loop.
                region.onUnlock += region_onUnlock;
            }
        }

    }
}
