using System.Collections.Generic;

namespace WELVAVEX.Common.WMI.Common
{
    /// <summary>
    /// This must be used for all WMI Classes
    /// </summary>
    public interface IWMI
    {
        string ComputerName { get; }
        string DomainName { get; }
        bool IsLocalComputer { get; }
        string ConnectedIpAddress { get; }

        ICredential Credential { get; }

        /// <summary>
        /// IWMI does not extend IDisposable, so a using statement will not accept an IWMI-typed
        /// variable; callers must call Dispose explicitly.
        /// </summary>
        void Dispose();

        List<string> GetClasses(string wmiNamespace);
        /// <summary>
        /// All root namespaces
        /// </summary>
        List<string> GetNamespaces();
        List<string> GetRegKeys(Enums.RegHive regHive, string subKey);

        /// <summary>
        /// With no keys listed, the params array arrives empty, not null.
        /// </summary>
        WmiRegResults GetRegKeyValues(Enums.RegHive regHive, string subKey, bool searchSubKeys, params RegProperty[] keys);
        WmiProperties GetWmiProperties(string wmiNamespace, string wmiQuery);
        WmiProperties GetWmiProperties(string wmiQuery);
        WmiRegSqls GetSqlAdvancedProperties();
        /// <summary>
        /// Gets list of files representing a specific query
        /// </summary>
        WmiFiles FindFiles_WMI(WmiFilesToFind filesToFind);
        /// <summary>
        /// Gets list of keys representing a specific query
        /// </summary>
        WmiRegFoundResult FindRegs(RegsToFind regsToFind);
        bool WmiClassExists(string wmiNamespace, string wmiClass);
        bool WmiNamespaceExists(string wmiNamespace);
        bool WmiNamespaceExists(string wmiRootNamespace, string wmiNamespace);
        /// <summary>
        /// Implementations must assign message on every return path, including failure.
        /// </summary>
        bool TestConnection(out string message);
        uint StartProcess(string process, out uint processId);
    }
}
