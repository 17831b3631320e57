/*
 * PayU connection settings: API key and login, account and merchant ids, the service URL, and a
 * Test flag that reads as false when its key is missing.
 */
using Newtonsoft.Json;

namespace cyviDor.Model
{
    public class PayuConfig
    {
        [JsonProperty("apiKey")]
        public string ApiKey { get; set; }

        [JsonProperty("apiLogin")]
        public string ApiLogin { get; set; }

        [JsonProperty("accountId")]
        public string AccountId { get; set; }

        [JsonProperty("merchantId")]
        public string MerchantId { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("test")]
        public bool Test { get; set; }
    }
}
