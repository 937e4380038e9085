/*
 * Holds one converted land area with its OSM ids, tags, area and Unity-space polygon, and
 * classifies it as water, forest or neither when it is built. GetMeshDraft tessellates the polygon
 * and its holes into a triangle mesh draft on the first request and returns the same cached draft
 * afterwards. Equality compares Id, and only objects of the exact same runtime type can be equal.
 */
using System.Collections.Generic;
using MapOperator.Packages.LibTessDotNet;
using MapOperator.Runtime.Data.ConvertedData.Interfaces;
using MapOperator.Runtime.Generators.Terrains;
using MapOperator.Runtime.Utils;
using MapOperator.Runtime.Utils.Collections;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.LibTessDotNet;
using MapOperator.Runtime.Utils.Metrics;
using MapOperator.Runtime.Utils.Mesh;
using UnityEngine;

namespace MapOperator.Runtime.Data.ConvertedData
{
    public partial class LandData : IOsmData, System.IEquatable<LandData>, IBoundingBoxUser, RBush.ISpatialData
    {
        private MeshDraft _meshDraft;
        public readonly bool IsWater;
        public readonly LandType Type;
        public readonly Meter Area;
        public readonly UnitySpacePosition UnitySpacePosition;

        public LandData(long osmId, long id, Dictionary<string, string> tags, Meter area,
            UnitySpacePosition unitySpacePosition)
        {
            Tags = tags;
            OsmId = osmId;
            Id = id;
            Area = area;
            UnitySpacePosition = unitySpacePosition;
            // Type is derived after Tags is assigned because GetLandType reads Tags. IsWater then
            // depends on Type.
            Type = GetLandType();
            IsWater = Type == LandType.Water;
            _meshDraft = null;
        }

        private LandType GetLandType()
        {
            // Water tags are checked before the forest tag, so an area tagged both as water and
            // landuse=forest is classed as Water.
            foreach (var waterTag in OsmTag.WaterTags)
            {
                if (Tags.ContainsOsmTag(waterTag))
                {
                    return LandType.Water;
                }
            }

            if (Tags.ContainsOsmTag("landuse", "forest"))
            {
                return LandType.Forest;
            }

            return LandType.None;
        }

        public long OsmId { get; }
        public long Id { get; }
        public Dictionary<string, string> Tags { get; }


        public MeshDraft GetMeshDraft()
        {
            // Later calls return the cached draft, so changes to the polygon after the first call
            // are not reflected.
            if (_meshDraft != null)
            {
                return _meshDraft;
            }

            var polygon = UnitySpacePosition.FoundationPolygon;;
            Tessellator tessellator = new Tessellator();
            tessellator.AddContour(polygon.Nodes, ContourOrientation.Original);
            if (polygon.HaveHoles)
            {
                foreach (var polygonHole in polygon.Holes)
                {
                    tessellator.AddContour(polygonHole.Nodes, ContourOrientation.Original);
                }
            }
            
            // The outer contour and the holes are added unchanged and resolved by even-odd
            // winding, so regions inside a hole fall outside the fill. Output is polygons of 3
            // vertices, that is triangles, with Vector3.back given as the normal.
            tessellator.Tessellate(WindingRule.EvenOdd, ElementType.Polygons, 3, null, Vector3.back);

            _meshDraft = tessellator.ToMeshDraftXZ();

            _meshDraft.CreateUvWithWorldPosition(0);
            
            return _meshDraft;
        }

        public static bool operator ==(LandData a, LandData b)
        {
            // Two nulls are equal; a null left operand is unequal to anything else.
            return ReferenceEquals(a, b) || !ReferenceEquals(a, null) && a.Equals(b);
        }

        public static bool operator !=(LandData a, LandData b)
        {
            return !(a == b);
        }

        public bool Equals(LandData other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact runtime type check, so a derived instance never equals a base instance with
            // the same Id.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((LandData)obj);
        }

        public override int GetHashCode()
        {
            return OsmId.GetHashCode();
        }
    }
}
