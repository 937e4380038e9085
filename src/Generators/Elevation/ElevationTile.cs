using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.MapObjects.Graphics;
using MapOperator.Runtime.Providers;
using Stitchscape;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Elevation
{
    /// <summary>
    /// One terrain tile of the grid: its heightmap (heights 0..1 of TerrainData.size.y) and the
    /// terrain object made from the ElevationConfig prefab, placed with its corner at the tile's
    /// left corner and textured with the tile's map picture when a texture builder is given.
    /// </summary>
    public class ElevationTile : MapObject, IStitchTile
    {
        private readonly ElevationTileObject _prefab;
        private readonly TileTextureProvider.Builder _textureBuilder;
        private TerrainData _terrainData;
        private UnityEngine.Terrain _terrain;

        public ElevationTile(UnityTile unityTile, float size, ElevationTileObject prefab,
            TileTextureProvider.Builder textureBuilder)
        {
            UnityTile = unityTile;
            Size = size;
            _prefab = prefab;
            _textureBuilder = textureBuilder;
        }

        public UnityTile UnityTile { get; }

        /// <summary>
        /// Side of the tile in world units.
        /// </summary>
        public float Size { get; }

        public ElevationTileObject TileObject { get; private set; }

        /// <summary>
        /// Null until the heights are known; a heightmap set after creation goes to the terrain too.
        /// </summary>
        public TerrainData TerrainData
        {
            get => _terrainData;
            set
            {
                _terrainData = value;
                if (_terrain != null)
                {
                    _terrain.terrainData = value;
                }
            }
        }

        protected override async Task CreateObject(CancellationToken cancellationToken)
        {
            if (_prefab != null)
            {
                TileObject = Object.Instantiate(_prefab);
                GameObject = TileObject.gameObject;
                _terrain = TileObject.Terrain;
            }
            else
            {
                GameObject = new GameObject("ElevationTile");
            }

            if (_terrain == null)
            {
                _terrain = GameObject.GetComponent<UnityEngine.Terrain>();
            }

            if (_terrain == null)
            {
                _terrain = GameObject.AddComponent<UnityEngine.Terrain>();
            }

            GameObject.name += " " + UnityTile.GoogleTile;
            GameObject.transform.position = UnityTile.GetWorldLeftCornerPosition(Size);
            _terrain.terrainData = _terrainData;

            // The map picture goes on a copy of the prefab terrain's material, so it needs both.
            if (TileObject != null && TileObject.Terrain != null && TileObject.Terrain.materialTemplate != null &&
                _textureBuilder != null)
            {
                TileObject.Initialize(UnityTile.GoogleTile, _textureBuilder);
                await TileObject.LoadTexture();
            }
        }

        protected override void DestroyObject()
        {
            Object.Destroy(GameObject);
        }
    }
}
