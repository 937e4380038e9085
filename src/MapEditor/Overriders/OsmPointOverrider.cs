/*
 * Merges a point's edit data into a point: the position is always replaced, and each edited tag is
 * added or overwritten, while tags missing from the edit data are kept.
 */
using JetBrains.Annotations;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Utils.Extensions;

namespace MapOperator.Runtime.MapEditor.Overriders
{
    [UsedImplicitly]
    public class OsmPointOverrider : IOsmObjectOverrider
    {
        public void Override(OsmObject osmObject, OsmObject data)
        {
            // Both arguments are cast with as, so each must be an OsmPoint.
            Override(osmObject as OsmPoint, data as OsmPoint);
        }

        public void Override(OsmPoint osm, OsmPoint data)
        {
            osm.Point = data.Point;
            
            if (osm.Tags == null)
                osm.Tags = new System.Collections.Generic.Dictionary<string, string>();
            
            foreach (var tag in data.Tags)
                osm.Tags.AddOrReplace(tag.Key, tag.Value);
        }
    }
}
