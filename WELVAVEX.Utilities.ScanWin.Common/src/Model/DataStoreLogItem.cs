using System;
using System.Xml.Serialization;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    [XmlType("LogItem")]
    public class DataStoreLogItem
    {
        public DateTime TimeStamp { get; set; }
        public string Message { get; set; }
    }
}
