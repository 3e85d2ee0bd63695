/*
 * Defines the enums and flat serializable state records through which the simulation's tracks,
 * switches, signals, distant signals and level crossings are copied to clients, with each record
 * naming its object in its Name field. The records hold only names, flags and enum values, and
 * MasterTransceiver forwards each one unchanged in the event for its kind.
 */
using System;
using Common.TileTypes;

namespace Common.Multiplayer.MPTypes
{
    /// <summary>
    /// Switch position as sent to clients (the engine's switch state by its byte value, so the
    /// values follow Switch.State).
    /// </summary>
    public enum State : byte
    {
        /// <summary>
        /// Members take the values 0 to 4 in declaration order, so adding or moving a member shifts
        /// the byte meaning of every member after it.
        /// </summary>
        Normal,
        Reverse,
        OutOfCorrespondence,
        GoingToNormal,
        GoingToReverse
    }

    /// <summary>
    /// Direction as sent to clients (the vehicles' direction by its byte value, so the values
    /// follow RenviRen.Vehicles.Direction).
    /// </summary>
    public enum Direction : byte
    {
        /// <summary>
        /// Left is 0 and Right is 1, and the order has to stay that way.
        /// </summary>
        Left,
        Right
    }

    /// <summary>
    /// What a client of the multiplayer server is.
    /// </summary>
    public enum ClientTypes
    {
        Signaller,
        GameEngine
    }

    /// <summary>
    /// Plain public fields with the default constructor let the sender fill a record field by field
    /// before it is serialized.
    /// </summary>
    [Serializable]
    public class MPTrack
    {
        public string Name;
        public bool AutoBlockDirectionLeft;
        public bool AutoBlockDirectionLocked;
        public bool AutoBlockDirectionNeutral;
        public bool AutoBlockDirectionRight;
        public bool Occupied;
        public bool RouteShouldBeShown;
        public bool ShowFreeAvailability;
        public bool ManualLock;
    }

    [Serializable]
    public class MPSwitch
    {
        public string Name;
        public string LinkedTrack;
        public bool BaseShouldBeLit;
        /// <summary>
        /// The commanded and real-life positions are separate fields, so a switch that is still
        /// moving can be sent with the two differing.
        /// </summary>
        public State CommandedState;
        public bool LinkedTrackOccupied;
        public bool LockedLightShouldBeLit;
        public bool ManualLocked;
        public bool NormalReverseShouldBeLit;
        public bool OrderToSetManually;
        public State SwitchStateRealLife;
    }

    [Serializable]
    public class MPSignal
    {
        public string Name;
        public bool AutoModeActivated;
        public bool AutoModeAttempted;
        public SignalClassification Classification;
        public bool CoverSignalLockShouldBeOn;
        public bool DistanceToNextMainSignalWithinLimits;
        public bool HasARouteLock;
        public bool hasNextMainSignal;
        public bool IsCoverSignal;
        public bool IsPermissiveAndShowsRealClearAspect;
        public bool IsProceed;
        public bool IsDisabled;
        public bool IsSignalA;
        public bool isTrainRouteAndProceed;
        public bool ManualLocked;
        public bool MPOverlapOk;
        public bool NextMainShowsRealClearAspect;
        public bool OverlapReleaseTimerRunning;
        public bool RouteLockShouldBeOn;
        public bool ShowsShuntAspect;
        public bool ShowsTrainAspect;
        public bool SubsidiaryActivated;
    }

    [Serializable]
    public class MPDistantSignal
    {
        public string Name;
        public bool DistanceToNextMainSignalDistanceWithinLimits;
        public bool HasNextMainSignal;
        public bool NextMainSignalAnySubsidiaryShown;
        public bool NextMainSignalIsProceed;
    }

    [Serializable]
    public class MPRRCrossing
    {
        public string Name;
        public bool CloseRequested;
        public bool DontCloseAutomatically;
        public bool GroupDefective;
        public bool GroupIsClosing;
        public bool GroupKeepClosed;
        public bool RouteLocked;
        public bool ShouldBeClosed;
        public bool CloseAndLockRequestByRoute;
        public bool TrainsHaveRequestedClosure;
    }
}
