using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Resources;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

#region using of Signalling
using Common.Debug;
using Common.Network;
using Common.Helpers;
using Common.Wrappers;
using RenviRen.Vehicles;
using RenviRen.Interlocking;
using RenviRen.Interlocking.RouteSearching;
using RenviRen.TimeTable;
using RenviRen.Pathing;
using RenviRen.Comm;
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Platforms;
using RenviRen.Infrastructure.Crossings;
using RenviRen.Infrastructure.Catenary;
using RenviRen.Infrastructure.Bridges;
using RenviRen.GamePlay;
using RenviRen.GamePlay.AnnounceSystems;
using RenviRen.GamePlay.DispatcherSystem;
using RenviRen.GamePlay.Coworkers;
using RenviRen.GamePlay.Humans;
using RenviRen.GamePlay.FreeShunting;
using RenviRen.GamePlay.WrittenOrders;
using RenviRen.MovementOrders;
using RenviRen.UI;
using RenviRen.UI.TileDrawing;
using RenviRen.UI.TileDrawing.Neighbours;
using RenviRen.UI.TileDrawing.Controls;
using RenviRen.UI.TileDrawing.NumberEntry;
using RenviRen.UI.TileDrawing.GroupButtons;
using RenviRen.UI.Buttons;
using RenviRen.UI.HengeloComm;
using RenviRen.UI.HengeloComm_Gray;
using RenviRen.UI.Enhancements;
using RenviRen.UI.TrackVisualisation;
using RenviRen.Serialization;
using RenviRen.Simulation.Scenarios;
#endregion

namespace RenviRen.Simulation
{
    [Serializable]
    public partial class Sim
    {
        /// <summary>
        /// These are the lower and upper bounds of the offset used when choosing the next failure
        /// time. The minimum must stay no larger than the maximum.
        /// </summary>
        const int MINFAILUREOFFSET = 5;
        const int MAXFAILUREOFFSET = 15;

        /// <summary>
        /// These are visibility limits. POORVISIBILITYMIN must stay below both maxima for the range
        /// to be non-empty.
        /// </summary>
        const int POORVISIBILITYMIN = 25;
        const int POORVISIBILITYMAX = 2000;
        const int POORVISIBILITYMAXAT100 = 100;
        /// <summary>
        /// This is the buffer around sunrise and sunset used for the light transition. It is a
        /// double so it can be added as a fractional span.
        /// </summary>
        const double SUN_TRANSITION_BUFFER = 15.0;

        /// <summary>
        /// This is the threshold temperature below which freezing measures such as switch heaters
        /// are relevant.
        /// </summary>
        const double FREEZING_THRESHOLD = 2.0;

        // if the throwthrough is taking this long something is seriously wrong.
        const double SWITCH_RUNNING_ALARM = 30.0;

        const string RESOURCETIMETABLE = "hengelo_timetable";

        /// <summary>
        /// This is the total count of progress-bar updates for a full run. NUM_PROGRESSBAR_LOADING
        /// is the share used during loading, and it must not exceed the total.
        /// </summary>
        const int NUM_PROGRESSBAR = 79;
        const int NUM_PROGRESSBAR_LOADING = 26;

        /// <summary>
        /// This is the prefix text that marks a delayed linked rename.
        /// </summary>
        const string DELAYED_LINKED_RENAME_TEXT = "loc>";
        /// <summary>
        /// This is the public marker string signalling that the user cancelled a load. Callers
        /// compare against this exact value.
        /// </summary>
        public const string USER_CANCEL_LOAD = "USER_CANCEL_LOAD";

        /// <summary>
        /// This is the OLE DB connection-string prefix. The data-source path is appended directly
        /// after the equals sign.
        /// </summary>
        const string JET_OLEDB = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=";
        const string LEFTARROW = "<--";
        const string RIGHTARROW = "-->";
        /// <summary>
        /// This is the width, in characters, used when building text lines with the arrow markers.
        /// </summary>
        const int NUMBEROFCHARACTERS = 60;

