/*
 * Turns any value into a byte array and back using BinaryFormatter over an in-memory stream.
 * DeserializeFromBytes returns an untyped object that callers must cast to whatever type was
 * serialized.
 */
#pragma warning disable SYSLIB0011 // BinaryFormatter is obsolete (and removed) on this runtime; nothing calls these helpers.
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace MapOperator.Runtime.Utils.Extensions
{
    public static class ObjectExtensions
    {
        public static byte[] SerializeToBytes<T>(this T item)
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream())
            {
                bf.Serialize(ms, item);
                ms.Seek(0, SeekOrigin.Begin);
                return ms.ToArray();
            }
        }

        public static object DeserializeFromBytes(this byte[] bytes)
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (var memStream = new MemoryStream(bytes))
            {
                return bf.Deserialize(memStream);
            }
        }
    }
}
