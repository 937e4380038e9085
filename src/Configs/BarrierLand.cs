/*
 * Serializable pair of an OSM land tag and a string marked as a barrier value of ways.
 */
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Utils.Attributes.OsmTagInfo;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
	[System.Serializable]
	public struct BarrierLand
	{
		public OsmTag landTag;

		[OsmValue(OsmValueAttribute.TagFilter.Ways, "barrier")]
		public string barrierType;
	}
}
