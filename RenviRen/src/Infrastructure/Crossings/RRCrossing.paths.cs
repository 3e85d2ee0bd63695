using System.Collections.Generic;

namespace RenviRen.Infrastructure.Crossings {
    /// <summary>
    /// Contains groups of crossings with an overall status. Almost all changes to crossings are actuated by train movements.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("RRCrossing Group Name = {Name}, Status = {Status}")]
    public class RRCrossingGroup {
        /// <summary>
        /// Simulation object
        /// </summary>
        Simulation.Sim simulation;

        private bool defective;

        /// <summary>
        /// Determines if the crossing is broken
        /// </summary>
        public bool Defective {
            get { return this.defective; }
            set {
                bool b = this.defective;
                this.defective = value;
                if (b != defective) {
                    if (defective) { this.Close(); }
                    UpdateUI();
                }
            }
        }

        private static int _WARN_TIME = 30;

        /// <summary>
        /// Time left for the crossings to be unsecured
        /// </summary>
        public static int WARN_TIME {
            get { return _WARN_TIME; }
        }

        string name;

        /// <summary>
        /// Group's name
        /// </summary>
        public string Name {
            get { return this.name; }
            set { this.name = value; }
        }

        string description;

        /// <summary>
        /// A very long name, containing the road name.
        /// </summary>
        public string Description {
            get { return this.description; }
            set { this.description = value; }
        }

        string milePost;

        /// <summary>
        /// Railway mile post for warning the conductor in real life.
        /// </summary>
        public string MilePost {
            get { return this.milePost; }
            set { this.milePost = value; }
        }

        string boxNumber;


        /// <summary>
        /// irrelevant
        /// </summary>
        public string BoxNumber {
            get { return this.boxNumber; }
            set { this.boxNumber = value; }
        }

        int? needleNumber;

        /// <summary>
        /// irrelevant
        /// </summary>
        public int? NeedleNumber {
            get { return this.needleNumber; }
            set { this.needleNumber = value; }
        }

        string areaL;

        /// <summary>
        /// area object name of the left side
        /// </summary>
        public string AreaL {
            get { return this.areaL; }
            set { this.areaL = value; }
        }

        string areaR;

        /// <summary>
        /// area right side
        /// </summary>
        public string AreaR {
            get { return this.areaR; }
            set { this.areaR = value; }
        }



        /// <summary>
        /// A pixel precise location for the red circles, with (x,y) ==> (col,row)
        /// </summary>
        public System.Drawing.Point Location {
            get { return this.location; }
            set { this.location = value; }
        }

        private System.Drawing.Point location = new System.Drawing.Point(-1, -1);

        /// <summary>
        /// Shortest possible time for a close to crossing to be unsafe (the train on the road might not be able to stop in time)
        /// </summary>
        public int UnsafeMinTime {
            get { return this.unsafeMinTime; }
            set { this.unsafeMinTime = value; }
        }

        int unsafeMinTime;

        /// <summary>
        /// Longest time possible for a crossing to be unsafe.
        /// </summary>
        public int UnsafeMaxTime {
            get { return this.unsafeMaxTime; }
            set { this.unsafeMaxTime = value; }
        }

        int unsafeMaxTime;

        int closingProcedureDuration;

        /// <summary>
        /// Time in seconds between first note that the crossing needs to close and a completed close
        /// </summary>
        internal int ClosingProcedureDuration {
            get { return this.closingProcedureDuration; }
            set { this.closingProcedureDuration = value; }
        }

        int openingProcedureDuration;

        /// <summary>
        /// Time for the transition between "Closed" and "Open". 
        /// </summary>
        int OpeningProcedureDuration {
            get { return this.openingProcedureDuration; }
            set { this.openingProcedureDuration = value; }
        }

        /// <summary>
        /// Time before an alarm goes off when a road is closed
        /// </summary>
        int alarmTime;

        int AlarmTime {
            get { return this.alarmTime; }
            set { this.alarmTime = value; }
        }

        bool alarmRaised;

        bool AlarmRaised {
            get { return this.alarmRaised; }
            set { this.alarmRaised = value; }
        }

