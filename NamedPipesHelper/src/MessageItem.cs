using System;

namespace NamedPipesHelper
{
    /// <summary>
    /// XmlSerializer needs this public class and its implicit parameterless constructor.
    /// </summary>
    [Serializable]
    public class MessageItem
    {
        public Enums.CommandType CommandType { get; set; }
    }
}
