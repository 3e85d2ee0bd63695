/*
 * Holds an ordered list of path items, each a track plus a flag saying whether a train stops
 * there, along with a name, priority, GUID, database id and travel direction. A path is built new,
 * copied, reduced from a detailed routing path, or rebuilt from saved data, and Serialize writes
 * out the same fields the loading constructor reads. The search methods walk the list backwards,
 * from a given index toward item 0, looking for a free track to place a train on. The length
 * helpers walk the same way to measure or list the tracks a train of a given length would cover.
 * FindProperPlaceOnPath also claims the direction flag of the section it picks, so calling it
 * changes section state that other paths see.
 */
using System.Collections.Generic;
using Common.Collections;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Platforms;
using RenviRen.Serialization;
using RenviRen.Simulation;

namespace RenviRen.Prespawning
{
    /// <summary>
    /// Inherits List&lt;PathItem&gt;, so callers can index, add and remove items directly; the
    /// constructors create each item with this path as its owner.
    /// </summary>
    public class Path : List<PathItem>
    {
        #region Fields
        private string name;
        private uint priority;
        /// <summary>
        /// GUID kept as text; the constructors that build a path generate a new one, while the
        /// loading constructor takes the saved value.
        /// </summary>
        private string guid;
        private int db_ID;
        private Vehicles.Direction pathDirection;
        #endregion

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public uint Priority
        {
            get { return priority; }
            set { priority = value; }
        }

        public string Guid
        {
            get { return guid; }
            set { guid = value; }
        }

        public int DB_ID
        {
            get { return db_ID; }
            set { db_ID = value; }
        }

        public Vehicles.Direction PathDirection
        {
            get { return pathDirection; }
            set { pathDirection = value; }
        }

