using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using WELVAVEX.Utilities.ScanWin.Common;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using WELVAVEX.Utilities.ScanWin.Common.Model.Enums;
using WELVAVEX.Utilities.ScanWin.Data_Store;
using DataStoreModel = WELVAVEX.Utilities.ScanWin.Common.Model.DataStoreModel;
using Xunit;

namespace ScanWin.Tests
{
    public class DataStoreTests : IDisposable
    {
        private readonly List<Computer> _saved;
        private readonly int _lastSeenDays = Options.Instance.AppSetting_ExportLastSeenDays;
        private readonly string _dataStorePath = Options.Instance.AppSetting_DataStorePath;
        private readonly string _temp = Path.Combine(Path.GetTempPath(), "DataStoreTests-" + Guid.NewGuid().ToString("N"));
        private static DataStore Store => DataStore.Instance;

        public DataStoreTests()
        {
            if (string.IsNullOrEmpty(Options.Instance.AppSetting_DataStorePath))
                Options.Instance.AppSetting_DataStorePath = Path.Combine(Path.GetTempPath(), "ScanWin-Tests-DataStore.xml");
            _saved = Store.Computers.ToList();
            Store.Computers.Clear();
            Directory.CreateDirectory(_temp);
        }

        public void Dispose()
        {
            Store.Computers.Clear();
            Store.Computers.AddRange(_saved);
            Options.Instance.AppSetting_ExportLastSeenDays = _lastSeenDays;
            Options.Instance.AppSetting_DataStorePath = _dataStorePath;
            Directory.Delete(_temp, true);
        }

        private static Computer Pc(string discovery, string wmi = null, string ip = null, int? scannedDaysAgo = null)
        {
            return new Computer
            {
                DiscoveryName = discovery, NameFromWMI = wmi, ConnectedIpAddress = ip,
                LastSuccessfulScan = scannedDaysAgo == null ? (DateTime?)null : DateTime.UtcNow.AddDays(-scannedDaysAgo.Value)
            };
        }

        [Fact]
        public void SaveDataStore_ReadsBack_AndTamperedCopyIsReported()
        {
            var pc = Pc("pc1.corp.local", "PC1", "10.1.1.1", 0);
            pc.DiscoverySource = DiscoverySourceType.Exchange;
            pc.Errors.Add(new Error { Level = SwLogLevel.Fatal, Source = "Test", Message = "failed" });
            pc.FlexLmLicenseServers.Add(new FlexLmLicenseServer());
            pc.FlexLmLicenseServers[0].LicenseFileServerEntries.Add(new FlexLmLicenseServerEntry { ValueType = LicenseValueType.FileName, Value = "C:\\lic.dat" });
            Store.AddComputer(pc);
            Store.SaveDataStore();

            var loaded = DataStore.ReadDataStore(Store.DATASTORE);
            var back = Assert.Single(loaded.Computers);
            Assert.Equal("PC1", back.NameFromWMI);
            Assert.Equal(DiscoverySourceType.ExchangeServer, back.DiscoverySource);
            Assert.Equal(SwLogLevel.Fatal, back.Errors[0].Level);
            Assert.Equal(LicenseValueType.FileName, back.FlexLmLicenseServers[0].LicenseFileServerEntries[0].ValueType);
            Assert.DoesNotContain(loaded.Log, l => l.Message.Contains("modified outside"));

            var copy = Path.Combine(_temp, "copy.xml");
            File.WriteAllText(copy, File.ReadAllText(Store.DATASTORE).Replace(">PC1<", ">PC2<"));
            File.Copy(Store.DATASTORE + ".md5", copy + ".md5");
            Assert.Contains("modified outside ScanWin", DataStore.ReadDataStore(copy).Log.Last().Message);
        }

