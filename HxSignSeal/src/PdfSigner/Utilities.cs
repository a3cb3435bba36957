/*
 * Turns a serializable object graph into bytes with BinaryFormatter and back again.
 * DeserializeObject returns object, so the caller casts it to the type that was written.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace PdfSigner
{
    public class Utilities
    {
        public static byte[] SerializeObject(object obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, obj);
                return ms.ToArray();
            }
        }

        public static object DeserializeObject(byte[] bytes)
        {
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                return new BinaryFormatter().Deserialize(ms);
            }
        }
    }
}
