/*
 * Two-state enum; Closed is zero and so the default value.
 */
namespace RenviRen.UI.TileDrawing.Controls;

public enum MagnetPanelState
{ Closed, Open }
