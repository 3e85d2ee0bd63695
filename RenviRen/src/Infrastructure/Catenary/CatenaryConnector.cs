/*
 * Base type for switches in the catenary network, holding the name, group name, Danger flag and
 * simulation that serial and parallel connectors share. State here is always Open and ignores
 * writes; CatenarySerial and CatenaryParallel override it with their own stored state. Setting
 * Danger asks either subclass to raise its status-change event.
 */
using System;
using RenviRen.Simulation;

namespace RenviRen.Infrastructure.Catenary
{
    public class CatenaryConnector
    {
        private bool danger;

        private ConnectorType type;

        private String name;
        private String description;

        private Sim simulate;

        public enum ConnectorType
        {
            Serial,
            Parallel
        }

        public enum Status
        {
            Open,
            Closed,
            Tripped
        }

        public String GroupName { get; set; }
        /// <summary>
        /// Only reached for a connector that is neither subclass; assignments are dropped.
        /// </summary>
        public virtual Status State { get { return Status.Open; } set { } }
        public bool Danger 
        { 
            get { return danger; }
            set
            {
                danger = value;
                // Fires the subclass event with the current State even when Danger is unchanged;
                // the constructor writes the field directly, so construction raises nothing.
                if (this is CatenaryParallel)
                {
                    (this as CatenaryParallel).UpdateState();
                }
                if (this is CatenarySerial)
                {
                    (this as CatenarySerial).UpdateState();
                }
            }
        }
        public ConnectorType Type { get { return type; } protected set { type = value; } }

        public String Name { get { return name; } set { name = value; } }
        public String Description { get { return description; } set { description = value; } }

        protected Sim simulation { get { return simulate; } set { simulate = value; } }
        
        public CatenaryConnector(String name, String description, String groupName, bool danger, Sim simulation)
        {
            this.name = name;
            this.GroupName = groupName;
            this.description = description;
            this.simulation = simulation;
            this.danger = danger;
        }

        ~CatenaryConnector()
        {
            description = null;
            name = null;
            simulate = null;
        }

        /// <summary>
        /// No-ops here; each subclass writes and reads its own serialization record.
        /// </summary>
        internal virtual void Save(Serialization.SimLoadSave saveObj)
        {

        }

        internal virtual void Load(object saveObj)
        {

        }
    }
}
