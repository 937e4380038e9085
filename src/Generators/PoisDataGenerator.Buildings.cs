using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;
using PoiData = MapOperator.Runtime.Data.ConvertedData.PoiData;

namespace MapOperator.Runtime.Generators
{
    public partial class PoisDataGenerator
    {
        /// <summary>
        /// Attaches to the building the points of interest that lie on its footprint (its outer rings
        /// or its parts, holes excluded), then snaps the imported points near it. Called once per
        /// building, after this generator has run.
        /// </summary>
        public void AddPoiToBuilding(Building building)
        {
            Rect bounds = building.AABB;
            foreach (PoiData poi in _poiSearch.Search(ref bounds))
            {
                // Imported points are snapped by AddImportedPoiToBuilding, with its own range.
                if (poi.OsmId == -1L || building.PointsOfInterest.Contains(poi))
                {
                    continue;
                }

                Vector2 position = poi.WorldPosition.ToVector2XZ();
                bool inside = building.Data.ContainsPoint(position);
                for (int i = 0; !inside && i < building.BuildingsParts.Count; i++)
                {
                    inside = building.BuildingsParts[i].Data.ContainsPoint(position);
                }

                if (inside)
                {
                    building.PointsOfInterest.Add(poi);
                }
            }

            AddImportedPoiToBuilding(building);
        }
    }
}
