/*
 * Five train visual states; a field left unset defaults to Normal, the zero value.
 */
using LocationsClass;

namespace TimeTablePlugin
{
	public enum TrainVisualType
	{
		Normal,
		Delayed,
		Standing,
		NotInArea,
		Spawning
	}

}
