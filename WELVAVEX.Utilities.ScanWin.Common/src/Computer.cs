using System;
using System.Collections.Generic;
using System.Linq;

namespace WELVAVEX.Utilities.ScanWin.Common
{
    public class Computer
    {
        private const int LAST_SUCCESSFUL_DAYS = 30;
        public string Name => NameFromWMI ?? DiscoveryName;
        public string DiscoveryDisplayName => GetDiscoveryDisplayName();
        public string DiscoveryName { get; set; }
        public string NameFromWMI { get; set; }
        public string ConnectedIpAddress { get; set; }
        public DateTime ScanStart { get; set; }
        public DateTime ScanFinish { get; set; }
        public DateTime? LastSuccessfulScan { get; set; }
        public bool ErrorOccurred { get; set; }
        public string ErrorMessage { get; set; }
        public Hardware Hardware { get; set; }
        public List<SqlInstance> SqlInstances { get; set; }
        public List<SoftwareInstall> SoftwareInstalls { get; set; }
        public List<SoftwareLog> SoftwareLogs { get; set; }
        public ExchangeInstance ExchangeInstance { get; set; }
        public List<SerialNumber> SerialNumbers { get; set; }
        public List<FileInformation> Files { get; set; }
        public List<Error> Errors { get; set; }
        public List<SoftwareUsage> SoftwareLastUsed { get; set; }
        public List<AntiVirusProduct> AntiVirusProducts { get; set; }
        public List<RunningProcess> RunningProcesses { get; set; }
        public List<EnvironmentVariable> EnvironmentVariables { get; set; }
        public List<FlexLmLicenseServer> FlexLmLicenseServers { get; set; }
        public List<RegistryKey> RegistryKeys { get; set; }
        public List<VirtualMachine> VirtualMachines { get; set; }
        public bool HasSqlInstance => SqlInstances.Any();
        public bool HasExchangeInstance => !string.IsNullOrEmpty(ExchangeInstance.Product);
        public bool HasSoftwareInstall => SoftwareInstalls.Any();
        public bool HasSuccessfulScan => LastSuccessfulScan.HasValue;
        public bool HasRecentSuccessfulScan
        {
            get
            {
                if (!LastSuccessfulScan.HasValue) return false;
                return (DateTime.Now - LastSuccessfulScan.Value).TotalDays <= LAST_SUCCESSFUL_DAYS;
            }
        }
        public bool HasSerialNumbers => SerialNumbers.Any();
        public bool HasSoftwareLogs => SoftwareLogs.Any();
        public bool HasFiles => Files.Any();
        public bool HasErrors => Errors.Any();
        public bool HasSoftwareLastUsed => SoftwareLastUsed.Any();
        public bool HasAntiVirusProducts => AntiVirusProducts.Any();
        public bool HasRunningProcesses => RunningProcesses.Any();
        public bool HasEnvironmentVariables => EnvironmentVariables.Any();
        public bool HasRegistryKeys => RegistryKeys.Any();
        public bool IsServer => Hardware.Class != null && Hardware.Class.Equals("Server", StringComparison.InvariantCultureIgnoreCase);
        public bool IsLaptop => Hardware.Class != null && Hardware.Class.Equals("Laptop", StringComparison.InvariantCultureIgnoreCase);
        public bool IsDesktop => Hardware.Class != null && Hardware.Class.Equals("Desktop", StringComparison.InvariantCultureIgnoreCase);
        public Computer()
        {
            Hardware = new Hardware();
            SqlInstances = new List<SqlInstance>();
            SoftwareInstalls = new List<SoftwareInstall>();
            ExchangeInstance = new ExchangeInstance();
            SerialNumbers = new List<SerialNumber>();
            Files = new List<FileInformation>();
            SoftwareLogs = new List<SoftwareLog>();
            Errors = new List<Error>();
            SoftwareLastUsed = new List<SoftwareUsage>();
            AntiVirusProducts = new List<AntiVirusProduct>();
            RunningProcesses = new List<RunningProcess>();
            EnvironmentVariables = new List<EnvironmentVariable>();
            FlexLmLicenseServers = new List<FlexLmLicenseServer>();
            RegistryKeys = new List<RegistryKey>();
            VirtualMachines = new List<VirtualMachine>();
        }
        private string GetDiscoveryDisplayName()
        {
            if (!string.IsNullOrEmpty(NameFromWMI))
            {
                if (!string.Equals(DiscoveryName, NameFromWMI, StringComparison.InvariantCultureIgnoreCase))
                    return DiscoveryName + " (" + NameFromWMI + ")";
            }
            return DiscoveryName;
        }
    }
}
