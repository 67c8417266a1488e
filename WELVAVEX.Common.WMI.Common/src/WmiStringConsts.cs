namespace WELVAVEX.Common.WMI.Common
{
    public static class WmiStringConsts
    {
        /// <summary>
        /// The verbatim string keeps the backslash literal. The Win32_ classes below live in the
        /// ROOT\CIMV2 namespace.
        /// </summary>
        public const string ROOTCIMV2 = @"ROOT\CIMV2";
        public const string WIN32_COMPUTERSYSTEM = @"Win32_ComputerSystem";

        public const string WIN32_PROCESS = @"Win32_Process";
        public const string WIN32_PROCESSSTARTUP = @"Win32_ProcessStartup";
        public const string WIN32_LOGICALDISK = @"Win32_LogicalDisk";
        public const string WIN32_DIRECTORY = @"Win32_Directory";
    }
}
