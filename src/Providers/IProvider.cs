/*
 * Asynchronously produces an IResult of T, pairing data with a response status, and can be
 * cancelled.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Utils.Async;

namespace MapOperator.Runtime.Providers
{
	public interface IProvider<T>
	{
		Task<IResult<T>> GetResultAsync(CancellationToken token);
	}
}
