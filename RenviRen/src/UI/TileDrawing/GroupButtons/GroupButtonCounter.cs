/*
 * Handler type that receives the GroupCounter raising the notification.
 */
using System.Windows.Forms;

namespace RenviRen.UI.TileDrawing.GroupButtons;

public delegate void GroupCounterChanged(GroupCounter sender);
