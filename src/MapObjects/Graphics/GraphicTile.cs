/*
 * Places one map tile in the scene. It instantiates the configured tile prefab, positions and
 * sizes it from the UnityTile, hands it the tile and texture builder, and then awaits the prefab's
 * texture load. CreateObject runs these steps in that order. DestroyObject removes the prefab
 * instance, whose own OnDestroy cancels any load still running. The parent given to SetParent is
 * remembered, so it also applies to an instance created later.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Geography.Tiles;
using static MapOperator.Runtime.Providers.TileTextureProvider;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects.Graphics
{
    public class GraphicTile : MapObject
    {
        private GraphicTileParameters _config;
        private bool _isLoading;
        private Transform _parent;
        private float _size;
        private Vector3 _leftCornerPosition;
        
        public UnityTile UnityTile { get; private set; }
        public GraphicsTileAbstraction GraphicObject;
        private Builder _builder;
        public float Size => _size;
        public Vector3 LeftCornerPosition => _leftCornerPosition;

        public GraphicTile(Builder builder,
            GraphicTileParameters config,
            UnityTile tile, float size)
        {
            _builder = builder;
            _config = config;
            UnityTile = tile;
            _size = size;
            // Cached from the constructor's size; nothing in this class recomputes it.
            _leftCornerPosition = UnityTile.GetWorldLeftCornerPosition(size);
        }

        protected sealed override void DestroyObject()
        {
            if (IsCreated)
            {
                Object.Destroy(GraphicObject.gameObject);
                GraphicObject = null;
                IsCreated = false;
            }
        }

        public void SetParent(Transform parent)
        {
            _parent = parent;
            // Before InstantiateGameObject runs there is no instance yet, and the stored _parent
            // is applied when it is created.
            if (GraphicObject == null)
            {
                return;
            }

            GraphicObject.gameObject.transform.SetParent(parent);
        }

        public void InstantiateGameObject()
        {
            // Prevents a second creation while one is running or already done; IsCreated is set
            // only after OnCreated returns.
            if (IsCreated || _isLoading)
            {
                return;
            }

            _isLoading = true;

            InstantiateTile();

            GraphicObject.transform.SetParent(_parent);

            GameObject = GraphicObject.gameObject;
            // Appends the tile's text form to the clone's name, so each tile can be told apart in
            // the hierarchy.
            GameObject.name += UnityTile.GoogleTile.ToString();
            Transform transform = GraphicObject.transform;
            GraphicObject.SetSize(new Vector3(_size, _size, _size));

            // Tilts the instance 90 degrees about X, then places it at the tile's world position
            // for this size.
            transform.rotation = Quaternion.Euler(90, 0, 0);
            transform.position = UnityTile.GetWorldPosition(_size);
            // Initialize runs after sizing and placement and before CreateObject's LoadTexture,
            // which needs the builder it stores.
            GraphicObject.Initialize(UnityTile.GoogleTile, _builder);
            GraphicObject.OnTextureLoaded += OnTextureLoaded;
            GraphicObject.OnTextureDisposed += OnTextureDisposed;

            _isLoading = false;
            OnCreated();
            IsCreated = true;
        }

        /// <summary>
        /// Returns the existing instance if there is one, so the prefab is cloned at most once
        /// until DestroyObject clears GraphicObject.
        /// </summary>
        protected virtual GraphicsTileAbstraction InstantiateTile()
        {
            if (GraphicObject != null)
            {
                return GraphicObject;
            }

            GraphicObject =
                Object.Instantiate(
                    _config.TilePrefab);
            return GraphicObject;
        }

        protected sealed override async Task CreateObject(CancellationToken cancellationToken)
        {
            InstantiateGameObject();
            await GraphicObject.LoadTexture();
        }

        public virtual void OnTileZoomChanged(int tileZoom)
        {
        }

        protected virtual void OnTextureLoaded()
        {
        }

        protected virtual void OnTextureDisposed()
        {
        }

        public bool IsTextureLoaded()
        {
            // IsCreated is checked first because DestroyObject sets GraphicObject to null.
            return IsCreated && GraphicObject.IsTextureLoaded;
        }
    }
}
