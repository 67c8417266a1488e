using System;

namespace NamedPipesHelper
{
    [Serializable]
    public class ResponseItem
    {
        public Enums.CommandType CommandType { get; set; }
        public Enums.ResponseType ResponseType { get; set; }
        /// <summary>
        /// A null Content is left out of the XML and decodes back as null.
        /// </summary>
        public string Content { get; set; }
    }
}
