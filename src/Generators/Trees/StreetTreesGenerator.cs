/*
 * Scatters tree positions beside a random share of roads. GenerateAsync picks floor(road count ×
 * percentageOfRoadsToGenerateOn) roads in shuffled order and walks each road's path with one
 * shared PathInterpolator. Every 7 to 10 path units it drops a point, offset to a random side of
 * the road. The points collect in _result, which Positions exposes as XZ coordinates.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Providers;
using MapOperator.Runtime.Utils;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using Pathfinding.Util;
using Unity.Mathematics;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Generators.Trees
{
    internal class StreetTreesGenerator : Generator
    {
        [GeneratorInject(false)] private RoadsDataGenerator _roadsDataGenerator;
        private readonly TreesConfig _config;
        /// <summary>
        /// Not readonly because Unity.Mathematics.Random is a struct whose calls advance its state.
        /// A readonly field would make each call work on a copy, so every draw would repeat.
        /// </summary>
        private Random _random;
        private readonly List<Vector2> _result = new List<Vector2>();

        public IReadOnlyList<Vector2> Positions => _result;


        public StreetTreesGenerator(TreesConfig config, RNGProvider rng)
        {
            _config = config;
            _random = rng.GetRNG(this);
        }

        protected override Task GenerateAsync(CancellationToken token)
        {
            GenerateTreesAtRoads();
            return Task.CompletedTask;
        }

        private void GenerateTreesAtRoads()
        {
            if (_config.percentageOfRoadsToGenerateOn <= 0) return;


            PathInterpolator interpolator = new PathInterpolator();
            List<RoadData> roadData = new List<RoadData>(_roadsDataGenerator.GetResult());
            // Example: 25 roads at 0.3 gives floor(7.5) = 7 roads.
            int count = Mathf.FloorToInt(roadData.Count * _config.percentageOfRoadsToGenerateOn);

            // OrderBy draws one random key per road, which shuffles the list. Take returns every
            // road when count exceeds the list length.
            foreach (RoadData road in roadData.OrderBy(r => _random.NextInt()).Take(count))
                GenerateAtRoad(road, interpolator);
        }

        private void GenerateAtRoad(RoadData roadData, PathInterpolator pathInterpolator)
        {
            // SetPath replaces the path, so one interpolator serves every road in turn.
            pathInterpolator.SetPath(roadData.Positions);
            PathInterpolator.Cursor cursor = pathInterpolator.start;
            // The do-while places at least one tree per road, even when the path is shorter than
            // the first 7 to 10 unit step.
            do
            {
                float distance = _random.NextFloat(7, 10);
                cursor.distance += distance;
                Vector3 position = cursor.position;

                // The offset comes from GetDistanceToEdge on the flattened tangent with 1.3 times
                // the road thickness, so the tree sits beyond the edge rather than on the road.
                var direction = cursor.tangent.ToVector2XZ().GetDistanceToEdge(roadData.GetRoadThickness() * 1.3f)
                    .ToVector3XZ();
                // The side is chosen per tree by coin flip, so neighbouring trees may stand on
                // opposite sides.
                if (_random.NextBool())
                    direction = -direction;
                Vector3 treePosition = position + direction;
                _result.Add(treePosition.ToVector2XZ());
            } while (cursor.remainingDistance > 0);
        }
    }
}
