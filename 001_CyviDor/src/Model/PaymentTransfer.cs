/*
 * One transfer destination: an account number, a name, a description and an optional picture
 * object, each bound to its key.
 */
using Newtonsoft.Json;

namespace cyviDor.Model
{
    public class PaymentTransfer
    {
        [JsonProperty(PropertyName = "number")]
        public string Number { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty("picture")]
        public Pictures Picture { get; set; }
    }
}