        private int CollisionProbabilityDay { get; set; }
        private int CollisionProbabilityNight { get; set; }

        System.DateTime maximumClosureExpiryTime = System.DateTime.MaxValue;

        /// <summary>
        /// The clock time above which and alarm will go off indicating the road has been closed too long
        /// </summary>
        System.DateTime MaximumClosureExpiryTime {
            get {
                return maximumClosureExpiryTime;
            }
            set {
                //If the crossing is already closed CallToOpen = T, ignore any ridiculous attempt to close the crossing down
                if (!this.CallToOpen) {
                    maximumClosureExpiryTime = value;
                }
            }
        }
        /// <summary>
        /// Returns true if the crossing is down and the closure alarm will go off within the warning time.
        /// </summary>
        /// <returns>Whether the crossing is close to its alarm</returns>
        public bool IsCloseToAlarm() {
            bool b = true;
            // True only while the gates are down and the alarm deadline is at most WARN_TIME
            // seconds away. With WARN_TIME 30 and expiry at 10:05:00, this holds from 10:04:30 on.
            if (simulation.timer.Now.AddSeconds(WARN_TIME) < maximumClosureExpiryTime) { b = false; }
            if (!IsDown) { b = false; }
            return b;
        }

        System.DateTime timeToBecomeUnsafe = System.DateTime.MaxValue;

        /// <summary>
        /// Clock time indicating when the crossing will become unsafe
        /// </summary>
        System.DateTime TimeToBecomeUnsafe {
            get {
                return this.timeToBecomeUnsafe;
            }
            set {
                this.timeToBecomeUnsafe = value;
            }
        }

        System.DateTime timeToStartAlarm = System.DateTime.MaxValue;

        /// <summary>
        /// Clock time when the alarm should be tripped
        /// </summary>
        System.DateTime TimeToStartAlarm {
            get {
                return this.timeToStartAlarm;
            }
            set {
                this.timeToStartAlarm = value;
            }
        }

        System.DateTime timeClosed = System.DateTime.MaxValue;

        /// <summary>
        /// Clock time of when the crossing was closed
        /// </summary>
        System.DateTime TimeClosed {
            get { return this.timeClosed; }
            set { this.timeClosed = value; }
        }

        /// <summary>
        /// Used to calculate when the progress meter will indicate the crossing is done closing or opening
        /// </summary>
        System.DateTime timeToProceedToNextMode;

        /// <summary>
        /// Used to calculate when the progress meter will indicate the crossing is done closing or opening
        /// </summary>
        System.DateTime TimeToProceedToNextMode {
            get {
                return timeToProceedToNextMode;
            }
            set {
                timeToProceedToNextMode = value;
            }
        }

        /// <summary>
        /// List of crossings managed by this entity
        /// </summary>
        List<RRCrossing> crossings;

        private List<RRCrossing> Crossings {
            get {
                return crossings;
            }
            set {
                crossings = value;
            }
        }

        /// <summary>
        /// a tag, irrelevant
        /// </summary>
        public string SubPanel0 { get; set; }

        /// <summary>
        /// a tag, irrelevant
        /// </summary>
        public string SubPanel1 { get; set; }

        /// <summary>
        /// Colour Status
        /// </summary>
        public enum RRCrossingMode {
            Open = 0,

            Opening,

            Closed,

            Closing,

            ClosedAlarm,

            ClosedUnsafe,

            ClosedCrashed
        };

        /// <summary>
        /// Colour status: Whether the status is OK, in alarm, crashed etc.
        /// </summary>
        public enum RRCrossingAlarm {
            Silent = 0,
            Alarm = 1
        };

        RRCrossingMode status;

