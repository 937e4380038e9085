// Stand-in for the map picture tile servers: slippy {z}/{x}/{y}.png and the style server's v1/graphic-tile?tx=&ty=&zoom=&style= and v1/graphic-tile/{style}/{z}_{x}_{y}.png; each answer is a plain PNG computed for the tile (no map renderer).
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using StbImageWriteSharp;

namespace MapOperator.Servers
{
    public static class PictureTileEndpoints
    {
        public const int TileSize = 256;

        /// <summary>The servlet of the style server's requests (RequestSpecification servlet "graphic-tile", version 1).</summary>
        public const string StyleServlet = "/v1/graphic-tile";

        public const string DefaultStyle = "osm";

        public static void Map(WebApplication app)
        {
            app.MapGet("/{z:int}/{x:int}/{y:int}.png", (int z, int x, int y) => Answer(z, x, y, DefaultStyle));
            app.MapGet(StyleServlet, (int? tx, int? ty, int? zoom, string style) =>
                tx.HasValue && ty.HasValue && zoom.HasValue
                    ? Answer(zoom.Value, tx.Value, ty.Value, style)
                    : Results.BadRequest("tx, ty and zoom expected"));
            app.MapGet(StyleServlet + "/{style}/{z:int}_{x:int}_{y:int}.png", (string style, int z, int x, int y) => Answer(z, x, y, style));
        }

        private static IResult Answer(int zoom, int x, int y, string style)
        {
            if (zoom < 0 || zoom > 22 || x < 0 || y < 0 || x >= 1 << zoom || y >= 1 << zoom)
            {
                return Results.NotFound();
            }

            if (string.IsNullOrEmpty(style))
            {
                return Results.BadRequest("style expected");
            }

            return Results.Bytes(Render(zoom, x, y, style), "image/png");
        }

        /// <summary>
        /// The tile's picture: one flat colour that follows from the tile's coordinates and style, a darker
        /// grid every eighth of the tile and a dark one-pixel edge, so neighbouring tiles and their seams can
        /// be told apart.
        /// </summary>
        public static byte[] Render(int zoom, int x, int y, string style)
        {
            (byte r, byte g, byte b) = TileColour(zoom, x, y, style);
            byte[] rgba = new byte[TileSize * TileSize * 4];
            for (int py = 0; py < TileSize; py++)
            {
                for (int px = 0; px < TileSize; px++)
                {
                    bool edge = px == 0 || py == 0 || px == TileSize - 1 || py == TileSize - 1;
                    bool grid = px % (TileSize / 8) == 0 || py % (TileSize / 8) == 0;
                    float shade = edge ? 0.5f : grid ? 0.85f : 1f;
                    int i = (py * TileSize + px) * 4;
                    rgba[i] = (byte)(r * shade);
                    rgba[i + 1] = (byte)(g * shade);
                    rgba[i + 2] = (byte)(b * shade);
                    rgba[i + 3] = 255;
                }
            }

            using (var stream = new MemoryStream())
            {
                new ImageWriter().WritePng(rgba, TileSize, TileSize, ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }

        /// <summary>Hue from the tile's column and row (a checker of neighbouring hues), lightness from zoom and style.</summary>
        public static (byte r, byte g, byte b) TileColour(int zoom, int x, int y, string style)
        {
            float hue = ((x * 5 + y * 3) % 12) / 12f;
            float styleShift = (Math.Abs(StableHash(style)) % 10) / 100f;
            float value = 0.75f + (zoom % 5) * 0.05f - styleShift;
            return Hsv(hue, 0.35f, value);
        }

        private static int StableHash(string text)
        {
            int hash = 17;
            foreach (char c in text)
            {
                hash = unchecked(hash * 31 + c);
            }

            return hash == int.MinValue ? 0 : hash;
        }

        private static (byte, byte, byte) Hsv(float h, float s, float v)
        {
            float c = v * s;
            float hp = h * 6;
            float x = c * (1 - Math.Abs(hp % 2 - 1));
            (float r, float g, float b) = hp < 1 ? (c, x, 0f) : hp < 2 ? (x, c, 0f) : hp < 3 ? (0f, c, x)
                : hp < 4 ? (0f, x, c) : hp < 5 ? (x, 0f, c) : (c, 0f, x);
            float m = v - c;
            return ((byte)((r + m) * 255), (byte)((g + m) * 255), (byte)((b + m) * 255));
        }
    }
}
