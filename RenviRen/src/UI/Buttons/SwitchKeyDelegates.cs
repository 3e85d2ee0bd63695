/*
 * Declares five delegate types, each taking only the originating SwitchKey, and the three-valued
 * SwitchKeyState enum.
 */
namespace RenviRen.UI.Buttons;

public delegate void SwitchKeyNeutral(SwitchKey sender);
public delegate void SwitchKeyReverse(SwitchKey sender);
public delegate void SwitchKeyNormal(SwitchKey sender);
public delegate void SwitchKeyDangerApply(SwitchKey sender);
public delegate void SwitchKeyDangerRemove(SwitchKey sender);
public enum SwitchKeyState
{ Normal, Neutral, Reverse }
