// Stands for Xamarin.Essentials' location APIs: the device's position, distances and reverse geocoding.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum DistanceUnits
    {
        Kilometers,
        Miles
    }

    public class Location
    {
        private const double EarthRadiusKm = 6371.0;
        private const double KilometersPerMile = 1.609344;

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double? Altitude { get; set; }

        // Great-circle distance (haversine).
        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
        {
            double lat1 = ToRadians(locationStart.Latitude);
            double lat2 = ToRadians(locationEnd.Latitude);
            double dLat = lat2 - lat1;
            double dLon = ToRadians(locationEnd.Longitude - locationStart.Longitude);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            double km = EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return units == DistanceUnits.Miles ? km / KilometersPerMile : km;
        }

        private static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
    }

    public static class Geolocation
    {
        // The device position comes from CYVIDOR_DEVICE_LOCATION ("lat,lng"); none set: no known location.
        public static Task<Location> GetLastKnownLocationAsync()
        {
            string setting = Environment.GetEnvironmentVariable("CYVIDOR_DEVICE_LOCATION");
            if (string.IsNullOrWhiteSpace(setting))
            {
                return Task.FromResult<Location>(null);
            }
            string[] parts = setting.Split(',');
            return Task.FromResult(new Location(
                double.Parse(parts[0].Trim(), CultureInfo.InvariantCulture),
                double.Parse(parts[1].Trim(), CultureInfo.InvariantCulture)));
        }
    }

    public class Placemark
    {
        public Location Location { get; set; }

        public string CountryName { get; set; }

        public string FeatureName { get; set; }

        public string PostalCode { get; set; }

        public string Thoroughfare { get; set; }

        public string SubThoroughfare { get; set; }

        public string Locality { get; set; }

        public string AdminArea { get; set; }

        public string SubAdminArea { get; set; }
    }

    public static class Geocoding
    {
        private static readonly HttpClient http = new HttpClient();

        // Reverse geocoding through the Google geocode web service (base CYVIDOR_GOOGLE_API_URL).
        public static async Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude)
        {
            string baseUrl = Environment.GetEnvironmentVariable("CYVIDOR_GOOGLE_API_URL");
            if (string.IsNullOrEmpty(baseUrl))
            {
                baseUrl = "http://localhost:5080/maps/api/";
            }
            if (!baseUrl.EndsWith("/"))
            {
                baseUrl += "/";
            }
            string latlng = latitude.ToString(CultureInfo.InvariantCulture) + "," + longitude.ToString(CultureInfo.InvariantCulture);
            // The library asks Android's platform Geocoder and makes no web request of its own;
            // here the lookup is a GET to a configurable base URL, local by default, with no API
            // key in the query.
            string json = await http.GetStringAsync(baseUrl + "geocode/json?latlng=" + latlng);

            List<Placemark> placemarks = new List<Placemark>();
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                JsonElement root = document.RootElement;
                if (!root.TryGetProperty("results", out JsonElement results) || results.ValueKind != JsonValueKind.Array)
                {
                    return placemarks;
                }
                foreach (JsonElement result in results.EnumerateArray())
                {
                    placemarks.Add(ToPlacemark(result));
                }
            }
            return placemarks;
        }

        private static Placemark ToPlacemark(JsonElement result)
        {
            Placemark placemark = new Placemark();
            if (result.TryGetProperty("address_components", out JsonElement components))
            {
                foreach (JsonElement component in components.EnumerateArray())
                {
                    string longName = Text(component, "long_name");
                    foreach (JsonElement type in component.GetProperty("types").EnumerateArray())
                    {
                        switch (type.GetString())
                        {
                            case "street_number": placemark.SubThoroughfare = longName; break;
                            case "route": placemark.Thoroughfare = longName; break;
                            case "locality": placemark.Locality = longName; break;
                            case "administrative_area_level_1": placemark.AdminArea = longName; break;
                            case "administrative_area_level_2": placemark.SubAdminArea = longName; break;
                            case "postal_code": placemark.PostalCode = longName; break;
                            case "country": placemark.CountryName = longName; break;
                        }
                    }
                }
            }
            // Android's geocoder names a street address by its number, else by the first part of the address.
            string formatted = Text(result, "formatted_address");
            placemark.FeatureName = placemark.SubThoroughfare ?? formatted?.Split(',')[0];
            if (result.TryGetProperty("geometry", out JsonElement geometry) && geometry.TryGetProperty("location", out JsonElement location))
            {
                placemark.Location = new Location(location.GetProperty("lat").GetDouble(), location.GetProperty("lng").GetDouble());
            }
            return placemark;
        }

        private static string Text(JsonElement element, string name)
        {
            return element.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
        }
    }
}
