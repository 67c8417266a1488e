using System;
using System.Collections.Generic;
using WELVAVEX.Common.WMI.Common.Objects;

namespace WELVAVEX.Common.WMI.Common
{
    /// <summary>
    /// The registry keys found for a RegsToFind, grouped by publisher and package
    /// </summary>
    public class WmiRegFoundResult
    {
        public List<RegPackageWmiRegResultItem> RegPackageWmiRegResultItems { get; set; }
        public WmiRegFoundResult()
        {
            RegPackageWmiRegResultItems = new List<RegPackageWmiRegResultItem>();
        }
        /// <summary>
        /// Add the results of one key to the item of its publisher and package
        /// </summary>
        public RegPackageWmiRegResultItem Add(string publisher,
            string package,
            WmiRegResults wmiRegResults)
        {
            var item = RegPackageWmiRegResultItems.Find(x =>
                string.Equals(x.Publisher, publisher, StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(x.Package, package, StringComparison.InvariantCultureIgnoreCase));
            if (item == null)
            {
                item = new RegPackageWmiRegResultItem
                {
                    Publisher = publisher,
                    Package = package
                };
                RegPackageWmiRegResultItems.Add(item);
            }

            if (wmiRegResults != null)
            {
                item.WmiRegResultItems.Add(wmiRegResults);
            }

            return item;
        }
    }
}
