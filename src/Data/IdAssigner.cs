using System;
using System.Collections.Generic;
using System.Threading;
using MapOperator.Runtime.Data.Dto;

namespace MapOperator.Runtime.Data
{
    /// <summary>
    /// Keeps object ids unique over all loaded tiles and hands out ids for new objects.
    /// The constructor checks every object of every tile: an object that has no id (0), or whose
    /// id is already held by another object (an OSM node and way can share a number), gets a new
    /// one, while the same object repeated in several tiles keeps one id everywhere. New ids are
    /// negative, below every id in use, as OSM does for objects not yet uploaded.
    /// </summary>
    public class IdAssigner
    {
        private long _lastId;

        public IdAssigner(IEnumerable<DataTile> dataTiles)
        {
            var tiles = new List<DataTile>();
            long minId = 0;
            foreach (DataTile tile in dataTiles)
            {
                if (tile == null)
                {
                    continue;
                }

                tiles.Add(tile);
                foreach (OsmObject osmObject in Objects(tile))
                {
                    minId = Math.Min(minId, osmObject.ID);
                }
            }

            _lastId = minId;

            var owners = new Dictionary<long, (Type, long)>();
            var reassigned = new Dictionary<(Type, long, long), long>();
            foreach (DataTile tile in tiles)
            {
                foreach (OsmObject osmObject in Objects(tile))
                {
                    var identity = (osmObject.GetType(), osmObject.OsmId);
                    var key = (identity.Item1, identity.Item2, osmObject.ID);
                    if (reassigned.TryGetValue(key, out long newId))
                    {
                        osmObject.ID = newId;
                        continue;
                    }

                    if (osmObject.ID != 0 && (!owners.TryGetValue(osmObject.ID, out var owner) || owner == identity))
                    {
                        owners[osmObject.ID] = identity;
                        continue;
                    }

                    newId = GetId(osmObject);
                    reassigned[key] = newId;
                    owners[newId] = identity;
                    osmObject.ID = newId;
                }
            }
        }

        /// <summary>
        /// A new id, unused by any loaded object or earlier call. The object is not changed.
        /// </summary>
        public long GetId(OsmObject osmObject)
        {
            return Interlocked.Decrement(ref _lastId);
        }

        private static IEnumerable<OsmObject> Objects(DataTile tile)
        {
            foreach (OsmObject[] group in new OsmObject[][] { tile.Buildings, tile.Areas, tile.Ways, tile.Roads, tile.Points })
            {
                if (group == null)
                {
                    continue;
                }

                foreach (OsmObject osmObject in group)
                {
                    if (osmObject != null)
                    {
                        yield return osmObject;
                    }
                }
            }
        }
    }
}
