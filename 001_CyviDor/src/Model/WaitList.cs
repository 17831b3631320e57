/*
 * A wait-list entry: location, party size, party list, user, status, and the dates it was added
 * and last changed status. Under OptOut, colorFilter, Progress and Edit have no attributes but are
 * still serialized under their member names. When absent, the non-nullable dates read as
 * DateTime.MinValue and the counts as zero.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace cyviDor.Model
{
    [JsonObject(MemberSerialization.OptOut)]
    public class WaitList
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("eta")]
        public int Eta { get; set; }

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

        [JsonProperty("partyList")]
        public List<PartyList> PartyList { get; set; }

        [JsonProperty("waitListChangeDateStatus")]
        public DateTime WaitListChangeDateStatus { get; set; }

        public string colorFilter { get; set; }
        public double Progress { get; set; }
        public bool Edit { get; set; }
    }
}
