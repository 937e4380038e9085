/*
 * Kinds of intersection result, from none through point, line and segment to sphere, stored in a
 * byte.
 */
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Geometry
{
	
		public enum IntersectionType : byte
		{
			None,
			Point,
			TwoPoints,
			Line,
			Ray,
			Segment,
			Circle,
			Sphere
		}
}
