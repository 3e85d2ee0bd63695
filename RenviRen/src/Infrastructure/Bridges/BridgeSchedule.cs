/*
 * Generates and keeps the list of upcoming bridge openings for the simulation. On each Update
 * call, once more than a day of simulated time has passed since the last run, it finds the first
 * matching rule for each bridge group and randomly creates BridgeEvents inside that rule's window.
 * On a separate cull time it drops finished or stale events. After either pass the list is sorted
 * by open time and onUpdate is raised, and onUpdate also fires whenever a held event changes. Save
 * and Load copy the event list and the last run time through SimLoadSave.
 */
using System;
using System.Collections.Generic;
using Common.Helpers;
using RenviRen.Serialization;
using RenviRen.Simulation;

namespace RenviRen.Infrastructure.Bridges
{
    public class BridgeSchedule
    {
        #region Constants

        private const double UPDATE_PERIOD = 24; //hours
        /// <summary>
        /// Multiplies a rule's Chance in EvalChance, so the percentage is scaled far past 100.
        /// </summary>
        private const double AGGRESSIVENESS = 20;

        #endregion

        #region Fields

        private Sim simulation;
        private List<BridgeEvent> bridgeEvents;

        #endregion

        #region Properties

        private List<BridgeRule> Rules { get; set; }

        private DateTime LastUpdated { get; set; }

        public DateTime TimeToCullOldBridgeEvents { get; set; }

        internal Sim Simulation
        {
            get { return simulation; }
            private set { simulation = value; }
        }

        public List<BridgeEvent> BridgeEvents
        {
            // Created on first access, so callers never get a null list.
            get { return bridgeEvents ?? (bridgeEvents = new List<BridgeEvent>()); }
        }

        #endregion

        #region Events

        public event OnBridgeScheduleUpdate onUpdate;

        #endregion

        #region Constructors

        public BridgeSchedule(Sim simulation)
        {
            // MinValue makes the first Update see more than 24 hours elapsed, so it schedules at
            // once.
            LastUpdated = DateTime.MinValue;
            Simulation = simulation;
            AdvanceCullTime();
            Rules = new List<BridgeRule>();
            
        }

        private void AdvanceCullTime()
        {
            TimeToCullOldBridgeEvents = Simulation.FutureMinutes(4, 8);
        }

        #endregion

        #region Methods



        internal void AddRule(BridgeRule rule)
        {
            Rules.Add(rule);
        }

        private TimeSpan TimeSinceLastUpdate
        {
            get { return Simulation.timer.Now - LastUpdated; }
        }

        /// <summary>
        /// The cull check runs first and apart from the daily pass; both passes end with cull, sort
        /// and notify, so listeners are notified after a sort.
        /// </summary>
        public void Update()
        {
            if (TimeToCullOldBridgeEvents < Simulation.timer.Now)
            {
                CullEvents();
                Sort();
                NotifyUpdate();
                AdvanceCullTime();

            }
            if (TimeSinceLastUpdate.TotalHours > UPDATE_PERIOD)
            {
                // LastUpdated is set before generating, so a run that schedules nothing still
                // waits another full period.
                LastUpdated = Simulation.timer.Now;
                // Each group gets events from at most one rule, the first one in Rules that
                // matches.
                foreach (BridgeGroup group in Simulation.Bridges)
                {
                    BridgeRule rule = FindRule(group);
                    if (rule != null)
                    {
                        TrySchedule(rule);
                    }
                }
                CullEvents();
                Sort();
                NotifyUpdate();
            }
        }

        private void CullEvents()
        {
            //remove bridgeevents old than the past time X
            BridgeEvents.RemoveAll(CullEvents);
        }

