/*
 * Clones an object graph by binary-serializing it into memory and deserializing it again, so the
 * copy shares no references with the source. Every type it reaches must be serializable.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Generics.Utils
{
    public class GenericCopyObject
    {
        public static T DeepCopy<T>(T obj)
        {
            using (var memStream = new MemoryStream())
            {
               var binaryFormatter = new BinaryFormatter();
               binaryFormatter.Serialize(memStream, obj);
               memStream.Position = 0;
               return (T)binaryFormatter.Deserialize(memStream);
            }
        }
    }
}
