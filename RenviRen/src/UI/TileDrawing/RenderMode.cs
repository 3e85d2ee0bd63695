namespace RenviRen.UI.TileDrawing;

/// <summary>
/// Lite is the low-colour alternative to the standard display.
/// </summary>
public enum RenderMode
{
    /// <summary>
    /// Standard computer display
    /// </summary>
    Standard,

    /// <summary>
    /// Low color display with monochrome style fill options
    /// </summary>
    Lite
}
