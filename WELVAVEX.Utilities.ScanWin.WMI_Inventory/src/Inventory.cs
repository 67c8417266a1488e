using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Logger.Serilog;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Utilities.ScanWin.Common;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using WELVAVEX.Utilities.ScanWin.Data_Store;
using WELVAVEX.Utilities.ScanWin.DeviceDiscovery;
using WELVAVEX.Utilities.ScanWin.Exchange_Inventory;
using NamedPipesHelper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;

namespace WELVAVEX.Utilities.ScanWin.WMI_Inventory
{
    public class Inventory : IInventory
    {
        private readonly IOptions _options;
        private readonly ILogger _logger;
        private readonly IDataStore _datastore;

        public Inventory()
        {
            //setup singleton classes
            _options = Common.Model.Options.Instance;
            _logger = Serilogger.Instance;
            _datastore = DataStore.Instance;

            LogOptions();
        }

        private void PerformDataStoreMaintenance()
        {
            int removedCount = 0;

            if (_options.Maintenance_RemoveOldComputers > 0)
            {
                _logger.LogMessage(LogTo.FileOnly, MessageLevel.Info, "Inventory", $"Performing DataStore maintenance - removing computers not scanned in {_options.Maintenance_RemoveOldComputers} days.");
                removedCount += _datastore.RemoveOldComputers(_options.Maintenance_RemoveOldComputers);
            }

            if (_options.Maintenance_RemoveUnscannedComputers)
            {
                _logger.LogMessage(LogTo.FileOnly, MessageLevel.Info, "Inventory", $"Performing DataStore maintenance - removing computers that have never been successfully scanned.");
                removedCount += _datastore.RemoveNonScannedComputers();
            }

            if (removedCount > 0)
            {
                _logger.LogMessage(LogTo.FileOnly, MessageLevel.Info, "Inventory", $"Removed {removedCount} computers from DataStore.");
            }
            else
            {
                _logger.LogMessage(LogTo.FileOnly, MessageLevel.Info, "Inventory", $"No computers removed from DataStore.");
            }
        }

        public int PerformInventory()
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            var returnCode = 0;

            //set up a cancellation token source to enable cancelling tasks
            var cancellationTokenSource = new CancellationTokenSource();

            //start the named pipe server to stop the scan if requested
            var nps = new NamedPipeServer(cancellationTokenSource);
            nps.StartServer("ScanWin");

            IDeviceDiscovery deviceDiscovery = null;
            var discoveryComplete = false;

            //First perform datastore maintenance in case we have loaded previous scan results.
            if (_options.Maintenance_RemoveOldComputers > 0 || _options.Maintenance_RemoveUnscannedComputers)
            {
                PerformDataStoreMaintenance();
            }

            //then import any data stores first so as to not duplicate discovery
            if (_options.ImportDataStores)
            {
                IImporter dsi = new Importer();
                dsi.ImportFromFolder(_options.ImportDataStoresPath);
            }

            //Perfrom Device Discovery based upon the options provided
            if (_options.DiscoveryRequested())
            {
                if (_options.DiscoverOnly)
                {
                    _logger.LogMessage(LogTo.FileOnly, MessageLevel.Info, "Inventory", "Discover only scan requested.");
                }

                deviceDiscovery = new Discovery();
                discoveryComplete = deviceDiscovery.DiscoverDevices();
                if (discoveryComplete == false && _options.ExportReports == false && _options.ExchangeInventoryRequested == false)
                {
                    if (!string.IsNullOrEmpty(_options.BaseFileName))
                    {
                        SaveNfoFile();
                    }
                    
                    _datastore.SaveDataStore();
                    return 0;
                }
            }
            else //DiscoveryRequested() was false - exit
            {
                if (_options.ExportReports == false && _options.ExchangeInventoryRequested == false)
                {
                    if (!string.IsNullOrEmpty(_options.BaseFileName))
                    {
                        SaveNfoFile();
                    }
                    
                    _datastore.SaveDataStore();
                    return 0;
                }
            }

            //Perform WMI Inventory (inventory, file scan, registry scan) on devices that have been discovered
            WmiInventoryScan ws = new WmiInventoryScan();
            if (ws == null)
            {
                _logger.LogMessage(LogTo.FileOnly, MessageLevel.Error, "WMI_Inventory", "Error instantiating WmiInventoryScan.");
                SaveNfoFile();
                returnCode = 1;
                return returnCode;
            }

            //set to true so as to not run the normal Processing if already run.
            var skipGeneralProcessing = false;

