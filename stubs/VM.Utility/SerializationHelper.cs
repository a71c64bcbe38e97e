using System.IO;
using System.Xml.Serialization;

// Stand-in for the vision platform's file serialization (VM.Utility.SerializationHelper): an
// object to and from an XML file with XmlSerializer.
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
    }
}
