using System.Threading;
using Pathfinding;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Navigation
{
    /// <summary>
    /// Adds a grid graph (flat or layered) whose square cells cover the given bounds on the X/Z
    /// plane. The graph is not scanned.
    /// </summary>
    public class GridNavGraphCreator : INavGraphCreator
    {
        private readonly AstarPath _astarPath;
        private readonly Rect _bounds;
        private readonly float _nodeSize;
        private readonly bool _layered;

        public GridNavGraphCreator(AstarPath astarPath, Rect bounds, float nodeSize, bool layered)
        {
            _astarPath = astarPath;
            _bounds = bounds;
            _nodeSize = nodeSize;
            _layered = layered;
        }

        public NavGraph CreateNavGraph(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            var graph = (GridGraph)_astarPath.data.AddGraph(_layered ? typeof(LayerGridGraph) : typeof(GridGraph));
            graph.center = new Vector3(_bounds.center.x, 0, _bounds.center.y);
            graph.SetDimensions(Mathf.Max(1, Mathf.CeilToInt(_bounds.width / _nodeSize)),
                Mathf.Max(1, Mathf.CeilToInt(_bounds.height / _nodeSize)), _nodeSize);
            return graph;
        }
    }
}
