using WELVAVEX.Common.WMI;
using WELVAVEX.Common.WMI.Common;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using System.Linq;

namespace WELVAVEX.Utilities.ScanWin.WMI_Inventory
{
    /// <summary>
    /// Runs the file packages on a computer: copies the packages' files to it, starts the packages' processes and waits for them,
    /// then finds, collects and decodes the packages' files, keeps them on the computer and cleans up.
    /// </summary>
    public static class Scan_FilePackages
    {
        public static void DoScan(Computer comp, WMI wmi, FilePackages filePackages)
        {
            // exit if parameter objects do not exist
            if (filePackages == null || !filePackages.Publishers.Any())
                return;

            // copy the packages' files (e.g. tools their processes run) to the computer
            var filesToCopy = filePackages.AsWmiFilesToCopy();
            wmi.CopyFiles(filesToCopy);

            try
            {
                // start the packages' processes and wait for them to finish
                wmi.StartProcesses(filePackages.AsWmiProcesses(), true);

                // find, collect, decode (and delete where the package says so) the packages' files and keep them on the computer;
                // a package that misses one of its mandatory files gives none of its files
                foreach (var wmiFile in wmi.FindFiles(filePackages.AsWmiFilesToFind()).Files)
                    comp.AddOrReplaceFile(wmiFile.AsFileInformation());
            }
            finally
            {
                // remove the copied files that their package asks to clean up
                wmi.DeleteCopiedFiles(filesToCopy);
            }
        }
    }
}
