using WELVAVEX.Common.Utilities.Helpers;
using System.Collections.Concurrent;
using System.Linq;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public class DiscoveredDevicesModel
    {
        private static DiscoveredDevicesModel _DiscoveredDevicesModel;

        public static DiscoveredDevicesModel Instance
        {
            get
            {
                if (_DiscoveredDevicesModel == null)
                {
                    _DiscoveredDevicesModel = new DiscoveredDevicesModel();
                }
                return _DiscoveredDevicesModel;
            }
        }

        public ConcurrentBag<DiscoveredDevice> DiscoveredDevices { get; set; }


        private DiscoveredDevicesModel()
        {
            DiscoveredDevices = new ConcurrentBag<DiscoveredDevice>();
        }

        public void Add(DiscoveredDevice discoveredDevice)
        {
            if (discoveredDevice.IpAddress == null)
            {
                discoveredDevice.IpAddress = IpHelper.ResolveHostToIpAddress(discoveredDevice.Name);
            }

            var matchingDevice = this.GetDevice(discoveredDevice);

            if (matchingDevice == null)
            {
                this.DiscoveredDevices.Add(discoveredDevice);
            }
            else // Merge with existing device
            {
                if (discoveredDevice.DiscoverySource == DiscoverySourceType.ActiveDirectory)
                {
                    matchingDevice.DiscoverySource = discoveredDevice.DiscoverySource;
                    matchingDevice.Name = discoveredDevice.Name;
                    matchingDevice.IpAddress = discoveredDevice.IpAddress;
                    matchingDevice.IsEnabled = discoveredDevice.IsEnabled;
                    matchingDevice.LastLogonDate = discoveredDevice.LastLogonDate;
                    matchingDevice.OperatingSystem = discoveredDevice.OperatingSystem;
                    matchingDevice.OperatingSystemServicePack = discoveredDevice.OperatingSystemServicePack;
                    matchingDevice.OperatingSystemVersion = discoveredDevice.OperatingSystemVersion;
                    matchingDevice.CreatedDate = discoveredDevice.CreatedDate;
                    matchingDevice.DistinguishedName = discoveredDevice.DistinguishedName;
                    matchingDevice.Description = discoveredDevice.Description;
                    matchingDevice.DnsDomain = discoveredDevice.DnsDomain;
                    matchingDevice.Location = discoveredDevice.Location;
                }
                else if (matchingDevice.DiscoverySource == DiscoverySourceType.ActiveDirectory)
                {
                    matchingDevice.IpAddress = discoveredDevice.IpAddress;
                }
                else
                {
                    matchingDevice.DiscoverySource = discoveredDevice.DiscoverySource;
                    matchingDevice.Name = discoveredDevice.Name;
                    matchingDevice.IpAddress = discoveredDevice.IpAddress;
                }

                // Excluded list supercedes all
                matchingDevice.ExcludeDevice = (matchingDevice.ExcludeDevice || discoveredDevice.ExcludeDevice);
            }
        }

        public DiscoveredDevice GetDevice(string name)
        {
            return this.DiscoveredDevices.FirstOrDefault(device => device.Name.Equals(name, System.StringComparison.InvariantCultureIgnoreCase));
        }


        public DiscoveredDevice GetDevice(DiscoveredDevice discoveredDevice)
        {
            return this.DiscoveredDevices.FirstOrDefault(device => device.AreEqual(discoveredDevice));
        }

        public int GetDiscoveredDeviceCount(DiscoverySourceType discoverySource = DiscoverySourceType.Unknown)
        {
            if (discoverySource == DiscoverySourceType.Unknown)
                return this.DiscoveredDevices.Count;

            return this.DiscoveredDevices.Where(device => device.DiscoverySource == discoverySource).Count();
        }
    }
}
