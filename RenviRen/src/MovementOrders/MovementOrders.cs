/*
 * Holds a train's sequence of movement orders and the per-station permissions that decide which
 * kinds of order may be given. MovementOrderList is a linked list that chains each appended order
 * to the one before it through PredecessorID. Its copy constructors clone each order through that
 * order's own copy constructor, chosen by kind. Permissions maps station names to a station-wide
 * set of Allow/Deny values and to one set per track. A fresh set starts at Allow for every kind,
 * and queries create missing entries as they go.
 */
using System;
using System.Collections.Generic;
using RenviRen.Infrastructure;
using RenviRen.MovementOrders.FreeShunting;

namespace RenviRen.MovementOrders
{
    /// <summary>
    /// The hiding RemoveFirst and AddLast below only run when the call is made through a
    /// MovementOrderList reference. A call through a LinkedList&lt;MovementOrder&gt; reference goes
    /// to the base methods and skips the PredecessorID upkeep.
    /// </summary>
    public class MovementOrderList : LinkedList<MovementOrder>
    {
        public MovementOrderList()
        {
        }

        /// <summary>
        /// Clones each source order instead of sharing it. Null input gives an empty list.
        /// </summary>
        public MovementOrderList(IEnumerable<MovementOrder> list)
        {
            if (list != null)
            {
                foreach (MovementOrder order in list)
                {
                    this.AddNew(order);
                }

            }
        }

        /// <summary>
        /// Builds a new List snapshot in list order on each read. Later changes to this list are
        /// not reflected in it.
        /// </summary>
        public List<MovementOrder> AsList
        {
            get
            {
                List<MovementOrder> list = new List<MovementOrder>();
                LinkedList<MovementOrder>.Enumerator enumerator = this.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    list.Add(enumerator.Current);
                }
                return list;
            }
        }

        /// <summary>
        /// Same cloning as the IEnumerable constructor, but walks the LinkedList enumerator
        /// directly.
        /// </summary>
        public MovementOrderList(LinkedList<MovementOrder> list)
        {
            if (list != null)
            {
                for (LinkedList<MovementOrder>.Enumerator enumerator = list.GetEnumerator(); enumerator.MoveNext();)
                {
                    this.AddNew(enumerator.Current);
                }
            }
        }

        /// <summary>
        /// Picks the copy constructor from MovementKind and casts with as, so an order's runtime
        /// type must match its kind. Clones go through base.AddLast, so they keep their original
        /// PredecessorID instead of being relinked. A kind with no case here is left out of the new
        /// list.
        /// </summary>
        private void AddNew(MovementOrder order)
        {
            switch (order.MovementKind)
            {
                case MovementOrder.Kind.Couple:
                    base.AddLast(new CoupleOrder(order as CoupleOrder));
                    break;
                case MovementOrder.Kind.Renumber:
                    base.AddLast(new RenumberOrder(order as RenumberOrder));
                    break;
                case MovementOrder.Kind.Turnaround:
                    base.AddLast(new TurnaroundOrder(order as TurnaroundOrder));
                    break;
                case MovementOrder.Kind.Uncouple:
                    base.AddLast(new UncoupleOrder(order as UncoupleOrder));
                    break;
                case MovementOrder.Kind.Call:
                    base.AddLast(new CallOrder(order as CallOrder));
                    break;
                case MovementOrder.Kind.ChangeDriver:
                    base.AddLast(new ChangeDriverOrder(order as ChangeDriverOrder));
                    break;
                case MovementOrder.Kind.SpotCars:
                    base.AddLast(new SpotCarsOrder(order as SpotCarsOrder));
                    break;
                case MovementOrder.Kind.SpotCarsSpecify:
                    base.AddLast(new SpotCarsSpecifyOrder(order as SpotCarsSpecifyOrder));
                    break;
                case MovementOrder.Kind.StableCars:
                    base.AddLast(new StableCarsOrder(order as StableCarsOrder));
                    break;
                case MovementOrder.Kind.PullUp:
                    base.AddLast(new PullUpOrder(order as PullUpOrder));
                    break;
                case MovementOrder.Kind.StopShort:
                    base.AddLast(new StopShortOrder(order as StopShortOrder));
                    break;
                case MovementOrder.Kind.StopAhead:
                    base.AddLast(new StopAheadOrder(order as StopAheadOrder));
                    break;
                case MovementOrder.Kind.SwitchLock:
                    base.AddLast(new SwitchLockOrder(order as SwitchLockOrder));
                    break;
                case MovementOrder.Kind.Spur:
                    base.AddLast(new SpurOrder(order as SpurOrder));
                    break;
                case MovementOrder.Kind.TimeTableAssignment:
                    base.AddLast(new TimeTableAssignmentOrder(order as TimeTableAssignmentOrder));
                    break;
                case MovementOrder.Kind.ChangePassengers:
                    base.AddLast(new ChangePassengers(order as ChangePassengers));
                    break;
                case MovementOrder.Kind.Target:
                    base.AddLast(new TargetOrder(order as TargetOrder));
                    break;
            }
        }
        /// <summary>
        /// Does nothing on an empty list. After the removal, the new head gets PredecessorID -1,
        /// the value this class uses for "no predecessor".
        /// </summary>
        public new void RemoveFirst()
        {
            if (Count > 0)
                base.RemoveFirst();

            if (Count > 0)
                First.Value.PredecessorID = -1;
        }

