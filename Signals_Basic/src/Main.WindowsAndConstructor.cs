using System;
using System.Collections.Generic;
using System.IO;


using System.Windows.Forms;

using System.Linq;
using System.Drawing;
using System.ComponentModel;

using RenviRen.Simulation;

using RenviRen.UI.TileDrawing.Controls;

using RenviRen.VectorUI;


using Common;
using Common.Helpers;
using Common.Widgets;
using Common.Debug;
using Common.Wrappers;
using Common.RssFeedList;


using Signals_Basic.Forms;
using Signals_Basic.Properties;



namespace Signals_Basic
{
    /// <summary>
    /// This is the Main Dialog Form
    /// </summary>
    public partial class Main : Form
    {
        /// <summary>
        /// The German layout sets the clock panel's MDI parent and may restore its location, but it
        /// does not show it here; it stacks the location box under the tile panel and the train box
        /// under the location box.
        /// </summary>
        private void SimStartLayoutWindowsGermany()
        {
            // Set the MDI Parent for each window
            sim.timePanel.MdiParent = this;
            sim.hglCommForm.MdiParent = this;

            // There are times the settings file is transfered to a new computer
            // and it can recall a forms size and location with values from the former computer
            if (Properties.Settings.Default.SimStartCount < 10000)
            {
                AutosizeTilePanelWidth();
                AutosizeTilePanelHeight();
            }
            // Since the new screen resolution is unknown, store the tile panel boundaries
            // so that the sub-windows can be placed on screen meaningfully
            Rectangle tileBounds = sim.tilePanel.Bounds;

            // If Remember Workspace is enabled, attempt to update the time form's location
            if (Properties.Settings.Default.RememberWorkspace && Is.Valid(Properties.Settings.Default.TimeFormLocation))
            {
                sim.timePanel.Location = Properties.Settings.Default.TimeFormLocation;
            }

            // Layout the locations box [Below Tiles]
            sim.hglLocationForm.MdiParent = this;
            sim.hglLocationForm.Show();

            // If Remember workspace is enabled, attempt restore the locations box's location
            if (Properties.Settings.Default.RememberWorkspace)
            {
                if (Is.Valid(Properties.Settings.Default.LocationCommLocation))
                {
                    sim.hglLocationForm.Location = Properties.Settings.Default.LocationCommLocation;
                }
                else
                {
                    // Weh location is unknown, default to the bottom left of the tile panel
                    sim.hglLocationForm.Left = tileBounds.Left;
                    sim.hglLocationForm.Top = tileBounds.Bottom;
                }
            }
            else
            {
                // Place the locations box at the bottom left of the tile panel
                sim.hglLocationForm.Left = tileBounds.Left;
                sim.hglLocationForm.Top = tileBounds.Bottom;
            }

            // Layout the train comm box [Below the locations box]
            sim.transForm.MdiParent = this;
            sim.transForm.Show();

            // If Remember workspace is enabled, attempt restore the transform box's location
            if (Properties.Settings.Default.RememberWorkspace)
            {
                if (Is.Valid(Properties.Settings.Default.TransFormLocation))
                {
                    sim.transForm.Location = Properties.Settings.Default.TransFormLocation;
                }
                else
                {
                    // When location is unknown, default to the bottom left of the tile panel
                    sim.transForm.Left = tileBounds.Left;
                    // The train box is placed below the location box's bounds, so the location box
                    // has to be positioned before this line.
                    sim.transForm.Top = sim.hglLocationForm.Bounds.Bottom;
                }

                // Check the test case settings parameters
                if (Is.Valid(Properties.Settings.Default.TransFormSize))
                {
                    sim.transForm.Size = Properties.Settings.Default.TransFormSize;
                }

                if (Is.Valid(Properties.Settings.Default.TransFormSplitter))
                {
                    // The splitter distance is restored after the size, because a distance that is
                    // valid only for the restored size could be refused at the old size.
                    sim.transForm.splitContainer1.SplitterDistance = Properties.Settings.Default.TransFormSplitter;
                }
            }
            else
            {
                // Place the transform box at the bottom left of the tile panel
                sim.transForm.Left = tileBounds.Left;
                sim.transForm.Top = sim.hglLocationForm.Bounds.Bottom;
            }
        }