        /// <summary>
        /// Removal test: events in CallComplete, Cancelled, Complete or Done are removed, and an
        /// event still in Default is removed once its close time is more than 15 minutes past. For
        /// example, an event closing at 10:00 is dropped by a cull after 10:15.
        /// </summary>
        private bool CullEvents(BridgeEvent be)
        {
            bool remove = false;
            if (be.CurrentState == BridgeEventState.CallComplete)
                remove = true;
            if (be.CurrentState == BridgeEventState.Cancelled)
                remove = true;
            if (be.CurrentState == BridgeEventState.Complete)
                remove = true;
            if (be.CurrentState == BridgeEventState.Done)
                remove = true;
            if (be.CloseTime.AddMinutes(15) < Simulation.timer.Now && be.CurrentState == BridgeEventState.Default)
                remove = true;
            return remove;
        }

        private void Sort()
        {
            BridgeEvents.Sort(CompareBridgeOpenings);
        }

        /// <summary>
        /// Orders by OpenTime ascending; List.Sort is not stable, so events with equal open times
        /// may change places.
        /// </summary>
        private static int CompareBridgeOpenings(BridgeEvent A, BridgeEvent B)
        {
            return A.OpenTime.CompareTo(B.OpenTime);
        }

        protected virtual void NotifyUpdate()
        {
            if (onUpdate != null)
                onUpdate();
        }

        private  BridgeRule FindRule(BridgeGroup group)
        {
            BridgeRule returnRule = null;
            foreach (BridgeRule rule in Rules)
            {
                if (RuleMatches(group, rule))
                {
                    returnRule = rule;
                    break;
                }
            }
            return returnRule;
        }

        /// <summary>
        /// A rule matches when its group name and weekday equal the current ones and today's window
        /// has not yet ended; a window that has already begun still matches.
        /// </summary>
        private  bool RuleMatches(BridgeGroup group, BridgeRule rule)
        {
            bool match = true;
            DateTime now = Simulation.timer.Now;
            DateHelper.Day day = DateHelper.GetDayOfWeek(now);

            DateTime datePart = now.Date;

            DateTime startTime = datePart + rule.StartTime;
            DateTime endTime = datePart + rule.EndTime;
            if (rule.BridgeGroupName != group.Name)
                match = false;
            if (rule.DayOfWeek != day)
                match = false;
            else
                if (now > endTime)
                    match = false;
            return match;
        }

        /// <summary>
        /// The window is today's date plus the rule's start and end offsets, so a 06:00 to 09:00
        /// rule covers 06:00 to 09:00 of the current simulated day.
        /// </summary>
        private  void TrySchedule(BridgeRule rule)
        {

            DateTime now = Simulation.timer.Now;
            DateTime datepart = now.Date;
            DateTime startTime = datepart + rule.StartTime;
            DateTime endTime = datepart + rule.EndTime;
            TimeSpan duration = endTime - startTime;

            if (rule.MinInverval == 0) //only run once in the time range
            {
                if (EvalChance(rule))
                {
                    //choose a minute, and a second randomly in the time range
                    double minute = Simulation.RandomProvider.Next((int)duration.TotalMinutes - 1) + Simulation.RandomProvider.NextDouble();

                    // For a three-hour window, Next(179) puts the opening within the first 179
                    // minutes after the start; the close follows after a random duration between
                    // MinDuration and MaxDuration.
                    DateTime openTime = startTime.AddMinutes(minute);
                    DateTime closeTime = openTime.AddMinutes(EvalDuration(rule));
                    AddEvent(rule.BridgeGroupName, openTime, closeTime);
                }
            }
            else //run over and over randomly until the end of range is reached
            {
                // The first candidate start is a tenth of the interval into the window, for
                // example 6 minutes for a 60-minute interval.
                DateTime d = startTime.AddMinutes(rule.MinInverval * 0.1);

                // Only the candidate start d has to lie before the window end; the opening is
                // pushed later by a random MinDuration to MaxDuration minutes, so it can open and
                // close after the window.
                while (d < endTime)
                {
                    double minute = Simulation.RandomProvider.Next(rule.MinDuration, rule.MaxDuration) + Simulation.RandomProvider.NextDouble();
                    DateTime openTime = d.AddMinutes(minute);
                    DateTime closeTime = openTime.AddMinutes(EvalDuration(rule));
                    if (EvalChance(rule))
                        AddEvent(rule.BridgeGroupName, openTime, closeTime);

                    // The next candidate start is the close time plus between MinInverval and
                    // about 1.3 times it in minutes, plus a fraction; a 60-minute interval gives
                    // roughly 60 to 79 minutes. The chance test is made per opening, so a skipped
                    // opening still moves time forward.
                    double timespan = Simulation.RandomProvider.Next(rule.MinInverval, (int)(rule.MinInverval * 1.3)) +
                                      Simulation.RandomProvider.NextDouble();
                    d = closeTime.AddMinutes(timespan);
                }

            }

        }

