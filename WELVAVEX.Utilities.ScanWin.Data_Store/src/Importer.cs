using System;
using System.IO;
using System.Linq;
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Logger.Serilog;
using WELVAVEX.Utilities.ScanWin.Common.Model;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    /// <summary>
    /// Imports the data stores of other scans (e.g. one per scanning computer) into the data store
    /// </summary>
    public class Importer : IImporter
    {
        private const string SOURCE = "Importer";

        private readonly ILogger _logger;
        private readonly DataStore _datastore;

        public Importer()
        {
            _logger = Serilogger.Instance;
            _datastore = DataStore.Instance;
        }

        public int ImportFromFolder(string path)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                _logger.LogMessage(LogTo.Both, MessageLevel.Error, SOURCE, $"Import folder not found: {path}");
                return 0;
            }

            var imported = 0;
            var ownDataStore = Path.GetFullPath(_datastore.DATASTORE);
            foreach (var file in Directory.GetFiles(path, "*.xml").OrderBy(f => f))
            {
                if (string.Equals(Path.GetFullPath(file), ownDataStore, StringComparison.InvariantCultureIgnoreCase))
                    continue;

                DataStoreModel model;
                var readTime = DateTime.UtcNow;
                try
                {
                    model = DataStore.ReadDataStore(file);
                }
                catch (Exception ex)
                {
                    _logger.LogMessage(LogTo.Both, MessageLevel.Warning, SOURCE, $"Skipping {file}, not a data store: {ex.GetBaseException().Message}");
                    continue;
                }

                var count = 0;
                foreach (var computer in model.Computers)
                {
                    var existing = _datastore.GetComputer(computer.DiscoveryName, computer.NameFromWMI, computer.ConnectedIpAddress);
                    if (existing == null || IsNewerScan(computer, existing))
                    {
                        _datastore.AddComputer(computer);
                        count++;
                    }
                }

                // keep the checksum findings of the imported store in the data store's own log
                foreach (var logItem in model.Log.Where(l => l.TimeStamp >= readTime))
                    _datastore.AddLogItem(logItem.Message);
                _datastore.AddLogItem($"Imported {count} of {model.Computers.Count} computers from {Path.GetFileName(file)}.");
                imported += count;
            }

            return imported;
        }

        /// <summary>
        /// Whether the imported computer was scanned later than the stored one
        /// </summary>
        private static bool IsNewerScan(Computer imported, Computer existing)
        {
            var importedDate = DataStore.GetLastScanDate(imported);
            var existingDate = DataStore.GetLastScanDate(existing);
            if (importedDate == null)
                return false;
            return existingDate == null || importedDate > existingDate;
        }
    }
}