        /// <summary>
        /// Lays out the windows left to right: the clock panel and comm box under the drawing
        /// panel, the location box beside the comm box, and the train box under the comm box. Each
        /// window is shown before it is moved, and a valid saved location always takes precedence
        /// when Remember Workspace is on.
        /// </summary>
        private void SimStartLayoutWindows()
        {
            // Set the MDI Parent for each window
            sim.timePanel.MdiParent = this;

            // Show the time clocks
            sim.timePanel.Show();

            // If there is neither a graphics panel nor a tile panel, the bounds stay empty and
            // every default placement below starts from the top edge.
            Rectangle bounds = Rectangle.Empty;

            // If a graphics box is present, get it bounds
            if (sim.panel != null)
            {
                bounds = sim.panel.Bounds;
            }
            else if (sim.tilePanel != null)
            {
                // Else if a tilePanel is available get it bounds
                bounds = sim.tilePanel.Bounds;
            }

            // If Remember Workspace is enabled, attempt to update the time form's location
            if (Properties.Settings.Default.RememberWorkspace)
            {
                // Recall and set the time form's position
                if (Is.Valid(Properties.Settings.Default.TimeFormLocation))
                {
                    sim.timePanel.Location = Properties.Settings.Default.TimeFormLocation;
                }
                else
                {
                    // Place the timeform below the Tile panel on the far left
                    sim.timePanel.Left = 0;
                    sim.timePanel.Top = bounds.Height + bounds.Top;
                }
            }
            else
            {
                // Place the timeform below the Tile panel on the far left
                sim.timePanel.Left = 0;
                sim.timePanel.Top = bounds.Height + bounds.Top;
            }

            // Layout the communications box [next to the time form]
            sim.hglCommForm.MdiParent = this;
            sim.hglCommForm.Show();

            // If Remember Workspace is enabled attempt to restore communications box position
            if (Properties.Settings.Default.RememberWorkspace)
            {
                if (Is.Valid(Properties.Settings.Default.CommFormLocation))
                {
                    sim.hglCommForm.Location = Properties.Settings.Default.CommFormLocation;
                }
                else
                {
                    // Place the comm box [Next to the time form] 
                    sim.hglCommForm.Left = sim.timePanel.Left + sim.timePanel.Width;
                    sim.hglCommForm.Top = bounds.Height + bounds.Top;
                }
            }
            else
            {
                // Place the comm box next to the time form 
                sim.hglCommForm.Left = sim.timePanel.Left + sim.timePanel.Width;
                sim.hglCommForm.Top = bounds.Height + bounds.Top;
            }

            // Layout the locations box [Next to the comms box]
            sim.hglLocationForm.MdiParent = this;
            sim.hglLocationForm.Show();

            // If Remember Workspace is enabled attempt to restore locations box position
            if (Properties.Settings.Default.RememberWorkspace)
            {
                // If the location box [third box] has not been saved in settings use second box placement
                if (Is.Valid(Properties.Settings.Default.LocationCommLocation))
                {
                    sim.hglLocationForm.Location = Properties.Settings.Default.LocationCommLocation;
                }
                else
                {
                    // When location is unknown, place the locations box next to the comm box
                    sim.hglLocationForm.Left = sim.hglCommForm.Width + sim.hglCommForm.Left;
                    sim.hglLocationForm.Top = sim.hglCommForm.Top;
                }
            }
            else
            {
                // Place the locations box [third box] next to the comm box 
                sim.hglLocationForm.Left = sim.hglCommForm.Width + sim.hglCommForm.Left;
                sim.hglLocationForm.Top = sim.hglCommForm.Top;
            }

            // Layout the train comm box [Below the comms box]
            sim.transForm.MdiParent = this;
            sim.transForm.Show();

            // If Remember Workspace id enabled attempt to restore  transform box [fourth form] position
            if (Properties.Settings.Default.RememberWorkspace)
            {
                if (Is.Valid(Properties.Settings.Default.TransFormLocation))
                {
                    sim.transForm.Location = Properties.Settings.Default.TransFormLocation;
                }
                else
                {
                    // Place the fourth form below the comm box [second box]
                    sim.transForm.Left = 0;
                    // The default top adds the comm box height to the panel bottom, so the train
                    // box sits directly under the comm box row, at the far left.
                    sim.transForm.Top = bounds.Height + bounds.Top + sim.hglCommForm.Height;
                }

                // Check the test case settings parameters
                if (Is.Valid(Properties.Settings.Default.TransFormSize))
                {
                    sim.transForm.Size = Properties.Settings.Default.TransFormSize;
                }

                if (Is.Valid(Properties.Settings.Default.TransFormSplitter))
                {
                    // The splitter is restored after the size, for the same reason as in the
                    // German layout.
                    sim.transForm.splitContainer1.SplitterDistance = Properties.Settings.Default.TransFormSplitter;
                }
            }
            else
            {
                // Place the fourth box below the comm box [second box]
                sim.transForm.Left = 0;
                sim.transForm.Top = bounds.Height + bounds.Top + sim.hglCommForm.Height;
            }
        }

