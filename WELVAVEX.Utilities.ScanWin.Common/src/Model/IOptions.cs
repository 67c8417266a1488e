using System.Collections.Generic;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    /// <summary>
    /// Settings for one run; members in the first region are loaded from the config file.
    /// </summary>
    public interface IOptions
    {
        #region Apps Settings from config file

        string AdDomain { get; set; }
        int AppSetting_AdMaxAge { get; set; }
        string AppSetting_DataStorePath { get; set; }
        int AppSetting_ExportLastSeenDays { get; set; }
        bool AppSetting_ForceWmiInstrumentation { get; set; }
        int AppSetting_MaxThreads { get; set; }
        bool AppSetting_PerComputerDataStore { get; set; }
        int AppSetting_ScanFrequency { get; set; }
        int AppSetting_ScanTimeout { get; set; }
        int AppSetting_ScreenLogLevel { get; set; }

        bool AppSetting_PingFileDiscoveredDevices { get; set; }
        int AppSetting_ScanBatchSize { get; set; }
        bool AppSetting_SaveAfterEachScanBatch { get; set; }

        #endregion

        string BaseFileName { get; set; } // default filename base for import and export

        //which computers we'll scan - at most one may be set by the user
        string ComputerName { get; set; }
        string DeviceFile { get; set; }
        /// <summary>
        /// No setter is declared for the Discovery flags, so callers can read them but not choose a
        /// discovery source directly.
        /// </summary>
        bool DiscoveryFromAd { get; }
        bool DiscoveryFromDeviceFile { get; }
        bool DiscoveryFromIpRange { get; }
        bool DiscoveryFromSingleComputer { get; }
        string DiscoveryIpRange { get; set; }

        //General
        bool DisplayUsage { get; set; }

        // discovery switches
        string ExchangeDomain { get; set; }

        bool ExchangeInventoryRequested { get; }

        // scan paramters
        string ExclusionsFile { get; set; }

        // export options
        bool ExportCollectedFiles { get; set; }
        bool ExportReports { get; set; }
        /// <summary>
        /// The package lists are read-only here; the interface adds names only through its
        /// Add...Package methods.
        /// </summary>
        List<string> FilePackageFiles { get; }
        bool FilePackageScan { get; }
        bool ImportDataStores { get; }
        string ImportDataStoresPath { get; set; }
        bool IncludeMrNfo { get; set; }
        bool InventoryRequested { get; }

        int Maintenance_RemoveOldComputers { get; set; }
        bool Maintenance_RemoveUnscannedComputers { get; set; }

        string Password { get; set; }

        List<string> RegistryPackageFiles { get; }

        bool RegistryPackageScan { get; }

        bool ScanAll { get; set; }
        bool SoftwareLastUsedScan { get; set; }
        bool SoftwareLogScan { get; set; }
        bool SqlEditionScan { get; set; }
        string UserName { get; set; }
        bool CancelInProgressScan { get; set; }
        bool AntivirusScan { get; set; }

        bool RunningProcessScan { get; set; }

        bool EnvironmentVariableScan { get; set; }

        bool NetworkAdapterScan { get; set; }
        bool DisksScan { get; set; }

        /// <summary>
        /// Unlike the other scan switches, RegistryScan has no setter; it sits beside
        /// RegistryScanFiles and AddRegistryScanPackage.
        /// </summary>
        bool RegistryScan { get; }

        List<string> RegistryScanFiles { get; }

        bool FlexLmScan { get; set; }

        bool SerialNumberScan { get; set; }

        bool DiscoverOnly { get; set; }

        bool SiemensFileCollectionScan { get; set; }

        bool DiscoveryRequested();

        string ToString();

        void AddRegistryScanPackage(string package); //e.g. XRAY
        void AddRegistryPackage(string package); //e.g. XRAY
        void AddFilePackage(string package); //e.g. XRAY
        bool ZipExport { get; set; }
    }
}
