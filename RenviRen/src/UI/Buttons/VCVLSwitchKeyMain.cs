
/*
 * Declares four delegate types for VCVLSwitchKey events; each passes only the key that raised it.
 */
namespace RenviRen.UI.Buttons;

#region Delegates
public delegate void VCVLSwitchKeyReverse(VCVLSwitchKey sender);
public delegate void VCVLSwitchKeyNormal(VCVLSwitchKey sender);
public delegate void VCVLSwitchKeyNeutral(VCVLSwitchKey sender);
public delegate void VCVLSwitchKeyDangerChange(VCVLSwitchKey sender);
#endregion
