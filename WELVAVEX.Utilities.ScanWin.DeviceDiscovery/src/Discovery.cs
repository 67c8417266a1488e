using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Logger.Serilog;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using WELVAVEX.Utilities.ScanWin.Data_Store;

namespace WELVAVEX.Utilities.ScanWin.DeviceDiscovery
{
    public class Discovery : IDeviceDiscovery
    {
        #region Constants

        private const int PING_TIMEOUT = 1000; // milliseconds
        private const int AD_PAGE_SIZE = 1000;
        private const int UF_ACCOUNTDISABLE = 0x2; // userAccountControl flag of a disabled account
        private const string LDAP_MATCHING_RULE_BIT_AND = "1.2.840.113556.1.4.803";

        #endregion

        private readonly IOptions _options;
        private readonly ILogger _logger;
        private readonly IDataStore _datastore;
        private readonly DiscoveredDevicesModel _discoveredDevices;

        /// <summary>
        /// The names of the discovered devices to scan (exclusions left out)
        /// </summary>
        public List<string> Computers { get; private set; }

        // default constructor
        public Discovery()
        {
            _options = Common.Model.Options.Instance;
            _logger = Serilogger.Instance;
            _datastore = DataStore.Instance;
            _discoveredDevices = DiscoveredDevicesModel.Instance;
            Computers = new List<string>();
        }

        /// <summary>
        /// Discovers the devices from every source the options name (single computer, device file, Active Directory,
        /// IP range), drops those of the exclusions file and records the rest in the data store.
        /// </summary>
        /// <returns>true when there are devices left to scan</returns>
        public bool DiscoverDevices()
        {
            // a discovery starts from nothing
            _discoveredDevices.DiscoveredDevices = new ConcurrentBag<DiscoveredDevice>();

            if (_options.DiscoveryFromSingleComputer)
            {
                DiscoverSingleComputer();
            }

            if (_options.DiscoveryFromDeviceFile)
            {
                DiscoverFromDeviceFile();
            }

            if (_options.DiscoveryFromAd)
            {
                DiscoverFromActiveDirectory();
            }

            if (_options.DiscoveryFromIpRange)
            {
                DiscoverFromIpRange();
            }

            var discoveredCount = _discoveredDevices.GetDiscoveredDeviceCount();
            if (!string.IsNullOrEmpty(_options.ExclusionsFile))
            {
                AddExclusions();
            }

            var devices = _discoveredDevices.DiscoveredDevices.Where(device => !device.ExcludeDevice).ToList();
            RecordDiscoveredDevices(devices);
            Computers = devices.Select(device => device.Name).ToList();

            _logger.LogStatistic("Devices Discovered", devices.Count.ToString());
            _logger.LogStatistic("Devices Excluded", (discoveredCount - devices.Count).ToString());
            _logger.LogMessage(LogTo.Both, MessageLevel.Info, "DeviceDiscovery", $"Discovered {devices.Count} devices to scan.");

            return Computers.Any();
        }

        #region Discovery sources

        private void DiscoverSingleComputer()
        {
            _discoveredDevices.Add(NewDevice(_options.ComputerName.Trim(), DiscoverySourceType.SingleComputer));
        }

        /// <summary>
        /// One computer name or IP address a line; when AppSetting_PingFileDiscoveredDevices is set only those answering a ping.
        /// </summary>
        private void DiscoverFromDeviceFile()
        {
            var names = ReadNames(_options.DeviceFile);
            if (names == null)
            {
                return;
            }

            if (_options.AppSetting_PingFileDiscoveredDevices)
            {
                var answering = new ConcurrentBag<string>();
                Parallel.ForEach(names, GetParallelOptions(), name =>
                {
                    if (IsAnsweringPing(name))
                    {
                        answering.Add(name);
                    }
                    else
                    {
                        _logger.LogMessage(LogTo.FileOnly, MessageLevel.Info, "DeviceDiscovery", $"{name} does not answer a ping, not scanned.");
                    }
                });
                names = names.Where(answering.Contains).ToList();
            }

            foreach (var name in names)
            {
                _discoveredDevices.Add(NewDevice(name, DiscoverySourceType.ComputersFile));
            }

            _logger.LogMessage(LogTo.FileOnly, MessageLevel.Info, "DeviceDiscovery", $"{names.Count} devices from file {_options.DeviceFile}.");
        }

