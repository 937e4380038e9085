// Stand-in for the Stitchscape terrain-stitching plugin: only its namespace so far (WaterMeshGenerator imports it); Stitch comes with the elevation generators.
namespace Stitchscape
{
}
