/*
 * Builds one canvas layer per tile zoom and keys each by its zoom. Each layer has a child
 * "moveOffset" object, and tiles sit under that child so panning a zoom shifts one transform
 * instead of every tile. Other classes scale the layer itself for zoom, change its CanvasGroup for
 * fading, and move the child for panning.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MapOperator.Runtime.TileSelector
{
    [RequireComponent(typeof(TilesFadeController))]
    public class TileLayers : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup layerPref;
        [SerializeField]
        private RectTransform container;
        
        public int MinLayer { get; private set; }
        public int MaxLayer { get; private set; }
        
        private readonly Dictionary<int, CanvasGroup> _layers = new Dictionary<int, CanvasGroup>();
        private readonly Dictionary<int, RectTransform> _move = new Dictionary<int, RectTransform>();

        public void Init(int minZoom, int maxZoom)
        {
            // Clearing first lets Init be called again without leaving the old layers behind.
            Clear();
            
            MinLayer = minZoom;
            MaxLayer = maxZoom;
            
            for (var i = maxZoom; i >= minZoom; i--)
            {
                var layer = Instantiate(layerPref, container.transform);
                // The loop runs from max zoom down and each new layer becomes the first sibling.
                // With zooms 10 to 15 the final order is Layer_10 through Layer_15, so the finest
                // zoom is drawn on top.
                layer.transform.SetAsFirstSibling();
                layer.gameObject.name = $"Layer_{i}";
                _layers[i] = layer;

                var move = Instantiate(layerPref, layer.transform);
                move.gameObject.name = "moveOffset";
                
                _move[i] = move.transform as RectTransform;
            }
        }

        /// <summary>
        /// Destroying a layer also removes its moveOffset child, so only _layers needs iterating,
        /// but both dictionaries must be emptied.
        /// </summary>
        public void Clear()
        {
            foreach (var layer in _layers)
            {
                Destroy(layer.Value.gameObject);
            }
            _layers.Clear();
            _move.Clear();
        }
        
        /// <summary>
        /// Throws KeyNotFoundException for any zoom outside the range passed to Init, and so do the
        /// other getters.
        /// </summary>
        public RectTransform GetLayer(int zoom)
        {
            return _layers[zoom].transform as RectTransform;
        }
        
        public RectTransform GetMoveLayer(int zoom)
        {
            return _move[zoom];
        }

        public CanvasGroup GetLayerGroup(int zoom)
        {
            return _layers[zoom];
        }
    }
}
