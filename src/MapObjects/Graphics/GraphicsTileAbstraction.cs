/*
 * Sets the contract a tile prefab component meets. Initialize receives the tile and texture
 * builder. LoadTexture applies a texture and raises OnTextureLoaded, and DisposeTexture removes it
 * and raises OnTextureDisposed. Only subclasses set IsTextureLoaded.
 */
using System;
using System.Threading.Tasks;
using MapOperator.Runtime.Geography.Tiles;
using static MapOperator.Runtime.Providers.TileTextureProvider;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects.Graphics
{
    public abstract class GraphicsTileAbstraction : MonoBehaviour
    {
        public abstract event Action OnTextureLoaded;
        public abstract event Action OnTextureDisposed;

        public bool IsTextureLoaded { get; protected set; }

        public abstract void Initialize(GoogleTile googleTile, Builder builder);

        public abstract Task LoadTexture();

        public abstract void DisposeTexture();

        public abstract void SetSize(Vector3 size);
    }
}
