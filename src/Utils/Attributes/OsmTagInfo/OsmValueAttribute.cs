/*
 * Field attribute holding an OSM element filter and the keys whose values a field may take. The
 * keys-only constructor defaults the filter to All.
 */
namespace MapOperator.Runtime.Utils.Attributes.OsmTagInfo
{
    public class OsmValueAttribute : OsmFieldAttribute
    {
        public enum TagFilter
        {
            All,
            Nodes,
            Ways,
            Relations
        }

        public readonly TagFilter Filter;

        public readonly string[] Keys;

        /// <summary>
        /// When no keys are given, params supplies an empty array rather than null.
        /// </summary>
        public OsmValueAttribute(params string[] keys)
        {
            Filter = TagFilter.All;
            Keys = keys;
        }        
        
        public OsmValueAttribute(TagFilter filter, params string[] keys)
        {
            Filter = filter;
            Keys = keys;
        }
        
        public override string GetWarning()
            => "Tag value might be not supported";
    }
}
