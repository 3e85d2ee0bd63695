/*
 * One scheduled train run in the timetable: where and when it enters, its weekday pattern,
 * identifiers, delay state, spawn bookkeeping and the list of platform stops it should make. Items
 * come from a Sim (then filled field by field), from another item as a fresh copy, or from a
 * running Consist. Raw stop text is turned into PlatformItems by ParseRawPlatformData, which dates
 * each stop from the entry time, then sorts, shifts midnight-crossing times a day forward and
 * sorts again. GetPlatformStops hands out per-item copies of those stops, and PlatformStopSetDate
 * and ComputeReferenceDate move them onto another day. Save and Load copy the state to and from
 * TimeTableItemData, and Unload drops references once the item is finished with.
 */
using System;
using System.Collections.Generic;
using RenviRen.Drivers;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Platforms;
using RenviRen.MovementOrders;
using RenviRen.Simulation;
using RenviRen.Vehicles;

namespace RenviRen.TimeTable
{
	public class TimeTableItem
	{
		const string EMPTY_TIME = "--:--";

		/// <summary>
		/// Builds a new run from a template: schedule, identity and stop data are taken over, but
		/// spawn, delay and authorization state start fresh, FAC is cleared and DB_ID is -1.
		/// originalEntryPoint is set from the source's current entryPoint.
		/// </summary>
		public TimeTableItem(TimeTableItem toCopy)
		{
			this.NextSpawnAttempt = DateTime.MinValue;
			origin = toCopy.origin;
			destination = toCopy.destination;

			entryPoint = toCopy.entryPoint;
			originalEntryPoint = entryPoint;
			entryPoint_time = toCopy.entryPoint_time;
			this.sortingTime = toCopy.sortingTime;
			this.DelayLambdaWorkDays = toCopy.DelayLambdaWorkDays;
			this.DelayLambdaWeekends = toCopy.DelayLambdaWeekends;
			start_nx = toCopy.start_nx;
			end_nx = toCopy.end_nx;
			origin = toCopy.origin;
			destination = toCopy.destination;
			monday = toCopy.monday;
			tuesday = toCopy.tuesday;
			wednesday = toCopy.wednesday;
			thursday = toCopy.thursday;
			friday = toCopy.friday;
			saturday = toCopy.saturday;
			sunday = toCopy.sunday;
			this.FAC = false;
			speed = toCopy.speed;
			this.doNotTakeMOOnRenumber = toCopy.doNotTakeMOOnRenumber;
			trainType = toCopy.trainType;
			steering_id = toCopy.steering_id;
			train_id = toCopy.train_id;
			platformDistance = toCopy.platformDistance;
			consistTemplate = toCopy.ConsistTemplate;
			extraOrdinaryDirection = toCopy.extraOrdinaryDirection;
			extraOrdinaryTracks = toCopy.extraOrdinaryTracks;
			DB_ID = -1;
			headedTowards = toCopy.HeadedTowards;
			trainModel = toCopy.trainModel;
			simulation = toCopy.simulation;
			DriverType = toCopy.driverType;
			DependsOnDelay = toCopy.DependsOnDelay;
			DependsOnTrain = toCopy.DependsOnTrain;
			CrossingWithTrain = toCopy.CrossingWithTrain;

			// PlatformStops is only replaced when the source has a list, so a copy of an item
			// without stops keeps a null list.
			if (toCopy.PlatformStops != null)
			{
				this.PlatformStops = new RenviRen.Infrastructure.Platforms.PlatformItemList(toCopy.platformStops);
			}
			TrainInstructions = toCopy.trainInstructions;
		}

		/// <summary>
		/// Builds an item describing an already running consist, marked Extra. platformStops is
		/// assigned the consist's own list object, so changes made through either side are seen by
		/// both, and Unload on this item alters those same stop objects.
		/// </summary>
		public TimeTableItem(Consist consist)
		{
			if (consist.SpawnTrack != null)
			{
				entryPoint = consist.SpawnTrack.Description;
			}
			
			if (consist.OriginalSpawnTrack != null)
			{
				originalEntryPoint = consist.OriginalSpawnTrack.Description;
			}
			
			entryPoint_time = consist.SpawnTime;
			ExpectedTime = consist.ExpectedTime;
			extra = true;
			start_nx = consist.StartNX;
			end_nx = consist.EndNX;
			
			origin = consist.Origin;
			destination = consist.Destination;
			this.FAC = consist.FAC;
			speed = (short)consist.MaxTechAllowed;
			this.doNotTakeMOOnRenumber = false;
			trainType = consist.Train_Type;
			steering_id = consist.SteeringID;
			train_id = consist.ID;
			platformStops = consist.PlatformStops;
			this.extraOrdinaryDirection = consist.CurrentDirection;
			headedTowards = consist.HeadedTowards;
			simulation = consist.simulation;
			DriverType = consist.DriverType;
		}
		/// <summary>
		/// TimeSpan.Zero means "not drawn yet"; the first read of TriggerTime replaces it.
		/// </summary>
		private TimeSpan triggerTime = TimeSpan.Zero;
		public TimeSpan TriggerTime
		{
			get
			{
				if (triggerTime == TimeSpan.Zero)
				{
					// A TimeSpan tick is 100 ns, so 10,000,000 ticks make a second; a draw of 180
					// gives a trigger time of exactly three minutes. The value is drawn once and
					// then kept for the life of the item.
					triggerTime = new TimeSpan(10000000L * simulation.RandomProvider.Next(120, 240));
				}
				return triggerTime;
			}
		}

