/*
 * Keeps per-tile edit records in memory, keyed by zoom-14 tile coordinate. LoadData reads a record
 * lazily from the first cache directory holding its file, Add and Remove change records, and
 * SaveData writes them all to the cache path. Every coordinate passes through GetTile14 first, so
 * deeper tiles share their zoom-14 ancestor's record. Add keeps each object in one record by
 * removing it from all other loaded records before storing it.
 */
using System.Collections.Generic;
using System.IO;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography.Coordinates;
using MapOperator.Runtime.Geography.Tiles;
using UnityEngine;

namespace MapOperator.Runtime.MapEditor
{
    public partial class EditedMapData
    {
        private readonly CacheParameters _cacheParameters;
        private readonly Dictionary<GoogleGeoTileCoordinate, EditedTileData> _data = new Dictionary<GoogleGeoTileCoordinate, EditedTileData>();

        public EditedMapData(CacheParameters cacheParameters)
        {
            _cacheParameters = cacheParameters;
            _cacheParameters.ValidateDirectories();
        }

        public bool Contains(GoogleGeoTileCoordinate coordinate)
        {
            coordinate = GetTile14(coordinate);
            return _data.ContainsKey(coordinate);
        }

        public bool TryGetEditedData(GoogleGeoTileCoordinate coordinate, long osmId, long id, out OsmObject osmObject)
        {
            coordinate = GetTile14(coordinate);

            osmObject = null;
            return _data.ContainsKey(coordinate) && _data[coordinate].TryGetObject(osmId, id, out osmObject);
        }

        /// <summary>
        /// Searches every loaded record in dictionary order, and the first match wins.
        /// </summary>
        public bool TryGetEditedData(long osmId, long id, out OsmObject osmObject)
        {
            osmObject = null;

            foreach (var tileData in _data.Values)
                if (tileData.TryGetObject(osmId, id, out osmObject))
                    return true;

            return false;
        }
        
        /// <summary>
        /// This is a lazy iterator. With assignID, every new object in every record gets the next
        /// lower ID as enumeration reaches it, not only objects of type T. So id 0 gives -1, -2, -3
        /// in visiting order, and each enumeration renumbers. The exact type test leaves out
        /// objects whose type derives from T.
        /// </summary>
        public IEnumerable<T> GetNewObjects<T>(long id, bool assignID = true) where T : OsmObject
        {
            foreach (var tileData in _data.Values)
                foreach (var osmObject in tileData.NewObjects)
                {
                    if (assignID) osmObject.ID = --id;
                    if (osmObject is T t && osmObject.GetType() == typeof(T)) 
                        yield return t;
                }
        }
        
        public IEnumerable<OsmObject> GetAllNewObjects()
        {
            foreach (var tileData in _data.Values)
                foreach (var osmObject in tileData.NewObjects)
                    yield return osmObject;
        }
        
        /// <summary>
        /// Only reads records already loaded; an unloaded coordinate yields an empty list rather
        /// than a disk read.
        /// </summary>
        public IList<T> GetNewObjects<T>(GoogleGeoTileCoordinate coordinate) where T : OsmObject
        {
            coordinate = GetTile14(coordinate);
            var list = new List<T>();
            
            if (!_data.ContainsKey(coordinate))
                return list;
            
            foreach (var osmObject in _data[coordinate].NewObjects)
                if (osmObject is T t && osmObject.GetType() == typeof(T)) list.Add(t);
            
            return list;
        }

        public void LoadData(TileGrid tileGrid)
        {
            foreach (var unityTile in tileGrid)
                LoadData(unityTile.GoogleTile);
        }

        public void LoadData(GoogleTile googleTile)
        {
            LoadData(googleTile.GetGoogleCoordinate());
        }

        /// <summary>
        /// Directories are tried in enumeration order and the first file that loads wins. If none
        /// does, nothing is cached, so a later call tries the disk again.
        /// </summary>
        private void LoadData(GoogleGeoTileCoordinate coordinate)
        {
            coordinate = GetTile14(coordinate);

            if (_data.ContainsKey(coordinate))
                return;

            _cacheParameters.ValidateDirectories();

            foreach (var directory in _cacheParameters.EnumerateDirectories())
            {
                var tileData = EditedTileData.Load(Path.Combine(directory, _cacheParameters.GetFileName(coordinate.ToString())));
                
                if (tileData == null)
                    continue;

                _data.Add(coordinate, tileData);
                return;
            }
        }

        public void Add(GoogleGeoTileCoordinate coordinate, OsmObject osmObject)
        {
            coordinate = GetTile14(coordinate);
            // Loading first matters: otherwise a fresh empty record would stand in for the one on
            // disk, and SaveData would overwrite the file with it.
            LoadData(coordinate);

            if (!_data.ContainsKey(coordinate))
                _data.Add(coordinate, new EditedTileData(coordinate));

            // The object is dropped from every other loaded record so it ends up edited in one
            // tile only; records not yet loaded are not touched.
            foreach (var tileData in _data.Values)
                if (!tileData.GoogleGeoTileCoordinate.Equals(coordinate))
                    tileData.Remove(osmObject);

            _data[coordinate].Add(osmObject);
        }

        public void Remove(GoogleGeoTileCoordinate coordinate, OsmObject osmObject)
        {
            coordinate = GetTile14(coordinate);
            LoadData(coordinate);

            if (_data.ContainsKey(coordinate))
                _data[coordinate].Remove(osmObject);
        }

        public void SaveData()
        {
            foreach (var tileData in _data.Values)
            {
                var path = GetPath(tileData.GoogleGeoTileCoordinate);
                tileData.Save(path);

                // A record left with no new or edited objects has its file deleted rather than
                // kept.
                if (!tileData.ContainsData())
                {
                    File.Delete(path);
                    continue;
                }
                
                tileData.Save(path);
            }
        }

        public string GetPath(GoogleGeoTileCoordinate coordinate)
        {
            coordinate = GetTile14(coordinate);
            // Writes always target GetCachePath, while loading searches every directory that
            // EnumerateDirectories yields.
            return Path.Combine(_cacheParameters.GetCachePath(), _cacheParameters.GetFileName(coordinate.ToString()));
        }
        
        private GoogleGeoTileCoordinate GetTile14(GoogleGeoTileCoordinate coordinate)
        {
            // Zoom 14 passes through unchanged. A higher zoom maps to its zoom-14 ancestor, so a
            // zoom-16 tile becomes its parent two levels up. A lower zoom logs an error and is
            // used unchanged.
            if (coordinate.Zoom == 14)
                return coordinate;

            if (coordinate.Zoom < 14)
            {
                Debug.LogError("Map editor don't support editing tile zoom bigger, than 14");
                return coordinate;
            }

            var googleTile = new GoogleTile(coordinate);
            return googleTile.GetParent(14).GetGoogleCoordinate();
        }
    }
}
