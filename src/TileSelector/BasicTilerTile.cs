/*
 * Base class for a map tile component. Init stores the tile coordinate, and Zoom, Tx and Ty read
 * it back. Subclasses supply how the tile shows a texture, removes itself and shifts by a vector.
 */
using UnityEngine;
using GoogleGeoTileCoordinate = MapOperator.Runtime.Geography.Coordinates.GoogleGeoTileCoordinate;

namespace MapOperator.Runtime.TileSelector
{
    public abstract class BasicTilerTile : MonoBehaviour
    {
        public int Zoom => Coords.Zoom;
        
        public int Tx => Coords.Tx;

        public int Ty => Coords.Ty;
        
        public GoogleGeoTileCoordinate Coords { get; private set; }

        /// <summary>
        /// Subclasses that override Init must call this base version, or Coords and everything read
        /// from it stay unset.
        /// </summary>
        public virtual void Init(Vector2 tileSize, Vector2 screenPos, GoogleGeoTileCoordinate coordinate)
        {
            Coords = coordinate;
        }
        
        public abstract void Load(Texture2D texture);

        public abstract void Destroy();
        
        public abstract void Move(Vector2 moveVector);
    }
}
