/*
 * Wall side choice: inside, outside or two-sided.
 */
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.MeshConstructors.Buildings
{
	public enum WallSide
	{
		Inside,
		Outside,
		TwoSided
	}
}
