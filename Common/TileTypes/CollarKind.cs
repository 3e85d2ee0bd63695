namespace Common.TileTypes
{
    /// <summary>
    /// The collar placed on a panel button. NONE and Off are other names of None, used by other
    /// parts of the code for "no collar".
    /// </summary>
    public enum CollarKind
    {
        None = 0,
        NONE = None,
        Off = None,
        Hook,
        Label,
        Acknowledge,
        Depart
    }
}
