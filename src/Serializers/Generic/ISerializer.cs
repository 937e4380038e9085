/*
 * Generic serializer that writes any T to a stream and reads one back from bytes, each in a
 * blocking form and in an async form that can be cancelled.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Utils.Async;
using Newtonsoft.Json.Linq;

namespace MapOperator.Runtime.Serializers.Generic
{
	public interface ISerializer
	{
		public void Serialize<T>(T obj, Stream stream);

		public Task SerializeAsync<T>(T obj, Stream stream, CancellationToken cancellationToken);

		public T Deserialize<T>(byte[] data);

		public Task<T> DeserializeAsync<T>(byte[] data, CancellationToken cancellationToken);
	}
}
