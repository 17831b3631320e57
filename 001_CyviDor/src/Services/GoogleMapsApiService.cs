/*
 * Queries place autocomplete and place details over HTTP, returning null when the request fails or
 * the reply is empty. Initialize must be called first to store the static key that both calls
 * append to their query strings. Each call builds its own HttpClient, whose base address comes
 * from the CYVIDOR_GOOGLE_API_URL environment variable or a local default, and disposes it when
 * the call ends.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using cyviDor.Model;
using cyviDor.Util;

namespace cyviDor.Services
{
    public interface IGoogleMapsApiService
    {
        // Review Link to Google Maps API overview
        // https://developers.google.com/maps/documentation/ios-sdk/intro
        // https://cloud.google.com/maps-platform/
        Task<GooglePlaceAutoCompleteResult> GetPlaces(string text);
        Task<GooglePlace> GetPlaceDetails(string placeId);
    }

    public class GoogleMapsApiService : IGoogleMapsApiService
    {
        /// <summary>
        /// Static, so shared by all instances; stays null until Initialize is called.
        /// </summary>
        static string _googleMapsKey;

        public static void Initialize(string googleMapsKey)
        {
            _googleMapsKey = googleMapsKey;
        }

        private HttpClient CreateClient()
        {
            string apiBaseAddress = Environment.GetEnvironmentVariable("CYVIDOR_GOOGLE_API_URL") ?? "http://localhost:5080/maps/api/";
            // A trailing slash is added when missing so relative paths append rather than replace
            // the last segment; without it ".../maps/api" would resolve "place/..." to
            // ".../maps/place/...".
            return new HttpClient { BaseAddress = new Uri(apiBaseAddress.EndsWith("/") ? apiBaseAddress : apiBaseAddress + "/") };
        }

        public async Task<GooglePlaceAutoCompleteResult> GetPlaces(string text)
        {
            GooglePlaceAutoCompleteResult results = null;
            string uri = $"place/autocomplete/json?input={Uri.EscapeDataString(text)}&key={_googleMapsKey}";
            // Both coordinates must be set; commas become dots so a value like "-12,05" is sent as
            // "-12.05", and the radius is 50000 meters.
            if (!string.IsNullOrEmpty(UtilConstants.MAP_LATITUD) && !string.IsNullOrEmpty(UtilConstants.MAP_LONGITUD))
            {
                // Prefer places near the restaurant's location
                uri += $"&location={UtilConstants.MAP_LATITUD.Replace(",", ".")},{UtilConstants.MAP_LONGITUD.Replace(",", ".")}&radius=50000";
            }

            using (HttpClient httpClient = CreateClient())
            {
                HttpResponseMessage response = await httpClient.GetAsync(uri).ConfigureAwait(false);
                // A non-success status code and a blank body both leave results null.
                if (response.IsSuccessStatusCode)
                {
                    string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!string.IsNullOrWhiteSpace(json))
                    {
                        results = JsonConvert.DeserializeObject<GooglePlaceAutoCompleteResult>(json);
                    }
                }
            }
            return results;
        }

        public async Task<GooglePlace> GetPlaceDetails(string placeId)
        {
            GooglePlace result = null;
            using (HttpClient httpClient = CreateClient())
            {
                // The place id is escaped before it goes into the query string.
                HttpResponseMessage response = await httpClient.GetAsync($"place/details/json?placeid={Uri.EscapeDataString(placeId)}&key={_googleMapsKey}").ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    JObject jsonObject = string.IsNullOrWhiteSpace(json) ? null : JObject.Parse(json);
                    // Only a parsed reply whose status field is "OK" becomes a GooglePlace; any
                    // other status yields null.
                    if (jsonObject != null && (string)jsonObject["status"] == "OK")
                    {
                        result = new GooglePlace(jsonObject);
                    }
                }
            }
            return result;
        }
    }
}
