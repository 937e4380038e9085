// Stand-in for the vendored Rect-based RBush spatial index (RBush.RTree<T>, RBush.ISpatialData): an R-tree after rbush's algorithms.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RBush
{
    /// <summary>An item the tree can index: its axis-aligned bounding box.</summary>
    public interface ISpatialData
    {
        Rect Envelope { get; }
    }

    /// <summary>
    /// R-tree over the items' envelopes (rbush: R*-style split, sort-tile bulk load). Searches are
    /// edge-inclusive and return a new list. Every public member takes a lock, so generators on
    /// worker threads may share a tree.
    /// </summary>
    public class RTree<T> where T : ISpatialData
    {
        private sealed class Node
        {
            public float MinX, MinY, MaxX, MaxY;
            public List<Node> Children; // null for an item entry
            public T Item;
            public int Height;          // 0 = item entry, 1 = leaf node, ...

            public void SetEmpty()
            {
                MinX = MinY = float.PositiveInfinity;
                MaxX = MaxY = float.NegativeInfinity;
            }

            public void Extend(Node b)
            {
                MinX = Math.Min(MinX, b.MinX); MinY = Math.Min(MinY, b.MinY);
                MaxX = Math.Max(MaxX, b.MaxX); MaxY = Math.Max(MaxY, b.MaxY);
            }

            public float Area => (MaxX - MinX) * (MaxY - MinY);
            public float Margin => (MaxX - MinX) + (MaxY - MinY);
            public bool Intersects(Node b) => b.MinX <= MaxX && b.MinY <= MaxY && b.MaxX >= MinX && b.MaxY >= MinY;
            public bool Contains(Node b) => MinX <= b.MinX && MinY <= b.MinY && b.MaxX <= MaxX && b.MaxY <= MaxY;
        }

        private const int MaxEntries = 9;
        private const int MinEntries = 4;
        private static readonly Comparison<Node> CompareMinX = (a, b) => a.MinX.CompareTo(b.MinX);
        private static readonly Comparison<Node> CompareMinY = (a, b) => a.MinY.CompareTo(b.MinY);

        private readonly object _sync = new object();
        private Node _root;
        private int _count;

        public RTree()
        {
            _root = NewNode(new List<Node>(), 1);
        }

        public int Count
        {
            get { lock (_sync) return _count; }
        }

        public IReadOnlyList<T> Search() => Search(new Node
        {
            MinX = float.NegativeInfinity, MinY = float.NegativeInfinity, MaxX = float.PositiveInfinity, MaxY = float.PositiveInfinity
        });

        public IReadOnlyList<T> Search(Rect boundingBox) => Search(Entry(boundingBox, default));

        public IReadOnlyList<T> Search(ref Rect boundingBox) => Search(Entry(boundingBox, default));

        private IReadOnlyList<T> Search(Node box)
        {
            var result = new List<T>();
            lock (_sync)
            {
                if (_count == 0 || !box.Intersects(_root)) return result;
                var stack = new Stack<Node>();
                stack.Push(_root);
                while (stack.Count > 0)
                {
                    foreach (Node child in stack.Pop().Children)
                    {
                        if (!box.Intersects(child)) continue;
                        if (child.Height == 0) result.Add(child.Item);
                        else if (box.Contains(child)) CollectAll(child, result);
                        else stack.Push(child);
                    }
                }
            }
            return result;
        }

        public void Insert(T item)
        {
            lock (_sync)
            {
                InsertNode(Entry(item.Envelope, item), 0);
                _count++;
            }
        }

        public void BulkLoad(IEnumerable<T> items)
        {
            var entries = new List<Node>();
            foreach (T item in items) entries.Add(Entry(item.Envelope, item));
            lock (_sync)
            {
                _count += entries.Count;
                if (entries.Count < MinEntries)
                {
                    foreach (Node e in entries) InsertNode(e, 0);
                    return;
                }
                Node node = Build(entries, 0, entries.Count - 1, 0);
                if (_root.Children.Count == 0) _root = node;
                else if (_root.Height == node.Height) SplitRoot(_root, node);
                else
                {
                    if (_root.Height < node.Height) (_root, node) = (node, _root);
                    InsertNode(node, node.Height);
                }
            }
        }

        /// <summary>Removes the item (found by its envelope, or by a full walk if that moved).</summary>
        public bool Delete(T item)
        {
            lock (_sync)
            {
                Node box = Entry(item.Envelope, item);
                var path = new List<Node>();
                if (!FindPath(_root, item, box, true, path) && !FindPath(_root, item, box, false, path)) return false;
                Node leaf = path[path.Count - 1];
                leaf.Children.RemoveAt(leaf.Children.FindIndex(e => EqualityComparer<T>.Default.Equals(e.Item, item)));
                for (int i = path.Count - 1; i >= 0; i--)
                {
                    if (path[i].Children.Count == 0 && i > 0) path[i - 1].Children.Remove(path[i]);
                    else Recalc(path[i]);
                }
                if (--_count == 0) _root = NewNode(new List<Node>(), 1);
                return true;
            }
        }

        public void Clear()
        {
            lock (_sync)
            {
                _root = NewNode(new List<Node>(), 1);
                _count = 0;
            }
        }

        private static Node Entry(Rect r, T item)
        {
            return new Node
            {
                MinX = Math.Min(r.xMin, r.xMax), MinY = Math.Min(r.yMin, r.yMax),
                MaxX = Math.Max(r.xMin, r.xMax), MaxY = Math.Max(r.yMin, r.yMax), Item = item
            };
        }

        private static Node NewNode(List<Node> children, int height)
        {
            var node = new Node { Children = children, Height = height };
            Recalc(node);
            return node;
        }

        private static void Recalc(Node node) => RecalcRange(node, node.Children, 0, node.Children.Count);

        private static void RecalcRange(Node target, List<Node> children, int from, int to)
        {
            target.SetEmpty();
            for (int i = from; i < to; i++) target.Extend(children[i]);
        }

        private static void CollectAll(Node node, List<T> result)
        {
            foreach (Node child in node.Children)
            {
                if (child.Height == 0) result.Add(child.Item);
                else CollectAll(child, result);
            }
        }

        private static bool FindPath(Node node, T item, Node box, bool useBox, List<Node> path)
        {
            if (useBox && !node.Contains(box)) return false;
            path.Add(node);
            if (node.Height == 1)
            {
                foreach (Node e in node.Children)
                    if (EqualityComparer<T>.Default.Equals(e.Item, item)) return true;
            }
            else
            {
                foreach (Node child in node.Children)
                    if (FindPath(child, item, box, useBox, path)) return true;
            }
            path.RemoveAt(path.Count - 1);
            return false;
        }

        /// <summary>Puts a node of the given height (0 = item) into a node of height + 1.</summary>
        private void InsertNode(Node node, int height)
        {
            var path = new List<Node>();
            Node target = _root;
            path.Add(target);
            while (target.Height > height + 1)
            {
                Node best = null;
                float bestEnlargement = float.PositiveInfinity, bestArea = float.PositiveInfinity;
                foreach (Node child in target.Children)
                {
                    float area = child.Area;
                    float enlarged = (Math.Max(child.MaxX, node.MaxX) - Math.Min(child.MinX, node.MinX)) *
                                     (Math.Max(child.MaxY, node.MaxY) - Math.Min(child.MinY, node.MinY)) - area;
                    if (enlarged < bestEnlargement || (enlarged == bestEnlargement && area < bestArea))
                    {
                        bestEnlargement = enlarged;
                        bestArea = area;
                        best = child;
                    }
                }
                target = best ?? target.Children[0];
                path.Add(target);
            }
            target.Children.Add(node);
            foreach (Node n in path) n.Extend(node);
            for (int level = path.Count - 1; level >= 0 && path[level].Children.Count > MaxEntries; level--)
                Split(path, level);
        }

        private void Split(List<Node> path, int level)
        {
            Node node = path[level];
            int count = node.Children.Count;
            ChooseSplitAxis(node, count);
            int index = ChooseSplitIndex(node, count);
            var moved = node.Children.GetRange(index, count - index);
            node.Children.RemoveRange(index, count - index);
            Node sibling = NewNode(moved, node.Height);
            Recalc(node);
            if (level > 0) path[level - 1].Children.Add(sibling);
            else SplitRoot(node, sibling);
        }

        private void SplitRoot(Node node, Node sibling)
        {
            _root = NewNode(new List<Node> { node, sibling }, node.Height + 1);
        }

        private static int ChooseSplitIndex(Node node, int count)
        {
            int index = count - MinEntries;
            float minOverlap = float.PositiveInfinity, minArea = float.PositiveInfinity;
            var a = new Node();
            var b = new Node();
            for (int i = MinEntries; i <= count - MinEntries; i++)
            {
                RecalcRange(a, node.Children, 0, i);
                RecalcRange(b, node.Children, i, count);
                float overlap = Math.Max(0, Math.Min(a.MaxX, b.MaxX) - Math.Max(a.MinX, b.MinX)) *
                                Math.Max(0, Math.Min(a.MaxY, b.MaxY) - Math.Max(a.MinY, b.MinY));
                float area = a.Area + b.Area;
                if (overlap < minOverlap || (overlap == minOverlap && area < minArea))
                {
                    minOverlap = overlap;
                    minArea = area;
                    index = i;
                }
            }
            return index;
        }

        private static void ChooseSplitAxis(Node node, int count)
        {
            float xMargin = AllDistMargin(node, count, CompareMinX);
            float yMargin = AllDistMargin(node, count, CompareMinY);
            if (xMargin < yMargin) node.Children.Sort(CompareMinX);
        }

        private static float AllDistMargin(Node node, int count, Comparison<Node> compare)
        {
            node.Children.Sort(compare);
            var left = new Node();
            var right = new Node();
            RecalcRange(left, node.Children, 0, MinEntries);
            RecalcRange(right, node.Children, count - MinEntries, count);
            float margin = left.Margin + right.Margin;
            for (int i = MinEntries; i < count - MinEntries; i++)
            {
                left.Extend(node.Children[i]);
                margin += left.Margin;
            }
            for (int i = count - MinEntries - 1; i >= MinEntries; i--)
            {
                right.Extend(node.Children[i]);
                margin += right.Margin;
            }
            return margin;
        }

        /// <summary>Sort-tile-recursive packing of entries[left..right] into a subtree.</summary>
        private static Node Build(List<Node> entries, int left, int right, int height)
        {
            int n = right - left + 1;
            int m = MaxEntries;
            if (height == 1 || (height == 0 && n <= m)) return NewNode(entries.GetRange(left, n), 1);
            if (n <= m) return NewNode(new List<Node> { Build(entries, left, right, height - 1) }, height); // keeps leaves level
            if (height == 0)
            {
                height = (int)Math.Ceiling(Math.Log(n) / Math.Log(m));
                m = (int)Math.Ceiling(n / Math.Pow(m, height - 1));
            }
            int n2 = (int)Math.Ceiling(n / (double)m);
            int n1 = n2 * (int)Math.Ceiling(Math.Sqrt(m));
            var children = new List<Node>();
            entries.Sort(left, n, Comparer<Node>.Create(CompareMinX));
            for (int i = left; i <= right; i += n1)
            {
                int right2 = Math.Min(i + n1 - 1, right);
                entries.Sort(i, right2 - i + 1, Comparer<Node>.Create(CompareMinY));
                for (int j = i; j <= right2; j += n2)
                    children.Add(Build(entries, j, Math.Min(j + n2 - 1, right2), height - 1));
            }
            return NewNode(children, height);
        }
    }
}
