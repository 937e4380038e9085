/*
 * Turns a URLRequest into a URLResponse asynchronously, and a caller can cancel it.
 */
using System.Threading;
using System.Threading.Tasks;


namespace MapOperator.Runtime.Providers.Downloaders
{
	public interface IRequestsDispatcher
	{
		public Task<URLResponse> GetURLResponse(URLRequest request, CancellationToken token);
	}
}
