/*
 * Draws one LineRenderer per road from RoadsDataGenerator's result, under the "Road Lines" child.
 * Roads whose type the navigation roads config rejects are skipped, as are bridges and tunnels.
 * Generation runs on the main thread and yields at batch boundaries, growing or shrinking the
 * batch size by the measured frame rate. Each line is raised by the config altitude, and its two
 * end points are pulled back toward their neighbouring point by a metre distance converted to
 * world units once in the constructor. The roads data generator must have run first, or GetResult
 * returns null.
 */
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.MapObjects;
using UnityEngine;

namespace MapOperator.Runtime.Generators
{
    [UsedImplicitly]
    public class RoadsLinesGenerator : Generator
    {
        private readonly RoadsDataGenerator _roadsDataGenerator;
        private readonly RoadsDetailsConfig _config;
        private readonly NavigationConfig _navigationConfig;

        private readonly Transform _roadLinesParent;

        private readonly float _lineDistanceFromIntersection;

        public RoadsLinesGenerator(RoadsDataGenerator roadsDataGenerator,
            RoadsDetailsConfig config, NavigationConfig navigationConfig,
            MapObjectsHolder mapObjectsHolder, IPositionMapper positionMapper)
        {
            _roadsDataGenerator = roadsDataGenerator;
            _config = config;
            _navigationConfig = navigationConfig;

            _roadLinesParent = mapObjectsHolder.GetChild("Road Lines");

            _lineDistanceFromIntersection =
                positionMapper.MetricUnits.MeterToWorldUnits(_config.lineDistanceFromIntersection);
        }

        protected override bool RunOnMainThread => true;

        protected override async Task GenerateAsync(CancellationToken token)
        {
            // Starting batch size; it never drops below 100.
            int maxInstantiatePerFrame = 100;

            var roads = _roadsDataGenerator.GetResult();

            for (int i = 0; i < roads.Count; i++)
            {
                token.ThrowIfCancellationRequested();

                // Batches are counted by road index, skipped roads included. Example at high frame
                // rate: a yield at i=0 raises the size to 200, so the next yield is at i=200,
                // which raises it to 300, and the next is at i=300.
                if (i % maxInstantiatePerFrame == 0)
                {
                    await Task.Yield();

                    // For example, an unscaledDeltaTime of 0.05 gives 20, which is not above 20,
                    // so the batch shrinks by 100 if it is above 100.
                    int numOfFramesPerSec = (int)(1f / Time.unscaledDeltaTime);
                    if (numOfFramesPerSec > 20) maxInstantiatePerFrame += 100;
                    else if (maxInstantiatePerFrame > 100) maxInstantiatePerFrame -= 100;
                }

                RoadData roadData = roads[i];

                if (!_navigationConfig.roadsConfig.ValidRoadType(roadData)) continue;
                if (roadData.IsBridge || roadData.IsTunnel) continue;

                CreateRoadLine(roadData);
            }
        }

        private void CreateRoadLine(RoadData roadData)
        {
            LineRenderer line = Object.Instantiate(_config.LinePrefab, _roadLinesParent);
            line.gameObject.name = $"RoadLine_{roadData.Id}";

            line.positionCount = roadData.Positions.Count;
            var positions = new Vector3[roadData.Positions.Count];
            for (int i = 0; i < roadData.Positions.Count; i++)
            {
                // The first point uses the next point as its neighbour and every other point uses
                // the previous one, so a road needs at least two positions.
                Vector3 neighbourPosition = i == 0 ? roadData.Positions[1] : roadData.Positions[i - 1];

                positions[i] = roadData.Positions[i] + new Vector3(0f, _config.altitude, 0f);

                // Only the two ends are shifted, along the direction toward their neighbour, so
                // the line stops short of the junction. Middle points are only raised.
                if (i == 0 || i == roadData.Positions.Count - 1)
                {
                    Vector3 direction = (neighbourPosition - positions[i]).normalized;
                    positions[i] += direction * _lineDistanceFromIntersection;
                }
            }

            line.SetPositions(positions);
        }
    }
}
