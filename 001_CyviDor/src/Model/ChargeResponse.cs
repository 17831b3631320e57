using Newtonsoft.Json;

namespace cyviDor.Model
{
    public class ChargeResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Only the direct PayU path fills this, from BANK_URL.
        /// </summary>
        [JsonProperty("bankUrl")]
        public string bankUrl { get; set; }
    }
}
