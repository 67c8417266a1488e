// Stand-in for System.Management (WMI) on non-Windows hosts, reading the machine files in $SCANWIN_WMI_MACHINES
// (stubs/README.md). This file: options, paths, enums, the exception and the DMTF date converter.
using System;
using System.Globalization;

namespace System.Management
{
    #region Enums
    public enum ImpersonationLevel { Impersonate }

    public enum AuthenticationLevel { PacketPrivacy }

    public enum ManagementStatus
    {
        NotFound = unchecked((int)0x80041002),
        AccessDenied = unchecked((int)0x80041003),
        InvalidNamespace = unchecked((int)0x8004100E),
        InvalidClass = unchecked((int)0x80041010),
        InvalidQuery = unchecked((int)0x80041017),
        InvalidMethod = unchecked((int)0x8004102E)
    }
    #endregion

    #region Options
    public class ConnectionOptions
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public ImpersonationLevel Impersonation { get; set; } = ImpersonationLevel.Impersonate;
        public AuthenticationLevel Authentication { get; set; } = AuthenticationLevel.PacketPrivacy;
        public bool EnablePrivileges { get; set; }
    }

    public class ObjectGetOptions
    {
    }

    public class InvokeMethodOptions
    {
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; set; }
    }
    #endregion

    #region Path
    public class ManagementPath
    {
        public ManagementPath(string path)
        {
            Path = path;
        }

        public string Path { get; set; }

        // the class a path names: the WMI class gives class names ("StdRegProv", "Win32_Process")
        public string ClassName => Path;
    }
    #endregion

    #region Exception
    public class ManagementException : SystemException
    {
        internal ManagementException(ManagementStatus errorCode)
            : base(MessageOf(errorCode))
        {
            ErrorCode = errorCode;
        }

        public ManagementStatus ErrorCode { get; }

        private static string MessageOf(ManagementStatus status)
        {
            switch (status)
            {
                case ManagementStatus.NotFound: return "Not found ";
                case ManagementStatus.AccessDenied: return "Access denied ";
                case ManagementStatus.InvalidNamespace: return "Invalid namespace ";
                case ManagementStatus.InvalidClass: return "Invalid class ";
                case ManagementStatus.InvalidQuery: return "Invalid query ";
                case ManagementStatus.InvalidMethod: return "Invalid method ";
                default: return "Generic failure ";
            }
        }
    }
    #endregion

    #region DMTF date time
    internal static class ManagementDateTimeConverter
    {
        // "yyyyMMddHHmmss.ffffff+UUU", UUU = minutes from UTC
        public static string ToDmtfDateTime(DateTime date)
        {
            var offset = date.Kind == DateTimeKind.Utc ? TimeSpan.Zero : TimeZoneInfo.Local.GetUtcOffset(date);
            var minutes = (int)offset.TotalMinutes;
            return date.ToString("yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture)
                + (minutes < 0 ? "-" : "+") + Math.Abs(minutes).ToString("000", CultureInfo.InvariantCulture);
        }
    }
    #endregion
}
