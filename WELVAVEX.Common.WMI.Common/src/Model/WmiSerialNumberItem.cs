namespace WELVAVEX.Common.WMI.Common.Model
{
    /// <summary>
    /// A serial number read from the registry by a registry package
    /// </summary>
    public class WmiSerialNumberItem
    {
        public string Publisher { get; set; }
        public string Description { get; set; }
        public string Product { get; set; }
        public string Version { get; set; }
        public string Serial { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Name of the PackageProcess completing the serial number, e.g. PITLookup; null for none
        /// </summary>
        public string Process { get; set; }
    }
}
