/*
 * Drives the tile view each frame. Init wires the layers, zoom, movement, downloader, culling,
 * destroyer and spawner around one TilesManager, then applies the start zoom and a half-tile pan.
 * LateUpdate turns scroll input into animated zoom and mouse drags into panning. UpdateTiler runs
 * after each zoom finishes and on each mouse release, and it spawns, queues, dequeues and destroys
 * tiles to match what the camera covers.
 */
using System.Collections;
using System.Linq;
using MapOperator.Runtime.Configs.Tiles;
using MapOperator.Runtime.TileSelector.Grid;
using UnityEngine;
using ServersConfig = MapOperator.Runtime.Configs.ServersConfig;

namespace MapOperator.Runtime.TileSelector
{
    [RequireComponent(typeof(TileSpawner))]
    [RequireComponent(typeof(TileLayers))]
    public class TilerController : MonoBehaviour
    {
        [SerializeField]
        protected bool destroyTilesOutsideCamera = true;
        [SerializeField]
        protected int downloadQueueLength = 50;
        protected TilerConfig _tilerConfig;
        
        [SerializeField]
        protected ServersConfig _serversConfig;
        [SerializeField]
        protected GraphicTileConfig _graphicTileConfig;

        protected TileSpawner _spawner;
        protected TileSpawnerController _spawnerController;
        protected TileDestroyer _tileDestroyer;
        protected Tiler _tiler;
        protected TilerZoom _tilerZoom;
        
        protected TilerMovement _tilerMovement;
        protected TilesGraphicManager _tileDownloader;
        protected TilerCulling _tilerCulling;
        
        public TileLayers Layers { get; private set; }

        protected Vector3 _currentCursorPos;
        
        protected bool _dragging;
        protected int _loadedZoom;

        protected virtual void Awake()
        {
            Layers = GetComponent<TileLayers>();
            _tiler = GetComponent<Tiler>();
            _spawner = GetComponent<TileSpawner>();
        }
        
        public virtual void Init(float startZoom, int loadedZoom, TilerConfig tilerConfig, TilesManager tilesManager)
        {
            // Layers must exist before the helpers below are built, since TilerZoom, TilerMovement
            // and TilerCulling all read them.
            Layers.Init(tilesManager.MinZoom, tilesManager.MaxZoom);
            
            _tilerZoom = new TilerZoom(Layers, tilerConfig);
            _tilerMovement = new TilerMovement(Layers, tilesManager);
            _tileDownloader = new TilesGraphicManager(_serversConfig, _graphicTileConfig, this, downloadQueueLength);
            _tilerCulling = new TilerCulling(_tiler, Layers);
            _tileDestroyer = new TileDestroyer(_tiler.TilesManager);
            _spawnerController = new TileSpawnerController(_spawner, Layers, _tiler.TilesManager);
            
            _loadedZoom = loadedZoom;
            _tilerConfig = tilerConfig;
            
            // The value passed is startZoom minus Tiler.Zoom. With Zoom 14 and startZoom 12 that
            // is -2, and UpdateTiler runs when that zoom animation ends.
            _tilerZoom.ZoomTiler(-(Tiler.Zoom - startZoom), UpdateTiler);
            // This shifts the finest grid by half a tile, (-256, 256) at 512 pixels, and shifts
            // each coarser grid by half as much.
            _tilerMovement.Move
                (
                    new Vector3(-(float) tilerConfig.tileGraphicResolution / 2, tilerConfig.tileGraphicResolution / 2f)
                );
            
            // Waiting one frame guarantees a first UpdateTiler even when ZoomTiler returns early
            // because the zoom did not change.
            StartCoroutine(DelayInit());
        }

        public void Dispose()
        {
            _tileDownloader.Dispose();
            Layers.Clear();
        }
        
        private IEnumerator DelayInit()
        {
            yield return null;
            UpdateTiler();
        }

        protected virtual void LateUpdate()
        {
            if (!_tiler.TilerViewReady)
                return;
            
            
            // A new scroll zoom is ignored while one is still animating, because Tiler.Zoom only
            // changes when the animation ends.
            if (Input.mouseScrollDelta.y != 0 && !_tilerZoom.IsZooming)
            {
                _tilerZoom.ZoomTiler(Input.mouseScrollDelta.y * _tilerConfig.zoomSensitivity, UpdateTiler);
            }

            // Returning on press records the start point without moving anything on that frame.
            if (Input.GetMouseButtonDown(0))
            {
                _currentCursorPos = Input.mousePosition;
                return;
            }
            
            if (Input.GetMouseButton(0))
            {
                if (_currentCursorPos != Input.mousePosition)
                {
                    _dragging = true;
                    // The drag is scaled by 2^(_loadedZoom - Tiler.Zoom). With _loadedZoom 15 at
                    // zoom 14, a 10 pixel drag becomes 20 units, and TilerMovement then halves it
                    // for each coarser zoom.
                    var frameMovementVector =
                        (Vector2)(Input.mousePosition - _currentCursorPos) * Mathf.Pow(2, _loadedZoom - Tiler.Zoom);
                    _tilerMovement.Move(frameMovementVector * _tilerConfig.moveSensitivity);
                }
                
                _currentCursorPos = Input.mousePosition;
                return;
            }
            
            // On the release frame GetMouseButton is already false, so this branch is reached. Any
            // release, including a plain click, refreshes the tiles.
            if (Input.GetMouseButtonUp(0))
            {
                UpdateTiler();
                if (!_dragging) return;
                
                _dragging = false;
            }
        }
        
        protected virtual void UpdateTiler()
        {
            // Only layers whose zoomToGenerate range contains the current zoom are culled or
            // filled, so tiles of other zooms stay as they are.
            foreach (var layer in _tilerConfig.Layers.Where(layer => Tiler.Zoom >= layer.zoomToGenerate.x && Tiler.Zoom <= layer.zoomToGenerate.y))
            {
                var result = _tilerCulling.CullingInCamera(layer.tile, layer.downloadMargin);
                
                var spawnedTiles = _spawnerController.Spawn(result.TilesToSpawn);
                _tileDownloader.AddToQueue(spawnedTiles);

                if (!destroyTilesOutsideCamera) continue;
                // Tiles are removed from the download queue before they are destroyed, so the
                // queue holds no destroyed tiles.
                var destroyTiles = _tiler.TilesManager.GetTiles(result.TilesToDestroy.ToArray());
                _tileDownloader.RemoveFromQueue(destroyTiles);
                _tileDestroyer.Destroy(destroyTiles);
            }
        }
        
        public Vector2Int GetCenterTileCoordinate(int zoom)
        {
            return _tiler.TilesManager.GetTiles(zoom).GetCenterScreenTileCoordinate();
        }

        public float GetCurrentLayerScale(int zoom)
        {
            // The x scale is enough because TilerZoom always sets x and y to the same value.
            return Layers.GetLayer(zoom).localScale.x;
        }
    }
}
