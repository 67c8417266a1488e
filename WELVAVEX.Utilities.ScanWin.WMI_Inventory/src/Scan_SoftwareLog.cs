using System;
using System.Linq;
using System.Text.RegularExpressions;
using WELVAVEX.Common.WMI;
using WELVAVEX.Common.WMI.Common;
using WELVAVEX.Utilities.ScanWin.Common;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using WELVAVEX.Utilities.ScanWin.Common.Model.Enums;

namespace WELVAVEX.Utilities.ScanWin.WMI_Inventory
{
    /// <summary>
    /// This looks at the event logs for install / uninstall events - adding them to the computer's software log list.
    /// </summary>
    public static class Scan_SoftwareLog
    {
        public static void DoScan(Computer computer, WMI wmi)
        {
            if (wmi == null)
                return;
            WmiProperties wmiLogs = wmi.GetWmiProperties("Select TimeGenerated, SourceName, EventCode, Message, User from Win32_NTLogEvent Where Logfile = 'Application' and SourceName = 'MsiInstaller' and (EventCode = '1034' or EventCode = '1033')");
            if (!wmiLogs.Properties.Any())
                return;

            var sfLogs = computer.SoftwareLogs;

            foreach (var w in wmiLogs.Properties)
            {
                string msg = w.GetStringValue("Message");
                // Events with an empty message or one failing the publisher filter are never
                // converted.
                if (!string.IsNullOrEmpty(msg) && msg.IsIncludedPublisher())
                {
                    SoftwareLog sfLog = EventLogItemToSoftwareLog(new EventLogItem
                    {
                        SourceName = w.GetStringValue("SourceName"),
                        EventCode = w.GetStringValue("EventCode"),
                        Message = w.GetStringValue("Message"),
                        TimeGenerated = w.GetDateTimeValue("TimeGenerated"),
                        User = w.GetStringValue("User")
                    });

                    // Entries already in the list are skipped, as judged by SoftwareLog's own
                    // equality.
                    if (sfLog != null && !sfLogs.Contains(sfLog))
                        sfLogs.Add(sfLog);
                }
            }
        }

        private static SoftwareLog EventLogItemToSoftwareLog(EventLogItem eventLogItem)
        {
            if (eventLogItem == null || String.IsNullOrEmpty(eventLogItem.Message))
                return null;
            //Regex strategy to collect Product / Version Info
            UninstallRegexBuilder builder = UninstallRegexBuilder.Instance;
            string uninstallRegex = builder.UninstallRegex;
            string uninstallRegexNoManufacturer = builder.UninstallRegexNoManufacturer;
            string manufacturerRegex = builder.ManufacturerRegex;

            // TimeGenerated.Value throws if the event has no time, so every event passed here
            // needs one.
            var item = new SoftwareLog
            {
                Date = eventLogItem.TimeGenerated.Value,
                User = eventLogItem.User
            };

            //need to try to find the Manufacturer often it will not be specified
            Match m;
            // The manufacturer check only picks the pattern. When it fails, the pattern without a
            // manufacturer is used, and the Manufacturer group then has an empty Value, so
            // Publisher becomes an empty string rather than null.
            if (Regex.IsMatch(eventLogItem.Message, manufacturerRegex))
            {
                m = Regex.Match(eventLogItem.Message, uninstallRegex);
            }
            else
            {
                //try pulling Product/Version information without manufacturer
                m = Regex.Match(eventLogItem.Message, uninstallRegexNoManufacturer);
            }
            // A message matching neither pattern gives null, which DoScan skips.
            if (m.Success)
            {
                item.Publisher = m.Groups["Manufacturer"]?.Value;
                item.Product = m.Groups["Product"]?.Value;
                item.Version = m.Groups["Version"]?.Value;
            }
            else
                return null;
            
            switch (eventLogItem.EventCode)
            {
                case "1033":
                    item.Action = "Install";
                    break;
                case "1034":
                    item.Action = "Uninstall";
                    break;
                // The query returns only codes 1033 and 1034, so this branch is reached only for
                // events from other sources.
                default:
                    item.Action = "Unknown";
                    break;
            }
            return item;
        }
    }
}
