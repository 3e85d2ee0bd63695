/*
 * Declares three callback types: parameterless, taking an int, and taking a string.
 */
namespace Signals_Basic.PlatformAnnounce.PunchCards
{
    public delegate void Refocus();
    public delegate void KeyPadPress(int button);
    public delegate void ButtonPressed(string button);
}
