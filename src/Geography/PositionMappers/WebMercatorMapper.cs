/*
 * Converts between Mercator meters and Unity space. It subtracts a starting point so that point
 * sits at the Unity origin, then scales the meter offsets by TileSize divided by the zoom's
 * resolution. The factory methods put that origin at the south-west corner of a starting tile, and
 * they take the grid's tile size either as given or derived from a meters-per-unit value.
 */
using MapOperator.Runtime.Geography.Coordinates;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Geography.PositionMappers
{
    public class WebMercatorMapper : IPositionMapper
    {
        private readonly MercatorGrid _mercatorGrid;
        private readonly double _resolution;
        private readonly GeoMetersCoordinates _startingGeoMetersCoordinates;

        public MetricUnits MetricUnits { get; set; }

        public WebMercatorMapper(GeoMetersCoordinates startingGeoMetersCoordinates, MercatorGrid mercatorGrid, int zoom)
        {
            _startingGeoMetersCoordinates = startingGeoMetersCoordinates;
            _mercatorGrid = mercatorGrid;
            _resolution = mercatorGrid.Resolution(zoom);
            
            // Must run after the starting point is assigned, since the scale is computed from it.
            MetricUnits = new MetricUnits(mercatorGrid, zoom, GetMeterScaleBaseOnGeoCoordinate());
        }
        
        public Vector3 ToUnitySpace(GeoMetersCoordinates geoMetersCoordinates)
        {
            // With TileSize 256 and resolution 100, a point 50 m east of the start lands at x =
            // 256 * 50 / 100 = 128. Points west or south of the start get negative values.
            var x = _mercatorGrid.TileSize * (geoMetersCoordinates.Mx - _startingGeoMetersCoordinates.Mx) / _resolution;
            var z = _mercatorGrid.TileSize * (geoMetersCoordinates.My - _startingGeoMetersCoordinates.My) / _resolution;
            
            return new Vector3((float)x, 0, (float)z);
        }

        public float GetUnityTileSize(TmsGeoTileCoordinate coordinate)
        {
            var currentTileExtent = MercatorGrid.TileBounds(coordinate);
            return (ToUnitySpace(currentTileExtent.SouthEast()) - ToUnitySpace(currentTileExtent.SouthWest())).x;
        }

        public GeoMetersCoordinates ToGeoMeterCoordinate(Vector3 position)
        {
            // Inverse of ToUnitySpace; the result passes through float, so a round trip can drift
            // by float rounding.
            var mX = position.x * _resolution / _mercatorGrid.TileSize + _startingGeoMetersCoordinates.Mx;
            var mY = position.z * _resolution / _mercatorGrid.TileSize + _startingGeoMetersCoordinates.My;
            return new GeoMetersCoordinates(mX, mY);
        }

        public static WebMercatorMapper CreateWithCustomSize(GoogleTile startingTile, float tileSize)
        {
            var mercatorGrid = new MercatorGrid(tileSize);

            return new WebMercatorMapper(MercatorGrid.TileBounds(startingTile.GetTsmCoordinate()).SouthWest(),
                mercatorGrid, startingTile.Zoom);
        }
        
        public static WebMercatorMapper Create(GoogleTile startingTile, float meterPerUnit)
        {
            var tileSize = MercatorGrid.GetTileSize(startingTile.GetTsmCoordinate(), meterPerUnit);
            return CreateWithCustomSize(startingTile, tileSize);
        }

        private float GetMeterScaleBaseOnGeoCoordinate()
        {
            var geoCoordinate = MercatorGrid.MetersToLatLon(_startingGeoMetersCoordinates);
            // Returns 1 / cos(latitude), with the cosine clamped to at least 0.001. Latitude 60°
            // gives 2, and the value never exceeds 1000 near the poles.
            return 1 / Mathf.Max(Mathf.Cos((float)(geoCoordinate.Latitude.Lat * Mathf.Deg2Rad)), 0.001f);
        }

        public MercatorGrid GetMercatorGrid()
        {
            return _mercatorGrid;
        }
    }
}