		/// <summary>
		/// Starts an empty item bound to a simulation; the simulation must be set before
		/// ParsePlatformStop, ToTrackList or Load, which all look things up in it.
		/// </summary>
		public TimeTableItem(Sim simulation)
		{
			this.NextSpawnAttempt = DateTime.MinValue;
			this.simulation = simulation;
			this.PlatformStops = new PlatformItemList();
		}

		/// <summary>
		/// Clears lists and nulls references so the item holds no more links into the simulation.
		/// Afterwards Stops, ParsePlatformStop and Load can no longer work, since they read
		/// simulation or each stop's Platform.
		/// </summary>
		public void Unload()
		{
			if (this.attemptedTracks != null)
			{
				this.attemptedTracks.Clear();
			}
			this.destination = null;
			this.end_nx = null;
			this.entryPoint = null;
			this.extraOrdinaryTracks = null;
			this.headedTowards = null;
			if (this.orders != null)
			{
				this.orders.Clear();
			}
			this.origin = null;
			this.originalEntryPoint = null;
			this.path = null;
			if (this.platformStops != null)
			{
				// The stop objects themselves are stripped, not just the list, so any other holder
				// of these same objects (such as a consist given this list) loses its Platform and
				// UIInfo too.
				foreach (PlatformItem pItem in this.platformStops)
				{
					pItem.Platform = null;
					pItem.UIInfo = null;
				}
				this.platformStops.Clear();
			}
			this.simulation = null;
			this.start_nx = null;
			this.train_id = null;
		}

		#region Overrides of Object

		public override string ToString()
		{
			return "{ " + Train_ID + " " + EntryPoint + " " + EntryPoint_time.ToShortDateString() + " " + EntryPoint_time.ToShortTimeString() + " }";
		}

		#endregion

		/// <summary>
		/// -1 by default, and the copy constructor resets it to -1.
		/// </summary>
		private int dbID = -1;
		public int DB_ID
		{
			get { return dbID; }
			set { dbID = value; }
		}

		private DateTime periodStart;
		public DateTime PeriodStart { get { return periodStart; } set { periodStart = value; } }

		private DateTime periodEnd;
		public DateTime PeriodEnd { get { return periodEnd; } set { periodEnd = value; } }

		private bool stale;
		public bool Stale { get { return stale; } set { stale = value; } }

		private bool spawned;
		public bool Spawned { get { return spawned; } set { spawned = value; } }

		private bool extra;
		public bool Extra { get { return extra; } set { extra = value; } }

		private bool delayed;
		public bool Delayed { get { return delayed; } set { delayed = value; } }

		private int trainModel;
		public int TrainModel { get { return trainModel; } set { trainModel = value; } }

		public double DelayLambdaWorkDays { get; set; }

		public double DelayLambdaWeekends { get; set; }

		public Driver.Type DriverType
		{
			get
			{
				return driverType;
			}
			set
			{
				driverType = value;
			}
		}

		private Driver.Type driverType;

		private double platformDistance;
		public double PlatformDistance { get { return platformDistance; } set { platformDistance = value; } }

		private DateTime expected;
		public DateTime ExpectedTime { get { return expected; } set { expected = value; } }

		private int consistTemplate;
		public int ConsistTemplate { get { return consistTemplate; } set { consistTemplate = value; } }

		private int spawnAttempts;
		public int SpawnAttempts { get { return spawnAttempts; } set { spawnAttempts = value; } }

		/// <summary>
		/// Stores the raw text (null becomes "") and appends the parsed stops to PlatformStops; the
		/// list is not cleared first, so calling this twice adds the stops twice. Stops are dated
		/// from entryPoint_time, so that must be set before the call.
		/// </summary>
		internal void ParsePlatformStop(string rawPlatformData)
		{
			this.RawPlatformDataString = rawPlatformData != null ? rawPlatformData : "";
			ParseRawPlatformData(this.RawPlatformDataString, PlatformStops, this.entryPoint_time, this.simulation);
		}

