using System;

using Common.Helpers;
using RenviRen.Drivers;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Platforms;
using RenviRen.MovementOrders;
using static RenviRen.GamePlay.Salary;

namespace RenviRen.Vehicles
{
	/// <summary>
	/// Consist = Set of vehicles that are coupled together, and move as one.
	/// </summary>
	public partial class Consist
	{
		private void ComputeSpeed()
		{
			this.acceleration = 0;
			double distance = 1;

			ProfileItem Reference = new ProfileItem(1, 1, "");

			double distancetotravel = double.MaxValue;
			// Stops at Count − 1 because each step compares item i with item i + 1; an empty or
			// single-item profile leaves Reference as the dummy item at distance 1 and
			// distancetotravel at double.MaxValue.
			for (int i = 0; i < profile.Count - 1; i++)
			{
				if (this.profile[i + 1].Observed is Signal)
				{
					Signal s = this.profile[i + 1].Observed as Signal;
					double Veh2RecSpeed = CurrentTargetSpeedPerceived;
					if (s == CurrentSignalPerceived)
					{
						if (this.HasSignalWO)
						{
							if (this.FirstSignalWO == s.Description)
							{
								Veh2RecSpeed = 40;
								if (profile[profile.Count - 1].Name.StartsWith("Ahead"))
									profile[profile.Count - 1].Speed = Veh2RecSpeed;
							}
						}

						if (s.HasHeavySign && this.Vehicles.IsHeavyFreight && s.HeavySignActive)
							profile[i + 1].Speed = 0;
						else
						{
							// The perceived target speed is in m/s and profile speeds are in km/h,
							// hence the factor 3.6 here and the division by 3.6 wherever a profile
							// speed is used as a velocity.
							profile[i + 1].Speed = Veh2RecSpeed * 3.6;
						}

						if (INeedToPassASignalForMidFootBridgeSignal)
						{
							// 4.17 is the km/h value stored in the profile, not m/s, so it
							// overrides both the heavy freight zero and the target speed set
							// above.
							profile[i + 1].Speed = 4.17;
						}
					}
				}

				if (this.profile[i + 1].Observed is Track)
				{
					Track t = this.profile[i + 1].Observed as Track;
					if (t == CurrentSectionPerceived)
					{
						profile[i + 1].Speed = CurrentTargetSpeedPerceived * 3.6;
					}
					// An unexpired timed stop on a track forces a zero target there, whatever was
					// set from the perceived section.
					if (t.TimeStopOptionWillExpire > this.simulation.timer.Now)
					{
						profile[i + 1].Speed = 0;
					}
				}

				if (this.TargetInfo.IsCurrentOrderTargetOrder && TargetInfo.CurrentTarget == On.Last 
					&& TargetInfo.CurrentTarget.Description == profile[i + 1].Name)
				{
					profile[i + 1].Speed = 0;
				}

				// Only a drop in speed from one profile item to the next needs a braking curve; a
				// rise or an equal speed adds no limit.
				if (profile[i].Speed > profile[i + 1].Speed)
				{
					double speed = profile[i + 1].Speed / 3.6;
					// Margin in metres to stop short of the item. Couplings, platforms and
					// reversals use 1 m, and StopShort, StopBehind and GLOCK use 0.2 m, so the
					// train ends close to the object.
					double marge = 10;
					if (DriverPreparingToCouple(profile[i + 1]))
					{
						marge = 1;
					}
					if (profile[i + 1].Name == "Platform")
						marge = 1;
					if (profile[i + 1].Name == "Reversal")
						marge = 1;
					if(profile[i + 1].Name == "StopShort")
						marge = 0.2;
					if (profile[i + 1].Name == "StopBehind")
						marge = 0.2;
					if (profile[i + 1].Name == "GLOCK")
						marge = 0.2;

					// At crawling speed (between 0 and 5 m/s) with a signal whose start track has
					// a platform, and the train not at a place where it may stop, the margin drops
					// to 0.5 m so the train draws up to that signal.
					for (int iDashLight = i; iDashLight < profile.Count; iDashLight++)
					{
						if (profile[iDashLight].Observed is Signal)
						{
							if (Speed < 5 && Speed > 0)
							{
								Signal sig = profile[iDashLight].Observed as Signal;
								Track sigTrackSt = sig.StartTrack;
								if (sigTrackSt != null && sigTrackSt.HasPlatform && !IsSuitableForStopping())
								{
									marge = 0.5;
									break;
								}
							}
						}
					}

					// Braking curve: the highest speed now (m/s) that still brakes at BrakeDecel
					// to the item's own speed by marge metres short of it, v = sqrt(2·a·(d −
					// marge) + v_end²). Example: a = 0.5, d = 110, marge = 10, item speed 0 gives
					// sqrt(100) = 10 m/s. A negative d − marge is clamped to 0, so the result is
					// then just the item's speed.
					double distTemp = Math.Sqrt(2 * BrakeDecel * (((profile[i + 1].Distance - marge < 0) ? 0 : profile[i + 1].Distance - marge) + speed * speed / (2 * BrakeDecel)));

					// The lowest braking curve over the whole profile wins, and Reference
					// remembers which item set it; later steps use Reference for the GLOCK,
					// Platform and Reversal handling.
					if (distTemp < distancetotravel)
					{
						distancetotravel = distTemp;
						Reference = profile[i + 1];
					}
				}
			}

			distance = Reference.Distance;
			// The flag is only set when the limiting object is a train and it lies nearer than the
			// next signal.
			if (distance < DistanceToNextSignal)
			{
				if (Reference.Observed is Consist)
				{
					this.ISeeATrainAheadBeforeFirstSignal = true;
				}
				else
				{
					this.ISeeATrainAheadBeforeFirstSignal = false;
				}
			}
			else
			{
				this.ISeeATrainAheadBeforeFirstSignal = false;
			}

			double tmax;
			double reducedMax;
            
			// Standing within 5 m of a GLOCK facing our own direction: the train gets a
			// turn-around order, and MoveToEnd is switched off so it reverses in place.
			if (Speed == 0 && CurrentGLock != null && CurrentGLock == Reference.Observed
				&& CurrentGLock.Direction == Veh2Sig(CurrentDirection) && Reference.Distance < 5)
			{
				var MoveToEnd = DriverMakesTurnAroundOrder(On.Last);
				MoveToEnd.MoveToEnd = false;
			}

			// handle GLOCK requests
			if (Speed == 0 && CurrentGLock != null && CurrentGLock == Reference.Observed
				&& CurrentGLock.Direction == Opposite(Veh2Sig(CurrentDirection)) && Reference.Distance < 5)
			{
				if (CurrentGLock.IsTakeable)
				{
					// A DateTime.MaxValue time means "not scheduled", so the wait is scheduled
					// only once and later ticks do not push it back.
					if (TimeToTakeGLock == DateTime.MaxValue)
					{
						TimeToTakeGLock = simulation.FutureMinutes(1, 3); // Wait a few minutes and then take it...
					}
				}
				else // if not takeable, the driver will need to call the signalbox for a release.
				{
					if (TimetoCallRequestGLock == DateTime.MaxValue)
					{
						TimeToTakeGLock = DateTime.MaxValue; // forget about taking the GLOCK then for now
						TimetoCallRequestGLock = simulation.FutureMinutes(3, 5); // Wait a few minutes and then call this request for release...						
					}
				}
			}
			else
			{
				// Leaving the GLOCK situation in any way clears both pending actions, so an old
				// timer cannot fire at another place.
				TimeToTakeGLock = DateTime.MaxValue; // forget about taking the GLOCK
				TimetoCallRequestGLock = DateTime.MaxValue; // forget about calling in
			}

			// The lowest limit under the train
			tmax = this.LowestUnderTrainKMH() / 3.6;
			// Keep it below the technical maximum of the train
			reducedMax = Math.Min(tmax, this.MaxTechAllowed / 3.6);

			// All three limits are in m/s: the lowest limit under the train, the technical
			// maximum, and the braking curve. profile[0] is taken as the train's own current
			// limit.
			double speedmax = Math.Min(Math.Min(reducedMax, distancetotravel), (profile[0].Speed / 3.6));

			Permitted = speedmax;
			DriverPermitted = Permitted;

			if (reducedMax > Permitted)
			{
				// When a lower limit ahead applies, the driver aims 5% under it. Otherwise the
				// driver runs at the full permitted speed.
				this.driverPermitted = speedmax * 0.95;
			}
			speedmax = driverPermitted;

			if (this.Vehicles.IsElectricTrain)
			{
				if (this.Vehicles.PantoGraphIsUp())
				{
					if (this.Vehicles.IsLocoHauled)
					{
						// On a loco-hauled train only the leading vehicle's pantograph is checked,
						// against the catenary at On.Last. DidRunAwayFromCatenary makes sure the
						// incident and the salary penalty are recorded once only.
						if (!On.Last.HasCatenary && this.Vehicles.First.PantographIsUp && !DidRunAwayFromCatenary)
						{
							// Running off the end of the catenary in a loco hauled set
							EmergencyBrakeTriggered = true;
							DidRunAwayFromCatenary = true;
							this.Vehicles.LowerPantoGraphs();
							WaitingReason = WaitState.Incident;
							simulation.salary.Update(SalaryValues.TrainCausedIncident);
						}
						else if (DidRunAwayFromCatenary && On.Last.HasCatenary)
						{
							DidRunAwayFromCatenary = false;
							this.Vehicles.RaisePantoGraphs();
						}
					}
					else
					{
						// Catenary is needed at both ends of the train
						if (!(On.Last.HasCatenary && On.First.HasCatenary))
						{
							// Running off the end so hit the brakes
							EmergencyBrakeTriggered = true;
							DidRunAwayFromCatenary = true;
							this.Vehicles.LowerPantoGraphs();
							simulation.salary.Update(SalaryValues.TrainCausedIncident);
							WaitingReason = WaitState.Incident;
						}
						else if (DidRunAwayFromCatenary && On.Last.HasCatenary)
						{
							DidRunAwayFromCatenary = false;
							this.Vehicles.RaisePantoGraphs();
						}
					}

					// With a pantograph up, check that the catenary is not earthed
					if (this.Vehicles.PantoGraphIsUp())
					{
						bool earthed = false;
						// Loco-hauled trains check only the track under the leading vehicle; other
						// trains trip if either end is under earthed catenary.
						if (this.Vehicles.IsLocoHauled && this.Vehicles.First.PantographIsUp)
						{
							if(On.Last.CatenaryEarthed)
							{
								earthed = true;
							}
						}
						else if(On.Last.CatenaryEarthed || On.First.CatenaryEarthed)
						{
							earthed = true;
						}

						if (earthed)
						{
							EmergencyBrakeTriggered = true;
							DidRunInToEarthedCatenary = true;
							this.Vehicles.LowerPantoGraphs();
							simulation.salary.Update(SalaryValues.TrainCausedIncident);
							WaitingReason = WaitState.Incident;
						}
					}

					// A pending call about missing power is dropped as soon as both ends have
					// power again.
					if (TimeToCallAboutNocatenaryPower < DateTime.MaxValue)
					{
						// Catenary is back so stop calling for help
						if (On.Last.CatenaryPowered && On.First.CatenaryPowered)
						{
							TimeToCallAboutNocatenaryPower = DateTime.MaxValue;
						}
					}
				}
			}

			// A train that runs into a possession must have emergency brakes triggered
			if (On.Last.PossessionGiven && this.Speed > 0 && !EmergencyBrakeTriggered)
			{
                // An engineering train running on sight may enter a possession. Any other train,
                // unless allowed out of the possession, gets the emergency brake and a penalty.
                if (!this.IsEngineeringTrain || (isEngineeringTrain && !RunningOnSight))
                {
                    if (!MayProceedOutOfPossession)
                    {
                        EmergencyBrakeTriggered = true;
                        DidRunInToPossession = true;
                        simulation.salary.Update(SalaryValues.TrainCausedIncident);
                    }
                }
			}

			// The permission to leave a possession lasts only until both ends of the train are
			// clear of it.
			if (MayProceedOutOfPossession && !On.Last.PossessionGiven && !On.First.PossessionGiven)
			{
				MayProceedOutOfPossession = false;
			}

			// Clamps overshoot above 5% of the driver's speed straight down to it. This is skipped
			// below 1 m/s so that the creep speeds are not disturbed.
			if (speedmax > 1)
			{
				if (Speed > speedmax * 1.05)
					Speed = speedmax;
			}

			// If the train moves the wrong way, handle it here
			DoWrongExitCheck();

			if (EmergencyBrakeTriggered)
			{
				// If moving, set to EB
				if (Speed > 0)
				{
					ConsistModeSetting = Mode.EmergencyBraking;

					if (wasInOverspeedSituation)
					{
						// An overspeed emergency also brakes here, on top of the normal emergency
						// braking further down, so it sheds speed faster.
						Speed -= Physics.MaxDeceleration * 3 * Interval;
					}
				}

				// If the train has come to a stop, then some other consist mode must apply!
				else
				{
					ConsistModeSetting = Mode.StoppedAfterEmergency;

					// Only one call is placed per tick, in this order of priority. Each call is
					// expected to set DriverCommunication, so the next branch then only keeps the
					// waiting reason.
					if (!DriverCommunication)
					{
						if (IsCrashedAtCrossing)
						{
							WaitingReason = WaitState.CrashedOnRRCrossing;

							if (TimeToCallAboutCrossingCrash < simulation.timer.Now)
							{
								TimeToCallAboutCrossingCrash = DateTime.MaxValue;
								CallInForCrossingCrash();
							}
							else if (TimeToCallAboutSupervisorArrival < simulation.timer.Now)
							{
								TimeToCallAboutSupervisorArrival = DateTime.MaxValue;
								CallInForSupervisorArrival();
							}
							else if (TimeToCallAboutSupervisorCompletion < simulation.timer.Now)
							{
								TimeToCallAboutSupervisorCompletion = DateTime.MaxValue;
								CallInForSupervisorCompletion();
							}
						}
						else if (DidRunInToPossession)
							// run into a possession
						{
							CallInForRunIntoPossession();
						}
						else if (DidRunAwayFromCatenary)
							// ran off the catenary and now have no power
						{
							CallInForLeaveCatenary();
						}
						else if (DidRunInToEarthedCatenary && !vehicles.PantoGraphIsUp())
							// run in to an earthed catenary
						{
							CallInForRunIntoEarthedCatenary();
						}
						else if (DefectiveEmergencyBrake && TimeToCallAboutBeingRepaired == DateTime.MaxValue)
							// calling about a defective emergency brake
						{
							CallInForBrakeDefect();
						}
						else if (DefectiveEmergencyBrake && TimeToCallAboutBeingRepaired < simulation.timer.Now)
							// calling about a completed repair of a defective emergency brake 
						{
							TimeToCallAboutBeingRepaired = DateTime.MaxValue;
							CallInForDefectRepaired();
						}
						else if (TrainIsSendInWrongDirection && !TrainContinuesInWrongDirection)
							// the train ended somewhere where it wasn't supposed to, call about it
						{
							CallInForWrongDirection();
						}
						else if (wasInOverspeedSituation)
						{
							// Overspeed needs no call: once stopped, the emergency is released at
							// once.
							wasInOverspeedSituation = false;
							DriverCommunication = false;
							EmergencyBrakeTriggered = false;
						}

						// Something else is up: no need to call - reset
						else
						{
							DriverCommunication = false;
						}
					}
					//WE DO HAVE DRIVER COMMUNICATION
					if (DriverCommunication)
					{
						if (DidRunInToPossession)
						{
							WaitingReason = WaitState.Incident;
						}
						// run into an earthed catenary, still waiting to be set back on
						else if (DidRunInToEarthedCatenary)
						{
							WaitingReason = WaitState.Incident;

							// The train is set back off the earthed section. Power is asked for
							// again only once the catenary is live and the pantographs are down.
							if (On.Last.CatenaryPowered && !vehicles.PantoGraphIsUp())
							{
								CallInForPowerAfterReturn();
								DidRunInToEarthedCatenary = false;
							}
						}
						else if (DefectiveEmergencyBrake)
						{
							WaitingReason = WaitState.BrakeDefect;
						}
						else if (trainIsSendInWrongDirection)
						{
							WaitingReason = WaitState.WrongDirection;
						}
						else if (IsCrashedAtCrossing)
						{
							WaitingReason = WaitState.CrashedOnRRCrossing;
						}
					}
				}
			}

			// NO EMERGENCY IN PROGRESS
			else
			{
				// we don't have catenary, or it hasn't got power, or we haven't got our pantos up
				if (vehicles.IsElectricTrain && !(On.First.CatenaryPowered && On.Last.CatenaryPowered && vehicles.PantoGraphIsUp()))
				{
					// A standing train without power waits one minute and then calls the
					// signaller.
					if (Speed == 0)
					{
						// If this is the 1st time here, call about 1 minute from now
						if (TimeToCallAboutNocatenaryPower == DateTime.MaxValue)
						{
							TimeToCallAboutNocatenaryPower = simulation.timer.Now.AddMinutes(1);
						}

						if (TimeToCallAboutNocatenaryPower < simulation.timer.Now && !DriverCommunication)
						{
							CallinForNoCatenaryPower();
							this.ConsistModeSetting = Mode.NoPower;
						}

						WaitingReason = WaitState.NoPower;
					}
					else if (Speed > 40 / 3.6)
					{
						this.ConsistModeSetting = Mode.PowerlessCoasting;
						acceleration = -0.03;
					}
					else
					{
						acceleration = -0.02;
						this.ConsistModeSetting = Mode.PowerlessCoasting;
					}
				}
				// NORMAL OPERATION
				else
				{
					// Test if it's time to release our brakes
					if (TimeBrakesWillBeReleased < simulation.timer.Now)
					{
						if (Speed < driverPermitted)
						{
							this.ConsistModeSetting = Mode.Coasting;

							// If there is a total power loss
							if (this.FullPowerLoss)
							{
								acceleration = 0;  // no power to accelerate
								this.WaitingReason = WaitState.NoTraction;
								this.ConsistModeSetting = Mode.BrokenPower;

								if (this.TimeFullPowerReturns < simulation.timer.Now)
								{
									this.FullPowerLoss = false;
								}
							}
							else if (Speed > MaxTechAllowed / 3.6 * Physics.AccelerationCorner)
							{
								// Full cut-off at MaxTechAllowed
								// Full power at AccelerationCorner * MaxTechAllowed
								acceleration = -2 * Physics.MaxAcceleration * (Speed) / (MaxTechAllowed / 3.6) +
											   2 * Physics.MaxAcceleration;

								this.ConsistModeSetting = Mode.Motoring;
							}
							else
							{
								// And here we give full power
								acceleration = Physics.MaxAcceleration;
								this.ConsistModeSetting = Mode.Motoring;
							}

							if (this.PartialPowerLoss)
							{
								// A partial power loss quarters only positive traction; it never
								// changes braking.
								if (acceleration > 0)
								{
									acceleration *= 0.25;
									this.ConsistModeSetting = Mode.BrokenPower;

									if (this.TimeFullPowerReturns < simulation.timer.Now)
									{
										this.PartialPowerLoss = false;
									}
								}
							}
						}
					}
					// Brakes are still being released: don't get moving yet
					else
					{
						// Until the brakes have released, any traction asked for is held at zero.
						if (this.acceleration > 0)
						{
							this.acceleration = 0;
							this.ConsistModeSetting = Mode.ReleasingBrakes;

							if (this.SpeedKmh == 0)
							{
								WaitingReason = WaitState.ReleasingBrakes;
							}
						}
					}
				}
			}

			// 8.3333 m/s is 30 km/h. Propelled trains, shunt moves and pull-forward turn-arounds
			// stop taking power at or above it.
			if (this.Vehicles.IsPropelled && Speed >= PROPELLED_SPEED_LIMIT)
				acceleration = 0;

			if (this.DriverType == Driver.Type.Shunt && Speed >= SHUNT_SPEED_LIMIT)
				acceleration = 0;

			if (SpecialPullForwardTurnAround)
			{
				if (Speed >= 8.3333)
					acceleration = 0;

				if (IsSuitableForStopping() || (bool)this.simulation.Settings["LOCATIONSTOPEXPERT"])
				{
					acceleration = -1 * Physics.NormalDeceleration;
				}
			}

			CheckForOperationalRules();

			// In electrified areas there may not be enough power to supply this train
			if (acceleration > 0 && SpeedKmh > DEPARTUREDELAY_NON_PASSENGERS && this.Vehicles.IsElectricTrain && this.Vehicles.PantoGraphIsUp())
			{
				float weight = this.Vehicles.Weight;

				// Get the power of all the engines on this consist
				float powerAvail = this.Vehicles.FindAllPowerInTrain();
				// Substation distance limit: past 35 km there is no traction. Between 5 and 35 km
				// traction is scaled by 1 − weight/(power·5000/dist). Example: dist 10000 gives
				// factor 0.5, so with weight 100 and power 400 the acceleration is multiplied by
				// 0.5. The result is clamped to the range 0.001 to 0.9.
				if (powerAvail > 0)
				{
					if (On.Last.DistanceFromSubstation > 35000)
						acceleration = 0;
					else if (On.Last.DistanceFromSubstation > 5000)
					{
						float routeThereFactor = 5000f / On.Last.DistanceFromSubstation;

						// Calc factor we need to slow down by
						float tempAccel = 1f - (weight / (powerAvail * routeThereFactor));

						if (tempAccel < 0)
							tempAccel = 0;

						acceleration *= tempAccel;

						if (acceleration < 0)
							acceleration = 0.001;
						else if (acceleration > 0.9)
							acceleration = 0.9;
					}
				}
			}
			// End: Power Supply Issue

			if (NeedsToExecuteDepartureProcedure && acceleration > 0 && DepartureProcedureDelay < simulation.timer.Now)
			{
				NeedsToExecuteDepartureProcedure = false;

				if (this.Vehicles.IsPassengerTrain())
				{
					DepartureProcedureDelay = simulation.timer.Now.AddSeconds(10);
				}
				else
				{
					DepartureProcedureDelay = simulation.timer.Now.AddSeconds(DEPARTUREDELAY_NON_PASSENGERS);
				}
			}

			// While the delay runs the train is held, and the departure from the last recorded
			// platform is recorded on every tick of the delay.
			if (DepartureProcedureDelay > simulation.timer.Now)
			{
				acceleration = 0;

				WaitingReason = WaitState.AboutToDepart;
				ConsistModeSetting = Mode.Departing;

				if (PlatformStopsHistory.Count > 0)
				{
					PlatformItem TempX = PlatformStops.Find(
						delegate(PlatformItem item)
						{
							return item.Platform == PlatformStopsHistory[PlatformStopsHistory.Count - 1].Platform;
						});

					if (TempX != null)
					{
						PlatformItem.RecordDeparted(this, TempX);
					}
				}
			}

			if (this.ForcedMoveToSuitablePlace)
			{
				ConsistModeSetting = Mode.BrakeTesting;
			}
			if (this.consistModeSetting == Mode.BrakeTesting)
			{
				WaitingReason = WaitState.BrakeTest;
			}

			if (this.ForcedMoveToSuitablePlace)
			{
				// We are at a wrong place: move on slowly
				if (this.Speed == 0)
				{
					if (this.ForcedMoveDirection != this.CurrentDirection)
					{
						this.DoSimpleTurnAroundOrder();
					}
					// Move the train
					this.acceleration = 0.1;
				}
				// arrived at a suitable place
				else if (IsSuitableForStopping())
				{
					this.Speed = 0;

					ForcedMoveToSuitablePlace = false;

					if (ForcedMoveDirectionOriginal != this.CurrentDirection)
					{
						this.DoSimpleTurnAroundOrder();
					}
				}
				// If the train is moving slower than 5 km/h, continue to accelerate
				else if (SpeedKmh < 5)
				{
					// Move the train
					this.acceleration = 0.1;
				}
			}

			// If we're derailed stop and trigger the emergency brake
			if (Derailed && Speed > 0)
			{
				// A derailment stops the train at once instead of braking.
				EmergencyBrakeTriggered = true;
				Speed = 0;
			}

			double maxSpeed = driverPermitted; // Our working speed

			// Either normal mode - or braking 
			if (this.Speed <= maxSpeed && !EmergencyBrakeTriggered)
			{
				// Check if the acceleration increment brings us beyond the maximum
				if ((this.Speed + this.acceleration * Interval) > maxSpeed)
				{
					this.Speed = maxSpeed;
				}
				else
				{
					this.Speed += this.acceleration * Interval;
				}

				if (this.Speed < 0)
				{
					this.Speed = 0;
				}
			}
			// We are exceeding the permitted speed
			else
			{
				if (!EmergencyBrakeTriggered)
				{
					// Over the driver's speed, normal braking drops at most NormalDeceleration per
					// tick and never goes below speedmax.
					Speed -= Math.Min((Speed - speedmax) / Interval, Physics.NormalDeceleration) * Interval;
					ConsistModeSetting = Mode.Braking;
				}
				else
				{
					// Having run off the catenary at low speed, only brake when at a suitable place
					if (DidRunAwayFromCatenary && SpeedKmh < 40)
					{
						if (IsSuitableForStopping() || (bool)this.simulation.Settings["LOCATIONSTOPEXPERT"])
						{
							Speed -= Physics.MaxDeceleration * Interval;
						}
					}
					// Normal speed: the train brakes rapidly
					else
					{
						Speed -=  Physics.MaxDeceleration * Interval;
					}

					ConsistModeSetting = Mode.EmergencyBraking;

					// Any emergency stop makes the next start run the departure procedure.
					NeedsToExecuteDepartureProcedure = true;
				}

				if (this.Speed < 0)
				{
					this.Speed = 0;
				}
			}

			if (Speed > 0 && On.Last.HasPlatform)
			{
				bool doMarkVisited = false;

				PlatformItem PTray = FindFirstUnvisitedTimeTableStop();
				if (PTray != null)
				{
					// A DepartOnly stop is marked as passed unless this is a loaded passenger
					// train starting at this station. Such a train is handled when it comes to a
					// stop there.
					if (PTray.StopType == PlatformItem.PlatformStopType.DepartOnly && On.Last.Platform.Station == PTray.Platform.Station)
					{
						if (vehicles.IsPassengerTrain() && HasPassengersInTrain(false))
						{
							if (TrainStartsAtThisLocation(On.Last.Platform.Station, platformStopsActual))
							{
								if (!On.Last.IsRealPlatform && On.First.IsRealPlatform)
								{
									// Nothing happens until we start exiting
								}
							}
							else
							{
								doMarkVisited = true;
							}
						}
						// All other trains pass DepartOnly stops
						else
						{
							doMarkVisited = true;
						}
					}

					if (doMarkVisited)
					{
						PlatformItem.RecordVisited(this, PTray);
						this.simulation.salary.Update(SalaryValues.TrainPassesThroughCorrectStation);
					}
				}
			}

			if (Speed == 0)
			{
				bool trainMustBeScrapped = false;
				bool doTurnAround = true;

				PlatformItem PTray = FindFirstUnvisitedTimeTableStop(On.Last.Platform);

				if (this.On.Last.HasPlatform)
				{
					PlatformItem PTrayActive = this.FindCurrentTimeTableStop(On.Last.Platform);
					// Refreshes the departure time once the previous one has passed and the
					// current stop is still unvisited.
					if (PTrayActive != null && StationDepartTime < simulation.timer.Now)
					{
						if (!PTrayActive.Visited)
						{
							StationDepartTime = GetDepartureTime(PTrayActive.Platform);
							TimeAtWhichTrainStopped = StationDepartTime;
						}
					}

					if (PTray != null)
					{
						if (On.Last.Platform.Station != PTray.Platform.Station)
						{
							// Not our station.
							doTurnAround = false;
						}
						else if (vehicles.IsPassengerTrain() && HasPassengersInTrain(false) && !On.Last.IsRealPlatform && !On.First.IsRealPlatform)
						{
							// In a station but not on a real platform
							doTurnAround = false;
						}

						// A loaded passenger train that stopped with part of it off the platform:
						// a train set only waits longer, while another train calls once and is
						// then scrapped after a length-based dwell.
						if (this.Vehicles.IsPassengerTrain() && !IsSuitableForStopping() && HasPassengersInTrain(false) && On.Last.IsRealPlatform && !EmergencyBrakeTriggered && !IsCrashedAtCrossing && CurrentAlarmState != AlarmState.AlarmToStop)
						{
							if (vehicles.IsTrainSet)
							{
								TimeOut = this.simulation.FutureMinutes(1.5, 3.5);
							}
							// We are a standard train: CALL 
							else if (!DriverCommunication && !CalledAboutShortPlatform)
							{
								trainMustBeScrapped = true;
								CallinForDoesNotFitAtPlatform();
								this.simulation.salary.Update(SalaryValues.TrainDoesNotFitAtPlatform);
							}
						}

						if (doTurnAround)
						{
							PlatformItem.RecordVisited(this, PTray);

							this.simulation.salary.Update(SalaryValues.TrainStopsAtCorrectStation);

							if (On.Last.Platform == PTray.Platform)
							{
								this.simulation.salary.Update(SalaryValues.TrainStopsAtCorrectPlatform);
							}

							StationDepartTime = GetDepartureTime(this.On.Last.Platform);

							RemoveMarker(ID, On.Last.Description, MovementMarkerReason.Platform);

							if (TrainQualifiesFor911Emergency && TrainSuffersExternalEmergency())
							{
								DoExternalEmergency();
							}
							else
							{
								int stationDwelling = (int)this.simulation.Settings["STATIONDWELLING"];

								if (trainMustBeScrapped)
								{
									// Integer division truncates first: every started 25 units of
									// length counts as 30. For example, a length of 60 gives 60 /
									// 25 * 30 = 60.
									int lengthMetres = this.Vehicles.Length / 25 * 30;

									RandomProvider Temp = new RandomProvider(100);

									SetTimeOut(Temp.Range(lengthMetres * 1000 + 30000, (lengthMetres * 1000) + 60000));
								}
								else
								{
									// The dwell scales with the STATIONDWELLING percentage, plus a
									// fixed 30 s, and is in milliseconds.
									SetTimeOut(this.simulation.RandomProvider.Next((int)(MINSTATIONDWELLINGTIMEAT100 * stationDwelling / 100.0f * 1000) + 30000, (int)(MAXSTATIONDWELLINGTIMEAT100 * stationDwelling / 100.0f * 1000) + 30000));
								}
							}
						} // doTurnAround
					}

					string oc = Reference.Name;
					
					switch (oc)
					{
						case "Platform":
							break;
						
						case "Reversal":
							DoMovementOrders();

							RemoveMarker(ID, On.Last.Description, MovementMarkerReason.Reversal);

							break;

						default:
							break;

					} /* switch */
				}
			}

			// Any movement cancels pending calls and the waiting state.
			if (Speed != 0)
			{
				simulation.commSystem.CancelCallFromTrain(this);
				WaitingReason = WaitState.None;

				TimeToTriggerExternalEmergency = DateTime.MaxValue;

				CalledAboutShortPlatform = false;
			}

			// The standing flag is set at exactly 0 and cleared only above 1.5 m/s, so the stop
			// handling does not flicker near zero speed.
			if (Speed == 0 && !WasStanding)
			{                
				if (onStopOrStart != null)
				{
					onStopOrStart(this);
				}

				WasStanding = true;
				NeedsToExecuteDepartureProcedure = true;

				if (emergencyBrakeTriggered)
				{
					TimeToCallAboutBeingStopped = DateTime.MaxValue;
				}
			}

			// A free shunt request or permission cancels the call about being stopped.
			if (TimeToCallRequestFreeShunt < DateTime.MaxValue || TimeFreeShuntingWasAllowed < DateTime.MaxValue)
			{
				TimeToCallAboutBeingStopped = DateTime.MaxValue;
			}

			if (TrainQualifiesFor911Emergency && TrainSuffersExternalEmergency())
			{
				DoExternalEmergency();
			}

			if (Speed > 1.5 && WasStanding)
			{ // leave a small speed interval
				if (onStopOrStart != null)
				{
					onStopOrStart(this);
				}

				WasStanding = false;
				NeedsToExecuteDepartureProcedure = false;
			}

			if (Speed > 0 && WaitingToCallAboutBeingStopped)
			{
				WaitingToCallAboutBeingStopped = false;
				DriverCommunication = false;
			}

			if (Speed > 0 && TimeToBlowTrainWhistle < DateTime.MaxValue)
			{
				TimeToBlowTrainWhistle = DateTime.MaxValue;
			}

			// The shown mode only changes once the timeout has passed, so the previous mode stays
			// visible during a dwell.
			if (TimeOut < simulation.timer.Now)
			{
				ConsistMode = ConsistModeSetting;
			}

			if (this.ForcedMoveToSuitablePlace && this.ConsistMode == Mode.Departing)
			{
				this.ConsistMode = Mode.BrakeTesting;
			}

			// The spur order is scheduled only once: the time stays set until something else
			// resets it to MaxValue.
			if (TimeToExecuteSpurOrder == DateTime.MaxValue && IsStoppedAtCorrectSpur)
			{
				TimeToExecuteSpurOrder = this.simulation.FutureMilliseconds(2, 3);

				if (On.Last.TrackType == Track.Type.Block)
				{
					On.Last.BlockSection.ActiveSpur = On.Last.SpurForDirection(CurrentDirection);
				}
			}

			if (Speed == 0 && IsRequestedToStopASAP)
			{
				IsRequestedToStopASAP = false;

				SetTimeOut(30000);
			}
		}

