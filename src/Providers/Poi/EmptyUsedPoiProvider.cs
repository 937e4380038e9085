/*
 * POI lookup that finds no group for any tag and always returns null.
 */
using MapOperator.Runtime.Data;

namespace MapOperator.Runtime.Providers.Poi
{
    public class EmptyUsedPoiProvider : IUsedPoiProvider
    {
        public PoiGroup Get(OsmTag osmTag)
        {
            return null;
        }
    }
}