		public string RawPlatformDataString = "";

		private bool doNotTakeMOOnRenumber;
		public bool DoNotTakeMOOnRenumber { get { return doNotTakeMOOnRenumber; } set { doNotTakeMOOnRenumber = value; } }

		private bool dirChangeRequested;
		public bool DirChangeRequested { get { return dirChangeRequested; } set { dirChangeRequested = value; } }

		private bool altRequested;
		public bool AltRequested { get { return altRequested; } set { altRequested = value; } }

		private bool extraAnnounced;
		public bool ExtraAnnounced { get { return extraAnnounced; } set { extraAnnounced = value; } }

		private string originalEntryPoint;
		public string OriginalEntryPoint { get { return originalEntryPoint; } set { originalEntryPoint = value; } }

		private string entryPoint;
		public string EntryPoint { get { return entryPoint; } set { entryPoint = value; } }

		private DateTime sortingTime;
		public DateTime SortingTime { get { return sortingTime; } set { sortingTime = value; } }

		private DateTime entryPoint_time;
		public DateTime EntryPoint_time { get { return entryPoint_time; } set { entryPoint_time = value; } }

		private string origin;
		public string Origin { get { return origin; } set { origin = value; } }

		private string destination;
		public string Destination { get { return destination; } set { destination = value; } }

		private string start_nx;
		public string Start_NX { get { return start_nx; } set { start_nx = value; } }

		private string end_nx;
		public string End_NX { get { return end_nx; } set { end_nx = value; } }

		private bool monday;
		public bool Monday { get { return monday; } set { monday = value; } }

		private bool tuesday;
		public bool Tuesday { get { return tuesday; } set { tuesday = value; } }

		private bool wednesday;
		public bool Wednesday { get { return wednesday; } set { wednesday = value; } }

		private bool thursday;
		public bool Thursday { get { return thursday; } set { thursday = value; } }

		private bool friday;
		public bool Friday { get { return friday; } set { friday = value; } }

		private bool saturday;
		public bool Saturday { get { return saturday; } set { saturday = value; } }

		private bool sunday;
		public bool Sunday { get { return sunday; } set { sunday = value; } }

		private bool fac;
		public bool FAC { get { return fac; } set { fac = value; } }

		private short speed;
		public short Speed { get { return speed; } set { speed = value; } }

		private string trainType;
		public string Train_Type { get { return trainType; } set { trainType = value; } }

		private string steering_id;
		public string Steering_ID { get { return steering_id; } set { steering_id = value; } }

		private string train_id;
		public string Train_ID { get { return train_id; } set { train_id = value; } }

		private bool isEngineeringTrain;
		public bool IsEngineeringTrain { get { return isEngineeringTrain; } set { isEngineeringTrain = value; } }

		private string headedTowards;
		public string HeadedTowards { get { return headedTowards; } set { headedTowards = value; } }

		private RenviRen.Vehicles.Direction extraOrdinaryDirection;
		/// <summary>
		/// Used only in constructions.
		/// </summary>
		public RenviRen.Vehicles.Direction ExtraOrdinaryDirection { get { return extraOrdinaryDirection; } set { extraOrdinaryDirection = value; } }

		private string[] extraOrdinaryTracks;
		/// <summary>
		/// Used only in constructions.
		/// </summary>
		public string[] ExtraOrdinaryTracks { get { return extraOrdinaryTracks; } set { extraOrdinaryTracks = value; } }

		private string trainInstructions;
		public string TrainInstructions { get { return trainInstructions; } set { trainInstructions = value; } }

		/// <summary>
		/// The setter keeps Delayed in step: any value above zero sets it, zero or below clears it.
		/// Load writes the field directly, so there Delayed comes from the saved flag instead.
		/// </summary>
		private double minutesDelayed = 0;
		public double MinutesDelayed
		{
			get { return minutesDelayed; }
			set
			{
				minutesDelayed = value;
				if (value > 0)
				{
					this.Delayed = true;
				}
				else
				{
					this.Delayed = false;
				}
			}
		}

		/// <summary>
		/// Gives "+" and the rounded minutes, e.g. 12.6 gives "+13"; above 999 a localized
		/// "delayed" text replaces the number, and above 9999 a localized "unknown delayed" text
		/// does.
		/// </summary>
		public string MinutesDelayedAsString(Common.Helpers.LocalizationAgent loc)
		{
			string delayed = "+" + (int)Math.Round(this.minutesDelayed);
			if (this.minutesDelayed > 9999)
			{
				delayed = loc.Get(21099, "unknown delayed");
			}
			else if (this.minutesDelayed > 999)
			{
				delayed = loc.Get(21100, "delayed");
			}
			return delayed;
		}

