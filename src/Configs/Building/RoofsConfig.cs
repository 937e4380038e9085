/*
 * Serializable roof settings, shown in the inspector under a gable/hip header and a tent header,
 * plus limits on roof simplification.
 */
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Configs.Building
{
	[System.Serializable]
	public class RoofsConfig
	{
		[Header("Gable/Hib roof")]
		[SerializeField]
		private float pitch = 25;

		[SerializeField]
		private Meter extendWidth = new(1.5f);

		/// <summary>
		/// These three are public fields that callers can set directly, while the other values are
		/// read through properties.
		/// </summary>
		public Meter MaxRoofSimplification = new(8);

		public int MaxSimplificationSteps = 30;

		public Meter SimplificationWithoutSupport = new(1.1f);

		[Header("Tent roof")]
		[SerializeField]
		private Meter tentHeight = new(5);

		[SerializeField]
		private Meter edgeWidth = new(1);

		[SerializeField]
		private Meter ledgeHeight = new(1);

		[SerializeField]
		private Meter ledgeWidth = new(1);

		public float Pitch => pitch;

		public Meter ExtendWidth => extendWidth;

		public Meter TentHeight => tentHeight;

		public Meter LedgeHeight => ledgeHeight;

		public Meter LedgeWidth => ledgeWidth;

		public Meter EdgeWidth => edgeWidth;
	}
}
