using System;
using System.Collections.Generic;
using Common.Helpers;
using static RenviRen.Serialization.SimLoadSave;

namespace RenviRen.GamePlay.FreeShunting {
    /// <summary>
    /// Multiple <seealso cref="Occurrence"/> instances are stored in a <see cref="Sequence"/>. On runtime, the execution
    /// of the occurrences occurs based on their timing and commands.
    /// </summary>
    public class Sequence {
        /// <summary>
        /// Holds a dictionary of all names associated with a sequence (language vs specific name).
        /// </summary>
        private Dictionary<string, string> names;

        private Dictionary<string, string> Names {
            get {
                return names;
            }
            set {
                names = value;
            }
        }

        private int number;
        /// <summary>
        /// Sequence number, randomly generated in freeshunting and saved for later use
        /// </summary>
        public int Number {
            get {
                return number;
            }
            set {
                number = value;
            }
        }

        private string track;
        /// <summary>
        /// Associated track where the sequence is stored
        /// </summary>
        public string Track {
            get {
                return track;
            }
            set {
                track = value;
            }
        }

        /// <summary>
        /// Holds a list of events to execute in this sequence.
        /// </summary>
        private List<Occurrence> events;

        private List<Occurrence> Events {
            get {
                return events;
            }
            set {
                events = value;
            }
        }
        /// <summary>
        /// -1 means not started; from events.Count on it means completed.
        /// </summary>
        private int index = -1;

        public int Index {
            get {
                return index;
            }
            set {
                index = value;
            }
        }
        /// <summary>
        /// True when a sequence is started but not completed (running)
        /// </summary>
        public bool Running {
            get {
                var running = true;
                if(!Started) {
                    running = false;
                }
                if(Completed) {
                    running = false;
                }
                return running;
            }
        }

        /// <summary>
        /// True when a sequence is started
        /// </summary>
        public bool Started {
            get {
                return index >= 0;
            }
        }

        /// <summary>
        /// True when a sequence is done
        /// </summary>
        public bool Completed {
            get {
                // A sequence with no events counts as completed even before it starts.
                return index >= events.Count;
            }
        }

        /// <summary>
        /// True when <see cref="Sequence"/> contains additional occurrences to execute.
        /// </summary>
        public bool HasNext {
            get {
                return !Completed;
            }
        }

        /// <summary>
        /// Holds a reference to the simulation timer object for scheduling.
        /// </summary>
        private SimTimer timer;
        private bool deregistered = false;

        /// <summary>
        /// Constructor accepting the simulation timer reference.
        /// </summary>
        /// <param name="timer">Simulation timer, reference to use.</param>
        /// <param name="names">Sequence names structured as Language vs Names</param>
        public Sequence(SimTimer timer, int number, string track, Dictionary<string, string> names, SequenceType action) {
            events = new List<Occurrence>();
            SequenceAction = action;
            Names = names;
            Number = number;
            Track = track;
            this.timer = timer;
            timer.OnTick += new SimTimerTick(timer_OnTick);
        }

        /// <summary>
        /// Get the name in the given language, or an empty string if not available
        /// </summary>
        public string GetName(string language) {
            string result = "";
            if (language == "nl") {
                if (Names.ContainsKey("nl")) {
                    result = Names["nl"];
                }
            } else if (language == "de") {
                if (Names.ContainsKey("de")) {
                    result = Names["de"];
                }
            } else {
                if (Names.ContainsKey("en")) {
                    result = Names["en"];
                }
            }
            return result;
        }

        /// <summary>
        /// Copy constructor, for creating a trigger configuration at the start of the shunting script.
        /// </summary>
        /// <param name="toCopy">Instance to copy</param>
        public Sequence(Sequence toCopy) {
            // Track and SequenceAction are not copied, and the copy does not hook the timer until
            // Run. Only track and switch occurrences are copied; others are dropped.
            events = new List<Occurrence>();
            Names = new Dictionary<string, string>(toCopy.Names);
            Number = toCopy.Number;
            timer = toCopy.timer;
            foreach (Occurrence occurrence in toCopy.events) {
                if (occurrence is TrackOccurrence) {
                    //create a copy
                    events.Add(new TrackOccurrence((TrackOccurrence)occurrence));
                } else if (occurrence is SwitchOccurrence) {
                    //create a copy
                    events.Add(new SwitchOccurrence((SwitchOccurrence)occurrence));
                }
            }
        }

