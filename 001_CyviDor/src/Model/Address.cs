using Newtonsoft.Json;

namespace cyviDor.Model
{
    /// <summary>
    /// The constructor creates Placemark, so a new address never starts with a null Placemark.
    /// </summary>
    public class Address
    {
        public Address()
        {
            Placemark = new Placemark();
        }

        [JsonProperty("tag")]
        public string Tag { get; set; }

        [JsonProperty("formattedAddress")]
        public string FormattedAddress { get; set; }

        [JsonProperty("indications")]
        public string Indications { get; set; }

        [JsonProperty("locality")]
        public string Locality { get; set; }

        [JsonProperty("area")]
        public string Area { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("postalCode")]
        public string PostalCode { get; set; }

        [JsonProperty("placemark")]
        public Placemark Placemark { get; set; }

        /// <summary>bool.TrueString cuando la dirección fue ubicada y está dentro del área de entrega; null si no.</summary>
        [JsonProperty("addressChecked")]
        public string AddressChecked { get; set; }
    }
}