        /// <summary>
        /// Changes the order that is passed in. If the list is [ID 5, ID 7], appending sets
        /// PredecessorID to 7; on an empty list it is set to -1.
        /// </summary>
        public new void AddLast(MovementOrder order)
        {
            if (Count > 0)
                order.PredecessorID = Last.Value.ID;
            else
                order.PredecessorID = -1;

            base.AddLast(order);
        }

        /// <summary>
        /// Linear scan that stops at the first order of the given kind. An empty list gives false.
        /// </summary>
        public bool Has(MovementOrder.Kind kind)
        {
            LinkedList<MovementOrder>.Enumerator enumerator = this.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (enumerator.Current.MovementKind == kind)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public class Permissions
    {
        public enum Value
        {
            Allow,
            Deny
        }

        #region Nachgeschlagene Liste

        /// <summary>
        /// Keyed by station name. Entries are created on demand by the Ensure methods, including
        /// during the read-only-looking Allowed calls.
        /// </summary>
        private Dictionary<string, StationPermissions> actualPermissions = new Dictionary<string, StationPermissions>();

        //Entscheidet über die Permissions
        //Benannt in <Station Name> / <Permission (ValueSet)>
        private class StationPermissions
        {
            private string stationName;

            public string StationName       //Dictionarykeyname
            {
                get { return stationName; }
                set { stationName = value; }
            }

            private ValueSet values = new ValueSet();

            public ValueSet Values
            {
                get { return values; }
                set { values = value; }
            }

            private Dictionary<Infrastructure.Track, ValueSet> trackValues = new Dictionary<Infrastructure.Track, ValueSet>();

            public Dictionary<Infrastructure.Track, ValueSet> TrackValues
            {
                get { return trackValues; }
                set { trackValues = value; }
            }

            public StationPermissions(string station)
            {
                this.StationName = station;
            }

            /// <summary>
            /// Looks up the dictionary directly, so a missing track throws KeyNotFoundException.
            /// Callers in Permissions run EnsureTrackExists first.
            /// </summary>
            public ValueSet this[Track index]
            {
                get
                {
                    return TrackValues[index];
                }
                set
                {
                    TrackValues[index] = value;
                }
            }
        }

        /// <summary>
        /// Adds a Permission to the <see cref="RenviRen.MovementOrders.Permissions"/>.
        /// </summary>
        /// <param name="station">Station name</param>
        /// <param name="track">Track to set permission</param>
        /// <param name="kind">Kind of <see cref="RenviRen.MovementOrders.MovementOrder"/></param>
        /// <param name="value">new value</param>
        public void Set(string station, Track track, MovementOrder.Kind kind, Value value)
        {
            // Creates the station and track entries if needed, so the indexer chain below cannot
            // miss.
            EnsureTrackExists(station, track);
            actualPermissions[station][track][kind] = value;
        }

        /// <summary>
        /// Adds a Permission to the <see cref="RenviRen.MovementOrders.Permissions"/> for the whole station.
        /// </summary>
        /// <param name="station">Station name</param>
        /// <param name="kind">Kind of <see cref="RenviRen.MovementOrders.MovementOrder"/></param>
        /// <param name="value">new value</param>
        public void Set(string station, MovementOrder.Kind kind, Value value)
        {
            // Changes only the station-wide set. Track sets keep their values until Set(station,
            // track) copies the station values over them.
            EnsureStationExists(station);
            actualPermissions[station].Values[kind] = value;
        }

        private void EnsureStationExists(string station)
        {
            if (!this.actualPermissions.ContainsKey(station))
            {
                this.actualPermissions.Add(station, new StationPermissions(station));
            }
        }

        /// <summary>
        /// Overwrites every kind in the track's set with the station-wide value. For example, if
        /// the station denies Couple, the track now denies Couple even if it was allowed before.
        /// </summary>
        public void Set(string station, Track track)
        {
            EnsureTrackExists(station, track);
            // Enum.GetValues covers every kind. Kinds the ValueSet setter has no case for are
            // ignored.
            foreach (MovementOrder.Kind kind in Enum.GetValues(typeof(MovementOrder.Kind)))
            {
                actualPermissions[station][track][kind] = actualPermissions[station].Values[kind];
            }
        }

        /// <summary>
        /// True if at least one track of the station allows the kind. The station-wide set is not
        /// consulted. A station with no tracks gives false, and an unknown station is added as
        /// empty.
        /// </summary>
        public bool Allowed(string station, MovementOrder.Kind kind)
        {
            EnsureStationExists(station);
            bool result = false;
            foreach (KeyValuePair<Track, ValueSet> pair in actualPermissions[station].TrackValues)
            {
                if (pair.Value[kind] == Value.Allow)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// An unknown track is created with a fresh ValueSet. Because Allow is the enum's default
        /// value, the first query for any kind on it returns true.
        /// </summary>
        public bool Allowed(string station, Track track, MovementOrder.Kind kind)
        {
            EnsureTrackExists(station, track);
            return actualPermissions[station][track][kind] == Value.Allow;
        }

        /// <summary>
        /// True unless some track denies the kind, so a station with no tracks gives true. This is
        /// the opposite of Allowed for the same empty case.
        /// </summary>
        public bool AllowedAll(string station, MovementOrder.Kind kind)
        {
            EnsureStationExists(station);
            bool result = true;
            foreach (KeyValuePair<Track, ValueSet> pair in actualPermissions[station].TrackValues)
            {
                if (pair.Value[kind] == Value.Deny)
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Adds the station first so the TrackValues lookup below always finds it.
        /// </summary>
        private void EnsureTrackExists(string station, Track track)
        {
            EnsureStationExists(station);
            if (!this.actualPermissions[station].TrackValues.ContainsKey(track))
            {
                this.actualPermissions[station].TrackValues.Add(track, new ValueSet());
            }
        }

        /// <summary>
        /// Holds one Allow/Deny value per order kind. Every field starts at the enum default,
        /// Allow. Only the indexer writes values, through the private setters.
        /// </summary>
        private class ValueSet
        {
            private Value turnaround, couple, uncouple, renumber, call, changeDriver,
                spotCars, spotCarsSpecify, stableCars, pullUp, stopShort,
                stopAhead, switchLock, spur, timeTableAssignment, changePassengers, target;

            public Value TurnAround
            {
                get { return turnaround; }
                private set { turnaround = value; }
            }

            public Value Couple
            {
                get { return couple; }
                private set { couple = value; }
            }

            public Value Uncouple
            {
                get { return uncouple; }
                private set { uncouple = value; }
            }

            public Value Renumber
            {
                get { return renumber; }
                private set { renumber = value; }
            }

            public Value Call
            {
                get { return call; }
                private set { call = value; }
            }

            public Value ChangeDriver
            {
                get { return changeDriver; }
                private set { changeDriver = value; }
            }

            public Value SpotCars
            {
                get { return spotCars; }
                private set { spotCars = value; }
            }

            public Value SpotCarsSpecify
            {
                get { return spotCarsSpecify; }
                private set { spotCarsSpecify = value; }
            }

            public Value StableCars
            {
                get { return stableCars; }
                private set { stableCars = value; }
            }

            public Value PullUp
            {
                get { return pullUp; }
                private set { pullUp = value; }
            }

            public Value StopShort
            {
                get { return stopShort; }
                private set { stopShort = value; }
            }

            public Value StopAhead
            {
                get { return stopAhead; }
                private set { stopAhead = value; }
            }

            public Value SwitchLock
            {
                get { return switchLock; }
                private set { switchLock = value; }
            }

            public Value Spur
            {
                get { return spur; }
                private set { spur = value; }
            }

            public Value TimeTableAssignment
            {
                get { return timeTableAssignment; }
                private set { timeTableAssignment = value; }
            }

            public Value ChangePassengers
            {
                get { return changePassengers; }
                private set { changePassengers = value; }
            }

            public Value Target
            {
                get { return target; }
                private set { target = value; }
            }

            public Value this[MovementOrder.Kind index]
            {
                get
                {
                    switch (index)
                    {
                        case MovementOrder.Kind.Couple:
                            return Couple;
                        case MovementOrder.Kind.Renumber:
                            return Renumber;
                        case MovementOrder.Kind.Turnaround:
                            return TurnAround;
                        case MovementOrder.Kind.Uncouple:
                            return Uncouple;
                        case MovementOrder.Kind.Call:
                            return Call;
                        case MovementOrder.Kind.ChangeDriver:
                            return ChangeDriver;
                        case MovementOrder.Kind.SpotCars:
                            return SpotCars;
                        case MovementOrder.Kind.SpotCarsSpecify:
                            return SpotCarsSpecify;
                        case MovementOrder.Kind.StableCars:
                            return StableCars;
                        case MovementOrder.Kind.PullUp:
                            return PullUp;
                        case MovementOrder.Kind.StopShort:
                            return StopShort;
                        case MovementOrder.Kind.StopAhead:
                            return StopAhead;
                        case MovementOrder.Kind.SwitchLock:
                            return SwitchLock;
                        case MovementOrder.Kind.Spur:
                            return Spur;
                        case MovementOrder.Kind.TimeTableAssignment:
                            return TimeTableAssignment;
                        case MovementOrder.Kind.ChangePassengers:
                            return ChangePassengers;
                        case MovementOrder.Kind.Target:
                            return Target;
                        default:
                            // Kinds with no field read as Allow.
                            return Value.Allow;
                    }
                }
                set
                {
                    // Kinds with no field fall through without effect, so setting them to Deny is
                    // silently lost.
                    switch (index)
                    {
                        case MovementOrder.Kind.Couple:
                            Couple = value;
                            break;
                        case MovementOrder.Kind.Renumber:
                            Renumber = value;
                            break;
                        case MovementOrder.Kind.Turnaround:
                            TurnAround = value;
                            break;
                        case MovementOrder.Kind.Uncouple:
                            Uncouple = value;
                            break;
                        case MovementOrder.Kind.Call:
                            Call = value;
                            break;
                        case MovementOrder.Kind.ChangeDriver:
                            ChangeDriver = value;
                            break;
                        case MovementOrder.Kind.SpotCars:
                            SpotCars = value;
                            break;
                        case MovementOrder.Kind.SpotCarsSpecify:
                            SpotCarsSpecify = value;
                            break;
                        case MovementOrder.Kind.StableCars:
                            StableCars = value;
                            break;
                        case MovementOrder.Kind.PullUp:
                            PullUp = value;
                            break;
                        case MovementOrder.Kind.StopShort:
                            StopShort = value;
                            break;
                        case MovementOrder.Kind.StopAhead:
                            StopAhead = value;
                            break;
                        case MovementOrder.Kind.SwitchLock:
                            SwitchLock = value;
                            break;
                        case MovementOrder.Kind.Spur:
                            Spur = value;
                            break;
                        case MovementOrder.Kind.TimeTableAssignment:
                            TimeTableAssignment = value;
                            break;
                        case MovementOrder.Kind.ChangePassengers:
                            ChangePassengers = value;
                            break;
                        case MovementOrder.Kind.Target:
                            Target = value;
                            break;
                    }
                }
            }
        }

        #endregion
    }
}
