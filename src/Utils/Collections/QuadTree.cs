/*
 * Spatial index over items' axis-aligned boxes (AABB) inside a fixed Area. Insert drops an item
 * into a leaf; once a leaf holds more than MaxObjects, Quarter gives it four half-size children,
 * up to MaxLevel, and re-routes its items. Queries skip every node whose Area misses the query and
 * test only the items stored in nodes they reach. An item's place is chosen from its AABB at
 * insertion and does not follow later changes to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Collections
{
    /// <summary>
    /// Each node either holds items itself or, once split, passes them to its four children. An item
    /// is stored in exactly one node: an item overlapping exactly one child goes down into it, and an
    /// item spanning several quadrants stays in the split node, where a query of any of them finds it.
    /// </summary>
    public class QuadTree<T> : IEnumerable<T> where T : IBoundingBoxUser
    {
        /// <summary>
        /// Items stored here: all of a leaf's items, or only the ones spanning several quadrants
        /// once split.
        /// </summary>
        private readonly HashSet<T> _objects;
        /// <summary>
        /// Set only by Quarter and cleared only by Clear; while true, all four children are
        /// non-null.
        /// </summary>
        private bool _hasChildren;
        private QuadTree<T> _quadBL;
        private QuadTree<T> _quadBR;
        private QuadTree<T> _quadTL;
        private QuadTree<T> _quadTR;
        
        public Rect Area;

        public QuadTree(Rect area, int maxObjects = 10, int maxLevel = 5, int currentLevel = 0)
        {
            Area = area;
            _objects = new HashSet<T>();
            CurrentLevel = currentLevel;
            MaxLevel = maxLevel;
            MaxObjects = maxObjects;
            _hasChildren = false;
        }

        public QuadTree(float width, float height, int maxObjects = 10, int maxLevel = 5, int currentLevel = 0) :
            this(new Rect(0, 0, width, height), maxObjects, maxLevel, currentLevel)
        {
        }

        public QuadTree(Vector2 size, int maxObjects = 10, int maxLevel = 5, int currentLevel = 0) : this(
            new Rect(0, 0, size.x, size.y), maxObjects, maxLevel, currentLevel)
        {
        }

        public QuadTree(Vector2 position, Vector2 size, int maxObjects = 10, int maxLevel = 5, int currentLevel = 0) :
            this(new Rect(position, size), maxObjects, maxLevel, currentLevel)
        {
        }

        /// <summary>
        /// Used only by Quarter to build a child from a corner and a size.
        /// </summary>
        private QuadTree(float x, float y, float width, float height, int maxObjects = 10, int maxLevel = 5,
            int currentLevel = 0) : this(new Vector2(x, y), new Vector2(width, height), maxObjects, maxLevel,
            currentLevel)
        {
        }

        public int CurrentLevel { get; }
        public int MaxLevel { get; }
        public int MaxObjects { get; }

        public IEnumerator<T> GetEnumerator()
        {
            return GetObjectsWithChildren().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Node areas draw red and stored AABBs blue, recursing into children; Unity shows Gizmos
        /// calls only from OnDrawGizmos or OnDrawGizmosSelected.
        /// </summary>
        public void DrawDebug()
        {
            Gizmos.color = Color.red;
            GizmoExtensions.DrawRect(Area);

            Gizmos.color = Color.blue;
            foreach (var obj in _objects)
            {
                GizmoExtensions.DrawRect(obj.AABB);
            }

            if (!_hasChildren) return;

            _quadTL.DrawDebug();
            _quadTR.DrawDebug();
            _quadBL.DrawDebug();
            _quadBR.DrawDebug();
        }

        /// <summary>
        /// Despite the name this tests overlap, so an item only partly within Area is accepted;
        /// allowInverse compares negative-size rects in normalised form.
        /// </summary>
        private bool IsObjectInside(T obj)
        {
            return Area.Overlaps(obj.AABB, true);
        }

        private bool IsOverlappingQuad(Rect rect)
        {
            return Area.Overlaps(rect, true);
        }

        private void Quarter()
        {
            // A node at MaxLevel never splits, so its set grows past MaxObjects and each further
            // insert calls this and returns at once.
            if (CurrentLevel >= MaxLevel) return;

            var nextLevel = CurrentLevel + 1;

            // Must be set before the loop below. Insert then routes each item into a child, or leaves
            // an item spanning several quadrants in _objects, where it already is, so the set being
            // enumerated is not changed.
            _hasChildren = true;

            // Each child is half as wide and high: Area (0, 0, 100, 100) gives TL at (0, 0), TR at
            // (50, 0), BL at (0, 50) and BR at (50, 50), each 50 by 50.
            _quadTL = new QuadTree<T>(Area.x, Area.y, Area.width / 2, Area.height / 2, MaxObjects, MaxLevel, nextLevel);
            _quadTR = new QuadTree<T>(Area.center.x, Area.y, Area.width / 2, Area.height / 2, MaxObjects, MaxLevel,
                nextLevel);
            _quadBL = new QuadTree<T>(Area.x, Area.center.y, Area.width / 2, Area.height / 2, MaxObjects, MaxLevel,
                nextLevel);
            _quadBR = new QuadTree<T>(Area.center.x, Area.center.y, Area.width / 2, Area.height / 2, MaxObjects,
                MaxLevel, nextLevel);

            // A child receiving items may split again in turn, e.g. with the defaults when all 11
            // items crowd into one quadrant.
            foreach (var obj in _objects)
            {
                Insert(obj);
            }

            _objects.RemoveWhere(FitsOneQuadrant);
        }

        /// <summary>
        /// Counts the children whose Area the AABB overlaps. Rect.Overlaps is strict, so a box
        /// merely touching a centre line counts only for the side it lies in.
        /// </summary>
        private bool FitsOneQuadrant(T obj)
        {
            return (_quadTL.IsObjectInside(obj) ? 1 : 0) + (_quadTR.IsObjectInside(obj) ? 1 : 0) +
                   (_quadBL.IsObjectInside(obj) ? 1 : 0) + (_quadBR.IsObjectInside(obj) ? 1 : 0) == 1;
        }

        /// <summary>
        /// Returns the tree to one empty leaf with the same Area and limits.
        /// </summary>
        public void Clear()
        {
            if (_hasChildren)
            {
                _quadTL.Clear();
                _quadTL = null;
                _quadTR.Clear();
                _quadTR = null;
                _quadBL.Clear();
                _quadBL = null;
                _quadBR.Clear();
                _quadBR = null;
            }

            _objects.Clear();
            _hasChildren = false;
        }

        /// <summary>
        /// Ignores the AABB and searches this node, then each child, so an item is found even after
        /// its box moved; false when no node held it.
        /// </summary>
        public bool Remove(T quadTreeObject)
        {
            if (_objects.Remove(quadTreeObject)) return true;

            if (!_hasChildren) return false;

            if (_quadTL.Remove(quadTreeObject)) return true;
            if (_quadTR.Remove(quadTreeObject)) return true;
            if (_quadBL.Remove(quadTreeObject)) return true;
            if (_quadBR.Remove(quadTreeObject)) return true;

            return false;
        }


        /// <summary>
        /// Returns false, storing nothing, when the AABB misses Area. Re-inserting a held item with
        /// an unchanged AABB reaches the same node, where the HashSet absorbs it, yet still returns
        /// true.
        /// </summary>
        public bool Insert(T obj)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));

            if (!IsObjectInside(obj)) return false;

            if (_hasChildren)
            {
                if (!FitsOneQuadrant(obj))
                {
                    _objects.Add(obj);
                    return true;
                }

                if (_quadTL.Insert(obj)) return true;
                if (_quadTR.Insert(obj)) return true;
                if (_quadBL.Insert(obj)) return true;
                if (_quadBR.Insert(obj)) return true;
            }
            else
            {
                _objects.Add(obj);
                // With the default MaxObjects of 10, the 11th item in a leaf triggers the split.
                if (_objects.Count > MaxObjects) Quarter();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Items outside Area are skipped without notice, as Insert's result is dropped.
        /// </summary>
        public void InsertRange(IEnumerable<T> objects)
        {
            foreach (var obj in objects)
            {
                Insert(obj);
            }
        }

        /// <summary>
        /// Split nodes hold only items spanning several quadrants, so their sets are summed with the
        /// leaves'. This walks the whole tree on every call.
        /// </summary>
        public int Count()
        {
            var count = _objects.Count;

            if (_hasChildren)
            {
                count += _quadTL.Count();
                count += _quadTR.Count();
                count += _quadBL.Count();
                count += _quadBR.Count();
            }

            return count;
        }

        /// <summary>
        /// Pre-order list of node areas: this node, then the TL, TR, BL and BR subtrees; an unsplit
        /// tree gives just its Area.
        /// </summary>
        public Rect[] GetGrid()
        {
            List<Rect> result = new()
            {
                Area
            };

            if (_hasChildren)
            {
                result.AddRange(_quadTL.GetGrid());
                result.AddRange(_quadTR.GetGrid());
                result.AddRange(_quadBL.GetGrid());
                result.AddRange(_quadBR.GetGrid());
            }

            return result.ToArray();
        }

        public List<T> FindObjects(Rect rect)
        {
            List<T> result = new();
            FindObjects(rect, ref result);
            return result;
        }

        /// <summary>
        /// Appends to result without clearing it. Each item sits in one node, so it appears at most
        /// once per call; a split node's own items are checked after its children.
        /// </summary>
        public void FindObjects(Rect rect, ref List<T> result)
        {
            if (!IsOverlappingQuad(rect)) return;

            if (_hasChildren)
            {
                _quadTL.FindObjects(rect, ref result);
                _quadTR.FindObjects(rect, ref result);
                _quadBL.FindObjects(rect, ref result);
                _quadBR.FindObjects(rect, ref result);
            }

            foreach (var quadTreeObject in _objects)
            {
                if (rect.Overlaps(quadTreeObject.AABB))
                {
                    result.Add(quadTreeObject);
                }
            }
        }

        /// <summary>
        /// Returns at the first stored AABB overlapping rect, children before this node's own
        /// items.
        /// </summary>
        public bool IsOverlapping(Rect rect)
        {
            if (!IsOverlappingQuad(rect)) return false;

            if (_hasChildren)
            {
                if (_quadTL.IsOverlapping(rect)) return true;
                if (_quadTR.IsOverlapping(rect)) return true;
                if (_quadBL.IsOverlapping(rect)) return true;
                if (_quadBR.IsOverlapping(rect)) return true;
            }

            foreach (var quadTreeObject in _objects)
            {
                var aabb = quadTreeObject.AABB;
                if (aabb.Overlaps(rect, true)) return true;
            }

            return false;
        }

        /// <summary>
        /// Skips items in excludeObjects and any item equal to obj, so a stored item can be tested
        /// without matching itself.
        /// </summary>
        public bool IsOverlapping(IBoundingBoxUser obj, HashSet<T> excludeObjects = null)
        {
            if (!IsOverlappingQuad(obj.AABB)) return false;

            if (_hasChildren)
            {
                if (_quadTL.IsOverlapping(obj, excludeObjects)) return true;
                if (_quadTR.IsOverlapping(obj, excludeObjects)) return true;
                if (_quadBL.IsOverlapping(obj, excludeObjects)) return true;
                if (_quadBR.IsOverlapping(obj, excludeObjects)) return true;
            }

            foreach (var quadTreeObject in _objects)
            {
                if (excludeObjects != null && excludeObjects.Contains(quadTreeObject)) continue;
                if (obj.Equals(quadTreeObject)) continue;
                var aabb = quadTreeObject.AABB;
                if (aabb.Overlaps(obj.AABB, true)) return true;
            }

            return false;
        }
        
        /// <summary>
        /// Lazy, ordered own items, BL, BR, TL, TR; changing the tree mid-enumeration makes the
        /// HashSet enumerator throw InvalidOperationException.
        /// </summary>
        private IEnumerable<T> GetObjectsWithChildren()
        {
            return _hasChildren ?
            GetObjects().Concat(_quadBL.GetObjectsWithChildren()).Concat(_quadBR.GetObjectsWithChildren()).Concat(_quadTL.GetObjectsWithChildren()).Concat(_quadTR.GetObjectsWithChildren()) : GetObjects();
        }

        private IEnumerable<T> GetObjects()
        {
            return _objects;
        }

    }
}
