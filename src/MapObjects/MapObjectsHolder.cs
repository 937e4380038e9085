using System.Collections.Generic;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    /// <summary>
    /// Root of the generated scene: one child Transform per map object type (named after the
    /// type) and per named group, made on first request. The generator factory adds it to a new
    /// GameObject and hands the same holder to every generator.
    /// </summary>
    public class MapObjectsHolder : MonoBehaviour
    {
        private readonly Dictionary<string, Transform> _children = new Dictionary<string, Transform>();

        /// <summary>
        /// The parent of every object of type T.
        /// </summary>
        public Transform GetParent<T>() where T : MapObject
        {
            return GetChild(typeof(T).Name);
        }

        /// <summary>
        /// The child of the given name, made if missing. Call on the main thread.
        /// </summary>
        public Transform GetChild(string name)
        {
            lock (_children)
            {
                if (_children.TryGetValue(name, out Transform child) && child != null)
                {
                    return child;
                }

                child = new GameObject(name).transform;
                child.SetParent(transform, false);
                _children[name] = child;
                return child;
            }
        }
    }
}
