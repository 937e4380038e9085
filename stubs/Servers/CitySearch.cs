// Stand-in for the city search server (GET v2/map-query?query=&language=, geocoding-shaped answer) and its reverse search (GET v1/map-query/reverse?lat=&lon=), over data/cities.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using MapOperator.Runtime.Data;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace MapOperator.Servers
{
    public static class CitySearchEndpoints
    {
        /// <summary>Cities whose centre lies this close to the asked point are the reverse search's answer.</summary>
        public const double ReverseRadiusKm = 25;

        public const int MaxSuggestions = 5;

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { IncludeFields = true };

        public static void Map(WebApplication app, string dataFolder)
        {
            City[] cities = Load(Path.Combine(dataFolder, "cities.json"));
            app.MapGet("/v2/map-query", (string query, string language) => Search(cities, query, language));
            app.MapGet("/v1/map-query/reverse", (string lat, string lon) => Reverse(cities, lat, lon));
        }

        public static City[] Load(string file)
        {
            return JsonSerializer.Deserialize<CityList>(File.ReadAllText(file), JsonOptions).cities;
        }

        /// <summary>
        /// Cities whose name, in any language, starts with the query (ignoring case and accents), best first;
        /// 404 when none does, as the search service answers an unknown place.
        /// </summary>
        private static IResult Search(City[] cities, string query, string language)
        {
            string wanted = Fold(query);
            if (wanted.Length == 0)
            {
                return Results.BadRequest("query expected");
            }

            var matches = cities
                .Select(city => (city, relevance: Relevance(city, wanted)))
                .Where(m => m.relevance > 0)
                .OrderByDescending(m => m.relevance)
                .ThenByDescending(m => m.city.population)
                .Take(MaxSuggestions)
                .Select(m => Feature(m.city, m.relevance, language))
                .ToArray();

            if (matches.Length == 0)
            {
                return Results.NotFound();
            }

            return Results.Json(new
            {
                type = "FeatureCollection",
                query = wanted.Split(' ', StringSplitOptions.RemoveEmptyEntries),
                features = matches,
                attribution = "Stand-in city list (stubs/Servers/data/cities.json)"
            }, JsonOptions);
        }

        /// <summary>Cities within ReverseRadiusKm of the point, nearest first; status 1 (NotFound) when none is.</summary>
        private static IResult Reverse(City[] cities, string lat, string lon)
        {
            if (!double.TryParse(lat, NumberStyles.Float, CultureInfo.InvariantCulture, out double latitude)
                || !double.TryParse(lon, NumberStyles.Float, CultureInfo.InvariantCulture, out double longitude)
                || Math.Abs(latitude) > 90 || Math.Abs(longitude) > 180)
            {
                return Results.Json(new { cities = Array.Empty<object>(), status = ResponseStatus.Error, version = "1" }, JsonOptions, statusCode: 400);
            }

            var near = cities
                .Select(city => (city, km: DistanceKm(latitude, longitude, city.lat, city.lon)))
                .Where(c => c.km <= ReverseRadiusKm)
                .OrderBy(c => c.km)
                .Select(c => new
                {
                    id = c.city.id,
                    osmId = c.city.osmId,
                    name = c.city.name,
                    iso = c.city.iso,
                    country = c.city.country,
                    lat = c.city.lat,
                    lon = c.city.lon,
                    population = c.city.population,
                    langScore = (c.city.nameTags ?? Array.Empty<NameTag>()).Length,
                    nameTags = c.city.nameTags ?? Array.Empty<NameTag>()
                })
                .ToArray();

            return Results.Json(new { cities = near, status = near.Length > 0 ? ResponseStatus.Ok : ResponseStatus.NotFound, version = "1" }, JsonOptions);
        }

        private static object Feature(City city, double relevance, string language)
        {
            string text = NameIn(city, language);
            string placeName = $"{text}, {city.region}, {city.country}";
            return new
            {
                id = "place." + city.osmId,
                type = "Feature",
                place_type = new[] { "place" },
                relevance,
                properties = new { wikidata = (string)null, mapbox_id = "place." + city.osmId },
                text_en = NameIn(city, "en"),
                place_name_en = $"{NameIn(city, "en")}, {city.region}, {city.country}",
                text,
                place_name = placeName,
                matching_place_name = placeName,
                center = new[] { city.lon, city.lat },
                geometry = new { type = "Point", coordinates = new[] { city.lon, city.lat } },
                context = new[]
                {
                    new { id = "region." + city.id, text = city.region, short_code = city.iso + "-" + city.region },
                    new { id = "country." + city.id, text = city.country, short_code = city.iso.ToLowerInvariant() }
                },
                language_en = "en",
                language = string.IsNullOrEmpty(language) ? "en" : language,
                matching_text = text
            };
        }

        /// <summary>1 for a whole-name match, 0.9 for a name that starts with the query, 0 otherwise; the best of all names.</summary>
        private static double Relevance(City city, string wanted)
        {
            double best = 0;
            foreach (string name in AllNames(city))
            {
                string folded = Fold(name);
                if (folded == wanted)
                {
                    return 1;
                }

                if (folded.StartsWith(wanted, StringComparison.Ordinal))
                {
                    best = 0.9;
                }
            }

            return best;
        }

        private static IEnumerable<string> AllNames(City city)
        {
            yield return city.name;
            foreach (NameTag tag in city.nameTags ?? Array.Empty<NameTag>())
            {
                yield return tag.name;
            }
        }

        private static string NameIn(City city, string language)
        {
            NameTag tag = (city.nameTags ?? Array.Empty<NameTag>()).FirstOrDefault(t => t.lang == language);
            return tag?.name ?? city.name;
        }

        /// <summary>Lower case without accents and with single spaces: "  Kraków " gives "krakow".</summary>
        private static string Fold(string text)
        {
            var builder = new StringBuilder();
            foreach (char c in (text ?? "").Trim().Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    builder.Append(char.ToLowerInvariant(c));
                }
            }

            return string.Join(" ", builder.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries));
        }

        private static double DistanceKm(double lat1, double lon1, double lat2, double lon2)
        {
            const double earthRadiusKm = 6371.0088;
            double dLat = (lat2 - lat1) * Math.PI / 180;
            double dLon = (lon2 - lon1) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                       + Math.Cos(lat1 * Math.PI / 180) * Math.Cos(lat2 * Math.PI / 180) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * earthRadiusKm * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        public class CityList
        {
            public City[] cities;
        }

        public class City
        {
            public long id;
            public long osmId;
            public string name;
            public string iso;
            public string country;
            public string region;
            public double lat;
            public double lon;
            public int population;
            public NameTag[] nameTags;
        }

        public class NameTag
        {
            public string lang;
            public string name;
        }
    }
}
