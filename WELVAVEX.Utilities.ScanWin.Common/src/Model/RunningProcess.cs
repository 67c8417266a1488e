using System;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public class RunningProcess
    {
        public string Name { get; set; }
        public string ExecutablePath { get; set; }
        public string CommandLine { get; set; }
        public int ProcessId { get; set; }
        public int ParentProcessId { get; set; }
        public DateTime CreationTime { get; set; }
    }
}
