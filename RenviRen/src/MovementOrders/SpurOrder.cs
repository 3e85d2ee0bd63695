using System;

namespace RenviRen.MovementOrders
{
    /// <summary>
    /// Sends the train into the spur named Spur; the order has no station or track of its own.
    /// </summary>
    [Serializable()]
    public class SpurOrder : MovementOrder
    {
        public string Spur { get; set; }

        public SpurOrder(int ID, string Train_ID, int PredecessorID, string Spur, int DB_ID)
            : base(Kind.Spur, null, null, Train_ID, PredecessorID, ID, DB_ID)
        {
            this.Spur = Spur;
        }

        public SpurOrder(SpurOrder order)
            : base(Kind.Spur, order.Station, order.Track, order.Train_ID, order.PredecessorID, order.ID, order.DB_ID)
        {
            this.Spur = order.Spur;
        }
    }
}
