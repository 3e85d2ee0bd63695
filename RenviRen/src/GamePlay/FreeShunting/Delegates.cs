/*
 * Declares callbacks for free-shunting regions, GLock and Sequence, plus the SequenceType enum.
 * The GLock change callbacks pass both the before and the after value. The region state callback
 * passes the earlier lock flag and the previous LogicalState, leaving the current values on the
 * region object.
 */
namespace RenviRen.GamePlay.FreeShunting
{
    public delegate void OnFreeShuntRegionStateChange(FreeShuntingRegion region, bool wasLocked, FreeShuntingRegion.LogicalState previous);
    public delegate void OnFreeShuntRegionUnlock(FreeShuntingRegion region);
    public delegate void OnGLockLockChange(GLock glock, bool before, bool after);
    public delegate void OnGLockLogicalStateChange(GLock glock, GLock.LogicalState before, GLock.LogicalState after);
    public delegate void OnGLockTurnDown(GLock glock);
    public delegate void OnGLockTurnNormal(GLock glock);
    internal delegate void LightChange(InternalLock sender);
    public delegate void SequenceComplete(Sequence sequence);
    public enum SequenceType
    {
        SpotCars,
        StableCars
    }
}
