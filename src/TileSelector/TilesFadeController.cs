/*
 * Connects grid visibility changes to fading. On Start it builds a TilesFadeSystem for the layers
 * with the configured fade times and subscribes it to TileGrid.VisibilityChanged.
 */
using MapOperator.Runtime.TileSelector.Grid;
using UnityEngine;

namespace MapOperator.Runtime.TileSelector
{
    public class TilesFadeController : MonoBehaviour
    {
        [SerializeField] 
        private TileLayers layers;
        [SerializeField] 
        private float fadeInTime = 1;
        [SerializeField] 
        private float fadeOutTime = 1;

        private TilesFadeSystem _fadeSystem;

        private void Start()
        {
            _fadeSystem = new TilesFadeSystem(layers, fadeInTime, fadeOutTime);
            // The static event holds this handler until this component is destroyed.
            TileGrid.VisibilityChanged += _fadeSystem.FadeLayer;
        }

        private void OnDestroy()
        {
            // The null check covers an object destroyed before Start ran, when nothing was
            // subscribed.
            if (_fadeSystem != null)
                TileGrid.VisibilityChanged -= _fadeSystem.FadeLayer;
        }
    }
}
