/*
 * An image reference holding an id and a picture path, which can be serialized either through its
 * attributes or through ToJson.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace cyviDor.Model
{
    public class Pictures
    {
        public Pictures() { }

        /// <summary>
        /// Prefixes the given path with a fixed server base address. Json.NET uses the
        /// parameterless constructor instead, so a deserialized picture keeps its path unchanged.
        /// </summary>
        public Pictures(String id, string picture)
        {
            Id = id;
            Picture = "http://10.0.0.29:8080/" + picture;
        }
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("picture")]
        public string Picture { get; set; }

        /// <summary>
        /// Writes only id and picture; null values become JSON nulls.
        /// </summary>
        public JObject ToJson()
        {
            var json = new JObject
        {
             new JProperty("id", Id),
                new JProperty("picture", Picture)
        };
            return json;
        }
    }
}
