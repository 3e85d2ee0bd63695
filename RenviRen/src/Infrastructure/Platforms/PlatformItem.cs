/*
 * Represents one stop of a consist at a platform: scheduled or actual arrival and departure times,
 * a stop type saying which of those times count, a card id, a train type, a visited flag, a delay
 * in minutes and a short display text. RecordVisited runs when the consist reaches the stop. It
 * stamps the simulation time onto a copy, recomputes consist.CurrentDelay against the schedule,
 * updates the matching entry in PlatformStopsActual and appends the copy to PlatformStopsHistory.
 * RecordDeparted later finds that history entry by platform and fills in the actual departure, so
 * a departure only updates times after a visit was recorded. The formatting methods render stops
 * for lists, timetables and tooltips, and DateTime.MaxValue serves as the "no time yet" marker.
 */
using System;
using RenviRen.Vehicles;
using RenviRen.Serialization;
using RenviRen.GamePlay.WrittenOrders;

namespace RenviRen.Infrastructure.Platforms
{
    public class PlatformItem
    {
        /// <summary>
        /// The stop type decides which of Arrive and Depart are meaningful; the Has* properties,
        /// SortingTime, both Record methods and every formatter branch on it.
        /// </summary>
        public enum PlatformStopType : byte
        {
            None,
            DepartOnly,
            ArriveOnly,
            ArriveDepart
        }

        Platform platform;
        DateTime depart;
        public DateTime Depart
        {
            get { return depart; }
            set { depart = value; }
        }

        DateTime arrive;
        public DateTime Arrive
        {
            get { return arrive; }
            set { arrive = value; }
        }

        public string UIInfo
        {
            get
            {
                return uiInfo;
            }
            set
            {
                uiInfo = value;
            }
        }

        public bool HasArrivalTime
        {
            get { return (StopType == PlatformItem.PlatformStopType.ArriveDepart || StopType == PlatformItem.PlatformStopType.ArriveOnly); }
        }

        public bool HasDepartureTime
        {
            get { return (StopType == PlatformItem.PlatformStopType.ArriveDepart || StopType == PlatformItem.PlatformStopType.DepartOnly); }
        }

        /// <summary>
        /// ArriveDepart sorts by arrival, not departure; None yields DateTime.MinValue, so untimed
        /// items sort ahead of all timed ones.
        /// </summary>
        public DateTime SortingTime
        {
            get
            {
                switch (StopType)
                {
                    case PlatformStopType.DepartOnly:
                        return Depart;
                    case PlatformStopType.ArriveOnly:
                        return Arrive;
                    case PlatformStopType.ArriveDepart:
                        return Arrive;
                    case PlatformStopType.None:
                    default:
                        return DateTime.MinValue;
                }
            }
        }

        int cardID;
        public int CardID
        {
            get { return cardID; }
            set { cardID = value; }
        }

        int trainType;
        public int TrainType
        {
            get { return trainType; }
            set { trainType = value; }
        }

        public Platform Platform
        {
            get { return platform; }
            set { platform = value; }
        }

        public PlatformStopType StopType
        {
            get { return stopType; }
            set { stopType = value; }
        }

        PlatformStopType stopType;

        /// <summary>
        /// Starts empty, but every constructor overwrites it with the value it is given or copies.
        /// </summary>
        string uiInfo = "";

        /// <summary>
        /// Create an instance of platformItem
        /// </summary>
        /// <param name="platform">Platform object where the stop takes place</param>
        /// <param name="arrive">Time the train arrives at the platform</param>
        /// <param name="depart">Time the train leaves the platform</param>
        public PlatformItem(Platform platform, DateTime arrive, DateTime depart, PlatformStopType stopType, int CardID, int TrainType, string uiInfo)
        {
            this.Platform = platform;
            this.Arrive = arrive;
            this.Depart = depart;
            this.CardID = CardID;
            this.TrainType = TrainType;
            this.StopType = stopType;
            this.UIInfo = uiInfo;
        }

        ~PlatformItem()
        {
            this.platform = null;
        }

