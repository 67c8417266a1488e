using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Logger.Model;
using WELVAVEX.Common.Logger.Serilog;
using WELVAVEX.Common.Prefetch;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Common.WMI;
using WELVAVEX.Common.WMI.Common;
using WELVAVEX.Common.WMI.Common.Enums;
using WELVAVEX.Utilities.ScanWin.Common;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using WELVAVEX.Utilities.ScanWin.Common.Model.Enums;
using WELVAVEX.Utilities.ScanWin.Data_Store;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using IError = WELVAVEX.Utilities.ScanWin.Common.Model.IError;

namespace WELVAVEX.Utilities.ScanWin.WMI_Inventory
{
    public class WmiInventoryScan
    {
        private readonly ILogger _logger;
        private readonly Common.Model.IOptions _options;
        private readonly IDataStore _datastore;
        private List<string> _packagePublishers;
        private RegistryPackages _registryPackages;
        private FilePackages _filePackages;
        private readonly WmiLibrary _wmiLibraryType;
        private RegistryPackages _registryScanPackages;
        private readonly string _scannerVersion;

        public WmiInventoryScan()
        {
            _logger = Serilogger.Instance;
            _options = ScanWin.Common.Model.Options.Instance;
            _datastore = DataStore.Instance;
            _scannerVersion = AssemblyHelper.GetCallingAssemblyVersion();

            if (_options.RegistryPackageScan)
                LoadRegistryPackages();

            if(_options.FilePackageScan)
                LoadFilePackages();

            if (_options.RegistryScan)
                LoadRegistryScanPackages();

            if (_options.AppSetting_ForceWmiInstrumentation)
                _wmiLibraryType = WmiLibrary.Instrumentation;
            else
                _wmiLibraryType = WMI.DetectWmiLibraryCapability();

            _logger.LogMessage(LogTo.Both, MessageLevel.Debug, nameof(WmiInventoryScan), "WMI Library Type is " + _wmiLibraryType);            
        }

