/*
 * Reads and writes DataTile objects with the project's MessagePackSerializer. Reading works from a
 * byte array, and writing goes straight into a new file at the given path.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Serializers.Generic;

namespace MapOperator.Runtime.Serializers
{
    public class MessagePackDataTileSerializer : IDataTileSerializer
    {
        private readonly MessagePackSerializer _serializer = new MessagePackSerializer();

        public async Task<DataTile> Deserialize(byte[] data, CancellationToken cancellationToken)
        {
            return await _serializer.DeserializeAsync<DataTile>(data, cancellationToken);
        }

        public async Task Serialize(DataTile obj, string path, CancellationToken token)
        {
            // FileMode.Create truncates an existing file, and FileShare.Read lets other readers
            // open it meanwhile. The stream closes only after the async write completes.
            using (var stream = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read))
            {
                await _serializer.SerializeAsync(obj, stream, token);
            }
        }
    }
}
