/*
 * Carries a movement order that couples the train to a partner. It holds the partner ID, the ID
 * the coupled unit takes on, a direction, and two flags for calling in on departure and on delay.
 * The copy constructor copies all five values along with the base fields.
 */
using System;

namespace RenviRen.MovementOrders
{
    using Direction = RenviRen.Vehicles.Direction;

    [Serializable()]
    public class CoupleOrder : MovementOrder
    {
        private string id_Partner;
        private string newID;
        private Direction direction;
        private bool callInForDeparture, callInForDelay;

        #region Properties

        public string ID_Partner
        {
            get { return id_Partner; }
            set { id_Partner = value; }
        }

        public string NewID
        {
            get { return newID; }
            set { newID = value; }
        }

        public Direction Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        public bool CallInForDeparture
        {
            get { return callInForDeparture; }
            set { callInForDeparture = value; }
        }

        public bool CallInForDelay
        {
            get { return callInForDelay; }
            set { callInForDelay = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The parameters are in the order Station then Track, which is the reverse of CallOrder
        /// and UncoupleOrder. Callers switching between these constructors must watch the argument
        /// order.
        /// </summary>
        public CoupleOrder(int ID, string Train_ID, int PredecessorID,
            string Station, string Track, string ID_Partner, string NewID,
            Direction Direction, bool CallInForDeparture, bool CallInForDelay, int DB_ID)
            : base(Kind.Couple, Station, Track, Train_ID, PredecessorID, ID, DB_ID)
        {
            this.ID_Partner = ID_Partner;
            this.NewID = NewID;
            this.Direction = Direction;
            // The delay flag is set before the departure flag. Both are plain assignments, so the
            // order has no effect.
            this.CallInForDelay = CallInForDelay;
            this.CallInForDeparture = CallInForDeparture;
        }

        /// <summary>
        /// MovementOrderList uses this copy when it clones a list. Every field is a value or a
        /// string reference, so the copy shares no state that can change with the source.
        /// </summary>
        public CoupleOrder(CoupleOrder order)
            : base(Kind.Couple, order.Station, order.Track, order.Train_ID, order.PredecessorID, order.ID, order.DB_ID)
        {
            this.ID_Partner = order.ID_Partner;
            this.NewID = order.NewID;
            this.Direction = order.Direction;
            this.CallInForDelay = order.CallInForDelay;
            this.CallInForDeparture = order.CallInForDeparture;
        }

        #endregion
    }
}
