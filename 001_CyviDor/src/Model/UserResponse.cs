/*
 * The envelope of a user service reply: a nested response, an error flag, a message, a data string
 * and timestamps. Expires has no attribute, so it binds by its member name.
 */
using Newtonsoft.Json;

namespace cyviDor.Model
{
    class UserResponse
    {
        [JsonProperty("response")]
        public Response Response { get; set; }

        [JsonProperty("isError")]
        public bool IsError { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }

        [JsonProperty("created")]
        public long? Created { get; set; }

        public long? Expires { get; set; }
    }
}
