using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    /// <summary>
    /// Settings of a generator whose objects compete for space. Colliding generators run one after
    /// another in ascending priority, so a lower value places its objects first.
    /// </summary>
    public abstract class CollidingObjectConfig : MapObjectsGeneratorConfig
    {
        [SerializeField] private int collidingPriority;

        public int CollidingPriority => collidingPriority;
    }
}
