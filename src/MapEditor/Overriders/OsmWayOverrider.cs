/*
 * Merges a way's edit data into a way, and is also used for buildings, roads and areas. Geometry
 * changes only when the edit supplies one, and edited tags are added or overwritten while other
 * existing tags stay.
 */
using JetBrains.Annotations;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Utils.Extensions;

namespace MapOperator.Runtime.MapEditor.Overriders
{
    [UsedImplicitly]
    public class OsmWayOverrider : IOsmObjectOverrider
    {
        public void Override(OsmObject osmObject, OsmObject data)
        {
            Override(osmObject as OsmWay, data as OsmWay);
        }

        public void Override(OsmWay osmObject, OsmWay data)
        {
            if (data.Geometry != null)
                osmObject.Geometry = data.Geometry;
            
            foreach (var tag in data.Tags)
                osmObject.Tags.AddOrReplace(tag.Key, tag.Value);
        }
    }
}
