using System.Threading;
using Pathfinding;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Navigation
{
    /// <summary>
    /// Adds a navmesh (recast) graph whose forced bounds are the given bounds, built from the
    /// objects on the mask's layers. The graph is not scanned.
    /// </summary>
    public class RecastNavGraphCreator : INavGraphCreator
    {
        private const float Height = 100f;

        private readonly AstarPath _astarPath;
        private readonly Rect _bounds;
        private readonly float _cellSize;
        private readonly LayerMask _mask;

        public RecastNavGraphCreator(AstarPath astarPath, Rect bounds, float cellSize, LayerMask mask)
        {
            _astarPath = astarPath;
            _bounds = bounds;
            _cellSize = cellSize;
            _mask = mask;
        }

        public NavGraph CreateNavGraph(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            var graph = (RecastGraph)_astarPath.data.AddGraph(typeof(RecastGraph));
            graph.forcedBoundsCenter = new Vector3(_bounds.center.x, 0, _bounds.center.y);
            graph.forcedBoundsSize = new Vector3(_bounds.width, Height, _bounds.height);
            graph.cellSize = _cellSize;
            graph.mask = _mask;
            return graph;
        }
    }
}
