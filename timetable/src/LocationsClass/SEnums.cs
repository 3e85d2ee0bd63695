/*
 * Enums for stations, block sides, block direction and platform sides; only PlatformSide pins its
 * values explicitly, zero through three.
 */
namespace LocationsClass
{
	public enum StationType
	{
		Virtual,
		Small,
		Medium,
		Full
	}
	
	public enum SideOfBlock
	{
		LeftOfLocation,
		RightOfLocation
	}

	public enum BlockNormalDirection
	{
		Left,
		Right
	}
	
	public enum PlatformSide
	{
		None = 0,
		Top = 1,
		Bottom = 2,
		DeadEnd = 3
	}
}
