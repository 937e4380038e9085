using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using UnityEngine;

namespace MapOperator.Runtime.Generators
{
    public partial class StreetNamesGenerator
    {
        /// <summary>
        /// Labels each named road of the road graph once, on its longest segment, at the config's
        /// altitude. Longer roads go first; a road whose label would come within the config's
        /// distance of a label with the same name (another piece of the same street) gets none.
        /// </summary>
        protected override Task GenerateAsync(CancellationToken token)
        {
            List<RoadData> roads = _roadsGraphGenerator.GetResult()
                .Where(r => r.Positions.Count > 1 && r.Tags.TryGetValue("name", out string name) && !string.IsNullOrWhiteSpace(name))
                .OrderByDescending(r => r.Length)
                .ToList();

            for (int i = 0; i < roads.Count; i++)
            {
                token.ThrowIfCancellationRequested();
                AddStreetName(roads[i]);
                Progress = (i + 1f) / roads.Count;
            }

            return Task.CompletedTask;
        }

        private void AddStreetName(RoadData road)
        {
            string name = road.Tags["name"].Trim();
            Segment2 segment = road.GetRawSegments(null).OrderByDescending(s => s.Length).First();
            if (segment.Length <= 0)
            {
                return;
            }

            Vector2 center = segment.Center;
            foreach (StreetName other in _tree.Search(center.FromPosition(_distance * 2)))
            {
                if (other.Name == name && Vector2.Distance(other.Segment.Center, center) < _distance)
                {
                    return;
                }
            }

            // The label lies along the segment and spans the road's width.
            var size = new Vector2(segment.Length, road.GetRoadThickness() * 2);
            var streetName = new StreetName(_config.Prefab, _parent, road.OsmId, name,
                new Vector3(center.x, _config.Altitude, center.y), segment, size, center.FromPosition(segment.Length));
            _tree.Insert(streetName);
            AddMapObject(streetName);
        }
    }
}
