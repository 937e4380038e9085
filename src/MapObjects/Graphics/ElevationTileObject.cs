/*
 * Shows a map tile as a Unity Terrain whose material carries a texture built for the tile.
 * Initialize stores the tile and builder and gives the terrain its own material copy. LoadTexture
 * asks the builder for the texture, awaits it under a cancellation source and writes it into that
 * copy. DisposeTexture clears the texture and cancels any load still running. Initialize must run
 * before LoadTexture, which does nothing while the builder is null.
 */
using System;
using System.Threading.Tasks;
using MapOperator.Runtime.Geography.Tiles;
using static MapOperator.Runtime.Providers.TileTextureProvider;
using MapOperator.Runtime.Utils.Async;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects.Graphics
{
    public class ElevationTileObject : GraphicsTileAbstraction
    {
        /// <summary>
        /// Resolved once per class, so each SetTexture call uses the integer id rather than the
        /// property name.
        /// </summary>
        private static readonly int OsmTexture = Shader.PropertyToID("_OsmTexture");

        [SerializeField] private Terrain _terrain;

        public Terrain Terrain => _terrain;

        private GoogleTile _googleTile;
        private bool _isLoadingTexture;
        private UnityCancellationTokenSource _loadingTextureToken;
        private Texture2D _texture;
        private Builder _builder;

        /// <summary>
        /// Cancels any pending load so it does not write into a destroyed object, and destroys the
        /// tile's material copy.
        /// </summary>
        private void OnDestroy()
        {
            // Initialize copied the material; without it the template is the shared one.
            if (_builder != null)
                Destroy(_terrain.materialTemplate);
            _texture = null;
            _loadingTextureToken?.CheckIfDisposedAndCancel();
            _loadingTextureToken?.Dispose();
        }

        public override event Action OnTextureLoaded;
        public override event Action OnTextureDisposed;

        public override void Initialize(
            GoogleTile googleTile,
            Builder builder)
        {
            _googleTile = googleTile;
            _builder = builder;
            // Replacing the template with an instance keeps this tile's texture from appearing on
            // other terrains that share the prefab's material.
            _terrain.materialTemplate = Instantiate(_terrain.materialTemplate);
        }

        public override async Task LoadTexture()
        {
            // An already loaded tile re-raises the event, so listeners that subscribed after the
            // first load are still told, and no second build happens.
            if (IsTextureLoaded)
            {
                OnTextureLoaded?.Invoke();
                return;
            }

            // Skips the call before Initialize or while a load is in flight; the finally block
            // clears the flag on every exit.
            if (_builder == null || _isLoadingTexture || IsTextureLoaded)
            {
                return;
            }

            _isLoadingTexture = true;

            try
            {
                // The field keeps the source reachable so DisposeTexture and OnDestroy can cancel
                // this await; the using block disposes it when the await ends, but the field still
                // points at it.
                using (_loadingTextureToken = new UnityCancellationTokenSource())
                {
                    var response = _builder.Build(_googleTile);
                    var result = await response.GetResultAsync(_loadingTextureToken.Token);
                    _texture = result.Data;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation returns before Set, so IsTextureLoaded stays false, and the finally
                // block still clears the loading flag.
                _texture = null;
                //Task is canceled, tile is out of range
                return;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            finally
            {
                _isLoadingTexture = false;
            }

            // A failed load (logged error or no texture) leaves the tile not loaded, so a later
            // LoadTexture tries again.
            if (_texture == null)
                return;

            Set(_texture);
        }

        private void Set(Texture2D texture)
        {
            _terrain.materialTemplate.SetTexture(OsmTexture, texture);
            // The flag is set before the event, so handlers that read IsTextureLoaded already see
            // true.
            IsTextureLoaded = true;
            OnTextureLoaded?.Invoke();
        }

        public override void DisposeTexture()
        {
            // While a load is in flight _texture is still null, so only the cancel below runs and
            // no disposed event fires.
            if (_texture != null)
            {
                _terrain.materialTemplate.SetTexture(OsmTexture, null);
                IsTextureLoaded = false;
                _isLoadingTexture = false;
                _texture = null;
                OnTextureDisposed?.Invoke();
            }

            _loadingTextureToken?.CheckIfDisposedAndCancel();
        }

        public override void SetSize(Vector3 size)
        {
            // Sets the terrain's width, height and length directly; GraphicTile passes the tile
            // size on all three axes.
            _terrain.terrainData.size = size;
        }
    }
}
