using WELVAVEX.Common.WMI;
using WELVAVEX.Common.WMI.Common;
using WELVAVEX.Utilities.ScanWin.Common;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using System.Collections.Generic;
using System.Linq;

namespace WELVAVEX.Utilities.ScanWin.WMI_Inventory
{
    public static class Scan_EnvironmentVariables
    {
        private const string WmiQuery = @"select Name, SystemVariable, Caption, UserName, VariableValue from Win32_Environment where Name != 'Path' and Name != 'PSModulePath' and Name != 'USERNAME' and Name != 'ComSpec' and Name != 'PATHEXT' and Name != 'windir' and Name != 'os' and Name != 'NUMBER_OF_PROCESSORS' and Name != 'TEMP' and Name != 'TMP' and not Name like 'PROCESSOR[_]%'";

        public static void DoScan(Computer comp, WMI wmi)
        {
            comp.EnvironmentVariables.Clear();
            var wmiObjects = wmi.GetWmiProperties(WmiQuery);

            if (wmiObjects == null || !wmiObjects.Properties.Any()) { return; }

            foreach (var prop in wmiObjects.Properties)
            {
                ProcessProperty(comp, prop);
            }
        }

        private static void ProcessProperty(Computer comp, Dictionary<string, string> prop)
        {
            var env = new EnvironmentVariable()
            {
                Name = prop.GetStringValue("Name"),
                Value = prop.GetStringValue("VariableValue")
            };

            if (string.IsNullOrEmpty(env.Name) || string.IsNullOrEmpty(env.Value)) { return; }

            if (env.Name.IsIncludedPublisherEnvironmentVariable() == false) return;

            comp.EnvironmentVariables.Add(env);
        }
    }
}
