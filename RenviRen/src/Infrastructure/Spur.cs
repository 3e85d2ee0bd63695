using RenviRen.Interlocking;

namespace RenviRen.Infrastructure
{
    /// <summary>
    /// A siding that trains enter and leave by its access track: the spawn track lies behind the
    /// access track, and the latch track, in the block section the spur connects to, in front of
    /// it. Trains leave the spur running in the spawn track's spawn direction.
    /// </summary>
    public class Spur
    {
        /// <summary>
        /// Where a train in the spur stands in asking to leave it.
        /// </summary>
        public enum State
        {
            NotExitingSpur,
            WaitingForExitPermission,
            WaitingForExitClear,
            ProceedExit,
            ExitDenied
        }

        public string Name { get; private set; }
        public string FriendlyName { get; private set; }
        public Track SpawnTrack { get; private set; }
        public Track AccessTrack { get; private set; }
        public Track LatchTrack { get; private set; }

        public Spur(string name, string friendlyName, Track spawnTrack, Track accessTrack, Track latchTrack)
        {
            this.Name = name;
            this.FriendlyName = friendlyName;
            this.SpawnTrack = spawnTrack;
            this.AccessTrack = accessTrack;
            this.LatchTrack = latchTrack;
        }

        /// <summary>
        /// The block section of the latch track, or null when it lies in none.
        /// </summary>
        public Section ConnectedSection
        {
            get { return LatchTrack.BlockSection; }
        }

        /// <summary>
        /// The first signal a train leaving the spur meets: the spawn track's, else the access
        /// track's, facing out of the spur.
        /// </summary>
        public Signal ExitSignal
        {
            get { return SpawnTrack.Signal(SpawnTrack.SpawnDirection) ?? AccessTrack.Signal(SpawnTrack.SpawnDirection); }
        }

        /// <summary>
        /// True when a train may leave into the connected block: it is clear and set neutral or
        /// in the exit direction.
        /// </summary>
        public bool BlockOK
        {
            get
            {
                Section section = ConnectedSection;
                if (section == null)
                    return true;
                return !section.IsSectionOccupied &&
                    (section.DirectionFlag == Direction.Neutral || section.DirectionFlag == SpawnTrack.SpawnDirection);
            }
        }

        /// <summary>
        /// Sets the exit signal's route when one is free.
        /// </summary>
        public void TrySetRoute()
        {
            Route route = AccessTrack.simulation.routeList.FindVCVLRoute(ExitSignal);
            if (route != null)
            {
                Interlocking.Interlocking.SetRoute(AccessTrack.simulation, route);
            }
        }

        /// <summary>
        /// Releases the connected block section from this spur.
        /// </summary>
        public void Reset()
        {
            Section section = ConnectedSection;
            if (section != null && section.ActiveSpur == this)
            {
                section.ActiveSpur = null;
            }
        }
    }
}
