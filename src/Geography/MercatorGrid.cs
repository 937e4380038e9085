/*
 * Converts between geographic degrees, spherical Mercator meters, pixel coordinates at a zoom
 * level and tile indices, and mirrors tile rows between the TMS and Google numbering. The instance
 * methods depend on TileSize through the resolution table built in the constructor. The degree,
 * tile-bound and row-flip conversions are static and use only ORIGIN_SHIFT or the world width in
 * meters. LatLonToTile chains degrees to meters, meters to pixels and pixels to a tile.
 * TileLatLonBounds goes the other way, from a tile to its meter corners and then to degrees.
 */
using MapOperator.Runtime.Geography.Coordinates;
using MapOperator.Runtime.Geography.Units;
using UnityEngine;

namespace MapOperator.Runtime.Geography
{
    public class MercatorGrid
    {
        /// <summary>
        /// Half the world width in meters on the Mercator plane, so meter coordinates run from
        /// -ORIGIN_SHIFT to +ORIGIN_SHIFT on both axes, and the pixel origin sits at the south-west
        /// corner.
        /// </summary>
        public const double ORIGIN_SHIFT = 20037508.342789244;
        
        private readonly double _initialResolution;
        public readonly float TileSize;
        
        /// <summary>
        /// With a tile size of 1, one pixel spans a whole tile, so pixel coordinates count tiles.
        /// </summary>
        public static readonly MercatorGrid IdentityGrid = new MercatorGrid(1);

        public MercatorGrid(float tileSize)
        {
            TileSize = tileSize;
            // Meters per pixel at zoom 0, where one tile spans the world; with TileSize 256 this
            // is about 156543.03, and the cached quotients below halve it once per zoom step.
            _initialResolution = 2 * ORIGIN_SHIFT / TileSize;
            
            _initResDivine2 = _initialResolution / 2;
            _initResDivine4 = _initialResolution / 4;
            _initResDivine8 = _initialResolution / 8;
            _initResDivine16 = _initialResolution / 16;
            _initResDivine32 = _initialResolution / 32;
            _initResDivine64 = _initialResolution / 64;
            
            _initResDivine16384 = _initialResolution / 16384;
            _initResDivine2048 = _initialResolution / 2048;
            _initResDivine32768 = _initialResolution / 32768;
        }
        
        

        /// <summary>
        /// Inverse of MetersToPixels: scales by the zoom's meters per pixel, then moves the origin
        /// back to the map centre.
        /// </summary>
        public GeoMetersCoordinates PixelsToMeters(GeoPixelCoordinate geoPixelCoordinate, int zoom)
        {
            var res = Resolution(zoom);
            var mx = geoPixelCoordinate.Px * res - ORIGIN_SHIFT;
            var my = geoPixelCoordinate.Py * res - ORIGIN_SHIFT;
            return new GeoMetersCoordinates(mx, my);
        }

        /// <summary>
        /// Shifts meters so the south-west corner becomes 0 and divides by meters per pixel; at
        /// zoom 0 with TileSize 256, Mx = 0 gives Px ≈ 128, the middle of the single tile.
        /// </summary>
        public GeoPixelCoordinate MetersToPixels(GeoMetersCoordinates metersCoordinates, int zoom)
        {
            var res = Resolution(zoom);          
            var px = (metersCoordinates.Mx + ORIGIN_SHIFT) / res;
            var py = (metersCoordinates.My + ORIGIN_SHIFT) / res;
            return new GeoPixelCoordinate(px, py);
        }

        public TmsGeoTileCoordinate PixelsToTile(GeoPixelCoordinate geoPixelCoordinate, int zoom)
        {
            // Ceiling minus one puts a pixel lying exactly on a tile edge into the lower tile:
            // with TileSize 256, Px 300 gives 1, Px 256 gives 0 and Px 0 gives -1; zoom is only
            // stored on the result.
            var tx = (int)(System.Math.Ceiling(System.Convert.ToDouble(geoPixelCoordinate.Px / TileSize)) - 1);
            var ty = (int)(System.Math.Ceiling(System.Convert.ToDouble(geoPixelCoordinate.Py / TileSize)) - 1);
            return new TmsGeoTileCoordinate(tx, ty, zoom);
        }

