/*
 * Component that attaches a MapObjectData to a GameObject and clears the object's static flag on
 * Awake.
 */
using MapOperator.Runtime.Data.Dto;
using UnityEngine;

namespace MapOperator.Runtime.MapEditor
{
    public class MapObjectDataProvider : MonoBehaviour
    {
        public MapObjectData Data;

        private void Awake()
        {
            gameObject.isStatic = false; //small hack...
        }
    }
}
