using System;
using System.IO;
using System.Threading.Tasks;
using CyviDorServer;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace cyviDor.Tests
{
    // The stand-in server for the whole run (SMTP on 587, where ContactUsPage sends), and a phone per test:
    // a fresh data folder, the app started through the Android head's MainActivity as the program joins it.
    public static class Phone
    {
        static StubServer server;
        public static string Mailbox { get; private set; }
        public static string Backend => server.Url + "/api/";

        static void EnsureServer()
        {
            // One server for the whole run, reused by every test. The static field relies on
            // DisableTestParallelization.
            if (server != null) return;
            // The SMTP certificate stays in the mailbox's parent folder, trusted once for every run.
            Mailbox = Path.Combine(Path.GetTempPath(), "cyvidor-tests", "mailbox-" + Guid.NewGuid().ToString("N"));
            // Tries SMTP on 587 and, if that port is taken, lets the OS pick a free one. HTTP
            // always gets an OS-chosen port.
            try { server = StubServer.StartAsync("http://localhost:0", 587, Mailbox).GetAwaiter().GetResult(); }
            catch (System.Net.Sockets.SocketException) { server = StubServer.StartAsync("http://localhost:0", 0, Mailbox).GetAwaiter().GetResult(); }
            // Set after the start because the URL's port is known only then, and before any app
            // start so the app reads it.
            Environment.SetEnvironmentVariable("CYVIDOR_BACKEND_URL", server.Url + "/api/");
            Environment.SetEnvironmentVariable("CYVIDOR_GOOGLE_API_URL", server.Url + "/maps/api/");
            Environment.SetEnvironmentVariable("CYVIDOR_STRIPE_URL", server.Url + "/stripe/");
            Environment.SetEnvironmentVariable("CYVIDOR_SMTP_HOST", "localhost");
        }

        /// <summary>A new phone (empty data folder) with the given device settings, then the app started.</summary>
        public static void StartNew(string location = null, string googleAccount = null, string facebookAccount = null, string storeVersion = null)
        {
            EnsureServer();
            // A new GUID folder per phone. Restart keeps it, StartNew never does.
            Environment.SetEnvironmentVariable("CYVIDOR_DATA", Path.Combine(Path.GetTempPath(), "cyvidor-phone-" + Guid.NewGuid().ToString("N")));
            // Setting null removes the variable, so a previous phone's settings do not carry over.
            Environment.SetEnvironmentVariable("CYVIDOR_DEVICE_LOCATION", location);
            Environment.SetEnvironmentVariable("CYVIDOR_GOOGLE_ACCOUNT", googleAccount);
            Environment.SetEnvironmentVariable("CYVIDOR_FACEBOOK_ACCOUNT", facebookAccount);
            Environment.SetEnvironmentVariable("CYVIDOR_STORE_VERSION", storeVersion);
            Restart();
        }

        /// <summary>Starts the app again on the same phone (its data folder kept).</summary>
        public static void Restart() => Xamarin.Forms.Platform.Android.FormsAppCompatActivity.Launch<cyviDor.Droid.MainActivity>();

        public static string Do(string command) => TextScreen.Run(command);

        /// <summary>Waits until the screen shows the text.</summary>
        public static string See(string text, int seconds = 15)
        {
            string screen = null;
            var seen = TextScreen.WaitUntil(() => (screen = TextScreen.Show()).Contains(text), TimeSpan.FromSeconds(seconds));
            Assert.True(seen, "screen never showed \"" + text + "\":\n" + screen);
            return screen;
        }

        /// <summary>Waits for an alert, checks its message contains the text, and answers it.</summary>
        public static void Alert(string text, string answer = null)
        {
            Assert.True(TextScreen.WaitUntil(() => TextScreen.PendingAlert != null, TimeSpan.FromSeconds(15)), "no alert:\n" + TextScreen.Show());
            // Joins every part of the alert with " | ", so the text may match any part. With no
            // answer given, the last entry is answered.
            var alert = string.Join(" | ", TextScreen.PendingAlert);
            Assert.Contains(text, alert);
            Do("answer " + (answer ?? TextScreen.PendingAlert[TextScreen.PendingAlert.Count - 1]));
        }

        public static T Page<T>() where T : Page
        {
            T page = null;
            // The wait's result is ignored; the assert below reports the failure with the screen.
            TextScreen.WaitUntil(() => (page = TextScreen.CurrentPage as T) != null, TimeSpan.FromSeconds(15));
            Assert.True(page != null, "not on " + typeof(T).Name + ":\n" + TextScreen.Show());
            return page;
        }
    }
}
