using WELVAVEX.Common.WMI;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using System.Linq;

namespace WELVAVEX.Utilities.ScanWin.WMI_Inventory
{
    public static class Scan_Registry
    {
        public static void DoScan(Computer comp, WMI wmi, WELVAVEX.Common.WMI.Common.RegistryPackages registryPackages)
        {
            // exit if parameter objects do not exist
            if (registryPackages == null || !registryPackages.Publishers.Any())
                return;

            // clear any existing registry keys
            comp.RegistryKeys.Clear();
            // find registry packages
            var registryPackagesResults = wmi.FindRegs(registryPackages);
            // exit if no results
            if (registryPackagesResults == null || !registryPackagesResults.RegPackageWmiRegResultItems.Any())
                return;

            foreach (var regResultsItem in registryPackagesResults.RegPackageWmiRegResultItems)
            {
                foreach (var wmiregResults in regResultsItem.WmiRegResultItems)
                {
                    foreach (var wmiRegResult in wmiregResults.WmiRegResultItems)
                    {
                        foreach (var keyItem in wmiRegResult.RegResultKeys)
                        {
                            // found key, add it to List
                            var key = new RegistryKey()
                            {
                                Key = wmiRegResult.RegKey,
                                Publisher = regResultsItem.Publisher,
                                Package = regResultsItem.Package,
                                Name = keyItem.Name,
                                // REG_MULTI_SZ strings joined with ';', REG_BINARY as hex
                                Value = keyItem.Value is string[] strings ? string.Join(";", strings)
                                    : keyItem.Value is byte[] bytes ? System.Convert.ToHexString(bytes)
                                    : keyItem.Value?.ToString()
                            };
                            if (!string.IsNullOrEmpty(key.Name) && !string.IsNullOrEmpty(key.Value))
                                comp.RegistryKeys.Add(key);
                        }
                    }
                }
            }
        }
    }
}
