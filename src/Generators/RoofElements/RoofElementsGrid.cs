/*
 * Holds a rectangular grid of candidate points for roof elements and tracks which points are still
 * free. CreateGridForPolygon sizes the grid from a polygon's bounding box, places one rotated
 * point per cell and occupies some cells at once. Two maps share the same Cell keys: _grid keeps
 * every position and _accessibleGrids keeps only free cells. Occupying a cell therefore hides it
 * from random draws and from row or column queries, while its position stays readable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MapOperator.Runtime.Generators.RoofElements.Grids;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using Unity.Mathematics;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Generators.RoofElements
{
    public class RoofElementsGrid
    {
        // Placemnet in grid
        //     | 0 | 1 | 2 | 3 | 4 | 5
        // ================================
        //   0 |   |   |   |   |   |
        // --------------------------------
        //   1 |   |   |   |   |   |
        // --------------------------------
        //   2 |   |   |   |   |   |
        // --------------------------------
        //   3 |   |   |   |   |   |
        // --------------------------------
        //   4 |   |   |   |   |   |
        // --------------------------------
        //   5 |   |   |   |   |   |
        private Random _random;
        /// <summary>
        /// Holds every cell written by SetPosition. Entries are never removed, only shifted by
        /// MoveBy.
        /// </summary>
        private readonly Dictionary<Cell, Vector3> _grid = new();
        /// <summary>
        /// Holds free cells only. Any cell absent here, including never-set cells and out-of-range
        /// indices, counts as occupied.
        /// </summary>
        private readonly Dictionary<Cell, Vector3> _accessibleGrids = new();

        /// <summary>
        /// Private, so instances come from CreateGridForPolygon. Random is a struct, so the grid
        /// keeps its own copy of the generator state and advances it separately from the caller's
        /// copy.
        /// </summary>
        private RoofElementsGrid(RoofElementDraft elementDraft, Random random, int columnCount, int rowCount)
        {
            ElementDraft = elementDraft;
            _random = random;
            ColumnCount = columnCount;
            RowCount = rowCount;
        }

        public RoofElementDraft ElementDraft { get; }
        public int ColumnCount { get; }
        public int RowCount { get; }

        /// <summary>
        /// Writes to both maps, so a freshly set cell starts out free. CreateGridForPolygon
        /// therefore occupies cells only after setting them.
        /// </summary>
        public void SetPosition(int columnIndex, int rowIndex, Vector3 point)
        {
            var cell = new Cell(columnIndex, rowIndex);
            _grid.AddOrReplace(cell, point);
            _accessibleGrids.AddOrReplace(cell, point);
        }
        
        public void SetPosition(int columnIndex, int rowIndex, Vector2 point)
        {
            SetPosition(columnIndex, rowIndex, point.ToVector3XZ());
        }
        
        /// <summary>
        /// An unknown cell logs a warning and yields Vector3.zero, which cannot be told apart from
        /// a point at the origin.
        /// </summary>
        public Vector3 GetPosition(int columnIndex, int rowIndex)
        {
            var cell = new Cell(columnIndex, rowIndex);
            if (_grid.ContainsKey(cell))
            {
                return _grid[cell];
            }

            Debug.LogWarning("Invalid position in grid");
            return Vector3.zero;
        }
        
        public Vector3 GetPosition(Cell cell)
        {
            if (_grid.ContainsKey(cell))
            {
                return _grid[cell];
            }

            Debug.LogWarning("Invalid position in grid");
            return Vector3.zero;
        }

        public bool IsPositionOccupy(int columnIndex, int rowIndex)
        {
            return !_accessibleGrids.ContainsKey(new Cell(columnIndex, rowIndex));
        }

        public bool HasAccessibleCell()
        {
            return _accessibleGrids.Count > 0;
        }

        /// <summary>
        /// Throws when nothing is free, which is why the strategies check HasAccessibleCell first.
        /// _random is passed by ref so its stored state moves on between draws.
        /// </summary>
        public Cell GetRandomAccessibleCell()
        {
            if (_accessibleGrids.Count <= 0)
            {
                throw new IndexOutOfRangeException("No grid is accessible");
            }

            return _accessibleGrids.GetRandom(ref _random);
        }

        public List<Cell> GetColumn(int index)
        {
            return GetColumn(index, true);
        }

        /// <summary>
        /// Lists one column's cells by ascending row, skipping occupied ones unless
        /// onlyAvailableCells is false, so the result can have gaps: with RowCount 4 and row 1
        /// occupied, column 2 gives (2,0), (2,2), (2,3). An empty _grid gives an empty list.
        /// </summary>
        public List<Cell> GetColumn(int index, bool onlyAvailableCells)
        {
            var column = new List<Cell>();
            if (_grid.Count == 0)
            {
                return column;
            }

            for (var i = 0; i < RowCount; i++)
            {
                if (onlyAvailableCells && IsPositionOccupy(index, i))
                {
                    continue;
                }

                column.Add(new Cell(index, i));
            }

            return column;
        }

        public List<Cell> GetRow(int index)
        {
            return GetRow(index, true);
        }

        /// <summary>
        /// Works like GetColumn but across a row, scanning columns 0 to ColumnCount - 1.
        /// </summary>
        public List<Cell> GetRow(int index, bool onlyAvailableCells)
        {
            var row = new List<Cell>();
            if (_grid.Count == 0)
            {
                return row;
            }

            for (var i = 0; i < ColumnCount; i++)
            {
                if (onlyAvailableCells && IsPositionOccupy(i, index))
                {
                    continue;
                }

                row.Add(new Cell(i, index));
            }

            return row;
        }

        /// <summary>
        /// Weighs only four candidates: the first non-empty free row from the top and from the
        /// bottom, and the first non-empty free column from the left and from the right. The method
        /// groups bind to the one-argument overloads, so only free cells count.
        /// </summary>
        public List<Cell> GetLongestWall()
        {
            var arrangements = new List<List<Cell>>();

            arrangements.Add(GetArrangement(RowCount, GetRow));
            arrangements.Add(GetArrangementReverse(RowCount, GetRow));
            arrangements.Add(GetArrangement(ColumnCount, GetColumn));
            arrangements.Add(GetArrangementReverse(ColumnCount, GetColumn));

            var longestArrangement = arrangements[0];
            // Strict > keeps the earliest candidate on ties: counts 2, 4, 3, 4 pick the bottom
            // row. With nothing free the result is an empty list, never null.
            foreach (var arrangement in arrangements)
            {
                if (arrangement.Count > longestArrangement.Count)
                {
                    longestArrangement = arrangement;
                }
            }

            return longestArrangement;
        }

        /// <summary>
        /// Returns the first non-empty list by ascending index. If there is none, it returns the
        /// last empty list fetched, or a new empty list when length is 0.
        /// </summary>
        private List<Cell> GetArrangement(int length, Func<int, List<Cell>> GetArrangement)
        {
            var arrangement = new List<Cell>();
            for (var i = 0; i < length; i++)
            {
                arrangement = GetArrangement(i);
                if (arrangement.Count > 0)
                {
                    return arrangement;
                }
            }

            return arrangement;
        }

        /// <summary>
        /// Runs the same search from length - 1 down to 0.
        /// </summary>
        private List<Cell> GetArrangementReverse(int length, Func<int, List<Cell>> GetArrangement)
        {
            var arrangement = new List<Cell>();
            for (var i = length - 1; i >= 0; i--)
            {
                arrangement = GetArrangement(i);
                if (arrangement.Count > 0)
                {
                    return arrangement;
                }
            }

            return arrangement;
        }

        /// <summary>
        /// Counts free cells per row, and &gt;= lets later rows win ties, so counts 3, 5, 5 give
        /// Row(2, 5). An empty _grid gives Row(0, 0).
        /// </summary>
        private Row GetLongestRow()
        {
            if (_grid.Count == 0)
            {
                return new Row(0, 0);
            }

            var rowIndex = 0;
            var longestRow = int.MinValue;
            for (var i = 0; i < RowCount; i++)
            {
                var currentRowLength = 0;
                for (var j = 0; j < ColumnCount; j++)
                {
                    if (IsPositionOccupy(j, i) == false)
                    {
                        currentRowLength++;
                    }
                }

                if (currentRowLength >= longestRow)
                {
                    longestRow = currentRowLength;
                    rowIndex = i;
                }
            }

            return new Row(rowIndex, longestRow);
        }

        /// <summary>
        /// Runs the same count over columns, with ties going to the higher index.
        /// </summary>
        private Column GetLongestColumn()
        {
            var longestColumn = int.MinValue;
            var columnIndex = 0;
            if (_grid.Count == 0)
            {
                return new Column(0, 0);
            }

            for (var i = 0; i < ColumnCount; i++)
            {
                var currentColumnLength = 0;
                for (var j = 0; j < RowCount; j++)
                {
                    if (IsPositionOccupy(i, j) == false)
                    {
                        currentColumnLength++;
                    }
                }

                if (currentColumnLength >= longestColumn)
                {
                    longestColumn = currentColumnLength;
                    columnIndex = i;
                }
            }

            return new Column(columnIndex, longestColumn);
        }

        /// <summary>
        /// Removes the cell from _accessibleGrids only, so GetPosition still finds it. Unknown or
        /// already occupied cells are ignored.
        /// </summary>
        public void MarkPositionAsOccupy(int columnIndex, int rowIndex)
        {
            var cell = new Cell(columnIndex, rowIndex);
            if (_accessibleGrids.ContainsKey(cell))
            {
                _accessibleGrids.Remove(new Cell(columnIndex, rowIndex));
            }
        }

        /// <summary>
        /// Shifts in-range positions in _grid only. The copies held in _accessibleGrids keep their
        /// old values.
        /// </summary>
        public void MoveBy(Vector3 vector)
        {
            for (var i = 0; i < ColumnCount; i++)
            {
                for (var j = 0; j < RowCount; j++)
                {
                    var cell = new Cell(i, j);
                    if (_grid.ContainsKey(cell))
                    {
                        _grid[cell] += vector;
                    }
                }
            }
        }

        /// <summary>
        /// Occupies each cell whose _grid point lies inside any element's Bounds. Every in-range
        /// cell must exist in _grid, as CreateGridForPolygon ensures, or the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public void MarkPositionAsOccupyCloseTo(ICollection<RoofElement> elements)
        {
            if (elements == null || elements.Count == 0)
            {
                return;
            }

            for (var columnIndex = ColumnCount - 1; columnIndex >= 0; columnIndex--)
            {
                for (var rowIndex = RowCount - 1; rowIndex >= 0; rowIndex--)
                {
                    if (elements.Any(p =>
                            p.Bounds.Contains(_grid[new Cell(columnIndex, rowIndex)])))
                    {
                        MarkPositionAsOccupy(columnIndex, rowIndex);
                    }
                }
            }
        }

        public bool HasAvailablePosition()
        {
            return _accessibleGrids.Count > 0;
        }

        /// <summary>
        /// Throws for fewer than three nodes. Columns and rows are the bounding box size divided by
        /// gridSize, rounded and raised to at least 1: width 10 with gridSize.x 3 gives 3 columns,
        /// and width 1 gives 1.
        /// </summary>
        public static RoofElementsGrid CreateGridForPolygon(RoofElementDraft elementDraft, Polygon polygon,
            Vector2 gridSize, Random random)
        {
            if (polygon.Nodes.Count < 3)
            {
                throw new ArgumentException("Can't get grid out of polygon with vertices count, less than three");
            }

            var aabb = polygon.AABB;
            var longestEdge = polygon.GetLongestEdge();
            // Takes the y Euler angle of LookAt from the longest edge's first endpoint to its
            // second and uses it as the yaw applied to every point.
            var longestEdgeLook = longestEdge.a.LookAt(longestEdge.b);
            var look = longestEdgeLook.eulerAngles;

            var columns = Mathf.RoundToInt(aabb.width / gridSize.x);
            var rows = Mathf.RoundToInt(aabb.height / gridSize.y);
            if (columns == 0) columns = 1;
            if (rows == 0) rows = 1;
            var result = new RoofElementsGrid(elementDraft, random, columns, rows);

            for (var columnIndex = 0; columnIndex < columns; columnIndex++)
            {
                for (var rowIndex = 0; rowIndex < rows; rowIndex++)
                {
                    // Points start one cell step in from the box minimum: with xMin 0 and
                    // gridSize.x 3, columns 0 to 2 land at x 3, 6, 9 before rotation.
                    var point = new Vector2(aabb.xMin + gridSize.x * (columnIndex + 1),
                        aabb.yMin + gridSize.y * (rowIndex + 1));
                    point = point.RotateAroundPivot(aabb.center, look.y);
                    // Boxes wider than they are tall get a further 90 degree turn about the same
                    // centre.
                    if (aabb.height < aabb.width)
                    {
                        point = point.RotateAroundPivot(aabb.center, 90);
                    }

                    result.SetPosition(columnIndex, rowIndex, point);
                    // Cells for which ContainsPointInfo returns 0 are occupied after being set, so
                    // their positions stay readable but they can never be drawn.
                    if (polygon.ContainsPointInfo(point, true) == 0)
                    {
                        result.MarkPositionAsOccupy(columnIndex, rowIndex);
                    }
                }
            }

            return result;
        }
    }
}