        /// <summary>
        /// Note that the Platform needs to be initialised prior to calling this constructor
        /// </summary>
        internal PlatformItem(SimLoadSave.PlatformItemData data, Simulation.Sim simulation)
        {
            // Matches the saved Guid against simulation.platforms; Find returns null when no
            // platform matches, and ToString and ToToolTip dereference Platform, so platforms must
            // be loaded first.
            this.Platform = simulation.platforms.Find(platform => platform.Guid == data.platform);
            this.Arrive = data.arrive;
            this.Depart = data.depart;
            this.StopType = data.stopType;
            this.Visited = data.visited;
            this.Delay = data.delay;
            this.CardID = data.cardID;
            this.TrainType = data.trainType;
            this.UIInfo = data.uiinfo;
        }

        public PlatformItem(PlatformItem item)
        {
            // Shallow copy: the Platform reference is shared and all value fields are copied, so
            // RecordVisited can stamp actual times on the copy without changing the scheduled
            // item.
            this.Arrive = item.Arrive;
            this.CardID = item.CardID;
            this.Depart = item.Depart;
            this.Platform = item.Platform;
            this.StopType = item.StopType;
            this.UIInfo = item.UIInfo;
            this.Visited = item.Visited;
            this.Delay = item.delay;
            this.TrainType = item.TrainType;
        }

        bool visited;
        public bool Visited
        {
            get { return visited; }
            set { visited = value; }
        }

        int delay;
        /// <summary>
        /// Minutes late (positive) or early (negative), rounded up; the private setter leaves only
        /// the constructors and the Record methods able to change it.
        /// </summary>
        public int Delay
        {
            get { return delay; }
            private set { delay = value; }
        }

