/*
 * Keeps two owner-drawn lists: timetable trains that have not spawned yet (listView1) and consists
 * now in the simulation (listView2), with a status label showing the selected train's
 * instructions. Most simulation events only set UpdateRequired, and the timer's time-change event
 * then rebuilds the current list; spawn events and a 30-second tick rebuild the upcoming list.
 * Each rebuild detaches its list's SelectedIndexChanged handler, restores the previous selection,
 * reattaches the handler and passes the rows to the multiplayer layer. Drawing colours rows by
 * delay and departure timing, and an 800 ms blink timer flips a flag that makes pre-departure rows
 * flash. Disconnect detaches the handlers and nulls simulation, so nothing that reads simulation
 * may run after it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Common.Helpers;
using Common.Multiplayer.MPTypes;
using Common.Widgets;
using RenviRen.Infrastructure;
using RenviRen.Simulation;
using RenviRen.TimeTable;
using RenviRen.Vehicles;
using RenviRen.Drivers;
using Compositing;
using System.Text;
using Direction = RenviRen.Vehicles.Direction;
using OnSpawn = RenviRen.TimeTable.OnSpawn;

namespace Signals_Basic.Forms
{
	public partial class CheatWindow :Form
	{
		/// <summary>
		/// Delay in minutes at or above which a current-train row is painted red in
		/// listView2_DrawSubItem; FillTrains also passes it to GetUnspawned.
		/// </summary>
		private const int LARGE_DELAY_THRESHOLD = 30;

		/// <summary>
		/// A current-train delay above this and below LARGE_DELAY_THRESHOLD paints the row yellow.
		/// For example, a delay of 15 gives yellow, 30 gives red, and exactly 10 keeps the stripe
		/// colour.
		/// </summary>
		private const int SMALL_DELAY_THRESHOLD = 10;

		/// <summary>
		/// Minimum wall-clock seconds between two resize relayouts allowed by ExceededDraws.
		/// </summary>
		private const double MIN_TIME_BETWEEN_DRAWS = 0.2d; // 5 draws possible per second

		/// <summary>
		/// When null, FillTrains leaves listView1 untouched and sends an empty upcoming array to
		/// multiplayer.
		/// </summary>
		private Schedule schedule;

		private Sim simulation;

		/// <summary>
		/// The same object as simulation.timer, kept in its own field so Disconnect can still
		/// detach from it.
		/// </summary>
		private SimTimer timer;
		/// <summary>
		/// Simulation time after which timer_OnTick next rebuilds the upcoming list.
		/// </summary>
		private DateTime updateTarget;

		/// <summary>
		/// Catenary icon drawn in column 2 of both lists for electric trains.
		/// </summary>
		private readonly Image CAT_IMAGE;
		/// <summary>
		/// Driver-status dots drawn in column 0 of listView2; listView2_DrawSubItem picks one per
		/// row.
		/// </summary>
		private readonly Image DOT_UNSTAFFED;
		private readonly Image DOT_ENGINEERING;
		private readonly Image DOT_IMMOVABLE;
		private readonly Image DOT_NORMAL;
		private readonly Image DOT_SHUNT;

		/// <summary>
		/// Toggled from the context menu; while false, FillCurrentTrains leaves out consists
		/// without a driver.
		/// </summary>
		private bool showUnstaffedTrains = false;

		/// <summary>
		/// Number of resize relayouts skipped by ExceededDraws since the last one that ran;
		/// ResizeEnd runs one final relayout if it is above zero.
		/// </summary>
		private int bypassedDraws;

		/// <summary>
		/// Row index per upcoming item, so that drawing each sub-item does not call IndexOf again.
		/// FillTrains clears it because it replaces every row.
		/// </summary>
		private Dictionary<ListViewItem, int> listView1Indices;

		/// <summary>
		/// Acceccs the <see cref="Common.Helpers.LocalizationAgent"/> attached to the simulation.
		/// </summary>
		public LocalizationAgent Loc
		{
			// Reads through simulation, so it cannot be used once Disconnect has set that field to
			// null.
			get { return simulation.Loc; }
		}

		/// <summary>
		/// Owning form; the menu actions use its ConsistViewer and TimeTableViewer.
		/// </summary>
		private readonly Main parent;

		/// <summary>
		/// Dirty flag. Simulation events set it, and FillCurrentTrains clears it at the end of each
		/// rebuild.
		/// </summary>
		private bool updateRequired;

		/// <summary>
		/// Sorter for listView2. Column clicks change its column and order.
		/// </summary>
		private SmartListViewSorter columnSorter;

		/// <summary>
		/// Wall-clock time of the last relayout that was allowed to run. MinValue lets the next one
		/// through at once.
		/// </summary>
		DateTime lastDrawTime = DateTime.MinValue;

		/// <summary>
		/// Subscribes to the simulation, schedule and timer, fills both lists and starts the blink
		/// timer. The dictionary and the sorter are created before the first fills because both
		/// fills use them.
		/// </summary>
		public CheatWindow(Sim simulation, Main parent)
		{
			// Must come first, because every later step touches the controls it creates.
			InitializeComponent();

			this.parent = parent;

			// Each saved placement value is applied only when its Valid() check passes; otherwise
			// the layout from InitializeComponent stays.
			if (Properties.Settings.Default.RememberWorkspace)
			{
				if (Properties.Settings.Default.UpcomingTrainsLocation.Valid())
					Location = Properties.Settings.Default.UpcomingTrainsLocation;
				if (Properties.Settings.Default.UpcomingTrainsSize.Valid())
					Size = Properties.Settings.Default.UpcomingTrainsSize;
				if (Properties.Settings.Default.UpcomingTrainsSplitter.Valid())
					splitContainer2.SplitterDistance = Properties.Settings.Default.UpcomingTrainsSplitter;
			}

			// Has to exist before FillTrains runs below, because FillTrains clears it.
			listView1Indices = new Dictionary<ListViewItem, int>();

			// Starts hidden; trainsContextMenu_Opening shows it for a single upcoming selection on
			// a certified server.
			spawnNowToolStripMenuItem.Visible = false;

			this.simulation = simulation;

			this.CAT_IMAGE = ((System.Drawing.Image)(simulation.rmSystem.GetObject("catenary")));

			// Each dot is copied into a Bitmap owned by this form, and the finalizer disposes it.
			DOT_UNSTAFFED = new Bitmap(Properties.Resources.dot_grey);
			DOT_ENGINEERING = new Bitmap(Properties.Resources.dot_orange);
			DOT_IMMOVABLE = new Bitmap(Properties.Resources.dot_red);
			DOT_NORMAL = new Bitmap(Properties.Resources.dot_green);
			DOT_SHUNT = new Bitmap(Properties.Resources.dot_purple);

			this.schedule = simulation.schedule;
			// Set to the current time, so the first OnTick with a later time rebuilds the upcoming
			// list.
			this.updateTarget = simulation.timer.Now;

			// A null schedule means there is no spawn subscription.
			if (this.schedule != null)
				this.schedule.OnSpawn += new OnSpawn(schedule_OnSpawn);

			// These four handlers only set UpdateRequired. A burst of events therefore leads to
			// one FillCurrentTrains call at the next time change instead of one per event.
			simulation.consistList.onCoupleUncouple += new UICoupleUncouple(consistList_onCoupleUncouple);
			simulation.OnDeSpawn += new RenviRen.Simulation.OnDespawn(simulation_OnDeSpawn);
			simulation.onConsistSpeedChange += new ConsistSpeedChange(simulation_onConsistSpeedChange);
			simulation.consistList.onConsistDriverChange += new OnConsistDriverChange(consistList_onConsistDriverChange);

			timer = simulation.timer;
			// OnTick drives the 30-second refresh of upcoming trains; onTimeChange drives the
			// deferred rebuild of current trains.
			timer.OnTick += new SimTimerTick(timer_OnTick);
			timer.onTimeChange += new TimeChange(timer_onTimeChange);

			splitContainer2.ControlBorders = SuperSplitter.Borders.Horizontal;

			// Saves keyboard focus when a splitter drag starts and restores it when the drag ends.
			splitContainer2.MouseDown += new MouseEventHandler(splitContainer_MouseDown);
			splitContainer2.MouseUp += new MouseEventHandler(splitContainer_MouseUp);

			simulation.trackOccupationChanged += new TrackOccupationChanged(simulation_trackOccupationChanged);

			// Attached before the first FillCurrentTrains, so the Sort call at the end of that
			// rebuild uses it.
			columnSorter = new SmartListViewSorter();
			this.listView2.ListViewItemSorter = columnSorter;

			FillTrains();

			FillCurrentTrains ();

			this.trainInfoLabel.Enabled = true;
			this.trainInfoLabel.Visible = true;
			this.trainInfoLabel.Text = "";

			// A WinForms timer ticks on the UI thread, so blinkTimer_Tick can read the list and
			// invalidate it directly.
			blinkTimer = new System.Windows.Forms.Timer();
			blinkTimer.Interval = 800;
			blinkTimer.Tick += blinkTimer_Tick;
			blinkTimer.Start();
		}

		/// <summary>
		/// Flipped on every blink tick. Pre-departure rows get PREDEPART_COLOR only while it is
		/// true, so they flash every 800 ms.
		/// </summary>
		private bool blink = false;
		System.Windows.Forms.Timer blinkTimer;

		/// <summary>
		/// Looks for any listed consist that sees a stop signal, is not in a timeout, and has its
		/// StationDepartTime in a window from two minutes ago to one minute ahead. It repaints the
		/// whole list once if one is found, and flips blink on every tick either way.
		/// </summary>
		private void blinkTimer_Tick(object sender, EventArgs e)
		{
			bool needUpdate = false;

			foreach (ListViewItem item in listView2.Items)
			{
				// Tags are null after Disconnect, so those rows are skipped.
				Consist con = item.Tag as Consist;
				if (con == null)
					continue;
				if (!con.ISeeASignalShowingStop)
					continue;
				// A TimeOut later than or equal to now means the consist is still busy, so it
				// cannot be in the departure window.
				if (con.TimeOut >= simulation.timer.Now)
					continue;
				// With a departure at 10:00:30: at 10:00:00 the offset is 0.5 and falls in the
				// first range; at 10:01:30 it is -1.0 and falls in the second; at 10:02:30 it is
				// -2.5 and causes no repaint.
				TimeSpan offset = con.StationDepartTime - simulation.timer.Now;
				if (offset.TotalMinutes >= 0 && offset.TotalMinutes <= 1)
				{
					needUpdate = true;
					break;
				}
				if (offset.TotalMinutes > -2 && offset.TotalMinutes < 0)
				{
					needUpdate = true;
					break;
				}
			}

			if (needUpdate)
			{
				// Invalidates the whole list, not a single row, so every row is redrawn with the
				// new blink value.
				listView2.Invalidate();
			}

			blink = !blink;
		}

		/// <summary>
		/// Detaches *most* event handlers. It's because this form still needs to receive events from regions
		/// where it is not connected. Simply showing or hiding the window will neither attach nor detach
		/// event handlers.
		/// </summary>
		public void Disconnect()
		{
			// Removing with a fresh delegate works because delegates compare equal when target and
			// method match.
			if (this.schedule != null)
				this.schedule.OnSpawn -= new OnSpawn(schedule_OnSpawn);

			// Tags are cleared before the items are removed, so no row still refers to a consist
			// or a timetable entry.
			foreach (ListViewItem l in listView1.Items)
			{
				l.Tag = null;
			}

			foreach (ListViewItem l in listView2.Items)
			{
				l.Tag = null;
			}

			this.listView1.Items.Clear();
			this.listView2.Items.Clear();

			simulation.consistList.onCoupleUncouple -= new UICoupleUncouple(consistList_onCoupleUncouple);
			simulation.OnDeSpawn -= new RenviRen.Simulation.OnDespawn(simulation_OnDeSpawn);
			simulation.onConsistSpeedChange -= new ConsistSpeedChange(simulation_onConsistSpeedChange);

			timer.OnTick -= new SimTimerTick(timer_OnTick);
			timer.onTimeChange -= new TimeChange(timer_onTimeChange);

			splitContainer2.MouseDown -= new MouseEventHandler(splitContainer_MouseDown);
			splitContainer2.MouseUp -= new MouseEventHandler(splitContainer_MouseUp);

			simulation.trackOccupationChanged -= new TrackOccupationChanged(simulation_trackOccupationChanged);
			
			// After this, FillTrains, FillCurrentTrains, Loc and the draw handlers would all
			// dereference a null simulation.
			this.schedule = null;
			this.simulation = null;
		}

		/// <summary>
		/// Rebuilds current trains only if some event has marked them stale since the last rebuild;
		/// FillCurrentTrains clears the flag.
		/// </summary>
		private void timer_onTimeChange(object sender, TimeChangeEventArgs e)
		{
			if (UpdateRequired)
			{
				FillCurrentTrains();
			}
		}

		public bool UpdateRequired
		{
			get { return updateRequired; }
			set { updateRequired = value; }
		}

		/// <summary>
		/// Cleans up allocated resources relating to images
		/// </summary>
		~CheatWindow()
		{
			// Each image is disposed in its own try, so a failure on one does not stop the others
			// from being released.
			try { CAT_IMAGE.Dispose(); }
			catch { }

			try { DOT_UNSTAFFED.Dispose(); }
			catch { }

			try { DOT_ENGINEERING.Dispose(); }
			catch { }

			try { DOT_IMMOVABLE.Dispose(); }
			catch { }

			try { DOT_NORMAL.Dispose(); }
			catch { }

			try { DOT_SHUNT.Dispose(); }
			catch { }
		}

		/// <summary>
		/// This handler and the three below it only mark the current list as stale;
		/// timer_onTimeChange does the rebuild.
		/// </summary>
		void simulation_onConsistSpeedChange(Consist train)
		{
			UpdateRequired = true;
		}

		void simulation_trackOccupationChanged(Track track)
		{
			UpdateRequired = true;
		}

		void consistList_onCoupleUncouple()
		{
			UpdateRequired = true;
		}

		void consistList_onConsistDriverChange(Consist consist)
		{
			UpdateRequired = true;
		}

		/// <summary>
		/// For example, the first tick past 12:00:00 rebuilds the list and sets the next target to
		/// 12:00:30; ticks before that do nothing.
		/// </summary>
		private void timer_OnTick(object sender, EventArgs e)
		{
			if (updateTarget < timer.Now)
			{
				// 30 seconds after the upcoming trains function will refresh the trains because they may have become stale
				updateTarget = timer.Now.AddSeconds(30);
				FillTrains();
			}
		}

		/// <summary>
		/// A spawn moves a train from the upcoming list to the current list, so both are rebuilt at
		/// once instead of waiting for the dirty flag.
		/// </summary>
		private void schedule_OnSpawn(Consist spawned, DateTime time)
		{
			FillTrains();
			FillCurrentTrains();
		}

		/// <summary>
		/// Despawn only marks the list stale; the row disappears at the next time change.
		/// </summary>
		private void simulation_OnDeSpawn(Consist consist)
		{
			UpdateRequired = true;
		}

		/// <summary>
		/// Rebuilds listView1 from schedule.GetUnspawned. It restores the selection by entry-point
		/// time, fills the two ETA columns, updates the status label and passes a TrainUpcoming per
		/// row to multiplayer.
		/// </summary>
		private void FillTrains()
		{
			// Collected even when schedule is null, so multiplayer then gets an empty array.
			List<TrainUpcoming> upcomingTrains = new List<TrainUpcoming>();

			// The rows are about to be replaced, so cached indices would point at the wrong items.
			listView1Indices.Clear();

			// Remove handlers because we don't want a storm of unnecessary handlers being called
			listView1.SelectedIndexChanged -= new EventHandler(listView1_SelectedIndexChanged);

			if (this.schedule != null)
			{
				// Remember the selection so it can be restored after the list is rebuilt
				object[] previousSelectedInfo = null;
				// The saved tag is compared by its first element, the entry-point time.
				if (listView1.SelectedItems.Count > 0)
					previousSelectedInfo = ((object[])listView1.SelectedItems[0].Tag);

				// Generate us a lovely list of what is says is upcoming
				List<TimeTableItem> upcomingTrainsList = schedule.GetUnspawned(LARGE_DELAY_THRESHOLD, Properties.Settings.Default.MinCheatWindowTrainsExpert);
				listView1.BeginUpdate();
				listView1.Items.Clear();

				foreach (TimeTableItem el in upcomingTrainsList)
				{
					// ExpectedTime drives the displayed time and the ETA. EntryPoint_time is the
					// selection key and the time used for colouring.
					DateTime time = el.ExpectedTime;
					ListViewItem traintime = new ListViewItem(time.ToString("HH:mm"));

					VehiclePhysics physics = simulation.consistList.ConsistPhysics(el.TrainModel);

					// Tag layout read by drawing and the menu handlers: [0] entry-point time, [1]
					// physics, [2] the timetable entry itself.
					object[] aTag = new object[] { el.EntryPoint_time, physics, el };

					traintime.Tag = aTag;

					// Matching uses EntryPoint_time alone, so any entry with the same entry-point
					// time counts as the previous selection.
					if (previousSelectedInfo != null && ((DateTime)previousSelectedInfo[0]) == el.EntryPoint_time)
					{
						traintime.Selected = true;
					}

					// Train ID
					if (el.FAC)
						traintime.SubItems.Add(el.Train_ID + " FAC");
					else
						traintime.SubItems.Add(el.Train_ID);

					// Train type
					traintime.SubItems.Add(el.Train_Type);

					// From
					traintime.SubItems.Add(StringHelper.TitleCase(simulation.NeighbourName(el.EntryPoint)));

					// ETA
					TimeSpan expectIn = el.ExpectedTime - simulation.timer.Now;
					// A delay of at least one minute with arrival under 20 minutes away shows "+N"
					// and the entry time in brackets. A delay with arrival 20 to 30 minutes away
					// shows "delayed" and the expected time. Anything else shows "on time". For
					// example, MinutesDelayed 4.6 with 12 minutes to go gives "+5"; with 25
					// minutes to go it gives "delayed".
					if (el.MinutesDelayed >= 1 && expectIn.TotalMinutes < 20)
					{
						// The train has been delayed already:
						if (el.MinutesDelayed < 999)
							traintime.SubItems.Add("+" + (int)Math.Round(el.MinutesDelayed, 0));
						else
							traintime.SubItems.Add(Loc.Get(21099, "unknown delay"));
						// The bracketed time is the entry-point time, not the expected time.
						traintime.SubItems.Add("(" + DateHelper.FormatTime(el.EntryPoint_time) + ")");

					}
					else if (el.MinutesDelayed >= 1 && expectIn.TotalMinutes <= 30)
					{
						// The train is expected to be delayed
						traintime.SubItems.Add(Loc.Get(21100, "delayed"));
						traintime.SubItems.Add(DateHelper.FormatTime(el.ExpectedTime));
					}
					else
					{

						// We got bugger all information on this one - arriving on time then!
						traintime.SubItems.Add(Loc.Get(2, "on time"));
						traintime.SubItems.Add(DateHelper.FormatTime(el.ExpectedTime));
					}

					listView1.Items.Add(traintime);

					// Electric status is read from the vehicles for Direction.Right. The
					// TrainUpcoming below reuses the row text of columns 1, 3, 4 and 5, so it
					// matches what is shown, including the FAC suffix.
					bool electric = simulation.schedule.GetVehicles(el, Direction.Right).IsElectricTrain;

					// "TrainID", "type", "from", "ETA", "ETASecondColumn", "eletric"
					upcomingTrains.Add(new TrainUpcoming(el.ExpectedTime, traintime.SubItems[1].Text, el.Train_Type, traintime.SubItems[3].Text, traintime.SubItems[4].Text, traintime.SubItems[5].Text, electric));
				}
				listView1.EndUpdate();

				// The label follows listView1's selection first; it is cleared only when neither
				// list has a selection.
				if (listView1.SelectedItems.Count > 0)
				{
					object[] selectedInformation = ((object[])listView1.SelectedItems[0].Tag);
					trainInfoLabel.Text = ((TimeTableItem)selectedInformation[2]).TrainInstructions;
				}
				else if (listView2.SelectedItems.Count == 0)
				{
					trainInfoLabel.Text = "";
				}

			} // end of if (this.schedule != null)

			// Re-attach handlers which were detached at the beginning of this function
			listView1.SelectedIndexChanged += new EventHandler(listView1_SelectedIndexChanged);

			// Runs even when schedule is null.
			simulation.multiplayer.SetUpcomingTrains(upcomingTrains.ToArray());
		}

		/// <summary>
		/// Rebuilds listView2 from a snapshot of the consist list. For each consist it builds a
		/// location text and a single status phrase. It skips unstaffed consists unless they are
		/// shown, restores the selection by reference, re-sorts, clears the dirty flag and
		/// publishes to multiplayer if that is enabled.
		/// </summary>
		private void FillCurrentTrains()
		{
			List<TrainCurrent> currentTrains = new List<TrainCurrent>();

			// Remove this handler in case it triggers during complex updates of items
			listView2.SelectedIndexChanged -= new EventHandler (listView2_SelectedIndexChanged);

			// Record their selection state
			Consist selectedConsist = null;
			// The selection is kept as the Consist reference and matched again below by identity.
			if (listView2.SelectedItems.Count > 0)
				selectedConsist = (Consist)listView2.SelectedItems[0].Tag;

			// Generate us a list of trains from the consist list
			listView2.BeginUpdate();
			listView2.Items.Clear();
			// The rows are built from this array, not from the live collection.
			Consist[] trains = simulation.consistList.ToArray();

			// One builder is reused for the location and for every status phrase; setting Length
			// to 0 empties it between uses.
			StringBuilder scratch = new StringBuilder();
			foreach (Consist con in trains)
			{
				String secondaryMessage = "";
				scratch.Length = 0;

				// Terminated consists and consists on no track get no row.
				if (!con.Terminated && con.On.Count > 0)
				{
					// The location comes from the last track. A block section is shown in
					// brackets, plus a platform abbreviation in (-X-), for example "(A) (-2-)".
					// Spawn points and stacks show FriendlyName. Other tracks show UILocation,
					// unless the expert setting is on or UILocation is empty.
					if (con.On.Last.IsBlockSection)
					{
						scratch.Append("(");
						scratch.Append(con.On.Last.BlockSection.Description);
						scratch.Append(")");

						if (con.On.Last.HasPlatform)
						{
							scratch.Append(" (-");
							scratch.Append(con.On.Last.Platform.Abbr);
							scratch.Append("-)");
						}
					}
					else if (con.On.Last.TrackType == Track.Type.SpawnPoint)
					{
						scratch.Append(con.On.Last.FriendlyName);
						// Cannot add a platform in this instance
					}
                    else if (con.On.Last.IsStack)
					{
						scratch.Append(con.On.Last.FriendlyName);
						// Cannot add a platform in this instance
					}
					else if (Properties.Settings.Default.TrainLocationExpert || (string.IsNullOrEmpty(con.UILocation)))
						scratch.Append(con.On.Last.FriendlyName);
					else
						scratch.Append(con.UILocation);

					// The item's own text is column 0, which stays empty and holds the driver dot,
					// so the first added sub-item lands in column 1.
					ListViewItem lvi = new ListViewItem();

					if (con.FAC)
						lvi.SubItems.Add(con.ID);
					else
						lvi.SubItems.Add(con.ID);
					lvi.SubItems.Add(con.Train_Type);
					lvi.SubItems.Add(scratch.ToString());
					scratch.Length = 0;

					// The status checks run in order, and each match overwrites secondaryMessage,
					// so the last matching check wins. Limits are in km/h and are divided by 3.6
					// to compare with Speed. For example, MaxSpeed 100 gives 27.78 × 0.95 = 26.39,
					// so Speed 27 shows "Max Speed" unless a later check matches.
					if (con.Speed > (con.On.Last.MaxSpeed / 3.6) * 0.95)
					{
						scratch.Length = 0; scratch.Append(Loc.Get(10003, "Max Speed"));
						secondaryMessage = scratch.ToString();
					}

					// Uses the same 95% rule against MaxTechAllowed; when both match, "Full Speed"
					// wins because it comes later.
					if (con.Speed > (con.MaxTechAllowed / 3.6)*0.95)
					{
						scratch.Length = 0; scratch.Append(Loc.Get(3, "Full Speed"));
						secondaryMessage = scratch.ToString();
					}

					// A band from 10.5545 to 12, which is about 38 to 43 km/h. A speed from 10 up
					// to 10.5545 matches neither this check nor Very Slow.
					if (con.Speed > 10.5545 && con.Speed < 12)
					{
						scratch.Length = 0; scratch.Append(Loc.Get(4, "Slow"));
						secondaryMessage = scratch.ToString();
					}

					// Very Slow applies only in Mode.Motoring. A train below 10 in another mode keeps
					// any earlier message.
					if (con.Speed < 10 && con.ConsistMode == Mode.Motoring)
					{
						scratch.Length = 0; scratch.Append(Loc.Get(5, "Very Slow"));
						secondaryMessage = scratch.ToString();
					}

					// Overrides any speed phrase above.
					if (con.Vehicles.IsPropelled)
					{
						scratch.Length = 0; scratch.Append(Loc.Get(100078u, "Propelled"));
						secondaryMessage = scratch.ToString();
					}

					// Any consist in Coasting counts; PowerlessCoasting counts only for electric
					// trains.
					if ((con.ConsistMode == Mode.PowerlessCoasting && con.Vehicles.IsElectricTrain) || (con.ConsistMode == Mode.Coasting))
					{
						scratch.Length = 0; scratch.Append(Loc.Get(6, "Coasting"));
						secondaryMessage = scratch.ToString();
					}

					// Overrides every phrase set above it.
					if (con.RunningOnSight || con.CurrentAlarmState == AlarmState.AlarmReceived)
					{
						scratch.Length = 0; scratch.Append(Loc.Get(7, "Restricted Speed"));
						secondaryMessage = scratch.ToString();
					}
					
					// A stationary consist gets its phrase rebuilt from the checks in this block;
					// each later check there overrides the earlier ones.
					if (con.Speed == 0)
					{
						// "Standing" means it is held by the emergency brake or an alarm;
						// otherwise the phrase is Waiting or Stopped, with an optional signal
						// glyph.
						if (con.EmergencyBrakeTriggered || con.CurrentAlarmState == AlarmState.AlarmToStop || con.IndependentAlarmStop)
						{
							scratch.Length = 0; scratch.Append(Loc.Get(8, "Standing"));
							secondaryMessage = scratch.ToString();
						}
						else
						{
                            scratch.Length = 0;
                            // The signal glyph goes on the side the train faces: before the text
                            // when Left, after it when Right, matching the <<- and ->>
                            // arrows added below. A distance of 0 or more than 20 shows no glyph.
                            if (con.CurrentDirection == Direction.Left && con.DistanceToNextSignal <= 20 && con.DistanceToNextSignal > 0)
                            {
                                scratch.Append(" o-[ ");
                            }

                            // Waiting while a timeout is still running, otherwise Stopped. For
                            // example, facing Left with DistanceToNextSignal 15 and no timeout
                            // gives " o-[ Stopped".
                            if (con.TimeOut > simulation.timer.Now)
                            {
                                scratch.Append(Loc.Get(100089u, "Waiting"));
                            }
                            else
                            {
							    scratch.Append(Loc.Get(9, "Stopped"));
                            }

                            if (con.CurrentDirection == Direction.Right && con.DistanceToNextSignal <= 20 && con.DistanceToNextSignal > 0)
                            {
                                scratch.Append(" ]-o");
                            }
                            secondaryMessage = scratch.ToString();
						}

						// Overrides the Standing, Waiting or Stopped phrase.
						if (con.ConsistMode == Mode.NoPower && con.Vehicles.IsElectricTrain)
						{
							scratch.Length = 0; scratch.Append(Loc.Get(11110, "no power"));
							secondaryMessage = scratch.ToString();
						}

						// Departing takes priority over the platform phrases in the else branch.
						if (con.ConsistMode == Mode.Departing)
						{
							scratch.Length = 0;
							// "Departing" only for a passenger train with a real platform at
							// either end; every other case says "starting".
							if (con.Vehicles.IsPassengerTrain())
							{
								if (con.On.First.IsRealPlatform || con.On.Last.IsRealPlatform) scratch.Append(Loc.Get(100087u, "Departing"));
								else scratch.Append(Loc.Get(100088u, "starting"));
							}
							else scratch.Append(Loc.Get(100088u, "starting"));

							secondaryMessage = scratch.ToString();
						}
						else if (con.On.First.HasPlatform && con.HasDriver)
						{
							// For a passenger train at a real platform: "at platform (HH:mm)"
							// while the departure time is now or later, and "Ready for Dep." once
							// it has passed. For example, a departure at 14:05 shows "at platform
							// (14:05)" at 14:03 and "Ready for Dep." at 14:06.
							if (con.Vehicles.IsPassengerTrain())
							{
								if (con.On.First.IsRealPlatform || con.On.Last.IsRealPlatform)
								{
                                    scratch.Length = 0; scratch.Append(Loc.Get(74, "at platform"));
                                    if (con.StationDepartTime >= simulation.timer.Now)
                                    {
                                        scratch.Append(" (");
										scratch.Append (con.StationDepartTime.ToString ("HH:mm"));
										scratch.Append (")");
                                    }
                                    else
                                    {
                                        scratch.Length = 0; scratch.Append(Loc.Get(100100u, "Ready for Dep."));
                                    }
                                    secondaryMessage = scratch.ToString();
								}
							}
							else
							{
								// Non-passenger consists: a future time shows it, and a past time
								// shows "Ready for Dep.". When StationDepartTime is MaxValue or
								// MinValue, the else branch sets IsAllowedToDepartEarly on the
								// consist and leaves the phrase unchanged. Building this list
								// therefore writes to simulation state.
								if (con.StationDepartTime != DateTime.MaxValue && con.StationDepartTime > simulation.timer.Now)
								{
                                    scratch.Length = 0;
									scratch.Append(Loc.Get(100086u, "at platform"));
                                    scratch.Append(" (");
									scratch.Append(con.StationDepartTime.ToString("HH:mm"));
									scratch.Append(")");
									secondaryMessage = scratch.ToString();
								}
								else if (con.StationDepartTime != DateTime.MinValue && con.StationDepartTime <= simulation.timer.Now)
								{
                                    scratch.Length = 0; scratch.Append(Loc.Get(100100u, "Ready for Dep."));
									secondaryMessage = scratch.ToString();
								}
								else
								{
									// The freight train has been authorised for immediate departure, so we don't mention that
									con.IsAllowedToDepartEarly = true;
								}
							}
						}

						// Overrides the platform phrases.
						if (con.ConsistMode == Mode.ReleasingBrakes)
						{
							scratch.Length = 0; scratch.Append(Loc.Get(22, "Releasing Brakes"));
							secondaryMessage = scratch.ToString();
						}

                        // The four timed activities are shown only while TimeOut is still in the
                        // future, and each overrides the phrases before it.
                        if (con.TimeOut > simulation.timer.Now)
                        {
                            if (con.ConsistMode == Mode.BrakeTesting)
							{
                                scratch.Length = 0; scratch.Append(Loc.Get(100080u, "Brake Test"));
                                secondaryMessage = scratch.ToString();
                            }

                            if (con.ConsistMode == Mode.ChangingDirection)
							{
                                scratch.Length = 0; scratch.Append(Loc.Get(100081u, "Changing Direction"));
                                secondaryMessage = scratch.ToString();
                            }

                            if (con.ConsistMode == Mode.SwitchingCab)
							{
                                scratch.Length = 0; scratch.Append(Loc.Get(100082u, "Switching Cab"));
                                secondaryMessage = scratch.ToString();
                            }

                            if (con.ConsistMode == Mode.Uncoupling)
							{
                                scratch.Length = 0; scratch.Append(Loc.Get(100083u, "Uncoupling"));
                                secondaryMessage = scratch.ToString();
                            }
                        }

						// Overrides every phrase above except the last two checks.
						if (con.DriverCommunication)
						{
							scratch.Length = 0; scratch.Append(Loc.Get(76, "at telephone"));
							secondaryMessage = scratch.ToString();
						}

                        // These are the final checks for a stationary consist: "Cars only" wins
                        // over "No Driver".
                        if (con.Vehicles.IsCarsOnly)
						{
                            scratch.Length = 0; scratch.Append(Loc.Get(100079u, "Cars only"));
                            secondaryMessage = scratch.ToString();
						}
						else if (!con.HasDriver)
						{
							scratch.Length = 0; scratch.Append(Loc.Get(11111, "No Driver"));
							secondaryMessage = scratch.ToString();
						}
					}
					else
					{
						// A moving consist under emergency brake shows "Incident". Otherwise
						// "Releasing Brakes" and then "Backing up" are checked, and "Backing up"
						// wins when both match.
						if (con.EmergencyBrakeTriggered)
						{
							scratch.Length = 0; scratch.Append(Loc.Get(10, "Incident"));
							secondaryMessage = scratch.ToString();
						}
						else
						{
							if (con.ConsistMode == Mode.ReleasingBrakes)
							{
								scratch.Length = 0; scratch.Append(Loc.Get(22, "Releasing Brakes"));
								secondaryMessage = scratch.ToString();
							}

							if (con.IsBackingUp)
							{
								scratch.Length = 0; scratch.Append(Loc.Get(100101u, "Backing up"));
								secondaryMessage = scratch.ToString();
							}
						}
					}

					// Right rows get ->> and Left rows <<- before the status. If the
					// first track is a spawn point and has a spawn stack on the right (Right) or
					// left (Left), shunting replaces the status.
					if (con.CurrentDirection == Direction.Right)
					{
						// Shunts coming this way are read from right to left, not left to right
						if (con.On.First.TrackType == Track.Type.SpawnPoint && con.On.First.SpawnStackRight != null)
						{
							// The word shunting replaces both the arrow and the status phrase.
							lvi.SubItems.Add(Loc.Get(100077u, "shunting"));
						}
						else
						{
							// For example, "->> Slow"; when no check matched, the column shows
							// just "->> ".
							lvi.SubItems.Add("->> " + secondaryMessage);
						}
					}
					else
					{
						if (con.On.First.TrackType == Track.Type.SpawnPoint && con.On.First.SpawnStackLeft != null)
						{
							lvi.SubItems.Add(Loc.Get(100077u, "shunting"));
						}
						else
						{
							lvi.SubItems.Add("<<- " + secondaryMessage);
						}
					}
					// Columns 5 to 7 hold destination, next stop and delay text.
					lvi.SubItems.Add(con.HeadedTowards);
					lvi.SubItems.Add(con.NextStop);
					lvi.SubItems.Add(con.CurrentDelayString);

					// Reduces to HasDriver or showUnstaffedTrains.
					if (con.HasDriver || (con.HasDriver == false && showUnstaffedTrains == true))
					{
						// Identity comparison. If the previously selected consist is no longer
						// listed, nothing is selected.
						if (((object)selectedConsist) == ((object)con))
						{
							lvi.Selected = true;
						}
						lvi.Tag = con;

						listView2.Items.Add(lvi);

						// TrainCurrent takes the text of columns 1 to 6 plus the numeric delay and
						// the electric flag; it is built only when multiplayer is enabled.
						if (simulation.Multiplayer.Enabled)
						{
							currentTrains.Add(new TrainCurrent(lvi.SubItems[1].Text,
								lvi.SubItems[2].Text,
								lvi.SubItems[3].Text,
								lvi.SubItems[4].Text,
								lvi.SubItems[5].Text,
								lvi.SubItems[6].Text,
								con.CurrentDelay,
								con.Vehicles.IsElectricTrain));
						}
					}
				}
			}
			listView2.EndUpdate();

			// Same label rule as in FillTrains, but with listView2's selection first.
			if (listView2.SelectedItems.Count > 0)
				trainInfoLabel.Text = ((Consist)listView2.SelectedItems[0].Tag).TrainInstructions;
			else if (listView1.SelectedItems.Count == 0)
					trainInfoLabel.Text = "";

			// Ensure the selected item is visible
			foreach (ListViewItem l in this.listView2.Items)
			{
				// Scrolls only to the first selected row.
				if (l.Selected)
				{
					l.EnsureVisible();
					break;
				}
			}

			// Reattached after the items are final, so setting Selected during the rebuild raised
			// no handler call.
			listView2.SelectedIndexChanged += new EventHandler (listView2_SelectedIndexChanged);

			// Reapplies the column and order currently held by columnSorter.
			listView2.Sort();

			// Events arriving after this point set the flag again for the next time change.
			UpdateRequired = false;

			if (simulation.Multiplayer.Enabled)
			{
				simulation.Multiplayer.SetCurrentTrains(currentTrains.ToArray());
			}
		}

		/// <summary>
		/// OwnerDraw is on, so headers need DrawDefault to be painted at all.
		/// </summary>
		private void listView1_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
		{
			e.DrawDefault = true;
		}

		private void listView2_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
		{
			e.DrawDefault = true;
		}

		/// <summary>
		/// Left empty: rows are painted in listView1_DrawSubItem.
		/// </summary>
		private void listView1_DrawItem(object sender, DrawListViewItemEventArgs e)
		{
		}

		/// <summary>
		/// The first call for an item does a linear IndexOf and stores the result; later calls
		/// reuse it until FillTrains clears the cache.
		/// </summary>
		private int CachedIndexList1(ListViewItem listViewItem)
		{
			if (!this.listView1Indices.ContainsKey(listViewItem))
				this.listView1Indices.Add(listViewItem, this.listView1.Items.IndexOf(listViewItem));

			return this.listView1Indices[listViewItem];
		}

		/// <summary>
		/// Light green used for flashing pre-departure rows in listView2.
		/// </summary>
		private static Color PREDEPART_COLOR = Color.FromArgb(180, 253, 127);


		/// <summary>
		/// Paints one cell of an upcoming row: background by time to entry, row stripe and
		/// selection, then the catenary icon and the text.
		/// </summary>
		private void listView1_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
		{
			int itemIndex = CachedIndexList1(e.Item);

			object[] aTag = ((object[])e.Item.Tag);

			DateTime scheduledTime = (DateTime)aTag[0];
			TimeTableItem ttInfo = (TimeTableItem)aTag[2];

			// Measured against the entry-point time, not the expected time. For example, entry at
			// 10:04 and now 10:00 gives 4 minutes, which is highlighted; past times are negative
			// and also under 5.
			TimeSpan expectIn = scheduledTime - simulation.timer.Now;
			SolidBrush background;

			if (expectIn.TotalMinutes < 5)
			{
				// Red when the schedule recorded that this train could not spawn, yellow
				// otherwise.
				if (ttInfo.CouldNotSpawn)
					background = new SolidBrush(Color.FromArgb(253, 157, 127));
				else
					background = new SolidBrush(Color.FromArgb(253, 237, 127));
			}
			else
			{
                    // Odd rows are light grey and even rows white, using the cached index.
                    if (itemIndex % 2 != 0)
					background = new SolidBrush(Color.FromArgb(246, 246, 246));
				else
					background = new SolidBrush(Color.FromArgb(255, 255, 255));
			}

			if (listView1.SelectedItems.Contains(e.Item))
			{
				// Selected rows use the chosen colour darkened by Operations.Darken with factor
				// 0.75.
				background = new SolidBrush(Operations.Darken(background.Color, 0.75));
			}

			e.Graphics.FillRectangle(background, e.Bounds);

			background.Dispose();

			// Column 2 is the type column. The icon sits 3 px in, and the text there starts at 15
			// px instead of 5 so it clears the icon.
			if (e.ColumnIndex == 2 && simulation.schedule.GetVehicles(ttInfo, Direction.Right).IsElectricTrain)
			{
				e.Graphics.DrawImage(CAT_IMAGE, new Point(e.Bounds.X + 3, e.Bounds.Y));
			}

			SolidBrush foreColor = new SolidBrush(listView1.ForeColor);
			try
			{
				int pad = 5;
				if (e.ColumnIndex == 2)
					pad = 15;

				e.Graphics.DrawString(e.SubItem.Text, listView1.Font, foreColor, new PointF(e.Bounds.X + pad, e.Bounds.Y));
			}
			finally
			{
				foreColor.Dispose();
			}
		}

		/// <summary>
		/// Ensures that the ListView does not redraw itself unnecessarily.
		/// It does this by delaying the firing of the draw function so that less draws are called.
		/// It is usually preferable to call DoLastDraw at some time after this function is called.
		/// </summary>
		/// <returns>True if the draw should be skipped because the last one was too recent.</returns>
		private bool ExceededDraws()
		{
			// For example, with the last allowed run at t = 0, a call at 0.1 s returns true and
			// bypassedDraws becomes 1, while a call at 0.25 s returns false and resets the
			// timestamp.
			DateTime now = DateTime.Now;
			// Ensure we haven't done any other drawing that was too recent.
			if ((now - lastDrawTime).TotalSeconds > MIN_TIME_BETWEEN_DRAWS)
			{
				lastDrawTime = DateTime.Now;
				return false;
			}

			bypassedDraws++;
			return true;
		}

		/// <summary>
		/// Handles the DrawSubItem event
		/// Use this function to set the colour of the row, which because its owner drawn needs to be done manually
		/// </summary>
		private void listView2_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
		{
			// Every listView2 row has a Consist tag set in FillCurrentTrains until Disconnect
			// clears it.
			Consist train = (Consist)e.Item.Tag;

			// Only draw the item if it was not asking for a default draw
			if (e.ItemState != 0)
			{
				// Looked up for each sub-item; this list has no index cache.
				int itemIndexInListView = listView2.Items.IndexOf(e.Item);
				// Item index is the same for all subitems, but depending on the route, sub item index can vary

				// Give every second line a slightly different colour to make it easier to read which row goes with which item.
				Color background = SystemColors.Window;

				// Same row striping as listView1.
				if (itemIndexInListView % 2 != 0)
				{
					background = Color.FromArgb(246, 246, 246);
				}
				else
				{
					background = Color.FromArgb(255, 255, 255);
				}

                // With DelayFullRowHighlight on, the delay colour fills the whole row; otherwise
                // only the last column, which shows the delay. For example, a delay of 15 gives
                // yellow and 45 gives red.
                if (Properties.Settings.Default.DelayFullRowHighlight || e.ColumnIndex == listView2.Columns.Count - 1)
				{
					if (train.CurrentDelay > SMALL_DELAY_THRESHOLD && train.CurrentDelay < LARGE_DELAY_THRESHOLD)
					{
						background = Color.FromArgb(253, 237, 127);
					}
					else if (train.CurrentDelay >= LARGE_DELAY_THRESHOLD)
					{
						background = Color.FromArgb(253, 157, 127);
					}
				}

                // Minutes until StationDepartTime. From 0 to 1 minute ahead, while blink is on, at
                // a stop signal on a real platform, the row turns light green, so it flashes in
                // step with blinkTimer.
                TimeSpan trainTime = train.StationDepartTime - simulation.timer.Now;
                if (trainTime.TotalMinutes >= 0 && trainTime.TotalMinutes <= 1 && blink && train.ISeeASignalShowingStop && train.On.Last.IsRealPlatform)
                {
                    background = PREDEPART_COLOR;
                }

				// For a stopped train at a real platform facing a stop signal, more than 1 and
				// less than 2 minutes past departure gives yellow, and more than 2 gives red. For
				// example, 1.5 minutes late gives yellow and 3 gives red. These override the delay
				// and pre-departure colours; selection darkening is applied last.
				if (train.Speed == 0 && train.On.Last != null && train.On.Last.IsRealPlatform && train.ISeeASignalShowingStop)
				{
					if (trainTime.TotalMinutes < -1 && trainTime.TotalMinutes > -2)
					{
						background = Color.FromArgb(253, 237, 127);
					}
					else if (trainTime.TotalMinutes < -2)
					{
						background = Color.FromArgb(253, 157, 127);
					}
				}
           
				if (listView2.SelectedItems.Contains(e.Item))
				{
					background = Operations.Darken(background, 0.75);
				}

				using (SolidBrush bgBrush = new SolidBrush(background))
				{
					e.Graphics.FillRectangle (bgBrush, e.Bounds);
				}

				if (e.ColumnIndex == 2 && ((Consist)e.Item.Tag).Vehicles.IsElectricTrain)
				{
					e.Graphics.DrawImage (CAT_IMAGE, new Point (e.Bounds.X + 3, e.Bounds.Y));
				}

				using(SolidBrush foreColor = new SolidBrush (listView2.ForeColor))
				{
					int pad = 5;
					if (e.ColumnIndex == 2)
						pad = 15;

					e.Graphics.DrawString(e.SubItem.Text,
						listView2.Font,
						foreColor,
						new PointF (e.Bounds.X + pad, e.Bounds.Y));

					// Create the dot typically displayed before a driver's name
					if (e.ColumnIndex == 0)
					{

						// The first match wins: grey when unstaffed, red under emergency brake,
						// green for a train movement, purple for a shunt movement, and then by
						// DriverType. With no match, no dot is drawn.
						Image driverImage = null;
						if (!train.HasDriver)
						{   // Unstaffed train
							driverImage = DOT_UNSTAFFED;
						}
						else if (train.EmergencyBrakeTriggered)
						{
							driverImage = DOT_IMMOVABLE;
						}
						else if (train.IsTrainMovement)
						{
							driverImage = DOT_NORMAL;
						}
						else if (train.IsShuntMovement)
						{
							driverImage = DOT_SHUNT;
						}
						else if (train.DriverType == Driver.Type.Train)
						{
							driverImage = DOT_NORMAL;
						}
						else if (train.DriverType == Driver.Type.Shunt)
						{
							driverImage = DOT_SHUNT;
						}
						else if (train.DriverType == Driver.Type.Engineering)
						{
							driverImage = DOT_ENGINEERING;
						}

						if (driverImage != null)
						{
							e.Graphics.DrawImage(driverImage, new Point(e.Bounds.X + 3, e.Bounds.Y));
						}
					}
				}
			}
		}

		/// <summary>
		/// The control that had keyboard focus when a splitter drag began.
		/// </summary>
		private Control focused;
		private void splitContainer_MouseDown(object sender, MouseEventArgs e)
		{
			focused = getFocused(this.Controls);
		}

		/// <summary>
		/// Returns the control that has focus, descending into whichever child contains it; returns
		/// null when none in the collection has focus.
		/// </summary>
		private static Control getFocused(Control.ControlCollection controls)
		{
			foreach (Control cont in controls)
			{
				if (cont.Focused)
					return cont;
				if (cont.ContainsFocus)
					return getFocused(cont.Controls);
			}
			return null;
		}

		private void splitContainer_MouseUp(object sender, MouseEventArgs e)
		{
			// Gives focus back to the control that had it before the drag, then forgets it.
			if (focused != null)
			{
				focused.Focus();
				focused = null;
			}
		}

		private void CheatWindow_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Only assigns the placement values; these are the same settings the constructor
			// reads.
			if (Properties.Settings.Default.RememberWorkspace)
			{
				Properties.Settings.Default.UpcomingTrainsLocation = this.Location;
				Properties.Settings.Default.UpcomingTrainsSize = this.Size;
				Properties.Settings.Default.UpcomingTrainsSplitter = splitContainer2.SplitterDistance;
			}

			// A close by the user hides the window instead, so its subscriptions stay in place and
			// it can be shown again; any other close reason goes ahead.
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				this.Hide();
			}
		}

		private void CheatWindow_Shown(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Acts on whichever list has focus. An upcoming row is shown from timetable data, with its
		/// planned stops passed twice and no history; a current row uses the live consist's
		/// physics, vehicles and stop lists.
		/// </summary>
		private void viewConsistToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.listView1.Focused)
			{
				if (this.listView1.SelectedItems.Count > 0)
				{
					ListViewItem lvi = this.listView1.SelectedItems[0];
					object[] previousSelectedInfo = ((object[])lvi.Tag);

					TimeTableItem item = (TimeTableItem)previousSelectedInfo[2];

					// The entry track's SpawnDirection decides the vehicle order; any value other
					// than Right means Left.
					Track entryPoint = simulation.TrackByDescription(item.EntryPoint);
					Direction dir = Direction.Left;
					if (entryPoint.SpawnDirection == RenviRen.Direction.Right)
					{
						dir = Direction.Right;
					}

					RollingStockList rsl = simulation.schedule.GetVehicles (item, dir);					

					// ModifyPhysics adjusts a new VehiclePhysics built from the model's physics,
					// not the object that ConsistPhysics returned.
					VehiclePhysics consistInformation = new VehiclePhysics(simulation.consistList.ConsistPhysics(item.TrainModel));
					Consist.ModifyPhysics(consistInformation, rsl);

					// For example, "(A - B)".
					String startToEnd = "(" + item.Start_NX + " - " + item.End_NX + ")";

					this.parent.ConsistViewer.ShowConsist(item.Train_ID, startToEnd, dir, consistInformation, rsl, item.PlatformStops.ToArray(), item.PlatformStops.ToArray(), null);
					this.parent.ConsistViewer.Show();
					this.parent.ConsistViewer.BringToFront();
				}
			}
			else if (this.listView2.Focused)
			{
				if (this.listView2.SelectedItems.Count > 0)
				{
					ListViewItem lvi = this.listView2.SelectedItems[0];
					Consist cons = (Consist)lvi.Tag;

					String startToEnd = "";

					// The range is shown only when both ends are known; otherwise it is empty.
					if (!String.IsNullOrEmpty(cons.EndNX) && !String.IsNullOrEmpty(cons.StartNX))
					{
						startToEnd = "(" + cons.StartNX + " - " + cons.EndNX + ")";
					}

					this.parent.ConsistViewer.ShowConsist(cons.ID, startToEnd, cons.CurrentDirection, cons.Physics, cons.Vehicles, cons.PlatformStopsActual.ToArray(), cons.PlatformStops.ToArray(), cons.PlatformStopsHistory.ToArray());

					this.parent.ConsistViewer.Show();
					this.parent.ConsistViewer.BringToFront();
				}
			}
		}

		/// <summary>
		/// Updates the label, repaints so the darkened selection shows, and clears any selection in
		/// the other list.
		/// </summary>
		private void listView1_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.listView1.SelectedItems.Count > 0)
			{
				object[] selectedInformation = ((object[])this.listView1.SelectedItems[0].Tag);
				trainInfoLabel.Text = ((TimeTableItem)selectedInformation[2]).TrainInstructions;
			}
			else if (listView2.SelectedItems.Count == 0)
			{
				trainInfoLabel.Text = "";
			}
			this.listView1.Invalidate();
			this.listView2.SelectedItems.Clear();
		}

		private void listView2_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.listView2.SelectedItems.Count > 0)
			{
				trainInfoLabel.Text = ((Consist)this.listView2.SelectedItems[0].Tag).TrainInstructions;
			}
			else if (listView1.SelectedItems.Count == 0)
			{
				trainInfoLabel.Text = "";
			}
			this.listView2.Invalidate();
			this.listView1.SelectedItems.Clear();
		}

		private void listView1_MouseDown(object sender, MouseEventArgs e)
		{
			// Focus matters because the menu handlers check Focused to decide which list to act
			// on. Selecting the row under the cursor when nothing is selected lets a right-click
			// pick a row before the menu opens.
			this.listView1.Focus();
			if (this.listView1.SelectedItems.Count == 0)
			{
				ListViewItem item = this.listView1.GetItemAt(e.Location.X, e.Location.Y);
				if (item != null)
					item.Selected = true;
			}
		}

		private void listView2_MouseDown(object sender, MouseEventArgs e)
		{
			this.listView2.Focus();
			if (this.listView2.SelectedItems.Count == 0)
			{
				ListViewItem item = this.listView2.GetItemAt(e.Location.X, e.Location.Y);
				if (item != null)
					item.Selected = true;
			}
		}

		private void CheatWindow_ResizeBegin(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Throttled; CheatWindow_ResizeEnd catches up on any relayout skipped here.
		/// </summary>
		private void CheatWindow_SizeChanged(object sender, EventArgs e)
		{
			if (!ExceededDraws())
				ConfigureListViews();
		}

		private void CheatWindow_ResizeEnd(object sender, EventArgs e)
		{
			if (bypassedDraws > 0)
				DoLastDraw();
		}

		/// <summary>
		/// Stretches the last column of each list so that all columns fill the list's width.
		/// </summary>
		private void ConfigureListViews()
		{
			// For example, a list 500 px wide whose other columns add up to 380 px gets a last
			// column of 118 px.
			listView1.Columns[listView1.Columns.Count - 1].Width = listView1.Width - SumOfColumnsNMinusOne(this.listView1) - 2;
			listView2.Columns[listView2.Columns.Count - 1].Width = listView2.Width - SumOfColumnsNMinusOne(this.listView2) - 2;
		}

		/// <summary>
		/// Performs the draw that was skipped by ExceededDraws, and resets the drawing barrier
		/// so the next draw is allowed immediately.
		/// </summary>
		private void DoLastDraw()
		{
			// Clearing lastDrawTime lets the next SizeChanged relayout run at once.
			if (this.bypassedDraws > 0)
			{
				this.bypassedDraws = 0;
				lastDrawTime = DateTime.MinValue;
				ConfigureListViews();
			}
		}

		/// <summary>
		/// Moves the entry time to 5 seconds from now and rebuilds the list.
		/// </summary>
		private void spawnNowToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.listView1.Focused)
			{
				if (this.listView1.SelectedItems.Count > 0)
				{
					ListViewItem lvi = this.listView1.SelectedItems[0];
					object[] previousSelectedInfo = ((object[])lvi.Tag);

					TimeTableItem item = (TimeTableItem)previousSelectedInfo[2];

					item.EntryPoint_time = simulation.timer.Now.AddSeconds(5);
					FillTrains();
				}
			}
		}

		/// <summary>
		/// Marks the timetable entry Stale and rebuilds the list.
		/// </summary>
		private void cancelArrivalToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.listView1.Focused)
			{
				if (this.listView1.SelectedItems.Count > 0)
				{
					ListViewItem lvi = this.listView1.SelectedItems[0];
					object[] previousSelectedInfo = ((object[])lvi.Tag);

					TimeTableItem item = (TimeTableItem)previousSelectedInfo[2];

					item.Stale = true;
					FillTrains();
				}
			}
		}

		/// <summary>
		/// Sets up the shared menu for the list it opened on. On listView1 it shows only when
		/// exactly one row is selected and is cancelled otherwise. On listView2 it always opens;
		/// the move and brake items appear only on a certified server, and View Consist only for a
		/// single selection.
		/// </summary>
		private void trainsContextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			ContextMenuStrip cms = sender as ContextMenuStrip;
			if (cms.SourceControl == listView1)
			{
				showTrainsToolStripMenuItem.Visible = false;
				moveTrainToolStripMenuItem.Visible = false;
				toggleEmergencyBrakeToolStripMenuItem.Visible = false;

				if (this.listView1.SelectedItems.Count == 1)
				{
					if (this.simulation.IsRunningCertifiedServer)
					{
						this.spawnNowToolStripMenuItem.Visible = true;
						this.cancelArrivalToolStripMenuItem.Visible = true;
					}
					this.cancelArrivalToolStripMenuItem.Visible = true;
					this.viewConsistToolStripMenuItem.Visible = true;
					return;
				}
				e.Cancel = true;
			}
			else
			{
				this.spawnNowToolStripMenuItem.Visible = false;
				this.cancelArrivalToolStripMenuItem.Visible = false;

				if (this.simulation.IsRunningCertifiedServer)
				{
					splitter.Visible = true;
					moveTrainToolStripMenuItem.Visible = true;
					toggleEmergencyBrakeToolStripMenuItem.Visible = true;

					if (this.listView2.SelectedItems.Count == 1)
					{
						Consist con = listView2.SelectedItems[0].Tag as Consist;
						if (con != null)
						{
							// Enabled only for a stopped consist, matching the Speed == 0 check in
							// moveTrainToolStripMenuItem_Click.
							if (con.Speed == 0)
								moveTrainToolStripMenuItem.Enabled = true;
							else
								moveTrainToolStripMenuItem.Enabled = false;

							toggleEmergencyBrakeToolStripMenuItem.Enabled = true;

							if (con.EmergencyBrakeTriggered)
								toggleEmergencyBrakeToolStripMenuItem.Text = simulation.Loc.Get(100090u, "Cancel Emergency Brake");
							else
								toggleEmergencyBrakeToolStripMenuItem.Text = simulation.Loc.Get(100091u, "Apply Emergency Brake");
						}
						else
						{
							// The selected row has no Consist tag.
							moveTrainToolStripMenuItem.Enabled = false;
							toggleEmergencyBrakeToolStripMenuItem.Visible = false;
						}
					}
				}
				else
				{
					splitter.Visible = false;
					moveTrainToolStripMenuItem.Visible = false;
					toggleEmergencyBrakeToolStripMenuItem.Visible = false;
				}

				// The item's label reflects the current state of showUnstaffedTrains.
				showTrainsToolStripMenuItem.Visible = true;
                if (showUnstaffedTrains)
                {
                    showTrainsToolStripMenuItem.Text = simulation.Loc.Get(100084u, "Hide Unstaffed Trains");
                }
				else
                {
                    showTrainsToolStripMenuItem.Text = simulation.Loc.Get(100085u, "Show Unstaffed Trains");
			    }

				if (this.listView2.SelectedItems.Count == 1)
				{
					this.viewConsistToolStripMenuItem.Visible = true;
					return;
				}
				else
				{
					this.viewConsistToolStripMenuItem.Visible = false;
				}
			}
		}

		private void showTrainsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Flips the flag and rebuilds at once instead of waiting for the dirty flag.
			showUnstaffedTrains = !(showUnstaffedTrains);

			FillCurrentTrains();
		}

		/// <summary>
		/// Clicking the sorted column again reverses its order; clicking another column sorts that
		/// column in ascending order.
		/// </summary>
		void listView2_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// Set the column sorter for sorting when a column is clicked.
			if (e.Column == columnSorter.SortColumn)
			{
				// Reverse the current sort direction for this column.
				if (columnSorter.Order == SortOrder.Ascending)
				{
					columnSorter.Order = SortOrder.Descending;
				}
				else
				{
					columnSorter.Order = SortOrder.Ascending;
				}
			}
			else
			{
				// Set the column number that is to be sorted; default to ascending.
				columnSorter.SortColumn = e.Column;
				columnSorter.Order = SortOrder.Ascending;
			}

			// Perform the sort with these new sort options.
			listView2.Sort();
		}

		private void listView1_Resize(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Sums the widths of all columns except the last; gives 0 when there is only one column.
		/// </summary>
		private static int SumOfColumnsNMinusOne(SuperListView listView)
		{
			int x = 0;
			for (int i = 0; i < listView.Columns.Count-1;i++)
			{
				x += listView.Columns[i].Width;
			}
			return x;
		}

		private void listView2_Resize(object sender, EventArgs e)
		{
		}

		private void listView2_DrawItem(object sender, DrawListViewItemEventArgs e)
		{
		}

		private void viewTimeTableToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Opens the timetable viewer at the selected train's ID, taken from the timetable
			// entry or the live consist depending on which list has focus.
			if (this.listView1.Focused)
			{
				if (this.listView1.SelectedItems.Count > 0)
				{
					ListViewItem lvi = this.listView1.SelectedItems[0];
					object[] previousSelectedInfo = ((object[])lvi.Tag);

					TimeTableItem item = (TimeTableItem)previousSelectedInfo[2];

					parent.TimeTableViewer.ShowWithTrainID(item.Train_ID);
				}
			}
			else if (this.listView2.Focused)
			{
				if (this.listView2.SelectedItems.Count > 0)
				{
					ListViewItem lvi = this.listView2.SelectedItems[0];
					Consist cons = (Consist)lvi.Tag;

					parent.TimeTableViewer.ShowWithTrainID(cons.ID);
				}
			}
		}

		/// <summary>
		/// Nudges a stopped consist by setting its Speed to 1; a moving consist is left alone.
		/// </summary>
		private void moveTrainToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.listView2.Focused)
			{
				if (this.listView2.SelectedItems.Count > 0)
				{
					ListViewItem lvi = this.listView2.SelectedItems[0];
					Consist con = lvi.Tag as Consist;
					if (con != null && con.Speed == 0)
						con.Speed = 1;
				}
			}
		}

		/// <summary>
		/// Flips EmergencyBrakeTriggered on the selected consist; the menu text set in
		/// trainsContextMenu_Opening names the action this performs.
		/// </summary>
		private void toggleEmergencyBrakeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.listView2.Focused)
			{
				if (this.listView2.SelectedItems.Count > 0)
				{
					ListViewItem lvi = this.listView2.SelectedItems[0];
					Consist con = lvi.Tag as Consist;

					if (con != null)
					{
						if (con.EmergencyBrakeTriggered)
							con.EmergencyBrakeTriggered = false;
						else
							con.EmergencyBrakeTriggered = true;
					}
				}
			}
		}
	}
}
