// Stand-in for UnityEngine.Terrain, TerrainData and TerrainLayer: a real heightmap (float[,] in 0..1) with the engine's size/resolution rules.
using System;

namespace UnityEngine
{
    public sealed class TerrainLayer : Object
    {
        public Vector2 tileSize { get; set; } = new Vector2(15f, 15f);
    }

    /// <summary>
    /// As in the engine, the size is kept as a scale per heightmap sample: setting heightmapResolution
    /// keeps that scale (so set the resolution before the size) and resets the heights to 0.
    /// </summary>
    public sealed class TerrainData : Object
    {
        private int _resolution = 33;
        private Vector3 _scale = new Vector3(1f, 600f, 1f);
        private float[,] _heights = new float[33, 33];

        /// <summary>Rounded to a power of two plus one in 33..4097.</summary>
        public int heightmapResolution
        {
            get => _resolution;
            set
            {
                int r = Mathf.Clamp(value, 33, 4097) - 1;
                int pow = 32;
                while (pow * 2 <= r) pow *= 2;
                _resolution = (r - pow < pow * 2 - r ? pow : Math.Min(pow * 2, 4096)) + 1;
                _heights = new float[_resolution, _resolution];
            }
        }

        public Vector3 size
        {
            get => new Vector3(_scale.x * (_resolution - 1), _scale.y, _scale.z * (_resolution - 1));
            set => _scale = new Vector3(value.x / (_resolution - 1), value.y, value.z / (_resolution - 1));
        }

        /// <summary>Heights indexed [y, x], 0..1 of size.y.</summary>
        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            if (xBase < 0 || yBase < 0 || width < 0 || height < 0 || xBase + width > _resolution || yBase + height > _resolution)
                throw new ArgumentException("Trying to access out-of-bounds terrain height information.");
            var result = new float[height, width];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    result[y, x] = _heights[yBase + y, xBase + x];
            return result;
        }

        public void SetHeights(int xBase, int yBase, float[,] heights)
        {
            int height = heights.GetLength(0), width = heights.GetLength(1);
            if (xBase < 0 || yBase < 0 || xBase + width > _resolution || yBase + height > _resolution)
                throw new ArgumentException("X or Y base out of bounds. Setting up to " + (xBase + width) + "x" + (yBase + height) +
                                            " while map size is " + _resolution + "x" + _resolution);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    _heights[yBase + y, xBase + x] = Mathf.Clamp01(heights[y, x]);
        }

        public float GetHeight(int x, int y) => _heights[Mathf.Clamp(y, 0, _resolution - 1), Mathf.Clamp(x, 0, _resolution - 1)] * _scale.y;
    }

    public sealed class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
        public Material materialTemplate { get; set; }
    }
}