        /// <summary>
        /// Status variable
        /// </summary>
        public RRCrossingMode Status {
            get { return this.status; }
            internal set {
                if (value == RRCrossingMode.Closed) {
                    // These inequalities joined by "or" always hold together, so every assignment
                    // of Closed restarts the closure clock, even when the status was already
                    // Closed.
                    if ((this.status != RRCrossingMode.Closed) || (this.status != RRCrossingMode.ClosedAlarm) || (this.status != RRCrossingMode.ClosedCrashed) || (this.status != RRCrossingMode.ClosedUnsafe)) {
                        TimeClosed = this.simulation.timer.Now;
                        // The expiry is AlarmTime seconds after the close. With AlarmTime 120 and
                        // a close at 10:00:00, the alarm deadline is 10:02:00. The setter ignores
                        // this while CallToOpen is set.
                        MaximumClosureExpiryTime = TimeClosed.AddSeconds(AlarmTime);
                    }
                }
                RRCrossingMode oldMode = this.status;
                this.status = value;
                // Defective fires only on a move from an OK mode into ClosedAlarm, ClosedUnsafe or
                // ClosedCrashed. Repaired fires only on the move back. Moves between two broken
                // modes raise neither event.
                if (IsModeOK(oldMode) && IsModeBroken(this.status)) {
                    if (crossingDefective != null) {
                        this.crossingDefective(this);
                    }
                } else {
                    if (IsModeBroken(oldMode) && this.IsModeOK(this.status)) {
                        if (this.crossingRepaired != null) {
                            this.crossingRepaired(this);
                        }
                    }
                }

                this.UpdateUI();

                // Leaving the closed side clears the alarm start time and the unsafe deadline.
                // MaxValue means no alarm is pending.
                if ((status == RRCrossingMode.Open) || (status == RRCrossingMode.Opening)) { this.TimeToStartAlarm = System.DateTime.MaxValue; this.TimeToBecomeUnsafe = System.DateTime.MaxValue; }
            }
        }

        /// <summary>
        /// Changes bell colour info
        /// </summary>
        public void ToggleAlarmState() {
            if (AlarmStatus == RRCrossingAlarm.Alarm) {
                AlarmStatus = RRCrossingAlarm.Silent;
            } else {
                AlarmStatus = RRCrossingAlarm.Alarm;
            }
        }

        RRCrossingAlarm alarmStatus;

