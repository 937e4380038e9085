// Stands in for the A* Pathfinding Project package's Pathfinding.Util helpers (ListExtensions.ClearFast, PathInterpolator).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding.Util
{
    public static class ListExtensions
    {
        /// <summary>Empties the list, keeping its capacity.</summary>
        public static void ClearFast<T>(this List<T> list)
        {
            if (list.Count * 2 < list.Capacity) list.RemoveRange(0, list.Count);
            else list.Clear();
        }
    }

    /// <summary>Walks a polyline by arc length through Cursor values.</summary>
    public class PathInterpolator
    {
        private Vector3[] _path;
        private float _totalDistance;

        public bool valid => _path != null;

        public float totalDistance => _totalDistance;

        /// <summary>Copies the points (at least 2); cursors taken before keep the previous path. Null clears the path.</summary>
        public void SetPath(List<Vector3> path)
        {
            if (path == null)
            {
                _path = null;
                _totalDistance = 0;
                return;
            }
            if (path.Count < 2) throw new ArgumentException("Path must have a length of at least 2");
            _path = path.ToArray();
            _totalDistance = 0;
            for (int i = 1; i < _path.Length; i++) _totalDistance += (_path[i] - _path[i - 1]).magnitude;
        }

        public Cursor start => new Cursor(_path, _totalDistance, 0);

        public Cursor end => new Cursor(_path, _totalDistance, _totalDistance);

        /// <summary>
        /// A point on the path (a struct: copies walk independently). distance may go before the start or past the end;
        /// position then stays at that end of the first or last segment, and remainingDistance turns negative past the end.
        /// </summary>
        public struct Cursor
        {
            private readonly Vector3[] _path;
            private readonly float _totalDistance;
            private float _distance;
            private float _distanceToSegmentStart;
            private float _currentSegmentLength;
            private int _segmentIndex;

            internal Cursor(Vector3[] path, float totalDistance, float distance)
            {
                _path = path;
                _totalDistance = totalDistance;
                _distance = 0;
                _distanceToSegmentStart = 0;
                _segmentIndex = 0;
                _currentSegmentLength = path == null ? 0 : (path[1] - path[0]).magnitude;
                if (path != null) this.distance = distance;
            }

            public bool valid => _path != null;

            public float distance
            {
                get => _distance;
                set
                {
                    CheckValid();
                    _distance = value;
                    while (_distance > _distanceToSegmentStart + _currentSegmentLength && _segmentIndex < _path.Length - 2)
                    {
                        _distanceToSegmentStart += _currentSegmentLength;
                        _segmentIndex++;
                        _currentSegmentLength = (_path[_segmentIndex + 1] - _path[_segmentIndex]).magnitude;
                    }
                    while (_distance < _distanceToSegmentStart && _segmentIndex > 0)
                    {
                        _segmentIndex--;
                        _currentSegmentLength = (_path[_segmentIndex + 1] - _path[_segmentIndex]).magnitude;
                        _distanceToSegmentStart -= _currentSegmentLength;
                    }
                }
            }

            public float remainingDistance
            {
                get => _totalDistance - _distance;
                set => distance = _totalDistance - value;
            }

            public Vector3 position
            {
                get
                {
                    CheckValid();
                    float t = _currentSegmentLength > 0.0001f ? (_distance - _distanceToSegmentStart) / _currentSegmentLength : 0f;
                    return Vector3.Lerp(_path[_segmentIndex], _path[_segmentIndex + 1], t);
                }
            }

            /// <summary>The current segment's vector (not normalized).</summary>
            public Vector3 tangent
            {
                get
                {
                    CheckValid();
                    return _path[_segmentIndex + 1] - _path[_segmentIndex];
                }
            }

            public Vector3 endPoint
            {
                get
                {
                    CheckValid();
                    return _path[_path.Length - 1];
                }
            }

            private void CheckValid()
            {
                if (_path == null) throw new InvalidOperationException("The cursor has no path");
            }
        }
    }
}
