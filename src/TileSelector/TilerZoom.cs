/*
 * Animates zoom changes. ZoomTiler clamps the target zoom, switches layer visibility for the new
 * zoom at once, and starts a coroutine on the layers component to scale every layer over the
 * configured duration. Tiler.Zoom keeps the old value until the animation and a short realtime
 * pause finish, then IsZooming clears and the callback runs. Requires Tiler.Instance with its
 * TilesManager already built.
 */
using System.Collections;
using MapOperator.Runtime.TileSelector.Grid;
using UnityEngine;

namespace MapOperator.Runtime.TileSelector
{
    

    public class TilerZoom
    {
        public bool IsZooming;
        
        private readonly TileLayers _layers;
        private readonly TilerConfig _tilerConfig;
        
        public TilerZoom(TileLayers layers, TilerConfig tilerConfig)
        {
            _layers = layers;
            _tilerConfig = tilerConfig;
        }
        
        public void ZoomTiler(float value, System.Action onFinish)
        {
            // If the clamped zoom equals the current one, the method returns without calling
            // onFinish.
            var newZoom = Mathf.Clamp(Tiler.Zoom + value, _tilerConfig.minZoom, _tilerConfig.maxZoom);
            if (newZoom.Equals(Tiler.Zoom))
                return;
            
            
            foreach (var layer in _tilerConfig.Layers)
            {
                var isInRange = newZoom >= layer.zoomToVisibility.x && newZoom <= layer.zoomToVisibility.y;
                var tiles = Tiler.Instance.TilesManager.GetTiles(layer.tile);
                // Only layers whose visibility actually changes are told to change, so layers
                // already in the right state get no visibility change.
                if (isInRange.Equals(tiles.IsVisible))
                    continue;
                
                tiles.ChangeVisibility(isInRange);
            }
           
            IsZooming = true;

            // The coroutine runs on the TileLayers component because this class is not a
            // MonoBehaviour.
            _layers.StartCoroutine(LerpZoom(Tiler.Zoom, newZoom, onFinish));
        }

        private IEnumerator LerpZoom(float startValue, float endValue, System.Action onFinish)
        {
            float elapsedTime = 0f;
            float duration = _tilerConfig.zoomDuration;

            while (elapsedTime < duration)
            {
                RefreshLayersScale(Mathf.LerpUnclamped(startValue, endValue, (elapsedTime / duration)));
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            // The loop ends before t reaches 1, so the scales are set to the target zoom here.
            RefreshLayersScale(endValue);
            
            // Being realtime, this pause runs even when Time.timeScale is zero, unlike the lerp
            // loop, which depends on deltaTime.
            yield return new WaitForSecondsRealtime(0.2f);
            
            Tiler.Zoom = endValue;
            
            IsZooming = false;
            onFinish?.Invoke();
        }
        
        /// <summary>
        /// Each layer gets scale 2^(zoom - i). At zoom 14, layer 15 gets 0.5, layer 14 gets 1 and
        /// layer 12 gets 4, so all layers show the same ground at the same size.
        /// </summary>
        private void RefreshLayersScale(float zoom)
        {
            for (var i = _layers.MinLayer; i <= _layers.MaxLayer; i++)
            {
                var scale = 1f;
                if (i >= zoom)
                {
                    scale = 1 / Mathf.Pow(2, i - zoom);
                }
                else
                {
                    scale = Mathf.Pow(2, zoom - i);
                }
                
                _layers.GetLayer(i).localScale = new Vector3(scale, scale, 1);
            }
        }
    }
}
