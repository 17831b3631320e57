/*
 * Runs the login screen. When the page appears it reads a stored username and password from
 * SecureStorage and fills in the fields. If both are stored, it logs in straight away. A login
 * asks the injected IAuth service for a token and records it in Application properties. It then
 * saves or clears the stored credentials according to the switch, loads the user by email and
 * syncs the push token. Finally it replaces the main page with the menu. The Token setters raise
 * change notifications only when the value differs by ordinal comparison.
 */
using System;
using System.Collections.Generic;
using cyviDor.Controller;
using cyviDor.Interfaces;
using cyviDor.Model;
using cyviDor.Resources;
using cyviDor.View;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace cyviDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Resolved once in the constructor through DependencyService; loginSteps uses it for the
        /// credential check.
        /// </summary>
        public IAuth auth;
        private string _token;
        public string Token
        {
            get => _token;
            set
            {
                // Ordinal comparison skips the notification when the value is unchanged, for
                // example null to null, so bindings are not refreshed for a repeated token.
                if (string.Equals(_token, value, StringComparison.Ordinal))
                    return;

                _token = value;
                OnPropertyChanged(nameof(Token));
            }
        }
        private string _tokenFirebase;
        public string TokenFirebase
        {
            get => _tokenFirebase;
            set
            {
                if (string.Equals(_tokenFirebase, value, StringComparison.Ordinal))
                    return;

                _tokenFirebase = value;
                OnPropertyChanged(nameof(TokenFirebase));
            }
        }
        public LoginPage()
        {
            InitializeComponent();
            auth = DependencyService.Get<IAuth>();
        }

        protected override void OnAppearing()
        {
            // Runs on every appearance, so returning to this page re-reads storage and can log in
            // again when both values are stored.
            getLogin();
        }

        private async void OnRegisterClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new RegisterPage());
        }

        private async void OnWelcomeClicked(object sender, EventArgs e)
        {
            // Removes only the password, so on the next appearance the username is prefilled but
            // no automatic login happens, because getLogin needs both values.
            SecureStorage.Remove("loginPass");
            await Navigation.PushAsync(new WelcomePage());

        }
        private async void OnForgotPasswordClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ForgetPassword());
        }

        private async void getLogin()
        {
            try
            {
                var storedLoginuser = await SecureStorage.GetAsync("loginUser");
                var storedLoginpass = await SecureStorage.GetAsync("loginPass");
                // Both keys are needed for automatic login. The switch is set on so that
                // loginSteps keeps the stored values instead of removing them.
                if (storedLoginuser != null && storedLoginpass != null)
                {
                    user.Text = storedLoginuser;
                    password.Text = storedLoginpass;
                    SwitchStoreLogin.IsToggled = true;
                    await loginSteps(storedLoginuser, storedLoginpass);
                    //aciones de iniciar sesion
                }
                else
                {
                    // The username alone can be stored, for example after OnWelcomeClicked removed
                    // the password; it is only prefilled.
                    if(storedLoginuser!=null)
                        user.Text = storedLoginuser;
                }
            }
            catch (Exception ex)
            {

            }
        }
        private async void saveLogin()
        {
            try
            {
                await SecureStorage.SetAsync("loginUser", user.Text);
                await SecureStorage.SetAsync("loginPass", password.Text);
            }
            catch (Exception ex)
            {

            }
        }
        private async void OnLoginClicked(object sender, EventArgs e)
        {
            // Only null is rejected here; an empty string still reaches loginSteps.
            if (user.Text != null && password.Text != null)
            {
                await loginSteps(user.Text, password.Text);
            }
            else
            {
                await DisplayAlert(AppResources.MessageError, AppResources.MessageValidationEmailPasswordEnter, AppResources.MessageOK);
            }
        }

        public async System.Threading.Tasks.Task loginSteps(string usr, string pass)
        {
            // Buttons are disabled before the first await so a second tap cannot start another
            // login. EnableButtons at the end runs after success, after each alert and after a
            // caught exception.
            DisableButtons();
            var cipher = new UtilText();
            UserRequest userRequest = new UserRequest(new User(usr, usr, cipher.Encrypt(pass.Trim())));
            UserController userController = new UserController();
            try
            {
                Token = await auth.LoginWithEmailPassword(usr.Trim(),pass.Trim());
                // An empty token means the credentials were rejected, which leads to the
                // incorrect-password alert.
                if (Token != "")
                {
                    // Stored as strings so other pages can read the token and tell that this is
                    // not a guest session.
                    Application.Current.Properties["AuthToken"] = Token;
                    Application.Current.Properties["IsLoggedGuess"] = bool.FalseString;
                    if (SwitchStoreLogin.IsToggled)
                    {
                        // Called without await, so the storage writes may still be running while
                        // the user lookup continues.
                        saveLogin();
                    }
                    else
                    {
                        SecureStorage.Remove("loginUser");
                        SecureStorage.Remove("loginPass");
                    }
                    // The lookup uses the Email built from usr in the UserRequest constructor.
                    var user = await userController.GetUserAsync(userRequest.User.Email);
                    if (user != null)
                    {
                        //Token Push
                        try
                        {
                            // If "TokenPush" was never set, the indexer throws. The empty catch
                            // below then skips the push-token sync and login continues.
                            String tokenPush = Application.Current.Properties["TokenPush"].ToString();
                            if (user.tokenPush != tokenPush)
                            {
                                user.tokenPush = tokenPush;
                                // The user record is written back only when its push token differs
                                // from the current device token.
                                await userController.CreateUser(user);
                            }
                        }
                        catch (System.Exception ex){}
                        // The root page is replaced first, then the user is broadcast under the
                        // "User" message key with this page as sender.
                        Application.Current.MainPage = new MenuDetailPage(user);
                        MessagingCenter.Send(this, "User", user);
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert(AppResources.MessageError, AppResources.MessageAccountError, AppResources.MessageOK);
                    }
                }
                else
                {
                    await DisplayAlert(AppResources.MessageError, AppResources.MessageValidationEmailPasswordIncorrect, AppResources.MessageOK);
                }
            }
            catch (Exception ex)
            {
                // Any exception from authentication or the user lookup is shown with its raw
                // message.
                await DisplayAlert(AppResources.MessageError, ex.Message, AppResources.MessageOK);
            }
            EnableButtons();
        }
        
        private void DisableButtons()
        {
            activityIndicator.IsRunning = true;
            BtnLogin.IsEnabled = false;
            BtnForgotPassword.IsEnabled = false;
        }
        private void EnableButtons()
        {
            BtnLogin.IsEnabled = true;
            BtnForgotPassword.IsEnabled = true;
            activityIndicator.IsRunning = false;
        }
    }
}
