/*
 * Expands a high-level Path into a flat list of DetailedPathItem entries (tracks, signals, switch
 * settings, end and via buttons) by searching the route network between each pair of consecutive
 * path tracks. The search walks the network as encoded strings, branching at facing switches, and
 * records each route that reaches the target track under a SHA-256 hash of its items. Candidate
 * routes are turned into DetailedPathItem lists and scored, and the best one for each pair is
 * appended. Finished detailed paths and per-pair candidate sets are memoised in caches on the Sim,
 * so the same path or track pair is only searched once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RenviRen.Simulation;
using RenviRen.Prespawning;
using System.Security.Cryptography;
using RenviRen.Interlocking.RouteSearching;
using RenviRen.Infrastructure;
using RenviRen.Vehicles;
using RenviRen.UI.Buttons;
using Common.Helpers;

namespace RenviRen.Pathing
{
    /// <summary>
    /// The detailed path is itself the list of items, built once in the constructor; every other
    /// member serves that build or the network search.
    /// </summary>
    public class DetailedPath : List<DetailedPathItem>
    {
        private Sim simulation;
        private Path highLevelPath;
        /// <summary>
        /// Follows the high-level path's direction, so it reflects whatever Path was passed to the
        /// constructor.
        /// </summary>
        public Vehicles.Direction PathDirection
        {
            get
            {
                return highLevelPath.PathDirection;
            }
        }

        /// <summary>
        /// Counts calls to RecursiveNextDefinedFinishForPath during one GeneratePaths call; it is
        /// reset there and caps the search at 50000 calls.
        /// </summary>
        private int RecurseCount = 0;
        private bool visiGroupVisited;
        private int breakcounter;

        /// <summary>
        /// Consulted as a second source of candidate sets in GenerateDetailed when the simulation's
        /// ProtoPathsCached has no entry for a track pair.
        /// </summary>
        public static Dictionary<string, Dictionary<string, List<string>>> pathCacheForOutput = new Dictionary<string, Dictionary<string, List<string>>>();
        /// <summary>
        /// On a cache hit the items are copied from the cached path; otherwise they are generated
        /// and this instance is registered under the hash of the high-level path, so later paths
        /// with the same items copy from it.
        /// </summary>
        public DetailedPath(Path path, Sim simulation)
        {
            this.simulation = simulation;

            highLevelPath = path;
            string hash = "";
            // The hash is produced even on a miss, and it becomes the cache key for the newly
            // generated path.
            if (!TryGetCachedDetailedPath(path, out hash))
            {
                GenerateDetailed(path);
                simulation.DetailedPathsCached.Add(hash, this);
            }
        }

        /// <summary>
        /// Copies each cached item with the DetailedPathItem copy constructor, so this list owns
        /// its own item objects while the referenced tracks, switches and signals stay shared.
        /// </summary>
        private bool TryGetCachedDetailedPath(Path path, out string hash)
        {
            bool success = false;
            hash = ComputeHash(path.ToStringArray());
            if (simulation.DetailedPathsCached.ContainsKey(hash))
            {
                success = true;
                foreach (DetailedPathItem e in simulation.DetailedPathsCached[hash])
                {
                    this.Add(new DetailedPathItem(e));
                }
            }
            return success;
        }

        /// <summary>
        /// For each consecutive pair of high-level items, a path of n items gives n-1 pairs; the
        /// best candidate route for each pair is appended in order, so the list reads from the
        /// first track to the last. An exception ends the loop, and segments already appended are
        /// kept.
        /// </summary>
        private void GenerateDetailed(Path path)
        {
            try
            {
                for (int i = 0; i < path.Count - 1; ++i)
                {
                    PathItem f = path[i];
                    PathItem t = path[i + 1];
                    List<List<DetailedPathItem>> foundPaths = new List<List<DetailedPathItem>>();

                    // The cache key is the from-track description followed directly by the
                    // to-track description.
                    string key = f.track.Description + t.track.Description;

                    Dictionary<string, List<string>> foundPathsDict = null;
                    if (simulation.ProtoPathsCached.ContainsKey(key))
                    {
                        foundPathsDict = simulation.ProtoPathsCached[key];
                    }
                    else if (pathCacheForOutput.ContainsKey(key))
                    {
                        foundPathsDict = pathCacheForOutput[key];
                    }
                    else
                    {
                        // A freshly searched candidate set is stored in ProtoPathsCached, so the
                        // next path that crosses the same pair reuses it.
                        foundPathsDict = GeneratePaths(f.track.Description, t.track.Description, Consist.Veh2Sig(highLevelPath.PathDirection));
                        simulation.ProtoPathsCached.Add(key, foundPathsDict);
                    }

                    // Each candidate is a list of encoded route strings keyed by its hash;
                    // ConvertToSegment resolves them to simulation objects.
                    foreach (var foundPath in foundPathsDict)
                    {
                        List<string> routes = foundPath.Value;
                        List<DetailedPathItem> oneFoundPath = ConvertToSegment(routes);
                        foundPaths.Add(oneFoundPath);
                    }

                    List<DetailedPathItem> bestPath = FindBestDetailedPath(foundPaths, Consist.Veh2Sig(highLevelPath.PathDirection));
                    // When a pair yields no candidates, nothing is added for it and the next pair
                    // is processed.
                    if (bestPath != null)
                    {
                        AddRange(bestPath);
                    }
                    

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Scans the candidates in order, and a candidate replaces the current best if it has a
        /// higher priority, or is shorter, or has fewer switches than the current best. Example: A
        /// (priority 0, 5 items, 2 switches) is taken first; then B (priority -3, 4 items, 3
        /// switches) replaces it because 4 &lt; 5. An empty list returns null.
        /// </summary>
        internal static List<DetailedPathItem> FindBestDetailedPath(List<List<DetailedPathItem>> paths, Direction dir)
        {
            List<DetailedPathItem> bestPath = null;
            int bestPrio = Int32.MinValue;
            int bestLength = Int32.MaxValue;
            int bestSwitchCount = Int32.MaxValue;
            foreach (List<DetailedPathItem> path in paths)
            {
                int thisPrio = ComputePrio(path, dir);
                int thisSwitchCount = CountSwitchesInPath(path);
                int thisLength = path.Count;
                // bestSwitchCount is updated with the other best values, so the switch test
                // compares against the switch count of the current best path.
                if (thisPrio > bestPrio || (thisLength < bestLength || thisSwitchCount < bestSwitchCount))
                {
                    bestPrio = thisPrio;
                    bestLength = thisLength;
                    bestSwitchCount = thisSwitchCount;
                    bestPath = path;
                }
            }

            return bestPath;

        }

        /// <summary>
        /// Counts the items that carry a switch setting; tracks, signals and buttons do not count.
        /// </summary>
        private static int CountSwitchesInPath(List<DetailedPathItem> path)
        {
            int ret = 0;
            foreach (DetailedPathItem i in path)
            {
                if (i.Switch != null)
                {
                    ++ret;
                }
            }
            return ret;
        }

        /// <summary>
        /// Sums Switch.GetPriority for every switch item at its chosen position in the given
        /// direction; a path with no switches scores 0.
        /// </summary>
        private static int ComputePrio(List<DetailedPathItem> path, Direction dir)
        {
            int ret = 0;
            foreach (DetailedPathItem i in path)
            {
                if (i.Switch != null)
                {
                    ret = ret + i.Switch.GetPriority(dir, i.SwitchPosition);
                }
            }
            return ret;
        }

        /// <summary>
        /// Turns one route found by the network search into detailed items. Entries whose object
        /// cannot be found are skipped rather than failing the route. Signals and end buttons are
        /// kept only when they suit the path's direction.
        /// </summary>
        private List<DetailedPathItem> ConvertToSegment(List<string> foundPath)
        {
            // S stands for signal, has dir, T for track, W for Switch. N or R for Switch Position.
            /*
             N represents a Normal branch. Normal means that the switch is set to divert trains onto the normal (major) track
             R represents a Reverse branch. Reverse means that the switch is set to divert trains onto the reverse (minor) track
             E represents an endbutton
             */

            List<DetailedPathItem> ret = new List<DetailedPathItem>();

            try
            {
                for (int i = 0; i < foundPath.Count; ++i)
                {
                    string each = foundPath[i];
                    // now for the next link
                    string prevLink = "";
                    // The following entry is needed because a track followed by a signal carries
                    // that signal on the same item.
                    if (i < foundPath.Count - 1)
                    {
                        prevLink = foundPath[i + 1];
                    }

                    DetailedPathItem detailed = new DetailedPathItem();
                    // The first character selects the kind of entry, and the rest of the string
                    // names the object.
                    string LinkCode = each.Substring(0, 1);

                    switch (LinkCode)
                    {
                        case "R":
                            // Switch entries are a position letter followed by the network ID,
                            // which itself begins with W, so "NW12" resolves the switch named
                            // "12".
                            Switch switchR = simulation.SwitchByName(each.Substring(2));
                            if (switchR == null)
                            {
                                continue;
                            }
                            detailed.Switch = switchR;
                            detailed.SwitchPosition = Switch.State.Reverse;
                            ret.Add(detailed);
                            break;
                        case "N":
                            Switch switchN = simulation.SwitchByName(each.Substring(2));
                            if (switchN == null)
                            {
                                continue;
                            }
                            detailed.Switch = switchN;
                            detailed.SwitchPosition = Switch.State.Normal;
                            ret.Add(detailed);
                            break;
                        case "T":
                            // Track entries are "T" plus the track description, e.g. "T5" looks up
                            // track "5".
                            Track track = simulation.TrackByDescription(each.Substring(1));
                            if (track == null)
                            {
                                continue;
                            }
                            detailed.Track = track;
                            // A signal only attaches to the track when its direction matches the
                            // path's direction after conversion with Veh2Sig.
                            if (prevLink != string.Empty && prevLink.StartsWith("S"))
                            {
                                Signal s = simulation.SignalByName(prevLink.Substring(1));
                                if (s != null && s.SignalDirection == Consist.Veh2Sig(highLevelPath.PathDirection))
                                {
                                    detailed.Signal = s;
                                }
                            }
                            ret.Add(detailed);
                            break;
                        case "S":
                            Signal s1 = simulation.SignalByName(each.Substring(1));
                            // A stand-alone signal entry is kept only when its direction matches
                            // the path's direction; otherwise it is dropped.
                            if (s1 == null || s1.SignalDirection != Consist.Veh2Sig(highLevelPath.PathDirection))
                            {
                                continue;
                            }
                            detailed.Signal = s1;
                            ret.Add(detailed);
                            break;
                        case "E":
                            // The name after "E" is looked up first as a whole.
                            string rndi = each.Substring(1);
                            EndButton eb = simulation.EndButtonByName(rndi);
                            if (eb == null)
                            {
                                // An unknown name containing '_' is treated as a via button named
                                // by the part before the first '_'. The item is added whenever
                                // there are at least two parts, even if that lookup returns null.
                                string[] parts = rndi.Split(new char[]{'_'});
                                if (parts.Length > 1)
                                {
                                    detailed.ViaButton = simulation.EndButtonByName(parts[0]);
                                    ret.Add(detailed);
                                }
                                continue;
                            }
                            // Via buttons are kept whatever their direction.
                            if (eb.IsViaButton)
                            {
                                detailed.ViaButton = eb;
                                ret.Add(detailed);
                                continue;
                            }
                            // An ordinary end button is kept only when it faces against the
                            // direction of travel: a Right button on a Left path, or a Left button
                            // on a Right path. Otherwise the entry is dropped.
                            if ((eb.direction == EndButton.Direction.Right
                                    && highLevelPath.PathDirection == Vehicles.Direction.Left)
                                || (eb.direction == EndButton.Direction.Left
                                    && highLevelPath.PathDirection == Vehicles.Direction.Right))
                            {
                                detailed.EndButton = eb;
                                ret.Add(detailed);
                            }
                            continue;

                        default:
                            break;

                    }

                }
            }
            catch
            {

            }
            return ret;
        }

        // For each canonical segment, compute detailed segment
        // Create a list of detailed segments that map the path -- OR, if it exists in our cache, then use it. In other words "memoize" the algorithm for speed.
        // Concatenate the detailed canonical segments.

        private void Log(string text)
        {
        }

        /// <summary>
        /// Returns null when the ID is not in the route network.
        /// </summary>
        public RouteNetworkItem Get(string p)
        {
            RouteNetworkItem rni = null;
            simulation.routeList.network.networkItems.TryGetValue(p, out rni);
            return rni;
        }

        /// <summary>
        /// Returns the neighbour ID on the side of travel, or an empty string when the item is
        /// unknown or has no neighbour there. The empty string is what stops the walk in
        /// RecursiveNextDefinedFinishForPath.
        /// </summary>
        internal string Next(string ID, Direction direction)
        {
            string nextID = string.Empty;
            RouteNetworkItem rni = Get(ID);
            if (rni != null)
            {
                if (direction == Direction.Left)
                {
                    if (rni.NeL != null)
                    {
                        nextID = rni.NeL;
                    }
                }
                else if (direction == Direction.Right)
                {
                    if (rni.NeR != null)
                    {
                        nextID = rni.NeR;
                    }
                }
            }
            return nextID;
        }

        /// <summary>
        /// Like Next, but picks between the normal and reverse neighbour on the side of travel. It
        /// returns an empty string for "DERAIL", for items that are not switch items, or when that
        /// branch is missing.
        /// </summary>
        internal string SwitchNext(string ID, Direction direction, Switch.State position)
        {
            string nextID = string.Empty;
            if (ID == "DERAIL")
            {
                return nextID;
            }
            RouteNetworkSwitchItem rni = Get(ID) as RouteNetworkSwitchItem;
            if (rni != null)
            {
                if (direction == Direction.Left)
                {
                    if (position == Switch.State.Normal)
                    {
                        if (rni.NeLN != null)
                        {
                            nextID = rni.NeLN;
                        }
                    }
                    else
                    {
                        if (rni.NeLR != null)
                        {
                            nextID = rni.NeLR;
                        }
                    }
                }
                else if (direction == Direction.Right)
                {
                    if (position == Switch.State.Normal)
                    {
                        if (rni.NeRN != null)
                        {
                            nextID = rni.NeRN;
                        }
                    }
                    else
                    {
                        if (rni.NeRR != null)
                        {
                            nextID = rni.NeRR;
                        }
                    }
                }
            }
            return nextID;
        }

        /// <summary>
        /// Reports a crossing unless one side of the switch has the same normal and reverse
        /// neighbour. An ID that is missing or not a switch item also reports true.
        /// </summary>
        internal bool IsCrossing(string switchID)
        {
            bool isCrossing = true;

            RouteNetworkSwitchItem rni = Get(switchID) as RouteNetworkSwitchItem;
            if (rni != null)
            {
                if (rni.NeLN == rni.NeLR)
                {
                    isCrossing = false;
                }
                else if (rni.NeRN == rni.NeRR)
                {
                    isCrossing = false;
                }
            }

            return isCrossing;
        }

        /// <summary>
        /// Infers which branch was used by checking which neighbour, on the side the train comes
        /// from, equals the previous item. Example: travelling Right from "T4" where the switch's
        /// NeLR is "T4" gives 'R'. No match gives '-'.
        /// </summary>
        internal char GetSwitchPosition(string from, string to, Direction direction)
        {
            char ret = '-';
            RouteNetworkSwitchItem rni = Get(to) as RouteNetworkSwitchItem;
            if (rni != null)
            {
                if (direction == Direction.Right)
                {
                    if (rni.NeLN != null && from == rni.NeLN)
                    {
                        ret = 'N';
                    }
                    else if(rni.NeLR != null && from == rni.NeLR)
                    {
                        ret = 'R';
                    }
                }
                else if (direction == Direction.Left)
                {
                    if (rni.NeRN != null && from == rni.NeRN)
                    {
                        ret = 'N';
                    }
                    else if (rni.NeRR != null && from == rni.NeRR)
                    {
                        ret = 'R';
                    }
                }
            }
            if (ret == '-')
            {
                Log("Unable to find position for switch from " + from + " to " + to + "!");
            }
            return ret;
        }

        /// <summary>
        /// A switch counts as facing in this direction only when both branches ahead exist and
        /// differ, and both branches behind lead to the same item; in that case the train has a
        /// choice to make.
        /// </summary>
        internal bool IsFacing(string switchID, Direction direction)
        {
            bool facing = true;

            string N = SwitchNext(switchID, direction, Switch.State.Normal);
            string R = SwitchNext(switchID, direction, Switch.State.Reverse);
            string nN = SwitchNext(switchID, Consist.Opposite(direction), Switch.State.Normal);
            string nR = SwitchNext(switchID, Consist.Opposite(direction), Switch.State.Reverse);

            if (N == string.Empty)
            {
                facing = false;
                Log("Switch " + switchID + " has no next normal!");
            }
            if (R == string.Empty)
            {
                facing = false;
                Log("Switch " + switchID + " has no next reverse!");
            }
            if (N == R)
            {
                facing = false;
            }
            if (facing)
            {
                if (nN != nR)
                {
                    facing = false;
                }
            }

            return facing;
        }

        /// <summary>
        /// Searches the route network from track `from` to track `to` and returns every distinct
        /// route found, keyed by hash. It returns an empty dictionary when the start track is not
        /// in the network.
        /// </summary>
        public Dictionary<string, List<string>> GeneratePaths(string from, string to, Direction Direction)
        {
            Dictionary<string, List<string>> routeList = new Dictionary<string, List<string>>();
            // Track IDs in the route network are the description with a "T" prefix.
            string start = "T" + from;
            RouteNetworkItem fromItem = Get(start);
            if (fromItem != null)
            {
                List<string> routeItems = new List<string>();
                Direction direction = Direction;
                RecurseCount = 0;

                // The target's visibility group bounds the search: once a branch has entered that
                // group and then leaves it, the branch is abandoned.
                VisibilityGroup toGroup = null;
                Track toTrack = simulation.TrackByDescription(to);
                if (toTrack != null)
                {
                    toGroup = toTrack.VisibilityGroup;
                }
                to = "T" + to;
                
                // The status string from the search is not used here; only the routes recorded in
                // routeList are.
                RecursiveNextDefinedFinishForPath(start, routeItems, direction, routeList, "", to, toGroup, false);
            }
            else
            {
                Log("No data for from track '" + from + "'!");
            }
            return routeList;
        }

        /// <summary>
        /// Walks forward from `current`, appending encoded entries to routeItems. At each facing
        /// switch it follows the normal branch in this loop and recurses into the reverse branch
        /// with a copy of the list, so each list is extended by only one walk. It returns
        /// accumulated error text from this walk and its recursive branches.
        /// </summary>
        internal string RecursiveNextDefinedFinishForPath(string current, List<string> routeItems, Direction dir,
            Dictionary<string, List<string>> routeList, string lastValue, string to, VisibilityGroup toGroup, bool visiBoundaryFound)
        {
            string ret = "";
            RecurseCount = RecurseCount + 1;
            // Caps the total number of branches explored in one search across all recursion
            // levels.
            if (RecurseCount > 50000)
            {
                ret = "Recursion count hit the limit! Data error is likely.";
                return ret;
            }
            try
            {
                // Each branch inherits whether its parent had already entered the target's
                // visibility group.
                bool visiGroupVisited = visiBoundaryFound;
                string lastItemName = lastValue;
                string nextSwitchPart = current;
                int left = 0;
                // Caps the number of steps within one branch at 1000.
                while (nextSwitchPart != string.Empty)
                {
                    left++;
                    if (left > 1000)
                    {
                        ret = "Loop counter was very large!";
                        break;
                    }
                    // These markers end a branch without recording a route.
                    if (nextSwitchPart == "DESPAWN" || nextSwitchPart == "DERAIL" || nextSwitchPart == "BUFFER")
                    {
                        breakcounter++;
                        if (breakcounter > 1)
                        {
                            break;
                        }
                        break;
                    }

                    string firstChar = nextSwitchPart.Substring(0, 1);
                    switch (firstChar)
                    {
                        case "W":
                            string switchID = nextSwitchPart;

                            // Both branches are explored; the reverse branch starts from this
                            // switch's reverse exit and gets this switch as its previous item.
                            if (IsFacing(switchID, dir))
                            {
                                string noname1;

                                nextSwitchPart = SwitchNext(nextSwitchPart, dir, Switch.State.Normal);
                                lastItemName = switchID;

                                // The copy is taken before either letter is added, so one list
                                // ends in "N"+ID and the other in "R"+ID.
                                List<string> reverseRouteItems = new List<string>(routeItems);
                                routeItems.Add("N" + switchID);
                                reverseRouteItems.Add("R" + switchID);

                                noname1 =
                                    RecursiveNextDefinedFinishForPath(
                                        SwitchNext(switchID, dir, Switch.State.Reverse), reverseRouteItems, dir, routeList,
                                    lastItemName, to, toGroup, visiGroupVisited)
                                    ;
                                ret = ret + noname1;
                            }
                            else if (IsCrossing(switchID))
                            {
                                // At a crossing the branch used is inferred from the previous
                                // item, and the walk continues along that same branch.
                                char crossingPosition = GetSwitchPosition(lastItemName, switchID, dir);
                                if (crossingPosition == 'N')
                                {
                                    nextSwitchPart = SwitchNext(nextSwitchPart, dir, Switch.State.Normal);
                                }
                                else
                                {
                                    nextSwitchPart = SwitchNext(nextSwitchPart, dir, Switch.State.Reverse);
                                }
                                lastItemName = switchID;
                                routeItems.Add(crossingPosition + switchID);
                            }
                            else
                            {
                                // At a trailing switch the position comes from the branch the
                                // train arrives on, and the walk continues through the normal
                                // exit.
                                char trailingPosition = GetSwitchPosition(lastItemName, switchID, dir);
                                nextSwitchPart = SwitchNext(nextSwitchPart, dir, Switch.State.Normal);
                                lastItemName = switchID;
                                routeItems.Add(trailingPosition + switchID);
                            }
                            break;
                        case "S":
                            RouteNetworkItem rnj = Get(nextSwitchPart);
                            if (rnj == null)
                            {
                                ret = "Signal " + nextSwitchPart + " not yet defined!";
                                return ret;
                            }

                            lastItemName = nextSwitchPart;
                            // A signal is recorded only once the list holds at least two entries.
                            // The start track is entry one, so a signal met straight after it is
                            // left out: ["T1"] skips it, while ["T1","NW3"] keeps it.
                            if (routeItems.Count > 1)
                            {
                                routeItems.Add(nextSwitchPart);
                            }
                            nextSwitchPart = Next(nextSwitchPart, dir);
                            break;
                        case "E":
                            RouteNetworkItem rndi = Get(nextSwitchPart);
                            if (rndi == null)
                            {
                                ret = "Endbutton " + nextSwitchPart + " not yet defined!";
                                return ret;
                            }
                            lastItemName = nextSwitchPart;
                            routeItems.Add(nextSwitchPart);
                            nextSwitchPart = Next(nextSwitchPart, dir);
                            break;
                        // Every track is recorded before it is checked against the target.
                        case "T":
                            lastItemName = nextSwitchPart;
                            routeItems.Add(nextSwitchPart);
                            if (to == lastItemName)
                            {
                                // This is how we set up the route list
                                string hash = ComputeHash(routeItems);
                                // Routes with the same items hash the same, so a duplicate is
                                // stored once.
                                if (!routeList.ContainsKey(hash))
                                {
                                    routeList.Add(hash, routeItems);
                                }
                                nextSwitchPart = string.Empty;
                            }
                            else
                            {
                                Track visiBoundaryTrack = null;
                                if (simulation.network.Exists(lastItemName))
                                {
                                    visiBoundaryTrack = Get(lastItemName).SimObject as Track;
                                    // Reaching the target's group marks the branch; a later track
                                    // outside the group then ends it.
                                    if (toGroup == visiBoundaryTrack.VisibilityGroup)
                                    {
                                        visiGroupVisited = true;
                                        nextSwitchPart = Next(nextSwitchPart, dir);
                                    }
                                    else
                                    {
                                        if (visiGroupVisited == true)
                                        {
                                            nextSwitchPart = string.Empty;
                                        }
                                        else
                                        {
                                            nextSwitchPart = Next(nextSwitchPart, dir);
                                        }
                                    }
                                }
                                else
                                {
                                    // A track ID that is not in the network is resolved by
                                    // description, and the walk jumps to the track's switch only
                                    // when it has exactly one.
                                    visiBoundaryTrack = simulation.TrackByDescription(lastItemName.Substring(1));
                                    if (visiBoundaryTrack != null)
                                    {
                                        if (visiBoundaryTrack.switches != null && visiBoundaryTrack.switches.Count == 1)
                                        {
                                            nextSwitchPart = "W" + visiBoundaryTrack.switches[0].Description;
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }

        

        /// <summary>
        /// Created on first use and then reused for every hash computed by this instance.
        /// </summary>
        private SHA256Managed hasher;

        private SHA256 Hasher
        {
            get
            {
                if (hasher == null)
                {
                    hasher = new SHA256Managed();
                }
                return hasher;
            }
        }

        /// <summary>
        /// Hashes the ASCII bytes of all items joined with no separator, then encodes the digest
        /// with Base32.ToBase32String, giving the string keys used by both caches.
        /// </summary>
        private string ComputeHash(List<string> routeItems)
        {
            return Base32.ToBase32String(Hasher.ComputeHash(ToBytes(routeItems)));
        }

        /// <summary>
        /// Characters outside ASCII are encoded by Encoding.ASCII, not kept as they are.
        /// </summary>
        private byte[] ToBytes(List<string> strings)
        {
            List<byte> ret = new List<byte>();

            foreach (string all in strings)
            {
                ret.AddRange(Encoding.ASCII.GetBytes(all));
            }
            return ret.ToArray();
        }
    }
}
