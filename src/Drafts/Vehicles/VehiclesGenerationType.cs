/*
 * Four vehicle generation modes with explicit values 0 to 3, so stored numbers keep their meaning
 * if members are reordered.
 */
using MapOperator.Runtime.Utils;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Collections;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Drafts.Vehicles
{
	public enum VehiclesGenerationType
	{
		Road = 0,
		RoadOneWay = 1,
		RoadSide = 2,
		RoadSideRotated = 3,
	}
}
