/*
 * Holds the main window's state and the lazily built child windows, plugins, start-up music and
 * start-up checks, with Properties.Settings.Default as the store that ties them together. Most
 * window properties build their form on first read, pass it the current sim, make it an MDI child
 * of this form and, where RememberWorkspace is on, restore its saved size and location. The MDI
 * toggles save a window's state to settings, dispose it, null the field and flip the stored MDI
 * flag, so the next property read rebuilds it in the other mode. Several getters read sim directly
 * or return null when it is not set.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.ComponentModel;
using System.Windows.Forms;

using RenviRen.Simulation;
using RenviRen;

using System.Drawing.Imaging;

using RenviRen.UI.TileDrawing.MetaBrush;
using RenviRen.UI.TileDrawing.Controls;
using RenviRen.DataStructures;
using Common.Helpers;
using Common.Wrappers;

using Signals_Basic.Forms;
using Common.RssFeedList;
using Common.Forms;

namespace Signals_Basic
{
    public partial class Main : Form
    {
        #region Construction Variables

        private GetVersion version;

        /// <summary>
        /// Backing delegate for the updateAvailable event; its add and remove accessors change it
        /// under a lock.
        /// </summary>
        private UpdateAvailable ae;

        public RegistrationData regData;

        public LocalizationAgent localization;
        #endregion

        #region Startup Music

        /// <summary>
        /// Temp file path written by InitStartupMusic and then passed to the player by
        /// PlayStartUpMusic, so Init must run before Play.
        /// </summary>
        private static string startupMusicFileName;
        private static Mp3Player startupPlayer;

        #endregion

        #region Simulator Instance
        /// <summary>
        /// Simulation shared by every child window built below; each form gets whatever instance
        /// this holds at the moment it is first built.
        /// </summary>
        internal RenviRen.Simulation.Sim sim;
        #endregion

        #region Plugins
        /// <summary>
        /// Built on first read of Logging; the setter can replace it, and setting it to null makes
        /// the next read build a new loader.
        /// </summary>
        private PluginLoader logging;
        private PluginLoader timeTablePlugin;
        #endregion

        #region Forms
        /// <summary>
        /// Catenary Overview Control
        /// </summary>
        private CatenaryOverview catenaryOverviewForm;
        private NeighbourDispatcherForm neighbourDispatchers;

        /// <summary>
        /// Generic Panel
        /// </summary>
        private RenviRen.VectorUI.VectorPanel genericPanel;

        /// <summary>
        /// Tile Watch Form
        /// </summary>
        private RenviRen.UI.TileDrawing.Controls.TileWatchForm tileWatches;

        /// <summary>
        /// Freeform Trackside Observer
        /// </summary>
        private RenviRen.UI.TileDrawing.Controls.TileFreeformWatchForm freeWatches;

        private PlatformViewerForm platformViewerForm;
        private CheatWindow cheatWindow;
        private DarkTerritoryViewer darkTerritoryViewer;
        private RenviRen.UI.TileDrawing.Controls.TilePanelPresetForm zoomPresetWindow;
        private CrossingOverview crossingWindow;
        private Signals_Basic.Forms.PCAnnounceForm punchCardWindow;
        private Signals_Basic.Forms.CTAForm ctaForm;
        private MovementOrdersForm movementOrders;
        private CatenarySwitchesForm catenarySwitchesForm;
        private Signals_Basic.Forms.PredictTheFuture futureWorks;
        private NoteForm notebook;
        private SalaryViewer salaryViewer;
        private RRCrossingControls rrcBoxes;
        private TrainDescriptorOverview descriptorOverview;
        private TechnicianCommForm techForm;
        private ConsistViewerForm consistViewer;
        private TimeTableViewerForm timeTableViewer;
        /// <summary>
        /// Static, so it is shared by every Main instance and is reached through the static
        /// RssCache property.
        /// </summary>
        private static RSSCache rssCache;
        #endregion

        #region Memory
        /// <summary>
        /// Stretches the form over the working areas of all screens, starting from the first screen
        /// and folding each further one into r with BoundingBox.Bounds.
        /// </summary>
        private void TryFillMultipleMonitors()
        {
            Rectangle r = Screen.AllScreens[0].WorkingArea;
            for (int i = 1; i < Screen.AllScreens.Length; i++)
            {
                r = BoundingBox.Bounds(r, Screen.AllScreens[i].WorkingArea);
            }
            // Restored to Normal first, so the Location and Size set next become the window's
            // actual bounds instead of being overridden by a maximized state.
            this.WindowState = FormWindowState.Normal;
            this.Location = r.Location;
            this.Size = r.Size;
        }
        #endregion

        #region MDI Toggle Methods
        /// <summary>
        /// Switches the tile observer between MDI child and top-level window. Tiles are exported
        /// before disposal and re-imported after, so the user's watched tiles survive the rebuild.
        /// </summary>
        public void ToggleObserverMDI()
        {
            Properties.Settings.Default.PanelObserverTiles = this.TileWatches.ExportTiles();
            tileWatches.Close();
            tileWatches.Dispose();
            // The field must be null so that the TileWatches read below builds a fresh form using
            // the flipped PanelObserverMDI flag.
            tileWatches = null;
            Properties.Settings.Default.PanelObserverMDI = !Properties.Settings.Default.PanelObserverMDI;
            // Stored location is reset to the origin so the rebuilt window does not reuse a
            // position that only made sense in the other mode.
            Properties.Settings.Default.PanelObserverLocation = new Point(0, 0);
            // Reads sim.TileDisplayGrid, so sim must be set before a toggle.
            TileWatches.Import(sim.TileDisplayGrid, Properties.Settings.Default.PanelObserverTiles);
            TileWatches.Show();
            TileWatches.BringToFront();
        }

        /// <summary>
        /// Same rebuild sequence as ToggleObserverMDI, applied to the freeform observer and its own
        /// settings keys.
        /// </summary>
        public void ToggleFreeformObserverMDI()
        {
            Properties.Settings.Default.PanelFreeObserverTiles = this.FreeWatches.ExportTiles();
            freeWatches.Close();
            freeWatches.Dispose();
            freeWatches = null;
            Properties.Settings.Default.PanelFreeObserverMDI = !Properties.Settings.Default.PanelFreeObserverMDI;
            Properties.Settings.Default.PanelFreeObserverLocation = new Point(0, 0);
            FreeWatches.Import(sim.TileDisplayGrid, Properties.Settings.Default.PanelFreeObserverTiles);
            FreeWatches.Show();
            FreeWatches.BringToFront();
        }
        #endregion

        /// <summary>
        /// Each add and remove runs under a lock on this form, so concurrent subscribers cannot
        /// lose each other's changes to ae.
        /// </summary>
        public event UpdateAvailable updateAvailable
        {
            add { lock (this) { ae += value; } }
            remove { lock (this) { ae -= value; } }
        }

        /// <summary>
        /// Reads straight from regData, so a null regData throws a NullReferenceException here and
        /// in RegEmail.
        /// </summary>
        public string RegName()
        {
            return regData.name;
        }

        public string RegEmail()
        {
            return regData.email;
        }

        public LocalizationAgent Loc
        {
            get { return localization; }
        }

        internal static RSSCache RssCache
        {
            get { return rssCache; }
        }

        #region Start-up music
        /// <summary>
        /// Splits the date list on ';' and parses each entry as dd/MM/yyyy. A date matches on month
        /// and day only, so "25/12/2001" counts as a long-play day on every 25 December. Entries
        /// that fail to parse are skipped.
        /// </summary>
        internal static bool StartupMusicLongPlaysToday
        {
            get
            {
                bool longPlayToday = false;
                DateTime date;

                string longPlayDates = "";
                string[] dates = longPlayDates.Split(';');
                foreach (string dateToParse in dates)
                {
                    if (DateTime.TryParseExact(dateToParse, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out date))
                    {
                        if (date.Date.Month == DateTime.Now.Date.Month && date.Date.Day == DateTime.Now.Date.Day)
                        {
                            longPlayToday = true;
                            break;
                        }
                    }
                }
                return longPlayToday;
            }
        }
        internal static string StartupMusicLicense
        {
            get
            {
                string license = string.Empty;
                return license;
            }
        }
        internal static bool StartupMusicDefined
        {
            get 
            {
                bool hasMusic = false;
                return hasMusic;
            }
        }
        internal static byte[] StartUpMusicLong
        {
           get 
            {
                byte[] music = null;
                return music;
            }
        }
        internal static byte[] StartUpMusicShort
        {
            get
            {
                byte[] music = null;
                return music;
            }
        }
        /// <summary>
        /// Does nothing unless StartupMusicDefined. Otherwise writes the long or short track to a
        /// randomly named file in the temp folder, picking the long one when
        /// StartupMusicLongPlaysToday is true.
        /// </summary>
        private static void InitStartupMusic()
        {
            if (StartupMusicDefined)
            {
                startupMusicFileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                if (StartupMusicLongPlaysToday)
                {
                    // FileMode.Create overwrites any file already at that path.
                    using (FileStream audioStream = new FileStream(startupMusicFileName, FileMode.Create))
                    {
                        audioStream.Write(StartUpMusicLong, 0, StartUpMusicLong.Length);
                    }
                }
                else
                {
                    using (FileStream audioStream = new FileStream(startupMusicFileName, FileMode.Create))
                    {
                        audioStream.Write(StartUpMusicShort, 0, StartUpMusicShort.Length);
                    }
                }
            }
        }
        internal static void PlayStartUpMusic()
        {
            // Builds a new player on each call and plays whatever file InitStartupMusic prepared.
            startupPlayer = new Mp3Player(100);
            startupPlayer.Play(startupMusicFileName);
        }
        /// <summary>
        /// Stops playback by disposing the player. Any exception from Dispose is swallowed so
        /// shutdown continues.
        /// </summary>
        internal static void StopStartUpMusic()
        {
            if (startupPlayer != null)
            {
                try
                {
                    startupPlayer.Dispose();
                }
                catch { }
            }
        }
        #endregion

        #region Logging
        /// <summary>
        /// Name of last simulation saved...
        /// </summary>
        public string CurrentSimLog { get; set; }
        /// <summary>
        /// Logging Plugin
        /// </summary>
        public PluginLoader Logging
        {
            get
            {
                // The loader is built from a name and a type string only when first needed.
                if (logging == null) logging = new PluginLoader("simlogging", "LoggingPlugin");
                return logging;
            }
            set { logging = value; }
        }
        #endregion Logging

        #region TimeTable Plugin
        /// <summary>
        /// TimeTable Plugin
        /// </summary>
        public PluginLoader TimeTablePlugin
        {
            get 
            {
                // Built lazily in the same way as Logging, with its own name and type strings.
                if (timeTablePlugin == null) timeTablePlugin = new PluginLoader("timetable", "TimeTablePlugin");
                return timeTablePlugin; 
            }
            set { timeTablePlugin = value; }
        }
        #endregion TimeTable Plugin

        #region Forms
        /// <summary>
        /// Catenary Overview Control
        /// </summary>
        public CatenaryOverview CatenaryOverviewForm
        {
            get 
            {
                if (catenaryOverviewForm == null)
                {
                    // Receives sim as it stands at first read; later changes to the sim field do
                    // not reach an existing form.
                    catenaryOverviewForm = new CatenaryOverview(sim);
                    catenaryOverviewForm.MdiParent = this;
                }
                return catenaryOverviewForm; 
            }
            set { catenaryOverviewForm = value; }
        }
        /// <summary>
        /// Getter only; once built, this form stays for the life of Main.
        /// </summary>
        public NeighbourDispatcherForm NeighbourDispatchers
        {
            get
            {
                if (neighbourDispatchers == null)
                {
                    neighbourDispatchers = new NeighbourDispatcherForm(sim);
                    neighbourDispatchers.MdiParent = this;
                }
                return neighbourDispatchers;
            }
        }

        /// <summary>
        /// Generic Panel
        /// </summary>
        public RenviRen.VectorUI.VectorPanel GenericPanel
        {
            get
            {
                if (genericPanel == null)
                {
                    // The MDI flag from settings goes into the constructor and also decides below
                    // whether MdiParent is set, so both must agree.
                    genericPanel = new RenviRen.VectorUI.VectorPanel(sim, Properties.Settings.Default.GenericPanelMDI);
                    genericPanel.Icon = this.Icon;

                    // Saved location is used when valid; otherwise the panel opens at the origin.
                    if (Is.Valid(Properties.Settings.Default.GenericPanelLocation))
                    {
                        genericPanel.Location = Properties.Settings.Default.GenericPanelLocation;
                    }
                    else
                    {
                        genericPanel.Location = Point.Empty;
                    }
                    if (Is.Valid(Properties.Settings.Default.GenericPanelSize))
                    {
                        genericPanel.Size = Properties.Settings.Default.GenericPanelSize;
                    }
                    // View scale and position are applied only as a pair; if either is invalid,
                    // the panel keeps its default view.
                    if (Is.Valid(Properties.Settings.Default.GenericPanelViewScale) &&
                        Is.Valid(Properties.Settings.Default.GenericPanelViewPosition))
                    {
                        genericPanel.SetView(Properties.Settings.Default.GenericPanelViewScale, Properties.Settings.Default.GenericPanelViewPosition);
                    }
                    if (Properties.Settings.Default.GenericPanelMDI)
                    {
                        genericPanel.MdiParent = this;
                    }
                    // Subscribed once here at creation; the toggle handler subscribes again on
                    // each rebuilt panel.
                    genericPanel.toggleMDIRequested += new RenviRen.UI.TileDrawing.Controls.ToggleMDIRequested(genericPanel_toggleMDIRequested);
                }

                return genericPanel;
            }
        }

        /// <summary>
        /// Rebuilds the vector panel in the opposite MDI mode. Size, zoom point and scale are
        /// written to settings first, because the old panel is disposed before the new one reads
        /// them back.
        /// </summary>
        void genericPanel_toggleMDIRequested(Form sender)
        {
            bool wasMDI = sender.MdiParent != null;

            // Save the size just before toggling MDI
            Properties.Settings.Default.GenericPanelSize = this.genericPanel.Size;
            // The zoom point is rounded to whole pixels so it fits the Point setting, for example
            // (10.6, 3.2) becomes (11, 3).
            Properties.Settings.Default.GenericPanelViewPosition = Point.Round(genericPanel.ZoomPoint);
            Properties.Settings.Default.GenericPanelViewScale = genericPanel.Scale;

            // Disconnected from the simulation before disposal, so the old panel is detached
            // before the new one is connected.
            genericPanel.Disconnect();
            genericPanel.Dispose();

            // wasMDI now holds the new mode, not the old one.
            wasMDI = !wasMDI;

            genericPanel = new RenviRen.VectorUI.VectorPanel(sim, wasMDI);
            genericPanel.Icon = this.Icon;
            if(wasMDI) genericPanel.MdiParent = this;
            
            // The new panel needs its own subscription, or a second toggle request would go
            // unhandled.
            genericPanel.toggleMDIRequested += new RenviRen.UI.TileDrawing.Controls.ToggleMDIRequested(genericPanel_toggleMDIRequested);

            genericPanel.Size = Properties.Settings.Default.GenericPanelSize;
            if (Is.Valid(Properties.Settings.Default.GenericPanelViewScale) &&
                Is.Valid(Properties.Settings.Default.GenericPanelViewPosition))
            {
                genericPanel.SetView(Properties.Settings.Default.GenericPanelViewScale, Properties.Settings.Default.GenericPanelViewPosition);
            }

            // Show it for beauty...
            genericPanel.Show();

            // The flag is stored only after the new panel is shown, so the GenericPanel getter and
            // later toggles read the mode now in use.
            Properties.Settings.Default.GenericPanelMDI = wasMDI;
        }

        public RenviRen.UI.TileDrawing.Controls.TileWatchForm TileWatches
        {
            get
            {
                // The border style follows the MDI mode: a tool-window border inside the main
                // form, a normal sizable border as a top-level window.
                if (tileWatches == null)
                {
                    tileWatches = new RenviRen.UI.TileDrawing.Controls.TileWatchForm();
                    tileWatches.Icon = Icon;
                    // Both observer forms share this key handler and the toggle handler, so keys
                    // pressed in them reach ProcessKeyDown like keys on the main form.
                    tileWatches.OnTileWatchFormKeyDown += new TileWatchFormKeyDown(tileWatches_OnTileWatchFormKeyDown);
                    tileWatches.OnTileWatchFormToggleMDI += new RenviRen.UI.TileDrawing.Controls.ToggleMDIRequested(tileWatches_OnTileWatchFormToggleMDI);
                    if (Properties.Settings.Default.PanelObserverMDI)
                    {
                        tileWatches.MdiParent = this;
                        tileWatches.FormBorderStyle = FormBorderStyle.SizableToolWindow;
                    }
                    else
                    {
                        tileWatches.FormBorderStyle = FormBorderStyle.Sizable;
                    }
                    // Size and location are restored only when RememberWorkspace is on, and each
                    // one only when its stored value is valid.
                    if (Properties.Settings.Default.RememberWorkspace)
                    {
                        if (Is.Valid(Properties.Settings.Default.PanelObserverSize))
                        {
                            tileWatches.Size = Properties.Settings.Default.PanelObserverSize;
                        }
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
        /// Shared toggle handler for both observer forms; it matches the sender by reference and
        /// rebuilds that form in the other mode.
        /// </summary>
        void tileWatches_OnTileWatchFormToggleMDI(Form sender)
        {
            if (sender == TileWatches)
            {
                ToggleObserverMDI();
                return;
            }
            if (sender == FreeWatches)
            {
                ToggleFreeformObserverMDI();
            }
        }

        void tileWatches_OnTileWatchFormKeyDown(KeyEventArgs e)
        {
            ProcessKeyDown(e);
        }

        /// <summary>
        /// The observer is shown only when a simulation is loaded. Otherwise the user gets an
        /// information box with localized texts 60 and 62.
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
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Tile Watch Form
        /// </summary>
        public RenviRen.UI.TileDrawing.Controls.TileFreeformWatchForm FreeWatches
        {
            get
            {
                if (freeWatches == null)
                {
                    // Built like TileWatches but from the PanelFreeObserver settings keys, so the
                    // two observers keep separate mode, size and location.
                    freeWatches = new RenviRen.UI.TileDrawing.Controls.TileFreeformWatchForm();
                    freeWatches.Icon = Icon;
                    freeWatches.OnTileWatchFormKeyDown += new TileWatchFormKeyDown(tileWatches_OnTileWatchFormKeyDown);
                    freeWatches.OnTileWatchFormToggleMDI += new RenviRen.UI.TileDrawing.Controls.ToggleMDIRequested(tileWatches_OnTileWatchFormToggleMDI);
                    if (Properties.Settings.Default.PanelFreeObserverMDI)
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
                        if (Is.Valid(Properties.Settings.Default.PanelFreeObserverSize))
                        {
                            freeWatches.Size = Properties.Settings.Default.PanelFreeObserverSize;
                        }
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
        /// Same sim guard and message as the tile observer menu item.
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
                MessageBox.Show(localization.Get(60), localization.Get(62), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Platform viewer
        /// </summary>
        public PlatformViewerForm PlatformViewerForm
        {
            get
            {
                if (platformViewerForm == null)
                {
                    // Also gets this form, so it can call back into Main.
                    platformViewerForm = new PlatformViewerForm(sim, this);
                    platformViewerForm.MdiParent = this;
                }
                return platformViewerForm;
            }
        }

        /// <summary>
        /// Cheat Window
        /// </summary>
        public CheatWindow CheatWindow
        {
            get
            {
                if (cheatWindow == null)
                {
                    cheatWindow = new CheatWindow(sim, this);
                    cheatWindow.MdiParent = this;
                }
                return cheatWindow;
            }
        }

        /// <summary>
        /// DarkTerritoryViewer
        /// </summary>
        public DarkTerritoryViewer DarkTerritoryViewer
        {
            get
            {
                if (darkTerritoryViewer == null)
                {
                    // Besides size and location, this viewer's visibility is restored from
                    // settings when RememberWorkspace is on, so it can reappear without being
                    // shown explicitly.
                    darkTerritoryViewer = new DarkTerritoryViewer(sim);
                    darkTerritoryViewer.MdiParent = this;
                    if (Properties.Settings.Default.RememberWorkspace)
                    {
                        if (Is.Valid(Properties.Settings.Default.DarkTerritoryViewerLocation))
                        {
                            darkTerritoryViewer.Location = Properties.Settings.Default. DarkTerritoryViewerLocation;
                        }
                        if (Is.Valid(Properties.Settings.Default.DarkTerritoryViewerSize))
                        {
                            darkTerritoryViewer.Size = Properties.Settings.Default.DarkTerritoryViewerSize;
                        }
                        darkTerritoryViewer.Visible = Properties.Settings.Default.DarkTerritoryViewerVisible;
                    }
                }
                return darkTerritoryViewer;
            }
        }

        /// <summary>
        /// Tile Zoom Presets
        /// </summary>
        public RenviRen.UI.TileDrawing.Controls.TilePanelPresetForm ZoomPresetWindow
        {
            get
            {
                if (zoomPresetWindow == null)
                {
                    // Reads sim.ZoomPresetManager, so sim must be set before the first read.
                    zoomPresetWindow = new RenviRen.UI.TileDrawing.Controls.TilePanelPresetForm(sim.ZoomPresetManager);
                    zoomPresetWindow.MdiParent = this;
                    if (Properties.Settings.Default.RememberWorkspace)
                    {
                        if (Is.Valid(Properties.Settings.Default.PanelPresetFormLocation))
                        {
                            zoomPresetWindow.Location = Properties.Settings.Default.PanelPresetFormLocation;
                        }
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
        /// Crossing Window
        /// </summary>
        public CrossingOverview CrossingWindow
        {
            get
            {
                if (crossingWindow == null)
                {
                    crossingWindow = new CrossingOverview(this, sim);
                    crossingWindow.MdiParent = this;
                }
                return crossingWindow;
            }
        }

        /// <summary>
        /// PunchCard Window
        /// </summary>
        public PCAnnounceForm PunchCardWindow
        {
            get
            {
                if (punchCardWindow == null)
                {
                    punchCardWindow = new PCAnnounceForm(sim, this);
                    punchCardWindow.MdiParent = this;
                }
                return punchCardWindow;
            }
        }

        /// <summary>
        /// CTA Window
        /// </summary>
        public CTAForm CTAForm
        {
            get
            {
                if (ctaForm == null)
                {
                    ctaForm = new CTAForm(sim, this);
                    ctaForm.MdiParent = this;
                }
                return ctaForm;
            }
        }

        /// <summary>
        /// Movement Orders Form
        /// </summary>
        public MovementOrdersForm MovementOrders
        {
            get
            {
                if (movementOrders == null)
                {
                    movementOrders = new MovementOrdersForm(sim, this);
                    movementOrders.MdiParent = this;
                }
                return movementOrders;
            }
        }

        /// <summary>
        /// Catenary Switches Form
        /// </summary>
        public CatenarySwitchesForm CatenarySwitchesForm
        {
            get
            {
                if (catenarySwitchesForm == null)
                {
                    catenarySwitchesForm = new CatenarySwitchesForm(sim, this);
                    catenarySwitchesForm.MdiParent = this;
                }
                return catenarySwitchesForm;
            }
        }

        /// <summary>
        /// Predication Window
        /// </summary>
        public PredictTheFuture FutureWorks
        {
            get
            {
                // Built only when sim is set; with no sim loaded this returns null and callers
                // must check for it. The same guard applies to NoteBook, SalaryViewer, RRCBoxes,
                // DescriptorOverview and TechForm.
                if (futureWorks == null && sim != null)
                {
                    futureWorks = new PredictTheFuture("Planned Engineering Works", sim);
                    futureWorks.MdiParent = this;
                }
                return futureWorks;
            }
        }

        /// <summary>
        /// Notebook Instance
        /// </summary>
        public NoteForm NoteBook
        {
            get
            {
                if (notebook == null && sim != null)
                {
                    // Unlike the other windows, the notebook is not made an MDI child, so it opens
                    // as its own top-level window.
                    notebook = new NoteForm(sim, this);
                }
                return notebook;
            }
        }

        /// <summary>
        /// Salary Viewer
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
        /// Advanced Railroad Crossing Controls
        /// </summary>
        public RRCrossingControls RRCBoxes
        {
            get
            {
                if (rrcBoxes == null && sim != null)
                {
                    rrcBoxes = new RRCrossingControls(sim);
                    rrcBoxes.MdiParent = this;
                }
                return rrcBoxes;
            }
        }

        /// <summary>
        /// Train Descriptor Overview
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

        /// <summary>
        /// Technician Communication
        /// </summary>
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
        /// Consist Viewer
        /// </summary>
        public Point ConsistViewerLocation
        {
            get
            {
                return consistViewerLocation;
            }
            set
            {
                consistViewerLocation = value;
            }
        }
        public ConsistViewerForm ConsistViewer
        {
            get
            {
                if (consistViewer == null)
                {
                    consistViewer = new ConsistViewerForm(sim);
                    consistViewer.MdiParent = this;
                }
                // Applied on every read, not only at creation, so each access moves the viewer
                // back to the stored location when it is valid.
                if (Is.Valid(ConsistViewerLocation))
                {
                    consistViewer.Location = ConsistViewerLocation;
                }
                return consistViewer;
            }
            set
            {
                // Assigning null closes and disposes the current viewer through ResetConsistViewer
                // instead of just dropping the reference.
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
        /// Saves the position first so the next viewer opens in the same place, then closes,
        /// disposes and clears the field so the getter rebuilds it. Errors during close are
        /// ignored.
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
            catch { }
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
            // Any value is stored as given; use ResetTimeTableViewer to close and dispose the
            // current form.
            set
            {
                timeTableViewer = value;
            }
        }

        /// <summary>
        /// Closes, disposes and clears the timetable viewer so the next read builds a new one.
        /// Unlike the consist viewer, no location is kept. Errors are ignored.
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
            catch { }
        }
        #endregion

        #region LastManualSave
        /// <summary>
        /// Shows a fixed three-language notice that does not go through the localization agent.
        /// </summary>
        internal static void NotifyUserDemoVersion()
        {
            string message = "Niet mogelijk in de demoversie!\r\n\r\nNot possible in the demo version!\r\n\r\nNicht möglich in der Demoversion!";
            string title = "demoversie / demo version / Demoversion";
            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// Any exception in the try block is reported with localized save-error texts and the full
        /// exception text. The last-saved time and the autosave deadline are updated only when save
        /// is true.
        /// </summary>
        private void saveWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            bool save = false;
            try
            {
                NotifyUserDemoVersion();
            }
            catch (Exception z)
            {
                string message = Loc.Get(2019, "Unable to Save Simulation:") + "\r\n\r\n" + z.ToString();
                string title = Loc.Get(2018, "Simulation Saving Error");
                MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            if (save)
            {
                UpdateLastSaved();
                AdvanceAutoSaveTime();
            }
        }

        /// <summary>
        /// Clamps the autosave interval to 1–120 minutes and writes the clamped value back to
        /// settings before computing the next deadline. For example, 0 becomes 1, so at 10:00
        /// AutoSaveTime is 10:01; 200 becomes 120, giving 12:00.
        /// </summary>
        private void AdvanceAutoSaveTime()
        {
            if (Properties.Settings.Default.AutosaveInterval < 1)
            {
                Properties.Settings.Default.AutosaveInterval = 1;
            }
            if (Properties.Settings.Default.AutosaveInterval > 120)
            {
                Properties.Settings.Default.AutosaveInterval = 120;
            }

            AutoSaveTime = DateTime.Now.AddMinutes(Properties.Settings.Default.AutosaveInterval);
        }
        #endregion

        #region Startup Methods
        /// <summary>
        /// Icon comes from GetIcon and the title from the application's product name.
        /// </summary>
        internal void SetIconAndTitle()
        {
            Icon = GetIcon();
            Text = Application.ProductName;
        }
        /// <summary>
        /// Checks each required file in the executable's folder in list order and stops at the
        /// first missing one, returning true. It returns false only when every file exists.
        /// </summary>
        internal static bool CriticalFilesAreMissing()
        {
            bool missingCriticalFiles = false;
            List<string> assemblies = new List<string>()
            {
                "Common.dll","Common.Zip.dll","Microsoft.DirectX.dll","Microsoft.DirectX.AudioVideoPlayback.dll","Microsoft.DirectX.DirectSound.dll","Signalling.dll","system_de.dll","system_de.dat","hürth_kalscheuren_data.dll"
            };
            string path = Path.GetDirectoryName(Application.ExecutablePath);
            string fullName;
            foreach (string fileName in assemblies)
            {
                fullName = Path.Combine(path, fileName);
                if (!File.Exists(fullName))
                {
                    missingCriticalFiles = true;
                    break;
                }
            }
            return missingCriticalFiles;
        }
        #endregion
    }


}