        /// <summary>
        /// The enabled computer objects of the domain that logged on within AppSetting_AdMaxAge days (any time when 0).
        /// The domain can be given as 'domain.com' or 'DC=domain,DC=com'.
        /// </summary>
        private void DiscoverFromActiveDirectory()
        {
            var domain = _options.AdDomain;
            if (domain.Contains("DC=", StringComparison.InvariantCultureIgnoreCase))
                domain = domain.GetDomainFromDn(); // converting domain DN>URL

            _logger.LogMessage(LogTo.Console, MessageLevel.Verbose, "DeviceDiscovery", "Discovering computers from domain " + domain);

            try
            {
                using var entry = new DirectoryEntry("LDAP://" + domain);
                if (!string.IsNullOrEmpty(_options.UserName))
                {
                    entry.Username = _options.UserName;
                    entry.Password = _options.Password;
                }

                // enabled computers (the disabled flag not set) that logged on recently
                var filter = $"(&(objectClass=computer)(!(userAccountControl:{LDAP_MATCHING_RULE_BIT_AND}:={UF_ACCOUNTDISABLE}))";
                if (_options.AppSetting_AdMaxAge > 0)
                {
                    filter += $"(lastLogonTimestamp>={DateTime.UtcNow.AddDays(-_options.AppSetting_AdMaxAge).ToFileTimeUtc()})";
                }
                filter += ")";

                using var searcher = new DirectorySearcher(entry, filter);
                searcher.PageSize = AD_PAGE_SIZE;
                searcher.PropertiesToLoad.AddRange(new[] { "cn", "dNSHostName", "operatingSystem", "operatingSystemVersion", "operatingSystemServicePack",
                    "userAccountControl", "lastLogonTimestamp", "description", "location", "distinguishedName", "whenCreated" });

                var count = 0;
                using (var results = searcher.FindAll())
                {
                    foreach (SearchResult result in results)
                    {
                        var device = GetActiveDirectoryDevice(result, domain);
                        if (device == null) continue;

                        _discoveredDevices.Add(device);
                        count++;
                    }
                }

                _logger.LogStatistic("AD Devices Discovered", count.ToString());
            }
            catch (Exception ex)
            {
                _logger.LogMessage(LogTo.Both, MessageLevel.Error, "DeviceDiscovery", $"Error discovering computers from domain {domain}: {ex.Message}");
            }
        }

        private static DiscoveredDevice GetActiveDirectoryDevice(SearchResult result, string domain)
        {
            var name = GetString(result, "cn");
            if (string.IsNullOrEmpty(name))
                return null;

            var dnsHostName = GetString(result, "dNSHostName");
            var device = NewDevice(dnsHostName ?? name, DiscoverySourceType.ActiveDirectory);
            device.DnsDomain = dnsHostName != null && dnsHostName.Contains(".") ? dnsHostName.Substring(dnsHostName.IndexOf('.') + 1) : domain;
            device.OperatingSystem = GetString(result, "operatingSystem");
            device.OperatingSystemVersion = GetString(result, "operatingSystemVersion");
            device.OperatingSystemServicePack = GetString(result, "operatingSystemServicePack");
            device.Description = GetString(result, "description");
            device.Location = GetString(result, "location");
            device.DistinguishedName = GetString(result, "distinguishedName");

            var userAccountControl = result.Properties["userAccountControl"];
            if (userAccountControl.Count > 0)
                device.IsEnabled = ((int)userAccountControl[0] & UF_ACCOUNTDISABLE) == 0;

            // lastLogonTimestamp is a FILETIME
            var lastLogon = result.Properties["lastLogonTimestamp"];
            if (lastLogon.Count > 0)
                device.LastLogonDate = DateTime.FromFileTimeUtc((long)lastLogon[0]);

            var created = result.Properties["whenCreated"];
            if (created.Count > 0)
                device.CreatedDate = (DateTime)created[0];

            return device;
        }

        /// <summary>
        /// The addresses of the IP range that answer a ping, named by reverse lookup (else by their address).
        /// </summary>
        private void DiscoverFromIpRange()
        {
            List<IPAddress> addresses;
            try
            {
                addresses = GetIpRangeAddresses(_options.DiscoveryIpRange);
            }
            catch (Exception ex)
            {
                _logger.LogMessage(LogTo.Both, MessageLevel.Error, "DeviceDiscovery", $"Invalid IP range {_options.DiscoveryIpRange}: {ex.Message}");
                return;
            }

            _logger.LogMessage(LogTo.Console, MessageLevel.Verbose, "DeviceDiscovery", $"Pinging {addresses.Count} addresses of IP range {_options.DiscoveryIpRange}");

            var found = new ConcurrentDictionary<IPAddress, string>();
            Parallel.ForEach(addresses, GetParallelOptions(), address =>
            {
                if (IsAnsweringPing(address.ToString()))
                {
                    found[address] = GetHostName(address);
                }
            });

            foreach (var address in addresses.Where(found.ContainsKey))
            {
                var device = NewDevice(found[address], DiscoverySourceType.IPRange);
                device.IpAddress = address;
                _discoveredDevices.Add(device);
            }

            _logger.LogStatistic("IP Range Devices Discovered", found.Count.ToString());
        }

        /// <summary>
        /// One computer name or IP address a line, never scanned (the exclusion supersedes every source).
        /// </summary>
        private void AddExclusions()
        {
            var names = ReadNames(_options.ExclusionsFile);
            if (names == null)
            {
                return;
            }

            foreach (var name in names)
            {
                var device = NewDevice(name, DiscoverySourceType.Unknown);
                device.ExcludeDevice = true;
                _discoveredDevices.Add(device);
            }
        }

