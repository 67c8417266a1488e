using System.Xml.Serialization;

namespace WELVAVEX.Common.Logger.Model
{
    public class NfoStatistic
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }
}
