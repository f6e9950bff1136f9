/*
 * Turns an object into an XML string with XmlSerializer and turns such a string back into an
 * instance of T; the two methods share no state.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace MelriTro.SharedInfra.Common
{
    public class FinxSerializer
    {
        public string FinxSerialize<T>(T Object)
        {
            // The serializer is built from the runtime type rather than T, so a derived object
            // serializes with its own members, and a null Object throws here.
            var xmlSerializer = new XmlSerializer(Object.GetType());
            using (StringWriter textWriter = new StringWriter())
            {
                // StringWriter reports UTF-16, so the XML declaration written says utf-16.
                xmlSerializer.Serialize(textWriter, Object);
                return textWriter.ToString();
            }
        }

        public T FinxDeserialize<T>(string xmlString) where T : class
        {
            // Here typeof(T) is used, so the root element must match T itself.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

            using (StringReader reader = new StringReader(xmlString))
            {
                return (T)xmlSerializer.Deserialize(reader);
            }
        }
    }
}
