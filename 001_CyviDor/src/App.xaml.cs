/*
 * Sets the UI culture from a saved language or the device's language, stores the push token it
 * receives and shows a welcome page. On start it logs a start event, reads any saved login and, if
 * an Apple sign-in service is registered, checks the saved Apple user id. A revoked or unknown
 * Apple credential clears that id, marks the user logged out and shows the login page. Otherwise
 * saved credentials pick the login page, and their absence picks the welcome page.
 */
using System;
using System.Threading;
using System.Globalization;
using cyviDor.View;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;
using cyviDor.Resources;
using Plugin.FacebookClient;
using cyviDor.Services;
using cyviDor.Util;
using cyviDor.Interfaces;
using cyviDor.Apple.Model;

namespace cyviDor
{
    public partial class App : Application
    {
        /// <summary>
        /// SecureStorage key for the Apple user id that OnStart reads and removes.
        /// </summary>
        public const string AppleUserIdKey = "AppleUserIdKey";
        public const string AppleUserEmail = "AppleUserEmail";
        /// <summary>
        /// Null or empty when no Apple user id is saved, which skips the credential check.
        /// </summary>
        private string userId;

        /// <summary>
        /// Preferences key, set to false when the saved Apple credential is revoked or not found.
        /// </summary>
        public const string LoggedInKey = "LoggedIn";

        public App(string refreshedToken)
        {
            //Get clave configura por el usuario o la que viene  por default del dispositivo 
            var language = Preferences.Get("Language", Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);

            // The thread and AppResources get the same culture, so a saved "es" makes resource
            // lookups use that culture.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(language); // Guarda el lenguaje 
            AppResources.Culture = new CultureInfo(language);

            //Inicializa componentes
            InitializeComponent();

            //Establece Token 
            Current.Properties["TokenPush"] = refreshedToken;

            UtilConstants.DEFAULT_LANGUAGE = language;

            //Inicializar API GOOGLE MAPS
            GoogleMapsApiService.Initialize("YOUR_GOOGLE_MAPS_API_KEY");

            MainPage = new NavigationPage(new WelcomePage());
        }


        protected override async void OnStart()
        {
            DependencyService.Get<IFirebaseAnalyticsService>()?.LogEvent("Start");

            var loginUser = await SecureStorage.GetAsync("loginUser");
            var loginPass = await SecureStorage.GetAsync("loginPass");

            var appleSignInService = DependencyService.Get<IAppleSignInService>();

            if (appleSignInService != null)
            {
                this.userId = await SecureStorage.GetAsync(AppleUserIdKey);

                if (appleSignInService.IsAvailable && !string.IsNullOrEmpty(this.userId))
                {
                    var savedAppleUserCredentialState = await appleSignInService.GetCredentialStateAsync(this.userId);

                    // Only these two states reset the login; any other state goes on to the
                    // saved-credential check.
                    if (savedAppleUserCredentialState == AppleSignInCredentialState.Revoked ||
                        savedAppleUserCredentialState == AppleSignInCredentialState.NotFound)
                    {
                        SecureStorage.Remove(AppleUserIdKey);
                        Preferences.Set(App.LoggedInKey, false);
                        MainPage = new LoginPage();
                        // Returning here skips the credential check, so this LoginPage stays
                        // without a NavigationPage wrapper.
                        return;
                    }
                }
            }

            // Both user and password must be present; if only one is stored, the welcome page is
            // shown.
            if (loginUser != null && loginPass != null)
            {
                MainPage = new NavigationPage(new LoginPage());
            }
            else
            {
                MainPage = new NavigationPage(new WelcomePage());
            }


                        
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
