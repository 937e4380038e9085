/*
 * Serializable height rule for buildings whose area is below a limit, giving a base height plus a
 * random fluctuation.
 */
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Metrics;
using Unity.Mathematics;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Configs.Building
{
	[System.Serializable]
	public struct DefaultBuildingHeight
	{
		[SerializeField, Tooltip("Maximal area in square meters, to apply given height")]
		private Meter _maxArea;

		[SerializeField]
		private Meter _height;

		[SerializeField]
		private Meter _heightFluctuation;

		public DefaultBuildingHeight(Meter maxArea, Meter height, Meter heightFluctuation)
		{
			_maxArea = maxArea;
			_height = height;
			_heightFluctuation = heightFluctuation;
		}

		public Meter MaxArea => _maxArea;

		public Meter GetHeight(Random random)
		{
			// Random is a struct passed by value, so these draws do not advance the caller's
			// generator; a height of 10 with a fluctuation of 2 yields roughly 8 to 12.
			return _height + random.NextMeter(-_heightFluctuation, _heightFluctuation);
		}

		public bool Match(Meter area)
		{
			// Strictly below: an area equal to MaxArea does not match.
			return area < MaxArea;
		}
	}
}
