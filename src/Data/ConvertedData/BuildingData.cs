/*
 * Holds one converted building: ids and tags from an OsmData, placement and heights from a
 * GeometryData, a roof config and optional sub-buildings. On construction it checks each tag
 * against an IUsedPoiProvider and keeps a PoiData for every tag the provider recognises. Equality
 * and the == operators compare Id. Overlaps and ContainsPoint test the foundation polygon first
 * and then recurse into SubBuildings, so a whole building tree answers as one.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using MapOperator.Runtime.Data.ConvertedData.Interfaces;
using MapOperator.Runtime.MeshConstructors.Buildings.Roofs;
using MapOperator.Runtime.Providers.Poi;
using MapOperator.Runtime.Utils;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Data.ConvertedData
{
    // ReSharper disable once ClassNeverInstantiated.Global
    // ReSharper disable once InconsistentNaming
    public class BuildingData : IOsmData, IEquatable<BuildingData>
    {
        /// <summary>
        /// Filled by AddPoiData during construction.
        /// </summary>
        public readonly List<PoiData> PoiData = new List<PoiData>();

        public readonly bool IsBuildingPart;
        public readonly RoofConfig RoofConfig;
        [CanBeNull] public readonly BuildingData[] SubBuildings;
        public readonly UnitySpacePosition UnitySpacePosition;
        public readonly float Height;
        public readonly float MinHeight;
        public readonly Meter Surface;
        /// <summary>
        /// The only field that is not readonly, so it can be set after construction.
        /// </summary>
        public Color Color;

        /// <summary>
        /// Exact float comparison: only a MinHeight of exactly 0 counts, so a part starting at 0.01
        /// is treated as raised.
        /// </summary>
        public bool IsOnGround => MinHeight == 0;

        public long Id { get; }
        public long OsmId { get; }
        public Dictionary<string, string> Tags { get; }
        
        public BuildingData(OsmData osmData, GeometryData geometryData, RoofConfig roofConfig, BuildingData[] subBuildings, bool isBuildingPart, IUsedPoiProvider usedPoiProvider)
        {
            Tags = osmData.Tags;
            OsmId = osmData.OsmId;
            RoofConfig = roofConfig;
            SubBuildings = subBuildings;
            IsBuildingPart = isBuildingPart;
            Id = osmData.Id;
            
            UnitySpacePosition = geometryData.UnitySpacePosition;
            Height = geometryData.Height;
            MinHeight = geometryData.MinHeight;
            Surface = geometryData.Surface;

            // Runs last because it reads Tags, OsmId, Id and UnitySpacePosition, which must
            // already be assigned.
            AddPoiData(usedPoiProvider);
        }

        private void AddPoiData(IUsedPoiProvider usedPoiProvider)
        {
            // Each recognised tag becomes its own PoiData carrying only that tag. For example,
            // tags {building=yes, shop=bakery}, where the provider knows only shop=bakery, yield
            // one PoiData at the building's GameObjectPosition with tags {shop=bakery}.
            foreach (var tag in Tags)
            {
                var osmTag = new OsmTag(tag.Key, tag.Value);
                if (usedPoiProvider.Get(osmTag) == null)
                {
                    continue;
                }

                PoiData.Add(new PoiData(OsmId, Id, UnitySpacePosition.GameObjectPosition,
                    new Dictionary<string, string>
                    {
                        {osmTag.Key, osmTag.Value}
                    }));
            }
        }

        public bool Equals(BuildingData other)
        {
            return !ReferenceEquals(other, null) && Id == other.Id;
        }
        
        /// <summary>
        /// Null-aware: two nulls are equal, one null is not.
        /// </summary>
        public static bool operator ==(BuildingData data, BuildingData other)
        {
            return ReferenceEquals(data, other) || !ReferenceEquals(data, null) && data.Equals(other);
        }
        
        public static bool operator !=(BuildingData data, BuildingData other)
        {
            return !(data == other);
        }

        public override bool Equals(object obj)
        {
            // Uses a type pattern, so an instance of a derived type with the same Id also compares
            // equal.
            if (obj is BuildingData data)
            {
                return Equals(data);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return OsmId.GetHashCode();
        }
        
        public bool Overlaps(Rect rect)
        {
            // A raised building never overlaps, and its sub-buildings are not checked either. For
            // a grounded building the foundation is tested first, and each sub-building then
            // applies the same rule to itself.
            if (!IsOnGround)
            {
                return false;
            }
            
            if (UnitySpacePosition.FoundationPolygon.Contains(rect))
            {
                return true;
            }

            if (SubBuildings == null)
            {
                return false;
            }
            
            foreach (var subBuilding in SubBuildings)
            {
                if (subBuilding.Overlaps(rect))
                {
                    return true;
                }
            }
            
            return false;
        }
        
        public bool ContainsPoint(Vector2 point)
        {
            // Any non-zero result from ContainsPointInfo counts as inside. Unlike Overlaps there
            // is no IsOnGround check, so raised parts also match.
            if (UnitySpacePosition.FoundationPolygon.ContainsPointInfo(point, true) != 0)
            {
                return true;
            }
            
            if (SubBuildings == null)
            {
                return false;
            }
            
            foreach (var subBuilding in SubBuildings)
            {
                if (subBuilding.ContainsPoint(point))
                {
                    return true;
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Parameter object for the constructor, carrying the OSM identity and tags that are copied
        /// into the BuildingData.
        /// </summary>
        public class OsmData
        {
            public readonly long OsmId;
            public readonly long Id;
            public readonly Dictionary<string, string> Tags;

            private OsmData()
            {
            }

            public OsmData(long osmId, long id, Dictionary<string, string> tags)
            {
                OsmId = osmId;
                Id = id;
                Tags = tags;
            }
        }

        /// <summary>
        /// Parameter object carrying the placement and height values that the constructor copies.
        /// </summary>
        public class GeometryData
        {
            public readonly UnitySpacePosition UnitySpacePosition;

            public readonly float Height;

            public readonly float MinHeight;
            public readonly Meter Surface;

            private GeometryData()
            {
            }

            public GeometryData(UnitySpacePosition unitySpacePosition, float height, float minHeight, Meter surface)
            {
                UnitySpacePosition = unitySpacePosition;
                Height = height;
                MinHeight = minHeight;
                Surface = surface;
            }
        }
    }
}
