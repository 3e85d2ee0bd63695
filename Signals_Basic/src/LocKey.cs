namespace Signals_Basic
{
    /// <summary>
    /// Numbers of the texts in the language table (Resources.language) that the code names.
    /// </summary>
    internal static class LocKey
    {
        public const int msgnoSim_LoadSimFirst = 60;
        public const int msgTitleInfo_JustALittleHeadsUp = 62;
        public const int header_SimSavingError = 2018;
        public const int header_UnableToSaveSim = 2019;
    }
}