        /// <summary>
        /// Perform a single inventory scan of a computer
        /// </summary>
        /// <param name="computerName">Computer network name</param>
        /// <param name="cancellationTokenSource">main task cancellation token</param>
        /// <param name="localCancellationToken">local thread cancellation token</param>
        /// <param name="comp">Computer record to populate, can be null</param>
        /// <remarks>multi-threaded performance unknown at this time</remarks>
        /// <returns>A Computer object for the device scanned</returns>
        internal Common.Model.Computer InventoryComputer(string computerName, CancellationTokenSource cancellationTokenSource, CancellationToken localCancellationToken, ref Common.Model.Computer comp)
        {
            //some timing info used for progress reporting
            DateTime startTime = DateTime.UtcNow;
            var mainCancellationToken = cancellationTokenSource.Token;

            if (mainCancellationToken.IsCancellationRequested || localCancellationToken.IsCancellationRequested)
                return null;

            //open the WMi connection to the computer (or attach to local WMI namespace)
            WMI wmi = null;
            try
            {
                //computerName is the passed hostname from discovery, hostname is for cases where FQDN can't be resolved during a hardware scan
                wmi = new WMI(_wmiLibraryType, computerName, null, _options.UserName, _options.Password);
            }
            catch (Exception ex)
            {
                comp = _datastore.GetComputer(computerName, null, null); //if computer existed already if previous scans
                if (comp == null)
                    comp = new Common.Model.Computer { DiscoveryName = computerName };
                else
                    comp.Errors.Clear();

                var msg = ex.Message.RemoveExtendedCharacters();
                comp.ConnectedIpAddress = null;
                comp.ErrorMessage = "Error connecting to device : " + msg;
                comp.ErrorOccurred = true;
                comp.Errors.Add(new Error {Level = SwLogLevel.Fatal, Source = nameof(InventoryComputer), Message = comp.ErrorMessage });
                comp.ScanStart = startTime;
                comp.ScanFinish = DateTime.UtcNow;
                comp.ScannerVersion = _scannerVersion;
                _datastore.AddComputer(comp);
                _logger.LogMessage(LogTo.Both, MessageLevel.Error, "WMI_Inventory", "Error connecting to " + comp.DiscoveryDisplayName + ": " + msg);
                return comp;
            }

            if (!wmi.CanConnect)
            {
                bool localComputer = false;
                string localComputerName = null;

                if (wmi.IsLocalComputer)
                {
                    localComputer = true;
                    localComputerName = Environment.MachineName;
                }

                comp = _datastore.GetComputer(computerName, localComputerName, wmi.ConnectedIpAddress); //if computer existed already if previous scans
                if (comp == null)
                    comp = new Common.Model.Computer { DiscoveryName = computerName };
                else
                    comp.Errors.Clear();

                if (localComputer)
                    comp.NameFromWMI = localComputerName;

                var msg = wmi.ConnectMessage.RemoveExtendedCharacters();
                comp.ConnectedIpAddress = wmi.ConnectedIpAddress;
                comp.ErrorMessage = "Error connecting to device : " + msg;
                comp.ErrorOccurred = true;
                comp.Errors.Add(new Error { Level = SwLogLevel.Fatal, Source = nameof(InventoryComputer), Message = comp.ErrorMessage});
                comp.ScanStart = startTime;
                comp.ScanFinish = DateTime.UtcNow;
                comp.ScannerVersion = _scannerVersion;
                _datastore.AddComputer(comp);
                _logger.LogMessage(LogTo.Both, MessageLevel.Error, "WMI_Inventory", "Error connecting to " + comp.DiscoveryDisplayName + ": " + msg);
                wmi.Dispose();
                return comp;
            }

            //at this time we can build the comp from WMI, computer host name, connected IP Address
            comp = _datastore.GetComputer(computerName, wmi.ComputerName, wmi.ConnectedIpAddress); //if computer existedalready if previous scans

            if (comp == null)
                comp = new Common.Model.Computer();

            comp.NameFromWMI = wmi.ComputerName;
            comp.ScanStart = startTime;
            comp.DiscoveryName = computerName; //always replace this other wise if FQDN -> NetBIOS we update the computer name in the collection
            comp.ConnectedIpAddress = wmi.ConnectedIpAddress;

            // Check if we need to throttle
            if (!_options.ScanAll && comp.LastSuccessfulScan != null)
            {
                if (comp.LastSuccessfulScan > DateTime.UtcNow.AddMinutes(-1 * _options.AppSetting_ScanFrequency))
                {
                    _logger.LogMessage(LogTo.Both, MessageLevel.Debug, "WMI_Inventory", $"Skipping {comp.DiscoveryDisplayName}, next scan due: {comp.ScanFinish.AddMinutes(_options.AppSetting_ScanFrequency)}");
                    wmi.Dispose();
                    return comp; //recently scanned, hence skipping.
                }
            }

            // Check if we've been asked to cancel
            if (mainCancellationToken.IsCancellationRequested || localCancellationToken.IsCancellationRequested)
            {
                wmi.Dispose();
                return comp;
            }

            //clear collections
            comp.Files.Clear();
            comp.Errors.Clear();

            comp.ErrorMessage = null;
            comp.ErrorOccurred = false;
            comp.ScannerVersion = _scannerVersion;

            IScanResult scanResults = new ScanResult();

            // Scan registry (if enabled and packages loaded)
            if (_options.RegistryScan && _registryScanPackages != null)
            {
                try
                {
                    Scan_Registry.DoScan(comp, wmi, _registryScanPackages);
                    scanResults.SetScanResult(ScanResult.ScanType.FileRegistry, true);
                }
                catch (OutOfMemoryException outMem)
                {
                    HandleOutOfMemoryException(cancellationTokenSource, comp, scanResults, ScanResult.ScanType.FileRegistry, outMem);
                }
                catch (Exception ex)
                {
                    HandleGeneralException(comp, scanResults, ScanResult.ScanType.FileRegistry, ex);
                }
            }

            if (mainCancellationToken.IsCancellationRequested || localCancellationToken.IsCancellationRequested)
            {
                wmi.Dispose();
                return comp;
            }


            // Scan Environment Variables
            if (_options.EnvironmentVariableScan)
            {
                try
                {
                    Scan_EnvironmentVariables.DoScan(comp, wmi);
                    scanResults.SetScanResult(ScanResult.ScanType.EnvironmentVariable, true);
                }
                catch (OutOfMemoryException outMem)
                {
                    HandleOutOfMemoryException(cancellationTokenSource, comp, scanResults, ScanResult.ScanType.EnvironmentVariable, outMem);
                }
                catch (Exception ex)
                {
                    HandleGeneralException(comp, scanResults, ScanResult.ScanType.EnvironmentVariable, ex);
                }
            }

            if (mainCancellationToken.IsCancellationRequested || localCancellationToken.IsCancellationRequested)
            {
                wmi.Dispose();
                return comp;
            }

            // Scan SQL editions
            if (_options.SqlEditionScan)
            {
                try
                {
                    Scan_SqlServers.DoScan(comp, wmi, _logger);
                    scanResults.SetScanResult(ScanResult.ScanType.SqlServerEdition, true);
                }
                catch (OutOfMemoryException outMem)
                {
                    HandleOutOfMemoryException(cancellationTokenSource, comp, scanResults, ScanResult.ScanType.SqlServerEdition, outMem);
                }
                catch (Exception ex)
                {
                    HandleGeneralException(comp, scanResults, ScanResult.ScanType.SqlServerEdition, ex);
                }
            }

            if (mainCancellationToken.IsCancellationRequested || localCancellationToken.IsCancellationRequested)
            {
                wmi.Dispose();
                return comp;
            }

            // Scan hardware
            try
            {
                Scan_Hardware.DoScan(comp, wmi, _options);
                scanResults.SetScanResult(ScanResult.ScanType.Hardware, true);
            }
            catch (OutOfMemoryException outMem)
            {
                HandleOutOfMemoryException(cancellationTokenSource, comp, scanResults, ScanResult.ScanType.Hardware, outMem);
            }
            catch (Exception ex)
            {
                HandleGeneralException(comp, scanResults, ScanResult.ScanType.Hardware, ex);
            }

            if (mainCancellationToken.IsCancellationRequested || localCancellationToken.IsCancellationRequested)
            {
                wmi.Dispose();
                return comp;
            }


            // Scan software installed
            try
            {
                Scan_SoftwareInstalls.DoScan(comp, wmi);
                scanResults.SetScanResult(ScanResult.ScanType.SoftwareInstalls, true);
            }
            catch (OutOfMemoryException outMem)
            {
                HandleOutOfMemoryException(cancellationTokenSource, comp, scanResults, ScanResult.ScanType.SoftwareInstalls, outMem);
            }
            catch (Exception ex)
            {
                HandleGeneralException(comp, scanResults, ScanResult.ScanType.SoftwareInstalls, ex);
            }

            if (mainCancellationToken.IsCancellationRequested || localCancellationToken.IsCancellationRequested)
            {
                wmi.Dispose();
                return comp;
            }

            // Scan software logs
            if (_options.SoftwareLogScan)
            {
                try
                {
                    Scan_SoftwareLog.DoScan(comp, wmi);
                    scanResults.SetScanResult(ScanResult.ScanType.SoftwareLog, true);
                }
                catch (OutOfMemoryException outMem)
                {
                    HandleOutOfMemoryException(cancellationTokenSource, comp, scanResults, ScanResult.ScanType.SoftwareLog, outMem);
                }
                catch (Exception ex)
                {
                    HandleGeneralException(comp, scanResults, ScanResult.ScanType.SoftwareLog, ex);
                }
            }

            if (mainCancellationToken.IsCancellationRequested || localCancellationToken.IsCancellationRequested)
            {
                wmi.Dispose();
                return comp;
            }

            // Scan files
            if (_options.FilePackageScan)
            {

                if (_filePackages != null && _filePackages.Publishers.Any())
                {
                    try
                    {
                        Scan_FilePackages.DoScan(comp, wmi, _filePackages);
                        scanResults.SetScanResult(ScanResult.ScanType.FilePackage, true);
                    }
                    catch (OutOfMemoryException outMem)
                    {
                        HandleOutOfMemoryException(cancellationTokenSource, comp, scanResults, ScanResult.ScanType.FilePackage, outMem);
                    }
                    catch (Exception ex)
                    {
                        HandleGeneralException(comp, scanResults, ScanResult.ScanType.FilePackage, ex);
                    }
                }
                else
                    scanResults.SetScanResult(ScanResult.ScanType.FilePackage, false);
            }

            if (mainCancellationToken.IsCancellationRequested || localCancellationToken.IsCancellationRequested)
            {
                wmi.Dispose();
                return comp;
            }

            if (_options.SerialNumberScan)
            {
                comp.SerialNumbers.Clear();
                Scan_SerialNumbers.GetSerialsFromFiles(comp);

                if(_registryPackages != null && _registryPackages.Publishers.Any())                
                    try
                    {
                        Scan_SerialNumbers.DoScan_RegistryPackages(comp, wmi, _registryPackages);
                        scanResults.SetScanResult(ScanResult.ScanType.SerialNumber, true);
                    }
                    catch (OutOfMemoryException outMem)
                    {
                        HandleOutOfMemoryException(cancellationTokenSource, comp, scanResults, ScanResult.ScanType.SerialNumber, outMem);
                    }
                    catch (Exception ex)
                    {
                        HandleGeneralException(comp, scanResults, ScanResult.ScanType.SerialNumber, ex);
                    }
                else
                    scanResults.SetScanResult(ScanResult.ScanType.SerialNumber, false);
            }

            if (mainCancellationToken.IsCancellationRequested || localCancellationToken.IsCancellationRequested)
            {
                wmi.Dispose();
                return comp;
            }

            // Scan Anti virus products
            if (_options.AntivirusScan)
            {
                try
                {
                    Scan_AntiVirusProducts.DoScan(comp, wmi);
                    scanResults.SetScanResult(ScanResult.ScanType.AntiVirus, true);
                }
                catch (OutOfMemoryException outMem)
                {
                    HandleOutOfMemoryException(cancellationTokenSource, comp, scanResults, ScanResult.ScanType.AntiVirus, outMem);
                }
                catch (Exception ex)
                {
                    HandleGeneralException(comp, scanResults, ScanResult.ScanType.AntiVirus, ex);
                }
            }

            if (mainCancellationToken.IsCancellationRequested || localCancellationToken.IsCancellationRequested)
            {
                wmi.Dispose();
                return comp;
            }

            // Scan running processes
            if (_options.RunningProcessScan)
            {
                try
                {
                    Scan_RunningProcesses.DoScan(comp, wmi);
                    scanResults.SetScanResult(ScanResult.ScanType.RunningProcess, true);
                }
                catch (OutOfMemoryException outMem)
                {
                    HandleOutOfMemoryException(cancellationTokenSource, comp, scanResults, ScanResult.ScanType.RunningProcess, outMem);
                }
                catch (Exception ex)
                {
                    HandleGeneralException(comp, scanResults, ScanResult.ScanType.RunningProcess, ex);
                }

            }

            if (mainCancellationToken.IsCancellationRequested || localCancellationToken.IsCancellationRequested)
            {
                wmi.Dispose();
                return comp;
            }


            if (_options.FlexLmScan)
            {
                try
                {
                    Scan_FlexLM.DoScan(comp, wmi);
                    scanResults.SetScanResult(ScanResult.ScanType.FlexLm, true);
                }
                catch (OutOfMemoryException outMem)
                {
                    HandleOutOfMemoryException(cancellationTokenSource, comp, scanResults, ScanResult.ScanType.FlexLm, outMem);
                }
                catch (Exception ex)
                {
                    HandleGeneralException(comp, scanResults, ScanResult.ScanType.FlexLm, ex);
                }
            }

            if (mainCancellationToken.IsCancellationRequested || localCancellationToken.IsCancellationRequested)
            {
                wmi.Dispose();
                return comp;
            }

            // Collect Siemens license and log files
            if (_options.SiemensFileCollectionScan)
            {
                try
                {
                    Scan_SiemensFilesCollection.DoScan(comp, wmi, _logger);
                    scanResults.SetScanResult(ScanResult.ScanType.SiemensFileCollectionScan, true);
                }
                catch (OutOfMemoryException outMem)
                {
                    HandleOutOfMemoryException(cancellationTokenSource, comp, scanResults, ScanResult.ScanType.SiemensFileCollectionScan, outMem);
                }
                catch (Exception ex)
                {
                    HandleGeneralException(comp, scanResults, ScanResult.ScanType.SiemensFileCollectionScan, ex);
                }
            }

            if (mainCancellationToken.IsCancellationRequested || localCancellationToken.IsCancellationRequested)
            {
                wmi.Dispose();
                return comp;
            }

            // Scan for software last used
            if (_options.SoftwareLastUsedScan)
            {
                try
                {
                    Scan_SoftwareLastUsed.DoScan(comp, wmi);
                    scanResults.SetScanResult(ScanResult.ScanType.SoftwareLastUsed, true);
                }
                catch (OutOfMemoryException outMem)
                {
                    HandleOutOfMemoryException(cancellationTokenSource, comp, scanResults, ScanResult.ScanType.SoftwareLastUsed, outMem);
                }
                catch (Exception ex)
                {
                    HandleGeneralExceptionWarningOnly(comp, scanResults, ScanResult.ScanType.SoftwareLastUsed, ex, false);
                }
            }

            if (mainCancellationToken.IsCancellationRequested || localCancellationToken.IsCancellationRequested)
            {
                wmi.Dispose();
                return comp;
            }

            //Finish the scan
            comp.ScanFinish = DateTime.UtcNow;

            if (wmi.WmiLog.Any()) // just copy the log.
                foreach (WmiLogItem logitem in wmi.WmiLog)
                {
                    Error err = new Error
                    {
                        Level = logitem.Level.AsLogLevel(),
                        Source = logitem.Source,
                        Message = logitem.Message.RemoveExtendedCharacters()
                    };

                    comp.Errors.Add(err);
                    if (logitem.Level == WmiLogLevel.Error)
                        comp.ErrorOccurred = true;
                }

            // Set a last scan message
            if (comp.ErrorOccurred && string.IsNullOrEmpty(comp.ErrorMessage))
                comp.ErrorMessage = "Completed with errors";
            else if (!comp.ErrorOccurred)
                comp.LastSuccessfulScan = comp.ScanFinish; // so didn't error, update last full scan date.

            _datastore.AddComputer(comp);
            wmi.Dispose();

            return comp;
        }

