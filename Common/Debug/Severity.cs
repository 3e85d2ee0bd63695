namespace Common.Debug
{
    /// <summary>
    /// How important a console message is. The upper- and mixed-case names come from two
    /// generations of callers and mean the same level.
    /// </summary>
    public enum Severity
    {
        Detail,
        DEBUG,
        Debug = DEBUG,
        STAT,
        AllIsWell,
        INFO,
        Info = INFO,
        Notification,
        Issue,
        WARNING,
        Warning = WARNING,
        ALERT,
        SEVERE,
        Critical
    }
}
