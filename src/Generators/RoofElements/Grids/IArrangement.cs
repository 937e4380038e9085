/*
 * Internal arrangement contract that gives an index and a length.
 */
using MapOperator.Runtime.Utils.Geometry;
using UnityEngine;

namespace MapOperator.Runtime.Generators.RoofElements.Grids
{
	internal interface IArrangement
	{
		int GetIndex();

		int GetLength();
	}
}
