/*
 * Mutable value pairing a double distance with an untyped object reference.
 */
using System;
using static System.Math;

namespace RenviRen.Vehicles;

public struct DriverSees
{
	public double distance;
	public Object obj;
}
