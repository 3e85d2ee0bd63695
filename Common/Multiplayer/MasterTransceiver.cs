/*
 * Keeps the multiplayer copy of what the simulation shows (panel drawings, blinking lamps, numbers
 * on tiles, object states, communication devices and train lists) and turns changes into events
 * for its subscribers. Several setters remember the last value and drop an equal one, so only real
 * changes are raised. Panel drawings and changed tiles can be batched between Begin and End calls,
 * which nest through counters and flush when the outermost End runs. Client timetable searches are
 * the only state guarded by a lock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Common.Multiplayer.MPTypes;
using Common.Network;
using Common.Network.Packets;
using Common.TileTypes;
using Common.VectorUI;

namespace Common.Multiplayer
{
    /// <summary>
    /// The simulation's side of multiplayer: it keeps the state that is shared with clients and
    /// raises an event for each change worth sending. Nothing is raised while multiplayer is not
    /// enabled.
    /// </summary>
    public class MasterTransceiver
    {
        /// <summary>How long a client's timetable search keeps it informed about that train.</summary>
        private static readonly TimeSpan RecentSearchLifetime = TimeSpan.FromMinutes(30);

        /// <summary>
        /// One client's interest in one train; Time is refreshed by each repeat search, so the
        /// entry lives as long as the searches keep coming.
        /// </summary>
        private class RecentSearch
        {
            public string TrainID;
            public NetworkManagerConnection Client;
            public DateTime Time;
        }

        /// <summary>
        /// The only collection here guarded by a lock: every access below takes lock (recent),
        /// while the other fields are used without one.
        /// </summary>
        private readonly List<RecentSearch> recent = new List<RecentSearch>();
        /// <summary>
        /// Holds each lamp that is currently blinking, keyed by its id, so a later AddBlinking with
        /// the same id reports Update instead of New.
        /// </summary>
        private readonly Dictionary<string, Blinking> blinking = new Dictionary<string, Blinking>();
        private readonly Dictionary<string, Guid> convoButtons = new Dictionary<string, Guid>();
        /// <summary>
        /// A tile keeps its train number and its block number as two separate entries, told apart
        /// by the key suffix.
        /// </summary>
        private readonly Dictionary<string, VectorTrainID> vectorTrainIDs = new Dictionary<string, VectorTrainID>();
        /// <summary>
        /// Last value per screen index and id, so a repeat can be skipped; for example index 2 and
        /// id "X" give the key "2:X".
        /// </summary>
        private readonly Dictionary<string, string> descriptors = new Dictionary<string, string>();
        /// <summary>
        /// Tiles whose number changed but whose graphic has not been sent yet; each tile appears
        /// only once.
        /// </summary>
        private readonly List<Point> changedTiles = new List<Point>();
        private readonly List<PanelUpdate> collectedPanelUpdates = new List<PanelUpdate>();
        /// <summary>
        /// Nesting depths of the tile and panel collections; zero means updates go out at once.
        /// </summary>
        private int collectingTiles;
        private int collectingPanel;
        /// <summary>
        /// Last states sent, compared by value so that repeats are dropped; null until the first
        /// one is sent.
        /// </summary>
        private CommSystemUpdate telerail;
        private CommSystemLocationUpdate locationPanel;
        private string znp801Text;
        private bool znp801Blink;

        public event CommunicationDataUpdate onCommunicationDataUpdate;
        public event PanelDataUpdate onPanelDataUpdate;
        public event SuperPanelDataUpdate onSuperPanelDataUpdate;
        public event CurrentTrainsUpdate onCurrentTrainsUpdate;
        public event EngineeringUpdate onEngineeringUpdate;
        public event UpcomingTrainsUpdate onUpcomingTrainsUpdate;
        public event BlinkUpdate onBlinkUpdate;
        public event DescriptorUpdate onDescriptorUpdate;
        public event TelerailUpdate onTelerailUpdate;
        public event TelerailCommandReceived onTelerailCommandReceived;
        public event GroupBtnUpdate onGroupButtonUpdate;
        public event OnCollarUpdate onCollarUpdate;
        public event ConvoButtonsReadyToSend onConvoButtonsReadyToSend;
        public event LocationPanelStateReadyToSend onLocationPanelStateReadyToSend;
        public event RequestTrainChoices onRequestTrainChoices;
        public event DispatcherItemsUpdate onDispatcherItemsUpdate;
        public event KnownTrainIDChange onKnownTrainIDChange;
        public event VectorTrainIDChange onVectorTrainIDChange;
        public event VectorTileChange onVectorTileChange;
        public event OnRequestTileDataToSend onRequestDataToSend;
        public event OnMultiTileUpdate onMultiTileChange;
        public event OnUpdateSignal onUpdateSignal;
        public event OnUpdateSwitch onUpdateSwitch;
        public event OnUpdateTrack onUpdateTrack;
        public event OnUpdateDistantSignal onUpdateDistantSignal;
        public event OnUpdateRRCrossing onUpdateRRCrossing;
        public event OnMagnetUpdate onMagnetUpdate;
        public event OnZNP801Changed onZNP801Changed;

        /// <summary>
        /// Set only in the constructor here, so the mode chosen at construction holds for the
        /// object's lifetime.
        /// </summary>
        public bool Enabled { get; private set; }
        public BanList BannedUsers { get; private set; }
        public List<Rectangle> HitRects { get; private set; }
        public List<string> KnownTrainIDs { get; private set; }
        public List<Engineering> Engineering { get; private set; }
        public List<TrainCurrent> CurrentTrains { get; private set; }
        public List<TrainUpcoming> UpcomingTrains { get; private set; }

        public MasterTransceiver(bool enabled)
        {
            Enabled = enabled;
            BannedUsers = new BanList();
            HitRects = new List<Rectangle>();
            KnownTrainIDs = new List<string>();
            Engineering = new List<Engineering>();
            CurrentTrains = new List<TrainCurrent>();
            UpcomingTrains = new List<TrainUpcoming>();
        }

        #region ban list
        public void LoadBanList(string path)
        {
            BannedUsers.Load(path);
        }

        public void WriteBanList(string path)
        {
            BannedUsers.Save(path);
        }
        #endregion

        #region timetable searches
        /// <summary>
        /// Remembers that a client searched for a train, so later changes of it reach the client.
        /// </summary>
        public void SetRecent(string trainID, NetworkManagerConnection client)
        {
            lock (recent)
            {
                // Matches on both the train id and the connection reference, so the same client
                // searching the same train again refreshes its one entry instead of adding
                // another.
                RecentSearch known = recent.Find(r => r.TrainID == trainID && r.Client == client);
                if (known == null)
                    recent.Add(known = new RecentSearch { TrainID = trainID, Client = client });
                // Stamped after the lookup, so new and existing entries alike get the current
                // time.
                known.Time = DateTime.Now;
            }
        }

        /// <summary>
        /// Forgets searches that are too old or whose client has gone.
        /// </summary>
        public void RemoveRecent()
        {
            lock (recent)
            {
                // With the 30 minute lifetime, an entry stamped 31 minutes ago falls before the
                // limit and is removed, while one stamped 29 minutes ago stays unless its client
                // has disconnected.
                DateTime limit = DateTime.Now - RecentSearchLifetime;
                recent.RemoveAll(r => r.Time < limit || !r.Client.IsConnected);
            }
        }

        public bool ContainsRecent(string trainID, out List<NetworkManagerConnection> clients)
        {
            lock (recent)
            {
                // FindAll and ConvertAll build new lists inside the lock, so the caller gets its
                // own list to use after the lock is released.
                clients = recent.FindAll(r => r.TrainID == trainID).ConvertAll(r => r.Client);
            }
            // Returns false with an empty, non-null list when no client searched for this train.
            return clients.Count > 0;
        }
        #endregion

        #region panel drawing
        public void BeginCollectPanelUpdates()
        {
            // Calls nest: each Begin needs one End, and the batch is sent only at the outermost
            // End.
            collectingPanel++;
        }

        /// <summary>
        /// Sends what was drawn since the matching Begin in one go.
        /// </summary>
        public void EndCollectPanelUpdates()
        {
            // An End without a matching Begin leaves the count at zero instead of making it
            // negative.
            if (collectingPanel > 0)
                collectingPanel--;
            if (collectingPanel == 0 && collectedPanelUpdates.Count > 0)
            {
                // The array is copied and the list cleared before raising the event, so anything a
                // handler draws goes out on its own and does not alter this array.
                PanelUpdate[] updates = collectedPanelUpdates.ToArray();
                collectedPanelUpdates.Clear();
                if (onSuperPanelDataUpdate != null)
                    onSuperPanelDataUpdate(updates);
            }
        }

        public void Draw(object[] parameters, Point location, string treeName, bool blinking)
        {
            Send(new PanelUpdate(parameters, location, treeName, blinking));
        }

        public void Erase(Rectangle area)
        {
            Send(new PanelUpdate(area));
        }

        private void Send(PanelUpdate update)
        {
            if (!Enabled)
                return;
            // During a collection updates are queued in call order; otherwise each one is raised
            // by itself.
            if (collectingPanel > 0)
                collectedPanelUpdates.Add(update);
            else if (onPanelDataUpdate != null)
                onPanelDataUpdate(update);
        }

        public bool IsBlinking(string id)
        {
            return blinking.ContainsKey(id);
        }

        public void AddBlinking(Blinking item)
        {
            // Decided before the assignment, because afterwards the id would always be present.
            BlinkChange change = blinking.ContainsKey(item.id) ? BlinkChange.Update : BlinkChange.New;
            // Stored even while disabled, so IsBlinking gives the same answer either way.
            blinking[item.id] = item;
            if (Enabled && onBlinkUpdate != null)
                onBlinkUpdate(item, change);
        }

        public void RemoveBlinking(string id)
        {
            Blinking item;
            // An unknown id does nothing, so removing twice raises at most one Remove.
            if (blinking.TryGetValue(id, out item))
            {
                blinking.Remove(id);
                if (Enabled && onBlinkUpdate != null)
                    onBlinkUpdate(item, BlinkChange.Remove);
            }
        }

        /// <summary>
        /// Stops a blinking lamp and sends the state it rests in.
        /// </summary>
        public void RemoveBlinking(string id, PanelUpdate final)
        {
            // The Remove event is raised before the resting image is sent or queued.
            RemoveBlinking(id);
            Send(final);
        }
        #endregion

        #region tiles
        public void BeginCollectTileUpdates()
        {
            collectingTiles++;
        }

        public void EndCollectTileUpdates()
        {
            if (collectingTiles > 0)
                collectingTiles--;
            // Reaching zero flushes the changed tiles; an empty list makes the flush do nothing.
            if (collectingTiles == 0)
                SendChangedTiles();
        }

        public void UpdateVectorTrainIDs(int X, int Y, string text, bool blink)
        {
            UpdateVectorID(X, Y, false, text, blink);
        }

        public void UpdateVectorBlockIDs(int X, int Y, string text, bool blink)
        {
            UpdateVectorID(X, Y, true, text, blink);
        }

        /// <summary>
        /// Records the number shown on a tile; a change sends the tile's graphic (at once, or
        /// with the others at the end of a collection) and the new list of numbers.
        /// </summary>
        private void UpdateVectorID(int X, int Y, bool isBlock, string text, bool blink)
        {
            if (!Enabled)
                return;
            // For example, the train number of tile 3,5 uses the key "3,5,T" and its block number
            // uses "3,5,B".
            string key = X + "," + Y + (isBlock ? ",B" : ",T");
            VectorTrainID known;
            // The same text and blink state as before is ignored, so redrawing an unchanged number
            // sends nothing.
            if (vectorTrainIDs.TryGetValue(key, out known) && known.Text == text && known.Blink == blink)
                return;
            vectorTrainIDs[key] = new VectorTrainID(X, Y, isBlock, text, blink);
            Point tile = new Point(X, Y);
            // A tile is listed only once, even when both of its numbers change.
            if (!changedTiles.Contains(tile))
                changedTiles.Add(tile);
            if (collectingTiles == 0)
                SendChangedTiles();
        }

        private void SendChangedTiles()
        {
            if (changedTiles.Count == 0)
                return;
            // Copied and cleared first, so tiles marked while the handlers run go into a fresh
            // list instead of being lost.
            List<Point> tiles = new List<Point>(changedTiles);
            changedTiles.Clear();
            Dictionary<Point, VectorGraphic> graphics = new Dictionary<Point, VectorGraphic>();
            // Handlers fill in a graphic for each tile they can supply; with no handler the
            // dictionary stays empty and no graphic is sent, though the number event below still
            // fires.
            if (onRequestDataToSend != null)
                onRequestDataToSend(tiles, graphics);
            // One tile with one graphic goes as a single-tile event; any other non-empty result is
            // serialized as a whole dictionary, so two tiles with one graphic take the multi-tile
            // path.
            if (graphics.Count == 1 && tiles.Count == 1)
            {
                if (onVectorTileChange != null)
                    onVectorTileChange(tiles[0].X, tiles[0].Y, Serialize(graphics[tiles[0]]));
            }
            else if (graphics.Count > 0 && onMultiTileChange != null)
            {
                onMultiTileChange(Serialize(graphics));
            }
            // Raised after every flush that had changed tiles, even if no graphic was produced.
            if (onVectorTrainIDChange != null)
                onVectorTrainIDChange();
        }

        private static byte[] Serialize(object graph)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // BinaryFormatter throws a SerializationException if any object reached from the
                // graph is of a type not marked serializable.
                new BinaryFormatter().Serialize(ms, graph);
                return ms.ToArray();
            }
        }

        public List<VectorTrainID> GetNonEmptyVectorTrainIDs()
        {
            // Leaves out numbers that are null, empty or only whitespace, so " " is dropped;
            // IsNullOrEmpty runs first so that Trim is never called on null.
            return new List<VectorTrainID>(vectorTrainIDs.Values).FindAll(v => !String.IsNullOrEmpty(v.Text) && v.Text.Trim().Length > 0);
        }

        public VectorTrainIDsPacket GetCurrentVectorTrainIDs()
        {
            // Unlike the method above, this also keeps entries whose text is empty.
            return new VectorTrainIDsPacket(new List<VectorTrainID>(vectorTrainIDs.Values));
        }

        /// <summary>
        /// A danger hook or label was put on or taken off the tile button with this hash code.
        /// </summary>
        public void UpdateCollar(string hashCode, CollarKind collar)
        {
            if (Enabled && onCollarUpdate != null)
                onCollarUpdate(hashCode, collar);
        }

        /// <summary>
        /// The group buttons pressed on the panel, by name, after a change.
        /// </summary>
        public void UpdateGroupButtons(List<string> active)
        {
            if (Enabled && onGroupButtonUpdate != null)
                onGroupButtonUpdate(new GroupButtonUpdate(active));
        }

        public void UpdateMagnets(List<MPMagnet> magnets)
        {
            if (Enabled && onMagnetUpdate != null)
                onMagnetUpdate(magnets);
        }

        /// <summary>
        /// The neighbour box's number display (ZNP 801) shows new text or starts or stops blinking.
        /// </summary>
        public void UpdateZNP801(string value, bool blink)
        {
            // Checked before Enabled, so the remembered value changes even while disabled and a
            // repeated value is never raised.
            if (value == znp801Text && blink == znp801Blink)
                return;
            znp801Text = value;
            znp801Blink = blink;
            if (Enabled && onZNP801Changed != null)
                onZNP801Changed(value, blink);
        }
        #endregion

        #region objects
        public void UpdateSimObj(MPTrack track)
        {
            if (Enabled && onUpdateTrack != null)
                onUpdateTrack(track);
        }

        public void UpdateSimObj(MPSwitch sw)
        {
            if (Enabled && onUpdateSwitch != null)
                onUpdateSwitch(sw);
        }

        public void UpdateSimObj(MPSignal signal)
        {
            if (Enabled && onUpdateSignal != null)
                onUpdateSignal(signal);
        }

        public void UpdateSimObj(MPDistantSignal dist)
        {
            if (Enabled && onUpdateDistantSignal != null)
                onUpdateDistantSignal(dist);
        }

        public void UpdateSimObj(MPRRCrossing crossing)
        {
            if (Enabled && onUpdateRRCrossing != null)
                onUpdateRRCrossing(crossing);
        }
        #endregion

        #region communication
        public void SetTelerail(CommSystemUpdate state)
        {
            // Equals returns false for the null starting value, so the first state is sent; while
            // disabled the state is not stored at all.
            if (!Enabled || state.Equals(telerail))
                return;
            telerail = state;
            if (onTelerailUpdate != null)
                onTelerailUpdate(state);
        }

        public void TelerailCommand(CommSystemCommand command)
        {
            // Unlike the other methods that raise events here, this one does not check Enabled.
            if (onTelerailCommandReceived != null)
                onTelerailCommandReceived(command);
        }

        public void SetLocationPanel(CommSystemLocationUpdate state)
        {
            // Equals compares both lists in order, so the same buttons in a different order count
            // as a change and are sent.
            if (!Enabled || state.Equals(locationPanel))
                return;
            locationPanel = state;
            if (onLocationPanelStateReadyToSend != null)
                onLocationPanelStateReadyToSend(state);
        }

        public void RequestSelectTrain(string username, string buttonID, List<TrainChoice> choices)
        {
            if (Enabled && onRequestTrainChoices != null)
                onRequestTrainChoices(username, buttonID, choices);
        }

        public void SetConvoButton(string text, Guid id)
        {
            // Setting the same text again replaces its id; nothing is sent until SendConvoButtons
            // is called.
            convoButtons[text] = id;
        }

        public void ClearConvoButtons()
        {
            convoButtons.Clear();
        }

        public void SendConvoButtons()
        {
            // A copy of the dictionary is sent, so later SetConvoButton or ClearConvoButtons calls
            // do not alter what was handed out.
            if (Enabled && onConvoButtonsReadyToSend != null)
                onConvoButtonsReadyToSend(new ConvoUpdate(new Dictionary<string, Guid>(convoButtons)));
        }

        public void AddCommunication(Communication item)
        {
            if (Enabled && onCommunicationDataUpdate != null)
                onCommunicationDataUpdate(item);
        }
        #endregion

        #region trains
        public void AddKnownID(string id)
        {
            // Duplicates are ignored, so the list holds each id once and only new ids are
            // announced, each as a one-item list.
            if (KnownTrainIDs.Contains(id))
                return;
            KnownTrainIDs.Add(id);
            if (Enabled && onKnownTrainIDChange != null)
                onKnownTrainIDChange(TrainIDListUpdatePacket.TrainIDListAction.Add, new List<string> { id });
        }

        public void RemoveKnownID(string id)
        {
            // Remove returns false for an unknown id, which then raises no event.
            if (!KnownTrainIDs.Remove(id))
                return;
            if (Enabled && onKnownTrainIDChange != null)
                onKnownTrainIDChange(TrainIDListUpdatePacket.TrainIDListAction.Remove, new List<string> { id });
        }

        public void SetDescriptor(int index, string id, string value)
        {
            string key = index + ":" + id;
            string known;
            // A value equal to the last one is skipped; a new value is stored even while disabled.
            if (descriptors.TryGetValue(key, out known) && known == value)
                return;
            descriptors[key] = value;
            if (Enabled && onDescriptorUpdate != null)
                onDescriptorUpdate(new TrainDescriptors(index, id, value));
        }

        public void SetDispatcherItems(int index, DispatcherItem[] items, int futureTrains, int historyTrains, string topText, string bottomText)
        {
            // Raised on every call, without comparing against earlier rows.
            if (Enabled && onDispatcherItemsUpdate != null)
                onDispatcherItemsUpdate(index, items, new DispatcherProperties(futureTrains, historyTrains, topText, bottomText));
        }

        public void SetUpcomingTrains(TrainUpcoming[] trains)
        {
            // The array is copied into a new list that replaces the property, so later changes to
            // the caller's array do not reach it; the event receives this same list.
            UpcomingTrains = new List<TrainUpcoming>(trains);
            if (Enabled && onUpcomingTrainsUpdate != null)
                onUpcomingTrainsUpdate(UpcomingTrains);
        }

        public void SetCurrentTrains(TrainCurrent[] trains)
        {
            // A null array makes the List constructor throw ArgumentNullException before anything
            // is replaced.
            CurrentTrains = new List<TrainCurrent>(trains);
            if (Enabled && onCurrentTrainsUpdate != null)
                onCurrentTrainsUpdate(CurrentTrains);
        }

        public void SetEngineeringWork(Engineering[] works)
        {
            Engineering = new List<Engineering>(works);
            if (Enabled && onEngineeringUpdate != null)
                onEngineeringUpdate(Engineering);
        }
        #endregion
    }
}
