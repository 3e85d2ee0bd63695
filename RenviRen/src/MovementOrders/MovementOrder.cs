using System;

namespace RenviRen.MovementOrders
{
    /// <summary>
    /// One order of a train's chain of movement orders: what to do (MovementKind), where (Station
    /// and Track) and its place in the chain (ID and PredecessorID, -1 for the first order).
    /// </summary>
    [Serializable()]
    public abstract class MovementOrder
    {
        /// <summary>
        /// The kinds of order; the number of a kind is its MovementType in the timetable
        /// database.
        /// </summary>
        public enum Kind
        {
            Couple,
            Renumber,
            Turnaround,
            Uncouple,
            Call,
            ChangeDriver,
            SpotCars,
            SpotCarsSpecify,
            StableCars,
            PullUp,
            StopShort,
            StopAhead,
            SwitchLock,
            Spur,
            TimeTableAssignment,
            ChangePassengers,
            Target
        }

        /// <summary>
        /// The simulation that is loading the orders; set only while the timetable's orders are
        /// read.
        /// </summary>
        [NonSerialized()]
        private static Simulation.Sim simulation;

        public static Simulation.Sim Simulation
        {
            get { return simulation; }
            set { simulation = value; }
        }

        public Kind MovementKind { get; private set; }
        public string Station { get; set; }
        public string Track { get; set; }
        public string Train_ID { get; set; }
        public int PredecessorID { get; set; }
        public int ID { get; set; }
        public int DB_ID { get; set; }
        public bool UserCreated { get; set; }

        /// <summary>
        /// Identifies this order across saving and loading (movement markers refer to it).
        /// </summary>
        public string Guid { get; private set; }

        protected MovementOrder(Kind kind, string Station, string Track, string Train_ID, int PredecessorID, int ID, int DB_ID)
        {
            this.MovementKind = kind;
            this.Station = Station;
            this.Track = Track;
            this.Train_ID = Train_ID;
            this.PredecessorID = PredecessorID;
            this.ID = ID;
            this.DB_ID = DB_ID;
            this.Guid = System.Guid.NewGuid().ToString();
        }

        public override string ToString()
        {
            return MovementKind + " #" + ID + " (" + Train_ID + ", after #" + PredecessorID + ")";
        }
    }
}
