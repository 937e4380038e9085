/*
 * Immutable pair of a provided value and its response status; it is the base for cache and server
 * results.
 */
using MapOperator.Runtime.Data;

namespace MapOperator.Runtime.Providers
{
    public class Result<T> : IResult<T>
    {
        public T Data { get; }
        public ResponseStatus Response { get; }

        public Result(T data, ResponseStatus response)
        {
            Data = data;
            Response = response;
        }
    }
}
