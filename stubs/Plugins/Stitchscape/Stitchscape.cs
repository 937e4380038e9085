// Stand-in for the Stitchscape terrain-stitching plugin: fills tiles that have no heightmap and blends the heightmaps of neighbouring tiles so shared edges match.
using UnityEngine;

namespace Stitchscape
{
    /// <summary>
    /// A tile of a terrain grid: its heightmap, or null when it still has to be filled.
    /// </summary>
    public interface IStitchTile
    {
        TerrainData TerrainData { get; set; }
    }

    /// <summary>
    /// Works on a grid of tiles whose first index runs east and second index runs south (rows of a
    /// map). Heightmaps are indexed [z, x] as in the engine, z running north, so tile [i, j] meets
    /// tile [i + 1, j] at its column x = res - 1, and tile [i, j + 1] at its row z = 0.
    /// </summary>
    public static class Stitch
    {
        /// <summary>
        /// Gives every tile without a heightmap one made from the edges of its filled neighbours,
        /// each edge weighted by the inverse distance to it. Tiles with no filled neighbour wait for
        /// a later round; a grid with no heightmap at all is returned unchanged.
        /// </summary>
        public static T[,] Autofill<T>(T[,] tiles) where T : class, IStitchTile
        {
            bool filled = true;
            while (filled)
            {
                filled = false;
                for (int i = 0; i < tiles.GetLength(0); i++)
                {
                    for (int j = 0; j < tiles.GetLength(1); j++)
                    {
                        if (tiles[i, j] != null && tiles[i, j].TerrainData == null && Fill(tiles, i, j))
                        {
                            filled = true;
                        }
                    }
                }
            }

            return tiles;
        }

        /// <summary>
        /// Makes the heights of neighbouring tiles equal along their shared edges: both edges take
        /// their mean, and the difference fades into each tile over width (a share of half the
        /// tile) along the curve (1 - d)^power. East-west edges go first, then north-south edges,
        /// which keeps the first ones equal.
        /// </summary>
        public static void StitchTerrains<T>(T[,] tiles, float width, float power) where T : class, IStitchTile
        {
            for (int i = 0; i + 1 < tiles.GetLength(0); i++)
            {
                for (int j = 0; j < tiles.GetLength(1); j++)
                {
                    StitchPair(Data(tiles, i, j), Data(tiles, i + 1, j), true, width, power);
                }
            }

            for (int i = 0; i < tiles.GetLength(0); i++)
            {
                for (int j = 0; j + 1 < tiles.GetLength(1); j++)
                {
                    StitchPair(Data(tiles, i, j + 1), Data(tiles, i, j), false, width, power);
                }
            }
        }

        private static TerrainData Data<T>(T[,] tiles, int i, int j) where T : class, IStitchTile
        {
            return i >= 0 && j >= 0 && i < tiles.GetLength(0) && j < tiles.GetLength(1) ? tiles[i, j]?.TerrainData : null;
        }

        /// <summary>
        /// first lies west of second when alongX is set, else south of it.
        /// </summary>
        private static void StitchPair(TerrainData first, TerrainData second, bool alongX, float width, float power)
        {
            if (first == null || second == null || first.heightmapResolution != second.heightmapResolution)
            {
                return;
            }

            int res = first.heightmapResolution;
            float[,] a = first.GetHeights(0, 0, res, res);
            float[,] b = second.GetHeights(0, 0, res, res);
            int depth = Mathf.Clamp(Mathf.RoundToInt(width * (res - 1) / 2f), 1, (res - 1) / 2);

            for (int s = 0; s < res; s++)
            {
                float ha = alongX ? a[s, res - 1] : a[res - 1, s];
                float hb = alongX ? b[s, 0] : b[0, s];
                float mean = (ha + hb) * 0.5f;

                for (int k = 0; k < depth; k++)
                {
                    float weight = Mathf.Pow(1f - (float)k / depth, power);
                    if (alongX)
                    {
                        a[s, res - 1 - k] += (mean - ha) * weight;
                        b[s, k] += (mean - hb) * weight;
                    }
                    else
                    {
                        a[res - 1 - k, s] += (mean - ha) * weight;
                        b[k, s] += (mean - hb) * weight;
                    }
                }
            }

            first.SetHeights(0, 0, a);
            second.SetHeights(0, 0, b);
        }

        private static bool Fill<T>(T[,] tiles, int i, int j) where T : class, IStitchTile
        {
            TerrainData west = Data(tiles, i - 1, j);
            TerrainData east = Data(tiles, i + 1, j);
            TerrainData north = Data(tiles, i, j - 1);
            TerrainData south = Data(tiles, i, j + 1);
            TerrainData model = west ?? east ?? north ?? south;
            if (model == null)
            {
                return false;
            }

            int res = model.heightmapResolution;
            float[] westEdge = Edge(west, res, true, res - 1);
            float[] eastEdge = Edge(east, res, true, 0);
            float[] northEdge = Edge(north, res, false, 0);
            float[] southEdge = Edge(south, res, false, res - 1);

            var heights = new float[res, res];
            for (int z = 0; z < res; z++)
            {
                for (int x = 0; x < res; x++)
                {
                    float sum = 0f;
                    float weights = 0f;
                    Add(westEdge, z, x + 1, ref sum, ref weights);
                    Add(eastEdge, z, res - x, ref sum, ref weights);
                    Add(northEdge, x, res - z, ref sum, ref weights);
                    Add(southEdge, x, z + 1, ref sum, ref weights);
                    heights[z, x] = sum / weights;
                }
            }

            var data = new TerrainData { heightmapResolution = res };
            data.size = model.size;
            data.SetHeights(0, 0, heights);
            tiles[i, j].TerrainData = data;
            return true;
        }

        /// <summary>
        /// The neighbour's column (alongX) or row at index, or null when the neighbour is missing or
        /// of another resolution.
        /// </summary>
        private static float[] Edge(TerrainData data, int res, bool alongX, int index)
        {
            if (data == null || data.heightmapResolution != res)
            {
                return null;
            }

            float[,] heights = alongX ? data.GetHeights(index, 0, 1, res) : data.GetHeights(0, index, res, 1);
            var edge = new float[res];
            for (int s = 0; s < res; s++)
            {
                edge[s] = alongX ? heights[s, 0] : heights[0, s];
            }

            return edge;
        }

        private static void Add(float[] edge, int index, int distance, ref float sum, ref float weights)
        {
            if (edge == null)
            {
                return;
            }

            float weight = 1f / distance;
            sum += edge[index] * weight;
            weights += weight;
        }
    }
}
