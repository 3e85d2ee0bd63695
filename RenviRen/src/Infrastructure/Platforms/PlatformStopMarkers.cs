using System.Collections.Generic;

namespace RenviRen.Infrastructure.Platforms
{
    /// <summary>
    /// A stop marker of a platform track: where trains running in Direction and no longer than
    /// MaxTrainLength stop.
    /// </summary>
    public class PlatformStopMarkerItem
    {
        public Vehicles.Direction Direction { get; private set; }

        /// <summary>
        /// The longest train the marker is for; int.MaxValue for any length.
        /// </summary>
        public int MaxTrainLength { get; private set; }

        /// <summary>
        /// Where the head of the train stops, measured from the left end of the track.
        /// </summary>
        public int stopPointFromLeft;

        /// <summary>
        /// The stop point measured from the end of the track where the train enters it, as the
        /// train's movement markers measure it.
        /// </summary>
        public int StopPoint { get; private set; }

        public PlatformStopMarkerItem(Track track, Vehicles.Direction direction, int maxTrainLength, int distFromLeft)
        {
            this.Direction = direction;
            this.MaxTrainLength = maxTrainLength;
            this.stopPointFromLeft = distFromLeft;
            this.StopPoint = direction == Vehicles.Direction.Right ? distFromLeft : track.Length - distFromLeft;
        }

        /// <summary>
        /// The train length shown beside the marker: its number, or ∞ for any length.
        /// </summary>
        public string DisplayTrainLength
        {
            get { return MaxTrainLength == int.MaxValue ? "∞" : MaxTrainLength.ToString(); }
        }
    }

    /// <summary>
    /// The stop markers of one track.
    /// </summary>
    public class PlatformStopMarkers : List<PlatformStopMarkerItem>
    {
        public void Add(Track track, Vehicles.Direction direction, int maxTrainLength, int distFromLeft)
        {
            Add(new PlatformStopMarkerItem(track, direction, maxTrainLength, distFromLeft));
        }

        /// <summary>
        /// Finds the marker for trains running in direction that fits a train of the given length
        /// most closely (the smallest maximum length not below it). False when none fits.
        /// </summary>
        public bool TryFindItem(out PlatformStopMarkerItem item, Vehicles.Direction direction, int trainLength)
        {
            item = null;
            foreach (PlatformStopMarkerItem marker in this)
            {
                if (marker.Direction == direction && marker.MaxTrainLength >= trainLength &&
                    (item == null || marker.MaxTrainLength < item.MaxTrainLength))
                {
                    item = marker;
                }
            }
            return item != null;
        }
    }
}
