// Namespaces that the elevation files import but use nothing from; each holds only a marker so the using directives resolve.
// Note: Generators.Terrain hides UnityEngine.Terrain inside MapOperator.Runtime.Generators.*, so write UnityEngine.Terrain there.
namespace MapOperator.Runtime.CityAttributes.Transport
{
    internal static class NamespaceMarker
    {
    }
}

namespace MapOperator.Runtime.Generators.Terrain.HeightMap
{
    internal static class NamespaceMarker
    {
    }
}

namespace MapOperator.Runtime.Generators.Terrain.TerrainMap
{
    internal static class NamespaceMarker
    {
    }
}

namespace MapOperator.Runtime.Geography.CoordinateSystems
{
    internal static class NamespaceMarker
    {
    }
}

namespace MapOperator.Runtime.Osm
{
    internal static class NamespaceMarker
    {
    }
}

namespace MapOperator.Runtime.Utils.Json
{
    internal static class NamespaceMarker
    {
    }
}

namespace MapOperator.Runtime.Geometry.Algorithms
{
    internal static class NamespaceMarker
    {
    }
}
