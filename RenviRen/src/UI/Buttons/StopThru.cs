using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using RenviRen.Infrastructure;
using RenviRen.Interlocking;
using RenviRen.Serialization;

namespace RenviRen.UI.Buttons
{
    /// <summary>
    /// Delegate when a StopButton is pressed.
    /// </summary>
    /// <param name="button">Button that triggered the delegate.</param>
    public delegate void OnStopButtonPress(StopThru button);

    /// <summary>
    /// Delegate when a ThruButton is pressed.
    /// </summary>
    /// <param name="button">Button that triggered the event.</param>
    public delegate void OnThruButtonPress(StopThru button);

    /// <summary>
    /// Delegate when a StopButton changes its light.
    /// </summary>
    /// <param name="button">Button whose light changed.</param>
    public delegate void OnStopThruButtonLightChange(StopThru button);

    public class StopThru
    {
        /// <summary>
        /// Enumerates available types of buttons.
        /// </summary>
        public enum ButtonType { Stop, Thru };

        private string id;
        private System.Drawing.Point location;
        private ButtonType type;

        private Track track;
        private Track deoccTrack;
        // LMode
        private int expiryTime;
        private Track sectionTrack;
        private List<Signal> validSignals;
        private bool lit;
        private Route attachedRoute;

        /// <summary>
        /// Gets or sets the id of the button or lamp.
        /// </summary>
        public string ID
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        /// <summary>
        /// Gets or sets the location of the button. Relative to world space.
        /// </summary>
        public Point Location
        {
            get
            {
                return this.location;
            }
            set
            {
                this.location = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of button (Stop or Thru)
        /// </summary>
        public ButtonType Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }

        /// <summary>
        /// Gets or sets the track that the button is attached to.
        /// </summary>
        public Track Track
        {
            get
            {
                return this.track;
            }
            set
            {
                this.track = value;
            }
        }

        // For L-Mode
        /// <summary>
        /// Gets or sets the track that should be deoccupied after the corresponding button is pressed.
        /// </summary>
        public Track DeoccTrack
        {
            get
            {
                return this.deoccTrack;
            }
            set
            {
                this.deoccTrack = value;
            }
        }

        /// <summary>
        /// Gets or sets the time, after which the locked trains (with Stop Button enabled) will be released.
        /// </summary>
        public int ExpiryTime
        {
            get
            {
                return this.expiryTime;
            }
            set
            {
                this.expiryTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the section track between StopButton and Entry Signal.
        /// </summary>
        public Track SectionTrack
        {
            get
            {
                return this.sectionTrack;
            }
            set
            {
                this.sectionTrack = value;
            }
        }

        /// <summary>
        /// Gets the boolean indicating whether the button has a special condition for de-occupying certain track before it can be locked.
        /// </summary>
        public bool HasDeoccRequirement
        {
            get
            {
                return (this.DeoccTrack != null);
            }
        }

        /// <summary>
        /// Gets or sets the valid Stop/Thru signal for this button.
        /// </summary>
        public List<Signal> ValidSignals
        {
            get
            {
                // Created on first access, so callers never see a null list unless one is
                // explicitly assigned.
                if (validSignals == null) { validSignals = new List<Signal>(); }
                return validSignals;
            }
            set
            {
                this.validSignals = value;
            }
        }

        /// <summary>
        /// Gets or sets the boolean indicating whether the light is lit or not.
        /// </summary>
        public bool Lit
        {
            get
            {
                return this.lit;
            }
            set
            {
                // Turning a button off also turns off its partner, and that recursion stops once
                // both are unlit. Turning one on leaves the partner unchanged.
                if (this.lit != value)
                {
                    this.lit = value;
                    if (this.onLightChange != null) this.onLightChange(this);
                    if (!lit && Partner != null)
                    {
                        Partner.Lit = false;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the route attached to the button.
        /// </summary>
        public Route AttachedRoute
        {
            get
            {
                return this.attachedRoute;
            }
            set
            {
                this.attachedRoute = value;
            }
        }

        /// <summary>
        /// Gets a boolean indicating whether the button has a route attached.
        /// </summary>
        public bool Locked
        {
            get
            {
                // True when either button of the pair holds a route; Partner must be set, or this
                // throws.
                return this.AttachedRoute != null || Partner.AttachedRoute != null;
            }
        }

        /// <summary>
        /// Event to be triggered when StopButton has been pressed.
        /// </summary>
        public event OnStopButtonPress onStopPress;
        /// <summary>
        /// Event to be triggered when ThruButton has been pressed.
        /// </summary>
        public event OnThruButtonPress onThruPress;
        /// <summary>
        /// Event to be triggered when StopButton has changed its light.
        /// </summary>
        public event OnStopThruButtonLightChange onLightChange;

        internal StopThruPair Pair { get; set; }

        public StopThru(string id, Point location, ButtonType type, Track track, Track deoccTrack, Track sectionTrack, int expTime)
        {
            this.ID = id;
            this.Location = location;
            this.Type = type;
            this.Track = track;
            this.ExpiryTime = expTime;
            this.DeoccTrack = deoccTrack;
            this.SectionTrack = sectionTrack;
            // Pushes the expiry time onto the section track when there is one, so the track holds
            // the stop timeout for this button.
            if (SectionTrack != null)
            {
                SectionTrack.ExpiryTimeStopOption = expTime;
            }
        }

        public StopThru Partner { get; set; }

        public bool ValidSignalActivated
        {
            get
            {
                bool set = false;
                // Iterates over a copy so the list can change during the loop without breaking
                // enumeration.
                foreach (Signal sig in ValidSignals.ToArray())
                {
                    if (sig.SignalAspect == Signal.VisualAspect.Activated ||
                        sig.SignalAspect == Signal.VisualAspect.TurnedDownActivated)
                    {
                        set = true;
                        break;
                    }
                    else if (sig.SignalAspect == Signal.VisualAspect.TurnedUpActivated && Type == ButtonType.Thru)
                    {
                        set = true;
                    }
                }
                return set;
            }
        }

        /// <summary>
        /// The direction of which the StopThru button (or pair) is meant to be read. Assists in stapling the buttons.
        /// This is done by taking the signal's direction.
        /// </summary>
        private Direction ButtonDirection
        {
            // Direction comes from the first valid signal; with no signals it defaults to Left.
            get
            {
                Direction dir = Direction.Left;
                if (ValidSignals.Count > 0)
                {
                    dir = ValidSignals[0].SignalDirection;
                }
                return dir;
            }
        }

        /// <summary>
        /// Function designed to be external call upon press of physical key.  Will automatically test valid
        /// signal conditions and toggle switch state.
        /// </summary>
        public void Press()
        {
            // A button lights only when neither it nor its partner is lit, no route is attached,
            // and a valid signal is activated.
            if (!Lit && !Locked && !Partner.Lit && ValidSignalActivated)
            {
                StopThruList targetList = null;
                if (ButtonDirection == Direction.Left)
                {
                    if (Track.HasMultipleStopThruLeft)
                    {
                        targetList = Track.MultipleStopThruLeft;
                    }
                }
                else if (ButtonDirection == Direction.Right)
                {
                    if (Track.HasMultipleStopThruRight)
                    {
                        targetList = Track.MultipleStopThruRight;
                    }
                }

                // On tracks with several stop/thru pairs in a direction, the list decides whether
                // this pair may take input yet.
                if (targetList != null)
                {
                    if (targetList.CanReceiveInput(this))
                    {
                        Lit = true;
                    }
                }
                else
                {
                    Lit = true;
                }
            }
            // The press events fire even when the light was refused, so listeners also see
            // rejected presses.
            if (Type == ButtonType.Stop)
            {
                if (this.onStopPress != null)
                {
                    this.onStopPress(this);
                }
            }
            else
            {
                if (this.onThruPress != null)
                {
                    this.onThruPress(this);
                }
            }
        }

        public void Save(SimLoadSave saveObj)
        {
            SimLoadSave.StopThruData data = new SimLoadSave.StopThruData();
            data.ID = ID;
            data.Type = Type;
            data.Lit = Lit;
            saveObj.stopthruData.Add(data);
        }

        public void Load(SimLoadSave.StopThruData data)
        {
            // Sets the field directly, so loading raises no light event and does not switch the
            // partner off.
            lit = data.Lit;
        }

        public override string ToString()
        {
            return this.ID + ": " + ((Lit) ? "on" : "off");
        }

        public struct Package
        {
            public Track track;
            public int time;
            public Package(Track track, int time)
            {
                this.track = track;
                this.time = time;
            }
        }
    }
}
