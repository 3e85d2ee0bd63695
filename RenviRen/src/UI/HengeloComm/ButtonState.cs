/*
 * Three mutually exclusive button display states, not declared as flags.
 */
namespace RenviRen.UI.HengeloComm;

public enum ButtonState
{ Normal, Pressed, Lit }
