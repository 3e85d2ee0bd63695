/*
 * Models a two-position signal selector (Active or Neutral) that reports position changes through
 * events and picks which of two signal lists applies. Signals applies when Active and AutoSignals
 * when Neutral. It also keeps an orientation and a danger label flag, and it inherits a locked
 * section from its base class. The State setter raises one event for every actual change between
 * the two positions, while the constructor and Load set the field directly without events. Init
 * replays the current position's event with Silent set, and Save and Load exchange the ID,
 * position, danger flag and locked section ID with a data object.
 */
using System.Collections.Generic;
using System.Drawing;
using RenviRen.Infrastructure;
using RenviRen.Simulation;
using RenviRen.Serialization;


namespace RenviRen.UI.Buttons
{
    public class VCVLSmallSignalSelector : VCVLSelector
    {
        public delegate void VCVLSmallSignalSelectorActive(VCVLSmallSignalSelector sender);
        public event VCVLSmallSignalSelectorActive vcvlSmallSignalSelectorToActive;

        public delegate void VCVLSmallSignalSelectorNeutral(VCVLSmallSignalSelector sender);
        public event VCVLSmallSignalSelectorNeutral vcvlSmallSignalSelectorToNeutral;

        public delegate void VCVLSmallSignalSelectorDangerChange(VCVLSmallSignalSelector sender);
        public event VCVLSmallSignalSelectorDangerChange vcvlSmallSignalSelectorDangerChange;

        private Point location;
        public Point Location
        {
            get { return location; }
            set { location = value; }
        }

        /// <summary>
        /// Chooses by position: Active returns Signals and Neutral returns AutoSignals. For
        /// example, after State is set to Neutral, callers of ActiveList get the AutoSignals list.
        /// </summary>
        public List<Signal> ActiveList
        {
            get
            {
                if (State == VCVLSmallSignalSelectorState.Active)
                {
                    return Signals;
                }
                return AutoSignals;
            }
        }
        public enum VCVLSmallSignalSelectorOrientation { Left, Right };

        /// <summary>
        /// Orientation is stored for readers of the selector and changes no behaviour inside this
        /// class.
        /// </summary>
        private VCVLSmallSignalSelectorOrientation orientation;
        public VCVLSmallSignalSelectorOrientation Orientation
        {
            get { return orientation; }
            set { orientation = value; }
        }

        private string id;
        public string ID
        {
            get { return id; }
            // This ID is declared over the base class's ID and its setter writes both the local
            // field and base.ID. The same value is therefore seen whether the selector is reached
            // through this type or through VCVLSelector, and Save reads the local field.
            set { id = value; base.ID = value; }
        }

        public VCVLSmallSignalSelectorState State
        {
            get { return state; }
            set {
                // With only two positions, every real change raises exactly one event. Active to
                // Neutral fires the neutral event, Neutral to Active fires the active event, and
                // assigning the current value fires nothing.
                VCVLSmallSignalSelectorState oldState = state;
                state = value;
                if (state == VCVLSmallSignalSelectorState.Neutral && oldState != VCVLSmallSignalSelectorState.Neutral)
                {
                    ToNeutral();
                }

                if (state == VCVLSmallSignalSelectorState.Active && oldState == VCVLSmallSignalSelectorState.Neutral)
                {
                    ToActive();
                }
            }
        }
        public enum VCVLSmallSignalSelectorState { Active, Neutral };
        private VCVLSmallSignalSelectorState state;

        private System.Collections.Generic.List<Signal>  signals;
        public System.Collections.Generic.List<Signal> Signals
        {
            get { return signals; }
            private set { signals = value; }
        }

        private System.Collections.Generic.List<Signal> autoSignals;
        public System.Collections.Generic.List<Signal> AutoSignals
        {
            get { return autoSignals; }
            private set { autoSignals = value; }
        }

        public VCVLSmallSignalSelector(string id, System.Drawing.Point location,
            VCVLSmallSignalSelectorOrientation orientation, 
            VCVLSmallSignalSelectorState initialState, 
            System.Collections.Generic.List<Signal> signals, 
            System.Collections.Generic.List<Signal> autoSignals, 
            RenviRen.Simulation.Sim simulation)
        {
            // ID is assigned through the property so the base class receives it too. The initial
            // position goes straight into the field, so no event fires here.
            this.simulation = simulation;

            ID = id;
            Location = location;
            state = initialState;
            Signals = signals;
            AutoSignals = autoSignals;
            Orientation = orientation;
        }

        private void ToNeutral()
        {
            // The event is null when nobody has subscribed, and then this helper does nothing.
            if (vcvlSmallSignalSelectorToNeutral != null)
            {
                vcvlSmallSignalSelectorToNeutral(this);
            }
        }

        private void ToActive()
        {
            if (vcvlSmallSignalSelectorToActive != null)
            {
                vcvlSmallSignalSelectorToActive(this);
            }
        }
        

        public void Init()
        {
            // Silent is true only while the replayed handlers run. Nothing in this class reads it,
            // so only handlers can use it to tell a replay from a live change.
            Silent = true;
            switch (State)
            {
                case VCVLSmallSignalSelectorState.Neutral:
                    ToNeutral();
                    break;
                case VCVLSmallSignalSelectorState.Active:
                    ToActive();
                    break;                
                default:
                    break;
            }
            Silent = false;
        }

        /// <summary>
        /// Returns "Neutral" or "NonNeutral"; with two positions, "NonNeutral" always means Active.
        /// </summary>
        public string StateInNeutralTerms
        {
            get
            {
                if (state == VCVLSmallSignalSelectorState.Neutral)
                {
                    return "Neutral";
                }
                return "NonNeutral";
            }
        }
        private bool silent;
        public bool Silent
        {
            get { return silent; }
            set { silent = value; }
        }

        private bool dangerLabelInUse;
        public bool DangerLabelInUse
        {
            get { return dangerLabelInUse; }
            set { dangerLabelInUse = value; }
        }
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

        public void ToggleDanger()
        {
            // The flag is flipped before the event is raised, so handlers see the new value.
            DangerLabelInUse = !DangerLabelInUse;
            if (vcvlSmallSignalSelectorDangerChange != null)
            {
                vcvlSmallSignalSelectorDangerChange(this);
            }
        }

        /// <summary>
        /// Load dereferences this only when the saved section ID is non-empty, so it must be set
        /// before such a Load.
        /// </summary>
        public RenviRen.Simulation.Sim simulation
        {
            get;
            set;
        }



        public RenviRen.Serialization.SimLoadSave.VCVLSmallSignalSelectorData Save()
        {
            RenviRen.Serialization.SimLoadSave.VCVLSmallSignalSelectorData result = new RenviRen.Serialization.SimLoadSave.VCVLSmallSignalSelectorData();
            // Saves the local id field, which the ID setter keeps equal to base.ID.
            result.id = id;
            result.state = state;
            result.danger = DangerLabelInUse;
            if (LockedSection != null)
            {
                result.LockedSection = LockedSection.ID;
            }
            return result;
        }
        /// <summary>
        /// Internal, so only code in the same assembly can restore a selector this way. The state
        /// field is written directly, so no event fires.
        /// </summary>
        internal void Load(RenviRen.Serialization.SimLoadSave.VCVLSmallSignalSelectorData data)
        {
            state = data.state;
            this.DangerLabelInUse = data.danger;
            // A null or empty saved section ID leaves LockedSection as it was.
            if (!string.IsNullOrEmpty(data.LockedSection))
            {
                LockedSection = simulation.SectionWithID(data.LockedSection);
            }
            
        }
    }
}
