/*
 * Address parts for a point on a map: latitude and longitude kept as strings rather than numbers,
 * the street name and number, a feature name and a sub-administrative area, each bound to its key.
 */
using Newtonsoft.Json;

namespace cyviDor.Model
{
    public class Placemark
    {
        [JsonProperty("latitude")]
        public string Latitude { get; set; }

        [JsonProperty("longitude")]
        public string Longitude { get; set; }

        [JsonProperty("thoroughfare")]
        public string Thoroughfare { get; set; }

        [JsonProperty("subThoroughfare")]
        public string SubThoroughfare { get; set; }

        [JsonProperty("featureName")]
        public string FeatureName { get; set; }

        [JsonProperty("subAdminArea")]
        public string SubAdminArea { get; set; }
    }
}
