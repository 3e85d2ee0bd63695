using System;
using System.Collections.Generic;
using System.Text;
using Common.Helpers;
using Common.svgops;
using Common.svgops.Elements;
using Math = System.Math;
using RenviRen.TimeTable;
using OnSpawn = RenviRen.TimeTable.OnSpawn;
using RenviRen.Infrastructure;
using RenviRen.Simulation;
using RenviRen.Vehicles;
using RenviRen.Infrastructure.Platforms;

namespace RenviRen.GamePlay.DispatcherSystem
{
	using Direction = RenviRen.Vehicles.Direction;

	/// <summary>
	/// Collects the trains due at its Locations within the history/future window and splits them
	/// into a left and a right panel; rebuilt from scratch on every simulation event it listens to.
	/// </summary>
	public class DispatcherScreen
	{
		public List<Item> LeftPanel { get; set; }
		public List<Item> RightPanel { get; set; }
		public Sim simulation { get; set; }

		public DateTime Time
		{
			get
			{
				if (simulation != null && simulation.timer != null)
				{
					return simulation.timer.Now;
				}

				// With no simulation or timer the clock reads as DateTime.MinValue instead of
				// throwing.
				return DateTime.MinValue;
			}
		}
		
		/// <summary>
		/// Screen ID
		/// </summary>
		public int ScreenID { get; set; }

		/// <summary>
		/// Minutes to look into the future of timetable
		/// </summary>
		public int FutureTrainsTime { get; set; }

		/// <summary>
		/// Minutes to look into the past of timetable
		/// </summary>
		public int HistoryTrainsTime { get; set; }

		/// <summary>
		/// Description to this screen. Useful is there are 
		/// several screens pointing to same station list.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// These locations define the screen.
		/// </summary>
		public List<Location> Locations { get; set; }

		public DispatcherScreen(Sim simulation, int screenId, int futureTrainsTime, int historyTrainsTime, string description, List<Location> locations)
		{
			this.simulation = simulation;
			ScreenID = screenId;
			FutureTrainsTime = futureTrainsTime;
			HistoryTrainsTime = historyTrainsTime;
			Description = description;
			// The locations are copied, so later changes to the caller's list do not change this
			// screen.
			Locations = new List<Location>(locations);
			RightPanel = new List<Item>();
			LeftPanel = new List<Item>();

			// Register the handler for each individual consist
			simulation.timer.onNewMinute += new Common.Helpers.OnNewMinute(timer_onNewMinute);
			simulation.consistList.onMovementOrdersChange += new OnMovementOrdersChange(consistList_onMovementOrdersChange);
			simulation.OnDeSpawn += new OnDespawn(simulation_OnDeSpawn);
			simulation.schedule.OnSpawn += new OnSpawn(schedule_OnSpawn);
		}

		/// <summary>
		/// Disconnect handler subscriptions from the simulation
		/// </summary>
		public void Disconnect()
		{
			// Each removal must match a subscription made in the constructor; without Disconnect
			// the simulation keeps this screen alive and keeps recomputing it.
			simulation.timer.onNewMinute -= new Common.Helpers.OnNewMinute(timer_onNewMinute);
			simulation.consistList.onMovementOrdersChange -= new OnMovementOrdersChange(consistList_onMovementOrdersChange);
			simulation.OnDeSpawn -= new OnDespawn(simulation_OnDeSpawn);
			simulation.schedule.OnSpawn -= new OnSpawn(schedule_OnSpawn);
		}
		#region Abbr
		/// <summary>
		/// Built once on first use; later changes to Locations do not show here.
		/// </summary>
		private string abbrs = null; // statin abbreviations on a single line
		private string Abbrs
		{
			get
			{
				if (abbrs == null)
				{
					StringBuilder sb = new StringBuilder();
					foreach (Location location in Locations)
					{
						sb.Append(location.ShortName);
						// Three spaces separate each short name, so the wrap helper can break
						// between names.
						sb.Append("   ");
					}
					abbrs = sb.ToString();				
				}

				return abbrs;
			}
		}

		/// <summary>
		/// Gives at most two lines: when the wrap yields three or more lines, both outputs are
		/// blanked rather than truncated.
		/// </summary>
		internal void Abbreviations(ref string line0, ref string line1, int wrapLimit)
		{
			string wrapped = StringHelper.Wrap(Abbrs, wrapLimit);
			string[] lines = wrapped.Split(new string[]{"\r\n"}, StringSplitOptions.RemoveEmptyEntries);
			if (lines.Length == 2)
			{
				line0 = lines[0];
				line1 = lines[1];
			}
			else if (lines.Length == 1)
			{
				line0 = lines[0];
				line1 = "";
			}
			else
			{
				line0 = "";
				line1 = "";
			}
		}
		#endregion Abbr
		#region Event Handling
		public delegate void OnUpdate(DispatcherScreen sender);
		public event OnUpdate onUpdate;

