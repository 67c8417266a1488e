using WELVAVEX.Common.WMI;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using WELVAVEX.Utilities.ScanWin.Common;
using System;
using System.Linq;

namespace WELVAVEX.Utilities.ScanWin.WMI_Inventory
{
    public static class Scan_SoftwareLastUsed
    {
        public static void DoScan(Computer comp, WMI wmi)
        {
            var prefetchFiles = wmi.GetPrefetchFiles();

            // Returning here leaves SoftwareLastUsed null if it was null before.
            if (prefetchFiles == null || !prefetchFiles.Any())
            {
                return;
            }

            if (comp.SoftwareLastUsed == null)
            {
                comp.SoftwareLastUsed = new System.Collections.Generic.List<SoftwareUsage>();
            }

            var softwareUsage = comp.SoftwareLastUsed;

            foreach (var file in prefetchFiles)
            {
                // Only entries with an included publisher are recorded.
                if (string.IsNullOrEmpty(file.Publisher) || !file.Publisher.IsIncludedPublisher())
                {
                    continue;
                }

                if (string.IsNullOrEmpty(file.FileName) || string.IsNullOrEmpty(file.FilePath))
                {
                    continue;
                }

                // An entry matches on file name plus path, ignoring case. Existing entries lacking
                // either value never match, and a repeat in the same scan updates the entry just
                // added, so the last one wins.
                var locatedAppUsages =
                    softwareUsage.Where(w =>
                        !string.IsNullOrEmpty(w.FileName) && !string.IsNullOrEmpty(w.FilePath) &&
                        w.FileName.Equals(file.FileName, StringComparison.InvariantCultureIgnoreCase) &&
                        w.FilePath.Equals(file.FilePath, StringComparison.InvariantCultureIgnoreCase));

                var locatedAppUsage = locatedAppUsages?.FirstOrDefault();

                if (locatedAppUsage == null)
                {
                    var appUsage = new SoftwareUsage
                    {
                        Description = file.Description,
                        FileExists = file.FileExists,
                        FileName = file.FileName,
                        FilePath = file.FilePath,
                        FileSize = file.FileSize,
                        LastUsed = file.LastUsed,
                        PrefetchFileName = file.PrefetchFileName,
                        Product = file.Product,
                        Publisher = file.Publisher,
                        Version = file.Version
                    };

                    softwareUsage.Add(appUsage);
                }
                else
                {
                    // Usage fields are refreshed even when the file is gone.
                    locatedAppUsage.FileExists = file.FileExists;
                    locatedAppUsage.LastUsed = file.LastUsed;
                    locatedAppUsage.PrefetchFileName = file.PrefetchFileName;

                    // Version details are overwritten only when the file still exists, so a
                    // missing file keeps what an earlier scan recorded.
                    if (file.FileExists)
                    {
                        locatedAppUsage.FileSize = file.FileSize;
                        locatedAppUsage.Publisher = file.Publisher;
                        locatedAppUsage.Product = file.Product;
                        locatedAppUsage.Version = file.Version;
                        locatedAppUsage.Description = file.Description;
                    }
                }
            }
        }
    }
}
