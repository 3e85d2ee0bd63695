/*
 * Routes simulated calls between the player and in-game callers such as trains, tracks, signals,
 * neighbours and the dispatcher. Incoming radio and portable calls wait in the single Incoming
 * queue, which rings through the "telerail" sound. Location calls wait in per-button queues in
 * DynamicIncoming. Outgoing calls become CurrentConversation through ConnectOut or CallTrain. A
 * private SimTimer tick drives ringing, alarm loops, delayed pickup, nudges and auto hang-up from
 * timestamp fields. The constructor loads channel regions from the panel XML, and LoadBits must
 * fill the translation table before Translate or Unload runs.
 */
using System;
using System.Collections.Generic;
using Common.Helpers;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Bridges;
using RenviRen.Serialization;
using RenviRen.Simulation;
using RenviRen.UI.HengeloComm;
using RenviRen.UI.HengeloComm_Gray;
using RenviRen.Vehicles;
using System.Xml;
using RenviRen.GamePlay.WrittenOrders;

namespace RenviRen.Comm
{
    public class CommSystem
    {
        #region Enums
        /// <summary>
        /// Chooses which frequency set FrequencySet returns: Radio gives commChannels and
        /// Portophone gives portoPhoneChannels.
        /// </summary>
        internal enum Medium
        {
            Radio,
            Portophone
        }

        public enum MessageDirection
        {
            Incoming,
            Outgoing,
        }

        /// <summary>
        /// The kind of endpoint a call comes from. IsLocationCall branches on it to pick a location
        /// queue name, and GetFrequency branches on it to pick a radio or portable channel.
        /// </summary>
        public enum Transceivers
        {
            Neighbour,
            Block,
            Track,
            Signal,
            Dispatcher,
            RedCap,
            RRCRossing
        }
        #endregion

        /// <summary>
        /// Channel labels are built as this prefix, a space, then the frequency Value, for example
        /// "TeleRail " followed by the region's value.
        /// </summary>
        public const string TELERAIL_NAME = "TeleRail";
        public const string PORTOPHONE_NAME = "Portofoon";

        #region Events
        public event OnSendItemToNotebook OnSendToNotebook;
        /// <summary>
        /// Passes text on only when OnSendToNotebook has subscribers; with none, the text is
        /// dropped.
        /// </summary>
        internal void ToNoteBook(string text)
        {
            if (OnSendToNotebook != null)
            {
                OnSendToNotebook(text);
            }
        }

        public event CommunicationIncomingMessage onCommunicationIncomingMessage;
        public event CommunicationOutgoingMessage onCommunicationOutgoingMessage;
        public event CommunicationComplete onCommunicationComplete;
        public event CommunicationInterrupted onCommunicationInterrupted;
        public event ButtonRequested buttonRequested;
        public event SpecialButtonRequested specialButtonRequested;
        public event ButtonRequestedWithTag buttonRequestedWithTag;
        public event ConversationBitFloated conversationBitFloated;
        public event TerminateConversation conversationTerminated;
        public event CallPickedUp onCallPickedUp;
        public event IncomingCallsChanged incomingCallsChanged;
        public event CommunicationAnswered onCallAnswered;
        public event DynamicIncomingCallsChanged dynamicIncomingCallsChanged;
        public event CallerCancelsDynamicIncoming onCallerCancelsDynamicIncoming;
        public event CurrentConversationChanged currentConversationChanged;
        #endregion

        /// <summary>
        /// DateTime.MinValue means disarmed. EndConversation and EndOutGoingConversation set it 3
        /// to 5 seconds of simulation time ahead. The tick ends the call through the location form
        /// model once that time passes, but only while an answered dynamic call exists.
        /// </summary>
        public DateTime TimeToAutoKillConversation
        {
            get { return timeToAutoKillConversation; }
            set { timeToAutoKillConversation = value; }
        }

        #region Properties
        /// <summary>
        /// DateTime.MaxValue means disarmed. The tick compares it with DateTime.Now, the wall clock
        /// rather than simulation time, and resets it to MaxValue before hanging up, so it fires
        /// once.
        /// </summary>
        public DateTime TimeToAutoHangUp
        {
            get { return timeToAutoHangUp; }
            set { timeToAutoHangUp = value; }
        }
        
        /// <summary>
        /// Also compared against the wall clock. When it passes, the tick floats a random nudge
        /// line for the current conversation and resets this to MaxValue. DisengageConversation
        /// also disarms it.
        /// </summary>
        public DateTime TimeToNudgeUser
        {
            get { return timeToNudgeUser; }
            set { timeToNudgeUser = value; }
        }

        private DateTime timeToAutoKillConversation = DateTime.MinValue;
        private DateTime timeToAutoHangUp = DateTime.MaxValue;
        private DateTime timeToNudgeUser = DateTime.MaxValue;

        internal const int NUDGE_MIN = 30;
        internal const int NUDGE_MAX = 60;

        /// <summary>
        /// Drives commSystemTimer_OnTick. It is paused and resumed with the simulation timer, so
        /// ringing, pickups and timeouts stop while the game is paused.
        /// </summary>
        SimTimer commSystemTimer;
        /// <summary>
        /// Stays null until Load or the Outgoing setter assigns it. SaveCommQueue accepts a null
        /// queue and saves it as empty.
        /// </summary>
        CommQueue<CommConversation> outgoing;
        /// <summary>
        /// One shared queue for TeleRail and portable calls. Its head is the call that rings, the
        /// call whose alarm loops, and the call that Answer takes.
        /// </summary>
        CommQueue<CommConversation> incoming;
        /// <summary>
        /// One queue per location button ID, created by AddDynamicChannel. The head of each queue,
        /// reached through Peek, is the call the dynamic properties and AnswerDynamic act on.
        /// </summary>
        Dictionary<string, CommQueue<CommConversation>> dynamicIncoming;
        bool callAttemptedAndNotAnswered;

        public CommQueue<CommConversation> Outgoing
        {
            get { return outgoing; }
            set { outgoing = value; }
        }

        public CommQueue<CommConversation> Incoming
        {
            get { return incoming; }
            set { incoming = value; }
        }

        /// <summary>
        /// Returns the length of the "OPERATOR" location queue, or 0 when no such channel was
        /// registered.
        /// </summary>
        public int DEBUG_OperatorCallCount
        {
            get
            {
                int result = 0;
                if (DynamicIncoming.ContainsKey("OPERATOR"))
                {
                    result = DynamicIncoming["OPERATOR"].Count;
                }
                return result;
            }
        }

        public Dictionary<string, CommQueue<CommConversation>> DynamicIncoming
        {
            get { return dynamicIncoming; }
            set { dynamicIncoming = value; }
        }

        /// <summary>
        /// The setter acts only on a real change. Clearing it resets TimeToTryAnswer to MinValue,
        /// so the tick cannot try to pick up a conversation that is gone. Subscribers are notified
        /// after the field changes.
        /// </summary>
        public CommConversation CurrentConversation
        {
            get { return currentConversation; }
            private set
            {
                if (currentConversation != value)
                {
                    currentConversation = value;
                    if (currentConversation == null)
                    {
                        TimeToTryAnswer = DateTime.MinValue;
                    }
                    if (currentConversationChanged != null)
                    {
                        currentConversationChanged();
                    }
                }
            }
        }

        /// <summary>
        /// True for any current conversation, including an outgoing one that is still waiting for
        /// the receiver to pick up.
        /// </summary>
        public bool CallInProgress
        {
            get { return CurrentConversation != null; }
        }

        public bool CallAttemptedAndNotAnswered { get { return callAttemptedAndNotAnswered; } set { callAttemptedAndNotAnswered = value; } }

