/*
 * Adapts the MessagePack library to the ISerializer interface, reading from byte arrays and
 * writing to streams the caller owns. Null options are passed, so the library's default options
 * apply.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MessagePack;

namespace MapOperator.Runtime.Serializers.Generic
{
    internal class MessagePackSerializer : ISerializer
    {
        public T Deserialize<T>(byte[] data)
        {
            return MessagePack.MessagePackSerializer
                              .Deserialize<T>(data);
        }

        public async Task<T> DeserializeAsync<T>(byte[] data, CancellationToken cancellationToken)
        {
            // Wrapping the array in a MemoryStream lets the stream-based async API read it; the
            // stream is disposed only after the await finishes.
            using (var stream = new MemoryStream(data))
            {
                return await MessagePack.MessagePackSerializer.DeserializeAsync<T>(stream, null, cancellationToken);
            }
        }

        public void Serialize<T>(T obj, Stream stream)
        {
            // Serializes to an intermediate array first, then copies it to the stream, and leaves
            // the stream open.
            var result = MessagePack.MessagePackSerializer.Serialize(obj);
            stream.Write(result, 0, result.Length);
        }

        public async Task SerializeAsync<T>(T obj, Stream stream, CancellationToken cancellationToken)
        {
            await MessagePack.MessagePackSerializer.SerializeAsync(
                stream,
                obj,
                null,
                cancellationToken);
        }
    }
}
