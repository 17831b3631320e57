/*
 * Holds the name, version number and installer strings of an app release. Inside this namespace,
 * the name Version refers to this class rather than System.Version.
 */
using System;
using Newtonsoft.Json;

namespace cyviDor.Model
{
    public class Version
    {
        public Version()
        {
        }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "version")]
        public string NumberVersion { get; set; }

        [JsonProperty(PropertyName = "installer")]
        public string Installer { get; set; }
    }
}
