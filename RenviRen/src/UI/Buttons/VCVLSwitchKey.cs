/*
 * Models a switch key with three positions (Reverse, Neutral, Normal) that drives one linked
 * switch and, when there is one, the switch coupled with it. A move from Neutral to Normal or
 * Reverse first raises the matching event. Then, if the linked switch is unlocked, it starts the
 * physical throw and afterwards locks and commands both switches. A move back to Neutral raises
 * its event and unlocks them, while a direct Normal-to-Reverse move only stores the new position.
 * The constructor and Load set the position without side effects, Init replays the current
 * position with Silent set, and Save and Load exchange the ID, position and danger flag.
 */
using System;
using System.Drawing;
using RenviRen.Infrastructure;



namespace RenviRen.UI.Buttons
{
    public class VCVLSwitchKey 
    {

        /// <summary>
        /// The neutral, reverse and normal events are raised with the key itself as the only
        /// argument, before anything is done to the linked switch.
        /// </summary>
        public event VCVLSwitchKeyNeutral vcvlSwitchKeyNeutral;

        public event VCVLSwitchKeyReverse vcvlSwitchKeyReverse;

        public event VCVLSwitchKeyNormal vcvlSwitchKeyNormal;



        public event VCVLSwitchKeyDangerChange vcvlSwitchKeyDangerChange;

        


        private RenviRen.Infrastructure.Switch linkedSwitch;
        /// <summary>
        /// Set only by the constructor. The Normal and Reverse paths need it to be non-null, while
        /// ToNeutral skips the switch work when it is null.
        /// </summary>
        public RenviRen.Infrastructure.Switch LinkedSwitch
        {
            get { return linkedSwitch; }
            private set { linkedSwitch = value; }
        }

        private System.Drawing.Point location;
        public System.Drawing.Point Location
        {
            get { return location; }
            set { location = value; }
        }




        public enum VCVLSwitchState { Reverse, Neutral, Normal};

        public string DangerString
        {
            get
            {
                string result = "NoDanger";
                if (DangerLabelInUse)
                {
                    result = "Danger";
                }
                return result;
            }
        }
        private bool dangerLabelInUse;
        public bool DangerLabelInUse
        {
            get { return dangerLabelInUse; }
            set { dangerLabelInUse = value; }
        }

        private VCVLSwitchState state;
        public VCVLSwitchState State
        {
            get { return state; }
            set 
            {
                // A transition must pass through Neutral to act on the switch. Neutral to Reverse
                // or Normal runs that side's throw logic, and any other position to Neutral
                // releases the locks. Reverse to Normal, or back, only stores the value; for
                // example, with state Normal, assigning Reverse raises no event and leaves the
                // linked switch untouched.
                VCVLSwitchState oldState = state;
                state = value;

                if (state == VCVLSwitchState.Reverse && oldState == VCVLSwitchState.Neutral)
                {
                    ToReverse();
                }

                if (state == VCVLSwitchState.Normal && oldState == VCVLSwitchState.Neutral)
                {
                    ToNormal();
                }

                if (state == VCVLSwitchState.Neutral && oldState != VCVLSwitchState.Neutral)
                {
                    ToNeutral();
                }
                
                
            }
        }





        private string id;
        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        public string StateInNeutralTerms
        {
            get
            {
                if (state == VCVLSwitchState.Neutral)
                {
                    return "Neutral";
                }
                return "NonNeutral";
            }
        }


        /// <summary>
        /// Stores the position directly, so building a key neither raises events nor moves, locks
        /// or unlocks the linked switch.
        /// </summary>
        public VCVLSwitchKey(string id, RenviRen.Infrastructure.Switch linkedSwitch, System.Drawing.Point location,  VCVLSwitchState initialState)
        {
            LinkedSwitch = linkedSwitch;
            
            ID = id;
            this.state = initialState;
            Location = location;
        }

        public void Init()
        {
            // Here the switch catches up with the stored position. Replaying Normal or Reverse
            // runs the same lock-and-command logic as a live move, and replaying Neutral unlocks,
            // all while Silent is true. Silent is not read anywhere in this class.
            Silent = true;
            switch (State)
            {
                case VCVLSwitchState.Reverse: ToReverse();
                    
                    break;
                case VCVLSwitchState.Neutral: ToNeutral();
                    
                    break;
                case VCVLSwitchState.Normal: ToNormal();
                    break;               
                default:
                    break;
            }
            Silent = false;
        }

        private void ToNormal()
        {
            if (vcvlSwitchKeyNormal != null)
            {
                vcvlSwitchKeyNormal(this);
            }
            // When the linked switch is already locked, the key's event still fires but neither
            // the physical throw nor the command is issued.
            if (!LinkedSwitch.Locked)
            {
                // MoveSwitchRealLife must run before MoveSwitch. It needs the coupled switch to be
                // unlocked, and MoveSwitch locks it, so the reverse order would stop the coupled
                // switch from being thrown physically.
                MoveSwitchRealLife();
                MoveSwitch();
            }
            
        }

        private void ToReverse()
        {
            if (vcvlSwitchKeyReverse != null)
            {
                vcvlSwitchKeyReverse(this);
            }
            if (!LinkedSwitch.Locked)
            {
                MoveSwitchRealLife();
                MoveSwitch();
            }
            
        }

        /// <summary>
        /// The linked points and any coupled points are unlocked here.
        /// </summary>
        private void ToNeutral()
        {
            if (vcvlSwitchKeyNeutral != null)
            {
                vcvlSwitchKeyNeutral(this);
            }
            // Without a linked switch, only the event is raised.
            if (LinkedSwitch != null)
            {
                LinkedSwitch.Locked = false;
                if (LinkedSwitch.CoupledWith != null)
                {
                    LinkedSwitch.CoupledWith.Locked = false;
                }
            }
        }

