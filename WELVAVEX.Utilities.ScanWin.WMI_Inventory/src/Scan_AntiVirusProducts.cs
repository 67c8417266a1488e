using WELVAVEX.Common.WMI;
using WELVAVEX.Common.WMI.Common;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using System.Collections.Generic;
using System.Linq;

namespace WELVAVEX.Utilities.ScanWin.WMI_Inventory
{
    public static class Scan_AntiVirusProducts
    {
        private const string WmiNamespace = @"root\SecurityCenter2";
        private const string WmiClass = @"AntivirusProduct";
        private const string WmiQuery = @"select displayName, productState, instanceGuid from AntivirusProduct";
        
        public static void DoScan(Computer comp, WMI wmi)
        {
            comp.AntiVirusProducts.Clear();

            //this namespace and class exist ONLY on Windows 7, Windows 8/8.1 and Windows 10
            if (!NamespaceAndClassExist(wmi)) return;
            
            var wmiObjects = wmi.GetWmiProperties(WmiNamespace, WmiQuery);
            if (wmiObjects == null || !wmiObjects.Properties.Any()) { return; }

            foreach (var prop in wmiObjects.Properties)
            {
                ProcessProperty(comp, prop);
            }
        }

        private static bool NamespaceAndClassExist(WMI wmi)
        {
            return wmi.WmiNamespaceExists(WmiNamespace) && wmi.WmiClassExists(WmiNamespace, WmiClass);
        }

        private static void ProcessProperty(Computer comp, Dictionary<string, string> prop)
        {
            var avProduct = new AntiVirusProduct()
            {
                Name = prop.GetStringValue("displayName")
            };

            var productState = prop.GetStringValue("productState");
            if (!string.IsNullOrEmpty(productState))
            {
                //productState has no published format except that which is arrived at from the below:
                //https://askwoody.com/2018/dealing-with-antivirus-code-page-70/
                //this method decodes that AV state
                var stateValue = int.Parse(productState);
                var stateHex = stateValue.ToString("x").PadLeft(6, '0');

                //Windows Defender returns different hex than reported on afore mentioned site - (1000 vs 1010).
                avProduct.Enabled = stateHex.Substring(2, 2) == "10";
                avProduct.UpToDate = stateHex.Substring(4, 2) == "00";

                comp.AntiVirusProducts.Add(avProduct);
            }
        }
    }
}