        private float dpiScale;
        public float DPIScale
        {
            get { return dpiScale; }
            set { dpiScale = value; }
        }

        private Common.Wrappers.Mp3Player PlatformAnnouncer;
        private Dictionary<string, string> platformAnnouncementPaths;
        internal Dictionary<string, string> PlatformAnnouncementPaths
        {
            get
            {
                // The dictionary is created lazily and never replaced, so a reference taken from
                // this property stays valid across later reads.
                if (platformAnnouncementPaths == null)
                {
                    platformAnnouncementPaths = new Dictionary<string, string>();
                }
                return platformAnnouncementPaths;
            }
        }

        private PanelTxRx sendReceive;
        internal PanelTxRx TxRx
        {
            get
            {
                if (sendReceive == null)
                {
                    // The transceiver is built from whatever timer holds on first access and keeps
                    // it. If TxRx is read before timer is assigned, it holds null for the rest of
                    // its life.
                    sendReceive = new PanelTxRx(timer);
                }
                return sendReceive;
            }
        }
       

               public Common.Multiplayer.MasterTransceiver multiplayer;

        public Common.Multiplayer.MasterTransceiver Multiplayer
        {
            get
            {
                if (multiplayer == null)
                {
                    // The first read of Multiplayer reads the ALLOWMULTIPLAYER setting and casts
                    // it to bool, so that key must already be in Settings with a boolean value
                    // before the first access. A missing key or a value of any other type throws.
                    // Later changes to the setting have no effect once the transceiver exists.
                    multiplayer = new Common.Multiplayer.MasterTransceiver((bool)Settings["ALLOWMULTIPLAYER"]);
                }
                return multiplayer;
            }
        }

        public string LastCalledTrainID { get; set; }

       public Dictionary<string, PlatformAnnounceSystem> AnnouncementConsoles;
    

        private List<GLock> GLocks;

        private List<InternalLock> internalLocks;
        internal List<InternalLock> InternalLocks
        {
            // The list is created on first read and kept. Callers may add to it straight away, and
            // the getter never returns null.
            get { return internalLocks ?? (internalLocks = new List<InternalLock>()); }
        }

        internal List<PlatformStopButton> PlatformStopButtons;

        private bool notrains;
        private bool spawnConfirm;
        private bool noStops;
        public string SavePath;

        public bool NoTrains
        {
            get { return notrains; }
            set { notrains = value; }
        }

        public bool SpawnConfirm
        {
            get { return spawnConfirm; }
            set { spawnConfirm = value; }
        }

        public bool NoStops
        {
            get { return noStops; }
            set { noStops = value; }
        }

        public bool PreviouslySaved
        {
            // The save path alone decides this. An empty string counts as never saved, just like
            // null, so clearing SavePath makes the scenario look unsaved again.
            get { return !string.IsNullOrEmpty(SavePath); }
        }

        #region dynamic events

        internal IncrementalNumber TrainErrorNumber;

        #region declaring
       public event PlacingDangerLabelActivated placingDangerLabelActivated;

       public event PlacingDangerLabelDisabled placingDangerLabelDisabled;

         public event RemovingDangerLabelActivated removingDangerLabelActivated;

         public event RemovingDangerLabelDisabled removingDangerLabelDisabled;

     


     public event PlacingDangerHookActivated placingDangerHookActivated;

    

     public event PlacingDangerHookDisabled placingDangerHookDisabled;

    

    

     public event RemovingDangerHookActivated removingDangerHookActivated;

    

    

     public event RemovingDangerHookDisabled removingDangerHookDisabled;

        

     

     
        public event OnBriefingRequired onBriefingRequired;

     

     public event LockAuxiliaryUI lockAuxUI;

    

     public event LockAuxiliaryUI unlockAuxUI;

    

     public event TrainRemovedFromSimulation onTrainRemovedFromSimulation;
        #endregion

