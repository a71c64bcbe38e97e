using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

// Stand-in for the vision platform's file serialization (VM.Utility.SerializationHelper): an
// object to and from an XML file, an XML element or a text with XmlSerializer.
namespace VM.Utility
{
    public static class SerializationHelper
    {
        public static void Serialization<T>(T obj, string path)
        {
            using (FileStream stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, obj);
            }
        }

        /// <summary>The object the file holds; the default (null) for a missing or unreadable file.</summary>
        public static T DeSerialization<T>(string path)
        {
            try
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
            }
            catch (System.Exception)
            {
                return default(T);
            }
        }

        /// <summary>The object an XML element holds; the default (null) for one it cannot read.</summary>
        public static T DeSerialization<T>(XElement element)
        {
            try
            {
                using (XmlReader reader = element.CreateReader())
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
            catch (System.Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// The object as XML text, as written in UTF-8: the text starts with the byte order mark, which
        /// callers skip before parsing it.
        /// </summary>
        public static string ToXml<T>(T obj, bool indent)
        {
            using (var stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(true), Indent = indent }))
                {
                    new XmlSerializer(typeof(T)).Serialize(writer, obj);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
