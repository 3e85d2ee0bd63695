/*
 * Declares the infrastructure callbacks for tracks, switches, signals, blocks, platforms and spawn
 * stacks, plus the SwitchIrregularity record. Typed callbacks pass the object that changed, while
 * the (object sender, EventArgs e) ones follow the standard event shape. The internal delegates
 * can be used only inside this assembly.
 */
using System;

namespace RenviRen.Infrastructure
{
    public delegate void DirectionFlagChanged(AutomaticBlock sender);
    public delegate void DistantSignalChanged(DistantSignal sender);
    public delegate void GenericRedrawRequested(Track track);
    internal delegate void LinkedTrackRouteStatusChanged(Switch sw);
    public delegate void OfferedTrainChanged(AutomaticBlock sender);
    public delegate void OnCascadeChange(Track track, CascadeEventArgs args);
    public delegate void OnDirectionalTrackOccupyAnnounce(Track track);
    public delegate void OnFirstTrackOccupy(Signal signal);
    public delegate void OnMidfootbridgeSignalChange(MidfootbridgeSignal sender);
    /// <summary>
    /// Unlike OnFirstTrackOccupy, this one also passes the Sim and the Track concerned.
    /// </summary>
    public delegate void OnNonFirstTrackOccupy(RenviRen.Simulation.Sim simulation, Signal signal, Track track);
    public delegate void OnPlatformCurrentIndexChange(Track track);
    public delegate void OnPlatformTargetIndexChange(Track track);
    public delegate void OnPlatformTargetTrainTypeChange(Track track);
    public delegate void OnPlatformTimeChange(Track track);
    public delegate void OnPlatformTrainTypeChange(Track track);
    public delegate void OnRouteStatusChange(Track track);
    public delegate void OnTrackDeRoute(object sender, EventArgs e);
    public delegate void OnTrackDeoccupy(object sender, EventArgs e);
    public delegate void OnTrackDirChange(Track track);
    public delegate void OnTrackOccupationChange(Track track);
    public delegate void OnTrackOccupy(object sender, EventArgs e);
    public delegate void OnTrackRoute(object sender, EventArgs e);
    public delegate void OnTrainDescriptorChange(Track track);
    public delegate void RealDescriptorChange(Track sender);
    public delegate void SharedLightOccupationChange(SharedLight sender, Track track);
    public delegate void StackTrackReleased(SpawnStack stack, Track track);
    public delegate void StackTrackReserved(SpawnStack stack, Track track);
    internal delegate void SwitchDelay(Switch.State state, bool Suppress);
    public delegate void SwitchDeoccupied(object sender, EventArgs e);
    public delegate void SwitchDeroute(object sender, EventArgs e);
    /// <summary>
    /// This is a value type, so assigning or passing it copies all four fields. For sw, only the
    /// reference is copied, not the switch itself.
    /// </summary>
    public struct SwitchIrregularity
    {
        public Switch sw;
        public Switch.State correctPosition;
        /// <summary>
        /// startTime and endTime are DateTime.MinValue when the struct is default-initialised.
        /// </summary>
        public DateTime startTime;
        public DateTime endTime;
    }
    public delegate void SwitchLinkedTrackCascadeChange(Switch sender);
    /// <summary>
    /// Takes only a sender, with no event arguments.
    /// </summary>
    public delegate void SwitchLinkedTrackOccChange(object sender);
    public delegate void SwitchLockChange(object sender, EventArgs e);
    /// <summary>
    /// The route decrement and increment callbacks also take only the sender.
    /// </summary>
    public delegate void SwitchRouteDecr(object sender);
    public delegate void SwitchRouteIncr(object sender);
    internal delegate void SwitchRouteStatusChanged(Switch sw);
    internal delegate void SwitchShowPositionChanged(Switch sw);
    /// <summary>
    /// This callback and the next share SwitchStateChangeArgs, so one handler method can serve
    /// both.
    /// </summary>
    public delegate void SwitchStateChange(object sender, SwitchStateChangeArgs e);
    public delegate void SwitchStateRealLifeChange(object sender, SwitchStateChangeArgs e);
    public delegate void SwitchUnlock(object sender, EventArgs e);
}