		/// <summary>
		/// We need to check if a coupling message has been generated, in order to slow the train to a stop
		/// </summary>
		/// <returns>True if the coupling process is under way</returns>
		private bool DriverPreparingToCouple(ProfileItem profileItem)
		{
			bool Coupling = false;
			// True when the item ahead is a train and the next order, or a Target order then the
			// next one, is Couple.
			if (profileItem.Observed is Consist && CurrentOrders.Count > 0)
			{
				if (CurrentOrders.First.Value.MovementKind == MovementOrder.Kind.Couple)
				{
					Coupling = true;
				}
				else if (CurrentOrders.Count > 1 &&
					CurrentOrders.First.Value.MovementKind == MovementOrder.Kind.Target &&
					CurrentOrders.First.Next.Value.MovementKind == MovementOrder.Kind.Couple)
				{
					Coupling = true;
				}
			}

			return Coupling;
		}

		/// <summary>
		/// This method earths and unearths the catenary group under the train
		/// </summary>
		internal void AttemptToShortcutCatenary()
		{
			// Earthing and then unearthing in one step trips the group only in expert catenary
			// mode.
			if ((bool)this.simulation.Settings["CATENARYEXPERT"] && this.On.Count > 0)
			{
				if (On.Last.CatenaryGroup != null && On.Last.CatenaryPowered && this.Vehicles.IsElectricTrain)
				{
					On.Last.CatenaryGroup.Earth();
					On.Last.CatenaryGroup.UnEarth();
				}
			}
		}

