using System;
using System.Collections.Generic;
using WELVAVEX.Utilities.ScanWin.Common.Model.Enums;

namespace WELVAVEX.Utilities.ScanWin.Common
{
    public class FlexLmLicenseServerEntry
    {
        public string Value { get; set; }
        public LicenseValueType ValueType { get; set; }
    }
    public class FlexLmLicenseServer
    {
        public string Process { get; set; }
        public string VendorProcess { get; set; }
        public string LicenseFile { get; set; }
        public string LogFile { get; set; }
        public string Source { get; set; }
        /// <summary>
        /// Started is not nullable, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime Started { get; set; }
        public List<FlexLmLicenseServerEntry> LicenseFileServerEntries { get; set; }
        /// <summary>
        /// The entry list is created here, so it is empty rather than null until entries are added.
        /// </summary>
        public FlexLmLicenseServer()
        {
            LicenseFileServerEntries = new List<FlexLmLicenseServerEntry>();
        }
    }
}
