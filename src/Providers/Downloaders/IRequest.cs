/*
 * Exposes a request as a single string.
 */
namespace MapOperator.Runtime.Providers.Downloaders
{
	public interface IRequest
	{
		public string Request { get; }
	}
}