        #region invoking
        /// <summary>
        /// This raises lockAuxUI. It must be paired with UnlockAuxiliaryUI, because the two calls
        /// are not counted against each other.
        /// </summary>
        internal void LockAuxiliaryUI()
        {
            // Nothing happens when no handler is attached, so locking the auxiliary interface is a
            // request, not a guarantee. The lock and unlock events are separate fields, and a
            // subscriber must attach to both to stay balanced.
            if (lockAuxUI != null)
            {
                lockAuxUI();
            }
        }

        internal void UnlockAuxiliaryUI()
        {
            if (unlockAuxUI != null)
            {
                unlockAuxUI();
            }
        }

        internal void TrainRemovedFromSimulation(Consist consist)
        {
            // Listeners receive the consist being removed. With no subscriber the removal still
            // goes ahead, silently.
            if (onTrainRemovedFromSimulation != null)
            {
                onTrainRemovedFromSimulation(consist);
            }
        }
        #endregion

        #region dynamic properties
        // Loading - When loading a scenario and many objects created at once etc.
        private bool loading;
        public bool Loading
        {
            get { return loading; }
            set { loading = value; }
        }

        // Direct Unlock Code
        private bool keyValidated;
        public bool KeyValidated
        {
            get { return keyValidated; }
            set { keyValidated = value; }
        }

        // CertificationInformation - Only set if using either a SERVER dispatcher or a KEY enabled scenario
        // Can't be valid for a CLIENT - Only valid for CLIENTs if they use the certified server
        // If scenario is certified a Track Occupation indicator is drawn
        public bool IsRunningServer { get; set; }
        public bool IsCertifiedMultiPlayer { get; set; }
        public bool CertifiedExpert { get; set; }
        public bool IsRunningCertifiedServer { get; set; }

        public bool TrainingMode
        {
            get
            {
                // Training mode needs all three certification flags at once. Clearing any single
                // one, such as CertifiedExpert, turns it off again.
                return IsCertifiedMultiPlayer && CertifiedExpert && IsRunningCertifiedServer;
            }

        }

        // Track Occupation indicators 
        public event TrackOccupationChanged trackOccupationChanged;

        // Magnification Center
        private Point magnifyCenter;
        public Point MagnifyCenter
        {
            get { return magnifyCenter; }
            set
            {
                // The handler fires only when the point actually changes. Setting the same center
                // twice raises one notification, so listeners can't rely on it as a periodic
                // refresh.
                if (magnifyCenter != value)
                {
                    magnifyCenter = value;
                    if (ir != null)
                    {
                        ir(magnifyCenter);
                    }
                }
            }
        }

        private Point defaultMagnifyCenter;

        public Point DefaultMagnifyCenter
        {
            get { return defaultMagnifyCenter; }
        }

        // Magnfiyer
        private int magnifierLockCount;
        /// <summary>
        /// This is a counter, not a flag, so nested locks stack. Each increment needs a matching
        /// decrement before the magnifier counts as unlocked.
        /// </summary>
        internal int MagnifierLockCount
        {
            get { return magnifierLockCount; }
            set { magnifierLockCount = value; }
        }
        #endregion
        #endregion

        #region local variables

        private NetworkEndPointManager networkEndPoints;

        public Dictionary<int, StaffName> staffNames;


        // Resource Manager hooks to the main resouce file;
        public static ResourceManager rmSystem_static;
        /// <summary>
        /// These static references are shared across instances. The last Sim to assign them wins.
        /// </summary>
        public static ResourceManager rmPanel_static;
        public static Form parent_static;

        private Bitmap panelBackground;

        private List<SwitchIrregularity> switchOOCIrregularities;

        private List<TrackIrregularity> trackIrregularities;

        public Dictionary<MovementOrder.Kind, Dictionary<int, string[]>> movementOrderTemplates;
        internal Dictionary<string, List<Track>> StationTracks;

        // This is the overarching list of rolling stock used on this route or scenario
        // That is, all rolling stock used in service on this route.
        public Dictionary<int, RollingStockList> rollingStockLists;
        private Dictionary<string, List<StackHelper>> stackHelpers;
        private Dictionary<int, RollingStock> vehicleTemplates;
        public Dictionary<int, RollingStockList> consistTemplates;
        public List<MovementOrder> MovementOrders;
        

    

