using System;
using System.Collections.Generic;
using System.Net.Sockets;
using WELVAVEX.Common.WMI.Common.Objects;

namespace WELVAVEX.Common.WMI.Common
{
    // ReSharper disable once InconsistentNaming
    public interface IWmi : IDisposable
    {
        /// <summary>
        /// IWmi extends IDisposable, so each instance should be disposed when the caller is done
        /// with it.
        /// </summary>
        string ComputerName { get; }
        string DomainName { get; }
        bool IsLocalComputer { get; }
        string ConnectedIpAddress { get; }
        ICredential Credential { get; }

        List<string> GetClasses(string wmiNamespace);
        List<string> GetNamespaces();
        List<string> GetNamespaces(string wmiNamespace);

        List<string> GetRegKeys(Enums.RegHive regHive, string subKey);
        /// <summary>
        /// keys is a params array, so callers may pass any number of RegProperty values, including
        /// none.
        /// </summary>
        WmiRegResults GetRegKeyValues(Enums.RegHive regHive, string subKey, bool searchSubKeys, ushort searchDepth, params RegProperty[] keys);
        WmiProperties GetWmiProperties(string wmiNamespace, string wmiQuery);
        WmiProperties GetWmiProperties(string wmiQuery);

        string GetProcessOwner(int processId);

        WmiRegSqls GetSqlAdvancedProperties();

        WmiFiles FindFiles_WMI(WmiFilesToFind filesToFind);
        WmiRegFoundResult FindRegs(RegsToFind regsToFind);

        bool WmiClassExists(string wmiNamespace, string wmiClass);
        bool WmiNamespaceExists(string wmiNamespace);
        bool WmiNamespaceExists(string wmiRootNamespace, string wmiNamespace);

        /// <summary>
        /// C# requires implementations to assign message on every return path, whether the test
        /// succeeds or fails.
        /// </summary>
        bool TestConnection(out string message);
        uint StartProcess(string process, out uint processId);
    }
}
