using System;

namespace WELVAVEX.Common.Prefetch
{
    /// <summary>
    /// One Windows prefetch (.pf) file: the executable it was made for and when that last ran.
    /// The reader fills the prefetch details, the WMI class the details of the executable's CIM_DataFile.
    /// </summary>
    public class PrefetchFile
    {
        #region From the prefetch file

        public string PrefetchFileName { get; set; }

        // executable name, e.g. ACAD.EXE
        public string FileName { get; set; }

        // executable path without the volume, e.g. \PROGRAM FILES\AUTODESK\ACAD.EXE
        public string FilePath { get; set; }

        // latest last run time (UTC)
        public DateTime LastUsed { get; set; }

        #endregion

        #region From the executable

        public bool FileExists { get; set; }

        public long? FileSize { get; set; }

        public string Publisher { get; set; }

        public string Product { get; set; }

        public string Version { get; set; }

        public string Description { get; set; }

        #endregion
    }
}
