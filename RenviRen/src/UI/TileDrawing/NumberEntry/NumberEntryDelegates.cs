/*
 * Handler type receiving the System.Drawing Point where context was requested.
 */
using System.Drawing;

namespace RenviRen.UI.TileDrawing.NumberEntry;

public delegate void ContextRequested(Point p);
