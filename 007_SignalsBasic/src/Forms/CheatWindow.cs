/*
 * Drives a floating tool window with two owner-drawn train lists: upcoming timetable entries not
 * yet spawned (listView1) and consists currently on the tracks (listView2). The constructor
 * subscribes to simulation, schedule and timer events; most of them only set UpdateRequired, which
 * timer_onTimeChange turns into a throttled FillCurrentTrains, while spawns and a 30-second
 * sim-time tick rebuild the lists directly. Both fills push their rows to the multiplayer layer as
 * well. Only one list holds a selection at a time, and the shared context menu reads the focused
 * list and its selection. Disconnect must run before the window is discarded so the simulation
 * stops calling back into it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Common.Helpers;
using Common.Multiplayer;
using Common.Widgets;
using Compositing;
using RenviRen.Drivers;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Platforms;
using RenviRen.Simulation;
using RenviRen.TimeTable;
using RenviRen.Vehicles;
using Signals_Basic.Properties;


namespace Signals_Basic.Forms {
	public partial class CheatWindow : Form {

		/// <summary>
		/// Delays in minutes: above SMALL and below LARGE colour a row yellow, LARGE or more
		/// colours it red. LARGE is also passed to schedule.GetUnspawned when the upcoming list is
		/// built.
		/// </summary>
		private const int LARGE_DELAY_THRESHOLD = 30;
		private const int SMALL_DELAY_THRESHOLD = 10;
		/// <summary>
		/// Seconds that must pass between two column relayouts while the window is being resized.
		/// </summary>
		private const double MIN_TIME_BETWEEN_DRAWS = 1.0;
		/// <summary>
		/// Station name that a stop's platform must match for the Arriving and Departing groups.
		/// </summary>
		private const string PRIMARY_STATION = "------";

		/// <summary>
		/// Background used on the blinking phase for a train due to leave its platform within the
		/// next minute.
		/// </summary>
		private static Color PREDEPART_COLOR = Color.FromArgb(180, 253, 127);

		/// <summary>
		/// Toggled by their menu items, and each toggle triggers FillCurrentTrains.
		/// </summary>
		private bool showImportantTrains = false;
		private bool showTrainsInOutsideTracks = true;
		/// <summary>
		/// Control that held focus when a splitter drag began; handed back focus on mouse up.
		/// </summary>
		private Control focused;
		private GroupingTypes GroupType = GroupingTypes.None;
		private Schedule schedule;
		private Sim simulation;
		private SimTimer timer;
		/// <summary>
		/// Sim time after which timer_OnTick next rebuilds the upcoming list.
		/// </summary>
		private DateTime updateTarget;
		/// <summary>
		/// Together with bypassedDraws, throttles ConfigureListViews during a resize; MinValue
		/// means the next resize is never held back.
		/// </summary>
		private DateTime lastDrawTime = DateTime.MinValue;
		private readonly Image CAT_IMAGE;
		private readonly Image DOT_UNSTAFFED;
		private readonly Image DOT_ENGINEERING;
		private readonly Image DOT_IMMOVABLE;
		private readonly Image DOT_NORMAL;
		private readonly Image DOT_SHUNT;
		/// <summary>
		/// When false, consists without a driver are left out of the current list.
		/// </summary>
		private bool showUnstaffedTrains = false;
		private int bypassedDraws = 0;

		/// <summary>
		/// Row index per upcoming item, cached because DrawSubItem runs for every cell; cleared by
		/// FillTrains whenever the rows are rebuilt.
		/// </summary>
		private Dictionary<ListViewItem, int> listView1Indices;

		public LocalizationAgent Loc => simulation.Loc;
		private readonly Main parent;

		/// <summary>
		/// Each value doubles as the localisation id of its group caption, passed to Loc.Get as a
		/// uint.
		/// </summary>
		private enum GroupingTypePlatform {
			Arriving = 100102,
			Departing = 100103,
			Other = 100104,
		}

		private enum GroupingTypes {
			None = 0,
			/// <summary>
			/// TrainType
			/// </summary>
			Type = 1,
			/// <summary>
			/// HeadedTowards
			/// </summary>
			Destination = 2,
			/// <summary>
			/// UILocation
			/// </summary>
			Location = 3,
			/// <summary>
			/// <--- or --->
			/// </summary>
			Direction = 4,
			/// <summary>
			/// Arriving, Departing, Other
			/// </summary>
			PlatformTimes = 5,
		}

		/// <summary>
		/// Set by simulation events and cleared at the end of FillCurrentTrains; timer_onTimeChange
		/// only refills while it is set.
		/// </summary>
		public bool UpdateRequired { get => updateRequired; set => updateRequired = value; }

		private bool updateRequired = false;

		/// <summary>
		/// Stays attached to listView2 except during a rebuild; ColumnClick changes its column and
		/// order.
		/// </summary>
		private SmartListViewSorter columnSorter;
		/// <summary>
		/// Flipped on every blink tick; listView2_DrawSubItem only uses PREDEPART_COLOR while it is
		/// true.
		/// </summary>
		private bool blink = false;

		private Timer blinkTimer;

		/// <summary>
		/// InitializeComponent has to run first so the splitter exists before its saved distance is
		/// restored. Saved location, size and splitter are applied only when each passes Is.Valid.
		/// Images, schedule and timer are taken from the simulation before the event subscriptions
		/// and the first two fills, since the fills and draw handlers read them.
		/// </summary>
		public CheatWindow(Sim simulation, Main parent) {
			InitializeComponent();
			this.parent = parent;
			if (Settings.Default.RememberWorkspace) {
				if (Is.Valid(Settings.Default.UpcomingTrainsLocation))
					Location = Settings.Default.UpcomingTrainsLocation;

				if (Is.Valid(Settings.Default.UpcomingTrainsSize))
					Size = Settings.Default.UpcomingTrainsSize;

				if (Is.Valid(Settings.Default.UpcomingTrainsSplitter))
					this.splitContainer2.SplitterDistance = Settings.Default.UpcomingTrainsSplitter;
			}
			this.listView1Indices = new Dictionary<ListViewItem, int>();
			// Hidden here; trainsContextMenu_Opening shows it only on a certified server.
			this.spawnNowToolStripMenuItem.Visible = false;

			this.simulation = simulation;
			this.CAT_IMAGE = (Image)simulation.rmSystem.GetObject(@"catenary");
			this.DOT_UNSTAFFED = new Bitmap(Resources.dot_grey);
			this.DOT_ENGINEERING = new Bitmap(Resources.dot_orange);
			this.DOT_IMMOVABLE = new Bitmap(Resources.dot_red);
			this.DOT_NORMAL = new Bitmap(Resources.dot_green);
			this.DOT_SHUNT = new Bitmap(Resources.dot_purple);
			this.schedule = simulation.schedule;
			// Starting at the current sim time makes the first timer tick after time moves on
			// rebuild the upcoming list.
			updateTarget = simulation.timer.Now;
			if (this.schedule != null) {
				this.schedule.OnSpawn += schedule_OnSpawn;
			}
			simulation.consistList.onCoupleUncouple += new UICoupleUncouple(consistList_onCoupleUncouple);
			simulation.OnDeSpawn += new OnDespawn(simulation_OnDeSpawn);
			simulation.onConsistSpeedChange += simulation_onConsistSpeedChange;
			simulation.consistList.onConsistDriverChange += new OnConsistDriverChange(consistList_onConsistDriverChange);
			this.timer = simulation.timer;
			this.timer.OnTick += new SimTimerTick(timer_OnTick);
			this.timer.onTimeChange += timer_onTimeChange;
			this.splitContainer2.ControlBorders = SuperSplitter.Borders.bottom;
			splitContainer2.MouseDown += splitContainer_MouseDown;
			splitContainer2.MouseUp += splitContainer_MouseUp;
			simulation.trackOccupationChanged += new TrackOccupationChanged(simulation_trackOccupationChanged);
			columnSorter = new SmartListViewSorter();
			FillTrains();
			FillCurrentTrains();
			trainInfoLabel.Enabled = true;
			trainInfoLabel.Visible = true;
			trainInfoLabel.Text = "";

			// A WinForms timer, so the blink ticks run on the UI thread and may invalidate the
			// list directly.
			blinkTimer = new Timer();
			blinkTimer.Interval = 800;
			blinkTimer.Tick += blinkTimer_Tick;
			blinkTimer.Start();
		}

		/// <summary>
		/// Repaints listView2 only when some consist sees a stop signal, has its TimeOut behind it
		/// and is near its station departure time, so an idle list is not redrawn every 800 ms. The
		/// blink phase is flipped on every tick regardless.
		/// </summary>
		private void blinkTimer_Tick(object sender, EventArgs e) {
			bool isFlicker = false;
			foreach(ListViewItem item in listView2.Items) {
				Consist c = item.Tag as Consist;
				if (c != null &&
					c.ISeeASignalShowingStop &&
					c.TimeOut < simulation.timer.Now)
				{
					// Example: departure at 10:00:30 with now 10:00:00 gives 0.5 minutes, inside
					// the first window; departure at 09:59:00 gives -1, inside the second.
					TimeSpan departing = (c.StationDepartTime - simulation.timer.Now);
					if (departing.TotalMinutes >= 0 && departing.TotalMinutes <= 1) {
						isFlicker = true;
						break;
					}

					if (departing.TotalMinutes > -2 && departing.TotalMinutes < 0) {
						isFlicker = true;
						break;
					}
				}
			}
			if (isFlicker) {
				listView2.Invalidate();
			}
			blink = !blink;
		}

		/// <summary>
		/// Clears the tags and rows of both lists, detaches the handlers added in the constructor
		/// and drops the schedule and simulation references.
		/// </summary>
		public void Disconnect() {
			if (schedule != null) {
				schedule.OnSpawn -= new OnSpawn(schedule_OnSpawn);
			}
			foreach (ListViewItem item in listView1.Items) {
				item.Tag = null;
			}
			foreach (ListViewItem item in listView2.Items) {
				item.Tag = null;
			}
			listView1.Items.Clear();
			listView2.Items.Clear();
			simulation.consistList.onCoupleUncouple -= new UICoupleUncouple(consistList_onCoupleUncouple);
			simulation.OnDeSpawn -= new OnDespawn(simulation_OnDeSpawn);
			simulation.onConsistSpeedChange -= simulation_onConsistSpeedChange;
			timer.OnTick -= new SimTimerTick(timer_OnTick);
			timer.onTimeChange -= timer_onTimeChange;
			this.splitContainer2.MouseDown -= this.splitContainer_MouseDown;
			this.splitContainer2.MouseUp -= this.splitContainer_MouseUp;
			simulation.trackOccupationChanged -= new TrackOccupationChanged(simulation_trackOccupationChanged);
			this.schedule = null;
			this.simulation = null;
		}

		private DateTime TimeLastFilled;
		/// <summary>
		/// Runs only when something marked the list stale and more than 4 wall-clock seconds passed
		/// since the last fill; TimeLastFilled starts at MinValue, so the first such change always
		/// refills.
		/// </summary>
		private void timer_onTimeChange(object sender, TimeChangeEventArgs e) {
			var wallClockFromLastFill = DateTime.Now - TimeLastFilled;
			if (UpdateRequired && wallClockFromLastFill.TotalSeconds > 4) {
				FillCurrentTrains();
			}
		}

		/// <summary>
		/// Each image is disposed in its own try so a failure on one still lets the remaining ones
		/// be disposed.
		/// </summary>
		~CheatWindow() {
			try { CAT_IMAGE.Dispose(); } catch { }
			try { DOT_UNSTAFFED.Dispose(); } catch { }
			try { DOT_ENGINEERING.Dispose(); } catch { }
			try { DOT_IMMOVABLE.Dispose(); } catch { }
			try { DOT_NORMAL.Dispose(); } catch { }
			try { DOT_SHUNT.Dispose(); } catch { }
		}

		/// <summary>
		/// The handlers below only mark the current list stale; timer_onTimeChange does the actual
		/// refill.
		/// </summary>
		private void simulation_onConsistSpeedChange(Consist train) {
			UpdateRequired = true;
		}

		private void simulation_trackOccupationChanged(Track track) {
			UpdateRequired = true;
		}

		private void consistList_onCoupleUncouple() {
			UpdateRequired = true;
		}

		private void consistList_onConsistDriverChange(Consist consist) {
			UpdateRequired = true;
		}

		void timer_OnTick(object sender, EventArgs e) {
			// Rebuilds the upcoming list at most once per 30 seconds of sim time, counted from the
			// last rebuild.
			if (updateTarget < timer.Now) {
				updateTarget = timer.Now.AddSeconds(30);
				FillTrains();
			}
		}

		/// <summary>
		/// Refresh both lists when a timetable train spawns
		/// </summary>
		/// <param name="spawned">Spawned train</param>
		/// <param name="time">Time of spawn</param>
		void schedule_OnSpawn(Consist spawned, DateTime time) {
			// Both lists change on a spawn: the entry leaves the upcoming list and the consist
			// enters the current one.
			FillTrains();
			FillCurrentTrains();
		}

		private void simulation_OnDeSpawn(Consist consist) {
			UpdateRequired = true;
		}

		/// <summary>
		/// Fill the upcoming trains
		/// </summary>
		private void FillTrains() {
			// Collected for the multiplayer layer; sent even when the schedule is null, in which
			// case it stays empty.
			List<MPTypes.TrainUpcoming> trainUpcomings = new List<MPTypes.TrainUpcoming>();
			listView1Indices.Clear();
			// Detached so the programmatic clear and reselection below do not run the handler,
			// which would clear listView2's selection.
			listView1.SelectedIndexChanged -= listView1_SelectedIndexChanged;
			// Index of the first visible row, restored after the rebuild to keep the scroll
			// position; -1 when the list is empty.
			int topScroll = listView1.Items.IndexOf(listView1.TopItem);
			if (schedule != null) {
				object[] nonstopping = null;
				if (listView1.SelectedItems.Count > 0) {
					// The old selection is matched by its entry time (tag slot 0), since the items
					// themselves are rebuilt.
					nonstopping = (object[])listView1.SelectedItems[0].Tag;
				}

				List<TimeTableItem> unspawned = schedule.GetUnspawned(LARGE_DELAY_THRESHOLD, Settings.Default.MinCheatWindowTrainsExpert);
				listView1.BeginUpdate();
				listView1.Items.Clear();
				ListViewItem lvi;
				foreach (TimeTableItem ti in unspawned) {
					DateTime itemTime = ti.ExpectedTime;
					lvi = new ListViewItem(itemTime.ToString("HH:mm"));
					VehiclePhysics physics = simulation.consistList.ConsistPhysics(ti.TrainModel);
					// Tag layout read by the draw and menu handlers: [0] entry time, [1] physics
					// of the train model, [2] the timetable item.
					lvi.Tag = new object[] { ti.EntryPoint_time, physics, ti };
					if (nonstopping != null && ((DateTime)nonstopping[0]) == ti.EntryPoint_time)
						lvi.Selected = true;

					if (ti.FAC) {
						lvi.SubItems.Add(ti.Train_ID + " FAC");
					}
					else {
						lvi.SubItems.Add(ti.Train_ID);
					}
					lvi.SubItems.Add(ti.Train_Type);
					lvi.SubItems.Add(simulation.NeighbourName(ti.EntryPoint).TitleCase());
					// Negative when the expected time has passed, which still counts as under 20
					// minutes.
					TimeSpan ts = ti.ExpectedTime - simulation.timer.Now;
					// Example: 4.6 minutes late and 12 minutes away shows "+5" plus the scheduled
					// entry time in brackets; the same delay 25 minutes away shows "delayed" and
					// the expected time; 35 minutes away or less than a minute late shows "on
					// time". A delay of 999 or more shows the unknown-delay text.
					if (ti.MinutesDelayed >= 1 && ts.TotalMinutes < 20) {
						if (ti.MinutesDelayed < 999) {
							lvi.SubItems.Add("+" + (int)Math.Round(ti.MinutesDelayed, 0));
						}
						else {
							lvi.SubItems.Add(Loc.Get(21099, "unknown delay"));
						}
						lvi.SubItems.Add("(" + ti.EntryPoint_time.FormatTime() + ")");
					}
					else if (ti.MinutesDelayed >= 1 && ts.TotalMinutes <= 30) {
						lvi.SubItems.Add(Loc.Get(21100, "delayed"));
						lvi.SubItems.Add(ti.ExpectedTime.FormatTime());
					}
					else {
						lvi.SubItems.Add(Loc.Get(2, "on time"));
						lvi.SubItems.Add(ti.ExpectedTime.FormatTime());
					}
					listView1.Items.Add(lvi);
					bool electric = simulation.schedule.GetVehicles(ti, Direction.Forward).IsElectricTrain;
					// Reuses the texts just built: ID with the FAC suffix, origin name, delay text
					// and time text.
					trainUpcomings.Add(new MPTypes.TrainUpcoming(ti.ExpectedTime, lvi.SubItems[1].Text, ti.Train_Type, lvi.SubItems[3].Text, lvi.SubItems[4].Text, lvi.SubItems[5].Text, electric));
				}

				listView1.EndUpdate();

				// The status label follows whichever list holds the selection; it is only cleared
				// if neither does.
				if (listView1.SelectedItems.Count > 0) {
					object[] nadata = (object[])listView1.SelectedItems[0].Tag;
					trainInfoLabel.Text = ((TimeTableItem)nadata[2]).TrainInstructions;
				}
				else if (listView2.SelectedItems.Count == 0) {
					trainInfoLabel.Text = "";
				}
			}
			listView1.SelectedIndexChanged += listView1_SelectedIndexChanged;
			// The index is checked against the new count because the rebuilt list can be shorter.
			if (topScroll >= 0 && topScroll < listView1.Items.Count) {
				listView1.TopItem = listView1.Items[topScroll];
			}

			simulation.multiplayer.SetUpcomingTrains(trainUpcomings.ToArray());
		}

		private void FillCurrentTrains() {
			// Timestamp read by timer_onTimeChange to hold later refills back for 4 seconds.
			TimeLastFilled = DateTime.Now;
			// The sorter is removed while rows are replaced so the list is not re-sorted on every
			// change; it is put back and applied at the end.
			listView2.ListViewItemSorter = null;
			listView2.SelectedIndexChanged -= listView2_SelectedIndexChanged;
			Consist previouslySelectedConsist = null;
			if (listView2.SelectedItems.Count > 0) {
				previouslySelectedConsist = (Consist)listView2.SelectedItems[0].Tag;
			}
			// SortedDictionary orders group headers alphabetically by key, apart from the
			// platform-time groups, which are added in a fixed order below.
			SortedDictionary<string, ListViewGroup> currentGroups = new SortedDictionary<string, ListViewGroup>();
			if (GroupType == GroupingTypes.None) {
				// Turning grouping off only hides the groups; the existing ones are not cleared
				// here.
				listView2.ShowGroups = false;
			}
			else {
				listView2.Groups.Clear();
				listView2.ShowGroups = true;
			}
			List<MPTypes.TrainCurrent> trainCurrents = new List<MPTypes.TrainCurrent>();
			int topScroll = listView2.Items.IndexOf(listView2.TopItem);
			listView2.BeginUpdate();
			Consist[] consists = simulation.consistList.ToArray();
			// First pass creates every group key GroupBy will look up later, so its dictionary
			// indexing cannot miss for these consists.
			foreach (Consist c in consists) {
				switch (GroupType) {
				case GroupingTypes.Type:
					if (!currentGroups.ContainsKey(c.Train_Type)) {
						currentGroups.Add(c.Train_Type, new ListViewGroup(c.Train_Type));
					}
					break;
				case GroupingTypes.Destination:
					if (!currentGroups.ContainsKey(c.HeadedTowards)) {
						currentGroups.Add(c.HeadedTowards, new ListViewGroup(c.HeadedTowards));
					}
					break;
				case GroupingTypes.Location:
					string station = simulation.GetStationFromTracks(c.On);
					if (!currentGroups.ContainsKey(station)) {
						currentGroups.Add(station, new ListViewGroup(station));
					}
					break;
				// Both direction groups are created whatever directions the consists actually
				// have.
				case GroupingTypes.Direction:
					string f = LocalisedDirection(Direction.Backward);
					string r = LocalisedDirection(Direction.Forward);
					if (!currentGroups.ContainsKey(r)) {
						currentGroups.Add(r, new ListViewGroup(r));
					}
					if (!currentGroups.ContainsKey(f)) {
						currentGroups.Add(f, new ListViewGroup(f));
					}
					break;
				case GroupingTypes.PlatformTimes:
					string arriving = LocalisedPlatformTime(GroupingTypePlatform.Arriving);
					string departing = LocalisedPlatformTime(GroupingTypePlatform.Departing);
					string other = LocalisedPlatformTime(GroupingTypePlatform.Other);
					if (!currentGroups.ContainsKey(departing)) {
						currentGroups.Add(departing, new ListViewGroup(departing));
					}

					if (!currentGroups.ContainsKey(arriving)) {
						currentGroups.Add(arriving, new ListViewGroup(arriving));
					}

					if (!currentGroups.ContainsKey(other)) {
						currentGroups.Add(other, new ListViewGroup(other));
					}
					break;
				}
			}
			if (GroupType != GroupingTypes.None) {
				if (GroupType != GroupingTypes.PlatformTimes) {
					foreach (ListViewGroup g in currentGroups.Values) {
						listView2.Groups.Add(g);
					}
				}
				else {
					// Fixed order Departing, Arriving, Other instead of the alphabetical order of
					// the localised captions.
					listView2.Groups.Add(currentGroups[LocalisedPlatformTime(GroupingTypePlatform.Departing)]);
					listView2.Groups.Add(currentGroups[LocalisedPlatformTime(GroupingTypePlatform.Arriving)]);
					listView2.Groups.Add(currentGroups[LocalisedPlatformTime(GroupingTypePlatform.Other)]);
				}
			}
			List<ListViewItem> lviCreated = new List<ListViewItem>();
			foreach (Consist c in consists) {
				// Terminated consists and those not on any track get no row.
				if (!c.Terminated && c.On.Count > 0) {
					// Built before the staffing filter, so this also runs for unstaffed consists,
					// and FillCurrentTrainItem may set IsAllowedToDepartEarly on the consist.
					var lvi = FillCurrentTrainItem(currentGroups, c);
					if (c.HasDriver || (!c.HasDriver && this.showUnstaffedTrains)) {
						if (previouslySelectedConsist == c) {
							lvi.Selected = true;
						}
						lvi.Tag = c;
						lviCreated.Add(lvi);
						if (simulation.Multiplayer.Enabled) {
							// Sends ID, type, location, direction/status, destination and next
							// platform texts, plus the numeric delay.
							trainCurrents.Add(new MPTypes.TrainCurrent(lvi.SubItems[1].Text, lvi.SubItems[2].Text,
								lvi.SubItems[3].Text, lvi.SubItems[4].Text, lvi.SubItems[5].Text,
								lvi.SubItems[6].Text, c.CurrentDelay, c.Vehicles.IsElectricTrain));
						}
					}
				}
			}

			// Rows are reconciled by consist reference instead of clearing the list: first remove
			// rows whose consist is no longer listed.
			for (int i = 0; i < listView2.Items.Count;) {
				ListViewItem lvi = listView2.Items[i];
				if (lviCreated.Exists(new Predicate<ListViewItem>((ListViewItem __lvi) => { return __lvi.Tag == lvi.Tag; }))) {
					i++;
				}
				else {
					listView2.Items.RemoveAt(i);
				}
			}
			// Then replace each remaining row in place with its fresh item, dropping it from
			// lviCreated; whatever is left is new and appended after the loop.
			for (int i = 0; i < lviCreated.Count;) {
				var __lvi = lviCreated[i];
				int ind = -1;
				for (int j = 0; j < listView2.Items.Count; j++) {
					if (listView2.Items[j].Tag == __lvi.Tag) {
						ind = j;
						break;
					}
				}
				if (ind > -1) {
					listView2.Items[ind] = __lvi;
					lviCreated.RemoveAt(i);
				}
				else {
					i++;
				}
			}
			listView2.Items.AddRange(lviCreated.ToArray());
			listView2.EndUpdate();

			if (listView2.SelectedItems.Count > 0) {
				trainInfoLabel.Text = ((Consist)listView2.SelectedItems[0].Tag).TrainInstructions;
			}
			else if (listView1.SelectedItems.Count == 0) {
				trainInfoLabel.Text = "";
			}
			listView2.SelectedIndexChanged += listView2_SelectedIndexChanged;
			listView2.ListViewItemSorter = columnSorter;
			listView2.Sort();
			if (topScroll >= 0 && topScroll < listView2.Items.Count) {
				listView2.TopItem = listView2.Items[topScroll];
			}
			// Cleared only after a complete rebuild, so events raised during it still take effect
			// on the next time change.
			UpdateRequired = false;

			if (simulation.Multiplayer.Enabled) {
				simulation.Multiplayer.SetCurrentTrains(trainCurrents.ToArray());
			}
		}

		/// <summary>
		/// Builds one row: an empty first cell for the status dot, then ID, type, location text,
		/// direction arrow with status, destination, next stop and delay. The status text comes
		/// from a chain of independent checks where each later match overwrites speedo, so checks
		/// further down win; missing driver or cars only is the strongest while stopped.
		/// </summary>
		private ListViewItem FillCurrentTrainItem(SortedDictionary<string, ListViewGroup> currentGroups, Consist c) {
			StringBuilder status = new StringBuilder();
			string speedo = string.Empty;
			// Location of the last occupied track: a block section gives "(description)" plus "
			// (-abbr-)" with a platform; stabling and stack tracks give their friendly name;
			// otherwise UILocation is used unless the expert setting is on or it is empty.
			if (c.On.Last.IsBlockSection) {
				status.Append("(");
				status.Append(c.On.Last.BlockSection.Description);
				status.Append(")");
				if (c.On.Last.HasPlatform) {
					status.Append(" (-");
					status.Append(c.On.Last.Platform.Abbr);
					status.Append("-)");
				}
			}
			else if (c.On.Last.TrackType == Track.Type.Stabling) {
				status.Append(c.On.Last.FriendlyName);
			}
			else if (c.On.Last.IsStack) {
				status.Append(c.On.Last.FriendlyName);
			}
			else {
				if (Settings.Default.TrainLocationExpert || string.IsNullOrEmpty(c.UILocation)) {
					status.Append(c.On.Last.FriendlyName);
				}
				else {
					status.Append(c.UILocation);
				}
			}
			ListViewItem lvi = new ListViewItem();
			if (GroupType != GroupingTypes.None) {
				GroupBy(lvi, this.listView2, c, currentGroups);
			}
			if (c.FAC) {
				lvi.SubItems.Add(c.ID);
			}
			else {
				lvi.SubItems.Add(c.ID);
			}
			lvi.SubItems.Add(c.Train_Type);
			lvi.SubItems.Add(status.ToString());
			status.Length = 0;
			// The track limit is divided by 3.6 and scaled to 95 percent; a limit of 80 gives 80 /
			// 3.6 * 0.95 ≈ 21.11, so a speed above that reads as max speed.
			if (c.Speed > c.On.Last.MaxSpeed / 3.6 * 0.95) {
				status.Length = 0;
				status.Append(Loc.Get(10003, "Max Speed"));
				speedo = status.ToString();
			}
			if (c.Speed > c.MaxTechAllowed / 3.6 * 0.95) {
				status.Length = 0;
				status.Append(Loc.Get(3, "Full Speed"));
				speedo = status.ToString();
			}
			// A speed strictly between 10.5545 and 12 is labelled slow.
			if (c.Speed > 10.5545 && c.Speed < 12) {
				status.Length = 0;
				status.Append(Loc.Get(4, "Slow"));
				speedo = status.ToString();
			}
			if (c.Speed < 10 && c.ConsistMode == Mode.FullServiceBraking) {
				status.Length = 0;
				status.Append(Loc.Get(5, "Very Slow"));
				speedo = status.ToString();
			}
			if (c.Vehicles.IsPropelled) {
				status.Length = 0;
				status.Append(Loc.Get(100078, "Propelled"));
				speedo = status.ToString();
			}
			if ((c.ConsistMode == Mode.FreewheelCoasting && c.Vehicles.IsElectricTrain) || c.ConsistMode == Mode.FreewheelCoastingForUncoupling) {
				status.Length = 0;
				status.Append(Loc.Get(6, "Coasting"));
				speedo = status.ToString();
			}
			if (c.RunningOnSight || c.CurrentAlarmState == AlarmState.restricted) {
				status.Length = 0;
				status.Append(Loc.Get(7, "Restricted Speed"));
				speedo = status.ToString();
			}
			// Stopped consists: emergency reads as standing; otherwise waiting while TimeOut is in
			// the future, else stopped, with a signal marker on the side of travel when the next
			// signal is within 20 ahead.
			if (c.Speed == 0) {
				if (c.EmergencyBrakeTriggered || c.CurrentAlarmState == AlarmState.emergency || c.IndependentAlarmStop) {
					status.Length = 0;
					status.Append(Loc.Get(8, "Standing"));
					speedo = status.ToString();
				}
				else {
					status.Length = 0;
					if (c.CurrentDirection == Direction.Backward && c.DistanceToNextSignal <= 20 && c.DistanceToNextSignal > 0) {
						status.Append(" o-[ ");
					}
					if (c.TimeOut > simulation.timer.Now) {
						status.Append(Loc.Get(100089, "Waiting"));
					}
					else {
						status.Append(Loc.Get(9, "Stopped"));
					}
					if (c.CurrentDirection == Direction.Forward && c.DistanceToNextSignal <= 20 && c.DistanceToNextSignal > 0) {
						status.Append(" ]-o");
					}
					speedo = status.ToString();
				}

				if (c.ConsistMode == Mode.NoPower && c.Vehicles.IsElectricTrain) {
					status.Length = 0;
					status.Append(Loc.Get(11110, "no power"));
					speedo = status.ToString();
				}

				// Passenger trains on a real platform read as departing; all others read as
				// starting.
				if (c.ConsistMode == Mode.CheckingForStart) {
					status.Length = 0;
					if (c.Vehicles.IsPassengerTrain()) {
						if (c.On.First.IsRealPlatform || c.On.Last.IsRealPlatform) {
							status.Append(Loc.Get(100087, "Departing"));
						}
						else {
							status.Append(Loc.Get(100088, "starting"));
						}
					}
					else {
						status.Append(Loc.Get(100088, "starting"));
					}
					speedo = status.ToString();
				}
				else if (c.On.First.HasPlatform && c.HasDriver) {
					if (c.Vehicles.IsPassengerTrain()) {
						if (c.On.First.IsRealPlatform || c.On.Last.IsRealPlatform) {
							status.Length = 0;
							status.Append(Loc.Get(74, "at platform"));
							// Shows the departure time while it is still ahead, and ready for
							// departure once it has passed.
							if (c.StationDepartTime >= simulation.timer.Now) {
								status.Append(" (");
								status.Append(c.StationDepartTime.ToString("HH:mm"));
								status.Append(")");
							}
							else {
								status.Length = 0;
								status.Append(Loc.Get(100100, "Ready for Dep."));
							}
							speedo = status.ToString();
						}
					}
					else {
						// Non-passenger trains: a future departure time shows it, a past one shows
						// ready; when neither holds (MaxValue, or MinValue), the consist is
						// allowed to leave early.
						if (c.StationDepartTime != DateTime.MaxValue && c.StationDepartTime > simulation.timer.Now) {
							status.Length = 0;
							status.Append(Loc.Get(100086, "at platform"));
							status.Append(" (");
							status.Append(c.StationDepartTime.ToString("HH:mm"));
							status.Append(")");
							speedo = status.ToString();
						}
						else if (c.StationDepartTime != DateTime.MinValue && c.StationDepartTime <= simulation.timer.Now) {
							status.Length = 0;
							status.Append(Loc.Get(100100, "Ready for Dep."));
							speedo = status.ToString();
						}
						else {
							c.IsAllowedToDepartEarly = true;
						}
					}
				}

				if (c.ConsistMode == Mode.ApplyingBrakeTest) {
					status.Length = 0;
					status.Append(Loc.Get(22, "Releasing Brakes"));
					speedo = status.ToString();
				}
				// These mode texts appear only while the consist's TimeOut is still running.
				if (c.TimeOut > simulation.timer.Now) {
					if (c.ConsistMode == Mode.BrakeTest) {
						status.Length = 0;
						status.Append(Loc.Get(100080, "Brake Test"));
						speedo = status.ToString();
					}
					if (c.ConsistMode == Mode.ChangingDirection) {
						status.Length = 0;
						status.Append(Loc.Get(100081, "Changing Direction"));
						speedo = status.ToString();
					}
					if (c.ConsistMode == Mode.SwitchingCab) {
						status.Length = 0;
						status.Append(Loc.Get(100082, "Switching Cab"));
						speedo = status.ToString();
					}
					if (c.ConsistMode == Mode.Uncoupling) {
						status.Length = 0;
						status.Append(Loc.Get(100083, "Uncoupling"));
						speedo = status.ToString();
					}
				}
				if (c.DriverCommunication) {
					status.Length = 0;
					status.Append(Loc.Get(76, "at telephone"));
					speedo = status.ToString();
				}
				if (c.Vehicles.IsCarsOnly) {
					status.Length = 0;
					status.Append(Loc.Get(100079, "Cars only"));
					speedo = status.ToString();
				}
				else if (c.HasDriver == false) {
					status.Length = 0;
					status.Append(Loc.Get(11111, "No Driver"));
					speedo = status.ToString();
				}
			}
			else {
				// Moving consists: an emergency brake overrides everything as an incident;
				// otherwise brake release and backing up can replace the speed text.
				if (c.EmergencyBrakeTriggered) {
					status.Length = 0;
					status.Append(Loc.Get(10, "Incident"));
					speedo = status.ToString();
				}
				else {
					if (c.ConsistMode == Mode.ApplyingBrakeTest) {
						status.Length = 0;
						status.Append(Loc.Get(22, "Releasing Brakes"));
						speedo = status.ToString();
					}
					if (c.IsBackingUp) {
						status.Length = 0;
						status.Append(Loc.Get(100101, "Backing up"));
						speedo = status.ToString();
					}
				}
			}
			// On a stabling track with a spawn stack on the side of travel the column reads
			// shunting instead of the arrow and status.
			if (c.CurrentDirection == Direction.Forward) {
				if (c.On.First.TrackType == Track.Type.Stabling && c.On.First.SpawnStackRight != null) {
					lvi.SubItems.Add(Loc.Get(100077, "shunting"));
				}
				else {
					lvi.SubItems.Add("->> " + speedo);
				}
			}
			else {
				if (c.On.First.TrackType == Track.Type.Stabling && c.On.First.SpawnStackLeft != null) {
					lvi.SubItems.Add(Loc.Get(100077, "shunting"));
				}
				else {
					lvi.SubItems.Add("<<- " + speedo);
				}
			}
			lvi.SubItems.Add(c.HeadedTowards);
			lvi.SubItems.Add(c.NextStop);
			lvi.SubItems.Add(c.CurrentDelayString);
			return lvi;
		}


		/// <summary>
		/// Puts the row into the group created for this consist by FillCurrentTrains; the keys are
		/// computed the same way, so each lookup finds its group.
		/// </summary>
		private void GroupBy(ListViewItem lvi, ListView lv, Consist c, SortedDictionary<string, ListViewGroup> currentGroups) {
			switch (GroupType) {
			case GroupingTypes.Type:
				lvi.Group = currentGroups[c.Train_Type];
				break;
			case GroupingTypes.Destination:
				lvi.Group = currentGroups[c.HeadedTowards];
				break;
			case GroupingTypes.Location:
				lvi.Group = currentGroups[simulation.GetStationFromTracks(c.On)];
				break;
			case GroupingTypes.Direction:
				lvi.Group = currentGroups[LocalisedDirection(c.CurrentDirection)];
				break;
			case GroupingTypes.PlatformTimes:
				lvi.Group = currentGroups[LocalisedPlatformTime(c)];
				break;
			}
		}

		/// <summary>
		/// Departing when the last visited stop is at PRIMARY_STATION, has a departure time and the
		/// consist is still alongside that platform. Otherwise Arriving when the next unvisited
		/// timetable stop is at PRIMARY_STATION and arrival is less than 10 minutes away or already
		/// past: arrival 10:15 at 10:06 gives 10:05 &lt; 10:06. Anything else is Other.
		/// </summary>
		private string LocalisedPlatformTime(Consist c) {
			string result = LocalisedPlatformTime(GroupingTypePlatform.Other);

			PlatformItem pi = c.FindLastVisited();
			if (pi != null && pi.Platform.Station == PRIMARY_STATION && pi.HasDepartureTime && c.IsAlongsidePlatform(pi.Platform)) {
				result = LocalisedPlatformTime(GroupingTypePlatform.Departing);
			}
			else {
				pi = c.FindFirstUnvisitedTimeTableStop();
				if (pi != null && pi.HasArrivalTime && pi.Platform.Station == PRIMARY_STATION) {
					if (pi.Arrive.AddMinutes(-10) < simulation.timer.Now) {
						result = LocalisedPlatformTime(GroupingTypePlatform.Arriving);
					}
				}
			}

			return result;
		}

		private string LocalisedPlatformTime(GroupingTypePlatform value) {
			return Loc.Get((uint)value);
		}

		/// <summary>
		/// Plain arrows instead of localised text; they serve as group keys and captions.
		/// </summary>
		private string LocalisedDirection(Direction direction) {
			if (direction == Direction.Backward) {
				return "<---";
			}
			else {
				return "--->";
			}
		}

		private void listView1_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e) {
			// Headers keep the stock look even though the list is owner-drawn.
			e.DrawDefault = true;
		}

		private void listView2_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e) {
			e.DrawDefault = true;
		}

		private void listView1_DrawItem(object sender, DrawListViewItemEventArgs e) {
		}

		/// <summary>
		/// Background: yellow, or red when the spawn failed, within 5 minutes of the entry time
		/// (tag slot 0); else alternating grey and white by row index; selected rows are darkened
		/// to 75 percent. Column 2 gets the catenary icon for electric trains and its text is
		/// indented 15 pixels to clear it.
		/// </summary>
		private void listView1_DrawSubItem(object sender, DrawListViewSubItemEventArgs e) {
			int index = CachedIndexList1(e.Item);

			object[] data = (object[])e.Item.Tag;
			DateTime t = (DateTime)data[0];
			TimeTableItem ti = (TimeTableItem)data[2];
			TimeSpan untill = t - simulation.timer.Now;
			SolidBrush bg;
			if (untill.TotalMinutes < 5) {
				if (ti.CouldNotSpawn) {
					bg = new SolidBrush(Color.FromArgb(253, 157, 127));
				}
				else {
					bg = new SolidBrush(Color.FromArgb(253, 237, 127));
				}
			}
			else if (index % 2 != 0) {
				bg = new SolidBrush(Color.FromArgb(246, 246, 246));
			}
			else {
				bg = new SolidBrush(Color.FromArgb(255, 255, 255));
			}
			if (listView1.SelectedItems.Contains(e.Item)) {
				bg = new SolidBrush(Operations.Darken(bg.Color, 0.75));
			}
			e.Graphics.FillRectangle(bg, e.Bounds);
			// A new brush is created for the selection darkening, and only the brush in use at
			// this point is disposed.
			bg.Dispose();
			if (e.ColumnIndex == 2) {
				if (this.simulation.schedule.GetVehicles(ti, Direction.Forward).IsElectricTrain) {
					e.Graphics.DrawImage(CAT_IMAGE, new Point(e.Bounds.X + 3, e.Bounds.Y));
				}
			}
			using (Brush fontF = new SolidBrush(listView1.ForeColor)) {
				int indent = 5;
				if (e.ColumnIndex == 2) {
					indent = 15;
				}
				e.Graphics.DrawString(e.SubItem.Text, listView1.Font, fontF, e.Bounds.X + indent, e.Bounds.Y);
			}
		}

		/// <summary>
		/// IndexOf is a linear search, so each row's position is looked up once and then served
		/// from listView1Indices until FillTrains clears it.
		/// </summary>
		private int CachedIndexList1(ListViewItem listViewItem) {
			if (!listView1Indices.ContainsKey(listViewItem))
				listView1Indices.Add(listViewItem, listView1.Items.IndexOf(listViewItem));

			return listView1Indices[listViewItem];
		}

		/// <summary>
		/// Called at the end of a resize: if any relayout was skipped by ExceededDraws, it resets
		/// the throttle and lays the columns out once more so the final size is applied.
		/// </summary>
		private void DoLastDraw() {
			if (bypassedDraws > 0) {
				bypassedDraws = 0;
				this.lastDrawTime = DateTime.MinValue;
				ConfigureListViews();
			}
		}

		/// <summary>
		/// Returns false and restarts the clock when more than MIN_TIME_BETWEEN_DRAWS seconds
		/// passed since the last layout; otherwise counts a skipped layout and returns true.
		/// </summary>
		private bool ExceededDraws() {
			var timeSinceLastDraw = DateTime.Now - this.lastDrawTime;
			if (timeSinceLastDraw.TotalSeconds > MIN_TIME_BETWEEN_DRAWS) {
				this.lastDrawTime = DateTime.Now;
				return false;
			}
			else {
				this.bypassedDraws++;
				return true;
			}
		}

		private void listView2_DrawSubItem(object sender, DrawListViewSubItemEventArgs e) {
			Consist c = (Consist)e.Item.Tag;
			// Cells are only painted for items with a non-zero state.
			if (e.ItemState != 0) {
				int index = listView2.Items.IndexOf(e.Item);
				Color bg = SystemColors.Window;
				// Alternate shading is used only without groups, since grouped rows are not shown
				// in index order.
				if (index % 2 != 0 && GroupType == GroupingTypes.None) {
					bg = Color.FromArgb(246, 246, 246);
				}
				else {
					bg = Color.FromArgb(255, 255, 255);
				}
				// Delay colour applies to the whole row when the setting is on, else only to the
				// delay column (7). A delay of exactly 10 stays uncoloured; 11 to 29 is yellow; 30
				// or more is red.
				if (Settings.Default.DelayFullRowHighlight || e.ColumnIndex == 7) {
					if (c.CurrentDelay > SMALL_DELAY_THRESHOLD && c.CurrentDelay < LARGE_DELAY_THRESHOLD) {
						bg = Color.FromArgb(253, 237, 127);
					}
					else if (c.CurrentDelay >= LARGE_DELAY_THRESHOLD) {
						bg = Color.FromArgb(253, 157, 127);
					}
				}

				TimeSpan departing = (c.StationDepartTime - simulation.timer.Now);
				// Blink highlight: departure due within the next minute, blink phase on, stop
				// signal seen and standing on a real platform.
				if (departing.TotalMinutes >= 0 && departing.TotalMinutes <= 1 && blink && c.ISeeASignalShowingStop && c.On.Last.IsRealPlatform) {
					bg = PREDEPART_COLOR;
				}

				// A consist standing at a real platform against a stop signal after its departure
				// time turns yellow when 1 to 2 minutes late and red beyond 2 minutes.
				if (c.Speed == 0 && c.On.Last != null && c.On.Last.IsRealPlatform && c.ISeeASignalShowingStop) {
					if (departing.TotalMinutes < -1 && departing.TotalMinutes > -2) {
						bg = Color.FromArgb(253, 237, 127);
					}
					else if (departing.TotalMinutes < -2) {
						bg = Color.FromArgb(253, 157, 127);
					}
				}
				if (listView2.SelectedItems.Contains(e.Item)) {
					bg = Operations.Darken(bg, 0.75);
				}
				using (Brush bgb = new SolidBrush(bg)) {
					e.Graphics.FillRectangle(bgb, e.Bounds);
				}
				if (e.ColumnIndex == 2 && ((Consist)e.Item.Tag).Vehicles.IsElectricTrain) {
					e.Graphics.DrawImage(CAT_IMAGE, new Point(e.Bounds.X + 3, e.Bounds.Y));
				}
				using (Brush fontF = new SolidBrush(listView2.ForeColor)) {
					int indent = 5;
					if (e.ColumnIndex == 2) {
						indent = 15;
					}
					e.Graphics.DrawString(e.SubItem.Text, listView2.Font, fontF, e.Bounds.X + indent, e.Bounds.Y);
				}
				// Status dot in the icon column: grey without driver, red when the emergency brake
				// is on, green for a train movement, purple for a shunt movement; otherwise chosen
				// by driver type, and no dot for other types.
				if (e.ColumnIndex == 0) {
					Image img = null;
					if (c.HasDriver == false) {
						img = DOT_UNSTAFFED;
					}
					else {
						if (c.EmergencyBrakeTriggered) {
							img = DOT_IMMOVABLE;
						}
						else {
							if (c.IsTrainMovement) {
								img = DOT_NORMAL;
							}
							else if (c.IsShuntMovement) {
								img = DOT_SHUNT;
							}
							else {
								if (c.DriverType == Driver.Type.Platform) {
									img = DOT_NORMAL;
								}
								else if (c.DriverType == Driver.Type.Shunting) {
									img = DOT_SHUNT;
								}
								else if (c.DriverType == Driver.Type.Engineering) {
									img = DOT_ENGINEERING;
								}
							}
						}
					}
					if (img != null) {
						e.Graphics.DrawImage(img, new Point(e.Bounds.X + 3, e.Bounds.Y));
					}
				}
			}
		}

		/// <summary>
		/// Remembers the focused control when the splitter is pressed, so mouse up can give focus
		/// back to it after the drag.
		/// </summary>
		private void splitContainer_MouseDown(object sender, MouseEventArgs e) {
			focused = getFocused(Controls);
		}

		/// <summary>
		/// Walks down through containers that contain focus until it reaches the focused control;
		/// null when nothing in the collection has focus.
		/// </summary>
		private static Control getFocused(Control.ControlCollection controls) {
			foreach (Control c in controls) {
				if (c.Focused)
					return c;
				if (c.ContainsFocus) {
					return getFocused(c.Controls);
				}
			}

			return null;
		}

		void splitContainer_MouseUp(object sender, MouseEventArgs e) {
			if (focused != null) {
				focused.Focus();
				focused = null;
			}
		}


		/// <summary>
		/// Saves placement when the workspace is remembered. A user close is cancelled and the
		/// window hidden so it can be shown again; other close reasons let the form close.
		/// </summary>
		private void CheatWindow_FormClosing(object sender, FormClosingEventArgs e) {
			if (Settings.Default.RememberWorkspace) {
				Settings.Default.UpcomingTrainsLocation = Location;
				Settings.Default.UpcomingTrainsSize = Size;
				Settings.Default.UpcomingTrainsSplitter = this.splitContainer2.SplitterDistance;
			}
			if (e.CloseReason == CloseReason.UserClosing) {
				e.Cancel = true;
				this.Hide();
			}
		}

		private void CheatWindow_Shown(object sender, EventArgs e) {
		}

		/// <summary>
		/// Acts on whichever list has focus. For an upcoming entry it takes the direction from the
		/// entry track's spawn direction and builds a physics copy adjusted to the timetabled
		/// vehicles; for a current consist it passes its live physics and stop history.
		/// </summary>
		private void viewConsistToolStripMenuItem_Click(object sender, EventArgs e) {
			if (listView1.Focused) {
				if (listView1.SelectedItems.Count > 0) {
					ListViewItem lvi = listView1.SelectedItems[0];
					object[] nonstoppingData = (object[])lvi.Tag;
					TimeTableItem item = (TimeTableItem)nonstoppingData[2];
					Track departureTrack = simulation.TrackByDescription(item.EntryPoint);
					Direction dir = Direction.Backward;
					if (departureTrack.SpawnDirection == RenviRen.Direction.Forward) {
						dir = Direction.Forward;
					}
					RollingStockList vehicles = simulation.schedule.GetVehicles(item, dir);
					VehiclePhysics virtualProperties = new VehiclePhysics(simulation.consistList.ConsistPhysics(item.TrainModel));
					Consist.ModifyPhysics(virtualProperties, vehicles);

					string tag = "(" + item.Start_NX + " - " + item.End_NX + ")";
					parent.ConsistViewer.ShowConsist(item.Train_ID, tag, dir, virtualProperties, vehicles, item.PlatformStops.ToArray(), item.PlatformStops.ToArray(), null);
					parent.ConsistViewer.Show();
					parent.ConsistViewer.BringToFront();
				}
			}
			else if (listView2.Focused) {
				if (listView2.SelectedItems.Count > 0) {
					ListViewItem it = listView2.SelectedItems[0];
					Consist c = (Consist)it.Tag;
					string tag = "";
					// The start and end tag is shown only when both values are present.
					if (!string.IsNullOrEmpty(c.EndNX) && !string.IsNullOrEmpty(c.StartNX)) {
						tag = "(" + c.StartNX + " - " + c.EndNX + ")";
					}

					parent.ConsistViewer.ShowConsist(c.ID, tag, c.CurrentDirection, c.Physics, c.Vehicles, c.PlatformStopsActual.ToArray(), c.PlatformStops.ToArray(), c.PlatformStopsHistory.ToArray());
					parent.ConsistViewer.Show();
					parent.ConsistViewer.BringToFront();
				}
			}
		}

		/// <summary>
		/// Selecting in either list clears the other's selection, so the status label and the menu
		/// handlers always refer to one train.
		/// </summary>
		private void listView1_SelectedIndexChanged(object sender, EventArgs e) {
			if (listView1.SelectedItems.Count > 0) {
				object[] nonstoppingData = (object[])listView1.SelectedItems[0].Tag;
				trainInfoLabel.Text = ((TimeTableItem)nonstoppingData[2]).TrainInstructions;
			}
			else if (listView2.SelectedItems.Count == 0) {
				trainInfoLabel.Text = "";
			}
			listView1.Invalidate();
			listView2.SelectedItems.Clear();
		}

		private void listView2_SelectedIndexChanged(object sender, EventArgs e) {
			if (listView2.SelectedItems.Count > 0) {
				Consist c = listView2.SelectedItems[0].Tag as Consist;
				if (c != null) {
					trainInfoLabel.Text = c.TrainInstructions;
				}
				else {
					trainInfoLabel.Text = "";
				}
			}
			else if (listView1.SelectedItems.Count == 0) {
				trainInfoLabel.Text = "";
			}
			listView2.Invalidate();
			listView1.SelectedItems.Clear();
		}

		/// <summary>
		/// Focusing the list lets the menu handlers tell which list was clicked through Focused;
		/// when nothing is selected the row under the cursor is selected so a right-click has a
		/// target.
		/// </summary>
		private void listView1_MouseDown(object sender, MouseEventArgs e) {
			listView1.Focus();
			if (listView1.SelectedItems.Count == 0) {
				ListViewItem lvi = this.listView1.GetItemAt(e.Location.X, e.Location.Y);
				if (lvi != null) {
					lvi.Selected = true;
				}
			}
		}

		private void listView2_MouseDown(object sender, MouseEventArgs e) {
			listView2.Focus();
			if (listView2.SelectedItems.Count == 0) {
				ListViewItem lvi = this.listView2.GetItemAt(e.Location.X, e.Location.Y);
				if (lvi != null) {
					lvi.Selected = true;
				}
			}
		}

		private void CheatWindow_ResizeBegin(object sender, EventArgs e) {
		}

		/// <summary>
		/// Throttled relayout while the size changes; DoLastDraw applies any skipped one on
		/// ResizeEnd.
		/// </summary>
		private void CheatWindow_SizeChanged(object sender, EventArgs e) {
			if (!ExceededDraws()) {
				ConfigureListViews();
			}
		}

		private void CheatWindow_ResizeEnd(object sender, EventArgs e) {
			DoLastDraw();
		}

		/// <summary>
		/// Stretches the last column over the remaining width minus a vertical scrollbar and 2
		/// pixels: a 600-wide list with 450 in the other columns and a 17-pixel scrollbar gets 131.
		/// </summary>
		private void ConfigureListViews() {
			listView1.Columns[listView1.Columns.Count - 1].Width = listView1.Width - SumOfColumnsNMinusOne(listView1) - SystemInformation.VerticalScrollBarWidth - 2;
			listView2.Columns[listView2.Columns.Count - 1].Width = listView2.Width - SumOfColumnsNMinusOne(listView2) - SystemInformation.VerticalScrollBarWidth - 2;
		}

		/// <summary>
		/// Moves the entry time to 5 sim seconds from now and rebuilds the list.
		/// </summary>
		private void spawnNowToolStripMenuItem_Click(object sender, EventArgs e) {
			if (listView1.Focused && (listView1.SelectedItems.Count > 0)) {
				ListViewItem lvi = listView1.SelectedItems[0];
				object[] nonstoppingData = (object[])lvi.Tag;
				TimeTableItem item = (TimeTableItem)nonstoppingData[2];
				item.EntryPoint_time = simulation.timer.Now.AddSeconds(5);
				FillTrains();
			}
		}

		/// <summary>
		/// Marks the entry stale, and resets the entry track's automatic block if it is waiting for
		/// this same train.
		/// </summary>
		private void cancelArrivalToolStripMenuItem_Click(object sender, EventArgs e) {
			if (listView1.Focused && (listView1.SelectedItems.Count > 0)) {
				ListViewItem lvi = listView1.SelectedItems[0];
				object[] data = (object[])lvi.Tag;
				TimeTableItem item = (TimeTableItem)data[2];
				item.Stale = true;
				Track departureTrack = simulation.TrackByDescription(item.EntryPoint);
				if (departureTrack != null && departureTrack.AutomaticBlock != null) {
					if (departureTrack.AutomaticBlock.TrainToReceiveMatches(item)) {
						departureTrack.AutomaticBlock.ResetTrainToReceive();
					}
				}
				FillTrains();
			}
		}

		/// <summary>
		/// Determine which contextmenuitems should be visible
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void trainsContextMenu_Opening(object sender, CancelEventArgs e) {
			var info = sender as ContextMenuStrip;
			// Upcoming list: the menu only opens with exactly one row selected; spawning is
			// offered only on a certified server.
			if (info.SourceControl == this.listView1) {
				showTrainsToolStripMenuItem.Visible = false;
				showImportantTrainsOnlyToolStripMenuItem.Visible = false;
				moveTrainToolStripMenuItem.Visible = false;
				toggleEmergencyBrakeToolStripMenuItem.Visible = false;
				viewSpeedoToolStripMenuItem.Visible = false;
				viewTrackProfileToolStripMenuItem.Visible = false;
				showTrainsInOutsideAreasToolStripMenuItem.Visible = false;
				editMovementOrdersToolStripMenuItem.Visible = false;
				if (listView1.SelectedItems.Count == 1) {
					if (simulation.IsRunningCertifiedServer) {
						spawnNowToolStripMenuItem.Visible = true;
						cancelArrivalToolStripMenuItem.Visible = true;
					}
					cancelArrivalToolStripMenuItem.Visible = true;
					viewConsistToolStripMenuItem.Visible = true;
				}
				else {
					e.Cancel = true;
				}
			}
			else {
				showImportantTrainsOnlyToolStripMenuItem.Visible = false;
				showTrainsInOutsideAreasToolStripMenuItem.Visible = false;
				spawnNowToolStripMenuItem.Visible = false;
				cancelArrivalToolStripMenuItem.Visible = false;
				viewSpeedoToolStripMenuItem.Visible = false;
				viewTrackProfileToolStripMenuItem.Visible = false;
				// Current list: move and brake items show only on a certified server; move is
				// enabled only for a stopped consist, and the brake item's text reflects the
				// current brake state.
				if (simulation.IsRunningCertifiedServer) {
					splitter.Visible = true; moveTrainToolStripMenuItem.Visible = true; toggleEmergencyBrakeToolStripMenuItem.Visible = true;
					if (listView2.SelectedItems.Count == 1) {
						Consist c = listView2.SelectedItems[0].Tag as Consist;
						if (c != null) {
							if (c.Speed == 0) {
								moveTrainToolStripMenuItem.Enabled = true;
							}
							else {
								moveTrainToolStripMenuItem.Enabled = false;
							}
							toggleEmergencyBrakeToolStripMenuItem.Enabled = true;
							if (c.EmergencyBrakeTriggered) {
								toggleEmergencyBrakeToolStripMenuItem.Text = simulation.Loc.Get(100090, "Cancel Emergency Brake");
							}
							else {
								toggleEmergencyBrakeToolStripMenuItem.Text = simulation.Loc.Get(100091, "Apply Emergency Brake");
							}
						}
						else {
							moveTrainToolStripMenuItem.Enabled = false;
							toggleEmergencyBrakeToolStripMenuItem.Visible = false;
						}
					}
				}
				else {
					splitter.Visible = false; moveTrainToolStripMenuItem.Visible = false; toggleEmergencyBrakeToolStripMenuItem.Visible = false;
				}
				showTrainsToolStripMenuItem.Visible = true;
				if (showUnstaffedTrains) {
					showTrainsToolStripMenuItem.Text = simulation.Loc.Get(100084, "Hide Unstaffed Trains");
				}
				else {
					showTrainsToolStripMenuItem.Text = simulation.Loc.Get(100085, "Show Unstaffed Trains");
				}
				// Consist view and movement-order editing need exactly one selected consist;
				// editing also depends on the movement orders window allowing it.
				if (listView2.SelectedItems.Count == 1) {
					viewConsistToolStripMenuItem.Visible = true;
					editMovementOrdersToolStripMenuItem.Visible = true;
					editMovementOrdersToolStripMenuItem.Enabled = parent.MovementOrders.CanEditExternalTrain;
				}
				else {
					viewConsistToolStripMenuItem.Visible = false; editMovementOrdersToolStripMenuItem.Visible = false;
				}
			}
		}

		private void showTrainsToolStripMenuItem_Click(object sender, EventArgs e) {
			showUnstaffedTrains = !showUnstaffedTrains;
			FillCurrentTrains();
		}

		private void listView2_ColumnClick(object sender, ColumnClickEventArgs e) {
			// Clicking the sorted column again reverses the order; a new column starts ascending.
			if (e.Column == columnSorter.SortColumn) {
				if (columnSorter.Order == SortOrder.Ascending) {
					columnSorter.Order = SortOrder.Descending;
				}
				else {
					columnSorter.Order = SortOrder.Ascending;
				}
			}
			else {
				columnSorter.SortColumn = e.Column;
				columnSorter.Order = SortOrder.Ascending;
			}
			listView2.Sort();
		}

		private void listView1_Resize(object sender, EventArgs e) {

		}

		private void listView2_Resize(object sender, EventArgs e) {

		}

		private void listView2_DrawItem(object sender, DrawListViewItemEventArgs e) {

		}

		private void editMovementOrdersToolStripMenuItem_Click(object sender, EventArgs e) {
			if (listView2.Focused && (listView2.SelectedItems.Count > 0)) {
				ListViewItem lvi = listView2.SelectedItems[0];
				Consist c = (Consist)lvi.Tag;
				parent.MovementOrders.EditTrain(c);
			}
		}

		private void viewTimeTableToolStripMenuItem_Click(object sender, EventArgs e) {
			if (listView1.Focused) {
				if (listView1.SelectedItems.Count > 0) {
					ListViewItem lvi = listView1.SelectedItems[0];
					object[] nonstoppingData = (object[])lvi.Tag;
					TimeTableItem item = (TimeTableItem)nonstoppingData[2];
					parent.TimeTableViewer.ShowWithTrainID(item.Train_ID);
				}
			}
			else if (listView2.Focused) {
				if (listView2.SelectedItems.Count > 0) {
					ListViewItem lvi = listView2.SelectedItems[0];
					Consist c = (Consist)lvi.Tag;
					parent.TimeTableViewer.ShowWithTrainID(c.ID);
				}
			}
		}

		/// <summary>
		/// A stopped consist is given a speed of 1; moving consists are left alone.
		/// </summary>
		private void moveTrainToolStripMenuItem_Click(object sender, EventArgs e) {
			if (listView2.Focused && (listView2.SelectedItems.Count > 0)) {
				ListViewItem lvi = listView2.SelectedItems[0];
				Consist c = lvi.Tag as Consist;
				if (c != null && c.Speed == 0) {
					c.Speed = 1;
				}
			}
		}

		private void toggleEmergencyBrakeToolStripMenuItem_Click(object sender, EventArgs e) {
			if (listView2.Focused && (listView2.SelectedItems.Count > 0)) {
				ListViewItem lvi = listView2.SelectedItems[0];
				Consist c = lvi.Tag as Consist;
				if (c != null) {
					if (c.EmergencyBrakeTriggered) {
						c.EmergencyBrakeTriggered = false;
					}
					else {
						c.EmergencyBrakeTriggered = true;
					}
				}
			}
		}

		/// <summary>
		/// One speedometer per consist, tracked in the parent's ActiveSpeedometers; a second
		/// request brings the existing one to the front.
		/// </summary>
		private void viewSpeedoToolStripMenuItem_Click(object sender, EventArgs e) {
			if (listView2.Focused && (listView2.SelectedItems.Count > 0)) {
				ListViewItem lvi = listView2.SelectedItems[0];
				Consist c = lvi.Tag as Consist;
				if (c != null) {
					if (!parent.ActiveSpeedometers.ContainsKey(c)) {
						Speedometer speedo = new Speedometer(simulation, c);
						speedo.MdiParent = parent;
						speedo.FormClosed += new FormClosedEventHandler(speedo_FormClosed);
						speedo.Show();
						parent.ActiveSpeedometers.Add(c, speedo);
					}
					else {
						parent.ActiveSpeedometers[c].BringToFront();
					}
				}
			}
		}

		/// <summary>
		/// Disposes the closed speedometer and removes its entry so the consist can get a new one.
		/// </summary>
		void speedo_FormClosed(object sender, FormClosedEventArgs e) {
			Speedometer s = sender as Speedometer;
			if (s != null) {
				if (parent.ActiveSpeedometers.ContainsKey(s.ShownTrain)) {
					Consist c = s.ShownTrain;
					parent.ActiveSpeedometers[c].Dispose();
					parent.ActiveSpeedometers.Remove(c);
				}
			}
		}

		private void viewTrackProfileToolStripMenuItem_Click(object sender, EventArgs e) {
			if (listView2.Focused && (listView2.SelectedItems.Count > 0)) {
				ListViewItem lvi = listView2.SelectedItems[0];
				Consist c = lvi.Tag as Consist;
				if (c != null) {
					Profiles p = new Profiles(simulation);
					p.Show();
					p.CurrentlyShown = c;
				}
			}
		}

		private void showTrainsInOutsideAreasToolStripMenuItem_Click(object sender, EventArgs e) {
			showTrainsInOutsideTracks = !showTrainsInOutsideTracks;
			FillCurrentTrains();
		}

		/// <summary>
		/// Hides the arrival/departure grouping item and checks the item matching the current
		/// GroupType.
		/// </summary>
		private void groupByToolStripMenuItem_DropDownOpening(object sender, EventArgs e) {
			arriveDepartToolStripMenuItem.Visible = false;
			group_areaToolStripMenuItem.Checked = GroupType == GroupingTypes.Location;
			group_destinationToolStripMenuItem.Checked = GroupType == GroupingTypes.Destination;
			group_typeToolStripMenuItem.Checked = GroupType == GroupingTypes.Type;
			arriveDepartToolStripMenuItem.Checked = GroupType == GroupingTypes.PlatformTimes;
			group_noneToolStripMenuItem.Checked = GroupType == GroupingTypes.None;
		}

		/// <summary>
		/// Each grouping choice stores its type and rebuilds the current list so groups and rows
		/// are reassigned.
		/// </summary>
		private void group_typeToolStripMenuItem_Click(object sender, EventArgs e) {
			GroupType = GroupingTypes.Type;
			FillCurrentTrains();
		}

		private void group_destinationToolStripMenuItem_Click(object sender, EventArgs e) {
			GroupType = GroupingTypes.Destination;
			FillCurrentTrains();
		}

		private void group_areaToolStripMenuItem_Click(object sender, EventArgs e) {
			GroupType = GroupingTypes.Location;
			FillCurrentTrains();
		}

		private void group_noneToolStripMenuItem_Click(object sender, EventArgs e) {
			GroupType = GroupingTypes.None;
			FillCurrentTrains();
		}

		private void group_directionToolStripMenuItem_Click(object sender, EventArgs e) {
			GroupType = GroupingTypes.Direction;
			FillCurrentTrains();
		}

		private void arriveDepartToolStripMenuItem_Click(object sender, EventArgs e) {
			GroupType = GroupingTypes.PlatformTimes;
			FillCurrentTrains();
		}

		private void showImportantTrainsOnlyToolStripMenuItem_Click(object sender, EventArgs e) {
			showImportantTrains = !showImportantTrains;
			FillCurrentTrains();
		}

		/// <summary>
		/// Total width of all columns but the last; 0 when there is only one column.
		/// </summary>
		private static int SumOfColumnsNMinusOne(SuperListView listView) {
			int sum = 0;
			for (int i = 0; i < listView.Columns.Count - 1; i++) {
				sum += listView.Columns[i].Width;
			}
			return sum;
		}
	}
}
