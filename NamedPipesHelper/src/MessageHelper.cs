using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace NamedPipesHelper
{
    public static class MessageHelper
    {
        public static MessageItem DecodeMessage(string data)
        {
            return Deserialize<MessageItem>(data);
        }

        public static string EncodeMessage(MessageItem item)
        {
            return Serialize(item);
        }

        public static ResponseItem DecodeResponse(string data)
        {
            return Deserialize<ResponseItem>(data);
        }

        public static string EncodeResponse(ResponseItem item)
        {
            return Serialize(item);
        }

        private static T Deserialize<T>(string input) where T : class
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            // Input holding a DTD throws XmlException, and the null resolver leaves external
            // resources unfetched.
            XmlReaderSettings readerSettings = new XmlReaderSettings()
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null,
            };
            // Null input throws ArgumentNullException; malformed XML or an unexpected root element
            // throws InvalidOperationException.
            using (StringReader sr = new StringReader(input))
            using (XmlReader xmlReader = XmlReader.Create(sr, readerSettings))
                return (T)xmlSerializer.Deserialize(xmlReader);
        }

        private static string Serialize<T>(T input)
        {
            // Mapping the empty prefix to the empty namespace keeps the xsi and xsd declarations
            // off the root element.
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("", "");

            // Output is a single line with no declaration, e.g.
            // <MessageItem><CommandType>Quit</CommandType></MessageItem>.
            XmlWriterSettings writerSettings = new XmlWriterSettings()
            {
                OmitXmlDeclaration = true,
                Indent = false,
                NewLineChars = string.Empty,
            };

            // A null input throws here.
            XmlSerializer xmlSerializer = new XmlSerializer(input.GetType());

            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, writerSettings))
                {
                    xmlSerializer.Serialize(xmlWriter, input, ns);
                    return stringWriter.ToString();
                }
            }
        }
    }
}
