using System;
using System.IO;
using System.Linq;
using System.Threading;
using ScanWin;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using WELVAVEX.Utilities.ScanWin.Common.Model.Enums;
using WELVAVEX.Utilities.ScanWin.WMI_Inventory;
using Xunit;

namespace ScanWin.Tests
{
    /// <summary>
    /// The stand-in computers of Data/ScanMachines, and a scratch current folder for their admin shares
    /// </summary>
    internal sealed class StandInComputers : IDisposable
    {
        public static readonly string Data = Path.Combine(AppContext.BaseDirectory, "Data", "ScanMachines") + Path.DirectorySeparatorChar;
        public readonly string Folder = Directory.CreateTempSubdirectory("scanwin-").FullName;
        private readonly string _previousFolder = Environment.CurrentDirectory;

        public StandInComputers()
        {
            Environment.SetEnvironmentVariable("SCANWIN_WMI_MACHINES", Data);
            Environment.CurrentDirectory = Folder;
            // the file package's tool, copied from beside the program to the computer
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "ScanWinAdsk.cmd"), @"AdskLicensingInstHelper list > C:\ProgramData\ScanWin\adsk-licences.json");
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _previousFolder;
            Directory.Delete(Folder, true);
        }
    }

    public class ScanTests : IDisposable
    {
        private readonly StandInComputers _computers = new StandInComputers();

        public void Dispose() => _computers.Dispose();

        private static Computer Scan(string computer, string switches = "")
        {
            Program.ReadCommandLine(Options.Instance, ("-scanall -user CORP\\scanner -password Scan!2024 " + switches).Split(' ', StringSplitOptions.RemoveEmptyEntries));
            Computer comp = null;
            comp = new WmiInventoryScan().InventoryComputer(computer, new CancellationTokenSource(), CancellationToken.None, ref comp);
            Assert.False(comp.ErrorOccurred, comp.ErrorMessage + string.Join("; ", comp.Errors.Select(e => e.Message)));
            return comp;
        }

        [Fact]
        public void Scan_ReadsHardwareAndSoftwareOfIncludedPublishers()
        {
            var comp = Scan("ws01");
            Assert.Equal("WS01", comp.NameFromWMI);
            Assert.Equal("Microsoft Windows 11 Pro", comp.Hardware.OperatingSystem);
            Assert.Equal("Desktop", comp.Hardware.Class);
            Assert.Equal(16, comp.Hardware.CpuLogical);
            Assert.Equal("2.0, 0, 1.59", comp.Hardware.TpmModule.Spec);
            Assert.True(comp.Hardware.MsSCL);
            Assert.Equal(new DateTime(2021, 1, 1), comp.Hardware.OriginalWindowsInstallDate);
            Assert.Equal("10.0.0.21;192.168.1.5;fe80::1", comp.Hardware.IpAddress);
            var install = Assert.Single(comp.SoftwareInstalls);
            Assert.Equal("AutoCAD 2024 - English", install.Product);
            Assert.Equal(new DateTime(2024, 1, 15), install.InstallDate);
            Assert.NotNull(comp.LastSuccessfulScan);
        }

        [Fact]
        public void Scan_SkipsAComputerScannedWithinScanFrequencyUnlessScanAll()
        {
            Program.ReadAppSettings(Options.Instance);
            var scanned = Scan("ws01").LastSuccessfulScan;
            Options.Instance.ScanAll = false;
            Computer comp = null;
            Assert.Equal(scanned, new WmiInventoryScan().InventoryComputer("ws01", new CancellationTokenSource(), CancellationToken.None, ref comp).LastSuccessfulScan);
            Assert.NotEqual(scanned, Scan("ws01").LastSuccessfulScan);
        }

        [Fact]
        public void SqlScan_FindsWmiAndRegistryInstances()
        {
            var comp = Scan("srv01", "-sql");
            Assert.Equal(new[] { "MSSQLSERVER Standard Edition (64-bit)", "SQLEXPRESS Express Edition" },
                comp.SqlInstances.Select(s => s.InstanceName + " " + s.Edition));
        }

        [Fact]
        public void RegistryScan_KeepsThePackagesValues()
        {
            var comp = Scan("ws01", "-registryscan " + StandInComputers.Data + "registry.xml");
            Assert.Equal(new[] { "27000@srv01", "27000@srv01;27000@srv02", "0A1B" },
                comp.RegistryKeys.Where(k => k.Package == "Common Licensing").Select(k => k.Value));
        }

        [Fact]
        public void EnvironmentScan_KeepsPublishersVariables()
        {
            Assert.Equal("ADSKFLEX_LICENSE_FILE", Assert.Single(Scan("ws01", "-environment").EnvironmentVariables).Name);
        }

        [Fact]
        public void SoftwareLogScan_ReadsMsiEventsInTheirLanguage()
        {
            var logs = Scan("ws01", "-softwarelog").SoftwareLogs.Select(l => $"{l.Action}|{l.Publisher}|{l.Product}|{l.Version}");
            Assert.Contains("Install|Autodesk, Inc.|AutoCAD 2024 - English|24.3.61.0", logs);
            Assert.Contains("Uninstall||Autodesk DWG TrueView 2023|24.2.0", logs);
        }

        [Fact]
        public void FilePackageScan_CopiesRunsFindsDecodesAndCleansUp()
        {
            var comp = Scan("ws01", "-processes -filepackage " + StandInComputers.Data + "files.xml");
            var file = Assert.Single(comp.Files, f => f.Description == "Installer Helper");
            Assert.Equal("400-87654321", Assert.Single(file.DecodedContents).Serial);
            Assert.Contains(comp.RunningProcesses, p => p.Name == "ScanWinAdsk.cmd");
            Assert.False(File.Exists(@"\\ws01\C$\Windows\Temp\ScanWinAdsk.cmd"));
        }

        [Fact]
        public void SerialNumberScan_ReadsRegistryPackagesAndDecodedFiles()
        {
            var comp = Scan("ws01", "-serials -registrypackage " + StandInComputers.Data + "registry.xml -filepackage " + StandInComputers.Data + "files.xml");
            Assert.Equal(new[] { "400-12345678", "400-87654321" }, comp.SerialNumbers.Select(s => s.Serial).OrderBy(s => s));
        }

        [Fact]
        public void AntivirusScan_DecodesProductState()
        {
            Assert.Equal(new[] { "Windows Defender True True", "Contoso AV False False" },
                Scan("ws01", "-antivirus").AntiVirusProducts.Select(a => $"{a.Name} {a.Enabled} {a.UpToDate}"));
        }

        [Fact]
        public void RunningProcessScan_LeavesOutWindowsProcesses()
        {
            var processes = Scan("ws01", "-processes").RunningProcesses;
            Assert.Equal("/product ACAD", Assert.Single(processes, p => p.Name == "acad.exe").CommandLine);
            Assert.DoesNotContain(processes, p => p.Name == "svchost.exe");
        }

        [Fact]
        public void FailedScanStep_LeavesTheComputerWithoutASuccessfulScan()
        {
            // a process that the computer lists without its creation date
            File.WriteAllText("ws-failed01.json", @"{ ""Classes"": { ""root\\cimv2"": { ""Win32_Process"": [ { ""Name"": ""app.exe"", ""ProcessId"": 10, ""ParentProcessId"": 1 } ] } } }");
            Environment.SetEnvironmentVariable("SCANWIN_WMI_MACHINES", _computers.Folder);
            Program.ReadCommandLine(Options.Instance, new[] { "-scanall", "-processes", "-user", @"CORP\scanner", "-password", "Scan!2024" });
            Computer comp = null;
            comp = new WmiInventoryScan().InventoryComputer("ws-failed01", new CancellationTokenSource(), CancellationToken.None, ref comp);

            Assert.StartsWith("Error collecting RunningProcess", comp.ErrorMessage);
            Assert.Null(comp.LastSuccessfulScan);
        }

        [Fact]
        public void FlexLmScan_ReadsTheLicenceFileOfLmgrd()
        {
            var server = Assert.Single(Scan("srv01", "-processes -flexlm").FlexLmLicenseServers);
            Assert.Equal("adskflex.exe", server.VendorProcess);
            Assert.Contains(server.LicenseFileServerEntries, e => e.ValueType == LicenseValueType.LicenseServer && e.Value == "27000@SRV01");
        }

        [Fact]
        public void SoftwareLastUsedScan_ReadsPrefetchFiles()
        {
            var usage = Assert.Single(Scan("ws01", "-lastused").SoftwareLastUsed);
            Assert.Equal(new DateTime(2024, 5, 14, 9, 30, 0), usage.LastUsed);
            Assert.Equal("Autodesk, Inc.", usage.Publisher);
        }

        [Fact]
        public void NetworkAdapterScan_JoinsAdapterAndConfiguration()
        {
            var adapter = Assert.Single(Scan("ws01", "-networkadapters").Hardware.NetworkAdapters);
            Assert.Equal("10.0.0.21", adapter.IPs);
            Assert.True(adapter.IsPhysical);
        }

        [Fact]
        public void DiskScan_MarksTheBootDisk()
        {
            var disk = Assert.Single(Scan("ws01", "-disks").Hardware.Disks);
            Assert.True(disk.IsBoot);
            Assert.Equal(511101108224UL, disk.Size);
        }

        [Fact]
        public void SiemensScan_CollectsSiemensFilesBesideTheFoundOnes()
        {
            var files = Scan("srv01", "-siemens -filepackage " + StandInComputers.Data + "files.xml").Files;
            var names = files.Select(f => f.FileName).ToList();
            Assert.Contains("ugslmd.log", names);
            Assert.Contains("splm_old.dat", names);
            Assert.DoesNotContain("adskflex.log", names);
            // FlexLM licence files of other vendors, and text that is no licence, are taken out
            Assert.DoesNotContain("adsk_other.lic", names);
            Assert.DoesNotContain("readme.txt", names);
            // the package's licence file, found again by the sweep, still has its vendor daemon
            Assert.Contains(files.Single(f => f.FileName == "splm8.lic").DecodedContents, d => d.Description == "VendorDaemon" && d.Product == "ugslmd");
        }
    }
}
