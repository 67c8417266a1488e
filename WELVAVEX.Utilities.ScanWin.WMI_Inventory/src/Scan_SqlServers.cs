using System;
using System.Collections.Generic;
using System.Linq;
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Common.WMI;
using WELVAVEX.Common.WMI.Common;
using WELVAVEX.Common.WMI.Common.Enums;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using WELVAVEX.Utilities.ScanWin.Common.Model.Enums;

namespace WELVAVEX.Utilities.ScanWin.WMI_Inventory
{
    public static class Scan_SqlServers
    {
        #region Scan Methods

        public static void DoScan(Computer comp, WMI wmi, ILogger logger)
        {
            comp.SqlInstances.Clear();
            var sqlInstances = new List<SqlInstance>();
            //Scan for SQL Instances Installed
            try
            {
                WmiRegSqls wmiSqls = wmi.GetSqlAdvancedProperties();
                if (wmiSqls != null && wmiSqls.SqlInstances.Any())
                    foreach (WmiRegSql sql in wmiSqls.SqlInstances.Where(w => !string.IsNullOrEmpty(w.Edition)))
                    {
                        var sqlInstance = new SqlInstance
                        {
                            InstanceName = sql.InstanceName?.Replace("MSSQL$", string.Empty),
                            InstallPath = sql.InstallPath,
                            DataPath = sql.DataPath,
                            Edition = sql.Edition,
                            Version = sql.Version,
                            ServicePack = sql.ServicePack,
                            LanguageCode = sql.LanguageCode,
                            IsClustered = sql.IsClustered,
                            ScanDate = DateTime.UtcNow
                        };
                        sqlInstances.Add(sqlInstance);
                    }
            }
            catch (Exception ex)
            {
                logger.LogMessage(LogTo.Both, MessageLevel.Error, nameof(WMI_Inventory), $"Error collecting SQL Instances via WMI on {comp.NameFromWMI}: {ex.Message}");
                comp.Errors.Add( new Error
                {
                    Level = SwLogLevel.Error,
                    Source = "InventoryComputer",
                    Message = $"Error collecting SQL Instances via WMI : {ex.Message.RemoveExtendedCharacters()}"
                });
            }

            //accomplished using registry scans
            var registrySqlInstances = GetSqlInstancesFromRegistry(wmi);
            var windowsInternalDb = GetWindowsInternalDatabaseFromRegistry(wmi);
            if (windowsInternalDb != null)
                registrySqlInstances.Add(windowsInternalDb);

            //Add any instances not already found by WMI - local only
            if (registrySqlInstances.Any())
                foreach (SqlInstance registryInstance in registrySqlInstances)
                    if (!sqlInstances.Exists(w => string.Equals(w.InstanceName, registryInstance.InstanceName, StringComparison.InvariantCultureIgnoreCase)))
                        sqlInstances.Add(registryInstance);

            comp.SqlInstances = sqlInstances;
        }

