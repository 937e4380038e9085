/*
 * Caches raw navigation bytes for one pairing of tile grid and generation. Bytes pass through
 * untouched, every version is accepted, and the cache file name joins the string forms of the grid
 * and the generation. The class builds no requests; it covers only the cache handling its
 * interface needs.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Generators;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.ResultHandlers.Interfaces;

namespace MapOperator.Runtime.ResultHandlers
{
    public class NavigationCacheResultHandler : ICacheResultHandler<byte[]>
    {
        private readonly GenerationID _generationID;
        private readonly TileGrid _tileGrid;

        public NavigationCacheResultHandler(GenerationID generationID, TileGrid tileGrid,
                                            CacheParameters cacheParameters)
        {
            _generationID = generationID;
            _tileGrid = tileGrid;
            CacheParameters = cacheParameters;
        }

        public CacheParameters CacheParameters { get; }

        public string GetFileName()
        {
            // A different string form of either the grid or the generation id gives a different
            // name, so each pairing gets its own file.
            return CacheParameters.GetFileName($"{this._tileGrid}{this._generationID.ToString()}");
        }

        public Task<byte[]> ProcessBytes(byte[] bytes, CancellationToken cancellationToken)
        {
            // No copy is made; the caller gets back the same array.
            return Task.FromResult(bytes);
        }

        public ValueTask<bool> ValidVersion(byte[] obj)
        {
            return new ValueTask<bool>(true);
        }
    }
}
