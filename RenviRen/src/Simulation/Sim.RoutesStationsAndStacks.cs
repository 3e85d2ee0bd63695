/*
 * Holds one part of the simulation's operator-panel state and the actions behind it: time-limited
 * group-button flags, route highlighting, and setting and revoking routes through the
 * interlocking. It also suggests timetable train numbers, keeps station-name translations, and
 * looks up network stacks by name, track, area or attributes. It checks slip-switch exclusions,
 * exports track descriptors as XML and holds small helpers for loading timetable data. Most
 * members read shared state on Sim: routeList, TileDisplayGrid.Buttons, NetworkStacks,
 * StationTracks, network.Exclusions and Settings. The group-button flags are armed through their
 * setters and cleared again by ResetGroupButtonTimers once their expiry time has passed.
 */
#region Using Directives

using Common.Helpers;
using Common.svgops;
using Common.TileTypes;
using RenviRen.Vehicles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using RenviRen.MovementOrders;
using RenviRen.TimeTable;
using RenviRen.Infrastructure;
using RenviRen.Interlocking;
using RenviRen.UI.Buttons;
using RenviRen.UI.TileDrawing.TileItems;
using Switch = RenviRen.Infrastructure.Switch;

#endregion

namespace RenviRen.Simulation
{
    public partial class Sim
    {
    #region [Properties]

        /// <summary>
        /// Toggle between switch selecting AB or CD
        /// </summary>
        internal void ToggleCurrentSwitchSelection()
        {
            // Any selection other than SwitchAB switches back to SwitchAB, so repeated calls
            // alternate between the two values.
            if(CurrentSwitchSelection == SwitchSelection.SwitchAB)
            {
                CurrentSwitchSelection = SwitchSelection.SwitchCD;
            }
            else
            {
                CurrentSwitchSelection = SwitchSelection.SwitchAB;
            }
        }

        /// <summary>
        /// Clears each group-button flag whose expiry time lies in the past. Clearing goes through
        /// the setter, which also moves that expiry to DateTime.MaxValue, so the same flag is not
        /// cleared again until it is set to true again. In multiplayer mode the setters ignore the
        /// assignment, so this method changes nothing there.
        /// </summary>
        private void ResetGroupButtonTimers()
        {
            // A flag that is already false is left alone, so its expiry time stays untouched.
            if(RouteReleaseActivatedExpiryTime < DateTime.Now)
            {
                if(RouteReleaseActivated == true)
                {
                    RouteReleaseActivated = false;
                }
            }            

            if(RouteRevokeActivatedExpiryTime < DateTime.Now)
            {
                if(RouteRevokeActivated == true)
                {
                    RouteRevokeActivated = false;
                }
            }            
            if(ViaRouteActivatedExpiryTime < DateTime.Now)
            {
                if(ViaRouteActivated == true)
                {
                    ViaRouteActivated = false;
                }
            }            
            if(AllowedToCatenaryLessTrackExpiryTime < DateTime.Now)
            {
                if(AllowedToCatenaryLessTrack == true)
                {
                    AllowedToCatenaryLessTrack = false;
                }
            }                           
        }
        /// <summary>
        /// The expiry times are written by the matching flag setters: now plus a number of seconds
        /// from Settings when a flag is set, DateTime.MaxValue when it is cleared.
        /// </summary>
        public DateTime ViaRouteActivatedExpiryTime {get;set;}
        public DateTime RouteReleaseActivatedExpiryTime {get;set;}
        public DateTime OverlapRouteReleaseActivatedExpiryTime {get;set;}
        public DateTime RouteRevokeActivatedExpiryTime {get;set;}
        /// <summary>
        /// In single-player mode the getter reads the local field; in multiplayer mode it reads the
        /// Temp_ value instead. Assignments in multiplayer mode are dropped entirely, including the
        /// expiry update.
        /// </summary>
        public bool RouteRevokeActivated
        {
            get
            {
                return (tempMultiPlayerMode == false) ? routeRevokeActivated : Temp_RouteRevokeActivated;
            }

            set
            {
                if (tempMultiPlayerMode == false)
                {
                    if (value == true)
                    {
                        // The Settings entry is unboxed as int, so it must hold an int. A value of
                        // 10 with the current time 12:00:00 gives an expiry of 12:00:10, after
                        // which ResetGroupButtonTimers clears the flag.
                        RouteRevokeActivatedExpiryTime = DateTime.Now.AddSeconds((int)Settings["ROUTEREVOKEEXPIRELENGTH"]);
                    }
                    else
                    {
                        // MaxValue keeps the comparison in ResetGroupButtonTimers false until the
                        // flag is set again.
                        RouteRevokeActivatedExpiryTime = DateTime.MaxValue;
                    }
                    routeRevokeActivated = value;
                }                
            }
        }
        /// <summary>
        /// Follows the same pattern as RouteRevokeActivated, but the expiry length comes from
        /// ROUTERELEASEEXPIRELENGTH.
        /// </summary>
        public bool RouteReleaseActivated
        {
            get
            {
                return (tempMultiPlayerMode == false) ? routeReleaseActivated : Temp_RouteReleaseActivated;
            }

            set
            {
                if (tempMultiPlayerMode == false)
                {
                    if (value == true)
                    {
                        RouteReleaseActivatedExpiryTime = DateTime.Now.AddSeconds((int)Settings["ROUTERELEASEEXPIRELENGTH"]);
                    }
                    else
                    {
                        RouteReleaseActivatedExpiryTime = DateTime.MaxValue;
                    }
                    routeReleaseActivated = value;
                }                
            }
        }

