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
        FileOnly = 2,
        Both = Console | FileOnly,
    }
}