        private void HandleGeneralException(Common.Model.Computer comp, IScanResult scanResults, ScanResult.ScanType scanType, Exception ex)
        {
            var msg = $"Error collecting {scanType} on {comp.NameFromWMI}: {ex.Message}";

            _logger.LogMessage(LogTo.Both, MessageLevel.Error, "WMI_Inventory", msg);

            comp.Errors.Add(new Error {Level = SwLogLevel.Fatal, Source = nameof(InventoryComputer), Message = $"Error collecting {scanType} : {ex.Message.RemoveExtendedCharacters()}" });
            comp.ErrorMessage = msg;
            comp.ErrorOccurred = true;

            scanResults.SetScanResult(scanType, false);
        }

        private void HandleGeneralExceptionWarningOnly(Common.Model.Computer comp, IScanResult scanResults, ScanResult.ScanType scanType, Exception ex, bool logToScreen)
        {
            var msg = $"Unable to collect {scanType} on {comp.NameFromWMI}: {ex.Message}";

            if (logToScreen)
                _logger.LogMessage(LogTo.Both, MessageLevel.Warning, "WMI_Inventory", msg);
            else
                _logger.LogMessage(LogTo.FileOnly, MessageLevel.Warning, "WMI_Inventory", msg);

            comp.Errors.Add(new Error {Level = SwLogLevel.Warning, Source = nameof(InventoryComputer), Message = $"Unable to collect {scanType} : {ex.Message.RemoveExtendedCharacters()}" });            
            scanResults.SetScanResult(scanType, false);
        }

