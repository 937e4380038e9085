/*
 * Settings asset derived from CollidingObjectConfig that holds minimum counts, road distance,
 * random point density, building size limits and per-tag rules, each read through a property over
 * its serialized field.
 */
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;


namespace MapOperator.Runtime.Configs.Building
{
	public class MissingBuildingsConfig : CollidingObjectConfig
	{
		[SerializeField]
		private TagConfig[] tags;

		[SerializeField]
		private int minBuildings = 1000;

		[SerializeField]
		private int minRoads = 1000;

		[SerializeField]
		private float minBuildingsPerRoad = 1;

		/// <summary>
		/// Stored as Meter, unlike the building widths below, which are plain floats.
		/// </summary>
		[SerializeField]
		private Meter minDistanceFromRoad = new(4);

		[SerializeField]
		private float randomPointsPerUnit = 0.03f;

		[SerializeField]
		private float parallelToRaodChance = 0.99f;

		[SerializeField]
		private float maxBuildingWidth = 50;

		[SerializeField]
		private float minBuildingWidth = 10;

		/// <summary>
		/// The default multipliers, 1.3 and 0.7, sit 0.3 above and below 1.
		/// </summary>
		[SerializeField]
		private float maxAvgBuildingSizeMultiplier = 1.3f;

		[SerializeField]
		private float minAvgBuildingSizeMultiplier = 0.7f;

		public int MinBuildings => minBuildings;

		public int MinRoads => minRoads;

		public float MinBuildingsPerRoad => minBuildingsPerRoad;

		public Meter MINDistanceFromRoad => minDistanceFromRoad;

		public float RandomPointsPerUnit => randomPointsPerUnit;

		public float ParallelToRoadChance => parallelToRaodChance;

		public float MaxBuildingWidth => maxBuildingWidth;

		public float MinBuildingWidth => minBuildingWidth;

		public float MaxAvgBuildingSizeMultiplier => maxAvgBuildingSizeMultiplier;

		public float MinAvgBuildingSizeMultiplier => minAvgBuildingSizeMultiplier;

		public TagConfig[] Tags => tags;

		/// <summary>
		/// One key and value with a percentage of buildings and a maximum count, edited in the
		/// inspector as an entry of the tags array.
		/// </summary>
		[System.Serializable]
		public class TagConfig
		{
			[SerializeField]
			private string key;

			[SerializeField]
			private string value;

			[SerializeField]
			private float onPercentOfBuildings;

			[SerializeField]
			private int maxAmount;


			public string Key => key;

			public string Value => value;

			public float OnPercentOfBuildings => onPercentOfBuildings;

			public int MaxAmount => maxAmount;
		}
	}
}
