using System.Collections.Generic;

namespace WELVAVEX.Utilities.ScanWin.DeviceDiscovery
{
    public interface IDeviceDiscovery
    {
        List<string> Computers { get; }

        bool DiscoverDevices();
    }
}
