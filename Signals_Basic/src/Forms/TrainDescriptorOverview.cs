/*
 * Shows four train-descriptor schematic screens and the simulation's dispatcher screens in one
 * form. It lets the user pan and zoom both views and place or clear train numbers on tracks and
 * sections, and it forwards the results to multiplayer and to mapped network image streams. The
 * constructor must run in a fixed order: LoadGraphic builds each screen's SVGraphic and render
 * pipeline, then Connect maps simulation tracks and sections onto SVG groups and subscribes to
 * their change events, then InitDescriptors writes the initial texts. Change events write
 * TextOverride on groups and set UpdateRequired, which queues a render of the current screen
 * unless Locked holds it back. Finished bitmaps return through
 * TrainDescriptorOverview_onRenderComplete, which shows the current screen's bitmap and pushes
 * every screen's bitmap to the network. CurrentIndex picks the screen that mouse, zoom and
 * dispatcher controls act on, and SwitchScreen must follow any change to it.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using Common.Helpers;
using Common.Network;
using Common.Multiplayer;
using Common.Multiplayer.MPTypes;
using Common.svgops;
using Common.svgops.Elements;
using Common.Serialization;
using Common.Widgets;

using RenviRen;
using RenviRen.Infrastructure;
using RenviRen.GamePlay;
using RenviRen.GamePlay.DispatcherSystem;
using RenviRen.Simulation;
using RenviRen.Vehicles;

using Signals_Basic.Properties;

using SResources = Signals_Basic.Properties.Resources;
using Group = Common.svgops.Elements.Group;
#endregion

namespace Signals_Basic.Forms {
    public class TrainDescriptorOverview : Form {
        /// <summary>
        /// Matches the signature of Common.svgops.Render.ToBitmap, so LoadGraphic can wrap that
        /// method and hand it to each RenderPipeline.
        /// </summary>
        internal delegate Bitmap RenderToBitmap(SVGraphic graphic, float scale);

        /// <summary>
        /// Sizes the per-screen graphic, pipeline and lock arrays and bounds most per-screen loops,
        /// so every index from 0 to 3 must have a loaded graphic.
        /// </summary>
        private const int NUM_UI_SCREENS = 4;
        /// <summary>
        /// Zoom limits are checked before multiplying, so one step can overshoot: a Scale of 0.49
        /// passes the check, becomes 0.49 * 1.08 = 0.5292, and only then is further zooming in
        /// refused.
        /// </summary>
        private const float MAXZOOM = 0.5f;
        private const float MINZOOM = 0.01f;
        /// <summary>
        /// Applied per 120 units of wheel delta. A delta of 240 gives a factor of 1 + 0.08 * 2 =
        /// 1.16, and a delta of -120 gives 0.92.
        /// </summary>
        private const float ZOOMSTEP = 0.08f;
        /// <summary>
        /// Starting TNV scale, also restored by the zoom-to-fit button, unless a valid saved scale
        /// replaces it in the constructor.
        /// </summary>
        private const float DEFAULTSCALE = 0.0386f;
        /// <summary>
        /// Passed to every SVGraphic constructor in LoadGraphic, separate from the user zoom held
        /// in Scale.
        /// </summary>
        private const float PRIMARY_SCALE_FACTOR = 8f;
        /// <summary>
        /// Dispatcher zoom follows the same check-then-multiply pattern as the TNV zoom, with its
        /// own limits and a smaller step of 0.04 per wheel notch.
        /// </summary>
        private const float DISPATCHER_MAXZOOM = 2f;
        private const float DISPATCHER_MINZOOM = 0.01f;
        private const float DISPATCHER_ZOOMSTEP = 0.04f;

        /// <summary>
        /// Keyed by endpoint. PushImageToNetwork and KillImageStream look transmitters up here for
        /// each matching mapping, and Dispose closes every entry.
        /// </summary>
        private Dictionary<NetworkEndPoint, ImageTransmitter> imageTransmitter;
        private Sim simulation;
        /// <summary>
        /// Built from embedded cursor resources in the constructor and disposed in Disconnect.
        /// </summary>
        private readonly Cursor hand;
        private readonly Cursor grab;
        private readonly Cursor placeTrainNum;
        /// <summary>
        /// Zero-based index of the descriptor screen on the canvas. It also selects the dispatcher
        /// generator, the hit-test dictionaries and the graphic used by panning and zoom-to-fit.
        /// </summary>
        private int currentIndex;
        /// <summary>
        /// Holds a pending render request only while Locked is true. Otherwise the UpdateRequired
        /// setter renders at once and clears it again.
        /// </summary>
        private bool updateRequired;
        private bool locked;
        private bool dragging;
        private System.Drawing.Point dragPoint;
        /// <summary>
        /// Endpoint-to-identifier mappings, created on first access through Mappings.
        /// PushImageToNetwork matches them against one-based screen numbers.
        /// </summary>
        private List<NetworkEndpointMapping> mappings;
        private CustomFontFamily customFontFamily;
        private Main parent;
        /// <summary>
        /// ZoomPoint given to every graphic when it loads. It comes from CENTER_POINT or a valid
        /// saved setting, and FormClosing saves it back.
        /// </summary>
        private PointF InitialZoomPoint;
        /// <summary>
        /// Raised while code assigns futureTime and pastTime values, so their ValueChanged handlers
        /// skip writing the value back to the dispatcher screen and re-rendering.
        /// </summary>
        private bool forceChange;

        /// <summary>
        /// Per-screen state indexed by screen number. LoadGraphic fills all three arrays, and the
        /// entry in lockObjs is the same object given to that screen's RenderPipeline.
        /// </summary>
        SVGraphic[] graphic = new SVGraphic[NUM_UI_SCREENS];
        RenderPipeline[] pipeline = new RenderPipeline[NUM_UI_SCREENS];
        object[] lockObjs = new object[NUM_UI_SCREENS];

        /// <summary>
        /// One bitmap per dispatcher index. It is created at canvasDispatcher's size on first
        /// render and reused for every later render of that index.
        /// </summary>
        Dictionary<int, Bitmap> dispatcherBackBuffer = new Dictionary<int, Bitmap>();
        /// <summary>
        /// Draw and text colour applied to every group of the descriptor graphics and of the
        /// dispatcher graphics in Connect.
        /// </summary>
        readonly Color NORMAL_SCHEMATIC_COLOR = Color.FromArgb(255, 127, 50);
        readonly Color BACKGROUND = Color.FromArgb(0, 0, 0);

        /// <summary>
        /// Resource names loaded in order, so position i in this array becomes screen i.
        /// </summary>
        string[] definitions = new string[] { "TNV_hgl1_DEF", 
                                              "TNV_hgl2_DEF",
                                              "TNV_hgl3_DEF",
                                              "TNV_hgl4_DEF" };

        float scale = DEFAULTSCALE;
        /// <summary>
        /// Graphic-space point that zoom-to-fit restores and that initial zoom uses when no valid
        /// setting is stored.
        /// </summary>
        PointF CENTER_POINT = new PointF(-6440, -2845);

        #region Dispatcher
        /// <summary>
        /// Copied onto each dispatcher generator, together with DISPATCHER_CENTER_POINT, before
        /// every RenderDispatcher call.
        /// </summary>
        float dispatcher_scale = 0.03F;
        PointF DISPATCHER_CENTER_POINT = new PointF(-6400, -4960);
        #endregion

        #region Train Descriptor Management
        /// <summary>
        /// Per screen, maps each simulation track to the SVG group that shows its descriptor.
        /// Connect fills it, and hit testing, FindTrain and the change handlers read it.
        /// </summary>
        Dictionary<int, Dictionary<Track, Group>> trackIndex = new Dictionary<int, Dictionary<Track, Group>>();
        /// <summary>
        /// Per screen, maps each section to a TNVSection that collects the section's ABS_ groups
        /// and raises descriptorChange.
        /// </summary>
        Dictionary<int, Dictionary<Section, TNVSection>> sectionIndex = new Dictionary<int, Dictionary<Section, TNVSection>>();
        #endregion

        /// <summary>
        /// Caption set by the designer, captured in the constructor so SetFormTitle can append the
        /// current screen's description without stacking suffixes.
        /// </summary>
        string FormName = "";

        // Union of first three descriptor screens
        Rectangle[] viewRects = new Rectangle[]{
            new Rectangle(0, 0, 2531, 381), 
            new Rectangle(2532, 0, 2039, 381), 
            new Rectangle(4571, 0, 2017, 381),
            new Rectangle(0, 0, 6588, 381)
        };

        /// <summary>
        /// Setting this redraws nothing; callers follow it with SwitchScreen.
        /// </summary>
        public int CurrentIndex {
            get {
                return currentIndex;
            }
            set {
                currentIndex = value;
            }
        }

        /// <summary>
        /// Shared by all four descriptor screens. Render reads it each time, so a zoom made on one
        /// screen carries over to the next screen shown.
        /// </summary>
        public float Scale {
            get {
                return scale;
            }
            set {
                scale = value;
            }
        }

        public float Dispatcher_Scale {
            get {
                return dispatcher_scale;
            }
            set {
                dispatcher_scale = value;
            }
        }

        /// <summary>
        /// Only an actual change of value does anything. Assigning true while unlocked renders the
        /// current screen and resets the flag to false at once, so it stays true only while Locked
        /// is set. Only CurrentIndex is rendered, so descriptor changes on other screens appear
        /// when those screens are next rendered.
        /// </summary>
        private bool UpdateRequired {
            get {
                return updateRequired;
            }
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

        /// <summary>
        /// While true, UpdateRequired keeps its flag raised instead of rendering. Descriptor
        /// changes made meanwhile are drawn once, on unlock.
        /// </summary>
        public bool Locked {
            get {
                return locked;
            }
            set {
                // Only a change from locked to unlocked takes the first branch, which renders any
                // update held back while locked. Every other assignment just stores the value.
                if (Locked && !value) {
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

        /// <summary>
        /// Releasing a drag turns the canvas's displacement from its centred spot into a ZoomPoint
        /// shift. With Scale 0.05 and the canvas dragged 50 px right, offset.X is -50, so
        /// ZoomPoint.X grows by 1000 graphic units.
        /// </summary>
        public bool Dragging {
            get {
                return dragging;
            }
            set {
                if (dragging != value) {
                    dragging = value;
                    if (!dragging) {
                        // Takes the lock object this screen's RenderPipeline was built with while
                        // ZoomPoint changes and the synchronous redraw runs.
                        lock (lockObjs[CurrentIndex]) {
                            System.Drawing.Point center = new System.Drawing.Point((panel.Width - canvas.Width) / 2, (panel.Height - canvas.Height) / 2);
                            System.Drawing.Point location = canvas.Location;
                            System.Drawing.Point offset = new System.Drawing.Point(center.X - location.X, center.Y - location.Y);
                            graphic[CurrentIndex].ZoomPoint = new PointF(graphic[CurrentIndex].ZoomPoint.X - offset.X / Scale, graphic[CurrentIndex].ZoomPoint.Y - offset.Y / Scale);
                            // Redraws synchronously into the current canvas image before
                            // CenterCanvas snaps the control back, so the recentred canvas already
                            // shows the shifted view.
                            RenderImmediate(CurrentIndex);
                            CenterCanvas();
                        }
                    }
                }
            }
        }

        public System.Drawing.Point DragPoint {
            get {
                return dragPoint;
            }
            set {
                dragPoint = value;
            }
        }

        /// <summary>
        /// Lazily creates the list, so MappingsExist and DuplicateMapping never see null.
        /// </summary>
        private List<NetworkEndpointMapping> Mappings {
            get {
                if (mappings == null) {
                    mappings = new List<NetworkEndpointMapping>();
                }
                return mappings;
            }
        }

        /// <summary>
        /// Order matters here. InitializeComponent must run before controls are touched, and every
        /// LoadGraphic must finish before Connect reads graphic[index].Groups. Connect must create
        /// the dictionaries that InitDescriptors indexes without checks, and canvas.Image must
        /// exist before RenderImmediate can draw.
        /// </summary>
        public TrainDescriptorOverview(Sim simulation, Main parent) {
            InitializeComponent();

            FormName = this.Text;

            // The time boxes are made read-only, so their values change only through the spin
            // buttons, the constructor or SwitchScreen.
            futureTime.ReadOnly = true;
            pastTime.ReadOnly = true;

            futureTime.BackColor = SystemColors.Window;
            pastTime.BackColor = SystemColors.Window;

            this.parent = parent;
            this.simulation = simulation;

            // Screen button 4 is never shown, which keeps the selectable screens within the four
            // loaded graphics.
            screenButton4A.Visible = false;

            imageTransmitter = new Dictionary<NetworkEndPoint, ImageTransmitter>();

            // Load (and parse) the embedded MonospaceTypewriter.ttf
            customFontFamily = new CustomFontFamily(SResources.MonospaceTypewriter);

            panel.BackColor = BACKGROUND;
            panel1.BackColor = BACKGROUND;

            hand = CustomCursors.CreateCursor(global::Signals_Basic.Properties.Resources.hand, 0, 0);
            grab = CustomCursors.CreateCursor(global::Signals_Basic.Properties.Resources.grab, 0, 0);
            placeTrainNum = CustomCursors.CreateCursor(global::Signals_Basic.Properties.Resources.place_trainnum, 0, 0);

            // Auto-switching on panel view changes follows the designer's checked state of
            // fixButton, which is initially on.
            AllowScrolling = fixButton.Checked;

            // The auto-switch toggle is visible only in the expert setting, which
            // simulation_onPanelViewLocationChange also requires.
            fixButton.Visible = Settings.Default.TNVAutoSwitchExpert;

            Scale = DEFAULTSCALE;
            Dispatcher_Scale = 0.03F;
            InitialZoomPoint = CENTER_POINT;
            // Initialize window size and placement from settings
            // Not ideal, but a start.
            if (Settings.Default.RememberWorkspace) {
                if (Is.Valid(Settings.Default.TrainDescriptorOverviewLocation)) {
                    this.Location = Settings.Default.TrainDescriptorOverviewLocation;
                }

                if (Is.Valid(Settings.Default.TrainDescriptorOverviewSize)) {
                    this.Size = Settings.Default.TrainDescriptorOverviewSize;
                }

                if (Is.Valid(Settings.Default.TrainDescriptorOverviewSplitter)) {
                    tnvSplitter.SplitterDistance = Settings.Default.TrainDescriptorOverviewSplitter;
                }

                if (Is.Valid(Settings.Default.TrainDescriptorOverviewTNVScale)) {
                    Scale = Settings.Default.TrainDescriptorOverviewTNVScale;
                }

                if (Is.Valid(Settings.Default.TrainDescriptorOverviewDispatcherScale)) {
                    Dispatcher_Scale = Settings.Default.TrainDescriptorOverviewDispatcherScale;
                }

                if (Is.Valid(Settings.Default.TrainDescriptorOverviewZoomPoint)) {
                    // The zoom point is stored as an integer Point, so it returns here with
                    // whole-number coordinates.
                    InitialZoomPoint = (PointF)Settings.Default.TrainDescriptorOverviewZoomPoint;
                }

            }

            hoverHint.Text = "";
            findButton.Visible = false;
            foundTrainLocationLabel.Visible = false;

            panel.Cursor = hand;

            CenterCanvas();
            CenterDispatcherCanvas();

            // A blank bitmap sized to the canvas gives RenderImmediate a target, since it draws
            // nothing while canvas.Image is null.
            canvas.Image = new Bitmap(canvas.Width, canvas.Height);

            // Attach the mouse wheel event handler.
            this.MouseWheel += new MouseEventHandler(panel_MouseWheel);

            // All graphics are loaded before any are connected, because Connect also recolours
            // every dispatcher generator on each call.
            for (int i = 0; i < NUM_UI_SCREENS; i++) {
                LoadGraphic(i, definitions[i]);
            }
            for (int i = 0; i < NUM_UI_SCREENS; i++) {
                Connect(i);
            }

            // Subscribed for automatic screen switching and unsubscribed in Disconnect.
            simulation.onPanelViewLocationChange += new Sim.PanelViewLocationChange(simulation_onPanelViewLocationChange);

            InitDescriptors();

            // Queues the first render of every screen. Only the current screen's result goes onto
            // the canvas, but each one is pushed to the network.
            for (int index = 0; index < NUM_UI_SCREENS; index++) {
                Render(index);
            }


            // Load Dispatcher Resources etc.
            List<int> settingsRanges = new List<int>(CommonConversions.DeserializeInt(Settings.Default.TrainDescriptorOverviewDispatcherRanges));
            // The saved ranges form one flat list of future/history pairs in enumeration order.
            // The list [20, 10, 30, 15] gives the first screen 20/10 and the second 30/15. Each
            // value is clipped to the spin box limits, so a saved 90 becomes 60.
            int range_setting_index = 0;

            foreach (KeyValuePair<int, DispatcherScreen> set in simulation.DispatcherScreens) {
                // Each dispatcher screen redraws through RenderDispatcher whenever it reports an
                // update.
                set.Value.onUpdate += new DispatcherScreen.OnUpdate(DispatcherScreen_onUpdate);
                if (settingsRanges.Count > range_setting_index) {
                    set.Value.FutureTrainsTime = (int)Common.Helpers.MathHelper.Clip(settingsRanges[range_setting_index], futureTime.Minimum, futureTime.Maximum);
                }
                if (settingsRanges.Count> range_setting_index+ 1) {
                    set.Value.HistoryTrainsTime = (int)Common.Helpers.MathHelper.Clip(settingsRanges[range_setting_index + 1], pastTime.Minimum, pastTime.Maximum);
                }
                // Init runs after the ranges are assigned, so any data it builds uses the restored
                // times.
                set.Value.Init();
                range_setting_index += 2;
            }

            // forceChange suppresses the ValueChanged handlers while the time boxes take the
            // current screen's values.
            forceChange = true;
            futureTime.Value = simulation.DispatcherScreenGenerators[CurrentIndex].Screen.FutureTrainsTime;
            pastTime.Value = simulation.DispatcherScreenGenerators[CurrentIndex].Screen.HistoryTrainsTime;
            forceChange = false;
            SetFormTitle();
        }

        /// <summary>
        /// In expert auto-switch mode with scrolling allowed, the first viewRects entry containing
        /// the point decides the screen. Point (3000, 100) lies in the second rectangle and selects
        /// screen 1. Point (2531, 100) falls between the first two rectangles and matches only the
        /// full-width fourth one, which selects screen 3.
        /// </summary>
        void simulation_onPanelViewLocationChange(System.Drawing.Point point) {

            if (Settings.Default.TNVAutoSwitchExpert && AllowScrolling) {
                for (int i = 0; i < 4; ++i) {
                    if (viewRects[i].Contains(point)) {
                        if (CurrentIndex == i) {
                            // The point isn't in a new rectangle
                            break;
                        }

                        CurrentIndex = i;
                        // Switching with false re-renders the dispatcher locally without pushing
                        // its items to multiplayer.
                        SwitchScreen(false);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// ScreenID is one-based while generators and buffers are zero-based, so ScreenID 1 renders
        /// index 0.
        /// </summary>
        void DispatcherScreen_onUpdate(DispatcherScreen sender) {
            RenderDispatcher(sender.ScreenID - 1);
        }

        /// <summary>
        /// Set around local re-renders, such as zooming or switching screens, so RenderDispatcher
        /// skips sending dispatcher items to multiplayer.
        /// </summary>
        private bool BypassMultiPlayer = false;

        /// <summary>
        /// Applies the shared dispatcher centre, canvas half-size and Dispatcher_Scale to the
        /// generator and renders into that index's back buffer. When multiplayer is enabled, it
        /// gathers the left and right panel items. It shows the buffer only for the current screen
        /// and sends the items unless BypassMultiPlayer is set.
        /// </summary>
        void RenderDispatcher(int index) {
            if (!dispatcherBackBuffer.ContainsKey(index)) {
                dispatcherBackBuffer.Add(index, null);
            }

            // The buffer is sized once, from canvasDispatcher at first render, and reused for
            // every later render.
            if (dispatcherBackBuffer[index] == null) {
                dispatcherBackBuffer[index] = new Bitmap(canvasDispatcher.Width, canvasDispatcher.Height);
            }

            simulation.DispatcherScreenGenerators[index].Graphic.ZoomPoint = DISPATCHER_CENTER_POINT;
            simulation.DispatcherScreenGenerators[index].Graphic.CanvasHalfHeight = canvasDispatcher.Height / 2;
            simulation.DispatcherScreenGenerators[index].Graphic.CanvasHalfWidth = canvasDispatcher.Width / 2;
            simulation.DispatcherScreenGenerators[index].Scale = Dispatcher_Scale;

            // Render the screen here.
            simulation.DispatcherScreenGenerators[index].Render(dispatcherBackBuffer[index]);

            List<DispatcherItem> items = new List<DispatcherItem>();
            // Items are gathered only when multiplayer is enabled, which is also the only case in
            // which they are sent.
            if (simulation.Multiplayer.Enabled) {
                foreach (DispatcherScreen.Item item in simulation.DispatcherScreenGenerators[index].Screen.LeftPanel) {
                    items.Add(new DispatcherItem(index, DispatcherColumn.Left, item.trainID, item.location, item.arrive,
                        item.depart, item.delay, item.delayLocation, item.strikeThrough));
                }

                foreach (DispatcherScreen.Item item in simulation.DispatcherScreenGenerators[index].Screen.RightPanel) {
                    items.Add(new DispatcherItem(index, DispatcherColumn.Right, item.trainID, item.location, item.arrive,
                        item.depart, item.delay, item.delayLocation, item.strikeThrough));
                }
            }

            // Other screens render into their own buffers only, which keeps those buffers current
            // for when they are next displayed.
            if (index == CurrentIndex) {
                // Display render to canvas
                canvasDispatcher.Image = dispatcherBackBuffer[index];
            }

            if (!BypassMultiPlayer && simulation.Multiplayer.Enabled) {
                string screenTopText; string screenBottomText;
                DispatcherScreen screen = simulation.DispatcherScreenGenerators[index].Screen;
                int futureTrains, historyTrains;

                futureTrains = screen.FutureTrainsTime;
                historyTrains = screen.HistoryTrainsTime;
                // The generator's Bottom0 and Bottom1 values travel to multiplayer as the screen's
                // top and bottom text.
                screenTopText = simulation.DispatcherScreenGenerators[index].Bottom0.Value;
                screenBottomText = simulation.DispatcherScreenGenerators[index].Bottom1.Value;

                simulation.Multiplayer.SetDispatcherItems(index, items.ToArray(), futureTrains,
                    historyTrains, screenTopText, screenBottomText);
            }
        }

        /// <summary>
        /// Centres the canvas in its panel. A canvas wider than the panel gets a negative offset: a
        /// panel 800 px wide and a canvas 1000 px wide give X = -100.
        /// </summary>
        void CenterCanvas() {
            canvas.Location = new System.Drawing.Point((panel.Width - canvas.Width) / 2, (panel.Height - canvas.Height) / 2);
        }

        void CenterDispatcherCanvas() {
            canvasDispatcher.Location = new System.Drawing.Point((panel1.Width - canvasDispatcher.Width) / 2, (panel1.Height - canvasDispatcher.Height) / 2);
        }

        /// <summary>
        /// Colours and assigns fonts to every group of this screen's graphic and makes sure its two
        /// index dictionaries exist. Inside the first group whose ID starts with DESCRIPTORS, it
        /// binds tracks to subgroups named TRACK_ plus the description and sections to subgroups
        /// whose IDs start with ABS_ plus the description. It also recolours every dispatcher
        /// generator, so that step repeats on each call. Each index must be connected once, because
        /// Dictionary.Add throws on a track already present.
        /// </summary>
        public void Connect(int index) {
            foreach (Group g in graphic[index].Groups) {
                // Special colorization
                g.DrawColor = NORMAL_SCHEMATIC_COLOR;
                g.TextColor = NORMAL_SCHEMATIC_COLOR;
                g.LineWidth = 10;

                if (customFontFamily.Valid) {
                    g.FontFamily = customFontFamily.Family;
                }
                else {
                    g.FontFamily = FontFamily.GenericMonospace;
                }
            }


            if (!trackIndex.ContainsKey(index)) {
                trackIndex.Add(index, new Dictionary<Track, Group>());
            }

            if (!sectionIndex.ContainsKey(index)) {
                sectionIndex.Add(index, new Dictionary<Section, TNVSection>());
            }

            // Mapping into training system
            for (int i = 0; i < simulation.tracks.Count; ++i) {
                // When the graphic has no DESCRIPTORS group, every track is skipped for this
                // screen and its dictionary stays empty.
                Group allgroups = FindGroup(graphic[index], "DESCRIPTORS");
                if (allgroups == null) {
                    continue;
                }

                // Find returns the first matching subgroup, so a second group with the same TRACK_
                // ID is never bound.
                Group foundGroup = allgroups.SubGroups.Find(group => group.ID == "TRACK_" + simulation.tracks[i].Description);
                if (foundGroup != null) {
                    trackIndex[index].Add(simulation.tracks[i], foundGroup);
                    // A track shown on several screens gets this handler once per screen.
                    // Disconnect removes it NUM_UI_SCREENS times to match.
                    simulation.tracks[i].onTrainDescriptorChange += new OnTrainDescriptorChange(TrainDescriptorOverview_onTrainDescriptorChange);
                    foreach (Element element in foundGroup.Elements) {
                        // Text overrides are enabled only on bound elements, so only these show
                        // the descriptor text written through TextOverride.
                        element.AllowsTextOverride = true;
                    }
                }
            }

            // Mapping sections to anything with "ABS_" + sectionName 
            for (int i = 0; i < simulation.sections.Count; ++i) {
                Group allgroups = FindGroup(graphic[index], "DESCRIPTORS");
                if (allgroups == null) {
                    continue;
                }

                List<Group> foundGroups = allgroups.SubGroups.FindAll(
                    group => group.ID.StartsWith("ABS_" + simulation.sections[i].Description));

                if (foundGroups.Count > 0) {
                    // One TNVSection per section per screen. Groups found later are appended to
                    // the existing one rather than replacing it.
                    if (!sectionIndex[index].ContainsKey(simulation.sections[i])) {
                        sectionIndex[index].Add(simulation.sections[i], new TNVSection(simulation.sections[i]));
                    }

                    sectionIndex[index][simulation.sections[i]].Add(foundGroups);
                    sectionIndex[index][simulation.sections[i]].descriptorChange += new TNVSection.OnSectionDescriptorChange(Section_DescriptorOverview);
                    foreach (Group group in foundGroups) {
                        foreach (Element element in group.Elements) {
                            element.AllowsTextOverride = true;
                        }
                    }
                }
            }


            // Dispatcher Color Initialization - Hack
            foreach (DispatcherScreenGenerator generator in simulation.DispatcherScreenGenerators.Values) {
                // Special colorization
                foreach (Group g in generator.Graphic.Groups) {
                    g.DrawColor = NORMAL_SCHEMATIC_COLOR;
                    g.TextColor = NORMAL_SCHEMATIC_COLOR;
                    // Dispatcher lines are drawn at width 8, against 10 for the descriptor
                    // schematic.
                    g.LineWidth = 8;

                    if (customFontFamily.Valid) {
                        g.FontFamily = customFontFamily.Family;
                    }
                    else {
                        g.FontFamily = FontFamily.GenericMonospace;
                    }
                }
            }
        }

        /// <summary>
        /// Compares the upper-cased group ID with p and returns the first top-level match, or null.
        /// p must therefore be upper-case, as DESCRIPTORS is.
        /// </summary>
        private static Group FindGroup(SVGraphic sVGraphic, string p) {
            Group found = null;
            foreach (Common.svgops.Elements.Group group in sVGraphic.Groups) {
                if (group.ID.ToUpper().StartsWith(p)) {
                    found = group;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Runs for each screen that binds this track to a single-element group. It writes the
        /// train ID clipped to six characters, mirrors it to multiplayer when enabled and requests
        /// a render. Groups with several elements are left alone.
        /// </summary>
        void TrainDescriptorOverview_onTrainDescriptorChange(Track track) {
            for (int i = 0; i < NUM_UI_SCREENS; ++i) {
                if (track != null && trackIndex.ContainsKey(i) && trackIndex[i].ContainsKey(track) && trackIndex[i][track].Elements.Count == 1) {
                    trackIndex[i][track].Elements[0].TextOverride = Clip(track.UI_Train_ID);
                    if (simulation.Multiplayer.Enabled) {
                        simulation.Multiplayer.SetDescriptor(i, trackIndex[i][track].ID, trackIndex[i][track].Elements[0].TextOverride);
                    }
                    UpdateRequired = true;
                }
            }
        }

        /// <summary>
        /// Keeps at most the last six characters: "1234567" becomes "234567", and null or empty
        /// gives an empty string.
        /// </summary>
        static string Clip(string p) {
            if (string.IsNullOrEmpty(p)) {
                return string.Empty;
            }

            if (p.Length > 6) {
                return p.Substring(p.Length - 6, 6);
            }

            return p;
        }

        /// <summary>
        /// Writes the starting texts for every screen. Track texts are written as they are, without
        /// Clip, and section groups take OccupyingTrains in list order with no direction reversal.
        /// Groups beyond the number of occupying trains keep their current text. trackIndex and
        /// sectionIndex are indexed directly, so Connect must have run for every index.
        /// </summary>
        void InitDescriptors() {
            for (int index = 0; index < NUM_UI_SCREENS; ++index) {
                foreach (Track track in simulation.tracks) {
                    if (trackIndex[index].ContainsKey(track) && trackIndex[index][track].Elements.Count == 1) {
                        trackIndex[index][track].Elements[0].TextOverride = track.UI_Train_ID;
                        if (simulation.Multiplayer.Enabled) {
                            simulation.Multiplayer.SetDescriptor(index, trackIndex[index][track].ID, track.UI_Train_ID);
                        }
                    }
                }

                foreach (Section section in simulation.sections) {
                    if (sectionIndex[index].ContainsKey(section)) {
                        List<Group> orderedGroups = sectionIndex[index][section].OrderedGroups;
                        string[] text = sectionIndex[index][section].ABS.OccupyingTrains.ToArray();

                        for (int i = 0; i < orderedGroups.Count; ++i) {
                            Group group = orderedGroups[i];
                            if (text.Length > i) {
                                group.Elements[0].TextOverride = text[i];
                                if (simulation.Multiplayer.Enabled) {
                                    simulation.Multiplayer.SetDescriptor(index, group.ID, text[i]);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes every screen that shows this section. The occupying trains are reversed when
        /// the section's DirectionFlag differs from the TNVSection's NormalDirection. Trains [A, B]
        /// with groups g0..g2 and a reversed direction give g0 = B, g1 = A and g2 = "". Every
        /// group, blank ones included, is mirrored to multiplayer.
        /// </summary>
        void Section_DescriptorOverview(Section section) {
            for (int index = 0; index < NUM_UI_SCREENS; ++index) {
                if (sectionIndex.ContainsKey(index) && sectionIndex[index].ContainsKey(section)) {
                    List<Group> orderedGroups = sectionIndex[index][section].OrderedGroups;
                    List<string> text = new List<string>(sectionIndex[index][section].ABS.OccupyingTrains);

                    if (section.DirectionFlag != sectionIndex[index][section].NormalDirection) {
                        text.Reverse();
                    }

                    for (int i = 0; i < orderedGroups.Count; ++i) {
                        Group group = orderedGroups[i];
                        if (text.Count > i) {
                            group.Elements[0].TextOverride = Clip(text[i]);
                        }
                        else {
                            group.Elements[0].TextOverride = "";
                        }

                        if (simulation.Multiplayer.Enabled) {
                            simulation.Multiplayer.SetDescriptor(index, group.ID, group.Elements[0].TextOverride);
                        }
                    }

                    // One render request per matching screen, though each one draws only the
                    // current screen.
                    UpdateRequired = true;
                }
            }
        }

        /// <summary>
        /// Removes this form's handlers from tracks, TNVSections and the simulation, disconnects
        /// each TNVSection, and disposes the cursors and font family created in the constructor.
        /// </summary>
        public void Disconnect() {
            for (int i = 0; i < simulation.tracks.Count; ++i) {
                try {
                    for (int n = 0; n < NUM_UI_SCREENS; ++n) {
                        // Removed NUM_UI_SCREENS times to balance up to one subscription per
                        // screen in Connect. Removing a handler that is not subscribed does
                        // nothing, and any exception is ignored per track.
                        simulation.tracks[i].onTrainDescriptorChange -= new OnTrainDescriptorChange(TrainDescriptorOverview_onTrainDescriptorChange);
                    }
                }
                catch { }
            }

            for (int index = 0; index < NUM_UI_SCREENS; ++index) {
                if (sectionIndex.ContainsKey(index)) {
                    foreach (KeyValuePair<Section, TNVSection> pair in sectionIndex[index]) {
                        pair.Value.descriptorChange -= new TNVSection.OnSectionDescriptorChange(Section_DescriptorOverview);
                        pair.Value.Disconnect();
                    }
                }
            }

            simulation.onPanelViewLocationChange -= new Sim.PanelViewLocationChange(simulation_onPanelViewLocationChange);

            hand.Dispose();
            grab.Dispose();
            placeTrainNum.Dispose();
            customFontFamily.Dispose();
        }

        /// <summary>
        /// Load "On the fly" graphic from a resource definition
        /// </summary>
        /// <param name="index">index of graphic into graphics array</param>
        /// <param name="resourcename">name of the embedded resource to load</param>
        void LoadGraphic(int index, string resourcename) {
            // The resource is expected as UTF-8 SVG bytes. When it is missing or empty, graphic,
            // pipeline and lockObjs stay null for this index, while Connect, Render and hit
            // testing index them without checks.
            XmlDataDocument document = new XmlDataDocument();
            byte[] data = (byte[])simulation.rmPanel.GetObject(resourcename);
            if (data != null && data.Length > 0) {
                string graphicdata = System.Text.Encoding.UTF8.GetString(data);
                document.LoadXml(graphicdata);
                graphic[index] = new SVGraphic(document, PRIMARY_SCALE_FACTOR);
                // Half the canvas size lets the graphic centre ZoomPoint on the canvas.
                graphic[index].CanvasHalfHeight = canvas.Height / 2;
                graphic[index].CanvasHalfWidth = canvas.Width / 2;
                graphic[index].ZoomPoint = InitialZoomPoint;

                // Overridden descriptor texts use the embedded typewriter font family.
                graphic[index].TextOverrideFamily = customFontFamily.Family;

                RenderToBitmap render = new RenderToBitmap(Common.svgops.Render.ToBitmap);
                // The lock object is created inline and stored in lockObjs, so the pipeline and
                // the Dragging setter share the same instance. The screen index serves as the
                // pipeline's id in completion callbacks.
                pipeline[index] = new RenderPipeline(render, graphic[index].Bounds.Size, index, lockObjs[index] = new object());

                pipeline[index].onRenderComplete += new RenderPipeline.RenderComplete(TrainDescriptorOverview_onRenderComplete);
            }
        }

        /// <summary>
        /// id is the screen index. Only the current screen's bitmap replaces the canvas image,
        /// after the old one is disposed, but every finished render is pushed to mapped endpoints.
        /// </summary>
        void TrainDescriptorOverview_onRenderComplete(int id, Bitmap render) {
            if (CurrentIndex == id) {
                if (canvas.Image != null) {
                    canvas.Image.Dispose();

                }
                canvas.Image = render;
            }

            PushImageToNetwork(render, id);
        }

        private void SetLoadTime(long milliseconds) {
        }

        void MainForm_Shown(object sender, EventArgs e) {
            // Re-renders the current screen once the form is first shown.
            Render(CurrentIndex);
        }

        /// <summary>
        /// Hands the graphic and the Scale in effect now to this screen's pipeline. The bitmap
        /// comes back through TrainDescriptorOverview_onRenderComplete.
        /// </summary>
        void Render(int index) {
            object[] renderData = new object[] { graphic[index], scale };
            pipeline[index].Render(renderData);
        }

        /// <summary>
        /// Draws the given screen synchronously, the current one into the existing canvas image,
        /// and pushes it under the given index.
        /// </summary>
        void RenderImmediate(int index) {
            // With no canvas image, nothing is drawn or pushed. Other screens draw into a
            // temporary bitmap of the canvas image's size, which is disposed after the push; the
            // current screen draws straight into the canvas image.
            if (canvas.Image != null) {
                Image target = index == CurrentIndex ? canvas.Image : new Bitmap(canvas.Image.Width, canvas.Image.Height);
                using (Graphics gr = Graphics.FromImage(target)) {
                    gr.Clear(global::System.Drawing.Color.Black);
                    Common.svgops.Render.ToGraphics(graphic[index], gr, scale);
                }
                canvas.Invalidate();

                PushImageToNetwork(target, index);
                if (target != canvas.Image) {
                    target.Dispose();
                }
            }
        }

        /// <summary>
        /// Screen indexes become one-based identifier strings, so screen 0 is "1". Each mapping
        /// with that identifier and a registered transmitter receives a copy tagged with the
        /// identifier. A disconnected transmitter is sent the copy first and then asked to connect.
        /// </summary>
        void PushImageToNetwork(Image image, int index) {
            index++;
            List<NetworkEndpointMapping> foundMappings;
            if (MappingsExist((index).ToString(), out foundMappings)) {
                foreach (NetworkEndpointMapping mapping in foundMappings) {
                    if (imageTransmitter.ContainsKey(mapping.Endpoint)) {
                        ImageTransmitter transmitter = imageTransmitter[mapping.Endpoint];
                        if (transmitter.Connected) {
                            // A fresh copy carries the Tag and leaves the caller's image
                            // untouched. using disposes it once Send returns.
                            using (Bitmap tagged = new Bitmap(image)) {
                                tagged.Tag = (index).ToString();
                                transmitter.Send(tagged);
                            }
                        }
                        else {
                            using (Bitmap tagged = new Bitmap(image)) {
                                tagged.Tag = (index).ToString();
                                transmitter.Send(tagged);
                            }
                            transmitter.Connect();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// id is the one-based identifier string used by PushImageToNetwork. Only connected
        /// transmitters are asked to kill the stream.
        /// </summary>
        void KillImageStream(string id) {
            List<NetworkEndpointMapping> foundMappings;
            if (MappingsExist(id, out foundMappings)) {
                foreach (NetworkEndpointMapping mapping in foundMappings) {
                    if (imageTransmitter.ContainsKey(mapping.Endpoint)) {
                        ImageTransmitter transmitter = imageTransmitter[mapping.Endpoint];
                        if (transmitter.Connected) {
                            transmitter.Kill(id);
                        }
                    }
                }
            }
        }

        bool MappingsExist(string index, out List<NetworkEndpointMapping> foundMappings) {
            // Identifiers are compared as whole strings, so "1" does not match "10".
            foundMappings = Mappings.FindAll(m => m.Identifier == index);
            return (foundMappings.Count > 0);
        }

        /// <summary>
        /// When trainNumberEdit is disabled, a committed number is waiting to be placed. Clicking a
        /// track writes it there, or clears the track when the number starts with 0 or -. Clicking
        /// an occupied section slot asks that ABS to rename the entry. Either placement re-enables
        /// the edit box. Every click also starts a drag.
        /// </summary>
        void canvas_MouseDown(object sender, MouseEventArgs e) {
            Track track = TrackAt(e.Location);
            if (track != null && !trainNumberEdit.Enabled) {
                // The train already on the track is checked against the typed ID before the track
                // changes, so a matching guess earns the verification salary.
                Consist consist = simulation.consistList.TrainOnTrack(track);
                if (consist != null && consist.ID == trainNumberEdit.Text) {
                    simulation.salary.Update(RenviRen.GamePlay.Salary.SalaryValues.VerifiedTrainID);
                }

                if (UserWantsToClearTrainNumber(trainNumberEdit.Text)) {
                    track.UI_Train_ID = string.Empty;
                }
                else {
                    track.UI_Train_ID = trainNumberEdit.Text;
                }

                trainNumberEdit.Text = string.Empty;
                // Enabling the edit box ends placement mode, and its EnabledChanged handler clears
                // the hover highlight.
                trainNumberEdit.Enabled = true;
            }
            else {
                Group subGroup;
                TNVSection tnvSection = SectionAt(e.Location, out subGroup);
                if (tnvSection != null && subGroup != null && !trainNumberEdit.Enabled) {
                    List<Group> orderedGroups = tnvSection.OrderedGroups;
                    List<string> text = new List<string>(tnvSection.ABS.OccupyingTrains);

                    // Reversed exactly as in Section_DescriptorOverview, so list position i refers
                    // to the same group as on screen.
                    if (tnvSection.ABS.DirectionFlag != tnvSection.NormalDirection) {
                        text.Reverse();
                    }

                    for (int i = 0; i < orderedGroups.Count; ++i) {
                        Group group = orderedGroups[i];
                        if (text.Count > i && group == subGroup) {
                            // Only a group that currently holds a train entry accepts the change.
                            // The old name passed is the displayed, possibly clipped, text.
                            tnvSection.ABS.NotifyTrainEntryChange(group.Elements[0].TextOverride, trainNumberEdit.Text);
                            trainNumberEdit.Text = "";
                            trainNumberEdit.Enabled = true;
                            break;
                        }
                    }
                }
            }

            // Dragging starts on every mouse-down, placement clicks included, so releasing the
            // button always commits a pan.
            Dragging = true;
            DragPoint = e.Location;
            panel.Cursor = grab;

            if (trainNumberEdit.Enabled) {
                trainNumberEdit.Focus();
            }
        }

        /// <summary>
        /// Non-empty text beginning with 0 or - means clear: "0", "-" and "0123" return true, while
        /// "123" and "" return false.
        /// </summary>
        private static bool UserWantsToClearTrainNumber(string trainNumber) {
            bool clear = false;

            if (!string.IsNullOrEmpty(trainNumber)) {
                if (trainNumber.StartsWith("0") || trainNumber.StartsWith("-")) {
                    clear = true;
                }
            }

            return clear;
        }

        /// <summary>
        /// Leaving the canvas ends any drag, which re-renders at the new zoom point, and stops
        /// wheel zoom from applying to the descriptor view.
        /// </summary>
        void canvas_MouseLeave(object sender, EventArgs e) {
            Dragging = false;
            panel.Cursor = Cursors.Default;
            MouseIsInZoomView = false;
        }

        void canvas_MouseUp(object sender, MouseEventArgs e) {
            Dragging = false;
            panel.Cursor = hand;
        }

        /// <summary>
        /// e.Location is canvas-relative. Adding the canvas position and subtracting the grab point
        /// keeps the grabbed pixel under the pointer: DragPoint (100, 50), canvas at (0, 0) and
        /// mouse at (110, 50) move the canvas to (10, 0).
        /// </summary>
        void canvas_MouseMove(object sender, MouseEventArgs e) {
            if (Dragging) {
                Point p = e.Location;
                p.Offset(canvas.Location.X, canvas.Location.Y);
                p.Offset(-DragPoint.X, -DragPoint.Y);
                canvas.Location = p;
                panel.Cursor = grab;
                return;
            }

            Group subGroup = null;
            Track track = TrackAt(e.Location);
            TNVSection tnvSection = SectionAt(e.Location, out subGroup);
            // A track under the pointer takes precedence over a section for the hover hint.
            if (track != null) {
                hoverHint.Text = track.FriendlyName;
            }
            else if (tnvSection != null) {
                hoverHint.Text = tnvSection.ABS.Description;
            }
            else {
                hoverHint.Text = "";
            }

            // The placement cursor shows only while a number awaits placement and the pointer is
            // over a track or section.
            if (!trainNumberEdit.Enabled && (track != null || tnvSection != null)) {
                panel.Cursor = placeTrainNum;
            }
            else {
                panel.Cursor = hand;
            }

            MouseIsInZoomView = true;
        }

        /// <summary>
        /// Panel coordinates minus the canvas position give the grab point in canvas coordinates,
        /// the same convention canvas_MouseDown uses, so both MouseMove handlers agree.
        /// </summary>
        void panel_MouseDown(object sender, MouseEventArgs e) {
            Dragging = true;
            panel.Cursor = grab;
            Point p = e.Location;
            Point l = canvas.Location;
            p.Offset(-l.X, -l.Y);
            DragPoint = p;
        }

        void panel_MouseUp(object sender, MouseEventArgs e) {
            Dragging = false;
            panel.Cursor = hand;
        }

        /// <summary>
        /// Panel events already arrive in panel coordinates, so only the grab point is subtracted.
        /// </summary>
        void panel_MouseMove(object sender, MouseEventArgs e) {
            if (Dragging) {
                Point p = e.Location;
                p.Offset(-DragPoint.X, -DragPoint.Y);
                canvas.Location = p;
                return;
            }

            MouseIsInZoomView = true;
        }

        void panel_SizeChanged(object sender, EventArgs e) {
            CenterCanvas();
        }

        void toolStrip1_MouseEnter(object sender, EventArgs e) {
            panel.Cursor = Cursors.Default;
        }

        void canvas_MouseEnter(object sender, EventArgs e) {
            panel.Cursor = hand;
            MouseIsInZoomView = true;
        }

        void panel_MouseEnter(object sender, EventArgs e) {
            panel.Cursor = hand;
            MouseIsInZoomView = true;
        }

        /// <summary>
        /// Zooms whichever view holds the mouse, checking the descriptor view first. Dispatcher
        /// wheel zoom redraws only the current dispatcher screen and keeps it out of multiplayer.
        /// </summary>
        void panel_MouseWheel(object sender, MouseEventArgs e) {
            if (MouseIsInZoomView) {
                if (e.Delta > 0) {
                    if (Scale < MAXZOOM) {
                        // The factor scales with the wheel delta, so one notch (120) gives 1.08
                        // and two notches give 1.16.
                        Scale *= (1.0f + ZOOMSTEP * (e.Delta / 120.0f));
                        Render(CurrentIndex);
                    }
                }
                else {
                    if (Scale > MINZOOM) {
                        // e.Delta is negative here, so one notch gives a factor of 0.92.
                        Scale *= (1.0f + ZOOMSTEP * (e.Delta / 120.0f));
                        Render(CurrentIndex);
                    }
                }
            }
            else if (MouseIsInDispatcherView) {
                if (e.Delta > 0) {
                    if (Dispatcher_Scale < DISPATCHER_MAXZOOM) {
                        Dispatcher_Scale *= (1.0f + DISPATCHER_ZOOMSTEP * (e.Delta / 120.0f));
                        BypassMultiPlayer = true;
                        RenderDispatcher(CurrentIndex);
                        BypassMultiPlayer = false;
                        canvasDispatcher.Invalidate();
                    }
                }
                else {
                    if (Dispatcher_Scale > DISPATCHER_MINZOOM) {
                        Dispatcher_Scale *= (1.0f + DISPATCHER_ZOOMSTEP * (e.Delta / 120.0f));
                        BypassMultiPlayer = true;
                        RenderDispatcher(CurrentIndex);
                        BypassMultiPlayer = false;
                        canvasDispatcher.Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Fixed steps of 1.08 and 0.92, equal to one wheel notch, bounded the same way as the
        /// wheel.
        /// </summary>
        void toolStripButton8_Click(object sender, EventArgs e) {
            if (Scale < MAXZOOM) {
                Scale *= 1.08f;
                Render(CurrentIndex);
            }
        }

        void toolStripButton9_Click(object sender, EventArgs e) {
            if (Scale > MINZOOM) {
                Scale *= 0.92f;
                Render(CurrentIndex);
            }
        }

        void toolStripButton10_Click(object sender, EventArgs e) {
            // Zoom (to fit) driver control
            graphic[CurrentIndex].ZoomPoint = CENTER_POINT;
            // Resets the shared Scale, but only the current screen's zoom point.
            Scale = DEFAULTSCALE;

            Render(CurrentIndex);
        }

        /// <summary>
        /// Persists window placement, splitter, both scales, the initial zoom point and the
        /// dispatcher time pairs in the order the constructor reads them. A close by the user is
        /// cancelled and the form hidden, so the same instance can be shown again. Other close
        /// reasons let it close.
        /// </summary>
        void TrainDescriptorOverview_FormClosing(object sender, FormClosingEventArgs e) {
            // Store size between sessions
            if (Settings.Default.RememberWorkspace) {
                Settings.Default.TrainDescriptorOverviewSize = this.Size;
                Settings.Default.TrainDescriptorOverviewLocation = this.Location;
                Settings.Default.TrainDescriptorOverviewSplitter = tnvSplitter.SplitterDistance;
                Settings.Default.TrainDescriptorOverviewTNVScale = Scale;
                Settings.Default.TrainDescriptorOverviewDispatcherScale = Dispatcher_Scale;
                // Coordinates are truncated to whole numbers, because the setting holds a Point.
                Settings.Default.TrainDescriptorOverviewZoomPoint = new Point((int)InitialZoomPoint.X, (int)InitialZoomPoint.Y);
                List<int> rangeInitializer = new List<int>();
                for (int index = 0; index < NUM_UI_SCREENS; index++) {
                    // Writes one future/history pair per existing dispatcher screen, up to
                    // NUM_UI_SCREENS, matching the pairs the constructor consumes.
                    if (index < simulation.DispatcherScreens.Count) {
                        rangeInitializer.Add(simulation.DispatcherScreens[index].FutureTrainsTime);
                        rangeInitializer.Add(simulation.DispatcherScreens[index].HistoryTrainsTime);
                    }
                }
                Settings.Default.TrainDescriptorOverviewDispatcherRanges = CommonConversions.SerializeInt(rangeInitializer);
            }
            
            if (e.CloseReason == CloseReason.UserClosing) {
                e.Cancel = true;
                Hide();
            }
            
        }

        /// <summary>
        /// Maps the mouse point back into graphic space with the current graphic and Scale, then
        /// tests each single-element track group whose text bounds have been computed. The loop
        /// never breaks, so the last hit wins.
        /// </summary>
        Track TrackAt(Point point) {
            Track found = null;

            foreach (KeyValuePair<Track, Group> pair in trackIndex[CurrentIndex]) {
                if (pair.Value.Elements.Count == 1 && pair.Value.Elements[0].HasComputedTextBounds) {
                    PointF testPt = Common.svgops.Math.InverseScale(graphic[currentIndex], new PointF(point.X, point.Y), Scale);
                    if (pair.Value.Elements[0].TestHit(testPt)) {
                        found = pair.Key;
                    }
                }

            }

            return found;
        }

        /// <summary>
        /// Works like TrackAt over every group of every section on the current screen, and also
        /// returns the hit group. The last hit wins.
        /// </summary>
        TNVSection SectionAt(Point point, out Group foundGroup) {
            TNVSection found = null;
            foundGroup = null;

            foreach (KeyValuePair<Section, TNVSection> pair in sectionIndex[CurrentIndex]) {
                foreach (Group group in pair.Value.GraphicsGroups) {
                    if (group.Elements.Count == 1 && group.Elements[0].HasComputedTextBounds) {
                        PointF testPt = Common.svgops.Math.InverseScale(graphic[CurrentIndex], new PointF(point.X, point.Y), Scale);
                        if (group.Elements[0].TestHit(testPt)) {
                            found = pair.Value;
                            foundGroup = group;
                        }
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Any casing of CLR clears the beeper on all tracks, plays a beep and empties the box. Any
        /// other non-empty text disables the box, which is the placement mode canvas_MouseDown
        /// waits for. Empty text changes nothing but still re-renders.
        /// </summary>
        void trainNumberCommit_Click(object sender, EventArgs e) {
            if (!string.IsNullOrEmpty(trainNumberEdit.Text)) {
                string trainNumber = trainNumberEdit.Text.ToUpper();
                if (trainNumber == "CLR") {
                    // Clear beeper on all tracks
                    foreach (Track track in simulation.tracks) {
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

        void trainNumberEdit_Enter(object sender, EventArgs e) {
            if (simulation != null) {
                // Simulation shortcuts are turned off while the box has focus, so typed keys reach
                // it, and turned back on in trainNumberEdit_Leave.
                simulation.DisableShortCuts();
                trainNumberEdit.BackColor = Color.LemonChiffon;
            }
        }

        void trainNumberEdit_Leave(object sender, EventArgs e) {
            if (simulation != null) {
                simulation.EnableShortCuts();
                trainNumberEdit.BackColor = Color.White;
            }
        }

        void TrainDescriptorOverview_KeyPress(object sender, KeyPressEventArgs e) {

        }

        void TrainDescriptorOverview_KeyDown(object sender, KeyEventArgs e) {
            // With KeyPreview on, Escape reaches the form first and cancels a pending placement
            // from anywhere in it.
            if (e.KeyData == Keys.Escape) {
                trainNumberEdit.Text = "";
                trainNumberEdit.Enabled = true;
            }
        }

        /// <summary>
        /// Highlights every track and section group on the current screen while placement is
        /// pending, then asks for a render to show the change.
        /// </summary>
        void trainNumberEdit_EnabledChanged(object sender, EventArgs e) {
            foreach (KeyValuePair<Track, Group> pair in trackIndex[CurrentIndex]) {
                pair.Value.Hover = !trainNumberEdit.Enabled;
            }

            foreach (KeyValuePair<Section, TNVSection> pair in sectionIndex[CurrentIndex]) {
                foreach (Group group in pair.Value.GraphicsGroups) {
                    group.Hover = !trainNumberEdit.Enabled;
                }
            }

            UpdateRequired = true;
        }

        void networkConfig_DropDownOpening(object sender, EventArgs e) {
        }

        private void ShowNetworkConfig() {
        }

        void bind_Click(object sender, EventArgs e) {
        }

        void unbind_Click(object sender, EventArgs e) {
        }

        private void AddMapping(NetworkEndpointMapping mapping) {
        }

        private bool DuplicateMapping(NetworkEndpointMapping mapping) {
            NetworkEndpointMapping found = Mappings.Find(
                delegate(NetworkEndpointMapping m) {
                    // A mapping counts as a duplicate only when both its endpoint, compared with
                    // ==, and its identifier equal an existing entry.
                    return ((mapping.Endpoint == m.Endpoint)
                    && (mapping.Identifier == m.Identifier));
                });

            return !(found == null);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // Pipelines are disposed and transmitters closed whatever the value of disposing.
            if (disposing && (components != null)) {
                components.Dispose();
            }

            for (int i = 0; i < NUM_UI_SCREENS; ++i) {
                if (pipeline[i] != null) {
                    pipeline[i].Dispose();
                }
            }

            foreach (KeyValuePair<NetworkEndPoint, ImageTransmitter> pair in imageTransmitter) {
                pair.Value.Close();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Redraws all four screens synchronously and pushes each one. Progress is set after each
        /// screen to 0, 25, 50 and then 75 before the wait form closes.
        /// </summary>
        void refreshButton_Click(object sender, EventArgs e) {
            using (WaitForm w = new WaitForm(this, false)) {
                w.Show();

                for (int i = 0; i < NUM_UI_SCREENS; ++i) {
                    RenderImmediate(i);
                    w.SetPosition(((i) * 100) / NUM_UI_SCREENS);
                }
            }
        }

        private void trainNumberEdit_TextChanged(object sender, EventArgs e) {
            // Reassesses the typed text on every keystroke.
            CheckUserText(trainNumberEdit.Text);
        }

        private void findButton_Click(object sender, EventArgs e) {
            // Find occurence of train by id and switch CurrentIndex if need be
            int index = FindTrain(trainNumberEdit.Text);
            // FindTrain returns the first screen showing the exact text. The view switches only
            // when that screen is not already current.
            if (index >= 0 && index != CurrentIndex) {
                CurrentIndex = index;
                SwitchScreen(false);
            }
        }

        /// <summary>
        /// Does what needs to be done in order to get this screen tidied up after being switched back to top
        /// </summary>
        /// <param name="UpdateMultiplayer">True if the multiplayer state should also be set to this screen.</param>
        private void SwitchScreen(bool UpdateMultiplayer) {
            // Re-renders the descriptor view at once. The dispatcher re-render stays out of
            // multiplayer unless UpdateMultiplayer is true.
            Render(CurrentIndex);

            if (!UpdateMultiplayer) {
                BypassMultiPlayer = true;
            }

            RenderDispatcher(CurrentIndex);

            if (!UpdateMultiplayer) {
                BypassMultiPlayer = false;
            }

            // The time boxes take the new screen's values, clipped to their limits, without the
            // ValueChanged handlers writing back.
            forceChange = true;
            futureTime.Value = Common.Helpers.MathHelper.Clip(simulation.DispatcherScreenGenerators[CurrentIndex].Screen.FutureTrainsTime, futureTime.Minimum, futureTime.Maximum);
            pastTime.Value = Common.Helpers.MathHelper.Clip(simulation.DispatcherScreenGenerators[CurrentIndex].Screen.HistoryTrainsTime, pastTime.Minimum, futureTime.Maximum);
            forceChange = false;

            SetFormTitle();
            canvasDispatcher.Invalidate();

            // Keeps the toolbar check marks in step with CurrentIndex.
            screenButton0A.Checked = (CurrentIndex == 0);
            screenButton1A.Checked = (CurrentIndex == 1);
            screenButton2A.Checked = (CurrentIndex == 2);
            screenButton3A.Checked = (CurrentIndex == 3);
            screenButton4A.Checked = (CurrentIndex == 4);
        }

        private void SetFormTitle() {
            // Shown as the designer caption, a dash and the current dispatcher screen's
            // description.
            this.Text = FormName + " - " + simulation.DispatcherScreenGenerators[CurrentIndex].Screen.Description;
        }

        private void screenButton0_Click(object sender, EventArgs e) {
            if (CurrentIndex != 0) {
                CurrentIndex = 0;
                SwitchScreen(false);
            }
        }

        private void screenButton1_Click(object sender, EventArgs e) {
            if (CurrentIndex != 1) {
                CurrentIndex = 1;
                SwitchScreen(false);
            }
        }

        private void screenButton2_Click(object sender, EventArgs e) {
            if (CurrentIndex != 2) {
                CurrentIndex = 2;
                SwitchScreen(false);
            }
        }

        private void screenButton3_Click(object sender, EventArgs e) {
            if (CurrentIndex != 3) {
                CurrentIndex = 3;
                SwitchScreen(false);
            }
        }

        #region Dispatcher interactions
        private void toolStripButton15_Click(object sender, EventArgs e) {
            // Zoom In
            if (Dispatcher_Scale < DISPATCHER_MAXZOOM) {
                // The toolbar step of 1.04 equals one wheel notch, but unlike the wheel it redraws
                // all four dispatcher screens, each kept out of multiplayer.
                Dispatcher_Scale *= 1.04f;
                BypassMultiPlayer = true;
                for (int i = 0; i < NUM_UI_SCREENS; ++i) {
                    RenderDispatcher(i);
                }
                BypassMultiPlayer = false;
                canvasDispatcher.Invalidate();
            }
        }

        private void toolStripButton16_Click(object sender, EventArgs e) {
            // Zoom Out
            if (Dispatcher_Scale > DISPATCHER_MINZOOM) {
                Dispatcher_Scale *= 0.96f;
                BypassMultiPlayer = true;
                for (int i = 0; i < NUM_UI_SCREENS; ++i) {
                    RenderDispatcher(i);
                }
                BypassMultiPlayer = false;
                canvasDispatcher.Invalidate();
            }
        }

        private void panel1_SizeChanged(object sender, EventArgs e) {
            CenterDispatcherCanvas();
        }

        private void canvasDispatcher_Click(object sender, EventArgs e) {

        }
        #endregion

        #region Screen 4 Interactions
        private void screenButton4A_Click(object sender, EventArgs e) {
            if (CurrentIndex != 4) {
                CurrentIndex = 4;
                SwitchScreen(false);
            }
        }


        #endregion
        private void futureTime_ValueChanged(decimal value) {
            // Writes the value to the current dispatcher screen, recomputes its data and redraws
            // it, sending the items to multiplayer because no bypass is set. Focus then moves to
            // the dispatcher panel whether or not the change was forced.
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

        /// <summary>
        /// Gates automatic screen switching in simulation_onPanelViewLocationChange and follows
        /// fixButton's checked state.
        /// </summary>
        public bool AllowScrolling { get; set; }

        private void fixButton_Click(object sender, EventArgs e) {
            AllowScrolling = fixButton.Checked;
        }

        // Mouse is over one of the zoom button views
        private bool mouseIsInZoomView = false;
        /// <summary>
        /// Gates descriptor wheel zoom. Transitions are logged to the console.
        /// </summary>
        public bool MouseIsInZoomView {
            get {
                return mouseIsInZoomView;
            }
            set {
                if (mouseIsInZoomView != value) {
                    Console.WriteLine("In view: {0} -> {1}", mouseIsInZoomView, value);
                }
                mouseIsInZoomView = value;
            }
        }

        private void panel_MouseLeave(object sender, EventArgs e) {
            MouseIsInZoomView = false;
        }

        /// <summary>
        /// Gates dispatcher wheel zoom. The dispatcher canvas and its panel set it on enter and
        /// clear it on leave.
        /// </summary>
        public bool MouseIsInDispatcherView { get; set; }

        private void toolStripButton17_Click(object sender, EventArgs e) {
            // Resets the dispatcher zoom to its starting value and redraws only the current
            // screen. No bypass is set, so its items are also sent to multiplayer.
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

        private void toolStripButton17_Click_1(object sender, EventArgs e) {
            Dispatcher_Scale = 0.03F;
            RenderDispatcher(CurrentIndex);
        }

        private void toolStrip2_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {

        }

        /// <summary>
        /// Works out three facts about the typed text: a consist with this ID exists, some track
        /// shows it (the last matching track is kept), and FindTrain sees it on any screen. These
        /// set the commit button, the find button and the location label. Empty text leaves all
        /// three as they were.
        /// </summary>
        private void CheckUserText(string text) {
            if (!string.IsNullOrEmpty(text)) {
                bool isOnRailway = false;
                bool isKnownSynergyTrain = false;
                bool isPlacedOnTNV = false;
                bool expertSynergyBlock = Settings.Default.TNVExpert;

                // Is this a train managed by synergy
                Consist userText_Train = simulation.consistList.WithTrainID(text);
                if (userText_Train != null) {
                    isKnownSynergyTrain = true;
                }

                // Has this train been placed on the TNV
                Track userText_Track = null;
                foreach (Track track in simulation.tracks) {
                    if (track.UI_Train_ID.Equals(text)) {
                        userText_Track = track;
                        isPlacedOnTNV = true;
                    }
                }

                // Has this train been placed on the railway
                isOnRailway = FindTrain(text) >= 0;

                // A known train already placed on the TNV: commit is allowed and the label reads
                // "1234 : " followed by the track name.
                if (isKnownSynergyTrain && isPlacedOnTNV) {
                    trainNumberCommit.Enabled = true;
                    if (isOnRailway) {
                        findButton.Visible = true;
                    }
                    foundTrainLocationLabel.Visible = true;
                    foundTrainLocationLabel.Text = userText_Track.UI_Train_ID + " : " + userText_Track.FriendlyName;
                }
                else if (isPlacedOnTNV && !isKnownSynergyTrain && !expertSynergyBlock) {
                    trainNumberCommit.Enabled = false;
                    if (isOnRailway) {
                        findButton.Visible = true;
                    }
                    foundTrainLocationLabel.Visible = true;
                    // When no consist occupies the track, the label becomes visible but keeps its
                    // previous text.
                    Consist consistOnTrack = simulation.consistList.TrainOnTrack(userText_Track);
                    if (consistOnTrack != null) {
                        foundTrainLocationLabel.Text = userText_Track.UI_Train_ID + " : " + userText_Track.FriendlyName + "  (" + consistOnTrack.ID + ")!!!";
                    }
                }
                else if(isPlacedOnTNV && !expertSynergyBlock) {
                    trainNumberCommit.Enabled = false;
                    if (isOnRailway) {
                        findButton.Visible = true;
                    }
                    foundTrainLocationLabel.Visible = true;
                    foundTrainLocationLabel.Text = userText_Track.UI_Train_ID + " : " + userText_Track.FriendlyName;

                }
                else if (isKnownSynergyTrain && !isPlacedOnTNV && !expertSynergyBlock) {
                    trainNumberCommit.Enabled = true;
                    if (isOnRailway) {
                        findButton.Visible = true;
                    }
                    findButton.Visible = true;
                    foundTrainLocationLabel.Visible = true;
                    foundTrainLocationLabel.Text = "?????? : " + userText_Train.On.Last.FriendlyName + "  (" + userText_Train.ID + ")";   // We don't know if the FIRST.back or LAST.back is right one.
                }
                else {

                    // Expert mode, or text that matches nothing: commit stays enabled while the
                    // find button and label are hidden.
                    trainNumberCommit.Enabled = true; // Fake enables the train commit button - NOT SORT OF A GOOD IDEA, but required functionality in all circumstances
                    findButton.Visible = false;
                    foundTrainLocationLabel.Visible = false;
                    foundTrainLocationLabel.Text = "";
                }
            }
        }

        /// <summary>
        /// Scans screens in order, checking section groups before track groups. It matches
        /// single-element groups with computed text bounds whose TextOverride equals the text
        /// exactly, and returns the first screen found or -1. Change handlers store clipped texts,
        /// so searching for "1234567" misses a descriptor shown as "234567".
        /// </summary>
        private int FindTrain(string text) {
            int found = -1;

            bool matched = false;
            for (found = 0; found < NUM_UI_SCREENS; found++) {
                foreach (KeyValuePair<Section, TNVSection> pair in sectionIndex[found]) {
                    foreach (Group group in pair.Value.GraphicsGroups) {
                        if (group.Elements.Count == 1 && group.Elements[0].HasComputedTextBounds && group.Elements[0].TextOverride == text) {
                            matched = true;
                            break;
                        }
                    }
                    if (matched) {
                        break;
                    }
                }

                if (!matched) {
                    foreach (KeyValuePair<Track, Group> pair in trackIndex[found]) {
                        if (pair.Value.Elements.Count == 1 && pair.Value.Elements[0].HasComputedTextBounds && pair.Value.Elements[0].TextOverride == text) {
                            matched = true;
                            break;
                        }
                    }
                    if (matched)
                        break;
                }

                if (matched) {
                    break;
                }
            }

            if (matched) {
                return found;
            }

            return -1;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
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
            this.screenButton4A = new System.Windows.Forms.ToolStripButton();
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
            this.tnvSplitter.BackColor = System.Drawing.SystemColors.Control;
            this.tnvSplitter.ControlBorders = Common.Widgets.SuperSplitter.Borders.None;
            resources.ApplyResources(this.tnvSplitter, "tnvSplitter");
            this.tnvSplitter.Name = "tnvSplitter";
            // 
            // tnvSplitter.Panel1
            // 
            this.tnvSplitter.Panel1.BackColor = System.Drawing.Color.Black;
            this.tnvSplitter.Panel1.Controls.Add(this.toolStrip3);
            this.tnvSplitter.Panel1.Controls.Add(this.panel1);
            // 
            // tnvSplitter.Panel2
            // 
            this.tnvSplitter.Panel2.BackColor = System.Drawing.Color.Black;
            this.tnvSplitter.Panel2.Controls.Add(this.toolStrip2);
            this.tnvSplitter.Panel2.Controls.Add(this.panel);
            // 
            // toolStrip3
            // 
            resources.ApplyResources(this.toolStrip3, "toolStrip3");
            this.toolStrip3.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.screenButton0A,
            this.screenButton1A,
            this.screenButton2A,
            this.screenButton3A,
            this.screenButton4A,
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
            this.screenButton0A.BackColor = System.Drawing.Color.Transparent;
            this.screenButton0A.Checked = true;
            this.screenButton0A.CheckOnClick = true;
            this.screenButton0A.CheckState = System.Windows.Forms.CheckState.Checked;
            this.screenButton0A.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.screenButton0A, "screenButton0A");
            this.screenButton0A.Name = "screenButton0A";
            this.screenButton0A.Click += new System.EventHandler(this.screenButton0_Click);
            // 
            // screenButton1A
            // 
            this.screenButton1A.BackColor = System.Drawing.Color.Transparent;
            this.screenButton1A.CheckOnClick = true;
            this.screenButton1A.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.screenButton1A, "screenButton1A");
            this.screenButton1A.Name = "screenButton1A";
            this.screenButton1A.Click += new System.EventHandler(this.screenButton1_Click);
            // 
            // screenButton2A
            // 
            this.screenButton2A.BackColor = System.Drawing.Color.Transparent;
            this.screenButton2A.CheckOnClick = true;
            this.screenButton2A.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.screenButton2A, "screenButton2A");
            this.screenButton2A.Name = "screenButton2A";
            this.screenButton2A.Click += new System.EventHandler(this.screenButton2_Click);
            // 
            // screenButton3A
            // 
            this.screenButton3A.BackColor = System.Drawing.Color.Transparent;
            this.screenButton3A.CheckOnClick = true;
            this.screenButton3A.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.screenButton3A, "screenButton3A");
            this.screenButton3A.Name = "screenButton3A";
            this.screenButton3A.Click += new System.EventHandler(this.screenButton3_Click);
            // 
            // fixButton
            // 
            this.fixButton.Checked = true;
            this.fixButton.CheckOnClick = true;
            this.fixButton.CheckState = System.Windows.Forms.CheckState.Checked;
            this.fixButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.fixButton.Image = global::Signals_Basic.Properties.Resources.arrows_LR;
            resources.ApplyResources(this.fixButton, "fixButton");
            this.fixButton.Name = "fixButton";
            this.fixButton.Click += new System.EventHandler(this.fixButton_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Margin = new System.Windows.Forms.Padding(30, 0, 0, 0);
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            resources.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
            // 
            // toolStripButton15
            // 
            this.toolStripButton15.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton15.Image = global::Signals_Basic.Properties.Resources.zoom_in;
            resources.ApplyResources(this.toolStripButton15, "toolStripButton15");
            this.toolStripButton15.Name = "toolStripButton15";
            this.toolStripButton15.Click += new System.EventHandler(this.toolStripButton15_Click);
            // 
            // toolStripButton16
            // 
            this.toolStripButton16.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton16.Image = global::Signals_Basic.Properties.Resources.zoom_out;
            resources.ApplyResources(this.toolStripButton16, "toolStripButton16");
            this.toolStripButton16.Name = "toolStripButton16";
            this.toolStripButton16.Click += new System.EventHandler(this.toolStripButton16_Click);
            // 
            // toolStripButton17
            // 
            this.toolStripButton17.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton17.Image = global::Signals_Basic.Properties.Resources.arrow_out;
            resources.ApplyResources(this.toolStripButton17, "toolStripButton17");
            this.toolStripButton17.Name = "toolStripButton17";
            this.toolStripButton17.Click += new System.EventHandler(this.toolStripButton17_Click_1);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // pastTime
            // 
            this.pastTime.BackColor = System.Drawing.SystemColors.Window;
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
            resources.ApplyResources(this.pastTime, "pastTime");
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
            this.futureTime.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.futureTime, "futureTime");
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
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.panel1.Controls.Add(this.canvasDispatcher);
            this.panel1.Name = "panel1";
            this.panel1.MouseLeave += new System.EventHandler(this.panel1_MouseLeave);
            this.panel1.SizeChanged += new System.EventHandler(this.panel1_SizeChanged);
            this.panel1.MouseEnter += new System.EventHandler(this.panel1_MouseEnter);
            // 
            // canvasDispatcher
            // 
            resources.ApplyResources(this.canvasDispatcher, "canvasDispatcher");
            this.canvasDispatcher.BackColor = System.Drawing.Color.Black;
            this.canvasDispatcher.Name = "canvasDispatcher";
            this.canvasDispatcher.TabStop = false;
            this.canvasDispatcher.MouseLeave += new System.EventHandler(this.canvasDispatcher_MouseLeave);
            this.canvasDispatcher.Click += new System.EventHandler(this.canvasDispatcher_Click);
            this.canvasDispatcher.MouseEnter += new System.EventHandler(this.canvasDispatcher_MouseEnter);
            // 
            // toolStrip2
            // 
            resources.ApplyResources(this.toolStrip2, "toolStrip2");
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
            this.toolStripButton8.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton8.Image = global::Signals_Basic.Properties.Resources.zoom_in;
            resources.ApplyResources(this.toolStripButton8, "toolStripButton8");
            this.toolStripButton8.Name = "toolStripButton8";
            this.toolStripButton8.Click += new System.EventHandler(this.toolStripButton8_Click);
            // 
            // toolStripButton9
            // 
            this.toolStripButton9.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton9.Image = global::Signals_Basic.Properties.Resources.zoom_out;
            resources.ApplyResources(this.toolStripButton9, "toolStripButton9");
            this.toolStripButton9.Name = "toolStripButton9";
            this.toolStripButton9.Click += new System.EventHandler(this.toolStripButton9_Click);
            // 
            // toolStripButton10
            // 
            this.toolStripButton10.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton10.Image = global::Signals_Basic.Properties.Resources.arrow_out;
            resources.ApplyResources(this.toolStripButton10, "toolStripButton10");
            this.toolStripButton10.Name = "toolStripButton10";
            this.toolStripButton10.Click += new System.EventHandler(this.toolStripButton10_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // trainNumberEdit
            // 
            this.trainNumberEdit.BackColor = System.Drawing.Color.White;
            this.trainNumberEdit.ForeColor = System.Drawing.Color.Black;
            this.trainNumberEdit.Margin = new System.Windows.Forms.Padding(0);
            this.trainNumberEdit.Name = "trainNumberEdit";
            resources.ApplyResources(this.trainNumberEdit, "trainNumberEdit");
            this.trainNumberEdit.Leave += new System.EventHandler(this.trainNumberEdit_Leave);
            this.trainNumberEdit.EnabledChanged += new System.EventHandler(this.trainNumberEdit_EnabledChanged);
            this.trainNumberEdit.Enter += new System.EventHandler(this.trainNumberEdit_Enter);
            this.trainNumberEdit.TextChanged += new System.EventHandler(this.trainNumberEdit_TextChanged);
            // 
            // trainNumberCommit
            // 
            this.trainNumberCommit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.trainNumberCommit.Image = global::Signals_Basic.Properties.Resources.edit_train_num2;
            resources.ApplyResources(this.trainNumberCommit, "trainNumberCommit");
            this.trainNumberCommit.Margin = new System.Windows.Forms.Padding(2, 1, 0, 2);
            this.trainNumberCommit.Name = "trainNumberCommit";
            this.trainNumberCommit.Click += new System.EventHandler(this.trainNumberCommit_Click);
            // 
            // foundTrainLocationLabel
            // 
            this.foundTrainLocationLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(100)))));
            this.foundTrainLocationLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.foundTrainLocationLabel.Name = "foundTrainLocationLabel";
            resources.ApplyResources(this.foundTrainLocationLabel, "foundTrainLocationLabel");
            // 
            // findButton
            // 
            this.findButton.Image = global::Signals_Basic.Properties.Resources.find;
            resources.ApplyResources(this.findButton, "findButton");
            this.findButton.Name = "findButton";
            this.findButton.Click += new System.EventHandler(this.findButton_Click);
            // 
            // hoverHint
            // 
            this.hoverHint.BackColor = System.Drawing.Color.Black;
            this.hoverHint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.hoverHint.ForeColor = System.Drawing.SystemColors.Window;
            this.hoverHint.Name = "hoverHint";
            resources.ApplyResources(this.hoverHint, "hoverHint");
            // 
            // panel
            // 
            resources.ApplyResources(this.panel, "panel");
            this.panel.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.panel.Controls.Add(this.canvas);
            this.panel.Name = "panel";
            this.panel.MouseLeave += new System.EventHandler(this.panel_MouseLeave);
            this.panel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel_MouseMove);
            this.panel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel_MouseDown);
            this.panel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panel_MouseUp);
            this.panel.MouseEnter += new System.EventHandler(this.panel_MouseEnter);
            // 
            // canvas
            // 
            resources.ApplyResources(this.canvas, "canvas");
            this.canvas.BackColor = System.Drawing.Color.Black;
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
            this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton1.Image = global::Signals_Basic.Properties.Resources.zoom_in;
            resources.ApplyResources(this.toolStripButton1, "toolStripButton1");
            this.toolStripButton1.Name = "toolStripButton1";
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton2.Image = global::Signals_Basic.Properties.Resources.zoom_out;
            resources.ApplyResources(this.toolStripButton2, "toolStripButton2");
            this.toolStripButton2.Name = "toolStripButton2";
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton3.Image = global::Signals_Basic.Properties.Resources.arrow_out;
            resources.ApplyResources(this.toolStripButton3, "toolStripButton3");
            this.toolStripButton3.Name = "toolStripButton3";
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.BackColor = System.Drawing.Color.Transparent;
            this.toolStripLabel1.Name = "toolStripLabel1";
            resources.ApplyResources(this.toolStripLabel1, "toolStripLabel1");
            // 
            // toolStripButton4
            // 
            this.toolStripButton4.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.toolStripButton4, "toolStripButton4");
            this.toolStripButton4.Name = "toolStripButton4";
            // 
            // toolStripButton5
            // 
            this.toolStripButton5.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.toolStripButton5, "toolStripButton5");
            this.toolStripButton5.Name = "toolStripButton5";
            // 
            // toolStripButton6
            // 
            this.toolStripButton6.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.toolStripButton6, "toolStripButton6");
            this.toolStripButton6.Name = "toolStripButton6";
            // 
            // toolStripButton7
            // 
            this.toolStripButton7.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.toolStripButton7, "toolStripButton7");
            this.toolStripButton7.Name = "toolStripButton7";
            // 
            // screenButton4A
            // 
            this.screenButton4A.BackColor = System.Drawing.Color.Transparent;
            this.screenButton4A.CheckOnClick = true;
            this.screenButton4A.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.screenButton4A, "screenButton4A");
            this.screenButton4A.Name = "screenButton4A";
            this.screenButton4A.Click += new System.EventHandler(this.screenButton4A_Click);
            // 
            // TrainDescriptorOverview
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tnvSplitter);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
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

        #endregion

        /// <summary>
        /// Designer container. Dispose disposes it when disposing is true.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Hosts the descriptor canvas. Panning moves the canvas inside it, and CenterCanvas
        /// recentres it on resize and after each drag.
        /// </summary>
        private System.Windows.Forms.Panel panel;
        private System.Windows.Forms.PictureBox canvas;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
        private System.Windows.Forms.ToolStripButton toolStripButton2;
        private System.Windows.Forms.ToolStripButton toolStripButton3;
        private System.Windows.Forms.ToolStripButton toolStripButton4;
        private System.Windows.Forms.ToolStripButton toolStripButton5;
        private System.Windows.Forms.ToolStripButton toolStripButton6;
        private System.Windows.Forms.ToolStripButton toolStripButton7;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private Common.Widgets.SuperSplitter tnvSplitter;
        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// Displays the current dispatcher back buffer, which RenderDispatcher assigns without
        /// copying.
        /// </summary>
        private System.Windows.Forms.PictureBox canvasDispatcher;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton toolStripButton8;
        private System.Windows.Forms.ToolStripButton toolStripButton9;
        private System.Windows.Forms.ToolStripButton toolStripButton10;
        /// <summary>
        /// Its Enabled state doubles as the placement flag: disabled means a committed number waits
        /// for a click on the schematic.
        /// </summary>
        private System.Windows.Forms.ToolStripTextBox trainNumberEdit;
        private System.Windows.Forms.ToolStripButton trainNumberCommit;
        private System.Windows.Forms.ToolStripLabel foundTrainLocationLabel;
        private System.Windows.Forms.ToolStripButton findButton;
        private System.Windows.Forms.ToolStripLabel hoverHint;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStrip toolStrip3;
        private System.Windows.Forms.ToolStripButton toolStripButton15;
        private System.Windows.Forms.ToolStripButton toolStripButton16;
        private System.Windows.Forms.ToolStripButton toolStripButton17;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton screenButton0A;
        private System.Windows.Forms.ToolStripButton screenButton1A;
        private System.Windows.Forms.ToolStripButton screenButton2A;
        private System.Windows.Forms.ToolStripButton screenButton3A;
        /// <summary>
        /// Both spin boxes run from 5 to 60 in steps of 5, and the constructor and SwitchScreen
        /// clip stored values to these limits.
        /// </summary>
        private Common.Widgets.NumericalUpDownToolStripItem futureTime;
        private Common.Widgets.NumericalUpDownToolStripItem pastTime;
        private System.Windows.Forms.ToolStripButton fixButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        /// <summary>
        /// Hidden in the constructor, so only screen buttons 0 to 3 can be clicked.
        /// </summary>
        private System.Windows.Forms.ToolStripButton screenButton4A;

    }
}
