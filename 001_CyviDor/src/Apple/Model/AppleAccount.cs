using Newtonsoft.Json;

namespace cyviDor.Apple.Model
{
    /// <summary>
    /// JSON shape of an Apple sign-in account, with camelCase keys fixed by the attributes.
    /// </summary>
    public class AppleAccount
    {
        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("idToken")]
        public string IdToken { get; set; }

        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }
    }
}
