// Stands for the old Stripe.net token API: card tokens created at Stripe's v1/tokens (base CYVIDOR_STRIPE_URL).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;

namespace Stripe
{
    public static class StripeConfiguration
    {
        public static string ApiKey { get; set; }
    }

    public class CreditCardOptions
    {
        public string Number { get; set; }

        public long? ExpMonth { get; set; }

        public long? ExpYear { get; set; }

        public string Cvc { get; set; }

        public string AddressZip { get; set; }
    }

    public class TokenCreateOptions
    {
        public CreditCardOptions Card { get; set; }
    }

    public class Token
    {
        public string Id { get; set; }
    }

    public class StripeException : Exception
    {
        public StripeException(string message) : base(message)
        {
        }
    }

    public class TokenService
    {
        private static readonly HttpClient http = new HttpClient();

        public Token Create(TokenCreateOptions options)
        {
            string baseUrl = Environment.GetEnvironmentVariable("CYVIDOR_STRIPE_URL");
            if (string.IsNullOrEmpty(baseUrl))
            {
                // Without CYVIDOR_STRIPE_URL the request goes to a local address; Stripe.net sends
                // it to Stripe's own API host.
                baseUrl = "http://localhost:5080/stripe/";
            }
            if (!baseUrl.EndsWith("/"))
            {
                baseUrl += "/";
            }
            List<KeyValuePair<string, string>> form = new List<KeyValuePair<string, string>>();
            CreditCardOptions card = options.Card;
            Add(form, "card[number]", card?.Number);
            Add(form, "card[exp_month]", card?.ExpMonth?.ToString());
            Add(form, "card[exp_year]", card?.ExpYear?.ToString());
            Add(form, "card[cvc]", card?.Cvc);
            Add(form, "card[address_zip]", card?.AddressZip);

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, baseUrl + "v1/tokens")
            {
                Content = new FormUrlEncodedContent(form)
            };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", StripeConfiguration.ApiKey ?? "");

            // Stripe.net's Create is synchronous.
            using (HttpResponseMessage response = http.Send(request))
            using (StreamReader reader = new StreamReader(response.Content.ReadAsStream()))
            using (JsonDocument json = JsonDocument.Parse(reader.ReadToEnd()))
            {
                JsonElement root = json.RootElement;
                if (!response.IsSuccessStatusCode)
                {
                    string message = root.TryGetProperty("error", out JsonElement error) && error.TryGetProperty("message", out JsonElement text)
                        ? text.GetString()
                        : "Stripe answered " + (int)response.StatusCode;
                    // Only the message is kept; Stripe.net's StripeException also carries the HTTP
                    // status and the parsed Stripe error.
                    throw new StripeException(message);
                }
                // Only the id is read; Stripe.net's Token also fills the card and the other fields
                // of the reply.
                return new Token { Id = root.GetProperty("id").GetString() };
            }
        }

        private static void Add(List<KeyValuePair<string, string>> form, string name, string value)
        {
            if (value != null)
            {
                form.Add(new KeyValuePair<string, string>(name, value));
            }
        }
    }
}
