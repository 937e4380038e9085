using UnityEngine;

namespace MapOperator.Runtime.Utils.Extensions
{
    /// <summary>
    /// Outline drawing with Gizmos; call from a gizmo callback such as OnDrawGizmos.
    /// </summary>
    public static class GizmoExtensions
    {
        /// <summary>
        /// Draws the rect on the ground plane: rect x/y become world x/z at height 0.
        /// </summary>
        public static void DrawRect(Rect rect)
        {
            var a = new Vector3(rect.xMin, 0, rect.yMin);
            var b = new Vector3(rect.xMax, 0, rect.yMin);
            var c = new Vector3(rect.xMax, 0, rect.yMax);
            var d = new Vector3(rect.xMin, 0, rect.yMax);
            Gizmos.DrawLine(a, b);
            Gizmos.DrawLine(b, c);
            Gizmos.DrawLine(c, d);
            Gizmos.DrawLine(d, a);
        }

        /// <summary>
        /// Draws the twelve edges of the box.
        /// </summary>
        public static void DrawBounds(this Bounds bounds)
        {
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            for (int i = 0; i < 4; i++)
            {
                // Corners of the bottom face in order, then the matching top corners.
                var bottom = new Vector3(i == 1 || i == 2 ? max.x : min.x, min.y, i >= 2 ? max.z : min.z);
                int next = (i + 1) % 4;
                var nextBottom = new Vector3(next == 1 || next == 2 ? max.x : min.x, min.y, next >= 2 ? max.z : min.z);
                Gizmos.DrawLine(bottom, nextBottom);
                Gizmos.DrawLine(bottom.SetY(max.y), nextBottom.SetY(max.y));
                Gizmos.DrawLine(bottom, bottom.SetY(max.y));
            }
        }
    }
}
