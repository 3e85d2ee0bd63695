/*
 * Models a distant signal that reflects the main signal ahead of it and passes changes on to
 * listeners and, when multiplayer is enabled, to multiplayer. Once Subscribe hooks it to
 * NextMainSignal's tile-panel update event, each update of that signal raises onSignalChanged and
 * sends a fresh GetMPState snapshot, just as an explicit Update call does. The derived flags all
 * read through NextMainSignal and report false when it is unset. Save stores that link by the main
 * signal's Description, and Load resolves it again through the simulation.
 */
using System;
using RenviRen.Simulation;
using RenviRen.Serialization;
using System.Diagnostics;
using Common.Multiplayer.MPTypes;
namespace RenviRen.Infrastructure
{
    [DebuggerDisplay("{Name}")]
    public class DistantSignal
    {

        #region Events
        /// <summary>
        /// Starts with an empty handler, so signalChanged can be invoked without a null check even
        /// when nobody has subscribed; the accessors below add to and remove from this field.
        /// </summary>
        private DistantSignalChanged signalChanged=new DistantSignalChanged((DistantSignal a) =>
        {
        });
        public event DistantSignalChanged onSignalChanged
        {
            add{
                signalChanged+=value;
            }
            remove{
                signalChanged-=value;
            }
        }

        #endregion

        public string Name { get; set; }
        public Track AssociatedTrack { get; set; }
        public Direction Direction { get; set; }
        public Int32 DistanceToNextSignal { get; set; }
        public Int32 DistanceOnTrack { get; set; }
        public Signal NextMainSignal { get; set; }
        public Boolean IsFixed { get; set; }

        public DistantSignal(string Name,Track AssociatedTrack,Direction Direction,Int32 DistantToNextSignal)
        {
            this.Direction = Direction;
            this.AssociatedTrack = AssociatedTrack;
            this.Name = Name;
            this.DistanceToNextSignal = DistantToNextSignal;
        }

        internal void Subscribe()
        {
            if (this.NextMainSignal != null)
                this.NextMainSignal.onTilePanelUpdateRequired += new TilePanelUpdateRequired(NextMainSignal_onTilePanelUpdateRequired);
        }

        internal void Unsubscribe()
        {
            if (this.NextMainSignal != null)
                this.NextMainSignal.onTilePanelUpdateRequired -= new TilePanelUpdateRequired(NextMainSignal_onTilePanelUpdateRequired);
        }

        private void NextMainSignal_onTilePanelUpdateRequired(Signal signal)
        {
            signalChanged(this);
            UpdateMP();
        }

        private void UpdateMP()
        {
            // This reads AssociatedTrack and its simulation, so both must be set before any update
            // reaches here.
            if (this.AssociatedTrack.simulation.Multiplayer.Enabled)
                this.AssociatedTrack.simulation.Multiplayer.UpdateSimObj(GetMPState());
        }


        internal void Update()
        {
            signalChanged(this);
            UpdateMP();
        }

        public override string ToString()
        {
            string state="no signal";
            if (HasNextMainSignal)
            {
                // For example, a signal named D1 whose main signal shows proceed prints "D1 Next:
                // proceed"; with no main signal it prints "D1 Next: no signal".
                if (this.NextMainSignalIsProceed)
                    state = "proceed";
                else
                    state = "stop";
            }

            return string.Format("{0} Next: {1}",this.Name,state);
        }

        public SimLoadSave.DistantSignalData Save()
        {
            SimLoadSave.DistantSignalData data = new SimLoadSave.DistantSignalData();
            if (HasNextMainSignal)
                data.NextMainSignal = this.NextMainSignal.Description;
            data.IsFixed = this.IsFixed;
            data.name=this.Name;
            data.DistanceToNextSignal = this.DistanceToNextSignal;
            return data;
        }

        internal void Load(SimLoadSave.DistantSignalData data,Sim simulation)
        {

            if (!String.IsNullOrEmpty(data.NextMainSignal))
                this.NextMainSignal= simulation.SignalByName(data.NextMainSignal);
            
            this.DistanceToNextSignal = data.DistanceToNextSignal;
            // IsFixed is not read from data here, so the value already on the object decides
            // whether to subscribe; no subscription happens while NextMainSignal is null.
            if (!IsFixed && NextMainSignal != null)
                Subscribe();
        }

        public bool HasNextMainSignal 
        {
            get 
            {
                return (NextMainSignal != null);
            }
        }

        public bool DistanceToNextMainSignalDistanceWithinLimits {
            get 
            {
                bool set = false;
                if (HasNextMainSignal)
                    if(this.NextMainSignal.DistanceToNextMainSignalWithinLimits)
                        set = true;
                return set;
            }
        }

        public bool NextMainSignalIsProceed 
        {
            get 
            {
                bool isProceed = false;
                if(HasNextMainSignal)
                    if(this.NextMainSignal.IsProceed)
                        isProceed=true;
                    
                return isProceed;
            }
         }

        public bool NextMainSignalAnySubsidiaryShown {
            get 
            {
                bool anyShown = false;
                if (HasNextMainSignal)
                    if (this.NextMainSignal.AnySubsidiaryShown)
                        anyShown = true;

                return anyShown;
            }
        }

        /// <summary>
        /// Builds a new snapshot of the derived flags on each call; only what the distant signal
        /// shows is sent, not the main signal object itself.
        /// </summary>
        internal MPDistantSignal GetMPState()
        {
            return new MPDistantSignal()
            {
                DistanceToNextMainSignalDistanceWithinLimits=this.DistanceToNextMainSignalDistanceWithinLimits,
                HasNextMainSignal=this.HasNextMainSignal,
                Name=this.Name,
                NextMainSignalAnySubsidiaryShown=this.NextMainSignalAnySubsidiaryShown,
                NextMainSignalIsProceed=this.NextMainSignalIsProceed
            };
        }
    }
}
