/*
 * Kinds of change passed with a TileWatch in OnTileWatchChangeRequested.
 */
namespace RenviRen.UI.TileDrawing.Controls;

public enum TileWatchChange
{
	MoveUp,
	MoveDown,
	Delete,
	SetSameSize,
	ToggleMDI,
	ToggleOnTop
}
