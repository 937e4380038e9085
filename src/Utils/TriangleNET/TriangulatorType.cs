namespace MapOperator.Runtime.Utils.TriangleNET
{
    /// <summary>
    /// Triangle.NET algorithm used to build the Delaunay triangulation.
    /// </summary>
    public enum TriangulatorType
    {
        Incremental,
        Dwyer,
        SweepLine
    }
}
