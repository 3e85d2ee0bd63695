/*
 * Defines the free shunting orders: an abstract base that adds the region and the sequence to a
 * MovementOrder, and three concrete orders built on it. Each concrete constructor fixes its own
 * Kind and hands everything else to the base, which passes it on to MovementOrder. Each copy
 * constructor chains to the full constructor with every field of the source. Because
 * MovementOrder's constructor always draws a new Guid, a copy gets a Guid of its own.
 */
using System;

namespace RenviRen.MovementOrders.FreeShunting
{
    /// <summary>
    /// An order that the train carries out by running sequence Sequence of the free shunting
    /// region FreeShuntRegion, starting from Track.
    /// </summary>
    [Serializable()]
    public abstract class FreeShuntOrder : MovementOrder
    {
        public string FreeShuntRegion { get; set; }
        public int Sequence { get; set; }

        /// <summary>
        /// Arguments arrive as ID, train, predecessor, track, station, but MovementOrder takes them
        /// as station, track, train, predecessor, ID. Track and Station are both strings, so a swap
        /// compiles silently; keep the order exactly as written.
        /// </summary>
        protected FreeShuntOrder(Kind kind, int ID, string Train_ID, int PredecessorID, string Track, string Station,
            string FreeShuntRegion, int Sequence, int DB_ID)
            : base(kind, Station, Track, Train_ID, PredecessorID, ID, DB_ID)
        {
            this.FreeShuntRegion = FreeShuntRegion;
            this.Sequence = Sequence;
        }
    }

    /// <summary>
    /// Spots the cars at EndTrack; they go on as train NewID in Direction.
    /// </summary>
    [Serializable()]
    public class SpotCarsOrder : FreeShuntOrder
    {
        public string NewID { get; set; }
        public Vehicles.Direction Direction { get; set; }
        public string EndTrack { get; set; }

        /// <summary>
        /// The direction and the end track apply to the new train NewID; nothing here checks them
        /// against the region.
        /// </summary>
        public SpotCarsOrder(int ID, string Train_ID, int PredecessorID, string Track, string Station, string FreeShuntRegion,
            int Sequence, string NewID, Vehicles.Direction Direction, string EndTrack, int DB_ID)
            : base(Kind.SpotCars, ID, Train_ID, PredecessorID, Track, Station, FreeShuntRegion, Sequence, DB_ID)
        {
            this.NewID = NewID;
            this.Direction = Direction;
            this.EndTrack = EndTrack;
        }

        /// <summary>
        /// Goes through the full constructor rather than copying fields, so it gets the same
        /// Kind.SpotCars and ordering rules as a fresh order.
        /// </summary>
        public SpotCarsOrder(SpotCarsOrder order)
            : this(order.ID, order.Train_ID, order.PredecessorID, order.Track, order.Station, order.FreeShuntRegion,
                  order.Sequence, order.NewID, order.Direction, order.EndTrack, order.DB_ID)
        {
        }
    }

    /// <summary>
    /// Spots the cars behind SplitPosition at EndTrack; they go on as train NewID.
    /// </summary>
    [Serializable()]
    public class SpotCarsSpecifyOrder : FreeShuntOrder
    {
        public int SplitPosition { get; set; }
        public string NewID { get; set; }
        public string EndTrack { get; set; }

        public SpotCarsSpecifyOrder(int ID, string Train_ID, int PredecessorID, string Track, string Station, string FreeShuntRegion,
            int Sequence, int SplitPosition, string NewID, string EndTrack, int DB_ID)
            : base(Kind.SpotCarsSpecify, ID, Train_ID, PredecessorID, Track, Station, FreeShuntRegion, Sequence, DB_ID)
        {
            this.SplitPosition = SplitPosition;
            this.NewID = NewID;
            this.EndTrack = EndTrack;
        }

        /// <summary>
        /// Copies SplitPosition with the rest, so the copy splits at the same car position as the
        /// source.
        /// </summary>
        public SpotCarsSpecifyOrder(SpotCarsSpecifyOrder order)
            : this(order.ID, order.Train_ID, order.PredecessorID, order.Track, order.Station, order.FreeShuntRegion,
                  order.Sequence, order.SplitPosition, order.NewID, order.EndTrack, order.DB_ID)
        {
        }
    }

    /// <summary>
    /// Stables the cars by the region's sequence.
    /// </summary>
    [Serializable()]
    public class StableCarsOrder : FreeShuntOrder
    {
        /// <summary>
        /// Adds no fields of its own; the region and the sequence alone describe what the order
        /// does.
        /// </summary>
        public StableCarsOrder(int ID, string Train_ID, int PredecessorID, string Track, string Station, string FreeShuntRegion,
            int Sequence, int DB_ID)
            : base(Kind.StableCars, ID, Train_ID, PredecessorID, Track, Station, FreeShuntRegion, Sequence, DB_ID)
        {
        }

        /// <summary>
        /// Like the other copies, takes every field of the source but not its Guid.
        /// </summary>
        public StableCarsOrder(StableCarsOrder order)
            : this(order.ID, order.Train_ID, order.PredecessorID, order.Track, order.Station, order.FreeShuntRegion,
                  order.Sequence, order.DB_ID)
        {
        }
    }
}
