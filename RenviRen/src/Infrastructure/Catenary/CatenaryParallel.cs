/*
 * Models a switch joining two catenary groups, or a substation breaker when IsSubstation is set.
 * Changing State raises onStatusChange, tells the simulation about the trip, opening or closing,
 * and then recomputes power. On closing, any earthed group that became powered starts a trip
 * search and a second recompute. Move cycles the state as an operator would, and MoveRemote does
 * the same without the open and close notifications.
 */
using System;
using System.Collections.Generic;
using RenviRen.Simulation;

namespace RenviRen.Infrastructure.Catenary
{
    public class CatenaryParallel : CatenaryConnector
    {
        public event OnStateChange onStatusChange;
        /// <summary>
        /// Cleared only while MoveRemote runs; CatenaryTrip is not gated by this flag.
        /// </summary>
        private bool UsingSounds = true;
        public CatenaryParallel(String name, String description, String groupName, CatenaryGroup source, CatenaryGroup destination, 
                                bool isSubstation, Status defaultStatus, bool danger, Sim simulation):
            base(name, description, groupName, danger, simulation)
        {
            this.Type = ConnectorType.Parallel;
            this.source = source;
            this.destination = destination;
            this.state = defaultStatus;
            this.isSubstation = isSubstation;
        }

        ~CatenaryParallel()
        {
            this.source = null;
            this.destination = null;
        }
        
        public override string ToString()
        {
            return (this.Description + ": " + this.State.ToString());
        }

        /// <summary>
        /// Closed goes to Open, Open to Closed, and Tripped to Open, so a tripped switch must be
        /// operated twice to close again.
        /// </summary>
        public void Move()
        {
            if (this.State == Status.Closed)
            {
                this.State = Status.Open;
            }
            else
                if (this.State == Status.Open)
                {
                    this.State = Status.Closed;
                }
                else
                    if (this.State == Status.Tripped)
                    {
                        this.State = Status.Open;
                    }
        }

        public void MoveRemote()
        {
            UsingSounds = false;
            Move();
            UsingSounds = true;
        }

        private CatenaryGroup source;
        public CatenaryGroup Source { get { return source; } set { source = value; } }

        private CatenaryGroup destination;
        public CatenaryGroup Destination { get { return destination; } set { destination = value; } }

        private bool isSubstation;
        public bool IsSubstation { get { return isSubstation; } }

        private Status state;
        public override Status State 
        { 
            get { return state; } 
            set 
            {
                // Kept to pick the notification: any move into Tripped calls CatenaryTrip, leaving
                // Closed or Tripped calls CatenaryOpen, and leaving Open for Closed calls
                // CatenaryClose. Writing the current value does nothing.
                Status oldState = state;
                if (state != value)
                {
                    state = value;

                    UpdateState();

                    if (state == CatenaryConnector.Status.Tripped)
                    {
                        simulation.CatenaryTrip();
                    }
                    else
                    if (oldState == CatenaryConnector.Status.Tripped || oldState == CatenaryConnector.Status.Closed)
                    {
                        if (UsingSounds)
                        {
                            simulation.CatenaryOpen();
                        }
                    }
                    else
                    {
                        if (UsingSounds)
                        {
                            simulation.CatenaryClose();
                        }
                    }

                    if (state == CatenaryConnector.Status.Closed)
                    {
                        List<CatenaryGroup> earthedGroups = CatenaryNetwork.RecomputePower(simulation);
                        // RecomputePower leaves Visited set from its last flood; clearing it lets
                        // the trip walks start clean.
                        CatenaryNetwork.ClearVisitedGroups(simulation);
                        foreach(CatenaryGroup eg in earthedGroups)
                        {
                            CatenaryNetwork.TripFromEarthing(eg, source, destination, simulation);
                        }
                        // This final pass reflects the breakers tripped above.
                        CatenaryNetwork.RecomputePower(simulation);
                    }

                    // A move into Tripped recomputes nothing here; TripFromEarthing does that for
                    // trips it causes.
                    if (state == Status.Open)
                    {
                        CatenaryNetwork.RecomputePower(simulation);
                    }
                }
            }
        }
        internal void UpdateState()
        {
            onStatusChange?.Invoke(this, this.State);
        }

        internal override void Save(Serialization.SimLoadSave saveObj)
        {
            Serialization.SimLoadSave.ParallelConnectorData data = new Serialization.SimLoadSave.ParallelConnectorData();
            data.danger = Danger;
            if (Destination != null)
            {
                data.destination = Destination.ID;
            }
            // Null ends are not written.
            if (Source != null)
            {
                data.source = Source.ID;
            }
            data.name = this.Name;
            data.state = (int)State;

            saveObj.parallelConnectorData.Add(data);
        }

        /// <summary>
        /// Ends are replaced only when a group with the saved ID exists; otherwise the current
        /// references stay. State is written to the field, bypassing the setter, so loading neither
        /// notifies nor recomputes power, while Danger goes through its property and raises
        /// onStatusChange.
        /// </summary>
        internal override void Load(object obj)
        {
            Serialization.SimLoadSave.ParallelConnectorData pcd = (Serialization.SimLoadSave.ParallelConnectorData)obj;
            CatenaryGroup d = simulation.catenaryGroups.Find(delegate(CatenaryGroup group) { return group.ID == pcd.destination; });
            CatenaryGroup s = simulation.catenaryGroups.Find(delegate(CatenaryGroup group) { return group.ID == pcd.source; });

            if (d != null)
            {
                this.destination = d;
            }
            if (s != null)
            {
                this.source = s;
            }
            Danger = pcd.danger;
            state = (Status)pcd.state;
        }
    }
}
