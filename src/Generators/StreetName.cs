/*
 * Represents one street label as a map object, holding the prefab, parent, OSM id, text, position,
 * segment, size and bounding rect supplied by its creator. CreateObject instantiates the
 * TextMeshPro prefab oriented along the segment, sizes its RectTransform, enables auto-sizing and
 * sets the text. DestroyObject removes the created GameObject. The one rect serves as both AABB
 * and the RBush Envelope.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Collections;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using RBush;
using TMPro;
using UnityEngine;

namespace MapOperator.Runtime.Generators
{
    public class StreetName : MapObject, IBoundingBoxUser, ISpatialData
    {
        private readonly TextMeshPro _prefab;
        private readonly Transform _parent;
        private readonly long _osmId;
        private readonly string _name;
        private readonly Vector3 _position;
        private readonly Vector2 _size;
        public readonly Segment2 Segment;
        
        /// <summary>
        /// Set once in the constructor and returned by both AABB and Envelope.
        /// </summary>
        private Rect _aabb;
        
        public StreetName(TextMeshPro prefab, Transform parent, long osmId, string name, Vector3 position,
            Segment2 segment, Vector2 size, Rect rect)
        {
            _prefab = prefab;
            _parent = parent;
            _osmId = osmId;
            _name = name;
            _position = position;
            Segment = segment;
            _size = size;

            _aabb = rect;
        }

        public string Name => _name;

        public Rect AABB => _aabb;

        public Rect Envelope => _aabb;

        protected override Task CreateObject(CancellationToken cancellationToken)
        {
            Quaternion rotation = Segment.a.LookAt(Segment.b);
            // Right-multiplying applies this extra turn in the label's local frame, after the look
            // rotation along the segment.
            rotation *= Quaternion.Euler(90f, 0f, 90f);
            
            TextMeshPro textMesh = Object.Instantiate(_prefab, _position, rotation, _parent);
            textMesh.name = $"StreetName_{_osmId}";

            // Auto-sizing fits the text into this box, so the size sets the label's extent.
            textMesh.GetComponent<RectTransform>().sizeDelta = _size;
            textMesh.alignment = TextAlignmentOptions.Center;
            textMesh.enableAutoSizing = true;

            textMesh.text = _name;
            GameObject = textMesh.gameObject;
            return Task.CompletedTask;
        }

        protected override void DestroyObject()
        {
            // GameObject stays null if CreateObject never ran, so destroying before creation does
            // nothing.
            if (GameObject != null)
            {
                Object.Destroy(GameObject);
            }
        }

    }
}