		private bool couldNotSpawn;
		public bool CouldNotSpawn { get { return couldNotSpawn; } set { couldNotSpawn = value; } }

		/// <summary>
		/// Created on first read of AttemptedTracks, so the field may be null until then; Unload
		/// and Save both allow for that.
		/// </summary>
		private List<Track> attemptedTracks = null;
		public List<Track> AttemptedTracks
		{
			get
			{
				if (this.attemptedTracks == null)
				{
					this.attemptedTracks = new List<Track>();
				}
				return this.attemptedTracks;
			}
		}

		/// <summary>
		/// Players have turned on saying that there is no platform loaded yet. No need to spam repeatedly.
		/// </summary>
		private static bool showingMissingPlatforms = true;
		/// <summary>
		/// Can be null for items built through the copy constructor from an item without stops, and
		/// is the consist's list for items built from a Consist.
		/// </summary>
		private RenviRen.Infrastructure.Platforms.PlatformItemList platformStops;
		public RenviRen.Infrastructure.Platforms.PlatformItemList PlatformStops
		{
			get { return platformStops; }
			set { platformStops = value; }
		}

		private DateTime nextSpawnAttempt;
		public DateTime NextSpawnAttempt
		{
			get {return nextSpawnAttempt;}
			set {nextSpawnAttempt = value;}
		}
		private bool delayAnnounced;
		public bool DelayAnnounced { get { return delayAnnounced; } set { delayAnnounced = value; } }

		private RenviRen.MovementOrders.MovementOrderList orders;
		public RenviRen.MovementOrders.MovementOrderList Orders { get { return orders; } set { orders = value; } }

		private bool authCallInProgress;
		public bool AuthCallInProgress { get { return authCallInProgress; } set { authCallInProgress = value; } }

		private bool authCalledOnce;
		public bool AuthCalledOnce { get { return authCalledOnce; } set { authCalledOnce = value; } }

		private bool authorized;
		public bool Authorized { get { return authorized; } set { authorized = value; } }

		private bool refused;
		public bool Refused { get { return refused; } set { refused = value; } }

		private RenviRen.Prespawning.Path path;
		public RenviRen.Prespawning.Path Path
		{
			get { return path; }
			set { path = value; }
		}

		/// <summary>
		/// -1 by default.
		/// </summary>
		private int pathTemplateID = -1;
		public int PathTemplateID
		{
			get { return pathTemplateID; }
			set { pathTemplateID = value; }
		}

		private RenviRen.Simulation.Sim simulation;

		/// <summary>
		/// The array holds copies of the stored stops, so a train's visits and the platforms let go
		/// at its unload leave the timetable's stops alone.
		/// </summary>
		public RenviRen.Infrastructure.Platforms.PlatformItem[] GetPlatformStops()
		{
			// Each stop goes through the PlatformItem copy constructor, so edits to the returned
			// array leave PlatformStops as it was.
			RenviRen.Infrastructure.Platforms.PlatformItem[] output = this.PlatformStops.ConvertAll(item => new RenviRen.Infrastructure.Platforms.PlatformItem(item)).ToArray();
			foreach (RenviRen.Infrastructure.Platforms.PlatformItem item in output)
			{
				// Every returned stop starts unvisited, whatever the stored stops say.
				item.Visited = false;
			}
			return output;
		}

		/// <summary>
		/// Moves every stop onto the given day, keeping its time of day. For an ArriveDepart stop
		/// arriving 23:50 and departing 00:05, both land on date, the departure is then earlier
		/// than the arrival and is pushed one day on. Stops of type None are left unchanged.
		/// </summary>
		public static void PlatformStopSetDate(DateTime date, RenviRen.Infrastructure.Platforms.PlatformItem[] platformItems)
		{
			for (int i = 0; i < platformItems.Length; ++i)
			{
				RenviRen.Infrastructure.Platforms.PlatformItem item = platformItems[i];

				if (item.StopType == RenviRen.Infrastructure.Platforms.PlatformItem.PlatformStopType.ArriveDepart)
				{
					item.Arrive = date + item.Arrive.TimeOfDay;
					item.Depart = date + item.Depart.TimeOfDay;
					if (item.Depart < item.Arrive)
					{
						item.Depart = item.Depart.AddDays(1.0);
					}
				}
				else if (item.StopType == RenviRen.Infrastructure.Platforms.PlatformItem.PlatformStopType.ArriveOnly)
				{
					item.Arrive = date + item.Arrive.TimeOfDay;
				}
				else if (item.StopType == RenviRen.Infrastructure.Platforms.PlatformItem.PlatformStopType.DepartOnly)
				{
					item.Depart = date + item.Depart.TimeOfDay;
				}
			}
		}

