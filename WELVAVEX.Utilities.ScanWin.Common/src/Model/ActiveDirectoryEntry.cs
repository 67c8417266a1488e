using System;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public class ActiveDirectoryEntry
    {
        public DateTime? QueryDate { get; set; }
        public bool ShouldSerializeQueryDate()
        {
            return QueryDate != null;
        }
        public bool? IsEnabled { get; set; }
        public bool ShouldSerializeIsEnabled()
        {
            return IsEnabled != null;
        }
        public DateTime? LastLogonDate { get; set; }
        public bool ShouldSerializeLastLogonDate()
        {
            return LastLogonDate != null;
        }
        public string Description { get; set; }
        public string DistinguishedName { get; set; }
        public string Location { get; set; }
        public DateTime? CreatedDate { get; set; }
        public bool ShouldSerializeCreatedDate()
        {
            return CreatedDate != null;
        }
    }
}
