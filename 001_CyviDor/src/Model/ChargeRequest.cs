using Newtonsoft.Json;

namespace cyviDor.Model
{
    /// <summary>
    /// Amount is an integer in cents, so a price must be converted before sending, e.g. 12.34
    /// becomes 1234.
    /// </summary>
    public class ChargeRequest
    {
        /// <summary>Monto en centavos.</summary>
        [JsonProperty("amount")]
        public int Amount { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("fee")]
        public int Fee { get; set; }

        [JsonProperty("connectedAccount")]
        public string ConnectedAccount { get; set; }
    }
}
