using System;
using System.Collections.Generic;

namespace WELVAVEX.Common.WMI.Common
{
    public class RegToFind
    {
        /// <summary>
        /// Publisher of the registry package
        /// </summary>
        public string Publisher { get; set; }
        /// <summary>
        /// Name of the registry package
        /// </summary>
        public string Package { get; set; }
        /// <summary>
        /// The registry hive to look in
        /// </summary>
        public Enums.RegHive RegHive { get; set; }
        /// <summary>
        /// The sub key within the hive
        /// </summary>
        public string SubKey { get; set; }
        /// <summary>
        /// Whether this key must be found for the package to be reported
        /// </summary>
        public bool Mandatory { get; set; }
        /// <summary>
        /// The values to read from the key, all values when empty
        /// </summary>
        public List<RegProperty> Properties { get; set; }
        public RegToFind(string publisher,
            string package,
            Enums.RegHive regHive,
            string subKey,
            bool mandatory,
            List<RegProperty> properties)
        {
            Publisher = publisher;
            Package = package;
            RegHive = regHive;
            SubKey = subKey;
            Mandatory = mandatory;
            Properties = properties ?? new List<RegProperty>();
        }
    }

    public class RegsToFind
    {
        public List<RegToFind> Keys { get; set; }
        public RegsToFind()
        {
            Keys = new List<RegToFind>();
        }
        public void Add(string publisher,
            string package,
            Enums.RegHive regHive,
            string subKey,
            bool mandatory,
            List<RegProperty> properties)
        {
            if (string.IsNullOrEmpty(publisher) || string.IsNullOrEmpty(package) || string.IsNullOrEmpty(subKey))
            {
                throw new ArgumentException("Parameters cannot be blank or null");
            }

            Keys.Add(new RegToFind(publisher, package, regHive, subKey, mandatory, properties));
        }
    }
}
