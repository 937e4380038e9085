/*
 * Handles a lat/lon city-suggestion request. It sends a request built from the URL parameters
 * alone and decodes either the reply or cached bytes as JSON into LatLonCitySuggestions. A result
 * is accepted only when it is present and not marked Error. The id is used only to derive the
 * cache file name, and RepeatNum is stored for the caller and can be changed after construction.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Providers;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.ResultHandlers.Interfaces;
using MapOperator.Runtime.Serializers.Generic;

namespace MapOperator.Runtime.ResultHandlers
{
    public class CitySuggestionLatLonResultHandler : IResultHandler<LatLonCitySuggestions>
    {
        private readonly string _id;
        private readonly ISerializer _serializer;
        private readonly URLParameters _url;
        
        public CitySuggestionLatLonResultHandler(string id, URLParameters url,
                                              CacheParameters cacheParameters,int repeatNum)
        {
            _id = id;
            _url = url;
            _serializer = new StandardJsonSerializer();
            RepeatNum = repeatNum;
            CacheParameters = cacheParameters;
        }

        public CacheParameters CacheParameters { get; }
        public int RepeatNum { get; set; }

        public Task<LatLonCitySuggestions> ProcessURLResponse(URLResponse response, CancellationToken cancellationToken)
        {
            // Network replies and cached bytes go through the same synchronous JSON decode,
            // wrapped in an already completed task.
            return Task.FromResult(_serializer.Deserialize<LatLonCitySuggestions>(response.Data));
        }

        public async ValueTask<bool> ValidateResult(LatLonCitySuggestions result)
        {
            // A reply that parsed but reports ResponseStatus.Error is rejected just like a missing
            // one.
            return result != null && result.status != ResponseStatus.Error;
        }

        public URLRequest GetURLRequest()
        {
            // No directory is passed, unlike the tile stats request, which supplies one.
            return new URLRequest(_url, null);
        }

        public string GetFileName()
        {
            return CacheParameters.GetFileName(_id);
        }

        public Task<LatLonCitySuggestions> ProcessBytes(byte[] bytes, CancellationToken cancellationToken)
        {
            return Task.FromResult(_serializer.Deserialize<LatLonCitySuggestions>(bytes));
        }
    }
}
