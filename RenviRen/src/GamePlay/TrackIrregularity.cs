/*
 * Serializable record of an irregularity on one track, holding its start and end times and an
 * in-progress flag; the finalizer only drops the track reference.
 */
using System;
using RenviRen.Infrastructure;
using RenviRen.Simulation;
using RenviRen.Vehicles;

namespace RenviRen.GamePlay
{
    [Serializable]
    public class TrackIrregularity
    {
        public Track track;
        public DateTime startTime;
        public DateTime endTime;
        public bool inProgress;

        public TrackIrregularity()
        {
        }

        ~TrackIrregularity()
        {
            track = null;
        }
    }
}
