/*
 * Downloads tile textures with a bounded number in flight. Tiles wait in a queue, and Check moves
 * the most urgent one into the in-flight list whenever there is room. Each finished download calls
 * Check again, so freed slots are refilled one at a time. After Dispose, a completing download
 * drops its result and no new download starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Configs.Tiles;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Providers;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.Utils.Async;
using UnityEngine;

namespace MapOperator.Runtime.TileSelector
{
    public class TilesGraphicManager
    {
        /// <summary>
        /// Fires each time the in-flight list empties after a download, which happens before Check
        /// refills it, so tiles may still be waiting in the queue.
        /// </summary>
        public Action OnFinishDownload;
        private readonly int _maxDownloadTiles;

        private List<BasicTilerTile> _tiles = new List<BasicTilerTile>();
        private readonly List<BasicTilerTile> _currentDownloaded;

        private readonly UnityCancellationTokenSource _unityCancellationTokenSource;
        private readonly TilerController _tilerController;
        private readonly Providers.TileTextureProvider.Builder _tilesBuilder;

        public TilesGraphicManager(ServersConfig serversConfig, GraphicTileConfig graphicTileConfig,
            TilerController tilerController, int downloadQueueLength)
        {
            _maxDownloadTiles = downloadQueueLength;
            _currentDownloaded = new List<BasicTilerTile>(_maxDownloadTiles);
            _unityCancellationTokenSource = new UnityCancellationTokenSource();
            _tilerController = tilerController;
            _tilesBuilder = new Providers.TileTextureProvider.Builder(new GraphicTileParameters(graphicTileConfig), new RequestsDispatcher(serversConfig));
        }

        public void Dispose()
        {
            _unityCancellationTokenSource.Dispose();
            _tiles.Clear();
        }

        public void AddToQueue(BasicTilerTile tile)
        {
            // Deduplicates by coordinate against the queue only; a tile that is already
            // downloading is not in this list and can be queued again.
            if (_tiles.Find(p => p.Coords.Equals(tile.Coords)))
            {
                return;
            }

            _tiles.Add(tile);
            Check();
        }

        public void AddToQueue(BasicTilerTile[] tiles)
        {
            foreach (var tile in tiles)
            {
                AddToQueue(tile);
            }
        }

        public void RemoveFromQueue(BasicTilerTile tile)
        {
            if (_tiles.Find(p => p.Coords.Equals(tile.Coords)))
            {
                _tiles.Remove(tile);
            }
        }

        public void RemoveFromQueue(BasicTilerTile[] tiles)
        {
            foreach (var tile in tiles)
            {
                RemoveFromQueue(tile);
            }
        }

        private void Check()
        {
            // Nothing starts when the queue is empty or the in-flight count has reached
            // downloadQueueLength; with a length of 0, no download ever starts.
            if (_tiles.Count == 0 || _currentDownloaded.Count >= _maxDownloadTiles)
            {
                return;
            }

            var tile = GetMostUrgentTile();

            if (tile == null)
            {
                return;
            }

            _tiles.Remove(tile);
            _currentDownloaded.Add(tile);
            // Check is passed as the continuation, so each completed download frees a slot and at
            // once pulls the next tile.
            Download(tile, Check);
        }

        private async void Download(BasicTilerTile tile, Action onFinish)
        {
            var googleTile = new GoogleTile(tile.Tx, tile.Ty, tile.Zoom);
            var result = await _tilesBuilder.Build(googleTile).GetResultAsync(_unityCancellationTokenSource.Token);
            // After Dispose, the result is dropped and neither the tile, the in-flight list nor
            // the continuation is touched, which ends the chain of Check calls.
            if (_unityCancellationTokenSource.IsDisposed)
            {
                return;
            }

            tile.Load(result.Data);
            _currentDownloaded.Remove(tile);

            if (_currentDownloaded.Count == 0)
            {
                OnFinishDownload?.Invoke();
            }

            onFinish?.Invoke();
        }

        private BasicTilerTile GetMostUrgentTile()
        {
            if (_unityCancellationTokenSource.IsDisposed || _tiles.Count == 0)
            {
                return null;
            }

            var tilesToDownload =
                _tiles.Where(p => p.Zoom == Tiler.TileZoom).ToList();

            if (tilesToDownload.Count == 0)
            {
                var maxZoom = _tiles.Max(p => p.Zoom);
                tilesToDownload = _tiles.Where(p => p.Zoom == maxZoom).ToList();
            }

            // Distance is in tile units from the controller's centre tile at each tile's own zoom.
            // Ties keep queue order because OrderBy is stable.
            tilesToDownload = tilesToDownload.OrderBy(p =>
                Vector2.Distance(_tilerController.GetCenterTileCoordinate(p.Zoom),
                    new Vector2(p.Tx, p.Ty))).ToList();

            return tilesToDownload[0];
        }
    }
}
