/*
 * Turns rows of the TimeTable database table, scenario consists and random extra copies into
 * TimeTableItem objects. table holds the items still to spawn, and reference holds every row for
 * lookups, conflict reports, punch cards and saving. Update, called repeatedly, drops spawned or
 * stale items, announces delays and loads the next day once after 23:00. Every fourth call it runs
 * UpdateForSpawning, which checks track, block, stack and authorization state before building a
 * Consist. Blocked spawns start CommConversation calls whose result handlers reschedule the item
 * or move it to another track. StartUpPreSpawning places trains already under way at the start
 * directly onto tracks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Data.Common;

using RenviRen.UI.Buttons;
using RenviRen.MovementOrders;
using RenviRen.Drivers;
using RenviRen.Interlocking;
using RenviRen.Comm;
using RenviRen.Prespawning;
using RenviRen.Vehicles;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Platforms;
using Pathing = RenviRen.Pathing;
using RouteSearching = RenviRen.Interlocking.RouteSearching;
using Sim = RenviRen.Simulation.Sim;
using Scenarios = RenviRen.Simulation.Scenarios;
using Gameplay = RenviRen.Gameplay;
using Serialization = RenviRen.Serialization;
using PunchCards = RenviRen.Gameplay.PunchCards;
using Common.Helpers;
using System.Runtime.CompilerServices;
using Common.Parsing;
using RenviRen.GamePlay.AnnounceSystems;

namespace RenviRen.TimeTable
{
	public class Schedule
    {
        /// <summary>
        /// Raised by Spawn with each consist this class spawns or places, together with the
        /// simulation time at that moment.
        /// </summary>
        public event OnSpawn OnSpawn;
        /// <summary>
        /// Raised by Update between 50 ms and 5 s after the clock starts, for items whose delayed
        /// entry falls after the start while their timetable time falls before it. The second
        /// argument is the previous train from the same neighbour, or null when none precedes it.
        /// </summary>
        public event OnPushToNoteForm PushToNoteForm;
        /// <summary>
        /// Raised only through PushToNoteFormPrespawnInfo, with text the caller has already built.
        /// </summary>
        public event OnPushToNoteFormPrespawned PushToNoteFormPrespawned;

        /// <summary>
        /// Minutes that a spawn entry in spawnLog stays live. A train recorded at 10:00 makes
        /// TrainOrdersLocked return true for its ID until 10:30.
        /// </summary>
        private const double CONSIST_ORDER_LOCK_DURATION = 30;
        /// <summary>
        /// Upper bound in minutes for a passenger delay. It is used both as the scale in
        /// CalculateDelay and as a second cap in AddDelay.
        /// </summary>
        public const double MAX_DELAY_MINUTES_PASSENGER = 30;
        /// <summary>
        /// Scale and cap in minutes for non-passenger delays in CalculateDelay.
        /// </summary>
        public const double MAX_DELAY_MINUTES_FREIGHT = 60;
        /// <summary>
        /// Minutes past ExpectedTime after which CanSpawn repeats the crossing-first authorization
        /// call with the ISANNOYED macro set to true.
        /// </summary>
        private const double DELAY_ANNOUNCE_THRESHOLD = 20;
        /// <summary>
        /// Seconds of look-ahead: an item whose entry track has a stack is handled up to 120 s
        /// before its EntryPoint_time.
        /// </summary>
        private const int STACK_SPAWN_THRESHOLD = 120;
        /// <summary>
        /// An entry track with this many refused items in table, or more, is not spawned into by
        /// UpdateForSpawning.
        /// </summary>
        private const int MAX_REFUSED_TRAINS = 3;

        /// <summary>
        /// Minutes added to a departure-only stop's Depart to get its assumed start in TimeSpan.
        /// The value is negative, so a 10:30 departure occupies 10:20 to 10:30.
        /// </summary>
        private const int ARRIVAL_MARGIN = -10;
        /// <summary>
        /// Minutes an arrival-only stop is assumed to occupy its platform in TimeSpan: an arrival
        /// at 10:00 covers 10:00 to 10:05.
        /// </summary>
        private const int DEPARTURE_MARGIN = 5;

        /// <summary>
        /// Extra length added to the train length when prespawning searches free track behind a
        /// signal.
        /// </summary>
        private const float PRESPAWNBUFFER_DISTANCE_TO_SIGNAL = 0.5f;

        /// <summary>
        /// Created lazily by RandExponential. CalculateDelay overwrites its Lambda before every
        /// draw, so no draw depends on the previous item's setting.
        /// </summary>
        private Common.Distributions.Exponential randExponential;
        /// <summary>
        /// Set true by the constructor only on a fresh start with the PRESPAWNINGEXPERT setting on.
        /// </summary>
        private bool preSpawningEnabled = false;
        /// <summary>
        /// Items still waiting to spawn. Update removes spawned and stale ones, InsertTimeTableItem
        /// places extra trains by ExpectedTime, and a scenario load re-sorts the list by
        /// ExpectedTime.
        /// </summary>
        private List<TimeTableItem> table;
        /// <summary>
        /// Every non-skipped database row, whatever its weekdays, unique by DB_ID. Used for lookups
        /// by ID, conflict analysis, punch cards, prespawning and saving. AddItems never puts
        /// scenario consists or extra trains here.
        /// </summary>
        public List<TimeTableItem> reference;
        /// <summary>
        /// Scratch copy of table sorted by EntryPoint_time, rebuilt by SortTable before each use.
        /// Its contents only match table right after that call.
        /// </summary>
        private List<TimeTableItem> sortedTable;
        /// <summary>
        /// Cleared the first time a load finds no Steering_ID column. After that Steering_ID is not
        /// read again, including in the 23:00 loads.
        /// </summary>
        private bool SteeringIDsInUse = true;
        /// <summary>
        /// Lines of the form "track name:    train ID", appended by SendToNotePad for each
        /// prespawned train.
        /// </summary>
        internal List<string> NotePadData;
        /// <summary>
        /// Set by Init and cleared by Unload. After Unload, methods that reach the simulation can
        /// no longer run.
        /// </summary>
        RenviRen.Simulation.Sim simulation;
        public Common.Helpers.LocalizationAgent Loc { get { return simulation.Loc; } }
        /// <summary>
        /// Database source for the TimeTable and SpecialDates queries; Unload disposes it.
        /// </summary>
        DBXFer transfer;
        /// <summary>
        /// Null in free play. When set, LoadFromTimetable decides whether database rows are read,
        /// and its SpawningConsists are added on the first load.
        /// </summary>
        Scenarios.SituationScenario scenario;

        /// <summary>
        /// The date base ('now') of the most recent database load; it is saved and restored with
        /// the schedule.
        /// </summary>
        public DateTime LastAdded;
        /// <summary>
        /// Set once the 23:00 load of the next day has run, so that load happens only once; reset
        /// when the clock reaches hour 0.
        /// </summary>
        bool lateNightTripWire = false;

        /// <summary>
        /// Maps a conversation ID (a GUID string) to object[] { alternative Track, TimeTableItem }.
        /// Filled by RequestDirectionChange and RequestAltTrack, and read by their result handlers
        /// and by Save.
        /// </summary>
        Hashtable spawnAttemptAlternatives;
        /// <summary>
        /// Maps a conversation ID to the TimeTableItem whose direction change was requested; read
        /// by conversation_OnResultUniqueDirection.
        /// </summary>
        Hashtable dirChangeConversations;

        // Debugging    
        public StringBuilder prespawnDebug = new StringBuilder();

        /// <summary>
        /// One Random shared by all Schedule instances and created on first use by Rand. Only the
        /// delay decisions draw from it; everything else uses simulation.RandomProvider.
        /// </summary>
        private static System.Random random;

        /// <summary>
        /// Dates loaded from the SpecialDates table, keyed by their date part.
        /// </summary>
        SpecialDates specialDates;

        /// <summary>
        /// Creates the exponential distribution on first access and keeps it for later calls.
        /// </summary>
        private Common.Distributions.Exponential RandExponential
        {
            get { return this.randExponential ?? (this.randExponential = new Common.Distributions.Exponential()); }
        }

        public bool PreSpawningEnabled
        {
            get { return preSpawningEnabled; }
            set { preSpawningEnabled = value; }
        }

        /// <summary>
        /// Returns the list object itself. A caller must not enumerate it while Update or
        /// UpdateForSpawning adds or removes items.
        /// </summary>
        public IEnumerable<TimeTableItem> Table
        {
            get { return table; }
        }

        // constructor
        public Schedule(Common.Parsing.DBXFer transfer, Scenarios.SituationScenario scenario, Sim simulation)
        {
            // Init must run before LoadSpecialDates, which reads simulation.Loc. transfer must be
            // set before LoadSpecialDates and AddItems query it.
            this.NotePadData = new List<string>();
            // A load from a save leaves prespawning off whatever the setting says. Settings values
            // are unboxed directly, so this key must hold a bool.
            if (!simulation.Loading && (bool)simulation.Settings["PRESPAWNINGEXPERT"])
            {
                PreSpawningEnabled = true;
            }

            // Creates the lists and stores the simulation reference that every later step reads.
            Init(simulation);

            this.transfer = transfer;
            this.scenario = scenario;

            this.specialDates = new SpecialDates();
            LoadSpecialDates();

            // spawnLog is created here rather than in Init; Load replaces it with the saved list.
            spawnLog = new List<SpawnLogItem>();
            if (simulation.Loading == false && !simulation.NoTrains)
            {
                // Extra-train numbers start between 66000 and 66998, because Next excludes its
                // upper bound, and grow by one per generated extra train.
                extraTrainsNumber = 66000 + simulation.RandomProvider.Next(0, 999);
                // Trains are loaded here only on a fresh start with trains enabled. When a save is
                // loading, the lists stay empty until Load fills them.
                AddItems(DateHelper.GetDayOfWeek(simulation.timer.Now), simulation.timer.Now);
            }
        }

        // this method was added as a 'release' mechanism, since simulation.Unload jus wasn't
        // releasing the schedule
        public void Unload()
        {
            // An item added by the first load is the same object in table and reference, so its
            // Unload runs once per list.
            foreach (TimeTableItem item in table)
            {
                item.Unload();
            }
            foreach (TimeTableItem item in reference)
            {
                item.Unload();
            }
            table.Clear();
            reference.Clear();
            scenario = null;
            simulation = null;
            spawnAttemptAlternatives.Clear();
            spawnLog.Clear();
            specialDates.Clear();
            // Exceptions from disposing the data source are ignored so the release finishes.
            try
            {
                transfer.Dispose();
            } catch { }

        }

        private void LoadSpecialDates()
        {
            // Special dates are read once, at construction. Every row needs an ID, a description
            // in the current language, a weekday and a date; otherwise a TimeTableException stops
            // construction.
            DbDataReader reader = transfer.Command("SELECT * FROM SpecialDates");
            
            // The description column follows the UI language: for a language code "xx" the column
            // read is "SpecialDateDescription_XX".
            string defaultReaderName = "SpecialDateDescription_" + this.simulation.Loc.Language.ToUpper();

            // Each field read below turns a missing column (IndexOutOfRangeException from
            // GetOrdinal) into MissingField, and a null value into MissingData.
            while (reader.Read())
            {
                string description = "";
                DateTime actualDate = DateTime.MinValue;

                // ID
                try { if (ColumnNotNull(reader, "ID")) { reader.GetInt32(reader.GetOrdinal("ID")); } else { throw new TimeTableException("Field 'ID' cannot have a null value.", TimeTableException.Type.MissingData); } } catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'ID' not found in table 'SpecialDates'", TimeTableException.Type.MissingField); }
                // SpecialDateDescription_xx
                try { if (ColumnNotNull(reader, defaultReaderName)) { description = reader.GetString(reader.GetOrdinal(defaultReaderName)); } else { throw new TimeTableException("Field '" + defaultReaderName + "' cannot have a null value.", TimeTableException.Type.MissingData); } } catch (IndexOutOfRangeException) { throw new TimeTableException("Field '" + defaultReaderName + "' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }
                // SpecialDateDayOfWeek
                Common.Helpers.DateHelper.Day dayOfWeek; try { if (ColumnNotNull(reader, "SpecialDateDayOfWeek")) { dayOfWeek = (Common.Helpers.DateHelper.Day)reader.GetInt32(reader.GetOrdinal("SpecialDateDayOfWeek")); } else { throw new TimeTableException("Field 'SpecialDateDayOfWeek' cannot have a null value.", TimeTableException.Type.MissingData); } } catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'SpecialDateDayOfWeek' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }
                // SpecialDate
                try { if (ColumnNotNull(reader, "SpecialDate")) { actualDate = reader.GetDateTime(reader.GetOrdinal("SpecialDate")); } else { throw new TimeTableException("Field 'SpecialDateDayOfWeek' cannot have a null value.", TimeTableException.Type.MissingData); } } catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'SpecialDateDayOfWeek' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }
                
                // The ID read above is only checked for presence and non-null. The stored
                // SpecialDate holds the date, weekday and description.
                SpecialDate item = new SpecialDate();
                item.actualDate = actualDate.Date;
                item.day = dayOfWeek;
                item.description = description;

                // Keyed by the date part, so IsSpecialDate and GetSpecialDate match any time of
                // day on that date.
                specialDates.Add(actualDate.Date, item);

            }
            
        }

        /// <summary>
        /// GetOrdinal throws IndexOutOfRangeException for an unknown column name. Callers rely on
        /// this to tell a missing field from a null value.
        /// </summary>
        private static bool ColumnNotNull(DbDataReader reader, string columnName)
        {
            return !reader.IsDBNull(reader.GetOrdinal(columnName));
        }

        /// <summary>
        /// Creates all three lists and both hash tables, which AddItems, LoadSpecialDates and Load
        /// expect to exist. The hash tables start with room for 256 entries.
        /// </summary>
        private void Init(Sim sim)
        {
            table = new List<TimeTableItem>();
            reference = new List<TimeTableItem>();
            sortedTable = new List<TimeTableItem>();
            simulation = sim;
            spawnAttemptAlternatives = new Hashtable(256);
            dirChangeConversations = new Hashtable(256);
        }

        /// <summary>
        /// Created without a seed on first use, so delay draws are independent of
        /// simulation.RandomProvider.
        /// </summary>
        static Random Rand
        {
            get { if (random == null) { random = new Random(); } return random; }
        }

        int extraTrainsNumber;
        /// <summary>
        /// Values below 67000 are stored as given; 67000 or more wraps to 66000, so incrementing
        /// 66999 gives 66000.
        /// </summary>
        public int ExtraTrainsNumber
        {
            get { return extraTrainsNumber; }
            set
            {
                if (value < 67000)
                {
                    extraTrainsNumber = value;
                }
                else
                {
                    extraTrainsNumber = 66000;
                }
            }
        }
		
		/// <summary>
		/// Adds all the valid timetable items for the spawn datetime
		/// </summary>
		private void AddItems(DateHelper.Day day, DateTime now)
		{
			// Reads the rows for one weekday and one date base. dayString is compared with the
			// column names "Monday" to "Sunday" in GetDay, so the DateHelper.Day names must match
			// those columns. The same method serves the first load (now is the clock) and the
			// 23:00 load of the next day (now is one hour ahead).
			string dayString = day.ToString();
			
			// The timetable is read when there is no scenario, or when the scenario asks for it.
			// Scenario consists are added afterwards in either case, on the first load only.
			if( scenario != null && scenario.LoadFromTimetable || scenario == null)
			{
                // load from database
                DbDataReader reader = transfer.Command("SELECT * FROM TimeTable ORDER BY EntryPoint_time");

                // dayMatches first carries the Skip verdict. For rows that are read, it is reset
                // and then carries whether today's weekday column is true.
                bool dayMatches = true;
                while (reader.Read())
                {
                    // Created before the Skip test, so a skipped row still builds an item and then
                    // drops it.
                    TimeTableItem item = new TimeTableItem(simulation);
                    try
                    {
                        dayMatches = true;
                        // A row is read only when Skip is false and EntryPoint_time is not null. A
                        // true Skip leaves dayMatches true, and a false Skip with a null time is
                        // set back to true. Example: Skip false with time 08:12 gives false, so
                        // the row is parsed.
                        if (!reader.IsDBNull(reader.GetOrdinal("Skip")))
                        {
                            dayMatches = Convert.ToBoolean(reader.GetValue(reader.GetOrdinal("Skip")));
                            if (dayMatches == false)
                            {
                                if (reader.IsDBNull(reader.GetOrdinal("EntryPoint_time")))
                                {
                                    dayMatches = true;
                                }
                            }
                        }
                        else { throw new TimeTableException("Field 'Skip' not found in table!", TimeTableException.Type.MissingField); }
                    }
                    catch (IndexOutOfRangeException)
                    {
                        // The Skip column must exist and be non-null for every row; both failures
                        // are reported as a missing field.
                        throw new TimeTableException("Field 'Skip' not found in table 'TimeTable'",
                                                     TimeTableException.Type.MissingField);
                    }

                    // From here dayMatches no longer means "skip". Every row reaching this block
                    // goes into reference, even if it does not run today.
                    if (dayMatches == false)
                    {
                        // ID
                        int ID;
                        // DB_ID is the key for reference deduplication, per-row rolling stock
                        // lists, Save/Load and OutOfSequence.
                        try { if (!reader.IsDBNull(reader.GetOrdinal("ID"))) { ID = reader.GetInt32(reader.GetOrdinal("ID")); item.DB_ID = ID; } else { throw new TimeTableException("Field 'ID' cannot have a null value.", TimeTableException.Type.MissingData); } }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'ID' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // Train_ID
                        try { if (!reader.IsDBNull(reader.GetOrdinal("Train_ID"))) { item.Train_ID = reader.GetString(reader.GetOrdinal("Train_ID")); } else { throw new TimeTableException("Index " + ID + ": Train_ID cannot have a null value.", TimeTableException.Type.MissingData); } }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'Train_ID' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // Steering_ID
                        try { if (SteeringIDsInUse) { if (!reader.IsDBNull(reader.GetOrdinal("Steering_ID"))) { item.Steering_ID = reader.GetString(reader.GetOrdinal("Steering_ID")); } } }
                        catch (IndexOutOfRangeException) { SteeringIDsInUse = false; }

                        // PathTemplateID
                        try { if (!reader.IsDBNull(reader.GetOrdinal("PathTemplateID"))) { item.PathTemplateID = reader.GetInt32(reader.GetOrdinal("PathTemplateID")); } }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'PathTemplateID' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // Reset so GetDay can switch it on: it becomes true only when the column
                        // named like today is true. Below, Train_ID, Train_Type, End_NX,
                        // EntryPoint, both times, Start_NX, IsFACTrain, TrainPhysicsModelID and
                        // ConsistTemplateID must be non-null.
                        dayMatches = false;

                        // Each call also stores that weekday's flag on the item. On a Tuesday with
                        // Tuesday = true the flag ends true, and later calls leave it.
                        GetDay(item, "Monday", reader, ref dayMatches, dayString);
                        GetDay(item, "Tuesday", reader, ref dayMatches, dayString);
                        GetDay(item, "Wednesday", reader, ref dayMatches, dayString);
                        GetDay(item, "Thursday", reader, ref dayMatches, dayString);
                        GetDay(item, "Friday", reader, ref dayMatches, dayString);
                        GetDay(item, "Saturday", reader, ref dayMatches, dayString);
                        GetDay(item, "Sunday", reader, ref dayMatches, dayString);

                        // Train_Type
                        try { if (!reader.IsDBNull(reader.GetOrdinal("Train_Type"))) { item.Train_Type = reader.GetString(reader.GetOrdinal("Train_Type")); } else { throw new TimeTableException("Index " + ID + ": Train_Type cannot have a null value.", TimeTableException.Type.MissingData); } }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'Train_Type' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // Origin
                        try { if (!reader.IsDBNull(reader.GetOrdinal("Origin"))) { item.Origin = reader.GetString(reader.GetOrdinal("Origin")); } }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'Origin' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // Destination
                        try { if (!reader.IsDBNull(reader.GetOrdinal("Destination"))) { item.Destination = reader.GetString(reader.GetOrdinal("Destination")); } }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'Destination' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // End_NX
                        try { if (!reader.IsDBNull(reader.GetOrdinal("End_Nx"))) { item.End_NX = reader.GetString(reader.GetOrdinal("End_NX")); } else { throw new TimeTableException("Index " + ID + ": End_NX cannot have a null value.", TimeTableException.Type.MissingData); } }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'Destination' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // DelayLambdaWorkDays
                        try { if (ColumnNotNull(reader, "DelayLambdaWorkDays")) { item.DelayLambdaWorkDays = reader.GetDouble(reader.GetOrdinal("DelayLambdaWorkDays")); } else { item.DelayLambdaWorkDays = 1.0d; } }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'DelayLambdaWorkDays' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // DelayLambdaWeekend
                        try { if (ColumnNotNull(reader, "DelayLambdaWeekend")) { item.DelayLambdaWeekends = reader.GetDouble(reader.GetOrdinal("DelayLambdaWeekend")); } else { item.DelayLambdaWeekends = 1.0d; } }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'DelayLambdaWeekend' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // DoNotTakeMOOnRenumber
                        if (ColumnNotNull(reader, "DoNotTakeMOOnRenumber")) { item.DoNotTakeMOOnRenumber = Convert.ToBoolean(reader.GetValue(reader.GetOrdinal("DoNotTakeMOOnRenumber"))); } else { throw new TimeTableException("Field 'DoNotTakeMOOnRenumber' not found in table!", TimeTableException.Type.MissingField); }

                        // EntryPoint
                        try
                        {
                            // Null delay lambdas fall back to 1.0 and a null DriverType to Train
                            // above. An entry point naming a track whose type is not SpawnPoint is
                            // rejected. One that names no track at all passes here and is later
                            // kept out of table, so rows that start at a location reach
                            // prespawning only through reference.
                            if (!reader.IsDBNull(reader.GetOrdinal("EntryPoint")))
                            {
                                item.EntryPoint = reader.GetString(reader.GetOrdinal("EntryPoint"));
                                Track EntryTrack = simulation.TrackByDescription(item.EntryPoint);

                                if (EntryTrack != null && EntryTrack.TrackType != Track.Type.SpawnPoint)
                                    throw new TimeTableException("Entry point '" + item.EntryPoint + "' does not exist or is wrong track type!",
                                                                 TimeTableException.Type.IncorrectData);

                                // Kept because EntryPoint can later be switched to an alternative
                                // or wrong-line track by the spawn negotiations.
                                item.OriginalEntryPoint = item.EntryPoint;
                            } else { throw new TimeTableException("Index " + ID + ": EntryPoint cannot have a null value.", TimeTableException.Type.MissingData); }
                        }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'EntryPoint' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // EntryPoint_time
                        try { if (!reader.IsDBNull(reader.GetOrdinal("EntryPoint_time"))) { item.EntryPoint_time = reader.GetDateTime(reader.GetOrdinal("EntryPoint_time")); } else { throw new TimeTableException("Index " + ID + ": EntryPoint_time cannot have a null value.", TimeTableException.Type.MissingData); } }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'EntryPoint_time' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // SortingTime
                        try { if (!reader.IsDBNull(reader.GetOrdinal("SortingTime"))) { item.SortingTime = reader.GetDateTime(reader.GetOrdinal("SortingTime")); } else { throw new TimeTableException("Index " + ID + ": SortingTime cannot have a null value.", TimeTableException.Type.MissingData); } }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'EntryPoint_time' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // Start_NX
                        try { if (!reader.IsDBNull(reader.GetOrdinal("Start_NX"))) { item.Start_NX = reader.GetString(reader.GetOrdinal("Start_NX")); } else { throw new TimeTableException("Index " + ID + ": Start_NX cannot have a null value.", TimeTableException.Type.MissingData); } }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'Start_NX' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // DriverType
                        try { if (!reader.IsDBNull(reader.GetOrdinal("DriverType"))) { item.DriverType = (Drivers.Driver.Type)reader.GetInt32(reader.GetOrdinal("DriverType")); } else { item.DriverType = Drivers.Driver.Type.Train; } }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'DriverType' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // CrossingWithTrain
                        try { if (!reader.IsDBNull(reader.GetOrdinal("CrossingWithTrain"))) { item.CrossingWithTrain = reader.GetString(reader.GetOrdinal("CrossingWithTrain")); } }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'CrossingWithTrain' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // DependsOnTrain
                        try { if (!reader.IsDBNull(reader.GetOrdinal("DependsOnTrain"))) { item.DependsOnTrain = reader.GetInt32(reader.GetOrdinal("DependsOnTrain")); } }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'DependsOnTrain' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // DependsOnDelay
                        try { if (!reader.IsDBNull(reader.GetOrdinal("DependsOnDelay"))) { item.DependsOnDelay = reader.GetInt32(reader.GetOrdinal("DependsOnDelay")); } }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'DependsOnDelay' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // EngineeringTrain
                        try { if (!reader.IsDBNull(reader.GetOrdinal("EngineeringTrain"))) item.IsEngineeringTrain = Convert.ToBoolean(reader.GetValue(reader.GetOrdinal("EngineeringTrain"))); }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'EngineeringTrain' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // IsFACTrain
                        try { if (!reader.IsDBNull(reader.GetOrdinal("IsFACTrain"))) item.FAC = Convert.ToBoolean(reader.GetValue(reader.GetOrdinal("IsFACTrain"))); else { throw new TimeTableException("Index " + ID + ": IsFACTrain cannot have a null value.", TimeTableException.Type.MissingData); } }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'IsFACTrain' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // HeadedTowards
                        try { if (!reader.IsDBNull(reader.GetOrdinal("ExitPoint"))) { item.HeadedTowards = reader.GetString(reader.GetOrdinal("ExitPoint")); } }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'ExitPoint' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // ExtraOrdinaryTracks
                        try
                        {
                            // The column is a space-separated list of track descriptions. Each
                            // must resolve to a track, otherwise the load stops with
                            // IncorrectData.
                            if (!reader.IsDBNull(reader.GetOrdinal("ExtraOrdinaryTrack")))
                            {
                                item.ExtraOrdinaryTracks = SplitTracks(reader.GetString(reader.GetOrdinal("ExtraOrdinaryTrack")));

                                foreach (string track in item.ExtraOrdinaryTracks)
                                {
                                    Track check = simulation.TrackByDescription(track);

                                    if (check == null)
                                        throw new TimeTableException("Track " + track + " is not a valid extraordinary track.",
                                                                     TimeTableException.Type.IncorrectData);
                                }
                            }
                        }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'ExtraOrdinaryTrack' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // ExtraOrdinaryDirection
                        try { if (!reader.IsDBNull(reader.GetOrdinal("ExtraOrdinaryDirection"))) { item.ExtraOrdinaryDirection = (Vehicles.Direction)reader.GetInt32(reader.GetOrdinal("ExtraOrdinaryDirection")); } }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'ExtraOrdinaryDirection' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // TrainPhysicsModelID
                        try { if (!reader.IsDBNull(reader.GetOrdinal("TrainPhysicsModelID"))) { item.TrainModel = reader.GetInt32(reader.GetOrdinal("TrainPhysicsModelID")); } else { throw new TimeTableException("Index " + ID + ": TrainPhysicsModelID cannot have a null value.", TimeTableException.Type.MissingData); } }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'TrainPhysicsModelID' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // ConsistTemplateID
                        try { if (!reader.IsDBNull(reader.GetOrdinal("ConsistTemplateID"))) { item.ConsistTemplate = reader.GetInt32(reader.GetOrdinal("ConsistTemplateID")); } else { throw new TimeTableException("Index " + ID + ": ConsistTemplateID cannot have a null value.", TimeTableException.Type.MissingData); } }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'ConsistTemplateID' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // Opmerking
                        try { if (!reader.IsDBNull(reader.GetOrdinal("Opmerking"))) { item.TrainInstructions = reader.GetString(reader.GetOrdinal("Opmerking")); } }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'Opmerking' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // PeriodStart and PeriodEnd
                        try
                        {
                            // The defaults cover the whole DateTime range, so a null PeriodStart
                            // or PeriodEnd leaves that side open.
                            item.PeriodStart = DateTime.MinValue;
                            item.PeriodEnd = DateTime.MaxValue;

                            if (!reader.IsDBNull(reader.GetOrdinal("PeriodStart")))
                                item.PeriodStart = reader.GetDateTime(reader.GetOrdinal("PeriodStart"));

                            if (!reader.IsDBNull(reader.GetOrdinal("PeriodEnd")))
                                item.PeriodEnd = reader.GetDateTime(reader.GetOrdinal("PeriodEnd"));

                            // An out-of-period item still reaches table and reference; Stale makes
                            // Update drop it from table.
                            if (!IsWithinPeriod(item))
                                item.Stale = true;

                        }
                        catch (IndexOutOfRangeException)
                        {
                            throw new TimeTableException("Field 'PeriodStart' or 'PeriodEnd' not found in table 'TimeTable'", TimeTableException.Type.MissingField);
                        }

                        // date processing
                        if (item.EntryPoint != "ORDER")
                        {
                            // Rebases the stored time of day onto the load date. With now on day
                            // 62 of its year, a stored 14:35 goes to year 1 day 1, then
                            // AddYears(year − 1), then AddDays(61), ending at 14:35 on day 62.
                            item.EntryPoint_time = DateTime.MinValue + item.EntryPoint_time.TimeOfDay;
                            item.EntryPoint_time = item.EntryPoint_time.AddYears(now.Year - 1);
                            item.EntryPoint_time = item.EntryPoint_time.AddDays(now.DayOfYear - 1);

                            // Unless exact spawn times are set, 0 to 39 seconds are added.
                            if (!(bool)simulation.Settings["SPAWNEXACTTIME"])
                                item.EntryPoint_time = item.EntryPoint_time.AddSeconds(simulation.RandomProvider.Next(0, 40));

                            // ExpectedTime is taken before AddDelay, so it stays the timetable
                            // time and EntryPoint_time − ExpectedTime is the delay.
                            item.ExpectedTime = item.EntryPoint_time;

                            if ((bool)simulation.Settings["DELAYSUSED"])
                                AddDelay(item);
                        }
                        else
                        {
                            // ORDER rows get 23:59:59 on the load date (86,399 seconds after
                            // midnight), with no jitter and no delay. GetUnspawned skips them.
                            item.EntryPoint_time = DateTime.MinValue;
                            item.EntryPoint_time = item.EntryPoint_time.AddYears(now.Year - 1);
                            item.EntryPoint_time = item.EntryPoint_time.AddDays(now.DayOfYear - 1);
                            item.EntryPoint_time = item.EntryPoint_time.AddSeconds(24 * 60 * 60 - 1); // almost midnight, between day 0 and day++
                        }

                        // platform stops
                        try { if (!reader.IsDBNull(reader.GetOrdinal("TimeTableStops"))) { item.ParsePlatformStop(reader.GetString(reader.GetOrdinal("TimeTableStops"))); } }
                        catch (IndexOutOfRangeException) { throw new TimeTableException("Field 'TimeTableStops' not found in table 'TimeTable'", TimeTableException.Type.MissingField); }

                        // Compared with the live clock. EntryPoint_time already includes the
                        // delay, so a train timetabled at 09:30 and delayed 40 minutes is still
                        // live when loading at 10:00.
                        if (item.EntryPoint_time < simulation.timer.Now)
                        {
                            item.Stale = true;
                        }

                        // An item reaches table only if it runs today, its entry point names a
                        // track, and TimetableExpertLevels does not reject its Train_ID. FAC items
                        // also need a random draw to pass.
                        if (dayMatches)
                        {
                            if( simulation.TrackByDescription(item.EntryPoint) != null)
                            {
                                if (!simulation.TimetableExpertLevels.IsRejected(item.Train_ID))
                                {
                                    if (!item.FAC)
                                    {
                                        table.Add(item);
                                    }
                                    else
                                    {
                                        // Next(0, 100) < p holds for p of the 100 values, so the
                                        // FAC item is kept with the percentage
                                        // ComputeFACProbability gives for the EXTRATRAINS setting.
                                        if (simulation.RandomProvider.Next(0, 100) < ComputeFACProbability((int)simulation.Settings["EXTRATRAINS"]))
                                        {
                                            table.Add(item);
                                        }
                                    }
                                }
                            }

                        }

                        // On a later load the DB_ID is already present, so reference keeps the
                        // earlier object while table gets a new one for the new day.
                        TimeTableItem ttiLocated = reference.Find(tti => tti.DB_ID == item.DB_ID);
                        if (ttiLocated == null)
                            reference.Add(item);

                    }
                }
                // The date base is recorded, not the clock; for the 23:00 load it is one hour
                // ahead.
                LastAdded = now;
                reader.Close();
                
                // Extra trains are generated after every database load, including the 23:00 one,
                // from whatever table holds at that moment.
                InsertExtraTrains();
            }

            // Scenario consists go into table only, not into reference. A Train_ID already in
            // table is reported and skipped. The 23:00 load (now ahead of the clock) skips them.
            if (scenario != null && now <= simulation.timer.Now)
            {
                // Scenario consists go in without delay, jitter or database checks; their spawn
                // time is used as given.
                foreach (Scenarios.ScenarioSpawnConsist c in scenario.SpawningConsists)
                {
                    TimeTableItem item = new TimeTableItem(simulation);

                    item.EntryPoint_time = c.spawnTime;
                    item.EntryPoint = c.spawnTrack;
                    item.Speed = (short)c.speed;
                    item.ConsistTemplate = c.template;
                    item.Train_Type = c.type;
                    item.TrainModel = c.physics;
                    item.Train_ID = c.ID;
                    item.Steering_ID = c.SteeringID;
                    item.ExpectedTime = item.EntryPoint_time;
                    item.IsEngineeringTrain = c.isEngineeringTrain;
                    item.Destination = c.destination;
                    item.HeadedTowards = c.commDestination;
                    item.Orders = c.orders;
                    // A null raw platform string becomes empty before parsing, so
                    // ParsePlatformStop always receives a string.
                    item.RawPlatformDataString = c.rawPlatformData ?? "";

                    item.ParsePlatformStop(item.RawPlatformDataString);
                    // Matching is by Train_ID only, so a database train with the same ID blocks
                    // the scenario consist.
                    bool alreadyExists = table.Exists(delegate(TimeTableItem item2) { return item2.Train_ID == item.Train_ID; });
                    if (!alreadyExists)
                    {
                        table.Add(item);
                    }
                    else
                    {
                        MessageBox.Show("Scenaro consist " + item.Train_ID +
                                        " already defined in timetable - consist will not be loaded twice!", "Scenario Error",
                                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                // Scenario items were appended after the database rows, so table is re-sorted into
                // the ExpectedTime order that InsertTimeTableItem assumes.
                table.Sort(CompareByExpTime);
            }
        }

        /// <summary>
        /// Maps the EXTRATRAINS percentage to a keep chance for FAC rows: 0 or less gives 5, 1–24
        /// gives 25, 25–49 gives 35, 50–74 gives 45, and 75 or more gives 65.
        /// </summary>
        private static int ComputeFACProbability(int chance)
        {
            int result = 5;
            
            if (chance > 0 && chance < 25)
            {
                result = 25;
            }
            else if (chance >= 25 && chance < 50)
            {
                result = 35;
            }
            else if (chance >= 50 && chance < 75)
            {
                result = 45;
            }
            else if (chance >= 75)
            {
                result = 65;
            }
            
            return result;
        }

        /// <summary>
        /// True when the clock lies in [PeriodStart, PeriodEnd + 1 day]. A PeriodEnd at midnight of
        /// a date keeps the item valid until midnight of the next date. The check uses the clock,
        /// not the load date.
        /// </summary>
        private bool IsWithinPeriod(TimeTableItem item)
        {
            DateTime endDate = item.PeriodEnd;

            // add a 24 hours, but only if the end date is not the 'guard date' DateTime.MaxValue
            if (item.PeriodEnd < DateTime.MaxValue)
                endDate = endDate.AddDays(1);

            return ( (simulation.timer.Now >= item.PeriodStart) && (simulation.timer.Now <= endDate) );
        }

        /// <summary>
        /// Splits on single spaces and drops empty parts. Null or empty input gives null; input of
        /// only spaces gives an empty array.
        /// </summary>
        private string[] SplitTracks(string tracks)
        {
            if (!String.IsNullOrEmpty(tracks))
            {
				string[] sep = new string[1] { " " };
                return tracks.Split(sep, StringSplitOptions.RemoveEmptyEntries);
            }
            return null;
        }
		
        /// <summary>
        /// Orders by ExpectedTime, the undelayed timetable time, not by the actual entry time.
        /// </summary>
        private static int CompareByExpTime(TimeTableItem a, TimeTableItem b)
		{
			return a.ExpectedTime.CompareTo(b.ExpectedTime);
		}
		
        /// <summary>
        /// Reads one weekday column: null throws MissingData and an absent column throws
        /// MissingField. Reflection sets the TimeTableItem bool property named like the column.
        /// </summary>
        private void GetDay(TimeTableItem item, string dayOfWeek, DbDataReader reader, ref bool dayMatches, string thisDayOfWeek)
        {
            try
            {
                if (!reader.IsDBNull(reader.GetOrdinal(dayOfWeek)))
                {
                    Type t = item.GetType();
                    PropertyInfo pi = t.GetProperty(dayOfWeek);
                    bool dayShow = reader.GetBoolean(reader.GetOrdinal(dayOfWeek));
                    pi.SetValue(item, dayShow, null);
                    // Only a false flag can change, so once a column has matched, later calls keep
                    // it true.
                    if (!dayMatches)
                    {
                        if (thisDayOfWeek == dayOfWeek && dayShow != false)
                        {
                            dayMatches = true;
                        }
                        else
                        {
                            dayMatches = false;
                        }
                    }
                }
                else
                {
                    throw new TimeTableException("Field '" + dayOfWeek + "' cannot have a null value.", TimeTableException.Type.MissingData);
                }
            }
            catch (IndexOutOfRangeException)
            {
                throw new TimeTableException("Field '" + dayOfWeek + "' not found in table 'TimeTable'", TimeTableException.Type.MissingField);
            }
        }

		/// <summary>
		/// Adds extra-train copies of random table items. The number of attempts is the EXTRATRAINS
		/// percentage of a base drawn between 288 and 383.
		/// </summary>
		private void InsertExtraTrains()
		{
			// How many extra tains?
		    int extraTrainsPercentage = (int)simulation.Settings["EXTRATRAINS"];
		    int initialExtraTrains = simulation.RandomProvider.Next(288, 384);

			// Example: a base of 300 at 10% gives 30 attempts, and 0% gives none. An attempt that
			// fails IsValidExtraTrain is lost, not retried.
			int numberExtra = (int)Math.Round((float)((initialExtraTrains * extraTrainsPercentage) / 100f));
			int numberExtraInserted = 0;
			
			for (int cycle = 0; cycle < numberExtra; cycle++)
			{
				// pick a template
				int index = simulation.RandomProvider.Next(0, table.Count);
				// table must be non-empty whenever numberExtra is positive, since the index comes
				// from Next(0, table.Count). Earlier copies sit in table too, so they can serve as
				// templates.
				TimeTableItem extraTrainsTemplate = table[index];

                if (IsValidExtraTrain(extraTrainsTemplate))
                {
                    numberExtraInserted += 1;
                    // we need a copy, could have been erased below
                    TimeTableItem copy = new TimeTableItem(extraTrainsTemplate);
                    // The copy runs 10 to just under 30 minutes (600 to 1799 s) after the
                    // template's ExpectedTime. Its EntryPoint_time is taken from that value before
                    // any delay.
                    copy.ExpectedTime = extraTrainsTemplate.ExpectedTime.AddSeconds(simulation.RandomProvider.Next(600, 1800));
                    copy.EntryPoint_time = copy.ExpectedTime;

                    // A copy is never FAC; it gets the next extra number as Train_ID and no
                    // movement orders.
                    copy.FAC = false;
                    copy.Train_ID = ExtraTrainsNumber.ToString();
                    copy.Extra = true;
                    copy.Orders = new MovementOrderList(); // empty MO list

                    // compute new times for platform stops, but only if there are platform stops - we may not see some of
                    // the 'starting location' extra trains arriving with FAC's
                    if (copy.PlatformStops.Count > 0)
                    {
                        // Platform times shift by the same offset as the entry, computed on time
                        // of day. A template at 10:00 with its copy at 10:17 moves every stop by
                        // 17 minutes.
                        TimeSpan delta = copy.ExpectedTime.TimeOfDay - extraTrainsTemplate.ExpectedTime.TimeOfDay;

                        for (int i = 0; i < copy.PlatformStops.Count; i++)
                        {
                            PlatformItem p = copy.PlatformStops[i];

                            if (p.StopType == PlatformItem.PlatformStopType.ArriveDepart)
                            {
                                p.Arrive = p.Arrive.Add(delta);
                                p.Depart = p.Depart.Add(delta);
                            }
                            else if (p.StopType == PlatformItem.PlatformStopType.ArriveOnly)
                            {
                                p.Arrive = p.Arrive.Add(delta);
                            }
                            else if (p.StopType == PlatformItem.PlatformStopType.DepartOnly)
                            {
                                p.Depart = p.Depart.Add(delta);
                            }
                        }
                    }

					// Increments through the property, so reaching 67000 wraps to 66000.
					this.ExtraTrainsNumber = ExtraTrainsNumber + 1;

					// The delay is applied after the copy's ExpectedTime is fixed, so it is
					// measured from the copy's own shifted time.
					if ((bool)simulation.Settings["DELAYSUSED"])
						this.AddDelay(copy);

					if (!table.Contains(copy))
					{
						// Placed among the table items by ExpectedTime.
						this.InsertTimeTableItem(copy);
					}

					// A copy can still fall before the clock when its template was early enough;
					// Stale lets Update drop it.
					if (copy.EntryPoint_time < simulation.timer.Now)
					{
						copy.Stale = true;
					}
                }
			}

            numberExtraInserted = -1;
		}

        /// <summary>
        /// The checks below run one after another, and a later check still runs after an earlier
        /// one has rejected the candidate. The candidate is valid only when none of them set result
        /// to false.
        /// </summary>
        private bool IsValidExtraTrain(TimeTableItem extraTrainCandidate)
        {
            bool result = true;

            // Trains ending at "Hengelo" or "Mariënberg" are never used as extra-train templates.
            if (extraTrainCandidate.End_NX == "Hengelo" || extraTrainCandidate.End_NX == "Mariënberg")
            {
                result = false;
            }

            // Trains starting at "Hengelo" or "Mariënberg" are rejected; two other start names
            // pass only by chance.
            if (extraTrainCandidate.Start_NX == "Hengelo" || extraTrainCandidate.Start_NX == "Mariënberg")
            {
                result = false;
            }
            else if (extraTrainCandidate.Start_NX == "Zutphen")
            {
                // Next(0, 100) > 35 rejects 64 of 100 values, so 36% of these candidates survive
                // this check.
                int tenPercentChance = simulation.RandomProvider.Next(0, 100);

                if (tenPercentChance > 35)
                {
                    result = false;
                }
            }
            else if (extraTrainCandidate.Start_NX == "Nijverdal")
            {
                // Only values 0 to 10 pass, so 11% survive.
                int tenPercentChance = simulation.RandomProvider.Next(0, 100);

                if (tenPercentChance > 10)
                {
                    result = false;
                }
            }

            // A HeadedTowards value of "Mbg" always rejects the candidate.
            if (extraTrainCandidate.HeadedTowards == "Mbg")
            {
                result = false;
            }
            
            // The entry checks run only while the candidate is still valid. An entry point that
            // names no track rejects it.
            if (result && !String.IsNullOrEmpty(extraTrainCandidate.EntryPoint))
            {
                Track entry = simulation.TrackByDescription(extraTrainCandidate.EntryPoint);
                if (entry != null)
                {
                    Section section = entry.Section(Consist.Sig2Veh(entry.SpawnDirection));
                    if (section != null && section.FullBlockCheck)
                    {
                        int checkForFull = simulation.RandomProvider.Next(0, 100);
                        // 26 of 100 draws (0–25) keep a candidate whose entry section has
                        // FullBlockCheck set.
                        if (checkForFull > 25)
                        {
                            result = false;
                        }
                    }
                }
                else
                {
                    result = false;
                }
            }

            // Electric consist templates also need a catenary track at the destination.
            if (simulation.consistTemplates[extraTrainCandidate.ConsistTemplate].IsElectricTrain)
            {
                bool havePassenger = true;

                if (havePassenger)  
                {
                    // Destination tracks come from HeadedTowards, falling back to End_NX when that
                    // yields none. An empty list finds no catenary track and rejects the
                    // candidate.
                    List<Track> destTracks = simulation.GetTracksOfDestination(extraTrainCandidate.HeadedTowards);
                    if (destTracks.Count == 0)
                    {
                        destTracks = simulation.GetTracksOfDestination(extraTrainCandidate.End_NX);
                    }
                    
                    Track hasCatenary = destTracks.Find(delegate(Track track) { return track.HasCatenary; });
                    if (hasCatenary == null)
                        result = false;
                }
            }
            
            return result;
        }

        /// <summary>
        /// Inserts while keeping ExpectedTime order, assuming table is already in that order. With
        /// times 10:00 and 10:20, a copy at 10:05 goes to index 1, 09:50 to index 0, and 10:30 is
        /// appended. With a single item the loop starts at the last index and appends. With an
        /// empty table the loop does not run and nothing is inserted.
        /// </summary>
        private void InsertTimeTableItem(TimeTableItem copy)
		{
			DateTime randomTime = copy.ExpectedTime;
			
			for (int cycle = 0; cycle < table.Count; cycle++)
			{
				if (cycle < (table.Count - 1))
				{
					if ((table[cycle].ExpectedTime <= randomTime) &&
					    (table[cycle + 1].ExpectedTime >= randomTime))
					{
						table.Insert(cycle + 1, copy);
						return;
					}
					else if (cycle == 0 && table[cycle].ExpectedTime >= randomTime)
					{
						table.Insert(0, copy); // <- first
					    return;
					}
				}	
				else
				{	
					table.Add(copy);
                    return;
				}
			}
		}

		// Sets random delay, usually higher for freight trains
		private void AddDelay(TimeTableItem item)
		{
			// DELAYS is a percentage: with 30, draws 0–29 of Next(100) delay the train.
			if (Rand.Next(100) < (int)simulation.Settings["DELAYS"])
			{
			    double lambdaValue = item.DelayLambdaWorkDays;

                // Weekend and holiday days use the weekend lambda; the check uses the item's entry
                // date.
                if (DateHelper.IsWeekend(item.EntryPoint_time) || DateHelper.IsHoliday(item.EntryPoint_time))
                    lambdaValue = item.DelayLambdaWeekends;

                // The vehicle list only decides passenger versus freight here, so the direction
                // passed does not matter.
                var rollingStockList = this.GetVehicles(item, Vehicles.Direction.Left);

                double MinutesDelayed = this.CalculateDelay(lambdaValue, rollingStockList.IsPassengerTrain());

                if (rollingStockList.IsPassengerTrain())
                {
                    // Passenger delays are capped at 30 minutes and then reduced by 0 to 4
                    // minutes.
                    MinutesDelayed = Math.Min(MAX_DELAY_MINUTES_PASSENGER, MinutesDelayed);
                    // don't inflict max delay on all passenger trains
                    MinutesDelayed -= simulation.RandomProvider.Next(5);
                }
				
               
                // Only EntryPoint_time moves; ExpectedTime keeps the timetable time, and
                // MinutesDelayed records the difference.
                item.EntryPoint_time = item.EntryPoint_time.AddMinutes(MinutesDelayed);
				item.MinutesDelayed = MinutesDelayed;
			}
		}
	
		/// <summary>
		/// Returns a value in [min, max) with three decimals: (2, 5) gives 2.000 up to 4.999.
		/// </summary>
		private double RangeDelay(int min, int max)
		{
			return (Rand.Next(min * 1000, max * 1000) / 1000.0d);
		}

		/// <summary>
		/// Delay in minutes: an exponential draw with the given lambda is multiplied by the cap c,
		/// divided by 14 − DELAYSCALE, then limited to c.
		/// </summary>
		private double CalculateDelay(double LambdaValue, bool isPassenger)
		{
		    double result = 0.0d;

		    this.RandExponential.Lambda = LambdaValue;

            double c =   MAX_DELAY_MINUTES_FREIGHT;
			double delayScale = (double)simulation.Settings["DELAYSCALE"];
			// DELAYSCALE 4 gives a divisor of 10. Raising the setting shrinks the divisor and
			// lengthens delays.
			delayScale = -delayScale + 14;

            if( isPassenger)
            {
                c = MAX_DELAY_MINUTES_PASSENGER;
            }
            else
            {
                c = MAX_DELAY_MINUTES_FREIGHT;
            }

		    // Example for a passenger train with divisor 10: a draw of 2.0 gives 2.0 × 30 / 10 = 6
		    // minutes, and 6.0 gives 18. A draw of 10.0 or more hits the 30-minute cap.
		    result = Math.Min(c, ((this.RandExponential.Next() * c) / delayScale));

		    // A capped result is reduced by 0 to 9 minutes, so capped trains do not all share the
		    // same delay.
		    if ( result == c )
		    {
		        result -= simulation.RandomProvider.Next(10);
		    }
			return result;
		}
		
		// this method contains all the spawning logic
		public void Update()
		{
			// Does nothing when trains are disabled.
			if (!simulation.NoTrains)
			{
				// Kick items from table
				int index = 0;
				// Removes spawned and stale items in place. The index only advances when nothing
				// was removed, so consecutive removable items are all caught.
				while (index < table.Count)
				{
					TimeTableItem ttitem = table[index];
					if (ttitem.Spawned || ttitem.Stale)
					{
						table.RemoveAt(index);					
					}
					else
					{
						index += 1;
					}
				}

                // During the first 50 ms after the start nothing is announced. From 50 ms to 5 s,
                // items delayed past the start are pushed to the note form; after 5 s, delay
                // announcements run.
                if (simulation.timer.Now > simulation.timer.StartTime.AddMilliseconds(50))
                {
                    if (simulation.timer.Now > simulation.timer.StartTime.AddSeconds(5))
                    {
                        foreach (TimeTableItem ttitem in table)
                        {
                            // An item is announced once its timetable time has passed, if it is
                            // not yet announced, not an extra train, and its delay reaches
                            // DELAYANNOUNCETHRESHOLD.
                            if (ttitem.ExpectedTime < simulation.timer.Now && !ttitem.DelayAnnounced && ttitem.MinutesDelayed >= (int)simulation.Settings["DELAYANNOUNCETHRESHOLD"] && ttitem.Extra == false)
                            {
                                // Marked before the expert setting is checked, so without
                                // NEIGHBOURNOTIFYDELAYEXPERT the item is marked without any call.
                                ttitem.DelayAnnounced = true;

                                Track delaySpawnTrack = simulation.TrackByDescription(ttitem.EntryPoint);

                                if ((bool)simulation.Settings["NEIGHBOURNOTIFYDELAYEXPERT"])
                                {
                                    // Entry tracks with a stack use the stack manager's
                                    // conversation; others use the neighbour dispatcher's.
                                    if (delaySpawnTrack != null && delaySpawnTrack.HasStack)
                                    {
                                        AnnounceDelayedStackSpawningItem(ttitem);
                                    }
                                    else
                                    {
                                        AnnounceDelayed(ttitem);
                                    }
                                }
                            }
                        }
                    }
                    else 
                    {
                        // Added to make sure call for irregular trains are called in advance
                        foreach (TimeTableItem ttitem in table)
                        {
                            // Selects items whose delay carries them across the start. Example:
                            // start 10:00, timetable 09:55, delayed entry 10:10.
                            if ((ttitem.EntryPoint_time > simulation.timer.StartTime) && (ttitem.ExpectedTime < simulation.timer.StartTime) && (ttitem.DelayAnnounced == false))
                            {
                                // sortedTable is rebuilt for each such item before its position is
                                // looked up.
                                SortTable();
                                int candidate = sortedTable.IndexOf(ttitem);
                                string thisNeighbour = simulation.NeighbourName(ttitem.EntryPoint);
                                int firstSearch = candidate - 1;
                                bool foundSame = false;
                                bool reachedTop = false;

                                // Walks back through earlier entries by EntryPoint_time until it
                                // finds one from the same neighbour that is not an extra train, or
                                // runs past the start of the list.
                                while (foundSame == false && reachedTop == false)
                                {
                                    if (firstSearch < 0)
                                    {
                                        reachedTop = true;
                                        // The item is marked only when a handler is attached.
                                        // Without one, the same item is tried again on later
                                        // Update calls inside this window.
                                        if (PushToNoteForm != null)
                                        {
                                            PushToNoteForm(ttitem, null);
                                            ttitem.DelayAnnounced = true;
                                        }
                                    }
                                    else
                                    {
                                        TimeTableItem previousTTO = sortedTable[firstSearch];
                                        if (simulation.NeighbourName(previousTTO.EntryPoint) == thisNeighbour && !previousTTO.Extra)
                                        {
                                            foundSame = true; // found the same neighbor of the Spawnlist
                                            if (PushToNoteForm != null)
                                            {
                                                PushToNoteForm(ttitem, previousTTO);
                                                ttitem.DelayAnnounced = true;
                                            }
                                        }
                                        else
                                        {
                                            firstSearch = firstSearch - 1;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

				// refresh reference too
				// Check if items need to be added to the list (at midnight)
				if (!(scenario != null && scenario.LoadFromTimetable == false))
				{
					// Runs when there is no scenario, or the scenario loads from the timetable.
					DateTime timeNow = simulation.timer.Now;
					// After 23:00 the clock plus one hour lies in the next day, so the next day's
					// weekday and date are loaded once per night.
					if (timeNow.Hour >= 23 && lateNightTripWire == false)
					{
						AddItems(DateHelper.GetDayOfWeek(simulation.timer.Now.AddHours(1)), simulation.timer.Now.AddHours(1));
						lateNightTripWire = true;
					}
					
					if (lateNightTripWire)
					{
						// Re-arms at hour 0, so the next load happens after 23:00 of the new day.
						if (simulation.timer.Now.Hour == 0)
						{
							lateNightTripWire = false;
						}
					}
				}
				
				// UpdateTimer cycles 0, 1, 2, 3, so the spawning logic runs on one of every four
				// Update calls.
				if (UpdateTimer == 0)
				{
					UpdateForSpawning();
				}
				
                UpdateTimer = UpdateTimer + 1;
                if (UpdateTimer >= 4) { UpdateTimer = 0; }
			}
		}
		
		// ID
		public TimeTableItem Find(string trainID)
		{
            // First match in table order, or null when none matches.
            var item = table.Find(t => t.Train_ID == trainID);
			
			return item;
		}
	
		public TimeTableItem FindInReference(string trainID)
		{
		    // Searches reference, which also holds rows that do not run today.
		    var item = reference.Find(t => t.Train_ID == trainID);
			
			return item;
		}
		
		// PathID
		public List<TimeTableItem> Find(int pathID)
		{
		    // All table items using that path template.
		    var result = table.FindAll(t => t.PathTemplateID == pathID);
			
			return result;
		}
		
		// PathID
		public List<TimeTableItem> FindInReference(int pathID)
		{
		    // All reference items using that path template.
		    var result = reference.FindAll(t => t.PathTemplateID == pathID);
			
			return result;
		}
		
		// this method is used to find the next train after a given time table item.  The current implementation finds
		// the next train by sorting the items based on time, and then simply moving on in the list.  For large
		// lists this may not be very performant.
		private TimeTableItem Next(TimeTableItem item)
		{
			// Returns the next item by EntryPoint_time with the same entry point, or null.
			// Spawning uses it to decide whether an extra or FAC train follows.
			TimeTableItem nextItem = null;
			SortTable();
			
			// If item is not in table, IndexOf gives −1 and the scan starts at the first entry.
			int position = sortedTable.IndexOf(item);
			bool notFinished = true;
			
			while (notFinished)
			{
				if (sortedTable.Count - 1 > position)
				{
					if (sortedTable[position + 1].EntryPoint == item.EntryPoint)
					{
						nextItem = sortedTable[position + 1];
						notFinished = false;
					}
					else
					{
						position += 1;
					}
				}
				else
				{
					notFinished = false; 
				}
			}
			
			return nextItem;
		}
		
		private void SetBlockDirection(Track spawnTrack)
		{
			// Claims the neutral, unlocked section on the spawn side for the spawn direction. A
			// section already pointing either way, or locked, is left unchanged.
			if (spawnTrack.SpawnDirection == Direction.Right)
			{
				if (spawnTrack.sectionRight.Locked == false && spawnTrack.sectionRight.DirectionFlag == Direction.Neutral)
				{
					spawnTrack.sectionRight.DirectionFlag = Direction.Right;
				}
			}
			
			if (spawnTrack.SpawnDirection == Direction.Left)
			{
				if (spawnTrack.sectionLeft.DirectionFlag == Direction.Neutral && spawnTrack.sectionLeft.Locked == false)
				{
					spawnTrack.sectionLeft.DirectionFlag = Direction.Left;
				}
			}
		}

		/// <summary>
		/// Attached to every consist spawned or placed here; DisconnectTrain detaches it.
		/// </summary>
		private void spawning_onStopOrStart(Consist train)
		{
			simulation.TrainMoved(train);
		}

		/// <summary>
		/// Decides whether an item may enter on track, and may change the item while doing so. The
		/// DependsOnTrain and CrossingWithTrain checks move EntryPoint_time forward and may start
		/// authorization calls.
		/// </summary>
		private bool CanSpawn(Track track, TimeTableItem item)
		{
			bool result = true;
			bool blockOccupied = false;
			bool canAcceptDiretionFromThisEnd = false;
			bool canAcceptNeighbour = false;
            bool depForTrainOkay = true;
			
			// Only a Left or Right spawn direction, with spawning enabled, can accept; any other
			// direction leaves the flag false.
			if (track.SpawnDirection == Direction.Right)
			{
                canAcceptDiretionFromThisEnd = !track.SpawningDisabled;
			}
			
			if (track.SpawnDirection == Direction.Left)
			{
                canAcceptDiretionFromThisEnd = !track.SpawningDisabled;
			}
			
			// determine if block is occupied
			if (track.Occupied)
			{
                blockOccupied = true;

            }
            else if (track.AutomaticBlock != null)
            {
                if (!track.AutomaticBlock.IsSpawningIntoFirstBlockPossible(track))
                    blockOccupied = true;
            }

            // A train being set to the neighbour on this track counts as occupying it, just like
            // an occupied track or an automatic block refusing a spawn into its first block.
            if (!String.IsNullOrEmpty(track.TrainBeingSetToNeighbour))
            {
                blockOccupied = true;
            }

			// A wrong-line reservation admits only the train it names.
			if (track.WrongLineReserved == null || item.Train_ID == track.WrongLineReserved)
			{
				canAcceptNeighbour = true;
			}

            // While the consist list contains the DependsOnTrain unit, entry moves to
            // FutureMinutes(DependsOnDelay, DependsOnDelay + 5), for example (3, 8).
            // MinutesDelayed ends at 1000, which spawning replaces with the real difference.
            if (simulation.consistList.ContainsUnit(item.DependsOnTrain))
            {
                depForTrainOkay = false;
                
                double minutesMin = item.DependsOnDelay;
                double minutesMax = minutesMin + 5.0d;

                item.EntryPoint_time = simulation.FutureMinutes(minutesMin, minutesMax);
                TimeSpan delayAdded = item.EntryPoint_time - item.ExpectedTime;
                item.MinutesDelayed = delayAdded.TotalMinutes;
                item.MinutesDelayed = 1000;
            }

            // Crossing handling runs only while no authorization call is in progress. Setting
            // track.LastDespawnedTrainID to this train's ID records that the crossing call was
            // made.
            if (!String.IsNullOrEmpty(item.CrossingWithTrain))
            {
                if (!item.AuthCallInProgress)
                {
                    if (track.LastDespawnedTrainID != item.Train_ID)
                    {
                        // If track.LastDespawnedTrainID already names the crossing train, nothing
                        // holds the item.
                        if (track.LastDespawnedTrainID != item.CrossingWithTrain)
                        {
                            // Holding starts only when the crossing train is on the network;
                            // otherwise the item is free to spawn.
                            if (simulation.consistList.WithTrainID(item.CrossingWithTrain) != null)
                            {
                                depForTrainOkay = false;
                                CallDispatcherForAuthorizationCrossingFirst(item, simulation.TrackByDescription(item.EntryPoint), false);
                                track.LastDespawnedTrainID = item.Train_ID;
                                // Entry moves to FutureMinutes(5.3, 8.8), and MinutesDelayed
                                // becomes the entry time minus the timetable time.
                                item.EntryPoint_time = simulation.FutureMinutes(5.3d, 8.8d);
                                TimeSpan delayAdded = item.EntryPoint_time - item.ExpectedTime;
                                item.MinutesDelayed = delayAdded.TotalMinutes;
                            }
                        }
                    } 
                    else
                    {

                        // Reached when the call was already made: the item waits again with
                        // FutureMinutes(8, 10) and the 1000 marker.
                        depForTrainOkay = false;
                        item.MinutesDelayed = 1000;
                        item.EntryPoint_time = simulation.FutureMinutes(8, 10.0d);

                        if (track.LastDespawnedTrainID == item.Train_ID)
                        {
                            // More than 20 minutes past ExpectedTime, the call is repeated with
                            // the annoyed flag.
                            if (item.ExpectedTime.AddMinutes(DELAY_ANNOUNCE_THRESHOLD) < simulation.timer.Now)
                            {
                                CallDispatcherForAuthorizationCrossingFirst(item, simulation.TrackByDescription(item.EntryPoint), true);
                                item.AuthCalledOnce = true;
                            }
                        }
                    }
                }
            }



			// Any failed condition makes the result false. All flags are evaluated first, so the
			// changes above happen even when the block is occupied.
			if (blockOccupied)
			{
				result = false;
			}
			
			if (canAcceptDiretionFromThisEnd == false)
			{
				result = false;
			}

            if (track.SpawningDisabled)
            {
                result = false;
            }
	
			if (canAcceptNeighbour == false)
			{
				result = false;
			}
			
			if (depForTrainOkay == false)
			{
				result = false;
			}
			
			return result;
		}
		
		// Train is refused by dispatcher
        private int RefusedTrains(Track track)
        {
            // Counts refused table items whose entry point is this track.
            int result = 0;

            for (int i = 0; i < table.Count; i++)
            {
                if (table[i].Refused)
                {
                    if (table[i].EntryPoint == track.Description)
                    {
                        result++;
                    }
                }
            }

            return result;
        }

		/// <summary>
		/// Checks the interlocking state on the spawn side without changing it; each failing
		/// condition only sets blockOK to false.
		/// </summary>
		private bool BlockOK(Track track)
		{
			bool blockOK = true;

			if (track.SpawnDirection == Direction.Right)
            {
                if (track.sectionRight != null)
                {
                    // The section must point the spawn way or be neutral.
                    bool setRight = track.sectionRight.DirectionFlag == track.SpawnDirection || track.sectionRight.DirectionFlag == Direction.Neutral;
                    if (!setRight)
					{
						blockOK = false;
					}

                    // A cooperative section must also be empty.
                    if (track.sectionRight.SectionType == Section.Type.Cooperative)
                    {
                        if (track.sectionRight.IsSectionOccupied)
                        {
                            blockOK = false;
                        }
                    }
                }
                
                // An automatic block must point the spawn way unless it is a back flipper.
                if (track.AutomaticBlock != null && track.AutomaticBlock.DirectionFlag != Direction.Right &&
                    track.AutomaticBlock.IsBackFlipper == false)
                {
                    blockOK = false;
                }
			}
			
			if (track.SpawnDirection == Direction.Left)
            {
                if (track.sectionLeft != null)
                {
                    bool setLeft = track.sectionLeft.DirectionFlag == track.SpawnDirection || track.sectionLeft.DirectionFlag == Direction.Neutral;
                    if (!setLeft)
					{
						blockOK = false;
					}
					
					if (track.sectionLeft.SectionType == Section.Type.Cooperative)
                    {
                        if (track.sectionLeft.IsSectionOccupied)
                        {
                            blockOK = false;
                        }
                    }
                }

                if (track.AutomaticBlock != null && track.AutomaticBlock.DirectionFlag != Direction.Left &&
                    track.AutomaticBlock.IsBackFlipper == false)
                {
                    blockOK = false;
                }
			}

            // Consist.Sig2Veh converts the spawn direction to a vehicle direction to pick the
            // section on that side.
            Section tempSection = track.Section(Consist.Sig2Veh(track.SpawnDirection));
            if (tempSection != null && Interlocking.Interlocking.SectionIsNotEmptyButShouldBe(tempSection))
            {
                blockOK = false;
            }

            // A back-flipper block whose full block is occupied also refuses.
            if (track.AutomaticBlock != null && track.AutomaticBlock.IsBackFlipper && track.AutomaticBlock.IsFullBlockOccupied)
            {
                blockOK = false;
            }

			return blockOK;
		}

        /// <summary>
        /// True when there is no stack. With a stack, an electric train needs a catenary stack
        /// track and other trains need any free stack track.
        /// </summary>
        private bool StackOK(Track track, TimeTableItem item)
        {
            bool result = true;

            SpawnStack spawnStack = track.Stack(track.SpawnDirection);

            if (spawnStack != null)
            {
                Vehicles.Direction vehDir = Vehicles.Direction.Left;

                if (spawnStack.Spawn.SpawnDirection == Direction.Right)
                    vehDir = Vehicles.Direction.Right;

                // Vehicles are fetched in the stack's spawn direction only to read
                // IsElectricTrain.
                RollingStockList trainConfig = simulation.schedule.GetVehicles(item, vehDir);

                if (trainConfig.IsElectricTrain)
                {
                    if (!spawnStack.HasCatenaryTrackAvailable)
                        result = false;
                }
                else if (!spawnStack.HasTrackAvailable)
                {
                    result = false;
                }
            }

            return result;
        }

		/// <summary>
		/// Copies table and sorts the copy by EntryPoint_time; table's own order is left untouched.
		/// </summary>
		private void SortTable()
		{
			sortedTable.Clear();
			for (int i = 0; i < table.Count; i++)
			{
				sortedTable.Add(table[i]);
			}
			sortedTable.Sort(delegate(TimeTableItem a, TimeTableItem b)
			                 {
			                     return a.EntryPoint_time.CompareTo(b.EntryPoint_time);
			                 });
		}

        /// <summary>
        /// Items entering within n minutes of now, skipping spawned, stale and ORDER items. Late
        /// items with past times are included.
        /// </summary>
        public List<TimeTableItem> GetUnspawned(int n)
        {
            DateTime end = simulation.timer.Now.AddMinutes(n);
            List<TimeTableItem> result = new List<TimeTableItem>();

            foreach (TimeTableItem item in table)
            {
                if (item.Spawned || item.Stale) continue;
                if (item.EntryPoint.StartsWith("ORDER") == true) continue;
                if (item.EntryPoint_time > end) continue;
                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Also takes items beyond the window while fewer than minTrains have been taken. The first
        /// minTrains qualifying items in table order always appear, plus any later ones within n
        /// minutes.
        /// </summary>
        public List<TimeTableItem> GetUnspawned(int n, int minTrains)
        {
            DateTime end = simulation.timer.Now.AddMinutes(n);
            List<TimeTableItem> result = new List<TimeTableItem>();

            foreach (TimeTableItem item in table)
            {
                if (item.Spawned || item.Stale) continue;
                if (item.EntryPoint.StartsWith("ORDER") == true) continue;
                if ((item.EntryPoint_time <= end) || (result.Count < minTrains))
                {
                    result.Add(item);
                }
            }
            return result;
        }

		/// <summary>
		/// Raises OnSpawn; virtual so a subclass can change what spawning reports.
		/// </summary>
		protected virtual void Spawn(Consist consist, DateTime spawntime)
        {
            if (OnSpawn != null)
            {
                OnSpawn(consist, spawntime);
            }
        }

        internal TimeTableItem[] GetMarkers(string ID)
        {
            List<TimeTableItem> markers = new List<TimeTableItem>();

            return markers.ToArray();
        }

        internal void MarkPlatformStale(string ID, string track)
        {
        }

        /// <summary>
        /// Compares by date only.
        /// </summary>
        public bool IsSpecialDate(DateTime date)
        {
            return specialDates.ContainsKey(date.Date);
        }

        /// <summary>
        /// Uses the date part as the key, matching how LoadSpecialDates stored entries.
        /// </summary>
        public SpecialDate GetSpecialDate ( DateTime specialDateTime)
        {
            return specialDates[specialDateTime.Date];
        }

        /// <summary>
        /// First reference item with the train ID in load order. Rows sharing a train ID across
        /// weekdays return the first one.
        /// </summary>
        internal TimeTableItem FindItem(string trainID)
        {                                                      
            TimeTableItem item = null;
            for (int i = 0; i < reference.Count; i++)
            {
                if (reference[i].Train_ID == trainID)
                {
                    item = reference[i];
                    break;
                }
            }
            return item;
        }

        /// <summary>
        /// Also requires the item to run on day, so rows sharing a train ID on different weekdays
        /// are told apart.
        /// </summary>
        internal TimeTableItem FindItem(string trainID, DateHelper.Day day)
        {
            TimeTableItem item = null;

            for (int i = 0; i < reference.Count; i++)
            {
                if (RunsThisDay(reference[i], day) && reference[i].Train_ID == trainID)
                {
                    item = reference[i];
                    break;
                }
            }
            return item;
        }

        /// <summary>
        /// Load uses this to resolve saved DB_IDs.
        /// </summary>
        internal TimeTableItem FindItem(int DB_ID)
        {
            TimeTableItem item = null;
            for (int i = 0; i < reference.Count; i++)
            {
                if (reference[i].DB_ID == DB_ID)
                {
                    item = reference[i];
                    break;
                }
            }
            return item;
        }

        /// <summary>
        /// A per-row rolling stock list keyed by DB_ID takes precedence over the item's consist
        /// template. The result is a new RollingStockList built from either source.
        /// </summary>
        public RollingStockList GetVehicles(TimeTableItem item, Vehicles.Direction VehicleDirection)
        {
            RollingStockList vehicles;
            if (simulation.rollingStockLists.ContainsKey(item.DB_ID))
            {
                vehicles = new RollingStockList(simulation.rollingStockLists[item.DB_ID]);
            }
            else
            {
                vehicles = new RollingStockList(simulation.consistTemplates[item.ConsistTemplate]);
            }

            // ReferenceDirection is set first, then Right lists are reversed.
            vehicles.ReferenceDirection = VehicleDirection;
            if (vehicles.ReferenceDirection == Vehicles.Direction.Right)
            {
                vehicles.Reverse();
            }
            return vehicles;
        }

        /// <summary>
        /// Same as the item version, but for scenario consists and using the consist's own
        /// direction.
        /// </summary>
        public RollingStockList GetVehicles(Scenarios.ScenarioExistingConsist item)
        {
            RollingStockList vehicles;
            if (simulation.rollingStockLists.ContainsKey(item.DB_ID))
            {
                vehicles = new RollingStockList(simulation.rollingStockLists[item.DB_ID]);
            }
            else
            {
                vehicles = new RollingStockList(simulation.consistTemplates[item.consistTemplate]);
            }

            vehicles.ReferenceDirection = item.direction;
            if (vehicles.ReferenceDirection == Vehicles.Direction.Right)
            {
                vehicles.Reverse();
            }
            return vehicles;
        }

        /// <summary>
        /// Serializable because Save stores spawnLog directly in the save object.
        /// </summary>
        [Serializable]
        internal struct SpawnLogItem
        {
            public string ID;
            public DateTime SpawnTime;
            public DateTime ExpiryTime;

            public SpawnLogItem(string id, DateTime spawnTime, DateTime expiryTime)
            {
                ID = id;
                SpawnTime = spawnTime;
                ExpiryTime = expiryTime;
            }
        }

        /// <summary>
        /// Spawn records, kept until their expiry passes.
        /// </summary>
        List<SpawnLogItem> spawnLog;
        /// <summary>
        /// Counts Update calls from 0 to 3.
        /// </summary>
        int UpdateTimer = 0;

        /// <summary>
        /// Stores the spawn time and an expiry 30 minutes later, then removes expired entries.
        /// </summary>
        internal void RecordSpawnedTrain(string ID, DateTime dateTime)
        {
            spawnLog.Add(new SpawnLogItem(ID, dateTime, dateTime.AddMinutes(CONSIST_ORDER_LOCK_DURATION)));
            CullOldSpawnLogItems();
        }

        /// <summary>
        /// Removes entries whose expiry is before the clock; the index only advances past entries
        /// that are kept.
        /// </summary>
        private void CullOldSpawnLogItems()
        {
            int index = 0;

            while (index < spawnLog.Count)
            {
                if (spawnLog[index].ExpiryTime < simulation.timer.Now)
                {
                    spawnLog.RemoveAt(index);
                }
                else { index++; }
            }
        }

        /// <summary>
        /// True while a spawn record for ID has not expired; expired records are removed first.
        /// </summary>
        public bool TrainOrdersLocked(string ID)
        {
            this.CullOldSpawnLogItems();
            var items = spawnLog.FindAll(item => item.ID == ID);
            return items.Count > 0;
        }

        // used to check if upcoming trains are extra trains
        internal bool IsExtra(string ID, out string partner)
        {
            // An extra-train ID is the prefix followed by more than three characters. With a
            // two-character prefix, a six-character ID qualifies and partner is its last four
            // characters. A five-character ID does not, and partner is the whole ID.
            string standard = simulation.rmPanel.GetString("ExtraPrefix");

            if (ID.StartsWith(standard) && (ID.Length - standard.Length) > 3)
            {
                partner = ID.Substring(standard.Length, ID.Length - standard.Length);
                return true;
            }

            partner = ID;
            return false;
        }
        
        // This instance only occurs when the note form is activate
        // and there is an announcement of an immediate and upcoming train 
        internal void PushToNoteFormPrespawnInfo(string prespawnInfo)
        {
            // Does nothing without subscribers.
            if (PushToNoteFormPrespawned != null)
            {
                PushToNoteFormPrespawned(prespawnInfo);
            }
        }

        /// <summary>
        /// Every table item with the ID, for example the same train today and tomorrow after the
        /// 23:00 load.
        /// </summary>
        internal List<TimeTableItem> FindAll(string trainID)
        {
            var result = table.FindAll(tti => tti.Train_ID == trainID);

            return result;
        }

        /// <summary>
        /// A negative DB_ID means search by train ID; otherwise the DB_ID alone decides.
        /// </summary>
        internal TimeTableItem FindItem(string trainID, int DB_ID)
        {
            var result = reference.Find(tti => {
                return DB_ID < 0 ? tti.Train_ID == trainID : tti.DB_ID == DB_ID;
            });

            return result;
        }

        // meta-methods to support serialization, persistence and/or loading from previously set-up state(s), so resume from saved point in time is possible
        internal void Save(Serialization.SimLoadSave saveObj)
        {
            // Scalars and spawnLog go into scheduleData; items are written through
            // TimeTableItem.Save.
            saveObj.scheduleData = new Serialization.SimLoadSave.ScheduleData();
            saveObj.scheduleData.extraTrainsNumber = this.extraTrainsNumber;
            saveObj.scheduleData.lastAdded = this.LastAdded;
            saveObj.scheduleData.lateNightTripWire = this.lateNightTripWire;
            saveObj.scheduleData.spawnLog = this.spawnLog;
            

            // table and reference are written separately, so an object held by both is written
            // twice and Load creates two separate objects.
            foreach (TimeTableItem t in this.table)
            {
                Serialization.SimLoadSave.TimeTableItemData t_data = new RenviRen.Serialization.SimLoadSave.TimeTableItemData();

                t.Save(ref t_data);

                saveObj.timeTableItemData.Add(t_data);
            }

            foreach (TimeTableItem t in this.reference)
            {
                Serialization.SimLoadSave.TimeTableItemData t_data = new RenviRen.Serialization.SimLoadSave.TimeTableItemData();

                t.Save(ref t_data);

                saveObj.referenceTableItemData.Add(t_data);
            }

            saveObj.scheduleData.SoftOrders = new SerializableDictionary<string, List<MovementOrder>>();
            saveObj.scheduleData.spawnAttemptAlternatives = new SerializableDictionary<string, Serialization.SimLoadSave.ScheduleData.SpawnAttemptAlternative>();
            saveObj.scheduleData.dirChangeConversations = new SerializableDictionary<string, int>();

            // Soft orders from the simulation are saved as plain lists.
            foreach (KeyValuePair<string, MovementOrderList> entry in this.simulation.SoftOrders)
                { saveObj.scheduleData.SoftOrders.Add(entry.Key, entry.Value.AsList); }

            // Each value is object[] { Track, TimeTableItem }, stored as the track description and
            // the item's DB_ID.
            IDictionaryEnumerator myEnumerator = this.spawnAttemptAlternatives.GetEnumerator();

            while (myEnumerator.MoveNext())
                {
                    Serialization.SimLoadSave.ScheduleData.SpawnAttemptAlternative a = new RenviRen.Serialization.SimLoadSave.ScheduleData.SpawnAttemptAlternative();

                    object[] test = (object[])myEnumerator.Value;
                    
                    a.track = ((Track)test[0]).Description;
                    a.timeTableItem = ((TimeTableItem)test[1]).DB_ID;

                    saveObj.scheduleData.spawnAttemptAlternatives.Add((string)myEnumerator.Key, a );
                }

            // Items are stored by DB_ID.
            myEnumerator = this.dirChangeConversations.GetEnumerator();
            while (myEnumerator.MoveNext())
                { saveObj.scheduleData.dirChangeConversations.Add((string)myEnumerator.Key, ((TimeTableItem)myEnumerator.Value).DB_ID); }
        }

        /// <summary>
        /// Expects the empty lists created by the constructor; loaded data is appended to them.
        /// </summary>
        internal void Load(Serialization.SimLoadSave saveObj)
        {
            this.extraTrainsNumber = saveObj.scheduleData.extraTrainsNumber;
            this.LastAdded = saveObj.scheduleData.lastAdded;
            this.lateNightTripWire = saveObj.scheduleData.lateNightTripWire;
            this.spawnLog = saveObj.scheduleData.spawnLog;

            foreach (Serialization.SimLoadSave.TimeTableItemData t_data in saveObj.timeTableItemData)
            {
                TimeTableItem t = new TimeTableItem(this.simulation);
                t.Load(t_data);
                this.table.Add(t);
            }

            // reference must be filled before the two conversation tables below, because
            // FindItem(int) searches reference.
            foreach (Serialization.SimLoadSave.TimeTableItemData t_data in saveObj.referenceTableItemData)
            {
                TimeTableItem t = new TimeTableItem(this.simulation);
                t.Load(t_data);
                this.reference.Add(t);
            }

            // Rebuilds MovementOrderList objects from the saved lists into simulation.SoftOrders.
            foreach (KeyValuePair<string, List<MovementOrder>> entry in saveObj.scheduleData.SoftOrders)
                { this.simulation.SoftOrders.Add(entry.Key, new MovementOrderList(entry.Value)); }

            IDictionaryEnumerator myEnumerator = saveObj.scheduleData.spawnAttemptAlternatives.GetEnumerator();
           
            while (myEnumerator.MoveNext())
               { 
                   object[] test = new object[2];
                   test[0] = this.simulation.TrackByDescription(((Serialization.SimLoadSave.ScheduleData.SpawnAttemptAlternative)myEnumerator.Value).track);
                   // Resolved through simulation.schedule. An unknown track or DB_ID aborts the
                   // load with SimLoadSaveInvalidDataException.
                   test[1] = this.simulation.schedule.FindItem(((Serialization.SimLoadSave.ScheduleData.SpawnAttemptAlternative)myEnumerator.Value).timeTableItem);

                   if ((test[1] == null) || (test[0] == null))
                        { throw new Serialization.SimLoadSaveInvalidDataException("Error loading SpawnAttemptAlternatives."); }
                
                   this.spawnAttemptAlternatives.Add((string)myEnumerator.Key, test);
               }

            myEnumerator = saveObj.scheduleData.dirChangeConversations.GetEnumerator();
            while (myEnumerator.MoveNext())
            {
                // An unresolved DB_ID here also aborts the load.
                TimeTableItem item = this.simulation.schedule.FindItem( (int)myEnumerator.Value );
                if (item != null)
                {
                    this.dirChangeConversations.Add(myEnumerator.Key, item);
                }
                else {throw new Serialization.SimLoadSaveInvalidDataException("Timetable item " + myEnumerator.Value + " not found while loading DirChangeConversations.");}
            }
        }

        /// <summary>
        /// Announces a delay through the stack manager of the entry's neighbour. It names the
        /// previous same-neighbour, non-extra train by EntryPoint_time when one exists.
        /// </summary>
        private void AnnounceDelayedStackSpawningItem(TimeTableItem item)
        {
            SortTable();
            int candidate = sortedTable.IndexOf(item);
            string thisNeighbour = simulation.NeighbourName(item.EntryPoint);
            int firstSearch = candidate - 1;
            bool foundSame = false;
            bool reachedTop = false;

            while (foundSame == false && reachedTop == false)
            {
                if (firstSearch < 0)
                {
                    reachedTop = true;

                    Track track = simulation.TrackByDescription(item.EntryPoint);
                    // The stack is taken from the entry track without a null check; Update calls
                    // this only for entry tracks with HasStack.
                    SpawnStack stack = track.Stack(track.SpawnDirection);

                    // Both caller and callee name: the stack manager title plus the neighbour name
                    // in title case.
                    string stackDispatcher = stack.ManagerTitle + " " + thisNeighbour.TitleCase();
        
                    CommConversation toXTRA = new CommConversation(this, CommConversation.ConversationType.StackNotifiesDelayNoPrev,
                                                                   stackDispatcher,
                                                                   stackDispatcher, simulation);
        
                    toXTRA.macros = new Dictionary<string, string>();
                    toXTRA.macros.Add("THISBOX", simulation.ThisBox);
                    toXTRA.macros.Add("TRAIN", item.Train_ID);
                    toXTRA.macros.Add("STACKDISPATCHER", stackDispatcher);
                    toXTRA.macros.Add("DELAY", item.MinutesDelayedAsString(Loc));
                    
                    // Tag holds the neighbour name, which the retry handler uses to call again.
                    toXTRA.Tag = thisNeighbour.TitleCase();
                    
                    toXTRA.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(stackAnnounceDelayed);
                    toXTRA.Call(thisNeighbour.TitleCase(), CommSystem.Transceivers.Dispatcher,
                                CommSystem.Transceivers.Dispatcher);
                }
                else
                {
                    TimeTableItem previousTTO = sortedTable[firstSearch];

                    if (simulation.NeighbourName(previousTTO.EntryPoint) == thisNeighbour && !previousTTO.Extra)
                    {
                        foundSame = true;
                        Track track = simulation.TrackByDescription(item.EntryPoint);
                        SpawnStack stack = track.Stack(track.SpawnDirection);
                        string stackDispatcher = stack.ManagerTitle + " " + thisNeighbour.TitleCase();

                        CommConversation toXTRA = new CommConversation(this, CommConversation.ConversationType.StackNotifiesDelay, stackDispatcher,
                                                                       stackDispatcher, simulation);

                        toXTRA.macros = new Dictionary<string, string>();
                        toXTRA.macros.Add("THISBOX", simulation.ThisBox);
                        toXTRA.macros.Add("TRAIN", item.Train_ID);
                        toXTRA.macros.Add("PREV", previousTTO.Train_ID);
                        toXTRA.macros.Add("STACKDISPATCHER", stackDispatcher);
                        toXTRA.macros.Add("DELAY", item.MinutesDelayedAsString(Loc));

                        toXTRA.Tag = thisNeighbour.TitleCase();
                        toXTRA.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(stackNotifiesDelayWithPrev);
                        toXTRA.Call(thisNeighbour.TitleCase(), CommSystem.Transceivers.Dispatcher,
                                    CommSystem.Transceivers.Dispatcher);
                    }
                    else
                    {
                        firstSearch = firstSearch - 1;
                    }
                }
            }
        }

        /// <summary>
        /// On an indeterminate result, subscribes again and repeats the call to the same neighbour;
        /// any other result ends it.
        /// </summary>
        private void stackNotifiesDelayWithPrev(CommConversation conversation, CommConversation.CommResult result, object tag)
        {
            if (result == CommConversation.CommResult.Indeterminate)
            {
                conversation.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(stackNotifiesDelayWithPrev);
                conversation.Call((String)conversation.Tag, CommSystem.Transceivers.Dispatcher, CommSystem.Transceivers.Dispatcher);
            }
        }

        /// <summary>
        /// Same retry pattern for the stack call without a previous train.
        /// </summary>
        private void stackAnnounceDelayed(CommConversation conversation, CommConversation.CommResult result, object tag)
        {
            if (result == CommConversation.CommResult.Indeterminate)
            {
                conversation.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(stackAnnounceDelayed);
                conversation.Call((String)conversation.Tag, CommSystem.Transceivers.Dispatcher, CommSystem.Transceivers.Dispatcher);
            }
        }


        /// <summary>
        /// Announces a delay through the neighbour's dispatcher, with or without naming a previous
        /// train.
        /// </summary>
        private void AnnounceDelayed(TimeTableItem item)
        {
            SortTable();
            int candidate = sortedTable.IndexOf(item);
            string thisNeighbour = simulation.NeighbourName(item.EntryPoint);
            int firstSearch = candidate-1;
            bool foundSame = false;
            bool reachedTop = false;
            
            while (foundSame == false && reachedTop == false)
            {
                if (firstSearch < 0)
                {
                    reachedTop = true;

                    // Without a previous train, the delay must strictly exceed
                    // DELAYANNOUNCETHRESHOLD.
                    if (item.MinutesDelayed > (int) simulation.Settings["DELAYANNOUNCETHRESHOLD"])
                    {

                        CommConversation toXTRA = new CommConversation(this, CommConversation.ConversationType.NeighbourNotifiesDelayNoPrev, simulation.Loc.Get(0, "Dispatcher") + " " + thisNeighbour.TitleCase(), simulation.Loc.Get(0, "Dispatcher") + " " + thisNeighbour.TitleCase(), simulation);
                        toXTRA.macros = new Dictionary<string, string>();
                        toXTRA.macros.Add("THISBOX", simulation.ThisBox);
                        toXTRA.macros.Add("TRAIN", item.Train_ID);
                        toXTRA.macros.Add("NEIGHBOUR", thisNeighbour.TitleCase());
                        toXTRA.macros.Add("DELAY", item.MinutesDelayedAsString(Loc));
                        toXTRA.Tag = thisNeighbour.TitleCase();
                        toXTRA.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(neighbourCallsAboutDelayed);
                        toXTRA.Call(thisNeighbour.TitleCase(), CommSystem.Transceivers.Dispatcher, CommSystem.Transceivers.Dispatcher);
                    }
                }
                else 
                {
                    TimeTableItem previousTTO = sortedTable[firstSearch];
                    if (simulation.NeighbourName(previousTTO.EntryPoint) == thisNeighbour && !previousTTO.Extra)
                    {
                        foundSame = true; // found the same neighbor of the Spawnlist

                        // With a previous train, the call also happens when the order against that
                        // train differs from the reference timetable.
                        if (item.MinutesDelayed > (int)simulation.Settings["DELAYANNOUNCETHRESHOLD"] || OutOfSequence(previousTTO, item))
                        {
                            CommConversation toXTRA = new CommConversation(this, CommConversation.ConversationType.NeighbourNotifiesDelay,
                              simulation.Loc.Get(0, "Dispatcher") + " " + thisNeighbour.TitleCase(),
                              simulation.Loc.Get(0, "Dispatcher") + " " + thisNeighbour.TitleCase(), simulation);
                            toXTRA.macros = new Dictionary<string, string>();
                            toXTRA.macros.Add("THISBOX", simulation.ThisBox);
                            toXTRA.macros.Add("TRAIN", item.Train_ID);
                            toXTRA.macros.Add("PREV", previousTTO.Train_ID);
                            toXTRA.macros.Add("NEIGHBOUR", thisNeighbour.TitleCase());
                            toXTRA.macros.Add("DELAY", item.MinutesDelayedAsString(Loc));
                            toXTRA.Tag = thisNeighbour.TitleCase();
                            toXTRA.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(neighbourCallsAboutDelayed_and_Previous);
                            toXTRA.Call(thisNeighbour.TitleCase(), CommSystem.Transceivers.Dispatcher, CommSystem.Transceivers.Dispatcher);
                        }
                    }
                    else
                    {
                        firstSearch = firstSearch - 1;
                    }
                }
            }
        }

        /// <summary>
        /// True unless previous immediately precedes current among reference items of the same
        /// neighbour, sorted by EntryPoint_time. With order A, B, C: previous B and current C gives
        /// false, previous A and current C gives true, and a current not found gives true.
        /// </summary>
        private bool OutOfSequence(TimeTableItem previous, TimeTableItem current)
        {
            bool isInSequence = false;

            string neighbourName = simulation.NeighbourName(current.EntryPoint);

            var listCopy = new List<TimeTableItem>(this.reference);

            // Works on a copy, so reference keeps its order.
            listCopy.RemoveAll( (a) => simulation.NeighbourName( a.EntryPoint) != neighbourName );
            listCopy.Sort(    (a, b) => a.EntryPoint_time.CompareTo(b.EntryPoint_time)                            );

            for (int index = 0; index < listCopy.Count; index++)
            {
                if (listCopy[index].DB_ID == current.DB_ID)
                {
                    if (index > 0 && listCopy[index - 1].DB_ID == previous.DB_ID)
                    {
                        isInSequence = true;
                        break;
                    }
                    else
                    {
                        // item is out of sequence
                        break;
                    }
                }
            }

            // return out-of-sequence condition
            return !isInSequence;
        }

        /// <summary>
        /// Repeats the delay call without a previous train on an indeterminate result.
        /// </summary>
        private void neighbourCallsAboutDelayed(CommConversation conversation, CommConversation.CommResult result, object tag)
        {
            if (result == CommConversation.CommResult.Indeterminate)
            {
                conversation.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(neighbourCallsAboutDelayed);
                conversation.Call((String)conversation.Tag, CommSystem.Transceivers.Dispatcher, CommSystem.Transceivers.Dispatcher);
            }
        }

        /// <summary>
        /// Repeats the delay call with a previous train on an indeterminate result.
        /// </summary>
        private void neighbourCallsAboutDelayed_and_Previous(CommConversation conversation, CommConversation.CommResult result, object tag)
        {
            if (result == CommConversation.CommResult.Indeterminate)
            {
                conversation.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(neighbourCallsAboutDelayed_and_Previous);
                conversation.Call((String)conversation.Tag, CommSystem.Transceivers.Dispatcher, CommSystem.Transceivers.Dispatcher);
            }
        }

        /// <summary>
        /// Neighbour call announcing that next follows current.
        /// </summary>
        private void AnnounceArrivingExtraTrain(TimeTableItem next, TimeTableItem current)
        {
            string ID = String.Empty;
            Track spawnTrack = simulation.TrackByDescription(next.EntryPoint);
            string neighbourName = simulation.NeighbourName(spawnTrack.Description).TitleCase();

            CommConversation extraArrival = new CommConversation(this, CommConversation.ConversationType.NeighbourNotifiesArrivingExtra,
              Loc.Get(0, "Dispatcher") + " " + neighbourName,
              Loc.Get(0, "Dispatcher") + " " + neighbourName,
              simulation);

            extraArrival.macros = new Dictionary<string, string>();
            extraArrival.macros.Add("NEIGHBOUR", neighbourName);
            extraArrival.macros.Add("THISBOX", simulation.ThisBox);
            // The train text is type and ID, plus " E" for electric with a front pantograph only,
            // " ET" for other electric or " D" otherwise, then " (FAC)" for FAC. Type "X", ID
            // "123", non-electric gives "X 123 D".
            ID = next.Train_Type + " " + next.Train_ID;


            Vehicles.Direction vehicleDir = Vehicles.Direction.Left;

            if (spawnTrack.SpawnDirection == Direction.Right)
                vehicleDir = Vehicles.Direction.Right;

            // Vehicles are taken in the spawn direction for the pantograph check.
            RollingStockList vehicleConfig = simulation.schedule.GetVehicles(next, vehicleDir);

            if (vehicleConfig.IsElectricTrain)
            {
                if (vehicleConfig.HasFrontPantographOnly)
                {
                    ID += " E";
                }
                else
                {
                    ID += " ET";
                }
            }
            else
            {
                ID += " D";
            }

            if (next.FAC)
            {
                ID += " (FAC)";
            }

            extraArrival.macros.Add("TRAIN", ID);
            extraArrival.macros.Add("CURRENT", current.Train_ID);
            extraArrival.macros.Add("DESTINATION", next.End_NX);
            // Both items go into the tag so an indeterminate result can rebuild the same call.
            object[] tag = new object[2]; tag[0] = next; tag[1] = current;
            extraArrival.Tag = tag;
            extraArrival.OnResultTag += new CommConversation.CommConversationResultWithTag(onResultNotifyArrivingExtra);
            extraArrival.Call(neighbourName, CommSystem.Transceivers.Neighbour, CommSystem.Transceivers.Dispatcher);

        }

        /// <summary>
        /// Indeterminate results rebuild the call from the tag; other results end it.
        /// </summary>
        private void onResultNotifyArrivingExtra(CommConversation.CommResult result, object tag)
        {
            if (result == CommConversation.CommResult.Indeterminate)
            {
                object[] items = (object[])tag;
                AnnounceArrivingExtraTrain((TimeTableItem)items[0], (TimeTableItem)items[1]);
            }
        }

        /// <summary>
        /// Neighbour call about a delayed train that has just been spawned.
        /// </summary>
        private void AnnounceArrivingDelayed(TimeTableItem next)
        {
            Track spawnTrack = simulation.TrackByDescription(next.EntryPoint);
            string neighbourName = simulation.NeighbourName(spawnTrack.Description).TitleCase();

            CommConversation delayArrival = new CommConversation(this, CommConversation.ConversationType.NeighbourNotifiesArrivingDelayed,
              Loc.Get(0, "Dispatcher") + " " + neighbourName,
              Loc.Get(0, "Dispatcher") + " " + neighbourName,
              simulation);

            delayArrival.macros = new Dictionary<string, string>();
            delayArrival.macros.Add("NEIGHBOUR", neighbourName);
            delayArrival.macros.Add("THISBOX", simulation.ThisBox);

            if (next.FAC)
            {
                delayArrival.macros.Add("TRAIN", "FAC " + next.Train_ID);
            }
            else
            {
                delayArrival.macros.Add("TRAIN", next.Train_ID);
            }

            // MINUTES is the current clock minute in two digits: 10:07 gives "07".
            delayArrival.macros.Add("MINUTES", simulation.timer.Now.Minute.ToString("00"));
            delayArrival.Tag = next;
            delayArrival.OnResultTag  +=new CommConversation.CommConversationResultWithTag(onResultNotifiedDelay);
            delayArrival.Call(neighbourName, CommSystem.Transceivers.Neighbour, CommSystem.Transceivers.Dispatcher);
            
        }
    
        /// <summary>
        /// Repeats on an indeterminate result, with MINUTES taken again at that time.
        /// </summary>
        private void onResultNotifiedDelay(CommConversation.CommResult result, object tag)
        {
            if (result == CommConversation.CommResult.Indeterminate)
            {
                this.AnnounceArrivingDelayed((TimeTableItem)tag);
            }
        }

        /// <summary>
        /// Stack-manager call saying the train is in preparation.
        /// </summary>
        private void AnnounceArrivingDelayedStack(TimeTableItem next)
        {
            Track spawnTrack = simulation.TrackByDescription(next.EntryPoint);
            string neighbourName = simulation.NeighbourName(spawnTrack.Description).TitleCase();

            SpawnStack stack = spawnTrack.Stack(spawnTrack.SpawnDirection);

            string stackDispatcher = stack.ManagerTitle + " " + neighbourName;
        
            CommConversation inPreparation = new CommConversation(this, CommConversation.ConversationType.StackNotifiesInPreparation,
              stackDispatcher,
              stackDispatcher,
              simulation);

            inPreparation.macros = new Dictionary<string, string>();
            inPreparation.macros.Add("STACKDISPATCHER", stackDispatcher);
            inPreparation.macros.Add("THISBOX", simulation.ThisBox);

            if (next.FAC)
            {
                inPreparation.macros.Add("TRAIN", "FAC " + next.Train_ID);
            }
            else
            {
                inPreparation.macros.Add("TRAIN", next.Train_ID);
            }

            inPreparation.macros.Add("MINUTES", simulation.timer.Now.Minute.ToString("00"));
            inPreparation.Tag = next;
            inPreparation.OnResultTag  += new CommConversation.CommConversationResultWithTag(onResultInPreparation);
            inPreparation.Call(neighbourName, CommSystem.Transceivers.Neighbour, CommSystem.Transceivers.Dispatcher);
            
        }
    
        /// <summary>
        /// Every result of the in-preparation call is ignored.
        /// </summary>
        private void onResultInPreparation(CommConversation.CommResult result, object tag)
        {
            // do nothing
        }

        /// <summary>
        /// Neighbour call about a FAC train, tagged with the item for a retry.
        /// </summary>
        private void AnnounceArrivingFACTrain(TimeTableItem current)
        {
            Track spawnTrack = simulation.TrackByDescription(current.EntryPoint);
            string neighbourName = simulation.NeighbourName(spawnTrack.Description).TitleCase();

            CommConversation extraArrival = new CommConversation(this, CommConversation.ConversationType.NeighbourNotifiesArrivingFAC,
              Loc.Get(0, "Dispatcher"),
              Loc.Get(0, "Dispatcher"),
              simulation);

            extraArrival.macros = new Dictionary<string, string>();
            extraArrival.macros.Add("NEIGHBOUR", neighbourName);
            extraArrival.macros.Add("THISBOX", simulation.ThisBox);
            extraArrival.macros.Add("TRAIN", current.Train_ID);
            // DEPTIME is the current minute without padding: 10:07 gives "7".
            extraArrival.macros.Add("DEPTIME", simulation.timer.Now.Minute.ToString());
            object[] tag = new object[1]; tag[0] = current;
            extraArrival.Tag = tag;
            extraArrival.OnResultTag  +=new CommConversation.CommConversationResultWithTag(onResultNotifyArrivingFAC);
            extraArrival.Call(neighbourName, CommSystem.Transceivers.Neighbour, CommSystem.Transceivers.Dispatcher);
        }

        /// <summary>
        /// Repeats on an indeterminate result.
        /// </summary>
        private void onResultNotifyArrivingFAC(CommConversation.CommResult result, object tag)
        {
            if (result == CommConversation.CommResult.Indeterminate)
            {
                object[] items = (object[])tag;
                AnnounceArrivingFACTrain((TimeTableItem)items[0]);
            }
        }


        /// <summary>
        /// Neighbour call about a train entering a section that calls in for trains. It uses the
        /// consist ID when a consist is given, otherwise the item's train ID.
        /// </summary>
        private void CallDispatcherAboutSpawnedTrain(Track spawntrack, Consist train, TimeTableItem item)
        {
            CommConversation ArrivingSingleLine = new CommConversation(this, CommConversation.ConversationType.NeighbourNotifiesSingleLineArrival, Loc.Get(0, "Dispatcher") + " " + simulation.NeighbourName(spawntrack.Description).TitleCase(), simulation.NeighbourName(spawntrack.Description).TitleCase(), simulation);
            string ID = item.Train_ID;

            if (train != null)
                ID = train.ID;

            ArrivingSingleLine.macros = new Dictionary<string, string>();
            ArrivingSingleLine.macros.Add("NEIGHBOUR", simulation.NeighbourName(spawntrack.Description).TitleCase());
            ArrivingSingleLine.macros.Add("TRAIN", ID);
            ArrivingSingleLine.macros.Add("THISBOX", simulation.ThisBox);
            ArrivingSingleLine.macros.Add("SPAWNTRACK", spawntrack.FriendlyName);
            ArrivingSingleLine.OnResultTag += new CommConversation.CommConversationResultWithTag(conversationDispatcherCallAboutArrivingSingleLine_OnResult);
            ArrivingSingleLine.Tag = item;
            ArrivingSingleLine.Call(simulation.NeighbourName(spawntrack.Description).TitleCase(), CommSystem.Transceivers.Neighbour, CommSystem.Transceivers.Dispatcher);
        }

        /// <summary>
        /// A retry looks the consist up again by train ID, and the track by the item's entry point.
        /// </summary>
        private void conversationDispatcherCallAboutArrivingSingleLine_OnResult(CommConversation.CommResult result, object Tag)
        {
            if (result == CommConversation.CommResult.Indeterminate)
            {
                TimeTableItem item = (TimeTableItem)Tag;
                CallDispatcherAboutSpawnedTrain(simulation.TrackByDescription(item.EntryPoint), simulation.consistList.WithID(item.Train_ID), item );
            }
        }

        /// <summary>
        /// Asks the neighbour to change the block direction, offering an alternative track chosen
        /// from outside AttemptedTracks.
        /// </summary>
        private void RequestDirectionChange(TimeTableItem item, Track spawntrack)
        {
            string neighbourName = simulation.NeighbourName(item.EntryPoint).TitleCase();

            Track alternativeTrack = simulation.Alternative(simulation.TrackByDescription(item.EntryPoint), item.AttemptedTracks);
            CommConversation requestAlternateTrack = new CommConversation(this, CommConversation.ConversationType.NeighbourRequestsDirectionChange, neighbourName, Loc.Get(0, "Dispatcher") + " " + neighbourName, simulation);
            requestAlternateTrack.macros = new Dictionary<string, string>();
            requestAlternateTrack.macros.Add("TRAIN", item.Train_ID);
            requestAlternateTrack.macros.Add("THISBOX", simulation.ThisBox);
            requestAlternateTrack.macros.Add("TRACK", spawntrack.FriendlyName);
            requestAlternateTrack.macros.Add("NEIGHBOUR", simulation.NeighbourName(item.EntryPoint).TitleCase());

            // ALTERNATIVE is empty when the alternative search returns the spawn track itself.
            if (alternativeTrack == spawntrack)
            {
                requestAlternateTrack.macros.Add("ALTERNATIVE", string.Empty);
            }
            else
            {
                requestAlternateTrack.macros.Add("ALTERNATIVE", alternativeTrack.FriendlyName);
            }

            Vehicles.Direction direction;
            if (spawntrack.SpawnDirection == Direction.Left)
            {
                direction = Vehicles.Direction.Left;
            }
            else
            {
                direction = Vehicles.Direction.Right;
            }
            
            // BLOCK names the section on the spawn side, or the automatic block when there is no
            // section.
            if (spawntrack.Section(direction) != null)
            {
                requestAlternateTrack.macros.Add("BLOCK", spawntrack.Section(direction).Description);
            }
            else if (spawntrack.AutomaticBlock != null)
            {
                requestAlternateTrack.macros.Add("BLOCK", spawntrack.AutomaticBlock.FriendlyName);
            }

            string ID;
            object[] tag = new object[2] { alternativeTrack, item };
            // A fresh GUID ties the conversation to both hash tables, and the handler receives it
            // back.
            ID = Guid.NewGuid().ToString();
            requestAlternateTrack.ID = ID;
            spawnAttemptAlternatives.Add(ID, tag);
            dirChangeConversations.Add(ID, item);
            requestAlternateTrack.OnResultUnique += new CommConversation.CommConversationResultWithUniqueID(conversation_OnResultUniqueDirection);
            requestAlternateTrack.Call( simulation.NeighbourName(item.EntryPoint).TitleCase(), CommSystem.Transceivers.Neighbour, CommSystem.Transceivers.Dispatcher);
        }

        /// <summary>
        /// Reschedules by answer: Allow retries in 30–59 s, and AllowAlternative moves the item to
        /// the offered track at once. Indeterminate retries in 10–29 s, Deny in 600–899 s.
        /// </summary>
        private void conversation_OnResultUniqueDirection(CommConversation.CommResult result, string ID)
        {
            TimeTableItem item = (TimeTableItem)dirChangeConversations[ID];

            if (result == CommConversation.CommResult.Allow)
            {
                item.DirChangeRequested = false;
                item.SpawnAttempts = 0;
                item.NextSpawnAttempt = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(30, 60));
            }

            if (result == CommConversation.CommResult.AllowAlternative)
            {
                item.DirChangeRequested = false;
                
                // tag[1] is the same TimeTableItem stored in dirChangeConversations under this ID.
                object[] tag = (object[])spawnAttemptAlternatives[ID];
                Track alternativeTrack = (Track)tag[0];
                TimeTableItem alternateItem = (TimeTableItem)tag[1];

                alternateItem.EntryPoint = alternativeTrack.Description;
                alternateItem.SpawnAttempts = 0;
                // A NextSpawnAttempt of MinValue makes the next retry check pass immediately.
                alternateItem.NextSpawnAttempt = DateTime.MinValue;
            }

            if (result == CommConversation.CommResult.Indeterminate)
            {
                item.DirChangeRequested = false;
                item.SpawnAttempts = 0;
                item.NextSpawnAttempt = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(10, 30));
            }

            if (result == CommConversation.CommResult.Deny)
            {
                item.DirChangeRequested = false;
                item.SpawnAttempts = 0;
                item.NextSpawnAttempt = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(600, 900));
            }
        }
		
	    /// <summary>
	    /// Asks the neighbour to send the train over an alternative track. AltRequested stays true
	    /// until an answer clears it or moves the train.
	    /// </summary>
	    private void RequestAltTrack(TimeTableItem item)
	    {
            item.AltRequested = true;
            string neighbourName = simulation.NeighbourName(item.EntryPoint).TitleCase();
			
			Track alternativeTrack = simulation.Alternative(simulation.TrackByDescription(item.EntryPoint), item.AttemptedTracks);
			CommConversation requestAlternateTrack = new CommConversation(this, CommConversation.ConversationType.NeighbourRequestsAltTrack, neighbourName, Loc.Get(0, "Dispatcher") + " " + neighbourName, simulation);
			requestAlternateTrack.macros = new Dictionary<string, string>();
			requestAlternateTrack.macros.Add("TRAIN", item.Train_ID);
			requestAlternateTrack.macros.Add("THISBOX", simulation.ThisBox);
			requestAlternateTrack.macros.Add("NEIGHBOUR", simulation.NeighbourName(item.EntryPoint).TitleCase());
			requestAlternateTrack.macros.Add("ALTERNATIVE", alternativeTrack.FriendlyName);
			
            string ID;
            object[] tag = new object[2] { alternativeTrack, item };
            ID = Guid.NewGuid().ToString();
            spawnAttemptAlternatives.Add(ID, tag);
            requestAlternateTrack.ID = ID;
            requestAlternateTrack.OnResultUnique += new CommConversation.CommConversationResultWithUniqueID(conversation_OnResultUnique);
            requestAlternateTrack.Call(simulation.NeighbourName(item.EntryPoint).TitleCase(), CommSystem.Transceivers.Neighbour, CommSystem.Transceivers.Dispatcher);
		}
		
		/// <summary>
		/// Indeterminate sets SpawnAttempts to 14, so the next counted attempt reaches the limit of
		/// 15 and searches again. Allow moves the train to the alternative if its next section
		/// permits. Deny retries later on the original track.
		/// </summary>
		private void conversation_OnResultUnique(CommConversation.CommResult result, string ID)
		{
			if (result == CommConversation.CommResult.Indeterminate)
			{
				object[] tag = (object[])spawnAttemptAlternatives[ID];
				TimeTableItem item = (TimeTableItem)tag[1];
				item.SpawnAttempts = 14;
				item.NextSpawnAttempt = DateTime.MinValue;
				item.AltRequested = false;
                item.CouldNotSpawn = true;
			}
			
			// The alternative is used only when its next section in the spawn direction is
			// passive, empty and has no route set into it. A set direction is first made neutral.
			if (result == CommConversation.CommResult.Allow)
			{
				bool allowMove = false;
				object[] tag = (object[])spawnAttemptAlternatives[ID];
				Track alternativeTrack = (Track)tag[0];
				Section nextSection = alternativeTrack.NextSection(alternativeTrack.SpawnDirection);
				
				if (nextSection != null) 
				{
					if (nextSection.DirectionFlag != Direction.Neutral) 
					{
						// A passive section with a set direction that is occupied or has a route
						// set means accepting would cause a head-on course, and the game ends.
						if (nextSection.SectionType == Section.Type.Passive && (nextSection.IsSectionOccupied || nextSection.IsRouteSetIntoSection))
						{
							// wrong line working - crash
				            simulation.EndSevere(simulation.Loc.Get(19, "Oh No!"), simulation.Loc.Get(17, "OK"), simulation.Loc.Get(75, "You have accepted a train on a collision course via a wrong line track.  You are FIRED!"));
						}
						else if (nextSection.IsSectionOccupied == false && nextSection.IsRouteSetIntoSection == false && nextSection.SectionType == Section.Type.Passive)
						{
							nextSection.DirectionFlag = Direction.Neutral;	
							allowMove = true;
						}
					}
					else if (nextSection.IsSectionOccupied == false && nextSection.IsRouteSetIntoSection == false && nextSection.SectionType == Section.Type.Passive)
					{
						allowMove = true;
					}
				}
				
				if (allowMove)
				{
					TimeTableItem item = (TimeTableItem)tag[1];
					// Reserves the wrong-line track for this train, so CanSpawn admits only this
					// train there.
					alternativeTrack.WrongLineReserved =item.Train_ID;
					item.EntryPoint = alternativeTrack.Description;
					item.SpawnAttempts = 0;
					item.NextSpawnAttempt = DateTime.MinValue;
					item.CouldNotSpawn = false;
				}		
			}

			
			if (result == CommConversation.CommResult.Deny)
			{
				object[] tag = (object[])spawnAttemptAlternatives[ID];
				TimeTableItem item = (TimeTableItem)tag[1];
				item.AltRequested = false;
				item.SpawnAttempts = 0;
				Track original = simulation.TrackByDescription(item.EntryPoint);
				// Retries after 180–299 s when the original track is occupied, 300–419 s
				// otherwise.
				if (original.Occupied)
				{
					item.NextSpawnAttempt = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(180, 300));
				}
				else
				{
					item.NextSpawnAttempt = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(300, 420));
				}
				
				item.CouldNotSpawn = true;
			}
		}
		
		/// <summary>
		/// The neighbour asks for permission to send the train onto spawnTrack. AuthCallInProgress
		/// blocks further calls until the answer arrives.
		/// </summary>
		private void CallDispatcherForAuthorization(TimeTableItem item, Track spawnTrack)
		{
			item.AuthCallInProgress = true;
            string neighbourName = simulation.NeighbourName(item.EntryPoint).TitleCase();
            
            CommConversation confirm = new CommConversation(this, CommConversation.ConversationType.NeighbourCallsForSpawnAuthorization, neighbourName, Loc.Get(0, "Dispatcher") + " " + neighbourName, simulation);
			confirm.SelectedTrack = spawnTrack;
			confirm.macros = new Dictionary<string, string>();
			confirm.macros.Add("THISBOX", simulation.ThisBox);
			confirm.macros.Add("TRAIN", item.Train_ID);
			confirm.macros.Add("NEIGHBOUR", neighbourName);
			confirm.macros.Add("TRACK", spawnTrack.FriendlyName);
			
			confirm.Tag = item;
			
			confirm.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(authorizationResult);
			confirm.Call(neighbourName, CommSystem.Transceivers.Neighbour, CommSystem.Transceivers.Dispatcher);		
		}
		
		private void authorizationResult(CommConversation conversation, CommConversation.CommResult result, object tag)
		{
			TimeTableItem item = (TimeTableItem)tag;
			item.AuthCallInProgress = false;
			
			// Allow marks the item authorized and gives it 1.5 to 2.5 minutes to enter.
			if (result == CommConversation.CommResult.Allow)
			{
				item.Refused = false;
				item.AuthCalledOnce = true;
				item.Authorized = true;

				// If the automatic block needs authorization, it now expects this train from the
				// neighbour.
				if (conversation.SelectedTrack.AutomaticBlock != null &&
				    conversation.SelectedTrack.AutomaticBlock.CallForAuthorization)
				{
					conversation.SelectedTrack.AutomaticBlock.TrainToReceiveFromNeighbour = item.Train_ID;
				}

				item.EntryPoint_time = simulation.FutureMinutes(1.5d, 2.5d);

			}
			
			// Deny marks the item refused. AuthOK then fails until an Allow clears the flag, and
			// refused items count towards MAX_REFUSED_TRAINS.
			if (result == CommConversation.CommResult.Deny)
			{
				item.Refused = true;
				item.AuthCalledOnce = true;
			}
		}

        /// <summary>
        /// Like CallDispatcherForAuthorization, but names the train being waited on. ISANNOYED
        /// tells the conversation whether this is a repeat call.
        /// </summary>
        private void CallDispatcherForAuthorizationCrossingFirst(TimeTableItem item, Track spawnTrack, bool gettingAnnoyed)
        {
            item.AuthCallInProgress = true;
            string neighbourName = simulation.NeighbourName(item.EntryPoint).TitleCase();
            CommConversation confirm = new CommConversation(this, CommConversation.ConversationType.NeighbourCallsForSpawnAuthorizationCrossingFirst, neighbourName, Loc.Get(0, "Dispatcher") + " " + neighbourName, simulation);
			confirm.SelectedTrack = spawnTrack;
            confirm.macros = new Dictionary<string, string>();
            confirm.macros.Add("THISBOX", simulation.ThisBox);
            confirm.macros.Add("TRAIN", item.Train_ID);
            confirm.macros.Add("NEIGHBOUR", neighbourName);
            confirm.macros.Add("TRACK", spawnTrack.FriendlyName);
            
            confirm.macros.Add("WAITING", item.CrossingWithTrain);

            if (gettingAnnoyed)
            {
                confirm.macros.Add("ISANNOYED", "true");
            }
            else
            {
                confirm.macros.Add("ISANNOYED", "false");
            }

			confirm.Tag = item;
			confirm.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(authorizationResultCrossingFirst);
			confirm.Call(neighbourName, CommSystem.Transceivers.Neighbour, CommSystem.Transceivers.Dispatcher);		
		}

        /// <summary>
        /// Clears the in-progress flag before handling any result.
        /// </summary>
        private void authorizationResultCrossingFirst(CommConversation conversation, CommConversation.CommResult result, object tag)
        {
            TimeTableItem item = (TimeTableItem)tag;
			item.AuthCallInProgress = false;
			
			if (result == CommConversation.CommResult.Allow)
			{
				item.Refused = false;
				
				// Clearing CrossingWithTrain stops CanSpawn from holding the item again.
				item.CrossingWithTrain = String.Empty;

                // An overdue item gets FutureMilliseconds(5, 8) and its delay is recomputed; an
                // item not yet due gets 2.2 to 2.5 minutes.
                if (item.EntryPoint_time < simulation.timer.Now)
                {
                    item.EntryPoint_time = simulation.FutureMilliseconds(5, 8);

                    TimeSpan delayAdded = item.EntryPoint_time - item.ExpectedTime;
                    item.MinutesDelayed = delayAdded.TotalMinutes;
                }
                else
                {
                    item.EntryPoint_time = simulation.FutureMinutes(2.2d, 2.5d);
                }
			}
			
			if (result == CommConversation.CommResult.Deny)
			{
				item.Refused = true;
				item.AuthCalledOnce = true;
                
				// Deny holds the item 5 to 10 minutes with the 1000 delay marker.
				item.EntryPoint_time = simulation.FutureMinutes(5.0d, 10.0d);
                item.MinutesDelayed = 1000;
			}

            // Cancel holds the item 15 to 30 minutes and disables spawning on its entry track.
            // UpdateForSpawning then moves such items to an alternative track.
            if (result == CommConversation.CommResult.Cancel)
            {
                item.AuthCalledOnce = true;
                item.EntryPoint_time = simulation.FutureMinutes(15, 30);
                item.MinutesDelayed = 1000;

                Track spawnTrackForThisTTI = simulation.TrackByDescription(item.EntryPoint);
                spawnTrackForThisTTI.SpawningDisabled = true;
            }
        }
		
	    // this method attaches various events to the current conversation event handler
	    internal void ConnectConversation(CommConversation conversation, string resultType, string callerID)
	    {
	        // Attaches the same result handler that the matching call method in this class
	        // attaches. Conversation types without a case get no handler.
	        switch (conversation.Type)
	        {
					case CommConversation.ConversationType.NeighbourRequestsAltTrack:
	                conversation.OnResultUnique += new CommConversation.CommConversationResultWithUniqueID(conversation_OnResultUnique);
	            break;
					case CommConversation.ConversationType.NeighbourNotifiesDelayNoPrev:
						conversation.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag (neighbourCallsAboutDelayed);
					break;
					case CommConversation.ConversationType.NeighbourNotifiesDelay:
						conversation.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag (neighbourCallsAboutDelayed_and_Previous);
					break;
					case CommConversation.ConversationType.NeighbourNotifiesArrivingExtra:
	                    conversation.OnResultTag += new CommConversation.CommConversationResultWithTag(onResultNotifyArrivingExtra);
	                break;
					case CommConversation.ConversationType.NeighbourNotifiesArrivingDelayed:
	                    conversation.OnResultTag += new CommConversation.CommConversationResultWithTag(onResultNotifiedDelay);
	                break;
                    case CommConversation.ConversationType.StackNotifiesInPreparation:
                        conversation.OnResultTag += new CommConversation.CommConversationResultWithTag(onResultInPreparation);
                    break;
					case CommConversation.ConversationType.NeighbourNotifiesArrivingFAC:
	                	conversation.OnResultTag += new CommConversation.CommConversationResultWithTag(onResultNotifyArrivingFAC);
	                break;
					case CommConversation.ConversationType.NeighbourRequestsDirectionChange:
	                    conversation.OnResultUnique += new CommConversation.CommConversationResultWithUniqueID(conversation_OnResultUniqueDirection);
	                break;
					case CommConversation.ConversationType.NeighbourNotifiesSingleLineArrival:
	                    conversation.OnResultTag += new CommConversation.CommConversationResultWithTag(conversationDispatcherCallAboutArrivingSingleLine_OnResult);
	                break;
					case CommConversation.ConversationType.NeighbourCallsForSpawnAuthorization:
	                    conversation.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(authorizationResult);
	                break;
					case CommConversation.ConversationType.NeighbourCallsForSpawnAuthorizationCrossingFirst:
	                    // The crossing-first type is given authorizationResultCrossingFirst here.
	                    conversation.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(authorizationResultCrossingFirst);
	                break;
					case CommConversation.ConversationType.StackNotifiesDelayNoPrev:
						conversation.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(stackAnnounceDelayed);
					break;
					case CommConversation.ConversationType.StackNotifiesDelay:
						conversation.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag (stackNotifiesDelayWithPrev);
					break;
					default:
					break;
	        }
	    }
	    
	    /// <summary>
	    /// Walks table once. For an item not yet spawned, a first stage prepares the entry block
	    /// during the trigger window before entry. A second stage runs once entry is due, or within
	    /// 120 s for stack tracks. It either spawns the consist or negotiates for the block, the
	    /// direction or an alternative track.
	    /// </summary>
	    public void UpdateForSpawning()
	    {
	        for (int cycle = 0; cycle < table.Count; cycle++)
	        {
	            TimeTableItem item = table[cycle];
	            
	            DateTime n = simulation.timer.Now;
	            
	            if (item.Spawned == false)
	            {
	                // Example: a TriggerTime of 3 minutes with entry at 10:10 gives a preparation
	                // window strictly between 10:07 and 10:10.
	                DateTime d = item.EntryPoint_time.Subtract(item.TriggerTime);
	                
	                // && binds tighter than ||, so an item with AltRequested set is prepared
	                // whatever the time.
	                if (n > d && n < item.EntryPoint_time || item.AltRequested)
	                {
	                    Track spawnTrack = simulation.TrackByDescription(item.EntryPoint);
	                    
                        // The section is taken from the original entry track, before any switch to
                        // an alternative below.
                        Section s = spawnTrack.Section(Consist.Sig2Veh(spawnTrack.SpawnDirection));
                        
                        bool hasAutomaticBlockSpawnCascade = false;
	                    // A disabled entry track moves the item to an alternative from outside
	                    // AttemptedTracks and flags AltRequested.
	                    if (spawnTrack.SpawningDisabled) { item.AltRequested = true; spawnTrack = simulation.Alternative(simulation.TrackByDescription(item.EntryPoint), item.AttemptedTracks); item.EntryPoint = spawnTrack.Description; }
	                    // An automatic block pointing the spawn way takes the block path only when
	                    // the track's cascade direction is neutral. A block pointing any other way
	                    // always takes it.
	                    if (spawnTrack.AutomaticBlock != null && spawnTrack.AutomaticBlock.DirectionFlag == spawnTrack.SpawnDirection)
	                    {
	                        if (spawnTrack.CascadeDirection == Direction.Neutral)
	                        {
	                            hasAutomaticBlockSpawnCascade = true;
	                        }
	                    }
                        else if (spawnTrack.AutomaticBlock != null && spawnTrack.AutomaticBlock.DirectionFlag != spawnTrack.SpawnDirection)
                        {
                            hasAutomaticBlockSpawnCascade = true;
                        }
	                    
	                    // Read as (section present and neutral, and the track has a spawn point
	                    // bell) or the automatic-block case.
	                    if (s != null && s.DirectionFlag == Direction.Neutral && spawnTrack != null && spawnTrack.HasSpawnPointBell || hasAutomaticBlockSpawnCascade)
	                    {
	                        // All four checks are evaluated every time; CanSpawn and AuthOK may
	                        // reschedule the item or start calls even when another check fails.
	                        bool canSpawnStatus = CanSpawn(spawnTrack, item);
	                        bool blockOkStatus = BlockOK(spawnTrack);
                            bool stackOkStatus = StackOK(spawnTrack, item);
	                        bool authStatus = AuthOK(spawnTrack, item);
	                        
	                        if (canSpawnStatus && blockOkStatus && stackOkStatus && authStatus)
	                        {
	                            // Prepares the interlocking cascade for the block ahead of the
	                            // spawn.
	                            Interlocking.Interlocking.CascadeForBlock(simulation, spawnTrack, spawnTrack.SpawnDirection);

	                            // A due or overdue item gets a short fresh lead time so it does
	                            // not enter the instant the block is prepared. The lead is 1.5–2.5
	                            // min after a direction change, otherwise (when a section exists)
	                            // 1.5–3 min on an alternative track and 0.5–1 min otherwise.
	                            if (item.DirChangeRequested)
	                            {
	                                if (item.EntryPoint_time < simulation.timer.Now)
	                                {
	                                    item.EntryPoint_time = simulation.FutureMinutes(1.5d, 2.5d);
	                                }
	                            }
	                            
	                            if (s != null)
	                            {
	                                SetBlockDirection(spawnTrack);
	                                if (item.AltRequested)
	                                {
	                                    if (item.EntryPoint_time < simulation.timer.Now)
	                                    {
	                                        item.EntryPoint_time = simulation.FutureMinutes(1.5d, 3.0d);
	                                    }
	                                }
	                                else
	                                {
	                                    if (item.EntryPoint_time < simulation.timer.Now)
	                                    {
	                                        item.EntryPoint_time = simulation.FutureMinutes(0.5d, 1.0d);
	                                    }
	                                }
	                            }
	                        }
	                    }
	                }
	            }
	            
	            // Spawning stage. Spawned is not rechecked here because Update removes spawned
	            // items before calling this method.
	            if (item.EntryPoint_time <= simulation.timer.Now || ShouldSpawnToStack(item))
	            {
					// With spawn confirmation on, the clock is paused while the question is shown.
					if (simulation.SpawnConfirm)
					{
					    simulation.timer.Pause(); 
					}
					
					// Answering No takes the final else: the item is marked stale and the clock
					// restarts.
					if (simulation.SpawnConfirm == false || (simulation.SpawnConfirm && MessageBox.Show("Spawn train " + item.Train_ID + "?", "Spawn Request" , MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes))
					{
						if (simulation.SpawnConfirm)
						{
						    simulation.timer.Start(); 
						}
	                    Track spawnTrack = simulation.TrackByDescription(item.EntryPoint);

	                    // Entry tracks with three or more refused items are skipped without
	                    // action; the item is retried on the next pass.
	                    if (spawnTrack != null && simulation.schedule.RefusedTrains(spawnTrack) < MAX_REFUSED_TRAINS)
	                    {
	                        bool canSpawnStatus = CanSpawn(spawnTrack, item);
	                        bool blockOkStatus = BlockOK(spawnTrack);
                            bool stackOkStatus = StackOK(spawnTrack, item);
	                        bool authStatus = AuthOK(spawnTrack, item);

	                        if (canSpawnStatus && blockOkStatus != false && stackOkStatus != false && authStatus != false)
	                        {
                                // A back-flipper block is turned to its spawn direction before the
                                // train enters.
                                if (spawnTrack.AutomaticBlock != null && spawnTrack.AutomaticBlock.IsBackFlipper)
                                {
                                    spawnTrack.AutomaticBlock.DirectionFlag = spawnTrack.AutomaticBlock.SpawnDirection;
                                }

	                            // Marked spawned before the consist is built, so Update drops it
	                            // on its next call.
	                            item.Spawned = true;

	                            Interlocking.Interlocking.CascadeForBlock(simulation, spawnTrack, spawnTrack.SpawnDirection);
	                            
	                            Vehicles.Direction vehicleDirection;
	                            if (spawnTrack.SpawnDirection == Direction.Left)
	                            {
	                                vehicleDirection = Vehicles.Direction.Left;
	                            }
	                            else
	                            {
	                                vehicleDirection = Vehicles.Direction.Right;
	                            }
	                            
					            // The consist is built from the item's ID, direction, engineering
					            // flag, comm destination and FAC flag.
					            Consist spawning = new Consist(simulation, item.Train_ID, vehicleDirection, item.IsEngineeringTrain, item.HeadedTowards, item.FAC);
                                spawning.SteeringID = item.Steering_ID;
                                spawning.Unit = item.DependsOnTrain;
                                spawning.DriverType = item.DriverType;
					            spawning.StartNX = item.Start_NX;
					            spawning.EndNX = item.End_NX;
					            spawning.Origin = item.Origin;
					            spawning.Destination = item.Destination;

                                // stack section
                                if (spawnTrack.HasStack)
                                {
                                    SpawnStack stack = spawnTrack.Stack(spawnTrack.SpawnDirection);

                                    // Vehicles in Right orientation serve only the electric check
                                    // when choosing the stack track.
                                    RollingStockList vehiclesTemp = this.GetVehicles(item, Vehicles.Direction.Right);

                                    // A stack track is reserved for the consist, which then waits
                                    // on the stack, and on the access signal when the stack
                                    // requires it.
                                    int platform = stack.GetTrack(vehiclesTemp.IsElectricTrain);
                                    stack[platform].GetReservation(spawning);
                                    spawning.WaitingOnStack = true;

                                    if (stack.WaitForSignal)
                                    {
                                        spawning.StackWaitForSignal = stack.Access.Signal(spawning.CurrentDirection);
                                    }
                                }

					            // The vehicle list is taken in the spawn direction.
					            spawning.Vehicles = GetVehicles(item, vehicleDirection);
					            spawning.ExpectedTime = item.ExpectedTime;
						        // Platform stops are copied from the item and synced with the
						        // consist.
						        spawning.PlatformStops.AddRange(item.GetPlatformStops());
						        spawning.SyncPlatformStops();
	    				        spawning.onStopOrStart += new ConsistStopStartChange(spawning_onStopOrStart);
					            spawning.SpawnTrack = spawnTrack;
					            spawning.ExitFullName = item.End_NX;
					            // Dividing by 3.6 converts km/h to m/s: 80 becomes about 22.2.
					            spawning.CurrentSignalSpeed = spawnTrack.MaxSpeed / 3.6;
					            spawning.Physics = simulation.consistList.ConsistPhysics(item.TrainModel);
					            spawning.Train_Type = item.Train_Type;
					            spawning.TrainInstructions = item.TrainInstructions;

                                // The routing path is a new Path built from the item's path.
                                if(item.Path != null)
                                {
						            spawning.RoutingPath = new Path(item.Path);
                                }

					            spawning.SetSpeed();
					            
					            // A new order list is built from the item's orders, with an empty
					            // prepared list.
					            spawning.CurrentOrders = new MovementOrderList(item.Orders);
					            spawning.PreparedOrders = new MovementOrderList();
					            
					            // set block direction
					            if (spawnTrack.Section(spawning.CurrentDirection) != null)
					            {
					                // Claims the section for the spawn direction when one exists
					                // on the travel side.
					                SetBlockDirection(spawnTrack);
					            }
					            
					            // update the GUI
					            spawning.On.Enqueue(this.simulation.TrackByDescription(spawnTrack.Description));
					            // The display ID goes on the track just enqueued into On.
					            spawning.On.Last.UI_Train_ID = spawning.GetUI_TrainID();
					            
					            // Above 999 means the delay was marked as not yet known. It is
					            // replaced with EntryPoint_time − ExpectedTime, which is positive
					            // for a late train.
					            if (item.MinutesDelayed > 999)
					            {
					            	// Example: ExpectedTime 10:00 with entry 10:12 gives 12
					            	// minutes.
					            	TimeSpan delayAdded = item.EntryPoint_time - item.ExpectedTime;
					            	
					            	item.MinutesDelayed = delayAdded.TotalMinutes;
					            }
					            
					            // Truncated to whole minutes, so a 12.7-minute delay shows as 12.
					            spawning.CurrentDelay = (int)item.MinutesDelayed;
					            
					            
					            // if train is delayed, mark the current delayed location
					            if ( spawning.CurrentDelay != 0)
					            {
					            	// The delay location is the entry track's timetable
					            	// abbreviation, set only when there is a delay.
					            	spawning.CurrentDelayLocation = spawnTrack.TimeTableAbbr;
					            }
					            else
					            {
					            	spawning.CurrentDelayLocation = "";
					            }

                                spawning.OriginalSpawnTrack = spawnTrack;

                                // When RedCaps has an entry for the neighbour, that entry receives
                                // the consist through GetList.
                                string neighbourName = simulation.NeighbourName(spawnTrack.Description);
                                if (simulation.RedCaps.Exists(neighbourName))
                                {
                                    simulation.RedCaps[neighbourName].GetList(spawning);
                                }
					            
					            // Add to consistList
					            simulation.consistList.Add(spawning);
					            
					            // Merging distinct Spawn functionalities
					            item.Spawned = true;
					            // OnSpawn is raised after the consist is in the consist list.
					            Spawn(spawning, simulation.timer.Now);
					            
					            // Added for neighbour alerts
					            Section s2 = spawning.SpawnTrack.Section(spawning.CurrentDirection);
					            // Sections that call in for trains get a neighbour call about the
					            // entry.
					            if (s2 != null && s2.CallInForTrains != Section.CallForTrains.Never)
					            {
					            	CallDispatcherAboutSpawnedTrain(spawnTrack, spawning, item);
					            }
					            
					            // Items announced as delayed earlier get an arrival call: through
					            // the stack manager on stack tracks, through the neighbour
					            // otherwise.
					            if (item.DelayAnnounced)
					            {
                                    if (spawnTrack.HasStack)
                                    {
                                        AnnounceArrivingDelayedStack(item);
                                    }
                                    else
                                    {
                                        AnnounceArrivingDelayed(item);
                                    }
					            }
					            
					            // Added for handling extra trains announce
					            TimeTableItem next = Next(item);
					            
					            // A FAC item is announced once. With the expert setting, a delay
					            // above the threshold also gets an arrival call.
					            if (item.FAC && item.ExtraAnnounced == false)
					            {
									item.ExtraAnnounced = true;
									// this only tues into effect when NEIGHBOURNOTIFYDELAYEXPERT is set
									if ((bool)simulation.Settings["NEIGHBOURNOTIFYDELAYEXPERT"])
									{
										int threshold = (int)simulation.Settings["DELAYANNOUNCETHRESHOLD"];
										
										if (item.MinutesDelayed > threshold)
										{
											AnnounceArrivingDelayed(item);
										}
									}
					            }
					            else if (next != null)
					            {
					                // Otherwise the following train from the same entry, if it is
					                // extra or FAC and not yet announced, is marked. The call is
					                // made only without a stack, with the expert setting on, and
					                // when the spawned item's own delay exceeds the threshold.
					                if ((next.Extra || next.FAC) && next.ExtraAnnounced == false)
					                {
					                    next.ExtraAnnounced = true;
					                            
					                    if (spawning.SpawnTrack.HasStack == false && (bool)simulation.Settings["NEIGHBOURNOTIFYDELAYEXPERT"])
					                    {
					                        int threshold = (int)simulation.Settings["DELAYANNOUNCETHRESHOLD"];
					                                
					                        if (item.MinutesDelayed > threshold)
					                        {
					                            AnnounceArrivingExtraTrain(next, item);
					                        }
					                    }
					                }
					            }
	                        }
	                        else
	                        {
                                // Failure path: decides whether to retry later, ask for a
                                // direction change, or look for an alternative track. doCascade
                                // set to true means an alternative is sought.
                                bool doCascade = false;
								bool flagSetOnOtherDirection = false;
								
                                // An automatic block pointing away from the spawn side, and not a
                                // back flipper, means the neighbour must turn the block first.
                                if (spawnTrack.AutomaticBlock != null && spawnTrack.AutomaticBlock.DirectionFlag != spawnTrack.SpawnDirection && !spawnTrack.AutomaticBlock.IsBackFlipper)
								{
									flagSetOnOtherDirection = true;
										
						            if (item.DirChangeRequested == false)
									{
									    item.EntryPoint_time = simulation.FutureMinutes(1.5d, 2.5d);
					                        
										// Clearing AuthCalledOnce lets AuthOK ask for
										// authorization again after the reschedule.
										if (item.AuthCalledOnce)
										{
											item.AuthCalledOnce = false;
										}
					                } 
				                }

                                bool trainCollision = false;
		                        // dx is the section next to the entry track in the spawn
		                        // direction.
		                        Section dx = spawnTrack.NextSection(spawnTrack.SpawnDirection);

                                // Attempt limit shared by the direction-change and retry paths.
                                int spawnAttemptSeries = 15;

		                        // AuthOK is evaluated again here and may itself start a call.
		                        if (AuthOK(spawnTrack, item))
		                        {
	                                if (spawnTrack.SpawningDisabled == false)
	                                {
						                if (flagSetOnOtherDirection)
                                        {
											// On a wrong-line track without active wrong-line
											// working, a busy next section means a head-on course,
											// and the game ends.
											if (spawnTrack.IsWrongLine && !spawnTrack.WrongLineWorkingIsActive)
											{
												if (dx != null && (dx.IsRouteSetIntoSection || dx.IsSectionOccupied))
												{
                                                	simulation.EndSevere(simulation.Loc.Get(19, "Oh No!"), simulation.Loc.Get(17, "OK"), simulation.Loc.Get(69, "You have sent a train on a collision course via a wrong line track.  You are FIRED!"));
													trainCollision = true;
												}
											}
						                    // Retries here only while SpawnAttempts is at most 15
						                    // and the retry time has passed. Otherwise the
						                    // alternative search runs, unless a collision was
						                    // found.
						                    if (item.SpawnAttempts <= spawnAttemptSeries && item.NextSpawnAttempt < simulation.timer.Now)
						                    {
							                    if (dx != null)
							                    {
							                    	// Next section occupied: retry in 1–2 minutes if the
							                    	// entry track itself is occupied, otherwise in 8–9
							                    	// minutes with CouldNotSpawn set.
							                    	if (dx.IsSectionOccupied)
							                    	{
							                    		if (item.NextSpawnAttempt < simulation.timer.Now)
							                    		{
							                    			if (spawnTrack.Occupied)
														    {
															    item.NextSpawnAttempt = simulation.timer.Now.AddMinutes(simulation.RandomProvider.Next(1, 3));
														    }
														    else
                                                            {
															    item.NextSpawnAttempt = simulation.timer.Now.AddMinutes(simulation.RandomProvider.Next(8, 10));
																item.CouldNotSpawn = true;
                                                            }
							                    		}
							                    	}
							                    	else if( dx.IsRouteSetIntoSection)
							                    	{
                                                        // A route set into the next section also waits 8–9
                                                        // minutes.
                                                        item.NextSpawnAttempt = simulation.timer.Now.AddMinutes(simulation.RandomProvider.Next(8, 10));
                                                        item.CouldNotSpawn = true;
                                                    }
                                                    else
                                                    {
                                                        // A free next section leads to one direction-change
                                                        // request. DirChangeRequested blocks repeats until
                                                        // the answer handler resets it.
                                                        if (item.DirChangeRequested == false)
                                                        {
                                                            item.DirChangeRequested = true;
                                                            RequestDirectionChange(item, spawnTrack);
                                                        }
                                                    }                                                                                                            
							                    }
							                    else
							                    {
							                    	// Without a next section, only an automatic block
							                    	// can be asked to change direction.
							                    	if (spawnTrack.AutomaticBlock != null && item.DirChangeRequested == false)
							                    	{
							                    		item.DirChangeRequested = true;
							                    		RequestDirectionChange(item, spawnTrack);
							                    	}
							                    }
						                    }
						                    else
						                    {
						                    	if (trainCollision == false)
						                    	{
						                    		doCascade = true;
						                    	}
						                    }
					                    }
					                    else
					                    {
						                    // wrong line working - alt requested maybe
						                    if (item.NextSpawnAttempt < simulation.timer.Now)
						                    {
							                    // Each retry counts as an attempt, about every 25–34
							                    // s, so reaching 15 takes roughly seven minutes.
							                    item.SpawnAttempts += 1;
							                    // At the limit, and if another track exists outside
							                    // AttemptedTracks, the current entry track is
							                    // recorded and the alternative search runs.
							                    if (item.SpawnAttempts >= spawnAttemptSeries && item.AltRequested == false && simulation.AlternativeExists(simulation.TrackByDescription(item.EntryPoint), item.AttemptedTracks))
							                    {
								                    item.AttemptedTracks.Add(simulation.TrackByDescription(item.EntryPoint));
								                    doCascade = true;
								                    item.CouldNotSpawn = true;
							                    }
							                    else
							                    {
								                    // Below the limit, the next attempt is 25 to 34
								                    // seconds away.
								                    item.NextSpawnAttempt = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(25, 35));
							                    }
						                    }
					                    }
								    }
								    else
	                                {
                                        // A disabled entry track looks for an alternative once the
                                        // retry time has passed.
                                        if (item.NextSpawnAttempt < simulation.timer.Now)
                                        {
	                                        doCascade = true;
                                        }
                                        else
                                        {
                                            item.CouldNotSpawn = true;
                                        }
	                                }
	                            }
	                            
	                            // The search excludes only the current entry track. The
	                            // alternative must pass CanSpawn and BlockOK before the neighbour
	                            // is asked, and that CanSpawn may also reschedule the item.
	                            if (doCascade)
	                            {
	                                if (item.AltRequested == false)
	                                {     
	                                    // get spawnable alt
	                                    System.Collections.Generic.List<Track> exclusions = new List<Track>();
	                                    exclusions.Add(spawnTrack);
	                                    
	                                    Track alternative = simulation.Alternative(simulation.TrackByDescription(item.EntryPoint), exclusions);
	                                    
	                                    if (alternative != null)
	                                    {
	                                        bool canSpawnAlt = CanSpawn(alternative, item);
	                                        bool blockIsOKAlt = BlockOK(alternative);
	                                    
	                                        if (canSpawnAlt && blockIsOKAlt)
	                                        {
	                                            RequestAltTrack(item);
	                                        }
	                                        else
	                                        {
	                                        	item.CouldNotSpawn = true;
	                                        }
	                                    }
	                                }
	                            }
	                        }
	                    }
	                }
	                else
	                {
						// Reached only when the user answers No; the item is dropped.
						item.Stale = true;
						
						if (simulation.SpawnConfirm)
						{
						    simulation.timer.Start();
						}
	                }
	            }
	        }
	    }
	    
	    /// <summary>
	    /// True when the entry needs no authorization or the item is authorized, and false once the
	    /// item is refused. Otherwise it may start one request: a block offer when ZNP801Supported,
	    /// else a dispatcher call.
	    /// </summary>
	    private bool AuthOK(Track spawnTrack, TimeTableItem item)
	    {
	        bool result = false;
	        bool isZNPRequired = false;
	        
	        if (spawnTrack.AutomaticBlock != null && spawnTrack.AutomaticBlock.CallForAuthorization)
	        {
	            isZNPRequired = true;
	        }

	        // Authorization is needed when the track requires a spawn request, or its automatic
	        // block calls for authorization.
	        if ((spawnTrack.SpawnRequestRequired) || (isZNPRequired))
	        {
	            if (item.Authorized)
	            {
	            	result = true;
	            }
	            else
	            {
					// A request starts only when none is in progress, none was made before, the
					// neighbour is not already calling, and the entry track is free.
					if (item.AuthCallInProgress == false && item.AuthCalledOnce == false && simulation.commSystem.IsCalling(simulation.NeighbourName(spawnTrack.Description).TitleCase()) == false && spawnTrack.Occupied == false)
					{
                        if (simulation.ZNP801Supported(spawnTrack.AutomaticBlock))
                        {
                            bool canOffer = true;

                            // The block offer waits while the full block is occupied, or before
                            // its TimeOfNextOffer.
                            if (spawnTrack.AutomaticBlock.IsFullBlockOccupied)
                            {
                                canOffer = false;
                            }

                            if (spawnTrack.AutomaticBlock.TimeOfNextOffer > simulation.timer.Now)
                            {
                                canOffer = false;
                            }

                            if (canOffer)
                            {
                                // No offer is made while any offer or hand-over is pending in
                                // either direction.
                                if (String.IsNullOrEmpty(spawnTrack.AutomaticBlock.TrainBeingOfferedByNeighbour) &&
                                    String.IsNullOrEmpty(spawnTrack.AutomaticBlock.TrainBeingOfferedToNeighbour) &&
                                    String.IsNullOrEmpty(spawnTrack.AutomaticBlock.TrainToSendToNeighbour))
                                {
                                    // The offered train is recorded on the block as the combined
                                    // steering and train ID. The alarm sound plays and the offer
                                    // form is brought to the front.
                                    spawnTrack.AutomaticBlock.TrainBeingOfferedByNeighbour = Interlocking.Steering.CombineFormat(item.Steering_ID, item.Train_ID);
                                    simulation.soundManager.Play("ZNP801_Offer_Alarm");

                                    if (simulation.zpn801Form != null)
                                    {
                                        simulation.zpn801Form.Show();
                                        simulation.zpn801Form.BringToFront();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The call sets AuthCallInProgress at once, so later AuthOK calls in
                            // the same pass do not start a second call.
                            CallDispatcherForAuthorization(item, spawnTrack);                            
                        }
					}
	            }
	        }
	        else
	        {
	        	result = true;
	        }

	        // Refused overrides any earlier authorization.
	        if (item.Refused)
	        {
	            result = false;
	        }
	        
	        return result;
	    }
    
        /// <summary>
        /// Spawns a helper consist onto a stack track. It is an engineering consist named after the
        /// spare train plus the localized helper label, with no orders or platform stops.
        /// </summary>
        public void SpawnHelper(Vehicles.StackHelper helper, SpawnStack stack)
        {
            Track spawnTrack = stack.Spawn;

            Vehicles.Direction vehicleDirection;
            if (spawnTrack.SpawnDirection == Direction.Left)
            {
                vehicleDirection = Vehicles.Direction.Left;
            }
            else
            {
                vehicleDirection = Vehicles.Direction.Right;
            }

            Consist spawning = new Consist(simulation, helper.SpareTrainDescription + " (" + simulation.Loc.Get(90011, "HELPER") + ")", vehicleDirection, false, "***", false);
            spawning.DriverType = Driver.Type.Engineering;
            // The helper's vehicles come from its consist template, reversed for Right spawns the
            // same way GetVehicles does.
            spawning.Vehicles = new RollingStockList(simulation.consistTemplates[helper.ConsistTemplate]);
            spawning.Vehicles.ReferenceDirection = vehicleDirection;
            
            if (spawning.Vehicles.ReferenceDirection == Vehicles.Direction.Right)
            {
                spawning.Vehicles.Reverse();
            }

            // stack section
            int platform = stack.GetTrack(spawning.Vehicles.IsElectricTrain);
            // A stack track suited to electric or non-electric vehicles is reserved before the
            // consist is added.
            stack[platform].GetReservation(spawning);
            spawning.WaitingOnStack = true;

            if (stack.WaitForSignal)
            {
                spawning.StackWaitForSignal = stack.Access.Signal(spawning.CurrentDirection);
            }

            // The expected time is now, so the helper carries no delay.
            spawning.ExpectedTime = simulation.timer.Now;
            spawning.onStopOrStart += new ConsistStopStartChange(spawning_onStopOrStart);
            spawning.SpawnTrack = spawnTrack;
            spawning.CurrentSignalSpeed = spawnTrack.MaxSpeed / 3.6;
            spawning.Physics = simulation.consistList.ConsistPhysics(helper.PhysicsTemplateID);
            spawning.Train_Type = simulation.Loc.Get(90011, "HELPER");
            spawning.TrainInstructions = "";
            spawning.SetSpeed();
                
            spawning.CurrentOrders = new MovementOrderList();
            spawning.PreparedOrders = new MovementOrderList();

            simulation.consistList.Add(spawning);
            helper.checkedOut = true;
            Spawn(spawning, simulation.timer.Now);
        }

        /// <summary>
        /// True when the entry track has a stack and EntryPoint_time is less than 120 s ahead.
        /// Entry at 10:02:00 with the clock at 10:00:30 gives true.
        /// </summary>
        private bool ShouldSpawnToStack(TimeTableItem timeTableItem)
        {
            DateTime a = simulation.timer.Now.AddSeconds(STACK_SPAWN_THRESHOLD);
            bool result = false;
            Track spawnTrack = simulation.TrackByDescription(timeTableItem.EntryPoint);
            if (spawnTrack != null && spawnTrack.HasStack)
            {
                result = a > timeTableItem.EntryPoint_time;
            }
            return result;
        }

        /// <summary>
        /// Places a stabled scenario consist on its listed tracks. All descriptions must resolve
        /// and the train must fit, otherwise an error box is shown and false is returned. On
        /// success, consist receives the new consist.
        /// </summary>
        public bool PlaceExistingTrain(Scenarios.ScenarioExistingConsist template, ref Consist consist)
        {
            string errorMessage = "";
            bool result = true;
            ConsistQueue tracks = new ConsistQueue();
            bool tracksKnown = true;
            
            foreach (string track in template.tracks)
            {
                Track temp = simulation.TrackByDescription(track);

                if (temp != null)
                {
                    tracks.Enqueue(temp);
                }
                else
                {
                    tracksKnown = false;
                    errorMessage = String.Format("Track {0} does not exist!", track);
                    break;
                }
            }

            if (tracksKnown)
            {
                int trainLength = simulation.consistTemplates[template.consistTemplate].Length;

                // Example: 400 m of track, a 50 m offset and a 300 m train give 350 ≥ 300, so the
                // train fits; a 360 m train does not.
                if ((tracks.Length - template.distance) >= trainLength)
                {
                    Consist consist1 = new Consist(simulation, template.ID,
                                                   template.direction, template.isEngineeringTrain,
                                                   template.commDestination, template.isFACTrain);
                    
                    consist1.Unit = template.Unit;

                    if (template.isEngineeringTrain)
                    {
                        consist1.DriverType = Driver.Type.Engineering;
                    }
                    else
                    {
                        consist1.DriverType = Driver.Type.Train;
                    }

                    consist1.ExpectedTime = simulation.timer.Now;
                    consist1.Vehicles = GetVehicles(template);
                    consist1.Distance = template.distance;
                    consist1.onStopOrStart += new ConsistStopStartChange(spawning_onStopOrStart);
                    consist1.ConfigureForPlacing();

                    consist1.ExitFullName = template.destination ?? "";		                
                    consist1.Physics = new VehiclePhysics(simulation.consistList.ConsistPhysics(template.physics));
                    consist1.Train_Type = template.type ?? "";
                    consist1.TrainInstructions = template.TrainInstructions ?? "";
	                consist1.StartNX = template.StartNX ?? "";
	                consist1.EndNX = template.EndNX ?? "";
	
                    consist1.On = tracks;

                    // Unstaffed trains get no train descriptor.
                    if (!template.Unstaffed)
                    {
                        Consist.TryPlaceDescriptor(consist1);
                    }                    
                    // Every track in On is marked occupied.
                    for (int i = 0; i < consist1.On.Count; i++)
                    {
                        consist1.On[i].Occupy();
                    }
                    if (template.behindTracks != null)
                    {
                        for (int i = 0; i < template.behindTracks.Count; i++)
                        {
                            consist1.Behind.Enqueue(simulation.TrackByDescription(template.behindTracks[i]));
                        }
                    }

                                         
	                // Links the occupied tracks and trims Behind to the stretch before the
	                // previous signal.
	                ConnectTracks(consist1);
                    consist1.CurrentOrders = new MovementOrderList(template.orders);
                    consist1.PreparedOrders = new MovementOrderList();
                    // The signal ahead is the head track's signal in the travel direction.
                    consist1.signalAhead = consist1.On.Last.Signal(consist1.CurrentDirection);

                    // Platform times are parsed against the scenario start, or the clock start in
                    // free play.
                    DateTime platformTime;
                    if (scenario != null)
                    {
                        platformTime = scenario.StartDateTime;
                    }
                    else
                    {
                        platformTime = simulation.timer.StartTime;
                    }

                    // Visited stops are parsed first and each recorded as visited; unvisited stops
                    // are then appended to the same list.
                    TimeTableItem.ParseRawPlatformData(template.rawVisitedPlatformData, consist1.PlatformStops, platformTime, simulation);

                    for (int index = 0; index < consist1.PlatformStops.Count; index++)
                    {
                        PlatformItem.RecordVisited(consist1, consist1.PlatformStops[index]);
                    }

                    TimeTableItem.ParseRawPlatformData(template.rawUnvisitedPlatformData, consist1.PlatformStops, platformTime, simulation);
                    
                    ConsistList.DoPlatformChecks(consist1, simulation);

                    // An unstaffed template leaves the consist without a driver.
                    consist1.HasDriver = !template.Unstaffed;

                    simulation.consistList.AddExisting(consist1);
                    result = true;
                    consist = consist1;
                    
                    // Claims the head's section for the travel direction, or warns when that
                    // section points the other way.
                    this.CheckForTrackDirectionality(consist);

                    this.Spawn(consist1, simulation.timer.Now);
                }
                else
                {
                    result = false;
                    errorMessage = string.Format("Tracks are too short for fitting the train (track's length is {0}m, train length is {1}m, and position of train is {2}m).",tracks.Length, trainLength, template.distance);
                }
            }
            else
            {
                result = false;
            }

            // On failure the box names the train and the reason; an unknown track reports only the
            // first unresolved description.
            if (!result)
            {
                MessageBox.Show(string.Format("Ignoring placement of stabled train {0}. Details: \r\n\r\n{1}", template.ID, errorMessage), "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }

            return result;
        }

        /// <summary>
        /// Checks the head track (On.Last): a block's section, a line crossing's left section or
        /// else its right section, or the section after a spawn point. A neutral or matching
        /// section is set to the consist's direction and told the train entered; an opposing one
        /// shows a warning.
        /// </summary>
        private void CheckForTrackDirectionality(Consist consist)
        {
            // Converts the vehicle direction to the signal direction that sections use.
            Direction sigDir = Consist.Veh2Sig(consist.CurrentDirection);
            
            Track lastTrack = consist.On.Last;
            
            if (lastTrack.TrackType == Track.Type.Block) 
            {
                Section section = lastTrack.BlockSection;
                
                if (section.DirectionFlag == Direction.Neutral || section.DirectionFlag == sigDir)
                {
                    section.DirectionFlag = sigDir;
                    section.NotifyTrainEntry(consist.ID);
                }
                else
                {
                    MessageBox.Show("Warning: Consist " + consist.ID + " is illegally placed on " + consist.On.Last.Description + " in scenario!");
                }
            }
            else if (lastTrack.TrackType == Track.Type.LineCross)
            {
                if (lastTrack.sectionLeft != null)
                {
                    Section section1 = lastTrack.sectionLeft;
                    
                    if (section1.DirectionFlag == Direction.Neutral || section1.DirectionFlag == sigDir)
                    {
                        section1.DirectionFlag = sigDir;
                        section1.NotifyTrainEntry(consist.ID);
                    }
                    else
                    {
                        MessageBox.Show("Warning: Consist " + consist.ID + " is illegally placed on " + consist.On.Last.Description + " in scenario!");
                    }
                    
                }
                else if (lastTrack.sectionRight != null)
                {
                    Section section2 = lastTrack.sectionRight;
                    
                    if (section2.DirectionFlag == Direction.Neutral || section2.DirectionFlag == sigDir)
                    {
                        section2.DirectionFlag = sigDir;
                        section2.NotifyTrainEntry(consist.ID);
                    }
                    else
                    {
                        MessageBox.Show("Warning: Consist " + consist.ID + " is illegally placed on " + consist.On.Last.Description + " in scenario!");
                    }
                }
            }
            else if (lastTrack.TrackType == Track.Type.SpawnPoint)
            {
                Section section = lastTrack.NextSection(lastTrack.SpawnDirection);
                if (section != null)
                {
                    if (section.DirectionFlag == Direction.Neutral || section.DirectionFlag == sigDir)
                    {
                        section.DirectionFlag = sigDir;
                        section.NotifyTrainEntry(consist.ID);
                    }
                    else
                    {
                        MessageBox.Show("Warning: Consist " + consist.ID + " is illegally placed on " + consist.On.Last.Description + " in scenario!");
                    }
                }
            }
        }

        /// <summary>
        /// Places a prespawned train on tracks along path. Unlike PlaceExistingTrain it shows no
        /// message on failure and only returns false.
        /// </summary>
        public bool PlacePathTrain(Scenarios.ScenarioExistingConsist template, Prespawning.Path path)
        {
            bool result = true;
            ConsistQueue tracks = new ConsistQueue();
            bool tracksKnown = true;
            
            foreach (string track in template.tracks)
            {
                Track temp = simulation.TrackByDescription(track);

                if (temp != null)
                {
                    tracks.Enqueue(temp);

                    // Block notifications and cascades run while tracks are resolved, so they stay
                    // in effect when a later track is unknown or the train does not fit.
                    if (temp.TrackType == Track.Type.Block && template.direction == Vehicles.Direction.Right && temp.BlockSection != null)
                    {
                        temp.BlockSection.NotifyTrainEntry(template.ID);
                    }
                    
                    // Tracks with an automatic block get the interlocking cascade in the train's
                    // signal direction.
                    if (temp.AutomaticBlock != null)
                    {
                        Interlocking.Interlocking.CascadeForBlock(simulation, temp, Consist.Veh2Sig(template.direction));
                    }
                }
                else
                {
                    tracksKnown = false;
                    break;
                }
            }

            if (tracksKnown)
            {
                int trainLength = simulation.consistTemplates[template.consistTemplate].Length;
				
		        // Same fit rule as PlaceExistingTrain: track length minus the offset must be at
		        // least the train length.
		        if ((tracks.Length - template.distance) >= trainLength)
                {
                    Consist consist1 = new Consist(simulation, template.ID,
                                                   template.direction, template.isEngineeringTrain,
                                                   template.commDestination, template.isFACTrain);
                    
                    consist1.Unit = template.Unit;

                    if (template.isEngineeringTrain)
	                {
                        consist1.DriverType = Driver.Type.Engineering;
	                }
                    else
                    {
                        consist1.DriverType = Driver.Type.Train;
                    }

                    consist1.ExpectedTime = simulation.timer.Now;
                    consist1.Vehicles = GetVehicles(template);
                    consist1.Distance = template.distance;
                    consist1.onStopOrStart += new ConsistStopStartChange(spawning_onStopOrStart);

                    consist1.ExitFullName = template.destination ?? "";                        
                    consist1.Physics = new VehiclePhysics(simulation.consistList.ConsistPhysics(template.physics));
                    consist1.Train_Type = template.type ?? "";
                    consist1.TrainInstructions = template.TrainInstructions ?? "";
                    // The routing path is a new Path built from the given one.
                    consist1.RoutingPath = new Path(path);

                    consist1.StartNX = template.StartNX ?? "";
                    consist1.EndNX = template.EndNX ?? "";
                    consist1.Origin = template.Origin ?? "?";
                    consist1.Destination = template.Destination ?? "?";
                    consist1.SteeringID = template.SteeringID;

                    consist1.On = tracks;
                    // Finds the network the tracks belong to from the tracks and the travel
                    // direction.
                    consist1.OnNetwork = simulation.network.FindNetworkFromTracks(tracks, Consist.Veh2Sig(consist1.CurrentDirection));

					consist1.spawnOnce = 0;

                    // ConfigureForPlacing runs only when the head is neither a block nor a spawn
                    // point; a block head is told the train entered instead.
                    if (consist1.On.Last.TrackType != Track.Type.Block && consist1.On.Last.TrackType != Track.Type.SpawnPoint)
                    {
                        consist1.ConfigureForPlacing();
                    }
                    
                    if (consist1.On.Last.TrackType == Track.Type.Block)
                    {
                        consist1.On.Last.BlockSection.NotifyTrainEntry(consist1.ID);
                    }

                    Consist.TryPlaceDescriptor(consist1);
					
					// If the track behind the rear is a plain track with no train ID shown, it is
					// given this train's ID.
					Track firstTrack = consist1.On.First;

					if (firstTrack.IsBlockSection)
					{
					    Track nextTrack = firstTrack.BlockSection.NextTrack(firstTrack, Consist.Opposite(consist1.CurrentDirection));
					    if (nextTrack != null)
					    {
					        if (!nextTrack.IsBlockSection && nextTrack.TrackType != Track.Type.SpawnPoint)
					        {
					            if (String.IsNullOrEmpty(nextTrack.UI_Train_ID))
					            {
					                nextTrack.UI_Train_ID = consist1.GetUI_TrainID();
					            }
					        }
					    }
					}
					
                    for (int i = 0; i < consist1.On.Count; i++)
                    {
                        consist1.On[i].Occupy();
                    }                    

                    if (template.behindTracks != null)
                    {
                        for (int i = 0; i < template.behindTracks.Count; i++)
                        {
                            consist1.Behind.Enqueue(simulation.TrackByDescription(template.behindTracks[i]));
                        }
                    }

                    // Prepares the announcement button for the head signal or the head track.
                    SetupAnnouncementButton(consist1);
                    ConnectTracks(consist1);
                    consist1.CurrentOrders = new MovementOrderList(template.orders);
                    consist1.PreparedOrders = new MovementOrderList();
                    consist1.signalAhead = consist1.On.Last.Signal(consist1.CurrentDirection);

                    DateTime platformTime;
                    if (scenario != null)
                    {
                        platformTime = scenario.StartDateTime;
					}
					else
					{
                        platformTime = simulation.timer.StartTime;
                    }

                    // Only unvisited stops are parsed here; the visited ones are derived from the
                    // path below.
                    TimeTableItem.ParseRawPlatformData(template.rawUnvisitedPlatformData, consist1.PlatformStops,
                                                               platformTime, simulation);

                    consist1.SyncPlatformStops();
                    // Marks as visited the stops up to the last platform on the path at or before
                    // the head, syncing before and after.
                    this.ComputeVisitedPlatforms(consist1.PlatformStops, path, consist1.On.Last, consist1);
                    consist1.SyncPlatformStops();
                    
                    ConsistList.DoPlatformChecks(consist1, simulation);

                    // Keeps the visited stops in order in the history list.
                    TimeTableItem.SortPlatformStops(consist1.PlatformStopsHistory);                  

                    consist1.HasDriver = !template.Unstaffed;

                    // Removes orders for stations already visited.
                    CheckForMovementOrdersThatMustBeDisposed(consist1);

                    simulation.consistList.AddExisting(consist1);
                    this.Spawn(consist1, simulation.timer.Now);

                    // Records the placement in NotePadData.
                    this.SendToNotePad(consist1);
                }
                else
                {
					result = false;
				}
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// With a signal ahead, the button triggered by that signal is prepared. Without one, the
        /// button on the head track is given a new Announcement before being prepared.
        /// </summary>
        private void SetupAnnouncementButton(Consist train)
        {
            if (train.On.Last.Signal(train.CurrentDirection) != null)
            {
                AnnounceButton temp = simulation.announcebuttons.Find(delegate(AnnounceButton a) 
                                                                                    { return (a.trigger == train.On.Last.Signal(train.CurrentDirection)); });

                if (temp != null)
                {
                    temp.PrespawnSetup();
                }
            }
            else
            {
                Track exitTrack = train.On.Last;
                AnnounceButton temp = simulation.announcebuttons.Find(
                                          delegate(AnnounceButton a)
                                          { return (a.Track == exitTrack); });

                if (temp != null)
                {
                    temp.announcements.Enqueue( new Announcement());
                    temp.PrespawnSetup();
                }
            }
        }

        /// <summary>
        /// Discards movement orders whose station matches a visited platform stop; the others are
        /// kept in their order.
        /// </summary>
        internal static void CheckForMovementOrdersThatMustBeDisposed(Consist spawning)
        {
            MovementOrderList tempOrders = new MovementOrderList();

            foreach (MovementOrder mo in spawning.CurrentOrders)
            {
                bool keepOrder = false;

                foreach (PlatformItem platformStop in spawning.PlatformStopsActual)
                {
                    // Compared by station abbreviation.
                    if (platformStop.Platform.Abbr == spawning.simulation.GetStationAbbr(mo.Station) && platformStop.Visited)
                    {
                        keepOrder = true;
                        break;
                    }
                }

                if (!keepOrder)
                    { tempOrders.AddLast(mo); }
            }

            spawning.CurrentOrders = tempOrders;
        }

        // place the train in a certain position, on the tracks given by the template
        internal Consist PlaceExistingTrainInLocation(Scenarios.ScenarioExistingConsist template)
        {
            // Places a consist with a 0.5 length margin and trims trailing tracks beyond the
            // train. Returns null, without a message, when a track is unknown or the train does
            // not fit.
            Consist result = null;
            bool tracksKnown = true;

            var tracks = new ConsistQueue();

            foreach (string track in template.tracks)
            {
                Track temp = simulation.TrackByDescription(track);

                if (temp != null)
                {
                    tracks.Enqueue(temp);
                }
                else
                {
                    tracksKnown = false;
                    break;
                }
            }

            if (tracksKnown)
            {
                // if it doesn't fit, remove the excess track locations
                RollingStockList trainTemplate = simulation.consistTemplates[template.consistTemplate];

                // 0.5 is added to the train length in the fit test and then taken off the offset.
                float minutes = 0.5f;

                if ((tracks.Length - template.distance) >= (trainTemplate.Length + minutes))
                {
                    template.distance = template.distance - minutes;

                    // Example: three 100 m tracks, offset 20, train 150. The fit is 280 ≥ 150.5,
                    // and the offset becomes 19.5. The surplus of 130.5 exceeds the last 100 m
                    // track, so that track is dropped; 30.5 remains and trimming stops.
                    float trimmer = (float) ((tracks.Length - template.distance) - trainTemplate.Length);
					
		            // trim off excess
		            while (trimmer > tracks.Last.Length)
		            {
		                tracks.DequeueLastIn();
		                trimmer = (float) ((tracks.Length - template.distance) - trainTemplate.Length);
		            }

                    result = new Consist(simulation, template.ID, template.direction, template.isEngineeringTrain, 
                                         template.commDestination, template.isFACTrain);
                        
                    result.Unit = template.Unit;

	                if (template.isEngineeringTrain)
	                {
	                    result.DriverType = Driver.Type.Engineering;
	                }
                    else
                    {
                        result.DriverType = Driver.Type.Train;
                    }

                    result.ExpectedTime = simulation.timer.Now;
                    result.Vehicles = this.GetVehicles(template);
                    result.Distance = template.distance;
                    result.onStopOrStart += new ConsistStopStartChange(spawning_onStopOrStart);
                    result.ConfigureForPlacing();

                    result.ExitFullName = template.destination ?? "";		                
                    result.Physics = new VehiclePhysics(simulation.consistList.ConsistPhysics(template.physics));
                    result.Train_Type = template.type ?? "";
                    result.TrainInstructions = template.TrainInstructions ?? "";
                    result.RoutingPath = template.path;
                    
                    result.StartNX = template.StartNX ?? "";
                    result.EndNX = template.EndNX ?? "";
                    result.Origin = template.Origin ?? "?";
                    result.Destination = template.Destination ?? "?";
                    
                    result.On = tracks;
                    result.OnNetwork = simulation.network.FindNetworkFromTracks(tracks, Consist.Veh2Sig(result.CurrentDirection));

                    Consist.TryPlaceDescriptor(result);

                    for (int i = 0; i < result.On.Count; i++)
                    {
                        result.On[i].Occupy();
                    }                    
                    
                    if (template.behindTracks != null)
                    {
                        for (int i = 0; i < template.behindTracks.Count; i++)
                        {
                            result.Behind.Enqueue(simulation.TrackByDescription(template.behindTracks[i]));
                        }
                    }

	                ConnectTracks(result);
                    result.CurrentOrders = new MovementOrderList(template.orders);
                    result.PreparedOrders = new MovementOrderList();
                    result.signalAhead = result.On.Last.Signal(result.CurrentDirection);

                    DateTime platformTime;
                    if (scenario != null)
                    {
                        platformTime = scenario.StartDateTime;
					}
					else
					{
                        platformTime = simulation.timer.StartTime;
                    }

                    TimeTableItem.ParseRawPlatformData(template.rawUnvisitedPlatformData, result.PlatformStops,
                                                               platformTime, simulation);
                    // Only the head track's platform counts: its stop and all earlier stops are
                    // recorded as visited.
                    this.ComputeVisitedPlatforms(result.PlatformStops, result.On.Last, result);

                    result.SyncPlatformStops();
                    // The delay is zeroed after placement.
                    result.CurrentDelay = 0;
                    ConsistList.DoPlatformChecks(result, simulation);
                    result.HasDriver = !template.Unstaffed;

                    simulation.consistList.AddExisting(result);
                    this.Spawn(result, simulation.timer.Now);

                    this.SendToNotePad(result);
                }
            }
            
            return result;
        }

        /// <summary>
        /// Format: the head track's friendly name, a colon, four spaces, then the consist ID.
        /// </summary>
        private void SendToNotePad(Consist spawning)
        {
            this.NotePadData.Add((spawning.On.Last.FriendlyName) + ":    " + (spawning.ID));
        }

		/// <summary>
		/// Marks stops visited only when the head track has a platform.
		/// </summary>
		private void ComputeVisitedPlatforms(PlatformItemList list, Track locoTrack, Consist consist)
		{
			if (locoTrack.HasPlatform)
			{
                SetVisited(list, locoTrack.Platform, consist);
			}
		}
        
        /// <summary>
        /// Expands the path to a detailed path and walks it from the end. From the head track
        /// backwards, the first platform track met has its stop and all earlier stops marked
        /// visited. Nothing is marked when the head track is not on the path.
        /// </summary>
        private void ComputeVisitedPlatforms(PlatformItemList list, Path path, Track locoTrack, Consist consist)
        {
            Pathing.DetailedPath detailedPath = new Pathing.DetailedPath(path, this.simulation);
            Path tempPath = new Path(detailedPath);

            var foundTrack = false;
            for (int i = tempPath.Count - 1; i >= 0; i--)
            {
                if ((tempPath[i].track == locoTrack) || (foundTrack == true))
                {
                    foundTrack = true;
                    if (tempPath[i].track.HasPlatform)
                    {
                        this.SetVisited(list, tempPath[i].track.Platform, consist);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Walks the list from the end: the last stop at the platform and every stop before it are
        /// recorded visited. With stops A, B, C, D and platform C, A to C are visited and D is not.
        /// The consist's delay is cleared as well.
        /// </summary>
        private void SetVisited(PlatformItemList list, Platform platform, Consist consist)
        {
            bool found = false;
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (list[i].Platform == platform && !found)
                {
                    found = true;
                }

                if (found)
                {
                    PlatformItem.RecordVisited(consist, list[i]);
                }
            }
            
            consist.CurrentDelay = 0;
            consist.CurrentDelayLocation = "";
        }

		/// <summary>
		/// Links each On track to the next in the travel direction, then rebuilds Behind.
		/// </summary>
		private void ConnectTracks(Consist train)
		{
            for (int i = 0; i < train.On.Count; i++)
	        {
	            if (i < (train.On.Count - 1))
	            {
					train.On[i].SetNext(train.On[i + 1], train.CurrentDirection);
	            }
	        }

            // Behind is always replaced. It stays empty unless the rear track is neither a block
            // nor a spawn point, has no signal facing back, and Behind holds tracks.
            ConsistQueue newBehind = new ConsistQueue();
            if (train.On.Count > 0 && train.Behind.Count > 0 && train.On.First.TrackType != Track.Type.Block && train.On.First.TrackType != Track.Type.SpawnPoint)
            {
                Vehicles.Direction direction = Consist.Opposite(train.CurrentDirection);
                Signal prevSignal = train.On.First.Signal(direction);
                if (prevSignal == null)
                {
                    // Walks Behind from its last entry down to index 1, keeping plain tracks until
                    // one has a signal facing back. A block or spawn point empties the result.
                    for (int i = train.Behind.Count - 1; i > 0; i--)
                    {
                        Track track = train.Behind[i];

                        if (track.TrackType != Track.Type.Block && track.TrackType != Track.Type.SpawnPoint)
                        {
                            newBehind.Enqueue(track);
                            prevSignal = track.Signal(direction);
                            
                            if (prevSignal != null)
                            {
                                break;
                            }
                        }
                        else
                        {
                            newBehind.Flush();
                            break;
                        }
                    }
                }
            }
            train.Behind = newBehind;
		}

        /// <summary>
        /// Reports platform-time conflicts among reference items, one weekday at a time.
        /// </summary>
        public string AnalyzeConflicts()
        {
            StringBuilder sb = new System.Text.StringBuilder();
            this.AnalyzeConflicts(DateHelper.Day.Monday, sb);
            this.AnalyzeConflicts(DateHelper.Day.Tuesday, sb);
            this.AnalyzeConflicts(DateHelper.Day.Wednesday, sb);
            this.AnalyzeConflicts(DateHelper.Day.Thursday, sb);
            this.AnalyzeConflicts(DateHelper.Day.Friday, sb);
            this.AnalyzeConflicts(DateHelper.Day.Saturday, sb);
            this.AnalyzeConflicts(DateHelper.Day.Sunday, sb);
            return sb.ToString();
        }

        /// <summary>
        /// Compares every pair of reference items running on day, once per pair.
        /// </summary>
        private void AnalyzeConflicts(DateHelper.Day day, StringBuilder sb)
        {
            sb.AppendLine(day.ToString());

            for (int i = 0; i < this.reference.Count; i++)
            {
                if (this.RunsThisDay(this.reference[i], day))
                {
                    for (int j = i + 1; j < this.reference.Count; j++)
                    {
                        if (this.RunsThisDay(this.reference[j], day))
                        {
                            this.ItemConflictCheck(this.reference[i], this.reference[j], sb);
                        }
                    }
                }
            }

            sb.AppendLine();
            sb.AppendLine("--------------------------------------------");
            sb.AppendLine();
        }

        /// <summary>
        /// Time range used only by the conflict report.
        /// </summary>
        private struct TimeInterval
        {
            private DateTime A;
            private DateTime B;
            public TimeInterval(DateTime A, DateTime B)
            {
                this.A = A;
                this.B = B;
            }

            /// <summary>
            /// True when this range's start or end falls after ti's start and at or before ti's
            /// end. 10:00–10:05 against 10:03–10:08 is true because 10:05 falls inside.
            /// </summary>
            public bool Overlaps(TimeInterval ti)
            {
                return Schedule.IsBetween(ti.A, ti.B, this.A) ||
                       Schedule.IsBetween(ti.A, ti.B, this.B);
            }
        }

        /// <summary>
        /// Tests every stop of A against every stop of B.
        /// </summary>
        private void ItemConflictCheck(TimeTableItem A, TimeTableItem B, StringBuilder sb)
        {
            for (int i = 0; i < A.PlatformStops.Count; i++)
            {
                for (int j = 0; j < B.PlatformStops.Count; j++)
                {
                    this.TimeTableStopConflictCheck(A, B, A.PlatformStops[i], B.PlatformStops[j], sb);
                }
            }
        }

        /// <summary>
        /// A line is written when both stops use the same platform and their ranges overlap.
        /// </summary>
        private void TimeTableStopConflictCheck(TimeTableItem A, TimeTableItem B, PlatformItem AStop, PlatformItem BStop, StringBuilder sb)
        {
            if (AStop.Platform == BStop.Platform)
            {
                if (this.TimeSpan(AStop).Overlaps(this.TimeSpan(BStop)))
                {
                    sb.AppendLine(A.Train_ID + "  " + AStop + "        " + B.Train_ID + "  " + BStop);
                }
            }
        }

        /// <summary>
        /// Range for a stop: arrive to depart; five minutes after arrival for arrival-only stops;
        /// ten minutes before departure for others.
        /// </summary>
        private TimeInterval TimeSpan(PlatformItem stop)
        {
            if (stop.StopType == PlatformItem.PlatformStopType.ArriveDepart)
            {
                return new TimeInterval(stop.Arrive, stop.Depart);
            }
            else if (stop.StopType == PlatformItem.PlatformStopType.ArriveOnly)
            {
                DateTime then = stop.Arrive;
                DateTime that = then.AddMinutes(DEPARTURE_MARGIN);

                return new TimeInterval(then, that);
            }
            else
            {
                DateTime that = stop.Depart;
                DateTime then = that.AddMinutes(ARRIVAL_MARGIN); // negative

                return new TimeInterval(then, that);
            }
        }
        


        /// <summary>
        /// A new delegate for the same method and target removes the subscription; exceptions are
        /// ignored.
        /// </summary>
        internal void DisconnectTrain(Consist consist)
        {
            try
            {
                consist.onStopOrStart -= new ConsistStopStartChange(spawning_onStopOrStart);
            }
            catch { }
		}

        /// <summary>
        /// True when the first stop's station equals StartNX, ignoring case. Null or empty lists
        /// give false.
        /// </summary>
        public static bool TrainStartsInThisLocation(string StartNX, PlatformItemList items)
        {
            bool result = false;
            
            if (items != null && items.Count > 0)
            {
                if (string.Compare(StartNX, items[0].Platform.Station, true) == 0)
                {
                    result = true;
                }
            }
            
            return result;
        }

        /// <summary>
        /// Builds punch cards for passenger trains in reference that stop at platform. A card is
        /// made for a stop with both arrival and departure, or for the first matching stop of a
        /// train starting at this station. Cards run from 182 days before now to 182 days after,
        /// with the weekday flags passed negated.
        /// </summary>
        internal List<PunchCards.PunchCard> GetCardsFor(Platform platform, PlatformAnnounceSystem system)
        {
            List<PunchCards.PunchCard> result = new List<PunchCards.PunchCard>();

            foreach (TimeTableItem item in reference)
            {
                bool isPassenger = GetVehicles(item, Vehicles.Direction.Left).IsPassengerTrain();

                if (isPassenger)
                {
                    bool startsInThisLocation = false;

                    // A train starts here only when its first stop is at this station and Start_NX
                    // names that station.
                    if (item.PlatformStops.Count > 0)
                    {
                        if (platform.Station == item.PlatformStops[0].Platform.Station)
                        {
                            startsInThisLocation = TrainStartsInThisLocation(item.Start_NX, item.PlatformStops);
                        }
                    }

                    foreach (PlatformItem stop in item.PlatformStops)
                    {
                        if (stop.Platform == platform)
                        {
                            // Reset after the first card, so only the first matching stop counts
                            // as a start.
                            if (startsInThisLocation || stop.StopType == PlatformItem.PlatformStopType.ArriveDepart)
                            {
                                startsInThisLocation = false;
                                
                                // Four text slots are filled by TryGetTextIndex for the stop's
                                // card ID, then cleaned.
                                string[] stack = new string[4];
                                system.Text.TryGetTextIndex(stop.CardID, ref stack);
                                stack = CleanPunchCardInfo(stack);

                                result.Add(new PunchCards.PunchCard(stop.UIInfo, "", item.Train_ID, stack, stop.CardID, stop.TrainType, stop.Depart, simulation.timer.Now.AddDays(-182), simulation.timer.Now.AddDays(182), (!item.Sunday), (!item.Monday), (!item.Tuesday), (!item.Wednesday), (!item.Thursday), (!item.Friday), (!item.Saturday)));
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Trims entries and drops empty ones. An entry equal to "voor:" or "achter:" is joined
        /// with the following entry, which is then skipped.
        /// </summary>
        private string[] CleanPunchCardInfo(string[] infoText)
        {
            List<string> result = new List<string>();

            for(int index = 0; index < infoText.Length; index++)
            {
                string item = infoText[index].Trim();

                if (!String.IsNullOrEmpty(item))
                {
                    if (item == "voor:" || item == "achter:")
                    {
                        if (index < infoText.Length - 1)
                        {
                            item = item + " " + infoText[index + 1].Trim();
                            index++;
                        }
                    }

                    // temp hack
                    if (index == 5)
                    {
                        if (index < infoText.Length - 1)
                        {
                            if (item == "Raalte - Heino")
                            {
                                item = item + "   /    " + infoText[index + 1].Trim();
                                index++;

                            }
                        }
                    }

                    result.Add(item);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Removes table items rejected for movement orders, only when rejection is enabled.
        /// </summary>
        internal void FilterRejectedOrders()
        {
            if (simulation.TimetableExpertLevels.IsRejecting)
            {
                int i = 0;
                while (i < table.Count)
                {
                    if (simulation.TimetableExpertLevels.IsRejectedForMO(table[i]))
                    {
                        table.RemoveAt(i);
                    }
                    else { i++; }
                }
            }
        }

        private void AddToDebug(string train, Platform platform, string track, DateTime platformArrival, DateTime spawnTime)
        {
        }

        private void AddToDebug(string p)
        {
        }

        /// <summary>
        /// Set once StartUpPreSpawning has run.
        /// </summary>
        bool preSpawned = false;
        public bool PreSpawned { get { return preSpawned; } set { preSpawned = value; } }

        /// <summary>
        /// Turned off when the user declines further messages about empty extraordinary track
        /// lists.
        /// </summary>
        bool showMoreExtraOderinaryTrackErrors = true;
        
        /// <summary>
        /// Places trains already under way when the simulation starts. Table items are placed on
        /// their path from the entry track. Reference items that start at a location rather than a
        /// track go onto platform or extraordinary tracks, or onto their path when the start is
        /// outside the platform window. Database rows enter table only when their entry point names
        /// a track, so the two loops cover different rows.
        /// </summary>
        public void StartUpPreSpawning()
        {
            this.PreSpawned = true;
            DateTime simStart = simulation.timer.StartTime;  

            // Rejected trains are skipped in both loops.
            for (int i = 0; i < table.Count; i++)
            {
                if (simulation.TimetableExpertLevels.IsRejected(table[i].Train_ID) == false && simulation.TimetableExpertLevels.IsRejectedForMO(table[i]) == false)
                {
                    ComputePathPreSpawning(table[i], simStart, true);
                }
            }
            
            for (int i = 0; i < reference.Count; i++)
            {
            	TimeTableItem item = reference[i];

                if (simulation.TimetableExpertLevels.IsRejected(reference[i].Train_ID) == false && simulation.TimetableExpertLevels.IsRejectedForMO(reference[i]) == false)
                {
	                DateTime expTime = item.ExpectedTime;
	                string locationNX = item.EntryPoint;

                    // Shows a debug message for items whose extraordinary track list is empty.
                    this.ExtraOrdinaryIntegrityCheck(item);

	                // Needs a single departure-only stop at the entry location, a run on the start
	                // day, and a period covering the clock.
	                if (StartsInLocation(item) && RunsToday(item) && IsWithinPeriod(item) )
	                {
		                PlatformItem stop = GetSingleStopIn(locationNX, item);
                        // The start must lie after ExpectedTime and at or before the departure
                        // from that location.
                        if (IsBetween(expTime, stop.Depart, simStart))
                        {
                            // Extraordinary tracks are used when none of them is occupied, and the
                            // train is centred on them.
                            if (item.ExtraOrdinaryTracks != null && item.ExtraOrdinaryTracks.Length > 0 && !AnyTrackOccupied(item.ExtraOrdinaryTracks))
                            {
                                ConsistQueue queue = new ConsistQueue();
                                // queue receives the first long enough run of network tracks from
                                // the extraordinary list, or all of the listed tracks.
                                this.TryBestFitTracks(item, item.ExtraOrdinaryTracks, item.ExtraOrdinaryDirection, queue);

                                Scenarios.ScenarioExistingConsist ee;
                                ee = new Scenarios.ScenarioExistingConsist();
                                ee.Unstaffed = false;
                                ee.type = item.Train_Type;
                                if (item.Path != null)
                                {
                                    ee.path = new Path(item.Path);
                                }
                                ee.orders = item.Orders ?? new MovementOrderList();
                                ee.isEngineeringTrain = item.IsEngineeringTrain;
                                ee.isFACTrain = item.FAC;
                                ee.TrainInstructions = item.TrainInstructions;
                                ee.StartNX = item.Start_NX;
                                ee.EndNX = item.End_NX;
                                ee.Origin = item.Origin;
                                ee.Destination = item.Destination;

                                ee.DB_ID = item.DB_ID;
                                ee.ID = item.Train_ID;
		                        ee.SteeringID = item.Steering_ID;
                                ee.direction = item.ExtraOrdinaryDirection;
                                ee.consistTemplate = item.ConsistTemplate;
                                ee.commDestination = item.HeadedTowards;
                                ee.destination = item.End_NX;
                                ee.physics = item.TrainModel;

                                ee.rawUnvisitedPlatformData = item.RawPlatformDataString;
                                ee.rawVisitedPlatformData = "";

                                RollingStockList temp = this.GetVehicles(item, ee.direction);

                                // Centre offset is half the spare length: 300 of track with a 120
                                // train gives 90.
                                ee.distance = (queue.Length - temp.Length) / 2d;

				                // Drops leading tracks that lie wholly inside the offset. With
				                // four 100-long tracks and a 100-long train, the offset of 150
				                // becomes 50 after the first track is dropped.
				                while (ee.distance > queue.First.Length)
				                {
				                    ee.distance = ee.distance - queue.First.Length;
				                    queue.Dequeue();
				                }

		                        // Then drops trailing tracks beyond the train. In the same example
		                        // 300 − 50 − 100 = 150 exceeds 100, so the last track goes and 50
		                        // remains.
		                        float trimmer = (float) ((queue.Length - ee.distance) - temp.Length);
				
				                // trim off excess
				                while (trimmer > queue.Last.Length)
				                {
				                    queue.DequeueLastIn();
				                    trimmer = (float) ((queue.Length - ee.distance) - temp.Length);
				                }

                                ee.tracks = new List<string>();
                                ee.tracks.AddRange(queue.Descriptions);
                                
								// Track lists are reversed for Right-facing trains.
								if (ee.direction == Vehicles.Direction.Right)
								{
									ee.tracks.Reverse();
								}

                                ee.Unit = item.DependsOnTrain;

		                        // Success marks the item spawned.
		                        if( PlaceExistingTrainInLocation(ee) != null)
		                        {
			                        item.Spawned = true;
		                        }
                                else
                                {
                                    this.AddToDebug(item.Train_ID + "x");
                                }

                            }
                            else if( AnyTrackOccupied(stop.Platform.ConstituentTracks) == false  )
                            {
                                // Otherwise the platform's own tracks are used, provided none of
                                // them is occupied.
                                ConsistQueue queue = new ConsistQueue();
                                foreach (Track track in stop.Platform.ConstituentTracks)
                                {
                                    queue.Enqueue(track);
                                }
                                
		                        Scenarios.ScenarioExistingConsist ee;
		                        ee = new Scenarios.ScenarioExistingConsist();
		                        ee.Unstaffed = false;
		                        ee.type = item.Train_Type;

                                if (item.Path != null)
                                {
		                            ee.path = new Path(item.Path);
                                }                                
                                
                                ee.orders = item.Orders ?? new MovementOrderList();
		                        ee.isEngineeringTrain = item.IsEngineeringTrain;
		                        ee.isFACTrain = item.FAC;
		                        ee.TrainInstructions = item.TrainInstructions;
		                        ee.StartNX = item.Start_NX;
                                ee.EndNX = item.End_NX;
                                ee.Origin = item.Origin;
                                ee.Destination = item.Destination;
                                
		                        ee.DB_ID = item.DB_ID;
		                        ee.ID = item.Train_ID;
				                ee.SteeringID = item.Steering_ID;
		                        ee.direction = item.ExtraOrdinaryDirection;
				
                                ee.tracks = new List<string>();
                                ee.tracks.AddRange(queue.Descriptions);
                                
								if (ee.direction == Vehicles.Direction.Right)
								{
									ee.tracks.Reverse();
								}
		                        
		                        ee.consistTemplate = item.ConsistTemplate;
		                        ee.commDestination = item.HeadedTowards;
		                        ee.destination = item.End_NX;
		                        ee.physics = item.TrainModel;
		                        
		                        ee.rawUnvisitedPlatformData = item.RawPlatformDataString;
		                        ee.rawVisitedPlatformData = "";
                                // The offset leaves exactly the train length of track after it.
                                ee.distance = queue.Length - GetVehicles(item, ee.direction).Length;

		                        if( PlaceExistingTrainInLocation(ee) != null)
		                        {
			                        item.Spawned = true;
		                        }
                                else
                                {
                                    this.AddToDebug(item.Train_ID + "x");
                                }
								    
                            }
                            else
                            {
                                this.AddToDebug(item.Train_ID + "x");
                            }
                        }
                        else
		                {
			                // Outside the platform window, the train is placed on its path if the
			                // start falls between two of its stops.
			                ComputePathPreSpawning(item, simStart, false);
		                }
	                }
                }
            }
        }

        /// <summary>
        /// Fills queue with the first run of consecutive tracks whose "T"-prefixed description
        /// exists in the network and that is longer than the train plus one. If no run is long
        /// enough, all listed tracks are used.
        /// </summary>
        private void TryBestFitTracks(TimeTableItem item, string[] possibleTracks, Vehicles.Direction direction, ConsistQueue queue)
        {
            int length = GetVehicles(item, direction).Length;
            int margin = 1;

            ConsistQueue tempQueue = new ConsistQueue();
            for (int i = 0; i < possibleTracks.Length; i++)
            {
                Track temp = simulation.TrackByDescription(possibleTracks[i]);

                if (simulation.network.Exists("T" + temp.Description))
                {
                    tempQueue.Enqueue(temp);
                }
                else
                {
                    // A track absent from the network ends a run that is long enough; a shorter
                    // run is discarded and the search restarts after the gap.
                    if (tempQueue.Length > length + margin)
                    {
                        break;
                    }
                    else
                    {
                        tempQueue.Flush();
                    }
                }
            }

            if (tempQueue.Length > length + margin)
            {
                queue.Enqueue(tempQueue);
            }
            else
            {
                foreach (string possibleTrack in possibleTracks)
                {
                    queue.Enqueue(simulation.TrackByDescription(possibleTrack));
                }
            }
        }

		/// <summary>
		/// Places one train along its path if the start falls between stops. A path is computed
		/// from the platform stops when missing (not for extra trains), and dropped when it has two
		/// points or fewer.
		/// </summary>
		private void ComputePathPreSpawning(TimeTableItem item, DateTime simStart, bool trainUsesSpawnTrack)
		{
			DateTime expTime = item.EntryPoint_time;

            if (item.Path == null)
            {
                if (item.Extra == false)
                {
                    Track temp = simulation.TrackByDescription(item.EntryPoint);
                
                    if (temp != null)
                    {
                        if (item.Path == null)
                        {
                            // The path is computed from the entry track in its spawn direction.
                            item.Path = Consist.ComputePathFromPlatformStops(item.PlatformStops, Consist.Sig2Veh(temp.SpawnDirection), temp, simulation);
                            if (item.Path != null && item.Path.Count <= 2)
                            {
                                item.Path = null;
                            }
                        }
                    }
                }
            }
            
            if (item.Path != null)
            {
                Path temp = item.Path;
                
	            // When the train uses the spawn track, the direction comes from a spawn point at
	            // either end of the path. Otherwise, and as a fallback, it comes from
	            // ExtraOrdinaryDirection.
	            Vehicles.Direction entryDirection = Vehicles.Direction.Left;
	            if (trainUsesSpawnTrack && temp != null)
	            {
		            if (temp[0].track.TrackType == Track.Type.SpawnPoint)
		            {
		                entryDirection = Consist.Sig2Veh(temp[0].track.SpawnDirection);
		            }
		            else if (temp[temp.Count - 1].track.TrackType == Track.Type.SpawnPoint)
		            {
		                entryDirection = Consist.Sig2Veh(temp[temp.Count - 1].track.SpawnDirection);
		            }
    		        else
					{
					    entryDirection = item.ExtraOrdinaryDirection;
					}
	            }
	            else
	            {
	                entryDirection = item.ExtraOrdinaryDirection;
	            }
                
                for (int i = 0; i < item.PlatformStops.Count; i++)
                {
                    PlatformItem stop = item.PlatformStops[i];
                    
                    // Each stop's window starts at the previous stop's departure, or its arrival
                    // when it has no departure. For the first stop it starts at the entry time.
                    DateTime orig = expTime;
                    
                    PlatformItem prevItem = null;
                    if (i > 0)
                    {
                    	prevItem = item.PlatformStops[i-1];
                    	if (prevItem.HasDepartureTime)
                    	{
                    		orig = prevItem.Depart;
                    	}
                    	else
                    	{
                    		orig = prevItem.Arrive;
                    	}
                    }
                    
	                // This, (NOT is between depart and arrive - where this stop is visited first), happens when we should 'skip to there'
	                if (stop.HasArrivalTime && IsBetween(orig, stop.Arrive, simStart.AddSeconds(1)))
	                {
		                // Goes from the stop's path index back to the path start, trying each
		                // position until a signal with enough free track behind it is found.
		                for (int j = this.GetPathIndex(temp, stop); j >= 0; j--)
		                {
		                    // Attempt to figure out the previous track
		                    Signal prevSignal = null;
		                    // Takes a non-platform track before the stop, places it on the path,
		                    // then finds the first signal behind it.
		                    int prevIndex = this.GetFirstPrevNonPlatformTrack(temp, j);

                            PathItem place = temp.FindProperPlaceOnPath(prevIndex, entryDirection);
                            if (place != null)
                            {
                                prevSignal = this.GetFirstPrevTrackWithSignal(temp, temp.IndexOf(place), temp.PathDirection);
                            }

					        // The needed length is the train length in Left orientation.
					        int neededLength = this.GetVehicles(item, Vehicles.Direction.Left).Length;
					        List<Track> occupiedTracks = null;
					        float remainder = 0.0f;
					
                            // Searches the tracks behind the signal for that length plus the 0.5
                            // buffer; remainder becomes the placement offset.
                            if (TryComputeOccupiedTracks(prevSignal, neededLength + PRESPAWNBUFFER_DISTANCE_TO_SIGNAL, out occupiedTracks, out remainder))
		                    {
		                        this.AddToDebug(item.Train_ID, stop.Platform, prevSignal.StartTrack.Description, stop.Arrive, expTime);
		                        
		                        Scenarios.ScenarioExistingConsist temp2 = new Scenarios.ScenarioExistingConsist();
		                        temp2.Unstaffed = false;
		                        temp2.type = item.Train_Type;
		                        temp2.path = new Path(item.Path);
		                        temp2.orders = item.Orders ?? new MovementOrderList();
		                        temp2.isEngineeringTrain = item.IsEngineeringTrain;
		                        temp2.isFACTrain = item.FAC;
		                        temp2.TrainInstructions = item.TrainInstructions;
                                
		                        temp2.DB_ID = item.DB_ID;
		                        temp2.ID = item.Train_ID;
				                temp2.SteeringID = item.Steering_ID;
				                temp2.StartNX = item.Start_NX;
                                temp2.EndNX = item.End_NX;
                                temp2.Origin = item.Origin;
                                temp2.Destination = item.Destination;

		                        temp2.direction = entryDirection;
		                        temp2.tracks = new List<string>();
		                        foreach (Track trk in occupiedTracks)
		                        {
		                            // Inserting at index 0 reverses the search order, so the track
		                            // next to the signal ends the list.
		                            temp2.tracks.Insert(0, trk.Description);
		                        }
		                        // Tracks farther back go into behindTracks.
		                        temp2.behindTracks = ComputeBehind(prevSignal, neededLength + PRESPAWNBUFFER_DISTANCE_TO_SIGNAL);
		                        temp2.consistTemplate = item.ConsistTemplate;
		                        temp2.commDestination = item.HeadedTowards;
		                        temp2.destination = item.End_NX;
		                        temp2.physics = item.TrainModel;
		                        
		                        temp2.rawUnvisitedPlatformData = item.RawPlatformDataString;
		                        temp2.rawVisitedPlatformData = "";
                                temp2.distance = remainder;

                                // The loop ends after the first placement attempt, whatever its
                                // result.
                                if (!PlacePathTrain(temp2, temp))
				                {
				                    break;
				                }
				                else
				                {
                                    item.Spawned = true;
				                    break;
				                }
		                    }
		                }
	                }
	                else if (stop.HasArrivalTime && stop.HasDepartureTime && IsBetween(stop.Arrive, stop.Depart, simStart.AddSeconds(1)))
	                {
						// Handles a train standing at the platform at the start: the stop's
						// platform track is searched for from the path end.
						for (int j = temp.Count - 1; j >= 0; j--)
		                {
		                    if (temp[j].platformStop && temp[j].track.Platform == stop.Platform)
		                    {
		                        Signal prev = this.GetFirstPrevTrackWithSignal(temp, j, temp.PathDirection);
		                        
		                        int neededLength = this.GetVehicles(item, Vehicles.Direction.Left).Length;
						        List<Track> occupiedTracks = null;
						        float remainder = 0.0f;
						
                                if (TryComputeOccupiedTracks(prev, neededLength + PRESPAWNBUFFER_DISTANCE_TO_SIGNAL, out occupiedTracks, out remainder))
		                        {
		                            this.AddToDebug(item.Train_ID, stop.Platform, prev.StartTrack.Description, stop.Arrive, expTime);
		                            
		                            Scenarios.ScenarioExistingConsist temp2 = new Scenarios.ScenarioExistingConsist();
		                            temp2.Unstaffed = false;
		                            temp2.type = item.Train_Type;
		                            if (item.Path != null)
                                    {
		                                temp2.path = new Path(item.Path);
                                    }
		                            
                                    temp2.orders = item.Orders ?? new MovementOrderList();
		                            temp2.isEngineeringTrain = item.IsEngineeringTrain;
		                            temp2.isFACTrain = item.FAC;
		                            temp2.TrainInstructions = item.TrainInstructions;
                                    
		                            temp2.DB_ID = item.DB_ID;
		                            temp2.ID = item.Train_ID;
								    temp2.SteeringID = item.Steering_ID;
								    temp2.StartNX = item.Start_NX;
                                    temp2.EndNX = item.End_NX;
                                    temp2.Origin = item.Origin;
                                    temp2.Destination = item.Destination;

		                            temp2.direction = entryDirection;
		                            temp2.tracks = new List<string>();
		                            foreach (Track trk in occupiedTracks)
		                            {
		                                temp2.tracks.Insert(0, trk.Description);
		                            }
		                            temp2.behindTracks = ComputeBehind(prev, neededLength + PRESPAWNBUFFER_DISTANCE_TO_SIGNAL);
		                            temp2.consistTemplate = item.ConsistTemplate;
		                            temp2.commDestination = item.HeadedTowards;
		                            temp2.destination = item.End_NX;
		                            temp2.physics = item.TrainModel;
		                            
		                            temp2.rawUnvisitedPlatformData = item.RawPlatformDataString;
		                            temp2.rawVisitedPlatformData = "";
                                    temp2.distance = remainder;
		                            
		                            if (!PlacePathTrain(temp2, temp))
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        item.Spawned = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if ( (!stop.HasArrivalTime) && stop.HasDepartureTime && IsBetween(orig, stop.Depart, simStart.AddSeconds(1)))
	                {
	                    for (int j = GetPathIndexForStation(temp, stop); j >= 0; j--)
	                    {
	                    }
	                }
	                else
	                {
                        // Stops that fit none of the cases above are marked visited.
                        stop.Visited = true;
	                }
                    
                    // Once placed, no further stops are checked.
                    if (item.Spawned)
						break;
                }
            }
		}

        /// <summary>
        /// Walks the network from the signal against its direction and returns the tracks beyond
        /// length, farthest first. It stops at a buffer, spawn point or derailer, or after 100000
        /// nodes.
        /// </summary>
        private List<string> ComputeBehind(Signal from, float length)
        {
            List<string> result = new List<string>();
            List<Track> tracks = new List<Track>();
            List<Track> tracksOver = new List<Track>();

            float distance = 0.0f;
            RouteSearching.RouteNetwork net = from.simulation.network;
            // Network nodes are looked up by "S" plus the signal description.
            string nodeName = "S" + from.Description;
            Direction flow = Consist.Opposite(from.SignalDirection);

            for (int cycle = 0; cycle < 100000; cycle++)
            {
                if (net.IsSwitch(nodeName))
                {
                    Switch sw = net.Get(nodeName).SimObject as Switch;

                    if (sw.LinkedTrack != null)
                    {
                        // A track linked to a switch is counted once.
                        if (distance > length)
                        {
                            tracksOver.Add(sw.LinkedTrack);
                        }
                        else if ((tracks.Contains(sw.LinkedTrack) == false))
                        {
                            tracks.Add(sw.LinkedTrack);
                            distance += (sw.LinkedTrack.Length);
                        }
                    }
                    // Switches are left in their current real-life position.
                    nodeName = net.SwitchNext(nodeName, flow, sw.SwitchStateRealLife);
                    continue;
                }
                else if (net.IsBufferSpawnPtDerailer(nodeName))
                {
                    break;
                }
                else if (net.IsTrack(nodeName))
                {
                    Track tr = net.Get(nodeName).SimObject as Track;

                    if (distance > length)
                    {
                        tracksOver.Add(tr);
                    }
                    else
                    {
                        tracks.Add(tr);
                        distance += (tr.Length);
                    }
                }

                nodeName = net.Next(nodeName, flow);
            }

            // tracksOver is reversed so the farthest track comes first.
            foreach (Track tr in tracksOver)
            {
                result.Insert(0, tr.Description);
            }

            return result;
        }
        
        /// <summary>
        /// Collects free tracks behind from until their sum reaches length, stopping at an occupied
        /// track, buffer, spawn point or derailer. result starts true and is cleared only when from
        /// is null; distance is the overshoot when the sum exceeds length, else 0. Length 150.5
        /// with 100-long tracks gives two tracks and distance 49.5.
        /// </summary>
        private bool TryComputeOccupiedTracks(Signal from, float length, out List<Track> occupiedTracks, out float distance)
        {
            bool result = true;

            occupiedTracks = new List<Track>();

            distance = 0.0f;
            float sum = 0.0f;

            if (from != null)
            {
                // this code assumes a 1-track path
                RouteSearching.RouteNetwork net = from.simulation.network;
                string nodeName = "S" + from.Description;
                Direction flow = Consist.Opposite(from.SignalDirection);
                
                while (sum < length)
                {
                    if (net.IsSwitch(nodeName))
                    {
                        Switch sw = net.Get(nodeName).SimObject as Switch;

                        if (sw.LinkedTrack != null)
                        {
                            if ((occupiedTracks.Contains(sw.LinkedTrack) == false))
                            {
                                if (sw.LinkedTrack.Occupied)
                                {
                                    break;
                                }
                                else
                                {
                                    occupiedTracks.Add(sw.LinkedTrack);
                                    sum += (sw.LinkedTrack.Length);
                                }
                            }
                        }
                        nodeName = net.SwitchNext(nodeName, flow, sw.SwitchStateRealLife);
                        continue;
                    }
                    else if (net.IsBufferSpawnPtDerailer(nodeName))
                    {
                        break;
                    }
                    else if (net.IsTrack(nodeName))
                    {
                        Track tr = net.Get(nodeName).SimObject as Track;

                        if (tr.Occupied)
                        {
                            break;
                        }
                        else
                        {
                            occupiedTracks.Add(tr);
                            sum += (tr.Length);
                        }
                    }

                    nodeName = net.Next(nodeName, flow);
                }
            }
            else
            {
                result = false;
            }

            if (sum > length)
            {
                distance = sum - length;
                result = true;
            }

            return result;
        }

        /// <summary>
        /// First index at or before startIndex whose track has no platform. Returns −1 when there
        /// is none, or when startIndex is −1.
        /// </summary>
        private int GetFirstPrevNonPlatformTrack(Path path, int startIndex)
        {
            int result = -1;

            for (int cycle = startIndex; cycle >= 0; cycle--)
            {
                if (path[cycle].track.HasPlatform == false)
                {
                    result = cycle;
                    break;
                }
            }

            return result;
        }
        
        /// <summary>
        /// First signal met going back from startIndex, found on the track itself in the path's
        /// direction.
        /// </summary>
        private Signal GetFirstPrevTrackWithSignal(Path path, int startIndex, Vehicles.Direction direction)
        {
            Signal result = null;
            
            for (int cycle = startIndex; cycle >= 0; cycle--)
            {
                Signal along = simulation.network.ImmediateSignal(path[cycle].track, Consist.Veh2Sig(direction));
                if (along != null)
                {
                    result = along;
                    break;
                }
            }

			return result;
        }
        
        /// <summary>
        /// Like GetFirstPrevNonPlatformTrack, but returns 0 instead of −1.
        /// </summary>
        private int GetFirstSuitableTrack(Path path, int startIndex)
        {
            int result = -1;

            for (int cycle = startIndex; cycle >= 0; cycle--)
            {
                if (path[cycle].track.HasPlatform == false)
                {
                    result = cycle;
                    break;
                }
            }

            if (result == -1)
            {
                result = 0;
            }

            return result;
        }
        
        /// <summary>
        /// Last path index that is a platform stop at the stop's platform, or −1 if none.
        /// </summary>
        private int GetPathIndex(Path path, PlatformItem stop)
        {
            int result = -1;
            
            for (int cycle = path.Count - 1; cycle >= 0; cycle--)
            {
            	if (path[cycle].track.HasPlatform && path[cycle].track.Platform == stop.Platform && path[cycle].platformStop)
            	{
                	result = cycle;
                	break;
            	}
            }
			return result;
        }
        
		/// <summary>
		/// Same as GetPathIndex, but matches any platform of the stop's station.
		/// </summary>
		private int GetPathIndexForStation(Path path, PlatformItem stop)
		{
			int result = -1;
            
            for (int cycle = path.Count - 1; cycle >= 0; cycle--)
            {
            	if (path[cycle].track.HasPlatform && path[cycle].track.Platform.Station == stop.Platform.Station && path[cycle].platformStop)
            	{
                	result = cycle;
                	break;
            	}
            }
            return result;
		 }

        /// <summary>
        /// Every description must resolve to a track; returns true at the first occupied one.
        /// </summary>
        private bool AnyTrackOccupied(string[] tracks)
        {
            bool result = false;

            foreach (string track in tracks)
            {
                Track temp = simulation.TrackByDescription(track);

                if (temp.Occupied)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }
        /// <summary>
        /// Same check on tracks already resolved.
        /// </summary>
        private bool AnyTrackOccupied(List<Track> tracks)
        {
            bool result = false;

            foreach (Track temp in tracks)
            {
                if (temp.Occupied)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }
        /// <summary>
        /// Uses the day of the simulation start, not the current clock.
        /// </summary>
        private bool RunsToday(TimeTableItem item)
        {
            return RunsThisDay(item, DateHelper.GetDayOfWeek(simulation.timer.StartTime));
        }
        
        /// <summary>
        /// Any value outside the seven days gives false.
        /// </summary>
        public bool RunsThisDay(TimeTableItem item, DateHelper.Day today)
        {
			bool result = false;
			
			switch(today)
			{
				case DateHelper.Day.Friday:
					result = item.Friday;
				break;
				case DateHelper.Day.Monday:
					result = item.Monday;
				break;
				case DateHelper.Day.Saturday:
					result = item.Saturday;
				break;
				case DateHelper.Day.Sunday:
					result = item.Sunday;
				break;
				case DateHelper.Day.Thursday:
					result = item.Thursday;
				break;
				case DateHelper.Day.Tuesday:
					result = item.Tuesday;
				break;
				case DateHelper.Day.Wednesday:
					result = item.Wednesday;
				break;
			}
			
			return result;
        }
        
        /// <summary>
        /// Only a non-null, empty list shows the debug message. A null list, or a list with tracks,
        /// shows nothing.
        /// </summary>
        private void ExtraOrdinaryIntegrityCheck(TimeTableItem item)
        {
            if (item.ExtraOrdinaryTracks != null)
            {
                if (item.ExtraOrdinaryTracks.Length > 0)
                {
                    RollingStockList temp = GetVehicles(item, Vehicles.Direction.Left);
                    
                    ConsistQueue cq = new ConsistQueue();
                    foreach (string s in item.ExtraOrdinaryTracks)
                    {
                        cq.Enqueue(simulation.TrackByDescription(s));
                    }
                    
                    // Half the spare length, rounded up.
                    double distance = Math.Ceiling((cq.Length - temp.Length) / 2d);

                    if (distance < 0)
					{
						return;
					}
                }
                else
                {
                	// Answering No silences later messages of this kind.
                	if (showMoreExtraOderinaryTrackErrors)
                	{
	                    if (MessageBox.Show(string.Format( "DEBUG: Extraordinary tracks missing for train {0}. \r\n\r\nShow more of the same error?", item.Train_ID), "", MessageBoxButtons.YesNo) == DialogResult.No)
	                    {
	                    	showMoreExtraOderinaryTrackErrors = false;
	                    }
                	}
                }
            }
        }
        
        /// <summary>
        /// True when the entry point names no track and the item has exactly one stop there, and
        /// that stop is departure-only.
        /// </summary>
        private bool StartsInLocation(TimeTableItem item)
        {
            bool result = false;
            Track mapped = simulation.TrackByDescription(item.EntryPoint);

            if (mapped == null && HasSingleStopIn(item.EntryPoint, item))
            {
                PlatformItem single = GetSingleStopIn(item.EntryPoint, item);
                if (single.StopType == PlatformItem.PlatformStopType.DepartOnly)
                {
                    result = true;
                }
            }

            return result;
        }
        
        /// <summary>
        /// True for exactly one matching stop.
        /// </summary>
        private bool HasSingleStopIn(string location, TimeTableItem item)
        {
            return (item.Stops(location).Count == 1);            
        }
        
        /// <summary>
        /// StartsInLocation checks HasSingleStopIn before StartUpPreSpawning calls this.
        /// </summary>
        private PlatformItem GetSingleStopIn(string location, TimeTableItem item)
        {
            return item.Stops(location)[0];
        }
        
        /// <summary>
        /// Scans the stops from the last one backwards and returns the index of the last stop with
        /// an arrival time. Returns −1 when there is none, or when the item has no path.
        /// </summary>
        private int OptimalArrivalPlacement(TimeTableItem item)
        {
            int result = -1;
            
            if (item.Path != null)
            {
            	// ascending search for earliest arrival
	            for (int i = item.PlatformStops.Count - 1; i >= 0; i--)
	            {
	                PlatformItem stop = item.PlatformStops[i];
	                
					if (stop.HasArrivalTime)
	                {
	                	result = i;
	                	break;
	                }
	            }
            }
            
            return result;
        }
		
        /// <summary>
        /// True when B is strictly later than A.
        /// </summary>
        public static bool IsAfter( DateTime A, DateTime B)
        {
            return B > A;
        }

        /// <summary>
        /// True when B is at or before A.
        /// </summary>
        public static bool IsBefore( DateTime A, DateTime B )
        {
            return B <= A;
        }
        
        public static bool IsBetween(DateTime start, DateTime end, DateTime A)
        {
            return IsAfter(start, A) && IsBefore(end, A);
        }
    }
}
