using System.Collections.Generic;

namespace WELVAVEX.Common.WMI.Common.Objects
{
    /// <summary>
    /// The registry keys found for one package of one publisher
    /// </summary>
    public class RegPackageWmiRegResultItem
    {
        public string Publisher { get; set; }
        public string Package { get; set; }
        /// <summary>
        /// How to complete a serial number found by this package, e.g. PITLookup
        /// </summary>
        public Enums.PackageProcess Process { get; set; }
        /// <summary>
        /// One result per key looked for
        /// </summary>
        public List<WmiRegResults> WmiRegResultItems { get; set; }
        public RegPackageWmiRegResultItem()
        {
            Process = Enums.PackageProcess.None;
            WmiRegResultItems = new List<WmiRegResults>();
        }
    }
}
