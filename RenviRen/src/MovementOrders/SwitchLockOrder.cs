using System;

namespace RenviRen.MovementOrders
{
    /// <summary>
    /// Sends the train into or out of the switch lock (GLock) LockID; on leaving it, a train with
    /// a NewID becomes that train.
    /// </summary>
    [Serializable()]
    public class SwitchLockOrder : MovementOrder
    {
        public enum Action
        {
            Lock,
            Unlock,
            BecomeTrain,
            Disappear,
            Stop
        }

        public string LockID { get; set; }
        public string NewID { get; set; }
        public Action OrderAction { get; set; }

        public SwitchLockOrder(int ID, string Train_ID, int PredecessorID, string Track, string Station, string LockID, string NewID, int DB_ID)
            : base(Kind.SwitchLock, Station, Track, Train_ID, PredecessorID, ID, DB_ID)
        {
            this.LockID = LockID;
            this.NewID = NewID;
        }

        public SwitchLockOrder(SwitchLockOrder order)
            : base(Kind.SwitchLock, order.Station, order.Track, order.Train_ID, order.PredecessorID, order.ID, order.DB_ID)
        {
            this.LockID = order.LockID;
            this.NewID = order.NewID;
            this.OrderAction = order.OrderAction;
        }
    }
}
