namespace WELVAVEX.Utilities.ScanWin.Common
{
    /// <summary>
    /// This holds plain values only, and all four strings stay null until assigned.
    /// </summary>
    public class RegistryKey
    {
        public string Publisher { get; set; }
        public string Package { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
