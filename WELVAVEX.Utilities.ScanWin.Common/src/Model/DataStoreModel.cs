using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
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