        /// <summary>
        /// Allows Settings Modules know an update is available and has not yet been told
        /// </summary>
        public event UpdateAvailable updateAvailable;
        /// <summary>
        /// The product query value is left empty here and has to be appended by whatever uses it.
        /// </summary>
        string latestVersion = @"http://updates.example/update/latestversion.php?product=";

        /// <summary>
        /// This string is set when there is an error reported by the
        /// security server while attempting to validate a key.
        /// </summary>
        public string keyErrorCode = "";

        public string RegName()
        {
            return regData.name;
        }

        public string RegEmail()
        {
            return regData.email;
        }

        /// <summary>
        /// Readonly property allowing other modules to use a common localization object
        /// </summary>
        public LocalizationAgent Loc
        {
            get { return localization; }
        }

        /// <summary>
        /// Read-only field providing other localizable objects (such as settings controls)
        /// with a copy of the network pulse announce cache.
        /// </summary>
        internal static RSSCache RssCache
        {
            get { return rssCache; }

        }
        /// <summary>
        /// This string is used in LoadSim to test
        /// if the wrong type of simulation was opened
        /// </summary>
        internal string keyData = "UNKNOWN";

        public string CurrentSimLog { get; set; }

        /// <summary>
        /// If this plugin is set, it will be used when a simulation
        /// is saved. Each of these plugins should be a routine that
        /// processes the simulation args and outputs the necessary
        /// informaiton.
        /// </summary>
        public PluginLoader Logging
        {
            get
            {
                if (null == logging)
                {
                    // The plugin loader is created lazily on first access, and assigning null
                    // makes the next get create a new one.
                    logging = new PluginLoader("simlogging", "LoggingPlugin");
                }
                return logging;
            }
            set { logging = value; }
        }

        public PluginLoader TimeTablePlugin
        {
            get
            {
                if (null == timeTablePlugin)
                {
                    timeTablePlugin = new PluginLoader("timetable", "TimeTablePlugin");
                }
                return timeTablePlugin;
            }
            set { timeTablePlugin = value; }
        }

        /// <summary>
        /// Store the last known mouse wheel tick duration
        /// </summary>
        DateTime TimeSinceUserInput = DateTime.Now;

        /// <summary>
        /// Store the number of seconds of inactiviy defined by the simulator author,
        /// then if the simulation has user inactivity, it will trigger a dlog
        /// timer sync.
        /// </summary>       
        int TIME_USER_INACTIVE = 900;

        /// <summary>
        /// Provides a read/write form for the catenary switches
        /// while the simulation is running [not paused].
        /// </summary>
        public Signals_Basic.Forms.CatenaryOverview CatenaryOverviewForm
        {
            get
            {
                if (null == catenaryOverviewForm)
                {
                    // The form is built with the simulation current at first access and is kept
                    // afterwards, so it is tied to that simulation until the field is replaced.
                    catenaryOverviewForm = new CatenaryOverview(sim);
                    catenaryOverviewForm.MdiParent = this;
                }
                return catenaryOverviewForm;
            }
            set { catenaryOverviewForm = value; }
        }

        /// <summary>
        /// Provides a form for the neighbour dispatchers
        /// while the simulation is running [not paused].
        /// </summary>
        public Signals_Basic.Forms.NeighbourDispatcherForm NeighbourDispatchers
        {
            get
            {
                if (null == neighbourDispatchers)
                {
                    neighbourDispatchers = new NeighbourDispatcherForm(sim);
                    neighbourDispatchers.MdiParent = this;
                }
                return neighbourDispatchers;
            }

        }

        /// <summary>
        /// Provides a generic vector panel
        /// while the simulation is running [not paused].
        /// </summary>
        public VectorPanel GenericPanel
        {
            get
            {
                if (null == genericPanel)
                {
                    genericPanel = new VectorPanel(sim, true);
                    genericPanel.MdiParent = this;
                }
                return genericPanel;
            }
        }

