/*
 * Editor helper on a collider that works with the active pathfinding instance. When the update
 * flag is set in the inspector, the next frame refreshes the graphs inside the collider's bounds
 * and clears the flag. In the scene view it draws the raw segments of each road that has a segment
 * within those bounds.
 */
using System.Collections.Generic;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Generators.Navigation;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;

namespace MapOperator.Runtime.Navigation
{
    [RequireComponent(typeof(Collider))]
    public class GraphUpdated : MonoBehaviour
    {
        public bool update;
        void OnDrawGizmos()
        {
            var bounds = GetComponent<Collider>().bounds;

            // A set, so a road hit by several segments is drawn only once.
            HashSet<RoadData> rds = new HashSet<RoadData>();
            var rbush = AstarPath.active.GetNavGraph<RoadGraph>().RoadSegmentsTree;

            IReadOnlyList<RoadSegment> segments = rbush.Search(bounds.ToRect());
            for (int i = 0; i < segments.Count; i++)
            {
                rds.Add(segments[i].RoadData);
            }

            foreach (var rd in rds)
            {
                foreach (var rs in rd.GetRawSegments(null))
                {
                    bounds.DrawBounds();
                    Gizmos.DrawLine(rs.a.ToVector3XZ(), rs.b.ToVector3XZ());

                }
            }
        }

        void Update()
        {
            if (update)
            {
                AstarPath.active.UpdateGraphs(GetComponent<Collider>().bounds);
                // Cleared so the refresh runs once per time the flag is set.
                update = false;
            }
        }
    }
}
