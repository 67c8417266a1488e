using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Net;
using System.Reflection;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Common.WMI.Common;
using WELVAVEX.Common.WMI.Common.Enums;

namespace WELVAVEX.Common.WMI
{
    /// <summary>
    /// A WMI connection to one computer (this one or a remote one) and what ScanWin reads through it:
    /// WQL queries, the registry (StdRegProv), SQL Server, processes and files (CIM_DataFile and the admin share).
    /// </summary>
    public partial class WMI : IWmi
    {
        #region Fields

        private readonly Dictionary<string, ManagementScope> _scopes = new Dictionary<string, ManagementScope>(StringComparer.InvariantCultureIgnoreCase);
        private readonly ConnectionOptions _connectionOptions;
        private ManagementClass _registry;

        /// <summary>
        /// The name the connection was made with (also the host of the admin share)
        /// </summary>
        private string _connectedName;

        #endregion

        #region Properties

        public string ComputerName { get; private set; }

        public string DomainName { get; private set; }

        public bool IsLocalComputer { get; private set; }

        public string ConnectedIpAddress { get; private set; }

        public ICredential Credential { get; private set; }

        public bool CanConnect { get; private set; }

        public string ConnectMessage { get; private set; }

        /// <summary>
        /// What went wrong while working with the computer
        /// </summary>
        public List<WmiLogItem> WmiLog { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Connects to a computer. A connection that fails sets CanConnect to false and ConnectMessage instead of throwing.
        /// </summary>
        /// <param name="wmiLibrary">WMI library of the caller; this class talks through System.Management</param>
        /// <param name="computerName">Computer to connect to, "." or empty for this computer</param>
        /// <param name="hostname">Name to try when computerName can't be reached, can be null</param>
        /// <param name="userName">user, DOMAIN\user or user@domain; null for the current user</param>
        /// <param name="password">Password of the user</param>
        public WMI(WmiLibrary wmiLibrary, string computerName, string hostname, string userName, string password)
        {
            WmiLog = new List<WmiLogItem>();

            if (string.IsNullOrEmpty(computerName))
            {
                computerName = ".";
            }

            IsLocalComputer = IpHelper.IsLocal(computerName);

            if (!string.IsNullOrEmpty(userName))
            {
                Credential = new Credential(userName, password);
            }

            _connectionOptions = new ConnectionOptions
            {
                Impersonation = ImpersonationLevel.Impersonate,
                Authentication = AuthenticationLevel.PacketPrivacy,
                EnablePrivileges = true
            };

            // WMI refuses credentials for a local connection: this computer is read as the current user
            if (Credential != null && !IsLocalComputer)
            {
                _connectionOptions.Username = Credential.GetUserNameWithDomain();
                _connectionOptions.Password = Credential.PlainTextPassword;
            }

            // the discovery name first, then the host name when the first can't be reached
            if (!Connect(computerName)
                && !string.IsNullOrEmpty(hostname)
                && !hostname.Equals(computerName, StringComparison.InvariantCultureIgnoreCase))
            {
                Connect(hostname);
            }

            var host = computerName == "." ? Dns.GetHostName() : _connectedName;
            ConnectedIpAddress = IpHelper.ResolveHostToIpAddress(host)?.ToString();
        }

        #endregion

        #region Connection

        /// <summary>
        /// Microsoft.Management.Infrastructure (MI) when it can be loaded here, else System.Management (Instrumentation).
        /// This class talks to computers through System.Management whichever library is detected.
        /// </summary>
        public static WmiLibrary DetectWmiLibraryCapability()
        {
            try
            {
                Assembly.Load(new AssemblyName("Microsoft.Management.Infrastructure"));
                return WmiLibrary.Infrastructure;
            }
            catch (Exception)
            {
                return WmiLibrary.Instrumentation;
            }
        }

        private bool Connect(string computerName)
        {
            _connectedName = computerName;
            _scopes.Clear();
            _registry = null;

            try
            {
                GetScope(WmiStringConsts.ROOTCIMV2);

                var computerSystem = GetWmiProperties("Select Name, Domain from " + WmiStringConsts.WIN32_COMPUTERSYSTEM)
                    .Properties.FirstOrDefault();
                ComputerName = computerSystem?.GetStringValue("Name")
                    ?? (IsLocalComputer ? Environment.MachineName : computerName);
                DomainName = computerSystem?.GetStringValue("Domain");
                CanConnect = true;
                ConnectMessage = null;
            }
            catch (Exception ex)
            {
                // RPC server unavailable, access denied, ...
                CanConnect = false;
                ConnectMessage = ex.Message;
            }

            return CanConnect;
        }

        /// <summary>
        /// The connected scope of a namespace ("root\cimv2", "Root/WMI", ...)
        /// </summary>
        private ManagementScope GetScope(string wmiNamespace)
        {
            var name = string.IsNullOrEmpty(wmiNamespace)
                ? WmiStringConsts.ROOTCIMV2
                : wmiNamespace.Replace('/', '\\').Trim('\\');

            if (!_scopes.TryGetValue(name, out var scope))
            {
                var path = IsLocalComputer
                    ? $"\\\\.\\{name}"
                    : $"\\\\{_connectedName}\\{name}";
                scope = new ManagementScope(path, _connectionOptions);
                scope.Connect();
                _scopes[name] = scope;
            }

            return scope;
        }

        public bool TestConnection(out string message)
        {
            try
            {
                Query(WmiStringConsts.ROOTCIMV2, "Select Name from " + WmiStringConsts.WIN32_COMPUTERSYSTEM);
                message = "Connected to " + (ComputerName ?? _connectedName);
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }

        public void Dispose()
        {
            _registry?.Dispose();
            _registry = null;
            _scopes.Clear();
            GC.SuppressFinalize(this);
        }

        #endregion

        #region WQL

        public WmiProperties GetWmiProperties(string wmiQuery)
        {
            return GetWmiProperties(WmiStringConsts.ROOTCIMV2, wmiQuery);
        }

        /// <summary>
        /// One dictionary of property name to value per object returned; properties without a value are left out,
        /// arrays are joined with ";" and WMI date times keep their form (yyyyMMddHHmmss.ffffff+UUU).
        /// A class or namespace this computer does not have gives no objects (and a warning in WmiLog).
        /// </summary>
        public WmiProperties GetWmiProperties(string wmiNamespace, string wmiQuery)
        {
            var result = new WmiProperties();

            try
            {
                foreach (var wmiObject in Query(wmiNamespace, wmiQuery))
                {
                    result.Properties.Add(GetProperties(wmiObject));
                }
            }
            catch (ManagementException ex) when (ex.ErrorCode == ManagementStatus.InvalidClass
                                                 || ex.ErrorCode == ManagementStatus.InvalidNamespace)
            {
                AddLog(WmiLogLevel.Warning, nameof(GetWmiProperties), $"{wmiQuery} ({wmiNamespace}): {ex.Message.Trim()}");
            }

            return result;
        }

        private List<ManagementObject> Query(string wmiNamespace, string wmiQuery)
        {
            using (var searcher = new ManagementObjectSearcher(GetScope(wmiNamespace), new ObjectQuery(wmiQuery)))
            using (var collection = searcher.Get())
            {
                return collection.Cast<ManagementObject>().ToList();
            }
        }

        private static Dictionary<string, string> GetProperties(ManagementBaseObject wmiObject)
        {
            var properties = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            foreach (PropertyData property in wmiObject.Properties)
            {
                var value = ValueToString(property.Value);
                if (value != null)
                {
                    properties[property.Name] = value;
                }
            }

            return properties;
        }

        private static string ValueToString(object value)
        {
            if (value == null)
            {
                return null;
            }

            if (value is Array array && !(value is string))
            {
                // flatten arrays, e.g. IPAddress
                var items = array.Cast<object>()
                    .Select(ValueToString)
                    .Where(x => !string.IsNullOrEmpty(x));
                return string.Join(";", items);
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A string for a WQL literal in single quotes: backslashes doubled, quotes escaped
        /// </summary>
        private static string EscapeWql(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        #endregion

        #region Namespaces and classes

        public bool WmiClassExists(string wmiClass)
        {
            return WmiClassExists(WmiStringConsts.ROOTCIMV2, wmiClass);
        }

        public bool WmiClassExists(string wmiNamespace, string wmiClass)
        {
            try
            {
                return Query(wmiNamespace, $"Select * from meta_class where __CLASS = '{EscapeWql(wmiClass)}'").Any();
            }
            catch (ManagementException ex) when (ex.ErrorCode == ManagementStatus.InvalidNamespace)
            {
                return false;
            }
        }

        /// <summary>
        /// Whether a namespace exists, given in full e.g. root\SecurityCenter2
        /// </summary>
        public bool WmiNamespaceExists(string wmiNamespace)
        {
            var name = wmiNamespace.Replace('/', '\\').Trim('\\');
            var slash = name.LastIndexOf('\\');
            if (slash < 0)
            {
                return name.Equals("root", StringComparison.InvariantCultureIgnoreCase);
            }

            return WmiNamespaceExists(name.Substring(0, slash), name.Substring(slash + 1));
        }

        /// <summary>
        /// Whether a namespace has a child namespace of this name
        /// </summary>
        public bool WmiNamespaceExists(string wmiRootNamespace, string wmiNamespace)
        {
            try
            {
                return Query(wmiRootNamespace, $"Select Name from __NAMESPACE where Name = '{EscapeWql(wmiNamespace)}'").Any();
            }
            catch (ManagementException ex) when (ex.ErrorCode == ManagementStatus.InvalidNamespace)
            {
                return false;
            }
        }

        /// <summary>
        /// The namespaces in root, in full e.g. root\cimv2
        /// </summary>
        public List<string> GetNamespaces()
        {
            return GetNamespaces("root");
        }

        /// <summary>
        /// The child namespaces of a namespace, in full e.g. root\Microsoft\SqlServer\ComputerManagement15
        /// </summary>
        public List<string> GetNamespaces(string wmiNamespace)
        {
            var name = wmiNamespace.Replace('/', '\\').Trim('\\');

            try
            {
                return Query(name, "Select Name from __NAMESPACE")
                    .Select(x => name + "\\" + x["Name"])
                    .ToList();
            }
            catch (ManagementException ex) when (ex.ErrorCode == ManagementStatus.InvalidNamespace)
            {
                return new List<string>();
            }
        }

        public List<string> GetClasses(string wmiNamespace)
        {
            try
            {
                return Query(wmiNamespace, "Select * from meta_class")
                    .Select(x => x["__CLASS"] as string)
                    .ToList();
            }
            catch (ManagementException ex) when (ex.ErrorCode == ManagementStatus.InvalidNamespace)
            {
                return new List<string>();
            }
        }

        #endregion

        #region SQL Server

        /// <summary>
        /// One item per SQL Server instance from SqlServiceAdvancedProperty in every
        /// root\Microsoft\SqlServer\ComputerManagement* namespace (the newest namespace first)
        /// </summary>
        public WmiRegSqls GetSqlAdvancedProperties()
        {
            var result = new WmiRegSqls();

            var namespaces = GetNamespaces(@"root\Microsoft\SqlServer")
                .Where(x => x.Substring(x.LastIndexOf('\\') + 1).StartsWith("ComputerManagement", StringComparison.InvariantCultureIgnoreCase))
                .OrderByDescending(x => x.Substring(x.LastIndexOf('\\') + 1 + "ComputerManagement".Length).ParseInt() ?? 0);

            foreach (var wmiNamespace in namespaces)
            {
                // SqlServiceType 1: the database engine
                var properties = GetWmiProperties(wmiNamespace,
                    "Select ServiceName, PropertyName, PropertyNumValue, PropertyStrValue, PropertyValueType from SqlServiceAdvancedProperty where SqlServiceType = 1");

                foreach (var service in properties.Properties.GroupBy(x => x.GetStringValue("ServiceName")))
                {
                    if (string.IsNullOrEmpty(service.Key)
                        || result.SqlInstances.Exists(x => x.InstanceName.Equals(service.Key, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        continue;
                    }

                    // PropertyValueType 0: PropertyStrValue, else PropertyNumValue
                    var values = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                    foreach (var property in service)
                    {
                        values[property.GetStringValue("PropertyName") ?? string.Empty] = property.GetStringValue("PropertyValueType") == "0"
                            ? property.GetStringValue("PropertyStrValue")
                            : property.GetStringValue("PropertyNumValue");
                    }

                    result.SqlInstances.Add(new WmiRegSql
                    {
                        InstanceName = service.Key,
                        Edition = values.GetStringValue("SKUNAME"),
                        Version = values.GetStringValue("VERSION"),
                        ServicePack = values.GetStringValue("SPLEVEL"),
                        InstallPath = values.GetStringValue("INSTALLPATH"),
                        DataPath = values.GetStringValue("DATAPATH"),
                        LanguageCode = values.GetStringValue("LANGUAGE"),
                        IsClustered = values.GetStringValue("CLUSTERED") == "1"
                    });
                }
            }

            return result;
        }

        #endregion

        #region Processes

        /// <summary>
        /// DOMAIN\user running a process, null when it can't be read
        /// </summary>
        public string GetProcessOwner(int processId)
        {
            foreach (var process in Query(WmiStringConsts.ROOTCIMV2, $"Select Handle, ProcessId from {WmiStringConsts.WIN32_PROCESS} where ProcessId = {processId}"))
            {
                var outParameters = process.InvokeMethod("GetOwner", null, null);
                if (Convert.ToUInt32(outParameters["ReturnValue"]) != 0)
                {
                    continue;
                }

                var user = outParameters["User"] as string;
                var domain = outParameters["Domain"] as string;
                return string.IsNullOrEmpty(domain) ? user : domain + "\\" + user;
            }

            return null;
        }

        /// <summary>
        /// Starts a command line on the computer (Win32_Process.Create)
        /// </summary>
        /// <returns>Win32_Process.Create's return value, 0 when started</returns>
        public uint StartProcess(string process, out uint processId)
        {
            using (var processClass = new ManagementClass(GetScope(WmiStringConsts.ROOTCIMV2), new ManagementPath(WmiStringConsts.WIN32_PROCESS), new ObjectGetOptions()))
            {
                var inParameters = processClass.GetMethodParameters("Create");
                inParameters["CommandLine"] = process;
                var outParameters = processClass.InvokeMethod("Create", inParameters, null);

                var returnValue = Convert.ToUInt32(outParameters["ReturnValue"]);
                processId = returnValue == 0 ? Convert.ToUInt32(outParameters["ProcessId"]) : 0;
                return returnValue;
            }
        }

        /// <summary>
        /// Starts each process in turn, waiting (up to its WaitMs) for it to end when wait is set
        /// </summary>
        /// <returns>Whether every process started</returns>
        public bool StartProcesses(WmiProcesses processes, bool wait)
        {
            var started = true;

            foreach (var process in processes.Processes)
            {
                try
                {
                    var returnValue = StartProcess(process.Script, out var processId);
                    if (returnValue != 0)
                    {
                        started = false;
                        AddLog(WmiLogLevel.Error, nameof(StartProcesses), $"{process.Publisher} {process.Description}: starting {process.Script} returned {returnValue}");
                        continue;
                    }

                    if (wait)
                    {
                        WaitForProcess(processId, process.WaitMs);
                    }
                }
                catch (Exception ex)
                {
                    started = false;
                    AddLog(WmiLogLevel.Error, nameof(StartProcesses), $"{process.Publisher} {process.Description}: starting {process.Script} failed: {ex.Message}");
                }
            }

            return started;
        }

        private void WaitForProcess(uint processId, int waitMs)
        {
            var until = DateTime.UtcNow.AddMilliseconds(waitMs);
            while (DateTime.UtcNow < until
                   && Query(WmiStringConsts.ROOTCIMV2, $"Select ProcessId from {WmiStringConsts.WIN32_PROCESS} where ProcessId = {processId}").Any())
            {
                System.Threading.Thread.Sleep(Math.Min(500, Math.Max(waitMs, 1)));
            }
        }

        #endregion

        #region Log

        private void AddLog(WmiLogLevel level, string source, string message)
        {
            WmiLog.Add(new WmiLogItem(level, source, message));
        }

        #endregion
    }
}
