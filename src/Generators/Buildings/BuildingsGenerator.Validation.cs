using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Geometry;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Buildings
{
    /// <summary>
    /// The checks of the buildings generator: which OSM buildings become buildings, which building:part
    /// pieces join the building they lie on, and which buildings overlap others too much to keep.
    /// </summary>
    public partial class BuildingsGenerator
    {
        /// <summary>
        /// Share of the smaller footprint that another building may cover before the two count as
        /// overlapping: walls shared by neighbours and small mapping errors stay below it.
        /// </summary>
        private const float MaxOverlapShare = 0.25f;

        /// <summary>
        /// An OSM building is kept when it is not marked deleted, its outline converts to a polygon
        /// with an area, and its footprint's anchor lies inside the map. Counts toward the first half
        /// of the progress.
        /// </summary>
        private bool IsValid(OsmBuilding osmBuilding, out BuildingData buildingData)
        {
            buildingData = null;
            _buildingsCount++;
            if (DataTileBuildings is ICollection<OsmBuilding> all && all.Count > 0)
            {
                Progress = Mathf.Min(_buildingsCount / all.Count, 1f) * 0.5f;
            }

            if (osmBuilding?.Geometry == null || osmBuilding.Geometry.Length == 0 ||
                osmBuilding.Geometry[0]?.Polygon?.Points == null || IsDeleted(osmBuilding))
            {
                return false;
            }

            try
            {
                buildingData = _osmObjectsConverter.Convert(osmBuilding);
            }
            catch (Exception exception)
            {
                Debug.LogWarning($"Building with Osm ID {osmBuilding.OsmId} is skipped, it can't be converted: {exception.Message}");
                buildingData = null;
                return false;
            }

            Polygon foundation = buildingData.UnitySpacePosition.FoundationPolygon;
            if (foundation.Nodes == null || foundation.Nodes.Count < 3 || foundation.Surface <= 0f ||
                float.IsNaN(foundation.Surface) || buildingData.Height <= 0f || float.IsNaN(buildingData.Height))
            {
                buildingData = null;
                return false;
            }

            Vector3 anchor = buildingData.UnitySpacePosition.GameObjectPosition;
            if (!_mapBound.Contains(new Vector2(anchor.x, anchor.z)))
            {
                buildingData = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// A building overlaps when another building still in the tree covers more than
        /// MaxOverlapShare of the smaller of the two footprints (holes excluded). Buildings raised off
        /// the ground are never counted against ones on it.
        /// </summary>
        private bool IsOverlappingOtherBuildings(Building building, CancellationToken token)
        {
            Polygon foundation = building.Data.UnitySpacePosition.FoundationPolygon;
            foreach (Building other in _tree.Search(building.AABB))
            {
                token.ThrowIfCancellationRequested();
                if (other == building || other.Data.IsOnGround != building.Data.IsOnGround)
                {
                    continue;
                }

                Polygon otherFoundation = other.Data.UnitySpacePosition.FoundationPolygon;
                float smaller = Mathf.Min(foundation.SurfaceWithoutHoles, otherFoundation.SurfaceWithoutHoles);
                if (smaller <= 0f)
                {
                    continue;
                }

                if (otherFoundation.IntersectionSize(foundation) > smaller * MaxOverlapShare)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A building:part joins the building it overlaps most (a part may find another part first;
        /// the group then takes its full building as outline). Full buildings are outlines themselves
        /// and stay as they are.
        /// </summary>
        private Task MergeWithOutline(Building building, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            if (!building.Data.IsBuildingPart)
            {
                return Task.CompletedTask;
            }

            Building parent = GetBestParent(_tree.Search(building.AABB), building, token);
            if (parent != null)
            {
                _buildingsMerger.Add(parent, building);
            }

            return Task.CompletedTask;
        }
    }
}
