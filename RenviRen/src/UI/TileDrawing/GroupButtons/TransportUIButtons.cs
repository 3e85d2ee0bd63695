/*
 * Handler type receiving a single Track from the infrastructure namespace.
 */
using RenviRen.Infrastructure;
using RenviRen.Vehicles;

namespace RenviRen.UI.TileDrawing.GroupButtons;

public delegate void TransportUI_Train_ID(Track track);
