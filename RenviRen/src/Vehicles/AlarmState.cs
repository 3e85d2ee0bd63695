/*
 * Four alarm states; Normal is zero and so the default.
 */
namespace RenviRen.Vehicles;

public enum AlarmState
{
	Normal,
	AlarmReceived,
	AlarmToStop,
	CanProceedAfterAlarm
}
