using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Logger.Serilog;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using WELVAVEX.Utilities.ScanWin.WMI_Inventory;
using NamedPipesHelper;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;

namespace ScanWin
{
    /// <summary>
    /// ScanWin console program: reads the settings file and the command line into the options, then runs the inventory
    /// </summary>
    public static class Program
    {
        #region Constants

        // the named pipe a running ScanWin listens on for a stop request (see Inventory.PerformInventory)
        private const string PIPE_NAME = "ScanWin";

        #endregion

        #region Main

        public static int Main(string[] args)
        {
            Options options = Options.Instance;

            ReadAppSettings(options);
            ReadCommandLine(options, args);

            if (options.DisplayUsage || !IsAnythingRequested(options))
            {
                Console.WriteLine(GetUsage());
                return 0;
            }

            if (options.CancelInProgressScan)
            {
                return CancelInProgressScan();
            }

            return new Inventory().PerformInventory();
        }

        #endregion

        #region Settings and Command Line

        /// <summary>
        /// Reads the appSettings of ScanWin's settings file (App.config, ScanWin.dll.config once built) into the AppSetting_ options
        /// </summary>
        internal static void ReadAppSettings(Options options)
        {
            var settings = ConfigurationManager.OpenExeConfiguration(typeof(Program).Assembly.Location).AppSettings.Settings;

            options.AppSetting_AdMaxAge = ReadInt(settings, "AdMaxAge", 90);
            options.AppSetting_MaxThreads = ReadInt(settings, "MaxThreads", 8);
            options.AppSetting_ScanFrequency = ReadInt(settings, "ScanFrequency", 240);
            options.AppSetting_ScanTimeout = ReadInt(settings, "ScanTimeout", 300);
            options.AppSetting_DataStorePath = Path.GetFullPath(ReadString(settings, "DataStorePath", "ScanWin-DataStore.xml"));
            options.AppSetting_PerComputerDataStore = ReadBool(settings, "PerComputerDataStore", false);
            options.AppSetting_ForceWmiInstrumentation = ReadBool(settings, "ForceWmiInstrumentation", false);
            options.AppSetting_ExportLastSeenDays = ReadInt(settings, "ExportLastSeenDays", 90);
            options.AppSetting_PingFileDiscoveredDevices = ReadBool(settings, "PingFileDiscoveredDevices", false);
            options.AppSetting_ScanBatchSize = ReadInt(settings, "ScanBatchSize", 100);
            options.AppSetting_SaveAfterEachScanBatch = ReadBool(settings, "SaveAfterEachScanBatch", true);
        }

        /// <summary>
        /// Reads the command line switches into the options
        /// </summary>
        internal static void ReadCommandLine(Options options, string[] args)
        {
            var arguments = new Arguments("T " + string.Join(" ", args.Select(QuoteArgument)));

            options.DisplayUsage = arguments.Exists("?");
            options.CancelInProgressScan = arguments.Exists("cancel");

            // discovery
            options.ComputerName = ReadValue(arguments, "computer");
            options.DeviceFile = ReadValue(arguments, "devicefile");
            options.AdDomain = ReadValue(arguments, "ad");
            options.DiscoveryIpRange = ReadValue(arguments, "iprange");
            options.ExclusionsFile = ReadValue(arguments, "exclusions");
            options.ExchangeDomain = ReadValue(arguments, "exchange");
            options.DiscoverOnly = arguments.Exists("discoveronly");

            // credentials: DOMAIN\user or user@domain
            options.UserName = ReadValue(arguments, "user");
            options.Password = ReadValue(arguments, "password");

            // scans
            options.SqlEditionScan = arguments.Exists("sql");
            options.SoftwareLogScan = arguments.Exists("softwarelog");
            options.SoftwareLastUsedScan = arguments.Exists("lastused");
            options.AntivirusScan = arguments.Exists("antivirus");
            options.RunningProcessScan = arguments.Exists("processes");
            options.EnvironmentVariableScan = arguments.Exists("environment");
            options.NetworkAdapterScan = arguments.Exists("networkadapters");
            options.DisksScan = arguments.Exists("disks");
            options.FlexLmScan = arguments.Exists("flexlm");
            options.SerialNumberScan = arguments.Exists("serials");
            options.SiemensFileCollectionScan = arguments.Exists("siemens");
            options.ScanAll = arguments.Exists("scanall");

            // package files (paths, or names of package files beside the program), separated by ';' when more than one
            options.RegistryPackageFiles.Clear();
            options.FilePackageFiles.Clear();
            options.RegistryScanFiles.Clear();
            foreach (var package in SplitList(arguments, "registrypackage"))
                options.AddRegistryPackage(package);
            foreach (var package in SplitList(arguments, "filepackage"))
                options.AddFilePackage(package);
            foreach (var package in SplitList(arguments, "registryscan"))
                options.AddRegistryScanPackage(package);

            // data store
            options.ImportDataStoresPath = ReadValue(arguments, "import");
            options.Maintenance_RemoveUnscannedComputers = arguments.Exists("removeunscanned");
            options.Maintenance_RemoveOldComputers = ReadValue(arguments, "removeold").ParseInt() ?? -1;

            // exports
            options.ExportReports = arguments.Exists("reports");
            options.ExportCollectedFiles = arguments.Exists("files");
            options.ZipExport = arguments.Exists("zip");
            options.IncludeMrNfo = arguments.Exists("mrnfo");
            options.BaseFileName = GetBaseFileName(ReadValue(arguments, "out"));
        }

