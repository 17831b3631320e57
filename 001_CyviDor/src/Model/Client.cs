using System.Collections.Generic;
using Newtonsoft.Json;

namespace cyviDor.Model
{
    public class Client
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("schedule")]
        public string Schedule { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("pageFacebook")]
        public string PageFacebook { get; set; }

        [JsonProperty("pageFacebookApple")]
        public string PageFacebookApple { get; set; }

        [JsonProperty("pageInstagram")]
        public string PageInstagram { get; set; }

        /// <summary>
        /// The keys are spelled latitud and longitud and must match the server.
        /// </summary>
        [JsonProperty("latitud")]
        public double Latitud { get; set; }

        [JsonProperty("longitud")]
        public double Longitud { get; set; }

        /// <summary>
        /// WaitListController.waitListEnabled returns true if any of these locations has
        /// waitListAppEnabled set.
        /// </summary>
        [JsonProperty("locations")]
        public List<Location> Locations { get; set; }
    }
}
