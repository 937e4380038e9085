/*
 * Value attribute preset to the Ways filter and a fixed list of OSM keys. Every use carries the
 * same filter and keys.
 */
namespace MapOperator.Runtime.Utils.Attributes.OsmTagInfo
{
    public class OsmLandusageValueAttribute : OsmValueAttribute
    {
        public OsmLandusageValueAttribute() : base(TagFilter.Ways,
            "amenity",
            "leisure",
            "tourism",
            "natural",
            "man_made",
            "aeroway",
            "place",
            "military",
            "landuse",
            "highway",
            "historic")
        {
           
        }
    }
}
