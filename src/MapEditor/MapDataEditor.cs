/*
 * Edits a MapData through one DataTileEditor per tile. Add places an object in a single tile after
 * removing it from all tiles, TryGet searches every tile, and GetMapData writes each tile's edits
 * back with Replace.
 */
using System.Collections.Generic;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography.Coordinates;

namespace MapOperator.Runtime.MapEditor
{
    public class MapDataEditor
    {
        private readonly MapData _mapData;
        private readonly Dictionary<GoogleGeoTileCoordinate, DataTileEditor> _dataTileEditors = new Dictionary<GoogleGeoTileCoordinate, DataTileEditor>();
        
        public MapDataEditor(MapData mapData)
        {
            _mapData = mapData;
            
            foreach (var tileData in mapData.DataTiles)
            {
                // Only tiles present at construction can be edited; Add to any other coordinate
                // returns false.
                _dataTileEditors.Add(tileData.Key, new DataTileEditor(tileData.Value, _mapData.IdAssigner));
            }
        }

        public bool TryGet<T>(long id, out T result) where T : OsmObject
        {
            result = null;
            
            // Generators add from worker threads while created objects look up from the main thread.
            lock (_dataTileEditors)
            foreach (var tileEditor in _dataTileEditors.Values)
            {
                if (tileEditor.TryGet(id, out result))
                    return true;
            }

            return false;
        }
        
        public bool Add<T>(GoogleGeoTileCoordinate coordinate, T osmObject) where T : OsmObject
        {
            lock (_dataTileEditors)
            {
            if (!_dataTileEditors.TryGetValue(coordinate, out var dataTileEditor))
                return false;

            // Refuses and returns false if the target tile already holds an object of any type
            // with this ID.
            if (dataTileEditor.TryGet<OsmObject>(osmObject.ID, out _))
                return false;
            
            foreach (var tileEditor in _dataTileEditors.Values)
                tileEditor.Remove(osmObject);
            
            dataTileEditor.Add(osmObject);
            return true;
            }
        }

        public bool Remove<T>(T osmObject) where T : OsmObject
        {
            // Runs without the lock that TryGet and Add use, and returns true whether or not
            // anything was removed.
            foreach (var tileEditor in _dataTileEditors.Values)
                tileEditor.Remove(osmObject);

            return true;
        }
        
        public MapData GetMapData()
        {
            // Each tile's dictionaries are written back into its DataTile before that tile is
            // passed to Replace.
            foreach (var dataTileEditor in _dataTileEditors)
                _mapData.Replace(dataTileEditor.Key, dataTileEditor.Value.GetDataTile());

            return _mapData;
        }
    }
}
