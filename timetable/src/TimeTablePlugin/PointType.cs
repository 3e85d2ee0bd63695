/*
 * Six point kinds; a field left unset defaults to Normal, the zero value.
 */
namespace TimeTablePlugin
{
	public enum PointType
	{
		Normal,
		Conflict,
		Occupied,
		NoFreeTrackAvailable,
		StartsHere,
		EndsHere
	}
	
}
