using System;

namespace WELVAVEX.Utilities.ScanWin.Common
{
    /// <summary>
    /// Both dates are nullable and can stay unset. Enabled defaults to false.
    /// </summary>
    public class VirtualMachine
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public int vCpuCount { get; set; }
        public DateTime? InstallDate { get; set; }
        public DateTime? ChangedDate { get; set; }
    }
}
