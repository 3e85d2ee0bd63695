/*
 * Gives the simulation a set of lookup, query and helper methods over its tracks, stations,
 * signals, trains, crossings and free-shunting regions. Most methods scan the shared collections
 * (tracks, StationTracks, consistList, crossingGroups, visibilityGroups) on each call rather than
 * keeping indexes. One exception is TrackByFriendly, which fills a cache on first use. Spawn-point
 * tracks, recognised by a "SPAWN" description prefix or the SpawnPoint type, are the boundary
 * tracks used to pick alternatives and to find trains heading in. Other methods build sound
 * positions and random future times, show end-of-game windows, raise written-order events through
 * the ig and ih delegates, and pack train data into a multiplayer packet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.Drawing;

using RenviRen.UI;
using RenviRen.Infrastructure;
using RenviRen.Vehicles;

using RenviRen.GamePlay;
using RenviRen.GamePlay.WrittenOrders;

using RenviRen.UI.TileDrawing.Controls;

using RenviRen.Interlocking;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

using RenviRen.Infrastructure.Platforms;
using RenviRen.TimeTable;
using RenviRen.GamePlay.AnnounceSystems;

using RenviRen.Gameplay.PunchCards;

using Common.Helpers;
using Common.Wrappers;
using RenviRen.Infrastructure.Crossings;
using RenviRen.GamePlay.FreeShunting;
using RenviRen.UI.HengeloComm;

using RenviRen.UI.HengeloComm_Gray;
using Common.Network.Packets.FromClient;
using Common.Multiplayer.MPTypes;
using RenviRen.MovementOrders;
using System.Drawing.Printing;
using SDImage = System.Drawing.Image;


namespace RenviRen.Simulation {
    public partial class Sim {

        #region Free Shunt
        /// <summary>
        /// Collects, across all free-shunting regions, the sequences whose action matches and whose
        /// Track string equals the track's Description. Each match is wrapped with its region,
        /// sequence number and the current language. Returns an empty list when nothing matches.
        /// </summary>
        public List<FreeShuntingRegion.SequenceInfo> FreeShuntSequences(SequenceType action, Track track)
        {
            List <FreeShuntingRegion.SequenceInfo> ret = new List<FreeShuntingRegion.SequenceInfo>();
            foreach (FreeShuntingRegion region in FreeShuntRegions)
            {
                foreach (Sequence sequence in region.Sequences)
                {
                    if (sequence.SequenceAction == action && sequence.Track == track.Description)
                    {
                        ret.Add(new FreeShuntingRegion.SequenceInfo(region, sequence.Number, Loc.Language));
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the first region whose Name matches, or null when none does.
        /// </summary>
        public FreeShuntingRegion GetFreeShuntingRegionByName(string name)
        {
            return this.FreeShuntRegions.Find(r => r.Name == name);
        }

        /// <summary>
        /// Same match rule as FreeShuntSequences, but stops at the first hit instead of building a
        /// list.
        /// </summary>
        public bool HasSequencesFor(Track t, SequenceType action)
        {
            foreach (FreeShuntingRegion frg in this.FreeShuntRegions)
            {
                foreach (Sequence s in frg.Sequences)
                {
                    if (action == s.SequenceAction && s.Track == t.Description)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// A null or empty station, or one missing from StationTracks, gives false. Otherwise it is
        /// true as soon as any track of the station has a matching sequence.
        /// </summary>
        public bool HasSequencesFor(string station, SequenceType action)
        {
            bool ret = false;
            if (!string.IsNullOrEmpty(station) && StationTracks.ContainsKey(station))
            {
                foreach (Track t in StationTracks[station])
                {
                    if (HasSequencesFor(t, action))
                    {
                        ret = true;
                        break;
                    }
                }
            }
            return ret;
        }
        #endregion

        public Track TrackByFriendly(string friendly)
        {
            // The first lookup scans the track list and caches the result, including a null for a
            // name with no track, so later calls for that name return the cached value without
            // scanning.
            if (!trackFriendlyNameCache.ContainsKey(friendly))
            {
                trackFriendlyNameCache.Add(friendly, this.tracks.Find(t => t.FriendlyName == friendly));
            }
            return trackFriendlyNameCache[friendly];
        }
        /// <summary>
        /// Only the three activated aspects are tracked, and a signal already in the list is not
        /// added twice, so the list holds each signal at most once.
        /// </summary>
        internal void AddToActiveSignals(Signal signal)
        {
            // great, but the turn-up and turn-down signals belong here too
            if (
                signal.SignalAspect == Signal.VisualAspect.Activated ||
                signal.SignalAspect == Signal.VisualAspect.TurnedUpActivated ||
                signal.SignalAspect == Signal.VisualAspect.TurnedDownActivated)
            {
                if (!this.activeSignals.Contains(signal))
                {
                    this.activeSignals.Add(signal);
                }
            }
        }

        public void RemoveFromActiveSignals(Signal signal)
        {
            if (this.activeSignals.Contains(signal))
            {
                this.activeSignals.Remove(signal);
            }
        }

        /// <summary>
        /// Searches every track's flank list for the first flank whose ToString() equals str. The
        /// inner break only leaves the flank loop, so the f != null check is what stops the outer
        /// loop. Returns null when no flank matches.
        /// </summary>
        public static Flank FlankWithString(string str, Dictionary<Track, List<Flank>> flankData)
        {
            Flank f = null;
            foreach (KeyValuePair<Track, List<Flank>> trackFlank in flankData)
            {
                foreach (Flank flank in trackFlank.Value)
                {
                    if (str == flank.ToString())
                    {
                        f = flank;
                        break;
                    }
                }
                if (f != null)
                {
                    break;
                }
            }
            return f;
        }

        /// <summary>
        /// Forwards a track's occupation change to the trackOccupationChanged subscribers, if there
        /// are any.
        /// </summary>
        private void track_onOccupationChange(Track track)
        {
            if (trackOccupationChanged != null)
            {
                trackOccupationChanged(track);
            }
        }

        /// <summary>
        /// Reports a moved train through onConsistSpeedChange.
        /// </summary>
        internal void TrainMoved(Consist train)
        {
            if (onConsistSpeedChange != null)
            {
                onConsistSpeedChange(train);
            }
        }

        /// <summary>
        /// True when some unoccupied SPAWN track gives the same NeighbourName result as the given
        /// track. The given track itself counts if it is free.
        /// </summary>
        internal bool AlternativeExists(Track track)
        {
            bool ret = false;
            foreach (Track t in this.tracks)
            {
                if (t.Description.StartsWith("SPAWN") && NeighbourName(t.Description) == NeighbourName(track.Description) && !t.Occupied)
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns a new array, so callers cannot alter the station's list through it. An unknown
        /// station gives an empty array rather than null.
        /// </summary>
        public Track[] GetTrackForStation(string station)
        {
            if (this.StationTracks.ContainsKey(station))
            {
                return this.StationTracks[station].ToArray();
            }
            return new Track[] { };
        }

        public bool IsMemberOfStation(string station, Track track)
        {
            bool ret = false;
            if (this.StationTracks.ContainsKey(station) && this.StationTracks[station].Contains(track))
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// True if any track in the queue belongs to the station. The loop keeps going after a hit,
        /// so the result is the same whatever the queue order.
        /// </summary>
        public bool IsMemberOfStation(string station, ConsistQueue queue)
        {
            bool ret = false;
            foreach (Track t in queue.ToArray())
            {
                if (this.StationTracks.ContainsKey(station) && this.StationTracks[station].Contains(t))
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the key of the first station list that holds the track, or an empty string when
        /// the track is in no station. The empty string doubles as the "not found yet" test for the
        /// outer loop.
        /// </summary>
        public string StationOfTrack(Track track)
        {
            string station = "";
            foreach (KeyValuePair<string, List<Track>> pair in this.StationTracks)
            {
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    if (pair.Value[i] == track)
                    {
                        station = pair.Key;
                        break;
                    }
                }
                if (station.Length > 0) { break; }
            }
            return station;
        }

        internal List<Track> GetPossibleWrongLineTracks(RenviRen.Vehicles.Direction direction)
        {
            // The vehicle direction is inverted into the infrastructure Direction enum: Right
            // becomes Left, and every other value becomes Right. Only wrong-line spawn points
            // whose SpawnDirection equals that inverted value are returned.
            RenviRen.Direction dir = RenviRen.Direction.Right;
            if (direction == RenviRen.Vehicles.Direction.Right)
            {
                dir = RenviRen.Direction.Left;
            }
            List<Track> l = new List<Track>();
            foreach (Track t in this.tracks)
            {
                if (t.IsWrongLine && t.TrackType == Track.Type.SpawnPoint)
                {
                    if (dir == t.SpawnDirection)
                    {
                        l.Add(t);
                    }
                }
            }
            return l;
        }

        internal List<Track> NeighbourTracks(string neighbour)
        {
            // The pattern is the upper-cased neighbour between "SPAWN_" and a trailing underscore;
            // for example, neighbour "abc" matches descriptions starting with "SPAWN_ABC_". Only
            // SpawnPoint tracks are checked.
            string searchstr = "SPAWN_" + neighbour.ToUpper();
            List<Track> tl = new List<Track>();
            foreach (Track t in this.tracks)
            {
                if 
                (
                   t.TrackType == Track.Type.SpawnPoint
                   &&
                   t.Description.StartsWith(searchstr + "_")
                )
                {
                    tl.Add(t);
                }
            }
            return tl;
        }

        /// <summary>
        /// The exclude list belongs to the caller and may be cleared here. RunAltCheck counts
        /// matching free tracks that were skipped because they are excluded. If that count equals
        /// the list size, the list is emptied and the search runs again. Example: exclude holds two
        /// free matching tracks, and no other free match comes before them. The count reaches 2,
        /// the list is cleared, and the second pass can accept one of them.
        /// </summary>
        internal bool AlternativeExists(Track track, List<Track> exclude)
        {
            bool ret = false;
            int excludeCount = 0;
            this.RunAltCheck(track, exclude, ref excludeCount, ref ret);
            // if every track has been excluded, start over
            if (excludeCount == exclude.Count && exclude.Count > 0)
            {
                exclude.Clear();
                this.RunAltCheck(track, exclude, ref excludeCount, ref ret);
            }
            return ret;
        }

        /// <summary>
        /// Shares its match rule with AlternativeExists. It sets found on the first free matching
        /// track not in exclude and stops there; excluded matches only raise excludeCount.
        /// </summary>
        private void RunAltCheck(Track track, List<Track> exclude, ref int excludeCount, ref bool found)
        {
            foreach (Track t in this.tracks)
            {
                if 
                (
                    t.Description.StartsWith("SPAWN") 
                    && 
                    NeighbourName(t.Description) == NeighbourName(track.Description) 
                    && !t.Occupied
                )
                {
                    if (!exclude.Contains(t))
                    {
                        found = true;
                        break;
                    }
                    else
                    {
                        excludeCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first unoccupied SPAWN track for the same neighbour, which may be the given
        /// track itself, or null when none is free.
        /// </summary>
        internal Track Alternative(Track track)
        {
            Track ret = null;
            foreach (Track t in this.tracks)
            {
                if (t.Description.StartsWith("SPAWN") && NeighbourName(t.Description) == NeighbourName(track.Description) && !t.Occupied)
                {
                    ret = t;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Occupancy is not checked here. The first SPAWN track for the same neighbour that is
        /// neither the given track nor in the list is chosen, and with an empty list only the given
        /// track is skipped. When nothing qualifies, the given track itself is returned, so the
        /// result is never null for a non-null track.
        /// </summary>
        internal Track Alternative(Track track, List<Track> list)
        {
            Track ret = null;
            foreach (Track t in this.tracks)
            {
                if (t.Description.StartsWith("SPAWN") && NeighbourName(t.Description) == NeighbourName(track.Description))
                {
                    if (list.Count == 0)
                    {
                        // skip regular
                        if (track == t)
                        {
                            continue;
                        }
                        ret = t;
                        break;
                    }
                    else
                    {
                        if (!list.Contains(t) && track != t)
                        {
                            ret = t;
                            break;
                        }
                    }
                }
            }
            if (ret == null)
            {
                ret = track;
            }
            return ret;
        }

        /// <summary>
        /// Picks tracks at random until a SpawnPoint is hit, giving up after POORVISIBILITYMAXAT100
        /// draws. It can therefore return null even when spawn points exist.
        /// </summary>
        internal Track GetRandomBoundaryTrack(Random rand)
        {
            Track t = null;
            int count = 0;
            do
            {
                Track sweetie = this.tracks[rand.Next(0, this.tracks.Count)];
                if (sweetie.TrackType == Track.Type.SpawnPoint)
                {
                    t = sweetie;
                }
                count++;
                if (count >= POORVISIBILITYMAXAT100)
                {
                    break;
                }
            } while (t == null);
            return t;
        }

        /// <summary>
        /// True when any delayed delegate targets this switch object, compared by reference.
        /// </summary>
        internal bool ContainsDelayedSwitch(Switch p)
        {
            bool ret = false;
            for (int i = 0; i < this.delayedDelegates.Count; i++)
            {
                if (p == this.delayedDelegates[i].obj)
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Removes every delayed entry for the switch. The index only advances when nothing was
        /// removed, because RemoveAt shifts the next entry into position i.
        /// </summary>
        internal void RemoveDelayedSwitch(Switch p)
        {
            int i = 0;
            while (i < this.delayedDelegates.Count)
            {
                if (p == this.delayedDelegates[i].obj)
                {
                    this.delayedDelegates.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// A block-section track uses its block section's short description. For a spawn point, the
        /// left signal's description is taken first, then the right one's. An adjacent section's
        /// short description, right before left, then replaces it when either exists. Interior
        /// tracks use NearestSignal, and any other non-block track gives an empty string.
        /// </summary>
        internal string TranslateTrackToPhone(Track Site)
        {
            string res = "";
            if (Site.IsBlockSection)
            {
                res = Site.BlockSection.ShortDescription;
            }
            else
            {
                if (Site.TrackType == Track.Type.SpawnPoint)
                {
                    if (Site.LeftSignal != null)
                    {
                        res = Site.LeftSignal.Description;
                    }
                    else if (Site.RightSignal != null)
                    {
                        res = Site.RightSignal.Description;
                    }
                }
                if (Site.TrackType == Track.Type.Interior)
                {
                    res = Site.NearestSignal;
                }
                if (Site.TrackType == Track.Type.SpawnPoint)
                {
                    if (Site.sectionRight != null)
                    {
                        res = Site.sectionRight.ShortDescription;
                    }
                    else if (Site.sectionLeft != null)
                    {
                        res = Site.sectionLeft.ShortDescription;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Finds the train by Guid and returns null when none matches.
        /// </summary>
        internal Consist ConsistWithUniqueID(string guid)
        {
            Consist c = null;
            foreach (Consist train in this.consistList.ToArray())
            {
                if (guid == train.Guid)
                {
                    c = train;
                    break;
                }
            }
            return c;
        }

        /// <summary>
        /// Pauses the clock and records the title, button and message on SevereEnd, enabling it. No
        /// window is shown from here.
        /// </summary>
        internal void EndSevere(string title, string button, string message)
        {
            this.timer.Pause();
            this.SevereEnd.Enabled = true;
            this.SevereEnd.button = button;
            this.SevereEnd.title = title;
            this.SevereEnd.message = message;
        }

        /// <summary>
        /// Shows a modal warning while the clock is paused, and restarts the clock only after the
        /// window closes. The window is centred on the screen that holds the panel, or the tile
        /// panel when there is no panel. For example, a 1920-wide screen and a 400-wide window give
        /// a left offset of 760.
        /// </summary>
        internal void EndWarning(string title, string button, string message)
        {
            this.timer.Pause();
            Common.MajorFeedback.FeedbackWindow fb = new Common.MajorFeedback.FeedbackWindow(title, button, message, Common.MajorFeedback.FeedbackType.Warning);
            fb.TopMost = true;
            fb.StartPosition = FormStartPosition.Manual;
            Screen screen = null;
            if (panel != null)
            {
                screen = Screen.FromControl(this.panel);
            }
            else
            {
                screen = Screen.FromControl(this.tilePanel);
            }
            fb.Left = screen.Bounds.Left + ((screen.Bounds.Width - fb.Width) / 2);
            fb.Top = screen.Bounds.Top + ((screen.Bounds.Height - fb.Height) / 2);
            fb.ShowDialog();
            this.timer.Start();
        }

        /// <summary>
        /// Selects stopped trains that have a driver and whose front track (On.Last) is a spawn
        /// point. Their exit must be the given neighbour or not yet set (empty string).
        /// </summary>
        internal List<Consist> GetPossibleWrongLineTrains(string neighbour)
        {
            List<Consist> ret = new List<Consist>();
            IDictionaryEnumerator enu = this.consistList.Consists.GetEnumerator();
            enu.Reset();
            while (enu.MoveNext())
            {
                Consist c = (Consist)enu.Value;
                if (c.Speed == 0 && c.On.Last.TrackType == Track.Type.SpawnPoint && c.HasDriver)
                {
                    if (c.ExitFullName == neighbour || c.ExitFullName == "")
                    {
                        ret.Add(c);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns a new list holding every spur, so changes to the result leave the simulation's
        /// own collection alone.
        /// </summary>
        public List<Spur> GetRegularSpurs()
        {
            List<Spur> spurs = new List<Spur>();
            foreach (Spur s in this.spurs)
            {
                spurs.Add(s);
            }
            return spurs;
        }

        /// <summary>
        /// The key path Misc / SwitchReset / On or Off selects the image in miscTree that is drawn
        /// at the location.
        /// </summary>
        internal void DrawSignalReset(bool value, Point Location)
        {
            object[] objs = new object[] { "Misc", "SwitchReset", value ? "On" : "Off" };
            Draw(objs, Location, this.miscTree);
        }

        /// <summary>
        /// The trip sound is not restarted while it is already playing. The close and open sounds
        /// below play on every call.
        /// </summary>
        internal void CatenaryTrip()
        {
            if (!soundManager.IsPlaying("CatenarySwitchTrip"))
            {
                soundManager.Play("CatenarySwitchTrip");
            }
        }

        internal void CatenaryClose()
        {
            soundManager.Play("CatenarySwitchClose");
        }

        internal void CatenaryOpen()
        {
            soundManager.Play("CatenarySwitchOpen");
        }

        /// <summary>
        /// Maps a digit to a scroll fraction. 1 goes to the start and 0 to the end, and 2 to 9 rise
        /// in steps of 0.1 from 0.15 to 0.85. Any other value scrolls to 0. Nothing happens when
        /// there is no panel.
        /// </summary>
        private void ScrollPanelToPosition(int pos)
        {
            if (panel == null)
            {
                return;
            }
            double val = 0;
            switch (pos)
            {
                case 1: val = 0; break;
                case 2: val = 0.15; break;
                case 3: val = 0.25; break;
                case 4: val = 0.35; break;
                case 5: val = 0.45; break;
                case 6: val = 0.55; break;
                case 7: val = 0.65; break;
                case 8: val = 0.75; break;
                case 9: val = 0.85; break;
                case 0: val = 1; break;
            }
            this.panel.DoScroll(val);
        }

        /// <summary>
        /// Unlike ScrollPanelToPosition there is no null check, so a panel must exist.
        /// </summary>
        public void ScrollPanel(int value)
        {
            this.panel.DoScrollPixel(value);
        }

        /// <summary>
        /// Returns the smallest visibility among all groups, or double.MaxValue when there are no
        /// groups.
        /// </summary>
        public double LowestVisibility()
        {
            double d = double.MaxValue;
            foreach (VisibilityGroup vg in this.visibilityGroups)
            {
                if (vg.Visibility < d)
                {
                    d = vg.Visibility;
                }
            }
            return d;
        }

        public bool ShortCutsEnabled
        {
            get
            {
                return this.shortCutsEnabled;
            }
        }

        public void EnableShortCuts()
        {
            this.shortCutsEnabled = true;
        }

        public void DisableShortCuts()
        {
            this.shortCutsEnabled = false;
        }

        /// <summary>
        /// The availability roll is cached on the helper until ValidUntil passes. It is then
        /// re-rolled by comparing a random value below POORVISIBILITYMAXAT100 with
        /// ChanceOfAvailability, and kept for another 600 to 2399 seconds of simulated time.
        /// </summary>
        internal bool DetermineAvailability(StackHelper helper)
        {
            if (helper.ValidUntil < timer.Now)
            {
                helper.randomlyAvailable = this.RandomProvider.Next(POORVISIBILITYMAXAT100) < helper.ChanceOfAvailability; 
                helper.ValidUntil = timer.Now.AddSeconds(this.RandomProvider.Next(600, 2400));
            }
            return helper.randomlyAvailable;
        }

        /// <summary>
        /// Volume falls linearly with distance from the signal box; for example, 1500 gives 50.
        /// Balance maps the signal's X from -10000 at the left edge to +10000 at the right edge.
        /// The division is integer: with a width of 2000 and X = 500, it gives 20000*500/2000 -
        /// 10000 = -5000. Without a panel, balance stays 0.
        /// </summary>
        public SoundLocation SignalSoundLocation(Signal signal)
        {
            double vol = ((3000 - signal.DistanceFromSignalBox) / 3000.0) * 100;
            double bal = 0;
            if (panel != null)
            {
                bal = (20000 * signal.Location.X / this.panel.canvas.Image.Width) - 10000;
            }
            return new SoundLocation(vol, bal);
        }

        /// <summary>
        /// Balance comes from a line through (0, -10000) and (1, 10000), evaluated at the point's
        /// fraction of the canvas width. Values between -2500 and 2500 are snapped to 0 so that
        /// near-centre sounds play evenly. Volume is always 0 here.
        /// </summary>
        public SoundLocation SoundLocation(Point p)
        {
            double vol = 0;
            Common.Helpers.Linearity line = new Common.Helpers.Linearity(new PointF(0, -10000), new PointF(1, 10000));
            double bal = 0;
            if (panel != null)
            {
                double perc = (double)p.X / panel.canvas.Image.Width;
                bal = line.Value(perc);
                if (bal > -2500 && bal < 2500)
                {
                    bal = 0;
                }
            }
            return new SoundLocation(vol, bal);
        }

        /// <summary>
        /// Walks from the spawn track through the next section in the given direction, collecting
        /// trains on occupied tracks. The walk stops after the first track that is not a block
        /// section, and that track is still included. Nothing is collected if the spawn direction
        /// has no next section. The list is reversed, so the train found farthest along the walk
        /// comes first and the spawn track's train comes last.
        /// </summary>
        internal List<Consist> TrainsHeadedForDispatcher(Track spawnTrack, RenviRen.Vehicles.Direction direction)
        {
            List<Consist> train = new List<Consist>();
            Section section = spawnTrack.NextSection(spawnTrack.SpawnDirection);
            if (section != null)
            {
                if (spawnTrack.Occupied)
                {
                    Consist c = this.consistList.GetTrainOnTrack(spawnTrack);
                    if (c != null)
                    {
                        train.Add(c);
                    }
                }
                Track lastTrack = spawnTrack;
                while (section.NextTrack(lastTrack, direction) != null)
                {
                    lastTrack = section.NextTrack(lastTrack, direction);
                    if (lastTrack.Occupied)
                    {
                        Consist c = this.consistList.GetTrainOnTrack(lastTrack);
                        if (c != null)
                        {
                            train.Add(c);
                        }
                    }
                    if (!lastTrack.IsBlockSection)
                    {
                        break;
                    }
                }
            }
            train.Reverse();
            return train;
        }

        public bool IsHitPoint(Point location)
        {
            return this.hitpoints.IsHitPoint(location);
        }

        /// <summary>
        /// Plays the announcement file mapped to the id. An unknown id, or no mapping at all, stays
        /// silent.
        /// </summary>
        public void PlatformAnnounce(string id)
        {
            if (platformAnnouncementPaths != null)
            {                
                if (this.platformAnnouncementPaths.ContainsKey(id))
                {
                    PlatformAnnouncer.Play(platformAnnouncementPaths[id]);
                }
            }
        }

        /// <summary>
        /// Returns the first train whose ID matches, or null.
        /// </summary>
        internal Consist GetTrainWithID(string trainID)
        {
            Consist ret = null;
            IEnumerator e = this.consistList.GetEnumerator();
            while (e.MoveNext())
            {
                if (((Consist)e.Current).ID == trainID)
                {
                    ret = (Consist)e.Current;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Same drawing path as DrawSignalReset, using the Misc / Power key.
        /// </summary>
        internal void DrawPowerLight(bool value, Point location)
        {
            object[] objs = new object[] { "Misc", "Power", value ? "On" : "Off" };
            Draw(objs, location, this.miscTree);
        }


        /// <summary>
        /// Gathers the schedule's cards for every platform of the system. It returns an empty list
        /// when the system or the schedule is null.
        /// </summary>
        public IEnumerable<PunchCard> GeneratePunchCards(PlatformAnnounceSystem system)
        {
            List<PunchCard> cards = new List<PunchCard>();
            if (system != null && this.schedule != null)
            {
                foreach (Platform p in system.GetPlatforms())
                {                    
                    cards.AddRange(this.schedule.GetCardsFor(p, system));
                }
            }
            return cards;
        }

        /// <summary>
        /// A crossing group belongs to a station when either of its two areas equals the station
        /// name. Each match is paired with its mile post text.
        /// </summary>
        public List<RRCrossingWrittenOrder.RRCGroupWO> CrossingGroupsByStation(string station)
        {
            List<RRCrossingWrittenOrder.RRCGroupWO> groups = new List<RRCrossingWrittenOrder.RRCGroupWO>();
            foreach (RRCrossingGroup group in this.crossingGroups)
            {
                if (group.AreaL == station || group.AreaR == station)
                {
                    groups.Add(new RRCrossingWrittenOrder.RRCGroupWO(group, this.CrossingMilePost(group)));
                }
            }
            return groups;
        }
        /// <summary>
        /// Drops the first two characters of a description longer than three and trims the rest;
        /// for example, "AB 12.3" gives "12.3". Shorter or null descriptions give an empty string.
        /// </summary>
        private string CrossingMilePost(RRCrossingGroup group)
        {
            string oly = "";
            if (group.Description != null && group.Description.Length > 3)
            {
                oly = group.Description.Substring(2).Trim();
            }
            return oly;
        }

        #region Recently resolved Writtenorders
        /// <summary>
        /// The list is created on first access, so callers never see null.
        /// </summary>
        public List<RRCrossingWrittenOrder> RecentRRCrossingWOrders
        {
            get
            {
                if (this.recentRRCrossingWOrders == null)
                {
                    this.recentRRCrossingWOrders = new List<RRCrossingWrittenOrder>();
                }
                return this.recentRRCrossingWOrders;
            }
        }
        #endregion

        #region WrittenOrders
        /// <summary>
        /// Scans every crossing box and keeps the last matching entry's type, upper-cased and
        /// trimmed, because there is no break. Returns an empty string when the group appears in no
        /// box.
        /// </summary>
        public string CrossingGroupType(RRCrossingGroup group)
        {
            string ret = "";
            foreach (RRCrossingBox b in this.crossingBoxes)
            {
                foreach (KeyValuePair<int, RRCrossingBox.RRCrossingInfo> v in b.CrossingInfo)
                {
                    if (v.Value.crossingGroup == group)
                    {
                        ret = v.Value.type.ToUpperInvariant().Trim();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Subscribers are stored in ig, which TriggerCrossingWO invokes.
        /// </summary>
        public event WrittenOrderCrossing onWrittenOrderCrossing
        {
            add
            {
                ig += value;
            }
            remove
            {
                ig -= value;
            }
        }
        /// <summary>
        /// Subscribers are stored in ih, which TriggerRedSignalWO invokes.
        /// </summary>
        public event WrittenOrderPassRedSignal onWrittenOrderPassRedSignal
        {
            add
            {
                ih += value;
            }
            remove
            {
                ih -= value;
            }
        }
        #endregion

        #region VisibilityGroup
        /// <summary>
        /// Returns null when there are no groups or no group has that ID.
        /// </summary>
        internal VisibilityGroup VisibilityGroupByName(string name)
        {
            VisibilityGroup ret = null;
            if (this.visibilityGroups != null)
            {
                ret = this.visibilityGroups.Find(vg => vg.ID == name);                
            }
            return ret;
        }

        /// <summary>
        /// Tracks without a visibility group are skipped. A group shared by several tracks is
        /// simply set again to the same state.
        /// </summary>
        internal void SetGroupState(IEnumerable<Track> tracks, VisibilityGroup.GroupState state)
        {
            foreach (Track t in tracks)
            {
                if (t.VisibilityGroup != null)
                {
                    t.VisibilityGroup.State = state;
                }
            }
        }
        #endregion

        /// <summary>
        /// Passes the conversation, both state numbers and the multiplayer id to the crossing
        /// subscribers. Nothing happens when there are none.
        /// </summary>
        internal void TriggerCrossingWO(Comm.CommConversation commConversation, int successState, int failState, string multiplayerID)
        {
            if (this.ig != null)
            {
                this.ig(commConversation, successState, failState, multiplayerID);
            }
        }

        /// <summary>
        /// Same as TriggerCrossingWO, for the red-signal subscribers in ih.
        /// </summary>
        internal void TriggerRedSignalWO(Comm.CommConversation commConversation, int successState, int failState, string multiplayerID)
        {
            if (this.ih != null)
            {
                this.ih(commConversation, successState, failState, multiplayerID);
            }
        }

        public CommSystemUpdate GetTelerailState()
        {
            return this.hglCommForm.model.GetTelerailState();
        }

        public CommSystemLocationUpdate GetCPZState()
        {
            return this.hglLocationForm.model.GetState();
        }

        /// <summary>
        /// Bounds are in minutes and are converted to whole seconds, so start 2 and end 5 give 120
        /// to 299 seconds after the current simulated time. Random.Next throws when start is
        /// greater than end.
        /// </summary>
        internal DateTime FutureMinutes(double start, double end)
        {
            return this.timer.Now.AddSeconds(this.RandomProvider.Next((int)(start * 60.0), (int)(end * 60.0)));
        }

        /// <summary>
        /// A reversed range is repaired by setting end to start + 1. For example, start 3 and end 1
        /// give 3000 to 3999 ms ahead.
        /// </summary>
        internal DateTime FutureSeconds(double start, double end)
        {
            if (start > end)
            {
                end = start + 1;
            }
            return this.timer.Now.AddMilliseconds(this.RandomProvider.Next((int)(start * 1000.0), (int)(end * 1000.0)));
        }

        /// <summary>
        /// The upper bound is exclusive, as with Random.Next.
        /// </summary>
        internal DateTime FutureMilliseconds(int start, int end)
        {
            return timer.Now.AddMilliseconds(RandomProvider.Next(start, end));
        }
        /// <summary>
        /// Bounds are in milliseconds, converted to ticks at 10000 ticks per millisecond.
        /// </summary>
        internal TimeSpan FutureSpan(int start, int end)
        {
            return new TimeSpan(this.RandomProvider.Next(start, end) * 10000L);
        }

        public void DispatcherHasBathroomAccident()
        {
            this.salary.Update(Salary.SalaryValues.DispatcherHasBathroomAccident);
        }

        internal void DrawBlooms(object obj)
        {
        }

        #region MultiPlayer
        /// <summary>
        /// Returns null when the ID is empty or no train has it. Otherwise it builds a packet from
        /// the train's timetable data.
        /// </summary>
        public TimeTableResultPacket GetMultiPlayerTrainInfo(string trainID)
        {
            TimeTableResultPacket crp = null;
            if (!string.IsNullOrEmpty(trainID))
            {
                Consist c= this.consistList.WithTrainID(trainID);
                if (c != null)
                {
                    crp = new TimeTableResultPacket(c.StartNX, c.EndNX, c.MaxTechAllowed, c.LastUILocation, c.TrainInstructions, c.Length);
                    // atFirstStation is true when the train's front track platform is at this
                    // stop's station. A row is added only when actual stops were recorded. Stops
                    // beyond the recorded ones get a null actual entry and are not marked
                    // serviced.
                    for (int i = 0; i < c.PlatformStops.Count; i++)
                    {
                        bool atFirstStation = false;
                        bool serviced = false;
                        if (c.On.Last.HasPlatform && c.On.Last.Platform.Station == c.PlatformStops[i].Platform.Station)
                        {
                            atFirstStation = true;
                        }
                        if (c.PlatformStopsActual.Count > 0)
                        {
                            if (c.PlatformStopsActual.Count > i)
                            {
                                if (c.PlatformStopsActual[i].Visited)
                                {
                                    serviced = true;
                                }
                                crp.Items.Add(this.GetMultiPlayerListViewItem(c.PlatformStops[i], c.PlatformStopsActual[i], serviced, atFirstStation));
                            }
                            else
                            {
                                crp.Items.Add(this.GetMultiPlayerListViewItem(c.PlatformStops[i], null, serviced, atFirstStation));
                            }
                        }
                    }
                    // Each current movement order is turned into a phrase using the train's
                    // vehicles and direction.
                    foreach (MovementOrder m in c.CurrentOrders)
                    {
                        crp.Orders.Add(this.ConvertOrderToPhrase(c.Vehicles, c.CurrentDirection, m));
                    }
                }
            }
            return crp;
        }
        #endregion
    }
}
