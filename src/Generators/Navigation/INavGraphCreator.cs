/*
 * Builds a Pathfinding NavGraph, which a caller can cancel through the token.
 */
using System.Threading;
using Pathfinding;

namespace MapOperator.Runtime.Generators.Navigation
{
	public interface INavGraphCreator
	{
		NavGraph CreateNavGraph(CancellationToken token);
	}
}
