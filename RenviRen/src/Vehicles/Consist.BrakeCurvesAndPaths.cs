using System;
using System.Collections.Generic;
using RenviRen.Interlocking;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Platforms;
using Common.Helpers;
using RenviRen.Prespawning;
using static RenviRen.Comm.CommConversation;
using RenviRen.GamePlay.FreeShunting;
#if DEBUG
#endif

namespace RenviRen.Vehicles
{
	public partial class Consist
	{
		internal static List<Consist> SortTrains(List<Consist> trains, Track track)
        {
            List<Consist> rs = new List<Consist>();
            List<Consist> trainsClone = new List<Consist>(trains);
            if (trainsClone.Count > 1)
            {
                int ctr = 0;
                while (trainsClone.Count > 0)
                {
                    ctr += 1;
                    if (ctr > 100)
                    {
                        break;
                    }
                    Consist closest = null;
                    double closestDistance = double.MaxValue;
                    foreach (Consist train in trainsClone)
                    {
                        if (train.CurrentDirection == Direction.Right)
                        {

                            if (train.On.First == track)
                            {
                                if (train.Distance < closestDistance)
                                {
                                    closest = train;
                                    closestDistance = train.Distance;
                                }
                            }
                            else if (train.On.Last == track)
                            {
                                if (track.Length - train.DistanceInFront < closestDistance)
                                {
                                    closest = train;
                                    closestDistance = track.Length - train.DistanceInFront;
                                }
                            }
                        }
                        else
                        {
                            if (train.On.First == track)
                            {
                                if (track.Length - train.Distance < closestDistance)
                                {
                                    closest = train;
                                    closestDistance = track.Length - train.Distance;
                                }
                            }
                            else if (train.On.Last == track)
                            {
                                if (train.DistanceInFront < closestDistance)
                                {
                                    closest = train;
                                    closestDistance = train.DistanceInFront;
                                }
                            }
                        }

                    }
                    if (closest == null)
                    {
                        break;
                    }
                    rs.Add(closest);
                    trainsClone.Remove(closest);
                }
            }
            rs.AddRange(trainsClone);
            return rs;
        }
		

		public bool IsAlongsidePlatform(RenviRen.Infrastructure.Platforms.Platform platform)
        {
            bool rs = false;
            if (platform != null)
            {
                for (int i = 0; i < this.On.Count; i++)
                {
                    Track track = this.On[i];
                    if (track.Platform == platform)
                    {
                        rs = true;
                        break;
                    }
                }
            }
            return rs;
        }
		
		
		private double ComputeBrakeCurveToStop(double distance, double targetSpeed)
		{
			double targetSpeedMS = targetSpeed;
			double maxTechMS = MaxTechAllowed / 3.6;
			
			double result = Math.Sqrt(2*BrakeDecel*(distance + Math.Pow(targetSpeedMS,2)/(2*BrakeDecel)));
			return result;
		}

		private double ComputeBrakeCurve(double distance, double targetSpeed)
        {
            double targetSpeedMS = targetSpeed;
            double maxTechMS = MaxTechAllowed / 3.6;
            double result = Math.Sqrt(2 * BrakeDecel * (distance + Math.Pow(targetSpeedMS, 2) / (2 * BrakeDecel)));
            return result;       
		}
		
		public double AuthorizedTargetSpeed { get; set; }
		public double AuthorizedTargetDistance { get; set; }
		public double AuthorizedCurrentSpeed { get; set; }


