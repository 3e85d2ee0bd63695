using System;
using System.Drawing;
using System.Collections.Generic;
using System.Text;

using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Crossings;
using RenviRen.UI;
using RenviRen.UI.Buttons;
using RenviRen.Interlocking;
using RenviRen.Vehicles;
using RenviRen.GamePlay.FreeShunting;
using RenviRen.Serialization;

using Common.Helpers;
using Common.TileTypes;
using Common.Multiplayer.MPTypes;

namespace RenviRen
{
    /// <summary>
    /// The available aspects for this signal.
    /// -1 & -2 Aspects are for a special "VCVL" signal only.
    /// </summary>
    public class Signal
    {
        public const double SUBSIDIARYSIGNALDURATION = 90;
        public const int SUBSIDIARYMAXSPEED = 40;
        
        /// <summary>
        /// Define the available visual aspects. These depend on whether the signal allows these aspects.
        /// </summary>
        public enum VisualAspect
        {
            Normal = 0,
            Activated = 1,
            Proceed = 2,
            TurnedDown = 3,
            TurnedDownActivated = 4,
            TurnedDownProceed = 5,
            TurnedUp = 6,
            TurnedUpProceed = 7,
            TurnedUpActivated = 8
        }

        /// <summary>
        /// The types of signals supported by the simulator.
        /// </summary>
        public enum SignalType
        {
            VCVLInvisible = -2,
            VCVL = -1,
            Right = 0,
            Left = 1,
            RightUp = 2,
            RightDown = 3,
            LeftUp = 4,
            LeftDown = 5,
            RightUpUp = 6,
            RightDownDown = 7,
            LeftUpUp = 8,
            LeftDownDown = 9,
            LeftVerticalDown = 10,
            RightVerticalUp = 11,
            Right45Up = 12,
            Right45Down = 13,
            Left45Up = 14,
            Left45Down = 15,
            LeftverticalUp = 16,
            RightNoTrack = 20
        }

        /// <summary>
        /// Used by multiplayer to determine whether the signal is automatic, or overridden by play.
        /// </summary>
        public bool IsAutomaticPermissive
        {
            get;
            set;
        }

        /// <summary>
        /// The free shunting region this signal belongs to.
        /// </summary>
        public FreeShuntingRegion ShuntRegion
        {
            get;
            set;
        }

        /// <summary>
        /// Whether free shunting is active in the region of this signal.
        /// </summary>
        public bool FreeShuntingActive
        {
            get
            {
                bool active = false;
                if (ShuntRegion != null && ShuntRegion.IsActive)
                {
                    active = true;
                }
                return active;
            }
        }

        public class AutoHandler
        {
            /// <summary>
            /// Whether this is the default value for the designer to set the signal. Typically ignored by operational mode.
            /// </summary>
            public bool IsDefault
            {
                get;
                private set;
            }

            /// <summary>
            /// Instructs the signal whether to automatically call down a route or put in a call-on (Rangierhilfe).
            /// </summary>
            public enum HandleType
            { 
                NoCall,
                Call,
                Permission,
            }

            /// <summary>
            /// Whether to set a simple call-down or permission.
            /// </summary>
            public HandleType Type
            {
                get;
                private set;
            }

            /// <summary>
            /// The priority of the automatic simulation
            /// </summary>
            public int Priority
            {
                get;
                private set;
            }

            /// <summary>
            /// Simulator-defined target track.
            /// </summary>
            public Track Target
            {
                get;
                private set;
            }

            /// <summary>
            /// Creates an automatic call.
            /// </summary>
            /// <param name="IsDefault">Whether to default to this call.</param>
            /// <param name="Type">The call type.</param>
            /// <param name="TargetTrack">The designer-defined target track.</param>
            /// <param name="Priority">The priority of the automatic simulation.</param>
            public AutoHandler(bool IsDefault, HandleType Type, Track TargetTrack, int Priority)
            {
                this.IsDefault = IsDefault;
                this.Type = Type;
                this.Priority = Priority;
                Target = TargetTrack;
            }
        }

        private DateTime timeToProceed = DateTime.MinValue;

        /// <summary>
        /// Time that needs to elapse since the signal aspect was called, before allowing the signal to proceed.
        /// Used by Kissing, and possibly other scenarios as well.
        /// </summary>
        public DateTime TimeToProceed
        {
            get { return timeToProceed; }
            set { timeToProceed = value; }
        }

        /// <summary>
        /// Whether to hold back proceeding the signal, in order to create some slack time in dum/casual interlockings.
        /// </summary>
        public bool DelaySignalToProceed
        {
            get { return delaySignalToProceed; }
            set { delaySignalToProceed = value; }
        }
        /// <summary>
        /// The amount of time to hold back proceeding the signal, in order to create some slack time in dum/casual interlockings.
        /// </summary>
        public int MilliSecondsToDelay
        {
            get { return milliSecondsToDelay; }
            set { milliSecondsToDelay = value; }
        }

        /// <summary>
        /// The default value of <see cref="MilliSecondsToDelay"/>, used by the signal box to reset to a new route.
        /// </summary>
        public int DefaultMilliSecondsToDelay
        {
            get { return defaultMilliSecondsToDelay; }
            internal set { defaultMilliSecondsToDelay = value; }
        }

        private int distanceFromTrackEnd = 5;
        private int distanceFromSignalBox;

        /// <summary>
        /// The boundary threshold distance on the first track, after which the route is freed if a signal in the opposite direction becomes available,
        /// or if the interlocking re-evaluates to let a conflicting train route pass.
        /// </summary>
        public int DistanceFromTrackEnd
        {
            get { return distanceFromTrackEnd; }
            set { distanceFromTrackEnd = value; }
        }

        /// <summary>
        /// The distance the signal box is from this signal, also the boundary threshold distance for setting up routes.
        /// </summary>
        public int DistanceFromSignalBox
        {
            get { return distanceFromSignalBox; }
            set
            {
                // A negative value stands for no limit and is stored as int.MaxValue.
                if (value >= 0)
                {
                    distanceFromSignalBox = value;
                }
                else
                {
                    distanceFromSignalBox = int.MaxValue; 
                }
            }
        }

        /// <summary>
        /// The multiplayer route lock for a permissive signal (fixed routing for other trains that conflicts with the dynamic nature of automatic signal grouping)
        /// </summary>
        public Route RouteLock
        {
            get
            {
                return routeLock;
            }
            set
            {
                // Only train routes or null are accepted. Any other route type is ignored and the
                // old lock remains.
                if (value != routeLock)
                {
                    if (value != null)
                    {
                        if (value.TypeOfRoute == Route.RouteType.Train)
                        {
                            routeLock = value;
                        }
                    }
                    else
                    {
                        routeLock = value;
                    }
                }
            }
        }
        /// <summary>
        /// Whether the route lock is still present (used for the conflicting train route).
        /// </summary>
        public bool IsRouteLocked
        {
            get 
            {
                return RouteList.CheckLockedTrainRouteGermany(RouteLock, simulation); 
            }
        }

        private Route routeLock;
        private bool isPermissive = false;

        /// <summary>
        /// Whether the signal group manager wants to lock the route because another signal in the opposite direction is using the track.
        /// </summary>
        public bool IsAutomaticSignalRouteLocked
        {
            get
            {
                bool val = false;
                if ((StartTrack != null) && (IsAutomaticPermissive) && (StartTrack.CascadeDirection != Direction.Neutral))
                {
                    val = true;
                }
                return val;
            }
        }
        private bool delaySignalToProceed = false;
        private int milliSecondsToDelay;
        private int defaultMilliSecondsToDelay;

        /// <summary>
        /// Whether this is a virtual signaling location, for cab signals, approach controls, waterman apparatus, RETB, etc.
        /// </summary>
        public bool IsVirtual
        {
            get;
            set;
        }
        /// <summary>
        /// Whether this is a automated control signal.
        /// </summary>
        public bool IsAutomated
        {
            get;
            set;
        }

        /// <summary>
        /// Always true, with the exception of ISL_VCVL_3_Invisible
        /// </summary>
        public bool IsVisual
        {
            get {return !(Type == SignalType.VCVLInvisible); }
        }

        /// <summary>
        /// True when the signal is VCVL or VCVLInvisible
        /// </summary>
        public bool IsVCVL
        {
            get { return (Type == SignalType.VCVLInvisible || Type == SignalType.VCVL); }
        }

        /// <summary>
        /// True when the signal aspect is for a permissive (not a proper signal with track settings, or a default).
        /// </summary>
        public bool IsPermissive
        {
            get
            {
                return isPermissive;
            }
            set
            {
                isPermissive = value;
            }
        }

        private List<Track> permissiveTracks;

        /// <summary>
        /// List of permissive tracks for the signal group manager to query.
        /// </summary>
        private List<Track> PermissiveTracks
        {
            get
            {
                if (permissiveTracks == null)
                {
                    permissiveTracks = new List<Track>();
                }
                return permissiveTracks;
            }
        }

        /// <summary>
        /// Add a permissive track to the signal group manager.
        /// </summary>
        /// <param name="track">The permissive track to include.</param>
        public void AddPermissiveTrack(Track track)
        {
            if (!PermissiveTracks.Contains(track))
            {
                PermissiveTracks.Add(track);
            }
        }
        /// <summary>
        /// Whether the signal has a danger label (like [X]), causing the associated virtual signals to provide an automatic halt.
        /// </summary>
        public bool HasDangerLabel()
        {
            return (label != null);
        }
        public DangerLabel label;
        private List<Signal> heavyTriggers;
        private List<Signal> HeavyTriggers { get { return heavyTriggers; } }
        /// <summary>
        /// Add a signal that will trigger a heavy stop sign (for long freight trains).
        /// </summary>
        public void AddHeavyTrigger(Signal trigger)
        {
            if (heavyTriggers == null)
            {
                heavyTriggers = new List<Signal>();
            }
            if (!HeavyTriggers.Contains(trigger))
            {
                HeavyTriggers.Add(trigger);
            }
        }

        /// <summary>
        /// This indicates that a very long stopping distance should be expected whilst approaching this signal.
        /// Only used for virtual signals.
        /// </summary>
        public bool HeavySignActive
        {
            get
            {
                bool show = false;
                if (HeavyTriggers != null)
                {
                    foreach (Signal sig in HeavyTriggers)
                    {
                        if (sig.IsDriverShouldExpectStop)
                        {
                            show = true;
                            break;
                        }
                    }
                }
                else
                {
                    show = false;
                }

                return show;
            }
        }

        /// <summary>
        /// Whether the signal should trigger a heavy sign active (for long freight trains)
        /// </summary>
        public bool HasHeavySign
        {
            get
            {
                return HeavyTriggers != null && HeavyTriggers.Count > 0;
            }
        }

        public DangerLabel.OrientationType labelOrientation;
        /// <summary>
        /// The simulation class handler for signals.
        /// </summary>
        public Simulation.Sim simulation;
        private Track firstTrack;

        /// <summary>
        /// First track on the route (beyond the signal)
        /// </summary>
        public Track FirstTrack
        {
            get
            {
                return firstTrack;
            }
            set
            {
                firstTrack = value;
            }
        }
        private Track startTrack;

