/*
 * Inspector asset for the tiler. It holds zoom limits, the tile pixel size, zoom animation and
 * input sensitivity, and the start zoom. It also holds one TileZoomRange per tile zoom, giving its
 * download margin and the zoom ranges in which it is shown and generated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MapOperator.Runtime.TileSelector
{
    [CreateAssetMenu(menuName = "Configs/Tiler", fileName = "TilerConfig", order = 0)]
    public class TilerConfig : ScriptableObject
    {
        public int minZoom = 10;
        public int maxZoom = 15;
        
        public int selectorZoom = 14;

        public int tileGraphicResolution = 512;

        public float zoomDuration = 0.2f;
        public float zoomSensitivity = 1;
        public float moveSensitivity = 1;

        public float startZoom = 14;

        public List<TileZoomRange> Layers = new List<TileZoomRange>();
    }


    [Serializable]
    public class TileZoomRange
    {
        public int tile = 15;
        public int downloadMargin;
        
        /// <summary>
        /// Here x and y are inclusive lower and upper bounds, checked against the current float
        /// zoom.
        /// </summary>
        public Vector2 zoomToVisibility;
        public Vector2 zoomToGenerate;
    }
}
