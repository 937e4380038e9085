/*
 * Value attribute preset to the Nodes filter and a fixed list of OSM keys. It takes no arguments,
 * so every use carries the same filter and keys.
 */
namespace MapOperator.Runtime.Utils.Attributes.OsmTagInfo
{
    public class OsmAmenityValueAttribute : OsmValueAttribute
    {
        public OsmAmenityValueAttribute() : base(TagFilter.Nodes,
            "amenity",
            "natural",
            "entrance",
            "man_made",
            "office",
            "power",
            "public_transport",
            "railway",
            "shop",
            "tourism",
            "craft",
            "historic",
            "emergency",
            "aeroway",
            "highway")
        {
        }
    }
}
