using System;
using System.Collections.Generic;
using static RenviRen.UI.Buttons.StopThru;
using RenviRen.Pathing;
using RenviRen.Drivers;
using RenviRen.Infrastructure;
using RenviRen.MovementOrders.FreeShunting;
using RenviRen.Simulation;
using RenviRen.Infrastructure.Platforms;

namespace RenviRen.Vehicles
{
    /// <summary>
    /// Holds data about a train.
    /// </summary>
    [Serializable()]
    public partial class Consist
    {
        #region Constants

        /// <summary>
        /// Defines the constant of the minimum amount of time in seconds
        /// Staff are to be in the cab for before the driver goes off duty.
        /// </summary>
        private const double STAFF_CHANGE_MIN_TIME = 10.0; //In seconds

        /// <summary>
        /// Dwell in seconds before a stopped passenger train departs. Non-passenger trains use the
        /// longer delay below.
        /// </summary>
        private const double DEPARTUREDELAY_PASSENGERS = 10.0;
        /// <summary>
        /// A non-passenger train waits 15 seconds, 5 seconds longer than a passenger train.
        /// </summary>
        private const double DEPARTUREDELAY_NON_PASSENGERS = 15.0;
        /// <summary>
        /// Sight distance in metres. Unlike its neighbouring constants it is public, so it is a
        /// value other classes may read.
        /// </summary>
        public const double averageVisibility = 5000; //m

        /// <summary>
        /// Train code to be assigned to trains that do not
        /// have a train code/reporting number
        /// </summary>
        private const string EMPTY_TRAIN_CODE = "LM";

        /// <summary>
        /// The speed limit applied to propelled movements
        /// </summary>
        private const double PROPELLED_SPEED_LIMIT = 8.3333; // 30 km/h

        /// <summary>
        /// The speed limit applied to shunt locos and movements
        /// </summary>
        private const double SHUNT_SPEED_LIMIT = 8.3333;    // 30 km/h

        /// <summary>
        /// Defines the minimum station dwelling time at 100% efficiency
        /// </summary>
        private const int MINSTATIONDWELLINGTIMEAT100 = 120;

        /// <summary>
        /// Defines the maximum station dwelling time at 100% efficiency
        /// </summary>
        private const int MAXSTATIONDWELLINGTIMEAT100 = 480;

        /// <summary>
        /// Defines the distance threshold below which the `couple' notification will be sent
        /// </summary>
        private const double COUPLE_DISTANCE_THRESHOLD = 1.0;   //In metres

        /// <summary>
        /// Defines the physics model's buffer. Once within this area of the STOP limit,
        /// the driver can start to increase traction to avoid loosing all momentum
        /// and never reaching the limit
        /// </summary>
        private const double STOPBUFFER = 10.0;

        /// <summary>
        /// The limit after which the driver will enable the BDT
        /// </summary>
        private const double PRESTOPLIMIT = 11.111; // 40 kph

        /// <summary>
        /// The limit after which the driver will disable the BDT
        /// </summary>
        private const double PROPELLIMIT = 8.333333333333334; // 30 kph

        #endregion Constants

        #region Variables
        private Mode consistModeSetting;
        private bool iSeeATrainAheadBeforeFirstSignal;
        public Mode ConsistModeSetting { get => consistModeSetting; set => consistModeSetting = value; }
        public bool ISeeATrainAheadBeforeFirstSignal { get => iSeeATrainAheadBeforeFirstSignal; set => iSeeATrainAheadBeforeFirstSignal = value; }
        private bool isAtPlatformStop;
        private Dictionary<Platform, ConsistQueue> platformCache;
        private bool terminated;
        private DateTime spawnTime;
        /// <summary>
        /// Whole minutes. currentDelay below is a separate counter, and the two are not derived
        /// from each other.
        /// </summary>
        private int minutesDelayed;
        private Driver.Type driverType;
        public bool didRunInToPossession;
        public bool didRunAwayFromCatenary;
        public bool didRunInToEarthedCatenary;
        public bool isEngineeringTrain;
        public bool wasInOverspeedSituation;
        private bool mayProceedOutOfPossession;
        private bool isTrainMovement;
        private bool isBackingUp;
        private bool turnAroundWhenStopped;
        private bool isRequestedToStopASAP;
        private string headedTowards;
        private bool forceDriverToMoveToSignal;
        private bool wasStanding;
        private bool needsToExecuteDepartureProcedure;
        private bool waitingOnStack;
        private Signal stackWaitForSignal;       
        private DetailedPath detailedPath;
        private bool driverCommunication;
        /// <summary>
        /// routingPath is the full path. currentRoutingPath is a separate reference, so the two can
        /// point to different paths.
        /// </summary>
        private Prespawning.Path routingPath, currentRoutingPath;

