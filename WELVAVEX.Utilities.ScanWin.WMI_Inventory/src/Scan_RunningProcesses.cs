using WELVAVEX.Common.Prefetch;
using WELVAVEX.Common.WMI;
using WELVAVEX.Common.WMI.Common;
using System;
using System.Linq;

namespace WELVAVEX.Utilities.ScanWin.WMI_Inventory
{
    public static class Scan_RunningProcesses
    {
        public static void DoScan(Common.Model.Computer comp, WMI wmi)
        {
            // clear any existing running processes
            comp.RunningProcesses.Clear();

            // get WMI properties for running applications outside of the Windows\System32 folder
            var wmiRunningProcesses =
                wmi.GetWmiProperties(
                    "select Name, ExecutablePath, CommandLine, CreationDate, ProcessId, ParentProcessId from Win32_Process where not ExecutablePath like '_:\\\\Windows\\\\System32%'");
            // exit if no running processes found
            if (wmiRunningProcesses == null || !wmiRunningProcesses.Properties.Any())
                return;

            foreach (var properties in wmiRunningProcesses.Properties)
            {
                // skip if file is part of Windows
                if (!filter.CheckFile(properties["Name"]))
                    continue;

                var runningProcess = new Common.Model.RunningProcess()
                {
                    Name = properties["Name"],
                    ExecutablePath = properties.GetStringValue("ExecutablePath"),
                    CommandLine = properties.GetStringValue("CommandLine"),
                    ProcessId = properties.GetIntValue("ProcessId").Value,
                    ParentProcessId = properties.GetIntValue("ParentProcessId").Value,
                    CreationTime = properties.GetDateTimeValue("CreationDate").Value
                };
                if (runningProcess.CommandLine != null)
                {
                    // remove duplicate command lines starting with the name of the application
                    var fileName = System.IO.Path.GetFileName(runningProcess.ExecutablePath);
                    var pos = string.IsNullOrEmpty(fileName) ? -1 : runningProcess.CommandLine.IndexOf(fileName);
                    if (pos > -1)
                        runningProcess.CommandLine = runningProcess.CommandLine.Substring(pos + fileName.Length)
                            ?.TrimStart('"', ' ');
                }

                // found running process, add it to List
                if (!string.IsNullOrEmpty(runningProcess.Name))
                    comp.RunningProcesses.Add(runningProcess);
            }
        }

        private static readonly PrefetchFilter filter = PrefetchFilter.Instance;
    }
}
