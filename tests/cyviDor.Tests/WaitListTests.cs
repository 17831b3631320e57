/*
 * These end-to-end tests drive the app through the Phone helpers and call the backend REST API
 * directly to seed entries, change their status and check what the server stored.
 * SignUpAndOpenWaitList registers a fresh account, signs in and opens the wait list tab. Groups
 * and Label then read the tab's list and labels on the UI thread. Each run uses a random email and
 * phone, but the backend's entries for the day are shared, so other users' entries may already be
 * listed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using cyviDor.Model;
using cyviDor.View;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using static cyviDor.Tests.Phone;

namespace cyviDor.Tests
{
    // J26: the wait list of a signed-in user.
    public class WaitListTests
    {
        /// <summary>
        /// One client is reused for every Api call.
        /// </summary>
        static readonly HttpClient http = new HttpClient();

        /// <summary>
        /// Blocks until the response arrives and fails the test on any non-success status. The body
        /// is parsed as JSON. The uri is appended straight to Backend, so it carries no leading
        /// slash.
        /// </summary>
        static JToken Api(HttpMethod method, string uri, string json = null)
        {
            var request = new HttpRequestMessage(method, Backend + uri);
            request.Headers.TryAddWithoutValidation("Authorization", "Bearer test");
            if (json != null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            var response = http.SendAsync(request).GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode();
            return JToken.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
        }

        /// <summary>
        /// Creates the account, dismisses the "User created" alert and logs in with the same email
        /// and password. It then waits for the "Choose a location" prompt and returns that screen's
        /// text.
        /// </summary>
        static string SignUpAndOpenWaitList(string email, string phone)
        {
            StartNew(location: "4.65,-74.06");
            See("BtnLoginGoogle");
            Do("tap createAccount");
            foreach (var c in new[] { "firstName Ana", "lastName Perez", "phone " + phone, "email " + email, "password secret12", "confirmPassword secret12" })
                Do("type " + c);
            Do("tap BtnRegister");
            Alert("User created");
            Page<LoginPage>();
            Do("type user " + email);
            Do("type password secret12");
            Do("tap BtnLogin");
            See("Label \"Wait list\"");
            Do("tap Wait list");
            Page<TabWaitList>();
            return See("Choose a location");
        }

        /// <summary>
        /// Each ItemsSource group is an IEnumerable&lt;WaitList&gt; whose State property is read by
        /// reflection. The groups are returned in list order, and the tests treat index 0 as in
        /// progress and index 1 as finished.
        /// </summary>
        static List<(string group, List<WaitList> items)> Groups() => TextScreen.OnUi(() =>
            ((IEnumerable)((ListView)((TabWaitList)TextScreen.CurrentPage).FindByName("ListViewWaitList")).ItemsSource).Cast<IEnumerable<WaitList>>()
                .Select(g => ((string)g.GetType().GetProperty("State").GetValue(g), g.ToList())).ToList());

        /// <summary>
        /// Throws if the name is not found or is not a Label.
        /// </summary>
        static string Label(string name) => TextScreen.OnUi(() => ((Label)TextScreen.CurrentPage.FindByName(name)).Text);

        [Fact]
        public void J26_JoinSeeMineCancelAndFilter()
        {
            // For example, a phone of "300" plus 4567890 gives 3004567890, always ten digits.
            string email = "wl-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@test.co", phone = "300" + new Random().Next(1000000, 9999999);
            SignUpAndOpenWaitList(email, phone);
            // Someone else is on today's list.
            Api(HttpMethod.Post, "waitlist", new JObject { ["user"] = new JObject { ["email"] = "other@test.co", ["phone"] = "3009999999", ["firstName"] = "Other" },
                ["quantityPeople"] = 2, ["status"] = "", ["eta"] = 15, ["location"] = new JObject { ["name"] = "Chapinero" } }.ToString());

            // Adding is refused until a location is chosen.
            Do("tap btnAddWaitList");
            Alert("No location takes wait lists.");
            Do("tap lblLocation");
            See("Usaquen");
            Do("tap Chapinero");
            Alert("Join the wait list at Chapinero", "OK");
            See("Location:CHAPINERO");
            // There are entries today but none for this phone, so the estimate is 0 parties times
            // the first ETA, which is 0.
            Assert.True(TextScreen.WaitUntil(() => Label("lblEta") == "0", TimeSpan.FromSeconds(10)), TextScreen.Show()); // entries today, none of this phone
            Assert.Equal("0", Label("lblNumberofPeoble"));

            Do("tap btnAddWaitList");
            Page<AddWaitList>();
            // Empty, non-numeric and negative party sizes are each rejected on the page with the
            // same alert.
            foreach (var party in new[] { "", "x4", "-2" })
            {
                Do("type quantityPeople " + party);
                Do("tap Add party");
                Alert("Enter the number of people.");
            }
            Do("type quantityPeople 0");                     // the backend does not take it: the page stays
            Do("tap Add party");
            Alert("The wait list is not set up");
            Page<AddWaitList>();
            Do("type quantityPeople 4");
            // First available alone is not accepted; a seating choice is also required.
            Do("tap CBFirstAvaliable");
            Do("tap Add party");
            Alert("Choose where you want to sit.");
            Do("tap CBBoothSeating");
            Do("tap Add party");
            Alert("You are on the wait list.");
            Page<TabWaitList>();
            See("Location:CHAPINERO");
            // The party count for this phone becomes 1 once the new entry loads.
            Assert.True(TextScreen.WaitUntil(() => Label("lblNumberofPeoble") == "1", TimeSpan.FromSeconds(10)), TextScreen.Show());
            // The estimate: the day's first entry's ETA (15 when it has none) times this phone's parties.
            int first = (int)Api(HttpMethod.Get, "waitlist/date/" + DateTime.Now.ToString("yyyy-MM-dd")).OrderBy(w => (DateTime)w["waitListDate"]).First()["eta"];
            // With one party the estimate equals the first ETA: a first ETA of 20 gives "20", and
            // a first ETA of 0 gives "15".
            Assert.Equal((first == 0 ? 15 : first).ToString(), Label("lblEta"));
            var mine = Api(HttpMethod.Get, "waitlist").Single(w => (string)w["user"]["email"] == email);
            Assert.Equal(4, (int)mine["quantityPeople"]);
            Assert.Equal("Chapinero", (string)mine["location"]["name"]);
            // Exactly one party entry is stored for the seating choice.
            Assert.Equal("3", (string)mine["partyList"].Single()["partyId"]);

            // In progress holds placed and notified entries; "my wait list" keeps only this user's.
            var groups = Groups();
            // Only the signed-in user's own entry is marked editable.
            Assert.Contains(groups[0].items, w => w.User.Email == email && w.Edit);
            Assert.Contains(groups[0].items, w => w.User.Email == "other@test.co" && !w.Edit);
            Do("tap SwitchMyWaitList");
            Assert.True(TextScreen.WaitUntil(() => Groups().SelectMany(g => g.items).All(w => w.User.Email == email), TimeSpan.FromSeconds(10)));

            // The staff notifies: it shows on refresh, still in progress.
            Api(HttpMethod.Post, "staff/waitlist/" + (string)mine["id"] + "/status/NOTIFIED");
            Do("refresh ListViewWaitList");
            See("Notified");
            // A notified entry shows half progress. A seated one shows 1, as the second test
            // asserts.
            Assert.Equal(0.5, Groups()[0].items.Single().Progress);

            // Cancelling moves the entry from the first group to the second and the count drops to
            // 0. The backend also records CANCELLED.
            Do("tap Cancel");
            Alert("Your wait list entry was canceled.");
            See("Canceled");
            groups = Groups();
            Assert.Empty(groups[0].items);
            Assert.Equal("CANCELLED", groups[1].items.Single().Status);
            Assert.Equal("CANCELLED", (string)Api(HttpMethod.Get, "waitlist/" + (string)mine["id"])["status"]);
            Assert.Equal("0", Label("lblNumberofPeoble"));

            // Ticking Canceled and applying sets the tab's canceled filter flag once the app
            // returns to it.
            Do("tap Filter");
            Page<FilterStatusWaitList>();
            Do("tap CBCanceled");
            Do("tap Apply filters");
            var tab = Page<TabWaitList>();
            Assert.True(TextScreen.OnUi(() => tab.statusWaitList.canceled));
        }

        [Fact]
        public void J26_SeatedEntriesAreCompletedAndAnEmptyDayEstimatesTheDefault()
        {
            string email = "wl-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@test.co";
            SignUpAndOpenWaitList(email, "301" + new Random().Next(1000000, 9999999));
            // The default of 15 is checked only when the day has no entries, since other runs may
            // have added some.
            bool emptyDay = !Api(HttpMethod.Get, "waitlist/date/" + DateTime.Now.ToString("yyyy-MM-dd")).Any();
            if (emptyDay) Assert.Equal("15", Label("lblEta"));
            // Seeds an entry for this user and marks it seated through the staff endpoint.
            var entry = Api(HttpMethod.Post, "waitlist", new JObject { ["user"] = new JObject { ["email"] = email, ["phone"] = "1" },
                ["quantityPeople"] = 3, ["status"] = "", ["eta"] = 20, ["location"] = new JObject { ["name"] = "Chapinero" } }.ToString());
            Api(HttpMethod.Post, "staff/waitlist/" + (string)entry["id"] + "/status/SEATED");
            Do("refresh ListViewWaitList");
            See("Seated");
            // A seated entry lands in the second group with full progress and can't be edited.
            var seated = Groups()[1].items.Single(w => w.Id == (string)entry["id"]);
            Assert.Equal(1, seated.Progress);
            Assert.False(seated.Edit);
        }
    }
}