        [Fact]
        public void GetComputer_MatchesWmiNameThenDiscoveryNameThenIpOfUnnamed()
        {
            Store.AddComputer(Pc("pc1.corp.local", "PC1", "10.1.1.1"));
            Store.AddComputer(Pc("10.1.1.9", null, "10.1.1.9"));

            Assert.Equal("PC1", Store.GetComputer(null, "pc1", null)?.NameFromWMI);
            Assert.Equal("PC1", Store.GetComputer("PC1.corp.local", null, null)?.NameFromWMI);
            Assert.Null(Store.GetComputer("pc1.corp.local", "PC2", null));
            Assert.Null(Store.GetComputer("pc9", "PC9", "10.1.1.1"));
            Assert.Equal("10.1.1.9", Store.GetComputer("pc3", "PC3", "10.1.1.9")?.DiscoveryName);

            Store.AddComputer(Pc("pc1", "PC1", "10.1.1.2"));
            Assert.Equal(2, Store.Computers.Count);
            Assert.Equal("10.1.1.2", Store.GetComputer(null, "PC1", null).ConnectedIpAddress);
        }

        [Fact]
        public void Maintenance_RemovesOldThenNeverScanned()
        {
            var failing = Pc("failing");
            failing.ScanFinish = DateTime.UtcNow.AddDays(-40);
            Store.AddComputer(Pc("old", "OLD", null, 40));
            Store.AddComputer(Pc("recent", "RECENT", null, 1));
            Store.AddComputer(failing);
            Store.AddComputer(Pc("discovered"));

            Assert.Equal(2, Store.RemoveOldComputers(30));
            Assert.Equal(1, Store.RemoveNonScannedComputers());
            Assert.Equal("recent", Assert.Single(Store.Computers).DiscoveryName);
        }

        [Fact]
        public void ImportFromFolder_NewerScanWins()
        {
            Store.AddComputer(Pc("pc1", "PC1", null, 5));
            Store.AddComputer(Pc("pc2", "PC2", null, 1));
            var other = new DataStoreModel();
            other.Computers.AddRange(new[] { Pc("pc1", "PC1", "10.0.0.1", 1), Pc("pc2", "PC2", "10.0.0.2", 3), Pc("pc3", "PC3", null, 2) });
            using (var stream = File.Create(Path.Combine(_temp, "other.xml")))
                new XmlSerializer(typeof(DataStoreModel)).Serialize(stream, other);
            File.WriteAllText(Path.Combine(_temp, "notes.xml"), "<notes/>");

            Assert.Equal(2, new Importer().ImportFromFolder(_temp));
            Assert.Equal(3, Store.Computers.Count);
            Assert.Equal("10.0.0.1", Store.GetComputer("pc1", null, null).ConnectedIpAddress);
            Assert.Null(Store.GetComputer("pc2", null, null).ConnectedIpAddress);
        }

        [Fact]
        public void SaveReports_WritesSectionRowsOfRecentComputers()
        {
            Options.Instance.AppSetting_ExportLastSeenDays = 30;
            var pc = Pc("pc1", "PC1", null, 1);
            pc.SoftwareInstalls.Add(new SoftwareInstall { Publisher = "Autodesk, Inc.", Product = "AutoCAD 2024", Version = "24.3" });
            pc.SqlInstances.Add(new SqlInstance { InstanceName = "SQLEXPRESS", Version = "15.0.2000.5" });
            var old = Pc("old", "OLD", null, 90);
            old.SoftwareInstalls.Add(new SoftwareInstall { Publisher = "Autodesk", Product = "Revit" });
            Store.AddComputer(pc);
            Store.AddComputer(old);

            var baseName = Path.Combine(_temp, "Report");
            Assert.Equal(19, new Reports().SaveReports(baseName));

            var rows = File.ReadAllLines(baseName + "-SoftwareInstalls.csv");
            Assert.Equal(2, rows.Length);
            Assert.StartsWith("PC1,\"Autodesk, Inc.\",AutoCAD 2024,24.3,", rows[1]);
            Assert.Contains("SQLEXPRESS,SQL Server 2019,", File.ReadAllText(baseName + "-SqlInstances.csv"));
            Assert.Equal(2, File.ReadAllLines(baseName + "-Computers.csv").Length);
        }

