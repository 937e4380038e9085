/*
 * Tile in TMS numbering that wraps a TmsGeoTileCoordinate. It builds children and same-zoom
 * neighbours as new TmsTile instances and produces the Google form through MercatorGrid. Equality
 * and hashing come from the wrapped coordinate, so separate instances for the same tile are
 * interchangeable as keys.
 */
using System;
using MapOperator.Runtime.Geography.Coordinates;

namespace MapOperator.Runtime.Geography.Tiles
{
    /// <summary>
    /// Represent the Mercator Tile System
    /// Check http://wiki.openstreetmap.org/wiki/Slippy_map_tilenames for details
    /// </summary>
    public class TmsTile : GeoTile<TmsTile>
    {
        private readonly TmsGeoTileCoordinate _tmsGeoTileCoordinate;
        
        public TmsTile(TmsGeoTileCoordinate coordinate) : base(coordinate.Tx, coordinate.Ty, coordinate.Zoom)
        {
            _tmsGeoTileCoordinate = coordinate;
        }
        
        public TmsTile(int tx, int ty, int zoom) : base(tx, ty, zoom)
        {
            _tmsGeoTileCoordinate = new TmsGeoTileCoordinate(tx, ty, zoom);
        }
        
        /// <summary>
        /// Get children tiles for current tile
        /// Tile children have zoom+1 then parent and  consis of 4 tiles
        /// </summary>
        /// <returns></returns>
        public override TmsTile[] GetChildren()
        {
            var  zoom= Zoom + 1;
            var children = new TmsTile[4];

            // For tile (3,5) at zoom z, the children are (6,10), (6,11), (7,10) and (7,11) at z +
            // 1, in that order.
            var childTx = _tmsGeoTileCoordinate.Tx * 2;
            var childTy = _tmsGeoTileCoordinate.Ty * 2;
            
            children[0] = new TmsTile(childTx, childTy, zoom);
            children[1] = new TmsTile(childTx, childTy + 1, zoom);
            children[2] = new TmsTile(childTx + 1, childTy, zoom);
            children[3] = new TmsTile(childTx + 1, childTy + 1, zoom);

            return children;
        }

        /// <summary>
        /// Same zoom, with the offsets added directly; indices are not wrapped into the zoom's
        /// range.
        /// </summary>
        public override TmsTile OffsetTile(int xOffset, int yOffset)
        {
            return new TmsTile(Tx + xOffset, Ty + yOffset, Zoom);
        }

        public override TmsGeoTileCoordinate GetTsmCoordinate()
        {
            return _tmsGeoTileCoordinate;
        }

        /// <summary>
        /// Computed on each call rather than stored, unlike the TMS coordinate.
        /// </summary>
        public override GoogleGeoTileCoordinate GetGoogleCoordinate()
        {
            return MercatorGrid.ConvertToGoogleTileCoordinate(_tmsGeoTileCoordinate);
        }

        protected bool Equals(TmsTile other)
        {
            return _tmsGeoTileCoordinate.Equals(other._tmsGeoTileCoordinate);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An instance of another runtime type, including a subclass, never compares equal.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((TmsTile) obj);
        }

        public override int GetHashCode()
        {
            return _tmsGeoTileCoordinate.GetHashCode();
        }
    }
}
