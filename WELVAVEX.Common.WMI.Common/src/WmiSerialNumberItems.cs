using System.Collections.Generic;
using WELVAVEX.Common.WMI.Common.Model;

namespace WELVAVEX.Common.WMI.Common
{
    public class WmiSerialNumberItems
    {
        public List<WmiSerialNumberItem> SerialNumbers { get; set; }
        public WmiSerialNumberItems()
        {
            SerialNumbers = new List<WmiSerialNumberItem>();
        }
    }
}
