using System.Collections.Generic;
using RenviRen.Infrastructure;

namespace LocationsClass
{
    /// <summary>
    /// One column of a railway line: a station or a block post, with its tracks, platform sites,
    /// block tracks and conflicts, and its x position once the line is laid out.
    /// </summary>
    public class Location
    {
        public string Name { get; set; }
        public string Abbrev { get; set; }
        public int x { get; set; }
        public int xLeft { get; set; }
        public int xRight { get; set; }
        public int xPercentage { get; set; }
        public StationType StationType { get; set; }
        public List<Track> Tracks = new List<Track>();
        public List<StopPlace> PlatformSites = new List<StopPlace>();
        public List<BlockTrack> BlockTrack = new List<BlockTrack>();
        public List<Conflicts.Conflict> Conflicts = new List<Conflicts.Conflict>();
        public Lines.RailwayLine refToLine { get; set; }

        /// <summary>
        /// The location whose name or abbreviation is the given station, or null.
        /// </summary>
        public static Location FindMatch(List<Location> locations, string station)
        {
            return locations.Find(l => l.Name == station || l.Abbrev == station);
        }
    }

    /// <summary>
    /// A track of a location where trains stop, and the side its platform is on.
    /// </summary>
    public class StopPlace
    {
        public Track Track { get; set; }
        public PlatformSide PlatFormSide { get; set; }
    }

    /// <summary>
    /// A block track beside a location, its normal running direction and the side it lies on.
    /// </summary>
    public class BlockTrack
    {
        public Track Track { get; set; }
        public BlockNormalDirection NormalDirection { get; set; }
        public SideOfBlock SideOfLocation { get; set; }
    }
}