		void timer_onNewMinute(object sender)
		{
			Update();
		}

		void simulation_OnDeSpawn(Consist consist)
		{
			Update();
		}

		void consistList_onMovementOrdersChange(Consist train)
		{
			Update();
		}

		void schedule_OnSpawn(Consist spawned, DateTime time)
		{
			Update();
		}

		/// <summary>
		/// Every event does a full rebuild, so listeners always see both panels complete and
		/// sorted.
		/// </summary>
		private void Update()
		{
			if (simulation != null && simulation.consistList != null)
			{
				RecomputeData();
				if (onUpdate != null) onUpdate(this);				
			}
		}
		#endregion Event Handling
	
		public void Init()
		{
			Update();
		}

		#region RecomputeData
		[Serializable]
		public struct Item
		{
			public string trainID;
			public string location;
			public DateTime arrive;
			public DateTime depart;
			public int delay;
			public string delayLocation;
			public bool strikeThrough;

			public Item(string trainID, string location, DateTime arrive, DateTime depart, int delay, string delayLocation, bool strikeThrough)
			{
				this.trainID = trainID;
				this.location = location ?? "";
				this.arrive = arrive;
				this.depart = depart;
				this.delay = delay;
				this.delayLocation = delayLocation ?? "";
				this.strikeThrough = strikeThrough;
			}

			/// <summary>
			/// Arrival is used when known, otherwise departure, so trains that originate here sort
			/// by departure time.
			/// </summary>
			public DateTime SortingTime
			{
				get
				{
					if (arrive < DateTime.MaxValue)
						return arrive;
					
					return depart;
				}
			}

			/// <summary>
			/// For testing only. Do not call from any main loop.
			/// </summary>
			/// <returns></returns>
			public override string ToString()
			{
				return trainID + " " +
					   location + " " +
					   SortingTime.ToString("HH:mm") +
					   " " +
					   delay.ToString() + " " +
					   delayLocation;
			}
			/// <summary>
			/// The item as it should appear on the screen
			/// </summary>
			public string Text
			{
				get
				{
					if (trainID == null)
						return "*** error Train ID ***";

					if (location == null)
						return "*** error Location ***";

					// Fixed-width columns keep the rows aligned on the template: id, station,
					// arrival, marker, departure, delay, delay station.
					return String.Format("{0,-7}{1,-7}{2,-5}{3,-1}{4,-6}{5,-3} {6,-1}",
						trainID.PadLeft(6, ' '), // can actually be a * so don't allow escape
						location.PadLeft(3, ' '),
						FormatArrive(arrive),
						FormatDash(), // originate/terminate/outline
						FormatDepart(depart),
						DelayString().PadLeft(3, ' '),
						DelayLocationString().PadLeft(3, ' '));
				}
			}

			/// <summary>
			/// "+" marks a passing train (arrival equals departure), " " an originating or
			/// terminating train, and "-" a normal stop or a struck-through one.
			/// </summary>
			private string FormatDash()
			{
				string dash = "-";
				if (arrive == depart)
				{
					dash = "+";
				}
				else if (strikeThrough)
				{
					dash = "-";
				}
				else if ((arrive == DateTime.MaxValue) ||
					     (depart == DateTime.MaxValue))
				{
					dash = " ";
				}

				return dash;
			}

			private string DelayLocationString()
			{
				string delayAt = "";
				if (delay != 0)
				{
					delayAt = delayLocation;
				}

				return delayAt;
			}

			private string FormatArrive(DateTime time)
			{
				string str = new string(' ', 5);

				// A pass shows only its departure time, so the arrival column stays blank.
				if (arrive != depart)
				{
					if (time != DateTime.MaxValue)
					{
						str = time.ToString("HH:mm");
					}
				}

				return str;
			}

			private string FormatDepart(DateTime time)
			{
				string str = new string(' ', 5);

				if (time != DateTime.MaxValue)
				{
					str = time.ToString("HH:mm");
					return str;
				}
				
				return str;
			}	
	
