/*
 * Holds the helpers the UI tests here share, and the ordering tests that use them. Api sends
 * blocking, bearer-authorised requests to the backend and parses each reply as JSON. SignedIn and
 * Guest start a new phone and reach the menu, SignedIn through a newly created account whose email
 * it returns; ChooseLocation and AddToCart then set up the cart. Id picks a control's id out of
 * the text screen dump, and Field reads non-public members by reflection so that tests can inspect
 * page state, read on the UI thread through TextScreen.OnUi. The tests cover the menu, item
 * options, locations, checkout totals and tips, order status and reordering.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using cyviDor.Model;
using cyviDor.View;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using static cyviDor.Tests.Phone;

namespace cyviDor.Tests
{
    /// <summary>
    /// Its helpers are internal static so that DeliveryTests can import them with using static.
    /// </summary>
    public class OrderingTests
    {
        // ---- helpers (shared with DeliveryTests) ----
        static readonly HttpClient http = new HttpClient();

        /// <summary>
        /// The uri is appended to Backend as is. The call blocks until the reply arrives, and a
        /// non-success status throws. The body must be JSON, or JToken.Parse throws.
        /// </summary>
        internal static JToken Api(string method, string uri, string json = null)
        {
            var rq = new HttpRequestMessage(new HttpMethod(method), Backend + uri);
            rq.Headers.Add("Authorization", "Bearer test");
            if (json != null) rq.Content = new StringContent(json, Encoding.UTF8, "application/json");
            var rs = http.SendAsync(rq).GetAwaiter().GetResult();
            rs.EnsureSuccessStatusCode();
            return JToken.Parse(rs.Content.ReadAsStringAsync().GetAwaiter().GetResult());
        }

        /// <summary>
        /// The cast throws if the endpoint replies with anything other than a JSON array.
        /// </summary>
        internal static JArray Orders(string email) => (JArray)Api("GET", "order/user/" + email);

        /// <summary>A new phone, an account created on it and signed in: the menu page.</summary>
        internal static string SignedIn(string location = null)
        {
            // Eight hex characters of a new Guid give each run its own account, so earlier orders
            // and addresses never show up in these assertions.
            var email = "o" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@test.co";
            StartNew(location);
            See("Create account");
            Do("tap Create account");
            Page<RegisterPage>();
            // Each pair is a control name and the text typed into it; both password fields must
            // match for registration to succeed.
            foreach (var (f, v) in new[] { ("firstName", "Luis"), ("lastName", "Gomez"), ("phone", "3009876543"), ("email", email), ("password", "secret1"), ("confirmPassword", "secret1") })
                Do($"type {f} {v}");
            Do("tap BtnRegister");
            Alert("User created");
            Page<LoginPage>();
            Do("type user " + email);
            Do("type password secret1");
            Do("tap BtnLogin");
            Page<MenuPage>();
            // A new account is expected to open with 500 points, shown with the upper-cased first
            // name.
            See("LUIS 500 points");
            return email;
        }

        internal static void Guest(string location = null)
        {
            StartNew(location);
            See("Continue as guest");
            Do("tap Continue as guest");
            Page<MenuPage>();
            See("Coffee");
        }

        /// <summary>
        /// The name must match both the list label and the tappable text. The confirmation is
        /// answered with Continue, and the menu then shows the name upper-cased.
        /// </summary>
        internal static void ChooseLocation(string name)
        {
            Do("tap lblLocation");
            Page<LocationsPage>();
            See("Label \"" + name + "\"");
            Do("tap " + name);
            Alert("Order from " + name, "Continue");
            See("Location: " + name.ToUpper());
        }

        /// <summary>
        /// cart is the count the cart label should show after adding, not the quantity of the item.
        /// </summary>
        internal static void AddToCart(string item, string cart)
        {
            var menu = Page<MenuPage>();
            // The menu's current configClient reference is captured so the wait below can detect
            // that the menu has reloaded it.
            var shown = TextScreen.OnUi(() => menu.configClient);
            Do("tap " + item);
            Page<MenuItemPage>();
            Do("tap Button_AddToCart");
            See("Cart (" + cart + ")");
            // the menu's appearing has ended (after a location was chosen it re-prices the cart's lines then)
            Assert.True(TextScreen.WaitUntil(() => menu.configClient != shown, TimeSpan.FromSeconds(15)));
        }

        /// <summary>The #id of the first line containing what, after the line containing after.</summary>
        internal static string Id(string screen, string after, string what) =>
            screen.Split('\n').SkipWhile(l => !l.Contains(after)).First(l => l.Contains(what)).Trim().Split(' ')[0];

        /// <summary>
        /// A private instance field is tried first; when there is none, or its value is null, a
        /// non-public instance property of that name is read instead. A value of another type makes
        /// the cast throw.
        /// </summary>
        internal static T Field<T>(object o, string name) where T : class =>
            (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(o)
            ?? (T)o.GetType().GetProperty(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        // ---- jobs ----

        [Fact]
        public void J10_MenuGroupedByCategory_JumpCollapseRefreshOrderTypeAndClosedOrdering()
        {
            Guest();
            var screen = See("Label \"Coffee\"");
            // Each IndexOf is a position in the screen dump; comparing positions checks the order
            // in which categories and items are drawn.
            int burgers = screen.IndexOf("Label \"Burgers\""), bowls = screen.IndexOf("Label \"Bowls\""), drinks = screen.IndexOf("Label \"Drinks\"");
            Assert.True(burgers < screen.IndexOf("Veggie Burger") && screen.IndexOf("Veggie Burger") < bowls && bowls < screen.IndexOf("Build your bowl")
                && screen.IndexOf("Build your bowl") < drinks && drinks < screen.IndexOf("Lemonade"), screen);

            // a category button scrolls the list to its first item
            Assert.Matches("\\(scrolled to\\)\\s+Label \"Lemonade\"", Do("tap Drinks"));

            // a header collapses its category, and expands it again; jumping to it while collapsed goes nowhere
            var header = Id(TextScreen.Show(), "Label \"Bowls\"", "ImageButton");
            Do("tap " + header);
            screen = See("Label \"Coffee\"");
            Assert.DoesNotContain("Build your bowl", screen);
            Assert.Contains("Classic Burger", screen);
            // Jumping to a collapsed category has no item to scroll to, yet must not report an
            // error.
            Assert.DoesNotContain("error", Do("tap Bowls"));
            Do("tap " + header);
            See("Build your bowl");

            Do("refresh MenuListView");
            See("Build your bowl");
            // The list is read on the UI thread, then polled until its refresh ends, so a pull to
            // refresh cannot spin forever unnoticed.
            var list = TextScreen.OnUi(() => Field<ListView>(Page<MenuPage>(), "MenuListView"));
            Assert.True(TextScreen.WaitUntil(() => !list.IsRefreshing, TimeSpan.FromSeconds(15)));

            // pickup / delivery
            Do("tap RBDelivery");
            See("Delivery in 40 - 50 minutes");
            Do("tap RBPickUp");
            See("Pickup in 20 - 30 minutes");

            // a location that does not take orders now
            ChooseLocation("Centro");
            See("Ordering is closed now.");
            Do("tap ToolbarItem_Checkout");
            Alert("Ordering is closed now.");
            ChooseLocation("Chapinero");
            See("Pickup in 20 - 30 minutes");
            // No error may have been recorded during all of the above.
            Assert.Empty(TextScreen.Errors);
        }

        [Fact]
        public void J11_ItemOptionsMinMaxQuantityAndCart()
        {
            Guest();
            Do("tap Build your bowl");
            Page<MenuItemPage>();
            See("Plantain");
            Do("tap Chicken");
            Do("tap Corn");
            Do("tap Button_AddToCart");
            // Toppings need at least two and only Corn is chosen, so adding is refused.
            Alert("Choose at least 2 options of Toppings");
            Do("tap Beans");
            Do("tap Pico de gallo");
            Do("tap Plantain");                               // a fourth topping: over the maximum, taken back
            Alert("You can choose at most 3");
            // The fourth topping is taken back, so the price is still the $10.00 of the free
            // choices.
            See("Add to cart $10.00");
            Do("tap Tofu");                                   // one protein only: Tofu replaces Chicken
            var page = Page<MenuItemPage>();
            var menu = TextScreen.OnUi(() => Field<Model.Menu>(page, "menu"));
            // The Use flags are checked in ingredient order: Tofu alone in the protein group, then
            // the three toppings.
            Assert.Equal(new[] { "Tofu", "Corn", "Beans", "Pico de gallo" }, menu.Ingredients.Where(i => i.Use).Select(i => i.Name));
            Do("tap Pico de gallo");
            // Plantain costs 0.75, so one bowl is 10.75.
            Do("tap Plantain");                               // a paid topping in its place
            See("Add to cart $10.75");
            Do("tap BtnPlus");
            Do("tap BtnPlus");
            // Three bowls: 3 x 10.75 = 32.25; one fewer gives 21.50.
            See("Add to cart $32.25");
            Do("tap BtnMinus");
            See("Add to cart $21.50");
            Do("type customInstructions no onion");
            Do("tap Button_AddToCart");
            Page<MenuPage>();
            See("Cart (1)");
            See("$21.50");
            // Lemonade adds 3.00, making the cart 24.50; the expected count is 2 because the bowls
            // form one line.
            AddToCart("Lemonade", "2");
            See("$24.50");
            var order = TextScreen.OnUi(() => Field<Order>(Page<MenuPage>(), "order"));
            var bowl = order.OrderItems[0];
            // The bowl line keeps quantity 2, the 0.75 add-on, its 21.50 total and the typed
            // instructions.
            Assert.Equal((2.0, 0.75, 21.5, "no onion"), (bowl.Quantity.Value, bowl.TotalAddons, bowl.TotalItem.Value, bowl.Instructions));
        }

        [Fact]
        public void J12_LocationsNearestFirstWithPins_ChosenOneBackOnTheMenu()
        {
            // The phone starts at this position, so the locations are sorted by distance from it.
            Guest("4.68,-74.05");
            Do("tap lblLocation");
            Page<LocationsPage>();
            var screen = See("Label \"Centro\"");
            Assert.Contains("Pin \"Chapinero\"", screen);
            Assert.Contains("Pin \"Usaquen\"", screen);
            Assert.Contains("Pin \"Centro\"", screen);
            int u = screen.IndexOf("Label \"Usaquen\""), ch = screen.IndexOf("Label \"Chapinero\""), ce = screen.IndexOf("Label \"Centro\"");
            // Usaquen is the nearest, then Chapinero, then Centro.
            Assert.True(u < ch && ch < ce, screen);
            Assert.Contains("1.7 miles", screen);
            Do("tap Chapinero");
            // Cancelling the confirmation leaves the location unchanged and stays on
            // LocationsPage.
            Alert("Order from Chapinero", "Cancel");
            Page<LocationsPage>();
            Do("tap Usaquen");
            Alert("Order from Usaquen", "Continue");
            Page<MenuPage>();
            See("Location: USAQUEN");
            // The order now carries the chosen location's id, not only its name on screen.
            Assert.Equal("loc-usaquen", TextScreen.OnUi(() => Field<Order>(Page<MenuPage>(), "order").Location.Id));
        }

        [Fact]
        public void J14_CheckoutPayAtTheRestaurant_LinesTipsAndTheOrderSaved()
        {
            Guest();
            ChooseLocation("Chapinero");
            AddToCart("Veggie Burger", "1");
            AddToCart("Lemonade", "2");
            AddToCart("Coffee", "3");
            Do("tap ToolbarItem_Checkout");
            Page<CheckOutPage>();
            // 14.25 is burger 8.75, lemonade 3.00 and coffee 2.50.
            var screen = See("Place order $15.39");                  // 14.25 + 8% tax 1.14
            Assert.Contains("Label \"$1.14\"  <lblTax>", screen);
            // The plus button on the burger's line: 23.00 + 8% 1.84 = 24.84.
            Do("tap " + Id(TextScreen.Show(), "Veggie Burger", "plus.png"));   // 2 burgers
            See("Place order $24.84");
            Do("tap " + Id(TextScreen.Show(), "Veggie Burger", "minus.png"));
            See("Place order $15.39");
            var coffeeDelete = Id(TextScreen.Show(), "Label \"Coffee\"", "delete.png");
            Do("tap " + coffeeDelete);
            Alert("Remove Coffee", "Delete");
            See("Place order $12.69");                                // 11.75 + 0.94
            Do("tap RBPayStore");                                     // (choosing how to pay clears the tip)
            // 15% of 12.69 is 1.9035, shown as 1.90; 12.69 + 1.90 = 14.59.
            Do("tap 15%");                                            // 15% of the total
            See("= \"$1.90\"  <TXTTIP>");
            See("Place order $14.59");
            // 10% of 12.69 is 1.269, shown as 1.27, giving 13.96 rather than a tip on 14.59.
            Do("pick TipsCollectionView 0");                          // then 10%: of the total without the first tip
            See("= \"$1.27\"  <TXTTIP>");
            See("Place order $13.96");
            Do("type TXTTIP 2");
            See("Place order $14.69");
            // Text that is not a number brings an alert and resets the tip to 0, so the total
            // falls back to 12.69.
            Do("type TXTTIP two");
            Alert("Invalid Value");
            See("= \"0\"  <TXTTIP>");
            See("Place order $12.69");
            Do("type TXTTIP 1.5");
            See("Place order $14.19");

            // A guest's details travel with the order; the random email lets Orders find exactly
            // this order afterwards.
            Do("type firstName Ana");
            Do("type lastName Perez");
            Do("type phone 3001234567");
            var email = "a" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@test.co";
            Do("type user " + email);
            Do("tap CBRegisterUser");
            Do("tap Button_CheckOut");
            Alert("ready in 20 - 30 minutes at CHAPINERO", "Continue");
            Alert("We received your order");
            Page<MenuPage>();
            See("Cart (0)");
            var o = Orders(email).Single();
            // Tax and total are rounded because the backend returns doubles; paying at the
            // restaurant is stored as payment type PR.
            Assert.Equal((11.75, 0.94, 1.5, 14.19, "PLACED", "PICKUP", "PR"),
                ((double)o["subTotal"], Math.Round((double)o["tax"], 2), (double)o["tip"], Math.Round((double)o["total"], 2), (string)o["status"], (string)o["orderType"], (string)o["paymentType"]));
            Assert.Contains("Payment: Pay at the restaurant", (string)o["orderInstructions"]);
            // The deleted coffee is absent and the remaining lines keep their cart order.
            Assert.Equal(new[] { "Veggie Burger", "Lemonade" }, o["orderItems"].Select(i => (string)i["name"]));
        }

        [Fact]
        public void Tips_ChosenFromTheListInTheDevicesRegionalFormat()
        {
            Guest();
            ChooseLocation("Chapinero");
            AddToCart("Lemonade", "1");
            // The culture is read first so the finally block can restore it; it is set on the UI
            // thread because the page formats money there.
            var culture = TextScreen.OnUi(() => CultureInfo.CurrentCulture);
            TextScreen.OnUi(() => CultureInfo.CurrentCulture = new CultureInfo("es-ES"));   // a phone whose money reads "3,24 €"
            try
            {
                Do("tap ToolbarItem_Checkout");
                Page<CheckOutPage>();
                // 3.00 + 8% 0.24 = 3,24 € in the Spanish format.
                See("Place order 3,24 €");
                Do("tap RBPayStore");
                // 15% of 3.24 is 0.486, shown as 0,49 €; the total becomes 3,73 €.
                Do("pick TipsCollectionView 1");                      // 15%
                See("= \"0,49 €\"  <TXTTIP>");
                See("Place order 3,73 €");
                // No alert is pending, so the tip written with a comma was read back as a number,
                // not refused as an invalid value.
                Assert.Null(TextScreen.PendingAlert);
            }
            finally { TextScreen.OnUi(() => CultureInfo.CurrentCulture = culture); }
        }

        [Fact]
        public void J13_LastOrderStatusProgressAndPopup()
        {
            var email = SignedIn();
            ChooseLocation("Chapinero");
            AddToCart("Veggie Burger", "1");
            Do("tap ToolbarItem_Checkout");
            Page<CheckOutPage>();
            // 8.75 + 8% 0.70 = 9.45.
            See("Place order $9.45");
            Do("tap RBPayDF");
            Do("tap Button_CheckOut");
            Alert("CHAPINERO", "Continue");
            Alert("We received your order");
            var screen = See("Label \"Placed\"  <LBOrderUserLastStatus>");
            var id = (string)Orders(email).Single()["id"];
            // The menu shows only the last seven characters of the order id.
            Assert.Contains("Order: ... " + id.Substring(id.Length - 7), screen);
            Assert.Contains("ProgressBar 10%", screen);

            // the progress follows the status (at each appearing of the menu)
            foreach (var (status, text, progress) in new[] { ("INPROGRESS", "Preparing", "40%"), ("READY", "Ready", "80%"), ("DELIVERING", "On the way", "90%") })
            {
                Api("POST", $"staff/order/{id}/status/{status}");
                Do("tap Menu");
                See("ProgressBar " + progress);
                Assert.Contains("<LBOrderUserLastStatus>", See(text));
            }

            // The tappable StackLayout after the time label opens the popup with the order's
            // details.
            Do("tap " + Id(TextScreen.Show(), "<lblTime>", "[tap] StackLayout"));
            screen = See("popup PopupOrder");
            Assert.Contains("Veggie Burger", screen);
            Assert.Contains("Label \"$9.45\"  <LbTotal>", screen);
            Assert.Contains("Label \"$0.70\"  <LbTax>", screen);
            Do("tap Close");
            // Closing the popup is checked by waiting up to ten seconds for MenuPage to be current
            // again.
            Assert.True(TextScreen.WaitUntil(() => TextScreen.CurrentPage is MenuPage, TimeSpan.FromSeconds(10)));

            Api("POST", $"staff/order/{id}/status/COMPLETE");   // a completed order no longer shows
            Do("tap Menu");
            See("Cart (0)");
            Assert.True(TextScreen.WaitUntil(() => !TextScreen.Show().Contains("LBOrderUserLastStatus"), TimeSpan.FromSeconds(10)), TextScreen.Show());
            // Paying with RBPayDF is stored with a payment type containing DP.
            Assert.Contains("DP", (string)Orders(email).Single()["paymentType"]);
        }

        [Fact]
        public void J23_MyOrdersGroupsProgressRefreshAndReorderRepriced()
        {
            var email = SignedIn();
            // an order from some time ago, when the veggie burger cost 7.00 and its cheese 0.25
            var loc = Api("GET", "config/client")["client"]["locations"][0];
            // The line stores the old prices: 2 x (7.00 + 0.25) = 14.50, while its ingredient
            // lists cheddar at 0.50 today.
            var old = new JObject
            {
                ["user"] = new JObject { ["email"] = email, ["firstName"] = "Luis" },
                ["location"] = loc, ["orderType"] = "PICKUP", ["total"] = 15.66,
                ["orderItems"] = new JArray(new JObject
                {
                    ["name"] = "Veggie Burger", ["category"] = "Burgers", ["price"] = 7.0, ["quantity"] = 2, ["TotalAddons"] = 0.25, ["totalItem"] = 14.5,
                    ["ingredients"] = new JArray(new JObject { ["name"] = "Cheddar", ["group"] = "Cheese", ["additionalPrice"] = 0.5, ["use"] = true, ["max"] = 1 })
                }),
            };
            // The order is posted straight to the backend, which replies with its id.
            var id = (string)Api("POST", "order", old.ToString())["id"];
            Do("tap My orders");
            Page<MyOrdersPage>();
            var screen = See("Total: $15.66");
            // While placed, the order is listed under In progress and before the Completed header,
            // with no Reorder button.
            Assert.True(screen.IndexOf("Label \"In progress\"") < screen.IndexOf("Total: $15.66") && screen.IndexOf("Total: $15.66") < screen.IndexOf("Label \"Completed\""), screen);
            Assert.Contains("ProgressBar 10%", screen);
            Assert.DoesNotContain("Reorder", screen);

            Api("POST", $"staff/order/{id}/status/INPROGRESS");
            Do("refresh OrdersListView");
            See("ProgressBar 40%");
            Api("POST", $"staff/order/{id}/status/COMPLETE");
            Do("refresh OrdersListView");
            screen = See("Reorder");
            // Once complete, the order moves below the Completed header and its progress reaches
            // 100%.
            Assert.True(screen.IndexOf("Label \"Completed\"") < screen.IndexOf("Total: $15.66"), screen);
            Assert.Contains("ProgressBar 100%", screen);

            Do("tap Reorder");
            Page<MenuPage>();
            See("Cart (1)");
            See("$18.50");                                            // (8.75 + 0.50) x 2 at today's prices
            var item = TextScreen.OnUi(() => Field<Order>(Page<MenuPage>(), "order").OrderItems.Single());
            // Reordering takes today's price 8.75 and add-on 0.50, not the stored 7.00 and 0.25.
            Assert.Equal((8.75, 0.5, 18.5), (item.Price, item.TotalAddons, item.TotalItem.Value));
        }
        [Fact]
        public void CheckoutTotals_TaxTipDiscountServiceFeeAndFreeDelivery()
        {
            Guest();
            ChooseLocation("Chapinero");
            AddToCart("Veggie Burger", "1");
            Do("tap RBDelivery");
            Do("tap ToolbarItem_Checkout");
            var page = Page<CheckOutPage>();
            See("Place order $9.45");
            // the restaurant's settings this rule reads: a service fee, free delivery; a delivery fee already computed; a discount applied
            TextScreen.OnUi(() =>
            {
                // The settings are changed on the live page's own config and order on the UI
                // thread, and ApplyDiscount is private, so reflection reaches all three.
                var config = Field<Config>(page, "config");
                config.OrderFeeEnabled = true; config.orderFee = 1.5; config.ConfigDelivery.DeliveryFree = true;
                Field<Order>(page, "order").deliveryFee = 3;
                page.GetType().GetMethod("ApplyDiscount", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { 2.0, true });
                return 0;
            });
            Do("tap " + Id(TextScreen.Show(), "Veggie Burger", "plus.png"));       // 2 burgers: 17.50
            Do("type TXTTIP 1");
            var screen = See("Place order $19.24");                                   // 17.50 - 2 = 15.50, +8% 1.24, tip 1, fee 1.50; delivery free
            Assert.Contains("Label \"-$2.00\"  <lblDiscount>", screen);
            // With free delivery the 3.00 fee still shows, offset by a -$3.00 line.
            Assert.Contains("Label \"-$3.00\"  <lblFeeFree>", screen);
            Assert.Contains("Label \"$1.24\"  <lblTax>", screen);
            Assert.Contains("Label \"$1.50\"  <lblFee>", screen);
            // Free delivery is switched off; the delivery option is chosen again and the quantity
            // set down and back up to 2 so the page recomputes its totals.
            TextScreen.OnUi(() => Field<Config>(page, "config").ConfigDelivery.DeliveryFree = false);
            Do("tap RBDelivery");
            Do("tap " + Id(TextScreen.Show(), "Veggie Burger", "minus.png"));
            Do("tap " + Id(TextScreen.Show(), "Veggie Burger", "plus.png"));
            // The tip is typed again because recomputing can clear it.
            Do("type TXTTIP 1");
            screen = See("Place order $22.48");                                       // 15.50 + 3 delivery, +8% 1.48, tip 1, fee 1.50
            Assert.Contains("Label \"$3.00\"  <lblDeliveryFee>", screen);
            var order = TextScreen.OnUi(() => Field<Order>(page, "order"));
            // The order object holds the same figures the page shows: subtotal 17.50 before the
            // discount, tip 1, fee 1.50 and total 22.48.
            Assert.Equal((17.5, 1.0, 1.5, 22.48), (order.SubTotal, order.Tip, order.fee, Math.Round(order.Total.Value, 2)));
        }
    }
}
