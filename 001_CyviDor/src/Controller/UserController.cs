/*
 * Sends user and address requests to the REST backend through UtilRest, serializing request
 * objects with Json.NET and deserializing the replies. The four POST methods share one pattern:
 * deserialize the whole body as UserResponse, then, only when IsError is false, parse it again to
 * fill Response from the nested "response" property. The two GET methods escape the user value
 * into a URI template and return the deserialized body directly. Each call creates its own
 * UtilRest, so the methods share no state.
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
    class UserController
    {
        internal async Task<UserResponse> CreateUser(User u)
        {
            var uR = new UserRequest(u);
            string result = JsonConvert.SerializeObject(uR);
            var response = await new UtilRest().Post(UtilRest.URI_USER, result);
            var us = JsonConvert.DeserializeObject<UserResponse>(response);
            // Only success replies get Response filled from the nested "response" property; error
            // replies are returned as first deserialized.
            if (!us.IsError)
            {
                var o = JObject.Parse(response);
                us.Response = JsonConvert.DeserializeObject<Response>(o["response"].ToString());
            }
            return us;
        }
        internal async Task<UserResponse> addAddress(User u, Address address)
        {
            // AddressRequest pairs the address with the user's email; nothing else from the User
            // is sent.
            var uR = new AddressRequest(address,u.Email);
            string result = JsonConvert.SerializeObject(uR);
            var response = await new UtilRest().Post(UtilRest.URI_USERUPDATEADDRESS, result);
            var us = JsonConvert.DeserializeObject<UserResponse>(response);
            if (!us.IsError)
            {
                var o = JObject.Parse(response);
                us.Response = JsonConvert.DeserializeObject<Response>(o["response"].ToString());
            }
            return us;
        }
        internal async Task<UserResponse> deleteAddress(User u, Address address)
        {
            var uR = new AddressRequest(address, u.Email);
            string result = JsonConvert.SerializeObject(uR);
            // Same request shape as addAddress, posted to the delete endpoint instead.
            var response = await new UtilRest().Post(UtilRest.URI_USERDELETEADDRESS, result);
            var us = JsonConvert.DeserializeObject<UserResponse>(response);
            if (!us.IsError)
            {
                var o = JObject.Parse(response);
                us.Response = JsonConvert.DeserializeObject<Response>(o["response"].ToString());
            }
            return us;
        }
        internal async Task<List<Address>> getAddressByUser(string user)
        {
            // Uri.EscapeDataString keeps characters in the user value from breaking the path, e.g.
            // "a b" becomes "a%20b" before replacing {user}.
            var response = await new UtilRest().Get(UtilRest.URI_ORDERS_USERLISTADDRESS.Replace("{user}",Uri.EscapeDataString(user)));
            
            // NullValueHandling.Ignore leaves properties at their defaults wherever the JSON holds
            // null.
            return JsonConvert.DeserializeObject<List<Address>>(response, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }
        /// <summary>
        /// Unlike CreateUser, the caller builds the UserRequest itself.
        /// </summary>
        internal async Task<UserResponse> UserValidate(UserRequest userRequest)
        {
            string result = JsonConvert.SerializeObject(userRequest);
            var response = await new UtilRest().Post(UtilRest.URI_USER_VALIDATE, result);
            var us = JsonConvert.DeserializeObject<UserResponse>(response);
            if (us.IsError == false)
            {
                var o = JObject.Parse(response);
                us.Response = JsonConvert.DeserializeObject<Response>(o["response"].ToString());
            }
            return us;
        }
        internal async Task<User> GetUserAsync(string u)
        {
            // The reply body is deserialized straight into User with no error check.
            var response = await new UtilRest().Get(UtilRest.URI_USER_GET.Replace("{user}", Uri.EscapeDataString(u)));
            return JsonConvert.DeserializeObject<User>(response);
        }
    }
}
