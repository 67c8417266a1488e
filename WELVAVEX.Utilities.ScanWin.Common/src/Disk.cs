namespace WELVAVEX.Utilities.ScanWin.Common
{
    /// <summary>
    /// Size and Free are unsigned, so neither can hold a negative value.
    /// </summary>
    public class Disk
    {
        public string Device { get; set; }
        public string Serial { get; set; }
        public ulong Size { get; set; }
        public ulong Free { get; set; }
    }
}
