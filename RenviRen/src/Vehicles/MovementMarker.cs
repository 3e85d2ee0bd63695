/*
 * Value recording a Track plus a double distance along it, with reason, platform and order.
 */
using RenviRen.Infrastructure;
using RenviRen.Infrastructure.Platforms;
using RenviRen.MovementOrders;

namespace RenviRen.Vehicles;

public struct MovementMarker		// 1D
{
	public Track track;
	public double distance;
	public MovementMarkerReason reason;
	public Platform platform;
	public TurnaroundOrder order;
}
