namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    namespace Enums
    {
        public enum SwLogLevel
        {
            Error = 0,
            Warning = 1,
            Information = 2,
            Fatal = -1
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