        /// <summary>
        /// The start track on the route (from the signal to the buffer stop). This is also a cascade path.
        /// </summary>
        public Track StartTrack
        {
            get { return startTrack; }
            set { startTrack = value; }
        }
        private VisualAspect visualaspect;
        private Point location;
        private int number;
        private string description;
        private SignalType type;
        private bool allowup;
        private bool canSeeHeadedTowards = false;
        private string headedTowards;
        private bool enabledForProceed = false;

        /// <summary>
        /// Whether this signal has been enabled.
        /// </summary>
        public bool EnabledForProceed
        {
            get { return enabledForProceed; }
            set { enabledForProceed = value; }
        }
        private System.Resources.ResourceManager rm;
        private XMLTree soundTree;

        /// <summary>
        /// Whether the signal can be seen approaching in a slower train in game.
        /// </summary>
        public bool CanSeeHeadedTowards
        {
            get { return canSeeHeadedTowards; }
            set { canSeeHeadedTowards = value; }
        }

        /// <summary>
        /// The tracks that this signal is headed towards. Used by the AI.
        /// </summary>
        public string HeadedTowards
        {
            get { return headedTowards; }
            set { headedTowards = value; }
        }

        /// <summary>
        /// Tests whether the signal is headed in the right direction for a given AI train's consist name.
        /// </summary>
        public bool IsHeadedCorrectDirection(string desiredHeadedTowards)
        {
            bool headedCorrectDirection = false;

            if (string.IsNullOrEmpty(desiredHeadedTowards))
            {
                headedCorrectDirection = true;
            }
            else
            {
                string[] parsedHeadedSignal = ParseHeadedTowards();

                if (parsedHeadedSignal.Length == 0)
                {
                    headedCorrectDirection = true;
                }
                else
                {
                    foreach (string str in parsedHeadedSignal)
                    {
                        if (str.Equals(desiredHeadedTowards))
                        {
                            headedCorrectDirection = true;
                            break;
                        }
                    }
                }
            }

            return headedCorrectDirection;
        }