        Dictionary<Signal, string> heavySignalData;
        Dictionary<Signal, string[]> permissiveTrackData;

        private bool DebugLoading;
        public bool hasDesigned;
        private bool lockedPanel;
        public bool Selecting;
        private bool crossingBuzzerPlaying;
        public SpawnDelegate spawnDelegate;

        public List<string> toDelete;
        #endregion

        #region public variables

        public PanelForm panel;
        public TileForm tilePanel;
        // This form has the logic from the old group button drawing in it.
        public GroupButtonForm groupButtonForm;
        public NumberEntryForm numberEntryForm;

        // Old style ZN801 Panel
        public ZNP801Form zpn801Form;

        // Controller for ZNP801 box - shared with new style
        public ZNP801Controller znp801Controller;

        // For Blue Hengelo
        public HglCommPanel hglCommForm;

        //// For Gray Hengelo
        public HglLocationPanel hglLocationForm;
        public TransceiverCommPanel transForm;

        public GroupButtonController groupButtonController;
        public NumberEntryController numberEntryController;

        public LCDTime timePanel;

        public CatenarySystem catenarySystem;
        public CommSystem commSystem;
        public Salary salary;
        #endregion

        #region local variables
        #endregion

        #region Simulation interface Lists 
        public List<VisibilityGroup> visibilityGroups;

        public List<CatenaryGroup> catenaryGroups;
        public List<CatenarySuperGroup> catenarySuperGroups;

        public Dictionary<string, LogicalGroup> logicalGroups = new Dictionary<string, LogicalGroup>();
        #endregion

        /// <summary>
        /// General dictionary with routemap settings
        /// </summary>

        // Since PanelForm's strings are in the parent namespace, this property needs to be here to allow linking to them
        public ResourceManager rmPanel;
        public ResourceManager rmSystem;

        public XMLTree switchTree;
        public XMLTree startButtonTree;
        public XMLTree endButtonTree;
        public XMLTree switchKeyTree;
        public XMLTree trackTree;
        public XMLTree announceTree;
        public XMLTree sendButtonTree;
        public XMLTree switchKeyLightTree;
        public XMLTree soundTree;
        public XMLTree sectionLightTree;
        public XMLTree dangerLabelTree;
        public XMLTree miscTree;
        public XMLTree coopButtonTree;
        public XMLTree vcvlTree;

        public XMLTree stopThruTree;

        public XMLTree freeShuntTree;

        public XMLTree platformStopTree;

        #region Next Failure Time
        // The next time a failure will occur at.
        private DateTime NextFailureTime;
        #endregion

        public SoundManager soundManager;
        public SpriteManager spriteManager = new SpriteManager();

        public List<SwitchKey> switchKeys;

        public List<VCVLSwitchKey> vcvlSwitchKeys;
        public List<VCVLSignalSelector> vcvlSignalSelectors;
        public List<VCVLSmallSignalSelector> vcvlSmallSignalSelectors;

        // Routing objects
        public List<Switch> switches;
        public List<Signal> signals;
        public List<EndButton> endbuttons;
        private List<SendButton> sendbuttons;

        public List<Track> tracks;
        public List<Section> sections;
       

        public List<AnnounceButton> announcebuttons;

      
        private List<CoopButton> coopButtons;

        /// <summary>
        /// This is a non-generic table, so lookups return object and must be cast to the stored
        /// type.
        /// </summary>
        public Hashtable trackHashed;

        public List<Platform> platforms;

        // Used to store all FS buttons extracted from the XML
        public List<FreeShunt> freeShuntSwitches;
        public List<StopThru> stopButtons;
        public List<StopThru> thruButtons;

        private Temperature temperature;


        // Tile and station stuff
        public List<RRCrossing> crossings;
        public List<RRCrossingSubPanel> CrossingSubPanels;
        public List<RRCrossingGroup> crossingGroups;
        // collect crossing boxes in this list during the connect phase and send it to the dispatchers later.
        public List<RRCrossingBox> crossingBoxes;

