/*
 * Adapts Unity's JsonUtility to ISerializer, treating bytes as UTF-8 text and writing indented
 * JSON to streams. The async versions still do the JSON conversion synchronously.
 */
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace MapOperator.Runtime.Serializers.Generic
{
    internal class StandardJsonSerializer : ISerializer
    {
        public T Deserialize<T>(byte[] data)
        {
            return JsonUtility.FromJson<T>(System.Text.Encoding.UTF8.GetString(data));
        }

        public async Task<T> DeserializeAsync<T>(byte[] data, CancellationToken cancellationToken)
        {
            // The parse runs synchronously before the already completed task is awaited.
            return await Task.FromResult(this.Deserialize<T>(data));
        }

        public void Serialize<T>(T obj, Stream stream)
        {
            // Disposing the StreamWriter also disposes the caller's stream, so the stream cannot
            // be written after this returns.
            using (var writer = new StreamWriter(stream))
            {
                writer.Write(JsonUtility.ToJson(obj, true));
            }
        }

        public async Task SerializeAsync<T>(T obj, Stream stream, CancellationToken cancellationToken)
        {
            using (var writer = new StreamWriter(stream))
            {
                // Only the write is asynchronous; ToJson runs first on the calling thread, and the
                // caller's stream is disposed afterwards.
                await writer.WriteAsync(JsonUtility.ToJson(obj, true));
            }
        }
    }
}
