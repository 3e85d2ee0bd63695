/*
 * The kinds of button a panel tile can carry; none of the members has an explicit value, so each
 * is numbered by its position from zero, starting with TrackMarker.
 */
namespace Common.TileTypes
{
    /// <summary>What a button of a panel tile stands for.</summary>
    public enum TileButtonType
    {
        TrackMarker,
        BlockTrackMarker,
        Station,
        SwitchButton,
        MainSignalButton,
        ShuntSignalButton,
        CoverSignalButton,
        MainEndButton,
        ShuntEndButton,
        MainExit,
        MainExitRev,
        MainExitSignal,
        MainExitRevSignal,
        DirectionSelector,
        TrainDescriptor,
        RRCrossingMain,
        RRCrossingAux,
        OverlapReleaseButton
    }
}
