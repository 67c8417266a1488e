using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WELVAVEX.Common.Utilities.Helpers;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public class Options : IOptions
    {
        private static Options _options;

        // Options that support the command-line directly - you check for not null otherwise you specified the option
            
        public string ComputerName { get; set; }

        public string DeviceFile { get; set; }

        public string AdDomain { get; set; }

        public string ExclusionsFile { get; set; }

        public string DiscoveryIpRange { get; set; }

        public bool DiscoveryFromSingleComputer
        {
            get
            {
                return (!string.IsNullOrEmpty(this.ComputerName));
            }
        }

        public bool DiscoveryFromDeviceFile
        {
            get
            {
                return (!string.IsNullOrEmpty(this.DeviceFile));
            }
        }

        public bool DiscoveryFromAd
        {
            get
            {
                return (!string.IsNullOrEmpty(this.AdDomain));
            }
        }

        public bool DiscoveryFromIpRange
        {
            get
            {
                return !string.IsNullOrEmpty(this.DiscoveryIpRange);
            }
        }

        public bool InventoryRequested
        {
            get
            {
                return (!(this.AdDomain == null) || !(this.DeviceFile == null) || !(this.ComputerName == null));
            }
        }

        public string BaseFileName { get; set; }

        public bool ExportReports { get; set; }

        public bool ExportCollectedFiles { get; set; }

        public bool IncludeMrNfo { get; set; }

        public bool ZipExport { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public bool ScanAll { get; set; }

        public List<string> RegistryPackageFiles { get; private set; }

        public List<string> FilePackageFiles { get; private set; }

        public bool FilePackageScan
        {
            get
            {
                return (FilePackageFiles.Any());
            }
        }

        public bool RegistryPackageScan
        {
            get
            {
                return (RegistryPackageFiles.Any());
            }
        }

        public string ImportDataStoresPath { get; set; }

        public bool ImportDataStores
        {
            get
            {
                return !string.IsNullOrEmpty(this.ImportDataStoresPath);
            }
        }


        public bool SoftwareLogScan { get; set; }

        public string ExchangeDomain { get; set; }

        public bool SqlEditionScan { get; set; }


        public bool ExchangeInventoryRequested
        {
            get
            {
                return (!String.IsNullOrEmpty(ExchangeDomain));
            }
        }

        public bool SoftwareLastUsedScan { get; set; }

        public bool AntivirusScan { get; set; }

        public bool RunningProcessScan { get; set; }

        public bool EnvironmentVariableScan { get; set; }

        public bool NetworkAdapterScan { get; set; }

        public bool DisksScan { get; set; }

        public List<string> RegistryScanFiles { get; private set; }

        public bool RegistryScan
        {
            get
            {
                return RegistryScanFiles.Any();
            }
        }

        public bool FlexLmScan { get; set; }

        public bool SerialNumberScan { get; set; }

        public bool DiscoverOnly { get; set; }

        public bool DisplayUsage { get; set; }

        public bool Maintenance_RemoveUnscannedComputers { get; set; }

        public int Maintenance_RemoveOldComputers { get; set; }

        public int AppSetting_AdMaxAge { get; set; }

        public int AppSetting_MaxThreads { get; set; }

        public int AppSetting_ScanFrequency { get; set; }

        public int AppSetting_ScanTimeout { get; set; }

        public int AppSetting_ScreenLogLevel { get; set; }

        public string AppSetting_DataStorePath { get; set; }

        public bool AppSetting_PerComputerDataStore { get; set; }

        public bool SiemensFileCollectionScan { get; set; }

        public bool AppSetting_ForceWmiInstrumentation { get; set; }

        public int AppSetting_ExportLastSeenDays { get; set; }

        public bool AppSetting_PingFileDiscoveredDevices { get; set; }

        public int AppSetting_ScanBatchSize { get; set; }

        public bool AppSetting_SaveAfterEachScanBatch { get; set; }

        public bool CancelInProgressScan { get; set; }

        public bool DiscoveryRequested()
        {
            return (this.DiscoveryFromIpRange || this.DiscoveryFromAd || this.DiscoveryFromDeviceFile || this.DiscoveryFromSingleComputer);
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

            DiscoverOnly = false;
        }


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


        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            if (!string.IsNullOrEmpty(ComputerName))
                result.AppendLine("Computer      : " + ComputerName);

            if (!string.IsNullOrEmpty(DeviceFile))
                result.AppendLine("Computer List : " + DeviceFile);

            if (!string.IsNullOrEmpty(AdDomain))
                result.AppendLine("Domain        : " + AdDomain);

            if (!string.IsNullOrEmpty(UserName))
                result.AppendLine("User          : " + UserName);

            result.AppendLine("AppSetting_AdMaxAge                   : " + this.AppSetting_AdMaxAge.ToString());
            result.AppendLine("AppSetting_MaxThreads                 : " + this.AppSetting_MaxThreads.ToString());
            result.AppendLine("AppSetting_ScanFrequency              : " + this.AppSetting_ScanFrequency.ToString());
            result.AppendLine("AppSetting_ScanTimeout                : " + this.AppSetting_ScanTimeout.ToString());
            result.AppendLine("AppSetting_ScreenLogLevel             : " + this.AppSetting_ScreenLogLevel.ToString());
            result.AppendLine("AppSetting_DataStorePath              : " + this.AppSetting_DataStorePath);
            result.AppendLine("AppSetting_PerComputerDataStore       : " + this.AppSetting_PerComputerDataStore.ToString());
            result.AppendLine("AppSetting_ForceWmiInstrumentation    : " + this.AppSetting_ForceWmiInstrumentation.ToString());
            result.AppendLine("AppSetting_ExportLastSeenDays         : " + this.AppSetting_ExportLastSeenDays.ToString());
            result.AppendLine("AppSetting_PingFileDiscoveredDevices  : " + this.AppSetting_PingFileDiscoveredDevices.ToString());
            result.AppendLine("AppSetting_ScanBatchSize              : " + this.AppSetting_ScanBatchSize.ToString());
            result.AppendLine("AppSetting_SaveAfterEachScanBatch     : " + this.AppSetting_SaveAfterEachScanBatch.ToString());

            return result.ToString();
        }
    }

}
