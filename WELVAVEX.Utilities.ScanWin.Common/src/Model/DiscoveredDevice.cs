using WELVAVEX.Common.Utilities.Helpers;
using System;
using System.Net;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public class DiscoveredDevice
    {
        public string Name { get; set; }

        public IPAddress IpAddress { get; set; }

        public DiscoverySourceType DiscoverySource { get; set; }

        public bool? IsEnabled { get; set; }

        public DateTime? LastLogonDate { get; set; }

        public string Description { get; set; }

        public string OperatingSystem { get; set; }

        public string OperatingSystemVersion { get; set; }

        public string OperatingSystemServicePack { get; set; }

        public string DistinguishedName { get; set; }

        public string DnsDomain { get; set; }

        public string Location { get; set; }

        public DateTime? CreatedDate { get; set; }

        public bool ExcludeDevice { get; set; }

        public bool AreEqual(DiscoveredDevice otherDevice)
        {
            // Devices match if at least the name matches (case-insensitive) or the IP Address
            if (!string.IsNullOrEmpty(this.Name) &&
                this.Name.Equals(otherDevice.Name, StringComparison.InvariantCultureIgnoreCase) &&
                this.IpAddress != null && this.IpAddress.Equals(otherDevice.IpAddress))
                return true;
            else if (!string.IsNullOrEmpty(this.Name) && this.Name.Equals(otherDevice.Name, StringComparison.InvariantCultureIgnoreCase))
                return true;
            else if (this.IpAddress != null && this.IpAddress.Equals(otherDevice.IpAddress) && !IpHelper.IsLocal(this.IpAddress.ToString()))
                return true;
            else
                return false;
        }
    }

}
