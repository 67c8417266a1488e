namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public static class Enums
    {
        public enum SwLogLevel
        {
            Error = 0,
            Warning = 1,
            Information = 2
        }

        public enum LicenseValueType
        {
            Unknown,
            LicenseServer,
            ServerHostID,
            NodeLockedHostID,
            LicenseWebKey,
            SerialNumber,
            HardwareKeyID,
            LicenseExpiry,
            Install,
            VendorDaemon,
            FileName
        }
    }
}
