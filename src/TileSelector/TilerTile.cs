/*
 * Concrete UI tile that shows its image in a RawImage. Init names the object after its column and
 * row and sizes and places its RectTransform. Move nudges that position, Load assigns the
 * downloaded texture, and Destroy removes the object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MapOperator.Runtime.TileSelector
{
    [RequireComponent(typeof(RectTransform))]
    public class TilerTile : BasicTilerTile
    {
        [SerializeField] 
        private RawImage image;
        private RectTransform _rectTransform;
        
        public override void Init(Vector2 tileSize, Vector2 screenPos, Geography.Coordinates.GoogleGeoTileCoordinate coordinate)
        {
            base.Init(tileSize, screenPos, coordinate);
            name = $"{Tx}_{Ty}";
            _rectTransform = transform as RectTransform;
            _rectTransform.sizeDelta = tileSize;
            _rectTransform.localScale = Vector3.one;
            _rectTransform.anchoredPosition = screenPos;

            // With a top-left pivot, the anchored position given by the grid refers to the tile's
            // top-left corner.
            _rectTransform.pivot = new Vector2(0, 1);
        }

        public override void Load(Texture2D texture)
        {
            // Unity's overloaded equality reports a destroyed object as null, so a texture that
            // arrives after the tile is gone is dropped.
            if (this == null) return;

            image.enabled = true;
            image.texture = texture;
        }

        public override void Destroy()
        {
            Destroy(gameObject);
        }

        public override void Move(Vector2 moveVector)
        {
            _rectTransform.anchoredPosition += moveVector;
        }
    }
}
