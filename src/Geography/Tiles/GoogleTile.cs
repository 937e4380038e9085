/*
 * Tile in Google numbering that wraps a GoogleGeoTileCoordinate. It builds children and shifted
 * neighbours as new GoogleTile instances and converts to TMS numbering through MercatorGrid.
 * Equality and hashing come from the wrapped coordinate, so separate instances for the same tile
 * match as dictionary keys.
 */
using System;
using MapOperator.Runtime.Geography.Coordinates;

namespace MapOperator.Runtime.Geography.Tiles
{
    public class GoogleTile : GeoTile<GoogleTile>
    {
        private readonly GoogleGeoTileCoordinate _googleGeoTileCoordinate;

        public GoogleTile(GoogleGeoTileCoordinate coordinate) : base(coordinate.Tx, coordinate.Ty, coordinate.Zoom)
        {
            _googleGeoTileCoordinate = coordinate;
        }
        
        public GoogleTile(int tx, int ty, int zoom) : base(tx, ty, zoom)
        {
            _googleGeoTileCoordinate = new GoogleGeoTileCoordinate(tx, ty, zoom);
        }

        /// <summary>
        /// Children are the four tiles at zoom + 1 with doubled indices, ordered x then y: (2x,2y),
        /// (2x,2y+1), (2x+1,2y), (2x+1,2y+1).
        /// </summary>
        public override GoogleTile[] GetChildren()
        {
            var zoom = Zoom + 1;
            
            var children = new GoogleTile[4];

            var childTx = _googleGeoTileCoordinate.Tx * 2;
            var childTy = _googleGeoTileCoordinate.Ty * 2;
            
            children[0] = new GoogleTile(childTx, childTy, zoom);
            children[1] = new GoogleTile(childTx, childTy + 1, zoom);
            children[2] = new GoogleTile(childTx + 1, childTy, zoom);
            children[3] = new GoogleTile(childTx + 1, childTy + 1, zoom);

            return children;
        }

        /// <summary>
        /// Adds the offsets directly at the same zoom; results are not wrapped into the zoom's tile
        /// range.
        /// </summary>
        public override GoogleTile OffsetTile(int xOffset, int yOffset)
        {
            return new GoogleTile(Tx + xOffset, Ty + yOffset, Zoom);
        }

        public override TmsGeoTileCoordinate GetTsmCoordinate()
        {
            return MercatorGrid.ConvertToTileMapSystemCoordinate(_googleGeoTileCoordinate);
        }

        public override GoogleGeoTileCoordinate GetGoogleCoordinate()
        {
            return _googleGeoTileCoordinate;
        }

        protected bool Equals(GoogleTile other)
        {
            return _googleGeoTileCoordinate.Equals(other._googleGeoTileCoordinate);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so a subclass instance never equals a plain
            // GoogleTile.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((GoogleTile) obj);
        }

        public override int GetHashCode()
        {
            return _googleGeoTileCoordinate.GetHashCode();
        }
    }
}
