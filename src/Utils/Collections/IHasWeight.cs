/*
 * Implemented by items that expose a float Weight.
 */
using MapOperator.Runtime.Utils.Extensions;
using Unity.Mathematics;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Utils.Collections
{
	public interface IHasWeight
	{
		float Weight { get; }
	}
}
