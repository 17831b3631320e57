/*
 * A user's rewards balance: total points, an active flag and redeemed points. After the
 * parameterless constructor these are all zero or false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace cyviDor.Model
{
    public class UserRewards
    {
        public UserRewards() {}

        public UserRewards(int totalPoints, bool active, int redeemedPoints)
        {
            TotalPoints = totalPoints;
            Active = active;
            RedeemedPoints = redeemedPoints;
        }

        [JsonProperty("totalPoints")]
        public int TotalPoints { get; set; }

        [JsonProperty("active")]
        public bool Active { get; set; }

        [JsonProperty("redeemedPoints")]
        public int RedeemedPoints { get; set; }

        /// <summary>
        /// Writes the three fields under the same keys as the attributes, so the nested "rewards"
        /// object in User.ToJson matches what attribute serialization would produce.
        /// </summary>
        public JObject ToJson()
        {
            var json = new JObject
            {
            new JProperty("totalPoints", TotalPoints),
             new JProperty("active", Active),
              new JProperty("redeemedPoints", RedeemedPoints)
            };
            return json;
        }
    }
}
