/*
 * Barrier asset holding fill and end-cap prefabs, a minimum length and sizes, with the
 * end-cap-to-fill size ratio recomputed on each validation.
 */
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Drafts
{
    [CreateAssetMenu(menuName = "MapOperator/Barrier/Draft",fileName = "BarrierDraft")]

    public class BarrierDraft : ScriptableObject
    {
        public GameObject Fill;
        public GameObject EndCap;
        public Meter      MinLength = new Meter(10);
        public Meter3     Size   = Meter3.one;
        public Meter3     EndCapSize    = Meter3.one*1.2f;
        [HideInInspector]
        public Meter3 SizeDelta;
        public bool useX;
        private void OnValidate()
        {
            // Per-axis ratio of end cap size to fill size; with the default sizes each axis gets
            // 1.2 divided by 1.
            Meter  x = EndCapSize.x/Size.x;
            Meter y = EndCapSize.y/Size.y;
            Meter  z = EndCapSize.z/Size.z;
            SizeDelta = new Meter3(x,y,z);
        }
    }
}
