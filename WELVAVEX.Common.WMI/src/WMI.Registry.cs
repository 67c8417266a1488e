using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using WELVAVEX.Common.WMI.Common;
using WELVAVEX.Common.WMI.Common.Enums;
using WELVAVEX.Common.WMI.Common.Model;
using WELVAVEX.Common.WMI.WmiDecoder;

namespace WELVAVEX.Common.WMI
{
    /// <summary>
    /// The registry of the computer, read through StdRegProv
    /// </summary>
    public partial class WMI
    {
        #region Fields

        /// <summary>
        /// A locale code (ExtensionMethods.Locales) in a key name, e.g. ACAD-7101:409
        /// </summary>
        private static readonly Regex LocaleRegex = new Regex("(?<![0-9A-F])(" + string.Join("|", Common.ExtensionMethods.Locales) + ")(?![0-9A-F])", RegexOptions.IgnoreCase);

        #endregion

        #region Registry Keys

        /// <summary>
        /// Names of the sub keys of a key, empty when the key does not exist
        /// </summary>
        public List<string> GetRegKeys(RegHive regHive, string subKey)
        {
            var outParameters = InvokeRegistryMethod("EnumKey", regHive, subKey, null);
            if (Convert.ToUInt32(outParameters["ReturnValue"]) != 0 || !(outParameters["sNames"] is string[] names))
            {
                return new List<string>();
            }

            return names.ToList();
        }

        #endregion

        #region Registry Values

        /// <summary>
        /// The values of a key (those named, or every value when none is named), and of its sub keys to searchDepth
        /// levels (at least one) when searchSubKeys is set. One WmiRegResult per key holding any of the values.
        /// In HKEY_USERS a sub key that is not there is looked for under every user's key.
        /// </summary>
        public WmiRegResults GetRegKeyValues(RegHive regHive, string subKey, bool searchSubKeys, ushort searchDepth, params RegProperty[] keys)
        {
            var results = new WmiRegResults();
            subKey = (subKey ?? string.Empty).Trim('\\');
            var depth = searchSubKeys ? Math.Max((int)searchDepth, 1) : 0;

            if (regHive == RegHive.HKEY_USERS && !RegKeyExists(regHive, subKey))
            {
                foreach (var user in GetRegKeys(regHive, string.Empty))
                {
                    AddRegKeyValues(results, regHive, user + "\\" + subKey, depth, keys);
                }
            }
            else
            {
                AddRegKeyValues(results, regHive, subKey, depth, keys);
            }

            return results;
        }

        /// <summary>
        /// GetRegKeyValues as the scans call it
        /// </summary>
        public WmiRegResults GetRegistryValues(RegHive regHive, string subKey, bool searchSubKeys, ushort searchDepth = 0, params RegProperty[] keys)
        {
            return GetRegKeyValues(regHive, subKey, searchSubKeys, searchDepth, keys);
        }

        private void AddRegKeyValues(WmiRegResults results, RegHive regHive, string subKey, int depth, RegProperty[] keys)
        {
            var outParameters = InvokeRegistryMethod("EnumValues", regHive, subKey, null);
            if (Convert.ToUInt32(outParameters["ReturnValue"]) != 0)
            {
                // no such key
                return;
            }

            var names = outParameters["sNames"] as string[] ?? new string[0];
            var types = outParameters["Types"] as int[] ?? new int[0];
            var result = new WmiRegResult(regHive, subKey);

            if (keys == null || keys.Length == 0)
            {
                for (var i = 0; i < names.Length && i < types.Length; i++)
                {
                    result.RegResultKeys.Add(ReadRegValue(regHive, subKey, names[i], names[i], types[i]));
                }
            }
            else
            {
                foreach (var key in keys)
                {
                    var i = Array.FindIndex(names, x => x.Equals(key.Name, StringComparison.InvariantCultureIgnoreCase));
                    if (i >= 0 && i < types.Length)
                    {
                        result.RegResultKeys.Add(ReadRegValue(regHive, subKey, names[i], key.ResultName, types[i]));
                    }
                }
            }

            if (result.RegResultKeys.Any())
            {
                results.WmiRegResultItems.Add(result);
            }

            if (depth > 0)
            {
                foreach (var child in GetRegKeys(regHive, subKey))
                {
                    AddRegKeyValues(results, regHive, subKey.Length == 0 ? child : subKey + "\\" + child, depth - 1, keys);
                }
            }
        }

        /// <summary>
        /// A value read with the StdRegProv method of its type: string, string (expanded), byte[], uint, string[] or ulong
        /// </summary>
        private RegResultItem ReadRegValue(RegHive regHive, string subKey, string name, string resultName, int type)
        {
            string methodName;
            string outName;
            switch (type)
            {
                case 1:
                    methodName = "GetStringValue";
                    outName = "sValue";
                    break;
                case 2:
                    methodName = "GetExpandedStringValue";
                    outName = "sValue";
                    break;
                case 3:
                    methodName = "GetBinaryValue";
                    outName = "uValue";
                    break;
                case 4:
                    methodName = "GetDWORDValue";
                    outName = "uValue";
                    break;
                case 7:
                    methodName = "GetMultiStringValue";
                    outName = "sValue";
                    break;
                case 11:
                    methodName = "GetQWORDValue";
                    outName = "uValue";
                    break;
                default:
                    return new RegResultItem(name, resultName, null);
            }

            var outParameters = InvokeRegistryMethod(methodName, regHive, subKey, name);
            var value = Convert.ToUInt32(outParameters["ReturnValue"]) == 0 ? outParameters[outName] : null;
            return new RegResultItem(name, resultName, value);
        }

