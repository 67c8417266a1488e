using System;

namespace WELVAVEX.Common.Logger.Enums
{
    /// <summary>
    /// Where a message is written. Every message is also kept in memory for the NFO files.
    /// </summary>
    [Flags]
    public enum LogTo
    {
        Memory = 0,
        Console = 1,
        File = 2, FileOnly = File, LogFile = File,
        Both = Console | File, All = Both,
    }
}
