using WELVAVEX.Common.Utilities.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public class Computer
    {
        private const int LAST_SUCCESSFUL_DAYS = 30;

        public string Name { get { return NameFromWMI ?? DiscoveryName.HostFromFqdn(); } }

        public string DiscoveryDisplayName { get { return GetDiscoveryDisplayName(); } }

        public string DiscoveryName { get; set; }

        public DiscoverySourceType DiscoverySource { get; set; }

        public string NameFromWMI { get; set; }

        public string ConnectedIpAddress { get; set; }

        public DateTime ScanStart { get; set; }

        public DateTime ScanFinish { get; set; }

        public DateTime? LastSuccessfulScan { get; set; }

        public bool ErrorOccurred { get; set; }

        public string ErrorMessage { get; set; }

        public string ScannerVersion { get; set; }

        public Hardware Hardware { get; set; }

        public List<WindowsInstallItem> WindowsInstalls { get; set; }

        public ActiveDirectoryEntry ActiveDirectory { get; set; }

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

        public bool HasSqlInstance
        {
            get { return SqlInstances.Any(); }
        }

        public bool HasExchangeInstance
        {
            get { return !string.IsNullOrEmpty(ExchangeInstance.Product); }
        }

        public bool HasSoftwareInstall => SoftwareInstalls.Any();

        public bool HasSuccessfulScan
        {
            get { return (LastSuccessfulScan != null); }
        }

        public bool HasRecentSuccessfulScan
        {
            get
            {
                if (LastSuccessfulScan != null)
                    return (DateTime.UtcNow - (DateTime)LastSuccessfulScan).TotalDays <= LAST_SUCCESSFUL_DAYS;

                return false;
            }
        }

        public bool HasSerialNumbers
        {
            get { return SerialNumbers.Any(); }
        }

        public bool HasSoftwareLogs
        {
            get { return (SoftwareLogs.Any()); }
        }

        public bool HasFiles
        {
            get { return (Files.Any()); }
        }

        public bool HasErrors
        {
            get { return (Errors.Any()); }
        }

        public bool HasSoftwareLastUsed
        {
            get { return (SoftwareLastUsed.Any()); }
        }

        public bool HasAntiVirusProducts
        {
            get { return (AntiVirusProducts.Any()); }
        }

        public bool HasRunningProcesses
        {
            get { return (RunningProcesses.Any()); }
        }

        public bool HasEnvironmentVariables
        {
            get { return (EnvironmentVariables.Any()); }
        }

        public bool HasRegistryKeys
        {
            get { return RegistryKeys.Any(); }
        }

        public bool IsServer
        {
            get
            {
                return (Hardware.Class != null && Hardware.Class.Equals("Server", StringComparison.InvariantCultureIgnoreCase));
            }
        }

        public bool IsLaptop
        {
            get
            {
                return (Hardware.Class != null && Hardware.Class.Equals("Laptop", StringComparison.InvariantCultureIgnoreCase));
            }
        }

        public bool IsDesktop
        {
            get
            {
                return (Hardware.Class != null && Hardware.Class.Equals("Desktop", StringComparison.InvariantCultureIgnoreCase));
            }
        }

        public bool IsDiscoverOnly
        {
            get
            {
                return (LastSuccessfulScan == null && HasErrors == false && string.IsNullOrEmpty(ErrorMessage));
            }
        }

        public bool IsActiveDirectoryOnly
        {
            get
            {
                if (ActiveDirectory.QueryDate != null)
                    return (LastSuccessfulScan == null);
                else
                    return false;
            }
        }

        public Computer()
        {
            Hardware = new Hardware();
            WindowsInstalls = new List<WindowsInstallItem>();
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
            ActiveDirectory = new ActiveDirectoryEntry();
        }

        /// <summary>
        /// Determines if the computer has a software install from the publisher (e.g. "Autodesk" matches "Autodesk, Inc.")
        /// </summary>
        public bool HasPublisher(string publisher)
        {
            if (string.IsNullOrEmpty(publisher))
                return false;

            return SoftwareInstalls.Any(s => !string.IsNullOrEmpty(s.Publisher) && s.Publisher.Contains(publisher, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Adds a collected file, replacing the file of the same full path if the computer already has it
        /// </summary>
        public void AddOrReplaceFile(FileInformation file)
        {
            if (file == null)
                return;

            var index = Files.FindIndex(f => string.Equals(f.GetFullPath(), file.GetFullPath(), StringComparison.InvariantCultureIgnoreCase));
            if (index >= 0)
            {
                // a file found again without decoded contents keeps what was decoded from it
                if (Files[index].DecodedContents.Any() && !file.DecodedContents.Any())
                    file.DecodedContents = Files[index].DecodedContents;
                Files[index] = file;
            }
            else
                Files.Add(file);
        }

        private string GetDiscoveryDisplayName()
        {
            if (!string.IsNullOrEmpty(NameFromWMI) && !string.Equals(DiscoveryName, NameFromWMI, StringComparison.InvariantCultureIgnoreCase))
                return DiscoveryName + " (" + NameFromWMI + ")";

            return DiscoveryName;
        }
    }
}
