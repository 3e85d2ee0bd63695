/*
 * Models a switch lock whose physical state (Normal or Down) and logical state (Default, Locked,
 * Prepared, Given, Taken) decide whether routes must treat the switch as locked. Tracks added with
 * AddTrack carry lock times, which SetExpiryTimes turns into countdowns that TracksExpired and
 * CanUnLock check. The PhysState setter maps turn-down and turn-normal onto the logical state.
 * When a send button exists, it holds the result in SendButtonState until the button is pressed.
 * Each timer tick and each cascade change on an added track runs CheckLock, which raises
 * onGLockLockChange only when IsLockedForRoute changes. Save and Load copy the state by ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

using Common.Helpers;

using RenviRen.Infrastructure;
using RenviRen.UI;
using RenviRen.Serialization;
using RenviRen.UI.Buttons;
using RenviRen.Vehicles;

namespace RenviRen.GamePlay.FreeShunting
{
    public class GLock
    {
        #region private fields

        private Point location;
        private string id;
        private string description;
        #endregion

        #region public properties
        public Point Location
        {
            get { return location; }
            set { location = value; }
        }

        public string ID
        {
            get { return id; }
            set { id = value; }
        }
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        #endregion

        #region private properties
        /// <summary>
        /// Shared simulation timer: its ticks drive CheckLock, and its Now is the clock for every
        /// track's UnlockTime.
        /// </summary>
        private SimTimer Timer { get; set; }
        private List<GLockItem> tracks;
        /// <summary>
        /// Created on first access, so a lock with no tracks never returns null; each item pairs an
        /// added track with its lock time and unlock time.
        /// </summary>
        private List<GLockItem> Tracks
        {
            get
            {
                if (tracks == null)
                { tracks = new List<GLockItem>(); }
                return tracks;
            }
        }

        public int DistanceFromLeft { get; set; }
        /// <summary>
        /// Track length minus DistanceFromLeft, or 0 while no Track is set; for example, a track of
        /// length 300 with DistanceFromLeft 120 gives 180.
        /// </summary>
        public int DistanceFromRight
        {
            get
            {
                if (Track != null)
                {
                    return Track.Length - DistanceFromLeft;
                }
                else
                { return 0; }
            }
        }
        #endregion        
        #region public computed properties
        /// <summary>
        /// returns the stack at the glock
        /// </summary>
        public SpawnStack Stack
        {
            // Only the first access track is consulted. If it has a stack, its left-direction
            // stack wins over its right-direction one. Null comes back when there are no access
            // tracks or neither stack exists.
            get
            {
                SpawnStack returnValue = null;
                if (AccessTracks.Count > 0 && AccessTracks[0].HasStack)
                {
                    SpawnStack left = AccessTracks[0].Stack(RenviRen.Direction.Left);
                    SpawnStack right = AccessTracks[0].Stack(RenviRen.Direction.Right);
                    if (left != null)
                    { returnValue = left; }
                    else if (right != null)
                    { returnValue = right; }
                }
                return returnValue;
            }
        }
        public bool IsStack
        {
            get { return !(Stack == null); }
        }
        List<Track> accessTracks;
        public List<Track> AccessTracks
        {
            // Created on first read, so callers can add to it directly or through AddAccess.
            get
            {
                if (accessTracks == null)
                { return accessTracks = new List<Track>(); }
                else
                { return accessTracks; }
            }
        }
        /// <summary>
        /// With a send button, physical transitions only buffer the next logical state instead of
        /// applying it.
        /// </summary>
        private bool HasSendButton
        {
            get { return !(SendButton == null); }
        }

        #endregion

        #region private fields
        private SendButton SendButton;
        #endregion

        #region public/internal properties
        public Track Track { get; set; }

        private bool sounds = true;
        #endregion

        #region ctor
        /// <summary>
        /// The timer must not be null because the tick subscription is made here. sendButton may be
        /// null, in which case physical changes apply the logical state at once.
        /// </summary>
        public GLock(
            String ID, string Description, int DistanceFromLeft, Point Location, SimTimer timer, SendButton sendButton
            )
        {
            this.ID = ID;
            this.Description = Description;
            this.Location = Location;
            this.DistanceFromLeft = DistanceFromLeft;
            Timer = timer;
            Timer.OnTick += new SimTimerTick(Timer_OnTick);
            SendButton = sendButton;
            if (sendButton != null)
            {
                sendButton.OnDown += new RenviRen.UI.Buttons.SendButtonDown(sendButton_OnDown);
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// The first track added becomes Track, which feeds DistanceFromRight and the track lookup
        /// in LoadTracks. The lock also registers itself in the track's SwitchLocks and listens for
        /// its cascade changes. Adding the same track twice stores two items and two subscriptions.
        /// </summary>
        public void AddTrack(Track track, int time)
        {
            Tracks.Add(new GLockItem(track, time));
            track.SwitchLocks.Add(this);
            if (this.Track == null)
            {
                Track = track;
            }
            track.onCascadeChange += new OnCascadeChange(track_onCascadeChange);
        }

        /// <summary>
        /// give up all tracks
        /// </summary>
        public void Disconnect()
        {
            // Removing a newly built delegate works because delegates compare equal by target and
            // method; Track and the tracks' SwitchLocks entries are left as they are.
            foreach (var item in Tracks)
            {
                item.track.onCascadeChange -= new OnCascadeChange(track_onCascadeChange);
                item.track = null;
            }
            Tracks.Clear();
        }
        public void AddAccess(Track track)
        {
            // Duplicate access tracks are ignored.
            if (!AccessTracks.Contains(track))
            {
                AccessTracks.Add(track);
            }
        }

        /// <summary>
        /// Uses the first entry whose ID matches and leaves the lock unchanged if none does. Fields
        /// are written directly, so neither the PhysState mapping nor any event runs. The restored
        /// PreviousLocked keeps CheckLock from reporting a change already reported before saving.
        /// </summary>
        public void Load(SimLoadSave saveObj)
        {
            foreach (SimLoadSave.GLockData item in saveObj.glockData  )
            {
                if (item.ID == this.ID)
                {
                    this.sendButtonState = item.sendButtonState ;
                    this.physState = item.physState ;
                    this.logState = item.logState ;
                    this.HasStoredSendButtonState = item.HasStoredSendButtonState ;
                    this.PreviousLocked = item.PreviousLocked ;

                    this.tracks = LoadTracks(item.tracks);

                    break;
                }
            }
        }

        private List<GLockItem> LoadTracks(List<SimLoadSave.GLockItemData> list)
        {
            List<GLockItem> returnValue = new List<GLockItem>();
            foreach (SimLoadSave.GLockItemData item in list)
            {
                // Tracks are found by the descriptions SaveTracks wrote, through the simulation of
                // Track, so Track must be set before Load runs.
                returnValue.Add(new GLockItem(this.Track.simulation.TrackByDescription(item.track),
                    item.lockTime, item.UnlockTime));
            }
            return returnValue;
        }


        /// <summary>
        /// saves glock state
        /// </summary>
        public void Save(SimLoadSave saveObj)
        {
            SimLoadSave.GLockData data = new SimLoadSave.GLockData();
            data.ID = this.ID;
            // Raw fields are saved so Load can restore the exact state, including a buffered
            // send-button state.
            data.sendButtonState = this.sendButtonState;
            data.physState = this.physState;
            data.logState = this.logState;
            data.HasStoredSendButtonState = this.HasStoredSendButtonState;
            data.PreviousLocked = this.PreviousLocked;

            data.tracks = SaveTracks();
            saveObj.glockData.Add(data);
        }

        private List<SimLoadSave.GLockItemData> SaveTracks()
        {
            List<SimLoadSave.GLockItemData> returnValue = new List<SimLoadSave.GLockItemData>();

            foreach (GLockItem item in this.Tracks)
            {
                // The track's Description is the key LoadTracks uses to find the track again.
                returnValue.Add(new SimLoadSave.GLockItemData(item.lockTime,
                    item.track.Description, item.UnlockTime));
            }


            return returnValue;
        }
        #endregion

        #region internal methods
        /// <summary>
        /// Returns false if any added track has a route whose start signal is enabled for proceed,
        /// or if any countdown is still running. Tracks without a route count only through their
        /// countdown. With no tracks the result is true.
        /// </summary>
        internal bool CanUnLock()
        {
            bool returnValue = true;
            foreach (GLockItem item in Tracks)
            {
                if (item.track.route != null)
                {
                    if (item.track.route.StartSignal.EnabledForProceed)
                    {
                        returnValue = false;
                    }
                }
            }
            if (!TracksExpired())
            { returnValue = false; }
            return returnValue;
        }

        /// <summary>
        /// Any direction other than Left uses DistanceFromRight.
        /// </summary>
        internal double Distance(RenviRen.Vehicles.Direction direction)
        {
            if (direction == RenviRen.Vehicles.Direction.Left)
            {
                return DistanceFromLeft;
            }
            return DistanceFromRight;
        }

        internal RenviRen.Direction Direction
        {
            get
            {
                // Neutral unless the lock has a stack, in which case the spawn direction of that
                // stack is used.
                RenviRen.Direction returnValue = RenviRen.Direction.Neutral;
                if (IsStack)
                {
                    returnValue = Stack.Spawn.SpawnDirection;
                }
                return returnValue;
            }
        }

        public override string ToString()
        {
            // Falls back to ID when Description is null.
            return Description ?? ID;
        }

        private class GLockItem
        {
            /// <summary>
            /// Seconds the track stays locked once SetExpiryTimes starts its countdown.
            /// </summary>
            public int lockTime;
            public Track track;
            /// <summary>
            /// DateTime.MaxValue means no countdown is running, and TracksExpired does not let such
            /// an item block.
            /// </summary>
            public DateTime UnlockTime;

            public GLockItem(Track track, int lockTime)
            {
                this.lockTime = lockTime;
                this.track = track;
                this.UnlockTime = DateTime.MaxValue;
            }
            public GLockItem(Track track, int lockTime, DateTime UnlockTime)
            {
                this.lockTime = lockTime;
                this.track = track;
                this.UnlockTime = UnlockTime;
            }

            public override string ToString()
            {
                if (this.track != null)
                {
                    return "GLockItem: '" + this.track + " @ " + this.lockTime + "sec,  Unlocking @" + this.UnlockTime.ToString("HH:mm:ss");
                }
                else
                {
                    return "GLockItem: malformed/bogus";
                }
            }
        }
        #endregion

        #region event stuff
        /// <summary>
        /// Fired when the logical state of the lock is changed
        /// </summary>
        public event OnGLockLogicalStateChange onLogicalStateChange;

        public event OnGLockTurnDown onGLockTurnDown;
        public event OnGLockTurnNormal onGLockTurnNormal;

        public event OnGLockLockChange onGLockLockChange;

        internal void TurnNormal()
        {
            // Goes through the PhysState setter so the logical mapping and turn events run;
            // turning to the current state does nothing because the setter reacts only to a
            // change.
            PhysState = PhysicalState.Normal;
        }

        internal void TurnDown()
        {
            PhysState = PhysicalState.Down;
        }

        /// <summary>
        /// Raised by the LogState setter on every assignment, even when the value is the same.
        /// </summary>
        private void LogicalStateChange(LogicalState before, LogicalState after)
        {
            if (onLogicalStateChange != null)
            {
                onLogicalStateChange(this, before, after);
            }
        }


        private void OnTurnNormal()
        {
            if (onGLockTurnNormal != null)
            {
                onGLockTurnNormal(this);
            }
        }
        private void OnTurnDown()
        {
            if (onGLockTurnDown != null)
            {
                onGLockTurnDown(this);
            }
        }

        private void OnLockChange(bool before, bool after)
        {
            if (onGLockLockChange != null)
            {
                onGLockLockChange(this, before, after);
            }
        }

        /// <summary>
        /// Any cascade change on an added track re-evaluates the lock.
        /// </summary>
        private void track_onCascadeChange(Track track, CascadeEventArgs args)
        {
            CheckLock();
        }

        private void sendButton_OnDown(object sender, EventArgs e)
        {
            // A press with nothing buffered does nothing; otherwise the buffered state is applied
            // once and the buffer is cleared.
            if (HasStoredSendButtonState)
            {
                HasStoredSendButtonState = false;
                LogState = SendButtonState;
            }
        }
        private void Timer_OnTick(object sender, EventArgs e)
        {
            // Each tick re-evaluates the lock, so expiries and state changes reach
            // onGLockLockChange without a cascade change.
            CheckLock();
        }

        #endregion

        #region physical and logical state management
        /// <summary>
        /// Default and Locked count as locked only while the lock is physically Down, while
        /// Prepared, Given and Taken always count as locked. For example, Default with Normal gives
        /// false and Default with Down gives true.
        /// </summary>
        public bool IsLockedForRoute
        {
            get
            {
                var returnValue = false;

                switch (this.LogState)
                {
                    case (LogicalState.Default):
                    case (LogicalState.Locked):
                        //if the lock is OK, depend on the physical state
                        if (this.PhysState == PhysicalState.Down)
                        { returnValue = true; }
                        break;
                    case LogicalState.Prepared:
                        returnValue = true;
                        // prepare always locks, regardless of the switch state
                        break;
                    case (LogicalState.Given):
                        returnValue = true;
                        // if giver is down, signaling must treat the switch as locked
                        break;
                    case (LogicalState.Taken):
                        returnValue = true;
                        // if taken,  signaling must treat the switch as locked
                        break;

                }
                return returnValue;
            }
        }

        public void Unlock()
        {
            // Locked returns to Default and Prepared moves to Given; other states are left
            // unchanged.
            if (this.LogState == LogicalState.Locked)
            {
                this.LogState = LogicalState.Default;
            }
            else if (this.LogState == LogicalState.Prepared)
            {

                this.LogState = LogicalState.Given;
            }
        }

        internal bool TracksExpired()
        {
            // True when every item either has no countdown or has reached its unlock time, and
            // true for an empty list. Example: a lock time of 30 started at time t unlocks at
            // t+30, so the result is false at t+10 and true from t+30 on.
            bool returnValue = true;
            foreach (GLockItem item in this.Tracks)
            {
                if (item.UnlockTime != DateTime.MaxValue &&
                    item.UnlockTime > this.Timer.Now)
                {
                    returnValue = false;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Logical state waiting for the send button; LogicalStateEnum and IsFlashing read it
        /// whether or not HasStoredSendButtonState is set.
        /// </summary>
        LogicalState SendButtonState
        {
            get { return sendButtonState; }
            set
            {
                sendButtonState = value;
            }
        }

        /// <summary>
        /// Set when PhysState buffers a state, and cleared by the button press or by a return to
        /// Normal while LogState is Default.
        /// </summary>
        public bool HasStoredSendButtonState { get; set; }


        public enum LogicalState
        {
            Default = 0,
            Locked,
            Prepared,
            Given,
            Taken
        }

        public enum PhysicalState
        { Normal = 0, Down }

        LogicalState sendButtonState;
        PhysicalState physState;
        /// <summary>
        /// Only the changes Normal to Down and Down to Normal do anything, and the mapping reads
        /// LogState, not the buffered state.
        /// </summary>
        public PhysicalState PhysState
        {
            get { return this.physState; }
            private set
            {
                PhysicalState before = physState;
                physState = value;

                // Turning down: Default becomes Given and Locked becomes Prepared, either at once
                // or buffered behind the send button. Other logical states stay as they are, but
                // onGLockTurnDown still fires.
                if (before == PhysicalState.Normal && physState == PhysicalState.Down)
                {
                    if (this.LogState == LogicalState.Default)
                    {
                        if (HasSendButton)
                        {
                            SendButtonState = LogicalState.Given;
                            HasStoredSendButtonState = true;

                        }
                        else
                        {
                            this.LogState = LogicalState.Given;
                        }
                    }
                    else if (this.LogState == LogicalState.Locked)
                    {
                        if (HasSendButton)
                        {
                            SendButtonState = LogicalState.Prepared;
                           HasStoredSendButtonState = true;
                        }
                        else
                        {
                            this.LogState = LogicalState.Prepared;
                        }
                    }
                    this.OnTurnDown();
                }
                else if (before == PhysicalState.Down && physState == PhysicalState.Normal)
                {
                    // Turning back to Normal: Given becomes Default and Prepared becomes Locked,
                    // again buffered when a send button exists.
                    if (this.LogState == LogicalState.Given)
                    {
                        if (HasSendButton)
                        {
                            SendButtonState = LogicalState.Default;
                            HasStoredSendButtonState = true;
                        }
                        else
                        {
                            this.LogState = LogicalState.Default;
                        }
                    }
                    else if (this.LogState == LogicalState.Prepared)
                    {
                        if (HasSendButton)
                        {
                            SendButtonState = LogicalState.Locked;
                            HasStoredSendButtonState = true;
                        }
                        else
                        {
                            this.LogState = LogicalState.Locked;
                        }
                    }
                    else if (this.LogState == LogicalState.Default)
                    {
                        // Example: with a send button, Default plus a turn down buffers Given.
                        // Turning back before the press finds LogState still Default and drops the
                        // buffer.
                        if (HasSendButton)
                        {
                            SendButtonState = LogicalState.Default;
                            HasStoredSendButtonState = false;
                        }
                    }

                    this.OnTurnNormal();
                }
            }
        }

        /// <summary>
        /// called when the brakeman takes the lock for a cut relay operation
        /// </summary>
        public void Take()
        {
            // Only a Given lock can be taken; this does not check TracksExpired, which IsTakeable
            // adds.
            if (LogState == LogicalState.Given)
            {
                LogState = LogicalState.Taken;
            }
        }

        /// <summary>
        /// called when the brakeman puts back the lock after a cut relay operation
        /// </summary>
        public void Return()
        {
            // A Taken lock goes back to Given if the lock is still Down, otherwise to Default.
            if (PhysState == PhysicalState.Down)
            {
                if (this.LogState == LogicalState.Taken)
                {
                    this.LogState = LogicalState.Given;
                }
            }
            else
            {
                if (this.LogState == LogicalState.Taken)
                {
                    this.LogState = LogicalState.Default;
                }
            }
        }

        LogicalState logState;
        public LogicalState LogState
        {
            get { return this.logState; }
            set
            {
                // CheckLock is not called here, so a lock-change event caused by a new logical
                // state waits for the next tick or cascade change.
                LogicalState before = logState;
                logState = value;
                LogicalStateChange(before, logState);
            }
        }

        public bool Sounds
        {
            get { return sounds; }
            set { sounds = value; }
        }

        /// <summary>
        /// Determines if the lock should flash/
        /// </summary>
        public bool IsFlashing
        {
            // Flashes when locked for a route while physically Down. When not locked, it flashes
            // if the logical or buffered send-button state is Given.
            get
            {
                var returnValue = false;

                if (IsLockedForRoute && PhysState == PhysicalState.Down)
                {
                    returnValue = true;
                }
                else if (!IsLockedForRoute)
                {
                    if (this.LogState == LogicalState.Default &&
                        this.PhysState == PhysicalState.Down)
                    { returnValue = true; }
                    if (LogState == LogicalState.Given || SendButtonState == LogicalState.Given)
                        returnValue = true;
                }
                return returnValue;
            }

        }

        internal string PhysicalStateString()
        {
            return PhysState.ToString();
        }

        internal string LogicalStateString(bool flop)
        {
            return LogicalStateEnum(flop).ToString();
        }

        /// <summary>
        /// Starts from LogState. With a send button, when LogState and the buffered state are
        /// Default and Given in either order, the buffered state is drawn instead, so a pending
        /// change shows before the press. Example: LogState Default, buffered Given, flop false
        /// gives Yellow and flop true gives Dark.
        /// </summary>
        internal DrawState LogicalStateEnum(bool flop)
        {
            DrawState returnValue = DrawState.Dark;



            returnValue = ComputeDrawState(this.LogState, flop, returnValue);
            if (HasSendButton)
            {
                if ((this.LogState == LogicalState.Default && this.SendButtonState == LogicalState.Given) ||
                    (this.LogState == LogicalState.Given && this.SendButtonState == LogicalState.Default))
                {
                    returnValue = ComputeDrawState(this.SendButtonState, flop, returnValue);
                }
            }

            return returnValue;
        }

        private DrawState ComputeDrawState(LogicalState lState, bool flop, DrawState returnValue)
        {
            // flop alternates the drawing phase: Prepared switches between Red and Yellow and
            // Given between Dark and Yellow. Locked stays Red, Taken stays Yellow and Default
            // stays Dark. The passed-in value survives only for a state outside these five.
            switch (lState)
            {
                case (LogicalState.Default):
                    returnValue = DrawState.Dark;
                    break;
                case LogicalState.Locked:
                    returnValue = DrawState.Red;
                    break;
                case LogicalState.Prepared:
                    if (flop)
                    { returnValue = DrawState.Red; }
                    else
                    { returnValue = DrawState.Yellow; }
                    break;
                case LogicalState.Taken:
                    returnValue = DrawState.Yellow;
                    break;
                case LogicalState.Given:
                    if (flop)
                    {
                        returnValue = DrawState.Dark;
                    }
                    else
                    {
                        returnValue = DrawState.Yellow;
                    }
                    break;
            }
            return returnValue;
        }

        internal enum DrawState { Dark = 0, Red = 1, Yellow = 2 }

        public bool IsGiven
        {
            get { return LogState == LogicalState.Given; }
        }

        public bool IsTakeable
        {
            // Requires Given and every countdown expired.
            get { return this.IsGiven && TracksExpired(); }
        }

        public void SetExpiryTimes()
        {
            foreach (GLockItem item in Tracks.ToArray())
            {
                // Example: a lock time of 45 gives an UnlockTime 45 seconds after Timer.Now,
                // replacing any countdown already running.
                item.UnlockTime = this.Timer.Now.AddSeconds(item.lockTime);
            }
            CheckLock();
        }

        public void CancelExpiryTimes()
        {
            // Stops every countdown and forces Locked whatever the previous logical state was,
            // which raises onLogicalStateChange.
            foreach (GLockItem item in Tracks.ToArray())
            {
                item.UnlockTime = DateTime.MaxValue;
            }
            LogState = LogicalState.Locked;
            CheckLock();
        }

        /// <summary>
        /// Last lock state reported through onGLockLockChange; it is saved and loaded with the
        /// other state.
        /// </summary>
        public bool PreviousLocked { get; set; }

        private void CheckLock()
        {
            // Raises onGLockLockChange, passing old and new values, only when IsLockedForRoute
            // differs from PreviousLocked, then records the new value; no change raises nothing.
            var currentIsLocked = this.IsLockedForRoute;
            // process lock in -> out of lock event
            if (!currentIsLocked && PreviousLocked)
            {
                this.OnLockChange(this.PreviousLocked, currentIsLocked);
                this.PreviousLocked = false;
            }
            // process lock out -> in of lock event
            else if (currentIsLocked && !PreviousLocked)
            {
                this.OnLockChange(this.PreviousLocked, currentIsLocked);
                PreviousLocked = true;
            }
        }
        #endregion
    }
}
