using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using WELVAVEX.Common.Logger.Serilog;
using WELVAVEX.Common.WMI.Common;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using WELVAVEX.Utilities.ScanWin.Data_Store;
using WELVAVEX.Utilities.ScanWin.DeviceDiscovery;
using WELVAVEX.Utilities.ScanWin.Exchange_Inventory;
using Xunit;

namespace ScanWin.Tests
{
    // Needs the Active Directory stand-in: eval "$(bash stubs/ldap/start.sh)" sets SCANWIN_LDAP_SERVER.
    public class DirectoryTests
    {
        private const string USER = @"CORP\scanner";
        private const string PASSWORD = "Scanner-Pa55";
        private static readonly string DataFolder = Path.Combine(AppContext.BaseDirectory, "Data", "Discovery");

        public DirectoryTests()
        {
            Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SCANWIN_LDAP_SERVER")), "start stubs/ldap/start.sh first");
            var options = Options.Instance;
            options.ComputerName = options.DeviceFile = options.AdDomain = options.DiscoveryIpRange = options.ExclusionsFile = options.ExchangeDomain = null;
            options.UserName = USER;
            options.Password = PASSWORD;
            options.AppSetting_AdMaxAge = 30;
            options.AppSetting_PingFileDiscoveredDevices = false;
        }

        private static string[] Discover(Action<Options> set)
        {
            set(Options.Instance);
            var discovery = new Discovery();
            discovery.DiscoverDevices();
            return discovery.Computers.OrderBy(name => name).ToArray();
        }

        [Fact]
        public void ExchangeInventory_ListsServersOfConfigurationPartition()
        {
            Options.Instance.ExchangeDomain = "DC=corp,DC=example";
            var inventory = new ExchangeInventory();
            inventory.InventoryExchangeServers();

            var servers = inventory.ExchangeServers.OrderBy(s => s.Name).ToList();
            Assert.Equal(new[] { "EX01", "EX02" }, servers.Select(s => s.Name));
            Assert.Equal("Version 15.1 (Build 2507.6)", servers[0].Version);
            Assert.Equal("Enterprise", servers[0].GetEdition());
            Assert.Equal("Client Access Role,Mailbox Role", servers[0].GetRoles());
            Assert.Equal("Standard", servers[1].GetEdition());
            Assert.Equal("Client Access Role,Hub Transport Role,Mailbox Role", servers[1].GetRoles());
            Assert.Equal("Client Access Role,Hub Transport Role,Mailbox Role,Unified Messaging Role", new ExchangeServer { RolesCode = 54 }.GetRoles());
        }

        [Fact]
        public void ValidateCredential_DomainBind_WrongPasswordRefused()
        {
            Assert.True(new Credential(USER, PASSWORD).ValidateCredential());
            Assert.True(new Credential("scanner@corp.example", PASSWORD).ValidateCredential());
            Assert.False(new Credential(USER, "wrong").ValidateCredential());
            // the active user's name without a domain, on a computer outside a DNS domain
            Assert.True(new Credential(Environment.UserName, PASSWORD).IsActiveUser());

            // without a domain controller the local accounts are asked (the stand-in has none)
            var server = Environment.GetEnvironmentVariable("SCANWIN_LDAP_SERVER");
            Environment.SetEnvironmentVariable("SCANWIN_LDAP_SERVER", null);
            try
            {
                Assert.False(new Credential("localadmin", PASSWORD).ValidateCredential());
            }
            finally
            {
                Environment.SetEnvironmentVariable("SCANWIN_LDAP_SERVER", server);
            }
        }

        [Fact]
        public void Discover_SingleComputer_RecordedInDataStore()
        {
            Assert.Equal(new[] { "PC20" }, Discover(o => o.ComputerName = "PC20"));
            Assert.Equal(DiscoverySourceType.SingleComputer, DataStore.Instance.GetComputer("PC20", null, null).DiscoverySource);
        }

        [Fact]
        public void Discover_DeviceFile_PingedWhenAsked()
        {
            Assert.Equal(new[] { "127.0.0.5", "localhost", "nohost.invalid" }, Discover(o => o.DeviceFile = Path.Combine(DataFolder, "devices.txt")));
            Assert.Equal(new[] { "127.0.0.5", "localhost" }, Discover(o => o.AppSetting_PingFileDiscoveredDevices = true));
        }

        [Fact]
        public void Discover_ActiveDirectory_EnabledRecentComputersWithTheirEntry()
        {
            Assert.Equal(new[] { "ex01.corp.example", "pc01.corp.example" }, Discover(o => o.AdDomain = "corp.example"));

            var pc01 = DataStore.Instance.GetComputer("pc01.corp.example", null, null);
            Assert.Equal(DiscoverySourceType.ActiveDirectory, pc01.DiscoverySource);
            Assert.Equal("CN=PC01,CN=Computers,DC=corp,DC=example", pc01.ActiveDirectory.DistinguishedName);
            Assert.Equal("Building A", pc01.ActiveDirectory.Location);
            Assert.True(pc01.ActiveDirectory.IsEnabled);
            Assert.InRange(pc01.ActiveDirectory.LastLogonDate.Value, DateTime.UtcNow.AddDays(-3), DateTime.UtcNow.AddDays(-1));
        }

        [Fact]
        public void Discover_IpRange_AnsweringAddresses()
        {
            Assert.Equal(new[] { "127.0.0.2", "127.0.0.3", "127.0.0.4" }, Discover(o => o.DiscoveryIpRange = "127.0.0.2-4"));
            Assert.Equal(DiscoverySourceType.IPRange, DataStore.Instance.GetComputer("127.0.0.3", null, null).DiscoverySource);
            Assert.Empty(Discover(o => o.DiscoveryIpRange = "10.1.2.0/33"));
        }

        [Fact]
        public void Discover_Exclusions_NeverScannedAndCountedWhenDiscovered()
        {
            Assert.Equal(new[] { "localhost", "nohost.invalid" }, Discover(o =>
            {
                o.DeviceFile = Path.Combine(DataFolder, "devices.txt");
                o.ExclusionsFile = Path.Combine(DataFolder, "exclusions.txt");
            }));

            // pc01.corp.example of the exclusions was never discovered
            var nfo = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "-MRNFO.xml");
            Serilogger.Instance.Save(nfo);
            Assert.Equal("1", XDocument.Load(nfo).Root.Element("Statistics").Elements().Single(x => (string)x.Attribute("Name") == "Devices Excluded").Attribute("Value").Value);
            File.Delete(nfo);
        }
    }
}
