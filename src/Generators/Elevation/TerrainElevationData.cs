/*
 * Bundles an elevation grid with its UnityTile and a height value; the fields are set once, but
 * the array's contents stay writable.
 */
using MapOperator.Runtime.Geography.Tiles;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Elevation
{
	public class TerrainElevationData
	{
		public readonly float[,] Elevation;
		public readonly UnityTile UnityTile;
		public readonly float Height;

		public TerrainElevationData(float[,] elevation, UnityTile unityTile, float height)
		{
			Elevation = elevation;
			UnityTile = unityTile;
			Height = height;
		}
	}
}
