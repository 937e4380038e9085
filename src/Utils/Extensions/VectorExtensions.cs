using System.Collections.Generic;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Extensions
{
    /// <summary>
    /// Vector helpers. "XZ" maps a 2D point (x, y) to the ground plane (x, 0, y) and back.
    /// </summary>
    public static class VectorExtensions
    {
        public static Vector2 ToVector2XZ(this Vector3 vector)
        {
            return new Vector2(vector.x, vector.z);
        }

        public static Vector3 ToVector3XZ(this Vector2 vector)
        {
            return new Vector3(vector.x, 0, vector.y);
        }

        public static List<Vector3> ToVectors3XZ(this IEnumerable<Vector2> vectors)
        {
            var result = new List<Vector3>();
            foreach (Vector2 vector in vectors)
            {
                result.Add(vector.ToVector3XZ());
            }

            return result;
        }

        public static List<Vector2> ToVectors2XZ(this IEnumerable<Vector3> vectors)
        {
            var result = new List<Vector2>();
            foreach (Vector3 vector in vectors)
            {
                result.Add(vector.ToVector2XZ());
            }

            return result;
        }

        public static Vector3 SetX(this Vector3 vector, float x)
        {
            vector.x = x;
            return vector;
        }

        public static Vector3 SetY(this Vector3 vector, float y)
        {
            vector.y = y;
            return vector;
        }

        public static Vector3 SetZ(this Vector3 vector, float z)
        {
            vector.z = z;
            return vector;
        }

        /// <summary>
        /// Rotation that turns forward (+Z) towards the target on the ground plane.
        /// </summary>
        public static Quaternion LookAt(this Vector2 from, Vector2 to)
        {
            return (to - from).GetRotation();
        }

        public static Quaternion LookAt(this Vector3 from, Vector3 to)
        {
            return Quaternion.LookRotation(to - from);
        }

        /// <summary>
        /// Rotation about the world Y axis that turns forward (+Z) into the direction (x, 0, y).
        /// </summary>
        public static Quaternion GetRotation(this Vector2 direction)
        {
            return Quaternion.LookRotation(direction.ToVector3XZ());
        }

        /// <summary>
        /// Turns the point about the pivot as Quaternion.Euler(0, degrees, 0) turns the ground
        /// plane, i.e. clockwise seen from above: (0, 1) turned by 90 gives (1, 0). Passing the
        /// eulerAngles.y of a LookAt rotation aligns the +Y axis with that direction.
        /// </summary>
        public static Vector2 RotateAroundPivot(this Vector2 point, Vector2 pivot, float degrees)
        {
            float radians = degrees * Mathf.Deg2Rad;
            float sin = Mathf.Sin(radians);
            float cos = Mathf.Cos(radians);
            Vector2 offset = point - pivot;
            return pivot + new Vector2(offset.x * cos + offset.y * sin, -offset.x * sin + offset.y * cos);
        }

        /// <summary>
        /// Counter-clockwise quarter turn: (1, 0) gives (0, 1).
        /// </summary>
        public static Vector2 RotateCcw90(this Vector2 vector)
        {
            return new Vector2(-vector.y, vector.x);
        }

        /// <summary>
        /// Offset of the given length perpendicular to the tangent, on its right side seen from
        /// above: tangent (0, 1) and distance 2 give (2, 0). Negate it for the left side.
        /// </summary>
        public static Vector2 GetDistanceToEdge(this Vector2 tangent, float distance)
        {
            return new Vector2(tangent.y, -tangent.x).normalized * distance;
        }

        /// <summary>
        /// Removes every repeat of an exactly equal point, keeping the first in place.
        /// </summary>
        public static void RemoveHashDuplicates(this List<Vector3> points)
        {
            var seen = new HashSet<Vector3>();
            points.RemoveAll(point => !seen.Add(point));
        }

        /// <summary>
        /// Index of the point closest to the target, or -1 for an empty list; the first wins a tie.
        /// </summary>
        public static int NearestPointIndex(this IList<Vector2> points, Vector2 target)
        {
            int nearest = -1;
            float nearestSqrDistance = float.MaxValue;
            for (int i = 0; i < points.Count; i++)
            {
                float sqrDistance = (points[i] - target).sqrMagnitude;
                if (sqrDistance < nearestSqrDistance)
                {
                    nearestSqrDistance = sqrDistance;
                    nearest = i;
                }
            }

            return nearest;
        }
    }
}