        // Auto routing stuff - Main mechanism is the route list
        public RouteNetwork network;
        public RouteList routeList;
        public FlankList flankList;
        public ConsistList consistList;

        public List<Route> activeRoutes;
        public List<DelayedDelegate> delayedDelegates;
        public Schedule schedule;
        public string timeTableFileName;

        // Used for debugging to break on hit point detections.
        private HitPointHT hitpoints;

        private DebugConsole console;

        #region Sim Internals

        #region Disable Sound If Needed
        private Boolean sounds;
        #endregion

        private Form parent;

        private bool debug;

        #region Various keys


        // Primarily for disabling the alt+T time table form when you are switching between panels to avoid the crash issues.
        private bool TemporarilyDisableTimeTableViewerShortcut;

        #endregion

        /// <summary>
        /// This counts switches currently moving. It must return to zero when every throw has
        /// finished, or the running alarm timing stays active.
        /// </summary>
        public int switchesRunningCounter;

        #region dynamic delegates
        private SimulationFunctionKeyPressed functionKeyPressed;

        private OnKeyTriggerDown keyTriggerDown;

        private OnKeyTriggerUp keyTriggerUp;
        #endregion

        public SimTimer timer;

        /// <summary>
        /// This is the Windows Forms timer, so its ticks run on the UI thread that created it.
        /// </summary>
        public Timer hiResTimer;

        private DateTime blinkTarget;
        public bool flop;

        public bool designing;
        public bool flanking;


        #region Additions
        public Greasing greasing;
        public EngineeringWorks works;
        #endregion
        #endregion

        #region delegates / events
        //this events are for networking the world state to other gamers


   
   
      private EngineeringWorkAdded engineeringWorkAdded;

   
    

   
      private ConsistSpeedChange consistSpeedChange;
    
   
  
    

        private LocalizationAgent loc;

        internal SevenSeg SevenSegmentDisplaySmall;
        internal SevenSeg SevenSegmentDisplay;

        public EndSevere SevereEnd;
        private DateTime sunsetTime;
        private DateTime sunriseTime;

        private List<SignalDimmer> signalDimmers;
        private List<SwitchHeater> switchHeaters;
        #endregion

        private bool once;

        private DateTime nextTemperatureUpdate;
        private double currentTemperature;
        private List<Route> autoRoutes;
        /// <summary>
        /// SHA1 instances are disposable and not thread-safe. This one should only be used from one
        /// thread at a time.
        /// </summary>
        private SHA1 hasher;
        private bool ShowedBriefing;
        private DateTime weatherUpdate;
        private Dictionary<string, Bitmap> imgCache;
        private int DEBUG_CacheErrorCount;

       
        #region Caches

       

        /// <summary>
        /// Unlike the other lookup caches, this one is created with the object and is readonly, so
        /// it is never null. It can only be cleared or refilled, never reassigned.
        /// </summary>
        readonly Dictionary<int, Signal> signalByNumber = new Dictionary<int, Signal>();
        private Dictionary<string, Signal> signalByName = new Dictionary<string, Signal>();
        private Dictionary<int, EndButton> endButtonByNumber = new Dictionary<int, EndButton>();
        private Dictionary<string, EndButton> endbuttonIndex = new Dictionary<string, EndButton>();
        private Dictionary<int, Switch> switchByNumber = new Dictionary<int, Switch>();
        private Dictionary<string, Switch> switchIndex = new Dictionary<string, Switch>();
        private bool switchIndicatorsOn;

        private Dictionary<string, Track> trackFriendlyNameCache = new Dictionary<string, Track>();

        // To enable or disable the local keyboard shortcuts for a specific sim, if you're in a form with a textbox on it.
        private bool shortCutsEnabled = true;

        #endregion

        #region Achievments
        private List<RRCrossingWrittenOrder> recentRRCrossingWOrders;
        private WrittenOrderCrossing ig;
        private WrittenOrderPassRedSignal ih;
        #endregion

