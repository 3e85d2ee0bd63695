
/*
 * Declares crossing callbacks. Each one passes only the box or group concerned, so a handler reads
 * the changed state, mode, lock or occupation from that object.
 */
namespace RenviRen.Infrastructure.Crossings
{
    public delegate void RRCrossingBoxStateChange(RRCrossingBox box);
    public delegate void RRCrossingGroupDefective(RRCrossingGroup crossingGroup);
    public delegate void RRCrossingGroupLockChange(RRCrossingGroup crossingGroup);
    public delegate void RRCrossingGroupModeChange(RRCrossingGroup crossingGroup);
    public delegate void RRCrossingGroupOccupationChange(RRCrossingGroup crossingGroup);
    public delegate void RRCrossingGroupRepaired(RRCrossingGroup crossingGroup);
}
