/*
 * Creates orders and lists a user's orders through the REST backend, serializing models with
 * Newtonsoft and parsing replies into Order objects.
 */
using cyviDor.Model;
using cyviDor.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace cyviDor.Controller
{
    class OrderController
    {
        internal async Task<Order> CreateOrder(Order order)
        {
            string jsonOrder = JsonConvert.SerializeObject(order);
            UtilRest clientMenu = new UtilRest();
            string jsonResponse = await clientMenu.Post(UtilRest.URI_ORDER, jsonOrder);
            // A body equal to the literal "Error" becomes null before any JSON parsing, so callers
            // treat null as a failed creation.
            if (jsonResponse.Equals("Error"))
            {
                return null;
            }
            Order orderResp = JsonConvert.DeserializeObject<Order>(jsonResponse);
            if (orderResp != null)
            {
                // When the first parse gives an Order, the same body is parsed again through a
                // JObject, and that second Order is the one returned.
                JObject jsonObject = JObject.Parse(jsonResponse);
                orderResp = JsonConvert.DeserializeObject<Order>(jsonObject.ToString());
            }
            return orderResp;
        }

        internal async Task<List<Order>> GetOrdersByUserAsync(string user)
        {
            UtilRest clientOrders = new UtilRest();
            // The user value is URL-escaped before it replaces {user}, so characters such as @ or
            // + reach the server encoded.
            string json = await clientOrders.Get(UtilRest.URI_ORDERS_USER.Replace("{user}", Uri.EscapeDataString(user)));
            // Null JSON values are skipped, so those Order properties keep their defaults.
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            return JsonConvert.DeserializeObject<List<Order>>(json, settings);
        }
    }
}