			private string DelayString()
			{
				string str = "";
				if (delay > 0) // late
				{
					// Three digits fit the column: a delay of 45 shows "+45", while 1000 to 9998
					// shows "N" and 9999 or more shows "S". Exactly 999 falls into the "N" branch.
					if (delay < 999)
					{
						str = "+" + delay.ToString();
					}
					else if (delay < 9999) // 1000-9999
					{
						str = "N";
					}
					else // 10000+
					{
						str = "S";
					}
				}
				else if (delay < 0) // early
				{
					int tmp = Math.Abs(delay);
					str = "-" + tmp.ToString();
				}

				return str;
			}
		}

		[Serializable]
		public struct Location
		{
			public string Station;
			public string ShortName;

			public Location(string Station, string ShortName)
			{
				this.Station = Station;
				this.ShortName = ShortName;
			}

			public override string ToString()
			{
				return Station + " (" + ShortName + ")";
			}
		}

		private void Clear()
		{
			LeftPanel.Clear();
			RightPanel.Clear();
		}

		private Direction SpawnDirection(TimeTableItem t)
		{
			Direction vehicleDirection = Direction.Left;

			Track track = simulation.TrackByDescription(t.EntryPoint);
			if(track != null)
			{
				vehicleDirection = Consist.Sig2Veh(track.SpawnDirection);
			}

			return vehicleDirection;
		}

		/// <summary>
		/// Decides whether a running train appears and builds its row; item is default(Item)
		/// whenever the result is false.
		/// </summary>
		private bool MeetsCriteria(Consist train, out Item item)
		{
			bool meets = true;
			bool strikeThrough = false;
	

			PlatformItem stop = null;

			// syncup stops
			if (train.PlatformStopsActual.Count != train.PlatformStops.Count)
				train.SyncPlatformStops();

			if (PlatformStopFound(train, ref stop))
			{

				// Check time
				if (!WithinTimeWindow(stop.SortingTime))
				{
					// time window is the original constraint we looked for,
					// however, if the train is delayed and still en-route,
					// we can let it show up on the screen past the time window

					if (!train.PlatformStopsActual.Last.Visited && train.HasDriver)
					{ // so allow the train to appear on thIe screen past the time window
						meets = true;
					}
					else
					{
						meets = false;
					}
				}

				// Check location : Station name
				if (meets)
				{
					if (!StationMatches(stop.Platform.Station))
					{
						meets = false;
					}
				}

				// if not visible at this point, see if its last stop on this screen
				// is between the time window. if so, bring it back on the screen
				if (!meets && FindLastVisitedStopInScreen(train, ref stop)
						   && WithinTimeWindow(stop.SortingTime))
				{
					meets = true;
				}


				// determine if the train is in between outline or originate/terminate
				if (stop.StopType == PlatformItem.PlatformStopType.DepartOnly &&
					train.OriginalSpawnTrack != null)
				{
					// The train spawned on this screen
					strikeThrough = true;
				}
			}
			else
			{
				meets = false;
			}

			// Validity for display
			if (!IsDisplayable(train.ID))
			{
				// id needs to be all digits
				meets = false;
			}


			// Compile
			if (meets)
			{               
                
				// On first display the delay location is set to the first unvisited timetable
				// stop, which writes to the train itself. With no such stop the train is dropped.
				if (train.CurrentDelayLocation == null)
				{
					PlatformItem firstStop = train.FindFirstUnvisitedTimeTableStop();
					if (firstStop != null)
					{

						train.CurrentDelayLocation = firstStop.Platform.Abbr;
						item = new Item(train.ID,
										ShortName(stop.Platform.Station),
										stop.Arrive,
										stop.Depart, 
										train.CurrentDelay,
										train.CurrentDelayLocation,
										strikeThrough);
					}
					else
					{
						item = new Item();
						meets = false;
					}
				}
				else
				{
					item = new Item(train.ID,
									ShortName(stop.Platform.Station),
									stop.Arrive,
									stop.Depart,
									train.CurrentDelay,
									train.CurrentDelayLocation,
									strikeThrough);
				}
			}
			else
			{
				item = new Item();
			}

			return meets;
		}

		private bool FindLastVisitedStopInScreen(Consist train, ref PlatformItem stop)
		{

			bool found = false;

			// now find the latest stop on this screen
			DateTime bestTime = DateTime.MinValue;
			foreach (Location dispLoc in Locations)
			{
				foreach (PlatformItem p in train.PlatformStops)
				{
					if (p.Platform.Abbr == dispLoc.ShortName &&
						p.SortingTime > bestTime)
					{
						stop = p;
						bestTime = p.SortingTime;
						found = true;
					}
				}
			}

			return found;
		}

		private string GetShortNameLocation(string location)
		{
			string shortname = "???";			
			if (simulation.HasStationAbbr(location))
				shortname = simulation.GetStationAbbr(location);

			return shortname;
		}

