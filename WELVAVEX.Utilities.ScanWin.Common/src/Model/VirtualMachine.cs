using System;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public class VirtualMachine
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public Int32 vCpuCount { get; set; }
        public DateTime? InstallDate { get; set; }
        public DateTime? ChangedDate { get; set; }
    }
}
