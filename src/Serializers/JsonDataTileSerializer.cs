/*
 * Converts DataTile objects to and from JSON with Newtonsoft.Json. Incoming bytes are decoded as
 * UTF-8 before parsing, and outgoing tiles are written to a file as indented JSON through
 * FileWriter.
 */
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Providers.IO;
using Newtonsoft.Json;

namespace MapOperator.Runtime.Serializers
{
    public class JsonDataTileSerializer : IDataTileSerializer
    {
        /// <summary>
        /// Works synchronously and wraps the parsed tile in a completed task; the cancellation
        /// token is never read.
        /// </summary>
        public Task<DataTile> Deserialize(byte[] data, CancellationToken cancellationToken)
        {
            var json = Encoding.UTF8.GetString(data);
            var dataTile = JsonConvert.DeserializeObject<DataTile>(json);
            return Task.FromResult(dataTile);
        }

        public Task Serialize(DataTile obj, string path, CancellationToken cancellationToken)
        {
            var json = JsonConvert.SerializeObject(obj, Formatting.Indented);
            return FileWriter.WriteFileAsync(path, json, cancellationToken);
        }
    }
}
