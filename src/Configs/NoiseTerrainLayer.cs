/*
 * Pairs a terrain layer with a 2D noise scale that defaults to (0.003, 0.006).
 */
using System;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    [Serializable]
    public class NoiseTerrainLayer
    {
        public TerrainLayer TerrainLayer;
        public Vector2 NoiseScale = new Vector2(0.003f, 0.006f);
    }
}
