namespace WELVAVEX.Common.WMI.Common
{
    /// <summary>
    /// An event logged while working with a computer over WMI
    /// </summary>
    public class WmiLogItem
    {
        public Enums.WmiLogLevel Level { get; set; }
        public string Source { get; set; }
        public string Message { get; set; }
        public WmiLogItem(Enums.WmiLogLevel level,
            string source,
            string message)
        {
            Level = level;
            Source = source;
            Message = message;
        }
    }
}
