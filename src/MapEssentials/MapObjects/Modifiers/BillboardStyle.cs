/*
 * Fills the text labels of billboard map points with adverts drawn from a configured list. Apply
 * ignores anything that is not an OSM point object or that lacks the advertising=billboard tag.
 * Otherwise it gathers the TextMeshPro labels under the object's GameObject and a random generator
 * from the point. It then walks the labels in pairs: each even-indexed label gets the top line of
 * a freshly drawn advert, and the following odd label gets that same advert's bottom line.
 */
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.MapObjects;
using static MapOperator.Runtime.Utils.Extensions.DictionaryExtensions;
using Pathfinding;
using Unity.Mathematics;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace MapEssentials.MapObjects.Modifiers
{
    [CreateAssetMenu(menuName = "MapOperator/Modifiers/BillboardStyle", fileName = "BillboardStyle")]
    public class BillboardStyle : ScriptableObject
    {
        [System.Serializable]
        struct Advert
        {
            public string TopPart;
            public string BottomPart;
        }

        private OsmTag billboeardTag = new OsmTag("advertising", "billboard");
        [SerializeField] private Advert[] _adverts;

        public void Apply(MapObject mapObject)
        {
            if (mapObject is not OsmPointsObject osmObject)
            {
                return;
            }
            
            if (osmObject.OsmPoint.Tags.ContainsOsmTag(billboeardTag))
            {
                var texts = osmObject.GameObject.GetComponentsInChildren<TMPro.TextMeshPro>();
                var random = osmObject.OsmPoint.GetRandom();
                SetTextsForBillboard(texts, random);
            }
        }

        private void SetTextsForBillboard(TMPro.TextMeshPro[] writings, Random random)
        {
            // _adverts must hold at least one entry, since this indexes it before any label is
            // written.
            var style = _adverts[0];
            for (var i = 0; i < writings.Length; i++)
            {
                if (i % 2 == 0)
                {
                    // NextInt excludes its upper bound, so every advert index from 0 to Length-1
                    // can be drawn.
                    style = _adverts[random.NextInt(0,_adverts.Length)];
                    writings[i].text = style.TopPart;
                }
                else
                {
                    writings[i].text = style.BottomPart;
                }
            }
        }
        
    }
}