        private bool silent;
        public bool Silent
        {
            get { return silent; }
            set { silent = value; }
        }

        /// <summary>
        /// Starts the physical throw only when the points carry no route, are unoccupied and are
        /// not already in the target position; coupled points are checked separately by the same
        /// rules and must also be unlocked.
        /// </summary>
        private void MoveSwitchRealLife()
        {
            if (State == VCVLSwitchState.Normal)
            {
                // For a Normal request with Route 0, Occupancy 0 and a real-life state of Reverse,
                // this sets GoingToNormal. With Occupancy 1 nothing changes here, yet MoveSwitch
                // still locks the switch and records Normal as its commanded state.
                if (LinkedSwitch.Route == 0 && LinkedSwitch.Occupancy == 0 && LinkedSwitch.SwitchStateRealLife != RenviRen.Infrastructure.Switch.State.Normal)
                {
                    LinkedSwitch.SwitchStateRealLife = RenviRen.Infrastructure.Switch.State.GoingToNormal;
                }
                if (LinkedSwitch.CoupledWith != null)
                {
                if (!LinkedSwitch.CoupledWith.Locked && LinkedSwitch.CoupledWith.Route == 0 && LinkedSwitch.CoupledWith.Occupancy == 0 && LinkedSwitch.CoupledWith.SwitchStateRealLife != RenviRen.Infrastructure.Switch.State.Normal)
                {
                    LinkedSwitch.CoupledWith.SwitchStateRealLife = RenviRen.Infrastructure.Switch.State.GoingToNormal;
                }
                }
            }
            
            if (State == VCVLSwitchState.Reverse)
            {
                if (LinkedSwitch.Route == 0 && LinkedSwitch.Occupancy == 0 && LinkedSwitch.SwitchStateRealLife != RenviRen.Infrastructure.Switch.State.Reverse)
                {
                    LinkedSwitch.SwitchStateRealLife = RenviRen.Infrastructure.Switch.State.GoingToReverse;
                }
                if (LinkedSwitch.CoupledWith != null)
                {
                if (!LinkedSwitch.CoupledWith.Locked && LinkedSwitch.CoupledWith.Route == 0 && LinkedSwitch.CoupledWith.Occupancy == 0 && LinkedSwitch.CoupledWith.SwitchStateRealLife != RenviRen.Infrastructure.Switch.State.Reverse)
                {
                    LinkedSwitch.CoupledWith.SwitchStateRealLife = RenviRen.Infrastructure.Switch.State.GoingToReverse;
                }
                }
            }
        }

        private void MoveSwitch()
        {
            
            // Locks the linked switch and records the commanded position. The coupled switch
            // follows only when it is not already locked, so an already locked coupled switch
            // keeps its existing lock and command.
            if (State == VCVLSwitchState.Normal && !LinkedSwitch.Locked)
            {
                LinkedSwitch.Locked = true;
                LinkedSwitch.CommandedState = RenviRen.Infrastructure.Switch.State.Normal;              
                if (LinkedSwitch.CoupledWith != null)
                {
                    if (!LinkedSwitch.CoupledWith.Locked)
                    {
                        // SuppressSound is set true just before the coupled switch's Locked and
                        // CommandedState writes and reset to false right after, so it is true only
                        // while those two writes happen.
                        LinkedSwitch.CoupledWith.SuppressSound = true;
                        LinkedSwitch.CoupledWith.Locked = true;
                        LinkedSwitch.CoupledWith.CommandedState = RenviRen.Infrastructure.Switch.State.Normal;
                        LinkedSwitch.CoupledWith.SuppressSound = false;
                    }
                }               
             }
             
            if (State == VCVLSwitchState.Reverse && !LinkedSwitch.Locked)
            {
                    LinkedSwitch.Locked = true;
                    LinkedSwitch.CommandedState = RenviRen.Infrastructure.Switch.State.Reverse;
                
                if (LinkedSwitch.CoupledWith != null)
                {
                    if (!LinkedSwitch.CoupledWith.Locked)
                    {
                        LinkedSwitch.CoupledWith.SuppressSound = true;
                        LinkedSwitch.CoupledWith.Locked = true;
                        LinkedSwitch.CoupledWith.CommandedState = RenviRen.Infrastructure.Switch.State.Reverse;
                        LinkedSwitch.CoupledWith.SuppressSound = false;
                    }
                }
                
            }
            
            if (state == VCVLSwitchState.Neutral)
            {
                LinkedSwitch.Locked = false;
                if (LinkedSwitch.CoupledWith != null)
                {
                    LinkedSwitch.CoupledWith.Locked = false;
                }
            }
        }

        public void ToggleDanger()
        {
            // The flag is flipped before the event is raised, so handlers read the new value.
            DangerLabelInUse = !DangerLabelInUse;
            if (vcvlSwitchKeyDangerChange != null)
            {
                vcvlSwitchKeyDangerChange(this);
            }
        }


        public RenviRen.Serialization.SimLoadSave.VCVLSwitchKeyData Save()
        {
            // Only the ID, position and danger flag are saved; the linked switch's lock and
            // commanded state are not written here.
            RenviRen.Serialization.SimLoadSave.VCVLSwitchKeyData result;
            result = new RenviRen.Serialization.SimLoadSave.VCVLSwitchKeyData();
            result.id = id;
            result.state = state;
            result.danger = DangerLabelInUse;
            return result;
        }

        public void Load(RenviRen.Serialization.SimLoadSave.VCVLSwitchKeyData data)
        {
            // Writes the field without events or switch changes, so the linked switch is brought
            // in line with the loaded position only by a later Init.
            state = data.state;
            DangerLabelInUse = data.danger;
        }

    }
}