        #endregion

        #region Data store

        /// <summary>
        /// Records each discovered device in the data store: how it was discovered and, from AD, its directory entry.
        /// </summary>
        private void RecordDiscoveredDevices(List<DiscoveredDevice> devices)
        {
            foreach (var device in devices)
            {
                var comp = _datastore.GetComputer(device.Name, null, device.IpAddress?.ToString());
                if (comp == null)
                    comp = new Computer { DiscoveryName = device.Name };

                comp.DiscoverySource = device.DiscoverySource;
                if (device.DiscoverySource == DiscoverySourceType.ActiveDirectory)
                {
                    comp.ActiveDirectory.QueryDate = DateTime.UtcNow;
                    comp.ActiveDirectory.IsEnabled = device.IsEnabled;
                    comp.ActiveDirectory.LastLogonDate = device.LastLogonDate;
                    comp.ActiveDirectory.Description = device.Description;
                    comp.ActiveDirectory.DistinguishedName = device.DistinguishedName;
                    comp.ActiveDirectory.Location = device.Location;
                    comp.ActiveDirectory.CreatedDate = device.CreatedDate;
                }

                _datastore.AddComputer(comp);
            }
        }

        #endregion

        #region Helpers

        private static DiscoveredDevice NewDevice(string name, DiscoverySourceType discoverySource)
        {
            var device = new DiscoveredDevice { Name = name, DiscoverySource = discoverySource };
            if (IPAddress.TryParse(name, out var address))
                device.IpAddress = address;

            return device;
        }

        // the non-empty lines of a file of names, or null (logged) when it can't be read
        private List<string> ReadNames(string fileName)
        {
            try
            {
                return File.ReadAllLines(fileName).Select(line => line.Trim()).Where(line => line.Length > 0).Distinct(StringComparer.InvariantCultureIgnoreCase).ToList();
            }
            catch (Exception ex)
            {
                _logger.LogMessage(LogTo.Both, MessageLevel.Error, "DeviceDiscovery", $"Unable to read {fileName}: {ex.Message}");
                return null;
            }
        }

        private static string GetString(SearchResult result, string propertyName)
        {
            var values = result.Properties[propertyName];
            return values.Count > 0 ? values[0].ToString() : null;
        }

        private ParallelOptions GetParallelOptions()
        {
            return new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, _options.AppSetting_MaxThreads) };
        }

        private static bool IsAnsweringPing(string host)
        {
            try
            {
                using (var ping = new Ping())
                {
                    return ping.Send(host, PING_TIMEOUT).Status == IPStatus.Success;
                }
            }
            catch (PingException)
            {
                return false;
            }
        }

        private static string GetHostName(IPAddress address)
        {
            try
            {
                return Dns.GetHostEntry(address).HostName;
            }
            catch (Exception)
            {
                return address.ToString();
            }
        }

        /// <summary>
        /// The IPv4 addresses of a range: "192.168.1.10-192.168.1.20", "192.168.1.10-20", "192.168.1.0/24"
        /// (without its network and broadcast addresses) or a single address.
        /// </summary>
        private static List<IPAddress> GetIpRangeAddresses(string range)
        {
            uint first;
            uint last;
            if (range.Contains("/"))
            {
                var parts = range.Split('/');
                var prefix = int.Parse(parts[1].Trim());
                if (prefix < 0 || prefix > 32)
                    throw new FormatException("the prefix length is not 0 to 32");
                var mask = prefix == 0 ? 0u : uint.MaxValue << (32 - prefix);
                first = ToUInt32(IPAddress.Parse(parts[0].Trim())) & mask;
                last = first | ~mask;
                if (prefix < 31)
                {
                    first++;
                    last--;
                }
            }
            else if (range.Contains("-"))
            {
                var parts = range.Split('-');
                first = ToUInt32(IPAddress.Parse(parts[0].Trim()));
                var end = parts[1].Trim();
                last = end.Contains(".") ? ToUInt32(IPAddress.Parse(end)) : (first & 0xFFFFFF00) | byte.Parse(end);
            }
            else
            {
                first = ToUInt32(IPAddress.Parse(range.Trim()));
                last = first;
            }

            var addresses = new List<IPAddress>();
            for (var address = (long)first; address <= last; address++)
            {
                var value = (uint)address;
                addresses.Add(new IPAddress(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }));
            }
            return addresses;
        }

        private static uint ToUInt32(IPAddress address)
        {
            var bytes = address.GetAddressBytes();
            if (bytes.Length != 4)
                throw new FormatException($"{address} is not an IPv4 address.");

            return (uint)bytes[0] << 24 | (uint)bytes[1] << 16 | (uint)bytes[2] << 8 | bytes[3];
        }

        #endregion
    }
}
