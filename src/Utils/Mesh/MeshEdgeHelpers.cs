using System.Collections.Generic;

namespace MapOperator.Runtime.Utils.Mesh
{
    /// <summary>
    /// Edge bookkeeping on triangle index lists: all edges, the boundary (edges used by one
    /// triangle only) and boundary edges sorted into chains.
    /// </summary>
    public static class MeshEdgeHelpers
    {
        /// <summary>A directed edge between two vertex indices, as a triangle runs it.</summary>
        public struct Edge
        {
            public int v1;
            public int v2;
            public int triangleIndex;

            public Edge(int v1, int v2, int triangleIndex)
            {
                this.v1 = v1;
                this.v2 = v2;
                this.triangleIndex = triangleIndex;
            }

            public override string ToString() => $"{v1}-{v2}";
        }

        /// <summary>Three edges per triangle, in the triangle's winding.</summary>
        public static List<Edge> GetEdges(IList<int> triangles)
        {
            var edges = new List<Edge>(triangles.Count);
            for (int i = 0; i + 2 < triangles.Count; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                edges.Add(new Edge(a, b, i / 3));
                edges.Add(new Edge(b, c, i / 3));
                edges.Add(new Edge(c, a, i / 3));
            }
            return edges;
        }

        /// <summary>Edges that no other edge in the list shares (in either direction), in list order.</summary>
        public static List<Edge> FindBoundary(List<Edge> edges)
        {
            var counts = new Dictionary<(int, int), int>();
            foreach (var e in edges)
            {
                var key = Key(e);
                counts.TryGetValue(key, out int n);
                counts[key] = n + 1;
            }
            var result = new List<Edge>();
            foreach (var e in edges)
                if (counts[Key(e)] == 1) result.Add(e);
            return result;
        }

        /// <summary>
        /// Orders edges into chains where each edge starts at the previous one's end: from the
        /// first unused edge it follows v2 → v1 until the chain closes or breaks, then starts the
        /// next chain. A closed mesh boundary gives one loop per boundary.
        /// </summary>
        public static List<Edge> SortEdges(List<Edge> edges)
        {
            var byStart = new Dictionary<int, List<int>>();
            for (int i = 0; i < edges.Count; i++)
            {
                if (!byStart.TryGetValue(edges[i].v1, out var list)) byStart[edges[i].v1] = list = new List<int>();
                list.Add(i);
            }

            var used = new bool[edges.Count];
            var result = new List<Edge>(edges.Count);
            for (int start = 0; start < edges.Count; start++)
            {
                if (used[start]) continue;
                int current = start;
                while (current >= 0)
                {
                    used[current] = true;
                    result.Add(edges[current]);
                    current = NextUnused(byStart, used, edges[current].v2);
                }
            }
            return result;
        }

        private static int NextUnused(Dictionary<int, List<int>> byStart, bool[] used, int vertex)
        {
            if (!byStart.TryGetValue(vertex, out var list)) return -1;
            foreach (int i in list)
                if (!used[i]) return i;
            return -1;
        }

        private static (int, int) Key(Edge e) => e.v1 < e.v2 ? (e.v1, e.v2) : (e.v2, e.v1);
    }
}
