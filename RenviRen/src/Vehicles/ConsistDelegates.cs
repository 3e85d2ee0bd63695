/*
 * Handler types for consist events, most receiving the affected Consist. The three internal ones
 * carry a Consist with its coupling, uncoupling or free-shunting order, and are visible only
 * inside this assembly.
 */
using RenviRen.MovementOrders;
using RenviRen.MovementOrders.FreeShunting;

namespace RenviRen.Vehicles;

public delegate void UICoupleUncouple();

public delegate void DriverChanged(Consist train);

public delegate void ConsistStopStartChange(Consist train);

public delegate void ConsistPassedSignal(Consist train, Signal signal);

public delegate void FreeShuntingComplete(Consist consist);

internal delegate void DoCouple(Consist consist, Consist CoupleTarget, CoupleOrder order);

internal delegate void DoUnCouple(Consist consist, UncoupleOrder order);

internal delegate void DoFreeShunt(Consist consist, FreeShuntOrder order);