            if (!_options.DiscoverOnly && discoveryComplete && !cancellationTokenSource.IsCancellationRequested)
            {
                if (deviceDiscovery.Computers.Any())
                {
                    //Perform regular scanning operations
                    try
                    {
                        InventoryAllDiscoveredComputers(deviceDiscovery, ws, cancellationTokenSource);

                    }
                    catch (OutOfMemoryException ex)
                    {
                        _logger.LogMessage(LogTo.FileOnly, MessageLevel.Error, "WMI_Inventory", "Error: " + ex.GetBaseException().Message);
                        _logger.LogMessage(LogTo.FileOnly, MessageLevel.UltraVerboseLogging, "WMI_Inventory", string.Format("Info: Garbage Collector heap before collection: {0} MB", GC.GetTotalMemory(true) / 1024));
                        Thread.Sleep(4000);

                        GC.Collect();
                        GC.WaitForPendingFinalizers();

                        Thread.Sleep(4000);
                        _logger.LogMessage(LogTo.FileOnly, MessageLevel.UltraVerboseLogging, "WMI_Inventory", string.Format("Info: Garbage Collector heap before collection: {0} MB", GC.GetTotalMemory(true) / 1024));

                        skipGeneralProcessing = true;
                        returnCode = 1;
                    }
                    catch (OperationCanceledException)
                    {
                        _logger.LogMessage(LogTo.FileOnly, MessageLevel.Warning, "WMI_Inventory", "AIT inventory scan was cancelled.");
                        skipGeneralProcessing = true;
                        returnCode = 1;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogMessage(LogTo.FileOnly, MessageLevel.Error, "WMI_Inventory", "Error: " + ex.GetBaseException().Message);
                        returnCode = 1;
                    }
                }
                
                //log the number of instances
                if (_options.SqlEditionScan && !skipGeneralProcessing)
                {
                    var sqlDiscovered = _datastore.Computers.Where(w => w.ErrorOccurred == false).SelectMany(c => c.SqlInstances.Select(s => s)).Count();
                    _logger.LogStatistic("SQL Inst Discovered", sqlDiscovered.ToString());
                }
            }
            
            if (_options.ExchangeInventoryRequested && !skipGeneralProcessing && !cancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    IExchangeInventory exin = new ExchangeInventory();
                    exin.InventoryExchangeServers();
                    foreach (var exchangeServer in exin.ExchangeServers)
                    {
                        var comp = _datastore.GetComputer(null, exchangeServer.Name, null) ?? new Computer();
                        if (string.IsNullOrEmpty(comp.DiscoveryName))
                        {
                            comp.DiscoveryName = exchangeServer.Name;
                        }
                        comp.NameFromWMI = exchangeServer.Name;
                        comp.DiscoverySource = DiscoverySourceType.Exchange;
                        comp.ExchangeInstance.Product = "Exchange Server"; // Fix Issue with empty field
                        comp.ExchangeInstance.Version = exchangeServer.Version;
                        comp.ExchangeInstance.Edition = exchangeServer.GetEdition();
                        comp.ExchangeInstance.Roles = exchangeServer.GetRoles();
                        comp.ExchangeInstance.ScanDate = DateTime.UtcNow;
                        _datastore.AddComputer(comp);
                    }

                    if (exin.ExchangeServers != null)
                    {
                        _logger.LogStatistic("Exchange Instances Inventoried", exin.ExchangeServers.Count.ToString());
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogMessage(LogTo.FileOnly, MessageLevel.Error, "WMI_Inventory", "Error performing Exchange Inventory Scan: " + ex.Message);
                    returnCode = 1;
                }
            }

            //save the data store
            _datastore.SaveDataStore();

