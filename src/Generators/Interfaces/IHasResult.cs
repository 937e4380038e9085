/*
 * Gives a result of type TResult; covariant, so derived result types convert to base ones.
 */
using JetBrains.Annotations;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Utils.Async;

namespace MapOperator.Runtime.Generators.Interfaces
{
	public interface IHasResult<out TResult>
	{
		TResult GetResult();
	}
}
