using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Providers;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Terrains
{
    /// <summary>
    /// A grid over the map bound that tells what covers the ground at a point: water and forest
    /// from the land data (inside the land's outline, holes cut out), road from the road data
    /// (within the road's thickness of its centre line; tunnels excepted). A cell carries a flag
    /// when any part of it may be covered, so a point of a cell without the flag is surely not
    /// covered. A cell can carry several flags. Cells are one world unit wide, or wider on large
    /// maps so the grid stays within MaxCellsPerSide on each side.
    /// </summary>
    public class LandTypeGridGenerator : Generator
    {
        public const int MaxCellsPerSide = 2048;

        [GeneratorInject(false)] private LandsDataGenerator _landsDataGenerator;
        [GeneratorInject(true)] private RoadsDataGenerator _roadsDataGenerator;

        private readonly Rect _bound;
        private readonly float _cellSize;
        private readonly float _halfDiagonal;
        private readonly int _width;
        private readonly int _height;
        private LandType[,] _grid;

        public LandTypeGridGenerator(IMapBoundProvider mapBoundProvider)
        {
            _bound = mapBoundProvider.GetBound();
            _cellSize = Mathf.Max(1f, Mathf.Max(_bound.width, _bound.height) / MaxCellsPerSide);
            _width = Mathf.Max(1, Mathf.CeilToInt(_bound.width / _cellSize));
            _height = Mathf.Max(1, Mathf.CeilToInt(_bound.height / _cellSize));
            _halfDiagonal = _cellSize * 0.5f * Mathf.Sqrt(2);
        }

        /// <summary>
        /// The flags of the cell under the point (its y is ignored); None outside the map bound or
        /// before generation.
        /// </summary>
        public LandType GetLandType(Vector3 worldPosition)
        {
            if (_grid == null)
            {
                return LandType.None;
            }

            int x = Mathf.FloorToInt((worldPosition.x - _bound.xMin) / _cellSize);
            int y = Mathf.FloorToInt((worldPosition.z - _bound.yMin) / _cellSize);
            if (x < 0 || y < 0 || x >= _width || y >= _height)
            {
                return LandType.None;
            }

            return _grid[x, y];
        }

        protected override Task GenerateAsync(CancellationToken token)
        {
            var grid = new LandType[_width, _height];
            List<LandData> lands = _landsDataGenerator.GetLands();
            for (int i = 0; i < lands.Count; i++)
            {
                LandType type = GetFlag(lands[i]);
                if (type != LandType.None)
                {
                    FillPolygon(grid, lands[i].UnitySpacePosition.FoundationPolygon, type);
                }

                Progress = 0.5f * (i + 1) / lands.Count;
                token.ThrowIfCancellationRequested();
            }

            if (_roadsDataGenerator != null)
            {
                foreach (RoadData road in _roadsDataGenerator.GetResult())
                {
                    if (road.IsTunnel)
                    {
                        continue;
                    }

                    for (int i = 1; i < road.Positions.Count; i++)
                    {
                        var segment = new Segment2(road.Positions[i - 1].ToVector2XZ(), road.Positions[i].ToVector2XZ());
                        FillSegment(grid, segment, road.GetRoadThickness(), LandType.Road);
                    }

                    token.ThrowIfCancellationRequested();
                }
            }

            _grid = grid;
            return Task.CompletedTask;
        }

        private static LandType GetFlag(LandData land)
        {
            if (land.IsWater)
            {
                return LandType.Water;
            }

            if (land.Type == LandType.Forest || land.Tags.ContainsOsmTag("natural", "wood"))
            {
                return LandType.Forest;
            }

            return LandType.None;
        }

        /// <summary>
        /// Even-odd scanline fill over every ring of the polygon (outline and holes) at cell
        /// centres, plus every cell the rings' edges pass through.
        /// </summary>
        private void FillPolygon(LandType[,] grid, Polygon polygon, LandType type)
        {
            var rings = new List<List<Vector2>> { polygon.Nodes };
            if (polygon.HaveHoles)
            {
                foreach (Polygon hole in polygon.Holes)
                {
                    rings.Add(hole.Nodes);
                }
            }

            foreach (List<Vector2> ring in rings)
            {
                for (int i = 0; i < ring.Count; i++)
                {
                    FillSegment(grid, new Segment2(ring[i], ring[(i + 1) % ring.Count]), 0, type);
                }
            }

            Rect aabb = polygon.AABB;
            int yStart = Mathf.Max(0, Mathf.FloorToInt((aabb.yMin - _bound.yMin) / _cellSize));
            int yEnd = Mathf.Min(_height - 1, Mathf.CeilToInt((aabb.yMax - _bound.yMin) / _cellSize));
            var crossings = new List<float>();
            for (int y = yStart; y <= yEnd; y++)
            {
                float rowZ = _bound.yMin + (y + 0.5f) * _cellSize;
                crossings.Clear();
                foreach (List<Vector2> ring in rings)
                {
                    for (int i = 0; i < ring.Count; i++)
                    {
                        Vector2 a = ring[i];
                        Vector2 b = ring[(i + 1) % ring.Count];
                        // Half-open test, so a vertex on the row is counted once.
                        if ((a.y <= rowZ) != (b.y <= rowZ))
                        {
                            crossings.Add(a.x + (rowZ - a.y) / (b.y - a.y) * (b.x - a.x));
                        }
                    }
                }

                crossings.Sort();
                for (int i = 0; i + 1 < crossings.Count; i += 2)
                {
                    int xStart = Mathf.Max(0, Mathf.CeilToInt((crossings[i] - _bound.xMin) / _cellSize - 0.5f));
                    int xEnd = Mathf.Min(_width - 1, Mathf.FloorToInt((crossings[i + 1] - _bound.xMin) / _cellSize - 0.5f));
                    for (int x = xStart; x <= xEnd; x++)
                    {
                        grid[x, y] |= type;
                    }
                }
            }
        }

        /// <summary>
        /// Flags every cell that comes within radius of the segment.
        /// </summary>
        private void FillSegment(LandType[,] grid, Segment2 segment, float radius, LandType type)
        {
            // A cell comes within radius when its centre is within radius plus half its diagonal.
            radius += _halfDiagonal;
            Rect aabb = segment.AABB;
            int xStart = Mathf.Max(0, Mathf.FloorToInt((aabb.xMin - radius - _bound.xMin) / _cellSize));
            int xEnd = Mathf.Min(_width - 1, Mathf.CeilToInt((aabb.xMax + radius - _bound.xMin) / _cellSize));
            int yStart = Mathf.Max(0, Mathf.FloorToInt((aabb.yMin - radius - _bound.yMin) / _cellSize));
            int yEnd = Mathf.Min(_height - 1, Mathf.CeilToInt((aabb.yMax + radius - _bound.yMin) / _cellSize));
            for (int x = xStart; x <= xEnd; x++)
            {
                for (int y = yStart; y <= yEnd; y++)
                {
                    var centre = new Vector2(_bound.xMin + (x + 0.5f) * _cellSize, _bound.yMin + (y + 0.5f) * _cellSize);
                    if (Distance.PointSegment(centre, segment) <= radius)
                    {
                        grid[x, y] |= type;
                    }
                }
            }
        }
    }
}