        /// <summary>
        /// Public and mutable, so other classes may replace the profile directly without going
        /// through this class.
        /// </summary>
        public TrackProfile profile;


        private int unit;
        private Signal callingOnFromSignal;     
        private Spur.State spurState;
        private bool isStoppingAtStopLight;
        private bool hasStoppedAtStopLight;
        private RollingStockList vehicles;
        private Signal specialPullForwardTurnAroundSignal;
        /// <summary>
        /// Text used for display only. Simulation logic does not read it in this class.
        /// </summary>
        private string lastUILocation, extendedUIName;    //UI Stuff.
        private bool specialPullForwardTurnAround;
        /// <summary>
        /// Links this train to its movement orders. It must stay unchanged for the whole life of
        /// the train, or the link to its orders is lost.
        /// </summary>
        private string guid;                              //unique ID of the train, used to link the movement order. 
        private string trainInstructions;                 //The 'Z' train Instructions
        private MovementOrders.MovementOrderList currentOrders;   //The movement orders the consist is currently using           
        /// <summary>
        /// Swapped in for currentOrders only once the train is ready to change orders.
        /// </summary>
        private MovementOrders.MovementOrderList preparedOrders;  //Movement orders that the consist can change to when ready.
        private bool ordersLocked; //Order locking.
        /// <summary>
        /// Pairs with ordersLocked, so the two should be set and cleared together.
        /// </summary>
        private int currentGLockLength; //The other half of eh order locking.
        private List<MovementMarker> markers; //A list of known markers that effect this trains performance. Used for channel changes, etc.
        private Consist coupleTarget;
        private string train_type;
        private double maxTechAllowed;
        private string exitFullName;
        private PlatformItemList platformStops;
        private List<Package> stopTracks;
        private int currentDelay;
        private string currentDelayLocation;
        private Signal CurrentSignalPerceived;
        private Track CurrentSectionPerceived;
        private double CurrentDistancePerceived;
        private double currentSignalSpeed;
        /// <summary>
        /// Queues for the sections behind the train, under it and ahead of it.
        /// </summary>
        private ConsistQueue behind, on, ahead;
        /// <summary>
        /// There is no behind entry at network level, only the ahead and on queues.
        /// </summary>
        private NetworkQueue aheadNetwork, onNetwork;
        private DateTime timeOut;
        /// <summary>
        /// Three independent fault flags, so any combination of them can be set at the same time.
        /// </summary>
        private bool partialPowerLoss, fullPowerLoss, defectiveEmergencyBrake;
        private VehiclePhysics physics;
        private int length;
        private string id; //Train ID
        private double speed;
        private Interlocking.Route route;
        private Track spawnTrack;
        private Direction spawnDirection;
        private bool readyToDie;
        /// <summary>
        /// Kept exactly as named. It is only shown as a field here.
        /// </summary>
        private bool fac;
        private double _acceleration, interval, distance;
        private Mode mode;
        private DateTime expectedTime;
        private DateTime lastUpdate;
        /// <summary>
        /// internal, so code elsewhere in the assembly sets the owning simulation.
        /// </summary>
        internal Sim simulation;
        /// <summary>
        /// Public and written from outside as well, so it can change between updates made by this
        /// class.
        /// </summary>
        public Signal signalAhead; //Current signal the consist is approaching.

