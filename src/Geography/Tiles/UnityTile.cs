/*
 * Couples a Google tile with a Unity grid position. Tx and Ty are Unity grid indices while zoom
 * comes from the Google tile, and a TmsTile is derived once for TMS lookups. The vertical step is
 * negated when moving between Unity and Google indices. World positions scale the grid indices by
 * a tile size, and equality depends only on the Google tile.
 */
using MapOperator.Runtime.Geography.Coordinates;
using UnityEngine;

namespace MapOperator.Runtime.Geography.Tiles
{
    public class UnityTile : GeoTile<UnityTile>
    {
        public GoogleTile GoogleTile { get; }
        private TmsTile TmsTile { get; }
        
        public UnityTile(GoogleTile googleTile, int tx, int ty) : base(tx, ty, googleTile.Zoom)
        {
            GoogleTile = googleTile;
            TmsTile = new TmsTile(GoogleTile.GetTsmCoordinate());
        }

        public override UnityTile[] GetChildren()
        {
            var children = GoogleTile.GetChildren();
            var tileChildren = new UnityTile[4];
            
            var tileTx = Tx * 2;
            var tileTy = Ty * 2;
            
            for (var i = 0; i < children.Length; i++)
            {
                // Each Google child's offset inside its parent is 0 or 1 per axis, and the y
                // offset is swapped because Unity y runs opposite to Google y. For a parent at
                // Unity (1,2) with Google (10,20), child Google (20,40) becomes Unity (2,5) and
                // (20,41) becomes (2,4).
                var childTxOffset = children[i].Tx - GoogleTile.Tx * 2;
                var childTyOffset = children[i].Ty - GoogleTile.Ty * 2;
                
                childTyOffset = childTyOffset == 0 ? childTyOffset + 1 : childTyOffset - 1;
                
                tileChildren[i] = new UnityTile(children[i], tileTx + childTxOffset, tileTy + childTyOffset);
            }

            return tileChildren;
        }

        /// <summary>
        /// A Unity step of +1 in y is a Google step of -1.
        /// </summary>
        public override UnityTile OffsetTile(int xOffset, int yOffset)
        {
            return new UnityTile(
                GoogleTile.OffsetTile(xOffset, -yOffset), 
                Tx + xOffset, 
                Ty + yOffset);
        }

        public override GoogleGeoTileCoordinate GetGoogleCoordinate()
        {
            return GoogleTile.GetGoogleCoordinate();
        }

        public override TmsGeoTileCoordinate GetTsmCoordinate()
        {
            return TmsTile.GetTsmCoordinate();
        }

        public Vector3 GetWorldPosition(float tileSize)
        {
            // Centre of the tile: Tx 2 with tile size 10 gives x 25, where the corner method gives
            // 20.
            var newTx = Tx * tileSize + tileSize / 2;
            var newTy = Ty * tileSize + tileSize / 2;
            
            return new Vector3(newTx, 0, newTy);
        }
        
        public Vector3 GetWorldLeftCornerPosition(float tileSize)
        {
            var newTx = Tx * tileSize;
            var newTy = Ty * tileSize;
            
            return new Vector3(newTx, 0, newTy);
        }

        protected bool Equals(UnityTile other)
        {
            // Compares only the Google tiles, so the same Google tile at different grid positions
            // counts as equal.
            return Equals(GoogleTile, other.GoogleTile);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((UnityTile) obj);
        }

        public override int GetHashCode()
        {
            return GoogleTile?.GetHashCode() ?? 0;
        }
    }
}
