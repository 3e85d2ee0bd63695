/*
 * Schedules and runs simulated switch-greasing tours, where each tour loaded from XML is a named
 * sequence of switches with minute offsets that a worker walks, asking the dispatcher over the
 * comm system to throw each switch in turn. ScheduleGreasing picks each tour's start time for a
 * day. Update compares every tour's start, walking and call-back deadlines with the simulation
 * timer, then starts due tours and places calls. The switch state-change handler moves a tour on
 * once its current switch really changes, and the conversation result handler sets a retry
 * deadline or ends the tour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using RenviRen.Comm;

using RenviRen.Infrastructure;
using RenviRen.Serialization;
using RenviRen.Simulation;

namespace RenviRen.GamePlay
{
    /// <summary>
    /// Owns the tours and listens to every switch in the simulation from construction until Unload.
    /// </summary>
    public class Greasing
    {
        private const int GREASING_BEGIN_HOUR = 9;
        private const int GREASING_END_HOUR = 16;

        List<GreasingTour> tours;
        Sim simulation;
        /// <summary>
        /// Set once the nightly scheduling has run after 23:00 and cleared at midnight, so
        /// ScheduleGreasing runs once per night instead of on every update during that hour.
        /// </summary>
        bool lateNightTripWire;
        /// <summary>
        /// Threshold compared against rand.Next(100) in ScheduleGreasing; the exact odds are worked
        /// out there.
        /// </summary>
        int greasingProbability;

        public Sim Simulation
        {
            get { return simulation; }
            set { simulation = value; }
        }
        public GreasingTour this[int index]
        {
            get { return tours[index]; }
        }
        public int Count
        {
            get {  return tours.Count; }
        }
        public int GreasingProbability
        {
            get { return greasingProbability; }
            set {  greasingProbability = value; }
        }

        /// <summary>
        /// Raised at the end of ScheduleGreasing and Load(SimLoadSave), with this instance as the
        /// argument, so listeners can refresh after start times change.
        /// </summary>
        public event GreasingUpdated greasingUpdated;

        /// <summary>
        /// Subscribes to every switch present in simulation.switches at this point; switches added
        /// to that collection later are not watched, and the tour list stays empty until
        /// Load(XmlDataDocument).
        /// </summary>
        public Greasing(Sim simulation, int greasingProbability)
        {
            tours = new List<GreasingTour>();
            this.Simulation = simulation;
            GreasingProbability = greasingProbability;

            foreach (Switch sw in simulation.switches)
            {
                sw.stateChangeRealLife += new SwitchStateRealLifeChange(Switch_stateChangeRealLife);
            }
        }

        /// <summary>
        /// The unsubscribe passes a new delegate to the same method, which removes the earlier one
        /// because delegates compare by target and method; it must run before simulation is set to
        /// null, since the loop reads simulation.switches.
        /// </summary>
        internal void Unload()
        {
            foreach (GreasingTour tour in tours)
            {
                tour.Unload();
            }
            tours.Clear();

            foreach (Switch sw in simulation.switches)
            {
                sw.stateChangeRealLife -= new SwitchStateRealLifeChange(Switch_stateChangeRealLife);
            }

            simulation = null;
        }
        /// <summary>
        /// Expects Tour elements with a name attribute, each child carrying a switch name and an
        /// integer timeOffset in minutes; child order becomes walking order. An unknown switch name
        /// throws, and tours already read stay in the list.
        /// </summary>
        public void Load(XmlDataDocument greasingTours)
        {
            XmlNodeList tourElements = greasingTours.GetElementsByTagName("Tour");

            foreach (XmlNode tourElement in tourElements)
            {
               GreasingTour tour = new GreasingTour(tourElement.Attributes["name"].Value, simulation);
               foreach (XmlNode element in tourElement.ChildNodes)
               {
                   Switch sw = this.Simulation.SwitchByName(element.Attributes["name"].Value);
                   if (sw == null)
                   {
                       throw new Exception("Switch '" + element.Attributes["name"].Value + "' does not exist.  Check the GreasingTours data.");
                   }
                   tour.AddSwitch(sw, Convert.ToInt32(element.Attributes["timeOffset"].Value));
               }
               this.tours.Add(tour);
            }
        }

        internal void Update()
        {
            if (simulation != null)
            {
                if (null != simulation.timer)
                {
                    DateTime now = simulation.timer.Now;
                    // At 23:xx, adding one hour lands on the next day, so the coming day gets
                    // planned; e.g. 23:40 becomes 00:40 next day, and only its Date is used.
                    if (now.Hour >= 23 && !lateNightTripWire)
                    {
                        ScheduleGreasing(simulation.timer.Now.AddHours(1));
                        lateNightTripWire = true;
                    }

                    // Re-arms at midnight; until then the hour check above cannot schedule again.
                    if (lateNightTripWire)
                    {
                        DateTime now2 = simulation.timer.Now;
                        if (now2.Hour == 0)
                        {
                            lateNightTripWire = false;
                        }
                    }

                    for (int i = 0; i < tours.Count; i++)
                    {
                        GreasingTour tour = tours[i];
                        // A StartTime of MaxValue means not scheduled and never passes this test.
                        if (tour.StartTime < simulation.timer.Now)
                        {
                            tour.Active = true;
                            tour.Index = 0;

                            // The first walk takes the first item's offset in whole minutes;
                            // resetting startTime to MaxValue keeps later updates from restarting
                            // the tour.
                            tour.WalkingTimeTarget = simulation.timer.Now.AddMinutes(tour.Current.Time);
                            tour.startTime = DateTime.MaxValue;
                        }
                    }

                    for (int i = 0; i < tours.Count; i++)
                    {
                        GreasingTour tour = tours[i];
                        if (tour.Active)
                        {
                            // Walking deadline reached, so the worker is at the switch and calls
                            // once; MaxValue prevents a repeat call on the next update.
                            if (tour.WalkingTimeTarget <= simulation.timer.Now)
                            {
                                tour.WalkingTimeTarget = DateTime.MaxValue;
                                tour.RequestThrow();
                            }
                        }
                    }

                    for (int i = 0; i < tours.Count; i++)
                    {
                        GreasingTour tour = tours[i];
                        if (tour.Active)
                        {
                            // CallTimeTarget comes from c_OnResult; if it passes before the switch
                            // changes state, the same request is made again.
                            if (tour.CallTimeTarget < simulation.timer.Now)
                            {
                                tour.CallTimeTarget = DateTime.MaxValue;
                                tour.RequestThrow();
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Matches on each tour's current item only: the call deadline is cleared and the worker
        /// walks on, arriving after the next offset plus or minus about 15 seconds (offset 3 gives
        /// roughly 165 to 195 seconds), or the tour ends after its last switch.
        /// </summary>
        void Switch_stateChangeRealLife(object sender, SwitchStateChangeArgs e)
        {
            for (int i = 0; i < tours.Count; i++)
            {
                GreasingTour tour = tours[i];
                if (tour.Current.Sw == (sender as Switch))
                {
                    tour.CallTimeTarget = DateTime.MaxValue;
                    if (tour.HasNext())
                    {
                        tour.Next();
                        tour.WalkingTimeTarget = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(tour.Current.Time * 60 - 15, tour.Current.Time * 60 + 15));
                    }
                    else
                    {
                        tour.Active = false;
                    }
                }
            }
        }

        /// <summary>
        /// Builds display text per tour: scheduled tours list start time and each switch with its
        /// minute offset, others show a Not Scheduled block.
        /// </summary>
        public string[] ToArray()
        {
            List<string> lines = new List<string>();

            for (int i = 0; i < tours.Count; i++)
            {
                GreasingTour tour = tours[i];
                if (tour.StartTime < DateTime.MaxValue)
                {
                    lines.Add(tour.Name);
                    lines.Add("--------------------");
                    lines.Add(" ");
                    lines.Add("StartTime: " + tour.StartTime);
                    lines.Add(" ");
                    foreach (GreasingItem item in tour.tour)
                    {
                        lines.Add("  Switch: " + item.Sw.Description + "  +" + item.Time);
                    }
                    lines.Add(" ");
                }
                else
                {
                    lines.Add(tour.Name);
                    lines.Add("--------------------");
                    lines.Add(" ");
                    lines.Add(" - Not Scheduled - ");
                    lines.Add(" ");
                    lines.Add(" ");
                }
            }
            return lines.ToArray();
        }

        public void ScheduleGreasing(DateTime day)
        {

            // A fresh System.Random per call, separate from the simulation's RandomProvider.
            Random rand = new Random();
            for (int i = 0; i < tours.Count; i++)
            {
                GreasingTour tour = tours[i];
                // rand.Next(100) yields 0 to 99, so a probability of 30 lets 0..30 pass, 31 in
                // 100; 0 still passes 1 in 100, and 99 or more always passes.
                if (rand.Next(100) <= GreasingProbability)
                {
                    if (!Common.Helpers.DateHelper.IsWeekend(day) && !Common.Helpers.DateHelper.IsHoliday(day))
                    {
                        // Pick a random time between the hours of GREASING_BEGIN_HOUR and GREASING_END_HOUR.
                        // (9 AM - 4 PM)
                        int secondsToStart = rand.Next(GREASING_BEGIN_HOUR * 60 * 60, GREASING_END_HOUR * 60 * 60);

                        DateTime actualScheduled = day.Date.AddSeconds(secondsToStart);
                        // A time already past, e.g. picking 10:30 while scheduling today at 14:00,
                        // leaves the tour unscheduled rather than letting Update start it at once.
                        if (simulation.timer.Now < actualScheduled)
                        {
                            tour.SetStartTime(actualScheduled);
                        }
                        else
                        {
                            tour.SetStartTime(DateTime.MaxValue);
                        }
                    }
                    else
                    {
                        // Every unscheduled branch writes MaxValue, so a start time left from an
                        // earlier day is overwritten.
                        tour.SetStartTime(DateTime.MaxValue);
                    }
                }
                else
                {
                    tour.SetStartTime(DateTime.MaxValue);
                }
            }

            if (greasingUpdated != null)
            {
                greasingUpdated(this);
            }
        }

        /// <summary>
        /// Stores each tour's progress keyed by name; the switch list is not copied and comes back
        /// from the XML data.
        /// </summary>
        internal void Save(SimLoadSave saveObj)
        {
            foreach (GreasingTour gt in tours)
            {
                SimLoadSave.GreaseTourData data = new SimLoadSave.GreaseTourData();
                data.Active = gt.Active;
                data.CallTimeTarget = gt.CallTimeTarget;
                data.Index = gt.Index;
                data.name = gt.Name;
                data.StartTime = gt.startTime;
                data.WalkingTimeTarget = gt.WalkingTimeTarget;
                saveObj.greaseTourData.Add(data);
            }
        }

        /// <summary>
        /// Must follow Load(XmlDataDocument), because every saved entry is matched to an existing
        /// tour by name; tours with no saved entry keep their current state.
        /// </summary>
        internal void Load(SimLoadSave saveObj)
        {
            foreach (SimLoadSave.GreaseTourData data in saveObj.greaseTourData)
            {
                GreasingTour gt = tours.Find(gt1 => gt1.Name == data.name);
                gt.Active = data.Active;
                gt.Index = data.Index;
                gt.SetStartTime(data.StartTime);
                gt.WalkingTimeTarget = data.WalkingTimeTarget;
                gt.CallTimeTarget = data.CallTimeTarget;                
            }

            if (greasingUpdated != null)
            {
                greasingUpdated(this);
            }
        }

        /// <summary>
        /// Hooks the result handler of each tour whose name equals callerID onto a conversation
        /// created elsewhere.
        /// </summary>
        internal void ConnectConversation(CommConversation conversation, string resultType, string callerID)
        {
            foreach (GreasingTour gt in tours)
            {
                if (callerID == gt.Name)
                {
                    gt.ConnectConversation(conversation, resultType);
                }
            }
        }
    }

    /// <summary>
    /// Progress of one tour: Index selects the current item, and DateTime.MaxValue in StartTime,
    /// WalkingTimeTarget or CallTimeTarget means nothing is pending.
    /// </summary>
    public class GreasingTour
    {
        string name;
        public List<GreasingItem> tour;
        public DateTime startTime;
        bool active;
        int index;

        Sim simulation;

        public Common.Helpers.LocalizationAgent Loc
        {
            get
            {
                return simulation.Loc;
            }
        }
        public DateTime WalkingTimeTarget = DateTime.MaxValue;
        public DateTime CallTimeTarget = DateTime.MaxValue;

        public GreasingItem this[int i]
        {
            get { return tour[i]; }
        }
        public int Count
        {
            get { return tour.Count; }
        }
        public string Name
        {
            get
            {
                return name;
            }
        }
        public DateTime StartTime
        {
            get { return startTime; }
            internal set { startTime = value; }
        }
        public bool Active
        {
            get { return active; }
            set { active = value; }
        }
        public int Index
        {
            get { return index; }
            set { index = value; }
        }



        public GreasingTour(string name, Sim simulation)
        {
            this.name = name;

            tour = new List<GreasingItem>();
            Index = 0;

            this.simulation = simulation;
        }

        internal void Unload()
        {
            foreach (GreasingItem item in tour)
            {
                item.Sw = null;
            }
            tour.Clear();
        }

        public void SetStartTime(DateTime dateTime)
        {
            StartTime = dateTime;
        }

        public void AddSwitch(Switch sw, int time)
        {
            GreasingItem item = new GreasingItem(time, sw);
            this.tour.Add(item);
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Indexes the list directly, so it needs at least one item and Index within range.
        /// </summary>
        public GreasingItem Current
        {
            get { return tour[index]; }
        }

        internal void Next()
        {
            if (HasNext())
            {
                Index += 1;
            }
        }

        /// <summary>
        /// e.g. with three items, Index 2 gives 3 &lt; 3, false, meaning the current switch is the
        /// last one.
        /// </summary>
        internal bool HasNext()
        {
            return Index + 1 < tour.Count;
        }

        /// <summary>
        /// Calls from the current switch's linked track to the dispatcher asking for that switch,
        /// with THISBOX and SWITCH macros filling the conversation text; each call subscribes
        /// c_OnResult on its new conversation.
        /// </summary>
        internal void RequestThrow()
        {
            string sender = Current.Sw.LinkedTrack.Description;
            string receiver = " ";

            CommConversation convo = new CommConversation(this, CommConversation.ConversationType.WorkerRequestsSwitchThrown, Loc.Get(96,"Switch Greaser"), receiver, simulation);
            convo.macros = new Dictionary<string, string>();
            convo.macros.Add("THISBOX", simulation.ThisBox);
            convo.macros.Add("SWITCH", Current.Sw.FriendlyName);

            convo.OnResult += new CommConversation.CommConversationResult(c_OnResult);

            convo.Call(sender, CommSystem.Transceivers.Track, CommSystem.Transceivers.Dispatcher);
        }

        /// <summary>
        /// Deny ends the tour; Indeterminate retries in 5 to 20 seconds; Ack waits 4 to 6 minutes
        /// for the switch to change before Update calls again.
        /// </summary>
        void c_OnResult(CommConversation.CommResult result)
        {
            if (result == CommConversation.CommResult.Deny)
            {
                this.Active = false;
            }

            if (result == CommConversation.CommResult.Indeterminate)
            {
                Common.Helpers.RandomProvider random = new Common.Helpers.RandomProvider();
                CallTimeTarget = simulation.timer.Now.AddSeconds(random.Range(5, 20));
            }

            if (result == CommConversation.CommResult.Ack)
            {
                Common.Helpers.RandomProvider random = new Common.Helpers.RandomProvider();
                CallTimeTarget = simulation.timer.Now.AddSeconds(random.Range(240, 360));
            }
        }

        internal void ConnectConversation(CommConversation conversation, string resultType)
        {
            conversation.OnResult += new CommConversation.CommConversationResult(c_OnResult);
        }
    }

    /// <summary>
    /// One stop: a switch and the walk in minutes to it, counted from the tour start for the first
    /// stop and from the previous switch's change for later ones.
    /// </summary>
    public class GreasingItem
    {

        int time;
        Switch sw;

        public Switch Sw
        {
            get { return sw; }
            set { sw = value; }
        }
        public int Time
        {
            get { return time; }
            set { time = value; }
        }

        public GreasingItem(int time, Switch sw)
        {
            this.Time = time;
            this.Sw = sw;
        }

        public void Unload()
        {
            sw = null;
        }

        public override string ToString()
        {
            return Sw.ToString() + "  @  " + Time.ToString() + " min";
        }
    }
}
