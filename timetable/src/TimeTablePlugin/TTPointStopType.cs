/*
 * Eight stop kinds; a field left unset defaults to NormalStop, the zero value.
 */
namespace TimeTablePlugin
{
	public enum TTPointStopType
	{
		NormalStop,
		ShortStop,
		LongStopArrival,
		RunThrough,
		LongStopDeparture,
		StartsHere,
		EndsHere,
		ExecutesMovementOrders
	}	
}
