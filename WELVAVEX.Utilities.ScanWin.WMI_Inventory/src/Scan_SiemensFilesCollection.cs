using WELVAVEX.Common.WMI;
using WELVAVEX.Common.WMI.Common;
using WELVAVEX.Common.WMI.Common.Enums;
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.WMI.Common.Model;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using WELVAVEX.Utilities.ScanWin.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace WELVAVEX.Utilities.ScanWin.WMI_Inventory
{
    internal static class Scan_SiemensFilesCollection
    {
        private const string CHECKIFLOGFILEREGEXPATTERN = @"(?im)(?:\A|\s)\d{1,2}:\d{1,2}:\d{1,2}\s\((?:ugslmd|saltd|cdlmd|eds_id10|eds_id11|esplmd|lms|mgcld|mtid|rchtech|rlm|sdrc_sec|selmd|tecno|uglmd|vistagy|vpdaemon04|vpdaemon05|vpdaemon06|mgc|ugs|siemens)\)\s.*?";

        public static void DoScan(Computer comp, WMI wmi, ILogger logger)
        {
            #region Query Flexera CST directories for additional license and log files

            GetFlexLmAdditionalLicenseFiles(comp, wmi);
            GetFlexLmAdditionalLogFiles(comp, wmi);
            GetFlexLmOptionsFile(comp, wmi);

            #endregion

            #region Remove Any Non-Vendor Collected Files

            RemoveNonVendorCollectedFiles(comp, logger);

            #endregion

            #region Remove Any Specific Files

            RemoveSpecificFiles(comp);

            #endregion
        }

        private static void GetFlexLmAdditionalLicenseFiles(Computer comp, WMI wmi)
        {
            var flexLmLicenseFiles = comp.Files.Where(w =>
                w.Publisher.Equals("Flexera", StringComparison.InvariantCultureIgnoreCase)
                && w.Description.Equals("FlexLM License File", StringComparison.InvariantCultureIgnoreCase));

            if (!flexLmLicenseFiles.Any())
            {
                return;
            }

            IEnumerable<string> folderDirectories = flexLmLicenseFiles.Select(s => s.FilePath).Distinct();

            var filesToFind = new WmiFilesToFind();

            foreach (var directory in folderDirectories)
            {
                filesToFind.Add("Flexera", "FlexLM License File",
                    Path.Combine(directory, "*.dat"),
                    true, false, FileDecode.Text);

                filesToFind.Add("Flexera", "FlexLM License File",
                    Path.Combine(directory, "*.txt"),
                    true, false, FileDecode.Text);

                filesToFind.Add("Flexera", "FlexLM License File",
                    Path.Combine(directory, "*.lic"),
                    true, false, FileDecode.Text);
            }

            var wmiFiles = wmi.FindFiles(filesToFind);

            if (wmiFiles != null && wmiFiles.Files.Any())
            {
                foreach (var wmiFile in wmiFiles.Files)
                {
                    comp.AddOrReplaceFile(wmiFile.AsFileInformation());
                }
            }
        }

        private static void GetFlexLmAdditionalLogFiles(Computer comp, WMI wmi)
        {
            var flexLmLogFiles = comp.Files.Where(w =>
                w.Publisher.Equals("Flexera", StringComparison.InvariantCultureIgnoreCase)
                && w.Description.Equals("FlexLM Log File", StringComparison.InvariantCultureIgnoreCase));

            if (!flexLmLogFiles.Any())
            {
                return;
            }

            var filesToFind = new WmiFilesToFind();

            foreach (var flexLmLogFile in flexLmLogFiles)
            {
                filesToFind.Add("Flexera", "FlexLM Log File",
                    Path.Combine(flexLmLogFile.FilePath, "*.log*"),
                    true, false, FileDecode.Unknown);
            }

            var wmiFiles = wmi.FindFiles(filesToFind);

            if (wmiFiles == null || !wmiFiles.Files.Any())
            {
                return;
            }

            foreach (var file in wmiFiles.Files.Select(x => x.AsFileInformation())
                .Where(w => w.IsSiemensLogFile()))
            {
                comp.AddOrReplaceFile(file);
            }
        }

        private static void GetFlexLmOptionsFile(Computer comp, WMI wmi)
        {
            var flexLmLogFiles = comp.Files.Where(w =>
                (w.Publisher.Equals("Flexera", StringComparison.InvariantCultureIgnoreCase)
                 || w.Publisher.Equals("Siemens", StringComparison.InvariantCultureIgnoreCase))
                && w.Description.Equals("FlexLM Log File", StringComparison.InvariantCultureIgnoreCase));

            if (!flexLmLogFiles.Any())
            {
                return;
            }

            var regPattern = @"^\s?\d{1,2}:\d{2}:\d{2}\s\(.+\)\s+\(.+\)\s+Options file used:\s+(?<OptionsFile>.+?)(?:$|\r)";
            var regxOptionsFile = new Regex(regPattern, RegexOptions.Multiline);

            var filesToFind = new WmiFilesToFind();

            foreach (var flexLmLogFile in flexLmLogFiles)
            {
                var logFileContents = flexLmLogFile.FileContents?.ToString();

                if (logFileContents == null)
                {
                    continue;
                }

                var match = regxOptionsFile.Match(logFileContents);

                if (match.Success)
                {
                    var optionsFile = match.Groups["OptionsFile"]?.Value;

                    if (!string.IsNullOrEmpty(optionsFile)
                        && !optionsFile.Equals("None", StringComparison.InvariantCultureIgnoreCase))
                    {
                        filesToFind.Add("Flexera", "FlexLM Options File",
                            optionsFile, true, false, FileDecode.Unknown, false);
                    }
                }
            }

            if (!filesToFind.Files.Any())
            {
                return;
            }

            var wmiFiles = wmi.FindFiles(filesToFind);

            if (wmiFiles != null && wmiFiles.Files.Any())
            {
                foreach (var wmiFile in wmiFiles.Files)
                {
                    comp.AddOrReplaceFile(wmiFile.AsFileInformation());
                }
            }
        }

        private static void RemoveNonVendorCollectedFiles(Computer comp, ILogger logger)
        {
            var filesToRemove = GetNonVendorLicenseFiles(comp);
            filesToRemove.AddRange(GetNonVendorLogFiles(comp));

            foreach (var file in filesToRemove)
            {
                comp.Files.Remove(file);
                logger.LogMessage(LogTo.FileOnly, MessageLevel.Debug, "Scan_SiemensFilesCollection",
                    $"Removed non-Siemens {file.Description} {file.GetFullPath()} from {comp.DiscoveryDisplayName}");
            }
        }

        private static List<FileInformation> GetNonVendorLicenseFiles(Computer comp)
        {
            return comp.Files.Where(w =>
                    w.Description.Equals("FlexLM License File", StringComparison.InvariantCultureIgnoreCase)
                    && !w.IsSiemensLicenseFile())
                .ToList();
        }

        private static List<FileInformation> GetNonVendorLogFiles(Computer comp)
        {
            return comp.Files.Where(w =>
                    w.Description.Equals("FlexLM Log File", StringComparison.InvariantCultureIgnoreCase)
                    && !w.IsSiemensLogFile())
                .ToList();
        }

        private static void RemoveSpecificFiles(Computer comp)
        {
            var filesToRemove = comp.Files.Where(w =>
                    w.Description.Equals("Get Syslog Files", StringComparison.InvariantCultureIgnoreCase)
                    && w.FileName.EndsWith(".syslog", StringComparison.InvariantCultureIgnoreCase)
                    && !w.FileName.Contains('_')
                    && !w.FileName.StartsWith("clearlocks", StringComparison.InvariantCultureIgnoreCase)
                    && !w.FileName.StartsWith("teamexport", StringComparison.InvariantCultureIgnoreCase)
                    && !w.FileName.StartsWith("tcserver", StringComparison.InvariantCultureIgnoreCase)
                    && !w.IsSiemensLogFile())
                .ToList();

            filesToRemove.AddRange(comp.Files.Where(w =>
                w.Description.Equals("Get Syslog Files", StringComparison.InvariantCultureIgnoreCase)
                && w.FileName.Contains('_')
                && w.FileName.EndsWith(".syslog", StringComparison.InvariantCultureIgnoreCase)
                && !w.IsSiemensLogFile()));

            filesToRemove.AddRange(comp.Files.Where(w =>
                w.Description.Equals("Get Syslog Files", StringComparison.InvariantCultureIgnoreCase)
                &&
                    (w.FileName.StartsWith("clearlocks", StringComparison.InvariantCultureIgnoreCase)
                    || w.FileName.StartsWith("teamexport", StringComparison.InvariantCultureIgnoreCase)
                    || w.FileName.StartsWith("tcserver", StringComparison.InvariantCultureIgnoreCase))
                && w.FileName.EndsWith(".syslog", StringComparison.InvariantCultureIgnoreCase)
                && !w.IsSiemensLogFile()));

            comp.Files.Where(x => filesToRemove.Contains(x))
                .ToList()
                .ForEach(x => comp.Files.Remove(x));
        }

        private static readonly Regex CheckIfLogFileRegex = new Regex(CHECKIFLOGFILEREGEXPATTERN);

        private static bool IsSiemensLogFile(this FileInformation file)
        {
            if (file.FileContents == null)
            {
                return false;
            }

            return CheckIfLogFileRegex.IsMatch(file.FileContents.ToString());
        }

        private static bool IsSiemensLicenseFile(this FileInformation file)
        {
            if (file.FileContents == null)
            {
                return false;
            }

            var vendorDaemon = file.DecodedContents.Find(w =>
                w.Description.Equals("VendorDaemon", StringComparison.InvariantCultureIgnoreCase));

            if (vendorDaemon == null)
            {
                return false;
            }


            return StringConsts.SIEMENS_VENDOR_DAEMONS.Any(w =>
                vendorDaemon.Product.StartsWith(w, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
