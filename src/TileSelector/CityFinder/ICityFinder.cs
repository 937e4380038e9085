/*
 * Searches for cities by name and language code, or by latitude and longitude; the name search
 * takes a UnityCancellationTokenSource, the other a CancellationToken.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography.Units;
using MapOperator.Runtime.Utils.Async;

namespace MapOperator.Runtime.TileSelector.CityFinder
{
	public interface ICityFinder
	{
		Task<CitySuggestion[]> FindCityAsync(string cityName, string langCode,
			UnityCancellationTokenSource token);

		Task<LatLonCitySuggestion[]> FindCityAsync(Latitude latitude, Longitude longitude, CancellationToken token);
	}
}