        /// <summary>
        /// Looks only at the head of each location queue. For example, if one queue holds an
        /// unanswered head followed by an answered call, that queue does not count.
        /// </summary>
        public bool CallInProgressDynamic
        {
            get
            {
                bool result = false;

                foreach (var kvp in DynamicIncoming)
                {
                    if (kvp.Value.Count > 0)
                    {
                        if (kvp.Value.Peek().Answered)
                        {
                            result = true;
                            break;
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// True when some queue head is neither answered nor willing to be picked up.
        /// ReceiverWillPickup is asked with false, the same flag the tick passes when the call is
        /// not using TeleRail.
        /// </summary>
        public bool CallAttemptedButNotAnsweredDynamic
        {
            get
            {
                bool result = false;

                foreach (var kvp in DynamicIncoming)
                {
                    if (kvp.Value.Count > 0)
                    {
                        var conv = kvp.Value.Peek();
                        if (!conv.ReceiverWillPickup(false) && !conv.Answered)
                        {
                            result = true;
                            break;
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// True as soon as any location queue is non-empty, whatever state its calls are in.
        /// </summary>
        public bool HasDynamicCalls
        {
            get
            {
                bool result = false;
                foreach (var kvp in DynamicIncoming)
                {
                    if (kvp.Value.Count > 0)
                    {
                        result = true;
                    }
                }
                return result;
            }
        }
        #endregion

        /// <summary>
        /// Searches only the radio set; a channel with no region gives null.
        /// </summary>
        internal CommFrequency GetFrequencyRegion(int channel)
        {
            if (commChannels.ContainsKey(channel))
            {
                return commChannels[channel];
            }
            return null;
        }

        public int Lit
        {
            get { return 0; }
            set {  }
        }
        public SimTimer Timer
        {
            get { return simulation.timer; }
        }

        /// <summary>
        /// Reports whether the ring sound is playing. The tick checks it so a new ring does not
        /// start over one that is still sounding.
        /// </summary>
        public bool TelerailIsRinging
        {
            get
            {
                return simulation.soundManager.IsPlaying("telerail");
            }
        }

        public bool CPZIsRinging
        {
            get
            {
                return simulation.CPZIsRinging;
            }
        }

        /// <summary>
        /// Taken as the inverse of the RINGONCEEXPERT setting. True makes a waiting call ring again
        /// at intervals; false rings once per new call.
        /// </summary>
        bool ringRepeat = false;
        /// <summary>
        /// The earliest tick time for the next ring. Its default value is DateTime.MinValue, so the
        /// first waiting call rings at once.
        /// </summary>
        DateTime ringTarget;

        internal Simulation.Sim simulation;

        /// <summary>
        /// SortedDictionary keeps channel numbers ascending. NextChannelNumber relies on this to
        /// cycle, and GetFrequencyForTrack relies on it to return the lowest matching channel.
        /// </summary>
        readonly SortedDictionary<int, CommFrequency> commChannels;
        readonly SortedDictionary<int, CommFrequency> portoPhoneChannels;
        /// <summary>
        /// Map a region ID, which is also a location button ID, to its visibility groups. GetButton
        /// uses them to turn a track's group into a button name.
        /// </summary>
        readonly Dictionary<string, List<VisibilityGroup>> localPhoneChannels;
        readonly Dictionary<string, List<VisibilityGroup>> walkiePhoneChannels;

        /// <summary>
        /// Maps text tokens to translated text. LoadBits fills it, and Translate and Unload use it.
        /// </summary>
        Dictionary<string, string> bitTranslations;

        /// <summary>
        /// Starts and subscribes the private timer, hooks the train-removal and pause events,
        /// registers itself as simulation.commSystem, builds the empty collections and then loads
        /// channel regions. Setting the static CommConversation.commSystem means conversations
        /// reach the most recently constructed instance.
        /// </summary>
        public CommSystem(Simulation.Sim simulation)
        {
            this.simulation = simulation;
            ringRepeat = !(bool)simulation.Settings["RINGONCEEXPERT"];

            commSystemTimer = new SimTimer(DateTime.Now, 150, 1d);
            commSystemTimer.OnTick += new SimTimerTick(commSystemTimer_OnTick);
            simulation.OnDeSpawn += simulation_OnDeSpawn;
            simulation.onTrainRemovedFromSimulation += new TrainRemovedFromSimulation(simulation_onTrainRemovedFromSimulation);
            commSystemTimer.Start();

            simulation.timer.onPause += new OnPause(timer_onPause);
            simulation.timer.onResume += new OnResume(timer_onResume);

            simulation.commSystem = this;
            commChannels = new SortedDictionary<int, CommFrequency>();
            portoPhoneChannels = new SortedDictionary<int, CommFrequency>();
            localPhoneChannels = new Dictionary<string, List<VisibilityGroup>>();
            walkiePhoneChannels = new Dictionary<string, List<VisibilityGroup>>();

            Incoming = new CommQueue<CommConversation>(simulation.timer);
            DynamicIncoming = new Dictionary<string, CommQueue<CommConversation>>();

            LoadChannels();

            CommConversation.commSystem = this;
        }

        void simulation_onTrainRemovedFromSimulation(Consist consist)
        {
            KillTrainCall(consist);
        }

        void simulation_OnDeSpawn(Consist consist)
        {
            KillTrainCall(consist);
        }

        /// <summary>
        /// Removes every queued call placed by this consist, from Incoming and from every location
        /// queue. The change events fire only for queues that actually lost a call.
        /// CurrentConversation is not touched.
        /// </summary>
        void KillTrainCall(Consist consist)
        {
            if (RemoveCallFromTrain(consist, Incoming))
            {
                consist.DriverCommunication = false;
                IncomingCallsChanged();
            }

            foreach (var q in DynamicIncoming)
            {
                if (RemoveCallFromTrain(consist, q.Value))
                {
                    consist.DriverCommunication = false;
                    if (dynamicIncomingCallsChanged != null)
                    {
                        dynamicIncomingCallsChanged(q.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the queue in its original order without the consist's calls. For example, [A
        /// from train X, B with no train, C from X] with consist X becomes [B] and returns true.
        /// Calls with no calling train are always kept.
        /// </summary>
        private bool RemoveCallFromTrain(Consist consist, CommQueue<CommConversation> queue)
        {
            var c = false;
            var conversations = queue.ToArray();
            queue.Clear();
            foreach (var conv in conversations)
            {
                if (conv.CallingTrain == null || conv.CallingTrain != consist)
                {
                    queue.Enqueue(conv);
                }
                else
                {
                    c = true;
                }
            }
            return c;
        }

        void timer_onResume(object sender)
        {
            commSystemTimer.Start();
        }

        void timer_onPause(object sender)
        {
            commSystemTimer.Pause();
        }

        /// <summary>
        /// Runs every timer tick. Its steps are: alarm loop on, normal ring, alarm loop off, auto
        /// kill, delayed pickup, nudge, auto hang-up, and nervous reminder sounds for waiting
        /// location calls.
        /// </summary>
        void commSystemTimer_OnTick(object sender, EventArgs e)
        {
            // IsIncomingAlarmRinging guarantees Incoming is non-empty before Peek. The loop starts
            // only if it is not already looping.
            if (IsIncomingAlarmRinging && Incoming.Peek().IsIncomingAlarmCall && !simulation.soundManager.IsLooping("telerailalarm"))
            {
                simulation.soundManager.PlayLoop("telerailalarm");
            }
            // A normal ring needs ringing switched on, no current conversation, a waiting
            // non-alarm head, ringTarget already passed, and the ring sound not already playing.
            if (RingingActive && !CallInProgress && Incoming.Count > 0 && !Incoming.Peek().IsIncomingAlarmCall && ringTarget < commSystemTimer.Now && !TelerailIsRinging)
            {
                simulation.soundManager.Play("telerail");
                if (ringRepeat)
                {
                    // With repeat on, the next ring waits three ring lengths after this one
                    // starts. For example, a 2-second ring means a new ring no earlier than 6
                    // seconds later. With repeat off, MaxValue blocks any further ring until
                    // ringTarget is reset by the next incoming call or by a load.
                    ringTarget = commSystemTimer.Now.AddSeconds(simulation.soundManager.LengthOf("telerail") * 3);
                }
                else
                {
                    ringTarget = DateTime.MaxValue;
                }
            }
            // Stops the alarm loop once no alarm call heads Incoming, for example after it was
            // answered or removed.
            if (!IsIncomingAlarmRinging && simulation.soundManager.IsLooping("telerailalarm"))
            {
                simulation.soundManager.Kill("telerailalarm");
            }
            // Auto kill uses simulation time and MinValue as its off value. It ends the call
            // through the location form model, not through DisengageConversation directly.
            if (simulation.timer.Now > TimeToAutoKillConversation && TimeToAutoKillConversation != DateTime.MinValue && CallInProgress && CallInProgressDynamic)
            {
                simulation.hglLocationForm.model.EndCurrentCall();
            }
            // Completes the delayed pickup that ConnectOut arms. If the receiver still refuses,
            // TimeToTryAnswer stays armed and the check repeats on each tick. Handled is set so
            // the pickup happens only once.
            if (simulation.timer.Now > TimeToTryAnswer && TimeToTryAnswer != DateTime.MinValue && CallInProgress && !CurrentConversation.Handled && CurrentConversation.ReceiverWillPickup(UsingTeleRail))
            {
                TimeToTryAnswer = DateTime.MinValue;
                CurrentConversation.Handled = true;
                CurrentConversation.Pickup();
                if (onCallPickedUp != null)
                {
                    onCallPickedUp();
                }
            }
            // FloatNudge ignores a null conversation, so a nudge that expires after the call has
            // ended does nothing.
            if (TimeToNudgeUser < DateTime.Now)
            {
                FloatNudge(CurrentConversation);
                TimeToNudgeUser = DateTime.MaxValue;
            }
            // Disarmed before acting so it fires once. Both branches terminate and disengage the
            // call. The dynamic branch also ends the call through the location form model.
            if (TimeToAutoHangUp < DateTime.Now)
            {
                TimeToAutoHangUp = DateTime.MaxValue;
                if (CallInProgress && !CallInProgressDynamic)
                {
                    CurrentConversation.Terminate();
                    DisengageConversation();
                }
                else if (CallInProgressDynamic)
                {
                    CurrentConversation.Terminate();
                    DisengageConversation();
                    simulation.hglLocationForm.model.EndCurrentCall();
                }
            }

            // A queue with a waiting incoming non-walkie call plays a nervous sound once 120 to
            // 299 seconds have passed since its LastActive. UpdateTime then restarts the wait. The
            // random delay is drawn again on every tick, so the actual wait varies within that
            // range.
            foreach (var commQueue in DynamicIncoming)
            {
                var queue = commQueue.Value;
                if (QueueContainsCallingInNonWalkie(queue))
                {
                    if (queue.LastActive.AddSeconds(simulation.RandomProvider.Next(120, 300)) < simulation.timer.Now)
                    {
                        queue.UpdateTime();
                        if (!CPZSilenced)
                        {
                            simulation.soundManager.Play(simulation.GetRandomCPZSound(Simulation.Sim.CPZSound.Nervous));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mutes the random location-call sounds played from Connect and the tick. AnswerDynamic
        /// clears the mute when AutoSilencedCPZ says it was set automatically.
        /// </summary>
        public bool CPZSilenced { get; set; }

        internal bool IsIncomingAlarmRinging
        {
            get
            {
                bool result = false;
                if (Incoming.Count > 0 && Incoming.Peek().IsIncomingAlarmCall)
                {
                    result = true;
                }
                return result;
            }
        }

        /// <summary>
        /// True when the queue holds any call that is incoming (not CallingOut) and not made by
        /// walkie-talkie.
        /// </summary>
        private bool QueueContainsCallingInNonWalkie(CommQueue<CommConversation> q)
        {
            return q.Contains(cc => !cc.CallingOut && !cc.UsingWalkie);
        }

        /// <summary>
        /// Works only when no conversation is current and a call is waiting. The call is dequeued,
        /// so it leaves Incoming, unlike AnswerDynamic, which keeps its call queued.
        /// </summary>
        public bool Answer()
        {
            bool answered = false;
            if (!CallInProgress && Incoming.Count > 0)
            {
                // When ringing was switched off automatically, pressing and releasing UIT on the
                // comm form model turns it back on before the call is taken. The flag is then
                // cleared.
                if (AutoSilencedTelerail && !RingingActive)
                {
                    simulation.hglCommForm.model.Press("UIT");
                    simulation.hglCommForm.model.Release("UIT");
                    AutoSilencedTelerail = false;
                }
                CurrentConversation = Incoming.Dequeue();
                CurrentConversation.Handled = true;
                CurrentConversation.Pickup();
                IncomingCallsChanged();
                answered = true;
                if (onCallAnswered != null)
                {
                    onCallAnswered();
                }
            }
            return answered;
        }

        /// <summary>
        /// Answers the head of the named location queue. The head is only peeked, so it stays at
        /// the front while in progress, where the dynamic properties and CancelLocationCall see it.
        /// Returns false if a conversation is already current, the name is unknown, or its queue is
        /// empty.
        /// </summary>
        public bool AnswerDynamic(string p)
        {
            bool answered = false;
            if (!CallInProgress && DynamicIncoming.ContainsKey(p) && DynamicIncoming[p].Count > 0)
            {
                // Undoes an automatic CPZ mute by pressing SILENCE on the location form, then
                // clears the flag.
                if (AutoSilencedCPZ && CPZSilenced)
                {
                    simulation.hglLocationForm.Press("SILENCE", false, "");
                    AutoSilencedCPZ = false;
                }
                CurrentConversation = DynamicIncoming[p].Peek();
                CurrentConversation.IsLocationCall = true;
                CurrentConversation.Pickup();
                answered = true;
                if (dynamicIncomingCallsChanged != null)
                {
                    dynamicIncomingCallsChanged(p);
                }
            }
            return answered;
        }

        /// <summary>
        /// Does nothing when no conversation is current. Clearing CurrentConversation also disarms
        /// TimeToTryAnswer through the setter. TimeToAutoHangUp is left as it is.
        /// </summary>
        public void DisengageConversation()
        {
            if (CallInProgress)
            {
                CurrentConversation = null;
                simulation.transForm.ClearButtons();
                TimeToAutoKillConversation = DateTime.MinValue;
                TimeToNudgeUser = DateTime.MaxValue;
            }
        }

        private bool Contains(int freq, Medium medium)
        {
            return FrequencySet(medium).ContainsKey(freq);
        }

        /// <summary>
        /// An unknown medium gets a fresh empty set, so Contains returns false and no frequency is
        /// found.
        /// </summary>
        private SortedDictionary<int, CommFrequency> FrequencySet(Medium medium)
        {
            switch (medium)
            {
                case Medium.Radio:
                    return commChannels;
                case Medium.Portophone:
                    return portoPhoneChannels;
                default:
                    return new SortedDictionary<int, CommFrequency>();
            }
        }

        /// <summary>
        /// Routes a new incoming conversation. A called train without a driver is dropped. Location
        /// calls go to their named queue, train calls to OPERATOR, and everything else to Incoming
        /// on the matching radio or portable frequency. A frequency that matches no region, for
        /// example 0 from a Neighbour, leaves the call unqueued.
        /// </summary>
        public void Connect(string fromName, Transceivers from, CommConversation conversation)
        {
            var continuing = false;


            continuing = true;

            if (conversation.CalledTrain != null)
            {
                var ct = conversation.CalledTrain;
                // Returns before any queueing or sound, so no part of the system sees the call.
                if (!ct.HasDriver) return;
            }

            string name;
            if (IsLocationCall(conversation, fromName, from, out name))
            {
                // A name with no registered channel is not queued, but the event below still fires
                // with that name and the sound still plays.
                if (ContainsDynamicChannel(name))
                {
                    DynamicIncoming[name].EnqueueRecordTime(conversation);
                }

                if (dynamicIncomingCallsChanged != null)
                {
                    dynamicIncomingCallsChanged(name);
                }

                if (conversation.UsingWalkie)
                {
                    if (!CPZSilenced) simulation.soundManager.Play(simulation.GetRandomCPZSound(Simulation.Sim.CPZSound.WalkieTalkie));
                }
                else
                {
                    if (!CPZSilenced) simulation.soundManager.Play(simulation.GetRandomCPZSound(Simulation.Sim.CPZSound.Normal));
                }
            }
            else
            {
                if (continuing && conversation.CallingTrain != null)
                {
                    // If no OPERATOR channel exists, name keeps the value IsLocationCall set, and
                    // the call is not queued.
                    if (ContainsDynamicChannel("OPERATOR"))
                    {
                        name = "OPERATOR";
                        DynamicIncoming["OPERATOR"].EnqueueRecordTime(conversation);
                    }

                    if (dynamicIncomingCallsChanged != null)
                    {
                        dynamicIncomingCallsChanged(name);
                    }

                    if (!CPZSilenced) simulation.soundManager.Play(simulation.GetRandomCPZSound(Simulation.Sim.CPZSound.Normal));
                }
                else
                {
                    // Radio is the default. A portable call switches the medium and its label to
                    // PORTOPHONE_NAME. The frequency Value is appended after a space once a region
                    // is found.
                    var medium = Medium.Radio;
                    conversation.Channel = TELERAIL_NAME;
                    if (conversation.UsingPortoPhone)
                    {
                        medium = Medium.Portophone;
                        conversation.Channel = PORTOPHONE_NAME;
                    }
                    // GetFrequency returns 0 for Neighbour, Block and unmatched tracks, so those
                    // calls are queued only if some region really uses channel 0.
                    var frequency = GetFrequency(fromName, from, medium);
                    // Check TeleRail
                    if (Contains(frequency, medium))
                    {
                        conversation.Frequency = FrequencySet(medium)[frequency];
                        conversation.Channel += " " + conversation.Frequency.Value;
                        if (conversation.IsIncomingAlarmCall)
                        {
                            // PriorityEnqueue puts the alarm ahead of ordinary calls, so it
                            // becomes the head the tick loops the alarm sound for. The frequency's
                            // tracks are marked SendingAlarm.
                            Incoming.PriorityEnqueue(conversation);
                            simulation.SetGroupState(conversation.Frequency.Tracks, VisibilityGroup.GroupState.SendingAlarm);
                        }
                        else
                        {
                            Incoming.Enqueue(conversation);
                            // In ring-once mode, each new call resets ringTarget to MinValue so
                            // that call rings once on the next eligible tick.
                            if (!ringRepeat)
                            {
                                ringTarget = DateTime.MinValue;
                            }
                        }
                        IncomingCallsChanged();
                    }
                }
            }
        }

        /// <summary>
        /// The checks run in a fixed order. Switch-thrown and engineering-manager types go to
        /// "BASA", and a shunt movement with a ShuntRadioType goes to that type; only then does the
        /// transceiver kind decide. A non-walkie Dispatcher is caught by the Neighbour/Dispatcher
        /// branch, so the later Dispatcher branch only ever sees walkie calls.
        /// </summary>
        private bool IsLocationCall(CommConversation conversation, string fromName, Transceivers from, out string name)
        {
            var result = false;
            name = "";
            if(conversation.Type == CommConversation.ConversationType.WorkerRequestsSwitchThrown)
            {
                name = "BASA";
                return true;
            }
            if (conversation.Type == CommConversation.ConversationType.EngineeringManagerComplains ||
                conversation.Type == CommConversation.ConversationType.EngineeringManagerEndsCatenaryEarthing ||
                conversation.Type == CommConversation.ConversationType.EngineeringManagerEndsTrackPossession ||
                conversation.Type == CommConversation.ConversationType.EngineeringManagerRequestsCatenaryEarthing ||
                conversation.Type == CommConversation.ConversationType.EngineeringManagerRequestsTrackPossession)
            {
                name = "BASA";
                return true;
            }
            if (conversation.CallingTrain != null && conversation.CallingTrain.IsShuntMovement
                && !string.IsNullOrEmpty(conversation.CallingTrain.ShuntRadioType))
            {
                name = conversation.CallingTrain.ShuntRadioType;
                return true;
            }

            // The sender's name is upper-cased to form the button name, so "east" becomes "EAST".
            if ((from == Transceivers.Neighbour || from == Transceivers.Dispatcher) && !conversation.UsingWalkie)
            {
                name = fromName.ToUpper();
                result = true;
            }
            else if (from == Transceivers.Track)
            {
                // Local and walkie track calls map the track's visibility group to the first
                // region containing it. If there is no match, the result stays false.
                if (conversation.UsingLocal)
                {
                    var track = simulation.TrackByDescription(fromName);
                    if (track != null)
                    {
                        var str = GetButton(localPhoneChannels, track.VisibilityGroup);
                        if (!string.IsNullOrEmpty(str))
                        {
                            name = str;
                            result = true;
                        }
                    }
                }
                else if (conversation.UsingWalkie)
                {
                    var track = simulation.TrackByDescription(fromName);
                    if (track != null)
                    {
                        var str = GetButton(walkiePhoneChannels, track.VisibilityGroup);
                        if (!string.IsNullOrEmpty(str))
                        {
                            name = str;
                            result = true;
                        }
                    }
                }
            }
            else if (from == Transceivers.Signal)
            {
                // A walkie call from a signal uses the signal's start track. If the resulting name
                // is not a registered location channel, including the empty name left when no
                // region matched, it falls back to OPERATOR.
                if (conversation.UsingWalkie)
                {
                    var signal = simulation.SignalByName(fromName);
                    if (signal != null)
                    {
                        var track = signal.StartTrack;
                        if (track != null)
                        {
                            var str = GetButton(walkiePhoneChannels, track.VisibilityGroup);
                            if (!string.IsNullOrEmpty(str))
                            {
                                name = str;
                                result = true;
                            }

                            if (!DynamicIncoming.ContainsKey(name))
                            {
                                name = "OPERATOR";
                                result = true;
                            }
                        }
                    }
                }
            }
            else if (from == Transceivers.Dispatcher)
            {
                // Picks the first track with a platform whose station equals fromName. The result
                // is true even when GetButton finds no region and returns the empty string.
                if (conversation.UsingWalkie)
                {
                    foreach (Track track in simulation.tracks)
                    {
                        if (track.HasPlatform && track.Platform.Station.Equals(fromName))
                        {
                            name = GetButton(walkiePhoneChannels, track.VisibilityGroup);
                            result = true;
                            break;
                        }
                    }
                }
            }
            else if (from == Transceivers.RedCap)
            {
                if (conversation.UsingWalkie)
                {
                    // Builds the name as "RC_" plus the sender upper-cased; IsRedCap recognises
                    // buttons by that prefix.
                    name = "RC_" + fromName.ToUpperInvariant();
                    result = true;
                }
            }
            else if (from == Transceivers.RRCRossing)
            {
                // Crossing calls always count as location calls and use the sender name unchanged.
                name = fromName;
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Returns the first region, in dictionary enumeration order, whose group list contains the
        /// group, or the empty string when none does.
        /// </summary>
        private string GetButton(Dictionary<string, List<VisibilityGroup>> channels, VisibilityGroup group)
        {
            string result = "";
            foreach (var kvp in channels)
            {
                if (kvp.Value.Contains(group))
                {
                    result = kvp.Key;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Track and Signal senders look up the region holding their track. Dispatcher always gets
        /// 97 whatever the medium. Neighbour, Block and the other kinds stay at 0.
        /// </summary>
        private int GetFrequency(string name, Transceivers sender, Medium medium)
        {
            int result = 0;
            switch (sender)
            {
                case Transceivers.Track:
                    result = GetFrequencyForTrack(name, FrequencySet(medium));
                    break;
                case Transceivers.Signal:
                    result = GetFrequencyForTrack(GetTrackForSignal(name), FrequencySet(medium));
                    break;
                case Transceivers.Dispatcher:
                    result = 97;
                    break;
                case Transceivers.Neighbour:
                    break;
                case Transceivers.Block:
                    break;
            }
            return result;
        }

        /// <summary>
        /// An unknown signal gives an empty description, and GetFrequencyForTrack then returns 0
        /// unless a track has that description.
        /// </summary>
        private string GetTrackForSignal(string name)
        {
            string result = string.Empty;
            Signal signal = simulation.SignalByName(name);
            if (signal != null)
            {
                result = signal.StartTrack.Description;
            }
            return result;
        }

        /// <summary>
        /// Returns the lowest channel number whose region contains the track, since the dictionary
        /// is sorted. It returns 0 if the track is not found or no region holds it.
        /// </summary>
        private int GetFrequencyForTrack(string name, SortedDictionary<int, CommFrequency> channels)
        {
            var result = 0;
            var track = simulation.TrackByDescription(name);
            foreach (var kvp in channels)
            {
                if (track != null)
                {
                    if (kvp.Value.Contains(track))
                    {
                        result = kvp.Key;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Set by ConnectOut and passed to ReceiverWillPickup in the tick's delayed-pickup check.
        /// </summary>
        bool UsingTeleRail { get; set; }
        /// <summary>
        /// MinValue means no pickup is pending. ConnectOut arms it, and clearing
        /// CurrentConversation disarms it.
        /// </summary>
        DateTime TimeToTryAnswer { get { return timeToTryAnswer; } set { timeToTryAnswer = value; } }
        DateTime timeToTryAnswer = DateTime.MinValue;
        bool ringingActive = true;
        /// <summary>
        /// Matched as prefixes by ReservedChannelName, so "ENDPOINT" and "CALL_2" are reserved as
        /// well as "END" and "CALL".
        /// </summary>
        string[] RESERVED_LOCATION_NAMES = new string[] { "CALL", "END", "SILENCE", "UNUSED" };

        /// <summary>
        /// Makes the conversation current and arms the tick's pickup attempt after a random delay:
        /// 2000 to 4000 milliseconds for TeleRail, 0 to 50 otherwise.
        /// </summary>
        internal void ConnectOut(string name, Transceivers from, CommConversation conversation, bool usingTelerail)
        {
            CurrentConversation = conversation;
            UsingTeleRail = usingTelerail;
            if (UsingTeleRail)
            {
                TimeToTryAnswer = simulation.FutureMilliseconds(2000, 4000);
            }
            else
            {
                TimeToTryAnswer = simulation.FutureMilliseconds(0, 50);
            }
        }

        /// <summary>
        /// Only radio frequencies are accepted, and an unknown one is ignored. Unlike ConnectOut,
        /// the broadcast is picked up at once with no delay.
        /// </summary>
        internal void Broadcast(int frequency, Transceivers from, CommConversation conversation)
        {
            if (Contains(frequency, Medium.Radio))
            {
                conversation.Frequency = commChannels[frequency];
                conversation.Channel = "TeleRail " + conversation.Frequency.Value;
                CurrentConversation = conversation;
                CurrentConversation.Handled = true;
                CurrentConversation.Pickup();
            }
        }

        /// <summary>
        /// Notifies subscribers, then arms the auto kill 3 to 5 seconds of simulation time ahead.
        /// The conversation stays current until the tick or a hang-up clears it.
        /// </summary>
        public void EndConversation(CommConversation conversation)
        {

            if (conversationTerminated != null)
            {
                conversationTerminated(conversation);
            }
            TimeToAutoKillConversation = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(3, 6));
        }

        /// <summary>
        /// Uses the first languageset whose id matches Language. Each child except significant
        /// whitespace and comments is added under its name attribute. An unknown language gives an
        /// empty dictionary, so every Translate call returns the not-found marker. Duplicate names
        /// make Dictionary.Add throw.
        /// </summary>
        public static Dictionary<string, string> GetCommunicationDictionary(string Language, XmlDataDocument communicationStrings)
        {
            Dictionary<string, string> translations = new Dictionary<string, string>();
            XmlNodeList languageSetList = communicationStrings.GetElementsByTagName("languageset");
            XmlNode languageSet = null;
            foreach (XmlNode set in languageSetList)
            {
                if (set.Attributes["id"].Value == Language)
                {
                    languageSet = set;
                    break;
                }
            }
            if (languageSet != null)
            {
                foreach (XmlNode l in languageSet.ChildNodes)
                {
                    if (!(l is XmlSignificantWhitespace || l is XmlComment))
                    {
                        translations.Add(l.Attributes["name"].Value, l.InnerText);
                    }
                }
            }
            return translations;
        }

        /// <summary>
        /// Same steps as EndConversation: notify subscribers, then arm the auto kill 3 to 5 seconds
        /// ahead.
        /// </summary>
        internal void EndOutGoingConversation(CommConversation commConversation)
        {
            if (conversationTerminated != null)
            {
                conversationTerminated(commConversation);
            }
            TimeToAutoKillConversation = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(3, 6));
        }

        /// <summary>
        /// Sets or overwrites macro replace[0] with replace[1] before the translated text is
        /// expanded. replace needs at least two entries. Nothing happens when
        /// buttonRequestedWithTag has no subscribers.
        /// </summary>
        internal void RequestMacroButton(string buttonID, string[] replace, int nextState, CommConversation commConversation, object Tag)
        {
            if (buttonRequestedWithTag != null)
            {
                if (commConversation.macros.ContainsKey(replace[0]))
                {
                    commConversation.macros.Remove(replace[0]);
                }
                commConversation.macros.Add(replace[0], replace[1]);
                buttonRequestedWithTag(null, StringHelper.MacroReplace(Translate(buttonID), commConversation.macros), nextState, commConversation, Tag);
            }
        }

        /// <summary>
        /// Translates the button token and expands the conversation's macros. Nothing happens
        /// without subscribers, and the sender argument is always null.
        /// </summary>
        public void RequestButton(string buttonID, int nextState, CommConversation conversation)
        {
            if (buttonRequested != null)
            {
                buttonRequested(null, StringHelper.MacroReplace(Translate(buttonID), conversation.macros), nextState, conversation);
            }
        }

        /// <summary>
        /// Same as RequestButton, but goes to specialButtonRequested and also passes numTextItems
        /// on.
        /// </summary>
        internal void RequestSpecialButton(string buttonID, int nextState, CommConversation conversation, int numTextItems)
        {
            if (specialButtonRequested != null)
            {
                specialButtonRequested(null, StringHelper.MacroReplace(Translate(buttonID), conversation.macros), nextState, conversation, numTextItems);
            }
        }

        /// <summary>
        /// The label is a random CANCEL text, passed on without macro expansion.
        /// </summary>
        public void RequestCancelButton(int nextState, CommConversation conversation)
        {
            if (buttonRequested != null)
            {
                buttonRequested(null, RandomCancelButton(), nextState, conversation);
            }
        }

        internal void CancelCallFromTrain(Consist consist)
        {
            KillTrainCall(consist);
        }

        private void IncomingCallsChanged()
        {
            if (incomingCallsChanged != null)
            {
                incomingCallsChanged();
            }
        }

        internal void OnCommunicationComplete(CommConversation commConversation)
        {
            if (onCommunicationComplete != null)
            {
                onCommunicationComplete(commConversation);
            }
        }

        internal void OnCommunicationInterrupted(CommConversation commConversation)
        {
            if (onCommunicationInterrupted != null)
            {
                onCommunicationInterrupted(commConversation);
            }
        }

        internal void OnCommunicationOutgoingMessage(CommConversation commConversation, string channel, string sender, string message)
        {
            if(onCommunicationOutgoingMessage != null)
            {
                onCommunicationOutgoingMessage(commConversation, channel, sender, message);
            }
        }

        /// <summary>
        /// True for any non-empty queue under that name, whether its head is answered, outgoing or
        /// waiting.
        /// </summary>
        internal bool IsCalling(string endpointName)
        {
            bool result = false;
            if (dynamicIncoming.ContainsKey(endpointName) && dynamicIncoming[endpointName].Count > 0)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Checks only the head of each location queue for a call placed by the player.
        /// </summary>
        public bool HasOutgoingDynamicCalls
        {
            get
            {
                bool result = false;
                foreach (var kvp in DynamicIncoming)
                {
                    if (kvp.Value.Count > 0)
                    {
                        if (kvp.Value.Peek().CallingOut)
                        {
                            result = true;
                            break;
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Cycles through radio channels in ascending order. With keys [3, 5, 9]: 5 gives 9, 9
        /// wraps to 3, and an unknown 4 reaches the last index and also gives 3. No channels gives
        /// 0.
        /// </summary>
        public int NextChannelNumber(int current)
        {
            var keys = new int[commChannels.Keys.Count];
            commChannels.Keys.CopyTo(keys, 0);
            var result = 0;
            for (int c = 0; c < keys.Length; c++)
            {
                if (current == keys[c] && c < keys.Length - 1)
                {
                    result = keys[c + 1];
                    break;
                }
                else if (c == keys.Length - 1)
                {
                    result = keys[0];
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Reserved names are skipped silently. Adding the same name twice throws from
        /// Dictionary.Add.
        /// </summary>
        internal void AddDynamicChannel(string p)
        {
            if (!ReservedChannelName(p))
            {
                DynamicIncoming.Add(p, new CommQueue<CommConversation>(simulation.timer));
            }
        }

        internal bool ReservedChannelName(string p)
        {
            var result = false;
            foreach (var name in RESERVED_LOCATION_NAMES)
            {
                if (p.StartsWith(name))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        internal bool ContainsDynamicChannel(string p)
        {
            return DynamicIncoming.ContainsKey(p);
        }

        public bool RingingActive
        {
            get { return ringingActive; }
            set { ringingActive = value; }
        }

        internal void ToggleRinging()
        {
            RingingActive = !RingingActive;
        }

        /// <summary>
        /// Record that ringing or CPZ sound was switched off automatically. Answer and
        /// AnswerDynamic switch it back on and clear the flag.
        /// </summary>
        public bool AutoSilencedTelerail { get; set; }
        public bool AutoSilencedCPZ { get; set; }

        /// <summary>
        /// Returns trains whose last occupied track's visibility group belongs to the walkie
        /// region. An unknown region gives an empty list. The consist list is snapshotted with
        /// ToArray before looping.
        /// </summary>
        internal List<Consist> GetWalkieTalkieTrains(string commRegion)
        {
            var trains = new List<Consist>();
            if (walkiePhoneChannels.ContainsKey(commRegion))
            {
                foreach (var consist in simulation.consistList.ToArray())
                {
                    if (walkiePhoneChannels[commRegion].Contains(consist.On.Last.VisibilityGroup))
                    {
                        trains.Add(consist);
                    }
                }
            }
            return trains;
        }

        /// <summary>
        /// True only for IDs of walkie regions loaded from the panel XML.
        /// </summary>
        public bool IsPortoButton(string id)
        {
            return !string.IsNullOrEmpty(id) && walkiePhoneChannels.ContainsKey(id);
        }

        internal bool IsLocalButton(string id)
        {
            return !string.IsNullOrEmpty(id) && localPhoneChannels.ContainsKey(id);
        }

        internal bool IsRedCap(LocationButton button)
        {
            bool result = false;
            if (!string.IsNullOrEmpty(button.ID) && button.ID.StartsWith("RC_"))
            {
                result = true;
            }
            return result;
        }

        internal bool IsAIDispatcher(string p)
        {
            return !string.IsNullOrEmpty(p) && simulation.Neighbours.Exists(a => a.ID == p);
        }

        /// <summary>
        /// Tests for a track described "SPAWN_{id}_0", so id "EAST" looks for "SPAWN_EAST_0"; the
        /// found track is handed back through spawnTrack.
        /// </summary>
        public bool IsNeighbourButton(string id, out Track spawnTrack)
        {
            spawnTrack = simulation.TrackByDescription(string.Format("SPAWN_{0}_0", id));
            return spawnTrack != null;
        }

        /// <summary>
        /// A prefix test only; id must not be null.
        /// </summary>
        public bool IsNetworkStack(string id)
        {
            return id.StartsWith("NS");
        }

        public List<VisibilityGroup> PortoCommRegion(string id)
        {
            return walkiePhoneChannels.ContainsKey(id) ? walkiePhoneChannels[id] : new List<VisibilityGroup>();
        }

        /// <summary>
        /// Builds a DispatcherCallsTrain conversation and subscribes its results. With TeleRail it
        /// becomes current through ConnectOut and waits for pickup. Otherwise it is queued as an
        /// outgoing call on the button's location queue, which must already exist. With no button
        /// and no TeleRail, it is returned without being queued.
        /// </summary>
        internal CommConversation CallTrain(Consist consist, LocationButton button, bool usingTelerail, int channel)
        {
            var conv = new CommConversation(this, CommConversation.ConversationType.DispatcherCallsTrain,
                consist.ID, "Channel", simulation);
            conv.HasPickupConditions = true;
            conv.CalledTrain = consist;
            conv.ID = consist.ID;
            if (conv.CalledTrain != null)
            {
                conv.SetMacro("THISBOX", simulation.ThisBox);
                conv.SetMacro("TRAIN", consist.ID);
                conv.SetMacro("TRACK", consist.On.Last.FriendlyName);
            }
            // Subscribed before connecting, so any result from the train already reaches
            // calledTrainResult.
            ConnectTrainCallResult(conv);
            if (Contains(channel, Medium.Radio))
            {
                conv.Frequency = FrequencySet(Medium.Radio)[channel];
            }
            if (usingTelerail)
            {
                conv.Channel = TELERAIL_NAME + " " + conv.Frequency.Value;
                ConnectOut(consist.ID, Transceivers.Dispatcher, conv, usingTelerail);
            }
            else
            {
                if (button != null)
                {
                    conv.CallingOut = true;
                    conv.CacheCallOut(button.ID, Transceivers.Dispatcher, Transceivers.Track);
                    DynamicIncoming[button.ID].Enqueue(conv);
                }
            }
            return conv;
        }

        internal void ConnectTrainCallResult(CommConversation conversation)
        {
            conversation.OnResultSenderTag += calledTrainResult;
        }

        /// <summary>
        /// Applies the called train's answer. Resume clears the independent alarm stop and allows
        /// the train to proceed. Wait sets that stop. WOCrossing hands the prepared crossing groups
        /// over. Ack turns PreparedOrders into CurrentOrders and applies them.
        /// </summary>
        void calledTrainResult(CommConversation conversation, CommConversation.CommResult result, object tag)
        {
            if (result == CommConversation.CommResult.Resume)
            {
                conversation.CalledTrain.IndependentAlarmStop = false;
                conversation.CalledTrain.CurrentAlarmState = AlarmState.CanProceedAfterAlarm;
            }
            else if (result == CommConversation.CommResult.Wait)
            {
                conversation.CalledTrain.IndependentAlarmStop = true;
            }
            else if (result == CommConversation.CommResult.WOCrossing)
            {
                // Collects the group of every written crossing order in the conversation before
                // HandOverWOCrossings runs.
                foreach (RRCrossingWrittenOrder.RRCGroupWO pwo in conversation.WOCrossings)
                {
                    conversation.CalledTrain.WOCrossingsPrepared.Add(pwo.group);
                }
                conversation.CalledTrain.HandOverWOCrossings();
            }
            else if (result == CommConversation.CommResult.Ack)
            {
                var consist = conversation.CalledTrain;
                // A new MovementOrderList is built from PreparedOrders before PreparedOrders is
                // cleared and UpdateOrders is called.
                consist.CurrentOrders = new MovementOrders.MovementOrderList(consist.PreparedOrders);
                consist.PreparedOrders.Clear();
                consist.UpdateOrders();
            }
        }

        /// <summary>
        /// False for propelled vehicles or a shunt driver, true otherwise.
        /// </summary>
        internal static bool TrainUsesTeleRail(Consist train)
        {
            bool result = true;
            if (train.Vehicles.IsPropelled)
            {
                result = false;
            }
            if (train.DriverType == Drivers.Driver.Type.Shunt)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// True for propelled vehicles, a shunt driver, a shunt movement, or an ID outside 1 to
        /// 999999. This is not the inverse of TrainUsesTeleRail: a shunt movement with ID "1234",
        /// not propelled and without a shunt driver, gets true from both.
        /// </summary>
        internal static bool TrainUsesWalkieTalkie(Consist train)
        {
            var result = false;
            if (train.Vehicles.IsPropelled)
            {
                result = true;
            }
            if (train.DriverType == Drivers.Driver.Type.Shunt)
            {
                result = true;
            }
            if (train.IsShuntMovement)
            {
                result = true;
            }
            if (!IsValidTrainID(train.ID))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// TryParse failure leaves 0, which is invalid. For example, "12a" and "1000000" are
        /// invalid and "007" is valid.
        /// </summary>
        private static bool IsValidTrainID(string ID)
        {
            bool result = false;
            int i;
            int.TryParse(ID, out i);
            if (i > 0 && i <= 999999)
            {
                result = true;
            }
            return result;
        }

        private string RandomCancelButton()
        {
            return RandomCommunicationString("CANCEL");
        }

        private string RandomNudgeButton()
        {
            return RandomCommunicationString("NUDGE");
        }

        private string RandomObstacle()
        {
            return RandomCommunicationString("OBSTACLE");
        }

        /// <summary>
        /// Reads the number of variants from token NUM_&lt;name&gt;. A missing or non-numeric value
        /// makes Convert throw, the exception is swallowed and the error text is returned. With
        /// NUM_CANCEL set to "3", the result is CANCEL_0, CANCEL_1 or CANCEL_2. A value of 0 gives
        /// name_0, since Random.Next(0) returns 0.
        /// </summary>
        private string RandomCommunicationString(string name)
        {
            Random random = new Random();
            int num = -1;
            try
            {
                num = Convert.ToInt32(Translate("NUM_" + name));
            }
            catch
            {
            }
            if (num >= 0)
            {
                int difference = random.Next(num);
                return Translate(name + "_" + difference);
            }
            return "*** error - random conversation string not found ***";
        }

        /// <summary>
        /// Returns the visible not-found marker instead of throwing. bitTranslations must be loaded
        /// first.
        /// </summary>
        internal string Translate(string bit)
        {
            string text = "*** Token " + bit + " not found ***";
            if (bitTranslations.ContainsKey(bit))
            {
                text = bitTranslations[bit];
            }
            return text;
        }

        /// <summary>
        /// p is floated as is, without translation or macros, and with empty channel and sender.
        /// </summary>
        internal void FloatMsg(string p, CommConversation commConversation)
        {
            if (conversationBitFloated != null)
            {
                conversationBitFloated("", "", p);
            }
        }

        /// <summary>
        /// Floats a random NUDGE text on the conversation's channel to both the float and the
        /// incoming-message subscribers.
        /// </summary>
        private void FloatNudge(CommConversation conversation)
        {
            if (conversation != null)
            {
                string nudgeBit = RandomNudgeButton();
                if (conversationBitFloated != null)
                {
                    conversationBitFloated(conversation.Channel, "", nudgeBit);
                }
                if (onCommunicationIncomingMessage != null)
                {
                    onCommunicationIncomingMessage(conversation, conversation.Channel, "", nudgeBit);
                }
            }
        }

        /// <summary>
        /// Translates the token, expands the conversation's macros, and raises both events with the
        /// conversation's channel and the given sender.
        /// </summary>
        public void FloatBit(string sender, string text, CommConversation conversation)
        {
            string textBit = StringHelper.MacroReplace(Translate(text), conversation.macros);
            if (conversationBitFloated != null)
            {
                conversationBitFloated(conversation.Channel, sender, textBit);
            }
            if (onCommunicationIncomingMessage != null)
            {
                onCommunicationIncomingMessage(conversation, conversation.Channel, sender, textBit);
            }
        }

        /// <summary>
        /// Only an unanswered head can be cancelled. It returns false for an unknown ID, an empty
        /// queue or an answered head.
        /// </summary>
        internal bool CancelLocationCall(string ID)
        {
            bool result = false;
            if (DynamicIncoming.ContainsKey(ID) && DynamicIncoming[ID].Count > 0)
            {
                var call = DynamicIncoming[ID].Peek();
                if (!call.Answered)
                {
                    result = true;
                    DynamicIncoming[ID].Dequeue();
                    if (dynamicIncomingCallsChanged != null)
                    {
                        dynamicIncomingCallsChanged(ID);
                    }
                    if (onCallerCancelsDynamicIncoming != null)
                    {
                        onCallerCancelsDynamicIncoming();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The OPERATOR channel must exist, or the indexer throws. priorityEnqueue puts the call
        /// ahead of those already waiting. A fresh macros dictionary replaces any the constructor
        /// set.
        /// </summary>
        internal void BeginOperatorCall(bool priorityEnqueue)
        {
            var call = new CommConversation(this, CommConversation.ConversationType.OperatorOutgoing, "Operator", "Operator", simulation);
            call.CallingOut = true;
            call.macros = new Dictionary<string, string>();
            call.macros.Add("THISBOX", simulation.ThisBox);
            call.macros.Add("OPERATOR", simulation.RadioOperator);
            call.CacheCallOut("OPERATOR", Transceivers.Dispatcher, Transceivers.Dispatcher);
            if (priorityEnqueue)
            {
                DynamicIncoming["OPERATOR"].PriorityEnqueue(call);
            }
            else
            {
                DynamicIncoming["OPERATOR"].Enqueue(call);
            }
        }

        /// <summary>
        /// The ALARM channel must exist. Every track is marked SendingAlarm right away. Only an Ack
        /// result, in AlarmCall_OnResult, moves them to SentAlarm; other results leave them as they
        /// are.
        /// </summary>
        internal void BeginAlarmCall()
        {
            var alarmCall = new CommConversation(this, CommConversation.ConversationType.DispatcherBroadcastAlarm, "Sender", "Channel", simulation);
            alarmCall.macros = new Dictionary<string, string>();
            alarmCall.macros.Add("THISBOX", simulation.ThisBox);
            alarmCall.OnResult += AlarmCall_OnResult;
            alarmCall.CacheCallOut("ALARM", Transceivers.Dispatcher, Transceivers.Track);
            alarmCall.CallingOut = true;
            DynamicIncoming["ALARM"].Enqueue(alarmCall);
            simulation.SetGroupState(simulation.tracks, VisibilityGroup.GroupState.SendingAlarm);
        }

        void AlarmCall_OnResult(CommConversation.CommResult result)
        {
            if (result == CommConversation.CommResult.Ack)
            {
                simulation.SetGroupState(simulation.tracks, VisibilityGroup.GroupState.SentAlarm);
            }
        }

        /// <summary>
        /// Moves the newest call to the front and keeps the rest in order, so [A, B, C] becomes [C,
        /// A, B]. A queue of zero or one call is only drained and refilled.
        /// </summary>
        internal void PrioritizeLast(string p)
        {
            var incomings = new List<CommConversation>();
            while (DynamicIncoming[p].Count > 0)
            {
                incomings.Add(DynamicIncoming[p].Dequeue());
            }
            if (incomings.Count > 1)
            {
                var last = incomings[incomings.Count - 1];
                incomings.RemoveAt(incomings.Count - 1);
                incomings.Insert(0, last);
            }
            while (incomings.Count > 0)
            {
                DynamicIncoming[p].Enqueue(incomings[0]);
                incomings.RemoveAt(0);
            }
        }

        /// <summary>
        /// Each Region in the panel's "commsystem" XML needs id, description and type attributes. A
        /// channel attribute creates a CommFrequency whose Group children add their member tracks;
        /// without it, the groups themselves go into a list. A type other than the four handled is
        /// not stored, but its groups are still checked.
        /// </summary>
        private void LoadChannels()
        {
            var channels = simulation.rmPanel.GetString("commsystem");
            var doc = new XmlDataDocument();
            doc.LoadXml(channels);
            XmlNodeList regions = doc.GetElementsByTagName("Region");
            foreach (XmlNode r in regions)
            {
                var element = r as XmlElement;
                var name = r.Attributes["id"].Value;
                var friendly = r.Attributes["description"].Value;
                var channel = -1;
                var type = r.Attributes["type"].Value;
                if (element.HasAttribute("channel"))
                {
                    channel = Convert.ToInt32(r.Attributes["channel"].Value);
                }
                CommFrequency commRegion = null;
                List<VisibilityGroup> walkieList = null;
                if (channel != -1)
                {
                    commRegion = new CommFrequency(name, friendly, channel);
                }
                else
                {
                    walkieList = new List<VisibilityGroup>();
                }
                switch (type)
                {
                    case "radio":
                        this.commChannels.Add(channel, commRegion);
                        break;
                    case "portable":
                        this.portoPhoneChannels.Add(channel, commRegion);
                        break;
                    case "local":
                        localPhoneChannels.Add(name, walkieList);
                        break;
                    case "walkie":
                        walkiePhoneChannels.Add(name, walkieList);
                        break;
                }
                foreach(XmlNode child in r.ChildNodes)
                {
                    if(child.Name == "Group")
                    {
                        var childElement = child as XmlElement;
                        if (childElement.HasAttribute("name"))
                        {
                            string groupName = child.Attributes["name"].Value;
                            var track = simulation.VisibilityGroupByName(groupName);
                            if (track != null)
                            {
                                if (commRegion != null)
                                {
                                    commRegion.AddRange(track.MemberTracks);
                                }
                                else
                                {
                                    walkieList.Add(track);
                                }
                            }
                            else
                            {
                                // An unknown group name or a Group without a name stops loading
                                // with an exception, so the constructor fails.
                                throw new Exception("Group '" + groupName + "' not found while parsing communication channels.");
                            }
                        }
                        else
                        {
                            throw new Exception("Missing attribute 'name' in tag 'Group' while parsing communication channels.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Undoes the constructor's subscriptions, clears translations, disconnects every queued
        /// conversation and disposes the timer. Dropping the simulation reference means the
        /// instance cannot be used afterwards.
        /// </summary>
        public void Unload()
        {
            // Removing a new delegate works because delegate equality compares target and method,
            // so it matches the one added in the constructor.
            commSystemTimer.OnTick -= new SimTimerTick(commSystemTimer_OnTick);
            simulation.onTrainRemovedFromSimulation -= new TrainRemovedFromSimulation(simulation_onTrainRemovedFromSimulation);
            simulation.OnDeSpawn -= simulation_OnDeSpawn;
            simulation.timer.onPause -= new OnPause(timer_onPause);
            simulation.timer.onResume -= new OnResume(timer_onResume);
            bitTranslations.Clear();
            foreach (var incomings in incoming)
            {
                incomings.Disconnect();
            }
            incoming.Clear();
            portoPhoneChannels.Clear();
            
            foreach (var queue in dynamicIncoming)
            {
                foreach (var conv in queue.Value) conv.Disconnect();
            }
            commSystemTimer.Dispose();
            commSystemTimer = null;
            simulation = null;
            
        }

        /// <summary>
        /// Replaces the whole translation table, so tokens from the previous language do not
        /// remain.
        /// </summary>
        internal void LoadBits(string Language, XmlDataDocument communicationStrings)
        {
            bitTranslations = GetCommunicationDictionary(Language, communicationStrings);
        }

        CommConversation currentConversation;

        /// <summary>
        /// Keeps queue order. A null queue is saved as an empty one.
        /// </summary>
        Queue<SimLoadSave.ConversationData> SaveCommQueue(CommQueue<CommConversation> queue)
        {
            var result = new Queue<SimLoadSave.ConversationData>();
            if (queue != null)
            {
                foreach (var conversation in queue)
                {
                    result.Enqueue(conversation.Save());
                }
            }
            return result;
        }

        /// <summary>
        /// Each saved conversation is rebuilt and its result handlers reattached by caller type
        /// before it is queued, in the saved order.
        /// </summary>
        private CommQueue<CommConversation> LoadCommQueue(Queue<SimLoadSave.ConversationData> queue)
        {
            var result = new CommQueue<CommConversation>(simulation.timer);
            foreach (var conv in queue)
            {
                var newConv = new CommConversation(conv, simulation);
                ReconnectConversation(newConv, conv);
                result.Enqueue(newConv);
            }
            return result;
        }

        /// <summary>
        /// Only the fields written here persist. The current conversation and the hang-up and nudge
        /// times are not part of the saved data.
        /// </summary>
        internal void Save(SimLoadSave saveObj)
        {
            saveObj.commSystemData = new SimLoadSave.CommSystemData();
            saveObj.commSystemData.ringingActive = ringingActive;
            saveObj.commSystemData.ringRepeat = ringRepeat;
            saveObj.commSystemData.ringTarget = ringTarget;
            saveObj.commSystemData.timeToAutoKillConversation = timeToAutoKillConversation;
            saveObj.commSystemData.callAttemptedAndNotAnswered = callAttemptedAndNotAnswered;
            saveObj.commSystemData.autoSilencedTelerail = AutoSilencedTelerail;
            saveObj.commSystemData.autoSilencedCPZ = AutoSilencedCPZ;
            saveObj.commSystemData.dynamicIncoming = new SerializableDictionary<string, Queue<SimLoadSave.ConversationData>>();
            foreach (var item in dynamicIncoming)
            {
                saveObj.commSystemData.dynamicIncoming.Add(item.Key, SaveCommQueue(item.Value));
            }
            saveObj.commSystemData.timeToTryAnswer = timeToTryAnswer;
            saveObj.commSystemData.incoming = SaveCommQueue(incoming);
            saveObj.commSystemData.outgoing = SaveCommQueue(outgoing);
        }

        /// <summary>
        /// Replaces the dictionaries and queues with new objects built from the save. A change
        /// event is raised for each restored location queue, and incomingCallsChanged is raised
        /// once at the end.
        /// </summary>
        internal void Load(SimLoadSave saveObj)
        {
            ringingActive = saveObj.commSystemData.ringingActive;
            ringRepeat = saveObj.commSystemData.ringRepeat;
            ringTarget = saveObj.commSystemData.ringTarget;
            timeToAutoKillConversation = saveObj.commSystemData.timeToAutoKillConversation;
            callAttemptedAndNotAnswered = saveObj.commSystemData.callAttemptedAndNotAnswered;

            dynamicIncoming = new Dictionary<string, CommQueue<CommConversation>>();
            foreach (var item in saveObj.commSystemData.dynamicIncoming)
            {
                dynamicIncoming.Add(item.Key, LoadCommQueue(item.Value));
                if (dynamicIncomingCallsChanged != null)
                {
                    dynamicIncomingCallsChanged(item.Key);
                }
            }
            incoming = LoadCommQueue(saveObj.commSystemData.incoming);
            outgoing = LoadCommQueue(saveObj.commSystemData.outgoing);

            if (incomingCallsChanged != null)
            {
                incomingCallsChanged();
            }
        }

        /// <summary>
        /// Chooses the owner that should receive the conversation's results from the saved
        /// callerType string. An unrecognised type leaves the conversation with no handler. For
        /// SpawnStack, every stack with the matching name is connected.
        /// </summary>
        private void ReconnectConversation(CommConversation conversation, SimLoadSave.ConversationData data)
        {
            if (data.callerType == "GreasingTour")
            {
                simulation.greasing.ConnectConversation(conversation, data.resultType, data.callerID);
            }
            else if (data.callerType == "Consist")
            {
                simulation.consistList.ConnectConversation(conversation, data.resultType, data.callerID);
            }
            else if (data.callerType == "EngineeringWorkItem")
            {
                simulation.works.ConnectConversation(conversation, data.resultType, data.callerID);
            }
            else if (data.callerType == "SpawnStack")
            {
                foreach (var spawn in simulation.spawnStacks)
                {
                    if (spawn.Name == data.callerID)
                    {
                        spawn.ConnectConversation(conversation, data.resultType);
                    }
                }
            }
            else if (data.callerType == "Sim")
            {
                simulation.ConnectConversation(conversation, data.resultType, data.callerID);
            }
            else if (data.callerType == "Schedule")
            {
                simulation.schedule.ConnectConversation(conversation, data.resultType, data.callerID);
            }
            else if (data.callerType == "RedCap")
            {
                // A RedCap is reconnected only when its ID is present and still exists in the
                // simulation.
                if (!string.IsNullOrEmpty(data.callerID) && simulation.RedCaps.Exists(data.callerID))
                {
                    simulation.RedCaps[data.callerID].ConnectConversation(conversation, data.resultType, data.callerID);
                }
            }
            else if (data.callerType == "BridgeGroup")
            {
                var bridge = simulation.Bridges.Find(group => group.Name == data.callerID);
                bridge.ConnectConversation(conversation, data.resultType, data.callerID);
            }
            else if (data.callerType == "NetworkStack")
            {
                var netStack = simulation.NetworkStackStackWithName(data.callerID);
                netStack.ReconnectCall(conversation, data.resultType);
            }
        }
    }
}
