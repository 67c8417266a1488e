using System;
using System.IO;
using System.Linq;
using WELVAVEX.Common.WMI;
using WELVAVEX.Common.WMI.Common;
using WELVAVEX.Common.WMI.Common.Enums;
using Xunit;

namespace ScanWin.Tests
{
    // Through the WMI class against the stand-in computers of Data/Machines; the current directory is a scratch
    // folder (the admin share as .NET on Linux sees it)
    public class WmiTests : IDisposable
    {
        private readonly string _directory = Directory.CreateTempSubdirectory("wmi").FullName;
        private readonly string _currentDirectory = Environment.CurrentDirectory;
        private readonly string _machines = Environment.GetEnvironmentVariable("SCANWIN_WMI_MACHINES");

        public WmiTests()
        {
            Environment.SetEnvironmentVariable("SCANWIN_WMI_MACHINES", Path.Combine(AppContext.BaseDirectory, "Data", "Machines"));
            Environment.CurrentDirectory = _directory;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _currentDirectory;
            Environment.SetEnvironmentVariable("SCANWIN_WMI_MACHINES", _machines);
            Directory.Delete(_directory, true);
        }

        private static WMI Connect()
        {
            return new WMI(WmiLibrary.Auto, "wmitest01", null, @"CORP\scanner", "s3cret");
        }

        [Fact]
        public void Connect_UnknownComputerOrWrongPassword_RefusedWithMessage_HostnameTriedNext()
        {
            var unknown = new WMI(WmiLibrary.Auto, "nosuchpc", null, @"CORP\scanner", "s3cret");
            Assert.False(unknown.CanConnect);
            Assert.Contains("RPC server is unavailable", unknown.ConnectMessage);

            var wrong = new WMI(WmiLibrary.Auto, "wmitest01", null, @"CORP\scanner", "wrong");
            Assert.False(wrong.CanConnect);
            Assert.Contains("Access is denied", wrong.ConnectMessage);

            var wmi = new WMI(WmiLibrary.Auto, "nosuchpc", "wmitest01", "scanner@corp.local", "s3cret");
            Assert.True(wmi.CanConnect && !wmi.IsLocalComputer);
            Assert.Equal("WMITEST01", wmi.ComputerName);
            Assert.Equal("corp.local", wmi.DomainName);
        }

        [Fact]
        public void Queries_RenderArraysAndDates_ClassesAndNamespacesExist_MissingClassLogged()
        {
            var wmi = Connect();

            var ip = Assert.Single(wmi.GetWmiProperties("Select IPAddress from Win32_NetworkAdapterConfiguration").Properties);
            Assert.Equal("10.0.0.5;fe80::1", ip.GetStringValue("IPAddress"));
            var os = wmi.GetWmiProperties("Select InstallDate from Win32_OperatingSystem").Properties[0];
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), os.GetDateTimeValue("InstallDate"));

            Assert.Empty(wmi.GetWmiProperties("Root/WMI", "Select SystemSKU from MS_SystemInformation").Properties);
            Assert.Equal(WmiLogLevel.Warning, Assert.Single(wmi.WmiLog).Level);

