using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Logger.Serilog;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Utilities.ScanWin.Common.Model;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    /// <summary>
    /// The XML data store of every computer discovered and scanned, with an MD5 checksum file beside it
    /// </summary>
    public class DataStore : IDataStore
    {
        #region Constants

        private const string DATASTORE_FILENAME = "ScanWin-DataStore.xml";
        private const string CHECKSUM_EXTENSION = ".md5";
        private const string SOURCE = "DataStore";

        #endregion

        private static DataStore _dataStore;
        private static readonly object _instanceLock = new object();
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(DataStoreModel));

        private readonly object _lock = new object();
        private readonly ILogger _logger;
        private readonly DataStoreModel _model;

        public string DATASTORE { get; private set; }

        public List<Computer> Computers
        {
            get { return _model.Computers; }
        }

        public static DataStore Instance
        {
            get
            {
                lock (_instanceLock)
                {
                    if (_dataStore == null)
                    {
                        _dataStore = new DataStore();
                    }
                    return _dataStore;
                }
            }
        }

        private DataStore()
        {
            _logger = Serilogger.Instance;
            DATASTORE = GetDataStorePath(Options.Instance);
            _model = LoadDataStore(DATASTORE);
        }

        #region Public Methods

        public Computer GetComputer(string discoveryName, string wmiName, string ipAddress)
        {
            lock (_lock)
            {
                return FindComputer(discoveryName, wmiName, ipAddress);
            }
        }

        public void AddComputer(Computer computer)
        {
            if (computer == null)
                return;

            lock (_lock)
            {
                var index = _model.Computers.IndexOf(computer);
                if (index < 0)
                {
                    var existing = FindComputer(computer.DiscoveryName, computer.NameFromWMI, computer.ConnectedIpAddress);
                    if (existing != null)
                        index = _model.Computers.IndexOf(existing);
                }

                if (index >= 0)
                    _model.Computers[index] = computer;
                else
                    _model.Computers.Add(computer);
            }
        }

        public int RemoveOldComputers(int days)
        {
            if (days <= 0)
                return 0;

            var oldest = DateTime.UtcNow.AddDays(-days);
            int removed;
            lock (_lock)
            {
                removed = _model.Computers.RemoveAll(c => GetLastScanDate(c) != null && GetLastScanDate(c) < oldest);
                if (removed > 0)
                    AddLogItem($"Removed {removed} computers not scanned in {days} days.");
            }
            return removed;
        }

        public int RemoveNonScannedComputers()
        {
            int removed;
            lock (_lock)
            {
                removed = _model.Computers.RemoveAll(c => !c.HasSuccessfulScan);
                if (removed > 0)
                    AddLogItem($"Removed {removed} computers never successfully scanned.");
            }
            return removed;
        }

        public void SaveDataStore()
        {
            lock (_lock)
            {
                try
                {
                    _model.Updated = DateTime.UtcNow;
                    var folder = Path.GetDirectoryName(DATASTORE);
                    if (!string.IsNullOrEmpty(folder))
                        Directory.CreateDirectory(folder);

                    using (var stream = new FileStream(DATASTORE, FileMode.Create, FileAccess.Write))
                    {
                        _serializer.Serialize(stream, _model);
                    }
                    File.WriteAllText(DATASTORE + CHECKSUM_EXTENSION, GetChecksum(DATASTORE));

                    _logger.LogMessage(LogTo.FileOnly, MessageLevel.Info, SOURCE, $"Saved {_model.Computers.Count} computers to {DATASTORE}");
                }
                catch (Exception ex)
                {
                    _logger.LogMessage(LogTo.Both, MessageLevel.Error, SOURCE, $"Error saving data store {DATASTORE}: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Reads a data store file, checking it against its checksum file: a store changed outside ScanWin (or without
        /// its checksum) is reported in the log and recorded in the store's own log.
        /// </summary>
        /// <param name="path">data store file</param>
        /// <returns>the data store read</returns>
        public static DataStoreModel ReadDataStore(string path)
        {
            DataStoreModel model;
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                model = (DataStoreModel)_serializer.Deserialize(stream);
            }

            string message = null;
            if (!File.Exists(path + CHECKSUM_EXTENSION))
            {
                message = $"Data store {Path.GetFileName(path)} has no checksum file, it cannot be verified.";
            }
            else
            {
                var expected = File.ReadAllText(path + CHECKSUM_EXTENSION).Trim().Split(' ')[0];
                if (!expected.Equals(GetChecksum(path), StringComparison.InvariantCultureIgnoreCase))
                    message = $"Data store {Path.GetFileName(path)} does not match its checksum: it was modified outside ScanWin.";
            }

            if (message != null)
            {
                model.Log.Add(new DataStoreLogItem { TimeStamp = DateTime.UtcNow, Message = message });
                Serilogger.Instance.LogMessage(LogTo.Both, MessageLevel.Warning, SOURCE, message);
            }

            return model;
        }

        #endregion

        #region Private Methods

        private DataStoreModel LoadDataStore(string path)
        {
            if (File.Exists(path))
            {
                try
                {
                    var model = ReadDataStore(path);
                    _logger.LogMessage(LogTo.FileOnly, MessageLevel.Info, SOURCE, $"Loaded {model.Computers.Count} computers from {path}");
                    return model;
                }
                catch (Exception ex)
                {
                    // keep the unreadable store rather than overwrite it on save
                    var backup = path + ".bak";
                    File.Copy(path, backup, true);
                    _logger.LogMessage(LogTo.Both, MessageLevel.Error, SOURCE, $"Error reading data store {path} ({ex.GetBaseException().Message}), copied to {backup} and starting a new data store.");
                }
            }

            var created = new DataStoreModel { Created = DateTime.UtcNow, Updated = DateTime.UtcNow };
            created.Log.Add(new DataStoreLogItem { TimeStamp = DateTime.UtcNow, Message = "Data store created." });
            return created;
        }

        /// <summary>
        /// Order of matching: the WMI name, then the discovery name, then the IP address of a computer never connected to
        /// by name (a loopback or local address never matches: each scanner has its own).
        /// </summary>
        private Computer FindComputer(string discoveryName, string wmiName, string ipAddress)
        {
            Computer computer = null;

            if (!string.IsNullOrEmpty(wmiName))
                computer = _model.Computers.FirstOrDefault(c => string.Equals(c.Name, wmiName, StringComparison.InvariantCultureIgnoreCase));

            if (computer == null && !string.IsNullOrEmpty(discoveryName))
            {
                var hostName = discoveryName.HostFromFqdn();
                computer = _model.Computers.FirstOrDefault(c =>
                    (string.IsNullOrEmpty(wmiName) || string.IsNullOrEmpty(c.NameFromWMI) || c.NameFromWMI.Equals(wmiName, StringComparison.InvariantCultureIgnoreCase)) &&
                    (string.Equals(c.DiscoveryName, discoveryName, StringComparison.InvariantCultureIgnoreCase) ||
                     string.Equals(c.NameFromWMI, hostName, StringComparison.InvariantCultureIgnoreCase)));
            }

            if (computer == null && !string.IsNullOrEmpty(ipAddress) && !IpHelper.IsLocal(ipAddress))
                computer = _model.Computers.FirstOrDefault(c => string.IsNullOrEmpty(c.NameFromWMI) && string.Equals(c.ConnectedIpAddress, ipAddress, StringComparison.InvariantCultureIgnoreCase));

            return computer;
        }

        /// <summary>
        /// The last successful scan, else the last scan attempt or discovery (null when the computer has no date at all)
        /// </summary>
        internal static DateTime? GetLastScanDate(Computer computer)
        {
            if (computer.LastSuccessfulScan != null)
                return computer.LastSuccessfulScan;
            if (computer.ScanFinish > DateTime.MinValue)
                return computer.ScanFinish;
            return computer.ActiveDirectory?.QueryDate ?? computer.ExchangeInstance?.ScanDate;
        }

        internal void AddLogItem(string message)
        {
            lock (_lock)
            {
                _model.Log.Add(new DataStoreLogItem { TimeStamp = DateTime.UtcNow, Message = message });
            }
            _logger.LogMessage(LogTo.FileOnly, MessageLevel.Info, SOURCE, message);
        }

        private static string GetDataStorePath(IOptions options)
        {
            var path = options.AppSetting_DataStorePath;
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(AppContext.BaseDirectory, DATASTORE_FILENAME);
            else if (!Path.HasExtension(path)) // a folder
                path = Path.Combine(path, DATASTORE_FILENAME);

            // one data store per scanning computer
            if (options.AppSetting_PerComputerDataStore)
                path = Path.Combine(Path.GetDirectoryName(path) ?? string.Empty,
                    Path.GetFileNameWithoutExtension(path) + "-" + Environment.MachineName + Path.GetExtension(path));

            return path;
        }

        private static string GetChecksum(string path)
        {
            using (var md5 = MD5.Create())
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                var hash = md5.ComputeHash(stream);
                var sb = new StringBuilder();
                foreach (var b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        #endregion
    }
}
