namespace Common.TileTypes
{
    /// <summary>What a signal on the panel is, for the drawing of its tile and for route setting.</summary>
    public enum SignalClassification
    {
        Train,
        Automatic,
        TrainShunt,
        Shunt,
        ShuntOnly,
        ShuntToMain,
        ShuntSignalTrainLegal,
        Permissive,
        PermanentProceed,
        Repeater,
        CoverSignal,
        GatedSignal,
        GroupExitSignal,
        Combo,
        MainSignal,
        HauptSignal,
        Vorsignal,
        VorsichtsSignal,
        Zwischensignal,
        AktivierbarAusserbetriebGSM
    }
}
