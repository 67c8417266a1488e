using System;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public class SoftwareLog : IEquatable<SoftwareLog>
    {
        public DateTime Date { get; set; }
        public string Action { get; set; }
        public string Publisher { get; set; }
        public string Product { get; set; }
        public string Version { get; set; }
        public string User { get; set; }
        public bool Equals(SoftwareLog other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return (Publisher ?? string.Empty) == (other.Publisher ?? string.Empty) &&
                (Product ?? string.Empty) == (other.Product ?? string.Empty) &&
                (Version ?? string.Empty) == (other.Version ?? string.Empty) &&
                (User ?? string.Empty) == (other.User ?? string.Empty) &&
                (Action ?? string.Empty) == (other.Action ?? string.Empty) &&
                Date == other.Date;
        }
    }
}