        /// <summary>
        /// Get the tracks that this signal is displaying for the AI, in a readable format.
        /// </summary>
        public string HeadedTowardsFriendly()
        {
            string output = "";

            string[] parsed = ParseHeadedTowards();

            if (parsed.Length == 1)
            {
                output = parsed[0];
            }
            else
            {
                for (int i = 0; i < parsed.Length; i++)
                {
                    if (i + 1 < parsed.Length)
                    {
                        // The ternary is always true inside this branch, so items are joined with
                        // commas.
                        output += parsed[i] + ((i + 1 < parsed.Length) ? ", " : "");
                    }
                    else
                    {
                        output += parsed[i];
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Subsequent to the splitting of <see cref="HeadedTowards"/> with an underscore character.
        /// </summary>
        private string[] ParseHeadedTowards()
        {
            char[] split = new char[] { '_' };
            if (headedTowards == null)
            {
                headedTowards = "";
            }
            // An empty or null list yields no entries, which IsHeadedCorrectDirection treats as
            // any direction.
            return headedTowards.Split(split, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Distance that the signal can be seen at, in metres.
        /// </summary>
        public double VisibleAt
        {
            get { return visibleAt; }
            set { visibleAt = value; }
        }
        private double visibleAt;
        private int maxAllowedSpeedAtSignal; //Km/h
        /// <summary>
        /// The maximum allowed speed at the signal, according to the signal speed (for a restricting signal).
        /// </summary>
        public int MaxAllowedSpeedAtSignal
        {
            get { return maxAllowedSpeedAtSignal; }
            set{maxAllowedSpeedAtSignal = value;}
        }

        public event OnPress OnPress;

        public event OnPull OnPull;

        public event OnTurnUp OnTurnUp;

        public event OnTurnDown OnTurnDown;

        public event OnTurnNormal OnTurnNormal;

        public event OnTurnDownProceed OnTurnDownProceed;

        public event OnTurnUpProceed OnTurnUpProceed;

        public event OnProceed OnProceed;

        public event OnNormalDown OnTurnDownNormal;

        public event OnNormalUp OnTurnUpNormal;

        public event OnNormal OnNormal;

        public event OnActivated OnActivated;

        public event OnStop OnStop;

        public event OnWarningChange onWarningChange;

        public event OnDeserializeSignal onDeserializeSignal;

        public event LogAspectChange onLogAspectChange;

        public event TilePanelUpdateRequired onTilePanelUpdateRequired;

        private bool previewEnabled = false;
        protected Direction VCVLDirection;

        /// <summary>
        /// Tells the designer to force refresh the tile panel so calling signals appear.
        /// </summary>
        public void UpdateTilePanel()
        {
            if (onTilePanelUpdateRequired != null)
            {
                onTilePanelUpdateRequired(this);
            }

            UpdateMP();
        }

        private static Random rand = new Random();

        /// <summary>
        /// Creates a signal.
        /// </summary>
        public Signal(int number, Point location, SignalType type, bool allowUp, bool allowDown, bool allowTurnedDownOnly, string description, DangerLabel.OrientationType labelOrientation, double VisibleAt, bool canSeeHeadedTowards, System.Resources.ResourceManager rm, XMLTree soundTree, int MaxSpeed, int SecondsToDelay, int distanceFromSignalBox, int revokeNormalTime, int revokeROSTime, bool canRevokequickly, bool coupledThrough)
        {
            this.location = location;
            this.number = number;
            // The class prefix is removed first, then V_, A_ and P_ in that fixed order. For
            // example, "DM_V_A_x" becomes "x" as a main, virtual, automated signal.
            description = ClassifySignalsForGermany(description);
            if (description.StartsWith("V_"))
            {
                description = description.Substring(2);
                IsVirtual = true;
            }
            if (description.StartsWith("A_"))
            {
                description = description.Substring(2);
                IsAutomated = true;
            }
            if (description.StartsWith("P_"))
            {
                description = description.Substring(2);
                IsAutomaticPermissive = true;
            }
            this.description = description;
            this.type = type;
            allowup = allowUp;
            this.allowDown = allowDown;
            AllowTurnedDownOnly = allowTurnedDownOnly;
            this.VisibleAt = VisibleAt;
            this.labelOrientation = labelOrientation;
            AllowCoupledThrough = coupledThrough;
            // Both Any orientations resolve to Up or Down, about even odds.
            if (labelOrientation == DangerLabel.OrientationType.AnyVert)
            {
                int chance = rand.Next(1000);
                this.labelOrientation = (chance > 500) ? DangerLabel.OrientationType.Up : DangerLabel.OrientationType.Down;
            }
            else if (labelOrientation == DangerLabel.OrientationType.AnyHorz)
            {
                int chance = rand.Next(1000);
                this.labelOrientation = (chance > 500) ? DangerLabel.OrientationType.Up : DangerLabel.OrientationType.Down;
            }
            CanSeeHeadedTowards = canSeeHeadedTowards;
            this.rm = rm;
            this.soundTree = soundTree;
            visualaspect = VisualAspect.Normal;
            maxAllowedSpeedAtSignal = MaxSpeed;
            DistanceFromSignalBox = distanceFromSignalBox;
            RevokeDurationNormal = revokeNormalTime;
            RevokeDurationROS = revokeROSTime;
            CanRevokeTimeless = canRevokequickly;
            // Seconds are stored as milliseconds, for example 3 becomes 3000. The default keeps
            // this value for later resets.
            milliSecondsToDelay = SecondsToDelay * 1000;
            defaultMilliSecondsToDelay = milliSecondsToDelay;
        }

        ~Signal()
        {
            attachedRoute = null;
            description = null;
            headedTowards = null;
            label = null;
            rm = null;
            simulation = null;
            soundTree = null;
        }

        /// <summary>
        /// Whether the Scenario Designer has asked to preview the lights.
        /// </summary>
        public bool PreviewEnabled
        {
            get { return previewEnabled; }
            set
            {
                if (previewEnabled != value)
                {
                    previewEnabled = value;
                    if (onWarningChange != null)
                        onWarningChange(this, new EventArgs());
                }
            }
        }
        private bool allowDown = true;

        /// <summary>
        /// Whether the signal can be turned up.
        /// </summary>
        public bool AllowedUp
        {
            get { return allowup; }
        }

        /// <summary>
        /// Whether the signal can be turned down.
        /// </summary>
        public bool AllowedDown
        {
            get { return allowDown; }
        }

        /// <summary>
        /// Whether the signal can only be turned down (if no aspect is lit yet).
        /// </summary>
        public bool AllowTurnedDownOnly
        {
            get;
            set;
        }

        /// <summary>
        /// Whether the signal can be routed through.
        /// </summary>
        public bool AllowCoupledThrough
        {
            get;
            set;
        }

        /// <summary>
        /// Replaces the icon on the scenario screen to indicate to the driver that this signal required rolling on the scenario to ring the doorbell.
        /// </summary>
        public bool CallOn
        {
            get;
            set;
        }

        /// <summary>
        /// Signal aspect getter/setter.
        /// </summary>
        public VisualAspect SignalAspect
        {
            get
            {
                // A permissive aspect is computed, not stored. It shows Proceed only if no
                // permissive track cascades against the signal direction and none is occupied, and
                // the first such hit in list order decides. An empty track list gives Proceed.
                if (IsPermissive)
                {
                    bool routeCheckOK = true;
                    bool occupationCheckOK = false;
                    foreach (Track track in PermissiveTracks)
                    {
                        if ((track.CascadeDirection != Direction.Neutral) && (track.CascadeDirection != SignalDirection))
                        {
                            routeCheckOK = false;
                            break;
                        }
                        if (track.Occupied)
                        {
                            occupationCheckOK = true;
                            break;
                        }
                    }

                    if (routeCheckOK && !occupationCheckOK)
                    {
                        return VisualAspect.Proceed;
                    }
                    else 
                    {
                        return VisualAspect.Normal;
                    }
                }
                else
                {
                    return visualaspect;
                }
            }
            set
            {
                // The setter has three exclusive branches: automatic permissive signals take any
                // value, cover signals take any value and mirror it to their partner, and ordinary
                // signals only accept the transitions listed in the switch. A permissive signal
                // that is not automatic permissive ignores the value, because its getter derives
                // the aspect from its permissive tracks.
                VisualAspect initial = visualaspect;

                if (IsAutomaticPermissive)
                {
                    visualaspect = value;
                    if (IsStop)
                    {
                        NextMainSignal = null;
                    }
                    else
                    {
                        int Distance = 0;
                        NextMainSignal = FindNextSignal(out Distance);
                        if (Distance > 0)
                        {
                            NextMainSignalDistance = Distance;
                        }
                        else
                        {
                            NextMainSignal = null;
                        }
                    }
                    UpdateTilePanel();
                }
                else if (IsCoverSignal)
                {
                    // Mirroring happens only when both this signal and its partner differ from the
                    // new value. This stops the two partners from recursing into each other
                    // endlessly.
                    bool OverCross = false;
                    if ((visualaspect != value) && (CoverSignalPartner != null) && (CoverSignalPartner.SignalAspect != value))
                    {
                        OverCross = true;
                    }
                    visualaspect = value;
                    if (OverCross == true)
                    {
                        CoverSignalPartner.SignalAspect = value;
                    }
                    if (visualaspect == VisualAspect.Proceed)
                    {
                        if (FirstTrack != null)
                        {
                            targetSpeed = FirstTrack.MaxSpeed;
                        }
                        else if (StartTrack != null)
                        {
                            targetSpeed = StartTrack.MaxSpeed;
                        }
                        else
                        {
                            //This would most likely be a faulty signal.
                            targetSpeed = 25;
                        }
                    }
                    else
                    {
                        targetSpeed = 0;
                    }
                    UpdateTilePanel();
                }
                else if (IsPermissive == false)
                {
                    // Proceed aspects are reached only from the matching Activated aspect. For
                    // example, setting Proceed while the signal shows Normal is ignored, so
                    // callers must activate first.
                    switch (value)
                    {
                        case VisualAspect.Proceed:
                            if (visualaspect == VisualAspect.Activated)
                            {
                                visualaspect = value;
                                onProceed(new EventArgs());
                                WasProceed = true;
                            }
                            break;
                        case VisualAspect.TurnedUpProceed:
                            if (visualaspect == VisualAspect.TurnedUpActivated)
                            {
                                visualaspect = value;
                                onTurnUpProceed(new EventArgs());
                                WasProceed = true;
                            }
                            break;
                        case VisualAspect.TurnedDownProceed:
                            if (visualaspect == VisualAspect.TurnedDownActivated)
                            {
                                visualaspect = value;
                                onTurnDownProceed(new EventArgs());
                                WasProceed = true;
                            }
                            break;
                        // The checks run in order on the same field. Once one matches and sets
                        // Normal, the later checks all fail, so at most one handler fires before
                        // onStop.
                        case VisualAspect.Normal:
                            if (visualaspect == VisualAspect.Proceed)
                            {
                                visualaspect = value;
                                onNormal(new EventArgs());
                            }
                            if (visualaspect == VisualAspect.TurnedDown)
                            {
                                visualaspect = value;
                                onNormal(new EventArgs());
                            }
                            if (visualaspect == VisualAspect.TurnedUp)
                            {
                                visualaspect = value;
                                onNormal(new EventArgs());
                            }
                            if (visualaspect == VisualAspect.TurnedDownProceed)
                            {
                                visualaspect = value;
                                onNormal(new EventArgs());
                            }
                            if (visualaspect == VisualAspect.TurnedUpProceed)
                            {
                                visualaspect = value;
                                onTurnNormal(new EventArgs());
                                WasProceed = true;
                            }
                            if (visualaspect == VisualAspect.Activated)
                            {
                                visualaspect = value;
                                onNormal(new EventArgs());
                            }
                            if (visualaspect == VisualAspect.TurnedDownActivated)
                            {
                                visualaspect = value;
                                onNormal(new EventArgs());
                            }
                            if (visualaspect == VisualAspect.TurnedUpActivated)
                            {
                                visualaspect = value;
                                onNormal(new EventArgs());
                            }
                            // onStop is raised even when the aspect was already Normal. It
                            // therefore also runs UpdateMP and the train descriptor transfer on
                            // every request to go to Normal.
                            onStop(new EventArgs());
                            ProcessStopThruButtons();
                            break;
                        case VisualAspect.TurnedDown:
                            if (visualaspect == VisualAspect.TurnedDownProceed)
                            {
                                visualaspect = value;
                                onTurnDownNormal(new EventArgs());
                                onStop(new EventArgs());
                                WasProceed = true;
                            }
                            if (visualaspect == VisualAspect.Normal)
                            {
                                visualaspect = value;
                            }
                            else if (visualaspect == VisualAspect.TurnedDownActivated)
                            {
                                visualaspect = value;
                                onTurnDownNormal(new EventArgs());
                            }
                            break;
                        case VisualAspect.TurnedUp:
                            if (visualaspect == VisualAspect.TurnedUpProceed)
                            {
                                visualaspect = value;
                                onTurnUpNormal(new EventArgs());
                                onStop(new EventArgs());

                                // With a route attached, the aspect is forced back to
                                // TurnedUpProceed and the route is re-set. The onTurnUpNormal and
                                // onStop events have still fired at this point.
                                if (attachedRoute != null)
                                {
                                    //This is very important; this stops the signal going from TurnedUpProceed to TurnedUp when normally it is required to stay as is, and breaks the route.
                                    visualaspect = VisualAspect.TurnedUpProceed;
                                    attachedRoute.Active = true;
                                    Interlocking.Interlocking.SetRoute(simulation, attachedRoute);
                                }
                            }
                            else if (visualaspect == VisualAspect.TurnedUpActivated)
                            {
                                visualaspect = value;
                                onTurnUpNormal(new EventArgs());
                            }
                            break;
                        case VisualAspect.Activated:
                            if (!FreeShuntingActive)
                            {
                                visualaspect = value;
                                onActivated(new EventArgs());
                            }
                            break;
                        case VisualAspect.TurnedUpActivated:
                            if ((visualaspect != VisualAspect.Proceed) && (!FreeShuntingActive))
                            {
                                visualaspect = value;
                                onActivated(new EventArgs());
                            }
                            break;
                        case VisualAspect.TurnedDownActivated:
                            if ((visualaspect != VisualAspect.Proceed) && (!FreeShuntingActive))
                            {
                                visualaspect = value;
                                onActivated(new EventArgs());
                            }
                            break;
                        default:
                            visualaspect = value;
                            break;
                    }

                        // The next main signal is recomputed after every set, even when the
                        // transition was rejected. A stop aspect also clears IsDisabled.
                        if (IsStop)
                        {
                            NextMainSignal = null;
                            IsDisabled = false;
                        }
                        else
                        {
                            // A distance of 0 means no track was walked, so the found signal is
                            // discarded. The NextMainSignal setter then resets the distance to 0.
                            int Distance = 0;
                            NextMainSignal = FindNextSignal(out Distance);
                            if (Distance > 0)
                            {
                                NextMainSignalDistance = Distance;
                            }
                            else
                            {
                                NextMainSignal = null;
                            }
                        }

                        if (initial != visualaspect)
                        {
                            UpdateTilePanel();
                        }

                    
                }
                // Any stop aspect clears the AI destination list, whichever branch ran.
                if (IsStop)
                {
                    HeadedTowards = null;
                }

                // The log event compares against the backing field, not the derived permissive
                // aspect. Permissive signals therefore never log.
                if (initial != visualaspect)
                {
                    if (onLogAspectChange != null)
                    {
                        onLogAspectChange(this, visualaspect);
                    }
                }
            }
        }
        private string signalTypeDescription = string.Empty;
        /// <summary>
        /// The direction that the signal points in, based on the SignalType.
        /// </summary>
        public Direction SignalDirection
        {
            get
            {
                Direction dir = Direction.Left;

                switch (Type)
                {
                    case SignalType.Right: dir = Direction.Right; break;
                    case SignalType.RightNoTrack: dir = Direction.Right; break;                
                    case SignalType.Left: dir = Direction.Left; break;
                    case SignalType.RightUp: dir = Direction.Right; break;
                    case SignalType.RightDown: dir = Direction.Right; break;
                    case SignalType.LeftUp: dir = Direction.Left; break;
                    case SignalType.LeftDown: dir = Direction.Left; break;
                    case SignalType.RightUpUp: dir = Direction.Right; break;
                    case SignalType.RightDownDown: dir = Direction.Right; break;
                    case SignalType.LeftUpUp: dir = Direction.Left; break;
                    case SignalType.LeftDownDown: dir = Direction.Left; break;
                    case SignalType.LeftVerticalDown: dir = Direction.Left; break;
                    case SignalType.RightVerticalUp: dir = Direction.Right; break;
                    case SignalType.Right45Up: dir = Direction.Right; break;
                    case SignalType.Right45Down: dir = Direction.Right; break;
                    case SignalType.Left45Up: dir = Direction.Left; break;
                    case SignalType.Left45Down: dir = Direction.Left; break;
                    case SignalType.VCVL: dir = VCVLDirection; break;
                    case SignalType.VCVLInvisible: dir = VCVLDirection; break;                       
                }
                return dir;
            }
        }

        /// <summary>
        /// The location in pixels of the signal on the screen.
        /// </summary>
        public Point Location
        {
            get { return location; }
        }

        /// <summary>
        /// The signal ID Number.
        /// </summary>
        public int Number
        {
            get { return number; }
        }

        /// <summary>
        /// The signal Description (e.g. “C5G”, “VCVL21” etc.) This is parsed from the Signal ID set in Street Editor.
        /// </summary>
        public string Description
        {
            get { return description; }
        }

        private bool manualLocked = false;

        /// <summary>
        /// Signal aspects implemented so that this can't be automatically changed.
        /// </summary>
        public bool ManualLocked 
        {
            get { return manualLocked; }
            set
            {
                manualLocked = value;
                // Locking forces the aspect to Normal through the setter, which refreshes the
                // panel only if the aspect changed.
                if (manualLocked && SignalAspect != VisualAspect.Normal)
                {
                    SignalAspect = VisualAspect.Normal;
                }
                else 
                {
                    UpdateTilePanel();
                }
            }
        }

        /// <summary>
        /// Tells whether this signal is turned up.
        /// </summary>
        public bool TurnedUp
        {
            get
            {
                return (SignalAspect == VisualAspect.TurnedUpActivated || SignalAspect == VisualAspect.TurnedUp || SignalAspect == VisualAspect.TurnedUpProceed);
            }
        }

        /// <summary>
        ///Tells whether this signal is turned down.
        /// </summary>
        public bool TurnedDown
        {
            get
            {
                return (SignalAspect == VisualAspect.TurnedDownActivated || SignalAspect == VisualAspect.TurnedDown || SignalAspect == VisualAspect.TurnedDownProceed);
            }
        }

        /// <summary>
        ///Tells whether this signal is turned normal.
        /// </summary>
        public bool TurnedNormal
        {
            get
            {
                return !TurnedDown && !TurnedUp;
            }
        }

        /// <summary>
        /// Type of this signal.
        /// </summary>
        public SignalType Type
        {
            get
            {
                return type;
            }
        }

        /// <summary>
        /// Gets the signal type description.
        /// </summary>
        public string SignalTypeDescription
        {
            get { return signalTypeDescription; }
            set { signalTypeDescription = value; }
        }

        public override string ToString()
        {
            return description;
        }

        private Route attachedRoute;

        /// <summary>
        /// Attaches the signal to a route. This will cause setaspect to start a route when the signal is pressed.
        /// </summary>
        /// <param name="route">Route to attach to.</param>
        public void AttachRoute(Route route)
        {
            attachedRoute = route;
            targetSpeed = route.MaxSpeed;

            foreach (RouteItem routeitem in route.Items)
            {
                if (routeitem.AsObject is Track)
                {
                    if (route.StartSignal.SignalDirection == Direction.Left)
                    {
                        if (routeitem.AsTrack.HasStopThruLeft)
                        {
                            routeitem.AsTrack.StopButtonLeft.AttachedRoute = route;
                            routeitem.AsTrack.ThruButtonLeft.AttachedRoute = route;
                        }
                    }
                    else
                    {
                        if (routeitem.AsTrack.HasStopThruRight)
                        {
                            routeitem.AsTrack.StopButtonRight.AttachedRoute = route;
                            routeitem.AsTrack.ThruButtonRight.AttachedRoute = route;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the signal from its route.
        /// </summary>
        public void DetachRoute()
        {
            if (attachedRoute != null)
            {
                attachedRoute.Active = false;
                // A single-track route has its cascade links on the first track cleared from the
                // approach side only. The first track must be set for this step.
                if (attachedRoute.NumberOfTracks == 1)
                {
                    if (SignalDirection == Direction.Left)
                    {
                        if (FirstTrack.CascadeReferenceFromRight != null)
                        {
                            FirstTrack.CascadeReferenceFromRight.CascadeReferenceToLeft = null;
                        }
                        FirstTrack.CascadeReferenceFromRight = null;
                    }
                    else
                    {
                        if (FirstTrack.CascadeReferenceFromLeft != null)
                        {
                            FirstTrack.CascadeReferenceFromLeft.CascadeReferenceToRight = null;
                        }
                        FirstTrack.CascadeReferenceFromLeft = null;
                    }
                }

                foreach (RouteItem routeitem in attachedRoute.Items)
                {
                    if (routeitem.AsObject is Track)
                    {
                        Track track = routeitem.AsTrack;

                        if (attachedRoute.StartSignal.SignalDirection == Direction.Left)
                        {
                            if (track.HasStopThruLeft)
                            {
                                track.StopButtonLeft.AttachedRoute = null;
                                track.ThruButtonLeft.AttachedRoute = null;
                                track.StopButtonLeft.Lit = false;
                                track.ThruButtonLeft.Lit = false;
                            }
                        }
                        else
                        {
                            if (track.HasStopThruRight)
                            {
                                track.StopButtonRight.AttachedRoute = null;
                                track.ThruButtonRight.AttachedRoute = null;
                                track.StopButtonRight.Lit = false;
                                track.ThruButtonRight.Lit = false;
                            }
                        }

                        // This inner loop resets every multiple stop/thru list of the whole route.
                        // It repeats once for each track item in the outer loop.
                        for (int counter = 0; counter < AttachedRoute.ItemsArray.Count; counter++)
                        {
                            RouteItem RI = AttachedRoute.ItemsArray[counter];
                            if (RI.AsObject is Track)
                            {
                                if (SignalDirection == Direction.Left)
                                {
                                    if (RI.AsTrack.MultipleStopThruLeft != null)
                                    {
                                        RI.AsTrack.MultipleStopThruLeft.RelevantSignal = null;
                                        RI.AsTrack.MultipleStopThruLeft.Reset();
                                    }
                                }
                                else
                                {
                                    if (RI.AsTrack.MultipleStopThruRight != null)
                                    {
                                        RI.AsTrack.MultipleStopThruRight.RelevantSignal = null;
                                        RI.AsTrack.MultipleStopThruRight.Reset();
                                    }
                                }
                            }

                        }
                    }
                }

                for (int i = 0; i < AttachedRoute.Items.Length; i++)
                {
                    if (AttachedRoute.Items[i].AsObject is Track)
                    {
                        Track tempTrack = AttachedRoute.Items[i].AsTrack;
                        foreach (GLock padlock in tempTrack.SwitchLocks)
                        {
                            padlock.SetExpiryTimes();
                        }
                    }
                }
            }

            // Permissive signals keep their route reference after a detach.
            if (!IsPermissive)
            {
                attachedRoute = null;
                targetSpeed = 0;
            }
        }

        /// <summary>
        /// Return a value indicating whether the aspect allows you to proceed.
        /// </summary>
        public bool IsProceed
        {
            get
            {
                return (SignalAspect == VisualAspect.Proceed ||
                    SignalAspect == VisualAspect.TurnedDownProceed ||
                    SignalAspect == VisualAspect.TurnedUpProceed ||
                    SubsidiaryActivated ||
                    SubsidiaryToWrongLineActivated);
            }
        }

        /// <summary>
        /// Return a value indicating whether the aspect tells you to stop.
        /// </summary>
        public bool IsStop
        {
            get
            {
                return !IsProceed;
            }
        }

        /// <summary>
        /// Return a value indicating whether the aspect tells you to expect a proceed signal. 
        /// </summary>
        public bool IsActivated
        {
            get
            {
                return (SignalAspect == VisualAspect.Activated || SignalAspect == VisualAspect.TurnedDownActivated || SignalAspect == VisualAspect.TurnedUpActivated);
            }
        }

        /// <summary>
        /// Returns whether the signal does not show a clear for an approaching train
        /// </summary>
        public bool IsDriverShouldExpectStop
        {
            get
            {
                bool checkVal = true;

                // TurnedDownProceed still counts as expect-stop, as does a subsidiary proceed
                // shown with a TurnedDownProceed aspect.
                if (IsProceed && (SignalAspect != VisualAspect.TurnedDownProceed))
                {
                    checkVal = false;
                }

                return checkVal;
            }
        }

        public int TargetSpeed
        {
            get
            {
                int maxSpeed;
                if (IsAutomaticPermissive)
                {
                    if (FirstTrack != null)
                    {
                        maxSpeed = FirstTrack.MaxSpeed;
                    }
                    else if (StartTrack != null)
                    {
                        maxSpeed = StartTrack.MaxSpeed;
                    }
                    else
                    {
                        // This falls back to the signal speed only when neither track is known.
                        // Because the branch returns early, the subsidiary cap is never applied to
                        // automatic permissive signals.
                        maxSpeed = MaxAllowedSpeedAtSignal;
                    }
                }
                else
                {
                    maxSpeed = targetSpeed;
                    // Speed caps apply in order, and a later cap overrides an earlier one. The
                    // signal speed applies first if it is lower, then 30 when the overlap is
                    // disabled, then 20 when the route ends at a cover signal showing stop. The
                    // subsidiary limit of 40 applies last, but only as a ceiling.
                    if (isMainSignal && isProceedForTrain)
                    {
                        if ((MaxAllowedSpeedAtSignal > 0) && (MaxAllowedSpeedAtSignal < targetSpeed))
                        {
                            maxSpeed = MaxAllowedSpeedAtSignal;
                        }
                        else
                        {
                            maxSpeed = targetSpeed;
                        }
                        if (OverlapDisabled)
                        {
                            maxSpeed = 30;
                        }
                        if (RouteLock != null && RouteLock.EndSignalForRoute != null && RouteLock.EndSignalForRoute.IsCoverSignal && RouteLock.EndSignalForRoute.IsStop)
                        {
                            maxSpeed = 20;
                        }
                    }

                    if (AnySubsidiaryShown && maxSpeed > SUBSIDIARYMAXSPEED)
                    {
                        maxSpeed = SUBSIDIARYMAXSPEED;
                    }
                }

                return maxSpeed;
            }
        }

        internal int targetSpeed;

        /// <summary>
        /// Returns the route which was attached to this signal.
        /// </summary>
        public Route AttachedRoute
        {
            get { return attachedRoute; }
        }

        private bool wasProceed = false;

        /// <summary>
        /// Returns a value indicating whether the signal aspect was ever at least proceed.
        /// </summary>
        public bool WasProceed
        {
            get { return wasProceed; }
            set { wasProceed = value; }
        }

        private int revokeDurationNormal;
        private int revokeDurationROS;

        /// <summary>
        /// Time, in seconds since simulation start, that the turn down button will reset for operations in general.
        /// </summary>
        public int RevokeDurationNormal
        {
            get { return revokeDurationNormal; }
            set { revokeDurationNormal = value; }
        }

        /// <summary>
        /// Time, in seconds since simulation start, that the turn down button will reset for ROS operations.
        /// </summary>
        public int RevokeDurationROS
        {
            get { return revokeDurationROS; }
            set { revokeDurationROS = value; }
        }

        //Revoke time: the time, in simulator seconds, at which the revoke setting on a LOrW or LOlDM should be completed. 
        private int revokeTime;

        /// <summary>
        /// Time at which the simulator will revoke the signal.
        /// </summary>
        public int RevokeTime
        {
            get { return revokeTime; }
            set { revokeTime = value; }
        }

        private bool canRevokeTimeless;

        /// <summary>
        /// Whether to indicate on the scenario screen that we should revoke the signal as soon as possible.
        /// </summary>
        public bool CanRevokeTimeless
        {
            get { return canRevokeTimeless; }
            set { canRevokeTimeless = value; }
        }


        /// <summary>
        /// Use to set labels on the signal using OrientationType.
        /// </summary>
        /// <param name="dangerlabelTree">XMLTree containing the offset x and y values.</param>
        internal Point LabelLocation(XMLTree dangerlabelTree)
        {
            object[] xsearch = new object[] { "Signal", labelOrientation.ToString() + "_X" };
            object[] ysearch = new object[] { "Signal", labelOrientation.ToString() + "_Y" };
            string s_yoffset = (string)dangerlabelTree.GetString(ysearch);
            return new Point(Convert.ToInt32(dangerlabelTree.GetString(xsearch)) + Location.X, Convert.ToInt32(s_yoffset) + Location.Y);
        }

        private bool coverNeedsToStayAtStop;
        private bool coverManuallyPutToStop;
        private DateTime coverSignalTimer = DateTime.MinValue;

        public DateTime CoverSignalTimer
        {
            get { return coverSignalTimer; }
            set { coverSignalTimer = value; }
        }
        public bool CoverNeedsToStayAtStop
        {
            get { return coverNeedsToStayAtStop; }
            set { coverNeedsToStayAtStop = value; }
        }
        public bool CoverManuallyPutToStop
        {
            get { return coverManuallyPutToStop; }
            set { coverManuallyPutToStop = value; }
        }
        /// <summary>
        /// Returns whether the simulation can operate on a signal.
        /// </summary>
        public bool CanBeOperated 
        {
            get
            {
                bool returnval = true;

                if ((FirstTrack != null) && (FirstTrack.Occupied))
                {
                    returnval = false;
                }
                if ((SignalDirection == Direction.Left) && (StartTrack != null) && (StartTrack.CascadeReferenceFromLeft != null))
                {
                    returnval = false;
                }
                if ((SignalDirection == Direction.Right) && (StartTrack != null) && (StartTrack.CascadeReferenceFromRight != null))
                {
                    returnval = false;
                }

                return returnval; 
            }
        }

        /// <summary>
        /// Returns whether the siganl can be operated for a running-on-sight move.
        /// </summary>
        public bool CanBeOperatedForRunningOnSight
        {
            get
            {
                bool returnval = true;

                if ((SignalDirection == Direction.Left) && (StartTrack != null) && (StartTrack.CascadeReferenceFromLeft != null))
                {
                    returnval = false;
                }
                else if ((SignalDirection == Direction.Right) && (StartTrack != null) && (StartTrack.CascadeReferenceFromRight != null))
                {
                    returnval = false;
                }

                return returnval;
            }
        }

        /// <summary>
        /// Classification of the signal.
        /// </summary>
        public Common.TileTypes.SignalClassification Classification
        {
            get;
            set;
        }

        /// <summary>
        /// True when a subsidiary signal is active alongside a main signal.
        /// </summary>
        public bool SubsidiaryActivated
        {
            get;
            set;
        }

        /// <summary>
        /// The timer for turning the subsidiary signal to stop automatically.
        /// </summary>
        public DateTime SubsidiaryActivatedTimer
        {
            get;
            set;
        }

        /// <summary>
        /// True when the signal is a subsidiary signal on the wrong line and close to the signal it applies to.
        /// </summary>
        public bool SubsidiaryToWrongLineActivated
        {
            get;
            set;
        }

        /// <summary>
        /// True when the subsidiary signal should show a clear aspect for a running-on-sight move.
        /// </summary>
        public bool SubsidiaryForROSActivated
        {
            get;
            set;
        }

        /// <summary>
        /// Whether the signal has an active subsidiary signal.
        /// </summary>
        public bool AnySubsidiaryShown
        {
            get
            {
                return SubsidiaryActivated || SubsidiaryForROSActivated || SubsidiaryToWrongLineActivated;
            }
        }

        /// <summary>
        /// Whether the signal is a Cover signal for the Overlap.
        /// </summary>
        public bool IsCoverSignal
        {
            get
            {
                bool returnvalue = false;
                if (Classification == SignalClassification.CoverSignal)
                { 
                    returnvalue = true;
                }
                return returnvalue;
            }
        }

        /// <summary>
        /// Pressing the signal button.
        /// </summary>
        public void Press()
        {
            // Pressing lights only from Normal and only when the first track is free and the start
            // track has no incoming cascade. The press event fires whenever the signal is turned
            // normal, even if nothing changed.
            if (TurnedNormal == true && AllowTurnedDownOnly == false)
            {
                if (SignalAspect == VisualAspect.Normal && CanBeOperated)
                {
                    SignalAspect = VisualAspect.Activated;
                    RevokeTime = RevokeDurationNormal;

                }
                onPress(new EventArgs());
            }
        }

        /// <summary>
        /// The sound to play on the sound manager for a <see cref="Press"/> action.
        /// </summary>
        public System.IO.Stream PressSound
        {
            get
            {
                object[] search = new object[] { "Sound", "SignalButton", "Pressed" };
                return rm.GetStream((string)soundTree.GetString(search));
            }
        }

        /// <summary>
        /// The sound to play on the sound manager for a <see cref="Pull"/> action.
        /// </summary>
        public System.IO.Stream PullSound
        {
            get
            {
                object[] search = new object[] { "Sound", "SignalButton", "Pulled" };
                return rm.GetStream((string)soundTree.GetString(search));
            }
        }

        /// <summary>
        /// The sound to play on the sound manager for a <see cref="TurnDown"/> action.
        /// </summary>
        public System.IO.Stream TurnedDownSound
        {
            get
            {
                object[] search = new object[] { "Sound", "SignalButton", "TurnedDown" };
                return rm.GetStream((string)soundTree.GetString(search));
            }
        }

        /// <summary>
        /// The sound to play on the sound manager for a call-on action.
        /// </summary>
        public System.IO.Stream TurnedMiddleSound
        {
            get
            {
                object[] search = new object[] { "Sound", "SignalButton", "TurnedMiddle" };
                return rm.GetStream((string)soundTree.GetString(search));
            }
        }

        /// <summary>
        /// The sound to play on the sound manager for a <see cref="TurnUp"/> action.
        /// </summary>
        public System.IO.Stream TurnedUpSound
        {
            get
            {
                object[] search = new object[] { "Sound", "SignalButton", "TurnedDown" };
                return rm.GetStream((string)soundTree.GetString(search));
            }
        }

        /// <summary>
        /// Returns the signal to normal.
        /// </summary>
        public void ToNormal()
        {
            if (SignalAspect != VisualAspect.Normal)
            {
                SignalAspect = VisualAspect.Normal;
                onStop(new EventArgs());
            }
        }

        /// <summary>
        /// Pull signal: used primarily for KX signals in Germany.
        /// </summary>
        public void Pull()
        {
            if (SignalAspect != VisualAspect.Normal)
            {
                SignalAspect = VisualAspect.Normal;
                onStop(new EventArgs());
            }
            onPull(new EventArgs());
        }

        private void ProcessStopThruButtons()
        {
            bool IsStopThruLit = false;
            // If any lit button pair belongs to another signal that still has a route, the
            // fallback clearing is skipped. The pairs of this signal are unlit either way.
            foreach (StopThru item in simulation.stopButtons)
            {
                if (item.Lit || item.Partner.Lit)
                {
                    if (item.ValidSignals.Contains(this) && item.Pair != null && item.Pair.List != null)
                    {
                        if (item.Pair.List.RelevantSignal == this)
                        {
                            item.Pair.StopButton.Lit = false;
                            item.Pair.ThruButton.Lit = false;
                            IsStopThruLit = true;
                        }
                        else
                        {
                            if (item.Pair.List.RelevantSignal.AttachedRoute != null)
                            {
                                IsStopThruLit = true;
                                break;
                            }
                        }
                    }
                }
            }
            if (IsStopThruLit == false)
            {
                foreach (StopThru item in simulation.stopButtons)
                {
                    if ((item.Lit || item.Partner.Lit) && item.ValidSignals.Contains(this))
                    {
                        item.Lit = false;
                        item.Partner.Lit = false;
                    }
                }
            }
        }

        /// <summary>
        /// Pulling up the signal.
        /// </summary>
        public void TurnUp()
        {
            if (TurnedNormal == true && AllowedUp == true)
            {
                SignalAspect = VisualAspect.TurnedUpActivated;
                onTurnUp(new EventArgs());
                RevokeTime = RevokeDurationNormal;
            }
        }

        private bool powered = true;

        /// <summary>
        /// Whether the signal currently has power.
        /// </summary>
        public bool Powered
        {
            get { return powered; }
            set { powered = value; }
        }

        internal void TriggerPowerFailure()
        {
            if (Powered)
            {
                Powered = false;
                //This code is to power down any activated aspects and return the signal to red.
                if (SignalAspect == VisualAspect.Activated || SignalAspect == VisualAspect.Proceed)
                {
                    SignalAspect = VisualAspect.Normal;
                }
                if (SignalAspect == VisualAspect.TurnedDownActivated || SignalAspect == VisualAspect.TurnedDownProceed)
                {
                    SignalAspect = VisualAspect.TurnedDown;
                }
                if (SignalAspect == VisualAspect.TurnedUpActivated || SignalAspect == VisualAspect.TurnedUpProceed)
                {
                    SignalAspect = VisualAspect.TurnedUp;
                }
                enabledForProceed = false;
                if (IsPermissive == false)
                {
                    attachedRoute = null;
                }
            }
        }

        internal void TriggerPowerResumption()
        {
            if (Powered == false)
            {
                Powered = true;
            }
        }

        /// <summary>
        /// Pulling down the signal.
        /// </summary>
        public void TurnDown()
        {
            if (AllowedDown == true && TurnedNormal == true && SignalAspect == VisualAspect.Normal)
            {
                // When the running-on-sight checks fail, turning down still changes the aspect,
                // but only to TurnedDown with no activation and no revoke time.
                if (CanBeOperatedForRunningOnSight)
                {
                    SignalAspect = VisualAspect.TurnedDownActivated;
                    RevokeTime = RevokeDurationROS;
                }
                else
                {
                    SignalAspect = VisualAspect.TurnedDown;
                }
                onTurnDown(new EventArgs());
            }
        }

        /// <summary>
        /// Whether the signal just had the turn stop or the turn down button simultaneously hit.
        /// </summary>
        public bool PreventSounds
        {
            get;
            set;
        }

        /// <summary>
        /// Turn the signal to normal.
        /// </summary>
        public void TurnNormal()
        {
            if (TurnedNormal == false)
            {
                SignalAspect = VisualAspect.Normal;
                onTurnNormal(new EventArgs());
                onStop(new EventArgs());
            }
        }

        protected virtual void onPress(EventArgs e)
        {
            if (OnPress != null)
                OnPress(this, e);
        }

        protected virtual void onPull(EventArgs e)
        {
            if (OnPull != null)
                OnPull(this, e);
        }

        protected virtual void onTurnUp(EventArgs e)
        {
            if (OnTurnUp != null)
                OnTurnUp(this, e);
        }

        protected virtual void onTurnDown(EventArgs e)
        {
            if (OnTurnDown != null)
                OnTurnDown(this, e);
        }

        protected virtual void onTurnNormal(EventArgs e)
        {
            if (OnTurnNormal != null)
                OnTurnNormal(this, e);
        }

        protected virtual void onProceed(EventArgs e)
        {
            if (OnProceed != null)
                OnProceed(this, e);
            // Proceed sends an MP update and then polls the receiver. This needs the simulation to
            // be set.
            UpdateMP();
            simulation.TxRx.Receive();
        }

        /// <summary>
        /// Send multiplayer updates
        /// </summary>
        private void UpdateMP()
        {
            if (simulation.Multiplayer.Enabled)
            {
                simulation.Multiplayer.UpdateSimObj(this.GetMPState());
            }
        }
        
        protected virtual void onTurnUpProceed(EventArgs e)
        {
            if (OnTurnUpProceed != null)
                OnTurnUpProceed(this, e);
        }

        protected virtual void onTurnDownProceed(EventArgs e)
        {
            if (OnTurnDownProceed != null)
                OnTurnDownProceed(this, e);
            UpdateMP();
        }

        protected virtual void onNormal(EventArgs e)
        {
            if (OnNormal != null)
                OnNormal(this, e);
            simulation.TxRx.Receive();
        }

        protected virtual void onTurnDownNormal(EventArgs e)
        {
            if (OnTurnDownNormal != null)
                OnTurnDownNormal(this, e);
        }

        protected virtual void onTurnUpNormal(EventArgs e)
        {
            if (OnTurnUpNormal != null)
                OnTurnUpNormal(this, e);
        }

        protected virtual void onActivated(EventArgs e)
        {
            if (OnActivated != null)
                OnActivated(this, e);
        }

        protected virtual void onStop(EventArgs e)
        {
            if (OnStop != null)
            {
                OnStop(this, e);
            }
            UpdateMP();
            TransferTrainDescriptor();
        }

        /// <summary>
        /// Attempts to transfer a train descriptor to the next track.
        /// </summary>
        private void TransferTrainDescriptor()
        {
            if (StartTrack != null)
            {
                // The section is looked up from the vehicle-side view of the opposite direction,
                // which is the side a train leaves the start track by.
                Section sect = StartTrack.Section(Consist.Sig2Veh(Consist.Opposite(SignalDirection)));
                if (sect != null && sect.FullBlockCheck)
                {
                    sect.NotifyTrainExit();
                }
            }
        }

        //Sets the danger label icon for this signal.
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
        /// Draw the label. On designer, this triggers the tile panel panels to be refreshed, if the event is subscribed.
        /// </summary>
        public virtual void DrawLabel(EventArgs eventArgs)
        {
            if (onWarningChange != null)
                onWarningChange(this, eventArgs);
        }

        private Signal nextMainSignal;
        private int nextMainSignalDistance;
        private bool overlapDisabled;

        /// <summary>
        /// The next anticipated main signal.
        /// </summary>
        public Signal NextMainSignal
        {
            get
            {
                return nextMainSignal;
            }
            set
            {
                // The setter moves the tile-panel subscription from the old signal to the new one.
                // Without that move, stale signals would keep refreshing this one.
                if (nextMainSignal != value)
                {
                    if (nextMainSignal != null)
                    {
                        nextMainSignal.onTilePanelUpdateRequired -= NextMainSignal_Changed;
                    }
                    nextMainSignal = value;
                    if (nextMainSignal == null)
                    {
                        NextMainSignalDistance = 0;
                    }
                    else
                    {
                        nextMainSignal.onTilePanelUpdateRequired += NextMainSignal_Changed;
                    }
                }
            }
        }

        private void NextMainSignal_Changed(Signal signal)
        {
            UpdateTilePanel();
            UpdateMP();
        }

        /// <summary>
        /// Whether the overlap for this signal is disabled.
        /// </summary>
        public bool OverlapDisabled
        {
            get { return overlapDisabled; }
            set { overlapDisabled = value; }
        }

        private bool automodeActivated;

        /// <summary>
        /// Whether the signal will automatically set up its route.
        /// </summary>
        public bool AutoModeActivated
        {
            get
            {
                return automodeActivated;
            }
            set
            {
                automodeActivated = value;
                UpdateTilePanel();
            }
        }

        private bool routeRequiresOverlap;

        /// <summary>
        /// Tells whether the kx in front of the signal requires the Overlap route to pass (signal augmentation required).
        /// </summary>
        public bool RouteRequiresOverlap
        {
            get
            {
                return routeRequiresOverlap;
            }
            set
            {
                routeRequiresOverlap = value;
            }
        }

        DateTime autoModeExpiryTime;

        /// <summary>
        /// The timer for the delay to set up a route.
        /// </summary>
        public DateTime AutoModeExpiryTime
        {
            get
            {
                return autoModeExpiryTime;
            }
            set
            {
                autoModeExpiryTime = value;
            }
        }
        private bool autoModeAttempted = false;

        /// <summary>
        /// Whether the auto mode has attempted to set up a route already (the trigger).
        /// </summary>
        public bool AutoModeAttempted
        {
            get { return autoModeAttempted; }
            set
            {
                autoModeAttempted = value;
                UpdateMP();
            }
        }

        /// <summary>
        /// Whether the route alarm on the scenario screen has been silenced.
        /// </summary>
        public bool AutoModeAlarmSilenced
        {
            get;
            set;
        }

        private Dictionary<string, AutoModeRoute> autoModeRouteList;

        /// <summary>
        /// Route lists for the auto mode signals to call down using set priorities.
        /// </summary>
        public Dictionary<string, AutoModeRoute> AutoModeRouteList
        {
            get
            {
                if (autoModeRouteList == null)
                {
                    autoModeRouteList = new Dictionary<string, AutoModeRoute>();
                }
                return autoModeRouteList;
            }
        }

        /// <summary>
        /// Signal that complements the start/first tracks to create an overlap.
        /// </summary>
        public Signal CoverSignalPartner
        {
            get;
            set;
        }

        /// <summary>
        /// Finds the Next anticipated main signal.
        /// </summary>
        public Signal FindNextSignal(out int Distance)
        {
            // The walk follows the network from this signal in its own direction, using each
            // switch's current or target position. It adds up track lengths until it finds an
            // enabled main signal facing the same way, a same-direction signal at stop, or the end
            // of the network. Any exception during the walk ends it, returning whatever was found
            // so far.
            Distance = 0;
            Signal NextMainSignal = null;
            NetworkQueue NWQ = new NetworkQueue();
            bool Done = false;
            Interlocking.RouteSearching.RouteNetwork rn = this.simulation.routeList.network;
            string firstItem = "S" + this.Description;
            Direction dir = SignalDirection;
            string nextItem = string.Empty;
            if (rn.IsSwitch(firstItem))
            {
                Switch CurrentSwitch = ((Interlocking.RouteSearching.RouteNetworkSwitchItem)rn.Get(firstItem)).SimObject as Switch;
                Switch.State st = Switch.State.Normal;
                switch (CurrentSwitch.SwitchStateRealLife)
                {
                    case Switch.State.Normal:
                    case Switch.State.GoingToNormal:
                        st = Switch.State.Normal;
                        break;
                    case Switch.State.Reverse:
                    case Switch.State.GoingToReverse:
                        st = Switch.State.Reverse;
                        break;
                    default:
                        st = Switch.State.Normal;
                        break;
                }
                nextItem = rn.SwitchNext(firstItem, dir, st);
            }
            else if (rn.IsTrack(firstItem))
            {
                nextItem = rn.Next(firstItem, dir);
                Interlocking.RouteSearching.RouteNetworkItem routeItem = rn.Get(firstItem);
                Track trk = routeItem.SimObject as Track;
                if (trk != null)
                {
                    Distance = Distance + trk.Length;
                }
            }
            else
            {
                nextItem = rn.Next(firstItem, dir);
            }
            try
            {
                while (!Done)
                {
                    if (nextItem == string.Empty)
                    {
                        Done = true;
                    }
                    else
                    {
                        NWQ.Enqueue(nextItem);
                        if (rn.IsSwitch(nextItem))
                        {
                            Interlocking.RouteSearching.RouteNetworkSwitchItem rnswitch = rn.Get(nextItem) as Interlocking.RouteSearching.RouteNetworkSwitchItem;
                            Switch sw = rnswitch.SimObject as Switch;
                            Switch.State myState = sw.SwitchStateRealLife;
                            switch (myState)
                            {
                                case Switch.State.Normal:
                                case Switch.State.GoingToNormal:
                                    myState = Switch.State.Normal;
                                    break;
                                case Switch.State.Reverse:
                                case Switch.State.GoingToReverse:
                                    myState = Switch.State.Reverse;
                                    break;
                            }
                            nextItem = rn.SwitchNext(nextItem, dir, myState);
                        }
                        else if (rn.IsSignal(nextItem))
                        {
                            Interlocking.RouteSearching.RouteNetworkItem tempRNI = rn.Get(nextItem);
                            Signal sig = tempRNI.SimObject as Signal;
                            if (sig.SignalDirection == dir)
                            {
                                // A same-direction signal at stop ends the search. If it is an
                                // enabled main signal, it is still returned as the result.
                                if (sig.IsStop == true)
                                {
                                    Done = true;
                                    nextItem = string.Empty;
                                }
                                else
                                {
                                    nextItem = rn.Next(nextItem, dir);
                                }
                                // The distance at this point includes every track passed. For
                                // example, a start track of 100 followed by a 400 track gives a
                                // distance of 500 to this signal.
                                if (((sig.isMainSignal) && (!sig.IsDisabled)))
                                {
                                    NextMainSignal = sig;
                                    nextItem = string.Empty;
                                }
                            }
                            else
                            {
                                nextItem = rn.Next(nextItem, dir);
                            }
                        }
                        else if (rn.IsTrack(nextItem))
                        {
                            Interlocking.RouteSearching.RouteNetworkItem routeItem = rn.Get(nextItem);
                            Track trk = routeItem.SimObject as Track;
                            if (trk != null)
                            {
                                Distance = Distance + trk.Length;
                            }
                            nextItem = rn.Next(nextItem, dir);
                        }
                        else
                        {
                            nextItem = rn.Next(nextItem, dir);
                        }
                    }
                }
            }
            catch
            {
            }
            return NextMainSignal;
        }

        private Route checkItemsInTrainRoute = new Route();

        /// <summary>
        /// Gets the train route to check switches for a shunt aspect (Zs 6).
        /// </summary>
        public Route CheckItemsInTrainRoute
        {
            get { return checkItemsInTrainRoute; }
            set { checkItemsInTrainRoute = value; }
        }

        /// <summary>
        /// Whether the aspect allows a train to go further than this signal (tailored for German Signals).
        /// </summary>
        public bool isProceedForTrain
        {
            get
            {
                bool returnVal = false;

                if (IsProceed && isMainSignal)
                {
                    if (SignalAspect == VisualAspect.Proceed ||
                    SubsidiaryActivated ||
                    SubsidiaryToWrongLineActivated ||
                    SubsidiaryForROSActivated)
                    {
                        returnVal = true;
                    }
                }
                if (IsProceed && isShuntSignal && (SignalAspect == VisualAspect.Proceed))
                {
                    returnVal = true;
                }
                return returnVal;
            }
        }

        /// <summary>
        /// Whether the aspect allows a shunt to go further than this signal (tailored for German Signals).
        /// </summary>
        public bool isProceedForShunt
        {
            get
            {
                bool returnVal = false;

                if (IsProceed && isShuntSignal && !isProceedForTrain)
                {
                    // A null route counts only for non-combo signals. An empty route counts for
                    // all signals.
                    if (CheckItemsInTrainRoute == null && Classification != SignalClassification.Combo)
                    {
                        returnVal = true;
                    }
                    if (CheckItemsInTrainRoute != null && CheckItemsInTrainRoute.NumberOfTracks == 0)
                    {
                        returnVal = true;
                    }
                }
                return returnVal;
            }
        }

        /// <summary>
        /// Whether the signal is skipped when searching for the next main signal.
        /// </summary>
        public bool IsDisabled
        {
            get;
            set;
        }

        /// <summary>
        /// Whether the signal is a main signal for a train.
        /// </summary>
        public bool isMainSignal
        {
            get
            {
                bool returnVal = false;

                if (Classification == SignalClassification.MainSignal || Classification == SignalClassification.HauptSignal
                    || Classification == SignalClassification.Vorsignal || Classification == SignalClassification.Combo)
                {
                    returnVal = true;
                }
                // A Zwischensignal counts as main only at stop, or while it proceeds onto a first
                // track set for a train.
                if (Classification == SignalClassification.Zwischensignal)
                {
                    if (IsStop)
                    {
                        returnVal = true;
                    }
                    else if (FirstTrack != null && FirstTrack.RouteStatus == Track.RouteState.Train && IsProceed)
                    {
                        returnVal = true;
                    }
                }
                return returnVal;
            }
        }

        /// <summary>
        /// Whether the signal is a shunt signal for a train.
        /// </summary>
        public bool isShuntSignal
        {
            get
            {
                bool returnVal = false;

                if (!isMainSignal)
                {
                    returnVal = true;
                }
                if (Classification == SignalClassification.Combo)
                {
                    returnVal = true;
                }
                if (Classification == SignalClassification.CoverSignal)
                {
                    returnVal = false;
                }
                if (FirstTrack != null && Classification == SignalClassification.Zwischensignal && IsProceed && FirstTrack.RouteStatus == Track.RouteState.Shunt)
                {
                    returnVal = true;
                }
                return returnVal;
            }
        }

        private bool autoModeSignalWithSingleTarget;

        /// <summary>
        /// Whether the signal is an automated signal with only a single target track.
        /// </summary>
        public bool AutoModeSignalWithSingleTarget
        {
            get
            {
                return autoModeSignalWithSingleTarget;
            }
            set
            {
                autoModeSignalWithSingleTarget = value;
            }
        }

        public void ResetTracksWithCoverSignal()
        {
            if (IsCoverSignal)
            {
                // Cover signals need a start track and a first track. The rear track's links are
                // all cleared for proceed, but only on the approach side for a shunt.
                StartTrack.CascadeReferenceFromLeft = null;
                StartTrack.CascadeReferenceFromRight = null;
                StartTrack.CascadeReferenceToLeft = null;
                StartTrack.CascadeReferenceToRight = null;
                if (IsProceed)
                {
                    FirstTrack.CascadeReferenceFromLeft = null;
                    FirstTrack.CascadeReferenceFromRight = null;
                    FirstTrack.CascadeReferenceToLeft = null;
                    FirstTrack.CascadeReferenceToRight = null;
                    FirstTrack.RouteStatus = Track.RouteState.None;
                    Track rearverifier = RouteList.GetNextTrack(StartTrack, SignalDirection, simulation.network);
                    if (rearverifier != null)
                    {
                        rearverifier.CascadeReferenceFromLeft = null;
                        rearverifier.CascadeReferenceFromRight = null;
                        rearverifier.CascadeReferenceToLeft = null;
                        rearverifier.CascadeReferenceToRight = null;
                        rearverifier.RouteStatus = Track.RouteState.None;
                    }
                }
                else if (FirstTrack.RouteStatus == Track.RouteState.Shunt)
                {
                    if (SignalDirection == Direction.Left)
                    {
                        FirstTrack.CascadeReferenceFromRight = null;
                    }
                    else
                    {
                        FirstTrack.CascadeReferenceFromLeft = null;
                    }
                    FirstTrack.RouteStatus = Track.RouteState.None;
                    Track rearverifier = RouteList.GetNextTrack(StartTrack, SignalDirection, simulation.network);
                    if (rearverifier != null)
                    {
                        if (SignalDirection == Direction.Left)
                        {
                            rearverifier.CascadeReferenceFromRight = null;
                            rearverifier.CascadeReferenceToLeft = null;
                        }
                        else
                        {
                            rearverifier.CascadeReferenceFromLeft = null;
                            rearverifier.CascadeReferenceToRight = null;
                        }
                        rearverifier.RouteStatus = Track.RouteState.None;
                    }
                }
                UpdateTilePanel();
            }
        }

        /// <summary>
        /// Finds the next track number in the track network. 
        /// </summary>
        /// <returns>Next track</returns>
        internal Track PullTrainNumber()
        {
            Track nextTrack = null;
            // The start track must be set.
            if (StartTrack.HasDescriptorTile)
            {
                nextTrack = StartTrack;
            }
            else
            {
                Track tempTrack = simulation.routeList.FindNextTrackDescriptor(StartTrack, Consist.Opposite(SignalDirection), false);
                if (tempTrack != null)
                {
                    nextTrack = tempTrack;
                }
                else
                {
                    nextTrack = StartTrack;
                }
            }
            return nextTrack;
        }

        /// <summary>
        /// Promotes a train describer to a specific track.
        /// </summary>
        /// <param name="WishTrack">Track nominated by route feasibility.</param>
        /// <returns>Train describer.</returns>
        internal Track PushTrainNumber(Track WishTrack)
        {
            Track nextTrack = WishTrack;

            // A track with its own descriptor tile is used as it is. Otherwise the search looks
            // forward, then (for a Zwischensignal) from the end of the route lock of the signal on
            // that track, then backward, and finally falls back to the track itself.
            if (!WishTrack.HasDescriptorTile)
            {
                Track tempTrack = simulation.routeList.FindNextTrackDescriptor(WishTrack, Consist.Opposite(SignalDirection), true);
                if (tempTrack != null)
                {
                    nextTrack = tempTrack;
                }

                if (tempTrack == null && Classification == SignalClassification.Zwischensignal)
                {
                    Signal backupsig = WishTrack.Signal(SignalDirection);
                    if (backupsig != null && backupsig.RouteLock != null)
                    {
                        WishTrack = backupsig.RouteLock.LastTrack;
                    }
                    tempTrack = simulation.routeList.FindNextTrackDescriptor(WishTrack, SignalDirection, false);
                    if (tempTrack != null)
                    {
                        nextTrack = tempTrack;
                    }
                }

                if (tempTrack == null)
                {
                    Track tempTrack2 = simulation.routeList.FindNextTrackDescriptor(WishTrack, Consist.Opposite(SignalDirection), false);
                    if (tempTrack2 == null)
                    {
                        nextTrack = WishTrack;
                    }
                    else
                    {
                        nextTrack = tempTrack2;
                    }
                }
            }

            return nextTrack;
        }

        /// <summary>
        /// The call-ons/permission within the scenario.
        /// </summary>
        public List<AutoHandler> AutomatedRoutesSortedPrio
        {
            get
            {
                List<AutoHandler> output = new List<AutoHandler>();
                Dictionary<string, AutoHandler>.Enumerator enumer = AutomatedRoutes.GetEnumerator();
                while (enumer.MoveNext())
                {
                    output.Add(enumer.Current.Value);
                }
                output.Sort(CompareByPrio);
                return output;
            }
        }
        /// <summary>
        /// The order is descending, so the highest priority comes first.
        /// </summary>
        private static int CompareByPrio(AutoHandler A, AutoHandler B)
        {
            return B.Priority.CompareTo(A.Priority);
        }

        private Dictionary<string, AutoHandler> automatedRoutes;

        /// <summary>
        /// The automatic signal call-ons/permission targets.
        /// The key is the body of the track description.
        /// </summary>
        public Dictionary<string, AutoHandler> AutomatedRoutes
        {
            get
            {
                if (automatedRoutes == null)
                {
                    automatedRoutes = new Dictionary<string, AutoHandler>();
                }
                return automatedRoutes;
            }
        }

        /// <summary>
        /// Gets the default automated track target.
        /// </summary>
        internal Track DefaultAutomatedTargetTrack
        {
            get
            {
                Track defaultTgt = null;
                Dictionary<string, AutoHandler>.Enumerator enumer = AutomatedRoutes.GetEnumerator();
                while (enumer.MoveNext())
                {
                    KeyValuePair<string, AutoHandler> curr = enumer.Current;
                    if (curr.Value.IsDefault)
                    {
                        defaultTgt = simulation.TrackByDescription(enumer.Current.Key);
                        break;
                    }
                }
                return defaultTgt;
            }
        }

        /// <summary>
        /// Evaluates whether the automatic signal can be set for a given signal ID.
        /// </summary>
        /// <param name="SteeringID">The ID to evaluate (body of the track description).</param>
        internal void AttemptAutoRoute(string SteeringID)
        {
            #region AutoModeExpiry
            // A stale attempt flag is cleared once the signal shows proceed, so the next stop can
            // call again. The second check covers this case regardless of expiry.
            if ((AutoModeExpiryTime < simulation.timer.Now) && IsProceed && AutoModeAttempted)
            {
                AutoModeAttempted = false;
            }

            if (IsProceed && (AutoModeAttempted == true))
            {
                AutoModeAttempted = false;
            }
            #endregion
            // The start track must be set. Routes are not called while the start track cascades
            // against the signal direction.
            if (AutoModeActivated && ManualLocked == false && StartTrack.CascadeDirection != Consist.Opposite(SignalDirection) && (CanAttemptAutoRoute(SteeringID)))
            {
                AutoModeAttempted = true;
                // This blocks any repeat attempt until proceed or the expiry time, which is drawn
                // from 30 to 40 seconds ahead.
                AutoModeExpiryTime = simulation.FutureSeconds(30, 40);
                AutoModeRoute ModeRoute = null;
                if (AutoModeRouteList.ContainsKey(SteeringID))
                {
                    ModeRoute = AutoModeRouteList[SteeringID];
                    if (ModeRoute != null)
                    {
                        RouteList.CallRouteGermany(this, ModeRoute.EndSignal, ModeRoute.EndButton, Route.RouteType.Train, false, false, true, false, false);
                    }
                }
            }
        }

        private bool CanAttemptAutoRoute(string SteeringID)
        {
            bool Returnvalue = false;
            if (IsStop)
            {
                if (SteeringID != null && (!AutoModeAttempted))
                {
                    // The first track must be set. A first track held only by an overlap counts as
                    // free.
                    if (FirstTrack.RouteStatus == Track.RouteState.None || FirstTrack.route.TypeOfRoute == Route.RouteType.Overlap)
                    {
                        Returnvalue = true;
                    }
                }
            }
            return Returnvalue;
        }

        private Route overlapRoute;

        public Route OverlapRoute
        {
            get
            {
                return overlapRoute;
            }
            set
            {
                if (overlapRoute != value)
                {
                    overlapRoute = value;
                    UpdateTilePanel();
                }
            }
        }

        public int OverlapRouteLengthRequested { get; set; }

        internal bool ThresholdOccupied()
        {
            bool returnValue = true;
            int currentDistance = distanceFromTrackEnd;
            int numTracks = 0;
            // With no route lock the threshold counts as occupied and true is returned.
            if (RouteLock != null)
            {
                // The scan walks locked train tracks from the start. An occupied train track adds
                // its length, a free train track ends the scan, and a track that is not a train
                // track makes the result false.
                foreach (RouteItem item in RouteLock)
                {
                    if (item.AsObject is Track)
                    {
                        if (item.AsTrack.Occupied && item.AsTrack.RouteStatus == Track.RouteState.Train)
                        {
                            currentDistance += item.AsTrack.Length;
                            numTracks += 1;
                        }
                        else if (item.AsTrack.RouteStatus == Track.RouteState.Train)
                        {
                            break;
                        }
                        else
                        {
                            returnValue = false;
                            break;
                        }

                    }
                }
                // For example, with a threshold of 5 plus tracks of 30 and 20, the total is 55
                // over two tracks, which is more than 50, so the result is false.
                if (currentDistance > 50 && numTracks > 1)
                {
                    returnValue = false;
                }
                if (StartTrack != null && StartTrack.Occupied == false)
                {
                    returnValue = false;
                }
                if (FirstTrack != null && FirstTrack.Occupied == false)
                {
                    returnValue = false;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Overlap check - gets whether or not the overlap for a signal is clear.
        /// </summary>
        public bool OverlapOK
        {
            get
            {
                bool currValue = true;
                if (OverlapRoute != null)
                {
                    currValue = RouteList.CheckLockedTrainRouteGermany(OverlapRoute, this.simulation);
                }
                else
                {
                    // Without an overlap route, only a first track of 200 to just under 300 in
                    // length blocks the overlap when occupied.
                    if (FirstTrack != null && FirstTrack.Length >= 200 && FirstTrack.Length < 300
                        && IsCoverSignal == false
                        && FirstTrack.Occupied)
                    {
                        currValue = false;
                    }
                }
                // The cached value is updated before the cover-signal override below, so MP sees
                // the value before that override.
                RecheckOverlapChange(currValue);
                // The first track must be set for cover signals.
                if (IsCoverSignal && IsProceed && FirstTrack.Occupied)
                {
                    currValue = false;
                }
                return currValue;
            }
        }

        internal void RecheckOverlapChange(bool currValue)
        {
            if (overlapOK != currValue)
            {
                overlapOK = currValue;
                UpdateTilePanel();
            }
        }

        private bool overlapOK;

        /// <summary>
        /// The desync automatic release time on this overlap (for multiplayer automated release route)
        /// </summary>
        public DateTime OverlapAutomaticReleaseTime
        {
            get { return overlapAutomaticReleaseTime; }
            set { 
                overlapAutomaticReleaseTime = value;
                UpdateMP();
            }
        }

        public DateTime overlapAutomaticReleaseTime = DateTime.MinValue;

        /// <summary>
        /// The end time for a running on sight move.
        /// </summary>
        public DateTime RelayDelayer
        {
            get;
            set;
        }

        internal string ClassifySignalsForGermany(string description)
        {
            // The checks are not exclusive. Each matching prefix is removed in turn and the last
            // classification set wins.
            if (description.StartsWith("DM_"))
            {
                description = description.Substring(3);
                Classification = SignalClassification.MainSignal;
            }
            if (description.StartsWith("DS_"))
            {
                description = description.Substring(3);
                Classification = SignalClassification.ShuntOnly;
            }
            if (description.StartsWith("DZ_"))
            {
                description = description.Substring(3);
                Classification = SignalClassification.Zwischensignal;
            }
            if (description.StartsWith("DC_"))
            {
                description = description.Substring(3);
                Classification = SignalClassification.Combo;
            }

            return description;
        }

        

        /// <summary>
        /// Gets the signal aspect value for Multiplayer
        /// </summary>
        /// <returns>Multiplayer signal state object</returns>
        internal MPSignal GetMPState()
        {
            return new MPSignal
            {
                Name = Description,
                AutoModeActivated = AutoModeActivated,
                AutoModeAttempted = AutoModeAttempted,
                Classification = Classification,
                CoverSignalLockShouldBeOn = CoverSignalLockShouldBeOn,
                DistanceToNextMainSignalWithinLimits = DistanceToNextMainSignalWithinLimits,
                HasARouteLock = HasARouteLock,
                hasNextMainSignal = hasNextMainSignal,
                IsCoverSignal = IsCoverSignal,
                IsPermissiveAndShowsRealClearAspect = IsPermissiveAndShowsRealClearAspect,
                IsProceed = IsProceed,
                IsDisabled = IsDisabled,
                IsSignalA = IsSignalA,
                isTrainRouteAndProceed = isTrainRouteAndProceed,
                ManualLocked = ManualLocked,
                MPOverlapOk = MPOverlapOk,
                NextMainShowsRealClearAspect = NextMainShowsRealClearAspect,
                OverlapReleaseTimerRunning = OverlapReleaseTimerRunning,
                RouteLockShouldBeOn = RouteLockShouldBeOn,
                ShowsShuntAspect = ShowsShuntAspect,
                ShowsTrainAspect = ShowsTrainAspect,
                SubsidiaryActivated = SubsidiaryActivated
            };
        }

        /// <summary>
        /// Whether the signal is in a route and shows a proceed aspect.
        /// </summary>
        public bool isTrainRouteAndProceed
        {
            get
            {
                bool returnVal = false;

                if (HasARouteLock && RouteLock.TypeOfRoute == Route.RouteType.Train && IsProceed)
                {
                    returnVal = true;
                }

                return returnVal;
            }
        }

        /// <summary>
        /// Whether the signal has a route lock on it.
        /// </summary>
        public bool HasARouteLock
        {
            get
            {
                return RouteLock != null;
            }
        }

        /// <summary>
        /// Whether the signal has a next antipated main signal.
        /// </summary>
        public bool hasNextMainSignal
        {
            get
            {
                return NextMainSignal != null;
            }
        }

        /// <summary>
        /// Whether the next anticipated main signal displays a real clear signal, and no subsidiaries active
        /// </summary>
        public bool NextMainShowsRealClearAspect
        {
            get
            {
                return ((hasNextMainSignal) && (NextMainSignal.isProceedForTrain) && (!this.AnySubsidiaryShown));
            }
        }

        /// <summary>
        /// Whether the next anticipated main signal is set up within reasonable limits of 1.5 km.
        /// </summary>
        public bool DistanceToNextMainSignalWithinLimits
        {
            get
            {
                // This uses the backing field, so a missing next signal (distance 0) also counts
                // as within the limit.
                return nextMainSignalDistance < 1500;
            }
        }

        public int NextMainSignalDistance
        {
            get
            {
                return this.nextMainSignalDistance;
            }
            set
            {
                this.nextMainSignalDistance = value;
            }
        }

        /// <summary>
        /// Whether the permissive signal displays a proceed aspect.
        /// </summary>
        public bool IsPermissiveAndShowsRealClearAspect
        {
            get
            {
                return (IsAutomaticPermissive && (SignalAspect == VisualAspect.Proceed));
            }
        }

        /// <summary>
        /// Whether MP should see the signal as displaying a shunt move.
        /// </summary>
        public bool ShowsShuntAspect
        {
            get
            {
                return isShuntSignal && isProceedForShunt && FirstTrack != null;
            }
        }

        /// <summary>
        /// Whether MP should see the signal as displaying a train move.
        /// </summary>
        public bool ShowsTrainAspect
        {
            get
            {
                return FirstTrack != null && FirstTrack.RouteStatus == Track.RouteState.Train && isProceedForTrain;
            }
        }

        /// <summary>
        /// Whether the overlap for this signal is ok.
        /// </summary>
        public bool MPOverlapOk
        {
            get
            {
                return OverlapRoute != null && OverlapOK;
            }
        }

        /// <summary>
        /// Whether the overlap release timer is running.
        /// </summary>
        public bool OverlapReleaseTimerRunning
        {
            get
            {
                // MinValue means no timer is set.
                return (OverlapAutomaticReleaseTime != DateTime.MinValue) && (OverlapAutomaticReleaseTime > this.simulation.timer.Now);
            }
        }

        /// <summary>
        /// Whether the route lock should be on.
        /// </summary>
        public bool RouteLockShouldBeOn
        {
            get
            {
                return RouteLock != null || IsAutomaticSignalRouteLocked;
            }
        }

        /// <summary>
        /// Whether the signal immediately behind the route is signal A (which is important for route control)
        /// </summary>
        public bool IsSignalA
        {
            get;
            set;
        }

        /// <summary>
        /// Whether the signal should be locked (or overlap's set).
        /// </summary>
        public bool CoverSignalLockShouldBeOn
        {
            get
            {
                bool IsWashedOut = false;

                if (CoverSignalPartner != null)
                {
                    // This needs both the start track and the first track whenever a partner is
                    // set.
                    if (StartTrack.CascadeDirection != Direction.Neutral || FirstTrack.CascadeDirection != Direction.Neutral)
                    {
                        if (StartTrack.RouteStatus == Track.RouteState.Train || FirstTrack.RouteStatus == Track.RouteState.Train)
                        {
                            IsWashedOut = true;
                        }
                    }
                }
                return IsWashedOut;
            }
        }

        /// <summary>
        /// Loads data from the serializer and applies to the signal's classes.
        /// </summary>
        /// <param name="data">Data from the serializer.</param>
        internal void Load(SimLoadSave.SignalData data)
        {
            // The raw aspect is restored without running the transition rules. Deserialize
            // subscribers are told only when no danger label is restored.
            labelOrientation = (DangerLabel.OrientationType)data.labelOrientation;
            enabledForProceed = data.enabledForProceed;
            attachedRoute = simulation.routeList.WithHash(data.route,false);
            visualaspect = (VisualAspect)data.visualaspect;
            wasProceed = data.wasProceed;
            AutoModeActivated = data.AutoModeActivated;
            RouteRequiresOverlap = data.routeRequiresOverlap;
            // Warning toggles the label, so this assumes no label is set yet.
            if (data.dangerlabel == true)
            {
                Warning();
            }
            else
            {
                if (visualaspect != VisualAspect.Normal)
                {
                    if (onDeserializeSignal != null)
                    {
                        onDeserializeSignal(this, new EventArgs());
                    }
                }
            }
            powered = data.powered;
            targetSpeed = data.targetSpeed;
            timeToProceed = data.timeToProceed;
            milliSecondsToDelay = data.millisecondsToDelay;
            if (string.IsNullOrEmpty(data.firstTrack) == false)
            {
                FirstTrack = simulation.TrackByDescription(data.firstTrack);
            }
            if (string.IsNullOrEmpty(data.freeShuntingRegion) == false)
            {
                ShuntRegion = simulation.FreeShuntRegions.Find(r => data.freeShuntingRegion == r.Name);
            }
            SubsidiaryActivated = data.SubsidiaryActivated;
            SubsidiaryActivatedTimer = data.SubsidiaryActivatedTimer;
            SubsidiaryToWrongLineActivated = data.SubsidiaryToWrongLineActivated;
            SubsidiaryForROSActivated = data.SubsidiaryForROSActivated;
            nextMainSignalDistance = data.nextMainSignalDistance;
            RelayDelayer = data.RelayDelayer;
            if (string.IsNullOrEmpty(data.nextMainSignal) == false)
            {
                nextMainSignal = simulation.SignalByName(data.nextMainSignal);
            }

            OverlapRouteLengthRequested = data.OverlapRouteLengthRequested;
            OverlapAutomaticReleaseTime = data.OverlapAutomaticReleaseTime;
            overlapOK = data.overlapOK;
            AutoModeExpiryTime = data.AutoModeExpiryTime;
            // These setters raise MP updates, so the simulation must already be assigned here.
            AutoModeAttempted = data.AutoModeAttempted;
            AutoModeAlarmSilenced = data.AutoModeAlarmSilenced;
            if (string.IsNullOrEmpty(data.RouteLock) == false)
            {
                RouteLock = simulation.routeList.WithHash(data.RouteLock, false);
            }
            if (string.IsNullOrEmpty(data.OverlapRoute) == false)
            {
                OverlapRoute = simulation.routeList.WithHash(data.OverlapRoute, true);
            }
            CoverSignalTimer = data.CoverSignalTimer;
            CoverNeedsToStayAtStop = data.CoverNeedsToStayAtStop;
            CoverManuallyPutToStop = data.CoverManuallyPutToStop;
        }

        /// <summary>
        /// Saves data to the serializer.
        /// </summary>
        /// <param name="saveObj">Save object.</param>
        internal void Save(SimLoadSave saveObj)
        {
            SimLoadSave.SignalData SigData = new SimLoadSave.SignalData();
            SigData.dangerlabel = (label != null);
            SigData.labelOrientation = (int)labelOrientation;
            SigData.description = Description;
            SigData.enabledForProceed = EnabledForProceed;
            SigData.AutoModeActivated = AutoModeActivated;
            SigData.routeRequiresOverlap = RouteRequiresOverlap;
            if (this.attachedRoute != null)
            {
                SigData.route = attachedRoute.Hash;
            }
            else
            {
                SigData.route = "";
            }
            // This saves the derived aspect, so permissive signals save their computed value.
            SigData.visualaspect = (int)SignalAspect;
            SigData.wasProceed = WasProceed;
            SigData.targetSpeed = targetSpeed;
            SigData.timeToProceed = timeToProceed;
            SigData.millisecondsToDelay = milliSecondsToDelay;
            if (FirstTrack != null)
            {
                SigData.firstTrack = FirstTrack.Description;
            }
            SigData.powered = powered;
            if (ShuntRegion != null)
            {
                SigData.freeShuntingRegion = ShuntRegion.Name;
            }
            SigData.SubsidiaryActivated = SubsidiaryActivated;
            SigData.SubsidiaryActivatedTimer = SubsidiaryActivatedTimer;
            SigData.SubsidiaryToWrongLineActivated = SubsidiaryToWrongLineActivated;
            SigData.SubsidiaryForROSActivated = SubsidiaryForROSActivated;

            SigData.nextMainSignalDistance = nextMainSignalDistance;
            SigData.RelayDelayer = RelayDelayer;
            if (nextMainSignal != null)
            {
                SigData.nextMainSignal = nextMainSignal.Description;
            }

            SigData.OverlapRouteLengthRequested = this.OverlapRouteLengthRequested;
            SigData.OverlapAutomaticReleaseTime = OverlapAutomaticReleaseTime;
            SigData.overlapOK = overlapOK;
            SigData.AutoModeExpiryTime = AutoModeExpiryTime;
            SigData.AutoModeAttempted = AutoModeAttempted;
            SigData.CoverSignalTimer = CoverSignalTimer;
            SigData.CoverNeedsToStayAtStop = CoverNeedsToStayAtStop;
            SigData.CoverManuallyPutToStop = CoverManuallyPutToStop;
            SigData.AutoModeAlarmSilenced = AutoModeAlarmSilenced;
            if (RouteLock != null)
            {
                SigData.RouteLock = RouteLock.Hash;
            }
            if (OverlapRoute != null)
            {
                SigData.OverlapRoute = OverlapRoute.Hash;
            }

            saveObj.signalData.Add(SigData);
            
        }
    }
}
