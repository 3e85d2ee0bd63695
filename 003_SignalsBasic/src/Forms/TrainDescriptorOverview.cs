/*
 * Shows four train-descriptor schematic screens, each built from an SVG panel resource, next to a
 * dispatcher timetable pane, and lets the user type a train number and click a track or section
 * label to assign it. The constructor loads each graphic and its render pipeline, then connects
 * SVG groups to simulation tracks and sections through trackIndex and sectionIndex, writes the
 * initial descriptors, and queues a render. Track and section change events rewrite the matching
 * element's TextOverride and set UpdateRequired, which re-renders the current screen unless
 * Locked. Finished bitmaps go to the canvas when they belong to CurrentIndex and are copied to any
 * network endpoint mapped to that screen's one-based number. When multiplayer is enabled,
 * descriptor texts and dispatcher rows are also sent through simulation.Multiplayer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Common.svgops;
using RenviRen;
using Common.svgops.Elements;
using Common.Stopwatch;
using Common.Helpers;
using RenviRen.Simulation;
using RenviRen.Infrastructure;
using RenviRen.Vehicles;
using Common.Network;
using Signals_Basic.Forms.ToolStrips;
using Common.Multiplayer.MPTypes;
using RenviRen.GamePlay.DispatcherSystem;
using System.Xml.XPath;
using System.Media;

namespace Signals_Basic.Forms {
	public class TrainDescriptorOverview : Form {

		/// <summary>
		/// Sizes the per-screen arrays and bounds the per-screen loops; definitions and viewRects
		/// also hold four entries, and the four screen buttons map to indexes 0 to 3.
		/// </summary>
		private const int NUM_UI_SCREENS = 4;
		/// <summary>
		/// Zoom limits are checked before multiplying, so Scale can overshoot once: at 0.49 a
		/// zoom-in step gives 0.49 * 1.08 = 0.5292, and only further zoom-in is then refused.
		/// </summary>
		private const float MAXZOOM = 0.5F;
		private const float MINZOOM = 0.01F;
		private const float ZOOMSTEP = 0.08F;
		private const float DEFAULTSCALE = 0.0386F;

		/// <summary>
		/// Passed to the SVGraphic constructor in LoadGraphic for every schematic screen.
		/// </summary>
		private const float PRIMARY_SCALE_FACTOR = 8F;

		/// <summary>
		/// Dispatcher zoom limits, checked before multiplying in the same way as the schematic
		/// limits.
		/// </summary>
		private const float DISPATCHER_MAXZOOM = 2F;
		private const float DISPATCHER_MINZOOM = 0.01F;
		private const float DISPATCHER_ZOOMSTEP = 0.04F;

		/// <summary>
		/// Indexed by screen number; each lockObjs entry is created in LoadGraphic, handed to that
		/// screen's RenderPipeline, and held by Dragging while the zoom point is moved.
		/// </summary>
		SVGraphic[] graphic = new SVGraphic[NUM_UI_SCREENS];
		RenderPipeline[] pipeline = new RenderPipeline[NUM_UI_SCREENS];
		object[] lockObjs = new object[NUM_UI_SCREENS];

		/// <summary>
		/// One bitmap per dispatcher index, created on first RenderDispatcher at the dispatcher
		/// canvas size and reused for every later render of that index.
		/// </summary>
		Dictionary<int, Bitmap> dispatcherBackBuffer = new Dictionary<int, Bitmap>();


		/// <summary>
		/// Applied to every group of every schematic and dispatcher graphic in Connect.
		/// </summary>
		readonly Color NORMAL_SCHEMATIC_COLOR = Color.FromArgb(255, 127, 50);

		readonly Color BACKGROUND = Color.FromArgb(0, 0, 0);

		/// <summary>
		/// Resource names read from simulation.rmPanel by LoadGraphic, one per screen index.
		/// </summary>
		string[] definitions = new string[] {
			"TNV_hgl1_DEF",
			"TNV_hgl2_DEF",
			"TNV_hgl3_DEF",
			"TNV_hgl4_DEF"
		};

		float scale = DEFAULTSCALE;
		/// <summary>
		/// Default zoom point for schematic screens; used by the reset button and as
		/// InitialZoomPoint when no saved point is valid.
		/// </summary>
		PointF CENTER_POINT = new PointF(-6440 ,-2845);
		float dispatcher_scale = 0.03F;
		/// <summary>
		/// Written into each dispatcher generator's graphic on every RenderDispatcher call.
		/// </summary>
		PointF DISPATCHER_CENTER_POINT = new PointF(-6400, -4960);

		/// <summary>
		/// Per screen, maps a Track to the SVG group whose ID is exactly "TRACK_" plus the track's
		/// Description; filled by Connect and read by the hit tests, FindTrain and the change
		/// handler.
		/// </summary>
		Dictionary<int, Dictionary<Track, Group>> trackIndex
			= new Dictionary<int, Dictionary<Track, Group>>();

		/// <summary>
		/// Per screen, maps a Section to a TNVSection holding every SVG group whose ID starts with
		/// "ABS_" plus the section's Description.
		/// </summary>
		Dictionary<int, Dictionary<Section, TNVSection>> sectionIndex
			= new Dictionary<int, Dictionary<Section, TNVSection>>();







		/// <summary>
		/// Holds the title set by InitializeComponent so SetFormTitle can append the screen
		/// description without it piling up on each switch.
		/// </summary>
		string FormName = "";
		/// <summary>
		/// Panel-view regions tested in order by simulation_onPanelViewLocationChange; the first
		/// one containing the point wins, so a point inside one of the first three selects that one
		/// even though the fourth spans all of them.
		/// </summary>
		Rectangle[] viewRects = new Rectangle[]{
			new Rectangle( 0, 0, 2531, 381 ),
			new Rectangle(2532, 0, 2039, 381 ),
			new Rectangle(4571, 0, 2017, 381 ),
			new Rectangle( 0, 0, 6588, 381 )
		};

		/// <summary>
		/// Matches Common.svgops.Render.ToBitmap so it can be handed to each RenderPipeline.
		/// </summary>
		internal delegate Bitmap RenderToBitmap(SVGraphic graphic, float scale);

		/// <summary>
		/// Order matters: graphics and pipelines must exist before Connect, Connect must fill the
		/// indexes before InitDescriptors reads them, and only then is the first render queued.
		/// </summary>
		public TrainDescriptorOverview(Sim simulation, Main parent) {
			InitializeComponent();
			FormName = Text;

			// Sets both time boxes read-only and then sets their background back to the window
			// color.
			futureTime.ReadOnly = true;
			pastTime.ReadOnly = true;
			futureTime.BackColor = SystemColors.Window;
			pastTime.BackColor = SystemColors.Window;

			this.parent = parent;
			this.simulation = simulation;
			imageTransmitter = new Dictionary<NetworkEndPoint, ImageTransmitter>();

			customFontFamily = new CustomFontFamily(Signals_Basic.Properties.Resources.MonospaceTypewriter);

			panel.BackColor = BACKGROUND;
			panel1.BackColor = BACKGROUND;
			hand = CustomCursors.CreateCursor(Properties.Resources.hand, 0, 0);
			grab = CustomCursors.CreateCursor(Properties.Resources.grab, 0, 0);
			placeTrainNum = CustomCursors.CreateCursor(Properties.Resources.place_trainnum, 0, 0);

			// AllowScrolling follows the fixButton check state; the button itself is only shown
			// when the TNVAutoSwitchExpert setting is on.
			AllowScrolling = fixButton.Checked;
			fixButton.Visible = Signals_Basic.Properties.Settings.Default.TNVAutoSwitchExpert;

			// Defaults are set first and each saved workspace value replaces its default only when
			// it passes Is.Valid.
			Scale = DEFAULTSCALE;
			Dispatcher_Scale = 0.03F;
			InitialZoomPoint = CENTER_POINT;
			if (Signals_Basic.Properties.Settings.Default.RememberWorkspace) {
				if (Is.Valid(Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewLocation)) {
					Location = Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewLocation;
				}
				if (Is.Valid(Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewSize)) {
					Size = Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewSize;
				}
				if (Is.Valid(Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewSplitter)) {
					tnvSplitter.SplitterDistance = Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewSplitter;
				}
				if (Is.Valid(Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewTNVScale)) {
					Scale = Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewTNVScale;
				}
				if (Is.Valid(Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewDispatcherScale)) {
					Dispatcher_Scale = Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewDispatcherScale;
				}
				if (Is.Valid(Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewZoomPoint)) {
					InitialZoomPoint = Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewZoomPoint;
				}
			}
			hoverHint.Text = "";
			findButton.Visible = false;
			foundTrainLocationLabel.Visible = false;
			panel.Cursor = hand;
			// The blank bitmap gives canvas.Image a non-null value, which RenderImmediate needs
			// before it draws anything.
			CenterCanvas();
			CenterDispatcherCanvas();
			canvas.Image = new Bitmap(canvas.Width, canvas.Height);
			MouseWheel += new MouseEventHandler(panel_MouseWheel);
			for (int i = 0; i < NUM_UI_SCREENS; i++) {
				LoadGraphic(i, definitions[i]);
			}
			// Each Connect call also recolors every dispatcher generator's groups, so that part
			// runs once per screen.
			for (int i = 0; i < NUM_UI_SCREENS; i++) {
				Connect(i);
			}
			simulation.onPanelViewLocationChange += new Sim.PanelViewLocationChange(simulation_onPanelViewLocationChange);
			//We need this or else the panel descriptors don't show.
			InitDescriptors();
			for(int i = 0; i < NUM_UI_SCREENS; i++) {
				Render(i);
			}

			//Setup the dispatcher.
			List<int> savedDispatcherTimes = new List<int>(Common.Serialization.CommonConversions.DeserializeInt(
				Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewDispatcherRanges));

			// Saved times are stored as (future, past) pairs in enumeration order, so dispIndex
			// steps by two: saved [20, 5, 30, 10] gives the first screen 20 and 5 and the second
			// 30 and 10, each clipped to the box's range; a missing entry leaves that time
			// unchanged.
			Dictionary<int, DispatcherScreen>.Enumerator ee = simulation.DispatcherScreens.GetEnumerator();
			int dispIndex = 0;
			while (ee.MoveNext()) {
				ee.Current.Value.onUpdate += new DispatcherScreen.OnUpdate(DispatcherScreen_onUpdate);
				
				if (savedDispatcherTimes.Count > dispIndex) {
					ee.Current.Value.FutureTrainsTime = (int)MathHelper.Clip(savedDispatcherTimes[dispIndex], futureTime.Minimum, futureTime.Maximum);
				}
				if (savedDispatcherTimes.Count > dispIndex + 1) {
					ee.Current.Value.HistoryTrainsTime = (int)MathHelper.Clip(savedDispatcherTimes[dispIndex + 1], pastTime.Minimum, pastTime.Maximum);
				}
				ee.Current.Value.Init();
				dispIndex += 2;
			}

			// forceChange stops the ValueChanged handlers from writing the value back and
			// re-rendering while the boxes are synced to the current screen.
			forceChange = true;
			futureTime.Value = simulation.DispatcherScreenGenerators[CurrentIndex].Screen.FutureTrainsTime;
			pastTime.Value = simulation.DispatcherScreenGenerators[CurrentIndex].Screen.HistoryTrainsTime;
			forceChange = false;

			SetFormTitle();
		}

		/// <summary>
		/// Switches screens only when the expert setting is on and scrolling is allowed; a point
		/// already on the current screen's rectangle leaves everything as is, and a point in no
		/// rectangle does nothing.
		/// </summary>
		void simulation_onPanelViewLocationChange(Point point) {
			if (Signals_Basic.Properties.Settings.Default.TNVAutoSwitchExpert) {
				if (AllowScrolling) {
					for (int i = 0; i < viewRects.Length; i++) {
						if (viewRects[i].Contains(point)) {
							if (CurrentIndex == i) {
								break; //No need to change...
							}
							currentIndex = i;
							SwitchScreen(false);
							return;
						}
					}
				}
			}
		}


		/// <summary>
		/// Subtracts one from ScreenID to get the generator index, so ScreenID 1 renders generator
		/// 0.
		/// </summary>
		void DispatcherScreen_onUpdate(DispatcherScreen sender) {
			RenderDispatcher(sender.ScreenID - 1);
		}

		/// <summary>
		/// Writes zoom point, canvas half sizes and Dispatcher_Scale into the generator on every
		/// call, so each generator renders with the current shared settings, then draws into the
		/// reusable back buffer.
		/// </summary>
		void RenderDispatcher(int index) {
			if (!dispatcherBackBuffer.ContainsKey(index)) {
				dispatcherBackBuffer.Add(index, null);
			}
			if (dispatcherBackBuffer[index] == null) {
				dispatcherBackBuffer[index] = new Bitmap(canvasDispatcher.Width, canvasDispatcher.Height);
			}
			simulation.DispatcherScreenGenerators[index].Graphic.ZoomPoint = DISPATCHER_CENTER_POINT;
			simulation.DispatcherScreenGenerators[index].Graphic.CanvasHalfHeight = canvasDispatcher.Height / 2;
			simulation.DispatcherScreenGenerators[index].Graphic.CanvasHalfWidth = canvasDispatcher.Width / 2;
			simulation.DispatcherScreenGenerators[index].Scale = Dispatcher_Scale;
			simulation.DispatcherScreenGenerators[index].Render(dispatcherBackBuffer[index]);

			// Rows are collected from both panels only when multiplayer is enabled, since only the
			// multiplayer send below uses them.
			List<DispatcherItem> items = new List<DispatcherItem>();
			if (simulation.Multiplayer.Enabled) {
				foreach (DispatcherScreen.Item item in simulation.DispatcherScreenGenerators[index].Screen.LeftPanel) {
					items.Add(new DispatcherItem(index, DispatcherColumn.Left, item.trainID, item.location, item.arrive, item.depart,
						item.delay, item.delayLocation, item.strikeThrough));
				}

				foreach (DispatcherScreen.Item item in simulation.DispatcherScreenGenerators[index].Screen.RightPanel) {
					items.Add(new DispatcherItem(index, DispatcherColumn.Right, item.trainID, item.location, item.arrive, item.depart,
						item.delay, item.delayLocation, item.strikeThrough));
				}
			}

			// Non-current screens only update their own back buffer; the shown image is the same
			// bitmap object that later renders of this index draw into.
			if (index == CurrentIndex) {
				canvasDispatcher.Image = dispatcherBackBuffer[index];
			}

			// BypassMultiPlayer is raised around zoom and screen-switch renders so view-only
			// changes do not send dispatcher rows.
			if (!BypassMultiPlayer && simulation.Multiplayer.Enabled) {
				int futureTime = simulation.DispatcherScreenGenerators[index].Screen.FutureTrainsTime;
				int pastTime = simulation.DispatcherScreenGenerators[index].Screen.HistoryTrainsTime;
				string bottom0 = simulation.DispatcherScreenGenerators[index].Bottom0.Value;
				string bottom1 = simulation.DispatcherScreenGenerators[index].Bottom1.Value;

				simulation.Multiplayer.SetDispatcherItems(index, items.ToArray(), futureTime, pastTime, bottom0, bottom1);
			}
		}

		private void CenterCanvas() {
			// Integer division centers the canvas; a canvas larger than the panel gets a negative
			// offset, e.g. panel width 800 and canvas width 1000 gives X = -100.
			canvas.Location = new Point((panel.Width - canvas.Width) / 2, (panel.Height - canvas.Height) / 2);
		}

		private void CenterDispatcherCanvas() {
			canvasDispatcher.Location = new Point((panel1.Width - canvasDispatcher.Width) / 2, (panel1.Height - canvasDispatcher.Height) / 2);
		}

		/// <summary>
		/// Adding to trackIndex throws on a duplicate key, so Connect must run only once per screen
		/// index.
		/// </summary>
		public void Connect(int index) {
			foreach (Group group in graphic[index].Groups) {
				group.DrawColor = NORMAL_SCHEMATIC_COLOR;
				group.TextColor = NORMAL_SCHEMATIC_COLOR;
				group.LineWidth = 10;
				if (customFontFamily.Valid) {
					group.FontFamily = customFontFamily.Family;
				}
				else {
					group.FontFamily = FontFamily.GenericMonospace;
				}
			}

			if (!trackIndex.ContainsKey(index))
				trackIndex.Add(index, new Dictionary<Track, Group>());
			if (!sectionIndex.ContainsKey(index))
				sectionIndex.Add(index, new Dictionary<Section, TNVSection>());

			//Track interfaces
			for (int i = 0; i < simulation.tracks.Count; i++) {
				// Looked up per track; FindGroup upper-cases group IDs, so any top-level group
				// whose ID begins with descriptors in any case matches.
				Group group = FindGroup(graphic[index], "DESCRIPTORS");
				if (group != null) {
					//Find the group which represents this track
					Group trackFound = group.SubGroups.Find(delegate(Group probablyMatch) {
						return probablyMatch.ID == "TRACK_" + simulation.tracks[i].Description;
					});
					// Each matched track subscribes once per screen it appears on, which
					// Disconnect mirrors by removing the handler once per screen.
					if (trackFound != null) {
						trackIndex[index].Add(simulation.tracks[i], trackFound);
						simulation.tracks[i].onTrainDescriptorChange += new OnTrainDescriptorChange(TrainDescriptorOverview_onTrainDescriptorChange);
						foreach (Element element in trackFound.Elements) {
							element.AllowsTextOverride = true;
						}
					}
				}
			}

			//Section interfaces
			for (int i = 0; i < simulation.sections.Count; i++) {
				Group group = FindGroup(graphic[index], "DESCRIPTORS");
				if (group != null) {
					//Find the group which represents this section
					List<Group> SectionsFound = group.SubGroups.FindAll(delegate(Group probablyMatch) {
						// A prefix match, so one section can own several numbered groups, all
						// collected into one list.
						return probablyMatch.ID.StartsWith("ABS_" + simulation.sections[i].Description);
					});
					if (SectionsFound.Count > 0) {
						Section section = simulation.sections[i];
						// The TNVSection is created once per screen and section; Add appends the
						// matched groups to it.
						if (!sectionIndex[index].ContainsKey(section)) {
							sectionIndex[index].Add(section, new TNVSection(section));
						}
						sectionIndex[index][section].Add(SectionsFound);
						sectionIndex[index][section].descriptorChange += Section_DescriptorOverview;
						foreach (Group sectionGroup in SectionsFound) {
							foreach (Element element in sectionGroup.Elements) {
								element.AllowsTextOverride = true;
							}
						}
					}
				}
			}

			//Let us change the colors on these signals...
			foreach (DispatcherScreenGenerator generator in simulation.DispatcherScreenGenerators.Values) {
				foreach (Group group in generator.Graphic.Groups) {
					group.DrawColor = NORMAL_SCHEMATIC_COLOR;
					group.TextColor = NORMAL_SCHEMATIC_COLOR;
					group.LineWidth = 8;
					if (customFontFamily.Valid) {
						group.FontFamily = customFontFamily.Family;
					}
					else {
						group.FontFamily = FontFamily.GenericMonospace;
					}
				}
			}
		}

		/// <summary>
		/// Returns the first top-level group whose upper-cased ID starts with p, or null; p must
		/// itself be upper case to match anything.
		/// </summary>
		private static Group FindGroup(SVGraphic sVGraphic, string p) {
			Group found = null;
			foreach (Group group in sVGraphic.Groups) {
				if (group.ID.ToUpper().StartsWith(p)) {
					found = group;
					break;
				}
			}
			return found;
		}

		/// <summary>
		/// Updates every screen that maps this track to a group with exactly one element, writing
		/// the clipped ID, and sets UpdateRequired so the current screen re-renders unless Locked.
		/// </summary>
		void TrainDescriptorOverview_onTrainDescriptorChange(Track track) {
			for (int i = 0; i < NUM_UI_SCREENS; i++) {
				if (track != null && trackIndex.ContainsKey(i) && trackIndex[i].ContainsKey(track))
					if (trackIndex[i][track].Elements.Count == 1) { //Should not ever have more than one.
						trackIndex[i][track].Elements[0].TextOverride = Clip(track.UI_Train_ID);
						if (simulation.Multiplayer.Enabled) {
							simulation.Multiplayer.SetDescriptor(i, trackIndex[i][track].ID, trackIndex[i][track].Elements[0].TextOverride);
						}
						UpdateRequired = true;
					}
			}
		}

		/// <summary>
		/// Keeps the last six characters: "ABC12345" becomes "C12345"; null or empty gives an empty
		/// string.
		/// </summary>
		private static string Clip(string p) {
			if (string.IsNullOrEmpty(p)) {
				return string.Empty;
			}
			if (p.Length > 6) {
				return p.Substring(p.Length - 6, 6);
			}
			return p;
		}

		/// <summary>
		/// Requires Connect to have run for all four screens, since trackIndex[i] and
		/// sectionIndex[i] are read without a key check.
		/// </summary>
		private void InitDescriptors() {
			for (int i = 0; i < NUM_UI_SCREENS; i++) {
				foreach (Track track in simulation.tracks) {
					if (trackIndex[i].ContainsKey(track) && trackIndex[i][track].Elements.Count == 1) {
						// Writes UI_Train_ID as is, without passing it through Clip as the change
						// handler does.
						trackIndex[i][track].Elements[0].TextOverride = track.UI_Train_ID;
						if (simulation.Multiplayer.Enabled) {
							simulation.Multiplayer.SetDescriptor(i, trackIndex[i][track].ID, track.UI_Train_ID);
						}
					}
				}
				foreach (Section section in simulation.sections) {
					if (sectionIndex[i].ContainsKey(section)) {
						List<Group> groups = sectionIndex[i][section].OrderedGroups;
						string[] occupyingTrains = sectionIndex[i][section].ABS.OccupyingTrains.ToArray();
						// Fills the first groups in order with the occupying trains, with no
						// direction reversal; groups beyond the train count keep their current
						// text.
						for (int ii = 0; ii < groups.Count; ii++) {
							Group group = groups[ii];
							if (occupyingTrains.Length > ii) {
								group.Elements[0].TextOverride = occupyingTrains[ii];
								if (simulation.Multiplayer.Enabled) {
									simulation.Multiplayer.SetDescriptor(i, group.ID, occupyingTrains[ii]);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes the track handler four times per track to match up to four subscriptions, and
		/// ignores any exception from that; then detaches sections and frees cursors and the font.
		/// </summary>
		public void Disconnect() {
			for (int i = 0; i < simulation.tracks.Count; i++) {
				try {
					for (int n = 0; n < NUM_UI_SCREENS; n++) {
						simulation.tracks[i].onTrainDescriptorChange -= new OnTrainDescriptorChange(TrainDescriptorOverview_onTrainDescriptorChange);
					}
				}
				catch {
				}// ignore
			}

			for (int i = 0; i < NUM_UI_SCREENS; i++) {
				foreach (KeyValuePair<Section, TNVSection> section in sectionIndex[i]) {
					section.Value.descriptorChange -= Section_DescriptorOverview;
					section.Value.Disconnect();
				}
			}

			simulation.onPanelViewLocationChange -= new Sim.PanelViewLocationChange(simulation_onPanelViewLocationChange);
			hand.Dispose();
			grab.Dispose();
			placeTrainNum.Dispose();
			customFontFamily.Dispose();
		}

		/// <summary>
		/// Decodes the resource bytes as UTF-8 XML, builds the SVGraphic and a pipeline whose lock
		/// object is stored in lockObjs for the same index.
		/// </summary>
		private void LoadGraphic(int index, string resourcename) {
			XmlDataDocument xmldoc = new XmlDataDocument();
			string content = Encoding.UTF8.GetString((byte[])simulation.rmPanel.GetObject(resourcename));  //Where the panel is found..
			xmldoc.LoadXml(content);
			graphic[index] = new SVGraphic(xmldoc, PRIMARY_SCALE_FACTOR);
			graphic[index].CanvasHalfHeight = canvas.Height / 2;
			graphic[index].CanvasHalfWidth = canvas.Width / 2;
			graphic[index].ZoomPoint = InitialZoomPoint;
			graphic[index].TextOverrideFamily = customFontFamily.Family;

			RenderToBitmap makeBitmap =
				new RenderToBitmap(Common.svgops.Render.ToBitmap);
			pipeline[index] = new RenderPipeline(makeBitmap, graphic[index].Bounds.Size, index, lockObjs[index] = new object());
			// A finished render replaces and disposes the shown image only when its id is the
			// current screen; every finished render is still offered to the network.
			pipeline[index].onRenderComplete += new RenderPipeline.RenderComplete(delegate(int id, Bitmap render) {
				if (CurrentIndex == id) {
					if (canvas.Image != null) {
						canvas.Image.Dispose();
					}
					canvas.Image = render;
				}
				PushImageToNetwork(render, id);
			});
		}

		private void SetLoadTime(long milliseconds) {
		}

		private void MainForm_Shown(object sender, EventArgs e) {
			Render(CurrentIndex);
		}

		/// <summary>
		/// Passes the graphic and current scale to the screen's pipeline; the result comes back
		/// through the onRenderComplete handler set in LoadGraphic.
		/// </summary>
		private void Render(int index) {
			object[] parameters = { graphic[index], scale };
			pipeline[index].Render(parameters);
		}

		/// <summary>
		/// Draws synchronously: into canvas.Image for the current screen, or into a temporary
		/// bitmap of the same size for other screens, which is sent to the network and then
		/// disposed; nothing happens while canvas.Image is null.
		/// </summary>
		private void RenderImmediate(int index) {
			if (canvas.Image != null) {
				Image target = index == CurrentIndex ? canvas.Image : new Bitmap(canvas.Image.Width, canvas.Image.Height);
				using (Graphics g = Graphics.FromImage(target)) {
					g.Clear(Color.Black);
					Common.svgops.Render.ToGraphics(graphic[index], g, scale);
				}
				canvas.Invalidate();
				PushImageToNetwork(target, index);
				if (target != canvas.Image) {
					target.Dispose();
				}
			}
		}

		private void PushImageToNetwork(Image image, int index) {
			// Mapping identifiers are one-based, so screen 0 is sent under "1" and each sent frame
			// is tagged with that string.
			index++;
			List<NetworkEndpointMapping> foundMappings;
			if (MappingsExist(index.ToString(), out foundMappings)) {
				foreach (NetworkEndpointMapping mapping in foundMappings) {
					if (imageTransmitter.ContainsKey(mapping.Endpoint)) {
						var transmitter = imageTransmitter[mapping.Endpoint];
						// A connected transmitter gets a copy and the loop moves on; otherwise a
						// copy is still sent and Connect is called afterwards. Each copy is
						// disposed once Send returns.
						if (transmitter.Connected) {
							using (var frame = new Bitmap(image)) {
								frame.Tag = index.ToString();
								transmitter.Send(frame);
								continue;
							}
						}
						using (Bitmap frame = new Bitmap(image)) {
							frame.Tag = index.ToString();
							transmitter.Send(frame);
						}
						transmitter.Connect();	//This will reconnect only on failure
					}
				}
			}
		}

		/// <summary>
		/// Uses id as given, so callers pass the one-based identifier used by PushImageToNetwork.
		/// </summary>
		private void KillImageStream(string id) {
			List<NetworkEndpointMapping> foundMappings;
			if (MappingsExist(id, out foundMappings)) {
				foreach (NetworkEndpointMapping mapping in foundMappings) {
					if (imageTransmitter.ContainsKey(mapping.Endpoint)) {
						var transmitter = imageTransmitter[mapping.Endpoint];
						if (transmitter.Connected) {
							transmitter.Kill(id);
						}
					}
				}
			}
		}
	
		/// <summary>
		/// Matches identifiers exactly and reports whether at least one mapping was found.
		/// </summary>
		private bool MappingsExist(string index, out List<NetworkEndpointMapping> foundMappings) {
			foundMappings = Mappings.FindAll(delegate(NetworkEndpointMapping m) {
				return m.Identifier == index;
			});
			return foundMappings.Count > 0;
		}

		/// <summary>
		/// Placement mode is when trainNumberEdit is disabled; a click on a track assigns or clears
		/// its descriptor, otherwise a click on a section slot that holds a train renames that
		/// train.
		/// </summary>
		private void canvas_MouseDown(object sender, MouseEventArgs e) {
			Track trackFound = TrackAt(e.Location);
			if (trackFound != null && !trainNumberEdit.Enabled) {
				Consist consist = simulation.consistList.TrainOnTrack(trackFound);
				if (consist != null) {
					// Updates salary when the typed number equals the ID of the consist on the
					// clicked track.
					if (consist.ID == trainNumberEdit.Text) {
						simulation.salary.Update(RenviRen.GamePlay.Salary.SalaryValues.SettingDescriptorAfterTouchingTrain);
					}
				}
				if (UserWantsToClearTrainNumber(trainNumberEdit.Text)) {
					trackFound.UI_Train_ID = string.Empty;
				}
				else {
					trackFound.UI_Train_ID = trainNumberEdit.Text;
				}
				trainNumberEdit.Text = string.Empty;
				trainNumberEdit.Enabled = true;
			}
			else {
				Group foundGroup = null;
				TNVSection found = SectionAt(e.Location, out foundGroup);
				if (found != null && foundGroup != null && !trainNumberEdit.Enabled) {
					List<Group> groups = found.OrderedGroups;
					List<string> trainIDs = new List<string>(found.ABS.OccupyingTrains);
					// Train order is reversed when the section runs against its normal direction,
					// so list positions line up with the ordered groups.
					if (found.ABS.DirectionFlag != found.NormalDirection) {
						trainIDs.Reverse();
					}
					for (int i = 0; i < groups.Count; i++) {
						Group group = groups[i];
						if (trainIDs.Count > i && group == foundGroup) {
							found.ABS.NotifyTrainEntryChange(group.Elements[0].TextOverride, trainNumberEdit.Text);
							//Reset Interface...
							trainNumberEdit.Text = "";
							trainNumberEdit.Enabled = true;
							break;
						}
					}
				}
			}
			// A drag starts on every press, including one that just assigned a number; DragPoint
			// is in canvas coordinates here.
			Dragging = true;
			DragPoint = e.Location;
			panel.Cursor = grab;
			if (trainNumberEdit.Enabled) {
				trainNumberEdit.Focus();
			}
		}

		/// <summary>
		/// "0" or "-12" clear the descriptor; null, empty or any other text do not.
		/// </summary>
		private static bool UserWantsToClearTrainNumber(string trainNumber) {
			bool userWantsToClear = false;
			if (!string.IsNullOrEmpty(trainNumber)) {
				if (trainNumber.StartsWith("0") || trainNumber.StartsWith("-")) {
					userWantsToClear = true;
				}
			}
			return userWantsToClear;
		}

		private void canvas_MouseLeave(object sender, EventArgs e) {
			// Setting Dragging false here also commits any drag offset through the Dragging
			// setter.
			Dragging = false;
			panel.Cursor = Cursors.Default;
			MouseIsInZoomView = false;
		}

		private void canvas_MouseUp(object sender, MouseEventArgs e) {
			Dragging = false;
			panel.Cursor = hand;
		}

		private void canvas_MouseMove(object sender, MouseEventArgs e) {
			if (Dragging) {
				Point loc = e.Location;
				// e.Location is canvas-relative, so adding canvas.Location converts to panel
				// coordinates and subtracting DragPoint keeps the grabbed spot under the cursor:
				// canvas at (10,10), grab (100,50), mouse now (120,50) gives location (30,10).
				loc.Offset(canvas.Location.X, canvas.Location.Y);
				loc.Offset(-DragPoint.X, -DragPoint.Y);
				canvas.Location = loc;
				panel.Cursor = grab;
			}
			else {
				Group foundGroup = null;
				Track audioTrack = TrackAt(e.Location);
				TNVSection found = SectionAt(e.Location, out foundGroup);
				// A track under the cursor takes precedence over a section for the hint text.
				if (audioTrack != null) {
					hoverHint.Text = audioTrack.FriendlyName;
				}
				else if (found != null) {
					hoverHint.Text = found.ABS.Description;
				}
				else {
					hoverHint.Text = "";
				}
				if (!trainNumberEdit.Enabled && (audioTrack != null || found != null)) {
					panel.Cursor = placeTrainNum;
				}
				else {
					panel.Cursor = hand;
				}
				MouseIsInZoomView = true;
			}
		}

		private void panel_MouseDown(object sender, MouseEventArgs e) {
			Dragging = true;
			panel.Cursor = grab;
			Point loc = e.Location;
			// Stores the press point relative to the canvas origin so panel_MouseMove can place
			// the canvas at the mouse minus this offset.
			loc.Offset(-canvas.Location.X, -canvas.Location.Y);
			DragPoint = loc;
		}

		private void panel_MouseUp(object sender, MouseEventArgs e) {
			Dragging = false;
			panel.Cursor = hand;
		}

		private void panel_MouseMove(object sender, MouseEventArgs e) {
			if (Dragging) {
				Point loc = e.Location;
				loc.Offset(-DragPoint.X, -DragPoint.Y);
				canvas.Location = loc;
			}
			else {
				MouseIsInZoomView = true;
			}
		}

		private void panel_SizeChanged(object sender, EventArgs e) {
			CenterCanvas();
		}

		private void toolStrip1_MouseEnter(object sender, EventArgs e) {
			panel.Cursor = Cursors.Default;
		}

		private void canvas_MouseEnter(object sender, EventArgs e) {
			panel.Cursor = hand;
			MouseIsInZoomView = true;
		}

		private void panel_MouseEnter(object sender, EventArgs e) {
			panel.Cursor = hand;
			MouseIsInZoomView = true;
		}

		/// <summary>
		/// Delta is in notches of 120, so one notch up multiplies by 1.08 and two notches down by
		/// 0.84; when both view flags are set, the schematic takes precedence.
		/// </summary>
		private void panel_MouseWheel(object sender, MouseEventArgs e) {
			if (MouseIsInZoomView) {
				if (e.Delta > 0) {
					if (Scale < MAXZOOM) {
						Scale *= (1.0F + ZOOMSTEP * (e.Delta / 120F));
						Render(CurrentIndex);
					}
				}
				else {
					if (Scale > MINZOOM) {
						Scale *= (1.0F + ZOOMSTEP * (e.Delta / 120F));
						Render(CurrentIndex);
					}
				}
			}
			else if (MouseIsInDispatcherView) {
				if (e.Delta > 0) {
					if (Dispatcher_Scale < DISPATCHER_MAXZOOM) {
						Dispatcher_Scale *= (1.0F + DISPATCHER_ZOOMSTEP * (e.Delta / 120F));
						// Dispatcher zoom re-renders only the current screen and with multiplayer
						// sending suppressed.
						BypassMultiPlayer = true;
						RenderDispatcher(CurrentIndex);
						BypassMultiPlayer = false;
						canvasDispatcher.Invalidate();
					}
				}
				else {
					if (Dispatcher_Scale > DISPATCHER_MINZOOM) {
						Dispatcher_Scale *= (1.0F + DISPATCHER_ZOOMSTEP * (e.Delta / 120F));
						BypassMultiPlayer = true;
						RenderDispatcher(CurrentIndex);
						BypassMultiPlayer = false;
						canvasDispatcher.Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// Zoom in and out use 1.08 and 0.92, which do not cancel: one of each leaves 0.9936 of the
		/// scale.
		/// </summary>
		private void toolStripButton8_Click(object sender, EventArgs e) {
			if (Scale < MAXZOOM) {
				Scale *= (1.0F + ZOOMSTEP);
				Render(CurrentIndex);
			}
		}

		private void toolStripButton9_Click(object sender, EventArgs e) {
			if (Scale > MINZOOM) {
				Scale *= (1.0F - ZOOMSTEP);
				Render(CurrentIndex);
			}
		}

		/// <summary>
		/// Resets zoom point and scale only for the current screen's graphic, though Scale is
		/// shared by all screens.
		/// </summary>
		private void toolStripButton10_Click(object sender, EventArgs e) {
			graphic[CurrentIndex].ZoomPoint = CENTER_POINT;
			Scale = DEFAULTSCALE;
			Render(CurrentIndex);
		}

		/// <summary>
		/// InitialZoomPoint is saved rather than the graphic's current zoom point; dispatcher times
		/// are saved as (future, past) pairs read from DispatcherScreens keys 0 to 3.
		/// </summary>
		private void TrainDescriptorOverview_FormClosing(object sender, FormClosingEventArgs e) {
			if (Signals_Basic.Properties.Settings.Default.RememberWorkspace) {
				Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewSize = Size;
				Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewLocation = Location;
				Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewSplitter = tnvSplitter.SplitterDistance;
				Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewTNVScale = Scale;
				Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewDispatcherScale = Dispatcher_Scale;
				Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewZoomPoint = new Point((int)InitialZoomPoint.X, (int)InitialZoomPoint.Y);

				List<int> dispatcherDurations = new List<int>();
				for (int i = 0; i < NUM_UI_SCREENS; i++) {
					dispatcherDurations.Add(simulation.DispatcherScreens[i].FutureTrainsTime);
					dispatcherDurations.Add(simulation.DispatcherScreens[i].HistoryTrainsTime);
				}
				Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewDispatcherRanges = Common.Serialization.CommonConversions.SerializeInt(dispatcherDurations);
			}
			// A user close hides the form instead, so the same instance is kept; other close
			// reasons proceed.
			if (e.CloseReason == CloseReason.UserClosing) {
				e.Cancel = true;
				this.Hide();
			}
		}

		/// <summary>
		/// Tests every track of the current screen without stopping, so the last hit wins; only
		/// single-element groups whose element reports computed text bounds can be hit.
		/// </summary>
		private Track TrackAt(Point point) {
			Track found = null;
			foreach (KeyValuePair<Track, Group> pair in trackIndex[CurrentIndex]) {
				if (pair.Value.Elements.Count == 1 && pair.Value.Elements[0].HasComputedTextBounds) {
					//Convert coordinates.
					PointF pInGraphicsScale = Common.svgops.Math.InverseScale(graphic[currentIndex],
							new PointF(point.X, point.Y), scale);
					if (pair.Value.Elements[0].TestHit(pInGraphicsScale)) {
						found = pair.Key;
					}
				}
			}
			return found;
		}

		/// <summary>
		/// As with TrackAt the last hit wins, and the hit group is returned alongside its
		/// TNVSection.
		/// </summary>
		private TNVSection SectionAt(Point point, out Group foundGroup) {
			TNVSection found = null;
			foundGroup = null;
			foreach (KeyValuePair<Section, TNVSection> pair in sectionIndex[CurrentIndex]) {
				foreach (Group group in pair.Value.GraphicsGroups) {
					if (group.Elements.Count == 1 && group.Elements[0].HasComputedTextBounds) {
						//Convert coordinates.
						PointF pInGraphicsScale = Common.svgops.Math.InverseScale(graphic[CurrentIndex],
								new PointF(point.X, point.Y), scale);
						if (group.Elements[0].TestHit(pInGraphicsScale)) {
							found = pair.Value;
                            foundGroup = group;
						}
					}
				}
			}
			return found;
		}

		private void trainNumberCommit_Click(object sender, EventArgs e) {
			if (!string.IsNullOrEmpty(trainNumberEdit.Text)) {
				// "CLR" in any case clears every track's Beeper instead of entering placement
				// mode; other non-empty text disables the box, which starts placement mode through
				// EnabledChanged.
				string commandName = trainNumberEdit.Text.ToUpper();
				if (commandName == "CLR") { //Clears alarms
					foreach(Track track in simulation.tracks) {
						track.Beeper = string.Empty;
					}
					simulation.soundManager.Play("genericbeep");
					trainNumberEdit.Text = string.Empty;
				}
				else {
					trainNumberEdit.Enabled = false;
				}
			}
			Render(CurrentIndex);
		}

		private void trainNumberEdit_Enter(object sender, EventArgs e) {
			if (simulation != null) {
				// Shortcuts are off while the box has focus so typed keys go to the box.
				simulation.DisableShortCuts();
				trainNumberEdit.BackColor = Color.LemonChiffon;
			}
		}

		private void trainNumberEdit_Leave(object sender, EventArgs e) {
			if (simulation != null) {
				simulation.EnableShortCuts();
				trainNumberEdit.BackColor = Color.White;
			}
		}

		private void TrainDescriptorOverview_KeyPress(object sender, KeyPressEventArgs e) {
		}

		private void TrainDescriptorOverview_KeyDown(object sender, KeyEventArgs e) {
			// KeyPreview is set, so Escape cancels placement mode even while another control has
			// focus.
			if (e.KeyData == Keys.Escape) {
				trainNumberEdit.Text = "";
				trainNumberEdit.Enabled = true;
			}
		}

		/// <summary>
		/// Only the current screen's groups get the hover state, and UpdateRequired triggers a
		/// re-render to show it.
		/// </summary>
		private void trainNumberEdit_EnabledChanged(object sender, EventArgs e) {
			foreach (var pair in trackIndex[CurrentIndex]) {
				pair.Value.Hover = !trainNumberEdit.Enabled;
			}
			foreach (KeyValuePair<Section, TNVSection> pair in sectionIndex[CurrentIndex]) {
				foreach (Group group in pair.Value.GraphicsGroups) {
					group.Hover = !trainNumberEdit.Enabled;
				}
			}
			UpdateRequired = true;
		}

		private void networkConfig_DropDownOpening(object sender, EventArgs e) {
		}

		private void ShowNetworkConfig() {
			
		}

		/// <summary>
		/// For three groups, trains [A, B] and reversed direction, the groups get B, A and an empty
		/// string; every group is rewritten, and each text is clipped to six characters.
		/// </summary>
		private void Section_DescriptorOverview(Section section) {

			for (int i = 0; i < NUM_UI_SCREENS; i++) {
				if (sectionIndex.ContainsKey(i) && sectionIndex[i].ContainsKey(section)) {
					List<Group> groups = sectionIndex[i][section].OrderedGroups;
					List<string> trainIDS = new List<string>(sectionIndex[i][section].ABS.OccupyingTrains);
					if (section.DirectionFlag != sectionIndex[i][section].NormalDirection) {
						trainIDS.Reverse();
					}
					for (int ii = 0; ii < groups.Count; ii++) {
						Group group = groups[ii];
						if (trainIDS.Count > ii) {
							group.Elements[0].TextOverride = Clip(trainIDS[ii]);
						}
						else {
							group.Elements[0].TextOverride = "";							
						}
						if (simulation.Multiplayer.Enabled) {
							simulation.Multiplayer.SetDescriptor(i, group.ID, group.Elements[0].TextOverride);
						}
					}
					UpdateRequired = true;
				}
			}
		}

		private void bind_Click(object sender, EventArgs e) {
			
		}

		private void AddMapping(NetworkEndpointMapping mapping) {
		}

		/// <summary>
		/// True when a mapping with the same endpoint and identifier already exists.
		/// </summary>
		private bool DuplicateMapping(NetworkEndpointMapping mapping) {
			NetworkEndpointMapping foundMapping = Mappings.Find(delegate(NetworkEndpointMapping m) {
				return mapping.Endpoint == m.Endpoint && mapping.Identifier == m.Identifier;
			});
			return !(foundMapping == null);
		}

		/// <summary>
		/// Pipelines are disposed and transmitters closed whatever the disposing flag is.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			for (int i = 0; i < NUM_UI_SCREENS; i++) {
				pipeline[i].Dispose();
			}
			foreach (KeyValuePair<NetworkEndPoint, ImageTransmitter> pair in imageTransmitter) {
				pair.Value.Close();
			}
			base.Dispose(disposing);
		}

		private void refreshButton_Click(object sender, EventArgs e) {
			using (WaitForm wait = new WaitForm(this, false)) {  //Bound to take a few seconds, show a wait form.
				wait.Show();
				for (int i = 0; i < NUM_UI_SCREENS; i++) {
					RenderImmediate(i);
					// Progress is reported after each render as 0, 25, 50 and 75.
					wait.SetPosition((i * 100) / (double)NUM_UI_SCREENS);
				}
			}
		}

		private void unbind_Click(object sender, EventArgs e) {

		}

		private void trainNumberEdit_TextChanged(object sender, EventArgs e) {
			CheckUserText(trainNumberEdit.Text);
		}

		/// <summary>
		/// Sets the commit button, find button and location label from whether the text is a
		/// consist's ID and whether some track shows it; with several matching tracks the last
		/// wins, and empty text changes nothing.
		/// </summary>
		private void CheckUserText(string text) {
			if (!string.IsNullOrEmpty(text)) {
				bool foundTrainOnTrack = false;
				bool foundTrackDescriptor = false;
				bool foundTrainInNetwork = false;
				bool TNVExpert = Signals_Basic.Properties.Settings.Default.TNVExpert;
				Consist foundConsist = simulation.consistList.WithTrainID(text);
				if (foundConsist != null) {
					foundTrainOnTrack = true;
				}
				Track foundTrack = null;
				foreach(Track track in simulation.tracks) {
					if (track.UI_Train_ID.Equals(text)) {
						foundTrack = track;
						foundTrackDescriptor = true;
					}
				}
				foundTrainInNetwork = (FindTrain(text) >= 0);

				// A train on track with a matching descriptor may be committed; in expert mode
				// every other combination falls through to the final branch.
				if (foundTrainOnTrack && foundTrackDescriptor) {
					//Good to go.
					trainNumberCommit.Enabled = true;
					if (foundTrainInNetwork) {
						findButton.Visible = true;
					}
					foundTrainLocationLabel.Visible = true;
					foundTrainLocationLabel.Text = foundTrack.UI_Train_ID + " : " + foundTrack.FriendlyName;
				}
				else if (foundTrackDescriptor && !foundTrainOnTrack && !TNVExpert) {
					trainNumberCommit.Enabled = false;
					if (foundTrainInNetwork) {
						findButton.Visible = true;
					}
					foundTrainLocationLabel.Visible = true;
					Consist cTrain = simulation.consistList.TrainOnTrack(foundTrack);
					if (cTrain != null) {
						foundTrainLocationLabel.Text = foundTrack.UI_Train_ID + " : " + foundTrack.FriendlyName + "  (" + cTrain.ID + ")!!!";
					}
				}
				else if (foundTrackDescriptor && !TNVExpert) {
					trainNumberCommit.Enabled = false;
					if (foundTrainInNetwork) {
						findButton.Visible = true;
					}
					foundTrainLocationLabel.Visible = true;
					foundTrainLocationLabel.Text = foundTrack.UI_Train_ID + " : " + foundTrack.FriendlyName;
				}
				else if (foundTrainOnTrack && !foundTrackDescriptor && !TNVExpert) {
					trainNumberCommit.Enabled = true;
					if (foundTrainInNetwork) {
						findButton.Visible = true;
					}
					findButton.Visible = true;
					foundTrainLocationLabel.Visible = true;
					foundTrainLocationLabel.Text = "?????? : " + foundConsist.On.Last.FriendlyName + "  (" + foundConsist.ID + ")";
				}
				else {
					trainNumberCommit.Enabled = true;
					findButton.Visible = false;
					foundTrainLocationLabel.Visible = false;
					foundTrainLocationLabel.Text = "";
				}
			}
		}

		private void findButton_Click(object sender, EventArgs e) {
			int index = FindTrain(trainNumberEdit.Text);
			// Switches only when the text is found on a screen other than the current one.
			if (index >= 0 && index != CurrentIndex) {
				currentIndex = index;
				SwitchScreen(false);
			}
		}

		/// <summary>
		/// Searches screens in order, sections before tracks, and returns the first screen index or
		/// -1; it compares with the displayed TextOverride, which is the clipped form for texts
		/// written through Clip.
		/// </summary>
		private int FindTrain(string text) {
			int index = -1;
			bool found = false;
			for(index = 0; index < NUM_UI_SCREENS; index++) {
				foreach(KeyValuePair<Section, TNVSection> pair in sectionIndex[index]) {
					foreach(Group group in pair.Value.GraphicsGroups) {
						if (group.Elements.Count == 1 && group.Elements[0].HasComputedTextBounds) {
							if(group.Elements[0].TextOverride == text){
								found = true;
								break;
							}
						}
					}
					if (found) {
						break;
					}
				}
				if (!found) {
					foreach (KeyValuePair<Track, Group> pair in trackIndex[index]) {
						if (pair.Value.Elements.Count == 1 && pair.Value.Elements[0].HasComputedTextBounds) {
							if (pair.Value.Elements[0].TextOverride == text){
								found = true;
								break;
							}
						}
					}
					if (found) {
						break;
					}
				}
				if (found) {
					break;
				}
			}
			if (found) {
				return index;
			}
			return -1;
		}

		/// <summary>
		/// Callers set currentIndex first; all shown callers pass false, so the dispatcher render
		/// does not send to multiplayer.
		/// </summary>
		private void SwitchScreen(bool UpdateMultiPlayer) {
			Render(CurrentIndex);
			if (!UpdateMultiPlayer) {
				BypassMultiPlayer = true;
			}
			RenderDispatcher(CurrentIndex);
			if (!UpdateMultiPlayer) {
				BypassMultiPlayer = false;
			}
			// forceChange keeps the synced values from being written back to the generator.
			forceChange = true;
			futureTime.Value = MathHelper.Clip(simulation.DispatcherScreenGenerators[CurrentIndex].Screen.FutureTrainsTime,
				futureTime.Minimum, futureTime.Maximum);
			pastTime.Value = MathHelper.Clip(simulation.DispatcherScreenGenerators[CurrentIndex].Screen.HistoryTrainsTime,
				pastTime.Minimum, futureTime.Maximum);
			forceChange = false;
			SetFormTitle();
			canvasDispatcher.Invalidate();

			// Sets exactly one screen button checked, since CheckOnClick toggles only the clicked
			// button.
			screenButton0A.Checked = CurrentIndex == 0;
			screenButton1A.Checked = CurrentIndex == 1;
			screenButton2A.Checked = CurrentIndex == 2;
			screenButton3A.Checked = CurrentIndex == 3;
		}

		private void SetFormTitle() {
			Text = FormName + " - " + simulation.DispatcherScreenGenerators[currentIndex].Screen.Description;
		}

		private void screenButton0_Click(object sender, EventArgs e) {
			if (currentIndex != 0) {
				currentIndex = 0;
				SwitchScreen(false);
			}
		}

		private void screenButton1_Click(object sender, EventArgs e) {
			if (currentIndex != 1) {
				currentIndex = 1;
				SwitchScreen(false);
			}
		}

		private void screenButton2_Click(object sender, EventArgs e) {
			if (currentIndex != 2) {
				currentIndex = 2;
				SwitchScreen(false);
			}
		}

		private void screenButton3_Click(object sender, EventArgs e) {
			if (currentIndex != 3) {
				currentIndex = 3;
				SwitchScreen(false);
			}
		}

		/// <summary>
		/// No range check; every array and dictionary lookup keyed by it assumes 0 to 3.
		/// </summary>
		public int CurrentIndex {
			get { return currentIndex; }
			set { currentIndex = value; }
		}
		private int currentIndex;

		/// <summary>
		/// Re-renders all four dispatcher screens so each back buffer matches the new shared scale.
		/// </summary>
		private void toolStripButton15_Click(object sender, EventArgs e) {
			if (Dispatcher_Scale < DISPATCHER_MAXZOOM) {
				Dispatcher_Scale *= (1.0F + DISPATCHER_ZOOMSTEP);
				BypassMultiPlayer = true;
				for (int i = 0; i < NUM_UI_SCREENS; i++) {
					RenderDispatcher(i);
				}
				BypassMultiPlayer = false;
				canvasDispatcher.Invalidate();
			}
		}

		private void toolStripButton16_Click(object sender, EventArgs e) {
			if (Dispatcher_Scale > DISPATCHER_MINZOOM) {
				Dispatcher_Scale *= (1.0F - DISPATCHER_ZOOMSTEP);
				BypassMultiPlayer = true;
				for (int i = 0; i < NUM_UI_SCREENS; i++) {
					RenderDispatcher(i);
				}
				BypassMultiPlayer = false;
				canvasDispatcher.Invalidate();
			}
		}

		/// <summary>
		/// Shared by all schematic screens; setting it does not render, so callers call Render
		/// themselves.
		/// </summary>
		public float Scale {
			get { return scale; }
			set { scale = value; }
		}

		public float Dispatcher_Scale {
			get { return dispatcher_scale; }
			set { dispatcher_scale = value; }
		}
		
		/// <summary>
		/// Setting true renders and clears it at once unless Locked; while Locked it stays true
		/// until the lock is lifted.
		/// </summary>
		bool UpdateRequired {
			get { return updateRequired; }
			set {
				if (updateRequired != value) {
					updateRequired = value;
					if (!Locked && updateRequired) {
						Render(CurrentIndex);
						updateRequired = false;
					}
				}
			}
		}		
		private bool updateRequired = false;

		public bool AllowScrolling { get; set; }

		private void panel1_SizeChanged(object sender, EventArgs e) {
			CenterDispatcherCanvas();
		}

		private void canvasDispatcher_Click(object sender, EventArgs e) {

		}

		/// <summary>
		/// Skipped while forceChange is set; otherwise the new time is written to the current
		/// generator, its data recomputed and the dispatcher re-rendered, including the multiplayer
		/// send. Focus moves to panel1 in both cases.
		/// </summary>
		private void futureTime_ValueChanged(decimal value) {
			if (!forceChange) {
				simulation.DispatcherScreenGenerators[CurrentIndex].Screen.FutureTrainsTime = (int)value;
				simulation.DispatcherScreenGenerators[CurrentIndex].RecomputeData();
				RenderDispatcher(CurrentIndex);
			}
			panel1.Focus();
		}

		private void pastTime_ValueChanged(decimal value) {
			if (!forceChange) {
				simulation.DispatcherScreenGenerators[CurrentIndex].Screen.HistoryTrainsTime = (int)value;
				simulation.DispatcherScreenGenerators[CurrentIndex].RecomputeData();
				RenderDispatcher(CurrentIndex);
			}
			panel1.Focus();
		}

		private void fixButton_Click(object sender, EventArgs e) {
			AllowScrolling = fixButton.Checked;
		}

		/// <summary>
		/// Lifting the lock renders once if an update arrived while locked; the flag is cleared
		/// first so the pending update is not held back.
		/// </summary>
		public bool Locked {
			get { return locked; }
			set {
				if (Locked && !value) { //It was locked and now one wants to lift the locked state...
					locked = value;
					if (UpdateRequired) {
						Render(CurrentIndex);
						UpdateRequired = false;
					}
				}
				else {
					locked = value;
				}
			}
		}
		private bool locked = false;

		/// <summary>
		/// When a drag ends, the distance between the centered and the current canvas position is
		/// divided by Scale and subtracted from the zoom point: canvas moved from X=-100 to X=-60
		/// at scale 0.04 gives offset -40 and ZoomPoint.X grows by 1000.
		/// </summary>
		public bool Dragging {
			get { return dragging; }
			set {
				if (dragging != value) {
					dragging = value;
					if (!dragging) {
						// Holds the same lock object passed to this screen's RenderPipeline while
						// the zoom point changes and the screen is redrawn.
						Monitor.Enter(lockObjs[CurrentIndex]);
						try {
							//We are done dragging, we need to render though..
							Point p = new Point((panel.Width - canvas.Width) / 2, (panel.Height - canvas.Height) / 2);
							Point p2 = canvas.Location;
							Point offset = new Point(p.X - p2.X, p.Y - p2.Y);
							//Convert offset to graphic space...
							graphic[CurrentIndex].ZoomPoint = new PointF(graphic[CurrentIndex].ZoomPoint.X -
								(offset.X / Scale), graphic[CurrentIndex].ZoomPoint.Y - (offset.Y / Scale));
							RenderImmediate(CurrentIndex);
							CenterCanvas();
						}
						finally {
							Monitor.Exit(lockObjs[CurrentIndex]);
						}
					}
				}
			}
		}
		private bool dragging = false;

		public Point DragPoint {
			get { return dragPoint; }
			set { dragPoint = value; }
		}
		private Point dragPoint;

		/// <summary>
		/// The list of endpoint mappings, created on first use.
		/// </summary>
		private List<NetworkEndpointMapping> Mappings {
			get {
				if (mappings == null) {
					mappings = new List<NetworkEndpointMapping>();
				}
				return mappings;
			}
		}
		private List<NetworkEndpointMapping> mappings;

		/// <summary>
		/// Builds the control tree; both time boxes run from 5 to 60 in steps of 5, starting at 5
		/// for past and 20 for future.
		/// </summary>
		private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TrainDescriptorOverview));
            this.tnvSplitter = new Common.Widgets.SuperSplitter();
            this.toolStrip3 = new System.Windows.Forms.ToolStrip();
            this.screenButton0A = new System.Windows.Forms.ToolStripButton();
            this.screenButton1A = new System.Windows.Forms.ToolStripButton();
            this.screenButton2A = new System.Windows.Forms.ToolStripButton();
            this.screenButton3A = new System.Windows.Forms.ToolStripButton();
            this.fixButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton15 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton16 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton17 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.pastTime = new Common.Widgets.NumericalUpDownToolStripItem();
            this.futureTime = new Common.Widgets.NumericalUpDownToolStripItem();
            this.panel1 = new System.Windows.Forms.Panel();
            this.canvasDispatcher = new System.Windows.Forms.PictureBox();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton8 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton9 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton10 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.trainNumberEdit = new System.Windows.Forms.ToolStripTextBox();
            this.trainNumberCommit = new System.Windows.Forms.ToolStripButton();
            this.foundTrainLocationLabel = new System.Windows.Forms.ToolStripLabel();
            this.findButton = new System.Windows.Forms.ToolStripButton();
            this.hoverHint = new System.Windows.Forms.ToolStripLabel();
            this.panel = new System.Windows.Forms.Panel();
            this.canvas = new System.Windows.Forms.PictureBox();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton3 = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripButton4 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton5 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton6 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton7 = new System.Windows.Forms.ToolStripButton();
            this.tnvSplitter.Panel1.SuspendLayout();
            this.tnvSplitter.Panel2.SuspendLayout();
            this.tnvSplitter.SuspendLayout();
            this.toolStrip3.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.canvasDispatcher)).BeginInit();
            this.toolStrip2.SuspendLayout();
            this.panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).BeginInit();
            this.SuspendLayout();
            // 
            // tnvSplitter
            // 
            this.tnvSplitter.AccessibleDescription = null;
            this.tnvSplitter.AccessibleName = null;
            resources.ApplyResources(this.tnvSplitter, "tnvSplitter");
            this.tnvSplitter.BackColor = System.Drawing.SystemColors.Control;
            this.tnvSplitter.BackgroundImage = null;
            this.tnvSplitter.ControlBorders = Common.Widgets.SuperSplitter.Borders.None;
            this.tnvSplitter.Font = null;
            this.tnvSplitter.Name = "tnvSplitter";
            // 
            // tnvSplitter.Panel1
            // 
            this.tnvSplitter.Panel1.AccessibleDescription = null;
            this.tnvSplitter.Panel1.AccessibleName = null;
            resources.ApplyResources(this.tnvSplitter.Panel1, "tnvSplitter.Panel1");
            this.tnvSplitter.Panel1.BackColor = System.Drawing.Color.Black;
            this.tnvSplitter.Panel1.BackgroundImage = null;
            this.tnvSplitter.Panel1.Controls.Add(this.toolStrip3);
            this.tnvSplitter.Panel1.Controls.Add(this.panel1);
            this.tnvSplitter.Panel1.Font = null;
            // 
            // tnvSplitter.Panel2
            // 
            this.tnvSplitter.Panel2.AccessibleDescription = null;
            this.tnvSplitter.Panel2.AccessibleName = null;
            resources.ApplyResources(this.tnvSplitter.Panel2, "tnvSplitter.Panel2");
            this.tnvSplitter.Panel2.BackColor = System.Drawing.Color.Black;
            this.tnvSplitter.Panel2.BackgroundImage = null;
            this.tnvSplitter.Panel2.Controls.Add(this.toolStrip2);
            this.tnvSplitter.Panel2.Controls.Add(this.panel);
            this.tnvSplitter.Panel2.Font = null;
            // 
            // toolStrip3
            // 
            this.toolStrip3.AccessibleDescription = null;
            this.toolStrip3.AccessibleName = null;
            resources.ApplyResources(this.toolStrip3, "toolStrip3");
            this.toolStrip3.BackgroundImage = null;
            this.toolStrip3.Font = null;
            this.toolStrip3.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.screenButton0A,
            this.screenButton1A,
            this.screenButton2A,
            this.screenButton3A,
            this.fixButton,
            this.toolStripSeparator5,
            this.toolStripButton15,
            this.toolStripButton16,
            this.toolStripButton17,
            this.toolStripSeparator3,
            this.pastTime,
            this.futureTime});
            this.toolStrip3.Name = "toolStrip3";
            this.toolStrip3.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            // 
            // screenButton0A
            // 
            this.screenButton0A.AccessibleDescription = null;
            this.screenButton0A.AccessibleName = null;
            resources.ApplyResources(this.screenButton0A, "screenButton0A");
            this.screenButton0A.BackColor = System.Drawing.Color.Transparent;
            this.screenButton0A.BackgroundImage = null;
            this.screenButton0A.Checked = true;
            this.screenButton0A.CheckOnClick = true;
            this.screenButton0A.CheckState = System.Windows.Forms.CheckState.Checked;
            this.screenButton0A.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.screenButton0A.Name = "screenButton0A";
            this.screenButton0A.Click += new System.EventHandler(this.screenButton0_Click);
            // 
            // screenButton1A
            // 
            this.screenButton1A.AccessibleDescription = null;
            this.screenButton1A.AccessibleName = null;
            resources.ApplyResources(this.screenButton1A, "screenButton1A");
            this.screenButton1A.BackColor = System.Drawing.Color.Transparent;
            this.screenButton1A.BackgroundImage = null;
            this.screenButton1A.CheckOnClick = true;
            this.screenButton1A.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.screenButton1A.Name = "screenButton1A";
            this.screenButton1A.Click += new System.EventHandler(this.screenButton1_Click);
            // 
            // screenButton2A
            // 
            this.screenButton2A.AccessibleDescription = null;
            this.screenButton2A.AccessibleName = null;
            resources.ApplyResources(this.screenButton2A, "screenButton2A");
            this.screenButton2A.BackColor = System.Drawing.Color.Transparent;
            this.screenButton2A.BackgroundImage = null;
            this.screenButton2A.CheckOnClick = true;
            this.screenButton2A.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.screenButton2A.Name = "screenButton2A";
            this.screenButton2A.Click += new System.EventHandler(this.screenButton2_Click);
            // 
            // screenButton3A
            // 
            this.screenButton3A.AccessibleDescription = null;
            this.screenButton3A.AccessibleName = null;
            resources.ApplyResources(this.screenButton3A, "screenButton3A");
            this.screenButton3A.BackColor = System.Drawing.Color.Transparent;
            this.screenButton3A.BackgroundImage = null;
            this.screenButton3A.CheckOnClick = true;
            this.screenButton3A.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.screenButton3A.Name = "screenButton3A";
            this.screenButton3A.Click += new System.EventHandler(this.screenButton3_Click);
            // 
            // fixButton
            // 
            this.fixButton.AccessibleDescription = null;
            this.fixButton.AccessibleName = null;
            resources.ApplyResources(this.fixButton, "fixButton");
            this.fixButton.BackgroundImage = null;
            this.fixButton.Checked = true;
            this.fixButton.CheckOnClick = true;
            this.fixButton.CheckState = System.Windows.Forms.CheckState.Checked;
            this.fixButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.fixButton.Image = global::Signals_Basic.Properties.Resources.arrows_LR;
            this.fixButton.Name = "fixButton";
            this.fixButton.Click += new System.EventHandler(this.fixButton_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.AccessibleDescription = null;
            this.toolStripSeparator5.AccessibleName = null;
            resources.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
            this.toolStripSeparator5.Margin = new System.Windows.Forms.Padding(30, 0, 0, 0);
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            // 
            // toolStripButton15
            // 
            this.toolStripButton15.AccessibleDescription = null;
            this.toolStripButton15.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton15, "toolStripButton15");
            this.toolStripButton15.BackgroundImage = null;
            this.toolStripButton15.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton15.Image = global::Signals_Basic.Properties.Resources.zoom_in;
            this.toolStripButton15.Name = "toolStripButton15";
            this.toolStripButton15.Click += new System.EventHandler(this.toolStripButton15_Click);
            // 
            // toolStripButton16
            // 
            this.toolStripButton16.AccessibleDescription = null;
            this.toolStripButton16.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton16, "toolStripButton16");
            this.toolStripButton16.BackgroundImage = null;
            this.toolStripButton16.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton16.Image = global::Signals_Basic.Properties.Resources.zoom_out;
            this.toolStripButton16.Name = "toolStripButton16";
            this.toolStripButton16.Click += new System.EventHandler(this.toolStripButton16_Click);
            // 
            // toolStripButton17
            // 
            this.toolStripButton17.AccessibleDescription = null;
            this.toolStripButton17.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton17, "toolStripButton17");
            this.toolStripButton17.BackgroundImage = null;
            this.toolStripButton17.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton17.Image = global::Signals_Basic.Properties.Resources.arrow_out;
            this.toolStripButton17.Name = "toolStripButton17";
            this.toolStripButton17.Click += new System.EventHandler(this.toolStripButton17_Click_1);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.AccessibleDescription = null;
            this.toolStripSeparator3.AccessibleName = null;
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            // 
            // pastTime
            // 
            this.pastTime.AccessibleDescription = null;
            this.pastTime.AccessibleName = null;
            resources.ApplyResources(this.pastTime, "pastTime");
            this.pastTime.BackColor = System.Drawing.SystemColors.Window;
            this.pastTime.BackgroundImage = null;
            this.pastTime.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.pastTime.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.pastTime.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.pastTime.Name = "pastTime";
            this.pastTime.ReadOnly = false;
            this.pastTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
            this.pastTime.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.pastTime.ValueChanged += new Common.Widgets.NumericalUpDownToolStripItem.OnValueChanged(this.pastTime_ValueChanged);
            // 
            // futureTime
            // 
            this.futureTime.AccessibleDescription = null;
            this.futureTime.AccessibleName = null;
            resources.ApplyResources(this.futureTime, "futureTime");
            this.futureTime.BackColor = System.Drawing.SystemColors.Window;
            this.futureTime.BackgroundImage = null;
            this.futureTime.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.futureTime.Margin = new System.Windows.Forms.Padding(0, 1, 2, 2);
            this.futureTime.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.futureTime.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.futureTime.Name = "futureTime";
            this.futureTime.ReadOnly = false;
            this.futureTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
            this.futureTime.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.futureTime.ValueChanged += new Common.Widgets.NumericalUpDownToolStripItem.OnValueChanged(this.futureTime_ValueChanged);
            // 
            // panel1
            // 
            this.panel1.AccessibleDescription = null;
            this.panel1.AccessibleName = null;
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.panel1.BackgroundImage = null;
            this.panel1.Controls.Add(this.canvasDispatcher);
            this.panel1.Font = null;
            this.panel1.Name = "panel1";
            this.panel1.MouseLeave += new System.EventHandler(this.panel1_MouseLeave);
            this.panel1.SizeChanged += new System.EventHandler(this.panel1_SizeChanged);
            this.panel1.MouseEnter += new System.EventHandler(this.panel1_MouseEnter);
            // 
            // canvasDispatcher
            // 
            this.canvasDispatcher.AccessibleDescription = null;
            this.canvasDispatcher.AccessibleName = null;
            resources.ApplyResources(this.canvasDispatcher, "canvasDispatcher");
            this.canvasDispatcher.BackColor = System.Drawing.Color.Black;
            this.canvasDispatcher.BackgroundImage = null;
            this.canvasDispatcher.Font = null;
            this.canvasDispatcher.ImageLocation = null;
            this.canvasDispatcher.Name = "canvasDispatcher";
            this.canvasDispatcher.TabStop = false;
            this.canvasDispatcher.MouseLeave += new System.EventHandler(this.canvasDispatcher_MouseLeave);
            this.canvasDispatcher.Click += new System.EventHandler(this.canvasDispatcher_Click);
            this.canvasDispatcher.MouseEnter += new System.EventHandler(this.canvasDispatcher_MouseEnter);
            // 
            // toolStrip2
            // 
            this.toolStrip2.AccessibleDescription = null;
            this.toolStrip2.AccessibleName = null;
            resources.ApplyResources(this.toolStrip2, "toolStrip2");
            this.toolStrip2.BackgroundImage = null;
            this.toolStrip2.Font = null;
            this.toolStrip2.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton8,
            this.toolStripButton9,
            this.toolStripButton10,
            this.toolStripSeparator2,
            this.trainNumberEdit,
            this.trainNumberCommit,
            this.foundTrainLocationLabel,
            this.findButton,
            this.hoverHint});
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStrip2.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip2_ItemClicked);
            // 
            // toolStripButton8
            // 
            this.toolStripButton8.AccessibleDescription = null;
            this.toolStripButton8.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton8, "toolStripButton8");
            this.toolStripButton8.BackgroundImage = null;
            this.toolStripButton8.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton8.Image = global::Signals_Basic.Properties.Resources.zoom_in;
            this.toolStripButton8.Name = "toolStripButton8";
            this.toolStripButton8.Click += new System.EventHandler(this.toolStripButton8_Click);
            // 
            // toolStripButton9
            // 
            this.toolStripButton9.AccessibleDescription = null;
            this.toolStripButton9.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton9, "toolStripButton9");
            this.toolStripButton9.BackgroundImage = null;
            this.toolStripButton9.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton9.Image = global::Signals_Basic.Properties.Resources.zoom_out;
            this.toolStripButton9.Name = "toolStripButton9";
            this.toolStripButton9.Click += new System.EventHandler(this.toolStripButton9_Click);
            // 
            // toolStripButton10
            // 
            this.toolStripButton10.AccessibleDescription = null;
            this.toolStripButton10.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton10, "toolStripButton10");
            this.toolStripButton10.BackgroundImage = null;
            this.toolStripButton10.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton10.Image = global::Signals_Basic.Properties.Resources.arrow_out;
            this.toolStripButton10.Name = "toolStripButton10";
            this.toolStripButton10.Click += new System.EventHandler(this.toolStripButton10_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.AccessibleDescription = null;
            this.toolStripSeparator2.AccessibleName = null;
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            // 
            // trainNumberEdit
            // 
            this.trainNumberEdit.AccessibleDescription = null;
            this.trainNumberEdit.AccessibleName = null;
            resources.ApplyResources(this.trainNumberEdit, "trainNumberEdit");
            this.trainNumberEdit.BackColor = System.Drawing.Color.White;
            this.trainNumberEdit.ForeColor = System.Drawing.Color.Black;
            this.trainNumberEdit.Margin = new System.Windows.Forms.Padding(0);
            this.trainNumberEdit.Name = "trainNumberEdit";
            this.trainNumberEdit.Leave += new System.EventHandler(this.trainNumberEdit_Leave);
            this.trainNumberEdit.EnabledChanged += new System.EventHandler(this.trainNumberEdit_EnabledChanged);
            this.trainNumberEdit.Enter += new System.EventHandler(this.trainNumberEdit_Enter);
            this.trainNumberEdit.TextChanged += new System.EventHandler(this.trainNumberEdit_TextChanged);
            // 
            // trainNumberCommit
            // 
            this.trainNumberCommit.AccessibleDescription = null;
            this.trainNumberCommit.AccessibleName = null;
            resources.ApplyResources(this.trainNumberCommit, "trainNumberCommit");
            this.trainNumberCommit.BackgroundImage = null;
            this.trainNumberCommit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.trainNumberCommit.Image = global::Signals_Basic.Properties.Resources.edit_train_num2;
            this.trainNumberCommit.Margin = new System.Windows.Forms.Padding(2, 1, 0, 2);
            this.trainNumberCommit.Name = "trainNumberCommit";
            this.trainNumberCommit.Click += new System.EventHandler(this.trainNumberCommit_Click);
            // 
            // foundTrainLocationLabel
            // 
            this.foundTrainLocationLabel.AccessibleDescription = null;
            this.foundTrainLocationLabel.AccessibleName = null;
            resources.ApplyResources(this.foundTrainLocationLabel, "foundTrainLocationLabel");
            this.foundTrainLocationLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(100)))));
            this.foundTrainLocationLabel.BackgroundImage = null;
            this.foundTrainLocationLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.foundTrainLocationLabel.Name = "foundTrainLocationLabel";
            // 
            // findButton
            // 
            this.findButton.AccessibleDescription = null;
            this.findButton.AccessibleName = null;
            resources.ApplyResources(this.findButton, "findButton");
            this.findButton.BackgroundImage = null;
            this.findButton.Image = global::Signals_Basic.Properties.Resources.find;
            this.findButton.Name = "findButton";
            this.findButton.Click += new System.EventHandler(this.findButton_Click);
            // 
            // hoverHint
            // 
            this.hoverHint.AccessibleDescription = null;
            this.hoverHint.AccessibleName = null;
            resources.ApplyResources(this.hoverHint, "hoverHint");
            this.hoverHint.BackColor = System.Drawing.Color.Black;
            this.hoverHint.BackgroundImage = null;
            this.hoverHint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.hoverHint.ForeColor = System.Drawing.SystemColors.Window;
            this.hoverHint.Name = "hoverHint";
            // 
            // panel
            // 
            this.panel.AccessibleDescription = null;
            this.panel.AccessibleName = null;
            resources.ApplyResources(this.panel, "panel");
            this.panel.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.panel.BackgroundImage = null;
            this.panel.Controls.Add(this.canvas);
            this.panel.Font = null;
            this.panel.Name = "panel";
            this.panel.MouseLeave += new System.EventHandler(this.panel_MouseLeave);
            this.panel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel_MouseMove);
            this.panel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel_MouseDown);
            this.panel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panel_MouseUp);
            this.panel.MouseEnter += new System.EventHandler(this.panel_MouseEnter);
            // 
            // canvas
            // 
            this.canvas.AccessibleDescription = null;
            this.canvas.AccessibleName = null;
            resources.ApplyResources(this.canvas, "canvas");
            this.canvas.BackColor = System.Drawing.Color.Black;
            this.canvas.BackgroundImage = null;
            this.canvas.Font = null;
            this.canvas.ImageLocation = null;
            this.canvas.Name = "canvas";
            this.canvas.TabStop = false;
            this.canvas.MouseLeave += new System.EventHandler(this.canvas_MouseLeave);
            this.canvas.MouseMove += new System.Windows.Forms.MouseEventHandler(this.canvas_MouseMove);
            this.canvas.MouseDown += new System.Windows.Forms.MouseEventHandler(this.canvas_MouseDown);
            this.canvas.MouseUp += new System.Windows.Forms.MouseEventHandler(this.canvas_MouseUp);
            this.canvas.MouseEnter += new System.EventHandler(this.canvas_MouseEnter);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.AccessibleDescription = null;
            this.toolStripButton1.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton1, "toolStripButton1");
            this.toolStripButton1.BackgroundImage = null;
            this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton1.Image = global::Signals_Basic.Properties.Resources.zoom_in;
            this.toolStripButton1.Name = "toolStripButton1";
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.AccessibleDescription = null;
            this.toolStripButton2.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton2, "toolStripButton2");
            this.toolStripButton2.BackgroundImage = null;
            this.toolStripButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton2.Image = global::Signals_Basic.Properties.Resources.zoom_out;
            this.toolStripButton2.Name = "toolStripButton2";
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.AccessibleDescription = null;
            this.toolStripButton3.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton3, "toolStripButton3");
            this.toolStripButton3.BackgroundImage = null;
            this.toolStripButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton3.Image = global::Signals_Basic.Properties.Resources.arrow_out;
            this.toolStripButton3.Name = "toolStripButton3";
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.AccessibleDescription = null;
            this.toolStripLabel1.AccessibleName = null;
            resources.ApplyResources(this.toolStripLabel1, "toolStripLabel1");
            this.toolStripLabel1.BackColor = System.Drawing.Color.Transparent;
            this.toolStripLabel1.BackgroundImage = null;
            this.toolStripLabel1.Name = "toolStripLabel1";
            // 
            // toolStripButton4
            // 
            this.toolStripButton4.AccessibleDescription = null;
            this.toolStripButton4.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton4, "toolStripButton4");
            this.toolStripButton4.BackgroundImage = null;
            this.toolStripButton4.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton4.Name = "toolStripButton4";
            // 
            // toolStripButton5
            // 
            this.toolStripButton5.AccessibleDescription = null;
            this.toolStripButton5.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton5, "toolStripButton5");
            this.toolStripButton5.BackgroundImage = null;
            this.toolStripButton5.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton5.Name = "toolStripButton5";
            // 
            // toolStripButton6
            // 
            this.toolStripButton6.AccessibleDescription = null;
            this.toolStripButton6.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton6, "toolStripButton6");
            this.toolStripButton6.BackgroundImage = null;
            this.toolStripButton6.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton6.Name = "toolStripButton6";
            // 
            // toolStripButton7
            // 
            this.toolStripButton7.AccessibleDescription = null;
            this.toolStripButton7.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton7, "toolStripButton7");
            this.toolStripButton7.BackgroundImage = null;
            this.toolStripButton7.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton7.Name = "toolStripButton7";
            // 
            // TrainDescriptorOverview
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.tnvSplitter);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Icon = null;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.Name = "TrainDescriptorOverview";
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TrainDescriptorOverview_KeyPress);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TrainDescriptorOverview_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TrainDescriptorOverview_KeyDown);
            this.tnvSplitter.Panel1.ResumeLayout(false);
            this.tnvSplitter.Panel2.ResumeLayout(false);
            this.tnvSplitter.ResumeLayout(false);
            this.toolStrip3.ResumeLayout(false);
            this.toolStrip3.PerformLayout();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.canvasDispatcher)).EndInit();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).EndInit();
            this.ResumeLayout(false);

		}

		private System.ComponentModel.IContainer components = null;
		private Panel panel;
		private PictureBox canvas;
		private ToolStripButton toolStripButton1;
		private ToolStripButton toolStripButton2;
		private ToolStripButton toolStripButton3;
		private ToolStripButton toolStripButton4;
		private ToolStripButton toolStripButton5;
		private ToolStripButton toolStripButton6;
		private ToolStripButton toolStripButton7;
		private ToolStripLabel toolStripLabel1;
		private Common.Widgets.SuperSplitter tnvSplitter;
		private Panel panel1;
		private PictureBox canvasDispatcher;
		private ToolStrip toolStrip2;
		private ToolStripButton toolStripButton8;
		private ToolStripButton toolStripButton9;
		private ToolStripButton toolStripButton10;
		private ToolStripTextBox trainNumberEdit;
		private ToolStripButton trainNumberCommit;
		private ToolStripLabel foundTrainLocationLabel;
		private ToolStripButton findButton;
		private ToolStripLabel hoverHint;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStrip toolStrip3;
		private ToolStripButton toolStripButton15;
		private ToolStripButton toolStripButton16;
		private ToolStripButton toolStripButton17;
		private ToolStripSeparator toolStripSeparator3;

		private ToolStripButton screenButton0A;
		private ToolStripButton screenButton1A;
		private ToolStripButton screenButton2A;
		private ToolStripButton screenButton3A;

		private Common.Widgets.NumericalUpDownToolStripItem futureTime;
		private Common.Widgets.NumericalUpDownToolStripItem pastTime;

		private ToolStripButton fixButton;
		private ToolStripSeparator toolStripSeparator5;

		/// <summary>
		/// Keyed by endpoint; PushImageToNetwork and KillImageStream only use endpoints present
		/// here.
		/// </summary>
		private Dictionary<NetworkEndPoint, ImageTransmitter> imageTransmitter;
		private Sim simulation;

		readonly Cursor hand;
        readonly Cursor grab;
        readonly Cursor placeTrainNum;
		private CustomFontFamily customFontFamily;

		private Main parent;
		/// <summary>
		/// Raised around local-only dispatcher renders so RenderDispatcher skips the multiplayer
		/// send.
		/// </summary>
		bool BypassMultiPlayer = false;
	
		/// <summary>
		/// Applied to each graphic in LoadGraphic and saved on close.
		/// </summary>
		PointF InitialZoomPoint = new PointF(0.0F, 0.0F);
		private bool forceChange;
		/// <summary>
		/// Logs each change of value to the console before storing it.
		/// </summary>
		public bool MouseIsInZoomView {
			get { return mouseIsInZoomView; }
			set {
				if (mouseIsInZoomView != value) {
					Console.WriteLine("In view: {0} -> {1}", mouseIsInZoomView, value);
				}
				mouseIsInZoomView = value;
			}
		}
		private bool mouseIsInZoomView = false;

		private void panel_MouseLeave(object sender, EventArgs e) {
			MouseIsInZoomView = false;
		}
		/// <summary>
		/// Set by entering and leaving panel1 or canvasDispatcher and read by the wheel handler.
		/// </summary>
		public bool MouseIsInDispatcherView { get; set; }

		/// <summary>
		/// Resets dispatcher scale and re-renders the current screen without suppressing the
		/// multiplayer send.
		/// </summary>
		private void toolStripButton17_Click(object sender, EventArgs e) {
			Dispatcher_Scale = 0.03F;
			RenderDispatcher(CurrentIndex);
		}

		private void canvasDispatcher_MouseEnter(object sender, EventArgs e) {
			MouseIsInDispatcherView = true;
		}

		private void canvasDispatcher_MouseLeave(object sender, EventArgs e) {
			MouseIsInDispatcherView = false;
		}

		private void panel1_MouseEnter(object sender, EventArgs e) {
			MouseIsInDispatcherView = true;
		}

		private void panel1_MouseLeave(object sender, EventArgs e) {
			MouseIsInDispatcherView = false;
		}

		/// <summary>
		/// The handler wired to toolStripButton17; same reset as toolStripButton17_Click.
		/// </summary>
		private void toolStripButton17_Click_1(object sender, EventArgs e) {
			Dispatcher_Scale = 0.03F;
			RenderDispatcher(CurrentIndex);
		}

		private void toolStrip2_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {

		}
	}
}
