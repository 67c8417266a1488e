namespace WELVAVEX.Common.Logger.Enums
{
    /// <summary>
    /// How important a message is, least first
    /// </summary>
    public enum MessageLevel
    {
        UltraVerboseLogging,
        Verbose,
        Debug,
        Info,
        Warning,
        Error,
    }
}
