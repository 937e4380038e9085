// Stand-in for engine namespaces the code only imports (`using UnityEngine.Jobs;`, `using UnityEngine.UIElements;`).
namespace UnityEngine.Jobs
{
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.UIElements
{
    internal static class NamespaceMarker
    {
    }
}
