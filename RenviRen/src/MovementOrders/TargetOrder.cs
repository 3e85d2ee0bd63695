using System;
using System.Collections.Generic;
using RenviRen.Infrastructure;

namespace RenviRen.MovementOrders
{
    /// <summary>
    /// Moves the train to one of its target tracks (by description), in their order.
    /// </summary>
    [Serializable()]
    public class TargetOrder : MovementOrder
    {
        public List<string> TargetTracks { get; private set; }

        public TargetOrder(int ID, string Train_ID, int PredecessorID, string Track, string Station, int DB_ID)
            : base(Kind.Target, Station, Track, Train_ID, PredecessorID, ID, DB_ID)
        {
            this.TargetTracks = new List<string>();
        }

        public TargetOrder(TargetOrder order)
            : base(Kind.Target, order.Station, order.Track, order.Train_ID, order.PredecessorID, order.ID, order.DB_ID)
        {
            this.TargetTracks = new List<string>(order.TargetTracks);
        }

        /// <summary>
        /// The first target track that is a track of the stack, or null when none is.
        /// </summary>
        public Track GetFirstTarget(NetworkStack stack)
        {
            foreach (string description in TargetTracks)
            {
                Track track = stack.simulation.TrackByDescription(description);
                if (track != null && stack.ContainsStackTrack(track))
                    return track;
            }
            return null;
        }
    }
}
