/*
 * Shows a map tile as a Renderer whose material gets a texture built for the tile. Initialize
 * stores the tile and builder. LoadTexture requests the texture from the builder and awaits it
 * under a cancellation source; on success it puts the texture on the renderer and enables it.
 * DisposeTexture removes the texture, hides the renderer and cancels any load still running.
 * LoadTexture does nothing until Initialize has supplied a builder.
 */
using System;
using System.Threading.Tasks;
using MapOperator.Runtime.Geography.Tiles;
using static MapOperator.Runtime.Providers.TileTextureProvider;
using MapOperator.Runtime.Utils.Async;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects.Graphics
{
    public class GraphicTileObject : GraphicsTileAbstraction
    {
        [SerializeField] private Renderer tileRenderer;
        public Renderer TileRenderer => tileRenderer;

        private GoogleTile _googleTile;
        private bool _isLoadingTexture;
        /// <summary>
        /// Kept as a field so DisposeTexture and OnDestroy can cancel an await in LoadTexture;
        /// after the using block it still refers to the disposed source.
        /// </summary>
        private UnityCancellationTokenSource _loadingTextureToken;
        private Texture2D _texture;
        private Builder _builder;

        private void OnDestroy()
        {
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
        }

        public override async Task LoadTexture()
        {
            // Already loaded: re-raises the event so late subscribers are told, without another
            // build.
            if (IsTextureLoaded)
            {
                OnTextureLoaded?.Invoke();
                return;
            }

            // Ignores the call before Initialize or while a load is already running.
            if (_builder == null || _isLoadingTexture || IsTextureLoaded)
            {
                return;
            }

            _isLoadingTexture = true;

            try
            {
                using (_loadingTextureToken = new UnityCancellationTokenSource())
                {
                    var response = _builder.Build(_googleTile);
                    var result = await response.GetResultAsync(_loadingTextureToken.Token);
                    _texture = result.Data;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation leaves the renderer untouched and IsTextureLoaded false; the
                // finally block still clears the loading flag.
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
            // Reading Renderer.material gives this renderer its own material instance, so the
            // texture does not reach other tiles that share the prefab's material.
            tileRenderer.material.mainTexture = texture;
            // The renderer is shown only while a texture is set; DisposeTexture hides it again.
            tileRenderer.enabled = true;
            IsTextureLoaded = true;
            OnTextureLoaded?.Invoke();
        }

        public override void DisposeTexture()
        {
            // During a load _texture is still null, so only the cancellation below runs.
            if (_texture != null)
            {
                tileRenderer.material.mainTexture = null;
                tileRenderer.enabled = false;
                IsTextureLoaded = false;
                _isLoadingTexture = false;
                _texture = null;
                OnTextureDisposed?.Invoke();
            }

            _loadingTextureToken?.CheckIfDisposedAndCancel();
        }

        public override void SetSize(Vector3 size)
        {
            // Scales the transform; with GraphicTile's call, a size of 256 gives a scale of 256 on
            // every axis.
            transform.localScale = size;
        }
    }
}