		private void ComputeSpeedNew()
		{
			acceleration = Physics.MaxAcceleration;
            double nextSignalSpeed = Math.Min(MaxTechAllowed / 3.6, LowestUnderTrainKMH() / 3.6);

			double fromRearLimitDistance;
			
			Signal nextSignal = RouteList.FindNextSignal(On.Last, this.CurrentDirection, out fromRearLimitDistance);


			if (nextSignal == null)
			{
				fromRearLimitDistance = double.MaxValue;
			}

            double addtionalDistance = 10;

            if (Profile.Count > 0)
            {
                for (int i = 0; i < Profile.Count - 1; i++)
                {
                    ProfileItem item = Profile[i];
                    if (item.Name == "Platform")
                    {
                        double dist = item.Distance;

                        addtionalDistance = 1;
                        item.maxSpeedToItem = this.ComputeBrakeCurveToStop(item.Distance - addtionalDistance, 0);
                    }

                    if (item.Observed is Consist)
                    {

                        addtionalDistance = 10;
                        if (CurrentOrders.Count > 0 && CurrentOrders.First.Value.MovementKind == MovementOrders.MovementOrder.Kind.Couple)
                        {
                            addtionalDistance = 1;
                        }
                        double dist = item.Distance;
                        if (RunningOnSight || IsShuntMovement || this.SpeedKmh < 80)
                        {
                            item.maxSpeedToItem = this.ComputeBrakeCurveToStop(item.Distance - addtionalDistance, 0);
                        }
                        else
                        {
                            item.maxSpeedToItem = this.MaxTechAllowed / 3.6;
                        }
                    }

                    if (item.Observed is Signal)
                    {
                        distanceToNextSignal = item.Distance;
                        Signal signal = item.Observed as Signal;
                        item.maxSpeedToItem = this.ComputeBrakeCurveToStop(item.Distance - addtionalDistance, signal.TargetSpeed / 3.6);

                    }

                }
                ProfileItem minVItem = null;
                double minV = double.MaxValue;
                for (int i = 1; i < Profile.Count; i++)
                {
                    ProfileItem item = Profile[i];
                    if (item.maxSpeedToItem < minV)
                    {
                        minV = item.maxSpeedToItem;
                        minVItem = item;
                    }
                }

                if (minVItem != null)
                {
                    this.AuthorizedCurrentSpeed = Math.Min(this.AuthorizedCurrentSpeed, this.LowestUnderTrainMS());
                    this.AuthorizedTargetSpeed = Math.Min(this.MaxTechAllowed / 3.6, minVItem.Speed);
                    this.AuthorizedTargetDistance = minVItem.Distance;
                    this.AuthorizedCurrentSpeed = Math.Min(this.AuthorizedCurrentSpeed, minVItem.maxSpeedToItem);
                }



            }

		}


        public bool TrainQualifiesFor911Emergency
        {
            get
            {
                bool rs = true;

                if (simulation.CurrentEmergency.IsInProgress)
                {
                    rs = false;
                }
                if (simulation.CurrentEmergency.IsTimeLocked)
                {
                    rs = false;
                }
                if ((int)simulation.Settings["IRREGULARITIES"] < 50)
                {
                    rs = false;
                }
                if (!Vehicles.IsPassengerTrain())
                {
                    rs = false;                                        
                }

                if (!HasDriver)
                {
                    rs = false;
                }

                if (!this.On.Last.IsRealPlatform)
                {
                    rs = false;
                }

                return rs;
            }
        
        }

        private bool TrainSuffersExternalEmergency()
        {

            bool rs = false;
            
            if (TimeToTriggerExternalEmergency == DateTime.MaxValue || TimeToTriggerExternalEmergency < simulation.timer.Now.AddMinutes(-5))
            {
                TimeToTriggerExternalEmergency = simulation.FutureMinutes(EXTERNAL_EVENT_MINTIME, EXTERNAL_EVENT_MAXTIME);
            }

            if (TimeToTriggerExternalEmergency < simulation.timer.Now)
            {
                Linearity linearity = new Linearity(new System.Drawing.PointF(50, 0), new System.Drawing.PointF(100, EXTERNAL_EVENT_CHANCE * 1000));
                double result = linearity.Value((int)simulation.Settings["IRREGULARITIES"]);
                double ctr = this.simulation.RandomProvider.Next((int)(EXTERNAL_EVENT_CHANCE * 1000d));

                if (ctr < result)
                {
                    rs = true;
                }
            }
         



            return rs;
                


        }