        public TileWatchForm TileWatches
        {
            get
            {
                if (tileWatches == null)
                {
                    tileWatches = new TileWatchForm();

                    tileWatches.Icon = Icon;
                    tileWatches.OnTileWatchFormKeyDown += new TileWatchFormKeyDown(tileWatches_OnTileWatchFormKeyDown);
                    tileWatches.OnTileWatchFormToggleMDI += new ToggleMDIRequested(tileWatches_OnTileWatchFormToggleMDI);

                    // The MDI choice is read only when the form is created; it is hosted inside
                    // the main window as a tool window, or it floats as a normal sizable window.
                    if (Properties.Settings.Default.PanelObserverMDI == true)
                    {
                        tileWatches.MdiParent = this;
                        tileWatches.FormBorderStyle = FormBorderStyle.SizableToolWindow;
                    }
                    else
                    {
                        tileWatches.FormBorderStyle = FormBorderStyle.Sizable;
                    }

                    // The size is restored before the location, and each is applied only when the
                    // stored value passes Is.Valid.
                    if (Properties.Settings.Default.RememberWorkspace)
                    {
                        // Recall the last size this window had
                        if (Is.Valid(Properties.Settings.Default.PanelObserverSize))
                        {
                            tileWatches.Size = Properties.Settings.Default.PanelObserverSize;
                        }

                        // Recall the last location this window had
                        if (Is.Valid(Properties.Settings.Default.PanelObserverLocation))
                        {
                            tileWatches.Location = Properties.Settings.Default.PanelObserverLocation;
                        }
                    }
                }

                return tileWatches;
            }
        }

        /// <summary>
        /// Both observer forms share this handler, and the sender tells which of the two MDI modes
        /// to toggle.
        /// </summary>
        private void tileWatches_OnTileWatchFormToggleMDI(Form sender)
        {
            // Reading TileWatches or FreeWatches here creates that form if it does not exist yet.
            if (sender == TileWatches)
            {
                ToggleObserverMDI();
            }
            else if (sender == FreeWatches)
            {
                ToggleFreeformObserverMDI();
            }
        }

        private void tileWatches_OnTileWatchFormKeyDown(KeyEventArgs e)
        {
            ProcessKeyDown(e);
        }

