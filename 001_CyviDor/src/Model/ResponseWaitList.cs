/*
 * A wait-list entry as returned by the service: id, eta, party counts, user, status and the time
 * of the last status change. Under OptOut, colorFilter has no attribute yet is still serialized as
 * "colorFilter". A missing date reads as DateTime.MinValue.
 */
using System;
using Newtonsoft.Json;

namespace cyviDor.Model
{
    [JsonObject(MemberSerialization.OptOut)]
    public class ResponseWaitList
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("eta")]
        public int Eta { get; set; }

        [JsonProperty(PropertyName = "quantityPeople")]
        public int QuantityPeople { get; set; }

        [JsonProperty(PropertyName = "numberOfPeople")]
        public int NumberOfPeople { get; set; }

        [JsonProperty("user")]
        public User User { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("waitListChangeDateStatus")]
        public DateTime WaitListChangeDateStatus { get; set; }

        public string colorFilter { get; set; }

    }
}