        //Corrected Values - This means that the signal is not 
        //comparing to itself and thinking it should egone.
        private string observedSignal;
        private string observedBlockSectionIncVisibility;
        private string observedSignalDistanceIncVisibility;
        private string observedConsist;
        private string observedMarker;
        private string observedBlockOccupation;
        /// <summary>
        /// Speeds in this class are in metres per second. For example, 8.3333 m/s equals 30 km/h.
        /// </summary>
        private double permitted;
        private double driverPermitted;
        private Direction direction;
        private bool WarnOnceSetRouteBeforeReady;
        /// <summary>
        /// Measured in metres, like the other distances in this class.
        /// </summary>
        private double distanceToNextSignal;
        private bool hasPassedSignal;
        private int nextSignalTargetSpeed;
        /// <summary>
        /// Holds a second copy of nextSignalTargetSpeed, so the earlier value can be restored or
        /// compared after the speed is updated.
        /// </summary>
        private int backValueOfnextSignalTargetSpeed;
        private int overNextSignalTargetSpeed;
        private bool myLastSignalWasAYellowSignal;
        private AlarmState currentAlarmState;
        private bool independentAlarmStop;
        private bool StackTrainHasReachedOfferPoint;
        private bool waitingToCallAboutBeingStopped;
        private DateTime timeToCallAboutBeingStopped;
        private DateTime timeAtWhichTrainStopped;
        private bool computedShuntRadioType;

        /// <summary>
        /// The five notification fields na to ne each hold a callback for one kind of event, as
        /// noted on each line.
        /// </summary>
        private ConsistStopStartChange na;         //Notification for Stop/start
        private OnOrdersChange nb;                 //Notification for Orders changing.
        private DriverChanged nc;                  //Notification for Driver changing.
        private ConsistPassedSignal nd;            //Notification for Consist Passing a signal
        private FreeShuntingComplete ne;            //Notification for Free Shunt order completed (or aborted)

        private bool emergencyBrakeTriggered;

        /// <summary>
        /// A GLock exit and a GLock entry are tracked by separate flags. Each flag has its own
        /// string below holding the ID it will apply, so clear the ID together with its flag.
        /// </summary>
        private bool ExecutingGLockExit;
        private bool ExecutingGLockEntry;
        private string ExecutingGLockExitNewID;
        private string ExecutingGLockEntryGLockID;

        /// <summary>
        /// Set together with forcedMoveDirection and forcedMoveDirectionOriginal. Reset all three
        /// as a group so that a stale direction is not applied to a later move.
        /// </summary>
        private bool forcedMoveToSuitablePlace; //Used to allow the driver to move forward so as the train is not facing a facing point it shouldn't with an order for the otherway direction in a crossover continuation - causes a hassle.
        private Direction forcedMoveDirection; //Direction used for forced move above
        private Direction forcedMoveDirectionOriginal; //The direction that the forced move direction should be applied for.
        private bool DoingCallOrder; //Used for specific scenario in orders update.
        /// <summary>
        /// Marks a turn-around made through a platform after the train has already passed the
        /// points that would allow it to reverse.
        /// </summary>
        private bool specialReverseTurnAround;//Used when given an order to turn around via
        //A platform where the train has crossed the points that would allow a reverse.

        //Indications / Signal Profiles
        private Consist.TargetOrderInfo.TargetOrderProblem virtualRouteProblem;

        /// <summary>
        /// internal rather than private, so other classes in the same assembly can read and change
        /// it.
        /// </summary>
        internal TargetOrderInfo targetOrderInfo;
        private SignalProfiles.SignalProfile currSigProfile;
        private List<string> woSignals;
        private List<Infrastructure.Crossings.RRCrossingGroup> woCrossings;
        private List<Infrastructure.Crossings.RRCrossingGroup> woCrossingsPrepared;
        /// <summary>
        /// Shared by every Consist because the predicate is static. It must not capture state from
        /// any one train.
        /// </summary>
        private static Predicate<Infrastructure.Track> nf;



        #region Authorisation Based Variables

        /// <summary>
        /// Static like nf, so these predicates are shared across all consists.
        /// </summary>
        private static Predicate<MovementMarker> ng;
        private static Predicate<MovementMarker> nh;

        #endregion Authorisation Based Variables

        #endregion Variables
    }
}