        public static List<SqlInstance> GetSqlInstancesFromRegistry(WMI wmi)
        {
            var sqlInstances = new List<SqlInstance>();
            var sqlRegSources = new List<SqlRegSource>();
            //Full SQL Instances
            WmiRegResults wmiSqls = wmi.GetRegistryValues(RegHive.HKEY_LOCAL_MACHINE, @"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL", false);
            if (wmiSqls != null && wmiSqls.WmiRegResultItems.Any())
                foreach (var item in wmiSqls.WmiRegResultItems[0].RegResultKeys)
                    sqlRegSources.Add(new SqlRegSource
                    {
                        Type = "FullSQL",
                        InstanceName = item.Name,
                        InstanceId = item.Value?.ToString(),
                        RegPath = $@"SOFTWARE\Microsoft\Microsoft SQL Server\{item.Value}\Setup"
                    });

            //LocalDB SQL Instances
            foreach (string key in wmi.GetRegKeys(RegHive.HKEY_LOCAL_MACHINE, @"SOFTWARE\Microsoft\Microsoft SQL Server Local DB\Installed Versions"))
            {
                wmiSqls = wmi.GetRegistryValues(RegHive.HKEY_LOCAL_MACHINE, $@"SOFTWARE\Microsoft\Microsoft SQL Server Local DB\Installed Versions\{key}", false, 0, new RegProperty("ParentInstance") );
                if (wmiSqls != null && wmiSqls.WmiRegResultItems.Any())
                    foreach (var item in wmiSqls.WmiRegResultItems[0].RegResultKeys)
                    {
                        string parentInstance = item.Value?.ToString();
                        sqlRegSources.Add(new SqlRegSource
                        {
                            Type = "LocalDB",
                            InstanceName = parentInstance,
                            InstanceId = parentInstance,
                            RegPath = $@"SOFTWARE\Microsoft\Microsoft SQL Server\{parentInstance}\Setup"
                        });
                    }
            }

            if (!sqlRegSources.Any()) return sqlInstances;

            foreach (var sqlRegSource in sqlRegSources)
            {
                var item = new SqlInstance { InstanceName = sqlRegSource.InstanceName };

                RegProperty[] regProperties =
                {
                    new RegProperty("Edition"),
                    new RegProperty("Version"),
                    new RegProperty("SP"),
                    new RegProperty("SQLPath"),
                    new RegProperty("SQLDataRoot"),
                    new RegProperty("Language")
                };
                WmiRegResults wmiRegResults = wmi.GetRegistryValues(RegHive.HKEY_LOCAL_MACHINE, sqlRegSource.RegPath, false, 0, regProperties);
                if (wmiRegResults != null && wmiRegResults.WmiRegResultItems.Any())
                {
                    var wmiRegResult = wmiRegResults.WmiRegResultItems[0];

                    item.Edition = wmiRegResult.GetRegKeyValue("Edition")?.ToString();
                    item.Version = wmiRegResult.GetRegKeyValue("Version")?.ToString();
                    item.ServicePack = wmiRegResult.GetRegKeyValue("SP")?.ToString();
                    item.InstallPath = wmiRegResult.GetRegKeyValue("SQLPath")?.ToString();
                    item.DataPath = wmiRegResult.GetRegKeyValue("SQLDataRoot")?.ToString();
                    item.LanguageCode = wmiRegResult.GetRegKeyValue("Language")?.ToString();
                    item.ScanDate = DateTime.UtcNow;

                    sqlInstances.Add(item);
                }
            }

            return sqlInstances;
        }

        public static SqlInstance GetWindowsInternalDatabaseFromRegistry(WMI wmi)
        {
            SqlInstance wid = null;
            try
            {
                WmiRegResults wmiRegResults = wmi.GetRegistryValues(RegHive.HKEY_LOCAL_MACHINE, @"SOFTWARE\Microsoft\Microsoft SQL Server\MSWIN8.SQLWID\MSSQLSERVER\CurrentVersion", false, 0, new RegProperty("CurrentVersion"), new RegProperty("Language"));
                if (wmiRegResults != null && wmiRegResults.WmiRegResultItems.Any())
                {
                    wid = new SqlInstance();
                    var wmiRegResult = wmiRegResults.WmiRegResultItems[0];
                    wid.Version = wmiRegResult.GetRegKeyValue("CurrentVersion")?.ToString();
                    wid.LanguageCode = wmiRegResult.GetRegKeyValue("Language")?.ToString();

                    wmiRegResult = wmi.GetRegistryValues(RegHive.HKEY_LOCAL_MACHINE, @"SOFTWARE\Microsoft\Microsoft SQL Server\MSWIN8.SQLWID\Setup", false, 0, new RegProperty("Edition"), new RegProperty("SQLBinRoot")).WmiRegResultItems[0];
                    wid.InstanceName = "MSWIN8.SQLWID";
                    wid.Edition = wmiRegResult.GetRegKeyValue("Edition")?.ToString();
                    wid.InstallPath = wmiRegResult.GetRegKeyValue("SQLBinRoot")?.ToString();


                }
            }
            catch
            {
                // ignored: no instance without its setup key
                wid = null;
            }

            return wid;
        }
        #endregion

        public class SqlRegSource
        {
            public string InstanceName { get; set; }
            public string InstanceId { get; set; }
            public string Type { get; set; }
            public string RegPath { get; set; }
        }
    }
}
