/*
 * Drives the app through its checkout screens as a guest or newly registered user and checks the
 * results on the screen, in the device action log and in the backend's stored orders and users.
 * Helpers chain into fixed orders: GuestAt starts a phone and picks a location, Checkout fills the
 * cart and opens checkout, and Details, Card and Submit complete the order. Registered builds on
 * these to get a signed-up user with 500 points before a second cart. The screen totals are the
 * subtotal times 1.08, so 3 lemonades ($9) show 9.72. Two tests call UtilPayment's PayU token and
 * charge builders by reflection instead of through the screens.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using cyviDor.Model;
using cyviDor.View;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static cyviDor.Tests.Phone;

namespace cyviDor.Tests
{
    // J15-J21: coupon, rewards, transfer, card (Stripe and PayU), PSE with retry, a guest registering at checkout.
    public class PaymentTests
    {
        // ---- helpers (screen steps a person takes) ----

        static string D(string command)
        {
            // Runs one screen command and fails the test, showing the command and the screen, when
            // the reply starts with "error:", so later steps never run on a failed tap.
            var screen = Do(command);
            Assert.False(screen.StartsWith("error:"), command + " -> " + screen);
            return screen;
        }

        /// <summary>
        /// Returns the first screen line that holds the element "&lt;name&gt;", or "" when none
        /// does, so the Contains checks fail cleanly instead of throwing on null.
        /// </summary>
        static string Line(string name) => TextScreen.Show().Split('\n').FirstOrDefault(l => l.Contains("<" + name + ">")) ?? "";

        /// <summary>
        /// Polls up to 15 seconds because totals and labels update after taps; the failure message
        /// includes the whole screen.
        /// </summary>
        static void SeeLine(string name, string text) =>
            Assert.True(TextScreen.WaitUntil(() => Line(name).Contains(text), TimeSpan.FromSeconds(15)), name + " never showed \"" + text + "\":\n" + TextScreen.Show());

        static string NewEmail() => AccountTests.NewEmail("pay");

        // A guest on a new phone, ordering from the given location.
        static void GuestAt(string location)
        {
            // StartNew gives an empty data folder, so the welcome page with its login buttons
            // comes first and the cart starts at 0.
            StartNew();
            See("BtnLoginGoogle");
            D("tap Continue as guest");
            See("Cart (0)");
            D("tap lblLocation");
            See(location);
            D("tap " + location);
            Alert("Order from " + location, "Continue");
            See("Location: " + location.ToUpper());
        }

        // Lemonades ($3 each) into the cart, then the checkout page loaded.
        static void Checkout(int lemonades)
        {
            // Captures configClient on the UI thread before adding to the cart, so the wait below
            // can tell when the menu has reloaded it after the cart changed.
            var menu = Page<MenuPage>();
            See("Lemonade");
            var shown = TextScreen.OnUi(() => menu.configClient);
            D("tap Lemonade");
            See("Button_AddToCart");
            // Starts from 1 because the item page already holds one; Checkout(3) taps plus twice.
            for (int i = 1; i < lemonades; i++) D("tap BtnPlus");
            D("tap Button_AddToCart");
            See("Cart (1)");
            // the menu's appearing has ended (it re-prices the cart's lines then)
            Assert.True(TextScreen.WaitUntil(() => menu.configClient != shown, TimeSpan.FromSeconds(15)));
            D("tap ToolbarItem_Checkout");
            Page<CheckOutPage>();
            // Waits for the Place order button to be both shown and enabled, since the checkout
            // page loads its prices and options after it appears.
            Assert.True(TextScreen.WaitUntil(() => Line("Button_CheckOut").Contains("Place order") && !Line("Button_CheckOut").Contains("disabled"),
                TimeSpan.FromSeconds(15)), TextScreen.Show());
        }

        // The guest's details; with no password the "create an account" box is unticked.
        static void Details(string email, string password = null, string confirm = null)
        {
            D("type firstName Paula");
            D("type lastName Payer");
            D("type phone 3001234567");
            D("type user " + email);
            // Tapping CBRegisterUser unticks the "create an account" box, so no password fields
            // are needed.
            if (password == null) D("tap CBRegisterUser");
            else { D("type EPassword " + password); D("type ECPassword " + confirm); }
        }

        static void Submit(string location)
        {
            D("tap Button_CheckOut");
            // Placing an order asks to confirm the location first; the alert text carries the
            // location in capitals.
            Alert("at " + location.ToUpper(), "Continue");
        }

        static void Card(string number, string date, string cvv, string zip = null)
        {
            D("type CCNumber " + number);
            D("type CCExpDate " + date);
            D("type CVV " + cvv);
            // Zip is only typed when given, because only some locations' card forms ask for it.
            if (zip != null) D("type ZipCode " + zip);
        }

        // A user who signed up as a guest at checkout (500 welcome points), then a new cart at the same location.
        static string Registered(string location, int lemonades)
        {
            GuestAt(location);
            // The first order (one lemonade, paid at the store) exists to create the account and
            // its welcome points; the cart filled afterwards is the one the caller's test checks.
            Checkout(1);
            var email = NewEmail();
            Details(email, "secret1", "secret1");
            D("tap RBPayStore");
            Submit(location);
            Alert("received your order", "OK");
            Alert("account was created", "OK");
            See("500 points");
            Checkout(lemonades);
            return email;
        }

        static JToken Backend(string path) => OrderingTests.Api("GET", path);

        static JArray Orders(string email) => OrderingTests.Orders(email);

        /// <summary>
        /// Counts the device log's browser openings under the same lock the other readers of the
        /// log take.
        /// </summary>
        static int BrowserVisits() { lock (DeviceActions.Log) return DeviceActions.Log.Count(l => l.StartsWith("browser ")); }

        // ---- J15 coupon ----

        [Fact]
        public void J15_CouponEmptyUnknownValidThenRemoved()
        {
            Registered("Chapinero", 3);
            // 3 lemonades: $9 × 1.08 = 9.72.
            SeeLine("lblTotal", "9.72");
            // Applying with an empty code only alerts; nothing is sent.
            D("tap ButtonCoupon");
            Alert("Enter a coupon code", "OK");
            D("type EPromoCode NOPE");
            D("tap ButtonCoupon");
            Alert("The coupon NOPE does not exist", "OK");
            // After an unknown code the entry is cleared.
            Assert.Contains("= \"\"", Line("EPromoCode"));
            D("type EPromoCode WELCOME5");
            D("tap ButtonCoupon");
            Alert("5.00 off", "OK");
            SeeLine("lblDiscount", "-$5.00");
            // The $5 comes off before the 1.08 factor: (9 − 5) × 1.08 = 4.32.
            SeeLine("lblTotal", "4.32");
            Assert.Contains("Remove coupon", Line("ButtonCoupon"));
            D("tap ButtonCoupon");
            // Removing asks for confirmation naming the code, and the total returns to 9.72.
            Alert("WELCOME5", "Continue");
            SeeLine("lblTotal", "9.72");
            Assert.Contains("Apply coupon", Line("ButtonCoupon"));
        }

        // ---- J16 rewards ----

        [Fact]
        public void J16_RedeemedPointsGoOnTheOrderAndTheUser()
        {
            var email = Registered("Chapinero", 3);
            D("tap RBRedeemPointsValue1");
            // Cancelling the 200-point choice leaves the fourth option selected and no discount
            // applied.
            Alert("Use 200 points", "Cancel");
            SeeLine("RBRedeemPointsValue4", "(o)");
            SeeLine("lblDiscount", "$0.00");
            D("tap RBRedeemPointsValue2");
            Alert("Use 500 points", "Continue");
            // 500 points are $5: (9 − 5) × 1.08 = 4.32.
            SeeLine("lblTotal", "4.32");
            D("tap RBPayStore");
            Submit("Chapinero");
            Alert("received your order", "OK");
            // Picked by total because this user already has the first order placed by Registered.
            var order = Orders(email).First(o => (double)o["total"] == 4.32);
            Assert.Equal(-500, (int)order["orderRewards"]["pointsOrder"]);
            Assert.Equal("REDEEM", (string)order["orderRewards"]["status"]);
            // The redemption is recorded both on the order and on the user's rewards.
            Assert.Equal(-500, (int)Backend("user/" + email)["rewards"]["redeemedPoints"]);
        }

        [Fact]
        public void Rewards_OnlyTheAmountsThePointsAndTheOrderAllowAreEnabled()
        {
            Registered("Chapinero", 1);     // 500 points = $5; order $3
            // With a $3 order only the 200-point ($2) amount fits; $5 exceeds the order.
            Assert.DoesNotContain("disabled", Line("RBRedeemPointsValue1"));
            Assert.Contains("disabled", Line("RBRedeemPointsValue2"));
            Assert.Contains("disabled", Line("RBRedeemPointsValue3"));
            // The plus button has no name, so its numeric id is read from its screen line and
            // tapped as "#id".
            var plus = Regex.Match(TextScreen.Show().Split('\n').First(l => l.Contains("ImageButton (plus.png)")), @"#(\d+)").Groups[1].Value;
            D("tap #" + plus);               // order $6
            // Two lemonades: $6 × 1.08 = 6.48, which now allows the $5 option.
            SeeLine("lblTotal", "6.48");
            Assert.DoesNotContain("disabled", Line("RBRedeemPointsValue2"));
            Assert.Contains("disabled", Line("RBRedeemPointsValue3"));   // $10 needs 1000 points
        }

        // ---- J17 transfer ----

        [Fact]
        public void J17_TransferAccountChosenCopiedAndNamedInTheOrder()
        {
            GuestAt("Usaquen");
            Checkout(3);
            var email = NewEmail();
            Details(email);
            D("tap RBPayTF");
            // Choosing transfer lists the restaurant's transfer accounts.
            See("Bancolombia ahorros");
            D("tap Button_CheckOut");
            // Placing the order without an account chosen alerts instead of submitting.
            Alert("Choose the account for the transfer", "OK");
            D("tap Nequi");
            SeeLine("PaymentsTransferNumber", "3001234567");
            D("tap BtnCopyPaymentTransfer");
            Alert("Copied", "OK");
            // The copy button hands the account number to the device clipboard as its latest
            // action.
            lock (DeviceActions.Log) Assert.Equal("clipboard 3001234567", DeviceActions.Log.Last());
            Submit("Usaquen");
            Alert("received your order", "OK");
            // The chosen account's name and number are written into the order's instructions.
            Assert.Contains("Nequi-3001234567", (string)Orders(email).Single()["orderInstructions"]);
        }

        // ---- J18 / J19 cards ----

        [Fact]
        public void J18_StripeCardPlacesAPrepaidOrderWithTheCharge()
        {
            GuestAt("Chapinero");
            Checkout(3);
            var email = NewEmail();
            Details(email);
            // Chapinero's card form asks for a zip code, unlike Usaquen's.
            Card("4242 4242 4242 4242", "12/29", "123", "11023");
            Submit("Chapinero");
            Alert("received your order", "OK");
            var order = Orders(email).Single();
            Assert.True((bool)order["prepaid"]);
            Assert.Equal("succeeded", (string)order["paymentInfo"]["status"]);
            // The charge amount is the on-screen total, 9.72.
            Assert.Contains("Charged 9.72 to Visa ending in 4242", (string)order["paymentInfo"]["message"]);
        }

        [Fact]
        public void Card_EachBadFieldAlertsBeforeAnyCharge()
        {
            GuestAt("Chapinero");
            Checkout(3);
            var email = NewEmail();
            Details(email);
            // Each row breaks one field; the last one passes the app's own field checks and is
            // rejected by the card provider's check.
            var cases = new[]
            {
                ("4242-4242", "12/29", "123", "11023", "valid card number"),
                ("4242424242424242", "13/29", "123", "11023", "valid expiration date"),
                ("4242424242424242", "12/29", "12", "11023", "valid CVV"),
                ("4242424242424242", "12/29", "123", "1102", "5-digit zip code"),
                ("4242424242424241", "12/29", "123", "11023", "Your card number is incorrect"),   // the Stripe stand-in's check
            };
            // The fields are retyped on the same checkout page each round, since every failure
            // leaves it open.
            foreach (var (number, date, cvv, zip, message) in cases)
            {
                Card(number, date, cvv, zip);
                Submit("Chapinero");
                Alert(message, "OK");
            }
            // No failed attempt created an order.
            Assert.Empty(Orders(email));
        }

        /// <summary>
        /// Chapinero's provider takes a zip and returns its own decline text; Usaquen's takes none
        /// and returns a network code.
        /// </summary>
        [Theory]
        [InlineData("Chapinero", "11023", "Your card was declined.")]
        [InlineData("Usaquen", null, "PAYMENT_NETWORK_REJECTED")]
        public void Card_DeclinedOnEachProviderPlacesNoOrder(string location, string zip, string message)
        {
            GuestAt(location);
            Checkout(3);
            var email = NewEmail();
            Details(email);
            // The date without its slash still passes the form, so the decline comes from the
            // provider.
            Card("4000000000000002", "1229", "123", zip);   // the date typed without its slash
            Submit(location);
            Alert(message, "OK");
            // A decline leaves the user on checkout.
            Page<CheckOutPage>();
            Assert.Empty(Orders(email));
        }

        [Fact]
        public void J19_PayuCardUnderTheMinimumAlertsThenAnApprovedCardPlacesAPrepaidOrder()
        {
            GuestAt("Usaquen");
            // One lemonade gives 3.24, under this provider's minimum charge.
            Checkout(1);
            var email = NewEmail();
            Details(email);
            Card("5555 5555 5555 4444", "12/29", "123");   // no zip: PayU does not ask for it
            Submit("Usaquen");
            Alert("mínimo", "OK");
            // Same id lookup as in the rewards test, for the unnamed plus button.
            var plus = Regex.Match(TextScreen.Show().Split('\n').First(l => l.Contains("ImageButton (plus.png)")), @"#(\d+)").Groups[1].Value;
            D("tap #" + plus);
            SeeLine("lblTotal", "6.48");
            D("tap CBRegisterUser");                        // the + ticks it again and clears the card
            Card("5555 5555 5555 4444", "12/29", "123");
            Submit("Usaquen");
            Alert("received your order", "OK");
            var order = Orders(email).Single();
            Assert.True((bool)order["prepaid"]);
            Assert.Equal("APPROVED", (string)order["paymentInfo"]["status"]);
        }

        /// <summary>
        /// Looked up by name from the app assembly and used only through reflection.
        /// </summary>
        static readonly Type utilPayment = typeof(Order).Assembly.GetType("cyviDor.UtilPayment");

        /// <summary>
        /// A PayU configuration in test mode, shared by the token and charge tests.
        /// </summary>
        static PaymentConfig Payu() => new PaymentConfig
        {
            PayuConfig = new PayuConfig { ApiKey = "4Vu0nK4zudMa622C23vpowseXG", ApiLogin = "pRRXKOl8ikMmt9u", AccountId = "512321", MerchantId = "508029", Test = true }
        };

        /// <summary>
        /// Invokes CreateTokenPayu with month 7 and year 29, which come back as "2029/07".
        /// </summary>
        static object TokenPayu(string number) =>
            utilPayment.GetMethod("CreateTokenPayu").Invoke(null, new object[] { number, 7L, 29L, "123", "1020304050", "Paula Payer", Payu() });

        /// <summary>
        /// The brand is read from the number's prefix; the last number maps to no brand and gives
        /// an empty string.
        /// </summary>
        [Theory]
        [InlineData("4111111111111111", "VISA")]
        [InlineData("4242424242424242", "VISA")]
        [InlineData("5555555555554444", "MASTERCARD")]
        [InlineData("2221000000000009", "MASTERCARD")]
        [InlineData("30569309025904", "DINERS")]
        [InlineData("378282246310005", "AMEX")]
        [InlineData("6011111111111117", "")]
        public void UtilPayment_PayuTokenCarriesTheCardBrand(string number, string brand)
        {
            var token = JObject.FromObject(TokenPayu(number));
            Assert.Equal(brand, (string)token["creditCardToken"]["paymentMethod"]);
            Assert.Equal("2029/07", (string)token["creditCardToken"]["expirationDate"]);
            Assert.Equal("APPROVED", (string)token["creditCardToken"]["name"]);   // test mode's holder name
        }

        /// <summary>
        /// Checks that amounts are written with a decimal point whatever the phone's region.
        /// </summary>
        [Fact]
        public void UtilPayment_PayuChargeSignatureIsMd5OfKeyMerchantReferenceValueCurrency()
        {
            var culture = CultureInfo.CurrentCulture;
            // es-CO formats 12.5 as "12,5", so a culture-dependent format would break the
            // signature and the PSE value.
            CultureInfo.CurrentCulture = new CultureInfo("es-CO");   // a phone whose regional format has a decimal comma
            try
            {
                var token = TokenPayu("4111111111111111");
                // Round-trips the token through JSON into CreditCardTokenResponse, a type reached
                // only by name.
                var tokenResponse = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(new { code = "SUCCESS", creditCardToken = JObject.FromObject(token)["creditCardToken"] }),
                    typeof(Order).Assembly.GetType("cyviDor.Model.Payu.CreditCardTokenResponse"));
                var order = new Order { Location = new cyviDor.Model.Location { PaymentConfig = Payu() }, User = new User { Email = "p@test.example" } };
                var charge = JObject.FromObject(utilPayment.GetMethod("CreateChargePayu").Invoke(null, new object[] { 12.5, order, tokenResponse }));
                var o = charge["transaction"]["order"];
                // MD5 of apiKey~merchantId~referenceCode~value~currency, in upper-case hex as
                // Convert.ToHexString produces.
                var expected = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("4Vu0nK4zudMa622C23vpowseXG~508029~" + (string)o["referenceCode"] + "~12.5~COP")));
                Assert.Equal(expected, (string)o["signature"]);
                Assert.Equal("VISA", (string)charge["transaction"]["paymentMethod"]);
                // The PSE charge must also carry "12.5", not "12,5".
                var pse = JObject.FromObject(utilPayment.GetMethod("CreateChargePSE").Invoke(null, new object[] { "1007", "Paula Payer", "N", "CC", "1020304050", 12.5, order }));
                Assert.Equal("12.5", (string)pse["transaction"]["order"]["additionalValues"]["TX_VALUE"]["value"]);
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        // ---- J20 PSE ----

        static void ToPse(string email)
        {
            // Usaquen with 3 lemonades: 9.72, above the PSE minimum.
            GuestAt("Usaquen");
            Checkout(3);
            Details(email);
            D("tap RBPayPSE");
            Submit("Usaquen");
            Page<PsePage>();
            // Waits for the bank list to be loaded before any bank is tapped.
            See("BANCO DAVIVIENDA");
        }

        static void PseForm(string bank)
        {
            D("tap " + bank);
            D("type name Paula Payer");
            D("tap PERSONA NATURAL");
            D("tap Cédula de ciudadanía.");
            D("type document 1020304050");
        }

        [Theory]
        [InlineData("BANCOLOMBIA")]
        [InlineData("BANCO POPULAR")]   // the payment left pending at the bank (polTransactionState 7)
        public void J20_PseApprovedOrPendingAtTheBankPlacesTheOrder(string bank)
        {
            var email = NewEmail();
            ToPse(email);
            // Counted before the form so exactly one browser opening is expected for this payment.
            int visits = BrowserVisits();
            PseForm(bank);
            D("tap Button_PSE");
            // Waits for the success alert; while it is pending the checkout page is back
            // underneath.
            Assert.True(TextScreen.WaitUntil(() => TextScreen.PendingAlert != null, TimeSpan.FromSeconds(15)), TextScreen.Show());
            Assert.Contains("disabled", Line("Button_CheckOut"));   // the checkout's appearing does not enable it while the order is placed
            Alert("received your order", "OK");
            // Paying opened the bank page in the browser once.
            Assert.Equal(visits + 1, BrowserVisits());
            var order = Orders(email).Single();
            Assert.True((bool)order["prepaid"]);
            // The order keeps the bank URL the payment went through.
            Assert.Contains("/payu/bank/", (string)order["paymentInfo"]["bankUrl"]);
        }

        [Fact]
        public void Pse_EachMissingFieldAlerts()
        {
            ToPse(NewEmail());
            // The checks run in order: bank, holder name, client type, ID type, then document.
            D("tap Button_PSE");
            Alert("seleccionar un Banco", "ERROR");
            D("tap BANCOLOMBIA");
            D("tap Button_PSE");
            Alert("nombre del Titular", "ERROR");
            D("type name Paula Payer");
            D("tap Button_PSE");
            Alert("Tipo de Cliente", "ERROR");
            D("tap PERSONA NATURAL");
            D("tap Button_PSE");
            Alert("Tipo de Identificacion", "ERROR");
            D("tap Cédula de ciudadanía.");
            // Empty, non-numeric and too short documents are each refused.
            foreach (var document in new[] { "", "12a45", "123" })
            {
                D("type document " + document);
                D("tap Button_PSE");
                Alert("Documento del Titular no es válida", "ERROR");
            }
            // Every refusal leaves the user on the PSE page.
            Page<PsePage>();
        }

        [Theory]
        [InlineData("BANCO DAVIVIENDA", "REJECTED")]   // polTransactionState 6, polResponseCode 4
        [InlineData("BANCO DE BOGOTA", "FAILED")]      // 6, 5
        public void J20_PseNotApprovedShowsPaymentRetryAndRetryChargesAgain(string bank, string status)
        {
            var email = NewEmail();
            ToPse(email);
            // The browser count and the app's error count are taken before paying, to compare
            // after the retry.
            int visits = BrowserVisits(), crashes = TextScreen.Errors.Count;
            PseForm(bank);
            D("tap Button_PSE");
            Page<PaymentRetry>();
            SeeLine("lblStatus", status);
            SeeLine("lblPseBank", bank);
            SeeLine("lblTxValue", "9.72");
            // The retry charges again, opening the browser a second time, and fails the same way.
            D("tap Button_Reintento");
            Alert("Error al realizar la transacción", "ERROR");
            Page<CheckOutPage>();
            Assert.Equal(visits + 2, BrowserVisits());
            // The failed retry ends in an alert, not a recorded crash.
            Assert.Equal(crashes, TextScreen.Errors.Count);
            Assert.Empty(Orders(email));
        }

        [Fact]
        public void Pse_NotApprovedThenPaidAtTheRestaurant_NotPrepaidAndThePointsRedeemedOnce()
        {
            var email = Registered("Usaquen", 3);
            // 500 points on $9 gives 4.32; the failed PSE attempt must not spend them a second
            // time.
            D("tap RBRedeemPointsValue2");
            Alert("Use 500 points", "Continue");
            D("tap RBPayPSE");
            Submit("Usaquen");
            Page<PsePage>();
            See("BANCO DAVIVIENDA");
            PseForm("BANCO DAVIVIENDA");
            D("tap Button_PSE");
            Page<PaymentRetry>();
            D("tap Button_Reintento");
            Alert("Error al realizar la transacción", "ERROR");
            Page<CheckOutPage>();
            // Waits until checkout re-enables its button after coming back from the retry page.
            Assert.True(TextScreen.WaitUntil(() => !Line("Button_CheckOut").Contains("disabled"), TimeSpan.FromSeconds(15)), TextScreen.Show());
            D("tap RBPayStore");
            Submit("Usaquen");
            Alert("received your order", "OK");
            // 500 − 500 = 0, so the points were taken once despite two payment attempts.
            See("PAULA 0 points");
            // Paying at the restaurant leaves the order not prepaid.
            Assert.False((bool)Orders(email).Single(o => (double)o["total"] == 4.32)["prepaid"]);
        }

        // ---- J21 guest registers at checkout ----

        [Fact]
        public void J21_GuestRegistersWhilePlacingTheOrder()
        {
            GuestAt("Chapinero");
            Checkout(3);
            var email = NewEmail();
            // Mismatched passwords, so the first tap only alerts and does not reach the location
            // confirmation.
            Details(email, "secret1", "secret2");
            D("tap RBPayStore");
            D("tap Button_CheckOut");
            Alert("passwords must match", "OK");
            D("type ECPassword secret1");
            Submit("Chapinero");
            Alert("received your order", "OK");
            Alert("account was created", "OK");
            // The new account's name and 500 welcome points show straight after the order.
            See("PAULA 500 points");
            Assert.Single(Orders(email));
            Assert.Equal(500, (int)Backend("user/" + email)["rewards"]["totalPoints"]);
            // The account is also written to the phone's data folder, which StartNew set in
            // CYVIDOR_DATA.
            var firebase = System.IO.File.ReadAllText(System.IO.Path.Combine(Environment.GetEnvironmentVariable("CYVIDOR_DATA"), "firebase-users.json"));
            Assert.Contains(email, firebase);
            // The app properties mark the user as no longer a guest.
            Assert.Equal(bool.FalseString, (string)TextScreen.OnUi(() => Application.Current.Properties["IsLoggedGuess"]));
        }
    }
}
