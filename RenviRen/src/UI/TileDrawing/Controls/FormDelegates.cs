/*
 * Handler types passing either the requesting Form or the raw key-down event arguments.
 */
using System.Windows.Forms;

namespace RenviRen.UI.TileDrawing.Controls;

public delegate void ToggleMDIRequested(Form sender);
public delegate void TileWatchFormKeyDown(KeyEventArgs e);
