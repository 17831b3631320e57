/*
 * Sends a CallRequest to one of three REST endpoints, for a call, an SMS or a WhatsApp message,
 * and returns the raw response text. Each method serializes the request with Newtonsoft, posts it
 * through a new UtilRest and returns the string that Post yields, without parsing or checking it.
 */
using cyviDor.Model;
using cyviDor.Util;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace cyviDor.Controller
{
    class CallController
    {
        /// <summary>
        /// The three methods differ only in the UtilRest URI constant they post to.
        /// </summary>
        internal async Task<string> call(CallRequest callRequest)
        {
            string call = JsonConvert.SerializeObject(callRequest);
            UtilRest clientCall = new UtilRest();
            string response = await clientCall.Post(UtilRest.URI_CALL, call);
            return response;

        }
        internal async Task<string> sms(CallRequest callRequest)
        {
            string call = JsonConvert.SerializeObject(callRequest);
            UtilRest clientCall = new UtilRest();
            string response = await clientCall.Post(UtilRest.URI_SMS, call);
            return response;

        }

        internal async Task<string> whatsapp(CallRequest callRequest)
        {
            string call = JsonConvert.SerializeObject(callRequest);
            UtilRest clientCall = new UtilRest();
            string response = await clientCall.Post(UtilRest.URI_WHATSAPP, call);
            return response;

        }



    }
}
