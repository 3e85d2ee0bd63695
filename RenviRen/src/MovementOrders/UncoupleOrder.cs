/*
 * Carries a movement order that splits a train into a left and a right part. For each part it
 * holds an ID, a direction, a timeout and a call-in flag, and it adds an index for where the split
 * is made. The long constructor takes these values in pairs. The copy constructor copies all nine
 * values into a new order of kind Uncouple.
 */
using System;

namespace RenviRen.MovementOrders
{
    using Direction = RenviRen.Vehicles.Direction;

    [Serializable()]
    public class UncoupleOrder : MovementOrder
    {
        private string leftID;
        private string rightID;
        /// <summary>
        /// Stored as given. Nothing here checks its range against the length of the train.
        /// </summary>
        private int uncoupleIndex;
        private int timeoutLeft;
        private int timeoutRight;
        private Direction directionLeft, directionRight;
        private bool leftCallsIn, rightCallsIn;

        #region Properties

        public string LeftID
        {
            get { return leftID; }
            set { leftID = value; }
        }

        public string RightID
        {
            get { return rightID; }
            set { rightID = value; }
        }

        public int UncoupleIndex
        {
            get { return uncoupleIndex; }
            set { uncoupleIndex = value; }
        }

        public int TimeoutLeft
        {
            get { return timeoutLeft; }
            set { timeoutLeft = value; }
        }

        public int TimeoutRight
        {
            get { return timeoutRight; }
            set { timeoutRight = value; }
        }

        public Direction DirectionLeft
        {
            get { return directionLeft; }
            set { directionLeft = value; }
        }

        public Direction DirectionRight
        {
            get { return directionRight; }
            set { directionRight = value; }
        }

        public bool LeftCallsIn
        {
            get { return leftCallsIn; }
            set { leftCallsIn = value; }
        }

        public bool RightCallsIn
        {
            get { return rightCallsIn; }
            set { rightCallsIn = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The parameters are named LeftTimeout and RightTimeout, but they are stored in
        /// TimeoutLeft and TimeoutRight. Track comes before Station here, while the base takes
        /// Station first.
        /// </summary>
        public UncoupleOrder(int ID, string Train_ID, int PredecessorID,
            string Track, string Station, string LeftID, string RightID,
            int UncoupleIndex, Direction DirectionLeft, Direction DirectionRight,
            int LeftTimeout, int RightTimeout, bool LeftCallsIn, bool RightCallsIn, int DB_ID)
            : base(Kind.Uncouple, Station, Track, Train_ID, PredecessorID, ID, DB_ID)
        {
            this.LeftID = LeftID;
            this.RightID = RightID;
            this.UncoupleIndex = UncoupleIndex;
            this.DirectionLeft = DirectionLeft;
            this.DirectionRight = DirectionRight;
            this.TimeoutLeft = LeftTimeout;
            this.TimeoutRight = RightTimeout;
            this.LeftCallsIn = LeftCallsIn;
            this.RightCallsIn = RightCallsIn;
        }

        /// <summary>
        /// MovementOrderList uses this when it clones a list. The left and right values are copied
        /// pair by pair, so the copy keeps the same split as the source.
        /// </summary>
        public UncoupleOrder(UncoupleOrder order)
            : base(Kind.Uncouple, order.Station, order.Track, order.Train_ID, order.PredecessorID, order.ID, order.DB_ID)
        {
            this.LeftID = order.LeftID;
            this.RightID = order.RightID;
            this.UncoupleIndex = order.UncoupleIndex;
            this.DirectionLeft = order.DirectionLeft;
            this.DirectionRight = order.DirectionRight;
            this.TimeoutLeft = order.TimeoutLeft;
            this.TimeoutRight = order.TimeoutRight;
            this.LeftCallsIn = order.LeftCallsIn;
            this.RightCallsIn = order.RightCallsIn;
        }
        #endregion
    }

}
