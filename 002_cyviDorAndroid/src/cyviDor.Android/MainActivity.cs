/*
 * Starts the Android app: initialises Xamarin.Forms, registers AuthDroid as the IAuth
 * implementation, and hands App a push token kept in a text file.
 */
using System;
using System.IO;
using Android.OS;
using cyviDor.Interfaces;
using FireAuth.Droid;
using Xamarin.Forms;

namespace cyviDor.Droid
{
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            // Registration happens before LoadApplication, so App can already resolve IAuth while
            // it is being built.
            DependencyService.Register<IAuth, AuthDroid>();
            LoadApplication(new App(PushToken()));
        }

        // The device's push token, kept in the app's data folder as the phone keeps it.
        static string PushToken()
        {
            // The CYVIDOR_DATA environment variable, when set, replaces the default .cyvidor
            // folder in the user profile.
            var folder = System.Environment.GetEnvironmentVariable("CYVIDOR_DATA")
                ?? Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".cyvidor");
            var file = Path.Combine(folder, "push-token.txt");
            // On first use a new GUID is saved as 32 hex digits; every later start reads that same
            // value back.
            if (!File.Exists(file))
            {
                Directory.CreateDirectory(folder);
                File.WriteAllText(file, Guid.NewGuid().ToString("N"));
            }
            return File.ReadAllText(file);
        }

        public static void Main() => Run<MainActivity>();
    }
}
