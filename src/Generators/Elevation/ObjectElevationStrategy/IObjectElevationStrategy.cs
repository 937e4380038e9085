/*
 * Strategy that adjusts a map object's elevation using a merged elevation generator.
 */
using JetBrains.Annotations;
using MapOperator.Runtime.MapObjects;

namespace MapOperator.Runtime.Generators.Elevation.ObjectElevationStrategy
{
	public interface IObjectElevationStrategy
	{
		void Elevate(MapObject mapObject, MergedElevationGenerator elevation);
	}
}
