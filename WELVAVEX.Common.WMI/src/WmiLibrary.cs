namespace WELVAVEX.Common.WMI
{
    /// <summary>
    /// Enum WmiLibrary.
    /// </summary>
    public enum WmiLibrary
    {
        /// <summary>
        /// The infrastructure
        /// </summary>
        Infrastructure,
        /// <summary>
        /// The instrumentation
        /// </summary>
        Instrumentation,
        /// <summary>
        /// The automatic
        /// </summary>
        Auto
    }
}
