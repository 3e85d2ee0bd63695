/*
 * Defines a handler taking a StopThru button with a StopThruList, and a None, Stop or Thru value
 * enum.
 */
using RenviRen.Infrastructure;
using RenviRen.UI.HengeloComm;

namespace RenviRen.UI.Buttons;

public delegate void StopThruMultiplePressed(StopThru button, StopThruList list);

public enum StopThruValue
{ None, Stop, Thru }