		/// <summary>
		/// Parses comma-separated groups of six fields: station, platform number, track, departure
		/// time, arrival time and a board-time field, e.g. twelve fields make two stops. Each stop
		/// is dated on entryPoint_time's day and added to PlatformStops only if a platform in
		/// simulation.platforms has that station and number; otherwise it is dropped. The list is
		/// then sorted, sanity-checked and sorted again. This runs even for empty input, so
		/// existing stops are still sorted and checked.
		/// </summary>
		public static void ParseRawPlatformData(string rawPlatformData, RenviRen.Infrastructure.Platforms.PlatformItemList PlatformStops, DateTime entryPoint_time, RenviRen.Simulation.Sim simulation)
		{
			if (!string.IsNullOrEmpty(rawPlatformData))
			{
				char[] pSeparator = new Char[] { ',' };
				string[] split = rawPlatformData.Split(pSeparator);
				// A field count that is not a multiple of six, including one from a trailing
				// comma, fails the whole string with IncorrectData before any stop is added.
				if (((split.Length) % 6) != 0)
				{
					throw new TimeTableException("this is not valid: " + rawPlatformData + " at: " + entryPoint_time.ToShortTimeString(), TimeTableException.Type.IncorrectData);
				}
				for (int i = 0; i < split.Length; i += 6)
				{
					string station = split[i].Trim();
					string p = split[i + 1].Trim();
					string track = split[i + 2].Trim();
					string departTime = split[i + 3].Trim();
					string arriveTime = split[i + 4].Trim();
					string sched = split[i + 5].Trim();
					// Board time defaults to 50 and the flag to -1, but the parse below always
					// overwrites board time.
					int boardTime = 50;
					int boardTimeFlag = -1;
					int flagLength = 1;
					// Four or more characters mean the first digit is a flag and the rest is the
					// board time: "1045" gives flag 1 and board time 45, while "45" gives board
					// time 45 and leaves the flag at -1. Int32.Parse throws FormatException on
					// non-digits, which is not turned into a TimeTableException.
					if (sched.Length > 3)
					{
						boardTimeFlag = Int32.Parse(sched.Substring(0, flagLength));
						boardTime = Int32.Parse(sched.Substring(flagLength, sched.Length - flagLength));
					}
					else
					{
						boardTime = Int32.Parse(sched);
					}

					string platformNumber = string.Empty;
					try
					{
						platformNumber = p;
					}
					catch
					{
						throw new TimeTableException("bogus platform number " + station + " " + departTime + " " + arriveTime, TimeTableException.Type.IncorrectData);
					}

					DateTime date = default(DateTime);

					date = entryPoint_time;
					DateTime departure = date;
					DateTime arrival = date;
					// DateTime.MaxValue marks a missing time; "--:--" leaves it in place, and the
					// checks below treat anything below MaxValue as present.
					DateTime departureTime = DateTime.MaxValue;
					DateTime arrivalTime = DateTime.MaxValue;
					if (departTime != TimeTableItem.EMPTY_TIME)
					{
						departureTime = DateTime.Parse(departTime);
					}
					if (arriveTime != TimeTableItem.EMPTY_TIME)
					{
						arrivalTime = DateTime.Parse(arriveTime);
					}

					if (arrivalTime < departureTime && arriveTime != TimeTableItem.EMPTY_TIME && departTime != TimeTableItem.EMPTY_TIME)
					{
						arrival.AddDays(1.0);
					}

					if (departTime != TimeTableItem.EMPTY_TIME)
					{
						// Only the time of day from the parsed text is kept; the date always comes
						// from entryPoint_time.
						departureTime = date.Date + departureTime.TimeOfDay;
					}
					if (arriveTime != TimeTableItem.EMPTY_TIME)
					{
						arrivalTime = arrival.Date + arrivalTime.TimeOfDay;
					}
					bool arrival1 = false;
					// The first platform whose Station and Number both match is used.
					foreach (Platform pItem in simulation.platforms)
					{
						if (pItem.Station == station && pItem.Number == platformNumber)
						{
							arrival1 = true;
							PlatformItem.PlatformStopType pStopType = PlatformItem.PlatformStopType.None;
							if (departureTime < DateTime.MaxValue && arrivalTime < DateTime.MaxValue)
							{
								pStopType = PlatformItem.PlatformStopType.ArriveDepart;
							}
							else if (arrivalTime < DateTime.MaxValue)
							{
								pStopType = PlatformItem.PlatformStopType.DepartOnly;
							}
							else if (departureTime < DateTime.MaxValue)
							{
								pStopType = PlatformItem.PlatformStopType.ArriveOnly;
							}
							PlatformStops.Add(new PlatformItem(pItem, departureTime, arrivalTime, pStopType, boardTime, boardTimeFlag, track));
							break;
						}
					}
					// Unmatched stops are only reported in dev mode. Answering No clears the
					// static flag, which silences the prompt for every item in the process from
					// then on.
					if (!arrival1 && showingMissingPlatforms && simulation.DevMode)
					{
						if (System.Windows.Forms.MessageBox.Show(String.Format("Platform not found for station {0} in raw platform data \r\n\r\n{1}\r\n\r\n Continue showing errors of this type?", station, rawPlatformData), "", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.No)
						{
							showingMissingPlatforms = false;
						}
					}
				}
			}

			// Sorting first puts the latest stop last, which DoSanityCheckOnPlatformStops reads as
			// its reference time.
			TimeTableItem.SortPlatformStops(PlatformStops);
			if (PlatformStops.Count > 0)
			{
				TimeTableItem.DoSanityCheckOnPlatformStops(ref PlatformStops);
			}

			// The check can move stops a day forward, which changes their order, so the list is
			// sorted again.
			TimeTableItem.SortPlatformStops(PlatformStops);

			if (PlatformStops.Count > 0 && simulation.DevMode)
			{
				// In dev mode, warns when the train would enter after its first stop's arrival or
				// departure; missing times are MaxValue and never trigger this.
				if ((entryPoint_time) > PlatformStops[0].Arrive || (entryPoint_time) > PlatformStops[0].Depart)
				{
					System.Windows.Forms.MessageBox.Show("Spawntime " + entryPoint_time.ToLongTimeString() + "is later than first platform time of the train!");
				}
			}
		}

		/// <summary>
		/// Repairs times that wrapped past midnight when every stop was dated on the entry day.
		/// Expects a non-empty list sorted by SortingTime, so the last stop gives the latest time.
		/// </summary>
		private static void DoSanityCheckOnPlatformStops(ref RenviRen.Infrastructure.Platforms.PlatformItemList PlatformStops)
		{
			DateTime maxTime = PlatformStops[PlatformStops.Count - 1].SortingTime;
			foreach (PlatformItem platformStop in PlatformStops)
			{
				// An ArriveDepart stop whose arrival is after its departure, such as 23:55 then
				// 00:02, has its departure moved to the next day.
				if (platformStop.StopType == PlatformItem.PlatformStopType.ArriveDepart && platformStop.Arrive > platformStop.Depart)
				{
					platformStop.Depart = platformStop.Depart.AddDays(1.0);
				}
			}
			if (PlatformStops.Count > 1)
			{
				// Compares each stop with the latest one. If a stop lies more than 12 hours before
				// it, it is taken to be after midnight and moved one day on: with the latest stop
				// at 23:40, a stop at 00:30 the same day is 23 h 10 min earlier and becomes 00:30
				// the next day. TimeSpan.Hours is only the hours part (0 to 23), so a gap of 25
				// hours counts as 1.
				for (int i = PlatformStops.Count - 1; i >= 0; --i)
				{
					PlatformItem platformStop = PlatformStops[i];
					switch (platformStop.StopType)
					{
						case PlatformItem.PlatformStopType.None:
							break;
						case PlatformItem.PlatformStopType.DepartOnly:
							{
								TimeSpan late = maxTime - platformStop.Depart;
								if (late.Hours > 12)
								{
									if (platformStop.Depart < maxTime)
									{
										platformStop.Depart = platformStop.Depart.AddDays(1.0);
									}
								}
								break;
							}
						case PlatformItem.PlatformStopType.ArriveOnly:
							{
								TimeSpan late = maxTime - platformStop.Arrive;
								if (late.Hours > 12)
								{
									if (platformStop.Arrive < maxTime)
									{
										platformStop.Arrive = platformStop.Arrive.AddDays(1.0);
									}
								}
								break;
							}
						case PlatformItem.PlatformStopType.ArriveDepart:
							{
								TimeSpan late = maxTime - platformStop.Arrive;
								if (late.Hours > 12)
								{
									if (platformStop.Arrive < maxTime)
									{
										platformStop.Arrive = platformStop.Arrive.AddDays(1.0);
									}
									if (platformStop.Depart < maxTime)
									{
										platformStop.Depart = platformStop.Depart.AddDays(1.0);
									}
								}
								break;
							}
					}
				}
			}
		}

		/// <summary>
		/// Orders stops by PlatformItem.SortingTime, earliest first.
		/// </summary>
		private static int CompareByArriveDepartTime(RenviRen.Infrastructure.Platforms.PlatformItem a, RenviRen.Infrastructure.Platforms.PlatformItem b)
		{
			return a.SortingTime.CompareTo(b.SortingTime);
		}

		public static void SortPlatformStops(RenviRen.Infrastructure.Platforms.PlatformItemList list)
		{
			list.Sort(TimeTableItem.CompareByArriveDepartTime);
		}

		/// <summary>
		/// Moves a stop's arrival and departure onto ExpectedTime's date by the whole-day
		/// difference, keeping their times of day: an arrival at 08:00 two days before
		/// ExpectedTime's date moves forward two days. A negative difference moves it back.
		/// </summary>
		internal static void ComputeReferenceDate(DateTime ExpectedTime, RenviRen.Infrastructure.Platforms.PlatformItem item)
		{
			if (item.HasArrivalTime)
			{
				TimeSpan span = ExpectedTime.Date - item.Arrive.Date;
				item.Arrive = item.Arrive.AddDays(span.Days);
			}
			if (item.HasDepartureTime)
			{
				TimeSpan span = ExpectedTime.Date - item.Depart.Date;
				item.Depart = item.Depart.AddDays(span.Days);
			}
		}

		internal List<RenviRen.Infrastructure.Platforms.PlatformItem> Stops(string location)
		{
			// Matches on each stop's Platform.Station, so every stop needs a Platform, which
			// Unload clears.
			return this.PlatformStops.FindAll(pItem => pItem.Platform.Station == location);
		}

		/// <summary>
		/// Turns tracks into their descriptions for saving; a null list gives an empty one.
		/// </summary>
		internal List<string> ToStringList(List<Track> tracks)
		{
			List<string> output = new List<string>();

			if (tracks != null)
			{
				foreach (Track track in tracks)
				{
					output.Add(track.Description);
				}
			}

			return output;
		}

		/// <summary>
		/// Reverses ToStringList by resolving each description through the simulation, so
		/// simulation must be set; a null list gives an empty one.
		/// </summary>
		internal List<Track> ToTrackList(List<string> trackStr)
		{
			List<Track> output = new List<Track>();

			if (trackStr != null)
			{
				foreach (string trackStr2 in trackStr)
				{
					output.Add(simulation.TrackByDescription(trackStr2));
				}
			}

			return output;
		}

		/// <summary>
		/// Writes the persisted state into data. A null orders list is saved as empty, while
		/// platformStops must not be null here. path, platformDistance and triggerTime are not
		/// written, so a loaded item draws a new trigger time when it is next read.
		/// </summary>
		internal void Save(ref RenviRen.Serialization.SimLoadSave.TimeTableItemData data)
		{
			data.altRequested = this.altRequested;
			data.attemptedTracks = this.ToStringList(this.attemptedTracks);
			data.consistTemplate = this.consistTemplate;
			data.couldNotSpawn = this.couldNotSpawn;
			data.dbID = this.dbID;
			data.delayAnnounced = this.delayAnnounced;
			data.delayed = this.delayed;
			data.destination = this.destination;
			data.dirChangeRequested = this.dirChangeRequested;
			data.end_nx = this.end_nx;
			data.entryPoint = this.entryPoint;
			data.entryPoint_time = this.entryPoint_time;
			data.sortingTime = this.sortingTime;
			data.expected = this.expected;
			data.extra = this.extra;
			data.extraAnnounced = this.extraAnnounced;
			data.extraOrdinaryDirection = (int)this.extraOrdinaryDirection;
			data.extraOrdinaryTracks = this.extraOrdinaryTracks;
			data.fac = this.fac;
			data.friday = this.friday;
			data.headedTowards = this.headedTowards;
			data.isEngineeringTrain = this.isEngineeringTrain;
			data.minutesDelayed = this.minutesDelayed;
			data.monday = this.monday;
			data.nextSpawnAttempt = this.nextSpawnAttempt;
			data.orders = this.orders != null ? this.orders.AsList : new List<MovementOrder>();
			data.origin = this.origin;
			data.originalEntryPoint = this.originalEntryPoint;
			data.pathTempalteID = this.pathTemplateID;
			data.periodEnd = this.periodEnd;
			data.periodStart = this.periodStart;
			Consist.SavePlatformStops(ref data.platformStops, this.platformStops.ToArray());
			data.RawPlatformDataString = this.RawPlatformDataString;
			data.saturday = this.saturday;
			data.spawnAttempts = this.spawnAttempts;
			data.spawned = this.spawned;
			data.speed = this.speed;
			data.doNotTakeMOOnRenumber = this.doNotTakeMOOnRenumber;
			data.stale = this.stale;
			data.start_nx = this.start_nx;
			data.sunday = this.sunday;
			data.thursday = this.thursday;
			data.steering_id = this.steering_id;
			data.train_id = this.train_id;
			data.trainInstructions = this.trainInstructions;
			data.trainModel = this.trainModel;
			data.trainType = this.trainType;
			data.tuesday = this.tuesday;
			data.wednesday = this.wednesday;
			data.authorized = this.authorized;
			data.authCallinProgress = this.authCallInProgress;
			data.authCallOnce = this.authCalledOnce;
			data.driverType = (int)this.driverType;
			data.refused = this.refused;
			data.DelayLambdaWeekends = this.DelayLambdaWeekends;
			data.DelayLambdaWorkDays = this.DelayLambdaWorkDays;
			data.dependsOnTrain = this.DependsOnTrain;
			data.dependsOnDelay = this.DependsOnDelay;
			data.CrossingWithTrain = this.CrossingWithTrain;
		}

		/// <summary>
		/// Restores what Save wrote. simulation must already be set, as in the Sim constructor,
		/// because attempted tracks and platform stops are resolved through it. orders is always a
		/// non-null list afterwards.
		/// </summary>
		internal void Load(RenviRen.Serialization.SimLoadSave.TimeTableItemData data)
		{
			this.altRequested = data.altRequested;
			this.attemptedTracks = this.ToTrackList(data.attemptedTracks);
			this.consistTemplate = data.consistTemplate;
			this.couldNotSpawn = data.couldNotSpawn;
			this.dbID = data.dbID;
			this.delayAnnounced = data.delayAnnounced;
			this.delayed = data.delayed;
			this.destination = data.destination;
			this.dirChangeRequested = data.dirChangeRequested;
			this.end_nx = data.end_nx;
			this.entryPoint = data.entryPoint;
			this.entryPoint_time = data.entryPoint_time;
			this.sortingTime = data.sortingTime;
			this.expected = data.expected;
			this.extra = data.extra;
			this.extraAnnounced = data.extraAnnounced;
			this.extraOrdinaryDirection = (Vehicles.Direction)data.extraOrdinaryDirection;
			this.extraOrdinaryTracks = data.extraOrdinaryTracks;
			this.fac = data.fac;
			this.friday = data.friday;
			this.headedTowards = data.headedTowards;
			this.isEngineeringTrain = data.isEngineeringTrain;
			this.minutesDelayed = data.minutesDelayed;
			this.monday = data.monday;
			this.nextSpawnAttempt = data.nextSpawnAttempt;
			this.orders = new MovementOrderList(data.orders);
			this.origin = data.origin;
			this.originalEntryPoint = data.originalEntryPoint;
			this.pathTemplateID = data.pathTempalteID;
			this.periodEnd = data.periodEnd;
			this.periodStart = data.periodStart;
			Consist.LoadPlatformStops(data.platformStops, ref this.platformStops, simulation);
			this.RawPlatformDataString = data.RawPlatformDataString;
			this.saturday = data.saturday;
			this.spawnAttempts = data.spawnAttempts;
			this.spawned = data.spawned;
			this.speed = data.speed;
			this.doNotTakeMOOnRenumber = data.doNotTakeMOOnRenumber;
			this.stale = data.stale;
			this.start_nx = data.start_nx;
			this.sunday = data.sunday;
			this.thursday = data.thursday;
			this.steering_id = data.steering_id;
			this.train_id = data.train_id;
			this.trainInstructions = data.trainInstructions;
			this.trainModel = data.trainModel;
			this.trainType = data.trainType;
			this.tuesday = data.tuesday;
			this.wednesday = data.wednesday;
			this.authorized = data.authorized;
			this.authCalledOnce = data.authCallOnce;
			this.authCallInProgress = data.authCallinProgress;
			this.driverType = (Driver.Type)data.driverType;
			this.refused = data.refused;
			this.DelayLambdaWeekends = data.DelayLambdaWeekends;
			this.DelayLambdaWorkDays = data.DelayLambdaWorkDays;
			this.DependsOnTrain = data.dependsOnTrain;
			this.DependsOnDelay = data.dependsOnDelay;
			this.CrossingWithTrain = data.CrossingWithTrain;
		}

		private int dependsOnDelay;
		public int DependsOnDelay
		{
			get
			{
				return dependsOnDelay;
			}
			set
			{
				dependsOnDelay = value;
			}
		}

		private int dependsOnTrain;
		public int DependsOnTrain
		{
			get
			{
				return dependsOnTrain;
			}
			set
			{
				dependsOnTrain = value;
			}
		}

		private string crossingWithTrain;
		public string CrossingWithTrain
		{
			get { return crossingWithTrain; }
			set { crossingWithTrain = value; }
		}
	}
}