        private void HandleOutOfMemoryException(CancellationTokenSource cancellationTokenSource, Common.Model.Computer comp, IScanResult scanResults, ScanResult.ScanType scanType, OutOfMemoryException ex)
        {
            var msg = $"Out of Memory collecting {scanType} on {comp.NameFromWMI}: {ex.Message}";

            comp.ErrorMessage = msg;
            comp.ErrorOccurred = true;
            scanResults.SetScanResult(scanType, false);

            CancelDueToOutOfMemory(cancellationTokenSource, msg);
        }

        private void CancelDueToOutOfMemory(CancellationTokenSource cancellationTokenSource, string message)
        {
            if (!cancellationTokenSource.IsCancellationRequested)
            {
                cancellationTokenSource.Cancel();
                Thread.Sleep(4000); // let prefetcher cancel
                _logger.LogMessage(LogTo.Both, MessageLevel.Error, "WMI_Inventory", message);
                _logger.LogMessage(LogTo.Both, MessageLevel.Error, "WMI_Inventory", "Cancellation in progress...");
                _logger.LogMessage(LogTo.Both, MessageLevel.Verbose, "WMI_Inventory", $"Info: Garbage Collector heap before collection: {GC.GetTotalMemory(true) / 1024 / 1024}MB");
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Thread.Sleep(4000);
                _logger.LogMessage(LogTo.Both, MessageLevel.Verbose, "WMI_Inventory", $"Info: Garbage Collector heap after collection: {GC.GetTotalMemory(true) / 1024 / 1024}MB");
            }
        }



