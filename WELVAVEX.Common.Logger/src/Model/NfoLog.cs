using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WELVAVEX.Common.Logger.Model
{
    /// <summary>
    /// The machine readable NFO (MRNFO) file
    /// </summary>
    [XmlRoot("MRNFO")]
    public class NfoLog
    {
        [XmlAttribute]
        public DateTime Created { get; set; }

        [XmlAttribute]
        public string ComputerName { get; set; }

        [XmlArray("Statistics")]
        [XmlArrayItem("Statistic")]
        public List<NfoStatistic> Statistics { get; set; } = new List<NfoStatistic>();

        [XmlArray("Messages")]
        [XmlArrayItem("Message")]
        public List<NfoMessage> Messages { get; set; } = new List<NfoMessage>();
    }
}