        [Fact]
        public void SaveCollectedFiles_WritesContentsUnderComputerFolder()
        {
            var pc = Pc("pc1", "PC1", null, 1);
            pc.Files.Add(new FileInformation { FilePath = "C:\\ProgramData\\FLEXlm\\", FileName = "license.dat", FileContents = "SERVER host 0 27000" });
            pc.Files.Add(new FileInformation { FilePath = "C:\\Temp", FileName = "a.bin", FileContents = new byte[] { 1, 2 } });
            pc.Files.Add(new FileInformation { FilePath = "C:\\Temp", FileName = "empty.txt" });
            Store.AddComputer(pc);

            Assert.Equal(2, new Reports().SaveCollectedFiles(_temp));
            Assert.Equal("SERVER host 0 27000", File.ReadAllText(Path.Combine(_temp, "PC1", "C", "ProgramData", "FLEXlm", "license.dat")));
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(Path.Combine(_temp, "PC1", "C", "Temp", "a.bin")));
        }

        [Fact]
        public void ModelRules_SqlNamesScanResultsAndFilesFoundAgain()
        {
            var comp = new Computer();
            comp.AddOrReplaceFile(new FileInformation { FilePath = @"C:\Flex", FileName = "a.lic", DecodedContents = { new FileDecodedContents { Product = "old" } } });
            comp.AddOrReplaceFile(new FileInformation { FilePath = @"C:\Flex", FileName = "a.lic", DecodedContents = { new FileDecodedContents { Product = "new" } } });
            comp.AddOrReplaceFile(new FileInformation { FilePath = @"C:\Flex", FileName = "a.lic" });
            Assert.Equal("new", Assert.Single(Assert.Single(comp.Files).DecodedContents).Product);

            Assert.Equal("SQL Server 2022", new SqlInstance { Version = "16.0.1000.6" }.ProductNameFromVersion);
            Assert.Equal("SQL Server (Unknown)", new SqlInstance().ProductNameFromVersion);

            IScanResult result = new ScanResult();
            result.SetScanResult(ScanResult.ScanType.Hardware, true);
            result.SetScanResult(ScanResult.ScanType.SoftwareInstalls, true);
            Assert.False(result.MandatoryScanSuccess);
            result.SetScanResult(ScanResult.ScanType.SqlServerEdition, true);
            Assert.True(result.MandatoryScanSuccess);
            Assert.True(result.GetScanResult(ScanResult.ScanType.HardwareScan));
        }

        [Fact]
        public void DiscoveredDevices_MergeKeepsActiveDirectoryAndExclusion()
        {
            var devices = DiscoveredDevicesModel.Instance;
            var before = devices.DiscoveredDevices;
            devices.DiscoveredDevices = new ConcurrentBag<DiscoveredDevice>();
            try
            {
                var ip = IPAddress.Parse("10.2.2.2");
                devices.Add(new DiscoveredDevice { Name = "pc1", IpAddress = ip, DiscoverySource = DiscoverySourceType.ComputersFile });
                devices.Add(new DiscoveredDevice { Name = "PC1", IpAddress = ip, DiscoverySource = DiscoverySourceType.ActiveDirectory, Description = "CAD" });
                devices.Add(new DiscoveredDevice { Name = "other", IpAddress = ip, DiscoverySource = DiscoverySourceType.IPRange, ExcludeDevice = true });

                var device = Assert.Single(devices.DiscoveredDevices);
                Assert.Equal(DiscoverySourceType.ActiveDirectory, device.DiscoverySource);
                Assert.Equal("CAD", device.Description);
                Assert.True(device.ExcludeDevice);
                Assert.Equal(1, devices.GetDiscoveredDeviceCount(DiscoverySourceType.ActiveDirectory));
            }
            finally
            {
                devices.DiscoveredDevices = before;
            }
        }
    }
}