            //Generate the reports from either incremental datastore, full datastore, summary datastore.
            if (_options.ExportReports || (_options.ExportCollectedFiles && !cancellationTokenSource.IsCancellationRequested))
            {
                string baseFileName;
                string userTempFolder = string.Empty;
                if (_options.ZipExport) //Create user temp directory to dump the export files into.
                {
                    userTempFolder = GetUserTemporaryFolderPath(); //if user temporary folder can't be created - this will be null.

                    if (!string.IsNullOrEmpty(userTempFolder)) //if user temporary folder created successfully.
                    {
                        //set the base file name to reflect the user temporary folder: e.g. c:\users\<user>\AppData\Local\Temp\xxxxx.xxxx\ScanWin-xxxx-xxxx.yyy.
                        baseFileName = Path.Combine(userTempFolder, Path.GetFileName(_options.BaseFileName));
                    }
                    else //ZIP doesn't work if in C:\Windows\System32 for 64bit Windows and running on 32bit
                    {
                        baseFileName = _options.BaseFileName;
                        _logger.LogMessage(LogTo.FileOnly, MessageLevel.Warning, "Inventory", "Failed to create temporary directory, performing standard export instead of .ZIP export");
                    }
                }
                else
                {
                    baseFileName = _options.BaseFileName;
                }

                if (_options.ExportReports && !skipGeneralProcessing && !cancellationTokenSource.IsCancellationRequested)
                {
                    _logger.LogMessage(LogTo.FileOnly, MessageLevel.Info, "WMI_Inventory", "Saving Reports");
                    IReports reports = new Reports();
                    reports.SaveReports(baseFileName);
                }

                if (_options.ExportCollectedFiles && !skipGeneralProcessing && !cancellationTokenSource.IsCancellationRequested)
                {
                    // Save files obtained from File Scan
                    var exportFolder = Path.Combine(Path.GetDirectoryName(baseFileName),
                        "CollectedFiles"); // Base directory of saved reports and file name of current report
                    IReports reports = new Reports();
                    _logger.LogMessage(LogTo.FileOnly, MessageLevel.Info, "WMI_Inventory", "Saving Collected Files");
                    reports.SaveCollectedFiles(exportFolder);
                }

                if (_options.ZipExport && !string.IsNullOrEmpty(userTempFolder))
                {
                    //zip up the output put
                    string originalDataStore = DataStore.Instance.DATASTORE;
                    string dataStoreFileName = Path.GetFileName(originalDataStore);
                    string destinationDataStore = Path.Combine(userTempFolder, dataStoreFileName);
                    string zipFileBaseFolder = Path.GetDirectoryName(_options.BaseFileName);
                    string zipFileName = Path.ChangeExtension(Path.GetFileNameWithoutExtension(_options.BaseFileName), ".zip");
                    string zipFilePath = Path.Combine(zipFileBaseFolder, zipFileName);

                    if (Directory.Exists(userTempFolder))
                    {
                        //generate the nfo before the zip - saves the situation where the zip has to be recreated again if nfo is produced afterwards.
                        SaveNfoFile(baseFileName);

                        if (File.Exists(zipFilePath))
                        {
                            File.Delete(zipFilePath);
                        }

                        if (File.Exists(originalDataStore))
                        {
                            File.Copy(originalDataStore, destinationDataStore);
                        }

                        // If there is an md5 file for this data store, copy it as well but name it according to
                        // the destination copy that is expected to be there
                        if (File.Exists(originalDataStore + ".md5"))
                        {
                            File.Copy(originalDataStore + ".md5", destinationDataStore + ".md5");
                        }
                        
                        ZipFile.CreateFromDirectory(userTempFolder, zipFilePath);
                        Directory.Delete(userTempFolder, recursive: true);

                        _logger.LogMessage(LogTo.FileOnly, MessageLevel.Info, "WMI_Inventory", "Moved all reports into ZIP file: " + zipFilePath);
                    }
                }
            }

            stopWatch.Stop();
            _logger.LogStatistic("Time Taken", stopWatch.Elapsed.ToString());
            SaveNfoFile();
            return returnCode;
        }

