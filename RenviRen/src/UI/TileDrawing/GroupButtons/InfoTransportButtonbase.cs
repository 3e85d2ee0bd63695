/*
 * Handlers for text updates carrying the new string, and parameterless view changes.
 */
using RenviRen.Vehicles;

namespace RenviRen.UI.TileDrawing.GroupButtons;

public delegate void InfoTextChanged(string text);
public delegate void ViewChanged();
