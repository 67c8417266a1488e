// Stand-in for System.Management (WMI) on non-Windows hosts, reading the machine files in $SCANWIN_WMI_MACHINES
// (stubs/README.md). This file: StdRegProv's registry reads, Win32_Process.Create and GetOwner, CIM_DataFile.Delete.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Row = System.Collections.Generic.Dictionary<string, object>;

namespace System.Management
{
    internal static class Methods
    {
        #region Signatures
        // "Class.Method" -> its in-parameters; StdRegProv's getters also take the value types they read
        private static readonly Dictionary<string, string[]> InNames = new Dictionary<string, string[]>(Machine.Ignore)
        {
            ["StdRegProv.EnumKey"] = new[] { "hDefKey", "sSubKeyName" },
            ["StdRegProv.EnumValues"] = new[] { "hDefKey", "sSubKeyName" },
            ["Win32_Process.Create"] = new[] { "CommandLine", "CurrentDirectory", "ProcessStartupInformation" },
            ["Win32_Process.GetOwner"] = new string[0],
            ["CIM_DataFile.Delete"] = new string[0]
        };
        private static readonly Dictionary<string, int[]> Getters = new Dictionary<string, int[]>(Machine.Ignore)
        {
            ["GetStringValue"] = new[] { 1, 2 },   // REG_SZ, REG_EXPAND_SZ
            ["GetExpandedStringValue"] = new[] { 2, 1 },
            ["GetMultiStringValue"] = new[] { 7 },   // REG_MULTI_SZ
            ["GetDWORDValue"] = new[] { 4 },   // REG_DWORD
            ["GetQWORDValue"] = new[] { 11 },   // REG_QWORD
            ["GetBinaryValue"] = new[] { 3 }   // REG_BINARY
        };

        private static string[] Signature(ManagementObject target, string methodName)
        {
            return target.ClassName.Equals("StdRegProv", StringComparison.OrdinalIgnoreCase) && Getters.ContainsKey(methodName)
                ? new[] { "hDefKey", "sSubKeyName", "sValueName" }
                : InNames.GetValueOrDefault(target.ClassName + "." + methodName) ?? throw new ManagementException(ManagementStatus.InvalidMethod);
        }

        // the in-parameters object to fill with the indexer; null for a method that takes none
        internal static ManagementBaseObject InParameters(ManagementObject target, string methodName)
        {
            var parameters = new ManagementBaseObject("__PARAMETERS");
            foreach (var name in Signature(target, methodName))
            {
                parameters.Values[name] = name == "hDefKey" ? 0x80000002u : null;   // HKEY_LOCAL_MACHINE unless set
            }

            return parameters.Values.Count == 0 ? null : parameters;
        }
        #endregion

        #region Invoke
        internal static ManagementBaseObject Invoke(ManagementObject target, Machine machine, string methodName, ManagementBaseObject inParameters)
        {
            Signature(target, methodName);
            object In(string name) => inParameters?.Values.GetValueOrDefault(name);
            var result = new ManagementBaseObject("__PARAMETERS");
            var row = target.Source ?? new Row();
            switch ((target.ClassName + "." + methodName).ToLowerInvariant() + (target.Source == null ? "" : "()"))
            {
                case "win32_process.create":
                    // 21: invalid parameter
                    var processId = string.IsNullOrWhiteSpace(In("CommandLine") as string) ? (uint?)null
                        : CreateProcess(machine, ((string)In("CommandLine")).Trim(), target.Scope.User);
                    result.Values["ReturnValue"] = processId == null ? 21u : 0u;
                    result.Values["ProcessId"] = processId;
                    break;
                case "win32_process.getowner()":
                    // "DOMAIN\user" from Owner, else User and Domain; 2 (access denied) for a process without them
                    var owner = (row.GetValueOrDefault("Owner") as string)?.Split('\\');
                    var user = owner?.Last() ?? row.GetValueOrDefault("User") as string;
                    result.Values["ReturnValue"] = user == null ? 2u : 0u;
                    result.Values["Domain"] = owner == null ? row.GetValueOrDefault("Domain") as string : owner.Length > 1 ? owner[0] : null;
                    result.Values["User"] = user;
                    break;
                case "cim_datafile.delete()":
                    // 9: invalid object (the file is no longer there)
                    result.Values["ReturnValue"] = machine.DeleteFile(row.GetValueOrDefault("Name") as string) ? 0u : 9u;
                    break;
                case var call when call.StartsWith("stdregprov.", StringComparison.Ordinal) && target.Source == null:
                    return Registry(machine, methodName, In("hDefKey"), In("sSubKeyName") as string, In("sValueName") as string);
                default:
                    throw new ManagementException(ManagementStatus.InvalidMethod);
            }

            return result;
        }

