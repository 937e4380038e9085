namespace MapOperator.Runtime.Utils.Geometry
{
    /// <summary>
    /// Where a point lies relative to a polygon; the values are GeometryUtility.IsPointInPolygon's
    /// codes (0 outside, 1 inside, -1 on the boundary).
    /// </summary>
    public enum PointContainsInfo
    {
        OnEdge = -1,
        Outside = 0,
        Inside = 1
    }
}