        /// <summary>
        /// Colour status: OK, in alarm, crashed
        /// </summary>
        public RRCrossingAlarm AlarmStatus {
            get { return this.alarmStatus; }
            // Only a real change has effect, so setting the same value twice never raises an
            // event. Alarm sets AlarmRaised and raises crossingDefective; Silent clears it and
            // raises crossingRepaired.
            private set {
                if (this.alarmStatus != value) {
                    this.alarmStatus = value;
                    if (this.alarmStatus == RRCrossingAlarm.Alarm) {
                        this.AlarmRaised = true;
                        if (this.crossingDefective != null) {
                            this.crossingDefective(this);
                        }
                    } else {
                        if (this.alarmStatus == RRCrossingAlarm.Silent) {
                            this.AlarmRaised = false;
                            if (this.crossingRepaired != null) {
                                this.crossingRepaired(this);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns if the gates are down.
        /// </summary>
        public bool IsSafeVisually {
            get {
                if (this.Status == RRCrossingMode.Closed) {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true if the status is down and if no train is on the road. Whether routes can be set through the path.
        /// </summary>
        public bool IsSafeForRoute {
            get {
                bool b = false;
                // Routes are allowed when the gates are down in any closed mode, including alarm,
                // unsafe or crashed. They are also allowed when the gates are up and no crossing
                // reports a train within announce distance.
                if (this.IsDown) {
                    b = true;
                } else {
                    if (!this.TrainInAnnounceDist) {
                        b = true;
                    }
                }
                return b;
            }
        }

        public bool IsDown {
            get {
                return (status == RRCrossingMode.Closed) || (status == RRCrossingMode.ClosedAlarm) || (status == RRCrossingMode.ClosedUnsafe) || (status == RRCrossingMode.ClosedCrashed);
            }
        }



        /// <summary>
        /// returns if a train in immdediate proximity of the crossing
        /// </summary>
        public bool TrainInAnnounceDist {
            get {
                bool flag = false;
                for (int i = 0; i < this.Crossings.Count; i++) {
                    if (this.Crossings[i].TrainInAnnounceDist) {
                        flag = true;
                        break;
                    }
                }
                return flag;
            }
        }


        /// <summary>
        /// Delegate that indicates a crossing went bad
        /// </summary>
        public event RRCrossingGroupDefective crossingDefective;


        /// <summary>
        /// Event called when a crossing has been repaired
        /// </summary>
        public event RRCrossingGroupRepaired crossingRepaired;


        /// <summary>
        /// Event called when a change of mode occurs
        /// </summary>
        public event RRCrossingGroupModeChange modeChange;


        /// <summary>
        /// Event called when a group lock changes
        /// </summary>
        public event RRCrossingGroupLockChange lockChange;


        /// <summary>
        /// Occupation change event for the group
        /// </summary>
        public event RRCrossingGroupOccupationChange OccChange;

        /// <summary>
        /// Whether the group is engaged to open, overrides all other settings.
        /// </summary>
        public bool CallToOpen { get; private set; }

        /// <summary>
        /// Defined in the CSD: Station name designator eg MP202 Pastville
        /// </summary>
        public string StreetName { get; set; }



        /// <summary>
        /// Constructs a new crossing group object
        /// </summary>
        /// <param name="name">The group name</param>
        /// <param name="description">The group description</param>
        /// <param name="streetName">The Street name of the crossing</param>
        /// <param name="areaL">the area name of the area to the left of the crossing, if known</param>
        /// <param name="areaR">the area name of the area to the right of the crossing, if known</param>
        /// <param name="collisionProbabilityDay">simulation detail</param>
        /// <param name="collisionProbabilityNight">simulation detail</param>
        /// <param name="mustFullyOpen">whehter the gates must be up before closing</param>
        /// <param name="openTime">the time it takes to open the crossing</param>
        /// <param name="closeTime">the tiem it takes to close the crossing</param>
        /// <param name="secureTime">the simulation will take this long to open based on when the train cleared</param>
        /// <param name="alarmTime">how long the crossing will be closed until it sets off the alarm</param>
        /// <param name="unsafeMinTime">The minimum time until the crossing "becomes unsafe"</param>
        /// <param name="unsafeMaxTime">The maximum time until the crossing "becomes unsafe"</param>
        /// <param name="callToOpen">whether the gates are open permanently.</param>
        /// <param name="simulation">the Sim object</param>
        public RRCrossingGroup(string name, string description, string streetName, string areaL, string areaR, int openTime, int closeTime, int secureTime, int alarmTime, int unsafeMinTime, int unsafeMaxTime, int collisionProbabilityDay, int collisionProbabilityNight, bool mustFullyOpen, bool callToOpen, Simulation.Sim simulation) {
            this.simulation = simulation;
            this.Name = name;
            this.Description = description;
            this.AreaL = areaL;
            this.AreaR = areaR;
            this.CallToOpen = callToOpen;
            this.CollisionProbabilityDay = collisionProbabilityDay;
            this.CollisionProbabilityNight = collisionProbabilityNight;
            this.OpeningProcedureDuration = openTime;
            this.ClosingProcedureDuration = closeTime;
            this.SecureTime = secureTime;
            this.AlarmTime = alarmTime;
            this.UnsafeMaxTime = unsafeMaxTime;
            this.UnsafeMinTime = unsafeMinTime;
            this.StreetName = streetName;
            this.MustOpenFullyBeforeClosing = mustFullyOpen;
            // The group holds a handler on the shared timer until Unload removes it. Without
            // Unload the timer keeps the group alive and keeps calling Update.
            this.simulation.timer.OnTick += new Common.Helpers.SimTimerTick(timer_OnTick);
            this.Crossings = new List<RRCrossing>();

            // CallToOpen puts the group in Closed at once, which starts the closure clock. After
            // that the MaximumClosureExpiryTime setter ignores every later update.
            if (CallToOpen) { this.Status = RRCrossingMode.Closed; }
        }

        /// <summary>
        /// Gets the collision probability for the crossing, based on the time of day.
        /// </summary>
        /// <param name="timeOfDay">The time of day</param>
        /// <returns>Day or night probability</returns>
        public int CollisionProbability(System.TimeSpan timeOfDay) {
            // Day runs from just after 07:00 up to and including 20:00. An hour value of exactly
            // 7.0 counts as night.
            if (timeOfDay.TotalHours > 7.0 && timeOfDay.TotalHours <= 20.0) {
                return this.CollisionProbabilityDay;
            } else {
                return this.CollisionProbabilityNight;
            }
        }

        bool previousWarn;

        void timer_OnTick(object sender, System.EventArgs e) {
            Update();
        }

        /// <summary>
        /// Unload the object
        /// </summary>
        public void Unload() {
            // This removes the handler by creating a new delegate. That works because delegates
            // for the same method and target compare equal.
            simulation.timer.OnTick -= new Common.Helpers.SimTimerTick(timer_OnTick);
        }

        bool keepClosed;

        /// <summary>
        /// Flag set by the simulation/user for closing the track.
        /// </summary>
        public bool KeepClosed {
            get {
                return this.keepClosed;
            }
            set {
                this.keepClosed = value;
                this.UpdateUI();
            }
        }

        void Update() {
            switch (Status) {
                case RRCrossingMode.Opening:
                    // Opening turns into Open only after the deadline has passed, using a strict
                    // comparison. The alarm is silenced first, so the repaired event fires before
                    // the mode change reaches the UI.
                    if (simulation.timer.Now > TimeToProceedToNextMode) {
                        AlarmStatus = RRCrossingAlarm.Silent;
                        Status = RRCrossingMode.Open;
                    }
                    break;
                case RRCrossingMode.Closed:
                    if (simulation.timer.Now > MaximumClosureExpiryTime) {
                        // The alarm is raised once per closure and only under the expert setting.
                        // The setting value must be a bool, or the cast throws.
                        if (!this.AlarmRaised && (bool)this.simulation.Settings["CROSSINGUNSAFEEXPERT"]) {
                            AlarmStatus = RRCrossingAlarm.Alarm;
                            Status = RRCrossingMode.ClosedAlarm;
                        }
                    }
                    break;
                case RRCrossingMode.Closing:
                    if (simulation.timer.Now > TimeToProceedToNextMode) {
                        Status = RRCrossingMode.Closed;
                    }
                    break;
                case RRCrossingMode.ClosedAlarm:
                    // A random unsafe delay is picked the first time an alarm tick runs.
                    // Random.Next excludes the upper bound, so the delay is between UnsafeMinTime
                    // and UnsafeMaxTime − 1 seconds. Opening resets it to MaxValue, so each
                    // alarm picks its own delay.
                    if (TimeToBecomeUnsafe == System.DateTime.MaxValue) {
                        TimeToBecomeUnsafe = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(UnsafeMinTime, UnsafeMaxTime));
                    }
                    if (simulation.timer.Now > TimeToBecomeUnsafe) {
                        if ((bool)this.simulation.Settings["CROSSINGUNSAFEEXPERT"]) {
                            AlarmStatus = RRCrossingAlarm.Alarm;
                            Status = RRCrossingMode.ClosedUnsafe;
                        }
                    }
                    break;
                default: break;
            }

            // UpdateUI runs only when the near-alarm state flips, not on every tick.
            if (this.IsCloseToAlarm()) {
                if (!previousWarn) {
                    this.previousWarn = true;
                    this.UpdateUI();
                }
            } else {
                if (this.previousWarn) {
                    this.previousWarn = false;
                    this.UpdateUI();
                }
            }
        }

        /// <summary>
        /// Whether the gates must be fully up in the open position before closing can commence
        /// </summary>
        public bool MustOpenFullyBeforeClosing { get; set; }

        /// <summary>
        /// The time closing should take
        /// </summary>
        public int RealClosingTimeDuration {
            get {
                int duration = ClosingProcedureDuration;
                if (MustOpenFullyBeforeClosing) {
                    // When the gates must open fully first, a close takes both durations. For
                    // example, 20 s closing plus 15 s opening gives 35 s.
                    duration += OpeningProcedureDuration;
                }
                return duration;
            }

        }

        /// <summary>
        /// The time it should take for the crossing to open after the train clears the crossing
        /// </summary>
        public int SecureTime {
            get { return this.secureTime; }
            private set { this.secureTime = value; }
        }

        int secureTime;

        /// <summary>
        /// Repairs the crossing gates that had crashed.
        /// </summary>
        public void RepairCrash() {
            if (Status == RRCrossingMode.ClosedCrashed) {
                Status = RRCrossingMode.Closed;
            }
        }

        /// <summary>
        /// Whether the crossing will crash the next time the crossing gates malfunction
        /// </summary>
        internal bool WillCrash { get; private set; }

        /// <summary>
        /// Resets the crash flag
        /// </summary>
        public void CrashCaused() {
            WillCrash = false;
        }

        /// <summary>
        /// Sets the crash flag to true, putting the crossing in mode ClosedUnsafe.
        /// </summary>
        public void CauseCrashFirstOpportunity() {
            bool b = (bool)this.simulation.Settings["CROSSINGCRASHEXPERT"];
            if (b) {
                WillCrash = true;
                Status = RRCrossingMode.ClosedUnsafe;
            }
        }

        /// <summary>
        /// Initiate gate closing procedure
        /// </summary>
        public void Close() {
            switch (Status) {
                case RRCrossingMode.Open:
                    Status = RRCrossingMode.Closing;
                    TimeToProceedToNextMode = simulation.timer.Now.AddSeconds(ClosingProcedureDuration);
                    break;
                case RRCrossingMode.Opening:
                    Status = RRCrossingMode.Closing;
                    System.TimeSpan difference = timeToProceedToNextMode.Subtract(simulation.timer.Now);
                    // This compares the opening time still left against 80% of the full opening
                    // time. If more than that is left, the opening has barely begun and the close
                    // deadline becomes now.
                    if (difference.TotalSeconds < openingProcedureDuration * 0.8) {
                        if (MustOpenFullyBeforeClosing) {
                            // When fewer than 5 s of opening remain, the gates finish opening,
                            // pause 2 s, then close. With 3 s left and a 20 s close, the deadline
                            // is 25 s from now.
                            if (difference.TotalSeconds < 5) {
                                TimeToProceedToNextMode = simulation.timer.Now.AddSeconds(difference.TotalSeconds + 2 + ClosingProcedureDuration);
                            } else {
                                // This writes the field directly, as in the line at 766. Both
                                // setters only store the value, so the effect is the same.
                                timeToProceedToNextMode = simulation.timer.Now.AddSeconds(openingProcedureDuration - difference.TotalSeconds);
                            }
                        } else {
                            TimeToProceedToNextMode = simulation.timer.Now.AddSeconds(openingProcedureDuration - difference.TotalSeconds);
                        }
                    } else {
                        timeToProceedToNextMode = simulation.timer.Now;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Updates the railroad grade crossing.
        /// </summary>
        public void UpdateRRX() {
            if (!CallToOpen) {
                bool attemptOpen = true;
                foreach (var crossing in this.crossings) {

                    // Interior tracks also keep the crossing closed while occupied or held by a
                    // dark-territory route. That hold is dropped once the track has no cascade
                    // direction.
                    if (crossing.Track.TrackType == Track.Type.Interior) {
                        if (crossing.ShouldBeClosedForRouteFromDarkTerritory && crossing.Track.CascadeDirection == Direction.Neutral) {
                            crossing.ShouldBeClosedForRouteFromDarkTerritory = false;
                        }
                        if (!crossing.ShouldBeClosed && !crossing.Track.Occupied && !crossing.ShouldBeClosedForRoute && !crossing.ShouldBeClosedForRouteFromDarkTerritory) {
                            //pass on to next conditions
                        } else {
                            attemptOpen = false;
                            break;
                        }
                    } else {
                        if (crossing.ShouldBeClosed || crossing.ShouldBeClosedForRoute) { attemptOpen = false; break; }
                    }

                    // Any of these holds stops the open attempt but does not end the loop. Later
                    // crossings can still send lock-change notices for locked crossings.
                    if (crossing.RouteLocked || crossing.Group.KeepClosed || crossing.CloseRequested || crossing.TrainsThatRequestedClosure.Count > 0 || crossing.CloseAndLockRequestByRoute) {
                        attemptOpen = false;
                    }
                    if (attemptOpen && crossing.RouteLocked) { crossing.Group.NotifyLockChange(); }
                    if (crossing.RouteLocked && !crossing.ShouldBeClosed) { var test = crossing.Track.route; }
                }
                if (attemptOpen) {
                    this.TryOpen();
                } else {
                    // The group is only closed from Open or Opening. Closing, and every closed
                    // mode, stay as they are.
                    if ((this.Status == RRCrossingMode.Open) || (this.Status == RRCrossingMode.Opening)) {
                        this.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if a train is occupying any of the crossings in the group
        /// </summary>
        public bool OccupiedByTrain {
            get {
                bool b = false;
                // The loop runs over a snapshot, so a crossing added during the scan does not
                // throw.
                foreach (RRCrossing crossing in this.Crossings.ToArray()) {
                    if (crossing.OccupiedByTrain) {
                        b = true;
                        break;
                    }
                }
                return b;
            }
        }

        /// <summary>
        ///Notification for occupation changes 
        /// </summary>
        internal void NotifyOccupation() {
            if (this.OccChange != null) {
                this.OccChange(this);
            }
        }
        /// <summary>
        /// Notifies lock changes to the crossing
        /// </summary>
        internal void NotifyLockChange() {
            if (this.lockChange != null) {
                lockChange(this);
            }
        }
        void Open() {
            // A defective or held-closed group never starts opening. Open itself stays as it is,
            // and crashed gates stay closed until RepairCrash.
            if (!Defective && !KeepClosed) {
                switch (Status) {
                    case RRCrossingMode.Closed:
                        Status = RRCrossingMode.Opening;
                        TimeToProceedToNextMode = simulation.timer.Now.AddSeconds(OpeningProcedureDuration);
                        break;
                    case RRCrossingMode.Closing:
                        Status = RRCrossingMode.Opening;
                        TimeToProceedToNextMode = simulation.timer.Now.AddSeconds(OpeningProcedureDuration);
                        break;
                    case RRCrossingMode.ClosedAlarm:
                        Status = RRCrossingMode.Opening;
                        TimeToProceedToNextMode = simulation.timer.Now.AddSeconds(OpeningProcedureDuration);
                        break;
                    case RRCrossingMode.ClosedUnsafe:
                        Status = RRCrossingMode.Opening;
                        TimeToProceedToNextMode = simulation.timer.Now.AddSeconds(OpeningProcedureDuration);
                        break;
                    default:
                        break;
                }
            }
        }

        internal void UpdateUI() {
            if (this.modeChange != null) {
                this.modeChange(this);
            }
            if (this.simulation.Multiplayer.Enabled) {
                foreach (RRCrossing crossing in this.Crossings) {
                    crossing.UpdateMP();
                }
            }
        }

        /// <summary>
        /// Each added crossing subscribes to its track's deoccupy event, and nothing here removes
        /// it. A track that clears tries to open the whole group, and Open still applies its own
        /// guards.
        /// </summary>
        internal void Add(RRCrossing crossing) {
            this.Crossings.Add(crossing);
            crossing.Track.OnDeoccupy += new OnTrackOccupy(Track_OnDeoccupy);
        }

        void Track_OnDeoccupy(object sender, System.EventArgs e) {
            this.TryOpen();
        }

        internal void TryOpen() {
            this.Open();
        }

        /// <summary>
        /// Overrode to string method to show the group.
        /// </summary>
        /// <returns>A string summarizing the grade crossing group basic info</returns>
        public override string ToString() {
            return "{ " + this.Name + " " + this.MilePost + " }";
        }

        /// <summary>
        /// Returns if there are any warning bells that are going off
        /// </summary>
        /// <param name="mode">the mode to check for color</param>
        /// <returns>If there are any normal color states</returns>
        private static bool IsModeBroken(RRCrossingMode mode) {
            bool retMode = false;
            switch (mode) {
                case RRCrossingMode.ClosedAlarm: 
                    retMode = true; break;
                case RRCrossingMode.ClosedCrashed: 
                    retMode = true; break;
                case RRCrossingMode.ClosedUnsafe: 
                    retMode = true; break;
            }
            return retMode;
        }

        /// <summary>
        /// Determines whether a crash is possible, by checking the status of the mode.
        /// </summary>
        public bool IsCrashPossible {
            get {
                bool retBool = false;
                switch (Status) {
                    case RRCrossingMode.ClosedCrashed: 
                        retBool = true;
                        break;
                    case RRCrossingMode.ClosedUnsafe: 
                        retBool = true; 
                        break;
                }   

                if (OccupiedByTrain) { retBool = false; }
                return retBool;
            }
        }

        /// <summary>
        /// COlor status. Whether OK or broken
        /// </summary>
        /// <param name="mode">the crossing mode/color</param>
        /// <returns></returns>
        private bool IsModeOK(RRCrossingMode mode) {
            bool retBool = false;
            switch (mode) {
                case RRCrossingMode.Open: retBool = true; break;
                case RRCrossingMode.Opening: retBool = true; break;
                case RRCrossingMode.Closed: retBool = true; break;
                case RRCrossingMode.Closing: retBool = true; break;
            }
            return retBool;
        }

        /// <summary>
        /// Saves the simulation state
        /// </summary>
        /// <param name="list">List to write</param>
        internal void Save(List<Serialization.SimLoadSave.CrossingGroupData> list) {
            Serialization.SimLoadSave.CrossingGroupData data = new Serialization.SimLoadSave.CrossingGroupData();
            data.ID = this.Name;
            data.AlarmRaised = this.alarmRaised;
            data.MaximumClosureExpiryTime = this.maximumClosureExpiryTime;
            data.Status = (int)this.status;
            data.TimeClosed = this.timeClosed;
            data.TimeToBecomeUnsafe = this.timeToBecomeUnsafe;
            data.TimeToProceedToNextMode = this.timeToProceedToNextMode;
            data.previousWarn = this.previousWarn;
            data.KeepClosed = this.KeepClosed;
            data.crossings = new List<Serialization.SimLoadSave.CrossingData>();
            foreach (RRCrossing crossing in crossings.ToArray()) {
                crossing.Save(data.crossings);
            }
            data.alarmStatus = this.alarmStatus;
            data.defective = this.defective;
            data.TimeToStartAlarm = this.TimeToStartAlarm;
            data.WillCrash = this.WillCrash;
            list.Add(data);
        }

        /// <summary>
        /// Loads a previous state
        /// </summary>
        /// <param name="data">The data to set the state</param>
        internal void Load(Serialization.SimLoadSave.CrossingGroupData data) {
            // Load writes the fields directly, so no setter rules run and no defective or repaired
            // events fire. Only a single UpdateUI at the end reports the restored state.
            this.alarmRaised = data.AlarmRaised;
            this.maximumClosureExpiryTime = data.MaximumClosureExpiryTime;
            this.status = (RRCrossingMode)data.Status;
            this.timeClosed = data.TimeClosed;
            this.timeToBecomeUnsafe = data.TimeToBecomeUnsafe;
            this.timeToProceedToNextMode = data.TimeToProceedToNextMode;
            this.previousWarn = data.previousWarn;
            this.KeepClosed = data.KeepClosed;
            foreach (var loadCD in data.crossings) {
                // Saved crossings are matched by ID. Entries with no matching crossing in this
                // group are skipped.
                RRCrossing crossing = this.crossings.Find((p) => loadCD.ID == p.ID);
                if (crossing != null) {
                    crossing.Load(loadCD);
                }
            }
            this.alarmStatus = data.alarmStatus;
            this.defective = data.defective;
            this.timeToStartAlarm = data.TimeToStartAlarm;
            this.WillCrash = data.WillCrash;
            this.UpdateUI();
        }

        /// <summary>
        /// This clears the per-tick closure and occupancy flags so that a train update can set them
        /// again from scratch.
        /// </summary>
        internal void ResetCrossingsBeforeTrainUpdate() {
            foreach (RRCrossing crossing in this.Crossings) {
                crossing.ShouldBeClosed = false;
                crossing.OccupiedByTrain = false;
            }
        }

        /// <summary>
        /// Returns if the crossing is currently closing
        /// </summary>
        public bool IsClosing {
            get {
                return this.Status == RRCrossingMode.Closing;
            }
        }
    }
}
