/*
 * Eighteen consist operating modes, one per value; Motoring is zero and so the default.
 */
namespace RenviRen.Vehicles;

public enum Mode
{
	Motoring,
	Coasting,
	PowerlessCoasting,
	NoPower,
	Defect,
	BrokenPower,
	ReleasingBrakes,
	WaitingAtPlatform,
	Braking,
	EmergencyBraking,
	StoppedAfterEmergency,
	AtTelephone,
	SwitchingCab,
	BrakeTesting,
	ChangingDirection,
	Uncoupling,
	Departing,
	Stopped
}
