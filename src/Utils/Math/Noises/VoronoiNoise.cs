/*
 * Options for Voronoi noise: the distance metric and how feature distances combine.
 */
using UnityDebug=UnityEngine.Debug;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Math.Noises
{
	public enum VORONOI_DISTANCE
	{
		EUCLIDIAN,
		MANHATTAN,
		CHEBYSHEV
	}


	public enum VORONOI_COMBINATION
	{
		D0,
		D1_D0,
		D2_D0
	}
}
