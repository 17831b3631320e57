/*
 * Holds the apiLogin and apiKey credentials embedded in Payu request bodies.
 */
namespace cyviDor.Model.Payu
{
    class Merchant
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "apiLogin")]
        public string ApiLogin { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "apiKey")]
        public string ApiKey{ get; set; }
    }
}
