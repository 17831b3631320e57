/*
 * A result code and message from a service call; the code is nullable, so an absent code stays
 * null.
 */
using Newtonsoft.Json;

namespace cyviDor.Model
{
    class Response
    {
        [JsonProperty("responseCode")]
        public long? ResponseCode { get; set; }

        [JsonProperty("responseMessage")]
        public string ResponseMessage { get; set; }
    }
}
