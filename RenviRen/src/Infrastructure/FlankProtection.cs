
/*
 * A plain data record pairing a flank switch, held as text and as an object, with two positions
 * and a route-lock flag.
 */
namespace RenviRen.Infrastructure
{
	public class FlankProtection
	{
		public string FlankSwitchAsString;

		public Switch FlankSwitch;

		public Switch.State RequiredPosition;
		
		public Switch.State ThisPosition;

		public bool MustBeLockedForRoute;
	}
}
