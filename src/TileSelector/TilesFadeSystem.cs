/*
 * Fades the canvas group of a zoom layer in or out to match its grid's visibility. The fade runs
 * as a coroutine on the TileLayers object, and the coroutine is kept per canvas group so that a
 * newer fade can replace it.
 */
using System.Collections;
using System.Collections.Generic;
using MapOperator.Runtime.TileSelector.Grid;
using UnityEngine;

namespace MapOperator.Runtime.TileSelector
{
    public class TilesFadeSystem
    {
        private readonly TileLayers _layers;
        private readonly float _fadeInTime;
        private readonly float _fadeOutTime;
        private readonly Dictionary<CanvasGroup, Coroutine> _fades = new Dictionary<CanvasGroup, Coroutine>();

        public TilesFadeSystem(TileLayers layers, float fadeInTime, float fadeOutTime)
        {
            _layers = layers;
            _fadeInTime = fadeInTime;
            _fadeOutTime = fadeOutTime;
        }

        public void FadeLayer(TileGrid grid)
        {
            var canvas = _layers.GetLayerGroup(grid.StartTile.Zoom);
            // A fade still running on this layer is stopped, so only the newest one writes alpha.
            if (_fades.TryGetValue(canvas, out var running) && running != null)
                _layers.StopCoroutine(running);
            _fades[canvas] = _layers.StartCoroutine(FadeAlpha(grid.IsVisible, canvas));
        }

        /// <summary>
        /// Starts from the current alpha, so a fade that replaces an interrupted one continues from
        /// where it stopped. The loop ends once elapsed time passes the duration, possibly before
        /// the fraction reaches 1, so the exact end value is set afterwards.
        /// </summary>
        private IEnumerator FadeAlpha(bool fadeIn, CanvasGroup canvas)
        {
            var elapsedTime = 0.0f;
            var endValue = fadeIn ? 1 : 0;
            var duration = fadeIn ? _fadeInTime : _fadeOutTime;
            var startValue = canvas.alpha;

            while (elapsedTime <= duration)
            {
                canvas.alpha = Mathf.Lerp(startValue, endValue, elapsedTime / duration);
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            canvas.alpha = endValue;
        }
    }
}
