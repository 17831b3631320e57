// Stand-in for every server the CyviDor app talks to: the restaurant backend (/api/...), PayU (/payu/...),
// Stripe (/stripe/v1/...), Google Maps web services (/maps/api/...) and an SMTP server (Smtp.cs).
// Seed data (config, menu, coupons, places, PSE banks, SMTP accounts) comes from seed.json; users,
// orders, addresses, wait lists, tokens and transactions are kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CyviDorServer
{
    public static class Program
    {
        public static async Task Main()
        {
            string url = Env("CYVIDOR_SERVER_URLS", "http://localhost:5080");
            int smtpPort = int.Parse(Env("CYVIDOR_SMTP_PORT", "587"));
            string mailbox = Env("CYVIDOR_MAILBOX", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cyvidor-server", "mailbox"));
            await using StubServer server = await StubServer.StartAsync(url, smtpPort, mailbox);
            Console.WriteLine($"CyviDor stand-in server on {server.Url} (SMTP localhost:{server.SmtpPort}, mailbox {server.MailboxDir}). Ctrl+C stops it.");
            await server.App.WaitForShutdownAsync();
        }

        static string Env(string name, string def)
        {
            string v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? def : v;
        }
    }

    /// <summary>The running stand-in: HTTP on Url, SMTP on SmtpPort; DisposeAsync stops both.</summary>
    public sealed class StubServer : IAsyncDisposable
    {
        public WebApplication App { get; private set; }
        public string Url { get; private set; }
        public int SmtpPort { get; private set; }
        public string MailboxDir { get; private set; }
        SmtpServer smtp;

        /// <summary>Starts on url (port 0: a free port is chosen) and SMTP on smtpPort (0: a free port).</summary>
        public static async Task<StubServer> StartAsync(string url, int smtpPort, string mailboxDir)
        {
            var uri = new Uri(url);
            if (uri.Port == 0)
                url = new UriBuilder(uri) { Port = FreePort() }.Uri.ToString().TrimEnd('/');
            JsonObject seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json"))).AsObject();
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseUrls(url);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            var app = builder.Build();
            new Handlers(seed).Map(app);
            await app.StartAsync();
            var server = new StubServer { App = app, MailboxDir = mailboxDir };
            server.Url = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            server.smtp = new SmtpServer(seed["smtpAccounts"].AsArray(), mailboxDir);
            server.SmtpPort = server.smtp.Start(smtpPort);
            return server;
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public async ValueTask DisposeAsync()
        {
            smtp?.Stop();
            await App.StopAsync();
            await App.DisposeAsync();
        }
    }

    class Handlers
    {
        readonly JsonObject seed;
        readonly object gate = new object();
        readonly Dictionary<string, JsonObject> users = new Dictionary<string, JsonObject>(StringComparer.OrdinalIgnoreCase);
        readonly List<JsonObject> orders = new List<JsonObject>();
        readonly List<JsonObject> waitLists = new List<JsonObject>();
        readonly Dictionary<string, JsonObject> stripeTokens = new Dictionary<string, JsonObject>();
        readonly List<JsonObject> charges = new List<JsonObject>();
        readonly Dictionary<string, JsonObject> payuTokens = new Dictionary<string, JsonObject>();
        readonly Dictionary<string, JsonObject> pseTransactions = new Dictionary<string, JsonObject>();
        long payuOrders = 100000000;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public Handlers(JsonObject seed) { this.seed = seed; }

        public void Map(WebApplication app)
        {
            // Restaurant backend: every request needs a non-empty Authorization header (pictures are loaded by the image loader, without it).
            app.MapGet("/api/picture/{id}", Picture);
            var api = app.MapGroup("/api").AddEndpointFilter(async (ctx, next) =>
            {
                string auth = ctx.HttpContext.Request.Headers.Authorization.ToString();
                if (string.IsNullOrWhiteSpace(auth) || auth.Trim() == "Bearer")
                    return Results.Json(new JsonObject { ["message"] = "Unauthorized: missing token" }, statusCode: 401);
                return await next(ctx);
            });
            api.MapGet("/config", (HttpRequest r) => Config(r));
            api.MapGet("/config/client", (HttpRequest r) => Config(r));
            api.MapGet("/menu", () => Results.Json(seed["menu"].DeepClone()));
            api.MapPost("/user", SaveUser);
            api.MapGet("/user/{user}", (string user) => Locked(() => Results.Json(users.TryGetValue(user, out var u) ? u.DeepClone() : null)));
            api.MapPost("/user/validate", ValidateUser);
            api.MapPost("/user/address", (JsonObject body) => Address(body, false));
            api.MapPost("/user/address/delete", (JsonObject body) => Address(body, true));
            api.MapGet("/user/{user}/address", (string user) => Locked(() =>
                Results.Json(users.TryGetValue(user, out var u) ? (u["listAddress"]?.DeepClone() ?? new JsonArray()) : new JsonArray())));
            api.MapPost("/order", CreateOrder);
            api.MapGet("/order/user/{user}", (string user) => Locked(() => Results.Json(new JsonArray(orders
                .Where(o => string.Equals(Str(o["user"]?["email"]), user, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(o => Date(o["orderDate"])).Select(o => o.DeepClone()).ToArray()))));
            api.MapGet("/waitlist", () => Locked(() => Results.Json(new JsonArray(waitLists.Select(w => w.DeepClone()).ToArray()))));
            api.MapPost("/waitlist", CreateWaitList);
            api.MapPut("/waitlist", UpdateWaitList);
            api.MapGet("/waitlist/date/{**document}", (string document) => Locked(() => Results.Json(new JsonArray(
                waitLists.Where(w => SameDay(w["waitListDate"], document)).Select(w => w.DeepClone()).ToArray()))));
            api.MapGet("/waitlist/{id}", (string id) => Locked(() => Results.Json(waitLists.FirstOrDefault(w => Str(w["id"]) == id)?.DeepClone())));
            api.MapGet("/coupon/validate/{code}/{email}/{total}", ValidateCoupon);
            api.MapPost("/payment/charge", (HttpRequest r, JsonObject body) => Charge(r, body));
            api.MapPost("/staff/order/{id}/status/{status}", StaffOrderStatus);
            api.MapPost("/staff/waitlist/{id}/status/{status}", (string id, string status) => Locked(() =>
            {
                var w = waitLists.FirstOrDefault(x => Str(x["id"]) == id);
                if (w == null) return Results.NotFound();
                w["status"] = status;
                w["waitListChangeDateStatus"] = Now();
                return Results.Json(w.DeepClone());
            }));
            // Stripe, PayU, Google.
            app.MapPost("/stripe/v1/tokens", async (HttpRequest r) => StripeToken(r, r.HasFormContentType ? await r.ReadFormAsync() : FormCollection.Empty));
            app.MapPost("/payu/bank/{tx}", PseBankPage);
            app.MapGet("/payu/bank/{tx}", PseBankPage);
            app.MapPost("/payu/{**path}", (HttpRequest r, JsonObject body) => Locked(() => Results.Json(Payu(r, body))));
            app.MapGet("/maps/api/place/autocomplete/json", Autocomplete);
            app.MapGet("/maps/api/place/details/json", PlaceDetails);
            app.MapGet("/maps/api/geocode/json", Geocode);
        }

        IResult Locked(Func<IResult> f) { lock (gate) return f(); }

        static string Str(JsonNode n) => n == null ? null : n.GetValueKind() == System.Text.Json.JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();
        static double Num(JsonNode n)
        {
            if (n == null) return 0;
            string s = Str(n);
            return double.TryParse(s, NumberStyles.Float, Inv, out double d) || double.TryParse(s.Replace(',', '.'), NumberStyles.Float, Inv, out d) ? d : 0;
        }
        static string Now() => DateTime.Now.ToString("o", Inv);
        static DateTime Date(JsonNode n) => DateTime.TryParse(Str(n), Inv, DateTimeStyles.None, out DateTime d) ? d : DateTime.MinValue;
        static string NewId(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
        static string BaseUrl(HttpRequest r) => r.Scheme + "://" + r.Host;

        static readonly string[] DateFormats = { "yyyy-MM-dd", "yyyyMMdd", "dd-MM-yyyy", "MM-dd-yyyy", "dd/MM/yyyy", "MM/dd/yyyy", "yyyy/MM/dd", "dd.MM.yyyy", "M/d/yyyy", "d/M/yyyy" };
        static bool SameDay(JsonNode date, string document)
        {
            DateTime d = Date(date);
            document = Uri.UnescapeDataString(document ?? "").Trim('/');
            return d != DateTime.MinValue && DateFormats.Any(f => d.ToString(f, Inv) == document);
        }

        // ---- Restaurant backend ----

        IResult Config(HttpRequest r) =>
            Results.Json(JsonNode.Parse(seed["config"].ToJsonString().Replace("{server}", BaseUrl(r))));

        IResult Picture(string id)
        {
            string name = null;
            foreach (var holder in seed["menu"].AsArray().Concat(seed["config"]["client"]["locations"].AsArray()))
                if (holder["pictures"]?.AsArray().Any(p => Str(p["id"]) == id || Str(p["picture"]) == id) == true)
                    name = Str(holder["name"]);
            foreach (var l in seed["config"]["client"]["locations"].AsArray())
                foreach (var t in l["paymentConfig"]?["paymentsTransfer"]?.AsArray() ?? new JsonArray())
                    if (Str(t["picture"]?["id"]) == id || Str(t["picture"]?["picture"]) == id) name = Str(t["name"]);
            if (name == null) return Results.NotFound();
            int hue = Math.Abs(name.GetHashCode()) % 360;
            string svg = $"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"320\" height=\"200\"><rect width=\"320\" height=\"200\" fill=\"hsl({hue},60%,70%)\"/>" +
                $"<text x=\"160\" y=\"105\" font-size=\"22\" text-anchor=\"middle\">{WebUtility.HtmlEncode(name)}</text></svg>";
            return Results.Text(svg, "image/svg+xml");
        }

        static IResult UserAnswer(bool error, string message, string data = null) => Results.Json(new JsonObject
        {
            ["isError"] = error,
            ["message"] = message,
            ["data"] = data,
            ["created"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            ["response"] = error ? null : new JsonObject { ["responseCode"] = 200, ["responseMessage"] = message },
        });

        IResult SaveUser(JsonObject body) => Locked(() =>
        {
            var user = body["user"] as JsonObject;
            string email = Str(user?["email"])?.Trim();
            if (string.IsNullOrEmpty(email)) return UserAnswer(true, "The user's e-mail is required");
            user = user.DeepClone().AsObject();
            string message = "User created";
            if (users.TryGetValue(email, out var old))
            {
                message = "User updated";
                if (user["listAddress"] == null) user["listAddress"] = old["listAddress"]?.DeepClone();
                // Points are the server's: keep its totals, take only the "active" flag the app sends.
                if (old["rewards"] is JsonObject oldRewards)
                {
                    var rewards = oldRewards.DeepClone().AsObject();
                    if (user["rewards"]?["active"] != null) rewards["active"] = user["rewards"]["active"].DeepClone();
                    user["rewards"] = rewards;
                }
            }
            user["listAddress"] ??= new JsonArray();
            user["rewards"] ??= new JsonObject { ["totalPoints"] = 0, ["active"] = false, ["redeemedPoints"] = 0 };
            users[email] = user;
            return UserAnswer(false, message, email);
        });

        IResult ValidateUser(JsonObject body) => Locked(() =>
        {
            string email = Str(body["user"]?["email"]);
            if (email == null || !users.TryGetValue(email, out var u)) return UserAnswer(true, "User not found");
            string sent = Str(body["user"]?["passwd"]), kept = Str(u["passwd"]);
            if (!string.IsNullOrEmpty(kept) && sent != kept) return UserAnswer(true, "Wrong password");
            return UserAnswer(false, "User valid", email);
        });

        static bool SameAddress(JsonNode a, JsonNode b) =>
            string.Equals(Str(a?["tag"]) ?? "", Str(b?["tag"]) ?? "", StringComparison.OrdinalIgnoreCase) &&
            string.Equals(Str(a?["formattedAddress"]) ?? "", Str(b?["formattedAddress"]) ?? "", StringComparison.OrdinalIgnoreCase);

        IResult Address(JsonObject body, bool delete) => Locked(() =>
        {
            string email = Str(body["email"]);
            var address = body["address"] as JsonObject;
            if (email == null || !users.TryGetValue(email, out var u)) return UserAnswer(true, "User not found");
            if (address == null) return UserAnswer(true, "The address is required");
            var list = (u["listAddress"] as JsonArray) ?? new JsonArray();
            u["listAddress"] = list;
            var same = list.Where(a => SameAddress(a, address) ||
                (!delete && !string.IsNullOrEmpty(Str(address["tag"])) && string.Equals(Str(a?["tag"]), Str(address["tag"]), StringComparison.OrdinalIgnoreCase))).ToList();
            if (delete && same.Count == 0) return UserAnswer(true, "Address not found");
            foreach (var a in same) list.Remove(a);
            if (!delete)
            {
                if (string.IsNullOrEmpty(Str(address["formattedAddress"]))) return UserAnswer(true, "The address is required");
                list.Add(address.DeepClone());
            }
            return UserAnswer(false, delete ? "Address deleted" : "Address saved", email);
        });

        IResult CreateOrder(JsonObject body) => Locked(() =>
        {
            string email = Str(body["user"]?["email"]);
            if (!(body["orderItems"] is JsonArray items) || items.Count == 0 || string.IsNullOrEmpty(email))
                return Results.Text("Error", statusCode: 400);
            int points = (int)Num(body["orderRewards"]?["pointsOrder"]);
            users.TryGetValue(email, out var user);
            if (points < 0)
            {
                var rw = user?["rewards"];
                if (rw == null || Num(rw["totalPoints"]) + Num(rw["redeemedPoints"]) < -points)
                    return Results.Text("Error", statusCode: 400);
                rw["redeemedPoints"] = (int)Num(rw["redeemedPoints"]) + points;
            }
            var order = body.DeepClone().AsObject();
            order["id"] = NewId("ORD-");
            order["orderDate"] = Now();
            order["status"] = "PLACED";
            order["complete"] = false;
            orders.Add(order);
            return Results.Json(order.DeepClone());
        });

        IResult StaffOrderStatus(string id, string status) => Locked(() =>
        {
            var o = orders.FirstOrDefault(x => Str(x["id"]) == id);
            if (o == null) return Results.NotFound();
            status = status.ToUpperInvariant();
            o["status"] = status;
            o["complete"] = status == "COMPLETE" || status == "CANCELED";
            // A completed order earns the user the points the app computed for it (orderRewards.pointsOrder > 0).
            int earned = (int)Num(o["orderRewards"]?["pointsOrder"]);
            if (status == "COMPLETE" && earned > 0 && o["pointsCredited"] == null
                && users.TryGetValue(Str(o["user"]?["email"]) ?? "", out var u) && u["rewards"] is JsonObject ur)
            {
                ur["totalPoints"] = (int)Num(ur["totalPoints"]) + earned;
                o["pointsCredited"] = earned;
            }
            return Results.Json(o.DeepClone());
        });

        IResult CreateWaitList(JsonObject body) => Locked(() =>
        {
            if (string.IsNullOrEmpty(Str(body["user"]?["email"])) || Num(body["quantityPeople"]) <= 0)
                return Results.Text("Error", statusCode: 400);
            var w = body.DeepClone().AsObject();
            w["id"] = NewId("WL-");
            if (Date(w["waitListDate"]) == DateTime.MinValue) w["waitListDate"] = Now();
            w["waitListChangeDateStatus"] = Now();
            w["status"] ??= "";
            waitLists.Add(w);
            return Results.Json(w.DeepClone());
        });

        IResult UpdateWaitList(JsonObject body) => Locked(() =>
        {
            int i = waitLists.FindIndex(x => Str(x["id"]) == Str(body["id"]));
            if (i < 0) return Results.Text("Error", statusCode: 404);
            var w = body.DeepClone().AsObject();
            if (Str(w["status"]) != Str(waitLists[i]["status"])) w["waitListChangeDateStatus"] = Now();
            waitLists[i] = w;
            return Results.Json(w.DeepClone());
        });

        IResult ValidateCoupon(string code, string email, string total) => Locked(() =>
        {
            IResult Error(string m) => Results.Json(new JsonObject { ["message"] = m }, statusCode: 400);
            var coupon = seed["coupons"].AsArray().FirstOrDefault(c => string.Equals(Str(c["code"]), code?.Trim(), StringComparison.OrdinalIgnoreCase));
            if (coupon == null) return Error($"The coupon {code} does not exist");
            if (Date(coupon["expires"]).Date.AddDays(1) <= DateTime.Now) return Error($"The coupon {Str(coupon["code"])} expired on {Str(coupon["expires"])}");
            if (!double.TryParse(total, NumberStyles.Float, Inv, out double t)) double.TryParse(total?.Replace(',', '.'), NumberStyles.Float, Inv, out t);
            double min = Num(coupon["minimumOrder"]);
            if (t < min) return Error($"The coupon {Str(coupon["code"])} needs an order of at least {min.ToString("0.00", Inv)}");
            if (orders.Any(o => string.Equals(Str(o["user"]?["email"]), email, StringComparison.OrdinalIgnoreCase)
                && string.Equals(Str(o["coupon"]?["code"]), Str(coupon["code"]), StringComparison.OrdinalIgnoreCase)))
                return Error($"The coupon {Str(coupon["code"])} was already used");
            return Results.Json(coupon.DeepClone());
        });

        // payment/charge: a Stripe-style charge by token (ChargeRequest -> ChargeResponse); a PayU request
        // (when the app does not pay PayU directly) is run by the PayU stand-in and answered as a ChargeResponse.
        IResult Charge(HttpRequest r, JsonObject body) => Locked(() =>
        {
            JsonObject Answer(string id, string status, string message, string bankUrl = null) =>
                new JsonObject { ["id"] = id, ["status"] = status, ["message"] = message, ["bankUrl"] = bankUrl };
            if (body["command"] != null)
            {
                var p = Payu(r, body);
                var tr = p["transactionResponse"];
                return Results.Json(Str(p["code"]) == "SUCCESS"
                    ? Answer(Str(tr["orderId"]), Str(tr["state"]), Str(tr["responseCode"]), Str(tr["extraParameters"]?["BANK_URL"]))
                    : Answer(null, Str(p["code"]), Str(p["error"])));
            }
            string token = Str(body["token"]);
            int amount = (int)Num(body["amount"]);
            if (token == null || !stripeTokens.TryGetValue(token, out var card)) return Results.Json(Answer(null, "failed", $"No such token: '{token}'"));
            if ((bool)card["used"]) return Results.Json(Answer(null, "failed", "You cannot use a Stripe token more than once"));
            // Stripe's minimum charge depends on the currency; here 50 smallest units is required
            // whatever currency is meant.
            if (amount < 50) return Results.Json(Answer(null, "failed", "Amount must be at least 50 cents"));
            card["used"] = true;
            string id = NewId("ch_");
            // Whether Stripe declines a card depends on its test card numbers or the issuing bank;
            // here only numbers listed under stripe.declinedCards in seed.json are declined.
            bool declined = seed["stripe"]["declinedCards"].AsArray().Any(n => Str(n) == Str(card["number"]));
            charges.Add(new JsonObject { ["id"] = id, ["amount"] = amount, ["fee"] = Num(body["fee"]), ["connectedAccount"] = Str(body["connectedAccount"]), ["paid"] = !declined });
            return Results.Json(declined ? Answer(id, "failed", "Your card was declined.")
                : Answer(id, "succeeded", $"Charged {(amount / 100.0).ToString("0.00", Inv)} to {Str(card["brand"])} ending in {Str(card["last4"])}"));
        });

        // ---- Cards ----

        static bool Luhn(string n)
        {
            if (string.IsNullOrEmpty(n) || n.Length < 12 || n.Length > 19 || !n.All(char.IsDigit)) return false;
            int sum = 0;
            for (int i = 0; i < n.Length; i++)
            {
                int d = n[n.Length - 1 - i] - '0';
                if (i % 2 == 1) { d *= 2; if (d > 9) d -= 9; }
                sum += d;
            }
            return sum % 10 == 0;
        }

        static string Brand(string n) =>
            n.StartsWith("4") ? "Visa" : n.StartsWith("5") || n.StartsWith("2") ? "MasterCard" : n.StartsWith("34") || n.StartsWith("37") ? "American Express" : n.StartsWith("3") ? "Diners Club" : "Unknown";

        static bool Expired(int year, int month) => year < 100 ? Expired(year + 2000, month) : new DateTime(year, Math.Clamp(month, 1, 12), 1).AddMonths(1) <= DateTime.Now;

        IResult StripeToken(HttpRequest r, IFormCollection f) => Locked(() =>
        {
            IResult Error(int status, string type, string code, string message) =>
                Results.Json(new JsonObject { ["error"] = new JsonObject { ["type"] = type, ["code"] = code, ["message"] = message } }, statusCode: status);
            string auth = r.Headers.Authorization.ToString();
            // Stripe refuses a key it does not know; here any non-empty text after "Bearer " is
            // taken as a valid key.
            if (!auth.StartsWith("Bearer ") || auth.Length <= 7) return Error(401, "invalid_request_error", "api_key_missing", "You did not provide an API key.");
            string number = new string(f["card[number]"].ToString().Where(c => c != ' ' && c != '-').ToArray());
            if (!Luhn(number)) return Error(402, "card_error", "incorrect_number", "Your card number is incorrect.");
            if (!int.TryParse(f["card[exp_month]"], out int month) || month < 1 || month > 12)
                return Error(402, "card_error", "invalid_expiry_month", "Your card's expiration month is invalid.");
            if (!int.TryParse(f["card[exp_year]"], out int year) || year < 0 || Expired(year, month))
                return Error(402, "card_error", "invalid_expiry_year", "Your card's expiration year is invalid.");
            string cvc = f["card[cvc]"];
            if (string.IsNullOrEmpty(cvc) || cvc.Length < 3 || cvc.Length > 4 || !cvc.All(char.IsDigit))
                return Error(402, "card_error", "invalid_cvc", "Your card's security code is invalid.");
            string id = NewId("tok_");
            var card = new JsonObject
            {
                ["id"] = NewId("card_"), ["last4"] = number.Substring(number.Length - 4), ["brand"] = Brand(number),
                ["exp_month"] = month, ["exp_year"] = year < 100 ? year + 2000 : year,
                ["address_zip"] = f["card[address_zip]"].ToString(), ["name"] = f["card[name]"].ToString(),
            };
            stripeTokens[id] = new JsonObject { ["number"] = number, ["last4"] = card["last4"].DeepClone(), ["brand"] = card["brand"].DeepClone(), ["used"] = false };
            // Stripe's token object also carries fields such as created and livemode; this answer
            // has only id, object, type, used and card.
            return Results.Json(new JsonObject { ["id"] = id, ["object"] = "token", ["type"] = "card", ["used"] = false, ["card"] = card });
        });

        // ---- PayU (payments API 4.0: CREATE_TOKEN, GET_BANKS_LIST, SUBMIT_TRANSACTION) ----

        JsonObject Payu(HttpRequest r, JsonObject body)
        {
            JsonObject Fail(string error) => new JsonObject { ["code"] = "ERROR", ["error"] = error, ["transactionResponse"] = null };
            var config = seed["config"]["client"]["locations"].AsArray().Select(l => l["paymentConfig"]?["payuConfig"])
                .FirstOrDefault(c => c != null && Str(c["apiKey"]) == Str(body["merchant"]?["apiKey"]) && Str(c["apiLogin"]) == Str(body["merchant"]?["apiLogin"]));
            if (config == null) return Fail("Invalid credentials");
            switch (Str(body["command"]))
            {
                case "GET_BANKS_LIST":
                    if (Str(body["bankListInformation"]?["paymentMethod"]) != "PSE") return Fail("Invalid payment method");
                    return new JsonObject
                    {
                        ["code"] = "SUCCESS", ["error"] = null,
                        ["banks"] = new JsonArray(seed["pseBanks"].AsArray().Select(b => (JsonNode)new JsonObject
                            { ["id"] = b["id"].DeepClone(), ["description"] = b["description"].DeepClone(), ["pseCode"] = b["pseCode"].DeepClone() }).ToArray()),
                    };
                case "CREATE_TOKEN":
                {
                    var t = body["creditCardToken"];
                    string error = CardError(Str(t?["number"]), Str(t?["expirationDate"]), null);
                    if (error == null && string.IsNullOrEmpty(Str(t["name"]))) error = "The card holder's name is required";
                    if (error == null && string.IsNullOrEmpty(Str(t["paymentMethod"]))) error = "Unknown card franchise";
                    if (error != null) return Fail(error);
                    var token = t.DeepClone().AsObject();
                    string num = Str(t["number"]);
                    token["creditCardTokenId"] = Guid.NewGuid().ToString();
                    token["maskedNumber"] = num.Substring(0, 6) + new string('*', num.Length - 10) + num.Substring(num.Length - 4);
                    payuTokens[Str(token["creditCardTokenId"])] = token;
                    return new JsonObject { ["code"] = "SUCCESS", ["error"] = null, ["creditCardToken"] = token.DeepClone() };
                }
                case "SUBMIT_TRANSACTION":
                {
                    var tx = body["transaction"];
                    var order = tx?["order"];
                    string value = Str(order?["additionalValues"]?["TX_VALUE"]?["value"]), currency = Str(order?["additionalValues"]?["TX_VALUE"]?["currency"]);
                    if (Num(value) <= 0 || string.IsNullOrEmpty(currency)) return Fail("The transaction value is invalid");
                    if (Str(order["accountId"]) != Str(config["accountId"])) return Fail("Invalid account");
                    string signature = Md5(string.Join("~", Str(config["apiKey"]), Str(config["merchantId"]), Str(order["referenceCode"]), value, currency));
                    if (!string.Equals(signature, Str(order["signature"]), StringComparison.OrdinalIgnoreCase)) return Fail("Invalid signature");
                    bool test = Str(body["test"]) == "true";
                    string orderId = (++payuOrders).ToString(Inv), txId = Guid.NewGuid().ToString();
                    var answer = new JsonObject
                    {
                        ["orderId"] = orderId, ["transactionId"] = txId, ["operationDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", Inv),
                        ["extraParameters"] = new JsonObject(), ["additionalInfo"] = new JsonObject { ["paymentNetwork"] = "PAYU_TEST", ["transactionType"] = "AUTHORIZATION_AND_CAPTURE" },
                    };
                    if (Str(tx["paymentMethod"]) == "PSE")
                    {
                        var extra = tx["extraParameters"];
                        var bank = seed["pseBanks"].AsArray().FirstOrDefault(b => Str(b["pseCode"]) == Str(extra?["FINANCIAL_INSTITUTION_CODE"]));
                        if (bank == null) return Fail("Unknown financial institution");
                        if (string.IsNullOrEmpty(Str(extra["RESPONSE_URL"]))) return Fail("RESPONSE_URL is required for PSE");
                        pseTransactions[txId] = new JsonObject
                        {
                            ["bank"] = bank.DeepClone(), ["responseUrl"] = Str(extra["RESPONSE_URL"]), ["referenceCode"] = Str(order["referenceCode"]),
                            ["value"] = value, ["currency"] = currency, ["description"] = Str(order["description"]), ["orderId"] = orderId,
                            ["merchantId"] = Str(config["merchantId"]), ["pseReference1"] = Str(extra["PSE_REFERENCE1"]), ["state"] = "PENDING",
                        };
                        answer["state"] = "PENDING";
                        answer["responseCode"] = "PENDING_TRANSACTION_CONFIRMATION";
                        answer["pendingReason"] = "AWAITING_NOTIFICATION";
                        answer["trazabilityCode"] = txId.Substring(0, 8);
                        answer["extraParameters"] = new JsonObject { ["TRANSACTION_CYCLE"] = "1", ["BANK_URL"] = BaseUrl(r) + "/payu/bank/" + txId };
                    }
                    else
                    {
                        var card = tx["creditCard"];
                        string number = Str(card?["number"]);
                        string error = CardError(number, Str(card?["expirationDate"]), Str(card?["securityCode"]));
                        string code = error != null ? "INVALID_CARD"
                            : seed["payu"]["declinedCards"].AsArray().Any(n => Str(n) == number) ? "PAYMENT_NETWORK_REJECTED"
                            : test && Str(card["name"]) != "APPROVED" ? "ANTIFRAUD_REJECTED" : null;
                        answer["state"] = code == null ? "APPROVED" : "DECLINED";
                        answer["responseCode"] = code ?? "APPROVED";
                        answer["responseMessage"] = code == null ? "Approved" : error ?? (code == "ANTIFRAUD_REJECTED" ? "Rejected by the test rule (holder name is not APPROVED)" : "Declined by the card's bank");
                        answer["paymentNetworkResponseCode"] = code == null ? "00" : "05";
                        answer["AuthorizationCode"] = code == null ? new Random().Next(100000, 999999).ToString(Inv) : null;
                        if (code != null) answer["paymentNetworkResponseErrorMessage"] = answer["responseMessage"].DeepClone();
                    }
                    return new JsonObject { ["code"] = "SUCCESS", ["error"] = null, ["transactionResponse"] = answer };
                }
                default:
                    return Fail("Unknown command " + Str(body["command"]));
            }
        }

        // PayU card check: number by Luhn, expiration "yyyy/MM" not past, security code 3-4 digits (when given).
        static string CardError(string number, string expiration, string cvc)
        {
            if (!Luhn(number)) return "Invalid credit card number";
            string[] parts = (expiration ?? "").Split('/');
            if (parts.Length != 2 || parts[0].Length != 4 || !int.TryParse(parts[0], out int y) || !int.TryParse(parts[1], out int m) || m < 1 || m > 12)
                return "Invalid expiration date (yyyy/MM)";
            if (Expired(y, m)) return "The card has expired";
            if (cvc != null && (cvc.Length < 3 || cvc.Length > 4 || !cvc.All(char.IsDigit))) return "Invalid security code";
            return null;
        }

        static string Md5(string s) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s)));

        // The bank's page for a PSE payment: it decides by the bank's seed outcome and sends the payer back to RESPONSE_URL.
        IResult PseBankPage(string tx) => Locked(() =>
        {
            if (!pseTransactions.TryGetValue(tx, out var t)) return Results.NotFound();
            string outcome = Str(t["bank"]["outcome"]);
            (string state, string code, string lap, string message) = outcome == "approve" ? ("4", "1", "APPROVED", "Transacción aprobada")
                : outcome == "reject" ? ("6", "4", "DECLINED", "Transacción rechazada")
                : outcome == "pending" ? ("7", "25", "PENDING", "Transacción pendiente") : ("6", "5", "ERROR", "Transacción fallida");
            t["state"] = lap;
            var q = new List<KeyValuePair<string, string>>
            {
                new("merchantId", Str(t["merchantId"])), new("transactionState", state), new("polTransactionState", state),
                new("polResponseCode", code), new("lapTransactionState", lap), new("message", message),
                new("referenceCode", Str(t["referenceCode"])), new("reference_pol", Str(t["orderId"])), new("transactionId", tx),
                new("TX_VALUE", Str(t["value"])), new("currency", Str(t["currency"])), new("description", Str(t["description"])),
                new("pseBank", Str(t["bank"]["description"])), new("cus", tx.Substring(0, 8)), new("pseReference1", Str(t["pseReference1"])),
                new("processingDate", DateTime.Now.ToString("yyyy-MM-dd", Inv)),
            };
            string url = Str(t["responseUrl"]);
            url += (url.Contains('?') ? "&" : "?") + string.Join("&", q.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value ?? "")));
            return Results.Redirect(url);
        });

        // ---- Google Maps web services ----

        static string Fold(string s) => new string((s ?? "").Normalize(NormalizationForm.FormD)
            .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray()).ToLowerInvariant();
        static string Formatted(JsonNode p) => $"{Str(p["route"])} # {Str(p["number"])}, {Str(p["locality"])}, {Str(p["area"])} {Str(p["postalCode"])}, {Str(p["country"])}";
        static IResult Denied() => Results.Json(new JsonObject { ["status"] = "REQUEST_DENIED", ["error_message"] = "The provided API key is invalid." });

        static JsonArray Components(JsonNode p)
        {
            JsonNode C(string l, string s, string type) => new JsonObject { ["long_name"] = l, ["short_name"] = s, ["types"] = new JsonArray(type) };
            return new JsonArray(C(Str(p["number"]), Str(p["number"]), "street_number"), C(Str(p["route"]), Str(p["route"]), "route"),
                C(Str(p["locality"]), Str(p["locality"]), "locality"), C(Str(p["area"]), Str(p["area"]), "administrative_area_level_1"),
                C(Str(p["country"]), Str(p["countryCode"]), "country"), C(Str(p["postalCode"]), Str(p["postalCode"]), "postal_code"));
        }

        static JsonObject Geometry(JsonNode p) => new JsonObject { ["location"] = new JsonObject { ["lat"] = p["lat"].DeepClone(), ["lng"] = p["lng"].DeepClone() } };

        static double Km(double lat1, double lng1, double lat2, double lng2)
        {
            double rad = Math.PI / 180, dLat = (lat2 - lat1) * rad, dLng = (lng2 - lng1) * rad;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Pow(Math.Sin(dLng / 2), 2);
            return 6371 * 2 * Math.Asin(Math.Sqrt(a));
        }

        static bool LatLng(string s, out double lat, out double lng)
        {
            lat = lng = 0;
            string[] p = (s ?? "").Split(',');
            return p.Length == 2 && double.TryParse(p[0], NumberStyles.Float, Inv, out lat) && double.TryParse(p[1], NumberStyles.Float, Inv, out lng);
        }

        IResult Autocomplete(string input, string key, string location)
        {
            // Google checks the key itself and answers REQUEST_DENIED for one it does not
            // recognise; here any non-empty key passes.
            if (string.IsNullOrEmpty(key)) return Denied();
            string[] words = Fold(input).Split(new[] { ' ', ',', '#' }, StringSplitOptions.RemoveEmptyEntries);
            // Google answers INVALID_REQUEST when input is missing and returns at most five
            // predictions. Here empty input gives ZERO_RESULTS, and every seed place whose name
            // and address contain all the folded words is returned.
            var found = seed["places"].AsArray().Where(p => words.Length > 0 && words.All(w => Fold(Str(p["name"]) + ", " + Formatted(p)).Contains(w)));
            // For Google, location only biases which predictions come back; here it sorts all
            // matches by straight-line distance, nearest first.
            if (LatLng(location, out double lat, out double lng))
                found = found.OrderBy(p => Km(lat, lng, Num(p["lat"]), Num(p["lng"])));
            var predictions = new JsonArray(found.Select(p => (JsonNode)new JsonObject
            {
                ["description"] = Str(p["name"]) + ", " + Formatted(p), ["place_id"] = Str(p["placeId"]),
                ["structured_formatting"] = new JsonObject { ["main_text"] = Str(p["name"]), ["secondary_text"] = Formatted(p) },
            }).ToArray());
            return Results.Json(new JsonObject { ["status"] = predictions.Count > 0 ? "OK" : "ZERO_RESULTS", ["predictions"] = predictions });
        }

        IResult PlaceDetails(string placeid, string place_id, string key)
        {
            if (string.IsNullOrEmpty(key)) return Denied();
            var p = seed["places"].AsArray().FirstOrDefault(x => Str(x["placeId"]) == (placeid ?? place_id));
            if (p == null) return Results.Json(new JsonObject { ["status"] = "NOT_FOUND" });
            return Results.Json(new JsonObject
            {
                ["status"] = "OK",
                ["result"] = new JsonObject
                {
                    ["place_id"] = Str(p["placeId"]), ["name"] = Str(p["name"]), ["formatted_address"] = Formatted(p),
                    ["geometry"] = Geometry(p), ["address_components"] = Components(p),
                },
            });
        }

        // Reverse geocoding; the device's geocoder (Xamarin.Essentials) asks without an API key.
        IResult Geocode(string latlng)
        {
            // Google's Geocoding web service refuses a request without a key (REQUEST_DENIED); no
            // key is read or checked here.
            if (!LatLng(latlng, out double lat, out double lng))
                return Results.Json(new JsonObject { ["status"] = "INVALID_REQUEST", ["results"] = new JsonArray() });
            // The places the stand-in knows place points near them (25 km); farther away (sea, other cities) nothing is found.
            var results = new JsonArray(seed["places"].AsArray().Where(p => Km(lat, lng, Num(p["lat"]), Num(p["lng"])) <= 25)
                .OrderBy(p => Km(lat, lng, Num(p["lat"]), Num(p["lng"])))
                .Select(p => (JsonNode)new JsonObject
                {
                    ["formatted_address"] = Formatted(p), ["address_components"] = Components(p), ["geometry"] = Geometry(p), ["place_id"] = Str(p["placeId"]),
                }).ToArray());
            return Results.Json(new JsonObject { ["status"] = results.Count > 0 ? "OK" : "ZERO_RESULTS", ["results"] = results });
        }
    }
}
