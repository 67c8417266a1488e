using System;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public class SoftwareInstall : IEquatable<SoftwareInstall>
    {
        public string Publisher { get; set; }
        public string Product { get; set; }
        public string Version { get; set; }
        public DateTime? InstallDate { get; set; }
        public string InstallPath { get; set; }
        public DateTime ScanDate { get; set; }
        public bool Equals(SoftwareInstall other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return (Publisher ?? string.Empty) == (other.Publisher ?? string.Empty) &&
            (Product ?? string.Empty) == (other.Product ?? string.Empty) &&
            (Version ?? string.Empty) == (other.Version ?? string.Empty) &&
            InstallDate == other.InstallDate &&
            (InstallPath ?? string.Empty) == (other.InstallPath ?? string.Empty);
        }
    }
}
