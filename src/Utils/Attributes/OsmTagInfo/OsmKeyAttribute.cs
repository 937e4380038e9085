/*
 * Marks OSM tag key fields and supplies only fixed warning text.
 */
namespace MapOperator.Runtime.Utils.Attributes.OsmTagInfo
{
    public class OsmKeyAttribute : OsmFieldAttribute
    {
        public override string GetWarning()
            => "Tag key might be not supported";
    }
}