        /// <summary>
        /// Marks the scheduled item visited. It records actual time on a copy: the departure for
        /// DepartOnly, the arrival otherwise. It then passes targets to the occupied tracks, may
        /// trigger red cap orders, resyncs visited flags and appends the copy to history. StopType
        /// None records no time but still reaches the later steps.
        /// </summary>
        public static void RecordVisited(Consist consist, PlatformItem item)
        {
            Simulation.Sim sim = consist.simulation;
            item.Visited = true;
            // Matches by platform reference and takes the first match; a null result skips both
            // the actual-stop update and UpdateDelayLocation.
            PlatformItem ConsistPlatformStop = consist.PlatformStopsActual.Find(toFind => toFind.Platform == item.Platform);

            PlatformItem newVisitedItem = new PlatformItem(item);

            if (newVisitedItem.StopType == PlatformStopType.DepartOnly)
            {
                newVisitedItem.Depart = sim.timer.Now;
                TimeSpan visitedTime = newVisitedItem.Depart - item.Depart;
                // The previous delay is kept so UpdateDelayLocation can tell whether the delay
                // grew or shrank at this stop.
                int limboTimer = consist.CurrentDelay;
                // Example: scheduled 10:00, now 10:02:30 gives 2.5 minutes, rounded up to 3; now
                // 09:58:30 gives -1.5, rounded up to -1.
                consist.CurrentDelay = (int)Math.Ceiling(visitedTime.TotalMinutes);

                // Factor in limbo time
                UpdateDelayLocation(consist, ConsistPlatformStop, limboTimer, sim);
                // Read after UpdateDelayLocation, because that call may reset CurrentDelay to 0
                // when the stop counts as on time.
                newVisitedItem.Delay = consist.CurrentDelay;

                newVisitedItem.UIInfo = VisitedLocationString(consist.On.Last);
                if (ConsistPlatformStop != null)
                {
                    ConsistPlatformStop.Depart = sim.timer.Now;
                    ConsistPlatformStop.Delay = consist.CurrentDelay;
                    ConsistPlatformStop.UIInfo = VisitedLocationString(consist.On.Last);
                    ConsistPlatformStop.Visited = true;
                }
                sim.consistList.NotifyPlatformVisit(consist);
            }
            else if (newVisitedItem.StopType == PlatformStopType.ArriveOnly)
            {
                newVisitedItem.Arrive = sim.timer.Now;
                TimeSpan visitedTime = newVisitedItem.Arrive - item.Arrive;
                int limboTimer = consist.CurrentDelay;
                consist.CurrentDelay = (int)Math.Ceiling(visitedTime.TotalMinutes);

                // Factor in limbo time
                UpdateDelayLocation(consist, ConsistPlatformStop, limboTimer, sim);
                newVisitedItem.Delay = consist.CurrentDelay;

                newVisitedItem.UIInfo = VisitedLocationString(consist.On.Last);
                if (ConsistPlatformStop != null)
                {
                    ConsistPlatformStop.Arrive = sim.timer.Now;
                    ConsistPlatformStop.Delay = consist.CurrentDelay;
                    ConsistPlatformStop.UIInfo = VisitedLocationString(consist.On.Last);
                    ConsistPlatformStop.Visited = true;
                }
                sim.consistList.NotifyPlatformVisit(consist);
            }
            else if (newVisitedItem.StopType == PlatformStopType.ArriveDepart)
            {
                newVisitedItem.Arrive = sim.timer.Now;
                TimeSpan visitedTime = newVisitedItem.Arrive - item.Arrive;
                int limboTimer = consist.CurrentDelay;
                consist.CurrentDelay = (int)Math.Ceiling(visitedTime.TotalMinutes);

                // Factor in limbo time
                UpdateDelayLocation(consist, ConsistPlatformStop, limboTimer, sim);
                newVisitedItem.Delay = consist.CurrentDelay;

                newVisitedItem.UIInfo = VisitedLocationString(consist.On.Last);
                if (ConsistPlatformStop != null)
                {
                    ConsistPlatformStop.Arrive = sim.timer.Now;
                    // The actual departure is unknown on arrival. MaxValue makes the timetable
                    // strings show "--:--" until RecordDeparted fills it in.
                    ConsistPlatformStop.Depart = DateTime.MaxValue;
                    ConsistPlatformStop.Delay = consist.CurrentDelay;
                    ConsistPlatformStop.UIInfo = VisitedLocationString(consist.On.Last);
                    ConsistPlatformStop.Visited = true;
                }

                // The salary bonus is paid only for ArriveDepart stops whose platform announcement
                // matches this card id.
                if (newVisitedItem.Platform.PlatformAnnouncementCorrect(newVisitedItem.CardID))
                    sim.salary.Update(GamePlay.Salary.SalaryValues.PlatformNumberCorrect);

                sim.consistList.NotifyPlatformVisit(consist);
            }

            // Unless the CTAEXPERT setting is true, every occupied track gets this stop's platform
            // time, code and train type. This needs a positive card id and a departure time. For
            // DepartOnly the time is the actual departure; for ArriveDepart it is still the
            // scheduled one copied from item.
            if (!(bool)sim.Settings[ "CTAEXPERT" ] && item.CardID > 0 && item.HasDepartureTime)
            {
                for (int i = 0; i < consist.On.Count; i++)
                {
                    consist.On[i].PlatformTime = newVisitedItem.Depart;
                    consist.On[i].TargetPlatformCode = item.CardID;
                    consist.On[i].TargetTrainType = item.TrainType;
                }
            }
            // Red cap stuff
            if (consist.Speed == 0.0d)
            {
				// Only a stationary consist at a station with a red cap entry qualifies. The loop
				// requests orders for the first not-yet-visited stop whose station the red cap has
				// orders for, then stops.
				if (newVisitedItem.Platform != null && !string.IsNullOrEmpty(newVisitedItem.Platform.Station) && sim.RedCaps.Exists(newVisitedItem.Platform.Station))
                {
					RedCap citem = sim.RedCaps[newVisitedItem.Platform.Station];
                    for (var i = 0; i < consist.PlatformStopsActual.Count; i++)
                    {
                        string consistStationPlatform = consist.PlatformStops[i].Platform.Station;
                        if (citem.HasOrdersFor(consistStationPlatform))
                        {
                            if (!consist.PlatformStopsActual[i].Visited)
                            {
                                citem.GetList(consistStationPlatform, consist);
                                break;
                            }
                        }
                    }
                }
            }
            // Runs after the visited flags are set. The history append comes last so
            // RecordDeparted can find this entry by platform.
            consist.SyncPlatformStopsVisited();
            consist.PlatformStopsHistory.Add(newVisitedItem);
        }