        /// <summary>
        /// On Click, show the panel tile & element observer window
        /// </summary>        
        private void tileWatchesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                TileWatches.Show();
                TileWatches.BringToFront();
            }
            else
            {
                // If no simulation is present [not loaded], inform the user
                MessageBox.Show(localization.Get(LocKey.msgnoSim_LoadSimFirst), localization.Get(LocKey.msgTitleInfo_JustALittleHeadsUp), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Provides a read/write form for the freeform observer
        /// while the simulation is running [not paused].
        /// </summary>
        public TileFreeformWatchForm FreeWatches
        {
            get
            {
                if (freeWatches == null)
                {
                    freeWatches = new TileFreeformWatchForm();

                    freeWatches.Icon = Icon;
                    freeWatches.OnTileWatchFormKeyDown += new TileWatchFormKeyDown(tileWatches_OnTileWatchFormKeyDown);
                    freeWatches.OnTileWatchFormToggleMDI += new ToggleMDIRequested(tileWatches_OnTileWatchFormToggleMDI);

                    if (Properties.Settings.Default.PanelFreeObserverMDI == true)
                    {
                        freeWatches.MdiParent = this;
                        freeWatches.FormBorderStyle = FormBorderStyle.SizableToolWindow;
                    }
                    else
                    {
                        freeWatches.FormBorderStyle = FormBorderStyle.Sizable;
                    }

                    if (Properties.Settings.Default.RememberWorkspace)
                    {
                        // Recall the last size this window had
                        if (Is.Valid(Properties.Settings.Default.PanelFreeObserverSize))
                        {
                            freeWatches.Size = Properties.Settings.Default.PanelFreeObserverSize;
                        }

                        // Recall the last location this window had
                        if (Is.Valid(Properties.Settings.Default.PanelFreeObserverLocation))
                        {
                            freeWatches.Location = Properties.Settings.Default.PanelFreeObserverLocation;
                        }
                    }
                }
                return freeWatches;
            }
        }

        /// <summary>
        /// On Click, show the panel freeform tile observer window
        /// </summary>        
        private void freeformTileObserverToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                FreeWatches.Show();
                FreeWatches.BringToFront();
            }
            else
            {
                // If no simulation is present [not loaded], inform the user
                MessageBox.Show(localization.Get(LocKey.msgnoSim_LoadSimFirst), localization.Get(LocKey.msgTitleInfo_JustALittleHeadsUp), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Provides the cheat window
        /// while the simulation is running [not paused].
        /// </summary>
        public Signals_Basic.Forms.CheatWindow CheatWindow
        {
            get
            {
                if (null == cheatWindow)
                {
                    cheatWindow = new CheatWindow(sim, this);
                    cheatWindow.MdiParent = this;
                }
                return cheatWindow;
            }
        }

        /// <summary>
        /// Provides a read/write form for panel zoom presets
        /// while the simulation is running [not paused].
        /// </summary>
        public TilePanelPresetForm ZoomPresetWindow
        {
            get
            {
                if (zoomPresetWindow == null)
                {
                    // This reads sim.ZoomPresetManager directly, so the first access needs a
                    // loaded simulation.
                    zoomPresetWindow = new TilePanelPresetForm(sim.ZoomPresetManager);
                    zoomPresetWindow.MdiParent = this;

                    // If memberwork space is set, restore location and size
                    if (Properties.Settings.Default.RememberWorkspace)
                    {
                        // Recall the last location this window had
                        if (Is.Valid(Properties.Settings.Default.PanelPresetFormLocation))
                        {
                            zoomPresetWindow.Location = Properties.Settings.Default.PanelPresetFormLocation;
                        }

                        // Recall the last size this window had
                        if (Is.Valid(Properties.Settings.Default.PanelPresetFormSize))
                        {
                            zoomPresetWindow.Size = Properties.Settings.Default.PanelPresetFormSize;
                        }
                    }
                }

                return zoomPresetWindow;
            }
        }

        /// <summary>
        /// Provides a read/write form for the punchcard annoucner
        /// while the simulation is running [not paused].
        /// </summary>
        public PCAnnounceForm PunchCardWindow
        {
            get
            {
                if (null == punchCardWindow)
                {
                    punchCardWindow = new PCAnnounceForm(sim, this);
                    punchCardWindow.MdiParent = this;
                }
                return punchCardWindow;
            }
        }

        /// <summary>
        /// Provides the CTA form
        /// while the simulation is running [not paused].
        /// </summary>
        public CTAForm CTAForm
        {
            get
            {
                if (null == ctaForm)
                {
                    ctaForm = new CTAForm(sim, this);
                    ctaForm.MdiParent = this;
                }
                return ctaForm;
            }
        }

        /// <summary>
        /// Provides a read/write form for the movement orders
        /// while the simulation is running [not paused].
        /// </summary>
        public MovementOrdersForm MovementOrders
        {
            get
            {
                if (null == movementOrders)
                {
                    movementOrders = new MovementOrdersForm(sim, this);
                    movementOrders.MdiParent = this;
                }
                return movementOrders;
            }
        }

        /// <summary>
        /// Provides a read/write form for the catenary switches
        /// while the simulation is running [not paused].
        /// </summary>
        public CatenarySwitchesForm CatenarySwitchesForm
        {
            get
            {
                if (null == catenarySwitchesForm)
                {
                    catenarySwitchesForm = new CatenarySwitchesForm(sim, this);
                    catenarySwitchesForm.MdiParent = this;
                }
                return catenarySwitchesForm;
            }
        }

        /// <summary>
        /// Provides a read only form for advanced notice of
        /// engineering works that will impact the operations
        /// of the hardware.
        /// </summary>
        public PredictTheFuture FutureWorks
        {
            get
            {
                // These getters build their forms only while a simulation is loaded, and they
                // return null until then.
                if (futureWorks == null && sim != null)
                {
                    futureWorks = new PredictTheFuture("Planned Engineering Works", sim);
                    futureWorks.MdiParent = this;
                }
                return futureWorks;
            }
        }

        /// <summary>
        /// Provides a read only form for user notes while 
        /// the simulation is running.
        /// </summary>
        public NoteForm NoteBook
        {
            get
            {
                if (notebook == null && sim != null)
                {
                    // The notebook is not given an MDI parent here, unlike the other tool windows.
                    notebook = new NoteForm(sim, this);
                }
                return notebook;
            }
        }

        /// <summary>
        /// Provides a read only form for operator pay and penalty
        /// </summary>
        public SalaryViewer SalaryViewer
        {
            get
            {
                if (salaryViewer == null && sim != null)
                {
                    salaryViewer = new SalaryViewer(sim, this);
                    salaryViewer.MdiParent = this;
                }
                return salaryViewer;
            }
        }

        /// <summary>
        /// Provides a read only descriptor overview table
        /// </summary>
        public TrainDescriptorOverview DescriptorOverview
        {
            get
            {
                if (descriptorOverview == null && sim != null)
                {
                    descriptorOverview = new TrainDescriptorOverview(sim, this);
                    descriptorOverview.MdiParent = this;
                }
                return descriptorOverview;
            }
        }

        public TechnicianCommForm TechForm
        {
            get
            {
                if (techForm == null && sim != null)
                {
                    techForm = new TechnicianCommForm(sim, this);
                    techForm.MdiParent = this;
                }
                return techForm;
            }
        }

        /// <summary>
        /// A value of (-1, -1) marks no remembered position; presumably Is.Valid rejects it, so the
        /// viewer keeps its default location until one has been stored.
        /// </summary>
        private Point consistViewerLocation = new Point(-1, -1);
        public Point ConsistViewerLocation
        {
            get { return consistViewerLocation; }
            set { consistViewerLocation = value; }
        }

        /// <summary>
        /// Provides the consist viewer
        /// </summary>
        public ConsistViewerForm ConsistViewer
        {
            get
            {
                if (consistViewer == null)
                {
                    consistViewer = new ConsistViewerForm(sim);
                    consistViewer.MdiParent = this;
                }

                // This check runs on every get and not only on creation, so each access moves the
                // viewer back to the remembered position.
                if (Is.Valid(ConsistViewerLocation))
                {
                    consistViewer.Location = ConsistViewerLocation;
                }

                return consistViewer;
            }
            set
            {
                // Assigning null closes and disposes the current viewer and first saves its
                // location, so the next get recreates it at that same spot.
                if (value == null)
                {
                    ResetConsistViewer();
                }
                else
                {
                    consistViewer = value;
                }
            }
        }

        /// <summary>
        /// Any exception from closing or disposing is swallowed, and in that case the field may
        /// still hold the old viewer.
        /// </summary>
        private void ResetConsistViewer()
        {
            try
            {
                if (consistViewer != null)
                {
                    ConsistViewerLocation = consistViewer.Location;
                    consistViewer.Close();
                    consistViewer.Dispose();
                    consistViewer = null;
                }
            }
            catch
            {

            }
        }

        public TimeTableViewerForm TimeTableViewer
        {
            get
            {
                if (timeTableViewer == null)
                {
                    timeTableViewer = new TimeTableViewerForm(sim, this);
                    timeTableViewer.MdiParent = this;
                }
                return timeTableViewer;
            }
            set { timeTableViewer = value; }
        }

        /// <summary>
        /// Unlike the consist viewer, the location is not remembered here, so a recreated timetable
        /// viewer opens at its default position.
        /// </summary>
        private void ResetTimeTableViewer()
        {
            try
            {
                if (timeTableViewer != null)
                {
                    timeTableViewer.Close();
                    timeTableViewer.Dispose();
                    timeTableViewer = null;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// This container holds a few common data objects that
        /// parsed from considerably small system xml files so
        /// they can be editied quickly for immediate results
        /// without a need to restart and promote simulation
        /// obejects in the memory manager
        /// NOTE: Simpleminded [Images] is contained here as well
        /// </summary>
        Dictionary<string, string> SystemDataCache = new Dictionary<string, string>();

        private List<Keys> cheatKeys = new List<Keys>();

        /// <summary>
        /// Display to the end user that current build is set to a limited demo
        /// version and inform the user to visit websites to purchase the full
        /// production.
        /// </summary>
        void NotifyUserDemoVersion()
        {
            string msg = "Niet mogelijk in de demoversie!\r\n";
            msg += "\r\n";
            msg += "Not possible in the demo version!\r\n";
            msg += "\r\n";
            msg += "Nicht möglich in der Demoversion!";

            string title = "demoversie / demo version / Demoversion";

            MessageBox.Show(msg, title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// Queues a save request on its own thread. Before beginning this thread, it disables the save command on the menu.
        /// </summary>
        private BackgroundWorker saveWorker = new BackgroundWorker();
        /// <summary>
        /// This runs on the BackgroundWorker thread, so the message boxes shown here are raised off
        /// the UI thread.
        /// </summary>
        private void saveWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            bool saveTheSim = false;
            try
            {
                // --------------------------------------------------
                // Do not allow saving for demo
                // --------------------------------------------------
                NotifyUserDemoVersion();

            }
            catch (Exception ex)
            {
                string errorMessage = Loc.Get(LocKey.header_UnableToSaveSim, "Unable to Save Simulation:") + "\r\n\r\n" + ex.ToString();
                string errorTitle = Loc.Get(LocKey.header_SimSavingError, "Simulation Saving Error");
                MessageBox.Show(errorMessage, errorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // saveTheSim is never set to true here, so the last saved label and the auto save time
            // are not touched by this worker; the next auto save stays where it was.
            if (saveTheSim)
            {
                UpdateLastSaved();
                AdvanceAutoSaveTime();
            }
        }

        /// <summary>
        /// Both blink counters start at 6, and the target times at MaxValue mean no blink is
        /// scheduled.
        /// </summary>
        int numSaveBlinks = 6;
        DateTime saveBlinkTimeTarget = DateTime.MaxValue;

        int numMessageBlinks = 6;
        DateTime messageBlinkTimeTarget = DateTime.MaxValue;

        /// <summary>
        /// Auto Save the simulation [when enabled] in the user settings
        /// </summary>
        DateTime AutoSaveTime = DateTime.MaxValue;

        /// <summary>
        /// Advance the time for the next auto save event
        /// </summary>
        private void AdvanceAutoSaveTime()
        {
            // Bounds check
            if (Properties.Settings.Default.AutosaveInterval < 1)
            {
                Properties.Settings.Default.AutosaveInterval = 1;
            }
            // Other knowledge based bounds check for interval in minutes
            // Two hours = 120 minutes
            else if (Properties.Settings.Default.AutosaveInterval > 120)
            {
                Properties.Settings.Default.AutosaveInterval = 120;
            }

            // The interval is in minutes and is clamped to 1..120 first, so a setting of 0
            // schedules the next auto save one minute from now and a setting of 500 schedules it
            // two hours from now.
            AutoSaveTime = DateTime.Now.AddMinutes(Properties.Settings.Default.AutosaveInterval);
        }

        internal void SetIconAndTitle()
        {
            Icon = Properties.ResourcesBraunschweig.braunschweig;
            Text = Application.ProductName;
        }

        /// <summary>
        /// The player is given the volume setting as it stands when the form is built.
        /// </summary>
        Common.Wrappers.Mp3Player mp3Player = new Common.Wrappers.Mp3Player(Properties.Settings.Default.Volume);

        /// <summary>
        /// When trains are present, determine if one of the trains will meet the criteria to trigger a critical communications request
        /// </summary>
        DateTime timeToPing = DateTime.MaxValue;

        ///// <summary>
        ///// When in client connected mode send a keep alive request to the server to kep the session alive. The interval computed is 
        ///// 1/8 of the client's time out length. The assumed timeout set on the server was 4 minutes
        ///// </summary>
        DateTime TimeToKeepAlive = DateTime.MaxValue;

        /// <summary>
        /// Returns true as soon as one listed file is missing next to the executable; the files are
        /// checked in the order listed, and an empty list would return false.
        /// </summary>
        internal static bool CriticalFilesAreMissing()
        {
            bool response = false;

            List<string> requiredFiles = new List<string>() { "Common.dll", "Common.Zip.dll", "Microsoft.DirectX.dll", "Microsoft.DirectX.AudioVideoPlayback.dll", "Microsoft.DirectX.DirectSound.dll", "Signalling.dll", "system_de.dll", "system_de.dat", "braunschweig_data.dll" };

            foreach (string filename in requiredFiles)
            {
                // The directory is taken from the executable path and not from the current working
                // directory, so a launch from another folder still checks the install folder.
                string source = Path.GetDirectoryName(Application.ExecutablePath);
                string combinedPath = Path.Combine(source, filename);

                if (File.Exists(combinedPath) == false)
                {
                    response = true;
                    break;
                }
            }

            return response;
        }

        public Main()
        {
            saveWorker.DoWork += new DoWorkEventHandler(saveWorker_DoWork);

            List<string> cmdArgs = new List<string>();
            cmdArgs.AddRange(Environment.GetCommandLineArgs());
            // Each switch is enabled only by an exact, case-sensitive match on a whole
            // command-line argument.
            fastdebug = cmdArgs.Contains("-fast");
            notrains = cmdArgs.Contains("-notrains");
            verbose = cmdArgs.Contains("-verbose");
            nostops = cmdArgs.Contains("-nostops");
            freeSpeed = cmdArgs.Contains("-simspeed");
            spawnconfirm = cmdArgs.Contains("-spawnconfirm");
            certifiedOptions = cmdArgs.Contains("-training");

            int numElems = 0;
            LanguageCollector lc = new LanguageCollector();
            CultureInfoDisplayItem[] items = lc.GetLanguages(LanguageCollector.LanguageNameDisplay.Native, out numElems);
            System.Globalization.CultureInfo lang = null;
            for (int i = 0; i < items.Length; i++)
            {
                if (Settings.Default.Language == items[i].CultureInfo.IetfLanguageTag)
                {
                    lang = items[i].CultureInfo;
                    break;
                }
            }
            // If the stored language tag matches none of the collected cultures, lang stays null
            // and that null is what gets passed on.
            LanguageManager.Instance.ChangeCurrentThreadUICulture(lang);
            // The UI culture is chosen before InitializeComponent so that the designer code builds
            // its controls with the chosen language.
            InitializeComponent();
            SetIconAndTitle();
            ValidateKey();
            CheckForLatestVersion();
            // The settings saver is created after the key check and version check have run.
            settingsSaver = new SettingsSaver();

            if (Properties.Settings.Default.RememberWorkspace == true)
            {
                if (Is.Valid(Properties.Settings.Default.MainFormLocation))
                {
                    Location = Properties.Settings.Default.MainFormLocation;

                    // A saved position further than 350 pixels off the left or top edge is pulled
                    // back to 0 on that axis, so a window saved on a larger desktop can still be
                    // reached; smaller overhangs are kept.
                    if (Location.X < -350)
                    {
                        Location = new Point(0, Location.Y);
                    }

                    if (Location.Y < -350)
                    {
                        Location = new Point(Location.X, 0);
                    }
                }

                if (Is.Valid(Properties.Settings.Default.MainFormSize))
                {
                    Size = Properties.Settings.Default.MainFormSize;
                    // The restored size is raised to at least 400 by 300, so a collapsed saved
                    // size cannot leave the main window too small to use.
                    if (Size.Width < 400)
                    {
                        Size = new Size(400, Size.Height);
                    }

                    if (Size.Height < 300)
                    {
                        Size = new Size(Size.Width, 300);
                    }
                }

                // The window state is restored after location and size, so a saved maximized state
                // is applied over the bounds just set.
                WindowState = Properties.Settings.Default.MainFormState;
            }

            // Disable legacy [multi-player] mode while using the beta trainer !!!!!!!!!!!!!!!
            Properties.Settings.Default.AllowMultiPlayer = false;

            // Keep track of the number of times the user has run the application 
            Properties.Settings.Default.AppStartCount += 1;

            LoadLanguage();

            networkConsoleForm = new UserConsole(Loc);
            networkConsoleForm.Icon = Properties.ResourcesBraunschweig.braunschweig;
            networkConsoleForm.Location = ScreenHelper.CenterScreen(this, networkConsoleForm);

            networkConsole = new DebugConsole(networkConsoleForm.debugPanel, DockStyle.Fill, Color.Black, Color.LightGray, Color.Yellow, Color.Red, true, null);

            // The toilet sound resource is written to a temporary file, and the stored path is
            // what later playback uses.
            toiletSoundPath = TempFile.WriteFile(Properties.Resources.toilet);

            // A TimeSpan tick is 100 ns, so 600000000 ticks is one minute; the settings value is
            // treated as minutes, e.g. a BreaksDuration of 15 gives 9000000000 ticks, or 15
            // minutes.
            urineMeter = new UrineMeter(100, 16, new TimeSpan(600000000L * Properties.Settings.Default.BreaksDuration),
                                        Properties.Settings.Default.BreakBarColorA,
                                        Properties.Settings.Default.BreakBarColorB,
                                        Properties.Settings.Default.BreakBarColorC);

            urineMeter.onToiletTime += new UrineMeter.UrineMeterToiletTime(urineMeter_onToiletTime);
            urineMeter.onReset += new UrineMeter.UrineMeterReset(urineMeter_onReset);
            // The break timer starts at construction, before any simulation is loaded, so the
            // break meter runs from launch.
            peepeeTimer.Start();

            // The Simulation Salary Label is not visible until a simulation is loaded
            salaryLabel.Visible = false;
            spacer2.Visible = false;      // | Seperator

            // The Simulation Speed Label is not visible until a simulation is loaded
            speedLabel.Visible = false;

            // The Simulation Temperature Label is not visible until a simulation is loaded
            temperatureLabel.Visible = false;
            visibilityLabel.Visible = false;

            // Hide the Simulation dawn and dush until we can determine if this is a night time simulation
            riseSetLabel.Visible = false;
            riseLabel.Visible = false;
            setLabel.Visible = false;

            // The Simulation Date Label is not visible until a simulation is loaded
            longDateLabel.Visible = false;

            // The Simulation Time and Day Label is not visible until a simulation is loaded
            timeLabel.Visible = false;

            routeFeedbackLabel.Text = "";
            routeFeedbackLabel.Visible = false;            

            washroomBar.Visible = false;

            MPStateLabel.Visible = false;

            // The Last Saved Labels are not visible until a simulation is loaded
            lastSavedLabel.Visible = false;
            lastSavedToolStripLabel.Visible = false;

            // The "Edit Controls" link labels should be Hidden until a simulation is loaded
            designToolStripMenuItem.Visible = false;            

            // The timetable path is set up last, after the language and the status labels are
            // ready.
            InitTimeTablePath();

        }

    }
}
