/*
 * Covers the guest-reachable restaurant pages and the start-up version check. About us and contact
 * us are opened from the menu, and their results are read from the device action log and from the
 * .eml files the SMTP server writes to the mailbox. One test swaps a password in the running
 * server's accounts by reflection and puts it back, so later tests see the same server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using cyviDor.View;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static cyviDor.Tests.Phone;

namespace cyviDor.Tests
{
    // J27 about us, J28 contact us over SMTP, J30 new-version check.
    public class RestaurantTests
    {
        static void AsGuestOpen(string item)
        {
            StartNew();
            See("BtnLoginGoogle");
            Do("tap Continue as guest");
            See("MenuItemsListView");
            Do("tap " + item);
        }

        /// <summary>
        /// Copies the shared log under its lock so callers can count and skip entries safely.
        /// </summary>
        static string[] DeviceLog() { lock (DeviceActions.Log) return DeviceActions.Log.ToArray(); }

        [Fact]
        public void J27_AboutUsShowsTheConfigAndHandsItsLinksToTheDevice()
        {
            AsGuestOpen("About us");
            Page<AboutUsPage>();
            var screen = See("Calle 60 # 5-30, Chapinero, Bogotá");
            Assert.Contains("Mon-Sun 11:00-22:00", screen);
            int before = DeviceLog().Length;
            // Five taps each hand one action to the device; the wait below expects at least five
            // new log entries.
            foreach (var name in new[] { "BMapAddress", "SPhone", "SEmail", "IBFacebook", "IBInstagram" }) Do("tap " + name);
            Assert.True(TextScreen.WaitUntil(() => DeviceLog().Length >= before + 5, TimeSpan.FromSeconds(10)));
            var log = DeviceLog().Skip(before).ToList();
            Assert.Contains("map 4.6486,-74.0628 (CyviDor Bogotá)", log);
            Assert.Contains("dial +57 601 555 0100", log);
            Assert.Contains(log, l => l.StartsWith("e-mail to restaurant@cyvidor.test"));
            Assert.Contains("open https://www.facebook.com/cyvidor.test", log);
            Assert.Contains("open https://www.instagram.com/cyvidor.test", log);
        }

        /// <summary>
        /// An empty list while the mailbox folder does not exist yet.
        /// </summary>
        static string[] Mails() => Directory.Exists(Mailbox) ? Directory.GetFiles(Mailbox, "*.eml") : new string[0];

        [Fact]
        public void J28_ContactUsChecksTheFieldsThenSendsOverSmtpToTheRestaurantWithACopy()
        {
            AsGuestOpen("Contact us");
            Page<ContactUsPage>();
            // Each malformed address is refused before the other fields are checked.
            foreach (var bad in new[] { "ana@test", "ana.test.co", "ana @test.co" })
            {
                Do("type emailContact " + bad);
                Do("tap Send");
                Alert("Enter a valid e-mail.");
            }
            Do("type emailContact ana.contact@test.co");
            Do("tap Send");
            Alert("Enter a subject and a message.");
            var before = Mails();
            Do("type emailSubject Table booking");
            Do("type emailText Can we book a table for 6?");
            Do("tap Send");
            Alert("Your message was sent");
            // Exactly one new mail file must come from this send.
            var mail = File.ReadAllText(Mails().Except(before).Single());
            Assert.Contains("X-Recipients: restaurant@cyvidor.test, ana.contact@test.co", mail);
            Assert.Contains("X-Authenticated-User: restaurant@cyvidor.test", mail);
            Assert.Contains("Can we book a table for 6?", mail);
            // The non-ASCII subject is sent Base64-encoded in UTF-8 and starts with the location
            // name, with no separator before the typed subject.
            Assert.Contains("Subject: =?utf-8?B?" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("CyviDor BogotáTable booking")), mail);
            // A sent message clears the subject.
            See("Entry [Subject] = \"\"");
        }

        [Fact]
        public void J28_ASmtpServerThatRefusesTheLoginShowsTheError()
        {
            // The running stand-in's accounts come from its seed; for this test it no longer knows the app's password.
            object server = typeof(Phone).GetField("server", BindingFlags.NonPublic | BindingFlags.Static);
            AsGuestOpen("Contact us");
            // Read only after AsGuestOpen, whose StartNew is what creates the server when no test
            // has yet.
            server = ((FieldInfo)server).GetValue(null);
            object smtp = server.GetType().GetField("smtp", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            var accounts = (Dictionary<string, string>)smtp.GetType().GetField("accounts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(smtp);
            string password = accounts["restaurant@cyvidor.test"];
            try
            {
                // The server is shared by the whole run, so the finally below puts the password
                // back.
                accounts["restaurant@cyvidor.test"] = "changed";
                var before = Mails();
                Do("type emailContact ana.contact@test.co");
                Do("type emailSubject Hello");
                Do("tap Send");
                Alert("Authentication");
                // A refused login writes no mail and keeps the typed subject.
                Assert.Empty(Mails().Except(before));
                See("Entry [Subject] = \"Hello\"");
            }
            finally { accounts["restaurant@cyvidor.test"] = password; }
        }

        [Theory]
        [InlineData("999.0", true)]
        [InlineData("0.1", false)]
        public void J30_NewVersionAlertAndStoreOnlyWhenTheStoreIsNewer(string storeVersion, bool newer)
        {
            // Taken before StartNew so any store opening during this start is counted.
            int before = DeviceLog().Length;
            StartNew(storeVersion: storeVersion);
            if (newer)
            {
                Alert("A new version of the app is available");
                // A newer store version alerts and then opens the store on the device.
                Assert.True(TextScreen.WaitUntil(() => DeviceLog().Skip(before).Any(l => l.StartsWith("store ")), TimeSpan.FromSeconds(10)));
            }
            See("BtnLoginGoogle");
            if (!newer)
            {
                // An older store version neither alerts nor opens the store.
                Assert.Null(TextScreen.PendingAlert);
                Assert.DoesNotContain(DeviceLog().Skip(before), l => l.StartsWith("store "));
            }
        }
    }
}
