/*
 * Converts objects to and from XML with XmlSerializer. Serialize builds its serializer from the
 * runtime type, so a derived object such as HotelBookRQ writes its own fields and root element,
 * and a null value throws at GetType. Deserialize<T> expects the root name that T maps to.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Core
{
    public static class Common
    {
        public static string Serialize(object value)
        {
            XmlSerializer serializer = new XmlSerializer(value.GetType());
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
                return (T)serializer.Deserialize(reader);
            }
        }
    }

    public class SerializeDeserialize<T>
    {
        public T DeserializeData(string xml)
        {
            // Taking the root name from the document lets any root element map onto T, and the
            // null resolver keeps LoadXml from fetching external references.
            XmlDocument document = new XmlDocument { XmlResolver = null };
            document.LoadXml(xml);
            XmlSerializer serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(document.DocumentElement.Name));
            using (XmlNodeReader reader = new XmlNodeReader(document.DocumentElement))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
