/*
 * Drives the app's delivery flow end to end through the helpers shared from OrderingTests and
 * Phone, and checks what reached the backend through its HTTP API. One test searches addresses and
 * is refused one out of range. It then saves a tagged address, pays cash, picks the stored address
 * again for a second order and deletes it. Another test checks the address rules on the page and
 * by calling AddressValidator directly. A theory builds a DeliveryPage off screen with a config
 * fetched from the backend, overrides the fee method and units, and calls the private
 * processAddress by reflection to compare the fee and result for each position.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using cyviDor.Model;
using cyviDor.View;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xunit;
using static cyviDor.Tests.OrderingTests;
using static cyviDor.Tests.Phone;

namespace cyviDor.Tests
{
    public class DeliveryTests
    {
        [Fact]
        public void J22_DeliveryAddressSuggestionsFeeSavedUsedAndDeleted()
        {
            // A fresh account is needed so that the address list starts empty and
            // Orders(email).Single() below finds only this test's order.
            var email = SignedIn();
            ChooseLocation("Chapinero");
            AddToCart("Veggie Burger", "1");
            Do("tap RBDelivery");
            Do("tap ToolbarItem_Checkout");
            Page<CheckOutPage>();
            See("Choose a delivery address");
            Do("tap Button_CheckOut");                               // no address yet: the validator sends to the address page
            Alert("Choose a delivery address");
            Page<DeliveryPage>();

            // The airport lies about 11 km from the Chapinero store, beyond the 8 km limit used in
            // the theory below, so the page confirms the address and then refuses it.
            Do("type originEntry Aeropuerto");
            See("Aeropuerto El Dorado");
            Do("tap Aeropuerto El Dorado");
            See("Map at 4.7016,-74.1469");
            Do("tap ButtonSaveDelivery");
            Alert("Aeropuerto El Dorado", "OK");
            Alert("We do not deliver to this address");

            Do("type originEntry Carrera 7");
            // A search can offer several places; both must be listed before one is picked.
            var screen = See("Museo Nacional");
            Assert.Contains("Universidad Javeriana", screen);
            Do("tap Museo Nacional");
            // Picking a suggestion moves the map and fills the postal code and city fields that
            // the assertions below read.
            screen = See("Map at 4.6155,-74.069");
            Assert.Contains("= \"110311\"  <zipcode>", screen);
            Assert.Contains("= \"Bogotá\"  <city>", screen);
            Do("type indications Apto 301");
            // Storing the address makes a name mandatory, so the first save is answered with the
            // request for a tag and the page stays put until one is typed.
            Do("tap SwitchStoreAddress");
            Do("tap ButtonSaveDelivery");
            Alert("Museo Nacional Apto 301, Bogotá", "OK");
            Alert("Give the address a name");
            Do("type tag Casa");
            Do("tap ButtonSaveDelivery");
            Alert("Museo Nacional", "OK");
            Page<CheckOutPage>();
            screen = See("MUSEO NACIONAL (edit)");
            Assert.Contains("Label \"$3.00\"  <lblDeliveryFee>", screen);    // DISTANCE: 2 + round(1.7 km) x 0.5
            // Burger 8.75 plus delivery 3.00 is 11.75; 8% tax on that is 0.94, giving 12.69, so
            // the tax also covers the fee.
            See("Place order $12.69");
            // The address is saved to the backend without the UI waiting for it, so the list is
            // polled for up to ten seconds until an entry tagged Casa appears.
            Assert.True(TextScreen.WaitUntil(() => Api("GET", $"user/{email}/address").Any(a => (string)a["tag"] == "Casa"), TimeSpan.FromSeconds(10)));

            Do("tap RBPayCash");
            // Paying cash asks how much the customer will hand over; the note ends up in
            // orderInstructions, checked below.
            Do("type PaymentChangeValue 20");
            Do("tap Button_CheckOut");
            Alert("ready in 40 - 50 minutes at CHAPINERO", "Continue");
            Alert("We received your order");
            Page<MenuPage>();
            var o = Orders(email).Single();
            // The total is rounded to two places because the backend returns it as a double. The
            // stored formatted address is upper case, as the checkout label shows it.
            Assert.Equal(("DELIVERY", 3.0, 12.69, "MUSEO NACIONAL", "Apto 301", "110311"),
                ((string)o["orderType"], (double)o["deliveryFee"], Math.Round((double)o["total"], 2), (string)o["delivery"]["address"]["formattedAddress"],
                 (string)o["delivery"]["address"]["indications"], (string)o["delivery"]["address"]["postalCode"]));
            Assert.Contains("Cash", (string)o["orderInstructions"]);

            // next order: the stored address, tapped, is used; then deleted
            AddToCart("Lemonade", "1");
            Do("tap RBDelivery");
            Do("tap ToolbarItem_Checkout");
            Page<CheckOutPage>();
            // Tapping the address label on checkout reopens DeliveryPage, which now lists the
            // stored address by its tag.
            Do("tap lblAddress");
            Page<DeliveryPage>();
            See("Label \"Casa\"");
            Do("tap Casa");
            Page<CheckOutPage>();
            screen = See("MUSEO NACIONAL (edit)");
            // Picking the stored address recomputes the same $3.00 fee for the new cart.
            Assert.Contains("Label \"$3.00\"  <lblDeliveryFee>", screen);
            Do("tap lblAddress");
            Page<DeliveryPage>();
            See("Label \"Casa\"");
            Do("tap Delete");
            Alert("Remove the address Casa", "OK");
            // Deleting empties the list on the page at once; the backend is polled separately
            // because its removal can lag.
            See("ListView (0 items)  <AddressListView>");
            Assert.True(TextScreen.WaitUntil(() => !Api("GET", $"user/{email}/address").Any(), TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void AddressValidator_AnAddressNeedsTextCityAndACheck()
        {
            // A guest has no account, so the page offers no switch for storing the address.
            Guest();
            ChooseLocation("Chapinero");
            AddToCart("Lemonade", "1");
            Do("tap RBDelivery");
            Do("tap ToolbarItem_Checkout");
            Page<CheckOutPage>();
            Do("tap lblAddress");
            Page<DeliveryPage>();
            Assert.DoesNotContain("SwitchStoreAddress", See("ButtonSaveDelivery"));   // a guest stores no address
            Do("type originEntry Carrera 7");
            See("Museo Nacional");
            Do("tap Museo Nacional");
            See("= \"110311\"  <zipcode>");
            // Clearing the city leaves the address without a locality, so saving fails validation
            // and returns to the page with the general prompt.
            Do("type city ");
            Do("tap ButtonSaveDelivery");
            Alert("Museo Nacional", "OK");
            Alert("Choose a delivery address");
            Page<DeliveryPage>();
            // The three cases show that FormattedAddress and AddressChecked are both required;
            // AddressChecked is a string compared with bool.TrueString, not a bool.
            var rules = new cyviDor.Model.AddressValidator();
            Assert.False(rules.Validate(new Address { Locality = "Bogotá", AddressChecked = bool.TrueString }).IsValid);
            Assert.False(rules.Validate(new Address { FormattedAddress = "X", Locality = "Bogotá" }).IsValid);
            Assert.True(rules.Validate(new Address { FormattedAddress = "X", Locality = "Bogotá", AddressChecked = bool.TrueString }).IsValid);
        }

        // The fee and the covered area, as DeliveryPage computes them from the config (store: Chapinero 4.6486,-74.0628;
        // base 2 within 2 units, 0.5 per further unit rounded, at most 8 units).
        [Theory]
        [InlineData("FLAT", "Kilometers", 4.6155, -74.069, 2.0)]          // Museo Nacional, 3.7 km: the base fee whatever the distance
        [InlineData("DISTANCE", "Kilometers", 4.6155, -74.069, 3.0)]      // 1.7 km over -> 2 -> +1
        [InlineData("DISTANCE", "Kilometers", 4.7023, -74.0417, 4.0)]     // Unicentro, 6.4 km: 4.4 over -> 4 -> +2
        [InlineData("DISTANCE", "Kilometers", 4.7016, -74.1469, -1.0)]    // El Dorado, 11 km: beyond 8 km
        [InlineData("DISTANCE", "Miles", 4.7016, -74.1469, 5.0)]          // El Dorado, 6.9 mi: 4.9 over -> 5 -> 2.5 -> +3
        [InlineData("DISTANCE", "Miles", 4.6155, -74.069, 2.0)]           // Museo Nacional, 2.3 mi: 0.3 over -> 0
        [InlineData("FLAT", "Kilometers", 3.5, -72.5, -2.0)]              // a point the geocoder cannot place
        public void DeliveryFee_ByMethodUnitsAndMaximumDistance(string method, string units, double lat, double lng, double fee)
        {
            Guest();
            // The base config and the client part, with its locations, come from two endpoints and
            // are merged so the page sees both.
            var config = JsonConvert.DeserializeObject<Config>(Api("GET", "config").ToString());
            config.Client = JsonConvert.DeserializeObject<Config>(Api("GET", "config/client").ToString()).Client;
            // Only the fee method and units differ between cases; the base fee, step and maximum
            // stay as the backend serves them.
            config.ConfigDelivery.deliveryFeeMethod = method;
            config.ConfigDelivery.DeliveryDistanceUnits = units;
            // First throws if the backend has no Chapinero location, which every case relies on
            // for the store position.
            var order = new Order { Location = config.Client.Locations.First(l => l.Name == "Chapinero") };
            // No placemark is set; on success processAddress must fill it from currentPosition,
            // which the latitude assertion below checks.
            var address = new Address { FormattedAddress = "X", Locality = "Bogotá" };
            var result = TextScreen.OnUi(() =>
            {
                // The page is built on the UI thread, and currentPosition is set directly so no
                // map tap is needed to supply coordinates.
                var page = new DeliveryPage(order, config) { currentPosition = new Position(lat, lng) };
                // processAddress is private and asynchronous; the returned Task<bool> is handed
                // back out of the UI call and awaited on the test thread.
                return (Task<bool>)typeof(DeliveryPage).GetMethod("processAddress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { address });
            });
            // For the two failing cases the expected alert is answered before the task is awaited.
            if (fee == -1) Alert("We do not deliver to this address");
            if (fee == -2) Alert("Address not found");
            Assert.True(result.Wait(TimeSpan.FromSeconds(15)));
            // Both negative markers expect false: -1 for a point beyond the maximum distance, -2
            // for a point the geocoder cannot place.
            Assert.Equal(fee > 0, result.Result);
            if (fee > 0)
            {
                Assert.Equal(fee, order.deliveryFee);
                // The same Address instance, not a copy, must become the order's delivery address.
                Assert.Same(address, order.Delivery.Address);
                // The latitude is stored as text, so it is compared with lat formatted by the same
                // ToString.
                Assert.Equal(lat.ToString(), address.Placemark.Latitude);
            }
        }
    }
}
