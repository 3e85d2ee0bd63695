/*
 * Simulates a pedestrian who calls a railroad crossing group to ask for it to be opened, then
 * calls again to report being done. Update runs each simulation step. It schedules the first
 * request 10 to 20 seconds after a crossing is known and places due calls. After an allowed
 * request, it schedules the completion call once the crossing is Closed. Result handlers clear
 * Calling and set the next times, so at most one conversation is open at once. ReadyToDie marks
 * the pedestrian for removal by PedestrianManager.
 */
using System;
using System.Collections.Generic;

using Common.Helpers;

using RenviRen.Infrastructure.Crossings;
using RenviRen.Comm;
using RenviRen.Simulation;


namespace RenviRen.GamePlay.Humans
{
    public class Pedestrian : Person
    {
        #region privates
        private RRCrossingGroup crossing;
        private Sim simulation;
        #endregion

        #region publics
        /// <summary>
        /// Set when a call starts and cleared in either result handler; while set, no new call is
        /// placed.
        /// </summary>
        public bool Calling = false;
        public bool InitialCallComplete = false;
        /// <summary>
        /// Set when a request is answered with Wait and cleared by the next occupation change that
        /// shows no train.
        /// </summary>
        bool WaitingOnTrain = false;

        public RRCrossingGroup Crossing
        {
            get { return crossing; }
            set
            {
                // Every assignment subscribes to the new group's OccChange; setting null only
                // clears the field.
                crossing = value;
                if (crossing != null)
                {
                    crossing.OccChange += new RRCrossingGroupOccupationChange(crossing_OccChange);
                }
            }
        }

        void crossing_OccChange(RRCrossingGroup crossingGroup)
        {
            if (WaitingOnTrain)
            {
                if (!crossingGroup.OccupiedByTrain)
                {
                    // Once the train has left, a new request is scheduled 1 to 3 minutes later.
                    this.TimeToCallForRequestCrossingOpen = simulation.FutureMinutes(1, 3);
                    WaitingOnTrain = false;
                }
            }
        }
        #endregion

        /// <summary>
        /// DateTime.MaxValue means no call is scheduled; the strict comparisons in Update never let
        /// MaxValue come due.
        /// </summary>
        private DateTime TimeToCallForRequestCrossingOpen = DateTime.MaxValue;
        private DateTime TimeToCallComplete = DateTime.MaxValue;

        public Pedestrian(string firstName, string lastName): base(firstName, lastName)
        {
            ;
        }
        public bool ReadyToDie { get; private set; }

        internal void Update(Sim simulation)
        {
            // Stored for the call methods and result handlers, which run outside Update.
            this.simulation = simulation;
          
             // Only the first request is scheduled here; later times come from the result handlers
             // and crossing_OccChange.
             if (Crossing != null && TimeToCallForRequestCrossingOpen == DateTime.MaxValue)
            {
                TimeToCallForRequestCrossingOpen = simulation.FutureSeconds(10, 20);
            }
            if (simulation.timer.Now > TimeToCallForRequestCrossingOpen)
            {
                // After an allowed request, InitialCallComplete stops any further request even
                // though a new time was set.
                if (!Calling && !InitialCallComplete)
                {
                    this.CallToRequestOpen();
                }
            }
            if (Crossing != null)
            {
                if (InitialCallComplete && !Calling)
                {
                    // The completion call is scheduled once, after an allowed request, and only
                    // while the group reports Closed.
                    if (Crossing.Status == RRCrossingGroup.RRCrossingMode.Closed && TimeToCallComplete == DateTime.MaxValue)
                    {
                        TimeToCallComplete = simulation.FutureSeconds(10, 20);
                    }
                }
            }
            if (TimeToCallComplete < simulation.timer.Now)
            {
                if (!Calling)
                {
                    CallToComplete();
                }
            }
        }

        private void CallToComplete()
        {
            Calling = true;
            CommConversation conversation = new CommConversation(this,
                CommConversation.ConversationType.PedestrianCrossingComplete, "", "", simulation);
            conversation.macros = new Dictionary<string, string>();
            // THISBOX and CROSSING carry the simulation's box and the crossing's street name into
            // the conversation; the answer arrives in CompleteResult.
            conversation.macros["THISBOX"] = simulation.ThisBox;
            conversation.macros["CROSSING"] = this.Crossing.StreetName;
            conversation.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(CompleteResult);
            conversation.Call(Crossing.Name, CommSystem.Transceivers.RRCRossing, CommSystem.Transceivers.Dispatcher);
        }

        private void CompleteResult(CommConversation conversation, CommConversation.CommResult result, object tag)
        {
            Calling = false;
            // Ack and Indeterminate both end the pedestrian. Any other result leaves
            // TimeToCallComplete in the past, so the next Update calls again.
            if (result == CommConversation.CommResult.Ack)
            {
                ReadyToDie = true;
            }
            else if (result == CommConversation.CommResult.Indeterminate)
            {
                ReadyToDie = true;
            }

        }

        void CallToRequestOpen()
        {
            Calling = true;
            // Same call as CallToComplete but with the crossing request type; the answer arrives
            // in RequestOpenResult.
            CommConversation conversation = new CommConversation(this,
                CommConversation.ConversationType.PedestrianCrossing, "", "", simulation);
            conversation.macros = new Dictionary<string, string>();
            conversation.macros["THISBOX"] = simulation.ThisBox;
            conversation.macros["CROSSING"] = this.Crossing.StreetName;
            conversation.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(RequestOpenResult);
            conversation.Call(Crossing.Name, CommSystem.Transceivers.RRCRossing, CommSystem.Transceivers.Dispatcher);
        }

        /// <summary>
        /// Allow marks the first request as done, Wait waits for the train, Deny ends the
        /// pedestrian, and Indeterminate retries in 10 to 15 seconds.
        /// </summary>
        void RequestOpenResult(CommConversation conversation, CommConversation.CommResult result, object Tag)
        {
            Calling = false;
            if (result == CommConversation.CommResult.Allow)
            {
                InitialCallComplete = true;
                // This new time does not trigger another request, because InitialCallComplete is
                // now set.
                TimeToCallForRequestCrossingOpen = simulation.FutureMinutes(3, 5);
            }
            else if (result == CommConversation.CommResult.Wait)
            {
                TimeToCallForRequestCrossingOpen = DateTime.MaxValue;
                this.WaitingOnTrain = true;
            }
            else if (result == CommConversation.CommResult.Deny)
            {
                TimeToCallForRequestCrossingOpen = DateTime.MaxValue;
                ReadyToDie = true;
            }
            else if (result == CommConversation.CommResult.Indeterminate)
            {
                TimeToCallForRequestCrossingOpen = simulation.FutureSeconds(10, 15);
            }
        }
    }
}
