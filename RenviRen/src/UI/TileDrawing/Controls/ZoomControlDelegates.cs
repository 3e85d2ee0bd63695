/*
 * A parameterless handler, and one receiving the clicked ZoomPresetControl.
 */
namespace RenviRen.UI.TileDrawing.Controls;

public delegate void OnNumberEntryToggleMDI();
public delegate void OnPresetClick(ZoomPresetControl sender);
