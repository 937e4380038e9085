/*
 * Serializable pair of a way barrier value and the barrier draft configured for that value.
 */
using System;
using MapOperator.Runtime.Utils.Attributes.OsmTagInfo;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
	[Serializable]
	public struct BarrierTypeDraft
	{
		[OsmValue(OsmValueAttribute.TagFilter.Ways, "barrier")]
		public string Type;

		public Drafts.BarrierDraft BarrierDraft;
	}
}
