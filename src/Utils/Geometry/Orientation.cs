/*
 * Winding direction with signed values: clockwise 1, counter-clockwise -1, none 0.
 */
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Geometry
{
	public enum Orientation
	{
		CounterClockwise = -1,
		NonOrientable = 0,
		Clockwise = 1
	}
}
