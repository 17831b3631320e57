/*
 * Wraps a user under a "user" key.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace cyviDor.Model
{
    class UserRequest
    {
        public UserRequest(User user)
        {
            User = user;
        }
        [JsonProperty("user")]
        public User User { get; set; }

        /// <summary>
        /// Delegates to User.ToJson, so both User and its Rewards must be non-null when this is
        /// called.
        /// </summary>
        public JObject ToJson()
        {
            var json = new JObject
        {
            new JProperty("user", User.ToJson())
  };
            return json;
        }
    }
}
