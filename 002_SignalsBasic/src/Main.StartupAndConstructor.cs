/*
 * Main form startup and child-window management: the constructor reads command-line switches,
 * picks the UI culture from the saved language, builds the controls, writes the startup sound to a
 * temp file, validates the key and starts the version check. It then restores the saved window
 * layout before creating the console form and the break meter. Most tool windows are created
 * lazily by properties on first read, bound to whatever sim is current then and parented to this
 * form. The version check is asynchronous: CheckForLatestVersion starts a request whose completion
 * callback compares versions and raises a flag. Several settings are written back here, such as
 * the time-table path, autosave interval and start count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Signals_Basic.Properties;
using Common.Helpers;
using System.Windows.Forms;
using System.IO;
using Common.Wrappers;
using Signals_Basic.Forms;
using Common.Debug;
using Common.Widgets;
using RenviRen.Simulation;
using RenviRen.Simulation.Trains;
using RenviRen.Simulation.PeripheralObjects;
using RenviRen.VectorUI;
using RenviRen.VectorUI.Shapes;
using System.ComponentModel;
using System.Diagnostics;
using Common;
using Common.SystemInformation;
using RenviRen.UI.TileDrawing.TileShapes;
using RenviRen.UI.TileDrawing.Controls;
using System.Globalization;
using RenviRen.Simulation.Trains.AI;

namespace Signals_Basic
{
	public partial class Main : Form
	{
        #region Startup
        /// <summary>
        /// MaxValue lies after any real clock reading, so a test of the form now &gt;= time stays
        /// false until a real time is assigned.
        /// </summary>
        private DateTime timeToPing = DateTime.MaxValue;
        private DateTime TimeToKeepAlive = DateTime.MaxValue;
        /// <summary>
        /// Base of the update query; CheckForLatestVersion appends the product name and then
        /// "&amp;id=" followed by keyData.
        /// </summary>
        private string latestVersion = "http://vendor.example/update/latestversion.php?product=";
        public string keyErrorCode = "";
        /// <summary>
        /// Sent as the id value in the version query; it holds "UNKNOWN" until something assigns
        /// it.
        /// </summary>
        internal string keyData = "UNKNOWN";

        private DateTime TimeSinceUserInput = DateTime.Now;
        private int TIME_USER_INACTIVE = 900;

        // play startup file (bong sound) - it's embedded in this DLL

        static void InitStartupMusic()
        {
            // Nothing is written unless startup music is defined, and startupMusicFileName then
            // keeps whatever value it already had.
            if (StartupMusicDefined)
            {
                // A fresh random name in the temp folder is taken on each call, so an earlier file
                // is not overwritten.
                startupMusicFileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                // Exactly one of the two embedded byte arrays is written: the long clip when
                // StartupMusicLongPlaysToday is true, the short one otherwise; FileMode.Create
                // truncates any existing file.
                if (StartupMusicLongPlaysToday)
                {
                    using (FileStream fs = new FileStream(startupMusicFileName, FileMode.Create))
                    {
                        fs.Write(StartUpMusicLong, 0, StartUpMusicLong.Length);
                    }
                }
                else
                {
                    using (FileStream fs = new FileStream(startupMusicFileName, FileMode.Create))
                    {
                        fs.Write(StartUpMusicShort, 0, StartUpMusicShort.Length);
                    }
                }
            }
        }


        /// <summary>
        /// Needs startupMusicFileName from InitStartupMusic; each call creates a new player and
        /// stores it in startupPlayer so StopStartUpMusic can reach it.
        /// </summary>
        internal static void PlayStartUpMusic()
        {
            startupPlayer = new Mp3Player(100);
            startupPlayer.Play(startupMusicFileName);
        }

        /// <summary>
        /// Disposes the player stored by PlayStartUpMusic and ignores any exception from it; the
        /// field still holds the reference afterwards.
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

        /// <summary>
        /// Only a non-empty relative path changes: it is made absolute under GetUserDir and stored
        /// back into the setting, so later reads see the full path, e.g. "timetables" becomes
        /// GetUserDir()/timetables. Rooted paths are left as they are and are not created here.
        /// </summary>
        private void InitTimeTablePath()
        {
            if (!string.IsNullOrEmpty(Properties.Settings.Default.TimeTablePath) && !Path.IsPathRooted(Properties.Settings.Default.TimeTablePath))
            {
                Properties.Settings.Default.TimeTablePath = Path.Combine(GetUserDir(), Properties.Settings.Default.TimeTablePath);
                // Creation errors are swallowed, so the setting can point at a folder that does
                // not exist.
                if (!Directory.Exists(Properties.Settings.Default.TimeTablePath))
                {
                    try
                    {
                        Directory.CreateDirectory(Properties.Settings.Default.TimeTablePath);
                    }
                    catch { }
                }
            }
        }
        
        /// <summary>
        /// Only runs the request when keyValidated is true; the constructor calls it right after
        /// ValidateKey.
        /// </summary>
        private void CheckForLatestVersion()
        {
            bool bwork_out = false;
            if (keyValidated || bwork_out)
            {

                // The product name comes from the executing assembly's version resource and
                // becomes part of the query string.
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string productName = fvi.ProductName;

                string url = latestVersion + productName + "&id=" + keyData;
                // An earlier request object is disposed before the field is replaced by the new
                // one.
                if (version != null)
                {
                    version.Dispose();
                }

                version = new GetVersion(url);
                // The handler is attached before Begin, so a completion raised during Begin still
                // reaches it.
                version.complete += new Complete(CheckForLatestVersionComplete);
                version.Begin();
            }
        }

        private void CheckForLatestVersionComplete()
        {
            try
            {
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
                System.Version serverVersion = new System.Version(version.Version);
                System.Version execVersion = new System.Version(fvi.FileVersion);
                if (serverVersion.CompareTo(execVersion) > 0)
                {
                    newerVersionAvailable = true;
                    // ac is optional and runs synchronously on the thread that raised the
                    // completion callback.
                    if (ac != null)
                    {
                        ac.Invoke();
                    }

                }
            }

            catch { }
        }



        private static bool ValidFiles()
        {
            string[] args = Environment.GetCommandLineArgs();

            Path.GetDirectoryName(args[0]);

            bool vf = true;
            return vf;

        }

        #region Simulation

        public string CurrentSimLog { get; set; }

        /// <summary>
        /// Both loaders are created on first read with a fixed name pair and then kept; assigning
        /// null makes the next read create a fresh one.
        /// </summary>
        public PluginLoader Logging { get { if (logging == null) logging = new PluginLoader("simlogging", "LoggingPlugin"); return logging; } set { logging = value; } }

        public PluginLoader TimeTablePlugin { get { if (timeTablePlugin == null) timeTablePlugin = new PluginLoader("timetable", "TimeTablePlugin"); return timeTablePlugin; } set { timeTablePlugin = value; } }

        /// <summary>
        /// Runs on the worker thread with the sim passed to RunWorkerAsync as the argument; any
        /// exception from Unload is discarded, so the worker completes normally.
        /// </summary>
        private void endWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Sim sim = (Sim)e.Argument;
            try
            {
                sim.Unload();
            }
            catch (Exception)
            {
            }
        }

        #endregion


        #region Windows

        /// <summary>
        /// Created on first read as an MDI child with the sim current at that moment; the sim is
        /// only passed at creation, so a later sim change does not reach an existing form through
        /// this property.
        /// </summary>
        public Forms.CatenaryOverview CatenaryOverviewForm
        {
            get
            {
                if (catenaryOverviewForm == null)
                {
                    catenaryOverviewForm = new Signals_Basic.Forms.CatenaryOverview(sim);
                    catenaryOverviewForm.MdiParent = this;
                }
                return catenaryOverviewForm;
            }
            set { catenaryOverviewForm = value; }
        }

        /// <summary>
        /// Same lazy pattern as CatenaryOverviewForm but without a setter, so the field can only be
        /// cleared from inside the class.
        /// </summary>
        public Forms.NeighbourDispatcherForm NeighbourDispatchers
        {
            get
            {
                if (neighbourDispatchers == null)
                {
                    neighbourDispatchers = new Signals_Basic.Forms.NeighbourDispatcherForm(sim);
                    neighbourDispatchers.MdiParent = this;
                }
                return neighbourDispatchers;
            }
        }

        public VectorPanel GenericPanel
        {
            get
            {
                if (genericPanel == null)
                {
                    genericPanel = new VectorPanel(sim);
                    genericPanel.MdiParent = this;
                }
                return genericPanel;
            }
        }

        /// <summary>
        /// On first read the observer is either docked as an MDI child with a tool-window border or
        /// left as a top-level window, per PanelObserverMDI. Its key presses and MDI toggle
        /// requests are routed back to this form. Saved size and location are applied only with
        /// RememberWorkspace on, and each value is checked with Is.Valid on its own.
        /// </summary>
        public TileWatchForm TileWatches
        {
            get
            {
                if (tileWatches == null)
                {
                    tileWatches = new TileWatchForm();
                    tileWatches.Icon = this.Icon;

                    tileWatches.OnTileWatchFormKeyDown += tileWatches_OnTileWatchFormKeyDown;
                    tileWatches.OnTileWatchFormToggleMDI += tileWatches_OnTileWatchFormToggleMDI;

                    if (Properties.Settings.Default.PanelObserverMDI)
                    {
                        tileWatches.MdiParent = this;
                        tileWatches.FormBorderStyle = FormBorderStyle.SizableToolWindow;
                    }
                    else
                    {
                        tileWatches.FormBorderStyle = FormBorderStyle.Sizable;
                    }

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
        /// One handler serves both observers: the sender is matched by reference to choose which
        /// observer's MDI mode to toggle, and a sender that is neither is ignored.
        /// </summary>
        void tileWatches_OnTileWatchFormToggleMDI(Form sender)
        {
            if (sender == TileWatches)
            {
                ToggleObserverMDI();
            }
            else if (sender == FreeWatches)
            {
                ToggleFreeformObserverMDI();
            }
        }

        /// <summary>
        /// Key presses in either observer go through the main form's ProcessKeyDown, so shortcuts
        /// act the same as in the main window.
        /// </summary>
        void tileWatches_OnTileWatchFormKeyDown(KeyEventArgs e)
        {
            ProcessKeyDown(e);
        }

        /// <summary>
        /// The observer opens only once a sim exists; otherwise a notice is shown with text looked
        /// up by id from the localization agent.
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
                MessageBox.Show(this.localization.Get(0x3c), this.localization.Get(0x3e), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Same setup as TileWatches, driven by the PanelFreeObserver settings instead.
        /// </summary>
        public TileFreeformWatchForm FreeWatches
        {
            get
            {
                if (freeWatches == null)
                {
                    freeWatches = new TileFreeformWatchForm();
                    freeWatches.Icon = this.Icon;
                    freeWatches.OnTileWatchFormKeyDown += tileWatches_OnTileWatchFormKeyDown;
                    freeWatches.OnTileWatchFormToggleMDI += tileWatches_OnTileWatchFormToggleMDI;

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

        private void freeformTileObserverToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sim != null)
            {
                FreeWatches.Show();
                FreeWatches.BringToFront();
            }
            else
            {
                MessageBox.Show(this.localization.Get(0x3c), this.localization.Get(0x3e), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        public Forms.CheatWindow CheatWindow
        {
            get
            {
                if (cheatWindow == null)
                {
                    cheatWindow = new Forms.CheatWindow(sim, this);
                    cheatWindow.MdiParent = this;
                }
                return cheatWindow;
            }
        }


        /// <summary>
        /// Reads sim.ZoomPresetManager, so sim must be non-null on first access; later reads return
        /// the same form even if sim has changed.
        /// </summary>
        public TilePanelPresetForm ZoomPresetWindow
        {
            get
            {
                if (zoomPresetWindow == null)
                {
                    zoomPresetWindow = new TilePanelPresetForm(sim.ZoomPresetManager);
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

        public Forms.PCAnnounceForm PunchCardWindow
        {
            get
            {
                if (punchCardWindow == null)
                {
                    punchCardWindow = new Forms.PCAnnounceForm(sim, this);
                    punchCardWindow.MdiParent = this;
                }
                return punchCardWindow;
            }
        }

        public Forms.CTAForm CTAForm
        {
            get
            {
                if (ctaForm == null)
                {
                    ctaForm = new Forms.CTAForm(sim, this);
                    ctaForm.MdiParent = this;
                }
                return ctaForm;
            }
        }

        public Forms.MovementOrdersForm MovementOrders
        {
            get
            {
                if (movementOrders == null)
                {
                    movementOrders = new Forms.MovementOrdersForm(sim, this);
                    movementOrders.MdiParent = this;
                }
                return movementOrders;
            }
        }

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
        /// From here several getters create their form only when sim is set and return null
        /// otherwise, so callers must handle a null result.
        /// </summary>
        public Forms.PredictTheFuture FutureWorks
        {
            get
            {
                if (futureWorks == null && sim != null)
                {
                    futureWorks = new Forms.PredictTheFuture("Planned Engineering Works", sim);
                    futureWorks.MdiParent = this;
                }
                return futureWorks;
            }
        }

        /// <summary>
        /// Unlike its neighbours, no MdiParent is set here.
        /// </summary>
        public NoteForm NoteBook
        {
            get
            {
                if (notebook == null && sim != null)
                {
                    notebook = new NoteForm(sim, this);
                }
                return notebook;
            }
        }

        public Forms.SalaryViewer SalaryViewer
        {
            get
            {
                if (salaryViewer == null && sim != null)
                {
                    salaryViewer = new Forms.SalaryViewer(sim, this);
                    salaryViewer.MdiParent = this;
                }
                return salaryViewer;
            }
        }

        public Forms.TrainDescriptorOverview DescriptorOverview
        {
            get
            {
                if (descriptorOverview == null && sim != null)
                {
                    descriptorOverview = new Forms.TrainDescriptorOverview(sim, this);
                    descriptorOverview.MdiParent = this;
                }
                return descriptorOverview;
            }
        }


        public Forms.TechnicianCommForm TechForm
        {
            get
            {
                if (techForm == null && sim != null)
                {
                    techForm = new Forms.TechnicianCommForm(sim, this);
                    techForm.MdiParent = this;
                }
                return techForm;
            }
        }

        /// <summary>
        /// Starts at (-1, -1) until a viewer is closed through ResetConsistViewer; the getter
        /// applies it only when Is.Valid accepts it.
        /// </summary>
        private Point consistViewerLocation = new Point(-1,-1);

        public Point ConsistViewerLocation { get { return consistViewerLocation; } set { consistViewerLocation = value; } }

        /// <summary>
        /// The saved location is applied on every read, not only at creation, so each read moves an
        /// existing viewer to ConsistViewerLocation while that value is valid.
        /// </summary>
        public Forms.ConsistViewerForm ConsistViewer
        {
            get
            {
                if (consistViewer == null)
                {
                    consistViewer = new Forms.ConsistViewerForm(sim);
                    consistViewer.MdiParent = this;
                }

                if (Is.Valid(ConsistViewerLocation))
                {
                    consistViewer.Location = ConsistViewerLocation;
                }

                return consistViewer;
            }
            // Assigning null closes and disposes the current viewer after remembering its
            // position; the next read then builds a new viewer at that position.
            set
            {
                if (value == null)
                {
                    ResetConsistViewer();
                    return;
                }

                consistViewer = value;
            }
        }

        /// <summary>
        /// The location is captured before Close and Dispose. Any exception is swallowed, and if
        /// Close throws the field keeps its reference.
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

        /// <summary>
        /// The setter only replaces the reference and does not close the old form;
        /// ResetTimeTableViewer does the close, dispose and clear.
        /// </summary>
        public Forms.TimeTableViewerForm TimeTableViewer
        {
            get
            {
                if (timeTableViewer == null)
                {
                    timeTableViewer = new Forms.TimeTableViewerForm(sim, this);
                    timeTableViewer.MdiParent = this;
                }
                return timeTableViewer;
            }
            set
            {
                timeTableViewer = value;
            }
        }

        /// <summary>
        /// Unlike ResetConsistViewer, no window position is kept here.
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


        #region Settings

        /// <summary>
        /// Fixed text in three languages, not taken from the localization agent, so it reads the
        /// same whatever UI language is set.
        /// </summary>
        private void NotifyUserDemoVersion()
        {
            string msg = "Niet mogelijk in de demoversie!\r\n\r\nNot possible in the demo version!\r\n\r\nNicht möglich in der Demoversion!";
            string title = "demoversie / demo version / Demoversion";
            MessageBox.Show(msg, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        #endregion


        #region Dialog Handling

        private BackgroundWorker saveWorker = new BackgroundWorker();


        /// <summary>
        /// Saving here shows the demo-version notice; an exception from that call is reported with
        /// the localized save-error text plus the full exception details.
        /// </summary>
        private void saveWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            bool ok = false;

            try
            {
                NotifyUserDemoVersion();
            }
            catch (Exception ex)
            {
                string msg = this.Loc.Get(0x7e3, "Unable to Save Simulation:") + "\r\n\r\n" + ex.ToString();
                string title = this.Loc.Get(0x7e2, "Simulation Saving Error");
                MessageBox.Show(msg, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            if (ok)
            {
                UpdateLastSaved();
                AdvanceAutoSaveTime();
            }
        }

        /// <summary>
        /// Clamps AutosaveInterval to 1 to 120 minutes and writes the clamped value back before
        /// scheduling; e.g. 0 becomes 1, so the next autosave is one minute from now, and 200
        /// becomes 120.
        /// </summary>
        private void AdvanceAutoSaveTime()
        {
            if (Properties.Settings.Default.AutosaveInterval < 1)
            {
                Properties.Settings.Default.AutosaveInterval = 1;
            }
            else if (Properties.Settings.Default.AutosaveInterval > 120)
            {
                Properties.Settings.Default.AutosaveInterval = 120;
            }

            AutoSaveTime = DateTime.Now.AddMinutes(Properties.Settings.Default.AutosaveInterval);
        }

        private Dictionary<string, string> SystemDataCache = new Dictionary<string, string>();

        #endregion

        /// <summary>
        /// Needs sim and its timer set. Paused shows " 0x " in dark red; otherwise multipliers of 1
        /// or more are rounded to whole numbers and smaller ones get two decimals, e.g. 2.6 gives "
        /// 3x " and 0.25 gives " 0.25x ". Math.Round rounds halves to even by default, so 2.5 shows
        /// " 2x ", and the decimal separator follows the current culture.
        /// </summary>
        private void SetSimSpeedLabel()
        {
            if (sim.timer.Paused)
            {
                speedLabel.ForeColor = Color.FromArgb(0xb0, 0x17, 0x1f);
                speedLabel.Text = " 0x ";
            }
            else
            {
                speedLabel.ForeColor = SystemColors.ControlText;
                if (sim.timer.SpeedMultiplier >= 1)
                {
                    speedLabel.Text = " " + Math.Round(sim.timer.SpeedMultiplier, 0) + "x ";
                }
                else
                {
                    speedLabel.Text = " " + sim.timer.SpeedMultiplier.ToString("0.00") + "x ";
                }
            }
        }

        private List<Keys> cheatKeys = new List<Keys>();

        private int numSaveBlinks = 6;
        private DateTime saveBlinkTimeTarget = DateTime.MaxValue;

        private int numMessageBlinks = 6;
        private DateTime messageBlinkTimeTarget = DateTime.MaxValue;

        /// <summary>
        /// AdvanceAutoSaveTime replaces this with a real time; until then no clock reading reaches
        /// it.
        /// </summary>
        private DateTime AutoSaveTime = DateTime.MaxValue;

        /// <summary>
        /// Created with the form, using the volume setting as it stands at construction time.
        /// </summary>
        private Mp3Player mp3Player = new Mp3Player(Properties.Settings.Default.Volume);


        /// <summary>
        /// The title comes from Application.ProductName, the product name of the entry assembly.
        /// </summary>
        internal void SetIconAndTitle()
        {
            this.Icon = Properties.ResourcesGelsenkirchen.gelsenkirchen; // MAIN FORM ICON.
            this.Text = Application.ProductName;
        }
        

        // Entry point assistance

        internal static bool CriticalFilesAreMissing()
        {
            // Static, so it can run before the form exists. Names are resolved against the
            // executable's folder rather than the working directory, and the loop stops at the
            // first missing file, returning true.
            bool missing = false;

            List<string> files = new List<string>() {
                    "Common.dll",
                    "Common.Zip.dll",
                    "Microsoft.DirectX.dll",
                    "Microsoft.DirectX.AudioVideoPlayback.dll",
                    "Microsoft.DirectX.DirectSound.dll",
                    "Signalling.dll",
                    "system_de.dll",
                    "system_de.dat",
                    "gelsenkirchen_data.dll"
                };

            string exeDir = Path.GetDirectoryName(Application.ExecutablePath);
            string fullPath;

            foreach (string file in files)
            {
                fullPath = Path.Combine(exeDir, file);
                if (!File.Exists(fullPath))
                {
                    missing = true;
                    break;
                }
            }
            return missing;
        }

        /// <summary>
        /// The UI culture is changed before InitializeComponent builds the controls, and
        /// CheckForLatestVersion follows ValidateKey so the key check has run first.
        /// </summary>
        public Main()
        {
            saveWorker.DoWork += new DoWorkEventHandler(saveWorker_DoWork);

            // Switches match only exact, case-sensitive entries, so "-Fast" or "--fast" leave a
            // flag false; the first entry is the program path.
            List<string> args = new List<string>();
            args.AddRange(Environment.GetCommandLineArgs());
            fastdebug = args.Contains("-fast");
            notrains = args.Contains("-notrains");
            verbose = args.Contains("-verbose");
            nostops = args.Contains("-nostops");
            freeSpeed = args.Contains("-simspeed");
            spawnconfirm = args.Contains("-spawnconfirm");
            certifiedOptions = args.Contains("-training");

            // The saved language is compared with each culture's IETF tag, e.g. "de-DE"; no match
            // leaves selectedCulture null, and that null is passed on.
            int languageIndex = 0;
            LanguageCollector collector = new LanguageCollector();
            CultureInfoDisplayItem[] languages = collector.GetLanguages(LanguageCollector.LanguageNameDisplay.NativeName, ref languageIndex);
            CultureInfo selectedCulture = null;
            for (int i = 0; i < languages.Length; i++)
            {
                if (Properties.Settings.Default.Language == languages[i].CultureInfo.IetfLanguageTag)
                {
                    selectedCulture = languages[i].CultureInfo;
                    break;
                }
            }
            LanguageManager.Instance.ChangeCurrentThreadUICulture(selectedCulture);

            // The controls must exist before anything below touches them.
            InitializeComponent();
            InitStartupMusic();
            SetIconAndTitle();
            ValidateKey();
            CheckForLatestVersion();
            settingsSaver = new SettingsSaver();

            if (Properties.Settings.Default.RememberWorkspace)
            {
                if (Is.Valid(Properties.Settings.Default.MainFormLocation))
                {
                    this.Location = Properties.Settings.Default.MainFormLocation;

                    // Positions far off the left or top edge are pulled back: a saved (-400, 120)
                    // becomes (0, 120), while values down to -350 are kept.
                    if (this.Location.X < -350)
                    {
                        this.Location = new Point(0, this.Location.Y);
                    }
                    if (this.Location.Y < -350)
                    {
                        this.Location = new Point(this.Location.X, 0);
                    }
                }
                if (Is.Valid(Properties.Settings.Default.MainFormSize))
                {
                    this.Size = Properties.Settings.Default.MainFormSize;

                    // Saved sizes are raised to at least 400 by 300; e.g. 350 x 500 becomes 400 x
                    // 500.
                    if (this.Size.Width < 400)
                    {
                        this.Size = new Size(400, this.Size.Height);
                    }

                    if (this.Size.Height < 300)
                    {
                        this.Size = new Size(this.Size.Width, 300);
                    }
                }

                // Window state is restored after location and size.
                WindowState = Properties.Settings.Default.MainFormState;
            }

            // Multiplayer is switched off on every start, and the start counter rises by one each
            // time the form is constructed.
            Properties.Settings.Default.AllowMultiPlayer = false;
            Properties.Settings.Default.AppStartCount += 1;
            // The localization agent is built before the console form, which receives Loc.
            LoadLanguage();

            this.networkConsoleForm = new Forms.UserConsole(Loc);
            networkConsoleForm.Icon = Properties.ResourcesGelsenkirchen.gelsenkirchen;
            // Centred relative to this form by ScreenHelper.
            networkConsoleForm.Location = ScreenHelper.CenterScreen(this, networkConsoleForm);
            networkConsole = new DebugConsole(networkConsoleForm.debugPanel,
                System.Windows.Forms.DockStyle.Fill,
                Color.Black, Color.LightGray, Color.Yellow, Color.Red, true);

            // The sound resource is written to a temporary file and only its path is kept.
            toiletSoundPath = TempFile.WriteFile(Resources.toilet);
            // The duration setting is multiplied by 600,000,000 ticks, which is 60 seconds at 100
            // ns per tick, so a setting of 15 gives 9,000,000,000 ticks, a 15-minute span; the
            // long suffix keeps the product in 64-bit arithmetic.
            urineMeter = new UrineMeter(100, 16, new TimeSpan(Properties.Settings.Default.BreaksDuration * 600000000L), Properties.Settings.Default.BreakBarColorA, Properties.Settings.Default.BreakBarColorB, Properties.Settings.Default.BreakBarColorC);
            urineMeter.onToiletTime += new UrineMeter.UrineMeterToiletTime(urineMeter_onToiletTime);
            urineMeter.onReset += new UrineMeter.UrineMeterReset(urineMeter_onReset);

            peepeeTimer.Start();

            // Special

            salaryLabel.Visible = false;
            // These status-bar items and the design menu start hidden, and routeFeedbackLabel is
            // also emptied.
            spacer2.Visible = false;
            speedLabel.Visible = false;
            temperatureLabel.Visible = false;
            visibilityLabel.Visible = false;
            riseSetLabel.Visible = false;
            riseLabel.Visible = false;
            setLabel.Visible = false;
            longDateLabel.Visible = false;
            timeLabel.Visible = false;
            routeFeedbackLabel.Text = "";
            routeFeedbackLabel.Visible = false;
            washroomBar.Visible = false;
            MPStateLabel.Visible = false;

            lastSavedLabel.Visible = false;
            lastSavedToolStripLabel.Visible = false;
            designToolStripMenuItem.Visible = false;

            // Runs last, after the settings have been read and restored, and may rewrite the
            // time-table path setting.
            InitTimeTablePath();
        }

        /// <summary>
        /// Builds the agent from the embedded language resource and the saved language tag; each
        /// call replaces the previous agent.
        /// </summary>
        private void LoadLanguage()
        {
            localization = new LocalizationAgent(Resources.language, Properties.Settings.Default.Language);
        }

        ~Main()
        {
        }
    }
}
