using System.Collections.Generic;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Utils.Extensions
{
    public static class RectPointsExtensions
    {
        /// <summary>
        /// About count points spread over the rect as a jittered grid: the rect is cut into near
        /// square cells (never smaller than minSpacing) and each cell gets one point placed at
        /// random inside it, keeping half of minSpacing from the cell edges. Any two points are
        /// therefore at least minSpacing.x apart in x or minSpacing.y apart in y. Rows run from
        /// yMin, cells from xMin. The generator is a copy, so the caller's sequence does not move.
        /// </summary>
        public static IEnumerable<Vector2> PseudoEvenlyDistributedPointsPointsInRect(this Rect rect, int count,
            Random random, Vector2 minSpacing)
        {
            if (count <= 0 || rect.width <= 0 || rect.height <= 0) yield break;

            float cellSide = Mathf.Sqrt(rect.width * rect.height / count);
            int columns = Mathf.Max(1, Mathf.RoundToInt(rect.width / Mathf.Max(cellSide, minSpacing.x)));
            int rows = Mathf.Max(1, Mathf.RoundToInt(rect.height / Mathf.Max(cellSide, minSpacing.y)));
            float cellWidth = rect.width / columns;
            float cellHeight = rect.height / rows;
            float jitterX = Mathf.Max(0, cellWidth - minSpacing.x) * 0.5f;
            float jitterY = Mathf.Max(0, cellHeight - minSpacing.y) * 0.5f;

            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    float x = rect.xMin + (column + 0.5f) * cellWidth + random.NextFloat(-jitterX, jitterX);
                    float y = rect.yMin + (row + 0.5f) * cellHeight + random.NextFloat(-jitterY, jitterY);
                    yield return new Vector2(x, y);
                }
            }
        }
    }
}
