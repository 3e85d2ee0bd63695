/*
 * Models one bridge as two linked state machines: a physical state (Normal or Down) and a logical
 * route-lock state (Default, Locked, Prepared, Given, Taken). Changing the physical state through
 * TurnDown or TurnNormal shifts the logical state, while Lock, Unlock, Take and Return set it
 * directly, and every logical assignment raises onLogicalStateChange. IsLockedForRoute, IsFlashing
 * and the draw-state methods read both states for routing and display. CheckLock compares the
 * current lock with a remembered flag to raise onLockChange on each edge. Track occupancy and
 * cascade references decide whether the bridge must stay locked, and Save and Load copy the states
 * to and from SimLoadSave.BridgeData.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using Common.Helpers;
using RenviRen.Serialization;
using RenviRen.UI;

namespace RenviRen.Infrastructure.Bridges
{
    [DebuggerDisplay("Name = {Name}")]
    public class Bridge
    {
        #region Fields

        /// <summary>
        /// Danger label shown for this bridge, or null when there is none; Warning toggles it, and
        /// HasDangerLabel and Save test it for null.
        /// </summary>
        public DangerLabel label;
        /// <summary>
        /// Orientation given to any label created by Warning or Load, and the prefix of the keys
        /// LabelLocation reads its offsets from.
        /// </summary>
        public DangerLabel.OrientationType labelOrientation;
        private PhysicalState _physState;
        private LogicalState _logState;
        /// <summary>
        /// Tracks of this bridge; their occupancy and cascade references decide MustLock and
        /// CanUnLock.
        /// </summary>
        private List<Track> _tracks = new List<Track>();

        #endregion

        #region Properties

        public BridgeGroup BridgeGroup { get; set; }

        public Point Location { get; set; }
        public string Name { get; set; }

        public Dictionary<string, string> FriendlyNames { get; set; }

        public List<Track> Tracks
        {
            get { return _tracks; }
        }

        #endregion

        #region Events

        public event OnBridgeTurnDown onBridgeTurnDown;
        public event OnBridgeTurnNormal onBridgeTurnNormal;
        public event OnBridgeLogicalStateChange onLogicalStateChange;
        public event OnBridgeLockChange onLockChange;
        public event OnWarningChange onWarningChange;

        #endregion

        #region Constructors

        public Bridge(string name, Point location, Dictionary<string, string> friendlyNames, IEnumerable< Track> tracks)
        {
            Name = name;
            Location = location;
            // Copies the entries into a new dictionary, so later changes to the caller's
            // dictionary do not reach this bridge.
            FriendlyNames = new Dictionary<string, string>(friendlyNames);
            _tracks.AddRange(tracks);
        }
        #endregion

        #region Methods

        public bool HasDangerLabel()
        {
            return (label != null);
        }
        
        /// <summary>
        /// Uses the dictionary indexer, so a language with no entry throws KeyNotFoundException
        /// instead of returning null.
        /// </summary>
        public string FriendlyName(string language)
        {
            return FriendlyNames[language];
        }

        /// <summary>
        /// Goes through the PhysState setter, so the logical state is adjusted and onBridgeTurnDown
        /// is raised when the bridge was Normal.
        /// </summary>
        internal void TurnDown()
        {
            PhysState = PhysicalState.Down;
        }

        internal void TurnNormal()
        {
            PhysState = PhysicalState.Normal;
        }

        private void OnTurnNormal()
        {
            if (onBridgeTurnNormal != null)
                onBridgeTurnNormal(this);
        }

        private void OnTurnDown()
        {
            if (onBridgeTurnDown != null)
                onBridgeTurnDown(this);
        }



        public PhysicalState PhysState
        {
            get { return _physState; }
            // Only the Normal-to-Down and Down-to-Normal edges do more than store the value;
            // assigning the current state again changes no logical state and raises no event.
            private set
            {
                PhysicalState previousState = _physState;
                _physState = value;

                //if just moved to a down state, adjust logical state
                if (previousState == PhysicalState.Normal && _physState == PhysicalState.Down)
                {
                    // Going down, Default becomes Given and Locked becomes Prepared, while
                    // Prepared, Given and Taken stay as they are. The logical change is made
                    // before onBridgeTurnDown fires, so its handlers already see the new logical
                    // state.
                    if (LogState == LogicalState.Default)
                        LogState = LogicalState.Given;
                    else if (LogState == LogicalState.Locked)
                        LogState = LogicalState.Prepared;

                    //OnBridgeDown
                    OnTurnDown();
                }
                else if (previousState == PhysicalState.Down && _physState == PhysicalState.Normal)
                {
                    // Coming back up reverses the same pairs: Given returns to Default and
                    // Prepared to Locked, while Taken is left for Return to resolve.
                    if (LogState == LogicalState.Given)
                        LogState = LogicalState.Default;
                    else if (LogState == LogicalState.Prepared)
                        LogState = LogicalState.Locked;
                    OnTurnNormal();
                }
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

        public LogicalState LogState
        {
            get { return _logState; }
            // Raises onLogicalStateChange on every assignment, even when the new value equals the
            // old one.
            set
            {
                LogicalState previous = _logState;
                _logState = value;
                LogicalStateChange(previous, _logState);
            }
        }

        private void LogicalStateChange(LogicalState before, LogicalState after)
        {
            if (onLogicalStateChange != null)
                onLogicalStateChange(this, before, after);
        }

        /// <summary>
        /// Colour to paint the bridge in; ComputeDrawState maps each logical state to one of these.
        /// </summary>
        internal enum DrawState
        {
            Dark,
            Red,
            Yellow
        }

        /// <summary>
        /// Dark is passed in as the fallback and is kept only if LogState matches no case.
        /// </summary>
        internal DrawState LogicalStateEnum(bool flop)
        {
            DrawState returnValue = DrawState.Dark;
            returnValue = ComputeDrawState(LogState, flop, returnValue);
            return returnValue;
        }

        /// <summary>
        /// Default is dark, Locked red and Taken yellow. Prepared and Given depend on the flop
        /// flag: Prepared is red when flop is true and yellow otherwise, Given is dark when flop is
        /// true and yellow otherwise. A caller that toggles flop on each redraw makes those two
        /// states blink.
        /// </summary>
        private DrawState ComputeDrawState(LogicalState lState, bool flop, DrawState returnValue)
        {
            switch (lState)
            {
                case LogicalState.Default:
                    returnValue = DrawState.Dark;
                    break;
                case LogicalState.Locked:
                    returnValue = DrawState.Red;
                    break;
                case LogicalState.Prepared:
                    if (flop)
                        returnValue = DrawState.Red;
                    else
                        returnValue = DrawState.Yellow;
                    break;
                case LogicalState.Given:
                    if (flop)
                        returnValue = DrawState.Dark;
                    else
                        returnValue = DrawState.Yellow;
                    break;
                case LogicalState.Taken:
                    returnValue = DrawState.Yellow;
                    break;
            }
            return returnValue;
        }

        public enum LogicalState
        {
            Default,
            Locked,
            Prepared,
            Given,
            Taken
        }

        /// <summary>
        /// True when the bridge is locked against routes while physically down; the remaining
        /// checks apply only to states that are not locked.
        /// </summary>
        public bool IsFlashing
        {
            get
            {
                bool flash = false;
                if (IsLockedForRoute && PhysState == PhysicalState.Down)
                    flash = true;
                else if (!IsLockedForRoute)
                {
                    if (LogState == LogicalState.Default && PhysState == PhysicalState.Down)
                        flash = true;
                    if (LogState == LogicalState.Given)
                        flash = true;
                }
                return flash;
            }
        }

        /// <summary>
        /// Prepared, Given and Taken always lock the bridge against routes; Default and Locked lock
        /// it only while the bridge is physically down.
        /// </summary>
        public bool IsLockedForRoute
        {
            get
            {
                bool locked = false;
                switch (LogState)
                {
                    case LogicalState.Default:
                    case LogicalState.Locked:
                        if (PhysState == PhysicalState.Down)
                            locked = true;
                        break;
                    case LogicalState.Prepared:
                        locked = true;
                        break;
                    case LogicalState.Given:
                        locked = true;
                        break;
                    case LogicalState.Taken:
                        locked = true;
                        break;
                }
                return locked;
            }
        }

        /// <summary>
        /// A bridge is safe for a route while it is not locked against one.
        /// </summary>
        public bool Safe
        {
            get { return !IsLockedForRoute; }
        }

        public enum PhysicalState
        {
            Normal,
            Down
        }

        /// <summary>
        /// Only a Given bridge can be taken; any other state is left as it is.
        /// </summary>
        internal void Take()
        {
            if (LogState == LogicalState.Given)
                LogState = LogicalState.Taken;
        }
        /// <summary>
        /// Acts only on a Taken bridge: Taken and Down goes back to Given, Taken and Normal goes to
        /// Default, and other logical states are not changed.
        /// </summary>
        public void Return()
        {
            //if we return it is either all the way to the default state
            //or back to the Given...
            if (PhysState == PhysicalState.Down)
            {
                if (LogState == LogicalState.Taken)
                    LogState = LogicalState.Given;
            }
            else
            {
                if (LogState == LogicalState.Taken)
                    LogState = LogicalState.Default;
            }
        }
        /// <summary>
        /// True when the bridge is Down and Given, or when it is in Default whatever its physical
        /// state; a Locked, Prepared or Taken bridge is never counted as returned.
        /// </summary>
        public bool IsReturned
        {
            get
            {
                bool returned = false;
                if (PhysState == PhysicalState.Down && LogState == LogicalState.Given)
                    returned = true;
                else if (LogState == LogicalState.Default)
                    returned = true;
                return returned;
            }
        }

        /// <summary>
        /// Unlocking is refused while any track of the bridge is occupied or carries a cascade
        /// reference; with no tracks it is always allowed.
        /// </summary>
        internal bool CanUnLock()
        {
            bool canUnlock = true;
            if (CCRefsExist())
                canUnlock = false;
            if (Occupied)
                canUnlock = false;

            return canUnlock;
        }

        /// <summary>
        /// Stops at the first occupied track; an empty track list counts as unoccupied.
        /// </summary>
        private bool Occupied
        {
            get
            {
                bool occupied = false;
                foreach (Track t in Tracks)
                    if (t.Occupied)
                    {
                        occupied = true;
                        break;
                    }
                return occupied;
            }
        }

        /// <summary>
        /// Lock state seen at the last CheckLock call; it is saved and loaded so edge detection
        /// carries on across a reload.
        /// </summary>
        private bool PreviousLocked { get; set; }

        /// <summary>
        /// Raises onLockChange only when IsLockedForRoute differs from the remembered value, then
        /// stores the new value; repeated calls with no change raise nothing.
        /// </summary>
        internal void CheckLock()
        {
            bool locked = IsLockedForRoute;
            if (!locked && PreviousLocked)
            {
                OnLockChange(PreviousLocked, locked);
                PreviousLocked = false;
            }
            else if (locked && !PreviousLocked)
            {
                OnLockChange(PreviousLocked, locked);
                PreviousLocked = true;
            }
        }

        private void OnLockChange(bool before, bool after)
        {
            if (onLockChange != null)
                onLockChange(this, before, after);
        }

        /// <summary>
        /// Reverses Lock: Locked goes to Default and Prepared to Given, while Default, Given and
        /// Taken are unchanged.
        /// </summary>
        internal void Unlock()
        {
            if (LogState == LogicalState.Locked)
                LogState = LogicalState.Default;
            else if (LogState == LogicalState.Prepared)
                LogState = LogicalState.Given;
        }

        /// <summary>
        /// Locked and Prepared are the locked counterparts of Default and Given; other states are
        /// left alone, so locking twice has no further effect.
        /// </summary>
        internal void Lock()
        {
            if (LogState == LogicalState.Default)
                LogState = LogicalState.Locked;
            else if (LogState == LogicalState.Given)
                LogState = LogicalState.Prepared;
        }

        /// <summary>
        /// Mirror of CanUnLock: true when any track is occupied or holds a cascade reference.
        /// </summary>
        internal bool MustLock()
        {
            bool mustLock = false;
            if (Occupied)
                mustLock = true;
            if (CCRefsExist())
                mustLock = true;
            return mustLock;
        }

        private bool CCRefsExist()
        {
            bool ccRefsExist = false;
            foreach (Track t in Tracks)
            {
                if (HasCCRef(t))
                {
                    ccRefsExist = true;
                    break;
                }
            }
            return ccRefsExist;
        }

        /// <summary>
        /// A track counts when any of its four cascade references, from or to either side, is set;
        /// a null track counts as having none.
        /// </summary>
        private bool HasCCRef(Track t)
        {
            bool hasCCRef = false;
            if (t != null)
                if (t.CascadeReferenceFromLeft != null || t.CascadeReferenceFromRight != null || t.CascadeReferenceToLeft != null || t.CascadeReferenceToRight != null)
                    hasCCRef = true;
            return hasCCRef;
        }

        /// <summary>
        /// Needs an "en" entry in FriendlyNames, because FriendlyName throws on a missing key.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} ({1})", Name, FriendlyName("en"));
        }

        /// <summary>
        /// Toggles the danger label. It creates one with the current labelOrientation when there is
        /// none and removes it when there is one, and in both cases raises onWarningChange through
        /// DrawLabel.
        /// </summary>
        internal void Warning()
        {
            if (label == null)
            {
                label = new DangerLabel(DangerLabel.ItemType.Signal, labelOrientation);
                DrawLabel(new EventArgs());
            }
            else
            {
                label = null;
                DrawLabel(new EventArgs());
            }
        }

        /// <summary>
        /// Stores both states, the lock edge flag and whether a label exists; only the label's
        /// presence is kept, not its contents.
        /// </summary>
        internal SimLoadSave.BridgeData Save()
        {
            var bridge = new SimLoadSave.BridgeData();
            bridge.name = Name;
            bridge.dangerlabel = (label != null) ? true : false;
            bridge.PhysicalState = PhysState;
            bridge.LogicalState = LogState;
            bridge.PreviousLocked = PreviousLocked;
            return bridge;
        }

        /// <summary>
        /// Writes the backing fields directly and skips the PhysState and LogState setters, so
        /// loading makes no logical adjustment and raises no turn or state-change events. Only a
        /// saved label raises onWarningChange.
        /// </summary>
        internal void Load(SimLoadSave.BridgeData data)
        {
            _physState = data.PhysicalState;
            _logState = data.LogicalState;
            PreviousLocked = data.PreviousLocked;
            if (data.dangerlabel)
            {
                label = new DangerLabel(DangerLabel.ItemType.Signal, labelOrientation);
                DrawLabel(new EventArgs());
            }
        }
        #endregion

        /// <summary>
        /// Raises onWarningChange; it is virtual, so a subclass can change how a label change is
        /// reported.
        /// </summary>
        public virtual void DrawLabel(EventArgs eventArgs)
        {
            if (onWarningChange != null)
                onWarningChange(this, eventArgs);
        }

        /// <summary>
        /// Reads the label offset for the current orientation from the tree under "Signal", using
        /// keys that end in _X and _Y, and adds it to Location. For example, offsets 10 and -5 on a
        /// bridge at (100, 200) give (110, 195). A value that is not numeric makes Convert.ToInt32
        /// throw.
        /// </summary>
        internal Point LabelLocation(XMLTree dangerLabelTree)
        {
            object[] signalX = { "Signal", labelOrientation.ToString() + "_X" };
            object[] signalY = {"Signal", labelOrientation.ToString() + "_Y"};
            string y = dangerLabelTree.GetString(signalY);
            return new Point(Convert.ToInt32(dangerLabelTree.GetString(signalX)) + this.Location.X, Convert.ToInt32(y) + this.Location.Y);
        }
    }
}
