/*
 * A party entry with an id and a name; under OptOut every public property is serialized unless it
 * is ignored.
 */
using Newtonsoft.Json;

namespace cyviDor.Model
{
    [JsonObject(MemberSerialization.OptOut)]
    public class PartyList
    {
        [JsonProperty("partyId")]
        public string PartyId { get; set; }

        [JsonProperty("partyName")]
        public string PartyName { get; set; }
    }
}