		/// <summary>
		/// Decides whether a timetable entry that has not spawned yet appears. Only its first stop
		/// at one of these stations is considered.
		/// </summary>
		private bool MeetsCriteria(TimeTableItem t, out Item item)
		{
			bool meets = true;
			bool strikeThrough = false;

			PlatformItem stop = null;
			if (PlatformStopFound(t, ref stop))
			{
				// Check time
				if (!WithinTimeWindow(stop.SortingTime))
				{
					meets = false;
				}

				// Check location : Station name
				if (meets)
				{
					if (!StationMatches(stop.Platform.Station))
					{
						meets = false;
					}
				}

				// determine if the train is in between outline or originate/terminate
				if (stop.StopType == PlatformItem.PlatformStopType.DepartOnly &&
					simulation.TrackByDescription(t.EntryPoint) != null)
				{
					// The train is yet to spawn on this screen
					strikeThrough = true;
				}
			}
			else
			{
				meets = false;
			}
			
			// Validity for display
			if (!IsDisplayable(t.Train_ID))
			{
				// id needs to be all digits
				meets = false;
			}

			// Compile
			if (meets)
			{
				Track track = simulation.TrackByDescription(t.EntryPoint);
				string delayLocation = "";

				// More than 15 minutes before entry, the row shows the planned stop with no delay.
				if (t.EntryPoint_time > simulation.timer.Now.AddMinutes(15.0))
				{
					// represent the first stop.
					// no delay displayed since train hasn't spawned yet
					item = new Item(t.Train_ID,
									ShortName(stop.Platform.Station),
									stop.Arrive,
									stop.Depart,
                                    0,
                                    "",
									strikeThrough);
				}
				else
				{
					// only display the track where a course was modified (MinutesDelayed>0), if its on this screen
					if (t.MinutesDelayed > 0 && track != null)
					{
						delayLocation = track.TimeTableAbbr;
					}

					bool expertMode = (bool)simulation.Settings["TNVEXPERT"];
					// Unless expert mode is on, when the entry track belongs to this screen the
					// row shows the entry point and entry time as a departure, with no arrival.
					if (track != null && LocationMatches(track.TimeTableAbbr) && !expertMode)
					{
						// FR and PG times and delays. for a train that's NOT about to spawn
						item = new Item(t.Train_ID, 
										track.TimeTableAbbr, 
										DateTime.MaxValue, 
										t.EntryPoint_time, 
										(int)t.MinutesDelayed,
										delayLocation,
										strikeThrough);
					}
                    else
                    {
                       item = new Item(t.Train_ID,
                                        ShortName(stop.Platform.Station),
                                        stop.Arrive,
                                        stop.Depart,
                                        (int)t.MinutesDelayed,
                                        delayLocation,
                                        strikeThrough);
                    }
                    
				}
			}
			else
			{
				item = new Item();
			}

			return meets;
		}

		private string ShortName(string longName)
		{
			// Stations not in Locations show as "???".
			string abbr = "???";
			foreach (Location location in Locations)
			{
				if (location.Station == longName)
				{
					abbr = location.ShortName;
					break;
				}
			}
		
			return abbr;
		}

		/// <summary>
		/// Only ids of one to six digits are shown; the expert even/odd split relies on this to
		/// parse them.
		/// </summary>
		private bool IsDisplayable(string id)
		{
			bool valid = true;
			if (String.IsNullOrEmpty(id))
			{
				valid = false;
			}
			else
			{
				if (id.Length > 6 || !id.IsNumeric())
				{
					valid = false;
				}
			}

			return valid;
		}

