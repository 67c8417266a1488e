using System;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public class WindowsInstallItem
    {
        public string Name { get; set; }
        public string Product { get; set; }
        public string Edition { get; set; }
        public string Build { get; set; }
        public DateTime InstallDate { get; set; }
    }
}