        private ExternalEmergency ComputeCurrentExternalEmergency()
        {
            ExternalEmergency rs = ExternalEmergency.None;
            Array datArray = Enum.GetValues(typeof(ExternalEmergency));
            int ctr = simulation.RandomProvider.Next(1, datArray.Length);
            rs = (ExternalEmergency)datArray.GetValue(ctr);
            return rs;
        }

        private void DoExternalEmergency()
        {
           
            simulation.CurrentEmergency.EmergencyType = ComputeCurrentExternalEmergency();
            simulation.CurrentEmergency.Platform = On.Last.Platform.Number.ToString();
            simulation.CurrentEmergency.Station = On.Last.Platform.Station;
            simulation.CurrentEmergency.TrainGuid = Guid;
            simulation.CurrentEmergency.TrainID = ID;
            SetTimeOut(60 * 60 * 1000);
            TimeToCallInitialExternalEmergency = simulation.FutureMinutes(0.1, 0.5);
        }


        public int PathPriority {get;set;}

        internal void UpdatePathsV2()
        {
            if (HasRoutingPath)
            {
                Path newRoutingPath = new Path(RoutingPath);
                int trackNum = -1;
				foreach(PathItem item in newRoutingPath)
                {
                    trackNum++;
                    bool found = false;
                    for (int i = 0; i < On.Count; i++)
                    {
                        if (item.track == On[i])
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found)
                    {
                        break;
                    }

                }
                if (trackNum >= 0 && trackNum < newRoutingPath.Count)
                {
                    newRoutingPath.RemoveRange(0, trackNum);
                    if (currentRoutingPath != null)
                    {
                        if (newRoutingPath[0] != CurrentRoutingPath[0])
                        {
                            CurrentRoutingPath = newRoutingPath;
                        }
                    }
                    else
                    {
                        CurrentRoutingPath = newRoutingPath;
                    }
                }

                if (trackNum == -1) return;

                DateTime ETAstart = simulation.timer.Now;

                if (Speed == 0 && StationDepartTime > simulation.timer.Now)
                {
                    ETAstart = StationDepartTime;
                }

                for (int i = 0; i < newRoutingPath.Count; i++)
                {
                    Track track = newRoutingPath[i].track;
					
					double timeDiff = (ETAstart - simulation.timer.Now).TotalSeconds;
					
                    List<Platform> includedPlatforms = new List<Platform>();
                    ETAstart = ETAstart.AddSeconds(GetETA(track, track.Length, MaxTechAllowed));
					
					
					if (i > 0)
                    {
                        this.SetPathInfo(ETAstart, this.PathPriority, track);
                    }

					ETAstart = AddStopTime(ETAstart, includedPlatforms, track);


                }
			
			}

        }

