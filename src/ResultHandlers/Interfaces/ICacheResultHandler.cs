/*
 * Handles cached data: names its cache file, turns its bytes into T asynchronously, and exposes
 * cache parameters.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs.Parameters;


namespace MapOperator.Runtime.ResultHandlers.Interfaces
{
	public interface ICacheResultHandler<T>
	{
		public string GetFileName();


		public Task<T> ProcessBytes(byte[] bytes, CancellationToken cancellationToken);


		public CacheParameters CacheParameters { get; }
	}
}
