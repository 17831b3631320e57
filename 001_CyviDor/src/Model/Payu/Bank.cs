/*
 * A bank entry holding an id, a display description and a PSE code, all strings bound to
 * camel-case keys.
 */
using Newtonsoft.Json;

namespace cyviDor.Model.Payu
{
    public class Bank
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "pseCode")]
        public string PseCode { get; set; }
    }
}
