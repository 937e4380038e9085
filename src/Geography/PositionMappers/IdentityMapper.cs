/*
 * Maps meter coordinates straight onto Unity space with no offset or scale: Mx becomes x, My
 * becomes z, and height is always zero. ToGeoMeterCoordinate reads x and z back, so the tile size
 * it reports is the tile's east-west width in meters.
 */
using MapOperator.Runtime.Geography.Coordinates;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Geography.PositionMappers
{
    public class IdentityMapper : IPositionMapper
    {
        /// <summary>
        /// Defaults to a grid of tile size 1 at zoom 14 with a scale of 1.
        /// </summary>
        public MetricUnits MetricUnits { get; set; } = new(new MercatorGrid(1), 14, 1);

        public float GetUnityTileSize(TmsGeoTileCoordinate coordinate)
        {
            var bounds = MercatorGrid.TileBounds(coordinate);
            return (ToUnitySpace(bounds.SouthEast()) - ToUnitySpace(bounds.SouthWest())).x;
        }

        public GeoMetersCoordinates ToGeoMeterCoordinate(Vector3 position)
        {
            return new GeoMetersCoordinates(position.x, position.z);
        }

        public Vector3 ToUnitySpace(GeoMetersCoordinates geoMetersCoordinates)
        {
            return new Vector3(geoMetersCoordinates.Mx, 0, geoMetersCoordinates.My);
        }
    }
}