            Assert.True(wmi.WmiClassExists("Win32_Process"));
            Assert.False(wmi.WmiClassExists(@"root\SecurityCenter2", "AntivirusProduct"));
            Assert.True(wmi.WmiNamespaceExists(@"root\Microsoft\SqlServer"));
            Assert.False(wmi.WmiNamespaceExists(@"root\SecurityCenter2"));
        }

        [Fact]
        public void SqlAdvancedProperties_OneInstanceEach_NewestNamespaceFirst()
        {
            var sqls = Connect().GetSqlAdvancedProperties().SqlInstances;

            Assert.Equal(2, sqls.Count);
            var sql = sqls.Single(x => x.InstanceName == "MSSQLSERVER");
            Assert.Equal("Standard Edition", sql.Edition);
            Assert.True(sql.IsClustered);
            Assert.Equal("15.0.2000.5", sqls.Single(x => x.InstanceName == "MSSQL$EXP").Version);
        }

        [Fact]
        public void RegistryValues_SubKeysToDepth_EveryValueWhenNoneNamed_UsersHive()
        {
            var wmi = Connect();
            const string uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

            string[] Names(RegHive hive, ushort depth) => wmi.GetRegistryValues(hive, uninstall, true, depth, new RegProperty("DisplayName"))
                .WmiRegResultItems.Select(x => (string)x.GetRegKeyValue("DisplayName")).ToArray();
            Assert.Equal(new[] { "Alpha" }, Names(RegHive.HKEY_LOCAL_MACHINE, 1));
            Assert.Equal(new[] { "Alpha", "Deep" }, Names(RegHive.HKEY_LOCAL_MACHINE, 2));
            Assert.Equal(new[] { "User app" }, Names(RegHive.HKEY_USERS, 1));
            Assert.Equal(24u, wmi.GetRegistryValues(RegHive.HKEY_LOCAL_MACHINE, uninstall + "{A}", false).WmiRegResultItems[0].GetRegKeyValue("VersionMajor"));

            var lic = Assert.Single(wmi.GetRegistryValues(RegHive.HKEY_LOCAL_MACHINE, @"SOFTWARE\Autodesk\ACAD-7101:409", false).WmiRegResultItems);
            Assert.Equal(@"HKEY_LOCAL_MACHINE\SOFTWARE\Autodesk\ACAD-7101:409", lic.RegKey);
            Assert.Equal(5, lic.RegResultKeys.Count);
            Assert.Equal(new byte[] { 1, 2 }, (byte[])lic.GetRegKeyValue("Bin"));
            Assert.Equal(new[] { "a", "b" }, (string[])lic.GetRegKeyValue("Multi"));
        }

        [Fact]
        public void FindRegs_DecodesValues_MandatoryKeyInOneLocaleOrPackageLeftOut_GivesSerials()
        {
            var wmi = Connect();
            var regs = new RegsToFind();
            var properties = new[] { new RegProperty("Serial"), new RegProperty("Server", "NetworkType", RegDecode.AutodeskNetworkType) }.ToList();
            foreach (var locale in new[] { "407", "409" })
                regs.Add("Autodesk", "AutoCAD", RegHive.HKEY_LOCAL_MACHINE, @"SOFTWARE\Autodesk\ACAD-7101:" + locale, true, properties);
            regs.Add("Autodesk", "Missing", RegHive.HKEY_LOCAL_MACHINE, @"SOFTWARE\Autodesk\ACAD-7101:409", false, properties);
            regs.Add("Autodesk", "Missing", RegHive.HKEY_LOCAL_MACHINE, @"SOFTWARE\Autodesk\Gone", true, properties);

            var found = wmi.FindRegs(regs);

            var item = Assert.Single(found.RegPackageWmiRegResultItems);
            Assert.Equal("AutoCAD", item.Package);
            Assert.Contains(wmi.WmiLog, x => x.Message.Contains(@"SOFTWARE\Autodesk\Gone"));
            var serial = Assert.Single(WMI.GetWmiSerialNumbers(found).SerialNumbers);
            Assert.Equal("123-45678901", serial.Serial);
            Assert.Equal("Single License Server", serial.Type);
        }

        [Fact]
        public void FindFiles_WildcardsAndRecursion_CollectsDecodesAndDeletes()
        {
            var wmi = Connect();
            var files = new WmiFilesToFind();
            files.Add("Flexera", "Licence", "C:", @"\ProgramData\FLEXlm", "a_*", "lic", true, false, FileDecode.None, false, true, 1);
            files.Add("Flexera", "Server", "C:", @"\ProgramData\FLEXlm\", "license", "dat", true, true, FileDecode.FlexLMLicense);

            var found = wmi.FindFiles(files, FindFilesMethod.WmiCimDatafileSearch).Files;

            Assert.Equal(new[] { @"C:\ProgramData\FLEXlm\sub\a_1.lic", @"C:\ProgramData\FLEXlm\license.dat" }, found.Select(x => x.FullPath()));
            Assert.Equal(files.Files[0].Id, found[0].Id);
            Assert.Equal("one", found[0].FileContents);
            Assert.Contains(found[1].DecodedContents, x => x.Description == "LicenseServer" && x.Product == "27000@lic1");
            Assert.False(File.Exists(@"\\wmitest01\C$\ProgramData\FLEXlm\license.dat"));
            Assert.Single(wmi.FindFiles(files).Files);
        }

        [Fact]
        public void PrefetchFiles_ReadLocally_ExecutableDetailsOrGone()
        {
            static string Prefetch(string exe, string path) => "base64:" + Convert.ToBase64String(
                PrefetchTests.Build(30, exe, @"\VOLUME{01d2-1a2b}" + path, new DateTime(2024, 5, 1, 0, 0, 0, DateTimeKind.Utc)));
            var machines = Directory.CreateDirectory(Path.Combine(_directory, "machines")).FullName;
            File.WriteAllText(Path.Combine(machines, "localhost.json"), $@"{{ ""Files"": {{
                ""C:\\Windows\\Prefetch\\ACAD.EXE-1A.pf"": ""{Prefetch("ACAD.EXE", @"\PROGRAM FILES\AUTODESK\ACAD.EXE")}"",
                ""C:\\Windows\\Prefetch\\OLD.EXE-2B.pf"": ""{Prefetch("OLD.EXE", @"\PROGRAM FILES\GONE\OLD.EXE")}"",
                ""C:\\Program Files\\Autodesk\\acad.exe"": {{ ""Manufacturer"": ""Autodesk"", ""FileSize"": 1234 }} }} }}");
            Environment.SetEnvironmentVariable("SCANWIN_WMI_MACHINES", machines);

            var files = new WMI(WmiLibrary.Auto, ".", null, null, null).GetPrefetchFiles().OrderBy(x => x.FileName).ToList();

            Assert.Equal(2, files.Count);
            Assert.True(files[0].FileExists);
            Assert.Equal(@"C:\Program Files\Autodesk\acad.exe", files[0].FilePath);
            Assert.Equal("Autodesk", files[0].Publisher);
            Assert.Equal(1234L, files[0].FileSize);
            Assert.Equal(new DateTime(2024, 5, 1), files[0].LastUsed);
            Assert.False(files[1].FileExists);
            Assert.Equal(@"\PROGRAM FILES\GONE\OLD.EXE", files[1].FilePath);
        }
    }
}
