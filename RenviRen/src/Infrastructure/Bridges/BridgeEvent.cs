/*
 * Holds one scheduled opening of a bridge group: its open and close times, its progress state, and
 * an identifier that is kept across save and load. Changes to the times or the state raise
 * onchange, so the owning schedule can pass the change on to its own listeners. Save and the data
 * constructor convert to and from SimLoadSave.BridgeEventData.
 */
using System;
using System.Diagnostics;
using RenviRen.Serialization;

namespace RenviRen.Infrastructure.Bridges
{
    [Serializable]
    [DebuggerDisplay("{BridgeGroup} {OpenTime} ==> {CloseTime}")]
    public class BridgeEvent

    {
        #region Fields

        private DateTime openTime;
        private DateTime closeTime;
        private BridgeEventState currentState;

        #endregion

        #region Properties

        public DateTime OpenTime
        {
            get { return openTime; }
            // Raises onchange on every assignment, even when the time is unchanged.
            set
            {
                openTime = value;
                if (onchange != null)
                    onchange(this);
            }
        }

        public DateTime CloseTime
        {
            get { return closeTime; }
            set
            {
                closeTime = value;
                if (onchange != null)
                    onchange(this);
            }
        }

        public string BridgeGroup { get; private set; }

        internal string ID { get; private set; }

        public BridgeEventState CurrentState
        {
            get { return currentState; }
            // Unlike the time setters, this raises onchange only when the state actually changes.
            set
            {
                if (currentState != value)
                {
                    currentState = value;
                    if (onchange != null)
                        onchange(this);
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The properties are set before any handler can subscribe, so construction raises no
        /// onchange. A new GUID string becomes the ID.
        /// </summary>
        public BridgeEvent(string BridgeGroup, DateTime OpenTime, DateTime CloseTime)
        {
            this.OpenTime = OpenTime;
            this.CloseTime = CloseTime;
            this.BridgeGroup = BridgeGroup;
            CurrentState = BridgeEventState.Default;
            ID = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Restores the saved ID instead of making a new one, so lookups by ID such as
        /// BridgeEventWithID find the same event after a reload.
        /// </summary>
        public BridgeEvent(SimLoadSave.BridgeEventData data)
        {
            ID = data.ID;
            OpenTime = data.OpenTime;
            CloseTime = data.CloseTime;
            BridgeGroup = data.BridgeGroup;
            CurrentState = data.CurrentState;
        }



        #endregion

        #region Events

        public event BridgeEventStateChange onchange;

        #endregion

        public SimLoadSave.BridgeEventData Save()
        {
            var evt = new SimLoadSave.BridgeEventData();
            evt.BridgeGroup = BridgeGroup;
            evt.CloseTime = CloseTime;
            evt.CurrentState = CurrentState;
            evt.ID = ID;
            evt.OpenTime = OpenTime;
            return evt;
        }

        public override string ToString()
        {
            return String.Format("{0}  {1} ==> {2}", BridgeGroup, OpenTime, CloseTime);
        }
    }
}
