using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace cyviDor.Util
{
    /// <summary>
    /// Cliente REST del backend del restaurante. Las URI relativas se resuelven contra la dirección base
    /// (variable de entorno CYVIDOR_BACKEND_URL); las absolutas (PayU) se usan tal cual.
    /// Cada petición lleva el token de la sesión: Authorization: Bearer AuthToken.
    /// </summary>
    public class UtilRest
    {
        public static readonly string BASE_URL = GetBaseUrl();

        /// <summary>Servicio de imágenes: SERVICE + "/" + id de la imagen.</summary>
        public static readonly string SERVICE = BASE_URL + "picture";

        /// <summary>Formato (StringFormat en XAML) de la URL de una imagen por su id.</summary>
        public static readonly string URI_PICTURE = SERVICE + "/{0}";

        public const string URI_CONFIG = "config";
        public const string URI_CONFIG_CLIENT = "config/client";
        public const string URI_MENU = "menu";
        public const string URI_ORDER = "order";
        public const string URI_ORDERS_USER = "order/user/{user}";
        public const string URI_USER = "user";
        public const string URI_USER_GET = "user/{user}";
        public const string URI_USER_VALIDATE = "user/validate";
        public const string URI_USERUPDATEADDRESS = "user/address";
        public const string URI_USERDELETEADDRESS = "user/address/delete";
        public const string URI_ORDERS_USERLISTADDRESS = "user/{user}/address";
        public const string URI_WAITLIST = "waitlist";
        public const string URI_WAITLIST_WAITLISTDATE = "waitlist/date";
        public const string URI_WAITLIST_ID = "waitlist/{id}";
        public const string URI_COUPON_VALIDATE = "coupon/validate/{0}/{1}/{2}";
        public const string URI_PAYMENT_CHARGE = "payment/charge";
        public const string URI_CALL = "call";
        public const string URI_SMS = "sms";
        public const string URI_WHATSAPP = "whatsapp";

        /// <summary>Respuesta de Post y Put cuando el servidor no acepta la petición.</summary>
        public const string ERROR = "Error";

        private static readonly HttpClient client = new HttpClient();

        private static string GetBaseUrl()
        {
            string url = Environment.GetEnvironmentVariable("CYVIDOR_BACKEND_URL");
            if (string.IsNullOrEmpty(url))
                url = "http://localhost:5080/api/";
            return url.EndsWith("/") ? url : url + "/";
        }

        private HttpRequestMessage CreateRequest(HttpMethod method, string uri, string json = null)
        {
            var request = new HttpRequestMessage(method, new Uri(new Uri(BASE_URL), uri));
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (Application.Current != null && Application.Current.Properties.TryGetValue("AuthToken", out object token)
                && token != null && !string.IsNullOrEmpty(token.ToString()))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.ToString());
            }
            if (json != null)
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            return request;
        }

        /// <summary>GET: devuelve el cuerpo; lanza HttpRequestException si la respuesta no es exitosa.</summary>
        public async Task<string> Get(string uri)
        {
            using (HttpResponseMessage response = await client.SendAsync(CreateRequest(HttpMethod.Get, uri)))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }

        /// <summary>GET: devuelve la respuesta tal cual, exitosa o no.</summary>
        public async Task<HttpResponseMessage> GetAsync(string uri)
        {
            return await client.SendAsync(CreateRequest(HttpMethod.Get, uri));
        }

        /// <summary>POST de un JSON: devuelve el cuerpo, o "Error" si el servidor no la acepta o no responde.</summary>
        public async Task<string> Post(string uri, string json)
        {
            return await Send(HttpMethod.Post, uri, json);
        }

        /// <summary>PUT de un JSON: devuelve el cuerpo, o "Error" si el servidor no la acepta o no responde.</summary>
        public async Task<string> Put(string uri, string json)
        {
            return await Send(HttpMethod.Put, uri, json);
        }

        private async Task<string> Send(HttpMethod method, string uri, string json)
        {
            try
            {
                using (HttpResponseMessage response = await client.SendAsync(CreateRequest(method, uri, json)))
                {
                    if (!response.IsSuccessStatusCode)
                        return ERROR;
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (HttpRequestException)
            {
                return ERROR;
            }
            catch (TaskCanceledException)
            {
                return ERROR;
            }
        }

        /// <summary>Convierte el cuerpo JSON de una respuesta (ya leída por GetAsync) al modelo T.</summary>
        public T ConvertObject<T>(HttpResponseMessage response)
        {
            string json = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
