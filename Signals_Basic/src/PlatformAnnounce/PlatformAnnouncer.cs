/*
 * Declares a callback type taking a PlatformScroller and an integer index.
 */
namespace Signals_Basic.PlatformAnnounce
{
    public delegate void OnScrollTick(PlatformScroller scroller, int index);
}
