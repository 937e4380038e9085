/*
 * Map object draft for decorations that adds a minimum and maximum height scale factor, each
 * limited to 0.1–10 and defaulting to 1.
 */
using UnityEngine;

namespace MapOperator.Runtime.Drafts
{
    [System.Serializable]
     public class DecorationDraft : MapObjectDraft
    {
         
         [SerializeField]
         [Range(0.1f,10)]
         protected float _minHeightScaleModificator = 1;
     
         [SerializeField]
         [Range(0.1f,10)]
         protected float _maxHeightScaleModificator = 1;


        public float MINHeightScale => _minHeightScaleModificator;
        public float MAXHeightScale => _maxHeightScaleModificator;
    }
}
