/*
 * Holds one point of interest with its OSM ids, tags and world position, plus a 2D box built from
 * that position for spatial indexing. Equality and hashing both use Id.
 */
using System.Collections.Generic;
using MapOperator.Runtime.Data.ConvertedData.Interfaces;
using MapOperator.Runtime.Utils;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;

namespace MapOperator.Runtime.Data.ConvertedData
{
    public partial class PoiData : IOsmData, System.IEquatable<PoiData>, RBush.ISpatialData
    {
        private readonly Rect _aabb;
        public Vector3 WorldPosition { get; }

        public long Id { get; }
        public long OsmId { get; }
        public Dictionary<string, string> Tags { get; }

        public PoiData(long osmId, long id, Vector3 worldPosition, Dictionary<string, string> tags)
        {
            Tags = tags;
            OsmId = osmId;
            Id = id;
            WorldPosition = worldPosition;
            // The box uses the position's x and z and ignores y. It is built by the FromPosition
            // extension with 1.
            _aabb = new Vector2(WorldPosition.x, WorldPosition.z).FromPosition(1);
        }
        
        public bool Equals(PoiData other)
        {
            return Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            
            return obj is PoiData data && Equals(data);
        }
        
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
