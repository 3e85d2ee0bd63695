
/*
 * Two handler types, each receiving the ZoomPreset that raised them.
 */
namespace RenviRen.UI.TileDrawing.Zoom;

public delegate void PresetActivated(ZoomPreset sender);
public delegate void PresetDeactivated(ZoomPreset sender);
