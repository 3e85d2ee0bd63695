/*
 * Declares bridge callbacks and the BridgeEventState enum. The lock and logical-state callbacks
 * pass before and after values. Default is the first BridgeEventState member, so an unset field
 * holds it.
 */
namespace RenviRen.Infrastructure.Bridges
{
    public delegate void BridgeEventStateChange(BridgeEvent sender);
    public enum BridgeEventState
    {
        Default,
        InProgress,
        Complete,
        Cancelled,
        Deferred,
        RequestBegin,
        Waiting,
        Complain,
        CallComplete,
        Done
    }
    public delegate void OnBridgeLockChange(Bridge bridge, bool before, bool after);
    public delegate void OnBridgeLogicalStateChange(Bridge bridge, Bridge.LogicalState before, Bridge.LogicalState after);
    public delegate void OnBridgeScheduleUpdate();
    public delegate void OnBridgeTurnDown(Bridge bridge);
    public delegate void OnBridgeTurnNormal(Bridge bridge);
}