        /// <summary>
        /// Both overloads subscribe be_onchange after the event is built, so construction raises
        /// nothing and any later change to the event raises onUpdate.
        /// </summary>
        private void AddEvent(string bridgeGroup, DateTime openTime, DateTime closeTime)
        {
            var be = new BridgeEvent(bridgeGroup, openTime, closeTime);
            be.onchange += new BridgeEventStateChange(be_onchange);
            BridgeEvents.Add(be);

        }
        private void AddEvent(SimLoadSave.BridgeEventData data)
        {
            var be = new BridgeEvent(data);
            be.onchange += new BridgeEventStateChange(be_onchange);
            BridgeEvents.Add(be);
            
        }

        void be_onchange(BridgeEvent sender)
        {
            NotifyUpdate();
        }



        /// <summary>
        /// Random whole minutes between MinDuration and MaxDuration, plus a random fraction.
        /// </summary>
        private  double EvalDuration(BridgeRule rule)
        {
            return Simulation.RandomProvider.Next(rule.MinDuration, rule.MaxDuration) + Simulation.RandomProvider.NextDouble();
        }

        /// <summary>
        /// Compares a draw from Next(100) with Chance times 20. For example, Chance 2 passes for
        /// draws below 40, and any Chance of 5 or more gives a bound of 100, which is above every
        /// draw in 0 to 99.
        /// </summary>
        private  bool EvalChance(BridgeRule rule)
        {
            return Simulation.RandomProvider.Next(100) < rule.Chance * AGGRESSIVENESS;
        }

        /// <summary>
        /// Linear search by exact name; returns null if no group matches.
        /// </summary>
        public BridgeGroup BridgeGroupWithName(string name)
        {
            return Simulation.Bridges.Find(bg => bg.Name == name);

        }

        internal BridgeEvent BridgeEventWithID(string id)
        {
            return BridgeEvents.Find(be => be.ID == id);
        }
        #endregion

        /// <summary>
        /// Replaces any event list already on the save object and records LastUpdated;
        /// TimeToCullOldBridgeEvents and Rules are not written.
        /// </summary>
        internal void Save(SimLoadSave saveObj)
        {
            saveObj.coreSimData.BridgeEvents = new List<SimLoadSave.BridgeEventData>();
            foreach (BridgeEvent bridgeEvent in BridgeEvents)
            {
                saveObj.coreSimData.BridgeEvents.Add(bridgeEvent.Save());
            }
            saveObj.coreSimData.BridgeScheduleLastUpdated = LastUpdated;
        }

        /// <summary>
        /// Adds the saved events to the existing list without clearing it and subscribes to each
        /// one's onchange; a null list in the save leaves the events unchanged, and no sort or
        /// notification happens here.
        /// </summary>
        internal void Load(SimLoadSave saveObj)
        {
            LastUpdated = saveObj.coreSimData.BridgeScheduleLastUpdated;
            if (saveObj.coreSimData.BridgeEvents != null)
                foreach (SimLoadSave.BridgeEventData data in saveObj.coreSimData.BridgeEvents)
                {
                    AddEvent(data);
                }
        }
    }
}
