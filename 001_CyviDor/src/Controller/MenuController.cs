/*
 * Loads the menu by sending a GET to the menu endpoint through a new UtilRest and deserializing
 * the JSON body into a list of Menu objects.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using cyviDor.Model;
using cyviDor.Util;
using Newtonsoft.Json;

namespace cyviDor.Controller
{
    class MenuController
    {
        internal async Task<List<Menu>> GetMenuAsync()
        {
            UtilRest clientMenu = new UtilRest();
            string json = await clientMenu.Get(UtilRest.URI_MENU);
            return JsonConvert.DeserializeObject<List<Menu>>(json);
        }
    }
}
