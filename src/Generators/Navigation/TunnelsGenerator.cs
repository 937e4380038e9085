/*
 * Places a tunnel object at both open ends of every chain of connected tunnel roads. Tunnel roads
 * are filtered from the roads graph generator's result and grouped into chains by TunnelsLinker.
 * Each chain gets a Tunnel at its starting and ending nodes, turned to face away from the adjacent
 * road point. Each tunnel is parented under the holder's tunnel transform and registered as a
 * colliding map object, and the chains form the result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Navigation;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Navigation
{
    public class TunnelsGenerator : CollidingMapObjectsGenerator, IHasResult<List<TunnelsChain>>
    {
        [GeneratorInject(false)]
        private RoadsGraphGenerator _roadsGraph;

        [GeneratorInject(false)]
        private IPositionMapper _positionMapper;

        private TunnelsConfig _tunnelsConfig;

        private List<TunnelsChain> _tunnelChains;
        private Transform _parent;

        public TunnelsGenerator(TunnelsConfig collidingObjectConfig, MapObjectsHolder mapObjectsHolder) : base(collidingObjectConfig)
        {
            _tunnelsConfig = collidingObjectConfig;
            _parent = mapObjectsHolder.GetParent<Tunnel>();
        }

        protected override Task GenerateAsync(CancellationToken token)
        {
            // ToList makes a new list, which Link empties, so the graph's own road list is left
            // untouched.
            List<RoadData> tunnels = _roadsGraph.GetResult()
                .Where(r => r.IsTunnel).ToList();

            _tunnelChains = TunnelsLinker.Link(tunnels);
            _tunnelChains.ForEach(SpawnTunnel);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Even a chain of a single road gets two tunnels, one at each of its ends.
        /// </summary>
        private void SpawnTunnel(TunnelsChain chain)
        {
            SpawnAtPoint((Vector3)chain.StartingNode.position, (Vector3)chain.SecondNode.position);
            SpawnAtPoint((Vector3)chain.EndingNode.position, (Vector3)chain.SecondLastNode.position);
        }

        private void SpawnAtPoint(Vector3 point, Vector3 nextRoadPoint)
        {
            // The direction points from the neighbouring road point to the end node, with its Y
            // set to 0 by SetY, so the tunnel only turns about the vertical axis.
            var rotation = Quaternion.LookRotation((point - nextRoadPoint).SetY(0));

            Tunnel tunnel = new Tunnel(point, rotation, _positionMapper.MetricUnits, _tunnelsConfig.TunnelPrefab);
            tunnel.GameObjectParent = _parent;

            AddMapObject(tunnel, true);
        }

        protected override MapObjectsGeneratorConfig GetConfig()
        {
            return _tunnelsConfig;
        }

        /// <summary>
        /// Null until GenerateAsync has run.
        /// </summary>
        public new List<TunnelsChain> GetResult()
        {
            return _tunnelChains;
        }
    }
}
