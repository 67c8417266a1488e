using WELVAVEX.Utilities.ScanWin.Common.Model.Enums;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public class FlexLmLicenseServerEntry
    {
        public string Value { get; set; }
        public LicenseValueType ValueType { get; set; }
    }
}
