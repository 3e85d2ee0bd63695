using Common.Helpers;
using Common.Parsing;
using RenviRen.Comm;
using RenviRen.Drivers;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Platforms;
using RenviRen.MovementOrders;
using RenviRen.MovementOrders.FreeShunting;
using RenviRen.Serialization;
using RenviRen.Simulation;
using RenviRen.TimeTable;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace RenviRen.Vehicles
{
    /// <summary>
    /// Besides storing consists, it turns couple and uncouple orders into new consists, using the
    /// simulation's clock, schedule, settings, soft orders and multiplayer ID registry, all reached
    /// through the simulation field.
    /// </summary>
    [Serializable()]
    public class ConsistList
    {
        /// <summary>
        /// Default headed-towards value for consists created by coupling or uncoupling. It stays
        /// when no timetable item is found for the new ID, and in coupling also when the item's
        /// HeadedTowards is empty.
        /// </summary>
        public const string UNKNOWN_HEADED_TOWARDS = "***";

        /// <summary>
        /// Maps each consist's Guid to its Consist. WithID, Contains and Remove all expect this
        /// Guid key, not the train ID; WithTrainID is the lookup by train ID.
        /// </summary>
        private System.Collections.Hashtable consists;

        private List<DelayedDelegate> toDoList = new List<DelayedDelegate>();
        public List<DelayedDelegate> ToDoList { get { return toDoList; } }

        /// <summary>
        /// Stabled-train records grouped by track, exposed through NotePadData.
        /// </summary>
        private Dictionary<Track, List<StabledInfo>> notepadData = new Dictionary<Track, List<StabledInfo>>();
        public Dictionary<Track, List<StabledInfo>> NotePadData { get { return notepadData; } }
        /// <summary>
        /// Record of one stabled train: its track, a distance along that track (printed with an m
        /// suffix) and the train ID.
        /// </summary>
        public struct StabledInfo
        {
            public Track track;
            public int distance;
            public string trainID;
            public StabledInfo(Track track, int distance, string trainID)
            {
                this.track = track;
                this.distance = distance;
                this.trainID = trainID;
            }

            public string ToString()
            {
                return "{" + trainID + ": " + track.Description + " @" + distance + "m}";
            }
        }

        /// <summary>
        /// Each public event below forwards add and remove to a private backing event. The class
        /// raises only the private event, and every raise goes through a null check, so raising
        /// with no subscribers does nothing.
        /// </summary>
        private event OnMovementOrdersChange movementOrdersChange;
        public event OnMovementOrdersChange onMovementOrdersChange
        {
            add
            {
                movementOrdersChange += value;
            }
            remove
            {
                movementOrdersChange -= value;
            }
        }
        private event UICoupleUncouple coupleUncouple;
        public event UICoupleUncouple onCoupleUncouple
        {
            add
            {
                coupleUncouple += value;
            }
            remove
            {
                coupleUncouple -= value;
            }
        }
        private event OnPushToNoteForm pushToNoteForm;
        public event OnPushToNoteForm onPushToNoteForm
        {
            add
            {
                pushToNoteForm += value;
            }
            remove
            {
                pushToNoteForm -= value;
            }
        }
        private event OnConsistModeChange consistModeChange;
        public event OnConsistModeChange onConsistModeChange
        {
            add
            {
                consistModeChange += value;
            }
            remove
            {
                consistModeChange -= value;
            }
        }
        private event OnConsistSetStationDepart consistSetStationDepart;
        public event OnConsistSetStationDepart onConsistSetStationDepart
        {
            add
            {
                consistSetStationDepart += value;
            }
            remove
            {
                consistSetStationDepart -= value;
            }
        }
        private event OnConsistDepartStarted consistDepartStarted;
        public event OnConsistDepartStarted onConsistDepartStarted
        {
            add
            {
                consistDepartStarted += value;
            }
            remove
            {
                consistDepartStarted -= value;
            }
        }
        private event OnConsistPlatformVisit consistPlatformVisit;
        public event OnConsistPlatformVisit onConsistPlatformVisit
        {
            add
            {
                consistPlatformVisit += value;
            }
            remove
            {
                consistPlatformVisit -= value;
            }
        }
        /// <summary>
        /// Raises onConsistPlatformVisit for the given consist; nothing in this class calls it,
        /// which leaves the moment of the visit to the caller.
        /// </summary>
        internal void NotifyPlatformVisit(Consist train)
        {
            if (consistPlatformVisit != null)
            {
                consistPlatformVisit(train);
            }
        }
        private event OnConsistStopOrStart consistStopOrStart;
        public event OnConsistStopOrStart onConsistStopOrStart
        {
            add
            {
                consistStopOrStart += value;
            }
            remove
            {
                consistStopOrStart -= value;
            }
        }
        private void NotifyStopOrStart(Consist consist)
        {
            if (consistStopOrStart != null)
            {
                consistStopOrStart(consist);
            }
        }
        private event OnConsistDriverChange consistDriverChange;
        public event OnConsistDriverChange onConsistDriverChange
        {
            add
            {
                consistDriverChange += value;
            }
            remove
            {
                consistDriverChange -= value;
            }
        }

        /// <summary>
        /// VehiclePhysics per train-type ID. LoadConsistPhysics fills it, Unload empties it, and
        /// DoActualUnCouple reads it by a timetable item's TrainModel.
        /// </summary>
        private Dictionary<int, VehiclePhysics> consistPhysics;
        /// <summary>
        /// Uses the Dictionary indexer, so an ID that was never loaded throws KeyNotFoundException;
        /// HasPhysics checks first without throwing.
        /// </summary>
        public VehiclePhysics ConsistPhysics(int ID)
        {
            return consistPhysics[ID];
        }
        public bool HasPhysics(int ID)
        {
            return consistPhysics.ContainsKey(ID);
        }

        /// <summary>
        /// The first physics registered for an ID wins. Later calls with the same ID are ignored
        /// without error, so when TrainTypes holds a duplicate ID the row read first stays in
        /// force.
        /// </summary>
        public void Add(VehiclePhysics physics, int ID)
        {
            if (!consistPhysics.ContainsKey(ID))
            {
                consistPhysics.Add(ID, physics);
            }
        }



        /// <summary>
        /// Starts with empty consist and physics tables; ConsistPhysics has nothing to return until
        /// LoadConsistPhysics has run.
        /// </summary>
        public ConsistList(Simulation.Sim simulation)
        {
            this.simulation = simulation;
            this.consists = new System.Collections.Hashtable();
            this.consistPhysics = new Dictionary<int, VehiclePhysics>();
        }
        /// <summary>
        /// Shared simulation state: the timer, schedule, Settings, SoftOrders, RandomProvider and
        /// Multiplayer registry used throughout this class.
        /// </summary>
        public Simulation.Sim simulation;

        /// <summary>
        /// Looks up by Hashtable key, which is the consist's Guid. A null or empty argument, or an
        /// unknown key, yields null.
        /// </summary>
        public Consist WithID(string ID)
        {
            Consist consist = null;
            if (!string.IsNullOrEmpty(ID) && consists.ContainsKey(ID))
            {
                consist = (Consist)consists[ID];
            }
            return consist;
        }

        /// <summary>
        /// Scans every consist and compares its train ID. The loop does not stop at a match, so
        /// when several consists share an ID the one reached last in Hashtable enumeration order is
        /// returned; null is returned when none matches.
        /// </summary>
        public Consist WithTrainID(string ID)
        {
            Consist consist = null;

            System.Collections.IDictionaryEnumerator enumerator = consists.GetEnumerator();

            while (enumerator.MoveNext())
            {
                if (ID == ((Consist)enumerator.Entry.Value).ID)
                {
                    consist = (Consist)enumerator.Entry.Value;
                }
            }

            return consist;
        }

        /// <summary>
        /// Returns the first consist, in Hashtable enumeration order, whose On queue contains the
        /// track anywhere. GetTrainOnTrack differs because it checks only On.Last.
        /// </summary>
        public Consist TrainOnTrack(Track track)
        {
            Consist consist = null;

            System.Collections.IDictionaryEnumerator enumerator = consists.GetEnumerator();

            while (enumerator.MoveNext())
            {
                Consist c = (Consist)enumerator.Entry.Value;

                if (c.On.Contains(track))
                {
                    consist = c;
                    break;
                }
            }

            return consist;
        }

        /// <summary>
        /// Compares the left coupling site of left with the right coupling site of right. They
        /// match when both carry the same coupler type other than NoCoupler, or when either side is
        /// General and neither is NoCoupler. For example, General against any other real coupler
        /// type matches, General against NoCoupler does not, and NoCoupler against NoCoupler does
        /// not.
        /// </summary>
        public bool CouplersMatch(Consist left, Consist right)
        {
            bool ret = false;
            if (CompareCouplers(left, right) || IfGeneralCoupler(left, right))
            {
                ret = true;
            }
            return ret;
        }

        private bool IfGeneralCoupler(Consist left, Consist right)
        {
            if (CoupleSiteLeft(left).Coupler == RollingStock.CouplerType.General || CoupleSiteRight(right).Coupler == RollingStock.CouplerType.General)
            {
                if (CoupleSiteLeft(left).Coupler == RollingStock.CouplerType.NoCoupler || CoupleSiteRight(right).Coupler == RollingStock.CouplerType.NoCoupler )
                {
                    return false;
                }else
                {
                    return true;
                }
                
            }
            return false;
        }

        private bool CompareCouplers(Consist left, Consist right)
        {
            if (CoupleSiteLeft(left).Coupler == CoupleSiteRight(right).Coupler && 
                CoupleSiteLeft(left).Coupler != RollingStock.CouplerType.NoCoupler &&
                CoupleSiteRight(right).Coupler != RollingStock.CouplerType.NoCoupler
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The coupling-site methods pick opposite ends from the consist's own direction: the left
        /// site is First when it faces Right, Last otherwise, and the right site is the reverse.
        /// </summary>
        private RollingStock CoupleSiteLeft(Consist consist)
        {
            if (consist.CurrentDirection == Direction.Right)
            {
                return consist.Vehicles.First;
            }
            else
            {
                return consist.Vehicles.Last;
            }
        }

        private RollingStock CoupleSiteRight(Consist consist)
        {
            if (consist.CurrentDirection == Direction.Right)
            {
                return consist.Vehicles.Last;
            }
            else
            {
                return consist.Vehicles.First;
            }
        }

        /// <summary>
        /// Copies the table's values into a new array in enumeration order. The count is read up
        /// front and a Hashtable enumerator throws if the table changes during the copy. Callers
        /// such as GetOfferableTrains iterate this snapshot rather than the live table.
        /// </summary>
        public Consist[] ToArray()
        {
            Consist[] trains = new Consist[consists.Count];

            System.Collections.IEnumerator enumerator = consists.Values.GetEnumerator();

            for (int i = 0; i < consists.Count; i++)
            {
                enumerator.MoveNext();
                trains[i] = enumerator.Current as Consist;
            }

            return trains;
        }

        /// <summary>
        /// Returns the live Hashtable itself, so changes made through it skip the event wiring and
        /// the Multiplayer ID registration done by Add and Remove.
        /// </summary>
        public System.Collections.Hashtable Consists
        {
            get
            {
                return consists;
            }
        }

        public bool Contains(string guid)
        {
            return consists.ContainsKey(guid);
        }

        /// <summary>
        /// For a newly spawned consist. A Guid that is already present is ignored. Otherwise the
        /// consist is stored, its SpawnTrack is marked occupied and listeners are notified, the
        /// three consist events are subscribed, the spawn track is put into its On queue and its
        /// train ID is registered with Multiplayer.
        /// </summary>
        public void Add(Consist consist)
        {
            if (!consists.ContainsKey(consist.Guid))
            {
                this.consists.Add(consist.Guid, consist);
                consist.SpawnTrack.Occupy();
                consist.SpawnTrack.NotifyOccupation(consist);
                consist.onOrdersChange += new OnOrdersChange(consist_onOrdersChange);
                consist.onDriverChanged += new DriverChanged(consist_onDriverChanged);
                consist.On.Enqueue(consist.SpawnTrack);
                this.simulation.Multiplayer.AddKnownID(consist.ID);
                consist.onStopOrStart += new ConsistStopStartChange(consist_onStopOrStart);
            }
        }

        /// <summary>
        /// Relays a consist's stop or start as onConsistStopOrStart through NotifyStopOrStart.
        /// </summary>
        void consist_onStopOrStart(Consist train)
        {
            this.NotifyStopOrStart(train);
        }

        /// <summary>
        /// For consists already placed on track, namely the results of coupling and uncoupling. It
        /// does the same registration and event wiring as Add, but it leaves tracks and the On
        /// queue alone; the caller fills the queue and occupies the tracks beforehand.
        /// </summary>
        public void AddExisting(Consist consist)
        {
            if (!consists.ContainsKey(consist.Guid))
            {
                this.consists.Add(consist.Guid, consist);
                consist.onOrdersChange += new OnOrdersChange(consist_onOrdersChange);
                consist.onStopOrStart += new ConsistStopStartChange(consist_onStopOrStart);
                consist.onDriverChanged += new DriverChanged(consist_onDriverChanged);
                this.simulation.Multiplayer.AddKnownID(consist.ID);
            }
        }

        /// <summary>
        /// Forwards order changes as onMovementOrdersChange, except for consists flagged
        /// ReadyToDie; consist_onDriverChanged below applies the same filter to driver changes.
        /// </summary>
        void consist_onOrdersChange(Consist train)
        {
            if (!train.ReadyToDie)
            {
                this.OrdersChange(train);
            }
        }

        void consist_onDriverChanged(Consist train)
        {
            if (!train.ReadyToDie)
            {
                this.DriverChange(train);
            }
        }

        /// <summary>
        /// Unknown Guids are ignored. The handlers are detached with newly created delegates, which
        /// works because delegate removal matches on target and method.
        /// </summary>
        public void Remove(string guid)
        {
            if (consists.ContainsKey(guid))
            {
                Consist consist = (Consist)this.consists[guid];
                this.consists.Remove(guid);
                this.simulation.Multiplayer.RemoveKnownID(consist.ID);
                consist.onOrdersChange -= new OnOrdersChange(this.consist_onOrdersChange);
                consist.onStopOrStart -= new ConsistStopStartChange(consist_onStopOrStart);
                consist.onDriverChanged -= new DriverChanged(this.consist_onDriverChanged);
            }
        }

        /// <summary>
        /// Enumerates the Consist values only, not the key/value pairs.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return consists.Values.GetEnumerator();
        }
        /// <summary>
        /// Collects consists whose On.Last lies in any of the given visibility groups. The break
        /// adds each consist at most once, and a null list gives an empty result. The local list
        /// shadows the field, which is why the table is reached as this.consists.
        /// </summary>
        internal List<Consist> TrainsInRegion(List<VisibilityGroup> list)
        {
            List<Consist> consists = new List<Consist>();
            if (list == null)
            {
                return consists;
            }
            System.Collections.IDictionaryEnumerator enumerator = this.consists.GetEnumerator();

            while (enumerator.MoveNext())
            {
                Consist c = (Consist)enumerator.Value;
                
                foreach (VisibilityGroup group in list)
                {
                    if (group.MemberTracks.Contains(c.On.Last))
                    {
                        consists.Add(c);
                        break;
                    }
                }
            }

            return consists;
        }

        /// <summary>
        /// For example "Contains 1 consist" or "Contains 3 consists".
        /// </summary>
        public override string ToString()
        {
            return "Contains " + consists.Count.ToString() + " consist" + (consists.Count == 1 ? "" : "s");
        }
        /// <summary>
        /// Reads every TrainTypes row into a VehiclePhysics keyed by the row's ID. Every column is
        /// required: a NULL throws TimeTableException with MissingData, and a value out of range
        /// throws IncorrectData. Either exception stops loading at that row, and the rows before it
        /// stay added.
        /// </summary>
        internal void LoadConsistPhysics(DBXFer transfer)
        {
            DbDataReader reader = transfer.Command("SELECT * FROM TrainTypes");

            while (reader.Read())
            {

                string  name;
                if (!reader.IsDBNull(reader.GetOrdinal("TrainTypeDescription")))
                {
                    name = reader.GetString(reader.GetOrdinal("TrainTypeDescription"));
                }else
                {
                    throw new TimeTable.TimeTableException("TrainTypeDescription cannot be null." ,TimeTable.TimeTableException.Type.MissingData);
                }

                int ident;
                if (!reader.IsDBNull(reader.GetOrdinal("ID")))
                {
                    ident = reader.GetInt32(reader.GetOrdinal("ID"));
                }
                else
                {
                    throw new TimeTable.TimeTableException("ID cannot be null.", TimeTable.TimeTableException.Type.MissingData);
                }

                // Inclusive limits checked below: max deceleration 0 to 1.5, normal deceleration 0
                // to 1, max acceleration 0 to 1.5, acceleration corner 0.1 to 0.9, brake release
                // 10 to 300, emergency brake release 30 to 600. For example, a normal deceleration
                // of 1.2 is rejected and 1.0 passes.
                double maxD;
                if (!reader.IsDBNull(reader.GetOrdinal("TrainTypeMaxDeceleration")))
                {
                    maxD = reader.GetDouble(reader.GetOrdinal("TrainTypeMaxDeceleration"));
                    if (maxD< 0 || maxD > 1.5)
                    {
                        throw new TimeTable.TimeTableException("TrainTypeMaxDeceleration has an invalid value.", TimeTable.TimeTableException.Type.IncorrectData);
                    }
                }
                else
                {
                    throw new TimeTable.TimeTableException("TrainTypeMaxDeceleration cannot be null.", TimeTable.TimeTableException.Type.MissingData);
                }

                double normalD;
                if (!reader.IsDBNull(reader.GetOrdinal("TrainTypeNormalDeceleration")))
                {
                    normalD = reader.GetDouble(reader.GetOrdinal("TrainTypeNormalDeceleration"));
                    if (normalD < 0 || normalD > 1)
                    {
                        throw new TimeTable.TimeTableException("TrainTypeNormalDeceleration has an invalid value.", TimeTable.TimeTableException.Type.IncorrectData);
                    }
                }
                else
                {
                    throw new TimeTable.TimeTableException("TrainTypeNormalDeceleration cannot be null.", TimeTable.TimeTableException.Type.MissingData);
                }

                double maxA;
                if (!reader.IsDBNull(reader.GetOrdinal("TrainTypeMaxAcceleration")))
                {
                    maxA = reader.GetDouble(reader.GetOrdinal("TrainTypeMaxAcceleration"));
                    if (maxA < 0 || maxA > 1.5)
                    {
                        throw new TimeTable.TimeTableException("TrainTypeMaxAcceleration has an invalid value.", TimeTable.TimeTableException.Type.IncorrectData);
                    }
                }
                else
                {
                    throw new TimeTable.TimeTableException("TrainTypeMaxAcceleration cannot be null.", TimeTable.TimeTableException.Type.MissingData);
                }

                double accC;
                if (!reader.IsDBNull(reader.GetOrdinal("TrainTypeAccelerationCorner")))
                {
                    accC = reader.GetDouble(reader.GetOrdinal("TrainTypeAccelerationCorner"));
                    if (accC < 0.1 || accC > 0.9)
                    {
                        throw new TimeTable.TimeTableException("TrainTypeAccelerationCorner has an invalid value.", TimeTable.TimeTableException.Type.IncorrectData);
                    }
                }
                else
                {
                    throw new TimeTable.TimeTableException("TrainTypeAccelerationCorner cannot be null.", TimeTable.TimeTableException.Type.MissingData);
                }

                int brake;
                if (!reader.IsDBNull(reader.GetOrdinal("TrainTimeReleaseBrakes")))
                {
                    brake = reader.GetInt32(reader.GetOrdinal("TrainTimeReleaseBrakes"));
                    if (brake < 10 || brake > 300)
                    {
                        throw new TimeTable.TimeTableException("TrainTimeReleaseBrakes has an invalid value.", TimeTable.TimeTableException.Type.IncorrectData);
                    }
                }
                else
                {
                    throw new TimeTable.TimeTableException("TrainTimeReleaseBrakes cannot be null.", TimeTable.TimeTableException.Type.MissingData);
                }

                int emBrake;
                if (!reader.IsDBNull(reader.GetOrdinal("TrainTimeReleaseEmergencyBrake")))
                {
                    emBrake = reader.GetInt32(reader.GetOrdinal("TrainTimeReleaseEmergencyBrake"));
                    if (emBrake < 30 || emBrake > 600)
                    {
                        throw new TimeTable.TimeTableException("TrainTimeReleaseEmergencyBrake has an invalid value.", TimeTable.TimeTableException.Type.IncorrectData);
                    }
                }
                else
                {
                    throw new TimeTable.TimeTableException("TrainTimeReleaseEmergencyBrake cannot be null.", TimeTable.TimeTableException.Type.MissingData);
                }
                // The constructor's argument order differs from the read order: acceleration comes
                // before normal and max deceleration.
                this.Add(new VehiclePhysics(name, ident, maxA, normalD, maxD, accC, brake, emBrake), ident);
            }
        }

        /// <summary>
        /// Returns one random consist out of the array.
        /// </summary>
        private Consist Random(Random RandomProvider, Consist[] trains)
        {
            // An empty array gives null. Next excludes its upper bound, so any index from 0 to
            // Length-1 can be chosen.
            if (trains.Length > 0)
            {
                return trains[RandomProvider.Next(0, trains.Length)];
            }
            return null;
        }

        /// <summary>
        /// Returns a random consist in the simulation that is eligible for a defect.
        /// Returns null when it cant find an eligible one.
        /// It uses some limitations to prevent edge cases and give a realistic result.
        /// </summary>
        internal Consist RandomDefectable(Random rand)
        {
            Consist train = null;

            List<Consist> validTrains = new List<Consist>();

            System.Collections.IDictionaryEnumerator enumerator = this.consists.GetEnumerator();
            // Caps the scan. Once 1001 consists have been examined the loop stops, and the pick is
            // made from the eligible ones found so far.
            int test = 0;
            while (enumerator.MoveNext())
            {
                Consist c = (Consist)enumerator.Value;

                // A consist is eligible only when all of the following hold: it has a driver, its
                // On queue is not empty, On.Last is neither a spawn point nor a stack track and
                // has no stack in its direction of travel, it is not in the outside area, and it
                // has no defect yet. The On.Last checks are skipped for an empty queue because
                // that case is already excluded.
                bool IsDefectable = true;

                if (c.HasDriver == false)
                { IsDefectable = false; }

                if (c.On.Count == 0)
                { IsDefectable = false; }
                else
                {
                    if (c.On.Last.TrackType == Track.Type.SpawnPoint)
                    { IsDefectable = false; }

                    if (c.On.Last.IsStack)
                    { IsDefectable = false; }

                    if (c.On.Last.Stack(Consist.Veh2Sig(c.CurrentDirection)) != null)
                    { IsDefectable = false; }

                    if (c.IsInOutsideArea)
                    { IsDefectable = false; }
                }
                if (c.TrainHasDefect == true)
                { IsDefectable = false; }

                if (IsDefectable == true)
                {
                    validTrains.Add(c);
                }

                test++;
                if(test>1000)
                {
                    train = null;
                    break;
                }
            }

            // When no consist qualifies the result is null; otherwise Random picks one of the
            // eligible consists.
            if (validTrains.Count > 0)
            {
                train = Random(rand, validTrains.ToArray());
            }
            else
            {
                train = null;
            }

            return train;
        }

        /// <summary>
        /// Returns trains that have a driver, face the given direction and move at or below the
        /// limit s. The limit is 0 by default, so only standing trains qualify, and 11.111 when the
        /// OFFERMOVINGEXPERT setting is on.
        /// </summary>
        internal List<Consist> GetOfferableTrains(Direction direction)
        {
            List<Consist> trains = new List<Consist>();

            double s = 0;
            if ((bool)simulation.Settings["OFFERMOVINGEXPERT"])
            {
                s = 11.111;
            }

            foreach (Consist train in this.ToArray())
            {
                if (train.Speed <= s && train.CurrentDirection == direction && train.HasDriver)
                {
                    trains.Add(train);
                }

            }
            return trains;
        }

        /// <summary>
        /// Unlike GetOfferableTrains, this also skips trains waiting on a stack and accepts trains
        /// facing the other way when their HeadedTowards is empty or, once upper-cased, equals
        /// headedTowards. The argument itself is not upper-cased, so "abc" never matches a train
        /// headed to "abc".
        /// </summary>
        [Obsolete("Replaced with GetOfferableTrains")]
        internal List<Consist> GetOfferableTrainsGoing(Direction direction, string headedTowards)
        {
            List<Consist> trains = new List<Consist>();
            double s = 0;
            if ((Boolean)this.simulation.Settings["OFFERMOVINGEXPERT"]) 
            { 
                s = 11.111; 
            }

            foreach (Consist train in this.ToArray())
            {
                if (train.Speed <= s && !train.WaitingOnStack && train.HasDriver)
                {
                    if (train.CurrentDirection == direction)
                    {
                        trains.Add(train);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(train.HeadedTowards) || headedTowards == train.HeadedTowards.ToUpper())
                        {
                            trains.Add(train);
                        }
                    }
                }
            }
            return trains;
        }

        /// <summary>
        /// Returns every train facing the direction, regardless of speed, driver or destination.
        /// </summary>
        internal List<Consist> GetAnyTrainsGoing(Direction direction)
        {
            List<Consist> trains = new List<Consist>();

            foreach (Consist train in this.ToArray())
            {
                if (train.CurrentDirection == direction)
                {
                    trains.Add(train);
                }
            }
            return trains;
        }

        private void OrdersChange(Consist train)
        {
            if (movementOrdersChange != null)
            {
                movementOrdersChange(train);
            }
        }

        private void DriverChange(Consist train)
        {
            if (consistDriverChange != null)
            {
                consistDriverChange(train);
            }
        }

        /// <summary>
        /// Raises onPushToNoteForm with the track and its list of stabled trains, passed on
        /// unchanged.
        /// </summary>
        internal void StabledInfoToNoteForm(Track track, List<ConsistList.StabledInfo> stabledTrains)
        {
            if (pushToNoteForm != null)
            {
                pushToNoteForm(track, stabledTrains);
            }
        }

        /// <summary>
        /// Rebuilds consists from saved data under the keys Save wrote (their Guids) and wires
        /// their events and Multiplayer IDs. Unlike Add, it neither occupies tracks nor checks for
        /// existing keys. Hashtable.Add throws ArgumentException on a key already present, so Load
        /// expects an empty table, as left by Unload.
        /// </summary>
        internal void Load(SimLoadSave saveObj)
        {
            Consist c;
            foreach (KeyValuePair<string, SimLoadSave.ConsistData> kp in saveObj.consists)
            {
                c = new Consist(simulation, kp.Value);

                this.ConnectOrderEvent(c);
                this.simulation.Multiplayer.AddKnownID(c.ID);
                consists.Add(kp.Key, c);

            }
        }

        /// <summary>
        /// Subscribes the same three handlers that Add and AddExisting attach. Calling it twice for
        /// one consist attaches them twice, and each list event is then raised twice.
        /// </summary>
        internal void ConnectOrderEvent(Consist consist)
        {
            consist.onOrdersChange += new OnOrdersChange(this.consist_onOrdersChange);
            consist.onDriverChanged += new DriverChanged(this.consist_onDriverChanged);
            consist.onStopOrStart += new ConsistStopStartChange(consist_onStopOrStart);
        }

        /// <summary>
        /// Writes each consist's data under its Guid, which is the key Load reads back.
        /// </summary>
        internal void Save(SimLoadSave saveObj)
        {
            SimLoadSave.ConsistData data;
            foreach (Consist consist in consists.Values)
            {
                data = new SimLoadSave.ConsistData();

                consist.Save(ref data);

                saveObj.consists.Add(consist.Guid, data);
            }
        }

        internal void RequestCouple(Consist consist, Consist CoupleTarget, CoupleOrder order)
        {
            DoCouple del = this.DoActualCouple;

            Object[] param = { consist, CoupleTarget, order };

            DelayedDelegate delDel = new DelayedDelegate(del, param, this.simulation.timer.Now);
            this.toDoList.Add(delDel);
        }

        /// <summary>
        /// Queued the same way as RequestCouple, with DoActualFreeShunt as the target.
        /// </summary>
        internal void RequestFreeShunt(Consist consist, FreeShuntOrder order)
        {
            DoFreeShunt del = this.DoActualFreeShunt;

            Object[] param = { consist, order };

            DelayedDelegate delDel = new DelayedDelegate(del, param, this.simulation.timer.Now);
            this.toDoList.Add(delDel);
        }

        private void DoActualFreeShunt(Consist consist,FreeShuntOrder order)
        {
        }
        

        /// <summary>
        /// Replaces consist and its couple target with one new consist. First it resolves the new
        /// ID against today's timetable and builds orders, destination and platform stops from that
        /// item or from SoftOrders. Then it merges physics, vehicles, track queues and distance,
        /// occupies the merged tracks and removes and kills both originals. Finally it registers
        /// the result through AddExisting and sets the timeout, call-in times and any forced move.
        /// </summary>
        private void DoActualCouple(Consist consist, Consist CoupleTarget, CoupleOrder order)
        {
            //MO naar TNV
            string nonExtraID;
            // IsExtra reports whether NewID is an extra run and returns the ID to look up in the
            // timetable. The weekday used for the lookup comes from the simulation clock.
            bool IsExtra = this.simulation.schedule.IsExtra(order.NewID, out nonExtraID);
            DateHelper.Day d = DateHelper.GetDayOfWeek(simulation.timer.Now);
            TimeTableItem resultTrain = this.simulation.schedule.FindItem(nonExtraID, d);

            string headedTowards = UNKNOWN_HEADED_TOWARDS;
            // The merged consist is engineering if either part is; this is overwritten by the
            // timetable item's flag when an item is found.
            bool engineering = consist.IsEngineeringTrain || CoupleTarget.IsEngineeringTrain;

            MovementOrderList resultOrders = null;
            MovementOrderList resultPreparedOrders = null;

            List<PlatformItem> NewPlatformList = new List<PlatformItem>();

            if (resultTrain != null)
            {
                if (!string.IsNullOrEmpty(resultTrain.HeadedTowards))
                {
                    headedTowards = resultTrain.HeadedTowards;
                }
                else
                {
                    headedTowards = UNKNOWN_HEADED_TOWARDS;
                }
                engineering = resultTrain.IsEngineeringTrain;
                // Orders from the timetable item: none for an extra run, none when the schedule
                // has locked orders for NewID or the item sets DoNotTakeMOOnRenumber, and
                // otherwise a new list built from the item's Orders.
                if (IsExtra)
                {
                    resultOrders = new MovementOrderList();
                }
                else
                {
                    if (this.simulation.schedule.TrainOrdersLocked(order.NewID) || resultTrain.DoNotTakeMOOnRenumber)
                    {
                        resultOrders = new MovementOrderList();
                    }
                    else
                    {
                        resultOrders = new MovementOrderList(resultTrain.Orders);
                    }
                }
            
                resultPreparedOrders = new MovementOrderList();

                // Extra runs get each stop copied with its departure set to now. A stop whose
                // Arrive is DateTime.MaxValue becomes DepartOnly and every other stop becomes
                // ArriveDepart, whatever its original type. Regular runs copy arrive, depart and
                // stop type unchanged.
                if (IsExtra)
                {
                    NewPlatformList.Clear();

                    foreach (PlatformItem pfi in resultTrain.PlatformStops)
                    {


                        PlatformItem.PlatformStopType stopType = PlatformItem.PlatformStopType.ArriveDepart;
                        if (pfi.Arrive == DateTime.MaxValue)// freight train, platform stop only requires departure.
                        {
                            stopType = PlatformItem.PlatformStopType.DepartOnly;
                        }
                        NewPlatformList.Add(new PlatformItem(pfi.Platform, pfi.Arrive, this.simulation.timer.Now, stopType, pfi.CardID, pfi.TrainType, pfi.UIInfo));


                    }
                }
                else
                {
                    NewPlatformList.Clear();
                
                    foreach (PlatformItem pfi in resultTrain.PlatformStops)
                    {
                       NewPlatformList.Add(new PlatformItem(pfi.Platform, pfi.Arrive, pfi.Depart, pfi.StopType, pfi.CardID, pfi.TrainType, pfi.UIInfo));
                    }

                }
            }else
            {
                // Without a timetable item, soft orders for NewID are used if there are any.
                // Otherwise both order lists stay null and are replaced by empty lists further
                // down.
                headedTowards = UNKNOWN_HEADED_TOWARDS;

                if (this.simulation.SoftOrders.ContainsKey(order.NewID))
                {
                    resultOrders = new MovementOrderList(this.simulation.SoftOrders[order.NewID]);
                    resultPreparedOrders = new MovementOrderList();
                }

            
            }

            Consist resultant = new Consist(this.simulation, order.NewID, order.Direction, engineering, headedTowards,false);
            if (resultTrain != null)
            {
                Consist.AcquirePath(resultTrain, resultant);
            }
            // The merged consist takes the earlier ExpectedTime of the two parts.
            if (consist.ExpectedTime < CoupleTarget.ExpectedTime)
            {
                resultant.ExpectedTime = consist.ExpectedTime;
            }
            else
            {
                resultant.ExpectedTime = CoupleTarget.ExpectedTime;
            }

            //Instructions naar TNV
            if (resultTrain != null)
            {
                resultant.TrainInstructions = resultTrain.TrainInstructions;
                resultant.StartNX = resultTrain.Start_NX;
                resultant.EndNX = resultTrain.End_NX;
                resultant.SteeringID = resultTrain.Steering_ID;
                resultant.Train_Type = resultTrain.Train_Type;
            }
            else
            {
                // Without a timetable item the train type comes from consist, not from
                // CoupleTarget.
                resultant.Train_Type = consist.Train_Type;
            }


            // Physics for the merged consist are combined from both parts by the two-argument
            // VehiclePhysics constructor.
            VehiclePhysics physics = new VehiclePhysics(consist.Physics, CoupleTarget.Physics);
            resultant.Physics = physics;



                resultant.CurrentOrders = resultOrders ?? new MovementOrderList();
                resultant.PreparedOrders = resultPreparedOrders ?? new MovementOrderList();




                // Left and Right follow consist's own direction. When consist faces Right it is
                // the right part and its CoupleTarget property is the left part; otherwise the
                // roles swap. These lines read the consist.CoupleTarget property, while other
                // lines use the CoupleTarget parameter.
                Consist Left;
                Consist Right;

                if (consist.CurrentDirection == Direction.Right)
                {
                    Left = consist.CoupleTarget;
                    Right = consist;
                }
                else
                {
                    Left = consist;
                    Right = consist.CoupleTarget;
                }

                resultant.Distance = CalculateNewDistanceForCoupled(Left, Right, order);

                //vehicles
                resultant.Vehicles = new RollingStockList(Left.Vehicles, Right.Vehicles, resultant.CurrentDirection);

                //ConsistQueue On
                if (order.Direction == Direction.Right)
                {
                    // For a right-bound result the right part's tracks are enqueued first and the
                    // left part's after them; for a left-bound result the left part's tracks come
                    // first. In both cases a part facing Right has its queue reversed before it is
                    // enqueued.
                    if (Right.CurrentDirection == Direction.Right)
                    {
                        resultant.On.Enqueue(ConsistQueue.Reverse(Right.On));
                    }
                    else
                    {
                        resultant.On.Enqueue(Right.On);
                    }

                    if (Left.CurrentDirection == Direction.Right)
                    {
                        resultant.On.Enqueue(ConsistQueue.Reverse(Left.On));
                    }
                    else
                    {
                        resultant.On.Enqueue(Left.On);
                    }

                }
                else
                {
                    if (Left.CurrentDirection == Direction.Right)
                    {
                        resultant.On.Enqueue(ConsistQueue.Reverse(Left.On));
                    }
                    else
                    {
                        resultant.On.Enqueue(Left.On);
                    }

                    if (Right.CurrentDirection == Direction.Right)
                    {
                        resultant.On.Enqueue(ConsistQueue.Reverse(Right.On));
                    }
                    else
                    {
                        resultant.On.Enqueue(Right.On);
                    }
                }
                // Searches for the next signal from the original parts' track queues, while those
                // consists still exist.
                ComputeLookAhead(resultant, Left, Right, order);

                // Read before consist is killed below; it selects the platform variant of the
                // couple time used for the timeout.
                bool coupledPlatformFlagHolder = consist.CoupledPlatformStop;

                // Sequence from here: the merged tracks are occupied, de-occupation is notified
                // for both old consists, the old consists are removed from the table, their orders
                // are updated, their handlers detached and they are killed. Only after that is the
                // result configured, added, updated and notified as occupying.
                resultant.ConsistMode = Mode.BrakeTesting;

                    for (int i = 0; i < resultant.On.Count; i++)  //occupy
                    {
                        resultant.On[i].Occupy();
                    }

                    // de-notify
                    Consist.NotifyDeoccupation(Left);
                    Consist.NotifyDeoccupation(Right);

                    //remove and kill
                    this.consists.Remove(consist.Guid);
                    // The table is changed directly rather than through Remove, so the old IDs are
                    // not removed from the Multiplayer registry here.
                    this.consists.Remove(consist.CoupleTarget.Guid);

                    consist.UpdateOrders();
                    CoupleTarget.UpdateOrders();

                    consist.onOrdersChange -= new OnOrdersChange(this.OrdersChange);
                    CoupleTarget.onOrdersChange -= new OnOrdersChange(this.OrdersChange);
                    consist.onDriverChanged -= new DriverChanged(this.consist_onDriverChanged);
                    CoupleTarget.onDriverChanged -= new DriverChanged(this.consist_onDriverChanged);

                    consist.Kill();
                    CoupleTarget.Kill();

                    resultant.ConfigureForCoupling();
                    //add,update,occupy

                    this.AddExisting(resultant);

                    resultant.UpdateOrders();

                    Consist.NotifyOccupation(resultant);


                    // Platform stops are set after registration. Then, if On.Last has a platform,
                    // the first unvisited stop at its station is marked visited so that
                    // DoPlatformChecks treats the consist as standing at that stop.
                    resultant.PlatformStops.Clear();
                    resultant.PlatformStops.AddRange(NewPlatformList);
                    resultant.SyncPlatformStops();

                    foreach (PlatformItem pfi in resultant.PlatformStops)
                    {
                        if (resultant.On.Last.HasPlatform && pfi.Platform.Station == resultant.On.Last.Platform.Station && !pfi.Visited)
                        {
                            PlatformItem.RecordVisited(resultant, pfi);
                            break;
                        }

                    }

                    ConsistList.DoPlatformChecks(resultant, this.simulation);


                    // The timeout is the vehicles' couple time multiplied by 1000. CoupleTime is
                    // asked for the platform variant when consist was flagged CoupledPlatformStop
                    // or the result now stands at a platform stop.
                    resultant.SetTimeOut(resultant.Vehicles.CoupleTime(coupledPlatformFlagHolder || resultant.IsAtPlatformStop) * 1000);


                    //Trackcall for depature
                    if (order.UserCreated)
                    {
                        // A user-created order always calls in for departure. The call is
                        // scheduled after the timeout: a shunting call 0 to 29 s later if one is
                        // needed, otherwise a ready-for-departure call 0 to 9 s later. Departure
                        // approval is reset in both cases.
                        order.CallInForDeparture = true;
                    }
                    if (order.CallInForDeparture == true)
                    {
                        if (resultant.CheckIfCallIsNecessaryForShunting())
                        {
                            resultant.TimeToCallForShunting = resultant.TimeOut.AddSeconds(simulation.RandomProvider.Next(30));
                        }
                        else
                        {
                            resultant.TimeToCallReadyForDeparture = resultant.TimeOut.AddSeconds(simulation.RandomProvider.Next(10));
                        }
                        resultant.DepartureApprovedAfterMO = false;
                    }



                    // Descriptors are updated here only when the TNVEXPERT setting is off.
                    resultant.NeedsToExecuteDepartureProcedure = true;
                    if (!(Boolean)resultant.simulation.Settings["TNVEXPERT"])
                    { Consist.UpdateDescriptor(resultant); }


                    // A non-passenger result that is not suitable for stopping is forced to move
                    // off interior track. If On.Last is Interior it heads the opposite way; if
                    // On.First is Interior it keeps its direction. When both are Interior the
                    // second check wins, so it keeps its direction.
                    if (!resultant.IsSuitableForStopping() && !resultant.Vehicles.IsPassengerTrain())
                    {
                        if (resultant.On.Last.TrackType == Track.Type.Interior)
                        {
                            resultant.ForcedMoveToSuitablePlace = true;
                            resultant.ForcedMoveDirectionOriginal = resultant.CurrentDirection;
                            resultant.ForcedMoveDirection = Consist.Opposite(resultant.CurrentDirection);
                        }
                        if (resultant.On.First.TrackType == Track.Type.Interior)
                        {
                            resultant.ForcedMoveToSuitablePlace = true;
                            resultant.ForcedMoveDirectionOriginal = resultant.CurrentDirection;
                            resultant.ForcedMoveDirection = resultant.CurrentDirection;
                        }
                    }

                    //send update to form
                    UpdateTrainUI();
        }


        /// <summary>
        /// Recomputes each stop's reference date from ExpectedTime and, when On.Last has a
        /// platform, decides whether the train is standing at a stop. An ArriveDepart or DepartOnly
        /// stop at that station that is already visited sets the departure time, the waiting state
        /// and the track's platform codes. A stop of any other type sets IsAtPlatformStop with
        /// departure time now, without comparing stations.
        /// </summary>
        internal static void DoPlatformChecks(Consist train,Simulation.Sim simulation)
        {
            for (int i=0;i< train.PlatformStops.Count; i++)
            {
                PlatformItem pfi = train.PlatformStops[i];
                TimeTableItem.ComputeReferenceDate(train.ExpectedTime, pfi);
                if (train.On.Last.HasPlatform)
                {
                    if (pfi.StopType == PlatformItem.PlatformStopType.ArriveDepart ||
                        pfi.StopType == PlatformItem.PlatformStopType.DepartOnly)
                    {
                        if (pfi.Platform.Station == train.On.Last.Platform.Station && pfi.Visited)
                        {
                            DateTime stationTime = pfi.Depart;
                            ConsistQueue ahead = new ConsistQueue();
                            ahead.Enqueue(train.On.Last);
                            ahead.Enqueue(train.Ahead);
                            ConsistQueue.FindSignal(ahead, train.CurrentDirection);

                            train.StationDepartTime = stationTime;
                            train.WaitingReason = WaitState.CanNotMoveAtPlatform;
                            train.IsAtPlatformStop = true;
                            train.On.Last.PlatformTime = pfi.Depart;
                            train.On.Last.TargetPlatformCode = pfi.CardID;
                            train.On.Last.CurrentPlatformCode = pfi.CardID;
                            train.On.Last.CurrentPlatformTrainType = pfi.TrainType;
                            train.On.Last.TargetTrainType = pfi.TrainType;
                            // The first matching visited stop ends the method, so stops after it
                            // in the list do not get their reference date recomputed.
                            return;
                        }
                    }
                    else
                    {
                        // Reached for stop types other than ArriveDepart and DepartOnly. The loop
                        // continues afterwards, so a later matching stop can still overwrite
                        // StationDepartTime.
                        ConsistQueue ahead = new ConsistQueue();
                        ahead.Enqueue(train.On.Last);
                        ahead.Enqueue(train.Ahead);
                        ConsistQueue.FindSignal(ahead, train.CurrentDirection);

                        train.WaitingReason = WaitState.CanNotMoveAtPlatform;
                        train.IsAtPlatformStop = true;
                        train.StationDepartTime = simulation.timer.Now;
                    }
                        
                    
                }
                
            }
        }


        /// <summary>
        /// Sets signalAhead and CurrentSignalSpeed of the merged consist from the first signal
        /// found in order.Direction. Going right, the search uses the right part's tracks: On.Last
        /// plus Ahead if that part faces Right, otherwise On.First plus the reversed Behind. Going
        /// left, the same choice is made for the left part. A proceed signal gives TargetSpeed /
        /// 3.6 (72 gives 20), a stop signal gives 0, and no signal leaves both fields unchanged.
        /// </summary>
        private void ComputeLookAhead (Consist resultant, Consist Left, Consist Right, CoupleOrder order)
        {
            if (order.Direction == Direction.Right)
            {
                Signal sig;
                if (Right.CurrentDirection == Direction.Right)
                {

                    ConsistQueue ahead = new ConsistQueue();
                    ahead.Enqueue(Right.On.Last);
                    ahead.Enqueue(Right.Ahead);
                    sig = ConsistQueue.FindSignal(ahead, Direction.Right);

                }
                else
                {
                    ConsistQueue ahead = new ConsistQueue();
                    ahead.Enqueue(Right.On.First);
                    ahead.Enqueue(ConsistQueue.Reverse(Right.Behind));
                    sig = ConsistQueue.FindSignal(ahead, Direction.Right);
                }

                if (sig != null)
                {
                    resultant.signalAhead = sig;
                    if (sig.IsProceed)
                    {
                        resultant.CurrentSignalSpeed = sig.TargetSpeed / 3.6;
                    }
                    else
                    {
                        resultant.CurrentSignalSpeed = 0;
                    }
                }
            }
            else
            {
                if (Left.CurrentDirection == Direction.Right)
                {
                    ConsistQueue track = new ConsistQueue();
                    track.Enqueue(Left.On.First);
                    track.Enqueue(ConsistQueue.Reverse(Left.Behind));

                    Signal sig2 = ConsistQueue.FindSignal(track, Direction.Left);

                    if (sig2 != null)
                    {
                        resultant.signalAhead = sig2;
                        if (sig2.IsProceed)
                        {
                            resultant.CurrentSignalSpeed = sig2.TargetSpeed / 3.6;
                        }
                        else
                        {
                            resultant.CurrentSignalSpeed = 0;
                        }
                    }
                }
                else
                {
                    ConsistQueue track = new ConsistQueue();
                    track.Enqueue(Left.On.Last);
                    track.Enqueue(Left.Ahead);
                    Signal sig2 = ConsistQueue.FindSignal(track, Direction.Left);

                    if (sig2 != null)
                    {
                        resultant.signalAhead = sig2;
                        if (sig2.IsProceed)
                        {
                            resultant.CurrentSignalSpeed = sig2.TargetSpeed / 3.6;
                        }
                        else
                        {
                            resultant.CurrentSignalSpeed = 0;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// A right-bound result takes the left part's Distance, measured from the opposite end when
        /// that part faces Right. A left-bound result takes the right part's Distance, measured
        /// from the opposite end when that part faces Left. Measuring from the opposite end means
        /// On.Length − Distance − Length; for example 500 − 120 − 200 = 180.
        /// </summary>
        private static double CalculateNewDistanceForCoupled(Consist Left, Consist Right, CoupleOrder order)
        {
            double result;

            if (order.Direction == Direction.Right)
            {
                if (Left.CurrentDirection == Direction.Right)
                {
                    result = Left.On.Length - Left.Distance - Left.Length;
                }
                else
                {
                    result = Left.Distance;
                }
            }
            else
            {
                if (Right.CurrentDirection == Direction.Right)
                {
                    result = Right.Distance;
                }
                else
                {
                    result = Right.On.Length - Right.Distance - Right.Length;
                }
            }

            return result;
        }


        /// <summary>
        /// Queued like RequestCouple; the split happens only when the DelayedDelegate runs
        /// DoActualUnCouple.
        /// </summary>
        internal void RequestUncouple(Consist consist, UncoupleOrder order)
        {
            DoUnCouple del = this.DoActualUnCouple;

            Object[] param = { consist, order };

            DelayedDelegate delDel = new DelayedDelegate(del, param, this.simulation.timer.Now);
            this.toDoList.Add(delDel);
        }

        /// <summary>
        /// Splits consist at order.UncoupleIndex into two new consists, Left and Right, each taking
        /// its ID and direction from the order. Orders, destination, platform stops and physics
        /// come from today's timetable item for each ID where one exists, otherwise from SoftOrders
        /// or the original. The original's track queue is divided at the splitting track, and both
        /// halves are occupied, registered and given signals before the original is despawned and
        /// killed. Timeouts, call-in times and drivers are set last.
        /// </summary>
        private void DoActualUnCouple(Consist consist, UncoupleOrder order)
        {
            // Any exception in the split is caught and discarded. Steps already done stay done,
            // and the caller gets no error.
            try
            {

                //cars 6 length
                //uncouple index 4
                //new train = 2 length
                //old train = 4 length

                bool leftOrdersLocked = false;
                bool rightOrdersLocked = false;
                bool explicitMoLeft = false;
                bool explicitMoRight = false;

                //new id's for new consits
                //left end right are naming conventions to support the office naming convetion
                bool IsExtraLeft = false;
                bool IsExtraRight = false;
                string leftNonExtraID = "";
                // Each side's ID is resolved through IsExtra to the ID used for its timetable
                // lookup.
                IsExtraLeft = this.simulation.schedule.IsExtra(order.LeftID, out leftNonExtraID);
                string rightNonExtraID = "";
                IsExtraRight = this.simulation.schedule.IsExtra(order.RightID, out rightNonExtraID);

                //split rollingstock
                RollingStockList trainVehLeft;
                RollingStockList trainVehRight;
                // The vehicles are split first, and each half's reference direction is then set
                // from the order's direction for that side.
                consist.Vehicles.Split(order.UncoupleIndex, out trainVehLeft, out trainVehRight);

                //set the split rollingstocks reference direction
                trainVehLeft.ReferenceDirection = order.DirectionLeft;
                trainVehRight.ReferenceDirection = order.DirectionRight;

                //for TTI retriveal
                DateHelper.Day d = DateHelper.GetDayOfWeek(simulation.timer.Now);
                TimeTableItem LeftNewTrain = this.simulation.schedule.FindItem(leftNonExtraID, d);
                TimeTableItem RightNewTrain = this.simulation.schedule.FindItem(rightNonExtraID, d);

                //explicit orderlist for each traindcard retriveal
                MovementOrderList leftOrders = null;
                MovementOrderList leftPrepOrders = null;
                MovementOrderList rightOrders = null;
                MovementOrderList rightPrepOrders = null;

                string HeadedTowardsLeft = UNKNOWN_HEADED_TOWARDS;
                string HeadedTowardsRight = UNKNOWN_HEADED_TOWARDS;

                bool engineeringLeft = consist.IsEngineeringTrain;
                bool engineeringRight = consist.IsEngineeringTrain;


                //is left wagon a train? assign mo's
                if (LeftNewTrain != null)
                {
                    // With a timetable item, the side takes the item's HeadedTowards as it is,
                    // even when it is empty. It takes the item's engineering flag only when the
                    // original is not engineering, so an engineering original always yields
                    // engineering halves.
                    HeadedTowardsLeft = LeftNewTrain.HeadedTowards;

                    if (!consist.IsEngineeringTrain)
                    {
                        engineeringLeft = LeftNewTrain.IsEngineeringTrain;
                    }
                }
                else
                {
                    // Without a timetable item, soft orders for the ID become that side's explicit
                    // orders, provided the schedule has not locked that ID's orders. For a locked
                    // ID only the lock is recorded.
                    if (this.simulation.schedule.TrainOrdersLocked(order.LeftID) == false)
                    {
                        if (this.simulation.SoftOrders.ContainsKey(order.LeftID))
                        {
                            leftOrders = new MovementOrderList(this.simulation.SoftOrders[order.LeftID]);
                            leftPrepOrders = new MovementOrderList();
                            explicitMoLeft = true;
                        }
                    }
                    else
                    {
                        leftOrdersLocked = true;
                    }

                }
                //is right wagon a train? assign mo's
                if (RightNewTrain != null)
                {
                    HeadedTowardsRight = RightNewTrain.HeadedTowards;
                    if (!consist.IsEngineeringTrain)
                    {
                        engineeringRight = RightNewTrain.IsEngineeringTrain;
                    }
                }
                else
                {
                    if (this.simulation.schedule.TrainOrdersLocked(order.RightID) == false)
                    {
                        if (this.simulation.SoftOrders.ContainsKey(order.RightID))
                        {
                            rightOrders = new MovementOrderList(this.simulation.SoftOrders[order.RightID]);
                            rightPrepOrders = new MovementOrderList();
                            explicitMoRight = true;
                        }
                    }
                    else
                    {
                        rightOrdersLocked = true;
                    }

                }
                //create new consists
                Consist Left = new Consist(this.simulation, order.LeftID, order.DirectionLeft, engineeringLeft, HeadedTowardsLeft,false);
                Consist Right = new Consist(this.simulation, order.RightID, order.DirectionRight, engineeringRight, HeadedTowardsRight,false);
                if (LeftNewTrain != null)
                {
                    Consist.AcquirePath(LeftNewTrain, Left);
                }
                if (RightNewTrain != null)
                {
                    Consist.AcquirePath(RightNewTrain, Right);
                }
                //set time
                Left.ExpectedTime = consist.ExpectedTime;
                Right.ExpectedTime = consist.ExpectedTime;

                //set instructions and tnv
                if (LeftNewTrain != null)
                {
                    Left.TrainInstructions = LeftNewTrain.TrainInstructions;
                    Left.StartNX = LeftNewTrain.Start_NX;
                    Left.EndNX = LeftNewTrain.End_NX;
                    Left.SteeringID = LeftNewTrain.Steering_ID;
                }
                if (RightNewTrain != null)
                {
                    Right.TrainInstructions = RightNewTrain.TrainInstructions;
                    Right.StartNX = RightNewTrain.Start_NX;
                    Right.EndNX = RightNewTrain.End_NX;
                    Right.SteeringID = RightNewTrain.Steering_ID;
                }
                // set platform stops
                if (LeftNewTrain != null)
                {
                    // Extra runs rebuild their stops as in DoActualCouple, with departure set to
                    // now, and SyncPlatformStops is called after each added stop. Regular runs add
                    // the item's stop list contents and sync once.
                    if (IsExtraLeft)
                    {
                        Left.PlatformStops.Clear();
                        foreach (PlatformItem actualPlatform in LeftNewTrain.PlatformStops)
                        {
                            PlatformItem.PlatformStopType stopType = PlatformItem.PlatformStopType.ArriveDepart;
                            if (actualPlatform.Arrive == DateTime.MaxValue)// freight train, platform stop only requires departure.
                            {
                                stopType = PlatformItem.PlatformStopType.DepartOnly;
                            }
                            Left.PlatformStops.Add(new PlatformItem(actualPlatform.Platform, actualPlatform.Arrive, this.simulation.timer.Now, stopType, actualPlatform.CardID, actualPlatform.TrainType, actualPlatform.UIInfo));
                            Left.SyncPlatformStops();
                        }
                    }
                    else
                    {
                        Left.PlatformStops.Clear();
                        Left.PlatformStops.AddRange(LeftNewTrain.PlatformStops.ToArray());
                        Left.SyncPlatformStops();
                    }
                }
                if (RightNewTrain != null)
                {
                    if (IsExtraRight)
                    {
                        Right.PlatformStops.Clear();
                        foreach (PlatformItem actualPlatform in RightNewTrain.PlatformStops)
                        {
                            PlatformItem.PlatformStopType stopType = PlatformItem.PlatformStopType.ArriveDepart;
                            if (actualPlatform.Arrive == DateTime.MaxValue)// freight train, platform stop only requires departure.
                            {
                                stopType = PlatformItem.PlatformStopType.DepartOnly;
                            }
                            Right.PlatformStops.Add(new PlatformItem(actualPlatform.Platform, actualPlatform.Arrive, this.simulation.timer.Now, stopType, actualPlatform.CardID, actualPlatform.TrainType, actualPlatform.UIInfo));
                            Right.SyncPlatformStops();
                        }
                    }
                    else
                    {
                        Right.PlatformStops.Clear();
                        Right.PlatformStops.AddRange(RightNewTrain.PlatformStops.ToArray());
                        Right.SyncPlatformStops();
                    }
                }


                Left.Vehicles = trainVehLeft;
                Right.Vehicles = trainVehRight;

                //Physics van consistlist afhankelijk van consistmodel
                if (LeftNewTrain != null)
                {
                    // With a timetable item, physics are looked up by its TrainModel. A model
                    // missing from the physics table throws, and the catch below swallows the
                    // exception, ending the split at this point.
                    Left.Physics = this.simulation.consistList.ConsistPhysics(LeftNewTrain.TrainModel);
                    Left.Train_Type = LeftNewTrain.Train_Type;
                }
                else
                {
                    Left.Physics = consist.Physics;
                    Left.Train_Type = consist.Train_Type;
                }
                if (RightNewTrain != null)
                {

                    Right.Physics = this.simulation.consistList.ConsistPhysics(RightNewTrain.TrainModel);
                    Right.Train_Type = RightNewTrain.Train_Type;
                }
                else
                {
                    Right.Physics = consist.Physics;
                    Right.Train_Type = consist.Train_Type;
                }

                //mo's toekennen
                if (RightNewTrain != null)
                {
                    // A side with a timetable item but no soft orders takes the item's orders,
                    // unless that ID's orders are locked, the item sets DoNotTakeMOOnRenumber, or
                    // the item's Train_ID equals the original ID. In those cases it gets an empty
                    // list. Either way the side then counts as explicit.
                    if (!explicitMoRight)
                    {
                        if (!rightOrdersLocked && !RightNewTrain.DoNotTakeMOOnRenumber && RightNewTrain.Train_ID != consist.ID)
                        {
                            rightOrders = new MovementOrderList(RightNewTrain.Orders);
                        }
                        else
                        {
                            rightOrders = new MovementOrderList();
                        }

                        rightPrepOrders = new MovementOrderList();
                        explicitMoRight = true;


                    }
                    else
                    {
                        rightOrders = rightOrders ?? new MovementOrderList();
                        rightPrepOrders = new MovementOrderList();
                    }
                }

                if (LeftNewTrain != null)
                {
                    if (!explicitMoLeft)
                    {
                        if (!leftOrdersLocked && !LeftNewTrain.DoNotTakeMOOnRenumber && LeftNewTrain.Train_ID != consist.ID)
                        {
                            leftOrders = new MovementOrderList(LeftNewTrain.Orders);
                        }
                        else
                        {
                            leftOrders = new MovementOrderList();
                        }

                        leftPrepOrders = new MovementOrderList();
                        explicitMoLeft = true;
                    }
                    else
                    {
                        leftOrders = leftOrders ?? new MovementOrderList();
                        leftPrepOrders = new MovementOrderList();
                    }
                }

                // When neither side got explicit orders, meaning neither had a timetable item or
                // soft orders, the original's orders go to one side. That is the side that alone
                // keeps the original ID; failing that, the side that alone has traction; failing
                // that, Left when the original faced Left and Right otherwise. For example, with
                // both IDs unchanged and traction on both halves, a right-facing original gives
                // its orders to Right.
                if (!explicitMoLeft && !explicitMoRight)
                {
                    if ((Left.ID == consist.ID) ^ (Right.ID == consist.ID))
                    {
                        this.AssignOrders(consist, Left, Right, Left.ID == consist.ID);
                    }
                    else
                    {
                        if (Left.Vehicles.HasTraction ^ Right.Vehicles.HasTraction)
                        {
                            this.AssignOrders(consist, Left, Right, Left.Vehicles.HasTraction);
                        }
                        else
                        {
                            this.AssignOrders(consist, Left, Right, consist.CurrentDirection == Direction.Left);
                        }
                    }

                }
                else
                {
                    // Extra-run sides always start with empty orders, even when orders were
                    // prepared above.
                    if (IsExtraLeft) { Left.CurrentOrders = new MovementOrderList(); Left.PreparedOrders = new MovementOrderList(); } else { Left.CurrentOrders = leftOrders ?? new MovementOrderList(); Left.PreparedOrders = leftPrepOrders ?? new MovementOrderList(); }
                    if (IsExtraRight) { Right.CurrentOrders = new MovementOrderList(); Right.PreparedOrders = new MovementOrderList(); } else { Right.CurrentOrders = rightOrders ?? new MovementOrderList(); Right.PreparedOrders = rightPrepOrders ?? new MovementOrderList(); }
                }

                //ConsistQueue On
                this.ComputeLeftOnTracks(consist, Left, order);
                // Both halves' On queues are cut from the original's queue at the track returned
                // by SplittingTrack; the original is not changed by this.
                this.ComputeRightOnTracks(consist, Right, order);

                for (int i = 0; i < Left.On.Count; i++)
                {
                    Left.On[i].Occupy();
                }
                for (int i = 0; i < Right.On.Count; i++)
                {
                    Right.On[i].Occupy();
                }


                // Distances are measured on the halves' new queues; GetNewLeftDistance and
                // GetNewRightDistance hold the four cases each.
                Left.Distance = GetNewLeftDistance(Left, Right, consist, order);
                Right.Distance = GetNewRightDistance(Left, Right, consist, order);

                PlatformItem leftStartingPlatform = null;
                PlatformItem rightStartingPlatform = null;

                // For each half, the first unvisited stop at the station of its On.Last is found.
                // That stop and every stop before it in the list are then recorded as visited.
                foreach (PlatformItem pfi in Right.PlatformStops)
                {
                    if (Right.On.Last.HasPlatform && pfi.Platform.Station == Right.On.Last.Platform.Station && !pfi.Visited)
                    {
                        PlatformItem.RecordVisited(Right, pfi);
                        rightStartingPlatform = pfi;
                        break;
                    }

                }

                foreach (PlatformItem pfi in Left.PlatformStops)
                {
                    if (Left.On.Last.HasPlatform && pfi.Platform.Station == Left.On.Last.Platform.Station && !pfi.Visited)
                    {
                        PlatformItem.RecordVisited(Left, pfi);
                        leftStartingPlatform = pfi;
                        break;
                    }

                }


                if (leftStartingPlatform != null)
                {
                    for (int j = Left.PlatformStops.IndexOf(leftStartingPlatform); j >= 0; j--)
                    {
                        PlatformItem.RecordVisited(Left, Left.PlatformStops[j]);
                    }
                }
                if (rightStartingPlatform != null)
                {
                    for (int j = Right.PlatformStops.IndexOf(rightStartingPlatform); j >= 0; j--)
                    {
                        PlatformItem.RecordVisited(Right, Right.PlatformStops[j]);
                    }
                }

                ConsistList.DoPlatformChecks(Left, this.simulation);
                ConsistList.DoPlatformChecks(Right, this.simulation);

                Left.ConfigureForUncoupling();
                Right.ConfigureForUncoupling();

                // The halves are registered before the original is removed, so for a short span
                // the table holds all three consists.
                this.AddExisting(Left);
                this.AddExisting(Right);

                Left.UpdateOrders();
                Right.UpdateOrders();

                Consist.NotifyOccupation(Left);
                Consist.NotifyOccupation(Right);

                // Lookahead reads the original's queues and Distance, so it has to run before the
                // original is de-occupied and despawned.
                this.ComputeLookAheadRight(consist, Right, order);
                this.ComputeLookAheadLeft(consist, Left, order);


                //remove original and remove events
                Driver.Type PreviousDriverType = consist.DriverType;
                // Removal of the original runs in this order: de-occupation notice, Despawn,
                // removal from the table, a final UpdateOrders, handler detach and then Kill. Its
                // driver type is read just before this for SetNewDrivers.
                Consist.NotifyDeoccupation(consist);
                this.simulation.Despawn(consist);
                this.consists.Remove(consist.Guid);

                consist.UpdateOrders();

                consist.onOrdersChange -= new OnOrdersChange(this.OrdersChange);
                consist.onDriverChanged -= new DriverChanged(this.consist_onDriverChanged);

                consist.Kill();

                // Each half's timeout is its vehicles' UncoupleTime multiplied by 1000.
                Left.SetTimeOut(Left.Vehicles.UncoupleTime * 1000);
                Right.SetTimeOut(Right.Vehicles.UncoupleTime * 1000);


                //Callin timer for depature
                if (order.UserCreated == true)
                {
                    // A user-created order makes each half with traction call in.
                    if (Left.Vehicles.HasTraction)
                    {
                        order.LeftCallsIn = true;
                    }
                    if (Right.Vehicles.HasTraction)
                    {
                        order.RightCallsIn = true;
                    }
                }

                // Halves made only of cars never schedule calls. For the other halves, a needed
                // shunting call comes 0 to 9 s after the timeout. If no shunting call is needed
                // and the half calls in, a ready-for-departure call comes 0 to 9 s after the
                // timeout and the shunting call is pushed to DateTime.MaxValue.
                if (!Right.Vehicles.IsCarsOnly)
                {
                    if (Right.CheckIfCallIsNecessaryForShunting())
                    {
                        Right.TimeToCallForShunting = Right.TimeOut.AddSeconds(simulation.RandomProvider.Next(10));
                    }
                    else if (order.RightCallsIn == true)
                    {
                        Right.TimeToCallForShunting = DateTime.MaxValue;
                        Right.TimeToCallReadyForDeparture = Right.TimeOut.AddSeconds(simulation.RandomProvider.Next(10));
                        Right.DepartureApprovedAfterMO = false;
                    }
                }

                if (!Left.Vehicles.IsCarsOnly)
                {
                    if (Left.CheckIfCallIsNecessaryForShunting())
                    {
                        Left.TimeToCallForShunting = Left.TimeOut.AddSeconds(simulation.RandomProvider.Next(10));
                    }
                    else if (order.LeftCallsIn == true)
                    {
                        Left.TimeToCallForShunting = DateTime.MaxValue;
                        Left.TimeToCallReadyForDeparture = Left.TimeOut.AddSeconds(simulation.RandomProvider.Next(10));
                        Left.DepartureApprovedAfterMO = false;
                    }
                }
                Left.ConsistMode = Mode.Uncoupling;
                Right.ConsistMode = Mode.Uncoupling;

                //DrivertoTrain
                //set drivertypes
                SetNewDrivers(Left, PreviousDriverType);
                // SetNewDrivers can set TimeToCallForShunting again, this time 0 to 29 s after the
                // timeout, replacing the value set above.
                SetNewDrivers(Right, PreviousDriverType);

                // Only halves that ended up with a driver run the departure procedure.
                if (Left.HasDriver)
                {
                    Left.NeedsToExecuteDepartureProcedure = true;
                }
                if (Right.HasDriver)
                {
                    Right.NeedsToExecuteDepartureProcedure = true;
                }
                //when TNV is off update TNV
                if (!(Boolean)Left.simulation.Settings["TNVEXPERT"])
                {
                    // With TNVEXPERT off, descriptors are updated for each half that is not cars
                    // only. The setting is read through Left's simulation for both halves.
                    if (!Left.Vehicles.IsCarsOnly)
                    {
                        Consist.UpdateDescriptor(Left);
                    }
                    if (!Right.Vehicles.IsCarsOnly)
                    {
                        Consist.UpdateDescriptor(Right);
                    }
                }
                //send updates to UI
                UpdateTrainUI();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// A half of cars only loses its driver. Otherwise an Engineering driver is kept, a valid
        /// train number gets a Train driver, and any other ID gets a Shunt driver. A shunting call
        /// 0 to 29 s after the timeout is scheduled, when needed, for an engineering half with a
        /// valid number and for a new Shunt half. For example, with a previous Train driver, new ID
        /// "12345" gets Train and "A12" gets Shunt.
        /// </summary>
        private static void SetNewDrivers(Consist newTrain, Driver.Type PreviousDriver)
        {
            if (newTrain.Vehicles.IsCarsOnly)
            {
                newTrain.HasDriver = false;
                newTrain.DriverType = Driver.Type.None;
            }
            else
            {
                if (IsValidTrainNumber(newTrain.ID))
                {
                    if (PreviousDriver == Driver.Type.Engineering)
                    {
                        newTrain.DriverType = PreviousDriver;

                        if (newTrain.CheckIfCallIsNecessaryForShunting())
                        {
                            newTrain.TimeToCallForShunting = newTrain.TimeOut.AddSeconds(newTrain.simulation.RandomProvider.Next(30));
                        }
                    }
                    else
                    {
                        newTrain.DriverType = Driver.Type.Train;
                    }
                }
                else
                {
                    if (PreviousDriver == Driver.Type.Engineering)
                    {
                        newTrain.DriverType = PreviousDriver;
                    }
                    else
                    {
                        newTrain.DriverType = Driver.Type.Shunt;

                        if (newTrain.CheckIfCallIsNecessaryForShunting())
                        {
                            newTrain.TimeToCallForShunting = newTrain.TimeOut.AddSeconds(newTrain.simulation.RandomProvider.Next(30));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Valid means non-empty, at most six characters, and accepted by StringHelper.IsNumeric.
        /// For example, "123456" passes, while "1234567" and "" do not.
        /// </summary>
        public static bool IsValidTrainNumber(string id)
        {
            bool regulier;

            if (id == "" || id == null)
            {
                regulier = false;

            }
            else
            {
                if (id.Length > 6 || !StringHelper.IsNumeric(id))
                {
                    regulier = false;
                }
                else
                {
                    regulier = true;
                }
            }
            return regulier;
        }

        /// <summary>
        /// Cuts the left half's queue out of the original's On between the splitting track and one
        /// end of the original: its First end when the original faces Right, its Last end when it
        /// faces Left. The left half's direction decides which endpoint is passed to SubLength
        /// first.
        /// </summary>
        private void ComputeLeftOnTracks(Consist consist, Consist Left, UncoupleOrder order)
        {
            Track splittingTrack = SplittingTrack(consist, order);
            ConsistQueue queueLeft;
            if (consist.CurrentDirection == Direction.Right)
            {
                if (order.DirectionLeft == Direction.Right)
                {
                    queueLeft = ConsistQueue.SubLength(consist.On, consist.On.First, splittingTrack);
                }
                else
                {
                    queueLeft = ConsistQueue.SubLength(consist.On, splittingTrack, consist.On.First);
                }
            }
            else
            {
                if (order.DirectionLeft == Direction.Right)
                {
                    queueLeft = ConsistQueue.SubLength(consist.On, consist.On.Last, splittingTrack);
                }
                else
                {
                    queueLeft = ConsistQueue.SubLength(consist.On, splittingTrack, consist.On.Last);
                }
            }
            Left.On = queueLeft;
        }

        /// <summary>
        /// Mirror of ComputeLeftOnTracks for the right half, using the other end of the original's
        /// queue: Last when the original faces Right, First otherwise.
        /// </summary>
        private void ComputeRightOnTracks(Consist consist, Consist Right, UncoupleOrder order)
        {
            Track splittingTrack = SplittingTrack(consist, order);
            ConsistQueue queueRight;
            if (consist.CurrentDirection == Direction.Right)
            {
                if (order.DirectionRight == Direction.Right)
                {
                    queueRight = ConsistQueue.SubLength(consist.On, consist.On.Last, splittingTrack);
                }
                else
                {
                    queueRight = ConsistQueue.SubLength(consist.On, splittingTrack, consist.On.Last);
                }
            }
            else
            {
                if (order.DirectionRight == Direction.Right)
                {
                    queueRight = ConsistQueue.SubLength(consist.On, consist.On.First, splittingTrack);
                }
                else
                {
                    queueRight = ConsistQueue.SubLength(consist.On, splittingTrack, consist.On.First);
                }
            }

            Right.On = queueRight;
        }

        /// <summary>
        /// Hands consist.CurrentOrders to Left when condition is true and to Right otherwise. The
        /// other half gets an empty list, and both halves get empty prepared orders.
        /// </summary>
        private void AssignOrders(Consist consist, Consist Left, Consist Right, bool condition)
        {
            if (condition)
            {
                Left.CurrentOrders = consist.CurrentOrders;
                Right.CurrentOrders = new MovementOrderList();
            }
            else
            {
                Right.CurrentOrders = consist.CurrentOrders;
                Left.CurrentOrders = new MovementOrderList();
            }

            Right.PreparedOrders = new MovementOrderList();
            Left.PreparedOrders = new MovementOrderList();
        }

        /// <summary>
        /// Walks the original's queue backwards from its last track, summing track lengths until
        /// the sum reaches the free length beyond the consist (On.Length − Distance − Length) plus
        /// the vehicle length SubLength returns at the uncouple index. It returns the track where
        /// that happens. For example, with tracks of 100, 200 and 150, On.Length 450, Distance 50
        /// and Length 300, the free length is 100 and the target 220; the 150 track sums to 150 and
        /// the 200 track to 350, so On[1] is returned. An empty queue or a target of zero or less
        /// gives null.
        /// </summary>
        private static Track SplittingTrack(Consist consist, UncoupleOrder order)
        {
            int rightLength = consist.Vehicles.SubLength(order.UncoupleIndex);
            double totalLength = consist.On.Length - consist.Distance - consist.Length;
            double queryLength = totalLength + rightLength;
            double summedLength = 0;
            Track splittingTrack = null;
            for (int i = consist.On.Count - 1; summedLength < queryLength && i >= 0; i--)
            {
                splittingTrack = consist.On[i];
                summedLength += splittingTrack.Length;
            }
            return splittingTrack;
        }

        /// <summary>
        /// When the left half faces Left it keeps the original's Distance (original facing Right)
        /// or consistLeft, the measure from the other end (original facing Left). When it faces
        /// Right it gets the caller's rightQueue length minus that same measure minus the half's
        /// vehicle length; for example 400 − 50 − 120 = 230.
        /// </summary>
        private double GetNewLeftDistance(Consist Left, Consist Right, Consist consist, UncoupleOrder order)
        {
            ConsistQueue leftQueue, rightQueue;
            ComputeSplitQueues(consist, order, out leftQueue, out rightQueue);

            double consistLeft = consist.On.Length - consist.Length - consist.Distance;
            double result;
            //Computing distances
            if (consist.CurrentDirection == Direction.Right)
            {
                if (order.DirectionLeft == Direction.Right)
                {
                    result = rightQueue.Length - consist.Distance - Left.Vehicles.Length;
                }
                else
                {
                    result = consist.Distance;
                }
            }
            else
            {
                if (order.DirectionLeft == Direction.Right)
                {
                    result = rightQueue.Length - consistLeft - Left.Vehicles.Length;
                }
                else
                {
                    result = consistLeft;
                }
            }

            return result;
        }

        /// <summary>
        /// When the right half faces Right it keeps consistLeft (original facing Right) or Distance
        /// (original facing Left). When it faces Left it gets leftQueue's length minus that same
        /// measure minus the half's vehicle length.
        /// </summary>
        private static double GetNewRightDistance(Consist Left, Consist Right, Consist consist, UncoupleOrder order)
        {
            ConsistQueue leftQueue, rightQueue;
            ComputeSplitQueues(consist, order, out leftQueue, out rightQueue);

            //Computing distances
            double consistLeft = consist.On.Length - consist.Length - consist.Distance;
            double result;
            if (consist.CurrentDirection == Direction.Right)
            {
                if (order.DirectionRight == Direction.Right)
                {
                    result = consistLeft;
                }
                else
                {
                    result = leftQueue.Length - consistLeft - Right.Vehicles.Length;
                }
            }
            else
            {
                if (order.DirectionRight == Direction.Right)
                {
                    result = consist.Distance;
                }
                else
                {
                    result = leftQueue.Length - consist.Distance - Right.Vehicles.Length;
                }
            }

            return result;
        }

        /// <summary>
        /// Splits the original's On at the splitting track, with start and end taken from its First
        /// and Last ends according to its direction. The out parameters are declared rightQueue
        /// then leftQueue, while Split fills leftQueue then rightQueue. Every caller here passes
        /// (out leftQueue, out rightQueue), so the caller's rightQueue receives Split's fifth
        /// argument and its leftQueue the sixth.
        /// </summary>
        private static void ComputeSplitQueues(Consist consist, UncoupleOrder order, out ConsistQueue rightQueue, out ConsistQueue leftQueue)
        {
            Track splittingTrack = SplittingTrack(consist, order);
            Track start, end;
            if (consist.CurrentDirection == Direction.Right)
            {
                end = consist.On.Last;
                start = consist.On.First;
            }
            else
            {
                end = consist.On.First;
                start = consist.On.Last;
            }

            ConsistQueue.Split(consist.On, start, splittingTrack, end, out leftQueue, out rightQueue);
        }

        /// <summary>
        /// Finds the next signal for the left half in its own direction. A right-facing half
        /// searches from the caller's leftQueue plus Ahead when the original faced Right, otherwise
        /// from On.Last plus Ahead. A left-facing half searches from On.First plus the reversed
        /// Behind when the original faced Right, otherwise from On.Last plus Ahead. The result,
        /// even null, goes to SetCurrentSignalPerceived, and speed is set as in ComputeLookAhead.
        /// </summary>
        private void ComputeLookAheadLeft(Consist original, Consist Left, UncoupleOrder order)
        {
            ConsistQueue leftQueue, rightQueue;
            ComputeSplitQueues(original, order, out leftQueue, out rightQueue);

            ConsistQueue totalLookAheadQueue = new ConsistQueue();
            Signal sig;

            if (order.DirectionLeft == Direction.Right)
            {
                if (original.CurrentDirection == Direction.Right)
                {
                    totalLookAheadQueue.Enqueue(leftQueue);
                    totalLookAheadQueue.Enqueue(original.Ahead);
                    sig = ConsistQueue.FindSignal(totalLookAheadQueue, Direction.Right);
                }
                else
                {
                    totalLookAheadQueue.Enqueue(original.On.Last);
                    totalLookAheadQueue.Enqueue(original.Ahead);
                    sig = ConsistQueue.FindSignal(totalLookAheadQueue, Direction.Right);
                }
            }
            else
            {
                if (original.CurrentDirection == Direction.Right)
                {
                    totalLookAheadQueue.Enqueue(original.On.First);
                    totalLookAheadQueue.Enqueue(ConsistQueue.Reverse(original.Behind));
                    sig = ConsistQueue.FindSignal(totalLookAheadQueue, Direction.Left);
                }
                else
                {
                    totalLookAheadQueue.Enqueue(original.On.Last);
                    totalLookAheadQueue.Enqueue(original.Ahead);
                    sig = ConsistQueue.FindSignal(totalLookAheadQueue, Direction.Left);
                }
            }

            Left.SetCurrentSignalPerceived(sig);
            if (sig != null)
            {
                Left.signalAhead = sig;
                if (sig.IsProceed)
                {
                    Left.CurrentSignalSpeed = sig.TargetSpeed / 3.6;
                }
                else
                {
                    Left.CurrentSignalSpeed = 0;
                }
            }
        }

        /// <summary>
        /// For the right half: facing Right, it searches from On.Last plus Ahead (original facing
        /// Right) or On.Last plus the reversed Behind. Facing Left, it searches from On.First plus
        /// the reversed Behind (original facing Right) or from the caller's rightQueue plus Ahead.
        /// </summary>
        private void ComputeLookAheadRight(Consist original, Consist Right, UncoupleOrder order)
        {
            ConsistQueue leftQueue, rightQueue;
            ComputeSplitQueues(original, order, out leftQueue, out rightQueue);

            ConsistQueue totalLookAheadQueue = new ConsistQueue();
            Signal sig;
            if (order.DirectionRight == Direction.Right)
            {
                if (original.CurrentDirection == Direction.Right)
                {
                    totalLookAheadQueue.Enqueue(original.On.Last);
                    totalLookAheadQueue.Enqueue(original.Ahead);
                    sig = ConsistQueue.FindSignal(totalLookAheadQueue, Direction.Right);
                }
                else
                {
                    totalLookAheadQueue.Enqueue(original.On.Last);
                    totalLookAheadQueue.Enqueue(ConsistQueue.Reverse(original.Behind));
                    sig = ConsistQueue.FindSignal(totalLookAheadQueue, Direction.Right);
                }
            }
            else
            {
                if (original.CurrentDirection == Direction.Right)
                {
                    totalLookAheadQueue.Enqueue(original.On.First);
                    totalLookAheadQueue.Enqueue(ConsistQueue.Reverse(original.Behind));
                    sig = ConsistQueue.FindSignal(totalLookAheadQueue, Direction.Left);
                }
                else
                {
                    totalLookAheadQueue.Enqueue(rightQueue);
                    totalLookAheadQueue.Enqueue(original.Ahead);
                    sig = ConsistQueue.FindSignal(totalLookAheadQueue, Direction.Left);
                }
            }

            Right.SetCurrentSignalPerceived(sig);
            if (sig != null)
            {
                Right.signalAhead = sig;
                if (sig.IsProceed)
                {
                    Right.CurrentSignalSpeed = sig.TargetSpeed / 3.6;
                }
                else
                {
                    Right.CurrentSignalSpeed = 0;
                }
            }
        }

        /// <summary>
        /// Raises onCoupleUncouple without arguments; both DoActualCouple and DoActualUnCouple end
        /// with this call.
        /// </summary>
        public void UpdateTrainUI()
        {
            if (coupleUncouple != null)
            {
                this.coupleUncouple();
            }
        }

        /// <summary>
        /// Acts only when the consist is at a platform stop. It looks in previousStops for a
        /// visited stop at the station of On.Last, limited to ArriveOnly stops unless UserTriggered
        /// is set. If one is found, it marks the consist's DepartOnly stop at that station as
        /// visited.
        /// </summary>
        internal static void HandoverPlatformStops(Consist consist, PlatformItemList previousStops, bool UserTriggered)
        {

            // bugfix: for station stop coupling, original and actual platform stops are both set visited, which is inconsistent
            // it will prompt the driver to depart, while at the same time being able to pass a station on depart only (or goodstrain) stop

            if (consist.IsAtPlatformStop)
            {
                #region bugfix
                PlatformItem current = previousStops.Find(pfi => pfi.Platform.Station == consist.On.Last.Platform.Station && pfi.Visited && pfi.StopType == PlatformItem.PlatformStopType.ArriveOnly);
                if (UserTriggered)
                {
                    current = previousStops.Find(pfi => pfi.Platform.Station == consist.On.Last.Platform.Station && pfi.Visited);
                }

                if (current != null)
                {
                    PlatformItem departOnlyStop = consist.PlatformStops.Find(pfi => pfi.StopType == PlatformItem.PlatformStopType.DepartOnly
                        && pfi.Platform.Station == current.Platform.Station);

                    if (departOnlyStop != null)
                    {
                        PlatformItem.RecordVisited(consist, departOnlyStop);
                    }
                }
                #endregion bugfix
            }
        }

        /// <summary>
        /// Raises onConsistModeChange with the train ID and current ConsistMode; the next two
        /// methods do the same for the station departure time and the start of the departure
        /// procedure.
        /// </summary>
        internal void ModeChange(Consist consist)
        {
            if (consistModeChange != null)
            {
                consistModeChange(consist.ID, consist.ConsistMode);
            }
        }
        internal void StationDepartSet(Consist consist)
        {
            if (consistSetStationDepart != null)
            {
                consistSetStationDepart(consist.ID, consist.StationDepartTime);
            }
        }
        internal void DepartureProcedureStarted(Consist consist)
        {
            if (consistDepartStarted != null)
            {
                consistDepartStarted(consist.ID);
            }
        }

        /// <summary>
        /// Matches only On.Last, unlike TrainOnTrack, and returns the first such consist in
        /// enumeration order or null.
        /// </summary>
        internal Consist GetTrainOnTrack(Track spawnTrack)
        {
            Consist consist = null;

            System.Collections.IDictionaryEnumerator enumerator = consists.GetEnumerator();

            while (enumerator.MoveNext())
            {

                if (((Consist)enumerator.Value).On.Last == spawnTrack)
                {
                    consist = (Consist)enumerator.Value;
                    break;
                }
            }

            return consist;
        }

        /// <summary>
        /// Returns every consist whose On contains the track; the local list shadows the consists
        /// field.
        /// </summary>
        internal List<Consist> GetTrainsOccupyingTrack(Track track)
        {
            List<Consist> consists = new List<Consist>();

            System.Collections.IDictionaryEnumerator enumerator = this.consists.GetEnumerator();

            while (enumerator.MoveNext())
            {
                ConsistQueue c = (enumerator.Value as Consist).On;
                if (c.Contains(track))
                {
                    consists.Add(enumerator.Value as Consist);
                }

            }

            return consists;
        }

        /// <summary>
        /// Calls Unload on each consist and then empties both tables. The physics table is emptied
        /// as well, so LoadConsistPhysics must run again before ConsistPhysics is used.
        /// </summary>
        public void Unload()
        {
            System.Collections.IDictionaryEnumerator enumerator = this.consists.GetEnumerator();

            while (enumerator.MoveNext())
            {
                Consist c = (Consist)enumerator.Value;

                c.Unload();
                c.onOrdersChange -= new OnOrdersChange(this.OrdersChange);
                c.onDriverChanged -= new DriverChanged(this.consist_onDriverChanged);
            }

            this.consists.Clear();
            this.consistPhysics.Clear();
        }

        /// <summary>
        /// callerID is looked up through WithID, so it must be a consist's Guid; an unknown Guid
        /// does nothing.
        /// </summary>
        public void ConnectConversation(CommConversation conversation, string resultType, string callerID)
        {
            Consist c = this.WithID(callerID);
            if (c != null)
            {
                c.ConnectConversation(conversation, resultType);
            }
        }

        /// <summary>
        /// Unit 0 gives false without scanning. Any other unit gives true when some consist has
        /// that Unit.
        /// </summary>
        internal bool ContainsUnit(int unit)
        {
            bool ret = false;
            if (unit != 0)
            {
                System.Collections.IDictionaryEnumerator enumerator = consists.GetEnumerator();

                while (enumerator.MoveNext())
                {
                    Consist c = (Consist)enumerator.Entry.Value;

                    if (c.Unit == unit)
                    {
                        ret = true;
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Each consist is added once, at the first of the given tracks found in its On queue.
        /// </summary>
        internal List<Consist> GetTrainsOnTracks(List<Track> tracks)
        {
            List<Consist> consists = new List<Consist>();

            System.Collections.IDictionaryEnumerator enumerator = this.consists.GetEnumerator();

            while (enumerator.MoveNext())
            {
                Consist c = (Consist)enumerator.Entry.Value;
                foreach (Track track in tracks)
                {
                    if (c.On.Contains(track))
                    {
                        consists.Add(c);
                        break;
                    }
                }



            }

            return consists;
        }
    }
}
