/*
 * Immutable value holding one barrier's OSM ids, tags, Unity-space position and height, exposing
 * IOsmData through read-only properties over private fields.
 */
using MapOperator.Runtime.Data.ConvertedData.Interfaces;

namespace MapOperator.Runtime.Data.ConvertedData
{
    public readonly struct BarrierData : IOsmData
    {
        public readonly UnitySpacePosition UnitySpacePosition;
        public readonly float Height;
        private readonly long _osmId;
        public long OsmId => _osmId;

        private readonly long _id;
        public long Id => _id;

        private readonly System.Collections.Generic.Dictionary<string, string> _tags;
        public System.Collections.Generic.Dictionary<string, string> Tags => _tags;

        /// <summary>
        /// Height defaults to 0 when omitted. The tags dictionary is stored as given, so later
        /// changes to it by the caller show through Tags.
        /// </summary>
        public BarrierData(long osmId, long id, System.Collections.Generic.Dictionary<string, string> tags,
            UnitySpacePosition unitySpacePosition, float height = 0f)
        {
            UnitySpacePosition = unitySpacePosition;
            Height = height;
            _osmId = osmId;
            _id = id;
            _tags = tags;
        }
    }
}
