/*
 * Handlers receiving the originating TileWatch with either a change kind or mouse arguments.
 */
namespace RenviRen.UI.TileDrawing.Controls;

public delegate void OnTileWatchChangeRequested(TileWatch sender, TileWatchChange change);
public delegate void OnMouseInteraction(TileWatch sender, TileWatchMouseEventArgs interaction);
