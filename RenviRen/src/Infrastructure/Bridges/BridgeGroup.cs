/*
 * Drives one group of bridges through a timed opening sequence, one step per Update call. Each
 * tick it first lets every bridge lock or unlock itself, then either claims a due event from the
 * BridgeSchedule or advances the current event's state. Timers are DateTime fields compared with
 * the simulation clock, where DateTime.MaxValue means not armed; a state arms its timer on the
 * first tick and acts once Now passes it. Conversations for request-opening, complaining and
 * completing report back later through result handlers, which move the event on and clear the
 * Calling flag. Save and Load keep the current event by ID together with all timers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using RenviRen.Comm;

namespace RenviRen.Infrastructure.Bridges
{
    [DebuggerDisplay("{Name} ({FriendlyName})")]
    public class BridgeGroup
    {
        /// <summary>
        /// Looks up the name for the simulation's current language in friendlyNames; a language
        /// with no entry gives an empty name rather than an exception.
        /// </summary>
        public String FriendlyName
        {
            get
            {
                String name = String.Empty;
                if (friendlyNames.ContainsKey(Schedule.Simulation.Loc.Language))
                {
                    name = friendlyNames[Schedule.Simulation.Loc.Language];
                }
                return name;
            }
        }
        /// <summary>
        /// Keyed by the values Loc.Language takes; the constructor replaces this empty instance
        /// with the caller's dictionary reference.
        /// </summary>
        private Dictionary<String, String> friendlyNames = new Dictionary<string, string>();
        public String Name
        {
            get;
            set;
        }
        public List<Bridge> Bridges
        {
            get
            {
                return bridges;
            }
        }

        private List<Bridge> bridges = new List<Bridge>();

        /// <summary>
        /// The event this group is working on, or null when idle; OpeningInProgress is just a null
        /// test on it.
        /// </summary>
        private BridgeEvent currentEvent;
        public BridgeEvent CurrentEvent
        {
            get { return currentEvent; }
            // Clearing the event also disarms every timer, so the next event starts with all five
            // at DateTime.MaxValue instead of inheriting old deadlines.
            private set
            {
                currentEvent = value;
                if (value == null)
                {
                    ResetTimes();
                }
            }
        }

        /// <summary>
        /// Supplies the event list, the clock and the simulation services; it is dereferenced by
        /// FriendlyName, Now and Update, so it must be set before they are used.
        /// </summary>
        private BridgeSchedule Schedule;

        public BridgeGroup(String name, Dictionary<String, String> friendlyNames, BridgeSchedule schedule)
        {
            Schedule = schedule;
            this.friendlyNames = friendlyNames;
            Name = name;
            ResetTimes();
        }

        /// <summary>
        /// DateTime.MaxValue is the "not armed" marker: each state handler in Update tests for it
        /// to decide whether to schedule its timer or compare it with Now. Calling is not touched
        /// here.
        /// </summary>
        private void ResetTimes()
        {
            TimeToCallRequestOpening = DateTime.MaxValue;
            TimeToCallComplainWait = DateTime.MaxValue;
            TimeToCallComplete = DateTime.MaxValue;
            TimeToTake = DateTime.MaxValue;
            TimeToReturn = DateTime.MaxValue;
        }

        public void Add(Bridge item)
        {
            bridges.Add(item);
        }

        public void Unload()
        {

        }

        private DateTime Now
        {
            get
            {
                // Simulation time from the simulation's timer; every timer in this class is
                // compared against it.
                return Schedule.Simulation.timer.Now;
            }
        }

        private RenviRen.Simulation.Sim Simulation
        {
            get
            {
                return Schedule.Simulation;
            }
        }

        public bool OpeningInProgress
        {
            get
            {
                return (CurrentEvent != null);
            }
        }

        /// <summary>
        /// Per-state timers; each holds DateTime.MaxValue while unarmed.
        /// </summary>
        public DateTime TimeToCallRequestOpening { get; set; }
        public DateTime TimeToCallComplainWait { get; set; }
        public DateTime TimeToTake { get; set; }
        public DateTime TimeToReturn { get; set; }
        public DateTime TimeToCallComplete { get; set; }

        /// <summary>
        /// True while a conversation started by this group has not reported its result; it keeps
        /// RequestBegin, Complain and CallComplete from placing a second call on later ticks.
        /// </summary>
        private bool Calling { get; set; }

        /// <summary>
        /// Called once per simulation tick. Lock handling runs for every bridge before the event
        /// logic, and at most one state step is taken per call.
        /// </summary>
        public void Update()
        {
            // Unlock wins over lock: a bridge that can unlock is not checked for MustLock in the
            // same tick, but CheckLock runs for every bridge.
            foreach (Bridge bridge in Bridges)
            {
                if (bridge.CanUnLock())
                {
                    bridge.Unlock();
                }
                else
                    if (bridge.MustLock())
                    {
                        bridge.Lock();
                    }
                bridge.CheckLock();
            }
            // While idle, look for an event to claim; the claimed event is first acted on in the
            // next Update call.
            if (!OpeningInProgress)
            {
                BridgeEvent bEvent = null;
                if (CanOpen(out bEvent))
                {
                    CurrentEvent = bEvent;
                }
            }
            else
            {
                switch (this.CurrentEvent.CurrentState)
                {
                    //process event
                    case BridgeEventState.Default:
                        // Default: wait a short delay from FutureMinutes(0.1, 0.5) before asking
                        // for the opening, then hand off to RequestBegin with the timer disarmed.
                        if (TimeToCallRequestOpening == DateTime.MaxValue)
                        {
                            TimeToCallRequestOpening = Simulation.FutureMinutes(0.1, 0.5);
                        }
                        else
                        {
                            if (TimeToCallRequestOpening < Now)
                            {
                                this.CurrentEvent.CurrentState = BridgeEventState.RequestBegin;
                                TimeToCallRequestOpening = DateTime.MaxValue;
                            }
                        }
                        break;
                    case BridgeEventState.RequestBegin:
                        // The call is placed once; the state stays RequestBegin until
                        // BridgeRequestOpenResult changes it.
                        if (!Calling)
                        {
                            Calling = true;
                            CallRequestOpen();
                        }
                        break;
                    case BridgeEventState.InProgress:
                        // The opening lasts until the event's scheduled close time on the
                        // simulation clock.
                        if (this.CurrentEvent.CloseTime < Now)
                        {
                            this.CurrentEvent.CurrentState = BridgeEventState.Complete;
                        }
                        break;
                    case BridgeEventState.Complete:
                        // Complete: bridges are handed back one at a time, one random taken bridge
                        // each time TimeToReturn expires, with the timer rearmed after each
                        // expiry; once AllReturned holds, the event moves to CallComplete.
                        if (TimeToReturn == DateTime.MaxValue)
                        {
                            TimeToReturn = Simulation.FutureMinutes(0.1f, 0.5);
                        }
                        else
                        {
                            if(TimeToReturn < Now)
                            {
                                if(AnyTaken)
                                {
                                    ReturnOne();
                                    if(AllReturned)
                                    {
                                        this.CurrentEvent.CurrentState = BridgeEventState.CallComplete;
                                        TimeToReturn = DateTime.MaxValue;
                                    }
                                }
                                TimeToReturn = Simulation.FutureMinutes(.5, 1);
                            }
                        }
                        break;
                    case BridgeEventState.CallComplete:
                        // CallComplete: one completion call after a short delay; the Calling test
                        // keeps it from repeating while CallCompleteResult is pending, and an Ack
                        // there ends the event.
                        if(TimeToCallComplete == DateTime.MaxValue)
                        {
                            TimeToCallComplete = Simulation.FutureMinutes(0.2f, 0.5);
                        }
                        else
                        {
                            if(TimeToCallComplete < Now && !Calling)
                            {
                                Calling = true;
                                CallComplete();
                            }
                        }
                        break;
                    case BridgeEventState.Cancelled:
                        // Dropping the event resets all timers through the CurrentEvent setter;
                        // the group looks for events again on the next tick.
                        CurrentEvent = null;
                        break;
                    case BridgeEventState.Deferred:
                        // Deferred: the dispatcher asked to wait, so the request is retried after
                        // the longer FutureMinutes(10, 20), using the same timer and hand-off as
                        // Default.
                        if (TimeToCallRequestOpening == DateTime.MaxValue)
                        {
                            TimeToCallRequestOpening = Simulation.FutureMinutes(10, 20);
                        }
                        else
                        {
                            if (TimeToCallRequestOpening < Now)
                            {
                                this.CurrentEvent.CurrentState = BridgeEventState.RequestBegin;
                                TimeToCallRequestOpening = DateTime.MaxValue;
                            }
                        }
                        break;
                    case BridgeEventState.Waiting:
                        // Waiting: the first tick only arms TimeToTake and leaves through this
                        // break, so the complaint check below starts on a later tick.
                        if(TimeToTake == DateTime.MaxValue)
                        {
                            TimeToTake = Simulation.FutureMinutes(1, 2);
                            break;
                        }
                        else
                        {
                            // Each expiry takes one random Given bridge and restarts the complaint
                            // timer; once every bridge is Taken the event moves to InProgress.
                            if(TimeToTake < Now)
                            {
                                if(AnyGiven)
                                {
                                    TakeOne();
                                    TimeToCallComplainWait = Simulation.FutureMinutes(2, 5);
                                    if(AllTaken)
                                    {
                                        this.CurrentEvent.CurrentState = BridgeEventState.InProgress;
                                        TimeToTake = DateTime.MaxValue;
                                        TimeToCallComplainWait = DateTime.MaxValue;
                                    }
                                }
                                TimeToTake = Simulation.FutureMinutes(1, 2);
                            }
                        }
                        // With no bridge left in the Given state nothing can be taken, so a
                        // complaint timer of FutureMinutes(2, 5) runs and, when it expires, the
                        // event moves to Complain. An empty Bridges list also takes this path,
                        // since AnyGiven is then false.
                        if(!AnyGiven)
                        {

                            if (TimeToCallComplainWait == DateTime.MaxValue)
                            {
                                TimeToCallComplainWait = Simulation.FutureMinutes(2, 5);
                            }
                            else
                            {
                                if (TimeToCallComplainWait < Now)
                                {
                                    this.CurrentEvent.CurrentState = BridgeEventState.Complain;
                                    TimeToCallComplainWait = DateTime.MaxValue;
                                }
                            }
                        }
                        break;
                    case BridgeEventState.Complain:
                        // Complain: one complaint call; BridgeComplainResult decides whether to
                        // return to Waiting, cancel or try again.
                        if (!Calling)
                        {
                            Calling = true;
                            CallComplain();
                        }
                        break;
                }
            }
        }

        private void TakeOne()
        {
            // Picks one of the bridges currently Given at the index RandomProvider.Next(bs.Length)
            // returns; the length check avoids indexing an empty array when none is Given.
            Bridge[] bs = Bridges.FindAll(delegate(Bridge b) { return b.LogState == Bridge.LogicalState.Given; }).ToArray();
            if(bs.Length > 0)
                bs[Simulation.RandomProvider.Next(bs.Length)].Take();
        }

        private void ReturnOne()
        {
            // Same as TakeOne, over bridges in the Taken state.
            Bridge[] bs = Bridges.FindAll(delegate(Bridge b) { return b.LogState == Bridge.LogicalState.Taken; }).ToArray();
            if (bs.Length > 0)
                bs[Simulation.RandomProvider.Next(bs.Length)].Return();
        }

        /// <summary>
        /// These scans stop at the first bridge that settles the answer. On an empty Bridges list
        /// AnyGiven and AnyTaken are false, while AllTaken, AllReturned and Given are true.
        /// </summary>
        public bool AnyGiven
        {
            get
            {
                bool anyGiven = false;
                foreach (Bridge b in Bridges)
                {
                    if (b.LogState == Bridge.LogicalState.Given)
                    {
                        anyGiven = true;
                        break;
                    }
                }
                return anyGiven;
            }
        }

        public bool AllTaken
        {
            get
            {
                bool allTaken = true;
                foreach(Bridge b in Bridges)
                {
                    if (b.LogState != Bridge.LogicalState.Taken)
                    {
                        allTaken = false;
                        break;
                    }
                }
                return allTaken;
            }
        }

        public bool AllReturned
        {
            get
            {
                bool allReturned = true;
                foreach(Bridge b in Bridges)
                {
                    // Uses the bridge's IsReturned flag rather than LogState, unlike the other
                    // scans.
                    if(!b.IsReturned)
                    {
                        allReturned = false;
                        break;
                    }
                }
                return allReturned;
            }
        }

        public bool AnyTaken
        {
            get
            {
                bool anyTaken = false;
                foreach (Bridge b in Bridges)
                {
                    if (b.LogState == Bridge.LogicalState.Taken)
                    {
                        anyTaken = true;
                        break;
                    }
                }
                return anyTaken;
            }
        }

        /// <summary>
        /// True only when every bridge is in the Given state.
        /// </summary>
        public bool Given
        {
            get
            {
                bool allGiven = true;
                foreach (Bridge b in Bridges)
                {
                    if (b.LogState != Bridge.LogicalState.Given)
                    {
                        allGiven = false;
                        break;
                    }
                }
                return allGiven;
            }
        }

        /// <summary>
        /// Claims the first event in Schedule.BridgeEvents order whose BridgeGroup equals Name,
        /// whose state is still Default, and whose window contains Now (OpenTime &lt;= Now &lt;
        /// CloseTime). Example: with OpenTime 10:00 and CloseTime 10:30, Now = 10:00 matches and
        /// Now = 10:30 does not. The out value is null when nothing matches or an event is already
        /// in progress.
        /// </summary>
        private bool CanOpen(out BridgeEvent bEvent)
        {
            bEvent = null;
            if (!OpeningInProgress)
            {
                foreach(BridgeEvent be in Schedule.BridgeEvents)
                {
                    if (be.BridgeGroup == this.Name && be.OpenTime <= Now && be.CloseTime > Now && be.CurrentState == BridgeEventState.Default)
                    {
                        bEvent = be;
                        break;
                    }
                }
            }
            return (bEvent != null);
        }

        public override string ToString()
        {
            return Name + " " + FriendlyName;
        }

        internal Serialization.SimLoadSave.BridgeGroupData Save()
        {
            // CurrentEvent is stored by ID; an idle group writes an empty string, which Load
            // passes to BridgeEventWithID.
            Serialization.SimLoadSave.BridgeGroupData output = new Serialization.SimLoadSave.BridgeGroupData();
            output.name = Name;
            output.Calling = Calling;
            if (OpeningInProgress)
            {
                output.CurrentEvent = CurrentEvent.ID;
            }
            else
            {
                output.CurrentEvent = String.Empty;
            }
            output.TimeToCallComplainWait = this.TimeToCallComplainWait;
            output.TimeToCallComplete = this.TimeToCallComplete;
            output.TimeToCallRequestOpening = this.TimeToCallRequestOpening;
            output.TimeToReturn = this.TimeToReturn;
            output.TimeToTake = this.TimeToTake;
            return output;
        }

        internal void Load(Serialization.SimLoadSave.BridgeGroupData data)
        {
            this.Calling = data.Calling;
            // CurrentEvent is restored before the timers: if the lookup yields null, the setter's
            // ResetTimes runs first and the saved timer values then overwrite it.
            this.CurrentEvent = Schedule.BridgeEventWithID(data.CurrentEvent);
            this.TimeToCallComplainWait = data.TimeToCallComplainWait;
            this.TimeToCallComplete = data.TimeToCallComplete;
            this.TimeToCallRequestOpening = data.TimeToCallRequestOpening;
            this.TimeToReturn = data.TimeToReturn;
            this.TimeToTake = data.TimeToTake;

        }

        /// <summary>
        /// Opens a BridgeRequestOpen conversation with THISBOX and BRIDGE macros, passing Name and
        /// the Neighbour and Dispatcher transceivers to Call; the answer arrives later in
        /// BridgeRequestOpenResult.
        /// </summary>
        private void CallRequestOpen()
        {
            CommConversation conv = new CommConversation
                (this,
                CommConversation.ConversationType.BridgeRequestOpen,
                FriendlyName,
                "",
                Simulation
                );
            conv.macros = new Dictionary<string, string>();
            conv.macros.Add("THISBOX", Simulation.ThisBox);
            conv.macros.Add("BRIDGE", FriendlyName);
            conv.OnResult += new CommConversation.CommConversationResult(this.BridgeRequestOpenResult);
            conv.Call(Name, CommSystem.Transceivers.Neighbour, CommSystem.Transceivers.Dispatcher);
        }

        
        /// <summary>
        /// Maps the answer to the next state: Allow to Waiting, Deny to Cancelled, Wait to
        /// Deferred. Indeterminate keeps RequestBegin, so with Calling cleared below, the request
        /// is placed again on the next Update.
        /// </summary>
        private void BridgeRequestOpenResult(CommConversation.CommResult result)
        {
            switch (result)
            {
                case CommConversation.CommResult.Allow:
                    CurrentEvent.CurrentState = BridgeEventState.Waiting;
                    break;
                case CommConversation.CommResult.Deny:
                    CurrentEvent.CurrentState = BridgeEventState.Cancelled;
                    break;
                case CommConversation.CommResult.Indeterminate:
                    TimeToCallRequestOpening = Simulation.FutureMinutes(0.1, 0.2);
                    break;
                case CommConversation.CommResult.Wait:
                    CurrentEvent.CurrentState = BridgeEventState.Deferred;
                    break;
            }
            // Cleared for every result, so the state handlers may place a new call.
            Calling = false;
        }

        /// <summary>
        /// Same conversation setup as CallRequestOpen, of type BridgeComplain, answered in
        /// BridgeComplainResult.
        /// </summary>
        private void CallComplain()
        {
            CommConversation conv = new CommConversation
                (this,
                CommConversation.ConversationType.BridgeComplain,
                FriendlyName,
                "",
                Simulation
                );
            conv.macros = new Dictionary<string, string>();
            conv.macros.Add("THISBOX", Simulation.ThisBox);
            conv.macros.Add("BRIDGE", FriendlyName);
            conv.OnResult += new CommConversation.CommConversationResult(this.BridgeComplainResult);
            conv.Call(Name, CommSystem.Transceivers.Neighbour, CommSystem.Transceivers.Dispatcher);
        }

        /// <summary>
        /// Ack and Wait both return to Waiting with a fresh complaint timer, FutureMinutes(2, 5) or
        /// the longer (10, 15). Indeterminate only rearms the timer and Proceed changes nothing, so
        /// the state stays Complain and the complaint is placed again on the next Update once
        /// Calling is cleared. Abort disarms the timer and cancels the event.
        /// </summary>
        private void BridgeComplainResult(CommConversation.CommResult result)
        {
            switch (result)
            {
                case CommConversation.CommResult.Ack:
                    TimeToCallComplainWait = Simulation.FutureMinutes(2, 5);
                    CurrentEvent.CurrentState = BridgeEventState.Waiting;
                    break;
                case CommConversation.CommResult.Indeterminate:
                    TimeToCallComplainWait = Simulation.FutureMinutes(0.1f, 0.3f);
                    break;
                case CommConversation.CommResult.Wait:
                    TimeToCallComplainWait = Simulation.FutureMinutes(10, 15);
                    CurrentEvent.CurrentState = BridgeEventState.Waiting;
                    break;
                case CommConversation.CommResult.Abort:
                    TimeToCallComplainWait = DateTime.MaxValue;
                    CurrentEvent.CurrentState = BridgeEventState.Cancelled;
                    break;
                case CommConversation.CommResult.Proceed:
                    //don't require anything, stay as is
                    break;
            }

            Calling = false;
        }

        private void CallComplete()
        {
            CommConversation conv = new CommConversation
                (this,
                CommConversation.ConversationType.BridgeComplete,
                FriendlyName,
                "",
                Simulation
                );
            conv.macros = new Dictionary<string, string>();
            conv.macros.Add("THISBOX", Simulation.ThisBox);
            conv.macros.Add("BRIDGE", FriendlyName);
            conv.OnResult += new CommConversation.CommConversationResult(this.CallCompleteResult);
            conv.Call(Name, CommSystem.Transceivers.Neighbour, CommSystem.Transceivers.Dispatcher);
        }

        /// <summary>
        /// Ack marks the event Done and clears CurrentEvent, which resets all timers and frees the
        /// group. Indeterminate sets a new TimeToCallComplete, so the CallComplete handler retries
        /// once Now passes it; any other result leaves the passed timer, and the call repeats on
        /// the next tick.
        /// </summary>
        private void CallCompleteResult(CommConversation.CommResult result)
        {
            switch (result)
            {
                case CommConversation.CommResult.Ack:
                    CurrentEvent.CurrentState = BridgeEventState.Done;
                    CurrentEvent = null;
                    break;
                case CommConversation.CommResult.Indeterminate:
                    TimeToCallComplete = Simulation.FutureMinutes(0.05f, 0.2f);
                    break;
            }

            Calling = false;
        }

        /// <summary>
        /// Hooks a conversation created elsewhere to the result handler for its type, so its answer
        /// still drives this group's state; other conversation types get no handler.
        /// </summary>
        internal void ConnectConversation(CommConversation conversation, String resultType, String callerID)
        {
            if (conversation.Type == CommConversation.ConversationType.BridgeComplete)
            {
                conversation.OnResult += new CommConversation.CommConversationResult(this.CallCompleteResult);
            }
            else
            if (conversation.Type == CommConversation.ConversationType.BridgeComplain)
            {
                conversation.OnResult += new CommConversation.CommConversationResult(this.BridgeComplainResult);
            }
            else
            if (conversation.Type == CommConversation.ConversationType.BridgeRequestOpen)
            {
                conversation.OnResult += new CommConversation.CommConversationResult(this.BridgeRequestOpenResult);
            }
        }
    }
}
