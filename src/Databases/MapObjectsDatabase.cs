/*
 * Maps string ids to scene GameObjects behind IDatabase; Add and Remove return false, without
 * throwing, when the id is already present or absent.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MapOperator.Runtime.Databases
{
    public class MapObjectsDatabase : IDatabase<GameObject>
    {
        private readonly Dictionary<string, GameObject> _idToObject = new();

        public bool TryGet(string id, out GameObject obj)
        {
            return _idToObject.TryGetValue(id, out obj);
        }

        public bool Add(string id, GameObject obj)
        {
            // The stored object is kept and the new one is dropped, so the first registration for
            // an id wins.
            if (_idToObject.ContainsKey(id))
            {
                Debug.LogWarning($"Objects with id {id}, is already in {nameof(MapObjectsDatabase)}");
                return false;
            }

            _idToObject.Add(id, obj);
            
            return true;
        }

        public bool Remove(string id)
        {
            if (!_idToObject.ContainsKey(id))
                return false;

            _idToObject.Remove(id);
            
            return true;
        }
    }
}
