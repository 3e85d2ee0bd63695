namespace RenviRen.GamePlay.WrittenOrders
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    using Common.Collections;
    using Common.Helpers;
    using RenviRen.Comm;
    using RenviRen.Infrastructure.Crossings;
    using RenviRen.Serialization;
    using RenviRen.Simulation;
    using RenviRen.Vehicles;

    public class RedCap
    {
        private const int MIN_CALL_WAIT = 1;
        private const int MAX_CALL_WAIT = 3;

        private Dictionary<string, List<RRCrossingWrittenOrder.RRCGroupWO>> lists;  // key: dest station, value: WOs
        /// <summary>
        /// Pending "orders delivered" calls, each due at a time. The Calls property creates this
        /// list on first use.
        /// </summary>
        private TodoList<RedCapItem> calls;
        private Sim simulation;
        private Dictionary<string, Direction> directions;  // key: destination station, value: direction

        // True while a call about delivered orders is in progress
        public bool CallInProgress { get; set; }

        public DateTime Now
        {
            get
            {
                return this.simulation.timer.Now;
            }
        }

        /// <summary>
        /// Takes at most one item per tick and none while CallInProgress is set, so calls to the
        /// dispatcher run one after another.
        /// </summary>
        private void TimerOnTick(object sender, EventArgs e)
        {
            if (!this.CallInProgress && this.Calls.HasReadyItems(this.Now))
            {
                this.CallDispatcherOrdersDelivered(this.Calls.RemoveOne(this.Now));
            }
        }

        private void CallDispatcherOrdersDelivered(RedCapItem redCapItem)
        {
            // Finds the train by Guid. If the train no longer exists, the item has already been
            // removed and is dropped without a call, and CallInProgress stays false.
            Consist train = this.simulation.consistList.WithID(redCapItem.Guid);
            if (train != null)
            {
                // Set before the connection is made so that later ticks don't start a second call
                // while this one runs.
                this.CallInProgress = true;
                string initialMessage = this.Title + " " + this.Location;

                // Build the conversation first.  We'll pass it back to RedCap on an "OnResult" delegate.
                CommConversation conversation = new CommConversation(
                    this,
                    CommConversation.ConversationType.RedCapOrdersGiven,
                    initialMessage,
                    "",
                    this.simulation);
                conversation.SelectedTrain = train;
                // The tag carries the item back to CallOnResult, which needs it to call again.
                conversation.Tag = redCapItem;
                conversation.macros = new Dictionary<string, string>();
                conversation.macros.Add("THISBOX", this.simulation.ThisBox);
                conversation.macros.Add("TITLE", this.Title);
                conversation.macros.Add("LOCATION", this.Location);
                conversation.macros.Add("TRAIN", redCapItem.TrainID);
                conversation.OnResultSenderTag += this.CallOnResult;

                // CallWalkie, read from the panel data, decides whether the call goes over the red
                // cap transceiver or to the dispatcher.
                if (this.CallWalkie)
                {
                    this.simulation.commSystem.Connect(redCapItem.Station, CommSystem.Transceivers.RedCap, conversation);
                }
                else
                {
                    this.simulation.commSystem.Connect(redCapItem.Station, CommSystem.Transceivers.Dispatcher, conversation);
                }
            }
        }

        // True to call using walkie, false to call the dispatcher
        public bool CallWalkie { get; set; }

        private void CallOnResult(CommConversation conversation, CommConversation.CommResult result, object tag)
        {
            // Cleared for every result, so the next tick can take the next ready item.
            this.CallInProgress = false;

            RedCapItem redCapItem = (RedCapItem)tag;

            // Wait a random time before going again
            if (result == CommConversation.CommResult.Ack)
            {
                // After an acknowledgement, Calls is asked to delay its items by a span from
                // FutureSpan(3000, 8000), so the next call doesn't follow straight on.
                this.Calls.AddDelay(this.simulation.FutureSpan(3000, 8000));
            }

            // If the conversation was interrupted, call again
            if (result == CommConversation.CommResult.Indeterminate)
            {
                // Calls again at once with the same item. This sets CallInProgress again, unless
                // the train has gone in the meantime. Any other result leaves the item dropped,
                // because TimerOnTick already removed it.
                this.CallDispatcherOrdersDelivered(redCapItem);
            }
        }

        /// <summary>
        /// Assigns a sender and tag and intercepts conversation results
        /// </summary>
        /// <param name="conversation">CommConversation</param>
        /// <param name="resultType">CommConversation.ConversationType, passed as a string</param>
        /// <param name="callerID">Who sent the request</param>
        internal void ConnectConversation(CommConversation conversation, string resultType, string callerID)
        {
            // Only RedCapOrdersGiven conversations get CallOnResult attached; other types pass
            // through unchanged. resultType and callerID are not read.
            switch (conversation.Type)
            {
                case CommConversation.ConversationType.RedCapOrdersGiven:
                    conversation.OnResultSenderTag += this.CallOnResult;
                    break;
            }
        }

        /// <summary>
        /// Builds a RedCapOrdersChanged conversation and queues it under a call-out key made from
        /// the location. Location "Woodf" gives the key "RC_WOODF". The call-out is cached before
        /// the conversation is queued.
        /// </summary>
        public void Call()
        {
            string initialMessage = this.Title + " " + this.Location;

            CommConversation conversation = new CommConversation(
                this, 
                CommConversation.ConversationType.RedCapOrdersChanged, 
                initialMessage, 
                "", 
                this.simulation);
            conversation.CalledRedCap = this;
            conversation.macros = new Dictionary<string, string>();
            conversation.macros.Add("THISBOX", this.simulation.ThisBox);
            // Falls back to "Pdl" as the spoken title when Title is null.
            conversation.macros.Add("TITLE", this.Title ?? "Pdl");
            conversation.macros.Add("LOCATION", this.Location);

            conversation.CallingOut = true;
            string callMsg = "RC_" + this.Location.ToUpperInvariant();
            conversation.CacheCallOut(
                callMsg,
                CommSystem.Transceivers.Dispatcher, 
                CommSystem.Transceivers.Dispatcher);
            this.simulation.commSystem.DynamicIncoming[callMsg].Enqueue(conversation);
        }

        /// <summary>
        /// Whether there is orders present for the specified station.
        /// </summary>
        /// <param name="station">Destination</param>
        internal bool HasOrdersFor(string station)
        {
            // False both for a destination that isn't defined here and for one whose list is
            // empty.
            bool result = false;

            if (this.Defined(station))
            {
                result = this.Lists[station].Count > 0;
            }

            return result;
        }

        // Returns if red cap wants to hand orders out at all
        internal bool HasOrders()
        {
            // Returns true whatever the lists hold.
            return true;
        }

        private Dictionary<string, List<RRCrossingWrittenOrder.RRCGroupWO>> Lists
        {
            get
            {
                return this.lists ?? (this.lists = new Dictionary<string, List<RRCrossingWrittenOrder.RRCGroupWO>>());
            }
        }

        private TodoList<RedCapItem> Calls
        {
            get
            {
                return this.calls ?? (this.calls = new TodoList<RedCapItem>());
            }
        }

        // Location is the station to which trains are issued orders
        public string Location { get; set; }

        // Destinations by station name
        public List<string> Destinations { get; set; }
        
        // Title is what is said by dispatcher when he "wakes up" redcap e.g. "Pdl Woodf"
        public string Title { get; set; }

        private RedCapManager Manager { get; set; }

        /// <summary>
        /// Subscribes to the simulation timer so TimerOnTick runs from construction on. Each key of
        /// entries becomes a destination with its own empty list, and the Defined check keeps a
        /// destination from being added twice.
        /// </summary>
        public RedCap(RedCapManager manager, string location, string title, Dictionary<string, Direction> entries)
        {
            this.Manager = manager;
            this.simulation = this.Manager.simulation;
            this.simulation.timer.OnTick += this.TimerOnTick;
            this.Location = location;
            this.Title = title;

            this.Destinations = new List<string>();
            foreach (string key in entries.Keys)
            {
                this.Destinations.Add(key);
            }

            this.Directions = entries ?? new Dictionary<string, Direction>();

            foreach (string destination in this.Destinations)
            {
                if (!this.Defined(destination))
                {
                    this.Lists.Add(destination, new List<RRCrossingWrittenOrder.RRCGroupWO>());
                }
            }
        }

        private Dictionary<string, Direction> Directions
        {
            get
            {
                return this.directions;
            }

            set
            {
                this.directions = value;
            }
        }

        // Whether a stops at destination will receive written orders.
        public bool Defined(string destination)
        {
            return this.Lists.ContainsKey(destination);
        }

        /// <summary>
        /// Falls back to Left when the destination isn't defined or has no direction recorded.
        /// </summary>
        public Direction Direction(string destination)
        {
            var result = Vehicles.Direction.Left;

            if (this.Defined(destination) && this.Directions.ContainsKey(destination))
            {
                result = this.Directions[destination];
            }

            return result;
        }

        // Called when a train arrives at the location
        public void GetList(string destination, Consist train)
        {
            // Skips a train that already has a pending call, matched by Guid, so it doesn't get
            // the entries twice. The loop reads a copy of the list. The list itself is not
            // emptied, so later trains headed for the same destination get the same entries until
            // Clear is called.
            if (this.Defined(destination) && !this.Contains(train))
            {
                foreach (RRCrossingWrittenOrder.RRCGroupWO csGroup in new List<RRCrossingWrittenOrder.RRCGroupWO>(this.Lists[destination]))
                {
                    train.WOCrossingsPrepared.Add(csGroup.group);
                }

                // The delivered-orders call is scheduled through FutureMilliseconds(60000,
                // 180000), so it happens a while after the train gets its orders.
                this.Calls.Add(new RedCapItem(train.ID, train.Guid, this.Location), this.simulation.FutureMilliseconds(60000, 180000));
            }
        }

        /// <summary>
        /// Works only when the red cap has exactly one destination. It then hands the entries over
        /// at once with HandOverWOCrossings, and it neither checks for nor schedules a dispatcher
        /// call.
        /// </summary>
        internal void GetList(Consist train)
        {
            string destination = "";
            if (this.IsSingle(ref destination))
            {
                foreach (RRCrossingWrittenOrder.RRCGroupWO csGroup in new List<RRCrossingWrittenOrder.RRCGroupWO>(this.Lists[destination]))
                {
                    train.WOCrossingsPrepared.Add(csGroup.group);
                }

                train.HandOverWOCrossings();
            }
        }

        // Returns whether the object has only one destination input, not zero or more than 1
        private bool IsSingle(ref string destination)
        {
            bool result = false;
            if (this.Destinations.Count == 1)
            {
                result = true;
                destination = this.Destinations[0];
            }

            return result;
        }

        // Add list of railroad crossing orders to this station
        public void Add(string destination,
            IEnumerable<RRCrossingWrittenOrder.RRCGroupWO> list)
        {
            // Entries for a destination that isn't defined are ignored. Once new entries are
            // added, trains already standing at the location are checked, so they get the orders
            // without arriving again.
            if (this.Defined(destination))
            {
                this.Lists[destination].AddRange(list);
                this.CheckStandingTrainsInLocation(destination);
            }
        }

        private void CheckStandingTrainsInLocation(string destination)
        {
            // Reads a snapshot of the consist list, so the loop works on a fixed set of trains.
            foreach (Consist train in this.simulation.consistList.ToArray())
            {
                if (this.TrainMeetsConditionsForGettingOrders(destination, train))
                {
                    this.GetList(destination, train);
                }
            }
        }

        // Trains must be in location, not moving, must have driver and be heading for destination
        private bool TrainMeetsConditionsForGettingOrders(string destination, Consist train)
        {
            // Every check must pass. The platform checks use the last element of train.On.
            bool result = true;
            if (train.Speed > 0)
            {
                result = false;
            }

            if (!train.HasDriver)
            {
                result = false;
            }

            if (!train.On.Last.HasPlatform)
            {
                result = false;
            }
            else if (train.On.Last.Platform.Station != this.Location)
            {
                result = false;
            }
            else if (!this.TrainHeadedFor(destination, train))
            {
                result = false;
            }

            return result;
        }

        private bool TrainHeadedFor(string destination, Consist train)
        {
            bool result = false;

            // Reads PlatformStops and PlatformStopsActual at the same index, which treats them as
            // parallel lists. The first matching stop not yet visited decides the result.
            for (int i = 0; i < train.PlatformStopsActual.Count; i++)
            {
                var stopStation = train.PlatformStops[i].Platform.Station;
                if (stopStation == destination && !train.PlatformStopsActual[i].Visited)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        public bool Contains(Consist train)
        {
            return this.Calls.Contains((RedCapItem item) => { return item.Guid == train.Guid; });
        }

        public void Clear(string destination)
        {
            if (this.Defined(destination))
            {
                this.Lists[destination].Clear();
            }
        }

        /// <summary>
        /// The save is keyed by Location, and the pending calls are stored as item-to-due-time
        /// pairs.
        /// </summary>
        public void Save(SimLoadSave saveObj)
        {
            SimLoadSave.RedCapData saveData = new SimLoadSave.RedCapData();
            saveData.ID = this.Location;
            saveData.CallInProgress = this.CallInProgress;
            saveData.calls = new SerializableDictionary<RedCapItem, DateTime>(this.Calls.GetItems());

            saveData.lists = this.SaveLists();
            saveObj.redCapData.Add(saveData);
        }

        private SerializableDictionary<string, List<SimLoadSave.RRCGroupWOData>> SaveLists()
        {
            var result = new SerializableDictionary<string, List<SimLoadSave.RRCGroupWOData>>();

            foreach (var kvp in this.Lists)
            {
                List<SimLoadSave.RRCGroupWOData> wos = new List<SimLoadSave.RRCGroupWOData>();
                foreach (var group in kvp.Value)
                {
                    wos.Add(group.Save());
                }
                result.Add(kvp.Key, wos);
            }

            return result;
        }

        public void Load(SimLoadSave.RedCapData data)
        {
            this.CallInProgress = data.CallInProgress;
            this.Calls.SetItems(data.calls);
            // Replaces the lists as a whole, so after a load the destinations with lists come from
            // the save data. Destinations and Directions stay as they were built from the panel.
            this.lists = this.LoadLists(data.lists);
        }

        private Dictionary<string, List<RRCrossingWrittenOrder.RRCGroupWO>> LoadLists(SerializableDictionary<string, List<SimLoadSave.RRCGroupWOData>> data)
        {
            Dictionary<string, List<RRCrossingWrittenOrder.RRCGroupWO>> result = new Dictionary<string, List<RRCrossingWrittenOrder.RRCGroupWO>>();

            foreach (var kvp in data)
            {
                List<RRCrossingWrittenOrder.RRCGroupWO> wos = new List<RRCrossingWrittenOrder.RRCGroupWO>();
                foreach (SimLoadSave.RRCGroupWOData woData in kvp.Value)
                {
                    var crossings = this.simulation.crossingGroups;
                    // Finds the group by the name that RRCGroupWO.Save stored.
                    var crossingGroup = crossings.Find(delegate(RRCrossingGroup group)
                    {
                        return group.Name == woData.group;
                    });
                    wos.Add(new RRCrossingWrittenOrder.RRCGroupWO(crossingGroup, woData.displayName));
                }
                result.Add(kvp.Key, wos);
            }

            return result;
        }
    }

    /// <summary>
    /// Marked Serializable because it is used as a key in the SerializableDictionary that Save
    /// writes.
    /// </summary>
    [Serializable]
    public class RedCapItem
    {
        public string TrainID { get; set; }
        public string Station { get; set; }
        public string Guid { get; set; }

        public RedCapItem(string TrainID, string guid, string Station)
        {
            this.TrainID = TrainID;
            // A null station is stored as an empty string.
            this.Station = Station ?? "";
            this.Guid = guid;
        }
    }
}