        private string GetUserTemporaryFolderPath()
        {
            string tempFolder =
                Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()); 
                // This value is different depending on whether 32 bit process on 32bit machine, 32bit process on 64bit machine or 64bit process on 64bit machine
                // 32 bit process on 32 bit machine = "C:\Users\<user>\AppData\Local\Temp\"
                // 64 bit process on 32 bit machine = not applicable as 64 bit exe won't run on 32 bit operating system
                // 32 bit process on 64 bit machine = "C:\Users\<user>\AppData\Local\Temp\" even though C:\windows\System32\ also exists!
                // 64 bit process on 64 bit machine = "C:\Users\<user>\AppData\Local\Temp\"
                //Random folder provided by .NET above ensures concurrency of Scanwin on the same environment - given temp folder is the same user.
            try
            {
                Directory.CreateDirectory(tempFolder);
            }
            catch (Exception ex)
            {
                _logger.LogMessage(LogTo.Both, MessageLevel.Error, "Inventory", "Error creating user temporary folder: " + ex.Message);
                return null;
            }
            return tempFolder;
        }

        private void InventoryAllDiscoveredComputers(IDeviceDiscovery deviceDiscovery, WmiInventoryScan ws, CancellationTokenSource cancellationTokenSource)
        {
            //Concurrent Queue of exceptions
            ConcurrentQueue<Exception> exceptions = new ConcurrentQueue<Exception>();

            //Set Parallel Tasks and Cancellation Token.
            var parallelOptions = new ParallelOptions
            {
                MaxDegreeOfParallelism = _options.AppSetting_MaxThreads,
                CancellationToken = cancellationTokenSource.Token,
                TaskScheduler = new LimitedConcurrencyLevelTaskScheduler(_options.AppSetting_MaxThreads)
            };

            //process in batches so as to be able to stop a big scan if needed
            //entire process is exception handled and if exception thrown the rest of the code will NOT be processed.
            foreach (var computerList in deviceDiscovery.Computers.Batch(_options.AppSetting_ScanBatchSize))
            {
                //parallel run these tasks.
                Parallel.ForEach(Partitioner.Create(computerList), parallelOptions, (computerName, state) =>
                {
                    //catch any OutOfMemory Exceptions that may occur within scan.
                    try
                    {
                        //make sure that at least 32MB is available else throw OutOfMemory Exception - so can trap easier in code.
                        using (var memFailPoint = new MemoryFailPoint(32))
                        {
                            parallelOptions.CancellationToken.ThrowIfCancellationRequested();
                            ProcessComputer(ws, computerName, cancellationTokenSource);
                        }
                    }
                    catch (InsufficientMemoryException ex)
                    {
                        cancellationTokenSource.Cancel();
                        exceptions.Enqueue(ex);
                        state.Break();
                    }
                    catch (OutOfMemoryException ex)
                    {
                        cancellationTokenSource.Cancel();
                        exceptions.Enqueue(ex);
                        state.Break();
                    }
                    catch (AccessViolationException ex)
                    {
                        exceptions.Enqueue(ex);
                    }
                    catch (OperationCanceledException ex)
                    {
                        exceptions.Enqueue(ex);
                        state.Break();
                    }
                });

                //save data store so as not to lose inventory in case of error
                if (_options.AppSetting_SaveAfterEachScanBatch)
                {
                    _datastore.SaveDataStore();
                }

                //exceptions during the process cause the parallel loops to break and throw an aggregate exception.
                if (exceptions.Count > 0)
                {
                    throw new AggregateException(exceptions);
                }
            }
        }

        private void SaveNfoFile(string baseFileName)
        {
            if (!string.IsNullOrEmpty(baseFileName) && _logger != null)
            {
                try
                {
                    if (_options.IncludeMrNfo)
                    {
                        _logger.Save(baseFileName + "-MRNFO.xml");
                    }

                    _logger.SaveAsText(baseFileName + "-NFO.txt");
                }
                catch (Exception ex)
                {
                    _logger.LogMessage(LogTo.Both, MessageLevel.Error, "WMI_Inventory", "Unable to save NFO file: " + ex.Message);
                }
            }
        }

        private void SaveNfoFile()
        {
            SaveNfoFile(_options.BaseFileName);
        }

        private void ProcessComputer(WmiInventoryScan ws, string computerName, CancellationTokenSource cancellationTokenSource)
        {
            //main local cancellation token to timeout a hanging scan
            var ct = cancellationTokenSource.Token;
            using (var localCancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(_options.AppSetting_ScanTimeout + 2)))
            {
                _logger.LogMessage(LogTo.FileOnly, MessageLevel.Info, "WMI_Inventory", $"Processing: {computerName}");
                try
                {
                    if (ct.IsCancellationRequested)
                    {
                        return;
                    }

                    Computer comp = null;

                    //set local CancellationTokenSource to Default value of timeout + 2 seconds
                    //compensates for this task being queued in the tasks scheduler
                    var task = Task.Run(() => ws.InventoryComputer(computerName, cancellationTokenSource, localCancellationTokenSource.Token, ref comp));

                    //wait for completion of the task - this could lead to a hung thread unless the completed tasks are disposed of correctly.
                    if (!task.Wait(TimeSpan.FromSeconds(_options.AppSetting_ScanTimeout)))
                    {
                        localCancellationTokenSource.Cancel();
                        if (comp != null)
                        {
                            var msg = $"Timeout after {_options.AppSetting_ScanTimeout} seconds.";
                            comp.Errors.Add(new Error { Level = Common.Model.Enums.SwLogLevel.Information, Message = msg, Source = "InventoryComputer" });
                            comp.ErrorMessage = msg;
                            comp.ErrorOccurred = true;
                        }
                        throw new TimeoutException($"Timeout after {_options.AppSetting_ScanTimeout} seconds.");
                    }

                    var computer = task.Result ?? new Computer() { DiscoveryName = computerName };

                    _logger.LogMessage(LogTo.FileOnly, MessageLevel.Info, "WMI_Inventory", $"Finished: {computer.DiscoveryDisplayName}");
                }
                catch (Exception ex)
                {
                    var baseException = ex.GetBaseException();
                    _logger.LogMessage(LogTo.FileOnly, MessageLevel.Error, "WMI_Inventory", $"Error processing {computerName}: {baseException.Message}");
                    if (baseException is OutOfMemoryException || baseException is OperationCanceledException)
                        throw baseException;
                }
            }
        }

        private void LogOptions()
        {
            _logger.LogStatistic("Max Threads", _options.AppSetting_MaxThreads.ToString());

            if (_options.InventoryRequested)
            {
                if (_options.DiscoveryFromAd)
                {
                    _logger.LogStatistic("AD Discovery", "true");
                    _logger.LogStatistic("AD Domain", _options.AdDomain);
                    _logger.LogStatistic("AD Discovery Age", _options.AppSetting_AdMaxAge.ToString());
                }
                else
                {
                    _logger.LogStatistic("AD Discovery", "false");
                }

                if (!string.IsNullOrEmpty(_options.DeviceFile))
                {
                    _logger.LogStatistic("File Discovery", "true");
                    _logger.LogStatistic("Computer File", _options.DeviceFile);
                }
                else
                {
                    _logger.LogStatistic("File Discovery", "false");
                }

                if (!string.IsNullOrEmpty(_options.ComputerName))
                {
                    _logger.LogStatistic("Computer Discovery", "true");
                    _logger.LogStatistic("Computer Name", _options.ComputerName);
                }
                else
                {
                    _logger.LogStatistic("Computer Discovery", "false");
                }

                if (_options.DiscoveryFromIpRange)
                {
                    _logger.LogStatistic("IP Range Discovery", "true");
                    _logger.LogStatistic("IP Range", _options.DiscoveryIpRange);
                }
                else
                {
                    _logger.LogStatistic("IP Range Discovery", "false");
                }

                if (_options.DiscoverOnly)
                {
                    _logger.LogStatistic("Discover Only", "true");
                }
                else
                {
                    _logger.LogStatistic("Discover Only", "false");
                }

                if (!string.IsNullOrEmpty(_options.UserName))
                {
                    _logger.LogStatistic("Credentials", _options.UserName);
                }
                else
                {
                    _logger.LogStatistic("Credentials", "Integrated Authentication");
                }

                if (_options.FilePackageScan)
                {
                    _logger.LogStatistic("File Package Scan", "true");
                }
                else
                {
                    _logger.LogStatistic("File Package Scan", "false");
                }

                if (_options.RegistryPackageScan)
                {
                    _logger.LogStatistic("Registry Package Scan", "true");
                }
                else
                {
                    _logger.LogStatistic("Registry Package Scan", "false");
                }

                if (_options.SoftwareLogScan)
                {
                    _logger.LogStatistic("Software Uninstalls Scan", "true");
                }
                else
                {
                    _logger.LogStatistic("Software Uninstalls Scan", "false");
                }
            }

            if (_options.Maintenance_RemoveUnscannedComputers)
            {
                _logger.LogStatistic("Remove Unscanned Computers", "true");
            }

            if (_options.Maintenance_RemoveOldComputers >= 0)
            {
                _logger.LogStatistic("Remove Old Computers", _options.Maintenance_RemoveOldComputers.ToString());
            }

            if (_options.IncludeMrNfo)
            {
                _logger.LogStatistic("Include MRNFO File", "true");
            }
            else
            {
                _logger.LogStatistic("Include MRNFO File", "false");
            }

            if (_options.ImportDataStores)
            {
                _logger.LogStatistic("Import Data Stores", _options.ImportDataStoresPath);
            }

            _logger.LogStatistic("Base File Name", _options.BaseFileName);
            _logger.LogStatistic("Export Last Seen Days", $"{_options.AppSetting_ExportLastSeenDays}");
            _logger.LogStatistic("Scan Frequency", $"{_options.AppSetting_ScanFrequency}m");
            _logger.LogStatistic("Scan Timeout", $"{_options.AppSetting_ScanTimeout}s");
            _logger.LogStatistic("Force WMI Instrumentation", $"{_options.AppSetting_ForceWmiInstrumentation}");
            
        }
    }
}