        private static string ReadValue(Arguments arguments, string name)
        {
            if (!arguments.Exists(name) || string.IsNullOrEmpty(arguments.First(name)))
                return null;

            return arguments.First(name);
        }

        private static int ReadInt(KeyValueConfigurationCollection settings, string key, int defaultValue)
        {
            return settings[key]?.Value.ParseInt() ?? defaultValue;
        }

        private static bool ReadBool(KeyValueConfigurationCollection settings, string key, bool defaultValue)
        {
            return settings[key]?.Value.ParseBool() ?? defaultValue;
        }

        private static string ReadString(KeyValueConfigurationCollection settings, string key, string defaultValue)
        {
            var value = settings[key]?.Value;
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        private static string QuoteArgument(string argument)
        {
            return argument.Contains(' ') ? "\"" + argument + "\"" : argument;
        }

        private static string[] SplitList(Arguments arguments, string name)
        {
            var list = ReadValue(arguments, name);
            if (list == null)
                return new string[0];

            return list.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Base file name of the reports, the zip and the NFO files: ScanWin-COMPUTER-yyyyMMdd-HHmmss in the current folder,
        /// or in the folder given with -out, or the file name given with -out
        /// </summary>
        private static string GetBaseFileName(string output)
        {
            var defaultName = "ScanWin-" + Environment.MachineName + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss");

            if (string.IsNullOrEmpty(output))
                return Path.Combine(Environment.CurrentDirectory, defaultName);

            if (Directory.Exists(output))
                return Path.Combine(Path.GetFullPath(output), defaultName);

            return Path.GetFullPath(output);
        }

        private static bool IsAnythingRequested(Options options)
        {
            return options.DiscoveryRequested()
                || options.ExchangeInventoryRequested
                || options.ImportDataStores
                || options.ExportReports
                || options.ExportCollectedFiles
                || options.Maintenance_RemoveUnscannedComputers
                || options.Maintenance_RemoveOldComputers > 0
                || options.CancelInProgressScan;
        }

        #endregion

        #region Cancel

        /// <summary>
        /// Asks a running ScanWin to stop its scan over the named pipe
        /// </summary>
        /// <returns>0 when the running scan accepted the request, else 1</returns>
        private static int CancelInProgressScan()
        {
            ILogger logger = Serilogger.Instance;

            // the client closes its pipe once the request is answered; this program ends right after it
            var client = new NamedPipeClient(PIPE_NAME);

            try
            {
                if (client.RequestServerQuit())
                {
                    logger.LogMessage(LogTo.Console, MessageLevel.Info, "ScanWin", "The running scan has been asked to stop.");
                    return 0;
                }

                logger.LogMessage(LogTo.Console, MessageLevel.Error, "ScanWin", "The running scan refused the stop request.");
            }
            catch (TimeoutException)
            {
                logger.LogMessage(LogTo.Console, MessageLevel.Error, "ScanWin", "No running scan found to stop.");
            }
            catch (Exception ex)
            {
                logger.LogMessage(LogTo.Console, MessageLevel.Error, "ScanWin", "Unable to stop the running scan: " + ex.Message);
            }

            return 1;
        }

        #endregion

        #region Usage

        private static string GetUsage()
        {
            var usage = new StringBuilder();

            usage.AppendLine("ScanWin " + AssemblyHelper.GetCallingAssemblyVersion() + " - Windows network inventory over WMI");
            usage.AppendLine();
            usage.AppendLine("Usage: ScanWin [discovery] [scans] [exports] [options]");
            usage.AppendLine();
            usage.AppendLine("Discovery (at least one to scan):");
            usage.AppendLine("  -computer <name>            scan one computer (name, FQDN or IP address; . for this computer)");
            usage.AppendLine("  -devicefile <file>          scan the computers listed in a file, one a line");
            usage.AppendLine("  -ad <domain>                scan the computers of an Active Directory domain");
            usage.AppendLine("  -iprange <range>            scan the computers of an IP range: 10.0.0.1-10.0.0.254, 10.0.0.1-254 or 10.0.0.0/24");
            usage.AppendLine("  -exclusions <file>          skip the computers listed in a file");
            usage.AppendLine("  -discoveronly               discover and keep the computers in the data store, scan nothing");
            usage.AppendLine("  -exchange <domain>          inventory the Exchange servers of an Active Directory domain");
            usage.AppendLine();
            usage.AppendLine("Credentials (default: the current user):");
            usage.AppendLine("  -user <DOMAIN\\user|user@domain>   -password <password>");
            usage.AppendLine();
            usage.AppendLine("Scans (hardware and installed software are always scanned):");
            usage.AppendLine("  -sql                        SQL Server instances");
            usage.AppendLine("  -softwarelog                MSI install and uninstall events");
            usage.AppendLine("  -lastused                   software last used (prefetch files)");
            usage.AppendLine("  -antivirus                  antivirus products");
            usage.AppendLine("  -processes                  running processes");
            usage.AppendLine("  -environment                environment variables");
            usage.AppendLine("  -networkadapters            network adapters");
            usage.AppendLine("  -disks                      disks");
            usage.AppendLine("  -flexlm                     FlexLM licence servers (needs -processes, -environment or -registryscan)");
            usage.AppendLine("  -serials                    serial numbers (from -registrypackage and decoded -filepackage files)");
            usage.AppendLine("  -siemens                    Siemens licence and log file collection (with -filepackage)");
            usage.AppendLine("  -registrypackage <file[;file]>  registry packages for serial numbers");
            usage.AppendLine("  -registryscan <file[;file]>     registry packages to scan");
            usage.AppendLine("  -filepackage <file[;file]>      file packages (copy, run, find, collect and decode files)");
            usage.AppendLine("  -scanall                    scan computers scanned within ScanFrequency minutes too");
            usage.AppendLine();
            usage.AppendLine("Data store:");
            usage.AppendLine("  -import <folder>            import the data stores of a folder first");
            usage.AppendLine("  -removeold <days>           remove computers not scanned for this many days");
            usage.AppendLine("  -removeunscanned            remove computers never scanned successfully");
            usage.AppendLine();
            usage.AppendLine("Exports:");
            usage.AppendLine("  -reports                    export the reports");
            usage.AppendLine("  -files                      export the collected files");
            usage.AppendLine("  -zip                        put the exports, the data store and the NFO into one zip");
            usage.AppendLine("  -mrnfo                      also save the machine readable NFO (-MRNFO.xml)");
            usage.AppendLine("  -out <folder|base name>     where exports and the NFO go (default: ScanWin-COMPUTER-DATE here)");
            usage.AppendLine();
            usage.AppendLine("Other:");
            usage.AppendLine("  -cancel                     ask a running ScanWin to stop its scan");
            usage.AppendLine("  -?                          show this text");
            usage.AppendLine();
            usage.AppendLine("Settings (threads, batch size, timeout, scan frequency, data store path...) are in ScanWin.dll.config.");

            return usage.ToString();
        }

        #endregion
    }
}
