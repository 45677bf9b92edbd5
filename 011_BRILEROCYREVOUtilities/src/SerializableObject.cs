// The text form of settings objects that travel as one command-line argument: their XML in Base64.
using System;
using System.IO;
using System.Xml.Serialization;

namespace BRILERO.CYREVOUtilities
{
    public abstract class SerializableObject<T> where T : SerializableObject<T>
    {
        /// <summary>
        /// Base64 of the XML: no quotes or spaces.
        /// </summary>
        public string SerializeObject()
        {
            // Serialized to bytes, so the XML declaration names the encoding the bytes are in.
            using (MemoryStream stream = new MemoryStream())
            {
                new XmlSerializer(typeof(T)).Serialize(stream, this);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        public T DeserializeObject(string text)
        {
            return ReadXml(new MemoryStream(Convert.FromBase64String(text)));
        }

        protected static T ReadXml(Stream stream)
        {
            using (stream)
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}