        /// <summary>
        /// Reads from the local field or the Temp_ value, depending on tempMultiPlayerMode. Unlike
        /// the other flags it has no expiry time, so nothing in this file clears it automatically.
        /// </summary>
        public bool RequestToCatlessTrack
        {
            get
            {
                return (tempMultiPlayerMode == false) ? requestToCatlessTrack : Temp_RequestToCatlessTrack;
            }

            set
            {
                if (tempMultiPlayerMode == false)
                {
                    requestToCatlessTrack = value;
                }
            }
        }

        /// <summary>
        /// Uses ROUTERELEASEEXPIRELENGTH for its expiry time. ResetGroupButtonTimers does not check
        /// OverlapRouteReleaseActivatedExpiryTime, so this flag is only cleared by an explicit
        /// assignment.
        /// </summary>
        public bool OverlapRouteReleaseActivated
        {
            get
            {
                return (tempMultiPlayerMode == false) ? overlapRouteReleaseActivated : Temp_OverlapRouteReleaseActivated;
            }

            set
            {
                if (tempMultiPlayerMode == false)
                {
                    if (value == true)
                    {
                        OverlapRouteReleaseActivatedExpiryTime = DateTime.Now.AddSeconds((int)Settings["ROUTERELEASEEXPIRELENGTH"]);
                    }
                    else
                    {
                        OverlapRouteReleaseActivatedExpiryTime = DateTime.MaxValue;
                    }
                    overlapRouteReleaseActivated = value;
                }                
            }
        }

        /// <summary>
        /// The expiry length is taken from ROUTERELEASEEXPIRELENGTH, the same setting the
        /// route-release flags use.
        /// </summary>
        public bool ViaRouteActivated
        {
            get
            {
                return (tempMultiPlayerMode == false) ? viaRouteActivated : Temp_ViaRouteActivated;
            }

            set
            {
                if (tempMultiPlayerMode == false)
                {
                    if (value == true)
                    {
                        ViaRouteActivatedExpiryTime = DateTime.Now.AddSeconds((int)Settings["ROUTERELEASEEXPIRELENGTH"]);
                    }
                    else
                    {
                        ViaRouteActivatedExpiryTime = DateTime.MaxValue;
                    }
                    viaRouteActivated = value;
                }                
            }
        }

        public DateTime AllowedToCatenaryLessTrackExpiryTime {get;set;}
        /// <summary>
        /// Follows the timed pattern of the other flags, with ROUTERELEASEEXPIRELENGTH as the
        /// duration, and is cleared by ResetGroupButtonTimers.
        /// </summary>
        public bool AllowedToCatenaryLessTrack
        {
            get
            {
                return (tempMultiPlayerMode == false) ? allowedToCatenaryLessTrack : Temp_AllowedToCatenaryLessTrack;
            }

            set
            {
                if (tempMultiPlayerMode == false)
                {
                    if(value == true)
                    {
                        AllowedToCatenaryLessTrackExpiryTime = DateTime.Now.AddSeconds((int)Settings["ROUTERELEASEEXPIRELENGTH"]);
                    }
                    else
                    {
                        AllowedToCatenaryLessTrackExpiryTime = DateTime.MaxValue;
                    }
                    allowedToCatenaryLessTrack = value;
                }                
            }
        }

        public bool DevMode {get;set;}

        /// <summary>
        /// Determines whether a specific flag is enabled in Settings for the sound options.
        /// </summary>
        /// <param name="value">a SoundOptionFlag value</param>
        /// <returns></returns>
        public bool SoundOptions(SoundOptionFlags value)
        {
            // Treats the SOUNDKILLEXPERT setting as a bit mask and returns true only if every bit
            // in value is set. For a setting of 5 (binary 101): value 4 gives 5 & 4 = 4, so true;
            // value 6 gives 5 & 6 = 4, which is not 6, so false. A value of 0 always yields true.
            return (((SoundOptionFlags)(int)Settings["SOUNDKILLEXPERT"] & value) == value);
        }

        /// <summary>
        /// Gets the next available train number for a train of the F0 range.
        /// </summary>
        /// <returns>The next available train number, formatted with leading zeroes</returns>
        public string GetErrorTrainNumber()
        {
            // Prefixes whatever TrainErrorNumber.Next() returns with "F0". Each call advances that
            // counter.
            string trainNumber = "F0" + TrainErrorNumber.Next();
            return trainNumber;
        }