        internal void UpdatePaths()
        {
            if (HasRoutingPath)
            {
                DateTime ETAstart = simulation.timer.Now;
                if (Speed == 0 && StationDepartTime > simulation.timer.Now)
                {
                    ETAstart = StationDepartTime;
                }
                Path newRoutingPath = new Path(RoutingPath);
                int idx = -1;
                bool frontFound = false;
                foreach (PathItem item in newRoutingPath)
                {
                    idx++;
                    if (item.track == On.Last)
                    {
                        frontFound = true;
                        break;
                    }
                }
                if (!frontFound)
                {
                    idx = -1;
                }
                if (idx >= 0 && idx < newRoutingPath.Count)
                {
                    newRoutingPath.RemoveRange(0, idx);
                    if (currentRoutingPath != null)
                    {
                        if (newRoutingPath[0] != CurrentRoutingPath[0])
                        {
                            CurrentRoutingPath = newRoutingPath;
                        }
                    }
                    else
                    {
                        CurrentRoutingPath = newRoutingPath;
                    }
                }
                if (idx == -1) return;

                Direction direction = RoutingPath.PathDirection;

                for (int i = 0; i < newRoutingPath.Count - 1; i++)
                {
                    Track track = newRoutingPath[i].track;
                    Track nextTrack = newRoutingPath[i + 1].track;
                    Signal signalOnTrack = track.Signal(direction);
                    Route routeToSignal = null;
                    List<Platform> includedPlatforms = new List<Platform>();
                    if (signalOnTrack != null)
                    {
                        string endButtonName = simulation.routeList.network.GetFindFirstEndButton("T" + nextTrack.Description, Veh2Sig(direction));
                        RenviRen.UI.Buttons.EndButton endButton = simulation.EndButtonByName(endButtonName);
                        if (endButton != null)
                        {
                            routeToSignal = simulation.routeList.FindBestRoute(simulation.routeList.FindRoutes(signalOnTrack, endButton));
                            if (routeToSignal != null)
                            {
                                ConsistQueue routeQueue = new ConsistQueue();
                                routeQueue.Enqueue(routeToSignal.Tracks);
                                ETAstart = ETAstart.AddSeconds(routeQueue.DurationTrainInSecs(MaxTechAllowed));
                                foreach (Track t in routeQueue.ToArray())
                                {
                                    ETAstart = AddStopTime(ETAstart, includedPlatforms, t);
                                }
			                }
                            else
                            {
                                ETAstart = ETAstart.AddSeconds(GetETA(track, track.Length, MaxTechAllowed));
                                ETAstart = AddStopTime(ETAstart, includedPlatforms, track);
                            }
                        }
                    
                    }
                    else
                    {
                        ETAstart = ETAstart.AddSeconds(GetETA(track, track.Length, MaxTechAllowed));
                        ETAstart = AddStopTime(ETAstart, includedPlatforms, track);
                    }

                    if (routeToSignal != null)
                    {
                        foreach (Track t in routeToSignal.Tracks)
                        {
                            SetPathInfo(ETAstart, PathPriority, t);
                        }
                    }
                  
                    SetPathInfo(ETAstart, PathPriority, track);


                }
 
			}

        }

        private DateTime AddStopTime(DateTime ETA, List<Platform> includedPlatforms, Track t)
        {
            if (t.HasPlatform && StopsAtPlatformIgnoreVisited(t.Platform) && !includedPlatforms.Contains(t.Platform))
            {
                includedPlatforms.Add(t.Platform);
                Infrastructure.Platforms.PlatformItem platform = PlatformStops.Find(pi => pi.Platform == t.Platform);
                if (platform != null)
                {
                    if (platform.StopType == Infrastructure.Platforms.PlatformItem.PlatformStopType.ArriveDepart)
                    {
                        if (platform.Depart > ETA)
                        {
                            ETA = platform.Depart;
                        }
                    }
                }
            }
            return ETA;
        }

        private void SetPathInfo(DateTime ETA, int Priority, Track t)
        {
            Track.PathHelperItem existingPh = t.PathInfo.items.Find(phi => phi.Train == this );
            if (existingPh != null)
            {
                if (existingPh.ETA > ETA)
                {
                    existingPh.ETA = ETA;
                }
            }
            else
            {
                t.PathInfo.Add(new Track.PathHelperItem(this, Priority, ETA));
            }
        }

		
		public double DistanceInFront
		{
			get
			{
				return this.On.Length - this.Distance - this.Length;
			}
		}

		public double DistanceOnThisTrack
        {
            get 
            {
                return On.Last.Length - DistanceInFront;
            }
        }


        #region Doing locked switch entry with GLOCK

        public bool IsDoingSwitchLockEntry
        {
            get
            {
                return ExecutingGLockEntry;//there is lock that we are currently waiting for and which has been activated
            }
        }

        public void SetGLockEntryInfo(GLock gLock)
        {
            if(gLock != null)
            { 
                ExecutingGLockEntryGLockID = gLock.ID;
                ExecutingGLockEntry = true;
            }
        }

        #endregion


    }

}
