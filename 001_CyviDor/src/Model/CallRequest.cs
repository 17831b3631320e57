using Newtonsoft.Json;

namespace cyviDor.Model
{
    /// <summary>
    /// Serialized with the lowercase keys phone and message.
    /// </summary>
    public class CallRequest
    {
        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
