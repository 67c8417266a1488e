using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Logger.Serilog;
using WELVAVEX.Utilities.ScanWin.Common.Model;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    /// <summary>
    /// Exports the data store: one CSV report per section of the computer model, and the collected files
    /// </summary>
    public class Reports : IReports
    {
        private const string SOURCE = "Reports";
        private const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";

        private readonly ILogger _logger;
        private readonly IOptions _options;
        private readonly IDataStore _datastore;

        public Reports()
        {
            _logger = Serilogger.Instance;
            _options = Options.Instance;
            _datastore = DataStore.Instance;
        }

        #region Public Methods

        public int SaveReports(string baseFileName)
        {
            var computers = GetExportComputers();
            var saved = 0;

            var folder = Path.GetDirectoryName(Path.GetFullPath(baseFileName));
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);

            saved += SaveReport(baseFileName, "Computers",
                new[] { "DiscoveryName", "DiscoverySource", "NameFromWMI", "ConnectedIpAddress", "ScanStart", "ScanFinish", "LastSuccessfulScan", "ErrorOccurred", "ErrorMessage", "ScannerVersion",
                    "Make", "Model", "Class", "Virtual", "VirtualisationType", "SerialNumber", "SystemSku", "OperatingSystem", "OsVersion", "ServicePack", "Domain", "IpAddress",
                    "CpuName", "CpuManufacturer", "CpuCount", "CpuCores", "CpuLogical", "CoreThreads", "CpuSpeed", "MultiThreading", "RamInBytes", "User", "Battery", "LastSeenDate",
                    "BiosDate", "WindowsInstallDate", "OriginalWindowsInstallDate", "BootTime", "HyperVEnabled", "LcidCode", "TimeZone", "MsSCL", "TpmPresent", "TpmVersion",
                    "AdEnabled", "AdLastLogonDate", "AdDistinguishedName", "AdDescription", "AdLocation" },
                computers, c => new[]
                {
                    new object[] { c.DiscoveryName, c.DiscoverySource, c.NameFromWMI, c.ConnectedIpAddress, c.ScanStart, c.ScanFinish, c.LastSuccessfulScan, c.ErrorOccurred, c.ErrorMessage, c.ScannerVersion,
                        c.Hardware.Make, c.Hardware.Model, c.Hardware.Class, c.Hardware.IsVirtualString, c.Hardware.VirtualisationType, c.Hardware.SerialNumber, c.Hardware.SystemSku,
                        c.Hardware.OperatingSystem, c.Hardware.OsVersion, c.Hardware.ServicePack, c.Hardware.Domain, c.Hardware.IpAddress,
                        c.Hardware.CpuName, c.Hardware.CpuInfo?.Manufacturer, c.Hardware.CpuCount, c.Hardware.CpuCores, c.Hardware.CpuLogical, c.Hardware.CoreThreads, c.Hardware.CpuSpeed,
                        c.Hardware.MultiThreadingString, c.Hardware.RamInBytes, c.Hardware.User, c.Hardware.Battery, c.Hardware.LastSeenDate,
                        c.Hardware.BiosDate, c.Hardware.WindowsInstallDate, c.Hardware.OriginalWindowsInstallDate, c.Hardware.BootTime, c.Hardware.HyperVEnabled, c.Hardware.LcidCode,
                        c.Hardware.TimeZone, c.Hardware.MsSCL, c.Hardware.TpmModule?.IsPresent, c.Hardware.TpmModule?.Version,
                        c.ActiveDirectory?.IsEnabled, c.ActiveDirectory?.LastLogonDate, c.ActiveDirectory?.DistinguishedName, c.ActiveDirectory?.Description, c.ActiveDirectory?.Location }
                });

            saved += SaveReport(baseFileName, "NetworkAdapters",
                new[] { "Index", "Manufacturer", "Name", "MAC", "IPs", "Subnet", "Gateway", "DHCP", "DNS", "IsPhysical", "IsEnabled" },
                computers, c => c.Hardware.NetworkAdapters.Select(n => new object[] { n.Index, n.Manufacturer, n.Name, n.MAC, n.IPs, n.Subnet, n.Gateway, n.DHCP, n.DNS, n.IsPhysical, n.IsEnabled }));

            saved += SaveReport(baseFileName, "Disks",
                new[] { "Device", "Serial", "Size", "Free", "IsBoot" },
                computers, c => c.Hardware.Disks.Select(d => new object[] { d.Device, d.Serial, d.Size, d.Free, d.IsBoot }));

            saved += SaveReport(baseFileName, "VirtualMachines",
                new[] { "Name", "Enabled", "vCpuCount", "InstallDate", "ChangedDate" },
                computers, c => c.VirtualMachines.Select(v => new object[] { v.Name, v.Enabled, v.vCpuCount, v.InstallDate, v.ChangedDate }));

            saved += SaveReport(baseFileName, "WindowsInstalls",
                new[] { "Name", "Product", "Edition", "Build", "InstallDate" },
                computers, c => c.WindowsInstalls.Select(w => new object[] { w.Name, w.Product, w.Edition, w.Build, w.InstallDate }));

            saved += SaveReport(baseFileName, "SoftwareInstalls",
                new[] { "Publisher", "Product", "Version", "InstallDate", "InstallPath", "ScanDate" },
                computers, c => c.SoftwareInstalls.Select(s => new object[] { s.Publisher, s.Product, s.Version, s.InstallDate, s.InstallPath, s.ScanDate }));

            saved += SaveReport(baseFileName, "SoftwareLogs",
                new[] { "Date", "Action", "Publisher", "Product", "Version", "User" },
                computers, c => c.SoftwareLogs.Select(s => new object[] { s.Date, s.Action, s.Publisher, s.Product, s.Version, s.User }));

            saved += SaveReport(baseFileName, "SoftwareLastUsed",
                new[] { "Publisher", "Product", "Version", "Description", "FileName", "FilePath", "FileExists", "FileSize", "LastUsed", "PrefetchFileName" },
                computers, c => c.SoftwareLastUsed.Select(s => new object[] { s.Publisher, s.Product, s.Version, s.Description, s.FileName, s.FilePath, s.FileExists, s.FileSize, s.LastUsed, s.PrefetchFileName }));

            saved += SaveReport(baseFileName, "SqlInstances",
                new[] { "InstanceName", "Product", "Edition", "Version", "ServicePack", "LanguageCode", "IsClustered", "InstallPath", "DataPath", "ScanDate" },
                computers, c => c.SqlInstances.Select(s => new object[] { s.InstanceName, s.ProductNameFromVersion, s.Edition, s.Version, s.ServicePack, s.LanguageCode, s.IsClustered, s.InstallPath, s.DataPath, s.ScanDate }));

            saved += SaveReport(baseFileName, "ExchangeInstances",
                new[] { "Product", "Version", "Edition", "Roles", "ScanDate" },
                computers.Where(c => c.HasExchangeInstance), c => new[] { new object[] { c.ExchangeInstance.Product, c.ExchangeInstance.Version, c.ExchangeInstance.Edition, c.ExchangeInstance.Roles, c.ExchangeInstance.ScanDate } });

            saved += SaveReport(baseFileName, "SerialNumbers",
                new[] { "Publisher", "Description", "Product", "Version", "Serial", "Type", "ProductCode", "BundleCode" },
                computers, c => c.SerialNumbers.Select(s => new object[] { s.Publisher, s.Description, s.Product, s.Version, s.Serial, s.Type, s.ProductCode, s.BundleCode }));

            saved += SaveReport(baseFileName, "Files",
                new[] { "Publisher", "Description", "FilePath", "FileName", "DateFound", "HasFileContents" },
                computers, c => c.Files.Select(f => new object[] { f.Publisher, f.Description, f.FilePath, f.FileName, f.DateFound, f.HasFileContents }));

            saved += SaveReport(baseFileName, "FileDecodedContents",
                new[] { "File", "DecodedContentType", "Product", "Version", "Description", "Serial", "Type", "ProductCode", "BundleCode" },
                computers, c => c.Files.SelectMany(f => f.DecodedContents.Select(d => new object[] { f.GetFullPath(), d.DecodedContentType, d.Product, d.Version, d.Description, d.Serial, d.Type, d.ProductCode, d.BundleCode })));

            saved += SaveReport(baseFileName, "AntiVirusProducts",
                new[] { "Name", "Enabled", "UpToDate" },
                computers, c => c.AntiVirusProducts.Select(a => new object[] { a.Name, a.Enabled, a.UpToDate }));

            saved += SaveReport(baseFileName, "RunningProcesses",
                new[] { "Name", "ExecutablePath", "CommandLine", "ProcessId", "ParentProcessId", "CreationTime" },
                computers, c => c.RunningProcesses.Select(p => new object[] { p.Name, p.ExecutablePath, p.CommandLine, p.ProcessId, p.ParentProcessId, p.CreationTime }));

            saved += SaveReport(baseFileName, "EnvironmentVariables",
                new[] { "Name", "Value" },
                computers, c => c.EnvironmentVariables.Select(e => new object[] { e.Name, e.Value }));

            // one row per licence file entry of a licence server (one row without entry when it has none)
            saved += SaveReport(baseFileName, "FlexLmLicenseServers",
                new[] { "Source", "Process", "VendorProcess", "LicenseFile", "LogFile", "Started", "ValueType", "Value" },
                computers, c => c.FlexLmLicenseServers.SelectMany(l => l.LicenseFileServerEntries.Any()
                    ? l.LicenseFileServerEntries.Select(e => new object[] { l.Source, l.Process, l.VendorProcess, l.LicenseFile, l.LogFile, l.Started, e.ValueType, e.Value })
                    : new[] { new object[] { l.Source, l.Process, l.VendorProcess, l.LicenseFile, l.LogFile, l.Started, null, null } }));

            saved += SaveReport(baseFileName, "RegistryKeys",
                new[] { "Publisher", "Package", "Key", "Name", "Value" },
                computers, c => c.RegistryKeys.Select(r => new object[] { r.Publisher, r.Package, r.Key, r.Name, r.Value }));

            saved += SaveReport(baseFileName, "Errors",
                new[] { "Level", "Source", "Message" },
                computers, c => c.Errors.Select(e => new object[] { e.Level, e.Source, e.Message }));

            _logger.LogMessage(LogTo.FileOnly, MessageLevel.Info, SOURCE, $"Saved {saved} reports of {computers.Count} computers to {baseFileName}-*.csv");
            return saved;
        }

        public int SaveCollectedFiles(string folder)
        {
            var saved = 0;
            foreach (var computer in GetExportComputers().Where(c => c.HasFiles))
            {
                var computerFolder = Path.Combine(folder, SafeName(computer.NameFromWMI ?? computer.DiscoveryName));
                foreach (var file in computer.Files.Where(f => f.HasFileContents))
                {
                    try
                    {
                        // the file's Windows path on the scanned computer, e.g. C:\ProgramData\FLEXlm\license.dat -> C\ProgramData\FLEXlm\license.dat
                        var parts = file.GetFullPath().Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries)
                            .Where(p => p != "." && p != "..")
                            .Select(p => SafeName(p.TrimEnd(':'))).ToArray();
                        var target = Path.Combine(computerFolder, Path.Combine(parts));
                        Directory.CreateDirectory(Path.GetDirectoryName(target));

                        if (file.FileContents is byte[] bytes)
                            File.WriteAllBytes(target, bytes);
                        else
                            File.WriteAllText(target, file.FileContents.ToString());
                        saved++;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogMessage(LogTo.Both, MessageLevel.Error, SOURCE, $"Error saving collected file {file.GetFullPath()} of {computer.DiscoveryDisplayName}: {ex.Message}");
                    }
                }
            }

            _logger.LogMessage(LogTo.FileOnly, MessageLevel.Info, SOURCE, $"Saved {saved} collected files to {folder}");
            return saved;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Computers seen within AppSetting_ExportLastSeenDays (all computers when it is not set); a computer with no date
        /// at all (only discovered) is included
        /// </summary>
        private List<Computer> GetExportComputers()
        {
            var computers = _datastore.Computers.ToList();
            if (_options.AppSetting_ExportLastSeenDays <= 0)
                return computers;

            var oldest = DateTime.UtcNow.AddDays(-_options.AppSetting_ExportLastSeenDays);
            return computers.Where(c => GetLastSeenDate(c) == null || GetLastSeenDate(c) >= oldest).ToList();
        }

        private static DateTime? GetLastSeenDate(Computer computer)
        {
            var dates = new[] { computer.LastSuccessfulScan, computer.ScanFinish, computer.ActiveDirectory?.QueryDate, computer.ExchangeInstance?.ScanDate };
            return dates.Where(d => d != null && d > DateTime.MinValue).Max();
        }

        private int SaveReport(string baseFileName, string section, string[] headers, IEnumerable<Computer> computers, Func<Computer, IEnumerable<object[]>> rows)
        {
            var fileName = baseFileName + "-" + section + ".csv";
            try
            {
                var sb = new StringBuilder();
                sb.AppendLine("Computer," + string.Join(",", headers));
                foreach (var computer in computers)
                    foreach (var row in rows(computer))
                        sb.AppendLine(CsvValue(computer.Name) + "," + string.Join(",", row.Select(CsvValue)));

                File.WriteAllText(fileName, sb.ToString(), new UTF8Encoding(true));
                return 1;
            }
            catch (Exception ex)
            {
                _logger.LogMessage(LogTo.Both, MessageLevel.Error, SOURCE, $"Error saving report {fileName}: {ex.Message}");
                return 0;
            }
        }

        private static string CsvValue(object value)
        {
            string text;
            if (value == null)
                text = string.Empty;
            else if (value is DateTime date)
                text = date.ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
            else
                text = Convert.ToString(value, CultureInfo.InvariantCulture);

            if (text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
                return "\"" + text.Replace("\"", "\"\"") + "\"";
            return text;
        }

        private static string SafeName(string name)
        {
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { ':', '\\', '/' }).ToArray();
            var safe = new StringBuilder();
            foreach (var ch in name ?? "Unknown")
                safe.Append(invalid.Contains(ch) ? '_' : ch);
            return safe.ToString();
        }

        #endregion
    }
}
