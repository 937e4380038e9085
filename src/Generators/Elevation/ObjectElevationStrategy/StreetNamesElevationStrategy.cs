/*
 * Lays street name labels onto the terrain. Each label is raised by the height under it and turned
 * to follow the slope of its segment from a to b, using the terrain heights at both ends.
 */
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Elevation.ObjectElevationStrategy
{
    public class StreetNamesElevationStrategy : IObjectElevationStrategy
    {
        /// <summary>
        /// Objects other than street names are ignored without logging. If any of the three height
        /// lookups fails, the label keeps both its position and its rotation.
        /// </summary>
        public void Elevate(MapObject mapObject, MergedElevationGenerator elevation)
        {
            if (mapObject is not StreetName streetName)
            {
                return;
            }

            if (!elevation.GetElevationForPoint(streetName.GameObject.transform.position, out float height))
            {
                return;
            }

            if (!elevation.GetElevationForPoint(streetName.Segment.a.ToVector3XZ(), out float heightA))
            {
                return;
            }

            if (!elevation.GetElevationForPoint(streetName.Segment.b.ToVector3XZ(), out float heightB))
            {
                return;
            }

            Vector3 v1 = new Vector3(streetName.Segment.a.x, heightA, streetName.Segment.a.y);
            Vector3 v2 = new Vector3(streetName.Segment.b.x, heightB, streetName.Segment.b.y);
            var rotation = Quaternion.LookRotation((v2 - v1).normalized);
            // The look rotation along the sloped segment is multiplied on the right by a fixed
            // Euler(90, 0, 90) turn, so that turn is applied in the label's own frame.
            rotation *= Quaternion.Euler(90, 0, 90);

            // The height is added to the current Y, as the other strategies do, not assigned.
            streetName.GameObject.transform.position += new Vector3(0, height, 0);
            streetName.GameObject.transform.rotation = rotation;
        }
    }
}
