/*
 * Holds the map's global zoom and builds the tile grids. Create derives one grid per configured
 * tile zoom from a starting tile coordinate, then hands the grids to TilerController, which drives
 * zooming, panning and spawning. Zoom is a static float shared by all code. TilesManager exists
 * only after Create, and TilerViewReady blocks input until then and again after Destroy.
 */
using System.Collections.Generic;
using System.Linq;
using MapOperator.Runtime.TileSelector.Grid;
using UnityEngine;
using GoogleGeoTileCoordinate = MapOperator.Runtime.Geography.Coordinates.GoogleGeoTileCoordinate;

namespace MapOperator.Runtime.TileSelector
{
    [RequireComponent(typeof(TilerController))]
    public class Tiler : MonoBehaviour
    {
        /// <summary>
        /// The cast truncates toward zero, so a zoom of 14.7 gives tile zoom 14.
        /// </summary>
        public static int TileZoom => (int) Zoom;
        public static float Zoom { get; set; } = 14;
        
        public TilesManager TilesManager { get; private set; }
        public TilerController Controller { get; private set; }

        public int TileSize => config.tileGraphicResolution;
        public bool TilerViewReady { get; private set; } = false;
        
        public bool Movement { get; set; } = true;
        
        public static Tiler Instance;
        
        [SerializeField] 
        private TilerConfig config;
        
        private void Awake()
        {
            Controller = GetComponent<TilerController>();
            
            // Only the first instance to wake becomes Instance, and later ones are not replaced
            // into it.
            if (Instance == null)
            {
                Instance = this;
            }
        }
        
        public void Create(GoogleGeoTileCoordinate coords)
        {
            var tileViewport = new List<Vector2>();
            
            // The grids cover every tile zoom listed in config.Layers. An empty list makes Min
            // throw.
            var minZoom = config.Layers.Min(p => p.tile);
            var maxZoom = config.Layers.Max(p => p.tile);
            TilesManager = new TilesManager(minZoom, maxZoom); 
            
            
            for (var z = maxZoom; z >= minZoom; z--)
            {
                // Integer division by 2^(zoom difference) gives the ancestor tile. For example, Tx
                // 101 at zoom 15 becomes 50 at zoom 14 and 25 at zoom 13.
                var tx = (int) (coords.Tx / Mathf.Pow(2, coords.Zoom - z));
                var ty = (int) (coords.Ty / Mathf.Pow(2, coords.Zoom - z));
                var parentCoord = new GoogleGeoTileCoordinate(tx, ty, z);
                
                
                Vector2 sum;
                sum = new Vector2();
                // Every stored offset is halved once per step down in zoom and the halves are
                // summed. An offset recorded at a finer zoom therefore weighs half as much in each
                // coarser grid.
                for (var k = 0; k < tileViewport.Count; k++)
                {
                    tileViewport[k] /= 2;
                    sum += tileViewport[k];
                }

                // The check keeps a zoom from getting a second grid.
                if (!TilesManager.HaveTile(z))
                {
                    TilesManager.AddGrid(new TileGrid(config.tileGraphicResolution, config.tileGraphicResolution, sum, parentCoord.Tx,
                        parentCoord.Ty, z), z);
                }
                
                
                // An odd parent column records -resolution on x, and an odd row records
                // +resolution on y. With 512 and Tx 51 the entry is -512 here, then -256 in the
                // next grid.
                var x = -(float)config.tileGraphicResolution * (parentCoord.Tx % 2);
                var y = (float)config.tileGraphicResolution * (parentCoord.Ty % 2);
                tileViewport.Add(new Vector2(x, y));
            }

            // Create must run before the controller initialises, because the controller reads
            // TilesManager through this component.
            Controller.Init(config.startZoom, coords.Zoom, config, TilesManager);
            TilerViewReady = true;
        }

        public Vector2Int GetCurrentTileCoordinatesUnderMouse(int zoom)
        { 
            var localPoint = Vector2.zero;
            // The mouse position is converted into this RectTransform's local space using the
            // parent canvas's camera, and the layer scale then maps it onto the grid.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, Input.mousePosition, GetComponentInParent<Canvas>().worldCamera, out localPoint);
            var tiles = TilesManager.GetTiles(zoom);

            var scale = Controller.GetCurrentLayerScale(zoom);
            return tiles.GetTileCoordinates(localPoint.x, localPoint.y, scale);
        }

        public void Destroy()
        {
            TilerViewReady = false;
            Controller.Dispose();
        }
    }
}
