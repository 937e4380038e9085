/*
 * Result data of T with a ResponseStatus; covariant in T.
 */
using MapOperator.Runtime.Data;

namespace MapOperator.Runtime.Providers
{
	public interface IResult<out T>
	{
		public T Data { get; }

		ResponseStatus Response { get; }
	}
}
