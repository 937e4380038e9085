/*
 * Handles a city-suggestion request the same way CitySuggestionLatLonResultHandler does, except
 * that the decoded CitySuggestions is accepted whenever it is non-null, with no status check. It
 * sends the URL parameters without a directory and decodes both network replies and cached bytes
 * as JSON. The cache file name comes from the id through CacheParameters.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Providers;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.ResultHandlers.Interfaces;
using MapOperator.Runtime.Serializers.Generic;

namespace MapOperator.Runtime.ResultHandlers
{
    public class CitySuggestionResultHandler : IResultHandler<CitySuggestions>
    {
        private readonly string _id;
        private readonly ISerializer _serializer;
        private readonly URLParameters _url;

        public CitySuggestionResultHandler(string id, URLParameters url,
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

        public Task<CitySuggestions> ProcessURLResponse(URLResponse response, CancellationToken cancellationToken)
        {
            return Task.FromResult(_serializer.Deserialize<CitySuggestions>(response.Data));
        }

        public async ValueTask<bool> ValidateResult(CitySuggestions result)
        {
            // Any non-null decode passes, so a reply is never rejected for its content here.
            return result != null;
        }

        public URLRequest GetURLRequest()
        {
            return new URLRequest(_url, null);
        }

        public string GetFileName()
        {
            return CacheParameters.GetFileName(_id);
        }

        public Task<CitySuggestions> ProcessBytes(byte[] bytes, CancellationToken cancellationToken)
        {
            // Decoding runs synchronously on the calling thread, and the returned task is already
            // complete.
            return Task.FromResult(_serializer.Deserialize<CitySuggestions>(bytes));
        }
    }
}
