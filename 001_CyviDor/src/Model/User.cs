/*
 * A user account: contact data, a password, names, a push token, an id number, saved addresses and
 * a rewards balance. The default constructor always creates a UserRewards, and the three-argument
 * constructor chains to it. Because of this, ToJson can call Rewards.ToJson safely unless Rewards
 * is later set to null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace cyviDor.Model
{
    public class User
    {
        public User()
        {
            Rewards = new UserRewards();
        }

        /// <summary>
        /// Chains to this() first, so Rewards exists before the credentials are assigned.
        /// </summary>
        public User(string email, string phone, string passwd) : this()
        {
            Passwd = passwd;
            Email = email;
            Phone = phone;
        }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("passwd")]
        public string Passwd { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("tokenPush")]
        public string tokenPush { get; set; }

        [JsonProperty("idNumber")]
        public string IdNumber { get; set; }

        [JsonProperty(PropertyName = "listAddress")]
        public List<Address> ListAddress { get; set; }

        [JsonProperty("rewards")]
        public UserRewards Rewards { get; set; }

        /// <summary>
        /// Builds the object by hand: ListAddress is not written, and rewards is nested through
        /// UserRewards.ToJson, so Rewards must not be null at this point.
        /// </summary>
        public JObject ToJson()
        {
            var json = new JObject
        {
            new JProperty("email", Email),
             new JProperty("phone", Phone),
              new JProperty("passwd", Passwd),
               new JProperty("firstName", FirstName),
                new JProperty("lastName", LastName),
                 new JProperty("tokenPush", tokenPush),
                 new JProperty("idNumber", IdNumber),
                  new JProperty("rewards", Rewards.ToJson())
        };
            return json;
        }
    }
}