        /// <summary>
        /// Highlights the end buttons reachable from a signal. Routes that match but are not
        /// accessible become Possible, and accessible routes become Valid, each with a HiLightCount
        /// of 1.
        /// </summary>
        private void BeginShowPossibleRoutes(Signal signal)
        {
            IList<Route> matchingRoutes = routeList.FindMatchingRoutes(signal);
            IList<Route> accessibleRoutes = routeList.CheckRoutesForAccessibility(matchingRoutes);

            // The accessible routes are removed from matchingRoutes so the next loop marks only
            // routes that match but cannot currently be used.
            foreach (Route acRoute in accessibleRoutes)
            {
                matchingRoutes.Remove(acRoute);
            }
            // A route with no end button has nothing to highlight and is skipped.
            foreach (Route route in matchingRoutes)
            {
                if (route.EndButtonForRoute != null)
                {
                    route.EndButtonForRoute.HiLight = EndButton.HilightKind.Possible;
                    route.EndButtonForRoute.HiLightCount = 1;
                }
            }
            // Valid is applied after Possible, so an end button shared by an inaccessible route
            // and an accessible route ends up Valid.
            foreach (Route acRoute in accessibleRoutes)
            {
                // An accessible route without an end button is skipped here, as in the Possible loop
                // above.
                if (acRoute.EndButtonForRoute != null)
                {
                    acRoute.EndButtonForRoute.HiLight = EndButton.HilightKind.Valid;
                    acRoute.EndButtonForRoute.HiLightCount = 1;
                }
            }
        }

