using System.Linq;
using Newtonsoft.Json.Linq;

namespace cyviDor.Model
{
    public class GooglePlace
    {
        public string Name { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public string City { get; set; }

        public string ZipCode { get; set; }

        public GooglePlace(JObject jsonObject)
        {
            JToken result = jsonObject["result"];
            Name = (string)result["name"];
            Latitude = (double)result["geometry"]["location"]["lat"];
            Longitude = (double)result["geometry"]["location"]["lng"];
            City = AddressComponent(result, "locality");
            ZipCode = AddressComponent(result, "postal_code");
        }

        private static string AddressComponent(JToken result, string type)
        {
            JToken component = result["address_components"]?.FirstOrDefault(c => c["types"] != null && c["types"].Any(t => (string)t == type));
            return component == null ? null : (string)component["long_name"];
        }
    }
}
