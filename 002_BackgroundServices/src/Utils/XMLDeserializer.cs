/*
 * Turns an XML string into an object of type T with XmlSerializer. A failure is logged through
 * BackgroundLogger and then thrown again to the caller, so callers never receive a default value
 * for bad XML.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace BackgroundServices.Utils
{
    public class XMLDeserializer<T>
    {
        public T Deserialize(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));

            var stringReader = new StringReader(xml);

            T obj = default(T);
            try
            {
                obj = (T)serializer.Deserialize(stringReader);
                stringReader.Dispose();
            }
            catch (Exception e)
            {
                BackgroundLogger.OnException(e);

                throw e;
            }
            return obj;
        }
    }
}
