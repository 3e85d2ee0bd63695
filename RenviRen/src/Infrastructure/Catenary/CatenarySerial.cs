/*
 * Models a feeder switch that connects a named feeder to one catenary group; closed serial
 * connectors are where RecomputePower starts its power floods. State changes raise onStatusChange,
 * notify the simulation of a trip, opening or closing, and recompute power. Closing also trips
 * outward from each earthed group that became powered and then recomputes again. Move and
 * MoveRemote cycle the state as for CatenaryParallel.
 */
using System;
using System.Collections.Generic;
using RenviRen.Simulation;

namespace RenviRen.Infrastructure.Catenary
{
    public class CatenarySerial : CatenaryConnector
    {
        public event OnStateChange onStatusChange;
        private bool UsingSounds = true;
        public CatenarySerial(String name, String description, String groupName, String feeder, CatenaryGroup group, Status status, bool danger, Sim simulation)
            : base(name, description, groupName, danger, simulation)
        {
            this.Type = ConnectorType.Serial;
            this.feeder = feeder;
            this.catenaryGroup = group;
            this.state = status;
        }

        ~CatenarySerial()
        {
            this.feeder = null;
            this.catenaryGroup = null;
        }
        
        public override string ToString()
        {
            return (this.Description + ": " + this.State.ToString());
        }

        public void MoveRemote()
        {
            UsingSounds = false;
            Move();
            UsingSounds = true;
        }

        /// <summary>
        /// Closed goes to Open, Open to Closed, and Tripped to Open.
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

        private CatenaryGroup catenaryGroup;
        public CatenaryGroup CatenaryGroup { get { return catenaryGroup; } set { catenaryGroup = value; } }

        private String feeder;
        public String Feeder { get { return feeder; } }

        private Status state;
        public override Status State 
        { 
            get { return state; } 
            set
            {
                Status oldState = state;
                if (state != value)
                {
                    state = value;

                    UpdateState();

                    // The notification choice matches CatenaryParallel: Tripped calls
                    // CatenaryTrip, leaving Closed or Tripped calls CatenaryOpen, and Open to
                    // Closed calls CatenaryClose, the last two only while UsingSounds is set.
                    if (state == Status.Tripped)
                    {
                        simulation.CatenaryTrip();
                    } else
                        if (oldState == Status.Tripped || oldState == Status.Closed)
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

                    if (state == Status.Closed)
                    {
                        // Earthed groups are tripped directly with TriggerTripFromGroup rather
                        // than TripFromEarthing, so no salary entry is recorded; the recompute
                        // after the loop applies the trips.
                        List<CatenaryGroup> earthedGroups = CatenaryNetwork.RecomputePower(simulation);
                        foreach(CatenaryGroup eg in earthedGroups)
                        {
                            CatenaryNetwork.TriggerTripFromGroup(eg, simulation);
                        }
                        CatenaryNetwork.RecomputePower(simulation);
                    }

                    // Opening from Tripped skips the recompute.
                    if (state == Status.Open && oldState != Status.Tripped)
                    {
                        CatenaryNetwork.RecomputePower(simulation);
                    }
                }
            }
        }

        internal void UpdateState()
        {
            if (onStatusChange != null)
            {
                onStatusChange(this, this.State);
            }
        }

        internal override void Save(Serialization.SimLoadSave saveObj)
        {
            Serialization.SimLoadSave.SerialConnectorData data = new Serialization.SimLoadSave.SerialConnectorData();

            // A connector with no group adds no record.
            if (this.CatenaryGroup == null)
            {
                return;
            }

            data.group = this.CatenaryGroup.ID;
            data.feeder = this.Feeder;
            data.name = Name;
            data.state = (int)State;

            data.danger = Danger;

            saveObj.serialConnectorData.Add(data);
        }

        /// <summary>
        /// The group is replaced only when a group with the saved ID exists. The state field is set
        /// directly, bypassing the setter, so loading raises no state notifications and recomputes
        /// nothing; Danger is set through its property and raises onStatusChange.
        /// </summary>
        internal override void Load(object obj)
        {
            Serialization.SimLoadSave.SerialConnectorData scd = (Serialization.SimLoadSave.SerialConnectorData)obj;
            CatenaryGroup t = simulation.catenaryGroups.Find(
                                    delegate(CatenaryGroup group) { return group.ID == scd.group; });

            if (t != null)
            {
                this.CatenaryGroup = t;
            }
            this.feeder = scd.feeder;
            Danger = scd.danger;
            state = (Status)scd.state;
        }
    }
}
