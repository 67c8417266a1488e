using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using WELVAVEX.Utilities.ScanWin.Common.Model;

namespace WELVAVEX.Utilities.ScanWin.Common
{
    [XmlType("LogItem")]
    public class DataStoreLogItem
    {
        public DateTime TimeStamp { get; set; }
        public string Message { get; set; }
    }
    [XmlType("DataStore")]
    public class DataStoreModel
    {
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public List<DataStoreLogItem> Log { get; set; }
        public List<Computer> Computers { get; set; }
        public DataStoreModel()
        {
            Computers = new List<Computer>();
            Log = new List<DataStoreLogItem>();
        }
    }
}