		/// <summary>
		/// Priority runs low to high: the first unvisited timetable stop, then the earliest
		/// unvisited stop here, then a visited stop at the train's current platform, then the
		/// train's last stop.
		/// </summary>
		private bool PlatformStopFound(Consist train, ref PlatformItem stop)
		{
			// Select the first unvisited stop of the train on this screen
			stop = train.FindFirstUnvisitedTimeTableStop();
			
			DateTime latestTimeSoFar = DateTime.MaxValue;
			foreach (Location dispLoc in Locations)
			{
				foreach (PlatformItem p in train.PlatformStops)
				{
					if (p.Platform.Station == dispLoc.Station &&
						p.SortingTime < latestTimeSoFar &&
						!p.Visited)
					{
						latestTimeSoFar = p.SortingTime;
						stop = p;
					}
					
				}
			}			

			foreach (PlatformItem p in train.PlatformStops)
			{
				if (train.On.Last.HasPlatform) 
				if (p.Visited && train.On.Last.Platform.Station == p.Platform.Station)
				{
					stop = p;
					break;
				}
			}		

			// Hack fix because race conditions when spawning do not allow
			// for the currentTrack to be updated quickly enough.
			// Use the last platformstop from the viable platformStops.
			
			if (stop == null && train.PlatformStops.Count > 0)
			{
				// The fallback is dropped when the train has been standing at that timetable
				// platform for longer than the history window.
				stop = train.PlatformStops[train.PlatformStops.Count - 1];
				
				// if the train has stayed at its last timetable platform beyond
				// the history time, its last platform should not be displayed on this screen
				if (train.On.Last.HasPlatform)
					if (train.On.Last.Platform.IsTimeTableStop &&
						train.On.Last.Platform == stop.Platform)
						     if ((train.On.Last.OccupationInSeconds * 60.0) > Math.Abs(HistoryTrainsTime))
							       stop = null;
			}

			return stop != null;
		}

		private bool PlatformStopFound(TimeTableItem t, ref PlatformItem stop)
		{
			bool foundStop = false;
			foreach (PlatformItem p in t.PlatformStops)
			{
				if (StationMatches(p.Platform.Station))
				{
					foundStop = true;
					stop = p;
					break;
				}
			}

			return foundStop;
		}

		private bool StationMatches(string station)
		{
			bool match = false;
			foreach (Location location in Locations)
			{
				if (location.Station == station)
				{
					match = true;
					break;
				}
			}

			return match;
		}

		private bool LocationMatches(string stationabbrev)
		{
			bool match = false;
			foreach (Location location in Locations)
			{
				if (location.ShortName == stationabbrev)
				{
					match = true;
					break;
				}
			}

			return match;
		}

		private bool WithinTimeWindow(DateTime dateTime)
		{
			bool within = true;

			// The sign of HistoryTrainsTime is ignored. With a 30-minute window at 12:00, anything
			// before 11:30 is too old.
			if (dateTime < simulation.timer.Now.Subtract(new TimeSpan(0, Math.Abs(HistoryTrainsTime), 0)))
			{
				// Too far in the past
				within = false;
			}
			if (dateTime > simulation.timer.Now.Add(new TimeSpan(0, FutureTrainsTime, 0)))
			{
				// Too far in the future
				within = false;
			}

			return within;
		}

		private void Insert(Direction direction, Item item)
		{
			// The swap setting sends every train to the left panel in expert mode and to the right
			// panel otherwise.
			bool ignoreSwapSetting = (bool)simulation.Settings["DISPATCHERSCREENSWAPEXPERT"];

			if ((bool)simulation.Settings["DISPATCHERSCREENEXPERT"])
			{
				// Always put in correct window as per even or odd
				if (Is.Even(Convert.ToInt32(item.trainID)) && !ignoreSwapSetting)
				{
					RightPanel.Add(item);
				}
				else
				{
					LeftPanel.Add(item);
				}
			}
			else
			{
				// Put in correct window as per spawn direction
				if (direction == Direction.Left && !ignoreSwapSetting)
				{
					LeftPanel.Add(item);
				}
				else
				{
					RightPanel.Add(item);
				}
			}
		}

		private void RecomputeCurrentTrains()
		{
			Item item;
			// Iterates over a snapshot so that event handlers changing the list cannot break the
			// loop.
			foreach (Consist train in simulation.consistList.ToArray())
			{
				if (MeetsCriteria(train, out item))
				{
					Insert(train.CurrentDirection, item);
				}
			}
		}

		private void RecomputeUpcomingTrains()
		{
			List<TimeTableItem> trains = simulation.schedule.GetUnspawned(FutureTrainsTime);
			Item item;
			foreach (TimeTableItem t in trains)
			{
				if (MeetsCriteria(t, out item))
				{
					Insert(SpawnDirection(t), item);
				}
			}
		}

		private void SortTrains()
		{
			LeftPanel.Sort(CompareByArriveDepartTime);
			RightPanel.Sort(CompareByArriveDepartTime);
		}

		private static int CompareByArriveDepartTime(Item a, Item b)
		{
			return a.SortingTime.CompareTo(b.SortingTime);
		}

		/// <summary>
		/// Recompute the data for the screen.
		/// </summary>
		public void RecomputeData()
		{
			// The order matters: clear first, add running trains and then upcoming ones, and sort
			// last, so both sources are interleaved by time.
			Clear();
			RecomputeCurrentTrains();
			RecomputeUpcomingTrains();
			SortTrains();
		}
		#endregion RecomputeData
	}
}
