/*
 * Produces a T through a ValueTask, which can complete without allocating.
 */
using System.Threading.Tasks;

namespace MapOperator.Runtime.Providers
{
	public interface IValueProvider<T>
	{
		public ValueTask<T> GetResultAsync();
	}
}
