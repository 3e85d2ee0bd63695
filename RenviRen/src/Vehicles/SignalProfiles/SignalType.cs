/*
 * Seven signal kinds, where Unknown is zero and so the default.
 */
namespace RenviRen.Vehicles.SignalProfiles;

public enum SignalType
    { Unknown, BufferEnd, Stop, Main, Distant, Shunt, Repeater }