        /// <summary>
        /// Starts the calculation and highlighting of possible routes
        /// </summary>
        /// <param name="signal">selected TD-signal</param>
        /// <param name="RouteType">Type of Route</param>
        internal void BeginShowPossibleRoutesDE(Signal signal, Route.RouteType RouteType)
        {
            // Super routes are looked up only for shunt routes. For train routes this list stays
            // empty, so the last loop does nothing.
            IList<SuperRoute> matchingSuperRoutes = new List<SuperRoute>();
            if(RouteType == Route.RouteType.Shunt)
            {
                matchingSuperRoutes = routeList.FindMatchingSuperRoutes(signal);
            }
            IList<Route> matchingRoutes = routeList.FindMatchingRoutes(signal, RouteType);
            // Only accessible routes that also pass ShuntCheck are taken out of the matching list.
            // An accessible route that fails ShuntCheck stays in the list, gets
            // SuggestingRoutePossible, and can still be marked valid in the accessible-routes
            // loop.
            IList<Route> accessibleRoutes = routeList.CheckRoutesForAccessibilityDE(matchingRoutes);

            foreach (Route acRoute in accessibleRoutes)
            {
                if(RouteList.ShuntCheck(acRoute, this) == true)
                {
                    matchingRoutes.Remove(acRoute);
                }
            }
            // Each route's end object is matched against every tile button, so the cost grows with
            // routes times buttons. Only exit buttons of the kind that fits the route type are
            // flagged: MainExit or MainExitRev for shunt routes, MainExitSignal or
            // MainExitRevSignal for train routes.
            foreach (Route route in matchingRoutes)
            {
                foreach(TileButton tBut in TileDisplayGrid.Buttons)
                {
                    if(tBut.SimObject == route.EndObject)
                    {
                        if (RouteType == Route.RouteType.Shunt)
                        {
                            if (tBut.Type == TileButtonType.MainExit || tBut.Type == TileButtonType.MainExitRev)
                            {
                                tBut.SuggestingRoutePossible = true;
                            }
                        }
                        if (RouteType == Route.RouteType.Train)
                        {
                            if (tBut.Type == TileButtonType.MainExitSignal || tBut.Type == TileButtonType.MainExitRevSignal)
                            {
                                tBut.SuggestingRoutePossible = true;
                            }
                        }
                    }
                }
            }
            // Marks buttons valid for accessible routes. A button whose SimObject is a
            // DoubleSignal is handled only through its A and B halves and never reaches the else
            // branch.
            foreach (Route acRoute in accessibleRoutes)
            {
                foreach (TileButton tBut in TileDisplayGrid.Buttons)
                {
                    // A DoubleSignal button is marked valid only for train routes whose end object
                    // is one of its halves, and only if that half shows stop or its first track is
                    // occupied. Shunt routes ending at a double signal get no valid mark here.
                    DoubleSignal ds = tBut.SimObject as DoubleSignal;
                    if(ds != null)
                    {
                        if(ds.A == acRoute.EndObject)
                        {
                            if(RouteType == Route.RouteType.Train)
                            {
                                if (ds.A.IsStop || ds.A.FirstTrack.Occupied)
                                {
                                    tBut.SuggestingRouteValid = true;
                                }
                            }
                        }
                        if (ds.B == acRoute.EndObject)
                        {
                            if (RouteType == Route.RouteType.Train)
                            {
                                if (ds.B.IsStop || ds.B.FirstTrack.Occupied)
                                {
                                    tBut.SuggestingRouteValid = true;
                                }
                            }
                        }
                    }
                    else if (tBut.SimObject == acRoute.EndObject)
                    {
                        if (RouteType == Route.RouteType.Shunt)
                        {
                            if (tBut.Type == TileButtonType.MainExit || tBut.Type == TileButtonType.MainExitRev)
                            {
                                tBut.SuggestingRouteValid = true;
                            }
                        }
                        if (RouteType == Route.RouteType.Train)
                        {
                            if (tBut.Type == TileButtonType.MainExitSignal || tBut.Type == TileButtonType.MainExitRevSignal)
                            {
                                tBut.SuggestingRouteValid = true;
                            }
                        }
                    }
                }
            }
            // Walks each super route's member routes in order. inValid is reset for each super
            // route and stays set once a member fails, so later members also show Possible.
            foreach (SuperRoute superRoute in matchingSuperRoutes)
            {
                bool inValid = false;
                foreach (Route route in superRoute)
                {
                    foreach (TileButton tBut in TileDisplayGrid.Buttons)
                    {
                        if (tBut.SimObject == route.EndObject)
                        {
                            if (RouteType == Route.RouteType.Shunt)
                            {
                                if (tBut.Type == TileButtonType.MainExit || tBut.Type == TileButtonType.MainExitRev)
                                {
                                    // For example, with members r1, r2 and r3: if r1 fails
                                    // ShuntCheck and its button is not yet valid, r1's button
                                    // becomes Possible and inValid becomes true. If r2 then passes
                                    // and its start signal is not manually locked, r2's button
                                    // becomes both Valid and Possible.
                                    if (RouteList.ShuntCheck(route, this) == true)
                                    {
                                        // A member whose start signal is manually locked is shown
                                        // only as possible and marks the rest of the chain as
                                        // invalid.
                                        if (route.StartSignal.ManualLocked == true)
                                        {
                                            tBut.SuggestingRoutePossible = true;
                                            inValid = true;
                                        }
                                        else
                                        {
                                            tBut.SuggestingRouteValid = true;
                                            if (inValid == true)
                                            {
                                                tBut.SuggestingRoutePossible = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A button that an earlier route already marked valid is
                                        // left unchanged. In that case inValid is not set either.
                                        if (tBut.SuggestingRouteValid == false)
                                        {
                                            tBut.SuggestingRoutePossible = true;
                                            inValid = true;
                                        }
                                    }
                                }
                            }
                            if (RouteType == Route.RouteType.Train)
                            {
                                if (tBut.Type == TileButtonType.MainExitSignal || tBut.Type == TileButtonType.MainExitRevSignal)
                                {
                                    if (RouteList.ShuntCheck(route, this))
                                    {
                                        if (route.StartSignal.ManualLocked == true)
                                        {
                                            tBut.SuggestingRoutePossible = true;
                                        }
                                        else
                                        {
                                            tBut.SuggestingRouteValid = true;
                                        }
                                    }
                                    else
                                    {
                                        if (tBut.SuggestingRouteValid == false)
                                        {
                                            tBut.SuggestingRoutePossible = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get a list of train numbers which are valid for a train, occupying a track at a certain location.
        /// </summary>
        /// <param name="train">The consist to find suggestions for.</param>
        /// <param name="currentTrack">The track on which the train resides</param>
        /// <param name="targetTrack">The track the train has to fit on</param>
        /// <returns>A list of timetable items valid for this train.</returns>
        public IEnumerable<TimeTableItem> GetValidTrainNumbers(Consist train, Track currentTrack, Track targetTrack)
        {
            // Builds a list of timetable items whose train number can be given to train. Every
            // item in schedule.reference goes through all the checks, and it is added only if no
            // check clears the flag. The currentTrack argument is not read.
            List<TimeTableItem> validNumbers = new List<TimeTableItem>();

            foreach (TimeTableItem item in this.schedule.reference)
            {
                // Trains are valid by default
                Boolean unValidate = true;

                // Check that this is not a duplicate. A train might split into multiple VBTrains
                // but share a single train number, in this case the train should only get one entry.
                bool foundDuplicate = validNumbers.Find(tti => tti.Train_ID == item.Train_ID) != null;

                // Only items already accepted count as duplicates. The first eligible item for a
                // Train_ID wins, and an earlier rejected item with the same ID does not block a
                // later one.
                if (foundDuplicate)
                {
                    unValidate = false;
                }

                // The item must run on the day of the week of the simulation clock, or on the
                // following day.
                if (!(schedule.RunsThisDay(item, DateHelper.GetDayOfWeek(this.timer.Now)) ||
                    schedule.RunsThisDay(item, DateHelper.GetDayOfWeek(this.timer.Now.AddDays(1)))))
                {
                    unValidate = false;
                }                

                DateTime entryTime = item.EntryPoint_time;

                // Only the time of day is compared. An entry at 08:00 is rejected at 09:30 (09:00
                // < 09:30) but kept at 08:45. An entry at 23:00 gives 24:00 after the hour is
                // added, which is still later than 00:30, so it is kept just after midnight.
                if (entryTime.TimeOfDay.Add(new TimeSpan(1, 0, 0)) < this.timer.Now.TimeOfDay)
                {
                    unValidate = false;
                }

                // The first vehicle of the scheduled consist, taken in the Left direction, must
                // have the same Description as the train's first vehicle.
                if (schedule.GetVehicles(item, Vehicles.Direction.Left).First.Description != train.Vehicles.First.Description)
                {
                    unValidate = false;
                }

                // The scheduled consist must fit the target track with 10 to spare. A track of
                // length 200 accepts a consist of at most 190.
                if (schedule.GetVehicles(item, Vehicles.Direction.Left).Length > targetTrack.Length - 10)
                {
                    unValidate = false;
                }

                if (unValidate)
                {
                    // The list receives a new TimeTableItem built from item, not the item from
                    // schedule.reference itself.
                    validNumbers.Add(new TimeTableItem(item));
                }
            }
            return validNumbers;
        }

        /// <summary>
        /// Gets or sets a value indicating whether cycling through the location boxes of all active trains is requested.
        /// </summary>
        /// <value><c>true</c> if cycle location requested; otherwise, <c>false</c>.</value>
        public bool CycleLocationRequested
        {
            get { return this.cycleLocationRequested; }
            set { this.cycleLocationRequested = value; }
        }

        /// <summary>
        /// The dictionary is created on first access, so callers never see null. Its keys combine a
        /// station key and a language separated by a NUL character.
        /// </summary>
        private Dictionary<string, string> StationTranslationNames
        {
            get
            {
                if (stationTranslationNames == null)
                {
                    stationTranslationNames = new Dictionary<string, string>();
                }
                return stationTranslationNames;
            }
        }

        /// <summary>
        /// Returns one name per StationTracks key, in the dictionary's enumeration order. A station
        /// with no translation for the language gives an empty string at its position.
        /// </summary>
        public string[] GetStationNames(string language)
        {
            string[] tempNames = new string[this.StationTracks.Count];
            int counter = 0;

            foreach (var keyValuePair in this.StationTracks)
            {
                tempNames[counter] = this.GetStationName(keyValuePair.Key, language);
                counter++;
            }

            return tempNames;
        }

        public string GetStationName(string key, string language)
        {
            string value = "";
            // The key and language are joined with '\0', so station key "A1" with language "en"
            // becomes "A1\0en". GetstationKey splits on the same character.
            string keyName = string.Format("{0}\0{1}", key, language);
            if (StationTranslationNames.ContainsKey(keyName))
            {
                value = StationTranslationNames[keyName];
            }
            return value;
        }

        public void AddStationName(string key, string language, string value)
        {
            string keyName = string.Format("{0}\0{1}", key, language);
            if (!StationTranslationNames.ContainsKey(keyName))
            {
                StationTranslationNames.Add(keyName, value);
            }
            else
            {
                // Each station key and language pair can be added only once. A second
                // AddStationName for the same pair throws instead of overwriting.
                throw new ArgumentException(string.Format("'{0}' already exists in the list of station names with language '{1}'.",
                    key, language));
            }
        }

        /// <summary>
        /// Returns the station key of the first translation, in any language, whose text equals
        /// value, or an empty string if there is none. If several stations share a text, the result
        /// depends on dictionary enumeration order.
        /// </summary>
        public string GetstationKey(string value)
        {
            string key = "";
            foreach (KeyValuePair<string, string> stationKey in StationTranslationNames)
            {
                if (stationKey.Value == value)
                {
                    // Removes the language part that GetStationName and AddStationName appended
                    // after the '\0'.
                    key = stationKey.Key.Split('\0')[0];
                    break;
                }
            }
            return key;
        }

        internal NetworkStack NetworkStackStackWithName(string name)
        {
            // Returns the first stack whose ID equals name, or null if no stack has that ID.
            return NetworkStacks.Find((NetworkStack ns) => { return ns.ID == name; });
        }

        /// <summary>
        /// Returns the stack that contains track directly. For a spawn-point track it also matches
        /// a stack whose stack track has track as its corresponding spawn track. Returns null if
        /// neither applies.
        /// </summary>
        public NetworkStack GetNetworkStackByTrack(Track track)
        {
            NetworkStack ns = null;

            foreach (var networkStack in NetworkStacks)
            {
                if (networkStack.Contains(track))
                {
                    ns = networkStack;
                    break;
                }
                else if (track.TrackType == Track.Type.SpawnPoint)
                {
                    // The break inside this loop leaves only the inner loop, so the outer search
                    // goes on. A later stack that matches through a spawn track replaces ns, and a
                    // later stack that contains track directly replaces it and ends the search.
                    foreach (NetworkStack.StackTrack sTrack in networkStack.Tracks)
                    {
                        if (networkStack.CorrespondingSpawnTrack(sTrack.Track) == track)
                        {
                            ns = networkStack;
                            break;
                        }
                    }
                }
            }

            return ns;
        }

        public NetworkStack GetNetworkStackByArea(String station)
        {
            NetworkStack ns = null;
            if (StationTracks.ContainsKey(station))
            {
                if (StationTracks[station].Count > 0)
                {
                    // A station is mapped to a stack through the first track in its StationTracks
                    // list. An unknown station or an empty list gives null.
                    ns = GetNetworkStackByTrack(StationTracks[station][0]);
                }
            }
            return ns;
        }

        internal List<NetworkStack> FindStacks(Vehicles.Direction direction, NetworkStack.ManagerType managerType, bool driverManaged)
        {
            // A stack is kept only if direction, personnel type and DriverManaged all match. If
            // none match, the result is an empty list.
            return NetworkStacks.FindAll(ns =>
            {
                bool returnvalue = true;

                if (direction != ns.Direction)
                {
                    returnvalue = false;
                }

                if (managerType != ns.PersonnelType)
                {
                    returnvalue = false;
                }

                if (ns.DriverManaged != driverManaged)
                {
                    returnvalue = false;
                }
                return returnvalue;
            });
        }

        /// <summary>
        /// Returns the first stack that has track as an access track, with the matching access
        /// track in accTrack. If none is found, both the result and accTrack are null.
        /// </summary>
        internal NetworkStack StackByAccessTrack(Track track, out NetworkStack.AccessTrack accTrack)
        {
            NetworkStack retval = null;
            accTrack = null;

            foreach (var networkStack in NetworkStacks)
            {
                if (networkStack.GetAccessTrack(track) != null)
                {
                    accTrack = networkStack.GetAccessTrack(track);
                    retval = networkStack;
                    break;
                }
            }

            return retval;
        }

        /// <summary>
        /// Within each stack, stack tracks are checked before access tracks. At most one of
        /// stktrack and accTrack is set, depending on which kind matched, and both stay null when
        /// the result is null.
        /// </summary>
        internal NetworkStack StackByTrack(Track track, out NetworkStack.AccessTrack accTrack, out NetworkStack.StackTrack stktrack)
        {
            NetworkStack retval = null;
            stktrack = null;
            accTrack = null;

            foreach (var networkStack in NetworkStacks)
            {
                NetworkStack.StackTrack foundtrack = networkStack.GetStackTrack(track);
                if (foundtrack != null)
                {
                    stktrack = foundtrack;
                    retval = networkStack;
                    break;
                }
                NetworkStack.AccessTrack foundAcessTrack = networkStack.GetAccessTrack(track);
                if (foundAcessTrack != null)
                {
                    accTrack = foundAcessTrack;
                    retval = networkStack;
                    break;
                }
            }

            return retval;
        }

        /// <summary>
        /// Loads the SVG panel graphic for an area. The area name is mapped through AreaUIIndex to
        /// a resource name, and the bytes from rmPanel are decoded as UTF-8 and parsed. Returns
        /// null if the area is unknown or the decoded text is empty.
        /// </summary>
        internal SVGraphic GetUIGraphic(String areaName)
        {
            SVGraphic sVG = null;
            if (AreaUIIndex.ContainsKey(areaName))
            {
                XmlDataDocument xmldoc = new XmlDataDocument();
                // With no resolver, the parser does not fetch any external entities or DTDs the
                // SVG refers to.
                xmldoc.XmlResolver = null;
                String areaFilename = AreaUIIndex[areaName];
                String svgText;

                // The resource object is cast to byte[], so a resource of any other type throws an
                // InvalidCastException here.
                byte[] encodedText = (byte[])rmPanel.GetObject(areaFilename);
                svgText = System.Text.Encoding.UTF8.GetString(encodedText);

                if (!string.IsNullOrEmpty(svgText))
                {
                    try
                    {
                        xmldoc.LoadXml(svgText);
                    }
                    catch (XmlException xmlE)
                    {
                        // The parse error is rethrown inside a general Exception whose message
                        // names the resource, with the XmlException kept as the inner exception.
                        String msg = String.Format("SVG Document '{0}' could not be loaded.", areaFilename);
                        throw new Exception(msg, xmlE);
                    }
                    sVG = new SVGraphic(xmldoc, 1);
                }
            }
            return sVG;
        }

        /// <summary>
        /// Sets a normal route from signal to endButton. The status starts as RouteNotFound, so if
        /// no inactive route is found, or the route found is already active, the user is told it
        /// was not found.
        /// </summary>
        internal void SetNormalRoute(Signal signal, EndButton endButton)
        {
            routeList.RouteStatus = RouteErrors.RouteNotFound;

            Interlocking.Interlocking.RouteCheck errorDetection;
            string iD = "";

            Route route = routeList.FindRouteInactiveSignal(signal, endButton, out errorDetection);

            // The route is marked active, the start signal's aspect and revoke time are set, and
            // only then is the route passed to the interlocking. RouteSet is recorded only after
            // SetRoute returns.
            if ((route != null) && (route.Active == false))
            {
                route.Active = true;
                route.StartSignal.SignalAspect = Signal.VisualAspect.Activated;
                route.StartSignal.RevokeTime = route.StartSignal.RevokeDurationNormal;
                Interlocking.Interlocking.SetRoute(this, route);
                routeList.RouteStatus = RouteErrors.RouteSet;
                iD = route.DisplayValue;
            }
            // Runs whether or not the route was set. When it was not, iD is empty and the message
            // starts with a space before the localized status text.
            routeList.InformUserRouteStatus(iD + " " + Loc.Get((uint)routeList.RouteStatus), RouteList.GetReportType(routeList.RouteStatus));
        }

        internal void SetShuntRoute(Signal signal, EndButton endButton)
        {
            routeList.RouteStatus = RouteErrors.RouteNotFound;
            Interlocking.Interlocking.RouteCheck errorDetection;

            string iD = "";
            Route route = routeList.FindRouteInactiveSignal(signal, endButton, out errorDetection);

            // Differs from SetNormalRoute in two ways: signal must allow being turned down, and
            // the start signal shows TurnedDownActivated.
            if (route != null && !route.Active && signal.AllowedDown)
            {
                route.Active = true;
                route.StartSignal.SignalAspect = Signal.VisualAspect.TurnedDownActivated;
                route.StartSignal.RevokeTime = route.StartSignal.RevokeDurationNormal;
                Interlocking.Interlocking.SetRoute(this, route);
                routeList.RouteStatus = RouteErrors.RouteSet;
                iD = route.DisplayValue;
            }
            routeList.InformUserRouteStatus(iD + " " + Loc.Get((uint)routeList.RouteStatus), RouteList.GetReportType(routeList.RouteStatus));
        }

        internal void SetFleetedRoute(Signal signal, EndButton endButton)
        {
            routeList.RouteStatus = RouteErrors.RouteNotFound;
            Interlocking.Interlocking.RouteCheck errorDetection;
            string iD = "";
            Route route = routeList.FindRouteInactiveSignal(signal, endButton, out errorDetection);
            // Needs signal.AllowedUp and sets the start signal to TurnedUpActivated. The revoke
            // time uses RevokeDurationNormal, as in the other two setters.
            if (route != null && !route.Active && signal.AllowedUp)
            {
                route.Active = true;
                route.StartSignal.SignalAspect = Signal.VisualAspect.TurnedUpActivated;
                route.StartSignal.RevokeTime = route.StartSignal.RevokeDurationNormal;
                Interlocking.Interlocking.SetRoute(this, route);
                routeList.RouteStatus = RouteErrors.RouteSet;
                iD = route.DisplayValue;
            }
            routeList.InformUserRouteStatus(iD + " " + Loc.Get((uint)routeList.RouteStatus), RouteList.GetReportType(routeList.RouteStatus));
        }

        /// <summary>
        /// Revokes the route attached to signal only if that route ends at endButton. Otherwise
        /// nothing changes and the user gets no message.
        /// </summary>
        internal void RevokeRoute(Signal signal, EndButton endButton)
        {
            if ((signal.AttachedRoute != null) && signal.AttachedRoute.EndButtonForRoute == endButton)
            {
                signal.SignalAspect = Signal.VisualAspect.Normal;
                // The attached route is handed to the interlocking before DetachRoute is called on
                // the signal.
                Interlocking.Interlocking.RevokeRoute(this, signal.AttachedRoute);
                signal.DetachRoute();
            }
        }

        public RouteModeGroup CurrentActiveModeGroup
        {
            get
            {
                return currentActiveModeGroup;
            }
            // Assigning the group that is already active does nothing. Assigning a different
            // group, or null, first resets the old group.
            set
            {
                if (currentActiveModeGroup != value)
                {
                    if (currentActiveModeGroup != null)
                    {
                        currentActiveModeGroup.Reset();
                    }
                    currentActiveModeGroup = value;
                }
            }
        }

        #region Lua

        /// <summary>
        /// Builds a new list of signal descriptions on every read, in the order of the signals
        /// collection.
        /// </summary>
        public List<string> SignalNames
        {
            get
            {
                List<string> names = new List<string>();
                foreach (Signal s in this.signals)
                {
                    names.Add(s.Description);
                }

                return names;
            }
        }
        #endregion

        #region Interlocking

        /// <summary>
        /// Checks whether moving swA to pswA and swB to pswB is allowed by the network's
        /// exclusions. Each exclusion holds two IDs: the first character is the side, 'N' or 'R',
        /// the second character is skipped, and the rest is a switch name. The method returns false
        /// as soon as a proposed position of one switch clashes with the commanded state of the
        /// other.
        /// </summary>
        public bool CanThrowSingleSlipSwitch(Switch swA, Switch.State pswA, Switch swB, Switch.State pswB)
        {
            bool retVal = true;
            foreach (List<string> exclusion in network.Exclusions)
            {
                string iD1 = exclusion[0];
                string iD2 = exclusion[1];
                // Substring(2) throws for an ID shorter than two characters, so every exclusion
                // entry must hold at least two strings of at least that length.
                string side1 = iD1.Substring(0, 1);
                string side2 = iD2.Substring(0, 1);
                iD1 = iD1.Substring(2);
                iD2 = iD2.Substring(2);

                Switch sw1 = SwitchByName(iD1);
                Switch sw2 = SwitchByName(iD2);
                if (sw1 != null && sw2 != null)
                {
                    // The order matters here: swA must be the exclusion's first switch and swB its
                    // second. Calling with the two switches swapped matches nothing in this
                    // exclusion.
                    if (swA == sw1 && swB == sw2)
                    {
                        // For an exclusion with side1 "N" and side2 "R", proposing Normal for swA
                        // while swB is commanded Reverse is refused. The next three checks cover
                        // the remaining combinations of side and switch.
                        if (side1 == "N" && pswA == Switch.State.Normal && side2 == "R" && swB.CommandedState == Switch.State.Reverse)
                        {
                            retVal = false;
                            break;
                        }
                        if (side1 == "R" && pswA == Switch.State.Reverse && side2 == "N" && swB.CommandedState == Switch.State.Normal)
                        {
                            retVal = false;
                            break;
                        }
                        if (side2 == "N" && pswB == Switch.State.Normal && side1 == "R" && swA.CommandedState == Switch.State.Reverse)
                        {
                            retVal = false;
                            break;
                        }
                        if (side2 == "R" && pswB == Switch.State.Reverse && side1 == "N" && swA.CommandedState == Switch.State.Normal)
                        {
                            retVal = false;
                            break;
                        }
                    }
                }
            }
            // True when no exclusion with both switches resolved produces a conflict, which
            // includes the case where network.Exclusions is empty.
            return retVal;
        }

        /// <summary>
        /// Finds the first exclusion in which sw is either switch and returns both switches in the
        /// exclusion's own order. swA is not necessarily sw. An exclusion whose names do not both
        /// resolve is ignored.
        /// </summary>
        public bool IsSingleSlipSwitch(Switch sw, out Switch swA, out Switch swB)
        {
            bool retVal = false;
            swA = null;
            swB = null;
            foreach (List<string> exclusion in network.Exclusions)
            {
                string iD1 = exclusion[0];
                string iD2 = exclusion[1];
                iD1 = iD1.Substring(2);
                iD2 = iD2.Substring(2);

                Switch sw1 = SwitchByName(iD1);
                Switch sw2 = SwitchByName(iD2);
                if (sw1 != null && sw2 != null)
                {
                    if (sw1 == sw || sw2 == sw)
                    {
                        swA = sw1;
                        swB = sw2;
                        retVal = true;
                        break;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Same lookup as the other overload, with the paired switches discarded.
        /// </summary>
        public bool IsSingleSlipSwitch(Switch sw)
        {
            Switch swa, swb;
            return IsSingleSlipSwitch(sw, out swa, out swb);
        }
        #endregion

        #region Web

        /// <summary>
        /// Writes one Descriptor element for each track that has a non-empty UI_Train_ID, with the
        /// track's Description in the name attribute and the ID in the value attribute. These are
        /// wrapped in an indented TrackDescriptors element and returned as a string.
        /// </summary>
        public string PackageTrackDescriptorsForScenario()
        {
            string payload = string.Empty;
            using (MemoryStream ms = new MemoryStream())
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                // Fragment conformance lets the writer emit the element without an XML
                // declaration.
                settings.ConformanceLevel = ConformanceLevel.Fragment;
                settings.Indent = true;
                settings.Encoding = new System.Text.UTF8Encoding(false);
                XmlWriter xmlWriter = XmlWriter.Create(ms, settings);
                xmlWriter.WriteStartElement("TrackDescriptors");
                foreach (Track track in this.tracks)
                {
                    if (!string.IsNullOrEmpty(track.UI_Train_ID))
                    {
                        xmlWriter.WriteStartElement("Descriptor");
                        xmlWriter.WriteAttributeString("name", track.Description);
                        xmlWriter.WriteAttributeString("value", track.UI_Train_ID);
                        xmlWriter.WriteEndElement();
                    }
                }
                xmlWriter.WriteEndElement();
                // The writer buffers its output, so it has to be flushed before the stream bytes
                // are read.
                xmlWriter.Flush();

                // The encoding writes no byte-order mark, so the returned string starts with the
                // element.
                payload = System.Text.Encoding.UTF8.GetString(ms.ToArray());
            }
            return payload;
        }
        #endregion Web
       
        /// <summary>
        /// Shows a modal box in three languages and blocks until the user presses OK.
        /// </summary>
        internal void NotifyUserDemoVersion()
        {
            string message = "Niet mogelijk in de demoversie!\r\n\r\nNot possible in the demo version!\r\n\r\nNicht möglich in der Demoversion!";
            string caption = "demoversie / demo version / Demoversion";
            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

    #endregion [Properties]

        /// <summary>
        /// Maps an order kind to the loader method for that kind, returned as an OrderParser
        /// delegate.
        /// </summary>
        private OrderParser GetOrderParser(MovementOrder.Kind kind)
        {
            switch (kind)
            {
                case MovementOrder.Kind.Renumber:
                    return LoadRenumbering;
                case MovementOrder.Kind.Turnaround:
                    return LoadTurnarounds;
                case MovementOrder.Kind.Couple:
                    return LoadCoupling;
                case MovementOrder.Kind.Uncouple:
                    return LoadUncoupling;
                case MovementOrder.Kind.Call:
                    return LoadCalling;
                case MovementOrder.Kind.ChangeDriver:
                    return LoadChangeDriver;
                case MovementOrder.Kind.SpotCars:
                    return LoadSpotCars;
                case MovementOrder.Kind.SpotCarsSpecify:
                    return LoadSpotCarsSpecify;
                case MovementOrder.Kind.StableCars:
                    return LoadStableCars;
                case MovementOrder.Kind.PullUp:
                    return LoadPullUp;
                case MovementOrder.Kind.StopShort:
                    return LoadStopShort;
                case MovementOrder.Kind.StopAhead:
                    return LoadStopAhead;
                case MovementOrder.Kind.SwitchLock:
                    return LoadSwitchLock;
                case MovementOrder.Kind.Spur:
                    return LoadSpur;
                case MovementOrder.Kind.Target:
                    return LoadTarget;
                // Any kind not listed yields null, so callers must check for null before invoking
                // the result.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads an int column by name. A database null leaves value at -1, unless throwIfNull is
        /// set, in which case a MissingData TimeTableException naming the field and table is
        /// thrown.
        /// </summary>
        private void GetInt32(System.Data.Common.DbDataReader reader, out int value, string field, string table, bool throwIfNull)
        {
            // Because -1 is the default for a null column, a stored -1 cannot be told apart from a
            // missing value once this returns.
            value = -1;
            if (!reader.IsDBNull(reader.GetOrdinal(field)))
            {
                value = reader.GetInt32(reader.GetOrdinal(field));
            }
            else
            {
                if (throwIfNull)
                {
                    throw new TimeTableException("'" + field + "' cannot be null in table '" + table + "'.", TimeTableException.Type.MissingData);
                }
            }
        }

        /// <summary>
        /// The string counterpart of GetInt32. A database null gives string.Empty, or throws the
        /// same MissingData exception when throwIfNull is set.
        /// </summary>
        private void GetString(System.Data.Common.DbDataReader reader, out string value, string field, string table, bool throwIfNull)
        {
            value = string.Empty;
            if (!reader.IsDBNull(reader.GetOrdinal(field)))
            {
                value = reader.GetString(reader.GetOrdinal(field));
            }
            else
            {
                if (throwIfNull)
                {
                    throw new TimeTableException("'" + field + "' cannot be null in table '" + table + "'.", TimeTableException.Type.MissingData);
                }
            }
        }
    }
}
