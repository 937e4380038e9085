using System.Collections.Generic;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Utils.Attributes;
using UnityEngine;
using UnityEngine.Events;

namespace MapOperator.Runtime
{
    /// <summary>
    /// Settings of a generator that spawns map objects: the layer its objects go to, a callback
    /// for each created object, and the prefabs it may spawn (registered in the objects database).
    /// It lives in MapOperator.Runtime because its users span Configs and Generators.
    /// </summary>
    public abstract class MapObjectsGeneratorConfig : GeneratorConfig
    {
        [Layer] public int objectLayer;

        /// <summary>
        /// Invoked with the GameObject of every object the generator creates.
        /// </summary>
        public UnityEvent<GameObject> OnCreated = new UnityEvent<GameObject>();

        /// <summary>
        /// Prefabs this generator may instantiate; none by default.
        /// </summary>
        public virtual IEnumerable<GameObject> GetGameObjects()
        {
            yield break;
        }
    }
}
