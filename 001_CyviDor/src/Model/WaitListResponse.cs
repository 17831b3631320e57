/*
 * A wait-list reply holding eta, id, location, party size, status, user and date, each bound to
 * its camel-case key. The lower-case eta property still maps to "eta" through its attribute.
 */
using System;
using Newtonsoft.Json;

namespace cyviDor.Model
{
    [JsonObject(MemberSerialization.OptOut)]
    public class WaitListResponse
    {
        [JsonProperty("eta")]
        public int eta { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "location")]
        public Location Location { get; set; }

        [JsonProperty(PropertyName = "quantityPeople")]
        public int QuantityPeople { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("user")]
        public User User { get; set; }

        [JsonProperty("waitListDate")]
        public DateTime WaitListDate { get; set; }

    }
}
