/*
 * Holds one data tile's buildings, areas, ways, roads and points as ID-keyed dictionaries, so
 * objects can be added, removed and looked up by ID. GetDataTile then writes the dictionaries back
 * into the same tile object. The dictionary for an object is chosen by its runtime type, and Add
 * first gives objects with no OSM id an ID from the shared assigner.
 */
using System.Collections.Generic;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.Dto;

namespace MapOperator.Runtime.MapEditor
{
    public class DataTileEditor
    {
        private readonly DataTile _dataTile;
        private readonly IdAssigner _idAssigner;
        private readonly Dictionary<long, OsmBuilding> _buildings;
        private readonly Dictionary<long, OsmArea> _areas;
        private readonly Dictionary<long, OsmWay> _ways;
        private readonly Dictionary<long, OsmRoad> _roads;
        private readonly Dictionary<long, OsmPoint> _points;

        public DataTileEditor(DataTile dataTile, IdAssigner idAssigner)
        {
            _dataTile = dataTile;
            _idAssigner = idAssigner;
            // Each collection is copied into a dictionary once here; edits reach the tile only
            // when GetDataTile runs.
            _buildings = _dataTile.Buildings.ConvertToDictionary();
            _areas = _dataTile.Areas.ConvertToDictionary();
            _ways = _dataTile.Ways.ConvertToDictionary();
            _roads = _dataTile.Roads.ConvertToDictionary();
            _points = _dataTile.Points.ConvertToDictionary();
        }
        
        public void Add<T>(T osmObject) where T : OsmObject
        {
            // Objects with a non-zero OsmId keep the ID they already carry.
            if (osmObject.OsmId == 0)
                osmObject.ID = _idAssigner.GetId(osmObject);

            // Cases match top to bottom, so a building, area or road that is also an OsmWay
            // reaches its own dictionary only because its case comes before OsmWay. Dictionary.Add
            // throws on an ID already present; MapDataEditor.Add removes the object from every
            // tile first.
            switch (osmObject)
            {
                case OsmBuilding building:
                    _buildings.Add(building.ID, building);
                    break;
                case OsmArea area:
                    _areas.Add(area.ID, area);
                    break;
                case OsmRoad road:
                    _roads.Add(road.ID, road);
                    break;
                case OsmWay way:
                    _ways.Add(way.ID, way);
                    break;
                case OsmPoint point:
                    _points.Add(point.ID, point);
                    break;
            }
        }
        
        public void Remove<T>(T osmObject) where T : OsmObject
        {
            // Removal picks the dictionary by type and then deletes by ID; an absent ID or an
            // unmatched type changes nothing.
            switch (osmObject)
            {
                case OsmBuilding building:
                    _buildings.Remove(osmObject.ID);
                    break;
                case OsmArea area:
                    _areas.Remove(osmObject.ID);
                    break;
                case OsmRoad road:
                    _roads.Remove(osmObject.ID);
                    break;
                case OsmWay way:
                    _ways.Remove(osmObject.ID);
                    break;
                case OsmPoint point:
                    _points.Remove(osmObject.ID);
                    break;
            }
        }
        
        public bool TryGet<T>(long id, out T osmObject) where T : OsmObject
        {
            // Dictionaries are checked in the order buildings, areas, ways, roads, points. An ID
            // found with an object that is not a T does not stop the search, and TryGet<OsmObject>
            // returns the first hit in that order.
            osmObject = null;
            
            if (_buildings.TryGetValue(id, out var b) && b is T osmBuilding)
            {
                osmObject = osmBuilding;
                return true;
            }
            
            if (_areas.TryGetValue(id, out var a) && a is T osmArea)
            {
                osmObject = osmArea;
                return true;
            }
            
            if (_ways.TryGetValue(id, out var w) && w is T osmWay)
            {
                osmObject = osmWay;
                return true;
            }
            
            if (_roads.TryGetValue(id, out var r) && r is T osmRoad)
            {
                osmObject = osmRoad;
                return true;
            }
            
            if (_points.TryGetValue(id, out var p) && p is T osmPoint)
            {
                osmObject = osmPoint;
                return true;
            }

            return false;
        }
        
        public DataTile GetDataTile()
        {
            // Overwrites the tile's arrays with the edited contents and returns the same tile
            // instance, now changed.
            _dataTile.Buildings = _buildings.ConvertToArray();
            _dataTile.Areas = _areas.ConvertToArray();
            _dataTile.Ways = _ways.ConvertToArray();
            _dataTile.Roads = _roads.ConvertToArray();
            _dataTile.Points = _points.ConvertToArray();
            
            return _dataTile;
        }
    }
}
