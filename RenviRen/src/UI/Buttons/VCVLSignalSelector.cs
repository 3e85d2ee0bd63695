/*
 * Models a three-position signal selector (Left, Neutral, Right) that reports position changes to
 * subscribers through events instead of acting on them itself. Each selector holds the signal
 * lists for its two sides and a danger label flag, and it inherits an ID and a locked section from
 * its base class. Position changes go through the State setter, which raises an event only for
 * moves out of or into Neutral. The constructor and Load write the field directly and raise
 * nothing. Init replays the current position's event with Silent set, and Save and Load copy the
 * ID, position, danger flag and locked section ID to and from a data object.
 */
using System.Collections.Generic;
using System.Drawing;
using RenviRen.Infrastructure;
using RenviRen.Simulation;

using RenviRen.Serialization;

namespace RenviRen.UI.Buttons
{
    public class VCVLSignalSelector : VCVLSelector
    {
        public delegate void VCVLSignalSelectorLeft(VCVLSignalSelector sender);
        /// <summary>
        /// Raised with the selector as sender when State moves from Neutral to Left, or by Init
        /// when the stored position is Left.
        /// </summary>
        public event VCVLSignalSelectorLeft vcvlSignalSelectorToLeft;

        public delegate void VCVLSignalSelectorRight(VCVLSignalSelector sender);
        public event VCVLSignalSelectorRight vcvlSignalSelectorToRight;

        public delegate void VCVLSignalSelectorNeutral(VCVLSignalSelector sender);
        public event VCVLSignalSelectorNeutral vcvlSignalSelectorToNeutral;

        public delegate void VCVLSignalSelectorDangerChange(VCVLSignalSelector sender);
        public event VCVLSignalSelectorDangerChange vcvlSignalSelectorDangerChange;
      

        

        private System.Drawing.Point location;
        public System.Drawing.Point Location
        {
            get { return location; }
            set { location = value; }
        }

        /// <summary>
        /// Maps the danger flag to the text "Danger" or "NoDanger".
        /// </summary>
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


        public VCVLSignalSelectorState State
        {
            get { return state; }
            set 
            {
                // Only moves that pass through Neutral raise events. Neutral to Left or Right
                // fires that side's event, and any other position to Neutral fires the neutral
                // event. Left to Right, Right to Left and assigning the current value store the
                // new position and raise nothing; for example, setting Right while the state is
                // Left leaves the state Right with no event.
                VCVLSignalSelectorState oldState = state;
                state = value;

                if (state == VCVLSignalSelectorState.Neutral && oldState != VCVLSignalSelectorState.Neutral)
                {
                    ToNeutral();
                }

                if (state == VCVLSignalSelectorState.Left && oldState == VCVLSignalSelectorState.Neutral)
                {
                    ToLeft();
                }

                if (state == VCVLSignalSelectorState.Right && oldState == VCVLSignalSelectorState.Neutral)
                {
                    ToRight();
                }
                
                
                
            }
        }
        private VCVLSignalSelectorState state;

        /// <summary>
        /// Both side lists are supplied by the constructor and can be replaced only inside this
        /// class.
        /// </summary>
        private System.Collections.Generic.List<Signal>  rightSignals;
        public System.Collections.Generic.List<Signal> RightSignals
        {
            get { return rightSignals; }
            private set { rightSignals = value; }
        }

        private System.Collections.Generic.List<Signal> leftSignals;
        public System.Collections.Generic.List<Signal> LeftSignals
        {
            get { return leftSignals; }
            private set { leftSignals = value; }
        }

        public enum VCVLSignalSelectorState
        {
            Left, Neutral, Right
        }

        

        /// <summary>
        /// Stores the arguments without raising any event, even for the initial position, so a
        /// subscriber attached later learns the starting position only when Init is called.
        /// </summary>
        public VCVLSignalSelector(string id, System.Drawing.Point location,
            VCVLSignalSelectorState initialState, 
            System.Collections.Generic.List<Signal> leftSignals, 
            System.Collections.Generic.List<Signal> rightSignals, 
            RenviRen.Simulation.Sim simulation)
        {
            this.simulation = simulation;
            ID = id;
            Location = location;
            state = initialState;
            LeftSignals = leftSignals;
            RightSignals = rightSignals;
        }

        public void Init()
        {
            // Silent stays true while the replayed event's handlers run and is reset to false
            // afterwards; this class never reads it, so any meaning it has lies with the handlers.
            Silent = true;
            switch (State)
            {
                case VCVLSignalSelectorState.Left: ToLeft();
                    break;
                case VCVLSignalSelectorState.Neutral: ToNeutral();                    
                    break;                
                case VCVLSignalSelectorState.Right: ToRight();
                    break;              
                default:
                    break;
            }
            Silent = false;
        }

        /// <summary>
        /// Collapses Left and Right into "NonNeutral" and gives "Neutral" only for the middle
        /// position.
        /// </summary>
        public string StateInNeutralTerms
        {
            get
            {
                if (State == VCVLSignalSelectorState.Neutral)
                {
                    return "Neutral";
                }
                return "NonNeutral";
            }
        }


        /// <summary>
        /// Used only by Load, to turn a saved locked section ID back into a section object.
        /// </summary>
        private Sim simulation
        {
            get;
            set;
        }

        private void ToLeft()
        {
            // With no subscribers the event is null, and the call does nothing.
            if (vcvlSignalSelectorToLeft != null)
            {
                vcvlSignalSelectorToLeft(this);
            }
            
        }

        private void ToRight()
        {
            if (vcvlSignalSelectorToRight != null)
            {
                vcvlSignalSelectorToRight(this);
            }
            
        }

        private void ToNeutral()
        {
            if (vcvlSignalSelectorToNeutral != null)
            {
                vcvlSignalSelectorToNeutral(this);
            }
        }

        private bool silent;
        public bool Silent
        {
            get { return silent; }
            set { silent = value; }

        }

        public void ToggleDanger()
        {
            // The flag is flipped before the event is raised, so handlers that read
            // DangerLabelInUse or DangerString see the new value.
            DangerLabelInUse = !DangerLabelInUse;
            if (vcvlSignalSelectorDangerChange != null)
            {
                vcvlSignalSelectorDangerChange(this);
            }
        }


        public RenviRen.Serialization.SimLoadSave.VCVLSignalSelectorData Save()
        {
            RenviRen.Serialization.SimLoadSave.VCVLSignalSelectorData result = new RenviRen.Serialization.SimLoadSave.VCVLSignalSelectorData();
            result.id = ID;
            result.state = state;
            result.danger = DangerLabelInUse;
            // A selector without a locked section leaves the data object's LockedSection at its
            // default.
            if (LockedSection != null)
            {
                result.LockedSection = LockedSection.ID;
            }
            return result;
        }

        public void Load(RenviRen.Serialization.SimLoadSave.VCVLSignalSelectorData data)
        {
            // Writes the field rather than State, so no transition event fires; the loaded
            // position reaches subscribers only through a later Init.
            this.state = data.state;
            this.DangerLabelInUse = data.danger;
            // A null or empty section ID leaves the current LockedSection unchanged rather than
            // clearing it.
            if (!string.IsNullOrEmpty(data.LockedSection))
            {
                LockedSection = simulation.SectionWithID(data.LockedSection);
            }
        }
    }
}
