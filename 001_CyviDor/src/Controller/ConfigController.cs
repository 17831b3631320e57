/*
 * Fetches configuration JSON over REST and turns it into Config objects. Each call makes a fresh
 * GET through a new UtilRest, and nothing is cached between calls.
 */
using cyviDor.Model;
using cyviDor.Util;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace cyviDor.Controller
{
    class ConfigController
    {
        internal async Task<Config> GetConfigAsync()
        {
            UtilRest clientConfig = new UtilRest();
            string json = await clientConfig.Get(UtilRest.URI_CONFIG);
            return JsonConvert.DeserializeObject<Config>(json);
        }
        internal async Task<Config> GetConfigClientAsync()
        {
            UtilRest clientConfig = new UtilRest();
            string json = await clientConfig.Get(UtilRest.URI_CONFIG_CLIENT);
            return JsonConvert.DeserializeObject<Config>(json);
        }

        /// <summary>
        /// Requests the same client endpoint as GetConfigClientAsync, then returns the first
        /// location whose Name equals the argument; Find yields null when no location matches.
        /// </summary>
        internal async Task<Location> GetConfigLocationAsync(string location)
        {
            UtilRest clientConfig = new UtilRest();
            string json = await clientConfig.Get(UtilRest.URI_CONFIG_CLIENT);
            Config config = JsonConvert.DeserializeObject<Config>(json);
            return config.Client.Locations.Find(item => item.Name == location);
        }
    }
}
