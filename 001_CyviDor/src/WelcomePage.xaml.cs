/*
 * Runs the app's welcome screen. On first appearance it signs in anonymously, stores that token as
 * the app-wide AuthToken, and loads a remote config that decides which social buttons show and
 * whether to check for a store update. On every appearance it looks in SecureStorage for a saved
 * social sign-in and resumes it, or opens LoginPage when saved credentials exist. The Google,
 * Facebook and Apple handlers each get provider tokens, save them, validate them through auth, and
 * then pass a User to LoginCouchbase. LoginCouchbase fetches or creates the backend record and
 * replaces MainPage with MenuDetailPage.
 */
using System;
using System.Threading.Tasks;
using cyviDor.Apple.Model;
using cyviDor.Controller;
using cyviDor.Interfaces;
using cyviDor.Model;
using cyviDor.Resources;
using cyviDor.View;
using Newtonsoft.Json;
using Plugin.FacebookClient;
using Plugin.GoogleClient;
using Plugin.GoogleClient.Shared;
using Plugin.LatestVersion;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace cyviDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomePage : ContentPage
    {
        private readonly IGoogleClientManager _googleClientManager;
        public IFacebookClient _facebookClientManager;
        public IAppleSignInService appleSignInService;
        public IAuth auth;
        string token;
        string tokenFirebase;
        /// <summary>
        /// Set by InitializeScreen only when the anonymous token is non-empty and the fetch
        /// succeeds; otherwise it stays null, and OnAppearing checks for null before reading it.
        /// </summary>
        public Config config;
        /// <summary>
        /// Guards the one-time setup in OnAppearing; it is set even when InitializeScreen caught an
        /// error, so setup is not retried on later appearances.
        /// </summary>
        bool IsInitialized;

        public string Token
        {
            get => token;
            set
            {
                // An ordinal comparison makes assigning the same token again a no-op, so bindings
                // are notified only when the value really changes.
                if (string.Equals(token, value, StringComparison.Ordinal))
                {
                    return;
                }
                token = value;
                OnPropertyChanged(nameof(Token));
            }
        }

        public string TokenFirebase
        {
            get => tokenFirebase;
            set
            {
                // Same ordinal no-op rule as Token, kept separately because LoginCouchbase writes
                // this value after the provider token.
                if (string.Equals(tokenFirebase, value, StringComparison.Ordinal))
                {
                    return;
                }
                tokenFirebase = value;
                OnPropertyChanged(nameof(TokenFirebase));
            }
        }

        /// <summary>
        /// Starting with an empty delegate means raising the event never needs a null check.
        /// </summary>
        public event EventHandler OnSignIn = delegate { };

        public WelcomePage()
        {
            InitializeComponent();
            _googleClientManager = CrossGoogleClient.Current;
            _facebookClientManager = CrossFacebookClient.Current;
            appleSignInService = DependencyService.Get<IAppleSignInService>();
            auth = DependencyService.Get<IAuth>();
            IsInitialized = false;
        }

        private async Task InitializeScreen()
        {
            // The spinner covers the whole setup and is stopped after the try block, whether setup
            // succeeded or the catch showed an alert.
            activityIndicator.IsRunning = true;
            try
            {
                this.Token = await auth.LoginWithAnonymously();

                // Only a non-empty token unlocks the config fetch; an empty string leaves config
                // null and every button at its XAML visibility.
                if (this.Token != "")
                {
                    Application.Current.Properties["AuthToken"] = Token;
                    config = await new ConfigController().GetConfigAsync();
                    BtnLoginGoogle.IsVisible = config.ButtonGoogleEnabled;
                    BtnLoginFacebook.IsVisible = config.ButtonFacebookEnabled;
                    var platform = DeviceInfo.Platform;
                    // Only the major part of the OS version is parsed, e.g. "13.4.1" gives 13; a
                    // non-numeric major part makes Convert.ToInt32 throw, and the catch below
                    // reports it.
                    var versionOS = Convert.ToInt32(DeviceInfo.VersionString.Split('.')[0]);
                    // The Apple button shows only on iOS 13 or later and only when config enables
                    // it; e.g. iOS 12.5 gives 12 and hides it.
                    if (platform == DevicePlatform.iOS && versionOS >= 13 && config.ButtonAppleEnabled)
                    {
                        BtnLoginApple.IsVisible = true;
                    } else {
                        BtnLoginApple.IsVisible = false;
                        BtnLoginApple.IsEnabled = true;
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // The exception text is appended to the client error message, so a failed config
                // fetch or version parse shows its reason.
                await DisplayAlert(AppResources.MessageError, AppResources.MessageErrorCliente + ex.Message, AppResources.MessageOK);
            }
            
            activityIndicator.IsRunning = false;
        }

        /// <summary>
        /// A fresh anonymous sign-in happens only when no token is held or the AuthToken property
        /// is missing; otherwise the existing token is reused. Both paths mark the session as guest
        /// before MainPage is replaced.
        /// </summary>
        private async void OnGuestClicked(object sender, EventArgs e)
        {
            if (Token == "" || !Application.Current.Properties.ContainsKey("AuthToken"))
            {
                Token = await auth.LoginWithAnonymously();
                Application.Current.Properties["AuthToken"] = Token;
                Application.Current.Properties["IsLoggedGuess"] = Boolean.TrueString;
            }
            else
            {
                Application.Current.Properties["AuthToken"] = Token;
                Application.Current.Properties["IsLoggedGuess"] = Boolean.TrueString;
            }
            Application.Current.MainPage = new MenuDetailPage();
            await Navigation.PopAsync();
        }

        private async void OnSignInClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new LoginPage());
        }

        private async void OnCreateAccountClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new RegisterPage());
        }

        /// <summary>
        /// Runs on every appearance. The anonymous setup and optional update check run once, but
        /// the saved social sign-in check repeats each time, e.g. after returning from LoginPage.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (!IsInitialized)
            {
                await InitializeScreen();
                // config is null when setup failed or the token was empty, and this check also
                // keeps GetVersionIOS from reading a null config.
                if (config != null && config.UpdateAutomaticAppEnabled)
                {
                    await IsLatestVersion();
                }
                IsInitialized = true;
            }

            await getLoginSocial();
        }

        private async Task getLoginSocial() {
            DisableButtons();

            try
            {
                // "LoginUser", saved by the social handlers, and "loginUser", paired with
                // "loginPass", are distinct keys.
                var tokenSocial = await Xamarin.Essentials.SecureStorage.GetAsync("SignInSocial");
                var userEmail = await SecureStorage.GetAsync("LoginUser");
                var loginUser = await SecureStorage.GetAsync("loginUser");
                var loginPass = await SecureStorage.GetAsync("loginPass");
                
                // A saved social token with its email takes priority and resumes the session
                // directly through LoginCouchbase, without asking the provider again; otherwise a
                // saved username and password send the user to LoginPage.
                if (tokenSocial != null && userEmail != null)
                {
                    var userLogin = new User();
                    userLogin.Email = userEmail;
                    await LoginCouchbase(userLogin);
                } else if (loginUser != null && loginPass != null) {
                    await Navigation.PushAsync(new LoginPage());
                }

            }
            catch (Exception)
            {
            }

            // Any storage or login error is swallowed by the empty catch above, so the buttons are
            // re-enabled here in every case.
            EnableButtons();
        }

        private async void OnLoginGoogleClicked(object sender, EventArgs e)
        {
            // Removing before adding keeps a single subscription, so repeated taps do not run
            // OnLoginCompleted several times for one login.
            _googleClientManager.OnLogin -= OnLoginCompleted;
            _googleClientManager.OnLogin += OnLoginCompleted;
            try
            {
                // Success is reported through the OnLogin event rather than here. Each catch below
                // shows the plugin error as an alert, and GoogleClientBaseException comes last to
                // catch any other plugin error.
                await _googleClientManager.LoginAsync();
            }
            catch (GoogleClientSignInNetworkErrorException ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.MessageError, ex.Message, AppResources.MessageOK);
            }
            catch (GoogleClientSignInCanceledErrorException ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.MessageError, ex.Message, AppResources.MessageOK);
            }
            catch (GoogleClientSignInInvalidAccountErrorException ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.MessageError, ex.Message, AppResources.MessageOK);
            }
            catch (GoogleClientSignInInternalErrorException ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.MessageError, ex.Message, AppResources.MessageOK);
            }
            catch (GoogleClientNotInitializedErrorException ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.MessageError, ex.Message, AppResources.MessageOK);
            }
            catch (GoogleClientBaseException ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.MessageError, ex.Message, AppResources.MessageOK);
            }
        }

        private async void OnLoginCompleted(object sender, GoogleClientResultEventArgs<GoogleUser> loginEventArgs)
        {
            DisableButtons();

            if (loginEventArgs.Data != null)
            {
                var googleUser = loginEventArgs.Data;
                var userGoogle = new User();
                userGoogle.FirstName = googleUser.GivenName;
                userGoogle.LastName = googleUser.FamilyName;
                userGoogle.Email = googleUser.Email;
                userGoogle.Passwd = "google";
                userGoogle.Phone = "";
                // Both tokens are read from the plugin singleton after login; the access token
                // becomes Token and the stored SignInSocial value, and both tokens go to
                // auth.LoginWithGoogle.
                var accessToken = CrossGoogleClient.Current.AccessToken;
                var idToken = CrossGoogleClient.Current.IdToken;
                this.Token = accessToken;
                // The token and email are stored before validation, so getLoginSocial on a later
                // appearance finds them even if LoginWithGoogle returns false.
                await Xamarin.Essentials.SecureStorage.SetAsync("SignInSocial", this.Token);
                await Xamarin.Essentials.SecureStorage.SetAsync("LoginUser", userGoogle.Email);
                bool isValidGoogle = await auth.LoginWithGoogle(idToken, accessToken);
                if (isValidGoogle)
                {
                    await LoginCouchbase(userGoogle);
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.MessageError, loginEventArgs.Message, AppResources.MessageOK);
            }
            // Unsubscribing after handling pairs with the add in OnLoginGoogleClicked.
            _googleClientManager.OnLogin -= OnLoginCompleted;

            EnableButtons();
        }
        private async void OnLoginFacebookClicked(object sender, EventArgs e)
        {
            DisableButtons();

            try
            {
                // Logging out any existing session makes LoginAsync run a fresh login and produce
                // a new ActiveToken.
                if (_facebookClientManager.IsLoggedIn)
                {
                    _facebookClientManager.Logout();
                }

                FacebookPermissionType facebookPermissionType = FacebookPermissionType.Read;
                FacebookResponse<bool> loginResponse = await _facebookClientManager.LoginAsync(new string[] { "email" }, facebookPermissionType);

                if (loginResponse.Status == FacebookActionStatus.Completed)
                {
                    Token = _facebookClientManager.ActiveToken;
                    var userFacebook = new User();

                    // Profile fields are requested as JSON and mapped through FacebookProfile;
                    // only the email and the first and last names are copied into the User.
                    var fields = new[] {"email", "first_name", "gender", "last_name", "birthday"};
                    var permissions = new[] { "email","public_profile" };

                    var responseFacebook = await _facebookClientManager.RequestUserDataAsync(fields, permissions, facebookPermissionType);
                    var profilFacebook = Newtonsoft.Json.JsonConvert.DeserializeObject<FacebookProfile>(responseFacebook.Data);
                    userFacebook.Email = profilFacebook.Email;
                    userFacebook.FirstName = profilFacebook.FirstName;
                    userFacebook.LastName = profilFacebook.LastName;
                    userFacebook.Passwd = "facebook";
                    userFacebook.Phone = "";
                    await Xamarin.Essentials.SecureStorage.SetAsync("SignInSocial", this.Token);
                    await Xamarin.Essentials.SecureStorage.SetAsync("LoginUser", userFacebook.Email);

                    bool isValidFacebook = await auth
                         .LoginWithFacebook(Token);

                    if (isValidFacebook)
                    {
                        await LoginCouchbase(userFacebook);
                    }
                } else {
                    await Application.Current.MainPage.DisplayAlert(AppResources.MessageError, loginResponse.Message, AppResources.MessageOK);
                }
            }
            catch (Exception ex)
            {
                // Removing SignInSocial after any failure stops getLoginSocial from resuming with
                // a token from this failed attempt; LoginUser is left as it is.
                SecureStorage.Remove("SignInSocial");
                await Application.Current.MainPage.DisplayAlert(AppResources.MessageError, ex.Message, AppResources.MessageOK);
            }
            EnableButtons();
        }

        private async void OnLoginAppleClicked(object sender, EventArgs e)
        {
            DisableButtons();

            try
            {
                var account = await appleSignInService.SignInAsync();
                if (account != null)
                {
                    Xamarin.Essentials.Preferences.Set("LoggedIn", true);
                    await SecureStorage.SetAsync("AppleUserIdKey", account.UserId);

                    // A null or empty email from the provider falls back to the one cached by an
                    // earlier sign-in, so later sign-ins still carry an email.
                    if (account.Email != null && account.Email != "")
                    {
                        await SecureStorage.SetAsync("AppleUserEmail", account.Email);
                    }
                    else
                    {
                        account.Email = await SecureStorage.GetAsync("AppleUserEmail");

                    }
                    var userApple = new User();
                    userApple.Email = account.Email;
                    userApple.FirstName = account.FirstName;
                    userApple.LastName = account.LastName;
                    userApple.Passwd = "apple";
                    userApple.Phone = "";

                    await SecureStorage.SetAsync("LoginUser", userApple.Email);
                    // The Apple access token serves as the SignInSocial marker that getLoginSocial
                    // checks later.
                    await SecureStorage.SetAsync("SignInSocial", account.AccessToken);

                    bool isValidApple = await auth.LoginWitApple(account.IdToken, account.AccessToken);
                    if (isValidApple)
                    {
                        await LoginCouchbase(userApple);
                    }
                }
            }
            catch (Exception ex)
            {
                SecureStorage.Remove("SignInSocial");
                await Application.Current.MainPage.DisplayAlert(AppResources.MessageError, ex.Message, AppResources.MessageOK);
            }
            EnableButtons();
        }

        /// <summary>
        /// Completes sign-in for a provider user that has already been validated. It replaces
        /// AuthToken with the token from auth.GetTokenCurrentUser and marks the session as
        /// non-guest. It then either updates the stored user or creates a new one, replaces
        /// MainPage, and broadcasts the User through MessagingCenter.
        /// </summary>
        private async Task LoginCouchbase(User userLogin)
        {
            try
            {
                var userController = new UserController();
                User userCouch = new User();

                TokenFirebase = await auth.GetTokenCurrentUser();

                // A null or empty token shows the account error and leaves AuthToken and the guest
                // flag unchanged.
                if (TokenFirebase != null && TokenFirebase != "")
                {
                    Application.Current.Properties["AuthToken"] = TokenFirebase;
                    Application.Current.Properties["IsLoggedGuess"] = Boolean.FalseString;
                    userCouch = await userController.GetUserAsync(userLogin.Email);

                    // The indexer needs a TokenPush entry in Application properties; if that entry
                    // is absent it throws, and the outer catch shows the account error.
                    var tokenPush = Xamarin.Forms.Application.Current.Properties["TokenPush"].ToString();

                    if (userCouch != null) {
                        try {
                            // The existing record is saved through CreateUser only when the push
                            // token changed, so a rewards flag change is written only together
                            // with a push token change; errors here are ignored and sign-in
                            // continues.
                            if (userCouch.Rewards.Active != config.Rewards.RewardsEnabled) {
                                userCouch.Rewards.Active = config.Rewards.RewardsEnabled;
                            }
                            if (userCouch.tokenPush != tokenPush) {
                                userCouch.tokenPush = tokenPush;
                                await userController.CreateUser(userCouch);
                            }
                        } catch (Exception){
                        
                        }
                        // The new MainPage and the "User" message subscribers receive the same
                        // record that came from GetUserAsync.
                        Application.Current.MainPage = new MenuDetailPage(userCouch);
                        MessagingCenter.Send(this, "User", userCouch);
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        try
                        {
                            userLogin.tokenPush = tokenPush;
                            // Rewards are set only when config enables them; e.g. with
                            // RewardsWelcomeEnabled true and PointsWelcome 50 the new user starts
                            // with 50 points, otherwise with 0.
                            if (config.Rewards.RewardsEnabled) {
                                userLogin.Rewards.Active = true;
                                userLogin.Rewards.TotalPoints = (config.Rewards.RewardsWelcomeEnabled == true) ? config.Rewards.PointsWelcome : 0;
                            }
                            await userController.CreateUser(userLogin);
                            Application.Current.MainPage = new MenuDetailPage(userLogin);
                            MessagingCenter.Send(this, "User", userLogin);
                            await Navigation.PopAsync();
                        }
                        catch (Exception ex)
                        {
                            // When creating the user fails, MainPage is not replaced and the user
                            // stays on this page.
                            await DisplayAlert(AppResources.MessageError, ex.Message, AppResources.MessageOK);
                        }
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.MessageError, AppResources.MessageAccountError, AppResources.MessageOK);
                }
            }
            catch (Exception)
            {
                await DisplayAlert(AppResources.MessageError, AppResources.MessageAccountError, AppResources.MessageOK);
            }

        }

        /// <summary>
        /// The spinner and every sign-in button are switched together, and EnableButtons reverses
        /// exactly these settings.
        /// </summary>
        private void DisableButtons() {
            activityIndicator.IsRunning = true;
            signIn.IsEnabled = false;
            createAccount.IsEnabled = false;
            BtnLoginGoogle.IsEnabled = false;
            BtnLoginFacebook.IsEnabled = false;
            BtnLoginApple.IsEnabled = false;
        }

        private void EnableButtons() {
            signIn.IsEnabled = true;
            createAccount.IsEnabled = true;
            BtnLoginGoogle.IsEnabled = true;
            BtnLoginFacebook.IsEnabled = true;
            // The Apple button is re-enabled even when InitializeScreen hid it; only its
            // visibility keeps it out of reach.
            BtnLoginApple.IsEnabled = true;
            activityIndicator.IsRunning = false;
        }


        /// <summary>
        /// Compares the installed version with the store listing. When the app is outdated, it
        /// shows a notice and then opens the store page on iOS or Android; on other platforms only
        /// the notice appears. Errors from the check are shown as an alert.
        /// </summary>
        private async Task IsLatestVersion()
        {
            try
            {
                
                if (! await CrossLatestVersion.Current.IsUsingLatestVersion())
                {
                    await DisplayAlert(AppResources.MessageNewVersion,AppResources.MessageNewVersionDescription, AppResources.MessageOK);
                    // The platform is matched by its upper-cased name, so "iOS" and "Android" each
                    // map to their own branch.
                    if (DeviceInfo.Platform.ToString().ToUpper().Equals("IOS"))
                    {
                                            
                        var version = GetVersionIOS();
                        await CrossLatestVersion.Current.OpenAppInStore();
                    } else if (DeviceInfo.Platform.ToString().ToUpper().Equals("ANDROID"))
                    {
                        await CrossLatestVersion.Current.OpenAppInStore();
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResources.MessageError, AppResources.MessageError + ": " + ex.Message, AppResources.MessageOK);
            }

        }

        /// <summary>
        /// Returns the first config.ListVersion entry whose Name equals "AppIOS" by case-sensitive
        /// ordinal comparison, or null when the list is null or has no such entry.
        /// </summary>
        private Model.Version GetVersionIOS() {

            if (config.ListVersion != null)
            {
                foreach (var version in config.ListVersion)
                {
                    if (version.Name.Equals("AppIOS"))
                    {
                        return version;
                    }
                }
            }

            return null;
        }
    }
}
