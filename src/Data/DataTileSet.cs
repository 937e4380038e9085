using System.Collections.Generic;
using MapOperator.Runtime.Data.Dto;

namespace MapOperator.Runtime.Data
{
    /// <summary>
    /// Merged view of several data tiles: one list per kind of OSM object. Objects that appear in
    /// more than one tile (a way crossing a tile border) are kept once, by id (relations by OSM id);
    /// the first tile added wins. The climate is the first one found.
    /// </summary>
    public class DataTileSet
    {
        public List<OsmBuilding> Buildings { get; } = new List<OsmBuilding>();
        public List<OsmRelation> BuildingsRelations { get; } = new List<OsmRelation>();
        public List<OsmArea> Areas { get; } = new List<OsmArea>();
        public List<OsmWay> Ways { get; } = new List<OsmWay>();
        public List<OsmRoad> Roads { get; } = new List<OsmRoad>();
        public List<OsmPoint> Points { get; } = new List<OsmPoint>();
        public CityClimate Climate { get; private set; }

        private readonly HashSet<long> _buildingIds = new HashSet<long>();
        private readonly HashSet<long> _relationIds = new HashSet<long>();
        private readonly HashSet<long> _areaIds = new HashSet<long>();
        private readonly HashSet<long> _wayIds = new HashSet<long>();
        private readonly HashSet<long> _roadIds = new HashSet<long>();
        private readonly HashSet<long> _pointIds = new HashSet<long>();

        /// <summary>
        /// A null tile or null arrays are skipped.
        /// </summary>
        public void Add(DataTile dataTile)
        {
            if (dataTile == null)
            {
                return;
            }

            AddAll(dataTile.Buildings, Buildings, _buildingIds);
            AddAll(dataTile.Areas, Areas, _areaIds);
            AddAll(dataTile.Ways, Ways, _wayIds);
            AddAll(dataTile.Roads, Roads, _roadIds);
            AddAll(dataTile.Points, Points, _pointIds);

            if (dataTile.BuildingRelations != null)
            {
                foreach (OsmRelation relation in dataTile.BuildingRelations)
                {
                    if (relation != null && _relationIds.Add(relation.OsmId))
                    {
                        BuildingsRelations.Add(relation);
                    }
                }
            }

            Climate ??= dataTile.Climate;
        }

        /// <summary>
        /// Every object of the set by id. Should two kinds share an id, the first in the order
        /// buildings, areas, ways, roads, points is kept.
        /// </summary>
        public Dictionary<long, OsmObject> AsDictionary()
        {
            var result = new Dictionary<long, OsmObject>();
            AddTo(result, Buildings);
            AddTo(result, Areas);
            AddTo(result, Ways);
            AddTo(result, Roads);
            AddTo(result, Points);
            return result;
        }

        private static void AddAll<T>(T[] source, List<T> target, HashSet<long> ids) where T : OsmObject
        {
            if (source == null)
            {
                return;
            }

            foreach (T osmObject in source)
            {
                if (osmObject != null && ids.Add(osmObject.ID))
                {
                    target.Add(osmObject);
                }
            }
        }

        private static void AddTo<T>(Dictionary<long, OsmObject> result, List<T> objects) where T : OsmObject
        {
            foreach (T osmObject in objects)
            {
                result.TryAdd(osmObject.ID, osmObject);
            }
        }
    }
}
