/*
 * Selects one of five noise algorithms, Perlin through Worley.
 */
namespace MapOperator.Runtime.Utils.Math.Noises
{
	public enum NoiseType
	{
		PerlinNoise,
		Simplex,
		Value,
		Voronoi,
		Worley
	}
}
