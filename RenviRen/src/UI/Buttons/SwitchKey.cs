/*
 * Models a panel key that turns one railway switch, and any switch coupled to it, between Normal,
 * Reverse and Neutral positions. Setting State first raises the matching normal, reverse or
 * neutral handler. When the route and occupancy checks pass, MoveSwitch then locks and commands
 * the linked switch, and MoveSwitchRealLife starts its physical movement along with any
 * flank-protection switches. Keys with a send button defer that physical step until
 * SendButtonPress. Danger and state changes are reported through the change handler, while Load,
 * Save and SetImmediate restore, persist or force the key's state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Resources;
using Common;
using Common.Helpers;
using RenviRen;
using RenviRen.Infrastructure;
using RenviRen.Serialization;
using RenviRen.UI;

namespace RenviRen.UI.Buttons
{
    public class SwitchKey
    {
        /// <summary>
        /// Values of the route count of a switch (Switch.Route): none locks it.
        /// </summary>
        static class Route
        {
            public const int None = 0;
        }

        /// <summary>
        /// Values of the occupancy count of a switch (Switch.Occupancy): none occupies it.
        /// </summary>
        static class Occupancy
        {
            public const int Free = 0;
        }

        /// <summary>
        /// Shared by every key; the static constructor only allocates three slots, which stay null
        /// until something assigns them.
        /// </summary>
        public static Bitmap[] bmps;

        static SwitchKey()
        {
            bmps = new Bitmap[3];
        }

        /// <summary>
        /// LinkedSwitch starts null and must be assigned before the key can move anything; the
        /// light position is kept apart from the key's own x, y location.
        /// </summary>
        public SwitchKey(int x, int y, string linkedSwitchName, string description, Point lightLocation)
        {
            this.description = description;
            this.linkedSwitchName = linkedSwitchName;
            this.location = new Point(x, y);
            this.lightLocation = lightLocation;
        }

        public override string ToString()
        {
            return this.Description;
        }

        /// <summary>
        /// When false, State changes still run handlers and move switches but skip the change
        /// notification; Danger and SetImmediate notify regardless of this flag.
        /// </summary>
        public bool Events
        {
            get
            {
                return this.events;
            }
            set
            {
                this.events = value;
            }
        }

        /// <summary>
        /// When true, State changes only lock and command the linked switch, and physical movement
        /// waits for SendButtonPress.
        /// </summary>
        public bool HasSendButton
        {
            get
            {
                return this.hasSendButton;
            }
            set
            {
                this.hasSendButton = value;
            }
        }

        public SwitchKeyState State
        {
            get
            {
                return this.state;
            }
            set
            {
                // Assigning the current state again does nothing: no handlers, no switch movement
                // and no notification.
                if (value != this.state)
                {
                    this.state = value;
                    // Handlers run before the switch is moved, and any state other than Neutral or
                    // Normal goes to the reverse handler.
                    if (this.state == SwitchKeyState.Neutral)
                    {
                        if (this.neutralHandler != null)
                        {
                            this.neutralHandler(this);
                        }
                    }
                    else if (this.state != SwitchKeyState.Normal)
                    {
                        if (this.reverseHandler != null)
                        {
                            this.reverseHandler(this);
                        }
                    }
                    else if (this.normalHandler != null)
                    {
                        this.normalHandler(this);
                    }
                    // With no linked switch, movement is skipped entirely, though the handlers
                    // above and the notification below still run.
                    if (this.LinkedSwitch != null)
                    {
                        // A coupled pair moves freely only when neither switch has a route count
                        // and neither linked track is occupied.
                        if (this.LinkedSwitch.CoupledWith != null)
                        {
                            if (this.LinkedSwitch.Route == Route.None && !this.LinkedSwitch.LinkedTrackOccupied && this.LinkedSwitch.CoupledWith.Route == Route.None && !this.LinkedSwitch.CoupledWith.LinkedTrackOccupied)
                            {
                                this.MoveSwitch();
                                if (!this.HasSendButton)
                                {
                                    this.MoveSwitchRealLife();
                                }
                            }
                            else if ((this.State == SwitchKeyState.Neutral ? true : (this.State == SwitchKeyState.Normal ? this.LinkedSwitch.CommandedState == Switch.State.Normal : false)) || (this.State == SwitchKeyState.Reverse ? this.LinkedSwitch.CommandedState == Switch.State.Reverse : false))
                            {
                                // Reached when a route or an occupied track holds either switch of
                                // the pair. Movement still goes ahead for Neutral, which unlocks
                                // the pair, or when the key matches the current command, e.g. key
                                // Reverse while CommandedState is Reverse. A key turned to Normal
                                // over a switch commanded Reverse is ignored here.
                                this.MoveSwitch();
                                if (!this.HasSendButton)
                                {
                                    this.MoveSwitchRealLife();
                                }
                            }
                        }
                        else
                        {
                            // An uncoupled switch gets no route or occupancy check at this point;
                            // MoveSwitch and MoveSwitchRealLife apply their own locking and
                            // occupancy guards.
                            this.MoveSwitch();
                            if (!this.HasSendButton)
                            {
                                this.MoveSwitchRealLife();
                            }
                        }
                    }
                    if (this.events)
                    {
                        this.OnStateChange(new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Starts the deferred physical movement using the current State and LinkedSwitch as they
        /// stand; keys without a send button ignore the press.
        /// </summary>
        public void SendButtonPress()
        {
            bool flag = true;
            if (flag && this.HasSendButton)
            {
                this.MoveSwitchRealLife();
            }
        }

        /// <summary>
        /// Only stored here and carried through Load and Save.
        /// </summary>
        public bool OffAfterDisparity
        {
            get
            {
                return this.offAfterDisparity;
            }
            set
            {
                this.offAfterDisparity = value;
            }
        }

        public bool Danger
        {
            get
            {
                return this.danger;
            }
            set
            {
                // Every assignment notifies, even with an unchanged value and even when Events is
                // false. Sound is suppressed only around that notification, so SuppressSound ends
                // false whatever it held before. The apply or remove handler then runs after the
                // notification.
                this.danger = value;
                this.SuppressSound = true;
                this.OnStateChange(new EventArgs());
                this.SuppressSound = false;
                if (this.danger)
                {
                    if (this.dangerApplyHandler != null)
                    {
                        this.dangerApplyHandler(this);
                    }
                }
                else if (this.dangerRemoveHandler != null)
                {
                    this.dangerRemoveHandler(this);
                }
            }
        }

        /// <summary>
        /// True when either the linked switch or its coupled partner reports a disparity; false
        /// when no switch is linked.
        /// </summary>
        public bool Disparity
        {
            get
            {
                if (this.LinkedSwitch != null)
                {
                    if (this.LinkedSwitch.CoupledWith != null)
                    {
                        return (this.LinkedSwitch.Disparity ? true : this.LinkedSwitch.CoupledWith.Disparity);
                    }
                    return this.LinkedSwitch.Disparity;
                }
                return false;
            }
        }

        /// <summary>
        /// Requests physical movement toward the key's state, and Neutral requests nothing. It
        /// reads LinkedSwitch without a null check. The linked switch and its partner are each sent
        /// only when they have no route count, no occupancy and are not already at the target end
        /// state.
        /// </summary>
        private void MoveSwitchRealLife()
        {
            if (this.state == SwitchKeyState.Normal)
            {
                if (this.LinkedSwitch.Route == Route.None && this.LinkedSwitch.Occupancy == Occupancy.Free && this.LinkedSwitch.SwitchStateRealLife != Switch.State.Normal)
                {
                    this.LinkedSwitch.SwitchStateRealLife = Switch.State.GoingToNormal;
                }
                if (this.LinkedSwitch.CoupledWith != null && this.LinkedSwitch.CoupledWith.Route == Route.None && this.LinkedSwitch.CoupledWith.Occupancy == Occupancy.Free && this.LinkedSwitch.CoupledWith.SwitchStateRealLife != Switch.State.Normal)
                {
                    this.LinkedSwitch.CoupledWith.SwitchStateRealLife = Switch.State.GoingToNormal;
                }
                // A flank entry applies only when its ThisPosition equals the position this switch
                // is heading to. A flank switch already at its required position, or locked, is
                // skipped.
                if (this.LinkedSwitch.SwitchFlanks.Count > 0)
                {
                    foreach (FlankProtection switchFlank in this.LinkedSwitch.SwitchFlanks)
                    {
                        if (switchFlank.ThisPosition != Switch.State.Normal || switchFlank.FlankSwitch.SwitchStateRealLife == switchFlank.RequiredPosition || switchFlank.FlankSwitch.Locked)
                        {
                            continue;
                        }
                        // A flank switch whose partner exists and is unlocked moves as a pair; if
                        // the partner is locked, the else branch moves the flank switch alone.
                        // RequiredPosition Normal sends GoingToNormal, Reverse sends
                        // GoingToReverse, and any other value sends nothing.
                        if (switchFlank.FlankSwitch.CoupledWith != null && !switchFlank.FlankSwitch.CoupledWith.Locked)
                        {
                            if (switchFlank.RequiredPosition == Switch.State.Normal)
                            {
                                switchFlank.FlankSwitch.SwitchStateRealLife = Switch.State.GoingToNormal;
                                switchFlank.FlankSwitch.CoupledWith.SwitchStateRealLife = Switch.State.GoingToNormal;
                            }
                            if (switchFlank.RequiredPosition != Switch.State.Reverse)
                            {
                                continue;
                            }
                            switchFlank.FlankSwitch.SwitchStateRealLife = Switch.State.GoingToReverse;
                            switchFlank.FlankSwitch.CoupledWith.SwitchStateRealLife = Switch.State.GoingToReverse;
                        }
                        else
                        {
                            if (switchFlank.RequiredPosition == Switch.State.Normal)
                            {
                                switchFlank.FlankSwitch.SwitchStateRealLife = Switch.State.GoingToNormal;
                            }
                            if (switchFlank.RequiredPosition != Switch.State.Reverse)
                            {
                                continue;
                            }
                            switchFlank.FlankSwitch.SwitchStateRealLife = Switch.State.GoingToReverse;
                        }
                    }
                }
            }
            // Same steps as the Normal branch with Reverse as the target; only one branch can run
            // per call, since state holds one value.
            if (this.state == SwitchKeyState.Reverse)
            {
                if (this.LinkedSwitch.Route == Route.None && this.LinkedSwitch.Occupancy == Occupancy.Free && this.LinkedSwitch.SwitchStateRealLife != Switch.State.Reverse)
                {
                    this.LinkedSwitch.SwitchStateRealLife = Switch.State.GoingToReverse;
                }
                if (this.LinkedSwitch.CoupledWith != null && this.LinkedSwitch.CoupledWith.Route == Route.None && this.LinkedSwitch.CoupledWith.Occupancy == Occupancy.Free && this.LinkedSwitch.CoupledWith.SwitchStateRealLife != Switch.State.Reverse)
                {
                    this.LinkedSwitch.CoupledWith.SwitchStateRealLife = Switch.State.GoingToReverse;
                }
                if (this.LinkedSwitch.SwitchFlanks.Count > 0)
                {
                    foreach (FlankProtection switchFlank1 in this.LinkedSwitch.SwitchFlanks)
                    {
                        if (switchFlank1.ThisPosition != Switch.State.Reverse || switchFlank1.FlankSwitch.SwitchStateRealLife == switchFlank1.RequiredPosition || switchFlank1.FlankSwitch.Locked)
                        {
                            continue;
                        }
                        if (switchFlank1.FlankSwitch.CoupledWith != null && !switchFlank1.FlankSwitch.CoupledWith.Locked)
                        {
                            if (switchFlank1.RequiredPosition == Switch.State.Normal)
                            {
                                switchFlank1.FlankSwitch.SwitchStateRealLife = Switch.State.GoingToNormal;
                                switchFlank1.FlankSwitch.CoupledWith.SwitchStateRealLife = Switch.State.GoingToNormal;
                            }
                            if (switchFlank1.RequiredPosition != Switch.State.Reverse)
                            {
                                continue;
                            }
                            switchFlank1.FlankSwitch.SwitchStateRealLife = Switch.State.GoingToReverse;
                            switchFlank1.FlankSwitch.CoupledWith.SwitchStateRealLife = Switch.State.GoingToReverse;
                        }
                        else
                        {
                            if (switchFlank1.RequiredPosition == Switch.State.Normal)
                            {
                                switchFlank1.FlankSwitch.SwitchStateRealLife = Switch.State.GoingToNormal;
                            }
                            if (switchFlank1.RequiredPosition != Switch.State.Reverse)
                            {
                                continue;
                            }
                            switchFlank1.FlankSwitch.SwitchStateRealLife = Switch.State.GoingToReverse;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Logically locks and commands the switch pair for the key's state. A locked switch
        /// ignores a new Normal or Reverse, so turning a key straight from Normal to Reverse leaves
        /// the switch commanded Normal until the key passes through Neutral, which unlocks both
        /// switches.
        /// </summary>
        private void MoveSwitch()
        {
            if (this.state == SwitchKeyState.Normal && !this.LinkedSwitch.Locked)
            {
                this.LinkedSwitch.Locked = true;
                this.LinkedSwitch.CommandedState = Switch.State.Normal;
                // The partner is locked and commanded with its sound suppressed for the duration;
                // a partner already locked is left as it is.
                if (this.LinkedSwitch.CoupledWith != null && !this.LinkedSwitch.CoupledWith.Locked)
                {
                    this.LinkedSwitch.CoupledWith.SuppressSound = true;
                    this.LinkedSwitch.CoupledWith.Locked = true;
                    this.LinkedSwitch.CoupledWith.CommandedState = Switch.State.Normal;
                    this.LinkedSwitch.CoupledWith.SuppressSound = false;
                }
            }
            if (this.state == SwitchKeyState.Reverse && !this.LinkedSwitch.Locked)
            {
                this.LinkedSwitch.Locked = true;
                this.LinkedSwitch.CommandedState = Switch.State.Reverse;
                if (this.LinkedSwitch.CoupledWith != null && !this.LinkedSwitch.CoupledWith.Locked)
                {
                    this.LinkedSwitch.CoupledWith.SuppressSound = true;
                    this.LinkedSwitch.CoupledWith.Locked = true;
                    this.LinkedSwitch.CoupledWith.CommandedState = Switch.State.Reverse;
                    this.LinkedSwitch.CoupledWith.SuppressSound = false;
                }
            }
            if (this.state == SwitchKeyState.Neutral)
            {
                this.LinkedSwitch.Locked = false;
                if (this.LinkedSwitch.CoupledWith != null)
                {
                    this.LinkedSwitch.CoupledWith.Locked = false;
                }
            }
        }

        /// <summary>
        /// Collapses Normal and Reverse into "NonNeutral", matching the last element of the sound
        /// paths used by the two stream properties below.
        /// </summary>
        public string StateInNeutralTerms
        {
            get
            {
                if (this.state != SwitchKeyState.Neutral)
                {
                    return "NonNeutral";
                }
                return SwitchKeyState.Neutral.ToString();
            }
        }

        /// <summary>
        /// Reads the resource name stored under Sound/SwitchKey/Neutral in soundTree and opens that
        /// stream from rm; both statics must be assigned before any sound property is read.
        /// </summary>
        public Stream SwitchKeyNeutral
        {
            get
            {
                object[] objArray = new object[] { "Sound", "SwitchKey", "Neutral" };
                return SwitchKey.rm.GetStream(SwitchKey.soundTree.GetString(objArray));
            }
        }

        public Stream SwitchKeyNonNeutral
        {
            get
            {
                object[] objArray = new object[] { "Sound", "SwitchKey", "NonNeutral" };
                return SwitchKey.rm.GetStream(SwitchKey.soundTree.GetString(objArray));
            }
        }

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

        public static ResourceManager rm;
        public static XMLTree soundTree;

        public string Description
        {
            get
            {
                return this.description;
            }
        }

        public string LinkedSwitchName
        {
            get
            {
                return this.linkedSwitchName;
            }
        }

        public Switch LinkedSwitch
        {
            get
            {
                return this.linkedSwitch;
            }
            set
            {
                this.linkedSwitch = value;
            }
        }

        /// <summary>
        /// lightLocation is a Point field rather than a property, so its X and Y can be changed in
        /// place; the constructor supplies the starting values.
        /// </summary>
        public int LightTop
        {
            get
            {
                return this.lightLocation.Y;
            }
            set
            {
                this.lightLocation.Y = value;
            }
        }

        public bool SuppressSound
        {
            get
            {
                return this.suppressSound;
            }
            set
            {
                this.suppressSound = value;
            }
        }

        public int LightLeft
        {
            get
            {
                return this.lightLocation.X;
            }
            set
            {
                this.lightLocation.X = value;
            }
        }

        /// <summary>
        /// Each event keeps its own delegate field, combined and removed under a lock on this
        /// instance; the code that raises them reads the fields without that lock.
        /// </summary>
        public event SwitchKeyNormal onSwitchKeyNormal
        {
            add
            {
                lock (this)
                {
                    this.normalHandler = (SwitchKeyNormal)Delegate.Combine(this.normalHandler, value);
                }
            }
            remove
            {
                lock (this)
                {
                    this.normalHandler = (SwitchKeyNormal)Delegate.Remove(this.normalHandler, value);
                }
            }
        }

        public event SwitchKeyReverse onSwitchKeyReverse
        {
            add
            {
                lock (this)
                {
                    this.reverseHandler = (SwitchKeyReverse)Delegate.Combine(this.reverseHandler, value);
                }
            }
            remove
            {
                lock (this)
                {
                    this.reverseHandler = (SwitchKeyReverse)Delegate.Remove(this.reverseHandler, value);
                }
            }
        }

        public event SwitchKeyNeutral onSwitchKeyNeutral
        {
            add
            {
                lock (this)
                {
                    this.neutralHandler = (SwitchKeyNeutral)Delegate.Combine(this.neutralHandler, value);
                }
            }
            remove
            {
                lock (this)
                {
                    this.neutralHandler = (SwitchKeyNeutral)Delegate.Remove(this.neutralHandler, value);
                }
            }
        }

        public event SwitchKeyDangerApply onSwitchKeyDangerApply
        {
            add
            {
                lock (this)
                {
                    this.dangerApplyHandler = (SwitchKeyDangerApply)Delegate.Combine(this.dangerApplyHandler, value);
                }
            }
            remove
            {
                lock (this)
                {
                    this.dangerApplyHandler = (SwitchKeyDangerApply)Delegate.Remove(this.dangerApplyHandler, value);
                }
            }
        }

        public event SwitchKeyDangerRemove onSwitchKeyDangerRemove
        {
            add
            {
                lock (this)
                {
                    this.dangerRemoveHandler = (SwitchKeyDangerRemove)Delegate.Combine(this.dangerRemoveHandler, value);
                }
            }
            remove
            {
                lock (this)
                {
                    this.dangerRemoveHandler = (SwitchKeyDangerRemove)Delegate.Remove(this.dangerRemoveHandler, value);
                }
            }
        }

        public event OnChange onChange
        {
            add
            {
                lock (this)
                {
                    this.changeHandler = (OnChange)Delegate.Combine(this.changeHandler, value);
                }
            }
            remove
            {
                lock (this)
                {
                    this.changeHandler = (OnChange)Delegate.Remove(this.changeHandler, value);
                }
            }
        }

        public PanelForm panel;
        private bool hasSendButton;
        private bool danger;
        private string linkedSwitchName;
        private string description;
        private Point location;
        private Point lightLocation;
        private SwitchKeyState state;
        private Switch linkedSwitch;
        private bool events = true;
        private OnChange changeHandler;
        private bool offAfterDisparity;
        private bool suppressSound;
        private SwitchKeyNormal normalHandler;
        private SwitchKeyReverse reverseHandler;
        private SwitchKeyNeutral neutralHandler;
        private SwitchKeyDangerApply dangerApplyHandler;
        private SwitchKeyDangerRemove dangerRemoveHandler;
        /// <summary>
        /// Set by Load just before the restored State is applied; this class never reads it.
        /// </summary>
        public bool SpecialLoad;

        /// <summary>
        /// Raises the change handler with this key as sender; the State setter calls it only when
        /// Events is true.
        /// </summary>
        protected virtual void OnStateChange(EventArgs e)
        {
            if (this.changeHandler != null)
            {
                this.changeHandler(this, e);
            }
        }

        /// <summary>
        /// Order matters: Danger is applied first and raises its own notification and handlers.
        /// SpecialLoad is then set before State, whose setter runs handlers and switch movement. A
        /// saved state equal to the current one changes nothing.
        /// </summary>
        internal void Load(SimLoadSave.SwitchKeyData data)
        {
            this.Danger = data.Danger;
            this.OffAfterDisparity = data.OffAfterDisparity;
            this.SpecialLoad = true;
            this.State = (SwitchKeyState)data.state;
        }

        /// <summary>
        /// The state is saved as its integer value, which Load casts back; location and the linked
        /// switch are not written.
        /// </summary>
        internal void Save(SimLoadSave saveObj)
        {
            SimLoadSave.SwitchKeyData switchKeyDatum = new SimLoadSave.SwitchKeyData()
            {
                description = this.Description,
                state = (int)this.State,
                Danger = this.Danger,
                OffAfterDisparity = this.OffAfterDisparity
            };
            saveObj.switchKeyData.Add(switchKeyDatum);
        }

        /// <summary>
        /// Forces the key and linked switch into a state, bypassing handlers, interlocking checks
        /// and the Events flag. Normal and Reverse go through Switch.SetImmediate, while Neutral
        /// only unlocks the pair. A change notification is always raised, even for an unchanged
        /// state.
        /// </summary>
        internal void SetImmediate(SwitchKeyState switchKeyState)
        {
            this.state = switchKeyState;
            if (this.LinkedSwitch != null)
            {
                if (switchKeyState == SwitchKeyState.Normal)
                {
                    this.LinkedSwitch.SetImmediate(Switch.State.Normal, true);
                }
                else if (switchKeyState == SwitchKeyState.Reverse)
                {
                    this.LinkedSwitch.SetImmediate(Switch.State.Reverse, true);
                }
                else if (switchKeyState == SwitchKeyState.Neutral)
                {
                    this.LinkedSwitch.Locked = false;
                    if (this.LinkedSwitch.CoupledWith != null)
                    {
                        this.LinkedSwitch.CoupledWith.Locked = false;
                    }
                }
            }
            this.OnStateChange(new EventArgs());
        }
    }
}
