/*
 * Raises any map object by the terrain height sampled under its current position, and leaves it
 * untouched where no elevation is known.
 */
using MapOperator.Runtime.MapObjects;

namespace MapOperator.Runtime.Generators.Elevation.ObjectElevationStrategy
{
    public class MoveUpOnlyElevationStrategy : IObjectElevationStrategy
    {
        public void Elevate(MapObject mapObject, MergedElevationGenerator elevation)
        {
            if (elevation.GetElevationForPoint(mapObject.GameObject.transform.position, out float height))
            {
                bool isObjectStatic = false;
                if (mapObject.GameObject.isStatic)
                {
                    isObjectStatic = true;
                    mapObject.GameObject.isStatic = false;
                }

                // The height is added to the current Y, not assigned, so an object at y = 1 over
                // ground at 10 ends at 11; the static flag is cleared only for the move.
                mapObject.GameObject.transform.position += new UnityEngine.Vector3(0, height, 0);
                if (isObjectStatic)
                {
                    mapObject.GameObject.isStatic = true;
                }
            }
        }
    }
}
