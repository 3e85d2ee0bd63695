
/*
 * Declares one parameterless, void-returning delegate type for callbacks.
 */
namespace Signals_Basic.update
{
    public delegate void UpdateSelectionChanged();
}
