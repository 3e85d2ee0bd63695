namespace Common.Helpers
{
    /// <summary>Numbers of shared texts in the language table.</summary>
    public static class GameText
    {
        public static class Number
        {
            /// <summary>"Time", shown when a conversation has taken too long.</summary>
            public const uint Time = 65;
        }
    }
}