        #region Constructors
        public Path(string name, Vehicles.Direction direction, uint priority)
        {
            Name = name;
            Priority = priority;
            PathDirection = direction;
            Guid = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Copies name, priority and direction but gives the copy a new GUID and leaves DB_ID at 0;
        /// each item is rebuilt with the copy as owner and refers to the same Track objects.
        /// </summary>
        public Path(Path path)
        {
            Name = path.Name;
            Priority = path.Priority;
            PathDirection = path.PathDirection;
            Guid = System.Guid.NewGuid().ToString();
            foreach (PathItem item in path)
            {
                Add(new PathItem(this, item.track, item.platformStop));
            }
        }

        /// <summary>
        /// Keeps one item per distinct track: a track entry is a stop only if its track has a
        /// platform, and a switch entry adds its linked track, always as a stop, only when that
        /// track has a platform. The set skips tracks already added, so a track reached both
        /// directly and through a switch appears once, at its first position.
        /// </summary>
        public Path(Pathing.DetailedPath detailedPath)
        {
            PathDirection = detailedPath.PathDirection;
            Guid = System.Guid.NewGuid().ToString();
            SimpleSet<Track> addedTracks = new SimpleSet<Track>();
            foreach (Pathing.DetailedPathItem detailedItem in detailedPath)
            {
                if (detailedItem.Track != null && !addedTracks.Contains(detailedItem.Track))
                {
                    addedTracks.Add(detailedItem.Track);
                    Add(new PathItem(this, detailedItem.Track, detailedItem.Track.HasPlatform));
                }
                else if (detailedItem.Switch != null && detailedItem.Switch.LinkedTrack != null
                    && detailedItem.Switch.LinkedTrack.HasPlatform && !addedTracks.Contains(detailedItem.Switch.LinkedTrack))
                {
                    addedTracks.Add(detailedItem.Switch.LinkedTrack);
                    Add(new PathItem(this, detailedItem.Switch.LinkedTrack, true));
                }
            }
        }

        /// <summary>
        /// Each track is looked up by its description in the given simulation, so that simulation's
        /// tracks have to be in place before paths are loaded.
        /// </summary>
        public Path(SimLoadSave.PathData data, Sim simulation)
        {
            DB_ID = data.DB_ID;
            Guid = data.Guid;
            Name = data.Name;
            PathDirection = data.PathDirection;
            Priority = data.Priority;
            foreach (SimLoadSave.PathItemData itemData in data.pathItems)
            {
                Add(new PathItem(this, simulation.TrackByDescription(itemData.track), itemData.platformStop));
            }
        }
        #endregion

        /// <summary>
        /// True when any item's track equals the given track; gives the same answer as
        /// ContainsTrack.
        /// </summary>
        private bool Contains(Track track)
        {
            PathItem found = Find(p => p.track == track);
            return found != null;
        }

        /// <summary>
        /// Lets each item unload before the list is cleared, leaving an empty path with null name
        /// and GUID.
        /// </summary>
        public void Unload()
        {
            foreach (PathItem item in this)
            {
                item.Unload();
            }
            guid = null;
            name = null;
            Clear();
        }

        /// <summary>
        /// Walks backwards from startIndex to item 0 and returns the first item whose track is free
        /// and has a signal facing PathDirection, or null if none does. startIndex must be below
        /// Count; a negative startIndex returns null without checking anything.
        /// </summary>
        public PathItem FirstUnoccupied(int startIndex)
        {
            PathItem result = null;
            for (int i = startIndex; i >= 0; i--)
            {
                if (!this[i].track.Occupied && this[i].track.Signal(PathDirection) != null)
                {
                    result = this[i];
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Walks backwards from startIndex looking for a free track whose section can take a train
        /// heading in direction. The section checked is the block section for a block track, the
        /// left section (or else the right one) for a normal track, and the section ahead in the
        /// spawn direction for a spawn point. A section is accepted when its direction flag is 0 or
        /// already equals Veh2Sig(direction) and it is not full under FullBlockCheck; the accepted
        /// section's flag is then set to that direction before returning.
        /// </summary>
        public PathItem FindProperPlaceOnPath(int startIndex, Vehicles.Direction direction)
        {
            PathItem place = null;
            for (int i = startIndex; i >= 0; i--)
            {
                // Occupied tracks are passed over; they do not end the scan.
                if (this[i].track.Occupied)
                    continue;

                place = this[i];
                Track track = this[i].track;
                if (track.TrackType == Track.Type.Block)
                {
                    Section section = track.BlockSection;
                    if (section.DirectionFlag == 0 || section.DirectionFlag == Vehicles.Consist.Veh2Sig(direction))
                    {
                        if (section.FullBlockCheck && section.IsSectionOccupied)
                        {
                            place = null;
                            continue;
                        }
                        section.DirectionFlag = Vehicles.Consist.Veh2Sig(direction);
                        break;
                    }
                    // Direction conflict: drop this item and keep scanning lower indices.
                    place = null;
                }
                else if (track.TrackType == Track.Type.Normal)
                {
                    // A normal track with neither section leaves place set to this item without
                    // breaking, so the scan goes on and a lower free item may replace it; if none
                    // does, this item is returned with no section claimed.
                    if (track.sectionLeft != null)
                    {
                        Section section = track.sectionLeft;
                        if (section.DirectionFlag == 0 || section.DirectionFlag == Vehicles.Consist.Veh2Sig(direction))
                        {
                            if (section.FullBlockCheck && section.IsSectionOccupied)
                            {
                                place = null;
                                continue;
                            }
                            section.DirectionFlag = Vehicles.Consist.Veh2Sig(direction);
                            break;
                        }
                        place = null;
                    }
                    else if (track.sectionRight != null)
                    {
                        Section section = track.sectionRight;
                        if (section.DirectionFlag == 0 || section.DirectionFlag == Vehicles.Consist.Veh2Sig(direction))
                        {
                            if (section.FullBlockCheck && section.IsSectionOccupied)
                            {
                                place = null;
                                continue;
                            }
                            section.DirectionFlag = Vehicles.Consist.Veh2Sig(direction);
                            break;
                        }
                        place = null;
                    }
                }
                else
                {
                    // Any other track type ends the scan and returns this item as it stands, with
                    // no section check.
                    if (track.TrackType != Track.Type.SpawnPoint)
                        break;

                    // A spawn point with no section ahead acts like a normal track with no
                    // sections: place stays set and the scan continues.
                    Section section = track.NextSection(track.SpawnDirection);
                    if (section != null)
                    {
                        if (section.DirectionFlag == 0 || section.DirectionFlag == Vehicles.Consist.Veh2Sig(direction))
                        {
                            if (section.FullBlockCheck && section.IsSectionOccupied)
                            {
                                place = null;
                                continue;
                            }
                            section.DirectionFlag = Vehicles.Consist.Veh2Sig(direction);
                            break;
                        }
                        place = null;
                    }
                }
            }
            return place;
        }

        /// <summary>
        /// Returns the first free item, walking backwards, that has an immediate signal in
        /// PathDirection according to the network. Since place is set on every free item, when no
        /// signal is found the result is the free item with the lowest index, and null only if
        /// every track from startIndex down is occupied. No section state is changed here.
        /// </summary>
        public PathItem FindProperPlaceOnPathV2(int startIndex, Vehicles.Direction direction)
        {
            PathItem place = null;
            Vehicles.Direction pathDir = PathDirection;
            for (int i = startIndex; i >= 0; i--)
            {
                if (!this[i].track.Occupied)
                {
                    place = this[i];
                    Track track = this[i].track;
                    Signal signal = track.simulation.network.ImmediateSignal(track, Vehicles.Consist.Veh2Sig(pathDir));
                    if (signal != null)
                    {
                        place = this[i];
                        break;
                    }
                }
            }
            return place;
        }

        /// <summary>
        /// Sums track lengths from item back toward item 0 and reports whether they reach length.
        /// When item's track has a platform, the sum stops at the first item that is not a stop or
        /// lies on another platform, so only the unbroken platform stretch counts; otherwise every
        /// track down to item 0 is added. Example: stop tracks of 100 and 80 on one platform give
        /// 180, enough for 150 but not for 200. If item is not in the path, IndexOf gives -1,
        /// nothing is summed and only a length of 0 or less fits.
        /// </summary>
        internal bool FitsTrain(PathItem item, int length)
        {
            int startIndex = IndexOf(item);
            int available = 0;
            Platform platform = item.track.Platform;
            for (int i = startIndex; i >= 0; i--)
            {
                if (item.track.HasPlatform)
                {
                    if (!this[i].platformStop || !this[i].track.HasPlatform || this[i].track.Platform != platform)
                        break;
                    available += this[i].track.Length;
                }
                else
                {
                    available += this[i].track.Length;
                }
            }
            return available >= length;
        }

        /// <summary>
        /// Same walk as FitsTrain, collecting track descriptions and stopping once the covered
        /// length reaches length, so the last listed track is the one that crosses it. Example:
        /// tracks of 60, 60 and 60 with a length of 100 give the first two descriptions, covering
        /// 120. The list can cover less than length when the platform stretch or the path ends
        /// first.
        /// </summary>
        internal List<string> TracksFrom(PathItem item, int length)
        {
            List<string> tracks = new List<string>();
            Platform platform = item.track.Platform;
            int startIndex = IndexOf(item);
            int covered = 0;
            for (int i = startIndex; i >= 0; i--)
            {
                if (item.track.HasPlatform)
                {
                    if (!this[i].platformStop || !this[i].track.HasPlatform || this[i].track.Platform != platform)
                        break;
                    covered += this[i].track.Length;
                }
                else
                {
                    covered += this[i].track.Length;
                }
                tracks.Add(this[i].track.Description);
                if (covered >= length)
                    break;
            }
            return tracks;
        }

        /// <summary>
        /// Returns the length covered by the TracksFrom walk, which can exceed trainLength because
        /// the last track counts in full, or fall short when the walk runs out of tracks.
        /// </summary>
        internal int TracksFrom_Length(PathItem item, int trainLength)
        {
            Platform platform = item.track.Platform;
            int startIndex = IndexOf(item);
            int covered = 0;
            for (int i = startIndex; i >= 0; i--)
            {
                if (item.track.HasPlatform)
                {
                    if (!this[i].platformStop || !this[i].track.HasPlatform || this[i].track.Platform != platform)
                        break;
                    covered += this[i].track.Length;
                }
                else
                {
                    covered += this[i].track.Length;
                }
                if (covered >= trainLength)
                    break;
            }
            return covered;
        }

        /// <summary>
        /// Lists the tracks behind a train of trainLength whose front is at item: from the track
        /// just past its tail, back to and including the first track with a signal facing
        /// backDirection. backDirection is the opposite of the first track's spawn direction, so
        /// the path must not be empty.
        /// </summary>
        internal List<string> Behind(PathItem item, int trainLength)
        {
            List<string> tracks = new List<string>();
            Platform platform = item.track.Platform;
            Track firstTrack = this[0].track;
            Vehicles.Direction backDirection = Vehicles.Direction.Left;
            if (firstTrack.SpawnDirection == Direction.Left)
                backDirection = Vehicles.Direction.Right;

            int index = IndexOf(item);
            int covered = 0;
            PathItem tail = null;
            for (int i = index; i >= 0; i--)
            {
                if (item.track.HasPlatform)
                {
                    if (!this[i].platformStop || !this[i].track.HasPlatform || this[i].track.Platform != platform)
                        break;
                    covered += this[i].track.Length;
                }
                else
                {
                    covered += this[i].track.Length;
                }
                if (covered >= trainLength)
                {
                    tail = this[i];
                    break;
                }
            }

            // If the train never fits, tail stays null and the list comes back empty.
            if (tail != null)
                index = IndexOf(tail) - 1;
            else
                index = -1;

            // A tail track that already has a backward signal also yields an empty list.
            if (tail != null && tail.track.Signal(backDirection) != null)
                index = -1;

            // Example: a tail at index 5 starts the walk at 4; if index 2 is the first with a
            // backward signal, tracks 4, 3 and 2 are returned. With no such signal the walk runs
            // to item 0.
            for (int i = index; i >= 0; i--)
            {
                if (this[i].track.Signal(backDirection) != null)
                {
                    tracks.Add(this[i].track.Description);
                    break;
                }
                tracks.Add(this[i].track.Description);
            }
            return tracks;
        }

        internal bool ContainsTrack(Track track)
        {
            bool found = false;
            foreach (PathItem item in this)
            {
                if (item.track == track)
                {
                    found = true;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Each item writes its own data; the scalar fields follow the item list.
        /// </summary>
        public SimLoadSave.PathData Serialize()
        {
            SimLoadSave.PathData data = new SimLoadSave.PathData();
            data.pathItems = new List<SimLoadSave.PathItemData>();
            foreach (PathItem item in this)
            {
                data.pathItems.Add(item.Serialize());
            }
            data.DB_ID = DB_ID;
            data.Guid = Guid;
            data.Name = Name;
            data.PathDirection = PathDirection;
            data.Priority = Priority;
            return data;
        }

        /// <summary>
        /// Lists descriptions in path order, item 0 first, whereas TracksFrom and Behind list from
        /// higher indices downward.
        /// </summary>
        internal List<string> ToStringArray()
        {
            List<string> tracks = new List<string>();
            foreach (PathItem item in this)
            {
                tracks.Add(item.track.Description);
            }
            return tracks;
        }
    }
}
