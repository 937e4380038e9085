/*
 * Base for strategies that place roof elements on the cells of a building's grid. A subclass
 * supplies GenerateElements and builds each element through CreateElement. CreateElement caps the
 * count, marks the cell, rejects elements that leave the foundation polygon or overlap earlier
 * ones, and rests accepted elements on sloped roofs. The rotation mode is drawn once per strategy,
 * so all its elements share it. The occupied-bounds list comes from the caller and is appended to,
 * so anyone holding the same list sees what was placed.
 */
using System;
using System.Collections.Generic;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Generators.RoofElements.Grids;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.MeshConstructors.Buildings.Roofs;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using MapOperator.Runtime.Utils.Geometry.Intersections;
using MapOperator.Runtime.Utils.Metrics;
using Unity.Mathematics;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Generators.RoofElements.GenerateStrategics
{
    public abstract class RoofElementsGenerateStrategy
    {
        /// <summary>
        /// Upper bound on the elements this strategy may create, counted across every
        /// GenerateElements call.
        /// </summary>
        protected readonly int MAXElements;
        protected readonly RoofElementsGrid RoofElementsGrid;
        private readonly Building _building;
        private readonly MetricUnits _metricUnits;
        private readonly List<Bounds> _occupiedSpaces;
        private readonly Transform _parent;
        private readonly RotationMode _rotationMode;
        private int _elementsGenerated;
        private Polygon _polygon;

        protected Random Random;

        protected RoofElementsGenerateStrategy(Transform parent, MetricUnits metricUnits,
            RoofElementsGrid roofElementsGrid, Building building,
            List<Bounds> occupiedSpaces)
        {
            _parent = parent;
            _building = building;
            _metricUnits = metricUnits;
            Random = building.Data.GetRandom();
            RoofElementsGrid = roofElementsGrid;
            // Random is a struct, so it is passed by ref to keep its advanced state in the field
            // for later draws.
            _rotationMode = roofElementsGrid.ElementDraft.RotationModes.GetRandom(ref Random);
            _polygon = building.Data.UnitySpacePosition.FoundationPolygon;
            _occupiedSpaces = occupiedSpaces;

            // The building surface, converted to world units, is divided by the element's x and z
            // sizes. The smaller rounded quotient becomes the cap, raised to at least 1. With a
            // converted surface of 100 and an element 4 by 10, rows is 25, cols is 10, and
            // MAXElements is 10.
            int rows = Mathf.RoundToInt(
                metricUnits.MeterToWorldUnits(building.Data.Surface) / roofElementsGrid.ElementDraft
                    .GetSize(metricUnits).x);
            int cols = Mathf.RoundToInt(metricUnits.MeterToWorldUnits(building.Data.Surface) /
                                        roofElementsGrid.ElementDraft
                                            .GetSize(metricUnits).z);
            MAXElements = rows > cols ? cols : rows;
            MAXElements = MAXElements == 0 ? 1 : MAXElements;
        }

        protected abstract IList<RoofElement> GenerateElements();

        /// <summary>
        /// Calls GenerateElements again while it returns an empty list and the grid still has a
        /// free position. It gives up after the eleventh retry, so there are at most twelve calls
        /// in all. Because CreateElement marks a cell before checking it, each failed try uses up
        /// cells until the grid has none free.
        /// </summary>
        public IList<RoofElement> Generate()
        {
            IList<RoofElement> elements = GenerateElements();
            int trialCount = 0;
            while (elements.Count == 0 && RoofElementsGrid.HasAvailablePosition())
            {
                elements = GenerateElements();
                trialCount++;
                if (trialCount > 10)
                {
                    break;
                }
            }
            
            return elements;
        }
        
        protected RoofElement CreateElement(Cell cell) => CreateElement(cell.ColumnIndex, cell.RowIndex);

        /// <summary>
        /// Returns null when the cap is reached, when a corner leaves the foundation polygon, or
        /// when the bounds overlap an occupied space, so callers must skip nulls. The cap is
        /// checked before marking, so a capped strategy leaves cells free, but the later rejections
        /// happen after the cell is already marked occupied.
        /// </summary>
        protected RoofElement CreateElement(int columnIndex, int rowIndex)
        {
            if (!CanSpawn())
            {
                return null;
            }

            RoofElementsGrid.MarkPositionAsOccupy(columnIndex, rowIndex);
            Vector3 position = RoofElementsGrid.GetPosition(columnIndex, rowIndex);
            Quaternion rotation = GetRotation(position);
            Vector3 scale = GetScale(RoofElementsGrid.ElementDraft);
            Vector3 size = RoofElementsGrid.ElementDraft.GetSize(_metricUnits);

            RoofElement element = new RoofElement(position, rotation, size, scale, _building,
                RoofElementsGrid.ElementDraft);

            if (!IsInsidePolygon(element.Bounds))
            {
                return null;
            }

            if (IsIntersecting(element.Bounds))
            {
                return null;
            }

            // Only accepted elements are counted toward the cap and recorded in the occupied list.
            MoveElementVertically(position, element);
            _elementsGenerated++;
            _occupiedSpaces.Add(element.Bounds);
            element.GameObjectParent = _parent;
            return element;
        }

        /// <summary>
        /// On roofs that are neither Flat nor None, casts a ray down from 30 units above the grid
        /// position onto the building mesh. The element is then moved so it sits 0.3 units above
        /// the hit point. Flat roofs, no roof, or a missed ray leave it at the grid height.
        /// </summary>
        private void MoveElementVertically(Vector3 position, RoofElement element)
        {
            if (_building.Data.RoofConfig.RoofType != RoofType.Flat &&
                _building.Data.RoofConfig.RoofType != RoofType.None)
            {
                if (IntersectionRayMesh.IntersectRayMesh(
                        new Ray(position + Vector3.up * 30, new Vector3(0, -1000, 0)),
                        _building.GetMeshDraftUnsafe(),
                        out RaycastHit hit))
                {
                    element.Translate(hit.point - position - Vector3.down * .3f);
                }
            }
        }

        /// <summary>
        /// All four XZ corners of the bounds must be reported as Inside; any other result for any
        /// corner rejects the element.
        /// </summary>
        private bool IsInsidePolygon(Bounds elementBounds)
        {
            Vector2 topLeft = new Vector2(elementBounds.min.x, elementBounds.min.z);
            Vector2 bottomLeft = new Vector2(elementBounds.min.x, elementBounds.max.z);
            Vector2 topRight = new Vector2(elementBounds.max.x, elementBounds.max.z);
            Vector2 bottomRight = new Vector2(elementBounds.max.x, elementBounds.min.z);

            return _polygon.ContainsPointInfo(topLeft) == PointContainsInfo.Inside &&
                   _polygon.ContainsPointInfo(bottomLeft) ==
                   PointContainsInfo.Inside && _polygon.ContainsPointInfo(topRight) ==
                   PointContainsInfo.Inside && _polygon.ContainsPointInfo(bottomRight) ==
                   PointContainsInfo.Inside;
        }

        private Vector3 GetScale(RoofElementDraft element)
        {
            return _metricUnits.MeterToWorldUnits(element.GetScale());
        }

        /// <summary>
        /// Turns the element toward a target point and keeps only the yaw, so elements stay
        /// upright.
        /// </summary>
        private Quaternion GetRotation(Vector3 position)
        {
            Vector2 lookAt = GetLookAt(position, _rotationMode);
            Quaternion look = position.ToVector2XZ().LookAt(lookAt);

            return Quaternion.Euler(0, look.eulerAngles.y, 0);
        }

        /// <summary>
        /// Every mode picks a line and returns the point on it nearest the element, so the element
        /// faces along the perpendicular to that line. Column and Row use the line through the
        /// first and last cell centres of column 0 or row 0. LongestArrangement picks whichever of
        /// these has more cells, with ties going to the row. An unknown mode throws.
        /// </summary>
        private Vector2 GetLookAt(Vector3 position, RotationMode rotationMode)
        {
            switch (rotationMode)
            {
                case RotationMode.ClosestEdge:
                    return GetClosestEdgeLookAt(position);
                case RotationMode.LongestEdge:
                    return GetLongestEdgeLookAt(position);
                case RotationMode.EdgeOnRight:
                {
                    Segment2 side = _polygon.GetEdges().GetSegmentOnRight();
                    return GetNearestPoint(position.ToVector2XZ(), side.a, side.Direction);
                }
                case RotationMode.EdgeOnLeft:
                {
                    Segment2 side = _polygon.GetEdges().GetSegmentOnLeft();
                    return GetNearestPoint(position.ToVector2XZ(), side.a, side.Direction);
                }
                case RotationMode.EdgeOnTop:
                {
                    Segment2 side = _polygon.GetEdges().GetSegmentOnTop();
                    return GetNearestPoint(position.ToVector2XZ(), side.a, side.Direction);
                }
                case RotationMode.EdgeOnBottom:
                {
                    Segment2 side = _polygon.GetEdges().GetSegmentOnBottom();
                    return GetNearestPoint(position.ToVector2XZ(), side.a, side.Direction);
                }
                case RotationMode.Column:
                {
                    List<Cell> cells = RoofElementsGrid.GetColumn(0);
                    Segment2 cellsSegment = new Segment2(
                        RoofElementsGrid.GetPosition(cells[0]).ToVector2XZ(),
                        RoofElementsGrid.GetPosition(cells[^1]).ToVector2XZ());
                    return GetNearestPoint(position.ToVector2XZ(), cellsSegment.a,
                        cellsSegment.Direction);
                }
                case RotationMode.Row:
                {
                    List<Cell> cells = RoofElementsGrid.GetRow(0);
                    Segment2 cellsSegment = new Segment2(
                        RoofElementsGrid.GetPosition(cells[0]).ToVector2XZ(),
                        RoofElementsGrid.GetPosition(cells[^1]).ToVector2XZ());
                    return GetNearestPoint(position.ToVector2XZ(), cellsSegment.a,
                        cellsSegment.Direction);
                }
                case RotationMode.LongestArrangement:
                {
                    List<Cell> columns = RoofElementsGrid.GetColumn(0);
                    List<Cell> rows = RoofElementsGrid.GetRow(0);
                    List<Cell> cells = columns.Count > rows.Count ? columns : rows;
                    Segment2 cellsSegment = new Segment2(
                        RoofElementsGrid.GetPosition(cells[0]).ToVector2XZ(),
                        RoofElementsGrid.GetPosition(cells[^1]).ToVector2XZ());
                    return GetNearestPoint(position.ToVector2XZ(), cellsSegment.a,
                        cellsSegment.Direction);
                }
                default:
                    throw new ArgumentOutOfRangeException(nameof(rotationMode), rotationMode, null);
            }
        }

        private Vector2 GetLongestEdgeLookAt(Vector3 position)
        {
            Segment2 longestEdge = _polygon.GetLongestEdge();
            return GetNearestPoint(position.ToVector2XZ(), longestEdge.a, longestEdge.Direction);
        }

        /// <summary>
        /// Uses the edge that starts at the polygon node nearest the element and runs to the
        /// following node, taken with GetLooped.
        /// </summary>
        private Vector2 GetClosestEdgeLookAt(Vector3 position)
        {
            Vector2 positionXZ = position.ToVector2XZ();
            int index = _polygon.Nodes.NearestPointIndex(positionXZ);
            Vector2 startPoint = _polygon.Nodes[index];
            Vector2 direction = _polygon.Nodes.GetLooped(index + 1) - startPoint;
            return GetNearestPoint(positionXZ, startPoint, direction);
        }

        private Vector2 GetNearestPoint(Vector2 position, Vector2 start, Vector2 direction)
        {
            Line2 line = new Line2(start, direction);
            return line.NearestPoint(position);
        }

        /// <summary>
        /// Scans every bounds in the caller's list, including ones added through other holders of
        /// the same list.
        /// </summary>
        private bool IsIntersecting(Bounds bounds)
        {
            foreach (Bounds occupied in _occupiedSpaces)
            {
                if (bounds.Intersects(occupied))
                {
                    return true;
                }
            }

            return false;
        }

        private bool CanSpawn()
        {
            return _elementsGenerated < MAXElements;
        }
    }
}