        public TmsGeoTileCoordinate MetersToTile(GeoMetersCoordinates metersCoordinates, int zoom)
        {
            var p = MetersToPixels(metersCoordinates, zoom);
            return PixelsToTile(p, zoom);
        }
        
        /// <summary>
        /// TileSize matters only in the meters-to-pixels step; the degree conversion is static.
        /// </summary>
        public TmsGeoTileCoordinate LatLonToTile(GeoCoordinate geoCoordinate, int zoom)
        {
            var m = LatLonToMeters(geoCoordinate);           
            return MetersToTile(m, zoom);
        }

        public class GeoExtent
        {
            public double North { get; set; }
            public double South { get; set; }
            public double East { get; set; }
            public double West { get; set; }

            public GeoMetersCoordinates SouthWest() { return new GeoMetersCoordinates(West, South); }
            public GeoMetersCoordinates NorthWest () { return new GeoMetersCoordinates(West,North); }
            public GeoMetersCoordinates NorthEast() { return new GeoMetersCoordinates(East, North); }
            public GeoMetersCoordinates SouthEast () { return new GeoMetersCoordinates(East,South); }
        }
        
        #region Converters
        /// <summary>
        /// Longitude scales linearly to meters; latitude goes through the Mercator stretch
        /// ln(tan(45° + lat/2)), converted back to degrees before scaling, so latitude 0 maps to 0
        /// and values nearing ±90 grow without bound.
        /// </summary>
        public static GeoMetersCoordinates LatLonToMeters(GeoCoordinate geoCoordinate)
        {
            var mx = geoCoordinate.Longitude * ORIGIN_SHIFT / 180.0;
            var my = System.Math.Log(System.Math.Tan((90 + geoCoordinate.Latitude.Lat) * System.Math.PI / 360.0)) / (System.Math.PI / 180.0);
            my *= ORIGIN_SHIFT / 180.0;
            return new GeoMetersCoordinates(mx.Lon, my);
        }
        
        public static GeoCoordinate MetersToLatLon(GeoMetersCoordinates geoMetersCoordinates)
        {
            var mx = geoMetersCoordinates.Mx / ORIGIN_SHIFT * 180.0;
            var my = geoMetersCoordinates.My / ORIGIN_SHIFT * 180.0;
            // Undoes the Mercator stretch: my = 0 gives 0 degrees, and ±ORIGIN_SHIFT gives about
            // ±85.05 degrees.
            my = 180 / System.Math.PI * (2 * System.Math.Atan(System.Math.Exp(my * System.Math.PI / 180.0)) - System.Math.PI / 2.0);
            return new GeoCoordinate(new Longitude(mx), new Latitude(my));
        }
        
        public static GoogleGeoTileCoordinate ConvertToGoogleTileCoordinate(
            TmsGeoTileCoordinate geoTileCoordinate)
        {
            var tx = geoTileCoordinate.Tx;
            // TMS rows count from the south and Google rows from the north, so the row is mirrored
            // within the 2^zoom rows: at zoom 2, row 0 becomes 3.
            var ty = System.Convert.ToInt32(System.Math.Pow(2, geoTileCoordinate.Zoom) - 1 - geoTileCoordinate.Ty);
            return new GoogleGeoTileCoordinate(tx, ty, geoTileCoordinate.Zoom);
        }

        public static TmsGeoTileCoordinate ConvertToTileMapSystemCoordinate(GoogleGeoTileCoordinate geoTileCoordinate)
        {
            var tx = geoTileCoordinate.Tx;
            // Same mirror as ConvertToGoogleTileCoordinate, so applying both returns the starting
            // row.
            var ty = System.Convert.ToInt32(System.Math.Pow(2, geoTileCoordinate.Zoom) - 1 - geoTileCoordinate.Ty);
            return new TmsGeoTileCoordinate(tx, ty, geoTileCoordinate.Zoom);
        }
        #endregion
        
        #region Resolutions methods
        
