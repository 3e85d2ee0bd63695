/*
 * Generates, tracks and drives engineering works (track possessions and catenary earthings) that
 * workers request from the dispatcher by radio conversation. EngineeringWorks owns the list of
 * EngineeringWorkItem objects. On each Update it either generates random works in eight-hour
 * batches or, when a scenario lists works, adds those once. It then starts request calls for works
 * whose start has passed and whose track is clear, ends works past their end time, and removes
 * complete or stale ones. Each item runs its own conversations and reacts to their replies by
 * setting its flags, the track's possession flag or the catenary group's earthing, and relays its
 * started and completed events through the manager's events.
 */
using Common;
using Common.Helpers;
using RenviRen.Comm;
using RenviRen.Infrastructure;
using RenviRen.Serialization;
using RenviRen.Simulation;
using RenviRen.Simulation.Scenarios;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenviRen.GamePlay
{
    public class EngineeringWorks
    {
        /// <summary>
        /// MINIMUMPERIOD and MAXIMUMPERIOD feed the period formula in the constructor.
        /// MINIMUMPERIOD is also the shortest generated duration, counted in seconds.
        /// </summary>
        const int MINIMUMPERIOD= 360;
        const int MAXIMUMPERIOD= 10;
        /// <summary>
        /// Each generated batch covers this many hours of slots.
        /// </summary>
        const int HOURSTOSCHEDULE = 8;
        /// <summary>
        /// Percent chance that a generated work is a catenary earthing rather than a possession.
        /// </summary>
        const int PERCENTCATENARY = 25;

        /// <summary>
        /// Update sets this after adding the scenario's works so they are added only once. Because
        /// it is settable, outside code can mark those works as already present, and Update then
        /// skips adding them.
        /// </summary>
        public bool ScenarioLoaded
        {
            get { return scenarioLoaded; }
            set { scenarioLoaded = value; }
        }

        /// <summary>
        /// EngineeringWorkItem reads TIMERANGESTART as minutes: a denied work stays pending only if
        /// it can still run this long before its end.
        /// </summary>
        public const int TIMERANGESTART = 6;
        public const int TIMERANGEEND = 10;

        SituationScenario scenario;
        bool scenarioLoaded;
        public event EngineeringWorksUpdated engineeringWorksUpdated;
        public event EngineeringWorksStarted engineeringWorksStarted;
        public event EngineeringWorksCompleted engineeringWorksComplete;
        private List<EngineeringWorkItem> works;
        private int probability;
        private Sim simulation;
        /// <summary>
        /// Start of the next batch of generated slots. Each ScheduleWorks call moves it forward by
        /// the length of the batch.
        /// </summary>
        private DateTime StartTimeOffset;
        /// <summary>
        /// Slot length in minutes. At most one work is generated per slot.
        /// </summary>
        private double period;

        public EngineeringWorks(int probability, Sim simulation, SituationScenario scenario)
        {
            works = new List<EngineeringWorkItem>();
            this.probability = probability;
            this.simulation = simulation;
            // Every item reads this static reference, so it must be set before any item is built
            // or makes a call.
            EngineeringWorkItem.simulation = simulation;
            // The first batch begins 2 to 9 minutes after the current simulated time, because Next
            // excludes its upper bound.
            StartTimeOffset = simulation.timer.Now.AddMinutes(simulation.RandomProvider.Next(2, 10));
            // The arithmetic is integer until assignment, so the division by 99 truncates.
            // Probability 50 gives -17500/99 = -176, plus 363 = 187 minutes; probability 0 gives
            // 363 and 99 gives 13. Higher probability therefore means shorter slots and more
            // works.
            period = (MAXIMUMPERIOD - MINIMUMPERIOD) * probability / 99 + MAXIMUMPERIOD + 353;
            this.scenario = scenario;

        }

        /// <summary>
        /// Detaches the relay handlers from every item and drops all references. Afterwards works
        /// is null, so the manager cannot schedule or update again.
        /// </summary>
        internal void Unload()
        {
            foreach (EngineeringWorkItem item in works)
            {
                item.started -= item_started;
                item.completed -= item_completed;
                item.Site = null;
            }
            works.Clear();
            works = null;
            simulation = null;
            scenario = null;
        }

        /// <summary>
        /// Adds a generated item, wires its events to the manager's relays, and announces it
        /// through engineeringWorksUpdated.
        /// </summary>
        private void ScheduleItem (DateTime StartTime, DateTime EndTime, Track Site, EngineeringWorkType type)
        {
            EngineeringWorkItem item = new EngineeringWorkItem(StartTime, EndTime, Site, type);
            works.Add(item);
            item.started += item_started;
            item.completed += item_completed;
            if (engineeringWorksUpdated != null)
            {
                engineeringWorksUpdated(item);
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers see later additions and removals, and any
        /// change they make affects scheduling.
        /// </summary>
        public List<EngineeringWorkItem> ToList()
        {
            return works;
        }

        /// <summary>
        /// Relays an item's completion to subscribers. CullWorks also calls this directly when it
        /// removes an item.
        /// </summary>
        void item_completed(EngineeringWorkItem item)
        {
            if (engineeringWorksComplete != null)
            {
                engineeringWorksComplete(item);
            }
        }

        void item_started(EngineeringWorkItem item)
        {
            if (engineeringWorksStarted != null)
            {
                engineeringWorksStarted(item);
            }
        }

        /// <summary>
        /// Order matters: CullWorks runs last so that an item marked complete by PerformWorks is
        /// reported and removed in the same pass.
        /// </summary>
        public void Update()
        {
            if (UpdateRequired())
            {
                ScheduleWorks(StartTimeOffset);
            }
            // Scenario works are added on the first Update that sees a scenario; nothing here
            // resets the flag.
            if (scenario != null && !ScenarioLoaded)
            {
                ScheduleScenarioWorks();
                ScenarioLoaded = true;
            }
            PerformWorks();
            CullWorks();
        }

        /// <summary>
        /// Builds items from the scenario's possession and earthing lists and skips entries whose
        /// track description does not resolve. Unlike ScheduleItem, an item whose start time has
        /// already passed goes straight into its running state through PreStart, with no request
        /// call.
        /// </summary>
        private void ScheduleScenarioWorks()
        {
            foreach (ScenarioEngineeringWork ework in scenario.TrackPossessions)
            {
                Track track = simulation.TrackByDescription(ework.track);
                if (track != null)
                { 
                    EngineeringWorkItem item = new EngineeringWorkItem(ework.startTime, ework.endTime, track, EngineeringWorkType.Posession);
                    works.Add(item);
                    item.started += item_started;
                    item.completed += item_completed;
                    if (engineeringWorksUpdated != null)
                    {
                          engineeringWorksUpdated(item);
                    }
                    if (item.StartTime <= simulation.timer.Now)
                    {
                        item.PreStart();
                    }
                }
            }
            foreach (ScenarioEngineeringWork ework in scenario.CatenaryEarthing)
            {
                Track track = simulation.TrackByDescription(ework.track);
                if (track != null)
                {
                    EngineeringWorkItem item = new EngineeringWorkItem(ework.startTime, ework.endTime, track, EngineeringWorkType.CatenaryEarthing);
                    works.Add(item);
                    item.started += item_started;
                    item.completed += item_completed;
                    if (engineeringWorksUpdated != null)
                    {
                          engineeringWorksUpdated(item);
                    }
                    if (item.StartTime <= simulation.timer.Now)
                    {
                        item.PreStart();
                    }
                }
            }
        }

        /// <summary>
        /// Walks by index and advances only when nothing was removed, because RemoveAt shifts the
        /// next item into the current index.
        /// </summary>
        private void CullWorks()
        {
            int index = 0;
            while (index < works.Count)
            {
                if (works[index].Complete || works[index].Stale)
                {
                    // Stale items raise the completion event too, not only completed ones.
                    item_completed(works[index]);
                    works.RemoveAt(index);
                }
                else
                {
                    index++;
                }
            }

        }

        /// <summary>
        /// Each item gets two checks per pass: a request call when it is due and clear, and an end
        /// call when it is overdue and running. Calling is set before each call so later passes do
        /// not open a second conversation while one is in progress.
        /// </summary>
        private void PerformWorks()
        {
            for (int index = 0; index < works.Count; index++)
            {
                EngineeringWorkItem item = works[index];
                // ConditionsMet is false for active and complete items, so a granted work is not
                // requested again.
                if (item.StartTime < simulation.timer.Now && item.ConditionsMet && !item.Calling)
                {
                    item.Calling = true;
                    item.InitiateCall();
                }
                // Complete is set before EndCall, so CullWorks in this same Update removes the
                // item.
                if (item.EndTime < simulation.timer.Now && item.Active && !item.Complete && !item.Calling)
                {
                    item.Calling = true; 
                    item.Active = false;
                    item.Complete = true;
                    item.EndCall();
                }

            }
        }

        /// <summary>
        /// Random generation is off whenever the scenario lists any works. Otherwise a new batch is
        /// added when two or fewer works remain, or when the item at the middle index has started;
        /// with 5 items, index 2 is checked.
        /// </summary>
        private bool UpdateRequired()
        {
            if (scenario != null && (scenario.CatenaryEarthing.Count > 0 || scenario.TrackPossessions.Count > 0))
            {
                return false;
            }
            if (works.Count <= 2 || works[works.Count/2].StartTime < simulation.timer.Now)
            {
                return true;
            }
            return false;
        }

        private void ScheduleWorks(DateTime day)
        {
            Random random = new Random();
            if (probability > 0)
            {
                // Number of slots covering 480 minutes. With a 187-minute period, 480/187 = 2.57,
                // which rounds up to 3.
                int count = (int)Math.Ceiling(HOURSTOSCHEDULE * 60 / period);
                for (int i = 0; i < count; i++)
                {
                    // Random offset within the slot, in whole minutes from 0 to period-1, applied
                    // as seconds times 60, so each work begins inside its own slot.
                    double firstvariation = random.Next(0, (int)period);
                    DateTime start = StartTimeOffset.AddMinutes(period * i);
                    DateTime begin = start.AddSeconds(firstvariation * 60);
                    // Durations are in seconds: 360 to 599 by default. The ENGWORKMAXDURATION
                    // setting, read as minutes, raises the upper bound when it exceeds 10 minutes.
                    int minDuration = MINIMUMPERIOD;
                    int maxDuration = 10 * 60;
                    int prefDuration = (int)simulation.Settings["ENGWORKMAXDURATION"] * 60;
                    if (prefDuration > maxDuration)
                    {
                        maxDuration = prefDuration;
                    }
                    if (maxDuration < minDuration)
                    {
                        minDuration = maxDuration;
                    }
                    double seconds = random.Next(minDuration, maxDuration);
                    DateTime end = begin.AddSeconds(seconds);
                    // If the random site already has a clashing work or lies outside, the slot is
                    // left empty rather than retried.
                    Track site = simulation.GetRandomBoundaryTrack(random);
                    if (!IsScheduledForPossession(site, begin, end) && !site.IsOutside)
                    {
                        EngineeringWorkType type = (random.Next(0, 100) < PERCENTCATENARY ? EngineeringWorkType.CatenaryEarthing : EngineeringWorkType.Posession);
                        // A catenary earthing drawn for a site without catenary is dropped, not
                        // turned into a possession.
                        if ((type == EngineeringWorkType.CatenaryEarthing && site.HasCatenary) || type == EngineeringWorkType.Posession)
                        {
                            ScheduleItem(begin, end, site, type);
                        }
                    }
                }
                // Advances to the end of the batch: 3 slots of 187 minutes move the offset by 561
                // minutes.
                StartTimeOffset = StartTimeOffset.AddMinutes(count * period);
            }
        }

        /// <summary>
        /// Checks only works on the same track. A clash is counted when an existing work's start or
        /// end falls strictly inside the new window: an existing 10:05 to 10:20 work clashes with a
        /// new 10:00 to 10:10 one because 10:05 lies inside it.
        /// </summary>
        private bool IsScheduledForPossession(Track track, DateTime start, DateTime end)
        {
            bool result = false;
            foreach (EngineeringWorkItem item in works)
            {
                if (item.Site == track)
                {
                    if (item.StartTime > start && item.StartTime < end || 
                        item.EndTime > start && item.EndTime < end)
                    {
                            result  = true;
                            break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The track is stored by its description and resolved again on load. The worker name is
        /// not saved.
        /// </summary>
        internal void Save(SimLoadSave saveObj)
        {
            foreach (EngineeringWorkItem item in works)
            {
                SimLoadSave.EngWorkData data = new SimLoadSave.EngWorkData();
                data.active = item.Active;
                data.calling = item.Calling;
                data.complete = item.Complete;
                data.endTime = item.EndTime;
                data.site = item.Site.Description;
                data.stale = item.Stale;
                data.startTime = item.StartTime;
                data.type = (int)item.Type;
                data.timeToComplainAboutElectrocution = item.TimeToComplainAboutElectrocution;
                data.timeToEarth = item.TimeToEarth;
                data.id = item.ID;
                saveObj.engineeringWorks.Add(data);
            }
        }


        internal void Load(SimLoadSave saveObj)
        {
            // Sets the shared static reference to this simulation before any item is restored.
            EngineeringWorkItem.simulation = simulation;
            foreach (SimLoadSave.EngWorkData data in saveObj.engineeringWorks)
            {
                // A loaded item gets no new ID: Load restores the saved one, which restored
                // conversations name.
                EngineeringWorkItem item = new EngineeringWorkItem();
                item.Load(data, simulation);
                works.Add(item);
                item.started += item_started;
                item.completed += item_completed;
                if (engineeringWorksUpdated != null)
                {
                    engineeringWorksUpdated(item);
                }                
            }
        }

        /// <summary>
        /// Finds the item whose ID string equals callerId and hooks that item's result handler to
        /// the conversation. With no match, nothing is connected.
        /// </summary>
        internal void ConnectConversation(CommConversation conversation, string resultType, string callerId)
        {
            foreach (EngineeringWorkItem item in works)
            {
                if (callerId == item.ID.ToString())
                {
                    item.ConnectConversation(conversation);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// One scheduled work on one track. Calling is true while a conversation is open, Active once
    /// the work is granted or pre-started, Complete once ended, and Stale when a denied request can
    /// no longer fit before its end time.
    /// </summary>
    public class EngineeringWorkItem
    {
        bool stale;
        public bool Stale
        {
            get { return stale; }
            set { stale = value; }
        }
        /// <summary>
        /// Shared by every item and set by EngineeringWorks before items are created or loaded.
        /// </summary>
        public static Sim simulation;
        public Common.Helpers.LocalizationAgent Loc
        {
            get 
            {
                return simulation.Loc;
            }
        }
        
        public event EngineeringStarted started;
        public event EngineeringCompleted completed;
        private DateTime startTime;
        private DateTime endTime;
        private Track site;
        private EngineeringWorkType type;
        /// <summary>
        /// MaxValue means no earthing is pending; the timer handler compares the current time
        /// against it.
        /// </summary>
        private DateTime timeToEarth = DateTime.MaxValue;
        internal DateTime TimeToEarth
        {
            get { return timeToEarth; }
            set { timeToEarth = value; }
        }
        /// <summary>
        /// MaxValue means no complaint is pending.
        /// </summary>
        private DateTime timeToComplainAboutElectrocution = DateTime.MaxValue;
        internal DateTime TimeToComplainAboutElectrocution
        {
            get { return timeToComplainAboutElectrocution; }
            set { timeToComplainAboutElectrocution = value; }
        }

        public DateTime StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }
        Guid id;
        public Guid ID
        {
            get { return id; }
            set { id = value; }
        }
        public DateTime EndTime
        {
            get { return endTime; }
            set { endTime = value; }
        }
        public Track Site
        {
            get { return site; }
            set { site = value; }
        }
        bool active;
        public bool Active
        {
            get { return active; }
            set { active = value; }
        }
        public EngineeringWorkType Type
        {
            get { return type; }
            set { type = value; }
        }
        private bool calling;
        public bool Calling
        {
            get { return calling; }
            set { calling = value; }
        }
        private bool complete;
        public bool Complete
        {
            get { return complete; }
            set { complete = value; }
        }
        private string workerName;

        /// <summary>
        /// Drawn on first use and kept, so the request, end and complaint calls of one item use the
        /// same name.
        /// </summary>
        private string WorkerName
        {
            get 
            {
                if (String.IsNullOrEmpty(workerName))
                {
                    workerName = simulation.RandomName.ToString();
                }
                return workerName;
            }
        }

        /// <summary>
        /// New items get a fresh ID, which ConnectConversation later matches as a string.
        /// </summary>
        public EngineeringWorkItem(DateTime StartTime, DateTime EndTime, Track Site, EngineeringWorkType type)
        {
            this.Site = Site;
            this.StartTime = StartTime;
            this.EndTime = EndTime;
            this.Type = type;
            Active = false;
            Complete = false;
            ID = Guid.NewGuid();
        }

        public EngineeringWorkItem()
        {
                // parameterless for loading
        }
        ~EngineeringWorkItem()
        {
            site = null;
        }

        /// <summary>
        /// False while either neighbouring section is occupied, while the site has routes set or is
        /// occupied, or once the work is active or complete. PerformWorks places a request only
        /// when this is true.
        /// </summary>
        public bool ConditionsMet
        {
            get
            {
                bool result = true;
                if (this.Site.sectionLeft != null && this.site.sectionLeft.IsSectionOccupied)
                {
                    result = false;
                }
                if (this.site.sectionRight != null && this.site.sectionRight.IsSectionOccupied)
                {
                    result = false;
                }
                if (this.Active || this.Complete)
                {
                    result = false;
                }
                if (this.Site.RouteCount > 0 || this.Site.Occupied)
                {
                    result = false;
                }
                return result;
            }
        }

        public override string ToString()
        {
            return "Start: " + DateHelper.Format(this.StartTime) + "\tEnd: " + DateHelper.Format(this.EndTime) + "\tSite: " + this.Site.FriendlyName + (this.type== EngineeringWorkType.CatenaryEarthing ? "   *** Catenary Earthing ***" : "");
        }
        #region CALLS

        /// <summary>
        /// Opens the request conversation from the site's track transceiver to the dispatcher. The
        /// macros fill in the conversation text, and c_OnResult handles the reply; the earthing
        /// request also names the catenary group.
        /// </summary>
        internal void InitiateCall()
        {
            CommConversation conversation;
            if (Type == EngineeringWorkType.CatenaryEarthing)
            {
                conversation = new CommConversation(this, CommConversation.ConversationType.EngineeringManagerRequestsCatenaryEarthing, Loc.Get(42, "worker"), Loc.Get(00, "Dispatcher") + " " + simulation.ThisBox, simulation);
                conversation.macros = new Dictionary<string, string>();
                conversation.macros.Add("THISBOX", simulation.ThisBox);
                conversation.macros.Add("NAME", WorkerName);
                conversation.macros.Add("TRACK", site.FriendlyName);
                conversation.macros.Add("GROUP", this.Site.CatenaryGroup.Name);
                conversation.OnResult += new CommConversation.CommConversationResult(c_OnResult);
                conversation.Call(this.Site.Description, CommSystem.Transceivers.Track, CommSystem.Transceivers.Dispatcher);
            }
            else
            {
                conversation = new CommConversation(this, CommConversation.ConversationType.EngineeringManagerRequestsTrackPossession, Loc.Get(42, "worker"), Loc.Get(00, "Dispatcher") + " " + simulation.ThisBox, simulation);
                conversation.macros = new Dictionary<string, string>();
                conversation.macros.Add("THISBOX", simulation.ThisBox);
                conversation.macros.Add("NAME", WorkerName);
                conversation.macros.Add("TRACK", this.Site.FriendlyName);
                conversation.OnResult += new CommConversation.CommConversationResult(c_OnResult);
                conversation.Call(this.Site.Description, CommSystem.Transceivers.Track, CommSystem.Transceivers.Dispatcher);
            }
        }

        /// <summary>
        /// Reports an earthing that went wrong; complainResult handles the reply.
        /// </summary>
        internal void ComplainCall()
        {
            CommConversation conversation = new CommConversation(this, CommConversation.ConversationType.EngineeringManagerComplains, Loc.Get(42, "worker"), Loc.Get(00, "Dispatcher") + " " + simulation.ThisBox, simulation);
           
            conversation.macros = new Dictionary<string, string>();
            conversation.macros.Add("THISBOX", simulation.ThisBox);
            conversation.macros.Add("NAME", WorkerName);
            conversation.macros.Add("TRACK", site.FriendlyName);
            conversation.OnResult += new CommConversation.CommConversationResult(complainResult);
            conversation.Call(this.Site.Description, CommSystem.Transceivers.Track, CommSystem.Transceivers.Dispatcher);
        }

        /// <summary>
        /// Ack and Indeterminate both cost a salary penalty, while Cancel ends the game.
        /// </summary>
        private void complainResult(RenviRen.Comm.CommConversation.CommResult result)
        {
            Calling = false;
            if (result == CommConversation.CommResult.Ack)
            {
                simulation.salary.Update(Salary.SalaryValues.EngineeringWorksCatenaryMistake);
            }
            if (result == CommConversation.CommResult.Cancel)
            {
                simulation.EndSevere(simulation.Loc.Get(19, "Oh No!"), simulation.Loc.Get(17, "OK"), simulation.Loc.Get(80, "You failed to ensure that the catenary was unpowered before earthing occurred.  You are FIRED!"));
            }
            if (result == CommConversation.CommResult.Indeterminate)
            {
                simulation.salary.Update(Salary.SalaryValues.EngineeringWorksCatenaryMistake);
            }
        }

        void c_OnResult(RenviRen.Comm.CommConversation.CommResult result)
        {
            // finished call
            Calling = false;

            if (Type == EngineeringWorkType.CatenaryEarthing)
            {
                // earthing catenary
                if (result == CommConversation.CommResult.Allow)
                {
                    // ready
                    Active = true;
                    // This handler is what later earths the catenary, once TimeToEarth passes.
                    simulation.timer.onTimeChange += new TimeChange(timer_onTimeChange);
                    // Earthing happens 60 to 119 seconds after approval.
                    this.TimeToEarth = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(60, 120));
                    simulation.salary.Update(Salary.SalaryValues.ApprovedEngWorks);
                    if (this.started != null)
                    {
                        started(this);
                    }
                }
                if (result == CommConversation.CommResult.Deny)
                {
                    // not ready
                    Random ran = new Random();
                    // Retries 120 to 239 seconds from now. The work stays pending only if the new
                    // start plus TIMERANGESTART minutes falls before the end: at 10:00 with a span
                    // of 180 seconds the start becomes 10:03, plus 6 minutes is 10:09, so an end
                    // of 10:08 makes the item stale and CullWorks drops it.
                    int span = ran.Next(120, 240);
                    StartTime = simulation.timer.Now.AddSeconds(span);
                    if (StartTime.AddMinutes(RenviRen.GamePlay.EngineeringWorks.TIMERANGESTART) < this.EndTime)
                    {
                            Active = false;
                    }
                    else
                    {
                            this.Stale = true;
                    }

                }
                // Calling stays true and the request is repeated at once.
                if (result == CommConversation.CommResult.Indeterminate)
                {
                    Calling = true;
                    InitiateCall();
                }
            }
            else
            {
                // TrackPossession
                if (result == CommConversation.CommResult.Allow)
                {
                    // ready
                    Active = true;
                    // The track's possession flag is set only when the dispatcher allows the work.
                    Site.PossessionGiven = true;
                    simulation.salary.Update(Salary.SalaryValues.ApprovedEngWorks);
                    if (this.started != null)
                    {
                        started(this);
                    }
                }
                if (result == CommConversation.CommResult.Deny)
                {
                    // not ready
                    Random ran = new Random();
                    // Same retry rule as for earthing: 120 to 239 seconds later, or stale if
                    // TIMERANGESTART minutes no longer fit before the end.
                    int span = ran.Next(120, 240);
                    StartTime = simulation.timer.Now.AddSeconds(span);
                    if (StartTime.AddMinutes(RenviRen.GamePlay.EngineeringWorks.TIMERANGESTART) < this.EndTime)
                    {
                        Active = false;
                    }
                    else
                    {
                        this.Stale = true;
                    }
                }
                if (result == CommConversation.CommResult.Indeterminate)
                {
                    Calling = true;
                    InitiateCall();
                }
            }
        }

        /// <summary>
        /// Each check resets its time to MaxValue first, so each action happens once. A true result
        /// from Earth(), the result PreStart reports as a scenario error, schedules a complaint 60
        /// to 119 seconds later.
        /// </summary>
        internal void timer_onTimeChange(object sender, Common.Helpers.TimeChangeEventArgs e)
        {
            if (simulation.timer.Now > this.TimeToEarth)
            {
                TimeToEarth = DateTime.MaxValue;
                if (Site.CatenaryGroup.Earth())
                {
                    TimeToComplainAboutElectrocution = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(60, 120));
                }
            }
            if (simulation.timer.Now > this.TimeToComplainAboutElectrocution)
            {
                TimeToComplainAboutElectrocution = DateTime.MaxValue;
                calling = true;
                ComplainCall();
            }
        }

        /// <summary>
        /// Sent once the end time has passed. The group is unearthed, or the possession flag
        /// cleared, as soon as the call is placed, not when it is answered.
        /// </summary>
        internal void EndCall()
        {
            calling = false;
            if (Type == EngineeringWorkType.CatenaryEarthing)
            {
                CommConversation conversation;
                conversation = new CommConversation(this, CommConversation.ConversationType.EngineeringManagerEndsCatenaryEarthing, Loc.Get(42, "worker"), Loc.Get(00, "Dispatcher") + " " + simulation.ThisBox, simulation);
                conversation.macros = new Dictionary<string, string>();
                conversation.macros.Add("THISBOX", simulation.ThisBox);
                conversation.macros.Add("NAME", WorkerName);
                conversation.macros.Add("TRACK", site.FriendlyName);
                conversation.macros.Add("GROUP", this.Site.CatenaryGroup.Name);
                // The site travels as the tag so the reply handler can re-enable its catenary
                // group.
                conversation.Tag = this.Site;
                conversation.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(c_OnResultSenderTag);
                conversation.Call(this.Site.Description, CommSystem.Transceivers.Track, CommSystem.Transceivers.Dispatcher);
                this.Site.CatenaryGroup.UnEarth();
            }
            else
            {
                CommConversation conversation;
                conversation = new CommConversation(this, CommConversation.ConversationType.EngineeringManagerEndsTrackPossession, Loc.Get(42, "worker"), Loc.Get(00, "Dispatcher") + " " + simulation.ThisBox, simulation);
                conversation.macros = new Dictionary<string, string>();
                conversation.macros.Add("THISBOX", simulation.ThisBox);
                conversation.macros.Add("NAME", WorkerName);
                conversation.macros.Add("TRACK", this.Site.FriendlyName);
                conversation.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(c_OnResultSenderTag);
                conversation.Call(this.Site.Description, CommSystem.Transceivers.Track, CommSystem.Transceivers.Dispatcher);
                this.Site.PossessionGiven = false;
            }

        }

        /// <summary>
        /// On Ack the item fires completed, and for earthing the catenary is re-enabled
        /// automatically unless the CATENARYEXPERT setting is true. Indeterminate repeats EndCall,
        /// which places a new end conversation.
        /// </summary>
        void c_OnResultSenderTag(RenviRen.Comm.CommConversation conversation, RenviRen.Comm.CommConversation.CommResult result, object tag)
        {
            if (Type == EngineeringWorkType.CatenaryEarthing)
            {
                // in the case of catenary earthing, once we get Ack back we then complete by turning the catenary back on
                if (result == CommConversation.CommResult.Ack)
                {
                    if (!(bool)simulation.Settings["CATENARYEXPERT"])
                    {
                        Track site = tag as Track;
                        site.CatenaryGroup.Enable();
                    }
                    if (this.completed != null)
                    {
                        completed(this);
                    }
                }
                if (result == CommConversation.CommResult.Indeterminate)
                {
                    //complain again
                    EndCall();
                    return;
                }
            }
            else
            {
                if (result == CommConversation.CommResult.Ack)
                {
                    Active = true;
                    if (this.completed != null)
                    {
                        completed(this);    
                    }
                }
                if (result == CommConversation.CommResult.Indeterminate)
                {
                    // complain again
                    EndCall();
                    return;
                }
            }
        }

        /// <summary>
        /// Restores the backing fields directly. Only Site goes through its setter, resolved from
        /// the saved description.
        /// </summary>
        internal void Load(SimLoadSave.EngWorkData data, Sim simulation)
        {
            active = data.active;
            calling = data.calling;
            complete = data.complete;
            endTime = data.endTime;
            Site = simulation.TrackByDescription(data.site);
            stale = data.stale;
            startTime = data.startTime;
            timeToComplainAboutElectrocution = data.timeToComplainAboutElectrocution;
            timeToEarth = data.timeToEarth;
            type = (EngineeringWorkType)data.type;
            id = data.id;
        }

        /// <summary>
        /// Used for scenario works already underway: it puts the item into its running state
        /// without a request call.
        /// </summary>
        internal void PreStart()
        {
            if (Type == EngineeringWorkType.CatenaryEarthing)
            {
                Active = true;
                // A true result from Earth() means, per the message, that the catenary had not
                // been disabled for this earthing; the work still starts.
                if (Site.CatenaryGroup.Earth())
                {
                     System.Windows.Forms.MessageBox.Show("Scenario Error:  Catenary for track " + Site.Description + " not disabled for earthing already in progress!");
                }
                if (started != null)
                {
                    started(this);
                }
            }
            else
            {
                Active = true;
                Site.PossessionGiven = true;
                if (started != null)
                {
                      started(this);
                }
            }
        }

        /// <summary>
        /// Reattaches the matching result handler by conversation type. Types not listed get no
        /// handler.
        /// </summary>
        internal void ConnectConversation(CommConversation conversation)
        {
            switch (conversation.Type)
            {
                case CommConversation.ConversationType.EngineeringManagerRequestsTrackPossession:
                {
                    conversation.OnResult += new CommConversation.CommConversationResult(c_OnResult);
                    break;
                }
                case CommConversation.ConversationType.EngineeringManagerEndsTrackPossession:
                {
                    conversation.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(c_OnResultSenderTag);
                    break;
                }
                case CommConversation.ConversationType.EngineeringManagerEndsCatenaryEarthing:
                {
                    conversation.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(c_OnResultSenderTag);
                    break;
                }
                case CommConversation.ConversationType.EngineeringManagerRequestsCatenaryEarthing:
                {
                    conversation.OnResult += new CommConversation.CommConversationResult(c_OnResult);
                    break;
                }
                case CommConversation.ConversationType.EngineeringManagerComplains:
                {
                    conversation.OnResult += new CommConversation.CommConversationResult(complainResult);
                    break;
                }
            }
        }

        #endregion
    }
}
