/*
 * Schedules a change to a track's occupancy as a timed occurrence; Execute runs the base behaviour
 * first and then occupies or clears the track.
 */
using System;

using RenviRen.Infrastructure;

namespace RenviRen.GamePlay.FreeShunting
{
    public class TrackOccurrence : Occurrence
    {
        private Track track;
        private bool occupied;

        public Track Track
        {
            get { return track; }
            private set { track = value; }
        }
        /// <summary>
        /// Fixed at construction; true makes Execute occupy the track and false clears it.
        /// </summary>
        public bool Occupied
        {
            get { return occupied; }
            private set { occupied = value; }
        }

        public TrackOccurrence(Track track, bool occupied, int timeoffset, int randomoffset, Random random)
            : base(timeoffset, randomoffset, random)
        {
            Track = track;
            Occupied = occupied;
        }
        public TrackOccurrence(TrackOccurrence toCopy) :
            base(toCopy)
        {
            Track = toCopy.Track;
            Occupied = toCopy.Occupied;
        }

        public override void Execute()
        {
            // Runs the shared Occurrence behaviour before the track is changed.
            base.Execute();
            if (Occupied)
            {
                Track.Occupy();
            }
            else
            {
                Track.Deoccupy();
            }
        }
    }
}
