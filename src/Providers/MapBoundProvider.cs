/*
 * Computes the tile grid's bound once at construction, through the given position mapper, and
 * returns that same rectangle on every GetBound call.
 */
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Utils;
using UnityEngine;

namespace MapOperator.Runtime.Providers
{
    public class MapBoundProvider : IMapBoundProvider
    {
        private readonly Rect _bound;
        
        public MapBoundProvider(TileGrid tileGrid, IPositionMapper positionMapper)
        {
            _bound = tileGrid.GetGridBound(positionMapper, false);
        }
        
        public Rect GetBound()
        {
            return _bound;
        }
    }
}