        // return codes: 0, 2 no such key, 1 no such value, 6 unknown hive, 0x80041005 (type mismatch) a value of another type
        private static ManagementBaseObject Registry(Machine machine, string methodName, object hDefKey, string subKey, string valueName)
        {
            var result = new ManagementBaseObject("__PARAMETERS");
            var hive = (unchecked(Convert.ToInt64(hDefKey ?? 0x80000002u, CultureInfo.InvariantCulture)) & 0xFFFFFFFF) - 0x80000000L;
            var known = hive >= 0 && hive < Machine.Hives.Length && Machine.Hives[hive].Length > 0;
            var key = known ? machine.GetKey(Machine.Hives[hive], subKey) : null;
            var code = key != null ? 0u : known ? 2u : 6u;
            if (Getters.TryGetValue(methodName, out var types))
            {
                var found = key?.Values.TryGetValue(valueName ?? "", out var value) == true ? value : ((int Type, object Data)?)null;
                code = key == null ? code : found == null ? 1u : types.Contains(found.Value.Type) ? 0u : 0x80041005;
                var data = code == 0 ? found.Value.Data : null;
                result.Values[types[0] == 1 || types[0] == 2 || types[0] == 7 ? "sValue" : "uValue"] = data is string text && types[0] == 2
                    ? machine.Expand(text) : data;
            }
            else if (methodName.Equals("EnumKey", StringComparison.OrdinalIgnoreCase))
            {
                // StdRegProv gives null, not an empty array, for a key without sub-keys or values
                result.Values["sNames"] = key?.Children.Count > 0 ? key.Children.ToArray() : null;
            }
            else
            {
                result.Values["sNames"] = key?.Values.Count > 0 ? key.Values.Keys.ToArray() : null;
                result.Values["Types"] = key?.Values.Count > 0 ? key.Values.Values.Select(v => v.Type).ToArray() : null;
            }

            result.Values["ReturnValue"] = code;
            return result;
        }

        // adds the process to the machine's Win32_Process table, owned by the connected account
        private static uint CreateProcess(Machine machine, string commandLine, string owner)
        {
            var executable = commandLine.StartsWith("\"", StringComparison.Ordinal) ? commandLine.Split('"')[1] : commandLine.Split(' ')[0];
            var name = executable.Substring(executable.LastIndexOf('\\') + 1);
            name = name.Contains('.') ? name : name + ".exe";
            var table = machine.Table("root\\cimv2", "Win32_Process");
            var processId = (uint)(table.Select(r => Convert.ToInt64(r.GetValueOrDefault("ProcessId") ?? 0, CultureInfo.InvariantCulture)).DefaultIfEmpty(0).Max() + 4);
            table.Add(new Row(Machine.Ignore)
            {
                ["Name"] = name,
                ["Caption"] = name,
                ["ExecutablePath"] = executable.Contains('\\') ? executable : "C:\\Windows\\System32\\" + name,
                ["CommandLine"] = commandLine,
                ["ProcessId"] = processId,
                // started by WMI's provider host, as Win32_Process.Create's processes are
                ["ParentProcessId"] = table.FirstOrDefault(r => Machine.Ignore.Equals(r.GetValueOrDefault("Name") as string, "WmiPrvSE.exe"))?.GetValueOrDefault("ProcessId") ?? 0u,
                ["Handle"] = processId.ToString(CultureInfo.InvariantCulture),
                ["CreationDate"] = ManagementDateTimeConverter.ToDmtfDateTime(DateTime.Now),
                ["Owner"] = owner
            });
            return processId;
        }
        #endregion
    }
}
