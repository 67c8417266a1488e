// Stand-in for System.Management (WMI) on non-Windows hosts, reading the machine files in $SCANWIN_WMI_MACHINES
// (stubs/README.md). This file: options, paths, enums, the exception and the DMTF date converter.
using System;
using System.Globalization;

namespace System.Management
{
    #region Enums
    public enum ImpersonationLevel { Default, Anonymous, Identify, Impersonate, Delegate }

    public enum AuthenticationLevel { Default, None, Connect, Call, Packet, PacketIntegrity, PacketPrivacy, Unchanged }

    public enum CimType
    {
        None = 0, SInt8 = 16, UInt8 = 17, SInt16 = 2, UInt16 = 18, SInt32 = 3, UInt32 = 19, SInt64 = 20, UInt64 = 21,
        Real32 = 4, Real64 = 5, Boolean = 11, String = 8, DateTime = 101, Reference = 102, Char16 = 103, Object = 13
    }

    public enum ManagementStatus
    {
        NoError = 0,
        Failed = unchecked((int)0x80041001),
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
        public string Authority { get; set; }
        public ImpersonationLevel Impersonation { get; set; } = ImpersonationLevel.Impersonate;
        public AuthenticationLevel Authentication { get; set; } = AuthenticationLevel.Unchanged;
        public bool EnablePrivileges { get; set; }
        public TimeSpan Timeout { get; set; } = TimeSpan.MaxValue;
    }

    public class EnumerationOptions
    {
        public bool ReturnImmediately { get; set; } = true;
        public bool Rewindable { get; set; } = true;
        public TimeSpan Timeout { get; set; } = TimeSpan.MaxValue;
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
        public ManagementPath() : this(null)
        {
        }

        public ManagementPath(string path)
        {
            Path = path;
        }

        public string Path { get; set; }

        // "\\HOST\root\cimv2:Win32_Process.Handle=..." gives Win32_Process; a namespace path gives ""
        public string ClassName
        {
            get
            {
                var path = Path ?? "";
                var colon = path.IndexOf(':');
                if (colon >= 0)
                {
                    path = path.Substring(colon + 1);
                }
                else if (path.IndexOfAny(new[] { '\\', '/' }) >= 0)
                {
                    return "";
                }

                var end = path.IndexOfAny(new[] { '.', '=' });
                return end >= 0 ? path.Substring(0, end) : path;
            }
        }

        public override string ToString()
        {
            return Path ?? "";
        }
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
    public static class ManagementDateTimeConverter
    {
        // "yyyyMMddHHmmss.ffffff+UUU", UUU = minutes from UTC; the result is in local time as WMI gives it
        public static DateTime ToDateTime(string dmtfDate)
        {
            if (dmtfDate == null || dmtfDate.Length != 25 || dmtfDate[14] != '.'
                || (dmtfDate[21] != '+' && dmtfDate[21] != '-'))
            {
                throw new ArgumentOutOfRangeException(nameof(dmtfDate));
            }

            var local = DateTime.ParseExact(dmtfDate.Substring(0, 21), "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture);
            var offset = int.Parse(dmtfDate.Substring(21), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
            return new DateTimeOffset(local, TimeSpan.FromMinutes(offset)).LocalDateTime;
        }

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
