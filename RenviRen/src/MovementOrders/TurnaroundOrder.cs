/*
 * Carries a movement order of kind Turnaround at a given track and station. It also exposes four
 * boolean flags that can be set: move to end, wait for a suitable place to stop, stacked
 * turnaround, and driver created. ToString appends the track, or the station when the track is
 * null.
 */
using System;

namespace RenviRen.MovementOrders
{
    [Serializable()]
    public class TurnaroundOrder : MovementOrder
    {
        #region Properties

        private bool moveToEnd;

        private bool stackTurnAround;
        private bool driverCreated;

        public bool MoveToEnd
        {
            get { return moveToEnd; }
            set { moveToEnd = value; }
        }

        public bool WaitForSuitablePlaceToStop { get; set; }



        public bool StackTurnAround
        {
            get { return stackTurnAround; }
            set { stackTurnAround = value; }
        }

        public bool DriverCreated
        {
            get { return driverCreated; }
            set { driverCreated = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// PredecessorID comes before Train_ID here, which differs from the other order
        /// constructors. The four flags are not parameters and start false.
        /// </summary>
        public TurnaroundOrder(int ID, int PredecessorID, string Train_ID, string TurnAroundTrack, string TurnAroundStation, int DB_ID)
            : base(Kind.Turnaround, TurnAroundStation, TurnAroundTrack, Train_ID, PredecessorID, ID, DB_ID)
        {
        }

        public TurnaroundOrder(TurnaroundOrder order)
            : base(Kind.Turnaround, order.Station, order.Track, order.Train_ID, order.PredecessorID, order.ID, order.DB_ID)
        {

        }

        #endregion

        public override string ToString()
        {
            // Falls back to the station name only when the track is null.
            return base.ToString() + " {Turnaround @ " + (Track ?? Station) + "}";
        }
    }
}
