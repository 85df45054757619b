/*
 * Round-trips objects through XML text with XmlSerializer, building a new serializer on each call.
 */
using System.Text;
using System.Xml.Serialization;

namespace ALTATEC.TransactionIM.Client.Common
{
    public static class XmlHelper
    {
        /// <summary>
        /// Convert to xml
        /// </summary>
        public static string ToXml<T>(this T typeObject)
        {
            // The serializer is built for the static type T, not for the object's runtime type.
            var serializer = new XmlSerializer(typeof(T));
            var sb = new StringBuilder();
            // Writing to a StringWriter makes the XML declaration state utf-16.
            using (TextWriter writer = new StringWriter(sb))
            {
                serializer.Serialize(writer, typeObject);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Deserialize from xml
        /// </summary>
        public static T Deserialize<T>(string xml) where T : class
        {
            try
            {
                var serializer = new XmlSerializer(typeof(T));
                using (TextReader reader = new StringReader(xml))
                {
                    return (T)(serializer.Deserialize(reader));
                }
            }
            catch
            {
                // Any failure, including malformed XML or XML for another type, yields null
                // instead of an exception.
                return null;
            }
        }
    }
}
