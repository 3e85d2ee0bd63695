/*
 * Handlers receiving either one Tile, or a TileGrid with a float scale.
 */
namespace RenviRen.UI.TileDrawing;

public delegate void TileGridUpdate(Tile tile);
public delegate void TileGridScaleChanged(TileGrid sender, float Scale);
