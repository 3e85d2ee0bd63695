namespace Common.TileTypes
{
    /// <summary>The part of a switch that a tile's track extends.</summary>
    public enum SwitchParts
    {
        Base,
        Normal,
        Reverse
    }
}
