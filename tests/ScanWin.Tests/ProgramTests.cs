using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using ScanWin;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using WELVAVEX.Utilities.ScanWin.Data_Store;
using WELVAVEX.Utilities.ScanWin.WMI_Inventory;
using Xunit;

namespace ScanWin.Tests
{
    public class ProgramTests : IDisposable
    {
        private readonly StandInComputers _computers = new StandInComputers();

        public void Dispose() => _computers.Dispose();

        [Fact]
        public void Main_ShowsUsageWhenAskedOrWhenNothingIsAsked()
        {
            var output = new StringWriter();
            var previous = Console.Out;
            Console.SetOut(output);
            try
            {
                Assert.Equal(0, Program.Main(new string[0]));
                Assert.Equal(0, Program.Main(new[] { "-computer", "ws01", "-?" }));
            }
            finally
            {
                Console.SetOut(previous);
            }

            Assert.Equal(2, output.ToString().Split("Usage: ScanWin").Length - 1);
        }

        [Fact]
        public void ReadCommandLine_SetsTheOptionOfEachSwitch()
        {
            var options = Options.Instance;
            Program.ReadCommandLine(options, ("-computer ws01 -devicefile d.txt -ad corp.local -iprange 10.0.0.1-20 -exclusions x.txt -exchange corp.local " +
                "-discoveronly -user scanner@corp.local -password pw -sql -softwarelog -lastused -antivirus -processes -environment -networkadapters " +
                "-disks -flexlm -serials -siemens -scanall -registrypackage a.xml;b.xml -filepackage f.xml -registryscan r.xml -import stores " +
                "-removeold 30 -removeunscanned -reports -files -zip -mrnfo -out inv -cancel").Split(' '));

            Assert.Equal(new[] { "ws01", "corp.local", "10.0.0.1-20", "corp.local", "scanner@corp.local", "pw" },
                new[] { options.ComputerName, options.AdDomain, options.DiscoveryIpRange, options.ExchangeDomain, options.UserName, options.Password });
            Assert.Equal(new[] { "d.txt", "x.txt", "stores", Path.GetFullPath("inv") },
                new[] { options.DeviceFile, options.ExclusionsFile, options.ImportDataStoresPath, options.BaseFileName });
            Assert.All(new[] { options.DiscoverOnly, options.SqlEditionScan, options.SoftwareLogScan, options.SoftwareLastUsedScan, options.AntivirusScan,
                options.RunningProcessScan, options.EnvironmentVariableScan, options.NetworkAdapterScan, options.DisksScan, options.FlexLmScan,
                options.SerialNumberScan, options.SiemensFileCollectionScan, options.ScanAll, options.Maintenance_RemoveUnscannedComputers,
                options.ExportReports, options.ExportCollectedFiles, options.ZipExport, options.IncludeMrNfo, options.CancelInProgressScan }, Assert.True);
            Assert.Equal(new[] { "a.xml", "b.xml", "f.xml", "r.xml" }, options.RegistryPackageFiles.Concat(options.FilePackageFiles).Concat(options.RegistryScanFiles));
            Assert.Equal(30, options.Maintenance_RemoveOldComputers);
        }

        [Fact]
        public void Main_ScansADeviceFileIntoReportsAndAZip()
        {
            var code = Program.Main(new[] { "-devicefile", StandInComputers.Data + "devices.txt", "-user", @"CORP\scanner", "-password", "Scan!2024",
                "-sql", "-scanall", "-reports", "-zip", "-mrnfo", "-out", Path.Combine(_computers.Folder, "inv") });

            Assert.Equal(0, code);
            using (var zip = ZipFile.OpenRead(Path.Combine(_computers.Folder, "inv.zip")))
            {
                var names = zip.Entries.Select(e => e.FullName).ToList();
                Assert.Contains("inv-NFO.txt", names);
                Assert.Contains("inv-MRNFO.xml", names);
                Assert.Contains(Path.GetFileName(WELVAVEX.Utilities.ScanWin.Data_Store.DataStore.Instance.DATASTORE), names);
                Assert.Contains("SQLEXPRESS", new StreamReader(zip.GetEntry("inv-SqlInstances.csv").Open()).ReadToEnd());
                var computers = new StreamReader(zip.GetEntry("inv-Computers.csv").Open()).ReadToEnd().Split('\n');
                Assert.Contains(computers, c => c.Contains("WS01") && c.Contains("Microsoft Windows 11 Pro"));
                Assert.Contains(computers, c => c.StartsWith("locked01") && c.Contains("Access is denied"));
            }
        }

        [Fact]
        public void PerformInventory_StopsAScanThatOutlastsScanTimeout()
        {
            // a file package whose tool runs for 3 seconds, past a ScanTimeout of 1
            File.WriteAllText("ws-slow01.json", File.ReadAllText(StandInComputers.Data + "ws01.json").Replace(@"""Name"": ""WS01""", @"""Name"": ""WS-SLOW01"""));
            File.WriteAllText("slow.xml", @"<FilePackages><Publisher Name=""Autodesk""><Package Name=""Slow Tool""><Process Script=""C:\Windows\Temp\slow.cmd"" WaitMs=""3000"" /></Package></Publisher></FilePackages>");
            Environment.SetEnvironmentVariable("SCANWIN_WMI_MACHINES", _computers.Folder);
            Program.ReadAppSettings(Options.Instance);
            Program.ReadCommandLine(Options.Instance, new[] { "-computer", "ws-slow01", "-scanall", "-user", @"CORP\scanner", "-password", "Scan!2024", "-filepackage", Path.GetFullPath("slow.xml"), "-processes" });
            var timeout = Options.Instance.AppSetting_ScanTimeout;
            Options.Instance.AppSetting_ScanTimeout = 1;
            try
            {
                new Inventory().PerformInventory();
                Thread.Sleep(4000); // a scan left running has reached its next steps by now
            }
            finally
            {
                Options.Instance.AppSetting_ScanTimeout = timeout;
            }

            // the scan stopped after the file package: its running processes were never read
            var comp = DataStore.Instance.GetComputer("ws-slow01", null, null);
            Assert.Equal("Timeout after 1 seconds.", comp.ErrorMessage);
            Assert.Empty(comp.RunningProcesses);
        }

        [Fact]
        public void Main_DiscoverOnlyKeepsTheDevicesUnscanned()
        {
            // a computer that could be scanned
            File.Copy(StandInComputers.Data + "ws01.json", "ws-found01.json");
            Environment.SetEnvironmentVariable("SCANWIN_WMI_MACHINES", _computers.Folder);
            File.WriteAllText("found.txt", "ws-found01");

            Assert.Equal(0, Program.Main(new[] { "-devicefile", Path.GetFullPath("found.txt"), "-discoveronly", "-user", @"CORP\scanner", "-password", "Scan!2024", "-out", "found" }));

            var found = WELVAVEX.Utilities.ScanWin.Data_Store.DataStore.Instance.GetComputer("ws-found01", null, null);
            Assert.Equal(DiscoverySourceType.ComputersFile, found.DiscoverySource);
            Assert.Null(found.LastSuccessfulScan);
            Assert.Null(found.NameFromWMI);
        }
    }
}
