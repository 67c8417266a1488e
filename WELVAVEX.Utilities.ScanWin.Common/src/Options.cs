using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WELVAVEX.Common.Utilities.Helpers;

namespace WELVAVEX.Utilities.ScanWin.Common
{
    /// <summary>
    /// Holds process-wide settings. The constructor is private, so the only instance comes from
    /// Instance, which creates it on first access.
    /// </summary>
    public class Options : IOptions
    {
        private static Options _options;
        // Inventory requested
        public string ComputerName { get; set; }
        public string DeviceFile { get; set; }
        public string AdDomain { get; set; }
        public string ExclusionsFile { get; set; }
        public string DiscoveryIpRange { get; set; }
        /// <summary>
        /// The Discovery* flags treat an empty string the same as an unset value.
        /// </summary>
        public bool DiscoveryFromSingleComputer => !string.IsNullOrEmpty(ComputerName);
        public bool DiscoveryFromDeviceFile => !string.IsNullOrEmpty(DeviceFile);
        public bool DiscoveryFromAd => !string.IsNullOrEmpty(AdDomain);
        public bool DiscoveryFromIpRange => !string.IsNullOrEmpty(DiscoveryIpRange);
        /// <summary>
        /// Unlike the Discovery* flags, this tests only for null, so an empty string still counts
        /// as a request. An IP range alone does not count.
        /// </summary>
        public bool InventoryRequested => AdDomain != null || DeviceFile != null || ComputerName != null;
        // Output files
        public string BaseFileName { get; set; }
        public bool ExportReports { get; set; }
        public bool ExportCollectedFiles { get; set; }
        public bool IncludeMrNfo { get; set; }
        public bool ZipExport { get; set; }
        // Credentials
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool ScanAll { get; set; }
        public List<string> RegistryPackageFiles { get; private set; }
        public List<string> FilePackageFiles { get; private set; }
        public string ImportDataStoresPath { get; set; }
        public bool SoftwareLogScan { get; set; }
        public string ExchangeDomain { get; set; }
        public bool SqlEditionScan { get; set; }
        public bool SoftwareLastUsedScan { get; set; }
        public bool AntivirusScan { get; set; }
        public bool RunningProcessScan { get; set; }
        public bool EnvironmentVariableScan { get; set; }
        public bool NetworkAdapterScan { get; set; }
        public bool DisksScan { get; set; }
        public List<string> RegistryScanFiles { get; private set; }
        public bool FlexLmScan { get; set; }
        public bool SerialNumberScan { get; set; }
        /// <summary>
        /// The package lists are created in the constructor and only this class can replace them,
        /// so these Any() checks never see null.
        /// </summary>
        public bool FilePackageScan => FilePackageFiles.Any();
        public bool RegistryPackageScan => RegistryPackageFiles.Any();
        public bool ImportDataStores => !string.IsNullOrEmpty(ImportDataStoresPath);
        public bool ExchangeInventoryRequested => !string.IsNullOrEmpty(ExchangeDomain);
        public bool RegistryScan => RegistryScanFiles.Any();
        // Support
        public bool DisplayUsage { get; set; }
        // Overwriteable Settings
        public bool Maintenance_RemoveUnscannedComputers { get; set; }
        public int Maintenance_RemoveOldComputers { get; set; }
        public int AppSetting_AdMaxAge { get; set; }
        public int AppSetting_MaxThreads { get; set; }
        public int AppSetting_ScanFrequency { get; set; }
        public int AppSetting_ScanTimeout { get; set; }
        public int AppSetting_ScreenLogLevel { get; set; }
        public string AppSetting_DataStorePath { get; set; }
        public bool AppSetting_PerComputerDataStore { get; set; }
        public bool AppSetting_ForceWmiInstrumentation { get; set; }
        public int AppSetting_ExportLastSeenDays { get; set; }
        public bool CancelInProgressScan { get; set; }
        /// <summary>
        /// True when at least one of the four discovery sources is set to a non-empty value.
        /// </summary>
        public bool DiscoveryRequested()
        {
            return DiscoveryFromIpRange
            || DiscoveryFromAd
            || DiscoveryFromDeviceFile
            || DiscoveryFromSingleComputer;
        }

        public static Options Instance
        {
            get
            {
                if (_options == null)
                {
                    _options = new Options();
                }
                return _options;
            }
        }

        private Options()
        {
            DisplayUsage = false;
            ExportReports = false;
            ExportCollectedFiles = false;
            AppSetting_ScreenLogLevel = 3;
            Maintenance_RemoveUnscannedComputers = false;
            Maintenance_RemoveOldComputers = -1;
            IncludeMrNfo = false;
            SoftwareLogScan = false;
            SqlEditionScan = false;
            CancelInProgressScan = false;
            DisksScan = false;
            NetworkAdapterScan = false;
            EnvironmentVariableScan = false;
            RunningProcessScan = false;
            AntivirusScan = false;
            SoftwareLastUsedScan = false;
            FlexLmScan = false;
            RegistryPackageFiles = new List<string>();
            FilePackageFiles = new List<string>();
            RegistryScanFiles = new List<string>();
            ZipExport = false;
        }
        /// <summary>
        /// Null or empty names are ignored. A name already in the list, compared ignoring case
        /// under the invariant culture, is not added twice. The two methods below follow the same
        /// rule.
        /// </summary>
        public void AddRegistryScanPackage(string package)
        {
            if (string.IsNullOrEmpty(package))
                return;
            if (!RegistryScanFiles.Contains(package, StringComparison.InvariantCultureIgnoreCase))
                RegistryScanFiles.Add(package);
        }
        public void AddRegistryPackage(string package)
        {
            if (string.IsNullOrEmpty(package))
                return;
            if (!RegistryPackageFiles.Contains(package, StringComparison.InvariantCultureIgnoreCase))
                RegistryPackageFiles.Add(package);
        }
        public void AddFilePackage(string package)
        {
            if (string.IsNullOrEmpty(package))
                return;
            if (!FilePackageFiles.Contains(package, StringComparison.InvariantCultureIgnoreCase))
                FilePackageFiles.Add(package);
        }

        /// <summary>
        /// The Computer line is always written, even when empty. The user and list lines appear
        /// only when set, and the password is never included.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("Computer     : " + ComputerName);
            if (!string.IsNullOrEmpty(UserName))
            {
                sb.AppendLine("User         : " + UserName);
            }
            if (!string.IsNullOrEmpty(DeviceFile))
            {
                sb.AppendLine("Computer List: " + DeviceFile);
            }
            return sb.ToString();
        }
    }
}