		/// <summary>
		/// Checks whether the train starts at the given location
		/// </summary>
		/// <param name="p"></param>
		/// <param name="items"></param>
		/// <returns></returns>
		private bool TrainStartsAtThisLocation(string p, PlatformItemList items)
		{
			bool OK = false;
			if (items != null)
			{
				if (items.Count > 0)
				{
					// The location is matched against StartNX without regard to case, and only if
					// timetable items exist.
					if (String.Equals(StartNX, p, StringComparison.InvariantCultureIgnoreCase))
					{
						OK = true;
					}
				}
			}

			return OK;
		}

		/// <summary>
		/// This determines if a train carries passengers.
		/// </summary>
		/// <param name="byContent">Use the vehicles' content instead of the train type</param>
		/// <returns></returns>
		private bool HasPassengersInTrain(bool byContent)
		{
			// Non-passenger trains never count as carrying passengers.
			bool HasPassengers = true;
			if (vehicles.IsPassengerTrain())
			{
				if (byContent)
				{
					if (vehicles.IsEmptyPassengerTrain())
					{
						HasPassengers = false;
					}
				}
				else
				{
					if (Train_Type == EMPTY_TRAIN_CODE)
					{
						HasPassengers = false;
					}
				}
			}
			else
			{
				HasPassengers = false;
			}

			return HasPassengers;
		}

