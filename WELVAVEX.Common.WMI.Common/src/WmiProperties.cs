using System.Collections.Generic;

namespace WELVAVEX.Common.WMI.Common
{
    /// <summary>
    /// Results of a WMI query: one dictionary of property name to value per WMI object returned
    /// </summary>
    public class WmiProperties
    {
        public List<Dictionary<string, string>> Properties { get; set; }
        public WmiProperties()
        {
            Properties = new List<Dictionary<string, string>>();
        }
    }
}