        /// <summary>
        /// Add to sequence
        /// </summary>
        /// <param name="occurrence">Occurrence to add to sequence</param>
        public void Add(Occurrence occurrence) {
            // Occurrences can be added only before start, so times computed by ComputeTimeTargets
            // stay valid.
            if (!Started) {
                events.Add(occurrence);
            }
        }

        /// <summary>
        /// Based on the preconfigured parameters, move the shunting scipt forward one step (execute
        /// a trigger if it is its time to execute, based on the simulation timer)
        /// </summary>
        public void Run() {
            if (!Started && HasNext) {
                DoneNotified = false;
                timer.OnTick -= new SimTimerTick(timer_OnTick);
                timer.OnTick += new SimTimerTick(timer_OnTick);
                ComputeTimeTargets();
                MoveNext();
            }
        }

        /// <summary>
        /// Only a completed sequence can be rewound; one still running keeps its index.
        /// </summary>
        public void Reset() {
            if (Completed) {
                Index = -1;
            }
        }

        /// <summary>
        /// Compute absolute time values for every trigger so at execution time one only has to compare
        /// against one DateTime value which reduces CPU usage.
        /// </summary>
        private void ComputeTimeTargets() {
            // Relative times add up from run start. For example, 5, 10 and 3 seconds fire at +5,
            // +15 and +18.
            DateTime timeRef = timer.Now;
            for (int i = 0; i < Events.Count; i++) {
                timeRef = timeRef.AddSeconds(Events[i].RelativeTime);
                Events[i].AbsoluteTime = timeRef;
            }
        }

        /// <summary>
        /// Increment index, so we now which scheduled action to perform next
        /// </summary>
        private void MoveNext() {
            index++;
        }

        private void Unload() {
            if (!deregistered) {
                timer.OnTick -= new SimTimerTick(timer_OnTick);
                deregistered = true;
            }
        }

        bool DoneNotified = false;
        private void timer_OnTick(object sender, EventArgs e) {
            // At most one event runs per handler call, so events due together fire on following
            // ticks.
            if ((Started && !Completed && (timer.Now >= Events[Index].AbsoluteTime))) {
                Events[Index].Execute();
                MoveNext();
            }
            // The completion event is raised once; Reset does not clear DoneNotified, but Run
            // does.
            if (!DoneNotified) {
                if (Completed) {
                    timer.OnTick -= new SimTimerTick(timer_OnTick);
                    deregistered = true;
                    if (sequenceComplete != null) {
                        sequenceComplete(this);
                    }
                    DoneNotified = true;
                }
            }
        }

        public event SequenceComplete sequenceComplete;

        public override string ToString() {
            if (Names != null && Names.ContainsKey("en")) {
                return Names["en"];
            } else {
                return Number.ToString();
            }
        }

        /// <summary>
        /// Save all persistable state
        /// </summary>
        /// <returns>State of <see cref="Sequence"/> instance</returns>
        internal SequenceData Save() {
            // Only progress is saved; names, track and event timings must already exist on the
            // instance that loads it.
            return new SequenceData() {
                deregistered = deregistered,
                doneNotified = DoneNotified,
                index = index,
                number = number,
            };
        }

        /// <summary>
        /// Restore previously saved state
        /// </summary>
        /// <param name="data">Saved state</param>
        internal void Load(SequenceData data) {
            deregistered = data.deregistered;
            DoneNotified = data.doneNotified;
            index = data.index;
        }

        public SequenceType SequenceAction {
            get;
            private set;
        }
    }
}
