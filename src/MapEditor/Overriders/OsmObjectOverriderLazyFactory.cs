/*
 * Maps each OSM object type to a creator for its overrider: points get an OsmPointOverrider, while
 * ways, buildings, roads and areas all share OsmWayOverrider. Each creator is registered as a
 * deferred delegate with the LazyFactory base.
 */
using MapOperator.Runtime.Utils.Common.Factories;

namespace MapOperator.Runtime.MapEditor.Overriders
{
    public class OsmObjectOverriderLazyFactory : LazyFactory<IOsmObjectOverrider>
    {
        public OsmObjectOverriderLazyFactory()
        {
            Register(typeof(Data.Dto.OsmPoint), () => new OsmPointOverrider());
            Register(typeof(Data.Dto.OsmWay), () => new OsmWayOverrider());
            Register(typeof(Data.Dto.OsmBuilding), () => new OsmWayOverrider());
            Register(typeof(Data.Dto.OsmRoad), () => new OsmWayOverrider());
            Register(typeof(Data.Dto.OsmArea), () => new OsmWayOverrider());
        }
    }
}
