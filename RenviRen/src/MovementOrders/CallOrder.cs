/*
 * Carries a movement order of kind Call, with only the shared base fields. The second constructor
 * builds a separate object that copies those fields from an existing call order.
 */
using System;

namespace RenviRen.MovementOrders
{
    [Serializable()]
    public class CallOrder : MovementOrder
    {
        /// <summary>
        /// Track comes before Station here, but the base constructor takes Station first.
        /// </summary>
        public CallOrder(int ID, string Train_ID, int PredecessorID, string Track, string Station, int DB_ID)
            :base(Kind.Call, Station, Track, Train_ID, PredecessorID, ID, DB_ID)
        {

        }

        public CallOrder(CallOrder order)
            :base(Kind.Call, order.Station, order.Track, order.Train_ID, order.PredecessorID, order.ID, order.DB_ID)
        {
            
        }       
    }
}
