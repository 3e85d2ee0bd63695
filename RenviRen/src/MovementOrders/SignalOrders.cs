/*
 * Holds orders tied to signals and stopping, plus renumbering. SignalOrder is the shared base that
 * forwards a caller-chosen kind to MovementOrder. PullUpOrder adds a signal name, StopShortOrder
 * adds a distance, and StopAheadOrder adds nothing. RenumberOrder derives directly from
 * MovementOrder and holds a new ID and an update flag. Each copy constructor copies the base
 * fields and the subclass field into a new object.
 */
using System;

namespace RenviRen.MovementOrders
{
    [Serializable()]
    public class SignalOrder : MovementOrder
    {
        #region Constructors

        /// <summary>
        /// Unlike the other order types, the kind is a parameter here. This lets each subclass pass
        /// its own kind while sharing this constructor.
        /// </summary>
        public SignalOrder(int ID, string train_ID, string track, string station, int PredecessorID, int DB_ID, Kind kind)
            : base(kind, station, track, train_ID, PredecessorID, ID, DB_ID)
        {
            // Assigns the train ID again after the base constructor has already received it.
            this.Train_ID = train_ID;
        }

        public override string ToString()
        {
            string output = "SignalOrder";
            return output;
        }

        #endregion
    }

    [Serializable()]
    public class PullUpOrder : SignalOrder
    {
        public string Signal
        {
            get;
            set;
        }

        public PullUpOrder(int ID, string train_ID, string track, string station, int PredecessorID, string Signal, int DB_ID)
            : base(ID, train_ID, track, station, PredecessorID, DB_ID, Kind.PullUp)
        {
            this.Signal = Signal;
        }

        /// <summary>
        /// Passes the source order's MovementKind through instead of a literal, so the copy keeps
        /// whatever kind the original carried.
        /// </summary>
        public PullUpOrder(PullUpOrder order)
            : base(order.ID, order.Train_ID, order.Track, order.Station, order.PredecessorID, order.DB_ID, order.MovementKind)
        {
            this.Signal = order.Signal;
        }
    }

    [Serializable()]
    public class RenumberOrder : MovementOrder
    {
        #region Properties

        private string renumberID;
        private bool tnvUpdate;

        public string RenumberID
        {
            get { return renumberID; }
            set { renumberID = value; }
        }

        public bool TNVUpdate
        {
            get { return tnvUpdate; }
            set { tnvUpdate = value; }
        }

        #endregion

        #region Constructors

        public RenumberOrder(int ID, string Train_ID, 
            int PredecessorID, string RenumberID, string RenumberTrack, 
            string RenumberStation, bool TNVUpdate, int DB_ID)
            : base(Kind.Renumber, RenumberStation, RenumberTrack,
            Train_ID, PredecessorID, ID, DB_ID)
        {
            this.RenumberID = RenumberID;
            this.TNVUpdate = TNVUpdate;
        }

        public RenumberOrder(RenumberOrder order)
            : base(Kind.Renumber, order.Station, order.Track,
            order.Train_ID, order.PredecessorID, order.ID, order.DB_ID)
        {
            this.RenumberID = order.RenumberID;
            this.TNVUpdate = order.TNVUpdate;
        }

        #endregion

        public override string ToString()
        {
            // Shows the track, or the station when the track is null.
            string ret = base.ToString() + " {Renumber to: " + RenumberID + " @ " + (Track ?? Station) + "}";
            return ret;
        }
    }

    [Serializable()]
    public class StopAheadOrder : SignalOrder
    {
        public StopAheadOrder(int ID, string train_ID, string track, string station, int PredecessorID, int DB_ID)
            : base(ID, train_ID, track, station, PredecessorID, DB_ID, Kind.StopAhead)
        {
        }

        public StopAheadOrder(StopAheadOrder order)
            : base(order.ID, order.Train_ID, order.Track, order.Station, order.PredecessorID, order.DB_ID, order.MovementKind)
        {
        }
    }

    [Serializable()]
    public class StopShortOrder : SignalOrder
    {
        #region Eigenschaften

        private int distance;

        public int Distance
        {
            get { return distance; }
            set { distance = value; }
        }

        #endregion

        #region Konstruktoren

        /// <summary>
        /// Distance sits between track and station in the parameter list, not at the end.
        /// </summary>
        public StopShortOrder(int ID, string train_ID, string track, int distance, string station, int PredecessorID, int DB_ID)
            : base(ID, train_ID, track, station, PredecessorID, DB_ID, Kind.StopShort)
        {
            this.Distance = distance;
        }

        /// <summary>
        /// Copies Distance after the base fields. Without this line the copy would keep the default
        /// 0.
        /// </summary>
        public StopShortOrder(StopShortOrder order)
            : base(order.ID, order.Train_ID, order.Track, order.Station, order.PredecessorID, order.DB_ID, order.MovementKind)
        {
            Distance = order.Distance;
        }

        #endregion
    }
}
