/*
 * Roof shapes with explicit values 0 to 7, with None as 0, so stored numbers keep their meaning.
 */
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using MapOperator.Runtime.Utils.Math;
using MapOperator.Runtime.Utils.Mesh;
using UnityEngine;

namespace MapOperator.Runtime.MeshConstructors.Buildings.Roofs
{
	public enum RoofType
	{
		None = 0,
		Flat = 1,
		Pyramid = 2,
		Gabled = 3,
		Dome = 4,
		Tent = 5,
		Hipped = 6,
		Onion = 7
	}
}
