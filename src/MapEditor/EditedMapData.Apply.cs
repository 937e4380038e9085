using System.Collections.Generic;
using System.Linq;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography.Coordinates;
using MapOperator.Runtime.MapEditor.Overriders;

namespace MapOperator.Runtime.MapEditor
{
    public partial class EditedMapData
    {
        private readonly OsmObjectOverriderLazyFactory _overriders = new OsmObjectOverriderLazyFactory();

        /// <summary>
        /// Applies the overlays of the map's tiles to its loaded data: an edited object (found by OSM id, or by id when it
        /// has none, as saved lamps and vehicles) gets the overlay's data through its overrider, and the other new objects
        /// are added to the data tile they lie in with ids from the map's IdAssigner.
        /// </summary>
        public MapData ApplyTo(MapData mapData)
        {
            LoadData(mapData.TileGrid);
            var editor = new MapDataEditor(mapData);
            var applied = new HashSet<OsmObject>(ReferenceEqualityComparer.Instance);

            foreach (var tile in mapData.DataTiles)
                foreach (OsmObject osmObject in Objects(tile.Value))
                    if (TryGetEditedData(tile.Key, osmObject.OsmId, osmObject.ID, out var data) && data.GetType() == osmObject.GetType()
                        && _overriders.TryGet(osmObject.GetType(), out var overrider))
                    {
                        overrider.Override(osmObject, data);
                        applied.Add(data);
                    }

            int zoom = mapData.TileGrid.StartingTile.Zoom;
            foreach (OsmObject newObject in GetAllNewObjects().Where(o => !applied.Contains(o)).ToList())
            {
                if (!TryGetPosition(newObject, out GeoMetersCoordinates position))
                    continue;

                // The overlay's id belongs to the run that wrote it, so the editor gives the object one of this map.
                newObject.ID = 0;
                editor.Add(position.GetTile(zoom), newObject);
            }

            return editor.GetMapData();
        }

        private static IEnumerable<OsmObject> Objects(DataTile tile)
        {
            return new IEnumerable<OsmObject>[] { tile.Buildings, tile.Areas, tile.Ways, tile.Roads, tile.Points }
                .Where(group => group != null).SelectMany(group => group).Where(o => o != null);
        }

        private static bool TryGetPosition(OsmObject osmObject, out GeoMetersCoordinates position)
        {
            position = default;
            switch (osmObject)
            {
                case OsmPoint point:
                    position = point.Point;
                    return true;
                case OsmWay way when way.Geometry?.FirstOrDefault()?.Polygon?.Points?.Length > 0:
                    position = way.Geometry[0].Polygon.Points[0];
                    return true;
                default:
                    return false;
            }
        }
    }
}
