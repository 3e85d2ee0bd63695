
/*
 * Declares interlocking callbacks for routes and dispatch, the RouteErrors code set, and the
 * UIReportType used to classify route messages.
 */
namespace RenviRen.Interlocking
{
    public delegate void OnNeighbourDispatchUpdate(AIDispatcher sender);
    public delegate void RouteCalled(Route route);

    /// <summary>
    /// Every member is RouteDefault plus an offset, so RouteSet is 20010 and PartOfRouteInUse is
    /// 20023. C# accepts duplicate explicit values, so a new member must take an unused offset.
    /// </summary>
    public enum RouteErrors
    {
        RouteDefault = 20000,
        RouteNotFound = RouteDefault + 1,
        RouteCannotThrowSwitchInRoute = RouteDefault + 2,
        RouteCannotThrowFlank = RouteDefault + 3,
        RouteOppositeRouteSet = RouteDefault + 4,
        RouteBlockDirectionIsWrong = RouteDefault + 5,
        RouteOppositeSignalIsProceed = RouteDefault + 6,
        RouteNoSuperRouteFound = RouteDefault + 7,
        RouteTrackInSuperRouteOccupied = RouteDefault + 8,
        RouteDangerLabelFoundInSuperRoute = RouteDefault + 9,
        /// <summary>
        /// This member shares its name with the RouteSet delegate in the same namespace, but it
        /// lives inside the enum and is written RouteErrors.RouteSet.
        /// </summary>
        RouteSet = RouteDefault + 10,
        RouteNotFleetable = RouteDefault + 11,
        RouteMustBeROSToWrongLine = RouteDefault + 12,
        RouteMustBeROS = RouteDefault + 13,
        RouteCanBeOnlyNormalInSuperRoute = RouteDefault + 14,
        RouteCooperationProblem = RouteDefault + 15,
        RouteStopThroughProblem = RouteDefault + 16,
        RouteSwitchLockProblem = RouteDefault + 17,
        RouteBridgeLockProblem = RouteDefault + 18,
        RouteOverlapRouteIsBlocked = RouteDefault + 19,
        RouteStartSignalManuallyLocked = RouteDefault + 20,
        RouteLeadsToCatlessTrack = RouteDefault + 21,
        StartSignalIsAlreadyUsed = RouteDefault + 22,
        PartOfRouteInUse = RouteDefault + 23
    }
    public delegate void RouteMessage(string message, RenviRen.Interlocking.UIReportType type);
    public delegate void RouteModeGroupModeChange(RouteModeGroup sender);
    public delegate void RouteRevoked(Route route);
    public delegate void RouteSet(Route route);
    /// <summary>
    /// None is the first member, so it is the value of an unset report type.
    /// </summary>
    public enum UIReportType
    {
        None,
        RouteOK,
        RouteError
    }
}
