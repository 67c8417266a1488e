using System;
using System.Xml.Serialization;

namespace WELVAVEX.Common.Logger.Model
{
    public class NfoMessage
    {
        [XmlAttribute]
        public DateTime Time { get; set; }

        [XmlAttribute]
        public string Level { get; set; }

        [XmlAttribute]
        public string Source { get; set; }

        [XmlText]
        public string Text { get; set; }
    }
}
