using System;
using System.Collections.Generic;
using System.Linq;
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Common.WMI;
using WELVAVEX.Common.WMI.Common;
using WELVAVEX.Common.WMI.Common.Enums;
using WELVAVEX.Utilities.ScanWin.Common;
using WELVAVEX.Utilities.ScanWin.Common.Model;

namespace WELVAVEX.Utilities.ScanWin.WMI_Inventory
{
    public static class Scan_SoftwareInstalls
    {
        private static readonly ILogger _logger = WELVAVEX.Common.Logger.Serilog.Serilogger.Instance;

        public static void DoScan(Computer comp, WMI wmi)
        {
            var startTime = DateTime.UtcNow;

            var uninstallKeyPaths = new[]
            {
                @"Software\Microsoft\Windows\CurrentVersion\Uninstall\",
                @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\"
            };

            var regHiveList = new[] { RegHive.HKEY_LOCAL_MACHINE, RegHive.HKEY_USERS };

            var softwareInstalls = new List<SoftwareInstall>();
            var result = new List<WmiRegResult>();

            RegProperty[] props = {
                    new RegProperty("Publisher"),
                    new RegProperty("DisplayName"),
                    new RegProperty("DisplayVersion"),
                    new RegProperty("InstallDate"),
                    new RegProperty("InstallLocation")
                };

            foreach (var uninstallKeyPath in uninstallKeyPaths)
            {
                foreach (var regHive in regHiveList)
                {
                    try
                    {
                        var ret = wmi.GetRegistryValues(regHive, uninstallKeyPath, true, 1, props);

                        result.AddRange(ret.WmiRegResultItems);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogMessage(LogTo.Console, MessageLevel.Error, "WMI_Inventory", $"Error connecting to {regHive}:{uninstallKeyPath} on {wmi.ComputerName}: {ex.Message}");
                    }
                }
            }

            foreach (var reg in result)
            {
                if (string.IsNullOrEmpty(reg.GetRegKeyValue("DisplayName") as string))
                {
                    continue;
                }

                if (!(reg.GetRegKeyValue("Publisher") as string).IsIncludedPublisher())
                {
                    continue;
                }

                var softwareInstall = new SoftwareInstall
                {
                    Publisher = (reg.GetRegKeyValue("Publisher") as string).RemoveInvalidXMLCharacters(),
                    Product = (reg.GetRegKeyValue("DisplayName") as string).RemoveInvalidXMLCharacters(),
                    Version = (reg.GetRegKeyValue("DisplayVersion") as string).RemoveInvalidXMLCharacters(),
                    InstallDate = ConvertMsiInstallDate((reg.GetRegKeyValue("InstallDate") as string).RemoveInvalidXMLCharacters()),
                    InstallPath = (reg.GetRegKeyValue("InstallLocation") as string).RemoveInvalidXMLCharacters(),
                    ScanDate = startTime
                };

                softwareInstalls.Add(softwareInstall);
            }

            var orderedList = softwareInstalls
                .Distinct(new SoftwareInstallComparer())
                .OrderBy(o => o.Publisher)
                .ThenBy(o => o.Product)
                .ThenBy(o => o.Version);

            comp.SoftwareInstalls.Clear();
            comp.SoftwareInstalls = orderedList.ToList();
        }

        public static DateTime? ConvertMsiInstallDate(string installDate)
        {
            if (string.IsNullOrEmpty(installDate?.Trim()))
            {
                return null;
            }

            if (installDate.Contains("/"))
            {
                if (DateTime.TryParse(installDate, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.AssumeLocal, out var parsedDate))
                {
                    return parsedDate;
                }

                var currentCulture = System.Globalization.CultureInfo.CurrentCulture.Name;

                if (!currentCulture.Equals("en-GB", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        var culture = new System.Globalization.CultureInfo("en-GB");

                        if (DateTime.TryParse(installDate, culture, System.Globalization.DateTimeStyles.AssumeLocal, out parsedDate))
                        {
                            return parsedDate;
                        }
                    }
                    catch (System.Globalization.CultureNotFoundException) { }
                }

                if (!currentCulture.Equals("en-US", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        var culture = new System.Globalization.CultureInfo("en-US");

                        if (DateTime.TryParse(installDate, culture, System.Globalization.DateTimeStyles.AssumeLocal, out parsedDate))
                        {
                            return parsedDate;
                        }
                    }
                    catch (System.Globalization.CultureNotFoundException) { }
                }
            }

            if (installDate.Length == 6)
            {
                if (DateTime.TryParseExact(installDate, "yyMMdd", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out var parsedDate))
                {
                    return parsedDate;
                }
            }
            else if (installDate.Length == 8)
            {
                if (DateTime.TryParseExact(installDate, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out var parsedDate))
                {
                    return parsedDate;
                }
            }
            else if (installDate.Length == 10)
            {
                if (DateTime.TryParseExact(installDate, "dd.MM.yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out var parsedDate))
                {
                    return parsedDate;
                }
                else if (DateTime.TryParseExact(installDate, "MM.dd.yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out parsedDate))
                {
                    return parsedDate;
                }
            }
            else if (installDate.Length == 12)
            {
                if (DateTime.TryParseExact(installDate, "MMM dd, yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out var parsedDate))
                {
                    return parsedDate;
                }
            }
            else if (installDate.Length == 22)
            {
                if (DateTime.TryParseExact(installDate, "yyyy-MM-dd HH:mm:ss.ff", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out var parsedDate))
                {
                    return parsedDate;
                }
            }
            else if (installDate.Length == 28)
            {
                if (DateTime.TryParseExact(installDate, "ddd MMM dd HH:mm:ss '" + installDate.Substring(20, 3) + "' yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out var parsedDate))
                {
                    return parsedDate;
                }
            }
            else if (installDate.Length == 29)
            {
                if (DateTime.TryParseExact(installDate, "ddd MMM dd HH:mm:ss '" + installDate.Substring(20, 4) + "' yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out var parsedDate))
                {
                    return parsedDate;
                }
            }

            _logger.LogMessage(LogTo.Console, MessageLevel.Error, "WMI_Inventory", $"Unable to parse MSI install date: '{installDate}'");

            return null;
        }
    }
}
