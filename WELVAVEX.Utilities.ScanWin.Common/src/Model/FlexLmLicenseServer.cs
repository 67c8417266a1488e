using System.Collections.Generic;
using System.Xml.Serialization;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public class FlexLmLicenseServer
    {
        public string Process { get; set; }

        public string VendorProcess { get; set; }

        public string LicenseFile { get; set; }

        public string LogFile { get; set; }

        public string Source { get; set; }

        public System.DateTime? Started { get; set; }

        public bool ShouldSerializeStarted()
        {
            return Started != null;
        }

        public List<FlexLmLicenseServerEntry> LicenseFileServerEntries { get; set; }

        public FlexLmLicenseServer()
        {
            LicenseFileServerEntries = new List<FlexLmLicenseServerEntry>();
        }
    }
}
