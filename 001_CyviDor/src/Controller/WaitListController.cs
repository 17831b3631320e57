/*
 * Saves, updates and reads wait-list entries through UtilRest, converting them to and from JSON
 * with Json.NET. It also checks whether any client location has the app wait list turned on. Each
 * call creates its own UtilRest, so no state is shared between methods.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using cyviDor.Model;
using Newtonsoft.Json;
using cyviDor.Util;
using Newtonsoft.Json.Linq;

namespace cyviDor.Controller
{
    class WaitListController
    {
        internal async Task<WaitListResponse> saveWaitList(WaitList waitList)
        {
            string result = JsonConvert.SerializeObject(waitList);
            var response = await new UtilRest().Post(UtilRest.URI_WAITLIST, result);
            // A literal "Error" reply becomes an empty WaitListResponse instead of being parsed.
            if (response.Equals("Error"))
            {
                return new WaitListResponse();
            }
            var wls = JsonConvert.DeserializeObject<WaitListResponse>(response);
            // When the first deserialize yields an object, the body is parsed into a JObject and
            // deserialized again from that JObject's text.
            if (wls != null)
            {
                var o = JObject.Parse(response);
                wls = JsonConvert.DeserializeObject<WaitListResponse>(o.ToString());
            }
            return wls;
        }

        internal async Task<WaitListResponse> putWaitList(WaitList waitList)
        {
            string result = JsonConvert.SerializeObject(waitList);
            // Same flow as saveWaitList but sent with PUT, and without the "Error" check.
            var response = await new UtilRest().Put(UtilRest.URI_WAITLIST, result);
            var wls = JsonConvert.DeserializeObject<WaitListResponse>(response);
            if (wls != null)
            {
                var o = JObject.Parse(response);
                wls = JsonConvert.DeserializeObject<WaitListResponse>(o.ToString());
            }
            return wls;
        }

        internal async Task<List<WaitList>> GetWaitListsDateAsync(string document)
        {
            // The document value is appended after a slash without escaping.
            string response = await new UtilRest().Get(UtilRest.URI_WAITLIST_WAITLISTDATE + "/" + document);
            return JsonConvert.DeserializeObject<List<WaitList>>(response, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }

        internal async Task<List<WaitList>> GetWaitListsAll()
        {
            string response = await new UtilRest().Get(UtilRest.URI_WAITLIST);
            return JsonConvert.DeserializeObject<List<WaitList>>(response, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }

        internal async Task<WaitList> GetWaitListsById(string id)
        {
            var response = await new UtilRest().Get(UtilRest.URI_WAITLIST_ID.Replace("{id}", id));
            WaitList waitList = null;
            // A null reply yields null instead of a deserialize attempt.
            if (response != null)
            {
                waitList = JsonConvert.DeserializeObject<WaitList>(response);
            }
            return waitList;
        }
        internal bool waitListEnabled(Config config)
        {
            bool enable = false;

            // Returns true if any location has waitListAppEnabled; once set, enable never goes
            // back to false, so flags false, true, false give true.
            foreach (var item in config.Client.Locations)
            {
                if (item.waitListAppEnabled)
                {
                    enable = item.waitListAppEnabled;
                }
            }

            return enable;
        }
    }  
}
