using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WELVAVEX.Common.WMI.Common
{
    [Serializable()]
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class RegistryPackages
    {
        [XmlElement("Publisher")]
        public List<RegistryPublisher> Publishers { get; set; }
        public RegistryPackages()
        {
            Publishers = new List<RegistryPublisher>();
        }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public class RegistryPublisher
    {
        [XmlElement("Package")]
        public List<RegistryPackage> Packages { get; set; }

        [XmlAttribute()]
        public string Name { get; set; }

        public RegistryPublisher()
        {
            Packages = new List<RegistryPackage>();
        }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public class RegistryPackage
    {
        [XmlElement("SubKey")]
        public List<PackageSubKey> SubKeys { get; set; }

        [XmlAttribute()]
        public string Name { get; set; }

        /// <summary>
        /// How to complete a serial number this package finds, e.g. PITLookup
        /// </summary>
        [XmlAttribute()]
        public Enums.PackageProcess Process { get; set; }

        public RegistryPackage()
        {
            SubKeys = new List<PackageSubKey>();
            Process = Enums.PackageProcess.None;
        }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public class PackageSubKey
    {
        [XmlElement("Property")]
        public List<PackageSubKeyProperty> Properties { get; set; }

        /// <summary>
        /// Full key name starting with the hive, e.g. HKEY_LOCAL_MACHINE\SOFTWARE\...
        /// </summary>
        [XmlAttribute()]
        public string Name { get; set; }

        /// <summary>
        /// "Locale" to look for the key once for every locale, replacing {locale} in the name
        /// </summary>
        [XmlAttribute()]
        public string Substitute { get; set; }

        [XmlAttribute()]
        public bool Mandatory { get; set; }

        public PackageSubKey()
        {
            Properties = new List<PackageSubKeyProperty>();
        }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public class PackageSubKeyProperty
    {
        [XmlAttribute()]
        public string PropertyName { get; set; }

        [XmlAttribute()]
        public string ResultName { get; set; }

        [XmlAttribute()]
        public Enums.RegDecode DecodeMethod { get; set; }
    }
}
