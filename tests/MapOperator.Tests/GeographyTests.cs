/*
 * Checks the Web Mercator helpers in three independent facts. The first converts latitude and
 * longitude to metres and back, then to tiles in the TMS and Google numbering. The second checks
 * that the mapper puts a start tile's south-west corner at the Unity origin and converts lengths
 * and speeds to world units. The third checks a tile grid with a one-tile border, its bounds and
 * its alignment. Each fact builds its own objects, so no state is shared between them.
 */
using System;
using MapOperator.Runtime.Geography;
using MapOperator.Runtime.Geography.Coordinates;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Geography.Units;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;
using Xunit;

namespace MapOperator.Tests
{
    public class GeographyTests
    {
        [Fact]
        public void LatitudeAndLongitudeGoThroughMetersToTheTilesOfBothSchemes()
        {
            // GeoCoordinate takes the longitude first and the latitude second.
            var berlin = new GeoCoordinate(new Longitude(13.405), new Latitude(52.52));

            var meters = MercatorGrid.LatLonToMeters(berlin);
            var back = MercatorGrid.MetersToLatLon(meters);
            // Meters are kept as floats, so the round trip holds to about a metre.
            Assert.Equal(52.52, back.Latitude.Lat, 5);
            Assert.Equal(13.405, back.Longitude.Lon, 5);
            // On the equator at longitude 180 the easting equals ORIGIN_SHIFT. A precision of 0
            // compares the rounded values.
            Assert.Equal(MercatorGrid.ORIGIN_SHIFT, MercatorGrid.LatLonToMeters(
                new GeoCoordinate(new Longitude(180), new Latitude(0))).Mx, 0);

            // The tile that contains the point at zoom 14, in TMS numbering.
            var tms = new MercatorGrid(256).LatLonToTile(berlin, 14);
            // In the well-known TMS and Google tile schemes, rows are counted from opposite poles,
            // so only Y changes between the two.
            var google = MercatorGrid.ConvertToGoogleTileCoordinate(tms);
            Assert.Equal(new GoogleGeoTileCoordinate(8802, 5373, 14), google);
            // Converting back to TMS gives the same row, so the two conversions invert each other.
            Assert.Equal(tms.Ty, MercatorGrid.ConvertToTileMapSystemCoordinate(google).Ty);
            // Each zoom level up halves both indices, so two levels up divides them by 4 with
            // integer division. For example, 8802 / 4 = 2200.
            Assert.Equal(new TmsGeoTileCoordinate(tms.Tx / 4, tms.Ty / 4, 12), tms.GetRoot(12));

            // The bounds of the tile must contain the point the tile was computed from.
            var bounds = MercatorGrid.TileLatLonBounds(tms);
            Assert.InRange(52.52, bounds.South, bounds.North);
            Assert.InRange(13.405, bounds.West, bounds.East);
        }

        [Fact]
        public void MapperPutsTheStartingTileAtTheOriginWithItsGroundSize()
        {
            // This is the same zoom-14 tile that holds the point in the first fact.
            var start = new GoogleTile(8802, 5373, 14);
            var mapper = WebMercatorMapper.Create(start, 1);
            var extent = MercatorGrid.TileBounds(start.GetTsmCoordinate());

            // The tile's south-west corner is the mapper's origin.
            Assert.Equal(Vector3.zero, mapper.ToUnitySpace(extent.SouthWest()));
            var south = MercatorGrid.TileLatLonBounds(start.GetTsmCoordinate()).South;
            // The expected ground width is the equatorial circumference times the cosine of the
            // tile's southern latitude, divided by 2^14 tiles per row.
            var groundWidth = 40075016.68557849 * Math.Cos(south * Math.PI / 180) / (1 << 14);
            Assert.Equal(groundWidth, mapper.GetUnityTileSize(start.GetTsmCoordinate()), 1);

            // 36 km/h is 10 m/s, scaled into world units as a length is.
            Assert.Equal(10f, MetricUnits.KmhToMs(36), 4);
            // Because 36 km/h is 10 m/s, its world-unit speed equals the world length of 10
            // metres.
            Assert.Equal(mapper.MetricUnits.MeterToWorldUnits(new Meter(10)), mapper.MetricUnits.KilometersPerHourToWorldUnitsPerSecond(36), 3);

            var point = new Vector3(123.5f, 0, -45.25f);
            // A round trip through geographic metres lands within half a unit of the start point.
            Assert.True(Vector3.Distance(point, mapper.ToUnitySpace(mapper.ToGeoMeterCoordinate(point))) < 0.5f);
        }

        [Fact]
        public void GridWithBorderKeepsBorderTilesOutOfTheVisibleOnes()
        {
            var start = new GoogleTile(8802, 5373, 14);
            // This is a 2 x 2 visible grid with a one-tile border. LeftBottom alignment makes the
            // start tile its lower-left cell.
            var grid = new TileGrid(start, new Vector2Int(2, 2), new Vector2Int(1, 1), TileGridAlignment.LeftBottom);

            // The width is the 2 visible tiles plus 1 border tile on each side, which gives 4.
            Assert.Equal(4, grid.WidthWithBorder);
            // The 4 x 4 tiles with the border, minus the 4 visible ones, leave 12 border tiles.
            Assert.Equal(12, grid.BorderTile.Count);
            // Google rows grow southwards, so (8803, 5372) is one tile east and one north of the
            // start and is visible. (8801, 5374) is one tile west and one south and lies in the
            // border.
            Assert.True(grid.Contains(new GoogleGeoTileCoordinate(8803, 5372, 14)));
            Assert.False(grid.Contains(new GoogleGeoTileCoordinate(8801, 5374, 14)));
            Assert.Contains(grid.BorderTile, t => t.GetGoogleCoordinate().Equals(new GoogleGeoTileCoordinate(8801, 5374, 14)));

            var mapper = WebMercatorMapper.Create(start, 1);
            var size = mapper.GetUnityTileSize(start.GetTsmCoordinate());
            var inner = grid.GetGridBound(mapper);
            var outer = grid.GetGridBound(mapper, true);
            // The visible rect starts at the origin and spans two tiles each way. Including the
            // border adds one tile on every side.
            Assert.Equal(new Rect(0, 0, 2 * size, 2 * size), inner);
            Assert.Equal(new Rect(-size, -size, 4 * size, 4 * size), outer);

            // With RightTop alignment the start tile is the rightmost of three, so the grid
            // reaches two tiles west of the origin.
            var mirrored = new TileGrid(start, new Vector2Int(3, 1), Vector2Int.zero, TileGridAlignment.RightTop);
            Assert.Equal(-2 * size, mirrored.GetGridBound(mapper).x, 2);
        }
    }
}
