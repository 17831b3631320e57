using Newtonsoft.Json;

namespace cyviDor.Model
{
    /// <summary>Datos del usuario según la Graph API de Facebook (/me?fields=email,first_name,last_name,...).</summary>
    public class FacebookProfile
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }
    }
}
