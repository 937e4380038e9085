/*
 * Displays a text banner for a point of interest using a TextMeshPro prefab. The constructor
 * converts the font size from meters to world units. CreateObject clones the prefab at the stored
 * pose under GameObjectParent, fills in the name, text and size, and stretches a child's width to
 * match. DestroyObject destroys the clone.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Utils.Metrics;
using TMPro;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    public class PoiBanner : MapObject
    {
        private readonly Vector3 _position;
        private readonly Quaternion _rotation;

        private readonly Vector2 _size;
        private readonly string _text;
        private readonly float _fontSize;

        private TextMeshPro _prefab;
        private TextMeshPro _textMesh;
        public readonly PoiData PoiData;

        public PoiBanner(TextMeshPro bannerPrefab, float fontSize, PoiData poiData, string text, Vector3 position,
            Quaternion rotation, Vector2 size, MetricUnits metricUnits)
        {
            _prefab = bannerPrefab;
            PoiData = poiData;
            _text = text;
            _position = position;
            _rotation = rotation;
            _size = size;
            // The caller's font size is in meters; converting it here means CreateObject only
            // assigns the world-unit value.
            _fontSize = metricUnits.MeterToWorldUnits((Meter)fontSize);
        }

        public TextMeshPro TextMesh => _textMesh;

        protected override Task CreateObject(CancellationToken cancellationToken)
        {
            _textMesh = Object.Instantiate(_prefab, _position, _rotation, GameObjectParent);
            GameObject = _textMesh.gameObject;
            GameObject.isStatic = true;
            _textMesh.name = $"Banner_{PoiData.OsmId}";
            _textMesh.fontSize = _fontSize;
            _textMesh.text = _text;
            _textMesh.rectTransform.sizeDelta = _size;

            // GetComponentsInChildren lists the root's own RectTransform first, so index 1 is the
            // first descendant's; the prefab needs at least one child with a RectTransform, or the
            // indexing throws.
            var rectTransforms = _textMesh.gameObject.GetComponentsInChildren<RectTransform>();
            // Only X is replaced with the banner width: a size of (3, 1) sets the child's X scale
            // to 3 and keeps its Y and Z.
            rectTransforms[1].localScale = new Vector3(_size.x, rectTransforms[1].localScale.y,
                rectTransforms[1].localScale.z);

            // All the work is synchronous, and the token is never checked.
            return Task.CompletedTask;
        }

        protected override void DestroyObject()
        {
            Object.Destroy(GameObject);
        }
    }
}
