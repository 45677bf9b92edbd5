// The text form of settings objects that travel as one command-line argument: their XML in Base64.
using System;
using System.IO;
using System.Text;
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
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, this);
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(writer.ToString()));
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
