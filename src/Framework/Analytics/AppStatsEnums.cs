namespace Framework.Analytics
{
    /// <summary>
    /// Whether a resource event gives the player currency (Source) or takes it (Sink).
    /// </summary>
    public enum AppStatsFlowType
    {
        Source,
        Sink
    }

    public enum AppStatsErrorSeverity
    {
        Debug,
        Info,
        Warning,
        Error,
        Critical
    }

    public enum AppStatsProgressionStatus
    {
        Start,
        Complete,
        Fail
    }
}