        private bool RegKeyExists(RegHive regHive, string subKey)
        {
            return Convert.ToUInt32(InvokeRegistryMethod("EnumKey", regHive, subKey, null)["ReturnValue"]) == 0;
        }

        private ManagementBaseObject InvokeRegistryMethod(string methodName, RegHive regHive, string subKey, string valueName)
        {
            if (_registry == null)
            {
                _registry = new ManagementClass(GetScope(@"root\default"), new ManagementPath("StdRegProv"), new ObjectGetOptions());
            }

            var inParameters = _registry.GetMethodParameters(methodName);
            inParameters["hDefKey"] = (uint)regHive;
            inParameters["sSubKeyName"] = subKey;
            if (valueName != null)
            {
                inParameters["sValueName"] = valueName;
            }

            return _registry.InvokeMethod(methodName, inParameters, null);
        }

        #endregion

        #region Find Registry Packages

        /// <summary>
        /// The keys of registry packages (FindRegs), each result carrying its package's Process
        /// </summary>
        public WmiRegFoundResult FindRegs(RegistryPackages registryPackages)
        {
            var result = FindRegs(registryPackages.AsRegsToFind());

            foreach (var item in result.RegPackageWmiRegResultItems)
            {
                var package = registryPackages.Publishers
                    .Where(x => string.Equals(x.Name, item.Publisher, StringComparison.InvariantCultureIgnoreCase))
                    .SelectMany(x => x.Packages)
                    .FirstOrDefault(x => string.Equals(x.Name, item.Package, StringComparison.InvariantCultureIgnoreCase));
                item.Process = package?.Process ?? PackageProcess.None;
            }

            return result;
        }

        /// <summary>
        /// Reads the keys to find, grouped by publisher and package; values with a RegDecode are decoded.
        /// A package is left out when one of its mandatory keys is not there (a key looked for once per locale
        /// needs one of its locales).
        /// </summary>
        public WmiRegFoundResult FindRegs(RegsToFind regsToFind)
        {
            var result = new WmiRegFoundResult();

            foreach (var package in regsToFind.Keys.GroupBy(x => new { x.Publisher, x.Package }))
            {
                var packageResults = new Dictionary<RegToFind, WmiRegResults>();

                foreach (var regToFind in package)
                {
                    var regResults = GetRegKeyValues(regToFind.RegHive, regToFind.SubKey, false, 0, regToFind.Properties.ToArray());
                    foreach (var regResultItem in regResults.WmiRegResultItems.SelectMany(x => x.RegResultKeys))
                    {
                        var property = regToFind.Properties.Find(x => x.Name.Equals(regResultItem.Name, StringComparison.InvariantCultureIgnoreCase));
                        if (property != null && property.DecodeMethod != RegDecode.None)
                        {
                            Decoder.DecodeRegResultItemValue(regResultItem, property.DecodeMethod);
                        }
                    }

                    packageResults[regToFind] = regResults;
                }

                var missing = package.Where(x => x.Mandatory)
                    .GroupBy(x => x.RegHive.GetKeyName(LocaleRegex.Replace(x.SubKey, "{locale}")), StringComparer.InvariantCultureIgnoreCase)
                    .FirstOrDefault(x => !x.Any(k => packageResults[k].WmiRegResultItems.Any()));
                if (missing != null)
                {
                    AddLog(WmiLogLevel.Information, nameof(FindRegs), $"{package.Key.Publisher} {package.Key.Package}: mandatory key {missing.Key} not found");
                    continue;
                }

                foreach (var regResults in packageResults.Values.Where(x => x.WmiRegResultItems.Any()))
                {
                    result.Add(package.Key.Publisher, package.Key.Package, regResults);
                }
            }

            return result;
        }

        /// <summary>
        /// One serial number per key found with a Serial (or completed by its package's Process, e.g. PITLookup),
        /// from the values read under the result names Serial, Product (else the package's name), Version and
        /// Type (else NetworkType)
        /// </summary>
        public static WmiSerialNumberItems GetWmiSerialNumbers(WmiRegFoundResult wmiRegFoundResult)
        {
            var result = new WmiSerialNumberItems();

            foreach (var item in wmiRegFoundResult.RegPackageWmiRegResultItems)
            {
                foreach (var wmiRegResult in item.WmiRegResultItems.SelectMany(x => x.WmiRegResultItems))
                {
                    var serialNumber = new WmiSerialNumberItem
                    {
                        Publisher = item.Publisher,
                        Description = item.Package,
                        Product = wmiRegResult.GetRegKeyValue("Product")?.ToString() ?? item.Package,
                        Version = wmiRegResult.GetRegKeyValue("Version")?.ToString(),
                        Serial = wmiRegResult.GetRegKeyValue("Serial")?.ToString(),
                        Type = (wmiRegResult.GetRegKeyValue("Type") ?? wmiRegResult.GetRegKeyValue("NetworkType"))?.ToString(),
                        Process = item.Process == PackageProcess.None ? null : item.Process.ToString()
                    };

                    if (!string.IsNullOrEmpty(serialNumber.Serial) || serialNumber.Process != null)
                    {
                        result.SerialNumbers.Add(serialNumber);
                    }
                }
            }

            return result;
        }

        #endregion
    }
}