        /// <summary>
        /// Acts only when the consist's last occupied track has a platform. ArriveOnly and None
        /// stops change nothing, and neither does a stop with no history entry.
        /// </summary>
        public static void RecordDeparted(Consist consist, PlatformItem item)
        {
            Simulation.Sim sim = consist.simulation;

            if (consist.On.Last.HasPlatform)
            {
                PlatformItem ConsistPlatformStop = consist.PlatformStops.Find(toFind => toFind.Platform == item.Platform);
                PlatformItem ConsistPlatformStopActual = consist.PlatformStopsActual.Find(toFind => toFind.Platform == item.Platform);
                // Takes the first history entry for this platform, so on repeated calls at one
                // platform the earliest visit is updated.
                PlatformItem ConsistPlatformStopVisited = consist.PlatformStopsHistory.Find(toFind => toFind.Platform == item.Platform);

                // Update visited & Timings
                if (item.StopType == PlatformStopType.DepartOnly)
                {
                    if (ConsistPlatformStopVisited != null)
                    {
                        ConsistPlatformStopVisited.Depart = sim.timer.Now;
                        TimeSpan visitedTime = ConsistPlatformStopVisited.Depart - item.Depart;
                        int limboTimer = consist.CurrentDelay;
                        consist.CurrentDelay = (int)Math.Ceiling(visitedTime.TotalMinutes);

                        // Factor in limbo time
                        UpdateDelayLocation(consist, ConsistPlatformStop, limboTimer, sim);
                        ConsistPlatformStopVisited.Delay = consist.CurrentDelay;

                        if (ConsistPlatformStopActual != null)
                        {
                            ConsistPlatformStopActual.Depart = sim.timer.Now;
                            ConsistPlatformStopActual.Delay = consist.CurrentDelay;
                        }
                    }
                }
                else if (item.StopType == PlatformStopType.ArriveDepart)
                {
                    if (ConsistPlatformStopVisited != null)
                    {
                        ConsistPlatformStopVisited.Depart = sim.timer.Now;
                        TimeSpan visitedTime = ConsistPlatformStopVisited.Depart - item.Depart;
                        int limboTimer = consist.CurrentDelay;
                        consist.CurrentDelay = (int)Math.Ceiling(visitedTime.TotalMinutes);

                        // Factor in limbo time
                        UpdateDelayLocation(consist, ConsistPlatformStop, limboTimer, sim);
                        ConsistPlatformStopVisited.Delay = consist.CurrentDelay;

                        if (ConsistPlatformStopActual != null)
                        {
                            ConsistPlatformStopActual.Depart = sim.timer.Now;
                            ConsistPlatformStopActual.Delay = consist.CurrentDelay;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Clears the delay when the stop counts as on time: the scheduled departure is at or after
        /// now, or for ArriveOnly the scheduled arrival lies in (now−2 min, now+1 min]. Otherwise,
        /// the platform abbreviation becomes the delay location when the delay grew compared with
        /// prevDelay. Example: now 10:00 and arrival 09:59 clears the delay; arrival 09:57 does
        /// not. A null item does nothing.
        /// </summary>
        static void UpdateDelayLocation(Consist consist, PlatformItem item, int prevDelay, Simulation.Sim simulation)
        {
            if (item != null)
            {
                bool update = false;
                DateTime now = simulation.timer.Now;
                switch (item.StopType)
                {
                    case PlatformStopType.DepartOnly:
                        if (item.Depart >= now)
                        {
                            update = true;
                        }
                        break;
                    case PlatformStopType.ArriveOnly:
                        if (item.Arrive > now.AddMinutes(-2) && item.Arrive <= now.AddMinutes(1))
                        {
                            update = true;
                        }
                        break;
                    case PlatformStopType.ArriveDepart:
                        if (item.Depart >= now)
                        {
                            update = true;
                        }
                        break;
                    case PlatformStopType.None:
                    default:
                        break;
                }
                if (update)
                {
                    consist.CurrentDelay = 0;
                    consist.CurrentDelayLocation = "";
                }
                else
                {
                    // A positive delay that grew, e.g. 2 to 4, or a negative one moving toward
                    // zero, e.g. -3 to -1, names this platform; an unchanged delay leaves the
                    // location as it was.
                    if (consist.CurrentDelay > 0 && consist.CurrentDelay > prevDelay)
                    {
                        consist.CurrentDelayLocation = item.Platform.Abbr;
                    }
                    if (consist.CurrentDelay < 0 && consist.CurrentDelay > prevDelay)
                    {
                        consist.CurrentDelayLocation = item.Platform.Abbr;
                    }
                }
            }
        }

        /// <summary>
        /// Gives the platform number when the track has a platform and any of its block, right or
        /// left sections is set. With no section set it gives the track's friendly name, and an
        /// empty string for a null or platform-less track.
        /// </summary>
        static string VisitedLocationString(Track track)
        {
            string location = "";

            if (track != null && track.HasPlatform)
            {
                // check block section, then sectionright then sectionleft.
                Section section = track.BlockSection ?? track.sectionRight ?? track.sectionLeft;
                if (section != null)
                {
                    location += track.Platform.Number.ToString();
                }
                else
                {
                    location = track.FriendlyName;
                }
            }

            return location;
        }

        /// <summary>
        /// Station, number and UIInfo in brackets, then arrival and departure as HH:mm, with
        /// "--:--" for the time the stop type lacks.
        /// </summary>
        public override string ToString()
        {
            string descr = platform.Station + " " + platform.Number + " ( " + UIInfo + " )";
            if( StopType == PlatformStopType.ArriveDepart )
                return descr + "  " + Arrive.ToString( "HH:mm" ) + "  " + Depart.ToString( "HH:mm" );
            else if( StopType == PlatformStopType.ArriveOnly )
                return descr + "  " + Arrive.ToString( "HH:mm" ) + "   --:--";
            else if( StopType == PlatformStopType.DepartOnly )
                return descr + "   --:--  " + Depart.ToString( "HH:mm" );
            else
                return descr;
        }

        /// <summary>
        /// Picks placeholders by the MaxValue marker rather than by StopType, so an ArriveDepart
        /// stop awaiting departure shows "--:--"; a trailing "*" marks a visited stop.
        /// </summary>
        public string ToTimeTableString()
        {
            string CTAArr = "--:--";
            string CTADep = "--:--";

            if (Arrive < DateTime.MaxValue)
                CTAArr = Arrive.ToString("HH:mm");
            if (Depart < DateTime.MaxValue)
				CTADep = Depart.ToString("HH:mm");

            return CTAArr + "   " + UIInfo + "   " + CTADep + "  " + (Visited ? "*" : "");
        }

        /// <summary>
        /// Same layout as ToTimeTableString except that the visited star follows the departure
        /// directly, without two spaces.
        /// </summary>
        public string ToVisitedTimeTableString()
        {
            string CTAArr = "--:--";
            string CTADep = "--:--";

            if (Arrive < DateTime.MaxValue)
                CTAArr = Arrive.ToString("HH:mm");
            if (Depart < DateTime.MaxValue)
                CTADep = Depart.ToString("HH:mm");

            return CTAArr + "   " + UIInfo + "   " + CTADep + (Visited ? "*" : "");
        }

        /// <summary>
        /// Builds fixed-width columns: station left-aligned in 19, arrival left-aligned in 6,
        /// UIInfo plus a space right-aligned in 5, departure left-aligned in 6. StopType None
        /// leaves both time columns empty.
        /// </summary>
        public string ToToolTip()
        {
            string result = string.Empty;
            string temp = platform.Station + " " + UIInfo;

            string Arr = string.Empty;
            string Dep = string.Empty;

            if (StopType == PlatformStopType.ArriveDepart)
            {
                Arr = Arrive.ToString("HH:mm");
                Dep = Depart.ToString("HH:mm");
            }
            else if (StopType == PlatformStopType.ArriveOnly)
            {
                Arr = Arrive.ToString("HH:mm");
                Dep = "--:--";
            }
            else if (StopType == PlatformStopType.DepartOnly)
            {
                Arr = "--:--";
                Dep = Depart.ToString("HH:mm");
            }
            else
                result = temp;

            result = string.Format( "{0,-19}{1,-6}{2,5}{3,-6}", platform.Station, Arr, UIInfo + " ", Dep );

            return result;
        }

        /// <summary>
        /// Zero gives an empty string, -2 gives "-2" and 3 gives "+3".
        /// </summary>
        private string DelayString()
        {
            string ret = "";

            if( Delay == 0 )
                ret = "";
            else if( Delay < 0 )
                ret = ( Delay ).ToString();
            else
                ret = "+" + Delay.ToString();

            return ret;
        }
    }
}
