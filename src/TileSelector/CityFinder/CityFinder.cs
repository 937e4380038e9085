/*
 * Looks up city suggestions from a map-query service, either by a name and language or by a
 * latitude and longitude. Each search builds a request URL and wraps a result handler, which also
 * gets the shared cache parameters, in a provider. It awaits the result through the shared
 * RequestsDispatcher and then raises the matching event with what it found. The name search uses
 * Provider, while the reverse search uses FromServerProvider.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography.Units;
using MapOperator.Runtime.Providers;
using MapOperator.Runtime.Providers.Downloaders;
using static MapOperator.Runtime.Providers.Downloaders.URLParameters;
using MapOperator.Runtime.ResultHandlers;
using MapOperator.Runtime.Utils.Async;

namespace MapOperator.Runtime.TileSelector.CityFinder
{
    public class CityFinder : ICityFinder
    {
        private readonly RequestsDispatcher _requestsDispatcher;
        private readonly CacheParameters _citySuggestionCacheParameters;

        public event Action<CitySuggestion[]> OnCityFound;
        public event Action<LatLonCitySuggestion[]> OnCityLatLonFound;
        public event Action<IResult<CitySuggestions>> OnFindingFailed;

        public CityFinder(RequestsDispatcher requestsDispatcher, CacheParameters cacheParameters)
        {
            _requestsDispatcher = requestsDispatcher;
            _citySuggestionCacheParameters = cacheParameters;
        }

        public async Task<CitySuggestion[]> FindCityAsync(string cityName, string langCode, UnityCancellationTokenSource token)
        {
            var citySuggestionAsync = await GetCitySuggestionAsync(cityName, langCode, token);
            
            // Fires even when the lookup failed, with an empty array in that case; by then
            // OnFindingFailed has already fired.
            OnCityFound?.Invoke(citySuggestionAsync);
            return citySuggestionAsync;
        }

        public async Task<LatLonCitySuggestion[]> FindCityAsync(Latitude latitude, Longitude longitude, CancellationToken token)
        {
            var citySuggestionAsync = await GetCitySuggestionAsync(latitude, longitude, token);
            // Also fires with an empty array on failure. Unlike the name search, the reverse
            // search raises no failure event.
            OnCityLatLonFound?.Invoke(citySuggestionAsync);
            return citySuggestionAsync;
        }

        private async Task<CitySuggestion[]> GetCitySuggestionAsync(string cityName, string langCode, UnityCancellationTokenSource token)
        {
            // The query text and the language code become URL parameters of the request.
            var url = new Builder(RequestSpecification.GetRequest("map-query", 2))
                .AddParameter("query", cityName)
                .AddParameter("language", langCode)
                .Build();

            var citySuggestionProvider = new Provider<CitySuggestions>(
                new CitySuggestionResultHandler(cityName, url, _citySuggestionCacheParameters, 5), _requestsDispatcher);
            
            var citySuggestionAsync =
                await citySuggestionProvider.GetResultAsync(token.Token);

            // Only an Ok response carries usable data. Any other status fires OnFindingFailed with
            // the whole result and returns an empty array rather than null.
            if (citySuggestionAsync.Response == Data.ResponseStatus.Ok)
            {
                return citySuggestionAsync.Data.features;
            }
            else
            {
                OnFindingFailed?.Invoke(citySuggestionAsync);
                return Array.Empty<CitySuggestion>();
            }
        }

        private async Task<LatLonCitySuggestion[]> GetCitySuggestionAsync(Latitude lat, Longitude lon, CancellationToken token)
        {
            var url = new Builder(RequestSpecification.GetRequest("map-query/reverse", 1))
                .AddParameter("lat", lat.Lat)
                .AddParameter("lon", lon.Lon)
                .Build();

            var citySuggestionProvider = new FromServerProvider<LatLonCitySuggestions>(
                new CitySuggestionLatLonResultHandler($"Lat-{lat.Lat}:Lon-{lon.Lon}", url, _citySuggestionCacheParameters, 5), _requestsDispatcher);
            var citySuggestionAsync =
                await citySuggestionProvider.GetResultAsync(token);
            // A cancellation requested during the await surfaces as an OperationCanceledException
            // here, before the result is examined.
            token.ThrowIfCancellationRequested();

            // A failed lookup (network or server error) carries no data: no city is found.
            if (citySuggestionAsync.Response != Data.ResponseStatus.Ok)
                return Array.Empty<LatLonCitySuggestion>();

            return citySuggestionAsync.Data.cities;
        }
    }
}
