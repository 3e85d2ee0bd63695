/*
 * Loads movement orders from the MovementOrders table, chains them through their predecessor ids,
 * and attaches each chain to a timetable item or keeps it by train id. LoadOrders runs one query
 * per MovementOrder.Kind value and passes each reader to the parser that GetOrderParser returns
 * for that kind. Each parser reads its rows, resolves the train id with ComputeTrainID (or the
 * same rule inline), checks the validity period with CheckPeriod, and appends in-period orders to
 * the shared MovementOrders list. Once every kind is read, LinkOrders builds the chains from
 * orders without a predecessor and hands them to the schedule or to SoftOrders. The file also
 * holds a synchronized event accessor for notepad data and the CanSave property.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using RenviRen.Comm;
using RenviRen.Drivers;
using RenviRen.GamePlay;
using RenviRen.GamePlay.FreeShunting;
using RenviRen.Infrastructure;
using RenviRen.MovementOrders;
using RenviRen.MovementOrders.FreeShunting;
using RenviRen.Simulation.Scenarios;
using RenviRen.TimeTable;
using RenviRen.Vehicles;
using Common.Parsing;
using System.Data;
using RenviRen.Simulation;
using System.Data.Common;

namespace RenviRen.Simulation
{
    public partial class Sim
    {
        #region SITUATION LOADING - ORDERS ORDERS' ORDERS

        /// <summary>
        /// Reads a nullable date column by name. On DB null it leaves value at DateTime.MinValue,
        /// or throws a MissingData TimeTableException when throwIfNull is true. The field and table
        /// names are used only to build that error message and to look up the column ordinal.
        /// </summary>
        private void GetDateTime(DbDataReader reader, out DateTime value, string field, string table, bool throwIfNull)
        {
            // The out parameter must be assigned on every path, so MinValue is set first and
            // stands for "absent" when nulls are allowed, as with NewDriverPrepTime.
            value = DateTime.MinValue;
            if (!reader.IsDBNull(reader.GetOrdinal(field))) value = reader.GetDateTime(reader.GetOrdinal(field));
            else if (throwIfNull) throw new TimeTableException("'" + field + "' cannot be null in table '" + table + "'.", TimeTableException.Type.MissingData);
        }

        /// <summary>
        /// queries, assigns and links the MovementOrders to the respective TimeTableItems.
        /// The MovementOrders are built upon the data in the DataTable parameter.
        /// </summary>
        /// <param name="transfer">DBXfer to read the DataTable from</param>
        public void LoadOrders(Scenarios.SituationScenario scenario, DBXFer transfer)
        {
            // Both collections are recreated before the Loading check, so any earlier orders and
            // soft orders are dropped even when the method returns early.
            MovementOrders = new List<MovementOrder>();
            SoftOrders = new Dictionary<string, MovementOrderList>();

            // While Loading is set, nothing is queried and both collections stay empty.
            if (Loading)
                return;

            // The parser is held as a plain Delegate and is called through DynamicInvoke, so its
            // argument types are checked only at run time.
            Delegate OrderParser;
            DbDataReader reader = null;
            // The static MovementOrder.Simulation refers to this Sim only while the parse loop
            // runs. It is reset to null right after the loop.
            MovementOrder.Simulation = this;
            // Enum.GetValues returns the kinds in ascending numeric order. MovementOrders
            // therefore ends up grouped by kind in that order, which decides which order
            // GetNextOrder finds first.
            foreach (MovementOrder.Kind orderKind in Enum.GetValues(typeof(MovementOrder.Kind)))
            {
                // A new reader is opened for each kind and replaces the previous one in the
                // variable. After the loop, the variable holds the reader of the last kind.
                reader = transfer.Command(SelectAllOrdersOfType(orderKind));
                // A null parser means rows of this kind are not read and produce no orders.
                OrderParser = GetOrderParser(orderKind);
                // Each parser takes an DbDataReader. DynamicInvoke fails at run time if a
                // delegate's signature differs from this.
                if (OrderParser != null) OrderParser.DynamicInvoke(reader);
            }
            // Cleared once all parsers have run, so order objects created later do not see this
            // Sim through the static field.
            MovementOrder.Simulation = null;
            // Disposes the reader that the variable holds at this point, which is the one opened
            // for the last kind.
            reader.Dispose();

            // Linking must follow the whole parse loop, because a successor can be of a different
            // kind and is loaded in a later pass.
            LinkOrders();
            // Runs after LinkOrders so the schedule filters the orders that have just been
            // attached to its items.
            schedule.FilterRejectedOrders();
        }

        /// <summary>
        /// Builds the query from the numeric value of the kind. For example, a kind with value 3
        /// gives "SELECT * FROM MovementOrders WHERE MovementType = 3". Because the argument is an
        /// enum, only a number is inserted into the text.
        /// </summary>
        private string SelectAllOrdersOfType(MovementOrder.Kind kind)
        {
            return "SELECT * FROM MovementOrders WHERE MovementType = " + (int)kind;
        }

        /// <summary>
        /// Builds one MovementOrderList per head order, that is, each order whose PredecessorID is
        /// -1. It then appends successors found by GetNextOrder until none is left. The walk stops
        /// only when no order names the current one as its predecessor, so the data must not
        /// contain cycles. An order whose predecessor was not loaded, for example because it was
        /// out of period, is neither a head nor a successor and joins no chain.
        /// </summary>
        private void LinkOrders()
        {
            // Look for the MovementOrders that do not have a Predecessor
            for (int i = 0; i < MovementOrders.Count; i++)
            {
                // Every order is visited, but only heads start a chain. Later orders are reached
                // through the successor walk.
                MovementOrder order = MovementOrders[i];
                // -1 marks the first order of a chain.
                if (order.PredecessorID == -1)
                {
                    // A fresh list per head, so chains never share a list instance at this point.
                    MovementOrderList orders = new MovementOrderList();
                    orders.AddLast(order);

                    // Now subsequently search the succeeding MovementOrder until there are none left
                    MovementOrder nextOrder = null;
                    // current advances one step per iteration. The loop ends on the first null
                    // successor, and that null is not added.
                    MovementOrder current = order;
                    do
                    {
                        // GetNextOrder returns the first match in list order. If two orders name
                        // the same predecessor, only the first is chained, and the other is never
                        // reached.
                        nextOrder = GetNextOrder(current.ID);
                        current = nextOrder;

                        // Only a found successor is appended, so the list always starts with the
                        // head and contains no nulls.
                        if (nextOrder != null)
                            orders.AddLast(nextOrder);
                    } while (nextOrder != null);

                    // Finally, hang on the list to all related TimeTableItems 
                    // searching their Train_ID by the _SOFT orders train id.

                    MovementOrder firstOrder = orders.First.Value;
                    // The timetable item is looked up by the train id of the chain's head, which
                    // ComputeTrainID may already have mapped from a hard id.
                    TimeTableItem item = schedule.Find(firstOrder.Train_ID);

                    // A found item receives the chain. A chain with no matching item is kept in
                    // SoftOrders under its train id instead.
                    if (item != null)
                    {
                        // The DB ids only veto the attachment when the item has a positive DB_ID.
                        // Example: item DB_ID 0 → attached; item 12 and order 12 → attached; item
                        // 12 and order 15 → not attached.
                        bool hang = true;
                        // Check if the db id's match.
                        if (item.DB_ID > 0 && item.DB_ID != firstOrder.DB_ID)
                            hang = false;
                        
                        // The item's Orders is replaced by this chain's list, so a later chain for
                        // the same item replaces an earlier one.
                        if (hang) item.Orders = orders;
                    }
                    else
                    {
                        // The first chain stored for a train id is kept. Later chains with the
                        // same train id and no timetable item are not stored.
                        if (!SoftOrders.ContainsKey(firstOrder.Train_ID)) SoftOrders.Add(firstOrder.Train_ID, orders);
                    }

                    // A second lookup uses both the train id and the head's DB_ID, independent of
                    // the outcome above.
                    item = null;
                    // This lookup can return the same item as Find above or a different one.
                    item = schedule.FindItem(firstOrder.Train_ID, firstOrder.DB_ID);
                    // The found item gets a new MovementOrderList built from the chain. When both
                    // lookups hit the same item, this assignment is the one that remains.
                    if (item != null) item.Orders = new MovementOrderList(orders);
                }
            }
        }

        /// <summary>
        /// Linear scan returning the first order whose PredecessorID equals ID, or null when there
        /// is none. LinkOrders calls it once per step of each chain, so linking costs on the order
        /// of the chain length times the list size.
        /// </summary>
        private MovementOrder GetNextOrder(int ID)
        {
            // Stays null when no order follows ID, which is what ends the walk in LinkOrders.
            MovementOrder succOrder = null;
            // Check all MovementOrders
            for (int i = 0; i < MovementOrders.Count; i++)
            {
                // Do they have a succeeding MovementOrder
                if (MovementOrders[i].PredecessorID == ID)
                {
                    // The break keeps the first match, so list order decides between duplicates.
                    succOrder = MovementOrders[i];
                    break;
                }
            }
            return succOrder;
        }

        /// <summary>
        /// Parses renumbering rows. RenumberUpdatesTNV must be non-null or a MissingData
        /// TimeTableException is thrown. Every row is fully read before the period check, so a row
        /// outside its period can still throw on missing data.
        /// </summary>
        private void LoadRenumbering(DbDataReader reader)
        {
            while (reader.Read())
            {
                // Starts true because CheckPeriod can only clear it, never set it.
                bool OrderIsInPeriod = true;

                int ID;
                string Train_ID_SOFT = "";
                // -1 means "no hard train id" to ComputeTrainID, which then keeps the soft id.
                int Train_ID_HARD = -1;
                string Train_ID = "";
                int Predecessor_ID;
                string RenumberID;
                string TrackName = "";
                string Location = "";
                bool RenumberUpdatesTNV = false;

                GetInt32(reader, out ID, "ID", "MovementOrders", true);
                GetInt32(reader, out Train_ID_HARD, "Train_ID_HARD", "MovementOrders", false);
                GetString(reader, out Train_ID_SOFT, "Train_ID_SOFT", "MovementOrders", true);
                GetInt32(reader, out Predecessor_ID, "Predecessor_ID", "MovementOrders", true);
                GetString(reader, out RenumberID, "RenumberID", "MovementOrders", true);
                GetString(reader, out TrackName, "OrderTrack", "MovementOrders", false);
                GetString(reader, out Location, "OrderLocation", "MovementOrders", true);
                // An explicit null check, because reading a DB null as a boolean would fail.
                if (!reader.IsDBNull(reader.GetOrdinal("RenumberUpdatesTNV"))) RenumberUpdatesTNV = reader.GetBoolean(reader.GetOrdinal("RenumberUpdatesTNV"));
                else throw new TimeTableException("RenumberUpdatesTNV cannot be null in table 'MovementOrders'.", TimeTableException.Type.MissingData);

                // Runs after all fields are read, so a malformed out-of-period row still aborts
                // the load.
                CheckPeriod(reader, ref OrderIsInPeriod);
                // Train_ID becomes the timetable item's train id when the hard id resolves,
                // otherwise the soft id.
                ComputeTrainID(Train_ID_SOFT, Train_ID_HARD, ref Train_ID);

                RenumberOrder order = new RenumberOrder(ID, Train_ID, Predecessor_ID, RenumberID, TrackName,
                    Location, RenumberUpdatesTNV, Train_ID_HARD);

                // Out-of-period rows are discarded after parsing and never take part in linking.
                if (OrderIsInPeriod) MovementOrders.Add(order);
            }
        }

        /// <summary>
        /// Parses turnaround rows. Unlike most parsers, it accepts a null OrderLocation and leaves
        /// Location empty. It also resolves the train id inline instead of through ComputeTrainID.
        /// </summary>
        private void LoadTurnarounds(DbDataReader reader)
        {
            while (reader.Read())
            {
                bool OrderIsInPeriod = true;

                int ID;
                string Train_ID_SOFT = "";
                int Train_ID_HARD = -1;
                string Train_ID;
                int Predecessor_ID;
                string TrackName = "";
                string Location = "";
                GetInt32(reader, out ID, "ID", "MovementOrders", true);
                GetInt32(reader, out Train_ID_HARD, "Train_ID_HARD", "MovementOrders", false);
                GetString(reader, out Train_ID_SOFT, "Train_ID_SOFT", "MovementOrders", true);
                GetInt32(reader, out Predecessor_ID, "Predecessor_ID", "MovementOrders", true);
                GetString(reader, out TrackName, "OrderTrack", "MovementOrders", false);
                // A null location does not throw here and leaves Location as "".
                if (!reader.IsDBNull(reader.GetOrdinal("OrderLocation")))
                    Location = reader.GetString(reader.GetOrdinal("OrderLocation"));

                // Same rule as ComputeTrainID: a non-negative hard id whose item exists gives that
                // item's train id. Otherwise, or when the item is missing, the soft id is used.
                if (Train_ID_HARD >= 0)
                {
                    // Looked up in the schedule by hard id, so the timetable must already be
                    // loaded for the mapping to apply.
                    TimeTableItem it = schedule.FindItem(Train_ID_HARD);
                    if (it == null)
                        Train_ID = Train_ID_SOFT;
                    else
                        Train_ID = it.Train_ID;
                }
                else
                    Train_ID = Train_ID_SOFT;

                // Called after the train id is resolved. The result decides only whether the order
                // is added.
                CheckPeriod(reader, ref OrderIsInPeriod);

                // This constructor takes Predecessor_ID before Train_ID, unlike most other order
                // constructors in this file.
                TurnaroundOrder order = new TurnaroundOrder(ID, Predecessor_ID, Train_ID, TrackName, Location, Train_ID_HARD);

                if (OrderIsInPeriod) MovementOrders.Add(order);
            }
        }

        /// <summary>
        /// Parses coupling rows. The partner id, the new combined id and the direction are
        /// required, and each throws a MissingData TimeTableException when null.
        /// </summary>
        private void LoadCoupling(DbDataReader reader)
        {
            while (reader.Read())
            {
                bool OrderIsInPeriod = true;

                int ID;
                string Train_ID_SOFT = "";
                int Train_ID_HARD = -1;
                string Train_ID = "";
                int Predecessor_ID;
                string Location = "";
                string TrackName = "";
                string Partner_ID;
                string Newcomb_ID;
                RenviRen.Vehicles.Direction Direction;

                // Neither flag is read from the row, so every loaded couple order receives false
                // for both.
                bool _Left_ = false;
                bool HasSwapped = false;

                GetInt32(reader, out ID, "ID", "MovementOrders", true);
                GetInt32(reader, out Train_ID_HARD, "Train_ID_HARD", "MovementOrders", false);
                GetString(reader, out Train_ID_SOFT, "Train_ID_SOFT", "MovementOrders", true);
                GetString(reader, out Location, "OrderLocation", "MovementOrders", true);
                GetString(reader, out TrackName, "OrderTrack", "MovementOrders", false);
                GetInt32(reader, out Predecessor_ID, "Predecessor_ID", "MovementOrders", true);
                // Required: a null partner id aborts the whole load.
                if (!reader.IsDBNull(reader.GetOrdinal("CoupleID_Partner"))) Partner_ID = reader.GetString(reader.GetOrdinal("CoupleID_Partner"));
                else throw new TimeTableException("CoupleID_Partner cannot be null in table 'MovementOrders'.", TimeTableException.Type.MissingData);
                if (!reader.IsDBNull(reader.GetOrdinal("CoupleNewID"))) Newcomb_ID = reader.GetString(reader.GetOrdinal("CoupleNewID"));
                else throw new TimeTableException("CoupleNewID cannot be null in table 'MovementOrders'.", TimeTableException.Type.MissingData);
                if (!reader.IsDBNull(reader.GetOrdinal("CoupleDirection")))
                {
                    // The integer maps to two directions: 0 gives Left and any other value gives
                    // Right. For example, 0 → Left and 1 or 5 → Right.
                    if (reader.GetInt32(reader.GetOrdinal("CoupleDirection")) == 0) Direction = RenviRen.Vehicles.Direction.Left;
                    else Direction = RenviRen.Vehicles.Direction.Right;
                }
                else throw new TimeTableException("CoupleDirection cannot be null in table 'MovementOrders'.", TimeTableException.Type.MissingData);

                // The period is checked only after every required field has been validated.
                CheckPeriod(reader, ref OrderIsInPeriod);
                ComputeTrainID(Train_ID_SOFT, Train_ID_HARD, ref Train_ID);

                CoupleOrder order = new CoupleOrder(ID, Train_ID, Predecessor_ID, Location, TrackName,
                    Partner_ID, Newcomb_ID, Direction, _Left_, HasSwapped, Train_ID_HARD);

                if (OrderIsInPeriod) MovementOrders.Add(order);
            }
        }

        /// <summary>
        /// Parses uncoupling rows. The left and right ids, the index, both directions and both
        /// calls-in flags are required. The per-side vehicle indexes are not read from the row and
        /// stay 0.
        /// </summary>
        private void LoadUncoupling(DbDataReader reader)
        {
            while (reader.Read())
            {
                bool OrderIsInPeriod = true;

                int ID;
                string Train_ID_SOFT = "";
                int Train_ID_HARD = -1;
                string Train_ID = "";
                int Predecessor_ID;
                string Location = "";
                string TrackName = "";
                string LeftID, RightID;
                int UncoupleIndex = 0;
                RenviRen.Vehicles.Direction LeftDirection, RightDirection;

                // Both vehicle indexes are passed as 0 for every loaded uncouple order.
                int UncoupleLeftVehicleIndex = 0;
                int UncoupleRightVehicleIndex = 0;

                GetInt32(reader, out ID, "ID", "MovementOrders", true);
                GetInt32(reader, out Train_ID_HARD, "Train_ID_HARD", "MovementOrders", false);
                GetString(reader, out Train_ID_SOFT, "Train_ID_SOFT", "MovementOrders", true);
                GetInt32(reader, out Predecessor_ID, "Predecessor_ID", "MovementOrders", true);
                GetString(reader, out TrackName, "OrderTrack", "MovementOrders", false);
                GetString(reader, out Location, "OrderLocation", "MovementOrders", true);

                if (!reader.IsDBNull(reader.GetOrdinal("UncoupleLeftID"))) LeftID = reader.GetString(reader.GetOrdinal("UncoupleLeftID"));
                else throw new TimeTableException("UncoupleLeftID cannot be null in table 'MovementOrders'.", TimeTableException.Type.MissingData);
                
                if (!reader.IsDBNull(reader.GetOrdinal("UncoupleRightID"))) RightID = reader.GetString(reader.GetOrdinal("UncoupleRightID"));
                else throw new TimeTableException("UncoupleRightID cannot be null in table 'MovementOrders'.", TimeTableException.Type.MissingData);
                
                // The split index is required and is read as a 32-bit integer.
                if (!reader.IsDBNull(reader.GetOrdinal("UncoupleIndex"))) UncoupleIndex = reader.GetInt32(reader.GetOrdinal("UncoupleIndex"));
                else throw new TimeTableException("UncoupleLeftIndex cannot be null in table 'MovementOrders'.", TimeTableException.Type.MissingData);
                
                if (!reader.IsDBNull(reader.GetOrdinal("UncoupleLeftDirection")))
                {
                    // Same mapping as coupling: 0 gives Left and any non-zero value gives Right.
                    if (reader.GetInt32(reader.GetOrdinal("UncoupleLeftDirection")) == 0) LeftDirection = RenviRen.Vehicles.Direction.Left;
                    else LeftDirection = RenviRen.Vehicles.Direction.Right;
                }
                else throw new TimeTableException("UncoupleLeftDirection cannot be null in table 'MovementOrders'.", TimeTableException.Type.MissingData);
                
                if (!reader.IsDBNull(reader.GetOrdinal("UncoupleRightDirection")))
                {
                    // Each side's direction is read independently, so the two sides can have the
                    // same direction.
                    if (reader.GetInt32(reader.GetOrdinal("UncoupleRightDirection")) == 0) RightDirection = RenviRen.Vehicles.Direction.Left;
                    else RightDirection = RenviRen.Vehicles.Direction.Right;
                }
                else throw new TimeTableException("UncoupleRightDirection cannot be null in table 'MovementOrders'.", TimeTableException.Type.MissingData);
                
                // Declared without a default. The throw in the else branch guarantees it is
                // assigned before use.
                bool UncoupleLeftCallsIn;
                if (!reader.IsDBNull(reader.GetOrdinal("UncoupleLeftCallsIn"))) UncoupleLeftCallsIn = reader.GetBoolean(reader.GetOrdinal("UncoupleLeftCallsIn"));
                else throw new TimeTableException("UncoupleLeftCallsIn cannot be null in table 'MovementOrders'.", TimeTableException.Type.MissingData);
                
                bool UncoupleRightCallsIn;
                if (!reader.IsDBNull(reader.GetOrdinal("UncoupleRightCallsIn"))) UncoupleRightCallsIn = reader.GetBoolean(reader.GetOrdinal("UncoupleRightCallsIn"));
                else throw new TimeTableException("UncoupleRightCallsIn cannot be null in table 'MovementOrders'.", TimeTableException.Type.MissingData);
                

                // Period and train id are handled the same way as in the other parsers, after all
                // fields are validated.
                CheckPeriod(reader, ref OrderIsInPeriod);
                ComputeTrainID(Train_ID_SOFT, Train_ID_HARD, ref Train_ID);

                // The argument order must match the UncoupleOrder constructor: the track comes
                // before the location here.
                UncoupleOrder order = new UncoupleOrder(ID, Train_ID, Predecessor_ID, TrackName, Location,
                    LeftID, RightID, UncoupleIndex, LeftDirection, RightDirection, UncoupleLeftVehicleIndex,
                    UncoupleRightVehicleIndex, UncoupleLeftCallsIn, UncoupleRightCallsIn, Train_ID_HARD);

                if (OrderIsInPeriod) MovementOrders.Add(order);
            }
        }

        /// <summary>
        /// Parses calling rows, which carry only the fields common to all orders: id, predecessor,
        /// hard and soft train ids, track and location.
        /// </summary>
        private void LoadCalling(DbDataReader reader)
        {
            while (reader.Read())
            {
                bool OrderIsInPeriod = true;
                int ID;
                string Train_ID_SOFT = "";
                int Train_ID_HARD = -1;
                string Train_ID = "";
                int Predecessor_ID;
                string Location = "";
                string TrackName = "";

                GetInt32(reader, out ID, "ID", "MovementOrders", true);
                GetInt32(reader, out Predecessor_ID, "Predecessor_ID", "MovementOrders", true);
                GetInt32(reader, out Train_ID_HARD, "Train_ID_HARD", "MovementOrders", false);
                GetString(reader, out Train_ID_SOFT, "Train_ID_SOFT", "MovementOrders", true);
                GetString(reader, out TrackName, "OrderTrack", "MovementOrders", false);
                GetString(reader, out Location, "OrderLocation", "MovementOrders", true);

                CheckPeriod(reader, ref OrderIsInPeriod);
                ComputeTrainID(Train_ID_SOFT, Train_ID_HARD, ref Train_ID);

                // Track comes before location in this constructor, as in UncoupleOrder.
                CallOrder order = new CallOrder(ID, Train_ID, Predecessor_ID, TrackName, Location, Train_ID_HARD);

                if (OrderIsInPeriod) MovementOrders.Add(order);
            }
        }

        /// <summary>
        /// Parses driver-change rows. The new driver type and preparation time are optional. The
        /// type defaults to Train, and the time defaults to DateTime.MinValue when the column is
        /// null.
        /// </summary>
        private void LoadChangeDriver(DbDataReader reader)
        {
            while (reader.Read())
            {
                bool OrderIsInPeriod = true;

                int ID;
                string Train_ID_SOFT = "";
                int Train_ID_HARD = -1;
                string Train_ID = "";
                int Predecessor_ID;
                string Location = "";
                string TrackName = "";
                // Train is the fallback type whenever the stored value is below 0.
                Driver.Type NewDriverType = Driver.Type.Train;
                DateTime NewDriverPrepTime = DateTime.MinValue;

                GetInt32(reader, out ID, "ID", "MovementOrders", true);
                GetInt32(reader, out Predecessor_ID, "Predecessor_ID", "MovementOrders", true);
                GetInt32(reader, out Train_ID_HARD, "Train_ID_HARD", "MovementOrders", false);
                GetString(reader, out Train_ID_SOFT, "Train_ID_SOFT", "MovementOrders", true);
                GetString(reader, out TrackName, "OrderTrack", "MovementOrders", false);
                GetString(reader, out Location, "OrderLocation", "MovementOrders", true);

                CheckPeriod(reader, ref OrderIsInPeriod);
                ComputeTrainID(Train_ID_SOFT, Train_ID_HARD, ref Train_ID);

                // Read as an int and cast afterwards, so the value is not checked against the
                // defined Driver.Type members.
                int NewDriverTypeInt = 0;
                GetInt32(reader, out NewDriverTypeInt, "NewDriverType", "MovementOrders", false);
                // Any value from 0 up is cast directly. For example, 2 becomes (Driver.Type)2, and
                // -1 gives Train.
                if (NewDriverTypeInt > -1) NewDriverType = (Driver.Type)NewDriverTypeInt;
                else NewDriverType = Driver.Type.Train;
                // Passing false lets a null preparation time through as DateTime.MinValue.
                GetDateTime(reader, out NewDriverPrepTime, "NewDriverPrepTime", "MovementOrders", false);

                ChangeDriverOrder order = new ChangeDriverOrder(ID, Train_ID, Predecessor_ID,
                    TrackName, Location, Train_ID_HARD, NewDriverType, NewDriverPrepTime);

                if (OrderIsInPeriod) MovementOrders.Add(order);
            }
        }

        /// <summary>
        /// Reads nothing from the reader, so rows of this kind produce no orders.
        /// </summary>
        private void LoadSwitchLock(DbDataReader reader)
        {
            return;
        }

        /// <summary>
        /// Parses target rows. MoveToTracks is a list of track names separated by commas or
        /// semicolons. Each name resolves to a Track, and that track's Description is stored on the
        /// order. A name that matches no track aborts the load with a plain Exception.
        /// </summary>
        private void LoadTarget(DbDataReader reader)
        {
            while (reader.Read())
            {
                bool OrderIsInPeriod = true;

                int ID;
                string Train_ID_SOFT = "";
                int Train_ID_HARD = -1;
                string Train_ID = "";
                int Predecessor_ID;
                string Location = "";
                List<string> TrackNames;
                
                GetInt32(reader, out ID, "ID", "MovementOrders", true);
                GetInt32(reader, out Predecessor_ID, "Predecessor_ID", "MovementOrders", true);
                GetInt32(reader, out Train_ID_HARD, "Train_ID_HARD", "MovementOrders", false);
                GetString(reader, out Train_ID_SOFT, "Train_ID_SOFT", "MovementOrders", true);
                // Unlike most parsers, OrderTrack is not read here. The order is built with an
                // empty track name and uses TargetTracks instead.
                GetString(reader, out Location, "OrderLocation", "MovementOrders", true);
                CheckPeriod(reader, ref OrderIsInPeriod);

                ComputeTrainID(Train_ID_SOFT, Train_ID_HARD, ref Train_ID);

                string moveto_tracks = string.Empty;
                // Required, so every target row must list at least the column, even if it splits
                // to no names.
                GetString(reader, out moveto_tracks, "MoveToTracks", "MovementOrders", true);

                TrackNames = new List<string>();
                // Both separators count and empty pieces are dropped. For example, "A,B;;C" gives
                // A, B and C, and a string of only separators gives no words and no target tracks.
                string[] words = moveto_tracks.Split(new string[] { ",", ";" }, StringSplitOptions.RemoveEmptyEntries);

                // The order is created before its tracks are resolved. An unknown name therefore
                // throws even for a row that is out of period.
                TargetOrder order = new TargetOrder(ID, Train_ID, Predecessor_ID, string.Empty, Location, Train_ID_HARD);

                // Words are matched in order, so TargetTracks keeps the order in which the row
                // lists the names.
                foreach (string word in words)
                {
                Track t = null;
                    // The first track whose FriendlyName equals the word is taken, skipping spawn
                    // points. The comparison is exact and case-sensitive.
                    foreach (Track T in tracks)
                    {
                        if (word == T.FriendlyName && T.TrackType != Track.Type.SpawnPoint)
                        {
                            t = T;
                            break;
                        }
                    }

                    // When no friendly name matches, the word is tried as a track description.
                    if (t == null)
                    {
                        t = TrackByDescription(word);
                    }

                    if (t == null)
                    {
                        // This is a plain Exception, not a TimeTableException, so callers that
                        // catch only TimeTableException do not catch it.
                        throw new Exception("MovementOrders table loading: Unknown MoveTo order track '" + word + "'.");
                    }

                    // The track's Description is stored, not the word, so a friendly name and its
                    // description yield the same entry.
                    order.TargetTracks.Add(t.Description);
                }

                if (OrderIsInPeriod) MovementOrders.Add(order);
            }
        }

        /// <summary>
        /// Parses spur rows. SpurName is required, and the SpurOrder is built from the id, train
        /// id, predecessor, spur name and hard id.
        /// </summary>
        private void LoadSpur(DbDataReader reader)
        {
            while (reader.Read())
            {
                bool OrderIsInPeriod = true;

                int ID;
                string Train_ID_SOFT = "";
                int Train_ID_HARD = -1;
                string Train_ID = "";
                int Predecessor_ID;
                string Location = "";
                string TrackName = "";
                string SpurName = "";

                GetInt32(reader, out ID, "ID", "MovementOrders", true);
                GetInt32(reader, out Predecessor_ID, "Predecessor_ID", "MovementOrders", true);
                GetInt32(reader, out Train_ID_HARD, "Train_ID_HARD", "MovementOrders", false);
                GetString(reader, out Train_ID_SOFT, "Train_ID_SOFT", "MovementOrders", true);
                GetString(reader, out TrackName, "OrderTrack", "MovementOrders", false);
                GetString(reader, out Location, "OrderLocation", "MovementOrders", true);
                // A null SpurName throws MissingData and aborts the load.
                if (!reader.IsDBNull(reader.GetOrdinal("SpurName"))) SpurName = reader.GetString(reader.GetOrdinal("SpurName"));
                else throw new TimeTableException("SpurName cannot be null in table 'MovementOrders'.", TimeTableException.Type.MissingData);

                CheckPeriod(reader, ref OrderIsInPeriod);
                ComputeTrainID(Train_ID_SOFT, Train_ID_HARD, ref Train_ID);

                // Track name and location are read above but not passed to this constructor.
                SpurOrder order = new SpurOrder(ID, Train_ID, Predecessor_ID, SpurName, Train_ID_HARD);

                if (OrderIsInPeriod) MovementOrders.Add(order);
            }
        }

        /// <summary>
        /// Parses stop-ahead rows, which carry only the common fields.
        /// </summary>
        private void LoadStopAhead(DbDataReader reader)
        {
            while (reader.Read())
            {
                bool OrderIsInPeriod = true;

                int ID;
                string Train_ID_SOFT = "";
                int Train_ID_HARD = -1;
                string Train_ID = "";
                int Predecessor_ID;
                string Location = "";
                string TrackName = "";

                GetInt32(reader, out ID, "ID", "MovementOrders", true);
                GetInt32(reader, out Predecessor_ID, "Predecessor_ID", "MovementOrders", true);
                GetInt32(reader, out Train_ID_HARD, "Train_ID_HARD", "MovementOrders", false);
                GetString(reader, out Train_ID_SOFT, "Train_ID_SOFT", "MovementOrders", true);
                GetString(reader, out TrackName, "OrderTrack", "MovementOrders", false);
                GetString(reader, out Location, "OrderLocation", "MovementOrders", true);

                CheckPeriod(reader, ref OrderIsInPeriod);
                ComputeTrainID(Train_ID_SOFT, Train_ID_HARD, ref Train_ID);

                // In this constructor, Location comes before Predecessor_ID, unlike CallOrder.
                StopAheadOrder order = new StopAheadOrder(ID, Train_ID, TrackName, Location, Predecessor_ID, Train_ID_HARD);

                if (OrderIsInPeriod) MovementOrders.Add(order);
            }
        }

        /// <summary>
        /// Parses stop-short rows. StopShortDistance is required and is read as a 32-bit integer
        /// with no range check.
        /// </summary>
        private void LoadStopShort(DbDataReader reader)
        {
            while (reader.Read())
            {
                bool OrderIsInPeriod = true;

                int ID;
                string Train_ID_SOFT = "";
                int Train_ID_HARD = -1;
                string Train_ID = "";
                int Predecessor_ID;
                string Location = "";
                string TrackName = "";
                int StopShortDistance = 0;

                GetInt32(reader, out ID, "ID", "MovementOrders", true);
                GetInt32(reader, out Predecessor_ID, "Predecessor_ID", "MovementOrders", true);
                GetInt32(reader, out Train_ID_HARD, "Train_ID_HARD", "MovementOrders", false);
                GetString(reader, out Train_ID_SOFT, "Train_ID_SOFT", "MovementOrders", true);
                // Read before the track and location, but the order of reads does not affect the
                // result.
                if (!reader.IsDBNull(reader.GetOrdinal("StopShortDistance"))) StopShortDistance = reader.GetInt32(reader.GetOrdinal("StopShortDistance"));
                else throw new TimeTableException("StopShortDistance cannot be null in table 'MovementOrders'.", TimeTableException.Type.MissingData);
                GetString(reader, out TrackName, "OrderTrack", "MovementOrders", false);
                GetString(reader, out Location, "OrderLocation", "MovementOrders", true);

                CheckPeriod(reader, ref OrderIsInPeriod);
                ComputeTrainID(Train_ID_SOFT, Train_ID_HARD, ref Train_ID);

                StopShortOrder order = new StopShortOrder(ID, Train_ID, TrackName, StopShortDistance,
                    Location, Predecessor_ID, Train_ID_HARD);

                if (OrderIsInPeriod) MovementOrders.Add(order);
            }
        }

        /// <summary>
        /// Parses pull-up rows. PullUpSignal is required, and its string is passed to the order as
        /// the signal id.
        /// </summary>
        private void LoadPullUp(DbDataReader reader)
        {
            while (reader.Read())
            {
                bool OrderIsInPeriod = true;

                int ID;
                string Train_ID_SOFT = "";
                int Train_ID_HARD = -1;
                string Train_ID = "";
                int Predecessor_ID;
                string Location = "";
                string TrackName = "";
                string PullUpSignalId = "";

                GetInt32(reader, out ID, "ID", "MovementOrders", true);
                // Here Predecessor_ID is read with false, where the other parsers pass true.
                GetInt32(reader, out Predecessor_ID, "Predecessor_ID", "MovementOrders", false);
                GetInt32(reader, out Train_ID_HARD, "Train_ID_HARD", "MovementOrders", false);
                GetString(reader, out Train_ID_SOFT, "Train_ID_SOFT", "MovementOrders", true);
                GetString(reader, out TrackName, "OrderTrack", "MovementOrders", false);
                GetString(reader, out Location, "OrderLocation", "MovementOrders", true);
                // A null PullUpSignal throws MissingData.
                if (!reader.IsDBNull(reader.GetOrdinal("PullUpSignal"))) PullUpSignalId = reader.GetString(reader.GetOrdinal("PullUpSignal"));
                else throw new TimeTableException("PullUpSignal cannot be null in table 'MovementOrders'.", TimeTableException.Type.MissingData);


                CheckPeriod(reader, ref OrderIsInPeriod);
                ComputeTrainID(Train_ID_SOFT, Train_ID_HARD, ref Train_ID);

                PullUpOrder order = new PullUpOrder(ID, Train_ID, TrackName, Location, Predecessor_ID,
                    PullUpSignalId, Train_ID_HARD);

                if (OrderIsInPeriod) MovementOrders.Add(order);
            }
        }

        /// <summary>
        /// Parses spot-cars rows. The free-shunt sequence, region, new id and new direction are all
        /// required. The banned track comes from the named region's sequence and is empty when
        /// either cannot be found.
        /// </summary>
        private void LoadSpotCars(DbDataReader reader)
        {
            while (reader.Read())
            {
                bool OrderIsInPeriod = true;

                int ID;
                string Train_ID_SOFT = "";
                int Train_ID_HARD = -1;
                string Train_ID = "";
                int Predecessor_ID;
                string Location = "";
                string TrackName = "";
                int FreeShuntSequence = -1;
                string FreeShuntRegion = "";
                string FreeShunt_ID = "";
                // Left is only the initial value. A null column throws before the order is built.
                RenviRen.Vehicles.Direction FreeShuntDirection = RenviRen.Vehicles.Direction.Left;

                GetInt32(reader, out ID, "ID", "MovementOrders", true);
                GetInt32(reader, out Predecessor_ID, "Predecessor_ID", "MovementOrders", true);
                GetInt32(reader, out Train_ID_HARD, "Train_ID_HARD", "MovementOrders", false);
                GetString(reader, out Train_ID_SOFT, "Train_ID_SOFT", "MovementOrders", true);
                GetString(reader, out TrackName, "OrderTrack", "MovementOrders", false);
                GetString(reader, out Location, "OrderLocation", "MovementOrders", true);
                if (!reader.IsDBNull(reader.GetOrdinal("FreeShuntSequence"))) FreeShuntSequence = reader.GetInt32(reader.GetOrdinal("FreeShuntSequence"));
                else throw new TimeTableException("FreeShuntSequence cannot be null in table 'MovementOrders'.", TimeTableException.Type.MissingData);
                if (!reader.IsDBNull(reader.GetOrdinal("FreeShuntRegion"))) FreeShuntRegion = reader.GetString(reader.GetOrdinal("FreeShuntRegion"));
                else throw new TimeTableException("FreeShuntRegion cannot be null in table 'MovementOrders'.", TimeTableException.Type.MissingData);
                if (!reader.IsDBNull(reader.GetOrdinal("FreeShuntSpotCarsNewID"))) FreeShunt_ID = reader.GetString(reader.GetOrdinal("FreeShuntSpotCarsNewID"));
                else throw new TimeTableException("FreeShuntSpotCarsNewID cannot be null in table 'MovementOrders'.", TimeTableException.Type.MissingData);
                // Unlike coupling, the stored integer is cast straight to Direction rather than
                // mapped as 0 versus non-zero.
                if (!reader.IsDBNull(reader.GetOrdinal("FreeShuntSpotCarsNewDirection"))) FreeShuntDirection = (RenviRen.Vehicles.Direction)reader.GetInt32(reader.GetOrdinal("FreeShuntSpotCarsNewDirection"));
                else throw new TimeTableException("FreeShuntSpotCarsNewDirection cannot be null in table 'MovementOrders'.", TimeTableException.Type.MissingData);
                

                CheckPeriod(reader, ref OrderIsInPeriod);
                ComputeTrainID(Train_ID_SOFT, Train_ID_HARD, ref Train_ID);

                // Get the banned track from the sequence
                string BannedTrack = "";
                // The region is looked up by name. A missing region leaves BannedTrack as ""
                // rather than throwing.
                FreeShuntingRegion region = GetFreeShuntingRegionByName(FreeShuntRegion);
                if (region != null)
                {
                    // The sequence is looked up by its number in the region. A missing sequence
                    // also leaves BannedTrack empty.
                    Sequence sequence = region.GetSequence(FreeShuntSequence);
                    if (sequence != null)
                    {
                        BannedTrack = sequence.Track;
                    }
                }

                // The region name and sequence number are also stored on the order alongside the
                // derived banned track.
                SpotCarsOrder order = new SpotCarsOrder(
                    ID, Train_ID, Predecessor_ID, TrackName, Location, FreeShuntRegion,
                    FreeShuntSequence, FreeShunt_ID, FreeShuntDirection, BannedTrack,
                    Train_ID_HARD);

                if (OrderIsInPeriod) MovementOrders.Add(order);
            }
        }

        /// <summary>
        /// Reads nothing from the reader, so rows of this kind produce no orders.
        /// </summary>
        private void LoadSpotCarsSpecify(DbDataReader reader)
        {
            return;
        }

        /// <summary>
        /// Parses stable-cars rows. The free-shunt sequence and region are required and are passed
        /// to the order as read, with no lookup of the region.
        /// </summary>
        private void LoadStableCars(DbDataReader reader)
        {
            while (reader.Read())
            {
                bool OrderIsInPeriod = true;

                int ID;
                string Train_ID_SOFT = "";
                int Train_ID_HARD = -1;
                string Train_ID = "";
                int Predecessor_ID;
                string Location = "";
                string TrackName = "";
                int FreeShuntSequence = -1;
                string FreeShuntRegion = "";

                GetInt32(reader, out ID, "ID", "MovementOrders", true);
                GetInt32(reader, out Predecessor_ID, "Predecessor_ID", "MovementOrders", true);
                GetInt32(reader, out Train_ID_HARD, "Train_ID_HARD", "MovementOrders", false);
                GetString(reader, out Train_ID_SOFT, "Train_ID_SOFT", "MovementOrders", true);
                GetString(reader, out TrackName, "OrderTrack", "MovementOrders", false);
                GetString(reader, out Location, "OrderLocation", "MovementOrders", true);
                if (!reader.IsDBNull(reader.GetOrdinal("FreeShuntSequence"))) FreeShuntSequence = reader.GetInt32(reader.GetOrdinal("FreeShuntSequence"));
                else throw new TimeTableException("FreeShuntSequence cannot be null in table 'MovementOrders'.", TimeTableException.Type.MissingData);
                if (!reader.IsDBNull(reader.GetOrdinal("FreeShuntRegion"))) FreeShuntRegion = reader.GetString(reader.GetOrdinal("FreeShuntRegion"));
                else throw new TimeTableException("FreeShuntRegion cannot be null in table 'MovementOrders'.", TimeTableException.Type.MissingData);

                CheckPeriod(reader, ref OrderIsInPeriod);
                ComputeTrainID(Train_ID_SOFT, Train_ID_HARD, ref Train_ID);

                StableCarsOrder order = new StableCarsOrder(
                    ID, Train_ID, Predecessor_ID, TrackName,
                    Location, FreeShuntRegion, FreeShuntSequence,
                    Train_ID_HARD);

                if (OrderIsInPeriod) MovementOrders.Add(order);
            }
        }

        /// <summary>
        /// Maps the hard and soft ids to the train id used by the order. Examples: hard -1 with
        /// soft "X" gives "X"; hard 42 whose timetable item has train id "Y" gives "Y"; hard 42
        /// with no such item gives "X".
        /// </summary>
        private void ComputeTrainID(string softTrainID, int hardTrainID, ref string Train_ID)
        {
            // Any negative value means no hard id. The parsers start at -1.
            if (hardTrainID < 0)
            {
                Train_ID = softTrainID;
                return;
            }

            // Depends on the schedule already holding its timetable items. Otherwise every hard id
            // falls back to the soft id.
            TimeTableItem item = schedule.FindItem(hardTrainID);
            if (item == null)
            {
                Train_ID = softTrainID;
                return;
            }

            Train_ID = item.Train_ID;
        }

        /// <summary>
        /// Clears OrderIsInPeriod when the timer's start time falls outside PeriodStart..PeriodEnd.
        /// A null start means no lower bound, and a null end means no upper bound. It never sets
        /// the flag to true.
        /// </summary>
        private void CheckPeriod(DbDataReader reader, ref bool OrderIsInPeriod)
        {
            try
            {
                DateTime DateStart = DateTime.MinValue;
                // A null start becomes DateTime.MinValue, so any start time passes the lower
                // bound.
                if (!reader.IsDBNull(reader.GetOrdinal("PeriodStart"))) DateStart = reader.GetDateTime(reader.GetOrdinal("PeriodStart"));

                DateTime DateEnd = DateTime.MaxValue;
                // A null end becomes DateTime.MaxValue, so any start time passes the upper bound.
                if (!reader.IsDBNull(reader.GetOrdinal("PeriodEnd"))) DateEnd = reader.GetDateTime(reader.GetOrdinal("PeriodEnd"));

                DateTime adjustedDateEnd = DateEnd;
                // The end is pushed one day later so the whole end day counts. For example, an end
                // at midnight of day D allows start times up to midnight of D+1. MaxValue is
                // skipped because adding a day to it would throw.
                if (DateEnd < DateTime.MaxValue) adjustedDateEnd = adjustedDateEnd.AddDays(1);

                // Both bounds are inclusive. Only the simulation's start time is compared, not the
                // current simulated time.
                if (timer.StartTime < DateStart || timer.StartTime > adjustedDateEnd) OrderIsInPeriod = false;
            }
            catch (IndexOutOfRangeException)
            {
                // GetOrdinal throws IndexOutOfRangeException for an unknown column name, which is
                // turned into a MissingField TimeTableException.
                throw new TimeTableException("Field 'PeriodStart' or 'PeriodEnd' not found in table 'MovementOrders'", TimeTableException.Type.MissingField);
            }
        }

        #endregion

        #region NOTEPAD LOADING

        /// <summary>
        /// Each accessor is marked Synchronized, which for an instance member locks on this Sim.
        /// Concurrent subscribe and unsubscribe calls on jh therefore run one at a time.
        /// </summary>
        public event OnRequestNotepadData requestNotepadData
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { jh += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { jh -= value; }
        }

        #endregion

        /// <summary>
        /// True only when a comm system exists, neither call-in-progress flag is set, and Scenario
        /// is null. For example, a running dynamic call or any loaded scenario makes it false.
        /// </summary>
        public bool CanSave
        {
            get
            {
                // Starts true, and each check below can only clear it.
                bool canSave = true;
                if (commSystem != null)
                {
                    // The two call flags are checked separately, and either one alone blocks
                    // saving.
                    if (commSystem.CallInProgress) canSave = false;
                    if (commSystem.CallInProgressDynamic) canSave = false;
                }
                else
                {
                    // Without a comm system, saving is never allowed.
                    canSave = false;
                }

                // Checked regardless of the comm system, so any scenario blocks saving.
                if (Scenario != null) canSave = false;

                return canSave;
            }
        }
    }
}
