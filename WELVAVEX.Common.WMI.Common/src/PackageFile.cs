using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WELVAVEX.Common.WMI.Common
{    
    /// <summary>
    /// XML root. Publisher elements sit directly under it, with no wrapper element.
    /// </summary>
    [Serializable()]
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class FilePackages
    {
        [XmlElement("Publisher")]
        public List<Publisher> Publishers { get; set; }
        /// <summary>
        /// Starts with an empty list, so a document with no Publisher elements gives an empty list
        /// rather than null.
        /// </summary>
        public FilePackages()
        {
            Publishers = new List<Publisher>();
        }
    }
    
    [Serializable()]
    [XmlType(AnonymousType = true)]
    public class Publisher
    {
        [XmlElement("Package")]
        public List<Package> Packages { get; set; }

        [XmlAttribute()]
        public string Name { get; set; }

        public Publisher()
        {
            Packages = new List<Package>();
        }
    }
}
