namespace RenviRen.Vehicles;

/// <summary>
/// Each value gives the reason a consist is not moving; None means it is not waiting.
/// </summary>
public enum WaitState
{
	None,		
	Signal,				// Fixed Signal Stopped
	NoPower,			// Out of Power
	NoTraction,			// No Traction
	CanNotMoveAtPlatform,	// Can not mean are attempted to start moving at a platform when this is not allowed (due to no approved moce, or possible danger
	AnotherTrainInTheWay,	// Another Consist is too close 
	AboutToDepart,		// Driver prepares to move off from platform/stop (including other conditions)
	Incident,			// Consist has been involved an accident or incident
	/// <summary>
	/// A consist with a brake defect never moves, so this wait state is never left.
	/// </summary>
	BrakeDefect,		// Consist with Brake defect will never move
	ReleasingBrakes,	// Consist still in process of starting up
	BrakeTest,		// Consist is going through a brake test
	WrongDirection,		// Consist is waiting to move in the correct direction
	/// <summary>
	/// This wait ends by itself once the crossing has no trains on it.
	/// </summary>
	CrashedOnRRCrossing,// Consist is waiting until there are no trains on the crossing (will proceed afterwards)
	LongPlatformStop,	// Consist is waiting for platform to check of all is well
	/// <summary>
	/// Holds the consist until its scheduled departure time.
	/// </summary>
	WaitingOnDepartureTime,
	/// <summary>
	/// Covers driver tasks such as changing cab or walking.
	/// </summary>
	JustBusy // Driver busy doing some 'driverish' things like changing cab or walking
}
