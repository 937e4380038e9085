/*
 * Pass-through dispatcher that forwards every request, with its cancellation token, unchanged to
 * the dispatcher it was given and returns that dispatcher's response, adding no behaviour of its
 * own.
 */
using System.Threading;
using System.Threading.Tasks;

namespace MapOperator.Runtime.Providers.Downloaders
{
    public class DataRequestsDispatcher : IRequestsDispatcher
    {
        private readonly IRequestsDispatcher _requestsDispatcher;

        public DataRequestsDispatcher(IRequestsDispatcher requestsDispatcher)
        {
            _requestsDispatcher = requestsDispatcher;
        }
        
        public async Task<URLResponse> GetURLResponse(URLRequest request, CancellationToken token)
        {
            return await _requestsDispatcher.GetURLResponse(request, token);
        }
    }
}
