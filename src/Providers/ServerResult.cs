/*
 * Result that also records the response code from the server's URL response, or the code carried
 * by a failure.
 */
using MapOperator.Runtime.Data;

namespace MapOperator.Runtime.Providers
{
    public class ServerResult<T> : Result<T>
    {
        public readonly long HTTPResponseCode;

        public ServerResult(T data, ResponseStatus response, long httpResponseCode) :base(data, response)
        {
            HTTPResponseCode = httpResponseCode;
        }
    }
}
