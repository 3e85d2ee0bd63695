/*
 * Carries a movement order that changes the driver. On top of the shared base fields it holds a
 * driver type and a preparation time. The copy constructor carries both extra values over into a
 * new order of the same kind.
 */
using System;
using RenviRen.Drivers;

namespace RenviRen.MovementOrders
{
    [Serializable()]
    public class ChangeDriverOrder : MovementOrder
    {
        private Driver.Type driverType;
        private DateTime prepTime;

        #region Properties

        public Driver.Type DriverType
        {
            get { return driverType; }
            set { driverType = value; }
        }

        public DateTime PrepTime
        {
            get { return prepTime; }
            set { prepTime = value; }
        }

        #endregion
        #region Constructors

        public ChangeDriverOrder(int ID, string Train_ID,
            int PredecessorID, string Track, string Station,
            int DB_ID, Driver.Type DriverType, DateTime PrepTime)
            : base(Kind.ChangeDriver, Station, Track, Train_ID, 
            PredecessorID, ID, DB_ID)
        {
            this.DriverType = DriverType;
            this.PrepTime = PrepTime;
        }

        /// <summary>
        /// Used by MovementOrderList when it clones a list. The kind is fixed to ChangeDriver, not
        /// read from the source order.
        /// </summary>
        public ChangeDriverOrder(ChangeDriverOrder order)
            : base(Kind.ChangeDriver, order.Station, order.Track,
            order.Train_ID, order.PredecessorID, order.ID, order.DB_ID)
        {
            this.DriverType = order.DriverType;
            this.PrepTime = order.PrepTime;
        }

        #endregion
    }
}
