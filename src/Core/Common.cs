/*
 * Converts any XmlSerializer-compatible type to and from an XML string. A new serializer is built
 * for typeof(T) on each call, so T is the declared type and not the runtime type of the value.
 */
using System.IO;
using System.Xml.Serialization;

namespace Core
{
    public static class Common
    {
        public static string Serialize<T>(T value)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T Deserialize<T>(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(xml))
            {
                // Invalid XML or a different root element throws InvalidOperationException;
                // Program.Read depends on this to detect error replies.
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
