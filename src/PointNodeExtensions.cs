/*
 * Treats a pathfinding node with more than two connections as an intersection.
 */
using Pathfinding;

public static class PointNodeExtensions
{
    public static bool IsAnIntersection(this PointNode node)
    {
        return node.connections?.Length > 2;
    }
}
