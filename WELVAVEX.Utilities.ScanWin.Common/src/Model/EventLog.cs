using System;
using System.Collections.Generic;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public class EventLogItem
    {
        public DateTime? TimeGenerated { get; set; }
        public string SourceName { get; set; }
        public string EventCode { get; set; }
        public string Message { get; set; }
        public string User { get; set; }
        public EventLogItem()
        {
            TimeGenerated = null;
            SourceName = string.Empty;
            EventCode = string.Empty;
            Message = string.Empty;
            User = string.Empty;
        }
    }

    public class EventLogs
    {
        public List<EventLogItem> EventLogItems { get; set; }
        public EventLogs()
        {
            EventLogItems = new List<EventLogItem>();
        }
    }
}