        /// <summary>
        /// Determines if the computer has any software installs fromt he publishers listed in the registry and file packages
        /// </summary>
        /// <param name="computer"></param>
        /// <returns></returns>
        private bool HasInstallsFromPublishers(Common.Model.Computer computer)
        {
            if (computer is null || !computer.HasSoftwareInstall)
                return false;

            //get our list of publishers from the registry and file packages
            if (_packagePublishers is null)
            {
                var publishers = new List<string>();
                if (_registryPackages != null && _registryPackages.Publishers.Any())
                    publishers.AddRange(_registryPackages.Publishers.Select(s => s.Name).ToList());

                if (_filePackages != null && _filePackages.Publishers.Any())
                    publishers.AddRange(_filePackages.Publishers.Select(s => s.Name).ToList());
                
                _packagePublishers = publishers.Distinct().ToList();
            }

            if (!_packagePublishers.Any())
                return false;

            foreach (var publisher in _packagePublishers)
            {
                if(!string.IsNullOrEmpty(publisher))
                    if (computer.HasPublisher(publisher))
                        return true;
            }
            
            return false;
        }

        private bool LoadRegistryPackages()
        {
            try
            {
                IRegistryPackageManager packageManager = new RegistryPackageManager();
                if (_options.RegistryPackageFiles.Any())
                {
                    if (packageManager.LoadRegistryPackageFile(_options.RegistryPackageFiles, true))
                    {
                        _registryPackages = packageManager.RegistryPackages;
                        return true;
                    }
                }
                else
                    _logger.LogMessage(LogTo.Both, MessageLevel.Error, "WMI_Inventory", $"Error no registry package files to load.");                            
            }
            catch (Exception e)
            {
                _logger.LogMessage(LogTo.Both, MessageLevel.Error, "WMI_Inventory", $"Error loading registry packages file {_options.RegistryPackageFiles}: {e.Message}");                
            }

            return false;
        }

