/*
 * Builds graphic tile requests from a path alone, with no query parameters. The path is made from
 * the tile's zoom, x and y, and ends in a .png file.
 */
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Providers.Downloaders;

namespace MapOperator.Runtime.Configs.Tiles
{
    public class OSMGraphicTileConfig : GraphicTileConfig
    {
        public override URLRequest GetUrlRequest(GoogleTile geoTile)
        {
            // Passes null parameters, so the request consists of the path only.
            return new URLRequest(null, GetDirectoryRequest(geoTile));
        }

        public override URLTextureRequest GetUrlTextureRequest(GoogleTile googleTile)
        {
            return new URLTextureRequest(null, GetDirectoryRequest(googleTile));
        }

        public URLDirectory GetDirectoryRequest(GoogleTile geoTile)
        {
            // Example: zoom 12, tx 2048 and ty 1361 give the file "1361.png" with directories "12"
            // and then "2048".
            return new URLDirectory.Builder(geoTile.Ty + ".png")
                    .AddDirectory(geoTile.Zoom.ToString())
                    .AddDirectory(geoTile.Tx.ToString())
                    .Build();
        }
    }
}
