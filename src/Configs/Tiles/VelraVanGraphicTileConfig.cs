/*
 * Graphic tile source that sends x, y, zoom and a style as query parameters. It also writes the
 * style into the path, so tiles of different styles get separate folders.
 */
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Providers.Downloaders;
using UnityEngine;

namespace MapOperator.Runtime.Configs.Tiles
{
    public class VelraVanGraphicTileConfig : GraphicTileConfig
    {
        public override URLRequest GetUrlRequest(GoogleTile geoTile)
        {
            // The plain and the texture request share the same parameters and path.
            return new URLRequest(GetURLParameters(geoTile), GetURLDirectory(geoTile));
        }

        public override URLTextureRequest GetUrlTextureRequest(GoogleTile googleTile)
        {
            return 
                new URLTextureRequest(GetURLParameters(googleTile), GetURLDirectory(googleTile));
        }

        public URLParameters GetURLParameters(GoogleTile geoTile)
        {
            return new URLParameters.Builder(RequestSpecification.Request)
                    .AddParameter("tx", geoTile.Tx)
                    .AddParameter("ty", geoTile.Ty)
                    .AddParameter("zoom", geoTile.Zoom)
                    .AddParameter("style", GetStyle(geoTile.Zoom))
                    .AddCustomParameters(RequestSpecification.CustomParameters)
                    .Build();
        }

        private URLDirectory GetURLDirectory(GoogleTile geoTile)
        {
            // Example: zoom 13, tx 4096 and ty 2722 with no configured style give the file
            // "13_4096_2722.png" under the request directory and then "go-maps-city".
            return new URLDirectory.Builder(geoTile.Zoom + "_" + geoTile.Tx
                                           + "_" + geoTile.Ty + ".png")
                    .AddDirectory(RequestSpecification.Request)
                    .AddDirectory(GetStyle(geoTile.Zoom))
                    .Build();
        }

        private string GetStyle(int zoom)
        {
            // A configured style always wins, at every zoom.
            if (!string.IsNullOrEmpty(Style))
            {
                return Style;
            }
            // Zoom 12 and below gives "city-overview"; zoom 13 and above gives "go-maps-city".
            return zoom <= 12 ? "city-overview" : "go-maps-city";
        }
    }
}
