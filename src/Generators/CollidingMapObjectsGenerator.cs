/*
 * Base for generators whose objects collide, reading a fixed priority from the colliding-object
 * config at construction.
 */
using MapOperator.Runtime.Configs;

namespace MapOperator.Runtime.Generators
{
    public abstract class CollidingMapObjectsGenerator : MapObjectsGenerator
    {
        public readonly int Priority;

        protected CollidingMapObjectsGenerator(CollidingObjectConfig collidingObjectConfig)
        {
            Priority = collidingObjectConfig.CollidingPriority;
        }
    }
}
