using Newtonsoft.Json;

namespace cyviDor.Model
{
    public class Error
    {
        [JsonProperty("message")]
        public string message { get; set; }
    }
}