        private bool LoadFilePackages()
        {
            try
            {
                IFilePackageManager packageManager = new FilePackageManager();
                if (_options.FilePackageFiles.Any())
                {
                    if (packageManager.LoadFilePackageFile(_options.FilePackageFiles, true))
                    {
                        _filePackages = packageManager.FilePackages;
                        return true;
                    }
                }
                else
                    _logger.LogMessage(LogTo.Both, MessageLevel.Error, "WMI_Inventory", $"Error no file package files to load.");
            }
            catch (Exception e)
            {
                _logger.LogMessage(LogTo.Both, MessageLevel.Error, "WMI_Inventory", $"Error loading file packages file {_options.FilePackageFiles}: {e.Message}");                
            }

            return false;
        }

        private bool LoadRegistryScanPackages()
        {
            try
            {
                IRegistryPackageManager packageManager = new RegistryPackageManager();
                if (_options.RegistryScanFiles.Any())
                {
                    if (packageManager.LoadRegistryPackageFile(_options.RegistryScanFiles, true))
                    {
                        _registryScanPackages = packageManager.RegistryPackages;
                        return true;
                    }
                }
                else
                    _logger.LogMessage(LogTo.Both, MessageLevel.Error, "WMI_Inventory", $"Error no registry package files to load.");
            }
            catch (Exception e)
            {
                _logger.LogMessage(LogTo.Both, MessageLevel.Error, "WMI_Inventory", $"Error loading registry packages file {_options.RegistryPackageFiles}: {e.Message}");
            }

            return false;
        }




    }
}