		/// <summary>
		/// Finds the timetable stop at the station of the given platform.
		/// </summary>
		/// <param name="CurrentPlatform"></param>
		/// <returns></returns>
		private PlatformItem FindCurrentTimeTableStop(Platform CurrentPlatform)
		{
			PlatformItem PTray = null;
			if(CurrentPlatform != null)
			{
				foreach (PlatformItem item in this.PlatformStops)
				{
					if (item.Platform.Station == CurrentPlatform.Station)
					{
						PTray = item;
						break;
					}
				}
			}

			return PTray;
		}

		/// <summary>
		/// Finds the first timetable stop that was not visited yet
		/// </summary>
		/// <returns></returns>
		public PlatformItem FindFirstUnvisitedTimeTableStop()
		{
			PlatformItem PTray = null;
			foreach (PlatformItem item in this.PlatformStopsActual)
			{
				if (item.Visited == false)
				{
					PTray = item;
					break;
				}
			}
			return PTray;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		private PlatformItem FindFirstUnvisitedArrival()
		{
			PlatformItem PTray = null;
			foreach (PlatformItem item in this.PlatformStops)
			{
				if (item.Visited == false && item.HasArrivalTime)
				{
					PTray = item;
					break;
				}
			}
			return PTray;
		}

		/// <summary>
		/// Finds the last visited timetable stop
		/// </summary>
		/// <returns></returns>
		public PlatformItem FindLastVisited()
		{
			PlatformItem PTray = null;
			for (int i = PlatformStops.Count - 1; i >= 0; i--)
			{
				PlatformItem item = PlatformStops[i];
				if (item.Visited == true)
				{
					PTray = item;
					break;
				}
			}

			return PTray;
		}

		
		/// <summary>
		/// Finds the first unvisited timetable stop at the given platform or its station
		/// </summary>
		/// <param name="platform"></param>
		private PlatformItem FindFirstUnvisitedTimeTableStop(Platform platform)
		{
			if (platform == null)
			{
				return null;
			}
			
			PlatformItem PTray = null;
			foreach (PlatformItem item in this.PlatformStopsActual)
			{
				if (item.Visited == false)
				{
					// Matches either the exact platform or any platform of the same station.
					if (item.Platform == platform || item.Platform.Station == platform.Station)
					{
						PTray = item;
						break;
					}
				}
			}

			return PTray;
		}

		/// <summary>
		/// This limits our consist to some speed lower than now
		/// </summary>
		/// <param name="BrakeUntilSpeedKmh"></param>
		private void LimitSpeedTo(double BrakeUntilSpeedKmh)
		{
			if (SpeedKmh > BrakeUntilSpeedKmh)
			{
				acceleration = -BrakeDecel;
				ConsistMode = Mode.Braking;
			}
		}

		/// <summary>
		/// MaxBrakeDecel is a higher braking factor
		/// </summary>
		/// <param name="BrakeUntilSpeedKmh"></param>
		private void ReduceSpeedFullForceToAtLeast(double BrakeUntilSpeedKmh)
		{
			if (SpeedKmh > BrakeUntilSpeedKmh)
			{
				acceleration = -MaxBrakeDecel;
				ConsistMode = Mode.Braking;
			}
		}

		/// <summary>
		/// Stops accelerating above the given speed
		/// </summary>
		/// <param name="doNotExceedSpeedKmh"></param>
		private void DoNotAccelerateIfSpeedKmhIsHigherThan(double doNotExceedSpeedKmh)
		{
			if (SpeedKmh > doNotExceedSpeedKmh)
			{
				acceleration = 0;
				ConsistMode = Mode.Coasting;
			}
		}

		/// <summary>
		/// Checks whether the train is at a place where it may stop
		/// </summary>
		/// <returns></returns>
		internal bool IsSuitableForStopping()
		{
			bool StopSafe = false;
			// on platform tracks - all well and good
			if (CompleteTrainOnBoundaryTracks())
			{
				StopSafe = true;
			}
			else if (this.OnNetwork.Count > 0)
			{
				var NetPoint = this.OnNetwork.First;
				if (this.simulation.network.IsSignal(NetPoint))
				{
					var net = this.simulation.network.Get(NetPoint);
					Signal sig = net.SimObject as Signal;
					if (sig != null)
					{
						if (IsTrainMovement)
						{
							if (sig.isMainSignal)
							{
								StopSafe = true;
							}
						}
						else if (sig.isShuntSignal)
						{
							StopSafe = true;
						}
					}
				}
				else
				{
					// OR can we still stop before the next signal?
					if (CurrSigProfile != null)
					{
						// The highest speed that still stops within the distance to the next
						// signal, v = sqrt(2·a·d).
						double dist = Math.Sqrt(2 * BrakeDecel * CurrSigProfile.DistanceToNextSignal);
						if (Speed <= dist)
						{
							StopSafe = true;
						}
					}
				}
			}

			return StopSafe;
		}

		/// <summary>
		/// Returns true if all vehicles are on platform tracks
		/// </summary>
		/// <returns></returns>
		private bool CompleteTrainOnBoundaryTracks()
		{
			bool Yes = true;
			for (int track = 0; track < On.Count; track++)
			{
				if (!this.On[track].HasPlatform)
				{
					Yes = false;
					break;
				}
			}

			return Yes;
		}

		/// <summary>
		/// Use this method to handle train movements in the wrong direction
		/// </summary>
		private void DoWrongExitCheck()
		{
			// "***" stands for no destination and turns off the direction check.
			if (this.HeadedTowards != "***" && !TrainLikelyDoesTurnaroundAhead() && !On.Last.IsHeadedCorrectDirection(CurrentDirection, this.HeadedTowards))
			{
				// Write the salary penalty only once
				if (!TrainIsSendInWrongDirection && !TrainContinuesInWrongDirection)
				{
					this.simulation.salary.Update(SalaryValues.TrainExitsWrongTrack);
					TrainIsSendInWrongDirection = true;
					EmergencyBrakeTriggered = true;
				}
			}
			else
			{
				TrainIsSendInWrongDirection = false;
			}
		}

	} /* Consist */
} /* RenviRen.Vehicles */