        /// <summary>
        /// Cached quotients of the zoom-0 resolution for the zoom levels listed in the Resolution
        /// switch.
        /// </summary>
        private readonly double _initResDivine2;
        private readonly double _initResDivine4;
        private readonly double _initResDivine8;
        private readonly double _initResDivine16;
        private readonly double _initResDivine32;
        private readonly double _initResDivine64;
        private readonly double _initResDivine2048;
        private readonly  double _initResDivine16384;
        private readonly double _initResDivine32768;
        
        public double Resolution(int zoom)
        {
            //Resolution (meters/pixel) for given zoom level (measured at Equator)
            switch (zoom)
            {
                case 15: return _initResDivine32768;
                case 14: return _initResDivine16384;
                case 11: return _initResDivine2048;


                case 1: return _initResDivine2; 
                case 2: return _initResDivine4;
                case 3: return _initResDivine8;
                case 4: return _initResDivine16;
                case 5: return _initResDivine32;
                case 6: return _initResDivine64;
                // Other zoom levels divide by 2^zoom, computed as an int shift.
                default: return _initialResolution / (1 << zoom);
            }
        }
        
        #endregion
        
        #region Tiles

        /// <summary>
        /// Tile bounds ignore TileSize, because a tile's width in meters is the world width divided
        /// by 2^zoom; at zoom 1, tile (0,0) spans -ORIGIN_SHIFT to 0 on both axes, the south-west
        /// quarter.
        /// </summary>
        public static GeoExtent TileBounds(TmsGeoTileCoordinate geoTile)
        {
            var min = TmsToMeters(geoTile);
            // TMS rows grow northward, so the tile one column east and one row north has its
            // south-west corner at this tile's north-east corner.
            var max = TmsToMeters(new TmsGeoTileCoordinate(geoTile.Tx + 1, geoTile.Ty + 1, geoTile.Zoom));
            return new GeoExtent
            {
                North = max.My,
                South = min.My,
                East = max.Mx,
                West = min.Mx
            };
        }

        /// <summary>
        /// Converts the meter corners to degrees; at zoom 1, tile (0,0) gives West -180, East 0,
        /// South about -85.05 and North 0.
        /// </summary>
        public static GeoExtent TileLatLonBounds(TmsGeoTileCoordinate geoTile)
        {
            var b = TileBounds(geoTile);
            
           
            var min = MetersToLatLon(new GeoMetersCoordinates(b.West, b.South));
            var max = MetersToLatLon(new GeoMetersCoordinates(b.East, b.North));
           
            return new GeoExtent
            {
                North = max.Latitude.Lat,
                South = min.Latitude.Lat,
                East = max.Longitude.Lon,
                West = min.Longitude.Lon
            };
        }
        
        public static float GetTileSize(TmsGeoTileCoordinate geoTile,float meterPerUnit = 1)
        {            
            var realTileSize = TileLatLonBounds(geoTile);
           
            float latitude = (float)realTileSize.South;
            // Ground width of the tile at its southern edge, computed in float: the equator length
            // times the cosine of the latitude, divided by 2^zoom; at zoom 1, tile (0,1) has its
            // south edge at latitude 0, which gives about 20037508.
            float realSizeInMeters = (float)(40075016.68557849 * Mathf.Cos(Mathf.Deg2Rad * latitude)) / Mathf.Pow(2, geoTile.Zoom);

            // Returns the square root of that width scaled by meterPerUnit, so the example above
            // gives about 4476 when meterPerUnit is 1.
            return Mathf.Sqrt(realSizeInMeters)* meterPerUnit;
        }

        public static GeoMetersCoordinates TmsToMeters(TmsGeoTileCoordinate geoTile)
        {
            // Meters per tile at this zoom; 40075016.68557849 is twice ORIGIN_SHIFT, the world
            // width.
            var initialResolution = 40075016.68557849 / (1 << geoTile.Zoom);
            var mx = geoTile.Tx * initialResolution - ORIGIN_SHIFT;
            var my = geoTile.Ty * initialResolution - ORIGIN_SHIFT;

            return new GeoMetersCoordinates(mx, my);
        }
        
        #endregion
    }
}