        #region Automatic Switch locks
        // When it is time to spawn trains into the downstream track parts of switch locks we fill this var.
        private DateTime timeToSpawnSwitchLockTrains;
        // The value is for the consistList but we use the key to retrieve the lock object from the simulation on consist creation
        // All the clues we need to place a consist back on the metal
        private SerializableDictionary<string, string> switchLockTrains;
        #endregion

        #region "Emergency services" service related variables
        private EmergencyInfo currentEmergency;
        #endregion

        #region Allow for debugging route requests based on time of diying (minutes)
        internal bool IsDebugAnalyzeRoutes;
        internal List<Route> RoutesToAnalyze;
        private StreamWriter RouteAnalyzerLog;

        private Timer RouteAnalyzerTimer;

        private Route CurrentAnalyzedRoute;
        #endregion

        private SendButton isDown;
        private Switch clickedSwitch;
        private bool dodraw;

        #region crossing sub tile panel buzzer
        private bool CrossingSubPanelBuzzerPlaying;
        #endregion

        #region variables for public access and safeguarding
        #region one use delegates
        // Backing fields of the designer events (Sim.DesignerAndDebugging.cs) and of the weather events (Simulation.cs).
        private OnSimTimeChange ii;

        private OnHoverText ij;

        private OnDesignClick ik;
        private OnDesignMove il;
        private OnDesignHover im;

        private OnFlankClick io;
        private OnViewDebug ip;
        private OnDespawn iq;
       private MagnifyCenterChanged ir;

       private DrawOccurred it;
      private CoworkerReminder iu;

         private OnUserRequestHelp iv;
        private OnCrossingAttentionRequired iw;

        /// <summary>
    /// For the scenarios where it is necessary to spawn a train, despawn it, spawn another (always in the same platform known to start at X time)
    /// You can listen for this delegate to automatically switch the SelectedPlatformAnnouncementSystem
    /// </summary>
        private PlatformAnnounceSystemSelected ix;

       private VisibilityChange ib;
       private SunTransitionChange ic;
       private TemperatureChange ie;
        #endregion
        // Multi Purpose Hover Text for all UI Objects
        private string hoverText;

        private Cursor genericCursorZoomIn;
        private Cursor genericCursorZoomOut;
        #endregion

        private ShowTimeTableViewer showTimeTableViewer;
        private TimetablePluginRestartRequested timetablePluginRestartRequested;
        private TilePanelDrawRequested jb;
        private TileWatchAdded jc;
        private OnWaitText jd;
        private double numProgBarUpdates;
        private double loadPosition;
        private double STABLED_TRAIN_LINK_MAX_DELAY;

        private RenviRen.Plugins.Log log;
        private UI.TileDrawing.PresetManager zoomPresetManager;
        private RenviRen.Simulation.Scenarios.SituationScenario scenario;
        private BloomManager blooms;
        private bool bloomsEnabled;
        private bool routeAidEnabled;

        private Dictionary<Track, string> TrackStationCache;

        private Dictionary<string, List<object>> OverriddenBoxObjects = new Dictionary<string, List<object>>();
        public Dictionary<string, RouteModeGroup> routeModeGroups;

        private Dictionary<string, DetailedPath> detailedPathsCached = new Dictionary<string, DetailedPath>();
        private Dictionary<string, Dictionary<string, List<string>>> protoPathsCached = new Dictionary<string, Dictionary<string, List<string>>>();
        internal Dictionary<int, DetailedPath> detailedPaths;
        private Reminders coworkerReminders;
        public RedCapManager redCaps;
        public List<MidfootbridgeSignal> FootBridgeSignals;
        internal Dictionary<Signal, MidfootbridgeSignal> mfbSignalIndex;
        public Dictionary<int, DispatcherScreenGenerator> dispatcherScreenGenerators;
        private Dictionary<int, DispatcherScreen> dispatcherScreens;
        private List<AutomaticBlock> automaticBlocks;

        private string AuxCrossingImage_Closed;
        private string AuxCrossingImage_Open;
        private string AuxCrossingImage_Transition_Opening;
        private string AuxCrossingImage_Transition_Closing;
        private string AuxCrossingImage_Error;
        private PedestrianManager Pedestrians;
        public List<SwitchResetButton> switchResetButtons;
        public List<PowerCycleManager> powerCycleManagers;

