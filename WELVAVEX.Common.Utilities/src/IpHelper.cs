using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace WELVAVEX.Common.Utilities.Helpers
{
    public static class IpHelper
    {
        #region Local
        /// <summary>
        /// Whether the host or IP address is this computer (a loopback address or one of its own addresses)
        /// </summary>
        public static bool IsLocal(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                return false;
            }

            try
            {
                if (host == "."
                    || host.Equals("localhost", StringComparison.InvariantCultureIgnoreCase)
                    || host.Equals(Dns.GetHostName(), StringComparison.InvariantCultureIgnoreCase)
                    || host.Equals(Environment.MachineName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

                var hostAddresses = IPAddress.TryParse(host, out var address)
                    ? new[] { address }
                    : Dns.GetHostAddresses(host);

                // this computer's own addresses, from its network interfaces
                var localAddresses = NetworkInterface.GetAllNetworkInterfaces()
                    .SelectMany(x => x.GetIPProperties().UnicastAddresses)
                    .Select(x => x.Address)
                    .ToList();

                return hostAddresses.Any(x => IPAddress.IsLoopback(x) || localAddresses.Contains(x));
            }
            catch (Exception)
            {
                // unknown host or no name server
                return false;
            }
        }
        #endregion

        #region Resolve
        /// <summary>
        /// IP address of a host name (an IPv4 address when it has one), or null when it can't be resolved
        /// </summary>
        public static IPAddress ResolveHostToIpAddress(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                return null;
            }

            if (IPAddress.TryParse(host, out var address))
            {
                return address;
            }

            try
            {
                var addresses = Dns.GetHostAddresses(host);
                return addresses.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork)
                    ?? addresses.FirstOrDefault();
            }
            catch (Exception)
            {
                // unknown host or no name server
                return null;
            }
        }
        #endregion
    }
}
