using System;
using System.Collections.Generic;
using System.Linq;

namespace WELVAVEX.Common.WMI.Common
{
    /// <summary>
    /// A registry value read from a key
    /// </summary>
    public class RegResultItem
    {
        /// <summary>
        /// Name of the registry value
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Name the value is reported under (RegProperty.ResultName)
        /// </summary>
        public string ResultName { get; set; }
        /// <summary>
        /// string, uint, ulong, string[] or byte[] as read, or the decoded string
        /// </summary>
        public object Value { get; set; }
        public RegResultItem(string name,
            string resultName,
            object value)
        {
            Name = name;
            ResultName = string.IsNullOrEmpty(resultName) ? name : resultName;
            Value = value;
        }
    }

    /// <summary>
    /// The values read from one registry key
    /// </summary>
    public class WmiRegResult
    {
        /// <summary>
        /// Full key name, e.g. HKEY_LOCAL_MACHINE\SOFTWARE\...
        /// </summary>
        public string RegKey { get; set; }
        public List<RegResultItem> RegResultKeys { get; set; }
        public WmiRegResult(Enums.RegHive regHive, string subKey)
        {
            RegKey = regHive.GetKeyName(subKey);
            RegResultKeys = new List<RegResultItem>();
        }

        /// <summary>
        /// Value of the registry value with this name (or result name), null when not read
        /// </summary>
        public object GetRegKeyValue(string name)
        {
            return GetRegKeysByName(name).FirstOrDefault()?.Value;
        }

        /// <summary>
        /// Values read with this name, or else with this result name
        /// </summary>
        public List<RegResultItem> GetRegKeysByName(string name)
        {
            var result = RegResultKeys
                .Where(x => string.Equals(x.Name, name, StringComparison.InvariantCultureIgnoreCase))
                .ToList();
            if (!result.Any())
            {
                result = RegResultKeys
                    .Where(x => string.Equals(x.ResultName, name, StringComparison.InvariantCultureIgnoreCase))
                    .ToList();
            }

            return result;
        }
    }

    public class WmiRegResults
    {
        public List<WmiRegResult> WmiRegResultItems { get; set; }
        public WmiRegResults()
        {
            WmiRegResultItems = new List<WmiRegResult>();
        }
    }
}