        public List<Spur> spurs;
        public List<SpawnStack> spawnStacks;

        public TimeTableMetaData timeTableMetaData;

        public TimetableExpertLevels TimetableExpertLevels;

        private GetUserAttention je;
        private PlatformItemListTemplateManager platformItemListTemplates;
        private List<RenviRen.Prespawning.Path> pathTemplates;

        private Dictionary<string, string> stationAbbrs;

        private Dictionary<string, string> areaUIIndex;

        //Event used to record panel changes for tutorials:
        private PanelViewLocationChange jf;
        private List<AIDispatcher> neighbours;
        internal List<DistantSignal> distantSignals;

        /// <summary>
        /// This is the default end-button size in pixels: 64 wide by 112 high.
        /// </summary>
        internal Size EndButtonSize= new Size(64, 112);

        #region Shared Lights
        private List<SharedLight> SharedLights;
        int CPZ_NormalRingCount;
        int CPZ_NervousRingCount;
        #endregion
        /// <summary>
        /// These are placeholder names used where no station or signal name is known.
        /// </summary>
        string unspecified = "unspecified";
        string unspecifiedSignal = "unspecifiedSignal";

        #region replay sound for debugging 
        private bool OrderInit;
        #endregion
        private int footBridgeCounter;
        private DateTime TimeToUpdatePaths;
        private DateTime AutoRouteTimeTarget;
        TutorialInfo simTutorialInformation;

        //All these are true when the shift key is held down
        #region Route Upgrades (Viabilty restrictions, Permissive start lines etc.)

        #region route properties
        //distinct to each panel

        //only used to send current properties of route.  not used to rebuild.
        private CurrentSwitchSelectionChanged jg;

        public SwitchSelection currentSwitchSelection;
        #endregion

        // prevents inappropriate closing for a via route always turn off
        private bool routeRevokeActivated;
        // prevents inappropriate closing for a non routeable train always turn off
        private bool routeReleaseActivated;

        private bool requestToCatlessTrack;

        private bool overlapRouteReleaseActivated;

        // For routes that forbid fully automatic close down.... always turn off
        private bool viaRouteActivated;

        // Set by pressing shift and clicking forward route
        private bool allowedToCatenaryLessTrack;

        internal bool tempMultiPlayerMode;

        /// <summary>
        /// These are temporary copies of the route-mode flags above, kept off by default. Each
        /// should be reset after use, in the same way as its matching flag.
        /// </summary>
        internal bool Temp_ViaRouteActivated = false;
        internal bool Temp_AllowedToCatenaryLessTrack = false;
        internal bool Temp_RouteReleaseActivated = false;
        internal bool Temp_RouteRevokeActivated = false;
        internal bool Temp_OverlapRouteReleaseActivated = false;
        internal bool Temp_RequestToCatlessTrack = false;
        #endregion


        private bool cycleLocationRequested;

        private Dictionary<string, string> stationTranslationNames;

#region retrieving mode group
        private RouteModeGroup currentActiveModeGroup;
#endregion



        private OnRequestNotepadData jh;

        #region lessons/loading
        //Since we made the decision to make the simulation and tilepanel run concurrantly allowing the construction to be faster, this store is nessisary for creating subsequent panels other than the pulic one
        public SimLoadSave TempLoadData;

       

       
        #endregion


    #region sub-panel, dispatcher constructor events
       /// <summary>
       /// These delegates are static, so they are shared by every Sim instance and survive across
       /// instances. Assigning one from one simulation changes it for all others.
       /// </summary>
       private static TilePanelDrawRequested tilePanelDrawRequested_static;

       private static TileWatchAdded tileWatchAdded_static;

      private static GetUserAttention getUserAttention_static;

    
       private static CurrentSwitchSelectionChanged currentSwitchSelectionChanged_static;

       private static OnRequestNotepadData onRequestNotepadData_static;
        #endregion
    }
}
