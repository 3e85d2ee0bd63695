/*
 * Models a crossing control box that watches a set of crossing groups, each CrossingInfo entry
 * pairing a group with its type and two position strings. The lamp lights while any group is in
 * alarm, and the buzzer sounds while the lamp is lit and the switch is not depressed. Setting
 * SwitchDepressed, or a defect or repair in any group after Connect, raises stateChange with this
 * box. Connect and Disconnect walk the same dictionary, so entries must be in place before Connect
 * and stay unchanged until Disconnect for the handlers to match.
 */
using System.Collections.Generic;
using static RenviRen.Serialization.SimLoadSave;

namespace RenviRen.Infrastructure.Crossings
{
    public class RRCrossingBox
    {
        public event RRCrossingBoxStateChange stateChange;

        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string location;
        public string Location
        {
            get { return location; }
            set { location = value; }
        }

        private string direction;
        public string Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        public struct RRCrossingInfo
        {
            public string type;
            public string driverPosition;
            public string actualPosition;
            public RRCrossingGroup crossingGroup;
        }

        /// <summary>
        /// Keyed by an int; only each value's crossing group is read here, and a box with no
        /// entries never lights its lamp.
        /// </summary>
        private Dictionary<int, RRCrossingInfo> crossingInfo;
        public Dictionary<int, RRCrossingInfo> CrossingInfo
        {
            get { return crossingInfo; }
            private set { crossingInfo = value; }
        }

    
        public RRCrossingBox(string name, string direction, string location)
        {
            CrossingInfo = new Dictionary<int, RRCrossingInfo>();

            this.Name = name;
            this.Direction = direction;
            this.Location = location;
        }

        public RRCrossingBoxData Save()
        {
            RRCrossingBoxData save = new RRCrossingBoxData();
            save.name = name;

            save.switchDepressed = switchDepressed;

            return save;
        }

        /// <summary>
        /// Writes the field rather than the property, so restoring the switch raises no
        /// stateChange.
        /// </summary>
        internal void Load(RRCrossingBoxData data)
        {
            switchDepressed = data.switchDepressed;
        }
        private bool switchDepressed;
        public bool SwitchDepressed
        {
            get
            {
                return switchDepressed;
            }
            set
            {
                switchDepressed = value;

                StateChange();
            }
        }

        public bool BuzzerAudible
        {
            // Example: with one group in alarm and the switch up this is true; depressing the
            // switch silences the buzzer while the lamp stays lit.
            get { return LampVisible && !SwitchDepressed; }
        }

        public bool LampVisible
        {
            get
            {
                bool stat = false;
                // Stops at the first group whose AlarmStatus is Alarm; groups in any other status
                // leave the lamp dark.
                foreach (KeyValuePair<int, RRCrossingInfo> kvp in CrossingInfo)
                {
                    if (kvp.Value.crossingGroup.AlarmStatus == RRCrossingGroup.RRCrossingAlarm.Alarm)
                    {
                        stat = true;
                        break;
                    }
                }
                return stat;
            }
        }

        private void StateChange()
        {
            // Nothing is raised when no handler is subscribed.
            if (stateChange != null)
            {
                stateChange(this);
            }
        }

        private void crossingGroupDefective(RRCrossingGroup crossingGroup)
        {
            StateChange();
        }
        private void crossingGroupRepaired(RRCrossingGroup crossingGroup)
        {
            StateChange();
        }
        internal void Connect()
        {
            foreach (KeyValuePair<int, RRCrossingInfo> kvp in CrossingInfo)
            {
                kvp.Value.crossingGroup.crossingDefective += new RRCrossingGroupDefective(crossingGroupDefective);
                kvp.Value.crossingGroup.crossingRepaired += new RRCrossingGroupRepaired(crossingGroupRepaired);
            }
        }

        internal void Disconnect()
        {
            foreach (KeyValuePair<int, RRCrossingInfo> kvp in CrossingInfo)
            {
                // Removing a newly built delegate works because delegates with the same target and
                // method compare equal, so this undoes the matching Connect subscription.
                kvp.Value.crossingGroup.crossingDefective -= new RRCrossingGroupDefective(crossingGroupDefective);
                kvp.Value.crossingGroup.crossingRepaired -= new RRCrossingGroupRepaired(crossingGroupRepaired);
            }
        }
    }
}
